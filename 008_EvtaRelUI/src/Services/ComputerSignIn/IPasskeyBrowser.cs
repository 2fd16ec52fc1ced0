/*
 * Passkey calls made through a browser: create and get take their options as JSON and return an
 * answer. A box variant can be checked, used and stopped, and both a remembered flag and
 * per-account declines can be read and set.
 */
using System;
using System.Threading.Tasks;

namespace EvtaRel.UI.Services.ComputerSignIn;

public interface IPasskeyBrowser
{
    Task<bool> AvailableAsync();
    Task<string> DescribeAsync();
    Task<PasskeyBrowserAnswer> CreateAsync(string optionsJson);
    Task<PasskeyBrowserAnswer> GetAsync(string optionsJson);
    Task<bool> BoxAvailableAsync();
    Task<PasskeyBrowserAnswer> FromBoxAsync(string optionsJson);
    Task StopBoxAsync();
    Task<bool> RememberedAsync();
    Task RememberAsync();
    Task<bool> DeclinedAsync(Guid accountId);
    Task DeclineAsync(Guid accountId);
}
