using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Numeric keypad embedded in a dialog (shell).
	/// </summary>
	public class TpsCtrlNumPadWrapper : Panel
	{
		public event EventHandler Closed;

		public DialogResult DialogResult { get; set; }

		public bool DisplayLimits { get; set; }

		public double Max { get; set; }

		public double Min { get; set; }

		public TextBox Target { get; set; }
	}
}
