using System.Text.RegularExpressions;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Client;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Raldalio.Core.Agreements;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Agreements;

public partial class AgreementCells : ComponentBase, IDisposable
{
    private KeptLoad? _kept;
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    [Parameter, EditorRequired] public int ClientId { get; set; }
    [Parameter, EditorRequired] public int LineId { get; set; }
    [Parameter] public string LineName { get; set; } = string.Empty;
    /// <summary>True when the line is joined, so its two parts sit side by side. False keeps
    /// the list under the line name.</summary>
    [Parameter] public bool Joined { get; set; }

    /// <summary>Drops a time of day that follows a comma, such as ", 2:09pm", from the line.</summary>
    public static string WithoutTimes(string line) =>
        Regex.Replace(line, @",\s*\d{1,2}(:\d{2})?\s*(am|pm)", string.Empty,
            RegexOptions.IgnoreCase);

    /// <summary>The hazard line without times, followed by the address it covers when there is one.</summary>
    public static string HazardLine(string line, string address) =>
        string.IsNullOrWhiteSpace(address)
            ? WithoutTimes(line)
            : WithoutTimes(line) + " · " + address;

    /// <summary>True for an ended line. Its cells show the agreements only, without the hazard
    /// assessment.</summary>
    [Parameter] public bool Ended { get; set; }
    /// <summary>
    /// Ended lines hide the hazard cell, so the label names agreements only.
    /// </summary>
    private string Label => Ended ? "Agreements for " + LineName : "Agreement and hazard assessment for " + LineName;
    [Parameter] public EventCallback<AgreementOpen> OnOpen { get; set; }
    [CascadingParameter] public ProfileContext Ctx { get; set; } = default!;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;
    public void Dispose() => _freshnessSource?.Dispose();

    private LineAgreementCellsDto? _cells;
    private string? _failure;
    private int _loadedFor;

    protected override async Task OnParametersSetAsync()
    {
        // Registers once per component; the source is released in Dispose. A freshness reload may
        // come from outside the render loop, hence InvokeAsync.
        _freshnessSource ??= Freshness?.Register(async () => { await LoadAsync(); await InvokeAsync(StateHasChanged); });
        // Parameters are set again on every parent render, so a fetch runs only when LineId
        // changes; the first run always loads because the id 0 never reaches this check as a real
        // line. Clearing _cells first keeps the old line's cells from showing under the new line.
        if (_loadedFor == LineId) return;
        _loadedFor = LineId;
        _cells = null;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // The line is captured before the await so a result or error that arrives after LineId
        // changed is dropped rather than shown under another line.
        var line = LineId;
        _failure = null;
        try
        {
            await Kept.RunAsync(
                KeptScreens.Key(KeptKeys.Person(ClientId) + "agreement-cells", line),
                () => Api.GetLineAgreementCellsAsync(ClientId, line),
                cells => { if (line == LineId) _cells = cells; _freshnessSource?.Loaded(); },
                StateHasChanged);
        }
        catch (Exception ex) { if (line == LineId) _failure = ex.ToUserMessage(); }
    }

    private Task OpenAgreementAsync()
    {
        // Nothing to open until the cells have loaded.
        if (_cells is not { } c) return Task.CompletedTask;
        return OnOpen.InvokeAsync(new AgreementOpen(LineId,
            c.Agreement.AgreementId,
            c.Agreement.Generates ? AgreementOpenKind.Immediate : AgreementOpenKind.List));
    }

    /// <summary>
    /// The reload callback refreshes this line's cells once the hazard screen is done, whether it
    /// confirmed, redid or only read.
    /// </summary>
    private void Hazard(HazardMode mode) => Ctx.OpenHazard?.Invoke(
        new HazardOpen(ClientId, mode, async () => { await LoadAsync(); StateHasChanged(); }));
}
