using Raldalio.Core.Enums;

namespace Raldalio.Client.People;

/// <summary>
/// The standing search on the People page: the words somebody typed into it, with any one ANDed from within brought out as a
/// kind of person.
/// </summary>
/// <remarks>
/// The kinds are a <c>UserType</c> rather than a category - the server reads records, and a record is one of these.
/// </remarks>
public sealed record PeopleSearch(IReadOnlyList<UserType> Kinds, string? Text)
{
    /// <summary>Nothing at all: no kind named, no words left.</summary>
    public static readonly PeopleSearch Empty = new([], null);

    /// <summary>Whether any kind was named at all - they and the text are ANDed, so a kind alone still limits the list.</summary>
    public bool HasKinds => Kinds.Count > 0;

    /// <summary>The kinds as the server takes them, <c>null</c> for none named at all - never an empty array, which would mean "no kind".</summary>
    public UserType[]? KindsForServer => Kinds.Count == 0 ? null : [.. Kinds];
}
