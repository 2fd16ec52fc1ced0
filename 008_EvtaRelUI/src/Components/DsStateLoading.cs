using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components
{
    /// <summary>
    ///     The loading state: a full-bleed progress bar in <c>over</c> mode, the logo trace-draw otherwise.
    ///     Consumed as a child of DsBox/DsCard so it inherits that surface's padding. The status is announced
    ///     to screen readers through a polite live region.
    /// </summary>
    /// <remarks>
    ///     In <c>Over</c> mode the logo trace disappears and only the bar remains.
    /// </remarks>
    public class DsStateLoading : ComponentBase
    {
        /// <summary>
        ///     skeleton (default) | spinner | over | block.
        ///     <para>
        ///         *over* renders the full-bleed bar; every other variant renders the logo trace.
        ///         *spinner* and *over* take no minimum height. *block* is sized by <see cref="Height" />
        ///         (at least 112px). *skeleton* is sized by <see cref="Height" /> when given, otherwise by
        ///         <see cref="Lines" />.
        ///     </para>
        /// </summary>
        [Parameter]
        public string Variant { get; set; } = "skeleton";

        /// <summary>Line count used to size the minimum height when no height is given (default 3).</summary>
        [Parameter]
        public int Lines { get; set; } = 3;

        /// <summary>
        ///     Optional minimum frame height (px, at least 112) for the skeleton/block variants. Ignored by
        ///     the spinner and over variants.
        /// </summary>
        [Parameter]
        public int? Height { get; set; }

        /// <summary>
        ///     Accessible status label (default "Loading") announced via sr-only text (aria-live="polite"),
        ///     e.g. "Loading trace". Trailing dots, ellipses and spaces are trimmed.
        /// </summary>
        [Parameter]
        public string? Label { get; set; }

        /// <summary>
        ///     Optional caption appended to the screen-reader status text.
        /// </summary>
        [Parameter]
        public string? Note { get; set; }

        /// <summary>
        /// Falls back to "Loading" for null, empty or whitespace labels. Trimming trailing dots and
        /// ellipses avoids a doubled stop when Note is appended as ". " + Note, e.g. "Loading
        /// trace…" with Note "step 2" reads "Loading trace. step 2".
        /// </summary>
        private string Text =>
            !string.IsNullOrWhiteSpace(Label)
                ? Label.TrimEnd('.', '…', ' ')
                : "Loading";

        private bool Over =>
            Variant == "over";

        /// <summary>
        /// Skeleton without Height sizes from Lines at 20px each minus 8, floored at 112px: 3 lines
        /// gives 52, so 112 wins; 7 lines gives 132px. Lines below 1 count as 1. Block, or skeleton
        /// with Height, uses Height but never less than 112, and block without Height gets exactly
        /// 112.
        /// </summary>
        private string? MinHeight =>
            Variant is "spinner" or "over"
                ? null
                : Variant != "block" && !Height.HasValue
                    ? $"min-height:{Math.Max(112, Math.Max(1, Lines) * 20 - 8)}px"
                    : $"min-height:{Math.Max(Height ?? 112, 112)}px";

        private const string BarMarkup =
            "<span class=\"ds-loading-bar\" aria-hidden=\"true\"></span>";

        private const string TraceMarkup =
            "<span class=\"ds-trace\" aria-hidden=\"true\"><span class=\"ds-trace-line\"></span>\r\n" +
            "            <span class=\"ds-trace-mark\"><span class=\"ds-trace-window\">" +
            "<svg class=\"ds-trace-logo\" viewBox=\"107 100 234 245\" preserveAspectRatio=\"none\">" +
            "<rect x=\"115\" y=\"185\" width=\"45\" height=\"160\" rx=\"8\" fill=\"currentColor\"></rect>\r\n" +
            "                        <circle cx=\"137.5\" cy=\"130\" r=\"30\" fill=\"currentColor\"></circle>\r\n" +
            "                        <rect x=\"195\" y=\"115\" width=\"45\" height=\"230\" rx=\"8\" fill=\"currentColor\"></rect>\r\n" +
            "                        <rect x=\"296\" y=\"115\" width=\"45\" height=\"230\" rx=\"8\" fill=\"currentColor\"></rect>\r\n" +
            "                        <polygon points=\"195,115 240,115 341,310 341,345 296,345 195,150\" fill=\"currentColor\"></polygon>" +
            "</svg></span></span></span>";

        private const string SlowMarkup =
            "<span class=\"ds-loading-slow\">This is taking longer than usual</span>";

        /// <summary>
        ///     Optional progress caption shown beside the indicator (hidden from screen readers).
        /// </summary>
        [Parameter]
        public string? Progress { get; set; }

        /// <summary>
        /// Sequence numbers are fixed per call site so Blazor's diff can match frames across
        /// renders; the two markup branches keep distinct numbers (5 and 6) because they emit
        /// different content.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", Over ? "ds-loading ds-loading-over" : "ds-loading");
            builder.AddAttribute(2, "role", "status");
            builder.AddAttribute(3, "aria-live", "polite");
            // A null style means Blazor omits the attribute, so spinner and over carry no inline
            // height.
            builder.AddAttribute(4, "style", MinHeight);

            if (Over)
                builder.AddMarkupContent(5, BarMarkup);
            else
                builder.AddMarkupContent(6, TraceMarkup);

            // The visible progress caption is aria-hidden so the live region only announces Text
            // and Note, not every progress change.
            if (!string.IsNullOrWhiteSpace(Progress))
            {
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "ds-loading-progress");
                builder.AddAttribute(9, "aria-hidden", "true");
                builder.AddContent(10, Progress);
                builder.CloseElement();
            }

            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "ds-sr");
            builder.AddContent(13, Text);
            // An empty Note adds nothing, so the announced text is just the label.
            builder.AddContent(14, string.IsNullOrEmpty(Note) ? string.Empty : ". " + Note);
            builder.CloseElement();

            // The slow-loading message is always rendered; whether it shows is left to the
            // stylesheet.
            builder.AddMarkupContent(15, "\r\n    ");
            builder.AddMarkupContent(16, SlowMarkup);
            builder.CloseElement();
        }
    }
}
