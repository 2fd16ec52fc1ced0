using System.Reflection;

namespace EvtaRel.Hybrid;

/// <summary>
/// Settings compiled into the build rather than read from appsettings.json, so they cannot be
/// changed beside the program: the release build passes them as assembly metadata
/// (<c>-p:RevocationPublicKey=...</c>). A build without them has none, and what rests on them
/// stays off.
/// </summary>
internal static class EmbeddedConfigProvider
{
    public const string PublicKeyName = "RevocationPublicKey";

    /// <summary>The key the revocation list is signed with; empty when the build carries none.</summary>
    public static string PublicKey { get; } = Read(PublicKeyName);

    internal static string Read(string name) =>
        typeof(EmbeddedConfigProvider).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == name)?.Value ?? "";
}
