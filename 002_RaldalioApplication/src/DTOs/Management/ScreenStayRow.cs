namespace Raldalio.Application.DTOs.Management;

/// <summary>One screen's time people held it.</summary>
public sealed record ScreenStayRow(
    string Screen,
    int Opens,
    int People,
    int MedianMs,
    int P95Ms,
    int LongestMs);
