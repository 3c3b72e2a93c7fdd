/*
 * Models one editable expression as a tree for a RAPID-style program editor. A leaf Expression
 * holds its text, a displayed data type, a base data type used for checks, and an optional prefix
 * sign. StarExpression shows a robot or joint target as "*" or as its full target text.
 * ExpressionCollection keeps a sequence of operands joined by operators and works out the
 * sequence's result type by reducing the highest-priority operator first, caching the answer until
 * a mutation clears it. Children point back to their owner through _parent, and Hint and
 * ExpectedDataType read that link to ask a parent Function for parameter types. Most members
 * report failures through ExceptionHelp.GenerateException and then return a default such as empty,
 * null, 0 or false.
 */
using System;
using System.Collections;
using System.Text;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	#region Expression
	/// <summary>
	/// A leaf operand: text plus two data types. The sign lives apart from the text and is only
	/// prefixed when the expression is formatted.
	/// </summary>
	internal class Expression : Atom
	{
		/// <summary>
		/// Placeholder texts for an unfilled slot. IsEmpty and Hint test only EMPTYEXP_STR, not
		/// EMPTYVAR_STR.
		/// </summary>
		public const string EMPTYEXP_STR = "<EXP>";
		public const string EMPTYVAR_STR = "<VAR>";

		public const string ANYTYPE_STR = "RAPID/ANYTYPE#";
		public const string ANYTYPE_DEF = "ANYTYPE#";

		#region fields
		/// <summary>
		/// _dataType is the type shown to the user through DataType and Hint; _baseDataType drives
		/// sign validity, string quoting and the default operator that ExpressionCollection
		/// creates.
		/// </summary>
		private string _dataType;
		private string _baseDataType;
		private SignStyle _explicitSign;
		/// <summary>
		/// Set only by CreateInvalidExp, and it makes Valid return false whatever the sign is.
		/// </summary>
		private bool _invalid;
		/// <summary>
		/// True for expressions built from a program symbol (CreateFromSInfo). ToString then prints
		/// a string-typed symbol as its bare name rather than as a quoted literal.
		/// </summary>
		private bool _data;
		#endregion

		#region constructors
		public Expression() : base()
		{
			_text = string.Empty;
			_dataType = string.Empty;
			_baseDataType = string.Empty;
			_invalid = false;
			_explicitSign = SignStyle.None;
			_data = false;
		}
		#endregion

		#region properties
		/// <summary>
		/// Holds the expected datatype.
		/// The datatype is what a function parameter can accept.
		/// </summary>
		public string ExpectedDataType
		{
			// When this expression is a Function argument, returns the matching parameter
			// definition's base type; otherwise, or when nothing matches, returns its own base
			// type. Errors give an empty string.
			get
			{
				try
				{
					// Array-expression parents are excluded first, so their elements never take a
					// parameter type even though the parent test would otherwise follow.
					if (!(this._parent is RapidArrayExpression) && this._parent is Function)
					{
						Function f = (Function)(this._parent);
						foreach (string param in f.ArgumentNames)
						{
							// The argument is found by equality. A match whose definition is null
							// does not stop the search, so a later parameter can still supply the
							// type.
							if (this.Equals(f.GetArgument(param)))
							{
								Function.Parameter def = f.GetParamDefinition(param);
								if (null != def)
									return def.BaseDataType;
							}
						}
					}
					return _baseDataType;
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "get_ExpectedDataType", ex);
				}
				return string.Empty;
			}
		}

		public virtual string BaseDataType => _baseDataType;

		public virtual string DataType => _dataType;

		public SignStyle ExplicitSign
		{
			get => _explicitSign;
			set => _explicitSign = value;
		}

		/// <summary>
		/// Checks that the prefix sign suits the base type. For example, "-" on a bool is invalid,
		/// "NOT" on a num is invalid, and with no sign any type passes.
		/// </summary>
		public virtual bool Valid
		{
			get
			{
				try
				{
					if (_invalid)
						return false;

					string dataType = this.BaseDataType;
					switch (_explicitSign)
					{
						case SignStyle.Plus:
						case SignStyle.Less:
							return RapidData.IsNumericRapidData(dataType) || dataType == "pos";
						case SignStyle.Not:
							return dataType == "bool";
					}

					return true;
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "Valid", ex);
				}
				return false;
			}
		}

		/// <summary>
		/// Gives the type to suggest for this slot: "num" inside an array expression, the
		/// parameter's displayed type (not its base type) for a Function argument, "any type" for
		/// the empty placeholder, and otherwise its own DataType.
		/// </summary>
		public override string Hint
		{
			get
			{
				try
				{
					if (this._parent is RapidArrayExpression)
					{
						return STR_NUM;
					}
					else if (this._parent is Function)
					{
						Function f = (Function)(this._parent);
						foreach (string param in f.ArgumentNames)
						{
							if (this.Equals(f.GetArgument(param)))
							{
								Function.Parameter def = f.GetParamDefinition(param);
								if (null != def)
									return def.DataType;
							}
						}
					}

					if (_text == EMPTYEXP_STR)
						return "any type";

					return DataType;
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "Hint", ex);
				}
				return string.Empty;
			}
		}

		public bool IsSymbol => _data;

		#endregion

		#region methods
		/// <summary>
		/// Runs after the body text is built, so the sign lands in front of quotes or parentheses.
		/// For example, text 5 with Less gives "-5", and "(a)" with Not gives "NOT (a)".
		/// </summary>
		internal void FormatText(StringBuilder sb)
		{
			try
			{
				switch (_explicitSign)
				{
					case SignStyle.Plus:
						sb.Insert(0, "+");
						break;
					case SignStyle.Less:
						sb.Insert(0, "-");
						break;
					case SignStyle.Not:
						sb.Insert(0, "NOT ");
						break;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "FormatText", ex);
			}
		}

		/// <summary>
		/// Sets both types in one call; the StarExpression factories and the type reduction in
		/// ExpressionCollection use it.
		/// </summary>
		internal void SetDataType(string dataType, string baseDataType)
		{
			_dataType = dataType;
			_baseDataType = baseDataType;
		}

		/// <summary>
		/// Return whether the atom, not null, is an empty Expression.
		/// </summary>
		/// <param name="at"></param>
		/// <returns>false for null value</returns>
		public static bool IsEmpty(Atom at)
		{
			bool isEmpty = false;
			try
			{
				if (at is Expression exp && exp.Text == Expression.EMPTYEXP_STR && exp.ExplicitSign == SignStyle.None)
					isEmpty = true;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs", "IsEmpty", ex);
			}
			return isEmpty;
		}
		#endregion

		#region overrides
		/// <summary>
		/// largeText does not change the output of a leaf. A string literal with text abc becomes
		/// "\"abc\""; the sign is then added in front.
		/// </summary>
		public override string ToString(bool largeText)
		{
			string res = string.Empty;
			try
			{
				StringBuilder sb = new StringBuilder();
				if ((_baseDataType == "string") && (!_data))
				{
					sb.Append(string.Format(@"""{0}""", _text));
				}
				else
				{
					sb.Append(_text);
				}
				this.FormatText(sb);
				res = sb.ToString();
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ToString", ex);
			}
			return res;
		}
		#endregion

		#region statics
		/// <summary>
		/// temp class which will treated (as a variable) by a line of expressions
		/// </summary>
		/// <returns></returns>
		public static Expression CreateEmpty()
		{
			Expression exp = null;
			try
			{
				exp = new Expression();
				exp._text = EMPTYEXP_STR;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateEmpty", ex);
			}
			return exp;
		}

		public static Expression CreateEmptyVAR()
		{
			Expression exp = null;
			try
			{
				exp = new Expression();
				exp._text = EMPTYVAR_STR;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateEmptyVAR", ex);
			}
			return exp;
		}

		/// <summary>
		/// A negative value is split into its magnitude and a Less sign. For example, -5 gives text
		/// "5", sign Less, type "num", and ToString prints "-5". A value of 1e39 exceeds NUM_MAX
		/// and becomes "dnum".
		/// </summary>
		public static Expression CreateFromNum(double num)
		{
			Expression exp = null;
			try
			{
				exp = new Expression();
				if (num < 0)
				{
					exp._explicitSign = SignStyle.Less;
					num *= -1;
				}
				// Formats with the parser's shared number format, so the decimal separator does
				// not depend on the current culture.
				exp._text = num.ToString(ExpressionParser._nfi);
				exp._dataType = NumDataType(num, false);
				exp._baseDataType = exp._dataType;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateFromNum", ex);
			}
			return exp;
		}

		/// <summary>
		/// Keeps the caller's literal text, such as a prefixed form like "0x1F", instead of
		/// reformatting it. An expected type of "dnum" is forced; any other expected type is
		/// ignored and the type comes from the value's range.
		/// </summary>
		public static Expression CreateFromNum(double num, string strNum, string expDatatype)
		{
			Expression exp = null;
			try
			{
				exp = new Expression();
				if (num < 0)
				{
					exp._explicitSign = SignStyle.Less;
					num *= -1;
				}
				exp._text = strNum;
				bool dataTypeChecked = false;

				if (!String.IsNullOrEmpty(expDatatype) && expDatatype == STR_DNUM)
				{
					exp._dataType = expDatatype;
					exp._baseDataType = expDatatype;
					dataTypeChecked = true;
				}

				if (!dataTypeChecked)
				{
					exp._dataType = NumDataType(num, IsPrefixed(strNum));
					exp._baseDataType = exp._dataType;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateFromNum", ex);
			}
			return exp;
		}

		/// <summary>
		/// True when the literal starts with '0' followed by b, o, d or x in either case. "0x1F"
		/// gives true, while "0.5" and "0" give false. Any error also gives false.
		/// </summary>
		private static bool IsPrefixed(string strNum)
		{
			bool isPrefixed = false;
			try
			{
				if (!String.IsNullOrEmpty(strNum) && strNum[0] == '0' && strNum.Length > 1)
				{
					switch (strNum[1].ToString().ToLower())
					{
						case "b":
						case "o":
						case "d":
						case "x":
							isPrefixed = true;
							break;
						default:
							isPrefixed = false;
							break;
					}
				}
			}
			catch
			{
				isPrefixed = false;
			}
			return isPrefixed;
		}

		/// <summary>
		/// Prefixed literals are checked against the integer limits and others against the float
		/// limits. For example, 16777216 written in hex exceeds NUM_MAX_INT and becomes "dnum",
		/// while the same value in decimal stays "num".
		/// </summary>
		static private string NumDataType(double num, bool bFixedInteger)
		{
			string dt = STR_NUM;

			try
			{
				if (bFixedInteger)
				{
					if (num < NUM_MIN_INT || num > NUM_MAX_INT)
						dt = STR_DNUM;
				}
				else
				{
					if (num < NUM_MIN || num > NUM_MAX)
						dt = STR_DNUM;
				}
			}
			catch
			{
				dt = STR_NUM;
			}

			return dt;
		}

		/// <summary>
		/// _data stays false, so ToString wraps this text in double quotes.
		/// </summary>
		public static Expression CreateFromText(string text)
		{
			Expression exp = null;
			try
			{
				exp = new Expression();
				exp._text = text;
				exp._dataType = "string";
				exp._baseDataType = "string";
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateFromText", ex);
			}
			return exp;
		}

		/// <summary>
		/// Text is stored as given with type bool; the flag argument is not read.
		/// </summary>
		public static Expression CreateFromBool(bool flag, string text)
		{
			Expression exp = null;
			try
			{
				exp = new Expression();
				exp._text = text;
				exp._dataType = "bool";
				exp._baseDataType = "bool";
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateFromBool", ex);
			}
			return exp;
		}

		/// <summary>
		/// Uses the symbol's name as its text and its declared type as DataType. The base type
		/// comes from the parser, which resolves it from the type name and URL. GeneralException is
		/// rethrown; other failures are reported and the partly built expression is returned.
		/// </summary>
		public static Expression CreateFromSInfo(ExpressionParser eParser, RobSymbolDynamic sInfo)
		{
			Expression exp = null;
			try
			{
				exp = new Expression();
				exp._text = sInfo.Name;
				exp._dataType = sInfo.NameOfDataType;
				exp._baseDataType = eParser.GetBaseDataType(sInfo.NameOfDataType, sInfo.UrlOfDataType);
				exp._data = true;
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException("ExpressionCommon.cs", "CreateFromSInfo", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateFromSInfo", ex);
			}
			return exp;
		}

		/// <summary>
		/// Keeps the user's text for display while Valid reports false; both types stay empty.
		/// </summary>
		public static Expression CreateInvalidExp(string text)
		{
			Expression exp = null;
			try
			{
				exp = new Expression();
				exp._text = text;
				exp._invalid = true;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateInvalidExp", ex);
			}
			return exp;
		}
		#endregion

		/// <summary>
		/// Resets the types and sign, then lets the Atom base clear the rest.
		/// </summary>
		public override void Clear()
		{
			try
			{
				this._dataType = string.Empty;
				this._baseDataType = string.Empty;
				this._explicitSign = SignStyle.None;
				base.Clear();
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Clear", ex);
			}
		}

		/// <summary>
		/// NumDataType applies the float limits to literals without a prefix and the integer limits
		/// to prefixed ones.
		/// </summary>
		public static float NUM_MAX = 3.40282347E+38f;
		public static float NUM_MIN = -3.40282347E+38f;
		public static double DNUM_MAX = 1.7976931348623157E+308;
		public static double DNUM_MIN = -1.7976931348623157E+308;

		public static int NUM_MAX_INT = 8388608;
		public static int NUM_MIN_INT = -8388607;
		public static long DNUM_MAX_INT = 4503599627370496;
		public static long DNUM_MIN_INT = -4503599627370496;

		/// <summary>
		/// Type names compared by value; CreateFromNum tests the expected type against STR_DNUM.
		/// </summary>
		public static string STR_NUM = "num";
		public static string STR_DNUM = "dnum";

		#region enums
		/// <summary>
		/// None is the constructor default. Less prints as "-".
		/// </summary>
		public enum SignStyle
		{
			Plus,
			Less,
			Not,
			None
		}
		#endregion
	}
	#endregion

	#region StarExpression
	/// <summary>
	/// Stands for a target position: it prints "*" normally and the stored target text when large
	/// text is requested.
	/// </summary>
	internal class StarExpression : Expression
	{
		#region fields
		private string _targetText;
		#endregion

		#region constructors
		public StarExpression()
		{
			_targetText = string.Empty;
		}
		#endregion

		#region statics
		/// <summary>
		/// Both types are robtarget. Only the displayed text is "*"; the full target text is kept
		/// for the large form.
		/// </summary>
		public static StarExpression CreateRobTargetFromPosition(string targetText)
		{
			StarExpression exp = null;
			try
			{
				exp = new StarExpression();
				exp.SetDataType("robtarget", "robtarget");
				exp._targetText = targetText;
				exp._text = @"*";
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateRobTargetFromPosition", ex);
			}
			return exp;
		}

		public static StarExpression CreateJointTargetFromPosition(string targetText)
		{
			StarExpression exp = null;
			try
			{
				exp = new StarExpression();
				exp.SetDataType("jointtarget", "jointtarget");
				exp._targetText = targetText;
				exp._text = @"*";
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs", "CreateJointTargetFromPosition", ex);
			}
			return exp;
		}
		#endregion

		#region overrides
		/// <summary>
		/// Chooses target text or "*" by largeText, never quotes, and still applies any sign.
		/// </summary>
		public override string ToString(bool largeText)
		{
			string res = string.Empty;
			try
			{
				StringBuilder sb = new StringBuilder();
				if (largeText == true)
				{
					sb.Append(_targetText);
				}
				else
				{
					sb.Append(_text);
				}
				this.FormatText(sb);
				res = sb.ToString();
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ToString", ex);
			}
			return res;
		}
		#endregion
	}
	#endregion

	#region ExpressionCollection
	/// <summary>
	/// Holds operands e0 op0 e1 op1 e2 and so on, where _ops[i] joins _exps[i] and _exps[i+1]. The
	/// collection is well formed only when the operator count is one less than the operand count.
	/// </summary>
	internal class ExpressionCollection : Expression
	{
		#region fields
		private ArrayList _exps;
		private ArrayList _ops;
		/// <summary>
		/// An empty string means the type is not yet known. An invalid or failed reduction also
		/// yields empty, so it is computed again on the next read.
		/// </summary>
		private string _dataTypeCache;
		protected bool _parenthesis;
		#endregion

		#region constructors
		/// <summary>
		/// Wraps a single operand and makes this collection its parent.
		/// </summary>
		public ExpressionCollection(Expression exp) : this()
		{
			_exps.Add(exp);
			exp._parent = this;
		}

		public ExpressionCollection() : base()
		{
			_exps = new ArrayList();
			_ops = new ArrayList();
			_parenthesis = false;
			_dataTypeCache = string.Empty;
		}
		#endregion

		#region properties
		public bool Parenthesis
		{
			get => _parenthesis;
			// The value is stored first; if a sign is also set, CheckObjModel then reports an
			// error but the flag stays set.
			set
			{
				try
				{
					_parenthesis = value;
					CheckObjModel();
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "set_Parenthesis", ex);
				}
			}
		}

		public int Count => _exps.Count;

		/// <summary>
		/// Computed on first read and reused until Insert, ReplaceExp, ReplaceOp, RemoveAt or Clear
		/// empties the cache.
		/// </summary>
		public override string BaseDataType
		{
			get
			{
				try
				{
					if (_dataTypeCache == string.Empty)
					{
						_dataTypeCache = ValidDataType();
					}
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "BaseDataType", ex);
				}
				return _dataTypeCache;
			}
		}

		public override string DataType => BaseDataType;

		/// <summary>
		/// Checks only the count invariant, not the children or the sign. An empty collection gives
		/// -1 against 0, so it is invalid.
		/// </summary>
		public override bool Valid
		{
			get
			{
				bool valid = true;
				try
				{
					if ((_exps.Count - 1) != _ops.Count)
					{
						valid = false;
					}
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "get_Valid", ex);
				}
				return valid;
			}
		}
		#endregion

		#region private methods
		private void CheckObjModel()
		{
			try
			{
				if (Parenthesis && (ExplicitSign != SignStyle.None))
				{
					throw new InvalidOperationException(@"Expression with parenthesis could not have more than one Expression in the sequence");
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CheckObjModel", ex);
			}
		}

		/// <summary>
		/// Uses strict greater-than, so among equal priorities the leftmost wins, which gives
		/// left-to-right evaluation. An empty list returns -1.
		/// </summary>
		private int GetHighOp(ArrayList ops)
		{
			int curHighP = -1;
			int curHighI = -1;
			try
			{
				for (int i = 0; i < ops.Count; i++)
				{
					int cp = ((Operator)(ops[i])).Priority;
					if (cp > curHighP)
					{
						curHighI = i;
						curHighP = cp;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetHighOp", ex);
			}
			return curHighI;
		}

		/// <summary>
		/// Finds the leftmost operator with the lowest priority, treating -1 as "none seen yet".
		/// </summary>
		private int GetLowestOp(ArrayList ops)
		{
			int curLowestP = -1;
			int curLowestI = -1;
			try
			{
				for (int i = 0; i < ops.Count; i++)
				{
					int cp = ((Operator)(ops[i])).Priority;
					if ((cp < curLowestP) || (curLowestP == -1))
					{
						curLowestI = i;
						curLowestP = cp;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetLowestOp", ex);
			}
			return curLowestI;
		}

		/// <summary>
		/// Reduces shallow copies of the lists. For example, with a + b * c and * above +, index 1
		/// is chosen; b, c and * are replaced by a temporary operand typed as
		/// op.GetResultDataType(b, c). Then a + temp reduces at index 0, and the last result type
		/// is returned.
		/// </summary>
		private string ValidDataType()
		{
			string dataType = string.Empty;
			try
			{
				if (this.Valid == false)
				{
					return string.Empty;
				}
				else if (_exps.Count == 1)
				{
					return ((Expression)(_exps[0])).BaseDataType;
				}
				else
				{
					// We must check priority from one expression collection
					ArrayList ops = new ArrayList(_ops);
					// cloning of expressions, not properly just creating a new reference
					ArrayList exps = new ArrayList(_exps);

					do
					{
						int highIndex = 0;
						// With exactly two operands only one operator is left, so index 0 is used
						// without searching.
						if (exps.Count > 2)
						{
							highIndex = this.GetHighOp(ops);
						}
						Expression leftExp = (Expression)exps[highIndex];
						Expression rightExp = (Expression)exps[highIndex + 1];
						Operator op = (Operator)ops[highIndex];

						exps.RemoveAt(highIndex);
						exps.RemoveAt(highIndex);
						ops.RemoveAt(highIndex);

						dataType = op.GetResultDataType(leftExp, rightExp);
						if (exps.Count > 0)
						{
							// The temporary operand carries only the intermediate type, so the
							// next operator sees it like a real operand and the real children are
							// never changed.
							leftExp = new Expression();
							leftExp.SetDataType(dataType, dataType);
							exps.Insert(highIndex, leftExp);
						}
					}
					while (exps.Count > 0);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ValidDataType", ex);
			}
			return dataType;
		}
		#endregion

		#region public methods

		/// <summary>
		/// Puts the operand at index and the operator at index-1, or at 0 when index is 0. For
		/// example, inserting x at 0 into [a] gives [x, a] with the operator joining them. Add
		/// avoids this path on an empty collection, where it would leave one operator too many.
		/// </summary>
		private void Insert(int index, Operator op, Expression exp)
		{
			try
			{
				if (op == null)
					throw new ArgumentNullException(nameof(op));
				if (exp == null)
					throw new ArgumentNullException(nameof(exp));

				_exps.Insert(index, exp);
				index--;
				if (index < 0)
				{
					index = 0;
				}
				_ops.Insert(index, op);
				exp._parent = this;
				op._parent = this;
				_dataTypeCache = string.Empty;
				CheckObjModel();
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Insert", ex);
			}
		}

		/// <summary>
		/// Used by parser only. Objects model is invalid if you called this method to replace Atoms directly.
		/// </summary>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		internal void ReplaceExp(Expression oldValue, Expression newValue)
		{
			try
			{
				int oldIndex = _exps.IndexOf(oldValue);
				if (oldIndex != -1)
				{
					oldValue._parent = null;
					newValue._parent = this;
					_exps[oldIndex] = newValue;
					_dataTypeCache = string.Empty;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ReplaceExp", ex);
			}
		}

		/// <summary>
		/// Used by parser only. Objects model is invalid if you called this method to replace Atoms directly.
		/// </summary>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		internal void ReplaceOp(Operator oldValue, Operator newValue)
		{
			try
			{
				int oldIndex = _ops.IndexOf(oldValue);
				if (oldIndex != -1)
				{
					oldValue._parent = null;
					newValue._parent = this;
					_ops[oldIndex] = newValue;
					_dataTypeCache = string.Empty;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ReplaceOp", ex);
			}
		}

		/// <summary>
		/// The first operand needs no operator and returns 1. Later ones get a default operator
		/// built from the new operand's base type, and the new count is returned; 0 means an error
		/// was reported.
		/// </summary>
		public int Add(Expression exp)
		{
			try
			{
				if (_exps.Count == 0)
				{
					_exps.Add(exp);
					exp._parent = this;
					return 1;
				}
				else
				{
					return this.Add(Operator.CreateNew(exp.BaseDataType), exp);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Add", ex);
			}
			return 0;
		}

		/// <summary>
		/// Appends, so the operator joins the old last operand and exp.
		/// </summary>
		public int Add(Operator op, Expression exp)
		{
			try
			{
				this.Insert(_exps.Count, op, exp);
				return _exps.Count;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Add", ex);
			}
			return 0;
		}

		/// <summary>
		/// The default operator comes from the preceding operand's base type, or at index 0 from
		/// this collection's own computed type.
		/// </summary>
		public void Insert(int index, Expression exp)
		{
			try
			{
				this.Insert(index, Operator.CreateNew((index > 0 ? this.GetExpression(index - 1) : this).BaseDataType), exp);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Insert", ex);
			}
		}

		/// <summary>
		/// index must be the one of expression, not the operator
		/// </summary>
		/// <param name="index"></param>
		public void RemoveAt(int index)
		{
			try
			{
				if (index >= _exps.Count)
				{
					throw new IndexOutOfRangeException();
				}

				((Expression)(_exps[index]))._parent = null;
				_exps.RemoveAt(index);
				// Removing the last remaining operand leaves no operator to drop.
				if (_exps.Count != 0)
				{
					if (index != 0)
					{
						index--;
					}
					((Operator)(_ops[index]))._parent = null;
					_ops.RemoveAt(index);
				}
				_dataTypeCache = string.Empty;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "RemoveAt", ex);
			}
		}

		public void Remove(Expression exp)
		{
			try
			{
				int index = _exps.IndexOf(exp);
				if (index != -1)
				{
					this.RemoveAt(index);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Remove", ex);
			}
		}

		/// <summary>
		/// Removing operand i+1 takes the operator before it, which is ops[i], so the operator and
		/// its right-hand operand go together.
		/// </summary>
		public void RemoveOp(Operator op)
		{
			try
			{
				int index = _ops.IndexOf(op);
				if (index != -1)
				{
					this.RemoveAt(index + 1);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "RemoveOp", ex);
			}
		}

		public int IndexOf(Expression exp)
		{
			try
			{
				return _exps.IndexOf(exp);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "IndexOf", ex);
			}
			return -1;
		}

		public int IndexOfOp(Operator op)
		{
			try
			{
				return _ops.IndexOf(op);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "IndexOfOp", ex);
			}
			return -1;
		}

		public Expression GetExpression(int index)
		{
			try
			{
				return (Expression)_exps[index];
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetExpression", ex);
			}

			return null;
		}

		/// <summary>
		/// index is an operand index. Operand 0 has no operator, so the list lookup fails, the
		/// error is reported, and null is returned.
		/// </summary>
		public Operator GetOperatorOfExpression(int index)
		{
			try
			{
				return (Operator)_ops[index - 1];
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetOperatorOfExpression", ex);
			}

			return null;
		}
		#endregion

		#region overrides
		/// <summary>
		/// Joins items with single spaces, such as "a + b * c". Children are appended through their
		/// parameterless ToString, so largeText is not passed down.
		/// </summary>
		public override string ToString(bool largeText)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < _exps.Count; i++)
				{
					if (i != 0)
					{
						sb.Append(@" ");
						sb.Append(_ops[i - 1]);
						sb.Append(@" ");
					}
					sb.Append(_exps[i]);
				}
				// Brackets are written in both forms, so a sign or an enclosing operator still
				// applies to the whole group.
				if (_parenthesis)
				{
					sb.Insert(0, @"(");
					sb.Append(@")");
				}
				this.FormatText(sb);
				return sb.ToString();
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ToString", ex);
			}
			return string.Empty;
		}
		#endregion

		/// <summary>
		/// Clears every child before emptying both lists, then resets parentheses, the cache and
		/// the inherited state.
		/// </summary>
		public override void Clear()
		{
			try
			{
				foreach (Expression exp in _exps)
				{
					exp.Clear();
				}
				foreach (Operator op in _ops)
				{
					op.Clear();
				}
				this._exps.Clear();
				this._ops.Clear();
				this._parenthesis = false;
				this._dataTypeCache = string.Empty;
				base.Clear();
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Clear", ex);
			}
		}
	}
	#endregion
}
