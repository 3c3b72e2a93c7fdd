/*
 * Routine-declaration control preset to the trap routine type, with the type selector locked.
 */
using tpswf = DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	internal class TpsCtrlAddTrap : TpsCtrlAddRoutine
	{
		public TpsCtrlAddTrap()
		{
			_cbRoutineType.SelectedIndex	= 2;	// Set as Trap

			_cbRoutineType.Enabled			= false;
		}
	} // TpsCtrlAddTrap
}
