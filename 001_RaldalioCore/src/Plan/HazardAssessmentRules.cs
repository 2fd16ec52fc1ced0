using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Core.Plan;

/// <summary>
/// Works out whether a client's plan has a current hazard assessment behind it.
/// </summary>
/// <remarks>
/// <para>
/// A hazard assessment covers one person at one address, so the address is part of which
/// assessment this is, not a detail of it.
/// </para>
/// <para>
/// Effective-dated: the assessment does not expire, but <c>LastValidatedDate</c> is the way of
/// saying in the data that someone looked at it since.
/// </para>
/// </remarks>
public static class HazardAssessmentRules
{
    /// <summary>
    /// A plan that saved no optional setting treats direct fund holding as the only support that
    /// can skip the assessment.
    /// </summary>
    public const Raldalio.Core.Enums.ServicePurchase SeedOptional = Raldalio.Core.Enums.ServicePurchase.DirectFundHolding;

    public const string NoneLine = "No hazard assessment for this address.";

    public const string NoneWarning = "Publishing needs one.";

    public const string HouseWord = "Covered by the house";

    public const string SkippedLine = "Not asked: all support is in the community.";

    public const string NotRecorded = "Not recorded";

    /// <summary>What counts as optional when nothing was saved: the seed default.</summary>
    public static Raldalio.Core.Enums.ServicePurchase OptionalOn(Raldalio.Core.Enums.ServicePurchase? saved)
        => saved ?? SeedOptional;

    /// <summary>Whether an assessment is still needed before publishing, given what is already on the plan and what the agency lets a person skip.</summary>
    public static bool NeededToPublish(Raldalio.Core.Enums.ServicePurchase purchased, Raldalio.Core.Enums.ServicePurchase optionalOn)
        => purchased == Raldalio.Core.Enums.ServicePurchase.None || (purchased & ~optionalOn) != 0;

    /// <summary>Why the check lets the plan through, posted beside the tick it sits next to.</summary>
    public static string OptionalNote(Raldalio.Core.Enums.ServicePurchase purchased)
        => "Optional for " + ServicePurchaseRules.Label(purchased).ToLowerInvariant() + ". Still needed before support workers are rostered.";

    /// <summary>
    /// Whether one support row should say the assessment is optional.
    /// </summary>
    /// <remarks>Decided against the row's own support, not against what is on the plan overall.</remarks>
    public static string? RowNote(Raldalio.Core.Enums.ServicePurchase offered, Raldalio.Core.Enums.ServicePurchase optionalOn)
    {
        // Only support that is both offered on this row and marked optional earns the note.
        var skipped = offered & optionalOn;

        return skipped == Raldalio.Core.Enums.ServicePurchase.None
            ? null
            : "hazard assessment optional for " + ServicePurchaseRules.Label(skipped).ToLowerInvariant();
    }

    /// <summary>A support row in the picker, with whether an assessment is asked for.</summary>
    public static string PickerLabel(Raldalio.Core.Enums.ServicePurchase purchase, bool optional)
        => ServicePurchaseRules.LabelOne(purchase) + ": " + (optional ? "Optional" : "Required");

    /// <summary>What the setting says now.</summary>
    public static string SettingLine(Raldalio.Core.Enums.ServicePurchase offered, Raldalio.Core.Enums.ServicePurchase optionalOn)
    {
        // Every offered flag lands in exactly one of these two sets.
        var optional = offered & optionalOn;
        var required = offered & ~optionalOn;

        // With nothing optional, this is the wording even when nothing is offered at all.
        if (optional == Raldalio.Core.Enums.ServicePurchase.None)
        {
            return "required on every support type";
        }

        if (required != Raldalio.Core.Enums.ServicePurchase.None)
        {
            return "optional for " + ServicePurchaseRules.Label(optional).ToLowerInvariant()
                + ", required for " + ServicePurchaseRules.Label(required).ToLowerInvariant();
        }

        // Reached only when every offered flag is optional.
        return "optional on every support type (" + ServicePurchaseRules.Label(optional).ToLowerInvariant() + ")";
    }

    /// <summary>Which answer to a question marks a hazard, or <c>null</c> where no answer does.</summary>
    /// <remarks>Owned here rather than in the form because a rule that matters for funding has to be readable without the form.</remarks>
    public static bool? HazardOn(int questionId) => questionId switch
    {
        1 => false, // “Is risk identification required for any specific service or supports?” - No ends the assessment
        18 => false, // “Consent for a Hazard Assessment” - No ends the assessment

        // Deliberately not a hazard: it offers None / Functional / Cognitive rather than yes or no,
        // and a communication need is something to work with; it is not a risk.
        20 => null,

        _ => true
    };

    /// <summary>
    /// The value a question is answered with before it is shown, and the questions it skips to; <c>null</c> for any other question.
    /// </summary>
    public static (bool Value, IReadOnlyList<int> SkipTo)? Skip(int questionId) => questionId switch
    {
        20 => (true, new[] { 2, 3, 4 }),

        _ => null
    };

