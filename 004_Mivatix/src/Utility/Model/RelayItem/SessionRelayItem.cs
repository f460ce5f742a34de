/*
 * Generic wrapper that stamps a payload with a creation time, tells whether it has aged past a
 * limit, and formats itself for logs. Subclasses can supply a custom formatter for the payload.
 */
using Mivatix.Utility.Model.Utility;
using System;

namespace Mivatix.Utility.Model.RelayItem
{
    public class SessionRelayItem<T>
    {
        public DateTime CreateTime { get; private set; }
        public T Data { get; private set; }

        [Newtonsoft.Json.JsonIgnore]
        public Func<T, string> CustomDataToString;

        public SessionRelayItem(DateTime createTime, T data)
        {
            CreateTime = createTime;
            Data = data;
        }

        /// <summary>
        /// Uses local time. IsCreationTimeout compares against DateTime.Now, so an explicit
        /// createTime should also be local.
        /// </summary>
        public SessionRelayItem(T data) : this(DateTime.Now, data)
        {
        }

        public bool IsCreationTimeout(int sec)
        {
            // Example: with sec = 30, the result is true once CreateTime is more than 30 seconds
            // before now.
            return CreateTime < DateTime.Now.AddSeconds(-sec);
        }

        public string CustomToString()
        {
            // Without a formatter, Data.ToString is used, which throws if Data is null.
            string data = CustomDataToString != null ? CustomDataToString(Data) : Data.ToString();
            return "(" + DateTimeHelper.ToStringShort(CreateTime) + ", " + data + ")";
        }

        public override string ToString()
        {
            return CustomToString();
        }
    }
}
