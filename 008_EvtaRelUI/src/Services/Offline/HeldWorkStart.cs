using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.Offline;

/// <summary>
/// Whether held work has been started.
/// </summary>
public sealed class HeldWorkRunning
{
    /// <summary>
    /// An int rather than a bool so Volatile reads and writes apply.
    /// </summary>
    private int _running;

    public HeldWorkRunning(bool running = false) => _running = running ? 1 : 0;

    public bool IsRunning => Volatile.Read(ref _running) == 1;

    public void Started() => Volatile.Write(ref _running, 1);
}

/// <summary>
/// Everything sign-in starts for held work: the after-sign-in steps, the recovery send,
/// reading the held work, and a send of what is already kept when an account is present.
/// </summary>
public sealed class HeldWorkStart
{
    private readonly OfflineAfterSignIn _afterSignIn;
    private readonly OutboxRecovery _recovery;
    private readonly Outbox _outbox;
    private readonly HeldWork _heldWork;
    private readonly ISessionStorage _session;
    private readonly HeldWorkRunning _running;
    private readonly ILogger<HeldWorkStart>? _logger;
    private int _started;

    public HeldWorkStart(
        OfflineAfterSignIn afterSignIn,
        OutboxRecovery recovery,
        Outbox outbox,
        HeldWork work,
        ISessionStorage session,
        HeldWorkRunning running,
        ILogger<HeldWorkStart>? logger = null)
    {
        _afterSignIn = afterSignIn;
        _recovery = recovery;
        _outbox = outbox;
        _heldWork = work;
        _session = session;
        _running = running;
        _logger = logger;
    }

    /// <summary>Whether <see cref="Start"/> has run.</summary>
    public bool Started => Volatile.Read(ref _started) == 1;

    public void Start()
    {
        // The first caller wins; later calls return at once, even if the first is still running.
        if (Interlocked.Exchange(ref _started, 1) == 1) { return; }
        _afterSignIn.Start();
        _recovery.Start();
        // Not awaited: reading runs on while Start goes on, and its failures are not seen here.
        _heldWork.ReadAsync();
        // A send that found no account during the startup wait may still be waiting: this
        // is the moment it exists.
        if (OfflineAccount.Of(_session) is not null) { _outbox.SendAfterRecoveryWhileOnline(); }
        // Marked running only after every start step has been called, so IsRunning being true
        // means they have all been started.
        _running.Started();
        _logger?.LogInformation(
            "Held work is on: notes kept on this computer are sent when Raldalio answers");
    }
}
