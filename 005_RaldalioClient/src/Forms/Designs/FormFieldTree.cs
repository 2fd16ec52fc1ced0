using Raldalio.Core.Forms;

namespace Raldalio.Client.Forms.Designs;

/// <summary>The main fields laid out as the form was made: in sections, with each main question's follow-ups
/// nested under the answers that ask them.</summary>
public sealed record FormTreeNode(
    int Index,          // its place in its section's list, so it can be moved there
    int Number,         // its number on the web form
    FormFieldDef Field,
    List<FormTreeGroup> Groups);     // its own follow-ups, one heading per rule

/// <summary>Follow-up fields that all belong to one rule, laid out under it together.</summary>
public sealed record FormTreeGroup(string Id, string Heading, bool Always, List<FormTreeNode> Items);

/// <summary>One problem or note about the rules, told the way the designer meets it.
///
/// The form can hold a follow-up that is never asked: it answers a question that is off the form, or one that comes second.</summary>
public sealed record FormConditionCheck(string FieldKey, int Number, string Line, bool Problem);

/// <summary>Lays a form's rules out as the form is made: a main question, and the follow-ups that answer it.
/// A follow-up of a follow-up is kept under the field it hangs from, for the rule to say so.</summary>
public static class FormFieldTree
{
    /// <summary>Whether any field depends on another, so there is a tree to show.</summary>
    public static bool HasFollowUps(FormDefinitionBody body) => body.AllFields().Any(f => f.When != null);

    /// <summary>Each field's number on the form, by its key, in the same order the form numbers them.</summary>
    public static Dictionary<string, int> Numbers(FormDefinitionBody body)
    {
        var numbers = new Dictionary<string, int>();
        var at = 0;
        // TryAdd keeps the first number when a key turns up twice, but the counter still moves on,
        // so later fields keep the number of their place.
        foreach (var f in body.AllFields()) numbers.TryAdd(f.Key, ++at);
        return numbers;
    }

    /// <summary>One section laid out as a form is made: the fields of the section, alone or with their own follow-ups
    /// nested under them, a heading for each rule.</summary>
    public static List<FormTreeNode> Build(FormDefinitionBody body, int section)
    {
        var numbers = Numbers(body);
        var list = body.Sections[section];
        var top = new List<FormTreeNode>();
        var by = new Dictionary<string, FormTreeNode>();       // each field, wherever shown

        for (var i = 0; i < list.Fields.Count; i++)
        {
            var f = list.Fields[i];
            var node = new FormTreeNode(i, numbers.GetValueOrDefault(f.Key), f, new List<FormTreeGroup>());
            // A follow-up nests only under a field that came before it in this section. A rule on
            // a later field, or on one in another section, leaves it at the top level.
            if (f.When is { } w && by.TryGetValue(w.Field, out var from))
            {
                var id = GroupId(w);
                var g = from.Groups.FirstOrDefault(x => x.Id == id);
                if (g == null)
                {
                    var always = Always(from.Field, w);
                    g = new FormTreeGroup(id,
                        always ? "Whatever " + FormDesignWords.RowLabel(from.Field) + " is" : Heading(w, body),
                        always, new List<FormTreeNode>());
                    from.Groups.Add(g);
                }
                g.Items.Add(node);
            }
            else top.Add(node);
            by.TryAdd(f.Key, node);
        }
        return top;
    }

    /// <summary>The whole rule, told from the question it is about: "Yes", "Yes or No", "anything but No" -
    /// the same words the form's own text uses, so the two do not say different things.</summary>
    static string Heading(FormCondition w, FormDefinitionBody body) => FormDesignWords.Condition(w with { And = null }, body);

    /// <summary>The whole rule, as the designer means it: which field, what it has to be, and whether a further rule is joined on.</summary>
    static string GroupId(FormCondition w) =>
        $"{w.Field}|{(w.Any ? "*" : string.Join(",", w.Values.Order(StringComparer.Ordinal)))}|{(w.And == null ? "" : GroupId(w.And))}";

    /// <summary>Whether a rule takes every answer, so the question it hangs from has nothing else to show.
    ///
    /// "Whatever Q is" says that. A rule that lists every answer the question can give says the same thing, less readably.</summary>
    static bool Always(FormFieldDef parent, FormCondition w)
    {
        // A rule that takes any answer, or that has a further rule joined on, never counts here.
        // It gets its own heading.
        if (!w.Any && w.And == null)
        {
            var ends = FormFieldTraits.RuleValues(parent);
            // A field with no answers to list is never treated as covered by every answer.
            if (ends is { Count: > 0 } && ends.All(v => w.Values.Contains(v.Key))) return true;
        }
        return false;
    }

