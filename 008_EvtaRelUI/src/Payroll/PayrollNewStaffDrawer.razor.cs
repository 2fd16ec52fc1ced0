/*
 * Renders a read-only drawer for one new staff member, built by hand with RenderTreeBuilder rather
 * than markup. BuildRenderTree opens the drawer and passes RenderBody and RenderFoot as its body
 * and footer fragments, and the static Field helper draws each labelled value with an optional
 * copy glyph. Clicking a document calls OpenFileAsync. It records the file id in _opening and any
 * error in _failure, and the next render reads both to disable that button and to show the footer
 * alert. The footer also closes the drawer or navigates to the person's profile.
 */
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// A drawer with one new staff member's details, laid out in the order PaySauce asks for them,
/// followed by what still has to be checked by hand and the documents on their record.
/// </summary>
public class PayrollNewStaffDrawer : ComponentBase
{
    [Parameter, EditorRequired] public PayRunNewStaffDto Staff { get; set; } = null!;
    [Parameter] public EventCallback OnClose { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IFileOpener Files { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    private string? _failure;
    private Guid? _opening;

    /// <summary>
    /// Leaves out blank parts so a missing name leaves no stray space: a first name with a null
    /// last name gives just the first name, and both blank gives an empty title.
    /// </summary>
    private string FullName =>
        string.Join(" ", new[] { Staff.FirstName, Staff.LastName }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>The start date first, then the job title. Either can be absent, and the line
    /// drops it cleanly rather than joining on a gap.</summary>
    private string HeadLine =>
        string.Join(" · ", new[] { Date(Staff.StartDate) is { } d ? "Starts " + d : null, Staff.JobTitle }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>
    /// Returns null for a missing date so callers can drop it. Otherwise it formats with New
    /// Zealand culture as day without a leading zero, abbreviated month and four-digit year.
    /// </summary>
    private static string? Date(DateTime? d) => d == null ? null : d.Value.ToString("d MMM yyyy", Raldalio.Core.NzCulture.Nz);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Open is always true, so the drawer shows whenever this component is rendered. Closing is
        // handed to the OnClose callback.
        builder.OpenComponent<DsDrawer>(0);
        builder.AddComponentParameter(1, "Open", true);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.AddComponentParameter(3, "Kicker", "Payroll · new staff");
        builder.AddComponentParameter(4, "Title", FullName);
        builder.AddComponentParameter(5, "Subtitle", HeadLine);
        builder.AddComponentParameter(6, "Wide", 1);
        // The numbers passed to each builder call are fixed sequence identifiers that Blazor's
        // diff uses to match frames between renders. They must stay constant per call site and
        // must not be computed at run time.
        builder.AddAttribute(7, "ChildContent", new RenderFragment(RenderBody));
        builder.AddAttribute(74, "Foot", new RenderFragment(RenderFoot));
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        // The first group lists the fields in the order the payroll service asks for them, so
        // moving a Field call changes the order staff type them in.
        builder.AddMarkupContent(8, "<div class=\"dgroup\"><span>For PaySauce</span><span>In the order PaySauce asks</span></div>\r\n            ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "dsvc");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "dsvc-g");
        builder.AddContent(13, Field("Alpha ID", Staff.EmployeeCode));
        builder.AddMarkupContent(14, "\r\n                    ");
        // The legal name shows as a sub-line only when one is set, so the first name cell carries
        // no empty caption otherwise.
        builder.AddContent(15, Field("First name", Staff.FirstName, Staff.LegalName != null ? "Legal: " + Staff.LegalName : null));
        builder.AddMarkupContent(16, "\r\n                    ");
        builder.AddContent(17, Field("Last name", Staff.LastName));
        builder.AddMarkupContent(18, "\r\n                    ");
        builder.AddContent(19, Field("Gender", Staff.Gender));
        builder.AddMarkupContent(20, "\r\n                    ");
        builder.AddContent(21, Field("Personal email", Staff.PersonalEmail, null, true));
        builder.AddMarkupContent(22, "\r\n                    ");
        builder.AddContent(23, Field("IRD number", Staff.IrdNumber));
        // When bank details are hidden, a fixed "Hidden" cell with an explanatory tooltip replaces
        // the value, so no account number reaches the page and no copy glyph is drawn.
        if (Staff.BankHidden)
        {
            builder.AddMarkupContent(24, "<span class=\"dsvc-f\"><span class=\"dsvc-l\">Bank account</span>\r\n                            <span class=\"dval pay-ns-sub\" title=\"Seeing bank accounts needs the People: see bank details permission.\">Hidden</span></span>");
        }
        else
        {
            builder.AddContent(25, Field("Bank account", Staff.BankAccount, null, true));
        }
        builder.AddContent(26, Field("Start date", Date(Staff.StartDate)));
        builder.AddMarkupContent(27, "\r\n                    ");
        builder.AddContent(28, Field("Job title", Staff.JobTitle));
        builder.AddMarkupContent(29, "\r\n                    ");
        // A rate, when present, is shown beneath the status with " contribution" appended to it.
        builder.AddContent(30, Field("KiwiSaver", Staff.KiwiSaver, Staff.KiwiSaverRate != null ? Staff.KiwiSaverRate + " contribution" : null));
        builder.AddMarkupContent(31, "\r\n                    ");
        builder.AddContent(32, Field("Tax code", Staff.TaxCode));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(33, "\r\n\r\n            ");

        builder.AddMarkupContent(34, "<div class=\"dgroup\"><span>Check by hand</span><span>Against the training and the forms</span></div>\r\n            ");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "dsvc");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "dsvc-g");
        // A null pay rate shows the em dash as its value plus a sub-line explaining that no
        // accepted offer names one.
        builder.AddContent(39, Field("Pay rate offered", Staff.PayRate, Staff.PayRate == null ? "No accepted offer names one" : null));
        builder.AddMarkupContent(40, "\r\n                    ");
        builder.AddContent(41, Field("Training level", Staff.TrainingLevel));
        builder.AddMarkupContent(42, "\r\n                    ");
        builder.OpenElement(43, "span");
        builder.AddAttribute(44, "class", "dsvc-f");
        builder.AddMarkupContent(45, "<span class=\"dsvc-l\">Missing</span>\r\n                        ");
        builder.OpenElement(46, "span");
        builder.AddAttribute(47, "class", "dval pay-covered");
        // A null attribute value is omitted by Blazor, so data-tone appears only when something is
        // missing.
        builder.AddAttribute(48, "data-tone", Staff.Missing.Count > 0 ? "bad" : null);
        builder.AddContent(49, Staff.Missing.Count == 0 ? "Nothing" : string.Join(", ", Staff.Missing));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(50, "\r\n\r\n            ");

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "dgroup");
        builder.AddMarkupContent(53, "<span>Documents</span>");
        builder.OpenElement(54, "span");
        // The header counts the files, so three files read "3 on their record".
        builder.AddContent(55, Staff.Files.Count == 0 ? "None" : $"{Staff.Files.Count} on their record");
        builder.CloseElement();
        builder.CloseElement();

        // Every element opened above is already closed here, which keeps the tree balanced when
        // the method returns early with the empty-state note instead of the list.
        if (Staff.Files.Count == 0)
        {
            builder.AddMarkupContent(56, "<p class=\"dsvc-note\">Nothing is filed under Employment, Payroll form or Passport on their record.</p>");
            return;
        }

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "pay-ns-docs");
        foreach (PayRunNewStaffFileDto file in Staff.Files)
        {
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "pwr");
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "class", "pwf");
            builder.OpenElement(63, "button");
            builder.AddAttribute(64, "type", "button");
            builder.AddAttribute(65, "class", "hrf-n");
            // Only the row whose download is in flight is disabled. OpenFileAsync's own guard
            // stops clicks on the other rows.
            builder.AddAttribute(66, "disabled", _opening == file.Id);
            builder.AddAttribute(67, "title", "Open " + file.Name);
            // Each lambda captures its own iteration's file, because a foreach variable is fresh
            // per iteration, so each button opens its own document.
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFileAsync(file)));
            builder.AddContent(69, file.Name);
            builder.CloseElement();
            builder.AddMarkupContent(70, "\r\n                                ");
            builder.OpenElement(71, "span");
            builder.AddAttribute(72, "class", "pwm");
            builder.AddContent(73, file.Heading);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void RenderFoot(RenderTreeBuilder builder)
    {
        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "dfoot");
        // The alert appears only after a failed open and is cleared by the next attempt.
        if (_failure is { } failure)
        {
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "derr");
            builder.AddAttribute(79, "role", "alert");
            builder.AddMarkupContent(80, "<span aria-hidden=\"true\">▲</span>");
            builder.OpenElement(81, "span");
            builder.AddContent(82, failure);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "dfoot-row");
        builder.OpenElement(85, "button");
        builder.AddAttribute(86, "type", "button");
        builder.AddAttribute(87, "class", "dcancel");
        // This button invokes the same OnClose callback as the drawer's own close control.
        builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
        builder.AddContent(89, "Close");
        builder.CloseElement();
        builder.AddMarkupContent(90, "\r\n                ");
        builder.OpenElement(91, "button");
        builder.AddAttribute(92, "type", "button");
        builder.AddAttribute(93, "class", "dcancel");
        builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenProfile));
        builder.AddContent(95, "Open their profile");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Static and stateless: everything it draws comes from its arguments. A null or blank value
    /// shows an em dash and gets no copy glyph. The value is also used as the tooltip, and a null
    /// tooltip is left off. A sub-line is drawn only for a non-empty sub, and wide sets data-wide
    /// to "1" or omits it.
    /// </summary>
    private static RenderFragment Field(string label, string? value, string? sub = null, bool wide = false) => builder =>
    {
        builder.OpenElement(96, "span");
        builder.AddAttribute(97, "class", "dsvc-f pay-ns-field");
        builder.AddAttribute(98, "data-wide", wide ? "1" : null);
        builder.OpenElement(99, "span");
        builder.AddAttribute(100, "class", "dsvc-l");
        builder.AddContent(101, label);
        builder.CloseElement();
        builder.AddMarkupContent(102, "\r\n            ");
        builder.OpenElement(103, "span");
        builder.AddAttribute(104, "class", "ds-copy-host pay-ns-cell");
        builder.AddAttribute(105, "data-top", "1");
        builder.OpenElement(106, "span");
        builder.AddAttribute(107, "class", "pay-ns-val");
        builder.OpenElement(108, "span");
        builder.AddAttribute(109, "class", "dval pay-ns-one");
        builder.AddAttribute(110, "title", value);
        builder.AddContent(111, string.IsNullOrWhiteSpace(value) ? "—" : value);
        builder.CloseElement();
        // An empty sub string counts as absent, the same as null.
        if (sub is { Length: > 0 })
        {
            builder.OpenElement(112, "span");
            builder.AddAttribute(113, "class", "pay-ns-sub");
            builder.AddContent(114, sub);
            builder.CloseElement();
        }
        builder.CloseElement();
        // Copying is offered only for a real value, so a dash is never copied. The glyph's title
        // lowercases the label, giving for example "Copy the tax code".
        if (!string.IsNullOrWhiteSpace(value))
        {
            builder.OpenComponent<DsCopyGlyph>(115);
            builder.AddComponentParameter(116, "Value", value);
            builder.AddComponentParameter(117, "Title", "Copy the " + label.ToLowerInvariant());
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Navigates to the member's profile by their Id.
    /// </summary>
    private void OpenProfile() => Nav.NavigateTo($"/people/{Staff.Id}");

    /// <summary>
    /// Downloads one of the member's documents and hands it to the file opener. Only one file
    /// opens at a time; a failure is shown in the drawer's footer.
    /// </summary>
    private async Task OpenFileAsync(PayRunNewStaffFileDto file)
    {
        // Any download already in flight makes further clicks a no-op until it finishes.
        if (_opening is not null)
        {
            return;
        }

        // Set before the first await, so the render Blazor performs while the handler is still
        // pending already shows the button disabled and the old error cleared.
        _opening = file.Id;
        _failure = null;

        try
        {
            (byte[] bytes, string? name, string? contentType) = await Api.DownloadDocumentAsync(file.Id);
            // Prefers the name and content type returned by the download. When either is blank it
            // falls back to the value on the file record.
            await Files.OpenAsync(string.IsNullOrWhiteSpace(name) ? file.Name : name!,
                string.IsNullOrWhiteSpace(contentType) ? file.ContentType : contentType!, bytes);
        }
        catch (Exception x)
        {
            // The message leads with the document's name so staff can tell which file failed.
            _failure = $"{file.Name} did not open. {x.ToUserMessage()}";
        }
        finally
        {
            // Cleared on every outcome, including failure, so the buttons re-enable and another
            // file can be opened.
            _opening = null;
        }
    }
}
