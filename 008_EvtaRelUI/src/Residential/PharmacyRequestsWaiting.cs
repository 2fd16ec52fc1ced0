using Raldalio.Client;

namespace EvtaRel.UI.Residential;

/// <summary>
/// The count of requests waiting at the pharmacy — held once for the whole centre so the
/// side navigation, the Today header and a house Overview all carry the same figure: a
/// draft is the nurse's own, but "waiting" is the centre's, and a per-component fetch
/// would leave three badges disagreeing with one another. Null until the first read
/// lands — and while none might exist.
/// </summary>
public sealed class PharmacyRequestsWaiting
{
    public int? Count { get; private set; }

    /// <summary>True once a read has tried — the header holds the chip through a load, however
    /// late it lands, rather than flickering as the read goes by.</summary>
    public bool Counted { get; private set; }
    public event Action? Changed;

    /// <summary>
    /// Equal values return before raising Changed, so a re-read that brings the same figure causes
    /// no re-render of the three badges.
    /// </summary>
    public void Set(int? count)
    {
        if (Count == count) return;
        Count = count;
        Changed?.Invoke();
    }

    /// <summary>New data: a request may have landed or been written against — the next page
    /// that wants the count counts afresh.</summary>
    public void Clear() { Counted = false; Set(null); }

    /// <summary>Count afresh. A failed read leaves the badge empty — navigation never raises
    /// an error — unless standsThroughOutage asks a lost connection to keep the last count.</summary>
    public async Task RefreshAsync(IRaldalioApiClient api, bool standsThroughOutage = false)
    {
        // Set before the await, so Counted is true even while the read is in flight and after it
        // fails.
        Counted = true;
        // Any failure but a kept-through outage falls to the bare catch and empties the badge
        // rather than letting navigation throw.
        try { Set(await api.GetPharmacyRequestsWaitingAsync()); }
        catch (ConnectivityException) when (standsThroughOutage) { }
        catch { Set(null); }
    }
}
