/*
 * Draws the delete-position panel from the PositionDeleteWorkflow passed as Flow, keeping no state
 * of its own. On the first step it reads Flow.Loaded, Flow.IsBusy and Flow.IsBlocked in that order
 * to pick one of four views: loading, a failed read, the list of current holders, or the
 * empty-position summary. The workflow's static HolderNote works out each holder's note from the
 * holder and Flow.PositionName. The second step shows Flow.DeleteLine above fixed text about what
 * deletion leaves in place.
 */
using Raldalio.Application.DTOs.Roles;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// The holders check, then the removal.
///
/// While someone still holds the position the panel shows who — each name
/// carrying how they hold it — and closing here is the exit rather than a
/// dead end. An empty list names the position instead.
///
/// The second step states the permanent removal and what it leaves alone.
/// </summary>
public class PositionDeleteBody : ComponentBase
{
    [Parameter, EditorRequired] public PositionDeleteWorkflow Flow { get; set; } = default!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Any Step other than 1 renders the permanent-removal screen further down.
        if (Flow.Step == 1)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wf-sc");

            // Loaded is checked before IsBlocked, so the holder list and the empty summary appear
            // only once the holders have been read. Until then, IsBusy separates a read still in
            // progress from one that ended without data.
            if (!Flow.Loaded)
            {
                if (Flow.IsBusy)
                {
                    __builder.OpenComponent<DsStateLoading>(2);
                    __builder.AddComponentParameter(3, "Lines", 3);
                    __builder.AddComponentParameter(4, "Label", "Reading who holds it");
                    __builder.CloseComponent();
                }
                else
                {
                    __builder.AddMarkupContent(5, "<span class=\"wf-hint\">The holders could not be read, so this cannot go on. The foot says why; close this and try again.</span>");
                }
            }
            else if (Flow.IsBlocked)
            {
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "wf-warn");
                __builder.AddMarkupContent(8, "<span class=\"wf-tag\">Blocked</span>");
                __builder.OpenElement(9, "span");
                __builder.AddContent(10, Flow.BlockedLine);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(11, " ");

                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "wf-list");
                // A row is drawn for every holder, with sequences 14 to 29 reused per row as
                // Blazor allows inside a loop.
                foreach (RoleUserDto holder in Flow.Holders)
                {
                    __builder.OpenElement(14, "div");
                    __builder.AddAttribute(15, "class", "wf-prow");
                    __builder.AddAttribute(16, "data-static", "1");
                    __builder.OpenComponent<DsAvatar>(17);
                    // The avatar gets FullName as stored, while the label beside it uses a trimmed
                    // copy.
                    __builder.AddComponentParameter(18, "Name", holder.FullName);
                    __builder.AddComponentParameter(19, "Size", 26);
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(20, " ");
                    __builder.OpenElement(21, "span");
                    __builder.AddAttribute(22, "class", "wf-pn");
                    __builder.OpenElement(23, "span");
                    __builder.AddAttribute(24, "class", "wf-pnm");
                    // A name that is empty or only whitespace falls back to the email, so a
                    // FullName of two spaces shows the holder's Email instead of a blank label.
                    __builder.AddContent(25, holder.FullName.Trim().Length > 0 ? holder.FullName.Trim() : holder.Email);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(26, " ");
                    __builder.OpenElement(27, "span");
                    __builder.AddAttribute(28, "class", "wf-pmeta");
                    // HolderNote is static, so the note depends only on the holder and the
                    // position name passed in, not on any other workflow state.
                    __builder.AddContent(29, PositionDeleteWorkflow.HolderNote(holder, Flow.PositionName));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(30, " ");
                __builder.AddMarkupContent(31, "<span class=\"wf-hint\">Close this and move them first — a person must always hold a position.</span>");
            }
            else
            {
                __builder.OpenElement(32, "div");
                __builder.AddAttribute(33, "class", "wf-sum");
                __builder.OpenElement(34, "div");
                __builder.AddAttribute(35, "class", "wf-sr");
                __builder.AddMarkupContent(36, "<span class=\"wf-sk\">Nobody holds it</span>");
                __builder.OpenElement(37, "span");
                __builder.AddAttribute(38, "class", "wf-sv");
                // ClearLine is encoded text from the workflow; the rest of this summary is fixed
                // markup.
                __builder.AddContent(39, Flow.ClearLine);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(40, " ");
                __builder.AddMarkupContent(41, "<div class=\"wf-sr\"><span class=\"wf-sk\"></span><span class=\"wf-hint\">Nothing has to move before it can be deleted.</span></div>");
                __builder.CloseElement();
                __builder.AddMarkupContent(42, " ");
                __builder.AddMarkupContent(43, "<span class=\"wf-hint\">Only a position your organisation added can be deleted, and only while it is empty.</span>");
            }

            __builder.CloseElement();
            return;
        }

        // Sequences 44 to 52 belong to this screen alone, so they never clash with the first
        // step's 0 to 43.
        __builder.OpenElement(44, "div");
        __builder.AddAttribute(45, "class", "wf-sc");

        __builder.OpenElement(46, "div");
        __builder.AddAttribute(47, "class", "wf-warn");
        __builder.AddMarkupContent(48, "<span class=\"wf-tagE\">Permanent</span>");
        __builder.OpenElement(49, "span");
        __builder.AddContent(50, Flow.DeleteLine);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(51, " ");

        // Apart from DeleteLine, the whole screen is one fixed markup string, so these three lines
        // read the same for every position.
        __builder.AddMarkupContent(52, "<div class=\"wf-will\"><span class=\"wf-wt\">On delete</span> "
            + "<span class=\"wf-wl\"><span>›</span><span>The position is removed. Its bundles are untouched — they are Raldalio's, and every other position holding them keeps them.</span></span> "
            + "<span class=\"wf-wl\"><span>›</span><span>Log entries that name it keep the name they were written with, so the history still reads.</span></span> "
            + "<span class=\"wf-wl\"><span>›</span><span>Nobody's access changes, because nobody holds it.</span></span></div>");

        __builder.CloseElement();
    }
}
