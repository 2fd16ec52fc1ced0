using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments;

/// <summary>The Rostering page's header card. A thin assembly over the date bar (<see cref="DsDateBar"/>):
/// the subject on the left, the date label with its arrows and Today, the period's pick beside it
/// (<see cref="RosterDateSpanPick"/> or <see cref="RosterDatePick"/>), then the right-hand slot.
/// <see cref="Links"/> replaces that pick wholly. Below the band goes <see cref="Under"/>.</summary>
public class RosterHeaderCard : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDateBar>(0);
        builder.AddComponentParameter(1, "Left", Subject);
        builder.AddComponentParameter(2, "DateLabel", DateLabel);
        builder.AddComponentParameter(3, "PrevLabel", PrevLabel);
        builder.AddComponentParameter(4, "NextLabel", NextLabel);
        builder.AddComponentParameter(5, "Caption", Caption);
        builder.AddComponentParameter(6, "Arrows", Arrows);
        builder.AddComponentParameter(7, "OnStep", OnStep);
        // The Today button is withheld whenever Links is supplied, even if the span has moved away
        // from today, since the caller's links replace the card's own date controls.
        builder.AddComponentParameter(8, "AwayFromToday", AwayFromToday && Links == null);
        builder.AddComponentParameter(9, "OnToday", OnToday);
        // Only one pick is ever passed: Links wins outright, then the range pick when dates can
        // change, then the single-date pick; with none of these the slot stays empty.
        builder.AddComponentParameter(10, "Links", CapLinks);
        builder.AddComponentParameter(11, "Right", RightSlot);
        builder.AddComponentParameter(12, "Flat", Flat);
        builder.AddComponentParameter(13, "DateTour", "roster-date");
        builder.AddComponentParameter(14, "Under", Under);
        builder.CloseComponent();
    }

    [Parameter] public RenderFragment? Under { get; set; }

    [Parameter] public RenderFragment? Subject { get; set; }

    [Parameter] public string? Caption { get; set; }

    /// <summary>Whether the span is anything but today's, so the bar can offer a way back; ignored
    /// while <see cref="Links"/> is supplied.</summary>
    [Parameter] public bool AwayFromToday { get; set; }

    [Parameter] public EventCallback<int> OnStep { get; set; }

    [Parameter] public EventCallback OnToday { get; set; }

    /// <summary>The stepped label next to the period's arrows.</summary>
    [Parameter] public string DateLabel { get; set; } = "";

    /// <summary>The preceding period's label.</summary>
    [Parameter] public string PrevLabel { get; set; } = "";

    /// <summary>The following period's label.</summary>
    [Parameter] public string NextLabel { get; set; } = "";

    /// <summary>Draws the date bar's own arrows.</summary>
    [Parameter] public bool Arrows { get; set; } = true;

    [Parameter] public bool Flat { get; set; }

    [Parameter] public bool CustomOpen { get; set; }

    [Parameter] public EventCallback<bool> CustomOpenChanged { get; set; }

    [Parameter] public DateTime CustomFrom { get; set; }

    [Parameter] public DateTime CustomTo { get; set; }

    [Parameter] public EventCallback<(DateTime From, DateTime To)> OnCustom { get; set; }

    /// <summary>How far a custom range may reach, in days.</summary>
    [Parameter] public int? CustomMaxDays { get; set; } = 1827;

    [Parameter] public string? CustomMaxWords { get; set; }

    /// <summary>Offers the range pick beside the date.</summary>
    [Parameter] public bool CanChangeDates { get; set; }

    /// <summary>Offers the single-date pick beside the date when no range pick is offered.</summary>
    [Parameter] public bool CanPickDate { get; set; }

    [Parameter] public bool PickOpen { get; set; }

    [Parameter] public EventCallback<bool> PickOpenChanged { get; set; }

    [Parameter] public DateTime PickValue { get; set; }

    [Parameter] public DateTime Today { get; set; }

    [Parameter] public EventCallback<DateTime> OnPickDate { get; set; }

    /// <summary>Replaces the pick this card would draw beside the date.</summary>
    [Parameter] public RenderFragment? Links { get; set; }

    /// <summary>The slot at the row's right edge; when null, the pay-run chip goes there instead.</summary>
    [Parameter] public RenderFragment? Right { get; set; }

    /// <summary>The pay run the roster belongs to, drawn as a chip at the row's right edge unless
    /// <see cref="Right"/> is supplied.</summary>
    [Parameter] public ApptPayRunDto? PayRun { get; set; }

    /// <summary>
    /// CanChangeDates outranks CanPickDate, so setting both shows only the range pick.
    /// </summary>
    private RenderFragment? CapLinks => Links ?? (CanChangeDates
        ? SpanPick
        : CanPickDate ? DatePick : null);

    /// <summary>
    /// Sequence numbers here continue from the outer builder's range, so the date bar's numbering
    /// and the pick's numbering never overlap.
    /// </summary>
    private RenderFragment SpanPick => t =>
    {
        t.OpenComponent<RosterDateSpanPick>(15);
        t.AddComponentParameter(16, "Open", CustomOpen);
        t.AddComponentParameter(17, "OpenChanged", CustomOpenChanged);
        t.AddComponentParameter(18, "From", (DateTime?)CustomFrom);
        // From and To go out as nullable dates even though this card always holds a value for
        // both.
        t.AddComponentParameter(19, "To", (DateTime?)CustomTo);
        t.AddComponentParameter(20, "OnPick", OnCustom);
        // A null CustomMaxDays is passed through unchanged; the default of 1827 days is five years
        // of 365 days plus two leap days.
        t.AddComponentParameter(21, "MaxDays", CustomMaxDays);
        t.AddComponentParameter(22, "MaxWords", CustomMaxWords);
        t.CloseComponent();
    };

    private RenderFragment DatePick => t =>
    {
        t.OpenComponent<RosterDatePick>(23);
        t.AddComponentParameter(24, "Open", PickOpen);
        t.AddComponentParameter(25, "OpenChanged", PickOpenChanged);
        t.AddComponentParameter(26, "Value", PickValue);
        t.AddComponentParameter(27, "Today", Today);
        t.AddComponentParameter(28, "OnPick", OnPickDate);
        t.CloseComponent();
    };

    /// <summary>
    /// A supplied Right slot hides the pay-run chip entirely, and with neither Right nor PayRun the
    /// right edge stays empty.
    /// </summary>
    private RenderFragment? RightSlot => Right
        ?? (PayRun is { } run ? PayRunChip(run) : null);

    /// <summary>The run chip pinned at the row's right: its state's word in one tone per state, then
    /// the run's label with its factual line for the tooltip.</summary>
    static RenderFragment PayRunChip(ApptPayRunDto run) => t =>
    {
        t.AddMarkupContent(29, "\r\n            ");
        t.OpenComponent<DsChip>(30);
        t.AddComponentParameter(31, "Label", ReviewList.Word(run.State));
        // Only the tones "open" and "locked" get their own chip colour; any other tone, including
        // one added later, falls back to neutral.
        var tone = ReviewList.Tone(run.State) switch
        {
            "open" => "good",
            "locked" => "muted",
            _ => "neutral",
        };
        t.AddComponentParameter(32, "Tone", tone);
        t.CloseComponent();
        t.AddMarkupContent(33, "\r\n            ");
        t.OpenElement(34, "span");
        t.AddAttribute(35, "class", "ds-datebar-k");
        // The full factual line goes only into the tooltip, so the visible text stays short as
        // "Pay run " followed by the label.
        t.AddAttribute(36, "title", ReviewList.Line(run));
        t.AddContent(37, "Pay run ");
        t.AddContent(38, run.Label);
        t.CloseElement();
        t.AddMarkupContent(39, "\r\n        ");
    };
}
