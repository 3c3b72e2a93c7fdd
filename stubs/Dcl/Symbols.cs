// Stand-in for the controller data layer: symbol handles, properties and search hits.
using System;
using DRAVEVIO.Robotics.Dcl.Model;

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
        private SymbolData _properties;
        private readonly SymbolInfo _info;

        public Symbol(SymbolInfo info, Module module)
        {
            _info = info;
        }

        /// <summary>The symbol's properties, read once (callers set Mode on them).</summary>
        public SymbolData Properties
        {
            get
            {
                if (_properties == null)
                {
                    Node n = _info == null ? null : Ctl.Resolve(_info.SymbolUrl);
                    if (n == null)
                    {
                        throw Ctl.Error("No symbol " + (_info == null ? "" : _info.SymbolUrl));
                    }
                    _properties = Ctl.Data(n);
                }
                return _properties;
            }
        }
    }

    /// <summary>A search hit: name, kind, URLs and two kind-dependent properties.</summary>
    public class RobSymbolDynamic : SymbolInfo
    {
        public RobSymbolDynamic(string name, string url, SymbolType type)
        {
            Name = name;
            Url = url;
            SymbolUrl = Ctl.Strip(url);
            Type = type;
        }

        public SymbolType Type { get; set; }
        public string NameOfDataType { get; set; }
        public string UrlOfDataType { get; set; }
        public int Prop3 { get; set; }
        public object Prop4 { get; set; }

        public static int GetDimension(RobSymbolDynamic symbol)
        {
            return symbol.Prop4 is Array ? ((Array)symbol.Prop4).Length : symbol.Prop4 is int ? (int)symbol.Prop4 : 0;
        }
    }

    public class ModuleInfo
    {
        public static ModuleInfo CreateFromUrl(string url)
        {
            string[] p = Ctl.Parts(url);
            if (p.Length < 3 || p[0] != "RAPID")
            {
                throw Ctl.Error("Not a module URL: " + url);
            }
            return new ModuleInfo { Url = Ctl.Full("RAPID/" + p[1] + "/" + p[2]), TaskInfo = TaskInfo.CreateFromUrl(url) };
        }

        public string Url { get; set; }
        public TaskInfo TaskInfo { get; set; }
    }

    public class TaskInfo
    {
        public static TaskInfo CreateFromUrl(string url)
        {
            string[] p = Ctl.Parts(url);
            if (p.Length < 2 || p[0] != "RAPID")
            {
                throw Ctl.Error("Not a task URL: " + url);
            }
            return new TaskInfo { Name = p[1], Url = Ctl.Full("RAPID/" + p[1]) };
        }

        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class RoutineInfo
    {
        public static RoutineInfo CreateFromUrl(string url)
        {
            return new RoutineInfo { SymbolUrl = Ctl.Strip(url) };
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

    /// <summary>The children of an instruction: its data object reference is its first argument passed by reference.</summary>
    public class ObjectChildren
    {
        internal TextPos Reference;

        public TextPos GetDataObjectReference()
        {
            return Reference ?? new TextPos();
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
