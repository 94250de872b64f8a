/*
 * Layout and tree tests for the mind-map page, built on ImageTree: six image nodes with fixed
 * bitmap sizes, attached by hand to a page on a shown form. Each test makes its own tree in a
 * using block, lays it out with a helper through ImageTree.Layout, then checks positions,
 * visibility, links between views and models, drag insert indexes, connector pixels or the undo
 * manager. The fixture clears the static GraphCanvas.EnbaleReflushLayout flag, which therefore
 * stays cleared for the tests that follow.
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
using GraphicsLayoutHelper;
using GraphicsLayoutHelper.NodeControl;
using Xunit;

namespace Tests.Layout
{
    /// <summary>
    /// A page of image nodes on a shown form: root R with main topics A, B, C; A has A1 and A2.
    /// Student client, so the repositories write nothing.
    /// </summary>
    public sealed class ImageTree : IDisposable
    {
        public readonly Form Form = new Form { Size = new Size(1200, 900) };
        public readonly GraphCanvas Page;
        public readonly MMImageNode Root, A, B, C, A1, A2;

        public ImageTree(PageLayoutType layoutType)
        {
            // The flag is static, so clearing it affects every page in the test process, not only
            // this one.
            GraphCanvas.EnbaleReflushLayout = false;
            Panel panel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            Form.Controls.Add(panel);
            // The page starts from an empty MapModel that holds only the layout type; no data is
            // loaded, and the nodes are attached below.
            Page = new GraphCanvas(ClientType.Student, panel, new MapModel { LayoutType = layoutType });
            // The root gets RIGHT, A and its children LEFT, and B and C RIGHT; this gives the
            // classical layout one left and two right main topics.
            Root = Add(null, 120, 60, MMNodeDirection.RIGHT);
            A = Add(Root, 80, 40, MMNodeDirection.LEFT);
            B = Add(Root, 60, 30, MMNodeDirection.RIGHT);
            C = Add(Root, 100, 50, MMNodeDirection.RIGHT);
            A1 = Add(A, 50, 50, MMNodeDirection.LEFT);
            A2 = Add(A, 70, 20, MMNodeDirection.LEFT);
            Form.Show();
            Page.Show();
        }

        public IEnumerable<MMImageNode> All
        {
            get { return new[] { Root, A, B, C, A1, A2 }; }
        }

        /// <summary>
        /// Each node is wired in four places: its image bitmap, its parent's children, the page's
        /// controls and the page's NodeList. The root has a null parent, so it skips the second.
        /// </summary>
        private MMImageNode Add(MMBaseNode parent, int width, int height, MMNodeDirection direction)
        {
            NodeModel model = new NodeModel { NodeType = MMNodeType.IMAGE, NodeDirection = direction };
            MMImageNode node = new MMImageNode(model, Page, parent);
            node.LoadImageFromImage(new Bitmap(width, height));
            parent?.AddChildNode(node);
            Page.Controls.Add(node);
            Page.NodeList.Add(node);
            return node;
        }

        /// <summary>
        /// The helper's size pass runs from the root first, then the tree is placed with the root
        /// at (0, 0). The width returned by ref is not used, and tests call this again after
        /// folding to recompute positions.
        /// </summary>
        public void Layout(BaseLayoutHelper helper)
        {
            int width = 0;
            helper.CaculateNodeSizeRecursively(Root, ref width);
            helper.LayoutNodeAndSubnodes(Root, new Point(0, 0), false);
        }

        public void Dispose()
        {
            // Disposing the form disposes every control in its control tree.
            Form.Dispose();
        }
    }

    public class NodeTreeTests
    {
        /// <summary>
        /// Each row pairs a page layout type with its helper, and the theory runs once per row;
        /// BracketMap has no row.
        /// </summary>
        public static IEnumerable<object[]> Layouts()
        {
            yield return new object[] { PageLayoutType.VERTICAL, new VerticalLayoutHelper() };
            yield return new object[] { PageLayoutType.HORIZONTAL, new HorizentalLayoutHelper() };
            yield return new object[] { PageLayoutType.CLASSICAL, new ClassicalLayoutHelper() };
        }

        [Theory]
        [MemberData(nameof(Layouts))]
        public void LayoutPlacesEachChildOnItsSideWithoutOverlap(PageLayoutType layoutType, BaseLayoutHelper helper)
        {
            using (ImageTree tree = new ImageTree(layoutType))
            {
                tree.Layout(helper);
                List<MMImageNode> nodes = tree.All.ToList();
                foreach (MMImageNode node in nodes)
                {
                    // Every node must lie at non-negative coordinates and share no area with
                    // another node; touching edges pass, since IntersectsWith uses strict
                    // comparisons. The message names the failing node.
                    Assert.True(node.Left >= 0 && node.Top >= 0, node.Name);
                    Assert.False(nodes.Any(other => other != node && other.Bounds.IntersectsWith(node.Bounds)), "overlap");
                }
                foreach (MMImageNode child in nodes.Where(p => p.ParentNode != null))
                {
                    Rectangle parent = child.ParentNode.Bounds;
                    // Side rules: VERTICAL puts each child strictly below its parent, CLASSICAL
                    // puts LEFT children strictly to the left, and every other case strictly to
                    // the right. So in HORIZONTAL the LEFT direction of A and its children is
                    // expected to have no effect.
                    if (layoutType == PageLayoutType.VERTICAL)
                    {
                        Assert.True(child.Top > parent.Bottom);
                    }
                    else if (layoutType == PageLayoutType.CLASSICAL && child.NodeModel.NodeDirection == MMNodeDirection.LEFT)
                    {
                        Assert.True(child.Right < parent.Left);
                    }
                    else
                    {
                        Assert.True(child.Left > parent.Right);
                    }
                }
                // The clip rectangle of the whole tree must fit inside the size the helper reports
                // for the root's subtree.
                Size total = helper.GetTotalNeedsSizeForNode(tree.Root);
                Rectangle clip = tree.Root.GetNodeTreeClipSize();
                Assert.True(clip.Width <= total.Width && clip.Height <= total.Height);
            }
        }

        [Fact]
        public void FoldingHidesTheSubtreeAndTheLayoutLeavesItOut()
        {
            using (ImageTree tree = new ImageTree(PageLayoutType.VERTICAL))
            {
                VerticalLayoutHelper helper = new VerticalLayoutHelper();
                // A1 has HideSubNode set but has no children, so the first layout still shows
                // every node. This flag makes A1 report Folded after configAllFoldState further
                // down.
                tree.A1.NodeModel.HideSubNode = true;
                tree.Layout(helper);
                int unfoldedWidth = helper.GetTotalNeedsSizeForNode(tree.Root).Width;

                // Folding the root must hide all five descendants, so the root's subtree, laid out
                // again, needs exactly the root's own size.
                tree.Root.ChangeMyFoldState(true, false);
                Assert.True(tree.Root.Folded);
                Assert.All(tree.All.Skip(1), node => Assert.False(node.Visible));
                tree.Layout(helper);
                Assert.Equal(tree.Root.Size, helper.GetTotalNeedsSizeForNode(tree.Root));

                tree.Root.ChangeMyFoldState(false, false);
                // With true as the second argument, the test expects A's model to keep
                // HideSubNode. B stays visible while A's children hide, and the smaller width
                // shows that the layout leaves the hidden subtree out.
                tree.A.ChangeMyFoldState(true, true);
                Assert.True(tree.A.NodeModel.HideSubNode);
                Assert.True(tree.B.Visible);
                Assert.False(tree.A1.Visible);
                tree.Layout(helper);
                Assert.True(helper.GetTotalNeedsSizeForNode(tree.Root).Width < unfoldedWidth);

                tree.A.NodeModel.HideSubNode = false;
                // configAllFoldState rebuilds the fold state from the models: A unfolds because
                // its flag was cleared, and A1 shows as folded because of the flag set at the
                // start.
                tree.Root.configAllFoldState();
                Assert.False(tree.A.Folded);
                Assert.True(tree.A1.Visible);
                Assert.True(tree.A1.Folded);

                tree.A.SetAllChildNodesVisible(false);
                Assert.False(tree.A2.Visible);
                tree.A.SetAllChildNodesVisible(true);
                Assert.True(tree.A2.Visible);

                // Collapse all folds the main topics, not the root, which has no fold button.
                tree.Root.ChangeAllChildFoldState(true, true);
                Assert.False(tree.Root.Folded);
                Assert.True(tree.A.Visible && tree.A.Folded);
                Assert.False(tree.A1.Visible || tree.A2.Visible);
            }
        }

        [Fact]
        public void MoveAndChangeParentKeepViewsAndModelsInStep()
        {
            using (ImageTree tree = new ImageTree(PageLayoutType.VERTICAL))
            {
                tree.Layout(new VerticalLayoutHelper());
                // With both side indexes -1 and TotalIndex 2, A moves from first to last, so the
                // children become B, C, A.
                tree.A.MoveToParentNode(tree.Root, new NodeIndex(-1, -1, 2));
                Assert.Equal(2, tree.A.GetOrIndex().TotalIndex);
                Assert.True(tree.A.HasChangeIndex);
                Assert.Equal(new[] { tree.B, tree.C, tree.A }, tree.Root.Childs);
                // The view children and the model's SubNodeModels must stay in the same order
                // after the move.
                Assert.Equal(tree.Root.Childs.Select(p => p.NodeModel), tree.Root.NodeModel.SubNodeModels);

                // With a null index, B becomes A1's first child and must be unlinked from the root
                // on both the view side and the model side. Level 3 counts the root as 0: root, A,
                // A1, B.
                tree.B.ChangeParent(tree.A1, null);
                Assert.Same(tree.A1, tree.B.ParentNode);
                Assert.Equal(0, tree.B.GetOrIndex().TotalIndex);
                Assert.Same(tree.A1.NodeModel, tree.B.NodeModel.ParentNodeModel);
                Assert.Equal(tree.A1.NodeModel.Identifier, tree.B.NodeModel.ParentIdentifier);
                Assert.DoesNotContain(tree.B, tree.Root.Childs);
                Assert.DoesNotContain(tree.B.NodeModel, tree.Root.NodeModel.SubNodeModels);
                Assert.Equal(3, tree.B.Level);

                // The check holds in either direction: A1 (the parent) with B, and B with A (its
                // grandparent); C is unrelated to B.
                Assert.True(tree.A1.IsPaternity(tree.B));
                Assert.True(tree.B.IsPaternity(tree.A));
                Assert.False(tree.C.IsPaternity(tree.B));
                // The ids come in depth-first order, the node itself first and then each child's
                // subtree in turn: A, A1, then B (now under A1), then A2.
                Assert.Equal(new[] { tree.A.Id, tree.A1.Id, tree.B.Id, tree.A2.Id }, tree.Root.GetAllDeleteChildIds(tree.A.Id));
            }
        }

        [Fact]
        public void DropFromTheRootsLeftSideUpdatesTheSideListsAndBothFoldButtons()
        {
            using (ImageTree tree = new ImageTree(PageLayoutType.CLASSICAL))
            {
                tree.Layout(new ClassicalLayoutHelper());
                // B has no children yet, so its fold button is hidden.
                Assert.False(tree.B.ExpandButton.Visible);
                // A is the root's only LEFT topic, so moving it under B empties both the view and
                // the model left lists and shows B's fold button now that B has a child.
                tree.A.ChangeParent(tree.B, null);
                Assert.Empty(tree.Root.LeftChilds);
                Assert.Empty(tree.Root.NodeModel.LeftNodeModels);
                Assert.Equal(new[] { tree.B.NodeModel, tree.C.NodeModel }, tree.Root.NodeModel.RightNodeModels);
                Assert.True(tree.B.ExpandButton.Visible);

                // Moving A on to C leaves B childless again, which hides B's button and shows C's.
                tree.A.ChangeParent(tree.C, null);
                Assert.False(tree.B.ExpandButton.Visible);
                Assert.True(tree.C.ExpandButton.Visible);
            }
        }

        [Fact]
        public void TheDropTipShowsAboveTheTargetFilledWithItsRed()
        {
            using (ImageTree tree = new ImageTree(PageLayoutType.CLASSICAL))
            {
                tree.Layout(new ClassicalLayoutHelper());
                // The tip is expected to be left-aligned with B and 5 pixels above B's top.
                tree.Page.ShowNodeMoveTipLable(tree.B);
                NodeMoveTipLable tip = tree.Page.Controls.OfType<NodeMoveTipLable>().Single();
                Assert.True(tip.Visible);
                Assert.Equal(new Point(tree.B.Left, tree.B.Top - 5 - tip.Height), tip.Location);
                using (Bitmap bitmap = new Bitmap(tip.Width, tip.Height))
                {
                    tip.DrawToBitmap(bitmap, new Rectangle(Point.Empty, tip.Size));
                    // The pixel sampled sits 6 pixels in from the left edge at mid-height; red
                    // must beat both green and blue by more than 50, so any strong red shade
                    // passes.
                    Color fill = bitmap.GetPixel(6, tip.Height / 2);
                    Assert.True(fill.R > fill.G + 50 && fill.R > fill.B + 50, fill.ToString());
                }
            }
        }

        [Fact]
        public void NewImageNodeUnderALeftSideNodeKeepsItsImageAndLiesOnTheLeft()
        {
            using (ImageTree tree = new ImageTree(PageLayoutType.CLASSICAL))
            {
                // As GraphCanvas.AddImageNodeControlFromImage and AddNodeControl add it.
                MMImageNode node = new MMImageNode(new NodeModel { NodeType = MMNodeType.IMAGE }, tree.Page, tree.A);
                node.LoadImageFromImage(new Bitmap(30, 20));
                // The model is linked to A's model through the repository before the view is
                // attached, as in the page's own flow.
                new NodeRepository(tree.Page.DatabaseType).AddSubModel(node.NodeModel, null, tree.A.NodeModel);
                tree.A.AddChildNode(node);
                tree.Page.Controls.Add(node);

                // The image is unloaded before layout, yet the node is expected to keep the 30x20
                // bitmap size plus 8 pixels in each dimension.
                node.UnloadImage();
                tree.Layout(new ClassicalLayoutHelper());
                Assert.Equal(new Size(30 + 8, 20 + 8), node.Size);
                // The new model got no direction; it is expected to take LEFT from A, its
                // left-side parent, and to be placed left of A.
                Assert.Equal(MMNodeDirection.LEFT, node.NodeModel.NodeDirection);
                Assert.True(node.Right < tree.A.Left);
            }
        }

        [Fact]
        public void ClassicalDragIndexFollowsTheSideAndTheSiblingUnderThePointer()
        {
            using (ImageTree tree = new ImageTree(PageLayoutType.CLASSICAL))
            {
                ClassicalLayoutHelper helper = new ClassicalLayoutHelper();
                tree.Layout(helper);
                // A was created LEFT and B and C RIGHT, so the classical layout puts the root's
                // children into these side lists.
                Assert.Equal(new[] { tree.A }, tree.Root.LeftChilds);
                Assert.Equal(new[] { tree.B, tree.C }, tree.Root.RightChilds);

                // The pointer is 5 pixels below C, on the right side, while B is dragged; the
                // expected index is left -1, right 1, total 2.
                Point belowC = new Point(tree.C.Left + 5, tree.C.Bottom + 5);
                NodeIndex index = helper.GetNodeInsertIndexWithMousePosition(tree.B, belowC, tree.B.Location);
                Assert.Equal(new[] { -1, 1, 2 }, new[] { index.LeftIndex, index.RightIndex, index.TotalIndex });

                // A point left of the root and above A gives left slot 0 and total 0, ahead of A.
                // Dropping C there must put it first in LeftChilds and switch both its direction
                // and its model's side list to LEFT.
                Point leftOfRoot = new Point(tree.Root.Left - 10, tree.A.Top - 5);
                index = helper.GetNodeInsertIndexWithMousePosition(tree.C, leftOfRoot, tree.C.Location);
                Assert.Equal(new[] { 0, -1, 0 }, new[] { index.LeftIndex, index.RightIndex, index.TotalIndex });
                tree.C.MoveToParentNode(tree.Root, index);
                Assert.Equal(new[] { tree.C, tree.A }, tree.Root.LeftChilds);
                Assert.Equal(MMNodeDirection.LEFT, tree.C.NodeModel.NodeDirection);
                Assert.Contains(tree.C.NodeModel, tree.Root.NodeModel.LeftNodeModels);
                // EqualsTo with true also compares the side parts, so C's new index must match the
                // drop index exactly.
                Assert.True(tree.C.GetOrIndex().EqualsTo(index, true));

                // A pointer just inside the root's own bounds gives no index, and the vertical
                // helper returns null for the empty points given here.
                Assert.Null(helper.GetNodeInsertIndexWithMousePosition(tree.B, new Point(tree.Root.Left + 1, tree.Root.Top + 1), tree.B.Location));
                Assert.Null(new VerticalLayoutHelper().GetNodeInsertIndexWithMousePosition(tree.Root, Point.Empty, Point.Empty));
            }
        }

        [Theory]
        [InlineData(MMLineType.RECT)]
        [InlineData(MMLineType.CURVE)]
        public void ConnectorLinesAreDrawnToShownChildsOnly(MMLineType lineType)
        {
            using (ImageTree tree = new ImageTree(PageLayoutType.VERTICAL))
            {
                VerticalLayoutHelper helper = new VerticalLayoutHelper();
                tree.Layout(helper);
                // In the vertical layout a connector runs from A's bottom edge to A1's top edge.
                // The probe sits 3 pixels below A at the start point's x, on the line.
                Point start = tree.A.GetStartPoint();
                Point end = tree.A1.GetEndPoint();
                Assert.Equal(tree.A.Bottom, start.Y);
                Assert.Equal(tree.A1.Top, end.Y);
                Point probe = new Point(start.X, start.Y + 3);

                // While A is unfolded the probe pixel must be red; after A is folded, nothing is
                // drawn there and the pixel keeps alpha 0, as in a freshly made 32-bit ARGB
                // bitmap.
                Assert.Equal(Color.Red.ToArgb(), Draw(tree, helper, lineType).GetPixel(probe.X, probe.Y).ToArgb());
                tree.A.ChangeMyFoldState(true, false);
                Assert.Equal(0, Draw(tree, helper, lineType).GetPixel(probe.X, probe.Y).A);
            }
        }

        private static Bitmap Draw(ImageTree tree, BaseLayoutHelper helper, MMLineType lineType)
        {
            // The size matches the fixture form's 1200x900. Each call draws on a fresh bitmap, so
            // lines from an earlier draw cannot show up in the next check.
            Bitmap bitmap = new Bitmap(1200, 900);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // With the last two arguments 0, the test expects lines at the nodes' own
                // coordinates, so probe points taken from node bounds land on them.
                helper.DrawConnetPath(tree.Root, Color.Red, g, lineType, 0, 0);
            }
            return bitmap;
        }

        [Fact]
        public void UndoManagerUndoesATransactionAsOneStep()
        {
            MMUndoManager undo = new MMUndoManager();
            List<string> log = new List<string>();
            // The nested begin and end pairs around a and b form one step. The test expects the
            // third endTransaction to do nothing, so c still becomes a separate step.
            undo.beginTransaction();
            undo.RunAndRegisterUndoAction(() => log.Add("a"), () => log.Remove("a"));
            undo.beginTransaction();
            undo.RunAndRegisterUndoAction(() => log.Add("b"), () => log.Remove("b"));
            undo.endTransaction();
            undo.endTransaction();
            undo.endTransaction();
            undo.RunAndRegisterUndoAction(() => log.Add("c"), () => log.Remove("c"));
            Assert.Equal(new[] { "a", "b", "c" }, log);

            // The first undo removes c, and the second removes a and b together. A single Redo
            // then restores only the a-b step, which leaves c still redoable.
            undo.Undo();
            undo.Undo();
            Assert.Empty(log);
            Assert.False(undo.CanUndo());
            undo.Redo();
            Assert.Equal(new[] { "a", "b" }, log);
            Assert.True(undo.CanRedo());
        }
    }
}
