/*
 * Thumbnail control for one printed page: the page image fills the 320 by 226 box as a zoomed
 * background. Each repaint adds a page-number tag at the top-right when there are several pages,
 * an optional grey watermark at the bottom-right and a light border. The page number is copied
 * from the print image at construction, so the image must already be numbered. A double-click
 * opens the window PrintPreViewForm.GetInstance returns for this control.
 */
using Common;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GraphicsLayoutHelper
{
    public class PreViewTokenCtrl : PictureBox
    {
        private int DefWidth = 320;

        private int DefHeight = 226;

        private PrintImage _printImage;

        private bool _isOnePage;

        private string _signWaterText;

        private IContainer components;

        public PreViewTokenCtrl(PrintImage printImage,bool isOnePage,string signWaterText)
        {
            InitializeComponent();
            _signWaterText = signWaterText;
            _isOnePage = isOnePage;
            _printImage = printImage;
            BackColor = Color.White;
            BackgroundImage = printImage.ResImg;
            BackgroundImageLayout = ImageLayout.Zoom;
            Width = DefWidth;
           Height = DefHeight;
            PageNumber = printImage.PageNumber;
            Util.AddToolTip(this, "鼠标左键双击预览");
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            if (!_isOnePage)
            {
                // PrintMgr builds a new bitmap on every call, so it is disposed right after
                // drawing; its right edge meets the control's right edge.
                Image lableImg = PrintMgr.GetInstance().GetPageNumberLableImgInA4(PageNumber);
                if (lableImg != null)
                {
                    int x = this.Width - lableImg.Width;
                    int y = 0;
                    pe.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                    pe.Graphics.DrawImage(lableImg, new Point(x, y));
                    lableImg.Dispose();
                }
            }

            if (!string.IsNullOrEmpty(_signWaterText))
            {
                Color c = Color.FromArgb(153, 153, 153);
                Font signWaterFont = new Font("微软雅黑",8);
                SizeF size = pe.Graphics.MeasureString(_signWaterText, signWaterFont);
                // Keeps 10 px from the right and 5 px from the bottom; e.g. a 60 px wide text in
                // the 320 px box starts at x 250.
                int signWatherPointX= this.Width - (int)size.Width-10;
                int signWatherPointY = Height - (int)size.Height-5;
                using (SolidBrush brush = new SolidBrush(c))
                    pe.Graphics.DrawString(_signWaterText, signWaterFont, brush, new Point(signWatherPointX,signWatherPointY));
                signWaterFont.Dispose();
            }

            // Width and height minus one keep the 1 px border inside the client area; base.OnPaint
            // runs last, so Paint event handlers draw over all of this.
            Rectangle bgRect = new Rectangle(0,0, this.Width -1, this.Height-1);
            pe.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Pen penBgRect = new Pen(Color.LightGray, 1);
            pe.Graphics.DrawRectangle(penBgRect, bgRect);
            penBgRect.Dispose();
            base.OnPaint(pe);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            PrintPreViewForm.GetInstance(this).Show();
        }

        public int PageNumber { get; set; }

        public Image ResImage
        {
            get
            {
                if(_printImage != null)
                {
                    return _printImage.ResImg;
                }

                return null;
            }
        }

        public MutiPrintForm PrintForm { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
