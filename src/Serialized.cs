/*
 * Stores a method call in a form Unity can serialize and replays it by reflection.
 * SerializedParameter keeps a type tag and a string: after deserialization it parses the string
 * into a typed field, and before serialization it writes that field back. SerializedFunctionCall
 * holds a target GameObject or a static class name, a method name and such parameters. Call
 * gathers their values and types once, finds a method with that name and those types, and invokes
 * it on each matching component, on the static class or on the given object.
 */
using System;
using System.Reflection;
using System.Globalization;
using UnityEngine;
using DorvaDex;
using DorvaDex.Data;

/// <summary>
/// Internal class used to define serialized function call.
/// </summary>
[System.Serializable]
public class SerializedParameter : ISerializationCallbackReceiver
{
    public enum type
    {
        bool_,
        int_,
        float_,

        // WE CANNOT SERIALIZE Double in Unity.

        string_,
        enum_,
        object_
    }

    /// <summary>
    /// Indexed by the ordinal of the type enum, so its order must match the enum: bool_ maps to
    /// Boolean and object_ to UnityEngine.Object.
    /// </summary>
    static Type [ ] typemap = new Type [ ]
    {
        typeof ( Boolean ),
        typeof ( Int32 ),
        typeof ( Single ),
        typeof ( String ),
        typeof ( Enum ),
        typeof ( UnityEngine.Object )
    };


    [SerializeField] type _type;
    [SerializeField] string rawValue;

    bool _bool = default ( Boolean );
    Int32 _int = default ( Int32 );
    Single _float = default ( Single );

    Type _paramType = default ( Type );

    static public Type Typemap(int typeEnumIndex, int typeID)
    {
        return typemap[typeEnumIndex];
    }

    public object Value
    {
        get
        {
            // Only bool_, int_, float_ and string_ produce values; enum_ and object_ reach the
            // default branch, which reports a failed assert and returns null.
            switch ( _type )
            {
                case type.bool_:
                    return _bool;
                case type.int_:
					return _int;
                case type.float_:
                    return _float;
                case type.string_:
                    return rawValue;
                default:
                    MilaNex.Assert ( false, "case statement not implemented for " + _type );
                    return null;

            }
        }
    }
    public Boolean Bool{ get { return _bool; } }
	public Int32 Int{ get { return _int; } }
	public Single Float{ get { return _float; } }
    public String String{ get { return rawValue; } }

    public Type ParamType
    {
        get
        {
            // Looked up once from typemap and cached in _paramType.
            return _paramType ?? ( _paramType = Typemap ( ( int ) _type, ( int ) _int ) );
        }
    }
    public void OnAfterDeserialize( )
    {
        switch ( _type )
        {
            case type.bool_:
                _bool = Boolean.Parse( rawValue );
                break;
            case type.int_:
                _int = Int32.Parse( rawValue );
                break;
            case type.float_:
                // The invariant culture keeps the decimal point fixed, so 1.5 round-trips the same
                // on machines with a comma-decimal locale.
                _float = Single.Parse( rawValue, CultureInfo.InvariantCulture );
                break;
            case type.string_:
                break;
        }
    }

    public void OnBeforeSerialize( )
    {
        switch ( _type )
        {
            case type.bool_:
                // Boolean.ToString gives True or False, which Boolean.Parse reads back regardless
                // of case; string_ needs no work because rawValue is the value itself.
                rawValue = _bool.ToString( );
                break;
            case type.int_:
                rawValue = _int.ToString( );
                break;
            case type.float_:
                rawValue = _float.ToString( CultureInfo.InvariantCulture );
                break;
            case type.string_:
                break;
        }
    }
}


[System.Serializable]
public class SerializedFunctionCall
{

    [SerializeField] GameObject target = default ( GameObject );
    [SerializeField] String classNameForStatic = default ( String );
    [SerializeField] string name = default ( string );
    [SerializeField] SerializedParameter[] parameters = default ( SerializedParameter[] );

