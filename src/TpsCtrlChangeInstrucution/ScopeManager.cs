/*
 * Finds RAPID symbols that can serve as instruction arguments by running recursive or
 * non-recursive symbol searches on Rapid, Task and Module objects. The three GetArguments
 * overloads chain into the last one. It searches at a text position for data or functions of a
 * parameter's type, adds routine parameters whose transfer mode fits, and can drop constants and
 * persistents when TypePersConst is set. Other methods search for functions by type, gather data
 * from every module of a task, find the routine that encloses a text position, and list the task's
 * record, atomic and alias types using the module URL given to the constructor.
 */
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl;
using System;
using System.Collections;

namespace DRAVEVIO.Robotics.Tps.Controls.TpsCtrlChangeInstrucution
{
    public class ScopeManager
    {
        private TextPos _textPos;
        private string _moduleUrl, _routineUrl;
        private bool _searchInScope = true;
        private bool _searchInBlock = true;
        /// <summary>
        /// When true, GetArguments drops constants and persistents from its position-based search.
        /// Parameters found by its second search are kept regardless.
        /// </summary>
        private bool _typePersConst;

        public bool TypePersConst 
        {
            set
            {
                _typePersConst = value;
            }
            get
            {
                return _typePersConst;
            }
        }

        public bool SearchInScope
        {
            set
            {
                _searchInScope = value;
                _searchInScope = true;
            }
            get
            {
                return _searchInScope;
            }
        }

        public bool SearchInBlock
        {
            set
            {
                _searchInBlock = value;
                _searchInBlock = true;
            }
            get
            {
                return _searchInBlock;
            }
        }

        public ScopeManager(TextPos textPos, string moduleUrl)
        {
            try
            {
                _textPos = textPos;
                _moduleUrl = moduleUrl;
                _routineUrl = _moduleUrl;
                _typePersConst = false;
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "ScopeManager", e);
            }
        }
        /// <summary>
        /// <para>
        /// Method is using the RECTURSIVE search-method of RAPID
        /// </para>
        /// <para>
        /// The search-argument depends on the position (textpos) in the routine.
        /// </para>
        /// <para>
        /// With given dataType as argument all the symbols matching this type is returned.
        /// </para>
        /// <para>
        /// Searchresult are filterede out
        /// </para>
        /// </summary>
        public RobSymbolDynamic[] GetArguments(Rapid r, string url, InstructionParameter param, TextPos textPos, bool showData, out string stDataType)
        {
            // The out value is set before the call, so it holds the parameter's type URL even if
            // the call fails.
            stDataType = param.DataTypeUrl;
            RobSymbolDynamic[] outArray = null;
            try
            {
                // Passes an empty pattern and continues through the overload that uses
                // SymbolTransferMode.None.
                outArray = GetArguments(r, url, param, textPos, showData, out stDataType, string.Empty);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetArguments", gex, "Overloaded method");
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetArguments", e, "Overloaded method");
            }
            return outArray;
        }
        /// <summary>
        /// <para>
        /// Method is using the RECTURSIVE search-method of RAPID
        /// </para>
        /// <para>
        /// The search-argument depends on the position (textpos) in the routine.
        /// </para>
        /// <para>
        /// With given dataType as argument and regular expression,
        /// all the symbols matching this is returned.
        /// </para>
        /// <para>
        /// Searchresult are filterede out
        /// </para>
        /// </summary>
        public RobSymbolDynamic[] GetArguments(Rapid r, string url, InstructionParameter param, TextPos textPos, bool showData, out string stDataType, string regExp)
        {
            stDataType = param.DataTypeUrl;
            RobSymbolDynamic[] outArray = null;
            try
            {
                // With mode None, GetSearchSymbolTypes asks for constants, variables and
                // persistents, and only parameters whose Prop3 equals None's value are kept.
                outArray = GetArguments(r, url, SymbolTransferMode.None, param, textPos, showData, out stDataType, regExp);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetArguments", gex, "Main method");
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetArguments", e, "Main method");
            }
            return outArray;
        }

