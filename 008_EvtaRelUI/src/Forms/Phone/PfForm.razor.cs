/*
 * Renders a form as a series of pages, showing one page at a time with step markers, Back and Next
 * buttons, and the Finish fragment on the last page. Each time parameters arrive, the page list is
 * rebuilt from the body and answers by PfRules.Pages, and the open page is found again by its key
 * so the user stays put when pages are added or removed. A new problem list can move the user to
 * the first page with a problem and show a callout counting the problems. Field edits leave only
 * through the Changed callback, and Answers is never changed here, so edits appear once the parent
 * passes new Answers. For leave forms, choosing a whole-day span or ticking "Entire day" sends the
 * extra changes from PfLeaveRules.EntireDayChanges, and after a page move the page title gets
 * focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// Builds its markup by hand in BuildRenderTree; the fields below carry the paging, focus and
/// problem state between renders.
/// </summary>
public class PfForm : ComponentBase
{
    /// <summary>
    /// Per-instance prefix for element ids, so that section heading ids and the whole-day help id
    /// do not collide when more than one form is on screen; the "N" format gives hex digits without
    /// hyphens.
    /// </summary>
    private readonly string _id = $"pf-{System.Guid.NewGuid():N}";

    [Parameter, EditorRequired]
    public FormDefinitionBody Body { get; set; } = new FormDefinitionBody();

    [Parameter, EditorRequired]
    public IReadOnlyDictionary<string, FormValue> Answers { get; set; } = new Dictionary<string, FormValue>();

    [Parameter]
    public IReadOnlyCollection<string> Reached { get; set; } = Array.Empty<string>();

    [Parameter]
    public IReadOnlyList<FormProblem> Problems { get; set; } = Array.Empty<FormProblem>();

    [Parameter]
    public IReadOnlyList<FormDocumentDto> Documents { get; set; } = Array.Empty<FormDocumentDto>();

    [Parameter]
    public bool Writing { get; set; }

    [Parameter]
    public string? WriteStep { get; set; }

    [Parameter]
    public string? ClientName { get; set; }

    [Parameter]
    public bool Busy { get; set; }

    [Parameter]
    public EventCallback<(string Key, FormValue? Value)> Changed { get; set; }

    [Parameter]
    public int RecordId { get; set; }

    [Parameter]
    public EventCallback<FormRecordDto> Uploaded { get; set; }

    [Parameter]
    public FormQuizStateDto? Quiz { get; set; }

    [Parameter]
    public EventCallback Send { get; set; }

    [Parameter]
    public IReadOnlyDictionary<string, FormValue> SelfAnswers { get; set; } = new Dictionary<string, FormValue>();

    [Parameter]
    public IReadOnlyDictionary<string, List<FormRecentDto>> Recent { get; set; } = new Dictionary<string, List<FormRecentDto>>();

    [Parameter]
    public EventCallback<int> OnOpen { get; set; }

    [Parameter]
    public IReadOnlyDictionary<string, FormPartByDto> PartsBy { get; set; } = new Dictionary<string, FormPartByDto>();

    [Parameter]
    public string? AuthorName { get; set; }

    [Parameter]
    public bool ReadsEveryAnswer { get; set; }

    [Parameter]
    public FormPreview? Preview { get; set; }

    [Parameter]
    public bool Frame { get; set; }

    [Parameter]
    public RenderFragment? Finish { get; set; }

    [Parameter]
    public EventCallback<string> PageMoved { get; set; }

    [Parameter]
    public PfLeave? Leave { get; set; }

    [Parameter]
    public PfCashOut? CashOut { get; set; }

    /// <summary>
    /// Rebuilt in every OnParametersSet; empty only until the first parameter set or when
    /// PfRules.Pages yields no pages.
    /// </summary>
    private IReadOnlyList<PfPage> _pages = Array.Empty<PfPage>();

    /// <summary>
    /// Null means not yet read from the answers; it is set once when a Leave is first present, and
    /// later only by the tick box, so later Answers do not overwrite the user's choice.
    /// </summary>
    private bool? _entireDay;
    private bool EntireDay => _entireDay ?? false;

    /// <summary>
    /// True only for leave forms whose body has a field keyed "span"; whole-day is then taken from
    /// that answer instead of the tick box.
    /// </summary>
    private bool AsksSpan => Leave != null
        && Body.AllFields().Any(f => f.Key == "span");

    /// <summary>
    /// Forwards the edit first, then, when the span answer's first key is "whole", sends each
    /// whole-day change; choosing any other span sends no reverse changes.
    /// </summary>
    private async Task ChangedAsync(string key, FormValue? value)
    {
        await Changed.InvokeAsync((key, value));

        if (AsksSpan && key == "span" && value?.Keys.FirstOrDefault() == "whole")
        {
            foreach (var changed in PfLeaveRules.EntireDayChanges(Answers, true))
                await Changed.InvokeAsync(changed);
        }
    }

    /// <summary>
    /// Stores the tick state before sending changes so the box shows it on the next render; both
    /// ticking and unticking send the changes from EntireDayChanges.
    /// </summary>
    private async Task EntireDayAsync(bool on)
    {
        _entireDay = on;
        foreach (var changed in PfLeaveRules.EntireDayChanges(Answers, on))
            await Changed.InvokeAsync(changed);
    }

    /// <summary>
    /// Key of the first quiz question in the body, or null when there is none; it is worked out
    /// again on each use during rendering.
    /// </summary>
    private string? FirstQuiz => Raldalio.Core.Forms.FormQuiz.Questions(Body).FirstOrDefault()?.Key;

    /// <summary>
    /// Joins every message for the field with spaces, so problems "Required" and "Too long" give
    /// "Required Too long"; null when the field has none.
    /// </summary>
    private string? ProblemFor(string key)
    {
        var messages = Problems.Where(p => p.Field == key).Select(p => p.Message).ToList();
        return messages.Count > 0 ? string.Join(" ", messages) : null;
    }

    /// <summary>
    /// Index of the open page in _pages.
    /// </summary>
    private int _at;
    /// <summary>
    /// Key of the open page, used to find the same page again after the list is rebuilt.
    /// </summary>
    private string? _atKey;
    /// <summary>
    /// Asks OnAfterRenderAsync to focus the page title after the next render.
    /// </summary>
    private bool _focus;
    /// <summary>
    /// Problem count shown in the "elsewhere" callout; zero hides the callout.
    /// </summary>
    private int _elsewhere;
    private ElementReference _title;
    /// <summary>
    /// Last Problems instance handled, compared by reference.
    /// </summary>
    private IReadOnlyList<FormProblem>? _problemsSeen;
    /// <summary>
    /// Field keys that had problems in the last handled list.
    /// </summary>
    private HashSet<string> _problemKeys = new();

    /// <summary>
    /// Order matters: pages are rebuilt before the open page is found, the problem jump works on
    /// the new pages, and _atKey is set last from the final index.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Only runs while the state is unset, so it reads the answers once.
        if (Leave != null && _entireDay == null)
            _entireDay = PfLeaveRules.EntireDay(Answers);

        _pages = PfRules.Pages(Body, Answers, Writing, WriteStep, Reached, ReadsEveryAnswer);

        // Keeps the page by key: with pages [a,b,c] open at b and a new list [a,x,b,c], the index
        // moves from 1 to 2. When the key is gone, the old index is clamped: index 3 with two
        // pages becomes 1, and with no pages becomes 0.
        var kept = _atKey is null ? -1 : _pages.ToList().FindIndex(p => p.Key == _atKey);
        _at = kept >= 0 ? kept : Math.Clamp(_at, 0, Math.Max(0, _pages.Count - 1));

        // A new list instance is handled even if its contents match; the same instance passed
        // again is ignored, so ordinary re-renders do not jump pages again.
        if (!ReferenceEquals(Problems, _problemsSeen))
        {
            _problemsSeen = Problems;
            var problemKeys = Problems.Select(p => p.Field).ToHashSet(StringComparer.Ordinal);
            // True when some problems were fixed and none added: previous keys {a,b} and new {a}
            // give true and the user stays; new {a,c} gives false and a jump may follow.
            var moved = problemKeys.IsProperSubsetOf(_problemKeys);
            _problemKeys = problemKeys;
            // No problems left, so the callout is hidden.
            if (problemKeys.Count == 0)
                _elsewhere = 0;
            else if (!moved)
            {
                _elsewhere = 0;
                // A negative result means no page holds a problem; the jump and callout only
                // happen when the page differs from the open one, and the count covers all
                // problems, including those on the new page.
                var page = PfRules.PageOfProblem(_pages, Problems);
                if (page >= 0 && page != _at)
                {
                    _at = page;
                    _focus = true;
                    _elsewhere = Problems.Count;
                }
            }
        }
        // _at is in range here, because it was kept, clamped or set from PageOfProblem; with no
        // pages, the key is cleared.
        _atKey = _pages.Count == 0 ? null : _pages[_at].Key;
    }

    /// <summary>
    /// Does work only after a render that followed a page move or problem jump.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_focus)
            return;
        // Cleared before awaiting, so a failed focus is not retried on later renders.
        _focus = false;

        // When no title was rendered or JS interop is not available, focusing throws one of these
        // exceptions, and the focus is skipped without an error.
        try
        {
            await _title.FocusAsync();
        }
        catch (Exception ex) when (ex is JSException or InvalidOperationException)
        {
        }
    }

    /// <summary>
    /// Ignores out-of-range targets and the open page. It notes the key of the page being left,
    /// clears the callout, asks for title focus, then reports the left page through PageMoved.
    /// </summary>
    private async Task GoAsync(int at)
    {
        if (at < 0 || at >= _pages.Count || at == _at)
            return;
        var leaving = _pages[_at].Key;
        _at = at;
        _atKey = _pages[at].Key;
        _elsewhere = 0;
        _focus = true;

        await PageMoved.InvokeAsync(leaving);
    }

    /// <summary>
    /// Wraps all content in PfScope, passing Frame and the pages as its child content. The fixed
    /// sequence numbers let Blazor match elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PfScope>(0);
        builder.AddComponentParameter(1, "Frame", Frame);
        builder.AddAttribute(2, "ChildContent", new RenderFragment(RenderPages));
        builder.CloseComponent();
    }

    private void RenderPages(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pf-form");
        // With no pages, a note is shown, worded for writing or for reading, and Finish is still
        // shown.
        if (_pages.Count == 0)
        {
            builder.OpenElement(5, "p");
            builder.AddAttribute(6, "class", "pf-note");
            builder.AddContent(7, Writing ? "There is nothing to fill in here." : "Nothing has been filled in yet.");
            builder.CloseElement();
            builder.AddContent(8, Finish);
        }
        else
        {
            var page = _pages[_at];
            // The last page shows Finish instead of the Next button.
            var last = _at == _pages.Count - 1;

            // The header appears only when there are steps to show or the page has a title.
            if (_pages.Count > 1 || page.Title != null)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "pf-pagehead");
                if (_pages.Count > 1)
                {
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "pf-steps");
                    builder.AddAttribute(13, "aria-hidden", "true");
                    for (var i = 0; i < _pages.Count; i++)
                    {
                        builder.OpenElement(14, "span");
                        builder.AddAttribute(15, "class", "pf-seg");
                        // Earlier pages are marked "done", the open one "now", later ones get no
                        // attribute; with four pages open at index 1 this gives done, now, none,
                        // none.
                        builder.AddAttribute(16, "data-at", i < _at ? "done" : i == _at ? "now" : null);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    // Keeps a space between the inline step bar and the page line.
                    builder.AddMarkupContent(17, " ");
                    builder.OpenElement(18, "span");
                    builder.AddAttribute(19, "class", "pf-meta");
                    builder.AddContent(20, PfRules.PageLine(_at, _pages.Count));
                    builder.CloseElement();
                }
                var title = page.Title;
                if (title != null)
                {
                    builder.OpenElement(21, "h2");
                    builder.AddAttribute(22, "class", "pf-page-title");
                    // A tabindex of -1 lets script focus the title without adding it to the tab
                    // order; the captured reference is the focus target.
                    builder.AddAttribute(23, "tabindex", "-1");
                    builder.AddElementReferenceCapture(24, value => _title = value);
                    builder.AddContent(25, title);
                    builder.CloseElement();
                }
                var sub = page.Sub;
                if (!string.IsNullOrEmpty(sub))
                {
                    builder.OpenElement(26, "p");
                    builder.AddAttribute(27, "class", "pf-help");
                    builder.AddContent(28, sub);
                    builder.CloseElement();
                }
                // Shown on writing pages whose first part's section has a step.
                if (page.Writes && page.Parts.FirstOrDefault()?.Section.Step != null)
                    builder.AddMarkupContent(29, "<span class=\"pf-meta\">You fill this part in</span>");
                builder.CloseElement();
            }

            // Tells the user that the problem jump took them to another page.
            if (_elsewhere > 0)
            {
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "pf-callout");
                builder.AddAttribute(32, "data-tone", "bad");
                builder.AddAttribute(33, "role", "alert");
                builder.OpenElement(34, "b");
                builder.AddContent(35, _elsewhere == 1 ? "One answer needs changing" : $"{_elsewhere} answers need changing");
                builder.CloseElement();
                builder.AddMarkupContent(36, " ");
                builder.AddMarkupContent(37, "<span>It is on another part. The first one with a problem is open now.</span>");
                builder.CloseElement();
            }

            foreach (var part in page.Parts)
            {
                var headId = _id + "-" + part.Section.Key;
                // Parts on writing pages get no visible heading and are labelled through
                // aria-label; other parts point aria-labelledby at their heading.
                var headed = !page.Writes;
                builder.OpenElement(38, "section");
                builder.AddAttribute(39, "class", "pf-part");
                builder.AddAttribute(40, "aria-labelledby", headed ? headId : null);
                builder.AddAttribute(41, "aria-label", headed ? null : part.Section.Title);
                if (headed)
                {
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "pf-part-head");
                    // Uses h2 when the page has no title, and h3 when it sits under the page's h2.
                    if (page.Title == null)
                    {
                        builder.OpenElement(44, "h2");
                        builder.AddAttribute(45, "class", "pf-part-title");
                        builder.AddAttribute(46, "id", headId);
                        builder.AddContent(47, part.Section.Title);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(48, "h3");
                        builder.AddAttribute(49, "class", "pf-part-title");
                        builder.AddAttribute(50, "id", headId);
                        builder.AddContent(51, part.Section.Title);
                        builder.CloseElement();
                    }
                    // Optional "by" line built from the section, mode, PartsBy and AuthorName; it
                    // is left out when null.
                    var by = PfRules.PartBy(Body, part.Section, part.Mode, PartsBy, AuthorName);
                    if (by != null)
                    {
                        builder.OpenElement(52, "span");
                        builder.AddAttribute(53, "class", "pf-meta");
                        builder.AddContent(54, by);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                foreach (var field in part.Fields)
                {
                    // Only the field that holds the first quiz question renders the quiz, and it
                    // covers all questions; other quiz fields render nothing.
                    if (field.Kind == FormFieldKind.Quiz && field.Quiz != null)
                    {
                        if (field.Key == FirstQuiz)
                        {
                            // In write mode, PfQuizRun runs the quiz; its Marked callback sends
                            // the current answer for the key again through Changed.
                            if (part.Mode == PfMode.Write)
                            {
                                builder.OpenComponent<PfQuizRun>(55);
                                builder.AddComponentParameter(56, "Body", Body);
                                builder.AddComponentParameter(57, "Quiz", Quiz);
                                builder.AddComponentParameter(58, "RecordId", RecordId);
                                builder.AddComponentParameter(59, "Moved", EventCallback.Factory.Create<FormRecordDto>(this, Uploaded));
                                builder.AddComponentParameter(60, "Send", EventCallback.Factory.Create(this, Send));
                                builder.AddComponentParameter(61, "Preview", Preview);
                                builder.AddComponentParameter(62, "Marked", EventCallback.Factory.Create<string>(this,
                                    key => Changed.InvokeAsync((key, Answers.GetValueOrDefault(key)))));
                                builder.SetKey(field.Key);
                                builder.CloseComponent();
                            }
                            else if (Quiz is { } quiz)
                            {
                                // Outside write mode, a summary is shown only when quiz state was
                                // passed: first-time score, pass mark, result and attempt count.
                                builder.OpenElement(63, "div");
                                builder.AddAttribute(64, "class", "pf-facts");
                                builder.OpenElement(65, "span");
                                builder.AddMarkupContent(66, "<span class=\"pf-meta\">Right first time</span>");
                                builder.OpenElement(67, "b");
                                builder.AddContent(68, $"{quiz.RightFirst} of {quiz.Total} · {quiz.Percent}%");
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(69, " ");
                                builder.OpenElement(70, "span");
                                builder.AddMarkupContent(71, "<span class=\"pf-meta\">Pass mark</span>");
                                builder.OpenElement(72, "b");
                                builder.AddContent(73, $"{quiz.PassMark}%");
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(74, " ");
                                builder.OpenElement(75, "span");
                                builder.AddMarkupContent(76, "<span class=\"pf-meta\">Result</span>");
                                builder.OpenElement(77, "b");
                                builder.AddContent(78, !quiz.Done ? "Not finished" : quiz.Passed ? "Passed" : "Below the pass mark");
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(79, " ");
                                builder.OpenElement(80, "span");
                                builder.AddMarkupContent(81, "<span class=\"pf-meta\">Attempts</span>");
                                builder.OpenElement(82, "b");
                                builder.AddContent(83, quiz.Attempts.Count);
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();

                                // Every question in the body is listed and matched by key to the
                                // quiz state; a missing match or an empty answer shows "Not
                                // answered".
                                foreach (var question in Raldalio.Core.Forms.FormQuiz.Questions(Body))
                                {
                                    var asked = quiz.Questions.FirstOrDefault(x => x.Key == question.Key);
                                    builder.OpenElement(84, "div");
                                    builder.AddAttribute(85, "class", "pf-q pf-read");
                                    builder.OpenElement(86, "span");
                                    builder.AddAttribute(87, "class", "pf-label");
                                    builder.AddContent(88, question.Quiz.Question);
                                    builder.CloseElement();
                                    builder.AddMarkupContent(89, " ");
                                    builder.OpenElement(90, "span");
                                    builder.AddAttribute(91, "class", "pf-value");
                                    builder.AddContent(92, asked != null && asked.Answer is { Count: > 0 }
                                        ? Raldalio.Core.Forms.FormQuiz.Words(question, asked.Answer)
                                        : "Not answered");
                                    builder.CloseElement();
                                    builder.AddMarkupContent(93, " ");
                                    builder.OpenElement(94, "span");
                                    builder.AddAttribute(95, "class", "pf-meta");
                                    builder.AddContent(96, asked?.Status ?? "Not answered");
                                    builder.CloseElement();
                                    builder.CloseElement();
                                }
                            }
                        }
                    }
                    else if (part.Mode != PfMode.Write || !PfLeaveRules.HiddenWhileWriting(field.Key, Leave))
                    {
                        // Fields are shown unless the leave rules hide them while writing. The
                        // "Entire day" tick box appears just before the "start" field, only on
                        // leave forms with no span field, and only in write mode.
                        if (Leave != null && !AsksSpan && part.Mode == PfMode.Write && field.Key == "start")
                        {
                            builder.OpenElement(97, "div");
                            builder.AddAttribute(98, "class", "pf-q");
                            builder.OpenComponent<PfTick>(99);
                            builder.AddComponentParameter(100, "Label", "Entire day");
                            builder.AddComponentParameter(101, "Checked", EntireDay);
                            builder.AddComponentParameter(102, "Disabled", Busy);
                            builder.AddComponentParameter(103, "DescribedBy", _id + "-whole");
                            builder.AddComponentParameter(104, "Toggled", EventCallback.Factory.Create<bool>(this, EntireDayAsync));
                            builder.CloseComponent();
                            builder.AddMarkupContent(105, " ");
                            builder.OpenElement(106, "span");
                            builder.AddAttribute(107, "class", "pf-help");
                            builder.AddAttribute(108, "id", _id + "-whole");
                            builder.AddContent(109, "No start or end time: the leave covers the whole of each day.");
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        // Whole-day comes from the span answer when the form has one, otherwise
                        // from the tick box; only the fields PfLeaveRules treats as "when" fields
                        // become date-only.
                        var dateOnly = Leave != null
                            && (AsksSpan ? PfLeaveRules.Whole(Answers) : EntireDay)
                            && PfLeaveRules.IsWhen(field.Key);

                        builder.OpenComponent<PfField>(110);
                        builder.AddComponentParameter(111, "Field", field);
                        builder.AddComponentParameter(112, "Body", Body);
                        builder.AddComponentParameter(113, "Answers", Answers);
                        builder.AddComponentParameter(114, "Writing", part.Mode == PfMode.Write);
                        builder.AddComponentParameter(115, "WriteStep", WriteStep);
                        builder.AddComponentParameter(116, "Problem", ProblemFor(field.Key));
                        builder.AddComponentParameter(117, "ClientName", ClientName);
                        builder.AddComponentParameter(118, "Disabled", Busy);
                        builder.AddComponentParameter(119, "RecordId", RecordId);
                        builder.AddComponentParameter(120, "Documents", Documents);
                        builder.AddComponentParameter(121, "Uploaded", EventCallback.Factory.Create<FormRecordDto>(this, Uploaded));
                        // Passes only whether a preview exists, and Grammar is on only when there
                        // is none.
                        builder.AddComponentParameter(122, "Preview", Preview != null);
                        builder.AddComponentParameter(123, "SelfAnswers", SelfAnswers);
                        builder.AddComponentParameter(124, "Recent", Recent);
                        builder.AddComponentParameter(125, "OnOpen", EventCallback.Factory.Create<int>(this, OnOpen));
                        builder.AddComponentParameter(126, "Leave", Leave);
                        builder.AddComponentParameter(127, "CashOut", CashOut);
                        builder.AddComponentParameter(128, "DateOnly", dateOnly);
                        builder.AddComponentParameter(129, "Grammar", Preview == null);
                        // The lambda captures this iteration's field key, so each PfField reports
                        // edits under its own key.
                        builder.AddComponentParameter(130, "Changed", EventCallback.Factory.Create<FormValue?>(this,
                            value => ChangedAsync(field.Key, value)));
                        // Keying by field key keeps each PfField bound to its own field when the
                        // page or field list changes.
                        builder.SetKey(field.Key);
                        builder.CloseComponent();
                    }
                }
                builder.CloseElement();
            }

            // The pager appears only when there is more than one page.
            if (_pages.Count > 1)
            {
                builder.OpenElement(131, "div");
                builder.AddAttribute(132, "class", "pf-pager");
                if (_at > 0)
                {
                    builder.OpenElement(133, "button");
                    builder.AddAttribute(134, "type", "button");
                    builder.AddAttribute(135, "class", "pf-btn");
                    builder.AddAttribute(136, "data-kind", "plain");
                    // Both buttons are disabled while Busy.
                    builder.AddAttribute(137, "disabled", Busy);
                    // Reads _at when clicked, so the move is relative to the page open at that
                    // moment.
                    builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoAsync(_at - 1)));
                    builder.AddContent(139, "Back");
                    builder.CloseElement();
                }
                if (!last)
                {
                    builder.OpenElement(140, "button");
                    builder.AddAttribute(141, "type", "button");
                    builder.AddAttribute(142, "class", "pf-btn");
                    builder.AddAttribute(143, "data-kind", "primary");
                    builder.AddAttribute(144, "disabled", Busy);
                    builder.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoAsync(_at + 1)));
                    builder.AddContent(146, "Next");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Finish renders only on the last page; with one page, it follows that page's parts
            // directly.
            if (last)
                builder.AddContent(147, Finish);
        }
        builder.CloseElement();
    }
}
