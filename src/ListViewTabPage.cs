/*
 * Builds a tab page holding one list view that fills it, in small-icon view with green text in the
 * shared RAPID font, showing an item count and two unlabeled left-aligned columns. The constructor
 * creates the list view, the read-only ListView property hands it to callers to fill, and Dispose
 * releases it with the page.
 */
using System;
using System.Drawing;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Color = System.Drawing.Color;
using DataFormats = System.Windows.Forms.DataFormats;
using Cursors = System.Windows.Forms.Cursors;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    internal class ListViewTabPage : TabPage
    {
        private ListView _listView;
        private Font _font;

        internal ListViewTabPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (GeneralException ex)
            {
                Dcl.ExceptionHelp.ReThrowException(this, "ListViewTabPage", ex);
            }
            catch (Exception e)
            {
                Dcl.ExceptionHelp.GenerateException(this, "ListViewTabPage", e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (_listView != null)
                    {
                        _listView.Dispose();
                    }
                    _listView = null;
                }
                base.Dispose(disposing);
            }
            catch (Exception e)
            {
                Dcl.ExceptionHelp.HandleException(this, "Dispose", e);
            }
        }

        public ListView ListView
        {
            get
            {
                return _listView;
            }
        }

        /// <summary>
        /// The page size must be set first because the list view copies it and both column widths
        /// come from Width: with 596 pixels the first column is 596/2 - 30 = 268 and the second
        /// 298.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                Size = new Size(596, 182);

                _listView = new ListView();
                _font = TpsCtrlChangeInstruction.RapidFont;
                _listView.Location = new Point(0, 0);
                _listView.Size = this.Size;
                _listView.View = System.Windows.Forms.View.SmallIcon;
                _listView.Font = _font;
                _listView.ForeColor = Color.Green;
                _listView.ShowNumberOfItems = true;
                _listView.SelectionEnabledOverScrollbuttons = true;
                _listView.BorderSize = 0;
                _listView.Columns.Add(string.Empty, this.Width/2 - 30, System.Windows.Forms.HorizontalAlignment.Left);
                _listView.Columns.Add(string.Empty, this.Width/2, System.Windows.Forms.HorizontalAlignment.Left);

                Controls.Add(_listView);
            }
            catch (GeneralException ex)
            {
                Dcl.ExceptionHelp.ReThrowException(this, "InitializeComponent", ex);
            }
            catch (Exception e)
            {
                Dcl.ExceptionHelp.GenerateException(this, "InitializeComponent", e);
            }
        }
    }
}
