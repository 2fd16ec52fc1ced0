using Raldalio.Client;
using Microsoft.Extensions.Configuration;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>The new UX's note that Raldalio cannot be reached right now — the words and the rules,
/// kept apart from the watching so the rules are checkable without a timer.</summary>
public static class OutageBannerRules
{
    /// <summary>The configuration key that switches the note on.</summary>
    public const string Setting = "Offline:OutageBanner";

    /// <summary>Whether the note shows at all — off unless the operator switches it on (Offline:OutageBanner),
    /// and only while the connection screens are on. A value that does not parse as true or false is off.</summary>
    public static bool IsOn(IConfiguration? configuration)
        => ConnectionScreens.IsOn(configuration) && bool.TryParse(configuration?[Setting], out var on) && on;

    /// <summary>How long the connection must stay down before the note shows, so a moment of lost
    /// connection stays silent.</summary>
    public static readonly TimeSpan ShowAfter = TimeSpan.FromSeconds(60);

    /// <summary>The note's first sentence.</summary>
    public const string Lead = "Raldalio cannot be reached.";

    /// <summary>The band's second sentence while a note can still be added — a note is kept on this
    /// computer and sent when Raldalio answers.</summary>
    public const string KeptRest = "A note you add is kept on this computer and will be sent when it answers. Save anything else again once it answers.";

    /// <summary>The band's second sentence while nothing further can be kept.</summary>
    public const string SaveAgainRest = "Save again once it answers.";

    /// <summary>The band's second sentence, by what saving can still offer — the kept promise while a
    /// note can still be added, the save-again promise otherwise.</summary>
    public static string Rest(bool keepsTyping) => keepsTyping ? KeptRest : SaveAgainRest;

    /// <summary>The sentences shown together — <see cref="Lead"/> then the moment's rest.</summary>
    public static string Sentence(bool keepsTyping) => Lead + " " + Rest(keepsTyping);

    /// <summary>Whether the band should show: the connection is not answering, has been so for the
    /// showing delay (so momentary lost signals stay silent), and no check is underway right now.</summary>
    public static bool Shows(ConnectionStatus status, DateTimeOffset since, DateTimeOffset now, bool checking)
        => Shows(status, since, now, checking, ShowAfter);

    /// <summary>The same condition against a stated delay.</summary>
    public static bool Shows(ConnectionStatus status, DateTimeOffset since, DateTimeOffset now, bool checking, TimeSpan showAfter)
        => status == ConnectionStatus.NotConnected && !checking && now - since >= showAfter;

}
