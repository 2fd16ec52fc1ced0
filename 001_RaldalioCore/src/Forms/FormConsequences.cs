namespace Raldalio.Core.Forms;

/// <summary>
/// What an incident caused, said kind by kind. Each row names its kind
/// and a level on the form's scale; this class holds the kinds it knows,
/// the rule that an injury has a body, and the shape the summary and the
/// list take.
/// </summary>
public static class FormConsequences
{
    /// <summary>
    /// Row keys as the form stores them; renaming one orphans rows already saved under the old key.
    /// </summary>
    public const string Kind = "kind";
    public const string Who = "who";
    public const string What = "what";
    public const string Whose = "whose";
    public const string Cost = "cost";
    public const string Treated = "treated";
    public const string Level = "level";
    public const string Redacted = "redacted";
    public const string InjuryWhere = "inj_where";
    public const string InjuryNature = "inj_nature";
    public const string InjuryReported = "inj_reported";
    public const string InjuryAcc = "inj_acc";
    public const string InjuryLost = "inj_lost";
    public const string InjuryTreatment = "inj_treatment";
    /// <summary>
    /// Kind keys are compared by value in Check, Summary, SetBy, Headline and FormFor, and must
    /// match the first item of each Starts entry.
    /// </summary>
    public const string ClientHurt = "client-hurt";
    public const string StaffHurt = "staff-hurt";
    public const string OtherHurt = "other-hurt";
    public const string Damage = "damage";
    public const string NoHarm = "no-harm";

    /// <summary>The cell kinds a row can hold, in the order they're offered.</summary>
    public static readonly IReadOnlyList<FormOptionDef> Kinds =
    [
        new(ClientHurt, "The client was hurt or unwell"),
        new(StaffHurt, "A staff member was hurt"),
        new(OtherHurt, "Someone else was hurt"),
        new(Damage, "Something was damaged"),
        new(NoHarm, "Nobody was hurt and nothing was damaged"),
    ];

    /// <summary>Whose a damaged thing was.</summary>
    public static readonly IReadOnlyList<FormOptionDef> Owners =
    [
        new("client", "The client's"),
        new("organisation", "The organisation's"),
        new("other", "Someone else's"),
    ];

    /// <summary>The keys an injury row's fields use, body first.</summary>
    public static readonly IReadOnlyList<string> InjuryKeys =
    [
        InjuryWhere, InjuryNature, InjuryReported, InjuryAcc, InjuryLost, InjuryTreatment,
    ];

    /// <summary>A body part's fixed key — `inj_where` holds one of these.</summary>
    public static readonly IReadOnlyList<FormOptionDef> BodyParts =
        (from l in (IEnumerable<string>)["Head", "Eyes", "Neck", "Arm", "Hand", "Leg", "Foot", "Trunk", "General"]
         select new FormOptionDef(SystemForms.Slug(l), l)).ToList();

    /// <summary>An injury's fixed key — `inj_nature` holds one of these.</summary>
    public static readonly IReadOnlyList<FormOptionDef> Injuries =
        (from l in (IEnumerable<string>)["Sprain", "Fracture", "Bruise", "Cut", "Concussion", "Dislocation", "Burn", "Superficial", "Other"]
         select new FormOptionDef(SystemForms.Slug(l), l)).ToList();

    /// <summary>
    /// The choices a new report starts from: the kind, its title, and
    /// what it goes on to ask.
    /// </summary>
    public static readonly IReadOnlyList<(string Body, string Nature, string Report)> Starts =
    [
        ("client-hurt", "A client was hurt or unwell", "Injury, seizure, medication, hospital"),
        ("staff-hurt", "I was hurt, or another staff member", "Asks the staff accident questions, kept private"),
        ("damage", "Something was damaged", "Whose it was, roughly what it will cost"),
        ("no-harm", "Nobody was hurt and nothing was damaged", "Behaviour, a near miss, police, a missing person"),
    ];

    /// <summary>The cell's kind — its one key — or `null`.</summary>
    public static string? KindOf(IReadOnlyDictionary<string, FormValue> row)
    {
        // A row with no kind cell reads as unnamed; Check reports it and skips the row's other
        // checks.
        if (!row.TryGetValue(Kind, out var value))
        {
            return null;
        }

        // A multi-key value yields its first key only; an empty one yields null, the same as a
        // missing cell.
        return value.Keys.FirstOrDefault();
    }

    /// <summary>The cell's level — its one key on the ladder — or `null`.</summary>
    public static string? LevelOf(IReadOnlyDictionary<string, FormValue> row)
    {
        if (!row.TryGetValue(Level, out var value))
        {
            return null;
        }

        return value.Keys.FirstOrDefault();
    }

