/*
 * Builds a tab page containing a small-icon ListView with two 318-pixel columns, a dark-green
 * foreground and the font taken from TpsCtrlChangeInstruction.RapidFont. Callers reach the list
 * only through the read-only ListView property. Dispose releases the columns and the list view,
 * but not the font. Errors are reported through ExceptionHelp.GenerateException rather than
 * thrown.
 */
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Controls.Dialogs;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	internal class FuncBrowserTabPage : DRAVEVIO.Robotics.Tps.Windows.Forms.TabPage
	{
		/// <summary>
		/// Holds the font obtained from TpsCtrlChangeInstruction.RapidFont. Dispose does not
		/// release it.
		/// </summary>
		private System.Drawing.Font _font;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _col1;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _col2;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _listView;



		/// <summary>
		/// Constructor
		/// </summary>
		public FuncBrowserTabPage() : base()
		{
			// InitializeComponent catches its own exceptions too, so a failure part-way can leave
			// the page without the list view or its columns.
			try
			{
				//
				// Required for Windows.Forms Class Composition Designer support
				//
				InitializeComponent();
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "FuncBrowserTabPage", e);
			}
		}
		/// <summary>
		/// Access the ListView of this FuncBrowserTabPage.
		/// </summary>
		public DRAVEVIO.Robotics.Tps.Windows.Forms.ListView ListView
		{
			// Returns null after Dispose(true) has run, because the field is cleared there.
			get
			{
				return _listView;
			}
		}
		#region Dispose
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					// Each disposed member is set to null, so repeated Dispose calls skip it
					// instead of disposing it twice.
					if (_col1 != null)
					{
						_col1.Dispose();
						_col1 = null;
					}
					if (_col2 != null)
					{
						_col2.Dispose();
						_col2 = null;
					}
					if (_listView != null)
					{
						_listView.Dispose();
						_listView = null;
					}
				}
				base.Dispose(disposing ); 
			}
			catch (Exception e)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Dispose", e);
			}
		}
		#endregion
    	#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			try
			{
				this._listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
				this._font = TpsCtrlChangeInstruction.RapidFont;
				this._col1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
				this._col1.Width = 318;
				this._col2 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
				this._col2.Width = 318;

				this._listView.Font = _font;

				this._listView.View = System.Windows.Forms.View.SmallIcon;
				this._listView.ShowSelection = true;
				this._listView.ShowNumberOfItems = true;
				this._listView.SelectionEnabledOverScrollbuttons = true;
				this._listView.ForeColor = System.Drawing.Color.DarkGreen;
				this._listView.Columns.Add(_col1);
				this._listView.Columns.Add(_col2);
				this.Controls.Add(this._listView);
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "InitializeComponent", e);
			}
		}
		#endregion
	}
}
