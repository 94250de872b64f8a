namespace Business.Enum
{
    /// <summary>
    /// 页面的类型，MM和Map
    /// </summary>
    public enum MMMapType
    {
        MM,
        Map
    }
}
