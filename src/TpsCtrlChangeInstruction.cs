using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Controls.TpsCtrlChangeInstrucution;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Globalization;
using DRAVEVIO.Robotics.Tps.Settings;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;

// The Classes contains code to edit instructions and data objects reference of various instructions
// such as move, set, etc ... .
// The user single clicks on a robot code in the Teach program tree, which will start the program editor
// with a select text window containing three items:
// - Data object reference
// - Expression
// - Instruction
// 
// The selected item will start one of the corresponding editors or the text will be presented in a
// alphanumeric edit pad without any decoding.
//
// Data object reference is a direct reference to a variable, persistent or reference constant 
//
// Expression is a calculation that includes data object references, operators and potentialy 
//  referneces to functions.
//  An expression will have the following look:
//  my_data_object - 1 + SomeTask:DataValue * MY_CONSTANT + my_function_1(pers) - my_function_2(pers, MY_CONSTANT + 12) * 13
//
// Instruction shall contain all other robot code instructions.


namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    ///  The Class holds code to edit instructions and data reference statements
    /// </summary>
	public class TpsCtrlChangeInstruction : GTPUMasterDialog_Input1
	{
		private static bool _bHiddenArgumentFeature = false;
		private static string _ST_ID = "<ID>";
		
		private const string _desCUSTOMER_XML = "/Temp/rapid_edit_rules.xml";
		private const string _srcCUSTOMER_XML = "(HOME$)/rapid_edit_rules.xml";
		
        private const string _dstXMLMetaDataRegFilePath = "/Temp/rapid_metadata_registry.xml";
		private const string _srcXMLMetaDataRegFilePath = "(INTERNAL$)/rapid_metadata_registry.xml";
		
		private Font _font;
		private ListView _listView;

		private ColumnHeader _col1;
		private ColumnHeader _col2;
		private Rapid _dclRapid;
		private TextPos _currentTextPos;

		private MenuItem _miOptArg;
						
		private TpsResourceManager _tpsRM;
		
		private Instruction _currentInstruction;
		private InstructionInfo _instructionInfo;
		private InstructionInfo _instructionInfoClone;
		
		private TpsCtrlChangeIFStatement _changeIFStatement;
		private TpsCtrlChangeFORStatement _changeFORStatement;
		private TpsCtrlChangeTESTStatement _changeTESTStatement;
		private TpsCtrlEditDataObjectReference _ctrlEditRapidObjectReference;
		private TpsCtrlProcCallWizard _ctrlProcWizard;

		private Hashtable _customerHideArgAttribute;
		private Hashtable _custRangeFilterAttr;
		
		private TpsCtrlChangeArgument _tpsCtrlChangeArgument;
		private Module _module;
		private bool _close;
		private bool _bCrtnRemoved;

		private bool _declarationsNeeded = false;
		public bool DeclarationsNeeded
		{
			get {return _declarationsNeeded;}
		}

		string[] _declarationTexts = null;
		public string[] DeclarationTexts
		{
			// Callers never get null; an empty array stands for "no declarations".
			get { try { if (_declarationTexts == null) _declarationTexts = new string[0]; }
					catch (Exception exc) { ExceptionHelp.GenerateException(this, "get_DeclarationTexts", exc); }
					return _declarationTexts; }
		}

		public string InstructionText
		{
			get 
			{
				string instrText = string.Empty;
				try 
                { 
                    instrText = GetInstructionText(); 
                }
				catch (Exception exc) 
                { 
                    ExceptionHelp.GenerateException(this, "get_InstructionText", exc); 
                }
				return instrText; 
			}
		}

		private string _alphaPadResult = string.Empty;
		private string _after = string.Empty;
		private string _before = string.Empty;

		private ObjectInfo _oInfo;
		private TextCollection _tcOfStoredVariables;		
        
		/// <summary> 
        /// Constructor that will send the ObjectInfo, the ModuleInfo, the text thats
        /// points to for example IF or the instruction and the Argument number of interrest
		/// The Pointed Robot code will decide if it is an IF, FOR, TEST, DATA OBJ or any instruction. 
        /// </summary>
		/// <param name="oInfo">Specifies the object information of the item to edit</param>
		/// <param name="moduleInfo">Specifies the module information of the module containing 
        /// the robot code object that shall be edited</param>
		/// <param name="selectedText">The text of the robot code</param>
		/// <param name="nArgNo">Argument number that contains a refrence to either an expression or a
		/// data object reference or a the argument shall contain an instruction. </param>
		public TpsCtrlChangeInstruction(ObjectInfo oInfo, ModuleInfo moduleInfo, string selectedText, int nArgNo)
		{
			try 
			{
				_module = new Module(moduleInfo);
				_tpsRM = new TpsResourceManager();
				_currentTextPos = oInfo.Position;
				
				InitializeComponent();
				InitMasterDlg();
				_dclRapid = new Rapid();
				// A positive argument number means the caller wants one argument edited and the
				// dialog closed afterwards, so OK or Cancel in that editor ends the whole dialog.
				_close = nArgNo > 0;
				_oInfo = oInfo;
				
				Init(oInfo, selectedText, nArgNo);
				ProcessRapidMetaDataXmlFiles();
			}
			catch(GeneralException exc)
			{
				// The partly built dialog is disposed before the error is passed on, so the caller
				// never receives it.
				this.Dispose();
				ExceptionHelp.ReThrowException(this, "TpsCtrlChangeInstruction", exc);
			}
			catch(Exception exc)
			{
				this.Dispose();
				ExceptionHelp.GenerateException(this, "TpsCtrlChangeInstruction", exc);
			}
		}
        
		/// <summary>
        /// Constructor that will send the instruction information of interrest, the ModuleInfo 
		/// for the current module, the Textposition of the instruction and the argument name 
		/// and value of spesific interrest.
        /// </summary>
		/// <param name="instrInfo">Instruction information for the current instruction detail view</param>
		/// <param name="textPos">Specifies the object information of the item to edit</param>
		/// <param name="moduleInfo">Specifies the module information of the module containing 
        /// the robot code object that shall be edited</param>
		/// <param name="argumentValue">The argument name and its value </param>
		public TpsCtrlChangeInstruction(InstructionInfo instrInfo,  TextPos textPos, ModuleInfo moduleInfo, string argumentValue)
		{
			try 
			{
				_module = new Module(moduleInfo);
				_currentTextPos = textPos;
				_instructionInfo = instrInfo;
				_tpsRM = new TpsResourceManager();
				
				InitializeComponent();
				InitMasterDlg();
				_dclRapid = new Rapid();
				_close = true;
				
				OpenChangeArguments(instrInfo, argumentValue);
				ProcessRapidMetaDataXmlFiles();
			}
			catch(GeneralException exc)
			{
				this.Dispose();
				ExceptionHelp.ReThrowException(this, "TpsCtrlChangeInstruction", exc);
			}
			catch(Exception exc)
			{
				this.Dispose();
				ExceptionHelp.GenerateException(this, "TpsCtrlChangeInstruction", exc);
			}
		}

		/// <summary>
        /// Constructor that initializes the Change Instruction Editor to show arguments value for result.
        /// It helps case where editor is launched from out of Instruction Details view in Program Editor.
        /// </summary>
		/// <param name="instrInfo">Instruction information for the current instruction detail view</param>
		/// <param name="textPos">Specifies the object information of the item to edit</param>
		/// <param name="moduleInfo">Specifies the module information of the module containing 
        /// the robot code object that shall be edited</param>
		public TpsCtrlChangeInstruction(InstructionInfo instrInfo,  TextPos textPos, ModuleInfo moduleInfo, int indexOfParameterToShow)
		{
            try
            {
                _module = new Module(moduleInfo);
                _currentTextPos = textPos;
                _instructionInfo = instrInfo;
                _tpsRM = new TpsResourceManager();

                InitializeComponent();
                InitMasterDlg();
                _dclRapid = new Rapid();
                _close = true;

                // RETURN and RAISE get their own editors using the first parameter. Every other
                // instruction opens the chosen parameter, and ":=" marks an assignment.
                if (instrInfo.Name.ToLower() == "return")
                {
                    ViewReturnStatement(instrInfo.Parameters[0].Value, instrInfo.Parameters[0].DataType);
                }
                else if (instrInfo.Name.ToLower() == "raise")
                {
                    ViewRaiseStatement(instrInfo.Parameters[0].Value, instrInfo.Parameters[0].DataType);
                }
                else
                {
                    OpenTpsCtrlExpression(instrInfo.Parameters[indexOfParameterToShow], instrInfo.Name == ":=");
                }
                ProcessRapidMetaDataXmlFiles();
            }
            catch (GeneralException exc)
            {
                this.Dispose();
                ExceptionHelp.ReThrowException(this, "TpsCtrlChangeInstruction", exc);
            }
            catch (Exception exc)
            {
                this.Dispose();
                ExceptionHelp.GenerateException(this, "TpsCtrlChangeInstruction", exc);
            }
		}
        
        /// <summary>
		///Cleanup any resources being used
        /// </summary>
		protected override void Dispose( bool disposing )
		{
			try		
			{
				// Guards against a second dispose, since failed constructors dispose before
				// rethrowing.
				if(!IsDisposed)
				{
					if( disposing )
					{
						if(_dclRapid != null)					_dclRapid.Dispose();
						if(_listView != null)					_listView.Dispose();							
						if(_changeIFStatement != null)			_changeIFStatement.Dispose();
						if(_changeFORStatement != null)			_changeFORStatement.Dispose();
						if(_changeTESTStatement != null)		_changeTESTStatement.Dispose();
						if(_ctrlEditRapidObjectReference != null) _ctrlEditRapidObjectReference.Dispose();
						if(_ctrlProcWizard != null)				_ctrlProcWizard.Dispose();
						_ctrlProcWizard = null;
						if(_module != null) 
							_module.Dispose();
						_module = null;					
					}
					base.Dispose( disposing );
				}
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "Dispose", exc);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "Dispose", exc);
			}
		}

		/// <summary>
        /// Set the variables to be declared.
        /// </summary>
		/// <param name="tc">textcollection of the available data</param>
		/// <param name="index">At which selected item shall we cut the text collection</param>
		public void SetVariablesToDeclare(TextCollection tc, int index)
		{
			try 
			{
				_tcOfStoredVariables = new TextCollection();
				// The index is inclusive: index 2 keeps items 0, 1 and 2. A negative index leaves
				// an empty collection.
				for(int i = 0; i <= index; i++)
				{
					_tcOfStoredVariables.Add(tc[i]);
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "SetVariablesToDeclare", exc); 
			}
		}

		/// <summary>
        /// Get the variables to be declared.
        /// </summary>
		/// <returns></returns>
		public TextCollection GetVariablesToDeclare()
		{
			try 
			{
				if(_tcOfStoredVariables == null)
					_tcOfStoredVariables = new TextCollection();
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "GetVariablesToDeclare", exc); 
			}
			return _tcOfStoredVariables;
		}

        /// <summary>
        /// Called from several constructors to Open up the right editor depending on the ObjectType
        /// that was selected in the program tree. 
        /// </summary>
		/// <param name="oInfo">Specifies the object information of the item to edit</param>
		/// <param name="selText">The text of the robot code</param>
		/// <param name="nArgNo">Argument number that contains either an expression or a
		/// data object reference or a the argument shall contain an instruction. </param>
		private void Init(ObjectInfo oInfo, string selText, int nArgNo)
		{
			try 
			{
				switch( oInfo.Type ) 
				{
					case ObjectType.IF_STATEMENT:
					case ObjectType.ELSEIF_STATEMENT:
						OpenIfStatementEditor(selText);						
						break;
					case ObjectType.FOR_STATEMENT:
						OpenForStatementEditor(selText);
						break;
					case ObjectType.TEST_STATEMENT:
					case ObjectType.CASE_STATEMENT:
						OpenTestStatementEditor(selText);
						break;
					case ObjectType.CONNECT_STATEMENT:
						OpenConnectStatementEditor(oInfo, selText);
						break;
					case ObjectType.GOTO_STATEMENT:
						OpenGotoStatementEditor(oInfo, selText);
						break;
					case ObjectType.ROUTINE_CALL_PH:
						OpenObjectNameRefEditor(oInfo, selText, null);
						break;
					case ObjectType.LABEL_STATEMENT:
						OpenLabelStatementEditor(oInfo, selText);						
						break;
					case ObjectType.PLACE_HOLDER:
						DispatchPlaceHolderObject(oInfo, selText);
						break;
					case ObjectType.DATAREFERENCE_PH:
						OpenDataObjectRefEditor(oInfo, selText);
						break;
					case ObjectType.ASSIGN_STATEMENT:
                        ObjectInfo statementInfo = _module.GetStatement(oInfo.Position);
                        if (statementInfo.Type == ObjectType.INSTRUCTION)
                        {
                            OpenExpEditor(oInfo, selText);
                        }
                        else
                        {
						    OpenExpEditor(oInfo, selText);
                        }
						break;
					case ObjectType.EXPRESSION_PH:
						OpenObjectNameEditor(oInfo, selText);
						break;
					case ObjectType.INSTRUCTION_PH:
						TextPos pos = _module.GetTextPosFromArgumentNr(oInfo.Position, nArgNo);
						if(pos != null)
						{
							ObjectInfo oObj = _module.GetObject(pos, ObjectDestination.THIS_LEVEL);
							if(oObj.ExpressionType == ObjectExpType.EXPRESSION)
							{
								string text = _module.GetText(oInfo.Position.StartRow, oInfo.Position.EndRow);
								// Object columns are 1-based, hence StartColumn - 1. If the
								// argument starts at column 7 of "  MoveL p1;", _before is "
								// MoveL", which trimming turns into "MoveL".
								_before = text.Substring(0, oObj.Position.StartColumn - 1);
								_before = _before.TrimStart("\t ".ToCharArray());
								// EndColumn is used as a 0-based start, so _after begins just
								// after the argument's last character. The trailing newline is
								// removed so the edited text does not end up with two.
								_after = text.Substring(oObj.Position.EndColumn);
								_after = _after.TrimEnd("\n".ToCharArray());
                                
								OpenExpEditor(oObj, _module.GetText(oObj.Position));
							}
							else
							{
								ViewInstructionArguments(nArgNo);
							}
						}
						else
						{
							ViewInstructionArguments(nArgNo);
						}
						break;
					case ObjectType.RETURN_STATEMENT:
						ViewReturnStatement(selText, string.Empty);  
						break;
					case ObjectType.RAISE_STATEMENT:
						ViewRaiseStatement(selText, "errnum"); 
						break;
					case ObjectType.INSTRUCTION:
						ViewStatement();
						break;

					case ObjectType.COMMENT_STATEMENT:
						OpenCommentEditor(oInfo, selText);
						break;

					default:
						break;
				}//switch
			}
			catch(GeneralException exc)
			{
				 ExceptionHelp.ReThrowException(this, "Init", exc);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "Init", exc);
			}
		}

        /// <summary>
        /// Called from Init if the selected object in the programtree was a comment
        /// </summary>
		/// <param name="oInfo">oInfo is the object info about the object that was selected in the program tree</param>
		/// <param name="selText">selected is the text of the selected object in the program tree</param>
        private void OpenCommentEditor(ObjectInfo oInfo, string selText)
		{
			AlphaPad ap = null;
			try 
			{
				ap = new AlphaPad();
				ap.Closed += new EventHandler(onCommentEditor_Closed);
				// Surrounding newlines and spaces are removed for editing; the edited text
				// replaces the selection as is.
				_alphaPadResult = selText.Trim("\n ".ToCharArray());
                ap.SelectedText = _alphaPadResult;
				ap.ShowMe(this);
			}
			catch(Exception exc)
			{
                if (ap != null)
                    ap.Dispose();
                ap = null;
                ExceptionHelp.GenerateException(this, "OpenCommentEditor", exc);
			}
		}

		private void onCommentEditor_Closed(object sender, EventArgs e)
		{
			AlphaPad ap = null;
			try 
			{
				ap = (AlphaPad)sender;
				if( ap.DialogResult == DialogResult.OK) 
				{
					_alphaPadResult = ap.SelectedText;
					ActionItem_Click(null, null);
				}
				else 
				{
					CancelItem_Click(null, null);
				}
			
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this, "onCommentEditor_Closed", exc); 
			}
			finally 
			{
                if (ap != null)
                    ap.Dispose();
			    ap = null;
			}
		}

		/// <summary>
		/// This function checks the target of the selected object.
		/// 
		/// If the target is a FOR statement an Alpha Pad will be shown for editing.
		/// </summary>
		///
		/// - OpenAlphaPadEx shows an Alpha Pad, which accepts a valid identifier.
		/// <param name="oInfo">oInfo is the object info about the object that was selected in the program tree</param>
		/// <param name="selText">selected is the text of the selected object in the program tree</param>
		private void OpenObjectNameEditor(ObjectInfo oInfo, string selText)
		{
			try 
			{
				ObjectInfo targetInfo = null;
				try
				{
					// Checks what the source does. 
					targetInfo = _module.GetObject(oInfo.Position, ObjectDestination.TARGET);
				}
				catch (GeneralException exc)
				{
					ExceptionHelp.TraceUnhandledSystemExceptions(this, "OpenObjectNameEditor", exc);
                    targetInfo = null;
				}
				if(targetInfo != null)
				{
					switch( targetInfo.Type ) 
					{
					case ObjectType.FOR_STATEMENT:
							OpenAlphaPadEx(selText);
						break;
					}
				}
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "OpenObjectNameEditor", exc);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "OpenObjectNameEditor", exc);
			}
		}

        /// <summary>
        /// If the Object was not one of the definable editor the selected text will be fed into
        /// the TpsCtrlExpressionEditor for editing in a more readable view.
        /// </summary>
		/// <param name="oInfo">oInfo is the object info about the object that was selected in the program tree</param>
		/// <param name="selText">selected is the text of the selected object in the program tree</param>
        private void OpenExpEditor(ObjectInfo oInfo, string selText)
		{
			try 
			{
				InstructionParameter pInfo = GetStatementInfoInner(_module.Info.Url, oInfo.Position, selText);
				if(oInfo.DataType != string.Empty)
				{
					pInfo.DataType = oInfo.DataType;
				}
				OpenTpsCtrlExpression(pInfo, false);
			} 
			catch(GeneralException exc) 
			{
				ExceptionHelp.ReThrowException(this, "OpenExpEditor", exc);
			} 
			catch(Exception exc) 
			{
				ExceptionHelp.GenerateException(this, "OpenExpEditor", exc);
			}
		}
        
		/// <summary>
		/// This function open the TpsCtrlEditDataObjectReference Dialog.
		/// </summary>
		/// <param name="oInfo">oInfo is the object info about the object that was selected in the program tree</param>
		/// <param name="selText">selected is the text of the selected object in the program tree</param>
		private void OpenDataObjectRefEditor(ObjectInfo oInfo, string selText)
		{
			try 
			{
				OpenDataObjectRefEditor(oInfo.DataType, selText);
			} 
			catch(GeneralException exc) 
			{
				ExceptionHelp.ReThrowException(this, "OpenDataObjectRefEditor", exc);
			} 
			catch(Exception exc) 
			{
				ExceptionHelp.GenerateException(this, "OpenDataObjectRefEditor", exc);
			}

		}

		/// <summary>
		/// Open Up a valid dataype selector witch creates a valid dataobject of all possible datatype
		/// as an reference.
		/// </summary>
		/// <param name="datatype">valid datatype</param>
		/// <param name="selText">Text that sholud be the refrence value</param>
		private void OpenDataObjectRefEditor(string datatype, string selText)
		{
			try 
			{
				// Only one data reference editor is kept; a previous one is disposed before a new
				// one is made.
				if(_ctrlEditRapidObjectReference != null) _ctrlEditRapidObjectReference.Dispose();
				// The editor gets the position of the selected object, so this path needs _oInfo
				// from the first constructor.
				_ctrlEditRapidObjectReference = new TpsCtrlEditDataObjectReference(datatype, selText, _module, _dclRapid, _oInfo.Position);
				_ctrlEditRapidObjectReference.Closed+=new EventHandler(_ctrlEditRapidObjectReference_Closed);
				_ctrlEditRapidObjectReference.ShowMe(this);
			} 
			catch(GeneralException exc) 
			{
				ExceptionHelp.ReThrowException(this, "OpenDataObjectRefEditor", exc);
			} 
			catch(Exception exc) 
			{
				ExceptionHelp.GenerateException(this, "OpenDataObjectRefEditor", exc);
			}
		}
														 
		private void _ctrlEditRapidObjectReference_Closed(object sender, EventArgs e)
		{
			try
			{
				if(_ctrlEditRapidObjectReference.DialogResult == DialogResult.OK) 
				{
					_alphaPadResult = _ctrlEditRapidObjectReference.RapidDataName;
					ActionItem_Click(null, null);
				}
				else 
				{
					CancelItem_Click(null, null);
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this, "_ctrlEditRapidObjectReference_Closed", exc);
			}
			finally
			{
				if(_ctrlEditRapidObjectReference != null) _ctrlEditRapidObjectReference.Dispose();
				_ctrlEditRapidObjectReference = null;

			}
		}

        /// <summary>
        /// Called from the Init function if the pointed object in the program tree was a placeholder. 
		/// Its the menu list PLACE_HOLDER where all expections for the special editors are opened first.
		/// If the reference was not one of the special editors the text will be fed into expression editor.
        /// </summary>
		/// <param name="oInfo">oInfo is the object info about the object that was selected in the program tree</param>
		/// <param name="selText">selected is the text of the selected object in the program tree</param>
        private void DispatchPlaceHolderObject(ObjectInfo oInfo, string selText)
		{
			try {
				ObjectInfo targetInfo = null;
				try
				{
					targetInfo = _module.GetObject(oInfo.Position, ObjectDestination.TARGET);
				}
				catch (GeneralException exc)
				{
					targetInfo = null;
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "DispatchPlaceHolderObject", exc);
				}
				if(targetInfo != null) 
				{
					switch( targetInfo.Type ) 
					{
						case ObjectType.LABEL_STATEMENT:
                            OpenLabelStatementEditor(oInfo, selText);
							break;
						case ObjectType.CONNECT_STATEMENT:
							// A CONNECT placeholder without a data type is the trap routine name
							// and opens the routine browser. One with a type is the interrupt
							// variable, which gets the data reference editor.
							if(oInfo.DataType == string.Empty) {
								OpenObjectNameRefEditor(oInfo, selText, targetInfo);
							}
							else {
								OpenDataObjectRefEditor(oInfo, selText);
							}
							break;
						case ObjectType.GOTO_STATEMENT:
							OpenObjectNameRefEditor(oInfo, selText, targetInfo);
							break;
						case ObjectType.FOR_STATEMENT:
							// A FOR placeholder without a data type is the loop variable and must
							// be a plain identifier. The range values have a type and go to the
							// expression editor.
							if(oInfo.DataType == string.Empty)
							{
								OpenAlphaPadEx(selText);
							}
							else
							{
								OpenExpEditor(oInfo, selText);
							}
							break;
						case ObjectType.INSTRUCTION:
						{
							ObjectChildren pChildren = (ObjectChildren) _module.GetObjectChildren(targetInfo.Position);
							TextPos pos = pChildren.GetDataObjectReference();
							// All four coordinates must match. This holds only when the
							// placeholder is the instruction's data object reference; every other
							// argument goes to the expression editor.
							if(oInfo.Position.StartRow == pos.StartRow && oInfo.Position.StartColumn == pos.StartColumn 
								&& oInfo.Position.EndRow == pos.EndRow && oInfo.Position.EndColumn == pos.EndColumn) 
							{
								OpenDataObjectRefEditor(oInfo, selText);
							}
							else 
							{
								OpenExpEditor(oInfo, selText);
							}
						}
							break;
						case ObjectType.IF_STATEMENT:
						case ObjectType.WHILE_STATEMENT:
						case ObjectType.ELSE_STATEMENT:
						case ObjectType.TEST_STATEMENT:
						case ObjectType.INSTRUCTION_PH:
						case ObjectType.ELSEIF_STATEMENT:
						case ObjectType.CASE_STATEMENT:
							OpenExpEditor(oInfo, selText);
							break;
						default:
							break;
					}
				}
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "DispatchPlaceHolderObject", exc);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "DispatchPlaceHolderObject", exc);
			}
		}

        /// <summary>
        /// Called from the DispatchPlaceHolderObject if the target was a labelstatement
        /// </summary>
		/// <param name="oInfo">oInfo is the object info about the object that was selected in the program tree</param>
		/// <param name="selText">selected is the text of the selected object in the program tree</param>
		private void OpenLabelStatementEditor(ObjectInfo oInfo, string selText)
		{
			AlphaPad ap = null;
			try 
			{
				ap = new AlphaPad();
				ap.Closed+=new EventHandler(onLabelStatementEditor_Closed);
				_alphaPadResult = selText.Trim("\n ".ToCharArray());
				// Colons at the end are removed for editing. onLabelStatementEditor_Closed adds
				// exactly one back if the result, ignoring trailing spaces, does not already end
				// with one.
				_alphaPadResult = _alphaPadResult.TrimEnd(":".ToCharArray());
                ap.SelectedText = _alphaPadResult;
				ap.ShowMe(this);
			}
			catch(Exception exc)
			{
				if(ap != null) ap.Dispose();
				ExceptionHelp.GenerateException(this, "", exc);
			}
		}

		private void onLabelStatementEditor_Closed(object sender, EventArgs e)
		{
			AlphaPad ap = null;
			try 
			{
				ap = (AlphaPad)sender;
				if(ap.DialogResult == DialogResult.OK) 
				{
					_alphaPadResult = ap.SelectedText;
					// Checks for the colon, ignoring trailing spaces, so a label typed with or
					// without it comes back as "name:".
					if(!_alphaPadResult.TrimEnd(' ').EndsWith(":"))
						_alphaPadResult += ":";
					ActionItem_Click(null, null);
				}
				else 
				{
					CancelItem_Click(null, null);
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this, "onLabelStatementEditor_Closed", exc);
			}
			finally 
			{
				if(ap != null) ap.Dispose();
				ap = null;
			}
		}

        /// <summary>
        /// Called from Init function if the pointed robot code was a goto statement
        /// </summary>
		/// <param name="oInfo">oInfo is the object info about the object that was selected in the program tree</param>
		/// <param name="selText">selected is the text of the selected object in the program tree</param>
		private void OpenGotoStatementEditor(ObjectInfo oInfo, string selText)
		{
			TpsCtrlChangeGotoStatement cgs = null;
			try 
			{
				cgs = new TpsCtrlChangeGotoStatement(oInfo, selText, _dclRapid, _module);
				cgs.Closed+=new EventHandler(onChangeGoto_Closed);
				cgs.ShowMe(this);
			}
			catch(GeneralException exc)
			{
				if(cgs != null) cgs.Dispose();
				cgs = null;
				ExceptionHelp.ReThrowException(this, "", exc);

			}
			catch(Exception exc)
			{
				if(cgs != null) cgs.Dispose();
				cgs = null;
				ExceptionHelp.GenerateException(this, "", exc);
			}
		}

        /// <summary>
        /// Called from Init function if the pointed robot code was a routine call placeholder,
		/// or from DispatchPlaceHolderObject for CONNECT and GOTO statements
        /// </summary>
		/// <param name="oInfo">oInfo is the object info about the object that was selected in the program tree</param>
		/// <param name="selText">selected is the text of the selected object in the program tree</param>
		private void OpenObjectNameRefEditor(ObjectInfo oInfo, string selText, ObjectInfo smtInfo)
		{
			try
			{
				ObjectInfo sInfo = smtInfo;
				try
				{
					if(sInfo == null)
						sInfo = _module.GetStatement(oInfo.Position);
				}
				catch (GeneralException exc)
				{
					sInfo = null;
					ExceptionHelp.TraceUnhandledSystemExceptions(this, "OpenObjectNameRefEditor", exc);
				}
				string actionText = string.Empty;
				string title = string.Empty;
				SymbolType symbolType = SymbolType.PROCEDURE;
				if(sInfo != null) 
				{
					switch( sInfo.Type ) 
					{
						case ObjectType.CONNECT_STATEMENT:
							symbolType = SymbolType.TRAPROUTINE;
							title = _tpsRM.GetString("CHANGEINSTR_TXT_BROWSETRAPCAPTION");
							actionText  = _tpsRM.GetString("CHANGEINSTR_TXT_BROWSETRAPACTION");
							break;
						case ObjectType.GOTO_STATEMENT:
							symbolType = SymbolType.LABEL;
							title = _tpsRM.GetString("CHANGEINSTR_TXT_BROWSELBLCAPTION");
							actionText  = _tpsRM.GetString("CHANGEINSTR_TXT_BROWSELBLACTION");
							break;
					}
					if(sInfo.Type == ObjectType.CONNECT_STATEMENT ) 
					{
						TpsCtrlTrapCallWizard twiz = new TpsCtrlTrapCallWizard(_module, _dclRapid, symbolType);
						twiz.Closed+=new EventHandler(trapCallWizard_Closed);
						twiz.Text = title;
						twiz.ActionText = actionText;
						twiz.ShowMe(this);
					}
					else {
						// Only one procedure wizard is kept; its Closed handler reads and then
						// disposes the instance held in this field.
						if(_ctrlProcWizard != null) _ctrlProcWizard.Dispose();
						_ctrlProcWizard = new TpsCtrlProcCallWizard(_module, _dclRapid, symbolType);
						_ctrlProcWizard.Closed+=new EventHandler(_ctrlProcWizard_Closed);
						_ctrlProcWizard.Text = title;
						_ctrlProcWizard.ActionText = actionText;
						_ctrlProcWizard.ShowMe(this);
					}
				}
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "OpenObjectNameRefEditor", exc);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "OpenObjectNameRefEditor", exc);
			}
		}

        /// <summary>
        /// Called from Init function if the pointed robot code was a connect statement
        /// <param name="oInfo">oInfo is the object info about the object that was selected in the program tree</param>
        /// <param name="selText">selected is the text of the selected object in the program tree</param>
        /// </summary>
		private void OpenConnectStatementEditor(ObjectInfo oInfo, string selText)
		{
			TpsCtrlChangeConnectStatement ccs = null;
			try 
			{
				ccs = new TpsCtrlChangeConnectStatement(oInfo, selText, _dclRapid, _module);
				ccs.Closed+=new EventHandler(_changeConnectStatement_Closed);
				ccs.ShowMe(this);
			}
			catch(GeneralException exc)
			{
				if(ccs != null) ccs.Dispose();
				ccs = null;
				ExceptionHelp.ReThrowException(this, "", exc);
			}
			catch(Exception exc)
			{
				if(ccs != null) ccs.Dispose();
				ccs = null;
				ExceptionHelp.GenerateException(this, "", exc);
			}
		}

        /// <summary>
        /// Called from Init function if the pointed robot code was an IF STATEMENT
        /// </summary>
		/// <param name="text">if text</param>
        private void OpenIfStatementEditor(string text) 
		{
			try 
			{
				_changeIFStatement = new TpsCtrlChangeIFStatement();
				_changeIFStatement.ShowMe(this);
				_changeIFStatement.Init(text);
				_changeIFStatement.Closed+=new EventHandler(ChangeStatement_Closed);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "OpenIfStatementEditor", exc);
			}
		}

        /// <summary>
        /// Called from Init function if the pointed robot code was
		/// a FOR STATEMENT
        /// </summary>
		/// <param name="text">for text</param>
        private void OpenForStatementEditor(string text) 
		{ 
			try 
			{
				_changeFORStatement = new TpsCtrlChangeFORStatement();
				_changeFORStatement.ShowMe(this);
				_changeFORStatement.Init(text);
				_changeFORStatement.Closed+=new EventHandler(ChangeStatement_Closed);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "OpenForStatementEditor", exc);
			}}

        /// <summary>
        /// Called from Init function if the pointed robot code was a
		/// TEST STATEMENT or CASE STATEMENT
        /// </summary>
		/// <param name="text">test text</param>
        private void OpenTestStatementEditor(string text) 
		{ 
			try 
			{
				_changeTESTStatement = new TpsCtrlChangeTESTStatement(); 
				_changeTESTStatement.ShowMe(this);
				_changeTESTStatement.Init(text);
				_changeTESTStatement.Closed+=new EventHandler(ChangeStatement_Closed);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "OpenTestStatementEditor", exc);
			}
		}

        /// <summary>
        /// Opens the expression editor for the text at the current position
        /// </summary>
		private void OpenExpressionEditor() 
		{ 
			try 
			{
				string selText = _module.GetText(_currentTextPos);
				InstructionParameter pInfo = GetStatementInfoInner(_module.Info.Url, _currentTextPos, selText);
				OpenTpsCtrlExpression(pInfo, false);
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "OpenExpressionEditor", exc);

			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "OpenExpressionEditor", exc);
			}
		}

		private void alphaPadEx_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				AlphaPad ap = (AlphaPad)sender;
				if(ap.DialogResult == DialogResult.OK) 
				{
					string text = ap.SelectedText;
					// The "<ID>" placeholder is accepted without checks, so an unfilled identifier
					// can still be confirmed.
					if(text != _ST_ID)
					{
						if(Rapid.IsReservedWord(text))
						{
							// Cancelling the Closing event keeps the pad open with the rejected
							// text, so the user can correct it. Reserved words are checked before
							// the general identifier rule.
							e.Cancel = true;
							GTPUMessageBox.Show(ap, null, string.Format(_tpsRM.GetString("VIEWRDA_TXT_RESERVEDWORD"), text), _tpsRM.GetString("VIEWRCO_TXT_CHANGEINSTRCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
							return;
						}
						if(Rapid.IsValidIdentifier(text) != ValidIdentifierResult.OK)
						{
							e.Cancel = true;
							GTPUMessageBox.Show(ap, null, (string.Format(_tpsRM.GetString("VIEWRCO_TXT_ERRPARAMNAME"), text)), _tpsRM.GetString("VIEWRCO_TXT_CHANGEINSTRCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
							return;
						}
					}	
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "alphaPadEx_Closing", exc);
			}
		}

		/// <summary>
		/// This function handles the event that the AlphaPad has been closed.
		/// </summary>
		/// <param name="sender">AlphaPad</param>
		/// <param name="e">Event</param>
		private void alphaPadEx_Closed(object sender, EventArgs e)
		{
			AlphaPad ap = null;
			try 
			{
				ap = (AlphaPad)sender;
				if( ap.DialogResult == DialogResult.OK) 
				{
					_alphaPadResult = ap.SelectedText;
				}
				// Confirming or cancelling this pad closes the whole dialog with the same result.
				// The text is stored only on OK.
				base.DialogResult = ap.DialogResult;
				this.CloseMe();
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this, "alphaPadEx_Closed", exc);
			}
			finally 
			{
				if(ap != null) ap.Dispose();
				ap = null;
			}
		}
		 
		/// <summary>
		/// Used for names that must be valid identifiers, such as a FOR loop variable.
		/// </summary>
		private void OpenAlphaPadEx(string selText)
		{
			AlphaPad ap = null;
			try 
			{
				ap = new AlphaPad();
				ap.Closed+=new EventHandler(alphaPadEx_Closed);
				ap.Closing+=new System.ComponentModel.CancelEventHandler(alphaPadEx_Closing);
                ap.SelectedText = selText;
				ap.ShowMe(this);
			}
			catch(GeneralException exc)
			{
				if(ap != null) ap.Dispose();
				ap = null;
				ExceptionHelp.ReThrowException(this, "OpenAlphaPadEx", exc);
			}
			catch(Exception exc)
			{
				if(ap != null) ap.Dispose();
				ap = null;
				ExceptionHelp.GenerateException(this, "OpenAlphaPadEx", exc);
			}
		}
		
		/// <summary>
		/// This function opens a alphapad displays the current selected instructions/assign/etc
		/// </summary>
		private void OpenAlphaPad()
		{
			AlphaPad ap = null;
			try 
			{
				ap = new AlphaPad();
				ap.Closed+=new EventHandler(AlphaPad_Closed);
				_alphaPadResult = _module.GetText(_currentTextPos);
				// The text is shown without its trailing newline. The flag lets AlphaPad_Closed
				// add the newline back so the line break survives the edit.
				_bCrtnRemoved = _alphaPadResult.EndsWith("\n");
				if (_bCrtnRemoved)
					ap.SelectedText = _alphaPadResult.TrimEnd("\n".ToCharArray());
				else
					ap.SelectedText = _alphaPadResult;
				ap.ShowMe(this);
			}

			catch(GeneralException exc)
			{
				if(ap != null) ap.Dispose();
				ap = null;
				ExceptionHelp.ReThrowException(this, "OpenAlphaPad", exc);
			}
			catch(Exception exc)
			{
				if(ap != null) ap.Dispose();
				ap = null;
				ExceptionHelp.GenerateException(this, "OpenAlphaPad", exc);
			}
		}
		//
		// EVENTS...
		//******************************************************** 
		private void ChangeStatement_Closed(object sender, EventArgs e)
		{
			TpsCtrlChangeStatementBase tcs = null;
			try 
			{
				tcs = sender as TpsCtrlChangeStatementBase;
				if(tcs != null) 
				{
					if(tcs.DialogResult == DialogResult.OK) 
					{
						// Every statement editor returns its full new text, which replaces the
						// selected code.
						_alphaPadResult = tcs.StatementText;
						ActionItem_Click(this, null);
					}
					else 
					{
						CancelItem_Click(this, null);
					}
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this, "ChangeStatement_Closed", exc);
			}
			finally 
			{
				if(tcs != null) tcs.Dispose();
				tcs = null;
			}
		}

		/// <summary>
		/// Opens the Wizard for editing RAISE statements.
		/// </summary>
		/// <param name="selText">Original text of the RAISE statement.</param>
		private void ViewRaiseStatement(string selText, string dataType)
		{
			TpsCtrlExpressionEditor ce = null;
			try 
			{
				// The keyword is found case-insensitively. "Raise ERR_A;" gives index 0, _before
				// "Raise", and _after " ERR_A;".
				int index = selText.ToLower().IndexOf("raise");
				_before = selText.Substring(0, index + "raise".Length);
				_after = selText.Substring(index + "raise".Length);
                
				// The whitespace between the keyword and the value is kept in _before, so the
				// rebuilt line keeps its spacing. "RAISE;" has no whitespace, so a single space is
				// added: "RAISE ".
				Match m = Regex.Match(_after, @"\S");//first non-whitespace character
				string separator = _after.Substring(0,m.Index);//whitespace
				if (separator == string.Empty)//no separator, use a single whitespace
					separator = " ";
				_before += separator;
				string value;
				// A bare "RAISE;" opens the editor on the "<EXP>" placeholder. Otherwise every
				// semicolon is blanked out and the result trimmed, so " ERR_A;" gives "ERR_A".
				if(_after.Trim() != ";") 
				{
					value = _after.Replace(';',' ').Trim();
				}
				else 
				{
					value = "<EXP>";			
				}
				// _after is always reset to ";", whatever followed the value in the source.
				_after = ";";

				ce = new TpsCtrlExpressionEditor(_dclRapid, _module.Info.Url,  _currentTextPos, false, -1);
				ce.Text = ce.Text + " - RAISE";
				ce.DataType = dataType;
				ce.ExpressionText = value;
				ce.Closed+=new EventHandler(TpsCtrlExpression_Closed);
				ce.ShowMe(this);

			}
			catch(GeneralException exc)
			{
				if(ce != null) ce.Dispose();
				ce = null;
				ExceptionHelp.ReThrowException(this, "", exc);
			}
			catch(Exception exc)
			{
				if(ce != null) ce.Dispose();
				ce = null;
				ExceptionHelp.GenerateException(this, "", exc);
			}
		}

		/// <summary>
		/// Opens the wizard for editing RETURN statements.
		/// </summary>
		/// <param name="selText">Original text of the RETURN statement.</param>
		private void ViewReturnStatement(string selText, string dataType)
		{
			TpsCtrlExpressionEditor ce = null;
			try {
				// An empty text means the statement was picked in the program tree, so its text is
				// read from the module at the statement's position.
				if(selText == string.Empty)
				{
                    // Selected from program tree.
					selText = _module.GetText(_currentTextPos);
				}
                // The text is split on runs of whitespace. "RETURN x;" gives ["RETURN", "x;"], and
                // "RETURN x ;" gives ["RETURN", "x", ";"]. Only these two shapes open the
                // expression editor. Anything else, such as "RETURN a + b;" or a bare "RETURN;",
                // goes to the plain AlphaPad.
                string[] split = Regex.Split(selText, @"\s+");
                if (split.Length > 1 && String.Compare("return", split[0], true) == 0
                    && (split.Length == 3 && split[2] == ";" || split.Length == 2 && split[1].EndsWith(";")))
                {
                    // The search starts after the keyword, so a value that repeats the keyword's
                    // letters is not found inside it. For "RETURN x;", index is 7 and _before
                    // becomes "RETURN ".
                    int index = selText.IndexOf(split[1], split[0].Length);
                    _before = selText.Substring(0, index);
                    string value = split[1];
                    if (split.Length == 3)
                    {
                        // In the three-part form _after keeps the original spacing. For "RETURN x
                        // ;" it is " ;".
                        _after = selText.Substring(index + split[1].Length);
                    }
                    else
                    {
                        // In the two-part form the value carries the semicolon, so it is removed
                        // here. "x;" becomes "x", and _after is rebuilt as ";".
                        value = split[1].Substring(0, split[1].Length - 1);
                        _after = ";";
                    }
                    if (_oInfo != null)
                    {
                        // The editor's data type comes from the routine that encloses the
                        // statement. If that lookup fails, the type passed in stays in use.
                        _currentTextPos = _oInfo.Position;
                        ScopeManager scopeManager = new ScopeManager(_currentTextPos, _module.Info.Url);
                        try
                        {
                            string procedureUrl = scopeManager.FindRoutineFromTextPos(_currentTextPos, _module.Info.Url);
                            RoutineInfo rInfo = RoutineInfo.CreateFromUrl(DclBase.ControllerUrl + "/" + procedureUrl);
                            SymbolData sData = _module.GetSymbolProperties(rInfo.SymbolUrl);
                            dataType = sData.DataType;
                        }
                        catch (GeneralException exc)
                        {
                            ExceptionHelp.TraceUnhandledSystemExceptions(this, "ViewReturnStatement", exc);
                        }
                    }
                    ce = new TpsCtrlExpressionEditor(_dclRapid, _module.Info.Url, _currentTextPos, false, -1);
                    ce.Text = ce.Text + " - RETURN";
                    ce.DataType = dataType;
                    ce.ExpressionText = value;
                    ce.Closed += new EventHandler(TpsCtrlExpression_Closed);
                    ce.ShowMe(this);
                }
                else
                {
                    OpenAlphaPad();
                }
			}
			catch(GeneralException exc)
			{
				if(ce != null) ce.Dispose();
				ce = null;
				ExceptionHelp.ReThrowException(this, "ViewReturnStatement", exc);
			}
			catch(Exception exc)
			{ 
				if(ce != null) ce.Dispose();
				ce = null;
				ExceptionHelp.GenerateException(this, "ViewReturnStatement", exc);
			}
		}


		/// <summary>
		/// This function sends the information from which statement it shall obtain the argument 
		/// list.
		/// </summary>
		private void ViewStatement()
		{
			try 
			{
				InstructionParameter pInfo = GetStatementInfo(_module.Info.Url, _currentTextPos);
				OpenTpsCtrlExpression(pInfo, true);
			} 
			catch(GeneralException exc) 
			{
				ExceptionHelp.ReThrowException(this, "ViewStatement", exc);
			} 
			catch(Exception exc) 
			{
				ExceptionHelp.GenerateException(this, "ViewStatement", exc);
			}
		}

		private void onChangeGoto_Closed(object sender, EventArgs e)
		{
			TpsCtrlChangeGotoStatement cgs = null;
			try 
			{
				cgs = (TpsCtrlChangeGotoStatement)sender;
				if(cgs.DialogResult == DialogResult.OK) 
				{
					_alphaPadResult = cgs.StatementText;
					ActionItem_Click(null, null);
				}
				else {
					CancelItem_Click(null, null);
				}
			}
			catch (Exception exc)
			{
				ExceptionHelp.HandleException(this, "onChangeGoto_Closed", exc);
			}
			finally 
			{
				if(cgs != null) cgs.Dispose();
				cgs = null;
			}
		}

		private void _changeConnectStatement_Closed(object sender, EventArgs e)
		{
			TpsCtrlChangeConnectStatement ccs = null;
			try 
			{
				ccs = (TpsCtrlChangeConnectStatement)sender;
				if(ccs.DialogResult == DialogResult.OK) 
				{
					_alphaPadResult = ccs.StatementText;
					ActionItem_Click(null, null);
				}
				else 
				{
					CancelItem_Click(null, null);
				}
			
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this, "_changeConnectStatement_Closed", exc);
			}
			finally 
			{
				if(ccs != null) ccs.Dispose();
				ccs = null;
			}
		}

		private void trapCallWizard_Closed(object sender, EventArgs e)
		{
			TpsCtrlTrapCallWizard twi = null;
			try 
			{
				twi = sender as TpsCtrlTrapCallWizard;
                if (twi.DialogResult == DialogResult.OK)
				{
					_alphaPadResult = twi.StatementText;
					ActionItem_Click(null, null);
				}
				else 
				{ 
					CancelItem_Click(null, null);
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this, "trapCallWizard_Closed", exc);
			}
			finally
			{
				if(twi != null) twi.Dispose();
				twi = null;
			}
		}

	private void _ctrlProcWizard_Closed(object sender, EventArgs e)
	{
		try 
		{
			if(_ctrlProcWizard.DialogResult == DialogResult.OK)
			{
				_alphaPadResult = _ctrlProcWizard.StatementText;
				ActionItem_Click(null, null);
			}
			else 
			{
				CancelItem_Click(null, null);
			}
		}
		catch(Exception exc)
		{
			ExceptionHelp.HandleException(this, "_ctrlProcWizard_Closed", exc);
		}
		finally
		{
			if(_ctrlProcWizard != null) _ctrlProcWizard.Dispose();
			_ctrlProcWizard = null;
		}
	}
		//******************************************************** 
		//
		// EVENTS...

        /// <summary>
        /// This function gets the information of the selected statement, declarations etc ...
        /// </summary>
		/// <param name="url">module file name</param>
		/// <param name="textPos">Text Position of the StatementInfo</param>
		/// <returns></returns>
		private InstructionParameter GetStatementInfo(string url, TextPos textPos)
		{
			try 
			{
				string text = _module.GetText(textPos);
				InstructionParameter newItem = new InstructionParameter();
				ObjectInfo info = _module.GetObject(textPos, ObjectDestination.NEXT_LEVEL);
				SymbolInfo sInfo = _module.GetSymbol(info.Position);
				newItem.Symbol = new Symbol(sInfo, _module);
				textPos = info.Position;
				newItem.Value = text;
				newItem.ArgumentNr = 0;
				// The mode is forced to IN on the symbol's properties before the data type is read
				// from them.
				newItem.Symbol.Properties.Mode = SymbolTransferMode.IN;
				try
				{
					newItem.DataType = newItem.Symbol.Properties.DataType;
					newItem.DataTypeUrl = newItem.Symbol.Properties.DataTypeUrl;
					newItem.Required = newItem.Symbol.Properties.Required;
				}
				catch (GeneralException exc)
				{
					// Falls back to "num" and "RAPID/num" when the symbol has no readable
					// properties, so a statement with an unknown type still opens.
					newItem.DataType = DefaultDatatype;
					newItem.DataTypeUrl = DefaultDatatypeUrl;
					newItem.Required = true;
					ExceptionHelp.TraceUnhandledSystemExceptions(this, "GetStatementInfo", exc);
				}
				return newItem;
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "GetStatementInfo", exc);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "GetStatementInfo", exc);
			}
			return null;
		}

		private InstructionParameter GetStatementInfoInner(string url, TextPos textPos, string innerText)
		{
			InstructionParameter newItem = new InstructionParameter();
			try
			{
				ObjectInfo objInfo = _module.GetObject(textPos, ObjectDestination.THIS_LEVEL);
				textPos = objInfo.Position;
				if(objInfo.Type == ObjectType.PLACE_HOLDER)
				{
					ObjectInfo routineCallInfo = _module.GetObject(objInfo.Position, ObjectDestination.TARGET);
					// Only a placeholder inside a routine call placeholder can be matched to a
					// declared parameter. Everything else is described from the placeholder's own
					// data type.
					if(routineCallInfo != null && routineCallInfo.Type == ObjectType.INSTRUCTION_PH)
					{
						ArgumentInfo[] argInfo = _module.GetRoutineArguments(routineCallInfo.Position);
						int argIndex = -1;
						for(int i=0; i < argInfo.Length; i++)
						{
							// An argument is matched by start row, end row and end column; the
							// start column is not compared.
							if(argInfo[i].Position.StartRow == objInfo.Position.StartRow && argInfo[i].Position.EndRow == objInfo.Position.EndRow && argInfo[i].Position.EndColumn == objInfo.Position.EndColumn)
							{
								argIndex = argInfo[i].ArgumentNumber;
								break;
							}								
						}
						if(argIndex > -1)
						{
							SymbolInfo sInfo = _module.GetSymbol(routineCallInfo.Position);
							InstructionParameter[] parameterInfo = _module.GetRoutineInstrParameters(sInfo.SymbolUrl);
							foreach(InstructionParameter parameter in parameterInfo)
							{
								// If no declared parameter has the found argument number, the
								// returned item is a new InstructionParameter holding only the
								// text.
								if(parameter.ArgumentNr == argIndex)
								{
									newItem = parameter;
									break;
								}
							}
							newItem.Value = innerText;
							return newItem;
						}
						newItem.Value = innerText;
						newItem.DataType = objInfo.DataType;
						// Here the URL is given the bare type name, not a "RAPID/..." path.
						newItem.DataTypeUrl = objInfo.DataType;
						newItem.Required = true;
					}
					else
					{
						newItem.Value = innerText;
						newItem.DataType = objInfo.DataType;
						newItem.DataTypeUrl = objInfo.DataType;
						newItem.Required = true;
					}
				}
				else if(objInfo.ExpressionType == ObjectExpType.EXPRESSION_PH || objInfo.ExpressionType == ObjectExpType.ID) 
				{
					newItem.ArgumentNr = 0;
					newItem.Value = innerText;
					newItem.DataType = objInfo.DataType;
					newItem.DataTypeUrl = objInfo.DataType;
					newItem.Required = true;
				}
					
				else 
				{
					newItem.Value = string.Empty;
					newItem.Value = _module.GetText(textPos);
					newItem.ArgumentNr = 0;
					try
					{
						SymbolInfo sInfo = _module.GetSymbol(objInfo.Position);
						Symbol symbol = new Symbol(sInfo, _module);
						newItem.DataType = symbol.Properties.DataType;
						newItem.DataTypeUrl = symbol.Properties.DataTypeUrl;
						newItem.Required = symbol.Properties.Required;
						symbol = null;
					}
					catch (Exception exc)
					{
						// When no symbol can be resolved, the item falls back to "num",
						// "RAPID/num" and required, so the editor can still open.
						newItem.DataType = DefaultDatatype;
						newItem.DataTypeUrl = DefaultDatatypeUrl;
						newItem.Required = true;
						ExceptionHelp.TraceUnhandledSystemExceptions(this, "GetStatementInfoInner", exc);
					}
				}
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "GetStatementInfoInner", exc);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "GetStatementInfoInner", exc);
			}

			return newItem;
		}

        /// <summary>
        /// Checks if the actual datatype can be used in the scope of the current task. 
        /// </summary>
		/// <param name="task">Name of the task</param>
		/// <param name="dataType">The datatype symbolname</param>
		/// <returns>true if the data can be used, false if not</returns>
		private bool IsDatatypeInScope(string task, string dataType)
		{
			try 
			{
				SearchPropertiesLimited sPropLimited = new SearchPropertiesLimited();
				SearchPropertiesLimited.ResetSearchProperties(out sPropLimited);
				sPropLimited.OnlyUsed = false;
				sPropLimited.Recursive = true;
				sPropLimited.Method = SymbolSearchMethod.STARTS_WITH;	
				sPropLimited.Types = SymbolType.DATATYPE | SymbolType.SELECTOR | SymbolType.NOVALUE;
				sPropLimited.Output = SymbolSearchOutput.NAME_ONLY;
				// The search runs in the task's system module with recursion, looking for data
				// types, selectors and no-value types whose names start with dataType. Any hit
				// counts as in scope.
				string modUrl = "RAPID/" + task + "/#SYS";
				RobSymbolDynamic[] symbols = _dclRapid.SearchSymbolsAndGetProperties(sPropLimited, string.Empty , dataType, modUrl);
				if(symbols != null && symbols.Length > 0)
				{
					return true;
				}
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "IsDatatypeInScope", exc);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "IsDatatypeInScope", exc);
			}
			return false;
		}

        /// <summary>
        /// Opens the TpsCtrlExpressionEditor
        /// </summary>
		/// <param name="pInfo">Argument to open</param>
		/// <param name="assign">true if assign Expression</param>
        private void OpenTpsCtrlExpression(InstructionParameter pInfo, bool assign)
		{
			// The editor is disposed here only if opening fails. After it is shown,
			// TpsCtrlExpression_Closed disposes it.
			TpsCtrlExpressionEditor ce = null;
			try
			{
				int argIndexToSelect = -1;
				if(assign)
				{
					ObjectInfo oInfo = _module.GetObject(_currentTextPos, ObjectDestination.THIS_LEVEL);
					string text = _module.GetText(oInfo.Position);
					// For an assignment whose value starts with the text of the object at the
					// cursor, the editor is told to select from that length onward. For "reg1 :=
					// 5;" with "reg1" at the cursor, the index is 4. When the object at the cursor
					// is the whole statement, the search for ":=" starts at 0.
					if(pInfo.Value.StartsWith(text))
					{
						argIndexToSelect = text == pInfo.Value ? 0 : text.Length;
					}
				}

				string dataType = string.Empty;
				ce = new TpsCtrlExpressionEditor(_dclRapid, _module.Info.Url, _currentTextPos, assign, argIndexToSelect, pInfo.Value);
				// When the assignment has no such prefix, the data type last chosen for an
				// assignment is reused. It is reused only if it is non-empty and still found as a
				// data type in the task's system scope. Otherwise the argument's own type is used.
				if(assign && argIndexToSelect == -1) 
				{
					using(FPChangeInstrSysSettings settings = new FPChangeInstrSysSettings())
					{
						string lastAssignDataType = settings.LastAssignmentDataType;
						if(lastAssignDataType == string.Empty || !IsDatatypeInScope(_module.Info.TaskInfo.Name, settings.LastAssignmentDataType))
						{	
							// A missing type, or any "ANYTYPE#" type, falls back to
							// DefaultDatatype ("num"), so the editor always opens on a concrete
							// type.
							if(pInfo.DataType == string.Empty || pInfo.DataType.IndexOf("ANYTYPE#") != -1)
							{
								dataType = DefaultDatatype;
							}
							else
							{
								dataType = pInfo.DataType;
							}
						}
						else 
						{
							dataType = lastAssignDataType;
						}
					}
				}
				else
				{
					if(pInfo.DataType == string.Empty || pInfo.DataType.IndexOf("ANYTYPE#") != -1)
					{
						dataType = DefaultDatatype;
					}
					else
					{
						dataType = pInfo.DataType;
					}
				}

				if(ce.DataType != dataType)
					ce.DataType = dataType;

					ce.DataTypeDimension = pInfo.Dimension;
					ce.ExpressionText = pInfo.Value;
					// This gets the argument's original data type, not the "num" fallback that may
					// have been chosen above.
					TpsCtrlChangeArgument.disableNewItem(pInfo.DataType, ce.DataTypeListView);
														 
				ce.Closed+=new EventHandler(TpsCtrlExpression_Closed);
				ce.ShowMe(this);
			}
			catch(GeneralException exc)
			{
				if(ce != null) ce.Dispose();
				ce = null;
				ExceptionHelp.ReThrowException(this, "OpenTpsCtrlExpression", exc);
			}
			catch(Exception exc)
			{
				if(ce != null) ce.Dispose();
				ce = null;
				ExceptionHelp.GenerateException(this, "OpenTpsCtrlExpression", exc);
			}
		}

        /// <summary>
        /// Opens up the TpsCtrlChangeArgument with the corresponding InstructionInfo information
        /// </summary>
		/// <param name="nArgNo">how many true arguments are avaliable that we can edit</param>
        private void ViewInstructionArguments(int nArgNo)
		{
			try 
			{
				try 
				{ 
					_currentInstruction = new Instruction(_module.Info.Url, _currentTextPos, _module);
					_instructionInfo = _currentInstruction.InstructionInformation;
					
					LabelItem.Text = _currentInstruction.GetInstructionName();
					ProcessRapidMetaDataXmlFiles();
					InitArgumentList();

					// The optional-arguments menu entry is removed for instructions whose
					// parameters are all required.
					if(!HasOptionalParameters(_instructionInfo.Parameters)) 
					{
						if(Menu.MenuItems.Contains(_miOptArg))
							Menu.MenuItems.Remove(_miOptArg);
					}
					// Selects the list row whose argument number matches and opens its editor at
					// once. If no row matches, whatever row was selected before, if any, is opened
					// instead.
					if(nArgNo > 0) 
					{
						for(int i = 0; i < _listView.Items.Count; i++)
						{
							InstructionParameter pInfo = (InstructionParameter)_listView.Items[i].Tag;
							if(pInfo.ArgumentNr == nArgNo)
							{
								_listView.SelectedIndex = i;
							}
						}
						ListView_ItemActivate(null, null);
					}
				}
				catch(GeneralException exc) 
				{
					// If the instruction cannot be analysed, the whole line is offered as plain
					// text in an AlphaPad.
					OpenAlphaPad();
					ExceptionHelp.TraceUnhandledSystemExceptions(this, "ViewInstructionArguments", exc);
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ViewInstructionArguments", exc);
			}
		}

		private void UpdateMetaDataToChangeArgument()
		{
			try 
			{
				if(_tpsCtrlChangeArgument != null)
				{
					// Rules are read lazily when they were not read at construction. This happens
					// when _instructionInfo was still null at that point.
					if(_custRangeFilterAttr == null) ProcessRapidMetaDataXmlFiles();
					if(_custRangeFilterAttr != null && _custRangeFilterAttr.Count != 0)
					{
						if(_tpsCtrlChangeArgument._custRangeFilterAttr == null) _tpsCtrlChangeArgument._custRangeFilterAttr = new Hashtable(); 
						// Each argument dialog gets its own copy of the table, so its changes do
						// not reach this dialog's rules.
						_tpsCtrlChangeArgument._custRangeFilterAttr = (Hashtable)_custRangeFilterAttr.Clone();
					}
				}
			}
			catch(Exception exc)
			{
				ExceptionHandler.HandleException(this, "UpdateMetaDataToChangeArgument", exc);
			}
		}

        /// <summary>
        /// Opens the TpsCtrl ChangeArgument Dialog
        /// </summary>
		/// <param name="argumentName">Name of the argument to showup</param>
		/// <param name="argumentValue">Value of the argument to show up</param>
		/// <param name="instructionPosition">Position of the instruciotn </param>
		private void OpenTpsCtrlChangeArgument(string argumentName, string argumentValue, TextPos instructionPosition)
		{
			try 
			{
				int index = -1;
				// The index counts visible arguments only, and hidden ones never move it. With
				// visible A and B and a hidden C, matching B gives 1. If nothing matches, the
				// index ends at the last visible argument.
				foreach(InstructionParameter info in _instructionInfo.Parameters) 
				{
					if(info.Visible) 
					{
						index++;
					}
					// An argument matches when its name equals argumentName case-insensitively, or
					// when argumentName is empty. Its value must also equal argumentValue. A
					// "<EXP>" placeholder value can occur in several arguments, so it only matches
					// on its own when the data type also equals the selected object's type, or
					// when a name was given.
					if((argumentName == string.Empty || info.Name.ToLower() == argumentName.ToLower()) && (info.Value == argumentValue && (argumentValue.ToLower() != "<exp>" || info.DataType == _oInfo.DataType || (argumentName != string.Empty && argumentValue.ToLower() == "<exp>"))))
					{
						break;
					}
				}
				if(_tpsCtrlChangeArgument != null) _tpsCtrlChangeArgument.Dispose();
				_instructionInfoClone = new InstructionInfo();
				_instructionInfoClone.Name = _instructionInfo.Name;
				_instructionInfoClone.Parameters = new InstructionParameter[_instructionInfo.Parameters.Length];
				// Each parameter is rebuilt field by field, so edits in the argument dialog do not
				// touch _instructionInfo until OK returns new info.
				for(int j=0;  j < _instructionInfo.Parameters.Length; j++ )
				{
					_instructionInfoClone.Parameters[j] = new InstructionParameter();
					_instructionInfoClone.Parameters[j].ArgumentNr = _instructionInfo.Parameters[j].ArgumentNr;
					_instructionInfoClone.Parameters[j].DataType = _instructionInfo.Parameters[j].DataType;
					_instructionInfoClone.Parameters[j].DataTypeUrl = _instructionInfo.Parameters[j].DataTypeUrl;
					_instructionInfoClone.Parameters[j].Name = _instructionInfo.Parameters[j].Name;
					_instructionInfoClone.Parameters[j].Required = _instructionInfo.Parameters[j].Required;
					_instructionInfoClone.Parameters[j].Symbol = _instructionInfo.Parameters[j].Symbol;
					_instructionInfoClone.Parameters[j].Value = _instructionInfo.Parameters[j].Value;
					_instructionInfoClone.Parameters[j].Visible = _instructionInfo.Parameters[j].Visible;
					_instructionInfoClone.Parameters[j].Dimension = _instructionInfo.Parameters[j].Dimension;
				}
				_tpsCtrlChangeArgument = new TpsCtrlChangeArgument(instructionPosition, index, _instructionInfoClone, _module);
				UpdateMetaDataToChangeArgument();
				_tpsCtrlChangeArgument.Closed+=new EventHandler(TpsCtrlChangeArgument_Closed);
				_tpsCtrlChangeArgument.ShowMeOverride(this);
			}
			catch(GeneralException exc)
			{
				OpenAlphaPad();
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "OpenTpsCtrlChangeArgument", exc);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "OpenTpsCtrlChangeArgument", exc);
			}
		}

		/// <summary>
		/// Initialization of the master dialog
		/// </summary>
		private void InitMasterDlg()
		{
			try 
			{
				Icon = _tpsRM.GetImage("tpu-rapidEditor16.png");
				Text = _tpsRM.GetString("CINSTR_CAPTION");

				LabelDescription.Text = string.Empty;
				LabelItemType.Text = _tpsRM.GetString("CINSTR_CURRENTINSTR");
				LabelItem.Text = string.Empty;
				LabelAction.Text = _tpsRM.GetString("CINSTR_ACTION");
			
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "InitMasterDlg", exc);
			}
		}

		/// <summary>
		/// This function is only called from the constructor which is used for using the 
		/// propedural statment wizard. 
		/// We send the instructioninformation of interrest, the current textpos and the value 
		///  that shall be changed.
		/// </summary>
		/// <param name="instructionInfo">contains the named parameter list</param>
		/// <param name="argumentValue">contains the value of the named parameter list</param>
		private void OpenChangeArguments(InstructionInfo instructionInfo, string argumentValue)
		{
			try 
			{
				int index = -1;
				_currentInstruction = new Instruction(instructionInfo, _module);
				foreach(InstructionParameter info in instructionInfo.Parameters) 
				{
					if(info.Visible) 
					{
						index++;
					}
					// Switch arguments are skipped when matching by value.
					if(info.Value == argumentValue && info.DataType != "switch")
					{
						break;
					}
				}
				if(_tpsCtrlChangeArgument != null) _tpsCtrlChangeArgument.Dispose();
				_instructionInfoClone = new InstructionInfo();
				// The name and parameters come from the field _instructionInfo, which the
				// constructor set to the same info passed in.
				_instructionInfoClone.Name = _instructionInfo.Name;
				// Array.Clone makes a shallow copy, so these parameter objects are the same
				// instances as in _instructionInfo.
				_instructionInfoClone.Parameters = (InstructionParameter[])_instructionInfo.Parameters.Clone();
				_tpsCtrlChangeArgument = new TpsCtrlChangeArgument(_currentTextPos, index, _instructionInfoClone, _module);
				UpdateMetaDataToChangeArgument();
				_tpsCtrlChangeArgument.Closed+=new EventHandler(TpsCtrlChangeArgument_Closed);
				_tpsCtrlChangeArgument.ShowMeOverride(this);
			}
			catch(GeneralException exc)
			{
				OpenAlphaPad();
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "OpenChangeArguments", exc);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "OpenChangeArguments", exc);
			}
		}

		private void ListView_ItemActivate(object sender, EventArgs e)
		{
			try 
			{
				if(_listView.SelectedIndex > -1 && _listView.SelectedItem.SubItems.Count > 0)
				{
					OpenTpsCtrlChangeArgument(_listView.SelectedItem.SubItems[0].Text, _listView.SelectedItem.SubItems[1].Text, _currentTextPos);
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this, "ListView_ItemActivate", exc);
			}
		}

		private void TpsCtrlChangeArgument_Closed(object sender, EventArgs e)
		{
			try 
			{
				if(_tpsCtrlChangeArgument.DialogResult == DialogResult.OK) 
				{
					_instructionInfo = _tpsCtrlChangeArgument.InstructionInfo;
					_declarationsNeeded = _tpsCtrlChangeArgument.DeclarationsNeeded;
					_declarationTexts = _tpsCtrlChangeArgument.DeclarationTexts;
					// In close mode, OK returns straight to the caller. Otherwise the list is
					// rebuilt from the returned instruction info and the dialog stays open. Cancel
					// then changes nothing.
					if(_close) 
					{
						ActionItem_Click(this, null);
					}
					else 
					{
						InitArgumentList();
					}
					// The dialog's own OK becomes available only once an argument or the optional
					// set has actually been changed. InitializeComponent starts it disabled.
					ActionItem.Enabled = true;
				}
				else if(_close) {
					CancelItem_Click(this, null);
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this, "TpsCtrlChangeArgument_Closed", exc);
			}
			finally 
			{
				// The argument dialog is always disposed and the field cleared, so the next open
				// starts fresh.
				if(_tpsCtrlChangeArgument != null) _tpsCtrlChangeArgument.Dispose();
				_tpsCtrlChangeArgument = null;
			}
		}

		private void TpsCtrlExpression_Closed(object sender, EventArgs e)
		{
			TpsCtrlExpressionEditor ce = null;
			try 
			{
				ce = (TpsCtrlExpressionEditor)sender;
				if(ce.DialogResult == DialogResult.OK) 
				{
					// The edited expression is placed between the prefix and suffix kept by the
					// opener. With _before "RAISE " and _after ";", the expression ERR_B gives
					// "RAISE ERR_B;". Openers that leave both empty return the expression text
					// alone.
					_alphaPadResult = _before + ce.ExpressionText + _after;
					ActionItem_Click(this, null);
				}
				else
				{
					CancelItem_Click(this, null);
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this, "TpsCtrlExpression_Closed", exc);
			}
			finally 
			{
				if(ce != null) ce.Dispose();
				ce = null;
			}
		}

		private void CmdItemOptArg_pressed(object sender, EventArgs e)
		{
			TpsCtrlOptionalParameters tcop = null;
			try 
			{
				tcop = new TpsCtrlOptionalParameters(_instructionInfo);
				tcop.Closed+=new EventHandler(OptionalParams_Closed);
				tcop.ShowMe(this);
			}
			catch(Exception exc)
			{
				if(tcop != null) tcop.Dispose();
				tcop = null;
				ExceptionHelp.HandleException(this, "CmdItemOptArg_pressed", exc);
			}
			
		}
		
		private void OptionalParams_Closed(object sender, EventArgs e)
		{
			TpsCtrlOptionalParameters tcop = null;
			try 
			{
				tcop = (TpsCtrlOptionalParameters)sender;
				_instructionInfo = tcop.InstructionInfo;
				ActionItem.Enabled = true;
				InitArgumentList();
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this, "", exc);
			}
			finally 
			{
				if(tcop != null) tcop.Dispose();
				tcop = null;
			}
		}

		/// <summary>
		/// This function initiates the listview that contains arguments that shall be edited
		/// Depending on the specifications from the plaintxts, you might include or exlude
		/// argumenst that shall be viewed.
		/// </summary>
		private void InitArgumentList()
		{
			try 
			{
				_listView.Items.Clear();
				try
				{
					// Rule files can only change optional arguments that are currently visible.
					// true keeps one shown, and false hides it. An argument hidden here is not
					// shown again by this loop.
					if(_bHiddenArgumentFeature == true && _customerHideArgAttribute != null)
					{
						for(int nIndex = 0; nIndex < _instructionInfo.Parameters.Length; nIndex++)
						{
							if(!_instructionInfo.Parameters[nIndex].Required 
							&& _instructionInfo.Parameters[nIndex].Visible 
							&& _customerHideArgAttribute.Contains(_instructionInfo.Parameters[nIndex].Name)) 
							{
								// Names are looked up case-sensitively, exactly as written in the
								// rule file.
								if((bool)_customerHideArgAttribute[_instructionInfo.Parameters[nIndex].Name])
								{
									_instructionInfo.Parameters[nIndex].Visible = true;
								}
								else 
								{
									_instructionInfo.Parameters[nIndex].Visible = false;
								}
							}
						}
					}
				}
				catch(Exception exc)
				{
					ExceptionHelp.GenerateException(this, "InitArgumentList-1", exc);
				}
				foreach(InstructionParameter pInfo in _instructionInfo.Parameters) 
				{
					if(pInfo.Visible) 
					{
						ListViewItem item = new ListViewItem(pInfo.Name);
						// Switch arguments carry no value. They are listed with an empty value and
						// disabled, so they cannot be opened for editing.
						if(pInfo.DataType.IndexOf("switch") > -1) 
						{
							item.Enabled = false;
							item.SubItems.Add("");		
						}
						else
							item.SubItems.Add(pInfo.Value);
						item.ImageIndex = 0;
						item.Tag = pInfo;
						_listView.Items.Add(item);
					}
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "InitArgumentList", exc);
			}
		}

		/// <summary>
		/// GetInstructionText
		/// </summary>
		/// <returns>Returns the Text from the CInstruction (usefull in MainWin)</returns>
		private string GetInstructionText()
		{
			string text = string.Empty;
			try 
			{
				// index counts the visible arguments already written. It decides between a leading
				// space and ", " for required arguments. Optional arguments are always written as
				// "\Name:=Value", and switches as "\Name".
				int index = 0;
				if(_currentInstruction != null) 
				{
					// Worked case: instruction "MoveL" with required p1 and v100, then an optional
					// switch Conc. This yields "MoveL p1, v100\Conc;".
					text = _instructionInfo.Name;
					foreach(InstructionParameter pInfo in _instructionInfo.Parameters) 
					{
						if(pInfo.Visible) 
						{
							if(pInfo.Required) 
							{
								if(index > 0) 
								{
									if(pInfo.DataType.IndexOf("switch") > -1 )
										text += string.Concat("\\", pInfo.Name);
									else
										text += string.Concat(", ", pInfo.Value);
								}
								else 
								{
									if(pInfo.DataType.IndexOf("switch") > -1 )
										text += string.Concat(" \\", pInfo.Name);
									else
										text += string.Concat(" ", pInfo.Value);
								}
							}
							else 
							{
								if(pInfo.DataType.IndexOf("switch") > -1 )
									text += string.Concat("\\", pInfo.Name);
								else if(pInfo.Value.IndexOf("?") > 0)
									text += string.Concat("\\", pInfo.Value);
								else
									text += string.Concat("\\", pInfo.Name, ":=", pInfo.Value);
							}
							index++;
						}
					}
					// When no Instruction object was built, the text is whatever an editor left in
					// _alphaPadResult.
					text += ";";				
				}
				else text = _alphaPadResult;
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "GetInstructionText", exc);
			}
			return text;
		}

		private void AlphaPad_Closed(object sender, EventArgs e)
		{
			AlphaPad ap = null;
			try 
			{
				ap = (AlphaPad)sender;
				if(ap.DialogResult == DialogResult.OK) {
					_alphaPadResult = ap.SelectedText;
					// Puts back the single newline removed before editing. Several trailing
					// newlines are all trimmed, but only one is restored.
					if (_bCrtnRemoved == true)
						_alphaPadResult += '\n';
				}
				base.DialogResult = ap.DialogResult;
				this.CloseMe();
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(this, "AlphaPad_Closed", exc);
			}
			finally 
			{
				if(ap != null) ap.Dispose();
				ap = null;
			}
		}

		/// <summary>
		/// Reports whether at least one parameter is optional, that is, not required.
		/// </summary>
		public bool HasOptionalParameters(InstructionParameter[] parameters)
		{
			try
			{
				return HasOptional(parameters);
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "HasOptionalParameters", exc);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "HasOptionalParameters", exc);
			}
			return false;
		}

		/// <summary>
		/// Checks whether any of the parameters is optional.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		/// <returns></returns>
		public static bool HasOptional(InstructionParameter[] parameters)
		{
			try 
			{
				for(int i = 0; i < parameters.Length; i++) 
				{
					if(parameters[i].Required == false) 
					{
						return true;
					}
				}
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException("TpsCtrlChangeInstruction", "HasOptional", exc);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException("TpsCtrlChangeInstruction", "HasOptional", exc);
			}
			return false;
		}

		private void InitializeComponent()
		{
			_font = RapidFont;
			_col1 = new ColumnHeader();
			_col1.Width = 250;
			_col1.Text = _tpsRM.GetString("CINSTR_ARGUMENT");

			_col2 = new ColumnHeader();
			_col2.Width = 386;
			_col2.Text = _tpsRM.GetString("CINSTR_VALUE");

			_listView = new ListView();
			_listView.Location = new Point(2, -1);
			_listView.Size = new Size(636, 224);
			_listView.View = View.Details;
			_listView.Columns.Add(_col1);
			_listView.Columns.Add(_col2);
			_listView.ShowNumberOfItems = true;
			_listView.ItemActivate+=new EventHandler(ListView_ItemActivate);
			_listView.Font = _font;
			_listView.ForeColor = Color.DarkGreen;
			
			MainMenu menu = new MainMenu();
			_miOptArg = new MenuItem();
			_miOptArg.Width = 200;
			_miOptArg.Text = _tpsRM.GetString("CINSTR_OPTARG");  
			_miOptArg.Click+=new EventHandler(CmdItemOptArg_pressed);
			
			menu.MenuItems.Add(_miOptArg);
			
			ActionItemEnabled = true;
			ActionItem.Enabled = false;
			CancelItemEnabled = true;
			Menu = menu;
			MainPanel.Controls.Add(_listView);
            
		}
		private void ABBinit()
		{
			_listView.Name = "ChgInstChgInstLV";
		}

		/// <summary>
		/// Font that is used for Rapid code in the controls for changing instruction etc.
		/// </summary>
		internal static Font RapidFont
		{
			get
			{
				try
				{
					string lang = TpsCultureInfo.GetLanguage();
					// Chinese, Korean and Japanese use a larger bold font. The other languages use
					// the standard RAPID code font.
					if (lang == "zh" || lang == "ko" || lang == "ja")
						return TpsFont.Font16b;
					else
						return TpsFont.RapidFont;
				}
				catch(Exception exc)
				{
					ExceptionHelp.HandleException("TpsCtrlChangeInstruction", "get_RapidFont", exc);
				}
				return null;
			}
		}

		/// <summary>
		/// Default datatype used when the datatype could not be determined.
		/// </summary>
		internal static string DefaultDatatype
		{
			get
			{
				return "num";
			}
		}

		/// <summary>
		/// Default datatypeurl used when the datatypeurl could not be determined.
		/// </summary>
		internal static string DefaultDatatypeUrl
		{
			get
			{
				return "RAPID/num";
			}
		}
        
		private ArrayList GetXmlFilesFromMetaDataRegFile(string metadataFileName)
		{
		    FileSystem downloader = null;
			XmlTextReader reader = null;		
	        ArrayList aPaths = new ArrayList();	
			try 
			{
				// A missing registry returns null rather than an empty list. The caller checks for
				// null.
				if (!System.IO.File.Exists(metadataFileName)) return null;
			    downloader = new FileSystem();
                reader = new XmlTextReader(metadataFileName);
				reader.XmlResolver = null;
				string pathToCustomer = null;
				string pathInTemp     = null;
				while(reader.Read())
				{
					if(reader.NodeType == XmlNodeType.Element && reader.Name == "rapid_metadata")
					{
						// Each rapid_metadata element names a source path built from prepath plus
						// postpath. It is copied into /Temp under its postpath, and that local
						// copy is what gets read.
						pathToCustomer = reader.GetAttribute("prepath") + reader.GetAttribute("postpath");
						pathInTemp = "/Temp/" + reader.GetAttribute("postpath");
						downloader.GetFileUsingPath(pathToCustomer, pathInTemp); 
						aPaths.Add(pathInTemp);
					}
				}
				reader.Close();
			}
			catch (Exception exc)           
			{      
			    // Any failure discards all paths, including files already copied, so no rule file
			    // from that registry is read.
			    aPaths = null;
				ExceptionHelp.HandleException(null, "GetXmlFilesFromMetaDataRegFile", exc);   
			}
			finally 
			{
				if(reader != null) reader.Close();
				if(downloader != null) downloader.Dispose();
			}
			return aPaths;
		}
       
		/// <summary>
		/// Read the XML file and check to see if the current value is an XML option
		/// Primarily this is used for hiding the expression and changing the data type
		/// </summary>
		/// <param name="xmlfile">The XML file to read from</param>
		/// <param name="instructionName">The name of the instruction to look for</param>
		private void ReadXML(string xmlfile, string instructionName)
		{
			// we have no name don't parse the file
			if(string.IsNullOrEmpty(instructionName))
			{
				return;
			}

			using(XmlTextReader myXmlReader = new XmlTextReader(xmlfile))
			{
				try
				{
					myXmlReader.XmlResolver = null;
					// don't include any extra nodes
					myXmlReader.WhitespaceHandling = WhitespaceHandling.None;

					// Will read ELEMENT or RAPID or skip it 
					while(myXmlReader.Read())
					{
						// Expected layout: Rapid, then Edit, then Instruction elements with
						// Argument children. Other elements at the Instruction level are skipped
						// with their whole subtree.
						if(myXmlReader.NodeType == XmlNodeType.Element && myXmlReader.Name == "Rapid")
							break;
					}

					// Skip forward to the Edit element
					while( (myXmlReader.Read()) && !(myXmlReader.NodeType == XmlNodeType.Element && myXmlReader.Name == "Edit") )
							;

					// Move to first automatic tag or to the current node
					while (myXmlReader.Read() && myXmlReader.NodeType != XmlNodeType.EndElement)
					{
						if(myXmlReader.NodeType == XmlNodeType.Element) 
						{
							if (myXmlReader.Name == "Instruction")
							{
								string instrName = myXmlReader.GetAttribute("name");

								// go through all the sub tags but not the End element
								// continue when we hit the End element or at the end of document
								while (myXmlReader.Read() && myXmlReader.NodeType != XmlNodeType.EndElement)
								{
									// match the element
									if(myXmlReader.NodeType == XmlNodeType.Element && myXmlReader.Name == "Argument") 
									{
										// get the argument name and value 
										string argAttributeName = "";
										argAttributeName = myXmlReader.GetAttribute("name");
										
										// Only arguments of the instruction being edited are
										// stored, and names are compared case-sensitively.
										string argAttributeValue = "";
										// see if this is the right instruction
										if(instrName == instructionName)
										{
											if(_customerHideArgAttribute == null)
											{
												_customerHideArgAttribute = new Hashtable(); 												
											}
											argAttributeValue = myXmlReader.GetAttribute("show");
											bool argAttributeBool = false;
											// A missing "show" attribute means shown. Only the
											// exact text "true" also means shown; any other value
											// hides the argument.
											if(argAttributeValue == null) 
											{
												argAttributeBool = true;												
											}
											else if(argAttributeValue == "true")
											{
												argAttributeBool = true;
											}
											// The first rule for an argument name wins. Later
											// entries in the same or other files do not replace
											// it.
											if(argAttributeName != null && argAttributeName != string.Empty && !_customerHideArgAttribute.Contains(argAttributeName)) 
											{
												_customerHideArgAttribute.Add(argAttributeName,argAttributeBool);
											}
											XmlMetaData custRangeMetaData;
											custRangeMetaData.Max = string.Empty;
											custRangeMetaData.Min = string.Empty;
											custRangeMetaData.Filter = string.Empty;
											string mintag = myXmlReader.GetAttribute("minvalue");
											string maxtag = myXmlReader.GetAttribute("maxvalue");
											// A range needs both limits, so a missing one is
											// filled in. minvalue 5 with no maxvalue gives Min "5"
											// and Max "max". maxvalue 9 alone gives Min "0".
											if(!string.IsNullOrEmpty(mintag) || !string.IsNullOrEmpty(maxtag))
											{
												// min and max values are optional, but the range needs both values.
												if(!string.IsNullOrEmpty(mintag))
												    custRangeMetaData.Min = mintag;
												else
												    custRangeMetaData.Min = "0";
												if(!string.IsNullOrEmpty(maxtag))
												    custRangeMetaData.Max = maxtag;
												else
												    custRangeMetaData.Max = "max";
												// Hashtable.Add throws for a name already present.
												// The catch then stops reading the rest of this
												// file.
												if(_custRangeFilterAttr == null)
												{
													_custRangeFilterAttr = new Hashtable();
												}
												
                                                // Store in Hashtable when min or max is present.
												_custRangeFilterAttr.Add(argAttributeName, custRangeMetaData);
											}
											string filtertag = myXmlReader.GetAttribute("filter");
											if(!string.IsNullOrEmpty(filtertag))
											{
												if(_custRangeFilterAttr == null)
												{
													_custRangeFilterAttr = new Hashtable();
												}
												// The filter goes into the same value as any range
												// read just above, so one entry can hold both.
												custRangeMetaData.Filter = filtertag;
												if(_custRangeFilterAttr.ContainsKey(argAttributeName))
												{
													_custRangeFilterAttr[argAttributeName] = custRangeMetaData;
												}
												else
												{
													_custRangeFilterAttr.Add(argAttributeName, custRangeMetaData);
												}
											}
										}
										// Any argument with showeditor "true" or "false" turns the
										// hiding feature on, for any instruction. The flag is
										// static and stays on for every later instance of this
										// dialog.
										argAttributeValue = myXmlReader.GetAttribute("showeditor");
										if(argAttributeValue == "true" || argAttributeValue == "false")
										{
											_bHiddenArgumentFeature = true;
										}
									}
								}
							}
							else
							{
								// Read to the element's end, so the loop's Read moves to the next sibling
								// (Skip would already stand on it, and that Read would pass it over).
								myXmlReader.ReadSubtree().Close();
							}
						}
					}
				}
				catch(Exception exc)
				{
				    ExceptionHelp.HandleException(null, "ReadXML", exc); 
				}
			}
		}

        /// <summary>
		/// Modify this function if a customer wants to
		/// hide expressions or data types. There are two files
		/// with lists for where to find out if we should take another
		/// slightly different route
		/// </summary>
        private void ProcessRapidMetaDataXmlFiles()
        {
			try
			{
				// Rules apply per instruction name. Without instruction info there is nothing to
				// match, so the old rules are kept.
				if(_instructionInfo == null) return;
				// Earlier rules are dropped first, so a second call reads the files from scratch.
				if(_customerHideArgAttribute != null)
				{
					_customerHideArgAttribute.Clear();
					_customerHideArgAttribute = null;
				}
				if(_custRangeFilterAttr != null)
				{
					_custRangeFilterAttr.Clear();
					_custRangeFilterAttr = null;
				}
				// Read the metadata files listed in the metadata registry file
				using(FileSystem downloader = new FileSystem())
				{
				// Files listed in the registry are read before the site file. The first rule seen
				// for an argument decides whether it is shown, so registry files take precedence
				// for hiding. For the same argument name, however, a filter read later overwrites
				// the entry stored earlier.
				if(downloader.FileExists(_srcXMLMetaDataRegFilePath))
			    {
				    downloader.GetFileUsingPath(_srcXMLMetaDataRegFilePath, _dstXMLMetaDataRegFilePath);
				    ArrayList aPaths = GetXmlFilesFromMetaDataRegFile(_dstXMLMetaDataRegFilePath);
					if(aPaths != null)
					{
                    foreach(string itemPath in aPaths)
					{
						if(System.IO.File.Exists(itemPath))
			            {
				            ReadXML(itemPath, _instructionInfo.Name);
			            }
					}
					}
				}
				// The site rules are read from their copy under /Temp, fetched from (HOME$). Without
				// the (HOME$) file an old copy is removed, so no stale rules are read.
				if(downloader.FileExists(_srcCUSTOMER_XML))
					downloader.GetFileUsingPath(_srcCUSTOMER_XML, _desCUSTOMER_XML);
				else if(System.IO.File.Exists(_desCUSTOMER_XML))
					System.IO.File.Delete(_desCUSTOMER_XML);
				if(System.IO.File.Exists(_desCUSTOMER_XML))
				{
					// if the Edit tag has an attribute && value show hide the parameter
                    ReadXML(_desCUSTOMER_XML, _instructionInfo.Name);
				}
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.HandleException(null, "ProcessRapidMetaDataXmlFiles", exc);
			}
		}
	}
}
