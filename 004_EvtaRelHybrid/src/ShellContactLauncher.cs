using System.Diagnostics;
using EvtaRel.UI.Services;

namespace EvtaRel.Hybrid;

/// <summary>
/// Hands a contact detail to whatever this machine opens for its scheme: the default mail client
/// for <c>mailto:</c>, the one registered for <c>tel:</c> for that. No protocol is implemented here
/// in either case, so one that nothing on the machine registered fails like any other handler
/// failure: <see cref="Process.Start(ProcessStartInfo)"/> throws, this returns false, and the
/// page names that instead of opening nothing in silence.
/// </summary>
public sealed class ShellContactLauncher : IContactLauncher
{
    public Task<bool> CallAsync(string number) => Task.FromResult(Launch(ContactUris.Tel(number)));

    public Task<bool> EmailAsync(string address) => Task.FromResult(Launch(ContactUris.Mail(address)));

    private static bool Launch(string? uri)
    {
        // Null comes from ContactUris when the number or address cannot form a URI.
        if (uri == null)
        {
            return false;
        }

        try
        {
            // Shell execute is what hands the URI to the scheme's registered handler.
            Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
            return true;
        }
        catch
        {
            return false;
        }
    }
}
