using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Business.BusinessModel.Model;
using Business.Enum;
using Business.Model;

namespace Business.BusinessModel
{
    /// <summary>
    /// 节点的领域模型
    /// </summary>
    public class NodeModel : INotifyPropertyChanged
    {
        private NodeModel parentNodeModel;
        private bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Identifier { get; set; } = System.Guid.NewGuid().ToString("N");
        public string ParentIdentifier { get; set; }
        public string MapIdentifier { get; set; }
        public MapModel MapModel { get; set; }
        public MMNodeType NodeType { get; set; }
        public MMNodeDirection NodeDirection { get; set; }

        /// <summary>
        /// 节点文本
        /// </summary>
        public string NodeString { get; set; } = "";
        public ObservableCollection<FormulaModel> FormulaModels { get; set; } = new ObservableCollection<FormulaModel>();

        /// <summary>
        /// 图片节点的图片（PNG的base64）
        /// </summary>
        public string ImageBase64 { get; set; }

        /// <summary>
        /// 用户为节点设置的字体和颜色，为空时使用页面默认字体和皮肤颜色
        /// </summary>
        public string FontName { get; set; }
        public int FontSize { get; set; }
        public int FontStyle { get; set; }
        public string TextColor { get; set; }
        public string BorderColor { get; set; }
        public string ContentColor { get; set; }

        /// <summary>
        /// 节点当前使用的字体和颜色
        /// </summary>
        public string CurrentFontName { get; set; }
        public int CurrentFontSize { get; set; }
        public int CurrentFontStyle { get; set; }
        public string CurrentTextColor { get; set; }
        public string CurrentBorderColor { get; set; }
        public string CurrentContentColor { get; set; }

        public MMTextAlignment Alignment { get; set; }
        public int MaxWidth { get; set; }
        public SkinModel SkinModel { get; set; }

        /// <summary>
        /// 是否选中，设置时通知"IsSelected"（节点视图据此显示选中边框）
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        /// <summary>
        /// 子节点是否收起
        /// </summary>
        public bool HideSubNode { get; set; }

        /// <summary>
        /// 子节点当前是否收起（MMBaseNode.Folded，不保存，可与HideSubNode不同），节点视图的展开按钮按它显示
        /// </summary>
        public bool Folded { get; set; }

        /// <summary>
        /// 缓存的大小（宽，高）和位置（x，y）；(0,0)表示未知，需要重新测量
        /// </summary>
        public KeyValuePair<int, int> NodeSize { get; set; }
        public KeyValuePair<int, int> NodeLocation { get; set; }

        /// <summary>
        /// 父节点，设置时通知"ParentNodeModel"
        /// </summary>
        public NodeModel ParentNodeModel
        {
            get { return parentNodeModel; }
            set
            {
                parentNodeModel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ParentNodeModel"));
            }
        }

        public ObservableCollection<NodeModel> SubNodeModels { get; } = new ObservableCollection<NodeModel>();

        /// <summary>
        /// 根节点在左侧、右侧的子节点
        /// </summary>
        public List<NodeModel> LeftNodeModels { get; } = new List<NodeModel>();
        public List<NodeModel> RightNodeModels { get; } = new List<NodeModel>();

        /// <summary>
        /// 节点下挂的子图
        /// </summary>
        public List<MapModel> ContentMapModels { get; } = new List<MapModel>();

        public int GetChildsCount()
        {
            return SubNodeModels.Count;
        }

        public void SetFont(string fontName, int fontSize, int fontStyle)
        {
            CurrentFontName = fontName;
            CurrentFontSize = fontSize;
            CurrentFontStyle = fontStyle;
        }
    }
}
