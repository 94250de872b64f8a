/*
 * Holds the editor's caret and selection state; Clone produces the snapshot that is stored for
 * undo.
 */
using System.Windows;

namespace MindMath.Core
{
    /// <summary>
    /// 光标的状态，撤销时保存的快照。
    /// </summary>
    public class CaretInfo
    {
        public CaretBoxInfo CaretBoxInfo { get; set; }

        /// <summary>
        /// 光标在公式文本中的位置，Length大于0时是选中的一段。
        /// </summary>
        public SourceSpan CaretSource { get; set; }

        /// <summary>
        /// 有选中时，光标是否在选中段的左端。
        /// </summary>
        public bool AtSourceLeft { get; set; }

        /// <summary>
        /// Source index where a Shift selection began; the editor sets it from the caret's Start on
        /// the first shifted move.
        /// </summary>
        public int CaretIndexAtSelectionStart { get; set; }

        public Point CaretPointAtSelectionStart { get; set; }

        public bool FormulaActived { get; set; }

        /// <summary>
        /// 复制一份，之后光标的改动不影响这个快照。
        /// </summary>
        public CaretInfo Clone()
        {
            // MemberwiseClone copies references, so CaretBoxInfo is rebuilt to keep later edits to
            // the live object out of the copy. The Box it points to is still shared.
            CaretInfo copy = (CaretInfo)MemberwiseClone();
            if (CaretBoxInfo != null)
            {
                copy.CaretBoxInfo = new CaretBoxInfo(CaretBoxInfo.Box, CaretBoxInfo.CaretAtLeft);
            }
            return copy;
        }
    }
}
