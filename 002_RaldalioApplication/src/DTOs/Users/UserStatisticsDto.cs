/*
 * Total count of people plus named breakdowns, which default to empty, not null.
 */
namespace Raldalio.Application.DTOs.Users;

public sealed record UserStatisticsDto
{
    public int TotalPeople { get; init; }
    public IReadOnlyList<StatisticBreakdownDto> Breakdowns { get; init; } = Array.Empty<StatisticBreakdownDto>();
}
