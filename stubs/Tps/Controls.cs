// Stand-in for the pendant UI framework: basic controls, fonts and sort order on System.Windows.Forms.
using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>Base of custom-drawn pendant controls.</summary>
    public class TpsControl : System.Windows.Forms.Control
    {
        public TpsControl()
        {
            SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer
                | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint
                | System.Windows.Forms.ControlStyles.UserPaint, true);
        }
    }

    public class Button : System.Windows.Forms.Button
    {
        public Button()
        {
            BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
        }
    }

    public class TpsLabel : System.Windows.Forms.Label
    {
    }

    public class TabControl : System.Windows.Forms.TabControl
    {
    }

    public class TabPage : System.Windows.Forms.TabPage
    {
    }

    public enum SortOrder
    {
        None,
        Ascending
    }

    public static class TpsFont
    {
        public static readonly Font Font10b = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold, GraphicsUnit.Pixel);
        public static readonly Font Font12b = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold, GraphicsUnit.Pixel);
        public static readonly Font Font16b = new Font(FontFamily.GenericSansSerif, 16f, FontStyle.Bold, GraphicsUnit.Pixel);
        public static readonly Font RapidFont = new Font(FontFamily.GenericMonospace, 10f, FontStyle.Regular);
    }
}

namespace DRAVEVIO.Robotics.Tps.Filesystem
{
    internal static class FilesystemNamespace
    {
    }
}

namespace DRAVEVIO.Robotics.Tps.Controls.Dialogs
{
    internal static class DialogsNamespace
    {
    }
}
