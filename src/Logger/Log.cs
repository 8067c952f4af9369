/*
 * Static logging entry point that forwards debug messages, and errors with their exceptions, to
 * one NLog logger created when the class is first used.
 */
using System;
using NLog;

namespace Logger
{
    /// <summary>
    /// 静态日志入口，转交给 NLog
    /// </summary>
    public static class Log
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 记录调试日志
        /// </summary>
        public static void Debug(string message)
        {
            _logger.Debug(message);
        }

        /// <summary>
        /// 记录错误日志及其异常
        /// </summary>
        public static void Error(string message, Exception exception)
        {
            _logger.Error(exception, message);
        }
    }
}
