/*
 * Shows one residential site as a tabbed page, with its render tree built by hand in
 * BuildRenderTree. When parameters arrive it checks that a user is signed in and registers one
 * reload callback with the cascading freshness tracker. When SiteId changes it resets the page
 * state and starts three loads together: the site, its notes and the entry briefing. Held, derived
 * from the briefing and the houses list last read, gates the page: while it is true a briefing
 * reader replaces the header actions, the tab strip and the tab panes. Flows and shared records
 * open in a HouseDrawer whose callbacks write the private fields and read the site again.
 */
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Houses;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Residential;

/// <summary>
/// One site: its roster, notes, houses, staff and the records its houses share.
/// </summary>
[Layout(typeof(Shell.AppLayout))]
[Route("/residential/site/{SiteId:int}")]
public class SitePage : ComponentBase, IDisposable
{
    /// <summary>
    /// Builds a link that opens a site on its Notes tab: OnParametersSetAsync turns tab=notes into
    /// _tab. The in=1 value is not bound by this component.
    /// </summary>
    public static string NotesUrl(int siteId) => $"/residential/site/{siteId}?tab=notes&in=1";

    /// <summary>
    /// The int route constraint means only numeric ids reach this page; _loadedFor is compared with
    /// this value to decide whether to reload.
    /// </summary>
    [Parameter] public int SiteId { get; set; }
    /// <summary>
    /// Only "houses", "staff", "notes" and "records" are honoured; null or any other value opens
    /// the roster. It is read only when a new SiteId loads.
    /// </summary>
    [SupplyParameterFromQuery(Name = "tab")] public string? TabQuery { get; set; }
    /// <summary>
    /// Opens the note edit flow after the notes load, and only for a note that exists and has
    /// CanChange; it is checked before DeleteQuery, so edit wins when both are given.
    /// </summary>
    [SupplyParameterFromQuery(Name = "edit")] public int? EditQuery { get; set; }
    [SupplyParameterFromQuery(Name = "delete")] public int? DeleteQuery { get; set; }

    /// <summary>
    /// When it is present, OnParametersSetAsync registers a single reload with it; the returned
    /// source is told when each site read lands and is disposed with the page.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Non-null when the page is shown in a popped-out window; OnAfterRender then skips reporting
    /// the open tab.
    /// </summary>
    [CascadingParameter] public PopoutWindowContext? Popped { get; set; }

    /// <summary>
    /// Created on first use from the injected provider and kept for the component's life; the notes
    /// read uses its own instance, KeptNotes.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Null until a read returns a site, and also when the read returns none; the header, tabs and
    /// panes need it.
    /// </summary>
    private SiteDto? _site;
    /// <summary>
    /// True when the last site read returned no site; BuildBody then shows the "not one you can
    /// open" message, and DoneAsync uses it to decide whether to navigate away.
    /// </summary>
    private bool _missing;
    /// <summary>
    /// Set only when a read fails before any site has been shown; it replaces the body with an
    /// error and a retry button.
    /// </summary>
    private string? _failure;
    private string _tab = RosterTab;
    /// <summary>
    /// One status line shown above the body, such as a flow's outcome, an acknowledgement problem
    /// or a read error once a site is already on screen.
    /// </summary>
    private string? _action;
    /// <summary>
    /// Names the flow open in the drawer; null means no flow drawer is rendered.
    /// </summary>
    private string? _flow;
    /// <summary>
    /// The SiteId the state was last reset and loaded for, so parameter sets for the same site skip
    /// the reload.
    /// </summary>
    private int? _loadedFor;
    /// <summary>
    /// Medication boards for the held reader's not-given medicines, filled only while Held; failed
    /// reads leave null entries in it.
    /// </summary>
    private List<Raldalio.Application.DTOs.Medications.PlaceBoardDto> _boards = [];
    private HouseNotesDto? _notes;
    private string? _notesPane;
    private int? _flowNoteId;
    /// <summary>
    /// Reported by the roster pane through OnActs; it is reset on every tab switch so the roster
    /// header buttons hide until the pane reports again.
    /// </summary>
    private HouseRosterPane.Acts _rosterActs = HouseRosterPane.Acts.None;
    /// <summary>
    /// Captured when the roster pane renders; the roster header buttons call its methods through
    /// it.
    /// </summary>
    private HouseRosterPane? _rosterPane;
    /// <summary>
    /// Tab keys shared by the query check, Tabs and BuildBody's switch.
    /// </summary>
    private const string RosterTab = "roster", HousesTab = "houses", StaffTab = "staff",
        NotesTab = "notes", RecordsTab = "records";
    private const string RecordsNote =
        "A fire safety record, a hazard or a maintenance task is shared from the house it is written at: tick the other houses under Also for, or Whole site.";

