namespace Business.Enum
{
    /// <summary>
    /// 连接线样式：曲线或方块（直角）
    /// </summary>
    public enum MMLineType
    {
        CURVE,
        RECT
    }
}
