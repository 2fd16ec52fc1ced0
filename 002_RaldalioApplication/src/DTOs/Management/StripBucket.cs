namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// Мини-полоса под карточкой CPU — бакеты <c>management.api_req_bucket</c>:
/// число запросов и p95 на бакет.
/// </summary>
public sealed record StripBucket(DateTime StartUtc, int Requests, int? P95Ms);
