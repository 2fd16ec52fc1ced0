using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Copy;
using Raldalio.Core.Offline;

namespace Raldalio.Tests.Hybrid;

// The offline copy's background refresh (job 65): the loop built as OfflineHostRegistration builds it, over the
// enrolment store the program keeps, woken by a refresh-now notice as the device check wakes it. The stand-aside
// check is the registration's (OfflineHostRegistration.cs:191; the registration is WPF and is not compiled here).
public class BackgroundRefreshTests
{
    private static readonly OfflineAccount Account = new(Guid.NewGuid(), Guid.NewGuid());

    [Fact]
    public async Task The_loop_refreshes_nothing_while_an_offline_sitting_is_open_and_refreshes_once_it_has_ended()
    {
        var enrolments = new OfflineEnrolmentStore(new MemoryOfflineFiles(), new MemoryOfflineLocalKeys(), new MemoryOfflineEnrolmentIndex(), "1.0.0");
        Assert.True((await enrolments.WriteAsync(new OfflineEnrolmentRecord(Guid.NewGuid(), Account.TenantId, Account.AccountId,
            "ann", DateTime.UtcNow, OfflineDeviceStatus.Active, "", "device-key", "pin-key", "naming-key", false))).Kept);
        var refresh = new SignedRefresh();
        var phase = OfflineSittingPhase.Unlocked;
        using var loop = new BackgroundRefreshLoop(new BackgroundRefreshRun(enrolments, refresh, new NoCopyMetaStore()),
            null, new SessionStorage(), new NotViewingAs(), null, standAside: () => phase != OfflineSittingPhase.Ended);
        loop.Start();

        loop.Heard(Account, refreshNow: true);
        await loop.Current!;
        Assert.Empty(refresh.Accounts);

        phase = OfflineSittingPhase.Ended;
        loop.Heard(Account, refreshNow: true);
        await loop.Current!;
        Assert.Equal([Account], refresh.Accounts);
    }

    // Where CopyRefresher would fetch the signed copy from the service.
    private sealed class SignedRefresh : ICopySignedRefresh
    {
        public List<OfflineAccount> Accounts { get; } = [];

        public Task<CopyRefreshOutcome> RunSignedAsync(OfflineAccount account, string mode, CancellationToken cancellationToken = default, Func<bool>? standAside = null)
        {
            Accounts.Add(account);
            return Task.FromResult(new CopyRefreshOutcome(CopyRefreshEnding.Done));
        }
    }
}
