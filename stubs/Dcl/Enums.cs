// Stand-in for the controller data layer: the enumerations the library uses.
//
// SymbolType value choices (src compares names from several vocabularies, see the notes Q4):
//   data kinds:     Constant = Typ = 1, Variable = Bool = 2, Persistent = Num = 4,
//                   Parameter = Dnum = 8 (the parser's four "data" kinds are the four data-object
//                   kinds); UserTypes = RAPID_SYM_RAPID_DATA = 15 (all data kinds).
//   Array = 16:     search modifier "array data too" (left-hand side search).
//   type kinds:     Atomic = 32, Record = Rec = 64, Alias = RAPID_SYM_ALIAS = 128,
//                   DATATYPE = 224 (all type kinds), SELECTOR = 256, NOVALUE = 512.
//   function kind:  Function = RoutineFunction = Proc = Procedure = RAPID_SYM_FUNC
//                   = SymDefVar.SymTypes.SidDAType = 2048. A function hit must have this Type:
//                   the parser switches on Proc, the argument dialogs test Function and
//                   RoutineFunction, the expression editor searches functions with Procedure and
//                   ExpressionTextBox compares with SidDAType. (TpsCtrlProcCallWizard's
//                   insert-call mode searches Types = Proc through the SymbolInfo-returning
//                   Rapid.SearchSymbols and expects PROCs there; that overload is its only caller.)
//   PROCEDURE = 4096 (a PROC), TRAPROUTINE = Trap = 8192, Routine = 14336 (all routine kinds),
//   LABEL = Label = 16384, Module = 32768, Reference = 65536,
//   Declaration = RAPIDVariable = 131072 (synthetic browser rows: New..., TRUE, *, ...),
//   PersistentArray = 1<<18, VariableArray = 1<<19, InOutArray = 1<<20, LocalArray = 1<<21,
//   Undefined = 1<<22 (ProcCallWizard's "no filter" mode), None = 0,
//   VariableType = 1<<23: search for what an assignment can write: VAR data and the routine's
//   parameters (a hit keeps its own kind).
//
// SymbolTransferMode: None = 0, IN = Input = ByValue = 1, Var = ByReference = 2,
//   Pers = ByReferenceImplicit = 3, InOut = 4. RobSymbolDynamic.Prop3 of a parameter hit holds
//   this int.
using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    [Flags]
    public enum SymbolType
    {
        None = 0,
        Constant = 1,
        Variable = 2,
        Persistent = 4,
        Parameter = 8,
        Typ = Constant,
        Bool = Variable,
        Num = Persistent,
        Dnum = Parameter,
        UserTypes = Constant | Variable | Persistent | Parameter,
        RAPID_SYM_RAPID_DATA = UserTypes,
        Array = 16,
        Atomic = 32,
        Record = 64,
        Rec = Record,
        Alias = 128,
        RAPID_SYM_ALIAS = Alias,
        DATATYPE = Atomic | Record | Alias,
        SELECTOR = 256,
        NOVALUE = 512,
        Function = 2048,
        RoutineFunction = Function,
        Proc = Function,
        Procedure = Function,
        RAPID_SYM_FUNC = Function,
        PROCEDURE = 4096,
        TRAPROUTINE = 8192,
        Trap = TRAPROUTINE,
        Routine = Function | PROCEDURE | TRAPROUTINE,
        LABEL = 16384,
        Label = LABEL,
        Module = 32768,
        Reference = 65536,
        Declaration = 131072,
        RAPIDVariable = Declaration,
        PersistentArray = 1 << 18,
        VariableArray = 1 << 19,
        InOutArray = 1 << 20,
        LocalArray = 1 << 21,
        Undefined = 1 << 22,
        VariableType = 1 << 23
    }

    /// <summary>Kind numbers of symbol definitions.</summary>
    public class SymDefVar
    {
        public enum SymTypes : uint
        {
            SidDAType = (uint)SymbolType.Function
        }
    }

    public enum SymbolTransferMode
    {
        None = 0,
        IN = 1,
        Input = IN,
        ByValue = IN,
        Var = 2,
        ByReference = Var,
        Pers = 3,
        ByReferenceImplicit = Pers,
        InOut = 4
    }

    public enum SymbolDataType
    {
        InOut = 3
    }

    public enum ObjectScope
    {
        RAPID_OBJ_GLOBAL,
        RAPID_OBJ_LOCAL,
        RAPID_OBJ_ROUTINE,
        RAPID_OBJ_PAR
    }

    public enum SymbolSearchMethod
    {
        UrlLimited,
        Recursive,
        NonRecursive,
        ClosestUsed,
        ClosestUnused,
        Scoped,
        Installed,
        PatternMatching,
        ListAll,
        STARTS_WITH,
        SYM_LOCAL_ONLY
    }

    [Flags]
    public enum SymbolSearchOutput
    {
        None = 0,
        Name = 1,
        Url = 2,
        Type = 4,
        Dim = 8,
        Dim1 = 16,
        Dim2 = 32,
        Dim3 = 64,
        Proprietary = 128,
        DeclaredOnly = 256,
        NAME_ONLY = Name,
        All = Name | Url | Type | Dim | Dim1 | Dim2 | Dim3 | Proprietary
    }

    public enum ValidIdentifierResult
    {
        OK,
        Empty,
        TooLong,
        InvalidFirstCharacter,
        InvalidCharacter
    }

    public enum ObjectDestination
    {
        THIS_LEVEL,
        NEXT_LEVEL,
        TARGET,
        Definition
    }

    public enum ObjectExpType
    {
        NONE,
        EXPRESSION,
        EXPRESSION_PH,
        ID
    }

    public enum ObjectType
    {
        UNKNOWN,
        INSTRUCTION,
        INSTRUCTION_PH,
        ROUTINE_CALL_PH,
        PLACE_HOLDER,
        EXPRESSION_PH,
        DATAREFERENCE_PH,
        ASSIGN_STATEMENT,
        IF_STATEMENT,
        ELSEIF_STATEMENT,
        ELSE_STATEMENT,
        FOR_STATEMENT,
        WHILE_STATEMENT,
        TEST_STATEMENT,
        CASE_STATEMENT,
        CONNECT_STATEMENT,
        GOTO_STATEMENT,
        LABEL_STATEMENT,
        RETURN_STATEMENT,
        RAISE_STATEMENT,
        COMMENT_STATEMENT
    }

    public enum RobObjectListType
    {
        Statement,
        Declarations
    }

    public enum CoordinateSystemType
    {
        World
    }

    /// <summary>Scope choice of the filter panel's view tab.</summary>
    public enum ScopeFilter
    {
        ALL,
        INST,
        USER
    }
}
