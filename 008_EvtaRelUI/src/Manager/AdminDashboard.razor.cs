using EvtaRel.UI.Payments;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ViewAs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

/// <summary>Manager · Dashboard. The whole organisation's money.</summary>
public class AdminDashboard : ComponentBase, IDisposable
{
    private FreshnessSource? _freshnessSource;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Which figure card is open as an area with its own floor.
    /// </summary>
    [Parameter] public string? Area { get; set; }

    /// <summary>
    /// The figure handed over by the dashboard quilt this one renders
    /// under. Its number and picture are the host's to show, so the
    /// component keeps only what lies below them. Null is the standing
    /// page.
    /// </summary>
    [Parameter] public string? Figure { get; set; }

    /// <summary>
    /// Whether that figure spans the row, where every figure says what
    /// it holds instead of pointing at an area.
    /// </summary>
    [Parameter] public bool FigureWide { get; set; }

    /// <summary>
    /// Asked when that figure's button is pressed, so the dashboard can
    /// open its window. A callback rather than navigation, because the
    /// component under it cannot know which window it sits in.
    /// </summary>
    [Parameter] public EventCallback OnFigureOpen { get; set; }

    /// <summary>
    /// The heading beside the number when the component is rendered as
    /// a figure on its own, which this one is under <see cref="Figure"/>.
    /// </summary>
    [Parameter] public string FigureLabel { get; set; } = "";

    [Parameter] public string? InitialView { get; set; }

    [Inject] private ChartColours Colours { get; set; } = default!;

    [Inject] private IRecordPopout Popout { get; set; } = default!;

