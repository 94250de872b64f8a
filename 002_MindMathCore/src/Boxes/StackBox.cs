/*
 * A box of type Stack; when the delete code climbs to find a slot, it stops at this box.
 */
using MindMath.Core;

namespace MindMath.Boxes
{
    /// <summary>
    /// 上下叠放的盒子（大运算符和它的上下限），子盒子在不同的基线上。
    /// </summary>
    public class StackBox : Box
    {
        public StackBox(SourceSpan source) : base(BoxType.Stack, source)
        {
        }
    }
}
