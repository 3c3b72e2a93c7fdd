// Stand-in for the controller data layer: one loaded RAPID module, answered from the program model.
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.Dcl.Model;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public class Module : IDisposable
    {
        /// <summary>Routines with more parameters than this get no call template.</summary>
        public const int MaxTemplateParameters = 8;
        internal const int E_DCL_MAXPARA = unchecked((int)0xC0048417);

        public Module(ModuleInfo info)
        {
            Info = info;
            if (Node == null)
            {
                throw Ctl.Error("No module " + info.Url);
            }
        }

        public ModuleInfo Info { get; private set; }

        internal ModuleNode Node
        {
            get { return Ctl.ModuleOf(Info.Url); }
        }

        public SymbolInfo[] Routines
        {
            get { return Node.Routines.Select(Ctl.Info).ToArray(); }
        }

        public string GetText(TextPos pos)
        {
            return Node.GetText(Ctl.ToSpan(pos));
        }

        public string GetText(int startRow, int endRow)
        {
            return Node.GetRows(startRow, endRow);
        }

        /// <summary>The innermost node holding the span (a point when EndRow is 0; column 0 = the row's statement).</summary>
        internal Node At(TextPos pos)
        {
            if (pos.StartColumn <= 0)
            {
                return Node.StatementAt(pos.StartRow, 0);
            }
            List<Node> path = Node.Root.PathTo(pos.StartRow, pos.StartColumn);
            return path.LastOrDefault(n => pos.EndRow <= 0 || n.Span.Contains(pos.EndRow, Math.Max(pos.EndColumn, 1))) ?? path[0];
        }

        static Node Statement(Node n)
        {
            while (n != null && !n.IsStatement)
            {
                n = n.Parent;
            }
            return n;
        }

        ObjectInfo Obj(Node n, ObjectType type)
        {
            return new ObjectInfo
            {
                Type = type,
                Position = Ctl.Pos(n.Span, Info),
                DataType = n.IsStatement ? "" : Ctl.Expected(n),
                ExpressionType = n.Ph != null ? ObjectExpType.EXPRESSION_PH : n.Kind == NodeKind.ForVar || n.Name != null && n.Kind == NodeKind.Expr || n.Kind == NodeKind.Arg && n.Kids.Count == 0 ? ObjectExpType.ID : n.Kind == NodeKind.Expr || n.Kind == NodeKind.Arg ? ObjectExpType.EXPRESSION : ObjectExpType.NONE
            };
        }

        /// <summary>The object type of a statement; a call with placeholder arguments is INSTRUCTION_PH.</summary>
        static ObjectType StatementType(Node s)
        {
            switch (s.Kind)
            {
                case NodeKind.Call:
                    return s.Ph != null ? ObjectType.ROUTINE_CALL_PH : ObjectType.INSTRUCTION_PH;
                case NodeKind.SmtPh:
                    return ObjectType.ROUTINE_CALL_PH;
                case NodeKind.Assign:
                    return ObjectType.INSTRUCTION;
                case NodeKind.If:
                    return ObjectType.IF_STATEMENT;
                case NodeKind.ElseIf:
                    return ObjectType.ELSEIF_STATEMENT;
                case NodeKind.Else:
                    return ObjectType.ELSE_STATEMENT;
                case NodeKind.For:
                    return ObjectType.FOR_STATEMENT;
                case NodeKind.While:
                    return ObjectType.WHILE_STATEMENT;
                case NodeKind.Test:
                    return ObjectType.TEST_STATEMENT;
                case NodeKind.Case:
                case NodeKind.Default:
                    return ObjectType.CASE_STATEMENT;
                case NodeKind.Connect:
                    return ObjectType.CONNECT_STATEMENT;
                case NodeKind.Goto:
                    return ObjectType.GOTO_STATEMENT;
                case NodeKind.Label:
                    return ObjectType.LABEL_STATEMENT;
                case NodeKind.Return:
                    return ObjectType.RETURN_STATEMENT;
                case NodeKind.Raise:
                    return ObjectType.RAISE_STATEMENT;
                case NodeKind.Comment:
                    return ObjectType.COMMENT_STATEMENT;
            }
            return ObjectType.UNKNOWN;
        }

        /// <summary>
        /// THIS_LEVEL: the object at pos (a statement, or a part of one: a <VAR> placeholder is
        /// DATAREFERENCE_PH, other placeholders, the two names of a CONNECT and the label of a GOTO are PLACE_HOLDER, a
        /// FOR variable EXPRESSION_PH, the expressions of IF, ELSEIF, WHILE, FOR, TEST and CASE PLACE_HOLDER, an ELSEIF or CASE line its whole block, a call's routine name ROUTINE_CALL_PH and a tap on its arguments INSTRUCTION_PH (both
        /// with the whole call's span; an argument's exact span gives the argument), parts of an assignment ASSIGN_STATEMENT, other parts take their statement's type).
        /// NEXT_LEVEL: the first part of the statement at pos (a call's routine name, an
        /// assignment's target). TARGET: the statement a part belongs to (a call as INSTRUCTION;
        /// null for a statement outside a compound one). Definition: the declaration of the data
        /// referenced at pos.
        /// </summary>
        public ObjectInfo GetObject(TextPos pos, ObjectDestination destination)
        {
            Node n = At(pos);
            if (n == null)
            {
                throw Ctl.Error("No object at " + pos);
            }
            Node st = Statement(n);
            switch (destination)
            {
                case ObjectDestination.NEXT_LEVEL:
                    if (st == null)
                    {
                        throw Ctl.Error("No statement at " + pos);
                    }
                    if (st.Kind == NodeKind.Call || st.Kids.Count == 0)
                    {
                        return new ObjectInfo { Type = StatementType(st), Position = Ctl.Pos(st.NameSpan ?? st.Span, Info), DataType = "" };
                    }
                    return Obj(st.Kids[0], n.Ph != null ? ObjectType.PLACE_HOLDER : StatementType(st));
                case ObjectDestination.TARGET:
                    Node t = n == st ? Statement(st.Parent) : st;
                    return t == null ? null : Obj(t, t.Kind == NodeKind.Call ? ObjectType.INSTRUCTION : StatementType(t));
                case ObjectDestination.Definition:
                    Node e = n.Kind == NodeKind.Arg && n.Kids.Count > 0 ? n.Kids[0] : n;
                    Tok tok = e.TokAt(pos.StartRow, pos.StartColumn) ?? (e.Toks != null ? e.Toks[0] : null);
                    Node d = tok == null ? null : Ctl.P.Lookup(tok.Text, Node, tok.Row, tok.Col, s => !s.IsType && !s.IsRoutine);
                    if (d == null)
                    {
                        return Obj(n, ObjectType.UNKNOWN);
                    }
                    return new ObjectInfo { Type = ObjectType.UNKNOWN, Position = Ctl.Pos(d.Span, Info), DataType = d.Type ?? "", ExpressionType = ObjectExpType.ID };
            }
            if (n == st && (st.Kind == NodeKind.ElseIf || st.Kind == NodeKind.Case || st.Kind == NodeKind.Default))
            {
                return Obj(Statement(st.Parent), StatementType(st)); // the IF and TEST editors take the whole block
            }
            if (n == st)
            {
                bool callee = st.Kind == NodeKind.Call && st.NameSpan != null && st.NameSpan.Contains(pos.StartRow, pos.StartColumn);
                return Obj(n, callee ? ObjectType.ROUTINE_CALL_PH : n.Ph != null && n.Kind == NodeKind.Label ? ObjectType.LABEL_STATEMENT : StatementType(n));
            }
            if (n.Ph != null || st != null && (st.Kind == NodeKind.Connect || st.Kind == NodeKind.Goto))
            {
                return Obj(n, n.Ph == "<VAR>" ? ObjectType.DATAREFERENCE_PH : ObjectType.PLACE_HOLDER);
            }
            if (n.Kind == NodeKind.ForVar)
            {
                return Obj(n, ObjectType.EXPRESSION_PH);
            }
            if (st != null && (st.Kind == NodeKind.If || st.Kind == NodeKind.ElseIf || st.Kind == NodeKind.While || st.Kind == NodeKind.For || st.Kind == NodeKind.Test || st.Kind == NodeKind.Case))
            {
                return Obj(n, ObjectType.PLACE_HOLDER); // a condition, range or test value
            }
            if (st != null && st.Kind == NodeKind.Call && n.Span.Same(st.NameSpan))
            {
                return Obj(n, ObjectType.ROUTINE_CALL_PH);
            }
            if (st != null && st.Kind == NodeKind.Call && pos.StartRow == pos.EndRow && pos.StartColumn == pos.EndColumn)
            {
                return Obj(st, StatementType(st)); // a tap on an argument: the editor gives back the whole call
            }
            return Obj(n, st == null ? ObjectType.UNKNOWN : st.Kind == NodeKind.Assign ? ObjectType.ASSIGN_STATEMENT : StatementType(st));
        }

        public ObjectInfo GetStatement(TextPos pos)
        {
            Node st = Statement(At(pos));
            if (st == null)
            {
                throw Ctl.Error("No statement at " + pos);
            }
            return Obj(st, StatementType(st));
        }

        /// <summary>The instruction statement at pos: a call, a RETURN or a RAISE.</summary>
        internal Node Call(TextPos pos)
        {
            Node st = Statement(At(pos));
            if (st == null || st.Kind != NodeKind.Call && st.Kind != NodeKind.Return && st.Kind != NodeKind.Raise)
            {
                throw Ctl.Error("No instruction at " + pos);
            }
            return st;
        }

        /// <summary>The data object reference: an assignment's target, or a call's first argument passed by reference.</summary>
        public object GetObjectChildren(TextPos pos)
        {
            Node st = Statement(At(pos));
            Node r = st == null ? null : st.Kind == NodeKind.Assign ? st.Kid("target")
                : st.Kind == NodeKind.Call ? Ctl.Match(st, Ctl.Callee(st)).FirstOrDefault(kv => kv.Value != null && kv.Value.Mode != "").Key : null;
            return new ObjectChildren { Reference = r == null ? null : Ctl.Pos((r.Kids.FirstOrDefault() ?? r).Span, Info) };
        }

        /// <summary>Statement: the rows of a routine's statements. Declarations: the rows of the module's data declarations.</summary>
        public object GetObjectListExt(string url, RobObjectListType listType, out TextPos extent)
        {
            Node n = Ctl.Resolve(url);
            if (n == null)
            {
                throw Ctl.Error("No object " + url);
            }
            List<Node> items = listType == RobObjectListType.Statement ? n.Kids.Where(k => k.IsStatement).ToList()
                : n.Module.Root.Kids.Where(k => k.Kind == NodeKind.Data).ToList();
            int row = items.Count > 0 ? items[0].Span.Row : n.Head.EndRow + 1;
            Span last = items.Count > 0 ? items[items.Count - 1].Span : new Span(row, 1, row - 1, 0);
            extent = new TextPos(Info, row, items.Count > 0 ? items[0].Span.Col : 1, last.EndRow, last.EndCol);
            return items.Select(Ctl.Info).ToArray();
        }

        /// <summary>The span of the argument given for parameter slot argumentNr of the call at pos, or null.</summary>
        public TextPos GetTextPosFromArgumentNr(TextPos instructionPos, int argumentNr)
        {
            Node call = Call(instructionPos);
            var kv = Ctl.Match(call, Ctl.Callee(call)).FirstOrDefault(a => a.Value != null && a.Value.ArgNr == argumentNr);
            Node arg = kv.Key == null ? null : kv.Key.Kids.FirstOrDefault() ?? kv.Key;
            return arg == null ? null : Ctl.Pos(arg.Span, Info);
        }

        /// <summary>The symbol referenced at pos: the called routine, the data an expression starts with, the enclosing routine.</summary>
        public SymbolInfo GetSymbol(TextPos pos)
        {
            Node n = At(pos);
            Node st = Statement(n);
            if (st != null && st.Kind == NodeKind.Call && (n == st || n.Span.Same(st.NameSpan)))
            {
                return Ctl.Info(Ctl.Callee(st));
            }
            Node e = n.Kind == NodeKind.Arg && n.Kids.Count > 0 ? n.Kids[0] : n;
            Tok tok = e.Toks == null ? null : e.TokAt(pos.StartRow, pos.StartColumn) ?? e.Toks[0];
            if (tok != null && tok.Kind == TokKind.Id)
            {
                Node s = Ctl.P.Lookup(tok.Text, Node, tok.Row, tok.Col, k => !k.IsType);
                if (s != null)
                {
                    return Ctl.Info(s);
                }
            }
            return Ctl.Info(n.IsRoutine ? n : n.Routine);
        }

        public void GetSymbolDeclaration(string symbolUrl, out TextPos code, out TextPos header)
        {
            Node n = Ctl.Resolve(symbolUrl);
            if (n == null)
            {
                throw Ctl.Error("No symbol " + symbolUrl);
            }
            code = Ctl.Pos(n.Span, Info);
            header = Ctl.Pos(n.Head ?? n.Span, Info);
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

        public SymbolInfo GetRoutine(string name)
        {
            return Ctl.Info(Ctl.P.Lookup(name, Node, 0, 0, s => s.IsRoutine));
        }

        public SymbolInfo GetRoutine(TextPos pos)
        {
            return Ctl.Info(Node.RoutineAt(pos.StartRow));
        }

        public SymbolInfo GetFunction(string name)
        {
            return Ctl.Info(Ctl.P.Lookup(name, Node, 0, 0, s => s.Kind == NodeKind.Func));
        }

        static Node Routine(string url)
        {
            Node r = Ctl.Resolve(url);
            if (r == null || !r.IsRoutine)
            {
                throw Ctl.Error("No routine " + url);
            }
            return r;
        }

        /// <summary>The parameters, in reverse declaration order.</summary>
        public SymbolInfo[] GetRoutineParameters(string routineUrl)
        {
            return Routine(routineUrl).Params.Reverse().Select(Ctl.Info).ToArray();
        }

        /// <summary>The parameters in declaration order; Value and Visible are left to the caller.</summary>
        public InstructionParameter[] GetRoutineInstrParameters(string routineSymbolUrl)
        {
            return Routine(routineSymbolUrl).Params.Select(p => new InstructionParameter(p.Name, !p.Optional, p.Type, "", p.ArgNr, Ctl.TypeUrl(p.Type, p.Module))
            {
                Dimension = p.Dims == null ? 0 : p.Dims.Length
            }).ToArray();
        }

        public ArgumentInfo[] GetRoutineArguments(TextPos callPos)
        {
            Node call = Call(callPos);
            return Ctl.Match(call, Ctl.Callee(call)).Select(kv => new ArgumentInfo
            {
                Position = Ctl.Pos((kv.Key.Kids.FirstOrDefault() ?? kv.Key).Span, Info),
                ArgumentNumber = kv.Value == null ? -1 : kv.Value.ArgNr
            }).ToArray();
        }

        /// <summary>
        /// For an ANYTYPE# parameter, the data types of the data declared in the program, the most
        /// used first; none for a typed parameter (its type cannot be changed).
        /// </summary>
        public PreferableDataType[] GetPreferableDataTypes(string instructionName, string parameterName)
        {
            Node r = Ctl.P.Lookup(instructionName, Node, 0, 0, s => s.IsRoutine);
            Node p = r == null ? null : r.Params.FirstOrDefault(k => Ctl.Eq(k.Name, parameterName));
            if (p == null || p.Type != "ANYTYPE#")
            {
                return new PreferableDataType[0];
            }
            return Ctl.P.Modules.SelectMany(m => m.Symbols).Where(s => s.Kind == NodeKind.Data).GroupBy(s => s.Type, StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(g => g.Count()).Select(g => new PreferableDataType { Name = g.Key }).ToArray();
        }

        /// <summary>"name <EXP>, <EXP>;" with a placeholder for each required parameter of the PROC (pos may be null).</summary>
        public TextCollection GenerateInstructionTemplate(string routineName, TextPos pos)
        {
            Node r = Ctl.P.Lookup(routineName, Node, pos == null ? 0 : pos.StartRow, pos == null ? 0 : pos.StartColumn, s => s.Kind == NodeKind.Proc);
            if (r == null)
            {
                throw Ctl.Error("No procedure " + routineName);
            }
            if (r.Params.Count() > MaxTemplateParameters)
            {
                throw Ctl.Error(routineName + " has too many parameters", E_DCL_MAXPARA);
            }
            string args = string.Join(", ", r.Params.Where(p => !p.Optional).Select(p => "<EXP>"));
            var tc = new TextCollection();
            tc.Add(new TextItem(r.Name + (args == "" ? "" : " " + args) + ";"));
            return tc;
        }

        public void Dispose()
        {
        }
    }
}
