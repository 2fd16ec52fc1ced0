using Raldalio.Application.DTOs.Training;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Training;
using Raldalio.Core.Time;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvtaRel.UI.Training;

/// <summary>The wording of Training, once, for the worker area and holder card alike.</summary>
public static class TrainingWords
{
    public static string Stage(TrainingStage stage) => stage switch
    {
        TrainingStage.InProgress => "In progress",
        TrainingStage.CertificateToCome => "Certificate to come",
        _ => "Complete",
    };

    public static string Tone(TrainingStage stage) => stage switch
    {
        TrainingStage.InProgress => "info",
        TrainingStage.CertificateToCome => "warn",
        _ => "good",
    };

    public static string TypeName(TrainingType? type) => type switch
    {
        TrainingType.Sector => "Sector qualification",
        TrainingType.AolaTol => "Online training",
        TrainingType.Workshop => "Workshop",
        TrainingType.FirstAid => "First aid",
        _ => "No type set",
    };

    /// <summary>The group heading, plural for a list and singular for the card level.</summary>
    public static string GroupTitle(TrainingType type, bool card = false) => type switch
    {
        TrainingType.Sector => card ? "Sector qualification" : "Sector qualifications",
        TrainingType.AolaTol => "Online training",
        TrainingType.Workshop => "Workshops",
        _ => "First aid",
    };

    public static string Sub(string? provider, TrainingType? type)
        => string.IsNullOrWhiteSpace(provider) ? TypeName(type) : $"{provider} · {TypeName(type)}";

    /// <summary>Words about the row itself, never the person's stage in it.</summary>
    public static string CourseLine(TrainingCourseDto c) => c.Type switch
    {
        TrainingType.Sector => $"Sector qualification · Level {c.Level ?? 0}",
        TrainingType.FirstAid => $"First aid · valid {Years(c.ValidMonths ?? 24)}",
        TrainingType.AolaTol or TrainingType.Workshop when c.WithClient => $"{TypeName(c.Type)} · done with a client",
        _ => TypeName(c.Type),
    };

    public static string LevelWord(int level)
        => level == 0 ? "Level 0 · does not change pay" : $"Level {level}";

    public static IReadOnlyList<int> Levels => TrainingRules.Levels;

    /// <summary>Of one level, the main course: a health and wellbeing one first, then by name.</summary>
    public static TrainingCourseDto? MainAt(IEnumerable<TrainingCourseDto> courses, int level)
        => courses.Where(c => c.IsActive && c.Type == TrainingType.Sector && c.Level == level)
                  .OrderBy(c => TrainingRules.IsHealthAndWellbeing(c.Name) ? 0 : 1)
                  .ThenBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
                  .FirstOrDefault();

    public static string Years(int months)
        => months % 12 == 0 ? (months == 12 ? "1 year" : $"{months / 12} years") : $"{months} months";

    /// <summary>A row's own name: a sector row with a level reads as that level.</summary>
    public static string RowName(TrainingRecordDto r)
        => r.Type == TrainingType.Sector && r.Level is int level ? $"Level {level}" : r.CourseName;

    public static string Day(DateTime date) => date.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>Days between two dates, never negative.</summary>
    public static int DaysSince(DateTime date, DateTime? today = null)
        => Math.Max(0, ((today ?? NzClock.Today).Date - date.Date).Days);

    public static string Ago(int days) => days switch { 0 => "today", 1 => "1 day ago", _ => $"{days} days ago" };

    public static string CardDate(TrainingStage stage, DateTime? started, DateTime? finished)
        => stage switch
        {
            TrainingStage.InProgress => started is { } s ? "Started " + Day(s) : "Started",
            _ => finished is { } f ? "Finished " + Day(f) : "No date recorded",
        };

    public static string People(int n) => n == 1 ? "1 person" : $"{n} people";

