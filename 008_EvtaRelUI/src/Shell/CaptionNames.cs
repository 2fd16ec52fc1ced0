namespace EvtaRel.UI.Shell;

/// <summary>
/// Which toolbar buttons are hidden, held as a string of one letter per
/// hidden button. Empty shows every button; a letter present hides that
/// button.
/// </summary>
/// <param name="Off">The letters of the hidden buttons, in toolbar order.</param>
public sealed record CaptionNames(
    string Off)
{
    /// <summary>The setting this class is read from.</summary>
    public const string Reading = "look.captionnames";

    /// <summary>The stored value that shows every button.</summary>
    public const string AllShown = "shown";

    public const string Notifications = "notifications";
    public const string Reminders = "reminders";
    public const string Threads = "threads";
    public const string Help = "help";
    public const string Refresh = "refresh";
    public const string Popout = "popout";

    /// <summary>Leads a stored value written in the current form.</summary>
    public const char Mark = '+';

    // The letters a stored value could hold before the threads button existed
    // (see Read).
    private const string BeforeThreads = "nrhfp";

    /// <summary>
    /// The buttons in toolbar order, each with its key, its letter and its
    /// caption. A letter already stored keeps its meaning, so letters are
    /// never reused.
    /// </summary>
    public static readonly IReadOnlyList<(string Key, char Letter, string Caption)> Buttons =
    [
        ("notifications", 'n', "Notifications"),
        ("reminders", 'r', "Reminders"),
        ("threads", 't', "Skywire"),
        ("help", 'h', "Help"),
        ("refresh", 'f', "Refresh"),
        ("popout", 'p', "Popout")];

    public static CaptionNames Default { get; } = new("");

    /// <summary>Whether the button behind <paramref name="key"/> stays on.
    /// An unknown key is always shown.</summary>
    public bool Shows(string key)
    {
        var letter = Letter(key);
        // An unknown key has no letter and so is always shown.
        return letter is null || !Off.Contains(letter.Value);
    }

    /// <summary>False when none of the known buttons is shown.</summary>
    public bool AnyShown => Buttons.Any(b => !Off.Contains(b.Letter));

    public bool AnyShownOf(IEnumerable<string> keys) => keys.Any(Shows);

    /// <summary>A copy with the button behind <paramref name="key"/> shown or
    /// hidden; an unknown key returns this instance unchanged.</summary>
    public CaptionNames With(string key, bool on)
    {
        var letter = Letter(key);
        return letter is null
            ? this
            : From(on ? Off.Replace(letter.Value.ToString(), "") : Off + letter.Value);
    }

    /// <summary>
    /// All(false) hides every button, including any added later, because it lists every letter.
    /// </summary>
    public static CaptionNames All(bool on) =>
        on ? Default : From(new string([.. Buttons.Select(b => b.Letter)]));

    /// <summary>The stored form: "+" followed by the hidden letters, or
    /// <see cref="AllShown"/> when nothing is hidden.</summary>
    public string Stored => Off.Length > 0 ? "+" + Off : AllShown;

    public static CaptionNames Read(string? stored)
    {
        // A null, empty or "shown" value shows every button.
        if (string.IsNullOrEmpty(stored) || stored == AllShown) return Default;
        // A value led by the mark is in the current form; letters it holds that no button knows
        // are dropped by From.
        if (stored[0] == '+') return From(stored[1..]);

        // An unmarked value is in the older form, where only the letters before the threads button
        // can mean anything; any other character is ignored.
        var names = From(new string([.. stored.Where(BeforeThreads.Contains)]));
        // An older value that hides every button it knew of hides the newer
        // ones as well.
        if (BeforeThreads.All(names.Off.Contains)) return All(false);
        // An older value hiding only some buttons keeps the threads button shown, since its letter
        // is absent.
        return names;
    }

    /// <summary>
    /// Rebuilds the letters in toolbar order with each kept once, so "pn" and "npp" both become
    /// "np" and equal values compare equal.
    /// </summary>
    private static CaptionNames From(string letters) => new(
        new string([.. Buttons.Select(b => b.Letter).Where(letters.Contains)]));

    /// <summary>
    /// A missing key yields the default tuple, whose Key is null, so the pattern tells "not found"
    /// from a match.
    /// </summary>
    private static char? Letter(string key) => Buttons.FirstOrDefault(b => b.Key == key) is { Key: not null } found
        ? found.Letter
        : null;
}
