/*
 * Hosts a local HTML formula editor in a WebBrowser and lets the page's script call back into this
 * form, which is set as the scripting object. Callers get the shared form through GetInstance with
 * a target node and open it with ShowOut, which loads LaTeX into the page and places the window
 * beside the node. The Finished button asks the page to render. OutputImage takes the resulting
 * JSON, gives the pending image id to the first result and passes each formula to
 * TargetNode.InsertFormula. Closing only hides the form, so the same instance and its loaded page
 * are kept.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Drawing;
using System.Text;
using GraphicsLayoutHelper.Properties;
using Infrastucture;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 公式输入界面
    /// </summary>
    [ComVisible(true)]//供Js调用
    public partial class FormulaWebForm : Form
    {
        /// <summary>
        /// Shared instance. Because closing only hides the form, it is recreated only after it has
        /// been disposed.
        /// </summary>
        private static FormulaWebForm _instance;
        public static FormulaWebForm GetInstance()
        {
            if (_instance == null || _instance.IsDisposed)
            {
                _instance = new FormulaWebForm();
            }
            return _instance;
        }
        /// <summary>
        /// 获取当前公式输入器
        /// </summary>
        /// <returns></returns>
        public static FormulaWebForm GetInstance(MMBaseNode targetNode)
        {
            if (_instance == null || _instance.IsDisposed)
            {
                _instance = new FormulaWebForm();
            }
            // Each call replaces the target, so later insertions go to the node most recently
            // passed in.
            _instance.TargetNode = targetNode;
            return _instance;
        }
        /// <summary>
        /// 创建该窗口实例
        /// </summary>
        public FormulaWebForm()
        {
            InitializeComponent();
            string url = this.getWebUrl();
            WebBrowser.ScriptErrorsSuppressed = true;//调用错误关闭
            // Makes this form's public methods, such as OutputImage and CreateFormulaImg, callable
            // from page script through window.external. This relies on the ComVisible attribute on
            // the class.
            WebBrowser.ObjectForScripting = this;//为了js中directory的people能够绑定这里面的东西
            WebBrowser.Url = new Uri(url);
            this.BackColor = Color.White;
            this.FormClosing += FormulaWebForm_FormClosing;
            this.TopMost = true;
        }

        /// <summary>
        /// 获取Web地址
        /// </summary>
        /// <returns></returns>
        private string getWebUrl()
        {
            return System.Windows.Forms.Application.StartupPath + "\\Formula\\FormulaHtml\\" + "index.html";
        }

        /// <summary>
        /// 窗体关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormulaWebForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            FormulaHelpForm.GetInstance().Close();
            this._imageID = null;
            // Cancelling the close keeps the form alive. The help window is closed and the pending
            // image id is dropped, so the next session starts without it.
            e.Cancel = true;
            this.Hide();
        }
        /// <summary>
        /// web网页加载完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            WebBrowser.Document.Window.Error += Window_Error;
        }
        /// <summary>
        /// 屏蔽错误信息提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Error(object sender, HtmlElementErrorEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// 完成按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Finished_MouseClick(object sender, MouseEventArgs e)
        {
            //输出图片
            this.WebBrowser.Document.InvokeScript("createImage");
            // Disabled to stop repeated render requests; showAt enables it again the next time the
            // form is shown for a node.
            this.Button_Finished.Enabled = false;
        }
        /// <summary>
        /// 弹出公式生成界面
        /// </summary>
        public void ShowOut()
        {
            WebBrowser.Document.InvokeScript("initLatex", new object[] { "" });
            this.showAt();
        }
        private string _imageID;
        /// <summary>
        /// 弹出公式生成界面
        /// </summary>
        /// <param name="latex"></param>
        /// <param name="id"></param>
        public void ShowOut(string latex, string id)
        {
            if (string.IsNullOrEmpty(latex))
            {
                return;
            }
            // Kept until OutputImage applies it, so the re-rendered formula takes this id.
            _imageID = id;
            // Loads an empty formula first to reset the editor, then loads the given LaTeX.
            WebBrowser.Document.InvokeScript("initLatex", new object[] { "" });
            WebBrowser.Document.InvokeScript("initLatex", new object[] { latex });
            this.showAt();
        }

        /// <summary>
        /// 显示窗口
        /// </summary>
        private void showAt()
        {
            // Without a target node the form is not shown at all, even though the page has already
            // been loaded with the formula.
            if (TargetNode != null)
            {
                //完成按钮
                this.Button_Finished.Enabled = true;
                int workingAreaWidth = Screen.PrimaryScreen.WorkingArea.Width;
                int workingAreaHeight = Screen.PrimaryScreen.WorkingArea.Height;
                Point location = TargetNode.PointToScreen(new Point(TargetNode.Width, 0));
                int showX = location.X;
                // Opens just to the right of the node, centred vertically on it, then kept inside
                // the primary working area. For example, with a width of 1920, Width 578 and
                // location.X 1500, 1500 + 578 > 1920, so showX becomes 1342; a negative top is
                // raised to 0.
                int showY = location.Y + (TargetNode.Height - Height) / 2;
                if (showX + Width > workingAreaWidth)
                {
                    showX = workingAreaWidth - Width;
                }
                if (showY + Height > workingAreaHeight)
                {
                    showY = workingAreaHeight - Height;
                }
                showY = showY < 0 ? 0 : showY;
                this.Location = new Point(showX, showY);
                this.Show();
            }
        }
        /// <summary>
        /// 输出生成的图片
        /// </summary>
        /// <param name="value"></param>
        public void OutputImage(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            FormulaImgResult result = JsonConvert.DeserializeObject<FormulaImgResult>(value);
            if (result == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(result.state))
            {
                return;
            }
            // Only a state of exactly "200" is accepted. Any other state, or a null or empty data
            // list, returns without inserting anything and leaves the form open.
            if (!result.state.Equals("200"))
            {
                return;
            }
            if (result.data == null || result.data.Count == 0)
            {
                return;
            }
            foreach (FormulaData image in result.data)
            {
                // Only the first image takes the pending id. Clearing it to "" means the remaining
                // images keep their own ids.
                if (!string.IsNullOrEmpty(this._imageID))
                {
                    image.id = this._imageID;
                    this._imageID = "";
                }
                image.GetValidBase64();
                if (TargetNode != null)
                {
                    TargetNode.InsertFormula(image);
                }
            }
            //插入到图像中
            this.Close();
        }

        /// <summary>
        /// 创建公式图片
        /// </summary>
        /// <param name="latex"></param>
        public void CreateFormulaImg(string latex)
        {
            if (string.IsNullOrEmpty(latex))
            {
                return;
            }
            StringBuilder formulaData = new StringBuilder();
            formulaData.Append("[{");
            // Builds a one-item array such as [{"id": "null","latex":"x^2"}]. The id is the
            // literal text "null", and SerializeObject quotes and escapes the LaTeX.
            formulaData.Append("\"id\": \"" + "null" + "\",");
            formulaData.Append("\"latex\":" + JsonConvert.SerializeObject(latex));
            formulaData.Append("}]");
            string _result = formulaData.ToString();
            WebBrowser.Document.InvokeScript("createImages", new object[] { _result });
        }
        /// <summary>
        /// 显示控制台消息
        /// </summary>
        /// <param name="log"></param>
        public void ShowLog(string log)
        {
        }

        private void pictureBox_Q_MouseClick(object sender, MouseEventArgs e)
        {
            Point location = panel1.PointToScreen(pictureBox_Q.Location);
            FormulaHelpForm helpForm = FormulaHelpForm.GetInstance();
            if (!helpForm.Visible)
            {
                // Centres the help window under the icon: with a help width of 256 and an icon
                // width of 14, it starts 121 pixels to the left of the icon.
                int frmX = location.X - (helpForm.Width - pictureBox_Q.Width) / 2;
                int frmY = location.Y + pictureBox_Q.Height;
                helpForm.Location = new Point(frmX, frmY);
                helpForm.TopMost = true;
                helpForm.Show();
            }
            else
            {
                // Already visible: the help window stays where it is, and only TopMost is set
                // again.
                helpForm.TopMost = true;
            }
        }
    }
}
