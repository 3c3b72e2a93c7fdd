// Stand-in for the controller data layer: the symbol server of the RAPID domain (searches over
// the program model's system and program symbols).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Dcl.Model;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public class Rapid : IDisposable
    {
        static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ALIAS", "AND", "BACKWARD", "CASE", "CONNECT", "CONST", "DEFAULT", "DIV", "DO", "ELSE", "ELSEIF",
            "ENDFOR", "ENDFUNC", "ENDIF", "ENDMODULE", "ENDPROC", "ENDRECORD", "ENDTEST", "ENDTRAP", "ENDWHILE",
            "ERROR", "EXIT", "FALSE", "FOR", "FROM", "FUNC", "GOTO", "IF", "INOUT", "LOCAL", "MOD", "MODULE",
            "NOSTEPIN", "NOT", "NOVIEW", "OR", "PERS", "PROC", "RAISE", "READONLY", "RECORD", "RETRY", "RETURN",
            "STEP", "SYSMODULE", "TEST", "THEN", "TO", "TRAP", "TRUE", "TRYNEXT", "UNDO", "VAR", "VIEWONLY",
            "WHILE", "WITH", "XOR"
        };

        public static bool IsReservedWord(string word)
        {
            return Reserved.Contains(word ?? "");
        }

        /// <summary>A letter, then letters, digits or '_', at most 32 characters.</summary>
        public static ValidIdentifierResult IsValidIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return ValidIdentifierResult.Empty;
            }
            if (name.Length > 32)
            {
                return ValidIdentifierResult.TooLong;
            }
            if (!char.IsLetter(name[0]) || name[0] > 'z')
            {
                return ValidIdentifierResult.InvalidFirstCharacter;
            }
            return name.All(c => c < 128 && (char.IsLetterOrDigit(c) || c == '_')) ? ValidIdentifierResult.OK : ValidIdentifierResult.InvalidCharacter;
        }

        public SymbolData GetSymbolProperties(string symbolUrl)
        {
            Node n = Ctl.Resolve(symbolUrl);
            if (n == null)
            {
                throw Ctl.Error("No symbol " + symbolUrl);
            }
            return Ctl.Data(n);
        }

        /// <summary>
        /// The symbols matching the search, closest first. scopeUrl: "RAPID" (system), a task, its
        /// "#SYS", a module or a routine URL, with or without controller prefix. With Line set the
        /// symbols are those visible from that position of the module. PatternMatching gives the
        /// program's global symbols, ListAll the module's symbols and those visible in it,
        /// SYM_LOCAL_ONLY the program's symbols visible at the position. ClosestUsed/ClosestUnused
        /// with a name give the one declaration closest (used) there; with a pattern, all matches.
        /// </summary>
        internal static List<Node> Find(SearchPropertiesLimited p, string dataTypeUrl, string namePattern, string scopeUrl)
        {
            RapidProgram prog = Ctl.P;
            string[] parts = Ctl.Parts(scopeUrl);
            ModuleNode m = Ctl.ModuleOf(scopeUrl);
            Node routine = m != null && parts.Length > 3 ? m.Routines.FirstOrDefault(r => Ctl.Eq(r.Name, parts[3])) : null;
            int row = (int)p.Line, col = (int)p.Column;
            if (routine != null && row == 0)
            {
                row = routine.Span.EndRow;
            }
            if (m != null && m.IsSystem)
            {
                m = null;
            }
            IEnumerable<Node> c;
            if (p.Method == SymbolSearchMethod.Installed || parts.Length == 1 && p.Method == SymbolSearchMethod.NonRecursive)
            {
                c = prog.Sys.Root.Kids.Where(k => k.IsSymbol);
            }
            else if (p.Method == SymbolSearchMethod.NonRecursive)
            {
                c = parts.Length == 2 ? prog.Modules.Select(x => x.Root).Concat(prog.Modules.SelectMany(x => x.Root.Kids.Where(k => k.IsSymbol && !k.Local)))
                    : routine != null ? routine.Descendants().Where(k => k.IsSymbol && k.Routine == routine)
                    : m != null ? m.Root.Kids.Where(k => k.IsSymbol) : prog.Sys.Root.Kids.Where(k => k.IsSymbol);
            }
            else if (p.Method == SymbolSearchMethod.ListAll && row == 0)
            {
                c = prog.Symbols.Where(k => k.Module == m || prog.Visible(k, m, 0, 0));
            }
            else
            {
                c = prog.Search(m, row, col, null);
                if (p.Method == SymbolSearchMethod.SYM_LOCAL_ONLY)
                {
                    c = c.Where(k => !k.Module.IsSystem);
                }
            }
            string type = string.IsNullOrEmpty(dataTypeUrl) || dataTypeUrl.Contains("ANYTYPE#") ? null : Ctl.Parts(dataTypeUrl).LastOrDefault();
            Regex re = null;
            bool exact = false;
            if (!string.IsNullOrEmpty(namePattern) && p.Method != SymbolSearchMethod.STARTS_WITH)
            {
                exact = IsValidIdentifier(namePattern) == ValidIdentifierResult.OK;
                re = exact ? null : new Regex(namePattern, RegexOptions.IgnoreCase);
            }
            var res = c.Where(n =>
            {
                bool local = n.Local || n.Scope != null;
                bool writable = (p.Types & SymbolType.VariableType) != 0 && (n.Storage == "VAR" || n.Kind == NodeKind.Param);
                if ((Ctl.Kind(n) & p.Types) == 0 && !writable || n.Kind == NodeKind.ForVar && !p.LoopVariable
                    || n.Module.IsSystem && !p.Builtin && !p.Installed
                    || local && !p.LocalVisibility || !local && !p.GlobalVisibility
                    || (n.Storage == "CONST" || n.Kind == NodeKind.ForVar) && !p.ReadOnly || (n.Storage == "VAR" || n.Storage == "PERS" || n.Kind == NodeKind.Param) && !p.ReadWrite
                    || p.OnlyUsed && !Used(n))
                {
                    return false;
                }
                if (p.Method == SymbolSearchMethod.PatternMatching && (local || n.Module.IsSystem))
                {
                    return false;
                }
                if (type != null)
                {
                    string t = Ctl.TypeOf(n);
                    if (!Ctl.Eq(t, type) && !(p.AliasEqualToBase && t != "" && Ctl.Eq(prog.BaseType(t, n.Module), prog.BaseType(type, m))))
                    {
                        return false;
                    }
                }
                if (p.Method == SymbolSearchMethod.STARTS_WITH)
                {
                    return string.IsNullOrEmpty(namePattern) || n.Name.StartsWith(namePattern, StringComparison.OrdinalIgnoreCase);
                }
                return exact ? Ctl.Eq(n.Name, namePattern) : re == null || re.IsMatch(n.Name);
            }).OrderBy(n => n.Module.IsSystem ? 4 : n.Kind == NodeKind.ForVar ? 0 : n.Scope != null ? 1 : n.Module == m ? 2 : 3).ToList();
            if (exact && p.Method == SymbolSearchMethod.ClosestUsed)
            {
                res = res.Where(Used).Take(1).ToList();
            }
            else if (exact && p.Method == SymbolSearchMethod.ClosestUnused)
            {
                res = res.Take(1).ToList();
            }
            return res;
        }

        /// <summary>Whether a symbol's name is used in some module's statements.</summary>
        static bool Used(Node s)
        {
            return Ctl.P.Modules.Any(m => m.Root.Descendants().Any(d => d.Kind == NodeKind.Call && Ctl.Eq(d.Name, s.Name)
                || d.Kind == NodeKind.Expr && d.Parent.Kind != NodeKind.Expr && d.Parent.Kind != NodeKind.Data && d.Toks.Any(t => t.Kind == TokKind.Id && Ctl.Eq(t.Text, s.Name))));
        }

        public RobSymbolDynamic[] SearchSymbolsAndGetProperties(SearchPropertiesLimited props, string dataTypeUrl, string namePattern, string scopeUrl)
        {
            return Find(props, dataTypeUrl, namePattern, scopeUrl).Select(Ctl.Hit).ToArray();
        }

        /// <summary>As SearchSymbolsAndGetProperties; the procedure-call wizard asks here for PROCs with Types = Proc.</summary>
        public SymbolInfo[] SearchSymbols(SearchPropertiesLimited props, string dataTypeUrl, string namePattern, string scopeUrl)
        {
            if ((props.Types & SymbolType.Proc) != 0)
            {
                props.Types = props.Types & ~SymbolType.Proc | SymbolType.PROCEDURE;
            }
            return Find(props, dataTypeUrl, namePattern, scopeUrl).Select(Ctl.Hit).ToArray();
        }

        /// <summary>The declaration of the symbol named name closest to pos.</summary>
        public SymbolInfo[] SearchSymbols(SymbolSearchMethod method, SymbolSearchOutput output, TextPos pos, string scopeUrl, string dataTypeUrl, string name, SymbolType types, bool flag)
        {
            SearchPropertiesLimited p;
            SearchPropertiesLimited.ResetSearchProperties(out p);
            p.Method = method;
            p.Types = types;
            p.Line = (uint)Math.Max(pos.StartRow, 0);
            p.Column = (uint)Math.Max(pos.StartColumn, 0);
            return Find(p, dataTypeUrl, name, scopeUrl).Select(Ctl.Hit).ToArray();
        }

        public int SearchSymbolsNOfItems(SearchPropertiesLimited props, string dataTypeUrl, string scopeUrl, string namePattern)
        {
            return Find(props, dataTypeUrl, namePattern, scopeUrl).Count;
        }

        public int SearchSymbolsNOfItems(SearchPropertiesLimited props, string dataTypeUrl, string scopeUrl)
        {
            return Find(props, dataTypeUrl, "", scopeUrl).Count;
        }

        public void Dispose()
        {
        }
    }
}
