/*
 * Defines JSON-RPC 2.0 message models serialized with Newtonsoft.Json, plus helpers that turn enum
 * values into the text of their Description attributes. Requests and responses share a base class
 * that sets the jsonrpc version and carries an id. Properties marked JsonIgnore hold buffer size,
 * timeout, encoding, raw text and a connection code; they stay on the object but never appear in
 * the JSON. The search request is a preset request with a fixed id, method name and sender block.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Reflection;
using System.Text;

namespace lanlaLia.Interface
{
    public static class JsonRpcEnumExtensions
    {
        public static string GetString(this JsonRpcEnumRequestMethod val)
        {
            return GetDescriptionAttribute(val);
        }
        public static string GetString(this JsonRpcEnumFunction val)
        {
            return GetDescriptionAttribute(val);
        }
        /// <summary>
        /// Finds the enum member whose name matches the value and reads its Description attribute,
        /// so both GetString overloads return that text, or an empty string when the member has
        /// none.
        /// </summary>
        private static string GetDescriptionAttribute(Enum val)
        {
            var attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString())
              .GetCustomAttributes(typeof(DescriptionAttribute), false);

            return attributes.Length > 0 ? attributes[0].Description : "";
        }
    }
    public class JsonRpcModelBase
    {
        public JsonRpcModelBase()
        {
            // Each derived request and response starts with the version set to "2.0";
            // deserializing a response overwrites it with whatever the payload carries.
            jsonrpc = "2.0";
        }

        [JsonProperty("jsonrpc")]
        public string jsonrpc { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }

    }


    public class JsonRpcRequestModel : JsonRpcModelBase
    {
        public JsonRpcRequestModel()
        {
            this.ResponseBufferSize = 1024;
            this.Timeout = 3000;
            this.parameters = new Dictionary<string, object>();
            this.ByteEncoding = Encoding.ASCII;
        }
        [JsonProperty("method")]
        public string method { get; set; }

        /// <summary>
        /// If parameters is set to null, the "params" key is left out of the JSON; the constructor
        /// starts it as an empty dictionary, which serializes as {}.
        /// </summary>
        [JsonProperty("params", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, object> parameters { get; set; }

        
        [JsonIgnore]
        public int ResponseBufferSize { get; set; }
        [JsonIgnore]
        public int Timeout { get; set; }
        [JsonIgnore]
        public Encoding ByteEncoding { get; set; }

    }

    public class JsonRpcResponseModel : JsonRpcModelBase
    {
        [JsonProperty("result")]
        public Dictionary<string, string> result { get; set; }

        [JsonProperty("error")]
        public Dictionary<string, string> error { get; set; }
        [JsonIgnore]
        public string RawString { get; set; }
        [JsonIgnore]
        public JsonRpcEnumConnectionCode Code { get; set; }

        /// <summary>
        /// A missing result, missing key or null value all yield an empty string; otherwise the
        /// value comes back upper-cased, so a result of {"result":"ok"} gives "OK".
        /// </summary>
        public string TryGetResultValue(string key = "result")
        {
            string value = "";
            if (this.result != null)
            {
                var isFound = this.result.TryGetValue(key, out value);
                if (!isFound || value == null)
                    value = "";
                return value.ToUpper();
            }

            return value;
        }

    }

    public class JsonRpcRexponseExModel : JsonRpcResponseModel
    {
        /// <summary>
        /// Extra string arrays filled from the response's "func" and "func_2406" keys.
        /// </summary>
        [JsonProperty("func")]
        public string[] funcTable { get; set; }


        [JsonProperty("func_2406")]
        public string[] funcOsdImportNameTable { get; set; }

    }


    public class JsonRpcSearchModel : JsonRpcRequestModel
    {
        public JsonRpcSearchModel()
        {
            // The sender object is written as a top-level "sender" key next to "params".
            this.id = "1";
            this.method = "OMS_Search";
            this.Sender = new JsonRpcSearchSenderModel();
        }
        [JsonProperty("sender")]
        public JsonRpcSearchSenderModel Sender { get; set; }


    }

    public class JsonRpcSearchSenderModel
    {
        [JsonProperty("appName")]
        public string AppName { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }

    }

}
