/*
 * Auto-sized WinForms label that shows a page number behind a fixed text prefix; construct it with
 * the number, or call SetText later.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace GraphicsLayoutHelper
{
    public class PageNumberLable : Label
    {
        private IContainer components;

        public PageNumberLable()
        {
            InitializeComponent();
            AutoSize = true;
        }

        public PageNumberLable(int pageNumber)
        {
            InitializeComponent();
            SetText(pageNumber);
            AutoSize = true;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        /// <summary>
        /// Replaces the whole text on each call. The prefix is joined to the number with no space,
        /// unlike the tags PrintMgr draws, which add a space.
        /// </summary>
        public void SetText(int pageNumber)
        {
            string text = "页码" + pageNumber;
            Text = text;
        }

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
