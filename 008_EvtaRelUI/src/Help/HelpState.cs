using Raldalio.Application.DTOs.Management;
using Raldalio.Application.Help;
using Raldalio.Client;
using EvtaRel.UI.AppFeedback;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ViewAs;

namespace EvtaRel.UI.Help;

/// <summary>
/// Where the help is and what it shows: whether the card or the window is open, the guide
/// it is showing, the search, the walks and the reports the person has sent.
///
/// The screen and the tab come from the shell's own <see cref="NavigationTracker"/>, unless
/// the help was opened from a window of its own about that window's page.
/// </summary>
public sealed partial class HelpState
{
    public const string PeopleList = "/people?tab=people";
    public const string GuidesView = "guides";
    public const string WalksView = "walks";
    public const string AskView = "ask";

    public const string OrganisationsCentre = "Organisations";
    public const string FaultsCentre = "Faults";
    public const string AssessmentCentre = "Assessment";
    public const string WorkCentre = "Your work";
    public const string NeverSearchedCentre = "Phone";

    /// <summary>
    /// Signing out, or choosing what another role sees, puts the question asked back where
    /// it began; signing out also leaves Getting Good.
    /// </summary>
    public HelpState(NavigationTracker? tracker = null, AuthFlow? auth = null, ViewAsState? viewAs = null)
    {
        _tracker = tracker;
        if (auth is not null) auth.Cleared += ForgetAsk;
        if (auth is not null) auth.Cleared += ForgetValraNix;
        if (viewAs is not null) viewAs.Changed += ForgetAsk;
        if (tracker is not null)
        {
            tracker.ScreenChanged += () =>
            {
                // Another page: the help follows it, and a guide is kept only while the
                // card or the window is showing it.
                _askedScreen = null;
                AskedFrom = null;
                // A guide open on the card or the window stays open across the move. Otherwise it
                // is dropped so the next page starts with none.
                if (!CardOpen && !WindowOpen) GuideId = null;
                Changed?.Invoke();
            };
        }
    }

    /// <summary>Who is using Raldalio, as the shell last said (see <see cref="Know"/>).</summary>
    public HelpReader Reader { get; private set; } = HelpReader.Unknown;

    /// <summary>Which of the help's views is shown: guides, walks or ask.</summary>
    public string View { get; private set; } = GuidesView;

    /// <summary>The question put to the help and its answer.</summary>
    public HelpAskState Ask { get; } = new HelpAskState();

    /// <summary>The words the guides are being searched for.</summary>
    public string Search { get; private set; } = string.Empty;

    /// <summary>The window the help was opened from, when it was not the main one.</summary>
    public object? AskedFrom { get; private set; }

    private readonly NavigationTracker? _tracker;

    /// <summary>
    /// The page the help was opened about from a window of its own; while it is set, it is
    /// the help's page rather than the tracker's.
    /// </summary>
    private string? _askedScreen;

    /// <summary>The page the help is about.</summary>
    public string Screen
        => _askedScreen ?? _tracker?.CurrentScreen ?? "Unknown screen";

    /// <summary>
    /// The help was opened from another window, about that window's page: it is shown in
    /// the window, with no guide and no reports.
    /// </summary>
    public void OpenFromWindow(object? window, string screen)
    {
        AskedFrom = window;
        _askedScreen = screen;
        // The guide belonged to the main page, so it is put away, as are the reports.
        GuideId = null;
        ReportsShown = false;
        CardOpen = false;
        WindowOpen = true;
        Changed?.Invoke();
    }

    /// <summary>
    /// The help is about the main window's page again, so it follows the tracker once more.
    /// </summary>
    public void AskedFromMain()
    {
        // Already following the tracker: nothing changes and no Changed is raised.
        if (AskedFrom is null && _askedScreen is null)
        {
            return;
        }

        AskedFrom = null;
        _askedScreen = null;
        // The guide belonged to the other page, so it is put away.
        GuideId = null;
        Changed?.Invoke();
    }

    /// <summary>
    /// The tab shown on the page, unless the help is about another window's page.
    /// </summary>
    public string? Tab => _askedScreen is null ? _tracker?.ShownTab : null;

