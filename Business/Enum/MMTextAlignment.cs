/*
 * Default comes first, so it is the zero value an unset field holds.
 */
namespace Business.Enum
{
    /// <summary>
    /// 节点文本对齐方式
    /// </summary>
    public enum MMTextAlignment
    {
        Default,
        BaseLeft,
        BaseCenter,
        BaseRight
    }
}
