using Raldalio.Application.DTOs.Training;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace EvtaRel.UI.Training;

/// <summary>
/// One panel for several training jobs: a person's training, a single record, logging one
/// person or a whole group at once, and attaching certificates. <see cref="Reset"/> runs on
/// opening and again whenever the panel is pointed at another job.
/// </summary>
public partial class TrainingDrawer : ComponentBase, IDisposable
{
    /// <summary>
    /// A fingerprint of exactly what the draft holds, so changes since opening can be told apart.
    /// </summary>
    private string Typing() => FormFingerprint.Of(
        _courseId, _finished,
        _date, _finDate, _type, _oneNew, _oneMeanAnswer,
        _ticked.Order().ToList(),
        _files.OrderBy(f => f.Key).Select(f => $"{f.Key}={f.Value.Name}").ToList(),
        _recFile?.Name,
        _attach.Select(r =>
            new { r.File.Name, r.UserId, r.CourseId, r.Finished, r.ClientId, r.MeanAnswer, r.NewPicked }).ToList(),
        _drafts.OrderBy(d => d.Key, StringComparer.Ordinal)
            .Select(d => new { d.Key, d.Value.Name, d.Value.Provider, d.Value.Type, d.Value.Level, d.Value.ValidMonths })
            .ToList(),
        _typeChoices.OrderBy(t => t.Key)
            .Select(t => new { t.Key, t.Value.Type, t.Value.Level }).ToList(),
        _clients.OrderBy(c => c.Key).Select(c => $"{c.Key}={c.Value}").ToList(),
        _correcting ? new { Id = _fixCourseId, Start = _fixStart, Finish = _fixFinish } : null);

    /// <summary>
    /// Runs on every parameter change, not only on open; the bulk read below is the only step that
    /// waits, and only on the pass that opened the panel.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // OnOpen's own transition test, taken before OnOpen moves _wasOpen.
        var justOpened = Open && !_wasOpen;
        OnOpen();

        if (!justOpened || _mode != TrainingDrawerMode.Bulk)
            return; // a panel over the screen it's already open for: nothing new to read

