using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using Raldalio.Application.DTOs.Maintenance;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Reading;

namespace Raldalio.Client;

/// <summary>
/// Turns requests that did not reach the server, gateway error pages, maintenance
/// refusals and timeouts into <see cref="ConnectivityException"/>s, and reports each
/// outcome to the connectivity observer. While the observer says the host is
/// unreachable, requests that need a connection fail fast without being sent.
///
/// <para>
/// The handler's one bit of cross-request state is the offline sitting, handed in
/// through <see cref="OfflineSittingLink"/>: while a sitting is on, requests are
/// answered from the downloaded copy or refused, per <see cref="OfflineSittingPhase"/>.
/// </para>
/// </summary>
public sealed class ConnectivityHandler : DelegatingHandler
{
    private readonly IConnectivityObserver? _observer;
    private readonly OfflineSittingLink? _offline;

    public ConnectivityHandler(IConnectivityObserver? observer = null, OfflineSittingLink? offline = null)
    {
        _observer = observer;
        _offline = offline;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                                                                 CancellationToken cancellationToken)
    {
        // Computed once, before any branch, so a fail-fast, a translated failure and the outcome
        // report all judge read or change by the same verdict.
        var read = SendRules.IsRead(request);

        // A null link, a null sitting and the Off phase all fall through to the live path.
        if (_offline?.Sitting is { Phase: not OfflineSittingPhase.Off } sitting)
            return await InSittingAsync(request, read, sitting, sitting.Phase, cancellationToken);

        return await SendLiveAsync(request, read, cancellationToken);
    }

    /// <summary>
    /// A request during a sitting: probes go to the server; while the copy is not open
    /// everything else is refused; the way back goes to the server; anything else is
    /// answered from the downloaded copy, or refused.
    /// </summary>
    private async Task<HttpResponseMessage> InSittingAsync(HttpRequestMessage request, bool read,
        IOfflineSitting sitting, OfflineSittingPhase phase, CancellationToken cancellationToken)
    {
        // Probes are tested before the copy's phase, so the host's state can still be learned
        // while the copy is closed.
        if (SendRules.IsProbe(request))
            return await SendLiveAsync(request, read, cancellationToken);

        if (!CopyIsOpen(phase))
            throw new ConnectivityException(ConnectivityKind.NeedsConnection, read);

        // The way back is checked only after the copy is known open; in a closed phase it is
        // refused like everything else.
        if (SendRules.IsWayBack(request))
            return await SendLiveAsync(request, read, cancellationToken);

        // A copy that declines to answer leads to the same refusal as a closed copy, never to a
        // live send.
        if (_offline?.Answers is { } answers && TryCopy(answers, request, cancellationToken, out var answer))
            return await FromCopyAsync(request, read, sitting, answer, cancellationToken);

        throw new ConnectivityException(ConnectivityKind.NeedsConnection, read);
    }

    /// <summary>
    /// Hands the caller's token to the copy through the request's options, so a request
    /// that gives up is seen by the copy too, then asks the copy for an answer.
    /// </summary>
    private static bool TryCopy(IOfflineAnswers answers, HttpRequestMessage request,
                                CancellationToken cancellationToken, [NotNullWhen(true)] out Task<HttpResponseMessage>? answer)
    {
        // Set before asking, so the copy finds the token even when TryAnswer starts work
        // synchronously.
        request.Options.Set(OfflineSittingLink.AnswerCancellation, cancellationToken);
        try
        {
            return answers.TryAnswer(request, out answer);
        }
        catch (Exception ex) when (ex is not ApiException and not OperationCanceledException)
        {
            // A copy that cannot say whether it answers must refuse: the request is
            // already handed over.
            throw CopyUnreadableException.Fault(ex);
        }
    }

    /// <summary>
    /// Waits for the copy's answer. If the copy closed while the request was answered,
    /// the answer is dropped and the request refused.
    /// </summary>
    private static async Task<HttpResponseMessage> FromCopyAsync(HttpRequestMessage request, bool read,
        IOfflineSitting sitting, Task<HttpResponseMessage> answer, CancellationToken cancellationToken)
    {
        try
        {
            // The phase is read again after the wait because the copy may have closed while this
            // answer was produced.
            var response = await answer.WaitAsync(cancellationToken);
            if (CopyIsOpen(sitting.Phase))
                return response;

            // The dropped response is disposed here because no caller will ever receive it.
            response.Dispose();
            throw new ConnectivityException(ConnectivityKind.NeedsConnection, read);
        }
        catch (OperationCanceledException cancelled)
        {
            // WaitAsync stops only the waiting, not the answer task, so a late response or fault
            // still has to be released.
            LetGo(answer);

            // A deliberate stop by the caller cancels as any request would; a budget running
            // out is reported as the copy timing out.
            if (CallerCancelled(request, cancellationToken))
                throw;

            throw CopyUnreadableException.TimedOut(cancelled);
        }
    }

