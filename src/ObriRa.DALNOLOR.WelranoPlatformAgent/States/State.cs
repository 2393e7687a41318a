/*
 * The base for translatable states. Subclasses supply a format string, and GetTranslation fills it
 * from Data when Data is non-empty.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.States
{
    internal abstract class State
    {
        public object[] Data { get; set; }
        public virtual string GetTranslation() => Data != null && Data.Length != 0 ? string.Format(GetTranslationString(), Data) : string.Format(GetTranslationString());
        protected abstract string GetTranslationString();
    }
}
