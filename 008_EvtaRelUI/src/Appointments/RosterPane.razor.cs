namespace EvtaRel.UI.Appointments;

using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

/// <summary>The roster grid pane and its behind-the-draw read-ahead.</summary>
public partial class RosterPane : ComponentBase, IAsyncDisposable
{
    private ShellZoom _laidOutAs;
    private bool _grouping;
    private string? _pickNote;
    private Grid.RosterMoveBar.MoveNote _moveNote;
    private int _moveSeq;
    private IJSObjectReference? _rosterJs;
    private IJSObjectReference? _escape;
    private bool _escapeAsked;

    private const string NotYoursToMove = "That shift is not one you can change, so it was not moved";

    private Task? _picksRead;
    private List<int>? _wanted;
    private bool _fromLast;
    private bool _lastTried;

    private const string MyTeamTitle = "My team";

    private bool _sheetClients;
    private ApptTeamPeopleDto? _teamPeople;
    private FreshnessSource _freshnessSource;
    private bool _picking;
    private Pop _pop;
    private DateTime _anchor;
    private int? _focus;
    private bool _seeded;
    private string? _view;
    private string? _layout;
    private string? _subject;
    private string? _openKey;
    private Timeline.TimesheetUnit? _unitPicked;
    private DateTime? _customFrom;
    private DateTime? _customTo;
    private DateTime? _initialDate;
    private int _version;
    private int _dayAsk;
    private ApptRosterDto? _roster;
    private string? _failure;
    private string? _summaryFailure;
    private bool _windowReading;
    private int _loadSeq;
    private int _summarySeq;
    private int _carSeq;
    private ApptPersonSummaryDto? _summary;
    private ApptReviewWorkersDto? _workers;
    private ApptPoolCarsDto? _cars;
    private RosterMenuRequest? _menu;
    private bool _panelWide;
    private List<ApptSpareDto>? _spare;
    private int _spareSeq;
    private double _rosterPx;
    private double _scrollPx;
    private double _availPx;
    private double? _zoomQp;
    private double? _hourPx;
    private (double?, double?)? _scrollAfter;
    private ElementReference _root;
    private IJSObjectReference? _module;
    private IJSObjectReference? _watch;
    private DotNetObjectReference<RosterPane>? _self;

    private const string SpareReading = "roster.spare";

    private RenderMeter _renderMeter;

    /// <summary>The most read-ahead windows kept at once.</summary>
    private const int AheadMost = 6;

    private int _aheadSeq;

    /// <summary>The key a later view must ask to take them.</summary>
    private string AheadKey(DateTime from, DateTime to) =>
        $"{Whose}|{Person}|{ClientId}|{string.Join(',', Whose != ShellWhose.Team ? Array.Empty<int>() : TeamRead(_people.Select(p => p.Id)))}|{from:yyyyMMdd}|{to:yyyyMMdd}";

    /// <summary>The keeping of a read-ahead's roster across a page move.</summary>
    private KeptLoad KeptWindows => _keptLoad ?? (_keptLoad = KeptLoad.For(Provider));

    private KeptLoad? _keptLoad;

    /// <summary>The keeping of the person summary across a page move.</summary>
    private KeptLoad KeptSummary => _keptSummary ?? (_keptSummary = KeptLoad.For(Provider));

    private KeptLoad? _keptSummary;

    /// <summary>The keeping of the review workers across a page move.</summary>
    private KeptLoad KeptWorkers => _keptWorkers ?? (_keptWorkers = KeptLoad.For(Provider));

    private KeptLoad? _keptWorkers;

    /// <summary>The held key a kept read lives under.</summary>
    private static string KeptWindowKey(string aheadKey) => "roster.window|" + aheadKey;

    /// <summary>Puts a roster on screen: its visits, its zones and a fresh layout.</summary>
    private void Show(ApptRosterDto roster)
    {
        _roster = roster;
        // Planned and Outlook visits are appended after the cards, so cards keep their places at
        // the front.
        _visits = GridVisits.FromCards(roster.Shifts, _kinds, roster.Absences, roster.Holidays);
        if (roster.Planned.Count > 0)
        {
            _visits = [.. _visits, .. GridVisits.FromPlanned(roster.Planned)];
        }
        if (roster.Outlook.Count > 0)
        {
            _visits = [.. _visits, .. GridVisits.FromOutlook(roster.Outlook)];
        }
        _zones = GridVisits.Zones(roster.Absences, roster.Holidays, roster.People, roster.Shifts);
        KeepMoveScope(roster);
        // The layout depends on fresh measurements, so they are marked stale before the rebuild.
        _measurePending = true;
        Rebuild();
    }

    /// <summary>Whether the read-ahead runs at all.</summary>
    private bool ReadsAhead => Whose != ShellWhose.Team || (_seeded && _wanted == null);

