using System;
using System.Globalization;

namespace WinPE.Framework.Version
{
    public class ApplicationVersion
    {
        // Central place where version numbers are defined.
        private const string MAJOR = "9";
        private const string MINOR = "5";
        private const string PATCH = "0";
        private const string BUILD = "6732";

        private const string kBuildDate = "7/14/2026 2:54:28 PM";

        // Copyright strings
        public const string kCopyrightDate = "© 2009 - 2026";
        public const string kCopyrightString = kCopyrightDate + " AlraVia";
        
        public const string kVersion = MAJOR + "." + MINOR + PATCH + "." + BUILD;
        /// <summary>
        /// Four dot-separated parts, so the current values give 9.5.0.6732.
        /// </summary>
        public const string kFileVersion = MAJOR + "." + MINOR + "." + PATCH + "." + BUILD;
        public const string kProductName = "Bootable Media Creator";
        public const string kCompanyName = "";

        public static string Major { get { return MAJOR; } }
        public static string Minor { get { return MINOR; } }
        public static string Patch { get { return PATCH; } }
        public static string Build { get { return BUILD; } }

        public static DateTime BuildDate 
        {
            get
            {
                // ParseExact with the invariant culture needs the constant to match the pattern
                // exactly and throws FormatException otherwise. AssumeUniversal returns the time
                // converted to local time, so ToUniversalTime converts it back to UTC.
                return DateTime.ParseExact(
                    kBuildDate,                    // The date represented as a string value
                    "M/d/yyyy h:mm:ss tt",       // The expected format
                    CultureInfo.InvariantCulture, // A culture-independent format
                    DateTimeStyles.AssumeUniversal // Indicate the string is in UTC
                ).ToUniversalTime();
            }
        }
    }
}
