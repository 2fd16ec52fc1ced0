using System.Globalization;
using Raldalio.Application.DTOs.Training;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Funding;
using Raldalio.Client.Modules;
using Raldalio.Client.Teams;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.StaffReviews;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Training;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace EvtaRel.UI.People;

/// <summary>
/// The people centre: the people the session can see, plus their records. People opens on the people list; Services
/// lists their service lines; History is the audit trail of people's records. Services, History and the feed are built
/// when they are first opened, and kept.
/// </summary>
[Route("/people")]
[Layout(typeof(AppLayout))]
public class PeopleCentre : ComponentBase, IDisposable
{
    /// <summary>
    /// The two kinds of record added from this directory, with the clearance each one checks.
    /// </summary>
    private static readonly (string Kind, AuthorityLevel Level)[] AddPersonKinds =
    [
        ("client", AuthorityLevel.Client),
        ("staff", AuthorityLevel.Staff),
    ];

    private string _tab = "people";
    private IReadOnlyList<string> _addKinds = [];
    private StaffPeriodTerm _reviewsTerm = StaffPeriodWords.Seed;
    private bool _feedIsCaseload = true;
    private readonly TeamScopeTabs _teams = new();
    /// <summary>
    /// Names the export. With no team narrowing it is the tenant name, or "Everyone" when that is
    /// empty; otherwise it is the open tab's team label, with "all teams" as its fallback.
    /// </summary>
    private string ExportScope => Here.IsEverything ? Auth.TenantName is { Length: > 0 } tenant ? tenant : "Everyone" : Here.Label("all teams");
    /// <summary>
    /// Offers a PDF only on the Hours tab, and only once its pane has been built. Every other tab
    /// gets null here, so its Export menu has no PDF line.
    /// </summary>
    private IReadOnlyList<DsExportMenu.Item>? TabPdf => _tab == "hours" && _hoursPane is { } h
        ? [new DsExportMenu.Item(h.ShownList, () =>
        {
            // A null sheet means the hours have not loaded yet. The drawer is not opened in that
            // case, and the heading line says why.
            RecordExportRequest? request = h.BuildSheet();
            if (request is not null)
            {
                // The export drawer opens without being awaited. If the RecordExport has not been
                // captured yet, nothing happens.
                _ = (_recordExport?.OpenAsync(request));
            }
            else
            {
                _action = "Nothing to print yet: the hours are still loading.";
            }
            // The PDF line leaves its own note null; any message it sets goes through _action
            // instead.
            return Task.FromResult<string?>(null);
        }, null, "Print or save the list on screen as a PDF, with the totals above it", null, true)]
        : null;
    /// <summary>
    /// The CSV line of the Export menu. It redraws after the export so the heading shows the new
    /// _action. The second delegate hands that note to the menu once and then clears it, so it is
    /// not shown twice.
    /// </summary>
    private DsExportMenu.Item TabExport => new("The list on this tab",
        DsExportMenu.CentreRun(async () =>
        {
            bool ok = await Export();
            StateHasChanged();
            return ok;
        }, () =>
        {
            string? note = _action;
            _action = null;
            return note;
        }), "CSV file", "The open tab's list, as the centre has always exported it");

    private IReadOnlyList<string> ScopeNames
    {
        get
        {
            // Only the People tab's scope is named here, whatever tab is open. Keys with no
            // matching team are dropped by OfType rather than shown as blanks.
            TeamScopeState here = _teams.For("people");
            // When the scope is everyone, the list is empty rather than naming every team.
            return here.IsEverything
                ? []
                : [.. here.Effective
                    .Select(key => here.Teams.FirstOrDefault(t => t.Key == key)?.Name)
                    .OfType<string>()];
        }
    }

    /// <summary>Writes the list on the open tab to a CSV file and opens it. A tab without a list of its own says so.</summary>
    private async Task<bool> Export()
    {
        // These tabs build their sheet from a pane's own list. A pane that was never captured
        // gives a null sheet, which is reported the same way as an empty one.
        if (_tab is "missing" or "training" or "reviews" or "hours")
        {
            CsvExport? sheet = _tab switch
            {
                "training" => _trainingPane?.BuildExport(),
                "reviews" => _reviewsPane?.BuildExport(),
                "hours" => _hoursPane?.BuildExport(),
                _ => _missing?.BuildExport()
            };
            // An empty sheet never writes a file: a zero-row CSV and a missing one get the same
            // message.
            if (sheet is null || sheet.RowCount == 0)
            {
                _action = _tab switch
                {
                    "training" => "Nothing to export: no training in this view.",
                    "reviews" => "Nothing to export: nobody in this view.",
                    "hours" => "Nothing to export: no hours in this view.",
                    _ => "Nothing to export: nothing is outstanding in this view."
                };
                return false;
            }

            // The file name is stamped with local time, not UTC.
            string named = CsvWriter.FileName(sheet, DateTime.Now);
            await Files.OpenAsync(named, "text/csv", CsvWriter.ToBytes(sheet));
            // The row count is formatted with a group separator, for example "1,250 rows".
            _action = $"{named} — {sheet.RowCount:N0} rows, written and opened.";
            return true;
        }

        // Taxis export through a separate Excel line, so the CSV path only points there and
        // returns false.
        if (_tab == "taxis")
        {
            _action = "Export's Excel line writes the companies on screen.";
            return false;
        }
        // Tabs that reach here, such as Services, History, Journals and the feed, write no CSV
        // from this method.
        if (_tab != "people")
        {
            _action = "Nothing to export yet. A list appears under Export once it is on screen.";
            return false;
        }
        if (_people is null)
        {
            _action = "The people list has not finished loading, so there is nothing to write yet.";
            return false;
        }

        // Set before the read so the people list is marked as being exported. The finally clears
        // it on success, on the early return and on failure alike.
        _exporting = true;
        _action = "Reading every page of this query…";
        try
        {
            // Reads every page of the current query, not just the page on screen. A null sheet
            // means the query matched nobody.
            CsvExport? sheet = await _people.BuildExportAsync();
            if (sheet is null)
            {
                _action = "Nothing to export. This query matches no people.";
                return false;
            }

            string named = CsvWriter.FileName(sheet, DateTime.Now);
            await Files.OpenAsync(named, "text/csv", CsvWriter.ToBytes(sheet));
            _action = $"{named} — {sheet.RowCount:N0} rows, written and opened.";
            return true;
        }
        catch (Exception ex)
        {
            // Any failure becomes a heading message instead of escaping to the menu.
            _action = $"The export could not be written: {ex.ToUserMessage()}";
            return false;
        }
        finally
        {
            _exporting = false;
        }
    }