    /// <summary>The kept read-ahead roster for a window while it is fresh enough, or null.</summary>
    private ApptRosterDto? AheadFor(DateTime from, DateTime to)
    {
        if (!ReadsAhead)
        {
            return null;
        }
        string key = AheadKey(from, to);
        // The in-memory copy counts only while younger than AheadKeptFor. An older one falls
        // through to the kept store, which keeps its own rules.
        if (_ahead.TryGetValue(key, out var got) && DateTime.UtcNow - got.Item2 < AheadKeptFor)
        {
            return got.Item1;
        }
        return KeptWindows.Kept is { } kept && kept.TryGet<ApptRosterDto>(KeptWindowKey(key), out var held)
            ? held : null;
    }

    /// <summary>Keeps a read-ahead roster and holds on to a few of them at once.</summary>
    private void KeepAhead(DateTime from, DateTime to, ApptRosterDto roster)
    {
        if (!ReadsAhead)
        {
            return;
        }
        string key = AheadKey(from, to);
        // The time stamp is renewed on every keep, so a window read again is treated as the
        // newest.
        _ahead[key] = (roster, DateTime.UtcNow);
        KeptWindows.Kept?.Keep(KeptWindowKey(key), roster);
        // Drops the oldest-stamped windows until at most AheadMost remain. With seven kept, the
        // earliest one goes. The kept store is not trimmed here.
        while (_ahead.Count > AheadMost)
        {
            _ahead.Remove(_ahead.MinBy(a => a.Value.Item2).Key);
        }
    }

    /// <summary>The read of one window of the roster for the Whose in view.</summary>
    private Task<ApptRosterDto> ReadWindowAsync(DateTime from, DateTime to, IReadOnlyList<int> teamPeople) =>
        Whose switch
        {
            ShellWhose.Team => teamPeople.Count > 0
                ? Api.GetRosterAsync(from, to, ApptRosterScope.TheseOnly, null, teamPeople.ToArray(), null, cannotCome: true)
                : Task.FromResult(new ApptRosterDto { From = from, To = to }),
            ShellWhose.Org => Api.GetRosterAsync(from, to, ApptRosterScope.WholeManaged, null, null, null, cannotCome: true),
            ShellWhose.Client => Api.GetRosterAsync(from, to, ApptRosterScope.TheseOnly, null, new[] { Person }, ClientId),
            _ => Api.GetRosterAsync(from, to, ApptRosterScope.TheseOnly, null, new[] { Person }, null, cannotCome: true),
        };

    /// <summary>Warms the acts of the roster's shifts that are not on an own roster.</summary>
    private Task WarmActsAsync(ApptRosterDto roster) =>
        _actsKept.WarmAsync(Api, roster.Shifts.Where(c => c.Own == null).Select(c => (c.Key, c.Version)), IsClientRoster ? ClientId : null);

    /// <summary>The work done once a roster is drawn: the acts warmed and the neighbours read ahead.</summary>
    private Task BehindTheDrawAsync(ApptRosterDto roster) =>
        Task.WhenAll(WarmActsAsync(roster), ReadAheadAsync());

    /// <summary>Reads the windows one step after and one step before the shown roster, keeping
    /// each unless a newer read or load has overtaken it.</summary>
    private async Task ReadAheadAsync()
    {
        if (View != "roster" || !ReadsAhead || _roster is not { } held)
        {
            return;
        }
        // The sequence and load numbers are taken before any await. A later read-ahead or a fresh
        // load then makes this pass drop its results instead of keeping a window for a view that
        // has moved on.
        int seq = ++_aheadSeq;
        int loadSeq = _loadSeq;
        // After comes first, so the likelier next page is read before the one behind.
        foreach (int step in new[] { 1, -1 })
        {
            DateTime anchor = RosterWidth.Step(Range, _anchor, WidthPx, step);
            if (!RosterDates.Supported(anchor))
            {
                continue;
            }
            var (from, to) = ShellWindow.Read(Range, anchor, _scrollPx, ByWidth);
            // A neighbour already covered by the shown roster, or one already kept, costs no
            // request.
            if (ShellWindow.Holds(held.From, held.To, ShellWindow.Shown(Range, anchor, _scrollPx, ByWidth))
                || AheadFor(from, to) != null)
            {
                continue;
            }
            string key = AheadKey(from, to);
            ApptRosterDto roster;
            try
            {
                roster = await ReadWindowAsync(from, to, TeamRead(_people.Select(p => p.Id)));
            }
            catch (Exception)
            {
                // One failed read ends the pass, so the other direction is not tried either.
                // Nothing is kept for a failed window.
                break;
            }
            // The key is built again after the await because the Whose, person, client or team may
            // have changed meanwhile. A roster read under the old key must not be stored under the
            // new one.
            if (seq != _aheadSeq || loadSeq != _loadSeq || key != AheadKey(from, to))
            {
                return;
            }
            KeepAhead(from, to, roster);
        }
    }

    /// <summary>Whether a person is the client in view or a client on the roster.</summary>
    private bool IsClientPerson(int id) =>
        id == ClientId || (_roster?.People.Any(p => p.Id == id && p.IsClient) ?? false);

    /// <summary>The lane the menu's offers aim at: the page's person for your own roster,
    /// none for the whole team - each line then carries its own person.</summary>
    private IReadOnlyList<int> LanePeople => Whose == ShellWhose.Team ? Array.Empty<int>() : [Person];

