namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// Суммарка «медленные запросы за окно» — агрегат
/// <c>management.slow_query</c> за окно:
/// число строк + самая медленная по длительности + её таблица.
/// Пустое окно = нули/null, не исключение.
/// </summary>
public sealed record SlowQueryWindow(
    int Count,
    int? SlowestMs,
    string? SlowestTable);
