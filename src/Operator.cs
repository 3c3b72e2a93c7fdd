using System;
using System.Collections;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Binary operator with a priority and a table of accepted operand and result type triples.
    /// </summary>
    internal class Operator : Atom
    {
        /// <summary>
        /// Higher values bind tighter: dot 5, multiplicative 4, additive 3, comparisons 2, AND 1,
        /// OR and XOR 0.
        /// </summary>
        private int _priority;

        // Adding new datatypes: USE THE SAME AS IN RAPIDDATADEFINITION !!!
        // NUM, STRING, BOOL ARE GLOBAL CONSTANT DATATYPES IN RAPIDEXPRESSION
        private const string NUM_STR = "num";
        private const string DNUM_STR = "dnum";
        private const string BOOL_STR = "bool";
        private const string POS_STR = "pos";
        private const string STRING_STR = "string";

        /// <summary>
        /// The three arrays run in parallel; entry n of each comes from the same triple, so they
        /// always have equal length.
        /// </summary>
        private string[] _operand1DataTypes;
        private string[] _operand2DataTypes;
        private string[] _resultDataTypes;

        /// <summary>
        /// Together with OPS_STRING this drives GetOperators, which builds one operator per entry.
        /// </summary>
        public static char[] OPS_CHAR = new char[]{'+', '-', '*', '/', '<', '>', '='};
        public static string[] OPS_STRING = new string[]{"MOD", "DIV", "AND", "XOR", "OR", "<=", ">=", "<>"};


        // constructor
        // Will accept a number of datatypes depending on the operation
        private Operator(string text, int priority, params string[] dataTypes) : base()
		{
		    try
		    {
			    this._text = text;
			    // Types must come as (left, right, result) triples; for example 12 strings give 4
			    // rows, while 7 strings are rejected.
			    if (dataTypes.Length % 3 != 0)
				    throw new ArgumentException("DataTypes does not come in group of three", "dataTypes");
			    // Rows are filled by stepping three arguments at a time: row n takes arguments 3n,
			    // 3n+1 and 3n+2.
			    _operand1DataTypes = new string[dataTypes.Length/3];
			    _operand2DataTypes = new string[dataTypes.Length/3];
			    _resultDataTypes = new string[dataTypes.Length/3];
			    _priority = priority;
			    for (int i = 0, n = 0; i < dataTypes.Length; i = i + 3, n++)
			    {
				    _operand1DataTypes[n] = dataTypes[i];
				    _operand2DataTypes[n] = dataTypes[i+1];
				    _resultDataTypes[n] = dataTypes[i+2];
			    }
		    }
		    catch (Exception e)
		    {
			    // Argument errors are reported here instead of thrown, so the caller still
			    // receives an operator even when the type table was not filled.
			    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Operator", e);
		    }
	    }
        /// <summary>
        /// Gets the priority of this Operator. Higest value is executed first.
        /// </summary>
        public int Priority
        {
            get
            {
                return _priority;
            }
        }

        public override string Hint
        {
            get
            {
                try
                {
                    // The hint only shows the first type row, for example "num + num" for Add.
                    if (_operand1DataTypes.Length > 0)
                        return (_operand1DataTypes[0] + " " +
                            _text + " " +
                            _operand2DataTypes[0]);
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "get_Hint", e);
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Accesses the default addition operator.
        /// </summary>
        public static Operator Add
        {
            get
            {
                Operator retVal = null;
                try
                {
                    // Each getter returns a fresh instance, so changing one operator never affects
                    // another.
                    retVal = new Operator("+", 3, 
                        NUM_STR, NUM_STR, NUM_STR,
                        DNUM_STR, DNUM_STR, DNUM_STR,
                        POS_STR, POS_STR, POS_STR,
                        STRING_STR, STRING_STR, STRING_STR);
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_Add", e);
                }
                return retVal;
            }
        }
		//
		// Accesses the default subtraction operator.
		public static Operator Sub
        {
            get
            {
                try
                {
                    Operator retVal = new Operator("-", 3,
                        NUM_STR, NUM_STR, NUM_STR,
                        DNUM_STR, DNUM_STR, DNUM_STR,
                        POS_STR, POS_STR, POS_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_Sub", e);
                }
                return null;
            }
        }
        /// <summary>
        /// Accesses the default multiplication operator.
        /// </summary>
        public static Operator Mult
        {
            get
            {
                try
                {
                    Operator retVal = new Operator("*", 4,
                        NUM_STR, NUM_STR, NUM_STR,
                        DNUM_STR, DNUM_STR, DNUM_STR,
                        POS_STR, POS_STR, POS_STR,
                        "orient", "orient", "orient",
                        NUM_STR, POS_STR, POS_STR,
                        POS_STR, NUM_STR, POS_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_Mult", e);
                }
                return null;
            }
        }
        /// <summary>
        /// Accesses the default division operator.
        /// </summary>
        public static Operator Div
        {
            get
            {
                try
                {
                    Operator retVal = new Operator("/", 4,
                        NUM_STR, NUM_STR, NUM_STR,
                        DNUM_STR, DNUM_STR, DNUM_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_Div", e);
                }
                return null;
            }
        }
        /// <summary>
        /// Accesses the Rapid DIV operator.
        /// </summary>
        public static Operator DIV
        {
            get
            {
                try
                {
                    Operator retVal = new Operator("DIV", 4,
                        NUM_STR, NUM_STR, NUM_STR,
                        DNUM_STR, DNUM_STR, DNUM_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_DIV", e);
                }
                return null;
            }
        }
        /// <summary>
        /// Accesses the Rapid MOD operator.
        /// </summary>
        public static Operator MOD
        {
            get
            {
                try
                {
                    Operator retVal = new Operator("MOD", 4,
                        NUM_STR, NUM_STR, NUM_STR,
                        DNUM_STR, DNUM_STR, DNUM_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_MOD", e);
                }
                return null;
            }
        }
        /// <summary>
        /// Accesses the default less-than-operator.
        /// </summary>
        public static Operator Less
        {
            get
            {
                try
                {
                    Operator retVal = new Operator("<", 2,
                        NUM_STR, NUM_STR, BOOL_STR,
                        DNUM_STR, DNUM_STR, BOOL_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_Less", e);
                }
                return null;
            }
        }
        /// <summary>
        /// Accesses the default less-than-or-equal operator.
        /// </summary>
        public static Operator LessEqual
        {
            get
            {
                try
                {
                    Operator retVal = new Operator("<=", 2,
                        NUM_STR, NUM_STR, BOOL_STR,
                        DNUM_STR, DNUM_STR, BOOL_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_LessEqual", e);
                }
                return null;
            }
        }
        /// <summary>
        /// Accesses the default equal operator
        /// </summary>
        public static Operator Equal
        {
            get
            {
                try
                {
                    // Empty operand types act as wildcards: any two operands of the same type
                    // compare to bool.
                    Operator retVal = new Operator("=", 2,
                        string.Empty, string.Empty, BOOL_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_Equal", e);
                }
                return null;
            }
        }
        /// <summary>
        /// Accesses the default greater-than operator.
        /// </summary>
        public static Operator Greater
        {
            get
            {
                try
                {
                    Operator retVal = new Operator(">", 2,
                        NUM_STR, NUM_STR, BOOL_STR,
                        DNUM_STR, DNUM_STR, BOOL_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_Greater", e);
                }
                return null;
            }
        }
        /// <summary>
        /// Accesses the default greater-than-or-equal operator.
        /// </summary>
        public static Operator GreaterEqual
        {
            get
            {
                try
                {
                    Operator retVal = new Operator(">=", 2,
                        NUM_STR, NUM_STR, BOOL_STR,
                        DNUM_STR, DNUM_STR, BOOL_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_GreaterEqual", e);
                }
                return null;
            }
        }
        /// <summary>
        /// Accesses the default Not Equal operator.
        /// </summary>
        public static Operator NotEqual
        {
            get
            {
                try
                {
                    Operator retVal = new Operator("<>", 2,
                        string.Empty, string.Empty, BOOL_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_NotEqual", e);
                }
                return null;
            }
        }
		//
		// Accesses the default Rapid AND
		public static Operator AND
        {
            get
            {
                try
                {
                    Operator retVal = new Operator("AND", 1, BOOL_STR, BOOL_STR, BOOL_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_AND", e);
                }
                return null;
            }
        }
        /// <summary>
        /// Accesses the default XOR operator.
        /// </summary>
        public static Operator XOR
        {
            get
            {
                try
                {
                    Operator retVal = new Operator("XOR", 0, BOOL_STR, BOOL_STR, BOOL_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_XOR", e);
                }
                return null;
            }
        }
		//
		// Accesses the default OR operator.
		public static Operator OR
        {
            get
            {
                try
                {
                    Operator retVal = new Operator("OR", 0, BOOL_STR, BOOL_STR, BOOL_STR);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_OR", e);
                }
                return null;
            }
        }
        /// <summary>
        /// Accesses the an empty operator.
        /// </summary>
        public static Operator Empty
        {
            get
            {
                try
                {
                    // With no type triples all arrays are empty, so GetResultDataType returns an
                    // empty string and IsValidDataType returns false.
                    Operator retVal = new Operator(string.Empty, 0);
                    return retVal;
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "get_Empty", e);
                }
                return null;
            }
        }
        /// <summary>
        /// Returns the resulting DataType for the Expressions connected to this Operator.
        /// Catches possibility that Expressions have DataTypes which should produce a type
        /// by using the empty string ("").
        /// </summary>
        /// <param name="exp1"> The left-hand Expression connected to this Operator.</param>
        /// <param name="exp2"> The right-hand Expression connected to this Operator.</param>
        /// <returns>A string containing the result of the operator. Could be an empty string.</returns>
        public string GetResultDataType(Expression exp1, Expression exp2)
        {
            try
            {
                // Rows are checked in declaration order and the first match wins, so the order of
                // the triples matters.
                if (_resultDataTypes.Length == 0)
                    return string.Empty;
                bool exp1IsEmpty = Expression.IsEmpty(exp1);
                bool exp2IsEmpty = Expression.IsEmpty(exp2);
                // With both sides empty the first row's result is used; for Less that gives bool.
                if (exp1IsEmpty && exp2IsEmpty)
                    return _resultDataTypes[0];
                // At least one side is non-empty here, but BaseDataType is read from both before
                // it is known which one is empty.
                string dataType1 = exp1.BaseDataType;
                string dataType2 = exp2.BaseDataType;
                if(exp1IsEmpty)
                {
                    for(int i = 0; i<_operand2DataTypes.Length; i++)
                    {
                        // When only the right side is known, match on it alone; an empty table
                        // entry matches any type.
                        if(_operand2DataTypes[i] == dataType2 || _operand2DataTypes[i] == string.Empty)
                            return _resultDataTypes[i];
                    }
                }
                else if(exp2IsEmpty)
                {
                    for(int i = 0; i<_operand1DataTypes.Length; i++)
                    {
                        if(_operand1DataTypes[i] == dataType1 || _operand1DataTypes[i] == string.Empty)
                            return _resultDataTypes[i];
                    }
                }
                else
                {
                    for(int i = 0; i<_operand1DataTypes.Length; i++)
                    {
                        // A wildcard row needs both operands of the same type; for Equal, num =
                        // num gives bool, while num = string gives an empty string.
                        if((_operand1DataTypes[i] == dataType1 &&
                            _operand2DataTypes[i] == dataType2)
                            ||
                            (_operand1DataTypes[i] == string.Empty &&
                            _operand2DataTypes[i] == string.Empty &&
                            dataType1 == dataType2))
                            return _resultDataTypes[i];
                    }
                }
                // An empty string means no row fits the operand types.
                return string.Empty;
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "GetResultDataType", e);
            }
            // Also reached after an error has been reported, so callers treat an empty string as
            // no result type.
            return string.Empty;
        }
        /// <summary>
        /// Check that the datatype is a valid target of this expression.
        /// Conformation is done against only the resultDataTypes of this operator.
        /// </summary>
        /// <param name="dataType">The datatype to check.</param>
        /// <returns>True if the datatype is valid, false otherwise.</returns>
        public bool IsValidDataType(string dataType)
        {
            try
            {
                // Only result types are compared; operands are not checked, so any comparison
                // operator accepts bool.
                foreach (string resDataType in _resultDataTypes)
                {
                    if (resDataType == dataType)
                        return true;
                }
            }
            catch(Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "IsValidDataType", e);
            }
            return false;
        }
        //
        // Override method from Atom
        public override string ToString(bool largeText)
        {
            return _text;
        }
        /// <summary>
        /// Static method that takes a character and returns a new operator created from it. Accepts
        /// the characters corresponding to the static operators defined in Operator.
        /// </summary>
        /// <param name="opchar">The character of the operator. Same as the characters used in TPU.</param>
        /// <returns>A new operator of the wanted type.</returns>
        internal static Operator CreateFromChar(char opchar)
        {
            try
            {
                // Characters without a case, including ones that are not operators, give null.
                switch(opchar)
                {
                        // General Operators
                    case '+':
                        return Operator.Add;
                    case '-':
                        return Operator.Sub;
                    case '/':
                        return Operator.Div;
                    case '*':
                        return Operator.Mult;
                        // Boolean Operators
                    case '=':
                        return Operator.Equal;
                    case '<':
                        return Operator.Less;
                    case '>':
                        return Operator.Greater;
                }
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateFromChar", e);
            }
            return null;
        }
        /// <summary>
        /// Static method that takes a string returns a new operator create from the string. Accepts
        /// the text corresponding to the static operators defined in Operator.
        /// </summary>
        /// <param name="text">The text of the operator. Same as the characters used in TPU</param>
        /// <returns>A new operator of the wanted type.</returns>
        public static Operator CreateFromText(string text)
        {
            try
            {
                // Single-character text is handled by CreateFromChar, which routes "<", ">" and
                // "=" before the multi-character cases.
                if (text.Length == 1)
                {
                    return CreateFromChar(text[0]);
                }
                // Matching is case-sensitive, so "and" gives null while "AND" gives the AND
                // operator.
                switch (text)
                {
                    case "<=":
                        return Operator.LessEqual;
                    case "<>":
                        return Operator.NotEqual;
                    case ">=":
                        return Operator.GreaterEqual;
                    case "DIV":
                        return Operator.DIV;
                    case "MOD":
                        return Operator.MOD;
                    case "AND":
                        return Operator.AND;
                    case "OR":
                        return Operator.OR;
                    case "XOR":
                        return Operator.XOR;
                }
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateFromText", e);
            }
            return null;
        }
        /// <summary>
        /// Returns an operator depending on the input dataType.
        /// </summary>
        /// <remarks>
        /// TPU Use the operator corresponding the following data types for the following
        /// arguments. Adding or subtracting my NUM or DNUM will be all right, but they will give a syntax
        /// warning when connect.
        /// POS, ORIENT : MULT [All combinations] (Cross product)
        /// NUM, DNUM: ADD
        /// POS: MULT (POS -> NUM) , MULT (NUM -> POS)
        /// BOOL: AND <all combinations>.
        /// </remarks>
        /// <param name="dataType">The datatype that the return value should be able operate upon.
        /// </param>
        /// <returns>The the operator need for operation on the inputted datatpye.</returns>
        public static Operator CreateNew(string dataType)
        {
            try
            {
                // orient and pos get Mult and bool gets AND; every other type, including unknown
                // ones, falls back to Add.
                switch (dataType)
                {
                    case "orient":
                    case POS_STR:
                        return Operator.Mult;
                    case BOOL_STR:
                        return Operator.AND;
                    default:
                        return Operator.Add;
                }
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateNew", e);
            }
            return null;
        }
        /// <summary>
        /// Returns all operators.
        /// </summary>
        /// <param name="dataType">The data type the operators should work with.</param>
        /// <returns>An array with all the static operators.</returns>
        public static Operator[] GetOperators(string dataType)
        {
            try
            {
                // Please do not change anything here unless you also check the callers 
                // in SE and TC.

                ArrayList al = new ArrayList();
                Operator op;
                // The dataType argument is not used; the full list is always returned.
                foreach (string opstring in OPS_STRING)
                {
                    op = CreateFromText(opstring);
                    al.Add(op);
                }
                foreach (char c in OPS_CHAR)
                {
                    op = CreateFromChar(c);
                    al.Add(op);
                }
                return (Operator[])al.ToArray(typeof(Operator));
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "GetOperators", e);
            }
            // On an error the caller receives an empty array, never null.
            return new Operator[]{};
        }
        /// <summary>
        /// Static method to create the special DotOperator used in Extended Expressions. The
        /// result from this operator, will also be an expression. This function will only be
        /// called from System Defined Expression so the types will be known from the beginning.
        /// </summary>
        /// <param name="leftDataType">DataType for needed on the left hand side.</param>
        /// <param name="rightDataType">DataType for needed on right hand side.</param>
        /// <param name="resultDataType">DataType of the result.</param>
        public static Operator CreateDotOperator(string leftDataType,
            string rightDataType,
            string resultDataType)
        {
            try
            {
                // Priority 5 makes the dot operator bind tighter than any other.
                return new Operator(".", 5, leftDataType, rightDataType, resultDataType);
            }
            catch (DRAVEVIO.Robotics.GeneralException ge)
            {
                // GeneralException is rethrown through ExceptionHelp, while any other exception is
                // only reported and the method returns null.
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException("ExpressionCommon.cs", "CreateDotOperator", ge);
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateDotOperator", e);
            }
            return null;
        }
    }
}
