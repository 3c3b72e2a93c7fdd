using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// "New routine" dialog (shell).
	/// </summary>
	public class TpsCtrlAddRoutine : GTPUMasterDialog
	{
		protected ComboBox _cbRoutineType = new ComboBox();

		public TpsCtrlAddRoutine()
		{
			_cbRoutineType.Items.AddRange(new object[] { "PROC", "FUNC", "TRAP" });
		}

		public TpsCtrlAddRoutine(Rapid dclRapid, TaskInfo task) : this()
		{
		}

		public void Init(Module module)
		{
		}

		public void ActiveRapidScope(Task task, ModuleInfo module, object third)
		{
		}
	}
}
