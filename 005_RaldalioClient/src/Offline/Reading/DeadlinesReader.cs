using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Client.Offline.Reading;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// Reading the deadlines report from the person's own copy.
/// </summary>
/// <remarks>
/// <para><b>Reading, filtering, stamping.</b> The snapshot is read from the
/// copy as the server built it. Clients and staff are then filtered to the
/// people still in scope now (<c>CopyCovers.InScope</c> over the copy's
/// directory, at the trusted clock's time) and still held by the copy. Every
/// row leaving is marked as coming from the copy
/// (<c>CopyProvenanceMarks.MarkAll</c>).
/// </para>
/// <para><b>Which copy this open has.</b> The one <see cref="ReadableCopy.Of"/>
/// gives for this device's sitting and whoever is viewing; where there is none,
/// the report is not in the copy.
/// </para>
/// </remarks>
public sealed class DeadlinesReader : IOfflineDeadlinesReader
{
    /// <summary>
    /// The sitting this device has open.
    /// </summary>
    private readonly IOfflineSitting _sitting;

    /// <summary>
    /// The clock the scope is judged by.
    /// </summary>
    private readonly CopyTrustedClock _clock;

    /// <summary>
    /// Whose eyes are open over this device (null where no one is).
    /// </summary>
    /// <remarks>
    /// While someone views as another (<see cref="IViewingAs"/>), the copy
    /// that serves is chosen by <see cref="ReadableCopy.Of"/>.
    /// </remarks>
    private readonly IViewingAs? _viewingAs;

    /// <summary>
    /// Logger for fault reporting.
    /// </summary>
    private readonly ILogger? _logger;

    /// <summary>
    /// The reader over one copy.
    /// </summary>
    /// <param name="sitting">This device's one sitting.</param>
    /// <param name="clock">
    /// The shared clock, where there is one; otherwise one over the device
    /// clock and this sitting.
    /// </param>
    /// <param name="viewingAs">
    /// Whether someone's eyes are open over this device - <c>null</c> where no
    /// one is.
    /// </param>
    /// <param name="logger">Fault reporting.</param>
    public DeadlinesReader(
        IOfflineSitting sitting,
        CopyTrustedClock? clock = null,
        IViewingAs? viewingAs = null,
        ILogger<DeadlinesReader>? logger = null)
    {
        _sitting = sitting ?? throw new ArgumentNullException(nameof(sitting));
        _clock = clock ?? new CopyTrustedClock(TimeProvider.System, sitting);
        _viewingAs = viewingAs;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<CopyRead<CopyDeadlines>> ReadAsync(
        CancellationToken cancellationToken = default)
    {
        IOpenedCopy? copy = ReadableCopy.Of(_sitting, _viewingAs);
        if (copy is null)
        {
            return CopyRead<CopyDeadlines>.NotInCopy;
        }

        try
        {
            CopyRead<CopyDeadlines> read = await copy
                .DeadlinesAsync(cancellationToken).ConfigureAwait(false);
            // A null read also leaves by this branch and is returned as null.
            if (read?.Outcome != CopyReadOutcome.Found || read.Value is not { } snapshot)
            {
                // The copy will not give the snapshot; its own answer is
                // passed on as it stands.
                return read;
            }

            // The directory, read through the same copy. Unreadable is not
            // empty - the screen concludes from the copy as it stands.
            CopyRead<CopyDirectory> working = await copy
                .DirectoryAsync(cancellationToken).ConfigureAwait(false);
            if (working.Outcome == CopyReadOutcome.Unreadable)
            {
                // A directory lapse with no named failure is reported as Unreadable, which
                // IsPassing treats as retryable.
                return CopyRead<CopyDeadlines>.Unreadable(
                    working.Failure ?? Core.Offline.Sealing.SealFailure.Unreadable);
            }

            // A directory's only lapse is above, so a readable read is Found;
            // anything else - null included - is "none held".
            if (working.Outcome != CopyReadOutcome.Found || working.Value is not { } people)
            {
                return CopyRead<CopyDeadlines>.NotInCopy;
            }

            // One directory read and one clock reading key the whole report:
            // clients and staff are narrowed to the people the directory
            // covers at that time and the copy still holds.
            DateTime now = await _clock.NowAsync(cancellationToken).ConfigureAwait(false);
            // Rows are judged at the same instant as the directory scope, so one report never
            // mixes two clock readings.
            var rows = new CopyRowBundles(copy, now);

            var inScope = new HashSet<int>();
            foreach (CopyDirectoryRow row in CopyCovers.InScope(people, now))
            {
                // Awaited one row at a time; a person covered by the directory but no longer held
                // by the copy is left out of both lists.
                if (await rows.StillHeldAsync(row, cancellationToken)
                        .ConfigureAwait(false))
                {
                    inScope.Add(row.PersonId);
                }
            }

            // A record copy: the snapshot the copy returned keeps its full lists, and only the
            // copy is narrowed.
            var scoped = snapshot with
            {
                Clients = snapshot.Clients.Where(c => inScope.Contains(c.PersonId)).ToList(),
                Staff = snapshot.Staff.Where(s => inScope.Contains(s.PersonId)).ToList()
            };

            // A copy that is no longer the one this device serves answers
            // nothing.
            if (!ReadableCopy.IsStill(copy, _sitting, _viewingAs))
            {
                return CopyRead<CopyDeadlines>.NotInCopy;
            }

            CopyProvenanceMarks.MarkAll(scoped);

            return CopyRead<CopyDeadlines>.Of(scoped);
        }
        catch (CopyUnreadableException thrown) when (thrown.ErrorCode == CopyUnreadableException.TryAgainCode)
        {
            // The envelope read did not finish; report it as the read would
            // have.
            return CopyRead<CopyDeadlines>.Unreadable(
                thrown.Failure ?? Core.Offline.Sealing.SealFailure.Unreadable);
        }
        catch (ObjectDisposedException)
        {
            // The attached copy closed under the read. Not a fault: the copy
            // is gone.
            return CopyRead<CopyDeadlines>.NotInCopy;
        }
        catch (OperationCanceledException)
        when (cancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (OperationCanceledException thrown)
        {
            // Not ours: the read did not finish.
            throw CopyUnreadableException.TimedOut(thrown);
        }
        catch (Exception thrown) when (thrown is not ApiException)
        {
            // The store is down; the kept transport makes the answer from the
            // fault.
            _logger?.LogWarning(
                "The deadlines could not be read from the offline copy ({Exception})",
                thrown.GetType().Name);

            throw CopyUnreadableException.Fault(thrown);
        }
    }
}
