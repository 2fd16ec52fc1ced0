using System;
using System.Collections.Generic;
using System.Linq;

namespace EvtaRel.UI.People
{
    /// <summary>
    /// The count behind the list, passed on to the head words.
    ///
    /// <para>All flags default off, so the failed count, which answers
    /// <c>Read</c> false, is on its own.</para>
    /// </summary>
    /// <param name="Matched">How many records matched what was asked.</param>
    /// <param name="Read">Whether the list could be read.</param>
    /// <param name="Ended">Whether the query asked for ended records.</param>
    /// <param name="Searched">Whether a text search ran.</param>
    /// <param name="Filtered">Whether a filter narrowed the list.</param>
    /// <param name="PastTeam">Whether the query looked beyond the team being viewed.</param>
    public sealed record PeopleListCount(
        int Matched,
        bool Read,
        bool Ended = false,
        bool Searched = false,
        bool Filtered = false,
        bool PastTeam = false)
    {
        /// <summary>
        /// The count the list drops to when its read fails; it reads false.
        /// </summary>
        public static readonly PeopleListCount Failed = new(0, false);
    }

    /// <summary>
    /// The words said above the list alongside the count.
    /// </summary>
    public static class PeopleHeadWords
    {
        /// <summary>
        /// The counted words above the list.
        ///
        /// <para><paramref name="team"/> is the team being looked at where one
        /// is and absent otherwise. <paramref name="seesOrganisation"/> is
        /// whether the user sees the whole organisation.
        /// </para>
        /// </summary>
        public static string For(PeopleListCount count, string? team, bool seesOrganisation)
        {
            // A failed read overrides every flag and count, so nothing else is worded when the
            // list could not be read.
            if (!count.Read)
            {
                return "The list below states what it could not read.";
            }

            var matched = count.Matched;
            var narrowed = count.Searched || count.Filtered;
            // Ended wins over narrowed at zero, so an empty search of ended records says "No ended
            // records" rather than "Nobody".
            var number = matched switch
            {
                0 when count.Ended => "No ended records",
                0 when narrowed => "Nobody",
                0 => "No current people",
                1 when count.Ended => "1 ended record",
                1 => "1 current person",
                _ when count.Ended => $"{matched:N0} ended records",
                _ => $"{matched:N0} current people",
            };
            // PastTeam counts only while a team is being viewed; with no team there is nothing to
            // look beyond.
            var pastTeam = team != null && count.PastTeam;
            var all = "among everyone you can see, not only " + team;

            if (narrowed)
            {
                var narrowing = count.Searched && count.Filtered ? "your search and filters"
                              : count.Searched ? "your search"
                              : "the filters";
                // Verb agreement follows the noun: "1 current person matches", "3 current people
                // match", "No ended records match", "Nobody matches".
                var matches = matched > 1 || (matched == 0 && count.Ended)
                            ? "match" : "matches";
                // The team is named as the place only when the query stayed inside it; otherwise
                // the trailing clause names it instead.
                var place = team != null && !pastTeam ? " in " + team : string.Empty;
                var line = $"{number}{place} {matches} {narrowing}";
                // For example, 12 matches past team North read "12 current people match your
                // search, among everyone you can see, not only North".
                return pastTeam ? line + ", " + all : line;
            }

            if (pastTeam)
            {
                return number + " " + all;
            }

            // With no team, the wording depends on reach: whole organisation or only what this
            // user can see.
            if (team == null)
            {
                return seesOrganisation
                    ? number + " in your organisation"
                    : number + " you can see";
            }
            return number + " in " + team;
        }
    }

    /// <summary>
    /// Where the people page points.
    /// </summary>
    public static class PeoplePlace
    {
        /// <summary>
        /// The page's own address for the given tab and teams.
        /// </summary>
        public static string Route(string tab, string teams)
        {
            var parts = new List<string>();
            // The people tab is the default, so it is left out of the address; an unnamed tab
            // lands on people.
            if (tab != "people")
            {
                parts.Add("tab=" + Uri.EscapeDataString(tab));
            }
            // An empty team list adds nothing, so the bare "/people" is returned when both are
            // defaults.
            if (teams.Length > 0)
            {
                parts.Add("teams=" + Uri.EscapeDataString(teams));
            }
            // Values are escaped, so a team list such as "a,b" becomes "teams=a%2Cb".
            return parts.Count == 0 ? "/people" : "/people?" + string.Join('&', parts);
        }
    }
}
