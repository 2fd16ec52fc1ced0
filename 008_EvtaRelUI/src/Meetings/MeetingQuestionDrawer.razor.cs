/*
 * A Blazor drawer dialog for adding or editing one meeting question. OnParametersSet copies the
 * Question parameter into private fields, or starts from defaults when it is null, and the
 * rendered inputs write straight back into those fields on every keystroke. SaveAsync checks the
 * fields, builds a SaveMeetingQuestionRequest and awaits the Save delegate and then OnChanged.
 * DeleteAsync runs only after the DsConfirm dialog is accepted. Unsaved edits are reported to the
 * injected EditorRegistry by comparing a Snapshot string of the fields with the one taken at load.
 * The scrim, the close button, Cancel and Escape only invoke OnClose.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// Implements IDisposable so that the registration made with the editor registry in OnInitialized
/// is released when the component is disposed.
/// </summary>
public class MeetingQuestionDrawer : ComponentBase, IDisposable
{
    /// <summary>
    /// Null means a new question. This sets the title, the save button label, whether fields are
    /// loaded from it, and whether the usage hint appears. A change is detected by reference.
    /// </summary>
    [Parameter] public MeetingQuestionDto? Question { get; set; }

    /// <summary>
    /// The kind of the meeting item, which is separate from the question's own kind. Poll hides the
    /// right-answer radios and the points field, and forces Points to 0 in the request.
    /// </summary>
    [Parameter] public MeetingItemKind Kind { get; set; }

    /// <summary>
    /// Starting seconds for a new question, and the value stored whenever the seconds box does not
    /// parse as an int.
    /// </summary>
    [Parameter] public int DefaultSeconds { get; set; }

    /// <summary>
    /// Starting points for a new non-poll question, and the value stored whenever the points box
    /// does not parse as an int.
    /// </summary>
    [Parameter] public int DefaultPoints { get; set; }

    /// <summary>
    /// Awaited only after every check in SaveAsync passes. Any exception it throws is shown as the
    /// inline "Not saved" error.
    /// </summary>
    [Parameter, EditorRequired] public Func<SaveMeetingQuestionRequest, Task<MeetingQuestionDto>>? Save { get; set; }

    /// <summary>
    /// When null, no Delete button is rendered and DeleteAsync returns without doing anything.
    /// </summary>
    [Parameter] public Func<Task>? Delete { get; set; }

    /// <summary>
    /// Invoked by the scrim, the header close button, Cancel and Escape.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Invoked only after Save or Delete completes without throwing.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Its Closed value is passed to Editors.Track, or the default when no WindowLifetime is
    /// cascaded.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Captured during render so the panel can be focused after the first render.
    /// </summary>
    private ElementReference _panel;
    /// <summary>
    /// The question's own kind, which the chips edit. New questions start as BestAnswer.
    /// </summary>
    private MeetingQuestionKind _kind = MeetingQuestionKind.BestAnswer;
    private string _text = string.Empty;
    /// <summary>
    /// Option texts, edited in place by index. For TrueFalse this is fixed to "True" and "False".
    /// </summary>
    private List<string> _options = [];
    /// <summary>
    /// Index into _options of the right answer, or null when none is marked.
    /// </summary>
    private int? _right;
    /// <summary>
    /// Raw text of the estimate answer. It is parsed only in SaveAsync.
    /// </summary>
    private string? _number;
    private string? _source, _topic, _explanation;
    /// <summary>
    /// _bad names the field to highlight ("text", "number" or "options"). _problem is the message
    /// shown in the inline error.
    /// </summary>
    private string? _bad, _problem;
    private int _seconds, _points;
    /// <summary>
    /// _busy is true while Save runs. _deleting is what opens the confirm dialog.
    /// </summary>
    private bool _busy, _deleting;
    /// <summary>
    /// Handle returned by Editors.Track, disposed in Dispose.
    /// </summary>
    private IDisposable? _tracked;
    /// <summary>
    /// The snapshot taken at load. It stays null until the first OnParametersSet, which also makes
    /// it the "already loaded" flag.
    /// </summary>
    private string? _loaded;
    /// <summary>
    /// The Question instance the fields were last loaded from, compared by reference.
    /// </summary>
    private MeetingQuestionDto? _for;

    [Inject] private EditorRegistry Editors { get; set; } = default!;

    /// <summary>
    /// The render tree is built by hand. The sequence numbers are fixed literals per call site, so
    /// Blazor's diff can match elements across renders. Call sites inside loops repeat their
    /// numbers on each iteration.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dwrap");
        // Always "1", because the component has no closed state of its own.
        builder.AddAttribute(2, "data-open", "1");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "dscrim");
        // A click on the scrim behind the panel closes the drawer.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "drw");
        builder.AddAttribute(9, "role", "dialog");
        builder.AddAttribute(10, "aria-modal", "true");
        builder.AddAttribute(11, "aria-labelledby", "mt-q-title");
        builder.AddAttribute(12, "tabindex", "-1");
        // Keydown is handled on the dialog panel, which is how Escape closes it while focus is
        // anywhere inside.
        builder.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        // Stops keydown events from bubbling past the panel, so keys pressed in the drawer do not
        // reach handlers on ancestor elements.
        builder.AddEventStopPropagationAttribute(14, "onkeydown", true);
        builder.AddElementReferenceCapture(15, r => _panel = r);

        // Header
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "dhead");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "dhead-t");
        builder.AddMarkupContent(20, "<span class=\"dhead-k\">Question</span>");
        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "dhead-n");
        builder.AddAttribute(23, "id", "mt-q-title");
        builder.AddContent(24, Question is null ? "New question" : "This question");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "class", "dhead-x");
        builder.AddAttribute(28, "type", "button");
        builder.AddAttribute(29, "title", "Close (Esc)");
        builder.AddAttribute(30, "aria-label", "Close");
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddMarkupContent(32, "✕");
        builder.CloseElement();
        builder.CloseElement();

        // Body
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "dbody");

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "dfield");
        builder.AddAttribute(38, "role", "radiogroup");
        builder.AddAttribute(39, "aria-labelledby", "mt-q-kind");
        builder.AddMarkupContent(40, "<span class=\"dlab\" id=\"mt-q-kind\"><span>Kind</span></span>");
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "dchips");
        // One chip per question kind, shown as a radio group. Clicking a chip goes through
        // SetKind, which also adjusts the options.
        foreach (var k in new[] { MeetingQuestionKind.BestAnswer, MeetingQuestionKind.TrueFalse, MeetingQuestionKind.Estimate })
        {
            var on = _kind == k;
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "type", "button");
            builder.AddAttribute(45, "class", "dchip");
            builder.AddAttribute(46, "role", "radio");
            builder.AddAttribute(47, "aria-checked", on ? "true" : "false");
            builder.AddAttribute(48, "data-on", on ? "1" : "0");
            // The foreach variable is fresh on each iteration, so each chip's lambda captures its
            // own kind.
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetKind(k)));
            builder.AddContent(50, MeetingsCentreRules.QuestionKindWord(k));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(52, "label");
        builder.AddAttribute(53, "class", "dfield");
        // The attribute is "1" only when _bad names this field. A null value removes the attribute
        // entirely.
        builder.AddAttribute(54, "data-bad", _bad == "text" ? "1" : null);
        builder.AddMarkupContent(55, "<span class=\"dlab\"><span>The question</span></span>");
        builder.OpenElement(56, "textarea");
        builder.AddAttribute(57, "maxlength", "500");
        builder.AddAttribute(58, "rows", "3");
        builder.AddAttribute(59, "value", _text);
        // An EventCallback bound to this component re-renders it after the handler runs. That
        // keeps the grammar checker and the unsaved-edit snapshot current on each keystroke.
        builder.AddAttribute(60, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _text = e.Value?.ToString() ?? string.Empty));
        builder.CloseElement();
        builder.OpenComponent<DsGrammar>(62);
        builder.AddComponentParameter(63, "Value", _text);
        builder.AddComponentParameter(64, "Label", "The question");
        builder.CloseComponent();
        builder.CloseElement();

        // Estimate shows a number box instead of options. _options is kept in memory, so switching
        // back brings the typed options back.
        if (_kind == MeetingQuestionKind.Estimate)
        {
            builder.OpenElement(65, "label");
            builder.AddAttribute(66, "class", "dfield");
            builder.AddAttribute(67, "data-bad", _bad == "number" ? "1" : null);
            builder.AddMarkupContent(68, "<span class=\"dlab\"><span>The right number</span><span>Closest answer wins</span></span>");
            builder.OpenElement(69, "input");
            builder.AddAttribute(70, "type", "number");
            builder.AddAttribute(71, "step", "any");
            builder.AddAttribute(72, "value", _number);
            builder.AddAttribute(73, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _number = e.Value?.ToString()));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "dfield");
            builder.AddAttribute(76, "role", "group");
            builder.AddAttribute(77, "aria-labelledby", "mt-q-opts");
            builder.AddAttribute(78, "data-bad", _bad == "options" ? "1" : null);
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "dlab");
            builder.AddAttribute(81, "id", "mt-q-opts");
            builder.AddMarkupContent(82, "<span>Options</span>");
            builder.OpenElement(83, "span");
            // Polls have no right answer, so the hint changes and the radios below are not
            // rendered.
            builder.AddContent(84, Kind == MeetingItemKind.Poll ? "No right answer in a poll" : "Mark the right one");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(86, "ol");
            builder.AddAttribute(87, "class", "mt-optedit");
            for (var i = 0; i < _options.Count; i++)
            {
                // The copy is needed because every lambda would otherwise share the loop variable
                // i. That variable ends equal to _options.Count, for example 4, so _options[i] in
                // a handler would throw.
                var at = i;
                builder.OpenElement(88, "li");
                if (Kind != MeetingItemKind.Poll)
                {
                    builder.OpenElement(89, "input");
                    builder.AddAttribute(90, "type", "radio");
                    builder.AddAttribute(91, "name", "mt-right");
                    builder.AddAttribute(92, "title", "The right answer");
                    builder.AddAttribute(93, "aria-label", "Option " + MeetingsCentreRules.Letter(at) + " is right");
                    builder.AddAttribute(94, "checked", _right == at);
                    // Selecting a radio stores its index as the right answer.
                    builder.AddAttribute(95, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => _right = at));
                    builder.CloseElement();
                }
                builder.OpenElement(96, "span");
                builder.AddAttribute(97, "class", "mt-opt-l");
                builder.AddContent(98, MeetingsCentreRules.Letter(at));
                builder.CloseElement();
                builder.OpenElement(100, "input");
                builder.AddAttribute(101, "maxlength", "200");
                builder.AddAttribute(102, "autocomplete", "off");
                builder.AddAttribute(103, "aria-label", "Option " + MeetingsCentreRules.Letter(at));
                builder.AddAttribute(104, "value", _options[at]);
                // True/False option texts are fixed by SetKind and cannot be edited.
                builder.AddAttribute(105, "disabled", _kind == MeetingQuestionKind.TrueFalse);
                builder.AddAttribute(106, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _options[at] = e.Value?.ToString() ?? string.Empty));
                builder.CloseElement();
                // The remove button appears only for BestAnswer with more than two options, so the
                // UI never drops below two.
                if (_kind == MeetingQuestionKind.BestAnswer && _options.Count > 2)
                {
                    builder.OpenElement(107, "button");
                    builder.AddAttribute(108, "type", "button");
                    builder.AddAttribute(109, "class", "pctl");
                    builder.AddAttribute(110, "title", "Remove");
                    builder.AddAttribute(111, "aria-label", "Remove this option");
                    builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveOption(at)));
                    builder.AddMarkupContent(113, "✕");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // Adding options is limited to BestAnswer and to at most six options.
            if (_kind == MeetingQuestionKind.BestAnswer && _options.Count < 6)
            {
                builder.OpenComponent<DsButtonControl>(114);
                builder.AddComponentParameter(115, "Label", "Another option");
                // The appended blank option fails the check in SaveAsync until it is filled in or
                // removed.
                builder.AddComponentParameter(116, "OnClick", EventCallback.Factory.Create(this, () => _options.Add(string.Empty)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        builder.OpenElement(117, "div");
        builder.AddAttribute(118, "class", "mt-drow");
        builder.OpenElement(119, "label");
        builder.AddAttribute(120, "class", "dfield");
        builder.AddMarkupContent(121, "<span class=\"dlab\"><span>Seconds</span></span>");
        builder.OpenElement(122, "input");
        builder.AddAttribute(123, "type", "number");
        builder.AddAttribute(124, "min", "5");
        builder.AddAttribute(125, "max", "300");
        builder.AddAttribute(126, "value", _seconds);
        builder.AddAttribute(127, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => _seconds = int.TryParse(e.Value?.ToString(), out var s) ? s : DefaultSeconds));
        builder.CloseElement();
        builder.CloseElement();
        // Polls award no points, so the points field is hidden for them.
        if (Kind != MeetingItemKind.Poll)
        {
            builder.OpenElement(128, "label");
            builder.AddAttribute(129, "class", "dfield");
            builder.AddMarkupContent(130, "<span class=\"dlab\"><span>Points</span></span>");
            builder.OpenElement(131, "input");
            builder.AddAttribute(132, "type", "number");
            builder.AddAttribute(133, "min", "0");
            builder.AddAttribute(134, "max", "100000");
            builder.AddAttribute(135, "step", "100");
            builder.AddAttribute(136, "value", _points);
            builder.AddAttribute(137, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => _points = int.TryParse(e.Value?.ToString(), out var p) ? p : DefaultPoints));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(139, "<div class=\"dgroup\"><span>Where it comes from</span><span>Shown with the answer, and in the refresher list afterwards</span></div>");
        builder.OpenElement(140, "div");
        builder.AddAttribute(141, "class", "mt-drow");
        builder.OpenElement(142, "label");
        builder.AddAttribute(143, "class", "dfield");
        builder.AddMarkupContent(144, "<span class=\"dlab\"><span>Source</span><span>A policy, a manual, a form</span></span>");
        builder.OpenElement(145, "input");
        builder.AddAttribute(146, "maxlength", "200");
        builder.AddAttribute(147, "autocomplete", "off");
        builder.AddAttribute(148, "placeholder", "Medication policy, 4.2");
        builder.AddAttribute(149, "value", _source);
        builder.AddAttribute(150, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _source = e.Value?.ToString()));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(152, "label");
        builder.AddAttribute(153, "class", "dfield");
        builder.AddMarkupContent(154, "<span class=\"dlab\"><span>Topic</span></span>");
        builder.OpenElement(155, "input");
        builder.AddAttribute(156, "maxlength", "60");
        builder.AddAttribute(157, "autocomplete", "off");
        builder.AddAttribute(158, "placeholder", "Health and safety");
        builder.AddAttribute(159, "value", _topic);
        builder.AddAttribute(160, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _topic = e.Value?.ToString()));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(162, "label");
        builder.AddAttribute(163, "class", "dfield");
        builder.AddMarkupContent(164, "<span class=\"dlab\"><span>Why that is the answer</span></span>");
        builder.OpenElement(165, "textarea");
        builder.AddAttribute(166, "maxlength", "1000");
        builder.AddAttribute(167, "rows", "3");
        builder.AddAttribute(168, "value", _explanation);
        builder.AddAttribute(169, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _explanation = e.Value?.ToString()));
        builder.CloseElement();
        builder.OpenComponent<DsGrammar>(171);
        builder.AddComponentParameter(172, "Value", _explanation);
        builder.AddComponentParameter(173, "Label", "The explanation");
        builder.CloseComponent();
        builder.CloseElement();

        // Shown only for a question asked at least once. For example, TimesAsked 3 with
        // LastRightPercent 40 renders "Asked 3 times; 40% got it right last time."
        if (Question is { TimesAsked: > 0 } asked)
        {
            builder.OpenElement(174, "span");
            builder.AddAttribute(175, "class", "dhint");
            builder.AddContent(176, "Asked ");
            builder.AddContent(177, asked.TimesAsked);
            builder.AddContent(178, " ");
            builder.AddContent(179, asked.TimesAsked == 1 ? "time" : "times");
            builder.AddContent(180, asked.LastRightPercent is int pct ? $"; {pct}% got it right last time" : "");
            builder.AddContent(181, ".");
            builder.CloseElement();
        }

        // Shows the save or delete failure message, or the options message from SaveAsync.
        if (_problem is { } problem)
        {
            builder.OpenComponent<DsStateInlineError>(182);
            builder.AddComponentParameter(183, "Title", "Not saved");
            builder.AddComponentParameter(184, "Message", problem);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Footer
        builder.OpenElement(186, "div");
        builder.AddAttribute(187, "class", "dfoot");
        builder.OpenElement(188, "div");
        builder.AddAttribute(189, "class", "dfoot-row");
        // Delete only sets _deleting, which opens the confirm dialog. The actual delete waits for
        // OnConfirm.
        if (Delete is not null)
        {
            builder.OpenComponent<DsButtonControl>(190);
            builder.AddComponentParameter(191, "Label", "Delete");
            builder.AddComponentParameter(192, "OnClick", EventCallback.Factory.Create(this, () => _deleting = true));
            builder.CloseComponent();
            builder.AddMarkupContent(193, "<span class=\"mt-sp\"></span>");
        }
        builder.OpenComponent<DsButtonControl>(194);
        builder.AddComponentParameter(195, "Label", "Cancel");
        builder.AddComponentParameter(196, "OnClick", EventCallback.Factory.Create(this, CloseAsync));
        builder.CloseComponent();
        builder.OpenComponent<DsButtonPrimary>(198);
        builder.AddComponentParameter(199, "Label", Question is null ? "Add the question" : "Save");
        // Busy and disabled together keep the button from starting a second save while one is
        // awaited.
        builder.AddComponentParameter(200, "Busy", _busy);
        builder.AddComponentParameter(201, "Disabled", _busy);
        builder.AddComponentParameter(202, "OnClick", EventCallback.Factory.Create(this, SaveAsync));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // The confirm dialog is always rendered, and its visibility follows _deleting through
        // Open.
        builder.OpenComponent<DsConfirm>(204);
        builder.AddComponentParameter(205, "Open", _deleting);
        builder.AddComponentParameter(206, "Title", "Delete this question?");
        builder.AddComponentParameter(207, "ConfirmLabel", "Delete");
        builder.AddComponentParameter(208, "Danger", true);
        builder.AddComponentParameter(209, "Body", "It goes from this list only; a copy in a bank stays.");
        builder.AddComponentParameter(210, "OnConfirm", EventCallback.Factory.Create(this, DeleteAsync));
        builder.AddComponentParameter(211, "OnCancel", EventCallback.Factory.Create(this, () => _deleting = false));
        builder.CloseComponent();
    }

    private string Snapshot() => string.Join("\u0001", _kind, _text, string.Join("|", _options), _right, _number, _seconds, _points, _source, _topic, _explanation);

    /// <summary>
    /// The registry receives a function rather than a value. The function gives the label while the
    /// fields differ from the loaded snapshot and no save is running, and null otherwise.
    /// </summary>
    protected override void OnInitialized()
        => _tracked = Editors.Track(
            () => Snapshot() != _loaded && !_busy
                ? "Write a meeting question"
                : null,
            Lifetime?.Closed ?? default);

    /// <summary>
    /// Releases the registration so a disposed drawer no longer counts as an open editor.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    protected override void OnParametersSet()
    {
        // The parent renders again while the drawer is open and passes the same question each
        // time, so the fields are read only on the first set or for a different question.
        if (_loaded != null && ReferenceEquals(_for, Question)) return;
        // Recorded before loading, so the next identical Question reference skips the reload.
        _for = Question;
        if (Question is { } q)
        {
            _kind = q.Kind;
            _text = q.Text;
            // The spread makes a new list, so edits never touch the DTO's list. A question with no
            // options, such as an Estimate, gets four blank boxes for a later switch to
            // BestAnswer.
            _options = q.Options.Count > 0 ? [.. q.Options] : ["", "", "", ""];
            _right = q.RightIndex;
            // Formatted with up to two decimals in invariant culture. For example, 7 becomes "7"
            // and 12.345 becomes "12.35".
            _number = q.RightNumber?.ToString("0.##", CultureInfo.InvariantCulture);
            _seconds = q.Seconds;
            _points = q.Points;
            _source = q.Source;
            _topic = q.Topic;
            _explanation = q.Explanation;
        }
        else
        {
            // For a new question only seconds and points come from parameters. Polls start at 0
            // points.
            _seconds = DefaultSeconds;
            _points = Kind == MeetingItemKind.Poll ? 0 : DefaultPoints;
        }
        // Taking the snapshot after every field is set makes the freshly loaded state count as
        // unchanged.
        _loaded = Snapshot();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Focusing the panel, which tabindex -1 makes focusable, lets Escape work at once.
            // Failures from JS interop, from a disconnected circuit or from the element not being
            // ready are ignored, since focus is not essential.
            try
            {
                await _panel.FocusAsync();
            }
            catch (Exception ex) when (ex is Microsoft.JSInterop.JSException or InvalidOperationException
                                       or Microsoft.JSInterop.JSDisconnectedException)
            {
            }
        }
    }

    /// <summary>
    /// Switches the question kind and reshapes the options to suit it.
    /// </summary>
    private void SetKind(MeetingQuestionKind k)
    {
        _kind = k;
        if (k == MeetingQuestionKind.TrueFalse)
        {
            // True/False replaces whatever was typed. A right index of 0 or 1 survives, and
            // anything higher is cleared. For example, 3 becomes null.
            _options = ["True", "False"];
            // Switching to BestAnswer with fewer than two options gives four blanks. Estimate
            // leaves the options alone.
            if (_right is > 1) _right = null;
        }
        else if (k == MeetingQuestionKind.BestAnswer && _options.Count < 2)
            _options = ["", "", "", ""];
    }

    /// <summary>
    /// Keeps _right pointing at the same option. For example, with options A–D and right = 2 (C),
    /// removing 0 makes right 1, still C. Removing 2 clears it.
    /// </summary>
    private void RemoveOption(int at)
    {
        _options.RemoveAt(at);
        if (_right == at) _right = null;
        else if (_right > at) _right -= 1;
    }

    /// <summary>
    /// Validates, builds the request, then awaits Save and OnChanged. Each failed check sets _bad
    /// or _problem and returns before Save is called.
    /// </summary>
    private async Task SaveAsync()
    {
        // Clears last attempt's highlight and message, so only the current failure shows.
        _bad = _problem = null;
        // Blank text only highlights the field, with no message.
        if (string.IsNullOrWhiteSpace(_text)) { _bad = "text"; return; }

        // Polls always send 0 points. Source, topic and explanation are trimmed, or sent as null
        // when blank.
        var req = new SaveMeetingQuestionRequest
        {
            Kind = _kind,
            Text = _text.Trim(),
            Seconds = _seconds,
            Points = Kind == MeetingItemKind.Poll ? 0 : _points,
            Source = Blank(_source),
            Topic = Blank(_topic),
            Explanation = Blank(_explanation),
        };

        if (_kind == MeetingQuestionKind.Estimate)
        {
            // Parses with NumberStyles.Any in invariant culture, so "1,250.5" gives 1250.5. A null
            // or empty _number fails and highlights the field.
            if (!decimal.TryParse(_number, NumberStyles.Any, CultureInfo.InvariantCulture, out var n))
            { _bad = "number"; return; }
            req.RightNumber = n;
        }
        else
        {
            // Options are trimmed first. Every trimmed option must be non-empty and there must be
            // at least two. For example, ["Yes", " ", "No"] fails on the blank.
            var opts = _options.Select(o => o.Trim()).ToList();
            if (opts.Count(o => o.Length > 0) < 2 || opts.Any(o => o.Length == 0))
            {
                _bad = "options"; _problem = "Every option needs words, and there must be at least two.";
                return;
            }
            // The trimmed list is what is sent, not the raw text.
            req.Options = opts;
            if (Kind != MeetingItemKind.Poll)
            {
                // Non-poll questions need a marked answer that indexes into the list. Polls send
                // no RightIndex.
                if (_right is null || _right >= opts.Count)
                { _bad = "options"; _problem = "Mark the right answer."; return; }
                req.RightIndex = _right;
            }
        }

        // Set before the await, so the busy button renders while Save runs and the editor registry
        // stops reporting unsaved edits.
        _busy = true;
        try
        {
            // Save is marked EditorRequired and is assumed to be set. An exception from Save or
            // OnChanged becomes the inline message, and finally clears _busy either way.
            await Save!(req);
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Closes the confirm dialog first so it hides whatever the outcome. A failure is shown in the
    /// drawer body.
    /// </summary>
    private async Task DeleteAsync()
    {
        _deleting = false;
        if (Delete is null) return;
        try
        {
            await Delete();
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    /// <summary>
    /// Turns blank or whitespace-only text into null, and trims anything else.
    /// </summary>
    private static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Every close path goes through here.
    /// </summary>
    private Task CloseAsync() => OnClose.InvokeAsync();

    /// <summary>
    /// Only Escape is handled, and other keys do nothing.
    /// </summary>
    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape") await CloseAsync();
    }
}
