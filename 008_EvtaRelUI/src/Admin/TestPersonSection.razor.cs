/*
 * Gives an administrator a guarded way to start a test person again. Nothing renders unless
 * AccessRecordRules.MayStartAgain allows it for Record with the Holds check. The Start again
 * button only opens a DsConfirm by setting _asking, and accepting runs StartAgainAsync. That
 * method calls the API and keeps either the returned result or a failure message for the next
 * render. OnParametersSet clears this state when a different person's record arrives, using
 * _shownFor to tell a new record from a repeat render of the same one.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Start a marked test person again, undoing their set-up so it can be run again, while their record
/// and app switches stay as they are.
/// </summary>
public class TestPersonSection : ComponentBase
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The person's record, from the staff list.</summary>
    [Parameter, EditorRequired] public AccessUserDto Record { get; set; } = default!;

    /// <summary>The administration's own permission test, used to decide whether the section shows.</summary>
    [Parameter, EditorRequired] public Func<string, bool> Holds { get; set; } = _ => false;

    /// <summary>Raised after the person has been started again.</summary>
    [Parameter] public EventCallback OnStartedAgain { get; set; }

    /// <summary>
    /// _asking drives the confirmation's Open, and _busy disables the button while the call runs.
    /// </summary>
    private bool _asking;
    private bool _busy;
    /// <summary>
    /// Last successful outcome, shown until a newer success or a different record replaces it.
    /// </summary>
    private StartAgainResultDto? _result;
    private string? _failure;
    /// <summary>
    /// UserId of the record the state above belongs to. It starts at 0.
    /// </summary>
    private int _shownFor;

    /// <summary>Renders the section, the outcome of the last try and the confirmation.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any markup leaves the section empty, but OnParametersSet still tracks
        // which record is shown.
        if (!AccessRecordRules.MayStartAgain(Record, Holds))
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "adm-sec");
        builder.OpenComponent<DsCardHead>(2);
        builder.AddComponentParameter(3, "Title", "Test person");
        builder.AddComponentParameter(4, "Level", 3);
        builder.AddComponentParameter(5, "State", "Test record");
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n        ");
        builder.AddMarkupContent(7, "<div class=\"tm-k\">Start again undoes their set-up, so you can run it again from the start, on the same phone if you like.</div>");

        // A failed try after a success leaves the older result shown beside the new failure.
        if (_result is { } result)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tm-k");
            builder.AddAttribute(10, "role", "status");
            builder.AddContent(11, result.Says);
            builder.CloseElement();
            // The list of undone items is left out when the server reports none.
            if (result.Undone.Count > 0)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "adm-rows");
                builder.AddAttribute(14, "role", "list");
                builder.AddAttribute(15, "aria-label", "What was undone");
                foreach (var item in result.Undone)
                {
                    builder.OpenElement(16, "span");
                    builder.AddAttribute(17, "class", "tm-k");
                    builder.AddAttribute(18, "role", "listitem");
                    builder.AddContent(19, item);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        if (_failure is { } failure)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tm-k");
            builder.AddAttribute(22, "role", "alert");
            builder.AddContent(23, failure);
            builder.CloseElement();
        }

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "adm-recstrip");
        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "type", "button");
        builder.AddAttribute(28, "class", "tm-btn");
        builder.AddAttribute(29, "data-t", "danger");
        // Disabled while a call runs, so the button cannot start a second request.
        builder.AddAttribute(30, "disabled", _busy);
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _asking = true));
        builder.AddContent(32, "Start again");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<DsConfirm>(33);
        builder.AddComponentParameter(34, "Open", _asking);
        builder.AddComponentParameter(35, "Title", "Start " + Record.FullName + " again?");
        builder.AddComponentParameter(36, "Danger", true);
        builder.AddComponentParameter(37, "ConfirmLabel", "Start again");
        builder.AddComponentParameter(38, "Body", "Their waiting invitation, prepared phone and phone set-up codes are cancelled, their phones are taken off, they are signed out everywhere, and their Raldalio account is retired, so its sign-in name and email can be used again. Their record and app switches stay as they are.");
        // Confirming runs StartAgainAsync. Cancelling only closes the dialog and keeps any earlier
        // outcome.
        builder.AddComponentParameter(39, "OnConfirm", EventCallback.Factory.Create(this, StartAgainAsync));
        builder.AddComponentParameter(40, "OnCancel", EventCallback.Factory.Create(this, () => _asking = false));
        builder.CloseComponent();
    }

    /// <summary>A new record clears the last outcome and any open confirmation.</summary>
    protected override void OnParametersSet()
    {
        // Same person means the parameters were set again by a parent render, so the shown outcome
        // and any open dialog are kept.
        if (_shownFor == Record.UserId)
        {
            return;
        }

        _shownFor = Record.UserId;
        _result = null;
        _failure = null;
        _asking = false;
    }

    /// <summary>Asks the server to start the person again, once the confirmation is accepted.</summary>
    private async Task StartAgainAsync()
    {
        // The dialog closes, the button disables and any old failure clears before the await, so
        // the section shows this state during the call.
        _asking = false;
        _busy = true;
        _failure = null;
        try
        {
            var outcome = await Api.StartTestPersonAgainAsync(Record.UserId);
            // A reply with Done false is a refusal rather than an exception. Its Says text becomes
            // the failure, and the earlier result is kept.
            if (outcome.Done)
            {
                _result = outcome;
                // The page is told only on success.
                await OnStartedAgain.InvokeAsync();
            }
            else
            {
                _failure = outcome.Says;
            }
        }
        catch (Exception ex)
        {
            // Any thrown error, such as a failed request, becomes a message in the section instead
            // of escaping the handler.
            _failure = ex.ToUserMessage();
        }
        finally
        {
            // Runs on every path, so the button comes back even after a failure.
            _busy = false;
        }
    }
}
