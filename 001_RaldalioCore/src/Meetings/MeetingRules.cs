using System.Text.RegularExpressions;
using Raldalio.Core.Enums;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Meetings;

/// <summary>
/// The plain way a shift and a meeting overlap.
/// </summary>
/// <param name="Clash">How they overlap.</param>
/// <param name="EndBy">Where the shift must end to stay clear.</param>
/// <param name="StartFrom">Where the shift must start to stay clear.</param>
public sealed record MeetingWay(MeetingClash Clash, DateTime? EndBy, DateTime? StartFrom)
{
    public bool IsClear => Clash == MeetingClash.Clear;
}

/// <summary>
/// The pure rules of holding a meeting in a venue: how answers are scored, the room and
/// table codes, and whether a meeting and a shift are in the way of one another.
/// No database, no clock: the caller hands these the meeting and the shift.
/// </summary>
public static class MeetingRules
{
    /// <summary>Shortest time a question may be given, in seconds.</summary>
    public const int LeastSeconds = 5;
    /// <summary>Longest any question is allowed.</summary>
    public const int MostSeconds = 300;
    /// <summary>Seconds of extra time.</summary>
    public const int MoreSeconds = 10;
    /// <summary>How long a meeting runs when it has no end: two hours.</summary>
    public const int DefaultLengthMinutes = 120;

    /// <summary>
    /// Written against someone who did not scan in at the meeting.
    /// </summary>
    public const string NotScannedReason = "Did not scan in at the meeting";
    public const string NotScannedHistory = "Did not go ahead: did not scan in at the meeting · not paid";

    /// <summary>
    /// The longest a question may be asked for, in seconds.
    /// </summary>
    public const int AskMax = 400;

