// Stand-in for the controller data layer: a RAPID task and the jogging interface.
using System;
using DRAVEVIO.Robotics.Controllers.KernelDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public class Task : IDisposable
    {
        public Task(TaskInfo info)
        {
            throw new NotImplementedException();
        }

        public string GetRobTargetString(string toolName, string wobjName)
        {
            throw new NotImplementedException();
        }

        public SymbolInfo[] SearchSymbolBySymbolTypes(TextPos pos, SymbolType types, SymbolSearchMethod method, string scopeUrl, bool flag)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }

    public class Jogging : IDisposable
    {
        public static Jogging CreateDclJogging()
        {
            throw new NotImplementedException();
        }

        public bool GetPosition(out RobTarget target, CoordinateSystemType coordinateSystem)
        {
            throw new NotImplementedException();
        }

        public ProcessErrorCode GetPosition(ref JointTarget target)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
