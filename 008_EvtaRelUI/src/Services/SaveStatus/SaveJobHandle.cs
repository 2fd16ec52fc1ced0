namespace EvtaRel.UI.Services.SaveStatus;

using System.Threading.Tasks;

/// <summary>
/// One long job's hold on the state, same as <see cref="SaveStatusHandle"/> but carrying the
/// progress a job reports rather than a spinner with a duration.
/// </summary>
public sealed class SaveJobHandle
{
    /// <summary>What a host that registered nothing is handed, so a job needs no special case.</summary>
    public static readonly SaveJobHandle Inert = new(null, 0);

    private readonly SaveStatusState? _state;
    /// <summary>
    /// There is no ended flag, so a second ending is stopped only by the generation check in the
    /// state.
    /// </summary>
    private readonly int _generation;

    internal SaveJobHandle(SaveStatusState? state, int generation)
    {
        _state = state;
        _generation = generation;
    }

    /// <summary>Whether the job is still the one the bar reports, so callback-driven progress stops once it is not.</summary>
    public bool IsLive => _state is not null && _state.IsCurrent(_generation);

    /// <summary>
    /// How far along the job is, 0 to 1, or unknown while it has not been measured. The words are
    /// produced by the panel that knows what it is counting, never by the bar.
    /// </summary>
    public void Report(double? progress, string? progressText, string? step = null) =>
        _state?.Report(_generation, progress, progressText, step);

    /// <summary>The job got somewhere, and <paramref name="open"/> is how the person gets there.</summary>
    public Task CompletedAsync(string title, string? detail = null, string? openLabel = null, Action? open = null) =>
        _state?.CompletedAsync(_generation, title, detail, openLabel, open) ?? Task.CompletedTask;

    /// <summary>The job stopped before it was done, and says so plainly.</summary>
    public Task FailedAsync(string reason) =>
        _state?.FailedAsync(_generation, reason) ?? Task.CompletedTask;
}
