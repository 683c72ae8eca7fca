using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands
{
    /// <summary>
    /// A command sent as ASCII text that ends with a carriage return.
    /// </summary>
    public abstract class TextCommand : ICommand
    {
        protected TextCommand(string text)
        {
            Bytes = Encoding.ASCII.GetBytes(text + Constants.Cr);
        }

        public byte[] Bytes { get; }
    }
}
