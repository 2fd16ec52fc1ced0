/*
 * Turns what the office filled in on the drawer into API calls, each returning the sentence shown
 * when it is done. SavePeopleAsync records one course for the picked people, with an optional new
 * course, then uploads and attaches the pending file of each finished person. SaveRecordAsync
 * corrects, completes or finishes the single open record. SaveAttachAsync first edits each course
 * given a type, then runs every ready attach row, so a new course is created by its owner row and
 * reused by the others. Every API result passes through Check before the next step, and state such
 * as _saving and _failure is shared with the drawer's other partials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Training;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Training;

/// <summary>
/// Where the office does the training work. Two shapes over the same endpoints:
///
///  • Attach certificates (no record given) — every file reads as one certificate; the
///    office settles anything that didn't read, and a course that isn't there can be
///    added — Save files them all.
///  • Record (a record given) — save it, or go on to attach the certificate.
/// </summary>
public partial class TrainingDrawer : ComponentBase, IDisposable
{
    [Inject]
    IJSRuntime Js { get; set; } = default!;

    [Inject]
    EditorRegistry Editors { get; set; } = default!;

    [Inject]
    IFileOpener Files { get; set; } = default!;

    [Inject]
    IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The record being saved or completed; blank to put certificates on existing records.</summary>
    [Parameter]
    public IReadOnlyList<TrainingRecordDto> Records { get; set; } = Array.Empty<TrainingRecordDto>();

    [Parameter]
    public IReadOnlyList<TrainingCourseDto> Courses { get; set; } = Array.Empty<TrainingCourseDto>();

    [Parameter]
    public IReadOnlyList<TrainingPersonDto> People { get; set; } = Array.Empty<TrainingPersonDto>();

    [Parameter]
    public IReadOnlyList<TrainingClientDto> Clients { get; set; } = Array.Empty<TrainingClientDto>();

    [Parameter]
    public TrainingViewerDto Viewer { get; set; } = new();

    /// <summary>
    /// Sent as Finished and also gates the certificate step in SavePeopleAsync; when false, no
    /// pending file is uploaded.
    /// </summary>
    bool _finished = true;

    string _search = string.Empty;
    readonly HashSet<int> _ticked = new();
    /// <summary>
    /// Pending certificate files keyed by user id; SavePeopleAsync looks each returned record's
    /// UserId up here, so people without a file are skipped.
    /// </summary>
    readonly Dictionary<int, PendingFile> _files = new();

    // One row per certificate file being attached.
    readonly List<AttachRow> _attach = new();

    readonly Dictionary<string, NewCourseDraft> _drafts = new();
    readonly Dictionary<int, TypeChoice> _typeChoices = new();
    /// <summary>
    /// Chosen client per user id; only picked people with an entry are sent, and only when the
    /// course has WithClient.
    /// </summary>
    readonly Dictionary<int, int> _clients = new();

    List<TrainingPick.Item> _personItems = new List<TrainingPick.Item>();
    List<TrainingPick.Item> _courseItems = new List<TrainingPick.Item>();
    List<TrainingPick.Item> _clientItems = new List<TrainingPick.Item>();

    /// <summary>
    /// A fixed pick item with the key "new", standing for a course that does not exist yet.
    /// </summary>
    static readonly TrainingPick.Item NewCourseItem = new(
        "new", "New course…", "Adds it to Training courses when you save");

    /// <summary>
    /// Built once for all drawers; each option's value is the enum name of the training type.
    /// </summary>
    static readonly IReadOnlyList<DsSegment.Option> TypeOptions = TrainingWords.Types
        .Select(t => new DsSegment.Option(t.ToString(), SegWord(t))).ToList();

    async Task<string> SavePeopleAsync()
    {
        var people = Picked();
        // The draft is used only in the one-new-course case; then CourseId goes as 0 and NewCourse
        // carries the draft, otherwise _courseId must hold a value.
        var course = _oneNew ? OneDraft : null;

        var result = await Api.RecordTrainingAsync(new RecordTrainingRequest
        {
            CourseId = course is null ? _courseId!.Value : 0,
            NewCourse = course?.ToRequest(),
            Finished = _finished,
            Date = _date!.Value,
            UserIds = people,
            ClientIds = Course is { WithClient: true }
                ? people.Where(_clients.ContainsKey).ToDictionary(id => id, id => _clients[id])
                : new Dictionary<int, int>(),
        });
        Check(result);

        var attached = 0;
        List<string> missed = new();
        var unsure = false;
        var later = false;
        // Records come back before any upload, so each certificate is attached to the record id
        // the server just created.
        if (_finished)
        {
            foreach (var rec in result.Records)
            {
                if (!_files.TryGetValue(rec.UserId, out var file))
                    continue;
                Guid doc;
                try
                {
                    doc = await UploadAsync(rec.UserId, file);
                }
                catch (Exception ex)
                {
                    // An InvalidOperationException message is shown as it stands; any other
                    // exception is reduced to a clause, and the loop moves on to the next person.
                    missed.Add(ex is InvalidOperationException io ? io.Message : ex.ToClause());
                    continue;
                }

                try
                {
                    using var retry = Continuation.Begin();
                    Check(await Api.AttachTrainingCertificateAsync(rec.RecordId,
                        new AttachTrainingCertificateRequest { DocumentId = doc }));
                    attached++;
                }
                catch (Exception ex)
                {
                    missed.Add(ex is InvalidOperationException io ? io.Message : ex.ToClause());
                    // Any connectivity failure of unknown kind makes the whole summary say the
                    // certificates may not have been added; one that may still land adds the
                    // advice to wait a few minutes.
                    unsure |= ex is ConnectivityException { Kind: ConnectivityKind.Unknown };
                    later |= ex is ConnectivityException { MayStillLand: true };
                }
            }
        }

        // Falls back from the trimmed draft name to the selected course name, then to the word
        // "Training".
        var name = course?.Name.Trim() ?? Course?.Name ?? "Training";
        // With three people, two attached and one plain failure, this reads "… recorded for …, 2
        // with the certificate. A certificate was not added: <message> Attach it from the record."
        // Counts use every miss while the messages are deduplicated.
        return $"{name} recorded for {TrainingWords.People(people.Count)}"
             + (attached > 0 ? $", {attached} with the certificate." : ".")
             + (missed.Count > 0
                 ? (unsure
                     ? $" {(missed.Count == 1 ? "A certificate" : $"{missed.Count} certificates")} may not "
                       + $"have been added: {string.Join(" ", missed.Distinct())} Look at the record"
                       + $"{(later ? " in a few minutes" : "")} before attaching "
                       + $"{(missed.Count == 1 ? "it" : "them")} again."
                     : $" {(missed.Count == 1 ? "A certificate was" : $"{missed.Count} certificates were")} not "
                       + $"added: {string.Join(" ", missed.Distinct())} Attach "
                       + $"{(missed.Count == 1 ? "it" : "them")} from the record.")
                 : string.Empty)
             + (course is not null ? $" {name} is on the course list now." : string.Empty);
    }

    async Task<string> SaveRecordAsync()
    {
        var r = _record!;

        if (_correcting)
        {
            // A record still at the Expected stage keeps no finish date, so FinishedOn is sent as
            // null for it.
            Check(await Api.CorrectTrainingRecordAsync(r.Id, new CorrectTrainingRequest
            {
                CourseId = _fixCourseId,
                StartedOn = _fixStart,
                FinishedOn = r.Stage is TrainingStage.Expected ? null : _fixFinish,
            }));
            return (CourseOf(_fixCourseId)?.Name ?? r.CourseName) + " for " + r.PersonName + " is corrected.";
        }

        // With a file, the upload comes first so its document id can be attached; an Expected
        // record is finished at _finDate in the same call.
        if (_recFile is { } file)
        {
            var doc = await UploadAsync(r.UserId, file);
            using var scope = Continuation.Begin();
            Check(await Api.AttachTrainingCertificateAsync(r.Id, new AttachTrainingCertificateRequest
            {
                DocumentId = doc,
                FinishedOn = r.Stage is TrainingStage.Expected ? _finDate : null,
                Issuer = _recRead?.Issuer,
                Nsn = _recRead?.Nsn,
            }));

            return $"{r.CourseName} for {r.PersonName} is complete.";
        }

        // Without a file, the record is only marked finished, so _finDate must already be set.
        Check(await Api.FinishTrainingAsync(r.Id, new FinishTrainingRequest { FinishedOn = _finDate!.Value }));
        return $"{r.CourseName} for {r.PersonName} is finished. The certificate is to come.";
    }

    async Task<string> SaveAttachAsync()
    {
        var ready = ReadyRows();
        // Only rows with a type choice on an existing course are edited, and grouping by CourseId
        // sends one edit per course even when several rows share it.
        foreach (var plan in ready
            .Where(p => p.Choice is not null && p.Course?.Type is not null)
            .GroupBy(p => p.CourseId)
            .Select(g => g.First()))
        {
            var make = plan.Course!;
            Check(await Api.EditTrainingCourseAsync(make.Id, new SaveTrainingCourseRequest
            {
                Name = make.Name,
                Provider = make.Provider,
                Type = make.Type,
                Level = make.Level,
                ValidMonths = make.ValidMonths,
                RequiredForPositionIds = make.RequiredForPositionIds.ToList(),
                WithClient = make.WithClient,
            }));
        }

        var added = new HashSet<string>();
        // The second delegate gives the person's family name for each plan; the first does the
        // upload, course step and attach for one plan.
        var saved = await TrainingAttachRun.EachAsync(ready,
            async (plan, marks) =>
            {
                // RowOf may point at another row for this person; the plan's own row is used when
                // it returns null.
                var person = RowOf(plan.Row) ?? plan.Row;
                var doc = await UploadAsync(person.UserId!.Value, plan.Row.File);
                using var scope = Continuation.Begin();

                CourseAttach stand;
                try
                {
                    // The course step runs inside the owner's mark, and the owner is marked saved
                    // only after it succeeds.
                    using (marks.At(plan.Owner))
                        stand = await AtCourseAsync(plan);
                    marks.MarkSaved(plan.Owner);
                }
                catch when (!plan.IsOwner && marks.OwnerSaved(plan.Owner))
                {
                    stand = await AtCourseAsync(plan with { IsNew = false });
                }

                Check(await Api.AttachTrainingCertificateAsync(stand.RecordId, new AttachTrainingCertificateRequest
                {
                    DocumentId = doc,
                    FinishedOn = plan.Row.Finished,
                    Issuer = plan.Row.Read?.Issuer,
                    Nsn = plan.Row.Read?.Nsn,
                    Changes = plan.Row.Changes(stand, person.FamilyName),
                    Duplicate = plan.Row.CoursePicked ? stand.Duplicate : null,
                }));
                // A set of names, so several rows adding the same new course count it once.
                if (plan.IsNew)
                    added.Add(plan.Row.CourseName ?? plan.Draft?.Name ?? "A course");
            },
            plan => (RowOf(plan.Row) ?? plan.Row).FamilyName);

        // For one certificate and two new courses this gives "1 certificate attached. 2 new
        // courses are on the course list."
        return $"{saved} {(saved == 1 ? "certificate" : "certificates")} attached."
             + (added.Count switch
               {
                   0 => string.Empty,
                   1 => " 1 new course is on the course list.",
                   _ => $" {added.Count} new courses are on the course list.",
               });
    }

    /// <summary>
    /// Deletes the entry.
    /// </summary>
    async Task DeleteAsync()
    {
        // The prompt is cleared first, so it closes even when there is no record to delete.
        _confirmDelete = false;
        if (_record is not { } r)
            return;

        // While _saving is true, Close does nothing and Cancel goes to Close.
        _saving = true;
        _failure = null;
        try
        {
            Check(await Api.DeleteTrainingRecordAsync(r.Id));
            await DoneAsync(r.CourseName + " for " + r.PersonName + " was deleted.");
        }
        catch (Exception ex)
        {
            _failure = ex is InvalidOperationException io ? io.Message : ex.ToUserMessage();
        }
        finally
        {
            _saving = false;
        }
    }

    async Task OpenCertificateAsync(Guid id)
    {
        try
        {
            var (bytes, name, type) = await Api.DownloadDocumentAsync(id);
            await Files.OpenAsync(name, type, bytes);
        }
        catch (Exception ex)
        {
            // The error is kept for the drawer to show and is not rethrown.
            _failure = "The certificate could not be opened: " + ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Ignored while a save runs, so the drawer cannot close partway through.
    /// </summary>
    Task Close() => _saving ? Task.CompletedTask : OnClose.InvokeAsync();
    Task Cancel()
    {
        // Over a record it was opened to deal with, this is going back. Over certificates
        // already on their records there's nowhere to go back to, and the drawer closes.
        if (_back is null || _saving)
            return Close();

        Nav(TrainingDrawerMode.Record, null, null, null, true, null);
        return Task.CompletedTask;
    }

    void OnKeyDown(KeyboardEventArgs e)
    {
        // Escape closes the drawer only when no delete confirmation is open; the task is not
        // awaited.
        if (e.Key is "Escape" && !_confirmDelete)
            _ = Close();
    }

    static string Iso(DateTime? d) => d?.ToString("yyyy-MM-dd") ?? string.Empty;

    /// <summary>
    /// The inverse of Iso: any null or non yyyy-MM-dd value gives null, never an exception.
    /// </summary>
    static DateTime? Parse(object? value)
        => DateTime.TryParseExact(value?.ToString(), "yyyy-MM-dd", null,
            System.Globalization.DateTimeStyles.None, out var d)
            ? d
            : null;

    /// <summary>
    /// The whole file is held in memory until it is uploaded.
    /// </summary>
    public sealed record PendingFile(string Name, string ContentType, byte[] Bytes);

    sealed partial class AttachRow
    {
        public required PendingFile File { get; init; }
        public int? UserId { get; set; }
        /// <summary>
        /// Set when the person came from the file name rather than a pick.
        /// </summary>
        public bool FromFileName { get; set; }
        public int? CourseId { get; set; }
        public DateTime? Finished { get; set; }
        public bool Reading { get; set; }
        public TrainingCertificateReadDto? Read { get; set; }
        public bool PersonPicked { get; set; }
        public bool CoursePicked { get; set; }
        public bool DatePicked { get; set; }
        public string? MeanAnswer { get; set; }
        public bool NewPicked { get; set; }
        public int? ClientId { get; set; }
    }

    sealed class TypeChoice
    {
        public TrainingType? Type { get; set; }
        public int? Level { get; set; }
    }

    sealed partial record AttachPlan(
        AttachRow Row,
        int? CourseId,
        TrainingCourseDto? Course,
        TrainingCourseDto? Mean,
        bool IsNew,
        string? NewKey,
        AttachRow? Owner,
        NewCourseDraft? Draft,
        TypeChoice? Choice,
        TrainingWords.AttachState State,
        string Line,
        bool AsksClient = false)
    {
        /// <summary>
        /// True when the course asks for a client and the row has none; it then overrides Word,
        /// Tone, Ready and Say.
        /// </summary>
        public bool NeedsClient => AsksClient && Row.ClientId is null;

        public string Word => NeedsClient ? "Which client?" : TrainingWords.AttachWord(State);

        public string Tone => NeedsClient ? "ask" : TrainingWords.AttachTone(State);

        public bool Ready => !NeedsClient && TrainingWords.AttachReady(State);

        public string Say => NeedsClient ? "Choose the client it was done with" : Line;

        /// <summary>
        /// The owner is the one row that creates a new course; the others reuse it once it is
        /// saved.
        /// </summary>
        public bool IsOwner => IsNew && ReferenceEquals(Owner, Row);

        public bool IsSector => IsNew
            ? Draft?.Type == TrainingType.Sector
            : Course?.Type == TrainingType.Sector;

        /// <summary>
        /// New courses clash by their draft key and existing ones by id; with no course at all the
        /// key is empty.
        /// </summary>
        public string ClashKey => IsNew
            ? "new:" + NewKey
            : CourseId?.ToString() ?? string.Empty;
    }
}
