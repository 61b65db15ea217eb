/*
 * Collects error records in one static list shared by all callers: ReportError appends, HasErrors
 * tests for any, PopErrors hands back a copy and empties the list, PushErrors puts such a copy
 * back, and JSONString renders the current list as a JSON array without clearing it.
 */
using System.Collections;
using System.Collections.Generic;
using DorvaDex;
using UnityEngine;


namespace DorvaDex
{
    public class ErrorReporting
    {
        public class Code
        {
            public const int UNKNOWN                = 0;
            public const int ASSET_BUNDLE_ERROR     = 1;
            public const int NETWORK_ERROR          = 2;
        }
        
        /// <summary>
        /// One reported error; ToString writes it as a JSON object and escapes stringData through
        /// Json.NET, so code 2, intData 404 and text x give
        /// {"code":2,"intData":404,"stringData":"x"}.
        /// </summary>
        private struct ErrorData
        {
            public int code;
            public int intData;
            public string stringData;
            
            public override string ToString()
            {
                return string.Format( "{{\"code\":{0},\"intData\":{1},\"stringData\":{2}}}", code, intData, Newtonsoft.Json.JsonConvert.ToString( stringData ) );
            }
        }
        
        private static List<ErrorData> reportedErrors = new List<ErrorData>();
        
        public ErrorReporting()
        {
        }
        
        public static void ReportError( int code, int intData, string stringData)
        {
            reportedErrors.Add( new ErrorData() { code = code, intData = intData, stringData = stringData } );
        }

        public static bool HasErrors
        {
            get { return reportedErrors.Count > 0; }
        }
        
        /// <summary>
        /// Copies before clearing, so the caller keeps the errors while new reports start from an
        /// empty list.
        /// </summary>
        public static IList PopErrors()
        {
            var list = new List<ErrorData>();
            list.AddRange(reportedErrors);
            reportedErrors.Clear();
            
            return list;
        }
        
        /// <summary>
        /// Each element must be an ErrorData, as in a list from PopErrors, or the cast in the loop
        /// fails.
        /// </summary>
        public static void PushErrors( IList errors )
        {
            foreach(ErrorData ed in errors)
            {
                reportedErrors.Add( ed );
            }
        }
        
        public static string JSONString ()
        {
            var strings = new string[ reportedErrors.Count ];
            for ( int i = 0; i < reportedErrors.Count; i++ )
            {
                strings[ i ] = reportedErrors[ i ].ToString();
            }

            // Joins the objects with commas; with no errors the result is [].
            string json = string.Format( "[{0}]", string.Join( ",", strings ) );
            return json;
        }
        
    }
}