    /// <summary>What is said when only some certificates attach, the worst outcome the page has.
    ///
    /// `other` speaks of them as the other certificates and changes the closing advice.
    ///
    /// One stopped while still uploading is said as "was not attached", with nothing for the
    /// worker to look for.</summary>
    public static string PartlyAttached(int done, int total, string? recordedFor, Exception why, bool other, bool stoppedInUpload = false)
    {
        string kinds = other ? "other certificates" : "certificates";
        // With nothing attached the head is empty, so the sentence opens on the failure itself
        // rather than "0 of the 5".
        string head = done <= 0 ? "" : $"{done} of the {total} {kinds} {(done == 1 ? "was" : "were")} attached. ";

        // A stop while still uploading always reads as not attached, so the worker is never sent
        // to look for a file that cannot be there.
        bool mayHaveLanded = why.MayHaveLanded() && !stoppedInUpload;

        if (recordedFor is not null)
        {
            // One record was saved without its certificate, so the remainder after it were never
            // sent: with total 5 and done 2, the third failed and left is 2.
            int left = total - done - 1;
            return head
                 + $"{recordedFor}'s training was recorded, but its certificate "
                 + (mayHaveLanded ? "may not have been attached" : "was not attached")
                 + $": {why.ToClause()}"
                 + (mayHaveLanded ? $" Look at the record{why.LookWhen()} before attaching it again." : " Attach it from the record.")
                 + " Take that row off the list before you save again, or the training is recorded a second time."
                 + (left > 0 ? " The other " + (left == 1 ? "one was" : $"{left} were") + " not sent." : "");
        }

        // Here nothing was recorded without its file, so every one not done counts as missed:
        // total 4, done 1 gives 3.
        int missed = total - done;
        if (mayHaveLanded)
            return head
                 + (missed == 1 ? "The other one" : $"The other {missed}")
                 + " may not have been attached: " + why.ToClause()
                 + $" Look at the records{why.LookWhen()} before {(other ? "trying" : "saving")} {(missed == 1 ? "it" : "them")} again.";

        return head + (missed == 1 ? "The other one was" : $"The other {missed} were") + " not attached: " + why.ToClause()
             + (other ? " Try those again." : " Saving again sends only the ones still listed.");
    }

    /// <summary>The count of people as a shortcut into People, never the worker's page.</summary>
    public static string CountTitle(int n, TrainingStage stage)
        => stage switch
        {
            not TrainingStage.Complete => $"Open the {People(n)} who {(n == 1 ? "is" : "are")} doing it now in People › Training",
            _ => $"Open the {People(n)} who {(n == 1 ? "has" : "have")} completed it in People › Training",
        };

    public static string Records(int n) => n == 1 ? "1 training record" : $"{n} training records";

    /// <summary>One person's record reduced to four honest spots.</summary>
    public static PersonSummary Summarise(IEnumerable<TrainingRecordDto> records, DateTime? today = null)
    {
        var now = (today ?? NzClock.Today).Date;
        var mine = records.ToList();

        List<TrainingRecordDto> Of(TrainingType t) => mine.Where(r => r.Type == t).ToList();

        var sector = SectorCell(Of(TrainingType.Sector), out int level, out bool hasLevel);
        var aid = AidCell(Of(TrainingType.FirstAid), now);

        return new PersonSummary(level, hasLevel, sector, CountCell(Of(TrainingType.AolaTol)), CountCell(Of(TrainingType.Workshop)), aid.Cell, aid.State);
    }

    /// <summary>Complete outranks a higher one still in hand; only when there is none to hold does
    /// an in-progress or "certificate to come" stand in for it.</summary>
    static Cell SectorCell(List<TrainingRecordDto> sec, out int level, out bool hasLevel)
    {
        // Complete outranks in-progress: a held Level 3 wins over an in-progress Level 4, which
        // only rides along on the line beneath.
        var held = sec.Where(r => r.Stage == TrainingStage.Complete).OrderByDescending(r => r.Level ?? 0).FirstOrDefault();
        // An open record only counts when it sits above the held level; an open Level 2 under a
        // complete Level 3 is ignored.
        var next = sec.Where(r => r.Stage != TrainingStage.Complete && (held is null || (r.Level ?? 0) > (held.Level ?? 0)))
                      .OrderByDescending(r => r.Level ?? 0).FirstOrDefault();

        level = held is null ? 0 : held.Level ?? 0;
        hasLevel = held is not null;

        if (held is not null)
        {
            string since = held.FinishedOn is { } f0 ? Day(f0) : "No date recorded";
            if (next is not null) since += $" · Level {next.Level ?? 0} {(next.Stage == TrainingStage.InProgress ? "in progress" : "certificate to come")}";
            // The sort key ranks by level first and stage second: Level 3 complete is 33, Level 3
            // certificate to come is 32, Level 3 in progress is 31, so any higher level outranks
            // any lower one.
            return new($"Level {held.Level ?? 0} · Complete", "good", since, (held.Level ?? 0) * 10 + 3);
        }
        if (next is null) return new("None", "none", "", 0);

        return next.Stage == TrainingStage.InProgress
            ? new($"Level {next.Level ?? 0} · In progress", "info", next.StartedOn is { } s ? "Since " + Day(s) : "", (next.Level ?? 0) * 10 + 1)
            : new($"Level {next.Level ?? 0} · Certificate to come", "warn", next.FinishedOn is { } f ? "Finished " + Day(f) : "", (next.Level ?? 0) * 10 + 2);
    }

