/*
 * Builds a Blazor pane by hand that loads the property tidy-up jobs from the API, lists them with
 * their progress, and shows the selected job's rows with one answer control each. Answers live in
 * a dictionary keyed by job and row, so they survive switching jobs and reloads until that job is
 * saved. Saving sends only the given answers, drops that job's stored answers, raises OnChanged
 * and then reloads. Loading goes back to the record once every job reports nothing left, and a
 * cascaded freshness tracker can trigger the same reload.
 */
using Raldalio.Application.DTOs.Property;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Property;

/// <summary>
/// A page for tidying up the last rows of the property record, one job at a time.
///
/// Each job shows how much of it is left. The current job lists its rows, each with its own
/// answer controls, and the answers given are saved together.
/// </summary>
public class PropertyTidyPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Set in OnInitializedAsync and stays null when no FreshnessTracker cascades in, so every use
    /// is null-conditional.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>Back to the record. The back button's title is "Back to Property (Alt+←)".</summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>
    /// A job was saved. Raised before the pane reloads its own jobs.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// May be null; the pane still loads and saves without it, only the tracker-driven refresh is
    /// missing.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>The page owns these; a change inside the pane asks up through <see cref="OnChanged"/>.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<PropertyOfficeDto> Offices { get; set; } = [];

    /// <summary>
    /// Releases the registration made in OnInitializedAsync.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Reloads the jobs when the freshness tracker asks for it and redraws the pane.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The tracker can call this outside a UI event, so the render request goes through
        // InvokeAsync onto the renderer's context.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The job is part of the key, so the same row Id in two jobs keeps two separate answers, and
    /// OtherId tells apart rows that share an Id.
    /// </summary>
    private readonly Dictionary<(PropertyTidyJob Job, int Id, int? OtherId), PropertyTidyAnswer>
        _answers = [];

    private PropertyTidyDto? _tidy;
    /// <summary>
    /// Holds the enum's default until LoadAsync picks a job with something left.
    /// </summary>
    private PropertyTidyJob _job;
    /// <summary>
    /// _failure is a load error and replaces the whole body; _problem is a save error shown in the
    /// footer beside the save button.
    /// </summary>
    private string? _failure;
    private string? _problem;
    private bool _busy;

    /// <summary>
    /// Null before the first load, or when no job in the list matches _job.
    /// </summary>
    private PropertyTidyJobDto? Current => _tidy?.Jobs.FirstOrDefault(j => j.Job == _job);

    /// <summary>
    /// With three jobs of which one has Left above zero, this reads "1 of 3 jobs left."
    /// </summary>
    private string LeftLine => _tidy is null
        ? "Reading what is left"
        : $"{_tidy.Jobs.Count(j => j.Left > 0)} of {_tidy.Jobs.Count} jobs left. "
          + "This page goes when the last one is done.";

    /// <summary>
    /// Sequence numbers are fixed per call site; inside loops the same numbers repeat each
    /// iteration, and rows carry no key, so the differ matches them by order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pt");

        // Header: back button, title and how many jobs are left.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pt-top");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "pt-back");
        builder.AddAttribute(7, "title", "Back to Property (Alt+←)");
        builder.AddAttribute(8, "aria-label", "Back to Property");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        builder.AddMarkupContent(10, "←");
        builder.CloseElement();
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "pt-titles");
        builder.AddMarkupContent(14, "<span class=\"pt-t\">Tidy up property</span>");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "pt-k");
        builder.AddContent(17, LeftLine);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The error takes priority over both the spinner and any jobs already loaded, because
        // LoadAsync clears _failure but never clears _tidy.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(18);
            builder.AddComponentParameter(19, "Title", "Tidy up did not load");
            builder.AddComponentParameter(20, "Message", failure);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(22, "button");
                retry.AddAttribute(23, "class", "pctl");
                retry.AddAttribute(24, "type", "button");
                // Created with this component as receiver, so the pane re-renders once the retried
                // load finishes.
                retry.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(26, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_tidy is null)
        {
            // Only seen before the first successful load, since _tidy is never set back to null.
            builder.OpenComponent<DsStateLoading>(27);
            builder.AddComponentParameter(28, "Label", "Loading Tidy up");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "pt-wrap");

            // The job list, each with its progress or "Done".
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "pt-jobs");
            builder.AddAttribute(33, "role", "list");
            builder.AddAttribute(34, "aria-label", "Jobs");
            foreach (var job in _tidy.Jobs)
            {
                var selected = job.Job == _job;
                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "type", "button");
                builder.AddAttribute(37, "role", "listitem");
                builder.AddAttribute(38, "class", "pt-job");
                builder.AddAttribute(39, "data-on", selected ? "1" : "0");
                // A null value makes Blazor leave aria-current off the unselected buttons.
                builder.AddAttribute(40, "aria-current", selected ? "true" : null);
                // Each iteration has its own job variable, so every button picks its own job; Pick
                // does not reload, the callback just re-renders.
                builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(job.Job)));
                builder.OpenElement(42, "b");
                builder.AddContent(43, job.Title);
                builder.CloseElement();
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "pt-k");
                builder.AddContent(47, job.Line);
                builder.CloseElement();
                if (job.Left == 0)
                {
                    builder.AddMarkupContent(48, "<span class=\"pt-done\">Done</span>");
                }
                else
                {
                    builder.OpenElement(49, "span");
                    builder.AddAttribute(50, "class", "pt-prog");
                    builder.AddAttribute(51, "role", "progressbar");
                    builder.AddAttribute(52, "aria-label", job.Title);
                    builder.AddAttribute(53, "aria-valuemin", "0");
                    builder.AddAttribute(54, "aria-valuemax", job.Total);
                    // The bar counts work done: with Total 12 and Left 3 it reports 9.
                    builder.AddAttribute(55, "aria-valuenow", job.Total - job.Left);
                    builder.OpenElement(56, "i");
                    builder.AddAttribute(57, "style", "width:" + Pct(job) + "%");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // The selected job: its rows, then the footer with the save button.
            var cur = Current;
            // No pane appears when no job matches _job, for instance when the server returns an
            // empty job list.
            if (cur is not null)
            {
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "pt-pane");

                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "pt-ph");
                builder.OpenElement(62, "span");
                builder.AddAttribute(63, "class", "pt-t");
                builder.AddContent(64, cur.Title);
                builder.CloseElement();
                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "pt-k");
                builder.AddContent(67, cur.Sub);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "pt-pb");
                foreach (var row in cur.Rows)
                {
                    builder.OpenElement(71, "div");
                    builder.AddAttribute(72, "class", "pt-q");
                    builder.OpenElement(73, "span");
                    builder.AddAttribute(74, "class", "pt-l");
                    builder.OpenElement(75, "span");
                    builder.AddAttribute(76, "class", "pt-v");
                    builder.AddAttribute(77, "data-mono", row.Mono ? "1" : null);
                    builder.AddContent(78, row.Title);
                    builder.CloseElement();
                    builder.OpenElement(79, "span");
                    builder.AddAttribute(80, "class", "pt-k");
                    builder.AddContent(81, row.Meta);
                    builder.CloseElement();
                    builder.CloseElement();
                    // Answer comes from AnswerFor, which creates the entry once per key and
                    // returns the stored one afterwards. Changed only re-renders, so the footer
                    // count and the save button's state are worked out again.
                    builder.OpenComponent<PropTidyRowControls>(83);
                    builder.AddComponentParameter(84, "Job", cur.Job);
                    builder.AddComponentParameter(85, "Row", row);
                    builder.AddComponentParameter(86, "Offices", Offices);
                    builder.AddComponentParameter(87, "Answer", AnswerFor(row));
                    builder.AddComponentParameter(88, "Changed", EventCallback.Factory.Create(this, StateHasChanged));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                // A job with no rows also has no save button.
                if (cur.Rows.Count == 0)
                {
                    builder.AddMarkupContent(89, "<span class=\"pt-k\">Nothing left in this job.</span>");
                }
                builder.CloseElement();

                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "class", "pt-pf");
                if (_problem is { } problem)
                {
                    builder.OpenElement(93, "span");
                    builder.AddAttribute(94, "class", "derr");
                    builder.AddAttribute(95, "role", "alert");
                    builder.AddMarkupContent(96, "<span aria-hidden=\"true\">▲</span>");
                    builder.OpenElement(97, "span");
                    builder.AddContent(98, problem);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "pt-k pt-grow");
                builder.AddContent(101, Foot(cur));
                builder.CloseElement();
                if (cur.Rows.Count > 0)
                {
                    builder.OpenElement(102, "button");
                    builder.AddAttribute(103, "type", "button");
                    builder.AddAttribute(104, "class", "dsave");
                    builder.AddAttribute(105, "data-key", "save");
                    // Disabled while a save is running or when no row has a given answer; a false
                    // value drops the attribute.
                    builder.AddAttribute(106, "disabled", _busy || !Answered(cur));
                    // Captures the job as it was at this render, so the save sends that job's
                    // rows.
                    builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveAsync(cur)));
                    builder.AddContent(108, _busy ? "Working…" : SaveLabel(cur.Job));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override Task OnInitializedAsync()
    {
        // Registers before the first load so LoadAsync can report Loaded on it.
        _freshnessSource = Freshness?.Register(RefreshForPillAsync);
        return LoadAsync();
    }

    /// <summary>
    /// Errors are turned into _failure here rather than thrown, so callers such as SaveAsync never
    /// see a load failure.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            _tidy = await Api.GetPropertyTidyAsync();
            // Reported only after a successful fetch.
            _freshnessSource?.Loaded();

            // With every job done, back to the record rather than a pager of nothing.
            // Otherwise stay on the current job, or move to the first with anything left.
            if (_tidy.Jobs.Count > 0)
            {
                // The Count check matters because All is true on an empty list; without it an
                // empty job list would also send the user back.
                if (_tidy.Jobs.All(j => j.Left == 0))
                {
                    // Returning skips job selection, since the pane is being left.
                    await OnBack.InvokeAsync();
                    return;
                }
            }

            // With jobs A (Left 0) and B (Left 5) and _job on A, this moves to B. The fallback to
            // the old _job can only apply when the list is empty, since the all-done case returned
            // above.
            if (Current is null || Current.Left == 0)
                _job = _tidy.Jobs.FirstOrDefault(j => j.Left > 0)?.Job ?? _job;
        }
        catch (Exception e) { _failure = e.ToUserMessage(); }
    }

    private void Pick(PropertyTidyJob job)
    {
        _job = job;
        // Picking does not reload; answers already typed for the job stay in _answers.
        _problem = null;   // a message about one job is not the next one's to carry with it
    }

    /// <summary>
    /// Integer division rounds down: Total 12 and Left 5 give 7 * 100 / 12 = 58. A job with Total 0
    /// shows 100. Invariant culture keeps the CSS width free of locale digits.
    /// </summary>
    private static string Pct(PropertyTidyJobDto j) =>
        (j.Total == 0 ? 100 : (j.Total - j.Left) * 100 / j.Total)
            .ToString(System.Globalization.CultureInfo.InvariantCulture);

    private PropertyTidyAnswer AnswerFor(PropertyTidyRowDto row)
    {
        // Uses _job rather than the row's job, which matches because rows are only asked for the
        // current job.
        var key = (_job, row.Id, row.OtherId);
        if (!_answers.TryGetValue(key, out var answer))
        {
            // A new answer starts from the row's suggested office and pool.
            answer = new PropertyTidyAnswer
            {
                Id = row.Id, OtherId = row.OtherId,
                OfficeId = row.SuggestedOfficeId, IsPool = row.SuggestedPool,
                // A double record arrives with "merge" already chosen.
                Value = _job == PropertyTidyJob.Duplicate ? "merge" : null
            };
            // Stored so later renders and the row controls keep working on the same entry.
            _answers[key] = answer;
        }

        return answer;
    }

    /// <summary>
    /// Also creates answers for rows not yet shown, as AnswerFor stores on first use.
    /// </summary>
    private IEnumerable<PropertyTidyAnswer> Given(PropertyTidyJobDto job) =>
        job.Rows.Select(AnswerFor).Where(a => a.Given);

    private bool Answered(PropertyTidyJobDto job) => Given(job).Any();

    /// <summary>
    /// What the server was told against what this job still holds, so <em>twelve of twelve</em>
    /// is only ever said of twelve.
    /// </summary>
    private string Foot(PropertyTidyJobDto job)
    {
        // With 20 rows shown, 57 left and 3 answered this reads "20 shown of 57 · 3 answered";
        // with 12 rows and 12 left it reads "3 of 12 answered". N0 groups thousands by the current
        // culture.
        return job.Rows.Count >= job.Left
            ? $"{Given(job).Count():N0} of {job.Rows.Count:N0} answered"
            : $"{job.Rows.Count:N0} shown of {job.Left:N0} · {Given(job).Count():N0} answered";
    }

    /// <summary>
    /// Office and Pool share one label.
    /// </summary>
    private static string SaveLabel(PropertyTidyJob job) => job switch
    {
        PropertyTidyJob.Office => "Save offices",
        PropertyTidyJob.Pool => "Save offices",
        PropertyTidyJob.Car => "Save cars",
        _ => "Save"
    };

    private async Task SaveAsync(PropertyTidyJobDto job)
    {
        // Blazor renders after the handler's first await, so "Working…" and the disabled button
        // show while the request runs.
        _busy = true;
        _problem = null;
        try
        {
            var result = await Api.SavePropertyTidyAsync(new PropertyTidySaveRequest
            {
                Job = job.Job,
                Answers = Given(job).ToList()
            });

            // On a refusal the answers are kept, so the user can change them and save again; a
            // missing message falls back to a generic one.
            if (!result.Ok) { _problem = result.Problem ?? "Tidy up was not saved."; return; }

            // Only what was saved, so anything left blank is asked for again next time.
            foreach (var key in _answers.Keys.Where(k => k.Job == job.Job).ToList())
                _answers.Remove(key);
            // The change goes up before the pane reloads its own jobs.
            await OnChanged.InvokeAsync();
            // May leave the pane through OnBack if this save finished the last job; a failed
            // reload shows in _failure, not _problem.
            await LoadAsync();
        }
        catch (Exception e) { _problem = e.ToUserMessage(); }
        finally { _busy = false; }
    }
}
