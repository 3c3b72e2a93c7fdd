/*
 * Shows a dialog for picking the name of a RAPID data object of a given type. The picked name sits
 * in a one-argument viewer above a browser of matching symbols. The constructor stores its inputs,
 * builds the controls, then calls init. init works out the type URL, searches local symbols at the
 * given text position, and loads the results into the browser. Activating the browser's first
 * entry opens an add-data dialog; when that dialog closes with OK, init runs again and the new
 * name is selected. The filter menu item shows or hides a filter panel, and the panel's filter
 * button reruns init with the new expression.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Filesystem;

using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public class TpsCtrlEditDataObjectReference : GTPUMasterDialog_Input1
    {
        private TpsResourceManager _tpsRM;
        private string _dataType;
        private string _stRapidDataName;
        private Rapid _dclrapid;
        /// <summary>
        /// Set only when the constructor had to create its own Rapid instance; Dispose checks it so
        /// that a Rapid passed in by the caller is left undisposed.
        /// </summary>
        private bool _bRapidCreated;
        private Module _module;
        /// <summary>
        /// Its start row and column become the Line and Column of the symbol search in init, which
        /// limits the local search to that position.
        /// </summary>
        private TextPos _textPos;

        private TpsCtrlArgumentViewser _argViewer;
        private TpsCtrlArgumentBrowser _argBrowser;
        private TpsCtrlRapidDataAdd _ctrlRapidDataAdd;

        private TpsCtrlFilterPanel _filterPnl;
        private MenuItem _miFilter;
        private Label _lbRegExp;
        private Label _lbActFilter;

        /// <summary>
        /// Starts as the rdName given to the constructor and is replaced when the user activates a
        /// browser entry or adds new data.
        /// </summary>
        public string RapidDataName { get { return _stRapidDataName; } }

        public TpsCtrlEditDataObjectReference(string dataType, string rdName, Module module, Rapid dclRapid, TextPos tp)
        {
            try
            {
                this._tpsRM = new TpsResourceManager();
                this._dataType = dataType;
                this._stRapidDataName = rdName;
                this._module = module;
                this._textPos = tp;
                if (dclRapid != null)
                    this._dclrapid = dclRapid;
                else
                {
                    this._dclrapid = new Rapid();
                    this._bRapidCreated = true;
                }
                // InitializeComponent reads _tpsRM, _module and _dataType, so those must be
                // assigned before it runs; init then needs the controls it creates.
                InitializeComponent();
                init();
                this.Name = "ChgInstEdDataObRef";
            }
            catch (GeneralException err)
            {
                // Disposing before the exception helper runs releases any child controls and a
                // self-created Rapid already built for this half-constructed dialog.
                this.Dispose();
                ExceptionHelp.ReThrowException(this, "TpsCtrlEditDataObjectReference", err);
            }
            catch (Exception err)
            {
                this.Dispose();
                ExceptionHelp.GenerateException(this, "TpsCtrlEditDataObjectReference", err);
            }
        }

        private void OnMiFilter_Click(object sender, EventArgs e)
        {
            try
            {
                // The menu item is a toggle, so its Pressed state after the click decides whether
                // the panel is raised and shown or sent back and hidden.
                if (_miFilter.Pressed == true)
                {
                    this._filterPnl.Show();
                    this._filterPnl.BringToFront();
                }
                else
                {
                    this._filterPnl.SendToBack();
                    this._filterPnl.Hide();
                }
            }
            catch (Exception err)
            {
                ExceptionHelp.HandleException(this, "OnMiFilter_Click", err);
            }
        }

        private void OnFilterPnl_FilterButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The active expression is echoed in the info panel; init reads the same filter
                // again through CreateRegExp when it rebuilds the list.
                this._lbRegExp.Text = _filterPnl.FilterString;
                init();
            }
            catch (Exception err)
            {
                ExceptionHelp.HandleException(this, "OnFilterPnl_FilterButtonClick", err);
            }
        }

        private void _argBrowser_ItemActivate(object sender, EventArgs e)
        {
            try
            {
                // Index 0 is handled as the add-new-data entry: its Tag is cast to
                // RobSymbolDynamic, and that symbol's Url is passed to the add dialog along with
                // the module URL.
                if (this._argBrowser.SelectedIndex == 0)
                {
                    // The add dialog is created once and reused, so the Closed handler is attached
                    // only at creation and never added twice.
                    if (_ctrlRapidDataAdd == null)
                    {
                        _ctrlRapidDataAdd = new TpsCtrlRapidDataAdd();
                        _ctrlRapidDataAdd.Closed += new EventHandler(this._ctrlRapidDataAdd_Closed);
                    }
                    _ctrlRapidDataAdd.Init(this._dataType, _module.Info.Url, ((RobSymbolDynamic)_argBrowser.SelectedItem.Tag).Url);
                    _ctrlRapidDataAdd.ShowMe(this);
                }
                else
                {
                    // Any other entry's text becomes the chosen name, is written into the viewer's
                    // single argument, and enables OK.
                    this._stRapidDataName = this._argBrowser.SelectedItem.Text;
                    this._argViewer.Arguments[0].Text = this._stRapidDataName;
                    this.ActionItem.Enabled = true;
                    this._argViewer.Invalidate();
                }
            }
            catch (Exception err)
            {
                ExceptionHelp.HandleException(this, "_argBrowser_ItemActivate", err);
            }
        }

        private void _ctrlRapidDataAdd_Closed(object sender, EventArgs e)
        {
            try
            {
                // init rebuilds the browser so the newly added data can appear, then a linear
                // search by text selects it. If no entry matches, the viewer shows the new name
                // while the stored name and the OK state stay as they were.
                if (_ctrlRapidDataAdd.DialogResult == DialogResult.OK)
                {
                    init();
                    this._argViewer.Arguments[0].Text = _ctrlRapidDataAdd.RapidDataInfo.Name;
                    for (int idx = 0; idx < this._argBrowser.Items.Count; idx++)
                    {
                        if (this._argBrowser.Items[idx].Text == _ctrlRapidDataAdd.RapidDataInfo.Name)
                        {
                            this._argBrowser.SelectedIndex = idx;
                            this._stRapidDataName = _argBrowser.Items[idx].Text;
                            this.ActionItem.Enabled = true;
                            this._argViewer.Invalidate();
                            break;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                ExceptionHelp.HandleException(this, "_ctrlRapidDataAdd_Closed", err);
            }
        }

        /// <summary>
        /// Returns true only for a data symbol whose Prop3, read as an ObjectScope, is
        /// RAPID_OBJ_PAR; aliases, functions and other scopes give false.
        /// </summary>
        private bool IsInOut(RobSymbolDynamic rd)
        {
            bool bInOut = false;
            if (rd.Type == SymbolType.RAPID_SYM_RAPID_DATA)
            {
                ObjectScope os = (ObjectScope)rd.Prop3;
                bInOut = (os == ObjectScope.RAPID_OBJ_PAR);
            }
            return bInOut;
        }

        private void init()
        {
            try
            {
                // The viewer is reset to one argument holding the current name, at index 0, before
                // the browser contents are replaced.
                this._argViewer.SelectedIndex = 0;
                List<TpsCtrlArgumentViewerItem> items = new List<TpsCtrlArgumentViewerItem>();
                items.Add(new TpsCtrlArgumentViewerItem(_stRapidDataName, 0));
                _argViewer.Arguments = items;

                SearchPropertiesLimited sp;
                SearchPropertiesLimited.ResetSearchProperties(out sp);
                // Searches aliases, functions and data, excluding built-in symbols, and only
                // locally from the text position set below.
                sp.Types = SymbolType.RAPID_SYM_ALIAS | SymbolType.RAPID_SYM_FUNC | SymbolType.RAPID_SYM_RAPID_DATA;
                sp.Builtin = false;
                sp.Line = Convert.ToUInt32(this._textPos.StartRow);
                sp.Column = Convert.ToUInt32(this._textPos.StartColumn);
                sp.Method = SymbolSearchMethod.SYM_LOCAL_ONLY;

                // A type containing '/' is taken to be a URL already. Otherwise a non-empty type
                // name is looked up and its Url used. With no type, the current data name is
                // looked up and its DataType used. If both are empty, the default data type's Url
                // is used.
                string typeUrl = String.Empty;
                if (this._dataType.IndexOf("/") != -1)
                {
                    typeUrl = this._dataType;
                }
                else
                {
                    using (RapidDataBrowser rdBrowser = new RapidDataBrowser())
                    {
                        if (this._dataType != String.Empty)
                        {
                            RapidDataInfo rdi = rdBrowser.GetRapidData(this._dataType);
                            typeUrl = rdi.Url;
                        }
                        else if (this._stRapidDataName != String.Empty)
                        {
                            RapidDataInfo rdi = rdBrowser.GetRapidData(this._stRapidDataName);
                            typeUrl = rdi.DataType;
                        }
                        else
                        {
                            RapidDataInfo rdi = rdBrowser.GetRapidData(TpsCtrlChangeInstruction.DefaultDatatype);
                            typeUrl = rdi.Url;
                        }
                    }
                }

                // The filter panel's regular expression and the module URL narrow the search; the
                // resulting array is what the browser shows.
                RobSymbolDynamic[] symbols = _dclrapid.SearchSymbolsAndGetProperties(sp, typeUrl, this._filterPnl.CreateRegExp(), this._module.Info.Url);
                if (symbols.Length > 0)
                {
                    List<RobSymbolDynamic> list = new List<RobSymbolDynamic>(symbols.Length);
                    foreach (RobSymbolDynamic s in symbols)
                    {
                        // Only data symbols are filtered here: aliases and functions always pass,
                        // while a data symbol is kept unless its scope is RAPID_OBJ_PAR (a routine
                        // parameter), so the ordinary data objects are offered.
                        if (s.Type != SymbolType.RAPID_SYM_RAPID_DATA || !IsInOut(s))
                        {
                            list.Add(s);
                        }
                    }
                    // A new array is made only when some parameter symbols were dropped; otherwise
                    // the original search result is passed on unchanged.
                    if (list.Count < symbols.Length)
                        symbols = list.ToArray();
                }

                // The browser receives both the raw data type and the resolved type URL.
                this._argBrowser.DataType = this._dataType;
                this._argBrowser.Init(symbols, false, typeUrl);


            }
            catch (GeneralException err)
            {
                ExceptionHelp.ReThrowException(this, "init", err);
            }
            catch (Exception err)
            {
                ExceptionHelp.GenerateException(this, "init", err);
            }
        }


        /// <summary>
        /// Child controls are disposed and their fields nulled. The Rapid instance is disposed only
        /// when this dialog created it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {

                        if (this._lbActFilter != null)
                            this._lbActFilter.Dispose();
                        _lbActFilter = null;
                        if (this._lbRegExp != null)
                            this._lbRegExp.Dispose();
                        _lbRegExp = null;
                        if (this._filterPnl != null)
                            this._filterPnl.Dispose();
                        this._filterPnl = null;
                        if (this._argViewer != null)
                            this._argViewer.Dispose();
                        this._argViewer = null;
                        if (this._ctrlRapidDataAdd != null)
                            this._ctrlRapidDataAdd.Dispose();
                        this._ctrlRapidDataAdd = null;
                        if (this._argBrowser != null)
                            this._argBrowser.Dispose();
                        this._argBrowser = null;
                        if (this._bRapidCreated && this._dclrapid != null)
                        {
                            this._dclrapid.Dispose();
                            this._dclrapid = null;
                        }
                    }
                    // Because this call sits inside the IsDisposed guard, a second Dispose does
                    // nothing.
                    base.Dispose(disposing);
                }
            }
            catch (GeneralException err)
            { ExceptionHelp.ReThrowException(this, "Dispose", err); }
            catch (Exception err)
            { ExceptionHelp.GenerateException(this, "Dispose", err); }
        }

        #region InitializeComponent (generated code)

        /// <summary>
        /// Places the viewer at the top, 50 pixels high, with the browser from y 51. OK starts
        /// disabled until a name is picked, and the filter panel starts hidden, placed 43 pixels
        /// above the dialog's bottom edge. The two info labels sit 135 pixels apart from the
        /// panel's right edge. LabelItem shows only the text after the last '/' of the data type,
        /// so "a/b/c" displays as "c".
        /// </summary>
        private void InitializeComponent()
        {


            this._argViewer = new TpsCtrlArgumentViewser(this._module);
            this._argViewer.Location = new System.Drawing.Point(2, 2);

            this._argViewer.Size = new System.Drawing.Size(636, 50);
            this.MainPanel.Controls.Add(this._argViewer);
            this._argBrowser = new TpsCtrlArgumentBrowser();
            this._argBrowser.Location = new System.Drawing.Point(2, 51);

            this._argBrowser.Size = new System.Drawing.Size(636, 172);
            this._argBrowser.ItemActivate += new EventHandler(_argBrowser_ItemActivate);
            this.MainPanel.Controls.Add(this._argBrowser);

            // Set Menu

            this.Menu = new MainMenu();

            this.CancelItemEnabled = true;
            this.CancelItem.Text = this._tpsRM.GetString("COMMON_TXT_CANCEL"); //"Cancel";
            this.ActionItemEnabled = true;
            this.ActionItem.Enabled = false;
            this.ActionItem.Text = this._tpsRM.GetString("COMMON_TXT_OK");// "OK";
            this._filterPnl = new TpsCtrlFilterPanel();
            this._filterPnl.Location = new System.Drawing.Point(this._filterPnl.Left,
                                                                this.Height - this._filterPnl.Height - 43);
            this._filterPnl.SendToBack();
            this._filterPnl.Hide();
            this._filterPnl.EnableViewTab = false;
            this._filterPnl.FilterButtonClick += new EventHandler(OnFilterPnl_FilterButtonClick);
            this.Controls.Add(this._filterPnl);

            this._miFilter = new MenuItem();
            this._miFilter.Image = _tpsRM.GetImage("Filter32.png");
            this._miFilter.ImageSelected = _tpsRM.GetImage("Filter32.png");
            this._miFilter.Toggle = true;
            this._miFilter.Click += new EventHandler(OnMiFilter_Click);
            this.Menu.MenuItems.Add(this._miFilter);

            this._lbRegExp = new Label();
            this._lbRegExp.Size = new System.Drawing.Size(130, 15);
            this._lbRegExp.Location = new System.Drawing.Point(this.InfoPanel.Width - 135, 74);
            this._lbRegExp.Font = TpsFont.Font10b;
            this._lbRegExp.ForeColor = Color.Blue;

            this._lbActFilter = new Label();
            this._lbActFilter.Size = new System.Drawing.Size(130, 15);
            this._lbActFilter.Location = new System.Drawing.Point(this._lbRegExp.Left - 135, 74);
            this._lbActFilter.Font = TpsFont.Font10b;
            this._lbActFilter.ForeColor = Color.Blue;
            this._lbActFilter.Text = _tpsRM.GetString("CINSTR_ACTIVEFILTER");
            this.LabelAction.Size = new System.Drawing.Size(280, 22);
            this.InfoPanel.Controls.Add(this._lbActFilter);
            this.InfoPanel.Controls.Add(this._lbRegExp);

            this.Text = this._tpsRM.GetString("CHANGEINSTR_TXT_EDITOBJNAMEREF");
            this.LabelDescription.Text = String.Empty;
            this.LabelItemType.Text = this._tpsRM.GetString("VIEWRCO_TXT_ROUTDECLDTYE");

            string dt;
            int pos;
            if ((pos = this._dataType.LastIndexOf("/")) != -1)
                dt = this._dataType.Substring(pos + 1);
            else
                dt = this._dataType;


            this.LabelItem.Text = dt;
            this.LabelAction.Text = this._tpsRM.GetString("CHANGEINSTR_TXT_DATAOBRWSACTION");

        }
        #endregion
    }
}
