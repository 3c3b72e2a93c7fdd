// Stand-in for the controller data layer: data types, data and their definitions.
using System;
using System.Linq;
using DRAVEVIO.Robotics.Dcl.Model;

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
        private readonly string _type;

        public RapidData(RapidDataInfo info)
        {
            if (info == null)
            {
                throw Ctl.Error("No data");
            }
            _type = (info.SymbolType & SymbolType.DATATYPE) != 0 ? info.Name : Ctl.Parts(info.DataType).LastOrDefault();
        }

        public RapidData(string dataTypeName)
        {
            _type = Ctl.Parts(dataTypeName).LastOrDefault() ?? dataTypeName;
        }

        /// <summary>num, dnum and their aliases.</summary>
        public static bool IsNumericRapidData(string typeName)
        {
            return Ctl.P.IsNumeric(typeName);
        }

        public RapidDataDefinition GetDataTypeDefinition()
        {
            if (Ctl.P.FindType(_type) == null)
            {
                throw Ctl.Error("Unknown data type " + _type);
            }
            return Definition(_type, _type);
        }

        static RapidDataDefinition Definition(string name, string type)
        {
            return new RapidDataDefinition
            {
                Name = name,
                DataType = new[] { new RapidDataDefinition { Name = type } },
                BaseDataType = new RapidDataDefinition { Name = Ctl.P.BaseType(type) },
                Components = Ctl.P.Components(type).Select(c => Definition(c.Name, c.Type)).ToArray()
            };
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Data-type and data catalogue.</summary>
    public class RapidDataBrowser : IDisposable
    {
        /// <summary>The types visible in a scope: "RAPID" = the system types, a task adds its modules' global types.</summary>
        public SymbolInfo[] GetDataTypes(string scopeUrl)
        {
            bool task = Ctl.Parts(scopeUrl).Length > 1;
            return Ctl.P.Symbols.Where(s => s.IsType && (s.Module.IsSystem || task && !s.Local) && s.Name != "ANYTYPE#").Select(Ctl.Info).ToArray();
        }

        /// <summary>The types of the data and parameters declared in the program.</summary>
        public SymbolInfo[] GetUsedDataTypes()
        {
            return Ctl.P.Modules.SelectMany(m => m.Symbols).Where(s => s.Kind == NodeKind.Data || s.Kind == NodeKind.Param)
                .Select(s => Ctl.P.FindType(s.Type, s.Module)).Where(t => t != null).Distinct().Select(Ctl.Info).ToArray();
        }

        /// <summary>A type by name (Url = type URL) or else global data by name (DataType = its type URL).</summary>
        public RapidDataInfo GetRapidData(string name)
        {
            Node n = Ctl.P.FindType(name) ?? Ctl.P.Lookup(name, null, 0, 0, s => s.Kind == NodeKind.Data);
            if (n == null)
            {
                throw Ctl.Error("No data type or data " + name);
            }
            return new RapidDataInfo
            {
                Name = n.Name,
                Url = Ctl.Url(n),
                DataType = n.IsType ? Ctl.Url(n) : Ctl.TypeUrl(n.Type, n.Module),
                SymbolType = Ctl.Kind(n)
            };
        }

        public RapidDataInfo GetRapidData(string taskName, string name)
        {
            if (!Ctl.Eq(taskName, RapidProgram.TaskName))
            {
                throw Ctl.Error("No task " + taskName);
            }
            return GetRapidData(name);
        }

        public void Dispose()
        {
        }
    }
}