        public RobSymbolDynamic[] GetArguments(Rapid r, string url, SymbolTransferMode mode, InstructionParameter param, TextPos textPos, bool showData, out string stDataType, string regExp)
        {
            stDataType = param.DataTypeUrl;
            // Thrown before the try block, so it reaches the caller without passing through
            // ExceptionHelp.
            if (r == null)
            {
                throw new ArgumentException("Argument r is equal to null");
            }

            RobSymbolDynamic[] outArray = null;
            try
            {
                ArrayList tempList = new ArrayList();
                ArrayList symbolDataArrList = new ArrayList();
                RobSymbolDynamic[] itemArray = null;
                string dType = param.DataTypeUrl;
                // A type URL containing the ANYTYPE# marker has it replaced by the default data
                // type before searching, and stDataType reports this resolved type.
                if (dType.IndexOf("ANYTYPE#") != -1)
                {
                    dType = dType.Replace("ANYTYPE#", TpsCtrlChangeInstruction.DefaultDatatype);
                }
                stDataType = dType;

                SearchPropertiesLimited prop;
                SearchPropertiesLimited.ResetSearchProperties(out prop);
                // The recursive search is anchored at textPos's start row and column, so the
                // results depend on where in the code the instruction sits.
                prop.Method = SymbolSearchMethod.Recursive;
                prop.Line = Convert.ToUInt32(textPos.StartRow);
                prop.Column = Convert.ToUInt32(textPos.StartColumn);

                // With showData, data symbols are chosen by transfer mode. Otherwise only
                // functions are searched.
                if (showData)
                {
                    prop.Types = GetSearchSymbolTypes(mode);
                }
                else
                {
                    prop.Types = SymbolType.Function;
                }
                // Only the part of the URL from /RAPID onward is passed to the search. A URL
                // without /RAPID skips both searches, and the method returns null.
                int idx = url.IndexOf("/RAPID");
                if (idx != -1)
                {
                    string urlTemp = url.Substring(idx);

                    itemArray = r.SearchSymbolsAndGetProperties(prop, dType, regExp, urlTemp);

                    if (showData)
                    {
                        // A second search, for routine parameters with the same type, pattern and
                        // position.
                        prop.Types = SymbolType.Parameter;
                        RobSymbolDynamic[] symbolDataArr = r.SearchSymbolsAndGetProperties(prop, dType, regExp, urlTemp);
                        if (symbolDataArr != null)
                        {
                            using (Rapid systemRapid = new Rapid())
                            {                            
                                foreach (RobSymbolDynamic symbol in symbolDataArr)
                                {
                                    // A parameter is kept when its Prop3 equals the requested
                                    // mode, or, in Input mode, when it is Pers, Var or InOut. For
                                    // example, mode Var keeps only parameters whose Prop3 equals
                                    // Var's value.
                                    if (symbol.Prop3 == Convert.ToInt32(mode) || (mode == SymbolTransferMode.Input && (symbol.Prop3 == (int)SymbolTransferMode.Pers || symbol.Prop3 == (int)SymbolTransferMode.Var || symbol.Prop3 == (int)SymbolTransferMode.InOut)))
                                    {
                                        symbolDataArrList.Add(symbol);
                                    }
                                }
                            }
                        }
                    }
                }

                // When the first search returns null, matching parameters are not returned either,
                // and the result is null.
                if (itemArray != null)
                {
                    for (int i = 0; i < itemArray.Length; i++)
                    {
                        // This filter applies only to results of the first search.
                        if (TypePersConst)
                        {
                            if (itemArray[i].Type != SymbolType.Constant && itemArray[i].Type != SymbolType.Persistent)
                                tempList.Add(i);
                        }
                        else
                        {
                            tempList.Add(i);
                        }
                    }

                    // tempList holds boxed int indexes into itemArray, followed by the parameter
                    // symbols, so the output lists filtered data or functions first and parameters
                    // after them.
                    foreach (RobSymbolDynamic symbol in symbolDataArrList)
                    { tempList.Add(symbol); }

                    outArray = new RobSymbolDynamic[tempList.Count];
                    for (int i = 0; i < tempList.Count; i++)
                    {
                        // The runtime type tells the two kinds apart. A RobSymbolDynamic is used
                        // as it is, and a boxed int is resolved through itemArray.
                        if (tempList[i] is RobSymbolDynamic)
                        {
                            outArray[i] = (RobSymbolDynamic)tempList[i];
                        }
                        else
                        {
                            outArray[i] = itemArray[(int)tempList[i]];
                        }
                    }
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetArguments", gex, "Main method");
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetArguments", e, "Main method");
            }
            return outArray;
        }
        /// <summary>
        /// Returns the @RobSymbolDynamic-objects of the functions matching a given dataType and regualr expression
        /// </summary>
        public RobSymbolDynamic[] GetFunctionArguments(Rapid r, string url, string dtUrl, string regExp)
        {
            if (r == null)
            {
                throw new ArgumentException("Argument r is equal to null");
            }

            RobSymbolDynamic[] itemArray = null;
            try
            {
                // Runs the same recursive function search as GetArguments without data, but with
                // no line or column set. The type URL is used as given, with no ANYTYPE#
                // replacement.
                SearchPropertiesLimited prop = new SearchPropertiesLimited();
                SearchPropertiesLimited.ResetSearchProperties(out prop);
                prop.Method = SymbolSearchMethod.Recursive;
                prop.Types = SymbolType.Function;
                int idx = url.IndexOf("/RAPID");
                if (idx != -1)
                {
                    string urlTemp = url.Substring(idx);
                    itemArray = r.SearchSymbolsAndGetProperties(prop, dtUrl, regExp, urlTemp);
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetFunctionArguments", gex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetFunctionArguments", e);
            }
            return itemArray;
        }

        /// <summary>
        /// Maps a transfer mode to kinds of data symbol. Var gives variables, Pers gives
        /// persistents, InOut gives both, and any other mode, such as None or Input, falls through
        /// to constants, variables and persistents.
        /// </summary>
        private SymbolType GetSearchSymbolTypes(SymbolTransferMode mode)
        {
            try
            {
                switch (mode)
                {
                    case SymbolTransferMode.Var:
                        {
                            return (SymbolType.Variable);
                        }
                    case SymbolTransferMode.Pers:
                        {
                            return (SymbolType.Persistent);
                        }
                    case SymbolTransferMode.InOut:
                        {
                            return (SymbolType.Variable | SymbolType.Persistent);
                        }
                    default:
                        {
                            break;
                        }
                }
                return (SymbolType.Constant | SymbolType.Variable | SymbolType.Persistent);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetSearchSymbolTypes", gex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetSearchSymbolTypes", e);
            }
            // Reached only if a catch handler returns instead of throwing.
            return SymbolType.None;
        }