    /// <summary>A follow-up that has a rule of its own under it: shown with a mark, since it can be added to within that rule.</summary>
    public static bool BadgeSaysMore(FormFieldDef f) => f.When?.And != null;

    /// <summary>Every field that another field's rule turns on. A rule can only ever ask about one of these.</summary>
    public static List<FormFieldDef> Branching(FormDefinitionBody body)
    {
        var named = body.AllFields().Select(f => f.When?.Field).Where(k => k != null).ToHashSet();
        // Only a field whose answer can make a rule true.

        // A rule tests the answer to a single choice, so the field has to be a choice.
        return body.AllFields().Where(f => named.Contains(f.Key) && FormFieldTraits.CanDriveRule(f)).ToList();
    }

    /// <summary>Every field that the participant does not get when <paramref name="question"/> is answered with
    /// <paramref name="answer"/>, because a rule on it or on a field above it leaves it out.</summary>
    public static HashSet<string> NotReached(FormDefinitionBody body, string question, string answer)
    {
        var state = new Dictionary<string, Reach>();        // whether the participant gets each field

        // A second pass, because a question shown by one that is itself only sometimes shown is not final until the first pass is done.
        for (var pass = 0; pass < 2; pass++)
        {
            // Each pass reads what earlier fields got in the same pass. The second pass lets a
            // rule that points at a later field see that field's result rather than a missing one.
            foreach (var f in body.AllFields()) state[f.Key] = ReachOf(f.When, state, question, answer);
        }

        return body.AllFields().Where(f => state[f.Key] == Reach.No).Select(f => f.Key).ToHashSet();
    }

    /// <summary>Whether the participant gets a field, for a rule. They do unless something above it is answered so as
    /// to leave it out: a rule leads from an answer to the question it is about, so a rule answered by a question that is
    /// left out is left out too. <paramref name="question"/> takes <paramref name="answer"/> here, and nothing yet.</summary>
    static Reach ReachOf(FormCondition? c, Dictionary<string, Reach> state, string question, string answer)
    {
        if (c == null) return Reach.Yes;
        // The joined rule is tested first, and if it leaves the field out, the field is out
        // whatever its own rule says.
        if (c.And is { } also && ReachOf(also, state, question, answer) == Reach.No) return Reach.No;
        // A field with no state yet counts as reached. Only the question being answered is tested
        // against the answer; rules on any other question are taken as met.
        return state.TryGetValue(c.Field, out var above) && above == Reach.No ? Reach.No
            : c.Field != question ? Reach.Yes
            : !c.Any && !c.Values.Contains(answer) ? Reach.No : Reach.Yes;
    }

    /// <summary>Whether the participant gets a field for any answers at all, once everything above is settled.</summary>
    enum Reach { Yes, No }

