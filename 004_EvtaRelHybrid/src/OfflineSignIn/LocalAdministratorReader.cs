using System;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>Whether the signed-in Windows account is a local administrator.</summary>
/// <remarks>
/// Under UAC an administrator's token carries the Administrators group as deny-only until it is
/// raised, so that group is read too, not only the raised role.
/// </remarks>
internal static class LocalAdministratorReader
{
    private const string Administrators = "S-1-5-32-544";

    public static LocalAdministratorState Read()
    {
        using var identity = WindowsIdentity.GetCurrent();
        bool administrator = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator)
            || identity.Claims.Any(c => c.Type == ClaimTypes.DenyOnlySid && c.Value == Administrators);
        return administrator ? LocalAdministratorState.Administrator : LocalAdministratorState.StandardUser;
    }
}
