namespace EvtaRel.UI.AppFeedback;

using Raldalio.Application.DTOs.Management;
using Raldalio.Client.AppFeedback;
using Raldalio.Core.Enums;

/// <summary>Asking for a card, put on the report that the request opens. Which cards the dashboard shows and whether it is the person's own arrangement go <i>with</i> the words, as facts on the same report.</summary>
public static class CardRequest
{
    public const string Label = "Request a card";

    public const string HeadingStart = "Card request: ";

    public const string FactCards = "Cards on the dashboard";

    public const string FactArranged = "Dashboard arranged";

    public const string Placeholder = "The open shifts at my houses this week, and who has been asked to fill them.";

    /// <summary>
    /// Opening a card request always opens an Assistance report, marked as for a card, with the
    /// dashboard facts already attached.
    /// </summary>
    public static FeedbackOpening Opening(IEnumerable<string> cards, bool arranged, string fromDefault) => new(FeedbackKind.Assistance)
    {
        ForCard = true,
        Facts = Facts(cards, arranged, fromDefault),
    };

    /// <summary>The "what was on your dashboard" facts: the cards in the order the dashboard shows them, without blanks or repeats, and whether the dashboard is the person's own, a default, or the built-in one.</summary>
    public static IReadOnlyList<FeedbackFact> Facts(IEnumerable<string> cards, bool arranged, string? fromDefault)
    {
        // Blank names are dropped and repeats keep their first place, so ["Shifts", "", "Shifts",
        // "Rotas"] gives "Shifts · Rotas".
        var names = cards.Where(t => !string.IsNullOrWhiteSpace(t)).Distinct().ToList();

        // Both facts are always present, so a report with no cards still says "None" rather than
        // leaving the fact out.
        return
        [
            new(FactCards, names.Count == 0 ? "None" : string.Join(" · ", names)),
            new(FactArranged, arranged ? "Yes, their own" : fromDefault is not null ? $"No, the default for {fromDefault}" : "No, the built-in one"),
        ];
    }

    /// <summary>What is being asked for, headed the way a report's own words are, so the filed report is recognisable as what it is about.</summary>
    public static string? Heading(string words) => FeedbackText.FirstLine($"{HeadingStart}{FeedbackText.FirstLine(words, 120)}", 120);

    /// <summary>
    /// Only someone still on a default or built-in dashboard is told they can arrange their own.
    /// </summary>
    public static string Note(bool arranged) => arranged
        ? "Tell us what you would like a card to show, or which card is close but does not do what you need. The cards on your dashboard go with this."
        : "Tell us what you would like a card to show, or which card is close but does not do what you need. The cards on your dashboard go with this. You can also arrange your own dashboard now: Edit dashboard adds, sizes and moves the cards there already are.";
}
