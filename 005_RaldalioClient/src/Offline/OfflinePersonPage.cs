using System.Collections.Immutable;
using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Core.Offline.Copy;

namespace Raldalio.Client.Offline;

/// <summary>
/// A query for one page of the copy's people directory.
/// </summary>
/// <param name="Search">The search text, if any.</param>
/// <param name="Kinds">The person kinds to include.</param>
/// <param name="TeamIds">The teams to filter on.</param>
/// <param name="Page">The page number.</param>
/// <param name="PageSize">Rows per page.</param>
public sealed record CopyPeopleQuery(
    string? Search,
    IReadOnlyList<string> Kinds,
    IReadOnlyList<int> TeamIds,
    int Page,
    int PageSize);

/// <summary>
/// One page of people from the copy, plus the total and held counts.
/// </summary>
public sealed record CopyPeoplePage(
    IReadOnlyList<CopyDirectoryRow> Rows,
    int Total,
    int HeldCount)
{
    /// <summary>The empty page.</summary>
    public static CopyPeoplePage Empty { get; } = new([], 0, 0);
}

/// <summary>The null object for a closed sitting — an empty page.</summary>
public sealed class NoOfflinePeopleReader : IOfflinePeopleReader
{
    /// <inheritdoc />
    public Task<CopyPeoplePage> ReadAsync(CopyPeopleQuery query, CancellationToken cancellationToken = default) =>
        Task.FromResult(CopyPeoplePage.Empty);
}

/// <summary>The null object for a closed sitting — <see cref="CopyRead{T}.NotInCopy"/>.</summary>
public sealed class NoOfflineDeadlinesReader : IOfflineDeadlinesReader
{
    /// <inheritdoc />
    public Task<CopyRead<CopyDeadlines>> ReadAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(CopyRead<CopyDeadlines>.NotInCopy);
}
