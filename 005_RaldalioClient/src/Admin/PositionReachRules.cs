using Raldalio.Core.Enums;

namespace Raldalio.Client.Admin;

/// <summary>
/// What a position's holders reach — through the team, or only the people they work with.
/// </summary>
/// <remarks>
/// One place, so a Position page's reading of this and a worker's page's reading of theirs
/// cannot drift apart — the same single-source convention as <see cref="AuthorityOption"/>
/// and <see cref="RankStops"/>.
/// </remarks>
public static class PositionReachRules
{
    /// <summary>What the switch is called.</summary>
    public const string Title = "Reach";

    /// <summary>The through-the-tree option.</summary>
    public const string TreeLabel = "Through the team tree";

    /// <summary>Who a holder reaches when the switch is on.</summary>
    public const string WorkedWithLabel = "Only the people they work with";

    /// <summary>One sentence on what the worked-with reach is.</summary>
    public const string WorkedWithLine
        = "Holders reach only the clients they are booked with, and the staff on those clients' shifts. Their teams and any grant add nobody else. Cover counts from the day it is booked.";

    /// <summary>
    /// The line describing the through-the-tree reach, which varies with the band the position is in.
    /// </summary>
    public static string TreeLineFor(int authorityOrder) => (AuthorityLevel)authorityOrder switch
    {
        AuthorityLevel.Administration or AuthorityLevel.SeniorManagement
            => "Holders reach every staff member and every client, whatever their teams.",
        AuthorityLevel.Management
            => "Holders reach the staff in their own teams and every team under them, as Teams sets it, and the clients those staff are booked with. Teams › Access can grant more.",
        AuthorityLevel.Contractor => "Holders reach only the clients they are booked with themselves.",
        AuthorityLevel.Client => "Holders reach only the staff they are booked with.",
        _ => "Holders reach the staff in their own teams and every team under them, as Teams sets it, and only the clients they are booked with themselves. Teams › Access can grant more.",
    };

    /// <summary>The line beside the control — how many holders a change will reach.</summary>
    public static string ChangeLine(int holders, string position, bool workedWithOnly)
        => $"{(holders == 1 ? "1 person" : $"{holders:N0} people")} in {position} will reach "
           + $"{(workedWithOnly ? "only the people they work with" : "through the team tree")} once saved.";
}
