/*
 * Fetches the open critical-incident forms and lists them as clickable rows, each with filer,
 * filing time, due state and who it waits on. When there are none, or the load fails, nothing at
 * all is rendered. On initialisation it registers with a cascaded freshness tracker, if one is
 * present, and then loads. The tracker can call back later to reload and re-render, and disposal
 * releases that registration. Loading goes through a KeptLoad under the key "forms.critical", and
 * the callback that applies the rows also tells the freshness source they were loaded.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Payroll;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

/// <summary>
/// The open critical incidents, shown as a card only when there are any.
/// </summary>
public class CriticalIncidents : ComponentBase, IDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    private List<FormListRowDto> _rows = new();

    private KeptLoad? _kept;
    /// <summary>
    /// Created from the service provider on first use, then reused.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private FreshnessSource? _freshnessSource;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An empty list renders no markup at all, not an empty card.
        if (_rows.Count == 0)
        {
            return;
        }

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "fm-ci");
        builder.AddAttribute(2, "aria-label", "Critical incidents");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "fm-ci-h");
        builder.AddMarkupContent(5, "<span class=\"fm-ci-t\">Critical incidents</span> ");
        builder.OpenComponent<DsChip>(6);
        builder.AddComponentParameter(7, "Label", $"{_rows.Count} open");
        builder.AddComponentParameter(8, "Tone", "bad");
        builder.CloseComponent();
        builder.CloseElement();

        foreach (var row in _rows)
        {
            // A row counts as late only when it has a due time earlier than the current clock.
            var late = row.DueAt is { } due && due < NzClock.Now;

            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "fm-ci-r");
            // The lambda captures this iteration's row, so each button opens its own form.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(row)));

            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "fm-ci-w");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "fm-ci-n");
            builder.AddContent(17, Title(row));
            builder.CloseElement();
            builder.AddMarkupContent(18, " ");
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "fm-k");
            builder.AddContent(21, "Filed by ");
            builder.AddContent(22, row.AuthorName);
            builder.AddContent(23, row.SubmittedAt is { } filed ? " · " + FormThreadWords.When(filed) : "");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(24, " ");

            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "fm-ci-d");
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "fm-ci-due");
            builder.AddAttribute(29, "data-late", late ? "1" : "0");
            builder.AddContent(30, Due(row, late));
            builder.CloseElement();
            if (row.WaitingOn is { } waiting)
            {
                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "fm-k");
                builder.AddContent(33, "On ");
                builder.AddContent(34, waiting);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // ??= keeps the component registered only once, and with no cascaded tracker the source
        // stays null and the later calls on it do nothing.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The refresh can be triggered from outside a render cycle, so the re-render is dispatched
        // through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose() => _freshnessSource?.Dispose();

    private async Task LoadAsync()
    {
        try
        {
            await Kept.RunAsync(
                "forms.critical",
                () => Api.GetCriticalFormsAsync(),
                rows => { _rows = rows; _freshnessSource?.Loaded(); },
                StateHasChanged);
        }
        catch (Exception)
        {
            // With no rows the card is simply not shown.
            _rows = new List<FormListRowDto>();
        }
    }

    // Forms are opened by query string.
    private void Open(FormListRowDto r) => Nav.NavigateTo($"/forms?form={r.Id}");

    /// <summary>
    /// Reference is used when present, otherwise the type name. Blank parts are dropped, so a null
    /// reference with type "Incident", an empty client and detail "Fall" gives "Incident · Fall".
    /// </summary>
    private static string Title(FormListRowDto r) => string.Join(" · ", new[]
    {
        r.Reference ?? r.TypeName, r.ClientName, r.Detail,
    }.Where(x => !string.IsNullOrWhiteSpace(x)));

    /// <summary>
    /// Under an hour it shows whole minutes with a floor of 1, so 20 seconds gives "1 min". Under
    /// 48 hours it shows truncated hours, so 47.5 h gives "47 h". Beyond that it shows whole days,
    /// so 50 h gives "2 days".
    /// </summary>
    private static string Over(TimeSpan t) => t.TotalMinutes < 60
        ? $"{Math.Max(1, (int)t.TotalMinutes)} min"
        : t.TotalHours < 48 ? $"{(int)t.TotalHours} h" : $"{(int)t.TotalDays} days";

    /// <summary>
    /// With no due time the row just reads "Open". A late row shows how far past due it is, and any
    /// other row shows when it is due.
    /// </summary>
    private static string Due(FormListRowDto r, bool late) =>
        r.DueAt is { } d ? (late ? "Overdue · " + Over(NzClock.Now - d) : "Due " + FormThreadWords.When(d)) : "Open";
}
