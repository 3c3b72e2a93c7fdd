// Stand-in for the controller data layer: the settings of the stand-in controller (program
// folder, file-system folders, robot position) and program edits made by new dialogs.
using System;
using System.IO;
using DRAVEVIO.Robotics.Dcl.Model;

namespace DRAVEVIO.Robotics.Dcl
{
    public static class VirtualController
    {
        static string _home, _internal;

        /// <summary>The robot's current position, a robtarget literal.</summary>
        public static string CurrentRobTarget = "[[500,0,500],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]";

        /// <summary>The robot's current joint values, a jointtarget literal.</summary>
        public static string CurrentJointTarget = "[[0,0,0,0,30,0],[9E9,9E9,9E9,9E9,9E9,9E9]]";

        /// <summary>False makes position reads fail as for an unreferenced mechanical unit.</summary>
        public static bool Calibrated = true;

        /// <summary>Loads the *.mod files of a folder as the modules of task T_ROB1 (replacing the program).</summary>
        public static void Load(string folder)
        {
            RapidProgram.Current = new RapidProgram(folder);
        }

        /// <summary>The program folder (DCL_PROGRAM_DIR unless Load named one).</summary>
        public static string ProgramDirectory
        {
            get { return RapidProgram.Current.Folder; }
        }

        /// <summary>The folder behind (HOME$); default: HOME under the program folder (or the temp folder).</summary>
        public static string HomeDirectory
        {
            get { return _home ?? Sub("HOME"); }
            set { _home = value; }
        }

        /// <summary>The folder behind (INTERNAL$); default: INTERNAL under the program folder (or the temp folder).</summary>
        public static string InternalDirectory
        {
            get { return _internal ?? Sub("INTERNAL"); }
            set { _internal = value; }
        }

        static string Sub(string name)
        {
            return Path.Combine(string.IsNullOrEmpty(ProgramDirectory) ? Path.Combine(Path.GetTempPath(), "dcl") : ProgramDirectory, name);
        }

        /// <summary>The module's current text (edits included; the files are not written).</summary>
        public static string GetModuleText(string module)
        {
            return Get(module).Text;
        }

        /// <summary>Inserts a data declaration after the module's last module-level declaration.</summary>
        public static void AddDataDeclaration(string module, string declaration)
        {
            RapidProgram.Current.AddDataDeclaration(Get(module), declaration);
        }

        /// <summary>Inserts a routine before ENDMODULE.</summary>
        public static void AddRoutine(string module, string routine)
        {
            RapidProgram.Current.AddRoutine(Get(module), routine);
        }

        static ModuleNode Get(string module)
        {
            ModuleNode m = RapidProgram.Current.Module(module);
            if (m == null)
            {
                throw new ArgumentException("No module " + module);
            }
            return m;
        }
    }
}
