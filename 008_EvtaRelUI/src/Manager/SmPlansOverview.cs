/*
 * Renders a manager's caseload as a card with one row per client, four plan-chain cells and the
 * most urgent item, and opens that client's plan tab when a row's name or urgent cell is clicked.
 * OnParametersSet narrows Clients into _rows through SmDashboardWords.Outstanding, using the
 * filter and today's date. BuildRenderTree draws the header, the legend and either an empty note
 * or the rows. Each row computes its cells from PlanChainRules during the render. When the
 * injected ChartColours raises Changed, the component re-renders through Repaint; the handler is
 * attached on initialisation and removed on Dispose.
 */
using Raldalio.Application.DTOs.Manager;
using Raldalio.Core.Plan;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

/// <summary>
/// A manager's whole caseload on its plan chain.
/// One row is one client; four cells are the chain — Assessment, Service authorisation,
/// Agreement, Yearly review — then the one most wanting attention.
/// </summary>
public class SmPlansOverview : ComponentBase, IDisposable
{
    [Inject] private ChartColours Colours { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>Your caseload.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<SmClientDto> Clients { get; set; } = [];

    /// <summary>Inside <c>&lt;ManagerDashboard&gt;</c> there is no chrome of its own.</summary>
    [CascadingParameter(Name = "DashAreaHosted")] public bool Hosted { get; set; }

    /// <summary>Which clients the card shows.</summary>
    [Parameter] public SmDashboardWords.PlanFilter Filter { get; set; }

    /// <summary>Unset, there is no <i>← Your team</i> link.</summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>
    /// Tooltip titles for the chain cells, indexed alongside the cells array in RenderRow. The
    /// order must match Assessment, Authorisation, Agreement and YearlyReview there, or the
    /// tooltips will name the wrong cell.
    /// </summary>
    private static readonly string[] CellNames = ["Assessment", "Service authorisation", "Agreement", "Yearly review"];

    /// <summary>
    /// Read from NzClock on every access, so the filter and each cell use whatever that clock
    /// reports at that moment.
    /// </summary>
    private static DateTime Today => NzClock.Today;
    private IReadOnlyList<SmClientDto> _rows = [];

    /// <summary>
    /// Runs whenever parameters arrive, so a new Clients list or Filter replaces _rows before the
    /// next render. The row list reads only _rows, while the empty note reads Clients.Count.
    /// </summary>
    protected override void OnParametersSet()
        => _rows = SmDashboardWords.Outstanding(Clients, Filter, Today);

    // Subscribed once per instance; unhooked at Dispose.
    protected override void OnInitialized() => Colours.Changed += Repaint;
    /// <summary>
    /// The injected ChartColours may outlive this component. If the handler stayed attached,
    /// Changed would keep calling Repaint on a disposed instance.
    /// </summary>
    public void Dispose() => Colours.Changed -= Repaint;

    /// <summary>
    /// InvokeAsync dispatches StateHasChanged onto the renderer's context, which keeps the call
    /// valid if Changed is raised from another thread. The returned task is not awaited.
    /// </summary>
    private void Repaint() => InvokeAsync(StateHasChanged);

    private void Open(SmClientDto c)
        => Nav.NavigateTo($"/people/{c.Id}?tab=plan");

    /// <summary>
    /// Sequence numbers stay fixed per source position and do not overlap across this method,
    /// RenderActions and RenderRow (0–11 and 28–36 here, 12–27 and 37–72 there). This lets the
    /// renderer's diff match elements between renders, so keep them constant and unique when adding
    /// markup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "gm-ch sm-plans");
        // When hosted, the card shows no visible title, so the section takes the filter's label
        // through aria-label instead of pointing at the heading by id. A null value makes Blazor
        // leave the attribute out.
        builder.AddAttribute(2, "aria-labelledby", Hosted ? null : "sm-plans-title");
        builder.AddAttribute(3, "aria-label", Hosted ? SmDashboardWords.FilterLabel(Filter) : null);

        builder.OpenComponent<DsCardHead>(4);
        builder.AddComponentParameter(5, "Title", Hosted ? null : SmDashboardWords.FilterLabel(Filter));
        builder.AddComponentParameter(6, "Id", "sm-plans-title");
        builder.AddComponentParameter(7, "Size", "body");
        // The hint counts _rows, the filtered set, not the whole caseload.
        builder.AddComponentParameter(8, "Hint", SmDashboardWords.PlansSub(_rows.Count, Filter));
        builder.AddComponentParameter(9, "Rule", true);
        builder.AddComponentParameter(10, "Class", "gm-ch-h");
        // RenderActions writes into the card head's builder, and its sequence numbers 12–27 sit
        // between this method's own.
        builder.AddAttribute(11, "Actions", (RenderFragment)RenderActions);
        builder.CloseComponent();

        builder.AddMarkupContent(28, "\r\n\r\n    ");
        // This static header is aria-hidden, and its four middle labels repeat CellNames, so the
        // two lists must stay in the same order.
        builder.AddMarkupContent(29, "<div class=\"gm-ch-hd sm-pl-hd\" aria-hidden=\"true\"><span>Client</span>\r\n        <span class=\"sm-pl3\"><span>Assessment</span><span>Service authorisation</span><span>Agreement</span><span>Yearly review</span></span>\r\n        <span>Most urgent</span></div>\r\n    ");

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "gm-ch-b");
        // With zero rows the empty note is written and the loop below adds nothing. PlansEmptyNote
        // receives the full caseload count, not the filtered count.
        if (_rows.Count == 0)
        {
            builder.OpenElement(32, "p");
            builder.AddAttribute(33, "class", "gm-ch-e");
            builder.AddMarkupContent(34, "<span class=\"gm-ch-lt\">Nothing outstanding</span>");
            builder.OpenElement(35, "span");
            builder.AddContent(36, SmDashboardWords.PlansEmptyNote(Clients.Count));
            builder.CloseElement();
            builder.CloseElement();
        }
        foreach (var client in _rows)
            RenderRow(builder, client);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderActions(RenderTreeBuilder head)
    {
        head.OpenElement(12, "span");
        head.AddAttribute(13, "class", "gm-ch-g");
        head.OpenComponent<LegendKey>(14);
        head.AddComponentParameter(15, "Key", "late");
        head.AddComponentParameter(16, "Label", "Overdue or expired");
        head.CloseComponent();
        head.AddMarkupContent(17, "\r\n                ");
        head.OpenComponent<LegendKey>(18);
        head.AddComponentParameter(19, "Key", "soon");
        head.AddComponentParameter(20, "Label", "Due soon");
        head.CloseComponent();
        head.AddMarkupContent(21, "\r\n                ");
        head.AddMarkupContent(22, "<span class=\"gm-ch-l\"><span class=\"gm-ch-k\" data-k=\"ok\"></span>Current</span>");
        head.CloseElement();

        // The back button appears only when a parent has bound OnBack; a default EventCallback has
        // no delegate.
        if (OnBack.HasDelegate)
        {
            head.OpenElement(23, "button");
            head.AddAttribute(24, "type", "button");
            head.AddAttribute(25, "class", "jr-back");
            head.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
            head.AddContent(27, "← Your team");
            head.CloseElement();
        }
    }

