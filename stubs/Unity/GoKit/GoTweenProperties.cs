// Stand-in for GoKit's tween properties (prime31 GoKit, global namespace): AbstractTweenProperty,
// PositionPathTweenProperty, and one internal value property that serves GoKit's position, scale, euler angle and
// named colour/float/vector2/vector3 properties (the named member is found by reflection on the target).
using System;
using System.Reflection;
using UnityEngine;

public abstract class AbstractTweenProperty
{
    /// <summary>A fresh, unstarted copy for one tween.</summary>
    internal abstract AbstractTweenProperty clone();

    /// <summary>Binds to the target and takes the start value; false when the target does not fit.</summary>
    internal abstract bool init(object target);

    /// <summary>Shows the property at this eased progress (0 = start, 1 = end; Back eases go past both).</summary>
    internal abstract void tick(float progress);

    internal static Transform transformOf(object target)
    {
        if (target is Component component)
            return component.transform;
        return (target as GameObject)?.transform;
    }
}

/// <summary>Moves the target Transform along a GoSpline. The look-at type only orients the target for drawing, which
/// nothing here does, so it is kept but not applied.</summary>
public class PositionPathTweenProperty : AbstractTweenProperty
{
    private readonly GoSpline _path;
    private readonly bool _isRelative;
    private readonly bool _useLocalPosition;
    private readonly GoLookAtType _lookAtType;
    private Transform _target;
    private Vector3 _start;

    public PositionPathTweenProperty(GoSpline path, bool isRelative = false, bool useLocalPosition = false, GoLookAtType lookAtType = GoLookAtType.None)
    {
        _path = path;
        _isRelative = isRelative;
        _useLocalPosition = useLocalPosition;
        _lookAtType = lookAtType;
    }

    internal override AbstractTweenProperty clone()
    {
        return new PositionPathTweenProperty(_path, _isRelative, _useLocalPosition, _lookAtType);
    }

    internal override bool init(object target)
    {
        _target = transformOf(target);
        if (_target == null)
            return false;
        _start = _useLocalPosition ? _target.localPosition : _target.position;
        return true;
    }

    internal override void tick(float progress)
    {
        Vector3 point = _path.getPointOnPath(progress);
        if (_isRelative)
            point = new Vector3(point.x + _start.x, point.y + _start.y, point.z + _start.z);
        if (_useLocalPosition)
            _target.localPosition = point;
        else
            _target.position = point;
    }
}

/// <summary>Tweens a Vector3, Vector2, Color or float value, read and written through a getter/setter pair that is
/// bound to the target when the tween starts.</summary>
internal sealed class ValueTweenProperty : AbstractTweenProperty
{
    private readonly object _endValue;
    private readonly bool _isRelative;
    private readonly Func<object, Func<object>> _bindGetter;
    private readonly Func<object, Action<object>> _bindSetter;
    private Action<object> _set;
    private float[] _start;
    private float[] _end;

    private ValueTweenProperty(object endValue, bool isRelative, Func<object, Func<object>> bindGetter, Func<object, Action<object>> bindSetter)
    {
        _endValue = endValue;
        _isRelative = isRelative;
        _bindGetter = bindGetter;
        _bindSetter = bindSetter;
    }

    /// <summary>A Vector3 property of the target's Transform (a Component or GameObject target gives its Transform).</summary>
    internal static ValueTweenProperty transform(Vector3 endValue, bool isRelative, Func<Transform, Vector3> get, Action<Transform, Vector3> set)
    {
        return new ValueTweenProperty(endValue, isRelative,
            target => { var t = transformOf(target); return t == null ? null : () => get(t); },
            target => { var t = transformOf(target); return t == null ? null : value => set(t, (Vector3)value); });
    }

    /// <summary>A property or field of the target with this name and the end value's type.</summary>
    internal static ValueTweenProperty member(string name, object endValue, bool isRelative)
    {
        Type valueType = endValue.GetType();
        return new ValueTweenProperty(endValue, isRelative,
            target =>
            {
                var member = findMember(target, name, valueType);
                if (member is PropertyInfo property)
                    return () => property.GetValue(target);
                if (member is FieldInfo field)
                    return () => field.GetValue(target);
                Debug.LogWarning("GoKit: " + target.GetType().Name + " has no " + valueType.Name + " member named " + name);
                return null;
            },
            target =>
            {
                var member = findMember(target, name, valueType);
                if (member is PropertyInfo property)
                    return value => property.SetValue(target, value);
                return value => ((FieldInfo)member).SetValue(target, value);
            });
    }

    private static MemberInfo findMember(object target, string name, Type valueType)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            var property = type.GetProperty(name, flags);
            if (property != null && property.PropertyType == valueType && property.CanRead && property.CanWrite)
                return property;
            var field = type.GetField(name, flags);
            if (field != null && field.FieldType == valueType)
                return field;
        }
        return null;
    }

    internal override AbstractTweenProperty clone()
    {
        return new ValueTweenProperty(_endValue, _isRelative, _bindGetter, _bindSetter);
    }

    internal override bool init(object target)
    {
        var get = _bindGetter(target);
        if (get == null)
            return false;
        _set = _bindSetter(target);
        _start = toFloats(get());
        _end = toFloats(_endValue);
        if (_isRelative)
        {
            for (int i = 0; i < _end.Length; i++)
                _end[i] += _start[i];
        }
        return true;
    }

    internal override void tick(float progress)
    {
        var value = new float[_start.Length];
        for (int i = 0; i < value.Length; i++)
            value[i] = _start[i] + (_end[i] - _start[i]) * progress;
        _set(fromFloats(value, _endValue));
    }

    private static float[] toFloats(object value)
    {
        switch (value)
        {
            case Vector3 v: return new[] { v.x, v.y, v.z };
            case Vector2 v: return new[] { v.x, v.y };
            case Color c: return new[] { c.r, c.g, c.b, c.a };
            default: return new[] { (float)value };
        }
    }

    private static object fromFloats(float[] f, object like)
    {
        switch (like)
        {
            case Vector3 _: return new Vector3(f[0], f[1], f[2]);
            case Vector2 _: return new Vector2(f[0], f[1]);
            case Color _: return new Color(f[0], f[1], f[2], f[3]);
            default: return f[0];
        }
    }
}