    /// <summary>
    /// Whether this is the person looking at their own record.
    /// </summary>
    public bool OnOwnRecord => _askedScreen is null && (_tracker?.OnOwnRecord ?? false);

    /// <summary>
    /// The record open on the tracked page, in the tracker's own shape (see
    /// <see cref="NavigationTracker.RecordOpen"/>); nothing while the help is about another
    /// window's page.
    /// </summary>
    public int? RecordHere => _askedScreen is not null ? null : _tracker?.RecordOpen;

    /// <summary>The reader as they stand on the page the help is about: on a record, their own or not.</summary>
    public HelpReader ReaderHere => Reader with { OnOwnRecord = OnOwnRecord, OnARecord = RecordHere is not null };

    /// <summary>
    /// The address a walk of this guide starts at, with the record open here put in where
    /// the start is about a record.
    /// </summary>
    public string? WalkStart(HelpGuide guide)
        => WalkStartFor(guide.Start, Reader.Client, RecordHere);

    /// <summary>
    /// The address a walk starts at, for a guide about <paramref name="start"/>. A client
    /// keeps the start on their own record; anyone else goes to that tab of the record open,
    /// or to the people list when none is open.
    /// </summary>
    public static string? WalkStartFor(string? start, bool client, int? record)
    {
        // Starts that are not a tab of the person's own record, and every start for a client, are
        // returned exactly as the guide gives them; a null start stays null.
        if (start is null || !OnARecord(start) || client)
        {
            return start;
        }

        // For example, a start of "/me/notes" with record 42 open becomes "/people/42?tab=notes";
        // with no record open it becomes the people list. The tab is cut from after "/me/" and
        // escaped so it cannot break the query.
        return record is { } id ? $"/people/{id}?tab={Uri.EscapeDataString(start["/me/".Length..])}" : PeopleList;
    }

    /// <summary>A start on the person's own record, naming a tab and with no query.</summary>
    public static bool OnARecord(string start)
        => start.StartsWith("/me/", StringComparison.OrdinalIgnoreCase)
            && start.Length > "/me/".Length && !start.Contains('?');

    /// <summary>
    /// Who is using Raldalio, as the shell knows it. A guide being read that they may not
    /// read is put away.
    /// </summary>
    public void Know(HelpReader reader)
    {
        Reader = reader;
        // An id that finds no guide is left as it is; only a found guide the new reader may not
        // read is put away.
        if (GuideId is not null && HelpGuides.Find(GuideId) is { } guide && !ReaderHere.MayRead(guide))
        {
            GuideId = null;
        }

        Changed?.Invoke();
    }

    /// <summary>
    /// The guides that can be read here and now, as the card groups them.
    /// </summary>
    public HelpGuideList Guides
        => ValraNix ? ValraNixGuides() : HelpGuides.For(Screen, Tab, ReaderHere);

    /// <summary>
    /// The guides on offer while Getting Good: none where the page's area is out of reach,
    /// and never the general ones.
    /// </summary>
    private HelpGuideList ValraNixGuides()
    {
        HelpGuideList wanted = HelpGuides.For(Screen, Tab, ReaderHere);
        // Getting Good offers nothing from an area outside the reach, not even this page's own
        // guides.
        if (!_reach.Contains(wanted.Centre))
        {
            return new HelpGuideList(wanted.Centre, [], [], []);
        }

        // The page's own guides stay, but the general ones are dropped while Getting Good.
        return wanted with { General = [] };
    }

    /// <summary>
    /// Where a page is, without the station that may follow it.
    /// </summary>
    private static string ScreenPlace(string screen)
        => screen.Split(" · ", 2)[0];

    /// <summary>
    /// The tour on offer here, if there is one: a walkable tour among the guides here that
    /// starts on this page.
    /// </summary>
    public HelpGuide? TourHere
        => Guides.Here.FirstOrDefault(g =>
            g is not null &&
            g.Walk == HelpWalk.Tour &&
            g.Walkable &&
            StartsHere(g));

    /// <summary>
    /// Whether a walk begins at the page in front of the person rather than taking them
    /// somewhere to begin it.
    /// </summary>
    private bool StartsHere(HelpGuide guide)
        => guide.Start is null ||
            ScreenPlace(ScreenNames.FromRelativeUri(guide.Start)) == ScreenPlace(Screen);

