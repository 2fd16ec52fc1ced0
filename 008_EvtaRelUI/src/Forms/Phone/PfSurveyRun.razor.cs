/*
 * Runs a survey for one person as a Blazor component: an opening page, then one question per page,
 * then a name-choice page when the survey lets the person choose, and finally a thank-you or a
 * "later" page. All state lives in private fields: the answers keyed by question key, the current
 * step, and an index into the list of questions now asked. That list is rebuilt from the answers
 * each time it is read, so an answer can add or remove later questions. Sending and putting off go
 * through delegates supplied by the caller; each returns a message to show in an alert, or null to
 * move on. Each page change sets a flag so the next render moves focus to the page heading. While
 * a question or the name page is showing, the editor registry is given the label "Survey answers"
 * whenever some answer is not blank.
 */
namespace EvtaRel.UI.Forms.Phone;

using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services;
using Raldalio.Core.Forms;
using Raldalio.Application.DTOs.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq;

/// <summary>The person's survey, one short page at a time.</summary>
public class PfSurveyRun : ComponentBase, IDisposable
{
    /// <summary>What shows now: the opening page, one question, the name choice, a thank-you, or the later screen.</summary>
    private enum Step
    {
        Invite, Question, Name, Done, Later
    }

    /// <summary>
    /// Keys of the two name options. NamePicked and the name page's toggle handler turn these into
    /// _gaveName and back.
    /// </summary>
    private const string Gave = "gave";
    private const string Kept = "kept";
    private static readonly IReadOnlyList<FormOptionDef> NameOptions =
        [new(Gave, "Yes, add my name"), new(Kept, "No, keep it anonymous")];
    private static readonly IReadOnlyDictionary<string, string> NameNotes = new Dictionary<string, string>
    {
        [Gave] = "Your name goes with your answers.",
        [Kept] = "Nobody can see which answers are yours.",
    };

