using System.Globalization;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Visitors;
using Raldalio.Client.Visitors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Visitors;

/// <summary>
/// The office scope of the visitors centre. It says All and then each office by name, an office
/// closed for the day stands until the day's visitors have been signed out, since someone signed
/// in there is still on site even though new arrivals can no longer be received. The count beside
/// each office is the visitors still on site for it.
/// </summary>
/// <remarks>
/// Which segments the strip holds is part of the display, so it is computed here and not by the
/// control.
/// </remarks>
public class VisitorsOfficeStrip : ComponentBase
{
    /// <summary>The visitors on site, so the count each segment carries is the office's to hand.</summary>
    [Parameter, EditorRequired] public List<VisitorLogEntryDto> OnSite { get; set; } = new();

    /// <summary>The offices the control holds, whether the day's list still takes them or not.</summary>
    [Parameter, EditorRequired] public List<VisitorOfficeDto> Offices { get; set; } = new();

    /// <summary>The chosen office's id, <c>all</c> for all of them.</summary>
    [Parameter] public string Value { get; set; } = "all";

    /// <summary>Fires when another office is chosen.</summary>
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        IReadOnlyList<DsSegmentScope.Segment> segments = Segments;
        // Two segments means "All" plus a single office, so there is nothing to choose between.
        // For example, one office gives 2 segments and the strip renders nothing.
        if (segments.Count > 2)
        {
            builder.OpenComponent<DsKindStrip>(0);
            builder.AddComponentParameter(1, "Segments", segments);
            builder.AddComponentParameter(2, "Value", Value);
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, ValueChanged));
            builder.AddComponentParameter(4, "AriaLabel", "Office");
            builder.AddComponentParameter(5, "Class", "vi-strip");
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The segments the strip offers. The strip is shown only where there is more than one office
    /// to choose between.
    /// </summary>
    private IReadOnlyList<DsSegmentScope.Segment> Segments
    {
        get
        {
            // Every count, including the "All" total, comes from the AtOffice subset of OnSite,
            // not from OnSite as a whole.
            IReadOnlyList<VisitorLogEntryDto> atOffice = VisitorsCentreRules.AtOffice(OnSite, null);
            List<DsSegmentScope.Segment> segments = new()
            {
                new DsSegmentScope.Segment("all", "All offices", atOffice.Count),
            };
            foreach (VisitorOfficeDto office in Offices)
            {
                // This counts the office's on-site visitors on each pass over the offices.
                int count = atOffice.Count(e => e.OfficeId == office.Id);
                // A closed office stays listed while anyone is still on site there. A closed
                // office with 2 on site keeps its segment, and one with 0 drops out. The segment
                // id is written with the invariant culture so it matches Value whatever the
                // current culture is.
                if (office.IsActive || count > 0)
                    segments.Add(new DsSegmentScope.Segment(
                        office.Id.ToString(CultureInfo.InvariantCulture), office.Name, count));
            }
            // Holds "All offices" plus one segment per office that is open or still has visitors
            // on site.
            return segments;
        }
    }
}
