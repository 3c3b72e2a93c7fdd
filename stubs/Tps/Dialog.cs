// Stand-in for the pendant UI framework: the full-screen dialog page, its Input1 variant and
// the on-screen keyboard. A dialog is a child control laid over its parent's top-level control.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public class GTPUMasterDialog : Control
    {
        protected const int DialogWidth = 640;
        protected const int TitleHeight = 23;
        protected const int CommandBarHeight = 42;
        private readonly Label _title = new Label();
        private readonly Panel _mainPanel = new Panel();
        private readonly Panel _commandBar = new Panel();
        private readonly List<MenuItem> _barItems = new List<MenuItem>();
        private readonly MenuItem _actionItem = new MenuItem("OK");
        private readonly MenuItem _cancelItem = new MenuItem("Cancel");
        private MainMenu _menu;
        private bool _actionEnabled;
        private bool _cancelEnabled;

        public GTPUMasterDialog()
        {
            Size = new Size(DialogWidth, TitleHeight + 325 + CommandBarHeight);
            BackColor = Color.White;
            Visible = false;
            _title.SetBounds(0, 0, DialogWidth, TitleHeight);
            _title.BackColor = Color.SteelBlue;
            _title.ForeColor = Color.White;
            _title.ImageAlign = ContentAlignment.MiddleLeft;
            _title.TextAlign = ContentAlignment.MiddleLeft;
            _mainPanel.SetBounds(0, TitleHeight, DialogWidth, 325);
            _commandBar.SetBounds(0, Height - CommandBarHeight, DialogWidth, CommandBarHeight);
            _commandBar.BackColor = Color.LightGray;
            Controls.Add(_title);
            Controls.Add(_mainPanel);
            Controls.Add(_commandBar);
            _actionItem.Pinned = true;
            _cancelItem.Pinned = true;
            _actionItem.Click += delegate(object s, EventArgs e) { ActionItem_Click(s, e); };
            _cancelItem.Click += delegate(object s, EventArgs e) { CancelItem_Click(s, e); };
            Menu = new MainMenu();
        }

        /// <summary>Raised before closing, with DialogResult set; Cancel keeps the dialog open.</summary>
        public event CancelEventHandler Closing;

        /// <summary>Raised after the dialog has closed.</summary>
        public event EventHandler Closed;

        public DialogResult DialogResult { get; set; }

        /// <summary>The 16-pixel title icon.</summary>
        public Image Icon
        {
            get { return _title.Image; }
            set { _title.Image = value; }
        }

        public Panel MainPanel
        {
            get { return _mainPanel; }
        }

        /// <summary>The command bar; enabled ActionItem/CancelItem stay its last items.</summary>
        public MainMenu Menu
        {
            get { return _menu; }
            set
            {
                if (_menu != null)
                {
                    _menu.MenuItems.Changed -= MenuChanged;
                    _menu.MenuItems.Remove(_actionItem);
                    _menu.MenuItems.Remove(_cancelItem);
                }
                _menu = value;
                if (_menu != null)
                {
                    _menu.MenuItems.Changed += MenuChanged;
                }
                SyncPinnedItems();
            }
        }

        public MenuItem ActionItem
        {
            get { return _actionItem; }
        }

        public MenuItem CancelItem
        {
            get { return _cancelItem; }
        }

        public bool ActionItemEnabled
        {
            get { return _actionEnabled; }
            set { _actionEnabled = value; SyncPinnedItems(); }
        }

        public bool CancelItemEnabled
        {
            get { return _cancelEnabled; }
            set { _cancelEnabled = value; SyncPinnedItems(); }
        }

        /// <summary>Shows the dialog over the parent's top-level control and returns at once.</summary>
        public void ShowMe(Control parent)
        {
            Control host = parent == null ? null : (parent.FindForm() ?? parent);
            while (host != null && !(host is Form) && host.Parent != null)
            {
                host = host.Parent;
            }
            if (host != null && host != this && !host.Controls.Contains(this))
            {
                host.Controls.Add(this);
            }
            Location = Point.Empty;
            Visible = true;
            BringToFront();
            RefreshCommandBar();
        }

        /// <summary>Closes keeping the current DialogResult.</summary>
        public void CloseMe()
        {
            Close(false);
        }

        protected virtual void ActionItem_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close(true);
        }

        protected virtual void CancelItem_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close(true);
        }

        private void Close(bool askFirst)
        {
            if (askFirst && Closing != null)
            {
                CancelEventArgs args = new CancelEventArgs();
                Closing(this, args);
                if (args.Cancel)
                {
                    return;
                }
            }
            Control host = Parent;
            Visible = false;
            if (host != null)
            {
                host.Controls.Remove(this);
                host.Focus();
            }
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            _title.Text = "      " + Text;
        }

        private void SyncPinnedItems()
        {
            if (_menu == null)
            {
                return;
            }
            _menu.MenuItems.Remove(_actionItem);
            _menu.MenuItems.Remove(_cancelItem);
            if (_actionEnabled)
            {
                _menu.MenuItems.Insert(_menu.MenuItems.Count, _actionItem);
            }
            if (_cancelEnabled)
            {
                _menu.MenuItems.Insert(_menu.MenuItems.Count, _cancelItem);
            }
        }

        private void MenuChanged(object sender, EventArgs e)
        {
            RefreshCommandBar();
        }

        /// <summary>Renders the command bar: one button per item, updated in place when the items are the same.</summary>
        private void RefreshCommandBar()
        {
            List<MenuItem> items = new List<MenuItem>();
            if (_menu != null)
            {
                foreach (MenuItem item in _menu.MenuItems)
                {
                    items.Add(item);
                }
            }
            bool same = items.Count == _barItems.Count;
            for (int i = 0; same && i < items.Count; i++)
            {
                same = items[i] == _barItems[i];
            }
            if (!same)
            {
                foreach (Control c in _commandBar.Controls)
                {
                    c.Dispose();
                }
                _commandBar.Controls.Clear();
                _barItems.Clear();
                foreach (MenuItem item in items)
                {
                    System.Windows.Forms.Button b = new System.Windows.Forms.Button();
                    MenuItem target = item;
                    b.Click += delegate { BarButtonClick(target, b); };
                    _commandBar.Controls.Add(b);
                    _barItems.Add(item);
                }
            }
            int x = 0;
            for (int i = 0; i < items.Count; i++)
            {
                MenuItem item = items[i];
                Control b = _commandBar.Controls[i];
                int w = item.Width > 0 ? item.Width : 106;
                b.SetBounds(x, 2, w, CommandBarHeight - 4);
                x += w + 1;
                b.Text = item.Text + (item.Toggle && item.Pressed ? " *" : "");
                b.Enabled = item.Enabled;
                ((System.Windows.Forms.Button)b).Image = item.Pressed && item.ImageSelected != null ? item.ImageSelected : item.Image;
            }
        }

        private void BarButtonClick(MenuItem item, Control button)
        {
            if (!item.HasChildren)
            {
                item.PerformClick();
                return;
            }
            ContextMenuStrip popup = new ContextMenuStrip();
            foreach (MenuItem child in item.MenuItems)
            {
                ToolStripMenuItem entry = new ToolStripMenuItem(child.Text);
                MenuItem target = child;
                entry.Checked = child.Checked;
                entry.Enabled = child.Enabled;
                entry.Click += delegate { target.PerformClick(); };
                popup.Items.Add(entry);
            }
            item.PerformClick();
            popup.Show(button, new Point(0, 0), ToolStripDropDownDirection.AboveRight);
        }
    }

    /// <summary>Dialog with an info header (InfoPanel and four labels) above a shorter MainPanel.</summary>
    public class GTPUMasterDialog_Input1 : GTPUMasterDialog
    {
        private readonly Panel _infoPanel = new Panel();
        private readonly Label _labelAction = new Label();
        private readonly Label _labelItemType = new Label();
        private readonly Label _labelItem = new Label();
        private readonly Label _labelDescription = new Label();

        public GTPUMasterDialog_Input1()
        {
            _infoPanel.SetBounds(0, TitleHeight, DialogWidth, 100);
            _labelAction.SetBounds(4, 2, 632, 22);
            _labelItemType.SetBounds(4, 26, 200, 22);
            _labelItem.SetBounds(204, 26, 432, 22);
            _labelDescription.SetBounds(4, 50, 632, 46);
            _infoPanel.Controls.AddRange(new Control[] { _labelAction, _labelItemType, _labelItem, _labelDescription });
            Controls.Add(_infoPanel);
            MainPanel.SetBounds(0, _infoPanel.Bottom, DialogWidth, Height - CommandBarHeight - _infoPanel.Bottom);
        }

        public Panel InfoPanel
        {
            get { return _infoPanel; }
        }

        public Label LabelAction
        {
            get { return _labelAction; }
        }

        public Label LabelItemType
        {
            get { return _labelItemType; }
        }

        public Label LabelItem
        {
            get { return _labelItem; }
        }

        public Label LabelDescription
        {
            get { return _labelDescription; }
        }
    }

    /// <summary>On-screen keyboard: edits SelectedText; OK/Cancel as any dialog.</summary>
    public class AlphaPad : GTPUMasterDialog
    {
        private readonly TextBox _textBox = new TextBox();

        public AlphaPad()
        {
            _textBox.SetBounds(10, 20, DialogWidth - 20, 30);
            MainPanel.Controls.Add(_textBox);
            ActionItemEnabled = true;
            CancelItemEnabled = true;
        }

        public string SelectedText
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value ?? ""; }
        }
    }
}
