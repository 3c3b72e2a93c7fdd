// Stand-in for the controller data layer: robot position values and kernel codes.
using System;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    /// <summary>A malformed RAPID literal.</summary>
    public class RapidDataFormatException : Exception
    {
        public RapidDataFormatException(string message) : base(message)
        {
        }
    }

    public struct RobTarget
    {
        private string _text;

        public void FillFromString(string value)
        {
            throw new NotImplementedException();
        }

        public override string ToString()
        {
            return _text ?? "";
        }
    }

    public struct JointTarget
    {
        private string _text;

        public void FillFromString(string value)
        {
            throw new NotImplementedException();
        }

        public override string ToString()
        {
            return _text ?? "";
        }
    }
}

namespace DRAVEVIO.Robotics.Controllers.KernelDomain
{
    public enum ProcessErrorCode
    {
        Ok,
        Failed
    }
}
