/*
 * Renders a countdown to a mail message's release time by handing ReleaseAt, the MailRules hold
 * span and text for the running and finished states to DsCountdown.
 */
using EvtaRel.UI.Components;

using Raldalio.Core.Mail;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The countdown to send.
/// </summary>
public class MailCountdown : ComponentBase
{
    [Parameter, EditorRequired] public DateTime ReleaseAt { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsCountdown>(0);
        builder.AddComponentParameter(1, "Until", ReleaseAt);
        builder.AddComponentParameter(2, "Span", MailRules.Hold);
        // Words and Said get delegates that take an int. The two Done values are fixed strings.
        builder.AddComponentParameter(3, "Words", (Func<int, string>)MailWords.Countdown);
        builder.AddComponentParameter(4, "DoneWords", "Sending…");
        builder.AddComponentParameter(5, "Said", (Func<int, string>)MailWords.CountdownSaid);
        builder.AddComponentParameter(6, "DoneSaid", "Sending it now.");
        builder.CloseComponent();
    }
}
