/*
 * Renders the publish drawer, which shows what publishing the draft will change and runs the
 * publish call the parent passes in. The change groups are computed once, when the drawer opens,
 * by comparing the published version with the draft body. The footer explains what happens to
 * forms already filed and reports how many open forms stay on the current version. While the
 * publish call is pending, a busy flag is passed to the footer.
 */
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>
/// Publishing: versions, and what happens to the people already in the middle of a form.
///
/// The change list compares the published version with the draft.
/// </summary>
public class FdPublishDrawer : ComponentBase
{
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;

    /// <summary>Publishes.</summary>
    [Parameter, EditorRequired] public Func<Task> Publish { get; set; } = null!;

    private FormDraftEditor Ed => Ctx.Ed;

    /// <summary>
    /// Same wording as the outcome drawer: "Name · vN draft" once a version exists, otherwise "Name
    /// · draft".
    /// </summary>
    private string Eyebrow => Ed.Published != null ? $"{Ed.Name} · v{Ed.NextVersion} draft" : $"{Ed.Name} · draft";

    private List<FormChangeGroup> _changes = new();

    protected override void OnInitialized()
    {
        // Published may be null before the first publish. The list is not rebuilt later, so edits
        // made while the drawer is open do not show in it.
        _changes = FormDesignChanges.Compare(Ed.Published, Ed.Body);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FdDrawer>(0);
        builder.AddComponentParameter(1, "Eyebrow", Eyebrow);
        builder.AddComponentParameter(2, "Title", $"Publish v{Ed.NextVersion}");
        builder.AddComponentParameter(3, "Foot", Foot);
        // Publishing is wired to the drawer's save action, and no Dirty value is passed, unlike
        // the outcome drawer.
        builder.AddComponentParameter(4, "OnSave", EventCallback.Factory.Create(this, PublishAsync));
        builder.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create(this, () => Ctx.Open(null)));
        builder.AddComponentParameter(6, "Tour", "forms-publish-drawer");
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)BuildChanges);
        builder.CloseComponent();
    }

    /// <summary>What changes, grouped, followed by notes on the draft and practice forms.</summary>
    private void BuildChanges(RenderTreeBuilder b)
    {
        // With no differences the text depends on whether a version exists: a first publish
        // describes the whole form, a later one says nothing changes.
        if (_changes.Count == 0)
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "fd-k");
            b.AddContent(2, Ed.Published == null
                ? "The form as it is now."
                : "Nothing on the form changes. Publishing makes this the version new forms use.");
            b.CloseElement();
        }
        // The sequence numbers repeat for each group and item, as they mark positions in source
        // rather than counts.
        foreach (var group in _changes)
        {
            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", "fd-chg");
            b.OpenElement(5, "span");
            b.AddAttribute(6, "class", "fd-chgh");
            b.AddContent(7, group.Head);
            b.CloseElement();
            foreach (var item in group.Items)
            {
                b.OpenElement(8, "span");
                b.AddAttribute(9, "class", "fd-chgi");
                b.AddContent(10, item);
                b.CloseElement();
            }
            b.CloseElement();
        }
        if (Ed.IsDirty)
            b.AddMarkupContent(11, "<span class=\"fd-fh\">Your latest changes are saved as the draft first.</span>");
        if (Ed.Body.Settings.Practice)
            b.AddMarkupContent(12, "<span class=\"fd-fh\">A practice form: once published, nobody can file it, and you can still delete it.</span>");
    }

    private FdFoot Foot
    {
        get
        {
            var open = Ed.Design.Type.Open;
            // The sentence appears only when there are open forms and a published version. For
            // example, 1 open form under v3 reads "The 1 open Leave form carries on under v3.",
            // and 1200 reads "1,200 … forms carry", formatted with N0.
            var onVersion = open > 0 && Ed.PublishedVersion is { } v ? $" The {open:N0} open {Ed.Name} {(open == 1 ? "form carries" : "forms carry")} on under v{v}." : "";
            return new FdFoot(
                "Forms already filed keep the version they were filed on." + onVersion,
                $"Publish v{Ed.NextVersion}", true)
            { Busy = _busy, NoSaveKey = true };
        }
    }

    private bool _busy;

    private async Task PublishAsync()
    {
        // The finally block clears the flag whether the call completes or throws, so the footer
        // does not stay busy after a failure.
        _busy = true;
        try { await Publish(); }
        finally { _busy = false; }
    }
}
