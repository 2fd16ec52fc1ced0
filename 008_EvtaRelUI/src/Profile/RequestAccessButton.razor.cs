using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Core;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

public partial class RequestAccessButton : ComponentBase, IDisposable
{
    private IDisposable? _tracked;
    private bool _open;
    private bool _busy;
    private bool _whole = true;
    private readonly HashSet<string> _picked = new(StringComparer.Ordinal);
    private string _why = string.Empty;
    private int _to;
    private string? _failure;

    [Inject] private EditorRegistry Editors { get; set; } = default!;

    /// <summary>
    /// What lies behind the profile a page shows, as ticket-shaped choices. This
    /// button does not assemble them any more than the access button assembles
    /// its panels; the page says what is here.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<RequestableSection> Sections { get; set; } = Array.Empty<RequestableSection>();

    /// <summary>
    /// Named through the sender's own org-structure rule. An empty list is a
    /// statement, not a missing value, and says so in place.
    /// </summary>
    [Parameter]
    public IReadOnlyList<AccessDecider> Deciders { get; set; } = Array.Empty<AccessDecider>();

    /// <summary>The request goes to every decider at once; the first answer stands.</summary>
    [Parameter] public bool EveryDecider { get; set; }

    /// <summary>What to say in place of the decider list when nobody decides.</summary>
    [Parameter] public string? NoDeciders { get; set; }

    [Parameter] public int Length { get; set; } = 7;

    /// <summary>The request already travelling, from the page's own query.</summary>
    [Parameter] public PendingRequest? Pending { get; set; }

    /// <summary>Access already granted and still open, from the page's own query.</summary>
    [Parameter] public OpenApprovalView? OpenApproval { get; set; }

    /// <summary>The person's name, spoken in every paragraph.</summary>
    [Parameter, EditorRequired] public string PersonName { get; set; } = string.Empty;

    /// <summary>The same name as the person would give it, for "Everything on NAME's record you cannot open today".</summary>
    [Parameter, EditorRequired] public string PersonFirst { get; set; } = string.Empty;

    /// <summary>Withdraw the live request. Reports null, or what will not do.</summary>
    [Parameter] public Func<Task<string?>>? OnWithdraw { get; set; }

    /// <summary>Put the linkage back in place. Reports null, or what will not do.</summary>
    [Parameter] public Func<Task<string?>>? OnGiveBack { get; set; }

    /// <summary>
    /// Put the request in the hands of its decider. Reports the failure to show
    /// above the button, or null once it travels.
    /// </summary>
    [Parameter] public Func<Draft, Task<string?>>? OnSend { get; set; }

    /// <summary>The window this sits in; an unsent reason stops being tracked once it closes.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    /// <summary>
    /// The tracker reports "Request access" only while the popup is open and the reason holds more
    /// than whitespace, and null otherwise. Without a cascaded Lifetime it is given the default
    /// token.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(() => _open && _why.Trim().Length > 0 ? "Request access" : null, Lifetime?.Closed ?? default);

    public void Dispose() => _tracked?.Dispose();

    protected override void OnParametersSet()
    {
        // If the chosen decider is no longer in the list, the choice drops back to 0, the "Pick
        // who decides" placeholder. In single-decider mode that keeps sending blocked until
        // someone valid is picked again.
        if (!Deciders.Any(d => d.UserId == _to))
            _to = 0;
    }

    /// <summary>
    /// Granted access outranks a waiting request. The popup body checks them in the same order.
    /// </summary>
    private string ButtonLabel =>
        OpenApproval != null ? "Access open"
        : Pending != null ? "Access requested"
        : "Request access";

    private string ButtonTitle =>
        OpenApproval != null ? $"What you can open on {PersonFirst}'s record, and for how long"
        : Pending != null ? "Your request is waiting for a decision"
        : $"Ask for access to what you cannot open on {PersonFirst}'s record";

