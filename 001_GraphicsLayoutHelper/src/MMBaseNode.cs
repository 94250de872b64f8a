/*
 * A WinForms control for one mind-map node, paired with a NodeModel. The control tree (Childs,
 * ParentNode) is kept in step with the model tree (SubNodeModels, ParentNodeModel), and
 * NodeRepository writes models to the page's database. Folding is held in the model while
 * drag-hiding is a transient flag; together they decide ShownChilds, which the layout helpers
 * measure, place and draw, and the Visible flag of every descendant. Content bounds exclude the
 * expand strip and supply line endpoints. The owning GraphCanvas holds the node list, selection,
 * undo and page relayout, and subclasses supply measuring and inner layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Business.BusinessModel;
using Business.BusinessModel.Model;
using Business.BusinessModel.Repository;
using Business.Enum;
using Business.Model;
using Common;
using Infrastucture;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 所有节点控件的基类：节点树、折叠、选中和悬停、几何位置、皮肤以及打印用的状态。
    /// 节点树的改动同时改动节点的领域模型，保存由调用者或注明的方法完成。
    /// </summary>
    public class MMBaseNode : Control
    {
        /// <summary>
        /// 有子节点的非根节点在子节点生长的方向上留出的展开按钮区域
        /// </summary>
        protected const int ExpandStripSize = 16;

        /// <summary>
        /// Set only while dragging; never saved, and cleared whenever the fold state is set.
        /// </summary>
        private bool _childsHidden;

        /// <summary>
        /// The constructor records the parent but does not add this node to its Childs;
        /// AddChildNode does that.
        /// </summary>
        public MMBaseNode(NodeModel nodeModel, GraphCanvas parentPage, MMBaseNode parentNode)
        {
            NodeModel = nodeModel;
            ParentPage = parentPage;
            ParentNode = parentNode;
            Name = nodeModel.Identifier;
            // SupportsTransparentBackColor lets the control accept a transparent BackColor; double
            // buffering reduces flicker on repaint.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            DoubleBuffered = true;
        }

        /// <summary>
        /// 鼠标进入节点时为true，离开时为false，页面据此显示或隐藏添加节点按钮
        /// </summary>
        public event Action<MMBaseNode, bool> OnNeedUpdateAddNodeBtnState;

        #region 属性
        public NodeModel NodeModel { get; }
        public GraphCanvas ParentPage { get; }
        public MMBaseNode ParentNode { get; private set; }
        public MMBaseNodeBackLevel BackCtrl { get; protected set; }
        public Control ExpandButton { get; protected set; }
        public LayoutPosiUtil LayoutPosiUtil { get; } = new LayoutPosiUtil();

        public string Id
        {
            get { return NodeModel.Identifier; }
        }

        public MMNodeType Type
        {
            get { return NodeModel.NodeType; }
        }

        /// <summary>
        /// 层级：根节点为0，主题为1
        /// </summary>
        public int Level
        {
            // Walks up the parent chain on each call, so it costs the node's depth.
            get { return ParentNode == null ? 0 : ParentNode.Level + 1; }
        }

        public List<MMBaseNode> Childs { get; } = new List<MMBaseNode>();

        /// <summary>
        /// 根节点在左侧、右侧的子节点（按NodeDirection），与Childs的顺序一致
        /// </summary>
        public List<MMBaseNode> LeftChilds { get; } = new List<MMBaseNode>();
        /// <summary>
        /// Filled only on the root (see UpdateSideChilds); on other nodes both lists stay empty.
        /// </summary>
        public List<MMBaseNode> RightChilds { get; } = new List<MMBaseNode>();

        public bool HasChildNode
        {
            get { return Childs.Count > 0; }
        }

        public bool Folded
        {
            get { return NodeModel.Folded; }
            private set { NodeModel.Folded = value; }
        }

        public bool IsSelected
        {
            get { return BackCtrl != null && BackCtrl.IsMouseClick; }
            set { BackCtrl?.ShowMouseClickBorder(value); }
        }

        public bool IsLoaded { get; set; }
        public bool Editing { get; set; }
        public bool IsOnMove { get; set; }
        public bool IsPressed { get; set; }
        public bool HasChangeIndex { get; set; }
        public bool NeedUpdate { get; set; }

        /// <summary>
        /// 打印：分支已裁到单独的一页；被选为最合适的裁剪节点；分支与A4的比
        /// </summary>
        public bool IsCuted { get; set; }
        public bool IsNeedCut { get; set; }
        public double PrintCutRatio { get; set; }

        /// <summary>
        /// 子节点是否显示（未折叠，也没有在拖动时隐藏）
        /// </summary>
        internal bool ShowsChilds
        {
            get { return !Folded && !_childsHidden; }
        }

        internal IEnumerable<MMBaseNode> ShownChilds
        {
            get { return ShowsChilds ? Childs : Enumerable.Empty<MMBaseNode>(); }
        }

        private bool IsShownInTree
        {
            // True only when every ancestor shows its children; the root is always shown.
            get { return ParentNode == null || (ParentNode.ShowsChilds && ParentNode.IsShownInTree); }
        }

        /// <summary>
        /// 有子节点的非根节点留出展开按钮区域（见WPFNormalNode.UpdateNodeSize）
        /// </summary>
        protected bool HasExpandStrip
        {
            get { return Level > 0 && HasChildNode; }
        }

        protected bool IsOnLeftSide
        {
            // Only in the classical layout can a node sit on the left; elsewhere NodeDirection is
            // ignored here.
            get { return ParentPage.LayoutType == PageLayoutType.CLASSICAL && NodeModel.NodeDirection == MMNodeDirection.LEFT; }
        }
        #endregion

        #region 节点树
        public void AddChildNode(MMBaseNode node, NodeIndex nodeIndex = null)
        {
            // The view goes in at the index, or at the end. The model follows: a model that is not
            // yet under this node's model moves here, and one already here moves to the index.
            node.ParentNode = this;
            // Example: with 3 children, a TotalIndex of 5 or -1 appends at 3.
            int index = nodeIndex == null || nodeIndex.TotalIndex < 0 || nodeIndex.TotalIndex > Childs.Count ? Childs.Count : nodeIndex.TotalIndex;
            Childs.Insert(index, node);

            NodeModel model = node.NodeModel;
            if (!NodeModel.SubNodeModels.Contains(model))
            {
                model.ParentNodeModel?.SubNodeModels.Remove(model);
                // The index is clamped to the model list, which may be shorter than Childs; with 2
                // models, index 3 inserts at 2.
                NodeModel.SubNodeModels.Insert(Math.Min(index, NodeModel.SubNodeModels.Count), model);
                model.ParentIdentifier = NodeModel.Identifier;
                model.ParentNodeModel = NodeModel;
            }
            else if (nodeIndex != null)
            {
                // The model list already holds the model here, so the last valid index is Count-1.
                NodeModel.SubNodeModels.Move(NodeModel.SubNodeModels.IndexOf(model), Math.Min(index, NodeModel.SubNodeModels.Count - 1));
            }

            if (nodeIndex != null && (nodeIndex.LeftIndex >= 0 || nodeIndex.RightIndex >= 0))
            {
                // Only a side index changes direction, and GetNodeInsertIndexWithMousePosition and
                // GetOrIndex give one just for children of the root; SetDirection then turns the
                // whole branch.
                node.SetDirection(nodeIndex.LeftIndex >= 0 ? MMNodeDirection.LEFT : MMNodeDirection.RIGHT);
            }
            // Rebuilt after every insert so the root's side lists keep Childs order.
            UpdateSideChilds();
        }

        /// <summary>
        /// 从子树中移除该节点的视图；节点保留ParentNode，撤销时可以加回原处
        /// </summary>
        public void RemoveChildNode(string id)
        {
            // SelectChild searches this whole subtree, so any descendant can be removed from here,
            // this node included; a missing id or the root does nothing.
            MMBaseNode node = SelectChild(id);
            if (node == null || node.ParentNode == null)
            {
                return;
            }
            node.ParentNode.Childs.Remove(node);
            // The model tree is left as it is; ChangeParent removes the model itself.
            node.ParentNode.UpdateSideChilds();
        }

        /// <summary>
        /// 拖动时调整节点在父节点下的位置
        /// </summary>
        public void MoveToParentNode(MMBaseNode parent, NodeIndex index)
        {
            // Removing first makes the index refer to the siblings without this node, the same
            // list the insert position was computed from. Nothing is saved here.
            ParentNode?.RemoveChildNode(Id);
            parent.AddChildNode(this, index);
            HasChangeIndex = true;
        }

        /// <summary>
        /// 把节点连同模型移到新的父节点下（index为null时放在最后），保存并重新布局
        /// </summary>
        public void ChangeParent(MMBaseNode parent, NodeIndex index)
        {
            NodeRepository repository = new NodeRepository(ParentPage.DatabaseType);
            NodeModel oldParentModel = NodeModel.ParentNodeModel;
            MMBaseNode oldParent = ParentNode;
            // Model and view leave the old parent before AddSubModel. If AddSubModel has already
            // put the model under the new parent, AddChildNode only reorders it; otherwise
            // AddChildNode inserts it.
            oldParentModel?.SubNodeModels.Remove(NodeModel);
            ParentNode?.RemoveChildNode(Id);
            repository.AddSubModel(NodeModel, index, parent.NodeModel);
            parent.AddChildNode(this, index);
            if (oldParentModel != null)
            {
                repository.SaveToDatabase(oldParentModel);
            }
            // Both parents are measured again and show a fold button exactly when they have children.
            foreach (MMBaseNode changed in new[] { oldParent, parent }.Where(p => p != null))
            {
                changed.NodeModel.NodeSize = new KeyValuePair<int, int>(0, 0);
                changed.CheckHasChilds();
            }
            // Dropping onto a folded parent hides the moved branch; dropping onto an open one
            // shows it with its own folds.
            parent.ApplyChildsVisible();
            ParentPage.RefreshLayout();
        }

        public NodeIndex GetOrIndex()
        {
            // Fails for the root, which has no parent. Side indexes are -1 unless the parent is
            // the root, so re-adding with this index restores the original side only there.
            return new NodeIndex(ParentNode.LeftChilds.IndexOf(this), ParentNode.RightChilds.IndexOf(this), ParentNode.Childs.IndexOf(this));
        }

        /// <summary>
        /// 本节点已是node的父节点，或者本节点在node的子树中（放下后会成环）
        /// </summary>
        public bool IsPaternity(MMBaseNode node)
        {
            // node.SelectChild includes node itself, so this is also true when node is this node.
            return node.ParentNode == this || node.SelectChild(Id) != null;
        }

        public MMBaseNode SelectChild(string id)
        {
            // Depth-first, parent before children, returning the first match; folded and hidden
            // children are searched too.
            if (Id == id)
            {
                return this;
            }
            foreach (MMBaseNode child in Childs)
            {
                MMBaseNode found = child.SelectChild(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public List<MMBaseNode> GetAllChildNodes()
        {
            // Pre-order list of every descendant, excluding this node and ignoring folding.
            List<MMBaseNode> nodes = new List<MMBaseNode>();
            foreach (MMBaseNode child in Childs)
            {
                nodes.Add(child);
                nodes.AddRange(child.GetAllChildNodes());
            }
            return nodes;
        }

        /// <summary>
        /// 子树中id对应的节点及其所有子孙节点的id；找不到时为空
        /// </summary>
        public List<string> GetAllDeleteChildIds(string id)
        {
            MMBaseNode node = SelectChild(id);
            if (node == null)
            {
                return new List<string>();
            }
            List<string> ids = node.GetAllChildNodes().Select(p => p.Id).ToList();
            // The node's own id comes first, followed by its descendants in pre-order.
            ids.Insert(0, node.Id);
            return ids;
        }

        public MMBaseNode SelectMoveTargetNode(Point p)
        {
            return ParentPage.SelectMoveTargetNode(p, Id);
        }

        /// <summary>
        /// 节点重新加入树后，子节点的父节点和显示状态与折叠状态一致
        /// </summary>
        public void ValidateSubNodes()
        {
            // Parents are relinked first because visibility asks ancestors whether they show their
            // children.
            LinkSubNodes();
            ApplyChildsVisible();
        }

        private void LinkSubNodes()
        {
            foreach (MMBaseNode child in Childs)
            {
                child.ParentNode = this;
                child.LinkSubNodes();
            }
            UpdateSideChilds();
        }

        private void UpdateSideChilds()
        {
            LeftChilds.Clear();
            RightChilds.Clear();
            // Non-root nodes keep empty side lists; on the root any direction other than LEFT
            // counts as right.
            if (ParentNode == null)
            {
                LeftChilds.AddRange(Childs.Where(p => p.NodeModel.NodeDirection == MMNodeDirection.LEFT));
                RightChilds.AddRange(Childs.Where(p => p.NodeModel.NodeDirection != MMNodeDirection.LEFT));
                // Runs on every rebuild of the root's lists, so on each add or remove directly
                // under the root.
                new NodeRepository(ParentPage.DatabaseType).ConfigLeftAndRightModel(NodeModel);
            }
        }

        /// <summary>
        /// Recursive, so a branch always lies wholly on one side, which the classical layout relies
        /// on.
        /// </summary>
        private void SetDirection(MMNodeDirection direction)
        {
            NodeModel.NodeDirection = direction;
            foreach (MMBaseNode child in Childs)
            {
                child.SetDirection(direction);
            }
        }
        #endregion

        #region 折叠
        /// <summary>
        /// 折叠或展开子节点；saveState为true时记入模型（HideSubNode）并保存
        /// </summary>
        public void ChangeMyFoldState(bool folded, bool saveState)
        {
            // The Folded setter writes NodeModel.Folded even when saveState is false; only then is
            // HideSubNode left unchanged. The page is not relaid out here;
            // ExpandOrCollapseSubNodes does that for its callers.
            Folded = folded;
            _childsHidden = false;
            if (saveState)
            {
                NodeModel.HideSubNode = folded;
                new NodeRepository(ParentPage.DatabaseType).SaveToDatabase(NodeModel);
            }
            ApplyChildsVisible();
            RefreshInnerLayout();
        }

        /// <summary>
        /// 折叠或展开子树中所有有子节点的子孙节点，本节点的折叠状态不变
        /// </summary>
        public void ChangeAllChildFoldState(bool collapsed, bool saveState)
        {
            // Only nodes with children change state, but the walk visits every child; with
            // saveState each changed node is saved separately.
            foreach (MMBaseNode child in Childs)
            {
                if (child.HasChildNode)
                {
                    child.ChangeMyFoldState(collapsed, saveState);
                }
                child.ChangeAllChildFoldState(collapsed, saveState);
            }
        }

        public void UnfoldAllSubnode()
        {
            // Nothing is saved and the page is not refreshed; the caller relays out.
            ChangeAllChildFoldState(false, false);
        }

        /// <summary>
        /// 切换折叠状态并刷新页面；撤销和重做都调用它
        /// </summary>
        public void ExpandOrCollapseSubNodes()
        {
            // Toggling makes undo and redo the same call: two calls restore the first state. The
            // new state is saved.
            ChangeMyFoldState(!Folded, true);
            GraphCanvas.EnbaleReflushLayout = true;
            ParentPage.RefreshLayout();
            ParentPage.Refresh();
        }

        /// <summary>
        /// 按模型中保存的折叠状态（HideSubNode）设置整棵子树
        /// </summary>
        public void configAllFoldState()
        {
            // Fold flags are set for the whole subtree before one visibility pass, since a child's
            // visibility depends on its ancestors' flags.
            SetFoldFromModel();
            ApplyChildsVisible();
        }

        private void SetFoldFromModel()
        {
            Folded = NodeModel.HideSubNode;
            _childsHidden = false;
            foreach (MMBaseNode child in Childs)
            {
                child.SetFoldFromModel();
            }
            RefreshInnerLayout();
        }

        /// <summary>
        /// 显示或隐藏所有子孙节点（拖动节点时隐藏）；显示时仍按各自的折叠状态
        /// </summary>
        public void SetAllChildNodesVisible(bool visible)
        {
            // Only this node's flag changes. While it is set, every descendant is hidden; clearing
            // it brings each one back according to its own fold.
            _childsHidden = !visible;
            ApplyChildsVisible();
        }

        public void CheckHasChilds()
        {
            if (ExpandButton != null)
            {
                // The root never shows the button, since HasExpandStrip needs Level above 0.
                ExpandButton.Visible = HasExpandStrip;
            }
            RefreshInnerLayout();
        }

        private void ApplyChildsVisible()
        {
            ApplyChildsVisible(IsShownInTree);
        }

        private void ApplyChildsVisible(bool shown)
        {
            // Once a node hides its children, show stays false below it: a folded node's
            // grandchildren are hidden even if their own parent is unfolded. This node's own
            // Visible is not touched.
            bool show = shown && ShowsChilds;
            foreach (MMBaseNode child in Childs)
            {
                child.Visible = show;
                child.ApplyChildsVisible(show);
            }
        }
        #endregion

        #region 选中和悬停
        public virtual void ShowMouseClickBorder()
        {
            foreach (MMBaseNode item in ParentPage.NodeList)
            {
                // Single selection: every node in the page's list updates both its border and its
                // model flag, true only for this node.
                item.IsSelected = item.NodeModel.IsSelected = item == this;
            }
            ParentPage.SelectNode = new List<MMBaseNode> { this };
            ParentPage.CurrNode = this;
        }

        protected void Control_MouseEnter(object sender, EventArgs e)
        {
            BackCtrl?.ShowMouseHoverBorder(true);
            OnNeedUpdateAddNodeBtnState?.Invoke(this, true);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            Control_MouseEnter(this, e);
        }

        /// <summary>
        /// 离开到节点和页面的添加按钮以外时才隐藏按钮，鼠标可以移到按钮上点击
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // The cursor is converted to page client coordinates so it can be compared with the
            // Bounds of this node and both add buttons.
            Point p = ParentPage.PointToClient(Cursor.Position);
            if (!Bounds.Contains(p) && !ParentPage.AddNormalNodeBtn.Bounds.Contains(p) && !ParentPage.AddNoteNodeBtn.Bounds.Contains(p))
            {
                BackCtrl?.ShowMouseHoverBorder(false);
                HideAddButton();
            }
        }

        public void HideAddButton()
        {
            OnNeedUpdateAddNodeBtnState?.Invoke(this, false);
        }
        #endregion

        #region 几何位置
        /// <summary>
        /// 内容区：节点去掉展开按钮区域（纵向布局在下方，经典布局左侧节点在左方，其余在右方）
        /// </summary>
        protected Rectangle GetContentBounds()
        {
            // Example: a 120x40 node at (100,50) with children has content (100,50,104,40) in the
            // horizontal layout, (116,50,104,40) on the classical left side and (100,50,120,24) in
            // the vertical layout; the root and leaves use their full bounds.
            if (!HasExpandStrip)
            {
                return Bounds;
            }
            if (ParentPage.LayoutType == PageLayoutType.VERTICAL)
            {
                return new Rectangle(Left, Top, Width, Height - ExpandStripSize);
            }
            int x = IsOnLeftSide ? Left + ExpandStripSize : Left;
            return new Rectangle(x, Top, Width - ExpandStripSize, Height);
        }

        public int GetContentX()
        {
            return GetContentBounds().X;
        }

        public int GetContentY()
        {
            return GetContentBounds().Y;
        }

        public int GetContentWidth()
        {
            return GetContentBounds().Width;
        }

        public int GetContentHeight()
        {
            return GetContentBounds().Height;
        }

        /// <summary>
        /// 连向子节点的线的起点：纵向布局为底边中点，横向布局为右边中点
        /// </summary>
        public virtual Point GetStartPoint()
        {
            Rectangle content = GetContentBounds();
            if (ParentPage.LayoutType == PageLayoutType.VERTICAL)
            {
                // The line leaves from the outer edge (Bounds), past the expand strip, but is
                // centered on the content.
                return new Point(content.X + content.Width / 2, Bounds.Bottom);
            }
            if (ParentPage.LayoutType == PageLayoutType.HORIZONTAL)
            {
                return new Point(Bounds.Right, content.Y + content.Height / 2);
            }
            // Other layouts get Point.Empty; ClassicalLayoutHelper computes its own line ends.
            return Point.Empty;
        }

        /// <summary>
        /// 父节点连来的线的终点：纵向布局为内容顶边中点，横向布局为内容左边中点
        /// </summary>
        public virtual Point GetEndPoint()
        {
            Rectangle content = GetContentBounds();
            if (ParentPage.LayoutType == PageLayoutType.VERTICAL)
            {
                return new Point(content.X + content.Width / 2, content.Y);
            }
            if (ParentPage.LayoutType == PageLayoutType.HORIZONTAL)
            {
                return new Point(content.X, content.Y + content.Height / 2);
            }
            return Point.Empty;
        }

        protected int GetNodeTreeMinX()
        {
            // Adding the node's own edge keeps the sequence non-empty, so Min works without shown
            // children.
            return ShownChilds.Select(p => p.GetNodeTreeMinX()).Concat(new[] { Left }).Min();
        }

        protected int GetNodeTreeMinY()
        {
            return ShownChilds.Select(p => p.GetNodeTreeMinY()).Concat(new[] { Top }).Min();
        }

        protected int GetNodeTreeMaxX()
        {
            // Right-1 and Bottom-1 are the last pixels inside the node, which makes the maxima
            // inclusive.
            return ShownChilds.Select(p => p.GetNodeTreeMaxX()).Concat(new[] { Right - 1 }).Max();
        }

        protected int GetNodeTreeMaxY()
        {
            return ShownChilds.Select(p => p.GetNodeTreeMaxY()).Concat(new[] { Bottom - 1 }).Max();
        }

        /// <summary>
        /// 节点及其显示的子树所占的矩形（页面坐标，含边界）
        /// </summary>
        public virtual Rectangle GetNodeTreeClipSize()
        {
            int x = GetNodeTreeMinX();
            int y = GetNodeTreeMinY();
            // The +1 undoes the inclusive maxima: a lone node at Left 10 and Width 50 gives
            // 59-10+1=50.
            return new Rectangle(x, y, GetNodeTreeMaxX() - x + 1, GetNodeTreeMaxY() - y + 1);
        }
        #endregion

        #region 绘制
        /// <summary>
        /// 节点的截图，调用者负责释放
        /// </summary>
        public virtual Bitmap GetImage()
        {
            // Each side is at least 1 because a Bitmap cannot have a zero dimension.
            Bitmap bmp = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1));
            DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            return bmp;
        }

        /// <summary>
        /// 把节点及其显示的子树画到g上，位置减去偏移
        /// </summary>
        public void DrawCapture(GraphCanvas page, Graphics g, int offsetX, int offsetY)
        {
            // Each bitmap is disposed right after drawing. Children are drawn after their parent,
            // so the child shows where they overlap.
            using (Bitmap image = GetImage())
            {
                g.DrawImage(image, new Point(Left - offsetX, Top - offsetY));
            }
            foreach (MMBaseNode child in ShownChilds)
            {
                child.DrawCapture(page, g, offsetX, offsetY);
            }
        }
        #endregion

        #region 皮肤和布局
        /// <summary>
        /// 按层级和类型选择根节点、主题、普通节点或标注的皮肤颜色，应用到整棵子树
        /// </summary>
        public void SetSkinAttribute(SkinModel skinModel, string layoutName)
        {
            // The NOTE check comes first, so a note node gets label colors at any level.
            if (Type == MMNodeType.NOTE)
            {
                SetSkinAttribute(skinModel.labelNodeBorderColor, skinModel.labelNodeBackColor, skinModel.labelNodeTextColor);
            }
            else if (Level == 0)
            {
                SetSkinAttribute(skinModel.rootNodeBorderColor, skinModel.rootNodeBackColor, skinModel.rootNodeTextColor);
            }
            else if (Level == 1)
            {
                SetSkinAttribute(skinModel.mainNodeBorderColor, skinModel.mainNodeBackColor, skinModel.mainNodeTextColor);
            }
            else
            {
                SetSkinAttribute(skinModel.normalNodeBorderColor, skinModel.normalNodeBackColor, skinModel.normalNodeTextColor);
            }
            // Recursion covers all Childs, folded ones included.
            foreach (MMBaseNode child in Childs)
            {
                child.SetSkinAttribute(skinModel, layoutName);
            }
        }

        protected virtual void SetSkinAttribute(Color borderColor, Color backColor, Color textColor)
        {
            // Colors are stored in the model as hex strings but not saved here; Invalidate
            // repaints the background control.
            NodeModel.CurrentBorderColor = ColorUtil.ColorToHex(borderColor);
            NodeModel.CurrentContentColor = ColorUtil.ColorToHex(backColor);
            NodeModel.CurrentTextColor = ColorUtil.ColorToHex(textColor);
            if (BackCtrl != null)
            {
                BackCtrl.NormalBorderColor = borderColor;
                BackCtrl.NormalBackgroundColor = backColor;
                BackCtrl.Invalidate();
            }
        }

        /// <summary>
        /// 布局类型改变后，整棵子树重新排列内部控件（展开按钮的位置）
        /// </summary>
        public void SetLayoutAttribute(PageLayoutType layoutType)
        {
            // All children are visited, folded ones too, so hidden nodes are already arranged when
            // unfolded.
            RefreshInnerLayout();
            foreach (MMBaseNode child in Childs)
            {
                child.SetLayoutAttribute(layoutType);
            }
        }
        #endregion

        #region 供子类重写
        public virtual Dictionary<string, string> RecordOrgCtrlInfo()
        {
            return new Dictionary<string, string>();
        }

        public virtual void MeasureNodeSize()
        {
        }

        public virtual void RefreshInnerLayout()
        {
        }

        /// <summary>
        /// The base, like ReloadImage, only forwards to the children; an override that skips the
        /// base call stops the walk at that node.
        /// </summary>
        public virtual void UnloadImage()
        {
            foreach (MMBaseNode child in Childs)
            {
                child.UnloadImage();
            }
        }

        public virtual void ReloadImage()
        {
            foreach (MMBaseNode child in Childs)
            {
                child.ReloadImage();
            }
        }
        #endregion

        #region 内容
        public string GetContent()
        {
            return NodeModel.NodeString;
        }

        /// <summary>
        /// 插入公式窗口生成的公式：id为已有公式的formulaLocation时替换它，否则加在最后；保存并重新布局
        /// </summary>
        public void InsertFormula(FormulaData data)
        {
            int location;
            // A non-numeric id, or one that matches no formulaLocation, adds a new formula.
            FormulaModel formula = int.TryParse(data.id, out location)
                ? NodeModel.FormulaModels.FirstOrDefault(p => p.formulaLocation == location)
                : null;
            if (formula == null)
            {
                // The new location is one past the highest: locations 0 and 2 give 3, and the
                // first formula gets 0.
                formula = new FormulaModel { formulaLocation = NodeModel.FormulaModels.Count == 0 ? 0 : NodeModel.FormulaModels.Max(p => p.formulaLocation) + 1 };
                NodeModel.FormulaModels.Add(formula);
            }
            formula.formulaLatex = data.latex;
            formula.formulaBase64 = data.image;
            new NodeRepository(ParentPage.DatabaseType).SaveToDatabase(NodeModel);
            // NodeSize is zeroed as in ChangeParent, then the inner and page layouts are refreshed
            // for the formula's new size.
            NodeModel.NodeSize = new KeyValuePair<int, int>(0, 0);
            RefreshInnerLayout();
            GraphCanvas.EnbaleReflushLayout = true;
            ParentPage.RefreshLayout();
        }

        /// <summary>
        /// 用户拖动改变节点宽度后，记录当前布局下的最大宽度并保存
        /// </summary>
        protected void SaveNodeMaxWith(double maxWidth)
        {
            // The cast truncates, so 180.7 becomes 180. The width is recorded under the current
            // layout name before the model is saved.
            NodeModel.MaxWidth = (int)maxWidth;
            NodeRepository repository = new NodeRepository(ParentPage.DatabaseType);
            repository.AddCustomContentWidth(ParentPage.GetLayoutName(), NodeModel.MaxWidth, NodeModel);
            repository.SaveToDatabase(NodeModel);
        }
        #endregion

        #region 右键菜单
        protected ContextMenu CreateMenu()
        {
            ContextMenu menu = new ContextMenu();
            // Student and Unity clients get an empty menu.
            if (ParentPage.ClientType == ClientType.Student || ParentPage.ClientType == ClientType.Unity)
            {
                return menu;
            }
            // Note nodes cannot get children from the menu.
            if (Type != MMNodeType.NOTE)
            {
                menu.MenuItems.Add(Util.CreateMenuItem("新建子节点", (s, e) => ParentPage.AddNodeFromEnter(this)));
                menu.MenuItems.Add(Util.CreateMenuItem("新建标注子节点", (s, e) => ParentPage.AddNodeFromShiftTab(this)));
            }
            // The window is created with the menu, so its page has loaded by the first 插入公式.
            FormulaWebForm.GetInstance();
            menu.MenuItems.Add(Util.CreateMenuItem("插入公式", (s, e) => FormulaWebForm.GetInstance(this).ShowOut()));
            // The root (Level 0) cannot be deleted.
            if (Level > 0)
            {
                menu.MenuItems.Add(Util.CreateMenuItem("删除", (s, e) => DeleteWithUndo()));
            }
            return menu;
        }

        private void DeleteWithUndo()
        {
            // The position is read before deleting, while the node is still in its parent's lists;
            // undo re-adds this same control at that index.
            NodeIndex index = GetOrIndex();
            ParentPage.UndoMG.RunAndRegisterUndoAction(() => ParentPage.DeleteNode(this), () => ParentPage.AddNodeControl(this, index));
        }

        protected void Item_GotoContentMap_Click(object sender, EventArgs e)
        {
            // The clicked item's position within its menu picks the map, so these items must
            // follow ContentMapModels' order with nothing before them.
            MapModel mapModel = NodeModel.ContentMapModels[((MenuItem)sender).Index];
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<Notify.ShowPage>().Publish(mapModel.Identifier);
        }
        #endregion
    }
}
