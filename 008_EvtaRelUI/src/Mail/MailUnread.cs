using Raldalio.Client;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The count of threads holding something unread, held once for the session so the side
/// navigation, the bell and the mail centre carry the same figure. Null until the first read
/// lands.
/// </summary>
public sealed class MailUnread
{
    public int? Count { get; private set; }

    /// <summary>True once a read has tried.</summary>
    public bool Counted { get; private set; }
    public event Action? Changed;

    /// <summary>Equal values return before raising Changed.</summary>
    public void Set(int? count)
    {
        if (Count == count) return;
        Count = count;
        Changed?.Invoke();
    }

    /// <summary>Forget the figure: the next page that wants it counts afresh.</summary>
    public void Clear() { Counted = false; Set(null); }

    /// <summary>Count afresh. A failed read leaves the badge empty, unless standsThroughOutage
    /// asks a lost connection to keep the last count.</summary>
    public async Task RefreshAsync(IRaldalioApiClient api, bool standsThroughOutage = false)
    {
        Counted = true;
        try { Set(await api.GetMailUnreadCountAsync()); }
        catch (ConnectivityException) when (standsThroughOutage) { }
        catch { Set(null); }
    }
}
