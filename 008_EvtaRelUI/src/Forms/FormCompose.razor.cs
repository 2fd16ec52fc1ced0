/*
 * Renders the compose card for one act on a form and turns what the person enters into a
 * FormActInput passed to OnCommit. OnParametersSet rebuilds the card only when Act changes: it
 * works out the act's shape, clears every typed field, prefills actions or unassigned actions the
 * act starts with, and records a fingerprint of that starting state. BuildRenderTree then shows
 * only the parts that the act and shape call for, each part bound to the private fields. Ready
 * gates the commit button, and CommitAsync checks Ready again before invoking OnCommit. The editor
 * registry compares the current fingerprint against the opening one to tell whether the card holds
 * unsaved typing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Forms;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

/// <summary>
/// The compose card for an act on a form: a note, a person, and whatever
/// else the act asks for (who to send it back to, a linked form, a first
/// day back, a higher level, actions to hand out or write).
/// </summary>
public class FormCompose : ComponentBase, IDisposable
{
    /// <summary>
    /// Defaults to an empty record, so the level and action lookups below can run before the parent
    /// sets it.
    /// </summary>
    [Parameter, EditorRequired] public FormRecordDto Record { get; set; } = new();

    /// <summary>The act being composed. Null shows an empty card.</summary>
    [Parameter] public ThreadAct? Act { get; set; }

    /// <summary>
    /// While true, both buttons are disabled and the commit button reads "Working…".
    /// </summary>
    [Parameter] public bool Busy { get; set; }
    /// <summary>
    /// Shown as an alert above the buttons when it is not empty.
    /// </summary>
    [Parameter] public string? Failure { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }
    [Parameter] public EventCallback<FormActInput> OnCommit { get; set; }

    /// <summary>
    /// Told in OnInitialized how to name this card while it holds unsaved typing.
    /// </summary>
    [Inject] EditorRegistry Editors { get; set; } = null!;
    /// <summary>
    /// Its Closed value goes to the editor registry along with the naming function; without a
    /// cascaded lifetime the default value goes instead.
    /// </summary>
    [CascadingParameter] public EvtaRel.UI.Services.WindowLifetime? Lifetime { get; set; }

    string _note = "";
    /// <summary>
    /// Default is the form's author, which is what gets committed when only one send-back stage
    /// exists and no picker is shown.
    /// </summary>
    string _target = "_author";
    int? _person;
    string? _personName;
    string _typeKey = "";
    /// <summary>
    /// Kept actions are mapped to requests at commit; the list is rebuilt each time the act
    /// changes.
    /// </summary>
    List<ComposedAction> _actions = new();
    DateTime? _due;
    /// <summary>
    /// Set by FormEndEarlyPart; any non-null value blocks Ready for ending leave early.
    /// </summary>
    string? _endProblem;
    bool _must;
    /// <summary>
    /// Empty means keep the current level; CommitAsync sends it as null.
    /// </summary>
    string _raise = "";
    /// <summary>
    /// Unassigned actions from the current round, each given a person in the GiveOut picker.
    /// </summary>
    List<GivenAction> _given = new();

    /// <summary>
    /// Null only when Act is null, in which case the card renders as an empty region.
    /// </summary>
    FormActShape? _shape;
    /// <summary>
    /// Set on the first commit attempt so a missing required note is flagged only after that.
    /// </summary>
    bool _tried;
    /// <summary>
    /// The act the fields were last reset for; OnParametersSet skips the reset when it matches, so
    /// parent re-renders keep the typing.
    /// </summary>
    ThreadAct? _openedFor;
    /// <summary>
    /// Fingerprint of the freshly reset fields, compared with Typing() to detect unsaved changes.
    /// </summary>
    string _openedAs = "";
    IDisposable? _tracked;

    /// <summary>
    /// The form's level field, or null when the form has no levels.
    /// </summary>
    FormFieldDef? Scale => Record.Body.Levels is { } l ? Record.Body.Field(l.Field) : null;

    /// <summary>The level the form is at now, null when it has no answer.</summary>
    string? CurrentKey => Record.Body.Levels is { } l
        && Record.Answers.TryGetValue(l.Field, out var v) ? v.Keys.FirstOrDefault() : null;

    /// <summary>
    /// Falls back to "as it is" when there is no current level or its key is not on the scale.
    /// </summary>
    string CurrentName => Scale?.ScaleLevels.FirstOrDefault(l => l.Key == CurrentKey)?.Name ?? "as it is";

    /// <summary>
    /// Levels after the current one, skipping those marked Off; for example with Low, Medium, High
    /// and Medium set, LevelIndex gives 1 and only High is left. Empty when the form has no scale
    /// or no current level.
    /// </summary>
    IReadOnlyList<FormLevelDef> Higher => Scale is { } f && CurrentKey is { } k
        ? [.. f.ScaleLevels.Skip(FormRules.LevelIndex(f, k) + 1).Where(l => !l.Off)]
        : [];

    /// <summary>
    /// Whether the act can be committed. A person is asked for only when the
    /// act asks for one, and every kept action needs something written.
    /// </summary>
    bool Ready => _shape is { } s
        && (!s.NoteRequired || !string.IsNullOrWhiteSpace(_note))
        && (!s.PersonRequired || _person.HasValue)
        && (Act != ThreadAct.RaiseLinked || _typeKey.Length > 0)
        && (Act != ThreadAct.EndLeaveEarly || _due is not null && _endProblem is null)
        && _actions.Where(a => a.Included).All(a => a.What.Trim().Length > 0)
        && (Act != ThreadAct.SendBackWithActions || _actions.Any(a => a.Included))
        && (Act is not (ThreadAct.AddAction or ThreadAct.MoreActions)
            || _actions.Where(a => a.Included).All(a => a.AssigneeId is not null))
        && (Act != ThreadAct.GiveOut || _given.All(g => g.Id > 0 && g.To is not null))
        && (Act != ThreadAct.MoreActions || _actions.Any(a => a.Included));

    /// <summary>Whether any step of the form loops back.</summary>
    bool Loop => Record.Body.Steps.Any(s => s.Decisions.Contains(FormDecision.ConfigLoop));

    /// <summary>The fingerprint of everything a person typed here.</summary>
    string Typing() => FormFingerprint.Of(new
    {
        _note, _person, _target, _typeKey, _due, _must, _raise,
        Actions = _actions.Select(a => new { a.Included, a.What, a.AssigneeId, a.Due, a.Must }).ToList(),
        Given = _given.Select(g => new { g.Id, g.To }).ToList(),
    });

    /// <summary>
    /// Matches the acts that OnParametersSet fills _actions for; Approve shows actions only on a
    /// form whose steps never loop.
    /// </summary>
    bool ShowsActions(ThreadAct a) =>
        a is ThreadAct.SendBackWithActions or ThreadAct.AddAction or ThreadAct.MoreActions
        || a == ThreadAct.Approve && !Loop;

    /// <summary>
    /// Each part writes fixed sequence numbers in its own range (the header 4 to 6, parts 7 to 198,
    /// failure 199 to 203, buttons 204 to 220), so the diff stays stable whichever parts appear; a
    /// new part needs an unused range.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "fm-compose");
        b.AddAttribute(2, "role", "region");
        // Null when no act is set, which leaves the aria-label off.
        b.AddAttribute(3, "aria-label", _shape?.Title);
        if (Act is { } a && _shape is { } shape)
        {
            b.OpenElement(4, "span");
            b.AddAttribute(5, "class", "fm-compose-t");
            b.AddContent(6, shape.Title);
            b.CloseElement();

            // With one stage or none the picker is skipped and _target stays "_author".
            if (a == ThreadAct.SendBack && Record.SendBackTo.Count > 1) RenderSendBackTo(b);
            if (a == ThreadAct.RaiseLinked) RenderLinked(b);
            if (shape.PersonLabel is { } personLabel) RenderPerson(b, a, shape, personLabel);
            if (a == ThreadAct.AddAction) RenderAddAction(b);
            if (a == ThreadAct.EndLeaveEarly) RenderEndEarly(b);
            if (shape.NoteLabel.Length > 0) RenderNote(b, a, shape);
            // Hidden when nothing above the current level is open, so _raise stays empty.
            if (a == ThreadAct.Approve && Higher.Count > 0) RenderLevel(b);
            // Hidden when no unassigned action was found, which also makes the GiveOut check in
            // Ready pass on an empty list.
            if (a == ThreadAct.GiveOut && _given.Count > 0) RenderGiven(b);
            if (ShowsActions(a)) RenderActions(b, a);

            if (Failure is { Length: > 0 } failure)
            {
                b.OpenElement(199, "span");
                b.AddAttribute(200, "class", "fm-fh");
                b.AddAttribute(201, "data-bad", "1");
                b.AddAttribute(202, "role", "alert");
                b.AddContent(203, failure);
                b.CloseElement();
            }

            b.OpenElement(204, "span");
            b.AddAttribute(205, "class", "fm-compose-go");
            b.OpenElement(206, "button");
            b.AddAttribute(207, "type", "button");
            b.AddAttribute(208, "class", "fm-btn");
            b.AddAttribute(209, "disabled", Busy);
            b.AddAttribute(210, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            b.AddContent(211, "Cancel");
            b.CloseElement();
            b.AddMarkupContent(212, "\n");
            b.OpenElement(213, "button");
            b.AddAttribute(214, "type", "button");
            b.AddAttribute(215, "class", "fm-btn fm-btnp");
            // Null values leave these attributes off, so only the linked-form button carries
            // data-key and only dangerous acts carry data-danger.
            b.AddAttribute(216, "data-key", a == ThreadAct.RaiseLinked ? "save" : null);
            b.AddAttribute(217, "data-danger", shape.Danger ? "1" : null);
            // Ready is re-read at each render, so the button enables as soon as the last required
            // field is filled.
            b.AddAttribute(218, "disabled", Busy || !Ready);
            // CommitAsync repeats the Ready check, so a click that lands before a re-render still
            // commits nothing incomplete.
            b.AddAttribute(219, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CommitAsync));
            b.AddContent(220, Busy ? "Working…" : shape.Go);
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    }

    void RenderSendBackTo(RenderTreeBuilder b)
    {
        b.OpenElement(7, "label");
        b.AddAttribute(8, "class", "fm-compose-f");
        b.AddMarkupContent(9, "<span>To</span>\n");
        b.OpenElement(10, "select");
        b.AddAttribute(11, "class", "fm-in");
        // Two-way bind by hand: the value is formatted in, and the change binder writes the chosen
        // stage key back into _target.
        b.AddAttribute(12, "value", BindConverter.FormatValue(_target));
        b.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _target = v, _target));
        b.SetUpdatesAttributeName("value");
        foreach (var stage in Record.SendBackTo)
        {
            b.OpenElement(14, "option");
            b.AddAttribute(15, "value", stage.Key);
            // The author stage is labelled with the author's name rather than a stage name.
            b.AddContent(16, stage.Key == "_author" ? Record.Row.AuthorName + " · filed it" : stage.Name);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    }

    void RenderLinked(RenderTreeBuilder b)
    {
        b.OpenElement(17, "label");
        b.AddAttribute(18, "class", "fm-compose-f");
        b.AddMarkupContent(19, "<span>Which form</span>\n");
        b.OpenElement(20, "select");
        b.AddAttribute(21, "class", "fm-in");
        b.AddAttribute(22, "value", BindConverter.FormatValue(_typeKey));
        b.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _typeKey = v, _typeKey));
        b.SetUpdatesAttributeName("value");
        // The first option has an empty key, and Ready requires a non-empty _typeKey, so "Choose…"
        // cannot be committed.
        b.OpenElement(24, "option");
        b.AddAttribute(25, "value");
        b.AddMarkupContent(26, "Choose…");
        b.CloseElement();
        foreach (var type in Record.LinkableTypes)
        {
            b.OpenElement(27, "option");
            b.AddAttribute(28, "value", type.Key);
            b.AddContent(29, type.Name);
            // Types also listed in SuggestedLinks get a "suggested" mark; the first of them is
            // preselected by OnParametersSet.
            b.AddContent(30, Record.SuggestedLinks.Any(l => l.Key == type.Key) ? " · suggested" : "");
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(31, "\n");
        b.AddMarkupContent(32, "<span class=\"fm-k\">The answers the two forms share are carried over into the new one.</span>");
        b.CloseElement();
    }

    void RenderPerson(RenderTreeBuilder b, ThreadAct a, FormActShape shape, string label)
    {
        b.OpenElement(33, "div");
        b.AddAttribute(34, "class", "fm-compose-f");
        b.OpenElement(35, "span");
        b.AddContent(36, label);
        // The label says optional whenever the shape does not require a person; Ready then accepts
        // a null _person.
        b.AddContent(37, shape.PersonRequired ? "" : " · optional");
        b.CloseElement();
        b.AddMarkupContent(38, "\n");
        b.OpenComponent<FormPersonPick>(39);
        b.AddComponentParameter(40, "Id", _person);
        b.AddComponentParameter(41, "Name", _personName);
        b.AddComponentParameter(42, "Label", label);
        // Only handing on limits the picker to the record's positions; every other act passes
        // null.
        b.AddComponentParameter(43, "Positions", a == ThreadAct.HandOn ? (IReadOnlyList<int>?)Record.HandOnPositionIds : null);
        // Only asking passes the record id; other acts pass 0.
        b.AddComponentParameter(44, "AskOn", a == ThreadAct.Ask ? Record.Row.Id : 0);
        // The picker returns id and name together; only the id is committed, the name is kept for
        // display.
        b.AddComponentParameter(45, "Picked", EventCallback.Factory.Create<(int?, string)>(this, p =>
        {
            _person = p.Item1;
            _personName = p.Item2;
        }));
        b.CloseComponent();
        // The hint comes from FormsCentreRules and is shown only when that returns a note.
        if (a == ThreadAct.HandOn && FormsCentreRules.HandOnNote(Record) is { } handOnNote)
        {
            b.OpenElement(46, "span");
            b.AddAttribute(47, "class", "fm-k");
            b.AddContent(48, handOnNote);
            b.CloseElement();
        }
        b.CloseElement();
    }

    void RenderAddAction(RenderTreeBuilder b)
    {
        b.OpenElement(49, "div");
        b.AddAttribute(50, "class", "fm-compose-row");
        b.OpenElement(51, "label");
        b.AddAttribute(52, "class", "fm-compose-f");
        b.AddMarkupContent(53, "<span>Due · optional</span>");
        // RenderDueField takes 54 to 57, so the next number used here is 58.
        RenderDueField(b, 54);
        b.CloseElement();
        b.AddMarkupContent(58, "\n");
        b.OpenElement(59, "label");
        b.AddAttribute(60, "class", "fm-ack");
        b.OpenElement(61, "input");
        b.AddAttribute(62, "type", "checkbox");
        // Both this box and the due field write the card-level _due and _must fields, not an entry
        // in _actions.
        b.AddAttribute(63, "checked", BindConverter.FormatValue(_must));
        b.AddAttribute(64, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => _must = v, _must));
        b.SetUpdatesAttributeName("checked");
        b.CloseElement();
        b.AddMarkupContent(65, "<span>Must be done before the form closes</span>");
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>The date field bound to the due day, at four sequence numbers from <paramref name="seq"/>.</summary>
    void RenderDueField(RenderTreeBuilder b, int seq)
    {
        b.OpenComponent<DsDateField<DateTime?>>(seq);
        b.AddComponentParameter(seq + 1, "Class", "fm-in fm-date");
        b.AddComponentParameter(seq + 2, "Value", _due);
        // Writes _due on every change, which also drives whether FormEndEarlyPart is shown for
        // ending leave early.
        b.AddComponentParameter(seq + 3, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => { _due = v; }));
        b.CloseComponent();
    }

    void RenderEndEarly(RenderTreeBuilder b)
    {
        b.OpenElement(66, "label");
        b.AddAttribute(67, "class", "fm-compose-f");
        b.AddMarkupContent(68, "<span>First day back</span>");
        // Uses 69 to 72, leaving 73 onward for the part below.
        RenderDueField(b, 69);
        b.CloseElement();
        // The part appears only once a first day back is chosen; Ready requires that date and no
        // reported problem.
        if (_due.HasValue)
        {
            b.OpenComponent<FormEndEarlyPart>(73);
            b.AddComponentParameter(74, "RecordId", Record.Row.Id);
            b.AddComponentParameter(75, "Back", _due);
            b.AddComponentParameter(76, "Heading", Record.Row.IsMine ? "If your manager approves this" : "If this is approved");
            // The part reports a problem, or null when there is none, and Ready reads it to allow
            // or block the commit.
            b.AddComponentParameter(77, "ProblemChanged", EventCallback.Factory.Create<string>(this, p => { _endProblem = p; }));
            b.CloseComponent();
        }
    }

    void RenderNote(RenderTreeBuilder b, ThreadAct a, FormActShape shape)
    {
        b.OpenElement(78, "label");
        b.AddAttribute(79, "class", "fm-compose-f");
        // Flags the note only after a commit attempt and only when a required note is blank or
        // whitespace.
        b.AddAttribute(80, "data-bad", _tried && shape.NoteRequired && string.IsNullOrWhiteSpace(_note) ? "1" : "0");
        b.OpenElement(81, "span");
        b.AddContent(82, shape.NoteLabel);
        b.AddContent(83, shape.NoteRequired ? "" : " · optional");
        b.CloseElement();
        b.AddMarkupContent(84, "\n");
        b.OpenElement(85, "textarea");
        b.AddAttribute(86, "class", "fm-ta");
        b.AddAttribute(87, "data-size", "short");
        b.AddAttribute(88, "placeholder", shape.NotePlaceholder);
        // Adding an action caps the note at 300 characters, the same cap as each action's text;
        // for other acts the null value leaves maxlength off.
        b.AddAttribute(89, "maxlength", a == ThreadAct.AddAction ? 300 : (int?)null);
        b.AddAttribute(90, "value", BindConverter.FormatValue(_note));
        // Bound on input rather than change, so Ready and the grammar check follow each keystroke.
        b.AddAttribute(91, "oninput", EventCallback.Factory.CreateBinder(this, (string v) => _note = v, _note));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(92, "\n");
        // Gets the note text each render to check it as the person types.
        b.OpenComponent<DsGrammar>(93);
        b.AddComponentParameter(94, "Value", _note);
        b.AddComponentParameter(95, "Label", shape.NoteLabel);
        b.CloseComponent();
    }

    void RenderLevel(RenderTreeBuilder b)
    {
        b.OpenElement(96, "label");
        b.AddAttribute(97, "class", "fm-compose-f");
        b.AddMarkupContent(98, "<span>Level · optional</span>\n");
        b.OpenElement(99, "select");
        b.AddAttribute(100, "class", "fm-in");
        b.AddAttribute(101, "value", BindConverter.FormatValue(_raise));
        b.AddAttribute(102, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _raise = v, _raise));
        b.SetUpdatesAttributeName("value");
        // The empty value keeps the current level and is committed as null.
        b.OpenElement(103, "option");
        b.AddAttribute(104, "value");
        b.AddContent(105, "Keep it ");
        b.AddContent(106, CurrentName);
        b.CloseElement();
        foreach (var level in Higher)
        {
            b.OpenElement(107, "option");
            b.AddAttribute(108, "value", level.Key);
            b.AddContent(109, "Raise it to ");
            b.AddContent(110, level.Name);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(111, "\n");
        b.AddMarkupContent(112, "<span class=\"fm-k\">A level can be raised at review, never lowered below what the report set.</span>");
        b.CloseElement();
    }

    void RenderGiven(RenderTreeBuilder b)
    {
        b.OpenElement(113, "div");
        b.AddAttribute(114, "class", "fm-compose-acts");
        b.OpenElement(115, "span");
        b.AddAttribute(116, "class", "fm-compose-lab");
        b.AddContent(117, "Round ");
        // The round is cast to object so a null round is passed as content rather than picking a
        // string overload.
        b.AddContent(118, (object?)Record.Round);
        b.AddMarkupContent(119, " · from ");
        // Falls back to "sign-off" when the record names no one for the round.
        b.AddContent(120, Record.RoundBy ?? "sign-off");
        b.CloseElement();
        foreach (var given in _given)
        {
            b.OpenElement(121, "div");
            b.AddAttribute(122, "class", "fm-cact");
            b.AddAttribute(123, "data-on", "1");
            b.OpenElement(124, "span");
            b.AddAttribute(125, "class", "fm-cact-t");
            b.OpenElement(126, "b");
            b.AddContent(127, given.What);
            b.CloseElement();
            b.AddMarkupContent(128, "\n");
            b.OpenElement(129, "span");
            b.AddAttribute(130, "class", "fm-k");
            b.AddContent(131, given.Meta);
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(132, "\n");
            b.OpenElement(133, "span");
            b.AddAttribute(134, "class", "fm-cact-give");
            b.OpenComponent<FormPersonPick>(135);
            b.AddComponentParameter(136, "Id", given.To);
            b.AddComponentParameter(137, "Name", given.ToName);
            b.AddComponentParameter(138, "Label", "Give to: " + given.What);
            // Writes into this GivenAction object in place; the foreach gives each closure its own
            // row.
            b.AddComponentParameter(139, "Picked", EventCallback.Factory.Create<(int?, string)>(this, p =>
            {
                given.To = p.Item1;
                given.ToName = p.Item2;
            }));
            b.CloseComponent();
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    }

    void RenderActions(RenderTreeBuilder b, ThreadAct a)
    {
        // In a send-back the review assigns people later, so no picker is shown and SendBack has
        // already cleared any suggested assignee.
        var pickPerson = a != ThreadAct.SendBackWithActions;
        b.OpenElement(140, "div");
        b.AddAttribute(141, "class", "fm-compose-acts");
        if (a == ThreadAct.SendBackWithActions)
            b.AddMarkupContent(142, "<span class=\"fm-k\">The review gives each action to a person. Tick the ones that must be done before it closes.</span>");
        b.AddMarkupContent(143, "<span class=\"fm-compose-lab\">Actions</span>");
        foreach (var action in _actions)
        {
            b.OpenElement(144, "div");
            b.AddAttribute(145, "class", "fm-cact");
            b.AddAttribute(146, "data-on", action.Included ? "1" : "0");
            b.OpenElement(147, "button");
            b.AddAttribute(148, "type", "button");
            b.AddAttribute(149, "class", "fm-chk");
            b.AddAttribute(150, "role", "checkbox");
            b.AddAttribute(151, "aria-checked", action.Included ? "true" : "false");
            b.AddAttribute(152, "aria-label", "Keep " + action.What);
            // Each click flips whether the action is kept; only kept actions are checked by Ready
            // and sent at commit.
            b.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { action.Included = !action.Included; }));
            b.AddMarkupContent(154, "✓");
            b.CloseElement();
            // Editing shows inputs and otherwise a summary line; the Edit/Done button below
            // toggles between them.
            if (action.Editing)
            {
                b.OpenElement(155, "span");
                b.AddAttribute(156, "class", "fm-cact-edit");
                b.OpenElement(157, "input");
                b.AddAttribute(158, "class", "fm-in");
                b.AddAttribute(159, "aria-label", "What needs doing");
                b.AddAttribute(160, "maxlength", 300);
                b.AddAttribute(161, "value", BindConverter.FormatValue(action.What));
                // Bound on change, so a new text counts toward Ready only once the input loses
                // focus or is committed.
                b.AddAttribute(162, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => action.What = v, action.What));
                b.SetUpdatesAttributeName("value");
                b.CloseElement();
                b.AddMarkupContent(163, "\n");
                b.OpenComponent<DsDateField<DateTime?>>(164);
                b.AddComponentParameter(165, "Class", "fm-in fm-date");
                b.AddComponentParameter(166, "aria-label", "Due");
                b.AddComponentParameter(167, "Value", action.Due);
                b.AddComponentParameter(168, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => { action.Due = v; }));
                b.CloseComponent();
                // For AddAction and MoreActions Ready needs an assignee on every kept action, so
                // this picker must stay for those acts.
                if (pickPerson)
                {
                    b.OpenComponent<FormPersonPick>(169);
                    b.AddComponentParameter(170, "Id", action.AssigneeId);
                    b.AddComponentParameter(171, "Name", action.AssigneeName);
                    b.AddComponentParameter(172, "Label", "Who does it");
                    b.AddComponentParameter(173, "Picked", EventCallback.Factory.Create<(int?, string)>(this, p =>
                    {
                        action.AssigneeId = p.Item1;
                        action.AssigneeName = p.Item2;
                    }));
                    b.CloseComponent();
                }
                b.OpenElement(174, "label");
                b.AddAttribute(175, "class", "fm-ack");
                b.OpenElement(176, "input");
                b.AddAttribute(177, "type", "checkbox");
                b.AddAttribute(178, "checked", BindConverter.FormatValue(action.Must));
                b.AddAttribute(179, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => action.Must = v, action.Must));
                b.SetUpdatesAttributeName("checked");
                b.CloseElement();
                b.AddMarkupContent(180, "<span>Must be done before it closes</span>");
                b.CloseElement();
                b.CloseElement();
            }
            else
            {
                b.OpenElement(181, "span");
                b.AddAttribute(182, "class", "fm-cact-t");
                b.OpenElement(183, "b");
                // A blank action is labelled as new here, though Ready still blocks it while kept.
                b.AddContent(184, action.What.Length == 0 ? "A new action" : action.What);
                b.CloseElement();
                b.AddMarkupContent(185, "\n");
                b.OpenElement(186, "span");
                b.AddAttribute(187, "class", "fm-k");
                b.AddContent(188, Meta(action));
                b.CloseElement();
                b.CloseElement();
            }
            b.OpenElement(189, "button");
            b.AddAttribute(190, "type", "button");
            b.AddAttribute(191, "class", "fm-btn");
            b.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { action.Editing = !action.Editing; }));
            b.AddContent(193, action.Editing ? "Done" : "Edit");
            b.CloseElement();
            b.CloseElement();
        }
        b.OpenElement(194, "button");
        b.AddAttribute(195, "type", "button");
        b.AddAttribute(196, "class", "fm-btn fm-cact-add");
        b.AddAttribute(197, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAction));
        b.AddContent(198, "Add an action");
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// The registry gets a function rather than a value: it names the card only while an act is
    /// open and the fingerprint differs from the one taken at reset, and returns null otherwise.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(
            () => Act is { } a && _shape is { } shape && Typing() != _openedAs
                ? EditorRegistry.Name("Form", shape.Title)
                : null,
            Lifetime?.Closed ?? default);

    /// <summary>
    /// Ends the registration taken in OnInitialized; it is null if initialization never ran.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    protected override void OnParametersSet()
    {
        // Comparing with the last act keeps the typing when the parent re-renders with the same
        // act; a new act, or a switch to null, resets the card.
        if (Act == _openedFor) return;
        _openedFor = Act;
        _shape = Act is { } a ? FormActShape.Of(a) : null;

        // Someone ending their own leave is asked why they are coming back, in place of the
        // shape's note label.
        if (Act == ThreadAct.EndLeaveEarly && Record.Row.IsMine)
            _shape = _shape is { } s0 ? s0 with { NoteLabel = "Why you are coming back early" } : null;
        // On a looping form, approving uses the record's own approve word for both title and
        // button, and shows no action list.
        if (Act == ThreadAct.Approve && Loop)
            _shape = _shape is { } s1
                ? s1 with { Title = FormThreadWords.ApproveWord(Record), Go = FormThreadWords.ApproveWord(Record) }
                : null;

        _note = "";
        _person = null;
        _personName = null;
        _target = "_author";
        // Preselects the first suggested link, or leaves the choice empty when none is suggested.
        _typeKey = Record.SuggestedLinks.FirstOrDefault()?.Key ?? "";
        _due = null;
        _endProblem = null;
        _must = false;
        _raise = "";
        _tried = false;
        // Approve on a non-looping form starts from the suggested actions, send-back starts from
        // the same list with people cleared, and MoreActions starts with one must-do action open
        // for editing.
        _actions = Act == ThreadAct.Approve && !Loop ? PrefilledActions()
            : Act == ThreadAct.SendBackWithActions ? SendBack(Record.SuggestedActions)
            : Act == ThreadAct.MoreActions ? [new ComposedAction { Editing = true, Must = true }]
            : [];
        // Only actions from a round that have no assignee and are not done; for example two such
        // actions give two rows, each waiting for a person. The "No one yet" part is cut from the
        // meta, since the picker shows that.
        _given = Act == ThreadAct.GiveOut ? [.. Record.Actions
            .Where(a => a.Round is not null && a.AssigneeId is null && a.DoneAt is null)
            .Select(a => new GivenAction
            {
                Id = a.Id, What = a.What,
                Meta = FormThreadWords.ActionMeta(a).Replace(" · No one yet", ""),
            })] : [];
        // Must come after every field is reset, or the registry would treat the prefilled values
        // as typing.
        _openedAs = Typing();
    }

    /// <summary>
    /// Each suggestion becomes a composed action, given today's date from NzClock.
    /// </summary>
    List<ComposedAction> PrefilledActions() =>
        [.. Record.SuggestedActions.Select(s => ComposedAction.From(s, NzClock.Today))];

    List<ComposedAction> SendBack(IEnumerable<FormSuggestedActionDto> src) =>
        [.. src.Select(s => { var a = ComposedAction.From(s, NzClock.Today); a.AssigneeId = null; a.AssigneeName = null; return a; })];

    /// <summary>
    /// Joins only the parts that apply, for example "Suggested · nobody named · must be done before
    /// it closes" for a suggestion with no person, no due day and the must flag set.
    /// </summary>
    static string Meta(ComposedAction a) => string.Join(" · ",
        new[] { a.SuggestionKey is null ? null : "Suggested", a.AssigneeName ?? "nobody named",
            a.Due is { } d ? "due " + FormThreadWords.Day(d) : null,
            a.Must ? "must be done before it closes" : null }.Where(x => x is not null));

    /// <summary>A fresh action, already open for editing.</summary>
    void AddAction() => _actions.Add(new() { Editing = true });

    /// <summary>
    /// Marks the attempt first, so a blocked commit still flags a blank required note on the next
    /// render.
    /// </summary>
    async Task CommitAsync()
    {
        _tried = true;
        if (!Ready || Act is not { } a) return;
        // Sends the trimmed note, only kept actions as requests, null when the level is kept, and
        // a map from action id to person for each given action that has a person.
        await OnCommit.InvokeAsync(new(
            a, _note.Trim(), _person, _target, _typeKey,
            _actions.Where(x => x.Included).Select(x => x.ToRequest()).ToList(), _due, _must,
            _raise.Length == 0 ? null : _raise,
            _given.Where(g => g.To is not null).ToDictionary(g => g.Id, g => g.To!.Value)));
    }
}
