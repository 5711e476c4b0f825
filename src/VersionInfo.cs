/*
 * Builds version, build-stage and user-agent strings from the product version of the running
 * assembly's file, and reads the file's version info again on every property access. The fourth
 * (private) part of the product version encodes the stage. Below 100 is alpha, 100–199 is beta and
 * 200–299 is release candidate, each with its base subtracted to give the stage number. 300 or
 * more is shown as a plain build number. The user-agent properties join the short and full version
 * strings with a Windows platform token taken from Environment.OSVersion. FriendlyVersionString
 * applies the same stage rules to any dotted version string.
 */
using System;
using System.Reflection;
using System.Diagnostics;

namespace BrileDor
{
    /// <summary>
    /// This class provide information about the toolboxes version
    /// </summary>
    static class VersionInfo
    {
        public static string FullVersionString
        {
            get
            {
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                String suffix = "";

                // Add suffix if present
                int buildType = version.ProductPrivatePart;

                // The private part of a file version is never negative, so this branch covers
                // 0–99, and 0 gives "Alpha 0".
                if (buildType < 100) // Alpha
                {
                    int trueBuild = buildType - 0; // Alpha numbers start at 0
                    suffix = String.Format("Alpha {0}", trueBuild);
                }
                else if (buildType < 200) // Beta
                {
                    int trueBuild = buildType - 100; // Beta numbers start at 100
                    suffix = String.Format("Beta {0}", trueBuild);
                }
                else if (buildType < 300)
                {
                    int trueBuild = buildType - 200; // Release candidate numbers start at 200
                    suffix = String.Format("Release Candidate {0}", trueBuild);
                }
                else suffix = String.Format("(Build {0})", buildType);

                // The bit count comes from the pointer size of the running process (4 or 8 bytes),
                // not from the operating system.
                string fullVersion = String.Format(
                                            "{0}.{1}.{2} {3} {4}-bit",
                                            version.ProductMajorPart, // Major version
                                            version.ProductMinorPart, // Minor version
                                            version.ProductBuildPart, // Bugfix version
                                            suffix, // Build type
                                            IntPtr.Size * 8);

                return fullVersion;
            }
        }

        public static string FullVersion
        {
            get
            {
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                string fullVersion = String.Format(
                                            "{0}.{1}.{2}.{3}",
                                            version.ProductMajorPart, // Major version
                                            version.ProductMinorPart, // Minor version
                                            version.ProductBuildPart, // Bugfix version
                                            version.ProductPrivatePart); // Build number

                return fullVersion;
            }
        }

        /// <summary>
        /// Three parts, e.g. "2.1.3"; both user agents use this as the product token.
        /// </summary>
        public static string Version
        {
            get
            {
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                string fullVersion = String.Format(
                                            "{0}.{1}.{2}",
                                            version.ProductMajorPart, // Major version
                                            version.ProductMinorPart, // Minor version
                                            version.ProductBuildPart); // Bugfix version

                return fullVersion;
            }
        }


        /// <summary>
        /// Major and minor only, e.g. "2.1".
        /// </summary>
        public static string VersionMinor
        {
            get
            {
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                string fullVersion = String.Format(
                                            "{0}.{1}",
                                            version.ProductMajorPart, // Major version
                                            version.ProductMinorPart); // Minor version

                return fullVersion;
            }
        }

        public static string VersionMajor
        {
            get
            {
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                string fullVersion = String.Format("{0}",
                                            version.ProductMajorPart); // Major version

                return fullVersion;
            }
        }


        /// <summary>
        /// Returns true if this is an Alpha build
        /// </summary>
        public static bool IsAlpha
        {
            get
            {
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                // These ranges match the suffix branches in FullVersionString. For private parts
                // below 300 exactly one of IsAlpha, IsBeta and IsReleaseCandidate is true, and for
                // 300 or more none is.
                return (version.ProductPrivatePart < 100);
            }
        }


        /// <summary>
        /// Returns true if this is an Beta build
        /// </summary>
        public static bool IsBeta
        {
            get
            {
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                return ((version.ProductPrivatePart >= 100) && (version.ProductPrivatePart < 200));
            }
        }


        /// <summary>
        /// Returns true if this is an Release Candidate build
        /// </summary>
        public static bool IsReleaseCandidate
        {
           get
           {
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                return ((version.ProductPrivatePart >= 200) && (version.ProductPrivatePart < 300));
            }
        }

        /// <summary>
        /// Returns OS architecture (32/64)
        /// </summary>
        /// <returns></returns>
        private static int getOSArchitecture()
        {
            string pa = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            // A missing or empty variable, or any value that begins with "x86" in any letter case,
            // counts as 32-bit. Every other value, e.g. "AMD64", counts as 64-bit.
            return ((String.IsNullOrEmpty(pa) || String.Compare(pa, 0, "x86", 0, 3, true) == 0) ? 32 : 64);
        }

