namespace EvtaRel.UI.Appointments.Grid;

using Raldalio.Client.Appointments;

using global::Microsoft.AspNetCore.Components;
using global::Microsoft.AspNetCore.Components.Rendering;

/// <summary>
/// A life sign glyph — outline, <c>currentColor</c> — for review and missed, done,
/// money received and owed. Every glyph carries its plain word as a title, so colour and line
/// are never the only channel.
/// </summary>
public class LifeSign : ComponentBase
{
    /// <summary>
    /// The owed path repeats this string and adds a diagonal slash, so a change here must be copied
    /// there to keep the two signs matching.
    /// </summary>
    private const string Dollar = "M8 1.5v1.7M8 12.8v1.7M11 4.6C10.4 3.7 9.3 3.2 8 3.2 6.3 3.2 5 4.1 5 5.5 5 7 6.4 7.5 8 8s3 1 3 2.5c0 1.4-1.3 2.3-3 2.3-1.4 0-2.5-.5-3.1-1.4";

    private const string Hourglass = "M4.5 2h7M4.5 14h7M5.5 2v2.2c0 1.3 2.5 2.6 2.5 3.8 0-1.2 2.5-2.5 2.5-3.8V2M5.5 14v-2.2c0-1.3 2.5-2.6 2.5-3.8 0 1.2 2.5 2.5 2.5 3.8V14";

    private const string Exclamation = "M8 1.8a6.2 6.2 0 1 0 0 12.4 6.2 6.2 0 1 0 0-12.4zM8 4.8v3.9M8 11.2h.01";

    /// <summary>Which life sign to draw.</summary>
    [Parameter, EditorRequired]
    public RosterCardModel.LifeMark Mark { get; set; }

    [Parameter]
    public string Class { get; set; } = "rgd-done";

    /// <summary>
    /// Each mark's key lands in data-s, which gives styling a value to select on; a null key means
    /// this mark has no glyph.
    /// </summary>
    private string? Key => Mark switch
    {
        RosterCardModel.LifeMark.Review => "review",
        RosterCardModel.LifeMark.Missed => "missed",
        RosterCardModel.LifeMark.Done => "done",
        RosterCardModel.LifeMark.Paid => "paid",
        RosterCardModel.LifeMark.NotPaid => "notpaid",
        _ => null
    };

    /// <summary>The mark's own path — an hourglass, a mark in a circle, the dollar sign (struck through when owed), or the tick.</summary>
    private string Path => Mark switch
    {
        RosterCardModel.LifeMark.Review => Hourglass,

        RosterCardModel.LifeMark.Missed => Exclamation,

        RosterCardModel.LifeMark.Paid => Dollar,

        RosterCardModel.LifeMark.NotPaid =>
            "M8 1.5v1.7M8 12.8v1.7M11 4.6C10.4 3.7 9.3 3.2 8 3.2 6.3 3.2 5 4.1 5 5.5 5 7 6.4 7.5 8 8s3 1 3 2.5c0 1.4-1.3 2.3-3 2.3-1.4 0-2.5-.5-3.1-1.4M3 13l10-10",

        _ => "M3.5 8.5l3 3 6-7"
    };

    /// <summary>Done reads as a tick with the heaviest stroke; missed is slightly heavier and review lighter than the rest.</summary>
    private string Stroke => Mark switch
    {
        RosterCardModel.LifeMark.Done => "2.2",
        RosterCardModel.LifeMark.Missed => "1.9",
        RosterCardModel.LifeMark.Review => "1.6",
        _ => "1.8"
    };

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Only the five listed marks have a key, so any other mark renders nothing at all rather
        // than an empty span.
        var __key = Key;

        if (__key is not null)
        {
            // Sequence numbers are fixed literals, so every render produces the same tree shape
            // and the renderer can diff attribute values in place.
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", Class);
            __builder.AddAttribute(2, "data-s", __key);
            __builder.AddAttribute(3, "title", RosterCardModel.SignWords(Mark));
            __builder.AddAttribute(4, "aria-hidden", "true");
            __builder.OpenElement(5, "svg");
            // All paths are drawn in a 16 by 16 unit box; coordinates outside 0 to 16 would be
            // clipped.
            __builder.AddAttribute(6, "viewBox", "0 0 16 16");
            __builder.AddAttribute(7, "fill", "none");
            // The stroke follows the text colour, so the surrounding class sets the glyph's
            // colour.
            __builder.AddAttribute(8, "stroke", "currentColor");
            __builder.AddAttribute(9, "stroke-width", Stroke);
            __builder.AddAttribute(10, "stroke-linecap", "round");
            __builder.AddAttribute(11, "stroke-linejoin", "round");
            __builder.OpenElement(12, "path");
            // Only Done reaches the tick, because every other keyed mark is matched earlier in
            // Path.
            __builder.AddAttribute(13, "d", Path);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