    /// <summary>Whether the people list is being read for an export.</summary>
    private bool _exporting;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost");

        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "people");
        builder.AddComponentParameter(4, "Title", "People");
        builder.AddComponentParameter(5, "Meta", SecondLine);
        builder.AddComponentParameter(6, "TitleTour", "people-title");
        builder.AddComponentParameter(7, "Actions", (RenderFragment)HeaderActions);
        builder.CloseComponent();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "centre-strip");
        builder.OpenComponent<DsTabBar>(10);
        builder.AddComponentParameter(11, "Label", "People centre");
        builder.AddComponentParameter(12, "Tabs", Tabs);
        builder.AddComponentParameter(13, "Value", _tab);
        builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
        builder.AddComponentParameter(15, "Tour", "people-tabs");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "centre-body");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "centre-pane");
        builder.AddAttribute(20, "style", PaneStyle("people"));
        builder.OpenComponent<PeoplePane>(21);
        builder.AddComponentParameter(22, "Scope", ScopeOf("people"));
        builder.AddComponentParameter(23, "TeamMenu", TeamMenuFor("people"));
        builder.AddComponentParameter(24, "ScopeNames", ScopeNames);
        builder.AddComponentParameter(25, "TeamLabel", LabelOf("people"));
        builder.AddComponentParameter(26, "CountChanged", EventCallback.Factory.Create<PeopleListCount>(this, OnPeopleCount));
        builder.AddComponentParameter(27, "OpenPersonRequested", EventCallback.Factory.Create<int>(this, OpenPerson));
        // Captures the people pane after it renders. Export, the pending search and the refresh
        // after adding a person all depend on this reference, and each one checks it for null.
        builder.AddComponentReferenceCapture(28, pane => _people = (PeoplePane)pane);
        builder.CloseComponent();
        builder.CloseElement();

        // History, Services and the feed are built only after their tab has first been opened.
        // After that they stay in the tree, hidden by PaneStyle, so they keep their state.
        if (_historyVisited && _canSeeHistory)
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "centre-pane");
            builder.AddAttribute(31, "style", PaneStyle("history"));
            builder.OpenComponent<HistoryPane>(32);
            builder.AddComponentParameter(33, "Scope", ScopeOf("history"));
            builder.AddComponentParameter(34, "TeamMenu", TeamMenuFor("history"));
            builder.AddComponentParameter(35, "TeamLabel", LabelOf("history"));
            builder.AddComponentParameter(36, "OpenPersonRequested", EventCallback.Factory.Create<AuditEntryRow>(this, OpenPersonFromLog));
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (_servicesVisited && _canSeeRegister)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "centre-pane");
            builder.AddAttribute(39, "style", PaneStyle("services"));
            builder.OpenComponent<ServicesPane>(40);
            builder.AddComponentParameter(41, "Scope", ScopeOf("services"));
            builder.AddComponentParameter(42, "TeamMenu", TeamMenuFor("services"));
            builder.AddComponentParameter(43, "TeamLabel", LabelOf("services"));
            builder.AddComponentParameter(44, "CountChanged", EventCallback.Factory.Create<(int, int?)>(this, OnServicesCount));
            builder.AddComponentParameter(45, "OpenClientRequested", EventCallback.Factory.Create<(int, int)>(this, OpenServiceLine));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The remaining panes are built up front, as soon as the permission read allows them. That
        // lets their counts fill the tab bar before anyone opens them.
        if (_canSeeMissing)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "centre-pane");
            builder.AddAttribute(48, "style", PaneStyle("missing"));
            builder.OpenComponent<MissingPane>(49);
            builder.AddComponentParameter(50, "Scope", ScopeOf("missing"));
            builder.AddComponentParameter(51, "TeamMenu", TeamMenuFor("missing"));
            builder.AddComponentParameter(52, "TeamLabel", LabelOf("missing"));
            builder.AddComponentParameter(53, "CountChanged", EventCallback.Factory.Create<int?>(this, OnMissingCount));
            builder.AddComponentParameter(54, "OpenRequested", EventCallback.Factory.Create<(int, string)>(this, OpenPersonOnTab));
            builder.AddComponentReferenceCapture(55, pane => _missing = (MissingPane)pane);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (_canSeeTraining)
        {
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "centre-pane");
            builder.AddAttribute(58, "style", PaneStyle("training"));
            builder.OpenComponent<TrainingPane>(59);
            builder.AddComponentParameter(60, "Scope", ScopeOf("training"));
            builder.AddComponentParameter(61, "TeamMenu", TeamMenuFor("training"));
            builder.AddComponentParameter(62, "TeamLabel", LabelOf("training"));
            builder.AddComponentParameter(63, "CountChanged", EventCallback.Factory.Create<int?>(this, OnTrainingCount));
            builder.AddComponentParameter(64, "Loaded", EventCallback.Factory.Create<TrainingCentreDto>(this, OnTrainingLoaded));
            builder.AddComponentParameter(65, "OpenRequested", EventCallback.Factory.Create<TrainingPersonDto>(this, OpenTrainingPerson));
            builder.AddComponentParameter(66, "CourseFilter", _trainingFilter);
            builder.AddComponentReferenceCapture(67, pane => _trainingPane = (TrainingPane)pane);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (_canSeeTaxis)
        {
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "centre-pane");
            builder.AddAttribute(70, "style", PaneStyle("taxis"));
            builder.OpenComponent<TaxiCompaniesPane>(71);
            builder.AddComponentParameter(72, "CanChange", _canChangeTaxis);
            builder.AddComponentParameter(73, "CountChanged", EventCallback.Factory.Create<int?>(this, OnTaxisCount));
            builder.AddComponentReferenceCapture(74, pane => _taxiPane = (TaxiCompaniesPane)pane);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (_canSeeReviews)
        {
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "centre-pane");
            builder.AddAttribute(77, "style", PaneStyle("reviews"));
            builder.OpenComponent<ReviewsPane>(78);
            builder.AddComponentParameter(79, "Scope", ScopeOf("reviews"));
            builder.AddComponentParameter(80, "TeamMenu", TeamMenuFor("reviews"));
            builder.AddComponentParameter(81, "TeamLabel", LabelOf("reviews"));
            builder.AddComponentParameter(82, "CountChanged", EventCallback.Factory.Create<int?>(this, OnReviewsCount));
            builder.AddComponentParameter(83, "TermChanged", EventCallback.Factory.Create<StaffPeriodTerm>(this, OnReviewsTerm));
            builder.AddComponentReferenceCapture(84, pane => _reviewsPane = (ReviewsPane)pane);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (_canSeeJournals)
        {
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "centre-pane");
            builder.AddAttribute(87, "style", PaneStyle("journals"));
            builder.OpenComponent<JournalsPane>(88);
            builder.AddComponentParameter(89, "Focus", JournalQuery);
            builder.AddComponentParameter(90, "CountChanged", EventCallback.Factory.Create<int?>(this, OnJournalsCount));
            builder.AddComponentParameter(91, "Selected", EventCallback.Factory.Create<int>(this, OnJournalSelected));
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (_feedVisited && _canSeeFeed)
        {
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "centre-pane");
            builder.AddAttribute(94, "style", PaneStyle("feed"));
            builder.OpenComponent<FeedPane>(95);
            builder.AddComponentParameter(96, "OnReview", EventCallback.Factory.Create<int>(this, ReviewFromFeed));
            // The feed reports whether it shows the caseload or every client that can be opened.
            // The heading line words itself from this.
            builder.AddComponentParameter(97, "CaseloadChanged", EventCallback.Factory.Create<bool>(this, caseload =>
            {
                _feedIsCaseload = caseload;
                StateHasChanged();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (_canSeeHours)
        {
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "centre-pane");
            builder.AddAttribute(100, "style", PaneStyle("hours"));
            builder.OpenComponent<HoursPane>(101);
            builder.AddComponentParameter(102, "Scope", ScopeOf("hours"));
            builder.AddComponentParameter(103, "TeamMenu", TeamMenuFor("hours"));
            builder.AddComponentParameter(104, "TeamLabel", LabelOf("hours"));
            builder.AddComponentParameter(105, "CountChanged", EventCallback.Factory.Create<int?>(this, OnHoursCount));
            builder.AddComponentParameter(106, "OpenRequested", EventCallback.Factory.Create<(int, DateTime?)>(this, OpenRoster));
            // Redraws the centre when the hours list changes, so the PDF line's label stays
            // current.
            builder.AddComponentParameter(107, "ListChanged", EventCallback.Factory.Create(this, StateHasChanged));
            builder.AddComponentReferenceCapture(108, pane => _hoursPane = (HoursPane)pane);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenComponent<RecordExport>(109);
        builder.AddComponentParameter(110, "Person", ExportScope);
        builder.AddComponentReferenceCapture(111, export => _recordExport = (RecordExport)export);
        builder.CloseComponent();

        builder.OpenComponent<AddPersonDrawer>(112);
        builder.AddComponentParameter(113, "Open", _addOpen);
        builder.AddComponentParameter(114, "Kinds", _addKinds);
        builder.AddComponentParameter(115, "OnClose", EventCallback.Factory.Create(this, CloseAdd));
        builder.AddComponentParameter(116, "OnCreated", EventCallback.Factory.Create<int>(this, OnPersonCreatedAsync));
        // The key is _viewGeneration, so a change of who is viewed as throws this drawer away and
        // builds a fresh one, rather than keeping what was typed under the previous identity.
        builder.SetKey(_viewGeneration);
        builder.CloseComponent();

        // The training drawer exists only once the Training pane has delivered its first read; its
        // lists come from that read.
        if (_training is { } training)
        {
            builder.OpenComponent<TrainingDrawer>(117);
            builder.AddComponentParameter(118, "Open", _trainingOpen);
            builder.AddComponentParameter(119, "Mode", _trainingMode);
            builder.AddComponentParameter(120, "PersonId", _trainingPerson);
            builder.AddComponentParameter(121, "Records", training.Records);
            builder.AddComponentParameter(122, "Courses", training.Courses);
            builder.AddComponentParameter(123, "Viewer", training.Viewer);
            // The drawer is offered only the people inside the Training tab's current team scope.
            builder.AddComponentParameter(124, "People", TrainingPeopleInScope(training));
            builder.AddComponentParameter(125, "Clients", training.Clients);
            builder.AddComponentParameter(126, "OnClose", EventCallback.Factory.Create(this, () =>
            {
                _trainingOpen = false;
            }));
            builder.AddComponentParameter(127, "OnSaved", EventCallback.Factory.Create<string>(this, OnTrainingSavedAsync));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>The header's buttons: Export on every tab with a list, and the open tab's own action.</summary>
    private void HeaderActions(RenderTreeBuilder builder)
    {
        // Journals and the feed have no export, so their header shows no Export menu.
        if (_tab is not ("journals" or "feed"))
        {
            builder.OpenComponent<DsExportMenu>(0);
            builder.AddComponentParameter(1, "Fallback", TabExport);
            builder.AddComponentParameter(2, "Pdf", TabPdf);
            builder.CloseComponent();
        }

        if (_tab == "people")
        {
            // Add person is shown only when the session may add at least one of the two kinds.
            if (_addKinds.Count > 0)
            {
                builder.OpenComponent<DsButtonPrimary>(3);
                builder.AddComponentParameter(4, "Size", "band");
                builder.AddComponentParameter(5, "Label", "Add person");
                builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create(this, AddPerson));
                builder.CloseComponent();
            }
        }
        else if (_tab == "services" && _canImportAuthorisations)
        {
            builder.OpenComponent<DsButtonControl>(7);
            builder.AddComponentParameter(8, "Size", "band");
            builder.AddComponentParameter(9, "Label", "Import service authorisations");
            builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create(this, ImportAuthorisations));
            builder.CloseComponent();
        }
        else if (_tab == "taxis" && _canChangeTaxis)
        {
            builder.OpenComponent<DsButtonPrimary>(11);
            builder.AddComponentParameter(12, "Size", "band");
            builder.AddComponentParameter(13, "Label", "Add taxi company");
            builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, () =>
            {
                _taxiPane?.OpenNew();
            }));
            builder.CloseComponent();
        }
        else if (_tab == "training" && (_training?.Viewer.CanChange ?? false))
        {
            builder.OpenComponent<DsButtonPrimary>(15);
            builder.AddComponentParameter(16, "Size", "band");
            builder.AddComponentParameter(17, "Label", "Record training");
            builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, () =>
            {
                OpenTraining(TrainingDrawerMode.Bulk);
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>Shows the open tab's pane and hides the rest, so a built pane keeps its place.</summary>
    private string PaneStyle(string tab) => "display:" + (_tab == tab ? "flex" : "none");

    [Inject]
    private ViewAsState ViewAs { get; set; } = null!;

    [Inject]
    private PageHistory Pages { get; set; } = null!;

    [Inject]
    private IFileOpener Files { get; set; } = null!;

    [Inject]
    private PersonalPreferences Prefs { get; set; } = null!;

    [Inject]
    private Raldalio.Client.IRaldalioApiClient Api { get; set; } = null!;

    [Inject]
    private SessionTrail Trail { get; set; } = null!;

    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    [Inject]
    private AuthFlow Auth { get; set; } = null!;

    [Inject]
    private IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// The tab to show, from the link. Other places send someone here on a tab (a missing record, a reminder) and
    /// every such link is a <c>?tab=</c>; switching tabs writes it back, so <c>/people?tab=missing</c> survives
    /// being sent. Without it, coming back from a person would have lost the tab.
    /// </summary>
    [SupplyParameterFromQuery(Name = "tab")]
    public string? TabQuery { get; set; }

    /// <summary>
    /// The team the tabs open on, from the link, where no kept scope is resumed.
    /// </summary>
    [SupplyParameterFromQuery(Name = "team")]
    public int? TeamQuery { get; set; }

    /// <summary>The kept team scope to resume, from the link.</summary>
    [SupplyParameterFromQuery(Name = "teams")]
    public string? TeamsQuery { get; set; }

    /// <summary>What to do on opening: "record-training" opens the drawer to record training for staff, "add-person" opens the add-person drawer.</summary>
    [SupplyParameterFromQuery(Name = "do")]
    public string? DoQuery { get; set; }

    /// <summary>The journal the Journals tab opens on.</summary>
    [SupplyParameterFromQuery(Name = "journal")]
    public int? JournalQuery { get; set; }

    /// <summary>Opens the people centre with the people list already searched for a name.</summary>
    [SupplyParameterFromQuery(Name = "q")]
    public string? SearchQuery { get; set; }

    /// <summary>Whether that search takes in the people who have left (help ended).</summary>
    [SupplyParameterFromQuery(Name = "ended")]
    public bool SearchEnded { get; set; }

    /// <summary>The course the Training tab is filtered to, from the link.</summary>
    [SupplyParameterFromQuery(Name = "course")]
    public int? CourseQuery { get; set; }

    /// <summary>The stage of that course the filter shows.</summary>
    [SupplyParameterFromQuery(Name = "stage")]
    public string? StageQuery { get; set; }

    private string? _appliedTabQuery;
    private bool _doTrainingOpened;

    /// <summary>The record export, for the Hours tab's PDF.</summary>
    private RecordExport? _recordExport;
    private string? _action;

    /// <summary>The kept team scope, read once.</summary>
    private KeptLoad? _keptScope;

    /// <summary>The kept scope from the link, resumed once the teams have loaded.</summary>
    private string? _resumeTeams;

    /// <summary>Whether the session sees the whole organisation, for the people list's heading.</summary>
    private bool _seesOrganisation;

    /// <summary>Rises with each change of who is viewed as, so the add-person drawer starts afresh.</summary>
    private int _viewGeneration;

    /// <summary>
    /// Records where the centre is, with its tab and team scope, once the teams have loaded.
    /// </summary>
    private void KeepPlace()
    {
        // Before the teams load, the scope is not settled and must not overwrite a kept place.
        if (!_teams.IsLoaded)
        {
            return;
        }
        // Records the place with both the tab and the kept team scope, so coming back restores
        // both.
        Pages.Here(PeoplePlace.Route(_tab, _teams.Kept()), null);
    }

    protected override void OnParametersSet()
    {
        // Acts only when the link's tab actually changes. Without this, every parameter pass would
        // force the tab back to the link's value.
        if (TabQuery != _appliedTabQuery)
        {
            _appliedTabQuery = TabQuery;
            // A missing or unknown tab in the link means People.
            string target = RoutedTab(TabQuery) ? TabQuery! : "people";
            if (target != _tab)
            {
                SetTab(target);
            }
        }

        // A course in the link applies only together with tab=training. It forces that tab and
        // sets the course filter.
        if (TabQuery == "training" && CourseQuery is { } course)
        {
            _trainingFilter = TrainingCourseFilter.From(course, StageQuery);
            if (_tab != "training")
            {
                SetTab("training");
            }
            // Widen now if the teams are loaded; otherwise the scope load widens once they are.
            if (_teams.IsLoaded)
            {
                WidenForTrainingFilter();
            }
            else
            {
                _widenForTrainingFilter = true;
            }
        }

        if (SearchQuery is { Length: > 0 } search)
        {
            // The search is held until both the people pane and the teams are ready;
            // OnAfterRenderAsync runs it.
            _pendingSearch = (search, SearchEnded);
            if (_tab != "people")
            {
                SetTab("people");
            }
        }
    }

    private (string Text, bool Ended)? _pendingSearch;
    private TrainingCourseFilter? _trainingFilter;

    /// <summary>A course filter came in before the teams loaded: the training tab is widened to everyone once they
    /// have, instead of starting from the preference.</summary>
    private bool _widenForTrainingFilter;

    private void WidenForTrainingFilter()
    {
        _widenForTrainingFilter = false;
        _teams.Widen("training");
        _action = null;
        // Replaces the history entry it landed on.
        Nav.NavigateTo("/people?tab=training", forceLoad: false, replace: true);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs on every render. It only writes a place once the teams have loaded.
        KeepPlace();

        // Waits for the pane reference and the loaded teams. The pending value is cleared before
        // the await, so the renders this causes do not start the search a second time.
        if (_pendingSearch is { } pending && _people is not null && _teams.IsLoaded)
        {
            _pendingSearch = null;
            // A search looks across every team, so the people scope is widened before searching.
            _teams.Widen("people");
            StateHasChanged();
            await _people.SearchForAsync(pending.Text, pending.Ended);
            // Drops q and ended from the link without a new history entry. A reload therefore
            // shows the list rather than repeating the search.
            Nav.NavigateTo("/people", forceLoad: false, replace: true);
        }
    }

    protected override void OnInitialized()
    {
        // A session without an account goes to the start page. It never subscribes to the events
        // Dispose removes; removing a handler that was never added has no effect.
        if (Auth.UserAccountId is null)
        {
            Nav.NavigateTo("/");
            return;
        }

        // The tab is set before _appliedTabQuery is recorded, so the first OnParametersSet sees no
        // change and does not set it again.
        if (RoutedTab(TabQuery))
        {
            SetTab(TabQuery!);
        }

        _appliedTabQuery = TabQuery;
        _resumeTeams = TeamsQuery;
        // Not awaited, so the first render goes ahead without waiting. LoadScopeAsync redraws
        // itself as the permissions and then the teams arrive.
        LoadScopeAsync();
        ViewAs.Changed += OnViewAsChanged;
        Nav.LocationChanged += OnLocationChanged;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => KeepPlace();

    private void OnViewAsChanged()
    {
        // The view-as event can be raised outside the renderer's context, so the reload is
        // marshalled through InvokeAsync.
        _ = InvokeAsync(async () =>
        {
            // Bumping this rebuilds the add-person drawer (see SetKey).
            _viewGeneration++;
            _addOpen = false;
            // Every permission-based flag is cleared before the reload. Tabs and buttons from the
            // previous identity disappear until the new read arrives, and stay hidden if that read
            // fails.
            _canSeeRegister = _canSeeMissing = _canSeeTraining = _canSeeReviews = _canSeeHistory = _canImportAuthorisations = false;
            _canSeeTaxis = _canChangeTaxis = false;
            _opensFunding = false;
            _canSeeHours = false;
            _canSeeJournals = false;
            _canSeeFeed = false;
            _addKinds = [];
            // Drops the previous identity's training read, which also removes the training drawer
            // until the pane loads again.
            _training = null;
            _trainingOpen = false;
            await LoadScopeAsync();
            StateHasChanged();
        });
    }

    public void Dispose()
    {
        ViewAs.Changed -= OnViewAsChanged;
        Nav.LocationChanged -= OnLocationChanged;
    }

    private async Task LoadScopeAsync()
    {
        try
        {
            UserPermissionsDto permissions = await Api.GetCurrentUserPermissionsAsync();
            bool allAccess = permissions.IsAdministrator;
            // TEAMS_MANAGE counts as seeing the organisation; this only changes how the people
            // heading is worded.
            _seesOrganisation = allAccess || permissions.HasPermission("TEAMS_MANAGE");
            _canSeeRegister = PeopleTabs.ShowsServices(allAccess, permissions);
            _canSeeMissing = PeopleTabs.ShowsMissing(allAccess, permissions);
            _canSeeTraining = PeopleTabs.ShowsTraining(allAccess, permissions);
            _canSeeReviews = PeopleTabs.ShowsReviews(allAccess, permissions);
            _canSeeHours = PeopleTabs.ShowsHours(allAccess, permissions);
            _canSeeJournals = PeopleTabs.ShowsJournals(allAccess, permissions);
            _canSeeFeed = PeopleTabs.ShowsFeed(allAccess, permissions);
            _canSeeHistory = PeopleTabs.ShowsHistory(allAccess, permissions);
            _canSeeTaxis = PeopleTabs.ShowsTaxis(allAccess, permissions);
            _opensFunding = FundingCentreTabs.Reveals(allAccess, permissions.HasPermission,
                ModuleSurfaces.SetOf(permissions));
            // Changing taxi companies requires seeing them first.
            _canChangeTaxis = _canSeeTaxis && PeopleTabs.ChangesTaxis(allAccess, permissions);
            _addKinds = AddPersonKinds
                .Where(k => allAccess || permissions.HasPermission(CreatePersonRules.KeyFor(k.Level)))
                .Select(k => k.Kind)
                .ToList();
            // Importing needs both service permissions, unless the session has all access.
            _canImportAuthorisations = allAccess || (permissions.HasPermission("SERVICES_MANAGE") && permissions.HasPermission("SERVICES_AUTHORISATIONS_ADD"));

            // do=add-person opens the drawer only on the People tab, and only when some kind may
            // be added.
            if (DoQuery == "add-person" && _addKinds.Count > 0 && _tab == "people")
            {
                AddPerson();
            }
        }
        catch
        {
            // A permission read that fails for any reason is treated as no access, so every tab stays hidden.
        }

        // After the read, a tab the session may not see falls back to People. This also covers a
        // link that named a tab the session has no access to.
        if (!_canSeeRegister && _tab == "services")
        {
            SetTab("people");
        }
        if (!_canSeeMissing && _tab == "missing")
        {
            SetTab("people");
        }
        if (!_canSeeTraining && _tab == "training")
        {
            SetTab("people");
        }
        if (!_canSeeReviews && _tab == "reviews")
        {
            SetTab("people");
        }
        if (!_canSeeHours && _tab == "hours")
        {
            SetTab("people");
        }
        if (!_canSeeJournals && _tab == "journals")
        {
            SetTab("people");
        }
        if (!_canSeeFeed && _tab == "feed")
        {
            SetTab("people");
        }
        if (!_canSeeHistory && _tab == "history")
        {
            SetTab("people");
        }
        if (!_canSeeTaxis && _tab == "taxis")
        {
            SetTab("people");
        }

        // Draws the allowed tabs before the teams load, which can take longer.
        StateHasChanged();

        // The kept scope is read once and reused when the view-as identity changes.
        await _teams.LoadAsync(Api, _keptScope ??= KeptLoad.For(Provider), StateHasChanged);

        // A search or a course filter starts from everyone; otherwise the scope starts from the preference, then
        // a resumed scope or the team named in the link.
        if (_pendingSearch is null && !_widenForTrainingFilter)
        {
            _teams.Start(Prefs.DefaultTeamId, Prefs.TeamTabsTogether);
            if (_resumeTeams is { Length: > 0 } saved)
            {
                _teams.Resume(saved);
            }
            else if (TeamQuery is { } asked)
            {
                _teams.StartAt(asked);
            }
        }
        else
        {
            _teams.Start(0, Prefs.TeamTabsTogether);
        }
        // The kept scope from the link is used only on the first load. A later reload after a
        // view-as change starts from the preference.
        _resumeTeams = null;

        // The widening deferred from OnParametersSet happens here, after Start, so the start
        // cannot undo it.
        if (_widenForTrainingFilter)
        {
            WidenForTrainingFilter();
        }

        StateHasChanged();
    }

    /// <summary>The open tab's team scope, from the shared read of <see cref="_teams"/>.</summary>
    private TeamScopeState Here => _teams.For(_tab);

    private IReadOnlyList<string> ScopeOf(string tab) => _teams.For(tab).Scope;

    private string LabelOf(string tab) => _teams.For(tab).Label("everyone");

    /// <summary>A tab's team menu, handed to its pane.</summary>
    private RenderFragment TeamMenuFor(string tab)
    {
        TeamScopeState here = _teams.For(tab);
        return builder =>
        {
            builder.OpenComponent<DsMenuTeamScope>(0);
            builder.AddComponentParameter(1, "Teams", here.Teams);
            builder.AddComponentParameter(2, "Value", here.Selected);
            // The callback captures the tab, so each pane's menu changes only its own tab's scope;
            // the kept scope decides whether tabs share one.
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<IReadOnlyList<string>>(this, keys => ApplyScope(tab, keys)));
            // Uses the current count where the scope state has one, otherwise the headcount.
            builder.AddComponentParameter(4, "AllCount", here.Current ?? here.Headcount);
            builder.AddComponentParameter(5, "ShowCount", false);
            builder.AddComponentParameter(6, "CanSeeAll", here.CanSeeAll);
            builder.AddComponentParameter(7, "Note", here.Note);
            builder.AddComponentParameter(8, "Align", "start");
            builder.CloseComponent();
        };
    }

    private void ApplyScope(string tab, IReadOnlyList<string> keys)
    {
        _teams.Apply(tab, keys);
        _action = null;
    }

    /// <summary>The tabs a link can open on; People is the page without one.</summary>
    private static bool RoutedTab(string? tab) =>
        tab is "services" or "missing" or "training" or "reviews" or "journals" or "feed" or "hours" or "taxis" or "history";

    /// <summary>Writes the open tab back into the link, replacing the history entry.</summary>
    private void SyncRoute(string tab)
    {
        // Compares against the tab the link already names. Re-entering the tab the link points to
        // therefore does not navigate.
        string routed = RoutedTab(TabQuery) ? TabQuery! : "people";
        if (routed == tab)
        {
            return;
        }
        // People is written as the bare path, so a People link never carries tab=people.
        Nav.NavigateTo(tab == "people" ? "/people" : "/people?tab=" + tab, forceLoad: false, replace: true);
    }

    private void SetTab(string tab)
    {
        _tab = tab;
        _action = null;
        SyncRoute(tab);

        if (tab == "services")
        {
            _servicesVisited = true;
        }
        if (tab == "history")
        {
            _historyVisited = true;
        }
        if (tab == "feed")
        {
            _feedVisited = true;
        }
        // The missing pane is told each time its tab opens, so it can bring its place back into
        // view.
        if (tab == "missing")
        {
            _missing?.RevealPlace();
        }
        // The People tab is not recorded in the session trail; every other tab is.
        if (tab == "people")
        {
            return;
        }

        string label = tab switch
        {
            "history" => "History",
            "missing" => "Missing",
            "training" => "Training",
            "reviews" => "Reviews",
            "journals" => "Journals",
            "feed" => "Caseload feed",
            "hours" => "Hours",
            "taxis" => "Taxi companies",
            _ => "Services"
        };
        string title = tab switch
        {
            "history" => "History",
            "missing" => "Missing records",
            "training" => "Training",
            "reviews" => "Reviews",
            "journals" => "Journals to review",
            "feed" => "Caseload feed",
            "hours" => "Hours",
            "taxis" => "Taxi companies",
            _ => "Service lines"
        };
        // The trail entry's key is "people/" plus the tab, so visiting the same tab again gives
        // the same key.
        Trail.Record(new TrailEntry("people/" + tab, title, TrailKind.Place, "People", label, null, DateTimeOffset.Now, "/people?tab=" + tab));
    }

    private IReadOnlyList<DsTabBar.Tab> Tabs
    {
        get
        {
            List<DsTabBar.Tab> all =
            [
                new("people", "People", _peopleCount is { Read: true } count ? $"{count.Matched:N0}" : null, Glyph: "users"),
            ];

            if (_canSeeRegister)
            {
                all.Add(new DsTabBar.Tab("services", "Services", ServicesCount, Glyph: "list"));
            }
            if (_canSeeMissing)
            {
                all.Add(new DsTabBar.Tab("missing", "Missing", _missingCount is { } missing ? $"{missing:N0}" : null, Glyph: "alert"));
            }
            if (_canSeeTraining)
            {
                all.Add(new DsTabBar.Tab("training", "Training", _trainingCount is { } trained ? $"{trained:N0}" : null, Glyph: "cap"));
            }
            if (_canSeeReviews)
            {
                all.Add(new DsTabBar.Tab("reviews", "Reviews", _reviewsCount is { } reviews ? $"{reviews:N0}" : null, Glyph: "review"));
            }
            if (_canSeeJournals)
            {
                all.Add(new DsTabBar.Tab("journals", "Journals", _journalsCount is { } outstanding ? $"{outstanding:N0}" : null, Glyph: "note"));
            }
            if (_canSeeFeed)
            {
                all.Add(new DsTabBar.Tab("feed", "Caseload feed", null, Glyph: "quote"));
            }
            if (_canSeeHours)
            {
                all.Add(new DsTabBar.Tab("hours", "Hours", _hoursCount is { } hours ? $"{hours:N0}" : null, Glyph: "hours"));
            }
            if (_canSeeTaxis)
            {
                all.Add(new DsTabBar.Tab("taxis", "Taxi companies", _taxisCount is { } taxis ? $"{taxis:N0}" : null, Glyph: "car"));
            }
            if (_canSeeHistory)
            {
                all.Add(new DsTabBar.Tab("history", "History", null, Glyph: "clock"));
            }

            return all;
        }
    }

    /// <summary>How many are showing against the total, else just the total.</summary>
    private string? ServicesCount => _servicesCounted && _servicesTotal is { } total
        ? _servicesVisible == total ? $"{total:N0}" : $"{_servicesVisible:N0} of {total:N0}"
        : null;

    /// <summary>The line under the title: what was just done, else what the open tab holds and the scope it shows.</summary>
    private string SecondLine
    {
        get
        {
            // A message from the last action replaces the tab's description until something clears
            // _action.
            if (_action is not null)
            {
                return _action;
            }

            // Each tab's own team scope is named after its description; a scope of everyone adds
            // nothing.
            string showing = Here.IsEverything ? string.Empty : " · showing " + Here.Label("all teams");
            switch (_tab)
            {
                case "history":
                    return "Changes to people's records, and the attempts that changed nothing. Team, role and login events are in their own centres' logs." + showing;
                case "missing":
                    return "Required records that are not loaded, have expired or expire soon. What is required is set in Admin › Settings." + showing;
                case "training":
                    return "Courses and qualifications staff are doing or have done. The courses are set in Admin › Reference data." + showing;
                case "reviews":
                    return StaffPeriodWords.Apply("Each staff member's next review: the probation reviews, then the annual on each anniversary.", _reviewsTerm) + showing;
                case "journals":
                    // Journals and taxis do not take the team scope, so no scope is appended for
                    // them.
                    return "Journal entries waiting on your review, those you returned to staff, and those you approved. Every entry you review is here, whatever the team scope.";
                case "feed":
                    return (_feedIsCaseload
                        ? "Journals and notes written about your caseload, newest first."
                        : "Journals and notes written about the clients you can open, newest first.") + " The team scope does not narrow it.";
                case "hours":
                    return "Hours rostered against what is planned for each client line, and against what is expected of each staff member. Each person's detail is on their roster's Hours panel." + showing;
                case "taxis":
                    return "The taxi and transport companies clients have accounts with. Each client's account is on their Taxis tab.";
                case "people":
                    break;
                default:
                    return (_opensFunding
                        ? "The service lines of everyone you can see. The money claimed against them is in the Funding centre."
                        : "The service lines of everyone you can see.") + showing;
            }

            // The People heading waits for the first count.
            if (_peopleCount is null)
            {
                return "Loading…";
            }
            TeamScopeState people = _teams.For("people");
            return PeopleHeadWords.For(_peopleCount, people.IsEverything ? null : people.Label("everyone"), _seesOrganisation);
        }
    }

    private bool _addOpen;
    private int _servicesVisible;
    private int? _servicesTotal;
    private bool _servicesCounted;
    private bool _servicesVisited;
    private bool _historyVisited;
    private bool _feedVisited;

    /// <summary>Who can see each tab. A tab this belongs to is not drawn at all, and its pane is not built.</summary>
    private bool _canSeeRegister, _canSeeMissing, _canSeeTraining, _canSeeReviews, _canSeeHistory, _canImportAuthorisations;

    /// <summary>Whether the taxi companies tab is drawn and built, and whether its companies can be changed.</summary>
    private bool _canSeeTaxis, _canChangeTaxis;

    /// <summary>Whether the session can open the Funding centre, which the Services line then points to.</summary>
    private bool _opensFunding;

    /// <summary>Whether the Hours tab is drawn and built.</summary>
    private bool _canSeeHours;

    /// <summary>Whether the session may reach the journal review workflow.</summary>
    private bool _canSeeJournals;

    /// <summary>Whether the live caseload feed opens.</summary>
    private bool _canSeeFeed;

    private PeopleListCount? _peopleCount;

    /// <summary>The people list, for its export, its search and its refresh.</summary>
    private PeoplePane? _people;

    /// <summary>The import has its own page.</summary>
    private void ImportAuthorisations() => Nav.NavigateTo("/people/import");

    /// <summary>The missing-records pane, to write its list from Export and to reveal its place when the tab opens.</summary>
    private MissingPane? _missing;

    /// <summary>How many records are missing, behind the count under Missing.</summary>
    private int? _missingCount;

    /// <summary>How many rostered hours the shown list carries, behind the count under Hours. From the pane, on entry and whenever it reloads.</summary>
    private int? _hoursCount;

    /// <summary>The hours pane, for its export and its PDF.</summary>
    private HoursPane? _hoursPane;

    /// <summary>Opens a person's roster from the Hours tab, on the day asked for, with the way back to Hours.</summary>
    private void OpenRoster((int PersonId, DateTime? Day) target) =>
        Nav.NavigateTo($"/people/{target.PersonId}?tab=roster&from=hours"
            + (target.Day is { } d ? "&date=" + d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : ""));

    /// <summary>How many staff reviews are outstanding, behind the count under Reviews.</summary>
    private int? _reviewsCount;

    /// <summary>The reviews pane, for its export.</summary>
    private ReviewsPane? _reviewsPane;

    private void OnReviewsCount(int? count)
    {
        _reviewsCount = count;
        StateHasChanged();
    }

    private void OnReviewsTerm(StaffPeriodTerm term)
    {
        // A term that has not changed does not trigger a redraw.
        if (term == _reviewsTerm)
        {
            return;
        }
        _reviewsTerm = term;
        StateHasChanged();
    }

    /// <summary>Opens the Journals tab on a journal from the feed, only where the session can review journals: the
    /// feed is readable without that.</summary>
    private void ReviewFromFeed(int journalId)
    {
        // The feed can be read without journal access, so following a review from it is ignored
        // unless the Journals tab is allowed.
        if (!_canSeeJournals)
        {
            return;
        }
        // Replaces the current entry, so Back does not return to the feed.
        Nav.NavigateTo($"/people?tab=journals&journal={journalId}", forceLoad: false, replace: true);
    }

    /// <summary>Writes the selected journal into the link, so a review can be reloaded and sent.</summary>
    private void OnJournalSelected(int journalId)
    {
        // Navigates only when the link does not already name this journal on the Journals tab,
        // which avoids looping on the same selection.
        if (_tab != "journals" || JournalQuery != journalId)
        {
            Nav.NavigateTo($"/people?tab=journals&journal={journalId}", forceLoad: false, replace: true);
        }
    }

    /// <summary>How many journal entries wait on the reviewer, behind the count under Journals.</summary>
    private int? _journalsCount;

    private void OnHoursCount(int? count)
    {
        _hoursCount = count;
        StateHasChanged();
    }

    private void OnJournalsCount(int? count)
    {
        _journalsCount = count;
        StateHasChanged();
    }

    /// <summary>How many taxi companies there are, behind the count under Taxi companies.</summary>
    private int? _taxisCount;

    /// <summary>The taxi companies pane, to open a new company from the header.</summary>
    private TaxiCompaniesPane? _taxiPane;

    private void OnTaxisCount(int? count)
    {
        _taxisCount = count;
        StateHasChanged();
    }

    /// <summary>The count under Training, from the pane.</summary>
    private int? _trainingCount;

    /// <summary>The training read the pane loaded, for the drawer and the Record training button. Null until the
    /// first read has come back.</summary>
    private TrainingCentreDto? _training;

    private void OnTrainingCount(int? count)
    {
        _trainingCount = count;
        StateHasChanged();
    }

    private void OnTrainingLoaded(TrainingCentreDto read)
    {
        _training = read;

        // do=record-training opens the drawer at most once per visit, and only when the read
        // allows changes and the Training tab is open. Later reloads of the pane do not open it
        // again.
        if (DoQuery == "record-training" && !_doTrainingOpened && read.Viewer.CanChange && _tab == "training")
        {
            _doTrainingOpened = true;
            OpenTraining(TrainingDrawerMode.Bulk);
        }
        StateHasChanged();
    }

    /// <summary>The people the open training caseload holds, for the drawer's search, from the read already here.</summary>
    private List<TrainingPersonDto> TrainingPeopleInScope(TrainingCentreDto read)
        => read.People.Where(p => TeamScopeRules.InScope(p.TeamIds.ToArray(), ScopeOf("training"))).ToList();

    private bool _trainingOpen;
    private TrainingDrawerMode _trainingMode;
    private int? _trainingPerson;
    private TrainingPane? _trainingPane;

    private void OpenTraining(TrainingDrawerMode mode)
    {
        _action = null;
        _trainingMode = mode;
        // Bulk mode is opened with no one chosen, so a person picked earlier does not carry over.
        _trainingPerson = null;
        _trainingOpen = true;
    }

    private void OpenTrainingPerson(TrainingPersonDto person)
    {
        _action = null;
        _trainingMode = TrainingDrawerMode.Person;
        _trainingPerson = person.UserId;
        _trainingOpen = true;
    }

    private async Task OnTrainingSavedAsync(string words)
    {
        _action = words;
        // Reloads the Training pane so the saved record shows. The drawer's lists then follow its
        // next read.
        if (_trainingPane is not null)
        {
            await _trainingPane.RefreshAsync();
        }
    }

    /// <summary>
    /// Shown of how many, from the services pane.
    /// </summary>
    private void OnServicesCount((int Visible, int? Total) counts)
    {
        _servicesVisible = counts.Visible;
        _servicesTotal = counts.Total;
        // Marks that the pane has reported at least once; ServicesCount shows nothing until then.
        _servicesCounted = true;
        StateHasChanged();
    }

    /// <summary>Opens the add-person drawer, which offers only the kinds the session may add.</summary>
    private void AddPerson()
    {
        _action = null;
        _addOpen = true;
    }

    private void CloseAdd() => _addOpen = false;

    private async Task OnPersonCreatedAsync(int id)
    {
        _addOpen = false;
        _action = "Record created.";
        // Reloads the list so the new record shows.
        if (_people is not null)
        {
            // Reloads the people list so the new record shows in it.
            await _people.RefreshAsync();
        }
    }

    private void OpenPerson(int id) => Nav.NavigateTo($"/people/{id}");

    /// <summary>
    /// Opens the person's own history from a log row.
    /// </summary>
    private void OpenPersonFromLog(AuditEntryRow row) => Nav.NavigateTo($"/people/{row.UserId}?tab=history");

    private void OnPeopleCount(PeopleListCount count)
    {
        _peopleCount = count;
        StateHasChanged();
    }

    /// <summary>
    /// Opens the person on the service line that was chosen.
    /// </summary>
    private void OpenServiceLine((int PersonId, int LineId) target) => Nav.NavigateTo($"/people/{target.PersonId}?tab=services&line={target.LineId}");

    /// <summary>Opens the person's record on the tab the missing item sits on, with the way back to Missing.</summary>
    private void OpenPersonOnTab((int PersonId, string Tab) target) =>
            Nav.NavigateTo($"/people/{target.PersonId}?tab={target.Tab}&from=missing");

    private void OnMissingCount(int? count)
    {
        _missingCount = count;
        StateHasChanged();
    }
}