    /// <summary>
    /// Drops an answer nobody waits for any more: a response it still produces is
    /// disposed, and its exception is observed so it does not surface as an
    /// unobserved-task event.
    /// </summary>
    private static void LetGo(Task<HttpResponseMessage> answer) =>
        answer.ContinueWith(static ended =>
        {
            try
            {
                if (ended.IsFaulted)
                    _ = ended.Exception;
                else if (ended.IsCompletedSuccessfully)
                    ended.Result.Dispose();
            }
            catch
            {
            }
        }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

    /// <summary>
    /// Whether the caller cancelled: its own token when the request carries one,
    /// the pipeline token otherwise.
    /// </summary>
    private static bool CallerCancelled(HttpRequestMessage request, CancellationToken cancellationToken) =>
        request.Options.TryGetValue(HttpConfig.CallerCancellationOption, out var caller)
            ? caller.IsCancellationRequested
            : cancellationToken.IsCancellationRequested;

    /// <summary>Whether the copy answers requests in that phase.</summary>
    private static bool CopyIsOpen(OfflineSittingPhase phase) =>
        phase is OfflineSittingPhase.Open or OfflineSittingPhase.ReturnOffered;

    /// <summary>
    /// The transport for everything outside a sitting: one send, with its outcome
    /// reported and its failures translated into <see cref="ConnectivityException"/>.
    /// Nothing here retries.
    /// </summary>
    private async Task<HttpResponseMessage> SendLiveAsync(HttpRequestMessage request, bool read,
                                                          CancellationToken cancellationToken)
    {
        // While the host is marked unreachable, only requests that may go without a
        // connection are sent; a maintenance status check also goes once a maintenance
        // window has been announced. Everything else fails fast, never sent.
        if (_observer is { FailsFast: true } && !SendRules.MaySendWhileNotConnected(request)
            && !(SendRules.IsMaintenanceStatus(request) && _observer.HardWindowSaid))
        {
            // Built once so the same instance is reported and thrown.
            var failFast = new ConnectivityException(ConnectivityKind.NotSent, read);
            Report(request, RequestEnding.FailedFast, failure: failFast);
            throw failFast;
        }

        var response = await TranslateAsync(request, read, cancellationToken);
        // Gateway pages, maintenance refusals and body read failures never reach this line; each
        // reports itself through Failed or Notify.
        Report(request, RequestEnding.Answered, statusCode: (int)response.StatusCode);
        return response;
    }

    private async Task<HttpResponseMessage> TranslateAsync(HttpRequestMessage request, bool read,
                                                           CancellationToken cancellationToken)
    {
        HttpResponseMessage response;

        try
        {
            response = await base.SendAsync(request, cancellationToken);
        }
        catch (Polly.CircuitBreaker.BrokenCircuitException broken)
        {
            // A request that never left the machine.
            throw Failed(request, RequestEnding.CircuitOpen,
                new ConnectivityException(ConnectivityKind.NotSent, read, broken));
        }
        catch (HttpRequestException ex)
        {
            // A read is always NotSent because it can be repeated; a change is NotSent only when
            // the connection never opened.
            var never = SendRules.NeverSent(ex);
            throw Failed(request, RequestEnding.TransportFailed,
                new ConnectivityException(read || never ? ConnectivityKind.NotSent : ConnectivityKind.OutcomeUnknown,
                                          read, ex), neverSent: never);
        }
        catch (OperationCanceledException ex) when (RanOutOfTime(request))
        {
            throw Failed(request, RequestEnding.TimedOut, OutOfTime(read, ex));
        }

        if (IsGatewayPage(response))
        {
            // A 503 gateway page counts as never run even for a change; other 5xx pages for a
            // change may have run.
            var kind = read || response.StatusCode == HttpStatusCode.ServiceUnavailable
                     ? ConnectivityKind.NotSent
                     : ConnectivityKind.OutcomeUnknown;
            // Captured before Dispose so the report still carries the status code.
            var code = (int)response.StatusCode;
            response.Dispose();
            throw Failed(request, RequestEnding.GatewayPage,
                new ConnectivityException(kind, read), statusCode: code);
        }

        // Checked before the body is read: a maintenance refusal is reported with the
        // time the window ends.
        if (MaintenanceRefusal.IsRefusal(response))
        {
            // Read before Dispose, which releases the response's headers and content.
            var ends = MaintenanceRefusal.UntilOf(response);
            var code = (int)response.StatusCode;
            response.Dispose();

            var refusal = ConnectivityException.ForMaintenance(read, ends);
            // A maintenance refusal goes through Notify rather than Report so the window's end
            // rides on the outcome.
            if (_observer is not null && !SendRules.IsProbe(request))
                Notify(o => o.Observe(RequestOutcome.Maintenance(request, ends, refusal, code)));
            throw refusal;
        }

        // Buffering makes a later read of the content come from memory, so a transport failure can
        // only appear inside this handler.
        try
        {
            // Read the body here: if the transport dies on it, this is the last
            // place the request is still the request under this try.
            await response.Content.LoadIntoBufferAsync(cancellationToken);
        }
        catch (HttpRequestException ex)
        {
            response.Dispose();
            throw Failed(request, RequestEnding.TransportFailed,
                new ConnectivityException(read ? ConnectivityKind.NotSent : ConnectivityKind.OutcomeUnknown, read, ex));
        }
        catch (OperationCanceledException ex) when (RanOutOfTime(request))
        {
            // Reading the body is where a byte that never arrives bites; the clock that
            // ran out belongs to this same attempt, so the same verdict applies.
            response.Dispose();
            throw Failed(request, RequestEnding.TimedOut, OutOfTime(read, ex));
        }

        return response;
    }

    /// <summary>Reports the failure and returns it for the caller to throw.</summary>
    private ConnectivityException Failed(HttpRequestMessage request, RequestEnding ending,
        ConnectivityException failure, int? statusCode = null, bool neverSent = false)
    {
        // Reported before the caller throws, so the observer sees the failure even if the throw is
        // caught higher up.
        Report(request, ending, failure, statusCode, neverSent);
        return failure;
    }

    /// <summary>
    /// Reports one outcome to the observer — none for a probe, and a no-op without observer.
    /// </summary>
    private void Report(HttpRequestMessage request, RequestEnding ending,
                        ConnectivityException? failure = null, int? statusCode = null,
                        bool neverSent = false)
    {
        if (_observer is null || SendRules.IsProbe(request))
            return;

        Notify(o => o.Observe(RequestOutcome.From(request, ending, statusCode, failure, neverSent)));
    }

    /// <summary>
    /// Says one thing to the observer — none without one.
    /// The accounting never changes what the request does: whatever it
    /// throws is swallowed.
    /// </summary>
    private void Notify(Action<IConnectivityObserver> tell)
    {
        // Checked here as well as in Report because the maintenance path calls Notify directly.
        if (_observer is null)
            return;

        try
        {
            tell(_observer);
        }
        catch
        {
        }
    }

    /// <summary>Whether a cancellation came from the request's time limit rather than from the caller.</summary>
    private static bool RanOutOfTime(HttpRequestMessage request) =>
        request.Options.TryGetValue(HttpConfig.CallerCancellationOption, out var caller) && !caller.IsCancellationRequested;

    /// <summary>
    /// The request's time limit running out, reported as a timeout: a
    /// <see cref="TaskCanceledException"/> wrapping a <see cref="TimeoutException"/>.
    /// </summary>
    private static ConnectivityException OutOfTime(bool read, OperationCanceledException ex) =>
        new(read ? ConnectivityKind.NotSent : ConnectivityKind.OutcomeUnknown, read,
            new TaskCanceledException("Raldalio did not answer within the request's time limit.",
                new TimeoutException(ex.Message, ex)),
            true);

    /// <summary>
    /// Any status of 500 or above that is not JSON counts as a gateway page, on the view that the
    /// server's own errors are JSON. A missing content type counts as a page.
    /// </summary>
    public static bool IsGatewayPage(HttpResponseMessage response)
    {
        if ((int)response.StatusCode < 500)
            return false;

        var contentType = response.Content.Headers.ContentType?.MediaType;
        // Any media type containing json matches, for example application/problem+json.
        return contentType is null || !contentType.Contains("json", StringComparison.OrdinalIgnoreCase);
    }
}
