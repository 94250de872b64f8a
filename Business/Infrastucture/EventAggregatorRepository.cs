/*
 * The private constructor and the static readonly instance make GetInstance return the same object
 * every time, so all callers share one event aggregator and its events.
 */
using Microsoft.Practices.Prism.Events;

namespace Infrastucture
{
    /// <summary>
    /// 进程内唯一的Prism事件聚合器
    /// </summary>
    public class EventAggregatorRepository
    {
        private static readonly EventAggregatorRepository Instance = new EventAggregatorRepository();

        public readonly IEventAggregator eventAggregator = new EventAggregator();

        private EventAggregatorRepository()
        {
        }

        public static EventAggregatorRepository GetInstance()
        {
            return Instance;
        }
    }
}
