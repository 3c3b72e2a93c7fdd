// Stand-in for the controller data layer: the nodes of the RAPID program model (tokens, spans,
// declarations, statements, arguments and expressions share one node class).
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Dcl.Model
{
    public enum TokKind { Id, Num, Str, Op, Ph, Comment }

    public enum NodeKind
    {
        Module, Atomic, Record, Alias, Component, Data, Proc, Func, Trap, Param, ForVar, Error,
        Call, Assign, If, ElseIf, Else, For, While, Test, Case, Default, Connect, Goto, Label,
        Return, Raise, Comment, SmtPh, Bad, Arg, Expr
    }

    /// <summary>A token; Row and Col are 1-based, EndCol is inclusive.</summary>
    public class Tok
    {
        public TokKind Kind;
        public string Text;
        public int Row, Col, EndCol;

        public bool Is(string s)
        {
            return Kind != TokKind.Str && string.Equals(Text, s, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>A text span; 1-based, EndCol inclusive.</summary>
    public class Span
    {
        public int Row, Col, EndRow, EndCol;

        public Span(int row, int col, int endRow, int endCol)
        {
            Row = row; Col = col; EndRow = endRow; EndCol = endCol;
        }

        public static Span Of(Tok a, Tok b)
        {
            return new Span(a.Row, a.Col, b.Row, b.EndCol);
        }

        public bool Contains(int r, int c)
        {
            return (r > Row || r == Row && c >= Col) && (r < EndRow || r == EndRow && c <= EndCol);
        }

        public bool Same(Span s)
        {
            return s != null && Row == s.Row && Col == s.Col && EndRow == s.EndRow && EndCol == s.EndCol;
        }
    }

    /// <summary>
    /// One node of a module: a declaration (also a symbol), a statement, an argument or an
    /// expression. Kids are the child nodes in text order.
    /// </summary>
    public class Node
    {
        public NodeKind Kind;
        public string Name;          // symbol/instruction/label name, optional argument name, function name of a group
        public string Type;          // data type, FUNC return type, alias base type
        public string Storage;       // CONST/VAR/PERS
        public string Mode;          // parameter mode: "", INOUT, VAR, PERS
        public string Role;          // expression role: cond, from, to, step, target, value, test, trap, label, init
        public string Ph;            // the placeholder when the node is one (<EXP>, <VAR>, <ID>, <SMT>, <ARG>)
        public bool Local, Optional;
        public int ArgNr;            // parameter slot; alternatives share one
        public int[] Dims;           // null = scalar; sizes, -1 = open/unknown
        public Span Span, Head, NameSpan;
        public Node Parent;
        public ModuleNode Module;
        public List<Node> Kids = new List<Node>();
        public List<Tok> Toks;       // expressions only

        public bool IsRoutine
        {
            get { return Kind == NodeKind.Proc || Kind == NodeKind.Func || Kind == NodeKind.Trap; }
        }

        public bool IsType
        {
            get { return Kind == NodeKind.Atomic || Kind == NodeKind.Record || Kind == NodeKind.Alias; }
        }

        public bool IsSymbol
        {
            get { return IsType || IsRoutine || Kind == NodeKind.Data || Kind == NodeKind.Param || Kind == NodeKind.ForVar || Kind == NodeKind.Label; }
        }

        public bool IsStatement
        {
            get { return Kind >= NodeKind.Call && Kind <= NodeKind.Bad || Kind == NodeKind.Data && Routine != null; }
        }

        /// <summary>The routine that holds this node, or null.</summary>
        public Node Routine
        {
            get
            {
                for (Node n = Parent; n != null; n = n.Parent)
                {
                    if (n.IsRoutine)
                    {
                        return n;
                    }
                }
                return null;
            }
        }

        /// <summary>Where a symbol is visible inside its module; null = the whole module (or beyond).</summary>
        public Span Scope
        {
            get
            {
                if (Kind == NodeKind.ForVar)
                {
                    return Parent.Span;
                }
                Node r = Routine;
                return r == null ? null : r.Span;
            }
        }

        public IEnumerable<Node> Params
        {
            get { return Kids.FindAll(k => k.Kind == NodeKind.Param); }
        }

        public IEnumerable<Node> Args
        {
            get { return Kids.FindAll(k => k.Kind == NodeKind.Arg); }
        }

        public Node Kid(string role)
        {
            return Kids.Find(k => k.Role == role);
        }

        /// <summary>The source text of the node.</summary>
        public string Text
        {
            get { return Module.GetText(Span); }
        }

        /// <summary>All nodes below this one, depth first in text order.</summary>
        public IEnumerable<Node> Descendants()
        {
            foreach (Node k in Kids)
            {
                yield return k;
                foreach (Node d in k.Descendants())
                {
                    yield return d;
                }
            }
        }

        /// <summary>The path of nodes from this one down to the innermost node holding (row, col).</summary>
        public List<Node> PathTo(int row, int col)
        {
            var path = new List<Node> { this };
            for (Node n = this; n != null; )
            {
                n = n.Kids.Find(k => k.Span.Contains(row, col));
                if (n != null)
                {
                    path.Add(n);
                }
            }
            return path;
        }

        /// <summary>The token of an expression at (row, col), or null.</summary>
        public Tok TokAt(int row, int col)
        {
            return Toks == null ? null : Toks.Find(t => t.Row == row && t.Col <= col && col <= t.EndCol);
        }
    }
}
