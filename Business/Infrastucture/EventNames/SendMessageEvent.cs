using Microsoft.Practices.Prism.Events;

namespace Infrastucture.EventNames
{
    /// <summary>
    /// 发送消息（错误、警告、日志）
    /// </summary>
    public class SendMessageEvent : CompositePresentationEvent<TrackedMessage>
    {
    }
}