    /// <summary>The survey being answered: what may be asked, and the author's words.</summary>
    [Parameter, EditorRequired] public SurveyInviteDto Invite { get; set; } = null!;
    /// <summary>Who the organisation is, for the opening line and the privacy note.</summary>
    [Parameter] public string Tenant { get; set; } = "us";
    /// <summary>Put the survey off until later. Returns the message to show, or null if it worked.</summary>
    [Parameter] public Func<Task<string?>>? OnLater { get; set; }
    /// <summary>Send the answers. Returns the message to show, or null if it worked.</summary>
    [Parameter] public Func<AnswerSurveyRequest, Task<string?>>? OnSend { get; set; }
    /// <summary>Leave the survey.</summary>
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>The label on the closing button.</summary>
    [Parameter] public string CloseLabel { get; set; } = "Close";
    /// <summary>Whether the page is drawn inside a frame.</summary>
    [Parameter] public bool Frame { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = null!;

    /// <summary>
    /// Per-instance prefix for element ids: "pf-sv-" followed by 32 hex digits. It keeps the title,
    /// help and empty-note ids apart when several surveys render on one page.
    /// </summary>
    private readonly string _id = $"pf-sv-{Guid.NewGuid():N}";
    private readonly Dictionary<string, string> _answers = [];
    /// <summary>
    /// Starts as Invite, the enum's first value, so a new component shows the opening page.
    /// </summary>
    private Step _step;
    /// <summary>
    /// Index into Asked, not into Invite.Questions, so it counts only the questions now being
    /// asked.
    /// </summary>
    private int _at;
    /// <summary>
    /// Null until the person picks on the name page. It stays null, and is sent as null, when the
    /// survey has no name page.
    /// </summary>
    private bool? _gaveName;
    /// <summary>
    /// True while SendAsync awaits OnSend. The send button is disabled and reads "Sending…" during
    /// that time.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Set by Go and cleared by OnAfterRenderAsync, so focus moves once per page change and not on
    /// every render.
    /// </summary>
    private bool _focus;
    private string? _failure;
    /// <summary>
    /// Filled by BuildTitle on each render. Each page draws one heading, so this always refers to
    /// the current page's title.
    /// </summary>
    private ElementReference _title;
    private IDisposable? _tracked;

    /// <summary>The questions asked, in the order the rules give them. Re-read on every render, because an answer can make one appear or go.</summary>
    private List<SurveyQuestionDto> Asked => SurveyQuestionDto.Asked(Invite.Questions, _answers);

    /// <summary>
    /// Maps the three-state choice to a selection: null gives none, true gives ["gave"], false
    /// gives ["kept"].
    /// </summary>
    private IReadOnlyCollection<string> NamePicked => _gaveName == null
        ? Array.Empty<string>()
        : _gaveName == true ? [Gave] : [Kept];

    /// <summary>
    /// A null or empty answer means no option is selected yet.
    /// </summary>
    private static IReadOnlyCollection<string> Picked(string? value)
        => string.IsNullOrEmpty(value) ? Array.Empty<string>() : [value];

    /// <summary>The privacy note on the opening page: its heading, then its text.</summary>
    public static (string Label, string Text) Privacy(SurveyPrivacy privacy, string tenant)
        => privacy == SurveyPrivacy.Choose
            ? ("You choose whether we know it is you", "At the end you can give your name, or keep your answers anonymous.")
            : SurveyRules.PrivacyNotice(privacy, tenant);

    /// <summary>
    /// Each step's content sits in its own region. Each Build method can then number its frames
    /// from 0 without clashing with the others.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PfScope>(0);
        builder.AddComponentParameter(1, "Frame", Frame);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenElement(0, "div");
            page.AddAttribute(1, "class", "pf-survey");
            switch (_step)
            {
                case Step.Invite:
                    page.OpenRegion(2);
                    BuildInvite(page);
                    page.CloseRegion();
                    break;
                case Step.Question:
                    page.OpenRegion(3);
                    BuildQuestion(page);
                    page.CloseRegion();
                    break;
                case Step.Name:
                    page.OpenRegion(4);
                    BuildName(page);
                    page.CloseRegion();
                    break;
                case Step.Done:
                    page.OpenRegion(5);
                    BuildEnd(page, "Thank you", SurveyRules.DoneLine(!SurveyRules.Named(Invite.Privacy, _gaveName)));
                    page.CloseRegion();
                    break;
                case Step.Later:
                    page.OpenRegion(6);
                    BuildEnd(page, "That is fine", SurveyRules.LaterLine(Invite.DueOn));
                    page.CloseRegion();
                    break;
            }
            // The failure message is drawn below whichever page is showing, with role alert so it
            // is announced. Go and SendAsync clear it.
            if (_failure is { } failure)
            {
                page.OpenElement(7, "span");
                page.AddAttribute(8, "class", "pf-bad");
                page.AddAttribute(9, "role", "alert");
                page.AddContent(10, failure);
                page.CloseElement();
            }
            page.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>The opening page: who asks, the title, how long it is, the privacy note, then Start or Not now.</summary>
    private void BuildInvite(RenderTreeBuilder b)
    {
        var (label, text) = Privacy(Invite.Privacy, Tenant);

        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-survey-head");
        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "pf-meta");
        b.AddContent(4, SurveyRules.FromLine(Tenant));
        b.CloseElement();
        BuildTitle(b, 5, Invite.Title);
        b.OpenElement(6, "span");
        b.AddAttribute(7, "class", "pf-help");
        // The second argument says whether any question carries a When condition.
        b.AddContent(8, SurveyRules.SizeLine(Invite.Questions.Count, Invite.Questions.Any(x => x.When is not null)));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(9, "div");
        b.AddAttribute(10, "class", "pf-callout");
        b.AddAttribute(11, "data-tone", "info");
        b.OpenElement(12, "b");
        b.AddContent(13, label);
        b.CloseElement();
        b.OpenElement(14, "span");
        b.AddContent(15, text);
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(16, "div");
        b.AddAttribute(17, "class", "pf-stack");
        // Start is disabled when the survey has no questions, so the question page never opens
        // with nothing to show.
        BuildButton(b, 18, "primary", "Start", Invite.Questions.Count == 0, EventCallback.Factory.Create(this, Start));
        BuildButton(b, 19, "plain", "Not now", false, EventCallback.Factory.Create(this, LaterAsync));
        b.CloseElement();
    }

