/*
 * An immutable span of a formula's LaTeX source, given by a start and a length. End is derived as
 * Start + Length, and ToString extracts those characters. For example, start 3 and length 2 give
 * End 5 and the characters at positions 3 and 4.
 */
namespace MindMath.Core
{
    /// <summary>
    /// 公式LaTeX文本中的一段：Source是整个公式文本，[Start, End)是这一段，End不包含在内。
    /// Length为0时表示一个光标位置，大于0时表示选中的一段。
    /// </summary>
    public class SourceSpan
    {
        public SourceSpan(string source, int start, int length)
        {
            Source = source;
            Start = start;
            Length = length;
        }

        public string Source { get; }

        public int Start { get; }

        public int Length { get; }

        public int End
        {
            get { return Start + Length; }
        }

        /// <summary>
        /// 这一段的文本
        /// </summary>
        public override string ToString()
        {
            return Source.Substring(Start, Length);
        }
    }
}
