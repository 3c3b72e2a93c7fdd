/*
 * Checks that the expression box, the scope manager and the GOTO dialog take names and types from
 * the program VirtualController loads from data/ctl. The constructor reloads that program before
 * every test, and the attribute below keeps the tests sequential because that load is shared.
 */
using System;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Controls.TpsCtrlChangeInstrucution;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

// The controller stand-in holds one program (VirtualController.Load): tests must not run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    /// <summary>The controller stand-in answering the library's own classes, on tests/data/ctl/CtlTest.mod.</summary>
    public class ControllerTests
    {
        private static readonly string Url = DclBase.ControllerUrl + "/RAPID/T_ROB1/CtlTest";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts from the program as
        /// loaded from disk.
        /// </summary>
        public ControllerTests()
        {
            VirtualController.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "ctl"));
        }

        /// <summary>
        /// The empty expected type covers two cases: the text that uses flag, and the text that
        /// names data absent from the program.
        /// </summary>
        [Theory]
        [InlineData("reg1 + regArr{2} * Abs(-3)", "num")]
        [InlineData("flag + 1", "")]
        [InlineData("nosuchdata + 1", "")]
        public void ExpressionTypeComesFromTheProgram(string text, string type)
        {
            ExpressionTextBox box = new ExpressionTextBox();
            box.SetContext(Url, new TextPos(7, 5, 7, 5));
            box.ExpectDataType = "num";
            box.Text = text;
            Assert.Equal(type, box.ReturnDataType);
        }

        [Fact]
        public void ScopeManagerSeesOnlyTheRoutinesOwnData()
        {
            TextPos pos = new TextPos(7, 5, 7, 5); // inside first()
            string type;
            // At a position inside first(), the data offered for a num value include that
            // routine's own local and the module-level reg1, but not the other routine's local or
            // flag.
            RobSymbolDynamic[] data = new ScopeManager(pos, Url).GetArguments(new Rapid(), Url,
                new InstructionParameter("Value", true, "num", "", 1, "RAPID/num"), pos, true, out type, "");
            string[] names = data.Select(d => d.Name).ToArray();
            Assert.Contains("firstLocal", names);
            Assert.Contains("reg1", names);
            Assert.DoesNotContain("secondLocal", names);
            Assert.DoesNotContain("flag", names);
        }

        [Fact]
        public void GotoTakesTheLabelPickedFromTheModule()
        {
            Module module = new Module(ModuleInfo.CreateFromUrl(Url));
            // The dialog is built from this object and its text, so the object must be the GOTO
            // statement.
            ObjectInfo goTo = module.GetObject(new TextPos(8, 5, 8, 14), ObjectDestination.THIS_LEVEL);
            Assert.Equal(ObjectType.GOTO_STATEMENT, goTo.Type);
            TpsCtrlChangeGotoStatement dialog = new TpsCtrlChangeGotoStatement(goTo, module.GetText(goTo.Position), null, module);
            dialog.ShowMe(Host.NewForm());
            // Activating row 0 brings up the label wizard under the dialog's parent. Its rows are
            // sorted before comparing, so the wizard's own order does not matter.
            Host.Find<ListView>(dialog).ActivateItem(0);
            TpsCtrlProcCallWizard wizard = Host.Find<TpsCtrlProcCallWizard>(dialog.Parent);
            ListView labels = Host.Find<ListView>(wizard);
            Assert.Equal(new[] { "lbl1", "lbl12" }, labels.Items.Cast<Windows.Forms.ListViewItem>().Select(i => i.Text).OrderBy(t => t));
            labels.ActivateItem(labels.Items.Cast<Windows.Forms.ListViewItem>().ToList().FindIndex(i => i.Text == "lbl12"));
            // The wizard is confirmed before the dialog, so the picked label has reached the
            // dialog before its statement text is read.
            wizard.ActionItem.PerformClick();
            dialog.ActionItem.PerformClick();
            Assert.Equal("GOTO lbl12;", dialog.StatementText);
            Assert.Equal("GOTO lbl12;", dialog.StatementText); // a second read gives the same
        }
    }
}
