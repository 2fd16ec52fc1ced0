using System.Security.Cryptography;

using EvtaRel.UI.Services.OfflineSignIn;

using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>
/// Bounds every call the vault makes on the device's TPM.
///
/// A call to the TPM can stall and never return. The gate lets only one call reach
/// the TPM at a time. It answers the caller as <c>Unavailable</c> once the limit
/// passes. A call abandoned at the limit keeps its place until it finally returns,
/// and whatever it answered is wiped at that point.
/// </summary>
internal sealed class TpmCallGate
{
    private readonly ILogger _logger;
    private readonly TimeSpan _limit;

    /// <summary>
    /// A call's state starts at Running and moves once, by compare-exchange, to Answered, Cancelled
    /// or Stalled; whichever side makes that move decides who wipes the answer.
    /// </summary>
    private const int Running = 0;
    private const int Answered = 1;
    private const int Cancelled = 2;
    private const int Stalled = 3;

    private readonly SemaphoreSlim _oneAtATime = new(1, 1);
    /// <summary>
    /// Counts calls abandoned at the limit whose work has not returned yet; while it is above zero
    /// every new call is refused at once.
    /// </summary>
    private int _stalledCalls;

    public TpmCallGate(ILogger logger, TimeSpan limit)
    {
        _logger = logger;
        _limit = limit;
    }

    /// <summary>
    /// Whether a call abandoned at the limit is still waiting on the TPM.
    /// </summary>
    public bool IsStalled => Volatile.Read(ref _stalledCalls) > 0;

    /// <summary>
    /// Takes the place, runs the work and answers within the limit. The place is
    /// released when the work returns.
    /// </summary>
    public async Task<VaultResult> RunAsync(
        string operation, Func<VaultResult> work, byte[]? secret, CancellationToken cancellationToken)
    {
        Call call;
        bool handedOver = false;
        try
        {
            // A stalled call still holds the place, so waiting for it would only use up the limit
            // again.
            if (IsStalled)
            {
                _logger.LogWarning(
                    "The TPM vault did not {Operation}: an earlier call is still waiting on the TPM",
                    operation);
                return VaultResult.Fail(VaultError.Unavailable);
            }

            // Waiting for the place counts against the same limit as the call itself.
            if (!await _oneAtATime.WaitAsync(_limit, cancellationToken).ConfigureAwait(false))
            {
                _logger.LogWarning(
                    "The TPM vault gave up waiting for the TPM to {Operation} after {Limit}",
                    operation, _limit);
                return VaultResult.Fail(VaultError.Unavailable);
            }

            call = new Call();

            // The work runs on the thread pool so that a TPM call that never returns does not keep
            // the caller from being answered.
            Task<VaultResult> running = Task.Run(() => Work(operation, work, secret, call));

            // From here on the work wipes the secret and releases the place.
            handedOver = true;

            return await AnswerOf(operation, running, call, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // The work never started, so the secret is wiped here.
            if (!handedOver && secret != null)
            {
                CryptographicOperations.ZeroMemory(secret);
            }
        }
    }

    /// <summary>
    /// Runs the work. It always wipes the secret and releases the place, and it wipes
    /// the answer when no caller is waiting for it any more.
    /// </summary>
    private VaultResult Work(string operation, Func<VaultResult> work, byte[]? secret, Call call)
    {
        // Stays Unavailable when the work throws, so the caller never receives an exception from
        // the TPM.
        VaultResult answer = VaultResult.Fail(VaultError.Unavailable);

        try
        {
            answer = work();
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "The TPM vault could not {Operation}", operation);
        }

        finally
        {
            if (secret != null)
            {
                CryptographicOperations.ZeroMemory(secret);
            }

            // Answered is written unconditionally, so a late compare-exchange from the caller sees
            // that the answer already exists and takes it instead of abandoning it.
            int outcome = Interlocked.Exchange(ref call.State, Answered);

            // The caller stopped waiting (timed out or cancelled): nobody receives this answer.
            if (outcome is Cancelled or Stalled)
            {
                Wipe(answer);
            }

            // The count drops before the place is released, so a caller that gets the place next
            // is not refused as stalled.
            if (outcome == Stalled)
            {
                Interlocked.Decrement(ref _stalledCalls);
            }

            // This is the only release of a place taken in RunAsync; a call that never returns
            // keeps the place for good.
            _oneAtATime.Release();

            if (outcome == Stalled)
            {
                _logger.LogInformation(
                    "A TPM call abandoned at the limit has returned ({Operation})", operation);
            }
        }

        return answer;
    }

    /// <summary>
    /// Waits for the work within the limit and settles, once, who owns its answer.
    /// </summary>
    private async Task<VaultResult> AnswerOf(
        string operation, Task<VaultResult> running, Call call, CancellationToken cancellationToken)
    {
        try
        {
            return await running.WaitAsync(_limit, cancellationToken).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            // This fails only when the work has already set Answered, and in that case the answer
            // belongs to the caller.
            if (Interlocked.CompareExchange(ref call.State, Stalled, Running) != Running)
            {
                // The answer arrived just as the limit passed.
                return await running.ConfigureAwait(false);
            }

            // Counted only after the state is Stalled, and the work removes it once it returns.
            Interlocked.Increment(ref _stalledCalls);

            _logger.LogWarning(
                "The TPM vault gave up waiting to {Operation} after {Limit}",
                operation, _limit);

            return VaultResult.Fail(VaultError.Unavailable);
        }
        catch (OperationCanceledException)
        {
            // When the work has already answered, the answer is wiped here; otherwise
            // the work wipes it when it returns.
            if (Interlocked.CompareExchange(ref call.State, Cancelled, Running) != Running)
            {
                // Here the caller has been cancelled but the answer already exists, so the work
                // will not wipe it and the caller must.
                Wipe(await running.ConfigureAwait(false));
            }

            throw;
        }
    }

    /// <summary>
    /// Zeroes the decrypted material an answer carries, if any.
    /// </summary>
    private static void Wipe(VaultResult answer)
    {
        // Only answers of type VaultResult<byte[]> hold material; other answers have nothing to
        // wipe.
        if (answer is VaultResult<byte[]> { Value: { } material })
        {
            CryptographicOperations.ZeroMemory(material);
        }
    }

    private sealed class Call
    {
        public int State;
    }
}
