/*
 * Numbers languages from 0; SimpatiSys.LanguageId casts stored integers to this type.
 */
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    public enum LANGUAGE_ID
    {
        ENGLISH = 0x00,
        GERMAN = 0x01,
        FRENCH = 0x02,
        ITALIAN = 0x03,
        RUSSIAN = 0x04,
    }
}
