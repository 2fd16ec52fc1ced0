using Raldalio.Application.DTOs.Access;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The way a client signs in, and what each person connected to them may do.
///
/// Besides the main login, family members, friends and contractors can be given a login of their
/// own — you choose what each may do, and any of them can be taken away afterwards.
/// </summary>
public partial class ProfileLoginsTab : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public int ClientId { get; set; }

    /// <summary>The client's first name, used in the wording.</summary>
    [Parameter] public string PersonFirst { get; set; } = "";

    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    int _loadedFor = -1;
    bool _loaded;
    ClientLoginsDto? _logins;
    ClientLoginMadeDto? _made;
    string? _failure;
    string? _actFailure;
    bool _busy;

    // ── The one thing being added or changed ────────────────────────────────
    enum Editor { None, Family, Share, Contractor, Ticks }
    Editor _editor = Editor.None;
    int _step = 1;
    ClientLoginRowDto? _row;              // the login whose ticks are being changed

    // Family and friends.
    int? _contactId;                      // null → someone new
    string? _first, _last, _relationship, _email;

    // Tick boxes.
    uint _ticks;
    bool _ownHours;

    // A contractor.
    int? _contractorId;

    ClientLoginRowDto? _ending;           // the login being taken away, waiting on confirm

    FreshnessSource? _freshnessSource;

    public void Dispose() => _freshnessSource?.Dispose();

    protected override async Task OnParametersSetAsync()
    {
        // Registers with the freshness tracker only once, however often parameters change. The
        // callback may run outside the render context, so it re-renders through InvokeAsync.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });

        // Reloads only when the client changes. The -1 start value makes the first pass always
        // load.
        if (_loadedFor == ClientId) return;
        _loadedFor = ClientId;
        Close();
        _made = null;
        _ending = null;
        _logins = null;
        _loaded = false;
        await LoadAsync();
    }

    async Task LoadAsync()
    {
        _failure = null;
        try
        {
            _logins = await Api.GetClientLoginsAsync(ClientId);
            // The tracker is told the data is fresh only after a successful fetch.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
        // Set even on failure, so the page leaves the loading state and shows the error instead.
        _loaded = true;
    }

    /// <summary>The email a network person already has on their contact, so it isn't asked twice.</summary>
    string? NetworkEmail(ClientLoginsDto l) =>
        l.Network.FirstOrDefault(c => c.Id == _contactId)?.Email;

    /// <summary>
    /// Leaves _made and _ending alone, so an open result panel or a pending confirm outlives a
    /// closed editor.
    /// </summary>
    void Close() { _editor = Editor.None; _row = null; _actFailure = null; }

    void StartFamily()
    {
        Close();
        _editor = Editor.Family;
        _step = 1;
        _contactId = null;
        _first = _last = _relationship = _email = null;
        // Default ticks for a new family login.
        _ticks = 131201u;
    }

    void StartShare()
    {
        Close();
        _editor = Editor.Share;
        // Sharing starts with everything the main login may do ticked. It starts with nothing
        // ticked if the logins have not loaded.
        _ticks = _logins?.Givable ?? 0;     // the main login's own allowance
    }

    void StartContractor()
    {
        Close();
        _editor = Editor.Contractor;
        _contractorId = null;
        _ticks = 1u;
        _ownHours = false;
    }

    void StartTicks(ClientLoginRowDto row)
    {
        Close();
        _editor = Editor.Ticks;
        _row = row;
        _ticks = row.Ticks;
        _ownHours = row.AddsOwnHours;
    }

    /// <summary>
    /// The "Someone new" option has an empty value, which fails to parse and so becomes null.
    /// </summary>
    void NetworkPicked(ChangeEventArgs e) =>
        _contactId = int.TryParse(e.Value?.ToString(), out var id) ? id : (int?)null;

    void ContractorPicked(ChangeEventArgs e) =>
        _contractorId = int.TryParse(e.Value?.ToString(), out var id) ? id : (int?)null;

    // ── Actions ─────────────────────────────────────────────────────────────

    async Task Run(Func<Task> act)
    {
        // A second action started while one is in flight is dropped, not queued. The finally block
        // always releases the flag, even after an error.
        if (_busy) return;
        _busy = true;
        _actFailure = null;
        try { await act(); }
        catch (Exception ex) { _actFailure = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>What a new login or a reset gave is kept and shown until it is dismissed.</summary>
    void Took(ClientLoginMadeDto made)
    {
        // The server's reply carries the updated list, so no separate reload is needed.
        _logins = made.Logins;
        _made = made;
        Close();
    }

    Task AddFamilyAsync() => Run(async () =>
    {
        var made = await Api.AddClientFamilyLoginAsync(ClientId, new ClientFamilyLoginRequest
        {
            ContactId = _contactId,
            FirstName = _first, LastName = _last, Relationship = _relationship, Email = _email,
            Ticks = _ticks,
        });
        Took(made);
    });

    Task ShareAsync() => Run(async () =>
        Took(await Api.ShareClientLoginAsync(ClientId, _ticks)));

    Task AddContractorAsync() => Run(async () =>
    {
        // The button is disabled without a contractor, but this guard also stops a call with no
        // id.
        if (_contractorId is not { } id) return;
        var made = await Api.AddClientContractorLoginAsync(ClientId, new ClientContractorLoginRequest
        {
            ContractorId = id, Ticks = _ticks, AddsOwnHours = _ownHours,
        });
        Took(made);
    });

    Task SaveTicksAsync() => Run(async () =>
    {
        if (_row is not { } row) return;
        _logins = await Api.SetClientLoginTicksAsync(ClientId, row.Id,
            new ClientLoginTicksRequest { Ticks = _ticks, AddsOwnHours = _ownHours });
        // The editor closes only on success. On failure it stays open with the error shown, so the
        // ticks are not lost.
        Close();
    });

    Task PasswordAsync(ClientLoginRowDto row) => Run(async () =>
    {
        var made = await Api.NewClientLoginPasswordAsync(ClientId, row.Id);
        Took(made);
    });

    Task EndAsync() => Run(async () =>
    {
        if (_ending is not { } row) return;
        _logins = await Api.EndClientLoginAsync(ClientId, row.Id);
        // Cleared only on success, so the confirm dialog stays open if ending fails.
        _ending = null;
    });
}
