using System.Drawing;
using System.Windows.Forms;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 打印预览窗口: one page at full size under its page number, scrolled when larger than the
    /// window.
    /// </summary>
    public class PrintPreViewForm : Form
    {
        /// <summary>
        /// One shared preview window, built again once the previous one was closed and disposed.
        /// </summary>
        private static PrintPreViewForm _instance;

        private PageNumberLable _pageNumberLable;

        private PictureBox _pagePicture;

        public PrintPreViewForm()
        {
            _pageNumberLable = new PageNumberLable();
            _pageNumberLable.Dock = DockStyle.Top;
            _pagePicture = new PictureBox();
            _pagePicture.SizeMode = PictureBoxSizeMode.AutoSize;
            Panel pagePanel = new Panel();
            pagePanel.Dock = DockStyle.Fill;
            pagePanel.AutoScroll = true;
            pagePanel.BackColor = Color.White;
            pagePanel.Controls.Add(_pagePicture);
            Controls.Add(pagePanel);
            Controls.Add(_pageNumberLable);
            Text = "打印预览";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(860, 700);
        }

        /// <summary>
        /// 获取预览窗口, showing the page of the given thumbnail and owned by its print window.
        /// </summary>
        public static PrintPreViewForm GetInstance(PreViewTokenCtrl token)
        {
            if (_instance == null || _instance.IsDisposed)
            {
                _instance = new PrintPreViewForm();
            }
            _instance._pagePicture.Image = token.ResImage;
            _instance._pageNumberLable.SetText(token.PageNumber);
            _instance.Owner = token.PrintForm;
            return _instance;
        }
    }
}
