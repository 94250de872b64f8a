/*
 * Node kinds: the demo and the layout tests together use all six.
 */
namespace Business.Enum
{
    /// <summary>
    /// 节点类型
    /// </summary>
    public enum MMNodeType
    {
        ROOT,
        ROOT_TO_NORMAL,
        SMALL,
        NOTE,
        IMAGE,
        FORMULA
    }
}
