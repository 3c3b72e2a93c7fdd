/*
 * Lists the RAPID data symbols of one data type so the user can pick one, with fixed entries
 * placed ahead of the symbol names. Set DataType before calling Init, because Init reads it to
 * find the short type name that decides which entries are added. The two shorter Init overloads
 * call the three-argument one with addStarIfTarget true and an empty datatypeUrl. Each fixed entry
 * is inserted at index 0, so an entry inserted later lands ahead of those inserted earlier.
 */
using System;
using System.Globalization;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Represents a TpsCtrlArgumentBrowser extending the <c>ListView</c>
    /// This type (TpsCtrlArgumentBrowser) implements the visualization of RAPID elements
    /// as well as events corresponding to the selection of elements.
    /// </summary>
    /// <remarks>
    ///	Control names:
    /// <para>TpsCtrlArgumentBrowser</para>
    /// </remarks>
    public class TpsCtrlArgumentBrowser : ListView
    {
        private System.Drawing.Font _font;
        private ColumnHeader _col1;
        private ColumnHeader _col2;

        private bool _newEnabled;
        private bool _starEnabled;

        private TpsResourceManager _tpsRM;

        private string _dataType;

        /// <summary>
        /// Full or slash-qualified type name; Init uses only the part after the last slash to
        /// choose the fixed entries.
        /// </summary>
        public string DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                _dataType = value;
            }
        }

        /// <summary>
        /// Init sets this to true; nothing shown here sets it to false.
        /// </summary>
        public bool NewEnabled
        {
            get
            {
                return _newEnabled;
            }
        }
        public bool StarEnabled
        {
            get
            {
                return _starEnabled;
            }
        }

        /// <summary>
        /// TpsCtrlArgumentBrowser constructor
        /// </summary>
        public TpsCtrlArgumentBrowser() : base()
        {
            try
            {
                // Init members
                _tpsRM = new TpsResourceManager();
                // Sets the font, view mode and columns before the browser is first used.
                InitializeComponent();
                this.Name = "ChgInstArgBrw";
            }
            catch(System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlArgumentBrowser", ex);
            }
        }

        #region Dispose
        /// <summary>
        /// dispose unmanaged resources.
        /// </summary>
        /// <param name="disposing">disposing</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    // The IsDisposed check stops a second Dispose call from reaching the base
                    // class again.
                    base.Dispose(disposing);
                }

            }
            catch(System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }
        #endregion

        /// <summary>
        /// Initiate this argument browser
        /// </summary>
        /// <param name="values">
        /// The values to present in the Data selector dialog
        /// </param>
        public void Init(RobSymbolDynamic[] values)
        {
            try
            {
                // Calls the two-argument overload with true, so a robtarget list gets the "*"
                // entry.
                Init(values, true);
            }
            catch(System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init", ex);
            }
        }
        public void Init(RobSymbolDynamic[] values, bool addStarIfTarget)
        {
            try
            {
                Init(values,addStarIfTarget,string.Empty);
            }
            catch(System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init", ex);
            }
        }
        public void Init(RobSymbolDynamic[] values, bool addStarIfTarget, string datatypeUrl)
        {
            try
            {
                string shortTypeName;
                // A slash at index 0 is not cut off. Example: "RAPID/num" gives "num", while
                // "/num" stays "/num" and so matches none of the fixed type names.
                int slashPos = _dataType.LastIndexOf('/');
                if (slashPos > 0)
                    shortTypeName = _dataType.Substring(slashPos + 1);
                else
                    shortTypeName = _dataType;

                // Clear all items
                Items.Clear();
                _newEnabled = true;
                ListViewItem item;
                // Adds one item per symbol and keeps the symbol in Tag so activation handlers can
                // get it back.
                for (int i=0;i<values.Length;i++)
                {
                    RobSymbolDynamic val = values[i];
                    item = new ListViewItem(val.Name);
                    // Only symbol items set image 0; the fixed entries added below leave
                    // ImageIndex unset.
                    item.ImageIndex = 0;
                    item.Tag = val;
                    Items.Add(item);
                }
                // Sort the names
                Sorting = SortOrder.Ascending;
                // The symbols are sorted here, before any fixed entry is inserted.
                Sort();
                // Insert TRUE/FALSE if boolean
                RobSymbolDynamic sym;
                // Compares in lower case with the invariant culture, so "Bool" and "BOOL" both
                // match "bool".
                string st = shortTypeName.ToLower(CultureInfo.InvariantCulture);
                if (st == "bool")
                {
                    sym = new RobSymbolDynamic("FALSE", this._dataType, SymbolType.RAPIDVariable);
                    item = new ListViewItem(sym.Name);
                    item.Tag = sym;
                    Items.Insert(0, item);
                    // TRUE is inserted after FALSE, so TRUE goes ahead of FALSE.
                    sym = new RobSymbolDynamic("TRUE", this._dataType, SymbolType.RAPIDVariable);
                    item = new ListViewItem(sym.Name);
                    item.Tag = sym;
                    Items.Insert(0, item);
                }

                if (st == "robtarget")
                {
                    // insert "*"
                    if (addStarIfTarget)
                    {
                        // The "*" entry is added only when the caller asks for it; the
                        // one-argument Init always does.
                        sym = new RobSymbolDynamic("*", this._dataType, SymbolType.RAPIDVariable);
                        item = new ListViewItem(sym.Name);
                        item.Tag = sym;
                        Items.Insert(0, item);
                    }
                }

                if (st == "dionum")
                {
                    sym = new RobSymbolDynamic("1", this._dataType, SymbolType.RAPIDVariable);
                    item = new ListViewItem(sym.Name);
                    item.Tag = sym;
                    Items.Insert(0, item);
                    // "0" is inserted after "1", so "0" goes ahead of "1".
                    sym = new RobSymbolDynamic("0", this._dataType, SymbolType.RAPIDVariable);
                    item = new ListViewItem(sym.Name);
                    item.Tag = sym;
                    Items.Insert(0, item);
                }
                // The translated "new" entry is inserted last, so it goes ahead of every other
                // entry. Its type is datatypeUrl when one is given, otherwise DataType.
                sym = new RobSymbolDynamic(this._tpsRM.GetString("CINSTR_NEW"), (datatypeUrl == string.Empty ? _dataType : datatypeUrl), SymbolType.RAPIDVariable);
                item = new ListViewItem(sym.Name);
                item.Tag = sym;
                Items.Insert(0, item);

            }
            catch(System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init", ex);
            }
        }

        /// <summary>
        /// The two 318-pixel columns add up to 636, the width the base dialog gives the browser
        /// when no numpad is shown.
        /// </summary>
        private void InitializeComponent()
        {
            _font = TpsCtrlChangeInstruction.RapidFont;
            _col1 = new ColumnHeader();
            _col1.Width = 318;
            _col2 = new ColumnHeader();
            _col2.Width = 318;

            this.Font = _font;
            this.View = System.Windows.Forms.View.SmallIcon;
            this.ShowSelection = true;
            this.ShowNumberOfItems = true;
            this.SelectionEnabledOverScrollbuttons = true;
            this.ForeColor = Color.DarkGreen;
            this.Columns.Add(_col1);
            this.Columns.Add(_col2);
        }
    }
}
