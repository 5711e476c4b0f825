using BrileDor.Inspector.Log;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrileDor.Properties;

namespace BrileDor.Inspector
{
    /// <summary>
	/// Interface acts as the access to the inner business logic thread
    /// individual interface points are summarized by local events
	/// </summary>
	internal static class Interface
    {
        static string companyDirectory = "";
        static string _appCompanyName = null;

        public static string DefaultFilePath { get; private set; }
        public static DateTime LinkerBuildDate { get; private set; }
        public static string CompanyDirectory {
            get {
                return companyDirectory;
            }
        }
        public static string ProfileDirectory { get; private set; }

        public static void Start(string workingDirectory)
        {
            // The build date is read from the PE header of this assembly's own file on disk, so it
            // reflects when this binary was linked, not when it was installed.
            LinkerBuildDate = Assembly.GetAssembly(typeof(Interface)).GetLinkerTime();

            // Saving settings here happens before any profile directory is resolved below, so it
            // writes to the per-user configuration location chosen by the framework, not to
            // ProfileDirectory.
            Properties.Settings.Default.Save();

			// actually create the working folder if it is not there
			if (!Directory.Exists(workingDirectory))
			{
				// A failure to create the working folder is logged and swallowed; startup
				// continues and later file access in that folder may fail instead.
				try
				{
					Directory.CreateDirectory(workingDirectory);
					Logger.Write(Logger.DEBUG, "Created Profile Directory {0}", workingDirectory);
				}

				catch(Exception ex)
				{
					Logger.Write(ex, Logger.ERROR, "Failed Creating Profile Directory");
				}
			}

            // determine the local company directory
            _appCompanyName = "";
            // With no company attribute the name stays empty, and Path.Combine then yields the
            // bare local application data folder as the company directory.
            object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(
                typeof(System.Reflection.AssemblyCompanyAttribute), false);
            if (attributes.Length > 0)
            {
                _appCompanyName = ((System.Reflection.AssemblyCompanyAttribute)attributes[0]).Company;
            }
            string cDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _appCompanyName);
            if (!Directory.Exists(cDir))
            {
                try
                {
                    Directory.CreateDirectory(cDir);
                    Logger.Write(Logger.DEBUG, "Created Profile Directory {0}", cDir);
                }

                catch (Exception ex)
                {
                    Logger.Write(ex, Logger.ERROR, "Failed Creating Profile Directory");
                }
            }
            companyDirectory = cDir;

            // This path is only the starting default; it is replaced below when the per-user
            // configuration folder exists.
            DefaultFilePath = System.IO.Path.Combine(
                    cDir,
                    "BrileDor.rtbx"
            );

            // Upgrade the user managed portion of this
            var conf = ConfigurationManager.OpenExeConfiguration(
                        ConfigurationUserLevel.PerUserRoamingAndLocal);
            // The session file lives beside the per-user config when that folder exists, so it
            // moves with the versioned settings location instead of the shared company folder.
            if (Directory.Exists(Path.GetDirectoryName(conf.FilePath)))
            {
                ProfileDirectory = Path.GetDirectoryName(conf.FilePath);
                if (ProfileDirectory != null)
                {
                    var newDefaultFilePath = Path.Combine(
                        ProfileDirectory,
                        "BrileDor.rtbx"
                    );
                    // An existing file in the company folder is moved into the profile folder
                    // once; File.Move throws if a file already exists at the new path, and that
                    // exception is not caught here.
                    if (File.Exists(DefaultFilePath))
                    {
                        File.Move(DefaultFilePath, newDefaultFilePath);
                    }
                    // Set even when nothing was moved, so a fresh install starts in the profile
                    // folder.
                    DefaultFilePath = newDefaultFilePath;
                }
            }
            else ProfileDirectory = companyDirectory;

            // Leftover setup executables are only looked for in the company folder, never in the
            // profile folder.
            Logger.Write("Default Session file location is: " + DefaultFilePath);
            // if there are any files laying around from previous versions of the setup
            // executable, clean them up now
            foreach (string file in Directory.GetFiles(cDir, "rtbsetup-*.exe"))
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        // Open the given file into an inmemory interface that can be aggregated.  If no file path is
        // provided then the settings will be loaded, if it is null we will load our default file.  If
        // you wish to simply create the file store then pass in the stationInst ad merge should be false
        public static void OpenFile( string filePath = null, IStation stationInst = null, bool merge = false )
        {
            // if the caller didn't define a file in their open, let's revert to our default
            if(String.IsNullOrEmpty(filePath))
            {
                // Both null and empty fall back to the default session file resolved in Start, so
                // Start must run before this.
                filePath = DefaultFilePath;
            }

            // load the storage file type
            using( Storage store = new Storage( filePath, stationInst ) )
            {
                store.Open(merge);
            }
        }

        /// <summary>
        /// Builds the session contents in memory without a file path; the ext value is passed to
        /// CreateContents to select the output form.
        /// </summary>
        public static string SaveFileToString(IStation stationInst, string ext) 
        {
            using (Storage store = new Storage(stationInst))
            {
                store.CreateContents(ext);
                return store.ToString();
            }
        }

        // Save the current interfaces and output to a file
        public static void SaveFile( string filePath = null, IStation stationInst = null  )
        {
            // Same fallback as OpenFile: null or empty saves to the default session file.
            if( String.IsNullOrEmpty(filePath) )
            {
                filePath = DefaultFilePath;
            }

            // already have a location to save just do it
            using( Storage store = new Storage( filePath, stationInst) )
            {
                store.Save();
            }
        }

        public static void RestoreState() {
        }

        public static  void SaveState() {
        }

        // target time zone refers to the time zone where you want the deployment time.  For instance, if you want to 
        // show all times in New York time zone, specify TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time")
        // the .NET Framework records the local time of a Coordinated Universal Time (UTC) build. This information is
        // stored along with each in the Portable Executable (PE) module header. You can use it in your application 
        // to calculate the time zone aware build time in the local or any other time zone.
        public static DateTime GetLinkerTime(this Assembly assembly, TimeZoneInfo target = null)
        {
            // Constant which is an offset of the PE header which points to the date.
            const int peHeaderOffset = 60;


            // Assembly.Location is empty for assemblies loaded from a byte array, and the
            // FileStream would then fail.
            string filePath = assembly.Location;
            byte[] buffer = new byte[2048];

            using (FileStream stream = new FileStream(filePath, System.IO.FileMode.Open, FileAccess.Read))
            {
                // Only the first 2048 bytes are read, so the header offset stored at byte 60 must
                // point inside that span, or the reads below go out of range.
                stream.Read(buffer, 0, 2048);
            }

            // Byte 60 holds the offset of the PE signature; the link timestamp sits 8 bytes after
            // it, past the 4-byte signature, the 2-byte machine field and the 2-byte section
            // count.
            int offset = BitConverter.ToInt32(buffer, peHeaderOffset);
            // The timestamp is seconds since 1970 UTC; for example, 86400 gives 2 January 1970
            // 00:00 UTC.
            int secondsSince1970 = BitConverter.ToInt32(buffer, offset + 8);

            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime linkTimeUtc = dt.AddSeconds(secondsSince1970);

            // With no target the result is the machine's local time.
            TimeZoneInfo tz = target ?? TimeZoneInfo.Local;

            // Convert the UTC time to local time or the 
            // specified time zone
            return TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);
        }
	}
}
