namespace Business.Enum
{
    /// <summary>
    /// 节点在根节点的哪一侧
    /// </summary>
    public enum MMNodeDirection
    {
        RIGHT,
        LEFT
    }
}
