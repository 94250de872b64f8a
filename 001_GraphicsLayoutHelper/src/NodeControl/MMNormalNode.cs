/*
 * A text node. The constructor places a multiline TextBox showing the model's NodeString above a
 * background layer that is added after it. The node also exposes the width limits and the dragging
 * flag used when its sides are resized.
 */
using System.Windows.Forms;
using Business.BusinessModel;

namespace GraphicsLayoutHelper.NodeControl
{
    /// <summary>
    /// 文本框节点：背景层可以拖动它的两侧改变文本框的宽度
    /// </summary>
    public class MMNormalNode : MMBaseNode
    {
        public MMNormalNode(NodeModel nodeModel, GraphCanvas parentPage, MMBaseNode parentNode)
            : base(nodeModel, parentPage, parentNode)
        {
            TextBox = new TextBox { Multiline = true, Text = nodeModel.NodeString };
            Controls.Add(TextBox);
            BackCtrl = new NormalNodeBackLevel(parentPage, this);
            Controls.Add(BackCtrl);
        }

        public Control TextBox { get; }

        /// <summary>
        /// 用户拖动设置的文本框最大宽度
        /// </summary>
        public int TextBoxMaxWidth { get; set; }

        public int TextBoxMinWidth
        {
            // A fixed lower bound of 50, while TextBoxMaxWidth is set by dragging.
            get { return 50; }
        }

        /// <summary>
        /// 正在拖动节点两侧改变宽度
        /// </summary>
        public bool OnDragBorder { get; set; }
    }
}
