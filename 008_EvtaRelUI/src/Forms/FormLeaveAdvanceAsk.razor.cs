/*
 * Shows one of two offers from a leave preview. When the preview has advance words, they are
 * shown, along with a button that hands the advance id to OnOpen if there is one. Otherwise, if
 * asking is allowed and a parent has bound OnOpen, an explanation and an ask button appear.
 * AskAsync sends the ask for the preview's record, keeps any problem text in _failure, and hands a
 * started id to OnOpen. _busy disables the ask button while that call runs, and _failure is shown
 * after whichever offer was rendered.
 */
using System;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Client;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Forms;

/// <summary>
/// Shows the leave-in-advance line for a day of leave. If a request has already been made, this leads to it. If none has
/// been made and one may be asked for, this offers to ask a manager for it.
/// </summary>
public class FormLeaveAdvanceAsk : ComponentBase
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The day being looked at.</summary>
    [Parameter, EditorRequired]
    public LeavePreviewDto Preview { get; set; } = default!;

    /// <summary>Lead to the record the answer turned into.</summary>
    [Parameter]
    public EventCallback<int> OnOpen { get; set; }

    [Parameter] public bool Phone { get; set; }

    private bool _busy;
    private string? _failure;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        string asked = Preview.AdvanceWords;
        // Null or empty words fall through to the ask branch, so a preview that has words never
        // offers asking.
        if (!string.IsNullOrEmpty(asked))
        {
            __builder.OpenElement(0, "span");
            __builder.AddContent(1, asked);
            __builder.CloseElement();
            if (Preview.AdvanceId is { } advanceId)
            {
                __builder.OpenElement(2, "span");
                __builder.OpenElement(3, "button");
                __builder.AddAttribute(4, "type", "button");
                __builder.AddAttribute(5, "class", Phone ? "pf-btn" : "fm-lnk");
                // A null value leaves the attribute off, so on a desktop the button carries no
                // data-kind.
                __builder.AddAttribute(6, "data-kind", Phone ? "plain" : null);
                __builder.AddAttribute(7, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnOpen.InvokeAsync(advanceId)));
                __builder.AddContent(8, "Open the leave in advance form");
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        else if (Preview.CanAskAdvance && OnOpen.HasDelegate)
        {
            __builder.AddMarkupContent(9, "<span>If a manager has agreed you can use leave still building up, ask for it first: payroll then pays what is over as annual leave.</span>\r\n    ");
            __builder.OpenElement(10, "span");
            __builder.OpenElement(11, "button");
            __builder.AddAttribute(12, "type", "button");
            __builder.AddAttribute(13, "class", Phone ? "pf-btn" : "fm-btn");
            __builder.AddAttribute(14, "data-kind", Phone ? "secondary" : null);
            // The button is disabled while a call runs, so a second click cannot send a second ask
            // before the first answers.
            __builder.AddAttribute(15, "disabled", _busy);
            __builder.AddAttribute(16, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, AskAsync));
            __builder.AddContent(17, "Ask to use leave in advance");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        if (_failure is not null)
        {
            __builder.OpenElement(18, "span");
            __builder.AddAttribute(19, "role", "alert");
            __builder.AddContent(20, _failure);
            __builder.CloseElement();
        }
    }

    private async Task AskAsync()
    {
        // With no record id, nothing is sent and any earlier failure stays shown.
        if (Preview.RecordId is not { } recordId) return;

        _busy = true;
        _failure = null;

        try
        {
            LeaveAdvanceResultDto result = await Api.AskLeaveAdvanceAsync(recordId);
            if (result.Problem is { } problem) _failure = problem;
            // A problem and a started id can both come back: the problem is kept and the record is
            // still opened.
            if (result.StartedId is { } started) await OnOpen.InvokeAsync(started);
        }
        catch (Exception ex)
        {
            // ApiException messages are shown as they are; any other exception gets a fixed
            // message.
            _failure = ex is ApiException ? ex.Message : "The server did not answer. Nothing was changed.";
        }
        finally
        {
            _busy = false;
        }
    }
}
