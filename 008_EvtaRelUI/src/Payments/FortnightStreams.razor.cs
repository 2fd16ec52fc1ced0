/*
 * Renders the direct-credits section from a dashboard DTO: a heading with a summary line, a
 * three-entry legend (waiting, on hold, paid), a column header, and one button per funding-stream
 * row. Rows and the summary both come from AdminDashboardFigures, which reads Data again on every
 * render. Each row has a stacked bar of status segments sized from their widths and coloured by
 * ChartColours. Clicking a row sends its route to OpenAsync, which uses the parent's OnOpen if one
 * is bound and otherwise navigates. The component subscribes to ChartColours.Changed on
 * initialization and unsubscribes on dispose, so colour changes repaint the bars.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI;
using EvtaRel.UI.Components;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Manager;

namespace EvtaRel.UI.Payments
{
    public class FortnightStreams : global::Microsoft.AspNetCore.Components.ComponentBase, IDisposable
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "ap-runs");
            __builder.AddAttribute(2, "aria-labelledby", "ap-runs-t");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "aph");
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "aphx");
            __builder.AddMarkupContent(7, "<h2 class=\"apt\" id=\"ap-runs-t\">Direct credits</h2>");
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "aps");
            // The summary text is worked out from Data each time the section renders.
            __builder.AddContent(10, AdminDashboardFigures.PaymentRunsSub(Data));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n        ");
            __builder.OpenElement(12, "span");
            __builder.AddAttribute(13, "class", "apg");
            __builder.OpenComponent<EvtaRel.UI.Manager.LegendKey>(14);
            __builder.AddComponentParameter(15, "Key", "pay");
            __builder.AddComponentParameter(16, "Label", "Waiting to be paid");
            __builder.AddComponentParameter(17, "SwatchClass", "apk");
            __builder.CloseComponent();
            __builder.AddMarkupContent(18, "\r\n            ");
            __builder.OpenComponent<EvtaRel.UI.Manager.LegendKey>(19);
            __builder.AddComponentParameter(20, "Key", "hold");
            __builder.AddComponentParameter(21, "Label", "On hold");
            __builder.AddComponentParameter(22, "SwatchClass", "apk");
            __builder.CloseComponent();
            __builder.AddMarkupContent(23, "\r\n            ");
            __builder.OpenComponent<EvtaRel.UI.Manager.LegendKey>(24);
            __builder.AddComponentParameter(25, "Key", "paid");
            __builder.AddComponentParameter(26, "Label", "Paid");
            __builder.AddComponentParameter(27, "SwatchClass", "apk");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(28, "\r\n    ");
            // The column header is aria-hidden, so screen readers announce each row's own text and
            // title rather than these column names.
            __builder.AddMarkupContent(29, "<div class=\"aphd\" aria-hidden=\"true\"><span>Funding stream</span><span>Claims this fortnight, by where they stand</span><span>Next step</span></div>\r\n    ");
            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "class", "apb");
            __builder.AddAttribute(32, "role", "list");
            // Rows are rebuilt from Data on every render, so a new Data parameter shows up without
            // any extra state.
            foreach (StreamRow row in AdminDashboardFigures.Streams(Data))
            {
                __builder.OpenElement(33, "button");
                __builder.AddAttribute(34, "type", "button");
                __builder.AddAttribute(35, "class", "apr");
                __builder.AddAttribute(36, "role", "listitem");
                __builder.AddAttribute(37, "title", row.Title);
                // The lambda captures the row variable of this iteration, so each button opens its
                // own row's route, not the last one's.
                __builder.AddAttribute(38, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenAsync(row.Route)));
                __builder.OpenElement(39, "span");
                __builder.AddAttribute(40, "class", "apw");
                __builder.OpenElement(41, "span");
                __builder.AddAttribute(42, "class", "apn");
                __builder.AddContent(43, row.Name);
                __builder.CloseElement();
                __builder.OpenElement(44, "span");
                __builder.AddAttribute(45, "class", "aps2");
                __builder.AddContent(46, row.Sub);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(47, "\r\n                ");
                __builder.OpenElement(48, "span");
                __builder.AddAttribute(49, "class", "apbar");
                foreach (StreamSegment segment in row.Segments)
                {
                    __builder.OpenElement(50, "span");
                    __builder.AddAttribute(51, "class", "apx");
                    __builder.AddAttribute(52, "data-k", segment.Key);
                    // The colour is looked up per segment key on each render, which is why the
                    // Changed subscription below triggers a repaint.
                    __builder.AddAttribute(53, "data-c", Colours.Chosen(segment.Key));
                    // Width is scaled by five to give a percentage; for example, a Width of 4
                    // gives "width:20%".
                    __builder.AddAttribute(54, "style", "width:" + (segment.Width * 5) + "%");
                    __builder.AddAttribute(55, "title", segment.Title);
                    // The count is shown as text inside the segment as well as in its title.
                    __builder.AddContent(56, segment.Count);
                    __builder.CloseElement();
                }
                // A row with no segments gets placeholder text inside its bar, so the bar never
                // renders empty.
                if (row.Segments.Count == 0)
                {
                    __builder.AddMarkupContent(57, "<span class=\"apnone\">No claims this fortnight</span>");
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(58, "\r\n                ");
                __builder.OpenElement(59, "span");
                __builder.AddAttribute(60, "class", "apw");
                __builder.OpenElement(61, "span");
                __builder.AddAttribute(62, "class", "apd");
                // Passing null leaves the attribute out entirely, so data-tone appears only on
                // rows marked as a risk.
                __builder.AddAttribute(63, "data-tone", row.Risk ? "risk" : null);
                __builder.AddContent(64, row.Next);
                __builder.CloseElement();
                __builder.OpenElement(65, "span");
                __builder.AddAttribute(66, "class", "aps2");
                __builder.AddContent(67, row.NextSub);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // This depends on the DTO's raw PaymentStreams count, not on how many rows Streams
            // produced, so the message can appear even when rows were rendered above it.
            if (Data.PaymentStreams.Count == 0)
            {
                __builder.AddMarkupContent(68, "<p class=\"ape\">No claims this fortnight, and no funded clients to claim for.</p>");
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// This fortnight, where they stand.
        /// </summary>
        [Parameter, EditorRequired]
        public AdminDashboardDto Data { get; set; } = default!;

        /// <summary>
        /// When a parent binds this, row clicks go to the parent instead of navigating.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnOpen { get; set; }

        [Inject] private ChartColours Colours { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;

        /// <summary>
        /// Subscribing here requires the unsubscribe in Dispose; without it, the colour service
        /// would keep calling Repaint on a discarded component.
        /// </summary>
        protected override void OnInitialized() => Colours.Changed += Repaint;
        public void Dispose() => Colours.Changed -= Repaint;

        /// <summary>
        /// Changed may be raised off the renderer's context, so the repaint goes through
        /// InvokeAsync. Its task is not awaited.
        /// </summary>
        private void Repaint() => InvokeAsync(StateHasChanged);

        /// <summary>
        /// Opens one stream's register: hands the route to the parent when it listens, otherwise navigates there.
        /// </summary>
        private Task OpenAsync(string route)
        {
            if (OnOpen.HasDelegate)
            {
                return OnOpen.InvokeAsync(route);
            }

            // With no parent listening, the route goes straight to NavigateTo as given.
            Nav.NavigateTo(route);
            return Task.CompletedTask;
        }
    }
}