    /// <summary>Whether an answer is given before the question is on screen.</summary>
    public static bool AskedFirst(int questionId) => questionId == 20;

    /// <summary>Whether an answer to a question sets off the assessment.</summary>
    public static bool IsHazard(int questionId, bool answer)
        => HazardOn(questionId) is { } on && on == answer;

    /// <summary>The words an assessment is taken on, low to high.</summary>
    public static readonly IReadOnlyList<string> RiskWords = ["Low", "Medium", "High"];

    /// <summary>Risk word for a rating; empty when no level was given.</summary>
    public static string RiskWord(int rating) => rating is > 0 and var r ? RiskWords[r >= 3 ? 2 : r - 1] : string.Empty;

    /// <summary>The other way about: what rating an edited word corresponds to, or zero when it is not one of the three.</summary>
    public static int RiskRating(string? word)
    {
        // Matching ignores case. A null or unknown word matches none of the three and falls
        // through to 0.
        for (var i = 0; i < RiskWords.Count; i++)
        {
            if (string.Equals(RiskWords[i], word, StringComparison.OrdinalIgnoreCase))
            {
                // Ratings are one-based: Low 1, Medium 2, High 3, the reverse of RiskWord.
                return i + 1;
            }
        }

        return 0;
    }

    /// <summary>The date the web's validation uses: validated since, otherwise when it was done.</summary>
    public static DateTime? EffectiveDate(DateTime? completed, DateTime? lastValidated)
        => lastValidated ?? completed;

    /// <summary>The oldest date still acceptable.</summary>
    public static DateTime NeededSince(DateTime today) => today.Date.AddDays(-MaxAgeDays);

    /// <summary>
    /// The limit is inclusive: read on 31 Jul, an assessment dated 1 Jul is still fresh.
    /// </summary>
    public const int MaxAgeDays = 30;

    /// <summary>
    /// No date is never fresh, and the time of day is ignored on both sides.
    /// </summary>
    public static bool IsFresh(DateTime? effective, DateTime today)
        => effective is { } d && d.Date >= NeededSince(today);

    /// <summary>Whether an assessment covers a home.</summary>
    /// <remarks>Compared against the person's <b>current</b> home address, so an assessment taken for where they lived when it was done does not count at where they live now. An assessment made before the box recorded which address it concerned has none against it, and is accepted as the assessment that is there.</remarks>
    public static bool CoversHome(int? assessedPlaceId, int? homePlaceId) => assessedPlaceId is null || assessedPlaceId == homePlaceId;

    /// <summary>
    /// A blank or whitespace name drops the "by" part, not just the name.
    /// </summary>
    public static string Done(DateTime completed, string by)
        => "Done " + Stamp(completed) + (string.IsNullOrWhiteSpace(by) ? "" : " by " + by);

    /// <summary>How a finished assessment is seen on the health card: when it was done, and whether it has since been confirmed. The web's Date completed and Date last validated, as one line.</summary>
    public static string CurrentLine(DateTime completed, string by, DateTime? confirmed, string? confirmedBy)
    {
        var line = Done(completed, by);

        // A confirmation dated on or before the completion day adds nothing and is not shown.
        return confirmed is { } d && d.Date > completed.Date
            ? line + " · still accurate, confirmed " + Stamp(d) + (string.IsNullOrWhiteSpace(confirmedBy) ? "" : " by " + confirmedBy)
            : line;
    }

    /// <summary>Why publishing stops, given that the assessment the person has is out of date.</summary>
    public static string StaleWarning(DateTime today) => "Publishing needs it done or confirmed since " + Date(NeededSince(today)) + ".";

    public static string HouseLine(string house) => "Lives at " + house + ". The house hazard register covers it, so no home hazard assessment is needed.";

    /// <summary>Whether a person lives at an address on a day: not deleted, entered on or before it, and with no exit dated on or before it.</summary>
    public static bool LivesThere(DateTime entry, DateTime? exit, bool deleted, DateTime today)
        => !deleted && entry.Date <= today.Date && (exit is null || exit.Value.Date > today.Date);

    /// <summary>
    /// No effective date gives the "has none" wording, so that an undated assessment never prints
    /// an empty date.
    /// </summary>
    public static string Refusal(string firstName, string address, DateTime? effective, DateTime today)
        => effective is { } d
            ? $"{firstName}'s hazard assessment for {address} was done {Stamp(d)}. Publishing needs one done or confirmed since {Date(NeededSince(today))}."
            : $"{firstName} has no hazard assessment for {address}. Publishing needs one.";

    /// <summary>
    /// Zero reads "0 hazards"; only exactly one is singular.
    /// </summary>
    public static string Summary(int hazards) => hazards == 1 ? "1 hazard" : hazards + " hazards";

    /// <summary>
    /// The culture is fixed so the month name does not change with the device's settings.
    /// </summary>
    public static string Date(DateTime value) => value.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>When it was done, in New Zealand time, as the web shows it.</summary>
    public static string Stamp(DateTime value) => Time.NzStamp.ToStamp(value, "d MMM yyyy");
}
