/*
 * AssociateManager.AssociaText sets only keyword and latex, so movefor stays null in its results.
 */
namespace Business.JsonData
{
    /// <summary>
    /// 一条LaTeX联想结果：输入的关键字、要插入的LaTeX（⬚为占位符）和插入后光标的移动
    /// </summary>
    public class Associate
    {
        public string keyword { get; set; }

        public string latex { get; set; }

        public string movefor { get; set; }
    }
}
