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
    Tour,
    /// <summary>The show around the screen, where nothing is changed.</summary>
    Show = Tour,
    /// <summary>A walk made for real, on the reader's own work.</summary>
    Interviewing = Real,
    /// <summary>A training walk, on a practice record removed at the end.</summary>
    Training = Practice,
    /// <summary>A tour of what the screen has already got: no tabs are pressed for it.</summary>
    Got = Tour,
    /// <summary>No walk named: the steps go as they match.</summary>
    Match = None
}
