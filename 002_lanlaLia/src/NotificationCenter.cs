using System;
using System.Collections.Generic;

namespace lanlaLia
{
    /// <summary>
    /// Named notifications within the program, such as "ConsoleWriteKey" (a log line),
    /// "ReloadSchedule" and "DeviceError". Handlers run on the thread that calls Notify.
    /// </summary>
    public static class NotificationCenter
    {
        private static readonly Dictionary<string, List<Action<object>>> _handlers = new Dictionary<string, List<Action<object>>>();
        private static readonly object _lockObj = new object();

        public static void Subscribe(string key, Action<object> handler)
        {
            lock (_lockObj)
            {
                if (!_handlers.TryGetValue(key, out var list))
                {
                    list = new List<Action<object>>();
                    _handlers[key] = list;
                }
                list.Add(handler);
            }
        }

        public static void Notify(string key, object message)
        {
            Action<object>[] handlers;
            lock (_lockObj)
            {
                if (!_handlers.TryGetValue(key, out var list))
                    return;
                handlers = list.ToArray();
            }
            foreach (var handler in handlers)
            {
                handler(message);
            }
        }
    }
}
