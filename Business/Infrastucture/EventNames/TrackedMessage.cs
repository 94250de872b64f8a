/*
 * The payload of SendMessageEvent: the constructor sets the text, level and exception once, and
 * the get-only properties keep them unchanged afterwards.
 */
using System;

namespace Infrastucture.EventNames
{
    /// <summary>
    /// 发送给消息处理者的一条消息
    /// </summary>
    public class TrackedMessage
    {
        public TrackedMessage(string message, MessageType type, Exception exception)
        {
            Message = message;
            Type = type;
            Exception = exception;
        }

        public string Message { get; }
        public MessageType Type { get; }
        public Exception Exception { get; }
    }
}
