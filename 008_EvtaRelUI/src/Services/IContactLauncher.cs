/*
 * Texting defaults to unsupported and returns false, and the body overload falls back to the
 * number-only one.
 */
namespace EvtaRel.UI.Services;

public interface IContactLauncher
{
    Task<bool> CallAsync(string number);
    Task<bool> EmailAsync(string address);

    Task<bool> TextAsync(string number) => Task.FromResult(false);
    Task<bool> TextAsync(string number, string body)
        => TextAsync(number);
}
