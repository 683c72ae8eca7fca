/*
 * Wraps the stream's BeginRead and EndRead in a Task that a CancellationToken can end. State holds
 * the TaskCompletionSource and the token registration: whichever comes first, the read's
 * completion callback or the token's cancel callback, sets the task, and the later call is ignored
 * because both use TrySet.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable CA1506 

namespace SerialPortWrapper
{
    internal static class StreamReadAsyncWithCancellationOperator
    {
        public static Task<int> ReadAsyncWithCancellation(
            this Stream stream,
            byte[] array, int offset, int count,
            CancellationToken cancellationToken)
        {
            var state = new State(stream, cancellationToken);

            stream.BeginRead(array, offset, count, x => ((State)x.AsyncState).Complete(x), state);

            return state.Task;
        }

        private sealed class State
        {
            private readonly Stream _stream;
            private readonly TaskCompletionSource<int> _completion;
            private CancellationTokenRegistration _registration;

            public State(Stream stream, CancellationToken cancellationToken)
            {
                _stream = stream;
                _completion = new TaskCompletionSource<int>();
                // An uncancellable token skips registration and keeps a default registration,
                // which Cancel and Complete dispose harmlessly.
                _registration = cancellationToken.CanBeCanceled
                    ? cancellationToken.Register(x => ((State)x).Cancel(), this, false)
                    : default;
            }

            public Task<int> Task => _completion.Task;

            private void Cancel()
            {
                // Only the task is cancelled; the underlying read keeps running, and its later
                // result is dropped by TrySetResult.
                _completion.TrySetCanceled();
                _registration.Dispose();
            }

            public void Complete(IAsyncResult asyncResult)
            {
                try
                {
                    // EndRead returns the byte count, or throws the read's error, which becomes
                    // the task's exception.
                    var delta = _stream.EndRead(asyncResult);
                    _completion.TrySetResult(delta);
                }
                catch (Exception e)
                {
                    _completion.TrySetException(e);
                }

                // The registration is released once the read ends, so a later cancellation no
                // longer calls back into this State.
                _registration.Dispose();
            }
        }
    }
}
