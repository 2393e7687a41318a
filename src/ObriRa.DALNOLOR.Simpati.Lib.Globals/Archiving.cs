/*
 * Lists archiving options as distinct powers of two, 1 through 512, so any set of them fits in one
 * integer.
 */
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    public enum ARCHIVING
    {
        AASTARTMITTIME = 1,
        AASTOPMITTIME = 2,
        AACONDITIONAL = 4,
        AASTOPMITKAMMER = 8,
        AAOVERWRITEMESS = 16,
        AASTARTMITKAMMER = 32,
        AACHANGEAUTODAY = 64,
        AACHANGEAUTOWEEK = 128,
        AACHANGEAUTOMONTH = 256,
        AAKEEPFILENAME = 512,    // reserved for once-only measurement
    }
}
