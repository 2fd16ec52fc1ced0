using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Json;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline;

/// <summary>The outcome of one read from the sealed copy.</summary>
/// <param name="Outcome">Whether the value was found, unreadable or not in the copy.</param>
/// <param name="Value">The value read, when found.</param>
/// <param name="Failure">Why the copy could not be read, when unreadable.</param>
public sealed record CopyRead<T>(CopyReadOutcome Outcome, T? Value, SealFailure? Failure)
    where T : class
{
    /// <summary>A value the copy holds.</summary>
    public static CopyRead<T> Of(T value) =>
        new(CopyReadOutcome.Found, value ?? throw new ArgumentNullException(nameof(value)), null);

    /// <summary>A read that failed on the copy's seal.</summary>
    public static CopyRead<T> Unreadable(SealFailure failure) =>
        new(CopyReadOutcome.Unreadable, null, failure);

    /// <summary>Whether the value was found.</summary>
    public bool Found => Outcome == CopyReadOutcome.Found;

    /// <summary>Nothing of this kind is in the copy.</summary>
    public static CopyRead<T> NotInCopy { get; } = new(CopyReadOutcome.NotInCopy, null, null);
}

/// <summary>The generation of a copy, when it was built, and until when it may be used.</summary>
public sealed record CopyAsOf(int Generation, DateTime BuiltAtUtc, DateTime? UsableUntilUtc);

/// <summary>One sitting's opened, read-only copy.</summary>
public interface IOpenedCopy : IDisposable
{
    /// <summary>The copy's generation and build time.</summary>
    CopyAsOf AsOf { get; }

    /// <summary>One person from the copy.</summary>
    Task<CopyRead<CopyPerson>> PersonAsync(int personId, CancellationToken cancellationToken = default);

    /// <summary>The directory held in the copy.</summary>
    Task<CopyRead<CopyDirectory>> DirectoryAsync(CancellationToken cancellationToken = default);

    /// <summary>The reference data held in the copy.</summary>
    Task<CopyRead<CopyReference>> ReferenceAsync(CancellationToken cancellationToken = default);

    /// <summary>The key holders held in the copy.</summary>
    Task<CopyRead<CopyHolder>> HolderAsync(CancellationToken cancellationToken = default);

    /// <summary>The sitting's deadlines.</summary>
    Task<CopyRead<CopyDeadlines>> DeadlinesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// The board rosters.  Defaults to <see cref="CopyRead{T}.NotInCopy"/>.
    /// </summary>
    public Task<CopyRead<CopyRoster>> RosterAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(CopyRead<CopyRoster>.NotInCopy);
}

/// <summary>The null object for a closed sitting — every member answers nothing.</summary>
public sealed class ClosedOfflineSitting : IOfflineSitting
{
    /// <inheritdoc />
    public OfflineSittingPhase Phase => OfflineSittingPhase.Closed;

    /// <inheritdoc />
    public IOpenedCopy? Copy => null;

    /// <inheritdoc />
    public CopyAsOf? AsOf => null;

    /// <inheritdoc />
    public DateTime? UsableUntilUtc => null;

    /// <inheritdoc />
    public DateTime? ClosesAtUtc => null;

    /// <inheritdoc />
    public event Action? Changed { add { } remove { } }
}

/// <summary>Answers no request offline.</summary>
public sealed class NoOfflineAnswers : IOfflineAnswers
{
    /// <inheritdoc />
    public bool TryAnswer(HttpRequestMessage request, [NotNullWhen(true)] out Task<HttpResponseMessage?>? answer)
    {
        // The out parameter must be assigned on every path. Null is allowed here because the
        // NotNullWhen(true) contract only promises a non-null task when the method returns true.
        answer = null;
        // Every request is declined without looking at it, whatever its method or address, and no
        // exception is thrown. A false result tells the caller that answer holds nothing and must
        // not be awaited.
        return false;
    }
}