        /// <summary>
        /// <para>
        /// Method is using the RECTURSIVE search-method of RAPID.
        /// </para>
        /// <para>
        /// With given dataType and the task-object all matching arguments
        /// will be returned from the task
        /// </para>
        /// </summary>
        /// <exception cref="Robotics.GeneralException"></exception>
        public RobSymbolDynamic[] GetArgumentsFromTask(Rapid r, string dataType, TaskInfo taskInfo)
        {
            RobSymbolDynamic[] outArray = null;
            try
            {
                RobSymbolDynamic[] moduleSymbols;
                SearchPropertiesLimited prop;
                SearchPropertiesLimited.ResetSearchProperties(out prop);
                // First lists the task's modules without recursion, then searches each module's
                // URL for data and parameters of dataType.
                prop.Types = SymbolType.Module;
                prop.Method = SymbolSearchMethod.NonRecursive;
                moduleSymbols = r.SearchSymbolsAndGetProperties(prop, String.Empty, String.Empty, taskInfo.Url);
                prop.Types = SymbolType.Constant | SymbolType.Variable | SymbolType.Persistent | SymbolType.Parameter;
                // These flags apply only to the per-module searches, because the module list has
                // already been fetched.
                prop.GlobalVisibility = true;
                prop.ReadOnly = true;
                prop.ReadWrite = true;
                prop.Recursive = true;
                ArrayList outList = new ArrayList();
                // Results of all modules are concatenated in module order; duplicates are not
                // removed. A module whose search gives null adds nothing.
                for (int i = 0; i < moduleSymbols.Length; i++)
                {
                    RobSymbolDynamic[] outArrayTemp = r.SearchSymbolsAndGetProperties(prop, dataType, String.Empty, moduleSymbols[i].Url);
                    if (outArrayTemp != null)
                    {
                        outList.AddRange(outArrayTemp);
                    }
                }
                outArray = new RobSymbolDynamic[outList.Count];
                for (int i = 0; i < outList.Count; i++)
                {
                    outArray[i] = (RobSymbolDynamic)outList[i];
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "GetArgumentsFromTask", gex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetArgumentsFromTask", e);
            }
            return outArray;
        }
        /// <summary>
        /// Method returns the routine in which the specified position is situated
        /// </summary>
        public string FindRoutineFromTextPos(TextPos textPos, string moduleUrl)
        {
            String foundRoutineUrl = String.Empty;
            try
            {
                TextPos Code, Header;
                // Routines are read from a Module opened on the moduleUrl argument, not on the URL
                // given to the constructor.
                ModuleInfo modInfo = ModuleInfo.CreateFromUrl(moduleUrl);

                using (Module module = new Module(modInfo))
                {
                    for (int i = 0; i < module.Routines.Length; i++)
                    {
                        String routineUrl = module.Routines[i].SymbolUrl;
                        module.GetSymbolDeclaration(routineUrl, out Code, out Header);
                        // A routine matches when its code rows enclose the position's rows. For
                        // example, code on rows 10 to 20 contains a position on rows 12 to 12. The
                        // loop does not stop at a match, so the last matching routine wins, and
                        // with no match the result stays empty.
                        if (Code.StartRow <= textPos.StartRow && Code.EndRow >= textPos.EndRow)
                        {
                            foundRoutineUrl = routineUrl;
                        }
                    }
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "FindRoutineFromTextPos", gex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "FindRoutineFromTextPos", e);
            }
            return foundRoutineUrl;
        }
        /// <summary>
        /// Method returns an ArrayList with all datatypes in the current task
        /// </summary>
        public ArrayList ListAllDataTypes()
        {
            ArrayList list = new ArrayList();
            try
            {
                // The task is derived from the module URL given to the constructor.
                TaskInfo taskInfo = TaskInfo.CreateFromUrl(_moduleUrl);
                using (Task t = new Task(taskInfo))
                {
                    // A default TextPos, the RAPID scope and the non-recursive method are used for
                    // all three searches.
                    TextPos txt = new TextPos();
                    SymbolInfo[] recInfo = t.SearchSymbolBySymbolTypes(txt, SymbolType.Record, SymbolSearchMethod.NonRecursive, "RAPID", true);
                    SymbolInfo[] atomicInfo = t.SearchSymbolBySymbolTypes(txt, SymbolType.Atomic, SymbolSearchMethod.NonRecursive, "RAPID", true);
                    SymbolInfo[] aliasInfo = t.SearchSymbolBySymbolTypes(txt, SymbolType.Alias, SymbolSearchMethod.NonRecursive, "RAPID", true);
                    // The list holds records first, then atomic types, then aliases, each group in
                    // the order its search returned it.
                    foreach (SymbolInfo info in recInfo)
                    {
                        list.Add(info);
                    }
                    foreach (SymbolInfo info in atomicInfo)
                    {
                        list.Add(info);
                    }
                    foreach (SymbolInfo info in aliasInfo)
                    {
                        list.Add(info);
                    }
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ListAllDataTypes", gex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ListAllDataTypes", e);
            }
            return list;
        }
    }
}
