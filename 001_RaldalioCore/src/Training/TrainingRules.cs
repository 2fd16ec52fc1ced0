using System.Text.RegularExpressions;

namespace Raldalio.Core.Training;

/// <summary>
/// The pure rules of training — where one record of a person's training in one
/// course stands, and when a certificate stops being current.
/// </summary>
public static class TrainingRules
{
    /// <summary>
    /// Stands in for a course whose own name and typed name are both blank, so a record is never
    /// nameless.
    /// </summary>
    public const string UnnamedCourse = "Unnamed course";

    /// <summary>The sector qualification levels — there is no Level 1.</summary>
    public static readonly int[] Levels =
    [
        0, 2, 3, 4,
    ];

    /// <summary>How long a first aid certificate counts for, in months (1, 2 or 3 years).</summary>
    public static readonly int[] ValidForMonths =
    [
        12, 24, 36,
    ];
    /// <summary>
    /// Level 1 lies inside this range but is not a valid level; use IsLevel to check a value.
    /// </summary>
    public const int MinLevel = 0;
    public const int MaxLevel = 4;

    /// <summary>The old health and safety flag, carried over as Level 1.</summary>
    public const int LegacyHealth = 1;

    /// <summary>The old "other" answer, carried over as Level 2.</summary>
    public const int LegacyOther = 2;

    /// <summary>The old further training flag, carried over as Level 3.</summary>
    public const int LegacyFurther = 3;

    /// <summary>How long a first aid certificate lasts by default, in months.</summary>
    public const int DefaultValidMonths = 24;

    /// <summary>Training's requirements all share this name, for identification.</summary>
    public const string RequirementWhere = "Training";

    /// <summary>
    /// Where a person's training in one course stands, from the stages of their
    /// training records. A course in progress wins over a certificate still to come,
    /// which wins over a completion; <c>null</c> if there is none of these.
    /// </summary>
    public static TrainingStageCode? Current(IEnumerable<TrainingStageCode> stages)
    {
        // A set is enough because only presence matters; duplicate stages add nothing.
        var all = stages.ToHashSet();

        if (all.Contains(TrainingStageCode.InProgress))
            return TrainingStageCode.InProgress;
        if (all.Contains(TrainingStageCode.CertificateToCome))
            return TrainingStageCode.CertificateToCome;
        // Any stage other than the three named ones is ignored, so a list of those alone gives
        // null.
        return all.Contains(TrainingStageCode.Complete) ? TrainingStageCode.Complete : null;
    }

    /// <summary>
    /// What happens to someone's training record when shelter staff choose an answer
    /// from the list — with the record's stage <paramref name="existing"/> if they
    /// already had one, and whether the answer <paramref name="finished"/> it or only
    /// started it. <paramref name="renews"/> marks a record that outlasts the one it
    /// renews, so finishing it on file opens a new one rather than reaching a record
    /// that is already there. Without an existing record a new one is made.
    /// </summary>
    public static TrainingRecordMove Move(
        TrainingStageCode? existing, bool finished, bool renews = false)
        => existing switch
        {
            null => TrainingRecordMove.New,
            TrainingStageCode.InProgress => finished ? TrainingRecordMove.Finish : TrainingRecordMove.Keep,
            TrainingStageCode.CertificateToCome => finished ? TrainingRecordMove.Finish : TrainingRecordMove.Keep,
            _ => finished && renews ? TrainingRecordMove.Renew : TrainingRecordMove.Keep,
        };

    /// <summary>
    /// <tt>True</tt> if the course runs out at all and <paramref name="day"/> falls after
    /// the newest finish (or there is no finish on file), so a record finished on that
    /// day renews the one before it. A course that never runs out has nothing to renew.
    /// </summary>
    public static bool Renews(int? validMonths, DateTime? newestFinish, DateTime day)
        => validMonths is > 0 && (newestFinish is { } finish ? day.Date > finish.Date : true);

