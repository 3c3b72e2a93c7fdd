/*
 * Presents a list of RAPID routines or symbols from a module so the user can pick one and get the
 * text to insert as a statement. The constructor taking a TextPos sets an undefined filter and
 * loads nothing itself, so Init must be called to fill the list with PROC symbols. The constructor
 * taking a SymbolType loads symbols of that type at once. Both listings run a global
 * pattern-matching search and then a local list-all search through the Rapid object, passing every
 * name through the same prefix filter. Activating an item sets StatementText and enables the
 * action item, while the filter panel reloads the list with a name prefix.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

using tpsr = DRAVEVIO.Robotics.Tps.Resources;
using tpswf = DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls {

	public class TpsCtrlProcCallWizard :  tpswf.GTPUMasterDialog {

		// HRESULT reported when the routine has too many parameters
		private const int E_DCL_MAXPARA = -1073445865;

		/// <summary>
		/// Holds PROC entries with image 0 or entries of the filter type with image 1, and each
		/// item's Tag is the SymbolInfo or RobSymbolDynamic it was built from.
		/// </summary>
		private tpswf.ListView			_listView;

		private tpswf.ColumnHeader		_col1;
		private tpswf.ColumnHeader		_col2;

		private tpsr.TpsResourceManager _tpsRM;

		/// <summary>
		/// Owned by this dialog only when _bCreatedLocally is true; an instance supplied by the
		/// caller is never disposed here.
		/// </summary>
		private Rapid					_dclRapid;

		private ImageList				_imageList;

		private Font					_font;
		private	Label					_lblAction;
		
		private string					_url;

		// Reference to Module object passed from caller
		protected Module				_module;
		/// <summary>
		/// Set by the last item activation and stays empty until an item is activated.
		/// </summary>
		private String					_statementText = String.Empty;
		private String					_whiteSpaces = String.Empty;
		/// <summary>
		/// Text position handed to GenerateInstructionTemplate; only the procedure-call constructor
		/// assigns it.
		/// </summary>
		private TextPos					_selectedText;
		private bool					_bCreatedLocally;

		/// <summary>
		/// Undefined selects procedure-call mode, where lists come from loadProcedures; any other
		/// value makes loadSymbols list that symbol type.
		/// </summary>
		private SymbolType				_filter;

		private tpswf.MenuItem			_miFilter;
		private TpsCtrlFilterPanel		_filterPnl;
		private Label					_lbRegExp;
		private Label					_lbActFilter;
	    #region Properties

		public string ActionText {
			get {
				return _lblAction.Text;
			}
			set {
				_lblAction.Text = value;
			}
		}

		public string StatementText {
			get { 
				return _statementText;
			}
		}

		public string WhiteSpaces {
			get {
				return _whiteSpaces;
			}
			set {
				_whiteSpaces = value;
			}
		}

		#endregion Properties

		// For procedure call wizard
	    public TpsCtrlProcCallWizard(Rapid dclRapid, Module module, TextPos selectedText) {
			// Order matters here: _tpsRM and _font must exist before InitializeComponent, which
			// reads strings, images and the font from them, and module must not be null because
			// its Info.Url is read before the controls are built.
			try {

				_filter = SymbolType.Undefined;


				// A null Rapid is replaced by a new instance that this dialog then owns and
				// disposes.
				if (dclRapid == null) {
					_dclRapid = new Rapid();
					_bCreatedLocally = true;
				} else 
					_dclRapid = dclRapid;

			

				_selectedText = selectedText;
				_module = module;
				_url = module.Info.Url;

				_tpsRM = new tpsr.TpsResourceManager();

				_font = TpsCtrlChangeInstruction.RapidFont;

				InitializeComponent();
				ABBinit();
				InitMasterDlg();
				Name = "ChgInstProCalWiz";				
									
			} catch (GeneralException eDcle) {
				// Only a Rapid created here is disposed on failure, so a caller's instance is left
				// untouched.
				if (_bCreatedLocally && _dclRapid != null)
					_dclRapid.Dispose();
				_dclRapid = null;
				ExceptionHelp.ReThrowException(this, "TpsCtrlProcCallWizard", 
					eDcle);
			} catch (Exception e) {
				if (_bCreatedLocally && _dclRapid != null)
					_dclRapid.Dispose();
				_dclRapid = null;
				ExceptionHelp.GenerateException(this, "TpsCtrlProcCallWizard", 
					e);
			}
		}

		// For insert procedure call

		public TpsCtrlProcCallWizard( Module module, Rapid dclRapid, SymbolType filter) {
			// Unlike the procedure-call constructor, this one leaves _selectedText unset and loads
			// symbols immediately, so no Init call is needed; _dclRapid must be assigned before
			// loadSymbols because it performs the searches.
			try {

				_filter = filter;

				_tpsRM = new tpsr.TpsResourceManager();

				_font = TpsCtrlChangeInstruction.RapidFont;

				InitializeComponent();
				
				InitMasterDlg();
				_module = module;

				if (dclRapid == null) {
					_dclRapid = new Rapid();
					_bCreatedLocally = true;
				} else 
					_dclRapid = dclRapid;

				this.loadSymbols();


			} catch (GeneralException eDcle) {
				if (_bCreatedLocally && _dclRapid != null)
					_dclRapid.Dispose();
				_dclRapid = null;
				ExceptionHelp.ReThrowException(this, "TpsCtrlProcCallWizard", 
					eDcle);
			} catch (Exception e) {
				if (_bCreatedLocally && _dclRapid != null)
					_dclRapid.Dispose();
				_dclRapid = null;
				ExceptionHelp.GenerateException(this, "TpsCtrlProcCallWizard", 
					e);
			}
		}


		/// <summary>
		/// Releases the child controls and, only when this dialog created it, the Rapid instance;
		/// the IsDisposed check turns a second call into a no-op.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				if (!IsDisposed) {
					if (disposing) {
						if (_lblAction != null) {
							_lblAction.Dispose();
							_lblAction = null;
						}
						if (_listView != null) {
							_listView.Dispose();
							_listView = null;
						}
						if (_imageList != null) {
							_imageList.Dispose();
							_imageList = null;
						}
						if(_lbRegExp != null) {
							_lbRegExp.Dispose();
							_lbRegExp = null;
						}
						if(_lbActFilter != null) {
							_lbActFilter.Dispose();
							_lbActFilter = null;
						}
						if(_filterPnl != null) {
							_filterPnl.Dispose();
							_filterPnl = null;
						}
                        if (_dclRapid != null && _bCreatedLocally)
                        {
                            _dclRapid.Dispose();
                            _dclRapid = null;
                        }
					}
					base.Dispose(disposing);
				}
			} catch (Exception e) {
				ExceptionHelp.GenerateException(this, "Dispose", e);
			}
		}
        #region Component Designer generated code
		
		/// <summary>
		/// Builds every control, reading _tpsRM and _font, so both must be set before this runs.
		/// The action item starts disabled and is enabled by ListView_ItemActivate once a statement
		/// has been chosen.
		/// </summary>
		private void InitializeComponent() {

			_col1 = new tpswf.ColumnHeader();
			_col1.Width = 318;
			
			_col2 = new tpswf.ColumnHeader();
			_col2.Width = 318;

			_lblAction = new System.Windows.Forms.Label();
			
			_lblAction.Location = new System.Drawing.Point(20, 8);
			_lblAction.Size = new System.Drawing.Size(300, 20);
			_lblAction.Font = tpswf.TpsFont.Font10b;

			_lblAction.Text = _tpsRM.GetString("CHANGEINSTR_TXT_ADDPROCCALLWIZACTION");

			// Image List used by list view
			_imageList				= new System.Windows.Forms.ImageList();
			_imageList.ImageSize	= new System.Drawing.Size(16, 16);

			_imageList.Images.Add(_tpsRM.GetImage("tpu-routine-PROC.png"));
			_imageList.Images.Add(_tpsRM.GetImage("tpu-routine-TRAP.png"));
			// List view

			_listView = new tpswf.ListView();
			_listView.Location = new System.Drawing.Point(2, 30);
			_listView.Size = new System.Drawing.Size(636, 293);

			// The icon is shown at the left, followed by the text to the right.
			_listView.View = System.Windows.Forms.View.SmallIcon;
			_listView.Columns.Add(_col1);
			_listView.Columns.Add(_col2);
			_listView.ShowNumberOfItems = true;
			_listView.ShowSelection = true;
			_listView.ItemActivate += new EventHandler(this.ListView_ItemActivate);
			_listView.Font = _font;
			_listView.ForeColor = Color.DarkGreen;

			// Attach an imagelist to the SmallImageList property
			
			_listView.SmallImageList = _imageList;

			// SB Action Item 
			ActionItemEnabled = true;
			ActionItem.Enabled = false;

			// SB Cancel 
			CancelItemEnabled = true;

			Menu = new tpswf.MainMenu();


			_filterPnl = new TpsCtrlFilterPanel();
			_filterPnl.Location = new System.Drawing.Point(_filterPnl.Left, this.Height-_filterPnl.Height-42);
			_filterPnl.SendToBack();
			_filterPnl.Hide(); // initial non visible
			_filterPnl.EnableViewTab = false;
			_filterPnl.FilterButtonClick += new System.EventHandler(this.FilterClick);

			this.Controls.Add(_filterPnl);

			_lbRegExp = new System.Windows.Forms.Label();
			_lbRegExp.Size = new System.Drawing.Size(130,15);
			_lbRegExp.Location = new System.Drawing.Point(this.Width-135,_lblAction.Location.Y);
			_lbRegExp.Font = tpswf.TpsFont.Font10b;
			_lbRegExp.ForeColor = Color.Blue;
			_lbRegExp.Visible = false;
			this.MainPanel.Controls.Add( _lbRegExp);

			_lbActFilter = new System.Windows.Forms.Label();
			_lbActFilter.Size = new System.Drawing.Size(130,15);
			_lbActFilter.Location = new System.Drawing.Point(_lbRegExp.Left-135, _lblAction.Location.Y);
			_lbActFilter.Font = tpswf.TpsFont.Font10b;
			_lbActFilter.ForeColor = Color.Blue;
			_lbActFilter.Text = _tpsRM.GetString("CINSTR_ACTIVEFILTER");
			this.MainPanel.Controls.Add(_lbActFilter);

			_miFilter = new tpswf.MenuItem();
			_miFilter.Image = _tpsRM.GetImage("Filter32.png");
			_miFilter.ImageSelected = _tpsRM.GetImage("Filter32.png");
			_miFilter.Toggle = true;			
			_miFilter.Click += new System.EventHandler(this._miFilter_Click);

			Menu.MenuItems.Add(_miFilter);

			MainPanel.Controls.Add(_lblAction);
			MainPanel.Controls.Add(_listView);
			_lbActFilter.BringToFront();
		}

        #endregion
		
		/// <summary>
		/// Names the list view; only the procedure-call constructor calls this.
		/// </summary>
		void ABBinit() {
			_listView.Name="ChgInstProCalWizLV";
		}

		// load whatever is present in the buffer
		public void Init() {
			// Fills the list with PROC symbols and no name prefix, which the procedure-call
			// constructor does not do on its own.
			try {
				this.loadProcedures(String.Empty);
			} 
			catch (GeneralException eDcle) {
				ExceptionHelp.ReThrowException(this, "Init", eDcle);
			} catch (Exception e) {
				ExceptionHelp.GenerateException(this, "Init", e);
			}
		}


		/// <summary>
		/// Adds one item unless a non-empty expression is given and the upper-cased name does not
		/// start with it. Only the name is upper-cased, so for name myProc the expression MY
		/// matches while my does not. An empty expression adds every name.
		/// </summary>
		void AddItem(string name, object tag, int index, string expression) {

			tpswf.ListViewItem lvItem = null;

			if(expression.Length > 0) {				
				if(name.ToUpper().StartsWith(expression)) {
					lvItem = new tpswf.ListViewItem();	                
				}
			} else {
				lvItem = new tpswf.ListViewItem();	                
			}
			if(lvItem != null) {
				lvItem.Text = name;
				lvItem.Tag = tag;
				lvItem.ImageIndex = index;
				_listView.Items.Add(lvItem);
			}
		}


		/// <summary>
		/// Lists PROC symbols that are neither built in nor installed, global ones first and then
		/// local ones, all with image 0, then sorts them ascending.
		/// </summary>
		private void loadProcedures( string expression ) {

			try {

				// CAUTION: 2048 ->PROC symbol type
				TextPos textPos = new TextPos(0, 0, 0, 0);
				// Old entries are cleared so every call, including a reload from the filter panel,
				// starts from an empty list.
				_listView.Items.Clear();
				_listView.SuspendLayout();

				SymbolInfo[] symbolInfos ;
				SearchPropertiesLimited searchProperties;

				// Load the Global PROC symbols
				//-----------------------------------
				SearchPropertiesLimited.ResetSearchProperties(out searchProperties);
				searchProperties.Types = SymbolType.Proc;
				searchProperties.Builtin = false;
				searchProperties.Installed = false;  
				searchProperties.Method = SymbolSearchMethod.PatternMatching;
				
				// Global pass by pattern matching, scoped to the module's URL.
				symbolInfos = _dclRapid.SearchSymbols(searchProperties, String.Empty, String.Empty, _module.Info.Url);
				foreach (SymbolInfo symbolInfo in symbolInfos) {
					AddItem( symbolInfo.Name, symbolInfo, 0,  expression ); 
				}


				// Local PROC Symbols
				//-----------------------------------
				SearchPropertiesLimited.ResetSearchProperties(out searchProperties);
				// Properties are reset first so nothing from the global pass carries over, and
				// this pass lists only symbols with local visibility.
				searchProperties.Types = SymbolType.Proc;
				searchProperties.Builtin = false;
				searchProperties.Installed = false;  
				searchProperties.LocalVisibility = true;
				searchProperties.GlobalVisibility = false;
				searchProperties.Method = SymbolSearchMethod.ListAll;

				symbolInfos = _dclRapid.SearchSymbols(searchProperties, String.Empty, String.Empty, _module.Info.Url);
				foreach (SymbolInfo symbolInfo in symbolInfos) {
					AddItem( symbolInfo.Name, symbolInfo, 0,  expression ); 
				}

				
				// We are done, sort, and resume normal
				_listView.Sorting = tpswf.SortOrder.Ascending ;
				_listView.Sort();
				_listView.ResumeLayout();
				
			} catch (GeneralException eDcle) {
				ExceptionHelp.ReThrowException(this, "loadProcedures", 
					eDcle);
			} catch (Exception e) {
				ExceptionHelp.GenerateException(this, "loadProcedures", 
					e);
			}
		}

		protected void loadSymbols() {
			loadSymbols( String.Empty);
		}

		/// <summary>
		/// Lists symbols of the _filter type with image 1, global search first and then local, and
		/// sorts with the list's current sort order.
		/// </summary>
		protected void loadSymbols( string expression ) { 

			try{

				_listView.Items.Clear();
				_listView.SuspendLayout();
				SearchPropertiesLimited searchProperties;

				// Load the GLOBAL symbols of the filter type
				//-----------------------------------
				SearchPropertiesLimited.ResetSearchProperties(out searchProperties);
				searchProperties.Types = _filter;
				searchProperties.Method = SymbolSearchMethod.PatternMatching;

				RobSymbolDynamic[] globalSymbols = _dclRapid.SearchSymbolsAndGetProperties(searchProperties, 
					String.Empty, String.Empty, _module.Info.Url);
				foreach (RobSymbolDynamic robSymbolDynamic in globalSymbols) {
					AddItem( robSymbolDynamic.Name, robSymbolDynamic, 1,  expression ); 
				}


				// Load the LOCAL symbols of the filter type
				//-----------------------------------
				searchProperties.Method = SymbolSearchMethod.ListAll;
				// The second pass reuses the first pass's properties, so Types stays _filter and
				// only the method and global visibility change.
				searchProperties.GlobalVisibility = false;

				RobSymbolDynamic[] localSymbols = _dclRapid.SearchSymbolsAndGetProperties(searchProperties, 
					String.Empty, String.Empty, _module.Info.Url);
				foreach (RobSymbolDynamic robSymbolDynamic in localSymbols) {
					AddItem( robSymbolDynamic.Name, robSymbolDynamic, 1,  expression ); 
				}

				// The no-label message appears only for an unfiltered label listing that found
				// nothing; an empty result under a name prefix stays silent.
				if(_listView.Items.Count == 0 && _filter == SymbolType.Label && expression.Length == 0) {
					tpswf.GTPUMessageBox.Show(this, null, _tpsRM.GetString("CHANGEINSTR_TXT_NOLABELFOUNDMSG"),
						MessageBoxIcon.Hand,MessageBoxButtons.OK);
				} 
				
				// We are done, sort, and resume normal
				_listView.Sort();
				_listView.ResumeLayout();

				
			} catch (GeneralException eDcle) {
				ExceptionHelp.ReThrowException(this, "loadSymbols", 
					eDcle);
			} catch (Exception e) {
				ExceptionHelp.GenerateException(this, "loadSymbols", 
					e);
			}
		}

		private void InitMasterDlg() {

			try {
				// Both constructors get the same caption.
				Text = _tpsRM.GetString("CHANGEINSTR_TXT_ADDPROCCALLWIZCAPTION");
			} 
			catch (Exception e) {
				ExceptionHelp.GenerateException(this, "InitMasterDlg", e);
			}
		}
		

		private void ListView_ItemActivate(object sender, EventArgs e) {

			try {
				// An activation with no selected item changes nothing and leaves the action item
				// as it was.
				if (_listView.SelectedItem != null) {

					// Reference, label and trap entries are inserted by name as they stand; other
					// types get an instruction template generated for the routine.
					if (_filter != SymbolType.Reference && _filter != SymbolType.Label && _filter != SymbolType.Trap) {
						SymbolInfo symbolInfo = (SymbolInfo)_listView.SelectedItem.Tag;
						// The first text of a generated template becomes the statement; if no
						// template comes back, the bare routine name is used.
						TextCollection textCollection = _module.GenerateInstructionTemplate(symbolInfo.Name, _selectedText);
						if (textCollection != null && textCollection.Count > 0) {
							_statementText = textCollection[0].Text;
						} else {
							_statementText = symbolInfo.Name;
						}
					} else {
						_statementText = _listView.SelectedItem.Text;
					}

					ActionItem.Enabled = true;
				}

			} catch (GeneralException eDcle) {
				// A too-many-parameters error shows its own message and disables the action item
				// before the common handling below, which runs for every GeneralException.
				if (eDcle.HResult == E_DCL_MAXPARA) {
					tpswf.GTPUMessageBox.Show(this, null, _tpsRM.GetString("CHANGEINSTR_TXT_ADDPROCCALLWIZTOOMANYARGS"),
												_tpsRM.GetString("CHANGEINSTR_TXT_ADDPROCCALLWIZERRCAPTION"),
												MessageBoxIcon.Hand, MessageBoxButtons.OK);

					ActionItem.Enabled = false;
				}
				ExceptionHelp.HandleException(this, "ListView_ItemActivate", eDcle);
			} catch (Exception ex) {
				ExceptionHelp.GenerateException(this, "ListView_ItemActivate", ex);
			}

		}

		private void _miFilter_Click(object sender, System.EventArgs e) {
			try{
				// The pressed state of the toggle menu item decides whether the filter panel is
				// shown in front or hidden behind.
				if(_miFilter.Pressed){
					_filterPnl.Show();
					_filterPnl.BringToFront();
				} else {				
					_filterPnl.SendToBack();
					_filterPnl.Hide();
				}
			} catch(Exception ex) {
				ExceptionHelp.HandleException(this,"_miFilter_Click",ex);
			}
		}

		private void FilterClick(object sender , System.EventArgs e) {
			try {
				OnFilter();
			} catch(Exception ex) {
				ExceptionHelp.HandleException(this,"FilterClick",ex);
			}
		}

		/// <summary>
		/// Reloads the list with the panel's filter string as a name prefix and shows that string
		/// in _lbRegExp only when it is not empty. An undefined _filter reloads procedures; any
		/// other value reloads symbols.
		/// </summary>
		private void OnFilter( ) {
			try {
				try{
					Cursor.Current = Cursors.WaitCursor;

					string	s = _filterPnl.FilterString;
				
					_lbRegExp.Text = s;
					if(s.Length > 0) {
						_lbRegExp.Visible = true;						
						_lbRegExp.BringToFront();
					} else {
						_lbRegExp.Visible = false;
					}
					if(_filter != SymbolType.Undefined) {
						loadSymbols(s);
					} else {
						loadProcedures(s);
					}

				} catch(GeneralException eDcle) {
					ExceptionHelp.ReThrowException(this, "OnFilter", eDcle);
				} catch(Exception exc) {
					ExceptionHelp.GenerateException(this, "OnFilter", exc);
				}
			} finally {
				// Runs even when the inner handlers rethrow, so the wait cursor is always reset.
				Cursor.Current = Cursors.Default;
			}
		}
	} // TpsCtrlProcCallWizard
}
