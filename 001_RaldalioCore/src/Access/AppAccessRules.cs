using Raldalio.Core.Enums;

namespace Raldalio.Core.Access;

/// <summary>
/// The four places a person can be let in, and the defaults that apply when a person has no tick of their own.
/// A set value always wins; only an unset one takes the default.
/// </summary>
public static class AppAccessRules
{
    /// <summary>
    /// These strings are matched by value in the label switch and in AppTicks.Names, so renaming
    /// one means changing those places too.
    /// </summary>
    public const string Phone = "Phone";
    public const string Pc = "Pc";
    public const string Web = "Web";
    public const string Terminal = "Terminal";

    /// <summary>
    /// The words an editor sees for each place.
    /// </summary>
    public static string Label(string app) => app switch
    {
        Phone => "Phone app",
        Pc => "PC app",
        Web => "Web",
        Terminal => "Site terminal",
        _ => app,
    };

    /// <summary>
    /// The web follows the desktop tick unless set on its own.
    /// </summary>
    public static bool WebOn(bool desktopOn, bool? webOn) => webOn ?? desktopOn;

    /// <summary>
    /// The terminal follows <see cref="TerminalByDefault"/> unless set on its own.
    /// </summary>
    public static bool TerminalOn(bool desktopOn, bool? terminalOn, bool clientSide) =>
        terminalOn ?? TerminalByDefault(desktopOn, clientSide);

    /// <summary>
    /// The default a person with no terminal tick takes: on with the desktop, but never for a client-side user.
    /// </summary>
    public static bool TerminalByDefault(bool desktopOn, bool clientSide) => desktopOn && !clientSide;

    /// <summary>
    /// The kinds of user who count as client-side.
    /// </summary>
    public static bool IsClientSide(UserType kind)
        => kind is UserType.ContactPerson or UserType.ServiceClient or UserType.Client;

    /// <summary>
    /// A raw number is cast with no range check. A value outside the enum is not one of the three
    /// client-side kinds, so it counts as not client-side.
    /// </summary>
    public static bool IsClientSide(long userKind) => IsClientSide((UserType)userKind);

    /// <summary>
    /// Every place a person can be let in, in the order the grid lists them (Phone, Pc, Web, Terminal).
    /// </summary>
    public static IReadOnlyList<string> All { get; } = [Phone, Pc, Web, Terminal];
}

/// <summary>
/// A person's four app entry ticks. <see cref="Any"/> asks whether the person has been let in anywhere at all.
/// </summary>
public sealed record AppTicks(bool Phone, bool Pc, bool Web, bool Terminal)
{
    /// <summary>Locked out of <b>every</b> place.</summary>
    public static AppTicks None { get; } = new(false, false, false, false);

    /// <summary>
    /// True if even one tick is set. Only a person with all four ticks off counts as let in
    /// nowhere.
    /// </summary>
    public bool Any => Phone || Pc || Web || Terminal;

    /// <summary>The ticked places, in grid order.</summary>
    public IReadOnlyList<string> Names() => AppAccessRules.All
        .Where(a => a switch
        {
            "Phone" => Phone,
            "Pc" => Pc,
            "Web" => Web,
            _ => Terminal,
        })
        .ToList();

    /// <summary>
    /// The ticked places as plain words - <c>"Phone app and Site terminal"</c>. Says plainly when nothing was ticked ("no app").
    /// </summary>
    public string Sentence()
    {
        // Names keeps the grid order, so the sentence always lists places in that order. For
        // example, Pc and Terminal ticked gives "PC app and Site terminal", and three ticked gives
        // "Phone app, PC app and Web".
        var names = Names().Select(AppAccessRules.Label).ToList();
        return names.Count switch
        {
            0 => "no app",
            1 => names[0],
            _ => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1],
        };
    }
}
