using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The words an open shift's hover gives for whose shift left the gap and why.</summary>
public static class OpenShiftCause
{
    /// <summary>The word for an open shift that has no reason of its own.</summary>
    public const string NotFilledWord = "Not filled";

    /// <summary>The hover's own name for a gap that came from nobody's shift at all.</summary>
    public const string NobodyWord = "No staff member";

    /// <summary>Who a gap is held against : the worker whose shift went, else
    /// the worker the card is about, else nobody.</summary>
    public static string Who(string vacatedName, string workerName) =>
        vacatedName ?? workerName ?? NobodyWord;

    /// <summary>Why this gap is open : the reason sentence with the vacating
    /// worker's name taken off its front and its first letter capitalised,
    /// or "Not filled" where there is no reason to give.</summary>
    public static string Word
        (string why, string vacatedName, string workerName)
    {
        // A gap with neither name came from nobody's shift.
        if (vacatedName == null && workerName == null)
        {
            return NotFilledWord;
        }
        if (vacatedName == null)
        {
            // A gap held against the card's worker, with no vacating worker, gets no cause.
            return null;
        }
        if (string.IsNullOrWhiteSpace(why))
        {
            return NotFilledWord;
        }
        // The name is taken off only when followed by a space, with an exact ordinal match.
        var sentence = why.StartsWith
            (vacatedName + " ", StringComparison.Ordinal)
            ? why[(vacatedName.Length + 1)..] : why;

        // A sentence cut away from the name that started it opens with a capital.
        return char.ToUpperInvariant(sentence[0]) + sentence[1..];
    }
}
