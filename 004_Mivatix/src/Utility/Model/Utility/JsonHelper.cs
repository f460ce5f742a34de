/*
 * Newtonsoft.Json helpers: compact serialization that omits nulls, plain deserialization, and a
 * round-trip check that a type captures every property of a JSON object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mivatix.Utility.Model.Utility
{
    public static class JsonHelper
    {
        /// <summary>
        /// A new settings object is returned on each read, so one caller changing its copy does not
        /// affect others.
        /// </summary>
        public static JsonSerializerSettings Settings
        {
            get
            {
                return new JsonSerializerSettings()
                {
                    Formatting = Newtonsoft.Json.Formatting.None,
                    NullValueHandling = NullValueHandling.Ignore
                };
            }
        }

        public static string CusSerialize<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj, Settings);
        }

        /// <summary>
        /// Uses the library defaults, not Settings.
        /// </summary>
        public static T CusDeserialize<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 確認 T 型態對應的物件，沒有遺漏到 Json 有的屬性
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static bool CheckJsonDeep<T>(string json)
        {
            // Round trip: deserialize into T and serialize back. Properties that T lacks are
            // dropped and null values are omitted, so either case makes the two objects differ.
            string json2 = CusSerialize(JsonConvert.DeserializeObject<T>(json));
            // JObject.Parse throws if either text is not a JSON object, for example if it is an
            // array.
            JObject jo1 = JObject.Parse(json);
            JObject jo2 = JObject.Parse(json2);

            bool same = JToken.DeepEquals(jo1, jo2);

            if (!same)
            {
                foreach (var prop in jo1.Properties())
                {
                    var val = jo2.GetValue(prop.Name);
                    JToken.DeepEquals(prop.Value, val);
                }
            }

            return same;
        }
    }
}
