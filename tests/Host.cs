using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    /// <summary>Test helper: does the host program editor's part and finds open dialogs.</summary>
    internal static class Host
    {
        static Host()
        {
            // Each run starts from empty pendant settings (stored filters, last assignment type).
            string settings = Path.Combine(Path.GetTempPath(), "tps-settings-" + System.Guid.NewGuid().ToString("N"));
            System.Environment.SetEnvironmentVariable("TPS_SETTINGS_DIR", settings);
        }

        /// <summary>The library's string table.</summary>
        public static readonly System.Resources.ResourceManager Strings = new System.Resources.ResourceManager("DRAVEVIO.Robotics.Tps.Controls.Strings", typeof(TpsCtrlChangeInstruction).Assembly);

        public static Form NewForm()
        {
            Form form = new Form();
            form.ClientSize = new System.Drawing.Size(640, 480);
            form.Show();
            return form;
        }

        /// <summary>Loads the modules of tests/data/NAME (or the sample module for "demo").</summary>
        public static ModuleInfo Load(string folder, string module)
        {
            VirtualController.Load(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data", folder));
            return ModuleInfo.CreateFromUrl(DclBase.ControllerUrl + "/RAPID/T_ROB1/" + module);
        }

        /// <summary>Writes and loads tests/data/FOLDER/Many.mod: VAR num n1..n501, then PROC main with the statements from row 504.</summary>
        public static ModuleInfo LoadMany(string folder, params string[] statements)
        {
            string path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data", folder);
            Directory.CreateDirectory(path);
            File.WriteAllLines(Path.Combine(path, "Many.mod"), new[] { "MODULE Many" }
                .Concat(Enumerable.Range(1, 501).Select(i => "  VAR num n" + i + " := " + i + ";"))
                .Concat(new[] { "  PROC main()" }).Concat(statements.Select(s => "    " + s)).Concat(new[] { "  ENDPROC", "ENDMODULE" }));
            return Load(folder, "Many");
        }

        /// <summary>Opens the change-instruction editor on the object at row/column, as the host does.</summary>
        public static TpsCtrlChangeInstruction Open(Form host, ModuleInfo moduleInfo, int row, int column, int argNo)
        {
            Module module = new Module(moduleInfo);
            ObjectInfo objectInfo = module.GetObject(new TextPos(moduleInfo, row, column, row, column), ObjectDestination.THIS_LEVEL);
            string text = module.GetText(objectInfo.Position).TrimEnd('\n');
            TpsCtrlChangeInstruction editor = new TpsCtrlChangeInstruction(objectInfo, moduleInfo, text, argNo);
            editor.ShowMe(host);
            return editor;
        }

        /// <summary>The front-most visible dialog of type T below root, or null.</summary>
        public static T Find<T>(Control root) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                T inner = Find<T>(child);
                if (inner != null)
                {
                    return inner;
                }
                if (child is T && child.Visible)
                {
                    return (T)child;
                }
            }
            return null;
        }

        /// <summary>The texts of a list's rows.</summary>
        public static string[] Rows(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        /// <summary>Activates (taps) the row with this text.</summary>
        public static void Pick(ListView list, string text)
        {
            list.ActivateItem(System.Array.IndexOf(Rows(list), text));
        }

        /// <summary>Answers the newest open message box and returns its text.</summary>
        public static string Answer(DialogResult result)
        {
            MessageBoxForm box = GTPUMessageBox.OpenBoxes.Last();
            string message = box.Message;
            box.Press(result);
            return message;
        }

        public static void Click(GTPUMasterDialog dialog, int menuIndex)
        {
            dialog.Menu.MenuItems[menuIndex].PerformClick();
        }
    }
}