    /// <summary>
    /// The stage a new record takes: a date it was finished makes it a completion,
    /// and none leaves it in progress.
    /// </summary>
    public static TrainingStageCode NewStage(bool finished)
        => finished ? TrainingStageCode.CertificateToCome : TrainingStageCode.InProgress;

    /// <summary>
    /// A date somebody has typed by hand — not from the calendar, which only offers
    /// days that fit. Typed dates don't, so they're checked. <tt>null</tt> if it fits.
    /// </summary>
    public static string? CheckDay(DateTime day, DateTime today, string what = "The date")
        => day.Year < 1900
            ? $"{what} is needed."
            : day.Date > today.Date ? $"{what} cannot be in the future." : null;

    /// <summary>
    /// A date somebody has typed for when a course was finished. The date is needed,
    /// and has to make sense: not in the future, and not before the course was started.
    /// </summary>
    public static string? CheckFinish(DateTime? startedOn, DateTime? finishedOn, DateTime today)
    {
        if (finishedOn is not { } finish)
            return "The date it was finished is needed.";

        // The finish is checked for being needed and not in the future before being compared with
        // the start.
        if (CheckDay(finish, today, "The finish date") is { } problem)
            return problem;

        return startedOn is { } start && finish.Date < start.Date
            ? $"The finish date cannot be before it was started ({Day(start)})."
            : null;
    }

    /// <summary>
    /// A date somebody has typed when correcting a record. A course in progress must
    /// have a date it was started. Beyond that it's <see cref="CheckFinish"/>, so a
    /// finished course still needs the date it was finished.
    /// </summary>
    public static string? CheckCorrection(
        DateTime? startedOn, DateTime? finishedOn, bool finished, DateTime today)
    {
        // Only an unfinished course must have a start date; a finished one may leave it empty.
        if (!finished && startedOn is null)
            return "The start date is needed.";

        // A start date given is checked whenever there is one, even on a finished course.
        if (startedOn is { } start && CheckDay(start, today, "The start date") is { } problem)
            return problem;

        return finished ? CheckFinish(startedOn, finishedOn, today) : null;
    }

    /// <summary>
    /// The warning when staff add someone to a course they already hold, or have in
    /// progress — not an error they have to work round, just somewhere they may have
    /// recorded it before. Empty when nobody does.
    /// </summary>
    public static string? AlreadyHeld(IReadOnlyList<string> names, string course)
        => names.Count switch
        {
            0 => "",
            1 => $"{names[0]} already holds {course}, or has it in progress.",
            _ => $"{Join(names)} already hold {course}, or have it in progress.",
        };

    /// <summary>
    /// What to call the course, when its own name is empty — a row waiting to be
    /// filled is not a reason to leave somebody's record nameless or to refuse it.
    /// </summary>
    public static string CourseName(string? courseName, string? typedName)
        => string.IsNullOrWhiteSpace(courseName)
            ? string.IsNullOrWhiteSpace(typedName) ? UnnamedCourse : typedName.Trim()
            : courseName;

    /// <summary>
    /// A null level is never a level, so a sector course with no level fails CheckCourse.
    /// </summary>
    public static bool IsLevel(int? level)
        => level is { } value && Levels.Contains(value);

