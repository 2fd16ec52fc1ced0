using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Client;
using Raldalio.Core.Forms;
using Raldalio.Core.StaffReviews;
using EvtaRel.UI.Helpers;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Forms;

/// <summary>
/// One person's staff reviews, on one page: the probation reviews and the annual
/// appraisal.
///
/// Each review has its own form, so it keeps its own workflow, from writing through
/// review to signing, and its own PDF.
/// </summary>
[Route("/people/{UserId:int}/reviews/{ReviewId:int}")]
[Layout(typeof(AppLayout))]
public partial class StaffReviewPage : ComponentBase, IAsyncDisposable
{
    [Parameter] public int UserId { get; set; }
    [Parameter] public int ReviewId { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IDocumentExport Export { get; set; } = default!;
    [Inject] private IFileOpener FileOpener { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] private PageHistory Pages { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Where the reader came from, as a label to name it. The page names the way back
    /// in words rather than only calling it "Back", which says nothing about where it
    /// goes. The history is tried first, because where the reader was is more right
    /// than how they got here.
    /// </summary>
    private string BackLabel => Pages.Previous?.Name ?? From switch
    {
        "reviews" => "Reviews",
        "dashboard" => "Dashboard",
        "to-do-list" => "To do list",
        "forms" => "Forms",
        _ => _person?.Name ?? "Back"
    };

    /// <summary>
    /// Where the reader came from, stated on the address itself. The way back is not
    /// always the same place: from the reviews list it is that list.
    /// </summary>
    [SupplyParameterFromQuery(Name = "from")]
    public string? From { get; set; }

    // ---- State ----------------------------------------------------------------

    private FreshnessSource? _freshnessSource;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Runs for each address the page is opened at. OnInitialized runs once for this
    /// component instance; anything there would see only the address it was opened at,
    /// not each one it loads.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        Pages.Here(Nav.Uri, "the staff review");

        // Registered once per component instance, because ??= stops this running again on each
        // parameter set. A freshness reload re-renders through InvokeAsync, since the callback may
        // run outside the render context.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await ReloadAsync();
            await InvokeAsync(StateHasChanged);
        });
        // A new address can name another review, so the pick and the self assessment view are
        // reset here before the reload.
        _selectedId = ReviewId;
        _showSelf = false;
        await ReloadAsync();
    }

    protected override void OnInitialized()
    {
        // Unsaved work here is a return note being written. The guard names it only while that
        // note has text that is not blank, and it ends when the window closes.
        _tracked = Editors.Track(
            () => _returning && _returnText.Trim().Length > 0 ? "Return a staff review" : null,
            Lifetime?.Closed ?? default);
    }

    private StaffReviewPersonDto? _person;
    private int _selectedId;

    /// <summary>The review picked from this person's schedule.</summary>
    private ScheduledReviewDto? Selected => _person?.Reviews.FirstOrDefault(r => r.Id == _selectedId);

    /// <summary>Whether the panel shows the self-assessment rather than the manager's review.</summary>
    private bool _showSelf;

    /// <summary>The self-assessment's answers, when one was handed in. Read only.</summary>
    private IReadOnlyDictionary<string, FormValue>? _selfAnswers;

    private string? _failure;
    private string? _message;
    private bool _busy;

    private StaffReviewWorkflowDto? _flow;
    private bool _flowFailed;

    private int? _reviewerId;
    private DateTime? _meeting;
    private bool _returning;
    private bool _signing;
    private string? _barMessage;
    private bool _barBad;
    private FormRecordView? _form;
    private string? _decision;
    private DateTime? _newEnd;
    private bool _removing;
    private string? _removeReason;
    private string? _removeFailure;
    private bool _paper;
    private StaffReviewFileDto? _removingFile;
    private IDisposable? _tracked;

    /// <summary>Whether the form can be opened here.</summary>
    private bool FormOpens => _flow?.FormOpens ?? !(_person?.IsSelf ?? false);

    private async Task ReloadAsync()
    {
        try
        {
            _person = await Api.GetStaffReviewPersonAsync(UserId);
            _freshnessSource?.Loaded();

            // When both checks pass, _failure is cleared, so an error from an earlier load does not
            // stay set after a later load succeeds.
            if (_person is null)
                _failure = "These reviews are not ones you can read.";
            else if (Selected is null)
                _failure = "That review is not on this person's schedule.";
            else
                _failure = null;

            // The order matters. The self assessment and the flow read Selected, which needs
            // _person. Evidence is forced, so data for a review that is still selected is fetched
            // again.
            await LoadSelfAsync();
            await LoadFlowAsync();
            await LoadEvidenceAsync(force: true);
        }
        catch (Exception e)
        {
            // Messages from the API are shown as written. Any other error is taken to be a failure
            // to connect.
            _failure = e is ApiException ? e.Message
                                         : "The server did not answer. Check the connection and try again.";
        }
    }

    /// <summary>
    /// Who is writing this review, who has to sign it off, and who met with whom.
    ///
    /// The movement buttons below read from here.
    /// </summary>
    private async Task LoadFlowAsync()
    {
        _flowFailed = false;

        var sel = Selected;
        // There is no flow for a review with no form yet, or while the self assessment is showing.
        // The buttons then read as having no flow.
        if (sel?.FormRecordId is null || _showSelf)
        {
            _flow = null;
            return;
        }

        try
        {
            _flow = await Api.GetStaffReviewWorkflowAsync(sel.Id);
        }
        catch (Exception)
        {
            // Without it the form still opens, but the buttons that move it cannot show
            // who they are sending it to. Say so, rather than failing quietly.
            _flow = null;
            _flowFailed = true;
        }

        // The termination date belongs to the review it was entered for, so it is
        // dropped when a different review is loaded.
        if (_flow?.ReviewId != _effectiveFor)
        {
            _effective = null;
            _effectiveFor = null;
        }

        if (_flow is not null)
        {
            // The meeting date is the server's. A decision already being made on this
            // page is kept, and dropped again once it no longer applies.
            _meeting = _flow.MeetingOn;

            // A decision picked but not yet sent survives a reload. Only an empty choice takes the
            // server's. The check below then drops any choice that no longer applies, going by the
            // period term, the probation end and today.
            if (_decision is null)
                _decision = _flow.Decision;
            _newEnd ??= _flow.NewProbationEnd;

            if (StaffReviewFinalDecision.Chosen(_decision, _person?.PeriodTerm ?? StaffPeriodWords.Seed,
                _flow.ProbationEndsOn, DateTime.Today) is null)
            {
                _decision = null;
            }

            // The picked reviewer is kept while the server still offers that person. Otherwise it
            // falls back to the form's current reviewer, then to the first one offered, and
            // becomes null when none are offered.
            if (_reviewerId is not { } picked || _flow.Reviewers.All(r => r.UserId != picked))
                _reviewerId = _flow.Reviewers.FirstOrDefault(r => r.UserId == _flow.ReviewerId)?.UserId
                           ?? _flow.Reviewers.FirstOrDefault()?.UserId;
        }
    }

    private async Task LoadSelfAsync()
    {
        _selfAnswers = null;

        if (Selected?.SelfAssessmentRecordId is not int id)
            return;

        // Read only, so a self assessment that cannot be opened is left out rather
        // than failing the page.
        try
        {
            var form = await Api.GetFormAsync(id);
            // Answers are shown only for a self assessment that was handed in. A draft one counts
            // as not handed in.
            if (form.Row.State == FormRecordState.Submitted)
                _selfAnswers = form.Answers;
        }
        catch (Exception) { }
    }

    private async Task StartAsync(int reviewId)
    {
        _busy = true;
        _message = null;

        try
        {
            var result = await Api.OpenStaffReviewAsync(reviewId);

            if (!result.Ok)
                _message = result.Message;
            else
                await ReloadAsync();
        }
        catch (Exception e)
        {
            _message = e is ApiException ? e.Message : "The server did not answer. Nothing was started.";
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Open a filed copy. The server decides who may have it.
    /// </summary>
    private async Task OpenFileAsync(Guid fileId)
    {
        _busy = true;
        _message = null;

        try
        {
            var (bytes, fileName, contentType) = await Api.DownloadDocumentAsync(fileId);
            await FileOpener.OpenAsync(fileName, contentType, bytes);
        }
        catch (Exception e)
        {
            _message = "The file did not open: " + e.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    private void Back()
    {
        // Back through the history, or else to the place the address says they came from.
        Pages.Back(From switch
        {
            "reviews" => "/people?tab=reviews",
            "dashboard" => "/dashboard",
            "to-do-list" => "/to-do-list",
            "forms" => "/forms",
            _ => $"/people/{UserId}?tab=hr"
        });
    }

    // ---- Who and what ---------------------------------------------------------

    private RenderFragment Facts(StaffReviewPersonDto p, ScheduledReviewDto sel) =>
        __builder =>
        {
            // Each fact uses seven sequence numbers, from seq to seq+6. Callers therefore step by
            // 10, so that the numbers of two facts never overlap.
            void Fact(int seq, string label, string value, string? hot = null)
            {
                __builder.OpenElement(seq, "span");
                __builder.OpenElement(seq + 1, "span");
                __builder.AddAttribute(seq + 2, "class", "srv-k");
                __builder.AddContent(seq + 3, label);
                __builder.CloseElement();
                __builder.OpenElement(seq + 4, "b");
                if (hot is not null)
                    __builder.AddAttribute(seq + 5, "data-hot", hot);
                __builder.AddContent(seq + 6, value);
                __builder.CloseElement();
                __builder.CloseElement();
            }

            if (p.StartDate is { } started)
                Fact(0, "Started", Day(started));

            if (IsProbation(sel.TypeKey))
                Fact(10, StaffPeriodWords.Apply("Probation", p.PeriodTerm), p.ProbationWords,
                    p.Probation is "InProbation" or "Extended" && p.ProbationTone == "bad" ? "1" : "0");
            else if (sel.TypeKey == "appraisal")
                Fact(20, "Review period", Day(sel.DueOn.AddYears(-1)) + " to " + Day(sel.DueOn.AddDays(-1)));

            Fact(30, "Manager", p.ManagerName ?? "None found");

            // Who the form says wrote it, shown only where that is not the manager.
            if (_flow?.AuthorName is { } author && author != p.ManagerName)
                Fact(40, "Written by", author);

            // Once the form leaves the writer's hands somebody is holding it, and saying
            // who lets the reader see why it is not theirs to edit and who to chase.
            if (!_showSelf && _flow is { Stage: not ("draft" or "") } w &&
                w.ReviewerName is { } office)
                Fact(50, "Reviewer", office);

            // Once signed, when they met and who signed it.
            if (!_showSelf && _flow is { Stage: "signed" } done)
            {
                if (done.MeetingOn is { } met)
                    Fact(60, "Met", Day(met));

                if (done.Signatures.Count > 0)
                    Fact(70, "Signed", string.Join(", ", done.Signatures.Select(s => s.Name)));
            }
        };

    /// <summary>Whether a PDF of this form can be filed against the person's record.</summary>
    private bool CanPrint(ScheduledReviewDto sel) => !_showSelf && sel.FormRecordId is not null && FormOpens;

    // ---- Sending it on --------------------------------------------------------

    private StaffReviewReviewerDto? ReviewerPicked =>
        _flow?.Reviewers.FirstOrDefault(r => r.UserId == _reviewerId);

    /// <summary>Whether the manager picks who reviews the form before sending it.</summary>
    private static bool ShowPicker(StaffReviewWorkflowDto? f) =>
        f is { Viewer: "manager", CanSend: true, Reviewers.Count: > 0 } &&
        (f.Stage == "draft" || f.Stage == "returned" && f.Reviewers.All(r => r.UserId != f.ReviewerId));

    private static string ReviewerLabel(StaffReviewReviewerDto r) => r.Basis switch
    {
        "manager" => r.Name + " · your manager",
        "admin" => r.Name + " · administrator",
        _ => r.Position is { Length: > 0 } position ? r.Name + " · " + position : r.Name
    };

    private void PickReviewer(ChangeEventArgs e)
    {
        if (int.TryParse(e.Value?.ToString(), out var id))
            _reviewerId = id;
    }

    private async Task MoveAsync(Func<Task<FormMoveResultDto>> move, string? done = null)
    {
        _busy = true;
        _barMessage = null;
        _barBad = false;

        try
        {
            var result = await move();

            if (!result.Ok)
            {
                // Problems are handed to the form so it can flag the questions. Either way the bar
                // shows the refusal.
                if (result.Problems.Count > 0)
                    _form?.ShowResult(result);

                _barMessage = result.Message ?? "It was not saved.";
                _barBad = true;
                return;
            }

            // The return note is cleared only on success, so a failed return keeps what was
            // written.
            _returning = false;
            _returnText = "";

            await ReloadAsync();

            if (_form is not null)
                await _form.ReloadAsync();

            if (done is not null)
                _barMessage = done;
        }
        catch (Exception e)
        {
            _barMessage = e is ApiException ? e.Message : "The server did not answer. Nothing was changed.";
            _barBad = true;
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>Ask the form to save the edit that was waiting for its pause.</summary>
    private async Task SaveAsync()
    {
        if (_form is null)
            return;

        _busy = true;
        try
        {
            await _form.SaveNowAsync();
            await LoadFlowAsync();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Cancel the edit that has not been saved yet.
    /// </summary>
    private async Task DiscardAsync()
    {
        if (_form is null)
            return;

        await _form.DiscardNowAsync();
    }

    private Task SendAsync()
    {
        if (_reviewerId is not { } reviewer || Selected is not { } sel || _form is null)
            return Task.CompletedTask;

        return MoveAsync(() => Api.SendStaffReviewAsync(sel.Id, new SendStaffReviewRequest
        {
            ReviewerUserId = reviewer,
            Answers = new Dictionary<string, FormValue>(_form.CurrentAnswers),
            Loaded = new Dictionary<string, FormValue>(_form.LoadedAnswers)
        }), done: "Sent to " + (ReviewerPicked?.Name ?? "the reviewer") + " for review.");
    }

    private Task TakeBackAsync()
    {
        if (Selected is not { } sel)
            return Task.CompletedTask;

        return MoveAsync(() => Api.TakeBackStaffReviewAsync(sel.Id), done: "Taken back. It is your draft again.");
    }

    private Task ApproveAsync()
    {
        if (Selected is not { } sel)
            return Task.CompletedTask;

        // Only the final review carries a decision. The new end date is sent only for an
        // extension.
        if (_flow is null || !_flow.IsFinal)
            return MoveAsync(() => Api.ApproveStaffReviewAsync(sel.Id, null), done: "Approved. The manager goes over it with the staff member next.");

        return MoveAsync(
            () => Api.ApproveStaffReviewAsync(sel.Id, new ApproveStaffReviewRequest
            {
                Decision = _decision,
                NewProbationEnd = _decision == "extend-the-probation" ? _newEnd : null
            }),
            done: "Approved with the decision: " + (StaffReviewFinalDecision.LabelOf(_decision) ?? "").ToLowerInvariant() +
                  ". The manager goes over it with the staff member next.");
    }

    private void SetNewEnd(ChangeEventArgs e) =>
        _newEnd = DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd",
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d)
            ? d : null;

    private static string NewEndMin(DateTime? endsOn)
    {
        // The new end must fall after the current end, or on or after today when that end has
        // passed or is not known. For example, an end of 10 Jun with today 1 Jun gives a minimum
        // of 11 Jun.
        var floor = endsOn is { } d && d.Date >= DateTime.Today ? d.Date.AddDays(1) : DateTime.Today;
        return floor.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    }

    // Records that never came together are removed rather than signed around, and the
    // reason goes on file with the removal.
    private string _removeNote = "";

    private void OpenRemove()
    {
        _removing = true;
        _removeReason = null;
        _removeNote = "";
        _removeFailure = null;
    }

    private void CancelRemove()
    {
        if (_busy)
            return;

        _removing = false;
    }

    private async Task RemoveAsync()
    {
        // The same refusal rule is checked again here, so a reason or note that fails it is never
        // sent even if the button was pressed.
        if (Selected is not { } sel || _busy ||
            StaffReviewRemoval.Refusal(_removeReason, _removeNote) is not null)
        {
            return;
        }

        _busy = true;
        _removeFailure = null;

        try
        {
            var done = await Api.RemoveStaffReviewAsync(sel.Id,
                new RemoveStaffReviewRequest { Reason = _removeReason, Note = _removeNote });

            if (!done.Ok)
            {
                _removeFailure = done.Message ?? "The review was not removed.";
                return;
            }

            _removing = false;
            // Once the review is removed this page has nothing left to show, so it leaves.
            Back();
        }
        catch (Exception e)
        {
            _removeFailure = e is ApiException ? e.Message
                                             : "The server did not answer. Nothing was removed.";
        }
        finally
        {
            _busy = false;
        }
    }

    private void OpenPaper() => _paper = true;

    private void CancelRemoveFile()
    {
        if (_busy)
            return;

        _removingFile = null;
    }

    /// <summary>
    /// Remove the copy picked for removal from this review's record.
    /// </summary>
    private async Task RemoveFileAsync()
    {
        if (Selected is not { } sel || _removingFile is not { } file || _busy)
            return;

        _busy = true;
        _message = null;

        try
        {
            var done = await Api.RemoveStaffReviewFileAsync(sel.Id, file.Id);

            if (!done.Ok)
            {
                _message = done.Message ?? "The copy was not removed.";
                return;
            }

            await ReloadAsync();
        }
        catch (Exception e)
        {
            _message = e is ApiException ? e.Message : "The server did not answer. Nothing was removed.";
        }
        finally
        {
            // The copy picked for removal is cleared on every outcome, so a failure needs a fresh
            // pick.
            _removingFile = null;
            _busy = false;
        }
    }

    /// <summary>
    /// What needs to change, written when the review is returned.
    /// </summary>
    private string _returnText = "";

    private Task OpenReturnAsync()
    {
        _returning = true;
        _returnText = "";

        return Task.CompletedTask;
    }

    private void CancelReturn()
    {
        _returning = false;
        _returnText = "";
    }

    private Task ReturnAsync()
    {
        if (Selected is not { } sel || string.IsNullOrWhiteSpace(_returnText))
            return Task.CompletedTask;

        return MoveAsync(() => Api.ReturnStaffReviewAsync(sel.Id, _returnText.Trim()),
            done: "Returned with what needs to change.");
    }

    // ---- The conversation both people sit: the meeting and the signing -------

    private readonly object _barSection = new();

    private async Task SetMeetingAsync(ChangeEventArgs e)
    {
        if (Selected is not { } sel)
            return;

        var d = DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd",
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dt)
            ? dt : (DateTime?)null;

        // Shown straight away, and put back if the server refuses it, so the page
        // does not hold a date that was never saved.
        var before = _meeting;
        // Set before the request so it shows straight away. Other bar actions do not wait on _busy
        // here.
        _meeting = d;

        try
        {
            var done = await Api.SetStaffReviewMeetingAsync(sel.Id, d);

            if (!done.Ok)
            {
                _meeting = before;
                _barMessage = done.Message ?? "The meeting date was not saved.";
                _barBad = true;
            }
            else
            {
                _barMessage = null;
                _barBad = false;
            }
        }
        catch (Exception ex)
        {
            _meeting = before;
            _barMessage = ex is ApiException ? ex.Message : "The server did not answer. The meeting date was not saved.";
            _barBad = true;
        }
    }

    /// <summary>The date the manager and the staff member chose for the termination to take effect.</summary>
    private DateTime? _effective;
    private int? _effectiveFor;

    /// <summary>
    /// Why signing is not open, while it is not. "Enter the meeting date first" rather
    /// than just refusing, because the button is disabled and somebody hovering it is
    /// waiting to be told why.
    /// </summary>
    private string? SignWhy(StaffReviewWorkflowDto f)
    {
        // The checks run in order, and the first that fails gives the one reason shown.
        if (_meeting is null)
            return "Enter the meeting date first";

        if (f.TerminationRefusal is { } refusal)
            return refusal;

        // A termination with no date given yet is asked for, not refused.
        if (f.RaisesTermination && _effective is null)
            return "Give the date the termination takes effect.";

        return null;
    }

    private void SetEffective(ChangeEventArgs e)
    {
        _effective = DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd",
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d)
            ? d : null;

        // Remembered against the review these were entered for, so that moving to the
        // next review can see they do not belong to it rather than carrying a date over.
        _effectiveFor = _effective is not null ? _flow?.ReviewId : null;
    }

    /// <summary>Open the signing pages, if nothing stands in the way.</summary>
    private Task OpenSigningAsync()
    {
        if (_flow is not { } f || SignWhy(f) is not null)
            return Task.CompletedTask;

        _barMessage = null;
        _barBad = false;
        _signing = true;

        return Task.CompletedTask;
    }

    private void StopSigning() => _signing = false;

    /// <summary>
    /// Store both signatures with the answers as they stand. Returns a message for the
    /// signing pages if that was not done, or null once it is done.
    /// </summary>
    private async Task<string?> FinishSigningAsync(string? managerPng, string? staffPng)
    {
        if (Selected is not { } sel || _form is null)
            return "The review is not open.";

        var result = await Api.SignStaffReviewAsync(sel.Id, new SignStaffReviewRequest
        {
            Answers = new Dictionary<string, FormValue>(_form.CurrentAnswers),
            Loaded = new Dictionary<string, FormValue>(_form.LoadedAnswers),
            MeetingOn = _meeting,
            ManagerPng = managerPng,
            StaffPng = staffPng,
            TerminationEffectiveOn = _flow?.RaisesTermination == true ? _effective : null
        });

        if (!result.Ok)
        {
            // The server found questions that still need answers. The signing pages
            // close and the form shows them flagged.
            if (result.Problems.Count > 0)
            {
                _signing = false;
                _form.ShowResult(result);
                var sum = result.Message ?? "The staff member's comments need finishing before you both sign.";
                _barMessage = sum;
                _barBad = true;
                StateHasChanged();
                return null;
            }

            return result.Message ?? "The signatures were not saved.";
        }

        _signing = false;

        // The PDF is filed after the next render, once the signed form is on the page
        // to print from.
        _signedExtra = result.Message is { Length: > 0 } msg ? " " + msg : "";
        _effective = null;

        await ReloadAsync();
        await _form.ReloadAsync();

        var barMsg = "Signed and stored." + _signedExtra;
        _barMessage = barMsg;
        _barBad = false;
        _fileCopyAfterRender = true;
        StateHasChanged();

        return null;
    }

    private string _signedExtra = "";
    private bool _fileCopyAfterRender;

    /// <summary>
    /// The flag is cleared before the copy is filed, so the StateHasChanged at the end, and any
    /// render while the filing awaits, cannot start a second filing. This runs after every render,
    /// so all but the render after signing must return at once.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_fileCopyAfterRender)
            return;

        _fileCopyAfterRender = false;
        await FileSignedCopyAsync();
        StateHasChanged();
    }

    /// <summary>
    /// Print the signed form to a PDF and file that against the record. Done on its own
    /// after signing, once the page shows the signed form.
    /// </summary>
    private async Task FileSignedCopyAsync()
    {
        if (!Export.CanSavePdf || _flow is not { CanFileSignedCopy: true } ||
            Selected is not { } sel || _person is not { } p)
        {
            return;
        }

        try
        {
            var module = await PrintModuleAsync();
            string path;
            try
            {
                await module.InvokeVoidAsync("prepare", _sheet, FooterLeft(p, sel));

                // The name is the person's name with its words joined by underscores, then the
                // review's short name, then today's date. For example "Ann Lee" and "Review 30" on
                // a day in June give "Ann_Lee_Review_30_2025-06-14.pdf".
                var name = string.Join("_", p.Name.Split(' ', StringSplitOptions.RemoveEmptyEntries)) + "_" +
                           sel.ShortName.Replace(' ', '_') + "_" + DateTime.Today.ToString("yyyy-MM-dd") + ".pdf";

                path = await Export.SavePdfAsync(name, false);
            }
            finally
            {
                // The print sheet is always restored, whether the PDF was saved or not. Errors
                // thrown from script here are swallowed, so they cannot hide the error from
                // saving.
                try { await module.InvokeVoidAsync("finish"); } catch (JSException) { }
            }

            var bytes = await File.ReadAllBytesAsync(path);
            var filed = await Api.FileStaffReviewSignedCopyAsync(sel.Id, Path.GetFileName(path), bytes);

            if (!filed.Ok)
            {
                var fileMsg = "Signed and stored." + _signedExtra + " The PDF was not filed: " + filed.Message;
                _barMessage = fileMsg;
                _barBad = true;
            }
            else
            {
                var fileMsg = "Signed and stored, with its PDF. A copy is in your Downloads." + _signedExtra;
                _barMessage = fileMsg;
                _barBad = false;
            }

            await LoadFlowAsync();
        }
        catch (Exception e)
        {
            var failMsg = "Signed and stored." + _signedExtra + " The PDF was not filed: " + e.ToUserMessage();
            _barMessage = failMsg;
            _barBad = true;
        }
    }
    private IJSObjectReference? _print;
    private ElementReference _sheet;

    /// <summary>
    /// The module is imported once and kept until the page is disposed.
    /// </summary>
    private async Task<IJSObjectReference> PrintModuleAsync() =>
        _print ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/review-print.js");

    /// <summary>
    /// Print this review as it stands.
    /// </summary>
    private async Task PrintAsync()
    {
        if (_person is not { } p || Selected is not { } sel)
            return;

        var module = await PrintModuleAsync();
        await module.InvokeVoidAsync("print", _sheet, FooterLeft(p, sel));
    }

    private static string FooterLeft(StaffReviewPersonDto p, ScheduledReviewDto sel) => p.Name + " · " + sel.Name;

    public async ValueTask DisposeAsync()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();

        if (_print is not null)
        {
            // Script errors and a lost circuit are ignored while disposing, because the page is
            // going anyway.
            try { await _print.DisposeAsync(); }
            catch (Exception e) when (e is JSDisconnectedException or JSException) { }
        }
    }

    // ---- The reviews this person has, shown once rather than twice --------------

    /// <summary>
    /// The row of tabs along the top of the panel: the self assessment and the review
    /// for an appraisal, the probation reviews for a probation one.
    /// </summary>
    private List<Tab> Strip
    {
        get
        {
            if (_person is not { } p || Selected is not { } sel)
                return new List<Tab>();

            if (sel.TypeKey == "appraisal")
            {
                // The self assessment is a different document, read only, beside the
                // manager's review.
                var tabs = new List<Tab>();

                if (sel.SelfAssessmentRecordId is not null)
                {
                    tabs.Add(new Tab(
                        "Self assessment",
                        _selfAnswers is null ? "Not handed in yet" : "Handed in",
                        _showSelf, false, () => Pick(sel.Id, self: true)));
                }

                tabs.Add(new Tab(
                    sel.Name, sel.StateWords, !_showSelf,
                    Hot: sel.Overdue || sel.State == "Returned",
                    () => Pick(sel.Id, self: false)));

                return tabs;
            }

            if (!IsProbation(sel.TypeKey) || sel.State == "Imported")
                return new List<Tab>();

            return p.Reviews
                .Where(r => IsProbation(r.TypeKey) && (r.State != "Imported" || p.StartDate is { } start && r.DueOn >= start))
                .Select(r => new Tab(
                    r.Name, r.StateWords, On: r.Id == sel.Id,
                    Hot: r.Overdue || r.State == "Returned" ||
                         (r.TypeKey == "reviewfinal" && r.SignedAt is null && (r.DueOn - DateTime.Today).Days <= 0),
                    Pick: () => Pick(r.Id, self: false)))
                .ToList();
        }
    }

    private async Task Pick(int id, bool self)
    {
        _selectedId = id;
        _showSelf = self;
        _message = null;
        _barMessage = null;
        _barBad = false;
        _returning = false;
        _returnText = "";

        await LoadSelfAsync();
        await LoadFlowAsync();
        await LoadEvidenceAsync(force: false);
    }

    /// <summary>
    /// What is on record about the reviewee for this review. Loaded once per review
    /// picked, and not for imported or paper reviews or for one's own.
    /// </summary>
    private StaffReviewEvidenceDto? _evidence;
    private int _evidenceFor;

    private async Task LoadEvidenceAsync(bool force)
    {
        if (_person is null || _person.IsSelf || Selected is not { } sel ||
            sel.State == "Imported" || sel.OnPaper)
        {
            _evidence = null;
            _evidenceFor = 0;
            return;
        }

        // Without force, a review already loaded is not fetched again when it is picked again.
        if (!force && _evidenceFor == sel.Id)
            return;

        try
        {
            _evidence = await Api.GetStaffReviewEvidenceAsync(sel.Id);
            _evidenceFor = sel.Id;
        }
        catch (Exception) { _evidence = null; }
    }

    /// <summary>The steps shown on the bar for this review.</summary>
    private IReadOnlyList<StaffReviewBarWords.Step> Steps(ScheduledReviewDto sel) =>
        _showSelf || sel.State == "Imported"
            ? Array.Empty<StaffReviewBarWords.Step>()
            : _flow is null
                ? (sel.FormRecordId is null && sel.SignedAt is null
                    ? StaffReviewBarWords.Steps("")
                    : Array.Empty<StaffReviewBarWords.Step>())
                : StaffReviewBarWords.Steps(_flow.Stage);

    private string NextLabel(StaffReviewPersonDto p, ScheduledReviewDto sel, BarWords? bar) =>
        bar?.State
        ?? (_flow?.Stage == "signed" || sel.SignedAt is not null ? "Stored on " + p.FirstName + "'s record"
            : sel.FormRecordId is not null || sel.State == "Imported" ? ""
            : "Not started");

    // ---- Pieces repeated in the markup, kept out of it so Razor does not mis-parse them

    /// <summary>Whether this review is one of the three probation ones, rather than the annual one.</summary>
    private static bool IsProbation(string key) =>
        key is "review30" or "review60" or "reviewfinal";

    private static string PersonLine(StaffReviewPersonDto p) => string.Join(" · ",
        new[] { p.Name, p.Position, p.TeamName }.Where(s => !string.IsNullOrWhiteSpace(s)));

    private string SelfWords(ScheduledReviewDto sel) => _selfAnswers is null ? "Not handed in yet" : "Handed in";

    private static string Tone(ScheduledReviewDto r) =>
        r.State is "Signed" or "Imported" ? "ok"
            : r.Overdue || r.State == "Returned" ? "late"
            : "mid";

    private static string NotStartedLine(StaffReviewPersonDto p, ScheduledReviewDto r) =>
        r.TypeKey == "appraisal"
            ? "Starting it sends " + p.FirstName + " their self assessment to fill in before you meet."
            : r.TypeKey == "reviewfinal" && r.ProbationEndsOn is { } end
                ? StaffPeriodWords.Apply("The probation ends " + Day(end) + ". The decision is recorded on this review.", p.PeriodTerm)
                : "You write it, a senior manager reviews it, then you go over it with " + p.FirstName + " and you both sign.";

    /// <summary>
    /// Falls back to "them" when the name is null. A name that is empty or only spaces also gives
    /// "them", because FirstOrDefault returns null there.
    /// </summary>
    private static string First(string? name) => name?.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "them";

    /// <summary>
    /// The invariant culture keeps the month names in English whatever the machine's settings are.
    /// </summary>
    private static string Day(DateTime d) => d.ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// One control on the bar.
    /// </summary>
    private sealed record Act(string Label, Func<Task> Go, bool Primary = false, bool Danger = false, bool Off = false, string? Why = null);

    /// <summary>The two words the bar shows, and the controls under them.</summary>
    private sealed record BarWords(string State, string Next, List<Act> Acts);

    /// <summary>One of the row along the top of the panel.</summary>
    private sealed record Tab(string Name, string Sub, bool On, bool Hot, Func<Task> Pick);
}
