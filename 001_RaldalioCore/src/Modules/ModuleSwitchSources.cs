namespace Raldalio.Core.Modules;

/// <summary>
/// Where an answer to "switch this module" came from.
/// </summary>
public static class ModuleSwitchSources
{
    /// <summary>
    /// These strings are stored with each switch and matched exactly, case included, so renaming
    /// one leaves old records reading as their raw text.
    /// </summary>
    public const string ValraNix    = "valranix";
    public const string WebDialog  = "web-dialog";
    public const string Creation   = "creation";
    public const string Rollout    = "rollout";
    public const string RolloutBy  = "Raldalio";
    public const string RolloutReason = "As they were";

    /// <summary>
    /// Known sources get display names, a null or empty source reads "Not recorded", and anything
    /// else is shown as stored.
    /// </summary>
    public static string WhereFrom(string? source) => source switch
    {
        ValraNix   => "Organisations",
        WebDialog => "Web's dialog",
        Creation  => "Set-up",
        Rollout   => "Rollout",
        "" or null => "Not recorded",
        _          => source,
    };

    /// <summary>
    /// Writable by an operator: the named sources only.
    /// </summary>
    public static bool Writable(string? source) => source is ValraNix or WebDialog or Creation;
}