    /// <summary>Whether the card is open over the page.</summary>
    public bool CardOpen { get; private set; }

    /// <summary>Whether the help is shown in a window rather than on the card.</summary>
    public bool WindowOpen { get; private set; }

    /// <summary>The guide being read, or nothing.</summary>
    public string? GuideId { get; private set; }

    /// <summary>
    /// Before the shell says anything, the reach is that of no rail and no faults.
    /// </summary>
    private IReadOnlySet<string> _reach = ReachOf(null, false);

    private (string Search, string Centre, IReadOnlySet<string> Reach, HelpReader Reader, HelpSearchResult Result)? _found;

    private bool _searchWanted;

    /// <summary>
    /// The guides that can be walked: those of this page's area first, then the rest by
    /// area, order and title.
    /// </summary>
    public HelpWalkList Walks
    {
        get
        {
            HelpReader reader = ReaderHere;
            List<HelpGuide> walks = HelpGuides.All
                .Where(g => g is not null && g.Walkable && g.Walk is HelpWalk.Interviewing or HelpWalk.Training)
                // While Getting Good, only what is reachable.
                .Where(g => !ValraNix || _reach.Contains(g.Centre))
                .Where(g => g.Centre != NeverSearchedCentre)
                .Where(reader.MayRead)
                .ToList();
            // Guides of this page's area go first, in the order HelpGuides.All gives them; only
            // the rest are sorted.
            List<HelpGuide> here = walks.Where(g => g.Centre == HelpGuides.CentreOf(Screen)).ToList();
            List<HelpGuide> elsewhere = walks
                .Except(here)
                .OrderBy(g => g.Centre)
                .ThenBy(g => g.Order == 0 ? int.MaxValue : g.Order)
                .ThenBy(g => g.Title)
                .ToList();
            return new HelpWalkList(here, elsewhere);
        }
    }

    /// <summary>
    /// Show one of the help's views; the question box is not offered while Getting Good.
    /// </summary>
    public void ShowView(string view)
    {
        // The same view again raises no Changed.
        if (view == View)
        {
            return;
        }

        // Any name other than walks or ask falls back to guides. Ask while Getting Good also lands
        // on guides.
        View = view == WalksView || (view == AskView && !ValraNix) ? view : GuidesView;
        Changed?.Invoke();
    }

    /// <summary>The guides a guide points on to, in its order, that can be opened here.</summary>
    public IReadOnlyList<HelpGuide> SeeNext(HelpGuide guide)
        => guide.See.Select(HelpGuides.Find).OfType<HelpGuide>().Where(g => CanOpen(g, Guides.Centre)).ToList();

    /// <summary>The guide being walked, if any.</summary>
    public string? Walking { get; private set; }

    /// <summary>Whether the guide being walked is a training walk.</summary>
    public bool Practising
        => Walking is { } id
            && HelpGuides.Find(id) is { Walk: HelpWalk.Training };

    /// <summary>
    /// Walk through a guide the person may read: the card is folded away and the shell is
    /// asked to take the walk.
    /// </summary>
    public void Walk(string id)
    {
        HelpGuide? guide = HelpGuides.Find(id);
        // An unknown guide, one that cannot be walked, or one the reader may not read is ignored,
        // and Walking is left unchanged.
        if (guide is null || !guide.Walkable || !ReaderHere.MayRead(guide))
        {
            return;
        }

        Walking = guide.Id;
        CardOpen = false;
        Changed?.Invoke();
        // Changed is raised before the walk is asked for, so the card is already shown as folded
        // when the shell starts the walk.
        WalkWanted?.Invoke(guide.Id);
    }

    /// <summary>
    /// Go to one of a guide's pages; anything that is not an address Raldalio takes is
    /// left alone.
    /// </summary>
    public void Go(string address)
    {
        if (HelpGuides.IsGoAddress(address))
        {
            GoWanted?.Invoke(address);
        }
    }

    /// <summary>Go to a guide's page, for the host to take; see <see cref="Go"/>.</summary>
    public event Action<string>? GoWanted;

    /// <summary>The guide whose walk the shell is asked to take.</summary>
    public event Action<string>? WalkWanted;

    /// <summary>
    /// The walk is over, however it came to be closed.
    /// </summary>
    public void Walked()
    {
        if (Walking is null)
        {
            return;
        }

        Walking = null;
        Changed?.Invoke();
    }

