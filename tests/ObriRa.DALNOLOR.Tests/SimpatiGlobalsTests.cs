/*
 * Checks SimpatiSys reading and writing of :Key:Value lines in simpati.sys in the application's
 * base directory, the IsSimpatiRunning flag, and that Logger output reaches the log4net file. The
 * tests belong to the WorkingFolder collection, which keeps xUnit from running them in parallel
 * with other tests in that collection while files are written.
 */
using System;
using System.IO;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;
using ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging;
using Xunit;
using Entries = ObriRa.DALNOLOR.Simpati.Lib.Globals.SimpatiSys.SettableEntries;

namespace ObriRa.DALNOLOR.Tests
{
    [Collection("WorkingFolder")]
    public class SimpatiGlobalsTests
    {
        /// <summary>
        /// Each test overwrites this file first, so no entries carry over from another test.
        /// </summary>
        private static readonly string SysFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "simpati.sys");

        [Fact]
        public void SimpatiSysWritesAndReadsEntries()
        {
            // SerialNr appears twice so the test can show which line a write replaces.
            File.WriteAllText(SysFile, ":VersNr:7.1\r\n:SerialNr:OLD\r\n:SerialNr:SECOND\r\n");

            SimpatiSys.SetSimpatiSysEntry(Entries.SerialNumber, "SN-1");
            SimpatiSys.SetSimpatiSysEntry(Entries.Licences, "3");

            Assert.Equal("SN-1", SimpatiSys.SerialNumber);
            Assert.Equal(3, SimpatiSys.Licences);
            Assert.Equal("7.1", SimpatiSys.Version);
            // only the first line holding the key is replaced; the absent key is appended
            Assert.Equal(new[] { ":VersNr:7.1", ":SerialNr:SN-1", ":SerialNr:SECOND", ":Licences:3" }, File.ReadAllLines(SysFile));
        }

        [Fact]
        public void SimpatiSysChecksValuesAndReadsMissingEntriesAsEmpty()
        {
            File.WriteAllText(SysFile, "");

            // The value 12a is rejected for PowerFail, and a TempPath folder that does not exist
            // throws DirectoryNotFoundException before anything is written.
            Assert.Throws<ArgumentException>(() => SimpatiSys.SetSimpatiSysEntry(Entries.PowerFail, "12a"));
            Assert.Throws<DirectoryNotFoundException>(() => SimpatiSys.SetSimpatiSysEntry(Entries.TempPath, "/no/such/folder"));
            var folder = Directory.CreateTempSubdirectory().FullName;
            SimpatiSys.SetSimpatiSysEntry(Entries.TempPath, folder);

            // The stored path reads back with a trailing backslash. Absent entries read as null
            // for text and as 0 for numbers.
            Assert.Equal(folder + "\\", SimpatiSys.TempPath);
            Assert.Null(SimpatiSys.SerialNumber);
            Assert.Equal(0, SimpatiSys.PowerFail);
        }

        [Fact]
        public void IsSimpatiRunningIsFalseWithoutItsMapping()
        {
            Assert.False(Simpati.Lib.Globals.Simpati.IsSimpatiRunning);
        }

        [Fact]
        public void LoggerWritesThroughLog4Net()
        {
            var marker = Guid.NewGuid().ToString();

            Logger.Log(LogLevel.Info, marker);
            // A message at level Off must never reach the file.
            Logger.Log(LogLevel.Off, "off " + marker);

            // Opened with FileShare.ReadWrite because the logger may still hold the log file open
            // for writing.
            using (var reader = new StreamReader(new FileStream("logs/tests_run.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var log = reader.ReadToEnd();
                Assert.Contains("INFO  ", log);
                Assert.Contains(marker, log);
                Assert.DoesNotContain("off " + marker, log);
            }
        }
    }
}
