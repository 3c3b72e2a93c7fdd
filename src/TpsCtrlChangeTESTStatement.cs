/*
 * Lets the user edit a TEST statement by splitting its source into list parts: the TEST head, each
 * CASE, an optional DEFAULT and a locked ENDTEST. It also lets the user add or remove CASE and
 * DEFAULT parts. Init parses the text line by line into StatementPart objects tagged on list
 * items, puts disabled placeholder items after each CASE and DEFAULT, and records the keyword and
 * body indents. Selecting a part rebuilds the menu from four prepared items, whose handlers insert
 * parts or, after a confirmation dialog, delete them while keeping each part paired with its
 * placeholder. ActionItem_Click joins the Lines of every tagged part into _statementText, which
 * CreateStatementText returns.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Resources;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using DialogResult = System.Windows.Forms.DialogResult;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// The list keeps the layout TEST, then for each CASE or DEFAULT a tagged part followed by one
    /// disabled placeholder with a null Tag, then ENDTEST as the last item; the add and remove
    /// handlers rely on these offsets.
    /// </summary>
    public class TpsCtrlChangeTESTStatement : TpsCtrlChangeStatementBase
    {

        /// <summary>
        /// Values are stored in StatementPart.Statement and read back from it by cast; no part is
        /// created with SMT here, because placeholders carry a null Tag instead.
        /// </summary>
        public enum TESTStatementParts
        {
            TEST,               // TEST <Expression>
            CASE,               // CASE <Test Value>:
            DEFAULT,            // DEFAULT:
            ENDTEST,            // ENDTEST
            SMT                 // '...'
        };

        /// <summary>
        /// Created once in the constructor and attached to Menu only when ListView_ItemActivate
        /// finds a matching selection.
        /// </summary>
        private MenuItem _miAddCase;
        private MenuItem _miRemoveCase;
        private MenuItem _miAddDefault;
        private MenuItem _miRemoveDefault;


        public TpsCtrlChangeTESTStatement()
            : base()
        {
            // The items are built here but not added to any menu, since ListView_ItemActivate
            // picks which of them to show; on any failure the half-built control is disposed
            // before the error is passed to GenerateException.
            try
            {
                // For TEST
                //Add Case (active if TEST or CASE selected, not visible if DEFAULT selected)
                this._miAddCase = new MenuItem();
                this._miAddCase.Text = this._tpsRM.GetString("CHANGEINSTR_BTNTXT_ADDCASE");
                this._miAddCase.Click += new EventHandler(AddCASE_CmdBarItemPressed);
                this._miAddCase.Width = 160;

                //Remove Case (active if CASE selected, not visible if TEST or DEFAULT selected)
                this._miRemoveCase = new MenuItem();
                this._miRemoveCase.Text = this._tpsRM.GetString("CHANGEINSTR_BTNTXT_REMOVECASE");
                this._miRemoveCase.Width = 160;
                this._miRemoveCase.Click += new EventHandler(RemoveCASE_CmdBarItemPressed);

                //Add Default (active if TEST selected and no DEFAULT exists, not visible otherwise)
                this._miAddDefault = new MenuItem();
                this._miAddDefault.Text = this._tpsRM.GetString("CHANGEINSTR_BTNTXT_ADDDEFAULT");
                this._miAddDefault.Click += new EventHandler(AddDEFAULT_CmdBarItemPressed);
                this._miAddDefault.Width = 160;

                //Remove Default (active if DEFAULT selected, not visible if TEST or CASE selected)
                this._miRemoveDefault = new MenuItem();
                this._miRemoveDefault.Text = this._tpsRM.GetString("CHANGEINSTR_BTNTXT_REMOVEDEFAULT");
                this._miRemoveDefault.Click += new EventHandler(RemoveDEFAULT_CmdBarItemPressed);
                this._miRemoveDefault.Width = 160;


                this.Name = "ChgInstChgTest";//This is used for Command_Undo_Redo_Requested
            }
            catch (Exception ex)
            {
                this.Dispose();
                ExceptionHelp.GenerateException(this, "TpsCtrlChangeTESTStatement", ex);
            }
        }
        /// <summary>
        /// The Click handlers are detached only when disposing and only once, guarded by
        /// IsDisposed. The base class is disposed on the finalizer path too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        // Removing a new delegate instance works because delegate removal matches
                        // by target and method, not by reference.
                        if (_miAddCase != null) _miAddCase.Click -= new EventHandler(AddCASE_CmdBarItemPressed);
                        if (_miRemoveCase != null) _miRemoveCase.Click -= new EventHandler(RemoveCASE_CmdBarItemPressed);
                        if (_miAddDefault != null) _miAddDefault.Click -= new EventHandler(AddDEFAULT_CmdBarItemPressed);
                        if (_miRemoveDefault != null) _miRemoveDefault.Click -= new EventHandler(RemoveDEFAULT_CmdBarItemPressed);
                    }

                    base.Dispose(disposing);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }

        /// <summary>
        /// Returns the text stored by ActionItem_Click rather than building it from the parts here.
        /// </summary>
        protected override string CreateStatementText()
        {
            return _statementText;
        }

        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Parts are joined in list order with no separator, so each part's Lines must
                // already carry its own line breaks; placeholders have a null Tag and add nothing.
                StringBuilder builder = new StringBuilder();

                // Convert from ListView.ListViewItem to TpsCtrlChangeStatementBase.StatementPart
                foreach (ListViewItem item in _listView.Items)
                {
                    if (item.Tag != null)
                    {
                        StatementPart sp = ((StatementPart)item.Tag);
                        builder.Append(sp.Lines.ToString());
                    }
                }

                _statementText = builder.ToString();

                // The text is stored before the base handler runs, so CreateStatementText returns
                // the edited statement from then on.
                base.ActionItem_Click(sender, e);

            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
        }


        protected override void InitMasterDlg()
        {
            try // Mandatory
            {
                // The editor icon, caption and action label all come from the resource manager.
                this.Icon = this._tpsRM.GetImage("tpu-rapidEditor16.png");
                this.Text = this._tpsRM.GetString("CHANGEINSTR_TXT_TESTCAPTION");       //"Test"
                this.Action = this._tpsRM.GetString("CHANGEINSTR_TXT_TESTACTION");       //"Test"
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "InitMasterDlg", ex);
            }

        }


        protected override void ListView_ItemActivate(object sender, EventArgs e)
        {
            try // Mandatory
            {
                
                ResetCmdBar();
                if (this._listView.SelectedItem == null)
                {
                    return;
                }

                // Convert from ListView.ListViewItem to TpsCtrlChangeStatementBase.StatementPart
                StatementPart sp = ((StatementPart)this._listView.SelectedItem.Tag);

                // TEST offers Add Case, plus Add Default only while no DEFAULT part exists, so a
                // statement never gets a second DEFAULT; CASE offers Remove and Add Case; DEFAULT
                // offers only Remove; ENDTEST offers nothing.
                switch (((TESTStatementParts)sp.Statement))
                {
                    case TESTStatementParts.TEST:
                        if (this.CheckIfDEFAULTExists() == false)
                        {
                            Menu.MenuItems.Add(this._miAddDefault);
                        }
                        Menu.MenuItems.Add(this._miAddCase);
                        break;
                    case TESTStatementParts.CASE:
                        Menu.MenuItems.Add(this._miRemoveCase);
                        Menu.MenuItems.Add(this._miAddCase);
                        break;
                    case TESTStatementParts.DEFAULT:
                        Menu.MenuItems.Add(this._miRemoveDefault);
                        break;
                    case TESTStatementParts.ENDTEST:
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ListView_ItemActivate", ex);
            }

        }


        public override void Init(string text)
        {
            try // Mandatory
            {
                // TrimStart with an empty char array trims whitespace. Because '.' never matches
                // '\n', each non-empty match is one line without its break, and the empty matches
                // are written back as "\n" further down.
                MatchCollection matches = Regex.Matches(text.TrimStart(new char[] { }), ".*");  // Leading spaces will cause the expression parser to fail

                ListViewItem item;
                StatementPart sp = null;

                // breakPos marks a line that opened a new part, so that line is never used to
                // measure the body indent.
                bool breakPos = false;
                bool statementIndentFound = false;   // A flag marking that the statement indent has been captured
                bool skipLiteralEdit = false; // A flag to indicate that no literal part is present. The literals are then edited as separate parts.
                bool done = false;

                // Only lines at depth 1 start or close parts. CASE, DEFAULT and ENDTEST lines of
                // inner TEST statements are appended as body lines of the current part: a nested
                // TEST raises the depth to 2, its CASE lines stay inside the outer CASE part, and
                // its ENDTEST lowers the depth back to 1.
                int nestLevel = 0; // Keeps track of nested TEST-statements.

                foreach (Match m in matches)
                {
                    breakPos = false;

                    // Both "TEST " and "TEST(" count as a head. Only the outermost one, at depth
                    // 0, creates the TEST part, and skipLiteralEdit is set so that no placeholder
                    // follows it.
                    if (m.Value.TrimStart(new char[] { }).ToUpper().StartsWith("TEST ") || m.Value.TrimStart(new char[] { }).ToUpper().StartsWith("TEST("))
                    {
                        if (nestLevel == 0)
                        {
                            sp = new StatementPart("TEST <Expression>", TESTStatementParts.TEST);
                            breakPos = true;
                            skipLiteralEdit = true;
                        }
                        nestLevel++;
                    }
                    else if (sp != null && m.Value.TrimStart(new char[] { }).ToUpper().StartsWith("CASE "))
                    {
                        // A CASE at the outer level closes the current part. That part is added to
                        // the list, followed by a disabled placeholder unless it was the TEST
                        // head, and a new CASE part starts with this line.
                        if (nestLevel == 1)
                        {
                            // Store the last part.
                            item = new ListViewItem(sp.Text);
                            item.Tag = sp;
                            this._listView.Items.Add(item);

                            if (skipLiteralEdit == false)
                            {
                                item = new ListViewItem(TpsCtrlChangeStatementBase.STR_SMT);
                                item.Enabled = false;
                                item.Tag = null;
                                this._listView.Items.Add(item);
                            }

                            sp = new StatementPart("CASE <Test Value>:", TESTStatementParts.CASE);
                            breakPos = true;
                            skipLiteralEdit = false;
                        }
                    }
                    else if (sp != null && Regex.IsMatch(m.Value, @"^\s*DEFAULT\b", RegexOptions.IgnoreCase))
                    {
                        // Same closing step as for CASE, here starting the DEFAULT part; the \b in
                        // the pattern lets "DEFAULT:" match, while a longer word beginning with
                        // DEFAULT does not.
                        if (nestLevel == 1)
                        {
                            // Store the last part.
                            item = new ListViewItem(sp.Text);
                            item.Tag = sp;
                            this._listView.Items.Add(item);

                            if (skipLiteralEdit == false)
                            {
                                item = new ListViewItem(TpsCtrlChangeStatementBase.STR_SMT);
                                item.Enabled = false;
                                item.Tag = null;
                                this._listView.Items.Add(item);
                            }

                            sp = new StatementPart("DEFAULT:", TESTStatementParts.DEFAULT);
                            breakPos = true;
                            skipLiteralEdit = false;
                        }
                    }
                    else if (sp != null && Regex.IsMatch(m.Value, @"^\s*ENDTEST\b", RegexOptions.IgnoreCase))
                    {
                        // The closing ENDTEST adds its own locked part. After this point done
                        // stops all further lines from being stored, which also stops this ENDTEST
                        // line from being appended twice.
                        if (nestLevel == 1)
                        {
                            // Store the last part.
                            item = new ListViewItem(sp.Text);
                            item.Tag = sp;
                            this._listView.Items.Add(item);

                            if (skipLiteralEdit == false)
                            {
                                item = new ListViewItem(TpsCtrlChangeStatementBase.STR_SMT);
                                item.Enabled = false;
                                item.Tag = null;
                                this._listView.Items.Add(item);
                            }

                            // Calculate indent:

                            // This code is to get the indent of the statement - Do not remove!
                            Match mIndent = Regex.Match(m.Value, @"\S");
                            try
                            {
                                // The leading whitespace of the outer ENDTEST becomes the keyword
                                // indent used for inserted CASE and DEFAULT lines; for example, "
                                // ENDTEST" gives two spaces.
                                _stKeyWordIndent = m.Value.Substring(0, mIndent.Index);
                            }
                            catch
                            {
                            }

                            // Always create an extra text part containing ENDTEST. This part 
                            // is locked and cannot be edited by the user.
                            sp = new StatementPart("ENDTEST", TESTStatementParts.ENDTEST);
                            sp.Lines.Append(m.Value);
                            item = new ListViewItem(sp.Text);
                            item.Tag = sp;
                            item.Enabled = false; // Does not allow the user to edit the endtest statement. 
                            this._listView.Items.Add(item);

                            done = true;
                            breakPos = true;
                            skipLiteralEdit = false;
                        }
                        // The depth is lowered for every ENDTEST, nested or outer, after the
                        // outer-level check has been made.
                        nestLevel--;
                    }

                    if (done == false)
                    {
                        // Store the code to be edited
                        if (m.Value == string.Empty)
                        {
                            // An empty match stands for a line break, so it is written back as
                            // "\n".
                            sp.Lines.Append("\n");
                        }
                        else
                        {
                            sp.Lines.Append(m.Value);
                            // The first body line with visible text sets the statement indent, so
                            // "    x := 1;" yields four spaces. A line of only blanks records an
                            // empty indent but leaves the flag false, so a later line can still
                            // set it.
                            if (!breakPos && !statementIndentFound)
                            {
                                // This code is to get the indent of the statement - Do not remove!
                                Match mIndent = Regex.Match(m.Value, @"\S");
                                try
                                {
                                    _stStatementIndent = m.Value.Substring(0, mIndent.Index);
                                }
                                catch
                                {
                                }
                                statementIndentFound = mIndent.Success;

                            }
                        }
                    }
                }//foreach (Match m in matches)

                // With no body line found, the body indent falls back to one space before the
                // keyword indent; a keyword indent of two spaces gives three.
                if (_stStatementIndent == string.Empty)
                    _stStatementIndent = string.Format(" {0}", _stKeyWordIndent);

                // Selecting the first part, normally TEST, and activating it fills the menu for
                // the opening state.
                if (this._listView.Items.Count > 0)
                {
                    this._listView.SelectedIndex = 0;
                    this.ListView_ItemActivate(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init", ex);
            }
        }


        /// <summary>
        /// Does nothing here; this control creates its list items in Init and in the add handlers.
        /// </summary>
        protected override void AddListViewItem(int posLeft, int posRight, object statementPart, ref string text)
        {

        }



        /// <summary>
        /// Returns true at the first tagged DEFAULT part and skips placeholders; an empty list
        /// gives false, and so does an exception if GenerateException returns.
        /// </summary>
        private bool CheckIfDEFAULTExists()
        {
            bool ret = false;
            try
            {
                // Crawl listview, see if a DEFAULT statement exists
                foreach (ListViewItem item in this._listView.Items)
                {
                    // Convert from ListView.ListViewItem to TpsCtrlChangeStatementBase.StatementPart
                    if (item.Tag != null)
                    {
                        StatementPart sp = ((StatementPart)item.Tag);

                        TESTStatementParts state = ((TESTStatementParts)sp.Statement);
                        if (state == TESTStatementParts.DEFAULT)
                        {
                            ret = true;
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CheckIfDEFAULTExists", ex);
            }
            return ret;
        }

        private void AddCASE_CmdBarItemPressed(object sender, EventArgs e)
        {
            try
            {
                // The new CASE goes after the selected part and its placeholder, or right after
                // TEST, which has none. With [TEST, CASE, SMT, ENDTEST] and the CASE at 1
                // selected, n is 2, so the new CASE lands at 3 and its placeholder at 4, ahead of
                // ENDTEST.
                StatementPart sp = ((StatementPart)this._listView.Items[this._listView.SelectedIndex].Tag);
                
                // Insert later
                int n = 2; // After the statment

                // In case we are on the TEST statement, append first or after depending on what we got
                if (((TESTStatementParts)sp.Statement) == TESTStatementParts.TEST)
                {
                    n = 1;
                }
    
                StatementPart insert = new StatementPart("CASE <Test Value>:", TESTStatementParts.CASE);
                // The new part carries its own keyword line and a body line holding STR_SMT, uses
                // the indents Init recorded, and ends in "\n" so it joins cleanly with the next
                // part in ActionItem_Click.
                insert.Lines.Append(string.Format("{0}CASE <EXP>:\n{1}{2}\n", _stKeyWordIndent, _stStatementIndent,STR_SMT));

                ListViewItem itemStat = new ListViewItem(insert.Text);
                itemStat.Enabled = true;
                itemStat.Tag = insert;
                this._listView.Items.Insert(this._listView.SelectedIndex + n, itemStat);

                ListViewItem itemLit = new ListViewItem(STR_SMT);
                itemLit.Enabled = false;
                itemLit.Tag = null;
                // The placeholder goes directly after the new CASE, keeping the part and
                // placeholder pairing that TpsMessageBoxRemove_Callback relies on.
                this._listView.Items.Insert(this._listView.SelectedIndex + n + 1, itemLit);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "AddCASE_CmdBarItemPressed", ex);
            }
        }


        private void AddDEFAULT_CmdBarItemPressed(object sender, EventArgs e)
        {
            try
            {
                // Insert last
                StatementPart insert = new StatementPart("DEFAULT:", TESTStatementParts.DEFAULT);
                // Built like a new CASE part, with the keyword indent before DEFAULT: and the
                // statement indent before the STR_SMT body line.
                insert.Lines.Append(string.Format("{0}DEFAULT:\n{1}{2}\n", _stKeyWordIndent, _stStatementIndent,STR_SMT));

                ListViewItem itemStat = new ListViewItem(insert.Text);
                itemStat.Enabled = true;
                itemStat.Tag = insert;
                // Both inserts use Count - 1, so they land just before the last item, ENDTEST.
                // With four items, DEFAULT goes to 3 and the count becomes five; the placeholder
                // then goes to 4, leaving ENDTEST at 5.
                this._listView.Items.Insert(this._listView.Items.Count - 1, itemStat);

                ListViewItem itemLit = new ListViewItem(STR_SMT);
                itemLit.Enabled = false;
                itemLit.Tag = null;
                this._listView.Items.Insert(this._listView.Items.Count - 1, itemLit);

                // Rebuilding the menu for the still-selected TEST hides Add Default, because a
                // DEFAULT part now exists.
                this.ListView_ItemActivate(this._listView, null);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "AddDEFAULT_CmdBarItemPressed", ex);
            }
        }


        private void RemoveCASE_CmdBarItemPressed(object sender, EventArgs e)
        {
            try
            {
                // The selected part is read only to show its lines in the confirmation text;
                // nothing changes in the list until the callback runs.
                if (this._listView.SelectedIndex >= 0)
                {
                    StatementPart sp = ((StatementPart)this._listView.Items[this._listView.SelectedIndex].Tag);
                    string valToDisplay = (sp.Lines.ToString()).Replace("\t", "   "); // Present tabs as blanks in the confirmation dialog

                    // Ask user if statement shall be removed
                    // GTPUMessageBox wrapper saves the result when messagebox is closed. 
                    // Delete the list items at that time.
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(TpsMessageBoxRemove_Callback),
                        this._tpsRM.GetString("CHANGEINSTR_TXT_DELETECASE") + valToDisplay,
                        this._tpsRM.GetString("CHANGEINSTR_TXT_WARNING"),
                        MessageBoxIcon.Warning, MessageBoxButtons.OKCancel);

                }

            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "RemoveCASE_CmdBarItemPressed", ex);
            }
        }


        private void RemoveDEFAULT_CmdBarItemPressed(object sender, EventArgs e)
        {
            try
            {
                if (this._listView.SelectedIndex >= 0)
                {
                    // Same flow as the CASE removal but with the DEFAULT prompt; both handlers
                    // share one callback.
                    StatementPart sp = ((StatementPart)this._listView.Items[this._listView.SelectedIndex].Tag);
                    string valToDisplay = (sp.Lines.ToString()).Replace("\t", "   "); // Present tabs as blanks in the confirmation dialog

                    // Ask user if statement shall be removed
                    // GTPUMessageBox wrapper saves the result when messagebox is closed. 
                    // Delete the list items at that time.
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(TpsMessageBoxRemove_Callback),
                        this._tpsRM.GetString("CHANGEINSTR_TXT_DELETEDEFAULT") + valToDisplay ,
                        this._tpsRM.GetString("CHANGEINSTR_TXT_WARNING"),
                        MessageBoxIcon.Warning, MessageBoxButtons.OKCancel);    
                
                }

            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "RemoveDEFAULT_CmdBarItemPressed", ex);
            }
        }

        private void TpsMessageBoxRemove_Callback(object sender, MessageBoxEventArgs e)
        {
            try
            {
                // The index is saved before removal, and calling RemoveAt(index) twice drops the
                // part and then the placeholder that has shifted into its place. Either a
                // DialogResult of OK or an OK button text counts as confirmation.
                int index = this._listView.SelectedIndex;
                if (e.DialogResult == DialogResult.OK || e.ButtonText == "OK")
                {
                    this._listView.Items.RemoveAt(index);
                    this._listView.Items.RemoveAt(index);    // Remove twice: the statement part and the following statement list item
                    // When this holds, the selection moves two items up. For example, removing the
                    // CASE at 3 of [TEST, CASE, SMT, CASE, SMT, ENDTEST] selects index 1, the
                    // earlier CASE, and the menu is then rebuilt for that selection.
                    if (this._listView.SelectedIndex >= 2)
                    {
                        this._listView.SelectedIndex = index - 2;
                    }
                    this.ListView_ItemActivate(null, null);
                }
                // else do nothing. Cancel was clicked. 
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "TpsMessageBoxRemove_Callback", ex);
            }
        }


    }//Class
}
