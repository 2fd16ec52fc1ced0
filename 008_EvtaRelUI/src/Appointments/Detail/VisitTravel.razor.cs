using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.Editors;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments.Detail;

/// Travel on this page, only when there is some: from the shift before and on to the
/// shift after, each with how well it fits and any stated reason.
public class VisitTravel : ComponentBase
{
    private ApptSpareDto? _before, _after;
    private ApptShiftDetailDto? _for;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // With neither side known, nothing renders, including the heading.
        if (_before is null && _after is null) return;

        b.OpenElement(0, "section"); b.AddAttribute(1, "class", "avd-sec");
        b.AddMarkupContent(2, "<h3 class=\"avd-sh\">Travel</h3>");
        if (_before is { } before)
        {
            b.OpenElement(3, "div");
            b.AddMarkupContent(4, "<span class=\"avd-k\">From the shift before</span><br>");
            b.OpenComponent<DsStatusDot>(5);
            b.AddComponentParameter(6, "Tone", Tone(before));
            b.AddComponentParameter(7, "Label", GridSpare.Words(before) + Reason(before));
            b.AddComponentParameter(8, "Wrap", true);
            b.CloseComponent();
            b.CloseElement();
        }
        if (_after is { } after)
        {
            b.OpenElement(9, "div");
            b.AddMarkupContent(10, "<span class=\"avd-k\">On to the shift after</span><br>");
            b.OpenComponent<DsStatusDot>(11);
            b.AddComponentParameter(12, "Tone", Tone(after));
            b.AddComponentParameter(13, "Label", GridSpare.Words(after) + Reason(after));
            b.AddComponentParameter(14, "Wrap", true);
            b.CloseComponent();
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// An explained gap reads neutral; otherwise good, bad, or warn for anything between.
    private static string Tone(ApptSpareDto d) => d.Explained ? "neutral"
        : d.Fit == TravelFit.Good ? "good" : d.Fit == TravelFit.Bad ? "bad" : "warn";

    private static string Reason(ApptSpareDto d) =>
        d.Reason is { } r ? " · explained: " + TravelGapRules.Words(r) + (d.ReasonNote is { Length: > 0 } n ? " (" + n + ")" : "") : "";

    // The shift can change while the fetch is out — an answer for an older one is dropped.
    protected override async Task OnParametersSetAsync()
    {
        // The same detail object means nothing changed, so no new fetch is made.
        if (ReferenceEquals(Detail, _for)) return;
        var shift = _for = Detail;
        var card = Detail.Card;
        // Old travel is cleared first so a new shift never shows travel from the previous one.
        _before = _after = null;
        // Client views and shifts with no positive worker id show no travel.
        if (Detail.AsClient || card.WorkerId is not { } who || who <= 0) return;
        try
        {
            var spares = await Api.GetApptSpareAsync([who], card.Start.Date, card.End.Date);
            if (!ReferenceEquals(shift, _for)) return;
            // The gap into this shift is matched by key first and then by the start time; the gap
            // out is the one that begins at this shift's end and is not keyed to it.
            _before = spares.FirstOrDefault(d => d.Key == card.Key) ?? spares.FirstOrDefault(d => d.NextStart == card.Start);
            _after = spares.FirstOrDefault(d => d.From == card.End && d.Key != card.Key);
        }
        catch (System.Exception)
        {
            _before = _after = null; // Travel is a detail, not the page's reason to fail
        }
    }
}
