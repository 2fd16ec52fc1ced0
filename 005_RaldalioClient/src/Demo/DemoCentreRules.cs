using Raldalio.Application.DTOs.Demo;
using Raldalio.Client.Modules;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Demo;

/// <summary>
/// Wording and visibility rules for the demo centre's Scenarios and Outbox tabs, which read values
/// the demo stores and send nothing.
/// </summary>
public static class DemoCentreRules
{
    /// <summary>
    /// These are the tab keys that Pick checks against Tabs. Renaming one sends any saved choice
    /// back to the first tab.
    /// </summary>
    public const string Scenarios = "scenarios";
    public const string Outbox = "outbox";

    /// <summary>The right that opens the centre.</summary>
    public const string Key = "ACCESS_VIEW";

    /// <summary>The title shown where the demo holds no scenarios.</summary>
    public const string ScenariosEmptyTitle = "No scenarios in this demo";

    /// <summary>The line under it.</summary>
    public const string ScenariosEmptyNote =
        "The scenarios come with the demo when it is built. This one was built without them.";

    /// <summary>What a code send was.</summary>
    public const string Codes = "Codes";

    /// <summary>What a form-link send was.</summary>
    public const string Links = "Links";

    /// <summary>What an email was.</summary>
    public const string Emails = "Emails";

    /// <summary>What a text was.</summary>
    public const string Texts = "Texts";

    /// <summary>The band over the outbox, saying nothing in it went out.</summary>
    public const string NotSentBand =
        "Not sent. Raldalio Demo sends nothing, so this was kept here instead. It goes at tonight's reset, at 3:30 am.";

    /// <summary>The title shown where the outbox is empty.</summary>
    public const string EmptyTitle = "Nothing sent yet today";

    /// <summary>The line under it.</summary>
    public const string EmptyNote =
        "When the demo would send a code, a form link, an email or a text, it shows here instead.";

    /// <summary>
    /// Whether the centre is shown to whoever is signed in: the demo holds it,
    /// whoever holds <see cref="Key"/> reads it, and the home's own switch is on.
    /// </summary>
    /// <param name="modules">
    /// The modules the home holds; all of them where none are given.
    /// </param>
    public static bool Reveals(bool demoOn, bool allAccess, Func<string, bool> holds,
                               ModuleSet? modules = null)
        => demoOn
           && ModuleSurfaces.May(allAccess, holds, modules ?? ModuleSet.Everything, Key)
           && ModuleSurfaces.CentreOn("demo", modules ?? ModuleSet.Everything);

    /// <summary>A tab that is there; one that has gone opens the first.</summary>
    public static string Pick(string asked)
        => Tabs.Any(t => t.Key == asked) ? asked : Tabs[0].Key;

    /// <summary>Whether there is more than one way to read it.</summary>
    public static bool ShowStrip => Tabs.Count > 1;

    /// <summary>
    /// The centres the scenarios are built on, each once, in the order they
    /// first come. A scenario without one is left out.
    /// </summary>
    public static IReadOnlyList<string> CentresOf(IEnumerable<DemoScenarioDto> scenarios)
        => scenarios.Select(s => s.Centre)
               .Where(c => !string.IsNullOrWhiteSpace(c))
               .Distinct()
               .ToList();

    /// <summary>What the button that opens a scenario's page says.</summary>
    public static string OpenTitle(DemoScenarioDto s) => "Open " + s.Name;

    /// <summary>The thing a send was, from what was set on it.</summary>
    public static string KindOf(DemoOutboxMessageDto m)
    {
        // An empty Code counts the same as a missing one here, which matches CarriedOf.
        if (!string.IsNullOrEmpty(m.Code)) return Codes;
        if (!string.IsNullOrEmpty(m.Link)) return Links;
        // Code is checked before link, so a send carrying both counts as Codes. Any channel other
        // than "Text", in any case, counts as Emails.
        return string.Equals(m.Channel, "Text", StringComparison.OrdinalIgnoreCase) ? Texts : Emails;
    }

    /// <summary>
    /// What a send carried with it: the code, else the link, else nothing.
    /// </summary>
    public static string? CarriedOf(DemoOutboxMessageDto m)
        => !string.IsNullOrEmpty(m.Code) ? m.Code : m.Link;

    /// <summary>
    /// What a send is called: its subject, else its body on one line,
    /// because a Text send sets no Subject.
    /// </summary>
    public static string SaidOf(DemoOutboxMessageDto m)
        => !string.IsNullOrWhiteSpace(m.Subject)
            ? m.Subject.Trim()
            : OneLine(m.Body);

    private static string OneLine(string s)
    {
        // Blank lines drop out and each line is trimmed, so "Hi\r\n\r\n  there" reads as "Hi
        // there".
        string flat = string.Join(' ', s.Split(new[] { '\r', '\n' },
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        // A long body is cut to 157 characters plus "...", which comes to exactly 160. A body of
        // 200 characters shows its first 157.
        return flat.Length > 160 ? flat[..157] + "..." : flat;
    }

    /// <summary>The tabs, in order, with the help each shows.</summary>
    public static IReadOnlyList<(string Key, string Label, string Help)> Tabs { get; } = new[]
    {
        (Scenarios, "Scenarios",
            "What is built into Raldalio Demo, and the page each one shows on. Each is put back at the 3:30 am reset"),
        (Outbox, "Outbox",
            "What Raldalio Demo would have sent today. Nothing leaves a demo, and this list is cleared at 3:30 am")
    };

    /// <summary>The kinds of send, in the order they read.</summary>
    public static readonly IReadOnlyList<string> Kinds = new[] { Codes, Links, Emails, Texts };
}
