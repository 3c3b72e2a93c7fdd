/*
 * Lists RAPID data type names from a RapidDataBrowser so the user can pick one, which is read back
 * as a name through DataType or as a symbol URL through DataTypeUrl. Three views (used, all and
 * preferred) are chosen with checked View menu items. FillData reads which item is checked and
 * rebuilds the list from the matching array, fetching that array from the browser the first time
 * it is needed. ShowMe must run before the dialog is shown so the list is filled, and the
 * preferred overload builds its array first and switches to that view when any name matched. The
 * action item stays disabled until a list item is activated.
 */
using System;
using System.Windows.Forms;
using Forms = System.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;


namespace DRAVEVIO.Robotics.Tps.Controls
{
	internal class TpsCtrlChangeDataType :  GTPUMasterDialog
	{
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _lvDataTypes;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miView;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miViewUsed;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miViewAll;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miViewPreferred;
		private TpsResourceManager _tpsRM;

		private RapidDataBrowser _rdBrowser;

        /// <summary>
        /// Each array caches one view's result and is reused while it holds at least one entry, so
        /// switching views back and forth does not query the browser again; an empty result is
        /// fetched again on every fill.
        /// </summary>
        private SymbolInfo[] _prefDataTypesList = null;
		private SymbolInfo[] _allDataTypesList = null;
		private SymbolInfo[] _usedDataTypesList = null;

		public TpsCtrlChangeDataType(RapidDataBrowser rdBrowser) : this(rdBrowser, false)
		{
		}

		public TpsCtrlChangeDataType(RapidDataBrowser rdBrowser, bool viewAll) : this(rdBrowser, viewAll, string.Empty)
		{
		}

		/// <summary>
		/// When empty, the full type list is fetched under "RAPID" instead of under this scope.
		/// </summary>
		private string _scopeUrl = string.Empty;

		public TpsCtrlChangeDataType(RapidDataBrowser rdBrowser, bool viewAll, string scopeUrl)
		{
			try
			{
				_tpsRM = new TpsResourceManager();

                _rdBrowser = rdBrowser;

				_scopeUrl = scopeUrl;
				// InitializeComponent creates the list view and menu items, so it must run before
				// the size and check marks below are set, or those lines hit null fields.
				InitializeComponent();
				ABBinit();

                // Together with the location (0, -1) set in InitializeComponent, the extra 2
                // pixels let the list run one pixel past the panel at both the top (-1) and the
                // bottom (Height + 1).
                _lvDataTypes.Size = new Size(MainPanel.Width, MainPanel.Height+2);

                // This overrides the default set in InitializeComponent, where Used is the checked
                // view.
                if (viewAll)
				{
					_miViewAll.Checked = true;
					_miViewUsed.Checked = false;
                    _miViewPreferred.Checked = false;
				}

				this.Name = "ChgInstChgDataType";
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlChangeDataType", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlChangeDataType", ex);
			}
		}

		/// <summary>
		/// Builds three equal columns, each a third of the dialog width. Only All and Used go into
		/// the View menu here; Preferred is created and wired but is added only by the ShowMe
		/// overload that receives preferred types. Used starts checked, so a plain ShowMe fills the
		/// list with used types.
		/// </summary>
		private void InitializeComponent()
		{
			// Initialize components

			//  _lvDataTypes
			_lvDataTypes = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
			_miView = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			_miViewUsed = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			_miViewAll = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			_miViewPreferred = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			_lvDataTypes.Location = new Point(0, -1);
			_lvDataTypes.View = Forms.View.SmallIcon;
			_lvDataTypes.ForeColor = Color.Green;
            _lvDataTypes.ShowNumberOfItems = true;
            _lvDataTypes.ShowSelection = true;
			_lvDataTypes.Sorting = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder.None;
			_lvDataTypes.SelectionEnabledOverScrollbuttons = true;

			_lvDataTypes.Columns.Add(string.Empty, this.Width/3, HorizontalAlignment.Left);
			_lvDataTypes.Columns.Add(string.Empty, this.Width/3, HorizontalAlignment.Left);
			_lvDataTypes.Columns.Add(string.Empty, this.Width/3, HorizontalAlignment.Left);

			_lvDataTypes.ItemActivate += new EventHandler(_lvDataTypes_ItemActivate);
			// Add components

			// Add _miView Items
			_miView.Text = _tpsRM.GetString("VIEWRDA_TXT_CMDVIEW");
			_miView.MenuItems.Add(_miViewAll);
			_miView.MenuItems.Add(_miViewUsed);

			_miViewAll.Text = _tpsRM.GetString("VIEWRDA_TXT_ALLDATATYPES");
			_miViewAll.Click += new EventHandler(_miViewAll_Click);

			_miViewUsed.Text = _tpsRM.GetString("VIEWRDA_TXT_USEDDATATYPES");
			_miViewUsed.Checked = true;
			_miViewUsed.Click += new EventHandler(_miViewUsed_Click);

            _miViewPreferred.Text = _tpsRM.GetString("VIEWRDA_TXT_PREFDATATYPES");
            _miViewPreferred.Click += new EventHandler(_miViewPreferred_Click);

			// Add controls to controls

			this.MainPanel.Controls.Add(_lvDataTypes);

			// Set menu
			this.Menu = new MainMenu();
			this.Menu.MenuItems.Add(_miView);

            this.ActionItemEnabled = true;
			this.CancelItemEnabled = true;
			this.ActionItem.Enabled = false;
        }

