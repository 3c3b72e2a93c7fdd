using System;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;

// The host program editor's part: open the change-instruction editor on the object at a row and
// column of JobsDemo.mod, then print the result, the module with the new text in place and the
// lines that the dialogs added to the module.
static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: JobsDemo ROW COLUMN [ARGUMENT_NUMBER]");
            return 2;
        }
        int row = int.Parse(args[0]), column = int.Parse(args[1]);
        int argNo = args.Length > 2 ? int.Parse(args[2]) : 0;

        string folder = AppDomain.CurrentDomain.BaseDirectory;
        VirtualController.Load(folder);
        ModuleInfo moduleInfo = ModuleInfo.CreateFromUrl(DclBase.ControllerUrl + "/RAPID/T_ROB1/JobsDemo");
        Module module = new Module(moduleInfo);
        ObjectInfo objectInfo = module.GetObject(new TextPos(moduleInfo, row, column, row, column), ObjectDestination.THIS_LEVEL);
        string selectedText = module.GetText(objectInfo.Position).TrimEnd('\n');

        Form host = new Form();
        host.Text = "JobsDemo";
        host.ClientSize = new System.Drawing.Size(640, 480);
        TpsCtrlChangeInstruction editor = new TpsCtrlChangeInstruction(objectInfo, moduleInfo, selectedText, argNo);
        editor.Closed += delegate
        {
            Console.WriteLine("DialogResult: " + editor.DialogResult);
            Console.WriteLine("InstructionText: " + editor.InstructionText);
            foreach (string declaration in editor.DeclarationTexts)
            {
                Console.WriteLine("Declaration: " + declaration);
            }
            if (editor.DialogResult == DialogResult.OK)
            {
                string[] rows = File.ReadAllLines(Path.Combine(folder, "JobsDemo.mod"));
                PrintModule(rows, objectInfo.Position, editor.InstructionText);
                // The lines the dialogs added (new data, new routines) to the module the controller stand-in holds.
                int next = 0;
                foreach (string line in VirtualController.GetModuleText("JobsDemo").TrimEnd('\n').Split('\n'))
                {
                    if (next < rows.Length && line == rows[next])
                    {
                        next++;
                    }
                    else
                    {
                        Console.WriteLine("Added: " + line);
                    }
                }
            }
            host.Close();
        };
        editor.ShowMe(host);
        Application.Run(host);
        return 0;
    }

    // Rows are 1-based, columns 1-based with an inclusive end column.
    static void PrintModule(string[] rows, TextPos pos, string text)
    {
        string before = rows[pos.StartRow - 1].Substring(0, pos.StartColumn - 1);
        string after = pos.EndColumn < rows[pos.EndRow - 1].Length ? rows[pos.EndRow - 1].Substring(pos.EndColumn) : string.Empty;
        for (int i = 0; i < pos.StartRow - 1; i++)
        {
            Console.WriteLine(rows[i]);
        }
        Console.WriteLine(before + text + after);
        for (int i = pos.EndRow; i < rows.Length; i++)
        {
            Console.WriteLine(rows[i]);
        }
    }
}
