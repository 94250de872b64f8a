/*
 * Parses LaTeX into a box tree and lays it out at a fixed em size, so the tests can assert exact
 * source spans, positions and baselines. Find is reused by other test classes to reach a box by
 * its source text. The tests cover structure navigation, placeholders for empty slots, token
 * widening, span completeness and caret comparison. Y grows downward, so a higher box has a
 * smaller baseline.
 */
using MindMath.Boxes;
using MindMath.Core;
using Xunit;

namespace Tests.MindMath
{
    public class ParserLayoutTests
    {
        // em = 20: letters 11 wide, operators 16, delimiters 7; characters 15 above and 5 below the baseline.
        internal static Box Parse(string latex)
        {
            Box root = LatexParser.Parse(latex);
            // Layout sets X, Width and BaseLine on the same tree that the parser returned, and
            // that root is then returned for searching.
            new BoxLayout(20).Layout(root);
            return root;
        }

        internal static Box Find(Box box, string source)
        {
            // A box matches when its source text equals source and it is either a leaf or not a
            // Row. Because rows are skipped, Find(root, whole formula) passes over the enclosing
            // rows and returns the structure box itself.
            if (box.Source.ToString() == source && box.Children.Count == 0 || box.Source.ToString() == source && box.BoxType != BoxType.Row)
            {
                return box;
            }
            foreach (Box child in box.Children)
            {
                Box found = Find(child, source);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static void AssertBox(Box box, int start, int length, double x, double width, double baseLine)
        {
            Assert.Equal(start, box.Source.Start);
            Assert.Equal(length, box.Source.Length);
            // Coordinates are compared to 6 decimal places.
            Assert.Equal(x, box.X, 6);
            Assert.Equal(width, box.Width, 6);
            Assert.Equal(baseLine, box.BaseLine, 6);
        }

        [Fact]
        public void FractionSpansAndCoordinates()
        {
            Box root = Parse("\\frac{a}{bc}");
            Box frac = root.Children[0].Children[0];
            Assert.Equal(BoxType.Fraction, frac.BoxType);
            // The denominator bc is 22 wide at x 2, so the fraction is 26 wide with 2 units on
            // each side, and the 11-wide numerator is centred at (26-11)/2 = 7.5. Row spans
            // include the braces: the numerator row covers {a} at 5..7, while the letter a is at
            // 6.
            AssertBox(frac, 0, 12, 0, 26, 28);
            AssertBox(frac.Children[0], 5, 3, 7.5, 11, 15);
            AssertBox(frac.Children[1], 8, 4, 2, 22, 41);
            AssertBox(Find(root, "a"), 6, 1, 7.5, 11, 15);
            AssertBox(Find(root, "c"), 10, 1, 13, 11, 41);
            Assert.Equal(26, root.ActualWidth, 6);
            // Both a child and the fraction itself report the fraction as their content box; the
            // structure allows a line break, but the letter does not.
            Assert.Same(frac, Find(root, "a").GetContentBox());
            Assert.Same(frac, frac.GetContentBox());
            Assert.True(frac.CanBreakLine());
            Assert.False(Find(root, "a").CanBreakLine());
        }

        [Fact]
        public void MatrixSpansAndCoordinates()
        {
            Box root = Parse("\\begin{pmatrix}a&bc\\\\d&e\\end{pmatrix}");
            MatrixBox matrix = (MatrixBox)root.Children[0].Children[0];
            // Width 67 = 7 + 53 + 7 for the two delimiters and the rows. Row 0 starts at 15, just
            // after \begin{pmatrix}. Column 1 starts at 38 = 7 + 11 + 20, one em after column 0,
            // and e is centred in that 22-wide column at 38 + (22-11)/2 = 43.5.
            AssertBox(matrix, 0, 37, 0, 67, 28);
            AssertBox(matrix.Children[0], 15, 4, 7, 53, 15);
            AssertBox(matrix.Children[1], 21, 3, 7, 53, 41);
            AssertBox(matrix.Children[0].Children[0], 15, 1, 7, 11, 15);
            AssertBox(matrix.Children[0].Children[1], 17, 2, 38, 22, 15);
            AssertBox(Find(root, "e"), 23, 1, 43.5, 11, 41);
            int rowIndex;
            // IsLastColumn reports the cell's row through rowIndex even when it returns false.
            Assert.True(matrix.IsLastColumn(Find(root, "e"), out rowIndex));
            Assert.Equal(1, rowIndex);
            Assert.False(matrix.IsLastColumn(Find(root, "a"), out rowIndex));
            Assert.Equal(0, rowIndex);
            Assert.Same(matrix, Find(root, "e").GetContentBox());
        }

        [Fact]
        public void FenceSpansAndCoordinates()
        {
            Box root = Parse("\\left(a+b\\right)");
            FencedBox fence = (FencedBox)root.Children[0].Children[0];
            // The fence's children are the left delimiter, the content and the right delimiter.
            // Delimiter spans cover whole tokens (\left( 0..5, \right) 9..15), and 52 = 7 + 38 +
            // 7, where a+b is 11 + 16 + 11; + sits at 18 = 7 + 11.
            AssertBox(fence, 0, 16, 0, 52, 15);
            AssertBox(fence.Children[0], 0, 6, 0, 7, 15);
            AssertBox(fence.Children[1], 6, 3, 7, 38, 15);
            AssertBox(fence.Children[2], 9, 7, 45, 7, 15);
            AssertBox(Find(root, "+"), 7, 1, 18, 16, 15);
            Assert.True(fence.IsDelimeterBox(fence.Children[2]));
            Assert.False(fence.IsDelimeterBox(Find(root, "a")));
        }

        [Fact]
        public void EmptySlotsArePlaceHoldersFoundByTab()
        {
            Box root = Parse("\\frac{a}{}+\\sqrt");
            Box frac = root.Children[0].Children[0];
            Box denominator = frac.Children[1].Children[0];
            Assert.IsType<PlaceHolderBox>(denominator);
            // Offset 9 is inside the empty braces of the denominator, and the placeholder there
            // has a zero-length span.
            Assert.Equal(9, denominator.Source.Start);
            Assert.Equal(0, denominator.Source.Length);
            Assert.Same(denominator, frac.FindChildPlaceHolder(Find(root, "a")));
            // From a the search finds the denominator, but from the denominator itself it finds
            // nothing further in the fraction.
            Assert.Null(frac.FindChildPlaceHolder(denominator));
            Assert.IsType<PlaceHolderBox>(Find(root, "+").FindPlaceHolderInSameLevel(Find(root, "+")));
            // Empty input gives no tree at all, which is why the Parse helper is not used for it.
            Assert.Null(LatexParser.Parse(""));
        }

        [Fact]
        public void ScriptsAndLimitsSitAboveAndBelow()
        {
            Box root = Parse("x_i^2+\\sum_{k}^{n}");
            Box scripts = root.Children[0].Children[0];
            Assert.Equal(BoxType.Scripts, scripts.BoxType);
            Assert.Equal(5, scripts.Source.Length);
            // The superscript (child 2) has a smaller baseline than the scripts box, and the
            // subscript (child 1) has a larger one.
            Assert.True(scripts.Children[2].BaseLine < scripts.BaseLine && scripts.BaseLine < scripts.Children[1].BaseLine);
            // Child 2 of the row is the sum, after the scripts and the +. The stack wraps the big
            // operator, whose symbol child takes no caret, and the limits sit above (n) and below
            // (k).
            Box stack = root.Children[0].Children[2].Children[0];
            Assert.IsType<StackBox>(stack);
            Assert.Equal(BoxType.BigOperator, stack.GetContentBox().BoxType);
            Assert.False(stack.Children[0].AcceptCaret);
            Assert.True(Find(root, "n").BaseLine < stack.BaseLine && stack.BaseLine < Find(root, "k").BaseLine);
        }

        [Fact]
        public void CaseConversionSpans()
        {
            // The catalog's example y=\{x+1 with the caret at its end (7): the brace is the token 2..4 and the span to the caret is complete.
            Box root = Parse("y=\\{x+1");
            Assert.Equal(BoxType.Symbol, Find(root, "\\{").BoxType);
            Assert.Equal(2, Find(root, "\\{").Source.Start);
            // The span 3..6 starts inside the \{ token, so widening moves its start back to 2.
            SourceSpan widened = LatexParser.WidenToTokens(new SourceSpan("y=\\{x+1", 3, 4));
            Assert.Equal(2, widened.Start);
            Assert.Equal("\\{x+1", widened.ToString());
            Assert.True(LatexParser.IsComplete(widened));
            // An unbalanced brace or an unmatched \left makes a span incomplete.
            Assert.False(LatexParser.IsComplete(new SourceSpan("y=\\{x+{1", 2, 6)));
            Assert.False(LatexParser.IsComplete(new SourceSpan("\\left(x", 0, 7)));
        }

        [Fact]
        public void CaretPositionsCompareEdges()
        {
            Box root = Parse("ab");
            CaretBoxInfo rightOfA = new CaretBoxInfo(Find(root, "a"), false);
            // The right edge of a and the left edge of b are one caret position, but b's right
            // edge is not.
            Assert.True(rightOfA.IsCaretAtSamePostion(new CaretBoxInfo(Find(root, "b"), true)));
            Assert.False(rightOfA.IsCaretAtSamePostion(new CaretBoxInfo(Find(root, "b"), false)));
            Assert.Equal(Find(root, "b").X, new CaretBoxInfo(Find(root, "b"), true).CaretLocation.X);
            CaretInfo caretInfo = new CaretInfo { CaretBoxInfo = rightOfA };
            // Changing the original's CaretBoxInfo after Clone leaves the copy unchanged, so the
            // clone does not share that object.
            CaretInfo copy = caretInfo.Clone();
            caretInfo.CaretBoxInfo.CaretAtLeft = true;
            Assert.False(copy.CaretBoxInfo.CaretAtLeft);
        }
    }
}
