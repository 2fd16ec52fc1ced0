namespace EvtaRel.UI.Services.Connectivity;

/// <summary>The screen's own words, written in its files. Not a settings value — a theme is a word the screen sets on itself.</summary>
public static class OfflineLookRules
{
    public const string Theme = "offline";

    /// <summary>
    /// True while the look is on: in the sitting that loses the link, or at L3 (and L4)
    /// while signed in and the link is out — from the minute the held wears it,
    /// whether asked from the phone band or worn in another tab, when the device
    /// already knows it is not going to answer, or from the minute time says it is out.
    /// </summary>
    public static bool Wears(bool inSitting, bool on, bool signedIn, ConnectionStatus status,
        bool minutePassed, bool planned, bool woreIt) =>
        inSitting || (on && signedIn && status == ConnectionStatus.NotConnected && (woreIt || planned || minutePassed));

    /// <summary>Why the screen is telling it — the good ending is its own words.</summary>
    public static OfflineReason Reason(ConnectionSide side, bool planned) =>
        planned || side == ConnectionSide.Maintenance ? OfflineReason.Maintenance
        : side == ConnectionSide.NoNetwork ? OfflineReason.NoNetwork
        : OfflineReason.NotAnswering;

    /// <summary>A good ending settles the look at once ONLY when there is no form under it — the form ends it itself, taking its held fields with it.</summary>
    public static bool OutageOver(bool inSitting, ConnectionStatus status) =>
        !inSitting && status != ConnectionStatus.NotConnected;

    /// <summary>Each distinct outage gets ONE notice — a second pass over the same outage finds nothing new to say.</summary>
    public static bool NoticeDue(bool wears, bool shownThisOutage) => wears && !shownThisOutage;
}

/// <summary>
/// Which level's devices the look tells as not being reached.
/// Every app offers it with its station's switch: above L0 it
/// turns on with the devices and the link and is kept as chosen, never moved on its
/// own; at L0 it is the held work's switch alone — a full technical outage at
/// L0 is not the screen's business. The phone time is what says it is out;
/// the other devices agree after proving it.
/// </summary>
public sealed class OfflineLookSwitch
{
    public static OfflineLookSwitch LevelZero { get; } = new();
    /// <summary>
    /// Always waits the five-minute phone wait; LevelZero keeps the default from
    /// OutageBannerRules.ShowAfter.
    /// </summary>
    public static OfflineLookSwitch Always { get; } = new() { IsAlways = true, WaitsFor = PhoneWait };

    /// <summary>The phone's wait: five minutes.</summary>
    public static TimeSpan PhoneWait => TimeSpan.FromMinutes(5);

    public bool IsAlways { get; private init; }

    /// <summary>How long the outage must last before the switch's look is seen.</summary>
    public TimeSpan WaitsFor { get; private init; } = OutageBannerRules.ShowAfter;

    /// <summary>True when the switch's look is on for these devices.</summary>
    public bool On(ConnectionScreens screens) => IsAlways || screens.On;
}
