/*
 * Works out what the drawer's people list and footer show from its shared state: the search text,
 * the ticked ids, attached files, the chosen course and date, and the current mode. Picked()
 * filters the ticks down to people not held back, and TickLine, Status, SaveLabel and CanSave all
 * build on it, together with Plans(), ReadyRows() and Clash. StartCorrecting seeds the _fix fields
 * that CorrectionReady then checks. Renews and Standing decide whether a date renews a completed
 * record instead of clashing with it.
 */
#pragma warning disable 1591

using ValraNix.DocumentStorage;
using Raldalio.Application.DTOs.Training;
using Raldalio.Core.Training;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using System.Text.Json;

namespace EvtaRel.UI.Training;

public partial class TrainingDrawer : ComponentBase, IDisposable
{
    private IEnumerable<TrainingPersonDto> ListedPeople
    {
        get
        {
            // After trimming, an empty search lists everyone; otherwise names are matched
            // case-insensitively as substrings, and the result is sorted by name ignoring case.
            var q = _search.Trim();
            return People.Where(p => q.Length == 0 || p.Name.Contains(q, StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// A tick counts only when HoldingFor says nothing holds the person back. When One is null, the
    /// id must also still be in People, so ticks for people filtered out of the list are dropped.
    /// </summary>
    private List<int> Picked() =>
        _ticked.Where(id => !HoldingFor(id).Holds && (One is not null || People.Any(p => p.UserId == id))).ToList();

    /// <summary>What is holding a person back, or none.</summary>
    private (string Line, bool Holds) HoldingFor(int userId) => TrainingWords.Holding(
        Existing(userId, _courseId), _finished, _ticked.Contains(userId), _files.ContainsKey(userId), Renews(userId, _courseId, _date));

    private string TickLine
    {
        get
        {
            var n = Picked().Count;
            // For example, three picked ids give People(3) followed by " ticked".
            return n > 0 ? $"{TrainingWords.People(n)} ticked" : "Tick everyone it applies to";
        }
    }

    /// <summary>The line beside the save button, or null when there is nothing to say.</summary>
    private string? Status
    {
        get
        {
            // The cases are tried in order and the first matching guard wins. In Attach, a clash
            // outranks files to sort out, which outrank refused files. Attach with no guard true
            // falls through to null.
            switch (_mode)
            {
                case TrainingDrawerMode.Record:
                {
                    var r = _record;
                    // Shown only while a finished record waits for its certificate and no file has
                    // been chosen yet. It reports how many days have passed since the finish.
                    if (r is not null && r.Stage == TrainingStage.AwaitingCertificate && r.FinishedOn is { } taken && _recFile is null)
                        return $"Finished {TrainingWords.Ago(TrainingWords.DaysSince(taken))}";
                    return null;
                }

                case TrainingDrawerMode.Attach when _attach.Count > 0 && Clash(Plans()):
                    return "Two files are for the same person and training";

                case TrainingDrawerMode.Attach when Plans().Any(p => p.Tone == "ask"):
                    return "Files left to sort out stay out of this save";

                case TrainingDrawerMode.Attach when Plans().Any(p => p.Tone == "bad"):
                    return "Refused files stay out of this save";

                // Bulk checks run in priority order: missing clients, an incomplete new course,
                // clashes including MixClash, unsorted files, and otherwise the BulkStatus
                // summary.
                case TrainingDrawerMode.Bulk:
                    if (ClientsOwed)
                        return "Choose the client for each person ticked";
                    if (_oneNew && OneDraft?.Missing is { } blank)
                        return TrainingWords.NewCourseLine(blank);
                    if (_attach.Count > 0 && (Clash(Plans()) || MixClash))
                        return "Two records are for the same person and training";
                    if (Plans().Any(p => p.Tone == "ask"))
                        return "Files left to sort out stay out of this save";
                    return TrainingWords.BulkStatus(Picked().Count, Picked().Count(id => _files.ContainsKey(id)), _finished);
            }

            return null;
        }
    }

    private string SaveLabel
    {
        get
        {
            switch (_mode)
            {
                case TrainingDrawerMode.Record:
                    // Correcting overrides the other labels. An Active record with no file chosen
                    // is being marked finished.
                    return _correcting ? "Save the correction"
                         : _record?.Stage == TrainingStage.Active && _recFile is null ? "Mark finished"
                         : "Save";

                case TrainingDrawerMode.Attach:
                    var n = ReadyRows().Count;
                    // For example, one ready row gives "Save 1 certificate" and three give "Save 3
                    // certificates".
                    return n <= 0 ? "Save" : $"Save {n} {(n == 1 ? "certificate" : "certificates")}";

                default:
                    // Without a single person, ready rows are counted along with the ticks. For
                    // example, 2 ticked and 3 rows give "Save 5 records".
                    if (!One.HasValue)
                    {
                        var rows = ReadyRows().Count;
                        if (rows > 0) return $"Save {Picked().Count + rows} records";
                    }
                    var ticked = Picked().Count;
                    return ticked > 0 ? $"Record for {TrainingWords.People(ticked)}" : "Record";
            }
        }
    }

    private bool CanSave
    {
        get
        {
            switch (_mode)
            {
                case TrainingDrawerMode.Record:
                    if (_correcting && _record is { } rc) return CorrectionReady(rc);
                    var r = _record;
                    // An Active record needs a finish date that is not after Today and not before
                    // the start, when a start is known. Any other stage needs a chosen file.
                    return r is not null && (r.Stage == TrainingStage.Active
                        ? _finDate is { } fd && fd <= Today && (r.StartedOn is not { } st || fd >= st)
                        : _recFile is not null);

                case TrainingDrawerMode.Attach:
                    return ReadyRows().Count > 0 && !Clash(Plans());

                case TrainingDrawerMode.Bulk:
                    // There must be something to save and no clash. Course and date rules apply
                    // only when people are ticked: a new course needs One set and a draft with
                    // nothing Missing, otherwise the chosen course needs a Type. The date must not
                    // be after Today, and every client must be chosen.
                    return Picked().Count + ReadyRows().Count > 0 && !Clash(Plans()) && !MixClash
                        && (Picked().Count == 0 || ((_oneNew ? One.HasValue && OneDraft is { Missing: null } : Course?.Type is not null)
                            && _date is { } bd && bd <= Today && !ClientsOwed));
            }

            return false;
        }
    }

    private void StartCorrecting(TrainingRecordDto r)
    {
        // The _fix fields start as the record's own values, cut to the date, so CorrectionReady
        // sees no change until the user edits one.
        _correcting = true;
        _fixCourseId = r.CourseId;
        _fixStart = r.StartedOn?.Date;
        _fixFinish = r.FinishedOn?.Date;
        _failure = null;
    }

    /// <summary>The courses this record could be moved to, on the same side of the client tick box, the one it is on among them.</summary>
    private List<TrainingPick.Item> FixCourseItems(TrainingRecordDto r)
    {
        // The list keeps to courses whose WithClient matches the record's current course.
        var forClient = CourseOf(r.CourseId)?.WithClient == true;
        return CourseItems.Where(i =>
        {
            if (!int.TryParse(i.Value, out var id))
                return false;
            // The record's own course always stays in the list.
            if (id == r.CourseId)
                return true;
            if (CourseOf(id) is not { } c || c.WithClient != forClient)
                return false;
            // A course with a validity takes a re-sit; one without only when the person has no record of it yet.
            return c.ValidMonths is > 0
                || !Records.Any(x => x.UserId == r.UserId && x.CourseId == id && x.Id != r.Id);
        }).ToList();
    }

    private bool CorrectionReady(TrainingRecordDto r)
    {
        // Only records past Active let a changed finish date count as a change.
        var up = r.Stage != TrainingStage.Active;
        // Ready needs at least one real change and no complaint from CheckCorrection. On an Active
        // record, a changed finish alone is not enough.
        return (_fixCourseId != r.CourseId || _fixStart != r.StartedOn?.Date || (up && _fixFinish != r.FinishedOn?.Date))
            && TrainingRules.CheckCorrection(_fixStart, _fixFinish, up, Today) is null;
    }

    /// <summary>
    /// A client course needs a client chosen for every picked person.
    /// </summary>
    private bool ClientsOwed => Course is { WithClient: true } && Picked().Any(id => !_clients.ContainsKey(id));

    /// <summary>
    /// True when a ready row for an existing course would also record the chosen course for someone
    /// who is ticked.
    /// </summary>
    private bool MixClash => _courseId is { } cid
        && ReadyRows().Any(p => !p.IsNew && p.CourseId == cid && p.Row.UserId is { } who && Picked().Contains(who));

    private bool OffersNewCourse => One.HasValue && Viewer.CanAddCourse;

    private NewCourseDraft? OneDraft => _drafts.GetValueOrDefault("one");

    /// <summary>
    /// Provider names are trimmed, blanks are dropped, and case-insensitive duplicates keep their
    /// first spelling.
    /// </summary>
    private IEnumerable<string> Providers => Courses
        .Select(c => c.Provider.Trim()).Where(p => p.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase)
        .OrderBy(p => p, StringComparer.OrdinalIgnoreCase);

    private static TrainingCourseDto WithType(TrainingCourseDto c, TrainingType type, int? level)
    {
        // Type-dependent fields are reset: Level survives only for Sector. First aid gets
        // ValidMonths, defaulting to 24. WithClient survives only for Online and Workshop. The
        // position ids go into a new list.
        var copy = new TrainingCourseDto
        {
            Id = c.Id,
            Name = c.Name,
            Provider = c.Provider,
            Type = type,
            Level = type == TrainingType.Sector ? level : null,
            ValidMonths = type == TrainingType.FirstAid ? c.ValidMonths ?? 24 : null,
            WithClient = c.WithClient && type is TrainingType.Online or TrainingType.Workshop,
            IsActive = c.IsActive,
            RecordCount = c.RecordCount,
            RequiredForPositionIds = c.RequiredForPositionIds.ToList()
        };
        return copy;
    }

    // The providers already on file, offered as suggestions to those who may add a course.
    private RenderFragment ProviderList() => builder =>
    {
        // Nothing is rendered unless the viewer may add a course. The sequence numbers are fixed
        // per position in the markup, as the builder expects.
        if (Viewer.CanAddCourse)
        {
            builder.OpenElement(0, "datalist");
            builder.AddAttribute(1, "id", "tr-providers");
            foreach (var p in Providers)
            {
                builder.OpenElement(2, "option");
                builder.AddAttribute(3, "value", p);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    };

    /// <summary>
    /// Any type not listed, First aid included, maps to "First aid".
    /// </summary>
    private static string SegWord(TrainingType type) => type switch
    {
        TrainingType.Sector => "Sector",
        TrainingType.Online => "Online",
        TrainingType.Workshop => "Workshop",
        _ => "First aid"
    };

    /// <summary>Whether <paramref name="day"/> renews <paramref name="userId"/>'s completed record of <paramref name="courseId"/>, read against the latest finish of it.</summary>
    private bool Renews(int? userId, int? courseId, DateTime? day)
    {
        // With no day, nothing is renewed.
        if (day is not { } d) return false;
        // A renewal needs a Completed record on file and a known course. It is judged against the
        // latest FinishedOn among that person's completed records of the course.
        return Existing(userId, courseId) is { Stage: TrainingStage.Completed }
            && CourseOf(courseId) is { } c
            && TrainingRules.Renews(c.ValidMonths, Records.Where(r => r.UserId == userId && r.CourseId == courseId && r.Stage == TrainingStage.Completed).Max(r => r.FinishedOn), d);
    }

    /// <summary>The record already on file, or null when the day renews it (<see cref="Renews"/>).</summary>
    private TrainingRecordDto? Standing(int? userId, int? courseId, DateTime? day) =>
        Renews(userId, courseId, day) ? null : Existing(userId, courseId);
}
