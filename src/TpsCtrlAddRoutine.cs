/*
 * Lets the user add an empty routine to a module. The constructors, Init and ActiveRapidScope all
 * go through SetModule, which stores the target module URL and shows its name in the dialog
 * header. On OK, ActionItem_Click checks the typed name with the shared name check of
 * TpsCtrlRapidDataAdd and builds a routine skeleton from the chosen type. It then hands the
 * skeleton to VirtualController.AddRoutine and passes the click to the base handler. A module has
 * to be set before OK, since the name check and the add both read _moduleUrl.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// New routine dialog: the user names a procedure, a num function or a trap; OK adds the empty
    /// routine to the module.
    /// </summary>
    public class TpsCtrlAddRoutine : GTPUMasterDialog_Input1
    {
        private TpsResourceManager _tpsRM;
        private System.Windows.Forms.TextBox _txtName;
        /// <summary>Routine type: 0 procedure, 1 function (num), 2 trap.</summary>
        protected ComboBox _cbRoutineType;

        /// <summary>
        /// URL of the target module, written only by SetModule. The name check reads it, and
        /// AddRoutine gets its last segment as the module name.
        /// </summary>
        private string _moduleUrl;

        public TpsCtrlAddRoutine()
        {
            try
            {
                _tpsRM = new TpsResourceManager();
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlAddRoutine", ex);
            }
        }

        /// <summary>The routine goes into the first module of the task.</summary>
        public TpsCtrlAddRoutine(Rapid dclRapid, TaskInfo task) : this()
        {
            try
            {
                SearchPropertiesLimited sp;
                SearchPropertiesLimited.ResetSearchProperties(out sp);
                sp.Types = SymbolType.Module;
                sp.Method = SymbolSearchMethod.NonRecursive;
                // A non-recursive search for modules under the task URL, with an empty name
                // pattern. When it finds no module, SetModule is not called and _moduleUrl stays
                // null.
                RobSymbolDynamic[] modules = dclRapid.SearchSymbolsAndGetProperties(sp, string.Empty, string.Empty, task.Url);
                if (modules.Length > 0)
                    SetModule(modules[0].Url);
            }
            catch (GeneralException gex)
            {
                // Data-layer errors go back to the caller through ReThrowException; any other
                // exception goes to GenerateException.
                ExceptionHelp.ReThrowException(this, "TpsCtrlAddRoutine", gex);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlAddRoutine", ex);
            }
        }

        public void Init(Module module)
        {
            try
            {
                SetModule(module.Info.Url);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init", ex);
            }
        }

        /// <summary>Sets the module the routine is added to; the task and the third argument (the
        /// enclosing routine) are not needed for a module-level routine.</summary>
        public void ActiveRapidScope(DRAVEVIO.Robotics.Dcl.Rapid.Task task, ModuleInfo module, object routine)
        {
            try
            {
                SetModule(module.Url);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ActiveRapidScope", ex);
            }
        }

        private void SetModule(string moduleUrl)
        {
            _moduleUrl = moduleUrl;
            this.LabelItem.Text = TpsCtrlRapidDataAdd.ModuleName(moduleUrl);
        }

        private void InitializeComponent()
        {
            this.Text = _tpsRM.GetString("VIEWRTN_TXT_CAPTION");
            this.Icon = _tpsRM.GetImage("tpu-rapidEditor16.png");
            this.LabelItemType.Text = _tpsRM.GetString("VIEWRTN_TXT_MODULE");
            this.LabelAction.Text = _tpsRM.GetString("VIEWRTN_TXT_ACTION");
            this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
            this.ActionItemEnabled = true;
            this.CancelItemEnabled = true;
            this.ActionItem.Text = _tpsRM.GetString("COMMON_TXT_OK");
            this.CancelItem.Text = _tpsRM.GetString("COMMON_TXT_CANCEL");

            _txtName = new System.Windows.Forms.TextBox();
            _txtName.Name = "AddRoutineName";
            TpsCtrlRapidDataAdd.AddRow(MainPanel, 0, _tpsRM.GetString("VIEWRDA_TXT_NAME"), _txtName);
            _cbRoutineType = TpsCtrlRapidDataAdd.NewComboBox(new string[] { "PROC", "FUNC", "TRAP" });
            _cbRoutineType.Name = "AddRoutineType";
            TpsCtrlRapidDataAdd.AddRow(MainPanel, 1, _tpsRM.GetString("VIEWRTN_TXT_TYPE"), _cbRoutineType);
        }

        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            try
            {
                string name = _txtName.Text.Trim();
                // CheckNewName has already reported a refused name in a message box (empty,
                // reserved, not an identifier, or already visible from the module). Returning here
                // keeps the dialog open with the user's input.
                if (!TpsCtrlRapidDataAdd.CheckNewName(this, name, _moduleUrl))
                    return;
                string text;
                // Index 1 gives FUNC and index 2 gives TRAP; index 0, or -1 when nothing is
                // selected, falls through to PROC. For name Foo and index 1 the text is "FUNC num
                // Foo()\n  RETURN <EXP>;\nENDFUNC": three lines joined by \n, with <EXP> or <SMT>
                // written into the body as literal text.
                switch (_cbRoutineType.SelectedIndex)
                {
                    case 1: text = "FUNC num " + name + "()\n  RETURN <EXP>;\nENDFUNC"; break;
                    case 2: text = "TRAP " + name + "\n  <SMT>\nENDTRAP"; break;
                    default: text = "PROC " + name + "()\n  <SMT>\nENDPROC"; break;
                }
                VirtualController.AddRoutine(TpsCtrlRapidDataAdd.ModuleName(_moduleUrl), text);
                // Reached only after AddRoutine returns, so an exception from the add goes to the
                // catch and the base handler is skipped.
                base.ActionItem_Click(sender, e);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
        }
    }
}
