/*
 * Holds a \left...\right construct whose three children the parser places as left delimiter,
 * content row and right delimiter, so both methods below index them directly.
 */
using MindMath.Core;

namespace MindMath.Boxes
{
    /// <summary>
    /// \left...\right括号。子盒子是左括号、内容（Row）、右括号。
    /// </summary>
    public class FencedBox : Box
    {
        public FencedBox(SourceSpan source) : base(BoxType.Fenced, source)
        {
        }

        /// <summary>
        /// box是否是这个括号的左括号或右括号
        /// </summary>
        public bool IsDelimeterBox(Box box)
        {
            // Compares references, so only those exact child boxes match.
            return box == Children[0] || box == Children[2];
        }

        /// <summary>
        /// 在光标处把括号的内容分成两行的矩阵，返回整个新公式，光标在第二行的开头。
        /// 例如\left(a+b\right)光标在a后得到\left(\begin{matrix}a\\+b\end{matrix}\right)。
        /// 光标不在内容里，或者在内容里的一个盒子中间时为null。
        /// </summary>
        public SourceSpan ConvertToMatrix(SourceSpan caretSource)
        {
            SourceSpan content = Children[1].Source;
            int caret = caretSource.Start;
            // A caret on a child boundary is accepted; a caret strictly inside a multi-character
            // child such as \alpha is rejected.
            if (caret < content.Start || caret > content.End || Children[1].Children.Exists(child => child.Source.Start < caret && caret < child.Source.End))
            {
                return null;
            }
            string text = content.Source;
            string before = "\\begin{matrix}" + text.Substring(content.Start, caret - content.Start) + "\\\\";
            string after = text.Substring(caret, content.End - caret) + "\\end{matrix}";
            // In the example the content starts at 6 and the caret is at 7, so the new caret is 6
            // plus the 17 characters of before, which is 23.
            return new SourceSpan(text.Substring(0, content.Start) + before + after + text.Substring(content.End), content.Start + before.Length, 0);
        }
    }
}