    /// <summary>A roster menu choice handed to the host.</summary>
    private async Task SlideAsync(RosterSlide slide)
    {
        // The menu closes before the host is called, so it is not left open if the host fails.
        _menu = null;
        await OnSlide.InvokeAsync(RosterSlides.Shared(OwnSlide(slide), _roster));
    }

    /// <summary>Whether a person on screen shares their roster.</summary>
    private bool IsSharer(int id) => _roster?.People.Any(p => p.Id == id && p.SharesRoster) ?? false;

    /// <summary>Whether a menu's target is already on a shared roster, so the menu offers
    /// nothing fresh.</summary>
    private bool LooksOnly(RosterMenuRequest r) => r.Key switch
    {
        { } key => _roster?.Shifts.Any(s => s.Key == key && s.OnSharedRoster) == true
            || _roster?.Planned.Any(p => p.OnSharedRoster
                && GridVisits.PlannedKey(p.Id) == key) == true,
        null when r.PersonId is { } p => IsSharer(p),
        _ => false,
    };

    /// <summary>Whether the Own roster books here.</summary>
    private bool OwnBooksHere => IsClientRoster && _roster?.OwnRoster is { Books: true };

    /// <summary>Whether the Own roster books here for a viewer who cannot change the roster.</summary>
    private bool OwnCreates => OwnBooksHere && !Centre.Viewer.CanChange;

    /// <summary>A slide passed through the Own roster's asks.</summary>
    private RosterSlide OwnSlide(RosterSlide slide) =>
        RosterSlides.Planned(Own.OwnRosterAsks.Slide(slide, IsClientRoster ? _roster?.OwnRoster : null, OwnCreates));

    /// <summary>Which Own choices a slot or block key takes: a rostered one the client can act
    /// on, a planned one just a look - or none where the Own roster books nothing.</summary>
    private ApptActsDto? OwnActsOf(string key) =>
        Own.OwnRosterAsks.Acts(key, _roster?.Shifts.FirstOrDefault(s => s.Key == key), OwnBooksHere);

    /// <summary>A New shift for the client's own roster, nine to eleven on the viewed day when
    /// it lies after today, otherwise tomorrow.</summary>
    private Task OwnNewShiftAsync(ApptOwnRosterDto own)
    {
        // The booking window is 09:00 to 11:00. Viewing tomorrow or later uses that day. Viewing
        // today or a past day uses tomorrow, so a new booking never lands on today.
        DateTime day = _anchor.Date > Centre.Now.Date ? _anchor.Date : Centre.Now.Date.AddDays(1);
        return SlideAsync(new Own.OwnBookSlide(own.ClientId, null, day.AddHours(9), day.AddHours(11)));
    }

    /// <summary>A create request from the grid: refused when creating is off or a person shares
    /// their roster, else sent on as a slide or to the host.</summary>
    private async Task CreateAsync(RosterCreateRequest r)
    {
        // A request that touches any sharing person is dropped whole, even when others in it do
        // not share.
        if (!CanCreate || r.People.Any(IsSharer))
        {
            return;
        }
        // A slide handler takes precedence, and OnCreate is then not called.
        if (OnSlide.HasDelegate)
        {
            await SlideAsync(RosterSlides.Create(r, IsClientPerson));
            return;
        }
        await OnCreate.InvokeAsync(r);
    }

    /// <summary>A context menu request: ignored when its target is already shared, handed to
    /// the host when it listens, else opened here.</summary>
    private async Task ContextAsync(RosterMenuRequest r)
    {
        // Any open pop closes even when the request is then ignored.
        _pop = Pop.None;
        if (LooksOnly(r))
        {
            return;
        }
        // When the host listens, the menu is never opened here.
        if (OnContext.HasDelegate)
        {
            await OnContext.InvokeAsync(r);
            return;
        }
        _menu = r;
    }

    /// <summary>The rosters a shift's menu offers, leaving out people who are inert or share
    /// their roster; none when grouping or for an own-roster key.</summary>
    private IReadOnlyList<EvtaRel.UI.Appointments.Grid.GridMenuItems.RosterTarget> MenuRosters =>
        _menu is { Key: { } key } && !Grouping && !OwnRosterRules.IsOwnKey(key)
            ? EvtaRel.UI.Appointments.Grid.GridMenuItems.RostersOf(
                _roster?.Shifts.FirstOrDefault(s => s.Key == key),
                Centre.Viewer.IsLeader,
                Whose == ShellWhose.Team ? null : Person,
                (_roster?.People ?? []).Where(p => p.Inert || p.SharesRoster).Select(p => p.Id).ToHashSet())
            : [];

    /// <summary>Whether the menu offers Off sick: the viewer may, the menu is on a person's
    /// date, and that person is not a client.</summary>
    private bool MenuCanOffSick => Centre.Viewer.CanOffSick
        && _menu is { Key: null, PersonId: { } person, At: not null } && !IsClientPerson(person);
}
