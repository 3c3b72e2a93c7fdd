// Stand-in for the controller data layer: one loaded RAPID module.
using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public class Module : IDisposable
    {
        public Module(ModuleInfo info)
        {
            Info = info;
        }

        public ModuleInfo Info { get; private set; }

        public SymbolInfo[] Routines
        {
            get { return new SymbolInfo[0]; }
        }

        public string GetText(TextPos pos)
        {
            throw new NotImplementedException();
        }

        public string GetText(int startRow, int endRow)
        {
            throw new NotImplementedException();
        }

        public ObjectInfo GetObject(TextPos pos, ObjectDestination destination)
        {
            throw new NotImplementedException();
        }

        public ObjectInfo GetStatement(TextPos pos)
        {
            throw new NotImplementedException();
        }

        public object GetObjectChildren(TextPos pos)
        {
            throw new NotImplementedException();
        }

        public object GetObjectListExt(string url, RobObjectListType listType, out TextPos extent)
        {
            throw new NotImplementedException();
        }

        public TextPos GetTextPosFromArgumentNr(TextPos instructionPos, int argumentNr)
        {
            throw new NotImplementedException();
        }

        public SymbolInfo GetSymbol(TextPos pos)
        {
            throw new NotImplementedException();
        }

        public void GetSymbolDeclaration(string symbolUrl, out TextPos code, out TextPos header)
        {
            throw new NotImplementedException();
        }

        public SymbolData GetSymbolProperties(string symbolUrl)
        {
            throw new NotImplementedException();
        }

        public SymbolInfo GetRoutine(string name)
        {
            throw new NotImplementedException();
        }

        public SymbolInfo GetRoutine(TextPos pos)
        {
            throw new NotImplementedException();
        }

        public SymbolInfo GetFunction(string name)
        {
            throw new NotImplementedException();
        }

        public SymbolInfo[] GetRoutineParameters(string routineUrl)
        {
            throw new NotImplementedException();
        }

        public InstructionParameter[] GetRoutineInstrParameters(string routineSymbolUrl)
        {
            throw new NotImplementedException();
        }

        public ArgumentInfo[] GetRoutineArguments(TextPos callPos)
        {
            return new ArgumentInfo[0];
        }

        public PreferableDataType[] GetPreferableDataTypes(string instructionName, string parameterName)
        {
            return new PreferableDataType[0];
        }

        public TextCollection GenerateInstructionTemplate(string routineName, TextPos pos)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
