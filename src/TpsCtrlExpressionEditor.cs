/*
 * Implements a modal expression-editor dialog for building a RAPID expression or an assignment
 * inside an instruction. The user walks the expression with the caret buttons, and each selection
 * change works out the expected data type and array dimension of the selected part. That type
 * drives a symbol search on the controller, which fills a data list and a function list, or an
 * operator list or a record-component list. Activating a list item, the alpha pad or the
 * optional-arguments dialog replaces the selected part. Filter text and scope are stored per data
 * type in system settings, and a warning appears when a search would return more than 500 items.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Controls.TpsCtrlChangeInstrucution;


namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Child dialogs (data type, alpha pad, optional arguments, new data) are opened modelessly
	/// through ShowMe. Their results come back in Closed or Closing handlers, and those handlers
	/// dispose the child.
	/// </summary>
	internal class TpsCtrlExpressionEditor : DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMasterDialog
	{
		/// <summary>
		/// Prefix of every settings section name; the active data type URL is appended to it, so
		/// each data type keeps its own stored filter string and scope.
		/// </summary>
		private const string _SETTINGID = "ExpressionEditor ";
		private const string _FILTERSTRING = "FilterString";
		private const string _FILTERSCOPE = "FilterScope";

		/// <summary>
		/// Item count above which a search counts as too large: InitFilter seeds a filter, and the
		/// filter button and first selection change ask the user before filling the lists.
		/// </summary>
		private const int _FILTERBREAKPOINT = 500;

		private System.Windows.Forms.Label _lbResultDescr;
		private System.Windows.Forms.Label _lbActDescr;
		private System.Windows.Forms.Label _lbActive;
		private System.Windows.Forms.Label _lbResult;
		private System.Windows.Forms.Label _lbActFilter;
		private System.Windows.Forms.Label _lbFilterExpr;

		private DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel _lbHint;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu _mainMenu;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miFilter;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miEdit;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miEditSel;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miEditAll;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miChangeDT;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miOptArgs;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miArrIndexer;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miAddRecComponent;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miRemRecComponent;

		private System.Windows.Forms.Panel _pnlButtons;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.TabControl _tabCtrl;
		private ListViewTabPage _tpDataBrowser;
		private ListViewTabPage _tpFuncBrowser;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _lvData;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _lvFunc;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btMoveLeft;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btMoveRight;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btAdd;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btDelete;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btAddPar;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btDeletePar;

		//Resources
		private TpsResourceManager _tpsRM;
		/// <summary>
		/// Localized label of the first list entry; activating an item with this text opens the
		/// new-data dialog instead of inserting a name.
		/// </summary>
		private string _newStr;
		/// <summary>
		/// Format string built in the constructor: the localized hint caption, a colon, then a {0}
		/// slot that gets the text box hint.
		/// </summary>
		private string _hintFmtStr;

		// Private members
		private System.Drawing.SolidBrush _brush;
		private DRAVEVIO.Robotics.Dcl.Rapid.Rapid _rServer;
		private DRAVEVIO.Robotics.Dcl.Rapid.RapidDataBrowser _rdBrowser;
		/// <summary>
		/// Row and column of the edited instruction; a scoped search starts from StartRow and
		/// StartColumn so that only symbols visible at that place are listed.
		/// </summary>
		private TextPos _contextPos;
		private string _contextURL;
		private SearchPropertiesLimited _searchProp;
		/// <summary>
		/// Last hint text given to the hint label; the selection handler compares against it so the
		/// label and panel are only redrawn when the hint changes.
		/// </summary>
		private string _strHint;
		/// <summary>
		/// URL of the active data type used as the search key and settings key; it is updated
		/// together with _lbActive through GetDataTypeUrl or the change-data-type dialog.
		/// </summary>
		private string _activeDT_URL;
		/// <summary>
		/// Dimension the whole expression is expected to have; top-level selections copy it into
		/// _filterByDim so only data of that dimension is listed.
		/// </summary>
		private int _dataTypeDimension;
		/// <summary>
		/// Dimension a listed symbol must have, 0 meaning any; reset to 0 on each selection change
		/// and set from a function parameter or from _dataTypeDimension.
		/// </summary>
		private int _filterByDim;
		/// <summary>
		/// True while array items are shown without their indexers; toggled by the array-indexer
		/// menu item and read back from the selected array expression in FilterData.
		/// </summary>
		private bool _showArrIndex;
		private PreferableDataType[] _prefDataTypes;
		/// <summary>
		/// Set only in assignment mode, where it is the same object as _txtExp; a null value means
		/// the editor edits a plain expression.
		/// </summary>
		private ExpressionTextBox.AssignmentTextBox _txtAssignRef;
		/// <summary>
		/// Text passed to the six-argument constructor; InitFilter uses its first letter as the
		/// initial filter when a large list has no stored settings.
		/// </summary>
		private string _filterInit = String.Empty;

		private TpsCtrlFilterPanel _filterPnl;
		private ExpressionTextBox _txtExp;
		/// <summary>
		/// Scope flags derived from the filter panel: INST gives true/false, USER false/true,
		/// anything else true/true; both true means a scoped search that includes built-in and
		/// installed symbols.
		/// </summary>
		private bool _instFilterChecked = false;
		private bool _userFilterChecked = false;
		/// <summary>
		/// True until the first selection change, which runs the first filter setup and the
		/// large-list warning.
		/// </summary>
		private bool _initiating = true;
		/// <summary>
		/// Cleared whenever the active data type changes so that the next FilterData on an
		/// expression reloads the stored filter for that type through InitFilter.
		/// </summary>
		private bool _filterInitiated = false;

		private TpsFPSystemSettings _fpSystemSetting;
		
		/// <summary>
		/// Plain expression editor: no assignment text box and assignment index -1.
		/// </summary>
		public TpsCtrlExpressionEditor(DRAVEVIO.Robotics.Dcl.Rapid.Rapid rServer, string contextUrl, TextPos contextPos)
			: this(rServer, contextUrl, contextPos, false, -1)
		{
		}


        /// <summary>
        /// Same as the five-argument constructor, then remembers the filter text that InitFilter
        /// may use to pre-filter a long list.
        /// </summary>
        public TpsCtrlExpressionEditor(DRAVEVIO.Robotics.Dcl.Rapid.Rapid rServer, string contextUrl, TextPos contextPos, bool assign, int assignmentIndex, string filter)
            : this(rServer, contextUrl, contextPos, assign, assignmentIndex)
        {
            _filterInit = filter;
        }

		/// <summary>
		/// Runs the private constructor first, which builds the controls, then stores the
		/// controller context. If anything fails, the dialog is disposed before the exception
		/// helper is called.
		/// </summary>
		public TpsCtrlExpressionEditor(DRAVEVIO.Robotics.Dcl.Rapid.Rapid rServer, string contextUrl, TextPos contextPos, bool assign, int assignmentIndex)
            : this(assign, assignmentIndex)
		{
			try
			{
				this._rServer = rServer;
				this._contextURL = contextUrl;
				this._contextPos = contextPos;

				this._brush = new System.Drawing.SolidBrush(Color.Black);
				this._prefDataTypes = null;

				// The text box needs the context URL and position to resolve symbols, so it is set
				// here once the context is known.
				this._txtExp.SetContext(contextUrl, contextPos);

				this._strHint = string.Empty;
			
				this._dataTypeDimension = 0;
				this._filterByDim = 0;
			}

			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				base.Dispose();
				ExceptionHelp.ReThrowException(this, "TpsCtrlExpressionEditor", ge);
			}
			catch (System.Exception e)
			{
				base.Dispose();
				ExceptionHelp.GenerateException(this, "TpsCtrlExpressionEditor", e);
			}
		}

	

		
        /// <summary>
        /// Builds the controls and the default search settings. The text box is created before
        /// InitializeComponent because that method positions it and hooks its SelectionChange. The
        /// resource manager is created first because every label text is read from it.
        /// </summary>
        private TpsCtrlExpressionEditor(bool assign, int assignmentIndex)
		{
			try
			{
                this._tpsRM = new TpsResourceManager();
				this._rdBrowser = new RapidDataBrowser();

				// In assignment mode the assignment box is kept in two fields: _txtAssignRef for
				// assignment-only members and _txtExp for everything else.
				if (assign)
				{
					this._txtAssignRef = new ExpressionTextBox.AssignmentTextBox();
					this._txtAssignRef._assignmentIndex = assignmentIndex;
					this._txtExp = this._txtAssignRef;
				}
				else
				{
					this._txtExp = new ExpressionTextBox();
				}
				this._fpSystemSetting = new TpsFPSystemSettings(string.Empty);
 
				this.InitializeComponent();
				this.ABBinit();
				// Matches the expression font to the list font; this has to come after
				// InitializeComponent, which creates _lvData.
				this._txtExp.Font = this._lvData.Font;

				// Defaults for the symbol search: scoped from row and column 0 of the first stack
				// frame, every access kind and visibility, and name, type, URL and extra
				// properties in the output. SetSearchProperties later adjusts types, scope and
				// position before each search.
				this._searchProp.Method = SymbolSearchMethod.Scoped;
				this._searchProp.Line = 0;
				this._searchProp.Column = 0;
				this._searchProp.StackFrame = 0;

				this._searchProp.Recursive = false;			// Keep FALSE (it is the path upwards to *T_ROB1 etc)
				this._searchProp.OnlyUsed = false;
				this._searchProp.AliasEqualToBase = false;
				this._searchProp.EqualInReferenceContext = true;

				this._searchProp.ReadOnly = true;
				this._searchProp.ReadWrite = true;
				this._searchProp.LoopVariable = true;

				this._searchProp.Builtin = true;
				this._searchProp.Installed = true;
				this._searchProp.LocalVisibility = true;
				this._searchProp.GlobalVisibility = true;

				this._searchProp.Output = SymbolSearchOutput.Name | SymbolSearchOutput.Type | SymbolSearchOutput.Url | SymbolSearchOutput.Proprietary;

				this._newStr = this._tpsRM.GetString("CINSTR_NEW");
				// For example, a hint caption "Hint" gives "Hint:{0}", which Exp_SelectionChange
				// fills with the text box hint.
				this._hintFmtStr = string.Format("{0}:{1}", this._tpsRM.GetString("CINSTR_EXP_HINT"), "{0}");

				if (this._txtExp.SelectedItem != null && this._txtExp.SelectedItem  is Function)
				{
					_miOptArgs.Enabled = ((Function)(this._txtExp.SelectedItem)).HasOptionalParameters(this._contextURL);
				}

                // The DataType setter also resolves the type URL through _rdBrowser, so it must
                // run after _rdBrowser is created; the URL assigned just below then replaces the
                // one the setter looked up.
                this.DataType = Expression.STR_NUM;
                this._lbActive.Text = Expression.STR_NUM;
				this._activeDT_URL = "RAPID/" + Expression.STR_NUM;

				this.Name = "ChgInstExpEd";

			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlExpressionEditor", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlExpressionEditor", e);
			}
		}



		internal DRAVEVIO.Robotics.Tps.Windows.Forms.ListView DataTypeListView
		{
			get { return this._lvData; }
		}


		/// <summary>
		/// Creates and places all controls on MainPanel: labels in the top strip, the expression
		/// box at y 52, the data and function tab pages below it, and a column of six buttons on
		/// the right. The filter panel starts hidden behind the other controls. The initial scope
		/// is ALL, so both scope flags start true.
		/// </summary>
		private void InitializeComponent()
		{
			//
			// Setup labels
			//
			this._lbResultDescr = new System.Windows.Forms.Label();
			this._lbResultDescr.Location = new System.Drawing.Point(332, 8);
			this._lbResultDescr.Size = new System.Drawing.Size(100, 24);
			this._lbResultDescr.Font = TpsFont.Font12b;
			this._lbResultDescr.Text = _tpsRM.GetString("CINSTR_EXP_RESULT:");

			this._lbActDescr = new System.Windows.Forms.Label();
			this._lbActDescr.Location = new System.Drawing.Point(32, 8);
			this._lbActDescr.Size = new System.Drawing.Size(100, 24);
			this._lbActDescr.Font = TpsFont.Font12b;
			this._lbActDescr.Text = _tpsRM.GetString("CINSTR_EXP_ACTIVE:");

			this._lbActive = new System.Windows.Forms.Label();
			this._lbActive.Location = new System.Drawing.Point(150, 8);
			this._lbActive.Size = new System.Drawing.Size(150, 24);
			this._lbActive.Font = TpsFont.Font12b;

			this._lbActFilter = new System.Windows.Forms.Label();
			this._lbActFilter.Location = new System.Drawing.Point(32, 35);
			this._lbActFilter.Size = new System.Drawing.Size(100, 15);
			this._lbActFilter.ForeColor = System.Drawing.Color.Blue;
			this._lbActFilter.Font = TpsFont.Font10b;
			this._lbActFilter.Text = _tpsRM.GetString("FILTPNL_TXT_ACTFILTLBL");

			this._lbFilterExpr = new System.Windows.Forms.Label();
			this._lbFilterExpr.Location = new System.Drawing.Point(150, 35);
			this._lbFilterExpr.Size = new System.Drawing.Size(150, 15);
			this._lbFilterExpr.ForeColor = System.Drawing.Color.Blue;
			this._lbFilterExpr.Font = TpsFont.Font10b;

			this._lbResult = new System.Windows.Forms.Label();
			this._lbResult.Location = new System.Drawing.Point(450, 8);
			this._lbResult.Size = new System.Drawing.Size(100, 24);
			this._lbResult.Font = TpsFont.Font12b;

			this._lbHint = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
			this._lbHint.Location = new System.Drawing.Point(335, 35);
			this._lbHint.Size = new System.Drawing.Size(this.MainPanel.Width - 355, 15);
			this._lbHint.Font = TpsFont.Font10b;

 
			//
			// Setup main menu
			//
			this._mainMenu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
			this._miFilter = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this._mainMenu.MenuItems.Add(this._miFilter);
            this._miChangeDT = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            this._miOptArgs = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            this._miArrIndexer = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            this._miAddRecComponent = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            this._miRemRecComponent = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this._miEdit = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this._miEditSel = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this._miEditAll = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this._mainMenu.MenuItems.Add(this._miEdit);
			this._miArrIndexer.Text = _tpsRM.GetString("CINSTR_EXP_ARRIND");
			this._miArrIndexer.Enabled = false;
			this._miArrIndexer.Click += new System.EventHandler(this._miArrIndexer_Click);
			this._miAddRecComponent.Text = _tpsRM.GetString("CINSTR_EXP_ADDRECCOMP");
			this._miAddRecComponent.Enabled = false;
            this._miAddRecComponent.Click += new System.EventHandler(this._miRecComponent_Click);
			this._miRemRecComponent.Text = _tpsRM.GetString("CINSTR_EXP_REMRECCOMP");
			this._miRemRecComponent.Enabled = false;
			this._miRemRecComponent.Click += new System.EventHandler(this._miRecComponent_Click);
            //
			// Setup main menu items
			//
			this._miFilter.Toggle = true;
			this._miFilter.Image = this._tpsRM.GetImage("Filter32.png");
			this._miFilter.ImageSelected = this._tpsRM.GetImage("Filter32.png");
			this._miFilter.Click += new System.EventHandler(this._miFilter_Click);
			//
			this._miChangeDT.Text =  _tpsRM.GetString("CINSTR_EXP_VIEW_CHANGEDOTTED");
			this._miChangeDT.Click += new System.EventHandler(this._miChangeDT_Click);
			this._mainMenu.MenuItems.Add(this._miChangeDT);
			//
			this._miOptArgs.Text = "Optional Arguments";
			this._miOptArgs.Click += new System.EventHandler(this._miOptArgs_Click);
			this._miOptArgs.Enabled = false;
			//
			this._miEdit.Text = _tpsRM.GetString("CINSTR_EXP_EDIT");
			this._miEdit.MenuItems.Add(this._miOptArgs);
			this._miEdit.MenuItems.Add(this._miAddRecComponent);		
			this._miEdit.MenuItems.Add(this._miRemRecComponent);		
			this._miEdit.MenuItems.Add(this._miArrIndexer);
			this._miEdit.MenuItems.Add(this._miEditAll);
			this._miEdit.MenuItems.Add(this._miEditSel);
			//
			this._miEditAll.Text = _tpsRM.GetString("CINSTR_EXP_ABC_ALL");
			this._miEditAll.Click += new System.EventHandler(this._miABC_Click);
			//
			this._miEditSel.Text = _tpsRM.GetString("CINSTR_EXP_ABC_SEL");
			this._miEditSel.Click += new System.EventHandler(this._miABC_Click);
			//
			// Setup tab control
			//
			this._tabCtrl = new Windows.Forms.TabControl();
			this._tabCtrl.Location = new System.Drawing.Point(0, 101);
			this._tabCtrl.Size = new System.Drawing.Size(596, 222);

			// Setup tabpage - data
			//
			this._tpDataBrowser = new ListViewTabPage();
			this._lvData = this._tpDataBrowser.ListView;
			this._tpDataBrowser.Text = this._tpsRM.GetString("CINSTR_EXP_DATATAB");
			//
			// Setup tabpage - functions
			//
			this._tpFuncBrowser = new ListViewTabPage();
			this._lvFunc = this._tpFuncBrowser.ListView;
			this._tpFuncBrowser.Text = this._tpsRM.GetString("CINSTR_EXP_FUNCTAB");
			//
			// Add tab pages
			this._tabCtrl.TabPages.Add(this._tpDataBrowser);
			this._tabCtrl.TabPages.Add(this._tpFuncBrowser);
			//
			// Add event handlers for list views
			this._lvData.ItemActivate += new System.EventHandler(this._lvData_ItemActivate);
			this._lvFunc.ItemActivate += new System.EventHandler(this._lvData_ItemActivate);
			//
			// Setup control buttons
			this._pnlButtons = new System.Windows.Forms.Panel();
			this._pnlButtons.Location = new System.Drawing.Point(595, 52);
			this._pnlButtons.Size = new System.Drawing.Size(45, 270);
			this._pnlButtons.BackColor = System.Drawing.Color.IndianRed;

			this._btMoveLeft = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			this._btMoveLeft.Location = new System.Drawing.Point(0, 0);
			this._btMoveLeft.Size = new System.Drawing.Size(45, 45);
			this._btMoveLeft.BackgroundImage = this._tpsRM.GetImage("LeftArrow.png");
			this._btMoveLeft.Click += new EventHandler(this.MoveLeft_Click);

			this._btMoveRight = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			this._btMoveRight.Location = new System.Drawing.Point(0, 45);
			this._btMoveRight.Size = new System.Drawing.Size(45, 45);
			this._btMoveRight.BackgroundImage = this._tpsRM.GetImage("RightArrow.png");
			this._btMoveRight.Click += new EventHandler(this.MoveRight_Click);

			this._btAdd = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			this._btAdd.Location = new System.Drawing.Point(0, 90);
			this._btAdd.Size = new System.Drawing.Size(45, 45);
			this._btAdd.BackgroundImage = this._tpsRM.GetImage("tpu-blueplus32.png");
			this._btAdd.Click += new EventHandler(this.Add_Click);

			this._btDelete = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			this._btDelete.Location = new System.Drawing.Point(0, 135);
			this._btDelete.Size = new System.Drawing.Size(45, 45);
			this._btDelete.BackgroundImage = this._tpsRM.GetImage("tpu-blueminus32.png");
			this._btDelete.Click += new System.EventHandler(this.Delete_Click);

			this._btAddPar = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			this._btAddPar.Location = new System.Drawing.Point(0, 180);
			this._btAddPar.Size = new System.Drawing.Size(45, 45);
			this._btAddPar.Text = "( )";
			this._btAddPar.Click += new System.EventHandler(this.AddPar_Click);

			this._btDeletePar = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
			this._btDeletePar.Location = new System.Drawing.Point(0, 225);
			this._btDeletePar.Size = new System.Drawing.Size(45, 45);
			this._btDeletePar.Text = "( )";
			this._btDeletePar.BackgroundImage = this._tpsRM.GetImage("BreakPointActive.png");
			this._btDeletePar.Click += new System.EventHandler(this.RemovePar_Click);

			this._pnlButtons.Controls.Add(this._btMoveLeft);
			this._pnlButtons.Controls.Add(this._btMoveRight);
			this._pnlButtons.Controls.Add(this._btAdd);
			this._pnlButtons.Controls.Add(this._btDelete);
			this._pnlButtons.Controls.Add(this._btAddPar);
			this._pnlButtons.Controls.Add(this._btDeletePar);

			//
			// Setup expression text box
			// ExpressionTextBox
			this._txtExp.Location = new System.Drawing.Point(0, 52);
			this._txtExp.Size = new System.Drawing.Size(596, 50);
			// Add event handlers
			this._txtExp.SelectionChange += new System.EventHandler(this.Exp_SelectionChange);
			
			this._filterPnl = new TpsCtrlFilterPanel();
			this._filterPnl.SendToBack();
			this._filterPnl.Hide();
			this._filterPnl.FilterButtonClick+=new EventHandler(this.FilterPnl_FilterButtonClick);

			// Add onpaint event handler
			this.MainPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.MainPanel_Paint);
			//
			// Add Controls to main window
			//
			this.MainPanel.Controls.Add(this._tabCtrl);
			this.MainPanel.Controls.Add(this._pnlButtons);
			this.MainPanel.Controls.Add(this._lbResultDescr);
			this.MainPanel.Controls.Add(this._lbActDescr);
			this.MainPanel.Controls.Add(this._lbActive);
			this.MainPanel.Controls.Add(this._lbActFilter);
			this.MainPanel.Controls.Add(this._lbFilterExpr);
			this.MainPanel.Controls.Add(this._lbResult);
			this.MainPanel.Controls.Add(this._txtExp);
			this.MainPanel.Controls.Add(this._filterPnl);
		
			//
			// Set properties
			//
			this.Menu = this._mainMenu;
			this.ActionItemEnabled = true;
			this.CancelItemEnabled = true;
			this.ActionItem.Enabled = false;
			this.Icon = this._tpsRM.GetImage("tpu-rapidEditor16.png");
			this.Text = this._tpsRM.GetString("CINSTR_EXP_CAPTION");
			//
			this._lbFilterExpr.Text = this._filterPnl.FilterString;
			this._instFilterChecked = true;
			this._userFilterChecked = true;
			this._filterPnl.ActiveScopeFilter = ScopeFilter.ALL;
 			//Add hint label last - above everything else.
			this.MainPanel.Controls.Add(this._lbHint);
		}
		
		/// <summary>
		/// Gives the list and the buttons fixed control names; it must run after
		/// InitializeComponent, which creates them.
		/// </summary>
		private void ABBinit()
		{
			this._lvData.Name = "ChgInstExpEdLV";
			this._btAdd.Name = "ChgInstExpEdAddBtn";
			this._btAddPar.Name = "ChgInstExpEdAddParBtn";
			this._btDelete.Name = "ChgInstExpEdDelBtn";
			this._btDeletePar.Name = "ChgInstExpEdDelPar";
			this._btMoveLeft.Name = "ChgInstExpEdMovL";
			this._btMoveRight.Name = "ChgInstExpEdMovR";
		}


		/// <summary>
		/// Text of the whole expression. Setting it enables the edit-selected menu item only for an
		/// empty value, and the box may normalize the text it stores.
		/// </summary>
		public string ExpressionText
		{
			get
			{
				string expTxt = String.Empty;
				try
				{
					expTxt =  this._txtExp.Text;
				}
				catch (DRAVEVIO.Robotics.GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this, "get_ExpressionText", ge);
				}
				catch (System.Exception e)
				{
					ExceptionHelp.GenerateException(this, "get_ExpressionText", e);
				}
				return expTxt;
			}
			set
			{
				try
				{
					this._miEditSel.Enabled = value == String.Empty;	// Enable if empty expression
					this._txtExp.Text = value;		// Note that this._txtExp.Text can differ from value
				}
				catch (DRAVEVIO.Robotics.GeneralException ge)
				{
					ExceptionHelp.ReThrowException(this, "set_ExpressionText", ge);
				}
				catch (System.Exception e)
				{
					ExceptionHelp.GenerateException(this, "set_ExpressionText", e);
				}
			}
		}

		/// <summary>
		/// The expected result type. Setting it updates the result and active labels, makes the
		/// text box expect that type, looks up the type URL and forces the filter to be reloaded
		/// for the new type.
		/// </summary>
		public string DataType
		{
			get
				{
					return this._lbResult.Text;
				}

			set
				{
					try
					{
						this._lbResult.Text = value;
						this._txtExp.ExpectDataType = value;
						this._lbActive.Text = value;
						this._activeDT_URL = this.GetDataTypeUrl(value);
						this._filterInitiated = false;
					}
					catch (DRAVEVIO.Robotics.GeneralException ge)
					{
						ExceptionHelp.ReThrowException(this, "set_DataType", ge);
					}
					catch (System.Exception e)
					{
						ExceptionHelp.GenerateException(this, "set_DataType", e);
					}
				}
		}

		/// <summary>
		/// Expected dimension of the result; it is passed to the expression box and, in assignment
		/// mode, to the assignment box, which are the same object.
		/// </summary>
		public int DataTypeDimension
		{
			get
				{
					return _dataTypeDimension;
				}

			set
				{
					try
					{
						this._dataTypeDimension = value;
						this._txtExp.ExpectedDimension = this._dataTypeDimension;
						if (this._txtAssignRef != null)
							this._txtAssignRef.ExpectedDimension = this._dataTypeDimension;
					}
					catch (System.Exception e)
					{
						ExceptionHelp.GenerateException(this, "set_DataTypeDimension", e);
					}
				}
		}

		/// <summary>
		/// Data types offered first when the change-data-type dialog opens; null makes that dialog
		/// open without a preferred list.
		/// </summary>
		public PreferableDataType[] PreferableDataTypes
		{
			set 
			{
				this._prefDataTypes = value; 
			}
		}

		/// <summary>
		/// Switches to the index-free view only when it is not already active and the selected item
		/// is an array expression, by running the same handler as the menu item.
		/// </summary>
		public void ShowArrayIndex()
		{
			try
			{
				if (!this._showArrIndex && this._txtExp.SelectedItem is RapidArrayExpression)
					this._miArrIndexer_Click(this, EventArgs.Empty);
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "ShowArrayIndex", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "ShowArrayIndex", e);
			}
		}

		public void MoveRight()
		{
			try
			{
				this.MoveRight_Click(this,EventArgs.Empty);
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "MoveRight", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "MoveRight", e);
			}
		}

		#region Filter code
		/// <summary>
		/// Copies the filter panel's scope into the two flags: INST searches installed symbols
		/// only, USER searches only user symbols in scope, and ALL or any other value uses both.
		/// </summary>
		private void UpdateFilterSelection()
		{
			try
			{
				switch (this._filterPnl.ActiveScopeFilter)
				{
					case ScopeFilter.INST:
						{
							this._instFilterChecked = true;
							this._userFilterChecked = false;
							break;
						}
					case ScopeFilter.USER:
						{
							this._instFilterChecked = false;
							this._userFilterChecked = true;
							break;
						}
					default:
						{
							this._instFilterChecked = true;
							this._userFilterChecked = true;
							break;
						}
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "UpdateFilterSelection", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "UpdateFilterSelection", e);
			}
		}

		/// <summary>
		/// Writes the active scope and filter string under a section named after the active data
		/// type and then stores the settings. A scope other than the three listed leaves the stored
		/// scope untouched but still writes the filter string.
		/// </summary>
		private void StoreFilterSettings()
		{
			try
			{
				switch (this._filterPnl.ActiveScopeFilter)
				{
					case ScopeFilter.INST:
						{
							this._fpSystemSetting.SetProperty(_SETTINGID + this._activeDT_URL, _FILTERSCOPE, ScopeFilter.INST.ToString());
							break;
						}
					case ScopeFilter.USER:
						{
							this._fpSystemSetting.SetProperty(_SETTINGID + this._activeDT_URL, _FILTERSCOPE, ScopeFilter.USER.ToString());
							break;
						}
					case ScopeFilter.ALL:
						{
							this._fpSystemSetting.SetProperty(_SETTINGID + this._activeDT_URL, _FILTERSCOPE, ScopeFilter.ALL.ToString());
							break;
						}
				}

				this._fpSystemSetting.SetProperty(_SETTINGID + this._activeDT_URL, _FILTERSTRING, this._filterPnl.FilterString);

				// Always store
				this._fpSystemSetting.StoreSettings();
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "StoreFilterSettings", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "StoreFilterSettings", e);
			}
		}

		/// <summary>
		/// Turns the filter string into a prefix pattern: "ab" becomes "^ab.*", matching names that
		/// start with "ab". An empty filter gives an empty pattern, which FilterData passes on as
		/// is.
		/// </summary>
		private String CreateRegExp()
		{
			string strRegExp = String.Empty;
			try
			{
				if (this._filterPnl.FilterString != string.Empty)
				{
					StringBuilder strBld = new StringBuilder(@"^");	// filter match on beginning of name
					strBld.Append(this._filterPnl.FilterString);
					strBld.Append(@".*");
					strRegExp = strBld.ToString();
				}
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "CreateRegExp", e);
			}
			return strRegExp;
		}

		/// <summary>
		/// Counts the symbols that the current filter would list, asking for no output fields so
		/// that only a number comes back. It is used before filling the lists to decide whether the
		/// large-list warning is shown.
		/// </summary>
		private int getNOfFilteredItems()
		{
			int i = 0;
			try
			{
				this.SetSearchProperties();
				SearchPropertiesLimited filterSearchProp = this._searchProp;
				filterSearchProp.Output = SymbolSearchOutput.None;
				string url = this._contextURL;
				// An installed-only scope searches from the "RAPID" root instead of the edited
				// module's URL, matching the URL choice in FilterData.
				if (this._instFilterChecked && !this._userFilterChecked)
					url = "RAPID";
				i = this._rServer.SearchSymbolsNOfItems(filterSearchProp, this._activeDT_URL, url, this._filterPnl.CreateRegExp());
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "getNOfFilteredItems", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "getNOfFilteredItems", e);
			}
			return i;
		}

		/// <summary>
		/// Counts the symbols of the active type under the given URL with no name pattern, with
		/// built-in and installed symbols included whatever the scope flags are. InitFilter uses
		/// this unfiltered count to decide whether a default filter is needed.
		/// </summary>
		private int getNOfItems(string url)
		{
			int i = 0;
			SearchPropertiesLimited filterSearchProp = this._searchProp;
			try
			{
				filterSearchProp.Builtin = true;
				filterSearchProp.Installed = true;
				filterSearchProp.Output = SymbolSearchOutput.None;
				i = this._rServer.SearchSymbolsNOfItems(filterSearchProp, this._activeDT_URL, url);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "getNOfItems", e);
			}
			return i;
		}

		/// <summary>
		/// Loads the stored filter for the active data type, or chooses a default one. A stored
		/// filter string restores the string and its scope, and a missing or unknown scope means
		/// ALL. Without stored settings, a type with more than 500 items gets the first letter of
		/// the initial filter text, upper-cased, as its filter, and a smaller type gets no filter.
		/// </summary>
		private void InitFilter()
		{
			try
			{
				bool hasStoredSettings = false;

				// Load filter settings
				string fs = this._fpSystemSetting.GetProperty(_SETTINGID + this._activeDT_URL, _FILTERSTRING);

				// Stored settings are detected by the filter string alone; a stored scope without
				// a string is ignored.
				if (fs != null)
				{
					hasStoredSettings = true;
					this._filterPnl.FilterString = fs;
					this._lbFilterExpr.Text = fs;

					fs = this._fpSystemSetting.GetProperty(_SETTINGID + this._activeDT_URL, _FILTERSCOPE);

					if (fs != null)
					{
						if (fs == ScopeFilter.INST.ToString())
						{
						this._instFilterChecked = true;
						this._userFilterChecked = false;
						this._filterPnl.ActiveScopeFilter = ScopeFilter.INST;
						}
						else if (fs == ScopeFilter.USER.ToString())
						{
						this._instFilterChecked = false;
						this._userFilterChecked = true;
						this._filterPnl.ActiveScopeFilter = ScopeFilter.USER;
						}
						else
						{
							this._instFilterChecked = true;
							this._userFilterChecked = true;
							this._filterPnl.ActiveScopeFilter = ScopeFilter.ALL;
						}
					}
					else
					{
						this._instFilterChecked = true;
						this._userFilterChecked = true;
						this._filterPnl.ActiveScopeFilter = ScopeFilter.ALL;
					}
				}

				this.SetSearchProperties();
				string url = this._contextURL;
				// Only a stored installed-only scope narrows the count to the "RAPID" root;
				// without stored settings the count is taken from the context URL.
				if (hasStoredSettings && this._instFilterChecked && !this._userFilterChecked)
					url = "RAPID";

				int nofItems = this.getNOfItems(url);
				if (nofItems > _FILTERBREAKPOINT)
				{
					if (!hasStoredSettings)
					{
						// For example, an initial filter "pos" with 800 matching items gives the
						// filter "P", while "1pos" or an empty initial filter gives an empty
						// filter and the full list.
						if( _filterInit != string.Empty )
						{
							if( Char.IsLetter(_filterInit[0]) )
							{
								this._filterPnl.FilterString = _filterInit[0].ToString().ToUpper();
							}
							else
							{
								this._filterPnl.FilterString = string.Empty;
							}
						}
						else
						{
								this._filterPnl.FilterString = string.Empty;
						}
						this._lbFilterExpr.Text = this._filterPnl.FilterString;
						this._instFilterChecked = true;
						this._userFilterChecked = true;
						this._filterPnl.ActiveScopeFilter = ScopeFilter.ALL;
					} // else do nothing
				}
				else if (!hasStoredSettings)
				{
					// With few enough items and no stored settings, no filter is needed, so both
					// the filter and its label are cleared.
					this._filterPnl.FilterString = string.Empty;
					this._lbFilterExpr.Text = string.Empty;

					this._instFilterChecked = true;
					this._userFilterChecked = true;
					this._filterPnl.ActiveScopeFilter = ScopeFilter.ALL;
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "InitFilter", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "InitFilter", e);
			}
		}


		#endregion

		/// <summary>
		/// Fills the data list with the sibling components of the selected record component, which
		/// are the components of its parent's definition, and clears the function list. A selection
		/// that is not a record component leaves both lists empty.
		/// </summary>
		private void ShowRecordComponents()
		{
			try
			{
				this._lvData.Items.Clear();
				this._lvFunc.Items.Clear();

				RapidRecordComponent rc = this._txtExp.SelectedItem as RapidRecordComponent;

				if (rc != null)
				{
					RapidRecordComponent parentRc = rc._parent as RapidRecordComponent;

					// Check if record component is selected or just record expression
					// Also check if selected record component has more components to add
					if (parentRc != null && parentRc._rdd.Components != null)
					{
						// Add the components to listview
						foreach (RapidDataDefinition rd in parentRc._rdd.Components)
						{
							DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(rd.Name);
							lvItem.Tag = rd;
							this._lvData.Items.Add(lvItem);
						}
					}

					// Check if record is selected or record component is selected
					this.AdjustBrowserSelection(this._txtExp.SelectedItem);
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "ShowRecordComponents", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "ShowRecordComponents", e);
			}
		}


		/// <summary>
		/// Applies the current filter scope and selection to _searchProp when the caller does not
		/// need the function, special-value and left-hand-side flags.
		/// </summary>
		private void SetSearchProperties()
		{
			try
			{
				bool functions = false;
				bool addSpecial = true;
				bool leftHandSide = false;
				SetSearchProperties(ref functions, ref addSpecial, ref leftHandSide);
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "SetSearchProperties", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "SetSearchProperties", e);
			}
		}


		/// <summary>
		/// Prepares _searchProp for the next search and reports what the lists may show. By default
		/// user data types are searched and functions and special values are offered. When the
		/// selected part of an assignment is the assigned data, or a component of it, only
		/// variables, persistents and arrays are searched, loop variables are excluded, and no
		/// functions or special values are listed.
		/// </summary>
		private void SetSearchProperties(ref bool functions, ref bool addSpecial, ref bool leftHandSide)
		{
			addSpecial = true;
			functions = true;
			try
			{
				this._searchProp.Types = SymbolType.UserTypes;
				this._searchProp.LoopVariable = true;
				if (this._txtAssignRef != null)
				{
					// LeftHandSide specified
					RapidRecordComponent rpc = this._txtAssignRef.SelectedItem as RapidRecordComponent;
					// The assigned data can be selected directly or through one of its record
					// components, whose topmost parent is then the assigned data.
					if ((this._txtAssignRef.SelectedItem.Equals(this._txtAssignRef.AssignData)) || (rpc != null && rpc.TopMostParent.Equals(this._txtAssignRef.AssignData)))
					{
						addSpecial = false;
						functions = false;
						leftHandSide = true;
						this._searchProp.Types = SymbolType.VariableType | SymbolType.Persistent | SymbolType.Array;
						this._searchProp.LoopVariable	= false;
					}
				}
				// Installed-only scope searches installed symbols from position 0, 0; otherwise
				// the search is scoped to the instruction's row and column, and built-in and
				// installed symbols follow the installed flag, so USER hides them.
				if (this._instFilterChecked && !this._userFilterChecked)
				{
					this._searchProp.Builtin = true;
					this._searchProp.Installed = true;

					this._searchProp.Line = 0;
					this._searchProp.Column = 0;
					this._searchProp.Method = SymbolSearchMethod.Installed;
				}
				else
				{
					this._searchProp.Builtin = this._instFilterChecked;
					this._searchProp.Installed = this._instFilterChecked;

					this._searchProp.Line = (uint) this._contextPos.StartRow;
					this._searchProp.Column = (uint) this._contextPos.StartColumn;
					this._searchProp.Method = SymbolSearchMethod.Scoped;
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "SetSearchProperties", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "SetSearchProperties", e);
			}
		}

		/// <summary>
		/// True only for a persistent array whose data kind in Prop3 is InOut; every other symbol
		/// kind gives false.
		/// </summary>
		private bool IsInOut(RobSymbolDynamic rd)
		{
			bool isInOut = false;

			if (rd.Type == SymbolType.PersistentArray)
				isInOut = (((SymbolDataType) rd.Prop3) == SymbolDataType.InOut);

			return isInOut;
		}


		/// <summary>
		/// Rebuilds the data and function lists for the current selection. An expression gets
		/// matching data and, when allowed, functions; an operator gets the operators valid for the
		/// active type. Non-operator selections then get special values and the new-data entry at
		/// the top, an optional highlight of the current item, and the array-indexer menu state.
		/// The wait cursor is reset in the finally block even when an exception leaves the method
		/// early.
		/// </summary>
		private void FilterData(bool updateSelection)
		{
			try
			{
				try
				{
					System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

					this._lvData.Items.Clear();
					this._lvFunc.Items.Clear();

					// Disable sorting when filling the list
					this._lvData.Sorting = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder.None;
					// Sorting is turned off while items are added one by one and switched back on
					// after the single Sort call further down.
					this._lvFunc.Sorting = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder.None;


					bool addSpecial = true;
					bool functions = true;
					bool leftHandSide = true;

					// The stored filter is loaded once per data type; DataType, the selection
					// handler and the change-data-type handler clear _filterInitiated so the next
					// call reloads it.
					if (this._txtExp.SelectedItem is Expression)
					{
						if (!this._filterInitiated)
						{
							this.InitFilter();
							this._filterInitiated = true;
						}

						// This overload rewrites all three flags, so the values set above only
						// show what FilterData starts from.
						this.SetSearchProperties(ref functions, ref addSpecial, ref leftHandSide);

						// Get data/variables from server and check with regexp. or display all
						if (this._userFilterChecked || this._instFilterChecked)
						{
							string url;

							if (this._instFilterChecked && !this._userFilterChecked)
								url = "RAPID";
							else
								url = this._contextURL;

							try
							{
								// Data and function searches have their own try blocks, so a
								// failed data search is traced and the function list is still
								// filled, and the other way round.
								RobSymbolDynamic[] rd = this._rServer.SearchSymbolsAndGetProperties(this._searchProp, this._activeDT_URL, this.CreateRegExp(), url);
								foreach (RobSymbolDynamic r in rd)
								{
									// Persistent arrays that are not InOut are skipped, as long as
									// leftHandSide is true.
									if (!leftHandSide || r.Type != SymbolType.PersistentArray || this.IsInOut(r))
									{
										// With _filterByDim at 0 every dimension is listed; with
										// 1, only symbols whose dimension is 1.
										if (this._filterByDim == 0 || RobSymbolDynamic.GetDimension(r) == this._filterByDim)	// Check data type dimension		
										{
											//
											// Add to ListView
											//
											DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem();
											lvItem.Text = r.Name;
											lvItem.Tag = r;
											this._lvData.Items.Add(lvItem);
										}
									}
								}
							}
							catch (System.Exception dataEx)
							{
								ExceptionHelp.TraceUnhandledSystemExceptions(this, "FilterData", dataEx, new string[] { "Failed to get data!" });
							}

							// Get functions
							try
							{
								if (functions)
								{
									// This overwrites the Types set by SetSearchProperties; the
									// next SetSearchProperties call sets the data types again
									// before the next data search.
									this._searchProp.Types = SymbolType.Procedure;
									RobSymbolDynamic[] rd = this._rServer.SearchSymbolsAndGetProperties(this._searchProp, this._activeDT_URL, this.CreateRegExp(), url);
									foreach (RobSymbolDynamic r in rd)
									{
										DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem();
										// Function entries get "()" appended, for example "Abs()".
										// AdjustBrowserSelection strips the closing parenthesis
										// when it matches them against the selected text.
										lvItem.Text = r.Name + "()";
										lvItem.Tag = r;
										this._lvFunc.Items.Add(lvItem);
									}
									this._lvFunc.Sort();
								}
							}
							catch (System.Exception funcEx)
							{
								ExceptionHelp.TraceUnhandledSystemExceptions(this, "FilterData", funcEx, new string[] { "Failed to get functions!" });
							}
						}
					}
					else if (this._txtExp.SelectedItem is Operator)
					{
						// only add operators
						foreach (Operator op in Operator.GetOperators(this._lbActive.Text))
						{
							// The operator object is kept in Tag so that item activation can
							// replace the selected operator with it.
							DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(op.Text);
							lvItem.Tag = op;
							this._lvData.Items.Add(lvItem);
						}
					}

					// Enable sorting
					this._lvData.Sort();
					this._lvData.Sorting = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder.Ascending;

					// Special values and the new-data entry are inserted at index 0 after the sort
					// call, and the new-data entry is inserted last, so it ends up first.
					if (!(this._txtExp.SelectedItem is Operator))
					{
						if (addSpecial)
						{
							switch (this._lbActive.Text)
							{
								// For bool, TRUE is inserted at 0 and then FALSE at 0, giving the
								// order new entry, FALSE, TRUE. For dionum the same pattern gives
								// new entry, 0, 1.
								case "bool":
									this._lvData.Items.Insert(0, new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem("TRUE"));
									this._lvData.Items.Insert(0, new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem("FALSE"));
									break;
								case "robtarget":
								case "jointtarget":
									this._lvData.Items.Insert(0, new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem("*"));
									break;
								case "dionum":
									this._lvData.Items.Insert(0, new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem("1"));
									this._lvData.Items.Insert(0, new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem("0"));
									break;
							}
						}

						this._lvData.Items.Insert(0, new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(this._newStr));

						if (updateSelection)
							this.AdjustBrowserSelection(this._txtExp.SelectedItem);

						// For an array expression, its AccessOfItem value is taken as the
						// index-free state and the menu text offers the opposite action; any other
						// selection disables the menu item and resets its text.
						if (this._txtExp.SelectedItem is RapidArrayExpression)
							{
								this._miArrIndexer.Enabled = true;
								RapidArrayExpression rae = this._txtExp.SelectedItem as RapidArrayExpression;
								this._showArrIndex = rae.AccessOfItem;

								if (this._showArrIndex)
									this._miArrIndexer.Text = _tpsRM.GetString("CINSTR_EXP_REMARRIND");
								else
									this._miArrIndexer.Text = _tpsRM.GetString("CINSTR_EXP_ADDARRIND");
							}
						else
							{
								this._miArrIndexer.Enabled = false;
								this._miArrIndexer.Text = _tpsRM.GetString("CINSTR_EXP_ARRIND");
							}
					}
				}
				catch (System.Exception e)
				{
					ExceptionHelp.GenerateException(this, "FilterData", e);
				}
			}
			finally 
			{
				// Make sure the cursor is returned to default
				System.Windows.Forms.Cursor.Current = Cursors.Default;
			}
		}


		/// <summary>
		/// Find and highlight an item in the data/functions browser
		/// </summary>
		/// <param name="selectedItem"></param>
		/// <returns>True if matching item was found</returns>
		private bool AdjustBrowserSelection(Atom selectedItem)
		{
			bool found = false;
			try
			{
				// Functions are matched by prefix: the list text "Abs()" is trimmed to "Abs(", and
				// a selected "Abs(x)" starts with it. Data is matched by exact text. The "<EXP>"
				// placeholder clears the data selection, so nothing is highlighted.
				string txt = selectedItem.Text;

				// Array expressions are treated as data even when they are also functions, so they
				// are searched on the data tab.
				if (selectedItem is Function && !(selectedItem is RapidArrayExpression))
				{
					SetBrowserTabPage(1);

					for (int i = 0; i < this._lvFunc.Items.Count; i++)
					{
						if (txt.StartsWith(this._lvFunc.Items[i].Text.TrimEnd(')')))
						{
							this._lvFunc.EnsureVisible(i);
							this._lvFunc.SelectedIndex = i;
							found = true;
							break;
						}
					}
				}
				else
				{
					SetBrowserTabPage(0);

					if (txt != "<EXP>")
					{
						for (int i = 0; i < this._lvData.Items.Count; i++)
						{
							if (this._lvData.Items[i].Text == txt)
							{
								this._lvData.EnsureVisible(i);
								this._lvData.SelectedIndex = i;
								found = true;
								break;
							}
						} // End scanning for matching name
					}
					else
					{
						this._lvData.SelectedIndex = -1;	// Nothing selected
					}
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "AdjustBrowserSelection", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "AdjustBrowserSelection", e);
			}
			return found;
		}

		/// <summary>
		/// Sets selected browser tab page
		/// </summary>
		/// <param name="page">0 = data, 1 = functions</param>
		private void SetBrowserTabPage(int page)
		{
			try
			{
				// 0 selects the data tab and 1 the function tab; any other page throws
				// ArgumentOutOfRangeException, which the catch block hands to the exception
				// helper.
				if ((page >= 0) && (page < this._tabCtrl.TabPages.Count))
					this._tabCtrl.SelectedIndex = page;
				else
					throw new ArgumentOutOfRangeException("page");
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "SetBrowserTabPage", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "SetBrowserTabPage", e);
			}
		}

		/// <summary>
		/// The filter menu item is a toggle: pressed shows the filter panel on top of the other
		/// controls, and released hides it and sends it back.
		/// </summary>
		private void _miFilter_Click(object sender, System.EventArgs e)
		{
			try
			{

				if (this._miFilter.Pressed)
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
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "_miFilter_Click", ex);
			}
		}

		/// <summary>
		/// Applies the filter panel's new choice. The scope flags are updated first because the
		/// count depends on them. More than 500 matches opens a yes/no warning and defers storing
		/// and filling to its close handler. Otherwise the settings are stored at once and either
		/// the filtered symbol lists or the record components are shown.
		/// </summary>
		private void FilterPnl_FilterButtonClick(object sender, EventArgs e)
		{
			try
			{
				this.UpdateFilterSelection();
				int noItems = this.getNOfFilteredItems();
				if (noItems > _FILTERBREAKPOINT)
				{
					GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.onManyInstWarn_Closed), string.Format(this._tpsRM.GetString("CINSTR_EXP_MANYITEMSWARN"), noItems.ToString()), this._tpsRM.GetString("CINSTR_EXP_MANYITEMSWARNCAP"),
						System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxButtons.YesNo);
				}
				else
				{
					this.StoreFilterSettings();
					if (this._txtExp.SelectedItem is RapidRecordComponent || (this._txtExp.SelectedItem is RapidRecordExpression))
					{
						// A record component directly under a record expression, or with no
						// parent, is searched like ordinary data; one nested in another component
						// lists its parent's components instead.
						if (this._txtExp.SelectedItem._parent is RapidRecordExpression || (this._txtExp.SelectedItem._parent == null))
						{
							this.FilterData(false);
						}
						else
						{
							this.ShowRecordComponents();
						}
					}
					else
					{
						this.FilterData(false);
					}
					this._lbFilterExpr.Text = this._filterPnl.FilterString;
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "FilterPnl_FilterButtonClick", ex);
			}
		}

		private void onManyInstWarn_Closed(object sender, MessageBoxEventArgs me)
		{
			try
			{
				// On Yes the filter is stored and the lists are filled with the current selection
				// highlighted. On No nothing is stored and the panel keeps its new values while
				// the lists stay as they were.
				if (me.DialogResult == DialogResult.Yes)
				{
					this.StoreFilterSettings();
					this._lbFilterExpr.Text = this._filterPnl.FilterString;
					this.Refresh();
					this.FilterData(true);
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "onManyInstWarn_Closed", ex);
			}
		}

		/// <summary>
		/// Add or remove rapidDataDefinitions for record expression
		/// </summary>
		private void _miRecComponent_Click(object sender, EventArgs e)
		{
			try
			{
				// The add and remove record-component menu items share this handler; the sender
				// decides which of the two text box operations runs.
				RapidRecordComponent rc = this._txtExp.SelectedItem as RapidRecordComponent;

				// Check if record is selected
				if (rc == null)
				{
					RapidRecordExpression re = this._txtExp.SelectedItem as RapidRecordExpression;

					// Find the selected record component
					if (re != null)
					{
						// When a whole record expression is selected, its sub-expression whose
						// text equals the selected text is used as the component.
						for (int i = 0; i < re.Count; i++)
						{
							Expression e2 = re.GetExpression(i);

							if (e2.Text == this._txtExp.SelectedItem.Text)
							{
								rc = e2 as RapidRecordComponent;
								break;
							}
						}
					}
				}

				if (rc != null)
				{
					if (sender as DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem == _miAddRecComponent)
					{
						this._txtExp.AddRecordComponent(rc);
					}
					else
					{
						this._txtExp.RemoveRecordComponent(rc);
					}

					// Update
					this._txtExp.Invalidate();
				}
				else
					throw new ArgumentException(" _txtExp.SelectedItem has to be RapidRecordComponent ");
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "_miRecComponent_Click", ex);
			}
		}


		/// <summary>
		/// Show/Hide of array indexers
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _miArrIndexer_Click(object sender, EventArgs e)
		{
			try
			{
				// The flag is flipped first, so true below means the user asked for the index-free
				// view.
				this._showArrIndex = !this._showArrIndex;
				RobSymbolDynamic rd = null;

				string txt = this._txtExp.SelectedItem.Text;

				foreach (DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvItem in this._lvData.Items)
				{
					// The list entry is matched by name, either exactly or as the part before "{",
					// so "reg{1}" finds the entry "reg".
					if (txt == lvItem.Text || txt.StartsWith(lvItem.Text + "{"))
					{
						rd = lvItem.Tag as RobSymbolDynamic;
						break;
					}
				}

				if (rd != null)
				{
					if (this._showArrIndex)
					{
						this._txtExp.Replace(rd, 0);	// pass 0 to make it remove the extra indexers
						this._miArrIndexer.Text = _tpsRM.GetString("CINSTR_EXP_REMARRIND");
					}
					else
					{
						int dimension = 0;
						
						// The dimension is in Prop4 for persistent arrays and in Prop3 for the
						// other array kinds; data whose Prop4 holds the sizes uses their count, as
						// when it is picked from the list; any other symbol gives 0.
						if (rd.Type == SymbolType.PersistentArray)
							dimension = (int) rd.Prop4;
						else if (rd.Type == SymbolType.InOutArray || rd.Type == SymbolType.VariableArray || rd.Type == SymbolType.LocalArray)
							dimension = rd.Prop3;
						else if (rd.Prop4 is Array)
							dimension = ((Array) rd.Prop4).Length;
						
						// The dimension comes from Prop4 for persistent arrays, Prop3 for in-out,
						// variable and local arrays, and the length of the size array in Prop4
						// otherwise; for example, a two-element size array gives 2, and any other
						// symbol gives 0.
						this._txtExp.Replace(rd, dimension);
						this._miArrIndexer.Text = _tpsRM.GetString("CINSTR_EXP_ADDARRIND");
					}
				}

			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "_miArrIndexer_Click", ex);
			}
		}

		/// <summary>
		/// Closes the filter panel and opens the change-data-type dialog on the task part of the
		/// context URL, preselecting the active type and, when set, the preferable types.
		/// </summary>
		private void _miChangeDT_Click(object sender, EventArgs e)
		{
			try
			{
				// Hide and detach filter panel
				if (this._miFilter.Pressed)
				{
					this._filterPnl.SendToBack();
					this._filterPnl.Hide();
					this._miFilter.Pressed = false;
				}

				// Keeps the two path segments that start at "RAPID": "A/RAPID/B/C" gives
				// "RAPID/B". Without "/RAPID", IndexOf gives -1 and the whole URL is split
				// instead; a URL with fewer than two segments makes the indexing throw, which is
				// passed to the exception handler.
				string str = this._contextURL.Substring(this._contextURL.IndexOf(@"/RAPID")+1);
				string[] strArray = str.Split("/".ToCharArray());
				str = strArray[0] + "/" + strArray[1] ;

				TpsCtrlChangeDataType tc = new TpsCtrlChangeDataType(this._rdBrowser, true, str );
				tc.Text = String.Format("{0} - {1}", this.Text, this._miChangeDT.Text);
				tc.Icon = base.Icon;
				tc.Closed += new EventHandler(this.ChangeDataType_Closed);
				tc.DataType = this._lbActive.Text;

				if (this._prefDataTypes != null)
					tc.ShowMe(this, this._prefDataTypes);
				else
					tc.ShowMe(this);

			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "_miChangeDT_Click", ex);
			}
		}

		/// <summary>
		/// Only an OK result with a data type different from the active one changes the active type
		/// and URL and refills the lists. The dialog is disposed in every case.
		/// </summary>
		private void ChangeDataType_Closed(object sender, EventArgs e)
		{
			TpsCtrlChangeDataType tc = null;
			try
			{
				tc = (TpsCtrlChangeDataType)sender;
				if (tc.DialogResult == DialogResult.OK)
				{
					if (tc.DataType != this._lbActive.Text)
					{
						this._lbActive.Text = tc.DataType;
                        this._activeDT_URL = tc.DataTypeUrl;
                        this._filterInitiated = false;
						this.FilterData(true);
					}
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "ChangeDataType_Closed", ex);
			}
			finally
			{
				if (tc != null)
					tc.Dispose();
			}
		}


		/// <summary>
		/// Opens the optional-arguments dialog for the selected function; if the selection is no
		/// longer a function, the menu item is disabled instead.
		/// </summary>
		private void _miOptArgs_Click(object sender, EventArgs e)
		{
			TpsCtrlOptionalParameters optParCtrl = null;
			try
			{
				if (this._txtExp.SelectedItem is Function)
				{
					InstructionInfo instructionInfo = ((Function)(this._txtExp.SelectedItem)).GetFunctionInstructionInfo(this._contextURL);
					optParCtrl = new TpsCtrlOptionalParameters(instructionInfo);
					optParCtrl.Closed += new EventHandler(this.OptionalParameters_Closed);
					optParCtrl.ShowMe(this);
				}
				else
				{
					this._miOptArgs.Enabled = false;
				}
			}
			catch(System.Exception ex)
			{
				// The dialog is disposed here only when ShowMe or setup failed; on success
				// OptionalParameters_Closed disposes it.
				if (optParCtrl != null)
				{
					optParCtrl.Dispose();
					optParCtrl = null;
				}
				ExceptionHelp.HandleException(this, "_miOptArgs_Click", ex);
			}
		}

		/// <summary>
		/// Rebuilds the selected function call from the dialog's parameter list and puts it in
		/// place of the selection, but only when the user changed the list. The selected item must
		/// still be a Function for the cast to succeed.
		/// </summary>
		private void OptionalParameters_Closed(object sender, EventArgs e)
		{
			TpsCtrlOptionalParameters optParCtrl = null;
			try
			{
				optParCtrl = sender as TpsCtrlOptionalParameters;
				// The Apply button is enabled only when the parameter list was changed.
				if (optParCtrl.ParamListChanged)
				{
					this.ActionItem.Enabled = true;
					Function function = (Function)(this._txtExp.SelectedItem);
					StringBuilder optParExpression = new StringBuilder(function.Name);
					optParExpression.Append("(");
					bool first = true;
					// Required arguments are separated by "," and optional ones follow directly,
					// as the parsed call prints itself. Optional arguments are written as
					// "\name:=value", or as "\name" for a switch, e.g. "F(a,b\Opt:=c\Sw)". A
					// space would make Replace quote the call as text when a string is expected.
					foreach (InstructionParameter param in optParCtrl.InstructionInfo.Parameters)
					{
						if (param.Required)
						{
							if (first == false)
							{
								optParExpression.Append(",");
							}
							else
							{
								first = false;
							}
							optParExpression.Append(param.Value);
						}
						else if (param.Visible)
						{
							// Hidden optional parameters are left out of the rebuilt call.
							if (first == false)
							{
								optParExpression.Append(string.Empty);
							}
							else
							{
								first = false;
							}
							optParExpression.Append("\\");
							optParExpression.Append(param.Name);
							// A switch parameter has no value, so only "\name" is written.
							if (param.DataType != "switch")
							{
								optParExpression.Append(":=");
								optParExpression.Append(param.Value);
							}
						}
					}
					optParExpression.Append(")");
					this._txtExp.Replace(optParExpression.ToString());
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.HandleException(this, "OptionalParameters_Closed", ge);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "OptionalParameters_Closed", ex);
			}
			finally
			{
				if (optParCtrl != null)
				{
					optParCtrl.Dispose();
					optParCtrl = null;
				}
			}
		}

		/// <summary>
		/// Opens the alpha pad to type text directly. Edit All replaces the whole expression
		/// through a Closing handler, which can keep the pad open on bad input. Edit Selected
		/// replaces only the selected part through a Closed handler.
		/// </summary>
		private void _miABC_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (this._miFilter.Pressed)
				{
					this._filterPnl.SendToBack();
					this._filterPnl.Hide();
					this._miFilter.Pressed = false;
				}

                AlphaPad apad = new AlphaPad();

				apad.Icon = base.Icon;
				apad.Text = String.Format("{0} - {1}", this.Text, ((DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem) sender).Text);

				string str= string.Empty;

				if (sender.Equals(this._miEditAll))
				{
					apad.Closing += new CancelEventHandler(this.AlphaPad_All_Closing);
					// When a string is expected and the text is still a placeholder or "stEmpty",
					// the pad is preloaded with an empty string literal instead of that text.
					if (this.checkIfSpecialForString(this._txtExp))
					{
 						str = "\"\"";
					}
					else
					{
						str = this._txtExp.Text;
					}
				}
				else
				{
					// With no selected item, Edit Selected opens the pad with empty text.
					apad.Closed += new EventHandler(this.AlphaPad_Sel_Closed);
					if (this._txtExp.SelectedItem != null)
					{
						if (this.checkIfSpecialForString(this._txtExp))
						{
							str = "\"\"";
						}
						else
							str = this._txtExp.SelectedItem.Text;
					}
				}

				apad.SelectedText = str;
				apad.ShowMe(this);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "_miABC_Click", ex);
			}

		}

		/// <summary>
		/// True only when the box expects a string and its whole text is "&lt;EXP&gt;" or
		/// "stEmpty"; a null box gives false.
		/// </summary>
		private bool checkIfSpecialForString(ExpressionTextBox txtExp)
		{
			
			bool specialForString = false;
			if (txtExp != null)
			{
				try
				{	
					if (txtExp.ExpectDataType == "string")
					{
						if (txtExp.Text == "<EXP>" || txtExp.Text == "stEmpty")
						{
							specialForString = true;
						}
					}
				}
				catch(System.Exception ex)
				{
					ExceptionHelp.HandleException(this, "checkIfSpecialForString", ex);
				}
			}
				return specialForString;
		}

		/// <summary>
		/// In assignment mode, the result label follows the assigned data's type, which can change
		/// after the text is replaced.
		/// </summary>
		private void _updateAssignResultLabel()
		{
			try
			{
				if (this._txtAssignRef != null && this._txtAssignRef.AssignData.DataType != this._lbResult.Text)
				{
					this._lbResult.Text = this._txtAssignRef.AssignData.DataType;
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "_updateAssignResultLabel", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "_updateAssignResultLabel", e);
			}
		}

		/// <summary>
		/// Validates text typed for the whole expression while the pad is still open. Empty input
		/// becomes an empty expression. A missing ';' or ':=' shows a message and cancels the
		/// closing, so the user can correct the text. Other errors go to the exception helper, and
		/// successful input enables Apply.
		/// </summary>
		private void AlphaPad_All_Closing(object sender, CancelEventArgs e)
		{
			AlphaPad ap = null;
			try
			{
				ap = (AlphaPad) sender;
				if (ap.DialogResult == DialogResult.OK)
				{
					string temp = ap.SelectedText;
					if (temp == String.Empty)
						temp = Expression.CreateEmpty().ToString();
					try
					{
						this._txtExp.Text = temp;	// Set new value

						//Update result caption if assignment
						this._updateAssignResultLabel();
					}
						// GeneralArgument exception is thrown in ExTxtBox if text is not correct. 
						// Further handling is required depending on thrown ex.
					catch (System.Exception ex)
					{
						// The two exceptions are recognized by their exact message text; any other
						// message is treated as a general failure.
						if (ex is ArgumentException)
						{
							// No trailing ';'
							if (ex.Message == "Text must finished with a ';' char")
							{
								GTPUMessageBox.Show(this, null as MessageBoxEventHandler, this._tpsRM.GetString("CINSTR_EXP_NOSEMICOLON"), this._tpsRM.GetString("CINSTR_EXP_APADERRORCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
								e.Cancel = true;
								return;
							}
								// Wrong Assignmentsign
							else if (ex.Message == "Text must finished with a ':=' string")
							{
								GTPUMessageBox.Show(this, null as MessageBoxEventHandler, this._tpsRM.GetString("CINSTR_EXP_NOASSIGNMENT"), this._tpsRM.GetString("CINSTR_EXP_APADERRORCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
								e.Cancel = true;
								return;
							}
							else
								ExceptionHelp.GenerateException(this, "AlphaPad_All_Closing", ex, new string[] {"Could not set text in ExpressionTextBox."});
						}
						else
							ExceptionHelp.GenerateException(this, "AlphaPad_All_Closing", ex, new string[] {"Could not set text in ExpressionTextBox."});
					} // End catch

					// Activate Apply command button
					ActionItem.Enabled = true;

				}
				// The disposing Closed handler is attached only on paths where the pad actually
				// closes; the cancel paths return before this line, and a later Closing attaches
				// it then.
				ap.Closed +=new EventHandler(this.AlphaPad_All_Closed);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "AlphaPad_All_Closing", ex);
			}
		}

		/// <summary>
		/// Enables Apply and disposes the pad in the finally block, even if enabling fails.
		/// </summary>
		private void AlphaPad_All_Closed(object sender, EventArgs e)
		{
			AlphaPad ap = null;
			try
			{
				ap = (AlphaPad) sender;
				// Activate Apply command button
				base.ActionItem.Enabled = true;
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "AlphaPad_All_Closed", ex);
			}
			finally
			{
				if (ap != null)
				{
					ap.Dispose();
					ap = null;
				}
			}
		}


		/// <summary>
		/// Replaces the selected part with the typed text; an empty result deletes the selected
		/// part through the delete button handler. The pad is disposed in every case.
		/// </summary>
		private void AlphaPad_Sel_Closed(object sender, EventArgs e)
		{
			AlphaPad ap = null;
			try
			{
				ap = (AlphaPad) sender;
				if (ap.DialogResult == DialogResult.OK)
				{
					string temp = ap.SelectedText;

					if (temp == String.Empty)
						this.Delete_Click(this._btDelete, EventArgs.Empty);
					else
					{
						this._txtExp.Replace(temp);	// Set new value
					}
					// Activate Apply command button
					base.ActionItem.Enabled = true;
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "AlphaPad_Sel_Closed", ex);
			}
			finally
			{
				if (ap != null)
				{
					ap.Dispose();
					ap = null;
				}
			}
		}


		/// <summary>
		/// Inserts the activated list item into the expression. The branches are tried in order:
		/// the new-data entry, operator replacement, a controller symbol, a record component name,
		/// the current robot position for "*", and finally the item's plain text. Apply is enabled
		/// first whatever branch runs.
		/// </summary>
		private void _lvData_ItemActivate(object sender, EventArgs e)
		{
			try
			{
				// Activate Apply command button
				base.ActionItem.Enabled = true;

				DRAVEVIO.Robotics.Tps.Windows.Forms.ListView lv = sender as DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
				DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvItem = lv.SelectedItem;

				if (lvItem.Text == this._newStr)
				{
					TpsCtrlRapidDataAdd rdAdd = new TpsCtrlRapidDataAdd();
					rdAdd.Closed += new EventHandler(this.addNewUI_Closed);
					rdAdd.Init(this._lbActive.Text, this._contextURL, this._activeDT_URL);
					rdAdd.ShowMe(this);
				}
				else if (this._txtExp.SelectedItem is Operator)
				{
					Operator op = lvItem.Tag as Operator;
					this._txtExp.Replace(op);
				}
				// Normal selection of data/functions
				else if (lvItem.Tag is RobSymbolDynamic)
				{
					RobSymbolDynamic rd = lvItem.Tag as RobSymbolDynamic;

					// Symbols are inserted with the argument's dimension filter by default. When
					// array indexing applies and the symbol has a size array in Prop4, the
					// dimension is 0 in the index-free view or the number of sizes otherwise.
					int dim = this._filterByDim;
					if (this._miArrIndexer.Enabled && rd.Type != SymbolType.Procedure)
					{
						Array array = rd.Prop4 as Array;

						if (array != null)
						{
							if (this._showArrIndex)
								dim = 0;	// We do not want to see the [] after the name
							else
								dim = array.Length;
						}
					}
					this._txtExp.Replace(rd, dim);
					this._updateAssignResultLabel();
				}
				else if (this._txtExp.SelectedItem is RapidRecordComponent && lvItem.Tag is RapidDataDefinition)
				{
					// Handles selection of record components (name.timestamp etc)
					RapidRecordComponent selectedRecComp = this._txtExp.SelectedItem as RapidRecordComponent;

					// Replaces the selected component name with the chosen sibling name, for
					// example changing "pos.x" to "pos.y".
					this._txtExp.Replace(selectedRecComp, this._lvData.SelectedItem.Text);
				}
				else
				{
					// *-sign activated and datatype is robtarget or jointtarget
					if (lvItem.Text[0] == '*' && ((this._lbActive.Text == "robtarget") || (this._lbActive.Text == "jointtarget")))
					{
						// Activate Apply command button
						base.ActionItem.Enabled = true;

						// The jogging object is disposed by the using block after the position is
						// read: a robtarget in world coordinates, or a jointtarget. An
						// uncalibrated unit or a read failure shows a message and leaves the
						// expression unchanged.
						using (Jogging jogging = Jogging.CreateDclJogging())
						{
							string errorMsg = string.Empty;
							bool posOK = false;
							string s = string.Empty;
							JointTarget jt = default(JointTarget);
							try
							{
								if (this._lbActive.Text == "robtarget")
								{
									DRAVEVIO.Robotics.Controllers.RapidDomain.RobTarget rt;
									posOK = jogging.GetPosition(out rt, CoordinateSystemType.World);
									if (!posOK)
										errorMsg = _tpsRM.GetString("VIEWJOG_TXT_MECHUNITNOTCALIBRATED");
									s = rt.ToString();
								}
								else if (this._lbActive.Text == "jointtarget")
								{
									DRAVEVIO.Robotics.Controllers.KernelDomain.ProcessErrorCode res = jogging.GetPosition(ref jt);
									posOK = (res == DRAVEVIO.Robotics.Controllers.KernelDomain.ProcessErrorCode.Ok);
									if (!posOK)
										errorMsg = _tpsRM.GetString("VIEWJOG_TXT_MECHUNITNOTCALIBRATED");
									s = jt.ToString();
								}
							}
							catch (DRAVEVIO.Robotics.GeneralException se)
							{
								errorMsg = _tpsRM.GetString("VIEWJOG_TXT_POSERROR");
								ExceptionHelp.TraceUnhandledSystemExceptions(this, "_lvData_ItemActivate", se);
							}

							if (errorMsg != string.Empty)
							{
								GTPUMessageBox.Show(this, null as MessageBoxEventHandler, errorMsg, _tpsRM.GetString("VIEWJOG_TXT_POSERROR"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
								return;
							}

							if (posOK)
							{
								this._txtExp.Replace(s);
							}
						}
					}
					else // All other selections
					{
						// Covers the special entries such as TRUE, FALSE, 0 and 1, which have no
						// Tag.
						this._txtExp.Replace(lvItem.Text);
					}
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "_lvData_ItemActivate", ex);
			}
		}


		/// <summary>
		/// After new data is created, the lists are refilled so the new name appears. In assignment
		/// mode the expected type follows the active type when the assigned data is selected. The
		/// new name is then selected and inserted through the normal activation handler, and
		/// creating persistent data shows a warning.
		/// </summary>
		private void addNewUI_Closed(object sender, EventArgs e)
		{
			TpsCtrlRapidDataAdd rda = null;
			try
			{
				rda = (TpsCtrlRapidDataAdd)sender;
				if (rda.DialogResult == DialogResult.OK)
				{
					this.FilterData(true);

					// Check if assignment of record or record component
					if (this._txtAssignRef != null)
					{
						RapidRecordComponent rpc = this._txtAssignRef.SelectedItem as RapidRecordComponent;

						if ((this._txtAssignRef.SelectedItem.Equals(this._txtAssignRef.AssignData))
							|| (rpc != null && rpc.TopMostParent.Equals(this._txtAssignRef.AssignData)))
						{
							this._txtExp.ExpectDataType = this._lbActive.Text;
							this._lbResult.Text = this._txtExp.ExpectDataType;
						}
					}
					

					string newName = rda.RapidDataInfo.Name;

					// Only the first item with the new name is activated; if the filter hides the
					// name, nothing is inserted.
					foreach (DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvItem in this._lvData.Items)
					{
						if (lvItem.Text == newName)
						{
							// Find and select in list
							this._lvData.SelectedIndex = lvItem.Index;
							this._lvData.EnsureVisible(lvItem.Index);

							// Replace expression with name
							this._lvData_ItemActivate(this._lvData, EventArgs.Empty);
							break;
						}
					}

					// Warn user
					if (rda.RapidDataInfo.SymbolType == SymbolType.Persistent)
						GTPUMessageBox.Show(this, null as MessageBoxEventHandler, this._tpsRM.GetString("VIEWMOD_TXT_MSG"),
							this._tpsRM.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Question, MessageBoxButtons.OK);
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "addNewUI_Closed", ex);
			}
			finally
			{
				if (rda != null)
				{
					rda.Dispose();
					rda = null;
				}
			}
		}


		/// <summary>
		/// Runs on every caret or selection change and is the hub of the dialog. It finds the type
		/// and dimension the selected part must have and enables the optional-arguments and edit
		/// menu items and the editing buttons. On the first call it runs the initial filter setup
		/// and large-list check; afterwards it refreshes the record menu items and the lists.
		/// </summary>
		private void Exp_SelectionChange(object sender, System.EventArgs e)
		{
			try
			{
				// Always reset then check
				string txt = string.Empty;
				this._filterByDim = 0;	// Set to 0 to filter all types of data
				this._miOptArgs.Enabled = false;


				if (this._txtExp.SelectedItem is Function)
				{
					this._miOptArgs.Enabled = ((Function)(this._txtExp.SelectedItem)).HasOptionalParameters(this._contextURL);
				}

				if (this._txtExp.SelectedItem is Expression)
				{
					this._miEditSel.Enabled = true;

					Expression exp = (Expression)this._txtExp.SelectedItem;

					// An index inside an array is typed by its own content, and an empty index
					// defaults to the numeric type.
					if (exp._parent is RapidArrayExpression)
					{
						if (Expression.IsEmpty(exp))
							txt = Expression.STR_NUM;
						else
							// Need to get the data type of selected expression
							txt = exp.DataType;	
					}
					else if (exp._parent is Function)
					{
						// For a function argument, the type comes from the matching parameter when
						// the argument is empty, and the dimension filter from that parameter.
						Function function = (Function)exp._parent;

						foreach (Function.Parameter param in function.Parameters)
						{
							Expression arg = function.GetArgument(param.Name);

							if (exp.Equals(arg))
							{
								if (Expression.IsEmpty(exp))
									txt = param.DataType;
								else
									txt = exp.DataType;

								this._filterByDim = param.Dimension;
								break;
							}
						}
					}
					else
					{
						// Dotted name [record.component]: use the DataType of the expression itself
						txt = exp.DataType;

						// Only a top-level expression takes the editor's expected dimension;
						// nested ones keep 0 unless set from a parameter.
						if (exp._parent == null)
						{
							// An array can be defined, but it has a shorter dimension than what can be selected in the editor
							// We need to filter the data to show only dim. 0 or 1
							this._filterByDim = this._dataTypeDimension;
						}
					}
				}
				else if (this._txtExp.SelectedItem is Operator)
				{
					// "." is a valid operator, but should not be shown in active data type label

					if(this._txtExp.SelectedItem.Text == ".")
					{
						// Remove focus if "." is the current item
						this._txtExp.MoveCaret(true);
					}
					else
					{
						// For other operators, the active type becomes the type that the
						// operator's operands must have.
						this._miEditSel.Enabled = false;
						txt = this._txtExp.GetOperandDataType(this._txtExp.SelectedItem as Operator);
					}
				}
				
				if (txt != string.Empty)
				{
					// This matches when the type is any ending of "RAPID/ANYTYPE#": "ANYTYPE#"
					// matches and "num" does not; a match is shown as the numeric type.
					if ("RAPID/ANYTYPE#".EndsWith(txt))
						txt = Expression.STR_NUM;	// "ANYTYPE" results in a empty list, better to show a "valid default"

					this._lbActive.Text = txt;
					this._activeDT_URL = this.GetDataTypeUrl(txt);
					this._filterInitiated = false;
				}
				else if (this._txtAssignRef != null)	// Keep previous LabelText
				{
					// When no type was found and the assigned data is selected, the active type
					// falls back to the result label, or to the numeric type if that label is
					// empty.
					RapidRecordComponent rpc = this._txtAssignRef.SelectedItem as RapidRecordComponent;

					if ((this._txtAssignRef.SelectedItem.Equals(this._txtAssignRef.AssignData))
						|| (rpc != null && rpc.TopMostParent.Equals(this._txtAssignRef.AssignData)))
					{
						if (this._lbResult.Text == string.Empty)
							this._lbActive.Text = Expression.STR_NUM;
						else
							this._lbActive.Text = this._lbResult.Text;

						this._activeDT_URL = this.GetDataTypeUrl(this._lbActive.Text);
						this._filterInitiated = false;
					}
				}

				// Only a changed hint updates the label and redraws the strip above the expression
				// box, where the labels and the hint sit.
				string s = String.Format(this._hintFmtStr, this._txtExp.Hint);
				if (s != this._strHint)
				{
					this._strHint = s;
					this._lbHint.Text = s;
					this.MainPanel.Invalidate(new Rectangle(0, 0, this.MainPanel.Width, this._txtExp.Top));
				}


				// The editing buttons stay enabled only for selections without a dimension filter,
				// and in assignment mode only when the assigned data itself is not selected.
				bool enableControls = (this._filterByDim == 0);
										
				if (enableControls && this._txtAssignRef != null)
				{
					// For a record target, the controls stay off while a component of the assigned
					// record is selected; other selections enable them.
					if( this._txtAssignRef.AssignData is RapidRecordExpression)
					{
						if( this._txtAssignRef.SelectedItem as RapidRecordComponent != null)
							enableControls = !this._txtAssignRef.AssignData.Equals(((RapidRecordComponent)this._txtAssignRef.SelectedItem).RecordExpression);
						else
							enableControls = true;
					}
					else
					{
						enableControls = !(this._txtAssignRef.SelectedItem.Equals(this._txtAssignRef.AssignData));
					}
				}

				this._btAdd.Enabled = enableControls;
				this._btDelete.Enabled = enableControls;
				this._btAddPar.Enabled = enableControls;
				this._btDeletePar.Enabled = enableControls;
				
				if(enableControls)
				{
					this._btAdd.BackgroundImage = this._tpsRM.GetImage("tpu-blueplus32.png");
					this._btDelete.BackgroundImage = this._tpsRM.GetImage("tpu-blueminus32.png");
					this._btDeletePar.BackgroundImage = this._tpsRM.GetImage("BreakPointActive.png");
				}
				else
				{
					this._btAdd.BackgroundImage = this._tpsRM.GetImage("tpu-grayplus32.png");
					this._btDelete.BackgroundImage = this._tpsRM.GetImage("tpu-grayminus32.png");
					this._btDeletePar.BackgroundImage = this._tpsRM.GetImage("BreakPointDeactive.png");
					this._miEditSel.Enabled = false;
				}


				// On the first call, the warning is shown with the parent as owner. Answering No
				// cancels the whole dialog through onInitWarn_Closed.
				if (this._initiating)
				{
					this._initiating = false;
					this.InitFilter();
					int noItems = this.getNOfFilteredItems();

					if (noItems > _FILTERBREAKPOINT)
					{
						GTPUMessageBox.Show(this.Parent, new MessageBoxEventHandler(this.onInitWarn_Closed), string.Format(this._tpsRM.GetString("CINSTR_EXP_MANYITEMSWARN"), noItems.ToString()), this._tpsRM.GetString("CINSTR_EXP_MANYITEMSWARNCAP"),
							System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxButtons.YesNo);
					}
					else
					{
						if (this._txtExp.SelectedItem is RapidRecordComponent || (this._txtExp.SelectedItem is RapidRecordExpression))
						{
							// Remove is offered only for components nested deeper than a record
							// expression; Change data type is offered only when Remove is not.
							this._miRemRecComponent.Enabled = !((this._txtExp.SelectedItem._parent is RapidRecordExpression) || (this._txtExp.SelectedItem._parent == null));
							// A selected record expression is judged by its first component; a
							// component with no definition offers no components to add.
							RapidRecordComponent recComp = this._txtExp.SelectedItem as RapidRecordComponent;
							if (recComp == null)
								recComp = ((RapidRecordExpression)this._txtExp.SelectedItem).GetExpression(0) as RapidRecordComponent;
							// Add is offered when the component's definition has components and
							// none is selected yet; a selected record expression is judged by its
							// first component.
							this._miAddRecComponent.Enabled = (recComp != null) && (recComp._rdd != null) && (recComp._rdd.Components != null) && (recComp._selectedComponent == null);
							this._miChangeDT.Enabled = !this._miRemRecComponent.Enabled;
						}
						this.FilterData(true);
					}
				}
				else
				{
					this._miChangeDT.Enabled = true;
					if (this._txtExp.SelectedItem is RapidRecordComponent || (this._txtExp.SelectedItem is RapidRecordExpression))
					{
						// Components at the top of a record are searched like ordinary data;
						// deeper ones show their siblings and block changing the data type.
						if (this._txtExp.SelectedItem._parent is RapidRecordExpression || (this._txtExp.SelectedItem._parent == null))
						{
							this._miRemRecComponent.Enabled = false;
							bool addComponents = false;

							if (this._txtExp.SelectedItem is RapidRecordComponent)
								addComponents = (((RapidRecordComponent)this._txtExp.SelectedItem)._rdd != null) && (((RapidRecordComponent)this._txtExp.SelectedItem)._rdd.Components != null) && (((RapidRecordComponent)this._txtExp.SelectedItem)._selectedComponent == null);
							else if (this._txtExp.SelectedItem is RapidRecordExpression)
							{
								RapidRecordExpression rre = this._txtExp.SelectedItem as RapidRecordExpression;
								Expression exp = rre.GetExpression(0);
								if (exp is RapidRecordComponent)
								{
									addComponents = (((RapidRecordComponent)exp)._rdd != null) && (((RapidRecordComponent)exp)._rdd.Components != null) && (((RapidRecordComponent)exp)._selectedComponent == null);
								}
							}

							this._miAddRecComponent.Enabled = addComponents;
							this.FilterData(true);
						}
						else
						{
							this._miRemRecComponent.Enabled = (this._txtExp.SelectedItem._parent is RapidRecordComponent);
							bool addComponents = false;

							if (this._txtExp.SelectedItem is RapidRecordComponent)
								addComponents = (((RapidRecordComponent)this._txtExp.SelectedItem)._rdd != null) && (((RapidRecordComponent)this._txtExp.SelectedItem)._rdd.Components != null) && (((RapidRecordComponent)this._txtExp.SelectedItem)._selectedComponent == null);
							else if (this._txtExp.SelectedItem is RapidRecordExpression)
							{
								RapidRecordExpression rre = this._txtExp.SelectedItem as RapidRecordExpression;
								Expression exp = rre.GetExpression(0);
								if (exp is RapidRecordComponent)
								{
									addComponents = (((RapidRecordComponent)exp)._rdd != null) && (((RapidRecordComponent)exp)._rdd.Components != null) && (((RapidRecordComponent)exp)._selectedComponent == null);
								}
							}
							this._miAddRecComponent.Enabled = addComponents;
							this._miChangeDT.Enabled = false;
							this.ShowRecordComponents();
						}
					}
					else
					{
						this._miRemRecComponent.Enabled = false;
						this._miAddRecComponent.Enabled = false;
						this.FilterData(true);
					}
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "Exp_SelectionChange", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Exp_SelectionChange", ex);
			}
		}

		/// <summary>
		/// Yes fills the lists despite the size; No cancels the whole dialog through the Cancel
		/// handler.
		/// </summary>
		private void onInitWarn_Closed(object sender, MessageBoxEventArgs me)
		{
			try
			{
				if (me.DialogResult == DialogResult.Yes)
				{
					this.FilterData(true);
				}
				else
				{
					this.CancelItem_Click(this, null);
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "onInitWarn_Closed", ex);
			}
		}

		private void MoveLeft_Click(object sender, EventArgs e)
		{
			try
			{
				this._txtExp.MoveCaret(false);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "MoveLeft_Click", ex);
			}
		}

		private void MoveRight_Click(object sender, EventArgs e)
		{
			try
			{
				this._txtExp.MoveCaret(true);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "MoveRight_Click", ex);
			}
		}

		private void Add_Click(object sender, EventArgs e)
		{
			try
			{
				this._txtExp.Add();
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Add_Click", ex);
			}
		}

		/// <summary>
		/// Apply is enabled only when something is selected, and the delete runs either way.
		/// </summary>
		private void Delete_Click(object sender, EventArgs e)
		{
			try
			{
				if (this._txtExp.SelectedItem != null)
				{
					// Enable Apply button if something is selected
					base.ActionItem.Enabled = true;
				}
				this._txtExp.Delete();
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "Delete_Click", ex);
			}
		}

		private void AddPar_Click(object sender, EventArgs e)
		{
			try
			{
				this._txtExp.AddParenthesis();
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "AddPar_Click", ex);
			}
		}

		private void RemovePar_Click(object sender, EventArgs e)
		{
			try
			{
				if (this._txtExp.SelectedItem != null)
				{
					// Enable Apply button if something is selected
					base.ActionItem.Enabled = true;
				}
				this._txtExp.RemoveParenthesis();
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "RemovePar_Click", ex);
			}
		}


		/// <summary>
		/// Applies the expression only when no unfilled placeholder is left. In assignment mode it
		/// first tries to remember the assigned data type as the last one used, tracing any failure
		/// without blocking Apply, and then runs the base Apply.
		/// </summary>
		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				if (this._allPlaceholdersOK())
				{
					if (this._txtAssignRef != null)
					{
						try
						{
							if (this._txtAssignRef.AssignData.DataType != string.Empty)
							{
								using (FPChangeInstrSysSettings fpSetting = new FPChangeInstrSysSettings())
								{
									try
									{
										fpSetting.LastAssignmentDataType = this._txtAssignRef.AssignData.DataType;
									}
									catch (System.Exception storeEx)
									{
										ExceptionHelp.TraceUnhandledSystemExceptions(this, "ActionItem_Click", storeEx, new string[] { " Could not store LastAssignmentDataType! " });
									}
								}
							}
						}
						catch(System.Exception settingsEx)
						{
							ExceptionHelp.TraceUnhandledSystemExceptions(this, "ActionItem_Click", settingsEx, new string[] { " Failed to store latest used assignment datatype. " });
						}
					}
					base.ActionItem_Click(sender, e);
				}
				else
				{
					// Show Error message
					GTPUMessageBox.Show(this, null as MessageBoxEventHandler, this._tpsRM.GetString("CINSTR_EXP_EMPTY_PLHOLDERS"), this._tpsRM.GetString("CINSTR_EXP_EMPTY_PLHOLDERS_CAPT"), MessageBoxIcon.Information,MessageBoxButtons.OK,false);
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}
		}
		/// <summary>
		/// Releases the buttons, filter controls, tab pages, brush, data browser and hint label
		/// once, and only when called with disposing true. Each is set to null so that a second
		/// call skips it, and the base dialog is disposed afterwards.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!base.IsDisposed)
				{
					if (disposing)
					{
						if (this._btAdd != null)
						{
							this._btAdd.Dispose();
							this._btAdd = null;
						}
						if (this._btAddPar != null)
						{
							this._btAddPar.Dispose();
							this._btAddPar = null;
						}
						if (this._btDelete != null)
						{
							this._btDelete.Dispose();
							this._btDelete = null;
						}
						if (this._btDeletePar != null)
						{
							this._btDeletePar.Dispose();
							this._btDeletePar = null;
						}
						if (this._btMoveLeft != null)
						{
							this._btMoveLeft.Dispose();
							this._btMoveLeft = null;
						}
						if (this._btMoveRight != null)
						{
							this._btMoveRight.Dispose();
							this._btMoveRight = null;
						}
						this._lbActFilter.Dispose();
						this._lbFilterExpr.Dispose();
						if (this._filterPnl != null)
							this._filterPnl.Dispose();
						this._filterPnl = null;
						if (this._rdBrowser != null)
							this._rdBrowser.Dispose();
						this._rdBrowser = null;
						if (this._brush != null)
							this._brush.Dispose();
						this._brush = null;
						if (this._tpDataBrowser != null)
						{
							this._tpDataBrowser.Dispose();
							this._tpDataBrowser = null;
						}
						if (this._tpFuncBrowser != null)
						{
							this._tpFuncBrowser.Dispose();
							this._tpFuncBrowser = null;
						}
						if (this._tabCtrl != null)
						{
							this._tabCtrl.Dispose();
							this._tabCtrl = null;
						}
						if (this._lbHint != null)
						{
							this._lbHint.Dispose();
							this._lbHint = null;
						}
					}
					base.Dispose(disposing);
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "Dispose", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "Dispose", e);
			}

		}

		/// <summary>
		/// Shortens the stored hint one character at a time until it fits the width from the result
		/// description label's left edge to the panel edge minus 15 pixels, then appends "...". For
		/// example, a panel 640 wide with that label at x 332 allows 293 pixels.
		/// </summary>
		private void MainPanel_Paint(object sender, PaintEventArgs e)
		{
			// Check if the hint fits within the width of the panel
			// Remove if not
			try
			{
				System.Drawing.Font f = TpsFont.Font10b;
				SizeF sz = e.Graphics.MeasureString(this._strHint, f);
				bool changed = false;

				int x = this.MainPanel.Width - this._lbResultDescr.Left;

				while (sz.Width > x - 15)	// Extra space = 15
				{
					this._strHint = this._strHint.Remove(this._strHint.Length - 1, 1);
					sz = e.Graphics.MeasureString(this._strHint, f);
					changed = true;
				}

				if (changed)	// Add ellipsis "..." to signal it is changed
				{
					this._strHint += "...";
					sz = e.Graphics.MeasureString(this._strHint, f);
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "MainPanel_Paint", ex);
			}
		}

		/// <summary>
		/// Looks up the data type in the data browser and returns its URL; the result stays empty
		/// if the lookup fails before a URL is read.
		/// </summary>
		private String GetDataTypeUrl(string dataType)
		{
			string dtURL = String.Empty;
			try
			{
				RapidDataInfo rdi = this._rdBrowser.GetRapidData(dataType);
				dtURL = rdi.Url;
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "GetDataTypeUrl", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetDataTypeUrl", e);
			}
			return dtURL;
		}

		/// <summary>
		/// The text must contain no "&lt;EXP&gt;" unless the text is exactly "&lt;EXP&gt;":
		/// "&lt;EXP&gt;" alone passes, and "a+&lt;EXP&gt;" fails. In assignment mode only the value
		/// part is checked.
		/// </summary>
		private bool _allPlaceholdersOK()
		{
			bool allOK = true;
			try
			{
				string str = this._txtExp.Text;
				if (this._txtAssignRef != null)
					str = this._txtAssignRef.ValueText;

				if ((str.IndexOf("<EXP>") != -1) && (str != "<EXP>"))
					allOK = false;
			}
			catch (DRAVEVIO.Robotics.GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "_allPlaceholdersOK", ge);
			}
			catch (System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "_allPlaceholdersOK", e);
			}
			return allOK;
		}
	
	}
}
