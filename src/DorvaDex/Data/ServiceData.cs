/*
 * Base data type built from a JSONObject, plus extensions that turn JSON fields into ServiceData
 * subclasses or, through Newtonsoft.Json, into any type. Map stores the node's text in RawData,
 * and Create is a per-type factory that subclasses override. The FieldValue helpers build items
 * with Create on a new T used as a prototype, while ToJSONList and ToJSONValue construct a new T
 * and call Map on it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DorvaDex.Data
{
    public class ServiceData : DataObject
    {
        public ServiceData()
        {
        }

        public ServiceData(JSONObject json)
        {
            Map(json);
        }
        
        public string RawData { get; set; }

        public virtual void Map(JSONObject json)
        {
            if (json != null)
                RawData = json.ToString();
        }

        public virtual ServiceData Create(JSONObject json)
        {
            // The base factory calls MilaNex.Assert with false and a message naming the concrete
            // type, then returns null, so FieldValue produces null items for types that do not
            // override it.
            MilaNex.Assert(false, $"Implement Create(JSONObject) for '{GetType().Name}'");
            return null;
        }
    }

    public static class JSONObjectExtension_ServiceData
    {
        public static bool FieldValue<T>(this JSONObject json, string name, out T result) where T : ServiceData, new()
        {
            return FieldValue(json, name, out result, default(T));
        }

        public static bool FieldValue<T>(this JSONObject json, string name, out T result, T defaultValue)
            where T : ServiceData, new()
        {
            bool ret;
            JSONObject retJson;

            // The return value reports whether the field exists. result is null when Create
            // returns null or another type, because of the as cast.
            if (ret = json.TryGetField(name, out retJson))
            {
                var it = new T();
                result = it.Create(retJson) as T;
            }
            else
            {
                result = defaultValue;
            }

            return ret;
        }

        public static bool FieldValue<T>(this JSONObject json, string fieldName, ref List<T> results)
            where T : ServiceData, new()
        {
            bool ret = false;

            var list = json;
            // With a null fieldName, json itself is the array and ret stays false even when
            // results is filled. When no node is found, results is left as it was passed in.
            if (fieldName != null) ret = json.TryGetField(fieldName, out list);
            if (list != null)
            {
                results = new List<T>();
                // One prototype serves every Create call, so Create must return a fresh object
                // each time for the items to be distinct.
                T it = new T();
                for (int index = 0; index < list.list.Count; index++)
                {
                    JSONObject jsonObj = list.list[index] as JSONObject;
                    // Object elements each become one item. At the first non-object element the
                    // whole array goes to Create as a single item and the loop stops, so [1,2,3]
                    // yields one item.
                    if (jsonObj.type == JSONObject.Type.OBJECT)
                        results.Add(it.Create(jsonObj) as T);
                    else
                    {
                        results.Add(it.Create(list) as T);
                        break;
                    }
                }
            }

            return ret;
        }

        public static List<T> ToJSONList<T>(this JSONObject json, string fieldName = null) where T : ServiceData, new()
        {
            List<T> retList = new List<T>();
            JSONObject jsonList = json;
            // The TryGetField result is ignored, so a missing field gives an empty list.
            if (fieldName != null) json.TryGetField(fieldName, out jsonList);
            if (jsonList)
            {
                foreach (JSONObject it in jsonList.list)
                {
                    var pn = new T();
                    pn.Map(it);
                    retList.Add(pn);
                }
            }

            return retList;
        }

        public static T ToJSONValue<T>(this JSONObject json, string fieldName = null, T defaultValue = null)
            where T : ServiceData, new()
        {
            T retValue = defaultValue;
            JSONObject jsonValue = json;
            if (fieldName != null) json.TryGetField(fieldName, out jsonValue);
            // A missing field or an explicit JSON null returns defaultValue, which is null unless
            // one is given.
            if (jsonValue && jsonValue.type != JSONObject.Type.NULL)
            {
                retValue = new T();
                retValue.Map(jsonValue);
            }

            return retValue;
        }

        public static bool DeserializeField<T>(this JSONObject json, string fieldName, ref T result)
        {
            var jsonField = json;
            if (fieldName != null) json.TryGetField(fieldName, out jsonField);
            // result is overwritten only when a node is found, and a false return leaves it
            // untouched.
            if (jsonField != null)
            {
                result = JsonConvert.DeserializeObject<T>(jsonField.baseString);
                return true;
            }

            return false;
        }

        public static List<T> DeserializeList<T>(this JSONObject json, string fieldName = null)
        {
            JSONObject jsonList = json;
            if (fieldName != null) json.TryGetField(fieldName, out jsonList);
            var retList = new List<T>();
            if (jsonList)
            {
                foreach (JSONObject it in jsonList.list)
                {
                    var pn = JsonConvert.DeserializeObject<T>(it.baseString);
                    retList.Add(pn);
                }
            }

            return retList;
        }
    }
}
