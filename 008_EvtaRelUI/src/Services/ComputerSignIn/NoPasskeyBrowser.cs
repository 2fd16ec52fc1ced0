/*
 * Answers every passkey question as a computer with no browser would: nothing is available, every
 * ceremony fails, nothing is remembered and writes do nothing.
 */
using System.Threading.Tasks;

namespace EvtaRel.UI.Services.ComputerSignIn;

/// <summary>Used where there is no browser.</summary>
public sealed class NoPasskeyBrowser : IPasskeyBrowser
{
    public Task<bool>                    AvailableAsync()         => Task.FromResult(false);
    public Task<string?>                 DescribeAsync()          => Task.FromResult<string?>(null);
    public Task<PasskeyBrowserAnswer>    CreateAsync(string optionsJson) => Task.FromResult(PasskeyBrowserAnswer.Failed);
    public Task<PasskeyBrowserAnswer>    GetAsync(string optionsJson)    => Task.FromResult(PasskeyBrowserAnswer.Failed);
    public Task<bool>                    BoxAvailableAsync()       => Task.FromResult(false);
    public Task<PasskeyBrowserAnswer>    FromBoxAsync(string optionsJson) => Task.FromResult(PasskeyBrowserAnswer.Failed);
    public Task                           StopBoxAsync()            => Task.CompletedTask;
    public Task<bool>                    RememberedAsync()        => Task.FromResult(false);
    public Task                          RememberAsync()          => Task.CompletedTask;
    /// <summary>
    /// Reports declined, matching JsPasskeyBrowser when the browser is gone, so no passkey offer is
    /// made even if this is asked directly.
    /// </summary>
    public Task<bool>                    DeclinedAsync(System.Guid accountId) => Task.FromResult(true);
    public Task                          DeclineAsync(System.Guid accountId)  => Task.CompletedTask;
}
