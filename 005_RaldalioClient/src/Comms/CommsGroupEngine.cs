namespace Raldalio.Client.Comms;

using System.Globalization;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Core.Comms;
using Raldalio.Core.Time;

/// <summary>
/// The brains of the groups editor — every decision that does not need a
/// screen, a database or a test run, so that loading an old group, adding a
/// rule, undoing a change and saving cannot tell three different stories about
/// who is in the group.
/// </summary>
public static class CommsGroupEngine
{
    public const string WhoTheyAre = "Who they are";
    public const string TheirService = "Their service";
    public const string WhereTheyLive = "Where they live";
    public const string AboutThem = "About them";
    public const int WordsShown = 6;

    /// <summary>The sections of the field list, in the order a group is built.</summary>
    public static IReadOnlyList<string> Sections { get; } =
        ["Who they are", "Their service", "Where they live", "About them"];

    /// <summary>
    /// The fields a group can be built from. Age is a range rather than a list.
    /// </summary>
    public static readonly IReadOnlyList<CommsGroupField> Fields =
    [
        new("type", "Type", "Who they are", null,
            p => One(p.Type)),
        new("relationship", "Relationship", "Who they are", "Family and contacts",
            p => p.Kind == CommsRecipientKind.Contact ? [p.Relationship ?? "Other"] : Array.Empty<string>()),
        new("position", "Position", "Who they are", "Staff",
            p => p.Kind == CommsRecipientKind.Staff ? One(p.Role) : Array.Empty<string>()),
        new("status", "Status", "Their service", null, p => [p.Status ?? "Active"], Inherited: true),
        new("team", "Team", "Their service", null, p => One(p.Team), Inherited: true),
        new("service", "Service type", "Their service", null,
            p => p.Kind == CommsRecipientKind.Staff ? Array.Empty<string>() : One(p.ServiceType), Inherited: true),
        new("purchases", "Funding type", "Their service", null,
            p => p.Kind == CommsRecipientKind.Staff ? Array.Empty<string>() : Split(p.Purchases), Inherited: true),
        new("funder", "Funder", "Their service", null, p => One(p.Funder), Inherited: true),
        new("office", "Office", "Their service", null, p => One(p.Office), Inherited: true),
        new("region", "Region", "Where they live", null, p => One(p.Region), Location: true),
        new("district", "District", "Where they live", null, p => One(p.District), Location: true),
        new("city", "City", "Where they live", null, p => One(p.City), Location: true),
        new("suburb", "Suburb", "Where they live", null, p => One(p.Suburb), Location: true),
        new("ethnicGroup", "Ethnic group", "About them", null, p => p.EthnicGroups!),
        new("ethnicity", "Ethnicity", "About them", null, p => p.Ethnicities!),
        new("gender", "Gender", "About them", null, p => One(p.Gender)),
        new("languages", "Languages", "About them", null, p => Split(p.Languages)),
        new("age", "Age", "About them", "From and to", _ => Array.Empty<string>(), p => p.Age),
    ];

    /// <summary>
    /// The fields an older build wrote into a group, kept so one saved then is
    /// shown as what it was rather than as "Unknown field". The editor never
    /// offers them.
    /// </summary>
    static readonly IReadOnlyList<CommsGroupField> Legacy =
    [
        new("role", "Position or relationship", "Who they are", null,
            p => One(p.Role)),
        new("merges", "Mail merges", "About them", null,
            p => [CommsLetterRules.MergesWord(p)]),
    ];

    /// <summary>
    /// The field behind a key, the current list first.
    /// </summary>
    public static CommsGroupField? Field(string key) =>
        Fields.FirstOrDefault(f => f.Key == key) ?? Legacy.FirstOrDefault(f => f.Key == key);

