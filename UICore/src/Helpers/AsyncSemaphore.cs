using System.Threading;
using System.Threading.Tasks;

namespace UI.Core.Helpers
{
    /// <summary>
    /// Lets one holder at a time in; the others wait without blocking a thread.
    /// </summary>
    public sealed class AsyncSemaphore
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public Task WaitAsync(CancellationToken cancellationToken) => _semaphore.WaitAsync(cancellationToken);

        public void Release() => _semaphore.Release();
    }
}
