/*
 * Builds the expression-tree nodes for RAPID function calls, array accesses and dotted record
 * accesses, and renders them as text or hints. Function gets its parameter definitions from the
 * routine's symbol data through the ExpressionParser and caches them by function name. It stores
 * arguments by name in one of two tables, required or optional, and keeps a list of names in
 * insertion order for rendering. Valid checks those arguments against the parameters.
 * RapidArrayExpression reuses this argument storage for index expressions written in braces.
 * RapidRecordComponent and RapidRecordExpression model component chains, and a component finds its
 * record by walking up the _parent links. Errors pass through ExceptionHelp, and each member
 * returns a fallback value (false, null or an empty string) after its catch block.
 */
using System;
using System.Collections;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Data;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// An instruction or a function e.g. Set, Add, Absolute, Pow, Acos, ...
	/// </summary>
	internal class Function : Expression
	{
		/// <summary>
		/// Arguments that were not added as optional, keyed by the possibly renamed argument name;
		/// GetArgument looks here before looking in _argsOpt.
		/// </summary>
		private Hashtable _args		 = null;
		private Hashtable _argsOpt	 = null;
		/// <summary>
		/// Every argument name in the order it was added; ToString, Clear and the Valid checks
		/// iterate this list, not the hashtables.
		/// </summary>
		private ArrayList _argsNames = null;

		/// <summary>
		/// Stays empty until SetRapidParams runs, so until then Valid fails as soon as any argument
		/// exists, because the argument count exceeds the parameter count.
		/// </summary>
		private Parameter[] _params = null;
		internal float _width		 = 0f;
		/// <summary>
		/// Default constructor. The instance will not be valid!
		/// </summary>
		public Function() : base()
		{
			_args			 = new Hashtable();
			_argsOpt		 = new Hashtable();
			_argsNames		 = new ArrayList();
			_params			 = new Parameter[0];
			_width			 = 0f;
		}

		public ArrayList ArgumentNames
		{
			get {return this._argsNames;}
		}

		/// <summary>
		/// Returns True if this function is valid.
		/// </summary>
		public override bool Valid
		{
			get 
			{
				try
				{
					int nCheck					  = 0;
					// Only arguments that a parameter consumes get a true slot in check; any
					// argument left unmatched keeps false and makes the function invalid.
					if (base.Valid == false)
						return false;

					// A call with more arguments than the routine has parameters can never be
					// valid.
					if (_argsNames.Count > _params.Length)
						return false;					
					
					// One slot per argument. Example: required param x is filled and there is one
					// extra argument "?Bad1_x"; check[0] becomes true, check[1] stays false, so
					// Valid is false.
					bool[] check = new bool[_argsNames.Count];
				
					foreach (Parameter param in _params)
					{
						Expression arg			  = GetArgument(param.Name);
						if (param.Required == true)
						{
							// A required parameter is compared against the argument's
							// ExpectedDataType, while optional ones below compare against
							// BaseDataType.
							if (arg == null || param.BaseDataType != arg.ExpectedDataType)
							{
								return false;
							}
							else if (nCheck < check.Length)
							{
								check[nCheck++]   = true;
							}
						}
						else if (arg != null && nCheck < check.Length)
						{
							// A switch parameter carries no value, so its argument counts as
							// matching only when its base data type is empty.
							if (param.DataType == "switch")
								check[nCheck++]	  = (arg.BaseDataType == string.Empty); //it isnt type num
							else							
								check[nCheck++]   = param.BaseDataType == arg.BaseDataType;	
						}
					}

					foreach (bool b in check)
					{
						if (b == false)
							return false;
					}
					return true;
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this,"get_Valid",e);
				}
				return false;
			}

		}//end get Valid

		public string Name
		{
			get {return _text;}
		}

		public virtual char OpenChar
		{
			get {return '(';}
		}
		public virtual char CloseChar
		{
			get {return ')';}
		}

		/// <summary>
		/// Returns the parameters for this function.
		/// </summary>
		public Parameter[] Parameters
		{
			get {return _params;}
		}

		/// <summary>
		/// Returns a String that represents this Expression e.g. "Add(mod,1)".
		/// Can be use as a toolTip to hint the user how to use this function.
		/// </summary>
		public override string Hint
		{
			get
			{
				try
				{
					//to avoid that the array {} become a function
					if (this is RapidArrayExpression)
						return base.Hint;

					System.Text.StringBuilder sb = new System.Text.StringBuilder(this._text);
					sb.Append(this.OpenChar);
				
					// Counts only required parameters, so commas separate required ones, while
					// optional ones are glued on with a backslash.
					int nRequired = 0;
					foreach (Parameter param in _params)
					{
						// Optional parameter?
						if (param.Required == false)
						{
							// Optional parameters render as "\Name:=type", and switches as just
							// "\Name". Example: required x of type num plus optional switch Sw
							// gives "Set([x:=]num\Sw)".
							sb.Append("\\");
							sb.Append(param.Name);
							if (param.DataType != "switch")
							{
								sb.Append(":=");
								sb.Append(param.DataType);							
							}
						}
						else
						{						
							if (nRequired++ != 0)
								sb.Append(",");
							sb.Append("[");
							sb.Append(param.Name);
							sb.Append(":=]");
							sb.Append(param.DataType);
						}
					}		
					sb.Append(this.CloseChar);
					return sb.ToString();
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this,"get_Hint",e);
				}
				return string.Empty;
			}
		}//end get Hint


		private string GenerateUniqueName(string argName)
		{
			//trasform bad named parameters e.g. AbiVector_t1
			//in unique name beginning with ? (widh ? not find no parameter)
			//and add a no according to argNames.Count e.g. ?Bad3_t1
			try
			{
				// An empty name becomes "?Bad<count>_" so it cannot clash with a real parameter
				// name, which never begins with '?'.
				if (argName == string.Empty)
					argName = string.Format("?Bad{0}_{1}",_argsNames.Count, argName);

				foreach (string s in _argsNames)
				{
					if (s == argName)
					{
						// Duplicate example: with "x" already present and one name in the list,
						// adding "x" again gives "?Bad1_x"; ToString later prints only the part
						// after the first '_'.
						return string.Format("?Bad{0}_{1}",_argsNames.Count,argName);
					}
				}
				return argName;
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"GenerateUniqueName",e);
			}
			return string.Empty;
		}

		private void SetRapidParams(ExpressionParser eParser,SymbolInfo[] parameters)
		{		
			try
			{					
				// Cache key shared by every Function with the same name, so parameter symbols are
				// fetched from the robot server only once per parser.
				string key = string.Format("Function.{0}", this.Name);
				if (eParser._dataTypes.ContainsKey(key))
				{
					_params = (Parameter[])eParser._dataTypes[key];
				}
				else
				{
					// Filled from the end. Example: symbols [a,b,c] give _params [c,b,a].
					_params = new Parameter[parameters.Length];
								
					int i = _params.Length - 1;
					foreach (SymbolInfo psi in parameters)
					{  
						SymbolData sData	= eParser._rServer.GetSymbolProperties(psi.SymbolUrl);
						_params[i--] = new Parameter(eParser,psi, sData);
					}
			
					//check if for all parameters informations was founded
					foreach (Parameter prm in _params)
					{
						//this is an exceptionthrew because: 
						//1. not ever calling contest
						//2. if not founded something is wrong!
						//e.g. NonExistFunction() will not fail her because function was not founded by RAPID!
						//but if you use e.g. Length instead of String.Length this will fail here because
						//parameter informations can't be get.
						if (prm == null)
							throw new System.ApplicationException(string.Format("Not possible to fetched information of parameters of funtion '{0}'",Name));			
					}

					// Stored only after the whole array is built, so a failed build leaves no
					// cache entry. The cached array is shared, which is why Clear assigns a new
					// array instead of changing this one.
					eParser._dataTypes.Add(key, _params);
				}
			}
			catch(GeneralException e)
			{
				// GeneralException is passed on through ReThrowException; any other exception is
				// wrapped by GenerateException.
				ExceptionHelp.ReThrowException(this, "SetRapidParams", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "SetRapidParams", e);
			}
		}//SetRapidParm

		internal void ReplaceArgument(Expression oldValue, Expression newValue)
		{
			//don't use directly
			try
			{
				// Searches the required table first, then the optional one, and replaces only the
				// first value equal to oldValue; _argsNames is untouched, so the argument keeps
				// its position. Nothing happens when there is no match.
				foreach (object key in _args.Keys)
				{
					if (_args[key].Equals(oldValue))
					{
						oldValue._parent = null;
						newValue._parent = this;
						_args[key]		 = newValue;				
						// Returns right after the assignment, so enumeration of the changed table
						// does not continue.
						return;
					}
				}

				foreach (object key in _argsOpt.Keys)
				{
					if (_argsOpt[key].Equals(oldValue))
					{
						oldValue._parent = null;
						newValue._parent = this;
						_argsOpt[key]	 = newValue;				
						return;
					}
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"ReplaceArgument",e);
			}
		}

		/// <summary>
		/// Create a new Function.
		/// </summary>
		/// <param name="eParse">the current ExpressionParser</param>
		/// <param name="sInfo">the symbolinformation of this function</param>
		public static Function CreateFromSInfo(ExpressionParser eParse, RobSymbolDynamic sInfo)
		{
			try
			{
				// _text must be set before SetRapidParams, because the cache key is built from
				// Name.
				Function func			 = new Function();
				func._text				 = sInfo.Name;
				func.SetDataType(sInfo.NameOfDataType,eParse.GetBaseDataType(sInfo.NameOfDataType,sInfo.UrlOfDataType));									
				SymbolInfo [] parameters = eParse.Module.GetRoutineParameters(sInfo.Url);
				func.SetRapidParams(eParse, parameters);
				return func;
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException("ExpressionCommon.cs","CreateFromSInfo", e);
			}catch(Exception e)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs","CreateFromSInfo", e);
			}
			return null;
		}

		public bool HasOptionalParameters(string moduleUrl)
		{
			try
			{
				// True at the first parameter that is not required; a function with no parameters
				// gives false.
				foreach (Parameter p in Parameters)
				{
					if (!p.Required)
						return true;
				}			
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "HasOptionalParameters", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "HasOptionalParameters", e);
			}
			return false;
		}

		public InstructionInfo GetFunctionInstructionInfo(string moduleUrl)
		{
			InstructionInfo instrInfo = null;
			try
			{
				instrInfo = new InstructionInfo();
				instrInfo.Name = this.Name;
				// The module is opened from the URL and disposed by the using block once the
				// parameter values are copied.
				using (Module module = new Module(ModuleInfo.CreateFromUrl(moduleUrl)))
				{	
					// A function the module does not know yields null rather than an info with no
					// parameters.
					SymbolInfo func = module.GetFunction(Name);
					if (func != null)
					{
						instrInfo.Parameters = module.GetRoutineInstrParameters(func.SymbolUrl);
						// Each instruction parameter is matched to _params by exact,
						// case-sensitive name, unlike GetParamDefinition. Parameters with no match
						// keep the values the module returned.
						foreach (InstructionParameter p in instrInfo.Parameters)
						{
							for (int i = 0; i < _params.Length; ++i)
							{
								if (_params[i].Name == p.Name)
								{
									p.Required = this._params[i].Required;
									// Visible marks an optional parameter the user actually added,
									// and only then is its argument text copied; a required
									// parameter gets a value whenever an argument exists.
									p.Visible = this.IsAddedAsOptionalArgument(p.Name);
									Expression arg = GetArgument(_params[i].Name);									
									
									if (p.Required)
									{
										// Where found any argument for this parameter?
										if (arg != null)
										{
											// Update the value
											p.Value = arg.ToString(true);
										}
									}
									else 
									{										
										if (p.Visible && arg != null)
										{
											// Update the value
											p.Value = arg.ToString(true);
										}
									}
									
									// Only the first parameter definition with that name is used.
									break;
								}
							}		
						}
					}					
					else
						return null;
				}
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetFunctionInstructionInfo", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetFunctionInstructionInfo", e);
			}
			return instrInfo;
		}

		public bool IsAddedAsOptionalArgument(string name)
		{
			try
			{
				return this._argsOpt.ContainsKey(name);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "IsAddedAsOptionalArgument", e);
			}
			return false;
		}
		/// <summary>
		/// Create a string that represent this Expression (optional parameter are glued also).
		/// </summary>
		/// <param name="largeText">true if no cut text</param>
		public override string ToString(bool largeText)
		{	
			try
			{
				// Arguments render in insertion order. Example: required x, optional switch Sw,
				// then required y give "F(x\Sw,y)", because argIndex also counts optional
				// arguments and a comma is added before every later non-optional one.
				System.Text.StringBuilder sb = new System.Text.StringBuilder(this._text);
				sb.Append(this.OpenChar);			

				int argIndex               = 0;
				foreach (string argName in _argsNames)
				{
					Expression argExp   = GetArgument(argName);				
					Parameter defParam  = GetParamDefinition(argName);
					if (_argsOpt.ContainsKey(argName))//optional args
					{
						// A renamed unmatched argument prints its original name, the text after
						// the first '_', so "?Bad1_x" shows as "\x".
						if (defParam == null && argName.StartsWith("?Bad"))
						{
							int idx = argName.IndexOf('_');
							if (idx != -1)
								sb.Append(string.Format("\\{0}",argName.Substring(idx+1)));
						}
						else					
							sb.Append(string.Format("\\{0}",argName));

						// ":=" is left out only when the definition is known to be a switch;
						// unknown optional arguments always get it.
						if (defParam == null || defParam.DataType != "switch")
							sb.Append(":=");
					}
					else
					{
						if (argIndex != 0)
							sb.Append(',');
					}
					argIndex++;
					sb.Append(argExp);				
				}
				sb.Append(this.CloseChar);
				
				FormatText(sb);

				return sb.ToString();
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"ToString",e);
			}
			return string.Empty;

		}//end ToString

		public Parameter GetParamDefinition(string name)
		{
			try
			{		
				// Trailing spaces are ignored and the compare ignores case, so "value " finds a
				// parameter named "Value". Returns null when nothing matches.
				name				= name.TrimEnd(' ');
				foreach (Parameter param in _params)
				{
					if (string.Compare(name, param.Name, true) == 0)
						return param;
				}
				return null;
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"GetParamDefinition",e);
			}
			return null;
		}

		public Expression GetArgument(string name)
		{
			try
			{
				// Returns null when the name is in neither table.
				if (_args.ContainsKey(name))	
					return (Expression)_args[name];
			
				if (_argsOpt.ContainsKey(name))	
					return (Expression)_argsOpt[name];
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"GetArgument",e);
			}
			return null;
		}

		public void AddUnexpectedArgument(string argName, Expression arg, bool optional)
		{
			try
			{
				// Renaming first means a repeated name is stored under "?Bad<count>_<name>"
				// instead of colliding with the existing key in Hashtable.Add.
				argName				 = GenerateUniqueName(argName);
				arg._parent			 = this;
				// The name list and the chosen table must stay in step; GetArgument and ToString
				// rely on each listed name having an entry.
				_argsNames.Add(argName);
				if (optional)
					_argsOpt.Add(argName, arg);
				else
					_args.Add(argName, arg);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"AddUnexpectedArgument",e);
			}
		}

		public void AddArgument(Parameter param, Expression arg, bool optional)
		{
			try
			{
				// Stored under the parameter's name; an array argument also learns how many
				// dimensions the parameter expects.
				AddUnexpectedArgument(param.Name, arg, optional);

				if (arg is RapidArrayExpression)
					((RapidArrayExpression)arg).ExpectedDimension = param.Dimension;
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"AddArgument",e);
			}
		}

		public override void Clear()
		{
			try
			{
				//clear all arguments
				foreach (string argName in _argsNames)
				{
					// Each child is cleared before the tables are emptied, while the names still
					// resolve to their arguments.
					Expression argExp = GetArgument(argName);				
					argExp.Clear();
				}
				// Assigns a new empty array rather than clearing the old one, so the array cached
				// in the parser stays intact.
				_params				 = new Parameter[0];
				_argsNames.Clear();
				_args.Clear();
				_argsOpt.Clear();
				base.Clear();
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"Clear",e);
			}
		}


		#region nested classes
		/// <summary>
		/// Wraps a parameter's SymbolInfo (name) and SymbolData (required flag, type, dimension);
		/// the base data type is resolved once, when the object is constructed.
		/// </summary>
		public class Parameter
		{
			private SymbolData _sData	 = null;
			private SymbolInfo _sInfo	 = null;
			private string _baseDataType = null;
			public Parameter(ExpressionParser eParser, SymbolInfo sInfo, SymbolData sData)
			{
				try
				{
					_sInfo			  = sInfo;
					_sData			  = sData;
					// Only GeneralException is caught and re-thrown; other exceptions propagate to
					// the caller unchanged.
					_baseDataType	  = eParser.GetBaseDataType(sData.DataType, sData.DataTypeUrl);
				}
				catch(GeneralException e)
				{
					ExceptionHelp.ReThrowException(this,"Parameter", e);
				}
			}
			public string Name
			{
				get {return _sInfo.Name;}
			}
			
			public bool Required
			{
				get {return _sData.Required;}
			}

			public string BaseDataType
			{
				get {return _baseDataType;}
			}

			public string DataType
			{
				get {return _sData.DataType;}
			}

			public int Dimension
			{
				get {return _sData.Dimension;}				
			}
		}
		#endregion
	}//end Function

	/// <summary>
	/// represent access to a rapid array
	/// </summary>
	internal class RapidArrayExpression : Function
	{
		/// <summary>
		/// One size per dimension, taken from the symbol; -1 marks a size that is not known.
		/// </summary>
		internal int[] _dimensions		= null;
		private int _expectedDimension  = 0;
		
		public RapidArrayExpression(): base()
		{
			_dimensions			 = new int[0];
			_expectedDimension	 = 0;
		}

		public int ExpectedDimension
		{
			get {return _expectedDimension;}
			// Negative values are clamped to 0.
			set {_expectedDimension = (value < 0) ? 0 : value;}
		}
		public bool ValidArgsNumber
		{
			get 
			{
				try
				{
					// Valid either with exactly one index per dimension or with no indices at all,
					// which means the whole array. Example: a 2-D array with one index gives diff
					// 1 and is invalid.
					int diff		  = _dimensions.Length - ArgumentNames.Count;
					return (diff == 0 || ArgumentNames.Count == 0);
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this,"get_ValidArgsNumber",e);				
				}
				return false;
			}
		}

		public override bool Valid
		{
			get 
			{
				try
				{
					// Does not call base.Valid; only the index count and each index having base
					// type STR_NUM matter.
					if (!this.ValidArgsNumber)
						return false;

					//check all arguments if it is nums
					foreach (string argName in ArgumentNames)
					{
						Expression arg = GetArgument(argName);
						if (arg.BaseDataType != Expression.STR_NUM)
							return false;
					}
					return true;
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this,"get_Valid",e);
				}
				return false;
			}
		}//end get valid

		public override char OpenChar
		{
			get {return '{';}
		}

		public override char CloseChar
		{
			get {return '}';}
		}

		public override string Hint
		{
			get 
			{
				try
				{
					if (this.AccessOfItem)
					{
						System.Text.StringBuilder sb = new System.Text.StringBuilder(this._text);
						sb.Append(this.OpenChar);			
					
						//add all parameter
						for(int i=0;i<this.ArgumentNames.Count;i++)
						{
							if (i != 0) sb.Append(",");
							// A known size shows as an upper bound. Example: dimensions {3,4} with
							// two indices give "a{num[<3],num[<4]}".
							if (_dimensions[i] > 0)
								sb.Append(string.Format("num[<{0}]",_dimensions[i]));
							else
								sb.Append(STR_NUM);
						}		
						sb.Append(this.CloseChar);
						return sb.ToString();
					}
					else //this is a definition of a array e.g. Counts
						return base.Hint;
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this,"get_Hint",e);
				}
				return string.Empty;
			}
		}//end get Hint
		public bool AccessOfItem
		{
			get {return (this.ArgumentNames.Count != 0);}
		}

		public static new RapidArrayExpression CreateFromSInfo(ExpressionParser eParse, RobSymbolDynamic sInfo)
		{
			try
			{
				RapidArrayExpression array  = new RapidArrayExpression();
				array._text					= sInfo.Name;								
				array.SetDataType(sInfo.NameOfDataType,eParse.GetBaseDataType(sInfo.NameOfDataType,sInfo.UrlOfDataType));			

				// Prop4 holds either an array of sizes, which are copied and also set the expected
				// dimension, or a plain dimension count. Example: Prop4 = 2 gives _dimensions
				// {-1,-1}, and the expected dimension stays 0.
				if (sInfo.Prop4 is System.Array)
				{
					System.Array dims		= (System.Array) sInfo.Prop4;
					array._dimensions		= new int[dims.Length];
					array._expectedDimension= dims.Length;
					for(int i=0;i < dims.Length;i++)
						array._dimensions[i]= (int)dims.GetValue(i);
				}
				else
				{
					int dims				= (int)sInfo.Prop4;
					array._dimensions		= new int[dims];
					for (int i=0;i < dims;i++)
						array._dimensions[i]= -1;
				}
				return array;
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException("ExpressionCommon.cs","CreateFromSInfo", e);
			}catch(Exception e)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs","CreateFromSInfo", e);
			}
			return null;
		}//end CreateFromSInfo

		/// <summary>
		/// create a string represent this
		/// </summary>
		public override string ToString(bool largeText)
		{	
			
			try
			{
				// With indices it renders like a function call but with braces; without indices it
				// renders only the name.
				if (this.AccessOfItem)
					return base.ToString(largeText);

				System.Text.StringBuilder sb = new System.Text.StringBuilder(this._text);
				this.FormatText(sb);
				return sb.ToString();
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"ToString",e);
			}
			return string.Empty;
		}//end ToString
	}//end class RapidArrayExpression

	internal class RapidRecordComponent : Expression
	{
		/// <summary>
		/// Data definition of this component; a child component's Valid looks up its own name among
		/// this definition's Components.
		/// </summary>
		internal RapidDataDefinition _rdd = null;
		internal Expression _selectedComponent = null;
		public RapidRecordComponent() : base()
		{

		}



		public RapidRecordExpression RecordExpression
		{
			get
			{
				try
				{
					// The record is returned directly when it is the parent; otherwise the walk
					// climbs through component parents until it reaches a RapidRecordExpression.
					// It yields null if the chain ends at null or at any other type.
					object parent = this._parent;
					RapidRecordExpression rExp = parent as RapidRecordExpression;
					RapidRecordComponent parComp = this;
					if (parComp != null)
					{
						while (rExp == null && parComp != null && parComp._parent != null)
						{
							parent = parComp._parent;
							rExp = parent as RapidRecordExpression;
							if (rExp != null)
								break;
							parComp = parComp._parent as RapidRecordComponent;
						}
					}
					return rExp;
				}
				catch(GeneralException e)
				{
					ExceptionHelp.ReThrowException(this,"get RecordExpression", e);
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this,"get RecordExpression", e);
				}
				return null;

			}
		}
		public static RapidRecordComponent CreateFromExpression(RapidDataDefinition rdd, Expression exp)
		{
			try
			{
				// A new node with the source expression's data type, parent and text, plus the
				// definition; exp itself is not changed.
				RapidRecordComponent component     = new RapidRecordComponent();
				component.SetDataType(exp.DataType, exp.BaseDataType);
				component._parent					= exp._parent;
				component._text						= exp._text;
				component._rdd						= rdd;
				return component;
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException("ExpressionCommon.cs","CreateFromExpression", e);
			}catch(Exception e)
			{
				ExceptionHelp.GenerateException("ExpressionCommon.cs","CreateFromExpression", e);
			}
			return null;
		}//end CreateFromExpression

		/// <summary>
		/// create a string represent this
		/// </summary>
		public override string ToString(bool largeText)
		{	
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			try
			{
				sb.Append(_text);
				this.FormatText(sb);						
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this,"ToString", e);
			}catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"ToString", e);
			}
			return sb.ToString();
		}//end ToString
		
		public override bool Valid
		{
			get 
			{
				bool ret = false;
				try
				{
					// A component nested under another component is valid only if the parent's
					// definition has a child with the same name whose first data type name equals
					// this node's base type. A component directly under the record, or with no
					// parent, uses the base check.
					if(_parent != null && !(_parent is RapidRecordExpression))
					{
						RapidRecordComponent parent = _parent as RapidRecordComponent;
						if(parent != null && parent._rdd.Components != null)
						{
							foreach(RapidDataDefinition child in parent._rdd.Components)
							{
								if(child.Name == this._text && 
									child.DataType[0].Name == BaseDataType)
								{
									ret = true;
									break;
								}
							}
						}			
					}
					else
					{
						return base.Valid;
					}
				}
				catch(GeneralException e)
				{
					ExceptionHelp.ReThrowException(this,"get Valid",e);
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this,"get Valid",e);
				}
				return ret;
			}
		}//end get valid
	}
	internal class RapidRecordExpression: ExpressionCollection
	{
		public RapidRecordExpression(Expression exp) : base(exp)
		{
		}
		/// <summary>
		/// create a string represent this
		/// </summary>
		public override string ToString(bool largeText)
		{	
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			try
			{
				// The first element is written and formatted, then each later element is written
				// after its operator.
				sb.Append(GetExpression(0).Text);
				this.FormatText(sb);
				for(int i = 1; i < Count; i++)
				{
					sb.Append(GetOperatorOfExpression(i));
					sb.Append(GetExpression(i).Text);
				}			
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this,"ToString", e);
			}catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"ToString", e);
			}
			return sb.ToString();
		}//end ToString

		public override bool Valid
		{
			get 
			{
				bool ret = true;
				try
				{
					ret = base.Valid;						 			
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this,"get_Valid",e);
				}
				return ret;
			}
		}//end get valid

		public bool ValidContext(string dataType)
		{
			try
			{
				// Only the last element of the chain is compared, since its type is the type of
				// the whole access.
				return (GetExpression(this.Count - 1).DataType == dataType);	
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "ValidContext", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ValidContext", e);
			}
			return false;
		}
		public new int Add(Operator op, Expression exp)
		{
			int idx = -1;
			try
			{				
				// The old parent is read before base.Add. A parent of any type other than
				// RapidRecordComponent makes this cast throw, and Add then returns 0 from the
				// catch path.
				RapidRecordComponent oldparent = (RapidRecordComponent)exp._parent;
				idx	= base.Add(op, exp);
				// From the third element on, the element just before the new one is re-parented to
				// the new element's former component parent, which keeps the chain that
				// RecordExpression walks.
				if(idx > 1 && oldparent != null)
				{
					(this.GetExpression(idx -1))._parent = oldparent;					
				}
				
				return idx;
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "Add", e);
			}
			return 0;
		}

	}

}
