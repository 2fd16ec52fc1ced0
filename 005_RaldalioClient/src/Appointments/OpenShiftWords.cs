using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The words an open shift is shown in, its accent, and the choices a person has on it.
/// A shift that <i>can</i> be asked for is not the same as one that is already yours: the team
/// leader gives each shift.
/// </summary>
public static class OpenShiftWords
{
    /// <summary>The page's route.</summary>
    public const string Route = "/appointments/open-shifts";

    /// <summary>The most characters a note on an ask may carry.</summary>
    public const int NoteMax = 500;

    /// <summary>The headline over the list.</summary>
    public const string Title = "Available shifts";

    /// <summary>The standing line under the headline, the same on every open shift.</summary>
    public const string Banner =
        "Asking for a shift does not make it yours. Your team leader gives each shift, thinking of "
        + "skills, experience and what the client needs, and lets you know if it is yours.";

    /// <summary>The note a record with no address gets: nothing is filtered out.</summary>
    public const string NoHomeAddressTitle = "Shifts in every area are listed";

    /// <summary>Its second line, naming what to do.</summary>
    public const string NoHomeAddressLine =
        "Your record has no home address, so shifts are not narrowed to your area. Ask your manager to add your address.";

    /// <summary>Shown when a shift cannot be asked for.</summary>
    public const string CannotAskWords = "You cannot ask for this shift now.";

    /// <summary>Shown to a person for whom available shifts are switched off.</summary>
    public const string NotOnWords = "Available shifts are not switched on for you.";

    /// <summary>An empty list: silence would read as a broken page.</summary>
    public const string EmptyTitle = "No available shifts right now";

    /// <summary>Its second line.</summary>
    public const string EmptyLine =
        "When a shift you could take needs cover, it is listed here, and offers made to you come first.";

    /// <summary>What a shift offers this person: to ask, their ask taken back, or nothing at all.</summary>
    public static Hand HandOf(ApptOpenShiftDto shift)
    {
        // Whether the ask was already sent is checked first, so CanAsk is ignored once this person
        // has asked.
        if (!shift.Asked)
        {
            return shift.CanAsk ? Hand.Ask : Hand.None;
        }

        // An ask that can no longer be withdrawn still shows as asked, not as no action.
        return shift.CanWithdraw ? Hand.TakeBack : Hand.AskedHeld;
    }

    /// <summary>The open shifts that are not also offers made to this person, matched by their key.</summary>
    public static IReadOnlyList<ApptOpenShiftDto> OpenOnly(ApptMyCoverDto cover)
    {
        // A shift in both lists is shown only as an offer. Keys must match exactly, case included,
        // and duplicate offer keys collapse into one.
        var offered = cover.Offers.Select(o => o.Key).ToHashSet(StringComparer.Ordinal);
        return cover.Open.Where(o => !offered.Contains(o.Key)).ToList();
    }

    /// <summary>A shift's name: its kind, or its category when the kind is missing.</summary>
    public static string TitleOf(ApptOpenShiftDto shift) =>
        string.IsNullOrWhiteSpace(shift.Kind)
            ? (string.IsNullOrWhiteSpace(shift.CategoryWords) ? "Available shift" : shift.CategoryWords)
            : shift.Kind;

    /// <summary>The category shown beside the title, or null when the title already names it.</summary>
    public static string? Category(ApptOpenShiftDto shift) =>
        string.IsNullOrWhiteSpace(shift.Kind)
            || string.IsNullOrWhiteSpace(shift.CategoryWords)
            || string.Equals(shift.Kind, shift.CategoryWords, StringComparison.OrdinalIgnoreCase)
                ? null
                : shift.CategoryWords;

    /// <summary>A badge's tone: danger for a critical one, warn for any other.</summary>
    public static string BadgeTone(string badge) =>
        string.Equals(badge, "Critical", StringComparison.OrdinalIgnoreCase) ? "danger" : "warn";

    /// <summary>Day and span in one line.</summary>
    public static string When(ApptOpenShiftDto shift) =>
        DetailWords.Day(shift.Start) + " · " + RosterView.Span(shift.Start, shift.End);

