using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

using Raldalio.Client.Offline;
using Raldalio.Core.Offline.Sealing;

using EvtaRel.UI.Services.Connectivity;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Off unless the setting is on and an offline copy of the vault can be unlocked with the PIN.</summary>
public static class RevocationSettings
{
    public const string Key = "Offline:RevocationCheck";

    public static bool Enabled(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // Missing, unparsable or false values all read as off; the vault setting must also be on.
        return bool.TryParse(configuration[Key], out var enabled) && enabled && OfflineSignInSettings.VaultEnabled(configuration);
    }
}

/// <summary>The revocation list check, wired into a client session. On only when enabled and a real key
/// is configured — a list nobody can verify changes nothing. Absent for every configuration that has not
/// set it, so everything downstream asks with GetService and checks for null.</summary>
public static class RevocationServices
{
    /// <summary>Wires the check when it can do something and registers nothing when it cannot.</summary>
    public static bool AddRevocationCheck(IServiceCollection services, IConfiguration configuration, string publicKey)
    {
        ArgumentNullException.ThrowIfNull(services);
        // Returns false and registers nothing, so GetService of these types gives null everywhere
        // downstream.
        if (!RevocationSettings.Enabled(configuration) || !ReadsAsKey(publicKey)) return false;

        services.AddSingleton<RevocationState>();
        // The state is registered again as the copy refresh stop, so the same instance backs both.
        services.AddSingleton<Raldalio.Client.Offline.Copy.ICopyRefreshStop>(sp => sp.GetRequiredService<RevocationState>());
        // A sitting open on the account being erased is closed before anything is erased.
        services.AddSingleton<IRevocationSittingCloser>(sp =>
            sp.GetService<OfflineSitting>() is { } sitting ? new SittingRevocationCloser(sitting) : new NoRevocationSittingCloser());
        services.AddSingleton(sp => new RevocationCheck(
            sp.GetRequiredService<IRevocationListClient>(),
            publicKey,
            sp.GetRequiredService<RevocationState>(),
            sp.GetRequiredService<IRevocationListStore>(),
            sp.GetRequiredService<IOfflineEnrolmentStore>(),
            sp.GetRequiredService<IKeyVault>(),
            sp.GetRequiredService<IOfflineCopyEraser>(),
            sp.GetRequiredService<IRevocationSittingCloser>(),
            sp.GetService<ILogger<RevocationCheck>>()));
        // The gate resolves to the same singleton, so the lock and counters are shared with the
        // schedule.
        services.AddSingleton<IRevocationGate>(sp => sp.GetRequiredService<RevocationCheck>());
        services.AddSingleton(sp => new RevocationSchedule(
            sp.GetRequiredService<RevocationCheck>(),
            sp.GetRequiredService<IWindowsNetwork>(),
            TimeProvider.System,
            sp.GetService<ILogger<RevocationSchedule>>()));
        return true;
    }

    /// <summary>True only when the value is a public key that can actually be imported — so an empty or
    /// placeholder key cannot switch the check on.</summary>
    public static bool ReadsAsKey([NotNullWhen(true)] string? publicKey)
    {
        using var key = RevocationKeys.TryImportPublic(publicKey);
        return key is not null;
    }

    /// <summary>Starts the scheduled check once the session's services are up; harmless when absent.</summary>
    public static void Start(IServiceProvider services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // GetService returns null when the check was not wired, so this does nothing then.
        try { services.GetService<RevocationSchedule>()?.Start(); }
        catch (Exception ex)
        {
            // The check is best-effort and loses to everything else the client needs; a launch without
            // it still checks before a PIN unlock.
            services.GetService<ILogger<RevocationSchedule>>()?.LogWarning("The revocation list check could not start ({Exception})", ex.GetType().Name);
        }
    }

    /// <summary>One check, at once — answers whether this computer is still allowed to be offline.</summary>
    public static async Task<RevocationCheckOutcome?> CheckNowAsync(IServiceProvider services, string why, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(services);
        var check = services.GetService<RevocationCheck>();
        // Null means the check is not wired here, distinct from any ending it could report.
        return check is null ? null : await check.CheckAsync(why, RevocationCheck.Budget, cancellationToken).ConfigureAwait(false);
    }
}
