using System.Text.RegularExpressions;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Comms;

/// How a contact reads in the people fields — what someone is to the person they write to.
public static partial class CommsPeopleWords
{
    /// <summary>
    /// These words are both shown and filtered on, so renaming one changes what saved "any of"
    /// filters match.
    /// </summary>
    public const string Parent = "Parent";
    public const string Partner = "Partner";
    public const string Sibling = "Sibling";
    public const string Child = "Child";
    public const string OtherFamily = "Other family";
    public const string Medical = "Medical";
    public const string Therapist = "Therapist";
    public const string Advocate = "Advocate";
    public const string Other = "Other";

    /// Every word an "any of" filter can be given — a contact's own spelling is never shown back as a choice.
    public static readonly IReadOnlyList<string> Categories =
        [Parent, Partner, Sibling, Child, OtherFamily, Medical, Therapist, Advocate, Other];

    /// What someone is to the person they write to. For the "other" kinds the words someone typed
    /// decide where they can, so a GP filed as other family appears under Medical.
    public static string RelationshipCategory(RelationshipType relationship, string? other) => relationship switch
    {
        RelationshipType.Mother or RelationshipType.Father or RelationshipType.Guardian => Parent,
        RelationshipType.SpousePartner => Partner,
        RelationshipType.Sibling => Sibling,
        RelationshipType.Child => Child,
        RelationshipType.Grandparent or RelationshipType.AuntUncle or RelationshipType.Cousin => OtherFamily,
        RelationshipType.GPDoctor => Medical,
        RelationshipType.Advocate => Advocate,
        RelationshipType.OtherFamily => FromWords(other) ?? OtherFamily,
        RelationshipType.OtherProfessional or RelationshipType.Other => FromWords(other) ?? Other,
        _ => Other,
    };

    /// <summary>
    /// Words skipped before the noun, so "step", "half" or "great" never decide the category
    /// themselves.
    /// </summary>
    private static readonly HashSet<string> Qualifiers = new()
    {
        "foster", "step", "bio", "biological", "adoptive", "adopted", "birth",
        "half", "great", "maternal", "paternal", "older", "elder", "younger",
    };

    private static readonly HashSet<string> MedicalWords = new()
    {
        "gp", "doctor", "dr", "nurse", "psychiatrist", "paediatrician", "pediatrician",
        "dentist", "hygienist", "physician", "midwife",
    };

    private static readonly HashSet<string> ParentWords = new()
    {
        "mother", "father", "parent", "parents", "mum", "mom", "dad",
        "stepmother", "stepfather", "stepmum", "stepdad",
    };

    private static readonly HashSet<string> PartnerWords = new()
        { "wife", "husband", "partner", "spouse" };

    private static readonly HashSet<string> SiblingWords = new()
        { "sister", "brother", "sibling", "stepsister", "stepbrother" };

    private static readonly HashSet<string> ChildWords = new()
        { "son", "daughter", "child", "stepson", "stepdaughter" };

    private static readonly HashSet<string> FamilyWords = new()
    {
        "aunt", "aunty", "auntie", "uncle", "cousin", "niece", "nephew",
        "nana", "nanna", "nan", "koro", "kuia", "whānau", "whanau",
        "godmother", "godfather",
    };

    /// <summary>
    /// Null when the words settle nothing, so the caller falls back to the recorded kind.
    /// </summary>
    private static string? FromWords(string? words)
    {
        // Lower-cased before matching, so the word sets only ever need lower-case entries.
        var phrase = (words ?? "").Trim().ToLowerInvariant();
        if (phrase.Length == 0) return null;
        var tokens = Tokens().Matches(phrase).Select(m => m.Value).ToList();
        if (tokens.Count == 0) return null;
        // Therapist is tested first, so "speech therapist" is never caught by a medical or family
        // word.
        if (tokens.Any(t => t.EndsWith("therapist", StringComparison.Ordinal))) return Therapist;
        if (tokens.Any(MedicalWords.Contains)) return Medical;
        if (tokens.Contains("advocate")) return Advocate;
        // An in-law is always other family, even "mother-in-law", which would otherwise be read as
        // a parent.
        if (InLaw().IsMatch(phrase)) return OtherFamily;

        // The first word that is not an adjective — "foster mother" is a mother.
        var noun = tokens.SkipWhile(Qualifiers.Contains).FirstOrDefault();
        // A possessive such as "mum's friend" describes someone else's relation, so it is not
        // filed as a parent.
        if (noun is null || noun.EndsWith("'s", StringComparison.Ordinal) ||
            noun.EndsWith("’s", StringComparison.Ordinal)) return null;
        if (ParentWords.Contains(noun)) return Parent;
        if (PartnerWords.Contains(noun)) return Partner;
        if (SiblingWords.Contains(noun)) return Sibling;
        if (ChildWords.Contains(noun)) return Child;
        // Any word beginning "grand", such as "grandmother" or "granddad", is other family.
        if (FamilyWords.Contains(noun) || noun.StartsWith("grand", StringComparison.Ordinal)) return OtherFamily;
        return null;
    }

    /// <summary>
    /// Runs of letters, keeping a trailing "'s" or "’s" so the possessive check above can see it.
    /// </summary>
    [GeneratedRegex(@"[\p{L}]+(?:['’]s)?")]
    private static partial Regex Tokens();

    /// <summary>
    /// Matches "in law", "in-law" or "n-law" as a whole word; the phrase is already lower case.
    /// </summary>
    [GeneratedRegex(@"\bi?n[\s-]+law\b")]
    private static partial Regex InLaw();

    /// The coarse group an ethnicity is shown and filtered by.
    public static string EthnicGroup(Ethnicity group) => group switch
    {
        Ethnicity.NZEuropean or Ethnicity.OtherEuropean => "European",
        Ethnicity.Maori => "Māori",
        Ethnicity.PacificPeoples => "Pacific peoples",
        Ethnicity.Asian => "Asian",
        Ethnicity.MELAA => "Middle Eastern, Latin American and African",
        _ => "Other ethnicity",
    };
}

/// One DNS record: its type, name and value.
public sealed record CommsDnsRecord(string Type, string Name, string Value);
