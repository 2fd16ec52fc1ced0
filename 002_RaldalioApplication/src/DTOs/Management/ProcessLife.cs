namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// Сведения о текущем процессе из <c>management.process_life</c>:
/// <paramref name="StartedUtc"/> — момент старта процесса,
/// <paramref name="PreviousStop"/> — как завершился предыдущий процесс,
/// <paramref name="WarmupMs"/> — длительность прогрева (null, пока не замерена),
/// <paramref name="Version"/> — версия сборки.
/// </summary>
public sealed record ProcessLife(
    DateTime StartedUtc,
    ProcessStopKind PreviousStop,
    int? WarmupMs,
    string Version);
