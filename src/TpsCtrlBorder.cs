/*
 * Draws a one-pixel black frame around the control's client area on a white background, using a
 * pen the control owns and releases once on Dispose.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public class TpsCtrlBorder : Control
    {
        private Pen pen = new Pen(Color.Black);
        /// <summary>
        /// Set on the first Dispose so later calls neither dispose the pen again nor call the base
        /// a second time.
        /// </summary>
        bool m_Disposed = false;

        public TpsCtrlBorder()
            : base()
        {
            this.BackColor = Color.White;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {

                if (!m_Disposed)
                {
                    m_Disposed = true;

                    if (disposing)
                    {
                        if (pen != null)
                        {
                            pen.Dispose();
                        }
                        pen = null;
                    }

                    base.Dispose(disposing);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "Dispose", exc);
            }
        }

        protected override void OnPaint(PaintEventArgs paintEventArgs)
        {
            try
            {
                base.OnPaint(paintEventArgs);
                Rectangle r = this.ClientRectangle;
                // Taking one pixel off each size keeps the right and bottom lines inside the
                // client area.
                r.Width -= 1;
                r.Height -= 1;

                paintEventArgs.Graphics.DrawRectangle(pen, r);
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "OnPaint", exc);
            }
        }
    }

}
