using System;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// Turning a read's outcome into what a caller does with it.
/// </summary>
/// <remarks>
/// <para><b>One list, read from here only.</b> A failure is <i>true</i> and
/// worth asking again, or <i>false</i> and the copy as it stands is the
/// answer. Every decision about which is which is read from
/// <see cref="IsPassing"/>, and reads no store. A failure added to that enum
/// without a line here is <i>true</i> by default.
/// </para>
/// </remarks>
public static class CopyReadFailures
{
    /// <summary>
    /// Whether the sitting is still standing after this failure: try again.
    /// An unnamed failure is treated the same way.
    /// </summary>
    /// <param name="failure">The failure, or null where none was named.</param>
    /// <returns>True where trying again may give the reading back.</returns>
    public static bool IsPassing(SealFailure? failure)
    {
        // Null and any value not listed fall to the default arm and count as retryable, so a new
        // failure kind is asked again until a line here says otherwise.
        return failure switch
        {
            // A failure with no more to say than that the copy was not read;
            // asking again may read it.
            SealFailure.Unreadable => true,

            // Tearing can be this device's apply mid-write; the copy may be
            // back whole by the time the office asks again.
            SealFailure.TornWrite => true,

            // A window away is the clock that lapsed, not the copy; asking
            // again reads the same clock.
            SealFailure.Expired => false,

            // The envelope would not open whole; the copy as it stands is the
            // answer.
            SealFailure.TornEnvelope => false,

            // An envelope that would not hold eight GB could not be opened
            // this time either. A caller restarting cannot change that.
            SealFailure.TooLarge => false,

            // The seal itself came back unwritable after two tries; asking
            // again cannot change that.
            SealFailure.Persistence => false,

            // The start was not found pinned in the file.
            SealFailure.Rolledback => false,

            // The envelope's own evidence that the copy is not what was
            // written.
            SealFailure.WrongName => false,
            SealFailure.CloneDetected => false,
            SealFailure.BadSignature => false,

            // Nothing named, or a failure not listed here.
            _ => true
        };
    }

    /// <summary>
    /// Turns a read into the value it holds, where it holds one.
    /// </summary>
    /// <typeparam name="T">The reference type the read partitions on.</typeparam>
    /// <param name="read">The read to turn away from.</param>
    /// <returns>What it found, where it found one.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="read"/> is null.</exception>
    /// <exception cref="ConnectivityException">
    /// The read is <see cref="CopyRead{T}.NotInCopy"/>, or found nothing.
    /// </exception>
    /// <exception cref="CopyUnreadableException">
    /// The copy could not be concluded this time (the read's
    /// <see cref="CopyRead{T}.Failure"/>).
    /// </exception>
    public static T ValueOrThrow<T>(CopyRead<T> read)
        where T : class
    {
        ArgumentNullException.ThrowIfNull(read);

        return read.Outcome switch
        {
            CopyReadOutcome.Found when read.Value is { } value => value,
            CopyReadOutcome.Unreadable => throw new CopyUnreadableException(read.Failure),
            _ => throw NotInCopy()
        };
    }

    /// <summary>
    /// The refusal for a read that concluded the mode is not in this copy.
    /// </summary>
    /// <returns>
    /// The connectivity family's refusal for this read's concluding moment.
    /// </returns>
    public static ConnectivityException NotInCopy()
    {
        // A read: nothing here writes the server.
        return new ConnectivityException(ConnectivityKind.NotInCopy, true);
    }

    /// <summary>
    /// The refusal for a head's enrolment-scope read that found nothing to head
    /// over this device.
    /// </summary>
    /// <param name="isRead">
    /// Whether the concluding moment is a read; <c>false</c> for the conclusions
    /// a write site poses.
    /// </param>
    /// <returns>
    /// The connectivity family's refusal for this read's concluding moment;
    /// the office gets the reachability words at whichever site it met the
    /// state.
    /// </returns>
    public static ConnectivityException NeedsConnection(bool isRead = true)
    {
        // A head's scope is the server's whole portfolio of staff enrolment,
        // and none of the device's copies can hold that.
        return new ConnectivityException(ConnectivityKind.NeedsConnection, isRead);
    }
}
