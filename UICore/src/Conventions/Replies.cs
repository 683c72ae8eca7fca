namespace UI.Core.Conventions
{
    /// <summary>
    /// One value of a reply: a parameter id and its value, or 0 and the reply's only value.
    /// </summary>
    public sealed record ResponseValue(int Id, object Value);

    public sealed record KeywordInfo(bool KeywordSet, bool Unlocked);

    public sealed record SimOperationInfo(bool Succeeded, int AttemptsLeft);

    public sealed record BluetoothControlInfo(bool Enabled);

    public enum SimPinOperationCode
    {
        Enter,
        Change
    }
}
