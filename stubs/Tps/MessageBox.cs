// Stand-in for the pendant UI framework: non-blocking message boxes answered through a callback.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxEventArgs(DialogResult result, string buttonText)
        {
            DialogResult = result;
            ButtonText = buttonText;
        }

        public DialogResult DialogResult { get; private set; }
        public string ButtonText { get; private set; }
    }

    /// <summary>An open message box; Press answers it as a tap on that button would.</summary>
    public class MessageBoxForm : GTPUMasterDialog
    {
        private readonly MessageBoxEventHandler _callback;
        private readonly Dictionary<DialogResult, MenuItem> _buttons = new Dictionary<DialogResult, MenuItem>();

        internal MessageBoxForm(string text, string caption, MessageBoxButtons buttons, MessageBoxEventHandler callback)
        {
            _callback = callback;
            Text = caption;
            Message = text;
            Label label = new Label();
            label.SetBounds(10, 10, DialogWidth - 20, 200);
            label.Text = text;
            MainPanel.Controls.Add(label);
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    AddButton("OK", DialogResult.OK);
                    AddButton("Cancel", DialogResult.Cancel);
                    break;
                case MessageBoxButtons.YesNo:
                    AddButton("Yes", DialogResult.Yes);
                    AddButton("No", DialogResult.No);
                    break;
                default:
                    AddButton("OK", DialogResult.OK);
                    break;
            }
        }

        public string Message { get; private set; }

        /// <summary>Closes the box and calls back with the button's result and text.</summary>
        public void Press(DialogResult result)
        {
            MenuItem item;
            if (!_buttons.TryGetValue(result, out item))
            {
                throw new ArgumentException("No such button: " + result);
            }
            GTPUMessageBox.OpenBoxes.Remove(this);
            DialogResult = result;
            CloseMe();
            if (_callback != null)
            {
                _callback(this, new MessageBoxEventArgs(result, item.Text));
            }
            Dispose();
        }

        private void AddButton(string text, DialogResult result)
        {
            MenuItem item = new MenuItem(text);
            _buttons[result] = item;
            item.Click += delegate { Press(result); };
            Menu.MenuItems.Add(item);
        }
    }

    public static class GTPUMessageBox
    {
        private static readonly List<MessageBoxForm> _open = new List<MessageBoxForm>();

        /// <summary>Boxes shown and not yet answered, oldest first.</summary>
        public static IList<MessageBoxForm> OpenBoxes
        {
            get { return _open; }
        }

        public static DialogResult Show(Control parent, MessageBoxEventHandler callback, string text)
        {
            return Show(parent, callback, text, "", MessageBoxIcon.None, MessageBoxButtons.OK);
        }

        public static DialogResult Show(Control parent, MessageBoxEventHandler callback, string text, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            return Show(parent, callback, text, "", icon, buttons);
        }

        public static DialogResult Show(Control parent, MessageBoxEventHandler callback, string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons, bool topMost)
        {
            return Show(parent, callback, text, caption, icon, buttons);
        }

        public static DialogResult Show(Control parent, MessageBoxEventHandler callback, string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            MessageBoxForm box = new MessageBoxForm(text, caption, buttons, callback);
            _open.Add(box);
            box.ShowMe(parent);
            return DialogResult.None;
        }
    }
}
