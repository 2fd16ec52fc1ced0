using EvtaRel.UI.Services.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.UI.Shell;

/// <summary>
/// Drops a claim marker while a record is on screen, and clears it when it goes or changes.
///
/// <para>
/// One claim per record rather than per page: a page can hold more than one open at once, and a single
/// shared claim would vanish as soon as the first of them closed, while the other was still there.
/// </para>
/// </summary>
public class RecordOpen : ComponentBase, IDisposable
{
    [Inject] private IServiceProvider Services { get; set; } = default!;

    [Parameter, EditorRequired] public string Kind { get; set; } = string.Empty;

    /// <summary>The record's id. Null while it has not loaded yet.</summary>
    [Parameter] public object? Id { get; set; }

    /// <summary>A name for it, if there is one, shown instead of the bare id.</summary>
    [Parameter] public string? Label { get; set; }

    private IDisposable? _handle;
    private string? _key;

    protected override void OnParametersSet() => SetClaim();

    private void SetClaim()
    {
        var idText = OpenRecords.IdText(Id);
        // The label is refreshed on every parameter set, even when the claim is unchanged, so a
        // name that loads late still reaches the open-record list.
        if (idText is not null) Services.GetService<OpenRecords>()?.Label(Kind, idText, Label);

        // Kind and id together form the claim key, e.g. "case|42". A null id means no claim while
        // the record loads.
        var key = idText is null ? null : Kind + "|" + idText;
        // Same record as before: the existing claim is kept rather than dropped and re-made.
        if (key == _key) return;

        // The old claim is released before the new one is taken, so a changed record never holds
        // two markers.
        _handle?.Dispose();
        _key = key;
        // If the OpenRecords service is not registered, no claim is made and nothing fails.
        _handle = idText is null ? null : Services.GetService<OpenRecords>()?.Open(Kind, idText);
    }

    public void Dispose() => _handle?.Dispose();
}
