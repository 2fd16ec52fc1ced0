/*
 * Picks one drawer component from the runtime type of Open and renders only that one. Each drawer
 * gets the shared Ctx, and most also get the index the open object carries. A field drawer also
 * gets its section and its After value, and the publish drawer gets the Publish callback instead
 * of an index. A type that no case matches renders nothing, because the switch has no default.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>
/// The open form opens what it is showing. A question, or a block of
/// questions, gets a seat of its own; the shapes still to come open to
/// nothing at all. Every seat talks to the same decision context, so what
/// it shows never falls behind what was picked.
/// </summary>
public class FeDrawerHost : ComponentBase
{
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;

    [Parameter, EditorRequired] public FeOpen Open { get; set; } = null!;

    [Parameter, EditorRequired] public Func<Task> Publish { get; set; } = null!;

    /// <summary>
    /// The sequence numbers are fixed literals, unique across all branches and rising in source
    /// order. Blazor diffs by sequence, so they must not be computed, and reusing one in two
    /// branches would confuse the diff when the open kind changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        switch (Open)
        {
            case FeOpenField field:
                builder.OpenComponent<FdFieldDrawer>(0);
                builder.AddComponentParameter(1, "Ctx", Ctx);
                builder.AddComponentParameter(2, "SectionIndex", field.Section);
                builder.AddComponentParameter(3, "Index", field.Index);
                builder.AddComponentParameter(4, "After", field.After);
                // Keying on the open object makes Blazor compare keys with Equals. When a
                // different item is opened, the old drawer is disposed and a fresh one is built,
                // rather than reused with state left over from the last item.
                builder.SetKey(field);
                builder.CloseComponent();
                break;

            case FeOpenSection section:
                builder.OpenComponent<FdSectionDrawer>(5);
                builder.AddComponentParameter(6, "Ctx", Ctx);
                builder.AddComponentParameter(7, "Index", section.Index);
                builder.SetKey(section);
                builder.CloseComponent();
                break;

            case FeOpenStep step:
                builder.OpenComponent<FdStepDrawer>(8);
                builder.AddComponentParameter(9, "Ctx", Ctx);
                builder.AddComponentParameter(10, "Index", step.Index);
                builder.SetKey(step);
                builder.CloseComponent();
                break;

            case FeOpenOutcome outcome:
                builder.OpenComponent<FdOutcomeDrawer>(11);
                builder.AddComponentParameter(12, "Ctx", Ctx);
                builder.AddComponentParameter(13, "Index", outcome.Index);
                builder.SetKey(outcome);
                builder.CloseComponent();
                break;

            case FeOpenSuggestion suggestion:
                builder.OpenComponent<FdSuggestionDrawer>(14);
                builder.AddComponentParameter(15, "Ctx", Ctx);
                builder.AddComponentParameter(16, "Index", suggestion.Index);
                builder.SetKey(suggestion);
                builder.CloseComponent();
                break;

            case FeOpenLink link:
                builder.OpenComponent<FdLinkDrawer>(17);
                builder.AddComponentParameter(18, "Ctx", Ctx);
                builder.AddComponentParameter(19, "Index", link.Index);
                builder.SetKey(link);
                builder.CloseComponent();
                break;

            case FeOpenTemplate template:
                builder.OpenComponent<FdTemplateDrawer>(20);
                builder.AddComponentParameter(21, "Ctx", Ctx);
                builder.AddComponentParameter(22, "Index", template.Index);
                builder.SetKey(template);
                builder.CloseComponent();
                break;

            // Only the type is matched here, since this drawer takes no index. It also sets no
            // key, so switching between two publish opens keeps the same drawer instance.
            case FeOpenPublish:
                builder.OpenComponent<FdPublishDrawer>(23);
                builder.AddComponentParameter(24, "Ctx", Ctx);
                builder.AddComponentParameter(25, "Publish", Publish);
                builder.CloseComponent();
                break;
        }
    }
}
