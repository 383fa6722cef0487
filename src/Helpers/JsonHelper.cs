/*
 * Wraps Newtonsoft JSON access in null-tolerant readers: each method catches exceptions and
 * returns a default, null or false instead of throwing. Scalar readers take an explicit default,
 * or use a per-type default for missing data. Array and object readers return null when a token is
 * absent or of the wrong type. Callers therefore test results against these defaults rather than
 * catching errors.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace DorveDex.Helpers
{
    class JsonHelper
    {
        /// <summary>
        /// ContainsKey and GetStringValue treat this literal text like a JSON null, so a string
        /// value "null" counts as missing.
        /// </summary>
        public const string STRING_NULL = "null";
        /// <summary>
        /// True only when the key is present and its value is neither a JSON null nor the text
        /// "null". Any exception gives false.
        /// </summary>
        public static bool ContainsKey(JObject jsonObject, String key)
        {
            bool contains = false;
            try
            {
                if (jsonObject != null && !string.IsNullOrEmpty(key) && jsonObject[key] != null)
                {
                    var value = jsonObject[key];
                    if (value.Type != JTokenType.Null && !value.ToString().Equals(STRING_NULL))
                    {
                        contains = true;
                    }
                }
            }
            catch (Exception)
            {

            }
            return contains;
        }

        /// <summary>
        /// A missing key or a JSON null gives defaultValue through the ?? operator. A value that
        /// cannot convert, such as "yes", or a null jsonObject throws and also gives defaultValue.
        /// </summary>
        public static bool GetBoolValue(JObject jsonObject, String key, bool defaultValue)
        {
            try
            {
                return jsonObject.Value<bool?>(key) ?? defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Missing or unreadable booleans read as false, so they cannot be told apart from an
        /// explicit false.
        /// </summary>
        public static bool GetBoolValue(JObject jsonObject, String key)
        {
            return GetBoolValue(jsonObject, key, false);
        }

        public static int GetIntValue(JObject jsonObject, String key, int defaultValue)
        {
            try
            {
                return jsonObject.Value<int?>(key) ?? defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Missing or unreadable ints read as int.MaxValue, which callers can test for, while 0
        /// stays a real value.
        /// </summary>
        public static int GetIntValue(JObject jsonObject, String key)
        {
            return GetIntValue(jsonObject, key, int.MaxValue);
        }

        public static double GetDoubleValue(JObject jsonObject, String key, double defaultValue)
        {
            try
            {
                return jsonObject.Value<double?>(key) ?? defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Missing or unreadable doubles read as NaN. Test for it with double.IsNaN, since NaN
        /// never equals itself.
        /// </summary>
        public static double GetDoubleValue(JObject jsonObject, String key)
        {
            return GetDoubleValue(jsonObject, key, double.NaN);
        }

        public static string GetStringValue(JObject jsonObject, String key, String defaultValue)
        {
            try
            {
                // Nested objects and arrays are returned as their JSON text. A JSON null and the
                // literal text "null" are treated as missing.
                if (jsonObject[key] != null && jsonObject[key].Type != JTokenType.Null)
                {
                    var value = jsonObject[key].ToString();
                    if (value != null && !value.Equals(STRING_NULL))
                    {
                        return value;
                    }
                    else
                    {
                        return defaultValue;
                    }
                }
                else
                {
                    return defaultValue;
                }
            }
            catch (Exception)
            {

            }
            return defaultValue;
        }

        /// <summary>
        /// Returns null when the key is absent, holds a JSON null, or holds the text "null".
        /// </summary>
        public static string GetStringValue(JObject jsonObject, String key)
        {
            return GetStringValue(jsonObject, key, null);
        }

        /// <summary>
        /// A missing key casts to null without error. A value of another type throws
        /// InvalidCastException, which also gives null.
        /// </summary>
        public static JArray GetJsonArray(JObject jsonObject, String key)
        {
            JArray jsonArray = null;
            try
            {
                jsonArray = (JArray)jsonObject[key];
            }
            catch (Exception)
            {

            }
            return jsonArray;
        }

        /// <summary>
        /// An out-of-range index or an element that is not an object gives null.
        /// </summary>
        public static JObject GetJsonObjectFromArray(JArray jsonArray, int index)
        {
            JObject outputJsonObject = null;
            try
            {
                outputJsonObject = (JObject)jsonArray[index];
            }
            catch (Exception)
            {

            }
            return outputJsonObject;
        }

        public static JObject GetJsonObjectFromArray(JArray jsonArray, String key)
        {
            JObject outputJsonObject = null;
            try
            {
                outputJsonObject = (JObject)jsonArray[key];
            }
            catch (Exception)
            {

            }
            return outputJsonObject;
        }
        
        /// <summary>
        /// Bounds are checked up front, so only an element that is not an array reaches the catch.
        /// </summary>
        public static JArray GetJsonArray(JArray jsonArray, int index)
        {

            JArray outputArray = null;
            try
            {
                if(jsonArray != null && index >= 0 && index < jsonArray.Count)
                {
                    outputArray = (JArray)jsonArray[index];
                }
            }
            catch (Exception)
            {

            }
            return outputArray;
        }

        /// <summary>
        /// Negative indexes pass the check but fail on access, returning false with NaN. A JSON
        /// null element also fails the cast and returns false.
        /// </summary>
        public static bool getDoubleFromJsonArrayByIndex(JArray array, int index, out double number)
        {
            try
            {
                if (array != null && index < array.Count)
                {
                    number = (double)array[index];
                    return true;
                }

                else
                {
                    number = double.NaN;
                    return false;
                }
            }
            catch(Exception)
            {
                number = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Unlike the double reader, a JSON null element yields true with value null, so a true
        /// result does not guarantee text.
        /// </summary>
        public static bool getStringFromJsonArrayByIndex(JArray array, int index, out string value)
        {
            try
            {
                if (array != null && index < array.Count)
                {
                    value = (string)array[index];
                    return true;

                }
                else
                {
                    value = null;
                    return false;
                }
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }


        /// <summary>
        /// A null object, a missing key or a value that is not an object all give null.
        /// </summary>
        public static JObject GetJsonObject(JObject jsonObject, String key)
        {
            JObject outputJsonObject = null;
            try
            {
                if (jsonObject != null)
                {
                    outputJsonObject = (JObject)jsonObject[key];
                }
            }
            catch (Exception)
            {

            }
            return outputJsonObject;
        }

        /// <summary>
        /// Null or malformed text gives null, as does text whose root is an array rather than an
        /// object.
        /// </summary>
        public static JObject CreateJObjectFromString(String jobj)
        {
            JObject outputObject = null;
            try
            {
                outputObject = JObject.Parse(jobj);
            }
            catch (Exception)
            {
                return null;
            }
            return outputObject;

        }
    }
}
