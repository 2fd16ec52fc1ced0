namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// Суммарка «процесс вставал» — агрегат <c>management.process_life</c> за
/// окно: <paramref name="Count"/> — число остановок за окно,
/// <paramref name="Last"/> — последняя завершившаяся остановка,
/// <paramref name="InProgress"/> — остановка, которая ещё не закрыта.
/// <c>null</c> — за окном ни одной остановки этой категории.
/// </summary>
public sealed record StallsSummary(
    int Count,
    StallRow? Last,
    StallRow? InProgress);
