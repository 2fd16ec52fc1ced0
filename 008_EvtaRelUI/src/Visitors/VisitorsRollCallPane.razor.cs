/*
 * Renders a roll call for the office chosen in an office strip: a desk bar with the head count and
 * a print button, then a sheet with the tenant name, a title, the read time, counts and a
 * checklist table. Rows filters and orders OnSite through VisitorsCentreRules for the office
 * OfficeKey names, and it is recomputed on every access. The strip reports office changes through
 * OfficeKeyChanged, and a new key takes effect only when the parent passes it back. Printing hands
 * the captured sheet element to a JavaScript module that is imported on first use and finished on
 * disposal.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Visitors;
using Raldalio.Client.Visitors;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Visitors;

/// <summary>
/// The Visitors Centre roll call: everyone signed in at one office, or at all of them, as a checklist
/// sheet drawn in the client.
///
/// It carries Rows.Count under On site, says who needs help to leave and whether a name is a visitor
/// or staff, and the print puts every one of those marks on paper. On paper the strip names the
/// client's own entity. The office picker sets the office, so what is on the screen is what comes
/// off the printer.
/// </summary>
public class VisitorsRollCallPane : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Supplies TenantName for the sheet's header.
    /// </summary>
    [Inject] private AuthFlow Auth { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>
    /// Everyone signed in across all offices; Rows narrows this to the chosen office.
    /// </summary>
    [Parameter][EditorRequired] public List<VisitorLogEntryDto> OnSite { get; set; } = [];
    [Parameter][EditorRequired] public List<VisitorOfficeDto> Offices { get; set; } = [];
    /// <summary>
    /// Resolved by VisitorsCentreRules.OfficeOf; a null result there means every office, which also
    /// adds the Office column.
    /// </summary>
    [Parameter] public string OfficeKey { get; set; } = "all";
    [Parameter] public EventCallback<string> OfficeKeyChanged { get; set; }
    /// <summary>
    /// The read moment shown in the desk bar, in the sheet's read line and in the printed footer.
    /// </summary>
    [Parameter] public DateTime ReadAt { get; set; }

    /// <summary>
    /// Filled by the capture on the article after a render, then passed to the print call; the
    /// print button appears in that same render.
    /// </summary>
    private ElementReference _sheet;
    /// <summary>
    /// Imported by the first print and kept for later prints and for disposal.
    /// </summary>
    private IJSObjectReference? _module;

    /// <summary>
    /// A computed property, so each use in a render runs RollCallOrder again; within one render
    /// every use sees the same parameters, so the counts and the table agree.
    /// </summary>
    private IReadOnlyList<VisitorLogEntryDto> Rows
        => VisitorsCentreRules.RollCallOrder(OnSite, VisitorsCentreRules.OfficeOf(OfficeKey));

    private string OfficeName
    {
        get
        {
            // A key that resolves to no office, or to an id missing from Offices, reads as All
            // offices in both cases.
            var id = VisitorsCentreRules.OfficeOf(OfficeKey);
            var office = id is null ? null : Offices.FirstOrDefault(o => o.Id == id);
            return office is null ? "All offices" : office.Name;
        }
    }

    /// <summary>
    /// Converts the UTC read time with NzClock before formatting; the invariant culture gives
    /// English day and month names, a day with no leading zero and a four-digit year, and the time
    /// from VisitorsCentreRules.Time follows.
    /// </summary>
    private string ReadLine
        => "As signed in at " +
           Raldalio.Core.Time.NzClock.FromUtc(ReadAt).ToString("dddd d MMMM yyyy", CultureInfo.InvariantCulture) +
           ", " + VisitorsCentreRules.Time(ReadAt);

    /// <summary>
    /// Passed to the print call as footer text.
    /// </summary>
    private string FooterLeft => $"Roll call · {OfficeName} · {VisitorsCentreRules.Time(ReadAt)}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<VisitorsOfficeStrip>(0);
        builder.AddComponentParameter(1, "OnSite", OnSite);
        builder.AddComponentParameter(2, "Offices", Offices);
        builder.AddComponentParameter(3, "Value", OfficeKey);
        // Wraps the parent's callback so the strip's change goes straight up; this component never
        // sets OfficeKey itself.
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create(this, OfficeKeyChanged));
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "vi-desk");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "vi-deskbar");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "vi-deskbar-t");
        // N0 groups digits by the current culture and drops decimals, so 1234 shows as 1,234.
        builder.AddContent(11, Rows.Count.ToString("N0"));
        builder.AddContent(12, " on the roll call · read at ");
        builder.AddContent(13, VisitorsCentreRules.Time(ReadAt));
        builder.CloseElement();
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "type", "button");
        builder.AddAttribute(16, "class", "pctl");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
        builder.AddContent(18, "Print the roll call");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "article");
        builder.AddAttribute(20, "class", "pexp-sheet");
        builder.AddAttribute(21, "aria-label", "Roll call, " + OfficeName);
        builder.AddElementReferenceCapture(22, element => _sheet = element);

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "hd");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "hdt");
        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "class", "org");
        // An empty or null tenant name falls back to a fixed name.
        builder.AddContent(29, string.IsNullOrEmpty(Auth.TenantName) ? "Raldalio" : Auth.TenantName);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(30, "h1");
        builder.AddContent(31, "Roll call · ");
        builder.AddContent(32, OfficeName);
        builder.CloseElement();

        builder.OpenElement(33, "p");
        builder.AddAttribute(34, "class", "forw");
        builder.AddContent(35, ReadLine);
        builder.CloseElement();

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "strip");
        builder.OpenElement(38, "span");
        builder.AddMarkupContent(39, "<b>On site</b> ");
        builder.AddContent(40, Rows.Count.ToString("N0"));
        builder.CloseElement();
        builder.OpenElement(41, "span");
        builder.AddMarkupContent(42, "<b>Need help to leave</b> ");
        // Help to leave is counted on its own; Visitors plus Staff always equals On site, because
        // IsStaff puts each row in exactly one of the two.
        builder.AddContent(43, Rows.Count(r => r.NeedsAssistance).ToString("N0"));
        builder.CloseElement();
        builder.OpenElement(44, "span");
        builder.AddMarkupContent(45, "<b>Visitors</b> ");
        builder.AddContent(46, Rows.Count(r => !r.IsStaff).ToString("N0"));
        builder.CloseElement();
        builder.OpenElement(47, "span");
        builder.AddMarkupContent(48, "<b>Staff</b> ");
        builder.AddContent(49, Rows.Count(r => r.IsStaff).ToString("N0"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Decided once, so the header and every row add or omit the Office cell together and the
        // columns stay aligned.
        var allOffices = VisitorsCentreRules.OfficeOf(OfficeKey) is null;

        if (Rows.Count == 0)
        {
            builder.OpenElement(50, "p");
            builder.AddAttribute(51, "class", "rexp-meta");
            builder.AddContent(52, "Nobody is signed in");
            // The words "at this office" are added only when a single office is chosen.
            builder.AddContent(53, allOffices ? "" : " at this office");
            builder.AddContent(54, ".");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(55, "table");
            builder.AddAttribute(56, "class", "rexp-tb");
            builder.OpenElement(57, "thead");
            builder.OpenElement(58, "tr");
            builder.AddMarkupContent(59, "<th scope=\"col\">Accounted for</th>");
            builder.AddMarkupContent(60, "<th scope=\"col\">Name</th>");
            builder.AddMarkupContent(61, "<th scope=\"col\">Help to leave</th>");
            builder.AddMarkupContent(62, "<th scope=\"col\">Visitor or staff</th>");
            builder.AddMarkupContent(63, "<th scope=\"col\">Here to see</th>");
            builder.AddMarkupContent(64, "<th scope=\"col\">Mobile</th>");
            if (allOffices)
                builder.AddMarkupContent(65, "<th scope=\"col\">Office</th>");
            builder.AddMarkupContent(66, "<th scope=\"col\">Signed in</th>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(67, "tbody");
            foreach (var entry in Rows)
            {
                builder.OpenElement(68, "tr");
                // A null value makes Blazor leave the attribute out, so only rows that need help
                // carry data-strong.
                builder.AddAttribute(69, "data-strong", entry.NeedsAssistance ? "1" : null);
                // An empty box for ticking by hand; it is hidden from screen readers because it
                // holds no text.
                builder.AddMarkupContent(70, "<td><span class=\"vi-tick\" aria-hidden=\"true\"></span></td>");

                builder.OpenElement(71, "td");
                builder.AddContent(72, entry.FullName);
                // Company follows the name after a middle dot only when it is present.
                builder.AddContent(73, string.IsNullOrEmpty(entry.Company) ? "" : " · " + entry.Company);
                builder.CloseElement();

                builder.OpenElement(74, "td");
                builder.AddContent(75, entry.NeedsAssistance ? "Needs help" : "");
                builder.CloseElement();

                builder.OpenElement(76, "td");
                builder.AddContent(77, VisitorsCentreRules.Who(entry));
                builder.CloseElement();

                builder.OpenElement(78, "td");
                // Staff rows leave the host blank; visitor rows show whom the visitor came to see.
                builder.AddContent(79, entry.IsStaff ? "" : entry.HostName);
                builder.CloseElement();

                builder.OpenElement(80, "td");
                builder.AddContent(81, entry.Mobile);
                builder.CloseElement();

                if (allOffices)
                {
                    builder.OpenElement(82, "td");
                    builder.AddContent(83, entry.OfficeName);
                    builder.CloseElement();
                }

                builder.OpenElement(84, "td");
                builder.AddContent(85, VisitorsCentreRules.Time(entry.SignedInAt));
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task PrintAsync()
    {
        // The import is cached in _module, so only the first print waits for the script to load.
        if (_module is null)
            _module = await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/plan-export.js");

        // Prints the captured sheet element with the footer text; the third argument is passed as
        // null.
        await _module.InvokeVoidAsync("print", _sheet, FooterLeft, null);
    }

    public async ValueTask DisposeAsync()
    {
        // Nothing was imported if the user never printed, so there is nothing to finish.
        if (_module is null) return;

        try
        {
            // finish runs before the module reference is released; a lost connection or a script
            // error during either step is ignored, so disposal does not throw.
            await _module.InvokeVoidAsync("finish");
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }
}
