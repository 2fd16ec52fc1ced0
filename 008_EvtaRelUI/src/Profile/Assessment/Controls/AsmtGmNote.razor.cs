using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Controls;

/// The general manager's note on one place of an assessment. While the
/// reviewer writes, it is a box (or a button that opens one); once the
/// assessment is in review, the author reads the note under a fold.
public class AsmtGmNote : ComponentBase
{
    /// The session this note reads from.
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = null!;

    /// Where the note sits - the key the session's notes are kept by.
    [Parameter, EditorRequired] public string PlaceKey { get; set; } = string.Empty;

    /// What the note is on, as the person about to write reads it.
    [Parameter] public string Place { get; set; } = "this section";

    /// <summary>
    /// Used only to pass to the grammar check.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Null when the session holds no note for this place.
    /// </summary>
    private PlanAssessmentGmNoteDto? Note => Session.Assessment.Extras.GmNotes.GetValueOrDefault(PlaceKey);

    /// The assessment author's first name, for the box's placeholder.
    private string Author
    {
        get
        {
            var name = Session.Assessment.AuthorName;
            // Only the first word of the name is used; "Ana Ruiz" gives "Ana". A null or empty
            // name gives "The author".
            return name is { Length: > 0 } ? name.Split(' ')[0] : "The author";
        }
    }

    /// The writer's own line over the box - the date the note was written,
    /// else the place it sits.
    private string WriterLine => Note?.WrittenAt is { } written ? $"Your note · {NzStamp.ToStamp(written, "d MMM")}" : $"Your note on {Place}";

    private ElementReference _box;
    private bool _focus;
    private bool _open;
    private bool _writing;
    private string? _forKey;
    /// <summary>
    /// A random id for each instance, so the label's "for" matches this textarea alone when several
    /// notes share the page.
    /// </summary>
    private readonly string _id = "gm-" + Guid.NewGuid().ToString("N").Substring(0, 8);

    /// <summary>
    /// Runs on every parameter update. The guard keeps parent re-renders from closing a box that is
    /// in use.
    /// </summary>
    protected override void OnParametersSet()
    {
        // The same component may be reused for another place; a new place
        // starts closed and not being written.
        if (_forKey == PlaceKey)
        {
            return;
        }
        _forKey = PlaceKey;
        _open = false;
        _writing = false;
    }

    /// <summary>
    /// Sets _focus so the next render moves focus into the box that is about to appear.
    /// </summary>
    private void Open()
    {
        _writing = true;
        _focus = true;
    }

    /// <summary>
    /// Throws away any text for this place. MarkChanged is called only when a note was removed, so
    /// closing an empty box does not mark the session as changed.
    /// </summary>
    private void Shut()
    {
        if (Session.Assessment.Extras.GmNotes.Remove(PlaceKey)) Session.MarkChanged();
        _writing = false;
    }

