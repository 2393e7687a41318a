using System;
using System.IO;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;
using ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging;

namespace ObriRa.DALNOLOR.Simpati.Lib.Globals.Example
{
    /// <summary>
    /// Writes and reads simpati.sys entries in the program's own folder, asks whether Simpati is
    /// running and logs through the static Logger (log4net.config lies beside the program).
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // SimpatiSys looks for simpati.sys in the base folder first; log4net.config is read from the working folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            var simpatiSys = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "simpati.sys");
            if (!File.Exists(simpatiSys))
            {
                File.WriteAllText(simpatiSys, ":VersNr:7.2.0\r\n");
            }

            SimpatiSys.SetSimpatiSysEntry(SimpatiSys.SettableEntries.SerialNumber, args.Length > 0 ? args[0] : "SN-100042");
            SimpatiSys.SetSimpatiSysEntry(SimpatiSys.SettableEntries.Licences, "2");
            SimpatiSys.SetSimpatiSysEntry(SimpatiSys.SettableEntries.LogPath, AppDomain.CurrentDomain.BaseDirectory);

            Console.WriteLine("Written to " + simpatiSys);
            Console.WriteLine("Version:      " + SimpatiSys.Version);
            Console.WriteLine("SerialNumber: " + SimpatiSys.SerialNumber);
            Console.WriteLine("Licences:     " + SimpatiSys.Licences);
            Console.WriteLine("LogPath:      " + SimpatiSys.LogPath);
            Console.WriteLine("Simpati running: " + Simpati.IsSimpatiRunning);

            Logger.Log(LogLevel.Info, "Serial number " + SimpatiSys.SerialNumber + " read back from simpati.sys");
        }
    }
}
