/*
 * Renders the drawer that adds or edits one outcome of the draft form, with its word, what it
 * counts as, and the decision and step that reach it. Edits go into a working copy, _o, which
 * starts from the stored outcome or from a Done/Approve default. Each change replaces _o with a
 * new record through `with`, so the stored outcome is untouched until Save. Save or Delete writes
 * through the draft editor, then tells the context that something changed and closes the drawer.
 */
using EvtaRel.UI.Forms.Designs.Controls;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>
/// One outcome.
///
/// The word is just the word: a <em>Done</em> outcome might be <em>Complete</em> or
/// <em>Approved</em>, and whoever made it up chose. What it <em>counts as</em> is a
/// separate, plain choice — reports, counts and the state filter group forms by that, not
/// by the word — and it is fixed once a form has closed on the outcome.
/// </summary>
public class FdOutcomeDrawer : ComponentBase
{
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;

    /// <summary>The outcome being edited, or null to add one.</summary>
    [Parameter] public int? Index { get; set; }

    private FormDraftEditor Ed => Ctx.Ed;

    /// <summary>
    /// Reads the stored outcome at Index on every access, so Title, the lock check and Foot follow
    /// the draft rather than the working copy.
    /// </summary>
    private FormOutcomeDef? Original => Index is { } i ? Ed.Body.Outcomes[i] : null;
    private FormOutcomeDef _o = new();

    /// <summary>
    /// With a published version this reads e.g. "Leave · v4 draft"; before the first publish it is
    /// just "Leave · draft".
    /// </summary>
    private string Eyebrow => Ed.Published != null ? $"{Ed.Name} · v{Ed.NextVersion} draft" : $"{Ed.Name} · draft";

    /// <summary>
    /// Keys are the enum names, so FdSeg hands back a string that Enum.Parse in BuildFields turns
    /// straight back into a FormResult.
    /// </summary>
    private static readonly IReadOnlyList<(string Key, string Text)> Results =
    [
        (FormResult.Done.ToString(), "Done"),
        (FormResult.Declined.ToString(), "Declined"),
    ];

