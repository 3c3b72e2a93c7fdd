using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Filter pad shown over the lower part of a dialog (shell).
	/// </summary>
	public class TpsCtrlFilterPanel : Panel
	{
		public event EventHandler FilterButtonClick;

		public string FilterString { get; set; } = string.Empty;

		public bool EnableViewTab { get; set; }

		public ScopeFilter ActiveScopeFilter { get; set; }

		public string CreateRegExp()
		{
			return string.Empty;
		}
	}
}
