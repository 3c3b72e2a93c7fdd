/*
 * Lets the user change one argument of an instruction. The constructor builds the argument viewer
 * from the visible parameters, makes the parameter at the given index current in _parameter and
 * seeds the filter. ShowMeOverride then fills the browser of candidate symbols and functions,
 * asking first when more than 500 items match. Tapping a viewer item makes its parameter current
 * and refreshes limits, filter, menus and browser. Browser picks, the text pad, the numeric pad
 * and the expression editor write values through ChangeValueOfArgumentViewerSelection, which
 * rebuilds the viewer and enables the action item. Every symbol search is anchored at
 * _tpSearchBase, and filter strings are stored per task and parameter name in the system settings.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using TPS = DRAVEVIO.Robotics.Tps.Resources;
using System.Collections;
using TAB = DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Settings;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// TpsCtrlChangeArgument
	///
	/// This class is a usercontrol that represents a virtual instruction.
	/// In this class all rapid data is searched, entered, changed and then exited.
	/// </summary>
	public class TpsCtrlChangeArgument : TpsCtrlArgumentBase
	{
        /// <summary>
        /// Property name under which a filter string is stored in the settings. The section is
        /// _SETTINGID plus the parameter name, so each task and parameter keeps its own filter.
        /// </summary>
        private const string    _FILTERSTRING = "FilterString";
		/// <summary>
		/// Item-count threshold. Above 500 matching symbols, a Yes/No question is shown before the
		/// browser is filled, from the filter button, ShowMeOverride and an argument tap.
		/// _initFilter and _updateFilter then seed a one-letter filter from the current value.
		/// </summary>
		private const int		_FILTERBREAKPOINT = 500;
	    private TAB.MenuItem   _miFilter;
		private TAB.MenuItem    _miEdit;
		private TAB.MenuItem    _miInsertExpression;
        private TAB.MenuItem    _miABC;
	    private TAB.MenuItem	_miChangeDataType;
	    private TAB.MenuItem    _miOptArgs;
        /// <summary>
        /// Routine that encloses _tpSearchBase. GetSurroundingRoutine loads it on first use and
        /// reuses it afterwards; nothing in this class resets it.
        /// </summary>
        private SymbolInfo      _siOfSurroundingRout = null;
		private InstructionInfo _instructionInfo = null;
        private InstructionParameter _parameter  = null;
		/// <summary>
		/// Parameter of the last tapped viewer item. ArgumentViewer_argumentClicked sets it, and
		/// UpdateNewArgument makes it current again after the many-items question.
		/// </summary>
		private InstructionParameter _tmpParam	 = null;
		private Instruction _currentInstruction  = null;
		/// <summary>
		/// Parameter symbols of the routine that has the instruction's name, loaded on demand by
		/// GetParameterProperty. It stays null when no routine is found, so the lookup is tried
		/// again on the next call.
		/// </summary>
		private SymbolInfo[] _routineParametersInfo = null;
		/// <summary>
		/// Separate TextPos built from the instruction's span, used as the start point of every
		/// symbol search. RapidDataAdd_Closed shifts its rows after a declaration is inserted, and
		/// _currentTextPos is left as it was.
		/// </summary>
		private TextPos _tpSearchBase 			= null;
		/// <summary>
		/// Statement extent of the surrounding routine, recorded just before the new-data dialog
		/// opens. RapidDataAdd_Closed compares its start row with the extent afterwards to find how
		/// far the instruction moved.
		/// </summary>
		private TextPos _tpPrevStmtExt 			= null;
        TextPos _currentTextPos	;
        private System.Collections.ArrayList _declarationTexts = new System.Collections.ArrayList();
        private bool  _declarationsNeeded;
        /// <summary>
        /// Viewer index to fall back to when a switch or an optional-argument label is tapped, or
        /// when the many-items question is declined. It stays -1 until InitArgumentViewer sets it.
        /// </summary>
        private int _previousSelectionIndex = -1;
        /// <summary>
        /// Viewer text saved just before a value is written that may open the expression editor.
        /// TpsCtrlExpression_Closed writes it back if the editor is cancelled. It is cleared when
        /// no editor opens and after the editor closes.
        /// </summary>
        private string _restoreOnExpCancelText = string.Empty;
        private RapidDataBrowser _rdBrowser = null;
        private ExpressionParser     _expParser = null;
        private TpsCtrlFilterPanel   _filterPnl = null;
        /// <summary>
        /// Settings section prefix. The constructor appends the task name and a space. With a task
        /// named T1 and a parameter named ToPoint, the section becomes "ChangeArgument T1 ToPoint".
        /// </summary>
        private string _SETTINGID = "ChangeArgument ";
        private DRAVEVIO.Robotics.Tps.Settings.TpsFPSystemSettings _fpSystemSetting = null;
        private Label _lbActFilter = null;
        private TAB.TpsLabel _lbRegExp = null;
        /// <summary>
        /// Set by CheckRange after every value change. While it is true, ActionItem_Click shows a
        /// message and does not pass the click on to the base class.
        /// </summary>
        private bool _bOutOfRange = false;

        /// <summary>
        /// Flag indicating if the calling control should do any declarations.
        /// </summary>
        public bool DeclarationsNeeded
        {
            get
            {
                return _declarationsNeeded;
            }
        }

        /// <summary>
        /// return _declarationTexts;
        /// </summary>
        public string[] DeclarationTexts
        {
            get
            {
                string[] result = null;
                try
                {
                    // ArrayList.ToArray(Type) copies the list into a new string array. An element
                    // that is not a string raises InvalidCastException, which is reported through
                    // GenerateException, and the getter then returns null.
                    result = (string[])_declarationTexts.ToArray( typeof(string) );
                }
                catch (System.Exception ex)
                {
                    ExceptionHelp.GenerateException (this, "get_DeclarationTexts", ex);
                }
                return result;
            }
        }

        /// <summary>
        ///     provides read-only access to the instructionInfo.
        /// 
		/// return _instructionInfo;
        /// </summary>
        public InstructionInfo InstructionInfo
        {
            get
            {
                return _instructionInfo;
            }
        }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="textPos">TextPos for span of the instruction to change.</param>
		/// <param name="index">Indexer.</param>
		/// <param name="instructionInfo">InstructionInfo that contains information about the instruction.</param>
		/// <param name="module">The current module.</param>
		public TpsCtrlChangeArgument(TextPos textPos, int index, InstructionInfo instructionInfo, Module module) : base(textPos, null, module)
		{
			try
			{
                // Appending the task name makes the stored filter strings separate for each task.
                _SETTINGID = _SETTINGID + module.Info.TaskInfo.Name + " ";
                _instructionInfo = instructionInfo;
                _currentTextPos = textPos;
                // A new TextPos with the same module and span, so that row shifts on the search
                // base leave _currentTextPos unchanged.
                _tpSearchBase = new TextPos(_currentTextPos.ModuleInfo, _currentTextPos.StartRow, 
					_currentTextPos.StartColumn, _currentTextPos.EndRow, _currentTextPos.EndColumn);
				_currentInstruction = new Instruction(instructionInfo, module);
				_fpSystemSetting = new TpsFPSystemSettings ( System.String.Empty );
				// The order matters. InitializeComponent creates the filter panel, labels and menu
				// items that InitArgumentViewer and _initFilter write to, so it must run before
				// them.
				InitMasterDlg();
				InitializeComponent();
				// The viewer counts the instruction name as argument 0, while GetArgument takes a
				// zero-based index over visible parameters. With index 0, the viewer selects its
				// argument 1 and _parameter becomes the first visible parameter.
				InitArgumentViewer(index + 1);
				_parameter = GetArgument(index);
				LabelItem.Text = _parameter.Name;
                // Needs _parameter, so it runs after GetArgument. It decides the starting filter
                // from the stored string, the metadata and the item count.
                _initFilter();
                // Stays disabled until a value is written through
                // ChangeValueOfArgumentViewerSelection or the optional-argument dialog changes a
                // parameter's visibility.
                base.ActionItem.Enabled = false;
                this.Name = "ChgInstChgArg";
            }
			catch (GeneralException ge)
			{
				// The partly built control is disposed before the error is passed on, so a failed
				// constructor leaves no live child controls.
				base.Dispose();
				ExceptionHelp.ReThrowException(this, "TpsCtrlChangeArgument", ge);
			}
			catch(System.Exception ex)
			{
				base.Dispose();
				ExceptionHelp.GenerateException(this, "TpsCtrlChangeArgument", ex);
			}
		}

        /// <summary>
        /// Dispose is called from Form.Dispose, Form.Close, and Form.Finalize.
        /// 
        /// Free all local resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Guards against a second dispose. Child controls are disposed only when disposing
                // is true, and the base dispose runs last.
                if (!base.IsDisposed)
                {
                    if (disposing)
                    {
                        if (_rdBrowser != null)
                        {
                            _rdBrowser.Dispose();
                        }
                        _rdBrowser = null;
                        if (_filterPnl != null)
                        {
                            _filterPnl.Dispose();
                        }
                        _filterPnl = null;
                        if (_lbActFilter != null)
                        {
                            _lbActFilter.Dispose();
                        }
                        _lbActFilter = null;
                        if (_lbRegExp != null)
                        {
                            _lbRegExp.Dispose();
                        }
                        _lbRegExp = null;
                        if (_expParser != null)
                        {
                            _expParser.Dispose();
                        }
                        _expParser = null;
                        // The instruction reference is dropped without being disposed.
                        _currentInstruction = null;
                    }
                    // after free resources
                    base.Dispose(disposing);
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "Dispose", ge);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }                  

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
            _filterPnl = new TpsCtrlFilterPanel();
            _filterPnl.Location = new Point(_filterPnl.Left, this.Height - _filterPnl.Height - 43);
            _filterPnl.SendToBack();
            _filterPnl.Hide();
            _filterPnl.EnableViewTab = false;
            _filterPnl.FilterButtonClick +=new EventHandler(_filterPnl_FilterButtonClick);

            this.Controls.Add( _filterPnl );
		    _lbRegExp = new TAB.TpsLabel();
		    _lbRegExp.Size = new Size (130, 15);
		    _lbRegExp.Location = new Point (InfoPanel.Width - 135, 32);
            _lbRegExp.Font = TAB.TpsFont.Font10b;
		    _lbRegExp.ForeColor = Color.Blue;
		    
            _lbActFilter = new System.Windows.Forms.Label();
            _lbActFilter.Size = new Size(130, 15);
            _lbActFilter.Location = new Point(_lbRegExp.Left - 135, 32);
		    _lbActFilter.Font = TAB.TpsFont.Font10b;
            _lbActFilter.ForeColor = Color.Blue;
            _lbActFilter.Text = _tpsRM.GetString("CINSTR_ACTIVEFILTER");
		    
            LabelAction.Size = new System.Drawing.Size(280, 22);
            
		    InfoPanel.Controls.AddRange(new Control[]{_lbRegExp, _lbActFilter});

            // Menu...
            TAB.MainMenu mainMenu = new TAB.MainMenu();

            _miFilter = new TAB.MenuItem();
            _miFilter.Width = 80;
            _miFilter.Image = this._tpsRM.GetImage("Filter32.png");
            _miFilter.ImageSelected = this._tpsRM.GetImage("Filter32.png");
            _miFilter.Toggle = true;
            _miFilter.Click += new EventHandler(_miFilter_Click);
            mainMenu.MenuItems.Add(_miFilter);
            
            _mi123.Text = "123...";
            _mi123.Width = 100;
            mainMenu.MenuItems.Add(_mi123);

            _miInsertExpression = new TAB.MenuItem(_tpsRM.GetString("CINSTR_INSERTEXPRESSION"));
            _miInsertExpression.Width = 120;
            _miInsertExpression.Click += new EventHandler( CmdItemInsertExpression_MenuItemPressed );
            mainMenu.MenuItems.Add(_miInsertExpression);

            _miEdit = new TAB.MenuItem(_tpsRM.GetString("CINSTR_CDT_EDITCMDBARITEM"));
            _miEdit.Width = 100;
            _miEdit.Toggle = true;
            _miEdit.Click += new EventHandler(_miEdit_Click);
            mainMenu.MenuItems.Add(_miEdit);

            _miChangeDataType = new TAB.MenuItem(_tpsRM.GetString("CINSTR_EXP_VIEW_CHANGEDOTTED"));
            _miChangeDataType.Click += new EventHandler(_miChangeDataType_Click);
            _miChangeDataType.Enabled = false;
            _miEdit.MenuItems.Add(_miChangeDataType);

            try
		    {
		        if ( HasOptionalArguments(_currentInstruction.InstructionInformation.Parameters) )
		        {
		            _miOptArgs = new TAB.MenuItem(_tpsRM.GetString("CINSTR_CDT_OPTARGMENUITEM"));
		            _miOptArgs.Enabled = true;
		            _miOptArgs.Click += new EventHandler(_miOptArgs_Click);
		            _miEdit.MenuItems.Add(_miOptArgs);
		        }
		    }
		    catch (GeneralException ge)
		    {
		        NetTrace.Write ("[TpsCtrlChangeArgument] Failed to determine if function has optional arguments: instruction = {0}, HResult = {1:x}\n",
		            _instructionInfo.Name, ge.HResult);
		    }

            _miABC = new TAB.MenuItem("ABC...");
            _miABC.Click += new EventHandler(_miABC_Click);
            _miEdit.MenuItems.Add( _miABC );

            this.Menu = mainMenu;
            base.ActionItem.Width = 120;
            base.CancelItem.Width = 120;
		}

        /// <summary>
        /// Returns true at the first parameter whose Required is false. A null list, or a list
        /// where every parameter is required, returns false.
        /// </summary>
        private bool HasOptionalArguments( InstructionParameter[] paramList )
        {
            try
            {
                if ( paramList != null )
                {
                    foreach( InstructionParameter parameter in paramList )
                    {
                        if ( !parameter.Required )
                        {
                            return true;
                        }
                    }
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "HasOptionalArguments", ge);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "HasOptionalArguments", ex);
            }
            return false;
        }

		/// <summary>
		/// Counts the symbols that match the regex built from the panel's new input for the current
		/// parameter's data type. More than 500 asks a Yes/No question, answered in
		/// OnFiltManyInstWarn_Closed. Otherwise the filter is applied at once.
		/// </summary>
		private void _filterPnl_FilterButtonClick(object sender, EventArgs e)
		{
			try
			{
	            int nOfItems = this._getNOfItems( _filterPnl.CreateRegExp(), _parameter.DataTypeUrl );
                if( nOfItems > _FILTERBREAKPOINT ){
                    TAB.GTPUMessageBox.Show(this, new TAB.MessageBoxEventHandler( OnFiltManyInstWarn_Closed ), 
						String.Format( _tpsRM.GetString("CINSTR_EXP_MANYITEMSWARN"), nOfItems.ToString()), 
						_tpsRM.GetString("CINSTR_EXP_MANYITEMSWARNCAP"), MessageBoxIcon.Question, MessageBoxButtons.YesNo );
				}
				else{
					UpdateOnFilterChanged();
				}
			}
			catch( System.Exception ex) {
				ExceptionHelp.HandleException( this, "_filterPnl_FilterButtonClick", ex);
			}
		}

		private void OnFiltManyInstWarn_Closed( object sender, TAB.MessageBoxEventArgs me )
		{
			try
			{
				// Only Yes applies the filter. On No, the label, the stored setting and the
				// browser keep their previous state even though the panel holds the new input.
				if(me.DialogResult == DialogResult.Yes){
					// Repaints the control after the message box closes and before the slow
					// browser refill starts.
					this.Refresh();
					UpdateOnFilterChanged();
				}	
			}
			catch( System.Exception ex) {
				ExceptionHelp.HandleException( this, "OnFiltManyInstWarn_Closed", ex);
			}
		}

        /// <summary>
        /// Applies the panel's filter. It shows the string in the label, stores it under this task
        /// and parameter, and rebuilds the browser. The empty name to select skips the selection
        /// search in UpdateArgumentBrowser.
        /// </summary>
        private void UpdateOnFilterChanged()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                
                _lbRegExp.Text = _filterPnl.FilterString;
                
                // StoreSettings right after SetProperty writes the value out, so the filter is
                // there the next time this parameter is edited.
                _fpSystemSetting.SetProperty (_SETTINGID + _parameter.Name, _FILTERSTRING, _filterPnl.FilterString);
                _fpSystemSetting.StoreSettings ();
                
                UpdateArgumentBrowser( _parameter, String.Empty );
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "UpdateOnFilterChanged", ge);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "UpdateOnFilterChanged", ex);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Finds the routine that has the instruction's name and reads its declared parameters.
        /// Value and Visible are copied onto them from the same-named entries of _instructionInfo.
        /// Names that do not match keep what the controller returned, and an unknown routine gives
        /// null.
        /// </summary>
        private InstructionParameter[] GetInstrParamsFromController()
        {
            InstructionParameter[] result = null;
            try
            {
                SymbolInfo si = _module.GetRoutine(_instructionInfo.Name);
                if (si != null)
                {
                    result = _module.GetRoutineInstrParameters(si.SymbolUrl);
                    foreach (InstructionParameter p1 in result)
                    {
                        foreach (InstructionParameter p2 in _instructionInfo.Parameters)
                        {
                            if (p1.Name == p2.Name)
                            {
                                p1.Value = p2.Value;
                                p1.Visible = p2.Visible;
                                break;
                            }
                        }
                    }
                }
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "GetInstrParamsFromController", ge);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetInstrParamsFromController", ex);
            }
            return result;
        }

        /// <summary>
        /// Opens the optional-parameter dialog on a new InstructionInfo built from the current one.
        /// When that info has no parameter list, the list is filled from the routine's declaration
        /// first.
        /// </summary>
        private void _miOptArgs_Click( object sender, EventArgs e )
        {
            TpsCtrlChangeInstrucution.TpsCtrlOptionalParameters dialog = null;
            InstructionInfo tmpInstructionInfo = null;
            try
            {
                tmpInstructionInfo = new InstructionInfo(_instructionInfo);
                
                if (tmpInstructionInfo.Parameters == null)
                {
                    tmpInstructionInfo.Parameters = this.GetInstrParamsFromController();
                }

                dialog = new TpsCtrlChangeInstrucution.TpsCtrlOptionalParameters(tmpInstructionInfo);
                dialog.Closed += new EventHandler(OptionalParams_Closed);
                dialog.ShowMe(this);
            }
            catch (System.Exception ex)
            {
                // On failure the dialog is disposed here, because OptionalParams_Closed, which
                // normally disposes it, will not run.
                if (dialog != null)
                {
                    dialog.Dispose();
                }
                dialog = null;
                ExceptionHelp.HandleException(this, "_miOptArgs_Click", ex);
            }
        }

        /// <summary>
        /// After OK, any parameter whose visibility changed against the same-named old parameter
        /// enables the action item. The dialog's info then replaces _instructionInfo, the viewer is
        /// rebuilt with argument 1 selected, and the first visible parameter becomes current. The
        /// dialog is disposed on every path, including cancel.
        /// </summary>
        private void OptionalParams_Closed(object sender, EventArgs e)
        {
            TpsCtrlChangeInstrucution.TpsCtrlOptionalParameters dialog = null;
            try
            {
                dialog = (TpsCtrlChangeInstrucution.TpsCtrlOptionalParameters)sender;
                if (dialog.DialogResult != DialogResult.OK)
                {
                    return;
                }
                bool changed = false;
                foreach (InstructionParameter newp in dialog.InstructionInfo.Parameters)
                {
                    foreach (InstructionParameter oldp in _instructionInfo.Parameters)
                    {
                        if (newp.Name == oldp.Name && newp.Visible != oldp.Visible)
                        {
                            changed = true;
                            break;
                        }
                    }
                    if (changed)
                    {
                        break;
                    }
                }
                // Once Apply is enabled it stays enabled. Otherwise it is enabled only if some
                // parameter's visibility differs from the old one of the same name.
                base.ActionItem.Enabled = (base.ActionItem.Enabled ? true : changed);

                _instructionInfo = dialog.InstructionInfo;
                InitArgumentViewer(1);
                _parameter = GetArgument(0);
                // Rebuilds the browser for the new first argument. The name passed for selection
                // is the parameter's name, so an item is selected only if its text equals that
                // name.
                UpdateArgumentBrowser(_parameter, _parameter.Name);
                LabelItem.Text = _parameter.Name;
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "OptionalParams_Closed", ex);
            }
            finally
            {
                if (dialog != null)
                {
                    dialog.Dispose();
                }
                dialog = null;
            }
        }

        /// <summary>
        /// Opening the edit menu releases the filter toggle and hides the panel, so the toggle
        /// state and the panel's visibility stay in step.
        /// </summary>
        private void _miEdit_Click( object sender, EventArgs e )
        {
            try
            {
                _miFilter.Pressed = false;
                _filterPnl.SendToBack();
                _filterPnl.Hide();
            }
            catch( System.Exception ex ){
                ExceptionHelp.HandleException( this, "_miEdit_Click", ex );
            }
        }

        private void _miFilter_Click(object sender, EventArgs e)
        {
            try
            {
                // The toggle state has already flipped when Click fires, so Pressed gives the
                // state to show.
                if (_miFilter.Pressed)
                {
                    _filterPnl.Show ();
                    _filterPnl.BringToFront ();
                }
                else
                {
                    _filterPnl.SendToBack ();
                    _filterPnl.Hide ();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException (this, "_miFilter_Click", ex);
            }
        }

		private void _miChangeDataType_Click(object sender, EventArgs e)
		{
			try
			{
                // An empty caption makes OpenChangeDataTypeView use its default title.
                OpenChangeDataTypeView(String.Empty);
			}
			catch( System.Exception ex ){
				ExceptionHelp.HandleException(this, "_miChangeDataType_Click", ex );
			}
		}

        /// <summary>
        /// Makes it possible to change the the type of variable in this view.
        /// Eg. change from num type to string type.
        /// </summary>
        private void OpenChangeDataTypeView( string newCaption )
        {
            try
            {
                if ( _rdBrowser == null )
                {
                    _rdBrowser = new DRAVEVIO.Robotics.Dcl.Rapid.RapidDataBrowser();
                }
 
                TpsCtrlChangeDataType dataType = new TpsCtrlChangeDataType( _rdBrowser, true, _module.Info.TaskInfo.Url.Substring(_module.Info.TaskInfo.Url.IndexOf("/RAPID")));
                // A non-empty caption is used when ShowMeOverride opens this view automatically
                // for an "<EXP>" value.
                if ( newCaption != String.Empty )
                {
                    dataType.Text = newCaption;
                }
                else
                {
                    dataType.Text = _tpsRM.GetString("CINSTR_EXP_VIEW_CHANGE");
                }

                dataType.Icon = this.Icon;
                dataType.Closed += new EventHandler(ChangeDataType_Closed);
                dataType.DataType = _parameter.DataType;
                dataType.ShowMe(this, _module.GetPreferableDataTypes( _currentInstruction.Info.Name, _parameter.Name ));
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "OpenChangeDataTypeView", ge);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OpenChangeDataTypeView", ex);
            }
        }

		/// <summary>
		/// Closing the change data type dialog.
		/// </summary>
		private void ChangeDataType_Closed(object sender, EventArgs e)
		{
			TpsCtrlChangeDataType dataType = null;
			try
			{
				dataType =  (TpsCtrlChangeDataType)sender;
				// The chosen type is applied only to the browser. A new parameter with the same
				// name, flags, value and number but the new type and type URL is built, and the
				// browser is refilled with the current value selected. _parameter itself is not
				// replaced.
				if(dataType.DialogResult ==  DialogResult.OK)
				{
					InstructionParameter argInfo = new InstructionParameter( _parameter.Name, _parameter.Required, dataType.DataType, _parameter.Value, _parameter.ArgumentNr, dataType.DataTypeUrl );
					UpdateArgumentBrowser( argInfo, argInfo.Value );
				}
			}
			catch( System.Exception ex ){
				ExceptionHelp.HandleException(this, "ChangeDataType_Closed", ex );
			}
			finally{
				// Disposed whatever the result, since each call to OpenChangeDataTypeView creates
				// a new dialog.
				if( dataType != null ){
					dataType.Dispose();
				}
			}
		}

		private void _miABC_Click(object sender, System.EventArgs e)
		{
			try
			{
				TAB.AlphaPad    ap      = new TAB.AlphaPad();
				ap.Icon                 = this.Icon;
				ap.Text                 = this.Text;

				// Prepares the text pad with the selected argument text in quotes. Spaces,
				// semicolons and commas are trimmed from both ends, then a quote is added at each
				// end that lacks one. Example: "reg1 ;" becomes "reg1" in quotes, and text already
				// in quotes is only trimmed.
				string tmpText = _argumentViewer.SelectedText;
				tmpText = tmpText.Trim(" ;,".ToCharArray());
				if (!tmpText.StartsWith("\""))
				{
					tmpText = tmpText.Insert(0, "\"");
				}
				if (!tmpText.EndsWith("\""))
				{
					tmpText = tmpText.Insert(tmpText.Length, "\"");
				}
				ap.SelectedText = tmpText;

				ap.Closed               += new EventHandler( ABC_Closed );
				ap.ShowMe( this );
			}
			catch( System.Exception ex ){
				ExceptionHelp.HandleException(this, "_miABC_Click", ex );
			}
		}

		private void ABC_Closed( object sender, System.EventArgs e )
		{
			TAB.AlphaPad    ap      = null;
			try
			{
				ap  = sender as TAB.AlphaPad;
				// On OK the typed text becomes the value of the selected argument. Other results
				// change nothing, and the pad is disposed in every case.
				if( ap.DialogResult == System.Windows.Forms.DialogResult.OK ){
					ChangeValueOfArgumentViewerSelection( ap.SelectedText );
				}
			}
			catch( System.Exception ex ){
				ExceptionHelp.HandleException(this, "ABC_Closed", ex );
			}
			finally{
				if( ap != null ){
					ap.Dispose();
					ap = null;
				}
			}
		}

        /// <summary>
        /// Works out the filter and the item count for the current parameter. Without metadata, a
        /// stored filter f is counted as the prefix regex "^f.*", so "reg" gives "^reg.*", and no
        /// stored filter counts everything. Metadata, when present, replaces the stored filter in
        /// both the count and the result. On error the filter is null and the count is unfiltered.
        /// </summary>
        void ProcessFilterMetaData( ref string filter, ref int nOfItems )
        {
            try
            {
                filter = _fpSystemSetting.GetProperty( _SETTINGID + _parameter.Name, _FILTERSTRING );
                
                if ( String.IsNullOrEmpty( _filterXMLMetaData ) )
                {
                    nOfItems = filter != null ? this._getNOfItems("^" + filter + ".*") : this._getNOfItems( String.Empty );
                }
                else
                {
                    nOfItems = this._getNOfItems( _filterXMLMetaData );
                    filter = _filterXMLMetaData;
                }
            }
            catch( System.Exception ex )
            {
                filter = null;
                nOfItems = this._getNOfItems( String.Empty );
                ExceptionHelp.HandleException( this, "ProcessFilterMetaData", ex );
            }
        }
        
		/// <summary>
		/// Sets the starting filter. A non-empty filter is shown as it is. A missing or empty
		/// filter with more than 500 items is seeded with the upper-cased first character of the
		/// current value when that character is a letter: "p10" gives "P". A null filter with 500
		/// or fewer items clears the panel. An empty, non-null filter with 500 or fewer items
		/// leaves the panel unchanged.
		/// </summary>
		private void _initFilter()
		{
			try
			{
	            string filter = String.Empty;
	            int nOfItems = 0;
	            ProcessFilterMetaData( ref filter, ref nOfItems );
				if( nOfItems > _FILTERBREAKPOINT || filter != null )
                {
                    if ( filter != null && filter != String.Empty )
                    {
                         _filterPnl.FilterString = filter;
                         _lbRegExp.Text = filter;
                    }
					else if( nOfItems > _FILTERBREAKPOINT )
                    {
						// Reads the first character of the current value, so the value is expected
						// to be non-empty whenever the count exceeds the threshold and no filter
						// exists.
						if( Char.IsLetter( _parameter.Value[0] ) )
						{
                            _filterPnl.FilterString = _parameter.Value[0].ToString().ToUpper();
							_lbRegExp.Text = _filterPnl.FilterString;
						}
                        else
                        {
                            _filterPnl.FilterString = string.Empty;
                            _lbRegExp.Text = string.Empty;
                        }
					}
				}
                else
                {
                    _filterPnl.FilterString = string.Empty;
                    _lbRegExp.Text = string.Empty;
                }
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "_initFilter", ge);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "_initFilter", ex);
			}
		}

		/// <summary>
		/// Same decision as _initFilter, run when the current parameter changes. Here an empty
		/// result with 500 or fewer items always clears the panel. The last statement copies the
		/// panel string to the label in every case, including the case where the label was not set
		/// inside a branch.
		/// </summary>
		private void _updateFilter()
		{
			try
			{
	            string filter = string.Empty;
	            int nOfItems = 0;
	            ProcessFilterMetaData(ref filter, ref nOfItems);
                if ( filter != null )
                {
                    if (filter != string.Empty)
                    {
                        _filterPnl.FilterString = filter;
                    }
                    else if (nOfItems > _FILTERBREAKPOINT)
                    {
                        if (Char.IsLetter(_parameter.Value[0]))
                        {
                            _filterPnl.FilterString = _parameter.Value[0].ToString().ToUpper();
                            _lbRegExp.Text = _filterPnl.FilterString;
                        }
                        else
                        {
                            _filterPnl.FilterString = string.Empty;
                            _lbRegExp.Text = string.Empty;
                        }
                    }
                    else
                    {
                        _filterPnl.FilterString = string.Empty;
                    }
                }
                else
                {
                    if (nOfItems > _FILTERBREAKPOINT)
                    {
                        if (Char.IsLetter(_parameter.Value[0]))
                        {
                            _filterPnl.FilterString = _parameter.Value[0].ToString().ToUpper();
                            _lbRegExp.Text = _filterPnl.FilterString;
                        }
                        else
                        {
                            _filterPnl.FilterString = string.Empty;
                            _lbRegExp.Text = string.Empty;
                        }
                    }
                    else
                    {
                        _filterPnl.FilterString = string.Empty;
                    }
		        }
				_lbRegExp.Text = _filterPnl.FilterString;
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "_updateFilter", ge);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "_updateFilter", ex);
			}
		}

		/// <summary>
		/// Counts with the current parameter's data type URL.
		/// </summary>
		private int _getNOfItems( string regExp )
		{
			int nOfItems = 0;
			try
			{
				nOfItems = _getNOfItems( regExp, _parameter.DataTypeUrl );
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException( this, "_getNOfItems", ge );
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException( this, "_getNOfItems", ex );
			}
			return nOfItems;
		}

		/// <summary>
		/// Counts the matching symbols for a type. "ANYTYPE#" in the type URL is replaced by the
		/// default data type, so the count is for a concrete type. The search starts at
		/// _tpSearchBase and covers the data kinds or functions, following _showData. An _url
		/// without "/RAPID" skips the search and returns 0.
		/// </summary>
		private int _getNOfItems( string regExp, string dataTypeURL )
		{
			int nOfItems = 0;
			try
			{
				string tmpDataUrl = dataTypeURL;

				if (tmpDataUrl.IndexOf("ANYTYPE#") != -1)
				{
					tmpDataUrl = tmpDataUrl.Replace("ANYTYPE#", TpsCtrlChangeInstruction.DefaultDatatype);
				}

				SearchPropertiesLimited searchProp;
				SearchPropertiesLimited.ResetSearchProperties( out searchProp );
				searchProp.Method		= SymbolSearchMethod.ClosestUnused;
				searchProp.Line			= Convert.ToUInt32(_tpSearchBase.StartRow);
				searchProp.Column		= Convert.ToUInt32(_tpSearchBase.StartColumn);

				if( _showData ){
					searchProp.Types		= SymbolType.Variable | SymbolType.Persistent | SymbolType.Constant | SymbolType.Parameter;
				}
				else{
					searchProp.Types		= SymbolType.Function;
				}

				searchProp.Output		= SymbolSearchOutput.All; 

				// The search call takes the controller-relative URL, meaning the part of _url from
				// "/RAPID" on.
				int start				= _url.IndexOf("/RAPID");
				if( start != -1 ){
					string contrlUrl	= _url.Substring( start );
					nOfItems = _dclRapid.SearchSymbolsNOfItems( searchProp, tmpDataUrl, contrlUrl, regExp );
				}

			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException( this, "_getNOfItems", ge );
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException( this, "_getNOfItems", ex );
			}
			return nOfItems;
		}

        /// <summary>
        /// Sets the icon, caption and fixed labels, and clears the description. It runs before
        /// InitializeComponent adds the menu.
        /// </summary>
        private void InitMasterDlg()
        {
            this.Icon = _tpsRM.GetImage("tpu-rapidEditor16.png");
            this.Text = _tpsRM.GetString("CINSTR_CARG_CAPTION");
            LabelDescription.Text = "";
            LabelItemType.Text = _tpsRM.GetString("CINSTR_CARG_CURRARG");
            LabelAction.Text = _tpsRM.GetString("CINSTR_CARG_ACTIONDATA");
        }

		/// <summary>
		/// Replaces any existing parser, disposing it first. Here the module URL is cut from
		/// "RAPID" itself, without the leading slash that the other searches in this class keep. A
		/// URL without "RAPID" makes Substring throw, which is reported as an error.
		/// </summary>
		private void CreateExpressionParser()
		{
			try
			{
				if( _expParser != null ){
					_expParser.Dispose();
				}

				int start				= _module.Info.Url.IndexOf("RAPID");
				string contrlUrl	= _module.Info.Url.Substring( start );
				
				_expParser      = new ExpressionParser( contrlUrl );
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "CreateExpressionParser", ge);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CreateExpressionParser", ex);
			}
		}

		/// <summary>
		/// Overrides TpsCtrlArgumentBase.ShowMe
		/// </summary>
		public void ShowMeOverride( Control newParent )
		{
			try
			{
	            int nOfItems = _getNOfItems( _filterPnl.CreateRegExp(), _parameter.DataTypeUrl );
	            if ( nOfItems > _FILTERBREAKPOINT )
	            {
	                TAB.GTPUMessageBox.Show( this, new TAB.MessageBoxEventHandler( OnInitManyInstWarn_Closed ),
	                    string.Format(_tpsRM.GetString("CINSTR_EXP_MANYITEMSWARN"), nOfItems.ToString()),
	                    _tpsRM.GetString("CINSTR_EXP_MANYITEMSWARNCAP"), MessageBoxIcon.Question, MessageBoxButtons.YesNo );
	            }
	            else
	            {
	                UpdateXMLMetaDataInfo( _parameter.Name );
	                this._updateFilter ();
	                InitArgumentBrowser( _parameter );
	            }
			    base.ShowMe( newParent );

			    bool activateChangeData = false;
			    // Matches the literal "<EXP>" case-sensitively, while InitArgumentBrowser compares
			    // the lower-cased value with "<exp>".
			    if (_parameter.Value == "<EXP>" && _module.GetPreferableDataTypes(_currentInstruction.Info.Name, _parameter.Name).Length > 0)
			    {
			        activateChangeData = true;
			    }
                
                if (activateChangeData)
				{
					OpenChangeDataTypeView( string.Format(_tpsRM.GetString("CINSTR_TXT_CHANGE_DT_FOR_INSTR"), _parameter.Name, _currentInstruction.Info.Name ) );
				}

            }
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "ShowMeOverride", ge);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ShowMeOverride", ex);
			}
		}

		private void OnInitManyInstWarn_Closed( object sender, TAB.MessageBoxEventArgs me )
		{
			bool cursorChanged = false;
			try
			{
				// Yes fills the browser under a wait cursor. No cancels the whole control through
				// CancelItem_Click.
				if(me.DialogResult == DialogResult.Yes){
					Cursor.Current = Cursors.WaitCursor;
					cursorChanged = true;
					InitArgumentBrowser( _parameter );
				}
				else{
					CancelItem_Click( this, null );
				}
			}
			catch( System.Exception ex ) {
				ExceptionHelp.HandleException( this, "OnInitManyInstWarn_Closed", ex);
			}
			finally{
				// The cursor is reset only if this handler changed it.
				if( cursorChanged ){
					Cursor.Current = Cursors.Default;
				}
			}
		}

        #region  -------- Open AddRoutine and AddRapidData -------------------------------
        private void SetAVSelectionToPreviousIndex()
        {
            try
            {
                _argumentViewer.SelectedIndex = _previousSelectionIndex;
                // The tapped switch or optional-argument name made its parameter current: the
                // selected argument's parameter, limits, filter and menus come back with it.
                _parameter = GetArgument(_argumentViewer.Arguments[_previousSelectionIndex].ArgumentNumber - 1);
                UpdateXMLMetaDataInfo(_parameter.Name);
                _updateFilter();
                // The data type menu is enabled only while the parameter's declared type is
                // exactly "ANYTYPE#".
                _miChangeDataType.Enabled = _parameter.DataType == "ANYTYPE#";
                _argumentViewer.Invalidate();
            }
            catch ( Exception error )
            {
                ExceptionHelp.GenerateException (this, "SetAVSelectionToPreviousIndex", error );
            }
        }

        /// <summary>
        /// Handles the new-data dialog. On OK, with an argument rather than the instruction name
        /// selected, the new data's name becomes the current parameter's value. If the new
        /// declaration moved the routine's statements, _tpSearchBase is shifted by the same number
        /// of rows. Then the browser is refilled and the value is written. A cancel clears the
        /// browser selection, and the dialog is disposed in every case.
        /// </summary>
        private void RapidDataAdd_Closed(object sender, System.EventArgs e)
        {
            TpsCtrlRapidDataAdd rapidDataDialog = null;
            try
            {
                rapidDataDialog = (TpsCtrlRapidDataAdd)sender;
                if (rapidDataDialog.DialogResult == DialogResult.OK)
                {
                    if (_argumentViewer.SelectedIndex > 0)
                    {
                        string newvalue = rapidDataDialog.RapidDataInfo.Name;
                        _parameter.Value = newvalue;
                        SymbolInfo siRout = null;
                        TextPos tpNewStmtExt = null;
                        int offset;
                        try
                        {
                            siRout = this.GetSurroundingRoutine();
                            if (siRout != null)
                            {
                                _module.GetObjectListExt(siRout.Url, RobObjectListType.Statement, out tpNewStmtExt);
                                if (_tpPrevStmtExt != null)
                                {
                                    // The declaration was inserted above the instruction, so the
                                    // statements move down. If the first statement was on row 40
                                    // before the dialog and is on row 41 now, the offset is 1 and
                                    // both search-base rows move one down.
                                    offset = tpNewStmtExt.StartRow - _tpPrevStmtExt.StartRow;
                                    this._tpSearchBase.StartRow += offset;
                                    this._tpSearchBase.EndRow += offset;
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            // A failure here is only traced, so the value is still written using
                            // the old search base.
                            ExceptionHelp.TraceHandledSystemExceptions(this, "RapidDataAdd_Closed", err);
                        }
                        InitArgumentBrowser(_parameter);

                        this._restoreOnExpCancelText = _argumentViewer.SelectedText;
                        this.ChangeValueOfArgumentViewerSelection(newvalue);
                        // InitArgumentBrowser has selected the browser item whose text equals the
                        // new name, so SelectedItem is the new symbol. When that symbol has a
                        // dimension other than 0 and other than the parameter's, the expression
                        // editor opens so that an index can be entered.
                        int dim = RobSymbolDynamic.GetDimension((RobSymbolDynamic)_argumentBrowser.SelectedItem.Tag);
                        if (dim > 0 && dim != _parameter.Dimension) //use the parameter Declaration dimension
                        {
                            CmdItemInsertExpression_MenuItemPressed(
                                (RobSymbolDynamic)_argumentBrowser.SelectedItem.Tag, EventArgs.Empty);
                        }
                        else
                        {
                            // No editor was opened, so the saved text is not needed.
                            this._restoreOnExpCancelText = string.Empty;
                        }
                    }
                }
                else
                {
                    _argumentBrowser.SelectedIndex = -1;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "RapidDataAdd_Closed", ex);
            }
            finally
            {
                if (rapidDataDialog != null)
                {
                    rapidDataDialog.Dispose();
                }
                rapidDataDialog = null;
            }
        }

        /// <summary>
        /// Looks up the routine that encloses _tpSearchBase once and caches it. A null result is
        /// not cached, so the lookup runs again on the next call.
        /// </summary>
        private SymbolInfo GetSurroundingRoutine()
        {
            try
            {
                if (_siOfSurroundingRout == null)
                {
                    _siOfSurroundingRout = _module.GetRoutine(_tpSearchBase);
                }
            }
            catch ( GeneralException ge )
            {
                ExceptionHelp.ReThrowException ( this, "GetSurroundingRoutine", ge );
            }
            catch ( Exception ex )
            {
                ExceptionHelp.GenerateException ( this, "GetSurroundingRoutine", ex );
            }
            return this._siOfSurroundingRout;
        }

        /// <summary>
        /// Closing the AddRoutine dialog. Reload the browser.    
        /// </summary>
        private void AddRoutine_Closed(object sender, EventArgs e)
        {
            TpsCtrlAddRoutine routineDialog = null;
            try
            {
                routineDialog = (TpsCtrlAddRoutine)sender;
                // The browser is refilled whatever the dialog result, so a newly added routine
                // appears in it. The instruction-name item, index 0, is skipped.
                if (_argumentViewer.SelectedIndex > 0)
                {
                    // The selected item's argument number counts the instruction name as 0.
                    InitArgumentBrowser(this.GetArgument(_argumentViewer.Arguments[_argumentViewer.SelectedIndex].ArgumentNumber - 1));
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "AddRoutine_Closed", ex);
            }
            finally
            {
                if (routineDialog != null)
                {
                    routineDialog.Dispose();
                }
                routineDialog = null;
            }
        }

        /// <summary>
        /// Fills the browser for the parameter, shows its name and records the viewer index as the
        /// one to fall back to later.
        /// </summary>
        private void SetAVSelection( InstructionParameter parameter, int selectedIndex )
        {
            try
            {
                InitArgumentBrowser(parameter);
                LabelItem.Text = parameter.Name.ToString();
                _previousSelectionIndex = selectedIndex;
            }
            catch ( GeneralException ge )
            {
                ExceptionHelp.ReThrowException(this, "SetAVSelection", ge);
            }
            catch ( Exception ex )
            {
                ExceptionHelp.GenerateException ( this, "SetAVSelection", ex );
            }
        }

        /// <summary>
        /// Keeps the browser consistent with the selected argument's value. A selected browser item
        /// above index 0 whose text differs from the value is deselected. When nothing was selected
        /// and the value is not shown as a function, the first tab is shown. The browser index is
        /// read before the deselect, so a deselection made in this call does not switch the tab.
        /// </summary>
        private void AdjustArgumentBrowserSelection ()
        {
            try
            {
                TpsCtrlArgumentViewerItem avItem;
                //Hold selected argument from _argumentViewer
                int selectedIndex = _argumentViewer.SelectedIndex;
                avItem = _argumentViewer.Arguments[selectedIndex];
                int brSelectedIndex = _argumentBrowser.SelectedIndex;
                InstructionParameter tmpParameter = GetArgument(avItem.ArgumentNumber - 1);

                if (brSelectedIndex > 0 && _argumentBrowser.Items[brSelectedIndex].Text != tmpParameter.Value)
                {
                    _argumentBrowser.SelectedIndex = -1;
                }
                if ( brSelectedIndex < 0 && !this.ShowFunctionAsSelected ( tmpParameter.Value ) )
                {
                    SetBrowserTabPage (0);
                }
                _argumentBrowser.Invalidate();
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "AdjustArgumentBrowserSelection", ex);
            }
        }
		
		/// <summary>
		/// Opens TpsCtrlExpressionEditor for the selected argument.
		/// </summary>
		private void CmdItemInsertExpression_MenuItemPressed( object sender, EventArgs e)
		{
			try
			{
				TpsCtrlArgumentViewerItem avItem;
				//Hold selected argument from _argumentViewer
				int selectedIndex = _argumentViewer.SelectedIndex;
				avItem = _argumentViewer.Arguments[selectedIndex];
				InstructionParameter tmpParameter = 
					GetArgument(avItem.ArgumentNumber - 1);

				
				TpsCtrlExpressionEditor expEditor = new TpsCtrlExpressionEditor(
					_dclRapid, _module.Info.Url, _currentTextPos);
                expEditor.DataTypeDimension = tmpParameter.Dimension;                

                if (tmpParameter.DataType.IndexOf("ANYTYPE#") != -1)
                {
                    if (_parameter.DataType.IndexOf("ANYTYPE#") != -1)
                    {
                        expEditor.DataType = TpsCtrlChangeInstruction.DefaultDatatype;
                    }
                    else
                    {
                        expEditor.DataType = _parameter.DataType;
                    }
                }
                else
                {
                    expEditor.DataType = tmpParameter.DataType;
                }
								
				expEditor.ExpressionText = tmpParameter.Value;
			
				// Set textboxcursor to the end or position
				RobSymbolDynamic robSymbol = sender as RobSymbolDynamic;
				// When called from the browser with a symbol as sender, a function moves the
				// editor cursor right and an array symbol shows the index entry. A menu click
				// passes the menu item, so the cast gives null and neither happens.
				if(robSymbol != null){
					if(robSymbol.Type == SymbolType.Function){
						expEditor.MoveRight();
					}
					else if(RobSymbolDynamic.GetDimension(robSymbol) > 0){
						expEditor.ShowArrayIndex();
					}
				}

				PreferableDataType[] p = _module.GetPreferableDataTypes( _currentInstruction.Info.Name, tmpParameter.Name );
				// Preferable types are passed only when some exist, so the editor keeps its own
				// defaults otherwise.
				if ( p.Length > 0 ){
					expEditor.PreferableDataTypes = p;
				}

				TpsCtrlChangeArgument.disableNewItem( _parameter.DataType, expEditor.DataTypeListView);
                expEditor.Closed += new EventHandler(TpsCtrlExpression_Closed);
                expEditor.ShowMe(this);
			}
			catch( System.Exception ex ){
				ExceptionHelp.HandleException(this, "CmdItemInsertExpression_MenuItemPressed", ex );
			}
		}
		
		private void TpsCtrlExpression_Closed(object sender, System.EventArgs e)
		{
			TpsCtrlExpressionEditor expEditor = null;
			try
			{
				expEditor = (TpsCtrlExpressionEditor)sender;
				// OK writes the edited text. A cancel writes back the text saved before a browser
				// pick, if any, which undoes that pick. The saved text is always cleared, and the
				// browser is rebuilt with the current value selected.
				if(expEditor.DialogResult == DialogResult.OK)
				{
					ChangeValueOfArgumentViewerSelection(expEditor.ExpressionText);
				}
				else if ( this._restoreOnExpCancelText != string.Empty )
				{
					ChangeValueOfArgumentViewerSelection(this._restoreOnExpCancelText);
				}
				this._restoreOnExpCancelText = string.Empty;
				this.UpdateArgumentBrowser( _parameter, _parameter.Value );
			}
			catch( System.Exception ex ){
				ExceptionHelp.HandleException(this, "TpsCtrlExpression_Closed", ex );
			}
			finally{
				// Disposed on every path, since a new editor is created for each call.
				if( expEditor != null ){
					expEditor.Dispose();
				}
			}
		}

		/// <summary>
		/// Returns the part of the URL from "RAPID" on, but only when the URL contains
		/// DclBase.ControllerUrl and "RAPID". Any other URL is returned unchanged. With url =
		/// DclBase.ControllerUrl + "/RAPID/T1", the result is "RAPID/T1".
		/// </summary>
		private string UrlWithoutIP(string url)
		{
			string result = url;

			try
			{
				if (url.IndexOf(DclBase.ControllerUrl) != -1)
				{
					int start = url.IndexOf("RAPID");
					if (start != -1)
					{
						result = url.Substring(start);
					}
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "UrlWithoutIP", ex);
			}

			return result;
		}

        /// <summary>
        /// Disables "New" in the list view for the data types buttondata and icondata.
        /// </summary>
        /// <param name="paramDataType"></param>
        /// <param name="dataListView"></param>
        internal static void disableNewItem( string paramDataType, TAB.ListView dataListView)
        {
            try
            {
                if (paramDataType == "buttondata" || paramDataType == "icondata")
                {
                    foreach (TAB.ListViewItem vi in dataListView.Items)
                    {
                        if (vi.Text == "New")
                        {
                            vi.Enabled = false;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(paramDataType, "dataListView", ex);
            }
        }

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
            try
            {
                // An out-of-range numeric value blocks the action with a message, and the control
                // stays open so the value can be changed.
                if (_bOutOfRange)
                {
                    TAB.GTPUMessageBox.Show (base.Parent, null, _tpsRM.GetString("NPWRPR_TXT_VALOOR"));
                    return;
                }
				base.ActionItem_Click (sender, e);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
		}
        #endregion

        /// <summary>
        /// Initial look of argumentviewer. Arguments has to checked to see if
        /// they are required or optional ones.
        /// </summary>
        /// <param name="indexToSelect">Index to select in argumentviewer </param>
        protected void InitArgumentViewer(int indexToSelect)
		{
			try
			{
                int argNbr = 0;
                int selectedIndex = 0;
				System.Collections.Generic.List<TpsCtrlArgumentViewerItem> viewerItems = new System.Collections.Generic.List<TpsCtrlArgumentViewerItem>();  // List of TpsCtrlArgumentViewerItem
				TpsCtrlArgumentViewerItem tmpArgument = null;

				//First argument is always the instruction
				if(_currentInstruction != null)
				{   
					tmpArgument = new TpsCtrlArgumentViewerItem( 
						_instructionInfo.Name + " " , argNbr);
					viewerItems.Add(tmpArgument);
					argNbr++;
				}

				foreach( InstructionParameter parameter in _instructionInfo.Parameters )
				{
					if(parameter.Visible){
						if (!parameter.Required){
							// An optional argument follows the previous item without a comma, so
							// the trailing " ," is removed from the previous item. The instruction
							// name alone is left untouched.
							if (viewerItems.Count > 1){
								tmpArgument = viewerItems[viewerItems.Count - 1];
								tmpArgument.Text = tmpArgument.Text.Replace(" ,","");
								viewerItems[viewerItems.Count - 1] = tmpArgument;
							}
							// Optional switches are detected from the type URL and required ones
							// from the type name.
							if (parameter.DataTypeUrl.IndexOf("switch") > -1){
								tmpArgument = new TpsCtrlArgumentViewerItem();
								tmpArgument.Text = "\\" + parameter.Name + " ,";
								tmpArgument.ArgumentNumber = argNbr;
								viewerItems.Add(tmpArgument);
							}
							else if (parameter.DataType.IndexOf("robtarget") > -1 && this._currentInstruction.CheckIfValueIsAliteral(parameter.Value))
							{
								tmpArgument = new TpsCtrlArgumentViewerItem();
								tmpArgument.Text = "\\" + parameter.Name + ":="; 
								tmpArgument.ArgumentNumber = argNbr;
								viewerItems.Add(tmpArgument);

								tmpArgument = new TpsCtrlArgumentViewerItem();
								tmpArgument.Text = "* ,";
								tmpArgument.ArgumentNumber = argNbr;
								viewerItems.Add(tmpArgument);
							}
							else{
								tmpArgument = new TpsCtrlArgumentViewerItem();
								// A value with "?" after its first character is shown as one
								// "\value ," item instead of a name label plus value.
								if(parameter.Value.IndexOf("?") > 0){
									tmpArgument.Text = "\\" + parameter.Value + " ,"; 
									tmpArgument.ArgumentNumber = argNbr;
									viewerItems.Add(tmpArgument);
								}
								else {
									tmpArgument.Text = "\\" + parameter.Name + ":="; 
									tmpArgument.ArgumentNumber = argNbr;
									viewerItems.Add(tmpArgument);

									tmpArgument = new TpsCtrlArgumentViewerItem();
									tmpArgument.Text = parameter.Value + " ,";
									tmpArgument.ArgumentNumber = argNbr;
									viewerItems.Add(tmpArgument);
								}
							}
						}else{
                            if (parameter.DataType.IndexOf("robtarget") > -1 && this._currentInstruction.CheckIfValueIsAliteral(parameter.Value))
                            {
		                        tmpArgument = new TpsCtrlArgumentViewerItem();
                                tmpArgument.Text = "* ,";
		                        tmpArgument.ArgumentNumber = argNbr;
		                        viewerItems.Add(tmpArgument);
	                }
	                else
                            if (parameter.DataType.IndexOf("switch") > -1)
                            {
		                tmpArgument = new TpsCtrlArgumentViewerItem();
		                tmpArgument.Text = "\\" + parameter.Name + " ,";
		                tmpArgument.ArgumentNumber = argNbr;
		                viewerItems.Add(tmpArgument);
	                }
                            else
                                if (parameter.Value != null)
                            {
		                    tmpArgument = new TpsCtrlArgumentViewerItem();
		                    tmpArgument.Text = parameter.Value + " ,";
		                    tmpArgument.ArgumentNumber = argNbr;
		                    viewerItems.Add(tmpArgument);
	                    }
                            else
                            {
		                    tmpArgument = new TpsCtrlArgumentViewerItem();
		                    tmpArgument.Text = " ,";
		                    tmpArgument.ArgumentNumber = argNbr;
		                    viewerItems.Add(tmpArgument);
                            }
						}
						// Visible parameters are numbered from 1. When the number matches, the
						// last added item, which is the value rather than the "\Name:=" label, is
						// selected. The menus follow its type: 123 for numeric or "identno" types
						// and only while no numeric pad is open, data type change for "ANYTYPE#",
						// ABC for "string".
						if (argNbr == indexToSelect){
                            selectedIndex = viewerItems.Count - 1;
							this._mi123.Enabled = (RapidData.IsNumericRapidData(parameter.DataType) || parameter.DataType == "identno") && this._numPad == null;
                            this._miChangeDataType.Enabled = parameter.DataType == "ANYTYPE#";
                            this._miABC.Enabled = parameter.DataType == "string";
						}
						argNbr++;
					}
				}

				tmpArgument = 
					viewerItems[viewerItems.Count - 1];
				// Ends the statement by turning the last item's " ," into ";".
				tmpArgument.Text = tmpArgument.Text.Replace(" ,",";");
				viewerItems[viewerItems.Count - 1] = tmpArgument;  
	
				_argumentViewer.Arguments = viewerItems;
				_argumentViewer.SelectedIndex = selectedIndex;
                this._previousSelectionIndex = selectedIndex;
                _argumentViewer.Invalidate();
				// Runs after the new selection is set, so the browser is checked against the newly
				// selected argument's value.
				AdjustArgumentBrowserSelection();
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "InitArgumentViewer", ex);
			}
		}

        /// <summary>
        /// 
        /// </summary>
		protected void InitArgumentBrowser(InstructionParameter argInfo)
		{
			try
			{
	            // For an "ANYTYPE#" parameter holding a symbol name, the browser is typed by that
	            // symbol's declared data type. The lookup first searches used symbols, then all
	            // symbols declared before the position, and failures are only traced. If nothing
	            // is found, the default type is used. "<exp>" is compared case-insensitively.
	            if ( argInfo.DataType == "ANYTYPE#" && argInfo.Value.ToLower() != "<exp>")
	            {
					// Argument is an expression
					SearchPropertiesLimited searchProp;
					SearchPropertiesLimited.ResetSearchProperties( out searchProp );
					searchProp.Method	= SymbolSearchMethod.ClosestUsed;
                    searchProp.OnlyUsed = false;
					searchProp.Line		= Convert.ToUInt32(_tpSearchBase.StartRow);
					searchProp.Column	= Convert.ToUInt32(_tpSearchBase.StartColumn);
					searchProp.Types	= SymbolType.Constant | SymbolType.Persistent | SymbolType.Variable | SymbolType.Parameter;
					
					string contrlUrl = _module.Info.Url.Substring(_module.Info.Url.IndexOf("/RAPID"));
	                // Get symbol closest declared (and used) before curPos
	                RobSymbolDynamic[] symbols = null;
	                try{
	                    symbols = _dclRapid.SearchSymbolsAndGetProperties(searchProp, string.Empty, argInfo.Value, contrlUrl);
	                }
	                catch(System.Exception ex){
						ExceptionHelp.TraceHandledSystemExceptions(this, "InitArgumentBrowser", ex);
	                }
	                if (symbols == null || symbols.Length < 1){
						// Symbol is not used, now search closest (not only used) symbol declared before curPos
						searchProp.Method = SymbolSearchMethod.ClosestUnused;
	                    try{
	                        symbols = _dclRapid.SearchSymbolsAndGetProperties(searchProp, string.Empty, argInfo.Value, contrlUrl);
	                    }
	                    catch(System.Exception ex){
	                        ExceptionHelp.TraceHandledSystemExceptions(this, "InitArgumentBrowser", ex);
	                    }
	                }
	                string dataType = TpsCtrlChangeInstruction.DefaultDatatype;
	                string dataTypeUrl = TpsCtrlChangeInstruction.DefaultDatatypeUrl;
	                if ( symbols != null && symbols.Length > 0 )
	                {
	                    dataType = symbols[0].NameOfDataType;
	                    dataTypeUrl = symbols[0].UrlOfDataType;
	                }
	                // The typed parameter is built from _parameter's name, flags, value and
	                // number, not from argInfo.
	                InstructionParameter updArgInfo = new InstructionParameter( _parameter.Name, _parameter.Required, dataType, 
	                    _parameter.Value, _parameter.ArgumentNr, dataTypeUrl );
	                this.UpdateArgumentBrowser( updArgInfo, updArgInfo.Value );
	            }
	            else
	            {
	                this.UpdateArgumentBrowser( argInfo, argInfo.Value );
	            }
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "InitArgumentBrowser", ge);
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "InitArgumentBrowser", ex);
			}
		}

        /// <summary>
        /// 
        /// </summary>
        protected void UpdateArgumentBrowser(InstructionParameter argInfo, string nameToSelect)
        {
            // Refills both browser tabs for a parameter. The metadata for the parameter name is
            // updated, persistent and constant types are shown when limits are displayed, and the
            // metadata filter replaces the panel regex. When the routine declares this parameter,
            // its transfer mode is used. By-reference modes pass false as the second Init
            // argument, and only by-value parameters get candidate functions.
            try
            {
                if (argInfo == null)
                {
                    throw new ArgumentException("argInfo can't be null");
                }

                string expectedDataType = String.Empty;
                RobSymbolDynamic[] robSymbols = null;
				DRAVEVIO.Robotics.Dcl.Rapid.SymbolData symbolData = null;
				bool isPartialDataType = false;

				this.UpdateXMLMetaDataInfo( argInfo.Name );                
                _scopeManager.TypePersConst = false;
				if ( this.DisplayLimits )
				{
						_scopeManager.TypePersConst = true;
				}
				string regExp = String.IsNullOrEmpty( _filterXMLMetaData ) ? this._filterPnl.CreateRegExp() : _filterXMLMetaData;
				if(this.GetParameterProperty(argInfo.Name, out symbolData))
                {
					isPartialDataType = symbolData.Mode == SymbolTransferMode.ByReference || symbolData.Mode == SymbolTransferMode.ByReferenceImplicit;
                    robSymbols = _scopeManager.GetArguments(_dclRapid, _url, symbolData.Mode, argInfo, _tpSearchBase, _showData, out expectedDataType, regExp );
                }
                else
                {
                    robSymbols = _scopeManager.GetArguments(_dclRapid, _url, argInfo, _tpSearchBase, _showData, out expectedDataType, regExp );
                }

                _argumentBrowser.DataType = expectedDataType;
				_argumentBrowser.Init(robSymbols, !isPartialDataType, expectedDataType);
                // The viewer item is updated only when the expected type URL found by the search
                // equals the argument's own type URL.
                if (expectedDataType == argInfo.DataTypeUrl)
                {
                    _argumentViewer.UpdateArgument( argInfo );
                }

				RobSymbolDynamic[] functionSymbols = new RobSymbolDynamic[0];
				if ( symbolData != null && symbolData.Mode == SymbolTransferMode.ByValue )
				{
					// Functions are filtered with the panel regex even when the browser used the
					// metadata filter.
					functionSymbols = _scopeManager.GetFunctionArguments( _dclRapid, _url, expectedDataType, _filterPnl.CreateRegExp() );
				}
				InitFunctionTab(functionSymbols);

                // An empty name skips selection. Otherwise the first item whose text equals the
                // name exactly is selected, scrolled into view, and its tab shown with the
                // function tab reset. When no item matches, the name is looked up among the
                // functions.
                if (nameToSelect != string.Empty)
                {
                    bool found = false;
                    for ( int i=0; i < _argumentBrowser.Items.Count; i++ )
                    {
                        if ( _argumentBrowser.Items[i].Text != string.Empty && nameToSelect == _argumentBrowser.Items[i].Text )
                        {
                            _argumentBrowser.SelectedIndex = i;
							_argumentBrowser.EnsureVisible(i);
                            found = true;
                            SetBrowserTabPage (0);
                            break;
                        }
                    }
                    if (!found)
                    {
                        ShowFunctionAsSelected(nameToSelect);
                    }
                    else
                    {
                        ResetFunctionTabSelection();
                    }
                }
                // Uses the current parameter's type, not argInfo's, to decide whether "New" is
                // disabled.
                disableNewItem( _parameter.DataType, _argumentBrowser );
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "UpdateArgumentBrowser", ge);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "UpdateArgumentBrowser", ex);
            }
        }

		/// <summary>
		/// Returns true only when a parameter named name exists among the routine parameters and
		/// its properties are returned. It loads the routine parameters on first use.
		/// </summary>
		private bool GetParameterProperty( string name, out DRAVEVIO.Robotics.Dcl.Rapid.SymbolData prop )
		{
			prop = null;
			try
			{
				if ( _routineParametersInfo == null)
				{
					this.InitRoutineParametersInfo();
				}
                if (_routineParametersInfo != null)
                {
                    foreach (SymbolInfo si in _routineParametersInfo)
                    {
                        if (si.Name == name)
                        {
                            prop = _module.GetSymbolProperties(si.SymbolUrl);
                            break;
                        }
                    }
                }
                return prop != null;
            }
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "GetParameterProperty", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetParameterProperty", ex);
			}
			return false;
		}

		private void InitRoutineParametersInfo()
		{
			try
			{
				// Searches declarations only, from the instruction's position, for a routine named
				// like the instruction. The first result's parameters are kept.
				SymbolInfo[] syminfos = _dclRapid.SearchSymbols(SymbolSearchMethod.ClosestUnused, SymbolSearchOutput.DeclaredOnly, 
                                                    _currentTextPos, _module.Info.Url,
                                                    string.Empty, this._instructionInfo.Name, SymbolType.Routine, true );
                if (syminfos != null &&  syminfos.Length > 0 && syminfos[0] != null)
                {
                    _routineParametersInfo = _module.GetRoutineParameters(syminfos[0].SymbolUrl);
                }
            }
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "InitRoutineParametersInfo", ge);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "InitRoutineParametersInfo", ex);
			}
		}

		/// <summary>
		/// Gets the argument that has <code>visibletindex</code> as
		/// number, where <code>_instructionInfo</code> only includes parameters that are visible.
		/// </summary>
		protected InstructionParameter GetArgument( int visibleindex )
		{
			InstructionParameter tmpParameter = null;
			try
			{
                int nOfParameters = 0;
                foreach( InstructionParameter parameter in _instructionInfo.Parameters )
                {
                    if(parameter.Visible){
				        if (nOfParameters == visibleindex)
				        {
					        tmpParameter = parameter;
					        break;
				        }
				        nOfParameters++;
                    }
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetArgument", ex);
			}
            return tmpParameter;
		}

        private void CheckRange(string value)
        {
            try
            {
                _bOutOfRange = false;
                double tmpValue = Convert.ToDouble(value);
                if ((tmpValue < MinXMLMetaDataRange || tmpValue > MaxXMLMetaDataRange) && DisplayLimits)
                {
                    _bOutOfRange = true;
                }
            }
            catch (Exception )
            {
            }
        }
		
		protected void ChangeValueOfArgumentViewerSelection( string newValue)
		{
			try
			{
				TpsCtrlArgumentViewerItem avItem;
				int selectedIndex = _argumentViewer.SelectedIndex;
				avItem = _argumentViewer.Arguments[selectedIndex];
				// The instruction-name item, number 0, ignores writes.
				if(avItem.ArgumentNumber > 0){
					InstructionParameter tmpParameter = GetArgument(avItem.ArgumentNumber - 1);
					// Semicolons are trimmed from both ends, so a viewer text like "reg1;" is
					// stored as "reg1".
					string trimmedValue = newValue.Trim(';');
					tmpParameter.Value = trimmedValue;
					// The viewer is rebuilt with the same argument selected, so its text picks up
					// the new value and its commas.
					InitArgumentViewer( avItem.ArgumentNumber );
					_argumentViewer.Invalidate();
                    CheckRange(trimmedValue);
                    // Any write enables the action item, even when the new value equals the old
                    // one.
                    base.ActionItem.Enabled = true;
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ChangeValueOfArgumentViewerSelection", ex);
			}
		}

		protected override void ArgumentViewer_argumentClicked(object sender, EventArgs e)
		{
			try
			{
				TpsCtrlArgumentViewerItem avItem;
				int selectedIndex = _argumentViewer.SelectedIndex;
				avItem = _argumentViewer.Arguments[selectedIndex];
				// An item's own Parameter takes precedence over a lookup by argument number.
				if( avItem.Parameter != null ){
					this._tmpParam = avItem.Parameter;
				}
				else{
				    this._tmpParam = GetArgument( avItem.ArgumentNumber - 1 );
                }

	            string filter = string.Empty;
	            int nOfItems = 0;
                // The items are counted for the tapped argument: its parameter is current from here.
                _parameter = this._tmpParam;
                UpdateXMLMetaDataInfo( _parameter.Name );
                ProcessFilterMetaData( ref filter, ref nOfItems );
				// The count uses the new parameter's stored or metadata filter. Too many items
				// asks first, and otherwise the viewer and browser switch to the argument at once.
				if( nOfItems > _FILTERBREAKPOINT )
                {
                    TAB.GTPUMessageBox.Show( this, new TAB.MessageBoxEventHandler( OnManyInstWarn_Closed ), 
						string.Format( _tpsRM.GetString("CINSTR_EXP_MANYITEMSWARN"), nOfItems.ToString()), 
						_tpsRM.GetString("CINSTR_EXP_MANYITEMSWARNCAP"), MessageBoxIcon.Question, MessageBoxButtons.YesNo );
				}
				else{
					this.UpdateNewArgument();
				}
			}
			catch( System.Exception ex){
				ExceptionHelp.HandleException( this, "ArgumentViewer_argumentClicked", ex );
			}
		}

		private void OnManyInstWarn_Closed( object sender, TAB.MessageBoxEventArgs me )
		{
			try
			{
				if(me.DialogResult == DialogResult.Yes)
                {
					this.UpdateNewArgument();
				}
				else
                {
					// Declining keeps the previous argument selected and brings its parameter
					// back.
					this.SetAVSelectionToPreviousIndex();
				}
			}
			catch( System.Exception ex) {
				ExceptionHelp.HandleException( this, "OnManyInstWarn_Closed", ex);
			}
		}

        /// <summary>
        /// Completes the switch to the tapped argument. A switch item, or the "\Name:=" label of an
        /// optional argument (the next item has the same number), does not stay selected. Selection
        /// goes back to the previous index and its parameter. Any other item fills the browser and
        /// becomes the fallback index. The 123 and ABC menus then follow the current parameter's
        /// type.
        /// </summary>
        private void UpdateNewArgument()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                TpsCtrlArgumentViewerItem avItem;
                int selectedIndex = _argumentViewer.SelectedIndex;
                avItem = _argumentViewer.Arguments[selectedIndex];
                // _tmpParam was set in ArgumentViewer_argumentClicked, which made it current for
                // the many-items count.
                _parameter = this._tmpParam;
                
                this.UpdateXMLMetaDataInfo (this._parameter.Name);
                this._updateFilter ();
                // The declared type decides: the viewer item may hold a copy typed by its value.
                _miChangeDataType.Enabled = GetArgument(avItem.ArgumentNumber - 1).DataType == "ANYTYPE#";
                if ( _parameter.DataType.IndexOf( "switch" ) > -1 )
                {
                    SetAVSelectionToPreviousIndex ();
                }
                else if ( !this._parameter.Required && _argumentViewer.Arguments.Count > selectedIndex + 1 )
                {
                    TpsCtrlArgumentViewerItem nextItem = _argumentViewer.Arguments[selectedIndex + 1];
                    //Skip if the next argument is part of this one
                    if ( nextItem.ArgumentNumber != avItem.ArgumentNumber )
                    {
                        SetAVSelection ( _parameter, selectedIndex );
                    }
                    else
                    {
                        SetAVSelectionToPreviousIndex ();
                    }
                }
                else
                {
                    SetAVSelection ( _parameter, selectedIndex );
                }
                // Unlike InitArgumentViewer, this ignores whether a numeric pad is open.
                if( RapidData.IsNumericRapidData(this._parameter.DataType) || this._parameter.DataType == "identno" )
                {
                    _mi123.Enabled = true;
                }
                else
                {
                    _mi123.Enabled = false;
                }

                this._miABC.Enabled = this._parameter.DataType == "string";
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "UpdateNewArgument", ge);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException( this, "UpdateNewArgument", ex );
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// </summary>
        protected override void ArgumentBrowser_ItemActivate (object sender, EventArgs e)
        {
            TpsCtrlRapidDataAdd rapidDataDialog = null;
            try
            {
                DRAVEVIO.Robotics.Tps.Windows.Forms.ListView listView = sender as DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
                RobSymbolDynamic robSymbol = (RobSymbolDynamic)listView.SelectedItem.Tag;
                // Selecting a function writes a call of it with an empty expression for each
                // required parameter. The previous viewer text is saved first. If the call text
                // contains "<EXP>", the expression editor opens on it with the symbol as sender,
                // so the cursor moves right, and a cancel restores the saved text.
                if ( robSymbol.Type == SymbolType.Function ) // Selected item is a function
                {
	                if ( this._expParser == null )
	                {
	                    // The parser is created on the first function pick and reused.
	                    this.CreateExpressionParser();
	                }
                    // Create new function instance
	                Function functionInstance = Function.CreateFromSInfo( this._expParser, robSymbol );
	                foreach ( Function.Parameter parameter in functionInstance.Parameters )
	                {
		                if ( parameter.Required )
		                {
			                functionInstance.AddArgument( parameter, Expression.CreateEmpty(), false );
		                }
	                }
	               _restoreOnExpCancelText = _argumentViewer.SelectedText;
	               ChangeValueOfArgumentViewerSelection( functionInstance.Text );

                    // Open expression editor on function
	               if( functionInstance.Text.IndexOf("<EXP>") > -1 ){
		               CmdItemInsertExpression_MenuItemPressed( robSymbol, EventArgs.Empty );
	               }
	               else{
	                   _restoreOnExpCancelText = string.Empty;
	               }
                }
                else
                {
                     ResetFunctionTabSelection();
                     // The "new data" entry is recognised by its resource text together with the
                     // Declaration type. The surrounding routine's statement extent is recorded in
                     // _tpPrevStmtExt, so that RapidDataAdd_Closed can compute the row shift
                     // caused by the inserted declaration.
                     if ( robSymbol.Name == _tpsRM.GetString( "CINSTR_NEW" ) && robSymbol.Type == SymbolType.Declaration )
                     {
                         TextPos tpDeclarations = TextPos.Empty;
                         string contrlUrl = _url;
                         // Keeps only the last path segment of _url: "a/b/c" gives "c".
                         int i = contrlUrl.LastIndexOf( '/' );
                         if ( i != -1 )
                         {
                             contrlUrl = contrlUrl.Substring( i + 1 );
                         }
                         SymbolInfo siRout = this.GetSurroundingRoutine();
                         if( siRout != null )
                         {
                             _module.GetObjectListExt( siRout.Url,
                                 RobObjectListType.Statement, out _tpPrevStmtExt );
                         }
                         _module.GetObjectListExt( _url,
                             RobObjectListType.Declarations,
                             out tpDeclarations );
                         rapidDataDialog = new TpsCtrlRapidDataAdd();
                         rapidDataDialog.Init( contrlUrl, _url, robSymbol.Url, tpDeclarations );
                         // The dialog is disposed in RapidDataAdd_Closed. The catch below disposes
                         // it only if opening fails.
                         rapidDataDialog.Closed += new EventHandler( RapidDataAdd_Closed );
                         rapidDataDialog.ShowMe( this );
                     }
                     else if ( robSymbol.Name == _tpsRM.GetString( "CINSTR_NEW_PROCEDURE" ) && robSymbol.Type == SymbolType.Procedure )
                     {
                         TpsCtrlAddRoutine routineDialog = new TpsCtrlAddRoutine(_dclRapid, _module.Info.TaskInfo ); 
                         routineDialog.Closed += new EventHandler(AddRoutine_Closed);
                         routineDialog.ShowMe(this);
                     }
                     else 
                     {
                        // Handles user-selection in browser!
    					string selection = robSymbol.Name;
    					if ( robSymbol.Type == SymbolType.Declaration )
                        {
    					    // For the "*" entry the value is built from the instruction's tool and
    					    // work object. A single visible tooldata and a single visible wobjdata
    					    // are used. A second visible parameter of either type clears both, and
    					    // empty strings are passed on. A failed build shows a message and
    					    // writes nothing.
    					    if ( robSymbol.Name == "*" )
	                        {
		                        string tooldata = string.Empty;
		                        string wobjdata = string.Empty;
		                        foreach( InstructionParameter param in this._currentInstruction.GetInstructionParameters() )
		                        {
			                        if ( param.DataType == "tooldata" && param.Visible ){
				                        if ( tooldata == string.Empty ){
					                        tooldata = param.Value;
				                        }
				                        else{ // more than one active tool. can't infer
					                        tooldata = string.Empty;
					                        wobjdata = string.Empty;
					                        break;
				                        }
			                        }
			                        if ( param.DataType == "wobjdata" && param.Visible)
			                        {
				                        if ( wobjdata == string.Empty ){
					                        wobjdata = param.Value;
				                        }
				                        else{ // more than one active workobject. can't infer
					                        tooldata = string.Empty;
					                        wobjdata = string.Empty;
					                        break;
				                        }
			                        }
		                        }
		                        DRAVEVIO.Robotics.Dcl.Rapid.Task tsk = new Task( this._module.Info.TaskInfo );
		                        try
		                        {
			                        selection = tsk.GetRobTargetString( tooldata, wobjdata );
		                        }
		                        catch( GeneralException ge ){
			                        string infoMessage = this._tpsRM.GetString("CINSTR_TXT_INLERRDEFAULT");
			                        // Known error codes select a more specific message, and any
			                        // other code keeps the default one.
			                        switch (ge.HResult) 
			                        {
			                            case (int)DRAVEVIO.Robotics.Dcl.ReturnCodeRobAPI.GetHomePositionNoValidTool:
			                                infoMessage = this._tpsRM.GetString("CINSTR_TXT_INLERRTOOL");
			                                break;
			                            case (int)DRAVEVIO.Robotics.Dcl.ReturnCodeRobAPI.GetHomePositionNoValidWObj:
			                                infoMessage = this._tpsRM.GetString("CINSTR_TXT_INLERRWOBJ");
			                                break;
			                            case (int)DRAVEVIO.Robotics.Dcl.ReturnCodeRobAPI.GetHomePositionNoReliableRef:
			                                infoMessage = this._tpsRM.GetString("CINSTR_TXT_INLERRNOMECH");
			                                break;
			                        }
                                    TAB.GTPUMessageBox.Show(this, null, infoMessage, this._tpsRM.GetString("CINSTR_TXT_INLERRCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				                    ExceptionHelp.TraceHandledSystemExceptions( this, "ArgumentBrowser_ItemActivate", ge, " Could not get RobTarget! " );
			                        return;
		                        }
		                        finally
		                        {
			                        if (tsk != null)
			                        {
				                        tsk.Dispose();
			                        }
		                        }
	                        } // if ( robSymbol.Name == "*")
	                        // Other declaration entries write the symbol's name directly.
	                        this.ChangeValueOfArgumentViewerSelection( selection );
                        } // if ( robSymbol.Type == SymbolType.Declaration )
                        else
                        {
                     // A data symbol is written and its previous text saved. If the symbol has a
                     // dimension other than 0 and other than the parameter's, the expression
                     // editor opens with the symbol, showing the array index entry. Otherwise the
                     // saved text is cleared.
                     this._restoreOnExpCancelText = _argumentViewer.SelectedText;
                     this.ChangeValueOfArgumentViewerSelection( selection );
							int dim = RobSymbolDynamic.GetDimension(robSymbol);
							if (dim > 0 && dim != _parameter.Dimension) //use the parameter Declaration dimension
						{
                            CmdItemInsertExpression_MenuItemPressed(robSymbol, EventArgs.Empty);
						}
                     else
                     {
                         this._restoreOnExpCancelText = string.Empty;
                     }
                        }
                    } // not add new ...
                } // handle selected item
            }
            catch( System.Exception ex) {
                if ( rapidDataDialog != null )
                {
                 rapidDataDialog.Dispose();
                }
                rapidDataDialog = null;
                ExceptionHelp.HandleException( this, "ArgumentBrowser_ItemActivate", ex);
            }
        }

        protected override void DummyTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Every change in the numeric pad's text box is written to the selected argument
                // at once, and its range is checked on each change.
                ChangeValueOfArgumentViewerSelection(_nPTextBox.Text);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "DummyTextBox_TextChanged", ex);
            }
        }
	}
}