    /// <summary>
    /// The form's consequences field — the first field whose kind is
    /// what it caused — or `null`.
    /// </summary>
    public static FormFieldDef? FieldOf(FormDefinitionBody body)
    {
        return body.AllFields().FirstOrDefault(f => f.Kind == FormFieldKind.Consequences);
    }

    /// <summary>
    /// The worst level over a set of rows — `null` when none carries one.
    /// </summary>
    public static string? WorstLevel(FormFieldDef scale, FormValue? rows)
    {
        if (rows == null)
        {
            return null;
        }

        // Rows without a level are dropped before ordering, so a level-less row never wins. Rows
        // at equal index keep their order, so the first such row wins.
        return rows.Rows
            .Select(LevelOf)
            .Where(l => l != null)
            .OrderByDescending(l => FormRules.LevelIndex(scale, l!))
            .FirstOrDefault();
    }

    /// <summary>The row with the worst level, or `null`.</summary>
    public static IReadOnlyDictionary<string, FormValue>? WorstRow(FormFieldDef scale, FormValue? rows)
    {
        if (rows == null)
        {
            return null;
        }

        // Orders by the same index as WorstLevel, so the row returned is one whose level
        // WorstLevel returns.
        return rows.Rows
            .Where(r => LevelOf(r) != null)
            .OrderByDescending(r => FormRules.LevelIndex(scale, LevelOf(r)!))
            .FirstOrDefault();
    }

    /// <summary>
    /// The answers with the level the rows force set on the level field.
    /// A higher declared one is kept; when there is neither, the level
    /// field is cleared.
    /// </summary>
    public static Dictionary<string, FormValue> DeriveLevel(FormDefinitionBody body, IReadOnlyDictionary<string, FormValue> answers)
    {
        var result = new Dictionary<string, FormValue>(answers);
        var field = FieldOf(body);
        // Nothing to derive without a consequences field, a level rule and its target field; the
        // answers come back as a copy, unchanged.
        if (field == null || body.Levels is not { } rule || body.Field(rule.Field) is not { } target)
        {
            return result;
        }

        // rows is null when the field is unanswered; WorstLevel then gives null.
        answers.TryGetValue(field.Key, out var rows);
        var forced = WorstLevel(target, rows);
        var declared = answers.TryGetValue(rule.Field, out var d) ? d.Keys.FirstOrDefault() : null;
        // The declared level wins when strictly higher than the forced one, or when no rows are
        // levelled. At an equal index the forced level stands.
        var chosen = declared != null && (forced == null || FormRules.LevelIndex(target, declared) > FormRules.LevelIndex(target, forced))
            ? declared : forced;

        if (chosen == null)
        {
            // Neither side gives a level, so a stale value must not linger on the level field.
            result.Remove(rule.Field);
        }
        else
        {
            result[rule.Field] = FormValue.OfKey(chosen);
        }

        return result;
    }

    /// <summary>
    /// Whether the rows are coherent: each names what it caused, each is
    /// at or above the minimum level, and each carries what its kind
    /// needs. <c>[]</c> when they are.
    /// </summary>
    public static List<FormProblem> Check(FormDefinitionBody body, FormFieldDef field, FormValue? rows, IReadOnlyDictionary<string, FormValue> answers)
    {
        var problems = new List<FormProblem>();
        // An empty list fails as a whole; per-row checks are pointless without rows.
        if (rows == null || rows.Rows.Count == 0)
        {
            problems.Add(new(field.Key, "Add what it caused: a person hurt, something damaged, or that nobody was hurt."));
            return problems;
        }

        // With no level rule or target field, the floor check is skipped, though a missing level
        // is still reported.
        var scale = body.Levels is { } rule ? body.Field(rule.Field) : null;
        var floor = scale == null ? null : FormRules.MinimumLevel(scale, answers);

        for (var i = 0; i < rows.Rows.Count; i++)
        {
            var row = rows.Rows[i];
            // The "Row n: " tag is 1-based and only added when there are two rows or more, so a
            // lone row's message reads plainly.
            var tag = rows.Rows.Count > 1 ? $"Row {i + 1}: " : "";

            var kind = KindOf(row);
            if (kind == null)
            {
                problems.Add(new(field.Key, tag + "say what it caused."));
                continue;
            }

            var level = LevelOf(row);
            if (level == null)
            {
                problems.Add(new(field.Key, tag + "pick a level."));
            }
            else if (scale != null && floor != null && FormRules.LevelIndex(scale, level) < FormRules.LevelIndex(scale, floor))
            {
                // First throws if floor is not a key on the scale, so MinimumLevel must return one
                // of the scale's keys.
                problems.Add(new(field.Key, tag + "this type is graded " + scale.ScaleLevels.First(l => l.Key == floor).Name + " or above."));
            }

            // A staff injury needs who, where on the body and what it was.
            if (kind == StaffHurt && !Has(row, Who))
            {
                problems.Add(new(field.Key, tag + "say which staff member was hurt."));
            }

            if (kind == StaffHurt && !Has(row, InjuryWhere))
            {
                problems.Add(new(field.Key, tag + "say where on the body."));
            }

            if (kind == StaffHurt && !Has(row, InjuryNature))
            {
                problems.Add(new(field.Key, tag + "say what the injury was."));
            }

            if (kind == Damage && !Has(row, What))
            {
                problems.Add(new(field.Key, tag + "say what was damaged."));
            }

            if (kind == OtherHurt && !Has(row, Who))
            {
                problems.Add(new(field.Key, tag + "say who was hurt."));
            }
        }

        return problems;
    }

