using System.Globalization;
using System.Linq;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Application.DTOs.Users;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Profile.Plan;
using Raldalio.Client;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile;

/// <summary>
/// One person's record. Everyone — client, staff, anybody you add — is
/// reached here on <c>/people/{Id}</c>. <c>/me</c> lands on this too, when the thing
/// being viewed is yourself.
/// </summary>
public partial class UserProfile : ComponentBase, IDisposable
{
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>Reread after a task is done here.</summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Brings a plan's facts up to date.</summary>
    private async Task ReloadPlanAsync()
    {
        if (_model?.Plan is null) return;
        // If the reread fails, the plan already on screen is kept and nothing is redrawn.
        try { _model.Plan = await Api!.GetClientPlanAsync(Id); }
        catch (Exception) { return; }
        await InvokeAsync(StateHasChanged);
    }

    private bool HeldClient => OneClient.ClientId == Id;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This runs after every render, so the held client's tab strip follows tab and label
        // changes.
        if (HeldClient && _model is not null) OneClient.SetTabs(Id, _model.Band.DisplayName, StripTabs, _tab);

        // The focus watcher is set up once, on the first render only.
        if (!firstRender) return;
        try
        {
            _focusRef = DotNetObjectReference.Create(this);
            var shell = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js");
            _focusWatch = await shell.InvokeAsync<IJSObjectReference>("observeFocus", _focusRef);
        }
        catch (JSDisconnectedException) { }
        catch (InvalidOperationException) { }
    }

    /// <summary>This window has been looked back at: the record is
    /// reloaded when its access has changed since it was read.</summary>
    [JSInvokable]
    public async Task OnWindowFocus()
    {
        // Skips the check while a load is already running, or before any record access has been
        // read, since there is nothing to compare against yet.
        if (_loading || _model?.RecordAccess is not { } before) return;
        ProfileRecordAccessDto now;
        try { now = await Api!.GetProfileRecordAccessAsync(Id); }
        catch (Exception) { return; }
        // A reload happens only when the access picture has actually changed, so looking back at
        // the window does not reread the whole record every time.
        if (AccessSignature(now) == AccessSignature(before)) return;
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The signature joins each section as key:state:expiry, using the round-trip "O" format so
    /// that any change in an expiry shows up, then adds "#" and the pending request's Id. Two reads
    /// with the same sections and the same pending request give the same string, so nothing
    /// reloads. A request appearing, changing or being withdrawn changes the part after "#".
    /// </summary>
    private static string AccessSignature(ProfileRecordAccessDto a) => string.Join('|',
        a.Sections.Select(s => $"{s.Key}:{s.State}:{s.ApprovedUntil:O}")) + $"#{a.Pending?.Id}";

    [Parameter] public int Id { get; set; }

    /// <summary>The second segment of <c>/me/{Section}</c> — the tab reached straight
    /// by name.</summary>
    [Parameter] public string? Section { get; set; }
    [Parameter] public bool OnDashboard { get; set; }
    [CascadingParameter] public PopoutWindowContext? Popped { get; set; }
    /// <summary>
    /// On the dashboard the tab is "dashboard". Otherwise "/me/forms" gives "forms". A bare "/me",
    /// or any path outside "/me/", gives null.
    /// </summary>
    private string? OwnTab =>
        OnDashboard ? "dashboard"
        : new Uri(Nav.Uri).AbsolutePath.Trim('/')
            is var path
            && path.StartsWith("me/", StringComparison.OrdinalIgnoreCase)
            && path.Length > "me/".Length
        ? Uri.UnescapeDataString(path["me/".Length..])
        : null;

    /// <remarks>
    /// Whether this heading is <em>showing</em> the tab strip as well as holding
    /// it: your own record, open on its own page rather than in a pop-out, through
    /// the fixed pages' shell.
    /// </remarks>
    private bool StripOnRail =>
        _own && Popped is null && Mine.TabsOnRail
        && Mine.UserId == Id && Mine.Items.Count > 0;

    /// <summary>Learn the viewer's own Id — nothing else.</summary>
    private async Task<int?> SelfIdAsync()
    {
        // Any failure yields null rather than an Id.
        try { return (await Api!.GetCurrentUserPermissionsAsync()).UserId; }
        catch (Exception) { return null; }
    }

    [SupplyParameterFromQuery(Name = "tab")] public string? TabQuery { get; set; }
    [SupplyParameterFromQuery(Name = "pane")] public string? PaneQuery { get; set; }
    [SupplyParameterFromQuery(Name = "feed")] public string? FeedQuery { get; set; }

    /// <summary>The service-authorisation note the back link returns to, highlighted when it
    /// gets there: the note behind a flagged claim, so the service officer works the queue
    /// record to record rather than starting over at <em>Missing</em>.</summary>
    [SupplyParameterFromQuery(Name = "entry")] public int? EntryQuery { get; set; }

    /// <summary>Where the back link returns to: the roster the viewer was sent here from,
    /// else the people list.</summary>
    [SupplyParameterFromQuery(Name = "from")] public string? From { get; set; }
    /// <summary>
    /// Only "missing" and "hours" return to a filtered list. Any other value, or none, returns to
    /// the plain people list.
    /// </summary>
    private string BackFallback => From switch
    {
        "missing" => "/people?tab=missing",
        "hours" => "/people?tab=hours",
        _ => "/people",
    };
    private string BackLabel => Host is { } host ? host.BackLabel(Pages.BackLabel("People")) : Pages.BackLabel("People");
    private IProfileHost? Host => Provider.GetService(typeof(IProfileHost)) as IProfileHost;
    [SupplyParameterFromQuery(Name = "open")] public string? OpenQuery { get; set; }

    /// <summary>Which row a one-on-one roster chosen in the online window was opened
    /// on.</summary>
    [SupplyParameterFromQuery(Name = "line")] public int? LineQuery { get; set; }

    /// <summary>Which calendar day a one-on-one roster chosen in the online window was
    /// opened on, as yyyy-MM-dd.</summary>
    [SupplyParameterFromQuery(Name = "date")] public string? DateQuery { get; set; }

    /// <summary>Which event gap the claims queue chose to open, in clock time.
    /// A position in the day rather than a database number: gaps carry none, so this is the
    /// one thing that tells one gap from the rest on the day it opens.</summary>
    [SupplyParameterFromQuery(Name = "gap")] public string? GapQuery { get; set; }

    /// <summary>
    /// A missing or malformed date, for example "2024-1-5", gives null rather than throwing.
    /// </summary>
    private DateTime? RosterDate => DateTime.TryParseExact(DateQuery, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d) ? d : null;

    [Inject] private EvtaRel.UI.Services.ReferralFileHandoff ReferralFiles { get; set; } = default!;
    [Inject] private EvtaRel.UI.Services.IDesktopAlerts DesktopAlerts { get; set; } = default!;

    /// <summary>A complete service authorisation form handed back as a file is opened in the
    /// editor, unless a new referral is blocked on this record.</summary>
    private async Task ReturnFromFileAsync(string fileName, byte[] bytes)
    {
        if (_model is null) return;
        var blocked = _editor.NewReferralBlocker(_model.User);
        if (blocked is not null)
        {
            Refuse("New referral", blocked);
            return;
        }
        if (!await _editor.OpenReturnFromFileAsync(_model.User, fileName, bytes))
        {
            Refuse("New referral", "The service authorisation form could not be opened. Reload the profile and try again.");
        }
        StateHasChanged();
    }

    /// <summary>Once the lists and the service context are read, opens a form handed back as a
    /// file, else a new referral when every line has ended.</summary>
    private async Task OpenReferralWhenReadyAsync(Task lists, Task serviceContext)
    {
        // Failures of either read are swallowed so the referral hand-off below still runs. It then
        // works from whatever the model holds.
        try { await Task.WhenAll(lists, serviceContext); } catch { }
        // The continuation is marshalled back onto the renderer, because it changes component
        // state and calls StateHasChanged.
        await InvokeAsync(async () =>
        {
            if (_model is null) return;
            // A file handed back takes precedence over opening a new referral. TryTake consumes
            // it, so it opens only once.
            if (ReferralFiles.TryTake(Id, out var name, out var bytes))
            {
                _tab = "services";
                await ReturnFromFileAsync(name, bytes);
                RegisterPrimary();
                StateHasChanged();
                return;
            }
            // A new referral opens by itself only when every line has ended. Otherwise the page is
            // left on its current tab.
            if (!_editor.EveryLineHasEnded) return;
            _tab = "services";
            var blocked = _editor.NewReferralBlocker(_model.User);
            if (blocked is not null) { Refuse("New referral", blocked); return; }
            Edit("newreferral");
            RegisterPrimary();
            StateHasChanged();
        });
    }

    /// <summary>The agreement behind the line being opened, spent on the view that carries it — the plan's agreement overlay.</summary>
    private void StartAgreement(EvtaRel.UI.Profile.Agreements.AgreementOpen open)
    {
        // The line is picked and the tab set before the agreement is stored, so the services view
        // is already showing when the agreement overlay is opened on it.
        _linePick = open.LineId;
        SetTab("services");
        _agreementPick = open;
    }

    /// <summary>What the URL names: the review being examined, or — with none demanded —
    /// the latest review once there is one, else the assessment going down on the form.
    /// A document that no longer exists
    /// holds nothing: the URL is a reference the service printed earlier.</summary>
    private int? ExportId
    {
        get
        {
            if (_model.Plan is not { } plan) return null;
            // A review Id from the URL is honoured only while it still exists in the history.
            // Otherwise the code falls back to the latest review, then to the draft, and the draft
            // only for someone who writes assessments.
            if (_planReviewId is { } id && plan.History.Any(h => h.Id == id)) return id;
            if (plan.History.LastOrDefault() is { } latest) return latest.Id;
            return _model.Access.WritesAssessments ? plan.Draft?.Id : null;
        }
    }

    /// <summary>The export the tab on screen offers: notes (unless journals are showing),
    /// forms, history, or on funding the claims ledger or a printable pane.</summary>
    private RecordExportKind? BandExport
    {
        get
        {
            // There is no export on a restricted record or on a locked tab.
            if (_model is not { } m || Restricted || m.IsTabLocked(_tab)) return null;
            return _tab switch
            {
                "notes" when !ShowsClientJournal => RecordExportKind.Notes,
                "forms" => RecordExportKind.Forms,
                "history" => RecordExportKind.History,
                "funding" when _fundingSelection is { AllowsClaims: true, Pane: "ledger", Reading: "ledger" }
                    => RecordExportKind.Claims,
                "funding" when _fundingSelection is { } selection
                    && FundingExportSheets.Prints(selection.Pane, selection.Reading) => RecordExportKind.Sheet,
                _ => null,
            };
        }
    }

    /// <summary>The action line's "Export this tab" — what this tab will hand, from the
    /// export the body last handed over (empty when the body handed none).</summary>
    private IReadOnlyList<EvtaRel.UI.Components.DsExportMenu.Item> ProfilePdf
    {
        get
        {
            var items = new List<EvtaRel.UI.Components.DsExportMenu.Item>();
            if (_model is { } m && _tab == "plan" && !m.IsTabLocked("plan")
                && m.Plan is { } plan && ExportId is { } exportId)
                items.Add(new("Assessment", () =>
                {
                    PlanExportLauncher.Open(Popout, Nav, plan.ClientId, exportId, m.Band.DisplayName);
                    return Task.FromResult<string?>(null);
                }, Title: "The assessment this tab is reading, as a document to print or save"));
            if (BandExport is { } kind)
                items.Add(new(BandExportLabel(kind), () => { RunBandExport(kind); return Task.FromResult<string?>(null); },
                    Title: BandExportTitle(kind)));
            if (TaxiExport() is { } taxis) items.Add(taxis);
            return items;
        }
    }

    /// <summary>The taxi tab's own export, painted from the schedule the tab has on screen.
    /// Offered only where the viewer may read the bookings and the tab is
    /// open. The range may be asked again at the click and may reach a year back, since a
    /// wider period is what taxi moneys settle over.</summary>
    private EvtaRel.UI.Components.DsExportMenu.Item? TaxiExport()
    {
        if (_model is not { } m || Restricted || _tab != "taxis"
            || !m.Access.TaxisAccess || m.IsTabLocked("taxis")) return null;
        var taxis = _taxisRead;
        // A schedule read for another client is ignored, so one person's bookings are never
        // exported from another person's record.
        if (taxis is null || taxis.ClientId != Id) return null;
        var today = Raldalio.Core.Time.NzClock.Now.Date;
        var (from, to) = TaxiExportSheets.DefaultSpan(today);

        Task<string?> Export()
        {
            _recordExport?.OpenAsync(TaxiExportSheets.Bookings(taxis, from, to));
            return Task.FromResult<string?>(null);
        }

        // The final 366 is the number of days handed to SpanAsk with the chosen span, matching the
        // year back that taxi moneys settle over.
        return new("Taxi bookings", () => Export(), null,
            "Print or export the taxi bookings between two dates",
            new EvtaRel.UI.Components.DsExportMenu.SpanAsk(from, to, (start, end) =>
            {
                // These assignments overwrite the captured from and to, so a span chosen at the
                // click is the one Export passes to Fetch.
                from = start; to = end;
                return Export();
            }, 366));
    }

    /// <summary>The spelling of a band export in the menu — the filter or the lane it is bound to.</summary>
    private string BandExportLabel(RecordExportKind kind) => kind switch
    {
        RecordExportKind.Notes => "Notes, as filtered",
        RecordExportKind.Forms => "Every form on this record",
        RecordExportKind.Claims => "Claims on this service authorisation",
        RecordExportKind.Sheet when _fundingSelection is { } selection
            => FundingExportSheets.Title(selection.Pane, selection.Reading),
        _ => "History, as shown",
    };

    /// <summary>The tooltip of a band export — the same sentence as the row, stated as what comes off.</summary>
    private string BandExportTitle(RecordExportKind kind) => kind switch
    {
        RecordExportKind.Notes => "Print or export these notes, as filtered",
        RecordExportKind.Forms => "Print or export every form on this record",
        RecordExportKind.Claims => "Print or export every claim on this service authorisation",
        RecordExportKind.Sheet when _fundingSelection is { } selection
            => "Print or export this pane as a document: " + FundingExportSheets.Title(selection.Pane, selection.Reading),
        _ => "Print or export this history, as shown",
    };

    /// <summary>Hands out what the band has offered for the action that was asked: the handed
    /// request when it matches the kind, else what the tab has since declared it reads — a
    /// sheet that has not been read yet is a notice saying so, not nothing.</summary>
    private void RunBandExport(RecordExportKind kind)
    {
        // A held export is used only when it was handed for this same client, so a request left
        // over from another record falls through to a fresh request of this kind.
        var request = _exports.TryGetValue(kind, out var hold) && hold.Person == Id ? hold.Request : null;
        if (kind == RecordExportKind.Sheet && _fundingSelection is { } selection)
        {
            var wanted = FundingExportSheets.Source(selection.Pane, selection.Reading, selection.DocumentId);
            // When the held request reads a different source than the pane now selected, a "not
            // ready" notice is opened instead, so the sheet never prints another pane's content.
            if (request?.Source != wanted)
                request = FundingExportSheets.NotReady(
                    FundingExportSheets.Title(selection.Pane, selection.Reading), null, wanted,
                    "This pane is still being read, so there is nothing to print yet. Close this and export again in a moment.");
        }
        // With nothing held, a bare request of the kind is opened.
        _recordExport?.OpenAsync(request ?? new RecordExportRequest(kind));
    }

    private string? ExportIdLine
    {
        get
        {
            if (_model is not { } m) return null;
            // Clients are identified by their NHI and staff by their role name. Anyone else gets
            // no line.
            if (m.IsClient && !string.IsNullOrEmpty(m.User.ServiceClientDetails?.NHINumber))
                return $"NHI {m.User.ServiceClientDetails!.NHINumber}";
            if (m.IsStaff && !string.IsNullOrEmpty(m.User.RoleName)) return m.User.RoleName;
            return null;
        }
    }

    /// <summary>Whether the roster on screen books; the primary slot is registered again when it changes.</summary>
    private void RosterBooks(bool books)
    {
        // The primary slot is registered again only when the booking state actually flips.
        if (_rosterBooks == books) return;
        _rosterBooks = books;
        RegisterPrimary();
    }

    /// <summary>
    /// The requested length comes from the record's own setting, else its default span. With no
    /// record access read, it falls back to 7 days.
    /// </summary>
    private int AccessLength => _model?.RecordAccess is { } access ? access.Length ?? access.DefaultSpan : 7;
    private SectionRequests? LockRequests =>
        _model?.RecordAccess is { } access
            ? SectionRequests.From(access, at => Raldalio.Core.Time.NzClock.ToNz(at))
            : null;
    private RecordAccessState AccessState => RecordAccessRules.State(_model?.Access.Restricted ?? false, _basis, Raldalio.Core.Time.NzClock.Now);
    private bool Restricted => AccessState == RecordAccessState.Restricted;

    /// <summary>Which sub-feed of a client's record the Notes tab shows — client notes or journals.
    /// Ignored for any other person: a client's journals are a client surface, never anyone else's.</summary>
    private bool ReadsClientJournal => _model is { IsClient: true, Access.JournalsAccess: true }
        && !_model.Access.IsLocked("journals") && !_journalRefused;

    /// <summary>Journals turned out unreadable here — the policy held and the answer said why.</summary>
    private void JournalRefused()
    {
        _journalRefused = true;
        // The notes feed falls back to client notes so the tab is not left on a feed that cannot
        // be read.
        _notesFeed = "notes";
        RegisterPrimary();
    }

    private bool ShowsClientJournal => _tab == "notes" && ReadsClientJournal && _notesFeed == "journals";

    /// <summary>The feed-type dropdown put the other feed on.</summary>
    private void PickNotesFeed(string feed)
    {
        _notesFeed = feed;
        RegisterPrimary();
    }

    /// <summary>Whether the reader holds an unexpired grant for the feed on screen, and until when.
    /// </summary>
    private ProfileNoteFeed.Approval? NotesApproval =>
        _model?.RecordAccess?.Sections.FirstOrDefault(x => x.Key == NotesSectionKey)?.ApprovedUntil is { } until
            ? new ProfileNoteFeed.Approval(
                _model.RecordAccess!.OpenApproval is { Until: null } ? null : Raldalio.Core.Time.NzClock.ToNz(until),
                _model.RecordAccess!.OpenApproval?.ApprovedByName,
                _model.RecordAccess!.OpenApproval?.ApprovedOn is { } applied
                    ? Raldalio.Core.Time.NzClock.ToNz(applied) : null)
            : null;

    /// <summary>The feed whose grant holds Notes open — staff notes for a staff file, notes on a client's.</summary>
    private string NotesSectionKey => _model?.IsStaff == true ? "staffnotes" : "notes";

    /// <summary>The sections the re-request modal names as Ask-for, read off the model under the
    /// record's rule. Empty when there is no record or nothing is withholdable.</summary>
    private IReadOnlyList<RequestAccessButton.RequestableSection> RequestableSections =>
        _model?.Requestable.Select(x => new RequestAccessButton.RequestableSection(x.Key, x.Label)).ToList()
        ?? new List<RequestAccessButton.RequestableSection>();

    /// <summary>The people worth naming as a decider, read off the model. Empty
    /// when there is no record.</summary>
    private IReadOnlyList<RequestAccessButton.AccessDecider> AccessDeciders =>
        _model?.RecordAccess is { } access
            ? access.Deciders.Select(d => new RequestAccessButton.AccessDecider(d.UserId, d.Name, d.Position)).ToList()
            : new List<RequestAccessButton.AccessDecider>();

    /// <summary>Awaiting an answer — the viewer's own thread with the person whose
    /// approval they asked — from the model the page already has.</summary>
    private RequestAccessButton.PendingRequest? PendingAccessRequest =>
        _model?.RecordAccess?.Pending is { } mine
            ? new RequestAccessButton.PendingRequest(mine.ToName, Raldalio.Core.Time.NzClock.ToNz(mine.SentOn),
                mine.What, mine.Days)
            : null;

    /// <summary>A grant they are holding now and may give back early.</summary>
    private RequestAccessButton.OpenApprovalView? OpenAccessApproval =>
        _model?.RecordAccess?.OpenApproval is { } given
            ? new RequestAccessButton.OpenApprovalView(
                given.Until is { } until ? Raldalio.Core.Time.NzClock.ToNz(until) : null, given.What,
                given.ApprovedByName, Raldalio.Core.Time.NzClock.ToNz(given.ApprovedOn), given.Days)
            : null;

    /// <summary>Hands a grant held here back early, on the live record, and
    /// reloads. Returns the failure to show, <c>null</c> on success.</summary>
    private async Task<string?> GiveBackAccessAsync()
    {
        // With no grant held there is nothing to give back, and null is returned as if it had
        // succeeded.
        if (_model?.RecordAccess?.OpenApproval is not { } given) return null;
        try { await Api!.GiveBackAccessAsync(given.Id); }
        catch (Exception error) { return error.Message; }
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
        return null;
    }

    /// <summary>Records the viewer's reason for reading this record, then reloads it under
    /// that basis.</summary>
    private async Task GiveReasonAsync(AccessBasis basis)
    {
        try { await Api!.GiveAccessReasonAsync(Id, basis.Phrase); }
        catch (Exception error) { _action = error.Message; return; }

        // The basis is adopted only after the server has accepted the reason, so a refused reason
        // leaves the earlier basis and its clock as they were.
        _basis = basis;
        StartBasisClock();
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Whose the viewer is asking, as the model names them — the
    /// same noun the menu gave them and the reason appeal names; <c>null</c> off a file.</summary>
    private string? OwnPeopleOf(string section) =>
        _model?.RecordAccess is { } access
            ? access.Sections.FirstOrDefault(s => s.Key == section)?.OwnPeople
            : null;

    /// <summary>Asks for one section: through the reason overlay when the record's locks call
    /// for a reason first, else through the request-access modal.</summary>
    private void AskForSection(string section)
    {
        var locks = LockRequests;
        // When the locks call for a reason first, the reason overlay opens instead of the request
        // modal.
        if (locks is not null && SectionLockRules.OnReason([section], locks))
        {
            OpenReasonOverlay();
            return;
        }
        _requestAccess?.OpenFor(section);
    }

    /// <summary>Opens the reason overlay — the whole-record appeal, which never
    /// carries the section box.</summary>
    private void OpenReasonOverlay()
    {
        AskReason(ReasonPrompt.Open);
        StateHasChanged();
    }

    /// <summary>The re-request modal's Send — addressed to one person, the same model the
    /// first request uses. Returns the failure to show, `null` on success.</summary>
    private async Task<string?> SendAccessRequestAsync(RequestAccessButton.Draft draft)
    {
        try
        {
            await Api!.SendAccessRequestAsync(Id, new SendAccessRequestRequest
            {
                WholeProfile = draft.WholeProfile,
                SectionKeys = draft.SectionKeys.ToList(),
                Reason = draft.Why,
                Days = AccessLength,
                DeciderUserId = draft.DeciderId,
            });
        }
        catch (Exception error)
        {
            return error.Message;
        }

        await LoadAsync();
        await InvokeAsync(StateHasChanged);
        return null;
    }

    /// <summary>Takes the viewer's own pending request back, on the live record,
    /// and reloads.</summary>
    private async Task<string?> WithdrawAccessRequestAsync()
    {
        // With no pending request, there is nothing to withdraw and null is returned.
        if (_model?.RecordAccess?.Pending is not { } mine) return null;
        try { await Api!.WithdrawAccessRequestAsync(mine.Id); }
        catch (Exception error) { return error.Message; }
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
        return null;
    }

    /// <summary>The primary slot's content, in this view's own terms — a control this
    /// view decides, a value it lets a control report.</summary>
    private bool HasPrimary => _primaryLabel.Length > 0;

    /// <summary>The tab strip.</summary>
    private IReadOnlyList<EvtaRel.UI.Components.DsTabBar.Tab> StripTabs =>
        _model is not null
        ? _model.Tabs.Select(t =>
            _model.IsTabLocked(t.Key)
                ? new EvtaRel.UI.Components.DsTabBar.Tab(t.Key, t.Label, null, "lock", true)
                : new(t.Key, t.Label, Restricted ? null : t.CountText, ProfileTab.GlyphFor(t.Key))).ToList()
        : new List<EvtaRel.UI.Components.DsTabBar.Tab>();
}
