/*
 * A bordered view of a node's content. It lays out the node's text and formula elements in a
 * wrapping panel, between an optional return button on the left and a sub-map sign on the right.
 * SetFont builds a new NodeViewModel, refills the panel, applies font, decorations and colours,
 * and sets the widths. SetBorderColor, SetBackColor and SetAlignment read that view model, so they
 * need SetFont to have run first. Selection changes on the model passed to the constructor
 * re-colour the border.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Business.BusinessModel;
using Business.Enum;
using WPFControls.ViewModel;

namespace WPFControls
{
    /// <summary>
    /// 节点内容视图：边框内排列节点的文字和公式（NodeViewModel.DataContext），左侧是子图根节点的返回按钮，
    /// 右侧是子图标记。字体、颜色、对齐和宽度取自NodeModel和MapModel。
    /// SetFont按当前模型重建视图模型和内容（NodeControl创建它后即调用）；其余Set*读取这个视图模型，它的属性每次都从节点模型重新计算。
    /// </summary>
    public class NodeView : Border
    {
        // 边框1加内边距6：内容两侧各占的宽度
        private const double EdgeWidth = 7;
        // 返回按钮和子图标记的宽度
        private const double SignWidth = 16;
        // 文字区比节点窄30：节点宽 = 文字区 + 两侧边距14 + 展开按钮16（WPFNormalNode拉宽时也这样设置TexboxWidth）
        private const double TextMargin = 30;

        private readonly WrapPanel contentPanel = new WrapPanel();
        private NodeViewModel viewModel;

        /// <summary>
        /// 子图根节点上的返回按钮，子图标记；由NodeControl响应点击
        /// </summary>
        internal readonly Button ReturnButton = CreateSign("↩", "返回上级导图");
        internal readonly Button MapSign = CreateSign("⊞", "打开子图");

        public NodeView(NodeModel nodeModel, MapModel mapModel)
        {
            NodeModel = nodeModel;
            MapModel = mapModel;
            BorderThickness = new Thickness(1);
            CornerRadius = new CornerRadius(3);
            // The 1-unit border plus 6 of padding makes 7 on each side. SetBorderColor keeps that
            // total when the border thickens.
            Padding = new Thickness(EdgeWidth - 1);
            contentPanel.VerticalAlignment = VerticalAlignment.Center;

            var dock = new DockPanel();
            DockPanel.SetDock(ReturnButton, Dock.Left);
            DockPanel.SetDock(MapSign, Dock.Right);
            dock.Children.Add(ReturnButton);
            dock.Children.Add(MapSign);
            // Added last, so the panel fills the space between the two signs.
            dock.Children.Add(contentPanel);
            Child = dock;
            // This subscribes only to the constructor's model. Assigning NodeModel later does not
            // move the subscription.
            nodeModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsSelected")
                    SetBorderColor();
            };
        }

        public NodeModel NodeModel { get; set; }

        public MapModel MapModel { get; set; }

        /// <summary>
        /// 节点的最大宽度（含展开按钮），用户拉宽后由WPFNormalNode设置并保存到NodeModel.MaxWidth
        /// </summary>
        public double NodeMaxWidth { get; set; }

        /// <summary>
        /// 文字区的宽度，文字和公式在这个宽度内换行
        /// </summary>
        public double TexboxWidth
        {
            get { return contentPanel.MaxWidth; }
            set { contentPanel.MaxWidth = value; }
        }

        /// <summary>
        /// 按当前模型重建文字和公式，并应用字体、边框色、背景色、对齐、标记和宽度
        /// </summary>
        public void SetFont()
        {
            // A new view model on each call, so its values match the model as it is now.
            viewModel = new NodeViewModel(NodeModel, MapModel);
            // 文字的字体和颜色绑定到DataContext上的TextFont和TextColor
            DataContext = viewModel;
            contentPanel.Children.Clear();
            foreach (FrameworkElement item in viewModel.DataContext)
            {
                // 拆分时去掉的空格，用词和公式之间的间距代替
                item.Margin = new Thickness(2, 0, 2, 0);
                contentPanel.Children.Add(item);
            }

            // 字号以磅保存（与WinForms的Font一致），WPF以1/96英寸为单位
            TextElement.SetFontSize(contentPanel, NodeModel.CurrentFontSize * 96.0 / 72.0);
            // Each style flag is tested separately, so combinations such as bold plus italic plus
            // underline all apply together.
            var style = (System.Drawing.FontStyle)NodeModel.CurrentFontStyle;
            TextElement.SetFontWeight(contentPanel, (style & System.Drawing.FontStyle.Bold) != 0 ? FontWeights.Bold : FontWeights.Normal);
            TextElement.SetFontStyle(contentPanel, (style & System.Drawing.FontStyle.Italic) != 0 ? FontStyles.Italic : FontStyles.Normal);
            var decorations = new TextDecorationCollection();
            if ((style & System.Drawing.FontStyle.Underline) != 0)
                decorations.Add(TextDecorations.Underline);
            if ((style & System.Drawing.FontStyle.Strikeout) != 0)
                decorations.Add(TextDecorations.Strikethrough);
            // Decorations go only on TextBlocks; formula elements are left as they are.
            foreach (TextBlock text in contentPanel.Children.OfType<TextBlock>())
            {
                text.TextDecorations = decorations;
            }

            SetBorderColor();
            SetBackColor();
            SetAlignment();
            // Both visibilities are set before SideWidth is called below, because it counts only
            // visible signs.
            MapSign.Visibility = NodeModel.ContentMapModels.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            ReturnButton.Visibility = NodeModel.NodeType == MMNodeType.ROOT && MapModel.SourceNodeModel != null
                ? Visibility.Visible : Visibility.Collapsed;

            // 词在文字区内换行，只有公式不能换行：最宽的公式决定最小宽度；用户设置过的宽度优先于视图模型的默认宽度
            double widest;
            MeasureItems(out widest);
            contentPanel.MinWidth = widest;
            MinWidth = widest + SideWidth();
            // A MaxWidth of 0 or less falls back to the view model's width. A NodeMaxWidth of 200
            // gives a text area of 170.
            NodeMaxWidth = NodeModel.MaxWidth > 0 ? NodeModel.MaxWidth : viewModel.MaxWidth;
            TexboxWidth = NodeMaxWidth - TextMargin;
        }

        /// <summary>
        /// 边框色；选中时与图片节点一样画宽2的选中色边框，内边距少1，节点大小不变
        /// </summary>
        public void SetBorderColor()
        {
            // A selected node gets a fixed blue border; otherwise the view model's colour is used.
            BorderBrush = NodeModel.IsSelected ? new SolidColorBrush(Color.FromRgb(0, 120, 215)) : viewModel.BorderColor;
            BorderThickness = new Thickness(NodeModel.IsSelected ? 2 : 1);
            // Selected: border 2 with padding 5. Not selected: border 1 with padding 6. The
            // content does not shift either way.
            Padding = new Thickness(EdgeWidth - BorderThickness.Left);
        }

        public void SetAlignment()
        {
            contentPanel.HorizontalAlignment = viewModel.Alignment;
        }

        public void SetBackColor()
        {
            Background = viewModel.ContentColor;
        }

        /// <summary>
        /// 内容需要的大小（不限宽高测量，文字区按TexboxWidth换行）
        /// </summary>
        public Size Caculate()
        {
            // The content panel's MaxWidth still limits wrapping inside this unlimited measure.
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return DesiredSize;
        }

        /// <summary>
        /// 拉宽的上限：所有词和公式排成一行、不再换行时的节点宽度
        /// </summary>
        public void SetNodeMaxWidth()
        {
            double widest;
            // One-line width plus 30. Items 80 and 60 wide give 170.
            NodeMaxWidth = MeasureItems(out widest) + TextMargin;
        }

        /// <summary>
        /// 不限宽度逐个测量词和公式，返回排成一行的总宽度；widest为最宽的公式（词能换行，不计）
        /// </summary>
        private double MeasureItems(out double widest)
        {
            double total = 0;
            widest = 0;
            foreach (UIElement item in contentPanel.Children)
            {
                item.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                total += item.DesiredSize.Width;
                // Only non-TextBlock elements, that is formulas, count toward widest.
                if (!(item is TextBlock))
                    widest = Math.Max(widest, item.DesiredSize.Width);
            }
            return total;
        }

        /// <summary>
        /// 文字区两侧的宽度：边距和显示中的返回按钮、子图标记
        /// </summary>
        private double SideWidth()
        {
            // With both signs visible the width is 14 + 16 + 16 = 46.
            double width = EdgeWidth * 2;
            if (ReturnButton.Visibility == Visibility.Visible)
                width += SignWidth;
            if (MapSign.Visibility == Visibility.Visible)
                width += SignWidth;
            return width;
        }

        private static Button CreateSign(string text, string tip)
        {
            return new Button
            {
                Content = text,
                ToolTip = tip,
                Width = SignWidth,
                Height = SignWidth,
                Padding = new Thickness(0),
                FontSize = 10,
                Focusable = false,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }
}
