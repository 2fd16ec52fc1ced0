/*
 * Renders one crash report as a detail pane by building the render tree by hand: a head row with
 * back, copy and optional review buttons, then a body of facts, the person's note, the captured
 * log and a fixed section on what is not captured. Every value is read from the Report parameter
 * on each render, with derived text coming from FailureRules, NzClock and FaultCopy. Copying
 * writes FaultCopy.Report(Report, ShowProvider) to the browser clipboard through JS interop and
 * raises a _copied flag that swaps the button label and the live status text for 1.5 seconds. The
 * back and review actions go to the parent through callbacks, and the parent also supplies the
 * Reviewing and CanReview flags.
 */
using Raldalio.Application.DTOs.Management;
using Raldalio.Core;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Platform;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Platform;

/// <summary>
/// One failure record, full width: context, the report verbatim, then what is not
/// captured yet. Every value that can matter to a repro carries a copy control.
/// </summary>
public class FailureRecord : ComponentBase
{
    /// <summary>
    /// Required: the render reads Report.Reviewed, Report.Id and other members with no null check,
    /// so a null Report throws a NullReferenceException on first render.
    /// </summary>
    [Parameter, EditorRequired]
    public CrashReportDto Report { get; set; } = null!;

    /// <summary>
    /// Controls two things at once: whether the Provider row renders, and what FaultCopy.Report
    /// includes, so it changes both the copied text and the size shown in the copy button's title.
    /// </summary>
    [Parameter] public bool ShowProvider { get; set; }
    /// <summary>
    /// Defaults to true; the review button renders only when this is true and the report is not
    /// already reviewed.
    /// </summary>
    [Parameter] public bool CanReview { get; set; } = true;
    /// <summary>
    /// Never set by this component; the parent raises it while its OnReview handler runs, which
    /// disables the button and shows "Marking…".
    /// </summary>
    [Parameter] public bool Reviewing { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>
    /// Receives the current Report; this component does not set Reviewed itself, so the button
    /// disappears only once the parent passes back a reviewed report.
    /// </summary>
    [Parameter] public EventCallback<CrashReportDto> OnReview { get; set; }
    [Parameter] public string BackLabel { get; set; } = "All failures";

    [Inject] private IJSRuntime Js { get; set; } = null!;
    /// <summary>
    /// True only during the 1.5-second window after a successful clipboard write; it drives both
    /// the button label and the screen-reader status text.
    /// </summary>
    private bool _copied;

    /// <summary>
    /// Builds the whole report text on each read just to measure it: UTF-8 byte count divided by
    /// 1024, shown to one decimal, so 3,584 bytes reads as 3.5 KB. It is read once per render.
    /// </summary>
    private string CopyTitle
    {
        get
        {
            var text = FaultCopy.Report(Report, ShowProvider);
            var kb = System.Text.Encoding.UTF8.GetByteCount(text) / 1024d;
            return $"Copy the report — its facts, what they typed, the exception and the full report — as plain text · {kb:0.0} KB";
        }
    }

    private async Task CopyAsync()
    {
        // Any failure of the JS call, such as a refused clipboard permission, ends the method
        // before the flag is set, so the label stays "Copy report".
        try { await Js.InvokeVoidAsync("navigator.clipboard.writeText", FaultCopy.Report(Report, ShowProvider)); }
        catch { return; }
        _copied = true;
        // Explicit render, because the automatic renders come when the handler first yields
        // (before _copied is set) and when it finishes (after it is cleared), so "Copied" would
        // never show without it.
        StateHasChanged();
        await Task.Delay(1500);
        // Clears the flag after the delay; the second StateHasChanged puts the label back at once.
        _copied = false;
        StateHasChanged();
    }

    /// <summary>
    /// Each call site has its own constant sequence number, which Blazor's diff uses to match
    /// frames between renders; conditional blocks keep their numbers even when skipped, so new
    /// content needs fresh numbers, kept in source order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "adm-rec");

        // Head: back, copy, and the review action.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "adm-rec-head");

        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "tm-btn");
        // Forwards the click straight to OnBack; with no handler bound the click does nothing.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        builder.AddMarkupContent(8, "← ");
        builder.AddContent(9, BackLabel);
        builder.CloseElement();

        // Literal whitespace and the spacer span sit between inline buttons and affect their
        // spacing.
        builder.AddMarkupContent(10, "\r\n        <span class=\"tm-gap\"></span>\r\n        ");

