// Stand-in for the controller data layer: glue between the program model (Dcl/Model) and the
// data-layer types: URLs, positions, symbol kinds, argument matching and expected types.
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.Dcl.Model;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    internal static class Ctl
    {
        public static RapidProgram P
        {
            get { return RapidProgram.Current; }
        }

        public static bool Eq(string a, string b)
        {
            return RapidProgram.Eq(a, b);
        }

        /// <summary>"RAPID/…" without controller prefix or leading '/'.</summary>
        public static string Strip(string url)
        {
            url = url ?? "";
            if (url.StartsWith(DclBase.ControllerUrl + "/"))
            {
                url = url.Substring(DclBase.ControllerUrl.Length + 1);
            }
            return url.TrimStart('/');
        }

        public static string[] Parts(string url)
        {
            return Strip(url).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string Full(string symbolUrl)
        {
            return DclBase.ControllerUrl + "/" + symbolUrl;
        }

        public static GeneralException Error(string msg, int hresult = unchecked((int)0xC0048400))
        {
            return new GeneralException(msg, hresult);
        }

        /// <summary>The module a URL names ("#SYS" = the system definitions), or null.</summary>
        public static ModuleNode ModuleOf(string url)
        {
            string[] p = Parts(url);
            if (p.Length < 3 || !Eq(p[1], RapidProgram.TaskName))
            {
                return null;
            }
            return p[2] == "#SYS" ? P.Sys : P.Module(p[2]);
        }

        /// <summary>Symbol URL without controller prefix: RAPID/name (system), RAPID/T_ROB1/module[/routine]/name.</summary>
        public static string Url(Node n)
        {
            if (n.Kind == NodeKind.Module)
            {
                return n.Module.IsSystem ? "RAPID" : "RAPID/" + RapidProgram.TaskName + "/" + n.Module.Name;
            }
            Node owner = n.Routine;
            return Url(owner ?? n.Module.Root) + "/" + n.Name;
        }

        /// <summary>The symbol (or module/system root) a URL names, or null.</summary>
        public static Node Resolve(string url)
        {
            string[] p = Parts(url);
            if (p.Length == 0 || p[0] != "RAPID")
            {
                return null;
            }
            ModuleNode m = P.Sys;
            int i = 1;
            if (p.Length > 1 && Eq(p[1], RapidProgram.TaskName))
            {
                m = ModuleOf(url);
                i = 3;
                if (m == null)
                {
                    return null;
                }
            }
            Node n = m.Root;
            for (; i < p.Length && n != null; i++)
            {
                Node scope = n;
                n = scope.Kind == NodeKind.Module ? scope.Kids.FirstOrDefault(k => k.IsSymbol && Eq(k.Name, p[i]))
                    : scope.Descendants().FirstOrDefault(k => k.IsSymbol && k.Routine == scope && Eq(k.Name, p[i]));
            }
            return n;
        }

        public static Span ToSpan(TextPos t)
        {
            return new Span(t.StartRow, t.StartColumn, t.EndRow, t.EndColumn);
        }

        public static TextPos Pos(Span s, ModuleInfo mi)
        {
            return new TextPos(mi, s.Row, s.Col, s.EndRow, s.EndCol);
        }

        public static SymbolType Kind(Node n)
        {
            switch (n.Kind)
            {
                case NodeKind.Data:
                    return n.Storage == "CONST" ? SymbolType.Constant : n.Storage == "PERS" ? SymbolType.Persistent : SymbolType.Variable;
                case NodeKind.Param:
                    return SymbolType.Parameter;
                case NodeKind.ForVar:
                    return SymbolType.Variable;
                case NodeKind.Atomic:
                    return SymbolType.Atomic;
                case NodeKind.Record:
                    return SymbolType.Record;
                case NodeKind.Alias:
                    return SymbolType.Alias;
                case NodeKind.Func:
                    return SymbolType.Function;
                case NodeKind.Proc:
                    return SymbolType.PROCEDURE;
                case NodeKind.Trap:
                    return SymbolType.TRAPROUTINE;
                case NodeKind.Label:
                    return SymbolType.LABEL;
                case NodeKind.Module:
                    return SymbolType.Module;
            }
            return SymbolType.None;
        }

        public static SymbolTransferMode Mode(Node n)
        {
            switch (n.Mode)
            {
                case "VAR":
                    return SymbolTransferMode.Var;
                case "PERS":
                    return SymbolTransferMode.Pers;
                case "INOUT":
                    return SymbolTransferMode.InOut;
            }
            return n.Kind == NodeKind.Param ? SymbolTransferMode.ByValue : SymbolTransferMode.None;
        }

        /// <summary>The data type of a symbol: of data, parameters and functions; a type's own name.</summary>
        public static string TypeOf(Node n)
        {
            return n.IsType ? n.Name : n.Type ?? "";
        }

        public static string TypeUrl(string type, ModuleNode m)
        {
            Node t = P.FindType(type, m);
            return t != null ? Url(t) : "RAPID/" + type;
        }

        public static SymbolInfo Info(Node n)
        {
            return n == null ? null : new SymbolInfo { Name = n.Name, SymbolUrl = Url(n), Url = Full(Url(n)) };
        }

        public static SymbolData Data(Node n)
        {
            // A type's properties point at the aliased type; "" ends the alias chain.
            string type = n.IsType ? (n.Kind == NodeKind.Alias ? n.Type : n.Name) : TypeOf(n);
            return new SymbolData
            {
                DataType = type,
                DataTypeUrl = n.IsType && n.Kind != NodeKind.Alias || type == "" ? "" : TypeUrl(type, n.Module),
                Dimension = n.Dims == null ? 0 : n.Dims.Length,
                Required = !n.Optional,
                Mode = Mode(n),
                SymbolType = Kind(n)
            };
        }

        public static RobSymbolDynamic Hit(Node n)
        {
            string type = TypeOf(n);
            var r = new RobSymbolDynamic(n.Name, Full(Url(n)), Kind(n));
            r.NameOfDataType = type;
            r.UrlOfDataType = type == "" ? "" : TypeUrl(type, n.Module);
            r.Prop3 = n.Kind == NodeKind.Param ? (int)Mode(n) : (int)(n.Scope != null ? ObjectScope.RAPID_OBJ_ROUTINE : n.Local ? ObjectScope.RAPID_OBJ_LOCAL : ObjectScope.RAPID_OBJ_GLOBAL);
            r.Prop4 = n.Dims != null ? (object)n.Dims : 0;
            return r;
        }

        /// <summary>The routine a call statement calls, visible from the call.</summary>
        public static Node Callee(Node call)
        {
            return call.Name == null ? null : P.Lookup(call.Name, call.Module, call.Span.Row, call.Span.Col, s => s.IsRoutine);
        }

        /// <summary>The declared parameter of each actual argument (null if none matches).</summary>
        public static List<KeyValuePair<Node, Node>> Match(Node call, Node routine)
        {
            var pars = routine == null ? new List<Node>() : routine.Params.ToList();
            var res = new List<KeyValuePair<Node, Node>>();
            int next = 0;
            foreach (Node arg in call.Args)
            {
                int i = arg.Name != null ? pars.FindIndex(next, p => p.Optional && Eq(p.Name, arg.Name))
                    : pars.FindIndex(next, p => !p.Optional);
                next = i < 0 ? next : i + 1;
                res.Add(new KeyValuePair<Node, Node>(arg, i < 0 ? null : pars[i]));
            }
            return res;
        }

        /// <summary>The type of an expression made of a data reference (with components) or a literal; "" otherwise.</summary>
        public static string ExprType(Node e)
        {
            if (e == null || e.Toks == null)
            {
                return "";
            }
            List<Tok> t = e.Toks;
            if (t.Count == 1 && t[0].Kind != TokKind.Id)
            {
                return t[0].Kind == TokKind.Num ? "num" : t[0].Kind == TokKind.Str ? "string" : "";
            }
            if (t[0].Kind != TokKind.Id)
            {
                return "";
            }
            if (t.Count == 1 && (Eq(t[0].Text, "TRUE") || Eq(t[0].Text, "FALSE")))
            {
                return "bool";
            }
            Node s = P.Lookup(t[0].Text, e.Module, t[0].Row, t[0].Col, k => !k.IsType);
            if (s == null)
            {
                return "";
            }
            string type = s.Type ?? "";
            int i = 1;
            if (i < t.Count && (t[i].Is("{") || t[i].Is("(")))
            {
                for (int depth = 0; i < t.Count; i++)
                {
                    depth += t[i].Is("{") || t[i].Is("(") ? 1 : t[i].Is("}") || t[i].Is(")") ? -1 : 0;
                    if (depth == 0)
                    {
                        i++;
                        break;
                    }
                }
            }
            for (; i + 1 < t.Count && t[i].Is("."); i += 2)
            {
                Node c = P.Components(type, e.Module).FirstOrDefault(k => Eq(k.Name, t[i + 1].Text));
                type = c == null ? "" : c.Type;
            }
            return i == t.Count ? type : "";
        }

        /// <summary>The data type expected at an argument or expression from its context ("" when untyped).</summary>
        public static string Expected(Node n)
        {
            Node p = n.Parent;
            if (n.Kind == NodeKind.ForVar)
            {
                return "";
            }
            if (n.Kind == NodeKind.Arg)
            {
                Node par = Match(p, Callee(p)).FirstOrDefault(kv => kv.Key == n).Value;
                return par == null ? "" : par.Type;
            }
            if (p.Kind == NodeKind.Arg)
            {
                return Expected(p);
            }
            if (p.Kind == NodeKind.Expr)
            {
                string role = n.Role ?? "";
                if (role.EndsWith("{"))
                {
                    return "num";
                }
                Node f = role.EndsWith("(") ? P.Lookup(role.TrimEnd('('), n.Module, n.Span.Row, n.Span.Col, s => s.Kind == NodeKind.Func) : null;
                int idx = p.Kids.Where(k => k.Role == role && k.Toks[0].Text != "\\").ToList().IndexOf(n);
                Node par = f == null ? null : f.Params.Where(k => !k.Optional).ElementAtOrDefault(idx);
                return par == null ? "" : par.Type;
            }
            switch (p.Kind)
            {
                case NodeKind.Assign:
                    return ExprType(p.Kid("target"));
                case NodeKind.If:
                case NodeKind.ElseIf:
                case NodeKind.While:
                    return "bool";
                case NodeKind.For:
                    return "num";
                case NodeKind.Test:
                    return ExprType(n) == "" ? "num" : ExprType(n);
                case NodeKind.Case:
                    return Expected(p.Parent.Kid("test"));
                case NodeKind.Connect:
                    return n.Role == "target" ? "intnum" : "";
                case NodeKind.Return:
                    return n.Routine == null ? "" : n.Routine.Type ?? "";
                case NodeKind.Raise:
                    return "errnum";
                case NodeKind.Data:
                    return p.Type;
            }
            return "";
        }
    }
}
