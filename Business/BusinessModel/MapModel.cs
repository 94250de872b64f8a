using System.Collections.ObjectModel;
using Business.BusinessModel.Model;
using Business.Enum;

namespace Business.BusinessModel
{
    /// <summary>
    /// 页面（导图）的领域模型
    /// </summary>
    public class MapModel
    {
        public string Identifier { get; set; } = System.Guid.NewGuid().ToString("N");

        /// <summary>
        /// 页面标题
        /// </summary>
        public string Name { get; set; } = "";
        public ClientType ClientType { get; set; }
        public MMMapType FileType { get; set; }
        public PageLayoutType LayoutType { get; set; }
        public MMLineType LineType { get; set; }
        public int SkinIndex { get; set; }
        public SkinModel SkinModel { get; set; }

        /// <summary>
        /// 页面背景色，""表示使用皮肤的背景色
        /// </summary>
        public string BackColor { get; set; } = "";

        /// <summary>
        /// 页面字体，为空时使用画布默认字体
        /// </summary>
        public string FontName { get; set; }
        public float FontSize { get; set; }
        public int FontStyle { get; set; }

        public string RootNodeIdentifier { get; set; }
        public NodeModel RootNodeModel { get; set; }
        public ObservableCollection<NodeModel> NodeModels { get; set; } = new ObservableCollection<NodeModel>();

        /// <summary>
        /// 子图所挂的父图节点
        /// </summary>
        public NodeModel SourceNodeModel { get; set; }
    }
}