        var copyTitle = CopyTitle;
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "class", "tm-btn");
        // The same string serves as tooltip and accessible name, so both include the live size in
        // KB.
        builder.AddAttribute(14, "title", copyTitle);
        builder.AddAttribute(15, "aria-label", copyTitle);
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
        builder.AddContent(17, _copied ? "Copied" : "Copy report");
        builder.CloseElement();

        builder.AddMarkupContent(18, "\r\n        ");

        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "fq-sr");
        // role="status" with aria-live="polite" makes screen readers announce "Report copied" when
        // the text appears; it is empty the rest of the time.
        builder.AddAttribute(21, "role", "status");
        builder.AddAttribute(22, "aria-live", "polite");
        builder.AddContent(23, _copied ? "Report copied" : "");
        builder.CloseElement();

        if (!Report.Reviewed && CanReview)
        {
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "type", "button");
            builder.AddAttribute(26, "class", "tm-btn");
            builder.AddAttribute(27, "disabled", Reviewing);
            // The lambda reads Report when clicked, so the parent gets whatever report is bound at
            // that moment.
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnReview.InvokeAsync(Report)));
            builder.AddContent(29, Reviewing ? "Marking…" : "Mark reviewed");
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.AddMarkupContent(30, "\r\n\r\n    ");

        // Body: facts, what they typed, the report, what is missing.
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "adm-rec-body");

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "adm-sec");

        builder.OpenComponent<DsCardHead>(35);
        // ?? only catches null, so an empty ExceptionType gives an empty title, while the copy
        // glyph below is skipped for both null and empty.
        builder.AddComponentParameter(36, "Title", Report.ExceptionType ?? "Diagnostic report");
        builder.AddComponentParameter(37, "Size", "body");
        builder.AddComponentParameter(38, "Level", 3);
        builder.AddComponentParameter(39, "WrapTitle", true);
        builder.AddComponentParameter(40, "Class", "fq-sel ds-copy-host");
        // The child fragment has its own builder; its sequence numbers 42 to 44 are scoped to that
        // fragment.
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(head =>
        {
            var exceptionType = Report.ExceptionType;
            if (!string.IsNullOrEmpty(exceptionType))
            {
                head.OpenComponent<DsCopyGlyph>(42);
                head.AddComponentParameter(43, "Value", exceptionType);
                head.AddComponentParameter(44, "Title", "Copy the exception type");
                head.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(45, "\r\n            ");

        builder.OpenComponent<DsRecordId>(46);
        builder.AddComponentParameter(47, "Kind", "Crash report");
        builder.AddComponentParameter(48, "Id", (object)Report.Id);
        builder.CloseComponent();

        var message = Report.ExceptionMessage;
        // The message row and its copy glyph render only for a non-empty message.
        if (!string.IsNullOrEmpty(message))
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "fq-msg-row ds-copy-host");
            builder.OpenElement(51, "p");
            builder.AddAttribute(52, "class", "fq-msg");
            builder.AddContent(53, message);
            builder.CloseElement();
            builder.AddMarkupContent(54, "\r\n                    ");
            builder.OpenComponent<DsCopyGlyph>(55);
            builder.AddComponentParameter(56, "Value", message);
            builder.AddComponentParameter(57, "Title", "Copy the message");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "adm-fields");

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "adm-field ds-copy-host");
        builder.AddMarkupContent(62, "<span class=\"adm-field-k\">Reference</span>");
        builder.OpenElement(63, "span");
        builder.AddAttribute(64, "class", "adm-field-v fq-sel");
        builder.AddAttribute(65, "data-mono", "1");
        // A null reference shows an explanatory placeholder, but the copy glyph below needs a
        // non-empty value, so the placeholder text is never offered for copying.
        builder.AddContent(66, Report.Reference ?? "None — this client does not generate one");
        builder.CloseElement();
        var reference = Report.Reference;
        if (!string.IsNullOrEmpty(reference))
        {
            builder.OpenComponent<DsCopyGlyph>(67);
            builder.AddComponentParameter(68, "Value", reference);
            builder.AddComponentParameter(69, "Title", "Copy the reference");
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Tenant name appears only when ShowProvider is set, with a dash when the report has none.
        if (ShowProvider)
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "adm-field");
            builder.AddMarkupContent(72, "<span class=\"adm-field-k\">Provider</span>");
            builder.OpenElement(73, "span");
            builder.AddAttribute(74, "class", "adm-field-v");
            builder.AddContent(75, Report.TenantName ?? "—");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "adm-field");
        builder.AddMarkupContent(78, "<span class=\"adm-field-k\">Who hit it</span>");
        builder.OpenElement(79, "span");
        builder.AddAttribute(80, "class", "adm-field-v");
        // Who, Area, Version, Seen and Review texts all come from FailureRules helpers that take
        // the whole report.
        builder.AddContent(81, FailureRules.Who(Report));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(82, "\r\n                ");

        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "adm-field");
        builder.AddMarkupContent(85, "<span class=\"adm-field-k\">When</span>");
        builder.OpenElement(86, "span");
        builder.AddAttribute(87, "class", "adm-field-v");
        // The stored Date is converted by NzClock.ToNz and formatted with NzCulture.Nz: day
        // without a leading zero, abbreviated month, 12-hour time, and the AM/PM designator right
        // after the seconds with no space.
        builder.AddContent(88, NzClock.ToNz(Report.Date).ToString("d MMM yyyy, h:mm:sstt", NzCulture.Nz));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(89, "\r\n                ");

        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "adm-field");
        builder.AddMarkupContent(92, "<span class=\"adm-field-k\">Where in the app</span>");
        builder.OpenElement(93, "span");
        builder.AddAttribute(94, "class", "adm-field-v");
        builder.AddContent(95, FailureRules.Area(Report));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(96, "\r\n                ");

        builder.OpenElement(97, "div");
        builder.AddAttribute(98, "class", "adm-field");
        builder.AddMarkupContent(99, "<span class=\"adm-field-k\">Context</span>");
        builder.OpenElement(100, "span");
        builder.AddAttribute(101, "class", "adm-field-v");
        builder.AddContent(102, Report.Context ?? "—");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(103, "\r\n                ");

        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "adm-field");
        builder.AddMarkupContent(106, "<span class=\"adm-field-k\">Kind</span>");
        builder.OpenElement(107, "span");
        builder.AddAttribute(108, "class", "adm-field-v");
        // Severity is shown as stored, under the label "Kind".
        builder.AddContent(109, Report.Severity);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(110, "\r\n                ");

        builder.OpenElement(111, "div");
        builder.AddAttribute(112, "class", "adm-field");
        builder.AddMarkupContent(113, "<span class=\"adm-field-k\">Version</span>");
        builder.OpenElement(114, "span");
        builder.AddAttribute(115, "class", "adm-field-v");
        builder.AddContent(116, FailureRules.Version(Report));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(117, "\r\n                ");

        builder.OpenElement(118, "div");
        builder.AddAttribute(119, "class", "adm-field");
        builder.AddMarkupContent(120, "<span class=\"adm-field-k\">Source</span>");
        builder.OpenElement(121, "span");
        builder.AddAttribute(122, "class", "adm-field-v");
        builder.AddContent(123, Report.Source);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(124, "\r\n\r\n            ");

        // Two caption lines follow the field grid, still inside the first section.
        builder.OpenElement(125, "span");
        builder.AddAttribute(126, "class", "adm-cap");
        builder.AddContent(127, FailureRules.Seen(Report));
        builder.CloseElement();

        builder.AddMarkupContent(128, "\r\n            ");

        builder.OpenElement(129, "span");
        builder.AddAttribute(130, "class", "adm-cap");
        builder.AddContent(131, FailureRules.Review(Report));
        builder.CloseElement();

        builder.CloseElement();

        var personNote = Report.PersonNote;
        // The note section renders only for a non-empty note, shown verbatim in its own paragraph.
        if (!string.IsNullOrEmpty(personNote))
        {
            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "adm-sec");
            builder.OpenComponent<DsCardHead>(134);
            builder.AddComponentParameter(135, "Title", "What they were doing");
            builder.AddComponentParameter(136, "Size", "body");
            builder.AddComponentParameter(137, "Level", 3);
            builder.CloseComponent();
            builder.AddMarkupContent(138, "\r\n                ");
            builder.OpenElement(139, "p");
            builder.AddAttribute(140, "class", "fq-verbatim");
            builder.AddContent(141, personNote);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(142, "div");
        builder.AddAttribute(143, "class", "adm-sec");
        builder.OpenComponent<DsCardHead>(144);
        builder.AddComponentParameter(145, "Title", "The report");
        builder.AddComponentParameter(146, "Size", "body");
        builder.AddComponentParameter(147, "Level", 3);
        builder.CloseComponent();
        builder.AddMarkupContent(148, "\r\n            ");
        builder.OpenElement(149, "pre");
        builder.AddAttribute(150, "class", "fq-log");
        // Only null gets the "(nothing was captured)" placeholder; an empty string renders an
        // empty pre block.
        builder.AddContent(151, Report.LogContent ?? "(nothing was captured)");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(152, "\r\n\r\n        ");

        builder.OpenElement(153, "div");
        builder.AddAttribute(154, "class", "adm-sec");
        builder.OpenComponent<DsCardHead>(155);
        builder.AddComponentParameter(156, "Title", "Not here yet");
        builder.AddComponentParameter(157, "Size", "body");
        builder.AddComponentParameter(158, "Level", 3);
        builder.CloseComponent();
        builder.AddMarkupContent(159, "\r\n            ");
        // Only fixed text goes through AddMarkupContent, which inserts raw HTML and must stay
        // well-formed; report values go through AddContent, which encodes them.
        builder.AddMarkupContent(160, "<span class=\"adm-cap\"><b>The session trail</b> — the last twelve screens before the fault. The data has been\r\n                collected write-only since it shipped: three POST endpoints, no GET anywhere. It also\r\n                needs the impersonation question settled first, or a platform admin's actions get\r\n                attributed to the person being viewed.\r\n            </span>\r\n            ");
        builder.AddMarkupContent(161, "<span class=\"adm-cap\"><b>The other reports of this fault</b> — this pane describes ONE report. Issues groups\r\n                identical faults and counts them, first seen, people and versions, but the record does\r\n                not link to its issue yet.\r\n            </span>");
        builder.CloseElement();

        // Closes the body; the final CloseElement closes the root, and the closes must mirror the
        // opens in order.
        builder.CloseElement();

        builder.CloseElement();
    }
}
