using System;
using System.Drawing;
using System.Collections;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Base;
using DRAVEVIO.Robotics.Tps.Controls.TpsCtrlChangeInstrucution;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// TpsCtrlArgumentBase is a <c>GTPUMasterDialog_Input1</c> derived class that
    /// acts as a base class for dialogs displaying RAPID data. It contains all
    /// generic methods for displaying RAPID data and a custom tab control 
    /// containing an argument and function browser.
    /// </summary>
    ///  
    /// <remarks>
    /// TpsCtrlArgumentBase implements the action, progress and cancel
    /// buttons of the <c>GTPUMasterDialog_Input1</c> baseclass and the accociated
    /// command bar items.
    /// </remarks>
    public class TpsCtrlArgumentBase : GTPUMasterDialog_Input1
    {
        /// <summary>
        /// When true, the numpad opened by the command bar gets the Min and Max below as its
        /// limits. UpdateXMLMetaDataInfo resets it to false and sets it true only when the argument
        /// has a Min or Max entry.
        /// </summary>
        public bool DisplayLimits 
        {
            get
            {
                return this._displayLimits;
            }
            set
            {
                this._displayLimits = value;
            }
        }

        /// <summary>
        /// Upper limit handed to the numpad. It defaults to 100 and becomes Double.MaxValue when
        /// the metadata Max is missing or the literal "max".
        /// </summary>
        public double MaxXMLMetaDataRange 
        {
            get 
            {
                return this._maxXMLMetaDataRange;
            }
            set 
            {
                this._maxXMLMetaDataRange = value;
            }
        }

        /// <summary>
        /// Lower limit handed to the numpad. It defaults to 0 because the field is never
        /// initialized, and it is overwritten from the metadata Min.
        /// </summary>
        public double MinXMLMetaDataRange 
        {
            get 
            {
                return this._minXMLMetaDataRange;
            }
            set 
            {
                this._minXMLMetaDataRange = value;
            }
        }
        /// <summary>
        /// ArgumentViewer containing the action instruction arguments
        /// </summary>
        protected TpsCtrlArgumentViewser _argumentViewer;
        /// <summary>
        /// ArgumentBrowser containing the actions data arguments
        /// </summary>
        protected TpsCtrlArgumentBrowser _argumentBrowser;
        /// <summary>
        /// ListView containing the actions functions
        /// </summary>
        private ListView _funcListView;
        /// <summary>
        /// Browsers are saved in a tab control
        /// </summary>
        private TabControl _tabCtrl;
        /// <summary>
        /// Argument data browser
        /// </summary>
        private ArgBrowserTabPage _tpArgBrowser;
        /// <summary>
        /// Action test function browser
        /// </summary>
        private FuncBrowserTabPage _tpFuncBrowser;
        /// <summary>
        /// Dcl.Rapid
        /// </summary>
        protected Rapid _dclRapid;
        /// <summary>
        /// DCL representation of current module
        /// </summary>
        protected Module _module;
        /// <summary>
        /// Manager handling the selected action template
        /// </summary>
        protected ScopeManager _scopeManager;

        private double _minXMLMetaDataRange;

        private double _maxXMLMetaDataRange = 100d;

        public bool _displayLimits; 

        public string _filterXMLMetaData = string.Empty;
        
        /// <summary>
        /// Maps argument names to XmlMetaData entries that carry Min, Max and Filter strings. It is
        /// null until a derived class fills it, and Dispose clears it.
        /// </summary>
        public Hashtable _custRangeFilterAttr = null;

        /// <summary>
        /// The resource manager for translations
        /// </summary>
        protected TpsResourceManager _tpsRM;

        /// <summary>
        /// Current module url
        /// </summary>
        protected string _url;

        protected bool _showData = true;
        /// <summary>
        /// textbox not handle TextChanged events
        /// </summary>
        protected FixedTextBox _nPTextBox;
        
        /// <summary>
        /// Text of the selected argument, taken when the numpad opens. It is written back to the
        /// numpad target box if the numpad closes with Cancel.
        /// </summary>
        protected string _restoreNumPadValue;
        /// <summary>
        /// The numpad
        /// </summary>
        protected TpsCtrlNumPadWrapper _numPad;
        /// <summary>
        /// Command bar item Numpad...
        /// </summary>
        protected MenuItem _mi123;
        /// <summary>
        /// Symbol reference to value (e.g. "reg1" if reg1 contains reference to num type)
        /// </summary>
        protected SymbolInfo _viewValueInfo;
        /// <summary>
        /// Show functions or number as default is true
        /// if number selected as default is false.
        /// </summary>
        protected bool _showFunctions;
        /// <summary>
        /// This list contains the enabled status of the commmand bar items
        /// It is used when add panel is created to disable comd bar items
        /// </summary>
        private ArrayList _alMenuItemStatus;
        
        /// <summary>
        /// TpsCtrlArgumentBase constructor
        /// </summary>
        /// <param name="textPos">
        /// The text position of the action instruction that invoked the dialog
        /// </param>
        /// <param name="scopeManager">
        /// The ScopeManager component that handles the selected action template
        /// </param>
        /// <param name="module">
        /// Dcl representation of the current module
        /// </param>
        public TpsCtrlArgumentBase(TextPos textPos, ScopeManager scopeManager, Module module)
        {
            try
            {
                // initiate members
                _dclRapid = new Rapid();
                // The module must be non-null, because its Url is read on the next line. A null
                // module ends up in the generic exception handler after the form is disposed.
                _module = module;
                _url = _module.Info.Url;
                _tpsRM = new TpsResourceManager();

                // A caller may pass no ScopeManager. In that case one is built from the text
                // position and the module url.
                if (scopeManager == null)
                    _scopeManager = new ScopeManager(textPos, _url);
                else
                    _scopeManager = scopeManager;
                    
                // Adjust this form visual design
                InfoPanel.Height -= 45;
                // These layout shifts must run before InitializeComponent. It places MainPanel at
                // InfoPanel.Bottom, so the 45 pixel shrink has to happen first.
                LabelAction.Top = 32;
                LabelItemType.Top -= 25;
                LabelItem.Top -= 25;
                // Extend panel to contain "argument viewer" above the tabcontrol
                InitializeComponent();
                MainMenu menu = new MainMenu();
                _mi123 = new MenuItem();
                _mi123.Text = _tpsRM.GetString("VIEWRAPID_TXT_SHOWNUMPAD");
                _mi123.Click +=new EventHandler(this.CmdItem123_CmdBarItemPressed);
                menu.MenuItems.Add(_mi123);
                this.ActionItemEnabled = true;
                this.CancelItemEnabled = true;
                this.Menu = menu;
                this.Name = "ChgInstArgBase";
            }
            catch(GeneralException ex)
            {
                // The form is disposed before the exception is rethrown or wrapped, so a
                // half-built dialog does not keep its controls alive.
                this.Dispose();
                ExceptionHelp.ReThrowException(this, "TpsCtrlArgumentBase", ex);
            }
            catch(System.Exception ex)
            {
                this.Dispose();
                ExceptionHelp.GenerateException(this, "TpsCtrlArgumentBase", ex);
            }
        }

        #region Dispose
        /// <summary>
        /// dispose unmanaged resources.
        /// </summary>
        /// <param name="disposing">disposing</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (_numPad != null)
                            _numPad.Dispose();
                        if (_argumentViewer != null)
                            _argumentViewer.Dispose();
                        if (_nPTextBox != null)
                            _nPTextBox.Dispose();
                        // The argument browser is owned by its tab page, so disposing the page
                        // covers it. Only the reference is dropped.
                        if (_tpArgBrowser != null)
                        {
                            _tpArgBrowser.Dispose(); 
                            _tpArgBrowser = null;
                            _argumentBrowser = null;
                        }
                        if (_tpFuncBrowser != null)
                        {
                            _tpFuncBrowser.Dispose();
                            _tpFuncBrowser = null;
                        }
                        if (_tabCtrl != null)
                        {
                            _tabCtrl.Dispose();
                            _tabCtrl = null;
                        }
                        if (_dclRapid != null)
                            _dclRapid.Dispose();
                        if (_custRangeFilterAttr != null) 
                        {
                            _custRangeFilterAttr.Clear();
                            _custRangeFilterAttr = null;
                        }
                    }
                    // base.Dispose is reached only once, guarded by IsDisposed. A repeated call
                    // does nothing.
                    base.Dispose(disposing);
                }
            }
            catch(System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }
        #endregion

        /// <summary>
        /// Initiate the function tab.
        /// </summary>
        /// <param name="functions">
        /// All functions containing in the current module
        /// </param>
        protected void InitFunctionTab(RobSymbolDynamic[] functions)
        {
            try
            {
                if (functions != null)
                {
                    // Remove all items
                    _funcListView.Items.Clear();

                    // Items are cleared before layout is suspended. If no function matches, the
                    // list stays empty.
                    _funcListView.SuspendLayout();
                    ListViewItem item = null;
                    foreach (RobSymbolDynamic sym in functions)
                    {
                        // Only routine functions are listed, and other symbol kinds are skipped. A
                        // null array leaves the current list untouched.
                        if (sym.Type == SymbolType.RoutineFunction)
                        {
                            item = new ListViewItem(sym.Name);
                            item.Tag = sym;
                            _funcListView.Items.Add(item);
                        }
                    }
                    // Sort the functions
                    _funcListView.Sorting = SortOrder.Ascending;
                    _funcListView.Sort();

                    _funcListView.ResumeLayout();
                    _funcListView.Invalidate();
                }
            }
            catch(GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "InitFunctionTab", ex);
            }
            catch(System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "InitFunctionTab", ex);
            }
        }

        /// <summary>Get the function name in text value
        /// </summary>
        /// <param name="funcName">
        /// The text value to present in the Function selector dialog</param>
        /// <returns>true if found in the list</returns>
        protected bool ShowFunctionAsSelected(string funcName)
        {
            bool retValue = false;
            try
            {
                // Set the function in view
                int pos = funcName.IndexOf("(");
                string fName = string.Empty;
                if (pos >= 0)
                    fName = funcName.Substring(0, pos);
                if (fName != string.Empty)
                {
                    
                    for (int i = 0; i < _funcListView.Items.Count; i++)
                    {
                        if (_funcListView.Items[i].Text != string.Empty)
                        {
                            if (fName == _funcListView.Items[i].Text)
                            {
                                _funcListView.SelectedIndex = i;
                                _funcListView.EnsureVisible(i);
                                retValue = true;
                                // Page 1 is the function tab, as added second in
                                // InitializeComponent.
                                SetBrowserTabPage(1);
                                break;
                            }
                        }
                    }
                }
                // Make function browser the one viewed as default
                if (!retValue)
                    ResetFunctionTabSelection();
            }
            catch(GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "ShowFunctionAsSelected", ex);
            }
            catch(System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowFunctionAsSelected", ex);
            }
            return retValue;
        }
        
        /// <summary>Reset function browser item selection
        /// </summary>
        protected void ResetFunctionTabSelection()
        {
            try
            {
                if (_funcListView.SelectedIndex > -1)
                {
                    _funcListView.SelectedIndex = -1;
                }
            }
            catch(GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "ResetFunctionTabSelection", ex);
            }
            catch(System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ResetFunctionTabSelection", ex);
            }
        }
        
        /// <summary>Set the visible page of the browser tabcontrol.
        /// </summary>
        /// <param name="page">
        /// The visible page index
        /// </param>
        protected void SetBrowserTabPage(int page)
        {
            try
            {
                // Valid pages are 0 (data) and 1 (functions). Any other index throws, and the
                // throw is passed through the generic exception handler.
                if (page >= 0 && page < _tabCtrl.TabPages.Count)
                    _tabCtrl.SelectedIndex = page;
                else
                    throw new ArgumentOutOfRangeException("page");
            }
            catch(GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SetBrowserTabPage", ex);
            }
            catch(System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "SetBrowserTabPage", ex);
            }
        }

        /// <summary>
        /// Set the ArgumentBrowser Enable property.
        /// </summary>
        /// <param name="enable">
        /// True for enabled control otherwise false.
        /// </param>
        private void EnableArgumentBrowser(bool enable)
        {
            try
            {
                _argumentBrowser.Enabled = enable;
                _tpFuncBrowser.Enabled = enable;
                _tabCtrl.Enabled = enable;

            }
            catch(GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "EnableArgumentBrowser", ex);
            }
            catch(System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "EnableArgumentBrowser", ex);
            }
        }
        #region InitializeComponent
        /// <summary>
        /// Extend this instances visual design with a custom representation
        /// of the action.
        /// </summary>
        private void InitializeComponent()
        {
            // Resize the panel to contain the action instruction text box
            MainPanel.Height += 40;
            MainPanel.Top = InfoPanel.Bottom;
            // Argument viewer: contains the action instruction arguments
            _argumentViewer = new TpsCtrlArgumentViewser(_module);
            _argumentViewer.Location = new Point(2, 2);
            _argumentViewer.Size = new Size(636, 50);
            _argumentViewer.ArgumentClicked += new EventHandler(ArgumentViewer_argumentClicked);
            
            // Browser tabcontrol: contains 2 tabpages, argument and function
            _tabCtrl = new TabControl();
            _tabCtrl.Location = new Point(2, 51);
            _tabCtrl.Size = new Size(636, 217);

            // Create tabpages and append them to tabcontrol
            // TpsCtrlArgumentBrowser has a button pad associated
            _tpArgBrowser = new ArgBrowserTabPage();
            _tpArgBrowser.Location = new Point(0, 20);
            _tpArgBrowser.Size = _tabCtrl.Size;
            _tpArgBrowser.Text = _tpsRM.GetString("CINSTR_EXP_DATATAB");

            _argumentBrowser = _tpArgBrowser.ArgumentBrowser;
            _argumentBrowser.BorderSize = 0;
            _argumentBrowser.Size = new Size(_tpArgBrowser.Width, _tpArgBrowser.Height - 42);
            _argumentBrowser.ItemActivate += new EventHandler(ArgumentBrowser_ItemActivate);

            _tpFuncBrowser = new FuncBrowserTabPage();
            _tpFuncBrowser.Location = new Point(0, 20);
            _tpFuncBrowser.Size = _tabCtrl.Size;
            _tpFuncBrowser.Text = _tpsRM.GetString("CINSTR_EXP_FUNCTAB");
            _funcListView = _tpFuncBrowser.ListView;
            _funcListView.BorderSize = 0;
            _funcListView.Size = new Size(_tpFuncBrowser.Width, _tpFuncBrowser.Height - 42);
            _funcListView.ItemActivate += new EventHandler(ArgumentBrowser_ItemActivate);
            
            _tabCtrl.TabPages.Add(_tpArgBrowser);
            _tabCtrl.TabPages.Add(_tpFuncBrowser);
            MainPanel.Controls.Add(_argumentViewer);
            MainPanel.Controls.Add(_tabCtrl);
        }
        #endregion InitializeComponent

        /// <summary>
        /// Rollback the enable state of menu items.
        /// </summary>
        private void EnableCommandbar()
        {
            // This relies on the saved list having one entry per menu item in the same order.
            // DisableCommandBar builds it that way, and no items are added in between.
            if(_alMenuItemStatus != null)
            {
                for(int i=0;i<base.Menu.MenuItems.Count;i++)
                {
                    base.Menu.MenuItems[i].Enabled = (bool)_alMenuItemStatus[i];
                }
            }
        }

        /// <summary>
        /// Save the enable state of menu items and disable all items.
        /// </summary>
        private void DisableCommandBar()
        {
            // The state is snapshotted before disabling. Restoring later brings back each item's
            // previous Enabled value, not just true.
            _alMenuItemStatus = new ArrayList();
            for(int i=0;i<base.Menu.MenuItems.Count;i++)
            {
                _alMenuItemStatus.Add(base.Menu.MenuItems[i].Enabled);
                base.Menu.MenuItems[i].Enabled = false;
            }
        }

        /// <summary>
        /// Set initial visible state of the command bar items
        /// and create or remove the xNumPad component accordingly.
        /// </summary>
        private void _updateCmdBar()
        {
            try
            {
                bool update = true;
                // The command bar is disabled exactly while the numpad is shown. Otherwise the
                // saved states are restored.
                if (_numPad != null && _numPad.Visible)
                    update = false;
                if (update)
                {
                    EnableCommandbar();
                }
                else
                {
                    DisableCommandBar();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_updateCmdBar", ex);
            }
        }

        public void UpdateXMLMetaDataInfo(string argName)
        {
            try 
            {
                // Limits and filter are reset first, so an argument without metadata does not
                // inherit the previous argument's range.
                this._displayLimits = false;
                _filterXMLMetaData = string.Empty; 

                if ((_custRangeFilterAttr != null) && (_custRangeFilterAttr.Count != 0) && (_custRangeFilterAttr.Contains(argName)))
                {
                    XmlMetaData xmlMetaData = (XmlMetaData) _custRangeFilterAttr[argName];
                    // A range applies when either Min or Max is set. A missing Max means no upper
                    // limit and a missing Min means 0, as the rules file reader fills them in. A
                    // non-numeric one throws; that exception is handled below, and the limits may
                    // be left partly updated.
                    if ((!string.IsNullOrEmpty(xmlMetaData.Max))||(!string.IsNullOrEmpty(xmlMetaData.Min)))
                    {
                        if (string.IsNullOrEmpty(xmlMetaData.Max) || xmlMetaData.Max.Equals("max"))
                        {
                            _maxXMLMetaDataRange = Double.MaxValue;
                        }
                        else 
                        {
                            _maxXMLMetaDataRange = Convert.ToDouble(xmlMetaData.Max);                           
                        }
                        _minXMLMetaDataRange = string.IsNullOrEmpty(xmlMetaData.Min) ? 0d : Convert.ToDouble(xmlMetaData.Min);
                        this._displayLimits = true;
                    }
                    // The filter is applied independently of the range and can be set even when no
                    // limits are configured.
                    if (!string.IsNullOrEmpty(xmlMetaData.Filter)) 
                    {
                        _filterXMLMetaData= xmlMetaData.Filter;
                    }
                    
                }
            }
            catch (Exception ex) 
            {
                ExceptionHandler.HandleException(null, "UpdateXMLMetaDataInfo", ex);
            }
        
        }
        

        /// <summary>
        /// Displays NumPad numeric balance board in order to facilitate for
        /// the user to enter/change numeric attribute value.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">
        /// A System.EventArgs that contains the event data.
        /// </param>
        private void CmdItem123_CmdBarItemPressed(object sender,
                                                  EventArgs e)
        {
            try
            {
                // A second press while the numpad is open creates nothing new and only refreshes
                // the command bar.
                if (_numPad == null)
                {
                    _numPad = new TpsCtrlNumPadWrapper();
                
                    if (this._displayLimits) 
                    {
                        // The numpad limits are set only when limits apply. Otherwise the wrapper
                        // keeps its own defaults.
                        _numPad.DisplayLimits = this._displayLimits;
                        _numPad.Max = this._maxXMLMetaDataRange;
                        _numPad.Min = this._minXMLMetaDataRange;
                    }
                    _nPTextBox = new FixedTextBox();
                                
                    // This requires a selected argument in the viewer. For "10, " the trailing
                    // spaces and commas are trimmed, giving "10".
                    _restoreNumPadValue = _argumentViewer.Arguments[_argumentViewer.SelectedIndex].Text;
                    _restoreNumPadValue = _restoreNumPadValue.TrimEnd(" ,".ToCharArray());
                    // The handler is attached before the box becomes the numpad target. This way
                    // every value typed on the numpad reaches DummyTextBox_TextChanged.
                    _nPTextBox.TextChanged += new EventHandler(DummyTextBox_TextChanged);
                    _numPad.Target = _nPTextBox;
                    this.Controls.Add(_numPad);
                    _numPad.BringToFront();
                    _numPad.Visible = true;
                    // The viewer and browser shrink by the numpad width so they stay beside it.
                    // They are disabled so only the numpad takes input while it is open.
                    _argumentViewer.Width = 636 - _numPad.Width;
                    _argumentBrowser.Width = 636 - _numPad.Width;
                    _argumentViewer.Enabled = false;
                    EnableArgumentBrowser(false);
                    _numPad.Closed += new EventHandler(this._OnNumPad_Closed);
                }
                _updateCmdBar();
                _argumentViewer.Invalidate();
            }
            catch(System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "CmdItem123_CmdBarItemPressed", ex);
            }
        }

        /// <summary>Update the browser and dialog status when the NumPad closes.
        /// </summary>
        /// <param name="sender">Event sender.
        /// </param>
        /// <param name="e">Event arguments.
        /// </param>
        private void _OnNumPad_Closed(object sender, System.EventArgs e)
        {
            try
            {
                if (_numPad.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                {
                    // On Cancel the saved text is written back. FixedTextBox makes sure
                    // TextChanged fires for it, so the handler can restore the old argument value.
                    _nPTextBox.Text = _restoreNumPadValue;
                }
                MainPanel.Controls.Remove(_numPad);
                _numPad.Dispose();
                _nPTextBox.Dispose();
                // Clearing the reference lets the next command bar press build a fresh numpad. It
                // also makes _updateCmdBar restore the saved menu states.
                _numPad = null;
                _argumentViewer.Width = 636;
                _argumentBrowser.Width = 636;
                _argumentViewer.Enabled = true;
                EnableArgumentBrowser(true);
                _updateCmdBar();
                // The action item is re-enabled explicitly after the menu states are restored.
                this.ActionItem.Enabled = true;
                _argumentViewer.Invalidate();
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "_OnNumPad_Closed", ex);
            }
        }

        #region Events

        /// <summary>Update browsers and rapidviewer after new selection in the
        /// argument viewer.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void ArgumentViewer_argumentClicked(object sender,
                                                        EventArgs e)
        {
            // Empty implementation.
        }

        /// <summary>
        /// Selection was made in the ArgumentBrowser
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Event arguments</param>
        protected virtual void ArgumentBrowser_ItemActivate(object sender, EventArgs e)
        {
            // Empty implementation.
        }

        /// <summary>
        /// Direct typed text from numpad to numeric editor box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void DummyTextBox_TextChanged(object sender, EventArgs e)
        {
            // Empty implementation.
        }
        #endregion Events
        #region FixedTextBox
        /// <summary>
        /// FixedTextBox handles TextChanged events also raised at later
        /// change of Text.
        /// </summary>
        protected class FixedTextBox : System.Windows.Forms.TextBox
        {
            /// <summary>
            /// Set by OnTextChanged during a Text assignment. It tells the setter whether the base
            /// class already raised the event.
            /// </summary>
            private bool TextChangedFired;

            public override string Text
            {
                get
                {
                    return base.Text;
                }
                set
                {
                    string textBefore = base.Text;
                    TextChangedFired = false;
                    base.Text = value;
                    // If the text has changed, but base.Text didn't fire OnTextChanged,
            // fire it ourselves. This way, we can ensure the event is fired only once.
                    if ((base.Text != textBefore) && (!TextChangedFired))
                    {
                        OnTextChanged(System.EventArgs.Empty);
                    }
                }
            }

            protected override void OnTextChanged(System.EventArgs e)
            {
                TextChangedFired = true;
                base.OnTextChanged(e);
            }
        }

        #endregion FixedTextBox
    }
}
