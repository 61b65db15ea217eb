using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace DorvaDex.Data
{
    /// <summary>
    /// One node of a JSON document. An object keeps its values in list and their names in keys,
    /// index for index, and each value knows its own name as Key. An array keeps only list. A
    /// string is in str, a number in n and a bool in b; the other two stay at their defaults.
    /// </summary>
    public class JSONObject
    {
        public enum Type
        {
            NULL,
            STRING,
            NUMBER,
            OBJECT,
            ARRAY,
            BOOL,
        }

        public Type type = Type.NULL;
        public List<JSONObject> list;
        public List<string> keys;
        public string str;
        public double n;
        public bool b;

        /// <summary>
        /// The name this node has in its parent object; null for the root and for array elements.
        /// </summary>
        public string Key;

        public JSONObject(Type t)
        {
            type = t;
            if (t == Type.OBJECT || t == Type.ARRAY)
                list = new List<JSONObject>();
            if (t == Type.OBJECT)
                keys = new List<string>();
        }

        /// <summary>
        /// Parses JSON text. With strict set the root must be an object or an array. Text that is
        /// not JSON gives a NULL node, so every field reads as missing.
        /// </summary>
        public JSONObject(string str, bool strict = false)
        {
            string text = str == null ? string.Empty : str.Trim();
            if (strict && !(text.StartsWith("{") || text.StartsWith("[")))
            {
                UnityEngine.Debug.LogWarning("Improper (strict) JSON formatting. First character must be [ or {");
                return;
            }

            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(text)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    if (reader.Read())
                        Read(reader, this);
                }
            }
            catch (JsonException e)
            {
                UnityEngine.Debug.LogWarning("JSON parse error: " + e.Message);
                type = Type.NULL;
                list = null;
                keys = null;
            }
        }

        private JSONObject()
        {
        }

        private static void Read(JsonTextReader reader, JSONObject node)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    node.type = Type.OBJECT;
                    node.list = new List<JSONObject>();
                    node.keys = new List<string>();
                    while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                    {
                        string name = (string)reader.Value;
                        reader.Read();
                        JSONObject child = new JSONObject();
                        Read(reader, child);
                        node.AddField(name, child);
                    }
                    break;
                case JsonToken.StartArray:
                    node.type = Type.ARRAY;
                    node.list = new List<JSONObject>();
                    while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                    {
                        JSONObject child = new JSONObject();
                        Read(reader, child);
                        node.list.Add(child);
                    }
                    break;
                case JsonToken.String:
                    node.type = Type.STRING;
                    node.str = (string)reader.Value;
                    break;
                case JsonToken.Integer:
                case JsonToken.Float:
                    node.type = Type.NUMBER;
                    node.n = Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                    break;
                case JsonToken.Boolean:
                    node.type = Type.BOOL;
                    node.b = (bool)reader.Value;
                    break;
                default:
                    node.type = Type.NULL;
                    break;
            }
        }

        /// <summary>
        /// A missing node and a JSON null both test false.
        /// </summary>
        public static implicit operator bool(JSONObject o)
        {
            return o != null && o.type != Type.NULL;
        }

        public int numChildren
        {
            get { return list == null ? 0 : list.Count; }
        }

        public bool HasField(string name)
        {
            return keys != null && keys.Contains(name);
        }

        /// <summary>
        /// The named value of an object, or null when the field is missing or this is not an
        /// object.
        /// </summary>
        public JSONObject GetField(string name)
        {
            if (keys == null)
                return null;
            int index = keys.IndexOf(name);
            return index < 0 ? null : list[index];
        }

        public bool TryGetField(string name, out JSONObject field)
        {
            field = GetField(name);
            return field != null;
        }

        public JSONObject this[string name]
        {
            get { return GetField(name); }
        }

        /// <summary>
        /// Adds a value under a name; a NULL node becomes an object first.
        /// </summary>
        public void AddField(string name, JSONObject obj)
        {
            if (type == Type.NULL)
            {
                type = Type.OBJECT;
                list = new List<JSONObject>();
                keys = new List<string>();
            }
            if (obj == null)
                obj = new JSONObject(Type.NULL);
            obj.Key = name;
            list.Add(obj);
            keys.Add(name);
        }

        /// <summary>
        /// Drops every child, so a large block that has been read no longer takes up memory; the
        /// node itself keeps its type.
        /// </summary>
        public void Clear()
        {
            if (list != null)
                list.Clear();
            if (keys != null)
                keys.Clear();
            str = null;
            n = 0;
            b = false;
        }

        /// <summary>
        /// The plain values of an object by name, as text; nested objects, arrays and nulls are
        /// left out. Null when this is not an object.
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            if (type != Type.OBJECT)
                return null;

            Dictionary<string, string> result = new Dictionary<string, string>();
            for (int i = 0; i < list.Count; i++)
            {
                JSONObject value = list[i];
                if (value.type == Type.STRING || value.type == Type.NUMBER || value.type == Type.BOOL)
                    result[keys[i]] = value.StringValue;
            }
            return result;
        }

        /// <summary>
        /// A string as it is, a number or bool as its JSON text, null for a JSON null, and an
        /// object or array as its JSON text.
        /// </summary>
        public string StringValue
        {
            get
            {
                switch (type)
                {
                    case Type.STRING: return str;
                    case Type.NUMBER: return NumberText(n);
                    case Type.BOOL: return b ? "true" : "false";
                    case Type.NULL: return null;
                    default: return ToString();
                }
            }
        }

        public int IntValue
        {
            get
            {
                if (type == Type.STRING)
                    return Convert.ToInt32(str, CultureInfo.InvariantCulture);
                if (type == Type.BOOL)
                    return b ? 1 : 0;
                return Convert.ToInt32(n);
            }
        }

        /// <summary>
        /// The JSON text of this node, e.g. for JsonConvert or for storing it.
        /// </summary>
        public string baseString
        {
            get { return ToString(); }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            Write(builder);
            return builder.ToString();
        }

        private void Write(StringBuilder builder)
        {
            switch (type)
            {
                case Type.OBJECT:
                    builder.Append('{');
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i > 0)
                            builder.Append(',');
                        builder.Append(JsonConvert.ToString(keys[i])).Append(':');
                        list[i].Write(builder);
                    }
                    builder.Append('}');
                    break;
                case Type.ARRAY:
                    builder.Append('[');
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i > 0)
                            builder.Append(',');
                        list[i].Write(builder);
                    }
                    builder.Append(']');
                    break;
                case Type.STRING:
                    builder.Append(JsonConvert.ToString(str));
                    break;
                case Type.NUMBER:
                    builder.Append(NumberText(n));
                    break;
                case Type.BOOL:
                    builder.Append(b ? "true" : "false");
                    break;
                default:
                    builder.Append("null");
                    break;
            }
        }

        /// <summary>
        /// Whole numbers without a decimal point, so 12 reads back as "12" and not "12.0".
        /// </summary>
        private static string NumberText(double value)
        {
            if (Math.Floor(value) == value && Math.Abs(value) < 1e15)
                return ((long)value).ToString(CultureInfo.InvariantCulture);
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
