// Stand-in for the pendant UI framework: the command bar model (MainMenu, MenuItem).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>Items of a command bar or popup; items added go before the pinned OK/Cancel items.</summary>
    public class MenuItemCollection : IEnumerable
    {
        private readonly List<MenuItem> _items = new List<MenuItem>();

        internal event EventHandler Changed;

        public int Count
        {
            get { return _items.Count; }
        }

        public MenuItem this[int index]
        {
            get { return _items[index]; }
        }

        public int Add(MenuItem item)
        {
            int index = _items.Count;
            while (index > 0 && _items[index - 1].Pinned)
            {
                index--;
            }
            Insert(index, item);
            return index;
        }

        internal void Insert(int index, MenuItem item)
        {
            if (item.Owner != null)
            {
                item.Owner.Remove(item);
            }
            item.Owner = this;
            _items.Insert(index, item);
            OnChanged();
        }

        public bool Contains(MenuItem item)
        {
            return _items.Contains(item);
        }

        public void Remove(MenuItem item)
        {
            int index = _items.IndexOf(item);
            if (index >= 0)
            {
                RemoveAt(index);
            }
        }

        public void RemoveAt(int index)
        {
            _items[index].Owner = null;
            _items.RemoveAt(index);
            OnChanged();
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }

    public class MainMenu
    {
        private readonly MenuItemCollection _items = new MenuItemCollection();

        public MenuItemCollection MenuItems
        {
            get { return _items; }
        }
    }

    /// <summary>A command-bar button; child items make it a popup menu.</summary>
    public class MenuItem
    {
        private string _text = "";
        private int _width;
        private bool _enabled = true;
        private bool _checked;
        private bool _pressed;
        private Image _image;
        private MenuItemCollection _items;

        public MenuItem()
        {
        }

        public MenuItem(string text)
        {
            _text = text ?? "";
        }

        public event EventHandler Click;

        internal MenuItemCollection Owner { get; set; }

        /// <summary>Kept at the end of its collection (a dialog's OK/Cancel item).</summary>
        internal bool Pinned { get; set; }

        public string Text
        {
            get { return _text; }
            set { _text = value ?? ""; Changed(); }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; Changed(); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; Changed(); }
        }

        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; Changed(); }
        }

        public bool Toggle { get; set; }

        public bool Pressed
        {
            get { return _pressed; }
            set { _pressed = value; Changed(); }
        }

        public Image Image
        {
            get { return _image; }
            set { _image = value; Changed(); }
        }

        public Image ImageSelected { get; set; }

        public MenuItemCollection MenuItems
        {
            get
            {
                if (_items == null)
                {
                    _items = new MenuItemCollection();
                    _items.Changed += delegate { Changed(); };
                }
                return _items;
            }
        }

        internal bool HasChildren
        {
            get { return _items != null && _items.Count > 0; }
        }

        /// <summary>Taps the item: nothing when disabled; a toggle item flips Pressed first.</summary>
        public void PerformClick()
        {
            if (!_enabled)
            {
                return;
            }
            if (Toggle)
            {
                Pressed = !_pressed;
            }
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }

        private void Changed()
        {
            if (Owner != null)
            {
                Owner.OnChanged();
            }
        }
    }
}
