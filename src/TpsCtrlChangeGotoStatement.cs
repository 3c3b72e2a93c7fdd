/*
 * Edits the target label of a single goto statement in a dialog with one row. The constructor
 * keeps the statement text and uses the given Rapid object or creates its own. init then cuts the
 * label out from between "goto" and the first ";" and puts it in the row's value cell. Activating
 * the row opens a label-browsing wizard, and when that closes with OK its text replaces the value
 * and enables the action item. StatementText rebuilds the statement from the stored text and the
 * current value, and Dispose releases the Rapid object only when this dialog created it.
 */
using System;
using System.Text;
using System.Resources;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	public class TpsCtrlChangeGotoStatement:DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMasterDialog_Input1
	{
		private TpsResourceManager _tpsRM;

		private Module _module;
		private DRAVEVIO.Robotics.Dcl.Rapid.Rapid _dclrapid;
		private ObjectInfo _objInfo;
		private string _stStatementText;
		private string _stLabelText;
		/// <summary>
		/// Set only when the constructor creates its own Rapid object; Dispose checks it so that a
		/// Rapid object passed in by the caller is not disposed here.
		/// </summary>
		private bool _bRapidCreated = false;
		private ListView _listView;

		private TpsCtrlProcCallWizard _ctrlProcWizard;

		public TpsCtrlChangeGotoStatement(ObjectInfo oInfo, string gotoText, DRAVEVIO.Robotics.Dcl.Rapid.Rapid dclRapid, Module module)
		{
			try
			{
				// Must exist before InitializeComponent, which reads the column, menu and label
				// texts from it.
				_tpsRM = new TpsResourceManager();

				InitializeComponent();

				// Runs after InitializeComponent because it names _listView, which that method
				// builds.
				ABBinit();

				_objInfo = oInfo;
				// init takes its indices from its argument but cuts the label from
				// _stStatementText, so the field must hold the same text before init runs.
				_stStatementText = gotoText;
				if (dclRapid != null)
					_dclrapid = dclRapid;
				else
				{
					_dclrapid = new DRAVEVIO.Robotics.Dcl.Rapid.Rapid();
					_bRapidCreated = true;
				}
		
				_module = module;
				init(_stStatementText);
				this.Name = "ChgInstChgGoto";
			}
			catch (DRAVEVIO.Robotics.GeneralException gex)
			{
				this.Dispose();

				ExceptionHelp.ReThrowException(this, "TpsCtrlChangeGotoStatement", gex);
			}
			catch (System.Exception ex)
			{
				this.Dispose();

				ExceptionHelp.GenerateException(this, "TpsCtrlChangeGotoStatement", ex);					
			}
		}

		/// <summary>
		/// Example: stored "  GOTO lbl1;" with the value cell changed to "lbl2" becomes "  GOTO
		/// lbl2;". "goto" is at 2 and ";" at 11, so Substring(2, 10) returns "GOTO lbl2;", dropping
		/// leading blanks and anything after the first semicolon.
		/// </summary>
		public string StatementText
		{
			get
			{
				string retStatement = string.Empty;

				try
				{
					// Replaces every occurrence of the old label text in the statement, so a label
					// that also appears elsewhere in the text is replaced there too. The stored
					// text keeps the label init read, so every read starts from it.
					string stText = _stStatementText.Replace(_stLabelText, _listView.Items[0].SubItems[1].Text);
					// ToLower makes both searches case-insensitive, and each finds the first
					// occurrence.
					int indexStart = stText.ToLower().IndexOf("goto");
					int indexEnd = stText.ToLower().IndexOf(";");
					retStatement = stText.Substring(indexStart, indexEnd - indexStart + 1);
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "get_StatementText", ex);
				}

				return retStatement;
			}
		}

		/// <summary>
		/// Example: "GOTO next;" has "goto" at 0 and ";" at 9, so Substring(4, 5) yields " next"
		/// and Trim(' ') leaves "next"; only spaces are trimmed, not tabs.
		/// </summary>
		private void init(string text)
		{
			try
			{
				//Test if module is empty
				if (_module == null)
				{
					throw new Exception("Module is uninitialized, _module");
				}

				//test if statementText contains goto and ;
				int indexStart = text.ToLower().IndexOf("goto");
				int indexEnd = text.ToLower().IndexOf(";");
				if (indexStart < 0 || indexEnd < 0)
				{
					throw new ArgumentException(string.Format("{0} doesn't include keywords: goto or ;", text));
				}

				//extract labelText from statementText
				_stLabelText = _stStatementText.Substring(indexStart + 4, indexEnd - (indexStart + 4)).Trim(' ');

				//create listView item
				ListViewItem item = new ListViewItem(_tpsRM.GetString("CHANGEINSTR_TXT_GOTOSTATEMENTTARGET"));
				// SubItems[1] of this row is the value cell that StatementText reads and
				// _ctrlProcWizard_Closed overwrites.
				item.SubItems.Add(_stLabelText);
				_listView.Items.Add(item);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "init", ex);
			}
		}

		private void ListView_ItemClick(object sender, System.EventArgs e)
		{
			try
			{
				// Row 0 is the one row init adds; any earlier wizard is disposed before a new one
				// replaces it.
				if (_listView.SelectedIndex == 0)
				{
					if (_ctrlProcWizard != null)
						_ctrlProcWizard.Dispose();

					_ctrlProcWizard = new TpsCtrlProcCallWizard(_module, _dclrapid, SymbolType.Label);
					_ctrlProcWizard.Closed += new EventHandler(_ctrlProcWizard_Closed);
					_ctrlProcWizard.Text = _tpsRM.GetString("CHANGEINSTR_TXT_BROWSELBLCAPTION");
					_ctrlProcWizard.ActionText = _tpsRM.GetString("CHANGEINSTR_TXT_BROWSELBLACTION");
					_ctrlProcWizard.ShowMe(this);
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "ListView_ItemClick", ex);
			}
		}

		private void _ctrlProcWizard_Closed(object sender, System.EventArgs e)
		{
			try
			{
				// Cancel leaves the value and the action item as they are; OK copies the chosen
				// label in and enables the action item, which InitializeComponent starts disabled.
				if (_ctrlProcWizard.DialogResult == System.Windows.Forms.DialogResult.OK)
				{
					_listView.Items[0].SubItems[1].Text = _ctrlProcWizard.StatementText;
					this.ActionItem.Enabled = true;
				}					
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "_ctrlProcWizard_Closed", ex);
			}
			finally
			{
				// Runs on every close, OK or not, so the field is null again before the next
				// activation.
				if (_ctrlProcWizard != null)
					_ctrlProcWizard.Dispose();
				_ctrlProcWizard = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (_listView != null)
                            _listView.Dispose();
                        _listView = null;

                        if (_ctrlProcWizard != null)
                            _ctrlProcWizard.Dispose();
                        _ctrlProcWizard = null;

                        if (_bRapidCreated && _dclrapid != null)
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
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);					
			}		
		}
		/// <summary>
		/// The two column widths, 250 and 386, add up to the list view's width of 636.
		/// </summary>
		private void InitializeComponent()
		{
			_listView = new ListView();
			_listView.Location = new System.Drawing.Point(1, -1);
			_listView.Size = new System.Drawing.Size(636, 224);
			_listView.View = System.Windows.Forms.View.Details;
			_listView.BackColor = System.Drawing.Color.White;
			_listView.ShowNumberOfItems = true;
			_listView.ShowSelection = false;
			_listView.ItemActivate += new System.EventHandler(this.ListView_ItemClick);
			ColumnHeader columnHeader;
			columnHeader = new ColumnHeader();
     		columnHeader.Width = 250;
			columnHeader.Text = _tpsRM.GetString("CINSTR_ARGUMENT");
			_listView.Columns.Add(columnHeader);
			columnHeader = new ColumnHeader();
     		columnHeader.Width = 386;
			columnHeader.Text = _tpsRM.GetString("CINSTR_VALUE");
			_listView.Columns.Add(columnHeader);

			this.MainPanel.Controls.Add(_listView);

			this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
			this.CancelItemEnabled = true;
			this.CancelItem.Text = _tpsRM.GetString("COMMON_TXT_CANCEL");
			this.ActionItemEnabled = true;
			this.ActionItem.Enabled = false;
			this.ActionItem.Text = _tpsRM.GetString("COMMON_TXT_OK");
			this.Text = _tpsRM.GetString("CHANGEINSTR_TXT_BROWSELBLCAPTION");
			this.LabelDescription.Text = _tpsRM.GetString("CHANGEINSTR_TXT_GOTOSTATEMENTDESCR");
			this.LabelAction.Text = _tpsRM.GetString("CHANGEINSTR_TXT_CNTSTATEMENTACTION");
			this.LabelItemType.Text = string.Empty;
			this.LabelItem.Text = string.Empty; 
		}
		private void ABBinit()
		{
			_listView.Name = "ChgInstChgGotoLV";
		}
	}
}
