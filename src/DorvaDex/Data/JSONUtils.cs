/*
 * Extension readers that pull typed values out of a JSONObject and accept both numeric and string
 * encodings of a value. The ToJSON* methods look up a named child with GetField and fall back to
 * defaultValue when it is absent. The OwnToJSON* methods read the node they are called on, and the
 * list readers pass each array element to them.
 */
using System;
using System.Collections.Generic;

namespace DorvaDex.Data
{
    public static class JSONUtils
    {
        /// <summary>
        /// json을 bool 형태로 만들어 줍니다.
        /// </summary>
        public static bool ToJSONBool(this JSONObject json, string fieldName, bool defaultValue = false)
        {
            // Unlike the numeric readers, json itself is not checked for null here, so callers
            // must pass an existing object.
            JSONObject field = json.GetField(fieldName);
            if (field == null)
                return defaultValue;

            // 1, "1", true
            if (field.b == true) return true;
            // Any number of at least 1 counts as true, so 2 gives true and 0.5 gives false, while
            // the string "true" matches none of the checks and gives false.
            if (field.n >= 1) return true;
            if (field.str == "1") return true;

            return false;
        }

        /// <summary>
        /// json을 float 형식으로 변환해줍니다.
        /// </summary>
        public static float ToJSONFloat(this JSONObject json, string fieldName, float defaultValue = 0f)
        {
            if (json == null)
                return defaultValue;

            JSONObject field = json.GetField(fieldName);
            if (field == null)
                return defaultValue;

            // A non-empty string takes precedence over n and is parsed with the invariant culture,
            // so "1.5" reads as 1.5 on any device locale, and text that is not a number throws
            // FormatException.
            if (string.IsNullOrEmpty(field.str) == false)
                return (float)Convert.ToDouble(field.str, System.Globalization.CultureInfo.InvariantCulture);
            return (float)Convert.ToDouble(field.n);
        }

        /// <summary>
        /// json을 int 형식으로 변환해줍니다.
        /// </summary>
        public static int ToJSONInt(this JSONObject json, string fieldName, int defaultValue = 0)
        {
            if (json == null)
                return defaultValue;

            var field = json.GetField(fieldName);
            if (field == null)
                return defaultValue;

            // Convert.ToInt32 on a string accepts only integer text, so "1.5" throws. On the
            // numeric path it rounds to the nearest integer with ties to even, so 2.5 gives 2 and
            // 3.5 gives 4, and out-of-range values throw OverflowException.
            if (string.IsNullOrEmpty(field.str) == false)
                return Convert.ToInt32(field.str);
            return Convert.ToInt32(field.n);
        }

        /// <summary>
        /// json을 long 형식으로 변환해줍니다.
        /// </summary>
        public static long ToJSONLong(this JSONObject json, string fieldName, long defaultValue = 0L)
        {
            if (json == null)
                return defaultValue;

            JSONObject field = json.GetField(fieldName);
            if (field == null)
                return defaultValue;

            // Same rules as ToJSONInt at 64-bit width, with a string parsed digit for digit.
            if (string.IsNullOrEmpty(field.str) == false)
                return Convert.ToInt64(field.str);
            return Convert.ToInt64(field.n);
        }

        /// <summary>
        /// json을 string 형식으로 변환해줍니다. 없으면 기본값을 제공한다.
        /// </summary>
        public static string ToJSONString(this JSONObject json, string fieldName, string defaultValue = "")
        {
            JSONObject field = json.GetField(fieldName);
            // A missing field, an explicit JSON null and an empty StringValue all yield
            // defaultValue, so an empty string in the data cannot be told apart from absence.
            if (field == null || field.type == JSONObject.Type.NULL || string.IsNullOrEmpty(field.StringValue))
                return defaultValue;
            return field.StringValue;
        }

        /// <summary>
        /// json을 bool 형태로 만들어 줍니다.
        /// </summary>
        public static bool OwnToJSONBool(this JSONObject json, bool defaultValue = false)
        {
            // Reads the node itself rather than a named child. Unlike ToJSONBool, a number must
            // equal 1 exactly, so 2 gives false here.
            JSONObject field = json;
            if (field == null)
                return defaultValue;

            // 1, "1", true
            if (field.n == 1) return true;
            if (field.str == "1") return true;
            if (field.b == true) return true;

            return false;
        }

        /// <summary>
        /// json을 int 형식으로 변환해줍니다.
        /// </summary>
        public static int OwnToJSONInt(this JSONObject json, int defaultValue = 0)
        {
            JSONObject field = json;
            if (field == null)
                return defaultValue;

            if (string.IsNullOrEmpty(field.str) == false)
                return Convert.ToInt32(field.str);
            return Convert.ToInt32(field.n);
        }

        /// <summary>
        /// json을 long 형식으로 변환해줍니다.
        /// </summary>
        public static long OwnToJSONLong(this JSONObject json, long defaultValue = 0L)
        {
            JSONObject field = json;
            if (field == null)
                return defaultValue;

            if (string.IsNullOrEmpty(field.str) == false)
                return Convert.ToInt64(field.str);
            return Convert.ToInt64(field.n);
        }

        /// <summary>
        /// json을 string 형식으로 변환해줍니다. 없으면 기본값을 제공한다.
        /// </summary>
        public static string OwnToJSONString(this JSONObject json, string defaultValue = "")
        {
            JSONObject field = json;
            if (field == null)
                return defaultValue;

            // Returns str as it is, with no StringValue fallback, so defaultValue applies only
            // when the node itself is null.
            return field.str;
        }

        public static List<int> ToJSONIntList(this JSONObject json, string fieldName)
        {
            // Always returns a list, which is empty when the field is missing, and each element
            // goes through OwnToJSONInt, so string and numeric entries both become ints.
            List<int> result = new List<int>();
            var jsonList = json.GetField(fieldName);
            if (jsonList)
            {
                foreach (var it in jsonList.list)
                    result.Add(it.OwnToJSONInt(defaultValue: default(int)));
            }
            return result;
        }

        public static List<string> ToJSONStringList(this JSONObject json, string fieldName)
        {
            // Elements go through OwnToJSONString, which returns each element's str directly.
            List<string> result = new List<string>();
            var jsonList = json.GetField(fieldName);
            if (jsonList)
            {
                foreach (var it in jsonList.list)
                    result.Add(it.OwnToJSONString(defaultValue: string.Empty));
            }
            return result;
        }

        public static List<bool> ToJSONBoolList(this JSONObject json, string fieldName)
        {
            // Elements go through OwnToJSONBool, so only 1, "1" or true become true.
            List<bool> result = new List<bool>();
            var jsonList = json.GetField(fieldName);
            if (jsonList)
            {
                foreach (var it in jsonList.list)
                    result.Add(it.OwnToJSONBool(defaultValue: false));
            }
            return result;
        }
    }
}
