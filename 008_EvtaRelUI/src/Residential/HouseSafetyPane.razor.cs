/*
 * Renders one of three safety views for a house, chosen by Pane: fire safety tiles above a fire
 * log grid, the house's code slots, or the hazard register. A loading state shows until Safety
 * arrives. Each view gives a DsDataGrid its rows from Safety and a column list rebuilt on every
 * render. Row clicks go up through OnOpen as a kind and id, or through OnFlow when codes can be
 * changed. Code values are fetched from the API one reveal at a time, held in fields, and cleared
 * again by a cancellable one-minute timer that the component cancels on disposal.
 */
using System.Globalization;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Houses;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static Raldalio.Client.Residential.ResidentialCentreRules;

namespace EvtaRel.UI.Residential;

/// <summary>
/// The two risk registers — <b>fire safety</b> and <b>hazards</b> — each a
/// searchable, filterable, sortable grid the carer works through.
///
/// <para>The <b>codes</b> section uses the same component over the house's code slots.</para>
/// </summary>
public class HouseSafetyPane : ComponentBase, IDisposable
{
    /// <summary>The kinds of record passed to <see cref="OnOpen"/>.</summary>
    public const string HazardKind = "hazard";
    /// <summary>
    /// Sent with House.Id, not a row id, when the evacuation plan tile is clicked.
    /// </summary>
    public const string PlanKind = "plan";
    public const string FireLogKindKey = "firelog";

    /// <summary>
    /// Used for the plan tile's id, the reveal API call, the viewer's code permission, today's date
    /// for review tones, and the houses column.
    /// </summary>
    [Parameter, EditorRequired] public HouseDto House { get; set; } = default!;

    /// <summary>Which register this pane is showing.</summary>
    [Parameter] public string? Pane { get; set; }

    /// <summary>
    /// Null is treated as not loaded yet. The whole pane then renders only the loading state, so
    /// the branches below may read Safety without null checks.
    /// </summary>
    [Parameter] public HouseSafetyDto? Safety { get; set; }

    /// <summary>A record to open in detail: its table and id.</summary>
    [Parameter] public EventCallback<(string Kind, int Id)> OnOpen { get; set; }

    /// <summary>Start an inline edit: the section's card id.</summary>
    [Parameter] public EventCallback<string> OnFlow { get; set; }

    /// <summary>
    /// Injected by the framework and used only to fetch a single code value on reveal.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Reveal state shared by RevealAsync, Hide and CodeValue. At most one slot's value is held at
    /// a time, and it is cleared whenever the code is hidden.
    /// </summary>
    private string? _shownSlot;
    private string? _shownValue;
    /// <summary>
    /// Last reveal error, shown as an alert above the codes grid and cleared when the next reveal
    /// starts.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// Set while a reveal request is in flight. CodeValue disables every reveal button, not just
    /// this slot's, until it is null again.
    /// </summary>
    private string? _busySlot;
    /// <summary>
    /// Token source for the pending auto-hide; replaced on each successful reveal.
    /// </summary>
    private CancellationTokenSource? _hideCts;

    /// <summary>
    /// The one minute stated here matches the delay in HideLaterAsync; change both together.
    /// </summary>
    const string CodesNote =
        "Each code shows on its own and hides again after a minute. Every reveal is written to the house history.";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning early means no sequence numbers from the other branches are emitted while
        // loading.
        if (Safety is null)
        {
            builder.OpenComponent<DsStateLoading>(0);
            builder.AddComponentParameter(1, "Label", "Loading the safety records");
            builder.CloseComponent();
            return;
        }

