/*
 * Edits an IF statement as a list of rows. Each keyword part (IF, ELSEIF, ELSE, ENDIF) gets a row
 * tagged with a StatementPart that holds its text lines, and every part except ENDIF is followed
 * by a disabled placeholder row with no tag. Init builds these rows from the statement text, and
 * ListView_ItemActivate puts on the command bar the add and remove menu items that fit the
 * selected part. The add handlers insert new part and placeholder pairs using the recorded
 * indents, while removal asks for confirmation and its callback deletes the pair. ActionItem_Click
 * joins the lines of all tagged rows into _statementText, which CreateStatementText returns.
 */
using System;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Resources;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	public class TpsCtrlChangeIFStatement:TpsCtrlChangeStatementBase
	{
		/// <summary>
		/// Stored as StatementPart.Statement and cast back when a row is activated or when the ELSE
		/// check scans the rows.
		/// </summary>
		public enum IFStatementParts
		{
			IF,
			THEN,
			ELSEIF,
			ELSE,
			ENDIF,
			EXP,
			SMT
		}

		/// <summary>
		/// Built in the constructor; ListView_ItemActivate adds to Menu only those that fit the
		/// selected row.
		/// </summary>
		private MenuItem _miAddElse;
		private MenuItem _miRemoveElse;
		private MenuItem _miAddElseIf;
		private MenuItem _miRemoveElseIf;
		
		/// <summary>
		/// _tpsRM comes from the base class, whose constructor runs before this one. On a failure
		/// the control is disposed and the exception is passed to ExceptionHelp.
		/// </summary>
		public TpsCtrlChangeIFStatement()
		{
			try
			{
				_miAddElseIf = new MenuItem();
				_miAddElseIf.Text = _tpsRM.GetString("CHANGEINSTR_BTNTXT_ADDELSEIF");
				_miAddElseIf.Width = 160;
				_miAddElseIf.Click += new EventHandler(AddELSEIF_CmdBarItemPressed);

				_miAddElse = new MenuItem();
				_miAddElse.Text = _tpsRM.GetString("CHANGEINSTR_BTNTXT_ADDELSE");
				_miAddElse.Width = 160;
				_miAddElse.Click += new EventHandler(AddELSE_CmdBarItemPressed);

				_miRemoveElseIf = new MenuItem();
				_miRemoveElseIf.Text = _tpsRM.GetString("CHANGEINSTR_BTNTXT_REMOVEELSEIF");
				_miRemoveElseIf.Width = 160;
				_miRemoveElseIf.Click += new EventHandler(RemoveELSEIF_CmdBarItemPressed);

				_miAddElseIf = new MenuItem();
				_miAddElseIf.Text = _tpsRM.GetString("CHANGEINSTR_BTNTXT_ADDELSEIF");
				_miAddElseIf.Click += new EventHandler(AddELSEIF_CmdBarItemPressed);
				_miAddElseIf.Width = 160;

				_miRemoveElse = new MenuItem();
				_miRemoveElse.Text = _tpsRM.GetString("CHANGEINSTR_BTNTXT_REMOVEELSE");
				_miRemoveElse.Width = 160;
				_miRemoveElse.Click += new EventHandler(RemoveELSE_CmdBarItemPressed);

				this.Name = "ChgInstChgIf";
			}
			catch (System.Exception ex)
			{
				this.Dispose();

				ExceptionHelp.GenerateException(this, "TpsCtrlChangeIFStatement", ex);		
			}
		}
        protected override void AddListViewItem(int posLeft, int posRight, object statementPart, ref string text)
        {
        }
        /// <summary>
        /// Returns the text ActionItem_Click assembled, so it reflects the rows only after the
        /// action item has been pressed.
        /// </summary>
        protected override string CreateStatementText()
        {
            return _statementText;
        }

		/// <summary>
		/// A new delegate for the same target and method removes the matching handler added in the
		/// constructor.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (_miAddElse != null)
                            _miAddElse.Click -= new EventHandler(AddELSE_CmdBarItemPressed);
                        if (_miRemoveElse != null)
                            _miRemoveElse.Click -= new EventHandler(RemoveELSE_CmdBarItemPressed);
                        if (_miAddElseIf != null)
                            _miAddElseIf.Click -= new EventHandler(AddELSEIF_CmdBarItemPressed);
                        if (_miRemoveElseIf != null)
                            _miRemoveElseIf.Click -= new EventHandler(RemoveELSEIF_CmdBarItemPressed);
                    }

                    base.Dispose(disposing);
                }
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);					
			}	
		}

		protected override void InitMasterDlg()
		{
			try
			{
				Icon = _tpsRM.GetImage("tpu-rapidEditor16.png");
				this.Text = _tpsRM.GetString("CHANGEINSTR_TXT_IFCAPTION");
				Action = _tpsRM.GetString("CHANGEINSTR_TXT_IFACTION");
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "InitMasterDlg", ex);					
			}	
		}


		/// <summary>
		/// Placeholder rows have no tag and are skipped, so only the lines stored in each part
		/// reach the result. With rows IF, ELSE and ENDIF, the result is the IF lines, then the
		/// ELSE lines, then the ENDIF line.
		/// </summary>
		protected override void ActionItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				StringBuilder bld = new StringBuilder();
                TpsCtrlChangeStatementBase.StatementPart part;
				foreach(ListViewItem item in _listView.Items)
				{
					if (item.Tag != null)
					{
						part = (TpsCtrlChangeStatementBase.StatementPart)item.Tag;
                        bld.Append(part.Lines.ToString());
					}
				}
				_statementText = bld.ToString();
				base.ActionItem_Click (sender, e);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}	
		}

		/// <summary>
		/// ResetCmdBar runs first so items from the previous selection do not stay. An IF row
		/// offers Add ELSEIF, plus Add ELSE while no ELSE row exists; an ELSEIF row offers remove
		/// and Add ELSEIF; an ELSE row offers remove; ENDIF offers nothing.
		/// </summary>
		protected override void ListView_ItemActivate(object sender, System.EventArgs e)
		{
			try
			{
				ResetCmdBar();
				if (_listView.SelectedItem == null)
					return;

                TpsCtrlChangeStatementBase.StatementPart part = (TpsCtrlChangeStatementBase.StatementPart)(_listView.SelectedItem).Tag;
				IFStatementParts smt = (IFStatementParts)part.Statement;
				switch (smt)
				{
					case IFStatementParts.IF:
						if (!CheckIfELSEExists())
							Menu.MenuItems.Add(_miAddElse);
						Menu.MenuItems.Add(_miAddElseIf);
						break;
					case IFStatementParts.ELSEIF:
						Menu.MenuItems.Add(_miRemoveElseIf);
						Menu.MenuItems.Add(_miAddElseIf);
						break;
					case IFStatementParts.ELSE:
						Menu.MenuItems.Add(_miRemoveElse);
						break;
					case IFStatementParts.ENDIF:
						break;
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "ListView_ItemActivate", ex);
			}
		}

        /// <summary>
        /// The pattern ".*" yields each line's text followed by an empty match at its line break,
        /// since "." does not match "\n". Each empty match appends "\n", which rebuilds the breaks.
        /// Example: "IF a THEN\n  x;\nELSE\n  y;\nENDIF" gives matches "IF a THEN", "", "  x;", ""
        /// and so on, and rows IF, placeholder, ELSE, placeholder, ENDIF; each part's Lines start
        /// with its keyword line. TrimStart with an empty array strips the first line's leading
        /// white space.
        /// </summary>
        public override void Init(string text)
		{
			try
			{
                MatchCollection mCollect = Regex.Matches(text.TrimStart(new char[]{}), @".*");

				ListViewItem item;
                TpsCtrlChangeStatementBase.StatementPart tempPart = null;

				bool isPartFound = false;
				bool done = false;
				bool statementIndentFound = false;
				// depth counts open IF blocks. ELSEIF, ELSE and ENDIF lines start a new part only
				// at depth 1, so those of nested IFs stay as body lines of the current part.
				int depth = 0;
				
				foreach (Match match in mCollect)
				{
					isPartFound = false;
		
					if (match.Value.TrimStart().ToUpper().StartsWith(@"IF "))
					{
						// Only the outermost IF opens a part; a nested IF only raises the depth. A
						// compact IF (a statement and no THEN on its line) has no ENDIF, so it
						// leaves the depth as it is.
						if (depth == 0)
						{
                            tempPart = new TpsCtrlChangeStatementBase.StatementPart(@"IF <Expression> THEN", IFStatementParts.IF);
							isPartFound = true;
						}
						if (Regex.IsMatch(match.Value, @"\bTHEN\b|^[^;]*$", RegexOptions.IgnoreCase))
							depth++;
					}
					else if (tempPart != null && match.Value.TrimStart().ToUpper().StartsWith(@"ELSEIF "))
					{
						if (depth == 1)
						{
							// Closes the current part with its row and then the disabled
							// placeholder that stands for its body, before the new part begins.
							item = new ListViewItem(tempPart.Text);
							item.Tag = tempPart;
							_listView.Items.Add(item);

							item = new ListViewItem(TpsCtrlChangeStatementBase.STR_SMT);
							item.Enabled = false;
							item.Tag = null;
							_listView.Items.Add(item);

							tempPart = new TpsCtrlChangeStatementBase.StatementPart(@"ELSEIF <Expression> THEN", IFStatementParts.ELSEIF);
							isPartFound = true;
						}
					}
					else if (tempPart != null && Regex.IsMatch(match.Value, @"^\s*ELSE\b", RegexOptions.IgnoreCase))
					{
						if (depth == 1)
						{
							item = new ListViewItem(tempPart.Text);
							item.Tag = tempPart;
							_listView.Items.Add(item);

							item = new ListViewItem(TpsCtrlChangeStatementBase.STR_SMT);
							item.Enabled = false;
							item.Tag = null;
							_listView.Items.Add(item);
                            tempPart = new TpsCtrlChangeStatementBase.StatementPart(@"ELSE", IFStatementParts.ELSE);
							isPartFound = true;
						}
					}
					else if (tempPart != null && Regex.IsMatch(match.Value, @"^\s*ENDIF\b", RegexOptions.IgnoreCase))
					{
						if (depth == 1)
						{
							item = new ListViewItem(tempPart.Text);
							item.Tag = tempPart;
							_listView.Items.Add(item);

							item = new ListViewItem(TpsCtrlChangeStatementBase.STR_SMT);
							item.Enabled = false;
							item.Tag = null;
							_listView.Items.Add(item);

							Match mIndent = Regex.Match(match.Value, @"\S");
							// The keyword indent is the white space before the first non-blank
							// character of the outer ENDIF line; the add handlers put it before
							// new ELSE and ELSEIF lines.
							try{_stKeyWordIndent = match.Value.Substring(0, mIndent.Index);}catch{}

							tempPart = new TpsCtrlChangeStatementBase.StatementPart(@"ENDIF", IFStatementParts.ENDIF);
							// The ENDIF line is appended here without a line break, because done
							// stops the general append below for it and for every later match,
							// including the empty match that follows it.
							tempPart.Lines.Append(match.Value);

							item = new ListViewItem(tempPart.Text);
							item.Tag = tempPart;
							item.Enabled = false;
							_listView.Items.Add(item);

							done = true;
							isPartFound = true;
						}
						// Every ENDIF lowers depth, including those of nested IFs, which balances
						// the increment made on their IF line.
						depth--;
					}

					// set the rest of the statement in any other case...
					if (!done)
					{
						if (match.Value == string.Empty)
						{
							tempPart.Lines.Append("\n");
						}
						else
						{
							tempPart.Lines.Append(match.Value);
					
							// get indentation of the second line of this statement
							// assumes that the second and third line indent are the same
							if (!isPartFound && !statementIndentFound)
							{
								// A line that is only white space fails the \S match and leaves
								// statementIndentFound false, so the next body line is tried.
								Match mIndent = Regex.Match(match.Value, @"\S");
								try{_stStatementIndent = match.Value.Substring(0, mIndent.Index);}catch{}
								statementIndentFound = mIndent.Success;
							}
						}
					}
				}

				// select first item in listView
				if (_listView.Items.Count > 0)
				{
					// Selecting the IF row and activating it fills the command bar for that row at
					// once.
					_listView.SelectedIndex = 0;
					ListView_ItemActivate(this, System.EventArgs.Empty);
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Init", ex);
			}
		}

		/// <summary>
		/// Returns true at the first row whose part is ELSE; ListView_ItemActivate uses it to keep
		/// Add ELSE off while an ELSE exists.
		/// </summary>
		private bool CheckIfELSEExists()
		{
			bool bRet = false;
			try
			{
                TpsCtrlChangeStatementBase.StatementPart part;
				IFStatementParts state;
				foreach(ListViewItem item in _listView.Items)
				{
					if (item.Tag != null)
					{
                        part = (TpsCtrlChangeStatementBase.StatementPart)item.Tag;
						state = (IFStatementParts)part.Statement;
						if (state == IFStatementParts.ELSE)
						{
							bRet = true;
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CheckIfELSEExists", ex);
			}
			return bRet;
		}
		
		/// <summary>
		/// Inserts two rows past the selection, after the selected part's placeholder. Example:
		/// rows IF(0), placeholder(1), ENDIF(2) with IF selected put the ELSEIF part at 2 and its
		/// placeholder at 3, moving ENDIF to 4. The part's Lines hold the keyword line and one
		/// statement line, each ending in "\n".
		/// </summary>
		private void AddELSEIF_CmdBarItemPressed(object sender, System.EventArgs e)
		{
			try
			{
                TpsCtrlChangeStatementBase.StatementPart part = new TpsCtrlChangeStatementBase.StatementPart(@"ELSEIF <EXP> THEN", IFStatementParts.ELSEIF);
				part.Lines.Append(string.Format("{0}ELSEIF <EXP> THEN\n{1}{2}\n",
					_stKeyWordIndent,
					_stStatementIndent,
					TpsCtrlChangeStatementBase.STR_SMT));
				ListViewItem item = new ListViewItem(part.Text);
				item.Enabled = true;
				item.Tag = part;
				_listView.Items.Insert(_listView.SelectedIndex + 2, item);

				item = new ListViewItem(TpsCtrlChangeStatementBase.STR_SMT);
				item.Enabled = false;
				item.Tag = null;
				_listView.Items.Insert(_listView.SelectedIndex + 3, item);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "AddELSEIF_CmdBarItemPressed", ex);
			}
		}
		
		/// <summary>
		/// Both inserts go before the last row, the ENDIF. From IF, placeholder, ENDIF, the ELSE
		/// part goes in at 2 and then its placeholder at 3, ahead of ENDIF. Activation is re-run so
		/// the menu is rebuilt, and with an ELSE present an IF row no longer offers Add ELSE.
		/// </summary>
		private void AddELSE_CmdBarItemPressed(object sender, System.EventArgs e)
		{
			try
			{
                TpsCtrlChangeStatementBase.StatementPart part = new TpsCtrlChangeStatementBase.StatementPart(@"ELSE", IFStatementParts.ELSE);
				part.Lines.Append(string.Format("{0}ELSE\n{1}{2}\n",
					_stKeyWordIndent,
					_stStatementIndent,
					TpsCtrlChangeStatementBase.STR_SMT));
				ListViewItem item = new ListViewItem(part.Text);
				item.Enabled = true;
				item.Tag = part;
				_listView.Items.Insert(_listView.Items.Count - 1, item);

				item = new ListViewItem(TpsCtrlChangeStatementBase.STR_SMT);
				item.Enabled = false;
				item.Tag = null;
				_listView.Items.Insert(_listView.Items.Count - 1, item);
				ListView_ItemActivate(_listView, null);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "AddELSE_CmdBarItemPressed", ex);
			}
		}
		
		/// <summary>
		/// Shows the part's lines, with tabs widened to three spaces, in an OK/Cancel warning.
		/// Nothing is removed until TpsMessageBoxRemoveELSE_Callback runs, which both remove
		/// handlers share.
		/// </summary>
		private void RemoveELSEIF_CmdBarItemPressed(object sender, System.EventArgs e)
		{
			try
			{
				if (_listView.SelectedIndex >= 0)
				{
                    TpsCtrlChangeStatementBase.StatementPart part = (TpsCtrlChangeStatementBase.StatementPart)_listView.Items[_listView.SelectedIndex].Tag;
					string inst = part.Lines.ToString().Replace("\t", "   ");

					GTPUMessageBox.Show(this, new MessageBoxEventHandler(TpsMessageBoxRemoveELSE_Callback),
						_tpsRM.GetString("CHANGEINSTR_TXT_DELETEELSEIF") + inst,
						_tpsRM.GetString("CHANGEINSTR_TXT_WARNING"),
						System.Windows.Forms.MessageBoxIcon.Warning,
						System.Windows.Forms.MessageBoxButtons.OKCancel);
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "RemoveELSEIF_CmdBarItemPressed", ex);
			}
		}

        private void RemoveELSE_CmdBarItemPressed(object sender, System.EventArgs e)
        {
            try
            {
                if (_listView.SelectedIndex >= 0)
                {
                    TpsCtrlChangeStatementBase.StatementPart part = (TpsCtrlChangeStatementBase.StatementPart)_listView.Items[_listView.SelectedIndex].Tag;
                    string inst = part.Lines.ToString().Replace("\t", "   ");

                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(TpsMessageBoxRemoveELSE_Callback),
                        _tpsRM.GetString("CHANGEINSTR_TXT_DELETEELSE") + inst,
                        _tpsRM.GetString("CHANGEINSTR_TXT_WARNING"),
                        System.Windows.Forms.MessageBoxIcon.Warning,
                        System.Windows.Forms.MessageBoxButtons.OKCancel);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "RemoveELSE_CmdBarItemPressed", ex);
            }
        }

		/// <summary>
		/// Removes the selected part, then removes at the same index again to take out the
		/// placeholder row that moved up into it. Example: rows IF, placeholder, ELSEIF(2),
		/// placeholder, ENDIF with the ELSEIF removed leave IF, placeholder, ENDIF; if the list
		/// still reports a selection at index 2 or more, it moves to i - 2, the part row two above.
		/// A DialogResult of OK or a button text of "OK" counts as confirmation.
		/// </summary>
		private void TpsMessageBoxRemoveELSE_Callback(object sender, MessageBoxEventArgs e)
		{
			try
			{
				int i = _listView.SelectedIndex;
				if (e.DialogResult == System.Windows.Forms.DialogResult.OK || e.ButtonText == "OK")
				{
					_listView.Items.RemoveAt(i);
					_listView.Items.RemoveAt(i);
					if (_listView.SelectedIndex >= 2)
					{
						_listView.SelectedIndex = i - 2;
					}
					ListView_ItemActivate(null, null);
				}
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "TpsMessageBoxRemoveELSE_Callback", ex);
			}
		}
	}
}
