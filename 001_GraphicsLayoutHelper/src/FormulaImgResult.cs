using System.Collections.Generic;

namespace GraphicsLayoutHelper
{
    /// <summary>
    /// 描述返回数据对象
    /// </summary>
    public class FormulaImgResult
    {
        /// <summary>
        /// 返回状态
        /// </summary>
        public string state { get; set; }
        /// <summary>
        /// 数据
        /// </summary>
        public List<FormulaData> data { get; set; } = new List<FormulaData>();
    }
}
