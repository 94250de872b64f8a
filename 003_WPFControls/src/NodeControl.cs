/*
 * A WPF node control built from a DockPanel. The DockPanel holds an expand/collapse button docked
 * on the side where child nodes lie, and a Grid that stacks the NodeView with two add buttons at
 * its bottom corners. The constructor turns button clicks and mouse input on the content into
 * events. A left press is sorted into an edge drag, a double click or a plain press by its
 * position and click count. RefreshLayout reads the NodeView's current models to place and label
 * the expand button, then has the NodeView rebuild its content. UpdateContent swaps in new models
 * before calling it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Business.BusinessModel;
using Business.Enum;
using DAL;

namespace WPFControls
{
    /// <summary>
    /// 节点的WPF控件，由WPFNormalNode放在ElementHost中：边框内是节点内容（NodeView），
    /// 有子节点时旁边是展开/收起按钮，鼠标移入时显示添加子节点和添加标注的按钮。
    /// 鼠标操作都转成事件交给WPFNormalNode处理。
    /// </summary>
    public class NodeControl : UserControl
    {
        // 展开按钮的边长，也是WPFNormalNode为有子节点的节点加上的宽度或高度
        private const double GlyphSize = 16;
        // 离左右边框这个距离以内按下是拉宽节点
        private const double EdgeSize = 5;

        private readonly DockPanel dock = new DockPanel();
        private readonly Button expandButton = new Button();
        private readonly Button addNodeButton;
        private readonly Button addCommentButton;
        // 学生端的数据库只读，不能添加节点
        private readonly bool readOnly;

        public delegate void MouseEventDelegate(System.Drawing.Point location);
        public delegate void MouseEnterDelegate(object sender, EventArgs e);

        public event Action AddCommentEvent;
        public event Action AddNodeEvent;
        public event Action ExpandEvent;
        public event Action ChildMapReturn;
        public event Action ShowChildMap;
        /// <summary>
        /// 在内容上按下左键，参数是按下的位置（相对本控件左上角）
        /// </summary>
        public event MouseEventDelegate mouseDownDelegete;
        public event MouseEnterDelegate mouseEnterDelegate;
        /// <summary>
        /// 在左右边框上按下左键，开始拉宽节点
        /// </summary>
        public event MouseEventHandler nodeControl_NodeEdgeMouseDownDelegate;
        public event Action ContentDoubleClickEvent;
        /// <summary>
        /// 右键单击，参数是弹出菜单的位置（相对本控件左上角）
        /// </summary>
        public event Action<Point> ContextMenuOpenEvent;
        public event Action ContentSelectEvent;

        public NodeControl(NodeModel nodeModel, MapModel mapModel, DatabaseType databaseType)
        {
            readOnly = databaseType == DatabaseType.SQLite_ReadOnly;
            // Created before the buttons are wired, because its ReturnButton and MapSign get click
            // handlers below.
            CurrentNodeView = new NodeView(nodeModel, mapModel);

            expandButton.Width = expandButton.Height = GlyphSize;
            expandButton.Padding = new Thickness(0);
            expandButton.Focusable = false;
            // ExpandEvent handlers run first, so the label read afterwards from NodeModel.Folded
            // reflects any change they made.
            expandButton.Click += (s, e) =>
            {
                ExpandEvent?.Invoke();
                UpdateExpandButton();
            };
            addNodeButton = CreateAddButton("+", "新建子节点", HorizontalAlignment.Right);
            addNodeButton.Click += (s, e) => AddNodeEvent?.Invoke();
            addCommentButton = CreateAddButton("注", "新建标注子节点", HorizontalAlignment.Left);
            addCommentButton.Click += (s, e) => AddCommentEvent?.Invoke();
            CurrentNodeView.ReturnButton.Click += (s, e) => ChildMapReturn?.Invoke();
            CurrentNodeView.MapSign.Click += (s, e) => ShowChildMap?.Invoke();

            // 添加按钮浮在内容框的下角，不占节点的大小
            var box = new Grid();
            box.Children.Add(CurrentNodeView);
            box.Children.Add(addCommentButton);
            box.Children.Add(addNodeButton);
            // The Grid is added last, so it fills the space left by the expand button. The
            // button's docking side is set in RefreshLayout.
            dock.Children.Add(expandButton);
            dock.Children.Add(box);
            Content = dock;

            CurrentNodeView.MouseLeftButtonDown += NodeView_MouseLeftButtonDown;
            CurrentNodeView.MouseLeftButtonUp += (s, e) => ContentSelectEvent?.Invoke();
            CurrentNodeView.MouseMove += (s, e) =>
            {
                // Shows the resize cursor within EdgeSize of either edge and clears it everywhere
                // else.
                CurrentNodeView.Cursor = IsOnEdge(e) ? Cursors.SizeWE : null;
            };
            MouseRightButtonUp += (s, e) =>
            {
                // 已处理的右键不再让宿主弹出自己的菜单，由WPFNormalNode在这个位置弹出
                e.Handled = true;
                // The position is relative to this control.
                ContextMenuOpenEvent?.Invoke(e.GetPosition(this));
            };
            MouseEnter += (s, e) =>
            {
                // Add buttons appear on hover only when the database is writable and the node is
                // not a NOTE. MouseLeave hides them in every case.
                ShowAddButtons(!readOnly && CurrentNodeView.NodeModel.NodeType != MMNodeType.NOTE);
                mouseEnterDelegate?.Invoke(this, e);
            };
            MouseLeave += (s, e) => ShowAddButtons(false);
            // Buttons start hidden. RefreshLayout runs last because it needs the view and the
            // expand button already set up.
            ShowAddButtons(false);
            RefreshLayout();
        }

        /// <summary>
        /// 节点内容视图
        /// </summary>
        public NodeView CurrentNodeView { get; }

        /// <summary>
        /// 控件的背景（内容框以外的部分，例如展开按钮周围）
        /// </summary>
        public void SetBackColor(Color color)
        {
            Background = new SolidColorBrush(color);
        }

        /// <summary>
        /// 公式编辑器盖在节点上时隐藏内容，大小不变
        /// </summary>
        public void HideContent()
        {
            CurrentNodeView.Child.Visibility = Visibility.Hidden;
        }

        public void ShowContent()
        {
            CurrentNodeView.Child.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 按模型重建内容（文字、公式、字体、颜色、宽度和标记）并重新布局
        /// </summary>
        public void UpdateContent(NodeModel nodeModel, MapModel mapModel)
        {
            CurrentNodeView.NodeModel = nodeModel;
            CurrentNodeView.MapModel = mapModel;
            RefreshLayout();
        }

        /// <summary>
        /// 按模型重建内容，按子节点和布局放置展开按钮，然后重新布局：非根节点有子节点时才显示，
        /// 放在子节点所在的一侧：竖向布局在下方，经典布局中根节点左侧的节点在左方，其余在右方
        /// </summary>
        public void RefreshLayout()
        {
            NodeModel nodeModel = CurrentNodeView.NodeModel;
            Dock side = Dock.Right;
            // A vertical layout always docks the button at the bottom. In a classical layout LEFT
            // nodes dock it left. Everything else docks it right.
            if (CurrentNodeView.MapModel.LayoutType == PageLayoutType.VERTICAL)
                side = Dock.Bottom;
            else if (CurrentNodeView.MapModel.LayoutType == PageLayoutType.CLASSICAL && nodeModel.NodeDirection == MMNodeDirection.LEFT)
                side = Dock.Left;
            DockPanel.SetDock(expandButton, side);
            // Collapsed rather than hidden, so a root or childless node leaves no gap for the
            // button.
            expandButton.Visibility = nodeModel.NodeType != MMNodeType.ROOT && nodeModel.GetChildsCount() != 0
                ? Visibility.Visible : Visibility.Collapsed;
            UpdateExpandButton();
            CurrentNodeView.SetFont();
            // Forces a layout pass at once, so sizes are current when the caller reads them.
            UpdateLayout();
        }

        private void UpdateExpandButton()
        {
            // Shows a plus when folded and a minus sign (U+2212) when expanded.
            expandButton.Content = CurrentNodeView.NodeModel.Folded ? "+" : "−";
        }

        private void NodeView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The edge test comes first, so a double click on an edge starts a resize instead of
            // raising ContentDoubleClickEvent.
            if (IsOnEdge(e))
            {
                nodeControl_NodeEdgeMouseDownDelegate?.Invoke(this, e);
            }
            else if (e.ClickCount == 2)
            {
                ContentDoubleClickEvent?.Invoke();
            }
            else
            {
                Point p = e.GetPosition(this);
                // Fractional WPF coordinates are truncated to integers, so 10.7 becomes 10.
                mouseDownDelegete?.Invoke(new System.Drawing.Point((int)p.X, (int)p.Y));
            }
        }

        private bool IsOnEdge(MouseEventArgs e)
        {
            double x = e.GetPosition(CurrentNodeView).X;
            // Measured relative to CurrentNodeView. At width 100, x ≤ 5 or x ≥ 95 counts as the
            // edge.
            return x <= EdgeSize || x >= CurrentNodeView.ActualWidth - EdgeSize;
        }

        private void ShowAddButtons(bool show)
        {
            Visibility visibility = show ? Visibility.Visible : Visibility.Collapsed;
            addNodeButton.Visibility = visibility;
            addCommentButton.Visibility = visibility;
        }

        private static Button CreateAddButton(string text, string tip, HorizontalAlignment side)
        {
            return new Button
            {
                Content = text,
                ToolTip = tip,
                Width = 13,
                Height = 13,
                Padding = new Thickness(0),
                FontSize = 9,
                Focusable = false,
                HorizontalAlignment = side,
                VerticalAlignment = VerticalAlignment.Bottom
            };
        }
    }
}