		private void ABBinit()
		{
			this.Name = "ChgInstChgDataTypeLV";
		}

		/// <summary>
		/// The getter returns the selected item's text, or an empty string when nothing is
		/// selected. The setter selects the first item with exactly that text and scrolls to it,
		/// and leaves the selection unchanged when no item matches. Because ShowMe clears and
		/// refills the items, a value set before ShowMe has no effect.
		/// </summary>
		public string DataType
		{
			get
			{
				string ret = string.Empty;

				try
				{
					ListViewItem item = _lvDataTypes.SelectedItem;
					if (item != null)
					{
						ret = item.Text;
					}
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "get_DataType", ex);
				}

				return ret;
			}
			set
			{
				try
				{
					foreach (ListViewItem lvItem in this._lvDataTypes.Items)
					{
						if (lvItem.Text == value)
						{
							lvItem.Selected = true;
							_lvDataTypes.EnsureVisible(lvItem.Index);
							break;
						}
					}
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "set_DataType", ex);
				}
			}
		}

		public string DataTypeUrl
		{
			get
			{
				string ret = string.Empty;

				try
				{
					ListViewItem item = _lvDataTypes.SelectedItem;
					if (item != null)
					{
						// FillData stores each item's SymbolInfo in its Tag, so the URL comes from
						// the same symbol whose name is shown.
						ret = ((SymbolInfo) item.Tag).SymbolUrl;
					}
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "get_DataTypeUrl", ex);
				}

				return ret;
			}
		}

		public void ShowMe(Control newParent)
		{
			try
			{
				// The list is filled before the base dialog is shown, so it is already populated
				// when it appears.
				FillData();
				base.ShowMe(newParent);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "ShowMe", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ShowMe", ex);
			}
		}

        /// <summary>
        /// Preferred types are matched by name against the full type list, which is loaded here if
        /// it was not loaded yet; a preferred name with no match is left out.
        /// </summary>
        public void ShowMe(Control newParent, PreferableDataType[] prefDataTypes)
        {
            try
            {
                // A null or empty array skips all of this, and the dialog opens in whichever view
                // is already checked.
                if ((prefDataTypes != null) && (prefDataTypes.Length > 0))
                {
                    // The array is sized to match prefDataTypes so that slot i holds the match for
                    // name i. For example, the names num, xyz and bool, where xyz is unknown, give
                    // [num, null, bool], and the filter below turns this into [num, bool].
                    _prefDataTypesList = new SymbolInfo[prefDataTypes.Length];
                    
                    if (this._allDataTypesList == null || this._allDataTypesList.Length <= 0)
                    {
                        if (_scopeUrl != string.Empty)
						{
                            _allDataTypesList = _rdBrowser.GetDataTypes(_scopeUrl);
                        }
                        else 
                        {
                            _allDataTypesList = _rdBrowser.GetDataTypes("RAPID");
                        }
                    }

                    // A name listed twice is matched twice, so the same SymbolInfo then appears
                    // twice in the preferred view.
                    for (int i = 0; i < prefDataTypes.Length; i++)
                    {
                        foreach (SymbolInfo info in _allDataTypesList)
                        {
                            if (info.Name == prefDataTypes[i].Name)
                            {
                                _prefDataTypesList[i] = info;
                                break;
                            }
                        }
                    }
                    // FindAll keeps the order of the preferred names and drops only the slots that
                    // found no match.
                    _prefDataTypesList = Array.FindAll(_prefDataTypesList, info => info != null);

                    // When some preferred name was found, the preferred view is added to the menu
                    // and made the checked view.
                    if (_prefDataTypesList.Length > 0)
                    {
                        _miView.MenuItems.Add(this._miViewPreferred);
                        _miViewAll.Checked = false;
                        _miViewUsed.Checked = false;
                        _miViewPreferred.Checked = true;
                    }
                }
                ShowMe(newParent);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "ShowMe", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowMe", ex);
            }
        }

		/// <summary>
		/// FillData saves the current selection by name before clearing the list. After a view
		/// switch, the same type is selected again if the new view contains it.
		/// </summary>
		private void FillData()
		{
			try
			{
                 string lastDataType = this.DataType;

                _lvDataTypes.Items.Clear();

				SymbolInfo[] dataList;

                // The checks go Preferred, then All, then Used, so if more than one item were
                // checked, the earlier one in that order would decide the view.
                if (_miViewPreferred.Checked)
                {
                    dataList = this._prefDataTypesList;
                }
                else if (_miViewAll.Checked)
				{
					if (this._allDataTypesList == null || this._allDataTypesList.Length <= 0)
					{
						if (_scopeUrl != string.Empty)
						{
							this._allDataTypesList = _rdBrowser.GetDataTypes(_scopeUrl);
						}
						else
						{
							this._allDataTypesList = _rdBrowser.GetDataTypes("RAPID");
						}
					}

					dataList = this._allDataTypesList;
				}
				else
				{
					if (this._usedDataTypesList == null || this._usedDataTypesList.Length <= 0)
					{                        
						// Used types come from GetUsedDataTypes, which is called without the scope
						// URL.
						this._usedDataTypesList = _rdBrowser.GetUsedDataTypes();
					}  

					dataList = this._usedDataTypesList;
				}

				foreach (SymbolInfo symInfo in dataList)
				{
					ListViewItem item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(symInfo.Name);
					item.Tag = symInfo;
					this._lvDataTypes.Items.Add(item);

                    if (symInfo.Name == lastDataType)
					{
						item.Selected = true;
					}
				}

                _lvDataTypes.Sort();

                // SelectedIndex is -1 when the saved name was not found in the new list, so there
                // is nothing to scroll to.
                if (_lvDataTypes.SelectedIndex > -1)
                {
                    _lvDataTypes.EnsureVisible(_lvDataTypes.SelectedIndex);
                }
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "FillData", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "FillData", ex);
			}
		}
		#region Eventhandlers
		/// <summary>
		/// Each view handler checks its own item and unchecks the other two, so that FillData sees
		/// exactly one view selected.
		/// </summary>
		private void _miViewAll_Click(object sender, EventArgs e)
		{
			try
			{
				_miViewAll.Checked = true;
				_miViewUsed.Checked = false;
                _miViewPreferred.Checked = false;
				FillData();
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_miViewAll_Click", ex);
			}
		}

		private void _miViewUsed_Click(object sender, EventArgs e)
		{
			try
			{
				_miViewUsed.Checked = true;
				_miViewAll.Checked = false;
                _miViewPreferred.Checked = false;
				FillData();
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_miViewUsed_Click", ex);
			}
		}

        private void _miViewPreferred_Click(object sender, EventArgs e)
        {
            try
            {
                _miViewUsed.Checked = false;
                _miViewAll.Checked = false;
                _miViewPreferred.Checked = true;
                FillData();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_miViewPreferred_Click", ex);
            }
        }

		private void _lvDataTypes_ItemActivate(object sender, EventArgs e)
		{
			try
			{
				// Only activating an item enables the action item, and nothing in this class
				// disables it again afterwards.
				this.ActionItem.Enabled = true;
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_lvDataTypes_ItemActivate", ex);
			}
		}
		#endregion Eventhandlers
    }
}
