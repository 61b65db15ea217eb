/*
 * Assertion helpers: every Assert overload checks its condition and, when it is false, passes a
 * message and an optional Unity context object to Fail. Fail formats the message and logs it to
 * the Unity console as an AssertFailedException instead of throwing. GTFO asserts and then throws,
 * and HandleDialogResult records asserts in two static sets; both exist only in builds that define
 * DEBUG or UNITY_EDITOR. A nested serializable struct wraps a named boolean preference that
 * converts implicitly to bool.
 */
using System;
using System.Collections.Generic;
using DorvaDex;
using UnityEngine;

namespace DorvaDex
{
    public class MilaNex
    {
        public static void Assert ( bool assertionTest, string message, UnityEngine.Object context = null )
        {
			if ( !assertionTest )
				Fail(context, message);
        }
        public static void Assert ( bool assertionTest, string messageFormat, params object [ ] args )
        {
			if ( !assertionTest )
				Fail(null, messageFormat, args);
        }
        public static void Assert ( bool assertionText, UnityEngine.Object context, string messageFormat, params object[ ] args )
        {
			if ( !assertionText )
				Fail(context, messageFormat, args);
        }
		/// <summary>
		/// The message still goes through string.Format with no arguments, so any literal braces in
		/// it must be doubled.
		/// </summary>
		public static void Fail( string message, UnityEngine.Object context = null )
		{
			Fail(context, message);
		}
		public static void Fail( string messageFormat, params object [ ] args)
		{
			Fail(null, messageFormat, args);
		}
		public static void Fail( UnityEngine.Object context, string messageFormat, params object [ ] args)
		{
			var stackTrace = System.Environment.StackTrace;
			var message = string.Format(messageFormat, args);

			// Logging an exception object instead of throwing one lets execution carry on after a
			// failed assert, while the console entry stays tied to context.
			UnityEngine.Debug.LogException( new AssertFailedException( message ), context );
		}
		[System.Diagnostics.Conditional ( "DEBUG" )]
		[System.Diagnostics.Conditional ( "UNITY_EDITOR" )]
		public static void HandleDialogResult ( int buttonIndex, string message, string stackTrace, UnityEngine.Object context )
		{
            // Button 0 leaves everything unchanged; 1 stores the message plus the full stack trace
            // in IgnoredAsserts; 2 stores only the third line of the stack trace, so stackTrace
            // must hold at least three lines in that case.
            switch ( buttonIndex )
            {
                case 0:
                    break;
                case 1: // Ignore the assert
                    IgnoredAsserts.Add ( message + stackTrace );
                    message = "***IGNORED*** " + message;
                    break;
                case 2: // Disable This Line Forever
                    DisabledAsserts.Add ( stackTrace.Split ( '\n' ) [ 2 ] );
                    message = "***DISABLED*** " + message;
                    break;
            }
		}
		[System.Diagnostics.Conditional ( "DEBUG" )]
		[System.Diagnostics.Conditional ( "UNITY_EDITOR" )]
		public static void GTFO ( bool assertionTest, string message = "", UnityEngine.Object context = null )
        {
			Assert ( assertionTest, message, context ); // first we assert, then we throw so the program doesn't continue into an unknown state
            // Because of the Conditional attributes, builds without DEBUG or UNITY_EDITOR drop the
            // whole call, including evaluation of its arguments, so nothing throws there.
            if ( !assertionTest ) throw new Exception ( "GTFO: " + message );
        }

        static HashSet<string> IgnoredAsserts = new HashSet<string> ( );
        static HashSet<string> DisabledAsserts = new HashSet<string> ( );

         [Serializable] public struct LocalPref_bool
         {
            string       _prefUniqueName;
            bool         _defaultValue;

            public LocalPref_bool( string prefUniqueName, bool defaultValue )
            {
                _prefUniqueName = prefUniqueName;
                _defaultValue   = defaultValue;
            }

            public string Name
            {
                get { return _prefUniqueName; }
            }

            string key
            {
                get
                {
                    return UnityEngine.Application.dataPath + "/" + _prefUniqueName;
                }
            }

            public bool Value
            {
                get
                {
                    return _defaultValue;
                }
                set
                {
                }
            }

            public static implicit operator bool ( LocalPref_bool pref )
            {
                return pref.Value;
            }
		}
		[ Serializable ]
		public class LocalPref_string
		{
		}
	}
}
