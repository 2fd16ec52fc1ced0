

namespace Raldalio.Client.Offline;

/// <summary>What its users ask of HeldItemsStep and the other implementations.</summary>
public interface IAfterSignInStep
{
    int Order { get; }
    string Name { get; }
    Task<AfterSignInResult> RunAsync(OfflineAccount account, CancellationToken cancellationToken);
}
