namespace EvtaRel.UI.Shell;

/// <summary>
///   One key, or a combination of them, that runs a <see cref="Shortcut"/>.
/// </summary>
/// <param name="Combo">
///   The keys, lower-cased and in one order — <c>ctrl+s</c>,
///   <c>alt+arrowleft</c>. The cheatsheet writes it properly on screen.
/// </param>
/// <param name="Command">
///   The named command the key runs, or null when the screen handles the key
///   itself.
/// </param>
public sealed record ShortcutBinding(string Combo, string? Command = null);

/// <summary>
///   One thing the keyboard can do, written out where a person and the page
///   that carries it out can both find it.
/// </summary>
/// <remarks>
///   <see cref="Display"/> is the key as shown to a person, <see cref="Label"/>
///   what it does, <see cref="Group"/> the cheatsheet heading it sits under, and
///   <see cref="Bindings"/> the keys the page actually listens for.
/// </remarks>
public sealed record Shortcut(
    string Display,
    string Label,
    string Group,
    IReadOnlyList<ShortcutBinding> Bindings,
    /// <summary>The feature that has to be present for this to mean anything.</summary>
    string? Needs = null);

/// <summary>
///   The keyboard, in one place.
/// </summary>
public static class Shortcuts
{
    /// <summary>
    /// The switcher: search people, teams and actions.
    /// </summary>
    public const string Search = "search";

    /// <summary>
    /// The box on the screen you are on, filtered as you type.
    /// </summary>
    public const string Find = "find";

    /// <summary>
    /// The cheatsheet of these keys.
    /// </summary>
    public const string Sheet = "sheet";

    /// <summary>
    /// The command for Ctrl+,. It is not in AllowedOverModal, so it does not run while a
    /// full-screen page is up.
    /// </summary>
    public const string Settings = "settings";
    /// <summary>
    /// The command for Ctrl+L. It is one of the six commands AllowedOverModal lets through a
    /// full-screen page.
    /// </summary>
    public const string Lock     = "lock";

    /// <summary>
    /// Refresh what is on screen.  <c>F5</c> and <c>Ctrl+R</c> mean the same.
    /// </summary>
    public const string Refresh = "refresh";

    /// <summary>
    /// The command for Ctrl+Shift+F. It is allowed over a full-screen page, like Lock.
    /// </summary>
    public const string Feedback = "feedback";
    /// <summary>
    /// The command for F1. It is allowed over a full-screen page too.
    /// </summary>
    public const string Help     = "help";

    /// <summary>
    /// Reply or start a thread without leaving the page.
    /// </summary>
    public const string Threads = "threads";

    /// <summary>
    /// The next tab on the page.  <c>Ctrl+Tab</c> and <c>Ctrl+PgDn</c> both run
    /// this one command.
    /// </summary>
    public const string NextTab = "tab:next";

    /// <summary>Previous tab — <c>Ctrl+Shift+Tab</c> or <c>Ctrl+PgUp</c>.</summary>
    public const string PreviousTab = "tab:prev";

    /// <summary>
    /// The next band of the page — menu, then top bar, then content.  F6 is the
    /// one assistive technology already speaks.
    /// </summary>
    public const string NextRegion = "region:next";

    /// <summary>The previous band — Shift+F6.</summary>
    public const string PreviousRegion = "region:prev";

    /// <summary>
    /// Prefix for the rail's moves: <c>rail:1</c> is the first item, and
    /// <c>rail:3</c> the third.
    /// </summary>
    public const string RailPrefix = "rail:";

    /// <summary>
    /// How many of the rail's keys there are: Alt+1 to Alt+9.
    /// </summary>
    public const int RailKeys = 9;

    /// <summary>
    /// Go back — <c>Alt+←</c>.
    /// </summary>
    public const string Back = "back";

    /// <summary>
    /// The group header every screen understands.  These are the words the
    /// cheatsheet shows, so they have to be words a person can picture.
    /// </summary>
    public const string Anywhere           = "Anywhere";
    /// <summary>
    /// Groups lists each heading once, in the order it first appears in All. Today that order is
    /// Anywhere, Moving around, Tabs, Lists, Drawers and menus, In the search box. Moving entries
    /// in All reorders the cheatsheet.
    /// </summary>
    public const string MovingAround       = "Moving around";
    /// <summary>
    /// Home / End is shown under both Tabs and Lists, so Display is not unique across All. Key the
    /// cheatsheet on group and display together.
    /// </summary>
    public const string Tabs               = "Tabs";
    /// <summary>
    /// The entries under this heading have empty Bindings. They only appear on the cheatsheet and
    /// add nothing to Bindings, so the list itself must handle these keys.
    /// </summary>
    public const string Lists              = "Lists";
    /// <summary>
    /// Ctrl+S and Ctrl+Enter are bound with a null command. They appear in Bindings, but the open
    /// drawer or menu acts on them itself.
    /// </summary>
    public const string DrawersAndMenus    = "Drawers and menus";
    /// <summary>
    /// Both entries here have empty Bindings, so the search box handles its own keys.
    /// </summary>
    public const string InTheSearchBox     = "In the search box";

