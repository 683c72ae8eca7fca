using System;
using System.Threading;
using SerialPortWrapper;
using UI.Core.Helpers;

namespace UI.Core.Communication.ConnectionManagers
{
    /// <summary>
    /// Holds the link for one caller until disposed; disposing again releases nothing more.
    /// </summary>
    public sealed class LinkGuard : IDisposable
    {
        private AsyncSemaphore _semaphore;

        public LinkGuard(AsyncSemaphore semaphore, ILink link)
        {
            _semaphore = semaphore;
            Link = link;
        }

        public ILink Link { get; }

        public void Dispose()
        {
            Interlocked.Exchange(ref _semaphore, null)?.Release();
        }
    }
}
