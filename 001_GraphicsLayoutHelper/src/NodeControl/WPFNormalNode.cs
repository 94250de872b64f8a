/*
 * A mind-map node is a WinForms control that hosts a WPF NodeControl through an ElementHost and
 * turns the WPF control's events into node actions: selecting, editing formulas, adding children
 * and notes, expanding, resizing and dragging. The constructor applies the page skin, rewrites
 * formula LaTeX and resolves the node's effective colors and font into the NodeModel "Current*"
 * fields. Load must run before any member that touches ElementHost or nodeControl without a null
 * check. A drag uses fields shared across three handlers: NodeView_MouseClick records the start
 * state, NodeView_MouseMove moves and reorders the node live, and NodeView_MouseUp commits the
 * result as undoable actions. A resize uses a similar chain: NodeControl_NodeEdgeMouseDown records
 * the start, then NodeView_Resize and Resize_MouseUp use it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Business.BusinessModel;
using Business.BusinessModel.Model;
using Business.BusinessModel.Repository;
using Business.Enum;
using Business.Model;
using Common;
using GraphicsLayoutHelper.Formula;
using Infrastucture;
using Infrastucture.EventNames;
using Microsoft.Practices.Prism.Events;
using static GraphicsLayoutHelper.Notify;
using LANVOTRA.Business.Enum;
using Util = Common.Util;

namespace GraphicsLayoutHelper.NodeControl
{
    public partial class WPFNormalNode : MMBaseNode
    {
        #region 私有变量和控件
        /// <summary>
        /// Stays null until Load runs. SetBackgroundColor, NodeControl_SizeChanged, GetImage and
        /// Resize_MouseUp dereference it without a check, so they need Load first.
        /// </summary>
        private ElementHost ElementHost;       // WPF UserControl的宿主
        /// <summary>
        /// Created only in Load. HideContent, ShowContent, UpdateContent and RefreshInnerLayout
        /// tolerate it being null; the SetFont/SetBorder/SetAlignment/SetBackColor family and
        /// UpdateNodeSize do not.
        /// </summary>
        public WPFControls.NodeControl nodeControl;        // WPF 的节点UserControl
        /// <summary>
        /// Rewritten on every NodeView_MouseMove from the hit test, then read and cleared to null
        /// in NodeView_MouseUp.
        /// </summary>
        MMBaseNode _currMoveTargetNode;        // 当前移动目标节点
        /// <summary>
        /// The node's index at mouse press. NodeView_MouseUp compares it with the final index to
        /// decide whether a reorder undo step is needed.
        /// </summary>
        NodeIndex _srcNodeIndex;              // 节点的原始位置
        /// <summary>
        /// Set on each move; it only feeds the drag delta against _mouseDownScreenPos.
        /// </summary>
        Point _currMouseScreenPos;              // 当前鼠标屏幕位置
        Point _mouseDownScreenPos;             // 鼠标按下时屏幕坐标
        /// <summary>
        /// This is the press point in the WPF content's own coordinates. Adding it to Location
        /// gives the hit point used for target selection and insert index, so the test follows the
        /// spot the user grabbed rather than the node's corner.
        /// </summary>
        Point _mouseDownPosInContentLable;     // 鼠标按下时在内容Label中的坐标
        /// <summary>
        /// The control's Location at press. While dragging, the node is placed at this point plus
        /// the cursor delta, so it never accumulates rounding drift.
        /// </summary>
        Point _nodeAbsolutePosition;           // 节点绝对位置
        /// <summary>
        /// Given to the layout helper as the reference position for computing the insert index. It
        /// is reset to the current Location after each live reorder.
        /// </summary>
        Point _nodeOrPos;                       //节点移动前的节点位置
        bool _orgFold;                 // 节点收起状态
        /// <summary>
        /// Set to true on press. The first move past the drag threshold uses it to run
        /// SetAllChildNodesVisible(false) and a layout refresh once per press, then clears it.
        /// </summary>
        bool _flag;
        /// <summary>
        /// The last measured WPF size from Caculate. UpdateNodeSize fills it.
        /// </summary>
        System.Windows.Size _NodeSize;                     // 节点大小
        /// <summary>
        /// Shared across all nodes; it is incremented each time Load creates a new WPF NodeControl.
        /// </summary>
        static int i;
        #endregion

        /// <summary>
        /// Imm32 P/Invoke entry points for getting a window's input context and reading or setting
        /// its input-method conversion and sentence mode.
        /// </summary>
        [DllImport("imm32.dll", EntryPoint = "ImmGetContext")]
        public static extern IntPtr ImmGetContext(IntPtr hWnd);

        [DllImport("imm32.dll", EntryPoint = "ImmGetConversionStatus")]
        public static extern bool ImmGetConversionStatus(IntPtr hIMC, ref int conversion, ref int sentence);

        [DllImport("imm32.dll", EntryPoint = "ImmSetConversionStatus")]
        public static extern bool ImmSetConversionStatus(IntPtr hIMC, int conversion, int sentence);

        #region 方法
        /// <summary>
        /// base(...) runs first, so ParentPage and NodeModel are available below. The skin must be
        /// assigned to NodeModel before SetupCurrentData, because that method reads
        /// NodeModel.SkinModel.
        /// </summary>
        public WPFNormalNode(NodeModel nodeModel, GraphCanvas parentPage, MMBaseNode parentNode)
          : base(nodeModel, parentPage, parentNode)
        {
            InitializeComponent();
            this.Padding = new Padding(0);
            // 初始化内容控件
            BackCtrl = new NormalNodeBackLevel(null, this);
            BackCtrl.Visible = false;
            nodeModel.SkinModel = parentPage.GetSkinMode();

            // Formulas with no LaTeX environment have every "\\" replaced by "\ " (a LaTeX control
            // space). For example, "a\\b" becomes "a\ b". Formulas containing \begin keep their
            // row breaks. The model items are rewritten in place.
            if (nodeModel.FormulaModels != null && nodeModel.FormulaModels.Count > 0)
            {
                foreach (FormulaModel item in nodeModel.FormulaModels)
                {
                    string latex = item.formulaLatex;
                    if (!latex.Contains(@"\begin"))
                        latex = latex.Replace(@"\\", @"\ ");
                    item.formulaLatex = latex;
                }
            }

            string LayoutName = ParentPage.GetLayoutName();

            //设置WPF文本框中输入边框“将线为全角还是半角”
            this.ImeMode = ImeMode.On;

            SetupCurrentData();
        }

        /// <summary>
        /// Returns at once if both the host and the WPF control exist. If only the host is missing,
        /// the existing nodeControl is reused and a new host is built around it.
        /// </summary>
        public void Load()
        {
            if (ElementHost != null && nodeControl != null)
                return;

            if (nodeControl == null)
            {
                nodeControl = new WPFControls.NodeControl(NodeModel, ParentPage.MapModel, ParentPage.DatabaseType) { Margin = new System.Windows.Thickness(0) };
                i++;
            }
            ElementHost = new ElementHost();
            ElementHost.BackColorTransparent = true;
            ElementHost.Padding = new Padding(0);
            ElementHost.Child = nodeControl;
            // With AutoSize the host follows the WPF content's size, and NodeControl_SizeChanged
            // then copies that size onto this control.
            ElementHost.AutoSize = true;
            ElementHost.ContextMenu = CreateMenu();
            // Opening the context menu also selects this node, so menu commands act on it.
            ElementHost.ContextMenu.Popup += ContextMenu_Popup;
            this.Controls.Add(ElementHost);

            nodeControl.AddCommentEvent += AddComment;
            nodeControl.AddNodeEvent += AddNewNode;
            nodeControl.ExpandEvent += Expand;
            nodeControl.ChildMapReturn += ChildMapReturn;
            nodeControl.ShowChildMap += SignMapClick;
            // Presses on the WPF content start drag bookkeeping in NodeView_MouseClick, and
            // presses on its edge start a resize.
            nodeControl.mouseDownDelegete += new WPFControls.NodeControl.MouseEventDelegate(NodeView_MouseClick);
            nodeControl.mouseEnterDelegate += new WPFControls.NodeControl.MouseEnterDelegate(Control_MouseEnter);
            nodeControl.nodeControl_NodeEdgeMouseDownDelegate += NodeControl_NodeEdgeMouseDown;
            nodeControl.ContentDoubleClickEvent += ContentDoubleClickEvent;
            nodeControl.SizeChanged += NodeControl_SizeChanged;
            nodeControl.ContextMenuOpenEvent += NodeControl_ContextMenuOpenEvent;
            // Selecting text inside the WPF content also makes this node the selected and current
            // node.
            nodeControl.ContentSelectEvent += () =>
            {
                ShowMouseClickBorder();
            };
        }

        /// <summary>
        /// Requires Load. The WinForms color is passed to WPF channel by channel, with alpha kept.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
            this.BackColor = color;
            ElementHost.BackColor = color;
            nodeControl.SetBackColor(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            ShowMouseClickBorder();
        }

        /// <summary>
        /// Resize state shared by NodeControl_NodeEdgeMouseDown and NodeView_Resize. A value of
        /// true means the left edge is being dragged.
        /// </summary>
        bool leftOrRight = true;
        int pageOffsetX;
        int initialWidth;
        Point _mouseDownPos;

        private void NodeControl_NodeEdgeMouseDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ParentPage.AddNormalNodeBtn.Hide();
            ParentPage.AddNoteNodeBtn.Hide();
            // A press within 5 WPF units of the content's left edge resizes from the left.
            // Anything further right resizes from the right.
            if (e.GetPosition(nodeControl.CurrentNodeView).X <= 5)
            {
                leftOrRight = true;
            }
            else
            {
                leftOrRight = false;
            }
            // Marks this node on the page as the one being resized.
            ParentPage.preResizeNode = this;
            _mouseDownPos = Cursor.Position;
            // Stores the node's X relative to the cursor at press, so NodeView_Resize can rebuild
            // the original Location.X as _mouseDownPos.X + pageOffsetX. For example, Location.X
            // 300 with the cursor at 305 gives -5.
            pageOffsetX = this.Location.X - _mouseDownPos.X;
            initialWidth = this.Size.Width;
        }



        private void NodeControl_ContextMenuOpenEvent(System.Windows.Point e)
        {
            // Convert.ToInt16 rounds to the nearest even value (10.5 gives 10, 11.5 gives 12) and
            // throws OverflowException outside -32768..32767.
            Point p = new Point((int)System.Convert.ToInt16(e.X), (int)System.Convert.ToInt16(e.Y));
            ShowMouseClickBorder();
            this.ElementHost.ContextMenu.Show(this, p);
        }

        /// <summary>
        /// Copies the host's size to the node, adding 2 px of height; a 120x40 host gives a 120x42
        /// node. The clip Region is rebuilt from that rectangle, so the control is not clipped to
        /// its old size.
        /// </summary>
        private void NodeControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            int width = ElementHost.Width;
            int height = ElementHost.Height;

            this.Width = width;
            this.Height = height + 2;
            this.Region = new Region(new RectangleF(0, 0, Width, Height));
            this.BackColor = Color.Transparent;
        }

        public void ContentDoubleClickEvent()
        {
            ParentPage.AddNormalNodeBtn.Hide();
            ParentPage.AddNoteNodeBtn.Hide();
            // Clears the editing flag on every node first, so at most this node can be left
            // editing.
            foreach (var item in ParentPage.NodeList)
                item.Editing = false;
            ShowEditorWithCheck();
        }

        public void ShowEditorWithCheck()
        {
            // The show call is not made directly. It is handed to HideEditorWithAction as its
            // action, while EndEditor passes null to only hide.
            MethodInvoker act = () =>
            {
                FormulaView.GetInstance().ShowEditor(this);
            };
            FormulaView.GetInstance().HideEditorWithAction(act);
        }

        public void EndEditor()
        {
            FormulaView.GetInstance().HideEditorWithAction(null);
        }

        /// <summary>
        /// Without Ctrl, exactly this node is selected: it is matched by Id across NodeList, every
        /// other node is deselected, and SelectNode is replaced with a new one-item list. With
        /// Ctrl, this node is appended if absent. Nothing is deselected and there is no toggling
        /// off. Either way it becomes CurrNode, and the font-tool event goes out only for the
        /// OnlineWeb client.
        /// </summary>
        public override void ShowMouseClickBorder()
        {
            //判断是否ctrl建按下，如果按下则执行多选操作
            if ((Control.ModifierKeys & Keys.Control) != Keys.Control)
            {
                foreach (var item in ParentPage.NodeList)
                {
                    if (item.Id == this.Id)
                    {
                        item.IsSelected = item.NodeModel.IsSelected = true;
                        continue;
                    }
                    item.IsSelected = item.NodeModel.IsSelected = false;
                }
                ParentPage.SelectNode = new List<MMBaseNode>();
                ParentPage.SelectNode.Add(this);
            }
            else
            {
                if (!ParentPage.SelectNode.Contains(this))
                {
                    ParentPage.SelectNode.Add(this);
                    IsSelected = NodeModel.IsSelected = true;//添加新节点加到选择节点集合中
                }
            }
            ParentPage.CurrNode = this;
            if (ParentPage.ClientType == ClientType.OnlineWeb)
            {
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<EnableFontTool>().Publish(ParentPage.SelectNode);
            }
        }

        public System.Drawing.Font GetFont()
        {
            // Builds a new Font from the stored current name, size and style number. The caller
            // owns it and must dispose it.
            return new Font(NodeModel.CurrentFontName, (float)NodeModel.CurrentFontSize, (FontStyle)NodeModel.CurrentFontStyle);
        }

        public void SetTextColor(Color color)
        {
        }
        public void SetBorderColor(Color color)
        {
        }

        public void SetBackColor(Color color)
        {
        }
        public void SetAlignment(HorizontalAlignment alignment)
        {
        }

        /// <summary>
        /// These read the "Current*" hex strings resolved by SetupCurrentData or written by
        /// SetSkinAttribute, not the node's explicit colors.
        /// </summary>
        public Color GetTextColor()
        {
            return ColorUtil.HexToColor(NodeModel.CurrentTextColor);
        }
        public Color GetBorderColor()
        {
            return ColorUtil.HexToColor(NodeModel.CurrentBorderColor);
        }
        public Color GetBackColor()
        {
            return ColorUtil.HexToColor(NodeModel.CurrentContentColor);
        }
        public HorizontalAlignment GetAlignment()
        {
            // Converts by member name. A NodeModel.Alignment whose name has no HorizontalAlignment
            // member makes Enum.Parse throw ArgumentException.
            return (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), NodeModel.Alignment.ToString());
        }

        private void Expand()
        {
            // The same toggle serves as both do and undo, because running ExpandOrCollapseSubNodes
            // twice restores the original state.
            ParentPage.UndoMG.RunAndRegisterUndoAction(() =>
            {
                ExpandOrCollapseSubNodes();
            }, () =>
            {
                ExpandOrCollapseSubNodes();
            });
            ParentPage.Parent.Focus();
            //WPF图标无法影响，只能这样应付了（自己写加减图标的控件）
            HideAddButton();
        }

        public void HideContent()
        {
            nodeControl?.HideContent();
        }

        public void ShowContent()
        {
            nodeControl?.ShowContent();
        }
        /// <summary>
        /// Changes only the control size. NodeModel.NodeSize is not updated, so MeasureNodeSize can
        /// later restore the cached size.
        /// </summary>
        public void ResizeNodeView(Size size)
        {
            Width = size.Width;
            Height = size.Height;
        }
        public void UpdateContent()
        {
            nodeControl?.UpdateContent(NodeModel, ParentPage.MapModel);
        }

        /// <summary>
        /// Each of these setters pushes the current NodeModel and MapModel into the WPF view before
        /// asking it to restyle, so the view reads the latest values. They require Load.
        /// </summary>
        public void SetFont()
        {
            nodeControl.CurrentNodeView.NodeModel = NodeModel;
            nodeControl.CurrentNodeView.MapModel = ParentPage.MapModel;
            nodeControl.CurrentNodeView.SetFont();
        }
        public void SetBorder()
        {
            nodeControl.CurrentNodeView.NodeModel = NodeModel;
            nodeControl.CurrentNodeView.MapModel = ParentPage.MapModel;
            nodeControl.CurrentNodeView.SetBorderColor();
        }

        public void SetAlignment()
        {
            nodeControl.CurrentNodeView.NodeModel = NodeModel;
            nodeControl.CurrentNodeView.MapModel = ParentPage.MapModel;
            nodeControl.CurrentNodeView.SetAlignment();
        }

        public void SetBackColor()
        {
            nodeControl.CurrentNodeView.NodeModel = NodeModel;
            nodeControl.CurrentNodeView.MapModel = ParentPage.MapModel;
            nodeControl.CurrentNodeView.SetBackColor();
        }




        /// <summary>
        /// The WPF view is refreshed synchronously, then the save runs on the thread pool. The task
        /// is not awaited, so SaveData returns before the write ends, and any exception stays
        /// inside the Task.
        /// </summary>
        public void SaveData()
        {
            UpdateContent();
            Task.Run(() =>
            {
                new NodeRepository(ParentPage.DatabaseType).SaveToDatabase(NodeModel);
            });
        }

        protected override void SetSkinAttribute(Color borderColor, Color backColor, Color textColor)
        {
            // Writes the skin colors as the node's effective colors, refreshes the view, then asks
            // the repository to clear stored color and font data, leaving the back color.
            NodeModel.CurrentTextColor = ColorUtil.ColorToHex(textColor);
            NodeModel.CurrentContentColor = ColorUtil.ColorToHex(backColor);
            NodeModel.CurrentBorderColor = ColorUtil.ColorToHex(borderColor);
            UpdateContent();
            new NodeRepository(ParentPage.DatabaseType).ClearColorAndFont(NodeModel, isClearBackColor: false);
        }

        public void OpenEditor(string text)
        {
            Editing = true;
        }
        public void CloseEditor()
        {
            Editing = false;
        }

        private void AddNewNode()
        {
            // Unfolds a collapsed node first so the new child can be shown. IsAddNewNode is true
            // only for the duration of AddNewNodeControl and CheckHasChilds.
            if (Folded)
            {
                ChangeMyFoldState(false,false);
            }

            ParentPage.IsAddNewNode = true;
            ParentPage.AddNewNodeControl(GetNewNodeType(), this);
            CheckHasChilds();
            ParentPage.IsAddNewNode = false;
            ParentPage.HideAllNodeBorder();
            ParentPage.Refresh();
            // Scrolls to whatever node is ParentPage.CurrNode after the insertion.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ScrollNodeToPageCenter>().Publish(ParentPage.CurrNode);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<TrackMessageEvent>().Publish(EventType.Event_Cteate_NormalNode_ClickBtn);
        }

        private MMNodeType GetNewNodeType()
        {
            // ROOT creates ROOT_TO_NORMAL children, and every other type, including
            // ROOT_TO_NORMAL, creates SMALL ones.
            switch (this.Type)
            {
                case MMNodeType.ROOT:
                    return MMNodeType.ROOT_TO_NORMAL;
                case MMNodeType.ROOT_TO_NORMAL:
                    return MMNodeType.SMALL;
                case MMNodeType.SMALL:
                    return MMNodeType.SMALL;
                default:
                    return MMNodeType.SMALL;
            }
        }

        /// <summary>
        /// Follows the same sequence as AddNewNode, but the child is a NOTE and no scroll event is
        /// published.
        /// </summary>
        private void AddComment()
        {
            if (Folded)
            {
                ChangeMyFoldState(false, false);
            }
            ParentPage.IsAddNewNode = true;
            ParentPage.AddNewNodeControl(MMNodeType.NOTE, this);
            CheckHasChilds();
            ParentPage.IsAddNewNode = false;
            ParentPage.HideAllNodeBorder();
            ParentPage.Refresh();
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<TrackMessageEvent>().Publish(EventType.Event_Create_LableNode_ClickBtn);
        }



        private void ChildMapReturn()
        {
            // Opens the map that owns the source node of the current map, and does nothing when
            // that map is null.
            MapModel mapModel = this.ParentPage.MapModel.SourceNodeModel.MapModel;
            if (mapModel == null)
                return;
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ShowPage>().Publish(mapModel.Identifier);
        }

        public void SetNodeDefContent()
        {
            // Level 0, level 1 and every deeper level each get their own default caption.
            switch (this.Level)
            {
                case 0:
                    NodeModel.NodeString = "中心节点";
                    break;
                case 1:
                    NodeModel.NodeString = "子主题";
                    break;
                default:
                    NodeModel.NodeString = "子标题";
                    break;
            }
        }
        private void SignMapClick()
        {
            MapModel mapModel;
            // With exactly one content map, that map is opened directly; with more, a menu of them
            // opens at the cursor.
            if (NodeModel.ContentMapModels.Count == 1)
            {
                mapModel = NodeModel.ContentMapModels[0];
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ShowPage>().Publish(mapModel.Identifier);
            }
            else
            {
                ContextMenu menu = new ContextMenu();
                // This local shadows the static instance counter i. Each menu item's Index is set
                // to its position in ContentMapModels.
                int i = 0;
                foreach (MapModel item in NodeModel.ContentMapModels)
                {
                    MenuItem mitem = Util.CreateMenuItem(item.Name, Item_GotoContentMap_Click);
                    mitem.Index = i;
                    menu.MenuItems.Add(mitem);
                    i++;
                }
                // The cursor's screen position is converted to client coordinates because
                // ContextMenu.Show positions relative to this control.
                menu.Show(this, PointToClient(Cursor.Position));
            }
        }

        #region 获取起始和终点位置
        /// <summary>
        /// In vertical layout the outgoing anchor is the content's horizontal center at the
        /// control's bottom edge; for example, content x 10 and width 100 give X 60. In horizontal
        /// layout it is the control's right edge at the content's vertical middle. Any other layout
        /// returns (0,0).
        /// </summary>
        public override Point GetStartPoint()
        {
            Point retVal = System.Drawing.Point.Empty;
            //获取当前节点 节点内容ui的纵坐标以及长度
            int y = GetContentY();
            int h = GetContentHeight();
            if (ParentPage.LayoutType == PageLayoutType.VERTICAL)
            {
                int x = GetContentX();
                int w = GetContentWidth();
                retVal.X = x + w / 2;
                retVal.Y = this.Bounds.Y + this.Bounds.Height;
            }
            else if (ParentPage.LayoutType == PageLayoutType.HORIZONTAL)
            {
                retVal.X = this.Bounds.X + this.Bounds.Width;
                retVal.Y = y + h / 2; ;
            }
            return retVal;
        }

        /// <summary>
        /// The incoming anchor sits at the content's top center in vertical layout and at its left
        /// middle in horizontal layout, with the same integer halving as GetStartPoint. Other
        /// layouts return (0,0).
        /// </summary>
        public override Point GetEndPoint()
        {
            Point retVal = System.Drawing.Point.Empty;
            int x = GetContentX();
            int w = GetContentWidth();
            int y = GetContentY();
            int h = GetContentHeight();
            if (ParentPage.LayoutType == PageLayoutType.VERTICAL)
            {
                retVal.X = x + w / 2;
                retVal.Y = y;
            }
            else if (ParentPage.LayoutType == PageLayoutType.HORIZONTAL)
            {
                retVal.X = x;
                retVal.Y = y + h / 2;
            }
            return retVal;
        }
        #endregion

        /// <summary>
        /// Requires Load. The bitmap takes the host's size, and the host draws itself into it.
        /// </summary>
        public override Bitmap GetImage()
        {
            Bitmap bmp = new Bitmap(ElementHost.Width, ElementHost.Height);
            ElementHost.DrawToBitmap(bmp, ElementHost.Bounds);

            return bmp;
        }

        public override Dictionary<string, string> RecordOrgCtrlInfo()
        {
            return new Dictionary<string, string>();
        }

        #region 测量、调整大小、调整布局

        /// <summary>
        /// NodeSize stores width as Key and height as Value. A zero in either one means "not
        /// cached" and forces a measurement, which NodeView_MouseUp uses on a drop target.
        /// </summary>
        public override void MeasureNodeSize()
        {
            // 如果保存的节点对象里储存了节点大小，则直接获取
            if (NodeModel.NodeSize.Key != 0 && NodeModel.NodeSize.Value != 0)
            {
                int width = NodeModel.NodeSize.Key;
                int height = NodeModel.NodeSize.Value;
                Size = new Size(width, height);
            }
            else
            {
                UpdateNodeSize();
            }
        }

        public void UpdateNodeSize()
        {
            // Requires Load. Fractional WPF sizes are truncated, then padded by 2 px in width and
            // 3 px in height; 100.7x30.2 gives 102x33.
            _NodeSize = nodeControl.CurrentNodeView.Caculate();
            int width = (int)_NodeSize.Width + 2;
            int height = (int)_NodeSize.Height + 3;
            // A non-root node with children gets 16 px more along the layout axis: 102x49 in
            // vertical layout, 118x33 otherwise. The result is also cached in NodeModel.NodeSize.
            if (NodeModel.NodeType != MMNodeType.ROOT && NodeModel.GetChildsCount() != 0)
            {
                if (ParentPage.MapModel.LayoutType == PageLayoutType.VERTICAL)
                    height = height + 16;
                else
                    width = width + 16;
            }
            Size = new Size(width, height);
            NodeModel.NodeSize = new KeyValuePair<int, int>(width, height);
        }

        public override void RefreshInnerLayout()
        {
            // Does nothing before Load, because there is no WPF control to lay out.
            if (nodeControl == null)
                return;

            nodeControl.RefreshLayout();
            this.BackColor = ParentPage.MapModel.SkinModel.backColor;
        }


        /// <summary>
        /// 获取调整行列子节点大小或调整子节点布局后的节点大小
        /// </summary>
        /// <returns></returns>
        public override Rectangle GetNodeTreeClipSize()
        {
            int x = GetNodeTreeMinX();
            int y = GetNodeTreeMinY();
            int r = GetNodeTreeMaxX();
            int b = GetNodeTreeMaxY();

            // The min/max bounds are inclusive, hence the +1. For example, x 10 and r 109 give
            // width 100. When printing, a node with fewer than two children gets 20 px more
            // height.
            int width = r - x + 1;
            int height = b - y + 1;

            if (PrintMgr.IsOnPrint && Childs.Count < 2) height = height + 20;

            return new Rectangle(x, y, width, height);
        }

        #endregion

        #region Node Move
        /// <summary>
        /// IsPressed is cleared and the move tip hidden on every release. The root, and any press
        /// that never passed the drag threshold, stop there.
        /// </summary>
        public void NodeView_MouseUp()
        {
            try
            {
                
                IsPressed = false;
                ParentPage.HideNodeMoveTipLable();
                if (Level == 0)
                {
                    return;
                }
                if (!IsOnMove)
                {
                    return;
                }
                ParentPage.IsOnMoveNode = false;
                // Unfolds this node unless its model says its sub-nodes are hidden.
                if (!this.NodeModel.HideSubNode)
                {
                    ChangeMyFoldState(false, false);
                }

                bool hasChangeParent = false;

                // A drop on a non-NOTE target reparents the node, unless IsPaternity on the target
                // reports this node. The old parent and index are captured first so undo can put
                // the node back exactly. The tracking event is published even when the reparent is
                // skipped.
                if (_currMoveTargetNode != null && _currMoveTargetNode.Type != MMNodeType.NOTE)
                {
                    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<TrackMessageEvent>().Publish(EventType.Event_DragNode_BeChild_Successed);
                    if (!_currMoveTargetNode.IsPaternity(this))
                    {
                        MMBaseNode oldParentNode = ParentNode;
                        NodeIndex oldNodeIndex = GetOrIndex();
                        MMBaseNode newParentNode = _currMoveTargetNode;
                        hasChangeParent = true;
                        _currMoveTargetNode.ChangeMyFoldState(false, false);
                        ParentPage.UndoMG.RunAndRegisterUndoAction(() =>
                        {
                            ChangeParent(newParentNode, null);
                        }, () =>
                        {
                            ChangeParent(oldParentNode, oldNodeIndex);
                        });
                    }
                }
                if (_currMoveTargetNode != null)
                {
                    // Zeroing the target's cached size forces MeasureNodeSize to recompute it,
                    // since a new child can change its padding.
                    _currMoveTargetNode.NodeModel.NodeSize = new KeyValuePair<int, int>(0, 0);
                    _currMoveTargetNode = null;
                }

                NodeIndex crtNodeIndex = GetOrIndex();
                NodeIndex orgNodeIndex = _srcNodeIndex;
                // A reorder is registered only when the index changed and no reparent happened.
                // The redo skips the move when the node already sits at crtNodeIndex, which holds
                // right after NodeView_MouseMove reordered it live, so the first run only saves
                // the parent. Undo moves it back to the index from press time.
                if (!crtNodeIndex.EqualsTo(_srcNodeIndex) && !hasChangeParent)
                {
                    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<TrackMessageEvent>().Publish(EventType.Event_DragNode_Sort_Successed);
                    ParentPage.UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        if (!GetOrIndex().EqualsTo(crtNodeIndex))
                        {
                            MoveToParentNode(ParentNode, crtNodeIndex);
                            ParentPage.RefreshLayout();
                        }
                        new NodeRepository(ParentPage.DatabaseType).SaveToDatabase(ParentNode.NodeModel);
                    }, () =>
                    {
                        if (!GetOrIndex().EqualsTo(orgNodeIndex))
                        {
                            MoveToParentNode(ParentNode, orgNodeIndex);
                            ParentPage.RefreshLayout();
                            new NodeRepository(ParentPage.DatabaseType).SaveToDatabase(ParentNode.NodeModel);
                        }
                    });
                }

                HasChangeIndex = false;

                // Layout refresh is switched on again through the static GraphCanvas flag before
                // the final relayout and connector redraw.
                GraphCanvas.EnbaleReflushLayout = true;
                ParentPage.RefreshLayout();
                IsOnMove = false;
                ParentPage.DrawConnectPaths();
            }
            catch (Exception ex)
            {
                TrackedMessage message = new TrackedMessage(this.GetType().FullName, MessageType.Dev, ex);
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SendMessageEvent>().Publish(message);
                ParentPage.RefreshLayout();
            }
        }

        #region 拉宽窗口
        /// <summary>
        /// Syncs the control with the host like NodeControl_SizeChanged does, then caches the new
        /// size so MeasureNodeSize keeps the user's width instead of remeasuring. It also stores
        /// the view's NodeMaxWidth through SaveNodeMaxWith.
        /// </summary>
        public void Resize_MouseUp()
        {
            int width = ElementHost.Width;
            int height = ElementHost.Height;

            this.Width = width;
            this.Height = height + 2;
            this.Region = new Region(new RectangleF(0, 0, Width, Height));

            {
                GraphCanvas.EnbaleReflushLayout = true;
                NodeModel.NodeSize = new KeyValuePair<int, int>(Size.Width, Size.Height);
                ParentPage.RefreshLayout();
                SaveNodeMaxWith(nodeControl.CurrentNodeView.NodeMaxWidth);
                ParentPage.Refresh();
            }
        }

        /// <summary>
        /// 拉伸改变节点大小
        /// </summary>
        public void NodeView_Resize(Point location)
        {
            // The WPF mouse state is checked, so a resize in progress stops updating once the left
            // button is released.
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                int width;


                // Both edges add 16 px to the start width. A left drag grows as the cursor moves
                // left and a right drag as it moves right. With initialWidth 200, a 30 px move
                // outward gives 246 and a 30 px move inward gives 186.
                if (leftOrRight == true)
                {
                    //左
                    int distance = Cursor.Position.X - _mouseDownPos.X;
                    width = initialWidth - distance + 16;
                }
                else
                {
                    // 右
                    int distance = Cursor.Position.X - _mouseDownPos.X;
                    width = initialWidth + distance + 16;
                }

                // Limits are applied in order: the view's MinWidth + 16, then NodeMaxWidth after
                // SetNodeMaxWidth recomputes it, then a floor of 80. Because the floor comes last,
                // 80 wins even over a smaller maximum.
                if (width < nodeControl.CurrentNodeView.MinWidth + 16)
                    width = (int)nodeControl.CurrentNodeView.MinWidth + 16;

                nodeControl.CurrentNodeView.SetNodeMaxWidth();
                if (width > nodeControl.CurrentNodeView.NodeMaxWidth)
                {
                    width = (int)nodeControl.CurrentNodeView.NodeMaxWidth;
                }

                if (width < 80)
                {
                    width = 80;
                }
                // A left-edge drag places the node from the clamped width: it follows the cursor
                // until the width reaches a limit, then stops.
                if (leftOrRight == true)
                    Location = new Point(_mouseDownPos.X + pageOffsetX + initialWidth + 16 - width, Location.Y);

                // The text box is kept 30 px narrower than the node, and the view's maximum width
                // is set to the chosen width.
                nodeControl.CurrentNodeView.TexboxWidth = width - 30;
                nodeControl.CurrentNodeView.NodeMaxWidth = width;
               
                this.Size = new Size(width, this.Size.Height);
                
            }
        }

        /// <summary>
        /// 节点移动
        /// </summary>
        /// <param name="location"></param>
        public void NodeView_MouseMove(Point location)
        {
            try
            {
                if (Level == 0)
                {
                    return;
                }
                if (!IsPressed)
                {
                    return;
                }
                _currMouseScreenPos = Cursor.Position;
                int detalX = _currMouseScreenPos.X - _mouseDownScreenPos.X;
                int detalY = _currMouseScreenPos.Y - _mouseDownScreenPos.Y;
                if (Math.Abs(detalX) > 5 || Math.Abs(detalY) > 5)
                {
                    IsOnMove = true;
                    this.Location = new Point(_nodeAbsolutePosition.X + detalX, _nodeAbsolutePosition.Y + detalY);
                    this.BringToFront();
                    ParentPage.AddNormalNodeBtn.Hide();
                    ParentPage.AddNoteNodeBtn.Hide();
                    if (_flag)
                    {
                        SetAllChildNodesVisible(false);//兄弟节点消失
                        ParentPage.RefreshLayout();
                        ParentPage.Refresh();
                        _flag = false;
                    }
                }

                // The hit point is the node's current Location plus the press offset inside the
                // content.
                Point moveTargetPosition = new Point(this.Location.X + _mouseDownPosInContentLable.X,
                                                     this.Location.Y + _mouseDownPosInContentLable.Y);

                //判断当前选中的目标节点
                _currMoveTargetNode = SelectMoveTargetNode(moveTargetPosition);
                // The move tip is shown only for non-NOTE targets, and NodeView_MouseUp likewise
                // reparents only onto non-NOTE targets.
                if (_currMoveTargetNode != null)
                {
                    if (_currMoveTargetNode.Type != MMNodeType.NOTE)
                    {
                        //显示移动操作提示标签
                        ParentPage.ShowNodeMoveTipLable(_currMoveTargetNode);
                    }
                }
                else
                {
                    ParentPage.HideNodeMoveTipLable();
                }

                NodeIndex orIndex = GetOrIndex();
                NodeIndex nodeInsertIndex = ParentPage.LayoutHelper.GetNodeInsertIndexWithMousePosition(this, moveTargetPosition, _nodeOrPos);

                // A null insert index means there is no reorder position, so the node is only
                // moved. A negative TotalIndex or an index equal to the current one also leaves
                // the sibling order unchanged.
                if (nodeInsertIndex == null)
                {
                    return;
                }
                if (nodeInsertIndex.TotalIndex >= 0 && !nodeInsertIndex.EqualsTo(orIndex, ParentNode.ParentNode == null))
                {
                    // The node is reordered within its current parent during the drag. Only that
                    // parent's part of the layout is refreshed, and the reference position is
                    // reset for the next comparison.
                    MoveToParentNode(ParentNode, nodeInsertIndex);
                    ParentPage.RefreshPartLayout(ParentNode);
                    _nodeOrPos = this.Location;
                    ParentPage.Refresh();
                }
            }
            catch (Exception ex)
            {
                TrackedMessage message = new TrackedMessage(this.GetType().FullName, MessageType.Dev, ex);
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SendMessageEvent>().Publish(message);
            }
        }
        /// <summary>
        /// Runs on mouse press from the WPF content, not on click completion. The root still
        /// becomes pressed and selected, but it gets no move helper, and the move and release
        /// handlers ignore it. Every value that NodeView_MouseMove and NodeView_MouseUp compare
        /// against is captured here.
        /// </summary>
        private void NodeView_MouseClick(Point location)
        {
            if (Level != 0)
            {
                ParentPage.InitNodeMoveHelper(this);
                ParentPage.preMoveNode = this;
                this.Focus();
            }
            IsPressed = true;
            _mouseDownPosInContentLable = location;
            _mouseDownScreenPos = Cursor.Position;
            _nodeAbsolutePosition = this.Location;
            _srcNodeIndex = GetOrIndex();
            _orgFold = Folded;
            _nodeOrPos = this.Location;
            ShowMouseClickBorder();
            _flag = true;
        }

        #endregion


        public void SetupCurrentData()
        {
            string colorBorder, colorBack, colorText;
            // Skin defaults are picked by type and level: NOTE nodes use the label colors, level 0
            // the root colors, level 1 the main colors, and level 2 and deeper the normal colors.
            if (Type == MMNodeType.NOTE)
            {
                colorBorder = ColorUtil.ColorToHex(NodeModel.SkinModel.labelNodeBorderColor);
                colorBack = ColorUtil.ColorToHex(NodeModel.SkinModel.labelNodeBackColor);
                colorText = ColorUtil.ColorToHex(NodeModel.SkinModel.labelNodeTextColor);
            }
            else
            {
                switch (Level)
                {
                    case 0:
                        colorBorder = ColorUtil.ColorToHex(NodeModel.SkinModel.rootNodeBorderColor);
                        colorBack = ColorUtil.ColorToHex(NodeModel.SkinModel.rootNodeBackColor);
                        colorText = ColorUtil.ColorToHex(NodeModel.SkinModel.rootNodeTextColor);
                        break;
                    case 1:
                        colorBorder = ColorUtil.ColorToHex(NodeModel.SkinModel.mainNodeBorderColor);
                        colorBack = ColorUtil.ColorToHex(NodeModel.SkinModel.mainNodeBackColor);
                        colorText = ColorUtil.ColorToHex(NodeModel.SkinModel.mainNodeTextColor);
                        break;
                    case 2:
                        colorBorder = ColorUtil.ColorToHex(NodeModel.SkinModel.normalNodeBorderColor);
                        colorBack = ColorUtil.ColorToHex(NodeModel.SkinModel.normalNodeBackColor);
                        colorText = ColorUtil.ColorToHex(NodeModel.SkinModel.normalNodeTextColor);
                        break;
                    default:
                        colorBorder = ColorUtil.ColorToHex(NodeModel.SkinModel.normalNodeBorderColor);
                        colorBack = ColorUtil.ColorToHex(NodeModel.SkinModel.normalNodeBackColor);
                        colorText = ColorUtil.ColorToHex(NodeModel.SkinModel.normalNodeTextColor);
                        break;
                }
            }
            // An explicit non-empty node color overrides the skin default. A null or empty string
            // falls back to it.
            if (!string.IsNullOrEmpty(NodeModel.ContentColor))
                NodeModel.CurrentContentColor = NodeModel.ContentColor;
            else
                NodeModel.CurrentContentColor = colorBack;

            if (!string.IsNullOrEmpty(NodeModel.BorderColor))
                NodeModel.CurrentBorderColor = NodeModel.BorderColor;
            else
                NodeModel.CurrentBorderColor = colorBorder;

            if (!string.IsNullOrEmpty(NodeModel.TextColor))
                NodeModel.CurrentTextColor = NodeModel.TextColor;
            else
                NodeModel.CurrentTextColor = colorText;

            // A stored font is used only if it has a name and its size is above 8. Otherwise the
            // page default font is applied, with its size truncated to int (10.5 becomes 10). With
            // no page the current font is left unchanged.
            if (!string.IsNullOrEmpty(NodeModel.FontName) && NodeModel.FontSize > 8)
            {
                NodeModel.CurrentFontName = NodeModel.FontName;
                NodeModel.CurrentFontSize = NodeModel.FontSize;
                NodeModel.CurrentFontStyle = NodeModel.FontStyle;
            }
            else
            {
                if (ParentPage != null)
                {
                    Font def = ParentPage.DefaultFont;
                    NodeModel.SetFont(def.Name, (int)def.Size, (int)def.Style);
                }
            }
        }
        #endregion

        #region 内存占用优化
        /// <summary>
        /// Only the call is passed on to the children; this node releases and reloads nothing
        /// itself.
        /// </summary>
        public override void UnloadImage()
        {
            foreach (MMBaseNode node in Childs)
            {
                node.UnloadImage();
            }
        }

        public override void ReloadImage()
        {
            foreach (MMBaseNode node in Childs)
            {
                node.ReloadImage();
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container from InitializeComponent before the base class
            // disposes the control and its child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
