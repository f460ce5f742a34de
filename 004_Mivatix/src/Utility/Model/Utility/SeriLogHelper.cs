/*
 * Serilog ILogger extensions that log at Error level; one of them appends the exception's stack
 * trace to the message.
 */
using System;
using Serilog;

namespace Mivatix.Utility.Model.Utility
{
    public static class SeriLogHelper
    {
        /// <summary>
        /// tag is used as the message template, so braces in it are read as placeholders; ex may be
        /// null.
        /// </summary>
        public static void Log(this ILogger logger, string tag, Exception ex = null)
        {
            logger.Error(ex, tag);
        }

        /// <summary>
        /// 包括 StackTrace
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void StaticLogError(this ILogger logger, string message, Exception ex)
        {
            // message goes in as a property value, not a template, so its braces stay as text. ex
            // must not be null, because its StackTrace is read.
            logger.Error(ex, "{mainMsg}", message + "\r\nStackTrace:\r\n" + ex.StackTrace);
        }
        public static void StaticLogError(this ILogger logger, string message)
        {
            logger.Error(message);
        }
    }
}
