// Stand-in for the controller data layer: tokenizer and statement-level parser of RAPID module
// text (also reads the declaration syntax of the system definitions file).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Model
{
    public class RapidSyntaxException : FormatException
    {
        public RapidSyntaxException(string msg) : base(msg)
        {
        }
    }

    public class Parser
    {
        public static readonly string[] Placeholders = { "<EXP>", "<VAR>", "<ID>", "<SMT>", "<ARG>" };
        static readonly string[] RoutineEnds = { "ENDPROC", "ENDFUNC", "ENDTRAP", "ERROR", "BACKWARD", "UNDO" };
        readonly List<Tok> _t = new List<Tok>();
        readonly Queue<Tok> _comments = new Queue<Tok>();
        readonly ModuleNode _m;
        int _p;
        Tok _last;

        Parser(ModuleNode m)
        {
            _m = m;
            foreach (Tok t in Scan(m.Lines))
            {
                if (t.Kind == TokKind.Comment)
                {
                    _comments.Enqueue(t);
                }
                else
                {
                    _t.Add(t);
                }
            }
        }

        public static List<Tok> Scan(IList<string> lines)
        {
            var toks = new List<Tok>();
            for (int r = 0; r < lines.Count; r++)
            {
                string s = lines[r];
                int i = 0;
                while (i < s.Length)
                {
                    char c = s[i];
                    int st = i;
                    TokKind k = TokKind.Op;
                    string ph;
                    if (char.IsWhiteSpace(c))
                    {
                        i++;
                        continue;
                    }
                    if (c == '!')
                    {
                        i = s.Length;
                        k = TokKind.Comment;
                    }
                    else if (char.IsLetter(c) || c == '_')
                    {
                        while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#'))
                        {
                            i++;
                        }
                        k = TokKind.Id;
                    }
                    else if (char.IsDigit(c) || c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1]))
                    {
                        while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
                        {
                            i++;
                        }
                        if (i < s.Length && (s[i] == 'E' || s[i] == 'e'))
                        {
                            i++;
                            if (i < s.Length && (s[i] == '+' || s[i] == '-'))
                            {
                                i++;
                            }
                            while (i < s.Length && char.IsDigit(s[i]))
                            {
                                i++;
                            }
                        }
                        k = TokKind.Num;
                    }
                    else if (c == '"')
                    {
                        for (i++; i < s.Length && (s[i] != '"' || i + 1 < s.Length && s[i + 1] == '"' && ++i > 0); i++)
                        {
                        }
                        i = Math.Min(i + 1, s.Length);
                        k = TokKind.Str;
                    }
                    else if ((ph = Placeholders.FirstOrDefault(p => string.CompareOrdinal(s, i, p, 0, p.Length) == 0)) != null)
                    {
                        i += ph.Length;
                        k = TokKind.Ph;
                    }
                    else if (i + 1 < s.Length && new[] { ":=", "<=", ">=", "<>" }.Contains(s.Substring(i, 2)))
                    {
                        i += 2;
                    }
                    else
                    {
                        i++;
                    }
                    toks.Add(new Tok { Kind = k, Text = s.Substring(st, i - st), Row = r + 1, Col = st + 1, EndCol = i });
                }
            }
            return toks;
        }

        /// <summary>Parses the module text into m.Root (throws RapidSyntaxException on a malformed module frame).</summary>
        public static void Parse(ModuleNode m)
        {
            new Parser(m).ParseModule();
        }

        Tok Peek(int k = 0)
        {
            return _p + k < _t.Count ? _t[_p + k] : null;
        }

        bool At(params string[] s)
        {
            Tok t = Peek();
            return t != null && s.Any(t.Is);
        }

        Tok Take()
        {
            Tok t = Peek();
            if (t == null)
            {
                throw Error("unexpected end of module");
            }
            _p++;
            return _last = t;
        }

        Tok Expect(string s)
        {
            if (!At(s))
            {
                throw Error("'" + s + "' expected");
            }
            return Take();
        }

        string Id()
        {
            Tok t = Peek();
            if (t == null || t.Kind != TokKind.Id && t.Kind != TokKind.Ph)
            {
                throw Error("identifier expected");
            }
            return Take().Text;
        }

        RapidSyntaxException Error(string msg)
        {
            Tok t = Peek() ?? _last;
            return new RapidSyntaxException(_m.Name + (t == null ? "" : "(" + t.Row + "," + t.Col + ")") + ": " + msg);
        }

        Node N(NodeKind kind, Node parent, Tok first, string name = null)
        {
            var n = new Node { Kind = kind, Parent = parent, Module = _m, Name = name, Span = Span.Of(first, first) };
            if (parent != null)
            {
                parent.Kids.Add(n);
            }
            return n;
        }

        static Node End(Node n, Tok last)
        {
            n.Span = new Span(n.Span.Row, n.Span.Col, last.Row, last.EndCol);
            if (n.Head == null)
            {
                n.Head = n.Span;
            }
            return n;
        }

        void Comments(Node parent)
        {
            Tok next = Peek();
            while (_comments.Count > 0 && (next == null || _comments.Peek().Row < next.Row || _comments.Peek().Row == next.Row && _comments.Peek().Col < next.Col))
            {
                Tok c = _comments.Dequeue();
                End(N(NodeKind.Comment, parent, c, c.Text), c);
            }
        }

        void ParseModule()
        {
            Comments(null);
            Tok first = Expect("MODULE");
            Node root = N(NodeKind.Module, null, first, Id());
            if (At("("))
            {
                while (!Take().Is(")"))
                {
                }
            }
            root.Head = Span.Of(first, _last);
            _m.Root = root;
            _m.Name = root.Name;
            for (Comments(root); !At("ENDMODULE"); Comments(root))
            {
                Top(root);
            }
            End(root, Take());
        }

        void Top(Node root)
        {
            Tok first = Peek();
            bool local = At("LOCAL");
            if (local)
            {
                Take();
            }
            if (At("PROC", "FUNC", "TRAP"))
            {
                Routine(root, first, local);
            }
            else if (At("CONST", "VAR", "PERS"))
            {
                Decl(root, first, local);
            }
            else if (At("RECORD"))
            {
                Take();
                Node r = N(NodeKind.Record, root, first, Id());
                r.Local = local;
                r.Head = Span.Of(first, _last);
                while (!At("ENDRECORD"))
                {
                    Tok c = Peek();
                    Node comp = N(NodeKind.Component, r, c);
                    comp.Type = Id();
                    comp.Name = Id();
                    End(comp, Expect(";"));
                }
                End(r, Take());
            }
            else if (At("ALIAS"))
            {
                Take();
                string baseType = Id();
                Node a = N(NodeKind.Alias, root, first, Id());
                a.Type = baseType;
                a.Local = local;
                End(a, Expect(";"));
            }
            else if (At("ATOMIC"))
            {
                Take();
                do
                {
                    Tok t = Peek();
                    End(N(NodeKind.Atomic, root, t, Id()), t);
                }
                while (At(",") && Take() != null);
                Expect(";");
            }
            else
            {
                throw Error("declaration expected");
            }
        }

        void Decl(Node parent, Tok first, bool local)
        {
            Node d = N(NodeKind.Data, parent, first);
            d.Local = local;
            d.Storage = Take().Text.ToUpperInvariant();
            if (At("TASK"))
            {
                Take();
            }
            d.Type = Id();
            Tok name = Peek();
            d.Name = Id();
            d.NameSpan = Span.Of(name, name);
            if (At("{"))
            {
                var dims = new List<int>();
                for (Take(); !_last.Is("}"); Take())
                {
                    Tok t = Peek();
                    if (!t.Is(",") && !t.Is("}"))
                    {
                        int v;
                        dims.Add(int.TryParse(t.Text, out v) ? v : -1);
                    }
                }
                d.Dims = dims.ToArray();
            }
            if (At(":="))
            {
                Take();
                Expr(d, "init", ";");
            }
            End(d, Expect(";"));
        }

        void Routine(Node root, Tok first, bool local)
        {
            Tok kw = Take();
            NodeKind kind = kw.Is("PROC") ? NodeKind.Proc : kw.Is("FUNC") ? NodeKind.Func : NodeKind.Trap;
            Node r = N(kind, root, first);
            r.Local = local;
            if (kind == NodeKind.Func)
            {
                r.Type = Id();
            }
            Tok name = Peek();
            r.Name = Id();
            r.NameSpan = Span.Of(name, name);
            if (kind != NodeKind.Trap)
            {
                Params(r);
            }
            r.Head = Span.Of(first, _last);
            if (At(";"))
            {
                End(r, Take());     // a declaration only (system definitions)
                return;
            }
            Stmts(r, RoutineEnds);
            while (At("ERROR", "BACKWARD", "UNDO"))
            {
                Tok s = Take();
                Node e = N(NodeKind.Error, r, s, s.Text.ToUpperInvariant());
                if (At("("))
                {
                    while (!Take().Is(")"))
                    {
                    }
                }
                e.Head = Span.Of(s, _last);
                Stmts(e, RoutineEnds);
                End(e, _last);
            }
            Take();
            End(r, _last);
        }

        void Params(Node r)
        {
            Expect("(");
            int nr = 0;
            while (!At(")"))
            {
                if (At(","))
                {
                    Take();
                    continue;
                }
                nr++;
                do
                {
                    if (At("|"))
                    {
                        Take();
                    }
                    Tok first = Peek();
                    Node p = N(NodeKind.Param, r, first);
                    p.ArgNr = nr;
                    p.Optional = At("\\");
                    if (p.Optional)
                    {
                        Take();
                    }
                    p.Mode = At("INOUT", "VAR", "PERS") ? Take().Text.ToUpperInvariant() : "";
                    p.Type = Id();
                    Tok name = Peek();
                    p.Name = Id();
                    p.NameSpan = Span.Of(name, name);
                    if (At("{"))
                    {
                        var dims = new List<int>();
                        for (Take(); !_last.Is("}"); Take())
                        {
                            if (Peek().Is("*"))
                            {
                                dims.Add(-1);
                            }
                        }
                        p.Dims = dims.ToArray();
                    }
                    End(p, _last);
                }
                while (At("|"));
            }
            Take();
        }

        void Stmts(Node parent, params string[] enders)
        {
            for (Comments(parent); !At(enders); Comments(parent))
            {
                if (Peek() == null)
                {
                    throw Error(enders[0] + " expected");
                }
                int start = _p;
                try
                {
                    Stmt(parent);
                }
                catch (RapidSyntaxException)
                {
                    // Keep what was read as a bad statement and go on after the next ';'.
                    parent.Kids.RemoveAll(k => k.Span.Row > _t[start].Row || k.Span.Row == _t[start].Row && k.Span.Col >= _t[start].Col);
                    _p = start;
                    Node bad = N(NodeKind.Bad, parent, _t[start]);
                    while (Peek() != null && !At(";") && !(At(RoutineEnds) && _p > start))
                    {
                        Take();
                    }
                    End(bad, At(";") ? Take() : _last);
                }
            }
        }

        void Stmt(Node parent)
        {
            Tok a = Peek();
            Node s;
            if (a.Kind == TokKind.Ph && a.Text == "<SMT>")
            {
                s = N(NodeKind.SmtPh, parent, Take());
                s.Ph = a.Text;
                End(s, At(";") ? Take() : a);
            }
            else if (At("LOCAL", "CONST", "VAR", "PERS"))
            {
                bool local = At("LOCAL");
                if (local)
                {
                    Take();
                }
                Decl(parent, a, local);
            }
            else if (At("IF"))
            {
                s = N(NodeKind.If, parent, Take());
                Expr(s, "cond", "THEN");
                if (!At("THEN"))
                {
                    s.Head = Span.Of(a, _last);     // compact IF: one statement
                    Stmt(s);
                    End(s, _last);
                    return;
                }
                s.Head = Span.Of(a, Take());
                Stmts(s, "ELSEIF", "ELSE", "ENDIF");
                while (At("ELSEIF", "ELSE"))
                {
                    Tok b = Take();
                    Node c = N(b.Is("ELSE") ? NodeKind.Else : NodeKind.ElseIf, s, b);
                    if (c.Kind == NodeKind.ElseIf)
                    {
                        Expr(c, "cond", "THEN");
                        Expect("THEN");
                    }
                    c.Head = Span.Of(b, _last);
                    Stmts(c, "ELSEIF", "ELSE", "ENDIF");
                    End(c, _last);
                }
                End(s, Expect("ENDIF"));
            }
            else if (At("FOR"))
            {
                s = N(NodeKind.For, parent, Take());
                Tok v = Peek();
                Node fv = N(NodeKind.ForVar, s, v, Id());
                fv.Type = "num";
                fv.Ph = v.Kind == TokKind.Ph ? v.Text : null;
                End(fv, v).NameSpan = fv.Span;
                Expect("FROM");
                Expr(s, "from", "TO");
                Expect("TO");
                Expr(s, "to", "STEP", "DO");
                if (At("STEP"))
                {
                    Take();
                    Expr(s, "step", "DO");
                }
                s.Head = Span.Of(a, Expect("DO"));
                Stmts(s, "ENDFOR");
                End(s, Take());
            }
            else if (At("WHILE"))
            {
                s = N(NodeKind.While, parent, Take());
                Expr(s, "cond", "DO");
                s.Head = Span.Of(a, Expect("DO"));
                Stmts(s, "ENDWHILE");
                End(s, Take());
            }
            else if (At("TEST"))
            {
                s = N(NodeKind.Test, parent, Take());
                Expr(s, "test", "CASE", "DEFAULT", "ENDTEST");
                s.Head = Span.Of(a, _last);
                while (At("CASE", "DEFAULT"))
                {
                    Tok b = Take();
                    Node c = N(b.Is("CASE") ? NodeKind.Case : NodeKind.Default, s, b);
                    while (c.Kind == NodeKind.Case && !At(":"))
                    {
                        if (At(","))
                        {
                            Take();
                        }
                        Expr(c, "value", ",", ":");
                    }
                    c.Head = Span.Of(b, Expect(":"));
                    Stmts(c, "CASE", "DEFAULT", "ENDTEST");
                    End(c, _last);
                }
                End(s, Expect("ENDTEST"));
            }
            else if (At("CONNECT"))
            {
                s = N(NodeKind.Connect, parent, Take());
                Expr(s, "target", "WITH");
                Expect("WITH");
                Expr(s, "trap", ";");
                End(s, Expect(";"));
            }
            else if (At("GOTO"))
            {
                s = N(NodeKind.Goto, parent, Take());
                s.Name = Expr(s, "label", ";")?.Text;
                End(s, Expect(";"));
            }
            else if (At("RETURN", "RAISE"))
            {
                s = N(At("RETURN") ? NodeKind.Return : NodeKind.Raise, parent, Take());
                Expr(s, "value", ";");
                End(s, Expect(";"));
            }
            else if ((a.Kind == TokKind.Id || a.Kind == TokKind.Ph) && Peek(1) != null && Peek(1).Is(":"))
            {
                s = N(NodeKind.Label, parent, Take(), a.Text);
                s.NameSpan = s.Span;
                s.Ph = a.Kind == TokKind.Ph ? a.Text : null;
                End(s, Take());
            }
            else if (IsAssignment())
            {
                s = N(NodeKind.Assign, parent, a, ":=");
                Expr(s, "target", ":=");
                Expect(":=");
                Expr(s, "value", ";");
                End(s, Expect(";"));
            }
            else
            {
                s = N(NodeKind.Call, parent, a, Id());
                s.NameSpan = Span.Of(a, a);
                s.Ph = a.Kind == TokKind.Ph ? a.Text : null;
                while (!At(";"))
                {
                    if (At(","))
                    {
                        Take();
                    }
                    Tok f = Peek();
                    Node arg = N(NodeKind.Arg, s, f);
                    if (At("\\"))
                    {
                        Take();
                        arg.Name = Id();
                        arg.NameSpan = Span.Of(_last, _last);
                        arg.Optional = true;
                        if (At(":="))
                        {
                            Take();
                            Expr(arg, "value", ",", ";", "\\");
                        }
                    }
                    else if (Expr(arg, "value", ",", ";", "\\") == null)
                    {
                        throw Error("argument expected");
                    }
                    End(arg, _last);
                    arg.Ph = arg.Kids.Count == 1 ? arg.Kids[0].Ph : null;
                }
                End(s, Take());
            }
        }

        bool IsAssignment()
        {
            int depth = 0;
            for (int i = _p; i < _t.Count; i++)
            {
                Tok t = _t[i];
                if (t.Is("(") || t.Is("[") || t.Is("{"))
                {
                    depth++;
                }
                else if (t.Is(")") || t.Is("]") || t.Is("}"))
                {
                    depth--;
                }
                else if (depth == 0 && (t.Is(";") || t.Is(",") || t.Is("\\")))
                {
                    return false;
                }
                else if (depth == 0 && t.Is(":="))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Reads an expression up to one of the stop tokens at bracket depth 0; null if empty.</summary>
        Node Expr(Node parent, string role, params string[] stops)
        {
            var toks = new List<Tok>();
            int depth = 0;
            while (Peek() != null && !(depth == 0 && (At(stops) || At(RoutineEnds))))
            {
                Tok t = Take();
                depth += t.Is("(") || t.Is("[") || t.Is("{") ? 1 : t.Is(")") || t.Is("]") || t.Is("}") ? -1 : 0;
                if (depth < 0)
                {
                    throw Error("unbalanced '" + t.Text + "'");
                }
                toks.Add(t);
            }
            if (toks.Count == 0)
            {
                return null;
            }
            Node e = Group(parent, toks, 0, toks.Count);
            e.Role = role;
            return e;
        }

        /// <summary>An expression of toks[from, to); bracket groups become child expressions split at ',' and '\'.</summary>
        Node Group(Node parent, List<Tok> toks, int from, int to)
        {
            Node e = N(NodeKind.Expr, parent, toks[from]);
            End(e, toks[to - 1]);
            e.Toks = toks.GetRange(from, to - from);
            if (to - from == 1)
            {
                e.Ph = toks[from].Kind == TokKind.Ph ? toks[from].Text : null;
                e.Name = toks[from].Kind == TokKind.Id ? toks[from].Text : null;
            }
            for (int i = from; i < to; i++)
            {
                if (!(toks[i].Is("(") || toks[i].Is("[") || toks[i].Is("{")))
                {
                    continue;
                }
                int depth = 0, start = i + 1, j = i;
                for (; j < to; j++)
                {
                    Tok t = toks[j];
                    depth += t.Is("(") || t.Is("[") || t.Is("{") ? 1 : t.Is(")") || t.Is("]") || t.Is("}") ? -1 : 0;
                    if (depth == 0 || depth == 1 && j > i && (t.Is(",") || t.Is("\\")))
                    {
                        if (j > start)
                        {
                            Node k = Group(e, toks, start, j);
                            k.Role = (i > from && !toks[i].Is("[") && toks[i - 1].Kind == TokKind.Id ? toks[i - 1].Text : "") + toks[i].Text;
                        }
                        start = t.Is("\\") ? j : j + 1;
                        if (depth == 0)
                        {
                            break;
                        }
                    }
                }
                i = j;
            }
            return e;
        }
    }
}