    /// <summary>
    /// Order matters: the sign-in check, then the one-time freshness registration, then the
    /// per-site reset and loads, then boards and query flows, which need the loaded site, notes and
    /// briefing.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Without a signed-in account the page goes home and loads nothing.
        if (Auth.UserAccountId is null)
        {
            Nav.NavigateTo("/");
            return;
        }
        // The ??= registers only once, but while Freshness is null it tries again on each
        // parameter set. The callback reloads the site, not the notes or briefing, and uses
        // InvokeAsync so StateHasChanged runs on the component's dispatcher.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        // Query-only changes on the same site, such as a new tab, edit or delete value, stop here
        // and are not applied again.
        if (_loadedFor == SiteId) return;
        _loadedFor = SiteId;
        _site = null;
        _flow = null;
        _tab = TabQuery is HousesTab or StaffTab or NotesTab or RecordsTab ? TabQuery : RosterTab;
        // Notes and briefing are started before LoadAsync is awaited, so all three requests run at
        // once. _brief, _opened and _readHere are cleared first so the new site is held afresh.
        var notes = LoadNotesAsync();
        _brief = null;
        _opened = _readHere = false;
        _notesPane = null;
        var brief = LoadBriefAsync();
        await LoadAsync();
        await notes;
        await brief;
        // Boards are read only after the site and briefing are both known, because Held depends on
        // both and LoadBoardsAsync needs the site's Viewer and Houses.
        if (Held) await LoadBoardsAsync();
        // A query note id opens its flow only when that note is in the loaded notes and can be
        // changed; otherwise nothing opens.
        if (EditQuery is { } edit && _notes?.Notes.Any(n => n.Id == edit && n.CanChange) == true)
            OpenNoteFlow("site.note.edit", edit);
        else if (DeleteQuery is { } delete && _notes?.Notes.Any(n => n.Id == delete && n.CanChange) == true)
            OpenNoteFlow("site.note.delete", delete);
    }

    /// <summary>
    /// Runs after every render, not only the first, and reports the current tab once a site is
    /// shown outside a popped-out window.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (_site is not null && Popped is null) NavigationTracker.TabOpenedOn(Provider, _tab);
    }

    /// <summary>
    /// If nothing was ever registered, the source is null and nothing is disposed.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Reads the site through Kept, keyed by site id. The callback applies the result, tells the
    /// freshness source it loaded and records the trail entry; StateHasChanged is handed over so
    /// Kept can re-render.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            // The id is copied so the loader and key use the site this read began for, even if
            // SiteId changes while it runs.
            var siteId = SiteId;
            await Kept.RunAsync(KeptScreens.Key("residential.site", siteId),
                async () => new SiteRead(await Api.GetHouseSiteAsync(siteId)),
                read =>
                {
                    // A null site marks the page as missing rather than loading, and clears any
                    // site shown before.
                    _missing = read.Site is null;
                    _site = read.Site;
                    _freshnessSource?.Loaded();
                    Remember();
                },
                StateHasChanged);
        }
        catch (Exception ex)
        {
            // With a site already on screen, a failed reread keeps it visible and shows the error
            // on the action line; with none, the whole body becomes the error with a retry.
            if (_site is null) _failure = ex.ToUserMessage();
            else _action = ex.ToUserMessage();
        }
    }

    // Each house's medication board, for the medicines not given that the held reader shows.
    private async Task LoadBoardsAsync()
    {
        // Cleared first so another site's boards never linger; the list stays empty when the
        // viewer cannot see medications.
        _boards = [];
        if (_site is not { Viewer.CanSeeMedications: true } site) return;
        // Only houses with a PlaceId above zero are read, and each failure becomes null so one
        // house cannot fail the rest. For PlaceIds 5, 0 and 9 where 9 fails, two requests run and
        // _boards becomes [board for 5, null], in house order as Task.WhenAll keeps it.
        var tasks = site.Houses.Where(h => h.PlaceId > 0)
            .Select(async h => { try { return await Api.GetPlaceBoardAsync(h.PlaceId); } catch { return null; } });
        var results = await Task.WhenAll(tasks);
        _boards = [.. results];
    }

    /// <summary>
    /// Notes come through their own KeptNotes instance, keyed by site id. A failure goes to the
    /// action line and leaves _notes as it was, so the site still shows.
    /// </summary>
    private async Task LoadNotesAsync()
    {
        try
        {
            var siteId = SiteId;
            await KeptNotes.RunAsync(KeptScreens.Key("residential.site-notes", siteId),
                () => Api.GetSiteNotesAsync(siteId), notes => _notes = notes, StateHasChanged);
        }
        catch (Exception ex) { _action = ex.ToUserMessage(); }
    }

    private KeptLoad KeptNotes => _keptNotes ??= KeptLoad.For(Provider);
    private KeptLoad? _keptNotes;

    /// <summary>Opens a note flow, on the note it names.</summary>
    private void OpenNoteFlow(string flow, int? noteId)
    {
        // The note id lets BuildFlowDrawer find the note for edit or delete; the add flow passes
        // null.
        _flowNoteId = noteId;
        _flow = flow;
    }

    /// <summary>
    /// The summary cells that pick the notes pane: its name, the count, the word beside it
    /// and a tone.
    /// </summary>
    private List<ResidentialCentreRules.PaneCell>? NotesCells
    {
        // Builds the cells afresh on each access.
        get
        {
            // Null until notes are loaded, so BuildNotes shows no pane bar.
            if (_notes is not { } n) return null;
            var cells = new List<ResidentialCentreRules.PaneCell>();
            // The Recent cell appears only when the briefing says the viewer sees notes. The local
            // named read counts pending items: with 4 items and 1 pending, the cell shows "4", "1
            // new" and the warn tone.
            if (_brief is { SeesNotes: true })
            {
                var recent = SiteItems;
                var read = recent.Count(i => i.Pending);
                cells.Add(new ResidentialCentreRules.PaneCell(PaneRecent,
                    recent.Count.ToString(ResidentialCentreRules.Nz),
                    recent.Count == 0 ? "Nothing posted lately" : read > 0 ? $"{read} new" : "All read",
                    read > 0 ? "warn" : null));
            }
            // The zero check also keeps Max from running on an empty list, where it would throw;
            // otherwise the latest WrittenAt is shown on the NZ clock as day and short month.
            cells.Add(new ResidentialCentreRules.PaneCell(PaneSiteNotes,
                n.Notes.Count.ToString(ResidentialCentreRules.Nz),
                n.Notes.Count == 0 ? "None yet" : "Latest " +
                    Raldalio.Core.Time.NzClock.FromUtc(n.Notes.Max(x => x.WrittenAt)).ToString("d MMM", ResidentialCentreRules.Nz),
                null));
            // Shown only with CanSeeReceipts. An entry counts as unread when any of its readers
            // has no ReadAt, so 3 entries with one partly unread give "1 not read by everyone".
            // The pane name "Read by" is matched literally in BuildNotes.
            if (n.CanSeeReceipts)
            {
                var unread = n.ReadBy.Count(r => r.Readers.Any(x => x.ReadAt == null));
                cells.Add(new ResidentialCentreRules.PaneCell("Read by",
                    n.ReadBy.Count.ToString(ResidentialCentreRules.Nz),
                    n.ReadBy.Count == 0 ? "Nothing posted lately" : unread > 0 ? $"{unread} not read by everyone" : "Read by everyone",
                    unread > 0 ? "warn" : null));
            }
            // BuildNotes draws the bar only when there is more than one cell, so a lone Site notes
            // cell shows no bar.
            return cells;
        }
    }

    /// <summary>
    /// The user's pick wins. Otherwise the pane opens on Recent when the briefing sees notes and
    /// has items for this site, and on Site notes in every other case. OnParametersSetAsync clears
    /// the pick for each new site.
    /// </summary>
    private string NotesPane => _notesPane ?? (_brief is { SeesNotes: true } && SiteItems.Count > 0 ? PaneRecent : PaneSiteNotes);

    private const string PaneSiteNotes = "Site notes", PaneRecent = "Recent";
    private EntryBriefingDto? _brief;
    private bool _briefFailed;

    /// <summary>
    /// Empty until both briefing and site are loaded; otherwise it keeps the briefing items that
    /// ResidentialCentreRules.BriefingFor ties to this site id or its house ids. It is recomputed
    /// on every access.
    /// </summary>
    private List<BriefingItemDto> SiteItems =>
        _brief is null || _site is null ? [] : ResidentialCentreRules.BriefingFor(_site.Id, [.. _site.Houses.Select(h => h.Id)], _brief.Items);

    /// <summary>
    /// Whether the houses list, as last read, gates entry organisation-wide. Null when the
    /// houses list has not been read.
    /// </summary>
    private bool? KnownGated =>
        Last.Get<HousesCentreDto>("residential.houses") is { } houses
            ? houses.Briefing == HouseBriefingMode.ApplyOrganisationWide
            : null;

    /// <summary>
    /// OpenSite ends the hold. With the briefing loaded and its gate applying, the page stays held
    /// while an item is pending or after an acknowledgement made while held (_readHere), so the
    /// reader stays up until the user opens the site. With the briefing not loaded or failed, the
    /// page is held unless the houses list is known not to gate, so KnownGated null holds and false
    /// releases. With a loaded briefing whose gate does not apply, the page is not held.
    /// </summary>
    private bool Held => !_opened && (_brief is { GateApplies: true }
        ? _readHere || SiteItems.Any(i => i.Pending)
        : _brief is null && KnownGated != false);

    private bool _opened, _readHere;

    /// <summary>
    /// A failure leaves _brief null and sets _briefFailed, which the held reader receives along
    /// with a retry that calls back here.
    /// </summary>
    private async Task LoadBriefAsync()
    {
        _briefFailed = false;
        try { _brief = await Api.GetEntryBriefingAsync(); }
        catch (Exception) { _brief = null; _briefFailed = true; }
    }

    /// <summary>
    /// Held is taken before the call, so an acknowledgement made while held keeps the page held
    /// through _readHere even once nothing is pending. The briefing is read again even when the
    /// service reports a problem, so pending flags stay current.
    /// </summary>
    private async Task AcknowledgeAsync(BriefingItemDto item)
    {
        var wasHeld = Held;
        var result = await Api.AcknowledgeEntryBriefingItemAsync(
            new BriefingReceiptRequest { Kind = item.Kind, ItemId = item.ItemId });
        if (result.Problem is not null) _action = result.Problem;
        if (wasHeld) _readHere = true;
        await LoadBriefAsync();
    }

    private void OpenSite()
    {
        // Clears the hold for this site until SiteId changes, then records the trail entry that
        // Remember skipped while held.
        _opened = true;
        _action = null;
        Remember();
    }

    /// <summary>
    /// A change made in the open record's drawer: read that record again, then the site.
    /// </summary>
    private async Task RecordChangedAsync()
    {
        // Keeps the drawer open on fresh data when the record reads again; if that read fails, the
        // old record stays and only the site is reloaded.
        var r = _record;
        if (r is not null && await ReadRecordAsync(r.Kind, r.Id, r.HouseId) is { } fresh) _record = fresh;
        await LoadAsync();
    }

    /// <summary>
    /// A flow is done: note flows read the notes again, and a site left empty follows the
    /// house the flow names.
    /// </summary>
    private async Task DoneAsync((string? Action, int? AddedHouse) result)
    {
        // Taken before _flow is cleared, since only note flows need the notes read again.
        var noteFlow = _flow is "site.note.add" or "site.note.edit" or "site.note.delete";
        _flow = null;
        _flowNoteId = null;
        _action = result.Action;
        await LoadAsync();
        if (noteFlow) await LoadNotesAsync();
        // Only when the reload finds the site missing and the result names an id other than SiteId
        // does the page move on, to ResidentialCentre.SiteUrl of that id.
        if (_missing && result.AddedHouse is { } added && added != SiteId)
            Nav.NavigateTo(ResidentialCentre.SiteUrl(added, true));
    }

    /// <summary>
    /// Carries the possibly null site from Kept's loader to its apply callback as one value.
    /// </summary>
    private sealed record SiteRead(SiteDto? Site);

    private async Task OpenRecord(SiteRecordRowDto r)
    {
        // Maps Hazard to "hazard", Maintenance to "task" and anything else to "firelog";
        // ReadRecordAsync and RecordCtx branch on these strings. When the record opens, _flow is
        // cleared so the flow drawer does not render alongside it.
        if (await ReadRecordAsync(r.Kind == SiteRecordKind.Hazard ? "hazard" : r.Kind == SiteRecordKind.Maintenance ? "task" : "firelog", r.Id, r.HouseId) is { } open)
        {
            _flow = null;
            _record = open;
        }
        else
        {
            // Not readable here: go to the record on its own house's page.
            Nav.NavigateTo(r.Kind == SiteRecordKind.Maintenance
                ? ResidentialCentre.HouseUrl(r.HouseId, "property", "Maintenance", true)
                : ResidentialCentre.HouseUrl(r.HouseId, "safety", r.Kind == SiteRecordKind.Hazard ? "Hazards" : "Fire safety", true));
        }
    }

    /// <summary>
    /// The record's house with its property or safety, or null when they cannot be read.
    /// </summary>
    private async Task<OpenSiteRecord?> ReadRecordAsync(string kind, int id, int houseId)
    {
        // The reads start together. A "task" needs the house property, any other kind needs its
        // safety, and the unused one is an already completed null task, so Task.WhenAll can wait
        // on all three. Any exception, or a null house, gives null, and OpenRecord then navigates
        // to the house page.
        try
        {
            var house = Api.GetHouseAsync(houseId);
            var property = kind == "task" ? Api.GetHousePropertyAsync(houseId) : Task.FromResult<HousePropertyDto?>(null);
            var safety = kind == "task" ? Task.FromResult<HouseSafetyDto?>(null) : Api.GetHouseSafetyAsync(houseId);
            await Task.WhenAll(house, property, safety);
            return house.Result is { } h
                ? new OpenSiteRecord(kind, id, houseId, h, property.Result, safety.Result)
                : null;
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Finds the row by id in the freshly read lists; if it is not there, the context carries a
    /// null item. Any kind other than "task" or "hazard" is treated as a fire log.
    /// </summary>
    private static HouseFlows.Ctx RecordCtx(OpenSiteRecord r) => r.Kind switch
    {
        "task" => new HouseFlows.Ctx(r.House, Property: r.Property,
            Task: r.Property?.Tasks.FirstOrDefault(x => x.Id == r.Id)),
        "hazard" => new HouseFlows.Ctx(r.House, Safety: r.Safety,
            Hazard: r.Safety?.Hazards.FirstOrDefault(x => x.Id == r.Id)),
        _ => new HouseFlows.Ctx(r.House, Safety: r.Safety,
            FireLog: r.Safety?.FireLogs.FirstOrDefault(x => x.Id == r.Id)),
    };

    /// <summary>
    /// Holds the record's kind string, its ids and the reads that RecordCtx builds the drawer
    /// context from.
    /// </summary>
    private sealed record OpenSiteRecord(string Kind, int Id, int HouseId,
        HouseDto House, HousePropertyDto? Property, HouseSafetyDto? Safety);

    // The shared record open in its drawer.
    private OpenSiteRecord? _record;

    /// <summary>The record's drawer is done: close it, show its line, read the site again.</summary>
    private async Task RecordDoneAsync((string? Action, int? AddedHouse) result)
    {
        // Closes the drawer before reloading, so the page shows the action line on the reread
        // site.
        _record = null;
        _action = result.Action;
        await LoadAsync();
    }

    /// <summary>
    /// Anything that is not FireSafety or Hazard reads as "Maintenance"; the Kind column filters
    /// and groups on this word.
    /// </summary>
    private static string KindWord(SiteRecordKind k) => k switch
    {
        SiteRecordKind.FireSafety => "Fire safety",
        SiteRecordKind.Hazard => "Hazard",
        _ => "Maintenance",
    };

    /// <summary>
    /// "Overdue" and "Fail" give error; "Due soon", "Action required" and any state ending in
    /// "High" (ordinal, case-sensitive) give warn. Null or anything else gives an empty string,
    /// which the State column turns into no tone.
    /// </summary>
    private static string StateTone(SiteRecordRowDto r) => r.State switch
    {
        "Overdue" or "Fail" => "error",
        "Due soon" or "Action required" => "warn",
        var s when s is not null && s.EndsWith("High", StringComparison.Ordinal) => "warn",
        _ => "",
    };

    // The cell fragments are the centre's; these forward to them.
    private static RenderFragment Two(string top, string? sub, string? tone) => ResidentialCentre.Two(top, sub, tone);

    /// <summary>
    /// Forwards to the centre's muted cell.
    /// </summary>
    private static RenderFragment Muted(string text) => ResidentialCentre.Muted(text);

    /// <summary>
    /// An expression-bodied property, so each access builds a new column array. Name shows short
    /// code and suburb joined with " · ", skipping blanks. Residents gets the error tone when
    /// Current exceeds Capacity. Certification sorts by expiry as yyyy-MM-dd text, which orders the
    /// same way as the dates, with no expiry as "9999" after every date. Expired gives error; an
    /// expiry fewer than 60 days after the site's Today gives warn, so 45 days warns and 90 does
    /// not. _site! relies on BuildHouses running only with a site.
    /// </summary>
    private IReadOnlyList<GridColumn<HouseRowDto>> _houseColumns => new[]
    {
        new GridColumn<HouseRowDto>
        {
            Key = "name", Label = "House", Width = "minmax(210px,1.3fr)", Noun = "house",
            Groupable = false,
            Value = r => r.Name,
            Sub = r => string.Join(" · ", new[] { r.ShortCode, r.Suburb }.Where(x => !string.IsNullOrWhiteSpace(x))),
            Render = r => Two(r.Name, string.Join(" · ", new[] { r.ShortCode, r.Suburb }.Where(x => !string.IsNullOrWhiteSpace(x))), null),
        },
        new GridColumn<HouseRowDto>
        {
            Key = "occ", Label = "Residents", Width = "minmax(130px,0.7fr)", Noun = "occupancy",
            Groupable = false,
            Value = r => HouseRules.Occupancy(r.Current, r.Capacity),
            SortValue = r => r.Current, SortLabels = ("fewest first", "most first"),
            Render = r => Two(HouseRules.Occupancy(r.Current, r.Capacity),
                r.Current == 0 && r.MovingIn == 0 ? "No residents" : HouseRules.OccupancyWord(r.Current, r.MovingIn, r.Capacity),
                r.Current > r.Capacity ? "error" : null),
        },
        new GridColumn<HouseRowDto>
        {
            Key = "away", Label = "Away now", Width = "minmax(120px,0.6fr)", Noun = "away",
            Groupable = false,
            Value = r => r.AwayNow == 0 ? "Nobody away" : $"{r.AwayNow} away",
            SortValue = r => r.AwayNow,
            Render = r => r.AwayNow == 0 ? Muted("Nobody away") : Two($"{r.AwayNow} away", null, "warn"),
        },
        new GridColumn<HouseRowDto>
        {
            Key = "staff", Label = "Staff", Width = "minmax(90px,0.5fr)", Noun = "staff",
            Groupable = false,
            Value = r => ResidentialCentreRules.Plural(r.StaffCount, "person", "people"),
            SortValue = r => r.StaffCount,
        },
        new GridColumn<HouseRowDto>
        {
            Key = "cert", FilterSection = "What", Label = "Certification", Width = "minmax(150px,0.8fr)",
            Filter = true, Groupable = true,
            Noun = "certification",
            Value = r => ResidentialCentreRules.CertificationWord(r.Certification),
            SortValue = r => r.CertificationExpiry is { } e ? e.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : "9999",
            Render = r => Two(ResidentialCentreRules.CertificationWord(r.Certification),
                r.CertificationExpiry is { } e
                    ? (r.Certification == HouseCertificationStatus.Expired ? "Expired " : "Until ") + ResidentialCentreRules.Day(e)
                    : null,
                r.Certification == HouseCertificationStatus.Expired ? "error"
                    : r.CertificationExpiry is { } x && (x - _site!.Today).TotalDays < 60 ? "warn" : null),
        },
        new GridColumn<HouseRowDto>
        {
            Key = "manager", FilterSection = "Who", Label = "House manager", Width = "minmax(130px,0.7fr)",
            FilterKind = GridFilterKind.Picker,
            Groupable = true, Tone = "muted",
            Noun = "house manager",
            Value = r => r.HouseManager ?? "Not set",
        },
        new GridColumn<HouseRowDto>
        {
            Key = "status", FilterSection = "Status", Label = "Status", Width = "minmax(90px,0.5fr)",
            Filter = true, Groupable = true,
            Noun = "status",
            Value = r => ResidentialCentreRules.StatusWord(r.Status),
        },
        GridColumn<HouseRowDto>.RecordId(r => r.Id),
    };

    /// <summary>
    /// Rebuilt on each access. State shows a muted "None" when null. Day sorts as yyyy-MM-dd text
    /// with undated rows as "9999", after any date. Houses displays the house names and sorts by
    /// their count.
    /// </summary>
    private IReadOnlyList<GridColumn<SiteRecordRowDto>> _recordColumns => new[]
    {
        new GridColumn<SiteRecordRowDto>
        {
            Key = "what", Label = "Record", Width = "minmax(220px,1.4fr)", Noun = "record",
            Groupable = false,
            Value = r => r.Title,
        },
        new GridColumn<SiteRecordRowDto>
        {
            Key = "kind", FilterSection = "What", Label = "Kind", Width = "minmax(120px,0.6fr)",
            Filter = true, Groupable = true, Tone = "muted",
            Noun = "kind",
            Value = r => KindWord(r.Kind),
        },
        new GridColumn<SiteRecordRowDto>
        {
            Key = "state", FilterSection = "Status", Label = "State", Width = "minmax(120px,0.6fr)",
            Filter = true, Groupable = true,
            Noun = "state",
            Value = r => r.State ?? "None",
            Render = r => r.State is null ? Muted("None") : Two(r.State, null, StateTone(r) is { Length: > 0 } t ? t : null),
        },
        new GridColumn<SiteRecordRowDto>
        {
            Key = "on", Label = "Day", Width = "minmax(120px,0.6fr)", Noun = "day",
            Groupable = false,
            Value = r => r.On is { } d ? ResidentialCentreRules.Day(d) : "No date",
            SortValue = r => r.On is { } d ? d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : "9999",
            Render = r => r.On is { } d ? Two(ResidentialCentreRules.Day(d), null, null) : Muted("No date"),
        },
        new GridColumn<SiteRecordRowDto>
        {
            Key = "houses", FilterSection = "Where", Label = "Houses", Width = "minmax(160px,1fr)", Noun = "houses",
            Groupable = false,
            Value = r => string.Join(", ", r.Houses.Select(h => h.Name)),
            SortValue = r => r.Houses.Count, SortLabels = ("fewest first", "most first"),
        },
        GridColumn<SiteRecordRowDto>.RecordId(r => r.Id),
    };

    /// <summary>
    /// Rebuilt on each access. Name marks contractors underneath. Position shows "Not set" for
    /// null, and Houses sorts by how many houses a person is on.
    /// </summary>
    private IReadOnlyList<GridColumn<SiteStaffRowDto>> _staffColumns => new[]
    {
        new GridColumn<SiteStaffRowDto>
        {
            Key = "name", Label = "Name", Width = "minmax(200px,1.2fr)", Noun = "name",
            Groupable = false,
            Value = r => r.Name,
            Render = r => Two(r.Name, r.Contractor ? "Contractor" : null, null),
        },
        new GridColumn<SiteStaffRowDto>
        {
            Key = "position", FilterSection = "Who", Label = "Position", Width = "minmax(160px,0.9fr)",
            Filter = true, Groupable = true, Tone = "muted",
            Noun = "position",
            Value = r => r.Position ?? "Not set",
        },
        new GridColumn<SiteStaffRowDto>
        {
            Key = "houses", FilterSection = "Where", Label = "Houses", Width = "minmax(160px,1fr)", Noun = "houses",
            Groupable = false,
            Value = r => string.Join(", ", r.Houses),
            SortValue = r => r.Houses.Count, SortLabels = ("fewest first", "most first"),
        },
        GridColumn<SiteStaffRowDto>.RecordId(r => r.UserId),
    };

    /// <summary>
    /// LastRead feeds KnownGated, SessionTrail takes Remember's entries, and the provider is passed
    /// to KeptLoad.For and NavigationTracker.
    /// </summary>
    [Inject] private LastRead Last { get; set; } = default!;
    [Inject] private SessionTrail Trail { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    // One trail entry per site, on the tab in view.
    private void Remember()
    {
        // Nothing is recorded before a site loads or while Held. The entry is keyed by site path
        // so each site has one entry, labelled with the open tab or "Roster", and its link reopens
        // that tab.
        if (_site is not { } s || Held) return;
        var link = $"/residential/site/{s.Id}?tab={_tab}&in=1";
        Trail.Record(new TrailEntry($"residential/site/{s.Id}", s.Name, TrailKind.Place, "Residential",
            Tabs(s).FirstOrDefault(t => t.Key == _tab)?.Label ?? "Roster", null, DateTimeOffset.Now, link));
    }

    /// <summary>
    /// TabShown is called before _tab changes, so it receives both the old and the new key; the
    /// roster actions are cleared because their buttons belong to the roster tab.
    /// </summary>
    private void SetTab(string key)
    {
        NavigationTracker.TabShown(Provider, $"/residential/site/{SiteId}", _tab, key);
        _tab = key;
        _rosterActs = HouseRosterPane.Acts.None;
        Remember();
    }

    /// <summary>
    /// Notes has no count until notes load; the other counts come from the site.
    /// </summary>
    private List<DsTabBar.Tab> Tabs(SiteDto s) =>
    [
        new(RosterTab, "Roster", null, "clock"),
        new(NotesTab, "Notes", _notes?.Notes.Count.ToString(ResidentialCentreRules.Nz), "note"),
        new(HousesTab, "Houses", s.Houses.Count.ToString(ResidentialCentreRules.Nz), "home"),
        new(StaffTab, "Staff", s.Staff.Count.ToString(ResidentialCentreRules.Nz), "people"),
        new(RecordsTab, "Records", s.Records.Count.ToString(ResidentialCentreRules.Nz), "shield"),
    ];

    /// <summary>
    /// Sequence numbers are fixed literals at each call site, as Blazor's diffing expects. Until a
    /// site loads, a plain Residential header stands in for the site head.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost rs");
        if (_site is { } site)
        {
            BuildHead(builder, site);
        }
        else
        {
            builder.OpenComponent<DsCentreHeader>(2);
            builder.AddComponentParameter(3, "Icon", "home");
            builder.AddComponentParameter(4, "Title", "Residential");
            builder.CloseComponent();
        }
        // The body is wrapped in a cascading value named GridExportScope that carries the site
        // name, null while loading, so the grids inside can read it.
        builder.OpenComponent<CascadingValue<string>>(5);
        builder.AddComponentParameter(6, "Name", "GridExportScope");
        builder.AddComponentParameter(7, "Value", _site?.Name);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)BuildBody);
        builder.CloseComponent();
        // The flow drawer needs the site, so a flow set before the site loads waits; the record
        // drawer renders whenever a record is open.
        if (_site is { } flowSite && _flow is { } flow) BuildFlowDrawer(builder, flowSite, flow);
        if (_record is { } record) BuildRecordDrawer(builder, record);
        builder.CloseElement();
    }

    /// <summary>
    /// The back button goes to the site list. The code badge falls back to initials from the name.
    /// The actions and tab strip are left out while Held, so the reader's way forward is to
    /// acknowledge items or open the site.
    /// </summary>
    private void BuildHead(RenderTreeBuilder builder, SiteDto site)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "centre-head");
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", "rs-ibtn");
        builder.AddAttribute(15, "title", "All sites");
        builder.AddAttribute(16, "aria-label", "All sites");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/residential?in=1")));
        builder.OpenComponent<DsStrokeIcon>(18);
        builder.AddComponentParameter(19, "Kind", "back");
        builder.AddComponentParameter(20, "Size", "14px");
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "rs-code");
        builder.AddAttribute(23, "aria-hidden", "true");
        builder.AddContent(24, site.ShortCode ?? ResidentialCentreRules.Initials(site.Name));
        builder.CloseElement();
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "centre-titles");
        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "class", "centre-title-row");
        builder.OpenElement(29, "h1");
        builder.AddAttribute(30, "class", "centre-title");
        builder.AddContent(31, site.Name);
        builder.CloseElement();
        builder.AddMarkupContent(32, "<span class=\"rs-bdg\" data-tone=\"ok\"><i></i>Site</span>");
        builder.OpenComponent<DsRecordId>(33);
        builder.AddComponentParameter(34, "Kind", "Site");
        builder.AddComponentParameter(35, "Id", site.Id);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(36, "span");
        builder.AddAttribute(37, "class", "centre-meta");
        builder.AddContent(38, ResidentialCentreRules.SiteMeta(site));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(39, "<span class=\"centre-gap\"></span>");
        if (!Held) BuildActions(builder, site);
        builder.CloseElement();
        if (!Held)
        {
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "centre-strip");
            builder.OpenComponent<DsTabBar>(92);
            builder.AddComponentParameter(93, "Label", site.Name + " tabs");
            builder.AddComponentParameter(94, "Tabs", (IReadOnlyList<DsTabBar.Tab>)Tabs(site));
            builder.AddComponentParameter(95, "Value", _tab);
            builder.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Header buttons depend on viewer rights and the open tab. Move needs more than one house or a
    /// MoveTo target, Add needs CanCreateOrClose or a joinable house, and the roster buttons follow
    /// the pane's reported acts and call it through _rosterPane.
    /// </summary>
    private void BuildActions(RenderTreeBuilder builder, SiteDto site)
    {
        builder.OpenElement(40, "span");
        builder.AddAttribute(41, "class", "centre-actions");
        builder.OpenComponent<DsExportMenu>(42);
        builder.CloseComponent();
        if (site.Viewer.CanSetStaffing)
            Band<DsButtonControl>(builder, 45, "Staffing", "users", () => _flow = "site.staffing");
        if (site.Viewer.CanChangeHouse)
        {
            Band<DsButtonControl>(builder, 50, "Edit site", "pencil", () => _flow = "site.edit");
            if (_tab == HousesTab && (site.HouseCount > 1 || site.MoveTo.Count > 0))
                Band<DsButtonControl>(builder, 55, "Move a house", null, () => _flow = "site.moveHouse");
            if (_tab == HousesTab && (site.Viewer.CanCreateOrClose || site.Joinable.Count > 0))
                Band<DsButtonPrimary>(builder, 60, "Add a house", null, () => _flow = "site.addHouse");
        }
        if (_tab == NotesTab && _notes is { CanAdd: true })
            Band<DsButtonPrimary>(builder, 65, "Add a note", null, () => OpenNoteFlow("site.note.add", null));
        if (_tab == RosterTab)
        {
            if (_rosterActs.ResidentAppointment)
                Band<DsButtonControl>(builder, 70, "Resident appointment", null, () => _rosterPane?.NewResidentTime());
            if (_rosterActs.NewShift)
                Band<DsButtonPrimary>(builder, 75, "New shift", null, () => _rosterPane?.NewShift());
        }
        builder.CloseElement();
    }

    // One band-sized header button.
    private void Band<TButton>(RenderTreeBuilder builder, int seq, string label, string? icon, Action act)
        where TButton : IComponent
    {
        // Each call uses seq through seq+4, so call sites are spaced by five (45, 50 … 75). When
        // there is no icon, seq+2 is skipped, which is allowed because sequence numbers need not
        // be consecutive.
        builder.OpenComponent<TButton>(seq);
        builder.AddComponentParameter(seq + 1, "Label", label);
        if (icon is not null) builder.AddComponentParameter(seq + 2, "Icon", icon);
        builder.AddComponentParameter(seq + 3, "Size", "band");
        builder.AddComponentParameter(seq + 4, "OnClick", EventCallback.Factory.Create(this, act));
        builder.CloseComponent();
    }

    /// <summary>
    /// The checks run in order: missing site, read failure, loading, held reader, then the open
    /// tab; only one of them renders.
    /// </summary>
    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "centre-body");
        if (_missing)
        {
            builder.AddMarkupContent(102, "<div class=\"rs-none\" role=\"status\"><b>That site is not one you can open</b>\r\n                <span>None of its houses is in your teams. <a href=\"/residential\">All sites</a></span></div>");
        }
        else if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(103);
            builder.AddComponentParameter(104, "Title", "The site did not load");
            builder.AddComponentParameter(105, "Message", failure);
            builder.AddComponentParameter(106, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(107, "button");
                retry.AddAttribute(108, "class", "pctl");
                retry.AddAttribute(109, "type", "button");
                // Retry calls LoadAsync again, which clears _failure before reading.
                retry.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(111, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_site is null)
        {
            builder.OpenComponent<DsStateLoading>(112);
            builder.AddComponentParameter(113, "Label", "Loading the site");
            builder.CloseComponent();
        }
        else if (Held)
        {
            BuildActionLine(builder, 115);
            builder.OpenComponent<BriefingReader>(120);
            builder.AddComponentParameter(121, "Held", true);
            // Items is null rather than empty while the briefing is not loaded, and Failed tells
            // the reader a briefing read failed.
            builder.AddComponentParameter(122, "Items", _brief is null ? null : SiteItems);
            builder.AddComponentParameter(123, "Failed", _briefFailed);
            builder.AddComponentParameter(124, "Title", "Read these before you open " + _site.Name);
            builder.AddComponentParameter(125, "Sub", "Notes, hazards and incidents you have not read yet. The site opens once each one is acknowledged.");
            builder.AddComponentParameter(126, "OpenLabel", "Open the site");
            builder.AddComponentParameter(127, "AllRead", $"You have read everything waiting at {_site.Name}. Each one stays under Notes on the site.");
            // Not-given medicine notes come from the boards that OnParametersSetAsync read only
            // while held.
            builder.AddComponentParameter(128, "Medicines", ResidentialCentreRules.NotGivenNotes(_boards));
            builder.AddComponentParameter(129, "OnOpen", EventCallback.Factory.Create(this, OpenSite));
            builder.AddComponentParameter(130, "OnRetry", EventCallback.Factory.Create(this, LoadBriefAsync));
            builder.AddComponentParameter(131, "OnAcknowledge", EventCallback.Factory.Create<BriefingItemDto>(this, AcknowledgeAsync));
            builder.CloseComponent();
        }
        else
        {
            BuildActionLine(builder, 135);
            // An unknown _tab renders nothing after the action line.
            switch (_tab)
            {
                case RosterTab:
                    BuildRoster(builder, _site);
                    break;
                case HousesTab:
                    BuildHouses(builder, _site);
                    break;
                case StaffTab:
                    BuildStaff(builder, _site);
                    break;
                case NotesTab:
                    BuildNotes(builder, _site);
                    break;
                case RecordsTab:
                    BuildRecords(builder, _site);
                    break;
            }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Uses seq through seq+3; the callers pass 115 and 135, leaving room before the numbers used
    /// next.
    /// </summary>
    private void BuildActionLine(RenderTreeBuilder builder, int seq)
    {
        if (_action is not { } action) return;
        builder.OpenElement(seq, "div");
        builder.AddAttribute(seq + 1, "class", "rs-action");
        builder.AddAttribute(seq + 2, "role", "status");
        builder.AddContent(seq + 3, action);
        builder.CloseElement();
    }

    /// <summary>
    /// The key joins site id, MinOnSite and WeeklyBudgetHours, so a change to any of them makes
    /// Blazor discard and recreate the roster pane. The reference capture gives the header buttons
    /// the live pane.
    /// </summary>
    private void BuildRoster(RenderTreeBuilder builder, SiteDto site)
    {
        builder.OpenComponent<AwayNowCard>(140);
        builder.AddComponentParameter(141, "Rows", site.AwayNow);
        builder.AddComponentParameter(142, "ShowHouse", true);
        builder.AddComponentParameter(143, "Card", true);
        builder.CloseComponent();
        builder.OpenComponent<HouseRosterPane>(144);
        builder.AddComponentParameter(145, "Site", site);
        builder.AddComponentParameter(146, "OnActs", EventCallback.Factory.Create<HouseRosterPane.Acts>(this, acts => _rosterActs = acts));
        builder.SetKey($"site{site.Id}:{site.MinOnSite}:{site.WeeklyBudgetHours}");
        builder.AddComponentReferenceCapture(147, pane => _rosterPane = (HouseRosterPane)pane);
        builder.CloseComponent();
    }

    /// <summary>
    /// A row click goes to that house's page; the grid keeps its state under
    /// "residential.site.houses".
    /// </summary>
    private void BuildHouses(RenderTreeBuilder builder, SiteDto site)
    {
        builder.OpenComponent<DsDataGrid<HouseRowDto>>(150);
        builder.AddComponentParameter(151, "StateKey", "residential.site.houses");
        builder.AddComponentParameter(152, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(153, "Columns", _houseColumns);
        builder.AddComponentParameter(154, "Rows", site.Houses);
        builder.AddComponentParameter(155, "RowKey", new Func<HouseRowDto, object>(r => r.Id));
        builder.AddComponentParameter(156, "InitialSort", new GridSort("name", false));
        builder.AddComponentParameter(157, "PopOut", false);
        builder.AddComponentParameter(158, "OnRowClick", EventCallback.Factory.Create<HouseRowDto>(this,
            r => Nav.NavigateTo(ResidentialCentre.HouseUrl(r.Id, null, null, true))));
        builder.AddComponentParameter(159, "SearchPlaceholder", "Search houses");
        builder.AddComponentParameter(160, "CountNoun", new GridCountNoun("house", HousesTab));
        builder.AddComponentParameter(161, "EmptyTitle", "No house you reach");
        builder.SetKey("rs.site.houses");
        builder.CloseComponent();
    }

    /// <summary>
    /// A row click goes to the person's profile route; rows are keyed by UserId.
    /// </summary>
    private void BuildStaff(RenderTreeBuilder builder, SiteDto site)
    {
        builder.OpenComponent<DsDataGrid<SiteStaffRowDto>>(170);
        builder.AddComponentParameter(171, "StateKey", "residential.site.staff");
        builder.AddComponentParameter(172, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(173, "Columns", _staffColumns);
        builder.AddComponentParameter(174, "Rows", site.Staff);
        builder.AddComponentParameter(175, "RowKey", new Func<SiteStaffRowDto, object>(r => r.UserId));
        builder.AddComponentParameter(176, "InitialSort", new GridSort("name", false));
        builder.AddComponentParameter(177, "PopOut", false);
        builder.AddComponentParameter(178, "OnRowClick", EventCallback.Factory.Create<SiteStaffRowDto>(this,
            r => Nav.NavigateTo(HouseFlows.ProfileRoute(r.UserId))));
        builder.AddComponentParameter(179, "SearchPlaceholder", "Search staff");
        builder.AddComponentParameter(180, "CountNoun", new GridCountNoun("staff member", StaffTab));
        builder.AddComponentParameter(181, "EmptyTitle", "Nobody is on the staff of these houses");
        builder.AddComponentParameter(182, "EmptyNote", "Staff are added to each house, in its Staff tab.");
        builder.SetKey("rs.site.staff");
        builder.CloseComponent();
    }

    /// <summary>
    /// Each bar button sets _notesPane to its pane name, and the selected one carries aria-selected
    /// and data-on; a null data-on drops the attribute.
    /// </summary>
    private void BuildNotes(RenderTreeBuilder builder, SiteDto site)
    {
        if (NotesCells is { Count: > 1 } cells)
        {
            builder.OpenElement(190, "div");
            builder.AddAttribute(191, "class", "rs-sbar");
            builder.AddAttribute(192, "role", "tablist");
            builder.AddAttribute(193, "aria-label", "Notes panes");
            foreach (var cell in cells)
            {
                builder.OpenElement(194, "button");
                builder.AddAttribute(195, "type", "button");
                builder.AddAttribute(196, "class", "rs-sc");
                builder.AddAttribute(197, "role", "tab");
                builder.AddAttribute(198, "aria-selected", cell.Pane == NotesPane ? "true" : "false");
                builder.AddAttribute(199, "data-on", cell.Pane == NotesPane ? "1" : null);
                builder.AddAttribute(200, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _notesPane = cell.Pane));
                builder.OpenElement(201, "b");
                builder.AddContent(202, cell.Value);
                builder.OpenElement(203, "i");
                builder.AddContent(204, cell.Pane);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(205, "span");
                builder.AddAttribute(206, "data-tone", cell.Tone);
                builder.AddContent(207, cell.Fact);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // Recent uses a briefing reader that is not held, so acknowledging here refreshes the
        // briefing without gating the page.
        if (NotesPane == PaneRecent)
        {
            builder.OpenComponent<BriefingReader>(210);
            builder.AddComponentParameter(211, "Held", false);
            builder.AddComponentParameter(212, "Items", SiteItems);
            builder.AddComponentParameter(213, "Label", "Recent notes");
            builder.AddComponentParameter(214, "Empty", "Nothing has been posted at this site or your houses on it in the days your organisation looks back.");
            builder.AddComponentParameter(215, "OnAcknowledge", EventCallback.Factory.Create<BriefingItemDto>(this, AcknowledgeAsync));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<HouseNotesPane>(220);
            builder.AddComponentParameter(221, "Site", site);
            // Only the "Read by" pane name is passed through; Site notes passes null.
            builder.AddComponentParameter(222, "Pane", NotesPane == "Read by" ? "Read by" : null);
            builder.AddComponentParameter(223, "Notes", _notes);
            builder.AddComponentParameter(224, "OnFlow", EventCallback.Factory.Create<(string, int?)>(this,
                f => OpenNoteFlow(f.Item1, f.Item2)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Rows from different kinds can share an id, so the key is the kind's numeric value times
    /// 1,000,000 plus the id: kind 1 with id 42 gives 1000042. Keys stay distinct only while ids
    /// are below 1,000,000. The grid opens grouped by kind.
    /// </summary>
    private void BuildRecords(RenderTreeBuilder builder, SiteDto site)
    {
        builder.OpenComponent<DsDataGrid<SiteRecordRowDto>>(230);
        builder.AddComponentParameter(231, "StateKey", "residential.site.records");
        builder.AddComponentParameter(232, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(233, "Columns", _recordColumns);
        builder.AddComponentParameter(234, "Rows", site.Records);
        builder.AddComponentParameter(235, "RowKey", new Func<SiteRecordRowDto, object>(r => (int)r.Kind * 1000000 + r.Id));
        builder.AddComponentParameter(236, "InitialGroup", "kind");
        builder.AddComponentParameter(237, "OnRowClick", EventCallback.Factory.Create<SiteRecordRowDto>(this, OpenRecord));
        builder.AddComponentParameter(238, "SearchPlaceholder", "Search shared records");
        builder.AddComponentParameter(239, "CountNoun", new GridCountNoun("record", RecordsTab));
        builder.AddComponentParameter(240, "EmptyTitle", "No records shared across these houses");
        builder.AddComponentParameter(241, "EmptyNote", RecordsNote);
        builder.SetKey("rs.site.records");
        builder.CloseComponent();
    }

    // The site's own flows open on a house that carries only the site's viewer and clock.
    private void BuildFlowDrawer(RenderTreeBuilder builder, SiteDto site, string flow)
    {
        // The note is looked up from the loaded notes by _flowNoteId, and the house carries only
        // the site's viewer, Today and Now. Closing clears the flow without a reload, OnDone goes
        // through DoneAsync, and OnChanged reloads the site only.
        var note = _flowNoteId is { } id ? _notes?.Notes.FirstOrDefault(n => n.Id == id) : null;
        var house = new HouseDto { Viewer = site.Viewer, Today = site.Today, Now = site.Now };
        builder.OpenComponent<HouseDrawer>(300);
        builder.AddComponentParameter(301, "Flow", flow);
        builder.AddComponentParameter(302, "Ctx", new HouseFlows.Ctx(house, Notes: _notes, Note: note, Site: site));
        builder.AddComponentParameter(303, "OnClose", EventCallback.Factory.Create(this, () =>
        {
            _flow = null;
            _flowNoteId = null;
        }));
        builder.AddComponentParameter(304, "OnDone", EventCallback.Factory.Create<(string?, int?)>(this, DoneAsync));
        builder.AddComponentParameter(305, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Closing drops the record without a reload. OnDone closes it and rereads the site, and
    /// OnChanged rereads the record and then the site.
    /// </summary>
    private void BuildRecordDrawer(RenderTreeBuilder builder, OpenSiteRecord record)
    {
        builder.OpenComponent<HouseDrawer>(310);
        builder.AddComponentParameter(311, "RecordKind", record.Kind);
        builder.AddComponentParameter(312, "Ctx", RecordCtx(record));
        builder.AddComponentParameter(313, "OnClose", EventCallback.Factory.Create(this, () => _record = null));
        builder.AddComponentParameter(314, "OnDone", EventCallback.Factory.Create<(string?, int?)>(this, RecordDoneAsync));
        builder.AddComponentParameter(315, "OnChanged", EventCallback.Factory.Create(this, RecordChangedAsync));
        builder.CloseComponent();
    }
}
