using System;
using System.Threading.Tasks;
using Raldalio.Client;
using Raldalio.Client.Modules;

namespace EvtaRel.UI.Mail;

/// <summary>
/// Whether the caller is a client, and whether they may assist one, read from the
/// permissions the API already computes.
/// </summary>
public static class MailReader
{
    /// <summary>
    /// Any failure, or no permissions, counts as not a client.
    /// </summary>
    public static async Task<bool> IsClientAsync(IRaldalioApiClient api)
    {
        try
        {
            var p = await api.GetCurrentUserPermissionsAsync();
            return p?.IsClient ?? false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Whether a user may assist a client: access to <c>MAIL_RALDALIO</c>, and never a
    /// client themselves.
    /// </summary>
    public static async Task<bool> MayAssistAsync(IRaldalioApiClient api)
    {
        // Any failure denies assisting rather than letting it through.
        try
        {
            var p = await api.GetCurrentUserPermissionsAsync();
            // A null permissions object fails the pattern, so May is never reached with it.
            return p is { IsClient: false } && ModuleSurfaces.May(p, "MAIL_RALDALIO", null);
        }
        catch (Exception)
        {
            return false;
        }
    }
}
