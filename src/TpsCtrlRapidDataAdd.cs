using System;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// "New data declaration" dialog (shell).
	/// </summary>
	public class TpsCtrlRapidDataAdd : GTPUMasterDialog
	{
		public RapidDataInfo RapidDataInfo { get; private set; }

		public void Init(string dataType, string url, string dataTypeUrl)
		{
		}

		public void Init(string dataType, string url, string dataTypeUrl, TextPos declarations)
		{
		}
	}
}
