namespace Raldalio.Core.Modules;

/// <summary>
/// What an organisation's set of modules comes to: which parts are on and
/// which are off. No EF, no HTTP, nothing to mock.
/// </summary>
public sealed class ModuleSet
{
    /// <summary>The header that carries a server's stamp of its modules.</summary>
    public const string StampHeader = "X-Raldalio-Modules";

    /// <summary>
    /// Only current keys are held here. Aliases and unknown names are resolved or dropped in the
    /// constructor.
    /// </summary>
    private readonly HashSet<string> _keys;
    private readonly bool _servicesOn;

    private ModuleSet(IEnumerable<string> keys, string? stamp)
    {
        _keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var raw in keys)
        {
            // A null or unknown entry resolves to null and is dropped.
            var m = ModuleCatalog.ByKeyOrAlias(raw?.Trim()); // a key or one of its aliases
            if (m is not null) _keys.Add(m.Key);             // anything else is not a thing this codebase knows, so it counts for nothing
        }

        // Whether any service type is on, worked out once so every IsOn
        // below reads it the same way.
        _servicesOn = _keys.Any(k => ModuleCatalog.ByKey(k)?.Category == Enums.ModuleCategory.ServiceType);

        Stamp = stamp;
        // Off must be worked out after _servicesOn is set, because IsOn reads it; it lists
        // switchable modules only.
        Off = ModuleCatalog.Switchable.Select(m => m.Key).Where(k => !IsOn(k)).ToList();
    }

    /// <summary>What this organisation has switched on, in one currency.</summary>
    public IReadOnlySet<string> Keys => _keys;

    /// <summary>
    /// The stamp the server sent, carried unread; null when it sent none.
    /// </summary>
    public string? Stamp { get; }

    /// <summary>
    /// What the organisation has switched off, in catalogue order. Empty when
    /// everything is on.
    /// </summary>
    public IReadOnlyList<string> Off { get; }

    /// <summary>Whether nothing switchable is off.</summary>
    public bool AllOn => Off.Count == 0;

    /// <summary>Whether a module is on, by one of its keys.</summary>
    public bool IsOn(string key)
        => ModuleReading.IsOn(
            ModuleCatalog.ByKeyOrAlias(key?.Trim()),
            _keys,
            _servicesOn);

    /// <summary>Whether every one of these modules is on.</summary>
    public bool AreOn(IEnumerable<string> modules) => modules.All(IsOn);

    /// <summary>
    /// A set as a server sent it. A missing set is refused: an older
    /// server's answer is read with the overload that takes its two flags.
    /// </summary>
    public static ModuleSet From(IEnumerable<string> keys, string? stamp = null)
        // `keys` is the whole reply, and a reply that carried no set goes to
        // `From(keys, stamp, appointmentsOn, medicationsOn)`, which reads the
        // two older fields.
        => new(keys ?? throw new ArgumentNullException(nameof(keys),
               "No set was sent: an older server's answer means Legacy, read with From(keys, stamp, appointmentsOn, medicationsOn)."), stamp);

    /// <summary>
    /// As <see cref="From(IEnumerable{string}, string?)"/>, plus what an older
    /// server sent in its place: two named booleans, each of which switches
    /// one module and nothing else.
    /// </summary>
    public static ModuleSet From(
        IEnumerable<string>? keys, string? stamp, bool appointmentsOn, bool medicationsOn)
        => keys is not null ? new(keys, stamp) : Legacy(appointmentsOn, medicationsOn);

    /// <summary>
    /// The same thing, for a server that named none — everything switchable
    /// on, bar appointments and medications where the flags say so.
    /// </summary>
    public static ModuleSet Legacy(bool appointmentsOn, bool medicationsOn)
        => new(ModuleCatalog.Switchable.Select(m => m.Key).Where(k =>
            (appointmentsOn || !string.Equals(k, "APPOINTMENTS", StringComparison.OrdinalIgnoreCase)) &&
            (medicationsOn || !string.Equals(k, "MEDICATIONS", StringComparison.OrdinalIgnoreCase))), null);

    /// <summary>
    /// Every switchable module on, for the code that asks a question of no
    /// organisation at all.
    /// </summary>
    public static readonly ModuleSet Everything =
        new(ModuleCatalog.Switchable.Select(m => m.Key), null);
}

/// <summary>
/// How a carried value is read, alone, against the catalogue as it stands.
/// A reserved or unknown part is off, a part that cannot be switched is on,
/// and Services is on when any service type is on.
/// </summary>
internal static class ModuleReading
{
    /// <summary>
    /// The order of checks matters. Reserved wins over not switchable, so a reserved part is off
    /// even if it is fixed on.
    /// </summary>
    internal static bool IsOn(ModuleDefinition? module, IReadOnlySet<string> keys, bool anyServiceType)
    {
        // Unknown or reserved is off.
        if (module is null || module.Reserved) return false;
        // A part that cannot be switched is on, whatever the set says.
        if (!module.Switchable) return true;

        // Services counts as on whenever any service type is.
        return string.Equals(module.Key, "SERVICES", StringComparison.OrdinalIgnoreCase)
            ? anyServiceType
            : keys.Contains(module.Key);
    }
}