    private static bool Has(IReadOnlyDictionary<string, FormValue> row, string key)
    {
        // A present but empty value counts as missing.
        return row.TryGetValue(key, out var value) && !value.IsEmpty;
    }

    /// <summary>
    /// The rows as a read of them is allowed to see them: a staff injury
    /// row the read may not see keeps only its kind and level and is
    /// marked redacted. The row stays, so its level still counts.
    /// </summary>
    public static FormValue Redact(FormValue rows, Func<int?, bool> mayRead)
    {
        // Returns a copy through with; the rows passed in are left as they were.
        return rows with
        {
            Rows = (from r in rows.Rows
                    select KindOf(r) != StaffHurt || mayRead(r.TryGetValue(Who, out var w) ? w.Id : null)
                        ? r
                        : new Dictionary<string, FormValue>(r.Where(kv => kv.Key == Kind || kv.Key == Level))
                        {
                            [Redacted] = new() { Flag = true },
                        }).ToList(),
        };
    }

    /// <summary>
    /// What a list says it caused, grouped by kind — "client hurt, 2
    /// staff hurt" reads; the levels are still on the rows behind it.
    /// </summary>
    public static string Summary(FormValue? rows)
    {
        if (rows == null || rows.Rows.Count == 0)
        {
            return "";
        }

        // Rows with no kind are left out. Groups follow first appearance, so client, staff, client
        // gives "client hurt, staff hurt".
        var groups = rows.Rows
            .Select(KindOf)
            .Where(k => k != null)
            .GroupBy(k => k!)
            .Select(g => g.Key switch
            {
                ClientHurt => "client hurt",
                StaffHurt => g.Count() == 1 ? "staff hurt" : $"{g.Count()} staff hurt",
                OtherHurt => "someone else hurt",
                Damage => "property damaged",
                _ => "no harm",
            });

        return string.Join(", ", groups);
    }

    /// <summary>
    /// The form an incident is filed as. A staff-only incident files as
    /// an <b>accident</b> when the viewer can file one; anything else
    /// files as the incident.
    /// </summary>
    public static string FormFor(IReadOnlyCollection<string> caused, bool aboutClient, bool canFileAccident)
    {
        // Exactly one kind, staff-hurt. Staff plus damage files as incident.
        return canFileAccident && !aboutClient && caused.Count == 1 && caused.Contains(StaffHurt)
            ? "accident"
            : "incident";
    }

    /// <summary>The words that say which row set the level.</summary>
    public static string SetBy(IReadOnlyDictionary<string, FormValue> row)
    {
        return KindOf(row) switch
        {
            ClientHurt => "the client hurt",
            StaffHurt => "the staff member hurt",
            OtherHurt => "the person hurt",
            Damage => "the damage",
            _ => "the report",
        };
    }

    /// <summary>A row read as a line: what it caused, then who or what.</summary>
    public static string Headline(IReadOnlyDictionary<string, FormValue> row)
    {
        // A missing cell, or one with no text, leaves the suffix off the line.
        var who = row.TryGetValue(Who, out var w) ? w.Text : null;
        var what = row.TryGetValue(What, out var x) ? x.Text : null;
        return KindOf(row) switch
        {
            ClientHurt => "The client was hurt or unwell" + (what == null ? "" : " · " + what),
            StaffHurt => "A staff member was hurt" + (who == null ? "" : " · " + who),
            OtherHurt => "Someone else was hurt" + (who == null ? "" : " · " + who),
            Damage => "Property damaged" + (what == null ? "" : " · " + what),
            NoHarm => "Nobody was hurt and nothing was damaged",
            _ => "Not said",
        };
    }
}
