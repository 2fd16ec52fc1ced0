using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Core.Comms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// settings-redesign, What is said: the invitation that goes to someone asking them to set their Raldalio login up.
/// <para>The email subject, the email and the text can be drafted here. The parts in braces are inserted with the Insert chips, the result is previewed as it is sent,
/// and a test can be sent to the signed-in admin.</para>
/// </summary>
public partial class InvitationWordingSection
{
    [Parameter, EditorRequired] public InvitationWordingDraft Draft { get; set; } = default!;
    [Parameter] public EventCallback OnChanged { get; set; }
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>Which box the Insert chips should place their braced text into. The chips go where the caret last was, so this is the switch that picks the box.</summary>
    private Into _into = Into.Email;
    private enum Into { Subject, Email, Text }

    /// <summary>Every part, for the email.</summary>
    private static readonly IReadOnlyList<DsInsertChips.Item> AllParts = DsInsertChips.Braced([.. InvitationWording.Parts]);

    /// <summary>No button to click, for a box that does not send one.</summary>
    private static readonly IReadOnlyList<DsInsertChips.Item> NoButton =
        DsInsertChips.Braced([.. InvitationWording.Parts.Where(p => p != "button")]);

    /// <summary>The chips for <see cref="_into"/>'s box: every part for the email, and all but the button for the subject and the text.</summary>
    private IReadOnlyList<DsInsertChips.Item> Chips =>
        _into == Into.Email ? AllParts : NoButton;

    private string InsertLabel => _into switch
    {
        Into.Subject => "Insert into the subject",
        Into.Text => "Insert into the text",
        _ => "Insert into the email",
    };

    /// <summary>The box the clicked chip is inserted into.</summary>
    private ElementReference Target() => _into switch
    {
        Into.Subject => _subject,
        Into.Text => _text,
        _ => _email,
    };

    private ElementReference _subject, _email, _text;

    /// <summary>The preview email wrapped into a whole document, on white, for the iframe to render.</summary>
    private string Frame => "<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body style=\"margin:0;padding:16px;background:#ffffff\">" + Draft.PreviewHtml + "</body></html>";

    /// <summary>
    /// Every box's input goes through here, applying the edit before the parent hears of it, so the
    /// parent always sees the new value.
    /// </summary>
    private async Task Changed(Action change)
    {
        change();
        // Any edit clears the last test result, so a message about an earlier draft is never shown
        // beside a changed one.
        _tested = null;
        await OnChanged.InvokeAsync();
    }

    private bool _testing;
    private string? _tested;

    /// <summary>Sends a test of the drafted wording to the signed-in admin, and shows where it went or what stopped it.</summary>
    private async Task TestAsync(string channel)
    {
        _testing = true;
        // The previous result is cleared before sending, so while the request runs no message from
        // an earlier test is shown.
        _tested = null;
        try
        {
            var result = await Draft.TestAsync(Api, channel);
            // A returned problem is shown as it stands; only when there is none does the line name
            // the channel and where the test went.
            _tested = result.Problem ?? $"A test {(channel == "Text" ? "text" : "email")} has gone to {result.To}.";
        }
        catch (Exception ex)
        {
            // A failed send is turned into a message for the admin rather than left to escape the
            // handler.
            _tested = ex.ToUserMessage();
        }
        finally
        {
            // The buttons are enabled again whether the send worked, reported a problem or threw.
            _testing = false;
        }
    }
}
