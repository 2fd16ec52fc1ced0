/*
 * Collects the input for one thread action on a form record in a phone-sized window and hands it
 * to the parent through OnCommit. OnParametersSet resets every field and works out the act's shape
 * (title, labels, which inputs are required) each time the Act parameter changes. Body then
 * renders only the parts that the act and shape call for. CommitAsync marks the form as tried, so
 * every part starts showing its errors, checks Ready, and builds a FormActInput from the fields. A
 * fingerprint of the fields, taken when the window opens, is compared with the live one so the
 * editor registry can name this window while it holds unsaved typing.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Forms;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>Fill in an open stage on a phone: the action and
/// the words that accompany it.</summary>
public class PfCompose : ComponentBase, IDisposable
{
    /// <summary>
    /// The record being acted on; its Body, SendBackTo, SuggestedActions, Actions and LinkableTypes
    /// are all read from here, and Row.IsMine changes several of the words shown.
    /// </summary>
    [Parameter, EditorRequired] public FormRecordDto Record { get; set; } = new();

    /// <summary>The answers the open form carries; when none are given, the
    /// record's own are read.</summary>
    [Parameter] public IReadOnlyDictionary<string, FormValue>? Answers { get; set; }

    /// <summary>A write is in flight: the window locks rather than let a second
    /// press through.</summary>
    [Parameter] public bool Busy { get; set; }

    /// <summary>A write that did not land, in the words there are.</summary>
    [Parameter] public string? Failure { get; set; }

    /// <summary>The act to fill in, or <c>null</c> while none is open.</summary>
    [Parameter] public ThreadAct? Act { get; set; }

    /// <summary>
    /// Bound to the Cancel button in Footer; it is disabled while Busy.
    /// </summary>
    [Parameter] public EventCallback OnCancel { get; set; }
    /// <summary>
    /// Receives the FormActInput built by CommitAsync, and only after Ready holds.
    /// </summary>
    [Parameter] public EventCallback<FormActInput> OnCommit { get; set; }

    /// <summary>
    /// True when any step of the form body lists the Loop decision; Approve pre-fills the suggested
    /// actions only when this is false.
    /// </summary>
    private bool Loop => Record.Body.Steps.Any(st => st.Decisions.Contains(FormDecision.Loop));

    /// <summary>Whether this review carries actions at all.</summary>
    private bool CarriesActions => Act is ThreadAct.SendBackWithActions or ThreadAct.Approve or ThreadAct.MoreActions
        || (Act == ThreadAct.Approve && !Loop);

    /// <summary>Whether each action must be named a person — the actions out of
    /// a looping round, which leave later rounds to wait on them.</summary>
    private bool MustName => Act is ThreadAct.Approve or ThreadAct.SendBackWithActions;

    /// <summary>Whether this review must carry an action at all.</summary>
    private bool NeedsAction => Act is ThreadAct.SendBackWithActions or ThreadAct.MoreActions;

    /// <summary>
    /// The field that the body's Levels points at, or null when the body has no levels; CurrentName
    /// and Higher read their levels from it.
    /// </summary>
    private FormFieldDef? Scale => Record.Body.Levels is { } l ? Record.Body.Field(l.Field) : null;

    /// <summary>The level the form says the person is at: its first answer,
    /// so a record a second leader already moved is shown where
    /// it stands rather than where it started.</summary>
    private string? CurrentKey
        => Record.Body.Levels is { } l
            && (Answers ?? Record.Answers).TryGetValue(l.Field, out var v)
            ? v.Keys.FirstOrDefault()
            : null;

    /// <summary>
    /// Falls back to "as it is" when there is no scale, no current key, or no level with that key,
    /// so the keep option always has a name.
    /// </summary>
    private string CurrentName
        => Scale?.ScaleLevels.FirstOrDefault(l => l.Key == CurrentKey)?.Name ?? "as it is";

    /// <summary>The levels above the current one, in order.</summary>
    private IReadOnlyList<FormLevelDef> Higher
        => Scale is not { } s || CurrentKey is not { } cur
            ? new List<FormLevelDef>()
            : s.ScaleLevels.Skip(FormRules.LevelIndex(s, cur) + 1).Where(l => !l.Off).ToList();

    /// <summary>
    /// The first option has an empty key meaning keep the current level, and CommitAsync sends that
    /// as a null raise; each higher level follows as "Raise it to …". With a current level named
    /// Mid and one level High above it, the options are "Keep it Mid" and "Raise it to High".
    /// </summary>
    private IReadOnlyList<FormOptionDef> LevelChoices
        => Higher.Select(l => new FormOptionDef(l.Key, $"Raise it to {l.Name}"))
            .Prepend(new FormOptionDef(string.Empty, $"Keep it {CurrentName}")).ToList();

    /// <summary>
    /// The "_author" target is labelled with the author's name from the row and the words "who
    /// filed it"; every other target uses its own name.
    /// </summary>
    private IReadOnlyList<FormOptionDef> Targets
        => Record.SendBackTo
            .Select(t => new FormOptionDef(
                t.Key, t.Key == "_author" ? $"{Record.Row.AuthorName}, who filed it" : t.Name))
            .ToList();

    /// <summary>
    /// A GUID in N format makes the id unique per instance, and every label id in this window is
    /// built from it with a suffix (-to, -type, -give-0, …), so several composers on one page do
    /// not share ids.
    /// </summary>
    private readonly string _titleId = $"pf-cmp-{Guid.NewGuid():N}";
    /// <summary>
    /// Captured from the heading as it renders and focused by OnAfterRenderAsync.
    /// </summary>
    private ElementReference _title;
    /// <summary>
    /// Worked out once per opening in OnParametersSet; while it is null, Body renders an empty
    /// section.
    /// </summary>
    private FormActShape? _shape;
    /// <summary>
    /// The Act the fields were last reset for; parent re-renders that keep the same Act (a change
    /// to Busy or Failure, say) leave the typing alone.
    /// </summary>
    private ThreadAct? _openedFor;

    private string _note = string.Empty;
    private int? _person;
    private string? _personName;
    /// <summary>
    /// "_author" is the starting target; OnParametersSet replaces it with the first target when the
    /// record offers targets but none of them is the author.
    /// </summary>
    private string _target = "_author";
    /// <summary>
    /// An empty string means keep the current level.
    /// </summary>
    private string _raise = string.Empty;
    private string _typeKey = string.Empty;
    /// <summary>
    /// Shared by two acts: it is the first day back for EndLeaveEarly and the due date for
    /// AddAction, and CommitAsync sends it only for those two.
    /// </summary>
    private DateTime? _due;
    /// <summary>
    /// Set by PfEndEarlyPart through ProblemChanged; while it is non-null, Ready is false for
    /// EndLeaveEarly.
    /// </summary>
    private string? _endProblem;
    private bool _must;
    /// <summary>
    /// False until the first press of the commit button; every error message and data-bad marker is
    /// gated on it, so a freshly opened window shows no errors.
    /// </summary>
    private bool _tried;
    /// <summary>
    /// Set on each opening and cleared by OnAfterRenderAsync after one focus attempt.
    /// </summary>
    private bool _focus;
    /// <summary>
    /// Passed to PfActions by reference; that component edits the items and raises Changed, and
    /// CommitAsync sends only the items marked Included.
    /// </summary>
    private List<ComposedAction> _actions = new();

    /// <summary>What the screen held when it was opened: anything that differs
    /// from it is typing that closing would lose.</summary>
    private string _openedAs = string.Empty;
    /// <summary>
    /// For GiveOut, the round's unassigned actions; each PfPersonPick writes To and ToName straight
    /// onto its item.
    /// </summary>
    private List<GivenAction> _given = new();

    /// <summary>
    /// The whole window renders inside PfScope, with Body as its child content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PfScope>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)Body);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each part sits in its own region, so every helper can number its sequences from 0 without
    /// clashing with the others. The parts appear in a fixed order: heading, target, link,
    /// give-out, person, note, back date, due date, level, actions, footer.
    /// </summary>
    private void Body(RenderTreeBuilder b)
    {
        b.OpenElement(0, "section");
        b.AddAttribute(1, "class", "pf-compose");
        b.AddAttribute(2, "aria-labelledby", _titleId);
        // Nothing but the empty section renders until both an act and its shape exist.
        if (Act is { } act && _shape is { } shape)
        {
            b.OpenRegion(3);
            Heading(b, act, shape);
            b.CloseRegion();
            // With only one target there is no choice to show, because OnParametersSet has already
            // put that target in _target.
            if (act == ThreadAct.SendBack && Record.SendBackTo.Count > 1)
            {
                b.OpenRegion(4);
                TargetPart(b);
                b.CloseRegion();
            }
            if (act == ThreadAct.RaiseLinked)
            {
                b.OpenRegion(5);
                LinkPart(b);
                b.CloseRegion();
            }
            if (act == ThreadAct.GiveOut && _given.Count > 0)
            {
                b.OpenRegion(6);
                GivePart(b);
                b.CloseRegion();
            }
            if (shape.PersonLabel is { } label)
            {
                b.OpenRegion(7);
                PersonPart(b, act, shape, label);
                b.CloseRegion();
            }
            if (shape.NoteLabel.Length > 0)
            {
                b.OpenRegion(8);
                NotePart(b, act, shape);
                b.CloseRegion();
            }
            if (act == ThreadAct.EndLeaveEarly)
            {
                b.OpenRegion(9);
                BackPart(b);
                b.CloseRegion();
            }
            if (act == ThreadAct.AddAction)
            {
                b.OpenRegion(10);
                DuePart(b);
                b.CloseRegion();
            }
            // The level choice is shown only for Approve, and only when a level above the current
            // one exists.
            if (act == ThreadAct.Approve && Higher.Count > 0)
            {
                b.OpenRegion(11);
                LevelPart(b);
                b.CloseRegion();
            }
            if (CarriesActions)
            {
                b.OpenRegion(12);
                ActionsPart(b, act);
                b.CloseRegion();
            }
            b.OpenRegion(13);
            Footer(b, act, shape);
            b.CloseRegion();
        }
        b.CloseElement();
    }

    /// <summary>
    /// The heading carries tabindex -1 so it can take focus from code without joining the tab
    /// order.
    /// </summary>
    private void Heading(RenderTreeBuilder b, ThreadAct act, FormActShape shape)
    {
        b.OpenElement(0, "h2");
        b.AddAttribute(1, "class", "pf-page-title");
        b.AddAttribute(2, "id", _titleId);
        b.AddAttribute(3, "tabindex", "-1");
        // The reference is refreshed on every render, so OnAfterRenderAsync always focuses the
        // element that is currently shown.
        b.AddElementReferenceCapture(4, r => _title = r);
        b.AddContent(5, shape.Title);
        b.CloseElement();
        if (act == ThreadAct.Discard)
        {
            b.OpenElement(6, "p");
            b.AddAttribute(7, "class", "pf-help");
            b.AddContent(8, "Discard this draft? It is deleted, with every answer in it, and cannot be brought back.");
            b.CloseElement();
        }
    }

    /// <summary>
    /// A single-choice list of the send-back targets; picking one writes its key into _target.
    /// </summary>
    private void TargetPart(RenderTreeBuilder b)
    {
        var labelId = _titleId + "-to";
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-q");
        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "pf-label");
        b.AddAttribute(4, "id", labelId);
        b.AddContent(5, "Send it back to");
        b.CloseElement();
        b.AddMarkupContent(6, "\n");
        b.OpenComponent<PfChoices>(7);
        b.AddComponentParameter(8, "Options", Targets);
        b.AddComponentParameter(9, "Selected", new[] { _target });
        b.AddComponentParameter(10, "Single", true);
        b.AddComponentParameter(11, "Label", "Send it back to");
        b.AddComponentParameter(12, "LabelledBy", labelId);
        b.AddComponentParameter(13, "Disabled", Busy);
        b.AddComponentParameter(14, "OnToggle", EventCallback.Factory.Create<string>(this, k => _target = k));
        b.CloseComponent();
        b.CloseElement();
    }

    /// <summary>
    /// The choice is marked bad only after a commit has been tried with no form type chosen. When
    /// the record has no linkable types, a note replaces the list.
    /// </summary>
    private void LinkPart(RenderTreeBuilder b)
    {
        var bad = _tried && _typeKey.Length == 0;
        var labelId = _titleId + "-type";
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-q");
        b.AddAttribute(2, "data-bad", bad ? "1" : null);
        b.OpenElement(3, "span");
        b.AddAttribute(4, "class", "pf-label");
        b.AddAttribute(5, "id", labelId);
        b.AddContent(6, "Which form");
        b.CloseElement();
        if (Record.LinkableTypes.Count == 0)
        {
            b.AddMarkupContent(7, "<p class=\"pf-note\">No other form can be raised from this one.</p>");
        }
        else
        {
            b.OpenComponent<PfChoices>(8);
            b.AddComponentParameter(9, "Options", PfRules.LinkChoices(Record));
            b.AddComponentParameter(10, "Notes", PfRules.LinkNotes(Record));
            b.AddComponentParameter(11, "Single", true);
            // With no key chosen, an empty array is passed so that no option shows as selected.
            b.AddComponentParameter(12, "Selected", _typeKey.Length == 0 ? Array.Empty<string>() : new[] { _typeKey });
            b.AddComponentParameter(13, "Label", "Which form");
            b.AddComponentParameter(14, "LabelledBy", labelId);
            b.AddComponentParameter(15, "Invalid", bad);
            b.AddComponentParameter(16, "Disabled", Busy);
            b.AddComponentParameter(17, "OnToggle", EventCallback.Factory.Create<string>(this, k => _typeKey = k));
            b.CloseComponent();
            b.AddMarkupContent(18, "\n");
            b.OpenElement(19, "span");
            b.AddAttribute(20, "class", "pf-help");
            b.AddContent(21, "The answers the two forms share are carried over into the new one.");
            b.CloseElement();
            // Shown only when the record was not filed by the viewer, because the new form is
            // filed in the viewer's name.
            if (!Record.Row.IsMine)
            {
                b.OpenElement(22, "span");
                b.AddAttribute(23, "class", "pf-help");
                b.AddContent(24, "You start it as its author: it is filed in your name, not the name of the person who filed this one.");
                b.CloseElement();
            }
        }
        if (bad)
            b.AddMarkupContent(25, "<span class=\"pf-bad\">Choose the form to start.</span>");
        b.CloseElement();
    }

    /// <summary>
    /// One row per unassigned action, each with its own person pick that cannot be cleared. The
    /// label ids carry the row index, so each pick is labelled by its own row.
    /// </summary>
    private void GivePart(RenderTreeBuilder b)
    {
        var groupId = _titleId + "-give";
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-q");
        b.AddAttribute(2, "role", "group");
        b.AddAttribute(3, "aria-labelledby", groupId);
        b.OpenElement(4, "span");
        b.AddAttribute(5, "class", "pf-label");
        b.AddAttribute(6, "id", groupId);
        // A round with no RoundBy is shown as coming from "sign-off".
        b.AddContent(7, $"Round {Record.Round} · from {Record.RoundBy ?? "sign-off"}");
        b.CloseElement();
        b.AddMarkupContent(8, "\n");
        b.OpenElement(9, "div");
        b.AddAttribute(10, "class", "pf-acts");
        for (var j = 0; j < _given.Count; j++)
        {
            // Taking the item into a local inside the loop means each Picked callback captures its
            // own item, so a pick writes to the right action.
            var given = _given[j];
            var labelId = $"{_titleId}-give-{j}";
            b.OpenElement(11, "div");
            b.AddAttribute(12, "class", "pf-act");
            b.OpenElement(13, "span");
            b.AddAttribute(14, "class", "pf-choice-words");
            b.OpenElement(15, "span");
            b.AddAttribute(16, "class", "pf-choice-label");
            b.AddContent(17, given.What);
            b.CloseElement();
            if (given.Meta.Length > 0)
            {
                b.OpenElement(18, "span");
                b.AddAttribute(19, "class", "pf-choice-note");
                b.AddContent(20, given.Meta);
                b.CloseElement();
            }
            b.CloseElement();
            b.AddMarkupContent(21, "\n");
            b.OpenElement(22, "span");
            b.AddAttribute(23, "class", "pf-label");
            b.AddAttribute(24, "id", labelId);
            b.AddContent(25, "Give it to");
            b.CloseElement();
            b.AddMarkupContent(26, "\n");
            b.OpenComponent<PfPersonPick>(27);
            b.AddComponentParameter(28, "Id", given.To);
            b.AddComponentParameter(29, "Name", given.ToName);
            b.AddComponentParameter(30, "Label", "Give to: " + given.What);
            b.AddComponentParameter(31, "LabelledBy", labelId);
            b.AddComponentParameter(32, "Clearable", false);
            b.AddComponentParameter(33, "Disabled", Busy);
            b.AddComponentParameter(34, "Picked", EventCallback.Factory.Create<(int?, string?)>(this, p =>
            {
                given.To = p.Item1;
                given.ToName = p.Item2;
            }));
            b.CloseComponent();
            b.CloseElement();
        }
        b.CloseElement();
        // One message for the whole group, from PfRules.GivenProblem, shown only after a commit
        // has been tried.
        if (_tried && PfRules.GivenProblem(_given) is { } problem)
        {
            b.OpenElement(35, "span");
            b.AddAttribute(36, "class", "pf-bad");
            b.AddContent(37, problem);
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// The pick can be cleared only when the person is optional. It is limited to the record's
    /// hand-on positions only for HandOn, and it gets the record id through AskOn only for Ask;
    /// other acts pass 0.
    /// </summary>
    private void PersonPart(RenderTreeBuilder b, ThreadAct act, FormActShape shape, string label)
    {
        var labelId = _titleId + "-who";
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-q");
        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "pf-label");
        b.AddAttribute(4, "id", labelId);
        b.AddContent(5, label);
        b.AddContent(6, shape.PersonRequired ? "" : " (optional)");
        b.CloseElement();
        b.AddMarkupContent(7, "\n");
        b.OpenComponent<PfPersonPick>(8);
        b.AddComponentParameter(9, "Id", _person);
        b.AddComponentParameter(10, "Name", _personName);
        b.AddComponentParameter(11, "Label", label);
        b.AddComponentParameter(12, "LabelledBy", labelId);
        b.AddComponentParameter(13, "Clearable", !shape.PersonRequired);
        b.AddComponentParameter(14, "Positions", act == ThreadAct.HandOn ? Record.HandOnPositionIds : null);
        b.AddComponentParameter(15, "AskOn", act == ThreadAct.Ask ? Record.Row.Id : 0);
        b.AddComponentParameter(16, "Disabled", Busy);
        b.AddComponentParameter(17, "Picked", EventCallback.Factory.Create<(int?, string?)>(this, p =>
        {
            _person = p.Item1;
            _personName = p.Item2;
        }));
        b.CloseComponent();
        // Under the pick, HandOn shows the note from FormsCentreRules.HandOnNote when it returns
        // one.
        if (act == ThreadAct.HandOn && FormsCentreRules.HandOnNote(Record) is { } note)
        {
            b.OpenElement(18, "p");
            b.AddAttribute(19, "class", "pf-note");
            b.AddContent(20, note);
            b.CloseElement();
        }
        // The message uses the lowercased button word: a Go of "Hand on" gives "Choose a person to
        // hand on."
        if (_tried && shape.PersonRequired && _person is null)
        {
            b.OpenElement(21, "span");
            b.AddAttribute(22, "class", "pf-bad");
            b.AddContent(23, "Choose a person to " + shape.Go.ToLowerInvariant() + ".");
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// The note counts as missing when it is empty or only whitespace, the same test Ready applies.
    /// </summary>
    private void NotePart(RenderTreeBuilder b, ThreadAct act, FormActShape shape)
    {
        var bad = _tried && shape.NoteRequired && string.IsNullOrWhiteSpace(_note);
        var noteId = _titleId + "-note";
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-q");
        b.AddAttribute(2, "data-bad", bad ? "1" : null);
        b.OpenElement(3, "label");
        b.AddAttribute(4, "class", "pf-label");
        b.AddAttribute(5, "for", noteId);
        b.AddContent(6, shape.NoteLabel);
        b.AddContent(7, shape.NoteRequired ? "" : " (optional)");
        b.CloseElement();
        b.AddMarkupContent(8, "\n");
        b.OpenElement(9, "textarea");
        b.AddAttribute(10, "class", "pf-in");
        b.AddAttribute(11, "id", noteId);
        // AddAction gets a shorter box (3 rows) with a 300-character cap. Other acts get 5 rows
        // and no cap, because Blazor leaves out an attribute whose value is null.
        b.AddAttribute(12, "rows", act == ThreadAct.AddAction ? 3 : 5);
        b.AddAttribute(13, "placeholder", shape.NotePlaceholder);
        b.AddAttribute(14, "disabled", Busy);
        b.AddAttribute(15, "maxlength", act == ThreadAct.AddAction ? 300 : (int?)null);
        b.AddAttribute(16, "aria-required", shape.NoteRequired ? "true" : null);
        b.AddAttribute(17, "aria-invalid", bad ? "true" : null);
        b.AddAttribute(18, "value", BindConverter.FormatValue(_note));
        // Binding on oninput updates _note with every keystroke, so Ready and the unsaved-typing
        // check see the text before the box loses focus.
        b.AddAttribute(19, "oninput", EventCallback.Factory.CreateBinder(this, v => _note = v ?? string.Empty, _note));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        if (bad)
        {
            b.OpenElement(20, "span");
            b.AddAttribute(21, "class", "pf-bad");
            b.AddContent(22, "Write this to " + shape.Go.ToLowerInvariant() + ".");
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// Shared by BackPart and DuePart. Both write _due, which is why only one of them is ever shown
    /// per act. The value is written as yyyy-MM-dd in the invariant culture, the format a date
    /// input uses, and a change is parsed by PfValues.Date with only the date part kept.
    /// </summary>
    private void DateInput(RenderTreeBuilder b, string id)
    {
        b.OpenElement(0, "input");
        b.AddAttribute(1, "class", "pf-in");
        b.AddAttribute(2, "id", id);
        b.AddAttribute(3, "type", "date");
        b.AddAttribute(4, "disabled", Busy);
        b.AddAttribute(5, "value", _due?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        b.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => _due = PfValues.Date(null, e.Value?.ToString(), null)?.Date));
        b.CloseElement();
    }

    /// <summary>
    /// A required first day back. Once a date is chosen, PfEndEarlyPart renders beneath the field
    /// and reports any problem through ProblemChanged into _endProblem.
    /// </summary>
    private void BackPart(RenderTreeBuilder b)
    {
        var backId = _titleId + "-back";
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-q");
        b.AddAttribute(2, "data-bad", _tried && _due is null ? "1" : null);
        b.OpenElement(3, "label");
        b.AddAttribute(4, "class", "pf-label");
        b.AddAttribute(5, "for", backId);
        b.AddContent(6, "First day back");
        b.CloseElement();
        b.AddMarkupContent(7, "\n");
        b.OpenRegion(8);
        DateInput(b, backId);
        b.CloseRegion();
        if (_tried && _due is null)
            b.AddMarkupContent(9, "<span class=\"pf-bad\">Choose your first day back.</span>");
        b.CloseElement();
        if (_due is not null)
        {
            b.OpenComponent<PfEndEarlyPart>(10);
            b.AddComponentParameter(11, "RecordId", Record.Row.Id);
            b.AddComponentParameter(12, "Back", _due);
            // The heading speaks of "your manager" when the record is the viewer's own.
            b.AddComponentParameter(13, "Heading", Record.Row.IsMine ? "If your manager approves this" : "If this is approved");
            b.AddComponentParameter(14, "ProblemChanged", EventCallback.Factory.Create<string?>(this, p => _endProblem = p));
            b.CloseComponent();
        }
    }

    /// <summary>
    /// An optional due date and a "must be done" tick; CommitAsync sends both only for AddAction.
    /// </summary>
    private void DuePart(RenderTreeBuilder b)
    {
        var dueId = _titleId + "-due";
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-q");
        b.OpenElement(2, "label");
        b.AddAttribute(3, "class", "pf-label");
        b.AddAttribute(4, "for", dueId);
        b.AddContent(5, "Due (optional)");
        b.CloseElement();
        b.AddMarkupContent(6, "\n");
        b.OpenRegion(7);
        DateInput(b, dueId);
        b.CloseRegion();
        b.CloseElement();
        b.AddMarkupContent(8, "\n");
        b.OpenComponent<PfTick>(9);
        b.AddComponentParameter(10, "Label", "Must be done before the form closes");
        b.AddComponentParameter(11, "Checked", _must);
        b.AddComponentParameter(12, "Disabled", Busy);
        b.AddComponentParameter(13, "Toggled", EventCallback.Factory.Create<bool>(this, on => _must = on));
        b.CloseComponent();
    }

    /// <summary>
    /// Offers keeping the current level or raising it to any higher level that is not switched off;
    /// the choice goes into _raise.
    /// </summary>
    private void LevelPart(RenderTreeBuilder b)
    {
        var labelId = _titleId + "-lvl";
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-q");
        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "pf-label");
        b.AddAttribute(4, "id", labelId);
        b.AddContent(5, "Level (optional)");
        b.CloseElement();
        b.AddMarkupContent(6, "\n");
        b.OpenComponent<PfChoices>(7);
        b.AddComponentParameter(8, "Options", LevelChoices);
        b.AddComponentParameter(9, "Selected", new[] { _raise });
        b.AddComponentParameter(10, "Single", true);
        b.AddComponentParameter(11, "Label", "Level");
        b.AddComponentParameter(12, "LabelledBy", labelId);
        b.AddComponentParameter(13, "Disabled", Busy);
        b.AddComponentParameter(14, "OnToggle", EventCallback.Factory.Create<string>(this, k => _raise = k));
        b.CloseComponent();
        b.AddMarkupContent(15, "\n");
        b.AddMarkupContent(16, "<span class=\"pf-help\">A level can be raised at review, never lowered below what the report set.</span>");
        b.CloseElement();
    }

    /// <summary>
    /// The problem is worked out only after a commit has been tried, with the same
    /// PfRules.ActionsProblem call that Ready uses, so the shown message and the blocked commit
    /// agree.
    /// </summary>
    private void ActionsPart(RenderTreeBuilder b, ThreadAct act)
    {
        var problem = _tried ? PfRules.ActionsProblem(_actions, MustName, NeedsAction) : null;
        var labelId = _titleId + "-acts";
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-q");
        b.AddAttribute(2, "data-bad", problem is null ? null : "1");
        b.OpenElement(3, "span");
        b.AddAttribute(4, "class", "pf-label");
        b.AddAttribute(5, "id", labelId);
        b.AddContent(6, act == ThreadAct.Approve ? "Actions (optional)" : "Actions");
        b.CloseElement();
        if (act == ThreadAct.SendBackWithActions)
            b.AddMarkupContent(7, "<span class=\"pf-help\">The review gives each action to a person. Tick the ones that must be done before it closes.</span>");
        b.OpenComponent<PfActions>(8);
        b.AddComponentParameter(9, "Actions", _actions);
        // Naming is turned off for SendBackWithActions, whose help text says the review gives each
        // action to a person.
        b.AddComponentParameter(10, "Naming", act != ThreadAct.SendBackWithActions);
        b.AddComponentParameter(11, "MustName", MustName);
        b.AddComponentParameter(12, "LabelledBy", labelId);
        b.AddComponentParameter(13, "Disabled", Busy);
        // PfActions edits the shared list in place, so it calls back here to re-render and let
        // Ready and the problem text catch up.
        b.AddComponentParameter(14, "Changed", EventCallback.Factory.Create(this, StateHasChanged));
        b.CloseComponent();
        if (problem is not null)
        {
            b.OpenElement(15, "span");
            b.AddAttribute(16, "class", "pf-bad");
            b.AddContent(17, problem);
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// Shows the parent's Failure as an alert. Both buttons are disabled while Busy so a second
    /// press cannot start a second write. The commit button reads "Working…" while busy and is
    /// styled as danger for a dangerous shape or for Discard.
    /// </summary>
    private void Footer(RenderTreeBuilder b, ThreadAct act, FormActShape shape)
    {
        if (!string.IsNullOrEmpty(Failure))
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "pf-bad");
            b.AddAttribute(2, "role", "alert");
            b.AddContent(3, Failure);
            b.CloseElement();
        }
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "pf-pager");
        b.OpenElement(6, "button");
        b.AddAttribute(7, "type", "button");
        b.AddAttribute(8, "class", "pf-btn");
        b.AddAttribute(9, "data-kind", "plain");
        b.AddAttribute(10, "disabled", Busy);
        b.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        b.AddContent(12, "Cancel");
        b.CloseElement();
        b.AddMarkupContent(13, "\n");
        b.OpenElement(14, "button");
        b.AddAttribute(15, "type", "button");
        b.AddAttribute(16, "class", "pf-btn");
        b.AddAttribute(17, "data-kind", shape.Danger || act == ThreadAct.Discard ? "danger" : "primary");
        b.AddAttribute(18, "disabled", Busy);
        b.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CommitAsync));
        b.AddContent(20, Busy ? "Working…" : shape.Go);
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Reset happens only when Act changes, including to or from null, so fields typed for one act
    /// never carry into another.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Act == _openedFor)
            return;
        _openedFor = Act;
        _shape = Act is { } a ? Shape(a) : null;
        _note = string.Empty;
        _person = null;
        _personName = null;
        // Targets Manager then _author give "_author"; targets Manager then HR give Manager's key;
        // no targets at all give "_author".
        _target = Record.SendBackTo.Any(t => t.Key == "_author") || Record.SendBackTo.Count == 0
            ? "_author" : Record.SendBackTo[0].Key;
        _raise = string.Empty;
        // For RaiseLinked the choice starts at PfRules.StartingLink, or empty when that returns
        // null.
        _typeKey = Act == ThreadAct.RaiseLinked ? PfRules.StartingLink(Record) ?? string.Empty : string.Empty;
        _due = null;
        _endProblem = null;
        _must = false;
        _tried = false;
        _focus = true;
        // Approve on a non-looping form starts from the suggested actions dated from today's date
        // on NzClock. SendBackWithActions starts from the same suggestions with their assignees
        // cleared. MoreActions starts with one blank action open for editing and ticked as must,
        // and every other act starts with none.
        _actions = Act == ThreadAct.Approve && !Loop
            ? Record.SuggestedActions.Select(sa => ComposedAction.From(sa, NzClock.Today)).ToList()
            : Act == ThreadAct.SendBackWithActions
                ? Record.SuggestedActions.Select(sa => ComposedAction.From(sa, NzClock.Today))
                    .Select(x => { x.AssigneeId = null; x.AssigneeName = null; return x; })
                    .ToList()
                : Act == ThreadAct.MoreActions
                    ? [new ComposedAction { Editing = true, Must = true }]
                    : [];
        // Only actions that have a round, no assignee and no done time are offered; the " · No one
        // yet" part of their meta text is removed.
        _given = Act == ThreadAct.GiveOut
            ? Record.Actions.Where(x => x.Round.HasValue && x.AssigneeId is null && x.DoneAt is null)
                .Select(x => new GivenAction
                {
                    Id = x.Id,
                    What = x.What,
                    Meta = FormThreadWords.ActionMeta(x).Replace(" · No one yet", ""),
                }).ToList()
            : [];
        // Taken after every field has been reset, so the registry compares later typing with the
        // state the window opened in.
        _openedAs = Typing();
    }

    /// <summary>
    /// Discard is built here with no note and no person and is marked dangerous. Ask and HandOn get
    /// their person labels, and EndLeaveEarly on the viewer's own record gets its own note label.
    /// For Approve, both the title and the button take the word from FormThreadWords.ApproveWord.
    /// </summary>
    private FormActShape Shape(ThreadAct act)
    {
        // The move presses are not open things to fill in: one
        // word each, in the words the bar used.
        if (act == ThreadAct.Discard)
            return new FormActShape("Discard this draft", "Discard draft", string.Empty, string.Empty,
                NoteRequired: false, PersonLabel: null, PersonRequired: false, Danger: true);
        var shape = FormActShape.Of(act);
        shape = act switch
        {
            ThreadAct.Ask => shape with { PersonLabel = "Who to ask" },
            ThreadAct.HandOn => shape with { PersonLabel = "Who to hand it to" },
            ThreadAct.EndLeaveEarly when Record.Row.IsMine => shape with { NoteLabel = "Why you are coming back early" },
            _ => shape,
        };
        if (act != ThreadAct.Approve)
            return shape;
        var word = FormThreadWords.ApproveWord(Record, Answers);
        return shape with { Title = word, Go = word };
    }

    /// <summary>
    /// Runs once per opening. _focus is cleared before the await so a render during the focus call
    /// does not try again. A JSException or InvalidOperationException from focusing is ignored, so
    /// a failed focus never breaks rendering.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_focus)
            return;
        _focus = false;
        try
        {
            await _title.FocusAsync();
        }
        catch (Exception e) when (e is JSException or InvalidOperationException) { }
    }

    /// <summary>
    /// _tried is set before the check, so even a blocked press makes every part show its errors on
    /// the re-render the event callback triggers. Each field is sent only for the acts it belongs
    /// to: type key for RaiseLinked, date for AddAction and EndLeaveEarly, must for AddAction. An
    /// empty raise becomes null, the note is trimmed, and only given actions that have a person go
    /// into the map.
    /// </summary>
    private async Task CommitAsync()
    {
        _tried = true;
        if (!Ready || Act is not { } a)
            return;
        var actions = CarriesActions
            ? _actions.Where(x => x.Included).Select(x => x.ToRequest()).ToList()
            : new List<AddFormActionRequest>();
        await OnCommit.InvokeAsync(new FormActInput(a, _note.Trim(), _person, _target,
            a == ThreadAct.RaiseLinked ? _typeKey : null, actions,
            a is ThreadAct.AddAction or ThreadAct.EndLeaveEarly ? _due : null,
            a == ThreadAct.AddAction && _must, _raise.Length == 0 ? null : _raise,
            _given.Where(g => g.To is not null).ToDictionary(g => g.Id, g => g.To!.Value)));
    }

    /// <summary>
    /// Its Closed token is handed to the registry; without a cascaded lifetime the default token is
    /// passed.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    private IDisposable? _tracked;
    /// <summary>
    /// Registers a callback that returns the window's name while Act and shape are set and the
    /// fingerprint differs from the one taken at opening, and null otherwise. Dispose releases the
    /// handle that Track returns.
    /// </summary>
    protected override void OnInitialized()
        => _tracked = Editors.Track(
            () => Act is { } && _shape is { } s && Typing() != _openedAs
                ? EditorRegistry.Name("Form", s.Title)
                : null,
            Lifetime?.Closed ?? default);
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// Covers every user-editable value, including each action's fields and each given action's
    /// assignee; an edit to a value not listed here does not count as unsaved typing.
    /// </summary>
    private string Typing() => FormFingerprint.Of(new
    {
        _note, _person, _target, _raise, _typeKey, _due, _must,
        Actions = _actions.Select(a => new { a.Included, a.What, a.AssigneeId, a.Due, a.Must }).ToList(),
        Given = _given.Select(g => new { g.Id, g.To }).ToList(),
    });

    /// <summary>Ready to commit: the words are there and any member chosen is a
    /// real one.</summary>
    private bool Ready
        => _shape is { } s && (!s.NoteRequired || !string.IsNullOrWhiteSpace(_note))
           && (!s.PersonRequired || _person is not null)
           && (Act != ThreadAct.RaiseLinked || _typeKey.Length > 0)
           && (Act != ThreadAct.EndLeaveEarly || (_due is not null && _endProblem is null))
           && (!CarriesActions || PfRules.ActionsProblem(_actions, MustName, NeedsAction) is null)
           && (Act != ThreadAct.GiveOut || PfRules.GivenProblem(_given) is null);
}