    /// <summary>One question: the progress bar, the question, its answer, then Back and Next.</summary>
    private void BuildQuestion(RenderTreeBuilder b)
    {
        // Read once here, because each read of Asked rebuilds the list.
        var asked = Asked;
        var q = asked[_at];
        var last = _at == asked.Count - 1;
        var answer = _answers.GetValueOrDefault(q.Key);
        var blank = string.IsNullOrWhiteSpace(answer);
        // A text question may be left blank and still go on. A choice question needs an answer
        // first.
        var canGoOn = q.IsText || !blank;
        var titleId = _id + "-q";
        // Null when the question has no help. It is then left out of the describedby lists below.
        var helpId = q.Help == null ? null : _id + "-help";
        var emptyId = _id + "-empty";

        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-pagehead");
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "pf-steps");
        b.AddAttribute(4, "aria-hidden", "true");
        // The loop reuses sequence numbers 5 to 7 on every pass, which is the expected pattern for
        // loops in a render tree.
        for (var p = 0; p < asked.Count; p++)
        {
            b.OpenElement(5, "span");
            b.AddAttribute(6, "class", "pf-seg");
            // A null value drops the attribute. For example, with _at 2 of 5, segments 0 and 1 are
            // "done", 2 is "now", and 3 and 4 have no data-at.
            b.AddAttribute(7, "data-at", p < _at ? "done" : p == _at ? "now" : null);
            b.CloseElement();
        }
        b.CloseElement();
        b.OpenElement(8, "span");
        b.AddAttribute(9, "class", "pf-meta");
        // Receives the zero-based index and the current count of asked questions.
        b.AddContent(10, SurveyRules.StepLine(_at, asked.Count));
        b.CloseElement();
        BuildTitle(b, 11, q.Text, titleId);
        if (q.Help is { } help)
        {
            b.OpenElement(12, "span");
            b.AddAttribute(13, "class", "pf-help");
            b.AddAttribute(14, "id", helpId);
            b.AddContent(15, help);
            b.CloseElement();
        }
        b.CloseElement();

