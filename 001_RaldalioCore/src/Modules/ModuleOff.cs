namespace Raldalio.Core.Modules;

/// <summary>
/// The fixed text every request stopped by a switch is answered with (25l).
/// One wording and one code wherever the request arrived from, so a switch
/// stops the web site, the phone and every other app alike and the software
/// adds no sentence of its own.
/// </summary>
public static class ModuleOff
{
    /// <summary>The sentence, already in the website's voice.</summary>
    public const string Says =
        "This part of Raldalio is not switched on for your organisation.";

    /// <summary>
    /// The same sentence on a request that is held over until the switch is on
    /// again (25t).
    /// </summary>
    public const string HeldSays =
        Says + " This will be sent when it is switched on again.";

    /// <summary>How long the software waits before asking again after an off answer (25l).</summary>
    public static readonly TimeSpan AskAgainAfter = TimeSpan.FromMinutes(5);

    /// <summary>The wire code of the refusal a switch causes (25l).</summary>
    public const string Code = "MODULE_OFF";

    /// <summary>
    /// The code of the refusal an application gets because its own switch is
    /// off (25m), so an application can tell the two refusals apart.
    /// </summary>
    public const string AppCode = "MODULE_OFF_APP";

    /// <summary>
    /// The header an off answer carries (25l), so an application reads its
    /// refusal without matching text.
    /// </summary>
    public const string Header = "X-Raldalio-Module-Off";

    /// <summary>Whether a code is one of the two off refusals (25l).</summary>
    public static bool IsRefusalCode(string? code)
        => string.Equals(code, Code, StringComparison.Ordinal)
           || string.Equals(code, AppCode, StringComparison.Ordinal);

    /// <summary>The first switch off in a chain, or null when all are on (25l).</summary>
    public static string? FirstOff(ModuleSet set, IReadOnlyList<string> chain)
    {
        // Only the set is checked; an empty chain gives null, meaning nothing is off.
        ArgumentNullException.ThrowIfNull(set);
        // Order counts: the chain's earliest off module is the one named in the refusal.
        foreach (var module in chain)
        {
            if (!set.IsOn(module))
            {
                return module;
            }
        }

        return null;
    }
}
