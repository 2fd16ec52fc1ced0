using System.Globalization;
using System.Security.Cryptography;

namespace Raldalio.Core.Visitors;

// What must be the same everywhere a visitor signs in, so the rule is written once.
public static class VisitorKioskRules
{
    /// <summary>
    /// How long a kiosk code stays usable after it is issued.
    /// </summary>
    public static readonly TimeSpan CodeLife = TimeSpan.FromMinutes(10);

    // How a tap on IDENTIFY tries again is decided over several calls, so the cap lives here
    // rather than in a page's own SaveChanges.
    public const int CodeTriesAllowed = 20;

    // What a leader reads the pad out loud as, and what the visitor's own phone is asked for:
    // six digits.
    public const int CodeLength = 6;

    /// <summary>
    /// The range is 100000 up to but not including 1000000, so a code is always exactly six digits
    /// with no leading zero.
    /// </summary>
    public static String NewCode() => RandomNumberGenerator.GetInt32(100000, 1000000).ToString(CultureInfo.InvariantCulture);

    // What a leader's taps spelled out, as it must be compared: digits only (a space from
    // reading it back aloud is the common case), and exactly six - anything else is not a
    // number a visitor could ever have been given.
    public static String? ReadCode(String typed)
    {
        // A null is read as empty and yields null rather than throwing.
        var code = new String((typed ?? String.Empty).Where(Char.IsAsciiDigit).ToArray());
        return code.Length == CodeLength ? code : null;
    }

    // What the pad and the phone show.  186091 is not how anybody says a number out loud.
    public static String ShowCode(String code) => code.Length is CodeLength ? code[..(CodeLength / 2)] + " " + code[(CodeLength / 2)..] : code;

    // How a visitor's phone is answering, NOT whether a code exists: a phone lets go of the
    // screen while visitors are still waiting, so its heartbeats are what prove somebody is there.
    public static readonly TimeSpan AnsweringWithin = TimeSpan.FromMinutes(3);
    /// <summary>
    /// Shorter than AnsweringWithin, so a phone that reports on this schedule stays answering even
    /// after missing two reports.
    /// </summary>
    public static readonly TimeSpan SeenEvery = TimeSpan.FromSeconds(50);

    /// <summary>
    /// Never seen means not answering; exactly three minutes still counts.
    /// </summary>
    public static Boolean IsAnswering(DateTime? lastSeenUtc, DateTime nowUtc) =>
        lastSeenUtc is { } seen && nowUtc - seen <= AnsweringWithin;

    /// <summary>
    /// Never seen means a heartbeat is due at once.
    /// </summary>
    public static Boolean SeenDue(DateTime? lastSeenUtc, DateTime nowUtc) =>
        lastSeenUtc is not { } seen || nowUtc - seen >= SeenEvery;

    // A mobile number as the visitor typed it: spaces tidied, digits with brackets, dashes and a
    // leading '+', at least six digits and no more than thirty characters. Nothing typed is no
    // number and no problem.
    //
    // Problem is this function's out rather than its return so the one caller can carry the
    // sentence back to the visitor's own page.
    public static String? ReadMobile(String typed, out String? problem)
    {
        // Set on every path, so a caller never sees a value left over from a previous call.
        problem = null;
        // A null separator splits on any whitespace, so tabs and runs of spaces collapse into
        // single spaces.
        var tidy = String.Join(' ', (typed ?? String.Empty).Split((Char[])null!, StringSplitOptions.RemoveEmptyEntries));
        if (tidy.Length == 0)
            return null;
        var digits = tidy.Count(Char.IsAsciiDigit);
        // A '+' is allowed only as the first character; any letter or other mark fails the whole
        // number.
        if (!tidy.Select((c, i) => Char.IsAsciiDigit(c) || c is ' ' or '(' or ')' or '-' || (c is '+' && i is 0)).All(ok => ok)
            || digits < 6 || tidy.Length > 30)
        {
            problem = "Type your mobile number with its digits only, such as 021 555 0142.";
            return null;
        }
        // Returns the tidied text rather than the digits alone, so spacing and brackets are stored
        // as typed.
        return tidy;
    }
}
