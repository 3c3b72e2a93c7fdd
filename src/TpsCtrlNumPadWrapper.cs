/*
 * On-screen number pad that edits the text of the text box given as Target rather than holding a
 * value of its own. Digit keys append, '-' toggles a leading minus, '.' is added at most once, and
 * Backspace drops the last character. OK closes only when the target text parses as an
 * invariant-culture double. OK and Cancel both record the result, hide the pad and raise Closed,
 * and the owner decides whether to keep or restore the text. Min and Max only feed the limits
 * label, which is shown when DisplayLimits is set.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Number pad placed at the right of the argument lists. Its keys edit the text of Target;
    /// OK and Cancel set DialogResult and raise Closed, the owner then restores or keeps the value.
    /// </summary>
    public class TpsCtrlNumPadWrapper : Control
    {
        /// <summary>
        /// Laid out three to a row in the order 7 8 9, 4 5 6, 1 2 3, then - 0 '.'.
        /// </summary>
        private const string _KEYS = "789456123-0.";

        private TpsResourceManager _tpsRM;
        private TextBox _target;
        private Label _lbLimits;
        private bool _displayLimits;
        /// <summary>
        /// The defaults span the whole double range, so the label shows those extremes until Min
        /// and Max are set.
        /// </summary>
        private double _min = double.MinValue;
        private double _max = double.MaxValue;
        /// <summary>
        /// None until OK or Cancel. Nothing here resets it, so after a close it keeps the last
        /// result.
        /// </summary>
        private DialogResult _dialogResult = DialogResult.None;

        public event EventHandler Closed;

        public TpsCtrlNumPadWrapper()
        {
            try
            {
                _tpsRM = new TpsResourceManager();
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlNumPadWrapper", ex);
            }
        }

        /// <summary>The text box the keys write into.</summary>
        public TextBox Target
        {
            get { return _target; }
            set { _target = value; }
        }

        public bool DisplayLimits
        {
            get { return _displayLimits; }
            // Each of these setters rebuilds the label text, so Min, Max and DisplayLimits can be
            // set in any order.
            set { _displayLimits = value; UpdateLimits(); }
        }

        public double Min
        {
            get { return _min; }
            set { _min = value; UpdateLimits(); }
        }

        public double Max
        {
            get { return _max; }
            set { _max = value; UpdateLimits(); }
        }

        public DialogResult DialogResult
        {
            get { return _dialogResult; }
        }

        /// <summary>
        /// Key i is in column i % 3 and row i / 3, on a 60 by 44 pixel pitch. The last row of keys
        /// starts at y 176, above Backspace at 220 and OK and Cancel at 262.
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = new Size(186, 300);
            this.BackColor = Color.Gainsboro;

            _lbLimits = new Label();
            _lbLimits.Location = new Point(4, 4);
            _lbLimits.Size = new Size(178, 36);
            _lbLimits.Visible = false;
            this.Controls.Add(_lbLimits);

            for (int i = 0; i < _KEYS.Length; i++)
            {
                AddButton(_KEYS[i].ToString(), new Point(4 + (i % 3) * 60, 44 + (i / 3) * 44), 58, new EventHandler(Key_Click));
            }
            AddButton(_tpsRM.GetString("FILTPNL_TXT_BACKSPACE"), new Point(4, 220), 178, new EventHandler(Backspace_Click));
            AddButton(_tpsRM.GetString("COMMON_TXT_OK"), new Point(4, 262), 88, new EventHandler(Ok_Click)).Name = "NumPadOK";
            AddButton(_tpsRM.GetString("COMMON_TXT_CANCEL"), new Point(94, 262), 88, new EventHandler(Cancel_Click)).Name = "NumPadCancel";
        }

        private Button AddButton(string text, Point location, int width, EventHandler click)
        {
            Button bt = new Button();
            bt.Text = text;
            bt.Name = text;
            bt.Location = location;
            bt.Size = new Size(width, 40);
            bt.Click += click;
            this.Controls.Add(bt);
            return bt;
        }

        /// <summary>
        /// The pad moves only when its parent changes, not when the parent resizes. Example: for a
        /// 640 by 480 client area and this 186 by 300 pad, it goes to (454, 138), since 480 - 300 -
        /// 42 = 138. A client shorter than 342 pixels pins y at 0.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // Stands at the right edge of the owner, beside the narrowed lists.
            if (Parent != null)
                this.Location = new Point(Parent.ClientSize.Width - this.Width, Math.Max(0, Parent.ClientSize.Height - this.Height - 42));
        }

        private void UpdateLimits()
        {
            // Min and Max fill format items 0 and 1 of the resource text. They are written in
            // invariant culture, the same culture OK parses with.
            _lbLimits.Text = string.Format(_tpsRM.GetString("NPWRPR_TXT_LIMITS"),
                _min.ToString(CultureInfo.InvariantCulture), _max.ToString(CultureInfo.InvariantCulture));
            _lbLimits.Visible = _displayLimits;
        }

        private void Key_Click(object sender, EventArgs e)
        {
            try
            {
                // Without a target, the keys do nothing.
                if (_target == null)
                    return;
                string key = ((Control)sender).Text;
                string text = _target.Text;
                // '-' toggles a leading minus: "12" becomes "-12" and back again. '.' is dropped
                // when the text already has one, so "1.5" stays "1.5"; every other key appends.
                if (key == "-")
                    text = text.StartsWith("-") ? text.Substring(1) : "-" + text;
                else if (key != "." || text.IndexOf('.') < 0)
                    text = text + key;
                _target.Text = text;
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "Key_Click", ex);
            }
        }

        private void Backspace_Click(object sender, EventArgs e)
        {
            try
            {
                if (_target != null && _target.Text.Length > 0)
                    _target.Text = _target.Text.Substring(0, _target.Text.Length - 1);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "Backspace_Click", ex);
            }
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            // OK gives back only a number: while the text is not one, the pad stays open.
            double number;
            // With no target, OK closes at once. NumberStyles.Float with invariant culture accepts
            // "-1.5" and "1e3", while "", "-" and "." keep the pad open.
            if (_target != null && !double.TryParse(_target.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return;
            Close(DialogResult.OK);
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        private void Close(DialogResult result)
        {
            try
            {
                // The result is stored before Closed fires, so handlers can read it from
                // DialogResult. The pad is only hidden, not removed, so it can be shown again.
                _dialogResult = result;
                this.Visible = false;
                if (Closed != null)
                    Closed(this, EventArgs.Empty);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "Close", ex);
            }
        }
    }
}
