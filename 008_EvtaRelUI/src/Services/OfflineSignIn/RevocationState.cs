using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Copy;
using Raldalio.Core.Offline.Sealing;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>The current state of the revocation list. Carries the decision between checks: a list that
/// barred an account earlier stops a sign-in that could not reach the server.</summary>
public sealed class RevocationState : ICopyRefreshStop
{
    private readonly object _gate = new();
    private RevocationList? _list;
    /// <summary>
    /// Replaced whole in Take rather than edited, so a reader under the lock never sees a
    /// half-built set.
    /// </summary>
    private HashSet<OfflineAccount> _stopped = new();

    /// <summary>Fires when a list taken changes the answer. Raised outside the lock and after the new
    /// answer is in place, so a handler that asks again sees it.</summary>
    public event Action? Changed;

    /// <summary>The list currently standing on this computer, if any.</summary>
    public RevocationList? List { get { lock (_gate) return _list; } }

    /// <summary>The sequence of the list currently standing; an older download is refused.</summary>
    public long? Sequence => List?.Sequence;

    /// <summary>True while the standing list stops everything or any account on this computer.</summary>
    public bool IsStopped { get { lock (_gate) return _list?.StopsAll == true || _stopped.Count > 0; } }

    /// <summary>True when this account is among the ones a standing list stops on this computer.</summary>
    public bool IsStoppedFor(OfflineAccount account)
    {
        lock (_gate) return _list?.StopsAll == true || _stopped.Contains(account);
    }

    /// <summary>True when a standing list stops this enrolment.</summary>
    public bool Covers(OfflineEnrolmentRecord enrolment)
    {
        ArgumentNullException.ThrowIfNull(enrolment);
        lock (_gate) return _list?.Covers(enrolment.DeviceId, enrolment.TenantId) == true;
    }

    /// <summary>True when a standing list has withdrawn the organisation itself.</summary>
    public bool StopsOrganisation(Guid tenantId)
    {
        // An enrolment with an empty device id stands for the organisation as a whole, so this
        // asks whether the list covers the whole tenant.
        lock (_gate) return _list?.Covers(Guid.Empty, tenantId) == true;
    }

    /// <summary>True while a list standing on this computer stops the offline work. False when none is
    /// wired, which is every build that has not enabled the check.</summary>
    public static bool IsStoppedIn(IServiceProvider services)
    {
        ArgumentNullException.ThrowIfNull(services);
        return services.GetService(typeof(RevocationState)) is RevocationState state && state.IsStopped;
    }

    /// <summary>Takes a list and what it stops. Raises <see cref="Changed"/> only when the answer changed:
    /// a list that lands again is usually the same list.</summary>
    internal void Take(RevocationList list, IEnumerable<OfflineAccount> stopped)
    {
        ArgumentNullException.ThrowIfNull(list);
        // Materialised before the lock, so the enumerable is not run while holding _gate.
        var set = stopped.ToHashSet();
        bool answerChanged;
        lock (_gate)
        {
            // Compares body text, not references, so a fresh parse of the same list raises
            // nothing.
            answerChanged = _list is null || _list.BodyText() != list.BodyText() || !set.SetEquals(_stopped);
            _list = list;
            _stopped = set;
        }
        if (!answerChanged) return;
        // Outside the lock, so a handler cannot dead-lock against a writer. A raise that fails takes
        // nothing from the list that was taken.
        try { Changed?.Invoke(); } catch { }
    }
}
