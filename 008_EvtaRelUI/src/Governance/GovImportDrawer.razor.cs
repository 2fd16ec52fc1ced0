using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Client;
using Raldalio.Core.Governance;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client.Governance;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Governance;

/// <summary>
/// Drop several policy files and they come in as policies: each one's words are read out of the file,
/// it is laid out into its headings and clauses, and it is kept as a version the minute it is read.
/// A file that looks like a policy someone already has becomes that policy's next version; one that does
/// not is asked about, because getting that wrong quietly makes a second policy of a first.
/// </summary>
public class GovImportDrawer : ComponentBase, IDisposable
{
    /// <summary>
    /// 20 MB is 20 × 1024 × 1024 = 20,971,520 bytes. The same limit is checked against the reported
    /// size and passed to OpenReadStream, so a file that is larger than it says is still stopped
    /// while it is read.
    /// </summary>
    private const long MaxFileBytes = 20 * 1024 * 1024;

    private readonly List<Row> _rows = [];
    private string _area = "Service";
    /// <summary>A policy until the layout says what a file is. A new file can be made an offer or an agreement.</summary>
    private GovDocumentKind _kind = GovDocumentKind.Policy;
    private bool _pumping, _wasOpen;
    /// <summary>Whether the Claude service was there when the words were laid out.</summary>
    private bool? _byClaude;

    /// <summary>Set to the policy, when more files are added to one that already exists. Changing it clears the files done for the last one.</summary>
    private int? _opened;
    private readonly CancellationTokenSource _gone = new();

