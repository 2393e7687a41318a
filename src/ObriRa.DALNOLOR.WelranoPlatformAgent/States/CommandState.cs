/*
 * States that put a command name in front of their translated text, with one concrete class for
 * each command stage. Each class only picks its resource string. The base class builds "name:
 * text" and fills in Data.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.Resources;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.States
{
    internal abstract class CommandState : State
    {
        public string CommandName { get; }

        protected CommandState(string commandName)
        {
            // Rejects a null, empty or whitespace-only command name at construction.
            ExceptionUtils.VerifyNotNullOrWhitespace(commandName, nameof(commandName));

            CommandName = commandName;
        }

        public override string GetTranslation()
        {
            // The command name becomes part of the format string. For example, "Reboot" with stage
            // text "sent" gives "Reboot: sent", and any braces in the name are parsed as format
            // items.
            var text = $"{CommandName}: {GetTranslationString()}";
            // Formatting with no arguments still runs, so a translation holding a placeholder
            // like {0} throws FormatException when Data is null or empty.
            return Data != null && Data.Length != 0 ? string.Format(text, Data) : string.Format(text);
        }
    }

    /// <summary>
    /// Each of these classes only chooses which stage text follows the command name.
    /// </summary>
    internal class CommandState_SentToDevice : CommandState
    {
        public CommandState_SentToDevice(string commandName) : base(commandName)
        {
        }

        protected override string GetTranslationString() => Translations.CommandState_SentToDevice;
    }

    internal class CommandState_ExecutionPending : CommandState
    {
        public CommandState_ExecutionPending(string commandName) : base(commandName)
        {
        }

        protected override string GetTranslationString() => Translations.CommandState_ExecutionPending;
    }

    internal class CommandState_ExecutedSuccessfully : CommandState
    {
        public CommandState_ExecutedSuccessfully(string commandName) : base(commandName)
        {
        }

        protected override string GetTranslationString() => Translations.CommandState_ExecutedSuccessfully;
    }

    internal class CommandState_ExecutedFailed : CommandState
    {
        public CommandState_ExecutedFailed(string commandName) : base(commandName)
        {
        }

        protected override string GetTranslationString() => Translations.CommandState_ExecutedFailed;
    }
}
