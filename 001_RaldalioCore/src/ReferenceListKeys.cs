namespace Raldalio.Core;

/// <summary>
/// The permissions that may change a reference list, which are not one each.
///
/// <para>Demographic lists and funding lists each have a key of their own, and any other list
/// is a system setting changed by the system configuration key.</para>
///
/// <para>One definition, because several things have to agree on who a change is allowed:
/// the Manage tab that opens an entry, the server that refuses writing it, and a person's
/// own set of marks.</para>
/// </summary>
public static class ReferenceListKeys
{
    /// <summary>
    /// These stay private, so callers reach the keys only through For, ReadKeysFor and AnyTabKey.
    /// </summary>
    private const string SystemKey = "TENANT_ADMIN_MANAGE_SYSTEM_CONFIG";
    private const string DemographicKey = "REFERENCE_DEMOGRAPHIC_CHANGE";
    private const string FundingKey = "REFERENCE_FUNDING_CHANGE";
    /// <summary>
    /// No list maps to this key through For. ReadKeysFor adds it only for the service type list.
    /// </summary>
    private const string AssessmentKey = "REFERENCE_ASSESSMENT_CHANGE";

    /// <summary>
    /// The Manage tab's own list.
    /// </summary>
    public const string ServiceTypeList = "servicetype";

    /// <summary>The demographic lists.</summary>
    private static readonly HashSet<string> Demographic = new(StringComparer.OrdinalIgnoreCase)
    {
        "disability",
        "ethnicity",
        "language",
        "gender",
        "relationship",
        "proficiency",
        "comms",
        "immigration",
        "title",
    };

    /// <summary>The funding lists.</summary>
    private static readonly HashSet<string> Funding = new(StringComparer.OrdinalIgnoreCase)
    {
        "funder",
        "nasc",
        "servicetype",
        "payrollcode",
    };

    /// <summary>
    /// The single permission needed to change a list.
    /// </summary>
    public static string For(string listKey)
    {
        // Demographic is tested first, so a name placed in both sets would take the demographic
        // key. Matching ignores case, so "Gender" and "gender" are the same list.
        if (Demographic.Contains(listKey))
            return DemographicKey;
        // "servicetype" is a funding list, so For gives it the funding key, and ReadKeysFor adds
        // the assessment key beside it. An unknown list key, or an empty one, falls through to the
        // system key.
        if (Funding.Contains(listKey))
            return FundingKey;
        // A list with no key of its own is a system setting.
        return SystemKey;
    }

    /// <summary>
    /// The keys that may change a list: the one it belongs to, and for the service type list
    /// also the key that may change assessments.
    /// </summary>
    public static IReadOnlyList<string> ReadKeysFor(string listKey)
        => string.Equals(listKey, ServiceTypeList, StringComparison.OrdinalIgnoreCase)
            ? [For(listKey), AssessmentKey]
            : [For(listKey)];

    /// <summary>
    /// Every key that may change a reference list.
    /// </summary>
    public static readonly IReadOnlyList<string> AnyTabKey =
    [
        SystemKey,
        DemographicKey,
        FundingKey,
        AssessmentKey,
    ];
}
