using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    /// <summary>The IF, FOR and TEST editors, driven as the host drives them.</summary>
    public class StatementEditorTests
    {
        private static T Open<T>(string block) where T : TpsCtrlChangeStatementBase, new()
        {
            T dialog = new T();
            dialog.ShowMe(Host.NewForm());
            dialog.Init(block);
            return dialog;
        }

        private static string Ok(TpsCtrlChangeStatementBase dialog)
        {
            dialog.ActionItem.PerformClick();
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            return dialog.StatementText;
        }

        [Fact]
        public void IfAddsElseAndElseIf()
        {
            TpsCtrlChangeIFStatement dialog = Open<TpsCtrlChangeIFStatement>("IF reg1 > 5 THEN\n  reg2 := 1;\nENDIF");
            Host.Click(dialog, 0); // Add ELSE (offered while there is none)
            Assert.Equal(3, dialog.Menu.MenuItems.Count); // Add ELSEIF, OK, Cancel
            Host.Click(dialog, 0); // Add ELSEIF
            Assert.Equal("IF reg1 > 5 THEN\n  reg2 := 1;\nELSEIF <EXP> THEN\n  <SMT>\nELSE\n  <SMT>\nENDIF", Ok(dialog));

            dialog = Open<TpsCtrlChangeIFStatement>("IF reg1 > 5 THEN\n  IF reg2 > 0 reg3 := 1;\nELSE\n  reg2 := 3;\nENDIF"); // a compact IF in the body
            Host.Click(dialog, 0); // Add ELSEIF (there is an ELSE)
            Assert.Equal("IF reg1 > 5 THEN\n  IF reg2 > 0 reg3 := 1;\nELSEIF <EXP> THEN\n  <SMT>\nELSE\n  reg2 := 3;\nENDIF", Ok(dialog));
        }

        [Fact]
        public void IfRemovesElseIfOnlyAfterConfirming()
        {
            TpsCtrlChangeIFStatement dialog = Open<TpsCtrlChangeIFStatement>(
                "IF reg1 > 5 THEN\n  reg2 := 1;\nELSEIF reg1 > 2 THEN\n  reg2 := 2;\nENDIF");
            Host.Find<ListView>(dialog).ActivateItem(2); // the ELSEIF row
            Host.Click(dialog, 0); // Remove ELSEIF
            Host.Answer(DialogResult.Cancel);
            Host.Click(dialog, 0);
            Assert.Contains("ELSEIF reg1 > 2 THEN", Host.Answer(DialogResult.OK));
            Assert.Equal("IF reg1 > 5 THEN\n  reg2 := 1;\nENDIF", Ok(dialog));
        }

        [Fact]
        public void ForAddsAndRemovesStep()
        {
            TpsCtrlChangeFORStatement dialog = Open<TpsCtrlChangeFORStatement>("FOR i FROM 1 TO 3 DO\n  regArr{i} := i;\nENDFOR");
            Host.Click(dialog, 0); // Add STEP
            Assert.Equal("FOR i FROM 1 TO 3 STEP <EXP> DO\n  regArr{i} := i;\nENDFOR", Ok(dialog));

            dialog = Open<TpsCtrlChangeFORStatement>("FOR j FROM 10 TO 0 STEP -2 DO\n  WaitTime 0.1;\nENDFOR");
            Host.Click(dialog, 0); // Remove STEP
            Assert.Equal("FOR j FROM 10 TO 0 DO\n  WaitTime 0.1;\nENDFOR", Ok(dialog));

            // No STEP in the header, one in the body; a TO expression starting with "do".
            dialog = Open<TpsCtrlChangeFORStatement>("FOR i FROM 1 TO doneCnt DO\n  FOR j FROM 1 TO 9 STEP 2 DO\n  ENDFOR\nENDFOR");
            Host.Click(dialog, 0); // Add STEP
            Assert.Equal("FOR i FROM 1 TO doneCnt STEP <EXP> DO\n  FOR j FROM 1 TO 9 STEP 2 DO\n  ENDFOR\nENDFOR", Ok(dialog));
        }

        [Fact]
        public void TestAddsCaseAndDefaultAndRemovesCase()
        {
            TpsCtrlChangeTESTStatement dialog = Open<TpsCtrlChangeTESTStatement>(
                "TEST reg1\nCASE 1:\n  reg2 := 10;\nCASE 2, 3:\n  reg2 := 20;\nENDTEST");
            Host.Click(dialog, 0); // Add DEFAULT (offered while there is none)
            Host.Click(dialog, 0); // Add CASE, inserted first
            Host.Find<ListView>(dialog).ActivateItem(3); // CASE 1:
            Host.Click(dialog, 0); // Remove CASE
            Assert.Contains("CASE 1:", Host.Answer(DialogResult.OK));
            Assert.Equal("TEST reg1\nCASE <EXP>:\n  <SMT>\nCASE 2, 3:\n  reg2 := 20;\nDEFAULT:\n  <SMT>\nENDTEST", Ok(dialog));
        }
    }
}
