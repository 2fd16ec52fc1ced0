using Raldalio.Application.DTOs.Mail;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Mail;

/// <summary>
/// One entry in the mail list. A <c>button</c> — every row is interactive: it picks a thread or a
/// draft. It shows the subject, when it was last active, who is involved, an optional last line
/// and a row of chips. The row the reading pane is on carries <c>aria-current</c>.
/// </summary>
public class MailRow : ComponentBase
{
    /// <summary>The thread row / draft row this instances.</summary>
    [Parameter, EditorRequired] public MailThreadRowDto Row { get; set; } = new();

    /// <summary>A draft row: carries a <c>Draft</c> chip.</summary>
    [Parameter] public bool Draft { get; set; }

    /// <summary>
    /// Whether the “Asks you for a reply” chip may be shown; when false the chip is not rendered.
    /// </summary>
    [Parameter] public bool ShowAsksChip { get; set; } = true;

    /// <summary>The DOM id of the row.</summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>The row's “now”, used to word the activity time (<see cref="MailWords.When"/>).</summary>
    [Parameter] public DateTime Now { get; set; }

    /// <summary>Whether this row is the one the reading pane is on (<c>aria-current</c>).</summary>
    [Parameter] public bool Current { get; set; }

    /// <summary>Fires when the row is picked.</summary>
    [Parameter] public EventCallback OnOpen { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A send with no unread-copy count is treated as zero; UnreadCopies returns null when no
        // chip should show.
        string? copies = MailWords.UnreadCopies(Row.Send?.UnreadCopies ?? 0);
        // The asks chip needs both the row's flag and the parent's permission; ShowAsksChip
        // defaults to true.
        bool asks = Row.AsksYou && ShowAsksChip;

        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "id", Id);
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "class", "ml-row");
        builder.AddAttribute(4, "data-unread", Row.Unread ? "1" : "0");
        // A null value makes Blazor leave the attribute out entirely, so only the current row
        // carries aria-current rather than every row saying "false".
        builder.AddAttribute(5, "aria-current", Current ? "true" : null);
        // Wrapping the parameterless OnOpen with this component as receiver means the parent
        // re-renders after a pick, as with any EventCallback.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpen));
        builder.AddMarkupContent(7, "<span class=\"ml-dot\" aria-hidden=\"true\"></span>");

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "ml-subj");
        // Screen readers hear "Unread." before the subject, since the unread state is otherwise
        // shown only by the hidden dot and data-unread.
        if (Row.Unread)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "ds-sr");
            builder.AddContent(12, "Unread. ");
            builder.CloseElement();
        }
        builder.AddContent(13, Row.Subject);
        builder.CloseElement();

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "ml-when");
        builder.AddContent(16, MailWords.When(Row.Activity, Now));
        builder.CloseElement();

        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "ml-who");
        builder.AddContent(19, MailWords.RowWho(Row));
        builder.CloseElement();

        string? lastLine = MailWords.LastLine(Row);
        // The last-line span is skipped when LastLine returns null.
        if (lastLine != null)
        {
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "ml-last");
            builder.AddContent(22, lastLine);
            builder.CloseElement();
        }

        // The tag container is emitted only when at least one chip will show, so rows with no
        // flags carry no empty ml-tags span.
        if (asks || Row.YouAsked || Row.Pending || Draft || copies != null || Row.AwayIdle)
        {
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "ml-tags");
            if (Row.Pending)
                AddChip(builder, 25, "Pending", "warn");
            if (Draft)
                AddChip(builder, 26, "Draft", null);
            if (copies != null)
                AddChip(builder, 27, copies, "info");
            if (asks)
                AddChip(builder, 28, "Asks you for a reply", null);
            if (Row.YouAsked)
                AddChip(builder, 29, "You asked for a reply", null);
            if (Row.AwayIdle)
                AddChip(builder, 30, MailWords.ChipIdle, "muted");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>Renders one <see cref="DsChip"/>; a null tone leaves the chip's default.</summary>
    private static void AddChip(RenderTreeBuilder builder, int sequence, string label, string? tone)
    {
        // Each chip is wrapped in a region keyed by its own sequence so the fixed inner numbers
        // 0–2 can repeat across chips; the diff then matches a chip by its outer number, and a
        // chip turning on or off doesn't shift the ones after it.
        builder.OpenRegion(sequence);
        builder.OpenComponent<DsChip>(0);
        builder.AddComponentParameter(1, "Label", label);
        if (tone != null)
            builder.AddComponentParameter(2, "Tone", tone);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