    [Inject] private IDocumentTextReader Text { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [Parameter, EditorRequired] public GovIndex Index { get; set; } = default!;
    [Parameter] public bool Open { get; set; }
    /// <summary>Set when more files are added to a policy that already exists, instead of made into new ones.</summary>
    [Parameter] public int? DocumentId { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback OnImported { get; set; }
    [Parameter] public EventCallback<int> OnCheck { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDrawer>(0);
        builder.AddComponentParameter(1, "Open", Open);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddComponentParameter(3, "Kicker", "Policies and documents");
        // The title names the policy only when DocumentId finds one in the index.
        builder.AddComponentParameter(4, "Title", For is { } document ? "Import the file of " + document.Title : "Import policies");
        builder.AddComponentParameter(5, "Subtitle", "Each file is read into text. Nothing becomes a policy until someone has checked it against its file.");
        builder.AddComponentParameter(6, "Wide", 1);
        builder.AddComponentParameter(7, "Class", "gv-dw");
        builder.AddComponentParameter(8, "Rule", "Files read here are kept with the version they become");
        builder.AddComponentParameter(9, "CancelLabel", "Close");
        // No save button is shown until at least one file has been imported.
        builder.AddComponentParameter(10, "SaveLabel", FirstImported is null ? null : "Check the first one");
        // It checks the first row that is Imported, in list order, not the most recent one.
        builder.AddComponentParameter(11, "OnSave", EventCallback.Factory.Create(this, () => FirstImported is { } first ? CheckAsync(first) : Task.CompletedTask));
        builder.AddAttribute(12, "Body", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "gv-dbody");

        builder.OpenComponent<DsFileDrop>(15);
        builder.AddComponentParameter(16, "Class", "gvp-drop");
        builder.AddComponentParameter(17, "Enabled", CanAdd);
        builder.AddAttribute(18, "ChildContent", (RenderFragment)RenderDrop);
        builder.CloseComponent();

        if (For is null)
        {
            builder.OpenElement(42, "label");
            builder.AddAttribute(43, "class", "gvm-ef");
            builder.AddMarkupContent(44, "<span>Area for a new policy</span>");
            builder.OpenElement(45, "select");
            builder.AddAttribute(46, "class", "gvm-inp");
            builder.AddAttribute(47, "value", BindConverter.FormatValue(_area));
            builder.AddAttribute(48, "onchange", EventCallback.Factory.CreateBinder(this, value => _area = value, _area));
            // Tells the renderer that the select's value can change in the browser, so the bound
            // value is written back after a change.
            builder.SetUpdatesAttributeName("value");
            foreach (var area in GovernanceRules.DocumentAreas)
            {
                builder.OpenElement(49, "option");
                builder.AddAttribute(50, "value", area);
                builder.AddContent(51, area);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(52, "label");
            builder.AddAttribute(53, "class", "gvm-ef");
            builder.AddMarkupContent(54, "<span>A new file is</span>");
            builder.OpenElement(55, "select");
            builder.AddAttribute(56, "class", "gvm-inp");
            // The option values are the numbers of the kinds, so they must stay in step with
            // GovDocumentKind.
            builder.AddAttribute(57, "value", (int)_kind);
            builder.AddAttribute(58, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickKind));
            builder.OpenElement(59, "option");
            builder.AddAttribute(60, "value", "1");
            builder.AddContent(61, "A policy");
            builder.CloseElement();
            builder.OpenElement(63, "option");
            builder.AddAttribute(64, "value", "3");
            builder.AddContent(65, "The job offer");
            builder.CloseElement();
            builder.OpenElement(67, "option");
            builder.AddAttribute(68, "value", "4");
            builder.AddContent(69, "The employment agreement");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        if (_rows.Count > 0)
        {
            builder.OpenElement(70, "section");
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "gv-sh");
            builder.OpenElement(73, "h3");
            builder.AddAttribute(74, "class", "gv-st");
            builder.AddContent(75, "Files ");
            builder.OpenElement(76, "span");
            builder.AddAttribute(77, "class", "gv-k");
            builder.AddContent(78, _rows.Count);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "gv-k");
            builder.AddAttribute(81, "role", "status");
            builder.AddContent(82, CountLine);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "gv-rows");
            foreach (var row in _rows)
            {
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "gv-row");
                builder.AddAttribute(88, "data-static", "1");
                builder.OpenElement(89, "span");
                builder.AddAttribute(90, "class", "gv-rowt");
                builder.OpenElement(91, "span");
                builder.AddAttribute(92, "class", "gv-v");
                builder.AddContent(93, row.FileName);
                builder.CloseElement();
                builder.OpenElement(95, "span");
                builder.AddAttribute(96, "class", "gv-k");
                builder.AddContent(97, row.Line);
                builder.CloseElement();
                if (row.State == RowState.Choose && row.Match is { } match)
                {
                    builder.OpenElement(98, "span");
                    builder.AddAttribute(99, "class", "gvp-fix");
                    builder.OpenElement(100, "label");
                    builder.AddAttribute(101, "class", "gvm-ef");
                    builder.AddMarkupContent(102, "<span>Import it as</span>");
                    builder.OpenElement(103, "select");
                    builder.AddAttribute(104, "class", "gvm-inp gvp-file-sel");
                    builder.AddAttribute(105, "value", row.AsNew ? "new" : "next");
                    builder.AddAttribute(106, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Pick(row, e)));
                    builder.OpenElement(107, "option");
                    builder.AddAttribute(108, "value", "next");
                    builder.AddContent(109, "The next version of ");
                    builder.AddContent(110, match.Title);
                    builder.CloseElement();
                    builder.OpenElement(112, "option");
                    builder.AddAttribute(113, "value", "new");
                    builder.AddContent(114, "A new policy, ");
                    builder.AddContent(115, row.Title);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(117, "button");
                    builder.AddAttribute(118, "type", "button");
                    builder.AddAttribute(119, "class", "gv-btn");
                    builder.AddAttribute(120, "data-t", "accent");
                    builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(row)));
                    builder.AddContent(122, "Import");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                // Only an Imported row with an id gets the Check button. Every other state shows a
                // chip with its word and tone.
                if (row.State == RowState.Imported && row.DocumentId is { } doc)
                {
                    builder.OpenElement(123, "button");
                    builder.AddAttribute(124, "type", "button");
                    builder.AddAttribute(125, "class", "gv-btn");
                    builder.AddAttribute(126, "aria-label", "Check " + row.FileName);
                    builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CheckAsync(doc)));
                    // A scanned file asks for a closer check because its text came from page
                    // pictures.
                    builder.AddContent(128, row.Scanned ? "Check it closely" : "Check it");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenComponent<DsChip>(129);
                    builder.AddComponentParameter(130, "Label", Word(row.State));
                    builder.AddComponentParameter(131, "Tone", Tone(row.State));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "class", "gvp-rule");
        builder.AddMarkupContent(134, "<b>The words are copied as the file has them</b>");
        builder.OpenElement(135, "span");
        builder.AddAttribute(136, "class", "gv-k");
        builder.AddContent(137, _byClaude == false
            ? "Claude is not set up here, so the file's own numbering lays out its headings and clauses."
            : "Claude lays out the headings and numbered clauses.");
        builder.AddContent(138, " Raldalio then compares the text with the file and marks any line that did not come across. Words can be corrected while it is checked, and a version history table in the file comes in as the policy's earlier versions.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderDrop(RenderTreeBuilder builder)
    {
        builder.OpenElement(19, "b");
        builder.AddContent(20, For is null ? "Drop the policy files here" : "Drop the policy's file here");
        builder.CloseElement();
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "gv-k");
        builder.AddContent(24, "PDF or Word (.docx)");
        builder.AddContent(25, For is null ? ", as many as you have" : "");
        builder.AddContent(26, ". A scanned page is read from its picture.");
        builder.CloseElement();
        builder.OpenElement(28, "label");
        builder.AddAttribute(29, "class", "gvp-choose");
        builder.AddContent(30, For is null ? "Choose files" : "Choose a file");
        if (For is null)
        {
            builder.OpenComponent<InputFile>(31);
            builder.AddComponentParameter(32, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, AddAsync));
            builder.AddComponentParameter(33, "multiple", true);
            builder.AddComponentParameter(34, "accept", ".pdf,.docx,application/pdf,application/vnd.openxmlformats-officedocument.wordprocessingml.document");
            builder.AddComponentParameter(35, "disabled", !CanAdd);
            builder.AddComponentParameter(36, "aria-label", "Choose policy files");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<InputFile>(37);
            builder.AddComponentParameter(38, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, AddAsync));
            builder.AddComponentParameter(39, "accept", ".pdf,.docx,application/pdf,application/vnd.openxmlformats-officedocument.wordprocessingml.document");
            builder.AddComponentParameter(40, "disabled", !CanAdd);
            builder.AddComponentParameter(41, "aria-label", "Choose the policy's file");
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private void PickKind(ChangeEventArgs e)
    {
        // Anything that does not parse, or is not a defined kind, falls back to Policy.
        _kind = int.TryParse(e.Value?.ToString(), out var k) && Enum.IsDefined((GovDocumentKind)(byte)k)
            ? (GovDocumentKind)(byte)k : GovDocumentKind.Policy;
    }

    /// <summary>The policy these files are being added to, if there is one.</summary>
    private GovDocumentDto? For => DocumentId is { } id ? Index.Document(id) : null;

    /// <summary>
    /// New policies take files at any time. A policy that already exists takes one file, and another only
    /// when every one given so far has failed.
    /// </summary>
    private bool CanAdd => For is not null ? _rows.All(r => r.State == RowState.Failed) : true;

    /// <summary>
    /// The policy the files came in as, or are being checked against. Set once a file has been read, so it
    /// stays where the action is even when the checking of the next file opens the drawer again.
    /// </summary>
    private int? FirstImported => _rows.FirstOrDefault(r => r.State == RowState.Imported)?.DocumentId;

    /// <summary>
    /// The background reader keeps working after the drawer is closed, and was still calling into a review
    /// that had been put away. Stopping it also stops it asking a question nobody is there to answer.
    /// </summary>
    public void Dispose()
    {
        // Cancel is called before Dispose, so the pump's loop check sees the drawer has gone and
        // starts no further file.
        _gone.Cancel();
        _gone.Dispose();
    }

    protected override void OnParametersSet()
    {
        // The work below happens only when Open goes from false to true. Later parameter sets
        // while the drawer stays open change nothing.
        var opened = Open && !_wasOpen;
        _wasOpen = Open;
        if (!opened) return;

        // A different policy is a different drawer: the files already imported or failed for the last one
        // are cleared, while those still waiting or waiting for an answer stay.
        if (_opened != DocumentId)
        {
            _opened = DocumentId;
            // Rows still Waiting, Reading, Choose or Importing are kept, so work in flight is not
            // lost when the drawer is reopened for a different policy.
            _rows.RemoveAll(r => r.State is RowState.Imported or RowState.Failed);
        }

        var document = For;
        if (document is null) return;

        // The document's file has no words recorded against it - an import that read the file but could not
        // be laid out, or one made before the versions were kept as text - so its own is read again as
        // another version and lines up with it. Only when nothing else was dropped on the box, and only
        // once, while no review of it is outstanding.
        var current = Index.InForce(document);
        // Every condition must hold: a version in force with no text, a file behind it, an empty
        // list, and no draft. After the row is added the list is no longer empty, so reopening the
        // drawer never queues the same file twice.
        if (current is not null && !current.HasText && current.File is { } file && _rows.Count == 0 && document.Draft is null)
        {
            // ForcedMatch makes this row skip the title guess and the Choose question, and go
            // straight to that policy's next version.
            _rows.Add(new Row { FileName = file.FileName, ExistingFileId = file.Id, Match = document, ForcedMatch = true });
            _ = PumpAsync();
        }
    }

    private Task Close() => OnClose.InvokeAsync();
    private Task CheckAsync(int documentId) => OnCheck.InvokeAsync(documentId);

    private async Task AddAsync(InputFileChangeEventArgs e)
    {
        // A policy that already exists takes a single file. Otherwise every file given is taken.
        var files = For is not null ? new[] { e.File } : e.GetMultipleFiles(maximumFileCount: e.FileCount);
        foreach (var file in files)
        {
            var row = new Row { FileName = file.Name, ContentType = file.ContentType, Match = For, ForcedMatch = For is not null };
            _rows.Add(row);

            // The size is checked first, so an oversized file fails without any bytes being read.
            if (file.Size > MaxFileBytes)
            {
                Fail(row, "The file is larger than 20 MB.");
                continue;
            }
            try
            {
                using var buffer = new MemoryStream();
                // Files are copied into memory one after another here, before any reading starts.
                // Each row holds its bytes until it is imported or fails.
                await using var stream = file.OpenReadStream(MaxFileBytes);
                await stream.CopyToAsync(buffer);
                row.Bytes = buffer.ToArray();
            }
            catch (Exception ex)
            {
                Fail(row, "The file could not be read: " + ex.ToUserMessage());
            }
        }

        // Reading is done one at a time: these files are the library, and three of those being at once is
        // what the library was built for is neither faster nor safer - it is three copies of the same
        // document at the same moment, and the question of which policy a file becomes asks one at a time.
        _ = PumpAsync();
    }

    private async Task PumpAsync()
    {
        // This guard keeps a single pump running at a time. A second call made while one runs
        // returns at once, and its rows are left for the running loop to find.
        if (_pumping) return;
        _pumping = true;
        try
        {
            // This is the only place rows leave Waiting, and it takes the first one each time
            // round, so files are read in the order they were added. Rows added while it runs are
            // picked up by the same loop. Once the drawer is disposed no further row is started.
            while (!_gone.IsCancellationRequested && _rows.FirstOrDefault(r => r.State == RowState.Waiting) is { } row)
            {
                await ReadAsync(row);
                await InvokeAsync(StateHasChanged);
            }
        }
        finally { _pumping = false; }
    }

    /// <summary>Reads one file, lays it out, and either keeps it on its own round or asks which policy it is.</summary>
    private async Task ReadAsync(Row row)
    {
        row.State = RowState.Reading;
        row.Line = "Reading the file";
        await InvokeAsync(StateHasChanged);

        try
        {
            // The file is already in the library (a policy whose own file was never read), so it is fetched
            // again rather than uploaded once more.
            if (row.Bytes is null && row.ExistingFileId is { } existing)
            {
                var content = await Api.GetGovernanceFileAsync(existing);
                if (content is null)
                {
                    Fail(row, "The file was not found.");
                    return;
                }
                // The library returns the bytes as base64. The content type it gives replaces the
                // empty one this row started with.
                row.Bytes = Convert.FromBase64String(content.Base64);
                row.ContentType = content.ContentType;
            }
            // This catches a row whose read failed in AddAsync without being marked, and a row
            // with neither bytes nor a file in the library.
            if (row.Bytes is not { } bytes)
            {
                Fail(row, "The file could not be read.");
                return;
            }
            var read = await Text.ReadPagesAsync(row.FileName, bytes);
            if (!read.Read)
            {
                Fail(row, read.Problem ?? "No text could be read from the file.");
                return;
            }
            row.Pages = [.. read.Pages];
            row.Scanned = read.Scanned;

            // The words running down what is a contents page and what is the text is not something a rule
            // guesses as well as anyone will read it - so the file's own words are laid out into headings,
            // clauses and the foot the binder put them in, and the version history its last revisions table.
            // Only those, never the lines between them, or a paragraph of the text read out twice.
            row.Line = "Laying out its headings and clauses";
            await InvokeAsync(StateHasChanged);
            var layout = await Api.LayOutGovPolicyAsync(new GovPolicyLayoutRequest { FileName = row.FileName, Pages = row.Pages });
            // Whether the service was there is only asked once, with the first file, and the same answer
            // holds for the rest - so only the first gets it.
            _byClaude ??= layout.ByClaude;
            row.Layout = layout;
            // A layout title that is missing or only whitespace falls back to the file name.
            row.Title = Clean(layout.Title) is { Length: > 0 } t ? t : FromFileName(row.FileName);

            if (!row.ForcedMatch)
                row.Match = MatchOf(row.Title, out var exact) is { } match && (exact || match.Draft is null) ? match : null;

            // A file that looks like a policy someone already has is offered as its next version, and the
            // versions are laid out side by side before anyone commits - the whole point of importing a
            // whole library at once is that a wrong guess is in a box rather than already replaced. Only
            // when the name neither matches that policy's own nor stands on its own: a policy's own name
            // is the order to carry on, and that one is not going to lose a version to a look-alike.
            if (row.Match is { } similar && !row.ForcedMatch && !SameTitle(similar.Title, row.Title))
            {
                row.State = RowState.Choose;
                row.Line = Summary(row) + " · Looks like " + similar.Title;
                return;
            }

            await ImportAsync(row);
        }
        catch (Exception ex)
        {
            Fail(row, ex.ToUserMessage());
        }
    }

    /// <summary>
    /// A file that looks like a policy already held can be imported as that policy's next version, or as
    /// a policy of its own.
    /// </summary>
    private static void Pick(Row row, ChangeEventArgs e) => row.AsNew = e.Value?.ToString() == "new";

    private async Task ChooseAsync(Row row)
    {
        // This guard ignores a second click once the row has moved on, so the same file is not
        // imported twice.
        if (row.State != RowState.Choose) return;
        // Clearing Match makes the request carry no DocumentId, and makes Kind and the upload's
        // boardOnly come from this drawer instead of the look-alike.
        if (row.AsNew) row.Match = null;
        try { await ImportAsync(row); }
        catch (Exception ex) { Fail(row, ex.ToUserMessage()); }
    }

    /// <summary>
    /// Uploads the file unless it is already held, and imports it with its layout as a draft: the next
    /// version of the policy it matched, or a new one.
    /// </summary>
    private async Task ImportAsync(Row row)
    {
        // Layout is set before any row reaches Choose or import. A row without one returns here
        // and keeps the state it had.
        if (row.Layout is not { } layout) return;
        // This check applies to every row with a match, forced and chosen rows included. Nothing
        // is uploaded while the policy has a draft.
        if (row.Match is { Draft: not null } draft)
        {
            Fail(row, draft.Title + " already has a draft. Save it as a version or discard it, then import this file.");
            return;
        }
        row.State = RowState.Importing;
        row.Line = "Keeping it as a draft";
        await InvokeAsync(StateHasChanged);

        var file = row.ExistingFileId;
        if (file is null)
        {
            var upload = await Api.UploadGovernanceFileAsync(
                boardOnly: row.Match?.BoardOnly ?? false,
                fileName: row.FileName,
                contentType: row.ContentType.Length > 0 ? row.ContentType : ContentTypeOf(row.FileName),
                content: row.Bytes!);
            if (upload.File is null)
            {
                Fail(row, upload.Problem ?? "The file was not uploaded.");
                return;
            }
            file = upload.File.Id;
        }
        var saved = await Api.ImportGovPolicyAsync(new GovPolicyImportRequest
        {
            DocumentId = row.Match?.Id,
            // An importer with no policy of its own to match chooses what the file becomes, so a library that
            // also holds offers and agreements is sorted as it is read.
            Kind = row.Match is null ? _kind : null,
            Title = row.Title,
            Area = _area,
            FileId = file.Value,
            Pages = row.Pages,
            // The layout the services produced, so the document keeps its headings, its numbered clauses
            // and the version history its own table records.
            Blocks = layout.Blocks,
            Numbered = layout.Numbered,
            LeftOut = layout.LeftOut,
            ApprovedBy = layout.ApprovedBy,
            ApprovedOn = layout.ApprovedOn,
            NextReview = layout.NextReview,
            History = layout.History
        });
        // Not listed as imported unless it was - a policy that will not file would otherwise sit in the list
        // telling its owner it had, and the one thing the review must not do is say a thing happened.
        if (!saved.Ok)
        {
            Fail(row, saved.Problem ?? "The policy was not imported.");
            return;
        }

        // DocumentId is set before State becomes Imported, because the Check button and
        // FirstImported both read it from an Imported row.
        row.DocumentId = saved.Id;
        // The bytes are dropped once saved or failed, so a long list does not hold every file in
        // memory. A failed row cannot be retried from this row.
        row.Bytes = null;
        row.State = RowState.Imported;
        row.Line = (row.Scanned ? "A scan, read from the page pictures. Check every line of it · " : "") + Summary(row) +
                   (row.Match is { } m ? " · Becomes the next version of " + m.Title + ", already listed"
                                       : " · Not listed yet, so it is added as a new policy");
        // OnImported is raised only after a successful save, and after the row already shows as
        // Imported.
        await OnImported.InvokeAsync();
    }

    private void Fail(Row row, string problem)
    {
        row.State = RowState.Failed;
        row.Line = problem;
        // Failing a row also drops its bytes, whichever step failed.
        row.Bytes = null;
    }

    /// <summary>The policy a file most likely is: one with its name, else one with most of its words.</summary>
    private GovDocumentDto? MatchOf(string title, out bool exact)
    {
        // Only documents the index counts as policies are candidates. Offers and agreements are
        // never matched by name.
        var documents = Index.Centre.Documents.Where(GovIndex.IsPolicy).ToList();
        // The name its own header and footer give it is the policy whichever way the file arrived, so a copy
        // with a different file name still files under what it is.
        if (documents.FirstOrDefault(d => SameTitle(d.Title, title)) is { } same)
        {
            exact = true;
            return same;
        }
        exact = false;
        var mine = Words(title);
        // A title made only of small words or numbers has no words to compare, so it never gets a
        // partial match.
        if (mine.Count is 0) return null;
        // Scores are shared words over all words of both titles. For example, {annual, leave,
        // staff} against {annual, leave} gives 2 / 3 ≈ 0.67 and matches. {leave} against {annual,
        // leave} gives 1 / 2 = 0.5 and does not. A tie goes to the document that comes first in
        // the index.
        return documents
            .Select(d => (Document: d, Score: Overlap(mine, Words(d.Title))))
            .Where(x => x.Score >= 0.6)
            .OrderByDescending(x => x.Score)
            .Select(x => x.Document)
            .FirstOrDefault();
    }

    /// <summary>
    /// Word order, repeats and the small words do not count. "Policy for Leave" is the same as
    /// "Leave". Two titles with no counted words at all count as the same.
    /// </summary>
    private static bool SameTitle(string a, string b) => Words(a).SetEquals(Words(b));
    /// <summary>Words too common to tell one policy from another - left out of the whole-word comparisons.</summary>
    private static readonly HashSet<string> Small = new(["and", "the", "of", "a", "an", "for", "to", "in", "on", "policy", "procedure", "procedures"], StringComparer.Ordinal);

    private static HashSet<string> Words(string s)
        => PolicyText.Words(s).Where(w => !Small.Contains(w) && !w.All(char.IsDigit)).ToHashSet(StringComparer.Ordinal);

    /// <summary>How many words the two share, out of all the words of both - 1 when they are the same.</summary>
    private static double Overlap(HashSet<string> a, HashSet<string> b)
        => a.Count is 0 || b.Count is 0 ? 0 : (double)a.Intersect(b).Count() / a.Union(b).Count();

    /// <summary>The name the layout gives the file, with its spacing made even.</summary>
    private static string? Clean(string? s) => s is null ? null : System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ").Trim();

    /// <summary>
    /// A name made from the file name, for when the layout found none: years, version numbers and the
    /// words scan and final are left out.
    /// </summary>
    private static string FromFileName(string name)
    {
        var s = Path.GetFileNameWithoutExtension(name).Replace('_', ' ').Replace('-', ' ');
        // For example, "HR_Leave-Policy_v2.1_2023_final.docx" becomes "HR Leave Policy". Only
        // years from 1900 to 2099 are removed.
        s = System.Text.RegularExpressions.Regex.Replace(s, @"\b(19|20)\d{2}\b|\bv\d+(\.\d+)*\b|\bscan\b|\bfinal\b", " ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        s = System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ").Trim();
        // If nothing is left, the whole file name, extension included, is used, so a title is
        // never empty.
        return s.Length > 0 ? char.ToUpperInvariant(s[0]) + s[1..] : name;
    }

    private static string ContentTypeOf(string name) => Path.GetExtension(name).ToLowerInvariant() switch
    { ".pdf" => "application/pdf", ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document", _ => "application/octet-stream" };

    /// <summary>What the layout found, in plain words: its headings, its clauses and its history rows.</summary>
    private static string Summary(Row row)
    {
        var blocks = row.Layout?.Blocks ?? [];
        var titles = blocks.Count(b => b.Kind == PolicyBlockKind.Heading);
        var clauses = blocks.Count(b => b.Kind == PolicyBlockKind.Clause);
        var revisions = row.Layout?.History.Count ?? 0;
        // The counts are singular at exactly 1. For example, "3 pages · 2 headings, 14 clauses".
        var laid = $"{row.Pages.Count} {(row.Pages.Count == 1 ? "page" : "pages")} · {titles} {(titles == 1 ? "heading" : "headings")}, {clauses} {(clauses == 1 ? "clause" : "clauses")}";
        // The version history part is left out when there are no history rows.
        return laid + (revisions > 0 ? $" · {revisions} {(revisions == 1 ? "row" : "rows")} of version history" : "");
    }

    private string CountLine
    {
        get
        {
            var parts = new List<string>();
            // A state with no rows is left out, and with no rows at all the line is empty.
            void Count(int n, string word) { if (n > 0) parts.Add($"{n} {word}"); }
            Count(_rows.Count(r => r.State == RowState.Imported), "read");
            // Reading and Importing are counted together, as the chip calls both of them Reading.
            Count(_rows.Count(r => r.State is RowState.Reading or RowState.Importing), "reading");
            Count(_rows.Count(r => r.State == RowState.Choose), "waiting for you");
            Count(_rows.Count(r => r.State == RowState.Failed), "could not be read");
            Count(_rows.Count(r => r.State == RowState.Waiting), "waiting");
            return string.Join(" · ", parts);
        }
    }

    private static string Word(RowState s) => s switch
    {
        RowState.Waiting => "Waiting", RowState.Reading or RowState.Importing => "Reading",
        RowState.Choose => "Say which", RowState.Failed => "Not read", _ => "Read"
    };

    private static string Tone(RowState s) => s switch
    {
        RowState.Choose => "warn", RowState.Waiting => "muted", RowState.Failed => "bad", _ => "neutral"
    };

    private sealed class Row
    {
        public string FileName = "";
        public string ContentType = "";
        public RowState State;
        public string Line = "Waiting to be read";
        public byte[]? Bytes;
        /// <summary>The file is already filed (a policy whose own file was never read), so it is not uploaded again.</summary>
        public int? ExistingFileId;
        public List<string> Pages = [];
        public bool Scanned;
        public GovPolicyLayoutDto? Layout;
        public string Title = "";
        public GovDocumentDto? Match;
        public bool ForcedMatch;
        /// <summary>Imported as a policy of its own, rather than as the next version of one that looked like it.</summary>
        public bool AsNew;
        public int? DocumentId;
    }

    private enum RowState
    {
        Waiting,
        Reading,
        Choose,
        Importing,
        Imported,
        Failed
    }
}
