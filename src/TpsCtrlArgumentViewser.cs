/*
 * Shows a RAPID instruction's arguments as one horizontally scrollable line of text, with one
 * argument highlighted, and reports clicks on arguments. Callers hand over a list of
 * TpsCtrlArgumentViewerItem objects. Their raw texts are joined into InstructionText, and their
 * formatted texts are measured to give the pixel width that drives the scroll buttons. Painting
 * goes through an off-screen bitmap: the background, frame and scroll images are drawn first, then
 * each argument in order, and the result is copied to the screen. Mouse presses either shift the
 * shared scroll offset by ten pixels or hit-test the arguments, update SelectedIndex and raise
 * ArgumentClicked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public class TpsCtrlArgumentViewser : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl
    {
        /// <summary>
        /// Raised when a mouse press in the text area lands on an argument whose index is above
        /// zero; subscribers read SelectedIndex or SelectedText afterwards.
        /// </summary>
        public event EventHandler ArgumentClicked;

        #region Fields

        /// <summary>
        /// Gap in pixels between the control edges and the scroll images; also the margin at which
        /// the selected argument counts as running off the right edge.
        /// </summary>
        private int _paddingLeft = 3;
        /// <summary>
        /// Doubled and taken off the control width for the first layout box in DrawText; each item
        /// then replaces that width with its own measured width.
        /// </summary>
        private int _paddingTextLeft = 30;
        /// <summary>
        /// Height of the text row, centred vertically: in a 40-pixel-high control the row starts at
        /// (40 - 28) / 2 = 6.
        /// </summary>
        private int _textHeight = 28;

        /// <summary>
        /// Screen left edge and width of the highlighted argument as last painted; they stay -1
        /// until a paint has drawn a selection, and EnsureSelectionVisible reads them.
        /// </summary>
        private int _selectionLeft = -1;
        private int _selectionWidth = -1;

        private Font _font;

        private Color _colorSelection = Color.Blue;
        private Color _colorText = Color.DarkGreen;

        /// <summary>
        /// Horizontal offset added to every text position; zero when unscrolled and negative when
        /// the text is shifted left, so -40 draws everything 40 pixels further left.
        /// </summary>
        private int _scrollIndex;

        /// <summary>
        /// Bounds of the scroll images, used both for drawing them and for hit-testing mouse
        /// presses.
        /// </summary>
        private Rectangle _scrollRectLeft;
        private Rectangle _scrollRectRight;

        private Image _imgScrollLeft;
        private Image _imgScrollRight;

        private SolidBrush _solidBrush;
        private Pen _pen;
        /// <summary>
        /// Configured so that white pixels of the scroll images are drawn transparent.
        /// </summary>
        private ImageAttributes _imageAttribute;

        /// <summary>
        /// Held by reference: the Arguments getter hands out this same list, so callers can change
        /// items in it and then call UpdateArgumentList.
        /// </summary>
        private List<TpsCtrlArgumentViewerItem> _argumentArray;
        // This string containts the text from the underlying ArgumentItems
        private string _instructionText;
        /// <summary>
        /// Summed measured width in pixels of all formatted argument texts, truncated to an int;
        /// compared with the control width to decide whether scrolling applies.
        /// </summary>
        private int _instructionTextLength;

        /// <summary>
        /// Index into the argument list; -1 means nothing is selected.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// When true, item 0 cannot be picked with the mouse, and the comma or semicolon after the
        /// selected argument is drawn in the text colour.
        /// </summary>
        private bool _drawInstruction = true;

        /// <summary>
        /// Set only by ShowHideScrollButtons; these flags gate both the drawing of the scroll
        /// images and the handling of presses on them.
        /// </summary>
        private bool _showLeftScrollbtn;
        private bool _showRightScrollbtn;

        /// <summary>
        /// Off-screen buffer the whole control is drawn into before being copied to the screen; it
        /// is recreated, along with its Graphics, on every resize.
        /// </summary>
        private Bitmap _bmpOffscreen;
        private Graphics _gxOffScreen;

        #endregion Fields

        #region Properties

        public List<TpsCtrlArgumentViewerItem> Arguments
        {
            get
            {
                return _argumentArray;
            }
            set
            {
                try
                {
                    // The list is stored as given and measured at once, which needs the off-screen
                    // Graphics created in the constructor.
                    _argumentArray = value;
                    _instructionText = CreateInstructionText();
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "set_Arguments", exc);
                }
            }
        }

        public string InstructionText
        {
            get
            {
                return _instructionText;
            }
        }
        public string SelectedText
        {
            get
            {
                try
                {
                    // Index 0 is excluded, so a selected first item yields an empty string, the
                    // same as no selection.
                    if (_selectedIndex > 0 && _selectedIndex < _argumentArray.Count)
                    {
                        string text = _argumentArray[SelectedIndex].Text;
                        // Strips spaces and commas from both ends, so an item " 100," gives "100".
                        text = text.Trim(" ,".ToCharArray());
                        return text;
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException
                    (
                        this,
                        "SelectedText",
                        exc,
                        "get property SelectedText"
                    );
                }
                return string.Empty;
            }
        }

        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
            }
        }

        public bool DrawInstruction
        {
            get
            {
                return _drawInstruction;
            }
            set
            {
                _drawInstruction = value;
            }
        }

        #endregion Properties



        /// <summary>
        /// Lets DrawText scroll a selection that runs off the right edge into view only once;
        /// nothing in this control sets it back to true.
        /// </summary>
        bool _firstTime = true;
        private void OnArgumentClicked()
        {
            try
            {
                if (this.ArgumentClicked != null)
                {
                    ArgumentClicked(this, new EventArgs());
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "OnArgumentClicked", exc);
            }

        }



        #region Construction

        DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager _tpsRM = new Tps.Resources.TpsResourceManager();

        public TpsCtrlArgumentViewser(DRAVEVIO.Robotics.Dcl.Rapid.Module module)
        {
            try
            {
                this.BackColor = System.Drawing.Color.White;

                InitializeComponent();

                // Runs before any argument list exists, so the off-screen Graphics is ready for
                // later CreateInstructionText calls. While the control has no size yet, the buffer
                // is 1x1 until OnResize replaces it.
                InitDrawing();

                _argumentArray = new List<TpsCtrlArgumentViewerItem>();
                this.Name = "ChgInstArgView";
            }
            catch (DRAVEVIO.Robotics.GeneralException exc)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(this, "TpsCtrlArgumentViewser", exc);
            }
            catch (Exception exc)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "TpsCtrlArgumentViewser", exc);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Work is done only while the control is not yet marked disposed. The brush, pen,
                // image attributes and buffer are released only when disposing is true.
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (_solidBrush != null)
                        {
                            _solidBrush.Dispose();
                        }
                        if (_pen != null)
                        {
                            _pen.Dispose();
                        }
                        if (_imageAttribute != null)
                        {
                            _imageAttribute.Dispose();
                        }
                        if (_bmpOffscreen != null)
                        {
                            _bmpOffscreen.Dispose();
                        }
                        if (_gxOffScreen != null)
                        {
                            _gxOffScreen.Dispose();
                        }
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "Dispose", exc);
            }
        }

        private void InitializeComponent()
        {

        }

        private void InitDrawing()
        {
            try
            {
                // The font is shared with TpsCtrlChangeInstruction and also set as this.Font,
                // which all measuring and drawing here use.
                _font = TpsCtrlChangeInstruction.RapidFont;
                this.Font = _font;

                _pen = new Pen(Color.Black);
                _solidBrush = new SolidBrush(Color.Black);

                _imgScrollLeft = _tpsRM.GetImage("TpsSmallScrollLeftWaterMark.gif");
                _imgScrollRight = _tpsRM.GetImage("TpsSmallScrollRightWaterMark.gif");
                // Must follow the image loading, because the rectangles take their sizes from the
                // images; a missing image leaves its rectangle empty.
                SetScrollRectangles();

                _imageAttribute = new ImageAttributes();
                _imageAttribute.SetColorKey(Color.White, Color.White);

                // A Bitmap cannot have a zero dimension, so a control that has no size yet gets a
                // 1x1 buffer.
                if (_bmpOffscreen == null)
                {
                    if (this.ClientSize.Width == 0 || this.ClientSize.Height == 0)
                    {
                        _bmpOffscreen = new Bitmap(1, 1);
                    }
                    else
                    {
                        _bmpOffscreen = new Bitmap(ClientSize.Width, ClientSize.Height);
                    }
                }
                if (_gxOffScreen == null)
                {
                    _gxOffScreen = Graphics.FromImage(_bmpOffscreen);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "InitDrawing", exc);
            }
        }

        #endregion Construction

        #region InstructionText handling

        /// <summary>
        /// Returns the joined raw Text of all items but measures their formatted text, so a
        /// RobTarget collapsed to "*" costs only the width of "*". It also refreshes the scroll
        /// buttons, and it returns to the unscrolled state when the offset lies beyond the new text
        /// width, for example an offset of -500 against a width of 300.
        /// </summary>
        private string CreateInstructionText()
        {
            string text = string.Empty;
            try
            {
                float width = 0f;
                foreach (TpsCtrlArgumentViewerItem item in _argumentArray)
                {
                    text += item.Text;
                    // Relies on _gxOffScreen. Per-item widths are summed as floats and truncated
                    // only once afterwards.
                    width += _gxOffScreen.MeasureString(item.FormatedText, this.Font).Width;
                }
                _instructionTextLength = (int)width;
                ShowHideScrollButtons();

                // Need this one here to get the right value of visible text.
                if (-_scrollIndex > _instructionTextLength)
                {
                    _scrollIndex = 0;
                    Invalidate();
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "CreateInstructionText", exc);
            }
            return text;
        }

        #endregion InstructionText handling



        #region Drawing

        /// <summary>
        /// Places the left image three pixels from the left edge and the right image three pixels
        /// from the right edge, both centred vertically: with a 40-pixel-high control and a
        /// 16-pixel image, the top is (40 - 16) / 2 = 12.
        /// </summary>
        private void SetScrollRectangles()
        {
            try
            {
                if (_imgScrollLeft != null)
                {
                    _scrollRectLeft = new Rectangle
                        (
                            _paddingLeft,
                            (Height - _imgScrollLeft.Height) / 2,
                            _imgScrollLeft.Width,
                            _imgScrollLeft.Height
                        );
                }
                if (_imgScrollRight != null)
                {
                    _scrollRectRight = new Rectangle
                        (
                            Width - _imgScrollRight.Width - _paddingLeft,
                            (Height - _imgScrollLeft.Height) / 2,
                            _imgScrollLeft.Width,
                            _imgScrollLeft.Height
                        );
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "SetScrollRectangles", exc);
            }
        }

        /// <summary>
        /// Adjusts _scrollIndex from the selection position of the last paint, and only when the
        /// text is wider than the control; the next paint applies the new offset.
        /// </summary>
        private void EnsureSelectionVisible()
        {
            try
            {
                if (this.Width < _instructionTextLength)
                {

                    if (_selectionLeft + _selectionWidth > Width)
                    {
                        // The extra 5 pixels leave a margin after the selection.
                        int diff = _selectionLeft + _selectionWidth - Width;
                        // Example: a selection from 400 to 480 in a 450-wide control gives diff
                        // 30, so the offset drops by 35.
                        _scrollIndex -= diff + 5;
                    }
                    else if //it's vital that the order is right here!!! 
                            // The Selection rectangle referes to the current text, and if we are scrolling, and _scrollIndex became negative the first time we use it,
                            // "the magic happens"... argh! 
                            (_scrollIndex < 0 && _selectionLeft < 0 && _scrollIndex < _selectionLeft )
                                
                    {
                        // Example: an offset of -100, a selection left edge at -50 and a left
                        // image ending at 19 give -100 + 50 + 19 + 3 = -28, which moves the
                        // selection just past the left scroll image.
                        _scrollIndex += Math.Abs(_selectionLeft) + _scrollRectLeft.Right + 3;
                    }
                    else if (Math.Abs(_scrollIndex) > (_instructionTextLength - this.Width))
                    {
                        // Limits over-scrolling: with 800 pixels of text in a 500-wide control the
                        // overflow is 300, so an offset of -350 becomes -330, leaving 30 pixels
                        // after the text end.
                        _scrollIndex = -(_instructionTextLength - Width + 30);
                    }
                }
            }
            catch (DRAVEVIO.Robotics.GeneralException exc)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(this, "EnsureSelectionVisible", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "EnsureSelectionVisible", exc);
            }
        }

        /// <summary>
        /// Draws every argument left to right into g, highlighting the selected one, and returns
        /// the same Graphics it was given.
        /// </summary>
        private Graphics DrawText(Graphics g)
        {
            try
            {
                Rectangle fontRect;
                int scrollToValue = -1;
                SizeF size;
                string commaString = ",";
                string semicolonString = ";";
                string text = "";


                // Put a rectangle around the activated part
                fontRect = new Rectangle(_scrollRectLeft.Width + _scrollIndex, // There is always space for the left scroll button
                    (this.Height - _textHeight) / 2,
                    this.Width - this._paddingTextLeft * 2,
                    _textHeight);

                // The layout box starts after the left image width, shifted by the scroll offset,
                // and moves right by each item's measured width.
                _solidBrush.Color = _colorText;

                for (int i = 0; i < _argumentArray.Count; i++)
                {
                    bool drawComma = false;
                    bool drawSemicolon = false;

                    // The formatted text is drawn, matching the widths that CreateInstructionText
                    // summed.
                    text = _argumentArray[i].FormatedText;
                    // Draw at the index when finding it
                    if (i == _selectedIndex)
                    {
                        // Don't want to print the ', ' or '; '
                        if (text.EndsWith(","))
                        {
                            // TrimEnd drops every trailing comma, and only a single one is drawn
                            // back afterwards.
                            text = text.TrimEnd(',');
                            drawComma = true;
                        }
                        else if (text.EndsWith(";"))
                        {
                            text = text.TrimEnd(';');
                            drawSemicolon = true;
                        }

                        size = g.MeasureString(text, this.Font);
                        // The measured width sets the highlight box and, after drawing, where the
                        // next item starts.
                        fontRect.Width = (int)size.Width;

                        _selectionLeft = fontRect.Left;
                        _selectionWidth = fontRect.Width;

                        // Draw the selected text with a special background
                        _solidBrush.Color = _colorSelection;
                        g.FillRectangle(_solidBrush, fontRect);

                        _solidBrush.Color = this.BackColor;

                        // The extra 5 pixels give the layout box slack beyond the measured width;
                        // they are taken off again so the next item starts right after the
                        // measured text.
                        fontRect.Width += 5;
                        g.DrawString(text, this.Font, _solidBrush, fontRect);
                        fontRect.Width -= 5;
                        fontRect.X += fontRect.Width; // move the drawing rectangle

                        // X now holds the selection's right end; when that passes Width - 3, the
                        // overflow is kept for the one-time auto-scroll below.
                        if (fontRect.X > Width - _paddingLeft)
                        {
                            scrollToValue = fontRect.X - Width + _paddingLeft;
                        }

                        // Add the ', ' or '; ' without drawing a box around it
                        if (drawComma && _drawInstruction)
                        {
                            // The separator gets a fixed 13-pixel box outside the highlight and
                            // moves the position on by that amount.
                            fontRect.Width = 13;
                            _solidBrush.Color = _colorText;
                            g.DrawString(commaString, this.Font, _solidBrush, fontRect);
                            fontRect.X += fontRect.Width;
                        }
                        else if (drawSemicolon && _drawInstruction)
                        {
                            fontRect.Width = 13;
                            _solidBrush.Color = _colorText;
                            g.DrawString(semicolonString, this.Font, _solidBrush, fontRect);
                            fontRect.X += fontRect.Width;
                        }
                    }
                    else
                    {
                        // Draw the normal (unselected) text
                        size = g.MeasureString(text, this.Font);
                        fontRect.Width = (int)size.Width;

                        _solidBrush.Color = _colorText;

                        // Ten pixels of slack for the unselected box, removed again before
                        // advancing.
                        fontRect.Width += 10;
                        g.DrawString(text, this.Font, _solidBrush, fontRect);
                        fontRect.Width -= 10;
                        fontRect.X += fontRect.Width; // move the drawing rectangle
                    }
                    // Runs inside the loop, so items after this one are still drawn with the old
                    // offset; the Invalidate makes the next paint use the shifted one.
                    if (scrollToValue > 0 && _firstTime)
                    {
                        _firstTime = false;
                        _scrollIndex -= scrollToValue;
                        ShowHideScrollButtons();
                        this.Invalidate();
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "DrawText", exc);
            }
            return g;
        }

        /// <summary>
        /// Clears the whole buffer to the back colour, draws a one-pixel black frame, then draws
        /// whichever scroll images are enabled.
        /// </summary>
        private Graphics DrawWaterMarks(Graphics g)
        {
            try
            {
                _solidBrush.Color = this.BackColor;
                g.FillRectangle(_solidBrush, this.ClientRectangle);

                _pen.Color = Color.Black;
                // Width and height are reduced by one because DrawRectangle covers one pixel more
                // than its size, which would put the right and bottom lines outside the control.
                g.DrawRectangle(_pen,
                    new Rectangle(
                        this.ClientRectangle.X,
                        this.ClientRectangle.Y,
                        this.ClientRectangle.Width - 1,
                        this.ClientRectangle.Height - 1));

                // Draw watermark image
                if (_imgScrollLeft != null && _showLeftScrollbtn)
                {
                    g.DrawImage(
                        _imgScrollLeft,
                        _scrollRectLeft,
                        0,
                        0,
                        _imgScrollLeft.Width,
                        _imgScrollLeft.Height,
                        GraphicsUnit.Pixel,
                        _imageAttribute);
                }
                if (_imgScrollRight != null && _showRightScrollbtn)
                {
                    g.DrawImage(
                        _imgScrollRight,
                        _scrollRectRight,
                        0,
                        0,
                        _imgScrollRight.Width,
                        _imgScrollRight.Height,
                        GraphicsUnit.Pixel,
                        _imageAttribute);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "DrawWaterMarks", exc);
            }
            return g;
        }

        #endregion Drawing

        /// <summary>
        /// The left image shows whenever the text is scrolled at all. The right one shows while the
        /// text end (offset plus text width plus left image width) passes the client width less
        /// twice the padding: 500 pixels of text, offset 0, a 16-pixel image and a 400-wide control
        /// give 516 &gt; 394, so it shows.
        /// </summary>
        private void ShowHideScrollButtons()
        {
            try
            {
                if (_scrollIndex < 0)
                {
                    // show left
                    this._showLeftScrollbtn = true;
                }
                else
                {
                    // hide left
                    _showLeftScrollbtn = false;
                }
                if (_scrollIndex + _instructionTextLength + _scrollRectLeft.Width >
                        ClientRectangle.Width - 2 * _paddingLeft)
                {
                    // show right
                    _showRightScrollbtn = true;
                }
                else
                {
                    // hide right
                    _showRightScrollbtn = false;
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ShowHideScrollButtons", exc);
            }
        }

        #region Events

        /// <summary>
        /// Discards the buffer and its Graphics and builds new ones for the new client size, then
        /// repositions the scroll images and re-runs EnsureSelectionVisible.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            try
            {
                base.OnResize(e);

                if (_bmpOffscreen != null)
                {
                    _bmpOffscreen.Dispose();
                }
                _bmpOffscreen = null;
                if (_gxOffScreen != null)
                {
                    _gxOffScreen.Dispose();
                }
                _gxOffScreen = null;
                if (this.ClientSize.Width == 0 || this.ClientSize.Height == 0)
                {
                    // A zero-sized client gets a fixed 600x100 buffer, since a Bitmap cannot have
                    // a zero dimension.
                    _bmpOffscreen = new Bitmap(600, 100);
                }
                else
                {
                    _bmpOffscreen = new Bitmap(ClientSize.Width, ClientSize.Height);
                }

                // Comes after the bitmap swap, while Width and Height hold the new size; the
                // Graphics is created only after the bitmap it draws into.
                SetScrollRectangles();
                _gxOffScreen = Graphics.FromImage(_bmpOffscreen);

                EnsureSelectionVisible();
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "OnResize", exc);
            }
        }

        /// <summary>
        /// Left empty so the base class paints no background; DrawWaterMarks clears the buffer, and
        /// the copy in OnPaint covers the whole client area.
        /// </summary>
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // The order matters: DrawWaterMarks fills the buffer with the back colour, so
                // calling it after the text would wipe the text.
                _gxOffScreen = DrawWaterMarks(_gxOffScreen);
                _gxOffScreen = DrawText(_gxOffScreen);

                e.Graphics.DrawImage(_bmpOffscreen, 0, 0);
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "OnPaint", exc);
            }
        }

        /// <summary>
        /// Splits the control into three zones: the left scroll image, the right scroll image and
        /// the text between them.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            try
            {
                if (e.X > 0 && e.X <= (_scrollRectLeft.X + _scrollRectLeft.Width) &&
                    _showLeftScrollbtn)
                {
                    if (_scrollIndex < 0)
                    {
                        // Each press on a visible left image moves the text ten pixels right while
                        // the offset is still negative.
                        _scrollIndex += 10;
                    }
                }
                else if (e.X >= _scrollRectRight.X &&
                        e.X < (_scrollRectRight.X + _scrollRectRight.Width) &&
                        _showRightScrollbtn)
                {
                    if (_scrollIndex < _instructionTextLength)
                    {
                        // Each press on a visible right image moves the text ten pixels left.
                        _scrollIndex -= 10;
                    }
                }
                else if (e.X > (_scrollRectLeft.X + _scrollRectLeft.Width) &&
                        e.X < _scrollRectRight.X)
                {
                    // The hit test walks the items from the same start x that DrawText uses,
                    // adding each measured width. With a 16-pixel left image, offset 0 and items
                    // 40, 30 and 50 wide, a press at 70 passes item 0 (ending at 56) and hits item
                    // 1 (56 to 86), which becomes selected and raises ArgumentClicked.
                    int i = 0;
                    int x = _scrollRectLeft.Width + _scrollIndex;
                    Graphics g;
                    SizeF stringSize;

                    g = this.CreateGraphics();
                    while (e.X > x && x < _instructionTextLength + _scrollRectLeft.Width
                            && i < _argumentArray.Count)
                    {
                        stringSize = g.MeasureString(_argumentArray[i].FormatedText, this.Font);
                        x += (int)stringSize.Width;
                        if (x > e.X && e.X > x - (int)(stringSize.Width))
                        {
                            // With the instruction shown, item 0 is not selectable; the loop stops
                            // with i at 0, so no event follows.
                            if (i <= 0 && _drawInstruction)
                            {
                                break;
                            }
                            else
                            {
                                _selectedIndex = i;
                            }
                            break;
                        }
                        i++;
                    }
                    g.Dispose();
                    // i is the hit position or the count when nothing was hit; a press past the
                    // last item raises no event.
                    if (i > 0 && i < _argumentArray.Count)
                    {
                        this.OnArgumentClicked(); // notify the event subscribers
                    }
                }

                // Refreshes the button flags after any scroll, lets the base raise MouseDown, then
                // requests a repaint.
                ShowHideScrollButtons();

                base.OnMouseDown(e);
                this.Invalidate();
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "OnMouseDown", exc);
            }
        }

        #endregion Events

        #region Public callable methods

        /// <summary>
        /// Call this after changing items of the list from Arguments in place; it re-joins and
        /// re-measures the texts and repaints.
        /// </summary>
        public void UpdateArgumentList()
        {
            try
            {
                _instructionText = CreateInstructionText();
                Invalidate();
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "UpdateArgumentList", exc);
            }
        }

        /// <summary>
        /// Leaves one item holding a single space with argument number 0 and selects it; no repaint
        /// is requested here.
        /// </summary>
        public void Clear()
        {
            try
            {
                _argumentArray.Clear();
                _argumentArray.Add(new TpsCtrlArgumentViewerItem(" ", 0));
                _instructionText = CreateInstructionText();
                _selectedIndex = 0;
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "Clear", exc);
            }
        }

        /// <summary>
        /// Does nothing when nothing is selected or the selection index is at or beyond the item
        /// count.
        /// </summary>
        public void UpdateArgument(InstructionParameter parameter)
        {
            if (null != _argumentArray && _selectedIndex >= 0 && _argumentArray.Count > _selectedIndex)
            {
                // Only the item's Parameter changes; its Text and the drawn line stay as they
                // were.
                _argumentArray[_selectedIndex].Parameter = parameter;
            }
        }

        #endregion Public callable methods
    }
}
