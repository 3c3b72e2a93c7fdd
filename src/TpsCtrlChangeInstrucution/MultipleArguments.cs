/*
 * Shows a dialog that lists an instruction's arguments, each with a visible or hidden status, and
 * lets the user make the selected argument visible or hide it through two menu commands. The
 * constructor builds the list view, header labels and menu, then passes the argument array to
 * InitArgArr, which fills the list and selects the first row. Each row's Tag holds its
 * InstructionParameter, so the menu handlers change the Visible flag on the caller's own objects
 * and then rebuild the rows through UpdateArgumentList. The Show and Hide enablement is kept in
 * step with the selected argument's Visible flag.
 */
using System;
using System.Collections;
using System.Resources;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using System.Text;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Dcl;


namespace DRAVEVIO.Robotics.Tps.Controls.TpsCtrlChangeInstrucution 
{
    ///<exclude/>  
    internal class MultipleArguments : Tps.Windows.Forms.GTPUMasterDialog_Input1
    {
        private Tps.Windows.Forms.ListView _listView;
        private Tps.Windows.Forms.ColumnHeader _col1;
        private Tps.Windows.Forms.ColumnHeader _col2;
        private Tps.Windows.Forms.MenuItem _miShow, _miHide;
        private TpsResourceManager _tpsRM;
        /// <summary>
        /// The array reference passed in by the caller, not a copy, so Visible changes made here
        /// are seen through the caller's array.
        /// </summary>
        private InstructionParameter[] _argumentArr;

        /// <summary>
        /// Optional filter keyed by argument name. A name absent from the table is listed. A name
        /// present is listed only when its value, cast to bool, is true. Null turns filtering off.
        /// </summary>
        private Hashtable _custAttr;