    /// <summary>
    /// Whole profile takes every section and ignores the ticks. Ticked keys that are no longer in
    /// Sections fall out here.
    /// </summary>
    private IReadOnlyList<RequestableSection> Chosen =>
        _whole ? Sections : Sections.Where(s => _picked.Contains(s.Key)).ToList();

    /// <summary>
    /// When it goes to every decider, _to is not checked, so the draft may carry 0 as its decider.
    /// </summary>
    private bool CanSend =>
        _why.Trim().Length > 0 && Chosen.Count > 0
        && (EveryDecider ? Deciders.Count > 0 : Deciders.Any(d => d.UserId == _to));

    private static string AccessOpenLine(OpenApprovalView given)
    {
        // Only the first character is raised, so "contact tab" becomes "Contact tab". An empty
        // What stays empty.
        var what = given.What.Length > 0
            ? char.ToUpperInvariant(given.What[0]) + given.What.Substring(1)
            : given.What;
        var by = string.IsNullOrEmpty(given.ApprovedBy)
            ? string.Empty
            : $", approved by {given.ApprovedBy} on {NzStamp.ToStamp(given.ApprovedOn, "d MMM")}";
        // Days of 0 means the access never lapses, so this line handles it before LengthWords is
        // called.
        var span = given.Days == 0 ? "with no end date" : "for " + LengthWords(given.Days);
        return $"{what}{by} {span}.";
    }

    /// <summary>
    /// A length of 0 days reads as "no end date". Every other value is worded by
    /// AccessRequestRules.
    /// </summary>
    private static string LengthWords(int days) =>
        days == 0 ? "no end date" : AccessRequestRules.Label(days);

    /// <summary>Opens the request with just one section ticked, unless a request is already waiting.</summary>
    public void OpenFor(string sectionKey)
    {
        _open = true;
        // While a request is waiting, the popup shows that request, so the earlier whole/tabs
        // choice and ticks are left alone.
        if (Pending != null)
        {
            StateHasChanged();
            return;
        }

        _whole = false;
        _picked.Clear();
        // An unknown key leaves chosen-tabs mode with nothing ticked, so Send stays disabled.
        if (Sections.Any(s => s.Key == sectionKey))
            _picked.Add(sectionKey);
        StateHasChanged();
    }

    private void Toggle()
    {
        // Opening and closing clear any old failure but keep the reason and ticks for the next
        // opening.
        _open = !_open;
        _failure = null;
    }

    private void Close()
    {
        _open = false;
        _failure = null;
    }

    private void TogglePick(string key)
    {
        // Remove returns false when the key was absent, so one call flips the tick either way.
        if (!_picked.Remove(key))
            _picked.Add(key);
    }

    private async Task SendAsync()
    {
        // _busy stops a second click from sending twice while the first send is still awaited.
        if (!CanSend || OnSend == null || _busy)
            return;

        _busy = true;
        _failure = null;
        try
        {
            // The keys and the trimmed reason are captured before the await, so later edits cannot
            // change what is sent.
            var keys = Chosen.Select(s => s.Key).ToList();
            _failure = await OnSend(new Draft(_whole, keys, _why.Trim(), _to));
            // The reason is cleared only once the send succeeds; on failure it stays so it can be
            // fixed and sent again. The popup stays open either way.
            if (_failure == null)
                _why = string.Empty;
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task GiveBackAsync()
    {
        if (OnGiveBack == null || _busy)
            return;

        _busy = true;
        _failure = null;
        try
        {
            _failure = await OnGiveBack();
            // The popup closes only when giving back reports no failure.
            if (_failure == null)
                _open = false;
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task WithdrawAsync()
    {
        if (OnWithdraw == null || _busy)
            return;

        _busy = true;
        try
        {
            _failure = await OnWithdraw();
            // Withdrawing closes the popup only on success; a failure stays on show inside it.
            if (_failure == null)
                _open = false;
        }
        finally
        {
            _busy = false;
        }
    }
}
