/*
 * An empty-slot marker box; the delete logic checks for it to choose between emptying a structure
 * and removing it.
 */
using MindMath.Core;

namespace MindMath.Boxes
{
    /// <summary>
    /// 空位：空的组、参数、单元格或行里放一个占位框，光标可以停在它上面。
    /// </summary>
    public class PlaceHolderBox : Box
    {
        public PlaceHolderBox(SourceSpan source) : base(BoxType.PlaceHolder, source)
        {
        }

        /// <summary>
        /// 光标在它上面时画成高亮
        /// </summary>
        public bool Focus { get; set; }
    }
}
