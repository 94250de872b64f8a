/*
 * A tab header showing a page title and a close image. Its selected state switches the background
 * between white and light gray, and clicking the title label raises SelectPageEvent carrying the
 * tab's PageIndex. Hovering the close image swaps it between its mouse-on and mouse-off pictures.
 */
using GraphicsLayoutHelper.Properties;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GraphicsLayoutHelper
{
    public partial class PageTabControl : UserControl
    {
        bool _selected;
        public PageTabControl(string content, String pageIndex)
        {
            // InitializeComponent must run first because it creates ContentLable, which the next
            // line sets.
            InitializeComponent();
            ContentLable.Text = content;
            this.PageIndex = pageIndex;
        }

        public string PageIndex { get; set; }

        public bool IsSelected
        {
            get { return _selected; }
            set
            {
                // The setter repaints both the label and the control itself, so the label never
                // keeps a different color from the tab around it.
                _selected = value;
                if (_selected)
                {
                    SetBackColor(System.Drawing.Color.FromArgb(255, 255, 255));
                }
                else
                {
                    SetBackColor(System.Drawing.Color.FromArgb(235, 236, 238));
                }
            }
        }

        public void HideDeleteBtn()
        {
            this.PictureBox_DeleteBtn.Hide();
        }

        public void ShowDeleteBtn()
        {
            this.PictureBox_DeleteBtn.Show();
        }

        public void UpdateContent(String content)
        {
            this.ContentLable.Text = content;
        }

        public void SetBackColor(Color backColor)
        {
            this.ContentLable.BackColor = backColor;
            this.BackColor = backColor;
        }

        private void pictureBox_DeleteBtn_MouseMove(object sender, MouseEventArgs e)
        {
            this.PictureBox_DeleteBtn.BackgroundImage =
                GraphicsLayoutHelper.Properties.Resources.tag_close_mouse_on;
        }

        private void pictureBox_DeleteBtn_MouseLeave(object sender, EventArgs e)
        {
            this.PictureBox_DeleteBtn.BackgroundImage =
                GraphicsLayoutHelper.Properties.Resources.tag_close_mouse_off;
        }

        public class PageTabArg : EventArgs
        {
            public string PageIndex { get; set; }
        }

        /// <summary>
        /// Handlers receive only the PageTabArg, with no sender.
        /// </summary>
        public delegate void SelectPageDelegate(PageTabArg e);
        public event SelectPageDelegate SelectPageEvent;

        private void PictureBox_DeleteBtn_Click(object sender, EventArgs e)
        {
        }

        private void PageTabControl_MouseClick(object sender, MouseEventArgs e)
        {
            PageTabArg arg = new PageTabArg();
            arg.PageIndex = this.PageIndex;
            // With no subscriber the click does nothing, not even selecting the tab. With one, the
            // tab marks itself selected before raising the event, and nothing here clears the
            // selection of other tabs.
            if (SelectPageEvent != null)
            {
                IsSelected = true;
                SelectPageEvent(arg);
            }
        }
    }
}
