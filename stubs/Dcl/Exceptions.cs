// Stand-in for the controller data layer: exceptions and error reporting.
using System;

namespace DRAVEVIO.Robotics
{
    /// <summary>Error raised by the data layer; HResult carries the controller's error code.</summary>
    public class GeneralException : Exception
    {
        public GeneralException(string message, int hresult) : base(message)
        {
            HResult = hresult;
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>HRESULT codes of the controller API.</summary>
    public enum ReturnCodeRobAPI
    {
        GetHomePositionNoValidTool = unchecked((int)0xC0048501),
        GetHomePositionNoValidWObj = unchecked((int)0xC0048502),
        GetHomePositionNoReliableRef = unchecked((int)0xC0048503)
    }

    /// <summary>Reports errors on the error console. Only ReThrowException throws.</summary>
    public static class ExceptionHelp
    {
        public static void GenerateException(object source, string method, Exception e, params string[] info)
        {
            Report("error", source, method, e, info);
        }

        public static void ReThrowException(object source, string method, GeneralException e, params string[] info)
        {
            throw e;
        }

        public static void HandleException(object source, string method, Exception e)
        {
            Report("handled", source, method, e, null);
        }

        public static void TraceHandledSystemExceptions(object source, string method, Exception e, params string[] info)
        {
            Report("trace", source, method, e, info);
        }

        public static void TraceUnhandledSystemExceptions(object source, string method, Exception e, params string[] info)
        {
            Report("trace", source, method, e, info);
        }

        internal static void Report(string kind, object source, string method, Exception e, string[] info)
        {
            string where = source == null ? "" : (source as string ?? source.GetType().Name);
            Console.Error.WriteLine("[{0}] {1}.{2}: {3} {4}", kind, where, method,
                e == null ? "" : e.GetType().Name + ": " + e.Message,
                info == null ? "" : string.Join(" ", info));
        }
    }

    /// <summary>Last-chance handler: reports and returns.</summary>
    public static class ExceptionHandler
    {
        public static void HandleException(object source, string method, Exception e)
        {
            ExceptionHelp.Report("handled", source, method, e, null);
        }
    }

    public static class NetTrace
    {
        public static void Write(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }
    }

    public static class DclConsole
    {
        public static void WriteLine(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }
    }

    public static class DclBase
    {
        /// <summary>Prefix of full URLs: a local controller name.</summary>
        public static string ControllerUrl
        {
            get { return "local"; }
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl.Data
{
    internal static class DataNamespace
    {
    }
}

namespace DRAVEVIO.Robotics.Dcl.Base
{
    internal static class BaseNamespace
    {
    }
}

namespace DRAVEVIO.Robotics.Controllers
{
    internal static class ControllersNamespace
    {
    }
}