    /// <summary>How many are completed, with those in progress or with a certificate to come
    /// said beside it.</summary>
    static Cell CountCell(List<TrainingRecordDto> rs)
    {
        int done = rs.Count(r => r.Stage == TrainingStage.Complete);
        int open = rs.Count(r => r.Stage == TrainingStage.InProgress);
        int due = rs.Count(r => r.Stage == TrainingStage.CertificateToCome);
        string line = string.Join(" · ", new[] { open > 0 ? $"{open} in progress" : "", due > 0 ? $"{due} certificate to come" : "" }.Where(x => x.Length > 0));
        // The sort key weighs completed above open above due: 2 completed, 1 in progress and 3 to
        // come gives 213. It assumes each count stays under 10 for the order to hold.
        return new(done > 0 ? $"{done} completed" : "None completed", done > 0 ? "good" : "none", line, done * 100 + open * 10 + due);
    }

    /// <summary>Of several first aid runs only the newest counts; an older or missing one steps
    /// aside rather than reading as worse.</summary>
    static (Cell Cell, AidState State) AidCell(List<TrainingRecordDto> fa, DateTime today)
    {
        // Records with neither date sort last, as if from the earliest possible day.
        var newest = fa.OrderByDescending(r => r.FinishedOn ?? r.StartedOn ?? DateTime.MinValue).ToList();
        var current = newest.FirstOrDefault(r => r.Stage == TrainingStage.Complete);
        var waiting = newest.FirstOrDefault(r => r.Stage != TrainingStage.Complete);

        if (current is not null)
        {
            // A newer certificate-to-come run stands ahead of an older complete one, since the
            // complete run is about to be replaced; an older waiting one steps aside.
            if (waiting is not null && waiting.Stage == TrainingStage.CertificateToCome
                && waiting.FinishedOn is { } waitedAt && waitedAt > (current.FinishedOn ?? DateTime.MinValue))
                return (new("Certificate to come", "warn", "Finished " + Day(waitedAt), 3000), AidState.CertificateToCome);

            if (current.ExpiresOn is not { } expiry)
                return (new("Complete", "good", current.FinishedOn is { } f ? "Finished " + Day(f) : "", 9000), AidState.Current);

            // Days to expiry counted from today's date: an expiry tomorrow gives 1, today gives 0
            // and still reads as expiring rather than expired.
            int left = (int)(expiry.Date - today).TotalDays;
            if (left < 0) return (new("Expired", "bad", "Expired " + Day(expiry), 0), AidState.Expired);
            // Sort keys keep first aid states in order: expired 0, not done 1000, in progress
            // 1500, expiring 2000 plus days left, certificate to come 3000, current 5000 plus days
            // left, complete with no expiry 9000. Expiring tops out at 2090, below 3000, because
            // ExpiringDays is 90.
            if (left <= ExpiringDays) return (new("Expires in " + Days(left), "warn", "Expires " + Day(expiry), 2000 + left), AidState.Expiring);
            return (new("Current", "good", "Expires " + Day(expiry), 5000 + left), AidState.Current);
        }
        if (waiting is not null)
            return waiting.Stage == TrainingStage.InProgress
                ? (new("In progress", "info", waiting.StartedOn is { } s ? "Since " + Day(s) : "", 1500), AidState.InProgress)
                : (new("Certificate to come", "warn", waiting.FinishedOn is { } f ? "Finished " + Day(f) : "", 3000), AidState.CertificateToCome);

        return (new("Not done", "bad", "", 1000), AidState.NotDone);
    }

    static string Days(int n) => n == 1 ? "1 day" : $"{n} days";

