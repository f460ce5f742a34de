/*
 * Holds one unit of queued device work: the connection objects, the command to send or read, its
 * argument and result object, and flags for keep-alive, lock and failure. Defaults describe an
 * unsent PJConnect task in the Open state, with no id, an empty address and no configuration or
 * connection.
 */
using System;
using System.Collections.Generic;

namespace lanlaLia.Interface
{
    public class TaskObject
    {
        /// <summary>
        /// -1 stays as the value until an id is assigned.
        /// </summary>
        public int taskId = -1;
        public Dictionary<string, string> Configuration { get; set; } = null;
        public PJLink PJLink { get; set; } = null;
        public PJConnection Connection { get; set; } = null;
        public StateEnum.TaskType TaskType { get; set; } = StateEnum.TaskType.PJConnect;
        public StateEnum.TaskState TaskState { get; set; } = StateEnum.TaskState.Open;

        public bool IsKeepAliveTask { get; set; } = false;
        /// <summary>
        /// Set to local time when the object is built, not when the task is actually submitted to a
        /// queue.
        /// </summary>
        public DateTime SubmitTime { get; set; } = DateTime.Now;
        public string IPAddress { get; set; } = "";
        public string Id { get; set; }
        public string ReadCmd { get; set; }
        public string SendCmd { get; set; }
        public string Argument { get; set; }
        public object Object { get; set; }

        public string LocalName { get; set; }



        public bool isLocked { get; set; } = false;
        /// <summary>
        /// The failure flag and Exception are kept side by side, so a failed task can carry the
        /// exception that caused it.
        /// </summary>
        public bool isFailed { get; set; } = false;

        public Exception Exception { get; set; } = null;
    }
}