    /// <summary>
    /// Read a guide in the guides view, on the card unless the window is open.
    /// </summary>
    public void ReadGuide(string id)
    {
        View = GuidesView;
        // Reading a guide replaces the reports in the same place.
        ReportsShown = false;
        if (!WindowOpen)
        {
            // With the window open, the guide is shown there and the card stays as it is.
            CardOpen = true;
        }

        ShowGuide(id);
    }

    public event Action? Changed;

    /// <summary>Show the card if it is hidden, hide it if it is shown.</summary>
    public void Toggle()
    {
        CardOpen = !CardOpen;
        // Toggling either way also leaves the reports view.
        ReportsShown = false;
        Changed?.Invoke();
    }

    public void Close()
    {
        if (!CardOpen)
        {
            return;
        }

        CardOpen = false;
        Changed?.Invoke();
    }

    public void ShowGuide(string? id)
    {
        HelpGuide? guide = HelpGuides.Find(id);
        // A guide the person may not read is not shown.
        GuideId = guide is not null && ReaderHere.MayRead(guide) ? guide.Id : null;
        Changed?.Invoke();
    }

    /// <summary>
    /// The card has been moved out into its own window, so it is no longer drawn over the
    /// page underneath.
    /// </summary>
    public void PoppedOut()
    {
        CardOpen = false;
        WindowOpen = true;
        Changed?.Invoke();
    }

    /// <summary>Record that the window is no longer open.</summary>
    public void WindowClosed()
    {
        WindowOpen = false;
        Changed?.Invoke();
    }

    /// <summary>Ask the host to open the feedback form.</summary>
    public void WantFeedback(FeedbackOpening opening) => FeedbackWanted?.Invoke(opening);

    public event Action<FeedbackOpening>? FeedbackWanted;

    /// <summary>
    /// Ask the host to take the person to one of their own reports.
    /// </summary>
    public void OpenReport(int? id) => ReportWanted?.Invoke(id);

    public event Action<int?>? ReportWanted;

    /// <summary>
    /// Ask about some words: they become the draft question and the question box is shown.
    /// Not while Getting Good.
    /// </summary>
    public void AskAbout(string words)
    {
        if (ValraNix)
        {
            return;
        }

        // The draft is trimmed. A null words value is not checked for and would throw here.
        Ask.Draft = words.Trim();
        View = AskView;
        Changed?.Invoke();
    }

    /// <summary>Open a guide an answer named, in the guides view.</summary>
    public void OpenGuideFromAnswer(string id)
    {
        View = GuidesView;
        // The card and the window are left as they are; only the view and the guide change.
        ShowGuide(id);
    }

    /// <summary>
    /// Something about the question asked has changed.
    /// </summary>
    public void AskChanged() => Changed?.Invoke();

    /// <summary>Forget the question asked and its answer.</summary>
    public void ForgetAsk()
    {
        Ask.Forget();
        Changed?.Invoke();
    }

    /// <summary>Search the guides for some words, kept to 100 characters.</summary>
    public void SetSearch(string? words)
    {
        words ??= string.Empty;
        if (words.Length > 100)
        {
            // The words are cut before they are compared, so pasting the same over-long text again
            // raises no Changed.
            words = words[..100];
        }

        if (words == Search)
        {
            return;
        }

        Search = words;
        Changed?.Invoke();
    }

    /// <summary>Whether the guides are being searched.</summary>
    public bool Searching => !string.IsNullOrWhiteSpace(Search);

    /// <summary>
    /// What the search found among the guides that can be opened here, kept until the
    /// words, the area, the reach or the reader change.
    /// </summary>
    public HelpSearchResult Found
    {
        get
        {
            if (!Searching)
            {
                return HelpSearchResult.None;
            }

            string centre = Guides.Centre;
            HelpReader reader = ReaderHere;
            // The reach is compared by reference, which works because every change of reach puts a
            // new set in place rather than changing the old one. Reaches, ReachesValraNix and
            // ForgetValraNix each build a fresh set.
            if (_found is { } found
                && found.Search == Search
                && found.Centre == centre
                && ReferenceEquals(found.Reach, _reach)
                && found.Reader == reader)
            {
                return found.Result;
            }

            // Only guides that can be opened here are searched, and those of this page's area are
            // marked as the area's own; at most 100 results are asked for.
            HelpSearchResult result = HelpGuideSearch.Find(
                Search,
                HelpGuides.All.Where(g => CanOpen(g, centre)),
                g => g.Centre == centre,
                reader,
                100);
            // The result is kept with everything it was found under, so a later read with the same
            // words, area, reach and reader skips the search.
            _found = (Search, centre, _reach, reader, result);
            return result;
        }
    }

