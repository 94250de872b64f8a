namespace LatexAssociation
{
    /// <summary>
    /// 一个联想模板插入后光标的移动
    /// </summary>
    public class MoveforItem
    {
        /// <summary>
        /// 模板的LaTeX，每个⬚换成了空格
        /// </summary>
        public string keyword { get; set; }

        /// <summary>
        /// 光标从插入的模板末尾向左移的字符数（十进制），移到第一个占位处
        /// </summary>
        public string movefor { get; set; }
    }
}
