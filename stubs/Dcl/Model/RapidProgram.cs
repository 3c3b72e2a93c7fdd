// Stand-in for the controller data layer: the RAPID program held in memory (system definitions
// plus the modules of task T_ROB1), its symbols, their visibility and text edits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl.Model
{
    /// <summary>One module: its text lines and their parse (Root).</summary>
    public class ModuleNode
    {
        public string Name;
        public List<string> Lines = new List<string>();
        public Node Root;
        public string ParseError;
        public bool IsSystem;

        public ModuleNode(string name, string text, bool system = false)
        {
            Name = name;
            IsSystem = system;
            SetText(text);
        }

        public string Text
        {
            get { return string.Join("\n", Lines) + "\n"; }
        }

        /// <summary>Replaces the text and parses it again.</summary>
        public void SetText(string text)
        {
            Lines = text.Replace("\r\n", "\n").TrimEnd('\n').Split('\n').ToList();
            ParseError = null;
            try
            {
                Parser.Parse(this);
            }
            catch (RapidSyntaxException e)
            {
                ParseError = e.Message;
                Root = new Node { Kind = NodeKind.Module, Name = Name, Module = this, Span = new Span(1, 1, Lines.Count, 1) };
                Root.Head = Root.Span;
            }
        }

        /// <summary>The text of a span (columns 1-based, EndCol inclusive).</summary>
        public string GetText(Span s)
        {
            var parts = new List<string>();
            for (int r = Math.Max(s.Row, 1); r <= Math.Min(s.EndRow, Lines.Count); r++)
            {
                string l = Lines[r - 1];
                int from = r == s.Row ? Math.Min(Math.Max(s.Col - 1, 0), l.Length) : 0;
                int to = r == s.EndRow ? Math.Min(Math.Max(s.EndCol, from), l.Length) : l.Length;
                parts.Add(l.Substring(from, to - from));
            }
            return string.Join("\n", parts);
        }

        /// <summary>Whole rows, each ending with "\n".</summary>
        public string GetRows(int row, int endRow)
        {
            string s = "";
            for (int r = Math.Max(row, 1); r <= Math.Min(endRow, Lines.Count); r++)
            {
                s += Lines[r - 1] + "\n";
            }
            return s;
        }

        /// <summary>Inserts text lines before a 1-based row and parses again.</summary>
        public void InsertRows(int row, string text)
        {
            var l = new List<string>(Lines);
            l.InsertRange(Math.Min(Math.Max(row - 1, 0), l.Count), text.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'));
            SetText(string.Join("\n", l));
        }

        /// <summary>All symbols declared in the module (types, data, routines, parameters, labels, FOR variables).</summary>
        public IEnumerable<Node> Symbols
        {
            get { return Root.Descendants().Where(n => n.IsSymbol); }
        }

        public IEnumerable<Node> Routines
        {
            get { return Root.Kids.Where(n => n.IsRoutine); }
        }

        /// <summary>The innermost routine holding a row, or null.</summary>
        public Node RoutineAt(int row)
        {
            return Routines.FirstOrDefault(r => r.Span.Row <= row && row <= r.Span.EndRow);
        }

        /// <summary>The innermost statement holding (row, col); col 0 = the first statement of the row.</summary>
        public Node StatementAt(int row, int col)
        {
            if (col <= 0)
            {
                Node first = Root.Descendants().FirstOrDefault(n => n.IsStatement && n.Span.Row == row);
                col = first == null ? 1 : first.Span.Col;
            }
            return Root.PathTo(row, col).LastOrDefault(n => n.IsStatement);
        }
    }

    /// <summary>
    /// The program: system definitions (embedded resource "system.sys") and the modules of one task.
    /// </summary>
    public class RapidProgram
    {
        public const string TaskName = "T_ROB1";
        static RapidProgram _current;
        static ModuleNode _sys;
        public ModuleNode Sys;
        public List<ModuleNode> Modules = new List<ModuleNode>();
        public string Folder;

        /// <summary>The program in use; loaded on first use from DCL_PROGRAM_DIR (or empty).</summary>
        public static RapidProgram Current
        {
            get { return _current ?? (_current = new RapidProgram(Environment.GetEnvironmentVariable("DCL_PROGRAM_DIR"))); }
            set { _current = value; }
        }

        public RapidProgram(string folder)
        {
            if (_sys == null)
            {
                using (var s = typeof(RapidProgram).Assembly.GetManifestResourceStream("system.sys"))
                using (var r = new StreamReader(s))
                {
                    _sys = new ModuleNode("BASE", r.ReadToEnd(), true);
                }
                if (_sys.ParseError != null)
                {
                    throw new InvalidDataException(_sys.ParseError);
                }
            }
            Sys = _sys;
            Folder = folder;
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                foreach (string f in Directory.GetFiles(folder, "*.mod").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    Modules.Add(new ModuleNode(Path.GetFileNameWithoutExtension(f), File.ReadAllText(f)));
                }
            }
        }

        public ModuleNode Module(string name)
        {
            return Modules.FirstOrDefault(m => Eq(m.Name, name));
        }

        public static bool Eq(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Every symbol: system ones first, then those of each module.</summary>
        public IEnumerable<Node> Symbols
        {
            get { return Sys.Symbols.Concat(Modules.SelectMany(m => m.Symbols)); }
        }

        /// <summary>
        /// Whether a symbol is visible from (row, col) of module m (m null = from outside every
        /// module: only global and system symbols). Routine data, parameters and labels are visible
        /// only inside their routine, FOR variables only inside their loop, LOCAL symbols only in
        /// their module.
        /// </summary>
        public bool Visible(Node s, ModuleNode m, int row, int col)
        {
            Span scope = s.Scope;
            if (scope != null)
            {
                return s.Module == m && scope.Row <= row && row <= scope.EndRow && (s.Kind != NodeKind.ForVar || scope.Contains(row, Math.Max(col, 1)) || col <= 0);
            }
            return !s.Local || s.Module == m || s.Module.IsSystem;
        }

        /// <summary>Closeness of a visible symbol: 0 = FOR variable … 4 = system.</summary>
        static int Rank(Node s, ModuleNode m)
        {
            return s.Module.IsSystem ? 4 : s.Kind == NodeKind.ForVar ? 0 : s.Scope != null ? 1 : s.Module == m ? 2 : 3;
        }

        /// <summary>The symbol named name visible from (row, col) of m, the closest one; null if none.</summary>
        public Node Lookup(string name, ModuleNode m, int row, int col, Func<Node, bool> filter = null)
        {
            return Symbols.Where(s => Eq(s.Name, name) && (filter == null || filter(s)) && Visible(s, m, row, col))
                .OrderBy(s => Rank(s, m)).FirstOrDefault();
        }

        /// <summary>Visible symbols filtered by kind, type and a name regex (null = any).</summary>
        public IEnumerable<Node> Search(ModuleNode m, int row, int col, Func<Node, bool> filter, string nameRegex = null)
        {
            Regex re = string.IsNullOrEmpty(nameRegex) ? null : new Regex(nameRegex, RegexOptions.IgnoreCase);
            return Symbols.Where(s => (filter == null || filter(s)) && (re == null || re.IsMatch(s.Name)) && Visible(s, m, row, col));
        }

        /// <summary>A data type by name (system or a module's global/LOCAL record or alias).</summary>
        public Node FindType(string name, ModuleNode m = null)
        {
            return Symbols.Where(s => s.IsType && Eq(s.Name, name) && (!s.Local || s.Module == m)).OrderBy(s => Rank(s, m)).FirstOrDefault();
        }

        /// <summary>The type at the end of the alias chain ("" if unknown).</summary>
        public string BaseType(string type, ModuleNode m = null)
        {
            for (int i = 0; i < 20; i++)
            {
                Node t = FindType(type, m);
                if (t == null)
                {
                    return "";
                }
                if (t.Kind != NodeKind.Alias)
                {
                    return t.Name;
                }
                type = t.Type;
            }
            return "";
        }

        /// <summary>Record components (Component nodes) of a type after alias resolution; empty for atomic.</summary>
        public List<Node> Components(string type, ModuleNode m = null)
        {
            Node t = FindType(BaseType(type, m), m);
            return t != null && t.Kind == NodeKind.Record ? t.Kids.Where(k => k.Kind == NodeKind.Component).ToList() : new List<Node>();
        }

        public bool IsNumeric(string type)
        {
            string b = BaseType(type);
            return Eq(b, "num") || Eq(b, "dnum");
        }

        /// <summary>Adds a data declaration after the module's last module-level declaration.</summary>
        public void AddDataDeclaration(ModuleNode m, string declaration)
        {
            Node last = m.Root.Kids.LastOrDefault(k => k.Kind == NodeKind.Data || k.Kind == NodeKind.Record || k.Kind == NodeKind.Alias);
            int row = last != null ? last.Span.EndRow + 1 : (m.Root.Head.EndRow + 1);
            m.InsertRows(row, Indent(m, declaration));
        }

        /// <summary>Adds a routine before ENDMODULE.</summary>
        public void AddRoutine(ModuleNode m, string routine)
        {
            m.InsertRows(m.Root.Span.EndRow, "\n" + Indent(m, routine));
        }

        static string Indent(ModuleNode m, string text)
        {
            return string.Join("\n", text.Trim('\n', '\r').Replace("\r\n", "\n").Split('\n').Select(l => "  " + l.TrimEnd()));
        }
    }
}
