using System.Linq;

namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    /// <summary>
    /// Stored numerically, so existing values must not be renumbered.
    /// </summary>
    public enum CHAMBERTYPE
    {
        CHB_ART_UNKOWN = 0,
        CHB_ART_TEMP = 1,
        CHB_ART_KLIMA = 2,
        CHB_ART_2SCHOCK = 3,      // two-chamber system
        CHB_ART_3SCHOCK = 4,      // three-chamber system
        CHB_ART_BIO_LR = 5,      // Incubation shaker
        CHB_ART_BIO = 6,         // Incubator
        CHB_ART_SALZ = 7,        // Salt Spray
        CHB_ART_OFEN_LT = 8,     // marker for oven, only (no climatic inspection from KLIimatirpufung)
        CHB_ART_DATALOGGER = 9, //  For Hioki, Datataks, etc.
        CHB_ART_BALANCE = 10
    }
}