    /// <summary>
    /// What every screen means by each of these.
    /// </summary>
    public static IReadOnlyList<Shortcut> All { get; } =
    [
        new("Ctrl+K", "Search people, teams and actions", Anywhere, [new("ctrl+k", Search)]),
        new("Ctrl+/", "Show these keys",                  Anywhere, [new("ctrl+/", Sheet), new("ctrl+shift+?", Sheet)]),
        new("F5 / Ctrl+R", "Refresh what is on screen",   Anywhere, [new("f5", Refresh), new("ctrl+r", Refresh)]),
        new("Ctrl+F", "Search the list on screen",        Anywhere, [new("ctrl+f", Find)]),
        new("Ctrl+,", "Go to Settings",                   Anywhere, [new("ctrl+,", Settings)]),
        new("Ctrl+L", "Lock the screen",                  Anywhere, [new("ctrl+l", Lock)]),
        new("Ctrl+Shift+F", "Send feedback about this screen", Anywhere, [new("ctrl+shift+f", Feedback)]),
        new("Ctrl+Shift+M", "Reply or start a thread without leaving the page", Anywhere,
            [new("ctrl+shift+m", Threads)], Threads),
        new("F1", "Help for this screen",                 Anywhere, [new("f1", Help)]),

        new("F6 / Shift+F6", "Move between the menu, the top bar and the page", MovingAround,
            [new("f6", NextRegion), new("shift+f6", PreviousRegion)]),
        new("Alt+←", "Go back",                           MovingAround, [new("alt+arrowleft", Back)]),
        new("Alt+1…9", "Go to the rail's first, second, third item…", MovingAround,
            [.. Enumerable.Range(1, RailKeys).Select(n => new ShortcutBinding($"alt+{n}", $"{RailPrefix}{n}"))]),
        new("Alt+Shift+↑ ↓", "Move the rail item you are on up or down", MovingAround, []),

        new("Ctrl+Tab / Ctrl+PgDn", "Next tab on the page", Tabs,
            [new("ctrl+tab", NextTab), new("ctrl+pagedown", NextTab)]),
        new("Ctrl+Shift+Tab / Ctrl+PgUp", "Previous tab on the page", Tabs,
            [new("ctrl+shift+tab", PreviousTab), new("ctrl+pageup", PreviousTab)]),
        new("← →", "Along a row of tabs, opening each", Tabs, []),
        new("Home / End", "First or last tab",          Tabs, []),

        new("↑ ↓", "Move through the rows",             Lists, []),
        new("Home / End", "First or last row",          Lists, []),
        new("PgUp / PgDn", "Move a screenful",          Lists, []),
        new("Enter", "Open the selected row",           Lists, []),
        new("Space", "Tick the selected row",           Lists, []),
        new("Shift+F10", "Open the row's menu",         Lists, []),
        new("Tab", "Move to the row's buttons, then past the list", Lists, []),

        new("Esc", "Close, or ask about unsaved work",  DrawersAndMenus, []),
        new("Ctrl+S", "Save",                           DrawersAndMenus, [new("ctrl+s", null)]),
        new("Ctrl+Enter", "Next, or finish the flow",   DrawersAndMenus, [new("ctrl+enter", null)]),

        new("↑ ↓ / Tab", "Move through the results",    InTheSearchBox, []),
        new("Enter", "Open the highlighted one, or search now", InTheSearchBox, []),
    ];

    /// <summary>
    /// Every key the screens listen for, taken from all the shortcuts above.
    /// </summary>
    public static IReadOnlyList<ShortcutBinding> Bindings { get; } =
        [.. All.SelectMany(s => s.Bindings)];

    /// <summary>
    /// The headings the cheatsheet shows, in the order they appear.
    /// </summary>
    public static IReadOnlyList<string> Groups { get; } =
        [.. All.Select(s => s.Group).Distinct()];

    /// <summary>
    /// The zero-based rail place a command names, or null when it does not name
    /// one (<c>rail:0</c>, or anything that is not a rail move at all).
    /// </summary>
    public static int? RailIndex(string command) =>
        command.StartsWith(RailPrefix, StringComparison.Ordinal)
        && int.TryParse(command.AsSpan(RailPrefix.Length), out var n) && n >= 1
            ? n - 1
            : null;

    /// <summary>
    /// What a full-screen page between a person and their work still answers to:
    /// search, lock, the cheatsheet, feedback, help and threads.
    /// </summary>
    public static bool AllowedOverModal(string command) =>
        command is Search or Lock or Sheet or Feedback or Help or Threads;

    /// <summary>
    /// The shortcuts whose needed feature, if any, the page has to offer.
    /// </summary>
    public static IEnumerable<Shortcut> For(Func<string, bool> has) =>
        All.Where(s => s.Needs is not { } need || has(need));

    /// <summary>
    /// Whether a command may run; nothing does while a cover is up.
    /// </summary>
    public static bool AllowedUnderCover(string command, bool covered) => !covered;
}
