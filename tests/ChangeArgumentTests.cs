/*
 * Facts here drive the instruction editor and its argument editor the way a user would, by
 * clicking command-bar items, activating list rows and, where no public entry exists, invoking
 * protected Control handlers or reading private viewer fields through reflection. Open places the
 * instruction editor for one module line on the form and activates an argument row, which makes
 * the argument editor appear. Filter, Tap and the menu items then act on that argument editor. Ok
 * confirms both dialogs and hands back the rewritten instruction, which most facts compare with
 * the expected line.
 */
using System;
using System.Linq;
using BindingFlags = System.Reflection.BindingFlags;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using TabControl = System.Windows.Forms.TabControl;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    /// <summary>The argument editor beyond picking data: new data, expression, text, filter, parameter modes and
    /// switching arguments, on the sample module and tests/data/params/Params.mod.</summary>
    public class ChangeArgumentTests
    {
        /// <summary>
        /// Reflection flags for the protected Control handlers and private viewer fields used by
        /// Filter and Tap; without NonPublic the lookups find nothing, and Instance is needed
        /// because none of those members is static.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// A field initializer, so each fact gets its own form, since xUnit creates a new instance
        /// of the class for every fact.
        /// </summary>
        private Form _form = Host.NewForm();

        /// <summary>Opens the editor on the line at the row/column and the argument editor on the argument row.</summary>
        private TpsCtrlChangeArgument Open(string folder, string module, int row, int column, int argumentRow, out TpsCtrlChangeInstruction editor)
        {
            // The first ListView found in the instruction editor is its argument list, and
            // activating a row there is what brings up the argument editor that is then looked up
            // on the form.
            editor = Host.Open(_form, Host.Load(folder, module), row, column, 0);
            Host.Find<ListView>(editor).ActivateItem(argumentRow);
            return Host.Find<TpsCtrlChangeArgument>(_form);
        }

        private static string Ok(TpsCtrlChangeInstruction editor, TpsCtrlChangeArgument argument)
        {
            // The argument editor is confirmed before the instruction editor so its choice is
            // taken first; the assert fails the fact when the instruction editor does not close
            // with OK.
            argument.ActionItem.PerformClick();
            editor.ActionItem.PerformClick();
            Assert.Equal(DialogResult.OK, editor.DialogResult);
            return editor.InstructionText;
        }

        private static ListView Functions(TpsCtrlChangeArgument argument)
        {
            // The first control on the second tab page of the first TabControl in the argument
            // editor; the cast throws if that page holds anything other than a ListView.
            return (ListView)Host.Find<TabControl>(argument).TabPages[1].Controls[0];
        }

        /// <summary>Types a filter on the open filter panel and applies it.</summary>
        private static void Filter(Control dialog, string text)
        {
            Control pad = Host.Find<TpsCtrlFilterPanel>(dialog);
            // Each character becomes the name of a key searched through the whole pad, so "L"
            // looks up a control named L, then FilterApply applies. Find(...)[0] throws when no
            // control has that name, so the panel must already be open and must have a key for
            // every character.
            foreach (string key in text.Select(c => c.ToString()).Concat(new[] { "FilterApply" }))
            {
                // OnClick is protected, so it is invoked through reflection to raise Click as a
                // tap would.
                typeof(Control).GetMethod("OnClick", Private).Invoke(pad.Controls.Find(key, true)[0], new object[] { EventArgs.Empty });
            }
        }

        /// <summary>A tap on item <paramref name="index"/> of the argument row.</summary>
        private static void Tap(TpsCtrlArgumentViewser viewer, int index)
        {
            // The press starts just past the left scroll area: its width plus the private scroll
            // index, both read through reflection.
            int x = ((System.Drawing.Rectangle)typeof(TpsCtrlArgumentViewser).GetField("_scrollRectLeft", Private).GetValue(viewer)).Width
                + (int)typeof(TpsCtrlArgumentViewser).GetField("_scrollIndex", Private).GetValue(viewer);
            using (System.Drawing.Graphics g = viewer.CreateGraphics())
            {
                // Adds the measured width of every argument before the wanted one. Example: a
                // 20-pixel scroll area, scroll index 0 and arguments "myProc " and "reg1"
                // measuring 50 and 30 put Tap(viewer, 2) at 20 + 0 + 80 + 3 = 103.
                x += viewer.Arguments.Take(index).Sum(a => (int)g.MeasureString(a.FormatedText, viewer.Font).Width);
            }
            // OnMouseDown is protected, so a single left press is sent through reflection at half
            // the viewer's height; the extra 3 pixels keep the point inside the item rather than
            // on its left edge.
            typeof(Control).GetMethod("OnMouseDown", Private).Invoke(viewer, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x + 3, viewer.Height / 2, 0) });
        }

        [Fact]
        public void NewDataIsDeclaredAndTakenAndTheRoutineStaysInView()
        {
            TpsCtrlChangeInstruction editor;
            TpsCtrlChangeArgument argument = Open("params", "Params", 18, 10, 0, out editor); // Incr c; first line of twice(INOUT num c)
            TpsCtrlArgumentBrowser data = Host.Find<TpsCtrlArgumentBrowser>(argument);
            Assert.Contains("c", Host.Rows(data));
            data.ActivateItem(0); // New
            TpsCtrlRapidDataAdd add = Host.Find<TpsCtrlRapidDataAdd>(_form);
            // The name box is found by its control name; Find(...)[0] throws if the add dialog has
            // no such control.
            add.Controls.Find("RapidDataAddName", true)[0].Text = "total";
            add.ActionItem.PerformClick();
            Assert.Contains("VAR num total;", VirtualController.GetModuleText("Params")); // a line above the routine
            Assert.Equal("total", data.SelectedItem.Text);
            Assert.Contains("c", Host.Rows(data)); // still searched inside the routine, which moved down a line
            Assert.Equal("Incr total;", Ok(editor, argument));
        }

        [Fact]
        public void ExpressionAndTextAreWrittenIntoTheArgument()
        {
            TpsCtrlChangeInstruction editor;
            TpsCtrlChangeArgument argument = Open("demo", "JobsDemo", 23, 14, 0, out editor); // WaitTime 0.5;
            Host.Click(argument, 2); // Expression...
            TpsCtrlExpressionEditor expression = Host.Find<TpsCtrlExpressionEditor>(_form);
            // The expression editor opens on the argument's current value, and picking reg1
            // replaces that value rather than appending to it, as the expected WaitTime reg1;
            // shows.
            Assert.Equal("0.5", Host.Find<ExpressionTextBox>(expression).Text);
            Host.Pick(expression.DataTypeListView, "reg1");
            expression.ActionItem.PerformClick();
            Assert.Equal("WaitTime reg1;", Ok(editor, argument));

            argument = Open("demo", "JobsDemo", 22, 13, 0, out editor); // TPWrite msg \Num:=reg1;
            // Item 3 of the argument editor's command bar is a popup. It is clicked first, then
            // its child "ABC..." opens the text pad; Single throws unless exactly one child has
            // that text.
            MenuItem edit = argument.Menu.MenuItems[3];
            edit.PerformClick();
            edit.MenuItems.Cast<MenuItem>().Single(i => i.Text == "ABC...").PerformClick();
            AlphaPad pad = Host.Find<AlphaPad>(_form);
            // The pad holds the argument with its quotes, and the replacement is written back as
            // typed. The expected line has no space before \Num.
            Assert.Equal("\"msg\"", pad.SelectedText);
            pad.SelectedText = "\"bye\"";
            pad.ActionItem.PerformClick();
            Assert.Equal("TPWrite \"bye\"\\Num:=reg1;", Ok(editor, argument));
        }

        [Fact]
        public void RowsFollowTheParameterTypeAndMode()
        {
            TpsCtrlChangeInstruction editor;
            TpsCtrlChangeArgument argument = Open("params", "Params", 11, 11, 0, out editor); // setOut dv, 0;
            // The exact order is asserted, with New first. Picking "1" then replaces dv in the
            // first argument.
            Assert.Equal(new[] { "New", "0", "1", "dv" }, Host.Rows(Host.Find<TpsCtrlArgumentBrowser>(argument)));
            Host.Pick(Host.Find<TpsCtrlArgumentBrowser>(argument), "1");
            Assert.Equal("setOut 1, 0;", Ok(editor, argument));

            argument = Open("params", "Params", 12, 10, 0, out editor); // Incr cnt; INOUT: variables and persistents, no functions
            string[] rows = Host.Rows(Host.Find<TpsCtrlArgumentBrowser>(argument));
            Assert.Contains("cnt", rows);
            Assert.Contains("keep", rows);
            Assert.DoesNotContain("lim", rows);
            Assert.Empty(Functions(argument).Items);
            // The argument editor is cancelled before the next Open puts another editor on the
            // same form.
            argument.CancelItem.PerformClick();

            argument = Open("params", "Params", 13, 15, 1, out editor); // ITimer 1, intno1; VAR Interrupt: variables only
            Assert.Equal(new[] { "New", "intno1", "intno2" }, Host.Rows(Host.Find<TpsCtrlArgumentBrowser>(argument)));
            argument.CancelItem.PerformClick();

            argument = Open("params", "Params", 14, 14, 2, out editor); // UIMsgBox \Buttons: no new buttondata
            TpsCtrlArgumentBrowser data = Host.Find<TpsCtrlArgumentBrowser>(argument);
            // The New row is listed but disabled, and activating it anyway opens no add dialog, as
            // the null from Host.Find shows.
            Assert.False(data.Items[0].Enabled);
            data.ActivateItem(0);
            Assert.Null(Host.Find<TpsCtrlRapidDataAdd>(_form));
        }

        [Fact]
        public void FilterNarrowsTheDataAndIsKeptForTheParameter()
        {
            TpsCtrlChangeInstruction editor;
            TpsCtrlChangeArgument argument = Open("params", "Params", 11, 11, 1, out editor); // secs of setOut dv, 0;
            Host.Click(argument, 0); // Filter
            // Filtering on "L" leaves only lim besides New, which stays in the list with both
            // filters in this fact.
            Filter(argument, "L");
            Assert.Equal(new[] { "New", "lim" }, Host.Rows(Host.Find<TpsCtrlArgumentBrowser>(argument)));
            // A second click on the same command hides the panel again.
            Host.Click(argument, 0);
            Assert.Null(Host.Find<TpsCtrlFilterPanel>(argument));
            argument.CancelItem.PerformClick();
            // Reopening row 1 in the same instruction editor still shows the narrowed list, so the
            // filter is kept for that parameter. Row 0, reopened below, comes up unfiltered.
            Host.Find<ListView>(editor).ActivateItem(1);
            argument = Host.Find<TpsCtrlChangeArgument>(_form);
            Assert.Equal(new[] { "New", "lim" }, Host.Rows(Host.Find<TpsCtrlArgumentBrowser>(argument)));
            argument.CancelItem.PerformClick();
            Host.Find<ListView>(editor).ActivateItem(0); // value: its own filter, none
            Assert.Contains("dv", Host.Rows(Host.Find<TpsCtrlArgumentBrowser>(Host.Find<TpsCtrlChangeArgument>(_form))));

            Form form = Host.NewForm();
            // A line holding an <EXP> placeholder brings up the data reference editor on the new
            // form. Its filter on "INTNO2" still finds intno2, so matching there ignores case.
            Host.Open(form, Host.Load("dataref", "DataRef"), 8, 15, 0); // ITimer 1, <EXP>;
            TpsCtrlEditDataObjectReference reference = Host.Find<TpsCtrlEditDataObjectReference>(form);
            Host.Click(reference, 0);
            Filter(reference, "INTNO2");
            Assert.Equal(new[] { "New", "intno2" }, Host.Rows(Host.Find<ListView>(reference)));
        }

        [Fact]
        public void TapOnAnotherArgumentEditsThatOne()
        {
            TpsCtrlChangeInstruction editor;
            TpsCtrlChangeArgument argument = Open("demo", "JobsDemo", 26, 12, 0, out editor); // myProc reg1, cnt \sw;
            TpsCtrlArgumentViewser viewer = Host.Find<TpsCtrlArgumentViewser>(argument);
            TpsCtrlArgumentBrowser data = Host.Find<TpsCtrlArgumentBrowser>(argument);
            Assert.NotEmpty(Functions(argument).Items);
            // Viewer items count from the instruction name: 0 is myProc, 1 reg1, 2 cnt and 3 \sw.
            // LabelItem then shows the tapped argument's parameter name, c for cnt.
            Tap(viewer, 2);
            Assert.Equal("c", argument.LabelItem.Text);
            Assert.Empty(Functions(argument).Items); // INOUT
            Tap(viewer, 3); // a switch cannot be chosen: c stays, with its number pad
            Assert.Equal(2, viewer.SelectedIndex);
            Assert.True(argument.Menu.MenuItems[1].Enabled);
            // reg3, chosen for c, is kept when the tap moves on to n, whose browser selects its
            // current value reg1. Both choices end up in the final line.
            Host.Pick(data, "reg3");
            Tap(viewer, 1);
            Assert.Equal("n", argument.LabelItem.Text);
            Assert.Equal("reg1", data.SelectedItem.Text);
            Host.Pick(data, "reg2");
            Assert.Equal("myProc reg2, reg3\\sw;", Ok(editor, argument));

            argument = Open("demo", "JobsDemo", 25, 24, 1, out editor); // SetDataVal "reg1", reg2; Value: ANYTYPE# browsed as num
            viewer = Host.Find<TpsCtrlArgumentViewser>(argument);
            // The two taps move off Value and back to it before the data type menu is checked.
            Tap(viewer, 1);
            Tap(viewer, 2);
            MenuItem changeDataType = argument.Menu.MenuItems[3].MenuItems[0];
            Assert.True(changeDataType.Enabled); // still an ANYTYPE# argument
            changeDataType.PerformClick();
            // The type list opens as a master dialog on the form. Once bool is confirmed, the
            // browser offers flag for the Value argument.
            GTPUMasterDialog types = Host.Find<GTPUMasterDialog>(_form);
            Host.Pick(Host.Find<ListView>(types), "bool");
            types.ActionItem.PerformClick();
            Host.Pick(Host.Find<TpsCtrlArgumentBrowser>(argument), "flag");
            Assert.Equal("SetDataVal \"reg1\", flag;", Ok(editor, argument));

            viewer = new TpsCtrlArgumentViewser(null) { Arguments = new System.Collections.Generic.List<TpsCtrlArgumentViewerItem> { new TpsCtrlArgumentViewerItem("MoveL ", 0) } };
            viewer.UpdateArgument(null); // nothing selected yet: nothing to update
            Assert.Null(viewer.Arguments[0].Parameter);
        }

        [Fact]
        public void ManyDataOfTheTappedArgumentAskFirst()
        {
            TpsCtrlChangeInstruction editor = Host.Open(_form, Host.LoadMany("manytpwrite", "TPWrite \"x\" \\Num:=n1;"), 504, 13, 0);
            Host.Find<ListView>(editor).ActivateItem(0); // String
            TpsCtrlChangeArgument argument = Host.Find<TpsCtrlChangeArgument>(_form);
            TpsCtrlArgumentViewser viewer = Host.Find<TpsCtrlArgumentViewser>(argument);
            // The tap asks a question before switching. Answered No, the selection stays on the
            // String argument at index 1, whose browser offers only New.
            Tap(viewer, 3); // the num after \Num:=
            Host.Answer(DialogResult.No);
            Assert.Equal(1, viewer.SelectedIndex);
            Assert.Equal(new[] { "New" }, Host.Rows(Host.Find<TpsCtrlArgumentBrowser>(argument)));
            Assert.False(argument.Menu.MenuItems[1].Enabled); // no number pad for the string
            // Tapping again and answering Yes switches to the Num argument and fills its browser.
            Tap(viewer, 3);
            Host.Answer(DialogResult.Yes);
            Assert.Equal("Num", argument.LabelItem.Text);
            Assert.Equal(502, Host.Find<TpsCtrlArgumentBrowser>(argument).Items.Count); // narrowed to the first letter of n1
        }
    }
}
