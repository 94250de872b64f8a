/*
 * Names where the mouse sits on a control: nowhere, one of four edges, or one of four corners.
 */
namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 表示鼠标在控件上的位置
    /// </summary>
    public enum MousePosOnCtrl
    {
        NONE = 0,
        TOP = 1,
        RIGHT = 2,
        BOTTOM = 3,
        LEFT = 4,
        TOPLEFT = 5,
        TOPRIGHT = 6,
        BOTTOMLEFT = 7,
        BOTTOMRIGHT = 8
    }
}
