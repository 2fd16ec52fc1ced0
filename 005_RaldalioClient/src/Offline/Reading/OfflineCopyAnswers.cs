using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Text.Json;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.TenantSettings;
using Raldalio.Application.DTOs.Users;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// Answers the routes on the offline allowlist from the readable copy. A route not on it falls
/// through to the network.
/// </summary>
public sealed class OfflineCopyAnswers : IOfflineAnswers
{
    /// <summary>
    /// The web defaults give camelCase names and case-insensitive reading, so the bodies built here
    /// match what the endpoints send.
    /// </summary>
    private static readonly JsonSerializerOptions Json = JsonSerializerOptions.Web;

    private readonly IOfflineSitting _sitting;
    private readonly CopyTrustedClock _clock;
    private readonly IViewingAs? _viewingAs;
    private readonly ILogger? _logger;
    private readonly IReadOnlySet<string>? _drawnByThePage;

    public OfflineCopyAnswers(IOfflineSitting sitting,
        CopyTrustedClock clock,
        IViewingAs? viewingAs = null,
        ILogger<OfflineCopyAnswers>? logger = null,
        IReadOnlySet<string>? drawnByThePage = null)
    {
        _sitting = sitting ?? throw new ArgumentNullException(nameof(sitting));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _viewingAs = viewingAs;
        _logger = logger;
        _drawnByThePage = drawnByThePage;
    }

    #region IOfflineAnswers

    /// <summary>
    /// Answers the request from the copy when its route is on the allowlist. The read runs on the
    /// thread pool and is cancelled by the token the request's options carry, if any.
    /// </summary>
    /// <param name="request">The request, whose options may carry the answer's cancellation
    /// token.</param>
    /// <param name="answer">The answer, or <see langword="null"/> when the request falls
    /// through.</param>
    /// <returns><see langword="true"/> when this build makes the answer, otherwise
    /// <see langword="false"/>.</returns>
    public bool TryAnswer(HttpRequestMessage request, [NotNullWhen(true)] out Task<HttpResponseMessage>? answer)
    {
        answer = null;
        // A null request or a route off the allowlist is left to the network; nothing is started
        // for it.
        if (request is null || !OfflineRouteTable.TryMatch(request, out var route))
        {
            return false;
        }

        PeopleQueryParameters? people = null;
        // A people list whose query cannot be read falls through to the server rather than being
        // answered with a guessed page.
        if (route.Read == OfflineCopyRead.People
            && !PeopleQueryParameters.TryRead(request.RequestUri, out people))
        {
            return false;
        }
        
        // With no token in the options the read cannot be cancelled from outside.
        var cancellationToken = request.Options.TryGetValue(OfflineSittingLink.AnswerCancellation, out var token)
            ? token
            : CancellationToken.None;
        
        // Task.Run keeps the copy read off the caller's thread; a token already cancelled yields a
        // cancelled task without the read ever running.
        answer = Task.Run(() => AnswerAsync(request, route, people, cancellationToken), cancellationToken);
        return true;
    }

    /// <summary>
    /// Opens the readable copy, reads from it, and checks that the copy is still the one in force.
    /// A copy retired partway through means the request needs the connection rather than an answer
    /// read out of a retired copy.
    /// </summary>
    private async Task<HttpResponseMessage> AnswerAsync(
        HttpRequestMessage request, OfflineRouteMatch route, PeopleQueryParameters? people, CancellationToken cancellationToken)
    {
        // No readable copy for the sitting and the viewer means the request goes to the server at
        // once.
        var copy = ReadableCopy.Of(_sitting, _viewingAs)
                   ?? throw CopyReadFailures.NeedsConnection(isRead: true);

        var answer = await ReadAsync(request, route, people, copy, cancellationToken).ConfigureAwait(false);

        // The copy is checked again after the read, since it may have been retired or the viewer
        // changed while it ran.
        if (ReadableCopy.IsStill(copy, _sitting, _viewingAs))
        {
            return answer;
        }

        // Read out of a copy that was replaced partway through, so the answer is dropped.
        answer.Dispose();
        throw CopyReadFailures.NeedsConnection(isRead: true);
    }

