using Raldalio.Application.DTOs.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

/// <summary>One place to see, and change, exactly what a new staff member receives.</summary>
/// <remarks>
/// Built from <see cref="InvitePreviewDto"/>, so what is shown here is what will go.
/// Each message is shown one per card as it will be delivered, including who it goes to.
/// Once the messages have gone, <see cref="Sent"/> appears with their real status, and
/// the person is offered to cancel the link or send the whole set again.
/// </remarks>
public partial class NewStaffSendReview : ComponentBase
{
    private bool _busy;
    private string? _failure;

    /// <summary>What is about to go out.</summary>
    [Parameter] public InvitePreviewDto? Preview { get; set; }
    /// <summary>What has gone, with its real status afterwards.</summary>
    [Parameter] public List<SentMessageDto>? Sent { get; set; }
    /// <summary>Whether the invitation can be sent again.</summary>
    [Parameter] public bool CanSendAgain { get; set; }
    /// <summary>
    /// Only offered once Sent is set, like CanSendAgain.
    /// </summary>
    [Parameter] public bool CanRevoke { get; set; }
    /// <summary>A failure to send, shown in the footer of the panel.</summary>
    [Parameter] public string? Failure { get; set; }
    /// <summary>
    /// Also used as the dialog's accessible label.
    /// </summary>
    [Parameter, EditorRequired] public string Title { get; set; } = "";
    [Parameter] public string To { get; set; } = "";

    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback OnSend { get; set; }
    [Parameter] public EventCallback OnSendAgain { get; set; }
    [Parameter] public EventCallback OnRevoke { get; set; }
    /// <summary>The job offer and agreement that were sent, for the Employment line.</summary>
    [Parameter] public EmploymentRecordDto? Employment { get; set; }

    /// <summary>
    /// Only reachable once the offer was accepted and a copy document id exists.
    /// </summary>
    [Parameter] public EventCallback OnOpenCopy { get; set; }

    /// <summary>Dates are shown as stored, in a fixed culture.</summary>
    private static readonly System.Globalization.CultureInfo Nz =
        System.Globalization.CultureInfo.InvariantCulture;
    private static string Stamp(DateTime at) => at.ToString("d MMM yyyy HH:mm", Nz);

    /// <summary>
    /// Each time the parent passes parameters, the shown failure is reset to Failure, so the panel
    /// only shows what the parent currently reports.
    /// </summary>
    protected override void OnParametersSet() => _failure = Failure;

    /// <summary>
    /// With no Preview, the panel is showing what was sent, so the footer describes that instead.
    /// </summary>
    private string Foot => Preview?.Foot ?? "Exactly what went, as it went";

    /// <summary>Marks the panel busy while the action runs, so its buttons are disabled.</summary>
    private async Task Run(EventCallback act)
    {
        // Set before awaiting so every action button is disabled, and Send reads "Sending…", for
        // the whole call. This blocks a second click from starting another send or revoke.
        _busy = true;
        // The finally clears the busy flag even when the callback throws, so the buttons are never
        // left disabled.
        try { await act.InvokeAsync(); }
        finally { _busy = false; }
    }
}