    /// <summary>
    /// What a course's details are worth checking before they're saved: a name, a
    /// known type, a sector qualification's level, and how long a first aid
    /// certificate is valid for.
    /// </summary>
    public static string? CheckCourse(
        string? name, TrainingTypeCode? type, int? level, int? validMonths, bool nameTaken)
    {
        if (string.IsNullOrWhiteSpace(name))
            return "The course needs a name.";

        // The length is checked after trimming, so surrounding spaces don't count against the 200.
        if (name.Trim().Length > 200)
            return "The name is too long (200 characters at most).";

        // A type left unset passes; only a value outside the enum is refused.
        if (type is { } kind && !Enum.IsDefined(typeof(TrainingTypeCode), kind))
            return "Pick the type of training.";

        // Level 1 gets its own message because the legacy health flag was carried over as Level 1
        // and may still appear.
        if (type == TrainingTypeCode.Sector && level == 1)
            return "There is no Level 1. A sector qualification counts as Level 0, 2, 3 or 4.";

        if (type == TrainingTypeCode.Sector && !IsLevel(level))
            return "A sector qualification counts as Level 0, 2, 3 or 4.";

        // A missing length or any value other than 12, 24 or 36 months is refused for first aid.
        if (type == TrainingTypeCode.FirstAid
            && validMonths is not ({ } months and (12 or 24 or 36)))
            return "First aid needs how long it is valid for: 1, 2 or 3 years.";

        return nameTaken ? $"There is already a course called {name.Trim()}." : null;
    }

    /// <summary>
    /// The same rules, with the provider in the clash message, since two courses of
    /// the same name from different providers are different courses.
    /// </summary>
    public static string? CheckCourse(
        string? name, string? provider, TrainingTypeCode? type, int? level, int? validMonths,
        bool nameTaken)
    {
        // Passing false here keeps the name clash out of the first check, so the clash message
        // below can name the provider.
        var check = CheckCourse(name, type, level, validMonths, false);

        if (check is not null)
            return check;

        if (!nameTaken)
            return null;

        return string.IsNullOrWhiteSpace(provider)
            ? $"There is already a course called {name!.Trim()} with no provider."
            : $"There is already a course called {name!.Trim()} from {provider.Trim()}.";
    }

    /// <summary>
    /// Only letters and digits are kept, lowercased, so "St John" and "st-john" give the same key;
    /// a null or symbol-only provider gives an empty key.
    /// </summary>
    public static string ProviderKey(string? provider)
        => new(
            (provider ?? "").Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());

    /// <summary>
    /// Whether a typed title and provider are the course already on file — same title,
    /// same provider. The provider comparison looks past spaces and capitals, and a
    /// provider left out contradicts nothing.
    /// </summary>
    public static bool SameCourse(string? courseName, string? courseProvider, string? name, string? provider)
    {
        // A blank course name never matches anything, even a blank typed name.
        var course = TypedKey(courseName);

        return course is not null && course == TypedKey(name) && ProviderFits(provider, courseProvider);
    }

    /// <summary>A provider was left out, or matches what's on file — nothing typed was contradicted.</summary>
    public static bool ProviderFits(string? given, string? courseProvider)
    {
        var key = ProviderKey(given);

        // An empty key from a provider left out fits any course, including one with no provider.
        return key.Length == 0 || key == ProviderKey(courseProvider);
    }

