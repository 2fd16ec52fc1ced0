using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core.Forms;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Forms;

// The start pane of the Forms page: the form types that can be started,
// whether each is yours to file, and the drafts you left.
public partial class FormStartPane : ComponentBase
{
    [Parameter] public EventCallback OnBack { get; set; }
    [Parameter] public EventCallback<int> OnOpen { get; set; }
    [Parameter] public bool Reporting { get; set; }

    // True when the worker can file an incident report.
    private bool CanReport => _types?.Any(t =>
        t.Key == "incident" && t.CanFile) == true;

    private static bool ReportReplaces(string key) =>
        key is "incident" or "accident";

    private void Tick(string kind)
    {
        // Toggles membership: a kind already ticked is removed, otherwise it is added.
        if (!_ticks.Remove(kind)) _ticks.Add(kind);
    }

    private KeptLoad? _kept;
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    // The form types and the form list, read together.
    private sealed record StartRead(
        List<FormTypeSummaryDto> Types,
        List<FormListRowDto> Rows);
    private List<FormTypeSummaryDto>? _types;
    private List<FormListRowDto> _drafts = new();
    private string? _failure;
    private string? _message;
    private bool _busy;
    private bool _reporting;
    private bool _reportAsked;
    private int? _clientId;
    private string? _clientName;
    private (string Key, FormDraftFoundDto Found)? _found;
    private readonly HashSet<string> _ticks = new();

    private bool CanFileAccident => _types?.Any(t =>
        t.Key == "accident" && t.CanFile) == true;

    protected override async Task OnInitializedAsync()
    {
        try
        {
            await Kept.RunAsync("forms.start",
                async () =>
                {
                    // Both requests are started before either is awaited, so the two reads overlap
                    // instead of running one after the other.
                    var types = Api.GetFormTypesAsync();
                    var rows = Api.GetFormsAsync();
                    return new StartRead(await types, await rows);
                },
                read =>
                {
                    _types = read.Types;
                    // Only the worker's own open drafts are kept, newest first.
                    _drafts = read.Rows
                        .Where(r => r.State == FormRecordState.Open && r.IsMine)
                        .OrderByDescending(r => r.ModifiedAt).ToList();
                    if (Reporting && !_reportAsked && _types != null)
                    {
                        // Set before deciding so the reporting prompt is decided only once, even
                        // when this callback runs again for a later read; types must be loaded
                        // first or CanReport would read false.
                        _reportAsked = true;
                        _reporting = CanReport;
                    }
                }, StateHasChanged);
        }
        catch (Exception ex)
        {
            // Errors from the API keep their own message; anything else is shown as a connection
            // failure.
            _failure = ex is ApiException api ? api.Message
                : "The server did not answer. Check the connection and try again.";
        }
    }

    // What the type involves, said in one line, with the form's steps in
    // the order the worker will take them. System steps are left out. The
    // client half reads "About a client" when it is required, "About a
    // client, or not" when the form offers it blank, and "About you"
    // otherwise.
    private static string Describe(FormTypeSummaryDto t)
    {
        var steps = t.Body.Steps.Where(s => !s.System)
            .Select(s => s.Name).ToList();
        var about = t.Body.Settings.Client switch
        {
            FormClientRule.Required => "About a client",
            FormClientRule.Optional => "About a client, or not",
            _ => "About you"
        };
        // With no visible steps the line reads "About you · closes when sent"; with steps A and B
        // it reads "About you · then A, then B".
        return steps.Count == 0
            ? $"{about} · closes when sent"
            : $"{about} · then " + string.Join(", then ", steps);
    }

    // "Carry on" continues the draft that was already there.
    private async Task CarryOnAsync()
    {
        if (_found is not { } f) return;
        // Cleared before awaiting so a second click during the await finds nothing and returns.
        _found = null;
        await OnOpen.InvokeAsync(f.Found.Id);
    }

    // "Start fresh" abandons it and starts again.
    private async Task StartNewAsync()
    {
        if (_found is not { } f) return;
        _found = null;
        await StartAsync(f.Key, replaceDraftId: f.Found.Id);
    }

    private async Task StartAsync(string key, int? clientId = null,
        List<string>? caused = null, bool checkDrafts = false,
        int? replaceDraftId = null)
    {
        _busy = true; _message = null;
        try
        {
            var r = await Api.StartFormAsync(new StartFormRequest(
                key, clientId, caused, null, checkDrafts, replaceDraftId));
            // An id is opened only when the start succeeded; otherwise a found draft is offered
            // back with the key it was found for, so "Start fresh" can retry the same type.
            if (r.Ok && r.NewRecordId is { } id)
                await OnOpen.InvokeAsync(id);
            else if (r.DraftFound is { } found)
                _found = (key, found);
            else
                _message = r.Message;
        }
        catch (Exception ex)
        {
            // Any other failure gets a fixed message saying nothing was started.
            _message = ex is ApiException a ? a.Message
                : "The server did not answer. Nothing was started.";
        }
        finally { _busy = false; }
    }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;
}
