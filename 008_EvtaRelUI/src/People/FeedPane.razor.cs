using EvtaRel.UI.Manager;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.People;

/// <summary>
/// The caseload feed pane. It shows the Manager's caseload feed inside the grid-manager
/// shell. It forwards the review and caseload-changed callbacks that the folder host
/// gives it.
/// </summary>
public class FeedPane : ComponentBase
{
    /// <summary>Open a client's Data Entry.</summary>
    [Parameter]
    public EventCallback<int> OnReview { get; set; }

    /// <summary>
    /// The feed re-ranks after a response is recorded. This callback lets the folder list
    /// and the footer counts follow.
    /// </summary>
    [Parameter]
    public EventCallback<bool> CaseloadChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "people-pane");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "gm-grid");
        // The inner feed keeps its own state under this key, so each pane needs a distinct key.
        // Both callbacks go through unchanged, so the folder host stays the only one that handles
        // review and re-ranking.
        builder.OpenComponent<CaseloadFeed>(4);
        builder.AddComponentParameter(5, "StateKey", "people.feed");
        builder.AddComponentParameter(6, "OnReview", OnReview);
        builder.AddComponentParameter(7, "CaseloadChanged", CaseloadChanged);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}
