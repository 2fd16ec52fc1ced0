/*
 * Fetches the end-early preview whenever the record or the return day changes, passes its problem
 * up to the form, and drops answers that a newer request has overtaken.
 */
using Raldalio.Application.DTOs.Leave;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Forms;

public partial class FormEndEarlyPart : ComponentBase
{
    private (int, DateTime?)? _loaded;
    private int _asked;

    protected override async Task OnParametersSetAsync()
    {
        // The nullable tuple starts as null, so the first call always fetches; later renders with
        // the same record and day do not.
        if (_loaded == (RecordId, Back)) return;
        _loaded = (RecordId, Back);
        // A ticket for this request. If Back moves from Monday to Tuesday during the call, _asked
        // goes from 1 to 2, and Monday's answer, holding 1, is dropped without touching state or
        // telling the form.
        var ask = ++_asked;

        _preview = null;
        _failure = null;
        string? problem;
        try
        {
            var preview = await Api.PreviewLeaveEndEarlyAsync(RecordId, Back);
            if (ask != _asked) return;
            _preview = preview;
            if (preview is null) _failure = "This leave is not one you can open, or it is no longer approved.";
            // The preview's own problem, the failure text when nothing came back, or null.
            problem = preview?.Problem ?? (preview is null ? _failure : null);
        }
        catch (Exception ex)
        {
            if (ask != _asked) return;
            _failure = ex.ToUserMessage();
            problem = _failure;
        }
        await ProblemChanged.InvokeAsync(problem);
    }
}
