/*
 * Defines as string constants the fields a recipient group can be filtered by, the match modes,
 * the family options and the is/not words, and gathers the twenty field names into one set for
 * checking a requested field.
 */
namespace Raldalio.Core.Comms;

/// The fields a group of recipients can be chosen by, and the words that go with them.
public static class CommsGroupFields
{
    public const string Type = "type";
    public const string Relationship = "relationship";
    public const string Position = "position";
    public const string Status = "status";
    public const string Team = "team";
    public const string Service = "service";
    public const string Funder = "funder";
    public const string Purchases = "purchases";
    public const string Office = "office";
    public const string Region = "region";
    public const string District = "district";
    public const string City = "city";
    public const string Suburb = "suburb";
    public const string EthnicGroup = "ethnicGroup";
    public const string Ethnicity = "ethnicity";
    public const string Gender = "gender";
    public const string Languages = "languages";
    /// <summary>
    /// Age is the only field IsRange reports as a range; every other field filters by values.
    /// </summary>
    public const string Age = "age";
    public const string Role = "role";
    public const string Merges = "merges";

    /// <summary>
    /// MatchAll and FamilyAll both hold the text "all", so the value alone does not say which
    /// option it is.
    /// </summary>
    public const string MatchAll = "all";
    public const string MatchAny = "any";

    public const string FamilyNone = "none";
    public const string FamilyPrimary = "primary";
    public const string FamilyAll = "all";

    public const string Is = "is";
    public const string Not = "not";

    /// <summary>
    /// Ordinal matching is case-sensitive, so "type" is found but "Type" is not.
    /// </summary>
    public static readonly IReadOnlySet<string> All = new HashSet<string>(StringComparer.Ordinal)
    {
        Type, Relationship, Position, Status, Team, Service, Funder, Purchases, Office,
        Region, District, City, Suburb, EthnicGroup, Ethnicity, Gender, Languages, Age, Role, Merges,
    };

    /// Whether a field is filtered by a range rather than by values.
    public static bool IsRange(string field) => field == Age;
}