    bool IsStatic { get { return !string.IsNullOrEmpty ( classNameForStatic ); } }

    object[] _functionParameters = default ( object[] );
    Type[] _functionParameterTypes = default ( Type[] );
    Type[] _functionValueTypes = default ( Type[] );

    /// <summary>
    /// Built on first use and then cached, so changes to parameters after the first Call are not
    /// picked up.
    /// </summary>
    object [ ] FunctionParameters
    {
        get
        {
            if ( _functionParameters == null )
            {
                _functionParameters = new object [ parameters.Length ];
                for ( int i = 0; i < parameters.Length; i++ )
                {
                    _functionParameters [ i ] = parameters [ i ].Value;
                }

            }
            return _functionParameters;
        }
    }

    Type [ ] FunctionParameterTypes
    {
        get
        {
            if ( _functionParameterTypes == null )
            {
                _functionParameterTypes = new Type [ parameters.Length ];
                for ( int i = 0; i < parameters.Length; i++ )
                {
                    _functionParameterTypes [ i ] = parameters [ i ].ParamType;
                }

            }
            return _functionParameterTypes;
        }
    }

    Type [ ] FunctionValueTypes
    {
        get
        {
            if ( _functionValueTypes == null )
            {
                object [ ] fp = FunctionParameters;
                _functionValueTypes = new Type [ fp.Length ];
                for ( int i = 0; i < _functionValueTypes.Length; i++ )
                {
                    // Method lookup uses each value's runtime type and falls back to the declared
                    // ParamType when the value is null; an int 3 and a string a look for
                    // name(Int32, String).
                    _functionValueTypes [ i ] = fp [ i ] == null ? FunctionParameterTypes [ i ] : fp [ i ].GetType ( );
                }

            }
            return _functionValueTypes;
        }
    }

    public bool Call( object target, bool no_warn = false )
    {
        // A serialized target replaces the argument. A static class name then replaces both with
        // the Type found under that name in this class's assembly, or with null if there is none.
        if ( this.target != null )
        {
            target = this.target;
        }

		Func<object, Type, BindingFlags, bool> reflectionWork = ( _target, t, bindings ) =>
		{
            MethodInfo method = t.GetMethod( name, bindings, null, FunctionValueTypes, null );
			if ( method != null )
			{
				method.Invoke ( _target, FunctionParameters );
				return true;
			}

			return false;
		};



        if ( IsStatic )
        {
            target = GetType().Assembly.GetType( classNameForStatic );
        }

        MilaNex.Assert ( target != null, "An event must have a target" );

		bool hasSucceedingCallbackMethod = false;

		if ( target as GameObject != null )
		{
			Component[] components = ( ( target ) as GameObject ).GetComponents<Component>();
			// |= does not short-circuit, so every component with a matching method is invoked, not
			// only the first, and the result is true if any call was made.
			foreach ( Component cmp in components )
				hasSucceedingCallbackMethod |= reflectionWork ( cmp, cmp.GetType(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
		}
		else if ( IsStatic )
			hasSucceedingCallbackMethod |= reflectionWork ( null, ( Type ) target, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic );
		else // not IsStatic
			hasSucceedingCallbackMethod |= reflectionWork ( target, target.GetType(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );

		// Used only in the warning: it holds a GameObject's name, or else the target if it is a
		// string, so a Type or other object shows as empty text.
		string inspectingName =
			( target as GameObject ) != null ?
			( target as GameObject ).name :
			target as string;

		// The first argument is true only when no method was invoked and no_warn is false.
		SLog.Default.Warn ( !hasSucceedingCallbackMethod && !no_warn,
			"No callbacks made for "+name+"("+String.Join(",", Array.ConvertAll(FunctionValueTypes, x => x.ToString()))+") on "+inspectingName );

		return hasSucceedingCallbackMethod;

	}
}
