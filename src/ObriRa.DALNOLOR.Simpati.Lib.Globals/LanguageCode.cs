/*
 * Returns fixed culture name strings, one getter per language, each yielding the same constant on
 * every call. It covers nine languages, four of which have no member in LANGUAGE_ID.
 */
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals
{
    public static class LanguageCode
    {
        public static string English { get { return "en"; } }
        public static string German { get { return "de"; } }
        public static string French { get { return "fr"; } }
        public static string Spanish { get { return "es"; } }
        public static string Italian { get { return "it"; } }
        public static string Czech { get { return "cs"; } }
        public static string Russian { get { return "ru"; } }
        public static string Korean { get { return "ko"; } }
        public static string Chinese_Simplified { get { return "zh-CN"; } }
    }
}
