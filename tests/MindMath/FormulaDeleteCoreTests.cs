/*
 * Tests the structure-aware delete functions of FormulaDeleteCore and the matrix and fence rewrite
 * helpers on LaTeX that ParserLayoutTests parses and lays out. Each delete case finds the box to
 * remove and calls the delete function through the common StructureDelete shape. It then checks
 * both the rewritten text and a collapsed caret placed in that text. Functions with a different
 * signature are wrapped in lambdas that either drop the content box or check an extra out flag.
 */
using System;
using MindMath.Boxes;
using MindMath.Core;
using Xunit;

namespace Tests.MindMath
{
    public class FormulaDeleteCoreTests
    {
        /// <summary>
        /// Common shape of the delete functions under test: the return value is the new formula,
        /// and caret comes back as a zero-length span inside that same text.
        /// </summary>
        private delegate string StructureDelete(object owner, Box contentBox, Box deleteBox, ref SourceSpan caret);

        /// <summary>
        /// Because Find skips Row boxes, passing the whole formula as source returns the outer
        /// structure box rather than the rows around it.
        /// </summary>
        private static Box Find(string latex, string source)
        {
            return ParserLayoutTests.Find(ParserLayoutTests.Parse(latex), source);
        }

        /// <summary>
        /// Depth-first pre-order search that returns the first PlaceHolderBox, or null when there
        /// is none; empty slots are found this way because their source span is empty.
        /// </summary>
        private static Box PlaceHolder(Box box)
        {
            if (box is PlaceHolderBox)
            {
                return box;
            }
            foreach (Box child in box.Children)
            {
                Box found = PlaceHolder(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes the box with the given source text (or, for "", the first placeholder) and checks the text and the caret.
        /// </summary>
        private static void AssertDelete(StructureDelete delete, string latex, string source, string expected, int caretIndex)
        {
            Box root = ParserLayoutTests.Parse(latex);
            Box deleteBox = source.Length == 0 ? PlaceHolder(root) : ParserLayoutTests.Find(root, source);
            // Starts as null, so the asserts below show that the delete function assigned the
            // caret itself.
            SourceSpan caret = null;
            Assert.Equal(expected, delete(null, deleteBox.GetContentBox(), deleteBox, ref caret));
            Assert.Equal(expected, caret.Source);
            Assert.Equal(caretIndex, caret.Start);
            Assert.Equal(0, caret.Length);
        }

        [Fact]
        public void MatrixGeneratorsAddARowOrAColumn()
        {
            MatrixBox matrix = (MatrixBox)Find("\\begin{matrix}a&b\\\\c&d\\end{matrix}", "\\begin{matrix}a&b\\\\c&d\\end{matrix}");
            SourceSpan row = matrix.GenerateNewFormulaByNewRow(0);
            Assert.Equal("\\begin{matrix}a&b\\\\&\\\\c&d\\end{matrix}", row.Source);
            // \begin{matrix} takes 14 characters, a&b takes 14..16 and the row break 17..18, so 19
            // is the first cell of the inserted row.
            Assert.Equal(19, row.Start);
            SourceSpan column = matrix.GenerateNewFormulaByNewColumn(1);
            Assert.Equal("\\begin{matrix}a&b&\\\\c&d&\\end{matrix}", column.Source);
            // Position 24 is just after the new & that follows d, right before \end, which is the
            // empty cell added to the second row.
            Assert.Equal(24, column.Start);
            Assert.Equal(0, column.Length);
        }

        [Fact]
        public void FenceBecomesAMatrixAtTheCaret()
        {
            FencedBox fence = (FencedBox)Find("\\left(a+b\\right)", "\\left(a+b\\right)");
            // \left( covers 0..5, so caret 7 falls between a and +, and the content is split into
            // two rows there; the caret lands at 23, the start of the second row.
            SourceSpan matrix = fence.ConvertToMatrix(new SourceSpan("\\left(a+b\\right)", 7, 0));
            Assert.Equal("\\left(\\begin{matrix}a\\\\+b\\end{matrix}\\right)", matrix.Source);
            Assert.Equal(23, matrix.Start);
            Assert.Equal("+b", matrix.Source.Substring(matrix.Start, 2));
            FencedBox fraction = (FencedBox)Find("\\left(\\frac{a}{b}\\right)", "\\left(\\frac{a}{b}\\right)");
            // Both calls return null: caret 13 is inside the fraction's numerator rather than
            // directly in the fence content, and caret 0 is before \left(.
            Assert.Null(fraction.ConvertToMatrix(new SourceSpan("\\left(\\frac{a}{b}\\right)", 13, 0)));
            Assert.Null(fence.ConvertToMatrix(new SourceSpan("\\left(a+b\\right)", 0, 0)));
        }

        [Fact]
        public void StructuresAreEmptiedThenTakenApart()
        {
            // Deleting a filled slot empties it and keeps the structure, with the caret inside the
            // empty braces (6 is just after \frac{); deleting an already empty slot removes the
            // structure and keeps the rest, so \frac{a}{} becomes a with the caret after it.
            AssertDelete(FormulaDeleteCore.FormulaAfterDeleteFracBox, "\\frac{a}{b}", "a", "\\frac{}{b}", 6);
            AssertDelete(FormulaDeleteCore.FormulaAfterDeleteFracBox, "\\frac{a}{}", "", "a", 1);
            // The unbraced argument 1 gets empty braces once it is emptied, which gives the caret
            // a slot at 6.
            AssertDelete(FormulaDeleteCore.FormulaAfterDeleteFracBox, "\\frac12", "1", "\\frac{}2", 6);
            AssertDelete(FormulaDeleteCore.FormulaAfterDeleteRadicalBox, "\\sqrt[3]{x}", "3", "\\sqrt{x}", 5);
            AssertDelete(FormulaDeleteCore.FormulaAfterDeleteRadicalBox, "y\\sqrt{}", "", "y", 1);
            AssertDelete(FormulaDeleteCore.FormulaAfterDeleteAccentBox, "\\vec{}z", "", "z", 0);
            AssertDelete(FormulaDeleteCore.FormulaAfterDeleteBigOpBox, "\\sum_{i}^{n}x", "i", "\\sum_{}^{n}x", 6);
            // Once the lower limit is empty, deleting it drops the whole _{} part and leaves the
            // caret at 4, right after \sum.
            AssertDelete(FormulaDeleteCore.FormulaAfterDeleteBigOpBox, "\\sum_{}^{n}x", "", "\\sum^{n}x", 4);
            AssertDelete((object owner, Box content, Box box, ref SourceSpan caret) => FormulaDeleteCore.FormulaAfterDeleteScriptBox(owner, box, ref caret), "x^{}+1", "", "x+1", 1);
        }

        [Fact]
        public void FenceLosesItsDelimitersAndKeepsItsContent()
        {
            // Deleting either delimiter removes both delimiters and keeps the content; the caret
            // goes where the deleted delimiter was, 3 after a+b or 0 before it.
            AssertDelete(FormulaDeleteCore.FormulaAfterDeleteFencedBox, "\\left(a+b\\right)", "\\right)", "a+b", 3);
            AssertDelete(FormulaDeleteCore.FormulaAfterDeleteFencedBox, "\\left(a+b\\right)", "\\left(", "a+b", 0);
            AssertDelete(FormulaDeleteCore.FormulaAfterDeleteFencedBox, "x\\left(\\right)", "", "x", 1);
        }

        [Fact]
        public void EmptyMatrixRowOrColumnIsRemovedAndAPartlyFilledOneIsKept()
        {
            // The matrix delete also reports through needUpdate whether it rewrote the text, and
            // every rewriting case here must set it.
            StructureDelete delete = (object owner, Box content, Box box, ref SourceSpan caret) =>
            {
                bool needUpdate;
                string text = FormulaDeleteCore.FormulaAfterDeleteMatrixBox(owner, content, box, ref caret, out needUpdate);
                Assert.True(needUpdate);
                return text;
            };
            // Deleting c empties its cell, but the row was partly filled, so it remains and the
            // caret sits at 19 where c was.
            AssertDelete(delete, "\\begin{matrix}a&b\\\\c&\\end{matrix}", "c", "\\begin{matrix}a&b\\\\&\\end{matrix}", 19);
            // The first placeholder lies in the all-empty middle row, so that row is removed and
            // the caret moves to 17, the end of a&b.
            AssertDelete(delete, "\\begin{matrix}a&b\\\\&\\\\c&d\\end{matrix}", "", "\\begin{matrix}a&b\\\\c&d\\end{matrix}", 17);
            // Here the first placeholder is the empty third cell of row one, and that whole column
            // is empty, so the column is removed from both rows.
            AssertDelete(delete, "\\begin{matrix}a&b&\\\\c&d&\\end{matrix}", "", "\\begin{matrix}a&b\\\\c&d\\end{matrix}", 17);
            // The empty cell after a shares its row with a and its column with d, so neither can
            // be removed: needUpdate is false and the caret stays null.
            Box placeHolder = PlaceHolder(ParserLayoutTests.Parse("\\begin{matrix}a&\\\\c&d\\end{matrix}"));
            SourceSpan unchanged = null;
            bool update;
            FormulaDeleteCore.FormulaAfterDeleteMatrixBox(null, placeHolder.GetContentBox(), placeHolder, ref unchanged, out update);
            Assert.False(update);
            Assert.Null(unchanged);
        }

        [Fact]
        public void PlainDeletesKeepStructureAndCommandsWhole()
        {
            // A space is inserted so that \pi and x do not join into one command name; caret 3 is
            // just after \pi.
            AssertDelete((object owner, Box content, Box box, ref SourceSpan caret) => FormulaDeleteCore.FormulaAfterDeleteNormalBox(owner, box, ref caret), "\\pi2x", "2", "\\pi x", 3);
            AssertDelete((object owner, Box content, Box box, ref SourceSpan caret) => FormulaDeleteCore.FormulaAfterDeleteNormalBox(owner, box, ref caret), "a\\\\", "", "a", 1);
            SourceSpan range = null;
            // The span 1..8 covers +\frac{b and ends inside the numerator, yet the result shows
            // the whole fraction removed and the range starting at 1.
            Assert.Equal("a", FormulaDeleteCore.FormulaAfterDeleteSource(null, new SourceSpan("a+\\frac{b}{c}", 1, 8), ref range));
            Assert.Equal(1, range.Start);
        }
    }
}
