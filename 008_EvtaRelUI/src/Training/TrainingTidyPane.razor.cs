/*
 * A Blazor pane that loads a training tidy-up plan from the API, lists its jobs with progress, and
 * lets the user answer each row of the chosen job and save it. BuildRenderTree reads the shared
 * state `_tidy`, `_job`, `_answers`, `_providersDone`, `_busy` and `_problem`, and its event
 * callbacks write back into that state. Answers live in a dictionary keyed by job and row key, so
 * they survive re-renders and switching between jobs. A save or provider add raises OnChanged,
 * then reloads through LoadAsync. LoadAsync moves to the first unfinished job, or calls OnBack
 * once every job is done. The freshness registration made at init also reloads through LoadAsync,
 * and Dispose releases it.
 */
namespace EvtaRel.UI.Training;

using System.Globalization;
using Raldalio.Application.DTOs.Training;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// Implements IDisposable only to release the freshness registration taken in OnInitializedAsync.
/// </summary>
public class TrainingTidyPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Source of the tidy plan and target of both saves and provider adds.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Invoked by the back button, and also by LoadAsync when a non-empty job list has no job left.
    /// </summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>
    /// Raised after a successful save or provider add and before the reload, so the parent learns
    /// of the change first.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>So a change to the data from another window reaches this pane.</summary>
    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Set only when a FreshnessTracker cascades in; while null, the Loaded and Dispose calls are
    /// skipped.
    /// </summary>
    private EvtaRel.UI.Services.FreshnessSource? _freshnessSource;
    /// <summary>
    /// Null until the first load succeeds, and the pane shows loading while it is null. A failed
    /// reload keeps the old value, but `_failure` wins in rendering.
    /// </summary>
    private TrainingTidyDto? _tidy;
    /// <summary>
    /// Starts at the enum default until LoadAsync picks an unfinished job; if it matches no job,
    /// Current is null and no pane is drawn.
    /// </summary>
    private TrainingTidyJob _job;
    /// <summary>
    /// Message of the last load exception; every LoadAsync clears it before trying again.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Message of a failed save or provider add, shown in the footer; cleared by Pick and at the
    /// start of each action.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// True while a save or provider add is awaited; it disables those buttons and swaps the save
    /// label to "Working…".
    /// </summary>
    private bool _busy;
    /// <summary>
    /// The key includes the job, so the same row key in two jobs keeps separate answers. AnswerFor
    /// creates entries lazily, and render callbacks mutate them in place.
    /// </summary>
    private readonly Dictionary<(TrainingTidyJob Job, string Key), TrainingTidyAnswer> _answers = new();

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Handed to the freshness tracker. The call does not come from one of this component's own
    /// event handlers, so no render follows on its own, and StateHasChanged is dispatched through
    /// InvokeAsync.
    /// </summary>
    private async Task RefreshForPillAsync() { await LoadAsync(); await InvokeAsync(StateHasChanged); }

    /// <summary>
    /// Its value "one" is stored in the answer's Value for duplicate rows, like "all" below.
    /// </summary>
    private static readonly EvtaRel.UI.Components.DsSegment.Option KeepOne = new("one", "Keep one", null, "Keeps the one with a certificate, else the first recorded, and deletes the others");
    private static readonly EvtaRel.UI.Components.DsSegment.Option KeepAll = new("all", "Keep all");
    /// <summary>
    /// Offered when the plan allows deletes; otherwise only KeepAllOnly is shown, so no answer can
    /// ask to delete.
    /// </summary>
    private static readonly IReadOnlyList<EvtaRel.UI.Components.DsSegment.Option> KeepOptions = [KeepOne, KeepAll];
    private static readonly IReadOnlyList<EvtaRel.UI.Components.DsSegment.Option> KeepAllOnly = [KeepAll];
    /// <summary>
    /// Case-insensitive, so a plan entry whose provider differs only in casing is still hidden once
    /// added. LoadAsync does not clear it, so added cards outlast reloads.
    /// </summary>
    private readonly Dictionary<string, TrainingTidyProviderResultDto> _providersDone = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>One card to show per provider: planning or finished.</summary>
    private sealed record ProviderCard(string Provider, TrainingTidyProviderDto? Plan, TrainingTidyProviderResultDto? Done);

    /// <summary>
    /// Sequence numbers are fixed per source position so the diff can match frames across renders.
    /// The body chooses, in order: load failure, then loading, then the jobs and the chosen job's
    /// pane.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pt");

        // Header: back button, title and what is left.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pt-top");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "pt-back");
        builder.AddAttribute(7, "title", "Back to Training (Alt+←)");
        builder.AddAttribute(8, "aria-label", "Back to Training");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        builder.AddMarkupContent(10, "←");
        builder.CloseElement();
        // Literal whitespace kept between inline elements so the rendered spacing matches the
        // markup layout.
        builder.AddMarkupContent(11, "\r\n        ");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "pt-titles");
        builder.AddMarkupContent(14, "<span class=\"pt-t\">Tidy up training</span>\r\n            ");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "pt-k");
        builder.AddContent(17, LeftLine);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Checked before `_tidy`, so a failed reload shows the error even when older data is still
        // held.
        if (_failure is { } failure)
        {
            builder.OpenComponent<EvtaRel.UI.Components.DsStateInlineError>(18);
            builder.AddComponentParameter(19, "Title", "Tidy up did not load");
            builder.AddComponentParameter(20, "Message", failure);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(22, "button");
                retry.AddAttribute(23, "class", "pctl");
                retry.AddAttribute(24, "type", "button");
                // Retry reuses LoadAsync, which clears `_failure` before fetching again.
                retry.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(26, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_tidy is null)
        {
            builder.OpenComponent<EvtaRel.UI.Components.DsStateLoading>(27);
            builder.AddComponentParameter(28, "Label", "Loading Tidy up");
            builder.CloseComponent();
        }
        else
        {
            var tidy = _tidy;
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "pt-wrap");

            // The list of jobs with their progress.
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "pt-jobs");
            builder.AddAttribute(33, "role", "list");
            builder.AddAttribute(34, "aria-label", "Jobs");
            foreach (var job in tidy.Jobs)
            {
                var on = job.Job == _job;
                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "type", "button");
                builder.AddAttribute(37, "role", "listitem");
                builder.AddAttribute(38, "class", "pt-job");
                builder.AddAttribute(39, "data-on", on ? "1" : "0");
                // A null value drops the attribute, so only the selected job carries aria-current.
                builder.AddAttribute(40, "aria-current", on ? "true" : null);
                // Each iteration's `job` is a fresh variable, so every button picks its own job.
                builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(job.Job)));
                builder.OpenElement(42, "b");
                builder.AddContent(43, job.Title);
                builder.CloseElement();
                builder.AddMarkupContent(44, "\r\n                        ");
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "pt-k");
                builder.AddContent(47, job.Line);
                builder.CloseElement();
                // A finished job shows "Done" in place of a progress bar.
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
                    // Reports the finished count; for example Total 10 and Left 4 gives 6.
                    builder.AddAttribute(55, "aria-valuenow", job.Total - job.Left);
                    builder.OpenElement(56, "i");
                    builder.AddAttribute(57, "style", $"width:{Pct(job)}%");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // The chosen job.
            var cur = Current;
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
                builder.AddMarkupContent(68, "\r\n                    ");

                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "pt-pb");

                // Provider cards appear only for the consolidation job, above its rows.
                if (cur.Job == TrainingTidyJob.ProviderConsolidation)
                {
                    foreach (var card in ProviderCards(cur))
                    {
                        builder.OpenElement(71, "div");
                        builder.AddAttribute(72, "class", "tt-prov");
                        builder.OpenElement(73, "span");
                        builder.AddAttribute(74, "class", "pt-l");
                        builder.OpenElement(75, "span");
                        builder.AddAttribute(76, "class", "pt-v");
                        builder.AddContent(77, card.Provider);
                        builder.CloseElement();
                        builder.AddMarkupContent(78, "\r\n                                        ");
                        builder.OpenElement(79, "span");
                        builder.AddAttribute(80, "class", "pt-k");
                        // ProviderCards fills exactly one of Done or Plan, so Plan is present
                        // whenever Done is null.
                        builder.AddContent(81, card.Done is { } done ? DoneLine(done) : CardLine(card.Plan!));
                        builder.CloseElement();
                        builder.CloseElement();
                        if (card.Done is not null)
                        {
                            builder.AddMarkupContent(82, "<span class=\"tt-added\">Added</span>");
                        }
                        else
                        {
                            builder.OpenElement(83, "button");
                            builder.AddAttribute(84, "type", "button");
                            builder.AddAttribute(85, "class", "pctl");
                            builder.AddAttribute(86, "disabled", _busy);
                            // Captures the card's provider, so each button adds only its own
                            // provider.
                            builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddProviderAsync(card.Provider)));
                            builder.AddContent(88, $"Add every {card.Provider} name as a course");
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                }

                foreach (var row in cur.Rows)
                {
                    // Returns the cached answer for this row under the selected job, creating it
                    // on first render.
                    var answer = AnswerFor(row);
                    builder.OpenElement(89, "div");
                    builder.AddAttribute(90, "class", "pt-q");
                    builder.OpenElement(91, "span");
                    builder.AddAttribute(92, "class", "pt-l");
                    builder.OpenElement(93, "span");
                    builder.AddAttribute(94, "class", "pt-v tt-name");
                    builder.AddContent(95, row.Title);
                    builder.CloseElement();
                    builder.OpenElement(96, "span");
                    builder.AddAttribute(97, "class", "pt-k");
                    builder.AddContent(98, row.Meta);
                    builder.CloseElement();
                    builder.CloseElement();

                    switch (cur.Job)
                    {
                        case TrainingTidyJob.Duplicates:
                            builder.OpenComponent<EvtaRel.UI.Components.DsSegment>(99);
                            builder.AddComponentParameter(100, "Options", tidy.CanDelete ? KeepOptions : KeepAllOnly);
                            builder.AddComponentParameter(101, "Value", answer.Value);
                            // Writes straight into the cached answer object, so the choice
                            // persists in `_answers` without a separate store.
                            builder.AddComponentParameter(102, "ValueChanged", EventCallback.Factory.Create<string>(this, v => answer.Value = v));
                            builder.AddComponentParameter(103, "AriaLabel", row.Title);
                            builder.AddComponentParameter(104, "Small", true);
                            builder.CloseComponent();
                            break;

                        // Options are a placeholder, the "unnamed" value, and one option per
                        // course id.
                        case TrainingTidyJob.NoCourse:
                            builder.OpenElement(105, "select");
                            builder.AddAttribute(106, "class", "pt-inp");
                            builder.AddAttribute(107, "aria-label", $"Course for {row.Meta}, {row.Title}");
                            builder.AddAttribute(108, "value", Choice(answer));
                            // SetChoice turns a numeric value into CourseId and any other
                            // non-empty value into Value.
                            builder.AddAttribute(109, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetChoice(answer, e.Value)));
                            builder.OpenElement(110, "option");
                            builder.AddAttribute(111, "value");
                            builder.AddContent(112, "Choose the course");
                            builder.CloseElement();
                            builder.AddMarkupContent(113, "\r\n                                            ");
                            builder.OpenElement(114, "option");
                            builder.AddAttribute(115, "value", "unnamed");
                            builder.AddContent(116, "Unnamed course");
                            builder.CloseElement();
                            foreach (var course in tidy.Courses)
                            {
                                builder.OpenElement(117, "option");
                                builder.AddAttribute(118, "value", course.Id);
                                builder.AddContent(119, CourseLabel(course));
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                            break;

                        default:
                            builder.OpenElement(120, "select");
                            builder.AddAttribute(121, "class", "pt-inp");
                            builder.AddAttribute(122, "aria-label", $"Course for {row.Title}");
                            builder.AddAttribute(123, "value", Choice(answer));
                            builder.AddAttribute(124, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetChoice(answer, e.Value)));
                            // The placeholder is offered only when there is no suggested course.
                            if (row.SuggestedCourseId is null)
                            {
                                builder.OpenElement(125, "option");
                                builder.AddAttribute(126, "value");
                                builder.AddContent(127, "Choose the course");
                                builder.CloseElement();
                            }
                            // The suggested course comes first.
                            foreach (var course in tidy.Courses.OrderBy(c => c.Id == row.SuggestedCourseId ? 0 : 1))
                            {
                                builder.OpenElement(128, "option");
                                builder.AddAttribute(129, "value", course.Id);
                                builder.AddContent(130, CourseLabel(course));
                                builder.CloseElement();
                            }
                            // "new" is offered only when the plan allows adding courses; "typed"
                            // below is always offered.
                            if (tidy.CanAddCourse)
                            {
                                builder.OpenElement(131, "option");
                                builder.AddAttribute(132, "value", "new");
                                builder.AddMarkupContent(133, "New course…");
                                builder.CloseElement();
                            }
                            builder.OpenElement(134, "option");
                            builder.AddAttribute(135, "value", "typed");
                            builder.AddContent(136, "Leave as typed");
                            builder.CloseElement();
                            builder.CloseElement();
                            break;
                    }
                    builder.CloseElement();
                }

                // The Review job shows neither this empty message nor the footer.
                if (cur.Rows.Count == 0 && cur.Job != TrainingTidyJob.Review)
                {
                    builder.AddMarkupContent(137, "<span class=\"pt-k\">Nothing left in this job.</span>");
                }
                builder.CloseElement();

                // Footer with the problem, the count and the save button.
                if (cur.Job != TrainingTidyJob.Review)
                {
                    builder.OpenElement(138, "div");
                    builder.AddAttribute(139, "class", "pt-pf");
                    if (_problem is { } problem)
                    {
                        builder.OpenElement(140, "span");
                        builder.AddAttribute(141, "class", "derr");
                        builder.AddAttribute(142, "role", "alert");
                        builder.AddMarkupContent(143, "<span aria-hidden=\"true\">▲</span>");
                        builder.OpenElement(144, "span");
                        builder.AddContent(145, problem);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.OpenElement(146, "span");
                    builder.AddAttribute(147, "class", "pt-k pt-grow");
                    builder.AddContent(148, Foot(cur));
                    builder.CloseElement();
                    if (cur.Rows.Count > 0)
                    {
                        builder.OpenElement(149, "button");
                        builder.AddAttribute(150, "type", "button");
                        builder.AddAttribute(151, "class", "dsave");
                        // A null value omits data-key, so the duplicates save button carries no
                        // "save" key.
                        builder.AddAttribute(152, "data-key", cur.Job == TrainingTidyJob.Duplicates ? null : "save");
                        // Stays disabled until at least one row is answered, as counted by Given.
                        builder.AddAttribute(153, "disabled", _busy || !Given(cur).Any());
                        // Captures the job DTO from this render, so the save sends that job's
                        // rows.
                        builder.AddAttribute(154, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveAsync(cur)));
                        // The consolidation job labels its button "Save names"; every other job
                        // uses "Save".
                        builder.AddContent(155, _busy ? "Working…" : cur.Job == TrainingTidyJob.ProviderConsolidation ? "Save names" : "Save");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Yields added providers first, in dictionary order, then planned providers not yet added.
    /// Each card carries either a Done result or a Plan, never both.
    /// </summary>
    private IEnumerable<ProviderCard> ProviderCards(TrainingTidyJobDto job)
    {
        foreach (var kv in _providersDone)
            yield return new ProviderCard(kv.Key, null, kv.Value);
        foreach (var plan in job.Providers.Where(p => !_providersDone.ContainsKey(p.Provider)))
            yield return new ProviderCard(plan.Provider, plan, null);
    }

    /// <summary>
    /// N0 groups thousands by the current culture; for example 1200 gives "1,200 names" under an
    /// English culture, and 1 gives "1 name".
    /// </summary>
    private static string Names(int n) => n == 1 ? "1 name" : $"{n:N0} names";
    private static string Courses(int n) => n == 1 ? "1 course" : $"{n:N0} courses";

    /// <summary>
    /// Example: Names 5, Records 12, Courses 2, Questions 1 gives "5 names on 12 records. They fold
    /// to 2 courses; 1 name is left as questions."
    /// </summary>
    private static string CardLine(TrainingTidyProviderDto p) =>
        $"{Names(p.Names)} on {(p.Records == 1 ? "1 record" : $"{p.Records:N0} records")}. They fold to {Courses(p.Courses)}; {Names(p.Questions)} {(p.Questions == 1 ? "is" : "are")} left as questions.";

    private static string DoneLine(TrainingTidyProviderResultDto d) =>
        $"{Courses(d.CoursesAdded)} added from {Names(d.NamesAdded)}. {Names(d.NamesLeft)} {(d.NamesLeft == 1 ? "is" : "are")} left below.";

    /// <summary>
    /// Marks the pane busy, asks the API to add every name of the provider as a course, records the
    /// result, then notifies and reloads. Exceptions become `_problem`, and `_busy` is always
    /// reset.
    /// </summary>
    private async Task AddProviderAsync(string provider)
    {
        _busy = true;
        _problem = null;
        try
        {
            var result = await Api.AddTrainingTidyProviderAsync(new TrainingTidyProviderRequest { Provider = provider });
            if (!result.Ok)
            {
                // A failed result without a message still gets a fallback line, and
                // `_providersDone` stays untouched.
                _problem = result.Problem ?? "The courses were not added.";
                return;
            }
            // Stored before the reload, so the card shows "Added" even if the new plan still lists
            // this provider.
            _providersDone[provider] = result;
            // Drops the consolidation answers, because their CourseId was seeded from suggestions
            // that the add may have changed. ToList copies the keys so removal does not break the
            // enumeration.
            foreach (var stale in _answers.Keys.Where(k => k.Job == TrainingTidyJob.ProviderConsolidation).ToList()) _answers.Remove(stale);
            await OnChanged.InvokeAsync();
            await LoadAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    private TrainingTidyJobDto? Current => _tidy?.Jobs.FirstOrDefault(j => j.Job == _job);

    /// <summary>
    /// Example: jobs with Left 0, 2 and 5 give "2 of 3 jobs left."
    /// </summary>
    private string LeftLine
    {
        get
        {
            if (_tidy is null) return "Reading what is left";
            var open = _tidy.Jobs.Count(j => j.Left > 0);
            return $"{open} of {_tidy.Jobs.Count} jobs left. This page goes when the last one is done.";
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Registers before the first load so that LoadAsync can report Loaded on the registration.
        _freshnessSource = Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    /// <summary>
    /// Fetches the plan and tells the freshness source it is loaded. It leaves via OnBack when
    /// every job is finished, and otherwise makes sure an unfinished job is selected; exceptions
    /// become `_failure`.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            _tidy = await Api.GetTrainingTidyAsync();
            _freshnessSource?.Loaded();
            // An empty job list does not count as finished, so it stays on the pane.
            if (_tidy.Jobs.Count > 0 && _tidy.Jobs.All(j => j.Left == 0)) { await OnBack.InvokeAsync(); return; }
            // Keeps the user's job while it still has rows left; otherwise it moves to the first
            // unfinished job, or keeps `_job` if none is found.
            if (Current is null || Current.Left == 0)
                _job = _tidy.Jobs.FirstOrDefault(j => j.Left > 0)?.Job ?? _job;
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    private void Pick(TrainingTidyJob job)
    {
        // Clears the problem so a message from another job is not shown under this one.
        _job = job;
        _problem = null;
    }

    /// <summary>
    /// Integer division floors the value: Total 3 and Left 1 gives 2*100/3 = 66. Total 0 counts as
    /// 100.
    /// </summary>
    private static string? Pct(TrainingTidyJobDto j) =>
        (j.Total == 0 ? 100 : (j.Total - j.Left) * 100 / j.Total).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Appends the provider after a middle dot only when one is given.
    /// </summary>
    private static string CourseLabel(TrainingCourseDto c) =>
        string.IsNullOrWhiteSpace(c.Provider) ? c.Name : $"{c.Name} · {c.Provider}";

    /// <summary>
    /// The key uses the selected `_job` rather than a job of the row, so callers pass rows of the
    /// current job.
    /// </summary>
    private TrainingTidyAnswer AnswerFor(TrainingTidyRowDto row)
    {
        var key = (_job, row.Key);
        if (!_answers.TryGetValue(key, out var answer))
            _answers[key] = answer = new TrainingTidyAnswer { Key = row.Key, CourseId = _job == TrainingTidyJob.ProviderConsolidation ? row.SuggestedCourseId : null };
        return answer;
    }

    /// <summary>The one value the select can show: a named course, the "new" sentinel, or "typed".</summary>
    private static string Choice(TrainingTidyAnswer a) =>
        a.Value ?? a.CourseId?.ToString() ?? string.Empty;

    /// <summary>
    /// Keeps exactly one of CourseId and Value set. An empty choice clears both, which makes the
    /// row unanswered again.
    /// </summary>
    private static void SetChoice(TrainingTidyAnswer a, object? value)
    {
        var chosen = (value?.ToString()) ?? string.Empty;
        // Course ids come through as numeric strings, so a successful parse means a named course
        // was picked.
        if (int.TryParse(chosen, out var courseId)) { a.CourseId = courseId; a.Value = null; }
        else { a.Value = chosen.Length == 0 ? null : chosen; a.CourseId = null; }
    }

    /// <summary>
    /// A row counts as answered when it has a course id or a non-empty Value such as "one", "all",
    /// "new", "typed" or "unnamed".
    /// </summary>
    private IEnumerable<TrainingTidyAnswer> Given(TrainingTidyJobDto job) =>
        job.Rows.Select(AnswerFor).Where(a => a.CourseId is not null || !string.IsNullOrEmpty(a.Value));

    /// <summary>
    /// When all remaining rows are shown it reads like "2 of 5 answered". When the plan shows only
    /// a slice, for example 50 rows with Left 120, it reads "50 shown of 120 · 3 answered".
    /// </summary>
    private string Foot(TrainingTidyJobDto job) =>
        job.Rows.Count >= job.Left
            ? $"{Given(job).Count():N0} of {job.Rows.Count:N0} answered"
            : $"{job.Rows.Count:N0} shown of {job.Left:N0} · {Given(job).Count():N0} answered";

    /// <summary>
    /// Sends only the answered rows of the job, then clears that job's answers, notifies and
    /// reloads; a failure becomes `_problem`, and `_busy` is reset in every case.
    /// </summary>
    private async Task SaveAsync(TrainingTidyJobDto job)
    {
        _busy = true;
        _problem = null;
        try
        {
            var result = await Api.SaveTrainingTidyAsync(new TrainingTidySaveRequest { Job = job.Job, Answers = Given(job).ToList() });
            if (!result.Ok)
            {
                // On a failed result the answers are kept, so the user can retry without choosing
                // again.
                _problem = result.Problem ?? "Tidy up was not saved.";
                return;
            }
            // Only this job's answers are dropped; answers given in other jobs survive the reload.
            foreach (var stale in _answers.Keys.Where(k => k.Job == job.Job).ToList()) _answers.Remove(stale);
            await OnChanged.InvokeAsync();
            await LoadAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }
}
