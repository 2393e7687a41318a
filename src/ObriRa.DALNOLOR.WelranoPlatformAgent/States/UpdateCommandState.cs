/*
 * Software-update stages as command states. The abstract base sets the command name to the
 * software-update translation, and each subclass supplies its stage text. GetTranslation then
 * yields "update name: stage text".
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.Resources;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.States
{
    internal abstract class UpdateCommandState : CommandState
    {
        /// <summary>
        /// A parameterless constructor, so the stage subclasses need no constructors of their own.
        /// </summary>
        protected UpdateCommandState() : base(Translations.CommandType_SoftwareUpdate)
        {
        }
    }

    internal class UpdateCommandState_Started : UpdateCommandState
    {
        protected override string GetTranslationString() => Translations.UpdateCommandState_Started;
    }

    internal class UpdateCommandState_Downloaded : UpdateCommandState
    {
        protected override string GetTranslationString() => Translations.UpdateCommandState_Downloaded;
    }

    internal class UpdateCommandState_Installed : UpdateCommandState
    {
        protected override string GetTranslationString() => Translations.UpdateCommandState_Installed;
    }

    internal class UpdateCommandState_SoftwareRestarted : UpdateCommandState
    {
        protected override string GetTranslationString() => Translations.UpdateCommandState_SoftwareRestarted;
    }
}
