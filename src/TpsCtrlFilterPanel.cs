/*
 * Filter pad made of an upper-case text box, on-screen keys that append to it, a Backspace key
 * that trims it, and an optional panel of three radio buttons for the symbol scope. Nothing is
 * searched here: Apply only raises FilterButtonClick. The owner then reads FilterString,
 * CreateRegExp and ActiveScopeFilter to reload its list. The scope field is kept in step both
 * ways: setting ActiveScopeFilter checks the matching button, and checking a button writes the
 * field.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Filter pad laid over the lower part of a dialog: the user types or taps the start of a name
    /// and applies it; the optional view tab chooses the scope of the listed symbols.
    /// </summary>
    public class TpsCtrlFilterPanel : Panel
    {
        /// <summary>
        /// Thirty-seven keys: 26 letters, the underscore and 10 digits. At thirteen to a row they
        /// fill rows of 13, 13 and 11.
        /// </summary>
        private const string _KEYS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ_0123456789";

        private TpsResourceManager _tpsRM;
        private TextBox _txtFilter;
        private Panel _pnlView;
        private RadioButton[] _rbScopes;
        /// <summary>
        /// Starts as ALL, which matches the first radio button that InitializeComponent checks.
        /// </summary>
        private ScopeFilter _scopeFilter = ScopeFilter.ALL;

        /// <summary>Raised when the user applies the filter; the owner then reloads its list.</summary>
        public event EventHandler FilterButtonClick;

        public TpsCtrlFilterPanel()
        {
            try
            {
                _tpsRM = new TpsResourceManager();
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlFilterPanel", ex);
            }
        }

        /// <summary>Typed start of the names to list, upper case; empty means no filter.</summary>
        public string FilterString
        {
            get { return _txtFilter.Text; }
            // Null is stored as empty, so the Length checks in CreateRegExp and Backspace_Click
            // need no null test.
            set { _txtFilter.Text = (value == null ? string.Empty : value); }
        }

        /// <summary>Shows the view tab with the scope choice.</summary>
        public bool EnableViewTab
        {
            // Write-only. The view panel is visible as created, so callers set this to false to
            // hide the scope choice.
            set { _pnlView.Visible = value; }
        }

        public ScopeFilter ActiveScopeFilter
        {
            get { return _scopeFilter; }
            set
            {
                _scopeFilter = value;
                // Each button's Tag holds its ScopeFilter, so only the button for the value ends
                // up checked. Each change of Checked also fires Scope_CheckedChanged, which
                // ignores the buttons being unchecked. A value that is not among the three leaves
                // every button unchecked while the field holds it.
                foreach (RadioButton rb in _rbScopes)
                    rb.Checked = ((ScopeFilter)rb.Tag == value);
            }
        }

        /// <summary>
        /// The name pattern for symbol searches: "^" + filter + ".*", or empty (all names) when no
        /// filter is typed.
        /// </summary>
        public string CreateRegExp()
        {
            string regExp = string.Empty;
            try
            {
                // Example: the filter REG gives ^REG.*, and an empty filter leaves the pattern
                // empty.
                if (FilterString.Length > 0)
                    regExp = "^" + FilterString + ".*";
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CreateRegExp", ex);
            }
            return regExp;
        }

        /// <summary>
        /// Key i sits in column i % 13 and row i / 13, on a 39-pixel horizontal and 42-pixel
        /// vertical pitch. For example, key 14, 'O', lands at (47, 86). Each scope button's caption
        /// comes from a resource key built from its enum name, such as FILTPNL_TXT_SCOPE_ALL.
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = new Size(640, 190);
            this.BackColor = Color.Gainsboro;

            _txtFilter = new TextBox();
            _txtFilter.Name = "FilterText";
            _txtFilter.CharacterCasing = CharacterCasing.Upper;
            _txtFilter.Location = new Point(8, 8);
            _txtFilter.Size = new Size(300, 24);
            this.Controls.Add(_txtFilter);

            // One key per character, thirteen to a row.
            for (int i = 0; i < _KEYS.Length; i++)
            {
                AddButton(_KEYS[i].ToString(), new Point(8 + (i % 13) * 39, 44 + (i / 13) * 42), 37, new EventHandler(Key_Click));
            }
            AddButton(_tpsRM.GetString("FILTPNL_TXT_BACKSPACE"), new Point(320, 4), 90, new EventHandler(Backspace_Click));
            AddButton(_tpsRM.GetString("FILTPNL_TXT_APPLY"), new Point(530, 144), 100, new EventHandler(Apply_Click)).Name = "FilterApply";

            _pnlView = new Panel();
            _pnlView.Location = new Point(520, 4);
            _pnlView.Size = new Size(115, 130);
            _rbScopes = new RadioButton[3];
            ScopeFilter[] scopes = new ScopeFilter[] { ScopeFilter.ALL, ScopeFilter.INST, ScopeFilter.USER };
            for (int i = 0; i < scopes.Length; i++)
            {
                RadioButton rb = new RadioButton();
                rb.Text = _tpsRM.GetString("FILTPNL_TXT_SCOPE_" + scopes[i].ToString());
                rb.Tag = scopes[i];
                rb.Location = new Point(4, 4 + i * 40);
                rb.Size = new Size(108, 36);
                rb.CheckedChanged += new EventHandler(Scope_CheckedChanged);
                _rbScopes[i] = rb;
                _pnlView.Controls.Add(rb);
            }
            _rbScopes[0].Checked = true;
            this.Controls.Add(_pnlView);
        }

        private Button AddButton(string text, Point location, int width, EventHandler click)
        {
            Button bt = new Button();
            bt.Text = text;
            // The name is the caption, so key buttons are named by their character, and the Apply
            // button is renamed after it is created.
            bt.Name = text;
            bt.Location = location;
            bt.Size = new Size(width, 38);
            bt.Click += click;
            this.Controls.Add(bt);
            return bt;
        }

        private void Key_Click(object sender, EventArgs e)
        {
            try
            {
                // Appends the caption of the pressed key, which is the single character the key
                // was created with.
                FilterString = FilterString + ((Control)sender).Text;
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
                if (FilterString.Length > 0)
                    FilterString = FilterString.Substring(0, FilterString.Length - 1);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "Backspace_Click", ex);
            }
        }

        private void Scope_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            // Fires for the button that loses its check as well; only the newly checked button
            // writes the field.
            if (rb.Checked)
                _scopeFilter = (ScopeFilter)rb.Tag;
        }

        private void Apply_Click(object sender, EventArgs e)
        {
            try
            {
                // With no subscriber, applying does nothing.
                if (FilterButtonClick != null)
                    FilterButtonClick(this, EventArgs.Empty);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "Apply_Click", ex);
            }
        }
    }
}
