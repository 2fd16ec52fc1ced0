/*
 * Shows a client's daily contribution on their profile and lets a permitted user record a new one
 * in a drawer workflow. OnParametersSetAsync loads the contribution history through the API client
 * whenever ClientId changes. A freshness tracker, when one is cascaded, can ask for the same
 * reload later. BuildRenderTree turns the loaded history into the amount in force today and the
 * earliest later one, or shows the load error with a retry button. Open builds a
 * ClientContributionWorkflow from the loaded history, and its events update the shown history,
 * re-render and clear the drawer when it closes.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Profile;
using Raldalio.Client.Support;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// What the client contributes each day, on the person's own profile: the amount that applies
/// today, any amount that starts later, and the way to record a new one.
/// </summary>
public class ClientContributionCell : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    [Parameter, EditorRequired] public int ClientId { get; set; }
    [Parameter] public string ClientName { get; set; } = "";

    /// <summary>
    /// Whether a new contribution may be recorded here. The caller decides.
    /// </summary>
    [Parameter] public bool CanChange { get; set; }

    /// <summary>
    /// Optional: without a cascaded tracker, _freshnessSource stays null and every call made
    /// through it is skipped.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Null until a load succeeds, and reset to null when the client changes, so only the drawer
    /// renders while the new client's data loads.
    /// </summary>
    private List<ClientContributionDto>? _history;
    private WfWorkflow? _workflow;
    private string? _failure;
    /// <summary>
    /// The client the history was last requested for; it starts at 0, so a ClientId of 0 never
    /// starts a load from OnParametersSetAsync.
    /// </summary>
    private int _loadedFor;
    /// <summary>
    /// Bumped on every load so that only the newest request's result or error is kept.
    /// </summary>
    private int _loadVersion;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The error view takes precedence over any history still held from an earlier successful
        // load, because LoadAsync keeps _history when a reload fails.
        if (_failure != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "agr-cells");
            builder.AddAttribute(2, "aria-label", "Client contribution");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "agr-cell");
            builder.AddMarkupContent(5, "<span class=\"agr-cell-h\"><span class=\"agr-cell-k\">Client contribution</span></span>\r\n            ");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "agr-cell-b");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "agr-cell-w");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "agr-cell-l");
            builder.AddContent(12, _failure);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n                ");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "ds-btn-control");
            // Retry goes straight to LoadAsync, and the event callback re-renders once the task
            // finishes, showing either the history or a new error.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            builder.AddContent(18, "Try again");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_history is { } history)
        {
            // Current is the first entry, in the list's own order, whose start day is today or
            // earlier, so which entry counts depends on the order the API returns.
            var current = history.FirstOrDefault(h => h.FromDate.Date <= DateTime.Today);
            // Upcoming is the earliest entry starting after today: with today the 10th and entries
            // from the 12th and the 20th, the 12th is shown.
            var upcoming = history
                .Where(h => h.FromDate.Date > DateTime.Today)
                .OrderBy(h => h.FromDate)
                .FirstOrDefault();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "agr-cells");
            builder.AddAttribute(21, "aria-label", "Client contribution");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "agr-cell");

            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "agr-cell-h");
            builder.AddMarkupContent(26, "<span class=\"agr-cell-k\">Client contribution</span>\r\n                <span class=\"pgap\"></span>");
            // The payment-notification label reflects only the current entry's source, never the
            // upcoming one's.
            if (current != null && current.Source == ClientContributionSource.PaymentNotification)
            {
                builder.AddMarkupContent(27, "<span class=\"agr-cell-l\">From DSS's payment notification</span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n            ");

            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "agr-cell-b");
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "agr-cell-w");
            // With nothing current or upcoming, only the explanatory text appears; otherwise
            // either or both amount lines are shown.
            if (current == null && upcoming == null)
            {
                builder.AddMarkupContent(33, "<span class=\"agr-cell-l\">No contribution is recorded. DSS's payment notification shows it, and can record it.</span>");
            }
            else
            {
                if (current != null)
                {
                    builder.OpenElement(34, "span");
                    builder.AddAttribute(35, "class", "agr-cell-v");
                    builder.AddContent(36, FundingText.Cents(current.DailyAmount));
                    builder.AddContent(37, " a day");
                    builder.CloseElement();
                    builder.AddMarkupContent(38, "\r\n                            ");
                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, "class", "agr-cell-l");
                    builder.AddContent(41, "Since " + ClientContributionWorkflow.Day(current.FromDate));
                    builder.CloseElement();
                }
                if (upcoming != null)
                {
                    builder.OpenElement(42, "span");
                    builder.AddAttribute(43, "class", "agr-cell-l");
                    builder.AddContent(44, FundingText.Cents(upcoming.DailyAmount) + " a day from " + ClientContributionWorkflow.Day(upcoming.FromDate));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            // Without CanChange the button is left out, so Open can't be reached from this cell.
            if (CanChange)
            {
                builder.OpenElement(45, "button");
                builder.AddAttribute(46, "type", "button");
                builder.AddAttribute(47, "class", "ds-btn-control");
                builder.AddAttribute(48, "title", "Record a new contribution for " + ClientName + ", from the day it applies");
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
                builder.AddContent(50, "Change");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The drawer is rendered in every state, including loading and failure, and gets a null
        // workflow until Open sets one.
        builder.OpenComponent<DsWorkflowDrawer>(51);
        builder.AddComponentParameter(52, "Workflow", _workflow);
        builder.AddAttribute(53, "ChildContent", (RenderFragment)(content =>
        {
            // The body is rendered only for a contribution workflow, so the drawer stays empty
            // while _workflow is null.
            if (_workflow is ClientContributionWorkflow flow)
            {
                content.OpenComponent<ClientContributionBody>(54);
                content.AddComponentParameter(55, "Flow", flow);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The ??= guard means the callback is registered at most once. The callback re-renders
        // through InvokeAsync because the tracker may call it outside the component's own event
        // handling.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
    }

    /// <summary>
    /// Re-runs when the profile changes client, so one person is never shown another's
    /// contribution while their own loads.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Re-rendering the parent with the same ClientId leaves the loaded history and any error
        // alone.
        if (_loadedFor == ClientId) return;
        _loadedFor = ClientId;
        // Clearing the history first hides the previous client's amounts before the await.
        _history = null;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Clearing the error first lets a retry leave the error view; the old history stays until
        // new data arrives.
        _failure = null;
        // If ClientId changes from 5 to 7 while 5's request is in flight, 5's load holds version 1
        // and 7's holds 2, so 5's late result or error is dropped at either check.
        var version = ++_loadVersion;
        try
        {
            var history = await Api.GetClientContributionsAsync(ClientId);
            if (version != _loadVersion) return;
            _history = history;
            // Only a successful load is reported to the freshness source.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            if (version != _loadVersion) return;
            _failure = "The contribution did not load: " + ex.ToUserMessage();
        }
    }

    private void Open()
    {
        // An empty list stands in when no history has loaded, so the workflow can still open after
        // a failed or unfinished load.
        var flow = new ClientContributionWorkflow(Api, ClientId, ClientName, _history ?? new());
        flow.Changed += StateHasChanged;
        flow.Saved += _ =>
        {
            // ToList gives the cell its own list of the workflow's history as it is at save time.
            _history = flow.History.ToList();
            StateHasChanged();
        };
        // Clearing _workflow passes null to the drawer on the next render and removes the body.
        flow.Closed += () => { _workflow = null; StateHasChanged(); };
        _workflow = flow;
    }

    public void Dispose()
    {
        // Disposing the source releases the registration made in OnInitialized.
        _freshnessSource?.Dispose();
    }
}
