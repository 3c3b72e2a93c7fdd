// Stand-in for the controller data layer: instructions and their parameters.
using System;
using System.Linq;
using DRAVEVIO.Robotics.Dcl.Model;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>One argument or parameter of an instruction or function call.</summary>
    public class InstructionParameter
    {
        public InstructionParameter()
        {
        }

        public InstructionParameter(string name, bool required, string dataType, string value, int argumentNr, string dataTypeUrl)
        {
            Name = name;
            Required = required;
            DataType = dataType;
            Value = value;
            ArgumentNr = argumentNr;
            DataTypeUrl = dataTypeUrl;
        }

        public string Name { get; set; }
        public string Value { get; set; }
        public string DataType { get; set; }
        public string DataTypeUrl { get; set; }
        public bool Required { get; set; }
        public bool Visible { get; set; }
        public int ArgumentNr { get; set; }
        public int Dimension { get; set; }
        public Symbol Symbol { get; set; }

        internal InstructionParameter Clone()
        {
            return (InstructionParameter)MemberwiseClone();
        }
    }

    public class InstructionInfo
    {
        public InstructionInfo()
        {
        }

        public InstructionInfo(InstructionInfo other)
        {
            Name = other.Name;
            if (other.Parameters != null)
            {
                Parameters = new InstructionParameter[other.Parameters.Length];
                for (int i = 0; i < Parameters.Length; i++)
                {
                    Parameters[i] = other.Parameters[i] == null ? null : other.Parameters[i].Clone();
                }
            }
        }

        public string Name { get; set; }
        public InstructionParameter[] Parameters { get; set; }
    }

    /// <summary>A parsed instruction statement.</summary>
    public class Instruction
    {
        private readonly InstructionInfo _info;

        /// <summary>
        /// Parses the call at pos: every declared parameter, in declaration order, with the
        /// argument given for it (Value; "&lt;EXP&gt;" for a missing one but a switch) and Visible
        /// for optional ones that are present. RETURN and RAISE get one parameter: the statement's
        /// text, typed by the enclosing FUNC or errnum.
        /// </summary>
        public Instruction(string moduleUrl, TextPos pos, Module module)
        {
            Node call = module.Call(pos);
            if (call.Kind != NodeKind.Call)
            {
                _info = new InstructionInfo { Name = call.Kind.ToString().ToUpperInvariant() };
                _info.Parameters = new[] { new InstructionParameter { Value = call.Text, DataType = call.Kind == NodeKind.Raise ? "errnum" : call.Routine.Type ?? "" } };
                return;
            }
            Node routine = Ctl.Callee(call);
            if (routine == null)
            {
                throw Ctl.Error("Unknown instruction " + call.Name);
            }
            var given = Ctl.Match(call, routine);
            _info = new InstructionInfo { Name = routine.Name };
            _info.Parameters = module.GetRoutineInstrParameters(Ctl.Url(routine));
            foreach (InstructionParameter p in _info.Parameters)
            {
                Node arg = given.FirstOrDefault(kv => kv.Value != null && Ctl.Eq(kv.Value.Name, p.Name)).Key;
                p.Visible = arg != null || p.Required;
                p.Value = arg == null ? (p.DataType != "switch" ? "<EXP>" : "") : arg.Kids.Count > 0 ? arg.Kids[0].Text : "";
            }
        }

        public Instruction(InstructionInfo info, Module module)
        {
            _info = info;
        }

        public InstructionInfo Info
        {
            get { return _info; }
        }

        public InstructionInfo InstructionInformation
        {
            get { return _info; }
        }

        public string GetInstructionName()
        {
            return _info.Name;
        }

        public InstructionParameter[] GetInstructionParameters()
        {
            return _info.Parameters ?? new InstructionParameter[0];
        }

        /// <summary>True for an aggregate literal such as a robtarget written in the call.</summary>
        public bool CheckIfValueIsAliteral(string value)
        {
            return value != null && value.Trim().StartsWith("[");
        }
    }
}