    /// <summary>
    /// Whether someone satisfies a rule. A person with no date of birth does not
    /// satisfy an age rule.
    /// </summary>
    public static bool Fits(CommsPersonDto person, CommsGroupRuleDto rule)
    {
        var field = Field(rule.Field);
        // A rule naming a key neither list knows matches nobody, under "all" and "any" alike.
        if (field == null)
            return false;
        if (field.Number != null)
        {
            var age = field.Number(person);
            // An open end is no bound: Min 18 with no Max takes everyone 18 and over. A null age
            // fails whatever the bounds.
            return age is int a && (rule.Min is not int lower || a >= lower) && (rule.Max is not int upper || a <= upper);
        }
        // A value rule matches when any one of the person's values is among the picked ones,
        // compared exactly and case-sensitively; "not" inverts that, so a person with no value at
        // all satisfies a "not" rule.
        var any = field.Values(person).Any(v => rule.Values.Contains(v, StringComparer.Ordinal));
        return rule.Op == "not" ? !any : any;
    }

    /// <summary>
    /// Identity of a person in a group. A client has no contact id and is keyed with 0, so a client
    /// and their own contact row never collide.
    /// </summary>
    public static (int PersonId, int ContactId) Who(CommsPersonDto person) =>
        (person.PersonId, person.ContactId ?? 0);

