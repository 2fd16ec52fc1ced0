using Raldalio.Application.DTOs.Mail;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Mail;

/// <summary>
/// Where the start of a thread opens, in every window. The main window's host
/// (<see cref="WithSlideouts"/>) has the threads slideout, <see cref="MailReplySlideout"/>, beside it.
/// </summary>
public class MailStartHost : ComponentBase, IDisposable
{
    /// <summary>Set by the main window, which places <see cref="MailReplySlideout"/> beside this host.</summary>
    [Parameter] public bool WithSlideouts { get; set; }

    [Inject] private MailStartPanel Start { get; set; } = null!;

    protected override void OnInitialized() => Start.Changed += OnChanged;

    private void OnChanged() => _ = InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MailNewDrawer>(0);
        builder.AddComponentParameter(1, "Open", Start.IsOpen);
        builder.AddComponentParameter(2, "Opening", Start.Opening);
        builder.AddComponentParameter(3, "OnPage", Start.OnPage);
        builder.AddComponentParameter(4, "OnClose", EventCallback.Factory.Create(this, Start.Close));
        builder.AddComponentParameter(5, "Started", (Func<MailSentDto, Task<bool>>)Start.StartedAsync);
        builder.CloseComponent();
    }

    public void Dispose() => Start.Changed -= OnChanged;
}
