/*
 * Treats a matrix environment as rows of cells and produces the edited formula text when the caret
 * asks for a new row or column. IsLastColumn climbs from the caret's box to its cell and row. The
 * two Generate methods insert LaTeX row or column separators into the whole formula source and
 * return it as a SourceSpan whose Start is the new caret position.
 */
using System.Linq;
using MindMath.Core;

namespace MindMath.Boxes
{
    /// <summary>
    /// 矩阵环境（matrix、pmatrix、cases）。子盒子是各行（Row），行的子盒子是各单元格（Row）。
    /// </summary>
    public class MatrixBox : Box
    {
        public MatrixBox(SourceSpan source, string environment) : base(BoxType.Matrix, source)
        {
            Environment = environment;
        }

        /// <summary>
        /// 环境名，例如pmatrix
        /// </summary>
        public string Environment { get; }

        private int ColumnCount
        {
            // Rows may hold different numbers of cells, so the widest row sets the column count.
            get { return Children.Max(row => row.Children.Count); }
        }

        /// <summary>
        /// caretBox（可以在单元格里的深处）所在的单元格是否在最后一列；rowIndex总是得到它所在的行。
        /// </summary>
        public bool IsLastColumn(Box caretBox, out int rowIndex)
        {
            rowIndex = 0;
            Box cell = caretBox;
            // Climbs until the box's grandparent is this matrix, which leaves cell as a direct
            // child of a row; if the root is reached first, the caret is not inside this matrix.
            while (cell.Parent != null && cell.Parent.Parent != this)
            {
                cell = cell.Parent;
            }
            if (cell.Parent == null)
            {
                return false;
            }
            rowIndex = Children.IndexOf(cell.Parent);
            // The cell is compared with the widest row, so the last cell of a shorter row does not
            // count as the last column.
            return cell.Parent.Children.IndexOf(cell) == ColumnCount - 1;
        }

        /// <summary>
        /// 在第rowIndex行后面加一个空行（列数相同），返回整个新公式，光标在新行的开头。
        /// 例如a&amp;b\\c&amp;d在第0行后得到a&amp;b\\&amp;\\c&amp;d。
        /// </summary>
        public SourceSpan GenerateNewFormulaByNewRow(int rowIndex)
        {
            int index = Children[rowIndex].Source.End;
            // With two columns, ColumnCount - 1 is 1, so the inserted text is a row break and one
            // ampersand, which gives an empty row of two cells.
            string newRow = "\\\\" + new string('&', ColumnCount - 1);
            // The caret goes just past the two inserted backslashes, at the start of the new row's
            // first cell.
            return new SourceSpan(Source.Source.Insert(index, newRow), index + 2, 0);
        }

        /// <summary>
        /// 每一行的最后加一个空列（一个&amp;），返回整个新公式，光标在第rowIndex行的新单元格里。
        /// </summary>
        public SourceSpan GenerateNewFormulaByNewColumn(int rowIndex)
        {
            string text = Source.Source;
            // Inserting from the last row backward keeps the End offsets of earlier rows valid.
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                text = text.Insert(Children[i].Source.End, "&");
            }
            // Rows 0 to rowIndex each gained one ampersand at or before this row's End, so the
            // caret shifts by rowIndex + 1. For example, rowIndex 1 gives End + 2, just after this
            // row's new ampersand.
            return new SourceSpan(text, Children[rowIndex].Source.End + rowIndex + 1, 0);
        }
    }
}
