// Stand-in for the controller data layer: robot position values and kernel codes.
using System;
using System.Globalization;
using System.Linq;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    /// <summary>A malformed RAPID literal.</summary>
    public class RapidDataFormatException : Exception
    {
        public RapidDataFormatException(string message) : base(message)
        {
        }
    }

    /// <summary>Parses and prints nested RAPID aggregate literals of a fixed shape.</summary>
    internal static class Literal
    {
        public static double[][] Parse(string text, params int[] shape)
        {
            string s = (text ?? "").Replace(" ", "");
            if (!s.StartsWith("[[") || !s.EndsWith("]]"))
            {
                throw new RapidDataFormatException("Not a literal of " + shape.Length + " groups: " + text);
            }
            string[] groups = s.Substring(2, s.Length - 4).Split(new[] { "],[" }, StringSplitOptions.None);
            if (groups.Length != shape.Length)
            {
                throw new RapidDataFormatException("Expected " + shape.Length + " groups: " + text);
            }
            var v = new double[groups.Length][];
            for (int g = 0; g < groups.Length; g++)
            {
                string[] items = groups[g].Split(',');
                double d = 0;
                if (items.Length != shape[g] || items.Any(x => !double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out d)))
                {
                    throw new RapidDataFormatException("Group " + (g + 1) + " needs " + shape[g] + " numbers: " + text);
                }
                v[g] = items.Select(x => double.Parse(x, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            }
            return v;
        }

        /// <summary>Large values as RAPID writes them: 9E+09 for an unused external axis.</summary>
        public static string Print(double[][] v)
        {
            return v == null ? "" : "[" + string.Join(",", v.Select(g => "[" + string.Join(",", g.Select(d => d.ToString(Math.Abs(d) >= 1E9 ? "0.########E+00" : "G", CultureInfo.InvariantCulture))) + "]")) + "]";
        }
    }

    /// <summary>A robot position: [[x,y,z],[q1,q2,q3,q4],[cf1,cf4,cf6,cfx],[eax_a..eax_f]].</summary>
    public struct RobTarget
    {
        private double[][] _v;

        public void FillFromString(string value)
        {
            _v = Literal.Parse(value, 3, 4, 4, 6);
        }

        public override string ToString()
        {
            return Literal.Print(_v);
        }
    }

    /// <summary>Joint values: [[rax_1..rax_6],[eax_a..eax_f]].</summary>
    public struct JointTarget
    {
        private double[][] _v;

        public void FillFromString(string value)
        {
            _v = Literal.Parse(value, 6, 6);
        }

        public override string ToString()
        {
            return Literal.Print(_v);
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