    /// <summary>
    /// How many points an answer is worth: half of them for being right, and up to
    /// half again depending on how quickly it was given.
    /// </summary>
    public static int PointsFor(int points, int millis, int seconds)
    {
        // Zero or negative points score nothing rather than a negative amount.
        if (points <= 0)
        {
            return 0;
        }

        // The fraction of the time left, capped to 0..1. Answers after the time is up still earn
        // half, and a seconds value of zero or less counts as one second. For example, 100 points,
        // 20 seconds and 5000 ms leave 0.75, so 100 × 0.875 = 87.5, which rounds away from zero to
        // 88.
        var remaining = Math.Clamp(1d - (millis / (Math.Max(1, seconds) * 1000d)), 0d, 1d);
        return (int)Math.Round(points * (0.5 + (0.5 * remaining)), MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Whether an answer picked is right.
    /// Closest-number has no picked option - it is scored when the host reveals the answer,
    /// by <see cref="ClosestWins"/> - so it is never right on the phone.
    /// </summary>
    public static bool IsRight(
        MeetingQuestionKind kind,
        int? rightIndex,
        decimal? rightNumber,
        int? optionIndex,
        decimal? number)
    {
        // A null optionIndex never equals a value, so an unanswered question is never right.
        return kind != MeetingQuestionKind.ClosestNumber
            && rightIndex.HasValue
            && optionIndex == rightIndex.Value;
    }

    /// <summary>
    /// Whose number came closest to the right one, ties kept together.
    /// </summary>
    public static IReadOnlyList<int> ClosestWins(
        decimal rightNumber,
        IReadOnlyList<(int Index, decimal Number)> answers)
    {
        if (answers.Count == 0)
        {
            return [];
        }

        // Every answer at the smallest distance is returned, in the order given, so ties share the
        // win.
        var best = answers.Min(a => Math.Abs(a.Number - rightNumber));
        return answers.Where(a => Math.Abs(a.Number - rightNumber) == best).Select(a => a.Index).ToList();
    }

    /// <summary>
    /// A table's score: the average of its people's scores, rounded.
    /// </summary>
    public static int TableScore(IReadOnlyList<int> peopleScores)
    {
        // An empty table scores 0. Scores of 7 and 8 average 7.5, which rounds to 8.
        return peopleScores.Count == 0 ? 0 : (int)Math.Round(peopleScores.Average(), MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// How long a question is given: half as long again when more time is asked for and allowed.
    /// </summary>
    public static int SecondsFor(int seconds, bool moreTime, bool allowed)
    {
        // Integer halving rounds up, so 15 seconds becomes 15 + 8 = 23.
        return moreTime && allowed ? seconds + ((seconds + 1) / 2) : seconds;
    }

    /// <summary>
    /// The code a room is scanned from and typed into: the first letters of up to three words
    /// of the meeting's title, or INF when the title gives fewer than two, then four digits.
    /// </summary>
    public static string RoomCode(string title, int digits)
    {
        // Each word gives its first letter wherever it falls, so "3D" gives D. Words with no
        // letter at all are dropped before the three are taken.
        var letters = new string((title ?? string.Empty)
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(w => w.FirstOrDefault(char.IsLetter))
            .Where(c => c != default)
            .Take(3)
            .ToArray())
            .ToUpperInvariant();
        // One letter or none falls back to INF.
        if (letters.Length < 2)
        {
            letters = "INF";
        }

        // The modulo keeps only the last four digits and Abs makes a negative value positive. For
        // example, -42 gives 0042.
        return letters + Math.Abs(digits % 10000).ToString("0000");
    }

    /// <summary>
    /// The room code as it is TYPED: friendly, and forgiving of how it was written down.
    /// Case, whitespace, underscores and typographic dashes are ignored, and so is a whole URL
    /// pasted in: the code is the final segment of it.
    /// </summary>
    public static string NormaliseCode(string? typed)
    {
        // The class holds whitespace, the dash range U+2010 to U+2015, and underscore. The plain
        // hyphen is not in it and survives, because it separates the table number.
        var code = Regex.Replace(typed ?? string.Empty, "[\\s‐-―_]+", string.Empty).ToUpperInvariant();
        // Taking what follows the last slash lets a pasted link reduce to its code. A typed code
        // has no slash and is returned whole.
        var slash = code.LastIndexOf('/');
        return slash >= 0 ? code[(slash + 1)..] : code;
    }

    /// <summary>
    /// A code on its own means a room (<c>INF1234</c>); one followed by a hyphen and a number
    /// means a table (<c>INF1234-3</c>). The split is on the first hyphen.
    /// </summary>
    public static (string RoomCode, int? TableNumber) SplitCode(string normalised)
    {
        var hyphen = normalised.IndexOf('-');
        if (hyphen < 0)
        {
            return (normalised, null);
        }

        // If the text after the first hyphen is not a number, the room part is still returned,
        // with no table.
        return int.TryParse(normalised[(hyphen + 1)..], out var number)
            ? (normalised[..hyphen], number)
            : (normalised[..hyphen], null);
    }

    /// <summary>
    /// The room code grouped for reading out: <c>INF1234</c> is said <c>INF 1234</c>.
    /// All of the code but its last four characters is the room and its letters, whatever the
    /// code's length, so this does not depend on one being three letters and four numbers.
    /// </summary>
    public static string ShowCode(string roomCode)
    {
        // A code of four or fewer characters is shown unchanged, since there is nothing to split
        // off.
        return roomCode.Length > 4 ? $"{roomCode[..^4]} {roomCode[^4..]}" : roomCode;
    }

    /// <summary>
    /// The table's own code: the room's, then a hyphen and the number.
    /// </summary>
    public static string TableCode(string roomCode, int tableNumber)
    {
        return $"{roomCode}-{tableNumber}";
    }

    /// <summary>
    /// The table's code as read out: the room code grouped, then a hyphen and the number.
    /// </summary>
    public static string ShowTableCode(string roomCode, int tableNumber)
    {
        return $"{ShowCode(roomCode)}-{tableNumber}";
    }

    /// <summary>
    /// Whether a meeting is offered under Happening today on the home screen:
    /// today, and no later.
    /// </summary>
    public static bool OfferedOnHome(DateTime startsAt, DateTime now)
    {
        // Only the dates are compared, so a meeting earlier today is still offered after it has
        // started.
        return startsAt.Date == now.Date;
    }

    /// <summary>
    /// When the meeting is treated as over: its own end when that is after its start,
    /// or two hours after it began.
    /// </summary>
    public static DateTime EndFor(DateTime startsAt, DateTime? endsAt)
    {
        // An end equal to or before the start is ignored in favour of the two-hour default.
        return endsAt is { } e && e > startsAt ? e : startsAt.AddMinutes(DefaultLengthMinutes);
    }

    /// <summary>
    /// How a meeting and one of its shifts sit together, with the drive to and from the venue
    /// counted, and where the shift must end or start to stay clear.
    /// </summary>
    public static MeetingWay InTheWay(DateTime meetingStart, DateTime meetingEnd, DateTime shiftStart, DateTime shiftEnd, int driveToVenue, int driveFromVenue)
    {
        // The overlap is strict on both sides, so a shift that ends exactly when the meeting
        // starts, or starts exactly when it ends, does not count as covering it.
        if (shiftStart < meetingEnd && shiftEnd > meetingStart)
        {
            return new MeetingWay(MeetingClash.Covers, meetingStart.AddMinutes(-driveToVenue), meetingEnd.AddMinutes(driveFromVenue));
        }

        // The shift is wholly before the meeting. It must end early enough for the drive. With a
        // meeting at 14:00 and a 30-minute drive, endBy is 13:30, so a shift ending at 13:45
        // spills into the meeting's travel.
        if (shiftEnd <= meetingStart)
        {
            var endBy = meetingStart.AddMinutes(-driveToVenue);
            return new MeetingWay(shiftEnd > endBy ? MeetingClash.RunsInto : MeetingClash.Clear, endBy, null);
        }

        // Here the shift is wholly after the meeting. It may start only once the drive back is
        // done.
        var startFrom = meetingEnd.AddMinutes(driveFromVenue);
        return new MeetingWay(shiftStart < startFrom ? MeetingClash.StartsTooSoon : MeetingClash.Clear, null, startFrom);
    }

    /// <summary>
    /// The edges the rota can actually be moved to: the end on whole length steps from the
    /// shift's start, the start on whole start steps of the day.
    /// </summary>
    public static MeetingWay OnSteps(MeetingWay way, DateTime shiftStart, int startStepMinutes, int lengthStepMinutes)
    {
        // A step of zero or less is taken as one minute, which keeps the modulo below from
        // dividing by zero.
        var length = Math.Max(1, lengthStepMinutes);
        var start = Math.Max(1, startStepMinutes);
        DateTime? endBy = way.EndBy;
        if (endBy is { } e)
        {
            // Rounded down to a whole length step, so the shift never ends later than allowed.
            var units = (long)Math.Floor((e - shiftStart).TotalMinutes);
            // Steps are counted from the shift's own start. With a start of 09:00, endBy at 13:37
            // and 15-minute steps, 277 minutes becomes 270, giving 13:30.
            endBy = shiftStart.AddMinutes(units - (units % length));
        }

        DateTime? startFrom = way.StartFrom;
        if (startFrom is { } s)
        {
            // Rounded up to a whole start step, so the shift never starts earlier than allowed.
            var units = (long)Math.Ceiling((s - s.Date).TotalMinutes);
            var remainder = units % start;
            startFrom = s.Date.AddMinutes(remainder == 0 ? units : units + start - remainder);
        }

        return way with { EndBy = endBy, StartFrom = startFrom };
    }

    /// <summary>
    /// Whether the shift is paid: only when the meeting was attended.
    /// </summary>
    public static bool ShiftPaid(DateTime? attendedAt)
    {
        return attendedAt.HasValue;
    }

    /// <summary>
    /// Whether an absence holds someone away from a meeting: leave once it is approved,
    /// and sickness, absence and breaks always.
    /// </summary>
    public static bool KeepsAway(AbsenceZone zone, AbsenceState state)
    {
        // Leave keeps someone away only once approved. Unavailable, reserved and lunch blocks do so in any
        // state, and any other zone never does.
        return zone == AbsenceZone.Leave
            ? state == AbsenceState.Approved
            : zone is AbsenceZone.Unavailable or AbsenceZone.Reserved or AbsenceZone.Lunch;
    }

    /// <summary>
    /// The kinds that carry questions.
    /// </summary>
    public static bool HasQuestions(MeetingItemKind kind)
    {
        return kind is MeetingItemKind.Quiz or MeetingItemKind.Poll;
    }

    /// <summary>The kinds shown as a slide: all that carry no questions.</summary>
    public static bool ShowsAsSlide(MeetingItemKind kind)
    {
        return !HasQuestions(kind);
    }

    // Shorts, embed, live and share links as well as /watch - a programme pasted straight from YouTube still gets its thumbnail.
    private static readonly Regex YouTube = new(
        @"(?:youtube\.com/(?:watch\?(?:[^#]*&)?v=|shorts/|embed/|live/)|youtu\.be/)([A-Za-z0-9_-]{11})",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>The video a link is to, or null when it is not one.</summary>
    public static string? YouTubeId(string? link)
    {
        if (string.IsNullOrWhiteSpace(link))
        {
            return null;
        }

        // Trimming lets surrounding spaces in a pasted link still match. Only the 11-character id
        // in the group is returned.
        var match = YouTube.Match(link.Trim());
        return match.Success ? match.Groups[1].Value : null;
    }

    /// <summary>The player's address: it starts playing at once.</summary>
    public static string YouTubeEmbed(string id)
    {
        return "https://www.youtube-nocookie.com/embed/" + id + "?autoplay=1&rel=0&modestbranding=1";
    }

    /// <summary>The published thumbnail.</summary>
    public static string YouTubeThumb(string id)
    {
        return "https://img.youtube.com/vi/" + id + "/hqdefault.jpg";
    }

    /// <summary>The lines a leader steps through, in order, one to a line, without bullets.</summary>
    public static IReadOnlyList<string> SlideLines(string? body)
    {
        if (string.IsNullOrWhiteSpace(body))
        {
            return [];
        }

        return body.ReplaceLineEndings("\n").Split('\n')
            .Select(l => l.Trim())
            .Where(l => l.Length > 0)
            .Select(l => l.StartsWith("- ") || l.StartsWith("• ") || l.StartsWith("* ") ? l[2..].TrimStart() : l)
            .ToList();
    }

    /// <summary>How many lines of a step are on the wall: all of them when it does not build.</summary>
    public static int LinesShown(bool builds, int step, int total)
    {
        // A step past the last line shows every line, and a negative step shows none.
        return builds ? Math.Clamp(step, 0, total) : total;
    }

    /// <summary>The share of the answers that were right, in whole percent; none when nothing was answered.</summary>
    public static int? RightPercent(int right, int answered)
    {
        // Two right out of three is 66.67, which rounds to 67.
        return answered <= 0 ? null : (int)Math.Round((100d * right) / answered, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// The question with the lowest share of right answers.
    /// Questions without a share are skipped.
    /// </summary>
    public static int? HardestQuestion(IReadOnlyList<(int Right, int? Percent)> asked)
    {
        // OrderBy is stable, so among equal shares the first listed wins. The result is null when
        // no question has a share.
        return asked
            .Where(q => q.Percent.HasValue)
            .OrderBy(q => q.Percent)
            .Select(q => (int?)q.Right)
            .FirstOrDefault();
    }
}
