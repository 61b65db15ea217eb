/*
 * Extension helpers for Unity transforms and components, plus string-to-enum, title-casing and
 * null-or-empty list checks. CreateChild instantiates a prefab under a parent and relies on
 * Identity to reset its local transform. The DestroyChildren overloads differ only in sparing one
 * excluded transform.
 */
using System;
using System.Globalization;

public static class AssetUtils
{

  public static T CreateChild<T>(this UnityEngine.Transform parent, T prefab, bool setToIdentity = true, UnityEngine.Vector2? sizeDelta = null) where T : UnityEngine.Component
  {
    var newChild = UnityEngine.Object.Instantiate(prefab, parent);
    // The local transform is reset after instantiation, so the child ends up at its parent's
    // origin with its own local offsets discarded.
    if (setToIdentity) newChild.transform.Identity();
    // The size only applies when the instantiated component is itself a RectTransform, so pass the
    // prefab as a RectTransform.
    if (sizeDelta != null && newChild as UnityEngine.RectTransform != null) (newChild as UnityEngine.RectTransform).sizeDelta = sizeDelta.Value;
    return newChild;
  }

  public static void Identity(this UnityEngine.Transform transform)
  {
    transform.localPosition = UnityEngine.Vector3.zero;
    transform.localEulerAngles = UnityEngine.Vector3.zero;
    transform.localScale = UnityEngine.Vector3.one;
  }

  public static void DestroyChildren(this UnityEngine.Transform parent, bool includeInactive = true)
  {
    // Unity's Destroy waits until the end of the frame, so children stay counted and indexable
    // while the loop runs.
    for (int i = parent.childCount - 1; i >= 0; i--)
      if (includeInactive || parent.GetChild(i).gameObject.activeSelf)
        UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
  }

  public static void DestroyChildren(this UnityEngine.Transform parent, UnityEngine.Transform excludeTransform, bool includeInactive = true)
  {
    for (int i = parent.childCount - 1; i >= 0; i--)
      if (includeInactive || parent.GetChild(i).gameObject.activeSelf)
      {
        if (parent.GetChild(i) != excludeTransform) UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
      }
  }

  public static T GetOrAddComponent<T>(this UnityEngine.GameObject c) where T : UnityEngine.Component
  {
    var foundComponent = c.GetComponent<T>();
    return (foundComponent != null) ? foundComponent : c.AddComponent<T>();
  }

  public static T GetOrAddComponent<T>(this UnityEngine.Component c) where T : UnityEngine.Component
  {
    var foundComponent = c.GetComponent<T>();
    return (foundComponent != null) ? foundComponent : c.gameObject.AddComponent<T>();
  }

  public static TEnum ToEnum<TEnum>(this string strEnumValue, TEnum defaultValue)
  {
    // IsDefined with a string checks names case-sensitively, so "1" or a lowercase name returns
    // defaultValue.
    if (!Enum.IsDefined(typeof(TEnum), strEnumValue))
      return defaultValue;

    return (TEnum)Enum.Parse(typeof(TEnum), strEnumValue);
  }
  
  public static string ToTitleCase(this string s)
  {
    // Lowercasing first matters because ToTitleCase leaves all-caps words alone; for example,
    // "HELLO WORLD" becomes "Hello World".
    return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s.ToLower());
  }
  
  public static bool IsNullOrEmpty<T>(this System.Collections.Generic.List<T> list)
  {
    return list == null || list.Count == 0;
  }
  
  public static bool IsNullOrEmpty<T>(this System.Collections.ObjectModel.ReadOnlyCollection<T> list)
  {
    return list == null || list.Count == 0;
  }
}
