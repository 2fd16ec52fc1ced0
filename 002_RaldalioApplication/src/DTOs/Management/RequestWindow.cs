namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// Суммарка «запросы за окно» — агрегат <c>management.api_req_bucket</c> за
/// окно: сумма запросов и ошибок + макс. p95. Пустое окно = нули/null
/// (строки бакетов вообще нет), не исключение.
/// </summary>
public sealed record RequestWindow(int Requests, int? P95Ms, int Errors);
