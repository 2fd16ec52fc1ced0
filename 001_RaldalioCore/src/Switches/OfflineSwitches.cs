namespace Raldalio.Core.Switches;

/// <summary>
/// Offline-capable computers: which ones are allowed them, and what Raldalio does with one.
/// </summary>
public static class OfflineSwitches
{
    /// <summary>Whether computers may be registered for offline use at all.</summary>
    public static readonly SwitchKey Enabled = new(
        "offline.enabled",
        "People who hold Use offline access can register a computer, and somebody else " +
        "approves it: an administrator, or the organisation's privacy officer. " +
        "When this is off, no computer can register, and every registered computer is told " +
        "that offline access is off.");

    /// <summary>What the app does when it cannot reach Raldalio.</summary>
    public static readonly SwitchKey Mode = new(
        "offline.mode",
        "People who hold Use offline mode get offline mode on a computer set to take it " +
        "from Admin, the next time the app starts after they sign in: the window says when Raldalio " +
        "cannot be reached, and, while Notes sent once is on, a note that could not be " +
        "sent is kept on the computer and sent by itself later. When this is off, nobody " +
        "gets it from here.");
}