    protected override void OnInitialized()
    {
        // A new outcome starts as Done reached by Approve, the same pairing SetResult would choose
        // for Done.
        _o = Original is { } o ? o : new FormOutcomeDef { Result = FormResult.Done, Reach = FormOutcomeReach.Approve };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FdDrawer>(0);
        builder.AddComponentParameter(1, "Eyebrow", Eyebrow);
        // The title uses the stored label, not _o, so it does not change while the word is being
        // typed.
        builder.AddComponentParameter(2, "Title", Original?.Label ?? "New outcome");
        builder.AddComponentParameter(3, "Foot", Foot);
        builder.AddComponentParameter(4, "Dirty", _dirty);
        builder.AddComponentParameter(5, "OnSave", EventCallback.Factory.Create(this, Save));
        builder.AddComponentParameter(6, "OnDelete", EventCallback.Factory.Create(this, Delete));
        // Closing goes through the context with null, which drops the working copy without saving.
        builder.AddComponentParameter(7, "OnClose", EventCallback.Factory.Create(this, () => Ctx.Open(null)));
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)BuildFields);
        builder.CloseComponent();
    }

    /// <summary>The word, what it counts as, and the decision and step that reach it.</summary>
    private void BuildFields(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "fd-f");
        b.AddMarkupContent(2, "<label class=\"fd-fl\" for=\"fd-oc-word\">The word the form closes on</label>\n        ");
        b.OpenElement(3, "input");
        b.AddAttribute(4, "id", "fd-oc-word");
        b.AddAttribute(5, "class", "fd-in");
        b.AddAttribute(6, "value", _o.Label);
        // Every keystroke replaces _o and marks the drawer dirty, and a null value becomes an
        // empty label.
        b.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Set(_o with { Label = e.Value?.ToString() ?? string.Empty })));
        b.CloseElement();
        b.AddMarkupContent(8, "\n        ");
        b.AddMarkupContent(9, "<span class=\"fd-fh\">Shown as the form's status in the list once it is closed.</span>");
        b.CloseElement();
        b.AddMarkupContent(10, "\n    ");

        b.OpenElement(11, "div");
        b.AddAttribute(12, "class", "fd-f");
        b.AddMarkupContent(13, "<span class=\"fd-fl\">Counts as</span>");
        // Only an existing outcome that the editor reports as used is locked; a new outcome or an
        // unused one gets the picker.
        if (Original is { } original && Ed.IsUsed(original))
        {
            b.OpenElement(14, "span");
            b.AddAttribute(15, "class", "fd-fixedline");
            // Shows the stored result, which equals _o.Result here because the picker that could
            // change it is not rendered.
            b.AddContent(16, FormDesignWords.Result(original.Result));
            b.AddContent(17, ". Forms have closed on it, so this cannot change.");
            b.CloseElement();
        }
        else
        {
            b.OpenComponent<FdSeg>(18);
            b.AddComponentParameter(19, "Full", true);
            b.AddComponentParameter(20, "Label", "Counts as");
            b.AddComponentParameter(21, "Options", Results);
            b.AddComponentParameter(22, "Value", _o.Result.ToString());
            // Choosing a result also resets Reach through SetResult, so switching to Declined
            // flips the decision select to Decline.
            b.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this,
                v => SetResult(Enum.Parse<FormResult>(v))));
            b.CloseComponent();
        }
        b.AddMarkupContent(24, "<span class=\"fd-fh\">Reports, counts and the list's State filter group forms by this. The word above is only what people read.</span>");
        b.CloseElement();
        b.AddMarkupContent(25, "\n    ");

        b.OpenElement(26, "div");
        b.AddAttribute(27, "class", "fd-f");
        b.AddMarkupContent(28, "<span class=\"fd-fl\">Reached by</span>\n        ");
        b.OpenElement(29, "div");
        b.AddAttribute(30, "class", "fd-two");

        b.OpenElement(31, "select");
        b.AddAttribute(32, "class", "fd-in");
        b.AddAttribute(33, "aria-label", "The decision");
        b.AddAttribute(34, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Set(_o with { Reach = Enum.Parse<FormOutcomeReach>(e.Value!.ToString()!) })));
        foreach (var reach in new[] { FormOutcomeReach.Approve, FormOutcomeReach.Decline })
        {
            b.OpenElement(35, "option");
            b.AddAttribute(36, "value", reach.ToString());
            // A null value leaves the attribute off, so only the option matching _o.Reach is
            // marked selected.
            b.AddAttribute(37, "selected", _o.Reach == reach ? "selected" : null);
            b.AddContent(38, reach == FormOutcomeReach.Approve ? "Approve" : "Decline");
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(39, "\n            ");

        b.OpenElement(40, "select");
        b.AddAttribute(41, "class", "fd-in");
        b.AddAttribute(42, "aria-label", "At which step");
        b.AddAttribute(43, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetStep));
        b.OpenElement(44, "option");
        // This option has no step key, and SetStep turns its empty value into a null Step.
        b.AddAttribute(45, "value");
        b.AddAttribute(46, "selected", _o.Step == null ? "selected" : null);
        // The label of the no-step option depends on the decision: with Approve it means the last
        // step, with Decline any step.
        b.AddContent(47, _o.Reach == FormOutcomeReach.Approve ? "at the last step" : "at any step");
        b.CloseElement();
        // System steps are left out, so an outcome can only name a step the designer made. The
        // sequence numbers repeat on each pass of the loop, as they mark the position in source.
        foreach (var step in Ed.Body.Steps.Where(s => !s.System))
        {
            b.OpenElement(48, "option");
            b.AddAttribute(49, "value", step.Key);
            b.AddAttribute(50, "selected", _o.Step == step.Key ? "selected" : null);
            b.AddContent(51, "at ");
            b.AddContent(52, step.Name);
            b.CloseElement();
        }
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();
    }

    private FdFoot Foot
    {
        get
        {
            var baseNote = "Renaming changes the word on every form that closed on it. "
                + "Its result cannot change once a form has closed on it.";
            // With no Index the drawer is adding, so there is no lock to check and no delete
            // button.
            if (Index is not { } i)
                return new FdFoot(baseNote, "Add outcome", _o.Label.Trim().Length > 0);
            // A non-null reason replaces the usual note and also removes the delete button.
            var lock_ = Ed.WhyOutcomeStays(Ed.Body.Outcomes[i]);
            return new FdFoot(lock_ ?? baseNote, "Save outcome", _o.Label.Trim().Length > 0,
                lock_ == null ? "Delete outcome" : null);
        }
    }

    /// <summary>
    /// Set turns this on for any edit, even one that puts a value back, and nothing in the drawer
    /// turns it off.
    /// </summary>
    private bool _dirty;

    private void Set(FormOutcomeDef o)
    {
        _o = o;
        _dirty = true;
    }

    /// <summary>
    /// Picking a result also picks the decision that reaches it: <b>Declined</b> is reached
    /// by a decline, anything else by an approval.
    /// </summary>
    private void SetResult(FormResult r) => Set(_o with
    {
        Result = r,
        Reach = r == FormResult.Declined ? FormOutcomeReach.Decline : FormOutcomeReach.Approve,
    });

    /// <summary>An empty choice means no particular step.</summary>
    private void SetStep(ChangeEventArgs e)
    {
        var step = e.Value?.ToString();
        Set(_o with { Step = string.IsNullOrEmpty(step) ? null : step });
    }

    private void Save()
    {
        // The label is trimmed only here, so " Approved " is stored as "Approved" while the field
        // still showed the spaces.
        Ed.SaveOutcome(Index, _o with { Label = _o.Label.Trim() });
        Ctx.Changed();
        Ctx.Open(null);
    }

    private void Delete()
    {
        // With no Index nothing is deleted, but the context is still told of a change and the
        // drawer closes.
        if (Index is { } i) Ed.DeleteOutcome(i);
        Ctx.Changed();
        Ctx.Open(null);
    }
}
