/*
 * These tests cover the pickers opened when editing GOTO, CONNECT and procedure calls and when
 * choosing trap routines and data references. Most of them go through Host.Open on fixture
 * modules. When the cursor is on the keyword, the statement dialog opens first and its rows lead
 * to the pickers. When the cursor is on one part, such as the label, the interrupt or the trap,
 * only that part's picker opens and the editor's text becomes just that part. ScopeManager is
 * tested directly with each parameter transfer mode.
 */
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Controls.TpsCtrlChangeInstrucution;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    /// <summary>GOTO, CONNECT, procedure calls, trap routines and data object references on the sample module.</summary>
    public class SymbolPickerTests
    {
        /// <summary>Activates the row with this text in the dialog's list.</summary>
        private static void Pick(Control dialog, string text)
        {
            // Takes the dialog's list and selects the row with this exact text.
            Host.Pick(Host.Find<ListView>(dialog), text);
        }

        [Fact]
        public void GotoTakesAnotherLabel()
        {
            Form form = Host.NewForm();
            // Row 62, column 5 is the GOTO keyword, so the GOTO dialog opens first.
            TpsCtrlChangeInstruction editor = Host.Open(form, Host.Load("demo", "JobsDemo"), 62, 5, 0);
            TpsCtrlChangeGotoStatement dialog = Host.Find<TpsCtrlChangeGotoStatement>(form);
            Host.Find<ListView>(dialog).ActivateItem(0);
            TpsCtrlProcCallWizard wizard = Host.Find<TpsCtrlProcCallWizard>(form);
            // The wizard offers the module's labels lbl1 and lbl2.
            Assert.Equal(new[] { "lbl1", "lbl2" }, Host.Rows(Host.Find<ListView>(wizard)));
            Pick(wizard, "lbl2");
            wizard.ActionItem.PerformClick();
            dialog.ActionItem.PerformClick();
            // The wizard's OK and then the GOTO dialog's OK give the editor an OK result.
            Assert.Equal(DialogResult.OK, editor.DialogResult);
            Assert.Equal("GOTO lbl2;", editor.InstructionText);

            form = Host.NewForm();
            editor = Host.Open(form, Host.Load("demo", "JobsDemo"), 62, 10, 0); // the label alone
            // With the cursor on the label, no GOTO dialog opens; the label picker is the first
            // dialog.
            Assert.Null(Host.Find<TpsCtrlChangeGotoStatement>(form));
            wizard = Host.Find<TpsCtrlProcCallWizard>(form);
            Pick(wizard, "lbl2");
            wizard.ActionItem.PerformClick();
            Assert.Equal("lbl2", editor.InstructionText);
        }

        [Fact]
        public void GotoWithoutLabelsSaysSo()
        {
            Form form = Host.NewForm();
            Host.Open(form, Host.Load("nolabel", "NoLabel"), 3, 5, 0);
            Host.Find<ListView>(Host.Find<TpsCtrlChangeGotoStatement>(form)).ActivateItem(0);
            // In a module with no labels, activating the row shows the no-label message instead of
            // a picker.
            Assert.Equal(Host.Strings.GetString("CHANGEINSTR_TXT_NOLABELFOUNDMSG"), Host.Answer(DialogResult.OK));
        }

        [Fact]
        public void ConnectTakesAnotherInterruptAndTrap()
        {
            Form form = Host.NewForm();
            // Row 60, column 5 is the CONNECT keyword.
            TpsCtrlChangeInstruction editor = Host.Open(form, Host.Load("demo", "JobsDemo"), 60, 5, 0);
            TpsCtrlChangeConnectStatement dialog = Host.Find<TpsCtrlChangeConnectStatement>(form);
            Host.Find<ListView>(dialog).ActivateItem(0);
            TpsCtrlEditDataObjectReference data = Host.Find<TpsCtrlEditDataObjectReference>(form);
            // The interrupt picker lists New first, then the module's interrupt data intno1 and
            // intno2.
            Assert.Equal(new[] { Host.Strings.GetString("CINSTR_NEW"), "intno1", "intno2" }, Host.Rows(Host.Find<ListView>(data)));
            Pick(data, "intno2");
            data.ActionItem.PerformClick();
            // Dialog row 1 is the trap part of the statement, and it opens the trap routine
            // picker.
            Host.Find<ListView>(dialog).ActivateItem(1);
            TpsCtrlProcCallWizard traps = Host.Find<TpsCtrlProcCallWizard>(form);
            Assert.Equal(new[] { "myTrap", "otherTrap" }, Host.Rows(Host.Find<ListView>(traps)));
            Pick(traps, "otherTrap");
            traps.ActionItem.PerformClick();
            dialog.ActionItem.PerformClick();
            Assert.Equal("CONNECT intno2 WITH otherTrap;", editor.InstructionText);

            // A variable holding WITH's letters (row 7), a variable whose name is inside the trap's (row 8).
            ModuleInfo conn = Host.Load("connect", "Conn");
            // Replaces the interrupt on each of the two Conn rows and checks that the trap name
            // comes back unchanged.
            foreach (string trap in new[] { "myTrap", "tickTrap" })
            {
                form = Host.NewForm();
                editor = Host.Open(form, conn, trap == "myTrap" ? 7 : 8, 5, 0);
                dialog = Host.Find<TpsCtrlChangeConnectStatement>(form);
                Host.Find<ListView>(dialog).ActivateItem(0);
                data = Host.Find<TpsCtrlEditDataObjectReference>(form);
                Pick(data, "other");
                data.ActionItem.PerformClick();
                dialog.ActionItem.PerformClick();
                Assert.Equal("CONNECT other WITH " + trap + ";", editor.InstructionText);
            }
            // Built directly, with no instruction details (null), so the dialog has to take the
            // current values from the module text.
            dialog = new TpsCtrlChangeConnectStatement(new TextPos(conn, 7, 5, 7, 32), null, new Module(conn)); // read from the module rows
            dialog.ShowMe(Host.NewForm());
            // SubItems[1] holds each part's current value: the interrupt variable intwith and the
            // trap myTrap.
            Assert.Equal(new[] { "intwith", "myTrap" }, Host.Find<ListView>(dialog).Items.Cast<Windows.Forms.ListViewItem>().Select(i => i.SubItems[1].Text));
        }

        [Fact]
        public void ConnectPartsOpenTheirPickerAlone()
        {
            ModuleInfo demo = Host.Load("demo", "JobsDemo");
            Form form = Host.NewForm();
            // Column 13 of row 60 is the interrupt, and column 25 is the trap.
            TpsCtrlChangeInstruction editor = Host.Open(form, demo, 60, 13, 0);
            TpsCtrlEditDataObjectReference data = Host.Find<TpsCtrlEditDataObjectReference>(form);
            Pick(data, "intno2");
            data.ActionItem.PerformClick();
            Assert.Equal("intno2", editor.InstructionText);

            form = Host.NewForm();
            editor = Host.Open(form, demo, 60, 25, 0);
            Assert.Null(Host.Find<TpsCtrlEditDataObjectReference>(form));
            TpsCtrlProcCallWizard traps = Host.Find<TpsCtrlProcCallWizard>(form);
            Pick(traps, "otherTrap");
            traps.ActionItem.PerformClick();
            Assert.Equal("otherTrap", editor.InstructionText);
        }

        [Fact]
        public void ProcedureCallTakesAnotherProcedure()
        {
            Form form = Host.NewForm();
            TpsCtrlChangeInstruction editor = Host.Open(form, Host.Load("demo", "JobsDemo"), 26, 5, 0);
            TpsCtrlProcCallWizard wizard = Host.Find<TpsCtrlProcCallWizard>(form);
            // The wizard lists the module's procedures check, main, myProc and otherProc, in that
            // order.
            Assert.Equal(new[] { "check", "main", "myProc", "otherProc" }, Host.Rows(Host.Find<ListView>(wizard)));
            Pick(wizard, "otherProc");
            wizard.ActionItem.PerformClick();
            Assert.Equal(DialogResult.OK, editor.DialogResult);
            // The wizard's OK alone closes the editor, and the new call is written as "otherProc;"
            // with no arguments.
            Assert.Equal("otherProc;", editor.InstructionText);
        }

        [Fact]
        public void ProcedureWithTooManyParametersIsRefused()
        {
            Form form = Host.NewForm();
            Host.Open(form, Host.Load("manyargs", "ManyArgs"), 3, 5, 0);
            TpsCtrlProcCallWizard wizard = Host.Find<TpsCtrlProcCallWizard>(form);
            Pick(wizard, "wide");
            // Picking the procedure named wide shows the too-many-arguments message, and the
            // wizard's OK stays disabled.
            Assert.Equal(Host.Strings.GetString("CHANGEINSTR_TXT_ADDPROCCALLWIZTOOMANYARGS"), Host.Answer(DialogResult.OK));
            Assert.False(wizard.ActionItem.Enabled);
        }

        [Fact]
        public void InsertModeListsTheSameProcedures()
        {
            ModuleInfo demo = Host.Load("demo", "JobsDemo");
            // This constructor takes no existing instruction, and the test expects the same
            // procedures as when changing an existing call.
            TpsCtrlProcCallWizard wizard = new TpsCtrlProcCallWizard(new Rapid(), new Module(demo), new TextPos(demo, 26, 5, 26, 5));
            wizard.ShowMe(Host.NewForm());
            wizard.Init();
            Assert.Equal(new[] { "check", "main", "myProc", "otherProc" }, Host.Rows(Host.Find<ListView>(wizard)));
        }

        [Fact]
        public void DataObjectReferenceTakesOtherOrNewData()
        {
            ModuleInfo module = Host.Load("dataref", "DataRef");
            Form form = Host.NewForm();
            TpsCtrlChangeInstruction editor = Host.Open(form, module, 8, 15, 0); // ITimer 1, <EXP>;
            TpsCtrlEditDataObjectReference data = Host.Find<TpsCtrlEditDataObjectReference>(form);
            Assert.Equal(new[] { Host.Strings.GetString("CINSTR_NEW"), "intno1", "intno2" }, Host.Rows(Host.Find<ListView>(data)));
            Pick(data, "intno2");
            data.ActionItem.PerformClick();
            Assert.Equal("intno2", editor.InstructionText);

            form = Host.NewForm();
            editor = Host.Open(form, module, 7, 10, 0); // Incr <VAR>;
            data = Host.Find<TpsCtrlEditDataObjectReference>(form);
            Assert.Equal(new[] { Host.Strings.GetString("CINSTR_NEW"), "cnt" }, Host.Rows(Host.Find<ListView>(data)));
            Host.Find<ListView>(data).ActivateItem(0); // New...
            TpsCtrlRapidDataAdd add = Host.Find<TpsCtrlRapidDataAdd>(form);
            add.Controls.Find("RapidDataAddName", true)[0].Text = "total";
            // The new data dialog's OK declares total in the module; the picker's OK then takes
            // total as the reference.
            add.ActionItem.PerformClick();
            data.ActionItem.PerformClick();
            Assert.Equal("total", editor.InstructionText);
            Assert.Contains("VAR num total;", VirtualController.GetModuleText("DataRef"));
        }

        [Theory]
        [InlineData(SymbolTransferMode.Var, "vr byVar")]
        [InlineData(SymbolTransferMode.Pers, "prs byPers")]
        [InlineData(SymbolTransferMode.InOut, "vr prs byInOut")]
        [InlineData(SymbolTransferMode.ByValue, "cst vr prs byVal byVar byPers byInOut half")]
        public void ScopeManagerOffersWhatTheParameterModeTakes(SymbolTransferMode mode, string expected)
        {
            string url = Host.Load("scope", "Scope").Url;
            // This TextPos is built without a module, with the same start and end at row 7, column
            // 5.
            TextPos pos = new TextPos(7, 5, 7, 5); // inside main
            ScopeManager scope = new ScopeManager(pos, url);
            InstructionParameter param = new InstructionParameter("Value", true, "num", "", 1, "RAPID/num");
            string type;
            // GetArguments returns data for the given transfer mode. Only for ByValue does the
            // test add the functions whose result fits the type it reports.
            var offered = scope.GetArguments(new Rapid(), url, mode, param, pos, true, out type, "").AsEnumerable();
            if (mode == SymbolTransferMode.ByValue)
            {
                offered = offered.Concat(scope.GetFunctionArguments(new Rapid(), url, type, ""));
            }
            // Only the module's own names are compared. The x in this list appears in no expected
            // string, so it must never be offered.
            string[] own = "cst vr prs byVal byVar byPers byInOut half x".Split(' ');
            // For example, Pers keeps only the persistent prs and the parameter byPers, while
            // ByValue offers all the own names except x, including the function half.
            Assert.Equal(expected.Split(' '), offered.Select(s => s.Name).Where(own.Contains).ToArray());
            // A position inside row 11 resolves to the routine whose URL ends with /Scope/half.
            Assert.EndsWith("/Scope/half", scope.FindRoutineFromTextPos(new TextPos(11, 5, 11, 5), url));
        }
    }
}
