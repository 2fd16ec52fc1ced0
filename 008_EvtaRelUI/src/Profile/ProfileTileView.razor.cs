/*
 * Renders one profile tile as a div holding a label row, a value row and an optional hint, built
 * by hand on a RenderTreeBuilder. The label row ends in at most one control. A Call or Maps button
 * runs through the cascaded context. Otherwise it shows an edit pencil, else an HR tag or a toned
 * badge. Recorded values also get a copy glyph. Each call site owns a fixed, disjoint range of
 * sequence numbers so that Blazor's diffing can match the branches.
 */
using System;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>A read-only metric tile. A *recorded* value shows a
/// <b>copy</b> glyph (plain-text clipboard); phone and address tiles get a Call or Maps
/// action; editable cells show a <c>ProfilePencil</c>.</summary>
public class ProfileTileView : ComponentBase
{
    /// <summary>The tile model to render.</summary>
    [Parameter, EditorRequired] public ProfileTile Tile { get; set; } = null!;
    /// <summary>Compact label + value (used in the grid's flexing S cells).</summary>
    [Parameter] public bool Small { get; set; }
    /// <summary>Profile-wide actions (call, open maps).</summary>
    [CascadingParameter] public ProfileContext Ctx { get; set; } = null!;

    /// <summary>Badge tone → compact CSS data-tone (Warning, Error, else muted for "Due" and neutral).</summary>
    internal static string Tone(BadgeTone tone, string badge) =>
        tone == BadgeTone.Warning ? "warn" : tone == BadgeTone.Error ? "error" :
        badge == "Due" ? "muted" : "neutral";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ptile ds-copy-host");
        // A null value makes Blazor omit the attribute, so data-small appears only on small tiles.
        builder.AddAttribute(2, "data-small", Small ? "1" : null);

        RenderLabelRow(builder);
        // Uses sequence 34, which lies between the label row's numbers (3–33) and the value row's
        // numbers (35–43).
        builder.AddMarkupContent(34, "\r\n    ");
        RenderValueRow(builder);
        RenderHint(builder);

        builder.CloseElement();
    }

    private void RenderLabelRow(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "ptile-lab");
        builder.OpenElement(5, "span");
        builder.AddContent(6, Tile.Label);
        builder.CloseElement();

        if (Tile.HasCallAction)
        {
            // RenderAction uses seq through seq+8, so Call takes 7–15 and Maps takes 16–24, and
            // the two ranges never collide.
            RenderAction(builder, 7, "Call " + Tile.ActionValue, "call", "Call",
                () => Ctx.Call.Invoke(Tile.ActionValue));
        }
        else if (Tile.HasMapsAction)
        {
            RenderAction(builder, 16, "Open this address in Maps", "pin", "Maps",
                () => Ctx.OpenMaps.Invoke(Tile.ActionValue));
        }
        else
        {
            // The edit scope is consulted only when the tile has neither a call nor a maps action.
            string scope = Tile.EditScope;
            if (!string.IsNullOrEmpty(scope))
            {
                builder.OpenComponent<ProfilePencil>(25);
                builder.AddComponentParameter(26, "Scope", scope);
                // The Teams flag is true only for the exact scope "teams".
                builder.AddComponentParameter(27, "Teams", scope == "teams");
                // For example, the label "Work Email" gives the title "Edit work email".
                builder.AddComponentParameter(28, "Title", "Edit " + Tile.Label.ToLowerInvariant());
                builder.CloseComponent();
            }
            else if (Tile.Badge == "HR")
            {
                // The HR badge is fixed markup and ignores BadgeTone.
                builder.AddMarkupContent(29, "<span class=\"rotag\">HR</span>");
            }
            else if (!string.IsNullOrEmpty(Tile.Badge))
            {
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "ptag");
                builder.AddAttribute(32, "data-tone", Tone(Tile.BadgeTone, Tile.Badge));
                builder.AddContent(33, Tile.Badge);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    private void RenderAction(RenderTreeBuilder builder, int seq, string title, string icon, string caption, Func<Task> onClick)
    {
        builder.OpenElement(seq, "button");
        builder.AddAttribute(seq + 1, "class", "tact");
        builder.AddAttribute(seq + 2, "type", "button");
        builder.AddAttribute(seq + 3, "title", title);
        // Passing this as the receiver makes the component re-render after the handler's task
        // completes.
        builder.AddAttribute(seq + 4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.OpenComponent<DsStrokeIcon>(seq + 5);
        builder.AddComponentParameter(seq + 6, "Kind", icon);
        builder.AddComponentParameter(seq + 7, "Size", "14px");
        builder.CloseComponent();
        builder.AddMarkupContent(seq + 8, "<span>" + caption + "</span>");
        builder.CloseElement();
    }

    private void RenderValueRow(RenderTreeBuilder builder)
    {
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "ptile-val-row");
        builder.OpenElement(37, "span");
        builder.AddAttribute(38, "class", "ptile-val");
        // Unlike data-small, this attribute is always emitted, as "1" or "0", so CSS can style
        // both states.
        builder.AddAttribute(39, "data-recorded", Tile.IsRecorded ? "1" : "0");
        builder.AddContent(40, Tile.Value);
        builder.CloseElement();

        if (Tile.IsRecorded)
        {
            // Only recorded values get a copy glyph, and it copies exactly the text shown in the
            // value span.
            builder.OpenComponent<DsCopyGlyph>(41);
            builder.AddComponentParameter(42, "Value", Tile.Value);
            builder.AddComponentParameter(43, "Title", "Copy " + Tile.Label.ToLowerInvariant());
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void RenderHint(RenderTreeBuilder builder)
    {
        string hint = Tile.Hint;
        // With no hint, no hint element is rendered at all.
        if (string.IsNullOrEmpty(hint))
            return;

        builder.OpenElement(44, "span");
        builder.AddAttribute(45, "class", "ptile-hint");
        string lead = Tile.HintLead;
        // The ordinal prefix check works like this: hint "Due in 3 days" with lead "Due" puts
        // "Due" in the mlead span, followed by " in 3 days". A lead that is not a prefix is
        // ignored, and the whole hint is shown plain.
        if (!string.IsNullOrEmpty(lead) && hint.StartsWith(lead, StringComparison.Ordinal))
        {
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "mlead");
            builder.AddContent(48, lead);
            builder.CloseElement();
            builder.AddContent(49, hint.Substring(lead.Length));
        }
        else
        {
            builder.AddContent(50, hint);
        }
        builder.CloseElement();
    }
}