        if (q.IsText)
        {
            b.OpenElement(16, "textarea");
            b.AddAttribute(17, "class", "pf-in");
            b.AddAttribute(18, "rows", "6");
            b.AddAttribute(19, "maxlength", 2000);
            b.AddAttribute(20, "aria-labelledby", titleId);
            // With help this yields the help id and the empty-note id separated by a space;
            // without help, only the empty-note id.
            b.AddAttribute(21, "aria-describedby", string.Join(' ', new[] { helpId, emptyId }.Where(x => x != null)));
            b.AddAttribute(22, "value", answer);
            b.AddAttribute(23, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                // Each keystroke writes straight into _answers. The next render can then change
                // Asked, the Next label and the unsent-answers check.
                _answers[q.Key] = e.Value?.ToString()!;
            }));
            b.CloseElement();
            b.OpenElement(24, "span");
            b.AddAttribute(25, "class", "pf-help");
            b.AddAttribute(26, "id", emptyId);
            b.AddContent(27, "You can leave this empty.");
            b.CloseElement();
        }
        else
        {
            b.OpenComponent<PfChoices>(28);
            // The question's options are copied into FormOptionDef values on every render.
            b.AddComponentParameter(29, "Options", (IReadOnlyList<FormOptionDef>)q.Options.Select(o => new FormOptionDef(o.Key, o.Label)).ToList());
            b.AddComponentParameter(30, "Selected", Picked(answer));
            b.AddComponentParameter(31, "Single", true);
            b.AddComponentParameter(32, "Label", q.Text);
            b.AddComponentParameter(33, "LabelledBy", titleId);
            b.AddComponentParameter(34, "DescribedBy", helpId);
            b.AddComponentParameter(35, "OnToggle", EventCallback.Factory.Create<string>(this, k =>
            {
                // Picking an option replaces any earlier answer, because the list is
                // single-choice.
                _answers[q.Key] = k;
            }));
            b.CloseComponent();
        }

        b.OpenElement(36, "div");
        b.AddAttribute(37, "class", "pf-pager");
        if (_at > 0) BuildButton(b, 38, "plain", "Back", false, EventCallback.Factory.Create(this, Back));
        // When the button cannot be used, it has no click handler and only shows a hint.
        if (canGoOn)
            BuildButton(b, 39, "primary", _busy ? "Sending…" : SurveyRules.NextLabel(q.IsText, blank, last, Invite.Privacy), _busy,
                EventCallback.Factory.Create(this, NextAsync));
        else
            BuildButton(b, 40, "primary", "Pick an answer", true);
        b.CloseElement();

        // "Finish later" is offered on every question page, not just the opening one.
        b.OpenElement(41, "button");
        b.AddAttribute(42, "type", "button");
        b.AddAttribute(43, "class", "pf-link");
        b.AddAttribute(44, "onclick", EventCallback.Factory.Create(this, LaterAsync));
        b.AddContent(45, "Finish later");
        b.CloseElement();
    }

    /// <summary>The last step, when the person chooses whether to give their name.</summary>
    private void BuildName(RenderTreeBuilder b)
    {
        var titleId = _id + "-name";

        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-pagehead");
        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "pf-meta");
        b.AddContent(4, "Last step");
        b.CloseElement();
        BuildTitle(b, 5, "Do you want to tell us who you are?", titleId);
        b.OpenElement(6, "span");
        b.AddAttribute(7, "class", "pf-help");
        b.AddContent(8, "If you give your name, we can talk to you about your answers.");
        b.CloseElement();
        b.CloseElement();

        b.OpenComponent<PfChoices>(9);
        b.AddComponentParameter(10, "Options", NameOptions);
        b.AddComponentParameter(11, "Notes", NameNotes);
        b.AddComponentParameter(12, "Selected", NamePicked);
        b.AddComponentParameter(13, "Single", true);
        b.AddComponentParameter(14, "Label", "Do you want to tell us who you are?");
        b.AddComponentParameter(15, "LabelledBy", titleId);
        b.AddComponentParameter(16, "OnToggle", EventCallback.Factory.Create<string>(this, k =>
        {
            // Any key other than "gave" counts as keeping the answers anonymous.
            _gaveName = k == Gave;
        }));
        b.CloseComponent();

        b.OpenElement(17, "div");
        b.AddAttribute(18, "class", "pf-pager");
        // Back returns to the last question that is now asked, which may differ from the one last
        // seen if answers changed the list.
        BuildButton(b, 19, "plain", "Back", false, EventCallback.Factory.Create(this, () => Go(Step.Question, Asked.Count - 1)));
        // Sending is possible only after a name choice has been made.
        if (_gaveName.HasValue)
            BuildButton(b, 20, "primary", _busy ? "Sending…" : "Send my answers", _busy, EventCallback.Factory.Create(this, SendAsync));
        else
            BuildButton(b, 21, "primary", "Pick one", true);
        b.CloseElement();
    }

    /// <summary>A closing page: a heading, one line, and the button that leaves.</summary>
    private void BuildEnd(RenderTreeBuilder b, string heading, string line)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-survey-head");
        BuildTitle(b, 2, heading);
        b.OpenElement(3, "span");
        b.AddAttribute(4, "class", "pf-help");
        b.AddContent(5, line);
        b.CloseElement();
        b.CloseElement();
        // OnClose is passed through unchanged, so leaving is handled by the caller.
        BuildButton(b, 6, "primary", CloseLabel, false, OnClose);
    }

    /// <summary>A page's heading, which takes focus when the page is new.</summary>
    private void BuildTitle(RenderTreeBuilder b, int sequence, string? text, string? id = null)
    {
        // The region gives the heading its own numbering, so callers pass any single sequence
        // number.
        b.OpenRegion(sequence);
        b.OpenElement(0, "h2");
        b.AddAttribute(1, "class", "pf-page-title");
        if (id is not null) b.AddAttribute(2, "id", id);
        // A tabindex of -1 lets script focus the heading without adding it to the tab order.
        b.AddAttribute(3, "tabindex", "-1");
        b.AddElementReferenceCapture(4, r => _title = r);
        b.AddContent(5, text);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>A page button; without a click handler it only shows.</summary>
    private static void BuildButton(RenderTreeBuilder b, int sequence, string kind, string label, bool disabled, EventCallback? onClick = null)
    {
        b.OpenRegion(sequence);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", "pf-btn");
        b.AddAttribute(3, "data-kind", kind);
        // When false, the disabled attribute is left out of the markup.
        b.AddAttribute(4, "disabled", disabled);
        if (onClick is { } click) b.AddAttribute(5, "onclick", click);
        b.AddContent(6, label);
        b.CloseElement();
        b.CloseRegion();
    }

    // Each new page moves focus to its title, so a screen reader announces the page.
    // <see cref="ElementReference.FocusAsync"/> may raise <see cref="JSException"/> where no
    // script is available; going without focusing is the right result then.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_focus) return;
        // Cleared before the await, so a render that happens during the focus call does not try
        // again.
        _focus = false;
        // InvalidOperationException is caught as well, so a failed focus never fails the render.
        try { await _title.FocusAsync(); }
        catch (JSException) { }
        catch (InvalidOperationException) { }
    }

    /// <summary>The window that draws this page; null outside one. Its closing ends the watch on unsent answers.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// The registry callback reports "Survey answers" only when all hold: OnSend is set, the step
    /// is Question or Name, and some answer is not blank. Otherwise it returns null. The window's
    /// Closed value is passed, or its default when there is no window. The returned handle is kept
    /// and disposed with the component.
    /// </summary>
    protected override void OnInitialized()
        => _tracked = Editors.Track(() => OnSend is not null
            && _step is Step.Question or Step.Name
            && _answers.Values.Any(a => !string.IsNullOrWhiteSpace(a)) ? "Survey answers" : null,
            Lifetime?.Closed ?? default);

    /// <summary>
    /// Ends the registration made in OnInitialized.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>Moves to a page and asks for its title to take focus.</summary>
    private void Go(Step step, int at = 0)
    {
        _step = step;
        _at = at;
        // Moving to any page clears an earlier failure message.
        _failure = null;
        _focus = true;
    }

    private void Start() => Go(Step.Question);
    /// <summary>
    /// Clamped at 0, so Back on the first question stays there.
    /// </summary>
    private void Back() => Go(Step.Question, Math.Max(0, _at - 1));

    private async Task NextAsync()
    {
        // Asked is read again in the lines below, so the list reflects the latest answers.
        var q = Asked[_at];
        // A text question may be left empty, so an empty one still counts as asked.
        if (q.IsText) _answers.TryAdd(q.Key, "");
        // For example, with 3 asked questions, _at 1 moves to 2, and _at 2 falls through as the
        // last one.
        if (_at < Asked.Count - 1) { Go(Step.Question, _at + 1); return; }
        // When the person may choose, the name page comes before sending. Otherwise the answers
        // are sent straight away with no name choice.
        if (Invite.Privacy == SurveyPrivacy.Choose) { Go(Step.Name); return; }
        await SendAsync();
    }

    private async Task SendAsync()
    {
        // The handler is awaited as an event callback, so the page renders with "Sending…" while
        // OnSend is pending.
        _busy = true;
        _failure = null;
        try
        {
            // Only answers to questions still asked are sent. With no OnSend, the send counts as
            // done and the thank-you page shows.
            var failure = OnSend is null ? null : await OnSend(new AnswerSurveyRequest
            {
                Answers = AskedAnswers(),
                GaveName = _gaveName,
            });
            // On failure the page stays put and shows the message, so the person can try again.
            if (failure is null) Go(Step.Done);
            else _failure = failure;
        }
        finally { _busy = false; }
    }

    /// <summary>The answers to the questions still asked; an answer to a question that has
    /// since gone is left out.</summary>
    private Dictionary<string, string> AskedAnswers()
        => Asked.Where(q => _answers.ContainsKey(q.Key)).ToDictionary(x => x.Key, x => _answers[x.Key]);

    private async Task LaterAsync()
    {
        // With no OnLater, putting off counts as done, and the "later" page shows.
        var failure = OnLater is null ? null : await OnLater();
        if (failure is null) Go(Step.Later);
        else _failure = failure;
    }
}
