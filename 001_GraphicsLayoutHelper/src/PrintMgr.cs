/*
 * Collects the pages of a print job, then numbers and labels them. Callers rate nodes with
 * SetNodeCutRatio, take the best candidate from GetMostFitCutNode, and register page images, label
 * positions, node sizes and each page's child node ids in maps keyed by node id. SetPageNumber
 * orders pages by level and assigns numbers. DrawChildNodeNumbers needs those numbers, since a
 * child without one is drawn as -1. The same maps feed the tag images made for nodes and
 * thumbnails, and Clear restores the touched nodes and empties everything for the next job.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Business;
using System.Drawing.Drawing2D;
using GraphicsLayoutHelper.Properties;
namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 打印器
    /// </summary>
    public class PrintMgr
    {
        /// <summary>
        /// Portrait reference page in pixels; SetNodeCutRatio swaps the two values for nodes wider
        /// than tall.
        /// </summary>
        private const int A4_Width = 827;

        private const int A4_Height = 1169;

        /// <summary>
        /// 打印时的裁图比最优比
        /// </summary>
        private const double CutRatio_Optimal = 1.3; 

        /// <summary>
        /// 打印时的裁图最小比
        /// </summary>
        public static double CutRatio_Min = 0.9;

        /// <summary>
        /// Upper bound of the inclusive range isFitCutRatio checks, paired with CutRatio_Min; both
        /// are public and writable, and Clear sets them back to 0.9 and 1.5.
        /// </summary>
        public static double CurRatio_Max = 1.5;

        public static bool IsOnPrint = false;

        /// <summary>
        /// Last number handed out; getCurrPageNumber pre-increments it, so after the constructor or
        /// Clear the first page gets 1.
        /// </summary>
        private int _pageNumber;

        private List<PrintImage> _printImgs;

        /// <summary>
        /// Node id to page number, written by the numbering methods and read when labels are drawn.
        /// </summary>
        private Dictionary<string,int> _numbers;

        /// <summary>
        /// Node id to its label position after overlap adjustment.
        /// </summary>
        private Dictionary<string,Point> _lableLocations;

        private Dictionary<string,Size> _nodeSizes;

        /// <summary>
        /// Page node id to the ids of the child nodes whose labels are drawn on that page.
        /// </summary>
        private Dictionary<string,List<string>> _cutNodeIds;

        /// <summary>
        /// Root node id to the label rectangles already placed on that root's page, used to push
        /// new labels sideways.
        /// </summary>
        private Dictionary<string, List<Rectangle>> _labelFields;

        private List<Rectangle> _pageNumberLableRects; 

        /// <summary>
        /// 可以裁剪了的节点列表
        /// </summary>
        private List<MMBaseNode> _preCutNode;

        /// <summary>
        /// 指定裁剪了的节点
        /// </summary>
        private List<MMBaseNode> _cutedNodes;

        /// <summary>
        /// Nodes whose expand buttons Clear shows again, just as the nodes in _cutedNodes get
        /// IsCuted reset.
        /// </summary>
        private List<MMBaseNode> _hidedExpendBtnNodes; 

        private static PrintMgr _instance;

        /// <summary>
        /// Page number reached by setPageNumber's walk; only that method reads or writes it.
        /// </summary>
        private int _curNumberedPageNmuber;

        /// <summary>
        /// Fixed footprint of a label used for overlap tests; the tag images actually drawn are
        /// sized from their text.
        /// </summary>
        private int DefLableWidth = 62;

        private int DefLableHeight = 22;
        /// <summary>
        /// Creates the shared instance on first use and returns it afterwards; the constructor is
        /// public too, and separately made instances keep separate state.
        /// </summary>
        public static PrintMgr GetInstance()
        {
            if(null == _instance)
            {
                _instance = new PrintMgr();
            }

            return _instance;
        }

        public PrintMgr()
        {
            _pageNumber = 0;
            PrintImgs = new List<PrintImage>();
            _numbers = new Dictionary<string, int>();
            _preCutNode = new List<MMBaseNode>();
            _lableLocations = new Dictionary<string, Point>();
            _nodeSizes = new Dictionary<string, Size>();
            _cutNodeIds = new Dictionary<string, List<string>>();
            _cutedNodes = new List<MMBaseNode>();
            _pageNumberLableRects = new List<Rectangle>();
            _hidedExpendBtnNodes = new List<MMBaseNode>();
            _labelFields = new Dictionary<string, List<Rectangle>>();
        }

        /// <summary>
        /// Resets IsCuted and shows the expand buttons of recorded nodes before their lists are
        /// replaced, then empties every map and resets the page counter and both cut ratio bounds.
        /// </summary>
        public void Clear()
        {
            _printImgs = new List<PrintImage>();
            _numbers = new Dictionary<string, int>();
            _preCutNode = new List<MMBaseNode>();
            _lableLocations = new Dictionary<string, Point>();
            _nodeSizes = new Dictionary<string, Size>();
            _cutNodeIds = new Dictionary<string, List<string>>();
            _labelFields = new Dictionary<string, List<Rectangle>>();
            foreach(MMBaseNode node in _cutedNodes)
            {
                node.IsCuted = false;
            }

            foreach (MMBaseNode node in _hidedExpendBtnNodes)
            {
                node.ExpandButton.Show();
            }

            _hidedExpendBtnNodes = new List<MMBaseNode>();
            _cutedNodes = new List<MMBaseNode>();
            _pageNumberLableRects = new List<Rectangle>();
            _pageNumber = 0;
            CutRatio_Min = 0.9;
            CurRatio_Max = 1.5;

        }

        private int getCurrPageNumber()
        {
            return ++_pageNumber;
        }

        /// <summary>
        /// Always 1, the first value getCurrPageNumber returns after a reset.
        /// </summary>
        public int StartPageNumber {
            get
            {
                return 1;
            }
        }
        public List<PrintImage> PrintImgs
        {
            get { return _printImgs; }
            set { _printImgs = value;}
        }

        /// <summary>
        /// Null images are ignored; the same node id may be added more than once, giving separate
        /// pages.
        /// </summary>
        public void AddPrintImg(string nodeId,int level,Image img)
        {
            if(null == img)
            {
                return;
            }

            _printImgs.Add(new PrintImage(nodeId, level, img));
        }

        /// <summary>
        /// 添加节点的起点页码
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="pageNumber"></param>
        public void AddPageNumber(string nodeId,int pageNumber)
        {
            if(string.IsNullOrEmpty(nodeId))
            {
                return;
            }

            if(_numbers.ContainsKey(nodeId))
            {
                _numbers[nodeId] = pageNumber;
                return;
            }

            _numbers.Add(nodeId,pageNumber);
        }

        /// <summary>
        /// 添加节点页码标记的位置
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="pt"></param>
        public void AddLablePos(string nodeId,Point pt,string rootNodeId)
        {
            if(string.IsNullOrEmpty(nodeId))
            {
                return;
            }

            //防止页码相互影响，需要调整页码
            Point newPt = adjustLablePosition(pt,rootNodeId);
            if(_lableLocations.ContainsKey(nodeId))
            {
                _lableLocations[nodeId] = newPt;
            }
            else
            {
                _lableLocations.Add(nodeId, newPt);
            }

            addPageNumberLableRect(rootNodeId, new Rectangle(newPt, new Size(DefLableWidth, DefLableHeight)));
        }

        private void addPageNumberLableRect(string rootNodeId,Rectangle rect)
        {
            if(_labelFields.ContainsKey(rootNodeId))
            {
                _labelFields[rootNodeId].Add(rect);
            }
            else
            {
                _labelFields.Add(rootNodeId, new List<Rectangle>() {rect});
            }
        }


        private List<Rectangle> getPageNumberLableRects(string rootNodeId)
        {
            if(_labelFields.ContainsKey(rootNodeId))
            {
                return _labelFields[rootNodeId];
            }

            return new List<Rectangle>();
        }

        /// <summary>
        /// Only X moves. The first placed rectangle that overlaps decides the direction: if it
        /// starts left of the new label, the label steps right one pixel at a time, otherwise
        /// (equal X included) left, until nothing overlaps. E.g. with a label placed at (100,50), a
        /// new one at (120,50) ends at x 162 and one at (80,50) ends at x 38, given the 62 by 22
        /// footprint.
        /// </summary>
        private Point adjustLablePosition(Point pt,string rootNodeId)
        {
            int x = pt.X;
            int y = pt.Y;

            Rectangle currPnnr = new Rectangle(x, y, DefLableWidth, DefLableHeight);
            List<Rectangle> rects = getPageNumberLableRects(rootNodeId);
            Rectangle reRect = getIntersectRect(currPnnr, rects);
            if (reRect != Rectangle.Empty)
            {
                if (reRect.X < currPnnr.X)
                {
                    while (reRect != Rectangle.Empty)
                    {
                        x += 1;
                        currPnnr = new Rectangle(x,y,DefLableWidth,DefLableHeight);
                        reRect = getIntersectRect(currPnnr, rects);
                    }
                }
                else
                {
                    while (reRect != Rectangle.Empty)
                    {
                        x -= 1;
                        currPnnr = new Rectangle(x, y, DefLableWidth, DefLableHeight);
                        reRect = getIntersectRect(currPnnr, rects);
                    }
                }
            }


            return new Point(x, y);
        }

        /// <summary>
        /// Returns the first overlapping rectangle in list order, or Rectangle.Empty as the
        /// no-overlap marker.
        /// </summary>
        private Rectangle getIntersectRect(Rectangle currRect, List<Rectangle> allRects)
        {
            foreach (Rectangle rect in allRects)
            {
                if (rect.IntersectsWith(currRect))
                {
                    return rect;
                }
            }

            return Rectangle.Empty;
        }
        private bool isLableIntersect(Point pt)
        {
            foreach (Rectangle rect in _pageNumberLableRects)
            {
                if (rect.Contains(pt))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Recorded so Clear can show the node's expand button again.
        /// </summary>
        public void AddHidedExpendBtnNode(MMBaseNode node)
        {
            _hidedExpendBtnNodes.Add(node);
        }

        /// <summary>
        /// 添加子节点的尺寸
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="size"></param>
        public void AddNodeSize(string nodeId,Size size)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                return;
            }

            if (_nodeSizes.ContainsKey(nodeId))
            {
                _nodeSizes[nodeId] = size;
                return;
            }

            _nodeSizes.Add(nodeId, size);
        }

        /// <summary>
        /// 添加根节点下被裁剪的子节点集
        /// </summary>
        /// <param name="rootId">根节点Id</param>
        /// <param name="childCutIds">根节点下被裁剪的子节点集</param>
        public void AddChildCutNodeIds(string rootId, List<string> childCutIds)
        {
            if (string.IsNullOrEmpty(rootId))
            {
                return;
            }
            if (null == childCutIds)
            {
                return;
            }

            if (_cutNodeIds.ContainsKey(rootId))
            {
                _cutNodeIds[rootId] = childCutIds;
                return;
            }

            _cutNodeIds.Add(rootId, childCutIds);
        }

        public void AddCutedNodes(MMBaseNode node)
        {
            _cutedNodes.Add(node);
        }

        /// <summary>
        /// 获得某节点上需要打印的子节点集
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public List<string> GetChildCutNodeIds(string nodeId)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                return new List<string>();
            }

            if (_cutNodeIds.ContainsKey(nodeId))
            {
                return _cutNodeIds[nodeId];
            }

            return new List<string>();
        }

        /// <summary>
        /// 获得要添加进节点的页码标记的位置
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public Point GetLablePos(string nodeId)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                return Point.Empty;
            }

            if (_lableLocations.ContainsKey(nodeId))
            {
                return _lableLocations[nodeId];
            }

            return Point.Empty;
        }

        /// <summary>
        /// 获得子节点的尺寸
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public Size GetNodeSize(string nodeId)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                return Size.Empty;
            }

            if (_nodeSizes.ContainsKey(nodeId))
            {
                return _nodeSizes[nodeId];
            }

            return Size.Empty;
        }

        /// <summary>
        /// The ratio is the larger of the node's total layout width and height over the page's,
        /// with the page turned landscape for wide nodes. E.g. 1600 by 1000 against 1169 by 827
        /// gives 1.369 and 1.209, so 1.369. Every node gets its ratio stored, but only nodes within
        /// the bounds join the candidates, and a node passed twice is added twice.
        /// </summary>
        public void SetNodeCutRatio(MMBaseNode node)
        {
            if(null == node)
            {
                return;
            }

            int nodeTotalWidth = node.LayoutPosiUtil.TotalNeedsSize.Width;
            int nodeTotalHeight = node.LayoutPosiUtil.TotalNeedsSize.Height;

            int curA4Widht = A4_Width;
            int curA4Height = A4_Height;

            if(nodeTotalWidth > nodeTotalHeight)
            {
                curA4Widht = A4_Height;
                curA4Height = A4_Width;
            }

            double widthRatio = (double)nodeTotalWidth / curA4Widht;
            double heightRatio = (double)nodeTotalHeight / curA4Height;

            double maxRatio = widthRatio > heightRatio ? widthRatio : heightRatio;

            node.PrintCutRatio = maxRatio;

            //在可以裁剪的比例范围内
            if(isFitCutRatio(maxRatio))
            {
                _preCutNode.Add(node);
            }
        }

        /// <summary>
        /// Drops the candidates only; ratios already stored on nodes stay.
        /// </summary>
        public void ClearCutNodeList()
        {
            _preCutNode = new List<MMBaseNode>();
        }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        private bool isFitCutRatio(double ratio)
        {
            return ratio >= CutRatio_Min && ratio <=CurRatio_Max;
        }

        private double widthRatioToA4(int value)
        {
            return (double)value/(double)A4_Width;
        }

        private double heightRatioToA4(int value)
        {
            return (double)value/(double)A4_Height;
        }


        /// <summary>
        /// 获取最适合当打印的打印节点
        /// </summary>
        /// <returns></returns>
        public MMBaseNode GetMostFitCutNode()
        {
            //选取可裁剪节点中裁图比最大的节点为候选节点
            MMBaseNode reNode = null;
            // The strict comparison keeps the earliest node on ties and skips ratios of 0 or less;
            // an empty list returns null. The winner stays in the candidate list, so another call
            // returns it again unless the list is cleared.
            double temp = 0;

            foreach(MMBaseNode node in _preCutNode)
            {
                if(temp < node.PrintCutRatio)
                {
                    temp = node.PrintCutRatio;
                    reNode = node;
                }
            }

            if(null != reNode)
            {
                reNode.IsNeedCut = true;
            }

            return reNode;
        }

        /// <summary>
        /// 复原节点，即从裁剪状态变成最初的折叠状态
        /// </summary>
        /// <param name="node"></param>
        public void RecoverNodeFold(MMBaseNode node)
        {
            node.configAllFoldState();
        }

        /// <summary>
        /// 获得节点上要标记的页码标签数字
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public int GetPageNumber(string nodeId)
        {
            // -1 marks a node with no number yet, and the label methods draw it as such.
            if(_numbers.ContainsKey(nodeId))
            {
                return _numbers[nodeId];
            }

            return -1;
        }

        /// <summary>
        /// 改变_printImg的顺序，按照初始节点的深度升序进行打印时的页码排序
        /// </summary>
        public void SetPageNumber()
        {
            //按照节点级数排序
            for(int i=0;i<_printImgs.Count-1;i++)
            {
                // Exchange sort by Level that does not keep insertion order among equal levels:
                // levels 2a, 1b, 2c, 1d end as 1b, 1d, 2c, 2a.
                for(int y=i+1;y<_printImgs.Count;y++)
                {
                    if(_printImgs[y].Level < _printImgs[i].Level)
                    {
                        PrintImage temp = _printImgs[y];
                        _printImgs[y] = _printImgs[i];
                        _printImgs[i] = temp;
                    }
                }
            }

            foreach (PrintImage pmg in _printImgs)
            {
                // Numbers continue from the counter, so a second call without Clear goes on past
                // the previous numbers; the node id also gets the number, the later one winning if
                // an id has several pages.
                int number = getCurrPageNumber();
                pmg.PageNumber = number;
                AddPageNumber(pmg.TargetNodeId, number);
            }
        }

        /// <summary>
        /// Walks pages in page-number order starting at pmg. It numbers the cut children of the
        /// current page level by level in ascending level, then moves _curNumberedPageNmuber on by
        /// one and continues with the page carrying that number, stopping when none has it.
        /// </summary>
        private void setPageNumber(PrintImage pmg)
        {
            while (pmg != null)
            {
                List<string> childs = GetChildCutNodeIds(pmg.TargetNodeId);
                List<int> levels = new List<int>();
                List<PrintImage> printImgs = new List<PrintImage>();

                foreach (string childNodeId in childs)
                {
                    // Children without a page image are still added as null entries; only found
                    // images contribute their level.
                    PrintImage img = _printImgs.Find(p => p.TargetNodeId.Equals(childNodeId));
                    printImgs.Add(img);

                    if (null != img)
                    {
                        if (!levels.Contains(img.Level))
                        {
                            levels.Add(img.Level);
                        }
                    }
                }

                levels.Sort();
                //按照节点的层级顺序进行编码
                foreach (int level in levels)
                {
                    //获取当前层级的所有打印图片
                    List<PrintImage> currLevelImgs = new List<PrintImage>();
                    foreach (PrintImage pmgItem in printImgs)
                    {
                        if (pmgItem.Level == level)
                        {
                            currLevelImgs.Add(pmgItem);
                        }
                    }

                    //按X坐标排页
                    for (int i = 0; i < currLevelImgs.Count - 1; i++)
                    {
                        // ix is read once per outer pass and not refreshed after a swap, so each
                        // later entry is compared with the X of the entry that started at position
                        // i.
                        int ix = GetLablePos(currLevelImgs[i].TargetNodeId).X;
                        for (int y = i + 1; y < currLevelImgs.Count; y++)
                        {
                            int yx = GetLablePos(currLevelImgs[y].TargetNodeId).X;
                            if (ix > yx)
                            {
                                PrintImage temp = currLevelImgs[y];
                                currLevelImgs[y] = currLevelImgs[i];
                                currLevelImgs[i] = temp;
                            }
                        }
                    }

                    //按顺序增加页码
                    foreach (PrintImage pmgItem in currLevelImgs)
                    {
                        int number = getCurrPageNumber();
                        pmgItem.PageNumber = number;
                        AddPageNumber(pmgItem.TargetNodeId, number);
                    }

                }

                // Moves to the next page number; the loop ends when no page image carries it.
                _curNumberedPageNmuber = _curNumberedPageNmuber + 1;
                pmg = _printImgs.Find(p => p.PageNumber == _curNumberedPageNmuber);
            }
        }

        /// <summary>
        /// 在大图上画上当前分页的页码标签
        /// </summary>
        public void DrawChildNodeNumbers()
        {
            // Needs SetPageNumber to have run, since each child label shows GetPageNumber's value.
            // Each page image is drawn on in place, which Graphics.FromImage refuses for
            // indexed-pixel images.
            foreach(PrintImage pmg in _printImgs)
            {
                string nodeId = pmg.TargetNodeId;
                List<string> childs = GetChildCutNodeIds(nodeId);

                using (Graphics g = Graphics.FromImage(pmg.ResImg))
                {
                    foreach(string childNodeId in childs)
                    {
                        Point pt = GetLablePos(childNodeId);
                        int x = pt.X;
                        int y = pt.Y;
                        Size size = GetNodeSize(childNodeId);
                        drawPageNumber(g,new Point(x,y),size,GetPageNumber(childNodeId));
                    }
                }
            }
        }

        /// <summary>
        /// Draws a tag with icon and text straight onto the page at the child's label point. E.g. a
        /// 12 px icon and 40 px text give width 6*2+2+12+40+1 = 67, and a 120 px wide node moves
        /// the tag right by (120-67)/2 = 26 to centre it.
        /// </summary>
        private void drawPageNumber(Graphics g,Point nodePosition, Size nodeSize, int pageNumber)
        {
            string text = "页码 " + pageNumber;
            Font font = new Font("微软雅黑", 9, FontStyle.Regular);
            Color fontColor = Color.White;
            Color bgColor = Color.FromArgb(102, 102, 102);
            Image iconImg = Resources.arrow_print;

            SizeF textSize = g.MeasureString(text, font);
            Size iconSize = iconImg.Size;

            int round = 100;
            int leftM = 3*2;
            int iconTextLable = 2;
            int topM = 2;

            int width = leftM * 2 + iconTextLable + iconSize.Width + (int)textSize.Width + 1;
            int height = (int)Math.Max(iconSize.Height, textSize.Height) + topM * 2;
            int x = nodePosition.X;
            int y = nodePosition.Y;
            //如果节点宽度大于页码标题，则页码置中显示
            if (width < nodeSize.Width)
            {
                x = x + (nodeSize.Width - width) / 2;
            }

            g.SmoothingMode = SmoothingMode.AntiAlias;
            GraphicsPath rectpath = Util.GetRoundRectanglePath(new Rectangle(x, y, width, height), round);
            using (SolidBrush brush = new SolidBrush(bgColor))
                g.FillPath(brush, rectpath);
            rectpath.Dispose();
            int iconX = x + leftM + 2;
            // Vertically centres the icon within the tag height.
            int iconY = y + (Math.Abs(height - iconSize.Height)) / 2;
            g.DrawImage(iconImg, new Point(iconX,iconY));

            int textX = x + leftM + iconSize.Width + iconTextLable;
            int textY = y + topM;
            using (SolidBrush brush = new SolidBrush(fontColor))
                g.DrawString(text, font, brush, new Point(textX,textY));
            font.Dispose();
        }

        /// <summary>
        /// 测试接口
        /// </summary>
        public void PrintTest()
        {
            // Deletes the output folder with its contents if present, recreates it and saves each
            // page named by its page number plus .png, so pages sharing a number overwrite each
            // other.
            if(System.IO.Directory.Exists("C:\\Users\\demo\\Desktop\\Print"))
            {
                System.IO.Directory.Delete("C:\\Users\\demo\\Desktop\\Print", true);
            }
            System.IO.Directory.CreateDirectory("C:\\Users\\demo\\Desktop\\Print");
            foreach (PrintImage pmg in PrintImgs)
            {
                string filePath = "C:\\Users\\demo\\Desktop\\Print\\" + pmg.PageNumber + ".png";
                pmg.ResImg.Save(filePath);
            }
        }

        /// <summary>
        /// 向A4大小的图片上贴页码标记
        /// </summary>
        /// <param name="pageNmuber"></param>
        /// <param name="resImg"></param>
        /// <returns></returns>
        private Image addPageNumberLableImgToA4(int pageNmuber, Image resImg)
        {
            // A null image is passed straight back; otherwise the tag is drawn onto resImg in
            // place at its top-right corner and the same image returned.
            if(null == resImg)
            {
                return resImg;
            }

            using (Graphics g = Graphics.FromImage(resImg))
            {
                Image pnnr = GetPageNumberLableImgInA4(pageNmuber);

                int x = resImg.Width - pnnr.Width;
                int y = 0;

                g.DrawImage(pnnr, new Point(x, y));
                pnnr.Dispose();
            }

            return resImg;
        }


        /// <summary>
        /// 获得页码图标
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public Image GetPageNumberLableImg(MMBaseNode node)
        {
            if (null == node)
            {
                return null;
            }

            // Unknown nodes give -1; the returned bitmap is new and the caller owns it.
            int pageNumber = GetPageNumber(node.Id);
            return createPageNumberLableImg(true, true, pageNumber);
        }

        /// <summary>
        /// Square-cornered variant without the icon, used by the page thumbnails; the caller
        /// disposes the returned bitmap.
        /// </summary>
        public Image GetPageNumberLableImgInA4(int pageNumber)
        {
            return createPageNumberLableImg(false, false, pageNumber);
        }

        /// <summary>
        /// Makes a fresh bitmap sized to its content; the 1 by 1 scratch bitmap exists only to get
        /// a Graphics for MeasureString. With an icon, width is 8*2+4+icon+text+1 and height the
        /// taller of icon and text plus 4. Without one, e.g. 50 px text gives 16+50+1 = 67, and the
        /// text starts at x 9.
        /// </summary>
        private Image createPageNumberLableImg(bool drawIcon,bool isRound,int pageNumber)
        {
            string text = "页码 " + pageNumber;
            Font font = new Font("微软雅黑", 9, FontStyle.Regular);
            Color fontColor = Color.White;
            Color bgColor = Color.FromArgb(102, 102, 102);
            Image iconImg = Resources.arrow_print;

            // isRound false sets the corner value to 0.
            int round = 100;
            if(!isRound)
            {
                round = 0;
            }

            using (Bitmap scratch = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(scratch))
            {
                SizeF textSize = g.MeasureString(text, font);

                int leftM = 8;
                int iconTextLable = 4;
                int topM = 2;

                Size iconSize = iconImg.Size;

                int width = leftM * 2 + iconTextLable + iconSize.Width + (int)textSize.Width + 1;
                int height = (int)Math.Max(iconSize.Height, textSize.Height) + topM * 2;
                if(!drawIcon)
                {
                    width = leftM * 2 + (int) textSize.Width + 1;
                    height = (int)textSize.Height  + topM * 2;
                }
                Bitmap pnnr = new Bitmap(width, height);
                GraphicsPath nodePath = Util.GetRoundRectanglePath(new Rectangle(0, 0, width, height), round);
                using (Graphics imgG = Graphics.FromImage(pnnr))
                {
                    imgG.SmoothingMode = SmoothingMode.AntiAlias;
                    using (SolidBrush brush = new SolidBrush(bgColor))
                        imgG.FillPath(brush, nodePath);
                    if(drawIcon)
                    {
                        int iconX = leftM + 1;
                        int iconY = (Math.Abs(height - iconSize.Height)) / 2;
                        imgG.DrawImage(iconImg, new Point(iconX, iconY));    
                    }
                    

                    int textX = leftM + iconSize.Width + iconTextLable;
                    if(!drawIcon)
                    {
                        textX = leftM + 1;
                    }
                    int textY = topM;
                    using (SolidBrush brush = new SolidBrush(fontColor))
                        imgG.DrawString(text, font, brush, new Point(textX, textY));
                }
                nodePath.Dispose();
                font.Dispose();

                return pnnr;
            }
        }
    }
}
