using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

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
    }
}
