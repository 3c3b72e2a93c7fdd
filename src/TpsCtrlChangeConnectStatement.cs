/*
 * A dialog for changing the two arguments of a CONNECT statement: the interrupt variable between
 * CONNECT and WITH, and the trap routine between WITH and the semicolon. Each constructor gets the
 * statement text, either read from the module at a text position or passed in. An init overload
 * then splits the text into the two names, looks up the variable's declared data type through the
 * module and fills a two-row list. Activating a row opens a data reference editor or a trap
 * wizard, whose Closed handlers write the chosen name into that row and enable OK. StatementText
 * rebuilds the statement from the stored text and the two row values.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
    using System;
    using System.Drawing;
    using DRAVEVIO.Robotics;
    using DRAVEVIO.Robotics.Dcl;
    using DRAVEVIO.Robotics.Dcl.Rapid;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The OK item starts disabled in InitializeComponent, and only the two Closed handlers enable
    /// it, after a sub-dialog has closed with OK.
    /// </summary>
    public class TpsCtrlChangeConnectStatement : GTPUMasterDialog_Input1
    {
        /// <summary>
        /// Created before InitializeComponent because that method reads every caption and label
        /// from it.
        /// </summary>
        private TpsResourceManager _tpsRM;
        /// <summary>
        /// Position of the statement in the module. Its rows and ModuleInfo are reused to build the
        /// lookup position of the variable name, and it is handed to the data reference editor.
        /// </summary>
        private TextPos _selTextPos = null;
        private Module _module = null;
        /// <summary>
        /// Rapid instance shared with both sub-dialogs; it is either the caller's or one created
        /// here, as recorded in _bRapidCreated.
        /// </summary>
        private Rapid _dclrapid;
        /// <summary>
        /// Set only by the second constructor; init(string) reads its position, so that overload
        /// depends on it.
        /// </summary>
        private ObjectInfo _objInfo;
        /// <summary>
        /// The full statement as read or passed in, kept unchanged; the StatementText getter cuts
        /// it again on every read.
        /// </summary>
        private string _stStatementText = null;
        /// <summary>
        /// The variable and trap names as init parsed them, trimmed of spaces; StatementText
        /// searches for them to put the row values in their place.
        /// </summary>
        private string _stIntnumText = null;
        private string _stTrapText = null;
        /// <summary>
        /// Row 0 holds the variable and row 1 the trap; the handlers and StatementText index these
        /// rows directly.
        /// </summary>
        private ListView _listView = null;

        private TpsCtrlEditDataObjectReference _ctrlEditDataObjectReferences = null;
        private TpsCtrlTrapCallWizard _ctrlTrapWizard = null;


        /// <summary>
        /// True only when a constructor created the Rapid instance, so Dispose releases it only
        /// then and leaves a caller's instance alone.
        /// </summary>
        private bool _bRapidCreated = false;
        /// <summary>
        /// Data type handed to the data reference editor; init replaces this default with the type
        /// of the variable's definition.
        /// </summary>
        private string _dataType = "RAPID/intnum";

        /// <summary>
        /// Builds the dialog for the statement on the rows of tp, reading its text from the module
        /// in init(). If setup fails, the half-built dialog is disposed before the exception is
        /// passed to ExceptionHelp.
        /// </summary>
        public TpsCtrlChangeConnectStatement(TextPos tp, DRAVEVIO.Robotics.Dcl.Rapid.Rapid dclRapid, Module module)
        {
            try
            {
                _tpsRM = new TpsResourceManager();

                InitializeComponent();
                _selTextPos = tp;
                // A null dclRapid makes the dialog create and own its own instance.
                if (dclRapid != null)
                {
                    _dclrapid = dclRapid;
                }
                else
                {
                    _dclrapid = new DRAVEVIO.Robotics.Dcl.Rapid.Rapid();
                    _bRapidCreated = true;
                }
                _module = module;
                // init reads _module and _selTextPos, so both are set before this call.
                init();
                Name = "ChgInstChgConSta";
            }
            catch (DRAVEVIO.Robotics.GeneralException gex)
            {
                this.Dispose();
                ExceptionHelp.ReThrowException(this, "TpsCtrlChangeConnectStatement", gex);
            }
            catch (System.Exception e)
            {
                this.Dispose();
                ExceptionHelp.GenerateException(this, "TpsCtrlChangeConnectStatement", e);
            }
        }

        /// <summary>
        /// Builds the dialog from statement text the caller already has. The object's position
        /// supplies the rows, and its start column offsets the name's column in init(string).
        /// </summary>
        public TpsCtrlChangeConnectStatement(ObjectInfo oInfo, string conText, DRAVEVIO.Robotics.Dcl.Rapid.Rapid dclRapid, Module module)
        {
            try
            {
                _tpsRM = new TpsResourceManager();

                InitializeComponent();
                ABBinit();
                _objInfo = oInfo;
                _selTextPos = _objInfo.Position;
                // Must be set before init(text) runs, because that overload cuts the names from
                // this field while taking its indices from the argument, which here is the same
                // string.
                _stStatementText = conText;
                if (dclRapid != null)
                {
                    _dclrapid = dclRapid;
                }
                else
                {
                    _dclrapid = new DRAVEVIO.Robotics.Dcl.Rapid.Rapid();
                    _bRapidCreated = true;
                }
                _module = module;
                init(_stStatementText);
            }
            catch (DRAVEVIO.Robotics.GeneralException gex)
            {
                this.Dispose();
                ExceptionHelp.ReThrowException(this, "TpsCtrlChangeConnectStatement", gex);
            }
            catch (System.Exception e)
            {
                this.Dispose();
                ExceptionHelp.GenerateException(this, "TpsCtrlChangeConnectStatement", e);
            }
        }

        /// <summary>
        /// StatementText
        /// </summary>
        public string StatementText
        {
            // Rebuilds the statement from the current row values. For example, stored text "
            // CONNECT intno1 WITH trap1;" with row values intno2 and trap2 gives "CONNECT intno2
            // WITH trap2;". On error the exception goes to ExceptionHelp, and if control comes
            // back the empty string is returned.
            get
            {
                string stValue = string.Empty;
                try
                {
                    // Indices are found in a lowercased copy so the keywords match in any case.
                    // The same offsets then cut the original text, because lowering keeps the
                    // length unchanged.
                    string lowStatement = _stStatementText.ToLower(CultureInfo.InvariantCulture);
                    int conIndex = lowStatement.IndexOf("connect");
                    int withIndex = Regex.Match(lowStatement, @"\bwith\b").Index;
                    int semicIndex = lowStatement.IndexOf(";");
                    // Cuts from the keyword through the first semicolon, inclusive. Leading
                    // indentation and anything after the semicolon are dropped. The stored text
                    // keeps the names init read, and each name is replaced only in its own slot
                    // (the variable between CONNECT and WITH, the trap between WITH and ";"), so a
                    // name inside the other name or a keyword is left alone and every read agrees.
                    stValue = _stStatementText.Substring(conIndex, 7)
                        + _stStatementText.Substring(conIndex + 7, withIndex - (conIndex + 7)).Replace(_stIntnumText, _listView.Items[0].SubItems[1].Text)
                        + _stStatementText.Substring(withIndex, 4)
                        + _stStatementText.Substring(withIndex + 4, semicIndex - (withIndex + 4)).Replace(_stTrapText, _listView.Items[1].SubItems[1].Text) + ";";
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_StatementText", e);
                }
                return stValue;
            }
        }

        /// <summary>
        /// Builds the two-column argument and value list, hooks ItemActivate to ListView_ItemClick,
        /// and takes the captions and menu texts from resources.
        /// </summary>
        private void InitializeComponent()
        {
            _listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
            _listView.Location = new System.Drawing.Point(1, -1);
            _listView.Size = new System.Drawing.Size(636, 224);
            _listView.View = System.Windows.Forms.View.Details;
            _listView.BackColor = Color.White;
            _listView.ShowNumberOfItems = true;
            _listView.ShowSelection = false;
            _listView.ItemActivate += new System.EventHandler(this.ListView_ItemClick);
            DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader columnHeaderArgument = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            columnHeaderArgument.Width = 250;
            columnHeaderArgument.Text = _tpsRM.GetString("CINSTR_ARGUMENT");
            _listView.Columns.Add(columnHeaderArgument);
            DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader columnHeaderValue = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            columnHeaderValue.Width = 386;
            columnHeaderValue.Text = _tpsRM.GetString("CINSTR_VALUE");
            _listView.Columns.Add(columnHeaderValue);
            this.MainPanel.Controls.Add(_listView);
            this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
            this.CancelItemEnabled = true;
            this.CancelItem.Text = _tpsRM.GetString("COMMON_TXT_CANCEL");
            this.ActionItemEnabled = true;
            this.ActionItem.Enabled = false;
            this.ActionItem.Text = _tpsRM.GetString("COMMON_TXT_OK");
            this.Text = _tpsRM.GetString("CHANGEINSTR_TXT_CNTSTATEMENTCAPTION");
            this.LabelDescription.Text = _tpsRM.GetString("CHANGEINSTR_TXT_CNTSTATEMENTDESCR");
            this.LabelAction.Text = _tpsRM.GetString("CHANGEINSTR_TXT_CNTSTATEMENTACTION");
            this.LabelItemType.Text = string.Empty;
            this.LabelItem.Text = string.Empty;
        }

        private void ABBinit()
        {
            _listView.Name = "ChgInstChgConStaLV";
        }

        /// <summary>
        /// Parses text passed to the second constructor. The name's column is the object's start
        /// column, plus the name's index in the text, plus one.
        /// </summary>
        private void init(string text)
        {
            try
            {
                if (_module == null)
                {
                    throw new System.Exception("Module is uninitialized, _module");
                }
                string lowStatement = text.ToLower(CultureInfo.InvariantCulture);
                int conIndex = lowStatement.IndexOf("connect");
                // WITH is matched as a whole word, so a name holding its letters is not taken for it.
                Match withMatch = Regex.Match(lowStatement, @"\bwith\b");
                int withIndex = withMatch.Success ? withMatch.Index : -1;
                int semicIndex = lowStatement.IndexOf(";");
                // A missing keyword gives index -1.
                if (conIndex < 0 || withIndex < 0 || semicIndex < 0)
                {
                    throw new System.ArgumentException(string.Format("{0} doesn't include keywords: connect, with or ;", text));
                }
                int start = 0;
                int end = 0;
                // Example: in "  CONNECT intno1 WITH trap1;" CONNECT sits at 2 and WITH at 17, so
                // the 8 characters from index 9 give " intno1 ", trimmed to "intno1". Only spaces
                // are trimmed.
                this._stIntnumText = _stStatementText.Substring(conIndex + 7, withIndex - (conIndex + 7)).Trim(' ');
                // In the same example the trap slot runs from 21 up to the semicolon at 27, so "
                // trap1" is cut and trimmed to "trap1".
                this._stTrapText = _stStatementText.Substring(withIndex + 4, semicIndex - (withIndex + 4)).Trim(' ');
                start = _objInfo.Position.StartColumn + _stStatementText.IndexOf(_stIntnumText, conIndex + 7) + 1;
                end = start;
                TextPos intnumPos = new TextPos(_objInfo.Position.ModuleInfo,
                                                _objInfo.Position.StartRow, start,
                                                _objInfo.Position.EndRow, end);
                // Start and end are the same column, so the position marks one column inside the
                // name, and the definition found there supplies the data type.
                _dataType = _module.GetObject(intnumPos, ObjectDestination.Definition).DataType;
                //Fill listview
                ListViewItem item1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(_tpsRM.GetString("CHANGEINSTR_TXT_CNTSTATEMENTTARGET"));
                item1.SubItems.Add(_stIntnumText);
                _listView.Items.Add(item1);
                ListViewItem item2 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(_tpsRM.GetString("CHANGEINSTR_TXT_CNTSTATEMENTTRAP"));
                item2.SubItems.Add(_stTrapText);
                _listView.Items.Add(item2);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "init", e);
            }
        }

        /// <summary>
        /// Reads the statement from the module rows of _selTextPos and parses it like init(string),
        /// except that columns are counted from the start of the text that was read.
        /// </summary>
        private void init()
        {
            try
            {
                if (_module == null)
                {
                    throw new System.Exception("Module is uninitialized, _module");
                }
                // GetText is asked for every row from StartRow to EndRow, so a statement split
                // over several rows is parsed as one string.
                _stStatementText = _module.GetText(_selTextPos.StartRow, _selTextPos.EndRow);
                string lowStatement = _stStatementText.ToLower(CultureInfo.InvariantCulture);
                int conIndex = lowStatement.IndexOf("connect");
                // WITH is matched as a whole word, so a name holding its letters is not taken for it.
                Match withMatch = Regex.Match(lowStatement, @"\bwith\b");
                int withIndex = withMatch.Success ? withMatch.Index : -1;
                int semicIndex = lowStatement.IndexOf(";");
                if (conIndex < 0 || withIndex < 0 || semicIndex < 0)
                {
                    throw new System.ArgumentException(string.Format("{0} doesn't include keywords: connect, with or ;", _stStatementText));
                }
                int start = 0;
                int end = 0;
                // The same cutting as in init(string): the variable slot lies between the end of
                // CONNECT and WITH, and the trap slot between the end of WITH and the first
                // semicolon.
                this._stIntnumText = _stStatementText.Substring(conIndex + 7, withIndex - (conIndex + 7)).Trim(' ');
                this._stTrapText = _stStatementText.Substring(withIndex + 4, semicIndex - (withIndex + 4)).Trim(' ');
                // The name is searched for after the CONNECT keyword, so letters of the keyword
                // or of the indentation are not taken for it.
                start = (_stStatementText.IndexOf(_stIntnumText, conIndex + 7) + 1);
                // In the example above the name starts at index 10, so start is 11, and end is set
                // to the same column.
                end = start;
                TextPos intnumPos = new TextPos(_selTextPos.ModuleInfo,
                                                _selTextPos.StartRow, start,
                                                _selTextPos.EndRow, end);
                // This type is what the data reference editor receives when row 0 is activated.
                _dataType = _module.GetObject(intnumPos, ObjectDestination.Definition).DataType;
                //Fill listview
                ListViewItem item1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(_tpsRM.GetString("CHANGEINSTR_TXT_CNTSTATEMENTTARGET"));
                item1.SubItems.Add(_stIntnumText);
                _listView.Items.Add(item1);
                ListViewItem item2 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(_tpsRM.GetString("CHANGEINSTR_TXT_CNTSTATEMENTTRAP"));
                item2.SubItems.Add(_stTrapText);
                _listView.Items.Add(item2);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "init", gex);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "init", e);
            }
        }

        /// <summary>
        /// Row 0 opens the data reference editor, seeded with the current variable name and type;
        /// any other row opens the trap wizard. An editor of the same kind left from an earlier
        /// click is disposed first, so at most one of each exists.
        /// </summary>
        private void ListView_ItemClick(object sender, System.EventArgs e)
        {
            try
            {
                if (_listView.SelectedIndex == 0)
                {
                    if (_ctrlEditDataObjectReferences != null)
                    {
                        _ctrlEditDataObjectReferences.Dispose();
                    }
                    _ctrlEditDataObjectReferences = new TpsCtrlEditDataObjectReference(_dataType,
                                                                                        _listView.Items[0].SubItems[1].Text,
                                                                                        _module,
                                                                                        _dclrapid,
                                                                                        _selTextPos);
                    _ctrlEditDataObjectReferences.Closed += new System.EventHandler(this._ctrlEditDataObjectReferences_Closed);
                    _ctrlEditDataObjectReferences.ShowMe(this);
                }
                else
                {
                    if (_ctrlTrapWizard != null)
                    {
                        _ctrlTrapWizard.Dispose();
                    }
                    // The wizard is set to trap symbols; its StatementText is written into row 1
                    // when it closes with OK.
                    _ctrlTrapWizard = new TpsCtrlTrapCallWizard(_module, _dclrapid, SymbolType.Trap);
                    _ctrlTrapWizard.Closed += new System.EventHandler(this._ctrlTrapWizard_Closed);
                    _ctrlTrapWizard.Text = _tpsRM.GetString("CHANGEINSTR_TXT_BROWSETRAPCAPTION");
                    _ctrlTrapWizard.ActionText = _tpsRM.GetString("CHANGEINSTR_TXT_BROWSETRAPACTION");
                    _ctrlTrapWizard.ShowMe(this);
                }
            }
            catch (System.Exception ee)
            {
                ExceptionHelp.HandleException(this, "ListView_ItemClick", ee);
            }
        }

        /// <summary>
        /// On OK, copies the chosen data name into row 0 and enables OK. After the try block the
        /// editor is disposed and the field cleared, so the next click and Dispose find null rather
        /// than a closed editor.
        /// </summary>
        private void _ctrlEditDataObjectReferences_Closed(object sender, System.EventArgs e)
        {
            try
            {
                if (_ctrlEditDataObjectReferences.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    this._listView.Items[0].SubItems[1].Text = _ctrlEditDataObjectReferences.RapidDataName;
                    this.ActionItem.Enabled = true;
                }
            }
            catch (System.Exception ee)
            {
                ExceptionHelp.HandleException(this, "_ctrlEditDataObjectReferences_Closed", ee);
            }
            if (_ctrlEditDataObjectReferences != null)
            {
                _ctrlEditDataObjectReferences.Dispose();
            }
            _ctrlEditDataObjectReferences = null;
        }

        /// <summary>
        /// Works like the editor's handler, but writes the wizard's StatementText into row 1, and
        /// does its clean-up in finally.
        /// </summary>
        private void _ctrlTrapWizard_Closed(object sender, System.EventArgs e)
        {
            try
            {
                if (_ctrlTrapWizard.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    this._listView.Items[1].SubItems[1].Text = _ctrlTrapWizard.StatementText;
                    this.ActionItem.Enabled = true;
                }
            }
            catch (System.Exception ee)
            {
                ExceptionHelp.HandleException(this, "_ctrlTrapWizard_Closed", ee);
            }
            finally
            {
                if (this._ctrlTrapWizard != null)
                {
                    _ctrlTrapWizard.Dispose();
                }
                _ctrlTrapWizard = null;
            }
        }

        /// <summary>
        /// Clean-up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the list view, any sub-dialog still held, and the Rapid instance when this
            // dialog created it. The IsDisposed check makes a repeated call do nothing, which
            // covers a dialog that a failing constructor has already disposed.
            try
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (_listView != null)
                        {
                            _listView.Dispose();
                        }
                        _listView = null;

                        if (_ctrlEditDataObjectReferences != null)
                        {
                            _ctrlEditDataObjectReferences.Dispose();
                        }
                        _ctrlEditDataObjectReferences = null;

                        if (_ctrlTrapWizard != null)
                        {
                            _ctrlTrapWizard.Dispose();
                        }
                        _ctrlTrapWizard = null;

                        // A Rapid instance passed in by the caller is left for the caller to
                        // dispose.
                        if (_bRapidCreated && (_dclrapid != null))
                        {
                            _dclrapid.Dispose();
                            _dclrapid = null;
                        }
                    }
                    base.Dispose(disposing);
                }
            }
            catch (DRAVEVIO.Robotics.GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "Dispose", gex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }
        }
    }//TpsCtrlChangeConnectStatement
}
