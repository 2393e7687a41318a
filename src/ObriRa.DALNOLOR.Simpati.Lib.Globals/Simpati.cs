/*
 * Reports whether the named memory-mapped file sim_sys exists by opening it and disposing it at
 * once; any exception, whatever its cause, yields false.
 */
using System;
using System.IO.MemoryMappedFiles;

namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    public static class Simpati
    {
        public static Boolean IsSimpatiRunning
        {
            get
            {
              try
                {
                    MemoryMappedFile.OpenExisting("sim_sys").Dispose();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