    /// <summary>The areas the person can reach.</summary>
    public List<string> ReachedCentres => _reach.ToList();

    /// <summary>
    /// Ask for the search box to be focused, in the guides view, with the guide put away.
    /// </summary>
    public void WantSearch()
    {
        // Outside the guides view there is no search box, so the request is dropped.
        if (View != GuidesView)
        {
            return;
        }

        // The guide is put away so the list with the search box is what is shown.
        GuideId = null;
        _searchWanted = true;
        Changed?.Invoke();
    }

    /// <summary>Whether the search box was asked to be focused, once.</summary>
    public bool TakeSearchFocus()
    {
        // Reading it also clears it, so only the first caller after WantSearch sees true.
        bool wanted = _searchWanted;
        _searchWanted = false;
        return wanted;
    }

    /// <summary>
    /// The areas the person can reach, from the keys of the rail they are shown; this also
    /// leaves Getting Good.
    /// </summary>
    public void Reaches(IReadOnlySet<string> railKeys, bool faults)
    {
        IReadOnlySet<string> reach = ReachOf(railKeys, faults);
        bool wasValraNix = ValraNix;
        ValraNix = false;
        // When leaving Getting Good, Changed is raised even when the reach is the same, because
        // ValraNix itself has changed.
        if (reach.SetEquals(_reach) && !wasValraNix)
        {
            return;
        }

        _reach = reach;
        Changed?.Invoke();
    }

    /// <summary>The person is Getting Good, which reaches only the organisations.</summary>
    public void ReachesValraNix()
    {
        IReadOnlySet<string> reach = ReachOfValraNix();
        // If already Getting Good with the same reach, there is nothing to do and Changed is not
        // raised.
        if (ValraNix && reach.SetEquals(_reach))
        {
            return;
        }

        ValraNix = true;
        _reach = reach;
        // The question box is not offered while Getting Good, so the guides view is shown and the
        // reports are put away.
        View = GuidesView;
        ReportsShown = false;
        Changed?.Invoke();
    }

    private void ForgetValraNix()
    {
        if (!ValraNix)
        {
            return;
        }

        ValraNix = false;
        // Back to the reach of no rail, which is everyone's areas plus People and Assessment.
        _reach = ReachOf(null, false);
        Changed?.Invoke();
    }

    /// <summary>Whether the person is Getting Good.</summary>
    public bool ValraNix { get; private set; }

    public static IReadOnlySet<string> ReachOfValraNix()
        => new HashSet<string>(StringComparer.Ordinal) { OrganisationsCentre };

    /// <summary>
    /// The areas reached from the keys of a rail: everyone's areas, the area of each key,
    /// assessment along with people, and faults where asked. With no rail, the people key.
    /// </summary>
    public static IReadOnlySet<string> ReachOf(IReadOnlySet<string>? railKeys, bool faults)
    {
        HashSet<string> reach = new(EveryonesCentres, StringComparer.Ordinal);
        // With no rail, the people key is used, which also brings in Assessment below.
        IReadOnlySet<string> keys = railKeys ?? new HashSet<string> { "people" };
        foreach (string key in keys)
        {
            // Keys with no area in RailCentres are skipped rather than refused.
            if (RailCentres.TryGetValue(key, out string? centre))
            {
                reach.Add(centre);
            }
        }

        // "People" can only come from the people key, so Assessment is reached only along with
        // People.
        if (reach.Contains("People"))
        {
            reach.Add(AssessmentCentre);
        }

        if (faults)
        {
            reach.Add(FaultsCentre);
        }

        return reach;
    }

