/*
 * Shows one claim read report as a hand-built Blazor render tree, and lets the user correct the
 * answers, write a note, set a status, copy the report, open the uploaded file or run the read
 * again. OnParametersSet seeds the typed answers, note and status whenever the Report parameter's
 * Id changes, and keeps that work across later parameter sets for the same report. Shown chooses
 * between the report on file and the one returned by a re-read (_fresh), and the markup, Dirty and
 * both saves all go through it. SaveAsync and ReadAgainAsync call the API, clear or replace
 * _fresh, then raise OnSaved so the parent can reload. Dirty feeds the editor registry entry made
 * in OnInitialized and released in Dispose.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Import;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Platform;

/// <summary>Opens and edits one row of the claim-invoice read report — what
/// the reader saw against the invoice it was built to read.</summary>
public class ClaimReadReportRecordView : ComponentBase, IDisposable
{
    /// <summary>
    /// Filled by the framework's injection; the null! only silences the nullable warning until
    /// then.
    /// </summary>
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IFileOpener Files { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;
    [Inject] private IDocumentTextReader TextReader { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// The row on file. A change of its Id makes OnParametersSet discard all local edits and seed
    /// from it again.
    /// </summary>
    [Parameter, EditorRequired] public ClaimReadReportDto Report { get; set; } = null!;

    [Parameter] public EventCallback OnBack { get; set; }
    [Parameter] public EventCallback OnSaved { get; set; }

    /// <summary>
    /// Its Closed token is passed to Editors.Track; when no lifetime cascades, a default token is
    /// passed instead.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Handle returned by Editors.Track in OnInitialized, disposed in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    // The answers worked on, keyed by row.
    private readonly Dictionary<string, string?> _typed = new();
    /// <summary>
    /// The raw typed note. Dirty and the copy made before a re-read trim it and turn blank into
    /// null, but SaveAsync sends it as typed.
    /// </summary>
    private string? _note;
    /// <summary>
    /// Starts at -1 so the first OnParametersSet seeds from whatever report arrives, unless that
    /// report's Id is itself -1. While it differs from Report.Id, the tracking callback reports
    /// nothing unsaved.
    /// </summary>
    private int _loadedId = -1;
    /// <summary>
    /// The status the Save button sends. After a save that reopens a closed report it is None,
    /// while Shown.Status may still read Closed until the parent passes parameters again.
    /// </summary>
    private ClaimReadReportStatus _status;
    /// <summary>
    /// The report returned by the last re-read. It counts only while its Id matches Report.Id; see
    /// Shown.
    /// </summary>
    private ClaimReadReportDto? _fresh;
    /// <summary>
    /// Tone of the re-read line: good when RunAsync reported the two reads the same, warn
    /// otherwise.
    /// </summary>
    private bool _againRight;
    private string? _againLine;
    /// <summary>
    /// Guards ReadAgainAsync against a second run and disables its button while one is in flight.
    /// </summary>
    private bool _readingAgain;
    /// <summary>
    /// Status line set by Say; SetTyped clears it so an old result does not sit beside new edits.
    /// </summary>
    private string? _message;
    private bool _messageBad;
    /// <summary>
    /// Flips the copy button's label; reset only when another report is loaded.
    /// </summary>
    private bool _copied;

    /// <summary>
    /// Sequence numbers are constants that rise through the source, so the diff can match frames
    /// between renders. The row loop reuses the same numbers on each pass and sets no key, so rows
    /// are matched by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pr");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pr-card");

        // ---- heading -------------------------------------------------------
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pr-head");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "fp-back");
        builder.AddAttribute(9, "title", "Back to unread claims (Alt+←)");
        builder.AddAttribute(10, "aria-label", "Back to unread claims");
        // Wraps the OnBack callback as a click handler; the click arguments are dropped.
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        builder.AddMarkupContent(12, "‹");
        builder.CloseElement();
        builder.AddMarkupContent(13, " ");
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "pr-titles");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "pr-title-row");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "pr-title");
        // Title, chip and subline all follow Shown, so they switch to the re-read report once one
        // exists.
        builder.AddContent(20, Shown.FileName);
        builder.CloseElement();
        builder.AddMarkupContent(21, " ");
        builder.OpenComponent<DsChip>(22);
        builder.AddComponentParameter(23, "Label", ClaimReadReportRules.StageLabel(Stage));
        builder.AddComponentParameter(24, "Tone", StageTone);
        builder.CloseComponent();
        builder.AddMarkupContent(25, " ");
        builder.OpenComponent<DsRecordId>(26);
        builder.AddComponentParameter(27, "Kind", "Claim read report");
        builder.AddComponentParameter(28, "Id", (object)Report.Id);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(29, " ");
        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "fp-k");
        builder.AddContent(32, Subline);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // ---- actions -------------------------------------------------------
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "ur-actions");
        builder.OpenComponent<DsButtonControl>(35);
        builder.AddComponentParameter(36, "Label", _copied ? "Copied" : "Copy report");
        builder.AddComponentParameter(37, "Title", "Copy this report as plain text, to hand to whoever fixes the reader");
        builder.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create(this, CopyAsync));
        builder.CloseComponent();
        // Opening and re-reading need an uploaded document. Both handlers check DocumentId again,
        // because a click can arrive after Shown has changed.
        if (Shown.DocumentId is not null)
        {
            builder.OpenComponent<DsButtonControl>(39);
            builder.AddComponentParameter(40, "Label", "Open the file");
            builder.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create(this, OpenFileAsync));
            builder.CloseComponent();
            builder.AddMarkupContent(42, " ");
            builder.OpenComponent<DsButtonControl>(43);
            builder.AddComponentParameter(44, "Label", _readingAgain ? "Reading…" : "Read it again");
            builder.AddComponentParameter(45, "Disabled", _readingAgain);
            builder.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create(this, ReadAgainAsync));
            builder.CloseComponent();
        }
        builder.AddMarkupContent(47, "<span class=\"pgap\"></span>");
        // Chooses Dismiss or Reopen by the local _status, not by Shown.Status. Both buttons go
        // through SaveAsync, so the typed answers and the note are saved along with the new
        // status.
        if (_status == ClaimReadReportStatus.None)
        {
            builder.OpenComponent<DsButtonControl>(48);
            builder.AddComponentParameter(49, "Label", "Dismiss");
            builder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create(this,
                new Func<Task>(() => SaveAsync(ClaimReadReportStatus.Dismissed))));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DsButtonControl>(51);
            builder.AddComponentParameter(52, "Label", "Reopen");
            builder.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create(this,
                new Func<Task>(() => SaveAsync(ClaimReadReportStatus.None))));
            builder.CloseComponent();
        }
        builder.OpenComponent<DsButtonPrimary>(54);
        builder.AddComponentParameter(55, "Label", "Save");
        builder.AddComponentParameter(56, "Hotkey", "save");
        // The lambda reads _status when clicked, not when rendered, so a status changed by an
        // earlier save is the one sent.
        builder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create(this,
            new Func<Task>(() => SaveAsync(_status))));
        builder.CloseComponent();
        builder.CloseElement();

        // ---- flags ---------------------------------------------------------
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "pr-flags");
        // Without a stored document there is nothing to download or run again, so this warning
        // replaces the two buttons hidden above.
        if (Shown.DocumentId is null)
        {
            builder.AddMarkupContent(60,
                "<div class=\"fp-foot\" data-tone=\"warn\"><span aria-hidden=\"true\">▲</span><span>The file did not upload, so this report cannot be read again. Report the invoice again from the claim form or drop it on the list.</span></div>");
        }
        // Shown only after a re-read has produced a line; SaveAsync does not clear it, but loading
        // another report does.
        if (_againLine is { } again)
        {
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "fp-foot");
            builder.AddAttribute(63, "data-tone", _againRight ? "good" : "warn");
            builder.AddAttribute(64, "role", "status");
            builder.OpenElement(65, "span");
            builder.AddAttribute(66, "aria-hidden", "true");
            builder.AddContent(67, _againRight ? "✓" : "▲");
            builder.CloseElement();
            builder.OpenElement(68, "span");
            builder.AddContent(69, again);
            builder.CloseElement();
            builder.CloseElement();
        }
        if (_message is { } message)
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "fp-foot");
            builder.AddAttribute(72, "data-tone", _messageBad ? "bad" : "good");
            builder.AddAttribute(73, "role", "status");
            builder.OpenElement(74, "span");
            builder.AddContent(75, message);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // ---- body ----------------------------------------------------------
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "ur-body");
        builder.OpenElement(78, "table");
        builder.AddAttribute(79, "class", "ur-table");
        builder.OpenElement(80, "caption");
        builder.AddAttribute(81, "class", "ur-cap");
        builder.AddMarkupContent(82, "What the reader read, beside what the invoice actually says. ");
        // The caption's advice depends on where the seeded answers came from; Copy sets
        // AnswersFromClaim to false for the report it builds before a re-read.
        builder.AddContent(83, Shown.AnswersFromClaim
            ? "The answers came from the claim that was saved; correct any that were changed on purpose."
            : "Type what the invoice says where it differs or was missed.");
        builder.CloseElement();

        builder.OpenElement(84, "thead");
        builder.OpenElement(85, "tr");
        builder.AddMarkupContent(86, "<th scope=\"col\">Value</th> ");
        builder.OpenElement(87, "th");
        builder.AddAttribute(88, "scope", "col");
        builder.AddContent(89, "Read ");
        builder.AddContent(90, Shown.AppVersion is { Length: > 0 } version ? "by " + version : "at the time");
        builder.CloseElement();
        // A third column appears only once the report carries a CheckedAt from an earlier re-read.
        // Each row cell in that column is guarded by the same test.
        if (Shown.CheckedAt is not null)
        {
            builder.OpenElement(91, "th");
            builder.AddAttribute(92, "scope", "col");
            builder.AddContent(93, Shown.CheckedVersion is { Length: > 0 } checkedVersion
                ? "Read by " + checkedVersion
                : "Read again");
            builder.CloseElement();
        }
        builder.AddMarkupContent(94, "<th scope=\"col\">Right answer</th>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(95, "tbody");
        // Rows is recomputed on every render from Shown.Read and the current typed answers, so
        // verdicts change as the user types.
        foreach (var row in Rows)
        {
            // Combines the report Id and row key so each label points at its own input; report 42,
            // row total gives ur-42-total.
            var inputId = $"ur-{Shown.Id}-{row.Key}";
            builder.OpenElement(96, "tr");
            builder.OpenElement(97, "th");
            builder.AddAttribute(98, "scope", "row");
            builder.OpenElement(99, "label");
            builder.AddAttribute(100, "for", inputId);
            builder.AddContent(101, row.Label);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(102, "td");
            builder.OpenElement(103, "span");
            builder.AddAttribute(104, "class", "ur-read");
            builder.AddContent(105, row.Read ?? "—");
            builder.CloseElement();
            builder.AddMarkupContent(106, " ");
            builder.OpenElement(107, "span");
            builder.AddAttribute(108, "class", "ur-verdict");
            builder.AddAttribute(109, "data-v", Verdict(row.Verdict));
            builder.AddContent(110, VerdictWord(row.Verdict));
            builder.CloseElement();
            builder.CloseElement();

            // AgainRow runs a full comparison for each row; when it finds no row for this key, the
            // cell shows a dash and no verdict.
            if (Shown.CheckedAt is not null)
            {
                var againRow = AgainRow(row.Key);
                builder.OpenElement(111, "td");
                builder.OpenElement(112, "span");
                builder.AddAttribute(113, "class", "ur-read");
                builder.AddContent(114, againRow?.Read ?? "—");
                builder.CloseElement();
                if (againRow is not null)
                {
                    builder.OpenElement(115, "span");
                    builder.AddAttribute(116, "class", "ur-verdict");
                    builder.AddAttribute(117, "data-v", Verdict(againRow.Verdict));
                    builder.AddContent(118, VerdictWord(againRow.Verdict));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(119, "td");
            builder.OpenElement(120, "input");
            builder.AddAttribute(121, "id", inputId);
            builder.AddAttribute(122, "class", "ds-input ur-input");
            // The input shows the stored typed text, and each keystroke writes through SetTyped.
            // That way Rows, Dirty and the Same as read link all see the raw text at once.
            builder.AddAttribute(123, "value", Typed(row.Key));
            builder.AddAttribute(124, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => SetTyped(row.Key, e.Value?.ToString())));
            builder.CloseElement();
            // The shortcut is offered only when the reader produced a value and the answer box is
            // blank or whitespace; a click copies the read text in as the answer.
            if (row.Read is not null && string.IsNullOrWhiteSpace(Typed(row.Key)))
            {
                builder.OpenElement(125, "button");
                builder.AddAttribute(126, "type", "button");
                builder.AddAttribute(127, "class", "ilink");
                builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => SetTyped(row.Key, row.Read)));
                builder.AddContent(129, "Same as read");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(130, "div");
        builder.AddAttribute(131, "class", "ds-field");
        builder.OpenElement(132, "label");
        builder.AddAttribute(133, "class", "ds-field-label");
        builder.AddAttribute(134, "for", "ur-note-" + Shown.Id);
        builder.AddContent(135, "Note");
        builder.CloseElement();
        builder.AddMarkupContent(136, " ");
        builder.OpenElement(137, "textarea");
        builder.AddAttribute(138, "id", "ur-note-" + Shown.Id);
        builder.AddAttribute(139, "class", "ds-input ur-note");
        builder.AddAttribute(140, "rows", "3");
        builder.AddAttribute(141, "placeholder",
            "Anything the reader should know about this invoice — where the period is written, which total is the right one.");
        // Hand-written two-way binding. SetUpdatesAttributeName marks value as the attribute the
        // oninput handler updates, so the renderer keeps the element's live text in step with it.
        builder.AddAttribute(142, "value", BindConverter.FormatValue(_note));
        builder.AddAttribute(143, "oninput", EventCallback.Factory.CreateBinder(this,
            (string? value) => _note = value, _note));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(144, " ");
        builder.OpenComponent<DsGrammar>(145);
        builder.AddComponentParameter(146, "Value", _note);
        builder.AddComponentParameter(147, "Label", "Note");
        builder.CloseComponent();
        builder.CloseElement();

        // Both trailing sections are skipped when their text is null or empty.
        if (Shown.FormSummary is { Length: > 0 } formSummary)
        {
            builder.OpenElement(148, "div");
            builder.AddAttribute(149, "class", "ur-said");
            builder.AddMarkupContent(150, "<span class=\"fp-k\">What the claim form said</span> ");
            builder.OpenElement(151, "span");
            builder.AddContent(152, formSummary);
            builder.CloseElement();
            builder.CloseElement();
        }
        if (Shown.PageText is { Length: > 0 } pageText)
        {
            builder.OpenElement(153, "details");
            builder.AddAttribute(154, "class", "ur-text");
            builder.AddMarkupContent(155, "<summary>The text the reader saw</summary> ");
            builder.OpenElement(156, "pre");
            builder.AddContent(157, pageText);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // The callback returns null when nothing is unsaved or when the report loaded locally is
        // not the current parameter. Otherwise it returns a name built from the file name, so the
        // entry follows Dirty each time it is asked.
        _tracked = Editors.Track(
            () => _loadedId != Report.Id || !Dirty
                ? null
                : EditorRegistry.Name("Unread claim report", Shown.FileName),
            Lifetime?.Closed ?? default);
    }

    /// <summary>
    /// Releases the registry entry; the null check covers a dispose before OnInitialized ran.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>The report last re-read if there is one and it is the one
    /// shown, else the one on file. Never an edit in progress — the typed
    /// answers live apart from it.</summary>
    private ClaimReadReportDto Shown =>
        _fresh is not null && _fresh.Id == Report.Id ? _fresh : Report;

    /// <summary>
    /// Copies CopyText(Shown), the saved or re-read report, so unsaved typing is left out, as the
    /// message says. Any failure from the JS clipboard call becomes a red status line and leaves
    /// _copied unchanged.
    /// </summary>
    private async Task CopyAsync()
    {
        try
        {
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", ClaimReadReportRules.CopyText(Shown));
            _copied = true;
            Say("Copied the saved report. Anything typed since the last Save is not in it.", false);
        }
        catch (Exception ex)
        {
            Say($"The report could not be copied. {ex.Message}", true);
        }
    }

    protected override void OnParametersSet()
    {
        // Only a new report Id resets the screen. A parameter set for the same Id keeps typed
        // answers, the note and the re-read result.
        if (_loadedId != Report.Id)
        {
            _loadedId = Report.Id;
            _fresh = null;
            _typed.Clear();
            // Prefilled as the engine's value printed back: saving an
            // unchanged screen then rewrites the same Answers.
            foreach (var r in ClaimReadReportRules.Compare(Report.Read, Report.Answers))
                _typed[r.Key] = r.Answer;
            _note = Report.Note;
            _status = Report.Status;
            _againLine = null;
            _message = null;
            _copied = false;
            return;
        }

        // The report on file overtook the one this screen re-read — a
        // re-read from elsewhere, or the next time this page loads fresh.
        if (_fresh is not null
            && Report.CheckedAt >= _fresh.CheckedAt)
            _fresh = null;

        // On every later parameter set, _status follows Shown again, so a status set by SaveAsync
        // holds only until the parent re-renders this component.
        _status = Shown.Status;
    }

    /// <summary>What is shown now, against the corrections on the table.</summary>
    private IReadOnlyList<ClaimReadFieldRow> Rows =>
        ClaimReadReportRules.Compare(Shown.Read,
            ClaimReadReportRules.FromTyped(_typed, out _), Shown.PageText);

    /// <summary>
    /// The same comparison as Rows, run against the re-read values in Shown.Checked, then narrowed
    /// to one key; null when that key is absent.
    /// </summary>
    private ClaimReadFieldRow? AgainRow(string key) =>
        ClaimReadReportRules.Compare(Shown.Checked,
            ClaimReadReportRules.FromTyped(_typed, out _), Shown.PageText)
            .FirstOrDefault(r => r.Key == key);

    // ---- the answers table -------------------------------------------------

    private string? Typed(string key) => _typed.TryGetValue(key, out var v) ? v : null;

    private void SetTyped(string key, string? value)
    {
        _typed[key] = value;
        _message = null;
    }

    // ---- whether anything here is unsaved ----------------------------------

    private bool Dirty
    {
        get
        {
            ClaimInvoiceValues answers = ClaimReadReportRules.FromTyped(_typed, out var error);
            if (error is not null) return true;

            var saved = ClaimReadReportRules.Compare(null, Shown.Answers)
                .ToDictionary(r => r.Key, r => r.Answer);
            if (ClaimReadReportRules.Compare(null, answers)
                .Any(r => saved[r.Key] != r.Answer))
                return true;

            // The note is compared after trimming and turning blank into null: "  " against a
            // saved null is clean, and " x " against "x" is clean.
            return (string.IsNullOrWhiteSpace(_note) ? null : _note.Trim()) != Shown.Note;
        }
    }

    private ClaimReadStage Stage => ClaimReadReportRules.StageOf(Shown);

    /// <summary>
    /// Pieces are joined with " · ", for example outcome · reported stamp by name · for client ·
    /// fixed in version, stamp. Only one of the closed or dismissed pieces is added, and only when
    /// ClosedAt is set.
    /// </summary>
    private string Subline
    {
        get
        {
            var parts = new List<string> { ClaimReadReportRules.OutcomeLabel(Shown.Outcome) };
            parts.Add($"reported {FundingText.Stamp(Shown.ReportedAt)} by {FundingText.Or(Shown.ReportedByName)}");
            if (Shown.ClientName is { Length: > 0 } client) parts.Add($"for {client}");
            if (Shown.Status == ClaimReadReportStatus.Closed && Shown.ClosedAt is { } closed)
                parts.Add($"fixed in {Shown.CheckedVersion ?? "an unrecorded version"}, {FundingText.Stamp(closed)}");
            else if (Shown.Status == ClaimReadReportStatus.Dismissed && Shown.ClosedAt is { } dismissed)
                parts.Add($"dismissed {FundingText.Stamp(dismissed)}{(Shown.ClosedByName is null ? string.Empty : $" by {Shown.ClosedByName}")}");
            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// NeedsAttention and Failing share the warn tone; any stage not listed falls back to neutral.
    /// </summary>
    private string StageTone => Stage switch
    {
        ClaimReadStage.NeedsAttention => "warn",
        ClaimReadStage.Failing => "warn",
        ClaimReadStage.Resolved => "good",
        _ => "neutral",
    };

    /// <summary>
    /// The enum name, lowercased, becomes the data-v hook, so NotOnPage becomes notonpage.
    /// </summary>
    private static string Verdict(ClaimReadVerdict v) => v.ToString().ToLowerInvariant();

    /// <summary>
    /// A verdict not listed here renders as an empty label.
    /// </summary>
    private static string VerdictWord(ClaimReadVerdict v) => v switch
    {
        ClaimReadVerdict.Right => "✓ right",
        ClaimReadVerdict.Wrong => "✗ wrong",
        ClaimReadVerdict.Missed => "missed",
        ClaimReadVerdict.NotChecked => "not checked",
        ClaimReadVerdict.NotOnPage => "not on the page",
        _ => string.Empty,
    };

    // ---- the file, and the two saves ---------------------------------------

    private async Task OpenFileAsync()
    {
        // The returned name is preferred; when it is blank the report's own file name is used.
        // Errors go to the status line as red text.
        if (Shown.DocumentId is not { } id) return;
        try
        {
            var (bytes, suggested, mediaType) = await Api.DownloadDocumentAsync(id);
            await Files.OpenAsync(string.IsNullOrWhiteSpace(suggested) ? Shown.FileName : suggested,
                mediaType, bytes);
        }
        catch (Exception ex) { Say(ex.ToUserMessage(), true); }
    }

    /// <summary>Reads the file again with today's reader and shows the two
    /// reads side by side.</summary>
    private async Task ReadAgainAsync()
    {
        // StateHasChanged before the first await lets the Reading… label and disabled button show
        // while the run is under way.
        if (Shown.DocumentId is null || _readingAgain) return;
        _readingAgain = true;
        _againLine = null;
        _message = null;
        StateHasChanged();
        try
        {
            // Snapshot taken before any save, because SaveAsync clears _fresh and so may change
            // what Shown returns.
            var report = Shown;

            // Unsaved answers and the note are saved first, so they travel
            // with the run.
            if (Dirty)
            {
                var answers = ClaimReadReportRules.FromTyped(_typed, out var error);
                if (error is not null) { Say(error, true); return; }
                // SaveAsync has already shown why it would not save; the early return still passes
                // through finally, which clears the busy flag.
                if (!await SaveAsync(_status, quiet: true)) return;
                // The copy carries the answers, trimmed note and status just saved, so the run
                // compares against them rather than the stale snapshot.
                report = Copy(report, answers, Blank(_note), _status);
            }

            var (rerun, note, same) = await ClaimReadAgain.RunAsync(
                Api, report, TextReader, ClaimFileReading.OurNames(Auth.TenantName));
            // Storing the result makes Shown switch to it, and _status follows its status.
            // OnParametersSet drops it again once the report on file has an equal or later
            // CheckedAt.
            _fresh = rerun;
            _status = rerun.Status;
            _againRight = same;
            _againLine = note;
            // Raised so the parent can reload the list and this report.
            await OnSaved.InvokeAsync();
        }
        catch (Exception ex) { Say(ex.ToUserMessage(), true); }
        finally { _readingAgain = false; StateHasChanged(); }
    }

    /// <returns>False when it would not save, with the reason shown.</returns>
    private async Task<bool> SaveAsync(ClaimReadReportStatus status, bool quiet = false)
    {
        // A malformed answer blocks the save before any call is made.
        var answers = ClaimReadReportRules.FromTyped(_typed, out var error);
        if (error is not null) { Say(error, true); return false; }
        try
        {
            var was = Shown;
            // Taken before the update, against Shown; because Dirty also counts the note, a
            // note-only change sets this too.
            var answersChanged = Dirty;
            await Api.UpdateClaimReadReportAsync(was.Id, new UpdateClaimReadReportRequest
            {
                Answers = answers,
                Note = _note,
                Status = status,
            });
            // A closed report saved as closed with changed answers or note is treated locally as
            // open again, and the message says it stays open until a read passes.
            var reopened = was.Status == ClaimReadReportStatus.Closed
                && status == ClaimReadReportStatus.Closed
                && answersChanged;
            _status = reopened ? ClaimReadReportStatus.None : status;
            // Dropping _fresh makes Shown fall back to Report, which shows the older copy until
            // the parent passes the reloaded one.
            _fresh = null;
            if (!quiet)
                Say(reopened
                    ? "Saved. The answers changed, so it is open until a read passes."
                    : status == was.Status
                        ? "Saved."
                        : $"Saved and marked {ClaimReadReportRules.StatusLabel(status).ToLowerInvariant()}.",
                    false);
            // Raised even for a quiet save made before a re-read, so the parent reloads either
            // way.
            await OnSaved.InvokeAsync();
            return true;
        }
        catch (Exception ex) { Say(ex.ToUserMessage(), true); return false; }
    }

    /// <summary>
    /// A new report object with answers, note and status replaced and AnswersFromClaim set to
    /// false; every other field is taken from the source report.
    /// </summary>
    private static ClaimReadReportDto Copy(ClaimReadReportDto r, ClaimInvoiceValues answers,
        string? note, ClaimReadReportStatus status) => new()
        {
            Id = r.Id,
            Source = r.Source,
            Outcome = r.Outcome,
            Status = status,
            FileName = r.FileName,
            DocumentId = r.DocumentId,
            ClientId = r.ClientId,
            ClientName = r.ClientName,
            ServiceClaimId = r.ServiceClaimId,
            Read = r.Read,
            Answers = answers,
            AnswersFromClaim = false,
            PageText = r.PageText,
            FormSummary = r.FormSummary,
            Note = note,
            AppVersion = r.AppVersion,
            ReportedAt = r.ReportedAt,
            ReportedByName = r.ReportedByName,
            ClosedAt = r.ClosedAt,
            ClosedByName = r.ClosedByName,
            CheckedAt = r.CheckedAt,
            CheckedVersion = r.CheckedVersion,
            CheckedOutcome = r.CheckedOutcome,
            Checked = r.Checked,
        };

    /// <summary>
    /// Blank or whitespace text becomes null; other text is trimmed.
    /// </summary>
    private static string? Blank(string? text) =>
        string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>
    /// Renders at once, because it is called from async handlers and from catch blocks after the
    /// event's own render has passed.
    /// </summary>
    private void Say(string message, bool bad)
    {
        _message = message;
        _messageBad = bad;
        StateHasChanged();
    }
}
