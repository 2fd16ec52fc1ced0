using Raldalio.Core.Enums;

namespace Raldalio.Core.Modules;

/// <summary>
/// Whether a change of modulesets is fit to go down — asked twice: when it
/// goes in (to save it) and when it is acted on (to switch things on).
///
/// What stays off is never a problem. A change that leaves out something a
/// part of it needs is wrong. Two parts that cannot answer a question at the
/// same time which is what this picks asked, each on its own, is wrong. An
/// organisation with no clients yet may give away a service type; one that
/// has clients may not. And a part of Raldalio that does not exist is wrong.
/// </summary>
public static class ModuleRules
{
    /// <summary>
    /// With no modules named, the whole catalogue is checked, and whether the organisation has
    /// clients is left unknown, so the fixed-once-used rule never fires.
    /// </summary>
    public static IReadOnlyList<ModuleRefusal> Check(
        IEnumerable<string> before, IEnumerable<string> target)
        => Check(before, target, ModuleCatalog.All);

    /// <summary>
    /// With no client knowledge, the same as passing null: service types may be switched either
    /// way.
    /// </summary>
    public static IReadOnlyList<ModuleRefusal> Check(
        IEnumerable<string> before, IEnumerable<string> target,
        IReadOnlyList<ModuleDefinition> modules)
        => Check(before, target, modules, hasClients: null);

    /// <summary>
    /// Checks against the whole catalogue while still applying the clients rule.
    /// </summary>
    public static IReadOnlyList<ModuleRefusal> Check(
        IEnumerable<string> before, IEnumerable<string> target,
        bool? hasClients)
        => Check(before, target, ModuleCatalog.All, hasClients);

    /// <param name="hasClients">Whether the organisation has clients. true
    /// and false are for when that is known; null leaves the choice of
    /// service types alone, which is what a caller that has no clients to
    /// look at must say rather than pass a wrong false.</param>
    public static IReadOnlyList<ModuleRefusal> Check(
        IEnumerable<string> before, IEnumerable<string> target,
        IReadOnlyList<ModuleDefinition> modules, bool? hasClients)
    {
        // Services is looked up by key, and rule 4 only applies when this catalogue has it, so a
        // trimmed catalogue passed in tests skips the rule.
        const string services = "SERVICES";

        var catalogue = new Catalogue(modules);
        // Unknown names in the set as it stood are dropped, not refused; only what the target
        // names is held against it.
        var was = catalogue.Read(before, out _);
        var will = catalogue.Read(target, out var unknown);
        var refused = new List<ModuleRefusal>();

        foreach (var key in unknown)
            refused.Add(new ModuleRefusal(key, "Not a part of Raldalio.", $"There is no part of Raldalio called {key}."));

        // These go through ModuleReading, so Services reads as on when any service type is, and a
        // reserved part reads as off even if it is named.
        bool Was(string key) => catalogue.IsOn(was, key);
        bool Will(string key) => catalogue.IsOn(will, key);

        // 1. A part that is always on cannot be named in or out of a set.
        foreach (var m in modules.Where(m => !m.Switchable && was.Contains(m.Key) != will.Contains(m.Key)))
            refused.Add(new ModuleRefusal(m.Key, "Always on.", $"{m.Name} is always on, so it cannot be switched."));

        // 2. A part that has not yet been put together cannot be switched on.
        foreach (var m in modules.Where(d => d.Reserved && will.Contains(d.Key)))
            refused.Add(new ModuleRefusal(m.Key, "Not offered yet.", $"{m.Name} is not offered yet, so it cannot be switched on."));

        // 3. A part, however small, is finished or it is off; never half on.
        foreach (var m in modules.Where(d => d.Switchable && Will(d.Key)))
        {
            // The needs below are judged more strictly for a part being switched on than for one
            // that was already on.
            var switchingOn = !Was(m.Key);

            // A part already on is refused only for a need that was met before and is lost now.
            // For example, if A needs B and C, and only B was on, dropping B is refused but C is
            // not asked for.
            var unmet = m.Needs.Where(n => !Will(n) && (switchingOn || Was(n))).Select(catalogue.NameOf).ToList();
            if (unmet.Count > 0)
                refused.Add(new ModuleRefusal(m.Key, $"Needs {And(unmet)}.", $"{m.Name} needs {And(unmet)}."));

            // Switching on, one of these wants asking for; a saved set is only
            // asked that it is consistent, so a name it does not know by name
            // is not grounds to call it wrong.
            if (m.RequiresAny.Length > 0 && !m.RequiresAny.Any(Will)
                && (switchingOn || m.RequiresAny.Any(Was)))
            {
                // Names come out joined with "or". For example, X, Y and Z come out as "X, Y or
                // Z".
                var names = Or(m.RequiresAny.Select(catalogue.NameOf).ToList());
                refused.Add(new ModuleRefusal(m.Key, $"Needs {names}.", $"{m.Name} needs {names}."));
            }

            // OfferedOnlyWith is asked only when a part is being switched on; a part already on
            // keeps its place even when a companion goes.
            var clash = switchingOn
                ? m.OfferedOnlyWith.Where(o => !Will(o)).Select(catalogue.NameOf).ToList()
                : [];
            if (clash.Count > 0)
                refused.Add(new ModuleRefusal(m.Key, $"Not yet available without {And(clash)}.", $"{m.Name} is not yet available without {And(clash)}."));
        }

        // 3b. Pick one: of two or more parts meaning that one end of a
        //     throughline, only one may be on — how the client leaves a
        //     service is either a lapse date or a signed departure, never
        //     both at once.
        foreach (var group in modules
            .Where(m => m.Switchable && m.PickOne != null)
            .GroupBy(m => m.PickOne!))
        {
            // This uses Will, not the raw set, so a reserved member counts as off here.
            var both = group.Where(m => Will(m.Key)).ToList();
            if (both.Count < 2) continue;
            // A clash that was already saved is left standing; only a change that adds to it is
            // refused.
            if (both.All(m => Was(m.Key))) continue; // already all on before

            var names = And(both.Select(m => m.Name).ToList());
            // The blame goes to a member newly on. The ?? fallback keeps the line total, but
            // because of the check above a new member is always found.
            var culprit = both.FirstOrDefault(m => !Was(m.Key)) ?? both[0];
            refused.Add(new ModuleRefusal(culprit.Key,
                $"Only one of {names} can be on.",
                $"Only one of {names} can be on."));
        }

        // 4. Fixed once used. Service types are what the organisation is set
        //    up to provide, and the offer of one is part of every funding line
        //    that goes on it, so taking it away after clients exist would
        //    unstring those lines.
        if (hasClients == true && catalogue.Find(services) is not null
            && Was(services) != Will(services))
        {
            // Whichever way Services moves, it is refused alike; only the wording differs.
            var name = catalogue.NameOf(services);
            refused.Add(new ModuleRefusal(services, "Fixed once there are clients.",
                Will(services)
                    ? $"{name} cannot be switched on once the organisation has clients."
                    : $"{name} cannot be switched off once the organisation has clients."));
        }

        // Empty means the change may go ahead. The order is the same as the rules: unknown names
        // first, then by rule.
        return refused;
    }

