/*
 * The levels carried by TrackedMessage; Error has the underlying value zero.
 */
namespace Infrastucture.EventNames
{
    /// <summary>
    /// 消息级别
    /// </summary>
    public enum MessageType
    {
        Error,
        WARN,
        INFO,
        Dev
    }
}
