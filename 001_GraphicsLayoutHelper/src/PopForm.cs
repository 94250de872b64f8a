using System;
using System.Drawing;
using System.Windows.Forms;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 无边框弹出框. The owner draws it through DrawMaskCallBackHander and places its icon or close
    /// image in the rectangle ChangeLayoutCallBackHandler hands over.
    /// </summary>
    public class PopForm : Form
    {
        /// <summary>
        /// The slot is a 32 px square (the size of the popup icons), centred vertically: the icon
        /// after the 20 px left padding PreViewFormUtil lays its text out from, or, for a popup
        /// that takes presses, its close image in the 40 px PreViewFormUtil leaves at the right.
        /// </summary>
        private const int PaddingLeft = 20;

        private const int PaddingRight = 40;

        private const int IconSize = 32;

        public PopForm(int width, int height)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            DoubleBuffered = true;
            ClientSize = new Size(width, height);
        }

        /// <summary>
        /// Raised on each layout with the rectangle of the icon or close image.
        /// </summary>
        public event Action<Rectangle> ChangeLayoutCallBackHandler;

        /// <summary>
        /// Raised on each paint with the Graphics to draw the whole popup on.
        /// </summary>
        public event Action<Graphics> DrawMaskCallBackHander;

        /// <summary>
        /// Raised on each mouse press with its point in client coordinates.
        /// </summary>
        public event Action<Point> MouseDownCallBackHander;

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int x = MouseDownCallBackHander == null ? PaddingLeft : ClientSize.Width - PaddingRight + (PaddingRight - IconSize) / 2;
            Rectangle rect = new Rectangle(x, (ClientSize.Height - IconSize) / 2, IconSize, IconSize);
            ChangeLayoutCallBackHandler?.Invoke(rect);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DrawMaskCallBackHander?.Invoke(e.Graphics);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            MouseDownCallBackHander?.Invoke(e.Location);
        }
    }
}
