/*
 * Extends the insert-call wizard with a New... menu item that opens a trap-routine declaration
 * control for the same module. When that control closes, the symbol list is reloaded so a newly
 * declared trap appears, and the closed control is disposed.
 */
using System;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

using tpswf = DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls {

	internal class TpsCtrlTrapCallWizard :  TpsCtrlProcCallWizard {

		/// <summary>
		/// Built from the module's task info on first use, reused by later New... clicks, and
		/// disposed with the wizard.
		/// </summary>
		private Task			_task;

		private	tpswf.MenuItem	_miNewTrap;

		#region Constructor and IDisposable

		public TpsCtrlTrapCallWizard(Module module, Rapid dclRapid, SymbolType filter) :
				base( module, dclRapid, filter){
			try{
				// Runs after the base constructor has built the menu and loaded the symbols, so
				// the new item is appended to the existing menu.
				InitializeComponent();
			} catch( Exception exc ) {
				ExceptionHelp.GenerateException(this, "TpsCtrlTrapCallWizard", 
					exc);
			}
		}

		protected override void Dispose(bool disposing) {
			try {
				if (!IsDisposed) {
					if (disposing) {
						if( _task != null ) {
							_task.Dispose();
							_task = null;
						}
					}
					base.Dispose(disposing);
				}
			} catch (Exception e) {
				ExceptionHelp.GenerateException(this, "Dispose", e);
			}
		}

		#endregion Constructor and IDisposable

		#region UI Event handlers

		void InitializeComponent() {
			try{
				// _miNewTrap
				_miNewTrap						= new tpswf.MenuItem("New...");
				_miNewTrap.Click				+= new EventHandler( OnNewTrap_Click );

				Menu.MenuItems.Add(_miNewTrap);
			} catch( GeneralException eDcle ) {
				ExceptionHelp.ReThrowException( this, "InitializeComponent", eDcle);
			} catch( Exception exc ) {
				ExceptionHelp.GenerateException(this, "InitializeComponent", 
					exc);
			}
		}

		private void OnNewTrap_Click( object sender, EventArgs e ) {
			TpsCtrlAddTrap	addTrap = null;
			try{
				// Load the routine declaration control
				addTrap = new TpsCtrlAddTrap();
				addTrap.Init(_module);
				// Set the current routine context information in BaseRoutineDeclaration
				if( _task == null ) {
					_task = new Task( _module.Info.TaskInfo );
				}
				addTrap.Closed				+= new EventHandler( addRoutine_Closed );
				addTrap.ActiveRapidScope(_task, _module.Info, null);
				addTrap.ShowMe(this);
			} catch( Exception eEx ) {
				if( addTrap != null ) {
					addTrap.Dispose();
					addTrap = null;
				}
				ExceptionHelp.HandleException(this, "OnNewTrap_Click", eEx);
			}
		}

		private void addRoutine_Closed( object sender, EventArgs e ) {
			TpsCtrlAddTrap	addTrap = null;
			try {
				addTrap		= sender as TpsCtrlAddTrap;
				// The sender is disposed in finally even when reloading fails.
				loadSymbols();
			} catch( Exception eEx ) {
				ExceptionHelp.HandleException(this, "addRoutine_Closed", eEx);
			} finally {
				if( addTrap != null ) {
					addTrap.Dispose();
					addTrap = null;
				}
			}
		}

		#endregion UI Event handlers
	} // TpsCtrlTrapCallWizard
}
