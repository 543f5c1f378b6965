using System;
using System.Text.RegularExpressions;

namespace Utils
{
    public class VersionMatcher
    {
        private readonly Regex _versionMatchRegex;

        public VersionMatcher(string version)
        {
            if (version.Contains("*"))
            {
                throw new Exception("The reference version may not contain wildcards (*). Only the versions that get compared using Matches can contain wildcards.");
            }

            string[] parts = version.Split('.');
            if (parts.Length != 3)
            {
                // A reference without exactly three parts cannot build the regex.
                throw new Exception("Invalid version string. It should be in format X.Y.Z where X, Y, and Z are integral values.");
            }

            if (!int.TryParse(parts[0], out int major))
            {
                throw new Exception("Failed to find Major version. It should be an integral value.");
            }

            if (!int.TryParse(parts[1], out int minor))
            {
                throw new Exception("Failed to find Minor version. It should be an integral value.");
            }

            if (!int.TryParse(parts[2], out int build))
            {
                throw new Exception("Failed to find Build number. It should be an integral value.");
            }

            // The pattern is built from the parsed integers, so reference "01.2.3" yields a
            // pattern for 1 and then rejects the string "01.2.3".
            _versionMatchRegex = new Regex(string.Format("^(?>{0}|\\*)\\.(?>{1}|\\*)\\.(?>{2}|\\*)$", major, minor, build));
        }

        public bool Matches(string version)
        {
            return _versionMatchRegex.IsMatch(version);
        }
    }
}
