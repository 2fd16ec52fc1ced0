using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Owns both secrets once handed over; disposing wipes the PIN and, when present, the repeated
/// entry.
/// </summary>
public sealed class PinPromptAnswer : IDisposable
{
    public PinPromptAnswer(PinSecret pin, PinSecret? repeated = null)
    {
        Pin = pin;
        Repeated = repeated;
    }

    public PinSecret Pin { get; }
    public PinSecret? Repeated { get; }

    public void Dispose()
    {
        Pin.Dispose();
        Repeated?.Dispose();
    }
}

/// <summary>
/// Asks the person at the computer for a PIN, in a window of the host's own rather than the
/// page, so the page never holds the PIN. No answer means closed, cancelled or no route.
/// </summary>
public interface IPinPrompt
{
    /// <summary>Whether the host can show the prompt at all.</summary>
    bool IsAvailable { get; }

    Task<PinPromptAnswer?> AskAsync(PinPromptRequest request, CancellationToken cancellationToken = default);
}

// when there is no route to the holder - no window, nothing mounted - the prompt
// answers with nothing, and each caller says it out loud differently so it never
// reads as a deliberate No
public sealed class NoPinPrompt : IPinPrompt
{
    /// <summary>
    /// Never available, so callers can tell there is no route to the holder before asking.
    /// </summary>
    public bool IsAvailable => false;
    public Task<PinPromptAnswer?> AskAsync(PinPromptRequest request, CancellationToken cancellationToken = default)
        => Task.FromResult<PinPromptAnswer?>(null);
}
