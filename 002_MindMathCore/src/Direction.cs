/*
 * Arrow directions for caret moves; Up and Down may also switch the formula line.
 */
namespace MindMath.Core
{
    /// <summary>
    /// 光标移动方向
    /// </summary>
    public enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }
}