    /// <summary>Every problem with the rules on a form, from every field and every rule in the body, in the order they
    /// are written. An empty list is a form whose rules always work.
    ///
    /// A <em>problem</em> is a rule that points the wrong way: at a question that is off, or one the form asks after it,
    /// or at answers its question does not have. A <em>note</em> is a rule that is right but has no work to do: every
    /// answer to its question already opens it.</summary>
    public static List<FormConditionCheck> Checks(FormDefinitionBody body)
    {
        var numbers = Numbers(body);

        // A past survey was surveyed in order, each question only on the screen that asked it, so a question there never holds
        // a later one back.
        var survey = SurveyRules.IsSurvey(body);
        var problems = new List<FormConditionCheck>();

        // Which fields are always asked once a certain question is answered, by which one and on what answer.

        var always = new List<(FormFieldDef, FormFieldDef)>();
        foreach (var field in body.AllFields().Where(f => !f.Off))
        {
            for (var w = field.When; w != null; w = w.And)
            {
                var item = FormDesignWords.RowLabel(field);
                var at = numbers.GetValueOrDefault(field.Key);
                var above = body.Field(w.Field);

                if (above == null)
                {
                    problems.Add(new FormConditionCheck(field.Key, at,
                        item + " is never asked. It follows a question that is no longer on the form.", true));
                    // Each field gets at most one "never asked" problem, and the joined rules
                    // after the failing one are not checked.
                    break;
                }
                var onAbove = FormDesignWords.RowLabel(above);
                if (above.Off)
                {
                    problems.Add(new FormConditionCheck(field.Key, at,
                        item + " is never asked. It follows " + onAbove + ", which is off new forms.", true));
                    break;
                }
                // Order matters only on a survey. Elsewhere a rule may point at a question asked
                // later.
                if (survey && numbers.GetValueOrDefault(above.Key) > at)
                {
                    problems.Add(new FormConditionCheck(field.Key, at,
                        item + " is never asked. It follows " + onAbove + ", which is asked after it.", true));
                    break;
                }
                if (!w.Any && FormFieldTraits.RuleValues(above) is { Count: > 0 } ends)
                {
                    var gone = w.Values.Where(v => ends.All(x => x.Key != v)).ToList();
                    // The count check keeps a rule with no values from counting as entirely gone.
                    if (gone.Count == w.Values.Count && gone.Count > 0)
                    {
                        problems.Add(new FormConditionCheck(field.Key, at,
                            item + " is never asked. It follows " + onAbove + ", which has no answer called "
                            + Answers(body, gone) + ".", true));
                        break;
                    }
                    // Some answers are missing but others remain, so the field can still be asked
                    // and the loop goes on to any joined rule.
                    if (gone.Count > 0)
                        problems.Add(new FormConditionCheck(field.Key, at,
                            item + " follows answers " + onAbove + " does not have: " + Answers(body, gone)
                            + ". Those are never given.", true));
                    else if (w == field.When && Always(above, w)) always.Add((field, above));
                }
            }
        }

        // Every field that turns up for every answer to one question is always asked once that question is answered: one
        // mention for each such group.

        var notes = always.GroupBy(a => a.Item2.Key).Select(g =>
        {
            var (first, _) = g.First();
            var at = g.Select(a => numbers.GetValueOrDefault(a.Item1.Key)).Order().ToList();
            // Questions numbered 4, 5, 6 and 9 give "4 questions (4 to 6 and 9)".
            var names = at.Count == 1 ? FormDesignWords.RowLabel(first) : $"{at.Count} questions ({Runs(at)})";
            var is_ = at.Count == 1 ? "is" : "are";
            return new FormConditionCheck(first.Key, at[0],
                $"{names} {is_} shown for every answer to {FormDesignWords.RowLabel(g.First().Item2)}, so {(at.Count == 1 ? "it is" : "they are")} always asked once it is answered.", false);
        }).ToList();
        var checks = new List<FormConditionCheck>();
        // Problems are sorted by field number. Notes follow in the order their questions were
        // first met.
        checks.AddRange(problems.OrderBy(p => p.Number));
        checks.AddRange(notes);
        return checks;
    }

    /// <summary>Words for a set of answers, the way the form's own files read: "Rarely or never", "No, or Not sure".
    ///
    /// An answer the form no longer has is shown by its key rather than its words, so nothing is hidden.</summary>
    static string Answers(FormDefinitionBody body, IReadOnlyList<string> keys)
    {
        // Each label comes from the first field with an option of that key, whichever field the
        // rule was about.
        var names = keys.Select(k => body.AllFields().Select(f => f.Option(k)?.Label).FirstOrDefault(l => l != null) ?? k).ToList();
        // Three answers read "A, B or C". A single answer is shown alone.
        return names.Count == 1 ? names[0] : string.Join(", ", names.Take(names.Count - 1)) + " or " + names[^1];
    }

    /// <summary>Text for the numbers on a form, with each run of in-a-row ones joined, so a question asked on three in a
    /// row is read as "312 to 314" rather than a list of three.</summary>
    public static string Runs(IReadOnlyList<int> numbers)
    {
        var parts = new List<string>();
        for (var i = 0; i < numbers.Count;)
        {
            var j = i;
            while (j + 1 < numbers.Count && numbers[j + 1] == numbers[j] + 1) j++;
            // Only three or more in a row are joined. The numbers 3, 4, 7, 8, 9 read "3, 4 and 7
            // to 9".
            if (j - i >= 2) { parts.Add($"{numbers[i]} to {numbers[j]}"); i = j + 1; }
            else { parts.Add($"{numbers[i]}"); i++; }
        }
        // An empty list gives an empty string.
        return parts.Count == 1 ? parts[0] : string.Join(", ", parts.Take(parts.Count - 1)) + " and " + parts[^1];
    }
}