        // Any Pane value other than the two checked here, including null, falls through to the
        // hazard register. So does "Codes" when the viewer may not see codes.
        if (Pane == "Fire safety")
        {
            builder.OpenElement(2, "section"); builder.AddAttribute(3, "class", "rs-card");
            builder.OpenComponent<DsCardHead>(4);
            builder.AddComponentParameter(5, "Title", "Fire safety");
            builder.CloseComponent();
            builder.OpenElement(6, "div"); builder.AddAttribute(7, "class", "rs-tiles");
            // FireTiles comes from the statically imported rules. Only a tile with Opens set
            // becomes a clickable button.
            foreach (var tile in FireTiles(Safety))
            {
                // The button and the plain div use separate sequence ranges so the diff treats
                // them as different elements when a tile's Opens flag changes.
                if (tile.Opens)
                {
                    builder.OpenElement(8, "button"); builder.AddAttribute(9, "type", "button");
                    builder.AddAttribute(10, "class", "rs-tile rs-tile-btn");
                    builder.AddAttribute(11, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync((PlanKind, House.Id))));
                    builder.AddAttribute(12, "title", "Open the evacuation plan");
                    builder.OpenElement(13, "span"); builder.AddAttribute(14, "class", "rs-k");
                    builder.AddContent(15, tile.Label); builder.CloseElement();
                    builder.OpenElement(16, "span"); builder.AddAttribute(17, "class", "rs-tv");
                    builder.AddContent(18, tile.Value); builder.CloseElement();
                    builder.OpenElement(19, "span"); builder.AddAttribute(20, "class", "rs-k");
                    builder.AddAttribute(21, "data-tone", tile.Tone);
                    builder.AddContent(22, tile.Sub); builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    // Unlike the button form, the plain tile does not pass the tile's tone to its
                    // sub-label.
                    builder.OpenElement(23, "div"); builder.AddAttribute(24, "class", "rs-tile");
                    builder.OpenElement(25, "span"); builder.AddAttribute(26, "class", "rs-k");
                    builder.AddContent(27, tile.Label); builder.CloseElement();
                    builder.OpenElement(28, "span"); builder.AddAttribute(29, "class", "rs-tv");
                    builder.AddContent(30, tile.Value); builder.CloseElement();
                    builder.OpenElement(31, "span"); builder.AddAttribute(32, "class", "rs-k");
                    builder.AddContent(33, tile.Sub); builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<DsDataGrid<FireLogDto>>(34);
            builder.AddComponentParameter(35, "StateKey", "residential.firelog");
            builder.AddComponentParameter(36, "Toolbar", GridToolbar.Full);
            builder.AddComponentParameter(37, "Columns", _fireColumns);
            builder.AddComponentParameter(38, "Rows", Safety.FireLogs);
            builder.AddComponentParameter(39, "RowKey", new Func<FireLogDto, object>(r => r.Id));
            // Sorts on the "when" column key, whose SortValue joins date and time.
            builder.AddComponentParameter(40, "InitialSort", new GridSort("when", true));
            builder.AddComponentParameter(41, "OnRowClick",
                EventCallback.Factory.Create<FireLogDto>(this, r => OnOpen.InvokeAsync((FireLogKindKey, r.Id))));
            builder.AddComponentParameter(42, "SearchPlaceholder", "Search the fire safety log");
            builder.AddComponentParameter(43, "CountNoun", new GridCountNoun("record", "records"));
            builder.AddComponentParameter(44, "EmptyTitle", "No drills, inspections or alarm activations recorded");
            builder.SetKey("rs.firelog");
            builder.CloseComponent();
        }
        else if (Pane == "Codes" && House.Viewer.CanSeeCodes)
        {
            // The alert sits outside the grid, so a failed reveal is reported without changing the
            // grid's rows.
            if (_problem is { } problem)
            {
                builder.OpenElement(45, "div"); builder.AddAttribute(46, "class", "rs-hold");
                builder.AddAttribute(47, "data-tone", "error"); builder.AddAttribute(48, "role", "alert");
                builder.AddContent(49, problem);
                builder.CloseElement();
            }

            builder.OpenComponent<DsDataGrid<CodeSlotDto>>(50);
            builder.AddComponentParameter(51, "StateKey", "residential.codes");
            builder.AddComponentParameter(52, "Columns", _codeColumns);
            builder.AddComponentParameter(53, "Rows", Safety.Codes);
            // Slots are keyed by slot name rather than a numeric id.
            builder.AddComponentParameter(54, "RowKey", new Func<CodeSlotDto, object>(r => r.Slot));
            builder.AddComponentParameter(55, "Searchable", false);
            // Without change permission, rows have no click handler at all, so only the reveal
            // buttons react.
            if (Safety.CanChangeCodes)
                builder.AddComponentParameter(56, "OnRowClick",
                    EventCallback.Factory.Create<CodeSlotDto>(this, _ => OnFlow.InvokeAsync("codes.change")));
            builder.AddComponentParameter(57, "CountNoun", new GridCountNoun("code", "codes"));
            builder.AddComponentParameter(58, "EmptyTitle", "No codes recorded");
            builder.AddComponentParameter(59, "Note", CodesNote);
            // The key differs with permission, so the grid is rebuilt as a new instance when
            // CanChangeCodes flips and does not keep the old row-click wiring.
            builder.SetKey(Safety.CanChangeCodes ? "rs.codes.change" : "rs.codes");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DsDataGrid<HazardDto>>(60);
            builder.AddComponentParameter(61, "StateKey", "residential.hazards");
            builder.AddComponentParameter(62, "Toolbar", GridToolbar.Full);
            builder.AddComponentParameter(63, "Columns", _hazardColumns);
            builder.AddComponentParameter(64, "Rows", Safety.Hazards);
            builder.AddComponentParameter(65, "RowKey", new Func<HazardDto, object>(r => r.Id));
            // Sorts on the "rating" column key, whose SortValue inverts the rating.
            builder.AddComponentParameter(66, "InitialSort", new GridSort("rating", false));
            builder.AddComponentParameter(67, "OnRowClick",
                EventCallback.Factory.Create<HazardDto>(this, r => OnOpen.InvokeAsync((HazardKind, r.Id))));
            builder.AddComponentParameter(68, "SearchPlaceholder", "Search hazards");
            builder.AddComponentParameter(69, "CountNoun", new GridCountNoun(HazardKind, "hazards"));
            builder.AddComponentParameter(70, "EmptyTitle", "No hazards on the register");
            builder.SetKey("rs.hazards");
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Cancelling the timer makes HideLaterAsync return without calling StateHasChanged on a
    /// component that is gone.
    /// </summary>
    public void Dispose() => _hideCts?.Cancel();

    // ── codes ──

    private async Task RevealAsync(CodeSlotDto slot)
    {
        // Clicking the shown code again hides it early.
        if (_shownSlot == slot.Slot) { Hide(); return; }

        // Marking busy and clearing the old error before the await lets the render during the
        // request show disabled buttons and no stale alert.
        _busySlot = slot.Slot;
        _problem = null;
        try
        {
            var reveal = await Api.RevealHouseCodeAsync(House.Id, slot.Slot);
            var value = reveal?.Value;
            // An unset code leaves the current shown slot and value as they were and only reports
            // the problem.
            if (value is null)
            {
                _problem = "That code is not set.";
                return;
            }

            _shownSlot = slot.Slot;
            _shownValue = value;

            // The parent is told after the value is stored, so a re-render it triggers already
            // shows the code.
            await OnRevealed.InvokeAsync();

            // The previous timer must be cancelled before the new one starts. Otherwise an earlier
            // reveal's minute could expire and hide the code just shown.
            _hideCts?.Cancel();
            var cts = _hideCts = new CancellationTokenSource();
            // Started without awaiting so RevealAsync finishes and releases the busy flag while
            // the minute runs.
            _ = HideLaterAsync(cts.Token);
        }
        catch (Exception ex)
        {
            // Any failure, including one from OnRevealed, lands here. The message replaces the
            // alert, and the busy flag is still cleared in finally.
            _problem = "The code was not shown: " + ex.ToClause();
        }
        finally
        {
            _busySlot = null;
        }
    }

    /// <summary>Fires with every successful reveal.</summary>
    [Parameter] public EventCallback OnRevealed { get; set; }

    /// <summary>
    /// Returns silently when cancelled by a newer reveal, an early hide or disposal. Only an
    /// uninterrupted full minute hides the code.
    /// </summary>
    private async Task HideLaterAsync(CancellationToken token)
    {
        try { await Task.Delay(TimeSpan.FromMinutes(1), token); }
        catch (TaskCanceledException) { return; }
        Hide();
        // The timer's expiry is not a UI event, so nothing else would re-render. InvokeAsync runs
        // StateHasChanged on the component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Cancelling here also stops the pending timer when the carer hides a code early.
    /// </summary>
    private void Hide()
    {
        _hideCts?.Cancel();
        _shownSlot = null;
        _shownValue = null;
    }

    // ── cell and column builders ──

    private static RenderFragment Two(string top, string? sub, string? tone = null) =>
        ResidentialCentre.Two(top, sub, tone);

    /// <summary>
    /// Delegates to the shared centre helper so empty cells look the same across panes.
    /// </summary>
    private static RenderFragment Muted(string text) => ResidentialCentre.Muted(text);

    /// <summary>
    /// A set slot shows a mask unless it is the slot just revealed. The button label toggles
    /// between Reveal and Hide, and a second click on the shown slot hides it through RevealAsync.
    /// Stopping propagation keeps the button's click from also reaching the row's click handler,
    /// which would start a code change.
    /// </summary>
    private RenderFragment CodeValue(CodeSlotDto r) => r.Set
        ? b =>
        {
            b.OpenElement(0, "span"); b.AddAttribute(1, "class", "rs-code-v");
            b.OpenElement(2, "span"); b.AddAttribute(3, "class", "rs-mono");
            b.AddContent(4, _shownSlot == r.Slot ? _shownValue : "••••"); b.CloseElement();
            b.OpenElement(5, "button"); b.AddAttribute(6, "type", "button");
            b.AddAttribute(7, "class", "rs-link"); b.AddAttribute(8, "disabled", _busySlot is not null);
            b.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RevealAsync(r)));
            b.AddEventStopPropagationAttribute(10, "onclick", true);
            b.AddContent(11, _shownSlot == r.Slot ? "Hide" : "Reveal");
            b.CloseElement();
            b.CloseElement();
        }
        : Muted("Not set");

    /// <summary>
    /// Rebuilt on every access, so CodeValue's closures always read the current reveal fields. The
    /// Value column yields only "Set" or "Not set", so the text given to the grid never holds a
    /// code. Change dates are shown in local time, and an empty string is used when a slot was
    /// never changed.
    /// </summary>
    private IReadOnlyList<GridColumn<CodeSlotDto>> _codeColumns => new GridColumn<CodeSlotDto>[]
    {
        new()
        {
            Key = "name", Label = "Code", Width = "minmax(180px,1fr)", Noun = "code",
            Groupable = false, Value = r => r.Label, Sortable = false,
        },
        new()
        {
            Key = "val", Label = "Value", Width = "minmax(200px,0.9fr)", Noun = "value", Groupable = false,
            Sortable = false, Value = r => r.Set ? "Set" : "Not set", Render = CodeValue,
        },
        new()
        {
            Key = "changed", Label = "Changed", Width = "minmax(150px,0.8fr)", Noun = "date", Groupable = false,
            Sortable = false, Value = r => r.ChangedAt is { } d ? Day(d.ToLocalTime()) : "",
            Render = r => r.ChangedAt is { } d
                ? Two(Day(d.ToLocalTime()), r.ChangedBy)
                : Muted("None"),
        },
    };

    /// <summary>
    /// Built per render so the houses column sees the current House and fire logs. The "when" sort
    /// key is the ISO date followed by the time as hh:mm when one exists, so records on one day
    /// order by time and a timeless record sorts before timed ones on that day. The Details tone
    /// applies only to alarm responses. "By" prefers the person who conducted the drill, then the
    /// recorder, then empty.
    /// </summary>
    private IReadOnlyList<GridColumn<FireLogDto>> _fireColumns =>
        [
            new()
            {
                Key = "when", Label = "When", Width = "minmax(130px,0.6fr)", Noun = "date",
                Groupable = false,
                Value = r => Day(r.OccurredOn),
                SortValue = r => Sortable(r.OccurredOn) + (r.OccurredAt?.ToString(@"hh\:mm", CultureInfo.InvariantCulture) ?? ""),
                SortLabels = ("oldest first", "newest first"),
                Render = r => Two(Day(r.OccurredOn), r is { OccurredAt: { } t } ? Time(t) : null),
            },
            new()
            {
                Key = "kind", FilterSection = "What", Label = "Kind", Width = "minmax(130px,0.6fr)",
                Filter = true, Groupable = true, Noun = "kind", Value = r => FireLogRules.KindWord(r.Kind),
            },
            new()
            {
                Key = "what", Label = "Details", Width = "minmax(240px,1.6fr)", Noun = "record",
                Groupable = false,
                Value = ResidentialCentreRules.FireLogSummary,
                Render = r =>
                {
                    var s = ResidentialCentreRules.FireLogSummary(r);
                    return Two(
                        string.IsNullOrEmpty(s) ? "No details" : s,
                        null,
                        r.Kind == FireLogKind.AlarmResponse ? FireLogRules.ResultTone(r.Result) : null);
                },
            },
            new()
            {
                Key = "by", Label = "By", Width = "minmax(130px,0.7fr)", Tone = "muted",
                Noun = "person", Groupable = false,
                Value = r => r.ConductedBy ?? r.RecordedBy ?? "",
                Sub = r => r.FromLegacy ? "From SiteTerminal" : null,
            },
            ..ResidentialCentre.HousesColumn(House, Safety?.FireLogs ?? [], r => r.Houses),
            GridColumn<FireLogDto>.RecordId(r => r.Id),
        ];

    /// <summary>
    /// The rating's sort key is 4 minus the rating's numeric value. A rating of 3 gives "1" and a
    /// rating of 1 gives "3", so ascending text order puts higher ratings first. This holds only
    /// while the result is one digit. A missing review sorts as "9999", which comes after every ISO
    /// date text. Any status other than Open is shown and filtered as Closed.
    /// </summary>
    private IReadOnlyList<GridColumn<HazardDto>> _hazardColumns =>
        [
            new()
            {
                Key = "what", Label = "Hazard", Width = "minmax(240px,1.6fr)", Noun = HazardKind,
                Groupable = false,
                Value = r => r.Area + " " + r.Hazard,
                Render = r => Two(r.Area, r.Code + " · " + r.Hazard, r.Status == HazardStatus.Closed ? "muted" : null),
            },
            new()
            {
                Key = "rating", FilterSection = "Status", Label = "Rating", Width = "minmax(100px,0.5fr)",
                Filter = true, Groupable = true, Noun = "rating",
                Value = r => PropertyRules.RiskWord(r.Rating),
                SortValue = r => (4 - (int)r.Rating).ToString(CultureInfo.InvariantCulture),
                SortLabels = ("highest first", "lowest first"),
                Render = r => Two(PropertyRules.RiskWord(r.Rating), null,
                    r.Status == HazardStatus.Closed ? "muted" : RiskTone(r.Rating)),
            },
            new()
            {
                Key = "review", Label = "Next review", Width = "minmax(130px,0.6fr)", Noun = "review",
                Groupable = false,
                Value = r => r.NextReview is { } d ? Day(d) : (r.Status != HazardStatus.Closed ? "Not set" : "Closed"),
                SortValue = r => r.NextReview is { } d ? Sortable(d) : "9999",
                Render = r =>
                {
                    if (r.Status == HazardStatus.Closed) return Muted("Closed");
                    if (r.NextReview is not { } d) return Muted("Not set");
                    // Whole-day difference against the house's today. A review 3 days ahead gives
                    // 3 and warns, 10 days ahead gets no tone, and yesterday gives -1 and is
                    // marked as an error.
                    var days = (d.Date - House.Today.Date).TotalDays;
                    return Two(Day(d), RelativeDays(d, House.Today),
                        days < 0 ? "error" : days <= 7 ? "warn" : null);
                },
            },
            new()
            {
                Key = "status", FilterSection = "Status", Label = "Status", Width = "minmax(90px,0.5fr)",
                Filter = true, Groupable = true, Noun = "status",
                Value = r => r.Status == HazardStatus.Open ? "Open" : "Closed",
            },
            new()
            {
                Key = "by", Label = "Raised by", Width = "minmax(130px,0.7fr)", Tone = "muted",
                Noun = "person", Groupable = false,
                Value = r => r.RaisedBy ?? "", Sub = r => Day(r.DateIdentified),
            },
            ..ResidentialCentre.HousesColumn(House, Safety?.Hazards ?? [], r => r.Houses),
            GridColumn<HazardDto>.RecordId(r => r.Id),
        ];

    // The date as text (ISO, so it sorts).
    private static string Sortable(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}
