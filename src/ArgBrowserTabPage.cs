/*
 * Wraps a TpsCtrlArgumentBrowser in a tab page. InitializeComponent creates the browser and adds
 * it to the page's Controls. The ArgumentBrowser property exposes it, and Dispose releases it.
 * Exceptions from construction and disposal go to ExceptionHelp.GenerateException instead of
 * propagating.
 */
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Controls.Dialogs;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	internal class ArgBrowserTabPage : DRAVEVIO.Robotics.Tps.Windows.Forms.TabPage
	{
		private TpsCtrlArgumentBrowser _argumentBrowser;


		public ArgBrowserTabPage() : base()
		{
			try
			{
				InitializeComponent();
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ArgBrowserTabPage", ex);
			}
		}
		/// <summary>
		/// Accesses the ArgumentBrowser of this TabPage.
		/// </summary>
		public TpsCtrlArgumentBrowser ArgumentBrowser
		{
			get
			{
				return _argumentBrowser;
			}

			// Assigning only replaces the field. The browser created in InitializeComponent stays
			// in Controls, and only the currently held browser is disposed later.
			set
			{
				_argumentBrowser = value;
			}
		}
		#region IDispose
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// The field is nulled after disposal, so a second Dispose(true) skips the
					// browser and goes straight to the base call.
					if (_argumentBrowser != null)
					{
						_argumentBrowser.Dispose();
						_argumentBrowser = null;
					}
				}

				base.Dispose(disposing);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "Dispose", e);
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
				this._argumentBrowser = new DRAVEVIO.Robotics.Tps.Controls.TpsCtrlArgumentBrowser();
				this.Controls.Add(this._argumentBrowser);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
			}
 
		}
		#endregion
	}
}
