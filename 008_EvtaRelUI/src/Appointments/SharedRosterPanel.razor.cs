using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// What a rostered person sees when someone shares their roster with them: ONE visit, at a glance.
/// Read only, it writes nothing.
///
/// It reuses <see cref="DsDrawer"/> rather than building its own surface. Two plain sections: who
/// shared the roster, and the visit itself.
/// </summary>
public class SharedRosterPanel : ComponentBase
{
    /// <summary>Unique per instance, because the title's id is what the region's label is built on.</summary>
    private readonly string _id = "srp" + Guid.NewGuid().ToString("N")[..6];

    /// <summary>What was shared. Null shuts the panel.</summary>
    [Parameter] public SharedRosterSlide Request { get; set; }

    /// <summary>
    /// The centre the sharing page knows. It is asked for the work type through <see cref="Kind"/>,
    /// because what came with the card is the id alone.
    /// </summary>
    [Parameter] [EditorRequired] public ApptCentreDto Centre { get; set; }

    [Parameter] public EventCallback OnClose { get; set; }

    ApptKindDto Kind
    {
        get
        {
            var c = Request?.Card;
            // Returns null when there is no card, or when the centre holds no kind with the card's
            // id; the word helpers are handed that null as it stands.
            return c is null ? null : Centre.Kinds.FirstOrDefault(k => k.Id == c.KindId);
        }
    }

    /// <summary>
    /// A card wins over a planned entry when both are set. With neither, or with no request, the
    /// kicker is empty.
    /// </summary>
    string Eyebrow => Request is not { } r ? ""
        : r.Card is { } c ? SharedRosterWords.Eyebrow(c.Start, r.Owner)
        : r.Planned is { } p ? SharedRosterWords.Eyebrow(p.Start, r.Owner) : "";
    string Name => Request is not { } r ? ""
        : r.Card is { } c ? SharedRosterWords.Title(c, Kind)
        : r.Planned is { } p ? p.Name : "";
    string Sub => Request is not { } r ? ""
        : r.Card is { } c ? SharedRosterWords.Sub(c, Kind)
        : r.Planned is { } p ? SharedRosterWords.PlannedSub(p) : "";

    IReadOnlyList<SharedRosterWords.Line> Lines
    {
        get
        {
            var r = Request;
            // No request, or a request with neither a card nor a planned entry, gives no rows; a
            // planned entry's rows are built from the owner alone.
            return r is null ? Array.Empty<SharedRosterWords.Line>()
                : r.Card is { } c ? SharedRosterWords.Rows(c, Kind)
                : r.Planned is null ? Array.Empty<SharedRosterWords.Line>() : SharedRosterWords.PlannedRows(r.Owner);
        }
    }

    Task CloseAsync() => OnClose.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDrawer>(0);
        // The drawer is open exactly while a request is set, so clearing the parameter is what
        // shuts it.
        builder.AddComponentParameter(1, "Open", Request is not null);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, CloseAsync));
        builder.AddComponentParameter(3, "Kicker", Eyebrow);
        builder.AddComponentParameter(4, "Title", Name);
        builder.AddComponentParameter(5, "Subtitle", Sub);
        builder.AddComponentParameter(6, "ShowClose", true);
        // The body goes in as a fragment, so it is rebuilt from the current request each time the
        // drawer renders it.
        builder.AddComponentParameter(7, "Body", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    void RenderBody(RenderTreeBuilder builder)
    {
        var r = Request;
        // The drawer may still render its body while closing, after the request has gone null.
        if (r is null) return;

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "avd");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "avd-bd");

        builder.OpenElement(12, "section");
        builder.AddAttribute(13, "class", "avd-sec");
        // The label points at the heading's id below; both are built from the per-instance id, so
        // two panels on one page never share a target.
        builder.AddAttribute(14, "aria-labelledby", _id + "-sw");
        builder.OpenElement(15, "h3");
        builder.AddAttribute(16, "class", "avd-sh");
        builder.AddAttribute(17, "id", _id + "-sw");
        builder.AddContent(18, "Shared with you");
        builder.CloseElement();
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "avd-k");
        builder.AddContent(21, r.Owner + " shares this roster with you, to look at. Nothing on it can be changed, and nothing about pay or charges is shown.");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "section");
        builder.AddAttribute(23, "class", "avd-sec");
        builder.AddAttribute(24, "aria-labelledby", _id + "-it");
        builder.OpenElement(25, "h3");
        builder.AddAttribute(26, "class", "avd-sh");
        builder.AddAttribute(27, "id", _id + "-it");
        // No card means the entry is a planned one, which is headed as blocked-out time.
        builder.AddContent(28, r.Card is null ? "Blocked-out time" : "Shift");
        builder.CloseElement();
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "avd-rows");
        foreach (var line in Lines)
        {
            // Every row reuses the same sequence numbers, which is how repeated content is built
            // inside a loop.
            builder.OpenElement(31, "span");
            builder.AddContent(32, line.Label);
            builder.OpenElement(33, "b");
            builder.AddContent(34, line.Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
