/*
 * Renders a person's training tab by hand with RenderTreeBuilder: a qualification ladder card,
 * then one card per certificate group, all inside a file drop zone. The person card is fetched
 * through a kept-load helper on the first parameter set for a user id, again when the freshness
 * tracker asks, and again after the drawer reports a save through SavedAsync. Opening a record,
 * recording a ladder level, adding training and dropping a file all go through the cascading
 * ProfileContext's OpenTraining callback, each passing the loaded card and SavedAsync. CanChange,
 * read from the card's viewer rights, decides whether the hidden file input, drop zone and edit
 * controls are live. Load errors and action errors are held in separate fields, so one never hides
 * the other.
 */
using Raldalio.Application.DTOs.Training;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Training;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>A person's training, read from one person card: their qualification ladder and their
/// records by group, with who provided each and its certificate to open.</summary>
public class ProfileTrainingTab : ComponentBase, IDisposable
{
    /// <summary>The person whose training this tab reads.</summary>
    [Parameter] [EditorRequired] public int UserId { get; set; }

    /// <summary>The profile's open/close seam.</summary>
    [CascadingParameter] public ProfileContext? Ctx { get; set; }

    /// <summary>The profile's freshness tracker; this tab registers its reload with it.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>The registration behind this tab's entry in the profile's freshness set.</summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>Drops this tab's registration from the freshness set.</summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>Reads the card again when the profile's freshness tracker asks for it.</summary>
    private async Task RefreshForPillAsync()
    {
        // A user id of zero or less means the person is not yet known, so there is nothing to
        // reload.
        if (UserId <= 0)
            return;

        // InvokeAsync runs the re-render on the component's dispatcher, because this reload is
        // started by the freshness tracker and not by a UI event of this component.
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>The person's name, passed to the drawer and used in the sheet's title.</summary>
    [Parameter] public string FullName { get; set; } = string.Empty;

    /// <summary>
    /// Injected API client used for the person card fetch and the certificate download.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    /// <summary>
    /// KeptLoad is resolved from the service provider on first use and cached in _kept, so every
    /// later load reuses the same instance.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;

    /// <summary>The three certificate groups, always displayed in this order whether or not
    /// anyone holds them yet.</summary>
    private static readonly TrainingType[] RowTypes =
        [TrainingType.SectorSpecific, TrainingType.NonViolentIntervention, TrainingType.SecondaryAids];

    /// <summary>
    /// Null until the first load succeeds; a failed reload leaves the previous card here, but every
    /// render path checks _failure first so the old card is not shown beside the error.
    /// </summary>
    private TrainingPersonCardDto? _card;
    /// <summary>
    /// Set by LoadAsync when the card fetch throws and cleared at the start of each load.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Holds errors from dropping a file or opening a certificate; it is rendered regardless of
    /// load state.
    /// </summary>
    private string? _actionFailure;
    /// <summary>
    /// The user id whose card was last requested; OnParametersSetAsync compares against it so a
    /// re-render with the same id does not refetch.
    /// </summary>
    private int _loadedFor;

    /// <summary>
    /// True only when a card is loaded, the card is not the viewer's own, a Viewer block exists and
    /// it grants CanChange; with no card it is false, so editing controls stay hidden while
    /// loading.
    /// </summary>
    private bool CanChange =>
        _card is { IsOwn: false, Viewer: { } viewerRights } viewer && viewerRights.CanChange;

    private string OpenTitle => CanChange
        ? "Open this training record"
        : "Open this training record, read only";

    /// <summary>
    /// Rebuilt as a new list on every access, keeping only records whose category is Training; it
    /// is empty while the card is null.
    /// </summary>
    private List<TrainingRecordDto> Typed =>
        _card?.Records.Where(r => r.Category == TrainingRecordCategory.Training).ToList() ?? [];

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The whole tab sits inside the drop zone, whose Enabled follows CanChange so read-only
        // viewers cannot drop files.
        builder.OpenComponent<DsFileDrop>(0);
        builder.AddComponentParameter(1, "Class", "trt");
        builder.AddComponentParameter(2, "Enabled", CanChange);
        builder.AddComponentParameter(3, "data-drop-line", "Drop to read the certificate");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)DropContent);
        builder.CloseComponent();
    }

    private void DropContent(RenderTreeBuilder builder)
    {
        // The hidden file input exists only for viewers who can change; its OnChange hands the
        // chosen file to DroppedAsync, accepting PDFs and images.
        if (CanChange)
        {
            builder.OpenComponent<InputFile>(0);
            builder.AddComponentParameter(1, "style", "display:none");
            builder.AddComponentParameter(2, "OnChange",
                EventCallback.Factory.Create<InputFileChangeEventArgs>(this, DroppedAsync));
            builder.AddComponentParameter(3, "accept", ".pdf,image/*");
            builder.AddComponentParameter(4, "aria-hidden", "true");
            builder.AddComponentParameter(5, "tabindex", "-1");
            builder.CloseComponent();
        }

        // The ladder card comes first; its head takes LadderHead as content and HeadActions as its
        // action area.
        builder.OpenElement(6, "section");
        builder.AddAttribute(7, "class", "pcard trt-lad");
        builder.OpenComponent<DsCardHead>(8);
        builder.AddComponentParameter(9, "Title", "Sector qualification");
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)LadderHead);
        builder.AddComponentParameter(11, "Actions", (RenderFragment)HeadActions);
        builder.CloseComponent();

        // An action error sits above the load state, so it stays visible whether the card is
        // loading, loaded or failed.
        if (_actionFailure is not null)
        {
            builder.OpenComponent<DsStateInlineError>(12);
            builder.AddComponentParameter(13, "Title", "That did not work");
            builder.AddComponentParameter(14, "Message", _actionFailure);
            builder.CloseComponent();
        }

        // A load failure wins over any card held from before; no card and no failure means the
        // first load is still running.
        if (_failure is not null)
        {
            builder.OpenComponent<DsStateInlineError>(15);
            builder.AddComponentParameter(16, "Title", "The training did not load");
            builder.AddComponentParameter(17, "Message", _failure);
            builder.CloseComponent();
        }
        else if (_card is null)
        {
            builder.AddMarkupContent(18, "<p class=\"trc-empty\">Loading…</p>");
        }
        else
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "hrlv");
            // Each ladder step is drawn one of three ways: a step with a record opens that record,
            // a step with an offer opens the bulk drawer preset to the offer's course, and any
            // other step is a plain, unclickable div. Record is tested first, so a step with both
            // opens the record.
            foreach (var step in TrainingWords.Ladder(Typed, _card.Courses, CanChange))
            {
                if (step.Record is { } record)
                {
                    builder.OpenElement(21, "button");
                    builder.AddAttribute(22, "type", "button");
                    builder.AddAttribute(23, "class", "hrlv-i");
                    builder.AddAttribute(24, "data-s", step.State);
                    builder.AddAttribute(25, "title", OpenTitle);
                    builder.AddAttribute(26, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenRecord(record)));
                    builder.AddContent(27, LadderBody(step));
                    builder.CloseElement();
                }
                else if (step.Offer is { } offer)
                {
                    builder.OpenElement(28, "button");
                    builder.AddAttribute(29, "type", "button");
                    builder.AddAttribute(30, "class", "hrlv-i");
                    builder.AddAttribute(31, "data-s", step.State);
                    builder.AddAttribute(32, "title", $"Record Level {step.Level}");
                    builder.AddAttribute(33, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenBulk(null, offer.Id)));
                    builder.AddContent(34, LadderBody(step));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "hrlv-i");
                    builder.AddAttribute(37, "data-s", step.State);
                    builder.AddContent(38, LadderBody(step));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // The group cards need a loaded card with no failure; otherwise the tab shows only the
        // ladder card's error or loading line.
        if (_card is null || _failure is not null)
            return;

        // The newest aid is worked out once and passed to every Status call, so each row is judged
        // against the same record.
        var newest = TrainingWords.NewestAid(Typed);
        // Every group in RowTypes gets a card even with no records, showing a zero count and "None
        // recorded".
        foreach (var type in RowTypes)
        {
            var records = TrainingWords.InGroup(Typed, type);
            builder.OpenElement(39, "section");
            builder.AddAttribute(40, "class", "pcard");
            builder.OpenComponent<DsCardHead>(41);
            builder.AddComponentParameter(42, "Title", TrainingWords.GroupTitle(type, true));
            builder.AddComponentParameter(43, "Count", (int?)records.Count);
            builder.CloseComponent();
            builder.AddMarkupContent(44, "\n");
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "hrl");
            foreach (var r in records)
            {
                // DotTone maps the status tone to the row's data-t value, shared by the row and
                // its status word.
                var status = TrainingWords.Status(r, newest);
                var tone = DotTone(status.Tone);
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "hrr");
                builder.AddAttribute(49, "data-t", tone);

                builder.OpenElement(50, "span");
                builder.AddAttribute(51, "class", "hrn");
                builder.OpenElement(52, "span");
                builder.AddContent(53, r.CourseName);
                builder.CloseElement();
                builder.OpenElement(54, "span");
                // The second line combines provider and client: provider "P" with client "C" gives
                // "P · with C", a blank provider gives "with C", and no client gives the provider
                // alone.
                builder.AddContent(55, r.ClientName is { Length: > 0 } client
                    ? string.IsNullOrWhiteSpace(r.Provider) ? "with " + client : r.Provider + " · with " + client
                    : r.Provider);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(56, "\n");

                builder.OpenElement(57, "span");
                builder.AddAttribute(58, "class", "hrc");
                builder.AddMarkupContent(59, "<span>Status</span>");
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "hrst");
                builder.OpenElement(62, "span");
                builder.AddAttribute(63, "class", "hrw");
                builder.AddAttribute(64, "data-t", tone);
                builder.AddContent(65, status.Word);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(66, "\n");

                builder.OpenElement(67, "span");
                builder.AddAttribute(68, "class", "hrc");
                // A null attribute value makes Blazor leave the attribute out, so data-m="1"
                // appears only on cells whose date is missing.
                builder.AddAttribute(69, "data-m", r.StartedOn is null ? "1" : null);
                builder.AddMarkupContent(70, "<span>Started</span>");
                builder.OpenElement(71, "span");
                builder.AddContent(72, r.StartedOn is { } started ? TrainingWords.Day(started) : "Not recorded");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(73, "\n");

                builder.OpenElement(74, "span");
                builder.AddAttribute(75, "class", "hrc");
                builder.AddAttribute(76, "data-m", r.FinishedOn is null ? "1" : null);
                builder.AddMarkupContent(77, "<span>Finished</span>");
                builder.OpenElement(78, "span");
                builder.AddContent(79, r.FinishedOn is { } finished ? TrainingWords.Day(finished) : "Not yet");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(80, "\n");

                builder.OpenElement(81, "span");
                builder.AddAttribute(82, "class", "hrc");
                builder.AddAttribute(83, "data-m", r.ExpiresOn is null ? "1" : null);
                builder.AddMarkupContent(84, "<span>Expires</span>");
                builder.OpenElement(85, "span");
                builder.AddContent(86, TrainingWords.ExpiresCell(r));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(87, "\n");

                builder.OpenElement(88, "span");
                builder.AddAttribute(89, "class", "hrc");
                builder.AddMarkupContent(90, "<span>Certificate</span>");
                // Rows with a certificate id get a button that downloads and opens the file; rows
                // without one show "No file".
                if (r.CertificateId is { } id)
                {
                    builder.OpenElement(91, "span");
                    builder.AddAttribute(92, "class", "hrf");
                    builder.OpenElement(93, "button");
                    builder.AddAttribute(94, "type", "button");
                    builder.AddAttribute(95, "class", "hrf-n");
                    builder.AddAttribute(96, "title", "Open " + r.CertificateName);
                    builder.AddAttribute(97, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenCertificateAsync(id)));
                    builder.AddContent(98, r.CertificateName ?? "Certificate");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(99, "<span class=\"hrf-none\">No file</span>");
                }
                builder.CloseElement();
                builder.AddMarkupContent(100, "\n");

                builder.OpenElement(101, "span");
                builder.AddAttribute(102, "class", "act");
                // Both branches call the same OpenRecord; only the icon, title and accessible
                // label change with CanChange.
                if (CanChange)
                {
                    builder.OpenElement(103, "button");
                    builder.AddAttribute(104, "class", "pctl pctl-sq");
                    builder.AddAttribute(105, "type", "button");
                    builder.AddAttribute(106, "title", "Open this training record");
                    builder.AddAttribute(107, "aria-label", "Open " + r.CourseName);
                    builder.AddAttribute(108, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenRecord(r)));
                    builder.OpenComponent<DsStrokeIcon>(109);
                    builder.AddComponentParameter(110, "Kind", "pencil");
                    builder.AddComponentParameter(111, "Size", "13px");
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(112, "button");
                    builder.AddAttribute(113, "class", "pctl pctl-sq");
                    builder.AddAttribute(114, "type", "button");
                    builder.AddAttribute(115, "title", OpenTitle);
                    builder.AddAttribute(116, "aria-label", "Open " + r.CourseName + ", read only");
                    builder.AddAttribute(117, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenRecord(r)));
                    builder.OpenComponent<DsStrokeIcon>(118);
                    builder.AddComponentParameter(119, "Kind", "document");
                    builder.AddComponentParameter(120, "Size", "13px");
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // The marker is written inside the list div after the loop, so an empty group still
            // shows its card with this line.
            if (records.Count == 0)
                builder.AddMarkupContent(121, "<span class=\"trc-none\">None recorded</span>");
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    // The ladder card's head line: the base the ladder starts from, opening its record when it has one.
    private void LadderHead(RenderTreeBuilder builder)
    {
        // The head line stays empty while loading or after a failure, and also when the ladder has
        // no base line.
        if (_card is null || _failure is not null)
            return;
        if (TrainingWords.LadderBase(Typed) is not { } baseLine)
            return;

        // When the base has its own record the line is a button that opens it; otherwise it is a
        // plain span with the same text.
        if (TrainingWords.LadderBaseRecord(Typed) is { } zeroRecord)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "trt-base trt-base-open");
            builder.AddAttribute(3, "title", "Open this training record");
            builder.AddAttribute(4, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenRecord(zeroRecord)));
            builder.AddContent(5, baseLine);
            builder.CloseElement();
            return;
        }

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "trt-base");
        builder.AddContent(8, baseLine);
        builder.CloseElement();
    }

    private void HeadActions(RenderTreeBuilder builder)
    {
        // The export button appears only with a loaded card and at least one training record; its
        // note shows the count, for example "3 records".
        if (_card is not null && _failure is null && Typed.Count > 0)
        {
            builder.OpenComponent<DsExcelButton>(0);
            builder.AddComponentParameter(1, "Label", "Training records");
            builder.AddComponentParameter(2, "Note", $"{Typed.Count} records");
            builder.AddComponentParameter(3, "FileName", "Training");
            builder.AddComponentParameter(4, "Build", new Func<Task<byte[]>>(ExcelAsync));
            builder.AddComponentParameter(5, "Title", "Export every training record here to Excel, with its status and dates");
            builder.CloseComponent();
        }

        // The add button opens the bulk drawer with no pending file and no preset course.
        if (CanChange && _card is not null)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "trt-adds");
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "trc-add");
            builder.AddAttribute(11, "title", "Record training");
            builder.AddAttribute(12, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenBulk(null, null)));
            builder.OpenComponent<DsStrokeIcon>(13);
            builder.AddComponentParameter(14, "Kind", "plus");
            builder.AddComponentParameter(15, "Size", "13px");
            builder.CloseComponent();
            builder.AddMarkupContent(16, "Record training\n");
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>Every training record on this card in one sheet. Kind's labels are the card's own
    /// group names, so the sheet never coins words the page does not use.</summary>
    private Task<byte[]> ExcelAsync()
    {
        // Built synchronously and wrapped in Task.FromResult to match the export button's
        // Func<Task<byte[]>> signature.
        var newest = TrainingWords.NewestAid(Typed);
        // The card's own order: its certificate groups (RowTypes), then level, then newest first.
        int Kind(TrainingRecordDto r) =>
            Array.IndexOf(RowTypes, r.Type!.Value) is var i and >= 0 ? i : -1;
        // Rows sort by the group's index in RowTypes (a type not listed gives -1 and sorts first),
        // then by level with a missing level taken as 0, then newest first by finish date, falling
        // back to start date. A record with neither date gets DateTime.MinValue and sorts last in
        // its level. For example, two level 2 sector records finished on different days list the
        // later one first.
        var rows = Typed.OrderBy(Kind).ThenBy(r => r.Level ?? 0)
            .ThenByDescending(r => r.FinishedOn ?? r.StartedOn ?? DateTime.MinValue).ToList();
        // Column order here is the sheet's column order; date columns leave the cell empty when
        // the date is missing, unlike the card's "Not recorded" and "Not yet".
        var columns = new GridExportPart<TrainingRecordDto>[]
        {
            // TrainingWords.GroupTitle, the same word the card shows.
            XlsxSheet.Column<TrainingRecordDto>("Kind",
                r => TrainingWords.GroupTitle(r.Type!.Value, card: true)),
            XlsxSheet.Column<TrainingRecordDto>("Course", r => r.CourseName),
            XlsxSheet.Column<TrainingRecordDto>("Provider", r => r.Provider),
            XlsxSheet.Column<TrainingRecordDto>("Level", r => r.Level),
            XlsxSheet.Column<TrainingRecordDto>("With client", r => r.ClientName),
            XlsxSheet.Column<TrainingRecordDto>("Stage", r => TrainingWords.Stage(r.Stage)),
            XlsxSheet.Column<TrainingRecordDto>("Status", r => TrainingWords.Status(r, newest).Word),
            XlsxSheet.Column<TrainingRecordDto>("Started", r => r.StartedOn is { } d ? TrainingWords.Day(d) : null),
            XlsxSheet.Column<TrainingRecordDto>("Finished", r => r.FinishedOn is { } d ? TrainingWords.Day(d) : null),
            XlsxSheet.Column<TrainingRecordDto>("Expires", r => r.ExpiresOn is { } d ? TrainingWords.Day(d) : null),
            XlsxSheet.Column<TrainingRecordDto>("Certificate", r => r.CertificateName
                ?? (r.CertificateId is not null ? "Certificate" : "No file")),
        };
        // The sheet title carries the person's name, so an empty FullName leaves only the prefix.
        return Task.FromResult(XlsxSheet.Build($"Training · {FullName}", "Every training record on this card",
            "Training", columns, rows));
    }

    // A state with no tone of its own renders as none, an undotted span.
    private static string? DotTone(string tone) => tone is "good" ? "ok"
        : tone is "info" or "warn" or "bad" ? tone : "none";

    // The ladder chip body: the level, its standing word, and where the learner is.
    private static RenderFragment LadderBody(TrainingWords.LadderStep st) => builder =>
    {
        // The chip body is a static fragment, so it reads only the step passed in and none of the
        // component's state.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "hrlv-n");
        builder.AddContent(2, "Level ");
        builder.AddContent(3, st.Level);
        builder.CloseElement();
        builder.AddMarkupContent(4, "\n");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "hrlv-w");
        // Only a waiting step gets the warn tone; every other state leaves data-t off.
        builder.AddAttribute(7, "data-t", st.State == "waiting" ? "warn" : null);
        builder.AddContent(8, st.Word);
        builder.CloseElement();
        // The learner line is drawn only when it has text; null and empty are both skipped.
        if (st.Line is { Length: > 0 } line)
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "hrlv-l");
            builder.AddContent(11, line);
            builder.CloseElement();
        }
        // A step with an offer also shows a call to action naming the level it would record.
        if (st.Offer is not null)
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "hrlv-cta");
            builder.AddContent(14, "Record Level ");
            builder.AddContent(15, st.Level);
            builder.CloseElement();
        }
    };

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        // Registration happens once; if no tracker is cascaded yet, _freshnessSource stays null
        // and a later parameter set tries again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Loads happen only for a known id that differs from the last requested one, so switching
        // to another person loads their card.
        if (UserId <= 0 || _loadedFor == UserId)
            return; // before the person's id is known, and after this card has loaded
        // The id is recorded before the await, so parameter sets arriving during the fetch do not
        // start a second load; a failed load is retried only by the freshness tracker or a save,
        // not by new parameters.
        _loadedFor = UserId;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Clearing the failure up front lets a successful reload remove an old error; _card is
        // kept until a new card arrives.
        _failure = null;
        try
        {
            // The fetch is keyed by the person's kept key with "training" appended, and the apply
            // callback stores the card and marks the tab fresh. StateHasChanged is passed in so
            // the kept-load helper can trigger re-renders itself.
            await Kept.RunAsync(KeptKeys.Person(UserId) + "training",
                () => Api.GetTrainingPersonCardAsync(UserId),
                card =>
                {
                    _card = card;
                    // Marks this tab as freshly loaded.
                    _freshnessSource?.Loaded();
                },
                StateHasChanged);
        }
        catch (Exception ex)
        {
            // Any exception from the fetch becomes the user-facing message shown in the ladder
            // card's error.
            _failure = ex.ToUserMessage();
        }
    }

    private void OpenBulk(TrainingDrawer.PendingFile? file, int? courseId)
    {
        // Without a card nothing opens, since TrainingOpen carries the card to the drawer.
        if (_card is null)
            return;
        // When there is no context or no OpenTraining callback the click does nothing; SavedAsync
        // is passed so a save in the drawer reloads this tab.
        Ctx?.OpenTraining?.Invoke(new TrainingOpen(UserId, FullName, TrainingDrawerMode.Bulk, _card,
            null, file, SavedAsync, courseId));
    }

    private void OpenRecord(TrainingRecordDto r)
    {
        if (_card is null)
            return;
        // Record mode passes the chosen record and no file; the drawer receives the same
        // SavedAsync reload.
        Ctx?.OpenTraining?.Invoke(new TrainingOpen(UserId, FullName, TrainingDrawerMode.Record, _card,
            r, null, SavedAsync));
    }

    private async Task DroppedAsync(InputFileChangeEventArgs e)
    {
        // A new drop clears the previous action error first.
        _actionFailure = null;
        // The limit is 20 × 1024 × 1024 = 20,971,520 bytes; checking it first gives a readable
        // message instead of an exception from OpenReadStream, whose limit is the same.
        if (e.File.Size > 20 * 1024 * 1024)
        {
            _actionFailure = e.File.Name + " is larger than 20 MB. Attach a smaller copy.";
            return;
        }

        // The whole file is copied into memory, because the pending file carries a byte array.
        await using var stream = e.File.OpenReadStream(20 * 1024 * 1024);
        using var buffer = new MemoryStream();
        await stream.CopyToAsync(buffer);
        // An empty content type falls back to application/octet-stream; the drawer opens in bulk
        // mode with the file and no preset course.
        OpenBulk(new TrainingDrawer.PendingFile(
            e.File.Name, string.IsNullOrEmpty(e.File.ContentType) ? "application/octet-stream" : e.File.ContentType,
            buffer.ToArray()), null);
    }

    /// <summary>
    /// The string passed in by the drawer is ignored; any save reloads the whole card and
    /// re-renders.
    /// </summary>
    private async Task SavedAsync(string _)
    {
        await LoadAsync();
        StateHasChanged();
    }

    private async Task OpenCertificateAsync(Guid id)
    {
        // Clearing first means a successful open also removes an older action error.
        _actionFailure = null;
        try
        {
            // The download returns the bytes, file name and content type, which go straight to the
            // file opener.
            var (bytes, file, contentType) = await Api.DownloadDocumentAsync(id);
            await FileOpener.OpenAsync(file, contentType, bytes);
        }
        catch (Exception ex)
        {
            // Download and open failures share one message, prefixed so the user knows which
            // action failed.
            _actionFailure = "The certificate could not be opened: " + ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Injected opener that presents downloaded certificate bytes to the user.
    /// </summary>
    [Inject] private IFileOpener FileOpener { get; set; } = null!;
}