    /// <summary>
    /// The title with its provider taken off where it leads the title (before a dash
    /// or colon) or trails it (after a dash) — the place to state a provider is the
    /// provider box. A provider of fewer than three letters or digits is left alone,
    /// and a title that would be left empty is kept as it was.
    /// </summary>
    public static string WithoutProvider(string? title, string? provider)
    {
        var key = ProviderKey(provider);

        // Providers under three letters or digits are left alone, so a short one such as "NZ" is
        // never cut out of the middle of a title.
        if (key.Length < 3 || string.IsNullOrWhiteSpace(title))
            return title ?? string.Empty;

        // Spaces are allowed between each letter or digit of the provider key, so a provider key
        // "abc" also matches "A B C" or "a-b c" is not matched but "a bc" is; dashes inside the
        // provider are not bridged.
        var letters = string.Join(@"\s*", key.Select(c => Regex.Escape(c.ToString())));
        var lead = new Regex(
            @"^\s*" + letters + @"\s*[-–—:]\s*",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        var trail = new Regex(
            @"\s*[-–—]\s*" + letters + @"\s*$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        // The leading provider is removed before the trailing one, so a title carrying both loses
        // both.
        var mended = trail.Replace(lead.Replace(title, string.Empty), string.Empty).Trim();

        // If removing the provider would empty the title, the trimmed original is kept so the
        // course still has a name.
        return mended.Length == 0 ? title.Trim() : mended;
    }

    /// <summary>
    /// The course a new record should take up instead of opening another copy of one
    /// already on the list. A course whose name is the title (with that course's
    /// provider left off) fits first; failing that, one whose name the title contains.
    /// When several courses fit, the typed provider decides between them.
    /// <tt>null</tt> if nothing on the list fits well enough to say which was meant.
    /// </summary>
    public static int? SuggestCourse(
        string? title, string? provider, IEnumerable<(int Id, string? Name, string? Provider)> courses)
    {
        var whole = TypedKey(title);

        if (whole is null)
            return null;

        // What the title means once the course's provider is left off it.
        var onList = courses
            .Select(c => (c.Id, Name: TypedKey(c.Name), c.Provider, Meaning: TypedKey(WithoutProvider(title, c.Provider)) ?? whole))
            .Where(c => c.Name is not null)
            .ToList();

        // An exact fit is tried on its own first, so a containing match can never outrank a course
        // whose name is the whole meaning.
        var fits = onList
            .Where(c => c.Meaning == c.Name)
            .ToList();

        if (fits.Count > 0)
            return Decide(fits);

        // Each course is tested against the title with its own provider removed, so "Acme - First
        // aid" can contain "first aid" for the Acme course only.
        var open = onList
            .Where(c => c.Meaning.Contains(c.Name!, StringComparison.Ordinal))
            .ToList();

        return open.Count == 0 ? null : Decide(open);

        // One course left to choose, or a named provider deciding between the rest.
        int? Decide(
            IEnumerable<(int Id, string? Name, string? Provider, string Meaning)> fits)
        {
            var plain = fits.ToList();

            // Several rows carrying one id still count as one course.
            if (plain.Select(f => f.Id).Distinct().Count() == 1)
                return plain[0].Id;

            var from = ProviderKey(provider);
            // A provider left blank decides nothing: with an empty key no course matches, and the
            // answer is null rather than a guess.
            var ours = plain
                .Where(f => from.Length > 0 && ProviderKey(f.Provider) == from)
                .Select(f => f.Id)
                .Distinct()
                .ToList();

            // Two or more courses from the same provider still leave it undecided.
            return ours.Count == 1 ? ours[0] : null;
        }
    }

    /// <summary>
    /// Which sector qualification level a record should carry. Only sector courses
    /// carry one; other courses never do.
    /// </summary>
    public static int? LevelFor(TrainingTypeCode? type, int? level)
        => type == TrainingTypeCode.Sector ? level : null;

    /// <summary>
    /// How long a first aid certificate on this record counts for. Other courses carry
    /// none — a certificate that doesn't expire has nothing for it to say.
    /// </summary>
    public static int? ValidFor(TrainingTypeCode? type, int? months)
        => type == TrainingTypeCode.FirstAid ? months : null;

    /// <summary>
    /// The day a certificate stops being current — <paramref name="validMonths"/>
    /// after the day it was finished, and nowhere without both, since a certificate
    /// that doesn't run out has nothing to say about when it does.
    /// </summary>
    public static DateTime? ExpiresOn(DateTime? finishedOn, int? validMonths)
        => finishedOn is { } finished && validMonths is > 0
            ? finished.Date.AddMonths(validMonths.Value)
            : null;

    /// <summary>
    /// What one course counts for a person, as the page shows it: whether they have a
    /// record past being in progress, when the newest of those runs out, and how any
    /// course in progress reads. With no records at all there is nothing pending.
    /// </summary>
    public static (bool Met, DateTime? ExpiresOn, string? Pending) Requirement(
        IEnumerable<(TrainingStageCode Stage, DateTime? StartedOn, DateTime? FinishedOn)> records,
        int? validMonths)
    {
        var all = records.ToList();

        // Records with no finish date sort as the oldest, so a dated finish always wins when one
        // exists; among undated ones the first kept is whichever came first in the input.
        var newest = all
            .Where(r => r.Item1 != TrainingStageCode.InProgress)
            .OrderByDescending(r => r.Item3 ?? DateTime.MinValue)
            .ToList();

        if (newest.Count > 0)
            return (true, ExpiresOn(newest[0].Item3, validMonths), null);

        // Descending on a nullable start puts records with no start date last, so a dated start is
        // reported when any record has one.
        var progress = all
            .Where(r => r.Item1 == TrainingStageCode.InProgress)
            .OrderByDescending(r => r.Item2)
            .FirstOrDefault();

        // With no records the default tuple's start is null and the count is zero, so nothing is
        // pending; records in progress without a start date still read "In progress".
        return (false, null, progress.Item2 is { } started
            ? $"In progress since {Day(started)}"
            : all.Count > 0 ? "In progress" : null);
    }

    /// <summary>
    /// The name a course's generated requirement carries. One per course, so there can
    /// never be two saying the same thing.
    /// </summary>
    public static string RequirementKey(int courseId)
        => $"train_{courseId}";

    /// <summary>
    /// The message when a course has no type yet — it tells staff exactly where to set
    /// one instead of refusing with a validation error.
    /// </summary>
    public static string NoTypeSet(string course)
        => $"{course} has no type. Ask an administrator to set one under Training courses in Reference data, then try again.";

    /// <summary>
    /// The message when the course named has no match on the course list at all. A
    /// record can only hang off a course that exists, so this names the only remedy:
    /// add the course first, then record it.
    /// </summary>
    public static string NotOnList(string course)
        => $"{(string.IsNullOrWhiteSpace(course) ? "That course" : course.Trim())} is not on the course list. Ask an administrator to add it under Training courses in Reference data, then try again.";

    /// <summary>
    /// A title as it should lead: lower case, blanks folded, the same word whatever
    /// the spelling — behaviour and behavior meet as one course. <tt>null</tt> when
    /// there is nothing in it to lead with.
    ///
    /// A title that is only a version of the course — ending in "audio module",
    /// "Spanish version" or "mini module" — folds to the course it is a version of.
    /// </summary>
    public static string? Fold(string title)
    {
        var spelled = TypedKey(title);

        if (spelled is null)
            return null;

        // The behaviour spelling is folded before the suffixes are stripped, and the key is
        // already lower case, so the ordinal replace is enough.
        var whole = StripVersions(spelled.Replace("behaviour", "behavior", StringComparison.Ordinal));

        // If stripping leaves nothing, the spelled key is kept, so a course actually called "Audio
        // module" still has a key.
        return whole.Length == 0 ? spelled : whole;
    }

    /// <summary>
    /// The name as it is spelled, with the same phrase left off that
    /// <see cref="Fold"/> leaves off when finding one.
    /// </summary>
    public static string FoldedName(string spelling)
    {
        // Runs of whitespace fold to single spaces but case is kept, unlike Fold, so the name
        // still reads as it was spelled.
        var whole = string.Join(' ', (spelling ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        var folded = StripVersions(whole);

        return folded.Length == 0 ? whole : folded;
    }

    /// <summary>
    /// <paramref name="value"/>, with any trailing version wording taken off — repeatedly,
    /// since some courses carry two.
    /// </summary>
    private static string StripVersions(string value)
    {
        var whole = value.Trim();

        while (true)
        {
            // Dashes and spaces left before the stripped wording are trimmed too, so "First aid -
            // audio module" comes back as "first aid" and not "first aid -".
            var folded = VersionSuffix.Replace(whole, string.Empty).TrimEnd([' ', '-', '–', '—']);

            // A title made of nothing but version wording returns empty here; the callers then
            // fall back to the unstripped name rather than leave it blank.
            if (folded == whole || folded.Length == 0)
                return folded.Length == 0 ? string.Empty : folded;

            whole = folded;
        }
    }

    /// <summary>
    /// A title that is only one of the regulator's own codes — "CF1005" — rather than
    /// something somebody recognises as a course.
    /// </summary>
    public static bool IsCode(string? title)
        => !string.IsNullOrWhiteSpace(title) && BareCode.IsMatch(title.Trim());

    /// <summary>
    /// Whether a course's name, folded, speaks of health and wellbeing — however
    /// "wellbeing" is spelled.
    /// </summary>
    public static bool IsHealthAndWellbeing(string name)
    {
        var folded = Fold(name);

        return folded is not null
            && folded
                .Replace("well-being", "wellbeing", StringComparison.Ordinal)
                .Replace("well being", "wellbeing", StringComparison.Ordinal)
                .Contains("health and wellbeing", StringComparison.Ordinal);
    }

    /// <summary>
    /// What somebody's typed title has to reduce to before it counts as a match: lower
    /// case, with every run of blanks folded to one space and blanks at either end
    /// dropped. A blank or spaces-only title is not a key at all.
    /// </summary>
    public static string? TypedKey(string? typedName)
        => typedName is null || string.IsNullOrWhiteSpace(typedName)
            ? null
            : string.Join(' ', typedName.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)).ToLowerInvariant();

    /// <summary>
    /// The course a typed key refers to: the one whose name is the same key, or else
    /// the one course whose name the key contains. <tt>null</tt> when nothing fits, or
    /// when more than one course could be meant — guessing between two of those would
    /// hang somebody's record on the wrong one.
    /// </summary>
    public static int? SuggestCourse(string? typedKey, IEnumerable<(int Id, string? Name)> courses)
    {
        var keyed = courses
            .Select(c => (c.Id, Key: TypedKey(c.Name)))
            .Where(c => c.Key is not null)
            .ToList();

        // The default tuple has a null key, so an unmatched search falls through to the
        // containment test rather than returning id 0.
        var exact = keyed.FirstOrDefault(c => c.Key == typedKey);

        if (exact.Key is not null)
            return exact.Id;

        // A null typed key would throw here; only an exact match can cope with null, so callers
        // pass a key from TypedKey that is not null.
        var inside = keyed
            .Where(c => typedKey!.Contains(c.Key!, StringComparison.Ordinal))
            .Select(c => c.Id)
            .Distinct()
            .ToList();

        // Two or more containing courses return null, as the summary says, rather than picking
        // one.
        return inside.Count == 1 ? inside[0] : null;
    }

    /// <summary>
    /// The initials of a name: the first letter of its first word and of its last,
    /// or of its only word.
    /// </summary>
    public static string Initials(string name)
    {
        // Only spaces separate words here; a tab or other whitespace stays inside a word.
        var words = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        return words.Length switch
        {
            0 => "",
            1 => words[0][..1].ToUpperInvariant(),
            _ => (words[0][..1] + words[^1][..1]).ToUpperInvariant()
        };
    }

    /// <summary>
    /// Singular only for exactly one; zero reads "0 training records use this course".
    /// </summary>
    public static string InUse(int n) => $"{n} {(n == 1 ? "training record uses this course" : "training records use this course")}.";

    /// <summary>
    /// Days print with New Zealand's culture, so month names don't follow the server's culture.
    /// </summary>
    public static string Day(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);

    private static string Join(IReadOnlyList<string> names)
        => names.Count > 2
            ? string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1]
            : string.Join(" and ", names);

    // Version wording at the end of a course's name — an audio module, a Spanish
    // version or a mini module of the same course.
    private static readonly Regex VersionSuffix = new(
        @"\s*[-–—]?\s*(audio module|spanish version|mini module)\s*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    // A title that is nothing but one of the regulator's course codes — two or more
    // letters and three or more numbers, with perhaps one letter after.
    private static readonly Regex BareCode = new(
        "^[A-Za-z]{2,}[0-9]{3,}[A-Za-z]?$", RegexOptions.CultureInvariant);
}
