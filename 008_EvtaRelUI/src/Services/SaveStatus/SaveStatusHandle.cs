namespace EvtaRel.UI.Services.SaveStatus;

using System.Threading.Tasks;

/// <summary>
/// One save's hold on the state: ending it ends this save, so a save that comes back late
/// cannot say for the one after it.
/// </summary>
public sealed class SaveStatusHandle : IDisposable
{
    /// <summary>What a host that registered nothing is handed, so a reporter needs no special case.</summary>
    public static readonly SaveStatusHandle Inert = new(null, 0);

    private readonly SaveStatusState? _state;
    private readonly int _generation;
    /// <summary>
    /// Set by the first ending, so every later ending or Dispose is a no-op; with generations, each
    /// save ends exactly once.
    /// </summary>
    private bool _ended;

    internal SaveStatusHandle(SaveStatusState? state, int generation)
    {
        _state = state;
        _generation = generation;
    }

    /// <summary>Names what is happening now, for a save whose own steps are what the person reads.</summary>
    public void Step(string step) => _state?.Step(_generation, step);

    /// <summary>The record took.</summary>
    public Task SucceededAsync()
    {
        if (_ended || _state is null)
        {
            return Task.CompletedTask;
        }

        // Marked ended before the await begins, so a second call during the Saved hold does
        // nothing.
        _ended = true;
        return _state.SucceededAsync(_generation);
    }

    /// <summary>The record did not take, so the screen stays where it is.</summary>
    public Task FailedAsync(string reason)
    {
        if (_ended || _state is null)
        {
            return Task.CompletedTask;
        }

        _ended = true;
        return _state.FailedAsync(_generation, reason);
    }

    /// <summary>
    /// The record's outcome is known not to be success, but the work may have landed; the bar words
    /// this "Not confirmed" rather than "couldn't be saved".
    /// </summary>
    public Task NotConfirmedAsync(string reason)
    {
        if (_ended || _state is null)
        {
            return Task.CompletedTask;
        }

        _ended = true;
        return _state.FailedAsync(_generation, reason, notConfirmed: true);
    }

    /// <summary>
    /// The failure path for a save whose result may have landed server-side: "Not confirmed" when the
    /// work may have landed and <paramref name="screensOn"/> is true, otherwise a plain failure.
    /// </summary>
    public Task FailedOrNotConfirmedAsync(string reason, bool mayHaveLanded, bool screensOn)
    {
        // Plain failure unless both hold; Not confirmed needs the work possibly landed and the
        // switch on.
        if (!mayHaveLanded || !screensOn)
        {
            return FailedAsync(reason);
        }

        return NotConfirmedAsync(reason);
    }

    /// <summary>The panel had nothing to ask about, so the save was kept.</summary>
    public Task KeptAsync()
    {
        if (_ended || _state is null)
        {
            return Task.CompletedTask;
        }

        _ended = true;
        return _state.HeldAsync(_generation, SaveStatusPhase.Kept, null, null);
    }

    /// <summary>The panel's answer was to give up, so the person is held until it is settled.</summary>
    public Task NotKeptAsync(string why, string copyText)
    {
        if (_ended || _state is null)
        {
            return Task.CompletedTask;
        }

        _ended = true;
        return _state.HeldAsync(_generation, SaveStatusPhase.NotKept, why, copyText);
    }

    /// <summary>Lets the save go without deciding anything about it, so a changed idea leaves no answer behind.</summary>
    public void Dispose()
    {
        if (_ended || _state is null)
        {
            return;
        }

        _ended = true;
        // Cancel leaves a Failed save in place, so disposing after a failure keeps the message on
        // screen.
        _state.Cancel(_generation);
    }
}
