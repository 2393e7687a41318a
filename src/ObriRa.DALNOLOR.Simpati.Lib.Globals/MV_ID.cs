/*
 * Numbers value identifiers in steps of a thousand from 40000; the last three fill 47000 to 47002.
 */
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    public enum MV_ID
    {
        CV_ACT_SET_DIFF = 40000,
        CV_MIN = 41000,
        CV_MAX = 42000,
        MV_MIN = 43000,
        MV_MAX = 44000,
        CV_MIDDLE = 45000,
        MV_MIDDLE = 46000,
        MV_T_TS_2_RH = 47000,
        MV_CALC_ABS_HUM = 47001,
        MV_CALC_HUM_T_TAU = 47002,
    }
}
