// Stand-in for the controller data layer: data types, data and their definitions.
using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public class RapidDataInfo
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string DataType { get; set; }
        public SymbolType SymbolType { get; set; }
    }

    /// <summary>Record-type tree of a data type.</summary>
    public class RapidDataDefinition
    {
        public string Name { get; set; }
        public RapidDataDefinition[] DataType { get; set; }
        public RapidDataDefinition BaseDataType { get; set; }
        public RapidDataDefinition[] Components { get; set; }
    }

    public class RapidData : IDisposable
    {
        public RapidData(RapidDataInfo info)
        {
            throw new NotImplementedException();
        }

        public RapidData(string dataTypeName)
        {
            throw new NotImplementedException();
        }

        public static bool IsNumericRapidData(string typeName)
        {
            throw new NotImplementedException();
        }

        public RapidDataDefinition GetDataTypeDefinition()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Data-type and data catalogue.</summary>
    public class RapidDataBrowser : IDisposable
    {
        public SymbolInfo[] GetDataTypes(string scopeUrl)
        {
            return new SymbolInfo[0];
        }

        public SymbolInfo[] GetUsedDataTypes()
        {
            return new SymbolInfo[0];
        }

        public RapidDataInfo GetRapidData(string name)
        {
            throw new NotImplementedException();
        }

        public RapidDataInfo GetRapidData(string taskName, string name)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
