/*
 * Holds the drawing state of a node's background layer: skin colours, border widths and radii, the
 * target node, and the click and hover flags. ShowMouseClickBorder and ShowMouseHoverBorder set
 * their flag and then call Invalidate, so the control repaints with the new state. The path
 * helpers build rounded rectangles with Util.GetRoundRectanglePath from the current Width and
 * Height, so their result is only correct once the control has been sized.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Common;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 节点的背景层：绘制节点的背景、边框以及选中、悬停时的边框
    /// </summary>
    public class MMBaseNodeBackLevel : Control
    {
        public MMBaseNodeBackLevel()
        {
            // Without this style, WinForms throws ArgumentException when BackColor is set to a
            // colour with alpha, such as Color.Transparent.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        public bool CanRedraw { get; set; }
        public int MouseHoverBorderWidth { get; set; }
        public int MouseHoverBorderRadius { get; set; }
        public int TopCtrlBorderWidth { get; set; }
        public int TopCtrlBorderRadius { get; set; }
        public MMBaseNode TargetNode { get; set; }
        public GraphicsPath NormalBorderPath { get; set; }
        public GraphicsPath MouseHoverBorderPath { get; set; }
        public bool IsMouseClick { get; set; }
        public bool IsMouseHover { get; set; }

        /// <summary>
        /// 皮肤决定背景色和边框色，见MMBaseNode.SetSkinAttribute
        /// </summary>
        public Color NormalBackgroundColor { get; set; } = Color.White;
        public Color NormalBorderColor { get; set; } = Color.CornflowerBlue;
        public Color MouseClickBorderColor { get; set; } = Color.FromArgb(0, 120, 215);
        public Color MouseHoverBorderColor { get; set; } = Color.FromArgb(153, 201, 239);

        public virtual void ShowMouseClickBorder(bool value)
        {
            IsMouseClick = value;
            Invalidate();
        }

        public virtual void ShowMouseHoverBorder(bool value)
        {
            IsMouseHover = value;
            Invalidate();
        }

        public virtual GraphicsPath GetMovePictureClipPath()
        {
            // Covers the whole client area with no inset, rounded with the same radius as the
            // normal border.
            return Util.GetRoundRectanglePath(ClientRectangle, GetRadius());
        }

        protected int GetRadius()
        {
            return TopCtrlBorderRadius;
        }

        /// <summary>
        /// 普通边框：向内缩进边框宽度
        /// </summary>
        protected GraphicsPath GetBorderPath()
        {
            int w = TopCtrlBorderWidth;
            // Example: width 2 on a 100x40 control gives Rectangle(2, 2, 95, 35). The extra -1
            // keeps the right and bottom edges on the last pixel row and column inside the
            // control.
            return Util.GetRoundRectanglePath(new Rectangle(w, w, Width - 2 * w - 1, Height - 2 * w - 1), GetRadius());
        }

        /// <summary>
        /// 选中、悬停边框：向内缩进半个边框宽度
        /// </summary>
        protected GraphicsPath GetFocuBorderPath()
        {
            // Integer division: a hover width of 3 gives w = 1, so the rectangle is (1, 1, Width -
            // 3, Height - 3). This keeps a pen of that width, centred on the path, inside the
            // control.
            int w = MouseHoverBorderWidth / 2;
            return Util.GetRoundRectanglePath(new Rectangle(w, w, Width - 2 * w - 1, Height - 2 * w - 1), MouseHoverBorderRadius);
        }
    }
}
