/*
 * Contract for setting up one's own sign-in. Its members are declared in this order: check a code,
 * give a name, send an email code, check that code, then finish. Each call takes an address string
 * alongside its code or request, returns a response of its own type, and can be cancelled.
 */
using System.Threading.Tasks;
using System.Threading;
using Raldalio.Application.DTOs.Auth;

namespace Raldalio.Application.Interfaces;

/// <summary>Setting up your own sign-in</summary>
public interface IAccountSetUpService
{
    Task<SetUpCodeResponse> CheckAsync(string code, string address, CancellationToken ct = default);
    Task<SetUpNameResponse> NameAsync(SetUpNameRequest request, string address, CancellationToken ct = default);
    Task<SetUpEmailResponse> SendEmailCodeAsync(SetUpEmailRequest request, string address, CancellationToken ct = default);
    Task<SetUpEmailCheckResponse> CheckEmailCodeAsync(SetUpEmailCheckRequest request, string address, CancellationToken ct = default);
    Task<SetUpFinishResponse> FinishAsync(SetUpFinishRequest request, string address, CancellationToken ct = default);
}
