/*
 * Both methods call Trace.TraceError, so output reaches the configured trace listeners;
 * LogException joins the message and the exception text with one space.
 */
using System;
using System.Diagnostics;

namespace Infrastucture
{
    /// <summary>
    /// 日志，写入System.Diagnostics.Trace
    /// </summary>
    public static class Logger
    {
        public static void LogException(string message, Exception ex)
        {
            Trace.TraceError("{0} {1}", message, ex);
        }

        public static void LogError(string message)
        {
            Trace.TraceError(message);
        }
    }
}
