/*
 * Serilog sink that passes only Error-level events to a callback as one string. The string is the
 * rendered "mainMsg" property (empty when absent), then " stack: ", then the exception text.
 */
using Serilog.Events;
using Serilog.Core;
using System;

namespace OMSGateway.Model
{
    /// <summary>
    /// Forward serilog error logs to an action
    /// </summary>
    public class LogErrorSink : ILogEventSink
    {
        private Action<string> ErrorAction { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="errorAction">Action of error trigger</param>
        public LogErrorSink(Action<string> errorAction)
        {
            ErrorAction = errorAction;
        }

        public void Emit(LogEvent logEvent)
        {
            if (logEvent.Level != LogEventLevel.Error) { return; }

            string inputMsg = "";
            if (logEvent.Properties.TryGetValue("mainMsg", out LogEventPropertyValue logValue))
            {
                inputMsg = logValue.ToString();
            }
            
            // With no exception attached, the text ends with " stack: " alone. Serilog renders a
            // string property inside quotes, so mainMsg X gives "X" stack: .
            string errorText = inputMsg + " stack: " + logEvent.Exception?.ToString();
            ErrorAction?.Invoke(errorText);
        }
    }
}