    /// <summary>
    /// Outside the reach, only guides of the given area can be opened, and not even those while
    /// Getting Good; a guide the reader may not read is never opened.
    /// </summary>
    private bool CanOpen(HelpGuide guide, string centre)
        => (_reach.Contains(guide.Centre) || (!ValraNix && string.Equals(guide.Centre, centre, StringComparison.Ordinal)))
            && ReaderHere.MayRead(guide);

    public static readonly IReadOnlyDictionary<string, string> RailCentres = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["dashboard"] = "Dashboard",
        ["to-do-list"] = "To do list",
        ["mail"] = "Skywire",
        ["people"] = "People",
        ["myteam"] = "Teams",
        ["teams"] = "Teams",
        ["appointments"] = "Roster",
        ["residential"] = "Residential",
        ["forms"] = "Forms",
        ["policies"] = "Policies",
        ["property"] = "Property",
        ["funding"] = "Funding",
        ["payments"] = "Payments",
        ["agreements"] = "Service agreements",
        ["payroll"] = "Payroll",
        ["comms"] = "Comms",
        ["governance"] = "Governance",
        ["meetings"] = "Meetings",
        ["visitors"] = "Visitors",
        ["admin"] = "Admin",
        ["demo"] = "Demo",
        ["organisations"] = "Organisations",
    };

    public static readonly IReadOnlyList<string> EveryonesCentres = ["Using Raldalio", "Profile", "Settings"];

    /// <summary>
    /// Whether the reports the person has sent are shown in place of the guide.
    /// </summary>
    public bool ReportsShown { get; private set; }

    /// <summary>
    /// The reports the person has sent.
    /// </summary>
    public List<FeedbackSentDto>? Mine { get; private set; }

    /// <summary>Why the reports could not be fetched, for this time round.</summary>
    public string? MineProblem { get; private set; }

    /// <summary>
    /// The reports could not be fetched because the organisation was not found, so they
    /// are asked for again when the person comes back to them.
    /// </summary>
    public bool MineNotReady { get; private set; }

    private Task? _loading;
    private string? _mineFor;

    public Task LoadMineAsync(IRaldalioApiClient api, string person)
    {
        // Another person: someone else's reports are not theirs.
        if (_mineFor != person)
        {
            // A different person drops the previous reports and message before anything is fetched
            // for them.
            _mineFor = person;
            Mine = null;
            MineProblem = null;
            _loading = null;
        }

        // While a load is running for this person, every caller gets that same task, so the
        // reports are fetched only once at a time.
        return _loading ??= LoadAsync(api);
    }

    private async Task LoadAsync(IRaldalioApiClient api)
    {
        string? forWhom = _mineFor;
        try
        {
            var mine = await api.GetMyFeedbackAsync();
            if (_mineFor != forWhom) return;
            Mine = mine;
            MineProblem = null;
            MineNotReady = false;
        }
        catch (ApiException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // The organisation is not there yet, so there is nothing to show; asked again
            // when the person comes back.
            if (_mineFor != forWhom) return;
            Mine = null;
            // MineProblem is left alone here, so the not-found case shows no error text.
            MineNotReady = true;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Mine keeps whatever it held before; only the message is set. A cancellation is not
            // caught here and goes to the caller.
            if (_mineFor != forWhom) return;
            MineProblem = e.ToUserMessage();
        }
        finally
        {
            // Cleared whatever the outcome while still for this person, so the next call fetches
            // again, including after a not-found or a failure.
            if (_mineFor == forWhom) _loading = null;
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// A new report has been sent, so the reports are fetched again the next time they are
    /// shown.
    /// </summary>
    public void MineChanged()
    {
        // Only the list is dropped, and nothing is fetched here. The next LoadMineAsync for the
        // same person fetches again, since a running load is the only thing it reuses.
        Mine = null;
        Changed?.Invoke();
    }

    public void ShowReports(bool shown)
    {
        if (ReportsShown == shown)
        {
            return;
        }

        ReportsShown = shown;
        Changed?.Invoke();
    }

    /// <summary>Forget the reports being shown, on sign-out, so none of them is seen by the next person.</summary>
    public void ForgetMine()
    {
        // _mineFor and MineNotReady are left as they are; a new person is still picked up by
        // LoadMineAsync.
        Mine = null;
        MineProblem = null;
        ReportsShown = false;
        Changed?.Invoke();
    }
}
