using Raldalio.Client.Admin;
using Raldalio.Core.Enums;

namespace Raldalio.Client.People;

/// <summary>
/// How the left rail gathers this page's count into groups - the literal, client-side kind of sidebar the admin pages use, built
/// from the walk the server already returned. Split out so the words and the fallback row can be tested without the component.
/// </summary>
public static class PeopleGroupRules
{
    /// <summary>The stored value when there is none, spelled the way the holder says it.</summary>
    public const string NotRecorded = "Not recorded";

    /// <summary>
    /// The dimension a group key gathers people by, spelled the way the holder words it.
    /// </summary>
    /// <remarks>
    /// Only the four keys having their own rail exist, so this names those four and nothing else.
    /// </remarks>
    public static string? Dimension(string groupKey) => groupKey switch
    {
        "position" => "position",
        "leader" => "supervisor",
        "kind" => "type",
        "authority" => "authority",
        _ => null
    };

    /// <summary>
    /// The value a rail row saves for a group: the kind's word for a kind, the authority's label for an authority, and the
    /// value itself otherwise.
    /// </summary>
    public static string BucketKey(string groupKey, string value) => value == NotRecorded
        ? value
        : groupKey switch
        {
            "kind" => Enum.TryParse<UserType>(value, out var kind) ? RecordLabel(kind) : value,
            "authority" => AuthorityOption.For(value).Label,
            _ => value
        };

    /// <summary>The heading a register under a kind is kept under, from the holder's enum.</summary>
    /// <remarks>
    /// The rail rows and the page heading both go through this, so the same count of people is called by the same word the
    /// rest of the app uses for them.
    /// </remarks>
    public static string RecordLabel(UserType type) => type switch
    {
        UserType.Staff => "Staff",
        UserType.Client => "Client",
        _ => type.ToString()
    };
}
