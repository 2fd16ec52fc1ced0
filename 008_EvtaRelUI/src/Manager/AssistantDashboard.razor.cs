/*
 * Draws the Admin Assistant dashboard from one API load. LoadAsync fills _data, turns its
 * agreements into send-to-NASC rows and builds the figure tiles from both, then makes sure _panel
 * names one of those tiles. The render tree either draws one figure card alone (when Figure is
 * set), or the header, the card row, the chosen panel's grid and the aside. Area narrows it to the
 * panel body. The panel comes from Area or InitialView on first load, is re-applied in
 * OnParametersSet when the address changes, and is checked again after every load. A cascading
 * FreshnessTracker, when present, gets RefreshAsync to reload and redraw, and its registration is
 * disposed in Dispose.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

/// <summary>The Admin Assistant's dashboard — the clients they can see, and what they have to do about them.</summary>
///
/// <remarks>The panels are the work that has to move: agreements to send to NASC, and service
/// authorisations about to end.
///
/// <para>It reuses what <see cref="AdminDashboard"/> built — the figure cards, the pop-out and the
/// expiring-authorisation columns — and changes only the model and the panels.</para></remarks>
public class AssistantDashboard : ComponentBase, IDisposable
{
    [Inject] private IRecordPopout Popout { get; set; } = default!;
    [Inject] private Services.ViewAs.ViewAsState ViewAs { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    private KeptLoad? _kept;
    /// <summary>
    /// Built from the service provider on first use, which is the first LoadAsync.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Null when no FreshnessTracker cascades or before initialisation; Loaded is signalled on it
    /// after each applied load.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Until the card row has rendered and its reference is captured, choosing does nothing and
    /// returns a completed task.
    /// </summary>
    private Task ChooseCards(string choice) =>
        _cardRow?.ChooseAsync(choice) ?? Task.CompletedTask;

    private AssistantDashboardDto? _data;
    private IReadOnlyList<ToDoListRow>? _toSend;
    private string? _failure;
    /// <summary>
    /// Key of the panel on show; the render tree draws grids only for "send" and "auth", so any
    /// other key gets the placeholder paragraph, and null means no tiles.
    /// </summary>
    private string? _panel;
    private DashCardRow? _cardRow;

    /// <summary>
    /// Rebuilt on every read from the current tiles and panel; the callback lets a card switch the
    /// panel.
    /// </summary>
    private IReadOnlyList<DashCard> Cards => AdminDashboardFigures.Cards(_tiles, _panel, p => _panel = p);

    private IReadOnlyList<AdminTile> _tiles = System.Array.Empty<AdminTile>();
    private string _cardsChoice = "auto";

    [Parameter] public string? Area { get; set; }
    [Parameter] public string? Figure { get; set; }
    [Parameter] public bool FigureWide { get; set; }
    [Parameter] public EventCallback OnFigureOpen { get; set; }
    [Parameter] public string FigureLabel { get; set; } = "";
    [Parameter] public string? InitialView { get; set; }

    /// <summary>
    /// With no Area the whole dashboard is drawn (header, card row, aside); with an Area only the
    /// panel body is.
    /// </summary>
    private bool Whole => Area is null;

    [CascadingParameter(Name = "DashAreaHosted")] public bool Hosted { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // A single figure asked for on its own is drawn as one card, and nothing else.
        var figure = Figure;
        // Figure mode returns early; Card is null when no tile has that key, and Loading stays
        // true until a load succeeds.
        if (figure is not null)
        {
            __builder.OpenComponent<DashFigureCard>(0);
            __builder.AddComponentParameter(1, "Card", Cards.FirstOrDefault(c => c.Key == figure));
            __builder.AddComponentParameter(2, "Label", FigureLabel);
            __builder.AddComponentParameter(3, "Wide", FigureWide);
            __builder.AddComponentParameter(4, "Loading", _data is null);
            __builder.AddComponentParameter(5, "OnOpen", EventCallback.Factory.Create(this, OnFigureOpen));
            __builder.CloseComponent();
            return;
        }

        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "centre dhost");
        // A null value leaves the attribute off, so data-hosted appears only for an area drawn
        // inside a host.
        __builder.AddAttribute(8, "data-hosted", Hosted && !Whole ? "1" : null);

        if (Whole)
        {
            __builder.OpenComponent<DsCentreHeader>(9);
            __builder.AddComponentParameter(10, "Icon", "dashboard");
            __builder.AddComponentParameter(11, "Title", "Dashboard");
            __builder.AddComponentParameter(12, "Meta", "Admin Assistant · the clients you can see");
            __builder.AddAttribute(13, "Actions", (RenderFragment)(b =>
            {
                // Header actions stay empty until a load has produced tiles, and after a failure,
                // since that clears the tiles.
                if (_data is null || _tiles.Count == 0) return;
                if (Whole)
                {
                    b.OpenComponent<DashboardEditButton>(14);
                    b.CloseComponent();
                }
                b.OpenComponent<DashCardsSwitch>(15);
                b.AddComponentParameter(16, "Choice", _cardsChoice);
                b.AddComponentParameter(17, "OnChoose", EventCallback.Factory.Create<string>(this, ChooseCards));
                b.CloseComponent();
                // The pop-out button needs both the pop-out service's permission and a chosen
                // panel, whose title goes into the label.
                if (Popout.CanPopOut && _panel is { } panel)
                {
                    b.OpenElement(18, "button");
                    b.AddAttribute(19, "class", "gm-pop");
                    b.AddAttribute(20, "type", "button");
                    b.AddAttribute(21, "title", "Open this in its own window");
                    b.AddAttribute(22, "aria-label", "Open " + AssistantDashboardFigures.PanelTitle(panel) + " in its own window");
                    b.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PopOut));
                    b.OpenComponent<DsStrokeIcon>(24);
                    b.AddComponentParameter(25, "Kind", "popout");
                    b.AddComponentParameter(26, "Size", "15px");
                    b.CloseComponent();
                    b.CloseElement();
                }
            }));
            __builder.CloseComponent();
        }

        __builder.OpenElement(27, "div");
        __builder.AddAttribute(28, "class", "centre-body gm-body ad-body dcr-body");

        // The card row is drawn only on the whole dashboard, and only once data and tiles exist.
        if (_data is not null && _tiles.Count > 0 && Whole)
        {
            __builder.OpenComponent<DashCardRow>(29);
            __builder.AddComponentParameter(30, "Cards", Cards);
            __builder.AddComponentParameter(31, "Label", "What is waiting on the assistant");
            // Changed redraws this component; ChoiceChanged keeps _cardsChoice in step so the
            // switch in the header shows the same choice.
            __builder.AddComponentParameter(32, "Changed", EventCallback.Factory.Create(this, StateHasChanged));
            __builder.AddComponentParameter(33, "ChoiceChanged", EventCallback.Factory.Create<string>(this, c => { _cardsChoice = c; }));
            // This capture is what gives ChooseCards its target.
            __builder.AddComponentReferenceCapture(34, v => _cardRow = (DashCardRow)v);
            __builder.CloseComponent();
        }

        __builder.OpenElement(35, "div");
        __builder.AddAttribute(36, "class", "ad-row");

        // Failure is checked first because a failed load also clears _data, which would otherwise
        // read as still loading.
        if (_failure is { } failure)
        {
            __builder.OpenElement(37, "div");
            __builder.AddAttribute(38, "class", "gm-grid");
            __builder.OpenComponent<DsStateInlineError>(39);
            __builder.AddComponentParameter(40, "Title", "The dashboard did not load");
            __builder.AddComponentParameter(41, "Message", failure);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else if (_data is null)
        {
            __builder.OpenElement(42, "div");
            __builder.AddAttribute(43, "class", "gm-grid");
            __builder.OpenComponent<DsStateLoading>(44);
            __builder.AddComponentParameter(45, "Lines", 6);
            __builder.AddComponentParameter(46, "Label", "Reading what is waiting");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else if (_panel == "send" && _toSend is { } toSend)
        {
            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "gm-grid");
            __builder.OpenComponent<DsDataGrid<ToDoListRow>>(49);
            __builder.AddComponentParameter(50, "StateKey", "manager.assistant.send");
            __builder.AddComponentParameter(51, "Columns", _sendColumns);
            __builder.AddComponentParameter(52, "Rows", toSend);
            __builder.AddComponentParameter(53, "Title", "Agreements to send");
            __builder.AddComponentParameter(54, "InitialSort", _ageSort);
            __builder.AddComponentParameter(55, "RowKey", (Func<ToDoListRow, object>)(r => r.Key));
            __builder.AddComponentParameter(56, "PopOut", false);
            // Each row carries its own route, so the grid need not know where agreements are sent.
            __builder.AddComponentParameter(57, "OnRowClick", EventCallback.Factory.Create<ToDoListRow>(this, r => Nav.NavigateTo(r.Route)));
            __builder.AddComponentParameter(58, "Note", "A row opens the agreement in Service agreements › Send to NASC, where it is sent.");
            __builder.AddComponentParameter(59, "TotalNote", "agreements");
            __builder.AddComponentParameter(60, "EmptyTitle", "Nothing to send");
            __builder.AddComponentParameter(61, "EmptyNote", "Every signed agreement has gone to its NASC.");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else if (_panel == "auth" && _data.ExpiringAuthorisations is { } expiring)
        {
            __builder.OpenElement(62, "div");
            __builder.AddAttribute(63, "class", "gm-grid");
            __builder.OpenComponent<DsDataGrid<AdminExpiringAuthorisationDto>>(64);
            __builder.AddComponentParameter(65, "StateKey", "manager.assistant.expiring");
            __builder.AddComponentParameter(66, "Columns", AdminDashboard.ExpiringColumns);
            __builder.AddComponentParameter(67, "Rows", (IReadOnlyList<AdminExpiringAuthorisationDto>)expiring);
            __builder.AddComponentParameter(68, "Title", "Service authorisations expiring");
            __builder.AddComponentParameter(69, "InitialSort", AdminDashboard.EndsSort);
            __builder.AddComponentParameter(70, "RowKey", (Func<AdminExpiringAuthorisationDto, object>)(r => r.ServiceLineId));
            __builder.AddComponentParameter(71, "PopOut", false);
            __builder.AddComponentParameter(72, "OnRowClick", EventCallback.Factory.Create<AdminExpiringAuthorisationDto>(this, OpenExpiring));
            __builder.AddComponentParameter(73, "Note", "Support delivered against an expired service authorisation cannot be claimed.");
            // With ExpiringExpired at 1200 this reads "service authorisations, 1,200 expired" (N0
            // groups digits in the current culture); at 0 the count is left out.
            __builder.AddComponentParameter(74, "TotalNote", _data.ExpiringExpired > 0
                ? $"service authorisations, {_data.ExpiringExpired:N0} expired"
                : "service authorisations");
            __builder.AddComponentParameter(75, "EmptyTitle", "Nothing expiring");
            __builder.AddComponentParameter(76, "EmptyNote", "Every service authorisation is current.");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(77, "div");
            __builder.AddAttribute(78, "class", "gm-grid");
            __builder.OpenElement(79, "p");
            __builder.AddAttribute(80, "class", "ape");
            __builder.AddContent(81, "Nothing else is on this dashboard for your position yet. Your reminders are on the right.");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // The reminders aside is drawn only on the whole dashboard and not while viewing as
        // someone else.
        if (!ViewAs.IsActive && Whole)
        {
            __builder.OpenComponent<DashboardAside>(82);
            __builder.CloseComponent();
        }

        // Closes, in order, the ad-row, the body and the outer host div.
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>Opens the panel on show in its own window.</summary>
    private void PopOut()
    {
        // With the "send" panel on show this opens "/dashboard?area=send", titled with that
        // panel's title plus " · the clients you can see"; with no panel it does nothing.
        var p = _panel;
        if (p is null) return;
        Popout.OpenPage("/dashboard?area=" + p, AssistantDashboardFigures.PanelTitle(p) + " · the clients you can see");
    }

    private string? _appliedView;

    /// <summary>An area opened by address lands on that panel — on first load and when the address
    /// changes after that.</summary>
    protected override void OnParametersSet()
    {
        var wanted = Area ?? InitialView;
        // Skips when the address asks for the view already applied, or before data exists; the
        // first load's view is set in OnInitializedAsync, which completes before this runs.
        if (wanted == _appliedView || _data is null) return;
        _appliedView = wanted;
        // An area with no matching tile leaves the current panel, but is still recorded as
        // applied, so it is not retried until the address changes again.
        if (_tiles.Any(t => t.Key == wanted)) _panel = wanted;
    }

    private void OpenExpiring(Raldalio.Application.DTOs.Manager.AdminExpiringAuthorisationDto r) =>
        Nav.NavigateTo($"/people/{r.ClientId}?tab=services&line={r.ServiceLineId}");

    protected override async Task OnInitializedAsync()
    {
        // Without a signed-in account the user is sent to the root and nothing is registered or
        // loaded.
        if (!Auth.UserAccountId.HasValue) { Nav.NavigateTo("/"); return; }
        // ??= keeps a single registration if initialisation runs again.
        _freshnessSource ??= Freshness?.Register(RefreshAsync);
        _appliedView = Area ?? InitialView;
        // The panel starts as the address asked; LoadAsync replaces it if no tile has that key.
        _panel = _appliedView;
        await LoadAsync();
    }

    public void Dispose() => _freshnessSource?.Dispose();

    private async Task RefreshAsync()
    {
        await LoadAsync();
        // StateHasChanged goes through InvokeAsync so it runs on the component's dispatcher when
        // the tracker calls in from outside a render.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        // Clears an earlier failure so a successful reload replaces the error message.
        _failure = null;
        try
        {
            // Everything the assistant dashboard draws is one call (dashboard.assistant): the
            // send-to-NASC table off what that endpoint carries, and the figures off its own counts.
            await Kept.RunAsync(
                "dashboard.assistant",
                () => Api.GetAssistantDashboardAsync(),
                data =>
                {
                    _data = data;
                    // Taken once so every row measures its age against the same day.
                    var today = System.DateTime.Today;
                    _toSend = _data.AgreementsToSend?.Select(r => ToDoListRows.From(r, today)).ToList();
                    _tiles = AssistantDashboardFigures.Tiles(_data, _toSend);
                    // If the panel is not among the new tiles, the first tile's key is used, or
                    // null when there are none; a panel of "send" with only an "auth" tile becomes
                    // "auth".
                    if (_tiles.All(t => t.Key != _panel))
                        _panel = _tiles.FirstOrDefault()?.Key;
                    // Signalled only once the new data is applied.
                    _freshnessSource?.Loaded();
                },
                StateHasChanged);
        }
        catch (System.Exception ex)
        {
            // All loaded state is dropped so the render shows only the error, with no card row or
            // header actions.
            _failure = ex.ToUserMessage();
            _data = null;
            _toSend = null;
            _tiles = System.Array.Empty<AdminTile>();
        }
    }

    // The send-to-NASC panel's columns: the client, the agreement, how long since it was signed,
    // and the team.
    private static readonly GridSort _ageSort = new("age", false);

    /// <summary>
    /// Shared by every instance; the age column shows AgeLabel but sorts on Since, and its sort
    /// labels name the two directions.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<ToDoListRow>> _sendColumns = new GridColumn<ToDoListRow>[]
    {
        new() { Key = "client", FilterSection = "Who", Label = "Client", Width = "minmax(170px,1.2fr)", Value = r => r.Client, Filter = true, Noun = "client" },
        new() { Key = "agreement", FilterSection = "What", Label = "Agreement", Width = "minmax(200px,1.2fr)", Value = r => r.Record, Sub = r => r.RecordSub, FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "agreement" },
        new() { Key = "age", Label = "Signed", Width = "128px", Groupable = false, Noun = "wait", Value = r => r.AgeLabel, SortValue = r => r.Since, SortLabels = ("longest first", "shortest first"), Render = r => b =>
        {
            // The data-tone attribute is left off unless the row is urgent.
            b.OpenElement(0, "span"); b.AddAttribute(1, "class", "gm-age"); b.AddAttribute(2, "data-tone", r.Urgent ? "urgent" : null);
            b.AddContent(3, r.AgeLabel); b.CloseElement();
        } },
        new() { Key = "team", FilterSection = "Who", Label = "Team", Width = "minmax(120px,0.7fr)", Value = r => r.Team, FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "team" },
    };
}
