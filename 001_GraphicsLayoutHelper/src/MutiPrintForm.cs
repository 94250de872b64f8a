using System.Windows.Forms;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 多页打印窗口
    /// </summary>
    public class MutiPrintForm : Form
    {
        /// <summary>
        /// Status or error text of the last print, shown after Resource.PrintErrorInfoPrefix in
        /// the print result popup.
        /// </summary>
        public string MsgInfo { get; set; }
    }
}
