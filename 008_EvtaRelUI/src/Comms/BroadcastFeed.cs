using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;

namespace EvtaRel.UI.Comms;

/// <summary>
/// The broadcasts that are showing, held in one place so that every part of
/// the page that shows them answers with the same list and the same hidden
/// ones.
/// </summary>
public sealed class BroadcastFeed
{
    /// <summary>
    /// Newer than this and it is trusted as it is: the list is not asked for
    /// again unless the load is forced.
    /// </summary>
    private static readonly TimeSpan Fresh = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Every message, not the hidden ones filtered out.
    /// </summary>
    public IReadOnlyList<CommsShowingBroadcastDto> Items { get; private set; }
        = Array.Empty<CommsShowingBroadcastDto>();

    /// <summary>
    /// A new list every read, so callers can hold it while the hidden set changes.
    /// </summary>
    public IReadOnlyList<CommsShowingBroadcastDto> Shown
        => Items.Where(b => !_hidden.Contains(b.Id)).ToList();

    private readonly HashSet<int> _hidden = new();
    /// <summary>
    /// The minimum value makes the first load always ask for the list.
    /// </summary>
    private DateTime _readAt = DateTime.MinValue;

    /// <summary>
    /// How many pages showing the feed are open. A count, so that one of
    /// them leaving does not clear another.
    /// </summary>
    private int _onPage;
    public bool OnPage => _onPage > 0;

    public event Action? Changed;

    /// <summary>
    /// A failed load empties the list but leaves the time it was read alone, so the next call tries
    /// again instead of trusting the empty list.
    /// </summary>
    public async Task LoadAsync(IRaldalioApiClient api, bool force = false)
    {
        if (!force && DateTime.UtcNow - _readAt < Fresh)
        {
            return;
        }
        try
        {
            Items = await api.ListShowingBroadcastsAsync();
            _readAt = DateTime.UtcNow;
        }
        catch
        {
            Items = Array.Empty<CommsShowingBroadcastDto>();
        }
        Changed?.Invoke();
    }

    /// <summary>Null when it was confirmed; otherwise why not, with the list
    /// left as it was.</summary>
    public async Task<string?> ConfirmAsync(IRaldalioApiClient api, int id)
    {
        try
        {
            var done = await api.ConfirmBroadcastAsync(id);
            if (!done.Ok)
            {
                return done.Problem;
            }
            // Only the confirmed one is dropped; the list is not asked for again.
            Items = Items.Where(b => b.Id != id).ToList();
            Changed?.Invoke();
            return null;
        }
        catch (Exception ex)
        {
            return ex.ToUserMessage();
        }
    }

    public void Hide(int id)
    {
        _hidden.Add(id);
        Changed?.Invoke();
    }

    public void PageShows(bool showing)
    {
        // Kept from going below zero, so an extra leave cannot hide the feed from a later page.
        _onPage = Math.Max(0, _onPage + (showing ? 1 : -1));
        Changed?.Invoke();
    }

    /// <summary>Forgets the list, the hidden ones and when it was read.</summary>
    public void Clear()
    {
        Items = Array.Empty<CommsShowingBroadcastDto>();
        _hidden.Clear();
        _readAt = DateTime.MinValue;
        Changed?.Invoke();
    }
}
