using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Web;

namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// The search a person-list read expresses as its query string — the same vocabulary the
/// server's people queries speak — read back into the standing query it names
/// (<see cref="IUriReader{TTarget}"/>), so a read replayed while the device carries the
/// records lists the records the server would have. Absent parameters are vacant; a
/// malformed one — an unknown sort, a user type outside the enum — reads nothing.
/// </summary>
public sealed record PeopleQueryParameters(CopyPeopleQuery Query, bool Descending)
{
    /// <summary>
    /// The page size a list read asks for when it names none.
    /// </summary>
    public const int DefaultPageSize = 20;

    /// <summary>
    /// Attempts to read the query string a people list read expresses.
    /// </summary>
    /// <param name="uri">The read's address, carrying its query string.</param>
    /// <param name="parameters">Receives the query when the whole string reads; otherwise <see langword="null"/>.</param>
    public static bool TryRead(Uri uri, [NotNullWhen(true)] out PeopleQueryParameters? parameters)
    {
        ArgumentNullException.ThrowIfNull(uri);

        // Any failed check below returns false with this still null, so a caller never sees a
        // half-read query.
        parameters = null;
        var vacant = HttpUtility.ParseQueryString(OfflineRouteTable.QueryOf(uri));

        string?       search   = null;
        List<string>  kinds    = [];
        List<int>     teams    = [];
        int           page     = 1;
        int           size     = DefaultPageSize;
        bool          desc     = false;

        // One unread key makes the whole string read nothing, so the copy never answers a query it
        // would list differently from the server.
        foreach (var key in vacant.AllKeys)
        {
            // A bare value with no key name reads as a null key; it is refused rather than
            // skipped.
            if (key is null) return false;
            var given = vacant.GetValues(key) ?? [];

            switch (key)
            {
                // A repeated search is refused: the guard fails and the read falls to the default
                // case.
                case "search" when given.Length is 1:
                    search = given[0];
                    break;
                case "userTypes":
                    foreach (var raw in given)
                    {
                        // NumberStyles.None refuses signs, spaces and separators, so "-1" or " 2"
                        // read nothing; a number outside the enum does too.
                        if (!int.TryParse(raw, NumberStyles.None, CultureInfo.InvariantCulture, out var value)
                            || !Enum.IsDefined(typeof(Raldalio.Core.Enums.UserType), value)) return false;

                        // A user type with no copy kind still gets an entry, "none:" and its
                        // lowercase name, so the filter keeps it rather than dropping it and
                        // widening the list.
                        kinds.Add(Raldalio.Core.Offline.Copy.CopyPersonKinds.For((Raldalio.Core.Enums.UserType)value)
                                  ?? $"none:{((Raldalio.Core.Enums.UserType)value).ToString().ToLowerInvariant()}");
                    }
                    break;
                case "teamIds":
                    foreach (var raw in given)
                    {
                        if (!int.TryParse(raw, NumberStyles.None, CultureInfo.InvariantCulture, out var value)) return false;
                        teams.Add(value);
                    }
                    break;
                // An isActive of false, or one that fails to parse, matches no case and reads
                // nothing.
                case "isActive" when given is [var flag] && bool.TryParse(flag, out var active) && active:
                    // An active-only filter is total: the held copy holds no one inactive,
                    // so the filtered list is just the list unfiltered. Any other value
                    // reads nothing.
                    break;
                case "sortBy" when given is [var by] && string.Equals(by, "name", StringComparison.OrdinalIgnoreCase):
                    // The name order is the held copy's own here.
                    break;
                case "sortDescending" when given is [var flag] && bool.TryParse(flag, out var down):
                    desc = down;
                    break;
                // Page counts from 1; zero, a sign or a value past int range reads nothing.
                case "page" when given is [var value] && int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var number) && number >= 1:
                    page = number;
                    break;
                // A page size of zero reads nothing; no upper bound is applied here.
                case "pageSize" when given is [var value] && int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var number) && number >= 1:
                    size = number;
                    break;
                default:
                    return false;
            }
        }

        parameters = new PeopleQueryParameters(
            new CopyPeopleQuery(search, kinds, teams, page, size),
            desc);
        return true;
    }
}
