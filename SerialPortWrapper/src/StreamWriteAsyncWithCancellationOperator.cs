/*
 * Wraps the stream's BeginWrite and EndWrite in a Task that a CancellationToken can end. It works
 * like the read operator: the completion callback and the cancel callback race to set one
 * TaskCompletionSource, and a cancel leaves the write itself running.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable CA1506 

namespace SerialPortWrapper
{
    internal static class StreamWriteAsyncWithCancellationOperator
    {
        public static Task WriteAsyncWithCancellation(
            this Stream stream,
            byte[] array, int offset, int count,
            CancellationToken cancellationToken)
        {
            var state = new State(stream, cancellationToken);

            stream.BeginWrite(array, offset, count, x => ((State)x.AsyncState).Complete(x), state);

            return state.Task;
        }

        private sealed class State
        {
            private readonly Stream _stream;
            /// <summary>
            /// A TaskCompletionSource of byte stands in for one without a result; it is exposed
            /// only as a plain Task.
            /// </summary>
            private readonly TaskCompletionSource<byte> _completion;
            private CancellationTokenRegistration _registration;

            public State(Stream stream, CancellationToken cancellationToken)
            {
                _stream = stream;
                _completion = new TaskCompletionSource<byte>();
                _registration = cancellationToken.CanBeCanceled
                    ? cancellationToken.Register(x => ((State)x).Cancel(), this, false)
                    : default;
            }

            public Task Task => _completion.Task;

            private void Cancel()
            {
                // Cancelling marks the task cancelled at once; a later EndWrite result or error is
                // ignored.
                _completion.TrySetCanceled();
                _registration.Dispose();
            }

            public void Complete(IAsyncResult asyncResult)
            {
                try
                {
                    _stream.EndWrite(asyncResult);

                    // The value 0 is never read; it only moves the task to completed.
                    _completion.TrySetResult(0);
                }
                catch (Exception e)
                {
                    _completion.TrySetException(e);
                }

                _registration.Dispose();
            }
        }
    }
}
