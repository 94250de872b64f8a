/*
 * Shows one map page as a tree of node controls and keeps that tree, its layout and its stored
 * data in step. LoadData builds node controls from NodeModel data, RefreshLayout measures and
 * places them through the layout helper chosen for the page's layout type and then saves sizes and
 * locations on a worker thread, and OnPaint draws the connecting lines. Left-button drags draw a
 * rubber-band selection on a separate half-transparent form, and drags with other buttons scroll
 * the parent panel. Adding, deleting, expanding and collapsing nodes go through the undo manager
 * and the node and map repositories, and changes are announced through the event aggregator. The
 * static EnbaleReflushLayout flag and the instance CanReDraw flag gate layout and line drawing;
 * many methods switch them off for a batch of changes and back on before the final refresh.
 */
using System.ComponentModel;
using Business.Enum;
using GraphicsLayoutHelper.NodeControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Business.BusinessModel;
using Business.BusinessModel.Model;
using Business.BusinessModel.Repository;
using CCWin.SkinControl;
using DAL;
using GraphicsLayoutHelper.Formula;
using static GraphicsLayoutHelper.Notify;
using Infrastucture;
using Infrastucture.EventNames;
using Common;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// Expects to sit inside a Panel once it has a parent: several members cast Parent to Panel to
    /// read or set its AutoScrollPosition, and that cast fails for any other parent type.
    /// </summary>
    public class GraphCanvas : UserControl
    {
        /// <summary>
        /// Win32 call that stops painting of the given window while it is locked; passing
        /// IntPtr.Zero unlocks. RefreshLayout locks the canvas while printing and unlocks
        /// otherwise, and the drag-scroll code unlocks and relocks it around each step.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "LockWindowUpdate")]
        private static extern bool LockWindowUpdate(IntPtr hWnd);

        /// <summary>
        /// Used only by ForbidRedraw and AllowRedraw to send WM_SETREDRAW to the canvas handle.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, IntPtr lParam);

        /// <summary>
        /// Static, so one value is shared by every canvas. RefreshLayout and the parameterless
        /// DrawConnectPaths return at once while it is false, so a canvas that turns it off also
        /// stops layout on all other canvases until something sets it back to true.
        /// </summary>
        public static bool EnbaleReflushLayout = true;

        /// <summary>
        /// Client position of the last press with a non-left button. GraphCanvas_MouseMove measures
        /// drag distance from it to decide when to start scrolling the page.
        /// </summary>
        private Point _mouseDownPosition = new Point();

        /// <summary>
        /// Upper clamp for the canvas position while it is dragged or resized. InitPageMoveField
        /// recomputes this and the other three bounds from the current size and the parent's size
        /// before each use.
        /// </summary>
        private int _pageMoveMaxx;
        private int _pageMoveMaxy;

        private int _pageMoveMinx;
        private int _pageMoveMiny;
        /// <summary>
        /// Decides the database type, whether nodes may be added (Student and Unity may not), and
        /// whether selection changes are published to the font tool (Teacher only).
        /// </summary>
        public readonly ClientType ClientType;

        /// <summary>
        /// Margins added around the laid-out tree when RefreshLayout computes _mapSize. All are
        /// fixed at 36 except the left margin, which the constructor replaces with the
        /// DefLeftMargin app setting.
        /// </summary>
        private readonly int _defButtomMargin = 36;

        private readonly int _defLeftMargin = 36;
        /// <summary>
        /// Starting size of the canvas set by the constructor; ResizePageSize replaces it after the
        /// first layout.
        /// </summary>
        private readonly int _defPageHeight = 600;
        private readonly int _defPageWidth = 800;

        private readonly int _defRightMargin = 36;
        private readonly int _defTopMargin = 36;

        /// <summary>
        ///     默认字体
        /// </summary>
        public readonly Font DefaultFont = new Font("宋体", 14, FontStyle.Regular);

        /// <summary>
        /// Set on every mouse press and cleared on release.
        /// </summary>
        private bool _mouseIsDown;
        /// <summary>
        /// Borderless, half-opaque top-level form used as the rubber-band rectangle. It is
        /// positioned in screen coordinates, and closing it only hides it, so the same instance is
        /// reused for every drag.
        /// </summary>
        private Form _rectForm;

        /// <summary>
        /// Backing field of CurrNode, the node the last action targeted. A mouse press on the empty
        /// canvas clears it; loading sets it to the root, and adding a node sets it to the new
        /// node.
        /// </summary>
        private MMBaseNode _currNode;
        /// <summary>
        /// Size of the whole laid-out tree plus the page margins, set by RefreshLayout and read by
        /// ResizePageSize.
        /// </summary>
        private Size _mapSize;

        /// <summary>
        /// Cached layout info for the page control itself, keyed by the control's Name.
        /// GetPageCtrlOrgInfo fills it once and returns the same dictionary afterward.
        /// </summary>
        private Dictionary<string, string> _pageInfo;

        /// <summary>
        ///     使用的是哪种数据库Type（主要是考虑Unity端的访问）
        /// </summary>
        public DatabaseType DatabaseType;

        /// <summary>
        /// Reset by GetImage before each capture; when it is non-empty after drawing, its ids are
        /// passed to PrintMgr under the captured node's id.
        /// </summary>
        private List<string> _childCutIds;

        private string _rootNodeId;
        private Control _container;

        public bool IsMultySelect;

        public PictureBox AddNoteNodeBtn;
        public PictureBox AddNormalNodeBtn;
        /// <summary>
        /// Node whose add buttons are currently shown. Both button click handlers create the new
        /// child under it, and it is null while the buttons are hidden.
        /// </summary>
        private MMBaseNode _MouseEnteredNode;
        /// <summary>
        /// Canvas context menu. It is attached on a non-left press and detached once a drag with
        /// that button has moved more than 5 pixels.
        /// </summary>
        private ContextMenu _context;
        private IContainer components;

        /// <summary>
        /// Builds the canvas for one page, wires its events, menu and helper controls, and adds it
        /// to the container. The canvas stays hidden until LoadData finishes and calls Show.
        /// </summary>
        public GraphCanvas(ClientType clientType, Control container, MapModel mapModel)
        {
            try
            {
                InitializeComponent();
                NodeList = new List<MMBaseNode>();
                SelectNode = new List<MMBaseNode>();
                MapModel = mapModel;
                ClientType = clientType;
                mapModel.ClientType = clientType;
                // AppSettings returns null for a missing key, and Convert.ToInt32 turns null into
                // 0, so without the setting the left margin is 0.
                _defLeftMargin = Convert.ToInt32(ConfigurationManager.AppSettings["DefLeftMargin"]);
                NodeModels = new ObservableCollection<NodeModel>();
                _container = container;
                Size = new Size(_defPageWidth, _defPageHeight);
                UndoMG = new MMUndoManager();
                RotateMgr = new PageRotateMgr(this);
                MoveHelper = new NodeMoveHelpControl(this);
                NodeMoveTipLable = new NodeMoveTipLable(this);
                ImeMode = ImeMode.On;
                // Subscribes EndEditState to the application-wide click event published through
                // the aggregator.
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<Notify.GlobalClickEvent>().Subscribe(EndEditState);
                SendToBack();
                // The selection form, the mouse handlers, the menu and the add buttons are created
                // here, before the canvas is shown, so the mouse handlers can use _rectForm and
                // _context without null checks.
                AddSelectRegionCanvas();
                InitCanvasEvent();
                InitContextMenu();
                InitAddNodeButtons();
                // Must run after ClientType is assigned above, because the database type is chosen
                // from it.
                GetDatabaseByClientType();
                InitScrollToViewHelpCtrl();
                // Keeps the page invisible while it is empty; LoadData shows it after the first
                // layout.
                Hide();
                DragEnter += GraphCanvas_DragEnter;
                DragDrop += GraphCanvas_DragDrop;
                // The canvas adds itself to the container it was given, so callers do not add it
                // again.
                _container.Controls.Add(this);
                // Enables custom, double-buffered painting so OnPaint can draw the connection
                // lines without flicker.
                SetStyle(ControlStyles.UserPaint, true);
                SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                SetStyle(ControlStyles.DoubleBuffer, true);
            }
            catch (Exception e)
            {
                // A failure in any step above skips the remaining steps and is reported as an
                // error message event instead of being thrown, so the caller still receives the
                // object.
                TrackedMessage msg = new TrackedMessage("initial page error！", MessageType.Error, e);
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SendMessageEvent>().Publish(msg);
            }
        }

        /// <summary>
        /// 当界面发生拖拽时，获得鼠标拖拽框选的区域的开始位置坐标，然后一旦鼠标开始按下移动，即可绘制区域。
        /// </summary>
        private Point _setPoint = new Point(0, 0);

        /// <summary>
        /// When true, AddNodeControl opens the text editor of a newly added normal node right away.
        /// </summary>
        public bool IsAddNewNode { get; set; }
        public bool IsOnMoveNode { get; set; }
        /// <summary>
        /// Colour of the connection lines, taken from the skin's lineColor in SetSkinAttribute.
        /// </summary>
        private Color _connetPathLineColor = Color.Black;

        /// <summary>
        /// Gates UpdateMapModelName: while false, the root's text is no longer copied into the page
        /// name or saved.
        /// </summary>
        public bool CanUpdatePageName { get; set; } = true;

        /// <summary>
        /// Flat list of every node control in the tree, root included. UpdateControls, layout
        /// saving and selection all iterate it, so each node control must be in it once for the
        /// page to display and save it.
        /// </summary>
        public List<MMBaseNode> NodeList { get; set; }
        public bool Loaded { get; set; }
        /// <summary>
        /// Node being dragged, set from outside. MouseMoveSender and MouseUpSender forward mouse
        /// events to it before considering preResizeNode.
        /// </summary>
        public MMBaseNode preMoveNode { get; set; }
        public MMBaseNode preResizeNode { get; set; }
        public MMBaseNode currentCutNode { get; set; }

        /// <summary>
        /// Current multi-selection. The rubber band, select-all and mouse-down handlers keep it in
        /// step with each node's IsSelected flag.
        /// </summary>
        public List<MMBaseNode> SelectNode { get; set; }

        /// <summary>
        /// While false, OnPaint skips line drawing. Batch operations turn it off so intermediate
        /// layouts do not paint half-finished lines.
        /// </summary>
        private bool canReDraw = true;

        public bool CanReDraw  
        {
            get { return canReDraw; }
            set { canReDraw = value; }
        }

        /// <summary>
        ///     是不是正在绘制旋转效果
        /// </summary>
        public bool IsOnRotate { get; set; }

        public NodeMoveHelpControl MoveHelper { get; set; }
        private PictureBox ScrollToViewHelpCtrl { get; set; }

        private NodeMoveTipLable NodeMoveTipLable { get; }
        public MMUndoManager UndoMG { get; set; }

        public PageRotateMgr RotateMgr { get; set; }

        /// <summary>
        /// 画布的字体属性
        /// </summary>
        public Font CanvasFont
        {
            // Uses the page's own font when MapModel names one and falls back to DefaultFont
            // otherwise. Each read with a font name creates a new Font object.
            get
            {
                if (MapModel != null && !string.IsNullOrEmpty(MapModel.FontName))
                {
                    return new Font(MapModel.FontName, MapModel.FontSize, (FontStyle)MapModel.FontStyle);
                }
                return DefaultFont;
            }
        }
        private float _rotateRatio = 1.0f;
        /// <summary>
        /// Scale factor for the page. In the PrepareCourse client, setting it rebuilds the whole
        /// page through Reload.
        /// </summary>
        public float RotateRatio
        {
            get
            {
                return _rotateRatio;
            }
            set
            {
                _rotateRatio = value;
                // Other clients only store the value; the page is not rebuilt for them.
                if (ClientType == ClientType.PrepareCourse)
                {
                   Reload(_container);
                }
            }                          
        }
        /// <summary>
        /// Node data the page was loaded from. Reload passes it back to LoadData to rebuild the
        /// controls.
        /// </summary>
        private ObservableCollection<NodeModel> NodeModels { get; set; }

        /// <summary>
        ///     页面的根节点对象
        /// </summary>
        public MMBaseNode RootNode { get; private set; }

        /// <summary>
        ///     页面的布局对象
        /// </summary>
        public BaseLayoutHelper LayoutHelper { get; private set; }

        /// <summary>
        ///     页面的对象对应的领域Model对象，页面的所有属性都保管在类中
        /// </summary>
        public MapModel MapModel { get; private set; }

        /// <summary>
        ///     页面的ID
        /// </summary>
        public string Id
        {
            // Falls back to an empty string before a MapModel is set, so comparisons against
            // another canvas's Id do not throw.
            get
            {
                if (MapModel != null)
                {
                    return MapModel.Identifier;
                }
                return "";
            }
        }


        /// <summary>
        ///     页面的类型，MM和Map
        /// </summary>
        public MMMapType MapType
        {
            // MM is the value returned while no MapModel is set.
            get
            {
                if (MapModel != null)
                {
                    return MapModel.FileType;
                }
                return MMMapType.MM;
            }
        }


        /// <summary>
        ///     如果改变自动重新初始化layouthelper对象
        /// </summary>
        public PageLayoutType LayoutType
        {
            // Reads VERTICAL while no MapModel is set; the setter, by contrast, needs MapModel to
            // be non-null.
            get
            {
                if (MapModel != null)
                {
                    return MapModel.LayoutType;
                }
                return PageLayoutType.VERTICAL;
            }
            set
            {
                // Only a real change swaps the layout helper, so assigning the current type keeps
                // the existing helper and its state.
                if (MapModel.LayoutType != value)
                {
                    MapModel.LayoutType = value;
                    InitLayoutHelper();
                }
            }
        }

        public MMBaseNode CurrNode
        {
            get
            {
                return _currNode;
            }

            set
            {
                _currNode = value;
            }
        }

        /// <summary>
        ///     page的宽-左右margin的值，为可以显示区域的宽
        /// </summary>
        public int MainPageWidth
        {
            // Width left for content after subtracting both side margins. Example: Width 800 with
            // margins 36 and 36 gives 728.
            get { return Width - _defLeftMargin - _defRightMargin; }
        }

        /// <summary>
        /// Gates the cache reset in RefreshCanvas; nothing shown here sets it to false.
        /// </summary>
        private static bool ShouldClear = true;
        private static int i = 0;

        /// <summary>
        /// Returns an empty list instead of null when no tree is loaded.
        /// </summary>
        public List<MMBaseNode> GetAllChildNodes()
        {
            if (RootNode == null)
            {
                return new List<MMBaseNode>();
            }
            return RootNode.GetAllChildNodes();
        }


        private void GraphCanvas_DragDrop(object sender, DragEventArgs e)
        {
            MMBaseNode node = (MMBaseNode)e.Data.GetData(typeof(MMBaseNode));
        }

        /// <summary>
        /// Accepts a drag only when its data carries an MMBaseNode, signalling a move; anything
        /// else gets no drop effect.
        /// </summary>
        private void GraphCanvas_DragEnter(object sender, DragEventArgs e)
        {
            MMBaseNode node = (MMBaseNode)e.Data.GetData(typeof(MMBaseNode));
            if (node != null)
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }
        /// <summary>
        /// Treats Tab and Delete as input keys so they reach the key events instead of being
        /// consumed by WinForms focus navigation.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Tab || keyData == Keys.Delete)
            {
                return true;
            }
            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Acts only when the click event concerns this page. It closes the bar-code form, then
        /// finds the first WPFNormalNode in edit mode and finishes editing it if the click fell
        /// outside it.
        /// </summary>
        private void GetGlobalClick(GraphCanvas obj)
        {
            if (obj.Id == Id)
            {
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<CloseTwoBarCodeForm>().Publish(MousePosition);
                NodeControl.WPFNormalNode editingNode = NodeList.OfType<NodeControl.WPFNormalNode>().FirstOrDefault(p => p.Editing == true);
                if (editingNode != null)
                {
                    // An emptied node gets its default content back before being saved.
                    if (string.IsNullOrEmpty(editingNode.NodeModel.NodeString))
                    {
                        editingNode.SetNodeDefContent();
                    }
                    // The node's bounds are converted to screen coordinates because MousePosition
                    // is in screen coordinates.
                    Point p = editingNode.Parent.PointToScreen(editingNode.Location);
                    Rectangle r = new Rectangle(p, editingNode.Size);
                    if (!r.Contains(MousePosition))
                    {
                        // Editing stays on while the formula web form is visible, so a click in
                        // that form does not close the node's editor.
                        if (!FormulaWebForm.GetInstance().Visible)
                        {
                            editingNode.Editing = false;
                        }
                    }

                    // Text of the level-0 node becomes the page name.
                    if (editingNode.Level == 0)
                    {
                        editingNode.ParentPage.UpdateMapModelName(editingNode.GetContent());
                    }

                    // The editing node's model is saved even when it stays in edit mode.
                    NodeRepository nodeRepository = new NodeRepository(DatabaseType);
                    nodeRepository.SaveToDatabase(editingNode.NodeModel);
                }
            }
        }

        /// <summary>
        ///     添加新节点 Enter
        /// </summary>
        public void AddNodeFromEnter(MMBaseNode first)
        {
            // Enter adds a sibling-style child under the given node. Student and Unity clients
            // cannot add nodes.
            if (ClientType == ClientType.Student || ClientType == ClientType.Unity)
                return;
            MMNodeType type = MMNodeType.SMALL;
            // Type of the new node follows its parent: under ROOT it becomes ROOT_TO_NORMAL, under
            // any other non-note node it becomes SMALL. Notes cannot take children, so a NOTE
            // parent returns here without adding anything.
            if (first.Type == MMNodeType.ROOT)
            {
                type = MMNodeType.ROOT_TO_NORMAL;
            }
            else if (first.Type == MMNodeType.ROOT_TO_NORMAL)
            {
                type = MMNodeType.SMALL;
            }
            if (first.Type==MMNodeType.NOTE)
            {
                return;
            }

            AddNewNodeControl(type, first);
            // Clears the selection border of every node after the add.
            HideAllNodeBorder();
        }

        /// <summary>
        ///     添加标注子节点 shift+Tab
        /// </summary>
        public void AddNodeFromShiftTab(MMBaseNode first)
        {
            // Shift+Tab adds a note under the node. Same client restriction as Enter, and a note
            // node cannot take another note.
            if (ClientType == ClientType.Student || ClientType == ClientType.Unity)
                return;
            if (first.NodeModel?.NodeType == MMNodeType.NOTE)
            {
                return;
            }
            AddNewNodeControl(MMNodeType.NOTE, first);
            HideAllNodeBorder();
        }

        /// <summary>
        ///     进行绘制canvas连接样式
        /// </summary>
        /// <param name="pe"></param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // Lines are drawn before base.OnPaint so the Paint event and child controls are
            // painted over them.
            if (CanReDraw)
            {
                i++;
                pe.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                DrawConnectPaths(pe.Graphics);
                this.DoubleBuffered = true;
            }
            base.OnPaint(pe);
        }

        /// <summary>
        /// Registered as an undoable pair: the action expands all nodes and the undo collapses them
        /// again; CollapseAllNode is the mirror image.
        /// </summary>
        private void ExpandAllNode(object sender, EventArgs e)
        {
            UndoMG.RunAndRegisterUndoAction(() => { ExpandOrCollapseAllNodes(false); },
                () => { ExpandOrCollapseAllNodes(true); });
        }

        private void CollapseAllNode(object sender, EventArgs e)
        {
            UndoMG.RunAndRegisterUndoAction(() => { ExpandOrCollapseAllNodes(true); },
                () => { ExpandOrCollapseAllNodes(false); });
        }


        /// <summary>
        ///     根据标识展开或者收缩所有的子树
        /// </summary>
        /// <param name="collapsed">是否收缩</param>
        public void ExpandOrCollapseAllNodes(bool collapsed)
        {
            // Runs inside HideEditorWithAction, so any open formula editor is closed around the
            // change. Painting is held off while fold states change and layout runs; the lines are
            // drawn once at the end.
            FormulaView.GetInstance().HideEditorWithAction(() =>
            {
                CanReDraw = false;
                RootNode.ChangeAllChildFoldState(collapsed, true);
                // Forced on so RefreshLayout does not return early because some other code left
                // the shared flag off.
                EnbaleReflushLayout = true;
                RefreshLayout();
                UpdateControls();
                CanReDraw = true;
                DrawConnectPaths();
            });
        }

        /// <summary>
        ///     展开所有节点
        /// </summary>
        public void UnfoldAllNode()
        {
            // Same pattern as ExpandOrCollapseAllNodes, but it unfolds through UnfoldAllSubnode
            // and does not reload visible controls or redraw the lines itself.
            FormulaView.GetInstance().HideEditorWithAction(() =>
            {
                CanReDraw = false;
                RootNode.UnfoldAllSubnode();
                EnbaleReflushLayout = true;
                RefreshLayout();
                CanReDraw = true;
            });
        }

        /// <summary>
        /// Clears both the control's and the model's selected flag for every node; SelectNode
        /// itself is left unchanged.
        /// </summary>
        public void HideAllNodeBorder()
        {
            foreach (MMBaseNode node in NodeList)
            {
                node.IsSelected = node.NodeModel.IsSelected = false;
            }
        }

        /// <summary>
        /// 选中所有节点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SelectAllControl(object sender, EventArgs e)
        {
            // Marks every node as selected and makes SelectNode hold exactly the nodes of
            // NodeList: any earlier entries, and those added in the loop, are dropped by the Clear
            // and replaced from the local copy.
            List<MMBaseNode> nodeList = new List<MMBaseNode>();
            foreach (MMBaseNode node in NodeList)
            {
                node.IsSelected = true;
                node.NodeModel.IsSelected = true;
                SelectNode.Add(node);
                nodeList.Add(node);
            }

            SelectNode.Clear();
            SelectNode.AddRange(nodeList);

            // Select-all makes the root the current node.
            CurrNode = RootNode;
            if (ClientType == ClientType.Teacher)
            {
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<EnableFontTool>().Publish(SelectNode);
            }
        }


        /// <summary>
        /// While the canvas has captured the mouse, a left drag resizes the rubber band and updates
        /// the selection, and a drag with another button scrolls the page.
        /// </summary>
        private void GraphCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.Capture == true)
            {
                if (e.Button == MouseButtons.Left)
                {
                    // Signed distances from the screen point where the left button went down to
                    // the current pointer, both in screen coordinates.
                    int x = this.PointToScreen(e.Location).X - _setPoint.X;
                    int y = this.PointToScreen(e.Location).Y - _setPoint.Y;

                    // Puts the band's top-left at the smaller corner in each axis. Example: press
                    // at (500,400), pointer at (450,420) gives x = -50 and y = 20, so the third
                    // branch places the form at (450,400) with size 50×20.
                    if (x >= 0 && y >= 0)
                    {
                        _rectForm.Location = _setPoint;
                    }
                    else if (x >= 0 && y <= 0)
                    {
                        _rectForm.Location = new Point(_setPoint.X, this.PointToScreen(e.Location).Y);
                    }
                    else if (x <= 0 && y >= 0)
                    {
                        _rectForm.Location = new Point(this.PointToScreen(e.Location).X, _setPoint.Y);
                    }
                    else if (x <= 0 && y <= 0)
                    {
                        _rectForm.Location = this.PointToScreen(e.Location);
                    }

                    // Width and height are the absolute distances, so dragging up or left still
                    // gives a positive size.
                    _rectForm.Width = Math.Abs(x);
                    _rectForm.Height = Math.Abs(y);

                    foreach (MMBaseNode node in NodeList)
                    {
                        // Band bounds are converted back to canvas client coordinates so they can
                        // be compared with node Bounds.
                        Rectangle rect = this.RectangleToClient(_rectForm.Bounds);
                        if (rect.IntersectsWith(node.Bounds))
                        {
                            // Selection is recomputed for every node on each move, so nodes leave
                            // the selection again when the band shrinks away from them.
                            node.NodeModel.IsSelected = node.IsSelected = true;
                            if (!SelectNode.Contains(node))
                            {
                                SelectNode.Add(node);
                            }
                        }
                        else
                        {
                            node.NodeModel.IsSelected = node.IsSelected = false;
                            if (SelectNode.Contains(node))
                            {
                                SelectNode.Remove(node);
                            }
                        }
                    }
                    // Only the Teacher client updates the font tool as the selection changes.
                    if (ClientType == ClientType.Teacher)
                    {
                        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<EnableFontTool>()
                            .Publish(SelectNode);
                    }
                }
                else
                {
                    // Non-left drag measures distance in client coordinates from the press point;
                    // movement of up to 5 pixels on both axes is ignored as a click.
                    int x = e.Location.X - _mouseDownPosition.X;
                    int y = e.Location.Y - _mouseDownPosition.Y;
                    if (Math.Abs(x) > 5 || Math.Abs(y) > 5)
                    {
                        // Detaching the context menu means a drag does not end by opening it; the
                        // next non-left press attaches it again.
                        ContextMenu = null;
                        Cursor.Current = Cursors.SizeAll;
                        // Drawing stays locked while printing; otherwise the canvas is unlocked so
                        // it can repaint during the scroll.
                        if (!PrintMgr.IsOnPrint)
                        {
                            LockWindowUpdate(IntPtr.Zero);
                        }
                        // The clamp bounds depend on the current sizes, so they are recomputed
                        // before each step.
                        InitPageMoveField();
                        // Target position is the canvas location shifted by the drag distance and
                        // clamped to the page-move bounds. With bounds from the InitPageMoveField
                        // example (-1000..500), a value of -1200 is clamped to -1000.
                        int pointX = Location.X + x;
                        int pointY = Location.Y + y;
                        if (pointX < _pageMoveMinx)
                        {
                            pointX = _pageMoveMinx;
                        }
                        else if (pointX > _pageMoveMaxx)
                        {
                            pointX = _pageMoveMaxx;
                        }
                        if (pointY < _pageMoveMiny)
                        {
                            pointY = _pageMoveMiny;
                        }
                        else if (pointY > _pageMoveMaxy)
                        {
                            pointY = _pageMoveMaxy;
                        }
                        Point point = new Point(pointX, pointY);
                        ((Panel)Parent).AutoScrollPosition = new Point(-point.X, -point.Y);
                        // Newly visible nodes are loaded with painting held off, then one Refresh
                        // draws the result.
                        CanReDraw = false;
                        UpdateControls();
                        CanReDraw = true;
                        Refresh();
                    }
                    // Relocks window drawing after each move event unless printing, so the canvas
                    // stays locked between moves until the button is released.
                    if (!PrintMgr.IsOnPrint)
                    {
                        LockWindowUpdate(Handle);
                    }
                }
            }
        }

        /// <summary>
        /// Ends a left drag by hiding the band. In the Teacher client every node in SelectNode is
        /// marked selected, and CurrNode ends on the last one in the list.
        /// </summary>
        private void GraphCanvas_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _rectForm.Visible = false;
                _rectForm.Hide();
                if (ClientType == ClientType.Teacher)
                {
                    foreach (MMBaseNode node in SelectNode)
                    {
                        node.IsSelected = true;
                        CurrNode = node;
                    }
                    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<EnableFontTool>().Publish(SelectNode);
                }
            }

            _mouseIsDown = false;
            // Unlocks window drawing that the drag-scroll code locked, unless printing.
            if (!PrintMgr.IsOnPrint)
            {
                LockWindowUpdate(IntPtr.Zero);
            }
            // Focus goes to the parent panel so it keeps receiving keyboard input.
            Parent.Focus();

        }

        /// <summary>
        /// A press on the empty canvas clears the current node and closes the formula editor. A
        /// left press starts a new rubber band from nothing selected; any other button records the
        /// point for drag scrolling.
        /// </summary>
        private void GraphCanvas_MouseDown(object sender, MouseEventArgs e)
        {
            Parent.Focus();
            CurrNode = null;

            FormulaView.GetInstance().HideEditor();
            if (e.Button == MouseButtons.Left)
            {
                // Band starts at zero size at the press point and grows in GraphCanvas_MouseMove.
                _rectForm.Width = 0;
                _rectForm.Height = 0;

                _mouseIsDown = true;

                _rectForm.Show();
                _rectForm.BringToFront();
                // Start point is stored in screen coordinates because the band form is a top-level
                // window.
                _setPoint = this.PointToScreen(e.Location);
                // Iterates over a copy because nodes are removed from SelectNode inside the loop.
                // Application.DoEvents lets pending messages run between nodes.
                foreach (MMBaseNode node in SelectNode.ToArray())
                {
                    node.NodeModel.IsSelected = false;
                    SelectNode.Remove(node);
                    Application.DoEvents();
                    node.IsSelected = false; //去掉其他节点的绘制边框
                }
                // Tells the tool bars that no field is selected and that this page is the font
                // tool's target.
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetMindNetToolFieldEnable>().Publish(false);
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFontToolTargetPage>().Publish(this);

                if (ClientType == ClientType.Teacher)
                {
                    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<EnableFontTool>().Publish(SelectNode);
                }
            }
            else
            {
                _mouseIsDown = true;
                _mouseDownPosition = e.Location;
                ContextMenu = _context;
            }
        }

        private void EndEditState(GraphCanvas obj)
        {

        }

        private void Canvas_MouseEnter(object sender, EventArgs e)
        {
            HideAllNodeAddButton();
        }

        /// <summary>
        /// Menu entries are bound to select-all, refresh, collapse-all and expand-all in that
        /// order.
        /// </summary>
        private void InitContextMenu()
        {
            _context = new ContextMenu();
            _context.MenuItems.Add(Util.CreateMenuItem("全选", SelectAllControl));

            _context.MenuItems.Add(Util.CreateMenuItem("刷新", RefreshCanvas));

            _context.MenuItems.Add(Util.CreateMenuItem("收缩所有节点", CollapseAllNode));
            _context.MenuItems.Add(Util.CreateMenuItem("展开所有节点", ExpandAllNode));
        }

        /// <summary>
        /// Creates the two small buttons shown over a hovered node: one adds a normal child and one
        /// adds a note. Both start hidden and are children of the canvas, so their locations are in
        /// canvas coordinates.
        /// </summary>
        private void InitAddNodeButtons()
        {
            AddNormalNodeBtn = new SkinPictureBox();
            AddNormalNodeBtn.AutoSize = true;
            Image img = Properties.Resources.node_add_new_icon;
            AddNormalNodeBtn.BackgroundImage = img;
            AddNormalNodeBtn.Size = new Size(13, 11);
            AddNormalNodeBtn.BackgroundImageLayout = ImageLayout.Stretch;
            Util.AddToolTip(AddNormalNodeBtn, "新建子节点");
            AddNormalNodeBtn.Hide();
            this.Controls.Add(AddNormalNodeBtn);
            AddNormalNodeBtn.Parent = this;
            // In PrepareCourse the normal-node button is reduced to zero size, hidden, and given
            // no click handler, so it cannot add nodes there.
            if (ClientType == ClientType.PrepareCourse)
            {
                AddNormalNodeBtn.Width = AddNormalNodeBtn.Height = 0;
                AddNormalNodeBtn.Visible = false;
            }
            else
            {
                AddNormalNodeBtn.MouseClick += AddNormalNodeBtn_MouseClick;
            }            
            AddNoteNodeBtn = new SkinPictureBox();
            AddNoteNodeBtn.AutoSize = true;
            Image img2 = Properties.Resources.node_note_icon;
            AddNoteNodeBtn.BackgroundImage = img2;
            AddNoteNodeBtn.Size = new Size(13, 11);
            AddNoteNodeBtn.BackgroundImageLayout = ImageLayout.Stretch;
            AddNoteNodeBtn.Hide();
            Util.AddToolTip(AddNoteNodeBtn, "新建标注子节点");
            this.Controls.Add(AddNoteNodeBtn);
            AddNoteNodeBtn.Parent = this;
            // The note button gets its click handler in every client; UpdateNodeAddBtnState keeps
            // both buttons hidden for Unity, Student and PrepareCourse.
            AddNoteNodeBtn.MouseClick += AddNoteNodeBtn_MouseClick;
        }

        /// <summary>
        /// Adds a child under the node whose buttons are showing; clicks while no node is recorded
        /// do nothing.
        /// </summary>
        public void AddNormalNodeBtn_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && _MouseEnteredNode != null)
            {
                AddNewNodeControl(MMNodeType.SMALL, _MouseEnteredNode);
            }
        }

        protected void AddNoteNodeBtn_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && _MouseEnteredNode != null)
            {
                AddNewNodeControl(MMNodeType.NOTE, _MouseEnteredNode);
            }
        }

        private void InitCanvasEvent()
        {
            this.MouseEnter += Canvas_MouseEnter;
            this.MouseDown += GraphCanvas_MouseDown;
            this.MouseUp += GraphCanvas_MouseUp;
            this.MouseMove += GraphCanvas_MouseMove;
        }

        /// <summary>
        /// Teacher uses MySql, Unity SQLite, Student read-only SQLite. Any other client, such as
        /// PrepareCourse, keeps the field's default value.
        /// </summary>
        private void GetDatabaseByClientType()
        {
            switch (ClientType)
            {
                default:
                    break;
                case ClientType.Teacher:
                    DatabaseType = DatabaseType.MySql;
                    break;
                case ClientType.Unity:
                    DatabaseType = DatabaseType.SQLite;
                    break;
                case ClientType.Student:
                    DatabaseType = DatabaseType.SQLite_ReadOnly;
                    break;
            }
        }

        /// <summary>
        /// Creates the selection band as a separate borderless form, so it can be drawn above the
        /// node controls.
        /// </summary>
        private void AddSelectRegionCanvas()
        {
            _rectForm = new Form();
            _rectForm.ShowInTaskbar = false;
            // Closing is cancelled and turned into Hide so the single band instance can be shown
            // again on the next drag.
            _rectForm.FormClosing += (object sender, FormClosingEventArgs args) =>
            {
                args.Cancel = true;
                _rectForm.Hide();
                _rectForm.VisibleChanged += _rectForm_VisibleChanged;
            };

            // Half-transparent dark grey, so the nodes under the band stay visible.
            _rectForm.FormBorderStyle = FormBorderStyle.None;
            _rectForm.BackColor = Color.DarkGray;
            _rectForm.Opacity = 0.5;
            _rectForm.Location = new Point(0, 0);
            _rectForm.Hide();
        }

        private void _rectForm_VisibleChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Resets cached size and location to (0,0) for the node and, recursively, all its
        /// children, so the next layout recomputes them from content.
        /// </summary>
        private void ClearAllNodesCacheInfo(MMBaseNode node)
        {
            node.NodeModel.NodeSize = new KeyValuePair<int, int>(0, 0);
            node.NodeModel.NodeLocation = new KeyValuePair<int, int>(0, 0);
            foreach (MMBaseNode child in node.Childs)
            {
                ClearAllNodesCacheInfo(child);
            }
        }

        /// <summary>
        ///     恢复原貌
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshCanvas(object sender, EventArgs e)
        {
            // Clears every cached size and location from the root down, then lays out and repaints
            // the whole page.
            if (ShouldClear)
            {
                ClearAllNodesCacheInfo(RootNode);
            }

            RefreshLayout();
            Refresh();
        }

        /// <summary>
        ///     获得当前页面的完整截图
        /// </summary>
        /// <returns></returns>
        public Bitmap GetImage(MMBaseNode node)
        {
            // Clears the cut list and records the root id before drawing.
            _childCutIds = new List<string>();
            _rootNodeId = node.Id;
            // Bitmap is the size of the whole canvas; only the clip rectangle of the node's tree
            // is kept in the returned copy and the full bitmap is disposed.
            Rectangle rect = node.GetNodeTreeClipSize();
            Bitmap bmp = new Bitmap(Width, Height);
            DrawToBitmap(bmp, new Rectangle(0, 0, Width, Height));
            if (_childCutIds.Count != 0)
            {
                PrintMgr.GetInstance().AddChildCutNodeIds(node.Id, _childCutIds);
            }
            Bitmap retBmp = bmp.Clone(rect, System.Drawing.Imaging.PixelFormat.Undefined);
            bmp.Dispose();
            return retBmp;
        }

        public Bitmap GetCapture(MMBaseNode node)
        {
            // Draws only the node's tree into a bitmap sized to its clip rectangle. The
            // rectangle's X and Y are passed as offsets so that drawing starts at the bitmap's
            // origin instead of the canvas position.
            Rectangle rect = node.GetNodeTreeClipSize();
            int x = rect.X;
            int y = rect.Y;
            int width = rect.Width;
            int height = rect.Height;
            Bitmap cap = new Bitmap(width, height);

            Graphics gCap = Graphics.FromImage(cap);
            // Background is filled with the canvas colour first, so areas not covered by nodes or
            // lines match the page.
            gCap.Clear(BackColor);
            node.DrawCapture(this, gCap, x, y);
            DrawConnectPaths(gCap, node, x, y);
            gCap.Dispose();
            return cap;
        }

        /// <summary>
        ///     绘制节点控件
        /// </summary>
        /// <param name="g"></param>
        /// <param name="node"></param>
        /// <param name="clip"></param>
        private void DrawNodeControl(Graphics g, MMBaseNode node, Rectangle clip)
        {
            // Draws a WPFNormalNode's image at its location and recurses into its children while
            // it is unfolded. Other node types are not drawn, and their subtrees are skipped.
            if (node == null)
            {
                return;
            }

            if (node is NodeControl.WPFNormalNode)
            {
                NodeControl.WPFNormalNode spaceNode = (WPFNormalNode)node;
                int x = spaceNode.Location.X;
                int y = spaceNode.Location.Y;
                //绘制节点
                Image nodeImage = spaceNode.GetImage();

                g.DrawImage(nodeImage, new Point(x, y));

                if (spaceNode.HasChildNode && !spaceNode.Folded)
                {
                    foreach (
                        MMBaseNode innerNode in spaceNode.Childs)
                    {
                        DrawNodeControl(g, innerNode, clip);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the layout helper that matches MapModel.LayoutType. Any other value leaves the
        /// current helper in place.
        /// </summary>
        private void InitLayoutHelper()
        {
            switch (MapModel.LayoutType)
            {
                default:
                    break;
                case PageLayoutType.VERTICAL:
                    LayoutHelper = new VerticalLayoutHelper();
                    break;
                case PageLayoutType.HORIZONTAL:
                    LayoutHelper = new HorizentalLayoutHelper();
                    break;
                case PageLayoutType.CLASSICAL:
                    LayoutHelper = new ClassicalLayoutHelper();
                    break;
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="codingNodes">页面存储的数据</param>
        /// <param name="mapModel"></param>
        public async void LoadData(ObservableCollection<NodeModel> codingNodes, MapModel mapModel)
        {
                // Painting and layout are held off while the tree is built. EnbaleReflushLayout is
                // switched back on only after every node is created and loaded.
                CanReDraw = false;
                EnbaleReflushLayout = false;
                MapModel = mapModel;
                Name = mapModel.Identifier;
                //加载皮肤相关信息
                mapModel.SkinModel = GetSkinMode();
                SetSkinAttribute(mapModel.SkinModel);
                // Stored page colour overrides the skin background; an empty string keeps the skin
                // colour.
                if (!string.IsNullOrEmpty(MapModel.BackColor))
                {
                    BackColor = ColorUtil.HexToColor(MapModel.BackColor);
                }


                NodeModels = codingNodes;
                //根据布局类型使不同的领域模型来确定该使用哪个的布局模式以及子节点相对父节点的偏移模型
                InitLayoutHelper();
                MapRepository mapRepository = new MapRepository(DatabaseType);
                //节点访问mapRepository（curReponsitory）的模型数据
                NodeRepository nodeRepository = new NodeRepository(DatabaseType);
                NodeModel rootNodeModel = null;
                // Teacher pages use the model tree already attached to MapModel, and query the
                // database for it only when none is attached. Other clients take the entry without
                // a parent identifier as root and then use MapModel's node list.
                if (ClientType == ClientType.Teacher)
                {
                    rootNodeModel = MapModel.RootNodeModel;
                    if (rootNodeModel == null) //只有第一次加载时会（页面第一次加载和从网页端接收云端数据时）
                    {
                        // The database query runs on a worker thread. Because the method is async
                        // void, its caller continues at this point while the query runs, and the
                        // rest of the method resumes later on the UI thread.
                        rootNodeModel = await Task.Run(() => mapRepository.CreateNodeTreeFromDB(mapModel.RootNodeIdentifier, mapModel));
                    }
                }
                else
                {
                    rootNodeModel =
                        codingNodes.FirstOrDefault(p => string.IsNullOrEmpty(p.ParentIdentifier));
                    NodeModels = MapModel.NodeModels;
                }

                // Splits the root's children into left and right groups and checks child models
                // before directions are assigned and controls are created.
                nodeRepository.ConfigLeftAndRightModel(rootNodeModel);
                nodeRepository.ValidateChildModel(rootNodeModel);
                // Directions are read from mapModel.RootNodeModel, so they are assigned on the
                // tree attached to the page model.
                UpdateNodesDirection(mapModel);
                // Builds the control tree from the root model. RootNode is set only if it is still
                // null, so a new root is taken only after Reload or a fresh canvas cleared it.
                LoadNodeCtrl(rootNodeModel, null);
                // Nodes without a stored size are measured from their loaded content, so every
                // node is loaded before the first layout.
                LoadAllNodes2Canvas();
                // Loaded must be true before UpdateControls does anything; it returns early while
                // this flag is false.
                Loaded = true;
                SetStyle(ControlStyles.UserPaint, false);

                EnbaleReflushLayout = true;

                RefreshLayout();

                // The page becomes visible only after the first full layout.
                Show();
                UpdateControls();
                SetStyle(ControlStyles.UserPaint, true);

        }

        /// <summary>
        /// Frees node images and then forces a garbage collection; ReloadImage brings the images
        /// back.
        /// </summary>
        public void UnloadImage()
        {
            if (RootNode != null)
            {
                RootNode.UnloadImage();
            }
            GC.Collect();
        }

        public void ReloadImage()
        {
            if (RootNode != null)
            {
                RootNode.ReloadImage();
            }
        }

        /// <summary>
        /// 返回页面在平台下的偏移
        /// </summary>
        /// <returns></returns>
        public Point GetPageOffsetPosition()
        {
            // AutoScrollPosition reports negative values as the content scrolls, so negating it
            // gives the scroll offset as positive numbers. Example: (-200,-100) becomes (200,100).
            int x = -((Panel)Parent).AutoScrollPosition.X;
            int y = -((Panel)Parent).AutoScrollPosition.Y;
            return new Point(x, y);
        }

        /// <summary>
        /// 更新页面偏移值
        /// </summary>
        /// <param name="offset"></param>
        public void UpdatePageOffset(Point offset)
        {
            ((Panel)Parent).AutoScrollPosition = new Point(offset.X, offset.Y);
        }

        /// <summary>
        ///     当单一页面存在较大数量的节点时，只加载在滚动位置能见的节点。而后面滚动到该节点时再加载。
        ///     达到类似预处理的效果，限制了总体能见节点数量的同时防止诡异的节点消失情况，可有效降低内存消耗。
        ///     输入：滚动偏移量、可见节点
        ///     获取：当前滚动位置可见的节点
        /// </summary>
        public void UpdateControls()
        {
            // Shows only the nodes that overlap the parent's visible area. Each one is loaded the
            // first time it is seen and added to Controls if it has no parent yet. Nothing happens
            // before LoadData sets Loaded, or while the canvas has no parent.
            if (!Loaded)
            {
                return;
            }

            if (Parent == null)
            {
                return;
            }

            // Painting is turned off during the pass and restored to the caller's value at the
            // end, not simply set to true.
            bool temp = CanReDraw;
            CanReDraw = false;

            // Visible area starts at the negated scroll position and is as wide and high as the
            // parent control.
            int offsetX = -((Panel)Parent).AutoScrollPosition.X;
            int offsetY = -((Panel)Parent).AutoScrollPosition.Y;

            //考虑父容器面板发生变化的情况。宽高可能非滚动条的200
            Size size = this.Parent.Size;


            foreach (MMBaseNode node in NodeList)
            {
                int width = node.Size.Width;
                int height = node.Size.Height;
                
                    // A node placed at exactly (0,0) is skipped, so it is neither loaded nor added
                    // here.
                    if (node.Location.X == 0)
                { 
                    if (node.Location.Y == 0)
                    {
                        continue;
                    }
                }

                int offset = 0;
                // Overlap test with the view rectangle on both axes, with offset fixed at 0.
                // Example: view from (200,100) with parent size 800×600; a node at (1100,50), 100
                // wide, fails because 1100 > 200 + 800.
                if (node.Location.X + width + offset >= offsetX)
                {
                    if (node.Location.Y + height + offset >= offsetY)
                    {
                        if (node.Location.X <= offsetX + size.Width + offset)
                        {
                            if (node.Location.Y <= offsetY + size.Height + offset)
                            {
                                if (!node.IsLoaded)
                                {
                                    if (node is NodeControl.WPFNormalNode)
                                    {
                                        (node as NodeControl.WPFNormalNode)
                                            .Load();
                                    }
                                    else if (node is MMImageNode)
                                    {
                                        ((MMImageNode)node).LoadImage(true);
                                    }

                                    node.IsLoaded = true;
                                }

                                // Controls are never removed here, so nodes that scroll out of
                                // view stay on the canvas once added.
                                if (node.Parent == null)
                                {
                                    Controls.Add(node);
                                }
                            }
                        }
                    }
                }
            }
            CanReDraw = temp;
        }

        /// <summary>
        /// 默认电脑性能良好，可以一次性加载页面内的所有内容，不考虑性能问题。
        /// 手动加载所有节点
        /// </summary>
        public void LoadAllNodes2Canvas()
        {
            // Same loading and adding as UpdateControls, but without the visibility test, so every
            // node in NodeList is loaded and placed on the canvas. The wait cursor is shown for
            // the duration.
            Cursor = Cursors.WaitCursor;

            foreach (MMBaseNode node in NodeList)
            {
                if (!node.IsLoaded)
                {
                    if (node is NodeControl.WPFNormalNode)
                    {
                        (node as NodeControl.WPFNormalNode)
                            .Load();
                    }
                    else if (node is MMImageNode)
                    {
                        ((MMImageNode)node).LoadImage(true);
                    }

                    node.IsLoaded = true;
                }

                if (node.Parent == null)
                {
                    Controls.Add(node);
                }
            }
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// 启用或者禁止一些管理节点的方法，如更新管理能见节点的方法
        /// </summary>
        /// <param name="enable"></param>
        public void EnableLayout(bool enable)
        {
            // Only toggles UserPaint; layout and the redraw flags are not changed.
            SetStyle(ControlStyles.UserPaint, enable);
        }

        /// <summary>
        /// </summary>
        /// <param name="mMBaseNode"></param>
        private void UpdateNodeNotifyRelation(MMBaseNode mMBaseNode)
        {
            // Removing each handler before adding it keeps one subscription even when this runs
            // several times for the same node, as LoadNodeControl and AddNodeControl both call it.
            NodeModel mMnodeModel = mMBaseNode.NodeModel;
            mMnodeModel.PropertyChanged -= NodeModel_PropertyChanged;
            mMnodeModel.PropertyChanged += NodeModel_PropertyChanged;
            mMBaseNode.OnNeedUpdateAddNodeBtnState -= UpdateNodeAddBtnState;
            mMBaseNode.OnNeedUpdateAddNodeBtnState += UpdateNodeAddBtnState;
        }

        /// <summary>
        /// Shows or hides the two add buttons for a hovered node and records that node for the
        /// click handlers. Unity, Student and PrepareCourse always take the hide branch.
        /// </summary>
        private void UpdateNodeAddBtnState(MMBaseNode mMBaseNode, bool show)
        {
            if (ClientType == ClientType.Unity || ClientType == ClientType.Student || ClientType == ClientType.PrepareCourse)
            {
                show = false;
            }
            if (show)
            {
                // Note nodes get no buttons, and this return leaves any currently shown buttons as
                // they are.
                if (mMBaseNode.NodeModel?.NodeType == MMNodeType.NOTE) //标注节点不可以增加标注节点
                {
                    return;
                }

                // Places the note button at the bottom-left and the normal button at the
                // bottom-right of the node content. Example: content at (100,50), 120×40 puts the
                // note button at (102,88) and the normal button at (202,88).
                int addBtnWidth = 13;
                int nodeContentX = mMBaseNode.GetContentX();
                int nodeContentY = mMBaseNode.GetContentY();
                int nodeContentWidth = mMBaseNode.GetContentWidth();
                int nodeContentHeight = mMBaseNode.GetContentHeight();
                // Image nodes have their content height reduced by 14 before placement, which
                // moves both buttons up by 14 pixels.
                if (mMBaseNode is MMImageNode) {
                    nodeContentHeight -= 14;
                 }

                Point noteBtnLocation = new Point(nodeContentX + 2, nodeContentY + nodeContentHeight - 2);
                Point normalBtnLocation = new Point(nodeContentX + nodeContentWidth - addBtnWidth - 5,
                    nodeContentY + nodeContentHeight - 2);
                AddNoteNodeBtn.Location = noteBtnLocation;
                AddNormalNodeBtn.Location = normalBtnLocation;

                // When both buttons are already visible, they are only moved; _MouseEnteredNode
                // keeps its previous value.
                if (AddNoteNodeBtn.Visible && AddNormalNodeBtn.Visible)
                {
                    return;
                }

                _MouseEnteredNode = mMBaseNode;
                AddNoteNodeBtn.Show();
                AddNormalNodeBtn.Show();
                AddNormalNodeBtn.BringToFront();
                AddNoteNodeBtn.BringToFront();
            }
            else
            {
                _MouseEnteredNode = null;
                AddNoteNodeBtn.Hide();
                AddNormalNodeBtn.Hide();
            }
        }

        /// <summary>
        /// Re-places the buttons for the hovered node, for instance after it moved. The current
        /// visibility of the note button is passed as the show flag.
        /// </summary>
        public void AddNodeBtnLocationRefresh()
        {
            if (_MouseEnteredNode != null && _MouseEnteredNode!=null)
            {
                UpdateNodeAddBtnState(_MouseEnteredNode, AddNoteNodeBtn.Visible);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NodeModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When a node model gets a new parent, it takes the parent's direction, passes it down
            // its subtree, and its visible subtree is laid out again from its current location.
            switch (e.PropertyName)
            {
                case "ParentNodeModel":
                    NodeModel nodeModel = sender as NodeModel;
                    if (nodeModel != null && nodeModel.ParentNodeModel != null)
                    {
                        nodeModel.NodeDirection = nodeModel.ParentNodeModel.NodeDirection;
                        UpdateSubNodesDirection(nodeModel);
                        MMBaseNode nodeView = FindNodeView(nodeModel);
                        if (nodeView != null)
                        {
                            RefreshPartLayout(nodeView);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Linear search by identifier through NodeList; returns null when the model has no
        /// control.
        /// </summary>
        private MMBaseNode FindNodeView(NodeModel nodeModel)
        {
            return NodeList.FirstOrDefault(p => p.NodeModel.Identifier == nodeModel.Identifier);
        }

        /// <summary>
        ///     调整子方向，根据父节点
        /// </summary>
        /// <param name="mapModel"></param>
        private void UpdateNodesDirection(MapModel mapModel)
        {
            // Root children in the left group and their descendants get LEFT, and those in the
            // right group get RIGHT. The root's own direction is not changed.
            NodeModel rootNodeModel = mapModel.RootNodeModel;
            foreach (NodeModel nodeModel in rootNodeModel.LeftNodeModels)
            {
                nodeModel.NodeDirection = MMNodeDirection.LEFT;
                UpdateSubNodesDirection(nodeModel);
               
            }
            foreach (NodeModel nodeModel in rootNodeModel.RightNodeModels)
            {
                nodeModel.NodeDirection = MMNodeDirection.RIGHT;
                UpdateSubNodesDirection(nodeModel);
            }
            
        }

        /// <summary>
        ///     调整子节点方向
        /// </summary>
        /// <param name="nodeModel"></param>
        private void UpdateSubNodesDirection(NodeModel nodeModel)
        {
            // Copies the node's direction to every descendant, depth first.
            foreach (NodeModel sub in nodeModel.SubNodeModels)
            {
                sub.NodeDirection = nodeModel.NodeDirection;
                UpdateSubNodesDirection(sub);
            }
        }

        private void PrintNodeViewSize(MMBaseNode mMBaseNode)
        {
            if (mMBaseNode.Childs.Count > 0)
            {
                foreach (MMBaseNode child in mMBaseNode.Childs)
                {
                    PrintNodeViewSize(child);
                }
            }
        }

        /// <summary>
        ///     根据加载出的节点Model创建界面的节点
        /// </summary>
        /// <param name="nodeModel">节点Model</param>
        /// <param name="parentNode">父节点</param>
        private void LoadNodeCtrl(NodeModel nodeModel, MMBaseNode parentNode)
        {
            // Creates the control for a model and then its children recursively, so each child is
            // attached to an already created parent. A model whose control cannot be created is
            // skipped together with its whole subtree.
            MMBaseNode node = CreateNode(nodeModel, parentNode);
            if (node == null)
            {
                return;
            }
            // First node created while RootNode is null becomes the root and the current node.
            RootNode = RootNode ?? node;
            if (RootNode == node)
            {
                CurrNode = node;
            }
            // Node goes into NodeList before its children exist, so each node is added exactly
            // once during loading.
            AddNodeControlToTree(node);
            if (nodeModel.SubNodeModels.Count != 0)
            {
                foreach (NodeModel sub in nodeModel.SubNodeModels)
                {
                    LoadNodeCtrl(sub, node);
                }
            }
            // Fold states are configured once, on the root, after the whole tree below it exists.
            if (node == RootNode)
            {
                node.configAllFoldState();
            }
            UpdateNodeNotifyRelation(node);
            // Published once for every node created, not only at the end of loading.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<CloseLoading>().Publish(true);
        }

        /// <summary>
        ///     创建节点，根据节点类型创建不同的实现类
        /// </summary>
        /// <param name="nodeModel"></param>
        /// <param name="parentNode"></param>
        /// <returns></returns>
        private MMBaseNode CreateNode(NodeModel nodeModel, MMBaseNode parentNode)
        {
            // Image models get MMImageNode, and every other type gets WPFNormalNode. A constructor
            // exception is reported as an error message and yields null.
            MMBaseNode node = null;
            try
            {
                if (nodeModel.NodeType == MMNodeType.IMAGE)
                {
                    node = new MMImageNode(nodeModel, this, parentNode);
                }
                else
                {
                    node = new WPFNormalNode(nodeModel, this, parentNode);
                }
            }
            catch (Exception e)
            {
                TrackedMessage msg = new TrackedMessage("创建节点时出错！", MessageType.Error, e);
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SendMessageEvent>().Publish(msg);
            }
            return node;
        }

        /// <summary>
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nodeIndex">当用户选择了一个空位置下，需要重新指定插入位置</param>

        private void AddNodeControlToTree(MMBaseNode node)
        {
            AddNodeControlToTree(node, null);
        }

        /// <summary>
        /// Attaches the node to its parent at the given index (null when not chosen) and adds it
        /// and all its current descendants to NodeList. A node without a ParentNode is only added
        /// to the list.
        /// </summary>
        private void AddNodeControlToTree(MMBaseNode node, NodeIndex nodeIndex)
        {
            if (node.ParentNode != null)
            {
                node.ParentNode.AddChildNode(node, nodeIndex);
            }

            AddAllNodeToNodeList(node);
        }

        /// <summary>
        /// Depth-first, parent before children.
        /// </summary>
        private void AddAllNodeToNodeList(MMBaseNode node)
        {
            NodeList.Add(node);
            foreach (MMBaseNode child in node.Childs)
            {
                AddAllNodeToNodeList(child);
            }
        }

        /// <summary>
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetPageCtrlOrgInfo()
        {
            // Built on first use and reused while it has entries, so later size changes of the
            // canvas are not reflected in it.
            if (_pageInfo != null && _pageInfo.Count != 0)
            {
                return _pageInfo;
            }
            _pageInfo = new Dictionary<string, string>();
            //加载的时候将其自身大小等信息和上下文位置信息保存起来
            String pageInfoStr = Util.GetCtrlInfoStr(this, null);
            //添加自己（降低查找次数）
            _pageInfo.Add(Name, pageInfoStr);

            return _pageInfo;
        }

        /// <summary>
        /// Invisible, transparent helper control added to the canvas at start-up.
        /// </summary>
        private void InitScrollToViewHelpCtrl()
        {
            ScrollToViewHelpCtrl = new PictureBox
            {
                Visible = false,
                BackColor = Color.Transparent
            };
            Controls.Add(ScrollToViewHelpCtrl);
        }

        public void LoadPageCtrlOrgInfo()
        {
            RefreshPageCtrlOrgInfo();
        }

        /// <summary>
        /// Records the page's info and each node control's current info in the rotate manager under
        /// their ids.
        /// </summary>
        public void RefreshPageCtrlOrgInfo()
        {
            RotateMgr.AddInfo(Id, GetPageCtrlOrgInfo());
            foreach (MMBaseNode node in Controls.OfType<MMBaseNode>())
            {
                RotateMgr.AddInfo(node.Id, node.RecordOrgCtrlInfo());
            }
        }

        /// <summary>
        /// Delegates the search by id to the root; returns null when no tree is loaded.
        /// </summary>
        public MMBaseNode SelectNodeControl(string id)
        {
            return RootNode?.SelectChild(id);
        }

        /// <summary>
        /// Rebuilds the page from the stored node data. Node controls are removed from the canvas
        /// and the list, and the root is reset so LoadNodeCtrl can take the first new node as root.
        /// </summary>
        private void Reload(Control container)
        {
            // Only the node controls go; the add buttons and helper controls stay. The tree is
            // rebuilt from a new root.
            foreach (MMBaseNode node in NodeList)
            {
                Controls.Remove(node);
            }
            NodeList.Clear();
            RootNode = null;
            // Canvas surface is cleared to the background colour so no old lines remain before the
            // reload.
            using (Graphics graphics = CreateGraphics())
            {
                graphics.Clear(BackColor);
            }
            // LoadData is async void; when it awaits the database query, the next line runs before
            // loading has finished.
            LoadData(NodeModels, MapModel);
            container.BackColor = this.BackColor;
        }

        /// <summary>
        /// Maps the layout type to the name passed to the skin code. Any type other than CLASSICAL
        /// or HORIZONTAL gives "VertiLayout".
        /// </summary>
        public string GetLayoutName()
        {
            string layoutName = "VertiLayout";
            if (LayoutType == PageLayoutType.CLASSICAL)
            {
                layoutName = "ClassicalLayout";
            }
            else if (LayoutType == PageLayoutType.HORIZONTAL)
            {
                layoutName = "HoriLayout";
            }
            else if (LayoutType == PageLayoutType.VERTICAL)
            {
                layoutName = "VertiLayout";
            }
            return layoutName;
        }

        /// <summary>
        /// Computes the clamp bounds for the canvas position from its size and the parent's.
        /// Example: canvas 1500×1000 in a 1000×600 parent gives x from -1000 to 500 and y from -600
        /// to 300.
        /// </summary>
        private void InitPageMoveField()
        {
            if (Parent != null)
            {
                _pageMoveMinx = -Math.Abs(Width - Parent.Width / 2);
                _pageMoveMaxx = Parent.Width / 2;
                _pageMoveMiny = -Math.Abs(Height - Parent.Height * 2 / 3);
                _pageMoveMaxy = Parent.Height / 2;
            }
        }

        /// <summary>
        /// Captures the whole tree starting at the root.
        /// </summary>
        public Bitmap GetImage()
        {
            return GetImage(RootNode);
        }

        /// <summary>
        /// </summary>
        /// <param name="type">节点类型</param>
        /// <param name="parentNode"></param>
        public void AddNewNodeControl(MMNodeType type, MMBaseNode parentNode)
        {
            // Builds a new node model with the default font and creates its control under
            // parentNode. The actual attach, save and layout happen in AddNodeControl, run through
            // the undo manager so the add can be undone by DeleteNode.
            EnbaleReflushLayout = false;
            CanReDraw = false;

            NodeModel model = new NodeModel();
            model.NodeType = type;
            model.MapModel = MapModel;
            model.MapIdentifier = MapModel.Identifier;
            // Font values come from DefaultFont before Util.SetNodeFontInfo adjusts the model.
            model.SetFont(DefaultFont.Name, (int)DefaultFont.Size,(int)DefaultFont.Style);
            Util.SetNodeFontInfo(model);
            if (type == MMNodeType.NOTE)
            {
                model.Alignment = MMTextAlignment.BaseRight;
            }

            // Directions are refreshed from the page's root model before the new node is created.
            UpdateNodesDirection(MapModel);
            // Parent is unfolded so the new child will be visible.
            parentNode.ChangeMyFoldState(false, true);
            WPFNormalNode node = new WPFNormalNode(model, this, parentNode);
            node.Load();
            node.IsLoaded = true;
            // Parent's inner layout is refreshed only when it is a WPFNormalNode.
            if (node.ParentNode != null && node.ParentNode is NodeControl.WPFNormalNode)
            {
                (node.ParentNode as NodeControl.WPFNormalNode)?.RefreshInnerLayout();
            }
            // New node becomes current and its editor opens through ShowEditorWithCheck.
            CurrNode = node;
            if (CurrNode is NodeControl.WPFNormalNode)
            {
                ((NodeControl.WPFNormalNode)CurrNode).ShowEditorWithCheck();
            }
            // Layout is re-enabled before the undoable add, so the RefreshLayout inside
            // AddNodeControl runs.
            EnbaleReflushLayout = true;
            UndoMG.RunAndRegisterUndoAction(() => { AddNodeControl(node); },
                () => { DeleteNode(node); });
            CanReDraw = true;
            Refresh();
        }

        /// <summary>
        /// </summary>
        /// <param name="parentNode"></param>
        public void AddImageNodeControl(MMBaseNode parentNode, string imageFilePath)
        {
            // Adds an image child loaded from a file. An empty path or a file the node cannot load
            // shows a message box and adds nothing; other exceptions are reported as error events.
            try
            {
                if (string.IsNullOrEmpty(imageFilePath))
                {
                    MessageBox.Show("图片文件路径有误，请核对后重新添加！");
                    return;
                }
                NodeModel model = new NodeModel();
                model.NodeType = MMNodeType.IMAGE;

                // CanSaveImage is set so this node's image may be stored.
                MMImageNode node = new MMImageNode(model, this, parentNode);
                node.CanSaveImage = true;
                if (!node.LoadImageFromPath(imageFilePath))
                {
                    MessageBox.Show("文件格式异常，请核对后重新添加！");
                    return;
                }
                UndoMG.RunAndRegisterUndoAction(() => { AddNodeControl(node); },
                    () => { DeleteNode(node); });
            }
            catch (Exception e)
            {
                TrackedMessage msg = new TrackedMessage("创建图片节点时出错！", MessageType.Error, e);
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SendMessageEvent>().Publish(msg);
            }
        }

        /// <summary>
        ///     复制和粘贴图片节点
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="image"></param>
        public void AddImageNodeControl(MMBaseNode parentNode, Image image)
        {
            try
            {
                if (image == null)
                {
                    MessageBox.Show("文件格式异常，请核对后重新添加！");
                    return;
                }
                NodeModel model = new NodeModel();
                model.NodeType = MMNodeType.IMAGE;
                
                MMImageNode node = new MMImageNode(model, this, parentNode);
                node.CanSaveImage = true;
                node.LoadImageFromImage(image);
                UndoMG.RunAndRegisterUndoAction(() => { AddNodeControl(node); },
                    () => { DeleteNode(node); });
            }
            catch (Exception e)
            {
                TrackedMessage msg = new TrackedMessage("创建图片节点时出错！", MessageType.Error, e);
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SendMessageEvent>().Publish(msg);
            }
        }

        /// <summary>
        /// Like the Image overload, but the null test uses GeneralUtil.IsNull and CanSaveImage is
        /// not set on the new node.
        /// </summary>
        public void AddImageNodeControlFromImage(MMBaseNode parentNode, Image image)
        {
            try
            {
                if (GeneralUtil.IsNull(image))
                {
                    MessageBox.Show("图片文件有误，请核对后重新添加！");
                    return;
                }
                NodeModel model = new NodeModel { NodeType = MMNodeType.IMAGE };
                MMImageNode node = new MMImageNode(model, this, parentNode);
                node.LoadImageFromImage(image);
                UndoMG.RunAndRegisterUndoAction(() => { AddNodeControl(node); },
                    () => { DeleteNode(node); });
            }
            catch (Exception e)
            {
                TrackedMessage msg = new TrackedMessage("创建图片节点时出错！", MessageType.Error, e);
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SendMessageEvent>().Publish(msg);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="nodeModel"></param>
        /// <param name="parentNode"></param>
        public void LoadNodeControl(NodeModel nodeModel, MMBaseNode parentNode)
        {
            // Same recursive build as LoadNodeCtrl, but each control is also put on the canvas
            // immediately. No CurrNode is set and no loading-closed event is published.
            MMBaseNode node = CreateNode(nodeModel, parentNode);
            if (node == null)
            {
                return;
            }
            // The cast means a first node that is not a WPFNormalNode throws here.
            RootNode = RootNode ?? (RootNode = (WPFNormalNode)node);
            AddNodeControlToTree(node);
            AddNodeControlToPictureBox(node);
            if (nodeModel.SubNodeModels.Count != 0)
            {
                foreach (NodeModel sub in nodeModel.SubNodeModels)
                {
                    LoadNodeControl(sub, node);
                }
            }
            if (node == RootNode)
            {
                node.configAllFoldState();
            }
            UpdateNodeNotifyRelation(node);
        }

        /// <summary>
        /// Adds with no insertion index.
        /// </summary>
        private void AddNodeControl(MMBaseNode node)
        {
            AddNodeControl(node, null);
        }

        /// <summary>
        /// Saves the node's model under its parent, attaches the control to the tree and the
        /// canvas, relayouts, and scrolls the new node into the centre. The node must have a
        /// ParentNode, because its parent model and layout are used.
        /// </summary>
        public void AddNodeControl(MMBaseNode node, NodeIndex nodeIndex)
        {
            NodeModel nodeModel = node.NodeModel;
            NodeModel parentNodeModel = node.ParentNode == null ? null : node.ParentNode.NodeModel;
            // A model that the parent already lists as a child is only saved again; otherwise it
            // is inserted under the parent at nodeIndex.
            NodeRepository repository = new NodeRepository(DatabaseType);
            //针对多重替换问题，子节点可能不是原父节点的子节点！！！
            if (parentNodeModel.SubNodeModels.Contains(nodeModel))
            {
                repository.SaveToDatabase(nodeModel);
            }
            else
            {
                repository.AddSubModel(nodeModel, nodeIndex, parentNodeModel);
            }
            // Tree and control attachment cover the node's whole subtree, so re-adding a deleted
            // branch, as an undo does, restores all its descendants.
            AddNodeControlToTree(node, nodeIndex);
            node.ValidateSubNodes();
            AddNodeControlToPictureBox(node);

            if (node is NodeControl.WPFNormalNode && IsAddNewNode)
            {
                ((NodeControl.WPFNormalNode)node).OpenEditor("");
            }

            // Parent's cached size is set to zero so the next layout measures it again with the
            // new child.
            node.ParentNode.RefreshInnerLayout();
            node.ParentNode.NodeModel.NodeSize = new KeyValuePair<int, int>(0, 0);
            // The layout flag is forced on just for this refresh and then set back to the
            // caller's value.
            bool enableLayout = EnbaleReflushLayout;
            EnbaleReflushLayout = true;
            RefreshLayout();
            EnbaleReflushLayout = enableLayout;
            RefreshPageCtrlOrgInfo();
            UpdateNodeNotifyRelation(node);
            // Announces the node so the view can scroll it to the page centre.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ScrollNodeToPageCenter>().Publish(node);
        }

        /// <summary>
        /// </summary>
        /// <param name="node"></param>
        private void AddNodeControlToPictureBox(MMBaseNode node)
        {
            // Control must be added on the UI thread, so a call from another thread is marshalled
            // with Invoke.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                {
                    Controls.Add(node);
                }));
            }
            else
            {
                Controls.Add(node);
            }

            // Recurses so the whole subtree ends up on the canvas.
            if (node.Childs != null && node.Childs.Count > 0)
            {
                foreach (MMBaseNode c in node.Childs)
                {
                    AddNodeControlToPictureBox(c);
                }
            }
        }

        /// <summary>
        /// Zero sizes make every node be measured again on the next layout; locations are kept.
        /// </summary>
        public void ClearLayoutCache()
        {
            foreach (MMBaseNode node in NodeList)
            {
                node.NodeModel.NodeSize = new KeyValuePair<int, int>(0, 0);
            }
        }

        /// <summary>
        /// </summary>
        public void RefreshLayout()
        {
            // Full layout pass: measure every node, size the page to fit, place all nodes from the
            // root at (0,0), then save the results on a worker thread. It returns early while the
            // shared flag is off, and after the lock step when there is no root or no layout
            // helper.
            if (!EnbaleReflushLayout)
            {
                return;
            }

            // While printing, window drawing is locked; otherwise any lock is released before
            // layout.
            if (PrintMgr.IsOnPrint)
            {
                LockWindowUpdate(this.Handle);
            }
            else
            {
                LockWindowUpdate(IntPtr.Zero);
            }

            if (RootNode == null)
            {
                return;
            }

            if (LayoutHelper == null)
            {
                return;
            }


            // Running width accumulator passed by reference to the recursive measure.
            int width = 0;
            LayoutHelper.CaculateNodeSizeRecursively(RootNode, ref width);

            Size totalSize = LayoutHelper.GetTotalNeedsSizeForNode(RootNode);

            // Page size is the tree size plus the four margins. Example: tree 1000×600 with all
            // margins at 36 gives 1072×672.
            _mapSize = new Size(totalSize.Width + _defLeftMargin + _defRightMargin,
                totalSize.Height + _defTopMargin + _defButtomMargin);
            // Page is resized before the nodes are placed, and ResizePageSize also loads the nodes
            // that become visible.
            ResizePageSize();
            // Nodes are placed relative to (0,0) with the root as the entry point.
            LayoutHelper.LayoutNodeAndSubnodes(RootNode, new Point(0, 0), false);
            // Sizes and locations are saved on a separate thread so the UI does not wait on the
            // database. The node controls' Size and Location are still read on the UI thread.
            Thread thread = new Thread(SaveNodeSizeAndLocation2Database);
            thread.Start();
        }

        /// <summary>
        ///     修改父节点后只更新父节点下的布局信息（area和location并不计算）
        /// </summary>
        /// <param name="node"></param>
        public void RefreshPartLayout(MMBaseNode node)
        {
            // Lays out only the given node's subtree from its current location, without
            // re-measuring or resizing the page, then saves all sizes and locations like
            // RefreshLayout.
            LayoutHelper.LayoutNodeAndSubnodes(node, node.Location, false);
            Thread thread = new Thread(SaveNodeSizeAndLocation2Database);
            thread.Start();
        }

        private void ResizePageSize()
        {
            // Page is at least the fit size, with a quarter of the fit size added as slack on an
            // axis unless the map leaves at least that much spare. Example: fit 1200×800 and map
            // 1000×700 keep the 300 and 200 slack, giving 1500×1000; a map of 800×500 gives
            // exactly 1200×800.
            Size size = PageMgr.PageFitSize;
            int ofx = size.Width / 4;
            int ofy = size.Height / 4;
            if (size.Width - _mapSize.Width >= ofx)
            {
                ofx = 0;
            }
            if (size.Height - _mapSize.Height >= ofy)
            {
                ofy = 0;
            }
            int width = _mapSize.Width < size.Width ? size.Width : _mapSize.Width;
            int height = _mapSize.Height < size.Height ? size.Height : _mapSize.Height;
            base.Size = new Size(width + ofx, height + ofy);

            // After resizing, the current location is clamped to the new move bounds and the newly
            // visible nodes are loaded.
            InitPageMoveField();
            int pointX = Left;
            int pointY = Top;
            if (pointX < _pageMoveMinx)
            {
                pointX = _pageMoveMinx;
            }
            else if (pointX > _pageMoveMaxx)
            {
                pointX = _pageMoveMaxx;
            }
            if (pointY < _pageMoveMiny)
            {
                pointY = _pageMoveMiny;
            }
            else if (pointY > _pageMoveMaxy)
            {
                pointY = _pageMoveMaxy;
            }
            Location = new Point(pointX, pointY);
            UpdateControls();
        }

        private void SaveNodeSizeAndLocation2Database()
        {
            // Each model's size and location are updated from its control before saving. That
            // step runs on the UI thread, which owns NodeList and the controls; only the save runs
            // on this thread. Nothing is written when NodeList is empty.
            List<NodeModel> nodeModels = new List<NodeModel>();
            Invoke(new MethodInvoker(() =>
            {
                foreach (MMBaseNode node in NodeList)
                {
                    NodeModel model = node.NodeModel;
                    model.NodeSize = new KeyValuePair<int, int>(node.Size.Width, node.Size.Height);
                    model.NodeLocation = new KeyValuePair<int, int>(node.Location.X, node.Location.Y);
                    nodeModels.Add(model);
                }
            }));
            if (nodeModels.Count > 0)
            {
                NodeRepository repository = new NodeRepository(DatabaseType);
                repository.SaveToDatabase(nodeModels);
            }
        }

        /// <summary>
        /// Win32 message that turns a window's redraw flag off (wParam 0) or back on (wParam 1).
        /// </summary>
        private const int WM_SETREDRAW = 0x000B;

        /// <summary>
        /// Stops all repainting of the canvas until AllowRedraw is called; the two must be paired.
        /// </summary>
        public void ForbidRedraw()
        {
            SendMessage(this.Handle, WM_SETREDRAW, 0, IntPtr.Zero);
        }

        public void AllowRedraw()
        {
            SendMessage(this.Handle, WM_SETREDRAW, 1, IntPtr.Zero);
        }

        /// <summary>
        ///     删除节点
        /// </summary>
        /// <param name="node">删除的节点</param>
        public void DeleteNode(MMBaseNode node)
        {
            // Deletes the node's model from the database, then its controls from the canvas and
            // the tree. The layout flag is held off until the parent's cached size is cleared, so
            // the final layout measures the parent again.
            EnbaleReflushLayout = false;
            NodeRepository repository = new NodeRepository(DatabaseType);
            repository.Delete(node.NodeModel.ParentNodeModel, node.NodeModel);
            // RemoveNode runs its own RefreshLayout, but the flag is false here, so that call
            // returns at once.
            RemoveNode(node.Id);
            DrawConnectPaths();
            // Parent is re-measured only when it is a WPFNormalNode.
            if (node.ParentNode != null && node.ParentNode is NodeControl.WPFNormalNode)
            {
                (node.ParentNode as NodeControl.WPFNormalNode)?.RefreshInnerLayout();
                node.ParentNode.NodeModel.NodeSize = new KeyValuePair<int, int>(0, 0);
            }
            // Re-enabled and relaid out once the tree is consistent again; CanReDraw is set true
            // in every case.
            EnbaleReflushLayout = true;
            RefreshLayout();
            CanReDraw = true;
        }

        /// <summary>
        /// Removes several subtrees by id. When one of them contains the root, the root is dropped
        /// instead of detaching nodes from the tree.
        /// </summary>
        private void RemoveNode(List<string> nodeIds)
        {
            if (RootNode == null)
            {
                return;
            }
            foreach (string id in nodeIds)
            {
                List<string> allRemovedNodeIds = RootNode.GetAllDeleteChildIds(id);
                RemoveNodesFormPictureBox(allRemovedNodeIds);
                if (allRemovedNodeIds.Contains(RootNode.Id))
                {
                    RootNode = null;
                }
                else
                {
                    RemoveNodesFormTree(allRemovedNodeIds);
                }
            }
            RefreshLayout();
        }

        /// <summary>
        /// Removes the node with this id and everything the root reports under it, from NodeList,
        /// the canvas and the tree. Removed nodes are marked not loaded, so a later re-add loads
        /// them again.
        /// </summary>
        public void RemoveNode(String id)
        {
            if (RootNode == null)
            {
                return;
            }
            // Ids are resolved to controls before anything is removed, so the tree is still intact
            // for the lookup.
            List<string> allRemovedNodeIds = RootNode.GetAllDeleteChildIds(id);
            List<MMBaseNode> allRemovedNodes = new List<MMBaseNode>();
            foreach (string nodeId in allRemovedNodeIds)
            {
                foreach (MMBaseNode node in NodeList)
                {
                    if (node.Id == nodeId)
                    {
                        allRemovedNodes.Add(node);
                    }
                }
            }
            foreach (MMBaseNode node in allRemovedNodes)
            {
                if (NodeList.Contains(node))
                {
                    NodeList.Remove(node);
                    node.IsLoaded = false;
                }
            }
            RemoveNodesFormPictureBox(allRemovedNodeIds);
            // Removing the root clears RootNode, which leaves later operations working on an empty
            // page.
            if (allRemovedNodeIds.Contains(RootNode.Id))
            {
                RootNode = null;
            }
            else
            {
                RemoveNodesFormTree(allRemovedNodeIds);
            }
            // Layout is forced on here, so callers that turned the flag off find it on again after
            // this call.
            EnbaleReflushLayout = true;
            RefreshLayout();
        }

        private void RemoveNodesFormPictureBox(List<string> ids)
        {
            foreach (string id in ids)
            {
                RemoveNodeFormPictureBox(id);
            }
        }

        /// <summary>
        /// Removes the first control with a matching id; one control per id is assumed.
        /// </summary>
        private void RemoveNodeFormPictureBox(string id)
        {
            foreach (Control ctrl in Controls)
            {
                if (ctrl is MMBaseNode && ((MMBaseNode)ctrl).Id.Equals(id))
                {
                    Controls.Remove(ctrl);
                    return;
                }
            }
        }

        private void RemoveNodesFormTree(List<string> ids)
        {
            foreach (string id in ids)
            {
                RemoveNodeFormTree(id);
            }
        }

        /// <summary>
        /// Detaching is delegated to the root, which searches its subtree.
        /// </summary>
        private void RemoveNodeFormTree(string id)
        {
            RootNode.RemoveChildNode(id);
        }

        /// <summary>
        /// Places the tip 5 pixels above the node's top edge, aligned with its left edge, and
        /// brings it to the front.
        /// </summary>
        public void ShowNodeMoveTipLable(MMBaseNode node)
        {
            int x = node.Left;
            int y = node.Top - 5 - NodeMoveTipLable.Height;

            NodeMoveTipLable.Location = new Point(x, y);

            NodeMoveTipLable.BringToFront();
            NodeMoveTipLable.Show();
        }

        public void HideNodeMoveTipLable()
        {
            NodeMoveTipLable.Hide();
        }

        /// <summary>
        /// Sets up the drag image: positioned over the node's back control, clipped to the back
        /// control's move path, and showing the node's current image. It stays hidden until shown
        /// elsewhere.
        /// </summary>
        public void InitNodeMoveHelper(MMBaseNode node)
        {
            MoveHelper.Hide();

            int x = node.Left + node.BackCtrl.Left;
            int y = node.Top + node.BackCtrl.Top;
            MoveHelper.Location = new Point(x, y);
            Bitmap img = node.GetImage();
            MoveHelper.Region = new Region(node.BackCtrl.GetMovePictureClipPath());
            MoveHelper.SetImage(img);
        }

        public void HideNodeMoveHelper()
        {
            MoveHelper.Hide();
        }

        /// <summary>
        ///     隐藏非激活的节点的子节点增加按钮
        ///     需考虑整个节点控件区域
        /// </summary>
        public void HideAllNodeAddButton()
        {
            // Only node controls are affected; the add buttons and helper controls on the canvas
            // are left alone.
            foreach (Control ctrl in Controls)
            {
                if (ctrl is MMBaseNode)
                {
                    (ctrl as MMBaseNode).HideAddButton();
                    (ctrl as MMBaseNode).BackCtrl.ShowMouseHoverBorder(false);
                }
            }
        }

        public void UpdateMapModelName(string name)
        {
            // Empty names are replaced by a default, and names longer than 50 characters are cut
            // to the first 50.
            if (string.IsNullOrEmpty(name))
            {
                name = "未命名";
            }
            if (name.Length > 50)
            {
                name = name.Substring(0, 50);
            }
            MapRepository repository = new MapRepository(DatabaseType.MySql);

            // Name is changed, announced to the map tree view and saved only while
            // CanUpdatePageName is true.
            if (CanUpdatePageName)
            {
                MapModel.Name = name;
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<UpdateMapTreeViewNodeText>()
                    .Publish(MapModel);
                repository.SaveToDatabase(MapModel);
            }

        }

        /// <summary>
        /// Returns the first node control in Controls order whose area contains the point, skipping
        /// the node with the given id, which is the one being moved. WPFNormalNode is tested with
        /// its whole bounds and other nodes with their back control area.
        /// </summary>
        public MMBaseNode SelectMoveTargetNode(Point anchorPoint, string Id)
        {
            foreach (Control ctrl in Controls)
            {
                if (ctrl is WPFNormalNode)
                {
                    WPFNormalNode node = (WPFNormalNode)ctrl;
                    if (node.Id == Id)
                    {
                        continue;
                    }
                    Rectangle rect = new Rectangle(node.Location.X, node.Location.Y, node.Width, node.Height);
                    if (rect.Contains(anchorPoint))
                    {
                        return node;
                    }
                }
                else if (ctrl is MMBaseNode)
                {
                    MMBaseNode node = (MMBaseNode)ctrl;
                    Rectangle rect = new Rectangle(node.Location.X + node.BackCtrl.Location.X,
                        node.Location.Y + node.BackCtrl.Location.Y,
                        node.BackCtrl.Width, node.BackCtrl.Height);
                    if (rect.Contains(anchorPoint))
                    {
                        return node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches for a node below the anchor by testing node back areas against a 300×300 square
        /// at the anchor's top-left. Returns the anchor itself when no node qualifies, and null
        /// only when the anchor is null.
        /// </summary>
        public MMBaseNode SelectScrollViewNode(MMBaseNode anchorNode)
        {
            if (anchorNode == null)
            {
                return null;
            }
            MMBaseNode node = null;
            Rectangle ofRect = Rectangle.Empty;
            Rectangle rect;
            int nodeLeft = anchorNode.Left;
            int nodeTop = anchorNode.Top;
            ofRect = new Rectangle(nodeLeft, nodeTop, 300, 300);
            rect = Rectangle.Empty;
            Size offset = default(Size);
            // Offset is default(Size), so the search square starts exactly at the anchor's left
            // and top.
            int ofRectX = ofRect.X + offset.Width / 2;
            int ofRectY = ofRect.Y + offset.Height / 2;
            rect = new Rectangle(ofRectX, ofRectY, 300, 300);
            // Starting with rect.Y equal to ofRect.Y, the first pass takes the X branch, and since
            // rect.X equals the anchor's Left, which is not past its Right, the loop ends after
            // one scan. The result is the first control in Controls order whose back area meets
            // the square and whose top is lower than the anchor's.
            while (node == null)
            {
                foreach (Control ctrl in Controls)
                {
                    if (ctrl is MMBaseNode)
                    {
                        MMBaseNode innerNode = (MMBaseNode)ctrl;
                        Rectangle nodeRect = new Rectangle(innerNode.Location.X + innerNode.BackCtrl.Location.X,
                            innerNode.Location.Y + innerNode.BackCtrl.Location.Y,
                            innerNode.BackCtrl.Width, innerNode.BackCtrl.Height);
                        if (rect.IntersectsWith(nodeRect) && innerNode.Top>anchorNode.Top)
                        {
                            node = innerNode;
                            break;
                        }
                    }
                }
                if (rect.Y > ofRect.Y)
                {
                    rect = new Rectangle(rect.X, rect.Y - 10, 300, 300);
                }
                else
                {
                    if (rect.X <= anchorNode.Right)
                    {
                        break;
                    }
                    rect = new Rectangle(rect.X - 10, rect.Y, 300, 300);
                }
            }
            if (node == null)
            {
                node = anchorNode;
            }
            return node;
        }

        /// <summary>
        /// Renders the connection lines once into a bitmap used as BackgroundImage. An existing
        /// background image is kept, not redrawn.
        /// </summary>
        public void SetDrawConnectPathImage()
        {
            if (this.BackgroundImage == null)
            {
                Bitmap image = new Bitmap(this.Width, this.Height);
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    DrawConnectPaths(g);
                }

                this.BackgroundImage = image;
            }
            CanReDraw = true;
        }

        /// <summary>
        /// Detaches and disposes the cached line image, then allows normal line drawing again.
        /// </summary>
        public void ClearDrawConnectPathImage()
        {
            Image image = this.BackgroundImage;
            this.BackgroundImage = null;
            image?.Dispose();
            CanReDraw = true;
        }

        /// <summary>
        /// Draws the lines directly on the screen and then forces a full repaint. It does nothing
        /// while layout is disabled or no tree is loaded.
        /// </summary>
        public void DrawConnectPaths()
        {
            if (!EnbaleReflushLayout)
            {
                return;
            }
            if (RootNode == null)
            {
                return;
            }

            Graphics g = CreateGraphics();
            g.SmoothingMode = SmoothingMode.AntiAlias;
            DrawConnectPaths(g);
            g.Dispose();
            // Refresh repaints synchronously, and OnPaint draws the lines again if CanReDraw is
            // set.
            Refresh();
        }

        private void DrawConnectPaths(Graphics g)
        {
            DrawConnectPaths(g, RootNode);
        }

        /// <summary>
        ///     绘制连接样式
        /// </summary>
        /// <param name="node"></param>
        /// <param name="g"></param>
        /// <param name="offsetX">左偏移量</param>
        /// <param name="offsetY">上偏移量</param>
        private void DrawConnectPaths(Graphics g, MMBaseNode node, int offsetX = 0, int offsetY = 0)
        {
            // Drawing errors are reported as error message events instead of being thrown, so one
            // failure does not stop the paint.
            try
            {
                if (node != null)
                {
                    LayoutHelper.DrawConnetPath(node, _connetPathLineColor, g, MapModel.LineType, offsetX, offsetY);
                }
            }
            catch (Exception e)
            {
                TrackedMessage msg = new TrackedMessage("绘制节点连线时出错！", MessageType.Error, e);
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SendMessageEvent>().Publish(msg);
            }
        }

        /// <summary>
        /// 更新所有节点的绘制状态
        /// </summary>
        private void UpdateNodeUpdateState()
        {
            // Flags every node so it redraws itself with the new style.
            foreach (MMBaseNode node in NodeList)
            {
                node.NeedUpdate = true;
            }
        }

        /// <summary>
        /// 改变页面样式
        /// </summary>
        /// <param name="skinIndex"></param>
        public void ChangeSkin(int tabID, int skinIndex)
        {
            // Applies a skin and the layout/line style chosen by tabID. It updates the models and
            // controls, relayouts, and saves the root's node data and the map in one transaction.
            UpdateNodeUpdateState();        //更新所有节点的绘制状态
            EnbaleReflushLayout = false;
            MapModel.SkinIndex = skinIndex;
            //获取当前布局风格
            string layoutName = GetLayoutName();
            //通过布局风格，皮肤索引号（MapModel的SkinIndex属性）获取官方标准的皮肤模型。
            SkinModel skinModel = GetSkinMode();
            //背景色记录在MapModel的BackColor，故初始化背景颜色（在皮肤中的背景色返回主色）时，需将该值设为“”。
            MapModel.BackColor = "";
            bool layOutTypeChanged;
            //更新所有节点的皮肤信息
            foreach (NodeModel node in MapModel.NodeModels)
            {
                node.SkinModel = skinModel;
            }

            MapModel.SkinModel = skinModel;
            //更改连接线和布局，不必考虑皮肤的更改
            layOutTypeChanged = SetLayoutTypeAndLineType(tabID);

            // Control back colours are updated directly, in addition to the skin stored on each
            // model.
            foreach (MMBaseNode node in NodeList)
            {
                node.BackColor = skinModel.backColor;
            }

            // A changed layout type invalidates all cached sizes, so nodes are measured again for
            // the new layout.
            if (layOutTypeChanged)
            {
                ClearLayoutCache();
            }

            if (RootNode != null)
            {

                // In CLASSICAL layout the root's expand button is hidden; other layouts show it,
                // when the root has children.
                if (RootNode.HasChildNode)
                {
                    if (LayoutType == PageLayoutType.CLASSICAL)
                    {
                        RootNode.ExpandButton?.Hide();
                    }
                    else
                    {
                        RootNode.ExpandButton?.Show();
                    }
                }

                //设置各节点对象的皮肤属性，即刷新皮肤属性(根节点做对象入口来改变其下一代节点的
                RootNode.SetSkinAttribute(skinModel, layoutName);
                //设置连接线样式（节点对象中，最初的对象！）
                RootNode.SetLayoutAttribute(LayoutType);
                //同步父类布局属性
                MapModel.LayoutType = LayoutType;

                // Page and container colours and the line colour follow the new skin before the
                // final layout and redraw.
                SetSkinAttribute(skinModel);
                //重新行运布局行为

                EnbaleReflushLayout = true;
                RefreshLayout();
                UpdateControls();
                DrawConnectPaths();
            }


            // Node data and map data are saved inside one transaction, so both saves are part of
            // the same unit.
            TransactionManager transactionManager = new TransactionManager(DatabaseType);
            transactionManager.ExecuteTransaction(() =>
            {
                NodeRepository nodeRepository = new NodeRepository(DatabaseType);
                MapRepository mapRepository = new MapRepository(DatabaseType.MySql);
                if (RootNode != null)
                {
                    nodeRepository.SaveData(RootNode.NodeModel);
                }
                mapRepository.SaveToDatabase(MapModel);
            });

            EnbaleReflushLayout = true;
            //初始化页面，自动将页面滚动放置画布顶部中心。
            if (layOutTypeChanged)
            {
                // After a layout change, the view is asked to centre the page's root node.
                Infrastucture.EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<ScrollPageRootNodeToCenter>().Publish(Id);
            }
        }

        /// <summary>
        ///     设置布局的布局类型和布局方向的样式
        /// </summary>
        /// <param name="tabID"></param>
        /// <returns>布局类型是否变化</returns>
        private bool SetLayoutTypeAndLineType(int tabID)
        {
            // Tab 0 selects vertical layout with curved lines, tab 1 vertical with rectangular
            // lines, tab 2 classical and tab 3 horizontal; tabs 2 and 3 keep the current line
            // type. Returns whether the layout type changed, so an unknown tab returns false.
            PageLayoutType oldLayOutType = LayoutType;
            switch (tabID)
            {
                case 0: //横向（竖）
                    MapModel.LineType = MMLineType.CURVE;
                    LayoutType = PageLayoutType.VERTICAL;
                    break;
                case 1: //方块
                    MapModel.LineType = MMLineType.RECT;
                    LayoutType = PageLayoutType.VERTICAL;
                    break;
                case 2: //经典
                    LayoutType = PageLayoutType.CLASSICAL;
                    break;
                case 3:
                    LayoutType = PageLayoutType.HORIZONTAL;
                    break;
            }

            return oldLayOutType != LayoutType;
        }

        private void SetSkinAttribute(SkinModel skinModel)
        {
            // Sets the skin's background colour on the canvas and on its parent, or on the stored
            // container when there is no parent yet. It also stores the skin's line colour for
            // drawing.
            BackColor = skinModel.backColor;
            if (Parent != null)
            {
                Parent.BackColor = skinModel.backColor;
            }
            else if (_container != null)
            {
                _container.BackColor = skinModel.backColor;
            }
            _connetPathLineColor = skinModel.lineColor;
        }

        /// <summary>
        /// Skin is derived from the page model, whose SkinIndex and layout information it reads.
        /// </summary>
        public SkinModel GetSkinMode()
        {
            return SkinManager.GetSkinModel(MapModel);
        }

        /// <summary>
        /// 主页面给节点传递move和resize方法
        /// </summary>
        public void MouseMoveSender()
        {
            // Forwards the current pointer, converted to canvas coordinates, to the node being
            // moved, or otherwise to the node being resized. Only WPFNormalNode targets receive
            // it.
            if (preMoveNode != null)
            {
                if (preMoveNode is WPFNormalNode)
                {
                    WPFNormalNode wpfNode = preMoveNode as WPFNormalNode;
                    Point point = this.PointToClient(Control.MousePosition);
                    wpfNode.NodeView_MouseMove(point);
                }
            }
            else if (preResizeNode != null)
            {
                if (preResizeNode is WPFNormalNode)
                {
                    WPFNormalNode wpfNode = preResizeNode as WPFNormalNode;
                    Point point = this.PointToClient(Control.MousePosition);
                    wpfNode.NodeView_Resize(point);
                }
            }

        }

        /// <summary>
        /// Ends the move or resize on the same target as MouseMoveSender, then clears both so later
        /// mouse events go nowhere.
        /// </summary>
        public void MouseUpSender()
        {
            if (preMoveNode != null)
            {
                if (preMoveNode is WPFNormalNode)
                {
                    WPFNormalNode wpfNode = preMoveNode as WPFNormalNode;
                    wpfNode.NodeView_MouseUp();
                }
            }
            else if (preResizeNode != null)
            {
                if (preResizeNode is WPFNormalNode)
                {
                    WPFNormalNode wpfNode = preResizeNode as WPFNormalNode;
                    wpfNode.Resize_MouseUp();
                }
            }

            preMoveNode = preResizeNode = null;
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Applies the designer resources to the canvas and turns on double buffering inside
        /// SuspendLayout and ResumeLayout.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(GraphCanvas));
            SuspendLayout();
            // 
            // GraphCanvas
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            DoubleBuffered = true;
            Name = "GraphCanvas";
            ResumeLayout(false);

        }

        /// <summary>
        ///     清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer component container when there is one, then lets the base
            // class release the control.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
