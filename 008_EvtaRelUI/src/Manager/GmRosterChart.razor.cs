/*
 * Draws one card listing support managers as bars, each split into clickable segments by where
 * their clients' work stands, with the longest-outstanding deadline at the end of the row. The
 * card head carries a legend built from GmDashboardFigures.ChartKeys. The body shows exactly one
 * of three states, checked in this order: the Failure fragment, the Loading state, or the bar
 * rows. Bars, segments and deadline cells don't act on their own; clicks are passed to the parent
 * through OnBar or OnSegment. Segment colour keys come from the injected ChartColours, so the
 * component subscribes to its Changed event in OnInitialized and unsubscribes in Dispose to
 * repaint when the chosen colours change.
 */
using System;
using System.Collections.Generic;
using Raldalio.Core.StaffReviews;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Manager
{
    /// <summary>
    /// <b>Support managers and what they have open.</b> One bar a support manager. Each bar is
    /// <i>their</i> clients, sliced by where that work stands, with the longest-outstanding
    /// deadline beside it.
    /// </summary>
    public class GmRosterChart : ComponentBase, IDisposable
    {
        /// <summary>
        /// THE BOX. On its own this is a <c>&lt;section&gt;</c> with a heading; when hosted in a
        /// dashboard area the heading is left out and the section carries an aria label instead.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Blazor leaves out an attribute whose value is null, so exactly one of
            // aria-labelledby and aria-label is written, chosen by Hosted.
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "gm-ch");
            __builder.AddAttribute(2, "aria-labelledby", Hosted ? null : "gm-ch-title");
            __builder.AddAttribute(3, "aria-label", Hosted ? "Support managers" : null);
            __builder.OpenComponent<EvtaRel.UI.Components.DsCardHead>(4);
            // Only the title is dropped when hosted; the Id, hint, legend and rule are still
            // passed to the card head.
            __builder.AddComponentParameter(5, "Title", (object)(Hosted ? null : "Support managers"));
            __builder.AddComponentParameter(6, "Id", (object)"gm-ch-title");
            __builder.AddComponentParameter(7, "Size", (object)"body");
            __builder.AddComponentParameter(8, "Hint", (object)"Most overdue first · a bar opens that support manager's clients");
            __builder.AddComponentParameter(9, "Rule", (object)true);
            __builder.AddComponentParameter(10, "Class", (object)"gm-ch-h");
            __builder.AddComponentParameter(11, "Actions", (RenderFragment)((__builder2) => {
                __builder2.OpenElement(12, "span");
                __builder2.AddAttribute(13, "class", "gm-ch-g");
                // Adds one LegendKey for each (key, label) pair, in the order ChartKeys yields
                // them.
                foreach (var (key, label) in GmDashboardFigures.ChartKeys) { __builder2.OpenComponent<LegendKey>(14); __builder2.AddComponentParameter(15, "Key", (object)(key)); __builder2.AddComponentParameter(16, "Label", (object)(label)); __builder2.CloseComponent(); }
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
            // Failure is checked first, so a non-null fragment replaces both the loading state and
            // the bars, even when Bars has entries.
            RenderFragment failure = Failure;
            if (failure is not null)
            {
                __builder.OpenElement(17, "div");
                __builder.AddAttribute(18, "class", "gm-ch-b");
                __builder.AddContent(19, failure);
                __builder.CloseElement();
            }
            else
            {
                // Loading is only looked at when there is no failure. A null title falls back to
                // "Loading…", and the note span is added only for a non-empty note.
                var loading = Loading;
                if (loading is not null)
                {
                    __builder.OpenElement(20, "div");
                    __builder.AddAttribute(21, "class", "gm-ch-b");
                    // A polite live region lets screen readers announce the loading text when it
                    // appears, without interrupting other speech.
                    __builder.AddAttribute(22, "aria-live", "polite");
                    __builder.OpenElement(23, "p");
                    __builder.AddAttribute(24, "class", "gm-ch-e");
                    __builder.OpenElement(25, "span");
                    __builder.AddAttribute(26, "class", "gm-ch-lt");
                    __builder.AddContent(27, loading.Title ?? "Loading…");
                    __builder.CloseElement();
                    if (!string.IsNullOrEmpty(loading.Note))
                    {
                        __builder.OpenElement(28, "span");
                        __builder.AddContent(29, loading.Note);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    // The column headings are aria-hidden. Each row's buttons carry their own
                    // titles and labels, so assistive technology does not lose information.
                    __builder.AddMarkupContent(30, "<div class=\"gm-ch-hd\" aria-hidden=\"true\"><span>Support manager</span>\r\n            <span>Clients, by where the work stands</span>\r\n            <span>Longest past deadline</span></div>");
                    __builder.OpenElement(31, "div");
                    __builder.AddAttribute(32, "class", "gm-ch-b");
                    // An empty list still draws the headings above, with this message in place of
                    // rows.
                    if (Bars.Count == 0)
                    {
                        __builder.OpenElement(33, "p");
                        __builder.AddAttribute(34, "class", "gm-ch-e");
                        __builder.AddContent(35, "No support managers in this scope. Narrow or widen the team scope above.");
                        __builder.CloseElement();
                    }
                    else
                    {
                        foreach (var bar in Bars)
                        {
                            __builder.OpenElement(36, "div");
                            __builder.AddAttribute(37, "class", "gm-ch-r");
                            // data-on is "1" only on the row whose Key equals SelectedKey; for
                            // every other row the null value removes the attribute.
                            __builder.AddAttribute(38, "data-on", (object)(bar.Key == SelectedKey ? "1" : null));
                            __builder.OpenElement(39, "button");
                            __builder.AddAttribute(40, "class", "gm-ch-w");
                            __builder.AddAttribute(41, "type", "button");
                            __builder.AddAttribute(42, "title", bar.Title);
                            // Each foreach iteration has its own bar variable, so each row's
                            // lambda raises OnBar with that row's bar and not the last one.
                            __builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBar.InvokeAsync(bar)));
                            __builder.OpenElement(44, "span");
                            __builder.AddAttribute(45, "class", "gm-ch-nm");
                            __builder.AddContent(46, bar.SupportManager);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(47, "\r\n                            ");
                            __builder.OpenElement(48, "span");
                            __builder.AddAttribute(49, "class", "gm-ch-sb");
                            __builder.AddContent(50, bar.Sub);
                            __builder.CloseElement();
                            __builder.CloseElement();
                            __builder.AddMarkupContent(51, "\r\n\r\n                        ");
                            __builder.OpenElement(52, "span");
                            __builder.AddAttribute(53, "class", "gm-ch-t2");
                            // With no segments, the track shows a "Nothing outstanding" note
                            // instead of staying blank.
                            if (bar.Segments.Count == 0)
                            {
                                __builder.OpenElement(54, "span");
                                __builder.AddAttribute(55, "class", "gm-ch-none");
                                __builder.AddContent(56, "Nothing outstanding");
                                __builder.CloseElement();
                            }
                            else
                            {
                                foreach (var segment in bar.Segments)
                                {
                                    __builder.OpenElement(57, "button");
                                    __builder.AddAttribute(58, "class", "gm-ch-x");
                                    __builder.AddAttribute(59, "type", "button");
                                    __builder.AddAttribute(60, "data-k", segment.Key);
                                    // The colour key comes from the ChartColours service on every
                                    // render. This is why a colour change only needs a repaint to
                                    // take effect.
                                    __builder.AddAttribute(61, "data-c", Colours.Chosen(segment.Key));
                                    // segment.Width is written as it stands, with no formatting.
                                    __builder.AddAttribute(62, "data-w", (object)segment.Width);
                                    __builder.AddAttribute(63, "title", segment.Title);
                                    // Putting the manager's name first keeps each segment's spoken
                                    // label unique across rows that share the same stages.
                                    __builder.AddAttribute(64, "aria-label", bar.SupportManager + ": " + segment.Title);
                                    // Raises OnSegment with the (Bar, Segment) tuple, so the
                                    // handler knows both the manager and the stage.
                                    __builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSegment.InvokeAsync((bar, segment))));
                                    // N0 groups thousands using the current culture with no
                                    // decimals, so 1234 shows as "1,234" under en-US.
                                    __builder.AddContent(66, segment.Number.ToString("N0"));
                                    __builder.CloseElement();
                                }
                            }
                            __builder.CloseElement();
                            __builder.AddMarkupContent(67, "\r\n\r\n                        ");
                            // The deadline cell is a second button that raises the same OnBar as
                            // the name button, so either one opens the manager's clients.
                            __builder.OpenElement(68, "button");
                            __builder.AddAttribute(69, "class", "gm-ch-d");
                            __builder.AddAttribute(70, "type", "button");
                            __builder.AddAttribute(71, "title", bar.Title);
                            // data-late and data-none are each present, as "1", only when their
                            // flag is true.
                            __builder.AddAttribute(72, "data-late", (object)(bar.Late ? "1" : null));
                            __builder.AddAttribute(73, "data-none", (object)(bar.NoneOverdue ? "1" : null));
                            __builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBar.InvokeAsync(bar)));
                            __builder.OpenElement(75, "span");
                            __builder.AddContent(76, bar.Oldest);
                            __builder.CloseElement();
                            // The client line is added only when OldestClient has text.
                            if (!string.IsNullOrEmpty(bar.OldestClient))
                            {
                                __builder.OpenElement(77, "span");
                                __builder.AddAttribute(78, "class", "gm-ch-sb");
                                __builder.AddContent(79, bar.OldestClient);
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                    }
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
        /// <summary>
        /// Comes from an ancestor CascadingValue named DashAreaHosted; with no such ancestor it
        /// stays false and the card shows its own heading.
        /// </summary>
        [CascadingParameter(Name = "DashAreaHosted")]
        public bool Hosted { get; set; }

        /// <summary>
        /// Defaults to an empty array, so without a value the empty-scope message shows.
        /// </summary>
        [Parameter, EditorRequired]
        public IReadOnlyList<GmChartBar> Bars { get; set; } = Array.Empty<GmChartBar>();

        /// <summary>
        /// Compared with each bar's Key to mark one row as selected.
        /// </summary>
        [Parameter]
        public string? SelectedKey { get; set; }

        /// <summary>Tapping a bar's own chrome opens that support manager's clients.</summary>
        [Parameter]
        public EventCallback<GmChartBar> OnBar { get; set; }

        /// <summary>Tapping a segment opens that support manager's clients <i>in that stage</i>.</summary>
        [Parameter]
        public EventCallback<(GmChartBar Bar, GmChartSegment Segment)> OnSegment { get; set; }

        /// <summary>
        /// When non-null and there is no Failure, the loading state replaces the bars.
        /// </summary>
        [Parameter]
        public GridLoading? Loading { get; set; }

        /// <summary>
        /// When non-null, this fragment is the whole body of the card.
        /// </summary>
        [Parameter]
        public RenderFragment? Failure { get; set; }

        // ── The colours ────────────────
        //
        // The keys in markup (data-c) come from ChartColours.Chosen; when the chosen colours change,
        // the chart repaints.
        protected override void OnInitialized() => Colours.Changed += Repaint;
        /// <summary>
        /// Removes the same handler that OnInitialized added, so the colours service does not keep
        /// calling a component that has been removed.
        /// </summary>
        public void Dispose() => Colours.Changed -= Repaint;

        // The colour change can arrive outside the render loop, so the repaint goes through InvokeAsync.
        private void Repaint() => InvokeAsync(StateHasChanged);

        /// <summary>
        /// Filled by dependency injection before OnInitialized runs, which is why the subscription
        /// there can use it.
        /// </summary>
        [Inject] private ChartColours Colours { get; set; } = null!;
    }
}
