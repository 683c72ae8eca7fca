/*
 * Builds the keyword commands: keyword_set sends the keyword and its repeat split by ';' and
 * leaves the device to compare them, keyword_enter sends one keyword, and the status and removal
 * commands take no argument and share a Default instance.
 */
namespace UI.Core.Communication.Commands.KeywordCommands
{
    public sealed class SetKeywordCommand : TextCommand
    {
        public SetKeywordCommand(string keyword, string keywordRepeat) : base($"keyword_set {keyword};{keywordRepeat}") { }
    }

    public sealed class EnterKeywordCommand : TextCommand
    {
        public EnterKeywordCommand(string keyword) : base($"keyword_enter {keyword}") { }
    }

    public sealed class GetKeywordStatusCommand : TextCommand
    {
        public static readonly GetKeywordStatusCommand Default = new GetKeywordStatusCommand();

        private GetKeywordStatusCommand() : base("keyword_status") { }
    }

    public sealed class RemoveKeywordCommand : TextCommand
    {
        public static readonly RemoveKeywordCommand Default = new RemoveKeywordCommand();

        private RemoveKeywordCommand() : base("keyword_remove") { }
    }
}
