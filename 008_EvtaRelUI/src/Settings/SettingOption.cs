namespace EvtaRel.UI.Settings;

/// <summary>
/// One member of a group of choices: which member it is, what it is called, what it is for, and the colours
/// that stand for it.
/// </summary>
/// <param name="Key">What is saved when it is picked — a theme name, a type scale, a typeface.</param>
/// <param name="Name">Its name, exactly as the screen shows it.</param>
/// <param name="Why">
/// What it is <i>for</i> — who the choice suits and what to expect of it (the high-contrast theme overriding a
/// provider's colours, the type scale asking for more scrolling).
/// </param>
/// <param name="Swatch">The colours that stand for it, as a CSS value the selector paints.</param>
public sealed record SettingOption(string Key, string Name, string Why, string Swatch)
{
    /// <summary>The name, then what it is for, as one phrase: what a screenreader speaks for the option.</summary>
    public string AccessibleName => string.IsNullOrEmpty(Why) ? Name : Name + ". " + Why;
}
