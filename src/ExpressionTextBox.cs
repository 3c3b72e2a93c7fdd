/*
 * A Windows Forms control that shows a parsed expression tree as colored text and lets the user
 * select, step through, add, delete, replace and parenthesize its parts. Text is parsed by
 * _expParser into _expression, whose atoms (Expression, ExpressionCollection, Function, Operator)
 * each carry _selected, _area and _visible fields that this control writes. DrawExpression and its
 * helpers walk the tree for painting, and CalcRegions runs the same walk with _noRender set so
 * that hit areas match the current scroll offset without painting anything. Mouse clicks select
 * atoms through those areas, keyboard moves go through MoveSelect, and each edit reworks the tree,
 * recomputes regions, invalidates and raises SelectionChange. The nested AssignmentTextBox draws a
 * target expression, ":=", the value and ";" and sends each edit to whichever side holds the
 * selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;


using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    #region ExpressionTextBox
    /// <summary>
    /// Summary description for ExpressionTextBox.
    /// </summary>
    public class ExpressionTextBox : TpsControl
    {
        #region Constants
        /// <summary>
        /// Left margin in pixels where drawing starts; _leftOffset is reset to it, and MoveCaret
        /// keeps a leftward scroll from pushing the start further right than this.
        /// </summary>
        const int _DEFAULT_OFFSET = 5;
        /// <summary>
        /// Tested with EndsWith against a data type name, so a name equal to this whole string or
        /// to a trailing part of it counts as accepting any type and is exempt from the red and
        /// blue type checks in DrawExpression.
        /// </summary>
        const string DATATYPE_ANYTYPE = "RAPID/ANYTYPE#";
        /// <summary>
        /// Data type of switch parameters: DrawExpression draws an optional switch argument as
        /// "\name" with no ":=", and colors the call red when a switch argument has empty text but
        /// a data type.
        /// </summary>
        const string DATATYPE_SWITCH = "switch";
        /// <summary>
        /// When the expected type equals this, Replace(string) wraps input that contains a space in
        /// double quotes before parsing it.
        /// </summary>
        const string DATATYPE_STRING = "string";
        /// <summary>
        /// Messages of the ArgumentException thrown by AssignmentTextBox.Text when the assigned
        /// text lacks the trailing ';' or the ':=' separator.
        /// </summary>
        internal const string ERR_NOSEMICOLON = "Text must finished with a ';' char";
        internal const string ERR_NOASSIGNMENTSTR = "Text must finished with a ':=' string";
        #endregion

        #region Private Members
        /// <summary>
        /// Parses text into expression trees; it also holds the context from SetContext and a
        /// NumLiteralDatatype that callers set just before each Parse so numeric literals get the
        /// right type.
        /// </summary>
        ExpressionParser _expParser;
        /// <summary>
        /// Root of the displayed tree; private edit methods take it by ref because deleting,
        /// wrapping or replacing the root swaps in a new object.
        /// </summary>
        Expression _expression = null;
        /// <summary>
        /// Green marks parts that are valid and fit the expected data type.
        /// </summary>
        Brush _brushValid = null;
        /// <summary>
        /// Red marks invalid parts, missing required arguments and operators followed by an empty
        /// operand.
        /// </summary>
        Brush _brushInValid = null;
        /// <summary>
        /// Text color used on top of a filled selection background in DrawString.
        /// </summary>
        Brush _brushWhite = null;
        /// <summary>
        /// Blue marks parts that parse but whose data type does not fit the expected context.
        /// </summary>
        Brush _brushNoContext = null;
        Pen _pen = null;
        /// <summary>
        /// Expected data type of the whole expression, set through ExpectDataType; _baseDataType is
        /// the base type the parser resolves for it and is what the draw methods compare against
        /// atoms' BaseDataType.
        /// </summary>
        string _dataType = string.Empty;
        string _baseDataType = string.Empty;
        int _expectedDimension = 0;
        /// <summary>
        /// Current selection; entry 0 is the primary item read by SelectedItem, Hint, Add, Delete
        /// and Replace. Select appends atoms depth first from left to right, so after selecting a
        /// subtree entry 0 is its leftmost atom.
        /// </summary>
        ArrayList _selectedExps;
        /// <summary>
        /// Bold font three points larger than Font, used for the parentheses of the collection that
        /// directly contains the primary selection.
        /// </summary>
        Font _fontBigger;
        /// <summary>
        /// X position where drawing starts; MoveCaret lowers it below the margin to scroll a long
        /// expression left so the selected atom fits inside the control.
        /// </summary>
        float _leftOffset = _DEFAULT_OFFSET;
        /// <summary>
        /// While true, DrawString measures and advances the offset but paints nothing, which lets
        /// CalcRegions compute atom areas with the same code path as OnPaint.
        /// </summary>
        bool _noRender = false;
        #endregion

        #region EventHandler	

        /// <summary>
        /// EventHandler which is rised when selection within the textbox are changed
        /// </summary>
        public event EventHandler SelectionChange = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the drawing resources and an empty expression; any failure is passed to
        /// ExceptionHelp instead of escaping the constructor.
        /// </summary>
        public ExpressionTextBox()
        {
            try
            {
                _expParser = new ExpressionParser(string.Empty);

                _expression = new Expression();
                _brushValid = new SolidBrush(Color.Green);
                _brushInValid = new SolidBrush(Color.Red);
                _brushWhite = new SolidBrush(Color.White);
                _brushNoContext = new SolidBrush(Color.Blue);
                _pen = new Pen(Color.Black);

                _dataType = string.Empty;
                _expectedDimension = 0;
                _baseDataType = string.Empty;
                _selectedExps = new ArrayList();
                // Derived from the default font at construction; the Font setter disposes and
                // rebuilds it whenever the font changes so parentheses stay three points larger.
                _fontBigger = new Font(this.Font.Name, this.Font.Size + 3,
                    FontStyle.Bold);

                base.Name = "ChgInstExpTB";
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ExpressionTextBox", e);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Makes a full-height hit rectangle between two x positions, truncating to int; for
        /// example left 5.6 and right 20.2 give X 5 and width 14, from (int)14.6.
        /// </summary>
        private Rectangle CreateRect(float left, float right)
        {
            return new Rectangle((int)left, 0, (int)(right - left), this.Height);
        }
        /// <summary>
        /// Draws one piece of text at offset, vertically centered, and advances offset by its
        /// measured width so the next piece follows it. A selected piece gets a background filled
        /// with the given brush and white text; a parenthesis piece is drawn and advanced with the
        /// bigger font.
        /// </summary>
        private void DrawString(Graphics g, string text, ref float offset,
            Brush brush, bool selected, bool parenthesis)
        {
            try
            {
                SizeF size = g.MeasureString(text, this.Font);
                // Vertical centering: with a control height of 30 and a text height of 14, top is
                // 8.
                int top = (int)(this.Height - size.Height) / 2;
                Font font = this.Font;
                if (selected)
                {
                    Rectangle region = CreateRect(offset, offset + size.Width);
                    // The rectangle starts at full control height; shrinking it by top at both
                    // edges leaves a band the height of the text, so for height 30 and top 8 the
                    // band runs from y 8 with height 14, widened one pixel on each side.
                    region.Inflate(1, -top);
                    if (!_noRender)
                        g.FillRectangle(brush, region);
                    brush = _brushWhite;
                    selected = false;
                }
                if (parenthesis)
                {
                    // Re-measured after the highlight was sized with the normal font, so the
                    // offset advances by the bigger glyph's width.
                    size = g.MeasureString(text, _fontBigger);
                    top = (int)(this.Height - size.Height) / 2;
                    font = _fontBigger;
                }
                // In the measuring pass nothing is drawn, but offset still advances below so the
                // computed areas match a real paint.
                if (!_noRender)
                    g.DrawString(text, font, brush, offset, top);
                offset = offset + size.Width;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "DrawString", e);
            }
        }
        /// <summary>
        /// Draws a single atom and records where it landed: _area spans from the starting offset to
        /// the end, and _visible is true when the atom starts right of x 0 and ends before the
        /// right edge. Record components and the "." operator are drawn tight; other operators and
        /// one-character texts are padded with a space on each side. An atom with empty text draws
        /// nothing and gets a zero-width area at the current offset.
        /// </summary>
        private void DrawAtom(Graphics g, Atom atom, ref float offset, Brush brush)
        {
            try
            {
                float lastOffset = offset;
                string text = atom.ToString(false);
                if (text != string.Empty)
                {
                    if (atom is RapidRecordComponent)
                    {
                        DrawString(g, text, ref offset, brush, atom._selected, false);
                        // An atom starting exactly at x 0 or running past the right edge counts as
                        // not visible, which is what makes MoveCaret scroll toward it.
                        atom._visible = (lastOffset > 0) && (offset < this.Width);
                        atom._area = CreateRect(lastOffset, offset);
                        return;
                    }
                    if ((atom is Operator) && (text == "."))
                    {
                        DrawString(g, text, ref offset, brush, atom._selected, false);
                        atom._visible = (lastOffset > 0) && (offset < this.Width);
                        atom._area = CreateRect(lastOffset, offset);
                        return;
                    }
                    // For example "+" is drawn as " + " and a one-letter operand "x" as " x ",
                    // while "ab" is drawn as is.
                    if ((text.Length == 1) || (atom is Operator))
                        text = string.Format(" {0} ", text);
                    DrawString(g, text, ref offset, brush, atom._selected, false);
                }
                atom._visible = (lastOffset > 0) && (offset < this.Width);
                atom._area = CreateRect(lastOffset, offset);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "DrawAtom", e);
            }
        }

        /// <summary>
        /// Draws the members of a record expression separated by their operators and picks a brush
        /// per piece. A predefined brush wins; otherwise members turn blue when the record's base
        /// type differs from the expected one or ValidContext rejects it, and red when they are
        /// invalid. Returns true unless an exception was reported.
        /// </summary>
        private bool DrawRecordExpressionCollection(Graphics g, RapidRecordExpression exp,
            ref float offset, Brush brushPreDefined, string dataType)
        {
            try
            {
                Expression firstExp = exp.GetExpression(0);
                string expectDataType = dataType;
                Brush brush = _brushValid;
                if (brushPreDefined != null)
                    brush = brushPreDefined;
                else if (exp.BaseDataType != dataType || !exp.ValidContext(dataType))
                    brush = _brushNoContext;
                else if (!firstExp.Valid)
                    brush = _brushInValid;
                // The first member is drawn before the loop because member 0 has no operator in
                // front of it; every later member i is preceded by operator i.
                DrawAtom(g, firstExp, ref offset, brush);
                Operator op;
                Expression tempExp;
                float offsetBeforeOP;

                for (int i = 1; i < exp.Count; i++)
                {
                    op = exp.GetOperatorOfExpression(i);
                    tempExp = exp.GetExpression(i);
                    // An operator with empty text is not drawn at all, so the operand after it
                    // follows directly.
                    if (op.Text != string.Empty)
                    {
                        brush = _brushValid;
                        if (brushPreDefined != null)
                            brush = brushPreDefined;
                        else if (dataType != exp.BaseDataType)
                        {
                            // When the record's own base type differs from the expected one, the
                            // operator is green only if the result type of the first member
                            // combined with the current one equals the expected type, and blue
                            // otherwise.
                            expectDataType = op.GetResultDataType(firstExp, tempExp);
                            if (expectDataType == dataType)
                                brush = _brushValid;
                            else
                                brush = _brushNoContext;
                        }
                        // An empty operand after an operator makes the operator red, overriding
                        // even a predefined brush.
                        if (tempExp.Text == string.Empty)
                            brush = _brushInValid;

                        offsetBeforeOP = offset;
                        DrawAtom(g, op, ref offset, brush);
                        op._area = CreateRect(offsetBeforeOP, offset);
                    }

                    brush = _brushValid;
                    expectDataType = dataType;
                    if (brushPreDefined != null)
                        brush = brushPreDefined;
                    else if (exp.BaseDataType != dataType || !exp.ValidContext(dataType))
                        brush = _brushNoContext;
                    else if (!tempExp.Valid)
                        brush = _brushInValid;
                    DrawAtom(g, tempExp, ref offset, brush);
                }
                return true;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "DrawRecordExpressionCollection", e);
            }
            return false;
        }
		
        /// <summary>
        /// Draws a general collection: first whatever FormatText writes into the builder, then "("
        /// when the collection is parenthesized, then its members and operators, then ")". Record
        /// expressions go through DrawRecordExpressionCollection; other members recurse through
        /// DrawExpression so each chooses its own color. Returns the result of the last member
        /// drawn, or false after a reported exception.
        /// </summary>
        private bool DrawExpressionCollection(Graphics g, ExpressionCollection exp,
            ref float offset, Brush brushPreDefined, string dataType)
        {
            try
            {
                bool ret = false;
                Brush brush = _brushValid;
                bool parenthesis = false;

                Brush defaultBrush = _brushValid;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                exp.FormatText(sb);
                defaultBrush = _brushValid;
                // The brush for the leading text and parentheses is the predefined one, else blue
                // when the collection's base type differs from the expected type, else green.
                if (brushPreDefined != null)
                    defaultBrush = brushPreDefined;
                else if (exp.BaseDataType != dataType)
                    defaultBrush = _brushNoContext;
                DrawString(g, sb.ToString(), ref offset, defaultBrush, exp._selected, false);

                if (exp.Parenthesis)
                {
                    // The parentheses are enlarged only when the primary selection is a direct
                    // member or operator of this collection; selecting b in (a + b) enlarges that
                    // pair and not any enclosing pair.
                    if (_selectedExps.Count > 0)
                    {
                        Atom item = (Atom)_selectedExps[0];
                        for (int i = 0; i < exp.Count; i++)
                        {
                            // The operator check is skipped for index 0 because the first member
                            // has no operator before it.
                            if ((i != 0) && exp.GetOperatorOfExpression(i).Equals(item))
                            {
                                parenthesis = true;
                                break;
                            }
                            else
                                if (exp.GetExpression(i).Equals(item))
                            {
                                parenthesis = true;
                                break;
                            }
                        }
                    }

                    DrawString(g, "(", ref offset, defaultBrush, exp._selected, parenthesis);
                }				

                Expression firstExp;
                Operator op;
                Expression tempExp;

                if (exp is RapidRecordExpression)
                {
                    ret = DrawRecordExpressionCollection(g, exp as RapidRecordExpression, ref offset,
                        brushPreDefined, dataType);
                }
                else
                {
                    firstExp = exp.GetExpression(0);
                    string expectDataType = dataType;
                    // Members are drawn with the caller's predefined brush, which may be null, so
                    // without one each member works out its own color.
                    ret = DrawExpression(g, firstExp, ref offset, brushPreDefined, expectDataType);
                    float offsetBeforeOP;

                    for (int i = 1; i < exp.Count; i++)
                    {
                        op = exp.GetOperatorOfExpression(i);
                        tempExp = exp.GetExpression(i);
                        if (op.Text != string.Empty)
                        {
                            brush = _brushValid;
                            if (brushPreDefined != null)
                                brush = brushPreDefined;
                            else if (dataType != exp.BaseDataType)
                            {
                                // The result type is taken from the first member and the current
                                // operand, and the operator is green only when that matches the
                                // expected type.
                                expectDataType = op.GetResultDataType(firstExp, tempExp);
                                if (expectDataType == dataType)
                                    brush = _brushValid;
                                else
                                    brush = _brushNoContext;
                            }
                            // An empty operand after an operator turns the operator red, even when
                            // a brush was predefined.
                            if (tempExp.Text == string.Empty)
                                brush = _brushInValid;

                            offsetBeforeOP = offset;
                            DrawAtom(g, op, ref offset, brush);
                            op._area = CreateRect(offsetBeforeOP, offset);
                        }

                        // The operator's brush is not carried on to the operand; the operand
                        // receives the caller's predefined brush again.
                        brush = brushPreDefined;
                        expectDataType = dataType;
                        // ret is overwritten for each member, so the method returns what the last
                        // member returned.
                        ret = DrawExpression(g, tempExp, ref offset, brush, expectDataType);
                    }
                }

                if (exp.Parenthesis)
                    DrawString(g, ")", ref offset, defaultBrush, exp._selected, parenthesis);

                return ret;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "DrawExpressionCollection", e);
            }
            return false;
        }
        /// <summary>
        /// Central recursive painter. Collections go to DrawExpressionCollection, invalid
        /// non-function atoms are drawn red, functions are drawn as name, opening char, arguments
        /// with separators and optional-argument labels, and closing char, and other atoms go
        /// through DrawAtom. Returns false only when a nested collection returned false or an
        /// exception was reported.
        /// </summary>
        private bool DrawExpression(Graphics g, Expression exp, ref float offset,
            Brush brushPreDefined, string dataType)
        {
            try
            {
                Brush brush = _brushValid;
                bool ret = true;
                if (exp is ExpressionCollection)
                {
                    ret = DrawExpressionCollection(g, exp as ExpressionCollection, ref offset, brushPreDefined, dataType);
                }
                else if (!(exp is Function) && !exp.Valid)
                {
                    DrawAtom(g, exp, ref offset, _brushInValid);
                }
                else
                {
                    brush = _brushValid;

                    // Brush priority: a missing base type makes the atom red unless its data type
                    // counts as any-type, and this beats a predefined brush; next the predefined
                    // brush; next blue when the base type differs from the expected one.
                    if ((exp.BaseDataType == string.Empty) &&
                        !DATATYPE_ANYTYPE.EndsWith(exp.DataType))
                        brush = _brushInValid;
                    else if (brushPreDefined != null)
                        brush = brushPreDefined;
                    else if (exp.BaseDataType != dataType)
                        brush = _brushNoContext;

                    Function f = (exp as Function);
                    if (f != null)
                    {
                        // A function that would be green but is not Valid is shown blue rather
                        // than red.
                        if ((brush == _brushValid) && !f.Valid)
                            brush = _brushNoContext;

                        // lastOffset marks the start of the call; f._area later spans only the
                        // name and opening char, while f._width covers the whole call including
                        // arguments.
                        float lastOffset = offset;
                        // display the function name
                        DrawString(g, f.Name, ref offset, brush, f._selected, false);

                        // display function opening char
                        Brush functionBrush = brush;
                        RapidArrayExpression arrayExp = f as RapidArrayExpression;
                        // An array expression shows its opening and closing chars only when
                        // AccessOfItem is set; any other function shows them.
                        bool drawChars = arrayExp == null || arrayExp.AccessOfItem;

                        // The chars get their own brush: red when an array has an invalid number
                        // of indices, or when a non-array function has a required parameter whose
                        // argument is missing or has empty text.
                        if (drawChars)
                        {
                            if (arrayExp != null)
                            {
                                if (!arrayExp.ValidArgsNumber)
                                    functionBrush = _brushInValid;
                            }
                            else
                            {
                                foreach (Function.Parameter param in f.Parameters)
                                {
                                    if (param.Required)
                                    {
                                        Expression arg = f.GetArgument(param.Name);
                                        if ((null == arg) || (arg.Text == string.Empty))
                                        {
                                            functionBrush = _brushInValid;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Also red when an argument expected as a switch has empty text but
                            // carries a data type.
                            if (functionBrush != _brushInValid)
                            {
                                foreach (string name in f.ArgumentNames)
                                {
                                    Expression arg = f.GetArgument(name);
                                    if (arg.Text == string.Empty &&
                                        arg.ExpectedDataType == DATATYPE_SWITCH &&
                                        (arg.DataType != string.Empty))
                                    {
                                        functionBrush = _brushInValid;
                                        break;
                                    }
                                }
                            }

                            DrawString(g, f.OpenChar.ToString(), ref offset, functionBrush, f._selected, false);
                        }

                        // Clicks on an argument fall inside the argument's own area, not f._area,
                        // since f._area ends after the opening char.
                        f._area = CreateRect(lastOffset, offset);
                        // display the separators and optional argument names before the arguments
                        int i = 0;
                        // i counts argument positions so the first positional argument gets no
                        // leading comma; optional arguments get a "\name" label instead of a
                        // comma.
                        foreach (string name in f.ArgumentNames)
                        {
                            Expression arg = f.GetArgument(name);
                            Function.Parameter param = f.GetParamDefinition(name);
                            Brush argBrush = brush;
                            // On a non-array function, an argument with no matching parameter
                            // definition is drawn blue.
                            if (!(f is RapidArrayExpression) && (param == null))
                                argBrush = _brushNoContext;
                            if (f.IsAddedAsOptionalArgument(name))
                            {
                                int numIndex = -1;
                                // For a name starting with "?Bad" that has no definition, only the
                                // text after the first '_' is shown, so "?Bad_X" is labelled
                                // "\X:=".
                                if ((param == null) && name.StartsWith("?Bad"))
                                    numIndex = name.IndexOf('_');
                                // An argument added as optional is red when it has no definition
                                // or its parameter is required.
                                if ((param == null) || param.Required)
                                {
                                    argBrush = _brushInValid;
                                }
                                if (-1 != numIndex)
                                {
                                    // Switch parameters are drawn as "\name" with no value marker.
                                    // Other optional arguments, and those with no definition, are
                                    // drawn as "\name:=".
                                    if ((param == null) || (param.DataType != DATATYPE_SWITCH))
                                        DrawString(g, String.Format("\\{0}:=", name.Substring(numIndex + 1)), ref offset, argBrush, f._selected, false);
                                    else
                                        DrawString(g, String.Format("\\{0}", name.Substring(numIndex + 1)), ref offset, argBrush, f._selected, false);
                                }
                                else
                                {
                                    if ((param == null) || (param.DataType != DATATYPE_SWITCH))
                                        DrawString(g, String.Format("\\{0}:=", name), ref offset, argBrush, f._selected, false);
                                    else
                                        DrawString(g, String.Format("\\{0}", name), ref offset, argBrush, f._selected, false);
                                }
                            }
                            else
                            {
                                // For an array, the comma before the argument at position i is red
                                // when i + 1 exceeds the dimension count; with 2 dimensions the
                                // comma before the third index, i 2, is red because 3 > 2.
                                if (i != 0)
                                {
                                    if (exp is RapidArrayExpression)
                                    {
                                        if ((i + 1) > (exp as RapidArrayExpression)._dimensions.Length)
                                            argBrush = _brushInValid;
                                    }
                                    else if (param == null)
                                    {
                                        argBrush = _brushInValid;
                                    }

                                    DrawString(g, ",", ref offset, argBrush, f._selected, false);
                                }
                            }

                            ++i;
                            // The argument is forced blue when the call is not already red, its
                            // parameter is known, the parameter type is not any-type, and the base
                            // types differ; otherwise the call's own brush is passed down as the
                            // predefined brush.
                            Brush expectBrush = brush;
                            if ((expectBrush != _brushInValid) &&
                                (param != null) &&
                                !DATATYPE_ANYTYPE.EndsWith(param.DataType) &&
                                (arg.BaseDataType != param.BaseDataType))
                                expectBrush = _brushNoContext;

                            // The argument is checked against its parameter's base type, or
                            // against the function's own base type when there is no definition.
                            DrawExpression(g, arg,
                                ref offset, expectBrush, null != param ? param.BaseDataType : exp.BaseDataType);
                        }
                        if (drawChars)
                            DrawString(g, f.CloseChar.ToString(), ref offset, functionBrush, f._selected, false);
					
                        f._visible = (lastOffset > 0) && (offset < this.Width);
                        // Stored so MoveCaret can scroll by the width of the whole call instead of
                        // the width of its name.
                        f._width = offset - lastOffset;
                    }
                    else
                    {
                        // An empty atom that would be red because it has no base type is shown
                        // green instead.
                        if ((brush == _brushInValid) && Expression.IsEmpty(exp))
                            brush = _brushValid;
                        DrawAtom(g, exp, ref offset, brush);
                    }
                }
                return ret;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "DrawExpression", e);
            }
            return false;
        }

        private void OnSelectionChange(EventArgs e)
        {
            try
            {
                if (SelectionChange != null)
                    SelectionChange(this, e);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OnSelectionChange", ex);
            }
        }

        /// <summary>
        /// Hit-tests a click at x against the areas left by the last paint or CalcRegions; y is
        /// fixed at 1 because the areas span the full height. A hit operator replaces whatever was
        /// collected so far, a hit plain atom or function is selected with its whole subtree, and
        /// for a missed function the search continues into its arguments.
        /// </summary>
        private void SelectExpression(Expression exp, int x)
        {
            try
            {
                exp._selected = exp._area.Contains(x, 1);
                if (exp is ExpressionCollection)
                {
                    ExpressionCollection colExp = exp as ExpressionCollection;
                    for (int i = 0; i < colExp.Count; i++)
                    {
                        if (i != 0)
                        {
                            Operator op = colExp.GetOperatorOfExpression(i);
                            op._selected = op._area.Contains(x, 1);
                            if (op._selected)
                            {
                                op._selected = true;
                                // Clearing first makes the hit operator the only selected entry,
                                // discarding atoms appended earlier in this walk.
                                _selectedExps.Clear();
                                _selectedExps.Add(op);
                            }
                        }
                        SelectExpression(colExp.GetExpression(i), x);
                    }
                }
                else if (exp._selected)
                {
                    this.Select(exp, true);
                }
                else if (exp is Function)
                {
                    Function f = exp as Function;
                    foreach (string s in f.ArgumentNames)
                        this.SelectExpression(f.GetArgument(s), x);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SelectExpression", e);
            }
        }
        /// <summary>
        /// Sets or clears _selected on a whole subtree: collections, their operators, members and
        /// function arguments. When selecting, it appends operators and non-collection atoms to
        /// _selectedExps in left-to-right order; collections themselves are not appended, and
        /// deselecting does not remove entries, so callers clear the list themselves.
        /// </summary>
        private void Select(Expression exp, bool select)
        {
            try
            {
                if (exp is ExpressionCollection)
                {
                    exp._selected = select;
                    ExpressionCollection colExp = exp as ExpressionCollection;
                    for (int i = 0; i < colExp.Count; i++)
                    {
                        if (i != 0)
                        {
                            Operator op = colExp.GetOperatorOfExpression(i);
                            op._selected = select;
                            if (select)
                                _selectedExps.Add(op);
                        }
                        this.Select(colExp.GetExpression(i), select);
                    }
                }
                else
                {
                    exp._selected = select;
                    if (select)
                        _selectedExps.Add(exp);
                    if (exp is Function)
                    {
                        Function f = exp as Function;
                        foreach (string s in f.ArgumentNames)
                            this.Select(f.GetArgument(s), select);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Select", e);
            }
        }
        /// <summary>
        /// Handles one operator during a MoveSelect walk. If the walk is waiting for the next item
        /// and the operator has text, the operator becomes the selection and the view scrolls to
        /// it; if the operator was the old selection, it is cleared and, when nothing new is chosen
        /// yet, the walk is told to select the next item.
        /// </summary>
        private void MoveSelectOp(Operator op, bool right, ref Atom sel, ref bool selectNext)
        {
            try
            {
                if (selectNext && (op.Text != string.Empty))
                {
                    op._selected = true;
                    _selectedExps.Add(op);
                    selectNext = false;
                    MoveCaret(op, right);
                    // The first MoveCaret changes _leftOffset, so areas are recomputed before
                    // _visible is checked and the second MoveCaret works from the new positions.
                    this.CalcRegions();
                    if (!op._visible)
                    {
                        this.MoveCaret(op, right);
                    }
                    sel = op;
                }
                else if (op._selected)
                {
                    op._selected = false;
                    if (null == sel)
                        selectNext = true;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "MoveSelectOp", e);
            }
        }
        /// <summary>
        /// Moves the selection one step through the tree: the walk clears the currently selected
        /// atom, sets selectNext, and selects the next atom with non-empty text met in the walking
        /// direction. Returns the newly selected atom or null; once one is chosen, the remaining
        /// members of that collection are deselected. Called with selectNext already true, it
        /// selects the first non-empty atom in the direction.
        /// </summary>
        private Atom MoveSelect(Expression exp, bool right, bool insideFunction, ref bool selectNext)
        {
            try
            {
                if (exp is ExpressionCollection)
                {
                    ExpressionCollection colExp = exp as ExpressionCollection;

                    Atom sel = null;
                    // idxLeft counts down as idxRight counts up, so when moving left a 3-member
                    // collection is visited at 2, 1, 0.
                    for (int idxRight = 0, idxLeft = colExp.Count - 1, count = colExp.Count;
                        idxRight < count; idxRight++)
                    {
                        // Moving right, operator i is visited before member i; moving left,
                        // operator idxLeft is visited after member idxLeft, giving the order m2,
                        // op2, m1, op1, m0.
                        if (right && (idxRight != 0))
                        {
                            Operator op = colExp.GetOperatorOfExpression(idxRight);
                            MoveSelectOp(op, right, ref sel, ref selectNext);
                        }

                        Expression tempExp = colExp.GetExpression(
                            right ? idxRight : idxLeft);
                        if (null == sel)
                        {
                            sel = MoveSelect(tempExp, right, insideFunction, ref selectNext);
                        }
                        else
                            this.Select(tempExp, false);

                        if (!right && (idxLeft != 0))
                        {
                            Operator op = colExp.GetOperatorOfExpression(idxLeft);
                            MoveSelectOp(op, right, ref sel, ref selectNext);
                        }
                        --idxLeft;
                    }
                    return sel;
                }
                else if (selectNext && (exp.Text != string.Empty))
                {
                    this.Select(exp, true);
                    MoveCaret(exp, right);
                    selectNext = false;
                    return exp;
                }
                else if (exp is Function)
                {
                    Function f = exp as Function;
                    Atom sel = null;
                    // A selected function is left: with insideFunction the walk enters its
                    // arguments from the near end and selects the first non-empty one, otherwise
                    // all its arguments are deselected and the step goes past the call.
                    if (f._selected)
                    {
                        f._selected = false;
                        selectNext = true;
                        if (insideFunction)
                        {
                            for (int idxRight = 0, idxLeft = f.ArgumentNames.Count - 1, count = f.ArgumentNames.Count;
                                idxRight < count; idxRight++)
                            {
                                string name = (string)f.ArgumentNames[right ? idxRight : idxLeft];
                                if (null == sel)
                                {
                                    sel = MoveSelect(f.GetArgument(name), right, insideFunction, ref selectNext);
                                }
                                else
                                    this.Select(f.GetArgument(name), false);
                                --idxLeft;
                            }
                        }
                        else
                            this.Select(f, false);
                    }
                    else
                    {
                        // An unselected function is searched for a selected argument, and a
                        // pending selectNext carries on into the following arguments.
                        for (int idxRight = 0, idxLeft = f.ArgumentNames.Count - 1; idxRight < f.ArgumentNames.Count; idxRight++)
                        {
                            string name = (string)f.ArgumentNames[right ? idxRight : idxLeft];
                            if (null == sel)
                            {
                                sel = MoveSelect(f.GetArgument(name), right, insideFunction, ref selectNext);
                            }
                            --idxLeft;
                        }
                    }
                    return sel;
                }
                else if (exp._selected)
                {
                    exp._selected = false;
                    selectNext = true;
                    return null;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "MoveSelect", e);
            }
            return null;
        }
        /// <summary>
        /// Scrolls by changing _leftOffset when the atom is not visible. The root, or the first
        /// non-operator member of a root collection, resets the scroll to the margin; otherwise the
        /// atom's right edge is lined up with the control's right edge. Atoms of zero width or
        /// wider than the control leave the scroll unchanged.
        /// </summary>
        private void MoveCaret(Atom at, bool right)
        {
            try
            {
                if (!at._visible)
                {
                    //we may adjust the text
                    ExpressionCollection parentCol = at._parent as ExpressionCollection;
                    if (at._parent == null ||
                        (parentCol != null &&
                        parentCol._parent == null &&
                        !(at is Operator) &&
                        parentCol.IndexOf(at as Expression) == 0))
                    {
                        _leftOffset = _DEFAULT_OFFSET;
                        return;
                    }
                    float atomWidth = (at is Function) ? ((Function)at)._width : at._area.Width;
                    if (atomWidth > 0 && atomWidth < this.Width)
                    {
                        // For example with width 200, an atom at X 180 with width 40 lowers
                        // _leftOffset by 180 + 40 - 200 = 20; an atom off the left edge gives a
                        // negative difference, so the offset grows.
                        _leftOffset -= (at._area.X + atomWidth) - this.Width;
                        // Moving left, the offset is capped at the margin, so stepping back toward
                        // the start cannot leave a blank gap on the left.
                        if (!right && _leftOffset > _DEFAULT_OFFSET)
                        {
                            _leftOffset = _DEFAULT_OFFSET;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "MoveCaret", e);
            }
        }
        /// <summary>
        /// Removes one atom from the tree rooted at parentExp; a record component acts on its whole
        /// record expression. The root, a function argument, or the only member of a collection is
        /// replaced by an empty placeholder, which then becomes the sole selection; other
        /// collection members are removed after the selection has moved to a neighbour.
        /// </summary>
        private void Delete(ref Expression parentExp, Atom atom)
        {
            try
            {
                Atom toDelete = atom;
                if (toDelete is RapidRecordComponent)
                {
                    toDelete = AdjustAddRemToRecComp(ref parentExp, toDelete as RapidRecordComponent);
                    if (null == toDelete)
                        toDelete = atom;
                }

                Expression parent = toDelete._parent;

                Expression tempExp = null;
                ExpressionCollection parentCollection;
                Function parentFunction;
                if (toDelete.Equals(parentExp))
                {
                    parentExp.Clear();
                    parentExp = Expression.CreateEmpty();
                    tempExp = parentExp;
                }
                else if ((parentFunction = parent as Function) != null)
                {
                    tempExp = Expression.CreateEmpty();
                    parentFunction.ReplaceArgument((Expression)toDelete, tempExp);
                }
                else if ((parentCollection = parent as ExpressionCollection) != null)
                {
                    if (parentCollection.Count == 1)
                    {
                        tempExp = Expression.CreateEmpty();
                        // The collection that is left empty is itself replaced in its parent
                        // collection or function, or becomes the new root.
                        if ((parent._parent) as ExpressionCollection != null)
                        {
                            (parent._parent as ExpressionCollection).ReplaceExp(parent, tempExp);
                        }
                        else if ((parent._parent) as Function != null)
                        {
                            (parent._parent as Function).ReplaceArgument(parent, tempExp);
                        }
                        else if (parent.Equals(parentExp))
                        {
                            parentExp = tempExp;
                        }
                        parent.Clear();
                    }
                    else
                    {
                        // Before removing, the selection moves to a neighbour, to the left when
                        // possible and otherwise to the right, so it does not stay on the removed
                        // atom.
                        bool left = MoveLeft(parentExp, false);
                        bool prev = true;
                        if (!left)
                        {
                            prev = false;
                            MoveRight(parentExp, false);
                        }

                        // If the neighbour reached is an operator, one more step in the same
                        // direction lands on an operand.
                        if (_selectedExps[0] is Operator)
                            if (prev)
                                MoveLeft(parentExp, false);
                            else
                                MoveRight(parentExp, false);

                        if (toDelete is Operator)
                            parentCollection.RemoveOp(toDelete as Operator);
                        else
                            parentCollection.Remove(toDelete as Expression);
                    }
                }
                toDelete.Clear();
                if (null != tempExp)
                {
                    tempExp._selected = true;
                    _selectedExps.Clear();
                    _selectedExps.Add(tempExp);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Delete", e);
            }
        }
        /// <summary>
        /// Moves the selection one step left within parentExp and returns whether it moved. A
        /// record component nested under another component instead selects the member of the record
        /// expression found by IndexOf of its parent, redraws and raises SelectionChange itself.
        /// When the walk finds nothing to the left, the previous selection is restored and false is
        /// returned.
        /// </summary>
        private bool MoveLeft(Expression parentExp, bool insideFunction)
        {
            try
            {
                if (_selectedExps.Count > 0)
                {
                    if (SelectedItem is RapidRecordComponent)
                    {
                        RapidRecordComponent recComp = SelectedItem as RapidRecordComponent;
                        if (recComp._parent is RapidRecordComponent)
                        {
                            RapidRecordExpression recExp = recComp.RecordExpression;
                            int i = recExp.IndexOf(recComp._parent);
                            Expression exp = recExp.GetExpression(i);
                            _selectedExps.Clear();
                            Select(exp, true);
                            recComp._selected = false;
                            this.CalcRegions();
                            this.Invalidate();
                            this.OnSelectionChange(EventArgs.Empty);
                            return true;
                        }
                    }
                    // A copy is kept because MoveSelect clears the selected flags and rebuilds the
                    // list, and the old selection has to come back when the move fails.
                    ArrayList temp = (ArrayList)_selectedExps.Clone();
                    bool selectNext = false;
                    _selectedExps.Clear();
                    MoveSelect(parentExp, false, insideFunction, ref selectNext);
                    if (0 == _selectedExps.Count)
                    {
                        _selectedExps = temp;
                        foreach (Atom atom in _selectedExps)
                            atom._selected = true;

                        Atom tempAtom = _selectedExps[0] as Atom;
                        // Climbs to the root; if the root is a collection starting with a
                        // function, the view scrolls to that function.
                        while (tempAtom._parent != null)
                            tempAtom = tempAtom._parent;
                        ExpressionCollection col = tempAtom as ExpressionCollection;
                        if (col != null && col.Count > 0 &&
                            col.GetExpression(0) is Function)
                        {
                            MoveCaret(col.GetExpression(0), false);
                        }
                    }
                    else
                        return true;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "MoveLeft", e);
            }
            return false;
        }
        /// <summary>
        /// Moves the selection one step right within parentExp; if the walk runs off the end, the
        /// previous selection and its flags are restored and false is returned.
        /// </summary>
        private bool MoveRight(Expression parentExp, bool insideFunction)
        {
            try
            {
                if (_selectedExps.Count > 0)
                {
                    ArrayList temp = (ArrayList)_selectedExps.Clone();
                    bool selectNext = false;
                    _selectedExps.Clear();
                    MoveSelect(parentExp, true, insideFunction, ref selectNext);
                    if (0 == _selectedExps.Count)
                    {
                        _selectedExps = temp;
                        foreach (Atom atom in _selectedExps)
                            atom._selected = true;
                        return false;
                    }
                    else
                        return true;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "MoveRight", e);
            }
            return false;
        }

        /// <summary>
        /// Returns the record expression owning the component, so an add or delete acts on the
        /// whole record. When the root itself is a record expression it is first wrapped in a new
        /// ExpressionCollection, giving it a parent collection. GeneralException is rethrown; other
        /// exceptions are reported and null is returned, which makes callers fall back to the
        /// original atom.
        /// </summary>
        private Atom AdjustAddRemToRecComp(ref Expression parentExp, RapidRecordComponent recComp)
        {
            try
            {
                if (parentExp is RapidRecordExpression)
                {
                    Expression temp = parentExp;
                    parentExp = new ExpressionCollection(temp);
                }
                return recComp.RecordExpression;
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "AdjustAddRemToRecComp", ex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "AdjustAddRemToRecComp", e);
            }
            return null;
        }
        /// <summary>
        /// Inserts an empty operand after the given atom. Inside a collection the placeholder is
        /// inserted right after the atom, or after the left operand of a selected operator, and the
        /// selection then steps onto the new part. A function argument or the root is wrapped in a
        /// new collection holding the old expression, an operator created for its base type and an
        /// empty placeholder.
        /// </summary>
        private void Add(ref Expression parentExp, Atom atom)
        {
            try
            {
                Atom toAdd = atom;
                if (toAdd is RapidRecordComponent)
                {
                    toAdd = AdjustAddRemToRecComp(ref parentExp, toAdd as RapidRecordComponent);
                    if (null == toAdd)
                        toAdd = atom;
                }

                Expression parent = toAdd._parent;
                Operator op = null;
                if (parent is ExpressionCollection)
                {
                    int offset;
                    if (toAdd is Operator)
                    {
                        // Stepping left first moves the selection off the operator; IndexOfOp
                        // yields the index of its left operand, so the placeholder goes right
                        // after that operand.
                        this.MoveLeft(parentExp, false);
                        offset = (parent as ExpressionCollection).IndexOfOp(toAdd as Operator);
                    }
                    else
                        offset = ((parent as ExpressionCollection)).IndexOf(toAdd as Expression);
                    (parent as ExpressionCollection).Insert(offset + 1, Expression.CreateEmpty());
                    op = (parent as ExpressionCollection).GetOperatorOfExpression(offset + 1);
                    CalcRegions();

                    // After a record expression, the new placeholder is selected and the selection
                    // then steps left; other atoms step right.
                    if (toAdd is RapidRecordExpression)
                    {
                        _selectedExps.Clear();
                        Select((parent as ExpressionCollection).GetExpression(offset + 1), true);
                        this.MoveLeft(parentExp, false);
                    }
                    else
                        this.MoveRight(parentExp, false);
                }
                else
                {
                    ExpressionCollection tempCol = new ExpressionCollection();
                    if (parent is Function)
                    {
                        Function f = parent as Function;
                        Expression oldExp = (Expression)_selectedExps[0];
                        // awayFromOldArg records whether MoveLeft moved the selection off the old
                        // argument; if it did, the loop below steps right until the old argument
                        // is selected again and then one step further, otherwise only the single
                        // MoveRight before the loop applies.
                        bool awayFromOldArg = true;
                        this.MoveLeft(parentExp, false);
                        awayFromOldArg = !oldExp.Equals(_selectedExps[0]);
                        Expression fatom = toAdd as Expression;
                        f.ReplaceArgument(fatom, tempCol);
                        tempCol.Add(fatom);
                        op = Operator.CreateNew(fatom.BaseDataType);
                        tempCol.Add(op, Expression.CreateEmpty());
                        CalcRegions();
                        this.MoveRight(parentExp, false);
                        while (awayFromOldArg)
                        {
                            awayFromOldArg = !oldExp.Equals(_selectedExps[0]);
                            // Function arguments are stepped over as whole calls; other arguments
                            // step with insideFunction true.
                            if (oldExp is Function)
                                this.MoveRight(parentExp, false);
                            else
                                this.MoveRight(parentExp, true);
                        }
                    }
                    else if (toAdd.Equals(parentExp))
                    {
                        // The old root is selected before it is wrapped, so the following
                        // MoveRight starts from it.
                        this.Select(parentExp, true);
                        parentExp = tempCol;
                        tempCol.Add(toAdd as Expression);
                        op = Operator.CreateNew((toAdd as Expression).BaseDataType);
                        tempCol.Add(op, Expression.CreateEmpty());
                        // The root changed shape, so the scroll returns to the margin before
                        // regions are recomputed.
                        _leftOffset = _DEFAULT_OFFSET;
                        this.CalcRegions();
                        this.MoveRight(parentExp, false);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Add", e);
            }
        }
        /// <summary>
        /// Recomputes every atom's area and visibility for the current _leftOffset by running the
        /// draw walk on a temporary Graphics with painting suppressed. Code that hit-tests or
        /// checks _visible after changing the tree or the scroll needs it first. AssignmentTextBox
        /// overrides it to include the assignment target.
        /// </summary>
        protected virtual void CalcRegions()
        {
            try
            {
                _noRender = true;
                using (Graphics g = this.CreateGraphics())
                {
                    // Starting at _leftOffset puts the areas in the same coordinates as OnPaint
                    // uses.
                    float lastOffset = _leftOffset;
                    DrawExpression(g, _expression, ref lastOffset, null, _baseDataType);
                }
                _noRender = false;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "CalcRegions", e);
            }
        }
        /// <summary>
        /// Adds or removes parentheses around the atom, where a record component stands for its
        /// whole record expression. Adding sets the flag on the parent collection when the atom is
        /// its only expression or the operator of a two-member collection; otherwise a new
        /// parenthesized collection is made around the atom, or around an operator and its two
        /// operands. Removing only acts when the parent collection is parenthesized.
        /// </summary>
        private void ChangeParenthesis(ref Expression parentExp, Atom atom, bool add)
        {
            try
            {
                if (atom is RapidRecordComponent)
                    atom = (atom as RapidRecordComponent).RecordExpression;

                Expression parent = atom._parent;
                Expression exp;
                ExpressionCollection expCol;
                Function func;
                if (add)
                {
                    expCol = parent as ExpressionCollection;
                    //if we can add the parenthesis to the current collection
                    if (expCol != null &&
                        !expCol.Parenthesis &&
                    (atom is Expression && expCol.Count == 1 ||
                        atom is Operator && expCol.Count == 2))
                    {
                        expCol.Parenthesis = true;
                    }
                    else
                    {
                        ExpressionCollection newCol = new ExpressionCollection();
                        newCol.Parenthesis = true;
                        func = parent as Function;
                        if ((exp = atom as Expression) != null)
                        {
                            // The new collection takes the expression's place in its collection,
                            // in its function argument, or as the root, and then receives it as
                            // its only member.
                            if (expCol != null)
                                expCol.ReplaceExp(exp, newCol);
                            else if (func != null)
                                func.ReplaceArgument(exp, newCol);
                            else
                                parentExp = newCol;
                            newCol.Add(exp);
                        }
                        else
                        {
                            Operator op = atom as Operator;
                            Expression left, right;
                            // The new collection holds the left operand, the operator and the
                            // right operand and takes the left operand's place; for members a, b,
                            // c with the operator between b and c, it holds b, the operator and c.
                            int index = expCol.IndexOfOp(op);
                            left = expCol.GetExpression(index);
                            right = expCol.GetExpression(index + 1);

                            expCol.RemoveOp(op);
                            expCol.ReplaceExp(left, newCol);
                            newCol.Insert(0, left);
                            newCol.Add(op, right);
                        }
                    }
                }
                else
                {
                    //if we excute removeparenthesis command from a collection expression
                    if (atom._parent as ExpressionCollection != null &&
                        (expCol = atom._parent as ExpressionCollection).Parenthesis)
                    {
                        //if we de-parenthesis the parent of the entire expression
                        if (parent.Equals(parentExp))
                        {
                            // Clearing the flag on the root collection is enough, since there is
                            // no parent to move members into.
                            expCol.Parenthesis = false;
                        }
                        else if (expCol.Count == 1)
                        {
                            // A single-member collection is dissolved: its member is taken out and
                            // put in the collection's place in the grandparent collection or
                            // function.
                            if ((parent._parent as ExpressionCollection) != null)
                            {
                                expCol.RemoveAt(0);
                                (parent._parent as ExpressionCollection).ReplaceExp(expCol, atom as Expression);
                            }
                            else if ((parent._parent as Function) != null)
                            {
                                expCol.RemoveAt(0);
                                (parent._parent as Function).ReplaceArgument(expCol, atom as Expression);
                            }
                        }
                        else
                        {
                            //by the RapidExpression para. rules, we cannot de-parenthesis if the
                            //parent is a function when we have more then one child
                            if ((parent._parent as Function) != null)
                            {
                                expCol.Parenthesis = false;
                            }
                            else
                            {
                                Expression tempExp;
                                Operator op = atom as Operator;

                                // The collection is spliced into the grandparent collection: its
                                // first member takes the collection's place, and the rest are
                                // moved from the last backwards, each inserted at the same
                                // position with its own operator, so they keep their order.
                                expCol = parent as ExpressionCollection;
                                if ((expCol._parent as ExpressionCollection) != null)
                                {
                                    ExpressionCollection pCol = expCol._parent as ExpressionCollection;
                                    int offset = pCol.IndexOf(expCol) + 1;
                                    tempExp = expCol.GetExpression(0);
                                    pCol.ReplaceExp(expCol, tempExp);

                                    while (expCol.Count > 1)
                                    {
                                        Expression movedExp = expCol.GetExpression(expCol.Count - 1);
                                        op = expCol.GetOperatorOfExpression(expCol.Count - 1);
                                        expCol.RemoveOp(op);

                                        pCol.Insert(offset, movedExp);
                                        pCol.ReplaceOp(pCol.GetOperatorOfExpression(offset), op);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ChangeParenthesis", e);
            }
        }
        /// <summary>
        /// Swaps oldValue for newValue in the tree and selects the result. An operator can be
        /// replaced only by an operator and an operand only by an operand, otherwise
        /// ArgumentException is thrown. A collection that is not a record expression is spliced
        /// into the parent collection member by member rather than nested; other values are swapped
        /// in place in their collection or function, or become the root.
        /// </summary>
        private void Replace(ref Expression parentExp, Atom oldValue, Atom newValue)
        {
            try
            {
                if ((oldValue is Operator) ^ (newValue is Operator))
                    throw new ArgumentException("Since the selected item is an operator, " +
                        "the argument must have a valid operator text", "newvalue");
                ExpressionCollection expCol;
                Function function = null;
                Expression exp = newValue as Expression;
                Operator op = newValue as Operator;

                if (oldValue.Equals(parentExp))
                {
                    parentExp = newValue as Expression;
                }
                else if ((expCol = oldValue._parent as ExpressionCollection) != null)
                {
                    if (op != null)
                    {
                        expCol.ReplaceOp(oldValue as Operator, op);
                    }
                    //when adding a rapid record expression we don't want to replace the expression
                    //only in this case
                    else if (newValue is RapidRecordExpression)
                    {
                        Expression baseExp = oldValue as Expression;
                        expCol.ReplaceExp(baseExp, newValue as Expression);
                    }
                    //add an expressioncollecion for exmp. ((i++)*j) instead of i++ && j
                    else if (newValue is ExpressionCollection)
                    {
                        Operator currentOp;
                        Expression currentExpression;
                        Expression temp = oldValue as Expression;
                        // Members are inserted at the position after the replaced one, taken from
                        // the end of the new collection; for new members x, y, z, x replaces the
                        // old value, then z and then y are inserted in front of it, giving x, y,
                        // z.
                        int offset = expCol.IndexOf(temp) + 1;
                        ExpressionCollection col = newValue as ExpressionCollection;
                        if (col != null)
                        {
                            Expression first = col.GetExpression(0);
                            expCol.ReplaceExp(temp, first);
                            while (col.Count > 1)
                            {
                                currentExpression = col.GetExpression(col.Count - 1);
                                currentOp = col.GetOperatorOfExpression(col.Count - 1);
                                col.RemoveOp(currentOp);

                                expCol.Insert(offset, currentExpression);
                                expCol.ReplaceOp(expCol.GetOperatorOfExpression(offset), currentOp);
                            }
                        }
                    }
                    else
                        expCol.ReplaceExp(oldValue as Expression, exp);
                }
                //if parent is a function
                else if ((function = oldValue._parent as Function) != null)
                {
                    function.ReplaceArgument(oldValue as Expression, exp);
                }
                //check for the case the we want to replace a record component
                //with an invalid data type
                if ((oldValue is RapidRecordComponent) && !exp.Valid)
                {
                    Select(oldValue as Expression, true);
                }
                else
                {
                    oldValue.Clear();
                    _selectedExps.Clear();
                    _selectedExps.Add(newValue);
                    if (null != exp)
                        Select(exp, true);
                    else
                        op._selected = true;
                }
                this.CalcRegions();
                // Steps right after the replacement; for a new function, insideFunction is true so
                // the step can enter its arguments.
                this.MoveRight(parentExp, (newValue is Function));
                this.Invalidate();
                OnSelectionChange(EventArgs.Empty);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Replace", e);
            }
        }
        /// <summary>
        /// Builds the replacement from a symbol description and puts it in place of the primary
        /// selection. A data-type symbol becomes a Function with an empty argument for each
        /// required parameter; a symbol with array dimensions becomes an array expression with
        /// empty indices; any other symbol is parsed by name.
        /// </summary>
        internal void Replace(ref Expression parentExp, RobSymbolDynamic sData, int dimension)
        {
            try
            {
                if (_selectedExps.Count > 0)
                {
                    Atom temp = null;
                    if ((uint)sData.Type == (uint)SymDefVar.SymTypes.SidDAType)
                    {
                        Function f = Function.CreateFromSInfo(_expParser, sData);
                        temp = f;
                        foreach (Function.Parameter p in f.Parameters)
                            if (p.Required)
                                f.AddArgument(p, Expression.CreateEmpty(), false);
                    }
                    else if ((sData.Prop4 is System.Array && (sData.Prop4 as System.Array).Length > 0) ||
                        (sData.Prop4 is int && ((int)sData.Prop4) > 0))
                    {
                        RapidArrayExpression arrExp = RapidArrayExpression.CreateFromSInfo(_expParser, sData);
                        temp = arrExp;
                        arrExp.ExpectedDimension = dimension;
                        int i, cDimension = arrExp._dimensions.Length;
                        // A non-zero dimension removes that many index slots; with 3 dimensions
                        // and dimension 1, two empty indices named "0" and "1" are added, and with
                        // dimension 0 all three.
                        if (dimension != 0)
                            cDimension -= dimension;
                        for (i = 0; i < cDimension; i++)
                            arrExp.AddUnexpectedArgument(i.ToString(), Expression.CreateEmpty(), false);
                    }
                    else
                    {
                        string s = string.Empty;

                        temp = _expParser.ProcessRapidData(ref s, sData.Name);
                    }

                    Replace(ref parentExp, (_selectedExps[0] as Atom),
                        temp);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Replace", e);
            }
        }
        #endregion

        #region Overrided Methods
        /// <summary>
        /// Releases the brushes, parser, pen and bigger font only when disposing, and runs base
        /// disposal once thanks to the IsDisposed check. Exceptions are handled here instead of
        /// being reported onward.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        _brushValid.Dispose();
                        _brushInValid.Dispose();
                        _brushWhite.Dispose();
                        _brushNoContext.Dispose();
                        _expParser.Dispose();
                        _pen.Dispose();
                        _fontBigger.Dispose();
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "Dispose", e);
            }
        }
        /// <summary>
        /// Draws a one-pixel border and then the whole tree from _leftOffset; the paint pass also
        /// refreshes each atom's area and visibility.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                float offset = _leftOffset;
                e.Graphics.DrawRectangle(_pen, 0, 0,
                    this.Width - 1, this.Height - 1);
                DrawExpression(e.Graphics, _expression, ref offset, null, _baseDataType);
                base.OnPaint(e);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnPaint", ex);
            }
        }

        /// <summary>
        /// Reselects by click position. The old selection is copied and cleared, the tree is
        /// hit-tested at the click's x, and on a hit the view scrolls, SelectionChange is raised
        /// and the control repaints at once. On a miss the old selection and its flags are
        /// restored.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            try
            {
                ArrayList temp = (ArrayList)_selectedExps.Clone();
                _selectedExps.Clear();
                Select(_expression, false);
                SelectExpression(_expression, e.X);
                if (_selectedExps.Count != 0)
                {
                    Atom item = _selectedExps[0] as Atom;
                    // The direction passed is right when the atom starts beyond the margin;
                    // MoveCaret only uses it to decide whether to cap the offset at the margin.
                    MoveCaret(item, (item._area.Left > _DEFAULT_OFFSET));
                    OnSelectionChange(EventArgs.Empty);
                    this.Refresh();
                }
                else
                {
                    foreach (Atom atom in temp)
                    {
                        if (atom is Operator)
                        {
                            atom._selected = true;
                        }
                        else
                            Select((Expression)atom, true);

                        _selectedExps.Add(atom);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnMouseDown", ex);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the base type of the operand to the right of the operator, else of the one to
        /// its left, else the operator's result type for two empty operands. The operator's parent
        /// has to be a collection; otherwise the exception is reported and an empty string is
        /// returned.
        /// </summary>
        internal string GetOperandDataType(Operator op)
        {
            string dataType = string.Empty;
            try
            {
                ExpressionCollection colExp = op._parent as ExpressionCollection;
                int i = colExp.IndexOfOp(op);
                if (i != -1)
                {
                    Expression operand = colExp.GetExpression(i + 1);
                    if (operand.BaseDataType != string.Empty)
                        dataType = operand.BaseDataType;
                    else
                    {
                        operand = colExp.GetExpression(i);
                        if (operand.BaseDataType != string.Empty)
                            dataType = operand.BaseDataType;
                    }
                }
                if (dataType == string.Empty)
                {
                    Expression tempExp = Expression.CreateEmpty();
                    dataType = op.GetResultDataType(tempExp, tempExp);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetOperandDataType", e);
            }
            return dataType;
        }
        /// <summary>
        /// Re-parses the current text under the new context, since parsing depends on it; the
        /// literal type is set from ExpectDataType before parsing.
        /// </summary>
        public void SetContext(string url, TextPos pos)
        {
            try
            {
                _expParser.SetContext(url, pos);
                string text = _expression.Text;
                _expression.Clear();
                _expParser.NumLiteralDatatype = ExpectDataType;
                _expression = _expParser.Parse(text);
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SetContext", ex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SetContext", e);
            }
        }
        /// <summary>
        /// Moves the selection one step through the whole expression, entering function calls, and
        /// returns whether it moved; SelectionChange and a repaint follow only a successful move.
        /// </summary>
        public virtual bool MoveCaret(bool right)
        {
            bool ret = false;
            try
            {
                if (right)
                {
                    ret = MoveRight(_expression, true);
                }
                else
                {
                    ret = MoveLeft(_expression, true);
                }
                if (ret)
                {
                    OnSelectionChange(EventArgs.Empty);
                    Invalidate();
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "MoveCaret", e);
            }
            return ret;
        }
        /// <summary>
        /// Deletes each atom selected when called, in list order. It works through a copy because
        /// the private Delete rewrites _selectedExps as it moves the selection.
        /// </summary>
        public virtual void Delete()
        {
            try
            {
                if (_selectedExps.Count > 0)
                {
                    ArrayList temp = (ArrayList)_selectedExps.Clone();
                    while (temp.Count > 0)
                    {
                        Atom atom = (Atom)temp[0];
                        Delete(ref _expression, atom);
                        temp.RemoveAt(0);
                    }
                    OnSelectionChange(EventArgs.Empty);
                    Invalidate();
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Delete", e);
            }
        }
        /// <summary>
        /// With a selection, inserts an empty operand after the primary item. Without one and with
        /// empty text, creates a selected placeholder root to start editing from.
        /// </summary>
        public virtual void Add()
        {
            try
            {
                if (_selectedExps.Count > 0)
                {
                    Add(ref _expression, (Atom)_selectedExps[0]);
                    OnSelectionChange(EventArgs.Empty);
                    Invalidate();
                }
                else if (_expression.Text == string.Empty)
                {
                    _expression = Expression.CreateEmpty();
                    _expression._selected = true;
                    _selectedExps.Add(_expression);
                    Invalidate();
                    OnSelectionChange(EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Add", e);
            }
        }
        /// <summary>
        /// Parenthesizes the primary selection through ChangeParenthesis, then raises
        /// SelectionChange and repaints.
        /// </summary>
        public void AddParenthesis()
        {
            try
            {
                if (_selectedExps.Count > 0)
                {
                    ChangeParenthesis(ref _expression, _selectedExps[0] as Atom, true);
                    OnSelectionChange(EventArgs.Empty);
                    Invalidate();
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "AddParenthesis", e);
            }
        }

        /// <summary>
        /// Removes the parentheses of the collection holding the primary selection, when it has
        /// them.
        /// </summary>
        public void RemoveParenthesis()
        {
            try
            {
                if (_selectedExps.Count > 0)
                {
                    ChangeParenthesis(ref _expression, _selectedExps[0] as Atom, false);
                    OnSelectionChange(EventArgs.Empty);
                    Invalidate();
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "RemoveParenthesis", e);
            }
        }
        /// <summary>
        /// Extends a record chain by one level: the first component of recComp's record type is
        /// appended with a dot operator to the record expression, and it is also set as the
        /// selected component of what was the last member. Throws when the type has no components
        /// or recComp belongs to no record expression.
        /// </summary>
        internal void AddRecordComponent(RapidRecordComponent recComp)
        {
            try
            {
                if ((null == recComp._rdd.Components) ||
                    (recComp._rdd.Components.Length < 1))
                    throw new ArgumentException(" There are no record components to add! ", "recComp._rdd.Components.Length < 1");

                RapidRecordExpression recExp = recComp.RecordExpression;

                if (null != recExp)
                {
                    RapidDataDefinition info = recComp._rdd.Components[0];
                    Expression el_exp = new Expression();
                    // The new expression's parent is set to the current last member of the record
                    // expression, which is not necessarily recComp.
                    el_exp._parent = (RapidRecordComponent)recExp.GetExpression(recExp.Count - 1);
                    el_exp._text = info.Name;
                    el_exp.SetDataType(info.DataType[0].Name, info.BaseDataType.Name);
                    ((RapidRecordComponent)recExp.GetExpression(recExp.Count - 1))._selectedComponent = el_exp;
                    recExp.Add(
                        Operator.CreateDotOperator(recComp.DataType, el_exp.DataType, el_exp.DataType),
                        RapidRecordComponent.CreateFromExpression(info, el_exp));
                    OnSelectionChange(EventArgs.Empty);
                }
                else
                    throw new ArgumentException("recComp is not a part of a RapidRecordExpression");
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "AddRecordComponent", ex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "AddRecordComponent", e);
            }
        }
        /// <summary>
        /// Cuts a record chain back to recComp's parent: members after recComp are removed from the
        /// end backwards, stopping at the first whose text equals recComp's text, then recComp
        /// itself, and the parent component is selected. The top component, whose parent is the
        /// record expression, cannot be removed.
        /// </summary>
        internal void RemoveRecordComponent(RapidRecordComponent recComp)
        {
            try
            {
                if (recComp._parent is RapidRecordExpression)
                    throw new ArgumentException(" Cannot remove top component in a RapidRecordExpression");

                RapidRecordExpression recExp = recComp.RecordExpression;
                if (recExp != null)
                {
                    int i;
                    // Each removed component drops its selected component reference so nothing
                    // refers to the removed part.
                    for (i = recExp.Count - 1; i > 0; --i)
                    {
                        Expression exp = recExp.GetExpression(i);
                        if (exp.Text == recComp.Text)
                            break;
                        RapidRecordComponent tempRecComp = exp as RapidRecordComponent;
                        if (null != tempRecComp)
                            tempRecComp._selectedComponent = null;
                        recExp.Remove(exp);
                    }
                    recComp._selectedComponent = null;
                    RapidRecordComponent parent = recComp._parent as RapidRecordComponent;
                    if (null != parent)
                        parent._selectedComponent = null;
                    recExp.Remove(recComp);

                    _selectedExps.Clear();
                    Select(parent, true);
                    CalcRegions();
                    this.Invalidate();
                    OnSelectionChange(EventArgs.Empty);
                }
                else
                    throw new ArgumentException("recComp is not a part of a RapidRecordExpression");
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "RemoveRecordComponent", ex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "RemoveRecordComponent", e);
            }
        }

        /// <summary>
        /// Switches the record component to the sibling definition named newValue, looked up among
        /// the components of its parent's definition, or of the record expression's first member
        /// for a top-level component. With no match the component is left unchanged but is still
        /// reselected and redrawn.
        /// </summary>
        internal void Replace(RapidRecordComponent recComp, string newValue)
        {
            try
            {
                RapidRecordComponent parent = recComp._parent as RapidRecordComponent;
                if (parent == null)
                {
                    RapidRecordExpression parentRecExp = recComp._parent as RapidRecordExpression;
                    if (parentRecExp == null)
                        throw new ArgumentException("Parent must be of type RapidRecordExpression or " +
                            "RapidRecordComponent", "recComp");

                    parent = (RapidRecordComponent)parentRecExp.GetExpression(0);
                }

                foreach (RapidDataDefinition comp in parent._rdd.Components)
                {
                    if (comp.Name == newValue)
                    {
                        recComp._rdd = comp;
                        recComp._text = comp.Name;
                        recComp.SetDataType(comp.DataType[0].Name,
                            comp.BaseDataType.Name);
                        break;
                    }
                }
                _selectedExps.Clear();
                Select(recComp, true);
                this.CalcRegions();
                this.Invalidate();
                OnSelectionChange(EventArgs.Empty);
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Replace", ex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Replace", e);
            }
        }
        /// <summary>
        /// Replaces the primary selection with text typed by the user. Operator text becomes an
        /// Operator; anything else is parsed, with numeric literals typed by the selected
        /// argument's expected type when it sits in a function, else by ExpectDataType. Blank input
        /// throws ArgumentException.
        /// </summary>
        public void Replace(string newValue)
        {
            try
            {
                if (_selectedExps.Count > 0)
                {
                    newValue = newValue.Trim();
                    if (newValue == string.Empty)
                        throw new ArgumentException("Argument cannot be null", "newvalue");

                    Atom atom = Operator.CreateFromText(newValue);
                    if (null == atom)
                    {
                        if ((_selectedExps[0] as Expression)
                            != null && (_selectedExps[0] as Expression)._parent is Function)
                            _expParser.NumLiteralDatatype = (_selectedExps[0] as Expression).ExpectedDataType;
                        else
                            _expParser.NumLiteralDatatype = ExpectDataType;

                        // With a string expected, input containing a space is quoted first: hello
                        // world becomes "hello world", while a single word is parsed unchanged.
                        if (ExpectDataType == DATATYPE_STRING)
                        {
                            if (newValue.Split(' ').Length >= 2)
                                newValue = "\"" + newValue + "\"";
                        }
                        atom = _expParser.Parse(newValue);
                    }

                    Replace(ref _expression, (_selectedExps[0] as Atom),
                        atom);
                }
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Replace", ex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Replace", e);
            }
        }
        internal void Replace(Operator opNew)
        {
            try
            {
                if (_selectedExps.Count > 0)
                    Replace(ref _expression, (_selectedExps[0] as Atom),
                        opNew);
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Replace", ex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Replace", e);
            }
        }
        /// <summary>
        /// Replaces the primary selection with a symbol. For a selected record component of the
        /// same type, and a symbol that is not a data-type symbol, only the component's text is
        /// renamed. Any other symbol first clears the record: a record root becomes an empty
        /// selected placeholder, or the first root member whose text starts with the component's
        /// text is replaced by one, and the general Replace then fills it.
        /// </summary>
        public virtual void Replace(RobSymbolDynamic sData, int dimension)
        {
            try
            {
                if (SelectedItem is RapidRecordComponent)
                {
                    if (((RapidRecordComponent)SelectedItem).DataType == sData.NameOfDataType &&
                        (uint)sData.Type != (uint)SymDefVar.SymTypes.SidDAType)
                    {
                        RapidRecordExpression parent =
                            ((RapidRecordComponent)SelectedItem)._parent as RapidRecordExpression;
                        if (null != parent)
                        {
                            ((RapidRecordComponent)SelectedItem)._text = sData.Name;
                            this.CalcRegions();
                            this.Invalidate();
                            OnSelectionChange(EventArgs.Empty);
                            return;
                        }
                        throw new ArgumentException(" Cannot replace Record Component with RobSymbolDynamic ");
                    }
                    else
                    {
                        if (_expression is RapidRecordExpression)
                        {

                            _expression = Expression.CreateEmpty();
                            _selectedExps.Clear();
                            _selectedExps.Add(_expression);
                            this.Select(_expression, true);
                            this.CalcRegions();
                        }
                        else if (_expression is ExpressionCollection)
                        {
                            ExpressionCollection tempCol = _expression as ExpressionCollection;
                            for (int i = 0; i < tempCol.Count; ++i)
                            {
                                Expression e = tempCol.GetExpression(i);
                                if (e.Text.StartsWith(((RapidRecordComponent)SelectedItem).Text))
                                {
                                    tempCol.ReplaceExp(e, Expression.CreateEmpty());
                                    _selectedExps.Clear();
                                    e = tempCol.GetExpression(i);
                                    _selectedExps.Add(e);
                                    this.Select(e, true);
                                    this.CalcRegions();
                                    break;
                                }
                            }
                        }
                        else
                            throw new ArgumentException(" _expression is not of type ExpressionCollection ");
                    }
                }
                Replace(ref _expression, sData, dimension);
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Replace", ex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Replace", e);
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Getter returns the tree's text. The setter acts only when the text differs: it resets
        /// the scroll, drops the old tree and selection, and for non-blank text parses a new tree,
        /// selects its first non-empty atom and raises SelectionChange; blank text gives an empty
        /// expression with nothing selected.
        /// </summary>
        public override string Text
        {
            get
            {
                string text = string.Empty;
                try
                {
                    text = _expression.ToString();
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_Text", e);
                }
                return text;
            }
            set
            {
                try
                {
                    if (_expression.ToString() != value)
                    {
                        _leftOffset = _DEFAULT_OFFSET;
                        _expression.Clear();
                        // The old atoms are detached, so none of them stays selected.
                        foreach (Atom atom in _selectedExps)
                            atom._selected = false;

                        _selectedExps.Clear();
                        if (value.Trim() == string.Empty)
                            _expression = new Expression();
                        else
                        {
                            _expParser.NumLiteralDatatype = ExpectDataType;
                            _expression = _expParser.Parse(value);
                            // The expected dimension is applied only when the root itself is an
                            // array expression.
                            if (_expression is RapidArrayExpression)
                                (_expression as RapidArrayExpression).ExpectedDimension =
                                    ExpectedDimension;
                            bool selectNext = true;
                            this.MoveSelect(_expression, true, false, ref selectNext);
                            OnSelectionChange(EventArgs.Empty);
                        }
                        this.Invalidate();
                    }
                }
                catch (DRAVEVIO.Robotics.GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "set_Text", ex);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "set_Text", e);
                }
            }
        }
        /// <summary>
        /// Data type of the whole expression as parsed, as opposed to the expected type.
        /// </summary>
        public string ReturnDataType
        {
            get { return _expression.DataType; }
        }
        /// <summary>
        /// Expected type of the whole expression; setting it resolves the base type through the
        /// parser, or clears it for an empty name, and repaints. Existing text is not re-parsed
        /// here, but later parses use it as the numeric literal type.
        /// </summary>
        public string ExpectDataType
        {
            get { return _dataType; }
            set
            {
                try
                {
                    if (_dataType != value)
                    {
                        _dataType = value;
                        if (_dataType != string.Empty)
                            _baseDataType = _expParser.GetBaseDataType(value);
                        else
                            _baseDataType = string.Empty;
                        this.Invalidate();
                    }
                }
                catch (DRAVEVIO.Robotics.GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "set_ExpectDataType", ex);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "set_ExpectDataType", e);
                }
            }
        }
        /// <summary>
        /// Number of array dimensions the expected value should keep; negative values are stored as
        /// 0. It is applied to an array root the next time Text is set.
        /// </summary>
        public int ExpectedDimension
        {
            get { return _expectedDimension; }
            set
            {
                try
                {
                    if (_expectedDimension != value)
                    {
                        _expectedDimension = ((value < 0) ? 0 : value);
                        Invalidate();
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "set_ExpectedDimension", e);
                }
            }
        }
        /// <summary>
        /// Primary selection, entry 0 of _selectedExps, or null when nothing is selected.
        /// </summary>
        internal Atom SelectedItem
        {
            get
            {
                Atom item = null;
                try
                {
                    if (_selectedExps.Count > 0)
                        item = (Atom)_selectedExps[0];
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_SelectedItem", e);
                }
                return item;
            }
        }
        /// <summary>
        /// Data type of the primary selection when it is an Expression; empty for an operator or no
        /// selection.
        /// </summary>
        public string SelectedDataType
        {
            get
            {
                string dataType = string.Empty;
                try
                {
                    if (SelectedItem is Expression)
                    {
                        return (_selectedExps[0] as Expression).DataType;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_SelectedDataType", e);
                }
                return dataType;
            }
        }
        /// <summary>
        /// Changing the font rebuilds the parenthesis font three points larger with Bold added to
        /// the new style; a 10-point italic font gives 13-point bold italic.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                try
                {
                    if (base.Font != value)
                    {
                        if (_fontBigger != null)
                            _fontBigger.Dispose();

                        _fontBigger =
                            new Font(value.Name, value.Size + 3, value.Style | FontStyle.Bold);
                        base.Font = value;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "set_Font", e);
                }
            }
        }
        /// <summary>
        /// Hint of the primary selection, or empty when nothing is selected.
        /// </summary>
        public string Hint
        {
            get
            {
                string text = string.Empty;
                try
                {
                    if (_selectedExps.Count > 0)
                    {
                        text = (_selectedExps[0] as Atom).Hint;
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_Hint", e);
                }
                return text;
            }
        }
        #endregion

        #region	AssignmentTextBox
        /// <summary>
        /// Edits a whole assignment "target := value;": _expData holds the target and the inherited
        /// _expression holds the value, and the value's expected type follows the target's data
        /// type. Each edit goes to the target when the selected atom is the target or has it as
        /// TopMostParent, and to the value otherwise.
        /// </summary>
        public sealed class AssignmentTextBox : ExpressionTextBox
        {
            Expression _expData;
            /// <summary>
            /// When it lies inside the assigned text, the search for ":=" starts there instead of
            /// at 0, so an earlier ":=" is skipped; -1 means search from the start.
            /// </summary>
            internal int _assignmentIndex;
            public AssignmentTextBox()
                : base()
            {
                _expData = new Expression();
                _assignmentIndex = -1;
            }
            /// <summary>
            /// Text of the value part alone, read and written through the base Text property.
            /// </summary>
            public string ValueText
            {
                get { return base.Text; }
                set { base.Text = value; }
            }
            public override string Text
            {
                // For target "a" and value "b + 1" this gives "a := b + 1;".
                get { return _expData.ToString() + " := " + base.Text + ';'; }
                // Splits an assignment into target and value. The text has to end in ';' and
                // contain ':='; the ';' is dropped, the part before ':=' is parsed as the target,
                // ExpectDataType becomes the target's type, and the rest is parsed as the value
                // with that literal type. The selection is then reset to the first non-empty atom
                // of the target.
                set
                {
                    try
                    {
                        if (value != Text)
                        {
                            if (!value.EndsWith(";"))
                                throw new ArgumentException(ExpressionTextBox.ERR_NOSEMICOLON);

                            int i = 0, index;
                            if (_assignmentIndex >= 0 && _assignmentIndex < value.Length)
                                i = _assignmentIndex;
                            index = value.IndexOf(":=", i);
                            if (index == -1)
                                throw new ArgumentException(ExpressionTextBox.ERR_NOASSIGNMENTSTR);

                            value = value.Substring(0, value.Length - 1);
                            _expData = _expParser.Parse(value.Substring(0, index));
                            this.ExpectDataType = _expData.DataType;
                            _expParser.NumLiteralDatatype = ExpectDataType;
                            _expression = _expParser.Parse(value.Substring(index + 2));

                            foreach (Atom atom in _selectedExps)
                                atom._selected = false;

                            _selectedExps.Clear();
                            bool selectNext = true;
                            this.MoveSelect(_expData, true, false, ref selectNext);
                            OnSelectionChange(EventArgs.Empty);
                        }
                    }
                    catch (GeneralException ex)
                    {
                        ExceptionHelp.ReThrowException(this, "set_Text", ex);
                    }
                    catch (ArgumentException)
                    {
                        // The text errors above reach the caller, which tells them apart.
                        throw;
                    }
                    catch (Exception e)
                    {
                        ExceptionHelp.GenerateException(this, "set_Text", e);
                    }
                }
            }
            /// <summary>
            /// Parsed target of the assignment.
            /// </summary>
            internal Expression AssignData
            {
                get { return _expData; }
            }
            /// <summary>
            /// Measures the same layout OnPaint draws, target, ":=", value and ";", so the areas
            /// match what is on screen.
            /// </summary>
            protected override void CalcRegions()
            {
                try
                {
                    _noRender = true;
                    using (Graphics g = this.CreateGraphics())
                    {
                        float lastOffset = _leftOffset;
                        DrawExpression(g, _expData, ref lastOffset, null, _expData.BaseDataType);
                        DrawString(g, ":=", ref lastOffset, _brushValid, false, false);
                        DrawExpression(g, _expression, ref lastOffset, null, _baseDataType);
                        DrawString(g, ";", ref lastOffset, _brushValid, false, false);
                    }
                    _noRender = false;
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "CalcRegions", e);
                }
            }
            /// <summary>
            /// Paints the border and then target, ":=", value and ";" in one run from _leftOffset.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                try
                {
                    float offset = _leftOffset;
                    e.Graphics.DrawRectangle(_pen, 0, 0,
                        Width - 1, Height - 1);
                    DrawExpression(e.Graphics, _expData, ref offset, null, _expData.BaseDataType);
                    DrawString(e.Graphics, ":=", ref offset, _brushValid, false, false);
                    DrawExpression(e.Graphics, _expression, ref offset, null, _baseDataType);
                    DrawString(e.Graphics, ";", ref offset, _brushValid, false, false);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "OnPaint", ex);
                }
            }
            /// <summary>
            /// Hit-tests the target first and, on a hit, selects there and repaints. Otherwise
            /// base.OnMouseDown tests the value; its own copy was taken after this method cleared
            /// the list, so when it also misses this method restores the selection saved here.
            /// </summary>
            protected override void OnMouseDown(MouseEventArgs e)
            {
                try
                {
                    ArrayList temp = (ArrayList)_selectedExps.Clone();
                    _selectedExps.Clear();
                    Select(_expression, false);
                    Select(_expData, false);
                    this.SelectExpression(_expData, e.X);
                    if (_selectedExps.Count != 0)
                    {
                        this.OnSelectionChange(EventArgs.Empty);
                        Refresh();
                    }
                    else
                    {
                        base.OnMouseDown(e);
                        if (_selectedExps.Count == 0)
                            foreach (Atom atom in temp)
                            {
                                if (atom is Operator)
                                {
                                    atom._selected = true;
                                }
                                else Select((Expression)atom, true);
                                _selectedExps.Add(atom);
                            }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "OnMouseDown", ex);
                }
            }
            /// <summary>
            /// Routes a symbol replacement to the target or the value. A selected target itself, or
            /// a record component inside the target with a different data type, resets the target
            /// to an empty placeholder before the general Replace fills it; other record components
            /// go to the base method. When the target's data type changes, the expected type is
            /// updated and the value re-parsed.
            /// </summary>
            public override void Replace(RobSymbolDynamic sData, int dimension)
            {
                try
                {
                    if (_selectedExps.Count > 0)
                    {
                        if (SelectedItem is RapidRecordComponent)
                        {
                            Atom item = _selectedExps[0] as Atom;
                            if (_expData.Equals(item) ||
                                _expData.Equals(item.TopMostParent) &&
                                ((RapidRecordComponent)SelectedItem).DataType != sData.NameOfDataType)
                            {
                                _expData = Expression.CreateEmpty();
                                _selectedExps.Clear();
                                _selectedExps.Add(_expData);
                                this.Select(_expData, true);
                                this.CalcRegions();
                                Replace(ref _expData, sData, dimension);
                                if (ExpectDataType != _expData.DataType)
                                {
                                    ExpectDataType = _expData.DataType;
                                    _expParser.NumLiteralDatatype = ExpectDataType;
                                    // Re-parsing the value with the new literal type re-types its
                                    // numeric literals for the new target.
                                    _expression = _expParser.Parse(_expression.ToString());
                                }
                            }
                            else
                                base.Replace(sData, dimension);
                        }
                        else
                        {
                            Atom item = _selectedExps[0] as Atom;
                            if (_expData.Equals(item) ||
                                _expData.Equals(item.TopMostParent))
                            {
                                Replace(ref _expData, sData, dimension);
                                if (ExpectDataType != _expData.DataType)
                                {
                                    ExpectDataType = _expData.DataType;
                                    _expParser.NumLiteralDatatype = ExpectDataType;
                                    _expression = _expParser.Parse(_expression.ToString());
                                }
                            }
                            else
                                Replace(ref _expression, sData, dimension);
                        }

                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Replace", e);
                }
            }
            /// <summary>
            /// Steps the selection across the whole assignment. Moving right past the end of the
            /// target selects the first non-empty atom of the value; moving left past the start of
            /// the value selects the last atom of the target and resets the scroll. A selection has
            /// to exist, since entry 0 is read first.
            /// </summary>
            public override bool MoveCaret(bool right)
            {
                try
                {
                    Atom item = _selectedExps[0] as Atom;
                    bool ret;
                    bool selectNext = true;
                    if (_expData.Equals(item) ||
                        _expData.Equals(item.TopMostParent))
                    {
                        if (right)
                        {
                            ret = MoveRight(_expData, true);
                            if (!ret)
                            {
                                ret = true;
                                Select(_expData, false);
                                _selectedExps.Clear();
                                // With selectNext already true, this walk selects the first
                                // non-empty atom of the value.
                                MoveSelect(_expression, right, false, ref selectNext);
                            }
                        }
                        else
                        {
                            ret = MoveLeft(_expData, true);
                        }
                    }
                    else
                    {
                        if (right)
                        {
                            ret = MoveRight(_expression, true);
                        }
                        else
                        {
                            ret = MoveLeft(_expression, true);
                            if (!ret)
                            {
                                ret = true;
                                Select(_expression, false);
                                _selectedExps.Clear();
                                // Walking left with selectNext true selects the last non-empty
                                // atom of the target.
                                MoveSelect(_expData, right, false, ref selectNext);
                                _leftOffset = _DEFAULT_OFFSET;
                            }
                        }
                    }
                    if (ret)
                    {
                        OnSelectionChange(EventArgs.Empty);
                        Invalidate();
                    }

                    return ret;
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "MoveCaret", e);
                }
                return false;
            }
            /// <summary>
            /// Deletes each selected atom from the target or the value, depending on which side it
            /// belongs to.
            /// </summary>
            public override void Delete()
            {
                try
                {
                    if (_selectedExps.Count > 0)
                    {
                        ArrayList temp = (ArrayList)_selectedExps.Clone();
                        while (temp.Count > 0)
                        {
                            Atom atom = (Atom)temp[0];
                            if (_expData.Equals(atom) || _expData.Equals(atom.TopMostParent))
                                Delete(ref _expData, atom);
                            else
                                Delete(ref _expression, atom);
                            temp.RemoveAt(0);
                        }

                        OnSelectionChange(EventArgs.Empty);
                        Invalidate();
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Delete", e);
                }
            }
            /// <summary>
            /// Adds an operand on the side holding the primary selection; without a selection the
            /// base method only starts an empty value.
            /// </summary>
            public override void Add()
            {
                try
                {
                    if (_selectedExps.Count > 0)
                    {
                        Atom item = _selectedExps[0] as Atom;
                        if (_expData.Equals(item) || _expData.Equals(item.TopMostParent))
                            Add(ref _expData, item);
                        else
                            Add(ref _expression, item);

                        OnSelectionChange(EventArgs.Empty);
                        Invalidate();
                    }
                    else
                        base.Add();
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Add", e);
                }
            }
        }
        #endregion
    }
    #endregion
}
