// Stand-in for the CSkin skin library (namespace CCWin), which NuGet does not serve here: a
// borderless form that draws its own close box from the three close images and closes on a click
// in it. The other skin options are kept as set and change nothing.
using System.Drawing;
using System.Windows.Forms;

namespace CCWin
{
    public class CCSkinMain : Form
    {
        private Image closeNormlBack;
        private bool mouseInCloseBox;
        private bool mouseDownInCloseBox;

        public CCSkinMain()
        {
            FormBorderStyle = FormBorderStyle.None;
            DoubleBuffered = true;
        }

        public bool BackToColor { get; set; }
        public bool CanResize { get; set; }
        public Size CloseBoxSize { get; set; } = new Size(32, 20);
        public Image CloseDownBack { get; set; }
        public Image CloseMouseBack { get; set; }
        public Point ControlBoxOffset { get; set; }
        public SkinClass.RoundStyle RoundStyle { get; set; }
        public bool ShowDrawIcon { get; set; }
        public bool Special { get; set; }

        public Image CloseNormlBack
        {
            get { return closeNormlBack; }
            set
            {
                closeNormlBack = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The close box sits in the top-right corner, moved left and down by ControlBoxOffset.
        /// </summary>
        private Rectangle CloseBoxRect
        {
            get
            {
                return new Rectangle(ClientSize.Width - CloseBoxSize.Width - ControlBoxOffset.X,
                    ControlBoxOffset.Y, CloseBoxSize.Width, CloseBoxSize.Height);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Image image = mouseDownInCloseBox ? CloseDownBack : mouseInCloseBox ? CloseMouseBack : CloseNormlBack;
            if (image != null)
            {
                e.Graphics.DrawImage(image, CloseBoxRect);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool inBox = CloseBoxRect.Contains(e.Location);
            if (inBox != mouseInCloseBox)
            {
                mouseInCloseBox = inBox;
                Invalidate(CloseBoxRect);
            }
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            mouseInCloseBox = mouseDownInCloseBox = false;
            Invalidate(CloseBoxRect);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            mouseDownInCloseBox = e.Button == MouseButtons.Left && CloseBoxRect.Contains(e.Location);
            Invalidate(CloseBoxRect);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            bool close = mouseDownInCloseBox && CloseBoxRect.Contains(e.Location);
            mouseDownInCloseBox = false;
            Invalidate(CloseBoxRect);
            if (close)
            {
                Close();
            }
        }
    }
}
