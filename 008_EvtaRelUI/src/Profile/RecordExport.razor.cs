/*
 * Renders a modal dialog that shows one person's record as a printable page, builds it by hand
 * with RenderTreeBuilder, and drives browser printing and PDF saving through a JavaScript module.
 * OpenAsync stores the request, resets the state left by the last request, stamps the export time,
 * resolves the reader's name and renders, and for form records it then reads every form, four at a
 * time. A generation counter, bumped by each open and each close, lets a form read that finishes
 * late see that its request is gone and drop its result. BuildRenderTree lays out the action bar,
 * then the sheet's head, a body chosen by the request's kind family, and a footer. Print and Save
 * as PDF both pass the sheet element to the lazily imported module. Save moves through Working to
 * Done or Failed, and each successful print or save is recorded in the export log.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Client;
using Raldalio.Core;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The print-and-export view of one person's record.  It owns the whole screen as a modal dialog:
/// a bar with Print and Save as PDF above the printable page itself.
/// </summary>
public class RecordExport : ComponentBase, IAsyncDisposable
{
    /// <summary>Who the record is about — the name under the title, and the print page's footer.</summary>
    [Parameter] public string Person { get; set; } = string.Empty;
    /// <summary>The identity line shown under the title with the person's name.</summary>
    [Parameter] public string IdLine { get; set; }
    /// <summary>Whether the form facts shown are the staff ones.</summary>
    [Parameter] public bool IsStaff { get; set; }
    /// <summary>The signed-in reader, whose name the page shows as the exporter.</summary>
    [Parameter] public int? ReaderId { get; set; }
    /// <summary>The person whose record this is, for the export log.</summary>
    [Parameter] public int? SubjectId { get; set; }

    /// <summary>
    /// Services set by the framework's injection: ExportLog records each print and each successful
    /// save, Export decides whether Save as PDF is offered and writes and opens the file, and Api
    /// supplies the reader's user record and each form's body and answers.
    /// </summary>
    [Inject] private ExportLog ExportLog { get; set; }
    [Inject] private IDocumentExport Export { get; set; }
    [Inject] private AuthFlow Auth { get; set; }
    [Inject] private IJSRuntime Js { get; set; }
    [Inject] private IRaldalioApiClient Api { get; set; }

    /// <summary>
    /// The open request; null means the dialog is closed, and IsOpen, BuildRenderTree and the other
    /// members key off this.
    /// </summary>
    private RecordExportRequest _r;
    /// <summary>
    /// Read forms in request order. It stays null while they load, and also for kinds outside the
    /// Forms family, which never consult it.
    /// </summary>
    private List<ExportForm> _forms;
    /// <summary>Which part of the PDF job an action has reached; the implicit start shows no chrome.</summary>
    private enum Act { Idle, Working, Done, Failed }
    /// <summary>
    /// Starts as Idle, the first member, and OpenAsync resets it to Idle for each request. So a
    /// reopened view never shows the last request's Done or Failed status.
    /// </summary>
    private Act _act;
    /// <summary>
    /// Full path returned by the last successful save. The bar shows only its file name, and
    /// OpenSaved opens it.
    /// </summary>
    private string _saved;
    /// <summary>
    /// Export time text, shown twice: in the head strip and in the footer.
    /// </summary>
    private string _stamp = string.Empty;
    // The reader's name, held per reader id so reopening the view does not fetch it again.
    private (int? Id, string Name)? _readerName;
    /// <summary>
    /// The resolved reader name for the current request; it appears next to each copy of the stamp.
    /// </summary>
    private string _reader = string.Empty;

    /// <summary>
    /// Dialog container, captured so OnAfterRenderAsync can focus it.
    /// </summary>
    private ElementReference _root;
    /// <summary>
    /// The printable article; this element, not the whole dialog, is handed to the JS print and
    /// prepare calls.
    /// </summary>
    private ElementReference _sheet;
    /// <summary>
    /// Cached module reference. It stays null until the first print or save, and DisposeAsync skips
    /// JS cleanup while it is null.
    /// </summary>
    private IJSObjectReference _module;
    /// <summary>
    /// Set by OpenAsync and cleared by the first OnAfterRenderAsync that follows it, so focus moves
    /// once per open and not on every re-render.
    /// </summary>
    private bool _focus;
    /// <summary>
    /// Bumped by OpenAsync and by Close. A form read compares its captured value with this one
    /// before it publishes its result.
    /// </summary>
    private int _generation;
    /// <summary>
    /// Ids of forms whose read threw. The parallel reads add to it under a lock because HashSet is
    /// not safe to change from concurrent continuations.
    /// </summary>
    private readonly HashSet<int> _formFailures = new();

    public bool IsOpen => _r != null;
    /// <summary>The open request's title, or the empty string before one is open.</summary>
    private string Title => _r is null ? string.Empty : RecordExportRules.Title(_r);
    /// <summary>
    /// True only while a Forms-family request is open and its forms are still loading. Print and
    /// Save as PDF are disabled while it holds, so an unfinished page cannot be printed.
    /// </summary>
    private bool Reading => _r is { } r && RecordExportRules.Family(r.Kind) == RecordExportKind.Forms && _forms == null;

    /// <summary>
    /// Maps a column to its cell class. A number column gets "n" and a date column gets "d"; a
    /// column flagged as both gets "n" because Number is tested first. Any other column gets null,
    /// and Blazor leaves a class attribute with a null value out.
    /// </summary>
    private static string ColumnClass(ExportColumn c)
        => c.Number ? "n" : c.Date ? "d" : null;

    /// <summary>
    /// The sequence numbers are fixed per call site so Blazor's diff can match elements between
    /// renders. Each helper opens its own region, so its numbers can restart at zero without
    /// clashing with the caller's.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Closed view: nothing is rendered at all, not even the container.
        if (_r is not { } r) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rexp");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-label", "Print or export: " + Title);
        // A tabindex of -1 makes the container focusable by script without adding it to the Tab
        // order, which OnAfterRenderAsync relies on.
        builder.AddAttribute(5, "tabindex", "-1");
        builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        // Keydown events are stopped at the dialog, so Escape and every other key stay out of the
        // handlers of the page underneath.
        builder.AddEventStopPropagationAttribute(7, "onkeydown", true);
        builder.AddElementReferenceCapture(8, element => _root = element);

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "pexp-desk");
        RenderBar(builder, 11, r);
        builder.AddMarkupContent(12, " ");

        builder.OpenElement(13, "article");
        builder.AddAttribute(14, "class", "pexp-sheet rexp-sheet");
        builder.AddAttribute(15, "aria-label", Title + " for " + Person);
        // Captured on every render, so _sheet follows the live element that the JS calls receive.
        builder.AddElementReferenceCapture(16, element => _sheet = element);
        RenderHead(builder, 17, r);
        RenderBody(builder, 18, r);
        RenderFooter(builder, 19);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Action bar: title and person, the request's count note, a status that depends on _act, then
    /// Close, Print, and Save as PDF when it is offered.
    /// </summary>
    private void RenderBar(RenderTreeBuilder builder, int sequence, RecordExportRequest r)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pexp-bar");

        builder.OpenElement(2, "b");
        builder.AddContent(3, Title);
        builder.AddMarkupContent(4, " · ");
        builder.AddContent(5, Person);
        builder.CloseElement();
        builder.AddMarkupContent(6, " ");
        builder.OpenElement(7, "i");
        builder.AddContent(8, RecordExportRules.CountNote(r));
        builder.CloseElement();
        builder.AddMarkupContent(9, " <span class=\"pexp-sp\"></span>");

        // Idle matches no case and adds nothing, so a fresh view shows no status text.
        switch (_act)
        {
            case Act.Working:
                builder.AddMarkupContent(10, "<span class=\"pexp-act\" data-s=\"working\" role=\"status\">Making the PDF…</span>");
                break;
            case Act.Done:
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "pexp-act");
                builder.AddAttribute(13, "data-s", "done");
                builder.AddAttribute(14, "role", "status");
                builder.AddContent(15, "Saved as ");
                // Only the file name is shown, not the folder from the full saved path.
                builder.AddContent(16, Path.GetFileName(_saved));
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "type", "button");
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSaved));
                builder.AddContent(20, "Open it");
                builder.CloseElement();
                builder.CloseElement();
                break;
            case Act.Failed:
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "pexp-act");
                builder.AddAttribute(23, "data-s", "failed");
                builder.AddAttribute(24, "role", "alert");
                builder.AddContent(25, "The PDF could not be made.");
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "type", "button");
                // Try again calls the same SaveAsync as the main button, so it keeps the same
                // re-entry guard.
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                builder.AddContent(29, "Try again");
                builder.CloseElement();
                builder.CloseElement();
                break;
        }

        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "type", "button");
        builder.AddAttribute(32, "class", "pexp-bt");
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(34, "Close");
        builder.CloseElement();
        builder.AddMarkupContent(35, " ");
        builder.OpenElement(36, "button");
        builder.AddAttribute(37, "type", "button");
        builder.AddAttribute(38, "class", "pexp-bt");
        // Blazor omits a boolean attribute whose value is false, so the button is disabled only
        // while Reading holds.
        builder.AddAttribute(39, "disabled", Reading);
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
        builder.AddContent(41, "Print");
        builder.CloseElement();
        // Without PDF support in Export, the Save button is left out entirely rather than shown
        // disabled.
        if (Export.CanSavePdf)
        {
            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "type", "button");
            builder.AddAttribute(44, "class", "pexp-bt");
            builder.AddAttribute(45, "data-p", "1");
            // Disabled while a save is running or forms are loading. SaveAsync guards against
            // Working as well, because a click may already be queued.
            builder.AddAttribute(46, "disabled", _act == Act.Working || Reading);
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddContent(48, "Save as PDF");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Page head: tenant name, title, the "for" line, and a strip that holds the export stamp and
    /// reader plus two optional spans.
    /// </summary>
    private void RenderHead(RenderTreeBuilder builder, int sequence, RecordExportRequest r)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "hd");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "hdt");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "org");
        // A tenant name that is null or empty falls back to a fixed name.
        builder.AddContent(6, Auth.TenantName is { Length: > 0 } tenant ? tenant : "Raldalio");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(7, " ");

        builder.OpenElement(8, "h1");
        builder.AddContent(9, Title);
        builder.CloseElement();
        builder.AddMarkupContent(10, " ");

        builder.OpenElement(11, "p");
        builder.AddAttribute(12, "class", "forw");
        builder.AddContent(13, RecordExportRules.ForLine(Person, IdLine, r));
        builder.CloseElement();
        builder.AddMarkupContent(14, " ");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "strip");
        builder.OpenElement(17, "span");
        builder.AddMarkupContent(18, "<b>Exported</b> ");
        builder.AddContent(19, _stamp);
        builder.AddContent(20, " by ");
        builder.AddContent(21, _reader);
        builder.CloseElement();
        // RecordExportRules returns null to leave this span out; the property pattern matches only
        // a non-null value. The same holds for the tiers span below.
        if (RecordExportRules.Shown(r) is { } shown)
        {
            builder.OpenElement(22, "span");
            builder.AddMarkupContent(23, "<b>Shown</b> ");
            builder.AddContent(24, shown);
            builder.CloseElement();
        }
        if (RecordExportRules.IncludesTiers(r) is { } tiers)
        {
            builder.OpenElement(25, "span");
            builder.AddMarkupContent(26, "<b>Includes notes read by</b> ");
            builder.AddContent(27, tiers);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// An empty request gets a single line of text from EmptyLine. Otherwise the kind's family
    /// picks a renderer, and each branch has its own sequence so switching kinds rebuilds the body
    /// instead of patching it.
    /// </summary>
    private void RenderBody(RenderTreeBuilder builder, int sequence, RecordExportRequest r)
    {
        builder.OpenRegion(sequence);
        if (r.Count == 0)
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "rexp-body");
            builder.AddContent(2, RecordExportRules.EmptyLine(r.Kind));
            builder.CloseElement();
        }
        else
        {
            switch (RecordExportRules.Family(r.Kind))
            {
                case RecordExportKind.Notes:
                    RenderNotes(builder, 3, r);
                    break;
                case RecordExportKind.Forms:
                    RenderForms(builder, 4);
                    break;
                case RecordExportKind.Claims:
                    RenderClaims(builder, 5, r);
                    break;
                case RecordExportKind.Sheet:
                    RenderSheet(builder, 6, r);
                    break;
                // Any family not named above, history included, is rendered as the history table.
                default:
                    RenderHistory(builder, 7, r);
                    break;
            }
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// Writes each pair as a bold label followed by a span for its value, for a surrounding "kv"
    /// container to lay out. An empty sequence writes nothing.
    /// </summary>
    private static void RenderPairs(RenderTreeBuilder builder, int sequence, IEnumerable<(string Label, string Value)> pairs)
    {
        builder.OpenRegion(sequence);
        foreach (var (label, value) in pairs)
        {
            builder.OpenElement(0, "b");
            builder.AddContent(1, label);
            builder.CloseElement();
            builder.OpenElement(2, "span");
            builder.AddContent(3, value);
            builder.CloseElement();
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// Notes arrive already grouped by NoteGroups. A group with an empty label gets no heading, so
    /// its notes follow straight after the previous group.
    /// </summary>
    private static void RenderNotes(RenderTreeBuilder builder, int sequence, RecordExportRequest r)
    {
        builder.OpenRegion(sequence);
        foreach (var month in RecordExportRules.NoteGroups(r))
        {
            if (month.Label.Length > 0)
            {
                builder.OpenElement(0, "h2");
                builder.AddAttribute(1, "class", "rexp-mo");
                builder.AddContent(2, month.Label);
                builder.CloseElement();
            }
            foreach (PersonNoteDto note in month.Notes)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "card");

                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "ch");
                builder.OpenElement(7, "b");
                builder.AddContent(8, note.Title);
                builder.CloseElement();
                builder.AddMarkupContent(9, " ");
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "rexp-tag");
                builder.AddContent(12, note.CategoryName);
                builder.CloseElement();
                // The "Read by" tag appears only for a note with a narrower audience and a named
                // tier. A widest-audience note, or one whose tier name is empty, shows only its
                // category tag.
                if (!note.IsWidest && note.TierName.Length > 0)
                {
                    builder.OpenElement(13, "span");
                    builder.AddAttribute(14, "class", "rexp-tag");
                    builder.AddAttribute(15, "data-o", "1");
                    builder.AddContent(16, "Read by ");
                    builder.AddContent(17, note.TierName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(18, " ");

                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "rexp-meta");
                builder.AddContent(21, ProfileNoteFeed.Meta(note));
                builder.CloseElement();
                builder.AddMarkupContent(22, " ");

                builder.OpenElement(23, "p");
                builder.AddAttribute(24, "class", "rexp-body");
                builder.AddContent(25, note.Body);
                builder.CloseElement();

                builder.CloseElement();
            }
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// While the forms load, only a status line is rendered. Once they arrive, each form becomes a
    /// card with its facts and its answer sections.
    /// </summary>
    private void RenderForms(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        if (_forms == null)
        {
            builder.AddMarkupContent(0, "<p class=\"rexp-meta\" role=\"status\">Reading the forms…</p>");
        }
        else
        {
            foreach (var form in _forms)
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "card");

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "ch");
                builder.OpenElement(5, "b");
                builder.AddContent(6, form.Row.TypeName);
                // A blank or whitespace reference adds nothing, so the heading is just the type
                // name.
                builder.AddContent(7, string.IsNullOrWhiteSpace(form.Row.Reference) ? "" : " · " + form.Row.Reference);
                builder.CloseElement();
                builder.AddMarkupContent(8, " ");
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "rexp-tag");
                builder.AddAttribute(11, "data-o", "1");
                builder.AddContent(12, RecordExportRules.FormStatus(form.Row));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(13, " ");

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "kv");
                RenderPairs(builder, 16, RecordExportRules.FormFacts(form.Row, IsStaff));
                builder.CloseElement();

                // A form whose read failed still keeps its header and facts from the list row.
                // This note stands in for its answers, and its section list is empty.
                if (_formFailures.Contains(form.Row.Id))
                {
                    builder.AddMarkupContent(17, "<p class=\"rexp-meta\">The answers on this form could not be read just now. Open it in Forms to read them.</p>");
                }

                foreach (var section in form.Sections)
                {
                    builder.OpenElement(18, "h3");
                    builder.AddAttribute(19, "class", "rexp-sh");
                    builder.AddContent(20, section.Heading);
                    builder.CloseElement();
                    builder.AddMarkupContent(21, " ");
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "kv");
                    RenderPairs(builder, 24, section.Answers);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// A single-claim kind becomes one card built from the first claim; this requires r.Claims to
    /// hold at least one item. Any other kind becomes a table with one row per claim and a totals
    /// row.
    /// </summary>
    private static void RenderClaims(RenderTreeBuilder builder, int sequence, RecordExportRequest r)
    {
        builder.OpenRegion(sequence);
        if (r.Kind == RecordExportKind.Claim)
        {
            var claim = r.Claims[0];
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ch");
            builder.OpenElement(4, "b");
            builder.AddContent(5, RecordExportRules.ClaimTitle(claim));
            builder.CloseElement();
            builder.AddMarkupContent(6, " ");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "rexp-tag");
            builder.AddAttribute(9, "data-o", "1");
            builder.AddContent(10, claim.Status);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, " ");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "kv");
            RenderPairs(builder, 14, RecordExportRules.ClaimFacts(claim));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Both totals are worked out by ClaimTotals over every claim in the list; they fill
            // the table's foot row.
            var (excl, gst) = RecordExportRules.ClaimTotals(r.Claims);
            builder.OpenElement(15, "table");
            builder.AddAttribute(16, "class", "rexp-tb");
            builder.AddMarkupContent(17, "<thead><tr><th>Entered</th><th>Paid to</th><th>Purpose</th><th>Reference</th><th>Status</th><th class=\"n\">Excl. GST</th><th class=\"n\">GST</th></tr></thead> ");

            builder.OpenElement(18, "tbody");
            foreach (var claim in r.Claims)
            {
                builder.OpenElement(19, "tr");
                builder.OpenElement(20, "td");
                builder.AddAttribute(21, "class", "d");
                builder.AddContent(22, RecordExportRules.Stamp(claim.Entered));
                builder.CloseElement();
                builder.AddMarkupContent(23, " ");
                builder.OpenElement(24, "td");
                builder.AddContent(25, claim.Payee);
                builder.CloseElement();
                builder.AddMarkupContent(26, " ");
                builder.OpenElement(27, "td");
                builder.AddContent(28, claim.Purpose);
                if (!string.IsNullOrWhiteSpace(claim.Period))
                {
                    builder.OpenElement(29, "span");
                    builder.AddAttribute(30, "class", "s");
                    builder.AddContent(31, claim.Period);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(32, " ");
                builder.OpenElement(33, "td");
                builder.AddAttribute(34, "class", "d");
                builder.AddContent(35, claim.Reference);
                builder.CloseElement();
                builder.AddMarkupContent(36, " ");
                builder.OpenElement(37, "td");
                builder.AddContent(38, claim.Status);
                builder.CloseElement();
                builder.AddMarkupContent(39, " ");
                builder.OpenElement(40, "td");
                builder.AddAttribute(41, "class", "n");
                builder.AddContent(42, RecordExportRules.Money(claim.Excl));
                builder.CloseElement();
                builder.AddMarkupContent(43, " ");
                builder.OpenElement(44, "td");
                builder.AddAttribute(45, "class", "n");
                builder.AddContent(46, RecordExportRules.ClaimGstCell(claim));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(47, " ");

            builder.OpenElement(48, "tfoot");
            builder.OpenElement(49, "tr");
            builder.OpenElement(50, "td");
            // The count label spans the first five columns, so the two totals line up under the
            // Excl. GST and GST headings.
            builder.AddAttribute(51, "colspan", "5");
            builder.AddContent(52, RecordExportRules.Counted(r.Kind, r.Claims.Count));
            builder.CloseElement();
            builder.OpenElement(53, "td");
            builder.AddAttribute(54, "class", "n");
            builder.AddContent(55, RecordExportRules.Money(excl));
            builder.CloseElement();
            builder.OpenElement(56, "td");
            builder.AddAttribute(57, "class", "n");
            builder.AddContent(58, RecordExportRules.Money(gst));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// Sheet kind: a strip of headline figures if there are any, one titled key-value block per
    /// fact group, an optional table, and an optional footnote.
    /// </summary>
    private static void RenderSheet(RenderTreeBuilder builder, int sequence, RecordExportRequest r)
    {
        builder.OpenRegion(sequence);
        if (r.Figures.Count > 0)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rexp-figs");
            foreach (var figure in r.Figures)
            {
                builder.OpenElement(2, "span");
                builder.AddAttribute(3, "class", "rexp-fig");
                builder.OpenElement(4, "span");
                builder.AddContent(5, figure.Label);
                builder.CloseElement();
                builder.OpenElement(6, "b");
                builder.AddContent(7, figure.Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        foreach (var facts in r.Facts)
        {
            builder.OpenElement(8, "h2");
            builder.AddAttribute(9, "class", "rexp-mo");
            builder.AddContent(10, facts.Title);
            builder.CloseElement();
            builder.AddMarkupContent(11, " ");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "kv rexp-kvw");
            RenderPairs(builder, 14, facts.Rows);
            builder.CloseElement();
        }

        if (r.Table is { } table)
        {
            if (table.Title is { Length: > 0 } tableTitle)
            {
                builder.OpenElement(15, "h2");
                builder.AddAttribute(16, "class", "rexp-mo");
                builder.AddContent(17, tableTitle);
                builder.CloseElement();
            }
            // A table with no rows shows its own empty line in place of the table; its title, if
            // it has one, still appears above.
            if (table.Rows.Count == 0)
            {
                builder.OpenElement(18, "p");
                builder.AddAttribute(19, "class", "rexp-body");
                builder.AddContent(20, table.EmptyLine);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(21, "table");
                builder.AddAttribute(22, "class", "rexp-tb");

                builder.OpenElement(23, "thead");
                builder.OpenElement(24, "tr");
                foreach (var column in table.Columns)
                {
                    builder.OpenElement(25, "th");
                    builder.AddAttribute(26, "class", ColumnClass(column));
                    builder.AddContent(27, column.Label);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(28, " ");

                builder.OpenElement(29, "tbody");
                foreach (var row in table.Rows)
                {
                    builder.OpenElement(30, "tr");
                    // A null value leaves the attribute out, so only rows marked Strong carry
                    // data-strong.
                    builder.AddAttribute(31, "data-strong", row.Strong ? "1" : null);
                    for (var c = 0; c < table.Columns.Count; c++)
                    {
                        // Column count rules the row. Missing cells are padded with an empty cell
                        // and cells beyond the last column are never rendered. With four columns
                        // and a two-cell row, the last two cells come out blank.
                        var cell = c < row.Cells.Count ? row.Cells[c] : new ExportCell(string.Empty, null);
                        builder.OpenElement(32, "td");
                        builder.AddAttribute(33, "class", ColumnClass(table.Columns[c]));
                        builder.AddContent(34, cell.Text);
                        // The sub line is written only when it has visible text; whitespace-only
                        // subs are skipped.
                        if (!string.IsNullOrWhiteSpace(cell.Sub))
                        {
                            builder.OpenElement(35, "span");
                            builder.AddAttribute(36, "class", "s");
                            builder.AddContent(37, cell.Sub);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                foreach (var foot in table.Foot)
                {
                    builder.OpenElement(38, "tr");
                    builder.AddAttribute(39, "data-foot", "1");
                    for (var c = 0; c < table.Columns.Count; c++)
                    {
                        builder.OpenElement(40, "td");
                        builder.AddAttribute(41, "class", ColumnClass(table.Columns[c]));
                        // Foot rows are padded the same way, but only each cell's Text is shown
                        // and any Sub is left out.
                        builder.AddContent(42, c < foot.Cells.Count ? foot.Cells[c].Text : string.Empty);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        if (r.Footnote is { Length: > 0 } footnote)
        {
            builder.OpenElement(43, "p");
            builder.AddAttribute(44, "class", "rexp-meta");
            builder.AddContent(45, footnote);
            builder.CloseElement();
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// Writes one row per history entry in the order HistoryNewestFirst returns. The day and time
    /// share a cell, with the time on a small line below.
    /// </summary>
    private static void RenderHistory(RenderTreeBuilder builder, int sequence, RecordExportRequest r)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", "rexp-tb");
        builder.AddMarkupContent(2, "<thead><tr><th>When</th><th>Where</th><th>What happened</th><th>By</th></tr></thead> ");
        builder.OpenElement(3, "tbody");
        foreach (PersonHistoryRow entry in RecordExportRules.HistoryNewestFirst(r.History))
        {
            builder.OpenElement(4, "tr");

            builder.OpenElement(5, "td");
            builder.AddAttribute(6, "class", "d");
            builder.AddContent(7, RecordExportRules.Day(entry.OccurredAt));
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "s");
            builder.AddContent(10, entry.OccurredAt.ToString("HH:mm"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, " ");

            builder.OpenElement(12, "td");
            builder.AddContent(13, entry.Where);
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "s");
            // The small line is the log name, with the where-note appended after a dot only when
            // the note is non-empty.
            builder.AddContent(16, entry.WhereNote.Length > 0 ? entry.Log + " · " + entry.WhereNote : entry.Log);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(17, " ");

            builder.OpenElement(18, "td");
            builder.AddContent(19, entry.What);
            // The outcome word is appended after a separator only when the entry says it has one.
            builder.AddContent(20, entry.HasOutcomeWord ? " · " + entry.OutcomeWord : "");
            if (entry.HasSubLine)
            {
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "s");
                builder.AddContent(23, entry.SubLine);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(24, " ");

            builder.OpenElement(25, "td");
            builder.AddContent(26, entry.By);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Footer of the printed page: the same FooterLeft text passed to the JS print calls, and a
    /// repeat of the export stamp and reader.
    /// </summary>
    private void RenderFooter(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ft");
        builder.OpenElement(2, "span");
        builder.AddContent(3, FooterLeft);
        builder.CloseElement();
        builder.OpenElement(4, "span");
        builder.AddContent(5, "Exported ");
        builder.AddContent(6, _stamp);
        builder.AddContent(7, " by ");
        builder.AddContent(8, _reader);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Open the view for a request.  Form records are read afterwards; a reading that finishes after
    /// the view was closed or reopened is dropped.
    /// </summary>
    public async Task OpenAsync(RecordExportRequest request)
    {
        // This call's generation is captured before any await, so a later Open or Close makes the
        // form result below stale.
        var generation = ++_generation;
        _r = request;
        _act = Act.Idle;
        // State from the previous request is cleared, so a new request never shows the old saved
        // file, forms or failures.
        _saved = null;
        _forms = null;
        _formFailures.Clear();
        // Day, abbreviated month, four-digit year, then a 12-hour time with its designator, all
        // formatted with the NzCulture.Nz culture.
        _stamp = DateTime.Now.ToString("d MMM yyyy, h:mm tt", NzCulture.Nz);
        _reader = await ReaderNameAsync();
        // This asks the next OnAfterRenderAsync to focus the dialog.
        _focus = true;
        StateHasChanged();

        // Only a Forms-family request fetches anything after the first render; every other kind is
        // complete from the request alone.
        if (RecordExportRules.Family(request.Kind) == RecordExportKind.Forms)
        {
            var built = await ReadFormsAsync(request.Forms);
            if (generation != _generation) return;        // closed or reopened meanwhile
            _forms = built;
            StateHasChanged();
        }
    }

    /// <summary>Close the view; a reading still arriving finds its request gone and discards itself.</summary>
    public void Close()
    {
        // Bumping the generation makes any form read still in flight fail its check in OpenAsync
        // and drop its result.
        _generation++;
        _r = null;
        _forms = null;
        StateHasChanged();
    }

    /// <summary>
    /// Focus the dialogue itself, not its first control, once after it opens.  Wired in a
    /// <c>try/catch</c> so a focus refusal can never break the export.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only on the render right after an open, and only while the view is still open.
        if (!_focus || _r is null) return;
        _focus = false;
        // A disposed element or a renderer mid-disconnect is why focus can genuinely not move.
        try { await _root.FocusAsync(); }
        catch (JSException) { }
        catch (InvalidOperationException) { }
    }

    private void OnKeyDown(KeyboardEventArgs e)
    {
        // Escape closes the view; every other key is ignored here.
        if (e.Key == "Escape") Close();
    }

    /// <summary>
    /// The reader's own name, for the footer and the "Exported … by" strip: the full name from the
    /// user record, else the username signed in with, else "you".
    /// </summary>
    private async Task<string> ReaderNameAsync()
    {
        // A cache hit needs the same ReaderId, and two null ids also count as equal. A changed
        // reader fetches afresh.
        if (_readerName is { } held && held.Id == ReaderId) return held.Name;
        // The username signed in with comes first as the fallback; if that is null too, the name
        // is "you".
        var name = Auth.Username ?? "you";
        if (ReaderId is int id)
        {
            try
            {
                var user = await Api.GetUserByIdAsync(id);
                // A missing user or an empty full name keeps the fallback.
                if (user?.FullName is { Length: > 0 } full) name = full;
            }
            catch (Exception)
            {
                // offline or denied: the username the reader signed in with is the honest answer.
            }
        }
        // The result is cached even when the lookup threw, so the fallback name is reused for this
        // reader id and not fetched again.
        _readerName = (ReaderId, name);
        return name;
    }

    private async Task<List<ExportForm>> ReadFormsAsync(IReadOnlyList<FormListRowDto> rows)
    {
        // Four at a time rather than all together or one by one: responsive feedback, and no flood of
        // parallel reads on the server.
        using var gate = new SemaphoreSlim(4);
        // Task.WhenAll returns results in input order, so the cards follow the request's form
        // order whatever order the reads finish in. The gate is disposed only after every task has
        // completed.
        return (await Task.WhenAll(rows.Select(async row =>
        {
            // At most four reads hold the semaphore at once; the rest wait here.
            await gate.WaitAsync();
            try
            {
                var record = await Api.GetFormAsync(row.Id);
                // The form's sections come from its body and answers, as built by FormSections;
                // the list row supplies the card header and facts.
                return new ExportForm(row, RecordExportRules.FormSections(record.Body, record.Answers));
            }
            catch (Exception)
            {
                // Everything later in the archive still prints, and the failure is named on the form.
                lock (_formFailures) _formFailures.Add(row.Id);
                // A failed form still gets a card, with no sections, so one bad read does not stop
                // the rest.
                return new ExportForm(row, Array.Empty<ExportSection>());
            }
            finally
            {
                // Released in finally, so a failed read frees its slot for the next waiting form.
                gate.Release();
            }
        }))).ToList();
    }

    /// <summary>The print/save JS module, imported on first use.</summary>
    private async Task<IJSObjectReference> ModuleAsync()
        => _module ??= await Js.InvokeAsync<IJSObjectReference>(
            "import", "./_content/EvtaRel.UI/plan-export.js");

    /// <summary>
    /// Used both as the left text of the page footer and as the footer text passed to the JS print
    /// calls.
    /// </summary>
    private string FooterLeft
        => RecordExportRules.FooterLeft(Person, Title);

    private async Task PrintAsync()
    {
        // The first print also imports the module. The print is logged with the request's count
        // only if the view is still open when the JS call returns, because Close may have cleared
        // _r meanwhile.
        await (await ModuleAsync()).InvokeVoidAsync("print", _sheet, FooterLeft, null);
        // Print shows no chooser and keeps no file: it logs and carries on.
        if (_r != null) ExportLog.Record(Title, "Print", _r.Count, SubjectId);
    }

    /// <summary>Spool the page for the browser's Save-as-PDF printer, then name the file.</summary>
    private async Task SaveAsync()
    {
        // A second press while a save runs is ignored.
        if (_act == Act.Working) return;
        _act = Act.Working;
        // Renders the Working status and disables the button before the first await.
        StateHasChanged();

        // The module is fetched before the try, so the finally block has a module to call finish
        // on.
        var module = await ModuleAsync();
        try
        {
            // Prepares the sheet and footer text for the platform's PDF save, which follows.
            await module.InvokeVoidAsync("prepare", _sheet, FooterLeft, null);
            // The file name is built from the person, the request's file title and today's date.
            // The path that comes back is kept for Open it.
            _saved = await Export.SavePdfAsync(
                RecordExportRules.FileName(Person, RecordExportRules.FileTitle(_r), DateTime.Today),
                false);
            // Only a save that succeeds is logged. The Done or Failed status shows when the
            // framework re-renders after this handler's task completes.
            _act = Act.Done;
            ExportLog.Record(Title, "PDF", _r.Count, SubjectId);
        }
        catch (Exception)
        {
            // The reader can press again.
            _act = Act.Failed;
        }
        finally
        {
            // Finish runs whether the save worked or not, so the prepared page is torn down. A JS
            // error here is ignored so it cannot replace the save's outcome.
            try { await module.InvokeVoidAsync("finish"); }
            catch (JSException) { }
        }
    }

    private void OpenSaved()
    {
        // Does nothing until a save has produced a path.
        if (_saved is { } path) Export.Open(path);
    }

    /// <summary>
    /// If the module was ever imported, calls finish and then releases the module. Exceptions
    /// thrown because the JS side is gone or failed are swallowed, so disposal does not throw.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Defensive: the print frame must never outlive its dialogue.
        if (_module == null) return;
        try
        {
            await _module.InvokeVoidAsync("finish");
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }
}
