namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// Whether level zero is in force, read from the same two things the shell reads it from.
/// </summary>
public static class LevelZero
{
    /// <summary>
    /// Level zero is on when the connection screens say so, otherwise when the fail-fast setting is on.
    /// </summary>
    public static bool IsOn(ConnectionScreens? screens, ConnectivityOptions? options)
        => screens?.On == true || (options?.FailFastWhenNotConnected ?? false);

    /// <summary>As <see cref="IsOn(ConnectionScreens?, ConnectivityOptions?)"/>, read from the container.</summary>
    public static bool IsOn(IServiceProvider services)
        => IsOn(services.GetService(typeof(ConnectionScreens)) as ConnectionScreens,
            services.GetService(typeof(ConnectivityOptions)) as ConnectivityOptions);
}
