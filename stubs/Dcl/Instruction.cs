// Stand-in for the controller data layer: instructions and their parameters.
using System;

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
        public Instruction(string moduleUrl, TextPos pos, Module module)
        {
            throw new NotImplementedException();
        }

        public Instruction(InstructionInfo info, Module module)
        {
            throw new NotImplementedException();
        }

        public InstructionInfo Info
        {
            get { throw new NotImplementedException(); }
        }

        public InstructionInfo InstructionInformation
        {
            get { throw new NotImplementedException(); }
        }

        public string GetInstructionName()
        {
            throw new NotImplementedException();
        }

        public InstructionParameter[] GetInstructionParameters()
        {
            throw new NotImplementedException();
        }

        public bool CheckIfValueIsAliteral(string value)
        {
            throw new NotImplementedException();
        }
    }
}