    private static string And(IReadOnlyList<string> names) => Join(names, "and");
    private static string Or(IReadOnlyList<string> names) => Join(names, "or");

    /// <summary>
    /// Names are joined with a comma before the last, with no Oxford comma. For example, A, B and C
    /// come out as "A, B and C"; no names give an empty string.
    /// </summary>
    private static string Join(IReadOnlyList<string> names, string last) => names.Count switch
    {
        0 => "",
        1 => names[0],
        _ => $"{string.Join(", ", names.Take(names.Count - 1))} {last} {names[^1]}",
    };

    /// <summary>
    /// Looks modules up by their current or old keys, ignoring case, so the
    /// questions other places ask of a set and the check here cannot disagree.
    /// </summary>
    private sealed class Catalogue
    {
        // Keys and the old keys carried behind them, so a set written before
        // a rename still finds its part. A key written twice keeps the first
        // module that named it.
        private readonly Dictionary<string, ModuleDefinition> _byKey;

        /// <summary>
        /// Each module's own key is put ahead of its old keys, so when First() picks among modules
        /// sharing a key, the one listed earlier in the catalogue wins.
        /// </summary>
        public Catalogue(IReadOnlyList<ModuleDefinition> modules)
            => _byKey = modules
                .SelectMany(m => m.OldKeys.Select(old => (old, m)).Prepend((old: m.Key, m)))
                .GroupBy(x => x.old, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().m, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Keys are trimmed before lookup, so " services " finds SERVICES; a null key finds
        /// nothing.
        /// </summary>
        public ModuleDefinition? Find(string key)
            => key is not null && _byKey.TryGetValue(key.Trim(), out var m) ? m : null;

        public string NameOf(string key) => Find(key)?.Name ?? key;

        /// <summary>
        /// Whether any service type is on is worked out again on every call.
        /// </summary>
        public bool IsOn(IReadOnlySet<string> keys, string key)
            => ModuleReading.IsOn(Find(key), keys, keys.Any(k => Find(k)?.Category == ModuleCategory.ServiceType));

        /// <summary>
        /// The current keys of what a set names; names this version does not
        /// know come back in <paramref name="unknown"/>, each once.
        /// </summary>
        public HashSet<string> Read(IEnumerable<string> keys, out List<string> unknown)
        {
            var read = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            unknown = [];

            foreach (var raw in keys)
            {
                // Null and blank entries are skipped, not reported as unknown.
                var key = raw?.Trim() ?? "";
                if (key.Length == 0) continue;

                var m = Find(key);
                // An old key is stored as the module's current key, so two spellings of one part
                // count once.
                if (m is not null) read.Add(m.Key);
                else if (!unknown.Contains(key, StringComparer.OrdinalIgnoreCase)) unknown.Add(key);
            }

            return read;
        }
    }
}
