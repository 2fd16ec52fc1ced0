/*
 * Checks that CopyStoreEraser passes each offline erase reason on to the store as the matching
 * copy erase reason. It also checks that the eraser returns the store's answer. A DispatchProxy
 * plays the ICopyStore: it records the second argument of any call that reaches it and answers
 * true.
 */
using System.Reflection;
using EvtaRel.UI.Services.Offline;
using EvtaRel.UI.Services.OfflineSignIn;
using Raldalio.Client.Offline;

namespace Raldalio.Tests.UI;

// A computer the device check ends has its offline copy erased.
public class CopyStoreEraserTests
{
    /// <summary>
    /// Every call on this proxy is treated as the erase call. args[1] is cast straight to
    /// CopyEraseReason, so a call whose second argument is null or of another type would throw.
    /// </summary>
    public class ErasingStore : DispatchProxy
    {
        public CopyEraseReason? Erased;

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            Erased = (CopyEraseReason)args![1]!;
            // The Task<bool> true is what EraseCopyAsync is expected to hand back, so Assert.True
            // sees it.
            return Task.FromResult(true);
        }
    }

    [Theory]
    [InlineData(OfflineEraseReason.Terminated, CopyEraseReason.Withdrawn)]
    [InlineData(OfflineEraseReason.LostOrStolen, CopyEraseReason.Barred)]
    public async Task An_ended_computer_has_its_copy_erased(OfflineEraseReason reason, CopyEraseReason erased)
    {
        var store = DispatchProxy.Create<ICopyStore, ErasingStore>();
        Assert.True(await new CopyStoreEraser(store).EraseCopyAsync(new VaultAccount(Guid.NewGuid(), Guid.NewGuid()), reason));
        // The proxy is typed as ICopyStore, so it is cast through object to reach the ErasingStore
        // that DispatchProxy.Create built and read the reason it recorded.
        Assert.Equal(erased, ((ErasingStore)(object)store).Erased);
    }
}
