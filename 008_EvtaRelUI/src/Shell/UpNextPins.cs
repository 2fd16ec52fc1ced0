using Raldalio.Client;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The signed-in caseworker's pinned work — the preview eye's other half. The shell fetches once
/// per sign-in and caches, so the chrome holds still for the whole session.
/// </summary>
public sealed class UpNextPins
{
    /// <summary>The pinned keys, in order. The empty state's prompt is the truth of this.</summary>
    public IReadOnlyList<string> Keys { get; private set; } = [];

    /// <summary>Still loading, or the read failed — in either, show nothing rather than a prompt that may not be true.</summary>
    public bool Available { get; private set; }

    /// <summary>Raised whenever the pins change.</summary>
    public event Action? Changed;

    /// <summary>
    /// Answers from the cached keys even before loading finishes, when the list is empty.
    /// </summary>
    public bool IsPinned(string key) => Keys.Contains(key);

    /// <summary>Whether the eye is offered for this key: only once loaded, and only while it could toggle.</summary>
    public bool Offers(string key) => Available && UpNextRules.Offers(Keys, key);

    /// <summary>Loaded once per sign-in — the band must not render before its content arrives.</summary>
    public async Task LoadAsync(IRaldalioApiClient api, ScreenBundle? screen = null)
    {
        try
        {
            // A bundle that already carries pins saves a separate server call; otherwise fetch
            // directly.
            Keys = screen?.Has("pins") == true
                ? await screen.PinsAsync()
                : await api.GetUpNextPinsAsync();
            Available = true;
        }
        catch
        {
            // Any failure leaves the band hidden rather than showing an empty-list prompt.
            Keys = [];
            Available = false;
        }
        Changed?.Invoke();
    }

    /// <summary>Drop any held pins before this sign-in reads the wall: the previous session's list must not survive into it.</summary>
    public void Clear()
    {
        // Already cleared: skip the event so listeners don't repaint for nothing.
        if (!Available && Keys.Count == 0)
        {
            return;
        }
        Keys = [];
        Available = false;
        Changed?.Invoke();
    }

    /// <summary>The eye's tap. Optimistic: the chrome repaint is the whole feedback; a failed write snaps back.</summary>
    public Task<string?> ToggleAsync(IRaldalioApiClient api, string key) => SaveAsync(api, UpNextRules.Toggle(Keys, key));

    /// <summary>Unpin work that has come off the caseload. No-op without changes, like <see cref="ToggleAsync"/>.</summary>
    public async Task DropAsync(IRaldalioApiClient api, IReadOnlyCollection<string> done)
    {
        if (done.Count == 0)
        {
            return;
        }
        // Keys held now, not at resolve time, are filtered, so a pin added meanwhile survives.
        await SaveAsync(api, Keys.Where(k => !done.Contains(k)).ToList());
    }

    async Task<string?> SaveAsync(IRaldalioApiClient api, IReadOnlyList<string> next)
    {
        // Nothing is written before loading or for a no-op change, which also blocks saving over
        // an unread list.
        if (!Available || next.SequenceEqual(Keys))
        {
            return null;
        }
        var before = Keys;
        // Shown before the server answers; the server's returned list then replaces it.
        Keys = next;
        Changed?.Invoke();
        try
        {
            Keys = await api.SetUpNextPinsAsync(next);
            return null;
        }
        catch (Exception ex)
        {
            // Restores the list as it was before this tap; a save that overlapped may be
            // overwritten.
            Keys = before;
            return ex.ToUserMessage();
        }
        finally
        {
            // Repaints on both outcomes, after the optimistic repaint above.
            Changed?.Invoke();
        }
    }
}
