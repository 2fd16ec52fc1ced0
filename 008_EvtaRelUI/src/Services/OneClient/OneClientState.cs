namespace EvtaRel.UI.Services.OneClient;

using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Auth;

/// <summary>
/// The One Client hold: while a client is held, navigation reaches only that client's own record,
/// the settings pages and, when switched on, the client's threads. It also carries the shift's offer
/// of several people while it is unanswered. Signing out ends the hold.
/// </summary>
public sealed class OneClientState
{
    public OneClientState(AuthFlow auth)
    {
        // Signing out is signing out: the hold ends with the session, whoever set it.
        auth.Cleared += Clear;
    }

    public int? ClientId { get; private set; }

    /// <summary>Whether a client is held now.</summary>
    public bool IsOn => ClientId is not null;

    /// <summary>
    /// The held client's name, kept so the banner can say who is One Client. <see cref="Hold"/> takes
    /// a name when one is known; a caller holding without a name still holds, and a held name is never
    /// wiped just because a name went missing.
    /// </summary>
    public string? ClientName { get; private set; }

    /// <summary>The held client's record tabs, as last set by the record's page.</summary>
    public IReadOnlyList<DsTabBar.Tab> Tabs { get; private set; } = [];

    /// <summary>The record tab the held client's page is on.</summary>
    public string? Tab { get; private set; }

    /// <summary>Whether the hold came from a started shift and has not been answered yet.</summary>
    public bool AskingToStay { get; private set; }

    /// <summary>The people the shift answered with while the offer is unanswered. The banner then
    /// asks which of them is present.</summary>
    public IReadOnlyList<OneClientMatchDto> Choices { get; private set; } = [];

    /// <summary>
    /// True only while the offer is unanswered; Answered and Clear both empty the choices.
    /// </summary>
    public bool Choosing => Choices.Count > 0;

    /// <summary>Whether the held client may also reach the threads route. Off until switched on,
    /// and reset by <see cref="Clear"/>.</summary>
    public bool Threads { get; private set; }

    /// <summary>Switches the held client's reach to the threads route on or off. No change is a no-op.</summary>
    public void KeepThreads(bool on)
    {
        if (Threads == on)
        {
            return;
        }

        Threads = on;
        Changed?.Invoke();
    }

    /// <summary>Raised when the held record or the offer changes, so the shell's banner
    /// appears or goes away.</summary>
    public event Action? Changed;

    /// <summary>
    /// Address of the held client's own record page, optionally landing on a given tab
    /// (<c>?tab=articles</c>).
    /// </summary>
    public string RecordAddress(string? tab = null) =>
        tab is null ? $"/people/{ClientId}" : $"/people/{ClientId}?tab={Uri.EscapeDataString(tab)}";

    /// <summary>Hold a client's record.</summary>
    /// <param name="name">The client's name, for the banner. A holder that has none still holds, and
    /// none wipes a held name with an empty one.</param>
    public void Hold(int clientId, string? name = null)
    {
        // Same client with no new name: no change, so nothing is raised.
        if (ClientId == clientId && (name is null || name == ClientName))
        {
            return;
        }

        if (ClientId != clientId)
        {
            // A different client does not keep the last one's tabs or name.
            Tabs = [];
            Tab = null;
            ClientName = null;
        }

        ClientId = clientId;
        if (name is not null)
        {
            ClientName = name;
        }

        Changed?.Invoke();
    }

    /// <summary>
    /// Holds the client a started shift signed in, drops any offer and marks the hold as still asking.
    /// </summary>
    public void HoldFromShift(int clientId, string name)
    {
        // HoldFromShift always raises Changed, even when Hold itself changed nothing, because the
        // offer or the asking mark may have changed.
        Choices = [];
        AskingToStay = true;
        Hold(clientId, name);
        Changed?.Invoke();
    }

    /// <summary>Hold the shift's several people out for the kiosk's answer.</summary>
    public void Offer(IReadOnlyList<OneClientMatchDto> choices)
    {
        Choices = choices;
        Changed?.Invoke();
    }

    /// <summary>The asking is over, whatever it answered with.</summary>
    public void Answered()
    {
        if (!AskingToStay && Choices.Count == 0)
        {
            return;
        }

        AskingToStay = false;
        Choices = [];
        Changed?.Invoke();
    }

    /// <summary>
    /// Takes the held client's record tabs from its page. A record that is not the held one changes
    /// nothing, and the same tabs again raise nothing.
    /// </summary>
    public void SetTabs(int recordId, string? name, IReadOnlyList<DsTabBar.Tab> tabs, string? tab)
    {
        if (recordId != ClientId)
        {
            return;
        }

        // Tabs are compared by key, label and count, in order, so a page re-rendering the same
        // tabs raises nothing.
        if (tab == Tab && name == ClientName
            && tabs.Count == Tabs.Count
            && tabs.Zip(Tabs).All(p => p.First.Key == p.Second.Key && p.First.Label == p.Second.Label && p.First.Count == p.Second.Count))
        {
            return;
        }

        Tabs = tabs;
        Tab = tab;
        // A null name keeps the held one rather than wiping it.
        if (name is not null)
        {
            ClientName = name;
        }

        Changed?.Invoke();
    }

    /// <summary>Sign One Client out, and forget the offer with it.</summary>
    public void Clear()
    {
        // Nothing held, nothing asking, nothing offered: nothing changed, nothing to announce.
        if (ClientId is null && !AskingToStay && Choices.Count == 0)
        {
            return;
        }

        AskingToStay = false;
        Choices = [];
        ClientId = null;
        ClientName = null;
        Tabs = [];
        Tab = null;
        // Threads is reset too, so the next hold starts without the threads route.
        Threads = false;

        Changed?.Invoke();
    }

    /// <summary>
    /// Whether a path is in reach: anywhere while nothing is held, else the held client's own record,
    /// the settings pages and, when switched on, the threads route.
    /// </summary>
    public bool Reaches(string path)
    {
        // A null ClientId means nothing is held, and every path is in reach.
        return ClientId is not { } id || Belongs(path, id) || (Threads && IsThreads(path));
    }

    /// <summary>True when <paramref name="path"/> is the threads route, <c>mail</c> or anything under it.</summary>
    public static bool IsThreads(string path)
    {
        // Query and fragment are dropped and slashes trimmed, so "/mail/?x=1" reads as "mail".
        var route = path.Split('?', '#')[0].Trim('/');
        return route.Equals("mail".Trim('/'), StringComparison.OrdinalIgnoreCase)
            || route.StartsWith("mail".Trim('/') + "/", StringComparison.OrdinalIgnoreCase);
    }

    // The held client's own record and everything under it stay in reach, and so do the settings
    // pages, so the client is not stranded behind the hold.
    public static bool Belongs(string path, int clientId)
    {
        // "people/12" reaches "people/12/notes" but not "people/123", thanks to the trailing slash
        // check.
        var route = path.Split('?', '#')[0].Trim('/');
        var own = $"people/{clientId}";
        return route.Equals(own, StringComparison.OrdinalIgnoreCase)
            || route.StartsWith(own + "/", StringComparison.OrdinalIgnoreCase)
            || route.Equals("settings", StringComparison.OrdinalIgnoreCase)
            || route.StartsWith("settings/", StringComparison.OrdinalIgnoreCase);
    }
}
