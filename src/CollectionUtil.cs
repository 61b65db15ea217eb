/*
 * Dictionary lookup that returns a fallback instead of throwing when the key is missing.
 */
using System.Collections.Generic;

public static class CollectionUtil
{
  public static V GetOrDefault<K, V>(this IDictionary<K, V> dictionary, K key, V defaultValue = default(V))
  {
    V value;
    return dictionary.TryGetValue(key, out value) ? value : defaultValue;
  }
}
