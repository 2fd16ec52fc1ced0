using System.Security.Principal;

namespace EvtaRel.Hybrid;

/// <summary>
/// One running copy per signed-in user. Decides nothing about what that
/// user did with it: <see cref="Claim"/> is the policy, and
/// <see cref="IInstanceLock"/> the one part the tests cannot get from the
/// operating system.
/// </summary>
/// <param name="AfterUpdate">
/// The longer wait a copy the update <em>launched</em> earns, because what
/// it collides with is exiting rather than held, so it ends on its own.
/// </param>
/// <param name="Unanswered">
/// How long the copy that did not answer our forwarding is given to let go
/// of the lock before we stop waiting and end it.
/// </param>
public sealed record InstanceWaits(TimeSpan AfterUpdate, TimeSpan Unanswered)
{
    /// <summary>The waits this shell ships with; only the tests change them.</summary>
    public static InstanceWaits Default { get; } = new(TimeSpan.FromSeconds(15),
                                                       TimeSpan.FromSeconds(5));

    /// <summary>
    /// Not a constructor argument: what matters is that it is finite, so a
    /// crashed copy cannot leave this launch waiting forever.
    /// </summary>
    public TimeSpan AfterEnding { get; init; } = TimeSpan.FromSeconds(5);
}

public static class SingleInstance
{
    private static UserMutex? _lock;
    private static ComeForwardListener? _listener;

    /// <summary>
    /// True if this process should carry on; false if another of this
    /// user's copies is running and has been (or should be) brought forward,
    /// in which case the caller shuts itself down.
    /// </summary>
    public static bool ClaimForThisUser(System.Windows.Application app, bool startedByUpdater)
    {
        var user = CurrentUserKey();
        _lock = new UserMutex(MutexName(user));
        if (!Claim(_lock, startedByUpdater,
                () => ComeForward.Ask(PipeName(user)),
                InstanceWaits.Default,
                endStuckCopy: () => StuckCopy.EndAll("it kept the lock"),
                // A copy that lets go but whose shutdown hangs is the same
                // kind of stuck.
                endLeftCopies: () => StuckCopy.EndAll("it let go of the lock but never ended")))
        {
            UpdateLog.Write("start", "Another copy holds the lock, so this launch closes");
            return false;
        }

        // The listener starts only after the lock is ours, so just one copy answers the pipe.
        _listener = ComeForwardListener.Start(PipeName(user), WindowActivation.For(app));
        return true;
    }

    /// <summary>
    /// Ours on return, or false:
    ///
    /// <list type="number">
    ///   <item><description>
    ///     <b>Free now</b> is the whole of normal operation: nothing else
    ///     is running.
    ///   </description></item>
    ///   <item><description>
    ///     <b>The update's own copy</b> waits longer, for the copy it
    ///     replaces to exit.
    ///   </description></item>
    ///   <item><description>
    ///     <b>Held:</b> a pipe answered forwards the launch to it. No
    ///     answer means a copy in its own shutdown or a stuck one, so the
    ///     lock is tried once more, and then once after ending a stuck copy.
    ///   </description></item>
    /// </list>
    /// </summary>
    public static bool Claim(IInstanceLock instanceLock, bool startedByUpdater,
                             Func<bool> askRunningCopyToComeForward, InstanceWaits waits,
                             Func<bool>? endStuckCopy = null, Func<bool>? endLeftCopies = null)
    {
        if (!Take(instanceLock, startedByUpdater, askRunningCopyToComeForward, waits, endStuckCopy))
            return false;
        // Copies that let go of the lock but never ended would otherwise
        // keep running beside this one.
        endLeftCopies?.Invoke();
        return true;
    }

    private static bool Take(IInstanceLock instanceLock, bool startedByUpdater,
                             Func<bool> askRunningCopyToComeForward, InstanceWaits waits,
                             Func<bool>? endStuckCopy)
    {
        // A zero wait makes the common case, with no other copy, cost nothing.
        if (instanceLock.TryTake(TimeSpan.Zero)) return true;
        if (startedByUpdater && instanceLock.TryTake(waits.AfterUpdate)) return true;

        // An answered pipe means a live copy came forward; this launch gives way without touching
        // the lock.
        if (askRunningCopyToComeForward()) return false;

        if (instanceLock.TryTake(waits.Unanswered)) return true;

        // A copy that neither exits nor answers the pipe is stuck: end it,
        // then wait for the lock once more.
        return endStuckCopy != null && endStuckCopy() && instanceLock.TryTake(waits.AfterEnding);
    }

    /// <summary>
    /// Stops answering the pipe that brings this copy forward.
    /// </summary>
    public static void StopAnswering() => _listener?.Dispose();

    public static void Release() => _lock?.Dispose();

    /// <summary>
    /// A named mutex is visible to, and openable from, every session on the
    /// machine (given the security the caller applies). "Global\" places it
    /// where fast user switching means two users can be signed in at once.
    /// </summary>
    public static string MutexName(string userKey) => @"Global\EvtaRel.Hybrid." + userKey;

    /// <summary>Named pipes take no "Global\" prefix; the user key keeps each user's pipe apart.</summary>
    public static string PipeName(string userKey) => "EvtaRel.Hybrid." + userKey;

    /// <summary>The user's stable SID where the platform offers one, or a filesystem-safe rendering of the name elsewhere.</summary>
    public static string CurrentUserKey()
    {
        try
        {
            using var identity = WindowsIdentity.GetCurrent();
            var sid = identity.User?.Value;
            // An empty or missing SID falls through to the user name.
            if (!string.IsNullOrEmpty(sid)) return sid;
        }
        catch (Exception)
        {
            // No identity to ask for: the account name is the fallback.
        }
        // Keeps letters and digits only, so the key is safe in both mutex and pipe names; it can
        // be empty if the name has none.
        return new string(Environment.UserName.Where(char.IsLetterOrDigit).ToArray());
    }
}