    private void RenderRow(RenderTreeBuilder builder, SmClientDto client)
    {
        // Each row derives its chain from the client's facts and today's date on every render, so
        // states can change between renders without _rows changing.
        var facts = SmDashboardWords.Facts(client);
        ChainCell[] cells =
        [
            PlanChainRules.Assessment(facts, Today),
            PlanChainRules.Authorisation(facts, Today),
            PlanChainRules.Agreement(facts, Today),
            PlanChainRules.YearlyReview(facts, Today),
        ];
        var urgent = PlanChainRules.MostUrgent(facts, Today);
        // Both buttons in the row share this tooltip and both navigate to the same plan address.
        var openTitle = "Open " + client.Name + "'s plan";

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "gm-ch-r sm-pl-r");

        builder.OpenElement(39, "button");
        builder.AddAttribute(40, "class", "gm-ch-w");
        builder.AddAttribute(41, "type", "button");
        builder.AddAttribute(42, "title", openTitle);
        // The lambda captures this row's client, so each button opens its own client's plan.
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(client)));
        builder.OpenElement(44, "span");
        builder.AddAttribute(45, "class", "gm-ch-nm");
        builder.AddContent(46, client.Name);
        builder.CloseElement();
        builder.AddMarkupContent(47, "\r\n                    ");
        builder.OpenElement(48, "span");
        builder.AddAttribute(49, "class", "gm-ch-sb");
        builder.AddContent(50, SmDashboardWords.ClientSub(client));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(51, "\r\n                ");
        builder.OpenElement(52, "span");
        builder.AddAttribute(53, "class", "sm-pl3");
        for (var i = 0; i < cells.Length; i++)
        {
            // The lower-cased enum name becomes the data-s value and the key passed to
            // Colours.Chosen. For example, ChainState.Late gives "late", which matches the
            // legend's late key.
            var state = cells[i].State.ToString().ToLowerInvariant();
            builder.OpenElement(54, "span");
            builder.AddAttribute(55, "class", "sm-seg");
            builder.AddAttribute(56, "data-s", state);
            // Cells in state None get no data-c attribute, so no colour is chosen for them.
            builder.AddAttribute(57, "data-c", cells[i].State == ChainState.None ? null : Colours.Chosen(state));
            builder.AddAttribute(58, "title", CellNames[i] + ": " + cells[i].Word);
            builder.AddContent(59, cells[i].Short);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(60, "\r\n                ");
        builder.OpenElement(61, "button");
        builder.AddAttribute(62, "class", "gm-ch-d");
        builder.AddAttribute(63, "type", "button");
        builder.AddAttribute(64, "title", openTitle);
        // urgent is nullable. When MostUrgent returns null, the button shows "Nothing" with an
        // empty subline and no data-late flag; otherwise the flag is set only when the urgent cell
        // is Late.
        builder.AddAttribute(65, "data-late", urgent?.Item2.State == ChainState.Late ? "1" : null);
        builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(client)));
        builder.OpenElement(67, "span");
        builder.AddContent(68, urgent?.Item1 ?? "Nothing");
        builder.CloseElement();
        builder.AddMarkupContent(69, "\r\n                    ");
        builder.OpenElement(70, "span");
        builder.AddAttribute(71, "class", "gm-ch-sb");
        builder.AddContent(72, urgent?.Item2.Word ?? string.Empty);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
