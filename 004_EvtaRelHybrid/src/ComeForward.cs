using System.IO.Pipes;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using PipeOptions = System.IO.Pipes.PipeOptions;

namespace EvtaRel.Hybrid;

/// <summary>
/// Asks an instance that is already running in this session to come forward, so that a
/// second start answers with the existing window. The request is one byte on a named pipe
/// of the current user; the running instance answers with one byte telling whether it
/// came forward. Before asking, the requester allows the running instance to take the
/// foreground.
/// </summary>
public static class ComeForward {
    internal const byte Request = 1;
    internal const byte CameForward = 1;
    internal const byte CannotNow = 0;

    public static readonly TimeSpan ConnectLimit = TimeSpan.FromSeconds(1);
    public static readonly TimeSpan AnswerLimit = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Run on the thread pool so blocking on the result cannot deadlock on a caller's
    /// synchronization context.
    /// </summary>
    public static bool Ask(string pipeName) => Task.Run(() => AskAsync(pipeName, ConnectLimit, AnswerLimit)).GetAwaiter().GetResult();

    internal static async Task<bool> AskAsync(string pipeName, TimeSpan connectLimit, TimeSpan answerLimit) {
        try {
            using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
            await pipe.ConnectAsync((int)connectLimit.TotalMilliseconds).ConfigureAwait(false);
            // The permission must be given before the request is sent, or the running instance may
            // be refused the foreground when it activates.
            if (GetNamedPipeServerProcessId(pipe.SafePipeHandle, out var instance)) {
                // Lets the running instance take the foreground when it activates its window.
                AllowSetForegroundWindow((int)instance);
            }
            using var limit = new CancellationTokenSource(answerLimit);
            await pipe.WriteAsync(new[] { Request }, limit.Token).ConfigureAwait(false);
            await pipe.FlushAsync(limit.Token).ConfigureAwait(false);
            var answer = new byte[1];
            // Anything but exactly one CameForward byte, a timeout or a closed pipe counts as not
            // brought forward.
            return await pipe.ReadAsync(answer, limit.Token).ConfigureAwait(false) == 1 && answer[0] == CameForward;
        }
        catch (Exception) {
            // No running instance, a refused connection or a timeout all answer false, letting the
            // caller decide to start normally.
            return false;
        }
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetNamedPipeServerProcessId(SafePipeHandle pipe, out uint serverProcessId);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool AllowSetForegroundWindow(int processId);
}

/// <summary>
/// The running instance's end of the request above: one connection at a time, each on its
/// own pipe which is closed once the answer has been read. Dispose stops the listener
/// together with a pending wait.
/// </summary>
public sealed class ComeForwardListener : IDisposable {
    private readonly string _pipeName;
    private readonly Func<bool> _comeForward;
    private readonly CancellationTokenSource _stop = new();

    private ComeForwardListener(string pipeName, Func<bool> comeForward) {
        _pipeName = pipeName;
        _comeForward = comeForward;
    }

    public static ComeForwardListener Start(string pipeName, Func<bool> comeForward) {
        var listener = new ComeForwardListener(pipeName, comeForward);
        _ = Task.Run(() => listener.ListenAsync(listener._stop.Token));
        return listener;
    }

    private async Task ListenAsync(CancellationToken stop) {
        while (!stop.IsCancellationRequested) {
            try {
                // One server instance per iteration: at most one requester is served at a time,
                // and the pipe is rebuilt for the next.
                using var server = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync(stop).ConfigureAwait(false);
                using var exchange = CancellationTokenSource.CreateLinkedTokenSource(stop);
                exchange.CancelAfter(ComeForward.AnswerLimit);
                var request = new byte[1];
                // A wrong or missing byte ends the exchange without an answer; the requester then
                // reads nothing and takes it as a refusal.
                if (await server.ReadAsync(request, exchange.Token).ConfigureAwait(false) != 1 || request[0] != ComeForward.Request) {
                    continue;
                }
                // Once stopping has begun the window is not touched and CannotNow is sent.
                var back = !stop.IsCancellationRequested && Safely(_comeForward);
                await server.WriteAsync(new[] { back ? ComeForward.CameForward : ComeForward.CannotNow }, exchange.Token).ConfigureAwait(false);
                await server.FlushAsync(exchange.Token).ConfigureAwait(false);
                // Flush only hands the answer to the system: closing before the
                // requester has read it would turn the answer into a refusal.
                server.WaitForPipeDrain();
            }
            catch (OperationCanceledException) when (stop.IsCancellationRequested) {
                // Cancellation is the only way out of the loop; other errors keep the listener
                // alive.
                break;
            }
            catch (Exception) {
                // One broken exchange or a pipe that could not be opened is not the end of
                // the listener: it keeps offering the pipe, with a second's pause so a
                // permanent failure does not turn the loop into a spin.
                try {
                    await Task.Delay(TimeSpan.FromSeconds(1), stop).ConfigureAwait(false);
                }
                catch (OperationCanceledException) {
                    break;
                }
            }
        }
    }

    private static bool Safely(Func<bool> comeForward) {
        try {
            return comeForward();
        }
        catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// The token source is not disposed here because the listening task may still read it.
    /// </summary>
    public void Dispose() => _stop.Cancel();
}
