using Raldalio.Core.Enums;

namespace Raldalio.Client.People;

/// <summary>
/// How the People page reads what somebody typed into its search box: some of it is words about a name and record, and the
/// kind ANDed with it is how a support officer reaches a whole roster category (all the contractors, say).
/// </summary>
public static class PeopleSearchRules
{
    /// <summary>
    /// The words that name a kind of person, singular and plural - taken out of the query before it is sent, so they limit
    /// the kind rather than being searched for as a name.
    /// </summary>
    static readonly Dictionary<string, UserType> KindWords = new(StringComparer.OrdinalIgnoreCase)
    {
        ["client"] = UserType.Client,
        ["clients"] = UserType.Client,
        ["staff"] = UserType.Staff,
        ["contractor"] = UserType.Contractor,
        ["contractors"] = UserType.Contractor
    };

    /// <summary>Whitespace a loosely-typed query is split on.</summary>
    static readonly char[] Whitespace = [' ', '\t', '\r', '\n'];

    /// <summary>
    /// Splits a query into the kinds it names and the words left over.
    /// </summary>
    public static PeopleSearch Parse(string? query)
    {
        // Null, empty or whitespace input gives the shared empty search, with no kinds and null
        // text rather than an empty string.
        if (string.IsNullOrWhiteSpace(query))
        {
            return PeopleSearch.Empty;
        }

        var kinds = new List<UserType>();
        var words = new List<string>();
        // Runs of spaces, tabs or line breaks split only once, since empty pieces are dropped.
        foreach (var word in query.Split(Whitespace, StringSplitOptions.RemoveEmptyEntries))
        {
            // Only whole words match, ignoring case, so "Clients" limits the kind while
            // "clientele" stays a search word.
            if (KindWords.TryGetValue(word, out var type))
            {
                // A kind named twice, as in "client clients", is kept once, so the note does not
                // repeat it.
                if (!kinds.Contains(type))
                {
                    kinds.Add(type);
                }
            }
            else
            {
                // Kept words keep the order they were typed in and are rejoined with single
                // spaces, so "smith   staff jo" sends "smith jo".
                words.Add(word);
            }
        }

        // A query made only of kind words sends no text at all, so only the kind limits the list.
        return new(kinds, words.Count == 0 ? null : string.Join(' ', words));
    }

    /// <summary>
    /// What to say while kinds are ANDed into the search, so the empty register explains itself: somebody typing clients
    /// expects their people back, and finding no "client" in anyone's position or name sends them hunting for one that is not
    /// there. Walks through the same list, so "clients and staff" names exactly what the search does.
    /// </summary>
    public static string? Note(PeopleSearch search)
    {
        // A query of words alone explains nothing, since the search is read as typed.
        if (!search.HasKinds)
        {
            return null;
        }

        // Kinds are named in the order they were first typed, so "staff clients" reads "Staff and
        // Clients only".
        var names = search.Kinds.Select(Plural).ToList();
        return string.Join(" and ", names) + " only: the word in the search is read as the record kind, not as a name. "
            + "Remove it to see everyone.";
    }

    /// <summary>A kind of person, the plural those who read this page expect to see beside their count.</summary>
    static string Plural(UserType kind) => kind switch
    {
        UserType.Client => "Clients",
        UserType.Staff => "Staff",
        UserType.Contractor => "Contractors",
        _ => kind.ToString()
    };
}
