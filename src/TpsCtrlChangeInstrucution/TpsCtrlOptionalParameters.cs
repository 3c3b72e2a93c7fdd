/*
 * Shows a dialog where the user toggles which optional parameters of one instruction are visible.
 * The constructor records each parameter's Visible flag, then UpdateArgumentList rebuilds the list
 * view from the InstructionInfo: a disabled instruction-name row, then one row per optional
 * argument, with adjacent alternatives that share an argument number joined on one row. Activating
 * a row enables Show or Hide, or opens a MultipleArguments dialog for alternatives; each command
 * changes Visible on the row's tagged parameter and rebuilds the list. Rules from a customer XML
 * file, located once per process, can leave arguments out, and ParamListChanged reports whether
 * any flag differs from the recorded one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls.TpsCtrlChangeInstrucution
{
    public class TpsCtrlOptionalParameters : GTPUMasterDialog
    {
        /// <summary>
        /// Shared by every instance: once set, the file search in CustomerParameterAttributes is
        /// not repeated, even when no file was found.
        /// </summary>
        private static bool CustomerFileChecked = false;
        /// <summary>
        /// Path of the located rules file; while it stays empty CustomerParameterAttributes returns
        /// null without reading anything.
        /// </summary>
        private static string CustomerFileUrl = string.Empty;
        private const string CUSTOMER_XML = "rapid_edit_rules.xml";
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _listView;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _col1;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _col2;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miShow;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miHide;
        private TpsResourceManager _tpsRM;

        private System.Windows.Forms.Label _actionLabel;
        private InstructionInfo _instrInfo;

        private Font _font;
        /// <summary>
        /// Parameter name mapped to its Visible flag as it was when the dialog opened;
        /// ParamListChanged compares against it.
        /// </summary>
        private Hashtable _initialVisibleValues;
        /// <summary>
        /// Rules for this instruction, argument name mapped to a show flag; null means no rules
        /// apply and every optional argument gets a row.
        /// </summary>
        private Hashtable _custAttr;

        public InstructionInfo InstructionInfo
        {
            get
            {
                return _instrInfo;
            }
            set
            {
                _instrInfo = value;
            }
        }

        /// <summary>
        /// Names missing from the recorded table are skipped, and the loop stops at the first
        /// parameter whose Visible differs from its recorded value.
        /// </summary>
        public bool ParamListChanged
        {
            get
            {
                bool paramListChanged = false;
                foreach (InstructionParameter param in _instrInfo.Parameters)
                {
                    if (_initialVisibleValues.Contains(param.Name))
                    {
                        if ((bool)_initialVisibleValues[param.Name] != param.Visible)
                        {
                            paramListChanged = true;
                            break;
                        }
                    }
                }
                return paramListChanged;
            }
        }
        /// <summary>
        /// Indent put before each argument row so it sits under the instruction-name row.
        /// </summary>
        string _whiteSpace = "   ";

        private string _fpFileUrl = string.Empty;
        private string _custFileUrl = string.Empty;

        /// <summary>
        /// Order matters: _tpsRM and _font must exist before InitializeComponent reads them, and
        /// _instrInfo before UpdateArgumentList. The Visible flags are recorded after the first
        /// build; Hashtable.Add throws on a repeated parameter name, and that exception goes to
        /// GenerateException.
        /// </summary>
        public TpsCtrlOptionalParameters(InstructionInfo instructionInfo)
        {
            try
            {
                _tpsRM = new TpsResourceManager();
                _font = TpsCtrlChangeInstruction.RapidFont;

                InitializeComponent();
                InitMasterDlg();

                _instrInfo = instructionInfo;

                UpdateArgumentList();

                _initialVisibleValues = new Hashtable();
                foreach (InstructionParameter param in _instrInfo.Parameters)
                {
                    _initialVisibleValues.Add(param.Name, param.Visible);
                }

                this.Name = "ChgInstOptPar";
            }
            catch (GeneralException ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(this, "TpsCtrlOptionalParameters", ex);

            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "TpsCtrlOptionalParameters", e);
            }
        }

        /// <summary>
        /// The IsDisposed check keeps a second call from disposing the list view again; any error
        /// goes to GenerateException.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
                        base.Dispose(disposing);
                    }
                }
            }
            catch (Exception e)
            {
                Dcl.ExceptionHelp.GenerateException(this, "Dispose", e);
            }
        }

        /// <summary>
        /// Show and Hide start disabled until a row is activated, and the action item gets the
        /// CINSTR_CLOSE resource text.
        /// </summary>
        private void InitializeComponent()
        {
            _actionLabel = new System.Windows.Forms.Label();
            _actionLabel.Font = TpsFont.Font10b;
            _actionLabel.Text = _tpsRM.GetString("CINSTR_OPTPARAMS_ACTION");
            _actionLabel.Location = new Point(8, 20);
            _actionLabel.Size = new Size(600, 20);

            _col1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            _col1.Width = 370;
            _col1.Text = _tpsRM.GetString("CINSTR_ARGUMENT");

            _col2 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            _col2.Width = 266;
            _col2.Text = _tpsRM.GetString("CINSTR_STATUS");

            _listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
            _listView.Location = new System.Drawing.Point(2, 40);
            _listView.Size = new System.Drawing.Size(636, 283);
            _listView.ShowNumberOfItems = true;
            _listView.Columns.Add(_col1);
            _listView.Columns.Add(_col2);
            _listView.View = System.Windows.Forms.View.Details;
            _listView.ShowSelection = true;
            _listView.Font = _font;
            _listView.ForeColor = Color.DarkGreen;
            _listView.ItemActivate += new EventHandler(ListView_ItemActivate);

            _miShow = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            _miShow.Text = _tpsRM.GetString("CINSTR_SHOW");
            _miShow.Click += new EventHandler(CmdBarItemShow_pressed);
            _miShow.Enabled = false;
            _miHide = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            _miHide.Text = _tpsRM.GetString("CINSTR_HIDE");
            _miHide.Click += new EventHandler(CmdBarItemHide_pressed);
            _miHide.Enabled = false;

            ActionItemEnabled = true;
            ActionItem.Text = _tpsRM.GetString("CINSTR_CLOSE");
            Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
            Menu.MenuItems.Add(_miShow);
            Menu.MenuItems.Add(_miHide);

            MainPanel.Controls.Add(_actionLabel);
            MainPanel.Controls.Add(_listView);
        }

        private void ABBinit()
        {
            this._listView.Name = "ChgInstOptParLV";
        }

        //
        // UI Initialization
        //
        private void InitMasterDlg()
        {
            try
            {
                Icon = _tpsRM.GetImage("tpu-rapidEditor16.png");
                this.Text = _tpsRM.GetString("CINSTR_OPTPARAMS_CAPTION");
            }
            catch (Exception e)
            {
                Dcl.ExceptionHelp.GenerateException(this, "InitMasterDlg", e);
            }
        }

        /// <summary>
        /// Collects every parameter whose ArgumentNr equals the given one, itself included, in
        /// declaration order, and returns true when there is more than one, meaning the argument
        /// has alternatives. Example: ArgumentNr values 1, 2, 2, 3 and a parameter with 2 give an
        /// array of two and true.
        /// </summary>
        private bool GetMultipleArgumentsList(InstructionParameter parameter, out InstructionParameter[] multiParameter) {
            multiParameter = null;
            try {
                ArrayList parameters = new ArrayList(_instrInfo.Parameters.Length);

                foreach (InstructionParameter param in _instrInfo.Parameters) {
                    if (param.ArgumentNr == parameter.ArgumentNr) {
                        parameters.Add(param);
                    }
                }

                multiParameter = new InstructionParameter[parameters.Count];
                parameters.CopyTo(multiParameter);
            }
            catch (GeneralException ex) {
                Dcl.ExceptionHelp.ReThrowException(this, "GetMultipleArgumentsList", ex);
            }
            catch (Exception e) {
                Dcl.ExceptionHelp.GenerateException(this, "GetMultipleArgumentsList", e);
            }

            return multiParameter.Length > 1;
        }

        //
        // Event handlers
        //
        private void ListView_ItemActivate(object sender, EventArgs e)
        {
            try
            {
                InstructionParameter[] multiParameter = new InstructionParameter[0];
                // Index 0 is the disabled instruction-name row added first by UpdateArgumentList
                // and carries no parameter; activating it, or having no selection (-1), disables
                // both commands.
                if (_listView.SelectedIndex > 0)
                {
                    DRAVEVIO.Robotics.Dcl.Rapid.InstructionParameter tmpPar = (DRAVEVIO.Robotics.Dcl.Rapid.InstructionParameter)_listView.SelectedItem.Tag;
                    // For a grouped row the tag is the group's last member, whose ArgumentNr finds
                    // all its alternatives; these are passed with the customer rules to
                    // MultipleArguments, and the list is rebuilt when that dialog closes.
                    if (GetMultipleArgumentsList(tmpPar, out multiParameter))
                    {
                        MultipleArguments dlg = new MultipleArguments(tmpPar.DataType, multiParameter, _custAttr);
                        dlg.Closed += new EventHandler(MultipleArguments_Closed);
                        dlg.ShowMe(this);
                    }
                    else
                    {
                        // the listview item has a parameter object as tag !
                        if (tmpPar.Visible)
                        {
                            // Only the command that changes the current state is offered: a
                            // visible parameter can be hidden, a hidden one shown.
                            _miShow.Enabled = false;
                            _miHide.Enabled = true;
                        }
                        else
                        {
                            _miShow.Enabled = true;
                            _miHide.Enabled = false;
                        }
                    }
                }
                else
                {
                    _miShow.Enabled = false;
                    _miHide.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "ListView_ItemActivate", ex);
            }
        }

        /// <summary>
        /// Rebuilds the list so rows show the parameters' current Visible flags, and disposes the
        /// dialog in finally even when the rebuild fails.
        /// </summary>
        private void MultipleArguments_Closed(object sender, EventArgs e)
        {
            MultipleArguments dlg = null;
            try
            {
                dlg = (MultipleArguments)sender;
                UpdateArgumentList();
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.GenerateException(this, "MultipleArguments_Closed", ex);
            }
            finally
            {
                if (dlg != null)
                {
                    dlg.Dispose();
                }
            }
        }

        /// <summary>
        /// The rebuild keeps the row count, because rows depend on Required and the customer rules
        /// but not on Visible, and it restores the selected index, so the check below reads the
        /// rebuilt tag of the same row.
        /// </summary>
        private void CmdBarItemShow_pressed(object sender, EventArgs e)
        {
            try
            {
                (_listView.SelectedItem.Tag as DRAVEVIO.Robotics.Dcl.Rapid.InstructionParameter).Visible = true;
                AdjustShowHideCmdButtons(false);
                UpdateArgumentList();
                // Showing the WObj parameter asks a yes/no question, answered in
                // WorkobjectMessage.
                if ((_listView.SelectedItem.Tag as InstructionParameter).Name == "WObj")
                {
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(WorkobjectMessage), _tpsRM.GetString("VIEWMOD_TXT_WOMSG"),
                                    _tpsRM.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Information, MessageBoxButtons.YesNo);
                }
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "CmdBarItemShow_pressed", ex);
            }
        }

        /// <summary>
        /// Yes keeps the parameter visible and rebuilds the list; No undoes the Show through the
        /// Hide handler, which acts on whatever row is selected at that moment.
        /// </summary>
        private void WorkobjectMessage(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.Yes)
                {
                    UpdateArgumentList();
                }
                else if (e.DialogResult == DialogResult.No)
                {
                    CmdBarItemHide_pressed(sender, e);
                }
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "message closed", ex);
            }
        }

        /// <summary>
        /// Counterpart of the Show handler without the WObj question: clears Visible on the
        /// selected row's parameter, offers Show and rebuilds.
        /// </summary>
        private void CmdBarItemHide_pressed(object sender, EventArgs e)
        {
            try
            {
                (_listView.SelectedItem.Tag as DRAVEVIO.Robotics.Dcl.Rapid.InstructionParameter).Visible = false;
                AdjustShowHideCmdButtons(true);
                UpdateArgumentList();
            }
            catch (Exception ex)
            {
                Dcl.ExceptionHelp.HandleException(this, "CmdBarItemHide_pressed", ex);
            }
        }

        /// <summary>
        /// True offers only Show, false only Hide; this method never enables both.
        /// </summary>
        private void AdjustShowHideCmdButtons(bool enableShow)
        {
            try
            {
                if (enableShow)
                {
                    _miShow.Enabled = true;
                    _miHide.Enabled = false;
                }
                else
                {
                    _miShow.Enabled = false;
                    _miHide.Enabled = true;
                }
            }
            catch (Exception e)
            {
                Dcl.ExceptionHelp.GenerateException(this, "AdjustShowHideCmdButtons", e);
            }
        }

        //
        // Methods
        //
        private void UpdateArgumentList()
        {
            // Alternatives are recognised only when adjacent in _instrInfo.Parameters: each
            // parameter is compared with the ArgumentNr of the one after it, and while they match
            // its text is held instead of emitted. A row is emitted when a group or a single
            // argument ends, only for optional parameters, and is tagged with the last parameter
            // of that group.
            try
            {
                int selectedIndex   = -1;
                int currentTopIndex = -1;
                int currentArgNr    = -1;
                int argumentIndex   = 0;
                int paramIndex      = -1;

                string argumentFormat = "";
                string argumentText = "";
                string paramName = "";

                string hiddenEntry = _tpsRM.GetString("CINSTR_HIDDEN");
                string visibleEntry = _tpsRM.GetString("CINSTR_VISIBLE");

                string format = string.Empty;
                string status = string.Empty;

                bool isVisible = true;
                bool IsAdded = false;
                bool isLast = false;
                bool argsShown = false;

                // While this stays null (no file, no Argument entry for this instruction, or an
                // error) every rebuild calls CustomerParameterAttributes again.
                if (_custAttr == null)
                {
                    _custAttr = CustomerParameterAttributes(_instrInfo.Name);
                }

                // Selection and top row are read before Clear so they can be restored after the
                // rebuild.
                selectedIndex = _listView.SelectedIndex;

                if (_listView.TopItem != null)
                {
                    currentTopIndex = _listView.TopItem.Index;
                }
                else
                {
                    currentTopIndex = -1;
                }

                _listView.Items.Clear();

                // Row 0 always shows the instruction name and is disabled; the handlers treat
                // index 0 as having no parameter.
                Windows.Forms.ListViewItem lvItem = new Windows.Forms.ListViewItem(_instrInfo.Name);
                lvItem.Enabled = false;
                _listView.Items.Add(lvItem);

                // Example without customer rules, parameters R (arg 1, required), A (arg 2,
                // visible), B (arg 3, visible), C (arg 3, hidden): R ends its own argument but is
                // required, so no row; A gives row \A; B matches its successor and is held; C
                // closes the group, giving row \B   ||   [\C], with the visible and hidden strings
                // joined by a slash and tag C.
                foreach (InstructionParameter param in _instrInfo.Parameters)
                {
                    paramIndex++;
                    // paramIndex and argumentIndex both equal the current parameter's position
                    // here; isLast forces a row out at the final parameter.
                    if (paramIndex + 1 == _instrInfo.Parameters.Length)
                    {
                        isLast = true;
                    }
                    // currentArgNr looks ahead to the next parameter's argument number; equality
                    // with this one means an alternative follows.
                    if (argumentIndex + 1 < _instrInfo.Parameters.Length)
                    {
                        currentArgNr = _instrInfo.Parameters[argumentIndex + 1].ArgumentNr;
                    }
                    else
                    {
                        // For the last parameter nothing follows, so it ends any group it is in.
                        currentArgNr = -1;
                    }

                    isVisible = false;
                    if (param.Visible)
                    {
                        isVisible = true;
                    }

                    // optional param => bachslash
                    paramName = param.Name;
                    if (!param.Required)
                    {
                        paramName = "\\" + paramName;
                    }

                    // Visible parameters show the plain name and hidden ones are bracketed, so a
                    // hidden optional X reads [\X]; the status column gets the matching resource
                    // string.
                    if (isVisible)
                    {
                        format = "{0}";
                        status = visibleEntry;
                    }
                    else
                    {
                        format = "[{0}]";
                        status = hiddenEntry;
                    }

                    // A group member that is not the last: with customer rules, a member whose
                    // rule is false is left out of the text and argsShown records that at least
                    // one was kept; without rules each member is appended with a trailing
                    // separator.
                    if (currentArgNr == param.ArgumentNr)
                    {
                        if (_custAttr != null)
                        {
                            if (_custAttr.Contains(param.Name) ? (bool)_custAttr[param.Name] : true)
                            {
                                // more args with same argument number
                                IsAdded = true;

                                if (argumentText != string.Empty)
                                {
                                    argumentText += "   ||   ";
                                }
                                argumentText += String.Format(format, paramName);
                                if (argumentFormat != string.Empty)
                                {
                                    argumentFormat += "/";
                                }
                                argumentFormat += status;
                                argsShown = true;
                            }
                        }
                        else
                        {
                            // more args with same argument number
                            IsAdded = true;
                            argumentText = argumentText + String.Format(format, paramName) + "   ||   ";
                            argumentFormat = argumentFormat + status + "/";
                        }
                    }
                    else if (IsAdded)
                    {
                        // to show an argument already added
                        if (_custAttr != null)
                        {
                            // Last member of a group: the same rule filtering applies; a parameter
                            // absent from the rules counts as allowed.
                            if (_custAttr.Contains(param.Name) ? (bool)_custAttr[param.Name] : true)
                            {
                                if (argumentText != string.Empty)
                                {
                                    argumentText += "   ||   ";
                                }
                                argumentText += String.Format(format, paramName);
                                if (argumentFormat != string.Empty)
                                {
                                    argumentFormat += "/";
                                }
                                argumentFormat += status;
                                argsShown = true;
                            }
                        }
                        else
                        {
                            argumentText += String.Format(format, paramName);
                            argumentFormat += status;
                        }
                        // Closing the group lets the emit check below fire for this parameter.
                        IsAdded = false;
                    }
                    else
                    {
                        // new argument
                        argumentText = String.Format(format, paramName);
                        argumentFormat = status;
                    }

                    currentArgNr = param.ArgumentNr;

                    // With customer rules a row is kept if the tagged parameter's rule allows it
                    // or any group member was kept; a single argument whose rule is false gets no
                    // row. The accumulators are reset even when nothing is added, as for required
                    // parameters.
                    if (!IsAdded || isLast)
                    {
                        if (!param.Required)
                        {
                            if (_custAttr != null)
                            {
                                if (((_custAttr.Contains(param.Name) ? (bool)_custAttr[param.Name] : true) ||
                                     argsShown))
                                {
                                    lvItem = new Windows.Forms.ListViewItem(_whiteSpace + argumentText);
                                    lvItem.SubItems.Add(argumentFormat);
                                    lvItem.Tag = param;
                                    _listView.Items.Add(lvItem);
                                }
                            }
                            else
                            {
                                lvItem = new Windows.Forms.ListViewItem(_whiteSpace + argumentText);
                                lvItem.SubItems.Add(argumentFormat);
                                lvItem.Tag = param;
                                _listView.Items.Add(lvItem);
                            }
                        }
                        argumentText = "";
                        argumentFormat = "";
                        paramName = "";
                        argsShown = false;
                    }
                    argumentIndex++;
                }

                // The old index is reused only if the new list is long enough; otherwise the list
                // scrolls back to the old top row.
                if (selectedIndex > -1 && selectedIndex < _listView.Items.Count)
                {
                    _listView.EnsureVisible(selectedIndex);		// Ensure visibility before selection!
                    _listView.SelectedIndex = selectedIndex;
                }
                else if (currentTopIndex > -1)
                {
                    _listView.EnsureVisible(currentTopIndex);
                }
            }
            catch (GeneralException ex)
            {
                Dcl.ExceptionHelp.ReThrowException(this, "UpdateArgumentList", ex);
            }
            catch (Exception e)
            {
                Dcl.ExceptionHelp.GenerateException(this, "UpdateArgumentList", e);
            }
        }

        /// <summary>
        /// Returns argument name mapped to a show flag for the given instruction, or null when
        /// there is no file, no Argument entry for that instruction, or any error.
        /// </summary>
        private Hashtable CustomerParameterAttributes(string instructionName)
        {
            Hashtable result = null;

            try
            {
                // On Windows CE a copy in /temp is reused or fetched from (HOME$) through
                // Dcl.FileSystem; elsewhere the path is built from the HOME variable. If nothing
                // is found CustomerFileUrl stays empty.
                if (!CustomerFileChecked)
                {
                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                    {
                        string localCustomerFileUrl = "/temp/" + CUSTOMER_XML;

                        if (!System.IO.File.Exists(localCustomerFileUrl))
                        {
                            using (Dcl.FileSystem fileSystem = new Dcl.FileSystem())
                            {
                                if (fileSystem.FileInfoExist("(HOME$)", CUSTOMER_XML))
                                {
                                    fileSystem.GetFileUsingPath("(HOME$)/" + CUSTOMER_XML, localCustomerFileUrl);
                                    CustomerFileUrl = localCustomerFileUrl;
                                }
                            }
                        }
                        else
                        {
                            CustomerFileUrl = localCustomerFileUrl;
                        }
                    }
                    else
                    {
                        using (Dcl.FileSystem fileSystem = new Dcl.FileSystem())
                        {
                            if (fileSystem.FileInfoExist("(HOME$)/", CUSTOMER_XML))
                            {
                                CustomerFileUrl = fileSystem.GetEnvironmentVariable("HOME") + "/" + CUSTOMER_XML;
                            }
                        }
                    }

                    CustomerFileChecked = true;
                }

                if (CustomerFileUrl == string.Empty)
                {
                    return null;
                }

                // Reading expects a Rapid element, then Edit, then Instruction elements under
                // Edit; any other element under Edit is read past whole. The loop over Edit's
                // children ends at the first end tag read at that level.
                XmlTextReader reader = new XmlTextReader(CustomerFileUrl);
                using (reader)
                {
                    // External resources are not resolved, and no whitespace nodes reach the
                    // NodeType checks.
                    reader.XmlResolver = null;
                    reader.WhitespaceHandling = WhitespaceHandling.None;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Rapid")
                        {
                            break;
                        }
                    }

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Edit")
                        {
                            break;
                        }
                    }

                    while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "Instruction")
                            {
                                string currentInstructionName = reader.GetAttribute("name");

                                while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
                                {
                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Argument")
                                    {
                                        string argumentName = "";
                                        argumentName = reader.GetAttribute("name");

                                        string showAttribute = "";
                                        // Arguments of other instructions are read past without
                                        // being stored.
                                        if (currentInstructionName == instructionName)
                                        {
                                            if (result == null)
                                            {
                                                result = new Hashtable();
                                            }

                                            showAttribute = reader.GetAttribute("show");

                                            bool visible;

                                            // A missing show attribute means shown; any value
                                            // other than exactly "true", such as "True" or
                                            // "false", hides the argument.
                                            if (showAttribute == null)
                                            {
                                                visible = true;
                                            }
                                            else if (showAttribute == "true")
                                            {
                                                visible = true;
                                            }
                                            else
                                            {
                                                visible = false;
                                            }

                                            // Nameless arguments are ignored, and the first entry
                                            // for a name wins.
                                            if (argumentName != null && argumentName != String.Empty && !result.Contains(argumentName))
                                            {
                                                result.Add(argumentName, visible);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // skip the element: read to its end, so the loop's Read moves to the next
                                // sibling (Skip would already stand on it, and that Read would pass it over).
                                reader.ReadSubtree().Close();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed file, yields null, so the list is built as if
                // no rules existed.
                result = null;
                Dcl.ExceptionHelp.HandleException(
                    this,
                    "CustomerParameterAttributes",
                    ex);
            }

            return result;
        }
    }
}
