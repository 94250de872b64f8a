/*
 * Draws the rounded background and borders behind a node on a GraphCanvas, and for Web clients
 * turns mouse input on it into two gestures. Pressing one of the 3-pixel strips at the left or
 * right edge resizes the node's text box. Pressing anywhere else starts a drag: the page's move
 * helper follows the cursor, a drop target is picked, and the node is reordered among its siblings
 * as it passes them. MouseDown sets the mode flags, MouseMove acts on them, and MouseUp saves the
 * result through a NodeRepository and clears them.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Business.BusinessModel;
using Business.BusinessModel.Model;
using Business.BusinessModel.Repository;
using GraphicsLayoutHelper.NodeControl;
using Business.Enum;
using Infrastucture;
using Infrastucture.EventNames;

namespace GraphicsLayoutHelper
{
    public class NormalNodeBackLevel : MMBaseNodeBackLevel
    {
        #region 私有变量
        /// <summary>
        /// Rebuilt by OnSizeChanged and filled by OnPaint; it is null until the first size change,
        /// and until then no background is drawn.
        /// </summary>
        GraphicsPath _backGroundpath;
        static readonly int defSideWidth = 3;
        /// <summary>
        /// Holds the right strip at index 0 and the left strip at index 1, in the order
        /// RefreshRightSideRect adds them; the list is empty until the first size change.
        /// </summary>
        List<Rectangle> _sideRects;
        /// <summary>
        /// _isMouseDown marks a move gesture and _isMouseBorderSizeDown marks a resize gesture;
        /// MouseDown sets at most one of them, and MouseUp checks resize first.
        /// </summary>
        bool _isMouseDown = false;
        bool _isMouseBorderSizeDown;
        bool _isDownInLeftSideRegion;
        bool _isDownInRightSideRegion;


        //移动节点用
        MMBaseNode _currMoveTargetNode = null;
        /// <summary>
        /// True from MouseDown until the first move past the 5-pixel threshold, so the children are
        /// hidden and the layout redrawn only once per drag.
        /// </summary>
        bool _flag = false;
        bool _orgFold;
        /// <summary>
        /// Cursor positions are in screen coordinates; _mouseDownPosInBack is the press point
        /// inside this control.
        /// </summary>
        Point _currMouseScreenPos;
        Point _mouseDownPosInBack;
        Point _mouseDownPos;
        Point _movePictureBoxOrPos;
        Point _nodeSourcePosition;

        //调整长度用
        Point _targetNodeorPosition;
        Size _textBoxorSize;

        #endregion
        public NormalNodeBackLevel(GraphCanvas parentPage,MMBaseNode targetNode)

        {
            this.DoubleBuffered = true;
            ParentPage = parentPage;
            CanRedraw = true;
            _sideRects = new List<Rectangle>();
            MouseHoverBorderWidth = 2;
            MouseHoverBorderRadius = 4;
            TopCtrlBorderWidth = 1;
            TopCtrlBorderRadius = 4;
            TargetNode = targetNode;
            // Mouse handlers are attached only for a non-null node on a Web client; otherwise the
            // control ignores mouse input.
            if (TargetNode != null && TargetNode.ParentPage.ClientType == ClientType.Web)
            {
                this.MouseDown += BackControl_MouseDown;
                this.MouseMove += BackControl_MouseMove;
                this.MouseUp += BackControl_MouseUp;
                this.MouseDoubleClick += TextBoxBackLevel_MouseDoubleClick;
            }
        }

        /// <summary>
        /// A left double-click opens the node's editor; the cast requires the node to be a
        /// WPFNormalNode.
        /// </summary>
        void TextBoxBackLevel_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                (this.TargetNode as WPFNormalNode).OpenEditor("");
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Paths and side strips are rebuilt on every size change. OnPaint and the hit tests
            // use these cached values, so they always match the current size. The old paths are
            // disposed first.
            _backGroundpath?.Dispose();
            NormalBorderPath?.Dispose();
            MouseHoverBorderPath?.Dispose();
            _backGroundpath = GetFillPath();
            NormalBorderPath = GetBorderPath();
            MouseHoverBorderPath = GetFocuBorderPath();
            RefreshRightSideRect();
        }

        /// <summary>
        /// Drawing order is fill, then click border, then normal border, then hover border, so the
        /// hover outline covers the others where they overlap. Each brush and pen is created and
        /// disposed per paint, and errors are published instead of thrown.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            try
            {
                var b = new SolidBrush(NormalBackgroundColor);

                if (_backGroundpath != null)
                {
                    e.Graphics.FillPath(b, _backGroundpath);
                }
                b.Dispose();


                if (IsMouseClick && this.MouseHoverBorderPath != null)
                {
                    var dp = new Pen(MouseClickBorderColor, MouseHoverBorderWidth);
                    dp.LineJoin = LineJoin.Round;
                    dp.StartCap = LineCap.Round;
                    e.Graphics.DrawPath(dp,  this.MouseHoverBorderPath);
                    dp.Dispose();
                }

                if (NormalBorderPath != null)
                {
                    var dp = new Pen(NormalBorderColor, TopCtrlBorderWidth);
                    dp.LineJoin = LineJoin.Round;
                    dp.StartCap = LineCap.Round;
                    e.Graphics.DrawPath(dp, NormalBorderPath);
                    dp.Dispose();
                }

                if (IsMouseHover && this.MouseHoverBorderPath != null)
                {
                    var pen = new Pen(MouseHoverBorderColor, MouseHoverBorderWidth);
                    pen.LineJoin = LineJoin.Round;
                    pen.StartCap = LineCap.Round;
                    e.Graphics.DrawPath(pen, this.MouseHoverBorderPath);
                    pen.Dispose();
                }



            }
            catch (Exception ex)
            {
                var trackedMessage = new Infrastucture.EventNames.TrackedMessage(this.GetType().FullName, Infrastucture.EventNames.MessageType.Error, ex);
                Infrastucture.EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<Infrastucture.EventNames.SendMessageEvent>().Publish(trackedMessage);
            }
        }


        //可调整节点长度,也可移动节点位置
        void BackControl_MouseUp(object sender, MouseEventArgs e)
        {
            // On every release the node is shown again and the move helper and tip label are
            // hidden, whichever gesture was in progress, if any.
            TargetNode.Show();
            TargetNode.ParentPage.HideNodeMoveHelper();
            TargetNode.ParentPage.HideNodeMoveTipLable();
            //更新数据
            var nodeRespository = new Business.BusinessModel.Repository.NodeRepository(this.ParentPage.DatabaseType);
            // Resize: the dragged width becomes TextBoxMaxWidth, replacing the 0 held during the
            // drag. That width is stored as custom content width for the current layout, and then
            // the node model is saved and the layout rebuilt.
            if (_isMouseBorderSizeDown)
            {
                (this.TargetNode as MMNormalNode).TextBoxMaxWidth = (this.TargetNode as MMNormalNode).TextBox.Width;
                nodeRespository.AddCustomContentWidth(TargetNode.ParentPage.GetLayoutName(), (this.TargetNode as MMNormalNode).TextBoxMaxWidth, (this.TargetNode as MMNormalNode).NodeModel);
                TargetNode.ParentPage.RefreshPageCtrlOrgInfo();
                nodeRespository.SaveToDatabase(((TargetNode) as MMNormalNode).NodeModel);
                this._isMouseBorderSizeDown = false;
                this._isDownInLeftSideRegion = false;
                this._isDownInRightSideRegion = false;
                TargetNode.ParentPage.ClearDrawConnectPathImage();
                TargetNode.ParentPage.RefreshLayout();

                (TargetNode as MMNormalNode).OnDragBorder = false;
            }
            else if (_isMouseDown)
            {
                this._isMouseDown = false;

                TargetNode.ParentPage.IsOnMoveNode = false;
                TargetNode.IsOnMove = false;

                //显示出所有子节点
                if (!TargetNode.Folded)
                {
                    TargetNode.SetAllChildNodesVisible(true);
                }

                // A drop onto the root is ignored. Any other target becomes the new parent and is
                // unfolded, so the moved node stays visible.
                if (this._currMoveTargetNode != null && this._currMoveTargetNode.Type != MMNodeType.ROOT)
                {
                    TargetNode.ParentNode.RemoveChildNode(TargetNode.Id);
                    this._currMoveTargetNode.AddChildNode(TargetNode);
                    TargetNode.ParentPage.RefreshLayout();

                    if (this._currMoveTargetNode.Folded)
                    {
                        this._currMoveTargetNode.ChangeMyFoldState(false, true);
                    }
                }
                this._currMoveTargetNode = null;

                // When HasChangeIndex is set, the parent's model is saved; the flag is reset in
                // either case.
                if (TargetNode.HasChangeIndex)
                {
                    nodeRespository.SaveToDatabase(TargetNode.ParentNode.NodeModel);
                }
                TargetNode.HasChangeIndex = false;
                TargetNode.ParentPage.Refresh();
            }
        }

        void BackControl_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button starts a gesture, and pressing it also shows the click border.
            if (e.Button == MouseButtons.Left)
            {
                TargetNode.ShowMouseClickBorder();
                _mouseDownPos = Cursor.Position;
                // Edge strips win over moving, and the right strip is tested before the left; the
                // early return leaves all move state unset.
                if (this.isMouseInSideRegion(e.Location))
                {
                    var node = this.TargetNode as MMNormalNode;
                    this._targetNodeorPosition = this.TargetNode.Location;
                    this._textBoxorSize = node.TextBox.Size;

                    _isMouseBorderSizeDown = true;
                    node.OnDragBorder = true;
                    Cursor.Current = Cursors.SizeWE;
                    if (isMouseInRightSideRegion(e.Location))
                    {
                        _isDownInRightSideRegion = true;
                        return;
                    }
                    if (isMouseInLeftSideRegion(e.Location))
                    {
                        _isDownInLeftSideRegion = true;
                    }
                    return;
                }
                else
                {
                    _isMouseDown = true;
                    _flag = true;
                    // Level 0 nodes get no move helper, and MouseMove returns early for them, so
                    // they cannot be dragged.
                    if (TargetNode.Level != 0)
                    {
                        TargetNode.ParentPage.InitNodeMoveHelper(TargetNode);
                    }

                    this._mouseDownPosInBack = e.Location;
                    // The helper's location at the press is the base that later cursor deltas are
                    // added to.
                    this._movePictureBoxOrPos = TargetNode.ParentPage.MoveHelper.Location;

                    this._nodeSourcePosition = TargetNode.Location;
                    this._orgFold = TargetNode.Folded;

                }

            }
        }

        void BackControl_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                _currMouseScreenPos = Cursor.Position;

                // The resize cursor is shown whenever the pointer is over a strip, even with no
                // button down.
                if (isMouseInSideRegion(e.Location))
                {
                    Cursor.Current = Cursors.SizeWE;
                }

                if (_isMouseBorderSizeDown)
                {
                    this.TargetNode.BringToFront();
                    // Page redraw is switched off and SetDrawConnectPathImage is called on each
                    // resize step; MouseUp later calls ClearDrawConnectPathImage and
                    // RefreshLayout.
                    this.TargetNode.ParentPage.CanReDraw = false;
                    this.TargetNode.ParentPage.SetDrawConnectPathImage();
                    // Left edge: width 120 dragged 20 px left gives drtX -20, newW 140, and the
                    // node moves 20 px left so its right edge stays put, also at the minimum width.
                    // Right edge: 20 px right gives 140 with the node fixed.
                    var drtX = this._currMouseScreenPos.X - this._mouseDownPos.X;
                    var newW = 0;
                    var viewX = 0;

                    if (_isDownInLeftSideRegion)
                    {
                        newW = this._textBoxorSize.Width - drtX;
                        // The shift is capped at the width minus TextBoxMinWidth. For a width of
                        // 120 and a minimum of 40, dragging 100 px right gives min(100, 80) = 80,
                        // which matches the width clamped to 40 below.
                        this.TargetNode.Location = new Point(this._targetNodeorPosition.X + Math.Min(drtX, this._textBoxorSize.Width - ((MMNormalNode)this.TargetNode).TextBoxMinWidth), this._targetNodeorPosition.Y);
                    }
                    else if (_isDownInRightSideRegion)
                    {
                        newW = this._textBoxorSize.Width + drtX;
                    }

                    var tmpNode = this.TargetNode as MMNormalNode;
                    // viewX is never changed, so TextBoxMaxWidth stays 0 for the whole drag;
                    // MouseUp sets it to the final width.
                    tmpNode.TextBoxMaxWidth = viewX;

                    // Widths below the minimum are raised to it. With a minimum of 40, dragging
                    // the right edge of a 120-wide box 100 px left gives newW 20, which is set to
                    // 40.
                    tmpNode.TextBox.Width = newW < tmpNode.TextBoxMinWidth ? tmpNode.TextBoxMinWidth : newW;

                }
                else if (_isMouseDown)
                {
                    if (TargetNode.Level == 0)
                    {
                        return;
                    }


                    int drtX = this._currMouseScreenPos.X - this._mouseDownPos.X;
                    int drtY = this._currMouseScreenPos.Y - this._mouseDownPos.Y;

                    // The helper follows the cursor by the same screen delta from its start
                    // position, even before the threshold is passed.
                    TargetNode.ParentPage.MoveHelper.Location = new Point(this._movePictureBoxOrPos.X + drtX, this._movePictureBoxOrPos.Y + drtY);
                    TargetNode.ParentPage.MoveHelper.BringToFront();
                    // A move counts as a drag once either axis passes 5 pixels, for example drtX 3
                    // with drtY 6; only then is the node hidden and the helper shown.
                    if (Math.Abs(drtX) > 5 || Math.Abs(drtY) > 5)
                    {
                        Cursor.Current = Cursors.SizeAll;
                        TargetNode.Hide();
                        TargetNode.ParentPage.MoveHelper.Show();
                        TargetNode.IsOnMove = true;
                        TargetNode.ParentPage.IsOnMoveNode = true;

                        if (this._flag)
                        {
                            //隐藏所有子节点
                            TargetNode.SetAllChildNodesVisible(false);
                            TargetNode.ParentPage.RefreshLayout();
                            TargetNode.ParentPage.DrawConnectPaths();
                            this._flag = false;
                        }
                    }

                    // Adding the press offset to the helper location keeps this point on the
                    // grabbed spot; it is used both to pick the drop target and to compute the
                    // insert index.
                    Point targetMousePos = new Point(TargetNode.ParentPage.MoveHelper.Location.X + _mouseDownPosInBack.X, TargetNode.ParentPage.MoveHelper.Location.Y + _mouseDownPosInBack.Y);

                    _currMoveTargetNode = TargetNode.SelectMoveTargetNode(targetMousePos);
                    if (_currMoveTargetNode != null)
                    {
                        // A root target leaves the tip label as it was, and a null target hides
                        // it.
                        if (_currMoveTargetNode.Type != MMNodeType.ROOT)
                        {
                            TargetNode.ParentPage.ShowNodeMoveTipLable(this._currMoveTargetNode);
                        }
                    }
                    else
                    {
                        TargetNode.ParentPage.HideNodeMoveTipLable();
                    }

                    #region 拖动节点逻辑部分
                    try
                    {
                        // The drop target's indexes in the parent's left and right child lists (-1
                        // where absent) and this node's index among all of the parent's children
                        // make up the state the new insert index is compared against.
                        int leftIndex = -1;
                        int rightIndex = -1;
                        if (this.TargetNode.ParentNode.LeftChilds != null && this.TargetNode.ParentNode.LeftChilds.Contains(this._currMoveTargetNode))
                        {
                            leftIndex = this.TargetNode.ParentNode.LeftChilds.IndexOf(this._currMoveTargetNode);
                        }

                        if (this.TargetNode.ParentNode.RightChilds != null && this.TargetNode.ParentNode.RightChilds.Contains(this._currMoveTargetNode))
                        {
                            rightIndex = this.TargetNode.ParentNode.RightChilds.IndexOf(this._currMoveTargetNode);
                        }

                        var lastInfo = new NodeIndex(leftIndex, rightIndex, this.TargetNode.ParentNode.Childs.IndexOf(this.TargetNode));

                        var currNodeIndex = TargetNode.ParentPage.LayoutHelper.GetNodeInsertIndexWithMousePosition(TargetNode, targetMousePos, _nodeSourcePosition);
                        if (currNodeIndex == null)
                        {
                            // A null insert index ends the handler here; the drop target picked
                            // above is kept.
                            return;
                        }

                        // The node moves only for a non-negative total index that differs from the
                        // last state; the second EqualsTo argument is true when the parent is the
                        // root.
                        if (currNodeIndex.TotalIndex >= 0 && !currNodeIndex.EqualsTo(lastInfo, this.TargetNode.ParentNode.ParentNode == null))
                        {
                            // On the UI thread, Invoke runs the delegate before it returns.
                            // Storing the new location in _nodeSourcePosition makes the next
                            // insert index relative to where the node now sits.
                            this.Invoke(new EventHandler((a, b) =>
                            {
                                this.TargetNode.MoveToParentNode(TargetNode.ParentNode, currNodeIndex);
                                TargetNode.ParentPage.RefreshPartLayout(TargetNode.ParentNode);
                                _nodeSourcePosition = this.TargetNode.Location;
                                TargetNode.ParentPage.Refresh();
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A reorder failure is published as an error and not rethrown.
                        var trackedMessage = new Infrastucture.EventNames.TrackedMessage(this.GetType().FullName, Infrastucture.EventNames.MessageType.Error, ex);
                        Infrastucture.EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<Infrastucture.EventNames.SendMessageEvent>().Publish(trackedMessage);
                    }


                    #endregion

                }

            }
            catch (Exception ex)
            {
                var trackedMessage = new Infrastucture.EventNames.TrackedMessage(this.GetType().FullName, Infrastucture.EventNames.MessageType.Error, ex);
                Infrastucture.EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<Infrastucture.EventNames.SendMessageEvent>().Publish(trackedMessage);
            }
        }

        bool isMouseInLeftSideRegion(Point p)
        {
            // Before the first size change the list is empty, so both side tests return false.
            if (this._sideRects.Count != 2)
            {
                return false;
            }
            return this._sideRects[1].Contains(p);
        }

        bool isMouseInRightSideRegion(Point p)
        {
            if (this._sideRects.Count != 2)
            {
                return false;
            }
            return this._sideRects[0].Contains(p);
        }

        /// <summary>
        /// 鼠标在左右侧区域
        /// </summary>
        bool isMouseInSideRegion(Point p)
        {
            foreach (Rectangle r in _sideRects)
            {
                if (r.Contains(p))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set from the constructor argument and used for the repository's database type and the
        /// client-type check; layout calls go through TargetNode.ParentPage.
        /// </summary>
        GraphCanvas ParentPage { get; set; }

        public override void ShowMouseClickBorder(bool value)
        {
            // Invalidates on every call, even when the value is unchanged.
            IsMouseClick = value;
            this.Invalidate();
        }

        public override void ShowMouseHoverBorder(bool value)
        {
            // A null ParentPage makes the call do nothing. Hover borders are shown only on Web
            // clients, and the control repaints only when the hover state actually changes.
            if (this.ParentPage == null)
            {
                return;
            }
            if (ParentPage.ClientType == ClientType.Web)
            {
                if (IsMouseHover != value)
                {
                    IsMouseHover = value;
                    this.Invalidate();
                }
            }
        }

        public override GraphicsPath GetMovePictureClipPath()
        {
            int x = 0;
            int y = 0;
            int width = this.Width;
            int height = this.Height;
            Rectangle rect = new Rectangle(x, y, width, height);
            // Covers the whole control with a corner radius one larger than GetRadius, unlike the
            // inset paths used for painting.
            return Util.GetRoundRectanglePath(rect, GetRadius() + 1);
        }


        /// <summary>
        /// 获取控件区域
        /// </summary>
        public void SetRegion()
        {
            // Clips the control to its rounded client rectangle, so the area outside the corners
            // is no longer part of it for drawing or mouse input.
            GraphicsPath gp = Util.GetRoundRectanglePath(this.ClientRectangle, GetRadius());
            this.Region = new Region(gp);
        }

        private void RefreshRightSideRect()
        {
            _sideRects = new List<Rectangle>();

            // A new list replaces the old one each time. For a width of 100 the right strip is
            // (97, 0, 3, Height) and the left is (0, 0, 3, Height); adding the right strip first
            // is what puts it at index 0.
            Rectangle r = new Rectangle(this.Width - defSideWidth, 0, defSideWidth, this.Height);
            Rectangle l = new Rectangle(0, 0, defSideWidth, this.Height);

            _sideRects.Add(r);
            _sideRects.Add(l);
        }


        /// <summary>
        /// 获取填充区域的形状
        /// </summary>
        /// <returns></returns> 
        GraphicsPath GetFillPath()
        {
            int x = 2 * TopCtrlBorderWidth;
            int y = 2 * TopCtrlBorderWidth;
            // The fill is inset by twice the border width on each side, plus one more pixel; a
            // border of 1 on a 100 by 30 control gives (2, 2, 95, 25).
            int width = this.Width - TopCtrlBorderWidth * 4 - 1;
            int height = this.Height - TopCtrlBorderWidth * 4 - 1;
            Rectangle fillPath = new Rectangle(x, y, width, height);

            return Util.GetRoundRectanglePath(fillPath, GetRadius());
        }

        public void SetNodeNormalRegion()
        {


        }

        public void SetNodeFocusRegion()
        {

        }

    }
}
