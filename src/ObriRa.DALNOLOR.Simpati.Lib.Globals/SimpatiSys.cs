/*
 * Reads and writes settings in the text file simpati.sys, where a setting is a line starting with
 * a colon-framed key followed by its value, such as :VersNr:3.1. Each getter rereads the whole
 * file through GetSimpatiSysEntry, which takes the first line containing the key supplied by
 * GetEntryKey. SetSimpatiSysEntry checks and normalizes the value, replaces the first matching
 * line or appends a new one, and writes the file back. The file is found by probing the
 * application folder, two registry install keys and the common application data folder in that
 * order. A single lock serializes access from threads of this process.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    public static class SimpatiSys
    {
        /// <summary>
        /// Monitor locks are reentrant, so a getter holding this lock can still call
        /// GetSimpatiSysEntry or InstallPath, which take it again. The lock does not coordinate
        /// with other processes that open the file.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Joined with an entry's name to form keys in the name-based style, for example
        /// :TempPath:.
        /// </summary>
        private const string SEPARATOR = ":";

        /// <summary>
        /// Convert.ToInt32 turns a missing entry, returned as null, into 0, and throws
        /// FormatException on text that is not an integer.
        /// </summary>
        public static int PowerFail { get { lock (SyncRoot) { return Convert.ToInt32(GetSimpatiSysEntry(SettableEntries.PowerFail)); } } }
        /// <summary>
        /// String getters return null when no line contains the key, and an empty string when the
        /// key has nothing after it.
        /// </summary>
        public static string Version { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.Version); } } }
        public static string FactoryImagePath { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.FactoryImagePath); } } }
        public static string SerialNumber { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.SerialNumber); } } }
        public static string RegistrationCode { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.RegistrationCode); } } }
        public static string RegistrationCodeOptions { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.RegistrationCodeOptions); } } }
        /// <summary>
        /// Reads the :Licences: line and converts it the same way as PowerFail.
        /// </summary>
        public static int Licences { get { lock (SyncRoot) { return Convert.ToInt32(GetSimpatiSysEntry(SettableEntries.Licences)); } } }
        /// <summary>
        /// The number is cast without a range check, so a stored 7 gives a LANGUAGE_ID with no
        /// named member, and a missing entry gives ENGLISH.
        /// </summary>
        public static LANGUAGE_ID LanguageId { get { lock (SyncRoot) { return (LANGUAGE_ID)Convert.ToInt32(GetSimpatiSysEntry(SettableEntries.LanguageId)); } } }
        public static string LanguageCode { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.LanguageCode); } } }
        /// <summary>
        /// Prefers the stored entry, then each registry install key, then the folder above the
        /// application folder, and throws only when none of these names an existing directory.
        /// </summary>
        public static string InstallPath
        {
            get
            {
                lock (SyncRoot)
                {
                    // A stored entry is returned as written, without the trailing-backslash step
                    // the fallbacks apply; SetSimpatiSysEntry already appends that backslash when
                    // storing it.
                    if (!string.IsNullOrEmpty(GetSimpatiSysEntry(SettableEntries.InstallPath)))
                        return GetSimpatiSysEntry(SettableEntries.InstallPath);

                    // When the key or value is absent, Registry.GetValue returns null or the
                    // default -1; "as string" turns both into null, so the next try follows.
                    string tryPath1 = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\simpati", "", -1) as string;
                    if (Directory.Exists(tryPath1))
                        return tryPath1.EndsWith("\\") ? tryPath1 : tryPath1 + "\\";

                    // Wow6432Node is the 32-bit view of the registry on 64-bit Windows.
                    string tryPath2 = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\simpati", "", -1) as string;
                    if (Directory.Exists(tryPath2))
                        return tryPath2.EndsWith("\\") ? tryPath2 : tryPath2 + "\\";

                    // BaseDirectory ends with a separator, so for C:\simpati\bin\ the first
                    // GetParent yields C:\simpati\bin and the second yields C:\simpati, the folder
                    // above the application.
                    string tryPath3 = Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).FullName).FullName;
                    if (Directory.Exists(tryPath3))
                        return tryPath3.EndsWith("\\") ? tryPath3 : tryPath3 + "\\";
                    // A try that is null appears empty in the message, since string.Format renders
                    // null as an empty string.
                    throw new DirectoryNotFoundException(string.Format("{0} \r\nTry1: {1} \r\nTry2: {2} \r\nTry3: {3}", new DirectoryNotFoundException().Message, tryPath1, tryPath2, tryPath3));
                }
            }
        }
        public static string SystemPath { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.SystemPath); } } }
        /// <summary>
        /// The ?? fallback applies only when no line has the key, not when the key has an empty
        /// value; with InstallPath C:\simpati\ the default is C:\simpati\SimProg\.
        /// </summary>
        public static string DefaultProgramPath { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.DefaultProgramPath) ?? Path.Combine(InstallPath, @"SimProg\"); } } }
        public static string DefaultMeasurePath { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.DefaultMeasurePath) ?? Path.Combine(InstallPath, @"Measure\"); } } }
        public static string ReportPath { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.ReportPath); } } }
        public static string InitPath { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.InitPath); } } }
        public static string ProgramPoolPath { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.ProgramPoolPath); } } }
        /// <summary>
        /// Like DefaultProgramPath, this falls back to the Log folder under InstallPath only when
        /// the key is missing.
        /// </summary>
        public static string LogPath { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.LogPath) ?? Path.Combine(InstallPath, @"Log\"); } } }
        public static string TempPath { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.TempPath); } } }
        public static string HelpPath { get { lock (SyncRoot) { return GetSimpatiSysEntry(SettableEntries.HelpPath); } } }

        /// <summary>
        /// Reads the whole file on each call, and throws FileNotFoundException from
        /// PathToSimpatiSys when no candidate file exists.
        /// </summary>
        private static string GetSimpatiSysEntry(SettableEntries entry)
        {
            lock (SyncRoot)
            {
                var lines = File.ReadAllLines(PathToSimpatiSys);

                string entryKey = GetEntryKey(entry);

                // Contains matches the key anywhere in a line and is case-sensitive; the keys keep
                // both colons, so :Language: does not match a :GUILanguage: line. The first
                // key-length characters are then dropped, which yields the value when the line
                // starts with the key, so :VersNr:3.1 gives 3.1. A matching line is at least as
                // long as the key, so Substring cannot throw.
                return lines.Where(line => line.Contains(entryKey))
                    .Select(line => line.Substring(entryKey.Length)) // remove everything before the searched entry e.g. remove :VersNr:
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Probes four locations in order and returns the first file that exists;
        /// SetSimpatiSysEntry repeats the same order.
        /// </summary>
        private static string PathToSimpatiSys
        {
            get
            {
                string tryPath1 = AppDomain.CurrentDomain.BaseDirectory + "simpati.sys";
                if (File.Exists(tryPath1))
                    return tryPath1;

                // When the registry key is absent, as string yields null and the path becomes just
                // \SYSTEM\simpati.sys, which File.Exists resolves against the root of the current
                // drive.
                string tryPath2 = (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\simpati", "", -1) as string) + @"\SYSTEM\simpati.sys";
                if (File.Exists(tryPath2))
                    return tryPath2;

                string tryPath3 = (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\simpati", "", -1) as string) + @"\SYSTEM\simpati.sys";
                if (File.Exists(tryPath3))
                    return tryPath3;

                // CommonApplicationData is the machine-wide application data folder, such as
                // C:\ProgramData.
                string tryPath4 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Simpati\SYSTEM\simpati.sys";
                if (File.Exists(tryPath4))
                    return tryPath4;

                // The message lists all four probed paths.
                throw new FileNotFoundException(string.Format("{0} \r\nTry1: {1} \r\nTry2: {2} \r\nTry3: {3} \r\nTry4: {4}", new FileNotFoundException().Message, tryPath1, tryPath2, tryPath3, tryPath4));
            }
        }

        /// <summary>
        /// Maps each entry to the key text used in the file. Every key here equals the one
        /// SetSimpatiSysEntry writes for the same entry, so the two switches must change together.
        /// </summary>
        private static string GetEntryKey(SettableEntries entry)
        {
            switch (entry)
            {
                case SettableEntries.PowerFail:
                    return ":Powerf:";

                case SettableEntries.Version:
                    return ":VersNr:";

                case SettableEntries.FactoryImagePath:
                    return ":Factory:";

                case SettableEntries.SerialNumber:
                    return ":SerialNr:";

                case SettableEntries.RegistrationCode:
                    return ":RegCode:";

                case SettableEntries.RegistrationCodeOptions:
                    return ":Options:";

                case SettableEntries.Licences:
                    return ":Licences:";

                case SettableEntries.LanguageId:
                    return ":Language:";

                case SettableEntries.LanguageCode:
                    return ":GUILanguage:";

                case SettableEntries.InstallPath:
                    return ":InstallPath:";

                case SettableEntries.SystemPath:
                    return ":SysPath:";

                case SettableEntries.DefaultProgramPath:
                    return ":DefaultProgramPath:";

                case SettableEntries.DefaultMeasurePath:
                    return ":DefaultMeasurePath:";

                case SettableEntries.ReportPath:
                    return ":RptPath:";

                case SettableEntries.InitPath:
                    return ":IniPath:";

                case SettableEntries.ProgramPoolPath:
                    return ":PrgPoolPath:";

                case SettableEntries.LogPath:
                    return ":LogPath:";

                case SettableEntries.HelpPath:
                    return ":HelpPath:";
                default:
                    // Among the declared members only TempPath reaches this branch, giving
                    // :TempPath:.
                    return SEPARATOR + entry.ToString() + ":";
            }
        }

        /// <summary>
        /// Validates and normalizes the value for each entry, then rewrites the file. It returns
        /// true on every path that does not throw, so a failure shows only as an exception.
        /// </summary>
        public static Boolean SetSimpatiSysEntry(SettableEntries entry, string value)
        {
            lock (SyncRoot)
            {
                string key;

                //check if directory exists
                switch (entry)
                {
                    case SettableEntries.PowerFail:
                        // The pattern accepts only a non-empty run of digits, so 12 passes, while
                        // -1, 1.5, an empty string and 12 followed by a space fail.
                        if (!Regex.IsMatch(value, @"^\d+$")) throw new ArgumentException("Not valid value\r\n=>" + value);
                        key = ":Powerf:";
                        break;
                    case SettableEntries.Version:
                        key = ":VersNr:"; // No check for version check, because file could have been updated and the version also.
                        break;
                    case SettableEntries.FactoryImagePath:
                        // The factory image must already exist as a file.
                        if (!File.Exists(value)) throw new FileNotFoundException(new FileNotFoundException().Message + "\r\n=>" + value);
                        key = ":Factory:";
                        break;
                    case SettableEntries.SerialNumber:
                        key = ":SerialNr:";  // No check for serial number, because serial number is not necessary in directory
                        break;
                    // RegistrationCode, RegistrationCodeOptions and LanguageCode are written as
                    // given, with no check.
                    case SettableEntries.RegistrationCode:
                        key = ":RegCode:";
                        break;
                    case SettableEntries.RegistrationCodeOptions:
                        key = ":Options:";
                        break;
                    case SettableEntries.Licences:
                        if (!Regex.IsMatch(value, @"^\d+$")) throw new ArgumentException("Not valid value\r\n=>" + value);
                        // Yields :Licences:, the same key GetEntryKey returns for reading.
                        key =  SEPARATOR + entry.ToString() + ":";
                        break;
                    case SettableEntries.LanguageId:
                        if (!Regex.IsMatch(value, @"^\d+$")) throw new ArgumentException("Not valid value\r\n=>" + value);
                        key = ":Language:";
                        break;
                    case SettableEntries.LanguageCode:
                        key = ":GUILanguage:";
                        break;
                    // Each path entry from here on must name an existing directory and is stored
                    // with a trailing backslash, so D:\data is written as D:\data\.
                    case SettableEntries.InstallPath:
                        if (!Directory.Exists(value)) throw new DirectoryNotFoundException(new DirectoryNotFoundException().Message + "\r\n=>" + value);
                        key = SEPARATOR + entry.ToString() + ":";
                        value = value.EndsWith("\\") ? value : (value + "\\");
                        break;
                    case SettableEntries.SystemPath:
                        if (!Directory.Exists(value)) throw new DirectoryNotFoundException(new DirectoryNotFoundException().Message + "\r\n=>" + value);
                        key = ":SysPath:";
                        value = value.EndsWith("\\") ? value : (value + "\\");
                        break;
                    case SettableEntries.DefaultProgramPath:
                        if (!Directory.Exists(value)) throw new DirectoryNotFoundException(new DirectoryNotFoundException().Message + "\r\n=>" + value);
                        key = SEPARATOR + entry.ToString() + ":";
                        value = value.EndsWith("\\") ? value : (value + "\\");
                        break;
                    case SettableEntries.DefaultMeasurePath:
                        if (!Directory.Exists(value)) throw new DirectoryNotFoundException(new DirectoryNotFoundException().Message + "\r\n=>" + value);
                        key = SEPARATOR + entry.ToString() + ":";
                        value = value.EndsWith("\\") ? value : (value + "\\");
                        break;
                    case SettableEntries.ReportPath:
                        if (!Directory.Exists(value)) throw new DirectoryNotFoundException(new DirectoryNotFoundException().Message + "\r\n=>" + value);
                        key = ":RptPath:";
                        value = value.EndsWith("\\") ? value : (value + "\\");
                        break;
                    case SettableEntries.InitPath:
                        if (!Directory.Exists(value)) throw new DirectoryNotFoundException(new DirectoryNotFoundException().Message + "\r\n=>" + value);
                        key = ":IniPath:";
                        value = value.EndsWith("\\") ? value : (value + "\\");
                        break;
                    case SettableEntries.ProgramPoolPath:
                        if (!Directory.Exists(value)) throw new DirectoryNotFoundException(new DirectoryNotFoundException().Message + "\r\n=>" + value);
                        key = ":PrgPoolPath:";
                        value = value.EndsWith("\\") ? value : (value + "\\");
                        break;
                    case SettableEntries.LogPath:
                        if (!Directory.Exists(value)) throw new DirectoryNotFoundException(new DirectoryNotFoundException().Message + "\r\n=>" + value);
                        key = SEPARATOR + entry.ToString() + ":";
                        value = value.EndsWith("\\") ? value : (value + "\\");
                        break;
                    // TempPath can be set here, while GetEntryKey reaches its key only through the
                    // default branch; both produce :TempPath:.
                    case SettableEntries.TempPath:
                        if (!Directory.Exists(value)) throw new DirectoryNotFoundException(new DirectoryNotFoundException().Message + "\r\n=>" + value);
                        key = SEPARATOR + entry.ToString() + ":";
                        value = value.EndsWith("\\") ? value : (value + "\\");
                        break;
                    case SettableEntries.HelpPath:
                        if (!Directory.Exists(value)) throw new DirectoryNotFoundException(new DirectoryNotFoundException().Message + "\r\n=>" + value);
                        key = SEPARATOR + entry.ToString() + ":";
                        value = value.EndsWith("\\") ? value : (value + "\\");
                        break;
                    default:
                        // Every declared member has a case above, so only a value outside the
                        // enum, such as (SettableEntries)99, ends here.
                        throw new Exception("This Entry is not settable in simpati.sys!");
                }

                // The same probe order as PathToSimpatiSys, so a file that can be read can be written.
                string path
                    = File.Exists(AppDomain.CurrentDomain.BaseDirectory + "simpati.sys") ? AppDomain.CurrentDomain.BaseDirectory + "simpati.sys" :
                    File.Exists((Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\simpati", "", -1) as string) + @"\SYSTEM\simpati.sys") ? (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\simpati", "", -1) as string) + @"\SYSTEM\simpati.sys" :
                    File.Exists((Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\simpati", "", -1) as string) + @"\SYSTEM\simpati.sys") ? (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\simpati", "", -1) as string) + @"\SYSTEM\simpati.sys" :
                    File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Simpati\SYSTEM\simpati.sys") ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Simpati\SYSTEM\simpati.sys" :
                    null;

                // Null means none of the four candidates exists, and each one is listed in the
                // message.
                if (path == null)
                    throw new FileNotFoundException(string.Format("{0} \r\nTry1: {1} \r\nTry2: {2} \r\nTry3: {3} \r\nTry4: {4}", new FileNotFoundException().Message, AppDomain.CurrentDomain.BaseDirectory + "simpati.sys", (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\simpati", "", -1) as string) + @"\SYSTEM\simpati.sys", (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\simpati", "", -1) as string) + @"\SYSTEM\simpati.sys", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Simpati\SYSTEM\simpati.sys"));
                var lines = File.ReadAllLines(path);
                // Every line is rejoined with CRLF whatever its original ending, so the written
                // file always ends with CRLF.
                var content = new StringBuilder();

                bool replaced = false;
                // Only the first line containing the key is replaced, and the whole line becomes
                // key plus value, so any text around the key is lost and later duplicate lines
                // stay. For example, setting Version to 3.1 in the lines :VersNr:3.0 and
                // :SerialNr:7 gives :VersNr:3.1 followed by :SerialNr:7.
                foreach (var line in lines)
                {
                    if (!replaced && line.Contains(key))
                    {
                        content.Append(key + value + "\r\n");
                        replaced = true;
                    }
                    else
                        content.Append(line + "\r\n");
                }

                // A missing key is appended as a new last line.
                if (!replaced)
                    content.Append(key + value + "\r\n");

                // Replaces the whole file with the rebuilt text.
                File.WriteAllText(path, content.ToString());
                return true;
            }
        }

        /// <summary>
        /// Names the settings that can be read or written. The file stores key text, not these
        /// numbers, so member order does not affect stored data. A new member needs a case in
        /// SetSimpatiSysEntry, or setting it throws; without a case in GetEntryKey it is read from
        /// the name-based key.
        /// </summary>
        public enum SettableEntries
        {
            PowerFail,
            Version,
            FactoryImagePath,
            SerialNumber,
            RegistrationCode,
            RegistrationCodeOptions,
            Licences,
            LanguageId,
            LanguageCode,
            InstallPath,
            SystemPath,
            DefaultProgramPath,
            DefaultMeasurePath,
            ReportPath,
            InitPath,
            ProgramPoolPath,
            LogPath,
            TempPath,
            HelpPath,
        }
    }
}
