/*
 * Turns RAPID expression text into a tree of Expression objects and resolves each identifier
 * against the controller's symbol table, seen from a context module URL and a text position. Parse
 * drives the work: FindExpression reads one operand, FindOperator reads the operator after it, and
 * the pairs are gathered into an ExpressionCollection. Operands that are names go to
 * ProcessRapidData, which searches symbols with _searchProp and hands procedures to
 * ProcessFunction, arrays to ProcessArray and records to ProcessRecordData. ProcessFunction and
 * ProcessArray split their argument lists with FindArgument, which calls back into FindExpression
 * and Parse. Every step takes the source string by ref and cuts the text it used from the front.
 * SetContext changes the URL and position that later searches use, the module is built lazily, and
 * _dataTypes caches base type names.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using System.Collections;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using System.Globalization;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Owns a Rapid server and, once InitModule has run, a Module, and both are released only by
    /// Dispose(); the finalizer calls Dispose(false), which releases nothing.
    /// </summary>
    internal class ExpressionParser : IDisposable
    {
        /// <summary>
        /// Used for symbol searches in ProcessRapidData and for property lookups in GetBaseDataType
        /// and the record check.
        /// </summary>
        internal Rapid _rServer;
        /// <summary>
        /// Built on first use by InitModule from the context URL, and disposed and set to null by
        /// SetContext when the URL changes, so the next use rebuilds it.
        /// </summary>
        Module _mServer;
        bool _isDisposed;
        /// <summary>
        /// Characters that end an atom in FindExpression. '.' is one of them, so decimal numbers
        /// and record component access need extra handling there. ',' and '\' are not, and count as
        /// ends only when paramLimit is set.
        /// </summary>
        char[] _limiters = new char[] { ' ', '"', '(', '+', '-', '=', '*', '<', '>', '/', '{', '.' };
        string _contextURL;
        /// <summary>
        /// Filled in by the constructor; SetContext later updates only Line and Column.
        /// </summary>
        SearchPropertiesLimited _searchProp;
        /// <summary>
        /// en-US format, so '.' is always the decimal separator whatever the current culture is.
        /// </summary>
        internal static NumberFormatInfo _nfi;
        /// <summary>
        /// Base type cache shared by both GetBaseDataType overloads: one keys it by data type URL,
        /// the other by type name. Entries are removed only by Dispose.
        /// </summary>
        internal Hashtable _dataTypes;
        /// <summary>
        /// Passed to Expression.CreateFromNum for every numeric literal; the NumLiteralDatatype
        /// setter keeps it either STR_NUM, STR_DNUM or empty.
        /// </summary>
        string _numLiteralDatatype = string.Empty;

        /// <summary>
        /// Builds the shared en-US number format once, for IsNumber's conversions to double.
        /// </summary>
        static ExpressionParser()
        {
            CultureInfo cinfo = new CultureInfo("en-US", true);
            _nfi = cinfo.NumberFormat;
        }

        /// <summary>
        /// contextURL is relative to the controller URL: InitModule puts the controller URL in
        /// front of it, and SetContext strips that prefix from new URLs. Any failure during setup
        /// is passed to ExceptionHelp.GenerateException.
        /// </summary>
        public ExpressionParser(string contextURL)
        {
            try
            {
                _rServer = new Rapid();
                _mServer = null;
                _isDisposed = false;
                _contextURL = contextURL;
                // Limits the search to the context URL; line, column and stack frame start at 0
                // until SetContext supplies a text position.
                _searchProp.Method = SymbolSearchMethod.UrlLimited;
                _searchProp.Line = 0;
                _searchProp.Column = 0;
                _searchProp.StackFrame = 0;
                _searchProp.Recursive = true;
                _searchProp.OnlyUsed = false;
                _searchProp.AliasEqualToBase = true;
                _searchProp.EqualInReferenceContext = true;
                _searchProp.ReadOnly = true;
                _searchProp.ReadWrite = true;
                _searchProp.LoopVariable = true;
                _searchProp.Builtin = true;
                _searchProp.Installed = true;
                _searchProp.LocalVisibility = true;
                _searchProp.GlobalVisibility = true;
                // Asks for the URL, the type and the dimension details of each symbol found.
                _searchProp.Output = SymbolSearchOutput.Url
                    | SymbolSearchOutput.Type
                    | SymbolSearchOutput.Dim
                    | SymbolSearchOutput.Dim1
                    | SymbolSearchOutput.Dim2
                    | SymbolSearchOutput.Dim3;
                // Only these symbol kinds are searched, and they are the cases that
                // ProcessRapidData's switch handles.
                _searchProp.Types = SymbolType.Typ | SymbolType.Bool | SymbolType.Num
                                    | SymbolType.Dnum | SymbolType.Proc;

                // Empty cache; GetBaseDataType fills it.
                _dataTypes = new Hashtable();
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ExpressionParser", exc);
            }
        }
        /// <summary>
        /// Passes false, so Dispose(bool) skips every release and the server and module are freed
        /// only by an explicit Dispose().
        /// </summary>
        ~ExpressionParser()
        {
            Dispose(false);
        }

        /// <summary>
        /// Builds the module on first read through InitModule. null is returned only when the
        /// ExceptionHelp calls return instead of throwing.
        /// </summary>
        internal Module Module
        {
            get
            {
                try
                {
                    InitModule();
                    return _mServer;
                }
                catch (GeneralException exc)
                {
                    ExceptionHelp.ReThrowException(this, "get_Module", exc);
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "get_Module", exc);
                }
                return null;
            }
        }
        /// <summary>
        /// Write-only. Any value other than STR_NUM or STR_DNUM, null included, resets the literal
        /// type to empty.
        /// </summary>
        internal string NumLiteralDatatype
        {
            set
            {
                if ((value == Expression.STR_NUM) || (value == Expression.STR_DNUM))
                {
                    _numLiteralDatatype = value;
                    return;
                }

                _numLiteralDatatype = string.Empty;
            }
        }

        /// <summary>
        /// Follows the chain of DataTypeUrl links from urlDataType until it reaches a symbol with
        /// no further link. dataType then holds the DataType of the last symbol that had a link. If
        /// the first symbol has no link, the caller's dataType comes back unchanged. The result is
        /// cached under the starting URL, so a second call makes no server request.
        /// </summary>
        internal string GetBaseDataType(string dataType, string urlDataType)
        {
            try
            {
                // url walks the chain, while urlDataType stays fixed as the cache key.
                string url = urlDataType;
                if (_dataTypes.ContainsKey(urlDataType) == true)
                {
                    return (string)_dataTypes[urlDataType];
                }

                SymbolData sInfo;
                // The any-type URL is not resolved; it maps to an empty type name, and that empty
                // name is cached too.
                if (urlDataType == "RAPID/ANYTYPE#")
                {
                    dataType = string.Empty;
                }
                else
                {
                    do
                    {
                        sInfo = _rServer.GetSymbolProperties(url);
                        if (sInfo.DataTypeUrl != string.Empty)
                        {
                            dataType = sInfo.DataType;
                            url = sInfo.DataTypeUrl;
                        }
                    } while (sInfo.DataTypeUrl != string.Empty);
                }

                // The key cannot be present already, because the lookup above returned early for
                // cached keys.
                _dataTypes.Add(urlDataType, dataType);
                return dataType;
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "GetBaseDataType", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "GetBaseDataType", exc);
            }
            // Reached only when an ExceptionHelp call returns; dataType may then be only partly
            // resolved and is not cached.
            return dataType;
        }
        /// <summary>
        /// Does nothing when a module already exists. Otherwise it builds one from "&lt;controller
        /// URL&gt;/&lt;context URL&gt;", the same '/' separator that SetContext strips.
        /// </summary>
        void InitModule()
        {
            try
            {
                if (_mServer == null)
                {
                    ModuleInfo mInfo = ModuleInfo.CreateFromUrl(
                        string.Format("{0}/{1}",
                            DclBase.ControllerUrl,
                            _contextURL));
                    _mServer = new Module(mInfo);
                }
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "InitModule", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "InitModule", exc);
            }
        }
        /// <summary>
        /// Returns the index of the closeChar that brings the nesting count back to zero, counting
        /// from the start of the string. Text before the first openChar is skipped, and quotes are
        /// not treated specially. Example: "(a(b))c" has opens at 0 and 2 and closes at 4 and 5, so
        /// it returns 5. It returns -1 when a close comes first, such as ")(", or when the string
        /// runs out while still open, such as "(a".
        /// </summary>
        internal static int FindCharClosed(string source, char openChar, char closeChar)
        {
            try
            {
                char[] chars = new char[2] { openChar, closeChar };
                int depth = 0;
                for (int idx = 0; idx < source.Length; ++idx)
                {
                    int tmp = source.IndexOfAny(chars, idx);
                    if (tmp == -1)
                    {
                        return -1;
                    }
                    // Jumps straight to the found character; the loop's ++idx then moves past it
                    // for the next IndexOfAny.
                    idx = tmp;

                    if (source[idx] == openChar)
                    {
                        ++depth;
                    }
                    else if (source[idx] == closeChar)
                    {
                        --depth;
                        if (depth < 0)
                        {
                            return -1;
                        }
                        if (depth == 0)
                        {
                            return idx;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(
                    "ExpressionParser", "FindCharClosed",
                    exc);
            }
            return -1;
        }

        /// <summary>
        /// Reads one argument. If the first operand is followed by ',' or '\', or nothing follows,
        /// that operand is the argument and any comma is left for the caller. Otherwise the
        /// operand's text is put back in front and the whole argument is parsed again with Parse
        /// under paramLimit, so operators are included; a trailing comma is then removed. Example:
        /// "a + b, c" gives the collection a + b and leaves " c".
        /// </summary>
        Expression FindArgument(ref string args)
        {
            try
            {
                Expression exp = FindExpression(ref args, true, true);
                args = args.TrimStart();
                if (args != string.Empty)
                {
                    switch (args[0])
                    {
                        case '\\':
                        case ',':
                            break;
                        default:
                            // Depends on exp.Text giving back the operand's source text, so that
                            // the reparse sees the same input.
                            args = args.Insert(0, exp.Text + " ");
                            exp = Parse(ref args, true);
                            args = args.TrimStart();
                            if ((args != string.Empty) && (args[0] == ','))
                            {
                                args = args.Substring(1);
                            }
                            break;
                    }
                }
                return exp;
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "FindArgument", exc);
            }
            return null;
        }
        /// <summary>
        /// Removes the parenthesised argument list after a routine name from source and matches its
        /// items to parameters. Positional items fill required parameters in order, "\Name:=value"
        /// items are matched by name, and a bare "\Name" counts only for a parameter of type
        /// "switch". Every other item is recorded as an unexpected argument. Returns null when the
        /// closing ')' is missing, and ProcessRapidData then makes the name invalid.
        /// </summary>
        Function ProcessFunction(RobSymbolDynamic sInfo, ref string source)
        {
            try
            {
                source = source.TrimStart();

                int idxFinal = FindCharClosed(source, '(', ')');
                if (idxFinal == -1)
                {
                    return null;
                }

                // Example: "(x, \Y:=2) + 1" gives idxFinal 9, funcParams "x, \Y:=2" and source " +
                // 1".
                string funcParams = source.Substring(1, idxFinal - 1).Trim();
                source = source.Substring(idxFinal + 1);

                Function funcInfo = Function.CreateFromSInfo(this, sInfo);
                try
                {
                    InitModule();

                    // The first required parameter receives the first positional item. If there is
                    // none, -1 makes every positional item unexpected.
                    int pendingParamIdx = -1;
                    for (int pptr = 0; pptr < funcInfo.Parameters.Length; ++pptr)
                    {
                        if (funcInfo.Parameters[pptr].Required)
                        {
                            pendingParamIdx = pptr;
                            break;
                        }
                    }

                    do
                    {
                        funcParams = funcParams.TrimStart();
                        if (funcParams == string.Empty)
                        {
                            break;
                        }

                        Expression param = null;
                        Function.Parameter matchedParam = null;

                        if (funcParams[0] == '\\')
                        {
                            // An assignment belongs to this item only when no other backslash
                            // comes before it. Example: in "\Sw \Opt:=3" the next backslash is at
                            // 4 and ":=" at 8, so idxNameEnd becomes -1 and "Sw" is read as a bare
                            // switch.
                            int idxNextBackslash = funcParams.IndexOf("\\", 1);
                            int idxNameEnd = funcParams.IndexOf(":=");

                            string paramName = string.Empty;

                            if ((idxNextBackslash != -1) && (idxNextBackslash < idxNameEnd))
                            {
                                idxNameEnd = -1;
                            }

                            if (idxNameEnd != -1)
                            {
                                // The name is taken between the backslash and ":=" without
                                // trimming, so "\Y :=2" yields "Y ", which matches no parameter
                                // and is added as unexpected.
                                paramName = funcParams.Substring(1, idxNameEnd - 1);
                                funcParams = funcParams.Substring(idxNameEnd + 2);
                                funcParams = funcParams.TrimStart();
                                param = FindArgument(ref funcParams);

                                for (int idx = 0; idx < funcInfo.Parameters.Length; ++idx)
                                {
                                    if (funcInfo.Parameters[idx].Name == paramName)
                                    {
                                        matchedParam = funcInfo.Parameters[idx];
                                        break;
                                    }
                                }
                                if (matchedParam != null)
                                {
                                    funcInfo.AddArgument(matchedParam, param, true);
                                }
                                else
                                {
                                    funcInfo.AddUnexpectedArgument(paramName, param, true);
                                }
                            }

                            else
                            {
                                // A bare name ends at the next backslash if there is one,
                                // otherwise at the first comma, otherwise at the end of the list.
                                // The cut keeps the separator at the front of funcParams for the
                                // next pass.
                                int idxComma = funcParams.IndexOf(",");
                                if (idxNextBackslash == -1)
                                {
                                    idxNameEnd = idxComma;
                                }
                                else
                                {
                                    idxNameEnd = idxNextBackslash;
                                }
                                if (idxNameEnd != -1)
                                {
                                    paramName = funcParams.Substring(1, idxNameEnd - 1).Trim();
                                    funcParams = funcParams.Substring(idxNameEnd).TrimStart();
                                   
                                }
                                else
                                {
                                    paramName = funcParams.Trim();
                                    funcParams = string.Empty;
                                }
                                // Removes the leading backslash and any further backslashes, so
                                // only the name is compared.
                                paramName = paramName.TrimStart("\\".ToCharArray());
                                for (int idx = 0; idx < funcInfo.Parameters.Length; ++idx)
                                {
                                    if (funcInfo.Parameters[idx].Name == paramName)
                                    {
                                        matchedParam = funcInfo.Parameters[idx];
                                        break;
                                    }
                                }
                                if (matchedParam != null)
                                {
                                    // A bare switch has no value, so an empty expression with
                                    // empty text stands in as its argument.
                                    param = Expression.CreateEmpty();
                                    param._text = string.Empty;
                                    if (matchedParam.DataType == "switch")
                                    {
                                        funcInfo.AddArgument(matchedParam, param, true);
                                    }
                                    else
                                    {
                                        // A known name that is not a switch, given without ":=",
                                        // is kept under its name but recorded as unexpected.
                                        funcInfo.AddUnexpectedArgument(paramName, param, true);
                                    }
                                }
                                else
                                {
                                    // An unknown bare name becomes an invalid expression with its
                                    // backslash put back, and is recorded without a name.
                                    param = Expression.CreateInvalidExp("\\" + paramName);
                                    funcInfo.AddUnexpectedArgument(string.Empty, param, false);
                                }
                            }
                        }
                        else
                        {
                            // Removes the comma that FindArgument left in front of this item.
                            if (funcParams[0] == ',')
                            {
                                funcParams = funcParams.Substring(1);
                            }
                            param = FindArgument(ref funcParams);
                            if (pendingParamIdx != -1)
                            {
                                // Positional items go only to required parameters, so optional
                                // ones are skipped here. After each assignment the index moves to
                                // the next required parameter, or to -1 when none remain.
                                funcInfo.AddArgument(funcInfo.Parameters[pendingParamIdx], param, false);
                                int nextParamIdx = -1;
                                for (int idx = pendingParamIdx + 1; idx < funcInfo.Parameters.Length; ++idx)
                                {
                                    if (funcInfo.Parameters[idx].Required)
                                    {
                                        nextParamIdx = idx;
                                        break;
                                    }
                                }
                                pendingParamIdx = nextParamIdx;
                            }
                            else
                            {
                                // Extra positional items beyond the required parameters.
                                funcInfo.AddUnexpectedArgument(string.Empty, param, false);
                            }
                        }
                    }
                    while (funcParams != string.Empty);
                }
                catch (GeneralException e)
                {
                    // A GeneralException while reading items is not passed on: the unread text is
                    // recorded as one invalid argument, the exception is traced, and the partly
                    // filled function is still returned.
                    funcInfo.AddUnexpectedArgument(string.Empty, Expression.CreateInvalidExp(funcParams), false);
                    ExceptionHelp.TraceHandledSystemExceptions(this, "ProcessFunction", e);
                }

                // The loop ends only when funcParams is empty, so text is left here only after the
                // catch above has run.
                if (funcParams != string.Empty)
                {
                    if (funcParams[0] != ',')
                    {
                        funcInfo.AddUnexpectedArgument(string.Empty, Expression.CreateInvalidExp(funcParams), false);
                    }
                    else
                    {
                        funcParams = funcParams.Substring(1);
                        funcInfo.AddUnexpectedArgument(string.Empty, Expression.CreateInvalidExp(funcParams), false);
                    }
                }

                return funcInfo;
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "ProcessFunction", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ProcessFunction", exc);
            }
            return null;
        }

        /// <summary>
        /// Builds an array expression for the symbol. If source does not start with '{', or no
        /// matching '}' is found, the bare array reference is returned and source is left as it is.
        /// Otherwise the braces and their contents are removed from source.
        /// </summary>
        RapidArrayExpression ProcessArray(RobSymbolDynamic sInfo, ref string source)
        {
            try
            {
                source = source.TrimStart();
                RapidArrayExpression arrInfo = RapidArrayExpression.CreateFromSInfo(
                    this, sInfo);

                int idxFinal = FindCharClosed(source, '{', '}');
                if (source.StartsWith("{") == false || idxFinal == -1)
                {
                    return arrInfo;
                }
                string arrValues = source.Substring(1, idxFinal - 1).Trim();
                source = source.Substring(idxFinal + 1);

                // Reads at most as many values as arrInfo._dimensions has entries and keys each by
                // its index as a string. Example with one entry: "{1,2}" records "1" under "0",
                // and the leftover ",2" becomes the invalid expression "2".
                for (int i = 0; i < arrInfo._dimensions.Length; ++i)
                {
                    arrValues = arrValues.TrimStart();
                    if (arrValues == string.Empty)
                    {
                        break;
                    }

                    if (arrValues[0] == ',')
                    {
                        arrValues = arrValues.Substring(1);
                    }
                    Expression exp = FindArgument(ref arrValues);
                    arrInfo.AddUnexpectedArgument(i.ToString(), exp, false);
                }

                if (arrValues != string.Empty)
                {
                    if (arrValues[0] == ',')
                    {
                        arrValues = arrValues.Substring(1);
                    }
                    arrInfo.AddUnexpectedArgument(
                        string.Empty, Expression.CreateInvalidExp(arrValues),
                        false);
                }

                return arrInfo;
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "ProcessArray", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ProcessArray", exc);
            }
            return null;
        }
        /// <summary>
        /// Accepts integer literals with a 0b, 0o, 0d or 0x prefix, checked against
        /// DNUM_MIN_INT..DNUM_MAX_INT, and other decimal or exponent text parsed with en-US rules,
        /// checked against DNUM_MIN..DNUM_MAX. Any conversion failure, and an empty atom (atom[0]
        /// throws inside the try), return false with number 0. Examples: "0b101" gives 5, "0x1F"
        /// gives 31, "007" gives 7 and "1e3" gives 1000.
        /// </summary>
        bool IsNumber(string atom, out double number)
        {
            number = 0.0;

            if (atom.IndexOf(',') != -1)
            {
                return false;
            }
            
            try
            {
                bool isInt;
                long l;
                if ((atom[0] == '0') && (atom.Length > 1))
                {
                    isInt = true;

                    l = 0;
                    switch (atom[1].ToString().ToLower())
                    {
                        case "b":
                            l = Convert.ToInt64(atom.Substring(2), 2);
                            break;
                        case "o":
                            l = Convert.ToInt64(atom.Substring(2), 8);
                            break;
                        case "d":
                            l = Convert.ToInt64(atom.Substring(2), 10);
                            break;
                        case "x":
                            // Converts the whole atom, because Convert.ToInt64 with base 16
                            // accepts a leading "0x".
                            l = Convert.ToInt64(atom, 16);
                            break;
                        default:
                            number = Convert.ToDouble(atom, _nfi);
                            isInt = false;
                            if ((number < Expression.DNUM_MIN)
                                || (number > Expression.DNUM_MAX))
                            {
                                return false;
                            }
                            break;
                    }

                    if (isInt == true)
                    {
                        if ((l < Expression.DNUM_MIN_INT)
                            || (l > Expression.DNUM_MAX_INT))
                        {
                            return false;
                        }
                        number = l;
                    }
                }
                else
                {
                    number = Convert.ToDouble(atom, _nfi);
                    if ((number < Expression.DNUM_MIN)
                                || (number > Expression.DNUM_MAX))
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up the record type definition of exp.DataType, in the module's task when Module is
        /// available. It starts the result with exp and then follows the ".name" chain at the front
        /// of source until it reaches a space, a comma, a backslash or the end. Each known name
        /// adds a dot operator and a component, and the next name is looked up in that component's
        /// type. An unknown name adds an invalid expression and returns at once. Example: ".trans.x
        /// + 1" takes "trans", then "x", and leaves " + 1".
        /// </summary>
        internal ExpressionCollection ProcessRecordData(Expression exp, ref string source)
        {
            RapidRecordExpression res = null;
            RapidData rapidData = null;

            try
            {
                RapidDataDefinition rapidDataDefinition = null;
                using (RapidDataBrowser rDataBrowser = new RapidDataBrowser())
                {
                    if (Module != null)
                    {
                        // Reading Module may create the module.
                        rapidData = new RapidData(rDataBrowser.GetRapidData(Module.Info.TaskInfo.Name, exp.DataType));
                    }
                    else
                    {
                        rapidData = new RapidData(rDataBrowser.GetRapidData(exp.DataType));
                    }

                    if (rapidData != null)
                    {
                        rapidDataDefinition = rapidData.GetDataTypeDefinition();
                    }
                }

                res = new RapidRecordExpression(
                    RapidRecordComponent.CreateFromExpression(rapidDataDefinition, exp));

                bool componentNotFound = true;
                while ((source != string.Empty) && (source.StartsWith(" ") == false)
                       && (source.StartsWith(",") == false)
                       && (source.StartsWith("\\") == false))
                {
                    componentNotFound = true;
                    if (source[0] == '.')
                    {
                        source = source.Substring(1);
                    }
                    // A name ends at the next space or dot, so any other character stays part of
                    // the name it follows.
                    int idx = source.IndexOfAny(" .".ToCharArray());
                    string componentName = string.Empty;
                    if (idx != -1)
                    {
                        componentName = source.Substring(0, idx);
                        source = source.Substring(idx);
                    }
                    else
                    {
                        componentName = source;
                        source = string.Empty;
                    }

                    foreach (RapidDataDefinition component in rapidDataDefinition.Components)
                    {
                        if (component.Name == componentName)
                        {
                            Expression argument = new Expression();
                            // The new component points to the last component added as its parent
                            // and becomes that component's selected component. exp and
                            // rapidDataDefinition then advance so the next name is resolved inside
                            // it.
                            argument._parent = (RapidRecordComponent)res.GetExpression(res.Count - 1);
                            argument._text = component.Name;
                            argument.SetDataType(
                                component.DataType[0].Name,
                                component.BaseDataType.Name);

                            ((RapidRecordComponent)(res.GetExpression(
                                res.Count - 1)))._selectedComponent = argument;

                            res.Add(Operator.CreateDotOperator(
                                exp.DataType, argument.DataType, argument.DataType),
                                RapidRecordComponent.CreateFromExpression(
                                        component, argument));
                            exp = argument;
                            rapidDataDefinition = component;
                            componentNotFound = false;
                            break;
                        }
                    }

                    if (componentNotFound == true)
                    {
                        res.Add(Operator.CreateDotOperator(
                                string.Empty, string.Empty, string.Empty),
                                Expression.CreateInvalidExp(componentName));
                        return res;
                    }
                }
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "ProcessRecordData", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ProcessRecordData", exc);
            }
            finally
            {
                // Disposes the RapidData however the method leaves: after the loop, on the early
                // return, or after an exception.
                if ((rapidData != null))
                {
                    rapidData.Dispose();
                }
                rapidData = null;
            }
            return res;

        }

        /// <summary>
        /// Classifies one atom. TRUE and FALSE in any case become booleans, and text that IsNumber
        /// accepts becomes a number. A name starting with a letter is searched in the current
        /// context and only the first match is used. Typ, Bool, Num and Dnum symbols become arrays,
        /// record chains or plain data, and Proc symbols become function calls. No match, any other
        /// kind, or a null result gives an invalid expression holding the atom. ProcessArray,
        /// ProcessRecordData and ProcessFunction may remove more text from source.
        /// </summary>
        internal Expression ProcessRapidData(ref string source, string atom)
        {
            Expression retVal = null;
            try
            {
                //Check from BOOL type
                if (atom.ToUpper() == "TRUE")
                {
                    retVal = Expression.CreateFromBool(true, atom);
                }
                else if (atom.ToUpper() == "FALSE")
                {
                    retVal = Expression.CreateFromBool(false, atom);
                }
                else
                {
                    double number;
                    if (IsNumber(atom, out number) == true)
                    {
                        retVal = Expression.CreateFromNum(number, atom, _numLiteralDatatype);
                    }

                    else if ((atom != string.Empty) && (char.IsLetter(atom[0]) == true))
                    {
                        RobSymbolDynamic[] list = this._rServer.SearchSymbolsAndGetProperties(
                            _searchProp, string.Empty, atom, this._contextURL);

                        if (list.Length > 0)
                        {
                            switch (list[0].Type)
                            {
                                case SymbolType.Typ:
                                case SymbolType.Bool:
                                case SymbolType.Num:
                                case SymbolType.Dnum:
                                    // A non-empty array or a positive int in Prop4 marks the
                                    // symbol as an array.
                                    Array al = list[0].Prop4 as Array;
                                    if (((al != null) && (al.Length > 0)) ||
                                        ((list[0].Prop4 is int) && ((int)(list[0].Prop4) > 0)))
                                    {
                                        retVal = ProcessArray(list[0], ref source);
                                    }
                                    else
                                    {
                                        retVal = Expression.CreateFromSInfo(this, list[0]);
                                        // A plain symbol whose type resolves to a record symbol
                                        // goes on to read any ".component" chain that follows it.
                                        if (this._rServer.GetSymbolProperties(
                                            list[0].UrlOfDataType).SymbolType == SymbolType.Rec)
                                        {
                                            retVal = ProcessRecordData(retVal,
                                                ref source);
                                        }
                                    }
                                    break;
                                case SymbolType.Proc:
                                    retVal = ProcessFunction(list[0], ref source);
                                    break;
                                    
                            }
                        }
                    }
                    
                }

                if (retVal == null)
                {
                    retVal = Expression.CreateInvalidExp(atom);
                }
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "ProcessRapidData", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ProcessRapidData", exc);
            }
            return retVal;
        }
        /// <summary>
        /// Reads one operand from the front of source, after trimming it. allowSign lets a leading
        /// '[', '-' or '+' count as a position literal or a sign. paramLimit makes ',' and '\' end
        /// the operand as well. Example: "-a*b" gives the operand a with the Less sign and leaves
        /// "*b".
        /// </summary>
        Expression FindExpression(ref string source, bool allowSign, bool paramLimit)
        {
            try
            {
                source = source.Trim();
                if (source == string.Empty)
                {
                    // Empty input gives a fresh Expression and consumes nothing.
                    return new Expression();
                }

                Expression res = new Expression();
                // Placeholder tokens are skipped by the length of the empty expression's Text.
                if (source.StartsWith("<EXP>"))
                {
                    res = Expression.CreateEmpty();
                    source = source.Substring(res.Text.Length);
                }

                else if (source.StartsWith("<VAR>"))
                {
                    res = Expression.CreateEmptyVAR();
                    source = source.Substring(res.Text.Length);
                }
                else if ((allowSign == true) && (source[0] == '['))
                {
                    // Text up to the matching ']' is tried as a robtarget first and then as a
                    // jointtarget, and the first that parses is kept. If neither parses, or there
                    // is no closing ']', only '[' is consumed and becomes an invalid expression.
                    int idxClosed = FindCharClosed(source, '[', ']');
                    if (idxClosed != -1)
                    {
                        string position = source.Substring(0, idxClosed + 1);
                        RobTarget robTarget = new RobTarget();
                        try
                        {
                            robTarget.FillFromString(position);
                            res = StarExpression.CreateRobTargetFromPosition(position);
                            source = source.Substring(idxClosed + 1);
                        }
                        catch (RapidDataFormatException exc)
                        {
                            DclConsole.WriteLine("[ExpressionParser]: ERROR: unexpected value : {0}", exc);
                            res = null;
                        }
                        if (res == null)
                        {
                            JointTarget jointTarget = new JointTarget();
                            try
                            {
                                jointTarget.FillFromString(position);
                                res = StarExpression.CreateJointTargetFromPosition(position);
                                source = source.Substring(idxClosed + 1);
                            }
                            catch (RapidDataFormatException exc)
                            {
                                DclConsole.WriteLine("[ExpressionParser]: ERROR: unexpected value : {0}", exc);
                                res = null;
                            }
                        }
                    }
                    if (res == null)
                    {
                        source = source.Substring(1);
                        res = Expression.CreateInvalidExp("[");
                    }
                }
                else if ((allowSign == true) && (source[0] == '-'))
                {
                    source = source.Substring(1);
                    // The operand after a sign is read with allowSign false, so a second '-', '+'
                    // or '[' is not read as a sign or position here.
                    res = FindExpression(ref source, false, paramLimit);
                    res.ExplicitSign = Expression.SignStyle.Less;
                }
                else if ((allowSign == true) && (source[0] == '+'))
                {
                    source = source.Substring(1);
                    res = FindExpression(ref source, false, paramLimit);
                    res.ExplicitSign = Expression.SignStyle.Plus;
                }
                else
                {
                    string atom = string.Empty;
                    // ptr is the first limiter; when it is 0 the atom is empty and the character
                    // itself chooses the case below.
                    int ptr = source.IndexOfAny(_limiters);

                    if (ptr > 0)
                    {
                        // Extends the atom over a decimal part and an exponent sign. Example:
                        // "1.5e-3*2" has ptr at '.', and "1" is a number, so scanPtr moves to '-'
                        // at 5. endPtr finds '*' at 7, and "1.5e-3" is a number containing "e", so
                        // ptr becomes 7. "2e-3" ends with endPtr -1, so the whole text becomes the
                        // atom.
                        if ((source[ptr] == '+') || (source[ptr] == '-') || (source[ptr] == '.'))
                        {
                            bool mayBeNumber = true;
                            double number = 0.0;
                            int scanPtr = ptr;
                            if (source[scanPtr] == '.')
                            {
                                if (IsNumber(source.Substring(0, scanPtr), out number) == true)
                                {
                                    int nextPtr = source.IndexOfAny(_limiters, scanPtr + 1);
                                    if (nextPtr > -1)
                                    {
                                        scanPtr = nextPtr;
                                    }
                                }
                                else
                                {
                                    mayBeNumber = false;
                                }
                            }
                            if (mayBeNumber == true)
                            {
                                int endPtr = source.IndexOfAny(_limiters, scanPtr + 1);
                                string num = source;
                                if (endPtr > -1)
                                {
                                    num = source.Substring(0, endPtr).Trim();
                                }
                                bool isNum = IsNumber(num, out number);
                                if ((isNum == true) && (num.ToLower().IndexOf("e") > -1))
                                {
                                    ptr = endPtr;
                                }
                            }
                        }
                    }
                    // With paramLimit, a separator wins over a later limiter, or over a '.'.
                    // Example: in "1.5, 2" the '.' is at 1, "1.5," fails IsNumber and the comma is
                    // at 3, so the atom is "1.5".
                    if (paramLimit == true)
                    {
                        int sepPtr = source.IndexOfAny(",\\".ToCharArray());
                        if (sepPtr != -1)
                        {
                            if ((ptr == -1) || (sepPtr < ptr) || (source[ptr] == '.'))
                            {
                                ptr = sepPtr;
                            }
                        }
                    }
                    // No limiter remains, so the rest of the text is the atom.
                    if (ptr == -1)
                    {
                        atom = source;
                        source = string.Empty;
                        res = ProcessRapidData(ref source, atom);
                    }
                    else
                    {
                        atom = source.Substring(0, ptr);
                        // Only uppercase "NOT" followed by a limiter is taken; its three letters
                        // are skipped and the operand after it is read with allowSign false.
                        if (atom == "NOT")
                        {
                            source = source.Substring(3);
                            res = FindExpression(ref source, false, paramLimit);
                            res.ExplicitSign = Expression.SignStyle.Not;
                        }
                        else
                        {
                            switch (source[ptr])
                            {
                                case ' ':
                                case '*':
                                case '+':
                                case ',':
                                case '-':
                                case '/':
                                case '<':
                                case '=':
                                case '>':
                                case '\\':
                                case '{':
                                    // The limiter is kept in source so that FindOperator, Parse or
                                    // the array reader can use it.
                                    source = source.Substring(ptr);
                                    res = ProcessRapidData(ref source, atom);
                                    break;
                                case '.':
                                    double num;
                                    // A numeric atom takes in its digits after the '.'. For any
                                    // other atom, source keeps the '.' so that ProcessRecordData
                                    // can read the component chain.
                                    if (IsNumber(atom, out num) == true)
                                    {
                                        ptr = source.IndexOfAny(_limiters, ptr + 1);
                                        if (ptr == -1)
                                        {
                                            atom = source;
                                            source = string.Empty;
                                        }
                                        else
                                        {
                                            atom = source.Substring(0, ptr);
                                            source = source.Substring(ptr);
                                        }
                                    }
                                    else
                                    {
                                        source = source.Substring(ptr);
                                    }
                                    res = ProcessRapidData(ref source, atom);
                                    break;
                                case '(':
                                    // '(' at position 0 is a parenthesised sub-expression. It is
                                    // parsed on its own without paramLimit and then returned as a
                                    // collection flagged Parenthesis. A result that is already a
                                    // parenthesised collection gets wrapped again, so "((a))"
                                    // keeps both levels.
                                    if (ptr == 0)
                                    {
                                        int idxFinal = FindCharClosed(source, '(', ')');
                                        if (idxFinal == -1)
                                        {
                                            res = Expression.CreateInvalidExp("(");
                                            source = source.Substring(1);
                                            break;
                                        }
                                        string parenContents = source.Substring(1, idxFinal - 1);
                                        res = Parse(parenContents);
                                        source = source.Substring(idxFinal + 1);
                                        ExpressionCollection expParenth = res as ExpressionCollection;
                                        if (expParenth != null)
                                        {
                                            if (expParenth.Parenthesis == true)
                                            {
                                                expParenth = new ExpressionCollection(res);
                                            }
                                        }
                                        else
                                        {
                                            expParenth = new ExpressionCollection(res);
                                        }

                                        expParenth.Parenthesis = true;
                                        res = expParenth;
                                    }
                                    else
                                    {
                                        // '(' after a name keeps the list in source so that
                                        // ProcessFunction can read it.
                                        source = source.Substring(ptr);
                                        res = ProcessRapidData(ref source, atom);
                                    }
                                    break;
                                case '"':
                                    {
                                        int closeQuotePtr = source.IndexOf('"', 1);
                                        // Text in front of the quote, or no closing quote and no
                                        // ']', makes the whole rest invalid and consumes it.
                                        if ((source[0] != '"' || (closeQuotePtr == -1 && source.IndexOf(']') == -1)))
                                        {
                                            res = Expression.CreateInvalidExp(source);
                                            source = string.Empty;
                                        }
                                        else
                                        {
                                            string text = null;
                                            if (source.IndexOf(']') != -1)
                                            {
                                                int idx = source.IndexOf(']');
                                                // LastIndexOf searches back from the first ']' over
                                                // positions idx down to 1. Example: "\"ab\"]x" gives
                                                // idx 4 and a quote at 3, so textLength is 2, text
                                                // is "ab", and source keeps "]x".
                                                int textLength = source.LastIndexOf('"', idx, idx) - 1;
                                                if (textLength > 0)
                                                {
                                                    text = source.Substring(1, textLength);
                                                    source = source.Substring(idx);
                                                }
                                            }
                                            // Used when no ']' was found or no closing quote lies
                                            // before it; for example "\"\"]" gives textLength 0 and
                                            // lands here.
                                            if (text == null)
                                            {
                                                // Takes the text between the opening quote and the
                                                // next quote.
                                                text = source.Substring(1, closeQuotePtr - 1);
                                                source = source.Substring(closeQuotePtr + 1);
                                            }
                                            res = Expression.CreateFromText(text);
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                }
                return res;

            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "FindExpression", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "FindExpression", exc);
            }
            return null;
        }

        /// <summary>
        /// Finds the first operator character and the first keyword operator, preferring the longer
        /// keyword when two start at the same index, and picks whichever comes first; a keyword
        /// wins a tie. The operator is consumed only if it starts the trimmed source. Otherwise
        /// null is returned and nothing but whitespace is removed.
        /// </summary>
        Operator FindOperator(ref string source)
        {
            try
            {
                source = source.Trim();

                int charIdx = source.IndexOfAny(Operator.OPS_CHAR);

                int keyWordIdx = -1;
                string keyWord = string.Empty;

                foreach (string op in Operator.OPS_STRING)
                {
                    int idx = source.IndexOf(op);
                    if (idx != -1)
                    {
                        if ((keyWord == string.Empty)
                            || (idx < keyWordIdx)
                            || ((idx == keyWordIdx)
                            && (op.Length > keyWord.Length)))
                        {
                            keyWord = op;
                            keyWordIdx = idx;
                        }
                    }
                }

                if ((charIdx == -1) && (keyWordIdx == -1))
                {
                    return null;
                }

                Operator op1 = null;
                if (keyWordIdx == -1)
                {
                    char op = source[charIdx];
                    op1 = Operator.CreateFromChar(op);
                }
                else if ((charIdx != -1) && (charIdx < keyWordIdx))
                {
                    char op = source[charIdx];
                    op1 = Operator.CreateFromChar(op);
                }
                else
                {
                    op1 = Operator.CreateFromText(keyWord);
                }

                if (op1 != null)
                {
                    // An operator found further along means the next token is not an operator, so
                    // Parse falls back to Operator.Empty.
                    if (source.StartsWith(op1.Text) == false)
                    {
                        op1 = null;
                    }
                    else
                    {
                        source = source.Substring(op1.Text.Length);
                    }
                }
                return op1;
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "FindOperator", exc);
            }
            return null;
        }

        /// <summary>
        /// Reads an operand, then operator and operand pairs, until source is used up. A single
        /// operand that consumes everything comes back as itself, not as a collection. Example: "a
        /// + b" gives the collection a, +, b.
        /// </summary>
        Expression Parse(ref string source, bool paramLimit)
        {
            try
            {
                Expression exp1 = FindExpression(ref source, true, paramLimit);
                if (source == string.Empty)
                {
                    return exp1;
                }

                ExpressionCollection res = new ExpressionCollection(exp1);
                while (source != string.Empty)
                {
                    string sourceBack = source;
                    Operator op = FindOperator(ref source);
                    if (op == null)
                    {
                        op = Operator.Empty;
                    }
                    // After an operator of priority 3 the operand is read without a sign or
                    // position literal.
                    Expression exp2 = FindExpression(ref source, (op.Priority != 3), paramLimit);
                    res.Add(op, exp2);

                    // Guards against an endless loop when a round consumes nothing. If the text so
                    // far contains ']', the rest is left in source for the caller; otherwise the
                    // rest is recorded as invalid and consumed.
                    if (sourceBack == source)
                    {
                        if (res.ToString().IndexOf(']') != -1)
                        {
                            break;
                        }
                        else
                        {
                            res.Add(op, Expression.CreateInvalidExp(source));
                            source = string.Empty;
                            break;
                        }
                    }

                    // When parsing a parameter, a comma or a '\' naming an optional argument ends
                    // the argument and is left in source for the caller to split on.
                    if (paramLimit == true)
                    {
                        source = source.Trim();
                        if ((source.Length > 0) && (source[0] == ',' || source[0] == '\\'))
                        {
                            break;
                        }
                    }
                }
                return res;
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "Parse", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "Parse", exc);
            }
            return null;
        }

        /// <summary>
        /// Only a call with disposing set releases anything, and it marks the object disposed
        /// first, so a second Dispose() does nothing. It disposes the server and any module and
        /// clears the type cache.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            try
            {
                if (!_isDisposed)
                {
                    if (disposing)
                    {
                        _isDisposed = true;
                        _rServer.Dispose();
                        if (_mServer != null)
                        {
                            _mServer.Dispose();
                        }
                        _dataTypes.Clear();
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "Dispose", exc);
            }
        }

        /// <summary>
        /// Public disposal entry; any exception is passed to ExceptionHelp.GenerateException.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "Dispose", exc);
            }
        }

        /// <summary>
        /// Sets the module URL and text position used by later symbol searches. A changed URL
        /// discards the module so that the next use rebuilds it for the new URL. The type cache is
        /// kept.
        /// </summary>
        public void SetContext(string url, TextPos pos)
        {
            try
            {
                if (url.StartsWith(DclBase.ControllerUrl))
                {
                    // Also removes the single separator character after the controller URL;
                    // InitModule puts it back as '/'.
                    url = url.Remove(0, DclBase.ControllerUrl.Length + 1);
                }
                bool differentUrl = (_contextURL != url);
                _contextURL = url;
                _searchProp.Line = (uint)pos.StartRow;
                _searchProp.Column = (uint)pos.StartColumn;
                if (differentUrl)
                {
                    if (_mServer != null)
                    {
                        _mServer.Dispose();
                        _mServer = null;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "SetContext", exc);
            }
        }

        /// <summary>
        /// Resolves a base type by type name through the RAPID type definition and caches it in the
        /// same table as the URL overload. On any exception it traces the error and returns an
        /// empty string, which is not cached.
        /// </summary>
        internal string GetBaseDataType(string dataType)
        {
            try
            {
                if (_dataTypes.ContainsKey(dataType) == true)
                {
                    return (string)_dataTypes[dataType];
                }

                RapidData rapidData = new RapidData(dataType);
                try
                {
                   RapidDataDefinition rdDef = rapidData.GetDataTypeDefinition();
                   _dataTypes.Add(dataType, rdDef.BaseDataType.Name);
                   return rdDef.BaseDataType.Name;
                }

                finally
                {
                    if (rapidData != null)
                    {
                        rapidData.Dispose();
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "GetBaseDataType", exc);
                return string.Empty;
            }
        }
        /// <summary>
        /// Public entry point. paramLimit is false, so commas and backslashes do not end the
        /// expression, and only the local copy of source is cut, not the caller's string.
        /// </summary>
        internal Expression Parse(string source)
        {
            try
            {
                return Parse(ref source, false);
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "Parse", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "Parse", exc);
            }
            return null;
        }
    }
}
