using System;

/// <summary>
/// Marks a serialized field that the inspector shows but does not let anyone edit.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ReadOnlyAttribute : Attribute
{
}
