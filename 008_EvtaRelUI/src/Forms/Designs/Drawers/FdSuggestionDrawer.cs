/*
 * Edits one suggested follow-up action of the form draft inside an FdDrawer: an existing entry
 * chosen by Index, or a new one when Index is null. OnInitialized seeds the working copy _s once.
 * Each input then replaces _s through Set with a record copy made by with, so the entry in Ed.Body
 * is left untouched until Save hands a trimmed copy to Ed.SaveSuggestion. Save and Delete both
 * tell the context something changed and then close the drawer through Ctx.Open(null).
 */
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using EvtaRel.UI.Forms.Designs.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>
/// Adds or removes one follow-on task. The reviewer can always change or drop
/// it, so this states that rather than making the writer promise an outcome.
/// </summary>
public class FdSuggestionDrawer : ComponentBase
{
    [Parameter, EditorRequired] public FeContext Ctx { get; set; }
    [Parameter] public int? Index { get; set; }
    private FormDraftEditor Ed => Ctx.Ed;
    /// <summary>
    /// This is null for a new suggestion, otherwise the stored entry at Index. It also supplies the
    /// drawer title, so the heading keeps the saved wording while the fields are edited.
    /// </summary>
    private FormSuggestionDef Original => Index is { } i ? Ed.Body.Suggestions[i] : null;
    /// <summary>
    /// For example, Name "Intake" with a published version and NextVersion 3 gives "Intake · v3
    /// draft"; with nothing published it is "Intake · draft".
    /// </summary>
    private string Eyebrow => Ed.Published is null ? Ed.Name + " · draft" : $"{Ed.Name} · v{Ed.NextVersion} draft";

    private FormSuggestionDef _s = new();
    /// <summary>
    /// Set turns this on at the first edit and nothing here turns it off; it reaches FdDrawer as
    /// Dirty.
    /// </summary>
    private bool _dirty;

    protected override void OnInitialized() =>
        _s = Original ?? new FormSuggestionDef { Who = new FormWho { Kind = FormWhoKind.Manager }, DueDays = 7 };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FdDrawer>(0);
        builder.AddComponentParameter(1, "Eyebrow", Eyebrow);
        builder.AddComponentParameter(2, "Title", Original?.What ?? "New suggested action");
        builder.AddComponentParameter(3, "Foot", Foot);
        builder.AddComponentParameter(4, "Dirty", _dirty);
        builder.AddComponentParameter(5, "OnSave", EventCallback.Factory.Create(this, Save));
        builder.AddComponentParameter(6, "OnDelete", EventCallback.Factory.Create(this, Delete));
        builder.AddComponentParameter(7, "OnClose", EventCallback.Factory.Create(this, () => Ctx.Open(null)));
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)RenderContent);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "fd-f");
        b.AddMarkupContent(2, "<label class=\"fd-fl\" for=\"fd-sg-what\">What to do</label>\n");
        b.OpenElement(3, "input");
        b.AddAttribute(4, "id", "fd-sg-what");
        b.AddAttribute(5, "class", "fd-in");
        b.AddAttribute(6, "value", _s.What);
        // A null input value is stored as an empty string, so What stays a string for the Trim
        // calls in Foot and Save.
        b.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(_s with { What = e.Value?.ToString() ?? string.Empty })));
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(8, "\n");

        b.OpenComponent<FdRule>(9);
        b.AddComponentParameter(10, "Label", "Suggested when");
        b.AddComponentParameter(11, "RuleLabel", "When an answer matches");
        b.AddComponentParameter(12, "Value", _s.When);
        b.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<FormCondition>(this, w => Set(_s with { When = w })));
        b.AddComponentParameter(14, "Fields", (IReadOnlyList<FormFieldDef>)Ed.RuleFields());
        b.CloseComponent();
        b.AddMarkupContent(15, "\n");

        b.OpenElement(16, "div");
        b.AddAttribute(17, "class", "fd-f");
        b.AddMarkupContent(18, "<span class=\"fd-fl\">Given to</span>\n");
        b.OpenComponent<FdWho>(19);
        b.AddComponentParameter(20, "Label", "Given to");
        b.AddComponentParameter(21, "Value", _s.Who);
        b.AddComponentParameter(22, "Positions", Ctx.Positions);
        b.AddComponentParameter(23, "Tiers", Ctx.Tiers);
        // If FdWho reports null, the previous assignee is kept, so this handler never clears Who.
        b.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<FormWho>(this, w => Set(_s with { Who = w ?? _s.Who })));
        b.CloseComponent();
        b.CloseElement();
        b.AddMarkupContent(25, "\n");

        b.OpenElement(26, "div");
        b.AddAttribute(27, "class", "fd-f");
        b.AddMarkupContent(28, "<label class=\"fd-fl\" for=\"fd-sg-due\">Due</label>\n");
        b.OpenElement(29, "span");
        b.AddAttribute(30, "class", "fd-nrow");
        b.OpenElement(31, "input");
        b.AddAttribute(32, "id", "fd-sg-due");
        b.AddAttribute(33, "class", "fd-in fd-in-num");
        b.AddAttribute(34, "type", "number");
        b.AddAttribute(35, "min", "0");
        b.AddAttribute(36, "value", _s.DueDays);
        // This uses onchange, so the value is parsed once the field is committed. Text that is not
        // a whole number, or is negative, leaves DueDays as it was: with DueDays 7, entering "-2"
        // or "" keeps 7.
        b.AddAttribute(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Set(_s with { DueDays = int.TryParse(e.Value?.ToString(), out var d) && d >= 0 ? d : _s.DueDays })));
        b.CloseElement();
        b.AddMarkupContent(38, "\n<span class=\"fd-k\">days after the decision</span>");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(39, "\n");

        b.OpenComponent<EvtaRel.UI.Components.DsInputCheckbox>(40);
        b.AddComponentParameter(41, "Label", "Must be done before the form closes");
        b.AddComponentParameter(42, "Checked", _s.Must);
        b.AddComponentParameter(43, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => Set(_s with { Must = v })));
        b.CloseComponent();
        b.AddMarkupContent(44, "\n<span class=\"fd-fh\">The reviewer keeps, changes or drops it when they decide.</span>");
    }

    /// <summary>
    /// The third argument is true only when What has a non-blank character, so "   " gives false.
    /// The delete label is null for a new suggestion.
    /// </summary>
    private FdFoot Foot => new("Suggestions change nothing on forms already decided.", Index is null ? "Add suggestion" : "Save suggestion", _s.What.Trim().Length > 0, Index is null ? null : "Delete suggestion");

    private void Set(FormSuggestionDef s) { _s = s; _dirty = true; }
    /// <summary>
    /// What is trimmed before storing, so "  Call them  " is saved as "Call them". Index, which is
    /// null for a new entry, is passed on unchanged, and the context is notified before the drawer
    /// closes.
    /// </summary>
    private void Save() { Ed.SaveSuggestion(Index, _s with { What = _s.What.Trim() }); Ctx.Changed(); Ctx.Open(null); }
    /// <summary>
    /// With no Index there is nothing stored to remove, but the context is still notified and the
    /// drawer is still closed.
    /// </summary>
    private void Delete() { if (Index is { } i) Ed.DeleteSuggestion(i); Ctx.Changed(); Ctx.Open(null); }
}
