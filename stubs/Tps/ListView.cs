// Stand-in for the pendant UI framework: the pendant list (single selection, drawn rows).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public class ColumnHeader : Component
    {
        public int Width { get; set; }
        public string Text { get; set; }
    }

    public class ColumnHeaderCollection
    {
        private readonly ListView _owner;
        private readonly List<ColumnHeader> _columns = new List<ColumnHeader>();

        internal ColumnHeaderCollection(ListView owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return _columns.Count; }
        }

        public ColumnHeader this[int index]
        {
            get { return _columns[index]; }
        }

        public int Add(ColumnHeader column)
        {
            _columns.Add(column);
            _owner.Invalidate();
            return _columns.Count - 1;
        }

        public ColumnHeader Add(string text, int width, HorizontalAlignment textAlign)
        {
            ColumnHeader column = new ColumnHeader();
            column.Text = text;
            column.Width = width;
            Add(column);
            return column;
        }
    }

    public class ListViewSubItem
    {
        public ListViewSubItem(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    /// <summary>Sub-items; [0] is the item's own text.</summary>
    public class ListViewSubItemCollection
    {
        private readonly ListViewItem _owner;
        private readonly List<ListViewSubItem> _more = new List<ListViewSubItem>();

        internal ListViewSubItemCollection(ListViewItem owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return _more.Count + 1; }
        }

        public ListViewSubItem this[int index]
        {
            get { return index == 0 ? _owner.TextItem : _more[index - 1]; }
        }

        public ListViewSubItem Add(string text)
        {
            ListViewSubItem item = new ListViewSubItem(text);
            _more.Add(item);
            return item;
        }
    }

    public class ListViewItem
    {
        internal readonly ListViewSubItem TextItem = new ListViewSubItem("");
        private ListViewSubItemCollection _subItems;

        public ListViewItem()
        {
        }

        public ListViewItem(string text)
        {
            TextItem.Text = text;
        }

        internal ListView Owner { get; set; }

        public string Text
        {
            get { return TextItem.Text; }
            set { TextItem.Text = value; Owner?.Invalidate(); }
        }

        public object Tag { get; set; }

        public bool Enabled { get; set; } = true;

        public int ImageIndex { get; set; } = -1;

        public int Index
        {
            get { return Owner == null ? -1 : Owner.Items.IndexOf(this); }
        }

        public bool Selected
        {
            get { return Owner != null && Owner.SelectedItem == this; }
            set
            {
                if (Owner == null)
                {
                    return;
                }
                if (value)
                {
                    Owner.SelectedIndex = Index;
                }
                else if (Selected)
                {
                    Owner.SelectedIndex = -1;
                }
            }
        }

        public ListViewSubItemCollection SubItems
        {
            get { return _subItems ?? (_subItems = new ListViewSubItemCollection(this)); }
        }
    }

    public class ListViewItemCollection : IEnumerable
    {
        private readonly ListView _owner;
        private readonly List<ListViewItem> _items = new List<ListViewItem>();

        internal ListViewItemCollection(ListView owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public ListViewItem this[int index]
        {
            get { return _items[index]; }
        }

        internal List<ListViewItem> List
        {
            get { return _items; }
        }

        public ListViewItem Add(ListViewItem item)
        {
            Insert(_items.Count, item);
            return item;
        }

        public ListViewItem Insert(int index, ListViewItem item)
        {
            item.Owner = _owner;
            _items.Insert(index, item);
            _owner.ItemInserted(index);
            return item;
        }

        public int IndexOf(ListViewItem item)
        {
            return _items.IndexOf(item);
        }

        public void RemoveAt(int index)
        {
            _items[index].Owner = null;
            _items.RemoveAt(index);
            _owner.ItemRemoved(index);
        }

        public void Clear()
        {
            foreach (ListViewItem item in _items)
            {
                item.Owner = null;
            }
            _items.Clear();
            _owner.ItemRemoved(-1);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    /// <summary>
    /// Pendant list: rows drawn by the control, one selected row, a tap on an enabled row
    /// selects it and raises ItemActivate. In SmallIcon view the columns lay the items out as a grid.
    /// </summary>
    public class ListView : TpsControl
    {
        private const int RowHeight = 28;
        private readonly ListViewItemCollection _items;
        private readonly ColumnHeaderCollection _columns;
        private int _selected = -1;
        private int _top;

        public ListView()
        {
            _items = new ListViewItemCollection(this);
            _columns = new ColumnHeaderCollection(this);
            BackColor = Color.White;
            Size = new Size(200, 200);
        }

        public event EventHandler ItemActivate;

        public ListViewItemCollection Items
        {
            get { return _items; }
        }

        public ColumnHeaderCollection Columns
        {
            get { return _columns; }
        }

        public View View { get; set; } = View.Details;
        public ColumnHeaderStyle HeaderStyle { get; set; } = ColumnHeaderStyle.Nonclickable;
        public SortOrder Sorting { get; set; }
        public bool ShowNumberOfItems { get; set; }
        public bool ShowSelection { get; set; } = true;
        public bool SelectionEnabledOverScrollbuttons { get; set; }
        public int BorderSize { get; set; } = 1;
        public ImageList SmallImageList { get; set; }

        public int SelectedIndex
        {
            get { return _selected; }
            set
            {
                _selected = value >= 0 && value < _items.Count ? value : -1;
                if (_selected >= 0)
                {
                    EnsureVisible(_selected);
                }
                Invalidate();
            }
        }

        public ListViewItem SelectedItem
        {
            get { return _selected >= 0 ? _items[_selected] : null; }
        }

        public ListViewItem TopItem
        {
            get { return _top < _items.Count ? _items[_top] : null; }
        }

        /// <summary>Selects the row and raises ItemActivate when it is enabled (what a tap does).</summary>
        public void ActivateItem(int index)
        {
            if (index < 0 || index >= _items.Count || !_items[index].Enabled)
            {
                return;
            }
            SelectedIndex = index;
            if (ItemActivate != null)
            {
                ItemActivate(this, EventArgs.Empty);
            }
        }

        public void EnsureVisible(int index)
        {
            int perPage = ItemsPerPage();
            if (index < _top)
            {
                _top = index;
            }
            else if (index >= _top + perPage)
            {
                _top = Math.Max(0, index - perPage + 1);
            }
            Invalidate();
        }

        /// <summary>Sorts the rows by Text.</summary>
        public void Sort()
        {
            ListViewItem selected = SelectedItem;
            List<ListViewItem> sorted = new List<ListViewItem>(_items.List);
            sorted.Sort(delegate(ListViewItem a, ListViewItem b)
            {
                int c = string.Compare(a.Text, b.Text, StringComparison.CurrentCultureIgnoreCase);
                return c != 0 ? c : _items.List.IndexOf(a) - _items.List.IndexOf(b);
            });
            _items.List.Clear();
            _items.List.AddRange(sorted);
            _selected = selected == null ? -1 : _items.IndexOf(selected);
            Invalidate();
        }

        internal void ItemInserted(int index)
        {
            if (_selected >= index)
            {
                _selected++;
            }
            Invalidate();
        }

        internal void ItemRemoved(int index)
        {
            if (index < 0 || index == _selected)
            {
                _selected = -1;
            }
            else if (index < _selected)
            {
                _selected--;
            }
            if (index < 0 || _top >= _items.Count)
            {
                _top = 0;
            }
            Invalidate();
        }

        private int GridColumns()
        {
            return View == View.Details ? 1 : Math.Max(1, _columns.Count);
        }

        private int ItemsPerPage()
        {
            return Math.Max(1, (Height - (ShowNumberOfItems ? RowHeight : 0)) / RowHeight) * GridColumns();
        }

        private int ColumnWidth(int column)
        {
            if (column < _columns.Count && _columns[column].Width > 0)
            {
                return _columns[column].Width;
            }
            return Width / GridColumns();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int perRow = GridColumns();
            for (int i = _top; i < _items.Count && i < _top + ItemsPerPage(); i++)
            {
                ListViewItem item = _items[i];
                int row = (i - _top) / perRow;
                int x = 0;
                for (int c = 0; c < (i - _top) % perRow; c++)
                {
                    x += ColumnWidth(c);
                }
                Rectangle cell = new Rectangle(x, row * RowHeight, View == View.Details ? Width : ColumnWidth((i - _top) % perRow), RowHeight);
                if (i == _selected && ShowSelection)
                {
                    g.FillRectangle(SystemBrushes.Highlight, cell);
                }
                Color color = !item.Enabled ? Color.Gray : (i == _selected && ShowSelection ? Color.White : ForeColor);
                if (SmallImageList != null && item.ImageIndex >= 0 && item.ImageIndex < SmallImageList.Images.Count)
                {
                    g.DrawImage(SmallImageList.Images[item.ImageIndex], cell.X + 2, cell.Y + 4);
                    cell.X += 24;
                }
                int subCount = View == View.Details ? item.SubItems.Count : 1;
                for (int s = 0; s < subCount; s++)
                {
                    int w = View == View.Details ? ColumnWidth(s) : cell.Width;
                    TextRenderer.DrawText(g, item.SubItems[s].Text, Font, new Rectangle(cell.X + 4, cell.Y, w - 4, RowHeight), color,
                        TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                    cell.X += w;
                }
            }
            if (ShowNumberOfItems && _items.Count > 0)
            {
                string counter = string.Format("{0} of {1}", Math.Min(_top + ItemsPerPage(), _items.Count), _items.Count);
                TextRenderer.DrawText(g, counter, Font, new Rectangle(0, Height - RowHeight, Width - 4, RowHeight), Color.Gray,
                    TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
            }
            if (BorderSize > 0)
            {
                ControlPaint.DrawBorder(g, ClientRectangle, Color.Gray, ButtonBorderStyle.Solid);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int perRow = GridColumns();
            int column = 0;
            int x = e.X;
            while (column < perRow - 1 && x >= ColumnWidth(column))
            {
                x -= ColumnWidth(column);
                column++;
            }
            ActivateItem(_top + (e.Y / RowHeight) * perRow + column);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            _top = Math.Max(0, Math.Min(_items.Count - 1, _top - Math.Sign(e.Delta) * GridColumns()));
            Invalidate();
        }
    }
}
