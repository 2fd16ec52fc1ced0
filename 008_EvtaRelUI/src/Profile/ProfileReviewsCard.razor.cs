/*
 * Renders one person's staff reviews on their profile: probation status, the contracted probation
 * stages, the next review with its action buttons, and the signed history with links to open each
 * review or its files. OnParametersSetAsync loads the person through KeptLoad when UserId changes,
 * and a cascading FreshnessTracker can later trigger a reload through RefreshForPillAsync. The
 * loaded person sits in _person, load errors in _failure and download errors in _fileFailure, and
 * BuildRenderTree reads all three. Pressing "Done on paper" or "Add a file" sets _paper, which
 * shows the on-paper drawer; when the drawer reports done, PaperDoneAsync reloads and points
 * _paper at the fresh copy of the same review.
 */
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.StaffReviews;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The render tree is built by hand in C#. IDisposable releases the freshness registration when the
/// component goes away.
/// </summary>
public class ProfileReviewsCard : ComponentBase, IDisposable
{
    /// <summary>The person whose reviews these are.</summary>
    [Parameter, EditorRequired]
    public int UserId { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    /// <summary>
    /// Used only to build the KeptLoad instance, on first access.
    /// </summary>
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [Inject] private IFileOpener FileOpener { get; set; } = null!;

    /// <summary>
    /// Null when no tracker cascades down, and then no refresh registration is made.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Created on first use and reused for the rest of the component's life.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;

    private FreshnessSource? _freshnessSource;
    private StaffReviewPersonDto? _person;
    private string? _failure;
    /// <summary>
    /// The UserId last loaded. Zero means nothing has loaded yet, which works because
    /// OnParametersSetAsync never loads an id of zero or below.
    /// </summary>
    private int _loadedFor;
    /// <summary>
    /// True while a file download is in flight. Every file button on the card reads this same flag,
    /// so one download disables all of them.
    /// </summary>
    private bool _opening;
    private string? _fileFailure;
    /// <summary>
    /// The review shown in the on-paper drawer. Null hides the drawer.
    /// </summary>
    private ScheduledReviewDto? _paper;

    public void Dispose() => _freshnessSource?.Dispose();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While the first load runs, both _person and _failure are null and nothing renders. If a
        // reload fails after a successful load, this branch still wins and the earlier data stays
        // on screen.
        if (_person is { } p)
        {
            // Signed and Imported rows both count as history, newest first. SignedAt is used for
            // ordering, and a row without it sorts by its DueOn.
            List<ScheduledReviewDto> signed = p.Reviews
                .Where(r => r.State is "Signed" or "Imported")
                .OrderByDescending(r => r.SignedAt ?? r.DueOn)
                .ToList();
            // Null when NextReviewId matches no review, and then the whole next-review block is
            // skipped.
            ScheduledReviewDto? next = p.Reviews.FirstOrDefault(r => r.Id == p.NextReviewId);
            List<ScheduledReviewDto> stages = Stages(p);

            // Sequence numbers are fixed literals tied to each source position, which the
            // renderer's diffing depends on. Keep them unique and stable when editing.
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "pcard rvc");
            builder.AddAttribute(2, "aria-labelledby", "rvc-title");
            builder.OpenComponent<DsCardHead>(3);
            builder.AddComponentParameter(4, "Title", "Reviews");
            builder.AddComponentParameter(5, "Id", "rvc-title");
            // The head count is the number of signed and imported reviews, not the number of
            // scheduled ones.
            builder.AddComponentParameter(6, "Count", (int?)signed.Count);
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\r\n\r\n        ");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "rvc-state");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "rvc-word");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "data-t", p.ProbationTone);
            builder.AddContent(14, p.ProbationWords);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n            ");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "rvc-line");
            builder.AddContent(18, p.ProbationLine);
            builder.CloseElement();
            builder.CloseElement();

            if (stages.Count > 0)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "rvc-stages");
                foreach (ScheduledReviewDto stage in stages)
                {
                    string tone = StageTone(stage);
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "rvc-stage");
                    builder.AddAttribute(23, "data-s", tone);
                    builder.OpenElement(24, "span");
                    builder.AddAttribute(25, "class", "rvc-sn");
                    builder.AddContent(26, stage.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(27, "\r\n                        ");
                    builder.OpenElement(28, "span");
                    builder.AddAttribute(29, "class", "rvc-sw");
                    // Only the "due" and "late" tones mark the state words as bad. A null value
                    // leaves the attribute off.
                    builder.AddAttribute(30, "data-t", tone is "due" or "late" ? "bad" : null);
                    builder.AddContent(31, stage.StateWords);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            if (next is not null)
            {
                // Bad when flagged overdue, or when still Due with a due date today or earlier.
                // For example, DueOn equal to today gives Days 0, which counts as bad.
                bool nextIsBad = next.Overdue
                    || (next.State == "Due" && (next.DueOn - DateTime.Today).Days <= 0);
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "rvc-next");
                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "rvc-next-t");
                builder.AddMarkupContent(36, "<span class=\"rvc-k\">Next review</span>\r\n                    ");
                builder.OpenElement(37, "b");
                builder.AddContent(38, next.Name);
                builder.CloseElement();
                builder.AddMarkupContent(39, "\r\n                    ");
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "rvc-sw");
                builder.AddAttribute(42, "data-t", nextIsBad ? "bad" : null);
                builder.AddContent(43, next.StateWords);
                builder.CloseElement();
                builder.CloseElement();

                // Nothing is offered on the viewer's own profile. The Action helper also returns
                // null when the manager has nothing to press.
                if (!p.IsSelf && Action(p, next) is { } label)
                {
                    builder.OpenElement(44, "button");
                    builder.AddAttribute(45, "type", "button");
                    builder.AddAttribute(46, "class", "fm-btn fm-btnp");
                    builder.AddAttribute(47, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(next.Id)));
                    builder.AddContent(48, label);
                    builder.CloseElement();
                }

                // The paper route depends only on the review's own flag, not on Action, so it can
                // show even when no primary button does.
                if (!p.IsSelf && next.CanRecordOnPaper)
                {
                    builder.OpenElement(49, "button");
                    builder.AddAttribute(50, "type", "button");
                    builder.AddAttribute(51, "class", "fm-btn");
                    builder.AddAttribute(52, "title", "Record it as done on the day it was completed, with the copies");
                    builder.AddAttribute(53, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPaper(next)));
                    builder.AddContent(54, "Done on paper");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "rvc-hist");
            builder.AddMarkupContent(57, "<span class=\"rvc-hh\">Signed</span>");
            if (signed.Count == 0)
                builder.AddMarkupContent(58, "<span class=\"rvc-none\">No reviews signed yet</span>");

            foreach (ScheduledReviewDto row in signed)
            {
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "rvc-row");
                builder.OpenElement(61, "span");
                builder.AddAttribute(62, "class", "rvc-row-t");
                builder.OpenElement(63, "b");
                // Imported rows show ShortName and other rows show Name.
                builder.AddContent(64, row.State == "Imported" ? row.ShortName : row.Name);
                builder.CloseElement();
                builder.AddMarkupContent(65, "\r\n                        ");
                builder.OpenElement(66, "span");
                builder.AddAttribute(67, "class", "rvc-line");
                builder.AddContent(68, row.SignedLine);
                builder.CloseElement();
                builder.CloseElement();

                if (row.OutcomeLabel is { } outcome)
                {
                    builder.OpenElement(69, "span");
                    builder.AddAttribute(70, "class", "rvc-chip");
                    builder.AddContent(71, outcome);
                    builder.CloseElement();
                }

                // A row with a form record opens the review sheet. A row on paper gets a button
                // per copy, an optional add button and an open button. Any other row gets at most
                // one button for its single attached file.
                if (row.FormRecordId.HasValue)
                {
                    builder.OpenElement(72, "button");
                    builder.AddAttribute(73, "type", "button");
                    builder.AddAttribute(74, "class", "rvc-open");
                    builder.AddAttribute(75, "title", "Open this review");
                    builder.AddAttribute(76, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(row.Id)));
                    builder.AddContent(77, "Open");
                    builder.CloseElement();
                }
                else if (row.OnPaper)
                {
                    foreach (StaffReviewFileDto file in row.Files)
                    {
                        builder.OpenElement(78, "button");
                        builder.AddAttribute(79, "type", "button");
                        builder.AddAttribute(80, "class", "rvc-open");
                        builder.AddAttribute(81, "title", "Open " + file.Name);
                        builder.AddAttribute(82, "disabled", _opening);
                        builder.AddAttribute(83, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFileAsync(file.Id)));
                        // A lone copy reads "Open file". With several copies, each label comes
                        // from CopyLabel applied to the file's name.
                        builder.AddContent(84, row.Files.Count == 1 ? "Open file" : StaffReviewOnPaper.CopyLabel(file.Name));
                        builder.CloseElement();
                    }

                    if (row.CanAddFile)
                    {
                        builder.OpenElement(85, "button");
                        builder.AddAttribute(86, "type", "button");
                        builder.AddAttribute(87, "class", "rvc-open");
                        builder.AddAttribute(88, "title", "File a scanned copy on this review");
                        builder.AddAttribute(89, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPaper(row)));
                        builder.AddContent(90, "Add a file");
                        builder.CloseElement();
                    }

                    builder.OpenElement(91, "button");
                    builder.AddAttribute(92, "type", "button");
                    builder.AddAttribute(93, "class", "rvc-open");
                    builder.AddAttribute(94, "title", "Open this review");
                    builder.AddAttribute(95, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(row.Id)));
                    builder.AddContent(96, "Open");
                    builder.CloseElement();
                }
                else if (row.FileId is { } fileId)
                {
                    builder.OpenElement(97, "button");
                    builder.AddAttribute(98, "type", "button");
                    builder.AddAttribute(99, "class", "rvc-open");
                    builder.AddAttribute(100, "title", "Open " + row.FileName);
                    builder.AddAttribute(101, "disabled", _opening);
                    builder.AddAttribute(102, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFileAsync(fileId)));
                    builder.AddContent(103, "Open file");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Shown inside the history block, under the rows, until the next download attempt
            // clears it.
            if (_fileFailure is { } fileFailure)
            {
                builder.OpenElement(104, "span");
                builder.AddAttribute(105, "class", "rvc-line");
                builder.AddAttribute(106, "data-t", "bad");
                builder.AddAttribute(107, "role", "alert");
                builder.AddContent(108, fileFailure);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The drawer is mounted only while _paper is set and is always passed Open true.
            // Closing clears _paper, which unmounts it.
            if (_paper is { } paper)
            {
                builder.OpenComponent<StaffReviewOnPaperDrawer>(109);
                builder.AddComponentParameter(110, "Open", true);
                builder.AddComponentParameter(111, "Person", p);
                builder.AddComponentParameter(112, "Review", paper);
                builder.AddComponentParameter(113, "OnDone", EventCallback.Factory.Create(this, PaperDoneAsync));
                builder.AddComponentParameter(114, "OnClose", EventCallback.Factory.Create(this, () => { _paper = null; }));
                builder.CloseComponent();
            }
        }
        else if (_failure is { } failure)
        {
            // Reached only when no person has ever loaded and the load failed.
            builder.OpenElement(115, "section");
            builder.AddAttribute(116, "class", "pcard");
            builder.OpenComponent<DsStateInlineError>(117);
            builder.AddComponentParameter(118, "Title", "The reviews did not load");
            builder.AddComponentParameter(119, "Message", failure);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // ??= registers only once across repeated parameter sets. If no tracker was present at
        // first, registration happens on a later call when one appears.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Ids of zero or below, and repeat sets for the id already loaded, return early. This
        // stops ordinary parent re-renders from fetching again.
        if (UserId <= 0 || _loadedFor == UserId) return;
        // When switching to another person, the old person is cleared so their reviews are not
        // shown under the new id. On the first load _person is already null.
        if (_loadedFor != 0) _person = null;
        _loadedFor = UserId;
        await LoadAsync();
    }

    /// <summary>
    /// Runs on the tracker's call rather than from a component event. InvokeAsync moves the
    /// re-render onto the renderer's dispatcher.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        // Clears any earlier error so a successful reload removes the error state.
        _failure = null;
        try
        {
            // The key is the person's key with "staff-reviews" appended. The apply callback stores
            // the read and tells the freshness source the data is loaded.
            await Kept.RunAsync(KeptKeys.Person(UserId) + "staff-reviews",
                async () => new ReviewsRead(await Api.GetStaffReviewPersonAsync(UserId)),
                read =>
                {
                    _person = read.Person;
                    _freshnessSource?.Loaded();
                },
                StateHasChanged);
        }
        catch (Exception ex)
        {
            // An ApiException's message is shown as it stands. Any other exception gets a generic
            // line instead.
            _failure = ex is ApiException ? ex.Message : "The server did not answer.";
        }
    }

    /// <summary>
    /// Open a review in the review sheet.
    /// </summary>
    /// <param name="reviewId">The review.</param>
    private void Open(int reviewId)
        => Nav.NavigateTo($"/people/{UserId}/reviews/{reviewId}");

    /// <summary>
    /// Downloads the document and hands its bytes, name and content type to the file opener. Any
    /// exception becomes a message shown under the history.
    /// </summary>
    private async Task OpenFileAsync(Guid fileId)
    {
        _opening = true;
        _fileFailure = null;
        try
        {
            (byte[] bytes, string fileName, string contentType) =
                await Api.DownloadDocumentAsync(fileId);
            await FileOpener.OpenAsync(fileName, contentType, bytes);
        }
        catch (Exception ex)
        {
            // The error stays set until the next download attempt clears it.
            _fileFailure = "The file did not open: " + ex.ToUserMessage();
        }
        finally
        {
            // Runs on success and on failure, so the file buttons always become enabled again.
            _opening = false;
        }
    }
    private void OpenPaper(ScheduledReviewDto review) => _paper = review;
    /// <summary>
    /// After reloading, _paper is swapped for the reloaded review with the same Id so the open
    /// drawer shows the new state. The old object is kept if the review is not found or the load
    /// failed.
    /// </summary>
    private async Task PaperDoneAsync()
    {
        await LoadAsync();
        ScheduledReviewDto? open = _paper;
        if (open is not null)
            _paper = _person?.Reviews.FirstOrDefault(r => r.Id == open.Id) ?? open;
    }

    /// <summary>
    /// The contracted stages in order, with each one's verdict. Stages that are not Imported always
    /// count; Imported ones only when due on or after the start date.
    /// </summary>
    /// <param name="p">The read.</param>
    /// <returns>The stages.</returns>
    private static List<ScheduledReviewDto> Stages(StaffReviewPersonDto p)
    {
        // Stages are shown only during the InProbation, Missed and Extended states. Any other
        // state returns an empty list, and the stage strip is then hidden.
        if (p.Probation is not ("InProbation" or "Missed" or "Extended")) return [];
        // Only the three contracted types are kept. For example, with StartDate 1 March, an
        // Imported review30 due 15 February is dropped and one due 10 March is kept. With no
        // StartDate, every Imported stage is dropped.
        return p.Reviews.Where(r => r.TypeKey is "review30" or "review60" or "reviewfinal"
            && (r.State != "Imported" || (p.StartDate is { } s && r.DueOn >= s))).ToList();
    }

    /// <summary>The plain read of one stage.</summary>
    /// <param name="s">The stage.</param>
    /// <returns>done, late, due, later.</returns>
    private static string StageTone(ScheduledReviewDto s) =>
        s.State is "Signed" or "Imported" ? "done"
        : s.Overdue && s.TypeKey == "reviewfinal" ? "late"
        : s.Overdue || (s.DueOn - DateTime.Today).Days <= 0 ? "due" : "later";

    /// <summary>What the manager presses, or null when there is nothing for them to press.</summary>
    /// <param name="p">The person.</param>
    /// <param name="next">The next review.</param>
    /// <returns>The label.</returns>
    private static string? Action(StaffReviewPersonDto p, ScheduledReviewDto next)
    {
        // Without write permission for this review type, nothing is offered, whatever the state.
        if (!p.MayWrite(next.TypeKey)) return null;
        // In these two states the review is with someone else, so the manager has nothing to
        // press.
        if (next.State is "WithStaff" or "WithReviewer") return null;
        if (next.State == "Returned") return "Make the changes";
        if (next.State == "Approved") return "Meet and sign";
        if (next.State == "InProgress") return "Continue review";
        // Any other state is offered only within 14 days of the due date. Due in 15 days gives
        // null, and due in 14 gives "Start review". A final review while probation is Missed is
        // offered however far off its due date is.
        if ((next.DueOn - DateTime.Today).Days > 14
            && !(next.TypeKey == "reviewfinal" && p.Probation == "Missed")) return null;
        return "Start review";
    }

    /// <summary>
    /// Wraps the API result in a single value for the KeptLoad fetch and apply callbacks.
    /// </summary>
    private sealed record ReviewsRead(StaffReviewPersonDto? Person);
}