    [Inject] private ViewAsState ViewAs { get; set; } = default!;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Inject] private AuthFlow Auth { get; set; } = default!;

    private bool Whole => Area is null;

    /// <summary>
    /// Set by the dashboard that hosts this component as an area, so the
    /// body of an area on its own is marked as hosted.
    /// </summary>
    [CascadingParameter(Name = "DashAreaHosted")] public bool Hosted { get; set; }

    /// <summary>The title of the open area.</summary>
    private string AreaTitle => AdminDashboardFigures.PanelTitle(_panel);

    /// <summary>
    /// Opens the panel now showing, not the whole dashboard, so the new window shows that area on
    /// its own.
    /// </summary>
    private void PopOut() =>
        Popout.OpenPage("/dashboard?area=" + _panel, AreaTitle + " · the whole organisation");

    // The view last applied, so a URL that moved while this page stayed mounted still lands.
    private string? _appliedView;

    private AdminDashboardDto? _data;

    // The credentials come with their own request, so a failure there cannot turn the other
    // cards into an error.
    private IReadOnlyList<ToDoListRow>? _credentials;

    private string? _failure;
    private string? _partFailure;
    private string? _actionFailure;

    // Every load is stamped, so an answer that arrives after another load has begun is
    // thrown away rather than written over the figures that load produced.
    private int _loadSeq;
    private string _panel = "runs";
    private string _cardsChoice = "auto";
    private AdminDashboardPending _pending = AdminDashboardPending.None;

    /// <summary>
    /// The card row, captured once it is drawn, so a change of the cards
    /// choice can be handed to it.
    /// </summary>
    private DashCardRow? _cardRow;

    /// <summary>The picture chosen, applied to the tiles that were drawn with it.</summary>
    private Task ChooseCards(string choice) =>
        _cardRow?.ChooseAsync(choice) ?? Task.CompletedTask;

    /// <summary>
    /// One shared empty list, passed to the credentials grid while its rows are still loading.
    /// </summary>
    private static readonly IReadOnlyList<ToDoListRow> NoRows = Array.Empty<ToDoListRow>();
    internal static readonly GridSort EndsSort = new("ends", false);
    private static readonly GridSort _ageSort = new("age", false);

    internal static readonly IReadOnlyList<GridColumn<AdminExpiringAuthorisationDto>> ExpiringColumns =
    [
        new()
        {
            Key = "client",
            FilterSection = "Who",
            Label = "Client",
            Width = "minmax(170px,1.2fr)",
            Value = r => r.ClientName,
            Filter = true,
            Noun = "client",
        },
        new()
        {
            Key = "line",
            FilterSection = "What",
            Label = "Service line",
            Width = "minmax(200px,1.2fr)",
            Value = r => r.ServiceName,
            FilterKind = GridFilterKind.Picker,
            Groupable = true,
            Noun = "service line",
        },
        new()
        {
            Key = "ends",
            Label = "Ends",
            Width = "minmax(160px,0.9fr)",
            Groupable = false,
            Noun = "end date",
            Value = r => AdminDashboardFigures.EndsLabel(r.EndDate, DateTime.Today),
            SortValue = r => r.EndDate,
            SortLabels = ("soonest first", "furthest out first"),
            Render = r => b =>
            {
                // The tone goes to error once the end date is past and to warn on the day itself;
                // later dates carry no tone.
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "gm-num");
                b.AddAttribute(2, "data-tone",
                    r.EndDate.Date < DateTime.Today ? "error" :
                    r.EndDate.Date == DateTime.Today ? "warn" : null);
                b.AddContent(3, AdminDashboardFigures.EndsLabel(r.EndDate, DateTime.Today));
                b.CloseElement();
            },
        },
        new()
        {
            Key = "team",
            FilterSection = "Who",
            Label = "Team",
            Width = "minmax(120px,0.7fr)",
            Value = r => r.Team ?? "No primary team",
            FilterKind = GridFilterKind.Picker,
            Groupable = true,
            Noun = "team",
        },
        GridColumn<AdminExpiringAuthorisationDto>.RecordId(r => r.ServiceLineId),
    ];

    private static readonly IReadOnlyList<GridColumn<ToDoListRow>> _credentialColumns =
    [
        new()
        {
            Key = "who",
            FilterSection = "Who",
            Label = "Staff member",
            Width = "minmax(170px,1.2fr)",
            Value = r => r.Client,
            Filter = true,
            Noun = "staff member",
        },
        new()
        {
            Key = "cred",
            FilterSection = "What",
            Label = "Credential",
            Width = "minmax(200px,1.2fr)",
            Value = r => r.Record,
            Sub = r => r.RecordSub,
            FilterKind = GridFilterKind.Picker,
            Groupable = true,
            Noun = "credential",
        },
        new()
        {
            Key = "age",
            Label = "Waiting",
            Width = "128px",
            Groupable = false,
            Noun = "wait",
            // Written against today at load, so it would not keep; what keeps is when it began,
            // which is what the wait grows out of.
            Value = r => r.AgeLabel,
            SortValue = r => r.Since,
            SortLabels = ("longest first", "shortest first"),
            Render = r => b =>
            {
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "gm-age");
                // Urgent is worked out when the row is built against that day's date, so a page
                // left open across midnight keeps the tone it loaded with.
                b.AddAttribute(2, "data-tone", r.Urgent ? "urgent" : null);
                b.AddContent(3, r.AgeLabel);
                b.CloseElement();
            },
        },
        new()
        {
            Key = "team",
            FilterSection = "Who",
            Label = "Team",
            Width = "minmax(120px,0.7fr)",
            Value = r => r.Team,
            FilterKind = GridFilterKind.Picker,
            Groupable = true,
            Noun = "team",
        },
    ];

    /// <summary>The cards to draw, with the panel that is open.</summary>
    private IReadOnlyList<DashCard> Cards =>
        _data is null
            ? Array.Empty<DashCard>()
            : AdminDashboardFigures.Cards(
                AdminDashboardFigures.PanelTiles(_data, _pending), _panel,
                panel => _panel = panel);

    /// <summary>
    /// Back to the direct credits when the whole dashboard is shown; an area
    /// shown on its own has nothing to go back to.
    /// </summary>
    private EventCallback BackToRuns =>
        Whole ? EventCallback.Factory.Create(this, () => _panel = "runs") : default;

    private void ApplyArea(string? area)
    {
        // "funding" is accepted as another name for "fund". Any other value leaves the panel as it
        // was, so an unknown area in a URL shows direct credits on first load.
        if (area is "runs" or "fund" or "auth" or "creds")
            _panel = area;
        else if (area == "funding")
            _panel = "fund";
    }

    /// <summary>
    /// Falls back to the direct credits when the chosen panel has nothing
    /// it can show.
    /// </summary>
    private void FallBack()
    {
        if (_data is null) return;
        // A panel is ready if it has rows, or if its part is still on its way and could bring
        // some. Otherwise the view would sit on an empty panel with no loading state.
        var ready = _panel switch
        {
            "fund" => _data.OverFunding is not null || (_data.ShowsFunding && _pending.Money),
            "auth" => _data.ShowsExpiring,
            "creds" => _credentials is not null || _pending.ToDoList,
            _ => true,
        };
        // Direct credits is the only panel treated as always ready, so it is where every unusable
        // choice ends up.
        if (!ready) _panel = "runs";
    }

    protected override void OnParametersSet()
    {
        var wanted = Area ?? InitialView;
        // Skipped before the first load because FallBack needs _data; OnInitializedAsync applies
        // the first view itself. Comparing with the last applied view keeps a re-render with the
        // same URL from undoing a card the user picked.
        if (wanted == _appliedView || _data is null) return;
        _appliedView = wanted;
        ApplyArea(wanted);
        FallBack();
    }

    private void OpenExpiring(AdminExpiringAuthorisationDto r) =>
        Nav.NavigateTo($"/people/{r.ClientId}?tab=services&line={r.ServiceLineId}");

    private async Task OnPayWeekSaved()
    {
        // The earlier action error is cleared before reloading so a save that worked does not
        // leave its failure showing.
        _actionFailure = null;
        await LoadAsync();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a signed-in account nothing is registered or loaded. Dispose still unhooks
        // Colours.Changed, which was never hooked on this path.
        if (!Auth.UserAccountId.HasValue)
        {
            Nav.NavigateTo("/");
            return;
        }

        // ??= keeps a second initialisation from registering twice; the registration is released
        // in Dispose.
        _freshnessSource ??= Freshness?.Register(RefreshAsync);

        Colours.Changed += Repaint;

        // Recorded before the load so OnParametersSet, which runs once _data exists, does not
        // apply the same view again.
        _appliedView = Area ?? InitialView;

        ApplyArea(_appliedView);

        await LoadAsync();
    }

    public void Dispose()
    {
        _freshnessSource?.Dispose();
        Colours.Changed -= Repaint;
    }

    /// <summary>
    /// The colours event may fire off the renderer's thread, so the repaint goes through
    /// InvokeAsync.
    /// </summary>
    private void Repaint() => InvokeAsync(StateHasChanged);

    private async Task RefreshAsync()
    {
        await LoadAsync();
        // A refresh is started by the freshness tracker rather than by this component's own
        // events, so the render is requested here explicitly.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        // The stamp is taken before any await, so every later check against _loadSeq tells whether
        // a newer load has begun since this one started.
        var seq = ++_loadSeq;
        // The figures on screen before this load; null means first paint, which decides whether
        // panels show as loading or keep their old contents.
        var shown = _data;
        _failure = null;
        _partFailure = null;

        // On first paint every panel below the braces is loading. On a refresh the current figures
        // stay drawn behind the load, the way they have since this page did one round trip.
        if (shown is null)
            _pending = new AdminDashboardPending(
                Money: true, Expiring: true, ToDoList: true,
                MoneyFailed: false, ExpiringFailed: false, ToDoListFailed: false);
        // Drawn now so the cleared failures and the loading state show before the first request
        // returns.
        StateHasChanged();

        // The figures above the braces are one answer and land at once; the panels below it are each
        // their own questions, and a barrier here would hold the slowest of them above the work list.
        var core = Api.GetAdminDashboardPartAsync(AdminDashboardPart.Frame);
        // All four requests start together, before the core is awaited, so the panels' round trips
        // overlap the core's rather than queue behind it.
        var money = Api.GetAdminDashboardPartAsync(AdminDashboardPart.Money);
        var expiring = Api.GetAdminDashboardPartAsync(AdminDashboardPart.Expiring);
        var todo = Api.GetAdminDashboardPartAsync(AdminDashboardPart.ToDoList);
        // Keyed by task so that whichever finishes first from WhenAny can be mapped back to the
        // part it carries. The core is left out, since it is awaited on its own first.
        var parts = new Dictionary<Task<AdminDashboardDto>, AdminDashboardPart>
        {
            [money] = AdminDashboardPart.Money,
            [expiring] = AdminDashboardPart.Expiring,
            [todo] = AdminDashboardPart.ToDoList,
        };

        try
        {
            var dto = await core;
            // A load that has since been superseded contributes nothing.
            if (seq != _loadSeq) return;

            // The parts the core does not carry keep what is standing until their own answers land.
            if (shown is not null)
                foreach (var part in new[]
                    {
                        AdminDashboardPart.Money,
                        AdminDashboardPart.Expiring,
                        AdminDashboardPart.ToDoList,
                    })
                    Copy(part, shown, dto);

            // The core's answer replaces _data outright; on a refresh the copies above have
            // already moved the standing panel figures into it, so nothing drawn goes blank.
            _data = dto;
            FallBack();
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // A load that has since been superseded contributes nothing.
            if (seq != _loadSeq) return;
            // A failed core clears everything, because the cards and panels all hang off _data;
            // the panels' own answers are then never awaited.
            _failure = ex.ToUserMessage();
            _data = null;
            _credentials = null;
            _pending = AdminDashboardPending.None;
            return;
        }

        // Whichever panels have answered, in the order they answer, each the moment it does.
        while (parts.Count > 0)
        {
            // WhenAny never throws for a faulted task, so a failing part only surfaces when it is
            // awaited inside the try below.
            var done = await Task.WhenAny(parts.Keys);
            var part = parts[done];
            parts.Remove(done);
            // Checked after each answer, because a refresh may begin while this loop is waiting;
            // the stale load stops there and leaves the rest to the newer one.
            if (seq != _loadSeq) return;

            var failed = false;
            try
            {
                Merge(part, await done);
            }
            catch (Exception ex)
            {
                // Only the latest part failure is kept, so two failing panels share one message;
                // which panel failed is kept in _pending's flags.
                _partFailure = ex.ToUserMessage();
                failed = true;
            }
            // The pending flag is cleared whether the part succeeded or failed, so a failed panel
            // stops showing as loading and shows its error instead.
            _pending = part switch
            {
                AdminDashboardPart.Money => _pending with { Money = false, MoneyFailed = failed },
                AdminDashboardPart.Expiring => _pending with { Expiring = false, ExpiringFailed = failed },
                _ => _pending with { ToDoList = false, ToDoListFailed = failed },
            };
            // Run after each answer because a panel that was waiting may now turn out to have
            // nothing to show, such as funding with no over-funding rows.
            FallBack();
            StateHasChanged();
        }

        // A panel that failed is not a panel that has answered, so the stamp waits on a clean finish.
        if (_pending is { MoneyFailed: false, ExpiringFailed: false, ToDoListFailed: false })
            _freshnessSource?.Loaded();
    }

    /// <summary>
    /// Lands one panel's slice of the answer over the figures the core already has.
    /// </summary>
    private void Merge(AdminDashboardPart part, AdminDashboardDto from)
    {
        // A part can only land over a core that has loaded; a failed core returns before this
        // loop, so the guard matters only if _data was cleared meanwhile.
        if (_data is null) return;
        Copy(part, from, _data);

        // The credential rows are built once here rather than on every render.
        if (part == AdminDashboardPart.ToDoList)
            _credentials = from.Credentials?
                .Select(r => ToDoListRows.From(r, DateTime.Today))
                .ToList();
    }

    /// <summary>
    /// Each part owns a fixed set of fields. Moving a field between parts needs this switch and the
    /// server's split changed together, or a refresh would show the old value until the next load.
    /// </summary>
    private static void Copy(AdminDashboardPart part, AdminDashboardDto from, AdminDashboardDto to)
    {
        switch (part)
        {
            case AdminDashboardPart.Money:
                to.QueueClaims = from.QueueClaims;
                to.QueueOnHold = from.QueueOnHold;
                to.ReadyToInvoiceRuns = from.ReadyToInvoiceRuns;
                to.QueueConfirmed = from.QueueConfirmed;
                to.QueueInReview = from.QueueInReview;
                to.OverBudgetClients = from.OverBudgetClients;
                to.OverBudgetByAQuarter = from.OverBudgetByAQuarter;
                to.OverFunding = from.OverFunding;
                to.PaymentStreams = from.PaymentStreams;
                break;
            case AdminDashboardPart.Expiring:
                to.ExpiringAuthorisations = from.ExpiringAuthorisations;
                to.ExpiringTotal = from.ExpiringTotal;
                to.ExpiringExpired = from.ExpiringExpired;
                break;
            case AdminDashboardPart.ToDoList:
                to.ToDoList = from.ToDoList;
                to.Credentials = from.Credentials;
                to.CredentialWindowDays = from.CredentialWindowDays;
                break;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Hosted as a single figure: only the card, the host draws the rest.
        if (Figure is { } figure)
        {
            builder.OpenComponent<DashFigureCard>(0);
            // Null when no card has that key, such as before the data loads, while Loading below
            // is set.
            builder.AddComponentParameter(1, "Card", Cards.FirstOrDefault(c => c.Key == figure));
            builder.AddComponentParameter(2, "Label", FigureLabel);
            builder.AddComponentParameter(3, "Wide", FigureWide);
            builder.AddComponentParameter(4, "Loading", _data is null);
            builder.AddComponentParameter(5, "OnOpen", EventCallback.Factory.Create(this, OnFigureOpen));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "centre dhost");
        // Marked only when the component is both hosted and showing a single area.
        builder.AddAttribute(8, "data-hosted", Hosted && !Whole ? "1" : null);

        if (Whole)
        {
            builder.OpenComponent<DsCentreHeader>(9);
            builder.AddComponentParameter(10, "Icon", "dashboard");
            builder.AddComponentParameter(11, "Title", "Dashboard");
            builder.AddComponentParameter(12, "Meta",
                _data is null ? "Administrator · the whole organisation" : AdminDashboardFigures.MetaLine(_data));
            builder.AddComponentParameter(13, "Actions", (RenderFragment)(actions =>
            {
                // Always true here, because this fragment is built only within the Whole branch.
                if (Whole)
                {
                    actions.OpenComponent<DashboardEditButton>(14);
                    actions.CloseComponent();
                }
                if (_data is not null)
                {
                    actions.OpenComponent<DashCardsSwitch>(15);
                    actions.AddComponentParameter(16, "Choice", _cardsChoice);
                    actions.AddComponentParameter(17, "OnChoose", EventCallback.Factory.Create<string>(this, ChooseCards));
                    actions.CloseComponent();
                }
                if (_data is not null && Popout.CanPopOut)
                {
                    actions.OpenElement(18, "button");
                    actions.AddAttribute(19, "class", "gm-pop");
                    actions.AddAttribute(20, "type", "button");
                    actions.AddAttribute(21, "title", "Open this in its own window");
                    actions.AddAttribute(22, "aria-label", "Open " + AreaTitle + " in its own window");
                    actions.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PopOut));
                    actions.OpenComponent<DsStrokeIcon>(24);
                    actions.AddComponentParameter(25, "Kind", "popout");
                    actions.AddComponentParameter(26, "Size", "15px");
                    actions.CloseComponent();
                    actions.CloseElement();
                }
                if (_data is not null)
                {
                    actions.OpenComponent<DirectCreditWeek>(27);
                    actions.AddComponentParameter(28, "Data", _data);
                    actions.AddComponentParameter(29, "OnSaved", EventCallback.Factory.Create(this, OnPayWeekSaved));
                    actions.AddComponentParameter(30, "OnFailed",
                        EventCallback.Factory.Create<string>(this, m => { _actionFailure = m; }));
                    actions.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "centre-body gm-body ad-body dcr-body");

        if (_data is not null && Whole)
        {
            builder.OpenComponent<DashCardRow>(33);
            builder.AddComponentParameter(34, "Cards", Cards);
            builder.AddComponentParameter(35, "Label", "Where the organisation's money stands");
            builder.AddComponentParameter(36, "Changed", EventCallback.Factory.Create(this, StateHasChanged));
            builder.AddComponentParameter(37, "ChoiceChanged",
                EventCallback.Factory.Create<string>(this, c => { _cardsChoice = c; }));
            // The captured row is what ChooseCards hands a new picture to; until this runs, a
            // choice is dropped.
            builder.AddComponentReferenceCapture(38, row => _cardRow = (DashCardRow)row);
            builder.CloseComponent();
        }

        if (_actionFailure is { } actionFailure)
        {
            builder.OpenComponent<DsStateInlineError>(39);
            builder.AddComponentParameter(40, "Title", "That did not change");
            builder.AddComponentParameter(41, "Message", actionFailure);
            builder.CloseComponent();
        }

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "ad-row");

        if (_failure is { } failure)
        {
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "gm-grid");
            builder.OpenComponent<DsStateInlineError>(46);
            builder.AddComponentParameter(47, "Title", "The dashboard did not load");
            builder.AddComponentParameter(48, "Message", failure);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_data is null)
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "gm-grid");
            builder.OpenComponent<DsStateLoading>(51);
            builder.AddComponentParameter(52, "Lines", 6);
            builder.AddComponentParameter(53, "Label", "Reading where the money stands");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_pending.MoneyFailed && (_panel is "fund" or "runs"))
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "gm-grid");
            builder.OpenComponent<DsStateInlineError>(56);
            builder.AddComponentParameter(57, "Title", "The money did not load");
            builder.AddComponentParameter(58, "Message", _partFailure);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_panel == "fund" && _pending.Money && _data.OverFunding is null)
        {
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "gm-grid");
            builder.OpenComponent<DsStateLoading>(61);
            builder.AddComponentParameter(62, "Lines", 6);
            builder.AddComponentParameter(63, "Label", "Reading the clients over funding");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_panel == "fund" && _data.OverFunding is { } overFunding)
        {
            builder.OpenComponent<GmOverFunding>(64);
            builder.AddComponentParameter(65, "Rows", (IReadOnlyList<FundingAuthorisationRowDto>)overFunding);
            builder.AddComponentParameter(66, "ScopeLabel", "The whole organisation");
            builder.AddComponentParameter(67, "BackLabel", "← Direct credits");
            builder.AddComponentParameter(68, "OnBack", EventCallback.Factory.Create(this, BackToRuns));
            builder.CloseComponent();
        }
        else if (_panel == "auth" && _pending.ExpiringFailed)
        {
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "gm-grid");
            builder.OpenComponent<DsStateInlineError>(71);
            builder.AddComponentParameter(72, "Title", "The service authorisations did not load");
            builder.AddComponentParameter(73, "Message", _partFailure);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_panel == "auth" && _data.ShowsExpiring)
        {
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "gm-grid");
            builder.OpenComponent<DsDataGrid<AdminExpiringAuthorisationDto>>(76);
            builder.AddComponentParameter(77, "StateKey", "manager.dashboard.expiring");
            builder.AddComponentParameter(78, "Columns", ExpiringColumns);
            // The cast fixes the parameter's type to what the grid expects.
            builder.AddComponentParameter(79, "Rows", (IReadOnlyList<AdminExpiringAuthorisationDto>)_data.ExpiringAuthorisations);
            builder.AddComponentParameter(80, "Loading",
                _pending.Expiring ? new GridLoading("Reading the service authorisations", null) : null);
            builder.AddComponentParameter(81, "Title", "Service authorisations expiring");
            builder.AddComponentParameter(82, "InitialSort", EndsSort);
            builder.AddComponentParameter(83, "RowKey",
                (Func<AdminExpiringAuthorisationDto, object>)(r => r.ServiceLineId));
            builder.AddComponentParameter(84, "PopOut", false);
            builder.AddComponentParameter(85, "OnRowClick",
                EventCallback.Factory.Create<AdminExpiringAuthorisationDto>(this, OpenExpiring));
            builder.AddComponentParameter(86, "Note", "Support delivered against an expired service authorisation cannot be claimed.");
            builder.AddComponentParameter(87, "TotalNote",
                _data.ExpiringExpired > 0
                    ? $"service authorisations, {_data.ExpiringExpired:N0} expired"
                    : "service authorisations");
            builder.AddComponentParameter(88, "EmptyTitle", "Nothing expiring");
            builder.AddComponentParameter(89, "EmptyNote", "Every service authorisation is current.");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_panel == "creds" && (_credentials is not null || _pending.ToDoList))
        {
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "gm-grid");
            builder.OpenComponent<DsDataGrid<ToDoListRow>>(92);
            builder.AddComponentParameter(93, "StateKey", "manager.dashboard.credentials");
            builder.AddComponentParameter(94, "Columns", _credentialColumns);
            builder.AddComponentParameter(95, "Rows", _credentials ?? NoRows);
            // The grid shows loading only until the first rows arrive; on a refresh the standing
            // rows stay without a loading bar.
            builder.AddComponentParameter(96, "Loading",
                _credentials is null ? new GridLoading("Reading the credentials", null) : null);
            builder.AddComponentParameter(97, "Title", "Credentials expiring");
            builder.AddComponentParameter(98, "InitialSort", _ageSort);
            builder.AddComponentParameter(99, "RowKey", (Func<ToDoListRow, object>)(r => r.Key));
            builder.AddComponentParameter(100, "PopOut", false);
            builder.AddComponentParameter(101, "OnRowClick",
                EventCallback.Factory.Create<ToDoListRow>(this, r => Nav.NavigateTo(r.Route)));
            builder.AddComponentParameter(102, "Note", "A row opens the person's Human resources, where the credential is renewed.");
            builder.AddComponentParameter(103, "TotalNote", "credentials");
            builder.AddComponentParameter(104, "EmptyTitle", "Nothing expiring");
            builder.AddComponentParameter(105, "EmptyNote", "Every required credential is current.");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_data.ShowsPayments && _pending.Money)
        {
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "gm-grid");
            builder.OpenComponent<DsStateLoading>(108);
            builder.AddComponentParameter(109, "Lines", 6);
            builder.AddComponentParameter(110, "Label", "Reading this fortnight's direct credits");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_data.ShowsPayments)
        {
            builder.OpenComponent<FortnightStreams>(111);
            builder.AddComponentParameter(112, "Data", _data);
            builder.CloseComponent();
        }

        // The aside is left out while viewing as someone else, and in an area shown on its own.
        if (!ViewAs.IsActive && Whole)
        {
            builder.OpenComponent<DashboardAside>(113);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