    /// <summary>Each row reads as it is on its own page; expiry is shown only on a completed first
    /// aid; the newest first aid on file gets the claim and the rest step aside.</summary>
    public static RowStatus Status(TrainingRecordDto r, TrainingRecordDto? newestAid, DateTime? today = null)
    {
        var provider = string.IsNullOrWhiteSpace(r.Provider) ? "" : r.Provider + " · ";
        // Only a completed first aid run carries expiry wording; every other row reads from its
        // stage alone.
        if (r.Stage != TrainingStage.Complete || r.Type != TrainingType.FirstAid)
            return new(Stage(r.Stage), Tone(r.Stage), provider + CardDate(r.Stage, r.StartedOn, r.FinishedOn));

        string line = CardDate(r.Stage, r.StartedOn, r.FinishedOn);
        // Matched by reference, so newestAid must be the very object from the same list, as
        // NewestAid returns; a copy of it would read as Replaced.
        if (r.ExpiresOn is not { } expiry)
            return new(ReferenceEquals(r, newestAid) ? "Complete" : "Replaced", ReferenceEquals(r, newestAid) ? "good" : "muted", provider + line);

        int left = (expiry.Date - (today ?? NzClock.Today).Date).Days;
        line += " · " + (left < 0 ? "expired" : "expires") + " " + Day(expiry);

        // An older run reads Replaced even when it has expired, so only the newest can look bad.
        if (!ReferenceEquals(r, newestAid)) return new("Replaced", "muted", provider + line);
        if (left < 0) return new("Expired", "bad", provider + line);
        return left <= ExpiringDays ? new("Expires in " + Days(left), "warn", provider + line)
                                    : new("Current", "good", provider + line);
    }

    public static List<TrainingRecordDto> InGroup(IEnumerable<TrainingRecordDto> records, TrainingType type)
    {
        var inType = records.Where(r => r.Type == type);
        // Sector rows list by level first, so the highest qualification leads even when a lower
        // one was finished later.
        return type == TrainingType.Sector
            ? inType.OrderByDescending(r => r.Level ?? 0).ThenByDescending(r => r.FinishedOn ?? r.StartedOn ?? DateTime.MinValue).ToList()
            : inType.OrderByDescending(r => r.FinishedOn ?? r.StartedOn ?? DateTime.MinValue).ToList();
    }

    public static TrainingRecordDto? NewestAid(IEnumerable<TrainingRecordDto> records)
        => records.Where(r => r.Type == TrainingType.FirstAid && r.Stage == TrainingStage.Complete)
                  .OrderByDescending(r => r.FinishedOn ?? DateTime.MinValue).FirstOrDefault();

    /// <summary>The main course of the lowest offered level above the person's top sector record,
    /// with that record; none while the top one is still in progress.</summary>
    public static (TrainingCourseDto Course, TrainingRecordDto Record)? NextLevel(
        IEnumerable<TrainingRecordDto> records, IEnumerable<TrainingCourseDto> courses)
    {
        var top = records.Where(r => r.Type == TrainingType.Sector).OrderByDescending(r => r.Level ?? 0).FirstOrDefault();
        // While the top sector record is still in progress no next level is offered.
        if (top is null || top.Stage == TrainingStage.InProgress) return null;

        var list = courses.ToList();
        var offered = list.Where(c => c.IsActive && c.Type == TrainingType.Sector && (c.Level ?? 0) > (top.Level ?? 0))
                          .Select(c => c.Level).Min();
        // A level may be offered yet have no main course when its only course is inactive; then
        // nothing is offered.
        return offered is int level && MainAt(list, level) is { } course ? (course, top) : null;
    }