    private async Task<HttpResponseMessage> ReadAsync(
        HttpRequestMessage request, OfflineRouteMatch route, PeopleQueryParameters? people, IOpenedCopy copy, CancellationToken ct)
    {
        try
        {
            return route.Read switch
            {
                OfflineCopyRead.Person => Enveloped(request,
                    CopyTranslators.Person(await BundleAsync(copy, route.Id, ct).ConfigureAwait(false),
                        _drawnByThePage)),
                OfflineCopyRead.RecordAccess => Enveloped(request,
                    CopyTranslators.RecordAccess(await BundleAsync(copy, route.Id, ct).ConfigureAwait(false))),
                OfflineCopyRead.Notes => Enveloped(request,
                    CopyTranslators.Notes(await BundleAsync(copy, route.Id, ct).ConfigureAwait(false),
                        await IfHeldAsync(copy.ReferenceAsync(ct)).ConfigureAwait(false))),
                OfflineCopyRead.MeetingPlaces => Enveloped(request,
                    CopyTranslators.MeetingPlaces(await BundleAsync(copy, route.Id, ct).ConfigureAwait(false))),
                OfflineCopyRead.Plan => Enveloped(request,
                    CopyTranslators.Plan(await BundleAsync(copy, route.Id, ct).ConfigureAwait(false))),
                OfflineCopyRead.People => Enveloped(request, await PeopleAsync(copy,
                    people ?? throw CopyReadFailures.NeedsConnection(isRead: true),
                    ct).ConfigureAwait(false)),
                OfflineCopyRead.Permissions => Enveloped(request,
                    CopyTranslators.Permissions(await HolderAsync(copy, ct).ConfigureAwait(false))),
                OfflineCopyRead.Regions => Enveloped(request,
                    CopyTranslators.Regions(await ReferenceAsync(copy, ct).ConfigureAwait(false))),
                OfflineCopyRead.Languages => Enveloped(request,
                    CopyTranslators.Languages(await ReferenceAsync(copy, ct).ConfigureAwait(false))),
                OfflineCopyRead.Ethnicities => Enveloped(request,
                    CopyTranslators.Ethnicities(await ReferenceAsync(copy, ct).ConfigureAwait(false))),
                OfflineCopyRead.Positions => Enveloped(request,
                    CopyTranslators.Positions(await ReferenceAsync(copy, ct).ConfigureAwait(false))),
                OfflineCopyRead.Disabilities => Enveloped(request,
                    CopyTranslators.Disabilities(await ReferenceAsync(copy, ct).ConfigureAwait(false))),
                OfflineCopyRead.Look => Bare(request,
                    CopyTranslators.Look(await HolderAsync(copy, ct).ConfigureAwait(false))),
                OfflineCopyRead.LockMinutes => Enveloped(request,
                    CopyTranslators.LockMinutes(await HolderAsync(copy, ct).ConfigureAwait(false))),
                // OfflineRouteTable.TryMatch only hands back a route in the table above, so this is
                // unreachable unless the two drift; the request then needs the connection.
                _ => throw CopyReadFailures.NeedsConnection(isRead: true),
            };
        }
        // A copy replaced while it is being read has its handle disposed; the request then needs the
        // connection. Any other fault, short of an API error or a cancellation, is logged and
        // reported as an unreadable copy.
        catch (ObjectDisposedException)
        {
            // A disposed handle means the copy was swapped mid-read, which is a need for the
            // connection, not a broken copy.
            throw CopyReadFailures.NeedsConnection(isRead: true);
        }
        catch (Exception ex) when (ex is not ApiException and not OperationCanceledException)
        {
            // Only the read and the exception's type are logged, keeping record contents out of
            // the log.
            _logger?.LogWarning("An answer from the offline copy failed ({Read}, {Exception})",
                route.Read, ex.GetType().Name);
            throw CopyUnreadableException.Fault(ex);
        }
    }

