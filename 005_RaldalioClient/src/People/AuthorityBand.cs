using Raldalio.Client.Admin;
using Raldalio.Core.Enums;

namespace Raldalio.Client.People;

/// <summary>
/// What a post is permitted to do about the people beneath it, said as a word and the token that colours it.
/// </summary>
/// <param name="Label">The word a keeper of people reads: the support is permitted, not that the work is good.</param>
/// <param name="Token">The design token it is tinted with - administration, management, team-lead, support and the like - not a colour of ours.</param>
public sealed record AuthorityBand(string Label, string Token);

/// <summary>
/// The card's authority pill, decided once so the people list and the worker's own card cannot tint the same post differently.
/// </summary>
/// <remarks>
/// One rule for two places, because the same post must never read one way on the people page and another on its own card.
/// Words are taken from <c>AuthorityOption</c> and never re-spelled here.
///
/// A person is decided by the authority they hold. A position is decided by its rank - it holds no authority of its own.
/// </remarks>
public static class AuthorityBandRules
{
    /// <summary>
    /// The pill for a person, or <see langword="null"/> when no pill is shown.
    /// </summary>
    /// <remarks>
    /// A client shows none, whether by the kind of person or by the client authority.
    /// </remarks>
    public static AuthorityBand For(UserType type, AuthorityLevel level) =>
        HidesPill(type, level) ? null : new(AuthorityOption.For(level.ToString()).Label, Token(level));

    /// <summary>
    /// The pill for a position, by its rank.
    /// </summary>
    public static AuthorityBand ForPosition(AuthorityLevel level) => new(AuthorityOption.For(level.ToString()).Label, Token(level));

    /// <summary>
    /// The pill for the position a person holds, or <see langword="null"/> when no rank is recorded.
    /// </summary>
    public static AuthorityBand? ForPositionRank(int? rank) =>
        rank is not { } r ? null : ForPosition(AuthorityLevelExtensions.FromRank(r));

    /// <summary>The rank order used to show the pills together: the widest emphasis first.</summary>
    public static int Step(AuthorityLevel level) => level switch
    {
        AuthorityLevel.Administration => 1,
        AuthorityLevel.SeniorManagement => 2,
        AuthorityLevel.Management => 3,
        AuthorityLevel.TeamLead => 4,
        AuthorityLevel.Support => 5,
        AuthorityLevel.Contractor => 6,
        _ => 7
    };

    /// <summary>
    /// The <c>--tone-*</c> token, by rank.
    /// </summary>
    static string Token(AuthorityLevel level) => level switch
    {
        AuthorityLevel.Administration => "administration",
        AuthorityLevel.SeniorManagement => "senior-management",
        AuthorityLevel.Management => "management",
        AuthorityLevel.TeamLead => "team-lead",
        AuthorityLevel.Contractor => "contractor",
        AuthorityLevel.Client => "client",
        _ => "support"
    };

    /// <summary>The pill for a person, by the rank alone - for the positions a person holds, which have no kind of their own.</summary>
    public static AuthorityBand? ForRank(int? rank) =>
        rank is null ? null : For(UserType.Staff, AuthorityLevelExtensions.FromRank(rank.Value));

    /// <summary>
    /// Whether the kind says the person holds a position - anyone who is not a client.
    /// </summary>
    public static bool IsPositionHolder(UserType type) => type != UserType.Client;

    /// <summary>
    /// Whether no pill is to be shown at all - a client's, by kind or by authority, where there is no authority to say.
    /// </summary>
    static bool HidesPill(UserType type, AuthorityLevel level) =>
        type == UserType.Client || level == AuthorityLevel.Client;
}
