// Stand-in for Unity's SortingLayer (UnityEngine): sorting layer names and ids; "Default" is 0 and each other name gets an id when first named.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct SortingLayer
    {
        private static readonly List<string> s_names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name))
                return 0;
            int id = s_names.IndexOf(name);
            if (id < 0)
            {
                id = s_names.Count;
                s_names.Add(name);
            }
            return id;
        }

        public static string IDToName(int id) => id >= 0 && id < s_names.Count ? s_names[id] : "<unknown layer>";
    }
}
