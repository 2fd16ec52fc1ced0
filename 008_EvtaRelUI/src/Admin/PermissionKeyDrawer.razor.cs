using System.Collections.Generic;

using Raldalio.Application.DTOs.Roles;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using EvtaRel.UI.Components;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The permission drawer: one permission's description, the bundles and positions that hold it, and its key.
/// </summary>
public class PermissionKeyDrawer : ComponentBase
{
    /// <summary>Opens the drawer: null shuts it.</summary>
    [Parameter] public string? PermissionKey { get; set; }

    /// <summary>
    /// From the described catalogue, null for an unknown key: the drawer still opens and says the key has no
    /// description yet.
    /// </summary>
    [Parameter] public PermissionEntryDto? Entry { get; set; }

    /// <summary>The heading's subtitle; null leaves the line out.</summary>
    [Parameter] public string? Subtitle { get; set; }

    /// <summary>
    /// Who holds it, by position name: null leaves the count out.
    /// </summary>
    [Parameter] public IReadOnlyList<string>? Holders { get; set; }

    /// <summary>All positions, so the count behind Holders reads as a fraction.</summary>
    [Parameter] public int PositionCount { get; set; }

    /// <summary>Above the drawer's own text.</summary>
    [Parameter] public RenderFragment? Lead { get; set; }

    /// <summary>Notified when the caller should close the drawer.</summary>
    [Parameter, EditorRequired] public EventCallback OnClose { get; set; }

    /// <summary>The bundles listed under In bundles, read-only here.</summary>
    [Parameter] public IReadOnlyList<BundleDto> Bundles { get; set; } = [];

    /// <summary>
    /// The body checks PermissionKey again because DsDrawer may render ChildContent while it is
    /// shut.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDrawer>(0);
        builder.AddComponentParameter(1, "Open", PermissionKey is not null);
        // Rewraps the parent's callback with this component as receiver, so closing also
        // re-renders the drawer.
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.AddComponentParameter(3, "Kicker", "Permission");
        // Falls back from the catalogue name to the raw key, then to an empty string while shut.
        // For an unknown key, the key itself is the title.
        builder.AddComponentParameter(4, "Title", Entry?.Name ?? PermissionKey ?? string.Empty);
        builder.AddComponentParameter(5, "Subtitle", Subtitle);
        builder.AddComponentParameter(6, "ShowClose", true);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(body =>
        {
            // Shut: the body draws nothing. A non-null key is the only way into the body, and it
            // is kept for the Key line below.
            if (PermissionKey is not { } key)
            {
                return;
            }

            body.AddContent(8, Lead);
            body.OpenElement(9, "p");
            body.AddAttribute(10, "class", "pos-kd-line");
            // A null attribute value is left off the element, so data-missing exists only when
            // there is no description.
            body.AddAttribute(11, "data-missing", Entry?.Line is null ? "1" : null);
            body.AddContent(12, Entry?.Line ?? "This permission has no description yet.");
            body.CloseElement();

            // An empty list leaves out the whole In bundles field, heading included.
            if (Bundles.Count > 0)
            {
                body.OpenElement(13, "div");
                body.AddAttribute(14, "class", "dfield");
                body.AddMarkupContent(15, "<span class=\"tm-k\">In bundles</span>");
                body.OpenElement(16, "span");
                body.AddAttribute(17, "class", "pm-kb");
                foreach (var bundle in Bundles)
                {
                    body.OpenElement(18, "span");
                    body.AddAttribute(19, "class", "pm-tg");
                    body.AddContent(20, bundle.Name);
                    body.CloseElement();
                }
                body.CloseElement();
                body.CloseElement();
            }

            // A null Holders leaves out the whole field; an empty list still shows, for example
            // "Held by 0 of 12 positions" followed by "No position".
            if (Holders is { } holders)
            {
                body.OpenElement(21, "div");
                body.AddAttribute(22, "class", "dfield");
                body.OpenElement(23, "span");
                body.AddAttribute(24, "class", "tm-k");
                body.AddContent(25, "Held by ");
                body.AddContent(26, holders.Count);
                body.AddContent(27, " of ");
                // Not checked against Holders, so the fraction is only right if the caller counts
                // all positions.
                body.AddContent(28, PositionCount);
                body.AddContent(29, " positions");
                body.CloseElement();
                body.OpenElement(30, "span");
                body.AddAttribute(31, "class", "adm-bchips");
                foreach (var holder in holders)
                {
                    body.OpenElement(32, "span");
                    body.AddAttribute(33, "class", "adm-pp");
                    body.AddContent(34, holder);
                    body.CloseElement();
                }
                if (holders.Count == 0)
                {
                    body.AddMarkupContent(35, "<span class=\"tm-k\">No position</span>");
                }
                body.CloseElement();
                body.CloseElement();
            }

            body.OpenElement(36, "div");
            body.AddAttribute(37, "class", "dfield");
            body.AddMarkupContent(38, "<span class=\"tm-k\">Key</span>");
            body.OpenElement(39, "span");
            body.AddAttribute(40, "class", "pos-kd-key");
            body.AddContent(41, key);
            body.CloseElement();
            body.CloseElement();
        }));
        builder.CloseComponent();
    }
}