        /// <summary>
        /// Returns OS version
        /// </summary>
        /// <returns></returns>
        private static string getOSInfo()
        {
            OperatingSystem os = Environment.OSVersion;
            Version vs = os.Version;

            string operatingSystem = "";

            // Win32Windows systems are told apart by minor version: 0, 10 or 90. Any other minor
            // leaves the name empty.
            if (os.Platform == PlatformID.Win32Windows)
            {
                switch (vs.Minor)
                {
                    case 0:
                        operatingSystem = "95";
                        break;
                    case 10:
                        if ((vs.Build & 0xFFFF) == 2222) // 98 SE is build 4.10.2222 A; the low word holds the build
                            operatingSystem = "98SE";
                        else
                            operatingSystem = "98";
                        break;
                    case 90:
                        operatingSystem = "Me";
                        break;
                    default:
                        break;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                // NT systems are keyed on major version, and a minor of 0 or non-0 chooses between
                // the two names for majors 5 and 6. Unlisted majors leave the name empty.
                switch (vs.Major)
                {
                    case 3:
                        operatingSystem = "NT 3.51";
                        break;
                    case 4:
                        operatingSystem = "NT 4.0";
                        break;
                    case 5:
                        if (vs.Minor == 0)
                            operatingSystem = "2000";
                        else
                            operatingSystem = "XP";
                        break;
                    case 6:
                        if (vs.Minor == 0)
                            operatingSystem = "Vista";
                        else
                            operatingSystem = "7";
                        break;
                    default:
                        break;
                }
            }
            
            // Only a recognised system gets the "Windows" prefix, service pack and bit suffix;
            // otherwise the empty string is returned. Example: NT 5.1 with "Service Pack 3" on
            // AMD64 gives "Windows XP Service Pack 3 64-bit".
            if (operatingSystem != "")
            {
                operatingSystem = "Windows " + operatingSystem;

                // Skipping an empty service pack avoids a double space before the bit suffix.
                if (os.ServicePack != "")
                    operatingSystem += " " + os.ServicePack;

                operatingSystem += " " + getOSArchitecture() + "-bit";
            }

            return operatingSystem;
        }

        /// <summary>
        /// A user agent tailored for this software
        /// </summary>
        public static string UserAgent
        {
            get
            {
                string platform = "";

                // This uses the same 9x mapping as getOSInfo, but NT systems report their raw
                // major.minor, e.g. 6.1 gives "Windows NT 6.1". Other platforms leave the token
                // empty, which gives "( ; rv:…)".
                if (Environment.OSVersion.Platform == PlatformID.Win32Windows)
                {
                    switch (Environment.OSVersion.Version.Minor)
                    {
                        case 0:
                            platform = "Windows 95";
                            break;
                        case 10:
                            if ((Environment.OSVersion.Version.Build & 0xFFFF) == 2222)
                                platform = "Windows 98SE";
                            else
                                platform = "Windows 98";
                            break;
                        case 90:
                            platform = "Windows Me";
                            break;
                        default:
                            break;
                    }
                }
                else if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    platform = string.Format("Windows NT {0}.{1}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
                }

                // Return string
                return string.Format("BrileDor/{0} ({1}; rv:{2})", Version, platform, FullVersion);

            }
        }

        /// <summary>
        /// A user agent tailored for this software with Mozilla tags (for those who requires it)
        /// </summary>
        public static string UserAgentMozilla
        {
            get
            {
                string platform = "";

                if (Environment.OSVersion.Platform == PlatformID.Win32Windows)
                {
                    switch (Environment.OSVersion.Version.Minor)
                    {
                        case 0:
                            platform = "Windows 95";
                            break;
                        case 10:
                            if ((Environment.OSVersion.Version.Build & 0xFFFF) == 2222)
                                platform = "Windows 98SE";
                            else
                                platform = "Windows 98";
                            break;
                        case 90:
                            platform = "Windows Me";
                            break;
                        default:
                            break;
                    }
                }
                else if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    platform = string.Format("Windows NT {0}.{1}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
                }

                // Return string
                return string.Format("Mozilla/5.0 ({0}; rv:{1}) BrileDor/{2}", platform, FullVersion, Version);

            }
        }

        /// <summary>
        /// Returns a friendly version string based on the provided input string (normally a x.x.x.x version)
        /// </summary>
        /// <param name="dottedInput"></param>
        /// <returns></returns>
        public static string FriendlyVersionString(string dottedInput)
        {
            int buildType = 0;
            string suffix = "";

            // The input needs at least four segments with a numeric fourth. Anything else, e.g.
            // "2.1" or "2.1.3.x", is returned unchanged, and a null input throws at Split.
            string[] segments = dottedInput.Split('.');
            if (segments.Length >= 4 && int.TryParse(segments[3], out buildType))
            {
                if (buildType < 100) // Alpha
                {
                    int trueBuild = buildType - 0; // Alpha numbers start at 0
                    suffix = String.Format("Alpha {0}", trueBuild);
                }
                else if (buildType < 200) // Beta
                {
                    int trueBuild = buildType - 100; // Beta numbers start at 100
                    suffix = String.Format("Beta {0}", trueBuild);
                }
                else if (buildType < 300)
                {
                    int trueBuild = buildType - 200; // Release candidate numbers start at 200
                    suffix = String.Format("Release Candidate {0}", trueBuild);
                }
                else suffix = String.Format("(Build {0})", buildType);

                // Only the first three segments are kept, as text, and any segments after the
                // fourth are dropped. Example: "1.02.3.250.7" gives "1.02.3 Release Candidate 50".
                string friendlyStr = string.Format("{0}.{1}.{2} {3}",
                               segments[0], segments[1], segments[2], suffix);

                return friendlyStr;
            }
            else return dottedInput;

        }
    }
}
