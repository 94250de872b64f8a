/*
 * Pairs a box with a side to give the caret's position in formula coordinates and to compare caret
 * positions. CaretLocation feeds both comparisons and updateCaretLocation. The editor also uses it
 * to pick the nearest box when the caret moves between formula lines.
 */
using System;
using System.Windows;
using MindMath.Boxes;

namespace MindMath.Core
{
    /// <summary>
    /// 光标所在的盒子，以及光标在它的左边还是右边。
    /// </summary>
    public class CaretBoxInfo
    {
        public CaretBoxInfo(Box box, bool caretAtLeft)
        {
            Box = box;
            CaretAtLeft = caretAtLeft;
        }

        public Box Box { get; set; }

        public bool CaretAtLeft { get; set; }

        /// <summary>
        /// 光标在公式坐标中的位置：X是盒子的左边或右边，Y是盒子的基线。
        /// </summary>
        public Point CaretLocation
        {
            // The left side uses X and the right side uses X + Width; Y is the baseline, not the
            // top of the box.
            get { return new Point(CaretAtLeft ? Box.X : Box.X + Box.Width, Box.BaseLine); }
        }

        /// <summary>
        /// 两个光标在画面上是否在同一处：X和基线取3位小数后相同。
        /// </summary>
        public bool IsCaretAtSamePostion(CaretBoxInfo other)
        {
            Point location = CaretLocation;
            Point otherLocation = other.CaretLocation;
            // Rounding to 3 places absorbs floating error from layout, so two boxes that share an
            // edge count as one caret position.
            return Math.Round(location.X, 3) == Math.Round(otherLocation.X, 3) && Math.Round(location.Y, 3) == Math.Round(otherLocation.Y, 3);
        }

        /// <summary>
        /// 光标是否和box在同一行：基线取2位小数后相同。
        /// </summary>
        public bool IsCaretAtYPostion(Box box)
        {
            // Only baselines are compared, with coarser 2-place rounding; X is ignored.
            return Math.Round(Box.BaseLine, 2) == Math.Round(box.BaseLine, 2);
        }

        /// <summary>
        /// 画光标用：光标线的上端和高度。
        /// </summary>
        public void updateCaretLocation(ref Point location, ref double height)
        {
            // The top of the caret line is the baseline minus the ascent, and its height spans the
            // ascent plus the descent.
            location = new Point(CaretLocation.X, Box.BaseLine - Box.Ascent);
            height = Box.Ascent + Box.Descent;
        }
    }
}