        // Only a bulk panel opened on one person with a file already held for them reads that file
        // at once; with no person or no file the form stays as Reset left it.
        if (One is { } userId && _files.TryGetValue(userId, out var file))
        {
            await ReadOneAsync(file);
            // The read can take a while and the mode can be changed meanwhile; the baseline is
            // retaken only if the panel is still on the bulk job, so what the read filled in does
            // not count as an unsaved change.
            if (_mode == TrainingDrawerMode.Bulk)
                _openedAs = Typing();
        }
    }

    private void OnOpen()
    {
        // Fires only on the closed-to-open edge, so a render while already open keeps the job and
        // the draft in hand.
        if (Open && !_wasOpen)
        {
            // Each open starts the job the opening call asked for, pointed at whatever
            // Record names now.
            _mode = Mode;
            _recordId = Record?.Id;
            _person = PersonId;
            _back = null;
            _onePerson = null;

            Reset(CourseId);
        }

        // Kept after the test above so the next call can see whether the panel was closed before.
        _wasOpen = Open;
    }

    /// <summary>
    /// The record being corrected, chosen by id out of the list, falling back to Record
    /// itself while it still carries the same id.
    /// </summary>
    private TrainingRecordDto? _record =>
        _recordId is not { } id ? null
        : Records.FirstOrDefault(r => r.Id == id)
            ?? (Record is { } held && held.Id == id ? Record : null);

    /// <summary>
    /// The one person a form is about: the fixed person if there is one, otherwise the
    /// person picked inside a group.
    /// </summary>
    private int? One => FixedUserId ?? _onePerson;

    private void Nav(TrainingDrawerMode mode, TrainingRecordDto? record, int? courseId, int? back,
        bool finished = true, int? person = null)
    {
        // Ignoring the move while saving keeps Reset from clearing the draft a save is still
        // reading.
        if (_saving) return; // the drawer is locked while a save is in the air

        if (mode == TrainingDrawerMode.Person)
            _person = _back ?? _person; // coming back to a person is how you go where you came from
        _mode = mode;
        _recordId = record?.Id;
        _back = back;
        // Outside bulk there is never a picked person; in bulk the person passed wins, else the
        // one being returned to, so coming back from a record keeps the same person.
        _onePerson = mode == TrainingDrawerMode.Bulk ? person ?? back : null;

        Reset(courseId, finished);
    }

    /// <summary>Back to the person the panel came from.</summary>
    private void Back() => Nav(TrainingDrawerMode.Person, null, null, null);

    /// <summary>Logging training for the person on show, with the way back to them.</summary>
    private void StartRecord(int personId) => Nav(TrainingDrawerMode.Bulk, null, null, personId, person: personId);

    /// <summary>Logging the next level for the person, with that course chosen.</summary>
    private void RecordLevel(int personId, TrainingCourseDto course) =>
        Nav(TrainingDrawerMode.Bulk, null, course.Id, personId, person: personId);

    /// <summary>One of the person's records, with the way back to them.</summary>
    private void OpenRecord(TrainingRecordDto record) => Nav(TrainingDrawerMode.Record, record, null, _person);

    /// <summary>
    /// A record's progress: started, finished, certificate in. Each step is done or still to
    /// come, and On marks the step the record stands at.
    /// </summary>
    private static IEnumerable<Step> Steps(TrainingRecordDto rec)
    {
        var finished = rec.Stage != TrainingStage.InProgress;
        var certified = rec.Stage == TrainingStage.Complete;
        yield return new("Started", rec.StartedOn is { } s ? TrainingWords.Day(s) : string.Empty, "done", !finished);
        yield return new("Finished", rec.FinishedOn is { } f ? TrainingWords.Day(f) : string.Empty, finished ? "done" : "next", finished && !certified);
        yield return new("Certificate", certified ? TrainingWords.Stage(rec.Stage) : string.Empty, certified ? "done" : "next", certified);
    }

    /// <summary>Logging the next level for the open record's person, finished or only started.</summary>
    private void RecordNext(bool complete)
    {
        if (_record is not { } rec
            || TrainingWords.NextLevel(Records.Where(r => r.UserId == rec.UserId), Courses) is not { } next) return;
        Nav(TrainingDrawerMode.Bulk, null, next.Course.Id, rec.UserId, complete, rec.UserId);
    }

    /// <summary>Logging the record's course again for its person: the renewal, a new record.</summary>
    private void StartFor(TrainingRecordDto rec, int courseId, bool record) =>
        Nav(TrainingDrawerMode.Bulk, null, courseId, rec.UserId, finished: record, person: rec.UserId);

    /// <summary>The course a correction moves the record to.</summary>
    private void FixOnCourse(string value) => _fixCourseId = int.TryParse(value, out var id) ? id : null;

    /// <summary>
    /// The certificate for the open record, kept to save with it and read; a record still in
    /// progress takes the finish date the certificate gives, unless that lies in the future.
    /// </summary>
    private async Task PickRecordFileAsync(InputFileChangeEventArgs e)
    {
        _failure = null;
        if (await ReadAsync(e.File) is not { } file) return;
        _recFile = file;
        _recRead = null;
        _recDateRead = false;
        var read = await ReadCertificateAsync(file);
        if (!ReferenceEquals(_recFile, file)) return; // another file replaced this one while it was read
        _recRead = read;
        if (_record is { Stage: TrainingStage.InProgress } && read is { Read: true, NotCertificate: false }
            && (read.CompletedOn ?? read.IssuedOn) is { } date && date.Date <= Today)
        {
            _finDate = date.Date;
            _recDateRead = true;
        }
    }

    /// <summary>The job as it stands: empty, then the choice carried in and, for one person, the file already attached.</summary>
    private void Reset(int? courseId = null, bool finished = true)
    {
        _courseId = courseId;
        _finished = finished;
        _date = Today;
        // Falls back to today when there is no record, or when the record has no finish date.
        _finDate = _record?.FinishedOn ?? Today;
        _search = string.Empty;

        // Nothing is ticked or attached until it's asked for.
        _ticked.Clear();
        _files.Clear();
        _recFile = null;
        _recRead = null;
        _recDateRead = false;
        _oneRead = null;
        _oneReadOf = null;
        _attach.Clear();
        _drafts.Clear();
        _typeChoices.Clear();
        _oneNew = false;
        _oneMeanId = null;
        _oneMeanAnswer = null;
        _oneTag = null;
        // Must come after the courses are known; an id not in Courses leaves the type unset.
        _type = CourseOf(courseId)?.Type; // a course already chosen already has its type
        _hand = false;
        _formRead = 0;
        _dateRead = false;
        _dropDate = null;
        _clients.Clear();
        _failure = null;
        _saving = false;
        _confirmDelete = false;
        _correcting = false;

        // A panel opened on one person starts with that person filled in.
        if (One is { } userId)
        {
            _ticked.Add(userId);
            // The initial file belongs to the fixed person only, never to someone picked inside a
            // group.
            if (FixedUserId is not null && InitialFile is { } file)
                _files[userId] = file;
        }

        // Last: this empty state is what later changes are measured against.
        _openedAs = Typing();
    }

    /// <summary>
    /// Tries the people list, then the fixed person, then any record's name, and falls back to the
    /// panel word when none knows the id.
    /// </summary>
    private string PersonName(int userId) =>
        People.FirstOrDefault(p => p.UserId == userId)?.Name
        ?? (userId == FixedUserId ? FixedName : null)
        ?? Records.FirstOrDefault(r => r.UserId == userId)?.PersonName
        ?? "Training";

    // --- heading & sub ---------------------------------------------------

    private string Eyebrow =>
        _mode == TrainingDrawerMode.Record && _record is { } r ? TrainingWords.Sub(r.Provider, r.Type) : "Training";

    /// <summary>
    /// Bulk and Attach, and any other mode, share the last heading.
    /// </summary>
    private string Title => _mode switch
    {
        TrainingDrawerMode.Person => _person is { } person ? PersonName(person) : "Training",
        TrainingDrawerMode.Record => _record?.CourseName ?? "Training record",
        _ => "Record training"
    };

    /// <summary>
    /// Arms are tried in order, so each guarded arm must come before its unguarded twin.
    /// </summary>
    private string? Sub => _mode switch
    {
        TrainingDrawerMode.Person when People.FirstOrDefault(u => u.UserId == _person) is { } p =>
            string.Join(" · ", new[] { p.Position, p.TeamName }.Where(x => !string.IsNullOrWhiteSpace(x))),
        TrainingDrawerMode.Person => null,
        TrainingDrawerMode.Record when _record is { ClientName.Length: > 0 } r => $"{r.PersonName} · with {r.ClientName}",
        TrainingDrawerMode.Record when _record is { } q =>
            string.IsNullOrEmpty(q.Position) ? q.PersonName : $"{q.PersonName} · {q.Position}",
        TrainingDrawerMode.Attach when _attach.Count == 0 =>
            Owed() is var o && o > 0
                ? $"{TrainingWords.People(o)} {(o == 1 ? "has" : "have")} a certificate to come"
                : "No one has a certificate to come",
        TrainingDrawerMode.Attach => null,
        _ when One is null => "For one person or a whole group",
        _ => null
    };

    /// <summary>Distinct people with no certificate at all - the figure the attach job reports on.</summary>
    private int Owed() => Records
        .Where(r => r.Stage == TrainingStage.CertificateRequired && r.CertificateId is null)
        .Select(r => r.UserId).Distinct().Count();

    // --- courses, people, clients (searchable pickers) ------------------

    private TrainingCourseDto? Course => CourseOf(_courseId);
    private TrainingCourseDto? CourseOf(int? id) => id is { } i ? Courses.FirstOrDefault(c => c.Id == i) : null;

    private IEnumerable<TrainingCourseDto> TypedCourses => Courses;

    private List<TrainingPick.Item> PersonItems
    {
        get
        {
            // Rebuilt only when People is a new list object; changes made inside the same list are
            // not picked up until the list is replaced.
            if (!ReferenceEquals(_personItemsOf, People))
            {
                _personItemsOf = People;
                _personItems = People.OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(p => new TrainingPick.Item(p.UserId.ToString(), p.Name, p.TeamName ?? "No team", p.LegalName))
                    .ToList();
            }
            return _personItems;
        }
    }

    private List<TrainingPick.Item> CourseItems
    {
        get
        {
            // Same rule as the person list: keyed on the Courses reference.
            if (!ReferenceEquals(_courseItemsOf, Courses))
            {
                _courseItemsOf = Courses;
                _courseItems = TypedCourses
                    .Select(c => new TrainingPick.Item(c.Id.ToString(), c.Name, CourseCaption(c)))
                    .ToList();
            }
            return _courseItems;
        }
    }

    /// <summary>A course's type, and what's done on it, for the row that's meant to recognise it.</summary>
    private static string CourseCaption(TrainingCourseDto c) =>
        TrainingWords.Sub(c.Provider, c.Type) + (c.WithClient ? " · done with a client" : string.Empty);

    /// <summary>
    /// The type the form leans on - the one picked, the chosen course's, or a brand-new
    /// course's own - and the courses narrowed to it. With nothing leaned on yet the list
    /// is still every course.
    /// </summary>
    private TrainingType? FormType => _type ?? Course?.Type ?? (_oneNew ? OneDraft?.Type : null);
    /// <summary>
    /// Ids are built from c.Id.ToString() above, so int.Parse always gets back a number.
    /// </summary>
    private List<TrainingPick.Item> FormCourseItems =>
        FormType is { } type
            ? [.. CourseItems.Where(c => CourseOf(int.Parse(c.Value))?.Type == type)]
            : CourseItems;

    /// <summary>What a type is called in the words of its pick prompt.</summary>
    private static string TypeWords(TrainingType type) => type switch
    {
        TrainingType.Qualification => "sector qualifications",
        TrainingType.Digital => "online training",
        TrainingType.Workshop => "workshops",
        _ => "first aid courses"
    };

    /// <summary>
    /// TypeWords is only ever used here when FormType is set; the default it is given otherwise is
    /// never shown.
    /// </summary>
    private string CoursePlaceholder => TypeWords(FormType ?? default) is { } f && FormType is not null
        ? $"Search {f}"
        : "Search every course";

    private string CourseNoMatch(string typed) =>
        $"No course matches “{typed}”" + (FormType is { } type ? $" in {TypeWords(type)}" : string.Empty);

    private List<TrainingPick.Item> ClientItems
    {
        get
        {
            if (!ReferenceEquals(_clientItemsOf, Clients))
            {
                _clientItemsOf = Clients;
                _clientItems = Clients.Select(c => new TrainingPick.Item(c.UserId.ToString(), c.Name, c.TeamName ?? "No team"))
                    .ToList();
            }
            return _clientItems;
        }
    }

    private static string ClientNoMatch(string typed) =>
        $"No client matches “{typed}”";

    private string? ClientOf(int userId) => _clients.TryGetValue(userId, out var c) ? c.ToString() : null;

    private void SetClient(int userId, string? value)
    {
        // An empty or non-numeric value clears the client for that person instead of keeping the
        // old one.
        if (int.TryParse(value, out var id)) _clients[userId] = id;
        else _clients.Remove(userId);
    }

    /// <summary>
    /// The course line as the record itself records it, with the client it was done with
    /// put after the provider, or in front when there's no provider to follow.
    /// </summary>
    private static string WithClient(TrainingRecordDto r, string line)
    {
        // A record with no client, or an empty client name, keeps the line unchanged.
        if (r.ClientName is not { Length: > 0 } client) return line;

        var head = string.IsNullOrWhiteSpace(r.Provider) ? null : $"{r.Provider} · ";
        // With provider "A" and line "A · Course", and client "B", the result is "A · with B ·
        // Course"; a line that does not start with the provider gets the client put in front.
        return head is not null && line.StartsWith(head, StringComparison.Ordinal)
            ? $"{head}with {client} · {line[head.Length..]}"
            : $"with {client} · {line}";
    }

    // --- attaching a certificate -----------------------------------------

    private static string Certificates(int n) => n == 1 ? "1 certificate" : $"{n} certificates";

    /// <summary>True while a one-person attach run has read something off to confirm against.</summary>
    private bool FormRead => One is { } u ? _files.ContainsKey(u) : _formRead > 0;

    /// <summary>The line a run reads off the page.</summary>
    private string ReadWord => One is not null ? "Read from the certificate" : "Read from the certificates";

    /// <summary>
    /// One person with a file shows the file's name; otherwise it shows the count, e.g. 3 gives "3
    /// certificates read".
    /// </summary>
    private string FormReadTitle => One is { } u && _files.TryGetValue(u, out var f)
        ? f.Name : $"{Certificates(_formRead)} read";

    private string FormReadLine =>
        One is { } u && _files.TryGetValue(u, out var f)
            ? OneFileLine(u, f)
            : _attach.Any(r => r.Reading)
                ? "Reading…"
                : "The training, the date and each person are filled in below. Check them before you save.";

    /// <summary>The note a known-certificate attach carries into its record's verification history.</summary>
    private string? TypeTag => _oneTag == "Read from the certificate" ? ReadWord : null;

    /// <summary>
    /// The course list, with the course a read row chose put first when that row has a
    /// choice, so the row can still show it.
    /// </summary>
    private List<TrainingPick.Item> RowCourseItems(AttachPlan p) =>
        p.Choice is not null && CourseOf(p.CourseId) is { } c
            ? [new TrainingPick.Item(c.Id.ToString(), c.Name, "No type set"), .. CourseItems]
            : CourseItems;

    /// <summary>
    /// An online-training record is preferred, then one waiting on a certificate, then any other;
    /// ties go to the latest finish, and records with no finish date sort last.
    /// </summary>
    private TrainingRecordDto? Existing(int? userId, int? courseId) => userId is null || courseId is null
        ? null
        : Records.Where(r => r.UserId == userId && r.CourseId == courseId)
            .OrderBy(r => r.Stage switch {
                TrainingStage.OnlineTraining => 0,
                TrainingStage.CertificateRequired => 1,
                _ => 2
            })
            .ThenByDescending(r => r.FinishedOn ?? DateTime.MinValue).FirstOrDefault();
}
