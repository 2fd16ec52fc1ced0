namespace Raldalio.Core.Modules;

/// <summary>Filters rows by a kind the row carries: a row's kind is its permission too.</summary>
public static class ModuleRows
{
    /// <summary>Keeps the to-do rows whose kind is owned by no module or by a switched-on module, against the loaded catalogue.</summary>
    public static IReadOnlyList<T> ToDoList<T>(IEnumerable<T> rows, Func<T, string> kind, ModuleSet set) =>
        ToDoList(rows, kind, set, ModuleMap.Catalogue);

    /// <summary>Keeps the to-do rows whose kind is owned by no module or by a switched-on module.</summary>
    public static IReadOnlyList<T> ToDoList<T>(IEnumerable<T> rows, Func<T, string> kind, ModuleSet set, ModuleLookups owners) =>
        rows.Where(row =>
        {
            // The kind selector runs once per row; a kind no module owns keeps the row, so unknown
            // kinds always show.
            var module = owners.ModuleOfToDoListKind(kind(row));
            // ToList below materialises the filter, so rows are judged against the set as it is at
            // call time.
            return module is null || set.IsOn(module);
        }).ToList();

    /// <summary>Whether one notification kind is on, against a resolved set and its owners.</summary>
    public static bool NotificationOn(string kind, ModuleSet set, ModuleLookups owners)
    {
        // Same rule as keys: an unowned notification kind is always on, and only an owned kind can
        // be switched off.
        var module = owners.ModuleOfNotificationKind(kind);
        return module is null || set.IsOn(module);
    }

    /// <summary>The notification kinds that are on, by the same test as <see cref="NotificationOn"/>.</summary>
    public static IReadOnlyList<string> NotificationKindsOn(ModuleSet set, ModuleLookups owners) =>
        NotificationKinds.All.Where(kind => NotificationOn(kind, set, owners)).ToList();
}
