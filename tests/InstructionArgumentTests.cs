/*
 * These tests drive the instruction editor the way the program editor does. Each opens the editor
 * on a statement of a fixture module by row and column, activates argument rows, makes picks in
 * the nested dialogs and presses OK or Cancel, then compares the resulting RAPID text. Every
 * dialog is looked up on one form, so each step relies on the previous step having opened the next
 * dialog. Some tests change process-wide state: virtual controller directories, added declarations
 * and routines, or a private static flag set by reflection. The rules test puts these back in a
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using BindingFlags = System.Reflection.BindingFlags;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using TabControl = System.Windows.Forms.TabControl;
using Button = System.Windows.Forms.Button;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    /// <summary>Changing an instruction's arguments, driven as the program editor drives it.</summary>
    public class InstructionArgumentTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own form and looks up
        /// only the dialogs it opened itself.
        /// </summary>
        private Form _form = Host.NewForm();

        /// <summary>Opens the editor on the instruction at the row of the sample module and activates an argument row.</summary>
        private TpsCtrlChangeInstruction Open(int row, int column, out TpsCtrlChangeArgument argument, int argumentRow)
        {
            // Host.Open always gets 0 as its last argument here, so the editor opens on its
            // argument list, and the next step then activates one row of that list.
            TpsCtrlChangeInstruction editor = Host.Open(_form, Host.Load("demo", "JobsDemo"), row, column, 0);
            // Activating a row opens that argument's change dialog as a separate dialog on the
            // form, which is why the next lookup searches _form and not the editor.
            Host.Find<ListView>(editor).ActivateItem(argumentRow);
            argument = Host.Find<TpsCtrlChangeArgument>(_form);
            return editor;
        }

        /// <summary>
        /// Presses the editor's OK, requires DialogResult.OK, and returns the whole instruction
        /// text for the caller to compare with the expected RAPID line.
        /// </summary>
        private static string Ok(TpsCtrlChangeInstruction editor)
        {
            editor.ActionItem.PerformClick();
            Assert.Equal(DialogResult.OK, editor.DialogResult);
            return editor.InstructionText;
        }

        [Fact]
        public void PicksAnotherRobtargetForToPoint()
        {
            TpsCtrlChangeInstruction editor = Host.Open(_form, Host.Load("demo", "JobsDemo"), 19, 11, 0);
            ListView list = Host.Find<ListView>(editor);
            // The MoveL on row 19 starts with only its four mandatory arguments listed. Optional
            // arguments are added through the dialog used in OptionalArgumentsAreShownAndHidden.
            Assert.Equal(new[] { "ToPoint", "Speed", "Zone", "Tool" }, Host.Rows(list));
            list.ActivateItem(0);
            TpsCtrlChangeArgument argument = Host.Find<TpsCtrlChangeArgument>(_form);
            TpsCtrlArgumentBrowser data = Host.Find<TpsCtrlArgumentBrowser>(argument);
            // The browser's rows are the "New" entry, then "*", then the module's robtargets p10
            // and p20, in that order.
            Assert.Equal(new[] { "New", "*", "p10", "p20" }, Host.Rows(data));
            Host.Pick(data, "p20");
            // The argument dialog's OK writes p20 into the instruction; the editor's own OK inside
            // Ok then commits it.
            argument.ActionItem.PerformClick();
            Assert.Equal("MoveL p20, v1000, z50, tool0;", Ok(editor));

            editor = Host.Open(_form, Host.Load("demo", "JobsDemo"), 19, 11, 2); // a tap on p10 (argument 2, after \Conc): its editor opens at once
            argument = Host.Find<TpsCtrlChangeArgument>(_form);
            Host.Pick(Host.Find<TpsCtrlArgumentBrowser>(argument), "p20");
            // Cancelling the argument dialog also ends the editor with Cancel, and the text still
            // holds p10, so the earlier pick of p20 is discarded.
            argument.CancelItem.PerformClick();
            Assert.Equal(DialogResult.Cancel, editor.DialogResult);
            Assert.Equal("MoveL p10, v1000, z50, tool0;", editor.InstructionText);
        }

        [Fact]
        public void StarWritesTheCurrentPosition()
        {
            TpsCtrlChangeArgument argument;
            TpsCtrlChangeInstruction editor = Open(19, 11, out argument, 0);
            Host.Pick(Host.Find<TpsCtrlArgumentBrowser>(argument), "*");
            // Before OK, the viewer's entry at index 1 reads "* ,", which is the star followed by
            // the separator to the next argument.
            Assert.Equal("* ,", Host.Find<TpsCtrlArgumentViewser>(argument).Arguments[1].FormatedText);
            argument.ActionItem.PerformClick();
            // The expected text is built from the virtual controller's current position: a
            // RobTarget filled from that string and formatted by concatenation. The star is
            // therefore replaced by a literal robtarget, not kept as "*".
            RobTarget position = new RobTarget();
            position.FillFromString(VirtualController.CurrentRobTarget);
            Assert.Equal("MoveL " + position + ", v1000, z50, tool0;", Ok(editor));
        }

        [Fact]
        public void FunctionFromTheFunctionsTabGoesThroughTheExpressionEditor()
        {
            TpsCtrlChangeArgument argument;
            // Row 23, column 14 is a WaitTime statement, and argument row 0 is its Time parameter.
            TpsCtrlChangeInstruction editor = Open(23, 14, out argument, 0);
            TabControl tabs = Host.Find<TabControl>(argument);
            // Tab index 1 of the argument dialog holds the functions list.
            tabs.SelectedIndex = 1;
            ListView functions = Host.Find<ListView>(tabs.TabPages[1]);
            // The list must include the built-in Abs and the module's own addUp, but not NumToStr.
            Assert.Contains("Abs", Host.Rows(functions));
            Assert.Contains("addUp", Host.Rows(functions));
            Assert.DoesNotContain("NumToStr", Host.Rows(functions));
            Host.Pick(functions, "Abs");
            // Picking Abs writes "Abs(<EXP>)" into the Time parameter, with <EXP> as the
            // placeholder for the function's argument, and opens the expression editor for it.
            Assert.Equal("Abs(<EXP>)", argument.InstructionInfo.Parameters.Single(p => p.Name == "Time").Value);

            GTPUMasterDialog expressionEditor = Host.Find<GTPUMasterDialog>(_form);
            Assert.Equal("TpsCtrlExpressionEditor", expressionEditor.GetType().Name);
            // Tab 0 of the expression editor lists data; picking reg1 there replaces the
            // placeholder.
            Host.Pick(Host.Find<ListView>(Host.Find<TabControl>(expressionEditor).TabPages[0]), "reg1");
            expressionEditor.ActionItem.PerformClick();
            argument.ActionItem.PerformClick();
            // The OKs have to come in this order: expression editor, then argument dialog, then
            // the instruction editor inside Ok.
            Assert.Equal("WaitTime Abs(reg1);", Ok(editor));
        }

        [Fact]
        public void OptionalArgumentsAreShownAndHidden()
        {
            TpsCtrlChangeInstruction editor = Host.Open(_form, Host.Load("demo", "JobsDemo"), 19, 11, 0);
            Host.Click(editor, 0); // Optional arguments
            // Toggle activates the row holding the given text and then taps the dialog's menu item
            // at the given index. Here 0 shows an argument and 1 hides it.
            GTPUMasterDialog optional = Host.Find<TpsCtrlChangeInstrucution.TpsCtrlOptionalParameters>(_form);
            ListView rows = Host.Find<ListView>(optional);
            Toggle(optional, rows, "\\Conc", 0); // Show
            Toggle(optional, rows, "\\WObj", 0);
            Host.Answer(DialogResult.No); // the work object question: stays hidden
            // A hidden optional argument is shown indented and in brackets, so after the No answer
            // the row still reads "[\WObj]".
            Assert.Equal("   [\\WObj]", rows.SelectedItem.Text);
            Toggle(optional, rows, "\\WObj", 0);
            Host.Answer(DialogResult.Yes);
            Toggle(optional, rows, "\\T", -1); // the \V || \T group opens the alternatives
            GTPUMasterDialog alternatives = Host.Find<GTPUMasterDialog>(_form);
            Assert.Equal(new[] { "\\V", "\\T" }, Host.Rows(Host.Find<ListView>(alternatives)));
            Toggle(alternatives, Host.Find<ListView>(alternatives), "\\T", 0);
            alternatives.ActionItem.PerformClick();
            // The fourth row now shows \T without brackets next to the bracketed \V, joined by
            // "||", because only one of the two alternatives can be used.
            Assert.Equal("   [\\V]   ||   \\T", rows.Items[3].Text);
            optional.ActionItem.PerformClick();
            // Shown arguments take their places in the list: Conc first, T after Speed, WObj last.
            Assert.Equal(new[] { "Conc", "ToPoint", "Speed", "T", "Zone", "Tool", "WObj" }, Host.Rows(Host.Find<ListView>(editor)));
            // The newly shown \T and \WObj get <EXP> placeholders, while \Conc is written without
            // any value.
            Assert.Equal("MoveL\\Conc, p10, v1000\\T:=<EXP>, z50, tool0\\WObj:=<EXP>;", editor.InstructionText);

            Host.Click(editor, 0);
            optional = Host.Find<TpsCtrlChangeInstrucution.TpsCtrlOptionalParameters>(_form);
            Toggle(optional, Host.Find<ListView>(optional), "\\Conc", 1); // Hide
            optional.ActionItem.PerformClick();
            // Hiding \Conc removes only that argument; \T and \WObj keep their placeholders.
            Assert.Equal("MoveL p10, v1000\\T:=<EXP>, z50, tool0\\WObj:=<EXP>;", Ok(editor));
        }

        [Fact]
        public void NumberPadWritesANumber()
        {
            TpsCtrlChangeArgument argument;
            TpsCtrlChangeInstruction editor = Open(23, 14, out argument, 0);
            // An empty string makes TypeNumber tap only the pad's OK button.
            TypeNumber(argument, "");
            Assert.NotNull(Host.Find<TpsCtrlNumPadWrapper>(argument)); // OK takes no empty text
            TypeNumber(argument, "2.5");
            // A valid number closes the pad, so the lookup finds no pad any more.
            Assert.Null(Host.Find<TpsCtrlNumPadWrapper>(argument));
            argument.ActionItem.PerformClick();
            Assert.Equal("WaitTime 2.5;", Ok(editor));
        }

        [Fact]
        public void AnytypeArgumentBrowsesTheChosenDataType()
        {
            TpsCtrlChangeArgument argument;
            // Row 25, column 16 is a SetDataVal, and argument row 1 is its second argument.
            TpsCtrlChangeInstruction editor = Open(25, 16, out argument, 1);
            TpsCtrlArgumentBrowser data = Host.Find<TpsCtrlArgumentBrowser>(argument);
            Assert.Contains("reg1", Host.Rows(data)); // reg2 is a num
            argument.Menu.MenuItems[3].MenuItems[0].PerformClick(); // Edit > Change data type
            GTPUMasterDialog types = Host.Find<GTPUMasterDialog>(_form);
            Assert.Equal("TpsCtrlChangeDataType", types.GetType().Name);
            Host.Pick(Host.Find<ListView>(types), "bool");
            types.ActionItem.PerformClick();
            // After the type changes to bool, the browser refills with New, the constants TRUE and
            // FALSE, and the module's bool data flag.
            Assert.Equal(new[] { "New", "TRUE", "FALSE", "flag" }, Host.Rows(data));
            Host.Pick(data, "flag");
            argument.ActionItem.PerformClick();
            // Only the second argument changes; the first keeps the string "reg1".
            Assert.Equal("SetDataVal \"reg1\", flag;", Ok(editor));

            ModuleInfo demo = Host.Load("demo", "JobsDemo"); // two data of a LOCAL RECORD, a type the task's type list leaves out
            // Adds a LOCAL RECORD type named part and two variables of it to the module.
            VirtualController.AddDataDeclaration("JobsDemo", "LOCAL RECORD part\n  num id;\nENDRECORD\nVAR part part1;\nVAR part part2;");
            Host.Find<ListView>(Host.Open(_form, demo, 30, 16, 0)).ActivateItem(1); // SetDataVal, 5 rows down
            Host.Find<TpsCtrlChangeArgument>(_form).Menu.MenuItems[3].MenuItems[0].PerformClick();
            // The offered type list is in alphabetical order and has no entry for part, even
            // though data of that type now exist.
            Assert.Equal(new[] { "bool", "dionum", "dnum", "errnum", "intnum", "jointtarget", "num", "pos", "robtarget", "string", "wobjdata" },
                Host.Rows(Host.Find<ListView>(Host.Find<TpsCtrlChangeDataType>(_form))));
        }

        [Fact]
        public void SiteRulesHideArgumentsAndLimitValues()
        {
            // Points the controller's home and internal directories at the fixtures under
            // data/rules in the test output directory.
            string rules = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "rules");
            VirtualController.HomeDirectory = Path.Combine(rules, "HOME");
            VirtualController.InternalDirectory = Path.Combine(rules, "INTERNAL");
            // Clears the once-per-process flag, so the dialog really reads the rules from these
            // directories even if another test already ran the check.
            ForgetRulesFile();
            try
            {
                TpsCtrlChangeInstruction editor = Host.Open(_form, Host.Load("demo", "JobsDemo"), 20, 11, 0);
                Assert.Equal(new[] { "ToPoint", "Speed", "Zone", "Tool" }, Host.Rows(Host.Find<ListView>(editor))); // no WObj
                Host.Click(editor, 0);
                GTPUMasterDialog optional = Host.Find<TpsCtrlChangeInstrucution.TpsCtrlOptionalParameters>(_form);
                // The rules also keep WObj out of the optional arguments dialog, not only out of
                // the argument list.
                Assert.DoesNotContain(Host.Rows(Host.Find<ListView>(optional)), r => r.Contains("WObj"));
                optional.ActionItem.PerformClick();
                editor.CancelItem.PerformClick();

                TpsCtrlChangeArgument argument;
                editor = Open(23, 14, out argument, 0);
                // A value of 20 is refused: OK shows the out-of-range message and the argument
                // dialog stays visible. The value 5 is accepted afterwards.
                TypeNumber(argument, "20");
                argument.ActionItem.PerformClick();
                Assert.Equal(Host.Strings.GetString("NPWRPR_TXT_VALOOR"), Host.Answer(DialogResult.OK));
                Assert.True(argument.Visible);
                TypeNumber(argument, "5");
                argument.ActionItem.PerformClick();
                Assert.Equal("WaitTime 5;", Ok(editor));

                editor = Open(23, 14, out argument, 0);
                // Each rule sets a single limit: the first has an empty Min and a Max of 3, the
                // second has a Min of 6 and no Max. The value 5 lies outside both, so each pass
                // must show the out-of-range message.
                foreach (XmlMetaData rule in new[] { new XmlMetaData { Min = "", Max = "3" }, new XmlMetaData { Min = "6" } }) // a host's rule with one limit
                {
                    // Writes the rule straight into the dialog's range filter for Time;
                    // UpdateXMLMetaDataInfo then applies it without reading any file.
                    argument._custRangeFilterAttr["Time"] = rule;
                    argument.UpdateXMLMetaDataInfo("Time");
                    TypeNumber(argument, "5");
                    argument.ActionItem.PerformClick();
                    Assert.Equal(Host.Strings.GetString("NPWRPR_TXT_VALOOR"), Host.Answer(DialogResult.OK));
                }
                editor.CancelItem.PerformClick();

                VirtualController.HomeDirectory = VirtualController.InternalDirectory; // the site's rules file is gone: its old copy must not apply
                editor = Host.Open(_form, Host.Load("demo", "JobsDemo"), 20, 11, 0);
                Assert.Contains(Host.Rows(Host.Find<ListView>(editor)), r => r.Contains("WObj"));
                editor.CancelItem.PerformClick();
            }
            finally
            {
                // Puts back null directories and the cleared flag, and deletes the local copies,
                // so the site rules cannot reach any test that runs later.
                VirtualController.HomeDirectory = null;
                VirtualController.InternalDirectory = null;
                ForgetRulesFile();
                foreach (string copy in new[] { "rapid_edit_rules.xml", "rapid_metadata_registry.xml", "waittime_rules.xml" })
                {
                    File.Delete("/Temp/" + copy); // the pendant's local copies
                }
            }
        }

        [Fact]
        public void ManyMatchingDataAskFirst()
        {
            // Builds a module named "manywait" whose WaitTime on row 504 has so many matching data
            // that the browser asks before listing them.
            TpsCtrlChangeInstruction editor = Host.Open(_form, Host.LoadMany("manywait", "WaitTime 0.5;"), 504, 14, 0);
            ListView list = Host.Find<ListView>(editor);
            list.ActivateItem(0);
            TpsCtrlChangeArgument argument = Host.Find<TpsCtrlChangeArgument>(_form);
            // Until the question is answered, the browser lists nothing.
            Assert.Empty(Host.Find<TpsCtrlArgumentBrowser>(argument).Items);
            Host.Answer(DialogResult.Yes);
            // Answering Yes fills the browser with more than 501 entries.
            Assert.True(Host.Find<TpsCtrlArgumentBrowser>(argument).Items.Count > 501);
            argument.CancelItem.PerformClick();

            list.ActivateItem(0);
            // Answering No closes the argument dialog, leaves the editor's OK disabled and keeps
            // the instruction text unchanged.
            Host.Answer(DialogResult.No);
            Assert.Null(Host.Find<TpsCtrlChangeArgument>(_form));
            Assert.False(editor.ActionItem.Enabled);
            Assert.Equal("WaitTime 0.5;", editor.InstructionText);
        }

        [Fact]
        public void InstructionDetailsAndProcedureCallTemplateOpenOneArgument()
        {
            ModuleInfo moduleInfo = Host.Load("demo", "JobsDemo");
            VirtualController.AddRoutine("JobsDemo", "PROC callIt()\n  myProc <EXP>, <EXP>;\nENDPROC");
            // FindIndex returns a 0-based index, and + 1 turns it into the 1-based row that
            // TextPos takes.
            int row = Array.FindIndex(VirtualController.GetModuleText("JobsDemo").Split('\n'), l => l.Contains("myProc <EXP>")) + 1;
            Module module = new Module(moduleInfo);
            // Column 5 of that row lies inside the call; GetStatement widens it to the position of
            // the whole statement.
            TextPos pos = module.GetStatement(new TextPos(moduleInfo, row, 5, row, 5)).Position;
            // This overload takes the placeholder text "<EXP>" as its last argument. The argument
            // dialog opens at once on the first argument that holds it, labelled "n".
            TpsCtrlChangeInstruction editor = new TpsCtrlChangeInstruction(new Instruction(moduleInfo.Url, pos, module).InstructionInformation, pos, moduleInfo, "<EXP>");
            editor.ShowMe(_form);
            TpsCtrlChangeArgument argument = Host.Find<TpsCtrlChangeArgument>(_form);
            Assert.Equal("n", argument.LabelItem.Text);
            Host.Pick(Host.Find<TpsCtrlArgumentBrowser>(argument), "reg1");
            argument.ActionItem.PerformClick();
            // Only the first placeholder is replaced; the second <EXP> stays as it was.
            Assert.Equal("myProc reg1, <EXP>;", editor.InstructionText);
            Assert.Equal(DialogResult.OK, editor.DialogResult);

            pos = module.GetStatement(new TextPos(moduleInfo, 19, 5, 19, 5)).Position; // MoveL p10, v1000, z50, tool0;
            InstructionInfo details = new Instruction(moduleInfo.Url, pos, module).InstructionInformation;
            // This overload takes a parameter index and opens that parameter's editor directly.
            // For Speed this is the expression editor, and its OK yields just the argument text
            // "v500".
            editor = new TpsCtrlChangeInstruction(details, pos, moduleInfo, Array.FindIndex(details.Parameters, p => p.Name == "Speed"));
            editor.ShowMe(_form);
            GTPUMasterDialog expressionEditor = Host.Find<GTPUMasterDialog>(_form);
            Assert.Equal("TpsCtrlExpressionEditor", expressionEditor.GetType().Name);
            Host.Pick(Host.Find<ListView>(Host.Find<TabControl>(expressionEditor).TabPages[0]), "v500");
            expressionEditor.ActionItem.PerformClick();
            Assert.Equal("v500", editor.InstructionText);
            Assert.Equal(DialogResult.OK, editor.DialogResult);

            // RETURN a; in FUNC num addUp, then RAISE ERR_MYERR; in PROC check; then RETURN a; with an empty value (text read from the module)
            foreach (var statement in new[] { new { Row = 90, Type = "num", Pick = "reg1", Text = "RETURN reg1;", Empty = false }, new { Row = 80, Type = "errnum", Pick = "ERR_MYERR", Text = "RAISE ERR_MYERR;", Empty = false }, new { Row = 90, Type = "num", Pick = "reg1", Text = "RETURN reg1;", Empty = true } })
            {
                // Each case opens parameter 0 of a RETURN or RAISE. The expression editor's
                // DataType must then be the routine's return type, num, or errnum for RAISE.
                pos = module.GetStatement(new TextPos(moduleInfo, statement.Row, 7, statement.Row, 7)).Position;
                details = new Instruction(moduleInfo.Url, pos, module).InstructionInformation;
                // The third case clears the value to "", so the editor must read the statement
                // from the module text, and the expected result is the same "RETURN reg1;".
                details.Parameters[0].Value = statement.Empty ? "" : details.Parameters[0].Value;
                editor = new TpsCtrlChangeInstruction(details, pos, moduleInfo, 0);
                editor.ShowMe(_form);
                TpsCtrlExpressionEditor valueEditor = Host.Find<TpsCtrlExpressionEditor>(_form);
                Assert.Equal(statement.Type, valueEditor.DataType);
                Host.Pick(valueEditor.DataTypeListView, statement.Pick);
                valueEditor.ActionItem.PerformClick();
                Assert.Equal(statement.Text, editor.InstructionText);
            }
        }

        /// <summary>The optional-arguments dialog looks for the rules file once per process: start afresh.</summary>
        private static void ForgetRulesFile()
        {
            // Sets the private static field CustomerFileChecked back to false by reflection. The
            // target is null because the field is static.
            typeof(TpsCtrlChangeInstrucution.TpsCtrlOptionalParameters).GetField("CustomerFileChecked", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        private static void TypeNumber(TpsCtrlChangeArgument argument, string number)
        {
            Host.Click(argument, 1); // 123...
            // Each pad key is a button named by its character, so "2.5" taps "2", "." and "5"
            // before NumPadOK. A character with no matching button gives a null lookup, and the
            // tap then fails.
            Control pad = Host.Find<TpsCtrlNumPadWrapper>(argument);
            foreach (char key in number)
            {
                ((Button)pad.Controls[key.ToString()]).PerformClick();
            }
            ((Button)pad.Controls["NumPadOK"]).PerformClick();
        }

        /// <summary>Activates the row containing the text, then taps the menu item (if any).</summary>
        private static void Toggle(GTPUMasterDialog dialog, ListView rows, string text, int menuIndex)
        {
            // Matching is by substring and takes the first row that matches; if no row contains
            // the text, -1 is passed to ActivateItem.
            rows.ActivateItem(Array.FindIndex(Host.Rows(rows), r => r.Contains(text)));
            // A negative menuIndex only activates the row. This is used for the \V || \T group,
            // where activation itself opens the alternatives dialog.
            if (menuIndex >= 0)
            {
                Host.Click(dialog, menuIndex);
            }
        }
    }
}
