/*
 * Named keys that can be created, used to sign data and deleted, each through an async call that
 * can be cancelled. Create and sign return a HelloAnswer, and IsAvailableAsync reports
 * availability.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EvtaRel.UI.Services.ComputerSignIn;

public interface IHelloKeys
{
    Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default);
    Task<HelloAnswer> CreateAsync(string keyName, CancellationToken cancellationToken = default);
    Task<HelloAnswer> SignAsync(string keyName, byte[] data, CancellationToken cancellationToken = default);
    Task DeleteAsync(string keyName, CancellationToken cancellationToken = default);
}
