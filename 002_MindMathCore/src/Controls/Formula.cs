/*
 * A WPF element that edits a LaTeX formula: each new text is parsed by LatexParser, laid out by
 * BoxLayout at size 1 and drawn by FormulaRenderer scaled to pixels. Edits go through the
 * handler's caret source: code sets the caret SourceSpan first, then calls UpdateFormula, whose
 * Show step maps that source position back to a caret box by searching the tree. A selection is
 * kept as an anchor index plus the current caret, widened to whole boxes of one row. Undoable
 * steps are wrapped in handler.RunActionWithUndo. Render only invalidates the visual, so the
 * drawing happens later in OnRender.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GraphicsLayoutHelper;
using MindMath.Boxes;
using MindMath.Core;
using MindMathControl;

namespace MindMath.Controls
{
    /// <summary>
    /// 公式编辑控件。FormulaString是公式的LaTeX文本；它被解析、排版成盒子树并画出来。
    /// 按键交给NewMathKeyboardHandler（退格、回车、Tab、方向键，Shift选择），输入的文字插在光标处，Ctrl+Z、Ctrl+Y撤销和重做。
    /// </summary>
    public class Formula : FrameworkElement
    {
        /// <summary>
        /// 盒子的坐标以em为单位（排版的字号为1），画的时候一个em是Scale个像素
        /// </summary>
        private const double Scale = 20;
        /// <summary>
        /// Keys, caret state and undo grouping are routed through this handler, which receives this
        /// control as its owner.
        /// </summary>
        private readonly NewMathKeyboardHandler handler;
        /// <summary>
        /// Layout runs at font size 1, so box metrics are in em and are multiplied by Scale to get
        /// pixels.
        /// </summary>
        private readonly BoxLayout layout = new BoxLayout(1);
        private readonly FormulaRenderer renderer = new FormulaRenderer(Scale);
        /// <summary>
        /// Null until a formula parses to a tree; measuring, caret search and line lookup each
        /// check for null before using it.
        /// </summary>
        private Box rootBox;
        /// <summary>
        /// When false, text input is ignored and the renderer is told that editing is inactive.
        /// </summary>
        private bool isActive;
        /// <summary>
        /// Shift选择进行中，选择的起点在handler的CaretIndexAtSelectionStart
        /// </summary>
        private bool selecting;
        /// <summary>
        /// Boxes the renderer paints as selected; the field is replaced with a new list rather than
        /// changed in place.
        /// </summary>
        private List<Box> selectionBackground = new List<Box>();

        public Formula()
        {
            Focusable = true;
            // Starts as an empty formula with no tree, so MeasureOverride returns the size for an
            // empty tree.
            FormulaString = "";
            UndoMG = new MMUndoManager();
            CurrentSelectedBoxes = new List<Box>();
            // The handler is created last, after the text, the undo manager and the selection list
            // are set.
            handler = new NewMathKeyboardHandler(this);
        }

        public MMUndoManager UndoMG { get; }

        /// <summary>
        /// 公式的LaTeX文本，不为null
        /// </summary>
        public string FormulaString { get; private set; }

        /// <summary>
        /// 宿主分几步做一次编辑时，编辑前的文本；handler用它判断文本是否变了。没有这样的编辑时为null。
        /// </summary>
        public string OrignalFormulaStr { get; set; }

        /// <summary>
        /// 选中的整个盒子（最深的包含选择的行中的盒子）
        /// </summary>
        public List<Box> CurrentSelectedBoxes { get; set; }

        public Box GetRootBox()
        {
            return rootBox;
        }

        /// <summary>
        /// 换成新的公式文本：解析、排版，再按handler的光标源码重新放光标的盒子。
        /// </summary>
        public void UpdateFormula(string latex, bool needRender)
        {
            // Build runs before Show, so a parse exception propagates before any editor state
            // changes.
            Show(latex, Build(latex), needRender);
        }

        /// <summary>
        /// 同UpdateFormula，文本和光标来自newFormulaWithCaret，作为一步撤销；解析出错时保留原来的公式。
        /// </summary>
        public void UpdateFormulaSafely(SourceSpan newFormulaWithCaret)
        {
            // The whole swap is one undo step. On a parse error the delegate returns before it
            // touches the caret or the text, so the old formula stays on screen.
            handler.RunActionWithUndo(delegate
            {
                Box root;
                try
                {
                    root = Build(newFormulaWithCaret.Source);
                }
                catch (Exception ex)
                {
                    Infrastucture.Logger.LogException("公式解析出错：", ex);
                    return;
                }
                // The caret source is set before Show, so Show finds that it already matches the
                // new text and places the caret box from it.
                handler.UpdateCaretSourceAndClearBoxInfo(newFormulaWithCaret);
                Show(newFormulaWithCaret.Source, root, true);
            });
        }

        private Box Build(string latex)
        {
            // Parse may return null; layout is then skipped and the null root is passed on as it
            // is.
            Box root = LatexParser.Parse(latex);
            if (root != null)
            {
                layout.Layout(root);
            }
            return root;
        }

        private void Show(string latex, Box root, bool needRender)
        {
            // The null check keeps FormulaString from ever being null.
            FormulaString = latex ?? "";
            rootBox = root;
            // Any old selection refers to boxes of the previous tree, so it is dropped here.
            CurrentSelectedBoxes = new List<Box>();
            ClearSelectionBackground();
            SourceSpan caret = handler.CaretSource;
            // A caret that belongs to older text is moved onto the new text, keeping its index but
            // clamped to the new length. For example, index 9 in a 5-character formula becomes 5,
            // and any selection collapses to length 0.
            if (caret != null && caret.Source != FormulaString)
            {
                handler.UpdateCaretSourceAndClearBoxInfo(new SourceSpan(FormulaString, Math.Min(caret.Start, FormulaString.Length), 0));
            }
            // Placing the caret box needs the new rootBox, so this step must follow the
            // assignment.
            PlaceCaretBox();
            // The measured size depends on the new root's width and height.
            InvalidateMeasure();
            if (needRender)
            {
                Render();
            }
        }

        /// <summary>
        /// 按handler的光标源码找光标的盒子；有选中时用光标所在的那一端。
        /// </summary>
        private void PlaceCaretBox()
        {
            SourceSpan caret = handler.CaretSource;
            // With a selection, the caret's end is End, unless the handler reports that the caret
            // sits at the left end, in which case Start is used.
            handler.UpdateCaretBoxInfo(caret == null ? null : FindCaretBox(caret.Length > 0 && !handler.CaretAtSourceLeft ? caret.End : caret.Start));
        }

        /// <summary>
        /// 源码位置index处的光标：边离index最近的、能放光标的盒子；一样近时取层次浅的，再取右边（preferLeft时取左边；占位框只取左边）。
        /// </summary>
        private CaretBoxInfo FindCaretBox(int index, bool preferLeft = false)
        {
            CaretBoxInfo best = null;
            double bestScore = double.MaxValue;
            if (rootBox != null)
            {
                FindCaretBox(rootBox, index, preferLeft, 0, ref best, ref bestScore);
            }
            return best;
        }

        private void FindCaretBox(Box box, int index, bool preferLeft, int depth, ref CaretBoxInfo best, ref double bestScore)
        {
            if (box.AcceptCaret)
            {
                // Side 0 is the box's right edge (its End) and side 1 its left edge (its Start). A
                // placeholder starts at side 1, so it is only offered with the caret at its left.
                for (int side = box is PlaceHolderBox ? 1 : 0; side < 2; side++)
                {
                    // The distance term dominates because it is scaled by 10000; depth*2 then
                    // favours shallower boxes, and the last term breaks ties between sides.
                    // Example: for index 5, a box spanning 3 to 5 at depth 2 scores 0 + 4 + 0 for
                    // its right edge, which beats a depth-3 box whose left edge is at 5, scoring 0
                    // + 6 + 1.
                    double score = Math.Abs((side == 0 ? box.Source.End : box.Source.Start) - index) * 10000.0 + depth * 2 + (preferLeft ? 1 - side : side);
                    // A strict less-than keeps the first of equal scores, and the walk is
                    // preorder, so earlier boxes win exact ties.
                    if (score < bestScore)
                    {
                        best = new CaretBoxInfo(box, side == 1);
                        bestScore = score;
                    }
                }
            }
            // Every box is visited, including the children of boxes that cannot take the caret.
            foreach (Box child in box.Children)
            {
                FindCaretBox(child, index, preferLeft, depth + 1, ref best, ref bestScore);
            }
        }

        /// <summary>
        /// 把一段扩大到整个记号
        /// </summary>
        public SourceSpan VerifySourceSpan(SourceSpan span)
        {
            return LatexParser.WidenToTokens(span);
        }

        /// <summary>
        /// 一段文本的花括号、\left和\right、\begin和\end是否都配对
        /// </summary>
        public bool SourceSpanComplete(SourceSpan span)
        {
            return LatexParser.IsComplete(span);
        }

        /// <summary>
        /// 光标所在的行中光标前面最近的\{。unclosedOnly为true时跳过已经被\}闭合的。没有时为null。
        /// </summary>
        public Box BracketBoxAfterCaret(bool unclosedOnly)
        {
            CaretBoxInfo caret = handler.CaretBoxInfo;
            if (caret == null || caret.Box.Parent == null)
            {
                return null;
            }
            List<Box> siblings = caret.Box.Parent.Children;
            int closed = 0;
            // The scan starts at the caret box itself when the caret is on its right, or at the
            // box before it when the caret is on its left, and moves leftward through the same
            // row.
            for (int i = siblings.IndexOf(caret.Box) - (caret.CaretAtLeft ? 1 : 0); i >= 0; i--)
            {
                string token = siblings[i].Source.ToString();
                // Each closing \} that is met first makes one later \{ count as already closed.
                // When unclosedOnly is false, closing braces are ignored and the nearest \{ is
                // returned.
                if (token == "\\}" && unclosedOnly)
                {
                    closed++;
                }
                else if (token == "\\{")
                {
                    if (closed == 0)
                    {
                        return siblings[i];
                    }
                    closed--;
                }
            }
            return null;
        }

        /// <summary>
        /// 从光标到光标所在的公式行末尾的一段
        /// </summary>
        public SourceSpan GetRightBoxsSourceForCaret()
        {
            SourceSpan caret = handler.CaretSource;
            Box line = caret == null ? null : LineAt(caret.Start);
            // The span runs from the caret's Start to the end of the top-level line that contains
            // it; the result is null when there is no caret or no matching line.
            return line == null ? null : new SourceSpan(caret.Source, caret.Start, line.Source.End - caret.Start);
        }

        /// <summary>
        /// 在光标所在的公式行下面加一行latex，光标在新行的开头。
        /// </summary>
        public void NewLineWithLatex(string latex)
        {
            // Without a caret or a matching line, the new line is appended at the end of the
            // formula.
            int index = FormulaString.Length;
            Box line = handler.CaretSource == null ? null : LineAt(handler.CaretSource.Start);
            if (line != null)
            {
                index = line.Source.End;
            }
            // The inserted text is the row separator \\ followed by latex, so the caret lands 2
            // characters in, just past the separator.
            string text = FormulaString.Insert(index, "\\\\" + latex);
            // The caret is set first, so Show keeps it and builds the caret box from it.
            handler.UpdateCaretSourceAndClearBoxInfo(new SourceSpan(text, index + 2, 0));
            UpdateFormula(text, true);
        }

        private Box LineAt(int index)
        {
            // The root's top-level children are the formula's lines. Both bounds are inclusive, so
            // a caret at a line's end still matches that line; where two lines touch, Find returns
            // the earlier one.
            return rootBox == null ? null : rootBox.Children.Find(line => line.Source.Start <= index && index <= line.Source.End);
        }

        public void Render()
        {
            // Only invalidates; WPF calls OnRender later to draw.
            InvalidateVisual();
        }

        /// <summary>
        /// Shift选择中，选择起点处的盒子；没有选择时为null。
        /// </summary>
        public Box GetSelectStartBox(int sourceIndex)
        {
            int anchor = handler.CaretInfo.CaretIndexAtSelectionStart;
            // There is no start box outside a Shift selection, or when the selection has zero
            // width.
            if (!selecting || anchor == sourceIndex)
            {
                return null;
            }
            CaretBoxInfo start = FindCaretBox(anchor);
            return start == null ? null : start.Box;
        }

        /// <summary>
        /// 选择移动的一端sourceIndex处的盒子。向左选择时光标停在盒子的左边，所以优先取左边在这里的盒子。
        /// </summary>
        public Box GetSelectEndBox(int sourceIndex)
        {
            // Passing true for preferLeft flips the side tiebreak in the scoring.
            CaretBoxInfo end = FindCaretBox(sourceIndex, true);
            return end == null ? null : end.Box;
        }

        /// <summary>
        /// 把两端提升到它们最近的共同的行中的子盒子，这样选中一半的结构变成整个结构。
        /// </summary>
        public void GetSelectableBox(ref Box start, ref Box end)
        {
            // Walks up from end's parent; the first Row that also contains start is the nearest
            // row the two ends share. If there is none, both ends stay unchanged.
            for (Box row = end.Parent; row != null; row = row.Parent)
            {
                if (row.BoxType == BoxType.Row && IsAncestor(row, start))
                {
                    // Each end is replaced by its ancestor that sits directly in that row, so an
                    // end inside a fraction's numerator becomes the whole fraction.
                    start = ChildOn(row, start);
                    end = ChildOn(row, end);
                    return;
                }
            }
        }

        private static bool IsAncestor(Box ancestor, Box box)
        {
            for (Box parent = box.Parent; parent != null; parent = parent.Parent)
            {
                if (parent == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        private static Box ChildOn(Box row, Box box)
        {
            // This loop relies on row being an ancestor of box. GetSelectableBox checks that with
            // IsAncestor for start, and for end the row is taken from end's own parent chain.
            while (box.Parent != row)
            {
                box = box.Parent;
            }
            return box;
        }

        public void ClearSelectionBoxes()
        {
            CurrentSelectedBoxes = new List<Box>();
        }

        /// <summary>
        /// 去掉选中的背景，结束Shift选择
        /// </summary>
        public void ClearSelectionBackground()
        {
            selecting = false;
            // The list is replaced rather than cleared because after UpdateSelection,
            // CurrentSelectedBoxes points to the same list and must keep its contents.
            selectionBackground = new List<Box>();
        }

        /// <summary>
        /// Shift移动后：从起点到光标的选择扩大到整个盒子，作为选中的盒子和光标源码。
        /// </summary>
        private void UpdateSelection()
        {
            SourceSpan caret = handler.CaretSource;
            int anchor = handler.CaretInfo.CaretIndexAtSelectionStart;
            // The anchor and the caret can be on either side of each other, so start and end put
            // them in order.
            int start = Math.Min(anchor, caret.Start);
            int end = Math.Max(anchor, caret.Start);
            List<Box> boxes = FormulaDeleteCore.SelectedBoxes(rootBox, new SourceSpan(FormulaString, start, end - start));
            // An empty range, or one that touches no boxes, clears the highlight but leaves
            // CurrentSelectedBoxes and the caret as they were.
            if (start == end || boxes.Count == 0)
            {
                selectionBackground = new List<Box>();
                return;
            }
            // Widens the range to cover every box it touches. For example, an anchor at 3 and a
            // caret at 6 that touch boxes spanning 2 to 8 give a selection from 2 to 8.
            start = Math.Min(start, boxes[0].Source.Start);
            end = Math.Max(end, boxes[boxes.Count - 1].Source.End);
            CurrentSelectedBoxes = boxes;
            selectionBackground = boxes;
            // The caret source becomes the whole widened selection, and the current caret box is
            // kept.
            handler.UpdateCaretInfo(new SourceSpan(FormulaString, start, end - start), handler.CaretBoxInfo);
            // Records which end of the selection the caret is at: the left end after a move past
            // the anchor to the left.
            handler.CaretInfo.AtSourceLeft = caret.Start < anchor;
        }

        public bool GetActiveState()
        {
            return isActive;
        }

        /// <summary>
        /// 激活或停止编辑；激活时没有光标就把光标放在公式末尾。focus为true时取得键盘焦点。
        /// </summary>
        public void Active(bool active, bool focus)
        {
            isActive = active;
            // Only an activation with no caret places one, at the end of the text; an existing
            // caret is kept.
            if (active && handler.CaretSource == null)
            {
                handler.UpdateCaretSourceAndClearBoxInfo(new SourceSpan(FormulaString, FormulaString.Length, 0));
                PlaceCaretBox();
            }
            if (focus)
            {
                Focus();
            }
            Render();
        }

        /// <summary>
        /// 撤销或重做恢复的光标：显示快照的公式文本，并按它的光标源码放光标。
        /// </summary>
        public void UpdateWithCaretInfo(CaretInfo caretInfo)
        {
            if (caretInfo.CaretSource != null)
            {
                // Shows again the text stored with the snapshot's caret, which also places the
                // caret box again.
                UpdateFormula(caretInfo.CaretSource.Source, true);
            }
            else
            {
                // Without a caret source, only a redraw is needed.
                Render();
            }
        }

        public void BeginEditorUndoTransection()
        {
            UndoMG.beginTransaction();
        }

        public void EndEditorUndoTransection()
        {
            UndoMG.endTransaction();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // A click activates editing and takes focus; marking the event handled stops it from
            // routing further.
            Active(true, true);
            e.Handled = true;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // When focus arrives by other means, editing is activated without calling Focus again.
            Active(true, false);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Losing focus deactivates editing but keeps the caret and the text, so focusing again
            // resumes where editing stopped.
            isActive = false;
            Render();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            bool control = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            // The event is marked handled up front; the default case clears the flag so that
            // unlisted keys keep routing.
            e.Handled = true;
            switch (e.Key)
            {
                // Ctrl+Z and Ctrl+Y are matched first; without Control, Z and Y fall to the
                // default case and arrive later as text input.
                case Key.Z when control:
                    UndoMG.Undo();
                    break;
                case Key.Y when control:
                    UndoMG.Redo();
                    break;
                case Key.Back:
                    handler.Backward();
                    break;
                case Key.Enter:
                    // Enter first gets a structure-specific action; only when that returns false
                    // is a line break made.
                    if (!handler.EnterKeyDown())
                    {
                        handler.BreakLine();
                    }
                    break;
                case Key.Tab:
                    bool newColumn = false;
                    // Adding a column is tried inside its own undo step; when that does not apply,
                    // Tab moves to the next place instead.
                    handler.RunActionWithUndo(delegate
                    {
                        newColumn = handler.TabToNewColumn();
                    });
                    if (!newColumn)
                    {
                        handler.TabToNextPlace();
                    }
                    break;
                case Key.Left:
                    MoveCaret(Direction.Left, shift);
                    break;
                case Key.Right:
                    MoveCaret(Direction.Right, shift);
                    break;
                case Key.Up:
                    MoveCaret(Direction.Up, shift);
                    break;
                case Key.Down:
                    MoveCaret(Direction.Down, shift);
                    break;
                default:
                    e.Handled = false;
                    return;
            }
            // One redraw follows any handled key.
            Render();
        }

        private void MoveCaret(Direction direction, bool shift)
        {
            // The first shifted move records the anchor; later shifted moves keep it.
            if (shift && !selecting && handler.CaretSource != null)
            {
                selecting = true;
                handler.UpdateCaretIndexAtSelectionStart(handler.CaretSource.Start);
            }
            // A true result is treated as the caret being unable to move; for Up and Down the
            // editor then tries to change the formula line.
            bool blocked = handler.CaretMoveWithDirection(direction, shift);
            if (blocked && (direction == Direction.Up || direction == Direction.Down) && handler.CaretBoxInfo != null)
            {
                MoveToLine(direction == Direction.Up ? -1 : 1);
            }
            // selecting stays set until ClearSelectionBackground is called, so any move while it
            // is set recomputes the selection.
            if (selecting && handler.CaretSource != null)
            {
                UpdateSelection();
            }
        }

        /// <summary>
        /// 结构里再上下不动时换到上一行或下一行：取那一行中边离光标的X最近的能放光标的盒子。
        /// </summary>
        private void MoveToLine(int step)
        {
            // The current line is found from the edge of the caret's box that the caret sits on.
            Box line = LineAt(handler.CaretBoxInfo.CaretAtLeft ? handler.CaretBoxInfo.Box.Source.Start : handler.CaretBoxInfo.Box.Source.End);
            // Index is -1 when no line matches, and the bounds check then rejects it.
            int index = line == null ? -1 : rootBox.Children.IndexOf(line) + step;
            if (index >= 0 && index < rootBox.Children.Count)
            {
                CaretBoxInfo target = null;
                // The caret's X is matched against boxes in the target line; target stays null if
                // that line has no box that accepts the caret.
                FindNearest(rootBox.Children[index], handler.CaretBoxInfo.CaretLocation.X, ref target);
                handler.UpdateCaretBoxInfoAndRefreshSource(target);
            }
        }

        private static void FindNearest(Box box, double x, ref CaretBoxInfo target)
        {
            foreach (Box child in box.Children)
            {
                // Both sides of each box are candidates; a strict less-than keeps the earlier
                // candidate when distances are equal.
                foreach (bool left in new[] { true, false })
                {
                    CaretBoxInfo candidate = new CaretBoxInfo(child, left);
                    if (child.AcceptCaret && (target == null || Math.Abs(candidate.CaretLocation.X - x) < Math.Abs(target.CaretLocation.X - x)))
                    {
                        target = candidate;
                    }
                }
                // Descends into every child, so boxes nested inside structures on that line are
                // candidates too.
                FindNearest(child, x, ref target);
            }
        }

        /// <summary>
        /// 输入的文字插在光标处，替换选中的一段。光标在没有花括号的参数里（例如\frac12的1）时给参数加上花括号。
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            // Skips input when editing is inactive, when the text is empty or when it starts with
            // a control character such as backspace or tab.
            if (!isActive || string.IsNullOrEmpty(e.Text) || char.IsControl(e.Text[0]))
            {
                return;
            }
            handler.RunActionWithUndo(delegate
            {
                InsertText(e.Text);
            });
            // UpdateFormula ran without rendering inside the undo step, so the single redraw
            // happens here.
            Render();
            e.Handled = true;
        }

        private void InsertText(string text)
        {
            // Without a caret, the text goes at the end of the formula.
            SourceSpan caret = handler.CaretSource ?? new SourceSpan(FormulaString, FormulaString.Length, 0);
            string source = caret.Source;
            // before and after leave out the selected span, so typing replaces a selection.
            string before = source.Substring(0, caret.Start);
            string after = source.Substring(caret.End);
            Box row = handler.CaretBoxInfo == null ? null : handler.CaretBoxInfo.Box.Parent;
            // Braces are added only with no selection, when the caret's row is an argument of a
            // structure or stack that is not a fence, the caret lies within that row, and the
            // row's source does not already start with { or [.
            if (caret.Length == 0 && row != null && row.BoxType == BoxType.Row && row.Parent != null && (row.Parent.IsStructure || row.Parent is StackBox)
                && row.Parent.BoxType != BoxType.Fenced && row.Source.Start <= caret.Start && caret.Start <= row.Source.End
                && (row.Source.Length == 0 || "{[".IndexOf(source[row.Source.Start]) < 0))
            {
                // Example: in \frac12 with the caret after 1, if that row spans 5 to 6, typing x
                // gives \frac{1x}2 with the caret at 8, just after x.
                before = source.Substring(0, row.Source.Start) + "{" + source.Substring(row.Source.Start, caret.Start - row.Source.Start);
                after = source.Substring(caret.End, row.Source.End - caret.End) + "}" + source.Substring(row.Source.End);
            }
            // The caret is set before the new text is shown so that Show keeps it; needRender is
            // false because OnTextInput renders afterward.
            handler.UpdateCaretSourceAndClearBoxInfo(new SourceSpan(before + text + after, before.Length + text.Length, 0));
            UpdateFormula(before + text + after, false);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (rootBox == null)
            {
                // Size of an empty tree: 0.6 em by 1 em, which is 12 by 20 pixels at a Scale of
                // 20.
                return new Size(0.6 * Scale, Scale);
            }
            // Height is ascent plus descent, both in em, multiplied by Scale.
            return new Size(rootBox.ActualWidth * Scale, (rootBox.Ascent + rootBox.Descent) * Scale);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A transparent background, so a click anywhere on the editor hits it, even when empty.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            // The renderer receives the tree, the highlighted boxes, the caret box and the active
            // flag.
            renderer.Draw(drawingContext, rootBox, selectionBackground, handler.CaretBoxInfo, isActive);
        }
    }
}
