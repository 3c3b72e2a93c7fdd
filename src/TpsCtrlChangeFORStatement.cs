using System;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Edits a FOR loop as three rows: the FOR header, a disabled SMT placeholder, and the disabled
	/// ENDFOR. The only edit offered is adding or removing the STEP clause.
	/// </summary>
	public class TpsCtrlChangeFORStatement : TpsCtrlChangeStatementBase
    {
        #region memberVariables
        private MenuItem _miAddSTEP;
		private MenuItem _miRemoveSTEP;
        #endregion

		#region Constructorsmethod
		public TpsCtrlChangeFORStatement()
		{
			try
			{
				this._miAddSTEP = new MenuItem();
				_miAddSTEP.Text = _tpsRM.GetString("CHANGEINSTR_BTNTXT_ADDSTEP");
				_miAddSTEP.Width = 160;
				_miAddSTEP.Click += new EventHandler(AddSTEP_CmdBarItemPressed);

				this._miRemoveSTEP = new MenuItem();
				_miRemoveSTEP.Text = _tpsRM.GetString("CHANGEINSTR_BTNTXT_REMOVESTEP");
				_miRemoveSTEP.Width = 160;
				_miRemoveSTEP.Click += new EventHandler(RemoveSTEP_CmdBarItemPressed);

				this.Name = "ChgInstChgFor";
			}
			catch (Exception ex)
			{
				this.Dispose();
                ExceptionHelp.GenerateException(this, "TpsCtrlChangeFORStatement", ex);	

			}
			
		}
		#endregion Constructorsmethod
		/// <summary>
		/// Overridden to return the text that ActionItem_Click assembled, instead of joining the
		/// item texts as the base class does.
		/// </summary>
		protected override string CreateStatementText()
		{
			return _statementText;
		}

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				StringBuilder statement = new StringBuilder();

				// Items are joined from their raw Lines, not their display text; the placeholder
				// row has a null Tag and is skipped.
				foreach (ListViewItem item in _listView.Items)
				{
					if (item.Tag != null)
					{
						StatementPart part = (StatementPart) item.Tag;
					
						statement.Append(part.Lines.ToString());
					}
				}

				_statementText = statement.ToString();
				
				base.ActionItem_Click (sender, e);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!this.IsDisposed)
				{
					if (disposing)
					{
						if (_miAddSTEP != null)
						{
							_miAddSTEP.Click -= new EventHandler(AddSTEP_CmdBarItemPressed);
						}

						if (_miRemoveSTEP != null)
						{
							_miRemoveSTEP.Click -= new EventHandler(RemoveSTEP_CmdBarItemPressed);
						}
					}

					// base.Dispose runs on the finalizer path too, so the base cleanup is not
					// skipped there.
					base.Dispose(disposing);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);
			}			
		}

		protected override void InitMasterDlg()
		{
			try
			{
				this.Icon = _tpsRM.GetImage("tpu-rapidEditor16.png");
				this.Text = _tpsRM.GetString("CHANGEINSTR_TXT_FORCAPTION");
				Action = _tpsRM.GetString("CHANGEINSTR_TXT_FORACTION");
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "InitMasterDlg", ex);
			}
		}

		protected override void ListView_ItemActivate(object sender, EventArgs e)
		{
			try
			{
				StatementPart part = (StatementPart) this._listView.SelectedItem.Tag;
				this.ResetCmdBar();
				
				// Only the FOR header row gets a command; it shows Add STEP or Remove STEP
				// according to whether the header already contains STEP.
				FORStatementParts smt = (FORStatementParts)part.Statement;
				switch (smt)
				{
                    case FORStatementParts.FOR:
                        if (!CheckIfSTEPExists())
						{
							this.Menu.MenuItems.Add(_miAddSTEP);
						}
						else
						{
							this.Menu.MenuItems.Add(_miRemoveSTEP);
						}
						break;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "ListView_ItemActivate", ex);
			}		
		}
        
		public override void Init(string text)
		{
			try
			{
				// The pattern ".*" also yields an empty match after each line, so the empty-value
				// branch below appends a newline for every line break.
				MatchCollection mc = Regex.Matches(text.TrimStart(), ".*");

                string type = "FOR";

                ListViewItem item;
				StatementPart sp = null;
				bool haveText = false;
				bool indentFound = false;
				bool done = false;
				int depth = 0;

				for (int i = 0; i < mc.Count; i++)
				{
					haveText = false;

					if (mc[i].Value.TrimStart().ToUpper().StartsWith("FOR "))
					{
						// depth tracks nested FOR loops so that only the outermost FOR starts the
						// header and only its matching ENDFOR closes it.
						if (depth == 0)
						{
                            // Index 0 is excluded because the trimmed text starts with "FOR ", so
                            // a match here means a STEP keyword further along the header line.
                            if (mc[i].Value.TrimStart().ToUpper().IndexOf(" STEP ") > 0)
                            {
                                type = "FOR <ID> FROM <EXP> TO <EXP> STEP <EXP> DO";
                            }
                            else
                            {
                                type = "FOR <ID> FROM <EXP> TO <EXP> DO";
                            }
                            
                            sp = new StatementPart(type, FORStatementParts.FOR);
							haveText = true;
						}
						depth++;
					}
					else if (sp != null && Regex.IsMatch(mc[i].Value, @"^\s*ENDFOR\b", RegexOptions.IgnoreCase))
					{
						if (depth == 1)
						{
							item = new ListViewItem(sp.Text);
							item.Tag = sp;
							this._listView.Items.Add(item);

							item = new ListViewItem(STR_SMT);
							item.Enabled = false;
							item.Tag = null;
							this._listView.Items.Add(item);

							// The indent is everything before the first non-space character; when
							// Regex finds none, Substring throws and the empty catch keeps the old
							// value.
							Match m = Regex.Match(mc[i].Value, @"\S");
							try
							{
								_stKeyWordIndent = mc[i].Value.Substring(0, m.Index);
							}
							catch
							{
							}

							sp = new StatementPart("ENDFOR", FORStatementParts.ENDFOR);
							sp.Lines.Append(mc[i].Value);
							item = new ListViewItem(sp.Text);
							item.Tag = sp;
							item.Enabled = false;
							this._listView.Items.Add(item);						

							done = true;
							haveText = true;
						}
						depth--;
					}

					// Until the outer ENDFOR is reached, every line, body lines included, is added
					// to the FOR part's Lines. The body is therefore kept verbatim and written
					// back unchanged.
					if (!done)
					{
						if (mc[i].Value == string.Empty)
						{
							sp.Lines.Append("\n");
						}
						else
						{
							sp.Lines.Append(mc[i].Value);

							// The statement indent is taken from the first nonblank line after the
							// header, which is the first body line.
							if (! haveText)
							{
								if (! indentFound ) 
								{
									Match m = Regex.Match(mc[i].Value, @"\S");
									try
									{
										_stStatementIndent = mc[i].Value.Substring(0, m.Index);
									}
									catch
									{
									}

									indentFound = m.Success;
								}
							}
						}
					}
				}

				if (this._listView.Items.Count > 0)
				{
					this._listView.SelectedIndex = 0;
					// The first row is selected and activated so the STEP command appears at once
					// without a tap.
					ListView_ItemActivate(this, EventArgs.Empty);
				}				
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Init", ex);
			}
		}

        protected override void AddListViewItem(int posLeft, int posRight, object statementPart, ref string text)
		{
		}

		private bool CheckIfSTEPExists()
		{
			bool ret = false;

			try
			{
				ListViewItem item = this._listView.Items[_listView.SelectedIndex];
				StatementPart sp = (StatementPart) item.Tag;
                // " STEP " needs spaces on both sides, so with "FOR i FROM 1 TO 9 STEP 2 DO" it
                // finds STEP, while an identifier such as "STEPS" does not match. Only the header
                // line is searched, as Init does, so a STEP in the body does not count.
                ret = sp.Lines.ToString().Split('\n')[0].ToUpper().IndexOf(" STEP ") > 0;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CheckIfSTEPExists", ex);
			}

			return ret;
		}

		private void AddSTEP_CmdBarItemPressed(object sender, EventArgs e)
		{
			try
			{
				ListViewItem item = this._listView.SelectedItem;
                item.Text = "FOR <ID> FROM <EXP> TO <EXP> STEP <EXP> DO";
				StatementPart sp = (StatementPart) item.Tag;

                // The text is inserted just before the first DO keyword (a whole word, so not an
                // identifier such as "done"), so "FOR i FROM 1 TO 9 DO" becomes
                // "FOR i FROM 1 TO 9 STEP <EXP> DO".
                int index = Regex.Match(sp.Lines.ToString(), @"\sDO\b", RegexOptions.IgnoreCase).Index;
                sp.Lines.Insert(index, " STEP <EXP>");

				ListView_ItemActivate(this._listView, null);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "AddSTEP_CmdBarItemPressed", ex);
			}
		}

		private void RemoveSTEP_CmdBarItemPressed(object sender, EventArgs e)
		{
			try
			{
				ListViewItem item = this._listView.SelectedItem;
				item.Text = "FOR <ID> FROM <EXP> TO <EXP> DO";
				StatementPart sp = (StatementPart) item.Tag;

				int index = sp.Lines.ToString().ToUpper().IndexOf(" STEP ");
				int index2 = Regex.Match(sp.Lines.ToString(), @"\sDO\b", RegexOptions.IgnoreCase).Index;

				// The text from " STEP" up to " DO" is removed only when DO follows STEP; for "…
				// TO 9 STEP 2 DO" this deletes " STEP 2".
				if (index2 > index)
				{
					sp.Lines.Remove(index, (index2-index));
					sp.Statement = FORStatementParts.FOR;

					ListView_ItemActivate(this._listView, null);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "RemoveSTEP_CmdBarItemPressed", ex);
			}
		}

		public enum FORStatementParts
		{
            /// <summary>
            /// The part, 'FOR', where ID = EXP FROM EXP TO EXP [ STEP EXP] DO in the
            /// Rapid statement FOR a := 1 FROM 0+z TO 56 DO STEP 76, DO NEXT;
            /// </summary>
			FOR,

            /// <summary>
            /// The part, 'FROM', where ID = EXP FROM EXP TO EXP [ STEP EXP] DO in the
            /// Rapid statement FOR a := 1 FROM 0+z TO 56 DO STEP 76, DO NEXT;
            /// </summary>
			FROM,

            /// <summary>
            /// The part, 'STEP', where ID = EXP FROM EXP TO EXP [ STEP EXP] DO in the
            /// Rapid statement FOR a := 1 FROM 0+z TO 56 DO STEP 76, DO NEXT;
            /// </summary>
			STEP,

            /// <summary>
            /// The part, 'DO', where ID = EXP FROM EXP TO EXP [ STEP EXP] DO in the
            /// Rapid statement FOR a := 1 FROM 0+z TO 56 DO STEP 76, DO NEXT;
            /// </summary>
			DO,

            /// <summary>
            /// The part, 'ENDFOR', in the Rapid statement FOR a := 1 FROM 0+z TO 56
            /// DO STEP 76, DO NEXT;
            /// </summary>
			ENDFOR,

            /// <summary>
            /// The part, 'EXP', where ID = EXP FROM EXP TO EXP [ STEP EXP] DO in the
            /// Rapid statement FOR a := 1 FROM 0+z TO 56 DO STEP 76, DO NEXT;
            /// </summary>
			EXP,

            /// <summary>
            /// The place holder, 'SMT', in the Rapid statement FOR a := 1 FROM 0+z
            /// TO 56 DO <SMT> STEP 76, DO NEXT;
            /// </summary>
			SMT
		}

    }
}
