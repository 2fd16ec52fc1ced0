using EvtaRel.UI.Components;
using EvtaRel.UI.Services.ActingFor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Shell;

/// <summary>
/// Shell-level "acting for this client" band — the direct port of EvtaRelPHMS' mx-band-* markup.
/// A chrome overlay placed once at the shell root (the bottom-CTA / ThemeFlip pattern), so the whole
/// workspace sits below it and reflows via --infx-band-h.
///
/// Hides itself when nobody is acting for a client.
/// </summary>
public class ActingForBand : ComponentBase, IDisposable
{
    [Inject] ActingForState ActingFor { get; set; } = null!;

    /// <summary>Owned by the caller — the entire sign-out path is HomeShell.Logout's already.</summary>
    [Parameter] public EventCallback OnSignOut { get; set; }

    /// <summary>
    /// Repaints when the acting-for state changes elsewhere; Dispose must detach to avoid keeping
    /// this component alive.
    /// </summary>
    protected override void OnInitialized() => ActingFor.Changed += OnChanged;

    public void Dispose() => ActingFor.Changed -= OnChanged;

    /// <summary>
    /// The event may fire off the renderer's context, so StateHasChanged is marshalled through
    /// InvokeAsync; the task is discarded on purpose.
    /// </summary>
    void OnChanged() => _ = InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // When nobody is acting for a client nothing is emitted, so the band takes no space.
        if (ActingFor.IsOn)
        {
            // Sequence numbers are fixed per source position so the diff matches elements across
            // renders; keep them unique and increasing when editing.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "mx-band");
            __builder.AddAttribute(2, "data-tone", "info");
            __builder.AddAttribute(3, "role", "status");
            __builder.AddAttribute(4, "data-acting-for", "1");

            __builder.AddMarkupContent(5, "<span class=\"mx-band-bar\" aria-hidden=\"true\"></span>\r\n        ");

            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "class", "mx-band-word");
            __builder.AddContent(8, ActingForState.Lead(ActingFor.ClientName));
            __builder.CloseElement();

            __builder.AddMarkupContent(9, "\r\n        ");

            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "mx-band-verb");
            __builder.AddAttribute(12, "title", ActingForState.Verb(ActingFor.SignedInAs));
            __builder.AddContent(13, ActingForState.Verb(ActingFor.SignedInAs));
            __builder.CloseElement();

            __builder.AddMarkupContent(14, "\r\n        <span class=\"mx-band-gap\"></span>\r\n        ");

            __builder.OpenComponent<DsButtonControl>(15);
            __builder.AddComponentParameter(16, "Label", "Sign out");
            __builder.AddComponentParameter(17, "Size", "band");
            // The click is forwarded to the caller's callback; this component runs no sign-out
            // logic itself.
            __builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, OnSignOut));
            __builder.CloseComponent();

            __builder.CloseElement();
        }
    }
}
