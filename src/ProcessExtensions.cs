using System.Diagnostics;
using System.Runtime.ExceptionServices;
using Privobex.Diagnostics;

namespace Privobex;

/// <summary>
/// Contains extension methods for the <see cref="Process"/> class.
/// </summary>
public static class ProcessExtensions
{
    /// <summary>
    /// Asynchronously waits for a process and its output and error streams to exit safely, ensuring any remaining output is read before the process exits.
    /// </summary>
    /// <remarks>This method monitors both the standard output and error streams of the specified process until the process exits. When the process exits, it allows up to 250 milliseconds for any remaining output to be read. This helps ensure that all buffered output is processed before the method completes.</remarks>
    /// <param name="process">The process to wait for. Must not be null.</param>
    /// <param name="outputReceived">A delegate that is called when output is received from the process. Cannot be null.</param>
    /// <param name="errorReceived">An action to be invoked when an error is received from the process. Cannot be null.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation while waiting for the process to exit.</param>
    /// <returns>A task that represents the asynchronous operation. The task completes when the process has exited and all output and error streams have been processed.</returns>
    /// <exception cref="ArgumentNullException">Thrown if process, outputReceived, or errorReceived is null.</exception>
    public static async Task SafeWaitForExitAsync(this Process process, Action<string> outputReceived, Action<string> errorReceived, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(process);
        ArgumentNullException.ThrowIfNull(outputReceived);
        ArgumentNullException.ThrowIfNull(errorReceived);

        // A separate source, so the grace period can cancel the readers without cancelling the
        // caller's token.
        using var cts = new CancellationTokenSource();

        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, cancellationToken);

        // Both readers start before the wait so neither pipe fills up and blocks the child while
        // it runs.
        var readOutput = ReadAsync(process.StandardOutput, outputReceived, linked.Token);
        var readError = ReadAsync(process.StandardError, errorReceived, linked.Token);

        // Only the caller's token is observed here; the readers go on draining after the process
        // exits.
        await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);

        // If both readers have already reached end of stream, nothing needs cancelling. Otherwise
        // they get 250 ms to drain and are then cancelled.
        if (!(readOutput.IsCompleted && readError.IsCompleted))
            cts.CancelAfter(250);

        await Task.WhenAll(readOutput, readError).ConfigureAwait(false);


        static async Task ReadAsync(TextReader input, Action<string> handler, CancellationToken cancellationToken)
        {
            // A handler's first exception is kept and thrown once the stream is read to its end,
            // so the pipe goes on draining and the child can exit.
            ExceptionDispatchInfo? handlerFailure = null;
            // Every exception of the reading itself is swallowed, including the grace-period
            // cancellation, so the WhenAll above completes normally.
            try
            {
                // A null line means end of stream, which ends the loop.
                while (await input.ReadLineAsync(cancellationToken).ConfigureAwait(false) is { } line)
                {
                    try
                    {
                        handler(line);
                    }
                    catch (Exception ex)
                    {
                        handlerFailure ??= ExceptionDispatchInfo.Capture(ex);
                    }
                }
            }
            catch
            {
            }
            handlerFailure?.Throw();
        }
    }

    
}
