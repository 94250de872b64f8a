using LANVOTRA.Business.Enum;
using Microsoft.Practices.Prism.Events;

namespace Infrastucture.EventNames
{
    /// <summary>
    /// 用户行为统计
    /// </summary>
    public class TrackMessageEvent : CompositePresentationEvent<EventType>
    {
    }
}
