using System;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using NLog;

namespace UI.Core.Helpers
{
    public static class ResultTimeoutExtension
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs the read with a token that the timeout (in milliseconds) or the caller's token
        /// cancels. The token is cancelled once the read returns too, so that a read it left
        /// pending on the port cannot take the next reply.
        /// </summary>
        public static async Task<Maybe<T>> ExecuteWithTimeout<T>(Func<CancellationToken, Task<Maybe<T>>> func, int timeout, string timeoutMessage, CancellationToken cancellationToken) where T : class
        {
            using (var source = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                source.CancelAfter(timeout);
                try
                {
                    var result = await func(source.Token).ConfigureAwait(false);
                    if (source.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
                        Log.Error(timeoutMessage);

                    return result;
                }
                finally
                {
                    source.Cancel();
                }
            }
        }
    }
}
