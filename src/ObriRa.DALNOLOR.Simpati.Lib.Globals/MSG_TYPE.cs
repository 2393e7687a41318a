/*
 * Numbers message kinds; 3 is unused, so the values are 1, 2, 4, 5 and 6.
 */
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    public enum MSG_TYPE
    {
        ALARM = 1,
        WARNING = 2,
        INFO = 4,
        ALARM_SIMPATI = 5,
        WARNING_SIMPATI = 6,
    }
}
