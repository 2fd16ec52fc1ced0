/*
 * Turns a parsed smart search into a people query that holds two things: typed filter fields to
 * send to the API, and a list of pills, one per understood field, each carrying the sentence words
 * its rule consumed. From builds both from the parse, and FromLocal builds a pill-less query from
 * a local search. The removal methods return new instances instead of changing this one. They keep
 * the filter fields, the pills and the date predicates in step through shared string keys, so a
 * key used in From or DatePills must also be handled in Without and DatesWithout.
 */
using Raldalio.Application.Search;
using Raldalio.Core.Enums;
using Raldalio.Core.People;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Client.People {
    /// <summary>The field in play. Key identifies it for removal, Label names it, Value is
    /// what it matched, Text is the words it consumed from the sentence.</summary>
    public sealed record SearchPill(string Key, string Label, string Value, string Text);

    /// <summary>
    /// The people search, whichever engine runs it.
    ///
    /// The words of a search become typed filters, called pills: segments of the search
    /// you added, removable one at a time. Their words go back when you remove one.
    /// Text is whatever is left, and it is all of it when nothing was understood.
    /// </summary>
    public sealed class PeopleSmartQuery {
        /// <summary>The key of the police-check pill.</summary>
        public const string PoliceCheckKey = "police";

        /// <summary>
        /// Lowercase and without a full stop, so it reads as the reason in the note
        /// WithoutPoliceCheck builds, which adds its own full stop.
        /// </summary>
        public const string PoliceCheckNotYours =
            "police checks are not yours to see";

        public const string PoliceCheckOnThePc =
            "police checks are found on People on the PC";

        /// <summary>
        /// The supervisor and assigned pills show this word rather than a name, whatever id the
        /// parse found.
        /// </summary>
        private const string You = "you";

        /// <summary>
        /// Each list filter holds at most one value when built by From, or is null when the field
        /// was not understood; null means no filter on that field.
        /// </summary>
        public IReadOnlyList<UserType> UserTypes { get; private init; }
        public UserStatus? Status { get; private init; }
        public Gender? Gender { get; private init; }
        public IReadOnlyList<int> RoleIds { get; private init; }
        public IReadOnlyList<int> TeamIds { get; private init; }
        public IReadOnlyList<int> RegionIds { get; private init; }
        public IReadOnlyList<int> DistrictIds { get; private init; }
        public IReadOnlyList<int> EthnicityIds { get; private init; }
        public IReadOnlyList<int> LanguageIds { get; private init; }
        public IReadOnlyList<int> DisabilityIds { get; private init; }
        public int? SupervisorId { get; private init; }
        public int? AssignedToId { get; private init; }
        public bool FilterByCurrentUserTeam { get; private init; }
        public int? EmploymentType { get; private init; }
        public IReadOnlyList<PoliceCheckStanding> PoliceChecks { get; private init; }
        /// <summary>
        /// Defaults to empty predicates so instances built without dates, such as Empty and
        /// FromLocal ones, still give DatePills and DatesWithout something to read.
        /// </summary>
        public SearchDatePredicates Dates { get; private init; } = new();
        public IReadOnlyList<SearchPill> Pills { get; private init; } = Array.Empty<SearchPill>();
        public IReadOnlyList<string> Warnings { get; private init; } = Array.Empty<string>();
        /// <summary>The words the pills did not take.</summary>
        public string Text { get; private set; }
        /// <summary>At least one pill was understood.</summary>
        public bool HasFilters => Pills.Count > 0;

        /// <summary>
        /// A typed parse, kept field by field: what to send the API and what the caller
        /// names.
        /// </summary>
        public static PeopleSmartQuery From(SmartSearchParseResult parse) {
            // Collected in the order the fields are tried below, which is the order the pills
            // appear in and the order ReadingWords joins their words.
            var pills = new List<SearchPill>();

            // One pill to a field, carrying the words its rule consumed.
            void Pill(string key, string label, string value, string rule) {
                // The conditionals below pass null when a field was not parsed, so an absent field
                // simply adds no pill.
                if (string.IsNullOrWhiteSpace(value)) return;
                // The pill's words come from every consumed entry whose rule name contains the
                // rule text given here.
                pills.Add(new SearchPill(key, label, value, WordsFor(parse, rule)));
            }

            Pill("kind", "Record", parse.UserType is { } kind ? PeopleGroupRules.RecordLabel(kind) : null, "UserType");
            Pill("status", "Status", parse.Status is { } status ? StatusWords(status) : null, "Status");
            Pill("gender", "Gender", parse.Gender is { } gender ? Words(gender) : null, "Gender");
            Pill("role", "Role", parse.RoleName, "Role");
            Pill("team", "Team", parse.TeamName, "Team");
            Pill("region", "Region", parse.RegionName, "Region");
            // Unlike the other fields, district words are found under this prefixed rule text.
            Pill("district", "District", parse.DistrictName, "Entity:District");
            Pill("ethnicity", "Ethnicity", parse.EthnicityName, "Ethnicity");
            Pill("language", "Language", parse.LanguageName, "Language");
            Pill("disability", "Disability", parse.DisabilityName, "Disability");
            // Any parsed supervisor id yields the same pill; the id itself is kept only in
            // SupervisorId.
            Pill("supervisor", "Supervised by", parse.SupervisorId is { } ? You : null, "Supervisor");
            Pill("assigned", "Assigned to", parse.AssignedToId is { } ? You : null, "Assigned");
            Pill("employment", "Employment", parse.EmploymentType is { } employment ? Words(employment) : null, "Employment");
            Pill(PoliceCheckKey, "Police check",
                parse.PoliceCheck is { } check ? PoliceCheckStandingRules.Word(check) : null, "PoliceCheck");

            // Guarded because the value is a constant and would otherwise always make a pill.
            if (parse.FilterByCurrentUserTeam) {
                Pill("myteam", "Scope", "My team", "MyTeam");
            }

            // Date pills take no words from the sentence, so removing one gives nothing back to
            // Text.
            foreach (var (key, label, value) in DatePills(parse.Dates)) {
                pills.Add(new SearchPill(key, label, value, ""));
            }

            // Single ids are wrapped as one-element arrays to fit the list fields. Employment is
            // stored as its int value. Text is the leftover terms joined, or null when none
            // remain.
            return new PeopleSmartQuery {
                UserTypes = parse.UserType is { } type ? new[] { type } : null,
                Status = parse.Status,
                Gender = parse.Gender,
                RoleIds = parse.RoleId is { } role ? new[] { role } : null,
                TeamIds = parse.TeamId is { } team ? new[] { team } : null,
                RegionIds = parse.RegionId is { } region ? new[] { region } : null,
                DistrictIds = parse.DistrictId is { } district ? new[] { district } : null,
                EthnicityIds = parse.EthnicityId is { } ethnicity ? new[] { ethnicity } : null,
                LanguageIds = parse.LanguageId is { } language ? new[] { language } : null,
                DisabilityIds = parse.DisabilityId is { } disability ? new[] { disability } : null,
                SupervisorId = parse.SupervisorId,
                AssignedToId = parse.AssignedToId,
                FilterByCurrentUserTeam = parse.FilterByCurrentUserTeam,
                EmploymentType = parse.EmploymentType is { } employmentType ? (int)employmentType : null,
                PoliceChecks = parse.PoliceCheck is { } policeCheck ? new[] { policeCheck } : null,
                Dates = parse.Dates,
                Text = Blank(string.Join(" ", parse.TextTerms)),
                Pills = pills,
                Warnings = parse.Notes.ToList()
            };
        }

        /// <summary>
        /// No pills are made, so HasFilters is false and Without returns this unchanged for every
        /// key.
        /// </summary>
        public static PeopleSmartQuery FromLocal(PeopleSearch search) {
            return new PeopleSmartQuery { UserTypes = search.KindsForServer, Text = search.Text };
        }

        /// <summary>Removing the field returns its words to the box beside what you typed, so
        /// the search you get is the one you would have typed.</summary>
        public PeopleSmartQuery Without(string key) => Without(key, giveWordsBack: true);

        /// <summary>The police-check filter met somewhere that cannot hold it: the filter is
        /// dropped and the why is given back as a note.</summary>
        public PeopleSmartQuery WithoutPoliceCheck(string why, out string note) {
            // Only the first pill with the key is used; From makes at most one.
            var pill = Pills.FirstOrDefault(p => p.Key == PoliceCheckKey);
            if (pill is null) { note = null; return this; }

            // Falls back to the generic phrase when the pill consumed no words. With pill text
            // "cleared" and PoliceCheckNotYours as the reason, the note reads “cleared” was not
            // applied: police checks are not yours to see.
            note = $"“{(string.IsNullOrWhiteSpace(pill.Text) ? "police check" : pill.Text.Trim())}” was not applied: {why}.";
            // The words are not given back, so they do not come back as free text matched against
            // names.
            return Without(PoliceCheckKey, giveWordsBack: false);
        }

        /// <summary>
        /// When no pill has the key, the same instance is returned and no fields change.
        /// </summary>
        private PeopleSmartQuery Without(string key, bool giveWordsBack) {
            var pill = Pills.FirstOrDefault(p => p.Key == key);
            if (pill is null) return this;

            // With Text "smith" and pill words "in Otago", the new Text is "smith in Otago". When
            // both are blank, Blank turns the result into null.
            var words = giveWordsBack
                ? Blank(string.Join(" ", new[] { Text, pill.Text }.Where(s => !string.IsNullOrWhiteSpace(s))))
                : Text;

            // Every field is copied except the one whose key matches. Warnings are shared with the
            // source.
            return new PeopleSmartQuery {
                UserTypes = key == "kind" ? null : UserTypes,
                Status = key == "status" ? null : Status,
                Gender = key == "gender" ? null : Gender,
                RoleIds = key == "role" ? null : RoleIds,
                TeamIds = key == "team" ? null : TeamIds,
                RegionIds = key == "region" ? null : RegionIds,
                DistrictIds = key == "district" ? null : DistrictIds,
                EthnicityIds = key == "ethnicity" ? null : EthnicityIds,
                LanguageIds = key == "language" ? null : LanguageIds,
                DisabilityIds = key == "disability" ? null : DisabilityIds,
                SupervisorId = key == "supervisor" ? null : SupervisorId,
                AssignedToId = key == "assigned" ? null : AssignedToId,
                FilterByCurrentUserTeam = key != "myteam" && FilterByCurrentUserTeam,
                EmploymentType = key == "employment" ? null : EmploymentType,
                PoliceChecks = key == PoliceCheckKey ? null : PoliceChecks,
                Dates = DatesWithout(Dates, key),
                Text = words,
                Pills = Pills.Where(p => p.Key != key).ToList(),
                Warnings = Warnings
            };
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares its lists and Dates with this instance;
        /// only Text is cleared, which is why Text has a private setter.
        /// </summary>
        public PeopleSmartQuery WithoutText() {
            if (Text == null) return this;
            var copy = (PeopleSmartQuery)MemberwiseClone();
            copy.Text = null;
            return copy;
        }

        /// <summary>The words the pills took, in pill order, trimmed and joined.</summary>
        public string ReadingWords => string.Join(" ",
            Pills.Select(p => p.Text).Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()));

        /// <summary>
        /// Has no filters, null Text and empty pills and warnings.
        /// </summary>
        public static readonly PeopleSmartQuery Empty = new();

        /// <summary>The words the named rule consumed, which became its pill.</summary>
        private static string WordsFor(SmartSearchParseResult parse, string rule) {
            // Matching is a case-insensitive substring test on rule names, so every consumed entry
            // whose rule name contains the text counts. Their words are joined in consumed order,
            // and blank ones are skipped.
            return string.Join(" ", parse.Consumed
                .Where(c => c.RuleName.Contains(rule, StringComparison.OrdinalIgnoreCase))
                .Select(c => c.ConsumedText)
                .Where(t => !string.IsNullOrWhiteSpace(t)));
        }

        /// <summary>
        /// Yields, in this order, the started, born and referred pills, each only when that range
        /// has at least one bound.
        /// </summary>
        private static IEnumerable<(string key, string label, string value)> DatePills(SearchDatePredicates dates) {
            var started = Range(dates.StartDateFrom, dates.StartDateTo);
            if (started is not null) yield return ("started", "Started", started);

            var born = Range(dates.DateOfBirthFrom, dates.DateOfBirthTo);
            if (born is not null) yield return ("born", "Born", born);

            var referred = Range(dates.ReferredFrom, dates.ReferredTo);
            if (referred is not null) yield return ("referred", "Referred", referred);
        }

        /// <summary>
        /// Both bounds of the matching range are cleared together; any other key copies all six
        /// bounds unchanged.
        /// </summary>
        private static SearchDatePredicates DatesWithout(SearchDatePredicates dates, string key) => new() {
            StartDateFrom = key == "started" ? null : dates.StartDateFrom,
            StartDateTo = key == "started" ? null : dates.StartDateTo,
            DateOfBirthFrom = key == "born" ? null : dates.DateOfBirthFrom,
            DateOfBirthTo = key == "born" ? null : dates.DateOfBirthTo,
            ReferredFrom = key == "referred" ? null : dates.ReferredFrom,
            ReferredTo = key == "referred" ? null : dates.ReferredTo
        };

        /// <summary>
        /// A start of 3 March 2020 with no end gives "after 3 Mar 2020". With both bounds the dates
        /// are joined by a dash. With neither the result is null and no pill is made. Month names
        /// follow the current culture.
        /// </summary>
        private static string Range(DateTime? from, DateTime? to) => (from, to) switch {
            ({ } start, { } end) => $"{start:d MMM yyyy} – {end:d MMM yyyy}",
            ({ } start, null) => $"after {start:d MMM yyyy}",
            (null, { } end) => $"before {end:d MMM yyyy}",
            _ => null
        };

        /// <summary>
        /// Trims the value, and maps blank or null to null so that empty Text is always null.
        /// </summary>
        private static string Blank(string value)
            => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

        /// <summary>
        /// NotActive is shown as Ended; other statuses go through Words.
        /// </summary>
        private static string StatusWords(UserStatus status) => status == UserStatus.NotActive ? "Ended" : Words(status);

        /// <summary>
        /// Splits a Pascal-case enum name into words, with only the first letter capitalised, so a
        /// member named PartTime reads "Part time".
        /// </summary>
        private static string Words(Enum value) {
            var text = value.ToString();
            // Special-cased so the hyphen appears, which splitting alone would not give.
            if (text == "NonBinary") return "Non-binary";
            return string.Concat(text.Select((c, i) => i > 0 && char.IsUpper(c) ? " " + char.ToLowerInvariant(c) : c.ToString()));
        }
    }
}