    /// <summary>Every level as one step, its state worn as a word. A level held reads what the
    /// person did; the waiting ones say where to start.</summary>
    public static List<LadderStep> Ladder(IEnumerable<TrainingRecordDto> records, IEnumerable<TrainingCourseDto> courses, bool canRecord)
    {
        // Level 0 stays off the ladder; LadderBase speaks of it above the steps instead.
        var sector = records.Where(r => r.Type == TrainingType.Sector && (r.Level ?? 0) > 0).ToList();
        var list = courses.ToList();
        var offered = list.Where(c => c.IsActive && c.Type == TrainingType.Sector && (c.Level ?? 0) > 0)
                          .Select(c => c.Level!.Value).Distinct().ToDictionary(l => l, l => MainAt(list, l)!);

        // Levels held but no longer offered still show, so past qualifications keep their step.
        var shown = offered.Keys.Concat(sector.Select(r => r.Level!.Value)).Distinct().Order().ToList();
        int top = sector.Count == 0 ? 0 : sector.Max(r => r.Level!.Value);
        var current = top > 0 ? RecordAt(sector, top) : null;
        // Only the first level above the top one is offered to record, and none while the top one
        // is in progress.
        int? next = current is not null && current.Stage == TrainingStage.InProgress
            ? null
            : shown.Where(l => l > top).Cast<int?>().FirstOrDefault();

        return shown.Select(level =>
        {
            var held = RecordAt(sector, level);
            if (held is not null)
            {
                var written = MainAt(list, level);
                // A held record on a course other than the level's main one also names its course,
                // so it is not mistaken for the main one.
                bool reworded = written is null || held.CourseId != written.Id;
                string due = CardDate(held.Stage, held.StartedOn, held.FinishedOn);
                return new LadderStep(level, held.Stage == TrainingStage.Complete ? "done" : held.Stage == TrainingStage.InProgress ? "progress" : "waiting",
                    Stage(held.Stage), reworded ? held.CourseName + " · " + due : due, held, null);
            }

            var course = MainAt(list, level);
            // A gap below the top level reads Not recorded rather than Not started, since the
            // person has gone past it.
            return new LadderStep(level, "later", level < top ? "Not recorded" : "Not started", course?.Provider ?? "",
                null, canRecord && level == next ? course : null);
        }).ToList();
    }

    /// <summary>The newest record at a level, by when it started or else finished.</summary>
    static TrainingRecordDto? RecordAt(List<TrainingRecordDto> sector, int level)
        => sector.Where(r => r.Level == level)
                 .OrderByDescending(r => r.StartedOn ?? r.FinishedOn ?? DateTime.MinValue).FirstOrDefault();

    /// <summary>The line above the steps while only level 0 is on file; null once a level is held.</summary>
    public static string? LadderBase(IEnumerable<TrainingRecordDto> records)
    {
        var sector = records.Where(r => r.Type == TrainingType.Sector).ToList();
        // Once any level above 0 is on file the ladder's steps carry it and this line gives way.
        if (sector.Any(r => (r.Level ?? 0) > 0)) return null;

        var lowest = sector.Where(r => r.Level == 0).OrderByDescending(r => r.StartedOn ?? r.FinishedOn ?? DateTime.MinValue).FirstOrDefault();
        if (lowest is null) return "Level 0 · no qualification recorded";
        string date = lowest.Stage == TrainingStage.InProgress
            ? (lowest.StartedOn is { } s ? ", started " + Day(s) : "")
            : (lowest.FinishedOn is { } f ? ", " + Day(f) : "");
        return $"Level 0 · {lowest.CourseName} · {Stage(lowest.Stage)}{date}";
    }

    /// <summary>The level-0 record behind the line above the steps.</summary>
    public static TrainingRecordDto? LadderBaseRecord(IEnumerable<TrainingRecordDto> records)
    {
        var sector = records.Where(r => r.Type == TrainingType.Sector).ToList();
        // Kept in step with LadderBase so the line and the record behind it always agree.
        if (sector.Any(r => (r.Level ?? 0) > 0)) return null;
        return sector.Where(r => r.Level == 0)
                     .OrderByDescending(r => r.StartedOn ?? r.FinishedOn ?? DateTime.MinValue).FirstOrDefault();
    }

    /// <summary>What the expiry column reads for a record.</summary>
    public static string ExpiresCell(TrainingRecordDto r)
        => r.ExpiresOn is { } e ? Day(e) : r.Type == TrainingType.FirstAid ? "Not recorded" : "Does not expire";

