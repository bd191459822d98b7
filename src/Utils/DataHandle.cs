/*
 * Reflection and dictionary helpers with no shared state; each works only on its arguments.
 * AddRange merges one dictionary into another without overwriting. DicToObject fills a new T's
 * public properties from string values. ObjectToMap turns an object's readable properties into a
 * name-to-value map. ChangeDicKey renames ten known long keys to short ones in place.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenveTor.Utils
{
    internal static class DataHandle
    {
        /// <summary>
        /// 集合数据转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="S"></typeparam>
        /// <param name="source"></param>
        /// <param name="collection"></param>
        public static void AddRange<T, S>(this Dictionary<T, S> source, Dictionary<T, S> collection)
        {
            // Only collection is checked. Keys already in source keep their value: source {a:1}
            // merged with {a:9, b:2} gives {a:1, b:2}.
            if (collection == null)
            {
                throw new ArgumentNullException("Collection is null");
            }

            foreach (var item in collection)
            {
                if (!source.ContainsKey(item.Key))
                {
                    source.Add(item.Key, item.Value);
                }
            }
        }



        /// <summary>
        /// Dictionary转实体
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static T DicToObject<T>(Dictionary<string, object> dic) where T : new()
        {
            // Properties whose names are missing from dic keep whatever value new T() gave them.
            var type = typeof(T);
            var model = new T();
            var properties = type.GetProperties();
            var value = string.Empty;
            foreach (var propertyInfo in properties)
            {
               if(dic.ContainsKey(propertyInfo.Name))
                {
                    object newValue = null;
                    // Each dictionary value is cast to string, so a non-string value throws
                    // InvalidCastException, while null passes through as null.
                    value = (string)dic[propertyInfo.Name];
                    object defaultValue;
                    // Types are picked by their simple Name, so a Nullable property has the Name
                    // "Nullable`1" and falls to the last branch. An empty value for an int?
                    // property therefore becomes 0, not null, and a bool? property gets no
                    // "1"/"on" mapping.
                    if (propertyInfo.PropertyType.Name.Equals("String"))
                        defaultValue = "";
                    else if (propertyInfo.PropertyType.Name.Equals("Boolean"))
                    {
                        defaultValue = false;
                        // Booleans are true only for "1" or "on"; any other text, including
                        // "true", or null becomes false.
                        value = (value == "1" || value == "on").ToString();
                    }
                    else if (propertyInfo.PropertyType.Name.Equals("Decimal"))
                        defaultValue = decimal.Zero;
                    else
                        defaultValue = 0;
                    // Convert.ChangeType parses the text with the current culture. For example,
                    // "12" into an int property gives 12, and "" gives the default, 0.
                    if (!propertyInfo.PropertyType.IsGenericType)
                    {
                        //非泛型
                        newValue = !string.IsNullOrEmpty(value) ? Convert.ChangeType(value, propertyInfo.PropertyType) : defaultValue;
                    }
                    else if (propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        //泛型Nullable<>
                        newValue = string.IsNullOrEmpty(value) ? defaultValue : Convert.ChangeType(value, Nullable.GetUnderlyingType(propertyInfo.PropertyType));
                    }
                   
                    // For generic types other than Nullable<>, newValue stays null.
                    propertyInfo.SetValue(model, newValue, null);
                }
            }
            return model;
        }

        /// <summary>
        /// Only public instance properties with a public getter are read. The getter is invoked
        /// once for the null test and once more for the stored value. With isIgnoreNull false, null
        /// values are kept.
        /// </summary>
        public static Dictionary<string, object> ObjectToMap(Object obj, bool isIgnoreNull = false)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            foreach (var prop in obj.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                System.Reflection.MethodInfo getter = prop.GetGetMethod();
                if (getter != null && getter.IsPublic)
                {
                    if (getter.Invoke(obj, new object[] { }) != null || !isIgnoreNull)
                    {
                        map.Add(prop.Name, getter.Invoke(obj, new object[] { }));
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// 改变dic的Key
        /// </summary>
        /// <param name="orgDic"></param>
        public static void ChangeDicKey(Dictionary<string, object> orgDic)
        {
            // The lookup is ordinal and case-sensitive. Example: {"UserID":5, "Foo":1} becomes
            // {"id":5, "Foo":1}.
            string[] longKeys = new string[]
            {
                "UserID", "UserInfo", "AppInfo", "ChannelName","DeviceInfo", "SessionID", "EventName", "EventTime","EventParam", "GeoInfo"
            };
            string[] shortKeys = new string[]
            {
                "id", "u", "a", "c", "d", "s", "en", "et", "ep", "g"
            };
            // Looping over a copy of the keys lets the body add and remove entries without
            // breaking enumeration.
            foreach (string k in orgDic.Keys.ToArray())
            {
                orgDic.TryGetValue(k, out object v);
                for (var i = 0; i < longKeys.Length; i++)
                {
                    // longKeys and shortKeys are matched by index, so both arrays must keep the
                    // same length and order.
                    var newKey = shortKeys[i];
                    if (string.Equals(k, longKeys[i]))
                    {
                        // Dictionary.Add throws ArgumentException if the short key is already
                        // present, for example when orgDic holds both "u" and "UserInfo".
                        orgDic.Add(newKey, v);
                        orgDic.Remove(k);
                        break;
                    }
                }
            }
        }
    }
}
