namespace GraphicsLayoutHelper.Formula
{
    /// <summary>
    /// 公式编辑器的全局状态
    /// </summary>
    public static class FormulaStateParameter
    {
        /// <summary>
        /// 公式编辑器是否固定
        /// </summary>
        public static bool IsFixed { get; set; }
    }
}
