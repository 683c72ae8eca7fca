namespace UI.Core.Communication.Interfaces
{
    /// <summary>
    /// A manager of the connection to one device.
    /// </summary>
    public interface IConnectionManager
    {
    }
}
