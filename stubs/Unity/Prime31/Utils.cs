// Stand-in for prime31's shared Utils (namespace Prime31): logObject writes an object to the log as JSON.
using Newtonsoft.Json;
using UnityEngine;

namespace Prime31
{
    public static class Utils
    {
        public static void logObject(object obj)
        {
            Debug.Log(JsonConvert.SerializeObject(obj, Formatting.Indented));
        }
    }
}