        /// <summary>
        /// Taken from TpsCtrlChangeInstruction.RapidFont and applied to the list view.
        /// </summary>
        private System.Drawing.Font _font;
        ///<exclude/>  
        public MultipleArguments(string currentDataType, InstructionParameter[] argArr, Hashtable custAttr)
        {
            try
            {
                // The resource manager and font must exist before InitializeComponent, because it
                // reads both for the column texts and the list view font.
                _tpsRM = new TpsResourceManager();
                _font = TpsCtrlChangeInstruction.RapidFont;

                InitializeComponent();

                // Uses _listView, so it must run after InitializeComponent.
                ABBinit();

                //Inits the mastediloge part
                InitMasterDlg();

                // The caller's data type string is shown as the current item.
                LabelItem.Text = currentDataType;

                _custAttr = custAttr;

                //Menu Item
                _miShow = new Tps.Windows.Forms.MenuItem();
                _miShow.Text = _tpsRM.GetString("CINSTR_SHOW");
                _miShow.Click += new EventHandler(_miShow_pressed);
                // Both commands start disabled. The selection handler enables one of them once a
                // row is selected.
                _miShow.Enabled = false;
                _miHide = new Tps.Windows.Forms.MenuItem();
                _miHide.Text = _tpsRM.GetString("CINSTR_HIDE");
                _miHide.Click += new EventHandler(_miHide_pressed);
                _miHide.Enabled = false;

                ActionItemEnabled = true;
                ActionItem.Text = _tpsRM.GetString("CINSTR_CLOSE");

                //Menu 
                Menu = new Tps.Windows.Forms.MainMenu();
                Menu.MenuItems.Add(_miShow);
                Menu.MenuItems.Add(_miHide);

                // Must come after the menu items are created, because it runs the selection
                // handler, which sets their Enabled flags.
                InitArgArr(argArr);

                this.Name = "ChgInstMltArg";
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "MultipleArguments", e);
            }
        }
        ///<exclude/>  
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Base disposal runs only while the control is not yet disposed, so a repeated
                // call does nothing.
                if (!this.IsDisposed)
                {
                    base.Dispose(disposing);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }
        }

        private void InitializeComponent()
        {
            //Columns
            _col1 = new Tps.Windows.Forms.ColumnHeader();
            _col1.Width = 370;
            _col1.Text = _tpsRM.GetString("CINSTR_ARGUMENT");
            _col2 = new Tps.Windows.Forms.ColumnHeader();
            _col2.Width = 266;
            _col2.Text = _tpsRM.GetString("CINSTR_STATUS");

            //ListView
            _listView = new Tps.Windows.Forms.ListView();
            _listView.Location = new System.Drawing.Point(2, -1);
            _listView.Size = new System.Drawing.Size(636, 224);
            _listView.ShowNumberOfItems = true;
            _listView.Columns.Add(_col1);
            _listView.Columns.Add(_col2);
            _listView.View = System.Windows.Forms.View.Details;
            _listView.ShowSelection = true;
            _listView.Font = _font;
            _listView.ForeColor = System.Drawing.Color.DarkGreen;
            _listView.ItemActivate += new EventHandler(_listView_ItemActivated);
            MainPanel.Controls.Add(_listView);
        }

        private void ABBinit()
        {
            _listView.Name = "ChgInstMltArgLV";
        }

        private void InitArgArr(InstructionParameter[] argArr)
        {
            try
            {
                _argumentArr = argArr;

                UpdateArgumentList();
                // With no rows, nothing is selected and both commands stay disabled.
                if (_listView.Items.Count > 0)
                {
                    _listView.SelectedIndex = 0;
                    // Calls the activation handler directly, so the menu matches the first
                    // argument without any user input.
                    _listView_ItemActivated(_listView, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "InitArgArr", e);
            }
        }

        private void InitMasterDlg()
        {
            try
            {
                this.Icon = _tpsRM.GetImage("tpu-rapidEditor16.png");
                this.Text = _tpsRM.GetString("CINSTR_MULTIARGS_CAPTION");
                LabelDescription.Text = "";
                LabelItemType.Text = _tpsRM.GetString("CINSTR_CARG_CURRARG");
                LabelAction.Text = _tpsRM.GetString("CINSTR_MULTIARGS_ACTION");
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "InitMasterDlg", e);
            }
        }

        //Selectet item in ListView
        private void _listView_ItemActivated(object sender, EventArgs e)
        {
            try
            {
                //When an argument is selected the enabling/disablimg of the menu-
                //commands is defined
                if ((((InstructionParameter)_listView.SelectedItem.Tag)).Visible)
                {
                    _miShow.Enabled = false;
                    _miHide.Enabled = true;
                }
                else
                {
                    _miShow.Enabled = true;
                    _miHide.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_listView_ItemActivated", ex);
            }
        }

        //Show-commad
        private void _miShow_pressed(object sender, EventArgs e)
        {
            try
            {
                //Set all the arguments invisible
                for (int i = 0; i < _argumentArr.Length; i++)
                {
                    _argumentArr[i].Visible = false;
                }

                //Change the selected argument to Visible
                ((InstructionParameter)_listView.SelectedItem.Tag).Visible = true;

                //Adjust the show and hide-buttons;
                AdjustShowHideCmdButtons(false);

                // Rebuilds the rows so the status column shows the new flags.
                UpdateArgumentList();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_miShow_pressed", ex);
            }
        }

        //Hide-command
        private void _miHide_pressed(object sender, System.EventArgs e)
        {
            try
            {
                ((InstructionParameter)_listView.SelectedItem.Tag).Visible = false;
                //Adjust the show and hide-buttons;
                AdjustShowHideCmdButtons(true);
                UpdateArgumentList();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_miHide_pressed", ex);
            }
        }

        /// <summary>
        /// true gives Show on and Hide off, false gives the reverse, so exactly one of the two
        /// commands is enabled afterwards.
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
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "AdjustShowHideCmdButtons", ex);
            }
        }

        private void UpdateArgumentList()
        {
            try
            {
                int selectedIndex = -1;
                string strArg = string.Empty;
                string strStatus = string.Empty;
                string name = string.Empty;
                bool visible = true;

                //Stores the selected item
                selectedIndex = _listView.SelectedIndex;

                _listView.Items.Clear();
                Tps.Windows.Forms.ListViewItem li;
                foreach (InstructionParameter param in _argumentArr)
                {
                    visible = false;
                    if (param.Visible)
                    {
                        visible = true;
                    }

                    //Name of the argument
                    name = param.Name;
                    // Optional arguments get a leading backslash, so an optional argument named
                    // Speed is listed as \Speed.
                    if (!param.Required)
                    {
                        name = "\\" + name;
                    }


                    if (visible)
                    {
                        strArg = name;
                        strStatus = _tpsRM.GetString("CINSTR_VISIBLE");
                    }
                    else
                    {
                        strArg = name;
                        strStatus = _tpsRM.GetString("CINSTR_HIDDEN");
                    }

                    if (_custAttr != null)
                    {
                        // A name missing from the table counts as true and is listed. A present
                        // entry is unboxed to bool, so an entry X = false leaves argument X out of
                        // the list while it stays in _argumentArr.
                        if ((_custAttr.Contains(param.Name)) ? (bool)_custAttr[param.Name] : true)
                        {
                            //Create item
                            li = new Tps.Windows.Forms.ListViewItem(strArg);
                            li.SubItems.Add(strStatus);

                            //Store the argument
                            li.Tag = param;

                            //Add item
                            _listView.Items.Add(li);
                        }
                    }
                    else
                    {
                        //Create item
                        li = new Tps.Windows.Forms.ListViewItem(strArg);
                        li.SubItems.Add(strStatus);

                        //Store the argument
                        li.Tag = param;

                        //Add item
                        _listView.Items.Add(li);
                    }

                    //Variables is set at to prepare for the next item
                    strArg = string.Empty;
                    strStatus = string.Empty;
                    name = string.Empty;
                }
                // -1 means nothing was selected before the rebuild, so no selection is restored.
                if (selectedIndex > -1)
                {
                    //The selected item is stored
                    _listView.SelectedIndex = selectedIndex;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "UpdateArgumentList", e);
            }
        }
    }
}
