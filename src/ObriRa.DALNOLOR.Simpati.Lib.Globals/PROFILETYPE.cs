/*
 * Consecutive int codes for profile kinds, from CHAMBER at 0 through DOWNLOAD at 8.
 */
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    public enum PROFILETYPE: int
    {
        CHAMBER = 0,
        CV = 1,
        SP =2,
        MV = 3,
        CT = 4,
        DCOUT = 5,
        DCIN = 6,
        MSGS = 7,
        DOWNLOAD = 8
    }
}
