namespace Raldalio.Application.Help;

/// <summary>Which walk through the screens a person is on; a practice walk is a different guide from a real one.</summary>
public enum HelpWalk
{
    /// <summary>
    /// None is the default, meaning no walk is in progress.
    /// </summary>
    None,
    Real,
    Practice,
    Tour
}
