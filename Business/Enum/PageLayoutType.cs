/*
 * The layout tests pair the first three values with the vertical, horizontal and classical
 * helpers.
 */
namespace Business.Enum
{
    /// <summary>
    /// 页面布局类型
    /// </summary>
    public enum PageLayoutType
    {
        VERTICAL,
        HORIZONTAL,
        CLASSICAL,
        BracketMap
    }
}
