/*
 * Abstract base for dialogs that edit one RAPID statement as a list of parts, where each list row
 * carries a StatementPart in its Tag. Subclasses parse statement text into rows with Init, react
 * to row activation, and may override how the final text is built. The constructor builds the
 * label, list view and menu, then calls the abstract InitMasterDlg. Because of that order, a
 * subclass override runs before the subclass's own constructor body. StatementText rebuilds the
 * text through CreateStatementText each time it is read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using Forms = System.Windows.Forms;
using System.Text;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using Label = System.Windows.Forms.Label;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public abstract class TpsCtrlChangeStatementBase : GTPUMasterDialog
	{
		/// <summary>
		/// Placeholder text for the row that stands for a statement body.
		/// </summary>
		protected const string STR_SMT = "<SMT>";

        #region memberVariables
		protected ListView _listView;
		private ColumnHeader _col1;
		protected TpsResourceManager _tpsRM;
        private Label _lblAction;
        protected string _statementText = string.Empty;

        private string _whiteSpaces = string.Empty;

		private Forms.ImageList _imageList;

        private Font _font;

        /// <summary>
        /// Subclasses fill these while parsing in Init: the indent of the closing keyword line and
        /// the indent of the first body line.
        /// </summary>
        protected string _stKeyWordIndent = string.Empty;
        protected string _stStatementIndent = string.Empty;
        #endregion

        #region constructorMethod
        public TpsCtrlChangeStatementBase()
        {
            try
            {
                _tpsRM = new TpsResourceManager();
				_font = TpsCtrlChangeInstruction.RapidFont;

				InitializeComponent();
				ABBinit();
                // This virtual call runs before any subclass constructor body, so overrides can
                // rely only on fields set above, such as _tpsRM and the label behind Action.
                InitMasterDlg();

				this.Name = "ChgInstChgStaBase";
            }
            catch (Exception ex)
            {
				// A failed construction disposes the partly built dialog before the error is
				// reported.
				this.Dispose();
                ExceptionHelp.GenerateException(this, "TpsCtrlChangeStatementBase", ex);   
            }
        }
        #endregion constructorMethod

		protected override void Dispose(bool disposing)
		{
			try
			{
				// The IsDisposed guard makes a second Dispose call do nothing.
				if (!this.IsDisposed)
				{
					if (disposing)
					{
						if (_listView != null)
						{
							_listView.Dispose();
						}
						_listView = null;

						if (_lblAction != null)
						{
							_lblAction.Dispose();
						}
						_lblAction = null;
					}
						
					base.Dispose(disposing);						
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);
			}
		}

        #region properties
        public string StatementText
		{
			get
			{
				try
				{
                _statementText = this.CreateStatementText();	
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "get_StatementText", ex);
				}
                
				return _statementText;
			}
		}

        public string Action
        {
            get
            {
                return _lblAction.Text;
            }
            set
            {
                _lblAction.Text = value;
            }
        }

        public string WhiteSpaces
        {
            get
            {
                return _whiteSpaces;
            }
            set
            {
                _whiteSpaces = value;
            }
        }
        #endregion properties

		private void InitializeComponent()
		{
            //  _col1
            _col1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            _col1.Width = 636;
            
            //_lblAction
            _lblAction = new Label();
            _lblAction.Location = new Point(8,5);
            _lblAction.Size = new Size(300,20);
            _lblAction.Font = TpsFont.Font10b;
            _lblAction.Text = "";

			// _listView
			this._listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
			_listView.Location = new Point(2,30);
			this._listView.Size = new System.Drawing.Size(636, 293);
			this._listView.View = Forms.View.Details;
			this._listView.HeaderStyle = Forms.ColumnHeaderStyle.None;
			this._listView.Columns.Add(_col1);
            this._listView.ShowNumberOfItems = true;
            this._listView.ShowSelection = true;
			this._listView.ItemActivate += new System.EventHandler(this.ListView_ItemActivate);
			this._listView.Font = _font;
			this._listView.ForeColor = Color.DarkGreen;

			//MenuBar		
			this.ActionItemEnabled = true;
			this.CancelItemEnabled = true;
            this.Menu = new MainMenu();	

			this.MainPanel.Controls.Add(_lblAction);
			this.MainPanel.Controls.Add(_listView);
		}

		private void ABBinit()
		{
			this._listView.Name = "ChgInsChgStaBaseLV";
		}

		abstract protected void InitMasterDlg();
        abstract protected void ListView_ItemActivate(object sender, EventArgs e);

        /// <summary>
        /// Removes entries from index 0 until at most two remain, so only the last two survive. For
        /// example, with four entries the first two are removed; with two or fewer, nothing
        /// changes.
        /// </summary>
        protected void ResetCmdBar()
        {
            try
            {
                while ( this.Menu.MenuItems.Count > 2)
				{
					this.Menu.MenuItems.RemoveAt(0);
				}
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ResetCmdBar", ex);
            }
        }

		abstract public void Init(string text);
		
		abstract protected void AddListViewItem(int posLeft, int posRight, object statementPart, ref string text);
		
		/// <summary>
		/// The default joins every row's StatementPart Text in list order and caches the result in
		/// _statementText. Every row must therefore carry a StatementPart in its Tag.
		/// </summary>
		protected virtual string CreateStatementText()
		{
			string ret = string.Empty;

			try
			{
				foreach (ListViewItem item in this._listView.Items)
				{
					ret += ((StatementPart) item.Tag).Text;
				}	
				
				this._statementText = ret;
            }
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CreateStatementText", ex);
			}

			return ret;
		}

		public string CreateWhiteSpaceString(int length)
		{
			string ret = string.Empty;

			try
			{
				// A length of 0 yields an empty string. A negative length makes the string
				// constructor throw, and that exception goes to GenerateException.
				ret = new string(' ', length);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CreateWhiteSpaceString", ex);
			}

			return ret;
		}


        /// <summary>
        /// Text is the label shown in the list, and Statement holds the subclass's part value boxed
        /// as object. Lines holds the part's source text.
        /// </summary>
        public class StatementPart
        {
            /// <summary>
            /// Contains a type referring to the Enum FORStatementParts, representing
            /// the different 'keyword-parts' of the statement.
            /// </summary>
            private object _smtPart;
            private string _text;
            
            private StringBuilder _lines = null;

            public object Statement
            {
                set { _smtPart = value; }
                get { return _smtPart; }
            }

            public string Text
            {
                set { _text = value; }
                get { return _text; }
            }
            
            public StringBuilder Lines
            {
                get
                {
                    // Created on first read, so the getter never returns null and callers can
                    // append to it directly.
                    if (_lines == null)
                    {
                        _lines = new StringBuilder();
                    }
                    return _lines;
                }
            }

            public StatementPart()
            {
            }

            public StatementPart(string text, object statement)
            {
                _text = text;
                _smtPart = statement;
            }
        }
    }
}
