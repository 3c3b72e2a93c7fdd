using System;
using DRAVEVIO.Robotics.Dcl.Rapid;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// One argument of the viewer: raw text, display text in which parsable bracketed position
    /// literals become "*", and an optional parameter.
    /// </summary>
    public class TpsCtrlArgumentViewerItem
    {
        #region members
        private string _text;
        private string _formatedText;
        private int _argNr;
        // Any instruction parameter
        private DRAVEVIO.Robotics.Dcl.Rapid.InstructionParameter _param;
        #endregion

        #region Properties
        /// <summary>
        /// Get the text in the format it should be displayed
        /// </summary>
        public string FormatedText
        {
            get
            {
                return _formatedText;
            }
        }
        public string Text
        {
            set
            {
                _text = value;
                // Format the the string
                _formatedText = _text;


                // need to replace all phrases containing a leading [ and a closing ] that are valid RobTargets

                // Reset the search position to the beginning of the string
                int StartIndex = 0;
                // Filter all special RobTarget notations
                while (_formatedText.Length != 0)
                {
                    // While searching the string, use the allocated part of it.
                    int robTargetStartIndex = _formatedText.IndexOf('[', StartIndex);
                    if (robTargetStartIndex < 0)
                        break;
                    // The closing bracket that balances this opening one is searched from it.
                    int robTargetEndIndex = robTargetStartIndex + ExpressionParser.FindCharClosed(_formatedText.Substring(robTargetStartIndex), '[', ']');
                    // Stops when no closing bracket follows the opening one.
                    if (robTargetEndIndex < robTargetStartIndex)
                        break;

                    string robTargetStr = _formatedText.Substring(
                        robTargetStartIndex,
                        robTargetEndIndex - robTargetStartIndex + 1);

                    RobTarget robTarget = new RobTarget();
                    // check for [[x,y,z],[q1,q2,q3,q4],[r1,r2,r3,r4],[e1,e2,e3,e4,e5,e6,]] - the [ is supposed to be with : (x,y,z),(q1,q2,q3,q4),(r1,r2,r3,r4),(rax1,rax2,rax3,rax4,rax5,rax6)
                    try
                    {
                        robTarget.FillFromString(robTargetStr);
                        // Example: "MoveL [[1,2,3],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]],
                        // v100" becomes "MoveL *, v100" when the literal parses.
                        _formatedText = _formatedText.Substring(0, robTargetStartIndex) +
                                        "*" +
                                        _formatedText.Substring(robTargetEndIndex+1);

                        // Searching resumes at the star, since the text after it has moved left.
                        StartIndex = robTargetStartIndex;
                    }
                    catch (RapidDataFormatException)
                    {
                        // A literal that does not parse as a RobTarget stays as written and the
                        // search moves past it.
                        StartIndex = robTargetEndIndex;
                    }
                }
            }
            get
            {
                return _text;
            }
        }
        public int ArgumentNumber
        {
            get
            {
                return _argNr;
            }
            set
            {
                _argNr = value;
            }
        }
        #endregion

        #region Construction
        public TpsCtrlArgumentViewerItem()
            : this(string.Empty, -1)
        {
        }
        /// <summary>
        /// Setting Text first builds the display text at once.
        /// </summary>
        public TpsCtrlArgumentViewerItem(string text, int argNr)
        {
            this.Text = text;
            _argNr = argNr;
        }
        #endregion

        public InstructionParameter Parameter
        {
            get
            {
                return _param;
            }
            set
            {
                _param = value;
            }
        }
    }
}
