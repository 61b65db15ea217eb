/*
 * Finds JSON files in a ResponseOverrides folder under Application.persistentDataPath, derives a
 * folder/name key from a file path, and replaces quoted ~NOW±N~ tokens with values relative to the
 * current game time.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using DorvaDex;
using DorvaDex.Data;

#pragma warning disable 0219

public class ResponseOverrides
{

    public ResponseOverrides()
    {

    }

    public static string [ ] GetOverrideFiles ( )
    {
        // CreateDirectory does nothing when the folder already exists, so a missing folder yields
        // an empty list instead of an error; only top-level *.json files are returned.
        System.IO.Directory.CreateDirectory ( responseOverridePath );
        return System.IO.Directory.GetFiles ( responseOverridePath, "*.json" );
    }

    public static bool ShouldOverride ( string file, string apiCall = null, bool? set = null )
    {
        // Keeps the grandparent folder name and the bare file name, so a/b/c/d.json gives b/d.
        string path = System.IO.Path.GetFileName ( System.IO.Path.GetDirectoryName ( System.IO.Path.GetDirectoryName ( file ) ) ) + "/" + System.IO.Path.GetFileNameWithoutExtension ( file );
        bool b = false;
        return b;
    }

    [System.Diagnostics.Conditional ( "UNITY_EDITOR" )]
    public static void Process ( JSONObject json )
    {
    }

    static string SubstituteTime ( string line )
    {
        // The match includes the surrounding quotes, so "~NOW-30~" with GameTime.seconds at 1000
        // becomes the bare number 970.
        Match match = Regex.Match ( line, @"""~NOW(?<sign>[+-])(?<seconds>[0-9]*)~""" );

		List<Action> replaceActions = new List<Action> ();

		while ( match.Success )
        {
            int i = match.Index;
            int len = match.Length;
            int sign = match.Groups [ "sign" ].Captures [ 0 ].Value == "+" ? 1 : -1;
            long seconds = DorvaDex.AbstractManagers.GameTime.seconds + sign * long.Parse ( match.Groups [ "seconds" ].Captures [ 0 ].Value );

			replaceActions.Add ( () =>
			{
				line = line.Remove ( i, len );
				line = line.Insert ( i, seconds.ToString ( ) );
			} );

            match = match.NextMatch ( );
        }

		// Replacing from the last match backwards keeps earlier match indices valid, because each
		// edit only shifts text after it; the closures share line, but each keeps its own i, len
		// and seconds.
		for ( int x = replaceActions.Count-1; x>=0; x-- )
			replaceActions [ x ].Invoke();

		return line;
    }

    private static string responseOverridePath = Application.persistentDataPath + "/ResponseOverrides";

}
