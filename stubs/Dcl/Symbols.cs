// Stand-in for the controller data layer: symbol handles, properties and search hits.
using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>A light symbol handle: Url is full, SymbolUrl has no controller prefix.</summary>
    public class SymbolInfo
    {
        public string Name { get; set; }
        public string SymbolUrl { get; set; }
        public string Url { get; set; }
    }

    /// <summary>The properties of one symbol.</summary>
    public class SymbolData
    {
        public string DataType { get; set; }
        public string DataTypeUrl { get; set; }
        public int Dimension { get; set; }
        public bool Required { get; set; }
        public SymbolTransferMode Mode { get; set; }
        public SymbolType SymbolType { get; set; }
    }

    public class Symbol
    {
        public Symbol(SymbolInfo info, Module module)
        {
            throw new NotImplementedException();
        }

        public SymbolData Properties
        {
            get { throw new NotImplementedException(); }
        }
    }

    /// <summary>A search hit: name, kind, URLs and two kind-dependent properties.</summary>
    public class RobSymbolDynamic
    {
        public RobSymbolDynamic(string name, string url, SymbolType type)
        {
            Name = name;
            Url = url;
            Type = type;
        }

        public string Name { get; set; }
        public string Url { get; set; }
        public SymbolType Type { get; set; }
        public string NameOfDataType { get; set; }
        public string UrlOfDataType { get; set; }
        public int Prop3 { get; set; }
        public object Prop4 { get; set; }

        public static int GetDimension(RobSymbolDynamic symbol)
        {
            throw new NotImplementedException();
        }
    }

    public class ModuleInfo
    {
        public static ModuleInfo CreateFromUrl(string url)
        {
            throw new NotImplementedException();
        }

        public string Url { get; set; }
        public TaskInfo TaskInfo { get; set; }
    }

    public class TaskInfo
    {
        public static TaskInfo CreateFromUrl(string url)
        {
            throw new NotImplementedException();
        }

        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class RoutineInfo
    {
        public static RoutineInfo CreateFromUrl(string url)
        {
            throw new NotImplementedException();
        }

        public string SymbolUrl { get; set; }
    }

    /// <summary>A parse-tree node of a module.</summary>
    public class ObjectInfo
    {
        public ObjectType Type { get; set; }
        public ObjectExpType ExpressionType { get; set; }
        public TextPos Position { get; set; }
        public string DataType { get; set; }
    }

    public class ObjectChildren
    {
        public TextPos GetDataObjectReference()
        {
            throw new NotImplementedException();
        }
    }

    public class ArgumentInfo
    {
        public TextPos Position { get; set; }
        public int ArgumentNumber { get; set; }
    }

    public class PreferableDataType
    {
        public string Name { get; set; }
    }
}