    /// <summary>For sector, the main course at the lowest level above 0; otherwise the first by
    /// level and name.</summary>
    public static TrainingCourseDto? FirstOf(TrainingType type, IEnumerable<TrainingCourseDto> courses)
    {
        var offered = courses.Where(c => c.IsActive && c.Type == type).ToList();
        // Level 0 is skipped so a new sector entry starts at the first level that changes pay.
        if (type == TrainingType.Sector && offered.Where(c => (c.Level ?? 0) > 0).Select(c => c.Level).Min() is int level)
            return MainAt(offered, level);

        return offered.OrderBy(c => c.Level ?? 0).ThenBy(c => c.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
    }

    /// <summary>How a record already on file reads beside the entry being made, and whether it
    /// is marked.</summary>
    public static (string Word, bool Target) Holding(TrainingRecordDto? existing, bool finished, bool ticked, bool fileAttached, bool renews = false)
    {
        if (existing is null) return ("", false);
        return existing.Stage switch
        {
            TrainingStage.CertificateToCome when ticked && fileAttached => ("Certificate to come, now attached", !finished),
            TrainingStage.CertificateToCome => ($"Finished {(existing.FinishedOn is { } d ? Day(d) : "earlier")} · certificate to come", !finished),
            TrainingStage.Complete when finished && renews => ("Renews the one finished " + (existing.FinishedOn is { } f ? Day(f) : "earlier"), false),
            TrainingStage.Complete => ("Complete " + (existing.FinishedOn is { } c ? Day(c) : ""), true),
            _ when !finished => ("In progress since " + (existing.StartedOn is { } s ? Day(s) : "earlier"), true),
            _ => (ticked ? "Moves to finished" : "In progress", false),
        };
    }

    /// <summary>The bulk page's saying of one take's certificates, from the two counts.</summary>
    public static string BulkStatus(int ticked, int withFile, bool finished)
    {
        // Nothing is said until the take is finished and someone is ticked.
        if (ticked == 0 || !finished) return "";
        if (withFile == ticked) return $"All {ticked} complete";

        return withFile > 0 ? $"{withFile} complete · {ticked - withFile} certificate to come"
                            : "Certificates can be attached when they come in";
    }

    /// <summary>How a certificate will be taken, said before the save rather than read back
    /// after it.</summary>
    public static AttachState Attach(int? userId, TrainingCourseDto? course, TrainingRecordDto? existing,
        DateTime? finished = null, AttachRead? read = null, int? heldLevel = null)
    {
        // A missing read behaves as one where nothing was flagged.
        read ??= new AttachRead();

        // A file that is not a certificate, or a course that is not ours, is not worth a question
        // about who it belongs to.
        if (read.NotCertificate) return AttachState.NotCertificate;
        // The checks run in order: refusals and questions about the file come before asking whose
        // it is, so the worker is not asked to pick a person for a file that cannot be saved.
        if (read.AskMean) return AttachState.DidYouMean;
        if (!read.NewCourse && course is null && read.NotOnList) return AttachState.NotOnList;
        if (!read.NewCourse && course is not null && course.Type == null)
            return read.CanChooseType ? AttachState.TypeToChoose : AttachState.NoTypeSet;
        // A new course can only be added once its owner is known, so the person is asked for
        // first.
        if (userId is null) return AttachState.WhoseIsIt;

        if (read.NewCourse)
            return read.NewMissing is null ? (finished is not null ? AttachState.NewCourseAdds : AttachState.NoDate) : AttachState.NewCourseToSort;

        if (course is null) return AttachState.WhichTraining;
        // A certificate goes onto an existing record only when that record has none and the file
        // is not just the first part; otherwise the record is left alone.
        if (existing is not null) return existing.CertificateId is null && !read.PartOnly ? Matched(existing) : AttachState.AlreadyOnFile;
        if (finished is null) return AttachState.NoDate;
        if (read.PartOnly) return AttachState.PartOnly;

        // The level comparison needs both a held level and a course level; without either the file
        // is simply a new record.
        return course.Type == TrainingType.Sector && heldLevel is { } held && course.Level is { } level
            ? level > held ? AttachState.RaisesLevel : level < held ? AttachState.LowerThanHeld : AttachState.NewRecord
            : AttachState.NewRecord;

        AttachState Matched(TrainingRecordDto r) => r.Stage == TrainingStage.InProgress ? AttachState.FinishesRecord : AttachState.Matched;
    }

    /// <summary>The saying of one state, kept apart from the wording of the row itself so the
    /// person row, the bulk page and a test can all read the same truth.</summary>
    public static string AttachWord(AttachState state) => state switch
    {
        AttachState.WhoseIsIt => "Whose is it?",
        AttachState.WhichTraining => "Which training?",
        AttachState.NoDate => "No date on it",
        AttachState.NotCertificate => "Not a certificate",
        AttachState.NotOnList => "Not on the course list",
        AttachState.NoTypeSet => "No type set",
        AttachState.NewRecord => "New record",
        AttachState.RaisesLevel => "Raises the level",
        AttachState.LowerThanHeld => "Lower than held",
        AttachState.PartOnly => "Online part only",
        AttachState.AlreadyOnFile => "Already on file",
        AttachState.FinishesRecord => "Finishes the record",
        AttachState.DidYouMean => "Did you mean?",
        AttachState.NewCourseToSort or AttachState.NewCourseAdds => "New course",
        AttachState.TypeToChoose => "No type set",
        _ => "Matched",
    };

    /// <summary>The line behind a state: what the save will do with this file.</summary>
    public static string AttachLine(AttachState state, TrainingRecordDto? existing,
        string? course = null, int? heldLevel = null, int? level = null, DateTime? finished = null, string? notCertificateWhat = null) => state switch
    {
        AttachState.WhoseIsIt => "Choose the person",
        AttachState.WhichTraining => "Choose the training",
        AttachState.NoDate => "Enter the date it was finished",
        AttachState.NotCertificate => (notCertificateWhat ?? "It is not a training certificate") + ". Nothing is saved from it.",
        AttachState.NotOnList => "Ask an administrator to add it under Training courses in Reference data, then drop the file again.",
        AttachState.NoTypeSet => course + " has no type. Ask an administrator to set one under Training courses in Reference data, then drop the file again.",
        AttachState.NewRecord => "Adds it, complete",
        AttachState.RaisesLevel => $"Level {heldLevel} to Level {level}",
        AttachState.LowerThanHeld => $"Level {heldLevel} held. Goes in as a past qualification.",
        AttachState.PartOnly => finished is { } at ? "Goes in as In progress from " + Day(at) : "Goes in as In progress",
        AttachState.AlreadyOnFile => "Left as it is",
        AttachState.FinishesRecord => "In progress since " + (existing?.StartedOn is { } at ? Day(at) : "earlier") + ", becomes complete",
        AttachState.DidYouMean => "Choose the course, or make it a new one",
        AttachState.NewCourseAdds when heldLevel is { } held && level is { } level2 && level2 > held => $"Adds the course · Level {held} to Level {level2}",
        AttachState.NewCourseAdds => "Adds the course and this record, complete",
        AttachState.TypeToChoose => course + " has no type. Choose one above; it is saved on the course.",
        _ => "Certificate to come since " + (existing?.FinishedOn is { } at2 ? Day(at2) : "earlier"),
    };

    /// <summary>What must be supplied before a course that matches nothing on the list can be
    /// added, said with the file that needs it.</summary>
    public static string NewCourseLine(string missing, string? onFile = null)
    {
        string body = missing switch
        {
            "name" => "Name the course",
            "type" => "Choose its type",
            _ => "Choose the level it counts as",
        };
        return onFile is null ? body : body + " on " + onFile;
    }

    /// <summary>A file naming the same new course as an earlier one. An empty name reads
    /// "Not named yet".</summary>
    public static string SharedLine(string name, string firstFile)
        => $"{(string.IsNullOrWhiteSpace(name) ? "Not named yet" : name.Trim())} · the same course as {firstFile}. Its details are set there.";

    /// <summary>The key that lets files naming the same new course share one: the file when it
    /// carries a code, else the folded title, else the file.</summary>
    public static string NewCourseKey(string title, bool code, string fileName)
    {
        // A file with a code never shares with another, since the key is the file itself.
        if (code) return "code:" + fileName;
        string? folded = TrainingRules.Fold(title);
        // A title that folds to nothing falls back on the file, so blank titles do not all share
        // one course.
        return folded is null ? "file:" + fileName : folded;
    }

    /// <summary>How many courses an import adds to the list, said beside its Add button; nothing
    /// at none.</summary>
    public static string NewCoursesTally(int n) => n switch { 0 => "", 1 => " · 1 new course", _ => $" · {n} new courses" };

    /// <summary>
    /// Only these states can be saved as they stand; the ask states wait on a choice and the
    /// refused ones never save.
    /// </summary>
    public static bool AttachReady(AttachState state) => state is
        AttachState.NewRecord or AttachState.RaisesLevel or AttachState.LowerThanHeld
        or AttachState.PartOnly or AttachState.FinishesRecord or AttachState.Matched
        or AttachState.NewCourseAdds;

    public static bool AttachRefused(AttachState state) => state is
        AttachState.NotCertificate or AttachState.NotOnList or AttachState.NoTypeSet;

    /// <summary>How the line reads: "ask" waits on a choice, "bad" can never be saved, and the
    /// quiet one is a file already on the record and so left alone.</summary>
    public static string AttachTone(AttachState state) => state switch
    {
        AttachState.WhoseIsIt or AttachState.WhichTraining or AttachState.NoDate or AttachState.DidYouMean
            or AttachState.NewCourseToSort or AttachState.TypeToChoose => "ask",
        AttachState.NotCertificate or AttachState.NotOnList or AttachState.NoTypeSet => "bad",
        AttachState.AlreadyOnFile => "",
        _ => "ok",
    };

    /// <summary>The level the person holds, for reading a new file against.</summary>
    public static int? HeldLevel(IEnumerable<TrainingRecordDto> records)
        => records.Where(r => r.Type == TrainingType.Sector
                           && (r.Stage == TrainingStage.Complete || r.Stage == TrainingStage.InProgress))
                  .Max(r => (int?)r.Level);

    /// <summary>Whose a file is when its name carries one known person's surname with their first
    /// name or initial, and no one else's.</summary>
    public static int? PersonFromFileName(string fileName, IEnumerable<(int Id, string Name)> owed)
    {
        var stem = System.IO.Path.GetFileNameWithoutExtension(fileName).ToLowerInvariant();
        // Split on anything but letters and digits, so "smith_j-cert" gives smith, j and cert.
        var words = System.Text.RegularExpressions.Regex.Split(stem, "[^a-z0-9]+")
                        .Where(w => w.Length > 0).ToHashSet();

        var hits = owed
            .Where(p =>
            {
                var parts = p.Name.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Needs at least two name parts: the last as surname and the first, or its
                // initial, as given name. Middle names are not used.
                return parts.Length >= 2 && words.Contains(parts[^1]) && (words.Contains(parts[0]) || words.Contains(parts[0][..1]));
            })
            .Select(p => p.Id).Distinct().ToList();

        // Two or more people matching means the file is not given to anyone.
        return hits.Count == 1 ? hits[0] : null;
    }

    /// <summary>Days before expiry at which a first aid certificate reads as expiring.</summary>
    public const int ExpiringDays = 90;

    public static readonly TrainingType[] Types = { TrainingType.Sector, TrainingType.AolaTol, TrainingType.Workshop, TrainingType.FirstAid };

    /// <summary>One person's record reduced to four honest spots.</summary>
    public sealed record PersonSummary(int Level, bool HasLevel, Cell Sector, Cell Online, Cell Workshop, Cell FirstAid, AidState Aid);

    /// <summary>A record's state word, its tone and the line beneath it.</summary>
    public sealed record RowStatus(string Word, string Tone, string Line);

    public sealed record LadderStep(int Level, string State, string Word, string Line, TrainingRecordDto? Record, TrainingCourseDto? Offer);

    /// <summary>What a reader made of a certificate file. `NotCertificate` refuses it outright;
    /// `NotOnList` is a course the list does not hold; `PartOnly` is the first part of a course in
    /// two halves, so it goes in as In progress; `AskMean` waits on a choice of course;
    /// `NewCourse` makes a new course from the file, with `NewMissing` naming what it still
    /// lacks; `CanChooseType` lets a course with no type have one chosen here.</summary>
    public sealed record AttachRead(bool NotCertificate = false, bool NotOnList = false, bool PartOnly = false, bool AskMean = false, bool NewCourse = false, string? NewMissing = null, bool CanChooseType = false);

    /// <summary>What a new file will do to a record it is about to attach to.</summary>
    public enum AttachState { WhoseIsIt, WhichTraining, NoDate, NotCertificate, NotOnList, NoTypeSet, NewRecord, RaisesLevel, LowerThanHeld, PartOnly, AlreadyOnFile, FinishesRecord, Matched, DidYouMean, NewCourseToSort, NewCourseAdds, TypeToChoose }

    /// <summary>Where a person's first aid stands.</summary>
    public enum AidState { Expired, Expiring, Current, CertificateToCome, InProgress, NotDone }

    /// <summary>What a course's learners need to go on together: nothing, a new course (A), another trainer (B), or both.</summary>
    public enum Togetherness { None, A, B, AB }

    /// <summary>Where a placed person starts on the ladder: the level they are placed at, up to the full level.</summary>
    public sealed record Cue(int? Level);

    /// <summary>The cue of a placed person; no level when they are not placed.</summary>
    public static Cue CueAt(TrainingPersonDto person, IEnumerable<TrainingCourseDto> firstAid, int fullLevel) =>
        new(person.Level is { } level ? Math.Min(level, fullLevel) : null);

    /// <summary>
    /// Sort orders cells by how well the person stands, higher being better.
    /// </summary>
    public sealed record Cell(string Word, string Tone, string Line, int Sort);
}
