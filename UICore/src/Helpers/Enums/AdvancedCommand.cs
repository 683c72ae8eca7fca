namespace UI.Core.Helpers.Enums.AdvancedCommand
{
    /// <summary>
    /// The command id in header bytes 4 to 7 of a framed request.
    /// </summary>
    public enum CommandId
    {
        RequestLoginListIds = 1
    }

    /// <summary>
    /// The response id in header bytes 8 and 9 of a framed reply.
    /// </summary>
    public enum ResponseId
    {
        CountOfLoginsInListResponse = 1
    }
}
