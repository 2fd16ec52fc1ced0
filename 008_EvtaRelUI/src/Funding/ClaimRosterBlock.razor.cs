using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Funding;

/// <summary>
/// What the claim was against the agency's roster.
///
/// Advisory. Nothing here is a financial rule, and it never holds the claim or stops it being paid. The
/// shifts it covers are locked nonetheless: they stay as invoiced until the claim is corrected or deleted.
/// </summary>
public partial class ClaimRosterBlock : ComponentBase, IDisposable
{
    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    [Inject] EditorRegistry Editors { get; set; } = null!;
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Parameter, EditorRequired] public ClaimPanel Panel { get; set; } = null!;

    int? _loadedFor;
    int _loadSeq;
    AgencyRosterCheckDto? _check;
    AgencyRosterCheckState? _state;
    bool _dirty;
    bool _saving;
    string? _said;
    IDisposable? _tracked;

    protected override void OnInitialized()
    {
        // The registry is only given a name while there are unsaved roster changes. A null result
        // means nothing is pending for this panel.
        _tracked = Editors.Track(() => _dirty
            ? EditorRegistry.Name("Against the roster", _check?.Reference)
            : null, Lifetime?.Closed ?? CancellationToken.None);
    }

    public void Dispose() => _tracked?.Dispose();

    // A claim that is paid cannot be fixed.
    bool Fixes => _check?.CanFix == true && !Panel.Source.DatePaid.HasValue;
    /// <summary>
    /// Before the roster loads, open lines are counted from the saved check. These are lines that
    /// count against the claim and have no resolution.
    /// </summary>
    int Open => _state?.OpenDifferences
        ?? _check?.Lines.Count(l => AgencyRosterCheckState.CountsAgainst(l.State) && l.Resolution == AgencyLineResolution.None)
        ?? 0;

    protected override async Task OnParametersSetAsync()
    {
        // Loads once per claim id. Re-rendering with the same claim keeps unsaved edits in _state.
        if (_loadedFor == Panel.Source.Id) return;
        _loadedFor = Panel.Source.Id;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // A claim whose read has not been saved has no row yet. That is not a failure.
        var seq = ++_loadSeq;
        var source = Panel.Source;
        _check = null;
        _state = null;
        _dirty = false;

        try
        {
            var check = await Api.GetAgencyRosterCheckAsync(source.Id);
            if (seq != _loadSeq) return;
            _check = check;
            if (_check is null) return;

            var roster = await Api.GetAgencyRosterAsync(_check.AgencyId, _check.ClientId,
                source.ClaimStartDate, source.ClaimEndDate, source.Id);
            if (seq != _loadSeq) return;
            if (roster is not null)
                _state = new AgencyRosterCheckState(roster, AgencyRosterCheckState.ReadingOf(_check),
                    source.ClaimStartDate, source.ClaimEndDate, Raldalio.Core.Time.NzClock.Now,
                    _check.Reference, _check.Lines, _check.Note, _check.ManualAnswer);
        }
        catch (Exception)
        {
            // A failed roster read leaves only the summary and note. The block stays visible if
            // the check itself loaded.
            if (seq == _loadSeq) _state = null;
        }
    }

    private async Task SaveAsync()
    {
        if (_state is null) return;
        _saving = true;
        _said = null;
        try
        {
            var result = await Api.SaveAgencyRosterCheckAsync(Panel.Source.Id, _state.ToRequest());

            // Refused changes take precedence over the count. With 1 changed and 2 added, the
            // message reads "3 shifts changed".
            _said = result.Refused.Count > 0
                ? "Saved. Not changed on the roster: " + string.Join(" ", result.Refused)
                : result.Changed + result.Added != 0
                    ? $"Saved. {result.Changed + result.Added} {((result.Changed + result.Added) == 1 ? "shift" : "shifts")} changed on the roster."
                    : "Saved.";

            // The reload clears _loadedFor first so nothing else treats the claim as current
            // mid-reload, then restores it so the next parameter pass does not load a second time.
            _loadedFor = null;
            await LoadAsync();
            _loadedFor = Panel.Source.Id;
        }
        catch (Exception ex)
        {
            _said = "Not saved: " + ex.ToUserMessage();
        }
        finally
        {
            _saving = false;
        }
    }
}
