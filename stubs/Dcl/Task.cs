// Stand-in for the controller data layer: a RAPID task and the jogging interface.
using System;
using System.Linq;
using DRAVEVIO.Robotics.Dcl.Model;
using DRAVEVIO.Robotics.Controllers.KernelDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public class Task : IDisposable
    {
        public Task(TaskInfo info)
        {
            if (!Ctl.Eq(info.Name, RapidProgram.TaskName))
            {
                throw Ctl.Error("No task " + info.Name);
            }
        }

        /// <summary>
        /// The current robot position (VirtualController.CurrentRobTarget) as a robtarget literal,
        /// after checking that the named tool and work object exist ("" = not given).
        /// </summary>
        public string GetRobTargetString(string toolName, string wobjName)
        {
            if (toolName != "" && Ctl.P.Lookup(toolName, null, 0, 0, s => s.Kind == NodeKind.Data && s.Type == "tooldata") == null)
            {
                throw Ctl.Error("No tool " + toolName, (int)ReturnCodeRobAPI.GetHomePositionNoValidTool);
            }
            if (wobjName != "" && Ctl.P.Lookup(wobjName, null, 0, 0, s => s.Kind == NodeKind.Data && s.Type == "wobjdata") == null)
            {
                throw Ctl.Error("No work object " + wobjName, (int)ReturnCodeRobAPI.GetHomePositionNoValidWObj);
            }
            if (!VirtualController.Calibrated)
            {
                throw Ctl.Error("Not calibrated", (int)ReturnCodeRobAPI.GetHomePositionNoReliableRef);
            }
            RobTarget rt = new RobTarget();
            rt.FillFromString(VirtualController.CurrentRobTarget);
            return rt.ToString();
        }

        /// <summary>The data types of one kind (Record, Atomic, Alias) of the system and the task's global ones.</summary>
        public SymbolInfo[] SearchSymbolBySymbolTypes(TextPos pos, SymbolType types, SymbolSearchMethod method, string scopeUrl, bool flag)
        {
            return Ctl.P.Symbols.Where(s => (Ctl.Kind(s) & types) != 0 && !s.Local && s.Scope == null && s.Name != "ANYTYPE#").Select(Ctl.Info).ToArray();
        }

        public void Dispose()
        {
        }
    }

    public class Jogging : IDisposable
    {
        public static Jogging CreateDclJogging()
        {
            return new Jogging();
        }

        /// <summary>The current position; false when the robot is not calibrated.</summary>
        public bool GetPosition(out RobTarget target, CoordinateSystemType coordinateSystem)
        {
            target = new RobTarget();
            target.FillFromString(VirtualController.CurrentRobTarget);
            return VirtualController.Calibrated;
        }

        public ProcessErrorCode GetPosition(ref JointTarget target)
        {
            target.FillFromString(VirtualController.CurrentJointTarget);
            return VirtualController.Calibrated ? ProcessErrorCode.Ok : ProcessErrorCode.Failed;
        }

        public void Dispose()
        {
        }
    }
}
