using Microsoft.Practices.Prism.Events;

namespace Infrastucture.EventNames
{
    /// <summary>
    /// 公式编辑开始（true）和结束（false）
    /// </summary>
    public class SetEditState : CompositePresentationEvent<bool>
    {
    }
}
