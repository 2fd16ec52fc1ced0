using System.Globalization;

namespace Raldalio.Core.Roster;

/// <summary>The decisions behind <c>RosterSharing</c>: which keys a sharer can choose, and how a
/// share reads where it is heard of. Closed sets, not inputs — the choice is offered only to
/// people who can see the team's rosters, so accepting a free key would be a door.</summary>
public static class RosterShareRules
{
    /// <summary>The heading a personal share wears where it is heard of.</summary>
    public const string SharedWithYou = "Shared with you";
    /// <summary>What those shared with may do with what they are shown: look, and only look.</summary>
    public const string LookTip = "Shared with you, to look at";

    /// <summary>What a share lets in, in the words that open the sharing dialog.</summary>
    public const string WhatTheySee =
        "They see your shifts and the time you block out, and change nothing on them.";
    /// <summary>Said where the list is empty.</summary>
    public const string NobodyYet =
        "Only you, and those above you, see your roster.";
    /// <summary>The floor under the list of choices: nothing is offered that those above
    /// would not see anyway.</summary>
    public const string ChoicesFoot =
        "Only people who open the Team roster are listed. Those above you see your roster already.";

    /// <summary>The line a Team share reads by: <see cref="SharedWithYou"/> made
    /// specific.</summary>
    public const string TeamLine =
        "Everyone in it who opens the Team roster";
    /// <summary>The rest of that banner's sentence, common to every sender.</summary>
    public const string ReadOnlyLine =
        "shares this roster with you, to look at. Nothing on it can be changed, and nothing about pay or charges is shown.";

    /// <summary>The floor under being shown a share that is not yours.</summary>
    public const string NotYoursWords = "Your position does not share its roster.";
    /// <summary>Given when neither picker holds a row.</summary>
    public const string ChooseOne = "Choose a team or a person.";
    /// <summary>Said where a saved share names a team or a person who is not offered any more.</summary>
    public const string NotOffered =
        "Only people who open the Team roster, and do not see your roster already, can be picked.";

    /// <summary>The key for a team sharing with. Prefixed, so a team and a person with the
    /// same number never share a key.</summary>
    public static string TeamKey(int teamId) => "t" + teamId.ToString(CultureInfo.InvariantCulture);
    /// <summary>The key for a person sharing with.</summary>
    public static string PersonKey(int personId) => "p" + personId.ToString(CultureInfo.InvariantCulture);

    /// <summary>One key read back to its team or person. <c>int.TryParse</c> not a cast: a key can
    /// come from anywhere, and "t12abc" must not become team 12.</summary>
    public static (int? TeamId, int? PersonId)? Parse(string key)
    {
        // Rejects null, empty or one-character keys, any sign, spaces or trailing text, values too
        // large for an int, and zero. NumberStyles.None still allows leading zeros, so "t012"
        // reads as team 12, the same as "t12".
        if (key is not { Length: > 1 } || !int.TryParse(key.AsSpan(1), NumberStyles.None, CultureInfo.InvariantCulture, out var id) || id <= 0)
            return null;
        // The prefix is case-sensitive, so "T12" or any other first letter gives null rather than
        // a guess. "t12" gives (12, null) and "p7" gives (null, 7).
        return key[0] switch { 't' => (id, null), 'p' => (null, id), _ => null };
    }

    /// <summary>
    /// Only exactly one takes the singular. Zero reads "0 people", and a negative count is printed
    /// as it stands.
    /// </summary>
    public static string People(int n) => n == 1 ? "1 person" : n.ToString(CultureInfo.InvariantCulture) + " people";

    /// <summary>A team's own line in the picker. A count here rather than the members' names —
    /// the picker offers nothing that those above would not see anyway.</summary>
    public static string TeamShareLine(int people) => "Team · " + People(people);

    /// <summary>How a personal share is captioned: the sharer's position, or "Staff" when
    /// there is none, then "shared with you".</summary>
    public static string PersonLine(string position) =>
        (string.IsNullOrWhiteSpace(position) ? "Staff" : position.Trim()) + " · shared with you";

    /// <summary>
    /// Mirrors People: 1 gives "A client" and any other count, zero included, gives the number with
    /// "clients".
    /// </summary>
    public static string Unnamed(int clients) =>
        clients == 1 ? "A client" : clients.ToString(CultureInfo.InvariantCulture) + " clients";

    /// <summary>How one who is not named is said in a picker row. It cannot be opened, and a
    /// row that looked like the rest would be offering a tap that has nothing behind it.</summary>
    public static string UnnamedRow(int clients) =>
        clients == 1 ? "Not named: you cannot open their record"
                     : Unnamed(clients) + ", not named: you cannot open their records";
}
