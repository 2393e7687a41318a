/*
 * Numbers three flag sets consecutively, 1 to 3; these are not bit values.
 */
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    public enum FLAGS
    {
        FLAGS = 1,
        FLAGS1 = 2,
        FLAGS2 = 3,
    }
}