    /// <summary>
    /// The person the route names, with the holder and the copy's clock. A person the copy does not
    /// hold, who is outside the directory's scope, or whose bundle has ended while their directory
    /// row has no end of its own, is not in the copy.
    /// </summary>
    private async Task<CopyBundleView> BundleAsync(IOpenedCopy copy, int? id, CancellationToken ct)
    {
        // A route with no identifier has no bundle to read.
        if (id is not int read)
        {
            throw CopyReadFailures.NotInCopy();
        }

        var person = CopyReadFailures.ValueOrThrow(await copy.PersonAsync(read, ct).ConfigureAwait(false));
        // A person read back under a different id than asked is treated as absent rather than
        // shown as the wrong record.
        if (person.PersonId != read)
        {
            throw CopyReadFailures.NotInCopy();
        }

        var holder = await HolderAsync(copy, ct).ConfigureAwait(false);
        // Scope and endings are judged by the copy's clock, not the device's.
        var now = await _clock.NowAsync(ct).ConfigureAwait(false);
        var directory = CopyReadFailures.ValueOrThrow(await copy.DirectoryAsync(ct).ConfigureAwait(false));
        var row = CopyCovers.RowInScope(directory, read, now);

        // A row with its own end is left to RowInScope; only a row without one falls back to the
        // bundle's end.
        if (row is null
            || CopyCovers.HasNoEndOfItsOwn(row) && CopyCovers.BundleHasEnded(person, now))
        {
            throw CopyReadFailures.NotInCopy();
        }

        return new CopyBundleView(person, holder, now);
    }

    /// <summary>
    /// The user list, paged out of the copy's directory against the copy's clock, with
    /// <see cref="CopyRowBundles"/> deciding which rows can be read and are still held.
    /// </summary>
    private async Task<PagedResult<UserListDto>> PeopleAsync(

        IOpenedCopy copy, PeopleQueryParameters parameters, CancellationToken ct)
    {
        var directory = CopyReadFailures.ValueOrThrow(await copy.DirectoryAsync(ct).ConfigureAwait(false));
        var now = await _clock.NowAsync(ct).ConfigureAwait(false);

        // The row bundles share the same clock reading as the directory page, so both judge rows
        // at one instant.
        var bundles = new CopyRowBundles(copy, now);
        var page = await PeopleQueryResponder.PageAsync(directory, parameters.Query, now,
            parameters.Descending, bundles.NumbersReadableAsync, ct, bundles.StillHeldAsync).ConfigureAwait(false);
        return PeopleQueryResponder.Answer(page, parameters,
            await IfHeldAsync(copy.ReferenceAsync(ct)).ConfigureAwait(false));
    }

    /// <summary>
    /// The signed-in holder the copy was sealed for.
    /// </summary>
    private static async Task<CopyHolder> HolderAsync(IOpenedCopy copy, CancellationToken ct)
        => CopyReadFailures.ValueOrThrow(await copy.HolderAsync(ct).ConfigureAwait(false));

    private static async Task<CopyReference> ReferenceAsync(IOpenedCopy copy, CancellationToken ct)
        => CopyReadFailures.ValueOrThrow(await copy.ReferenceAsync(ct).ConfigureAwait(false));

    /// <summary>The reference data when the copy holds it, otherwise <see langword="null"/>.
    /// </summary>
    /// <param name="reading">The reference read, already begun.</param>
    private static async Task<CopyReference?> IfHeldAsync(Task<CopyRead<CopyReference>> reading)
    {
        var read = await reading.ConfigureAwait(false);
        // Anything but Found, including a found read with no value, counts as not held, so notes
        // and the people list still answer without reference data.
        return read is { Outcome: CopyReadOutcome.Found, Value: { } value } ? value : null;
    }

    #endregion

    #region Envelopes

    /// <summary>
    /// Wraps the answer in the server's <see cref="ApiResponse{T}"/>, the way the endpoints do.
    /// </summary>
    public static HttpResponseMessage Enveloped<T>(
        HttpRequestMessage request, T data) => Answer(request, JsonSerializer.SerializeToUtf8Bytes(ApiResponse<T>.Ok(data), Json));

    /// <summary>
    /// Answers with the bare dto and nothing around it.
    /// </summary>
    public static HttpResponseMessage Bare<T>(
        HttpRequestMessage request, T data) => Answer(request, JsonSerializer.SerializeToUtf8Bytes(data, Json));

    /// <summary>
    /// The marker header lets a caller tell an answer made from the copy from one made by the
    /// server.
    /// </summary>
    private static HttpResponseMessage Answer(HttpRequestMessage request, byte[] body) => new(HttpStatusCode.OK)
    {
        Content = new ByteArrayContent(body) { Headers = { ContentType = new("application/json") { CharSet = "utf-8" } } },
        RequestMessage = request,
        Headers = { { "X-Raldalio-Copy", "1" } },
    };

    #endregion
}
