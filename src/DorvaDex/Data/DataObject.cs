/*
 * Base data type usable directly in conditions, plus a helper that widens typed lists to base-type
 * lists.
 */
namespace DorvaDex.Data {
    using System.Collections.Generic;

    public class DataObject {
        public static implicit operator bool (DataObject o) {
            // A null reference tests false; any instance tests true.
            return !ReferenceEquals(o, null);
        }

        public static List<DataObject> convertDataList<T>(List<T> dataList) where T : DataObject {
            // Builds a new list, so the input is unchanged; empty input gives an empty list.
            List<DataObject> result = new List<DataObject>();
            foreach (T item in dataList) {
                result.Add(item);
            }
            return result;
        }
    }
}
