/*
 * Shows a small always-on-top help window whose content is painted by hand in OnPaint: a hint
 * text, a figure image beside it, and a looping animation with a logo below. One instance is
 * reused through GetInstance until it is disposed. The animation starts on Load, and each frame
 * change invalidates the form, which triggers a repaint with the new frame.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 公式输入帮助窗口
    /// </summary>
    public partial class FormulaHelpForm : CCWin.CCSkinMain
    {
        private static Font textFont = new Font("微软雅黑", 10);
        private static string text = "点击符号即刻输入公式！";
        private static SolidBrush brush = new SolidBrush(Color.FromArgb(85, 85, 85));
        private Image _image;
        /// <summary>
        /// 描述动画组件
        /// </summary>
        private AnimateImage _gifAnimateImage;
        /// <summary>
        /// gif logo图片
        /// </summary>
        private Image _gifLogo;
        /// <summary>
        /// Shared instance. GetInstance replaces it only when it is missing or disposed, so once
        /// the shown form is closed and disposed, the next request builds a fresh one.
        /// </summary>
        private static FormulaHelpForm _instance;
        /// <summary>
        /// 获取当前
        /// </summary>
        /// <returns></returns>
        public static FormulaHelpForm GetInstance()
        {
            if (_instance == null || _instance.IsDisposed)
            {
                _instance = new FormulaHelpForm();
            }
            return _instance;
        }
        /// <summary>
        /// 创建该窗口实例
        /// </summary>
        public FormulaHelpForm()
        {
            InitializeComponent();
            this.TopMost = true;
            _image = Properties.Resources.img_help_people;
            _gifLogo = Properties.Resources.img_help_gif;
            _gifAnimateImage = new AnimateImage(Properties.Resources.help);
            _gifAnimateImage.OnFrameChanged += _image_OnFrameChanged;
            this.Load += Form1_Load;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            //绘制文本
            int textX = 14;
            int testY = 30;
            g.DrawString(FormulaHelpForm.text, FormulaHelpForm.textFont, FormulaHelpForm.brush, new Point(textX, testY));

            SizeF size = g.MeasureString(FormulaHelpForm.text, FormulaHelpForm.textFont);
            //绘制动画人物
            int peopleX = textX + (int)size.Width;
            // Centres the figure vertically on the text line: with a text height of 20 and an
            // image height of 60, peopleY = 30 + (20 - 60) / 2 = 10.
            int peopleY = testY + ((int)size.Height - this._image.Height) / 2;
            g.DrawImage(this._image, new Point(peopleX, peopleY));

            // Locks the animation's current image for the reads of its size and the drawing that
            // follow.
            lock (this._gifAnimateImage.Image)
            {
                int gifX = textX + 2;
                int gifY = peopleY + this._image.Height;
                // Places the logo so that its bottom-right corner meets the bottom-right corner of
                // the animation image.
                int logoX = gifX + (this._gifAnimateImage.Image.Width - this._gifLogo.Width);
                int logoY = gifY + (this._gifAnimateImage.Image.Height - this._gifLogo.Height);
                //绘制动画
                e.Graphics.DrawImage(this._gifAnimateImage.Image, new Point(gifX, gifY));
                //绘制logo标志
                e.Graphics.DrawImage(this._gifLogo, new Point(logoX, logoY));
            }
            base.OnPaint(e);
        }
        private void Form1_Load(object sender, EventArgs e)
        {
            this._gifAnimateImage.Play();
        }
        /// <summary>
        /// 帧刷新事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _image_OnFrameChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }
    }
}
