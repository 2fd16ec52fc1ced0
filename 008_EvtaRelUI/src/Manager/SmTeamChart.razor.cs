/*
 * Renders a Site Manager's team as two lists, staff and clients, where each row has a clickable
 * name, a strip of counted segments and a clickable status on the right. BuildRenderTree writes
 * the outer section and a card head whose actions slot holds the Legend fragment, then calls
 * Section once for each list. Both buttons in a row send that row to the callback for its list.
 * Segment colours come from the injected ChartColours, so the component subscribes to its Changed
 * event on init and unsubscribes on Dispose, which lets a colour change re-render it.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static EvtaRel.UI.Manager.SmDashboardWords;

namespace EvtaRel.UI.Manager;

/// <summary>The people the Site Manager runs: their staff and their clients.</summary>
public class SmTeamChart : ComponentBase, IDisposable
{
    //  -------------  cascading

    [CascadingParameter(Name = "DashAreaHosted")]
    public bool Hosted { get; set; }

    /// <summary>Whether the journals key is shown.</summary>
    [Parameter] public bool ReadsJournals { get; set; }

    /// <summary>Whether the notes key is shown.</summary>
    [Parameter] public bool ReadsNotes { get; set; }

    /// <summary>Opens a staff member's row.</summary>
    [Parameter] public EventCallback<TeamRow> OnStaff { get; set; }

    /// <summary>Opens a client's row.</summary>
    [Parameter] public EventCallback<TeamRow> OnClient { get; set; }

    [Inject] private ChartColours Colours { get; set; } = null!;

    /// <summary>Your staff, each with their own line.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<TeamRow> Staff { get; set; } = Array.Empty<TeamRow>();

    /// <summary>Your clients, each with their own line.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<TeamRow> Clients { get; set; } = Array.Empty<TeamRow>();

    /// <summary>Whose teams these are and when, said once above the boxes.</summary>
    [Parameter] public string Sub { get; set; } = string.Empty;

    //  -------------  layout

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "gm-ch sm-team");
        // When hosted, the head gets no visible title (see Title below), so the section is named
        // by aria-label instead of pointing at the head's id. Blazor leaves out an attribute whose
        // value is null, so only one of the two is written.
        builder.AddAttribute(2, "aria-labelledby", Hosted ? null : "sm-team-title");
        builder.AddAttribute(3, "aria-label", Hosted ? "Your team" : null);

        builder.OpenComponent<DsCardHead>(4);
        builder.AddComponentParameter(5, "Title", Hosted ? null : "Your team");
        // The id is always passed, and it matches aria-labelledby when the component is not
        // hosted.
        builder.AddComponentParameter(6, "Id", "sm-team-title");
        builder.AddComponentParameter(7, "Size", "body");
        builder.AddComponentParameter(8, "Hint", Sub);
        builder.AddComponentParameter(9, "Rule", true);
        builder.AddComponentParameter(10, "Class", "gm-ch-h");
        // The method group becomes a RenderFragment, so the legend reads ReadsJournals and
        // ReadsNotes each time the head renders.
        builder.AddComponentParameter(11, "Actions", (RenderFragment)Legend);
        builder.CloseComponent();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "gm-ch-b");
        // The count goes into the heading, so three staff rows give "Staff · 3". The two calls
        // differ only in their text, list and callback.
        builder.AddContent(14, Section($"Staff · {Staff.Count}", "Written in the past 7 days", "Last wrote", Staff, OnStaff));
        builder.AddContent(15, Section($"Clients · {Clients.Count}", "Written about in the past 7 days", "Assessment", Clients, OnClient));
        builder.CloseElement();

        builder.CloseElement();
    }

    private void Legend(RenderTreeBuilder legend)
    {
        legend.OpenElement(0, "span");
        legend.AddAttribute(1, "class", "gm-ch-g");
        // With both flags false, an empty legend span is still rendered.
        if (ReadsJournals)
        {
            legend.OpenComponent<LegendKey>(2);
            legend.AddComponentParameter(3, "Key", "j");
            legend.AddComponentParameter(4, "Label", "Journals");
            legend.CloseComponent();
        }
        if (ReadsNotes)
        {
            legend.OpenComponent<LegendKey>(5);
            legend.AddComponentParameter(6, "Key", "n");
            legend.AddComponentParameter(7, "Label", "Notes");
            legend.CloseComponent();
        }
        legend.CloseElement();
    }

    //  -------------  repaint

    protected override void OnInitialized() { Colours.Changed += Repaint; }

    public void Dispose()
    {
        // Without this, the service would keep calling Repaint on a component that has been
        // disposed.
        Colours.Changed -= Repaint;
    }

    /// <summary>
    /// Changed may be raised outside the renderer's context, so InvokeAsync moves StateHasChanged
    /// onto it. The returned task is discarded.
    /// </summary>
    private void Repaint() => _ = InvokeAsync(StateHasChanged);

    //  -------------  the rows

    private RenderFragment Section(string head, string middle, string right,
        IReadOnlyList<TeamRow> rows, EventCallback<TeamRow> open) => __b =>
    {
        __b.OpenElement(0, "div");
        __b.AddAttribute(1, "class", "sm-sec");

        __b.OpenElement(2, "div");
        __b.AddAttribute(3, "class", "gm-ch-hd sm-sec-h");
        // The column captions are visual only, because each segment carries its own aria-label for
        // screen readers.
        __b.AddAttribute(4, "aria-hidden", "true");
        __b.OpenElement(5, "span");
        __b.AddContent(6, head);
        __b.CloseElement();
        __b.OpenElement(7, "span");
        __b.AddContent(8, middle);
        __b.CloseElement();
        __b.OpenElement(9, "span");
        __b.AddContent(10, right);
        __b.CloseElement();
        __b.CloseElement();

        // An empty list shows this message, and the loop below then adds nothing.
        if (rows.Count == 0)
        {
            __b.AddMarkupContent(11, "<p class=\"gm-ch-e\">Nobody in this part of your teams.</p>");
        }

        // Every row reuses sequence numbers 12 to 47 and no key is set, so rows are matched by
        // position when re-rendering.
        foreach (var r in rows)
        {
            __b.OpenElement(12, "div");
            __b.AddAttribute(13, "class", "gm-ch-r");

            __b.OpenElement(14, "button");
            __b.AddAttribute(15, "class", "gm-ch-w");
            __b.AddAttribute(16, "type", "button");
            __b.AddAttribute(17, "title", r.Title);
            // The lambda captures the row from this iteration, so each button opens its own row.
            // The right-hand button invokes the same callback with the same row.
            __b.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => open.InvokeAsync(r)));
            __b.OpenElement(19, "span");
            __b.AddAttribute(20, "class", "gm-ch-nm");
            __b.AddContent(21, r.Name);
            __b.CloseElement();
            __b.OpenElement(22, "span");
            __b.AddAttribute(23, "class", "gm-ch-sb");
            __b.AddContent(24, r.Sub);
            __b.CloseElement();
            __b.CloseElement();

            __b.OpenElement(25, "span");
            __b.AddAttribute(26, "class", "gm-ch-t2");
            // A row with no segments shows "Nothing written" in place of the strip.
            if (r.Segments.Count == 0)
            {
                __b.AddMarkupContent(27, "<span class=\"gm-ch-none\">Nothing written</span>");
            }
            foreach (var s in r.Segments)
            {
                __b.OpenElement(28, "span");
                __b.AddAttribute(29, "class", "gm-ch-x sm-x");
                __b.AddAttribute(30, "data-k", s.Key);
                // The colour is looked up on every render, which is why a Changed event must
                // trigger Repaint.
                __b.AddAttribute(31, "data-c", Colours.Chosen(s.Key));
                // The cast sends the value through the object overload of AddAttribute, whatever
                // Width's type is.
                __b.AddAttribute(32, "data-w", (object)s.Width);
                __b.AddAttribute(33, "title", s.Title);
                __b.AddAttribute(34, "aria-label", r.Name + ": " + s.Title);
                // N0 gives a whole number with group separators, so 1234 becomes "1,234" under an
                // English culture.
                __b.AddContent(35, s.Number.ToString("N0"));
                __b.CloseElement();
            }
            __b.CloseElement();

            __b.OpenElement(36, "button");
            __b.AddAttribute(37, "class", "gm-ch-d");
            __b.AddAttribute(38, "type", "button");
            __b.AddAttribute(39, "title", r.Title);
            // A null value drops the attribute, so data-late and data-warn appear only when their
            // flag is true.
            __b.AddAttribute(40, "data-late", r.Late ? "1" : null);
            __b.AddAttribute(41, "data-warn", r.Warn ? "1" : null);
            __b.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => open.InvokeAsync(r)));
            __b.OpenElement(43, "span");
            __b.AddContent(44, r.Right);
            __b.CloseElement();
            // The second line under the right-hand value is written only when RightSub has text.
            if (!string.IsNullOrEmpty(r.RightSub))
            {
                __b.OpenElement(45, "span");
                __b.AddAttribute(46, "class", "gm-ch-sb");
                __b.AddContent(47, r.RightSub);
                __b.CloseElement();
            }
            __b.CloseElement();

            __b.CloseElement();
        }

        __b.CloseElement();
    };

}
