using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using TabControl = System.Windows.Forms.TabControl;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    /// <summary>Stand-in answers that the editors' branches rest on, on tests/data/audit/Audit.mod.</summary>
    public class AuditTests
    {
        [Fact]
        public void OnlyAnAnytypePlaceholderAsksForADataTypeFirst()
        {
            Form form = Host.NewForm();
            TpsCtrlChangeInstruction editor = Host.Open(form, Host.Load("audit", "Audit"), 5, 18, 0); // MoveL <EXP>, ...
            Host.Find<ListView>(editor).ActivateItem(0); // ToPoint, a robtarget
            TpsCtrlChangeArgument argument = Host.Find<TpsCtrlChangeArgument>(form);
            Assert.Same(argument, Host.Find<GTPUMasterDialog>(form));
            Assert.Contains("p1", Host.Find<TpsCtrlArgumentBrowser>(argument).Items.Cast<ListViewItem>().Select(i => i.Text));

            editor = Host.Open(form, Host.Load("audit", "Audit"), 6, 16, 0); // SetDataVal "reg1", <EXP>
            Host.Find<ListView>(editor).ActivateItem(1); // Value, ANYTYPE#
            Assert.Equal("TpsCtrlChangeDataType", Host.Find<GTPUMasterDialog>(form).GetType().Name);
        }

        [Fact]
        public void StarInTheExpressionEditorReplacesRecordDataByTheCurrentPosition()
        {
            Form form = Host.NewForm();
            TpsCtrlChangeInstruction editor = Host.Open(form, Host.Load("demo", "JobsDemo"), 19, 11, 0); // MoveL p10, ...
            Host.Find<ListView>(editor).ActivateItem(0);
            TpsCtrlChangeArgument argument = Host.Find<TpsCtrlChangeArgument>(form);
            argument.Menu.MenuItems[2].PerformClick(); // Insert expression
            GTPUMasterDialog expressionEditor = Host.Find<GTPUMasterDialog>(form);
            ListView data = Host.Find<ListView>(Host.Find<TabControl>(expressionEditor).TabPages[0]);
            VirtualController.Calibrated = false;
            try
            {
                data.ActivateItem(1); // "*"
                Assert.Equal("The mechanical unit is not calibrated.", Host.Answer(DialogResult.OK));
            }
            finally
            {
                VirtualController.Calibrated = true;
            }
            data.ActivateItem(1);
            expressionEditor.ActionItem.PerformClick();
            argument.ActionItem.PerformClick();
            editor.ActionItem.PerformClick();
            Assert.Equal("MoveL [[500,0,500],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]], v1000, z50, tool0;", editor.InstructionText);
        }

        [Fact]
        public void AssignmentTargetsAreTheWritableDataAndParametersOfTheRoutine()
        {
            Form form = Host.NewForm();
            Host.Open(form, Host.Load("demo", "JobsDemo"), 71, 0, 0); // c := c + n; in myProc(num n, INOUT num c \switch sw)
            string[] targets = Host.Find<TpsCtrlExpressionEditor>(form).DataTypeListView.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
            Assert.Equal(new[] { "New...", "c", "cnt", "mat", "n", "reg1", "reg2", "reg3", "reg4", "reg5", "regArr" }, targets);
        }
    }
}
