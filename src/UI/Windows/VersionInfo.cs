/*
 * Builds display strings from the product version in the running assembly's file version resource,
 * reading the fourth part as a release stage: below 100 is alpha, 100 to 199 beta, 200 to 299
 * release candidate, and anything higher a plain build number. It also builds user-agent strings
 * from that version and the OS version reported by Environment. Every property reads the version
 * resource again on each call; nothing is cached.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;

namespace BrileDor.UI.Windows
{
    static class VersionInfo
    {
        /// <summary>
        /// Returns Major.Minor.Patch Name
        /// </summary>
        public static string FullVersionString
        {
            get
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                string VersionName;
                int patch = fileVersionInfo.ProductPrivatePart;
                if (patch < 100)
                {
                    VersionName = $"Alpha {patch}";
                }
                else if (patch < 200)
                {
                    VersionName = $"Beta {patch - 100}";
                }
                else if (patch < 300)
                {
                    VersionName = $"Release Candidate {patch - 200}";
                }
                else
                {
                    // From 300 on, the number is shown as it is, for example "(Build 312)".
                    VersionName = $"(Build {patch})";
                }

                return string.Format("{0}.{1}.{2} {3} {4}-bit",
                    fileVersionInfo.ProductMajorPart,
                    fileVersionInfo.ProductMinorPart,
                    fileVersionInfo.ProductBuildPart,
                    VersionName,
                    IntPtr.Size*8);
            }
        }

        /// <summary>
        /// Returns Major.Minor.Release.Patch
        /// </summary>
        public static string FullVersion
        {
            get
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return string.Format("{0}.{1}.{2}.{3}",
                    fileVersionInfo.ProductMajorPart,
                    fileVersionInfo.ProductMinorPart,
                    fileVersionInfo.ProductBuildPart,
                    fileVersionInfo.ProductPrivatePart);
            }
        }
        /// <summary>
        /// Returns Major.Minor.Release
        /// </summary>
        public static string Version
        {
            get
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return string.Format("{0}.{1}.{2}",
                    fileVersionInfo.ProductMajorPart,
                    fileVersionInfo.ProductMinorPart,
                    fileVersionInfo.ProductBuildPart);
            }
        }
        /// <summary>
        /// Returns Major.Minor
        /// </summary>
        public static string VersionMinor
        {
            get
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return string.Format("{0}.{1}",
                    fileVersionInfo.ProductMajorPart,
                    fileVersionInfo.ProductMinorPart);
            }
        }
        /// <summary>
        /// Returns Major
        /// </summary>
        public static string VersionMajor
        {
            get
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return string.Format("{0}",
                    fileVersionInfo.ProductMajorPart);
            }
        }
        public static bool IsAlpha
        {
            get
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                // The same ranges as FullVersionString: 0 to 99 is alpha.
                if (fileVersionInfo.ProductPrivatePart < 100)
                {
                    return true;
                }
                return false;
            }
        }
        public static bool IsBeta
        {
            get
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                // 100 to 199 is beta, as in FullVersionString.
                if (fileVersionInfo.ProductPrivatePart >= 100 && fileVersionInfo.ProductPrivatePart < 200)
                {
                    return true;
                }
                return false;
            }
        }
        public static bool IsReleaseCandidate
        {
            get
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                // 200 to 299 is a release candidate, as in FullVersionString.
                if (fileVersionInfo.ProductPrivatePart >= 200 && fileVersionInfo.ProductPrivatePart < 300)
                {
                    return true;
                }
                return false;
            }
        }
        private static int getOSArchitecture()
        {
            string pa =
                Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            // An empty value, or one starting with "x86" in any letter case, gives 32; anything
            // else, such as "AMD64", gives 64.
            return ((String.IsNullOrEmpty(pa) || String.Compare(pa, 0, "x86", 0, 3, true) == 0) ? 32 : 64);
        }

        private static string getOSInfo()
        {
            //Get Operating system information.
            OperatingSystem os = Environment.OSVersion;
            //Get version information about the os.
            Version vs = os.Version;

            //Variable to hold our return value
            var osInfo = new StringBuilder();

            // Builds a name such as "Windows XP Service Pack 3 32-bit"; a version not matched by
            // either switch returns an empty string, with no prefix or bitness added.
            if (os.Platform == PlatformID.Win32Windows)
            {
                //This is a pre-NT version of Windows
                switch (vs.Minor)
                {
                    case 0:
                        osInfo.Append("95");
                        break;
                    case 10:
                        // 98 SE is build 4.10.2222 A; the low word holds the build.
                        osInfo.Append((vs.Build & 0xFFFF) == 2222 ? "98SE" : "98");
                        break;
                    case 90:
                        osInfo.Append("Me");
                        break;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                switch (vs.Major)
                {
                    case 3:
                        osInfo.Append("NT 3.51");
                        break;
                    case 4:
                        osInfo.Append("NT 4.0");
                        break;
                    case 5:
                        // NT 5.0 gives "2000" and any other 5.x gives "XP".
                        osInfo.Append((vs.Minor == 0) ? "2000" : "XP");
                        break;
                    case 6:
                        osInfo.Append((vs.Minor == 0) ? "Vista" : "7");
                        break;
                }
            }
            if (osInfo.Length > 0)
            {
                osInfo.Insert(0, "Windows ");
                if (os.ServicePack.Length > 0) //Add Service Pack if it exists
                { 
                    osInfo.Append(" ").Append(os.ServicePack);
                }
                osInfo.Append(" ").Append(getOSArchitecture()).Append("-bit");
                
            }
            return osInfo.ToString();
        }
        public static string UserAgent
        {
            get
            {
                var osVersion = GetFriendlyOSName();

                return $"BrileDor/{Version} ({osVersion}; rv:{FullVersion})";
            }
            
        }
        public static string UserAgentMozilla
        {
            get
            {
                var osVersion = GetFriendlyOSName();

                // The same parts as UserAgent, but led by a Mozilla token with this program's name
                // last.
                return $"Mozilla/5.0 ({osVersion}; rv:{FullVersion}) BrileDor/{Version}";
            }
            
        }
        private static string GetFriendlyOSName()
        {
            string osVersion = "";
            // NT-family systems give "Windows NT major.minor", for example "Windows NT 6.1"; other
            // platforms leave the string empty.
            if (Environment.OSVersion.Platform == PlatformID.Win32Windows)
                switch (Environment.OSVersion.Version.Minor)
                {
                    case 0:
                        osVersion = "Windows 95";
                        break;
                    case 10:
                        osVersion = Environment.OSVersion.Version.Revision.ToString() == "2222A" ? "Windows 98SE" : "Windows 98";
                        break;
                    case 90:
                        osVersion = "Windows Me";
                        break;
                }
            else if (Environment.OSVersion.Platform == PlatformID.Win32NT) //(2000/XP/2003/Vista/7)
                osVersion = $"Windows NT {Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor}";

            return osVersion;
        }

        public static string FriendlyVersionString(string dottedInput)
        {
            var parts = dottedInput.Split('.');
            if (parts.Length > 3 && int.TryParse(parts[3], out int patch))
            {
                string versionName;
                if (patch < 100)
                {
                    versionName = $"Alpha {patch}";
                }
                else if (patch < 200)
                {
                    versionName = $"Beta {patch - 100}";
                }
                else if (patch < 300)
                {
                    versionName = $"Release Candidate {patch - 200}";
                }
                else
                {
                    versionName = $"(Build {patch})";
                }

                return $"{parts[0]}.{parts[1]}.{parts[2]} {versionName}";
            }
            return (dottedInput);
        }
    }
}