    /// <summary>"10 hours" and "7.5 hours": a shift is named by what it is worth.</summary>
    public static string Hours(double hours)
    {
        var whole = Math.Round(hours);
        // Only a gap of at least 0.01 from the nearest whole shows decimals. 7.5 gives "7.5
        // hours", while 7.996 rounds to 8 and gives "8 hours", so float noise never shows as
        // "7.99".
        if (Math.Abs(hours - whole) >= 0.01)
        {
            // Invariant culture keeps the decimal a point whatever the device's locale, and "0.##"
            // drops trailing zeros, so 7.50 reads "7.5".
            return hours.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " hours";
        }

        // Only an exact whole 1 is singular. Zero reads "0 hours".
        return whole == 1 ? "1 hour" : whole.ToString("0", System.Globalization.CultureInfo.InvariantCulture) + " hours";
    }

    /// <summary>The header over the small compose panel for the decision it will send.</summary>
    public static string ComposeTitle(Act act) => act switch
    {
        Act.Yes => "Say yes to this shift",
        Act.No => "Say no to this shift",
        _ => "Ask for this shift",
    };

    /// <summary>The button's own words for that decision.</summary>
    public static string SendWords(Act act) => act switch
    {
        Act.Yes => "Send yes",
        Act.No => "Send no",
        _ => "Send my ask",
    };

    /// <summary>What the decision promises, which is not the same for each of the three.</summary>
    public static string ComposeLine(Act act) => act switch
    {
        Act.Yes => "Your team leader is told you can take it, and gives the shift.",
        Act.No => "Your team leader is told you cannot take it.",
        _ => "Your team leader is told you can take it. They give each shift, and let you know if it is yours.",
    };

    /// <summary>What a sent answer says, which is not the same for each of the three.</summary>
    public static string Done(Act? act, bool repeated)
    {
        // A repeat wins over any act, so a second send never claims a new change.
        if (repeated)
        {
            return "That was already sent. Nothing more was changed.";
        }

        // A null act falls to the last arm, which is how a taken-back ask is reported.
        return act switch
        {
            Act.Ask => "Your ask was sent to your team leader.",
            Act.Yes => "Your yes was sent. Your team leader gives the shift.",
            Act.No => "Your answer was sent.",
            _ => "Your ask was taken back.",
        };
    }

    /// <summary>What was typed, trimmed, for the wire. Empty is an ask with no note, which is allowed.</summary>
    public static string? NoteOf(string? typed) => string.IsNullOrWhiteSpace(typed) ? null : typed.Trim();

    /// <summary>Whether the trimmed note fits within <see cref="NoteMax"/>.</summary>
    public static bool NoteFits(string? typed) => (NoteOf(typed)?.Length ?? 0) <= NoteMax;

    /// <summary>How the subhead counts what is waiting: the offers to answer, and the available shifts.</summary>
    public static string Counts(ApptMyCoverDto cover)
    {
        // This counts through OpenOnly, so a shift that is also an offer is not counted twice.
        var open = OpenOnly(cover).Count;
        var offers = cover.Offers.Count;
        var parts = new List<string?>
        {
            offers == 0 ? null : offers == 1 ? "1 offer to answer" : offers + " offers to answer",
            open == 1 ? "1 available shift" : open + " available shifts",
        };
        // The offers part is dropped when there are none, but the available count always stays, so
        // an empty page still reads "0 available shifts".
        return string.Join(" · ", parts.Where(p => p is not null));
    }

    /// <summary>
    /// What a shift's action button means. <see cref="TakeBack"/> withdraws an ask that can still be
    /// withdrawn, and <see cref="AskedHeld"/> is only a word, because that ask can no longer be taken back.
    /// </summary>
    public enum Hand
    {
        /// <summary>Send an ask for this shift.</summary>
        Ask,

        /// <summary>Take your ask back.</summary>
        TakeBack,

        /// <summary>Your ask is with your team leader and cannot be taken back.</summary>
        AskedHeld,

        /// <summary>There is no action.</summary>
        None,

        Withdraw = TakeBack,
        WithdrawBlocked = AskedHeld,
    }

    /// <summary>What the compose panel is about to send, which words it has and what it promises.</summary>
    public enum Act
    {
        /// <summary>An ask with the text as given: an empty one asks with no note.</summary>
        Ask,

        /// <summary>Yes to an offer this person holds.</summary>
        Yes,

        /// <summary>No to it.</summary>
        No,

        Accept = Yes,
        Decline = No,
    }
}
