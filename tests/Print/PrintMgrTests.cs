/*
 * Tests for PrintMgr using the tree fixture from the layout tests. The first test runs a full
 * print pass: it rates each node's cut ratio, picks the fittest node to cut, numbers the page
 * images by tree level and draws child-page tags onto the parent's page. Clear must then undo the
 * cut state and restore the static ratio limits. The second test checks how page tags shift
 * sideways to avoid tags already placed on the same root's page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Business.Enum;
using GraphicsLayoutHelper;
using Tests.Layout;
using Xunit;

namespace Tests.Print
{
    public class PrintMgrTests
    {
        [Fact]
        public void APrintRunCutsTheFittestBranchNumbersPagesByLevelAndClearRestoresTheMap()
        {
            using (ImageTree tree = new ImageTree(PageLayoutType.VERTICAL))
            {
                // Layout must run first so the nodes have the sizes that the ratios are measured
                // from.
                tree.Layout(new VerticalLayoutHelper());
                PrintMgr print = new PrintMgr();
                // Clear runs first to reset shared state, including the static ratio limits that
                // this test changes.
                print.Clear();
                Action rateAll = () =>
                {
                    // The cut list is cleared before each rating pass, so rating twice does not
                    // pile up nodes from the first pass.
                    print.ClearCutNodeList();
                    tree.All.ToList().ForEach(print.SetNodeCutRatio);
                };
                rateAll();
                // Under the default limits no node falls in range, so there is no fittest node.
                Assert.Null(print.GetMostFitCutNode());
                // The root's branch is wider than tall, so it is measured against a landscape A4.
                Size total = tree.Root.LayoutPosiUtil.TotalNeedsSize;
                Assert.True(total.Width > total.Height);
                // 1169 by 827 is landscape A4 at 100 dots per inch. For example, a branch 2338 by
                // 827 gives max(2, 1) = 2.
                Assert.Equal(Math.Max(total.Width / 1169.0, total.Height / 827.0), tree.Root.PrintCutRatio, 9);

                PrintMgr.CutRatio_Min = 0;
                // The range [0, root ratio) leaves the root out, and A becomes the only node
                // flagged, so it is also the fittest.
                PrintMgr.CurRatio_Max = tree.Root.PrintCutRatio - 1e-9;
                rateAll();
                Assert.Same(tree.A, print.GetMostFitCutNode());
                Assert.Equal(new[] { tree.A }, tree.All.Where(p => p.IsNeedCut));

                // A is recorded as cut, and its hidden expand button is recorded too, so that
                // Clear can restore both.
                print.AddCutedNodes(tree.A);
                tree.A.IsCuted = true;
                Assert.True(tree.A.ExpandButton.Visible);
                tree.A.ExpandButton.Hide();
                print.AddHidedExpendBtnNode(tree.A);
                // Images are added deepest first, and B has no image, to check the ordering and
                // filtering that SetPageNumber applies.
                print.AddPrintImg(tree.A1.Id, tree.A1.Level, new Bitmap(400, 300));
                print.AddPrintImg(tree.A.Id, tree.A.Level, new Bitmap(400, 300));
                print.AddPrintImg(tree.B.Id, tree.B.Level, null);
                print.AddPrintImg(tree.Root.Id, tree.Root.Level, new Bitmap(400, 300));
                print.SetPageNumber();
                // Pages are ordered by level: Root, then A, then A1. B, which has a null image,
                // gets no page.
                Assert.Equal(new[] { tree.Root.Id, tree.A.Id, tree.A1.Id }, print.PrintImgs.Select(p => p.TargetNodeId));
                Assert.Equal(new[] { 1, 2, 3 }, print.PrintImgs.Select(p => p.PageNumber));
                // A node without a page, like B, reports -1.
                Assert.Equal(new[] { 2, -1 }, new[] { print.GetPageNumber(tree.A.Id), print.GetPageNumber(tree.B.Id) });

                print.AddChildCutNodeIds(tree.Root.Id, new List<string> { tree.A.Id });
                print.AddLablePos(tree.A.Id, tree.A.Location, tree.Root.Id);
                print.AddNodeSize(tree.A.Id, tree.A.Size);
                // A's tag is drawn on the root's page because A was registered as a cut child of
                // the root.
                print.DrawChildNodeNumbers();
                Rectangle tag = new Rectangle(print.GetLablePos(tree.A.Id), new Size(tree.A.Width, 30));
                Bitmap rootPage = (Bitmap)print.PrintImgs[0].ResImg;
                // This collects every pixel of the 400×300 root page that is not fully
                // transparent.
                List<Point> inked = Enumerable.Range(0, 400 * 300).Select(i => new Point(i % 400, i / 400))
                    .Where(p => rootPage.GetPixel(p.X, p.Y).A != 0).ToList();
                Assert.Contains(inked, p => rootPage.GetPixel(p.X, p.Y).ToArgb() == Color.FromArgb(102, 102, 102).ToArgb());
                // Every inked pixel must fall within A's tag, which is as wide as A and 30 pixels
                // high.
                Assert.All(inked, p => Assert.True(tag.Contains(p)));
                // The tag appears only on the parent's page. A's own page stays transparent at
                // that spot.
                Assert.Equal(0, ((Bitmap)print.PrintImgs[1].ResImg).GetPixel(tag.X + 10, tag.Y + 10).A);

                print.Clear();
                Assert.False(tree.A.IsCuted);
                Assert.True(tree.A.ExpandButton.Visible);
                // Clear restores the default limits of 0.9 and 1.5 after the changes above.
                Assert.Equal(new[] { 0.9, 1.5 }, new[] { PrintMgr.CutRatio_Min, PrintMgr.CurRatio_Max });
                Assert.Equal(-1, print.GetPageNumber(tree.A.Id));
                print.AddPrintImg(tree.C.Id, tree.C.Level, new Bitmap(10, 10));
                print.SetPageNumber();
                // After Clear, numbering starts again from 1.
                Assert.Equal(1, print.GetPageNumber(tree.C.Id));
            }
        }

        /// <summary>
        /// A tag slides away from the first tag it meets on the same root's page: right when that
        /// one starts further left (the example at x=100 meeting 80..141 ends at 142), left
        /// otherwise. Tags on another root's page do not count.
        /// </summary>
        [Fact]
        public void PageTagsAvoidTagsAlreadyPlacedOnTheSamePage()
        {
            PrintMgr print = new PrintMgr();
            print.AddLablePos("b", new Point(80, 10), "root");
            print.AddLablePos("c", new Point(100, 10), "root");
            // D starts at 60, left of B's start at 80, so it moves left to 18, which is 62 before
            // B. E sits on another root's page and F sits at a different height, so both stay at
            // 100.
            print.AddLablePos("d", new Point(60, 10), "root");
            print.AddLablePos("e", new Point(100, 10), "other");
            print.AddLablePos("f", new Point(100, 40), "root");
            Assert.Equal(new[] { 80, 142, 18, 100, 100 }, new[] { "b", "c", "d", "e", "f" }.Select(id => print.GetLablePos(id).X));
            Assert.Equal(new Point(100, 40), print.GetLablePos("f"));
        }
    }
}