    /// <summary>
    /// Who is in the group right now — the rules, the family line, then hand
    /// adds taken off hand removals. Built from the list the editor loaded
    /// rather than asking the server, because nothing about a group changes
    /// until it is saved.
    /// </summary>
    public static List<CommsGroupMember> Members(CommsGroupDraft group, IReadOnlyList<CommsPersonDto> people)
    {
        // Rules switched off or with nothing picked are ignored here, in Summary, SizeLine and
        // SaveProblem alike, so all of them agree on what counts.
        var rules = group.Rules.Where(RuleOn).ToList();
        var members = new Dictionary<(int, int), CommsGroupMember>();

        // With no rule in force nobody comes from rules or family; only hand adds remain, so an
        // empty rule set never means everyone.
        if (rules.Count > 0)
        {
            var any = group.Match == "any";
            foreach (var person in people)
                if (any ? rules.Any(r => Fits(person, r)) : rules.All(r => Fits(person, r)))
                    members.TryAdd(Who(person), new CommsGroupMember(person, null, false));

            // Family is who is attached to somebody who already qualifies,
            // worked out here rather than stored on the rules because it is
            // relational — a person's rule cannot know their client's address.
            if (group.Family != "none")
            {
                var all = group.Family == "all";
                // Only clients the rules found can pull in family; a contact found by the rules
                // brings nobody else. A contact's PersonId is read as their client's id here.
                var qualified = members.Values.Where(m => m.Person.Kind == CommsRecipientKind.Client)
                    .ToDictionary(m => m.Person.PersonId, m => m.Person.Name);
                foreach (var person in people)
                {
                    if (person.Kind != CommsRecipientKind.Contact
                        || !qualified.TryGetValue(person.PersonId, out var client))
                        continue;
                    // "all" takes only the family-or-friend type, not professionals or other
                    // contacts; "primary" takes the primary contact whatever their type.
                    if (all ? person.Type == FamilyType : person.IsPrimaryContact)
                        members.TryAdd(Who(person), new CommsGroupMember(person, "Through " + client, false));
                }
            }
        }

        // Hand adds are matched against the loaded people, so an add for somebody not loaded is
        // not listed; NotOnYourList counts those instead.
        foreach (var person in people)
            if (group.Added.Contains(Who(person)))
                members.TryAdd(Who(person), new CommsGroupMember(person, AddedByHand, true));

        // Removals run last so a hand removal beats rules, family and a hand add of the same
        // person.
        foreach (var who in group.LeftOut)
            members.Remove(who);

        // Sorted by name for display; order does not affect membership.
        return members.Values
            .OrderBy(m => m.Person.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// How many of the hand adds are nobody out of the people that were loaded.
    /// </summary>
    public static int NotOnYourList(CommsGroupDraft group, IReadOnlyList<CommsPersonDto> people)
    {
        if (group.Added.Count == 0)
            return 0;
        var mine = people.Select(Who).ToHashSet();
        // Example: three hand adds, one not among the loaded people, gives 1.
        return group.Added.Count(w => !mine.Contains(w));
    }

    /// <summary>
    /// What one field's picker offers: every value written somewhere in the
    /// list, with how many people carry it, the most common first. For a
    /// relationship, the words written behind each label are kept with it,
    /// the most used first.
    /// </summary>
    public static List<CommsGroupValue> Values(string key, IReadOnlyList<CommsPersonDto> people)
    {
        var field = Field(key);
        if (field == null || field.IsRange)
            return [];

        // Each value keeps its head count and, for relationships, how often each written role sits
        // under it, case-insensitively so "Mother" and "mother" merge.
        var tally = new Dictionary<string, (int Count, Dictionary<string, int> Words)>(StringComparer.Ordinal);
        foreach (var person in people)
            foreach (var value in field.Values(person).Distinct(StringComparer.Ordinal))
            {
                if (!tally.TryGetValue(value, out var t))
                    t = (0, new(StringComparer.OrdinalIgnoreCase));
                if (key == "relationship" && !string.IsNullOrEmpty(person.Role))
                    t.Words[person.Role] = t.Words.GetValueOrDefault(person.Role) + 1;
                tally[value] = (t.Count + 1, t.Words);
            }

        return tally
            .Select(p => new CommsGroupValue(p.Key, p.Value.Count, p.Value.Words
                .OrderByDescending(w => w.Value).ThenBy(w => w.Key, StringComparer.CurrentCultureIgnoreCase)
                .Select(w => w.Key).ToList()))
            .OrderByDescending(v => v.Count).ThenBy(v => v.Value, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// What the filter box on a list shows: the label always, and when a value
    /// is a family of words, those words too so the box finds what it holds.
    /// </summary>
    public static bool ValueMatches(CommsGroupValue value, string query) =>
        string.IsNullOrWhiteSpace(query) || value.Value.Contains(query.Trim(), StringComparison.CurrentCultureIgnoreCase)
            || value.Words.Any(w => w.Contains(query.Trim(), StringComparison.CurrentCultureIgnoreCase));

    /// <summary>
    /// The words a row sits over, only those the box is looking for when any
    /// of them match it.
    /// </summary>
    public static string WordsLine(CommsGroupValue value, string query)
    {
        if (value.Words.Count == 0)
            return string.Empty;
        var q = query?.Trim() ?? string.Empty;
        if (q.Length > 0)
        {
            // When the query hits some words, only those are shown, so the row explains why it
            // matched.
            var hits = value.Words.Where(w => w.Contains(q, StringComparison.CurrentCultureIgnoreCase)).ToList();
            if (hits.Count > 0)
                return "Matches: " + string.Join(", ", hits);
        }
        var head = string.Join(", ", value.Words.Take(WordsShown));
        // Example: nine words shows the first six, then "and 3 more".
        return value.Words.Count <= WordsShown ? head : $"{head} and {value.Words.Count - WordsShown} more";
    }

    const string OldTileColumn = "kind";
    const string FamilyType = "Family or friend";
    const string AddedByHand = "Added by hand";

    /// <summary>
    /// A saved filter's old tiles read in the words types use now.
    /// </summary>
    static readonly Dictionary<string, string[]> OldTiles = new(StringComparer.Ordinal)
    {
        ["Client"] = ["Client"],
        ["Staff"] = ["Staff"],
        ["Next of kin"] = ["Family or friend", "Professional", "Other contact"],
    };

    /// <summary>
    /// What the group means, stated back before it is saved. The rules say it
    /// most of the time; the hand changes say it all when there are no rules.
    /// </summary>
    public static string Summary(CommsGroupDraft group)
    {
        var active = group.Rules.Where(RuleOn).ToList();
        var any = group.Match == "any";
        // Under "all", the first positive type rule becomes the sentence's subject ("Clients whose
        // ..."); under "any" it would wrongly read as a requirement, so every rule stays a clause.
        var lead = any ? null : active.FirstOrDefault(r => r.Field == "type" && r.Op != "not");
        var rest = active.Where(r => !ReferenceEquals(r, lead)).Select(Part).ToList();

        var text = lead != null
            ? Cap(OrList(lead.Values.Select(Plural).ToList())) + (rest.Count > 0 ? " whose " + string.Join(", and whose ", rest) : "") + "."
            : active.Count > 0 ? "Everyone whose " + string.Join(any ? ", or whose " : ", and whose ", rest) + "." : "";

        // The family sentence only appears with rules in force, matching Members, where family
        // follows from rule matches alone.
        if (active.Count > 0)
            text += group.Family switch
            {
                "primary" => " Each client's primary contact comes too.",
                "all" => " Each client's family and friends come too.",
                _ => "",
            };
        if (group.Added.Count > 0)
            text += (text.Length > 0 ? " " : "") + People(group.Added.Count) + " added by hand.";
        if (group.LeftOut.Count > 0)
            text += (text.Length > 0 ? " " : "") + N(group.LeftOut.Count) + " left out by hand.";

        return text.Length > 0 ? text : NobodyYet;
    }

    public const string NobodyYet = "Nobody yet. Add a rule, or find people on the right and add them.";
    public const string RuleSkipped = "Nothing picked, so this rule is skipped.";
    public const string AgeNote = "years, either end can be left open. People with no date of birth are not found.";

    /// <summary>
    /// A rule counts when it names a known field and has something picked: a bound for the age
    /// range, a value for the others. The rest are skipped (<see cref="RuleSkipped"/>).
    /// </summary>
    static bool RuleOn(CommsGroupRuleDto rule)
        => Field(rule.Field) is { } field
           && (field.IsRange ? rule.Min is not null || rule.Max is not null : rule.Values.Count > 0);

    static string Part(CommsGroupRuleDto rule)
    {
        // Only called on rules RuleOn kept; the null-forgiving assumes those rules name a known
        // field.
        var field = Field(rule.Field)!;
        if (field.IsRange)
            return "age is "
                + (rule.Min is int min && rule.Max is int max ? $"{min} to {max}"
                    : rule.Min is int lo ? $"{lo} or over" : $"{rule.Max} or under");
        return field.Label.ToLowerInvariant() + (rule.Op == "not" ? " is not " : " is ")
            + OrList(rule.Values);
    }

    /// <summary>A type in the same words a button and a page heading use.</summary>
    static string Plural(string type) => type switch
    {
        "Client" => "clients",
        FamilyType => "family and friends",
        "Professional" => "professionals",
        "Staff" => "staff",
        "Other contact" => "other contacts",
        _ => type,
    };

    /// <summary>
    /// Example: ["a","b","c"] gives "a, b or c"; one item is returned as is and none gives an empty
    /// string.
    /// </summary>
    static string OrList(IReadOnlyList<string> items) => items.Count < 2
        ? string.Join("", items)
        : string.Join(", ", items.Take(items.Count - 1)) + " or " + items[^1];

    static string Cap(string s) => s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];

    static string N(int n) => n.ToString("N0", CultureInfo.InvariantCulture);

    static string People(int n) => n == 1 ? "1 person" : N(n) + " people";

    /// <summary>The day a group was changed, as its detail page words it.</summary>
    static string Day(DateTime? utc) => utc is { } t ? NzClock.FromUtc(t).ToString("d MMM yyyy", CultureInfo.InvariantCulture) : "";

    /// <summary>The size and where it comes from, as the list header words them.</summary>
    public static string SizeLine(CommsGroupDraft group, int members)
    {
        var rules = group.Rules.Any(RuleOn);
        var extra = group.Added.Count;
        // Example: rules plus 2 hand adds reads "rules and 2 by hand"; hand removals are not
        // counted here.
        var basis = rules ? (extra > 0 ? "rules and " + N(extra) + " by hand" : "rules") : "picked by hand";
        return People(members) + " · " + basis + (group.IsMine ? (group.Shared ? " · shared" : "") : " · " + group.Owner);
    }

    /// <summary>
    /// Who owns the group and what it is shared as, one line. A group somebody
    /// else shared must say that the whole workspace can use it but only its
    /// owner can change it.
    /// </summary>
    public static string OwnerLine(CommsGroupDraft group)
    {
        if (group.IsMine)
            return (group.IsNew ? "Not saved yet" : "Yours · changed " + Day(group.ChangedAt)) + (group.Shared ? " · everyone can use it, only you can change it" : " · only you can see it");
        // A blank owner leaves no words to split, so the whole owner string is used.
        var first = group.Owner.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? group.Owner;
        return $"{group.Owner}'s group · shared with everyone · only {first} can change it · changed {Day(group.ChangedAt)}";
    }

    /// <summary>
    /// What a rule says about whom its field reaches, shown under it.
    /// </summary>
    public static string? RuleNote(CommsGroupField field)
    {
        if (field.Inherited)
            return "Family and contacts count under their client's " + field.Label.ToLowerInvariant() + ".";
        if (field.Location)
            return "Professionals have no home address here, so where they live never finds them.";
        return field.Key == "position" ? "Only staff have a position." : null;
    }

    /// <summary>
    /// The line under a rule's values in the picker.
    /// </summary>
    public static string PickFoot(CommsGroupField field) =>
        field.Key == "relationship"
            ? "Each relationship on a profile sorts into one of these. One written in its own words is sorted by its words, and lands in Other when they name no family, health or advocacy role."
            : "Counts are everyone on your list today.";

    public static string PickPlaceholder(CommsGroupField field, int count)
    {
        var what = field.Label.ToLowerInvariant();
        if (count != 1)
            what = what.EndsWith('y') ? what[..^1] + "ies" : what.EndsWith('s') ? what : what + "s";
        return "Search " + count.ToString("N0", CultureInfo.InvariantCulture) + " " + what;
    }

    /// <summary>
    /// What the button under a rule's values says — and not "skipped" until it
    /// has a choice to be skipped for.
    /// </summary>
    public static string AddWord(CommsGroupField field, CommsGroupRuleDto rule) =>
        rule.Values.Count > 0 ? "+ Add" : "+ Pick " + field.Label.ToLowerInvariant();

    /// <summary>
    /// The three choices beside the picked group, each with the people it would
    /// add — worked out the same way <see cref="Members"/> adds them, so the
    /// line cannot say one thing and the people list show another.
    /// </summary>
    public static IReadOnlyList<(string Word, string Says, string Adds)> FamilyChoices(
        CommsGroupDraft group, IReadOnlyList<CommsPersonDto> people)
    {
        var on = group.Rules.Any(RuleOn);
        string Adds(string family)
        {
            // "none" adds nothing by definition, and without rules no family is ever added.
            if (!on || family == "none")
                return "";
            var wider = group.Clone();
            wider.Family = family;
            var narrower = group.Clone();
            narrower.Family = "none";
            // Both sides run through Members on clones so hand adds and removals weigh in the same
            // way, and the live draft is never changed.
            return "+" + (Members(wider, people).Count - Members(narrower, people).Count).ToString("N0", CultureInfo.InvariantCulture);
        }
        return
        [
            ("none", "Only the people the rules find", Adds("none")),
            ("primary", "Their primary contact too", Adds("primary")),
            ("all", "All their family and friends too", Adds("all")),
        ];
    }

    /// <summary>What a person is, in a line under their name.</summary>
    public static string Sub(CommsPersonDto person) => person.Kind switch
    {
        CommsRecipientKind.Contact => person.ClientName is { Length: > 0 } client ? person.Role + " of " + client : person.Role,
        CommsRecipientKind.Staff => string.Join(" · ", new[] { person.Role, person.Team }.Where(s => !string.IsNullOrWhiteSpace(s))),
        _ => "Client" + (string.IsNullOrWhiteSpace(person.Team) ? "" : " · " + person.Team),
    };

    /// <summary>How somebody can be reached, in the words the rest of comms use.</summary>
    public static string Reach(CommsPersonDto person)
    {
        var ways = new List<string>(2);
        if (CommsLetterRules.CanTick(person, CommsChannel.Email))
            ways.Add("Email");
        if (CommsLetterRules.CanTick(person, CommsChannel.Text))
            ways.Add("Text");
        return ways.Count > 0 ? string.Join(" · ", ways) : "Cannot be emailed or texted";
    }

    /// <summary>Who put a person in the group, under their type in the list.</summary>
    public static string Foot(CommsGroupMember member) =>
        member.Why is { } why ? why + " · " + Reach(member.Person) : Reach(member.Person);

    public static IReadOnlyList<(string Value, string Label)> Stats(IReadOnlyList<CommsGroupMember> members) =>
    [
        (N(members.Count), members.Count == 1 ? "person" : "people"),
        (N(members.Count(m => CommsLetterRules.CanTick(m.Person, CommsChannel.Email))), "can be emailed"),
        (N(members.Count(m => CommsLetterRules.CanTick(m.Person, CommsChannel.Text))), "can be texted"),
    ];

    /// <summary>The mix of types the group holds, in the usual order of types.</summary>
    public static IReadOnlyList<(string Type, string Count)> TypeCounts(IReadOnlyList<CommsGroupMember> members) =>
        CommsComposeRules.TypeOrder
            .Select(t => (Name: TypePlural(t), Count: members.Count(m => m.Person.Type == t)))
            .Where(t => t.Count > 0)
            .Select(t => (t.Name, N(t.Count)))
            .ToList();

    /// <summary>The type in the plural, capitalised, as the stat columns say it.</summary>
    static string TypePlural(string type) => type switch
    {
        "Client" => "Clients",
        FamilyType => "Family and friends",
        "Professional" => "Professionals",
        "Staff" => "Staff",
        "Other contact" => "Other contacts",
        _ => type,
    };

    /// <summary>
    /// What the group calls a person added by hand who is no longer on the
    /// people it was loaded with, or <see langword="null"/> when there is none.
    /// </summary>
    public static string? NotOnYourListLine(int count) => count switch
    {
        0 => null,
        1 => "1 person added by hand is not on your list. They are counted, not named.",
        _ => N(count) + " people added by hand are not on your list. They are counted, not named.",
    };

    static readonly Dictionary<string, string> MergeFilterFields = new(StringComparer.Ordinal)
    {
        ["type"] = "type",
        ["purchases"] = "purchases",
        ["relationship"] = "relationship",
        ["position"] = "position",
        ["status"] = "status",
        ["team"] = "team",
        ["service"] = "service",
        ["funder"] = "funder",
        ["office"] = "office",
        ["region"] = "region",
        ["district"] = "district",
        ["city"] = "city",
        ["suburb"] = "suburb",
        ["ethnicGroup"] = "ethnicGroup",
        ["gender"] = "gender",
    };

    /// <summary>
    /// What a saved filter converts to, one rule per column it used. Old type
    /// tiles are read in today's types, and an age range becomes an age rule
    /// when either end is a number.
    /// </summary>
    public static List<CommsGroupRuleDto> FromFilter(CommsGroupFilterDto filter)
    {
        var rules = new List<CommsGroupRuleDto>();
        foreach (var (column, tiles) in filter.Picks)
        {
            // Placeholder tiles for no value are dropped; a column left with nothing makes no
            // rule.
            var values = tiles.Where(v => !string.IsNullOrWhiteSpace(v) && v != "None" && v != "Not recorded").ToList();
            var key = column;
            if (key == OldTileColumn)
            {
                key = "type";
                // An old tile may stand for several of today's types; unknown tiles pass through
                // unchanged.
                values = values.SelectMany(v => OldTiles.TryGetValue(v, out var now) ? now : [v]).Distinct(StringComparer.Ordinal).ToList();
            }
            // Range fields are not made from tiles; ages come only from the ranges below.
            if (Field(key) is { IsRange: false } field && values.Count > 0)
                rules.Add(new CommsGroupRuleDto
                {
                    Field = key,
                    Op = filter.LeftOut.Contains(column) ? "not" : "is",
                    Values = values,
                });
        }
        foreach (var (column, range) in filter.Ranges)
        {
            if (column != "age")
                continue;
            // Text that is not a whole number leaves that end open; with both ends open no rule is
            // made.
            int? min = int.TryParse(range.From, NumberStyles.Integer, CultureInfo.InvariantCulture, out var lo) ? lo : null;
            int? max = int.TryParse(range.To, NumberStyles.Integer, CultureInfo.InvariantCulture, out var hi) ? hi : null;
            if (min != null || max != null)
                rules.Add(new CommsGroupRuleDto { Field = "age", Min = min, Max = max });
        }
        return rules;
    }

    /// <summary>
    /// What the filters the Mail merge page is left with become, with the
    /// labels of those no rule can carry.
    /// </summary>
    public static (List<CommsGroupRuleDto> Rules, List<string> Dropped) FromMergeFilters(
        IReadOnlyDictionary<string, IReadOnlyList<string>> picks, IReadOnlyCollection<string> leftOut,
        IReadOnlyDictionary<string, (string? From, string? To)> ranges, string query,
        Func<string, string> labelOf)
    {
        var rules = new List<CommsGroupRuleDto>();
        var dropped = new List<string>();
        foreach (var (column, tiles) in picks)
        {
            // An empty column is not reported as dropped, since nothing was lost.
            if (tiles.Count == 0) continue;
            // Purchases are words written in one string, split one per word.
            var raw = column == "purchases"
                ? tiles.SelectMany(v => v.Split(',', StringSplitOptions.TrimEntries))
                : tiles;
            var values = raw.Where(v => !string.IsNullOrWhiteSpace(v) && v != "None" && v != "Not recorded")
                .Distinct(StringComparer.Ordinal).ToList();
            // Columns with no matching rule field are reported by their screen label, as are
            // columns whose tiles were all placeholders.
            if (!MergeFilterFields.TryGetValue(column, out var field) || values.Count == 0)
            {
                dropped.Add(labelOf(column));
                continue;
            }
            rules.Add(new CommsGroupRuleDto { Field = field, Op = leftOut.Contains(column) ? "not" : "is", Values = values });
        }
        foreach (var (column, (from, to)) in ranges)
        {
            if (string.IsNullOrWhiteSpace(from) && string.IsNullOrWhiteSpace(to))
                continue;
            if (column != "age")
            {
                dropped.Add(labelOf(column));
                continue;
            }
            int? min = int.TryParse(from, NumberStyles.Integer, CultureInfo.InvariantCulture, out var f) ? f : null;
            int? max = int.TryParse(to, NumberStyles.Integer, CultureInfo.InvariantCulture, out var t) ? t : null;
            if (min == null && max == null)
                continue;   // not a number is no bound
            rules.Add(new CommsGroupRuleDto { Field = "age", Min = min, Max = max });
        }
        // Rules cannot search, so a leftover search is always reported as dropped.
        if (!string.IsNullOrWhiteSpace(query))
            dropped.Add("the search");
        return (rules, dropped);
    }

    /// <summary>
    /// Values are trimmed so stray spaces never split one value into two picker entries.
    /// </summary>
    static IReadOnlyList<string> One(string? value) => string.IsNullOrWhiteSpace(value) ? Array.Empty<string>() : [value.Trim()];

    static IReadOnlyList<string> Split(string? values) => string.IsNullOrWhiteSpace(values) || values == "Not recorded"
        ? Array.Empty<string>()
        : values.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// The server key of each loaded person, by who they are.
    /// </summary>
    static Dictionary<(int PersonId, int ContactId), string> KeysOf(IReadOnlyList<CommsPersonDto> people)
    {
        var dict = new Dictionary<(int, int), string>();
        foreach (var p in people)
            dict.TryAdd(Who(p), p.Key);
        return dict;
    }

    static List<string> Keys(IEnumerable<(int PersonId, int ContactId)> who, Dictionary<(int PersonId, int ContactId), string> keyOf) =>
        who.Select(w => keyOf.GetValueOrDefault(w)).OfType<string>().ToList();

    /// <summary>A draft made ready to save, with its rules in the words the server speaks.</summary>
    public static NewCommsGroupRequest Create(CommsGroupDraft draft, IReadOnlyList<CommsPersonDto> people)
    {
        var keyOf = KeysOf(people);
        return new NewCommsGroupRequest
        {
            Name = draft.Name.Trim(),
            Kind = CommsGroupKind.List,
            IsShared = draft.Shared,
            Rules = draft.ToRules(),
            Keys = Keys(draft.Added, keyOf),
            LeftOutKeys = Keys(draft.LeftOut, keyOf),
        };
    }

    /// <summary>
    /// The changes a draft has against what was saved. The name and sharing
    /// are sent only when they changed.
    /// </summary>
    public static ChangeCommsGroupRequest Change(CommsGroupDraft saved, CommsGroupDraft draft, IReadOnlyList<CommsPersonDto> people)
    {
        var keyOf = KeysOf(people);
        return new ChangeCommsGroupRequest
        {
            Name = draft.Name.Trim() == saved.Name ? null : draft.Name.Trim(),
            IsShared = draft.Shared != saved.Shared ? draft.Shared : null,
            Rules = draft.ToRules(),
            AddKeys = Keys(draft.Added.Except(saved.Added), keyOf),
            RemoveKeys = Keys(saved.Added.Except(draft.Added), keyOf),
            LeaveOutKeys = Keys(draft.LeftOut.Except(saved.LeftOut), keyOf),
            PutBackKeys = Keys(saved.LeftOut.Except(draft.LeftOut), keyOf),
        };
    }

    /// <summary>
    /// A copy of a group as a reader's own to edit — the only path to one that
    /// somebody else owns. Hand changes on people the reader can no longer see
    /// are dropped rather than sent.
    /// </summary>
    public static CommsGroupDraft Copy(CommsGroupDraft group, string reader, IReadOnlyList<CommsPersonDto> people)
    {
        var mine = people.Select(Who).ToHashSet();
        var copy = group.Clone();
        // With no id the copy saves as a new group, and it starts private and owned by the reader.
        copy.Id = null;
        copy.Name = CopyName(group.Name);
        copy.Shared = false;
        copy.Owner = reader;
        copy.IsMine = true;
        copy.ChangedAt = null;
        // Hand changes on people the reader cannot load are dropped, since they would have no key
        // to send.
        copy.Added = group.Added.Where(mine.Contains).ToHashSet();
        copy.LeftOut = group.LeftOut.Where(mine.Contains).ToHashSet();
        return copy;
    }

    /// <summary>A copy's name, cut to a hundred characters.</summary>
    public static string CopyName(string name)
    {
        const int SetName = 100;
        var copy = "Copy of " + name.Trim();
        // Example: a 98-character name becomes 106 with the prefix, is cut to 100 and trailing
        // spaces removed.
        return copy.Length > SetName ? copy[..SetName].TrimEnd() : copy;
    }

    /// <summary>
    /// What the delete button asks before a group goes.
    /// </summary>
    public static string DeleteQuestion(CommsGroupDraft group) =>
        "Delete " + group.Name + "?" + (group.Shared ? " Everyone loses it, not only you." : "");

    public static string DroppedSearchLine(string search) =>
        "This group was a saved filter that also searched for “" + search + "”. Rules have no search, so saving it keeps the rules and drops the search.";

    /// <summary>
    /// Why a draft cannot be saved, in the words the screen gives — or
    /// <see langword="null"/> when it can. The name rules sit in
    /// <see cref="CommsGroupRules.NameProblem"/>; this adds that a group needs
    /// a rule or somebody added by hand.
    /// </summary>
    public static string? SaveProblem(CommsGroupDraft draft, IEnumerable<CommsGroupDto> groups)
    {
        // Name problems are reported before the empty-group problem, so the screen shows one
        // message at a time.
        var name = CommsGroupRules.NameProblem(draft.Name, groups, draft.Id);
        if (name != null)
            return name;
        return draft.Rules.Any(RuleOn) || draft.Added.Count > 0
            ? null
            : "Add a rule, or add someone by hand, before saving the group.";
    }
}
