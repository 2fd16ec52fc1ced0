using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>The evidence recorded for the shift: phone, places,
/// the distance from the previous stop and the 12-week figure. The
/// section is drawn only when at least one of them is filled in.</summary>
public class VisitEvidence : ComponentBase
{
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // No evidence object means no section at all, not an empty one.
        if (Detail.Evidence is not { } evidence) return;
        var rows = Rows(evidence);
        // Every fact blank: the heading alone would be drawn, so nothing is.
        if (rows is not { Count: > 0 }) return;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "avd-sec");
        builder.AddMarkupContent(2, "<h3 class=\"avd-sh\">Evidence</h3>");
        // Each row reuses sequence numbers 3 to 9; the diff matches rows by position, which holds
        // since the row order is fixed.
        foreach (var (key, text) in rows)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "avd-er");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "avd-k");
            builder.AddContent(7, key);
            builder.CloseElement();
            builder.OpenElement(8, "b");
            builder.AddContent(9, text);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>Each filled-in evidence fact as a label and its text;
    /// blank ones are left out.</summary>
    private static List<(string Key, string Text)> Rows(ApptEvidenceDto e)
    {
        // The first place is labelled "Start place" only when an end place exists, so a lone place
        // reads as "Place".
        return new (string, string)[]
        {
            ("Phone", e.Phone),
            (e.EndPlace is null ? "Place" : "Start place", e.Place),
            ("End place", e.EndPlace),
            ("From the previous stop", e.FromPrevious),
            ("12-week figure", e.TwelveWeeks),
        }.Where(x => !string.IsNullOrWhiteSpace(x.Item2))
         .Select(x => (x.Item1, x.Item2!)).ToList();
    }
}
