/*
 * Holds a System.Version with a comparison operator, tests candidate versions against it, and
 * parses or formats strings such as ">=1.2". ToString writes "==" for Equal, and Parse reads '='
 * and then skips a second '=', so "==1.2" round-trips.
 */
using Raltero.Utils;
using System;

namespace Raltero.Api
{
    public class VersionExpression
    {
        /// <summary>
        /// A bare version means an exact match.
        /// </summary>
        public VersionExpression(Version version) : this(version, VersionCompare.Equal)
        {
        }

        public VersionExpression(Version version, VersionCompare compare)
        {
            Validation.CheckNotNull(version, "version");
            Version = version;
            Compare = compare;
        }

        public Version Version { get; private set; }
        public VersionCompare Compare { get; private set; }

        /// <summary>
        /// The candidate is on the left, so "&lt;2.0" is met by 1.5; Version compares component by
        /// component, and an unset component counts as lower, so 1.2 differs from 1.2.0.
        /// </summary>
        public bool MeetsVersion(Version version)
        {
            Validation.CheckNotNull(version, "version");
            bool meetsExpression = false;
            // A Compare value outside the five cases leaves the result false.
            switch (Compare)
            {
                case VersionCompare.Equal:
                    meetsExpression = version == Version;
                    break;
                case VersionCompare.LessThan:
                    meetsExpression = version < Version;
                    break;
                case VersionCompare.LessThanOrEqual:
                    meetsExpression = version <= Version;
                    break;
                case VersionCompare.GreaterThan:
                    meetsExpression = version > Version;
                    break;
                case VersionCompare.GreaterThanOrEqual:
                    meetsExpression = version >= Version;
                    break;
            }

            return meetsExpression;
        }

        public static VersionExpression Parse(string exprString)
        {
            Validation.CheckString(exprString, "exprString");
            exprString = exprString.Trim();
            // After trimming, the first character must be the operator; a single-character string
            // leaves nextChar as zero.
            char operatorChar = exprString[0];

            char nextChar = (char) 0;
            if (exprString.Length > 1) nextChar = exprString[1];

            // Example: "<=1.4" starts the version at index 2 and "<1.4" at index 1.
            int startVersionIndex = nextChar == '=' ? 2 : 1;

            VersionCompare versionCompare = VersionCompare.Equal;
            switch (operatorChar)
            {
                case '<':
                    versionCompare = nextChar == '=' ? VersionCompare.LessThanOrEqual : VersionCompare.LessThan;
                    break;
                case '>':
                    versionCompare = nextChar == '=' ? VersionCompare.GreaterThanOrEqual : VersionCompare.GreaterThan;
                    break;
                case '=':
                    versionCompare = VersionCompare.Equal;
                    break;
                default:
                    // A string with no leading operator, such as "1.2", is rejected here.
                    throw new System.ArgumentException("Expecting VersionExpression operator");
            }
            // Version's constructor throws on malformed text, so "=>1.4" fails because ">1.4" is
            // left to parse.
            Version version = new Version(exprString.Substring(startVersionIndex).Trim());
            return new VersionExpression(version, versionCompare);
        }

        public override string ToString()
        {
            string compareString;
            switch (Compare)
            {
                case VersionCompare.Equal:
                    compareString = "==";
                    break;
                case VersionCompare.LessThan:
                    compareString = "<";
                    break;
                case VersionCompare.LessThanOrEqual:
                    compareString = "<=";
                    break;
                case VersionCompare.GreaterThan:
                    compareString = ">";
                    break;
                case VersionCompare.GreaterThanOrEqual:
                    compareString = ">=";
                    break;
                default:
                    throw new System.Exception("Unknown value for " + typeof (VersionCompare).Name);
            }
            // Example: GreaterThanOrEqual with 1.2 gives ">=1.2".
            return string.Format("{0}{1}", compareString, Version);
        }
    }
}
