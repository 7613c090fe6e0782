using System;

namespace GalviRio
{
    /// <summary>
    /// Four-part version (major.minor.build.revision) with component-wise ordering.
    /// </summary>
    public class VersionInfo
    {
        public uint major, minor, build, revision;

        /// <summary>
        /// An input that does not parse leaves the fields partly or fully zero, and no error is
        /// raised.
        /// </summary>
        public VersionInfo(string version)
        {
            this.fromString(version, '.');
        }

        public VersionInfo(uint major, uint minor, uint build, uint rev)
        {
            this.major = major; this.minor = minor; this.build = build; this.revision = rev;
        }

        public void reset()
        {
            major = minor = build = revision = 0;
        }

        public void copy(VersionInfo other)
        {
            this.major = other.major;
            this.minor = other.minor;
            this.build = other.build;
            this.revision = other.revision;
        }

        public void IncrementMajor()
        {
            major++; minor = 0; build = 0; revision = 0;
        }

        public void IncrementMinor()
        {
            minor++; build = 0; revision = 0;
        }

        public void IncrementBuild()
        {
            build++; revision = 0;
        }

        public void IncrementRevision()
        {
            revision++;
        }

        /// <summary>
        /// numDigits sets how many parts are printed: 3 gives "1.2.3", and 1 or less gives "1".
        /// </summary>
        public string toString(char seperator = '.', int numDigits = 4)
        {
            string retStr;
            retStr = major.ToString();
            if (numDigits > 1) retStr += seperator + minor.ToString();
            if (numDigits > 2) retStr += seperator + build.ToString();
            if (numDigits > 3) retStr += seperator + revision.ToString();
            return retStr;
        }

        /// <summary>
        /// Only exactly four numeric parts succeed, so "1.2.3" fails. The fields are overwritten in
        /// order until the first bad part.
        /// </summary>
        public bool fromString(string version, char seperator = '.')
        {
            string[] subVersion;
            subVersion = version.Split(seperator);
            if (subVersion.Length != 4) return false;

            return (UInt32.TryParse(subVersion[0], out major)
                && UInt32.TryParse(subVersion[1], out minor)
                && UInt32.TryParse(subVersion[2], out build)
                && UInt32.TryParse(subVersion[3], out revision));
        }

        public bool isValid()
        {
            return (major != 0 || minor != 0 || build != 0 || revision != 0) ? true : false;
        }

        public static bool operator >(VersionInfo thisOne, VersionInfo other)
        {
            if (thisOne.major != other.major) return thisOne.major > other.major;
            if (thisOne.minor != other.minor) return thisOne.minor > other.minor;
            if (thisOne.build != other.build) return thisOne.build > other.build;
            return thisOne.revision > other.revision;
        }

        public static bool operator <(VersionInfo thisOne, VersionInfo other)
        {
            if (thisOne.major != other.major) return thisOne.major < other.major;
            if (thisOne.minor != other.minor) return thisOne.minor < other.minor;
            if (thisOne.build != other.build) return thisOne.build < other.build;
            return thisOne.revision < other.revision;
        }

        public static bool operator ==(VersionInfo thisOne, VersionInfo other)
        {
            if (ReferenceEquals(thisOne, other)) return true;
            if (ReferenceEquals(thisOne, null) || ReferenceEquals(other, null)) return false;
            return !(thisOne > other) && !(thisOne < other);
        }

        public static bool operator !=(VersionInfo thisOne, VersionInfo other)
        {
            return !(thisOne == other);
        }
    }
}