    /// <summary>
    /// Focus waits until after rendering, because the textarea, and so _box, exists only once the
    /// render that shows it has finished.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_focus) return;
        _focus = false;
        // The box can be gone before the call finishes, for example if the place changed, so a
        // failure here is dropped.
        try { await _box.FocusAsync(); } catch { /* the box went */ }
    }

    /// The reader's line - who wrote a note handed back, and when.
    private string Line(PlanAssessmentGmNoteDto note)
    {
        // A note with no author of its own is credited to the assessment's reviewer.
        var by = note.AuthorName ?? Session.Assessment.ReviewedByName;
        var parts = new List<string>();
        if (by is { Length: > 0 }) parts.Add(by);
        if (note.WrittenAt is { } written) parts.Add(NzStamp.ToStamp(written, "d MMM"));
        // With neither a name nor a date, the line is just "GM note"; otherwise something like "GM
        // note · Ana, 3 Mar".
        return parts.Count == 0 ? "GM note" : $"GM note · {string.Join(", ", parts)}";
    }

    /// The grammar check behind the note's box.
    private Task<DsGrammarProposal?> GrammarCheck(string text, string label)
        => AsmtGrammarCheck.RunAsync(Api, text, label);

    /// <summary>
    /// Runs on every keystroke and writes straight into the session's notes, so nothing is held in
    /// the component alone.
    /// </summary>
    private void OnInput(ChangeEventArgs e)
    {
        // Keeps the box open even when the text is cleared, because removing the note below would
        // otherwise hide it.
        _writing = true;
        var text = e.Value?.ToString();
        var sets = Session.Assessment.Extras.GmNotes;
        if (string.IsNullOrWhiteSpace(text))
        {
            // A blank or whitespace-only note is removed instead of stored, so the reading side
            // never shows an empty note.
            sets.Remove(PlaceKey);
        }
        else if (sets.TryGetValue(PlaceKey, out var note))
        {
            // The existing note object is changed in place, so its author and date are kept.
            note.Text = text;
        }
        else
        {
            sets[PlaceKey] = new PlanAssessmentGmNoteDto { Text = text };
        }
        // Called on every input, including the removal path, even when there was nothing to
        // remove.
        Session.MarkChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // (1) For whoever writes notes now: the open box, or a button that
        //     opens it.
        // (2) For everyone else, once the assessment is in review: the note
        //     under a fold that opens in place.
        if (Session.WritesGmNotes)
        {
            var body = Note?.Text;
            var wrote = !string.IsNullOrWhiteSpace(body);
            // A saved note with words keeps the box open after a re-render; without text it is
            // shown only while being written.
            if (_writing || wrote)
            {
                // A note with words offers to discard it; an empty box just closes.
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "gmn");
                __builder.AddAttribute(2, "data-edit", "1");
                __builder.OpenElement(3, "span");
                __builder.AddAttribute(4, "class", "gmh");
                __builder.OpenElement(5, "label");
                __builder.AddAttribute(6, "for", _id);
                __builder.OpenElement(7, "b");
                __builder.AddContent(8, WriterLine);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(9, "<span class=\"asmt-flex\"></span>");
                __builder.OpenElement(10, "button");
                __builder.AddAttribute(11, "type", "button");
                __builder.AddAttribute(12, "class", "gmx");
                __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Shut));
                // Both labels call Shut, and both delete the note.
                __builder.AddContent(14, wrote ? "Discard" : "Close");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(16, "textarea");
                __builder.AddAttribute(17, "id", _id);
                __builder.AddAttribute(18, "class", "gmta");
                // The value comes from the session and not from local state, so text typed
                // elsewhere in the same session shows here too.
                __builder.AddAttribute(19, "value", body);
                __builder.AddAttribute(20, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
                __builder.AddAttribute(21, "placeholder", $"What has to change here before you approve it. {Author} reads this if you return the draft.");
                // Captured for the focus call in OnAfterRenderAsync.
                __builder.AddElementReferenceCapture(22, value => _box = value);
                __builder.CloseElement();
                __builder.OpenComponent<DsGrammar>(24);
                __builder.AddComponentParameter(25, "Value", body);
                __builder.AddComponentParameter(26, "Label", "Review note");
                __builder.AddComponentParameter(27, "Check", new Func<string, string, Task<DsGrammarProposal?>>(GrammarCheck));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(28, "button");
                __builder.AddAttribute(29, "type", "button");
                __builder.AddAttribute(30, "class", "gmadd");
                __builder.AddAttribute(31, "title", $"Add a review note on {Place}");
                __builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
                __builder.AddContent(33, "Add a review note");
                __builder.CloseElement();
            }
        }
        else if (Session.Assessment.ReviewState != "none"
                 && Note is { } note && !string.IsNullOrWhiteSpace(note.Text))
        {
            // The reading side: a head that folds the note's text open and shut.
            __builder.OpenElement(34, "div");
            __builder.AddAttribute(35, "class", "gmn");
            __builder.AddAttribute(36, "data-open", _open ? "1" : "0");
            __builder.OpenElement(37, "button");
            __builder.AddAttribute(38, "type", "button");
            __builder.AddAttribute(39, "class", "gmh");
            __builder.AddAttribute(40, "aria-expanded", _open ? "true" : "false");
            // The fold state is local to this instance and is reset when PlaceKey changes.
            __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _open = !_open));
            __builder.OpenElement(42, "b");
            __builder.AddContent(43, Line(note));
            __builder.CloseElement();
            __builder.AddMarkupContent(44, "<span class=\"asmt-flex\"></span>");
            __builder.OpenElement(45, "u");
            __builder.AddContent(46, _open ? "Hide" : "Read");
            __builder.CloseElement();
            __builder.CloseElement();
            if (_open)
            {
                __builder.OpenElement(47, "span");
                __builder.AddAttribute(48, "class", "gmt");
                __builder.AddContent(49, note.Text);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
