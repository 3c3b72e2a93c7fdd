/*
 * Drives the change-instruction dialog and its expression editor as the host would. Each test
 * loads a program folder through Host and opens the dialog at a row and column. It then presses
 * buttons and menu items, picks list rows, types into the AlphaPad and answers message boxes
 * before reading the resulting text. The helper properties look up the visible editor and box
 * under the test's form on every read. The last theory checks ExpressionParser on its own, without
 * any dialog.
 */
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls.TpsCtrlChangeInstrucution;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    /// <summary>Expressions, assignments, RETURN, RAISE and text edits, driven as the host drives them.</summary>
    public class ExpressionAndTextEditTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test opens its dialogs on a form of
        /// its own.
        /// </summary>
        private Form _form = Host.NewForm();

        /// <summary>
        /// Reloads the folder, then opens the dialog on the object found at row and column; argNo
        /// selects which argument slot is edited.
        /// </summary>
        private TpsCtrlChangeInstruction Open(string folder, string module, int row, int column, int argNo = 0)
        {
            return Host.Open(_form, Host.Load(folder, module), row, column, argNo);
        }

        /// <summary>
        /// Looked up anew on each read, so it is null once the editor has closed, as the many-data
        /// test checks.
        /// </summary>
        private TpsCtrlExpressionEditor Editor
        {
            get { return Host.Find<TpsCtrlExpressionEditor>(_form); }
        }

        private ExpressionTextBox Box
        {
            get { return Host.Find<ExpressionTextBox>(Editor); }
        }

        /// <summary>Taps a button of the expression editor: MovL, MovR, AddBtn, DelBtn, AddParBtn, DelPar.</summary>
        private void Press(string button)
        {
            ((System.Windows.Forms.Button)Editor.Controls.Find("ChgInstExpEd" + button, true)[0]).PerformClick();
        }

        /// <summary>Taps an item of the expression editor's Edit menu.</summary>
        private void Edit(string text)
        {
            // The second top-level entry is taken as Edit and clicked first, the way a user opens
            // it. Single then fails the test unless exactly one item carries the given text.
            Windows.Forms.MenuItem edit = Editor.Menu.MenuItems[1];
            edit.PerformClick();
            edit.MenuItems.Cast<Windows.Forms.MenuItem>().Single(i => i.Text == text).PerformClick();
        }

        /// <summary>Types text into the open AlphaPad and taps OK.</summary>
        private void Type(string text)
        {
            // The typed text replaces the pad's selection, and OK hands it to the dialog that
            // opened the pad.
            AlphaPad pad = Host.Find<AlphaPad>(_form);
            pad.SelectedText = text;
            pad.ActionItem.PerformClick();
        }

        /// <summary>
        /// The dialog's result is checked before its text is read, so any result other than OK
        /// fails the test first.
        /// </summary>
        private static string Ok(TpsCtrlChangeInstruction dialog, GTPUMasterDialog editor)
        {
            editor.ActionItem.PerformClick();
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            return dialog.InstructionText;
        }

        [Fact]
        public void AssignmentTakesDataPickedForTheValue()
        {
            TpsCtrlChangeInstruction dialog = Open("assign", "Assign", 7, 0);
            Assert.Equal("reg1 := reg2 + 1;", Box.Text);
            Assert.Equal("reg1", Box.SelectedItem.Text); // the target: writable data only
            // While the target reg1 is selected, reg3 is listed but limit is not; once reg2 is
            // selected, limit appears. The list therefore depends on which side of the assignment
            // is selected.
            Assert.Contains("reg3", Host.Rows(Editor.DataTypeListView));
            Assert.DoesNotContain("limit", Host.Rows(Editor.DataTypeListView));
            Press("MovR");
            Assert.Equal("reg2", Box.SelectedItem.Text);
            Assert.Contains("limit", Host.Rows(Editor.DataTypeListView));
            Host.Pick(Editor.DataTypeListView, "reg3");
            Assert.Equal("reg1 := reg3 + 1;", Ok(dialog, Editor));
        }

        [Fact]
        public void AssignmentTargetsAreTheWritableDataAndParametersOfTheRoutine()
        {
            Open("demo", "JobsDemo", 71, 0); // c := c + n; in myProc(num n, INOUT num c \switch sw)
            // The rows are New followed by the names in sorted order. The parameters n and c are
            // among them, and the switch sw is absent.
            Assert.Equal(new[] { "New", "c", "cnt", "mat", "n", "reg1", "reg2", "reg3", "reg4", "reg5", "regArr" }, Host.Rows(Editor.DataTypeListView));
        }

        [Fact]
        public void ExpressionIsEditedWithTheButtonsAndTheOperatorList()
        {
            TpsCtrlChangeInstruction dialog = Open("assign", "Assign", 7, 0);
            // Starting on reg1, two moves right pass reg2 and reach the operator.
            Press("MovR");
            Press("MovR");
            Assert.Equal("+", Box.SelectedItem.Text);
            Host.Pick(Editor.DataTypeListView, "*"); // the list offers operators for an operator
            Assert.Equal("reg1 := reg2 * 1;", Box.Text);
            Assert.Equal("1", Box.SelectedItem.Text);
            // With 1 selected, AddBtn appends an operator and a placeholder.
            Press("AddBtn");
            Assert.Equal("reg1 := reg2 * 1 + <EXP>;", Box.Text);
            // Confirming while a placeholder remains is refused with the
            // CINSTR_EXP_EMPTY_PLHOLDERS message, and answering OK keeps the editor open.
            Editor.ActionItem.PerformClick();
            Assert.Equal(Host.Strings.GetString("CINSTR_EXP_EMPTY_PLHOLDERS"), Host.Answer(DialogResult.OK));
            // DelBtn takes the added part away again, and MovL lands back on *.
            Press("DelBtn");
            Press("MovL");
            Assert.Equal("*", Box.SelectedItem.Text);
            // With an operator selected, AddParBtn wraps the expression around it in brackets;
            // DelPar removes them and restores the earlier text.
            Press("AddParBtn");
            Assert.Equal("reg1 := (reg2 * 1);", Box.Text);
            Press("DelPar");
            Assert.Equal("reg1 := reg2 * 1;", Ok(dialog, Editor));

            Open("assign", "Assign", 8, 0); // pp := pp;
            // In pp := pp; one move reaches the value, and AddBtn leaves the new operator
            // selected. Deleting after moving back to pp leaves a single placeholder for the whole
            // value.
            Press("MovR");
            Press("AddBtn");
            Assert.Equal("pp := pp * <EXP>;", Box.Text);
            Assert.Equal("*", Box.SelectedItem.Text);
            Press("MovL");
            Press("DelBtn");
            Assert.Equal("pp := <EXP>;", Box.Text);

            dialog = Open("demo", "JobsDemo", 36, 8); // IF reg1 > 5: + after the num operand 5
            Press("MovR");
            Press("MovR");
            Assert.Equal("5", Box.SelectedItem.Text);
            Press("AddBtn");
            Assert.Equal("reg1 > 5 + <EXP>", Box.Text);
            // This move reaches the new placeholder, so the pick fills it instead of replacing 5.
            Press("MovR");
            Host.Pick(Editor.DataTypeListView, "reg3");
            Assert.Equal("reg1 > 5 + reg3", Ok(dialog, Editor));
        }

        [Fact]
        public void ArgumentExpressionIsEditedInItsLine()
        {
            TpsCtrlChangeInstruction dialog = Open("demo", "JobsDemo", 21, 11, 2); // ToPoint: slot 2 after the optional Conc
            Assert.Equal("Offs(p10,0,0,100)", Box.Text);
            // From the whole call, four moves pass p10 and the two zeros to reach 100.
            for (int i = 0; i < 4; i++)
            {
                Press("MovR");
            }
            Assert.Equal("100", Box.SelectedItem.Text);
            // This Edit item changes only the selected 100. The rest of the instruction, including
            // the optional \T argument, comes back unchanged.
            Edit(Host.Strings.GetString("CINSTR_EXP_ABC_SEL"));
            Type("200");
            Assert.Equal("MoveJ Offs(p10,0,0,200), v1000 \\T:=2, z10, tool0;", Ok(dialog, Editor));
        }

        [Fact]
        public void ConditionIsEditedAsABoolExpression()
        {
            TpsCtrlChangeInstruction dialog = Open("demo", "JobsDemo", 36, 8); // IF reg1 > 5 THEN
            Assert.Equal("reg1 > 5", Box.Text);
            Assert.Equal("bool", Box.ReturnDataType);
            // The operand selected on opening is reg1, so the pick replaces it.
            Host.Pick(Editor.DataTypeListView, "reg3");
            Assert.Equal("reg3 > 5", Ok(dialog, Editor));

            dialog = Open("demo", "JobsDemo", 36, 8);
            Edit(Host.Strings.GetString("CINSTR_EXP_ABC_ALL"));
            Type(" "); // a blank text: nothing of the old text stays selected
            // After the whole text was replaced by a blank, AddBtn provides a placeholder for the
            // pick, so only reg3 remains.
            Press("AddBtn");
            Host.Pick(Editor.DataTypeListView, "reg3");
            Assert.Equal("reg3", Ok(dialog, Editor));
        }

        [Fact]
        public void RecordComponentsAndArrayIndexesAreAddedAndRemoved()
        {
            Open("demo", "JobsDemo", 28, 0);
            // One move selects trans. Removing the component cuts p20.trans.x back to p20, and
            // adding one afterwards restores only the first level, trans.
            Press("MovR");
            Assert.Equal("trans", Box.SelectedItem.Text);
            Edit(Host.Strings.GetString("CINSTR_EXP_REMRECCOMP"));
            Assert.Equal("p20 := p10.trans.x + 10;", Box.Text);
            Edit(Host.Strings.GetString("CINSTR_EXP_ADDRECCOMP"));
            Assert.Equal("p20.trans := p10.trans.x + 10;", Box.Text);

            Open("demo", "JobsDemo", 27, 0);
            Press("MovR");
            Press("MovR");
            Press("MovR");
            Assert.Equal("regArr{2}", Box.SelectedItem.Text);
            // Removing the index drops the braces {2}, and a newly added index starts as a
            // placeholder.
            Edit(Host.Strings.GetString("CINSTR_EXP_REMARRIND"));
            Assert.Equal("reg1 := reg2 + regArr * mat{1,2};", Box.Text);
            Press("MovL"); // the selection had moved on to *
            Assert.Equal("regArr", Box.SelectedItem.Text);
            Edit(Host.Strings.GetString("CINSTR_EXP_ADDARRIND"));
            Assert.Equal("reg1 := reg2 + regArr{<EXP>} * mat{1,2};", Box.Text);
        }

        [Fact]
        public void FunctionOptionalArgumentIsHidden()
        {
            TpsCtrlChangeInstruction dialog = Open("demo", "JobsDemo", 31, 0);
            Press("MovR");
            Assert.Equal("NumToStr(reg1,2\\Exp)", Box.SelectedItem.Text);
            Edit("Optional Arguments");
            TpsCtrlOptionalParameters optional = Host.Find<TpsCtrlOptionalParameters>(_form);
            Host.Find<ListView>(optional).ActivateItem(1); // \Exp
            Host.Click(optional, 1); // Hide
            // Confirming the optional-arguments dialog returns to the expression editor, whose OK
            // drops \Exp from the statement.
            optional.ActionItem.PerformClick();
            Assert.Equal("msg := NumToStr(reg1,2);", Ok(dialog, Editor));

            Open("demo", "JobsDemo", 31, 0);
            Edit(Host.Strings.GetString("CINSTR_EXP_ABC_ALL"));
            Type("msg := NumToStr(reg1,2\\Foo:=3);"); // NumToStr has no Foo
            // Three moves reach the 2. Refresh lays out the items so that _area holds current
            // bounds before a tap position is computed from it.
            Press("MovR");
            Press("MovR");
            Press("MovR");
            Box.Refresh();
            int x = Box.SelectedItem._area.Right; // the 2; a tap after "\Foo:=" selects the 3
            using (System.Drawing.Graphics g = Box.CreateGraphics())
            {
                // The tap x is the right edge of the 2 plus the drawn width of \Foo:= plus 3
                // pixels, which falls on the 3.
                x += (int)g.MeasureString("\\Foo:=", Box.Font).Width + 3;
            }
            // OnMouseDown is not public, so reflection raises a left-button press at that x on the
            // box, as a tap would.
            typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Box, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, 1, 0) });
            Assert.Equal("3", Box.SelectedItem.Text);
        }

        [Fact]
        public void AbcAllRefusesAnAssignmentWithoutSemicolonOrAssignmentSign()
        {
            TpsCtrlChangeInstruction dialog = Open("assign", "Assign", 7, 0);
            Edit(Host.Strings.GetString("CINSTR_EXP_ABC_ALL"));
            Assert.Equal("reg1 := reg2 + 1;", Host.Find<AlphaPad>(_form).SelectedText);
            // Each refused entry brings a message that is answered OK while the pad stays open for
            // the next try; the accepted reg3 line closes the pad.
            Type("reg1 := reg2 + 2");
            Assert.Equal(Host.Strings.GetString("CINSTR_EXP_NOSEMICOLON"), Host.Answer(DialogResult.OK));
            Type("reg1 = reg2 + 2;");
            Assert.Equal(Host.Strings.GetString("CINSTR_EXP_NOASSIGNMENT"), Host.Answer(DialogResult.OK));
            Type("reg3 := reg2 + 2;");
            Assert.Null(Host.Find<AlphaPad>(_form));
            Edit(Host.Strings.GetString("CINSTR_EXP_ABC_ALL"));
            Type("reg3 := reg2 + regArr{2} * 3;"); // longer than the original statement
            Assert.Null(Host.Find<AlphaPad>(_form));
            Assert.Equal("reg3 := reg2 + regArr{2} * 3;", Ok(dialog, Editor));
        }

        [Fact]
        public void ChangeDataTypeChangesTheListedData()
        {
            Open("assign", "Assign", 7, 0);
            Press("MovR");
            Assert.Contains("reg3", Host.Rows(Editor.DataTypeListView));
            // Menu entry 2 opens the data-type dialog. After pos is chosen, the list holds pos
            // data such as pp instead of reg3.
            Host.Click(Editor, 2); // Change data type
            TpsCtrlChangeDataType types = Host.Find<TpsCtrlChangeDataType>(_form);
            Host.Pick(Host.Find<ListView>(types), "pos");
            types.ActionItem.PerformClick();
            Assert.Contains("pp", Host.Rows(Editor.DataTypeListView));
            Assert.DoesNotContain("reg3", Host.Rows(Editor.DataTypeListView));
        }

        [Fact]
        public void ReturnIsTypedByItsFunctionAndRaiseOffersErrorNumbers()
        {
            TpsCtrlChangeInstruction dialog = Open("demo", "JobsDemo", 90, 0); // RETURN a; in FUNC num addUp
            Assert.Equal("num", Editor.DataType);
            Host.Pick(Editor.DataTypeListView, "reg1");
            Assert.Equal("RETURN reg1;", Ok(dialog, Editor));

            // For RAISE the type is errnum, so the list offers error numbers such as ERR_MYERR and
            // leaves out reg1.
            dialog = Open("demo", "JobsDemo", 80, 0);
            Assert.Equal("errnum", Editor.DataType);
            Assert.Contains("ERR_MYERR", Host.Rows(Editor.DataTypeListView));
            Assert.DoesNotContain("reg1", Host.Rows(Editor.DataTypeListView));
            Host.Pick(Editor.DataTypeListView, "ERR_MYERR");
            Assert.Equal("RAISE ERR_MYERR;", Ok(dialog, Editor));
        }

        [Fact]
        public void LabelCommentAndLoopVariableAreEditedAsText()
        {
            TpsCtrlChangeInstruction dialog = Open("demo", "JobsDemo", 63, 0);
            // A label opens the AlphaPad directly with its name selected, and the colon is added
            // back after the new name.
            Assert.Equal("lbl1", Host.Find<AlphaPad>(_form).SelectedText);
            Type("lbl3");
            Assert.Equal("lbl3:", dialog.InstructionText);

            dialog = Open("demo", "JobsDemo", 64, 0);
            // A comment's text is taken exactly as typed, including the leading !.
            Type("! new comment");
            Assert.Equal("! new comment", dialog.InstructionText);

            dialog = Open("demo", "JobsDemo", 43, 9); // the loop variable i
            // FOR is refused as a reserved word and 1x under the name error, each message carrying
            // the name. The pad stays open until k is accepted.
            Type("FOR");
            Assert.Equal(string.Format(Host.Strings.GetString("VIEWRDA_TXT_RESERVEDWORD"), "FOR"), Host.Answer(DialogResult.OK));
            Type("1x");
            Assert.Equal(string.Format(Host.Strings.GetString("VIEWRCO_TXT_ERRPARAMNAME"), "1x"), Host.Answer(DialogResult.OK));
            Type("k");
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            Assert.Equal("k", dialog.InstructionText);
        }

        [Fact]
        public void StarTakesTheRobotPositionUnlessTheUnitIsNotCalibrated()
        {
            Open("demo", "JobsDemo", 21, 11, 2);
            Press("MovR"); // p10, a robtarget record
            // On the robtarget p10, * takes the current position. The expected text formats a
            // RobTarget filled from VirtualController.CurrentRobTarget, so no coordinates are
            // written into the test.
            Host.Pick(Editor.DataTypeListView, "*");
            RobTarget position = new RobTarget();
            position.FillFromString(VirtualController.CurrentRobTarget);
            Assert.Equal("Offs(" + position + ",0,0,100)", Box.Text);

            TpsCtrlChangeInstruction dialog = Open("demo", "JobsDemo", 35, 0); // jt1 := CJointT();
            Press("MovR");
            // The calibration flag is shared controller state, so finally restores it even when an
            // assert fails.
            VirtualController.Calibrated = false;
            try
            {
                Host.Pick(Editor.DataTypeListView, "*");
                // The box's title is the position error and its message is the not-calibrated one;
                // after OK the statement is unchanged.
                Assert.Equal(Host.Strings.GetString("VIEWJOG_TXT_POSERROR"), GTPUMessageBox.OpenBoxes.Last().Text);
                Assert.Equal(Host.Strings.GetString("VIEWJOG_TXT_MECHUNITNOTCALIBRATED"), Host.Answer(DialogResult.OK));
                Assert.Equal("jt1 := CJointT();", Box.Text);
            }
            finally
            {
                VirtualController.Calibrated = true;
            }
            Host.Pick(Editor.DataTypeListView, "*");
            JointTarget joints = new JointTarget();
            joints.FillFromString(VirtualController.CurrentJointTarget);
            Assert.Equal("jt1 := " + joints + ";", Ok(dialog, Editor));
        }

        [Fact]
        public void NewDataIsTakenAndANewPersistentIsWarnedOf()
        {
            Open("demo", "JobsDemo", 27, 0);
            Press("MovR");
            // Picking New opens the data-add dialog. With PERS storage, confirming raises a
            // message that is answered OK; reg6 then replaces reg2 and its declaration is written
            // into the module.
            Host.Pick(Editor.DataTypeListView, "New");
            TpsCtrlRapidDataAdd add = Host.Find<TpsCtrlRapidDataAdd>(_form);
            ((ComboBox)add.Controls.Find("RapidDataAddStorage", true)[0]).SelectedIndex = 1; // PERS
            add.ActionItem.PerformClick();
            Assert.Equal(Host.Strings.GetString("VIEWMOD_TXT_MSG"), Host.Answer(DialogResult.OK));
            Assert.Equal("reg1 := reg6 + regArr{2} * mat{1,2};", Box.Text);
            Assert.Contains("PERS num reg6;", VirtualController.GetModuleText("JobsDemo"));
        }

        [Fact]
        public void ListsOfferTypeRowsFunctionsWithPlaceholdersAndRecordComponents()
        {
            Open("placeholders", "Placeholders", 9, 0); // sig := <EXP>;
            // The list for sig's value offers New, the rows 0 and 1, then sig itself.
            Press("MovR");
            Assert.Equal(new[] { "New", "0", "1", "sig" }, Host.Rows(Editor.DataTypeListView));
            Open("placeholders", "Placeholders", 10, 0); // done := <EXP>;
            Press("MovR");
            // TRUE is offered as a row for done and fills its placeholder directly.
            Host.Pick(Editor.DataTypeListView, "TRUE");
            Assert.Equal("done := TRUE;", Box.Text);

            Open("demo", "JobsDemo", 21, 11, 2);
            // The hint shows the function's signature after the hint text, with each parameter
            // name in brackets before its type.
            Assert.Equal(Host.Strings.GetString("CINSTR_EXP_HINT") + ":Offs([Point:=]robtarget,[XOffset:=]num,[YOffset:=]num,[ZOffset:=]num)", Host.Find<TpsLabel>(Editor).Text);
            Press("MovR");
            Press("DelBtn"); // p10 gives way to <EXP> (a record inside a call is not replaced by a call)
            // Tab 1 of the editor is taken as the function list. Picking Offs() inserts the call
            // with one placeholder per parameter.
            Host.Pick(((ListViewTabPage)Host.Find<System.Windows.Forms.TabControl>(Editor).TabPages[1]).ListView, "Offs()");
            Assert.Equal("Offs(Offs(<EXP>,<EXP>,<EXP>,<EXP>),0,0,100)", Box.Text);
            Assert.Equal("<EXP>", Box.SelectedItem.Text); // the first placeholder, where robtargets are listed
            Assert.Contains("p20", Host.Rows(Editor.DataTypeListView));

            Open("demo", "JobsDemo", 28, 0); // p20.trans.x := p10.trans.x + 10;
            Press("MovR");
            Press("MovR");
            // Two moves select x, so the list offers the components of trans, and picking y
            // replaces only x.
            Assert.Equal(new[] { "x", "y", "z" }, Host.Rows(Editor.DataTypeListView));
            Host.Pick(Editor.DataTypeListView, "y");
            Assert.Equal("p20.trans.y := p10.trans.x + 10;", Box.Text);
        }

        [Fact]
        public void AnytypePlaceholderOpensTheChoiceOfPreferredTypes()
        {
            TpsCtrlChangeInstruction dialog = Open("placeholders", "Placeholders", 8, 18); // MoveL <EXP>, v1000, z50, tool0;
            // For a typed placeholder, activating row 0 goes straight to the argument dialog,
            // which is then cancelled.
            Host.Find<ListView>(dialog).ActivateItem(0);
            Assert.Null(Host.Find<TpsCtrlChangeDataType>(_form)); // a typed argument has no choice
            Host.Find<TpsCtrlChangeArgument>(_form).CancelItem.PerformClick();

            dialog = Open("placeholders", "Placeholders", 7, 17); // SetDataVal "total", <EXP>;
            // Row 1 is the anytype value of SetDataVal, so the type dialog opens first.
            Host.Find<ListView>(dialog).ActivateItem(1);
            TpsCtrlChangeDataType types = Host.Find<TpsCtrlChangeDataType>(_form);
            ListView list = Host.Find<ListView>(types);
            Assert.Equal(new[] { "bool", "dionum", "num" }, Host.Rows(list)); // the types of the program's data
            types.Menu.MenuItems[0].MenuItems[0].PerformClick(); // View: all types
            Assert.Contains("robtarget", Host.Rows(list));
            Host.Pick(list, "bool");
            types.ActionItem.PerformClick();
            TpsCtrlChangeArgument argument = Host.Find<TpsCtrlChangeArgument>(_form);
            // After bool is chosen, done is picked in the argument browser. The argument dialog
            // and then the instruction dialog are confirmed, in that order.
            Host.Pick(Host.Find<TpsCtrlArgumentBrowser>(argument), "done");
            argument.ActionItem.PerformClick();
            dialog.ActionItem.PerformClick();
            Assert.Equal("SetDataVal \"total\", done;", dialog.InstructionText);
        }

        [Fact]
        public void ManyDataAskFirstAndTheFilterIsKeptForTheDataType()
        {
            // MODULE Many is row 1, n1 to n501 take rows 2 to 502 and PROC main is row 503, so the
            // statement sits at row 504. With that many data the editor asks first, and No cancels
            // without opening it.
            ModuleInfo many = Host.LoadMany("manyassign", "n1 := n2;");
            TpsCtrlChangeInstruction dialog = Host.Open(_form, many, 504, 0, 0);
            Host.Answer(DialogResult.No);
            Assert.Null(Editor);
            Assert.Equal(DialogResult.Cancel, dialog.DialogResult);

            Host.Open(_form, many, 504, 0, 0);
            Host.Answer(DialogResult.Yes);
            // Menu entry 0 opens the filter panel. Applying an empty filter asks again, and No
            // keeps the 502 rows: New plus n1 to n501.
            Host.Click(Editor, 0); // Filter
            TpsCtrlFilterPanel pad = Host.Find<TpsCtrlFilterPanel>(Editor);
            pad.FilterString = string.Empty;
            ((System.Windows.Forms.Button)pad.Controls.Find("FilterApply", true)[0]).PerformClick();
            Host.Answer(DialogResult.No);
            Assert.Equal(502, Editor.DataTypeListView.Items.Count); // the old list stays
            pad.FilterString = "N1";
            pad.ActiveScopeFilter = ScopeFilter.USER;
            ((System.Windows.Forms.Button)pad.Controls.Find("FilterApply", true)[0]).PerformClick();
            // N1 matches regardless of case, so 1 + 10 + 100 names plus New give 112 rows.
            Assert.Equal(112, Editor.DataTypeListView.Items.Count); // New and n1, n10..n19, n100..n199
            Editor.CancelItem.PerformClick();

            Host.Open(_form, many, 504, 0, 0);
            // Reopening applies the filter stored for num at once, with no question asked.
            Assert.Equal(112, Editor.DataTypeListView.Items.Count);
            Host.Click(Editor, 0); // the stored num filter holds for small lists too: store an empty one for the other tests
            pad = Host.Find<TpsCtrlFilterPanel>(Editor);
            pad.FilterString = string.Empty;
            pad.ActiveScopeFilter = ScopeFilter.ALL;
            ((System.Windows.Forms.Button)pad.Controls.Find("FilterApply", true)[0]).PerformClick();
            Host.Answer(DialogResult.Yes);
        }

        /// <summary>
        /// Each case parses at a position in the demo module and checks the type and validity. It
        /// also checks that Text is kept as given and that Clear empties the type. 1E300 is typed
        /// dnum, and the nested bracket literal is typed robtarget.
        /// </summary>
        [Theory]
        [InlineData("reg1 + cnt", "num", true)]
        [InlineData("reg1 < cnt", "bool", true)]
        [InlineData("flag AND NOT flag", "bool", true)]
        [InlineData("msg + \"!\"", "string", true)]
        [InlineData("Offs(p10,0,0)", "robtarget", false)] // ZOffset missing
        [InlineData("mat{1}", "num", false)] // two dimensions, one index
        [InlineData("1E300", "dnum", true)]
        [InlineData("[[1,2,3],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]", "robtarget", true)]
        [InlineData("-(reg1 + cnt)", "num", true)]
        [InlineData("addUp(reg1 + 1\\b:=2)", "num", true)] // the optional b after an operator
        [InlineData("addUp(\\c)", "num", false)] // an unknown switch as the last argument
        public void ExpressionIsTypedAndValidated(string text, string type, bool valid)
        {
            ModuleInfo module = Host.Load("demo", "JobsDemo");
            ExpressionParser parser = new ExpressionParser(string.Empty);
            parser.SetContext(module.Url, new TextPos(module, 27, 5, 27, 5));
            Expression expression = parser.Parse(text);
            Assert.Equal(type, expression.DataType);
            Assert.Equal(valid, expression.Valid);
            Assert.Equal(text, expression.Text);
            Assert.Equal(expression is StarExpression ? "*" : text, expression.ToString(false)); // the short form: only a position is cut to *
            expression.Clear();
            Assert.Equal(string.Empty, expression.DataType);
        }
    }
}
