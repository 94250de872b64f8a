/*
 * A fixed 100 by 30 label that reads 成为子节点 in red, added hidden to a parent, and painted as a
 * rounded, semi-transparent red box with a light border. OnPaint fills one rounded path and
 * outlines another, both built from DefPenWidth and the current size. It then lets the base Label
 * draw the centered text on top. Nothing here shows or moves the label after construction.
 */
using Common;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace GraphicsLayoutHelper
{
    public class NodeMoveTipLable : System.Windows.Forms.Label
    {
        private System.Drawing.Color DefBorderColor = System.Drawing.Color.FromArgb(214, 219, 233);

        /// <summary>
        /// An alpha of 100 out of 255 lets whatever lies behind show through the red fill.
        /// </summary>
        private System.Drawing.Color DefBackColor = System.Drawing.Color.FromArgb(100, 255, 0, 0);

        /// <summary>
        /// 边框的画笔大小，默认为1
        /// </summary>
        private int DefPenWidth = 1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public NodeMoveTipLable(Control parent) : base()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            this.Hide();
            // Only the Controls.Add call is marshalled to the parent's thread; the remaining setup
            // runs on the calling thread.
            if (parent.InvokeRequired)
            {
                parent.Invoke(new MethodInvoker(() => { parent.Controls.Add(this); }));
            }
            else
            {
                parent.Controls.Add(this);
            }

            // BackColor is set on the base to Transparent, so the area outside the painted rounded
            // box shows the parent.
            base.BackColor = Color.Transparent;
            AutoSize = false;
            Size = new Size(100, 30);
            this.Text = "成为子节点";
            this.Font = new Font("微软雅黑", 11F, FontStyle.Regular);
            this.TextAlign = ContentAlignment.MiddleCenter;
            this.ForeColor = System.Drawing.Color.Red;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            //填充背景
            using (SolidBrush brush = getBrush())
            using (GraphicsPath fillPath = getFillPath())
                g.FillPath(brush, fillPath);
            //绘制边框
            using (Pen pen = getPen())
            using (GraphicsPath borderPath = getBorderPath())
                g.DrawPath(pen, borderPath);
            // The base paint runs last, so the text lands above the fill and the border.
            base.OnPaint(pe);
        }

        /// <summary>
        /// 设置控件的区域
        /// </summary>
        private void setRegion()
        {
            // At the default 100 by 30 size this gives the rectangle (1, 1, 99, 29) with 6-pixel
            // corners.
            int x = DefPenWidth;
            int y = DefPenWidth;
            int width = this.Width - DefPenWidth;
            int height = this.Height - DefPenWidth;
            Rectangle rect = new Rectangle(x, y, width, height);

            int radius = 6;

            this.Region = new Region(Util.GetRoundRectanglePath(rect, radius));
        }

        /// <summary>
        /// 获取边框形状
        /// </summary>
        /// <returns></returns>
        private GraphicsPath getBorderPath()
        {
            // The border is inset by one pen width on every side; at 100 by 30 it is (1, 1, 98,
            // 28), which keeps the 1-pixel pen inside the control.
            int x = DefPenWidth;
            int y = DefPenWidth;
            int width = this.Width - 2 * DefPenWidth;
            int height = this.Height - 2 * DefPenWidth;
            Rectangle rect = new Rectangle(x, y, width, height);

            int radius = 6;
            return Util.GetRoundRectanglePath(rect, radius);
        }

        /// <summary>
        /// 获取填充区域的形状
        /// </summary>
        /// <returns></returns>
        private GraphicsPath getFillPath()
        {
            // The fill is inset by two pen widths, which leaves one pixel inside the border; at
            // 100 by 30 it is (2, 2, 96, 26).
            int x = 2 * DefPenWidth;
            int y = 2 * DefPenWidth;
            int width = this.Width - 4 * DefPenWidth;
            int height = this.Height - 4 * DefPenWidth;
            Rectangle rect = new Rectangle(x, y, width, height);

            int radius = 6;
            return Util.GetRoundRectanglePath(rect, radius);
        }

        /// <summary>
        /// 获取边框的画笔
        /// </summary>
        /// <returns></returns>
        private Pen getPen()
        {
            // A new pen and brush are created on each call; OnPaint disposes them through its
            // using blocks.
            return new Pen(DefBorderColor, DefPenWidth);
        }

        /// <summary>
        /// 获取填充区域的画笔
        /// </summary>
        /// <returns></returns>
        private SolidBrush getBrush()
        {
            return new SolidBrush(DefBackColor);
        }

        

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
