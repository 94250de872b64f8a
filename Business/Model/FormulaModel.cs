namespace Business.Model
{
    /// <summary>
    /// 节点中的一个公式
    /// </summary>
    public class FormulaModel
    {
        /// <summary>
        /// 公式的LaTeX
        /// </summary>
        public string formulaLatex { get; set; } = "";

        /// <summary>
        /// 公式在节点文本中的顺序
        /// </summary>
        public int formulaLocation { get; set; }

        /// <summary>
        /// 公式图片（PNG）的base64
        /// </summary>
        public string formulaBase64 { get; set; }

        /// <summary>
        /// 公式SVG的base64
        /// </summary>
        public string formulaSvgBase64 { get; set; }
    }
}
