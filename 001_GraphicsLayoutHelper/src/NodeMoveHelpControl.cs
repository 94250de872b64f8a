/*
 * A hidden PictureBox that adds itself to a given parent and shows a bitmap through a child
 * SkinPictureBox sized to that bitmap. Its anchor properties report edge midpoints, corners and
 * the center in the parent's client coordinates, taken from Left, Top, Right and Bottom.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace GraphicsLayoutHelper
{
    public class NodeMoveHelpControl : PictureBox
    {
        public NodeMoveHelpControl(Control parent)
        {
            this.Hide();
            // Only Controls.Add is marshalled to the parent's thread through Invoke; the rest of
            // the constructor runs on the calling thread.
            if (parent.InvokeRequired)
            {
                parent.Invoke(new MethodInvoker(() => { parent.Controls.Add(this); }));
            }
            else
            {
                parent.Controls.Add(this);
            }
            this.TargetNodeImage = new CCWin.SkinControl.SkinPictureBox();
            this.TargetNodeImage.Hide();
            this.Controls.Add(TargetNodeImage);
            this.TargetNodeImage.Parent = this;
        }

        

        public CCWin.SkinControl.SkinPictureBox TargetNodeImage;
        /// <summary>
        /// Midpoints use integer division, so a height of 31 at Top 10 puts the left anchor at y
        /// 25.
        /// </summary>
        public Point LeftAnchorPoint
        {
            get
            {
                return new Point(this.Left, this.Top + this.Height / 2);
            }
        }
        public Point TopAnchorPoint
        {
            get
            {
                return new Point(this.Left + this.Width / 2, this.Top);
            }
        }
        public Point RightAnchorPoint
        {
            get
            {
                return new Point(this.Right, this.Top + this.Height / 2);
            }
        }
        public Point BottomAnchorPoint
        {
            get
            {
                return new Point(this.Left + this.Width / 2, this.Bottom);
            }
        }

        public Point LeftTopAnchorPoint
        {
            get
            {
                return new Point(this.Left, this.Top);
            }
        }

        public Point RightTopAnchorPoint
        {
            get
            {
                return new Point(this.Right, this.Top);
            }
        }
        public Point LeftBottomAnchorPoint
        {
            get
            {
                return new Point(this.Left, this.Bottom);
            }
        }

        public Point RightBottomAnchorPoint
        {
            get
            {
                return new Point(this.Right, this.Bottom);
            }
        }

        public Point CenterPoint
        {
            get
            {
                return new Point(this.Left + this.Width / 2, this.Top + this.Height / 2);
            }
        }

        /// <summary>
        /// A null bitmap leaves everything unchanged. Otherwise the control and its child both take
        /// the bitmap's size and the child sits at the top-left, so the image fills the control
        /// exactly. Only the child is shown here; the control's own visibility is left as it was.
        /// </summary>
        public void SetImage(Bitmap bmp)
        {
            if (bmp == null)
            {
                return;
            }
            this.TargetNodeImage.BackgroundImage = bmp;
            this.TargetNodeImage.Size = bmp.Size;
            this.TargetNodeImage.BackgroundImageLayout = ImageLayout.Center;
            int left = 0;
            int top = 0;
            this.TargetNodeImage.Location = new Point(left, top);
            this.Width = bmp.Width;
            this.Height = bmp.Height;
            this.TargetNodeImage.Show();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // A full garbage collection is forced after every dispose.
            GC.Collect();
        }
    }
}
