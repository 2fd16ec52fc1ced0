using Raldalio.Application.DTOs.Training;
using Raldalio.Client;

namespace EvtaRel.UI.Training;

/// The record form and the "bring certificates in" drawer, in one file. Recording one person's
/// finished course and bringing several people's certificates in are the same act: attach a
/// finished course to a person. They share the person picker, the course picker and the
/// certificate offer.
public partial class TrainingDrawer
{
    /// One line about a whole attach list: how many are ready, how many need sorting out, how
    /// many were refused, and how many new courses they bring.
    private static string AttachTally(IReadOnlyList<AttachPlan> rows)
    {
        var tones = rows.Select(p => p.Tone).ToList();
        int ready = rows.Count(p => p.Ready);
        int ask = tones.Count(t => t == "ask");
        int bad = tones.Count(t => t == "bad");
        int newCourses = rows.Where(p => p.IsNew).Select(p => p.NewKey).Distinct().Count();
        return $"{ready} ready" + (ask > 0 ? $" · {ask} to sort out" : "") + (bad > 0 ? $" · {bad} refused" : "")
            + TrainingWords.NewCoursesTally(newCourses);
    }

    /// The attach list split into sector qualifications and other training, leaving out an empty group.
    private static IEnumerable<(string Title, List<AttachPlan> Rows)> AttachGroups(List<AttachPlan> plans)
    {
        var sector = plans.Where(p => p.IsSector).ToList();
        var other = plans.Where(p => !p.IsSector).ToList();
        if (sector.Count > 0) yield return ("Sector qualifications", sector);
        if (other.Count > 0) yield return ("Other training", other);
    }

    /// The course chosen from the picker, or "new" for a course that does not exist yet.
    private void PickCourse(string? value)
    {
        // "new" counts only while a new course may be offered. Otherwise it falls through and
        // clears the chosen course.
        _oneNew = value == "new" && OffersNewCourse;
        if (_oneNew && !_drafts.ContainsKey("one"))
            _drafts["one"] = NewCourseDraft.From(_oneRead is { Read: true, NotCertificate: false } ? _oneRead : null);
        _courseId = _oneNew ? null : (int.TryParse(value, out var i) ? i : null);
        if (Course?.Type is { } picked) _type = picked;
        if (_oneNew && OneDraft is not null && OneDraft.Type is null && _type is not null)
            OneDraft.Type = _type;
        _oneTag = null;
        // The chosen course stands on its own, so an open question about which course was meant goes.
        _oneMeanId = null;
        _oneMeanAnswer = null;
        _clients.Clear();
        // With no open person, a course change clears the ticked rows and their files, since they
        // were picked for the old course.
        if (One is null) _ticked.Clear();
        if (One is null) _files.Clear();
    }

    /// The type a new course is recorded as. A chosen course of another type drops out of the picker.
    private void PickType(TrainingType type)
    {
        if (_oneNew && OneDraft is not null) OneDraft.Type = type;
        // Picking a type that differs from the chosen course clears that course through
        // PickCourse, which also clears the ticks and files.
        if (Course is { } chosen && chosen.Type != type) PickCourse(null);
        _type = type;
    }

    /// The same form on somebody else's file, with what was chosen on the last one set aside.
    private void StartAgain()
        => Nav(TrainingDrawerMode.Bulk, null, null, _back, true, null);

    /// The same drawer for the next certificate: what the last person's file held is cleared.
    private void StartAgainOnForm()
    {
        _files.Clear();
        _ticked.Clear();
        // The open person stays ticked for the next certificate.
        if (One is { } kept) _ticked.Add(kept);
        _attach.Clear();
        _oneRead = null;
        _oneReadOf = null;
        _oneTag = null;
        _dateRead = false;
        _dropDate = null;
        _formRead = 0;
    }

    /// The staff's answer to which existing course a certificate is for: that course, or a new one.
    private void PickOneMean(string? answer)
    {
        // With no open question about which course was meant, the answer is ignored.
        if (_oneMeanId is not { } id) return;
        _oneMeanAnswer = answer;
        _oneTag = null;
        // "new" is honoured only when the viewer may add courses. Any other answer, including an
        // unknown one, picks the suggested course.
        if (answer == "new" && Viewer.CanAddCourse)
        {
            _oneNew = true;
            _courseId = null;
            if (!_drafts.ContainsKey("one")) _drafts["one"] = NewCourseDraft.From(_oneRead);
        }
        else
        {
            _oneNew = false;
            _courseId = id;
        }
    }

    private void SetFinished(bool finished) => _finished = finished;

    /// Space and Enter on a row tick or untick it.
    private void RowKey(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e, int userId, bool held)
    {
        if (e.Key is " " or "Enter") Toggle(userId, held);
    }

    /// Ticks or unticks a row; unticking drops its certificate. A held row cannot be ticked.
    private void Toggle(int userId, bool held)
    {
        // A held row ignores both ticking and unticking.
        if (held) return;
        // Add returns false when the row is already ticked, so a second press unticks it and drops
        // its attached file.
        if (!_ticked.Add(userId))
        {
            _ticked.Remove(userId);
            _files.Remove(userId);
        }
    }

    /// One browser file read into memory, or null with a failure line when it is too large.
    private async Task<PendingFile?> ReadAsync(Microsoft.AspNetCore.Components.Forms.IBrowserFile file)
    {
        if (file.Size > MaxBytes)
        {
            _failure = $"{file.Name} is larger than 20 MB. Attach a smaller copy.";
            return null;
        }
        // The stream limit is set to MaxBytes as well, so the read cannot go past the size just
        // checked.
        using var input = file.OpenReadStream(MaxBytes);
        using var buffer = new MemoryStream();
        await input.CopyToAsync(buffer);
        return new PendingFile(
            file.Name,
            string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType,
            buffer.ToArray());
    }

    private async Task PickPersonFileAsync(Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs e, int userId)
    {
        _failure = null;
        if (e.GetMultipleFiles(e.FileCount).FirstOrDefault() is not { } picked || await ReadAsync(picked) is not { } file) return;
        _files[userId] = file;
        // The open person's own certificate is read at once, to pre-pick their course and date.
        if (userId == One) await ReadOneAsync(file);
    }

    /// One certificate for the person the drawer is open on. Where the course list names the course,
    /// chooses it; where it names it under another course, asks which one is meant; where there is
    /// nowhere to put it, offers a new course prefilled from the certificate. The date the course
    /// finished on is the completion date, else the issue date, unless it lies in the future.
    private async Task ReadOneAsync(PendingFile file)
    {
        _oneReadOf = file;
        _oneRead = null;
        StateHasChanged();
        var read = await ReadCertificateAsync(file);
        // A second file picked while the first is still being read replaces _oneReadOf. The stale
        // result is then dropped, so it cannot overwrite the newer file's course or date.
        if (!ReferenceEquals(_oneReadOf, file)) return; // a second file replaced the first while it was being read
        _oneRead = read;
        if (read is { Read: true, NotCertificate: false })
        {
            // A course the staff already chose, or a new course already started, is never replaced
            // by what the certificate says.
            if (_courseId is null && !_oneNew)
            {
                if (read.CourseId is { } cid && TypedCourses.Any(c => c.Id == cid))
                {
                    _courseId = cid;
                    _type = Course?.Type;
                    _oneTag = "Read from the certificate";
                }
                else if (read.CourseId is null && read.MeanCourseId is { } mid && TypedCourses.Any(c => c.Id == mid))
                {
                    _oneMeanId = mid;
                    _oneMeanAnswer = null;
                }
                else if (read.CourseId is null && OffersNewCourse)
                {
                    _oneNew = true;
                    _drafts["one"] = NewCourseDraft.From(read);
                    _type = read.SuggestedType;
                    _oneTag = read.TitleIsCode ? "Only a code was read" : "Not on the course list";
                }
            }
            // The completion date wins over the issue date. A date later than today is ignored and
            // leaves the date fields as they were.
            if ((read.CompletedOn ?? read.IssuedOn) is { } date && date.Date <= Today)
            {
                _finished = true;
                _date = date.Date;
                _dateRead = true;
            }
        }
    }

    /// The note under a person's certificate: what its read made of it.
    private string OneFileLine(int one, PendingFile file) => !ReferenceEquals(_oneReadOf, file) ? "Attached now · saved with Record"
        : _oneRead is not { } read ? "Reading…"
        : !read.Read ? (read.Problem is { } p ? "Attached now · saved with Record. Not read: " + p : "Attached now · saved with Record")
        : read.NotCertificate ? (read.NotCertificateWhat ?? "Not a certificate") + ". Attach it only if it is the certificate."
        : read.UserId is { } stated && stated != one
        ? $"It names {read.NameAsPrinted ?? "someone else"}, not {PersonName(one)}. Attach it only if it is theirs."
        : "Read from the certificate · attached now, saved with Record";

    private string RecordFileLine => (_recFile, _recRead) switch
    {
        (_, { Read: true, NotCertificate: true } r) =>
            (r.NotCertificateWhat ?? "Not a certificate") + ". Attach it only if it is the certificate.",
        (_, { Read: false, Problem: { } p }) =>
            "Attached now · saved with Save. Not read: " + p,
        (not null, null) => "Reading…",
        _ => "Attached now · saved with Save",
    };

    private async Task<TrainingCertificateReadDto?> ReadCertificateAsync(PendingFile file)
    {
        try
        {
            return await Api.ReadTrainingCertificateAsync(new ReadTrainingCertificateRequest
            {
                FileName = file.Name,
                ContentType = file.ContentType,
                Data = file.Bytes,
            });
        }
        catch (Exception ex)
        {
            return new TrainingCertificateReadDto { Read = false, Problem = ex.ToUserMessage() };
        }
    }

    /// Certificates for several people at once, each placed by what its own file says.
    private Task PickAttachFilesAsync(Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs e)
        => ReadFilesAsync(e, null);

    /// Files dropped on the form: on the open person, as the attach list when no course is chosen,
    /// or read and ticked on the chosen course.
    private async Task DroppedOnFormAsync(Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs e)
    {
        if (One is { } keep) await PickPersonFileAsync(e, keep);
        else if (_courseId is null && !_oneNew) await ReadFilesAsync(e, null, TrainingDrawerMode.Attach);
        else await ReadFilesAsync(e, Tick);
    }

    /// A read certificate for the chosen course ticks its person's row, once the date agrees with
    /// the rest of the drop.
    private void Tick(AttachRow row)
    {
        // Every landed read is counted, whether or not it ticks a row.
        _formRead++;
        // Only a full certificate, not a partial one, for the chosen course, naming a listed
        // person who has no file yet and dated no later than today, is ticked automatically.
        // Anything else stays an attach row.
        if (row.Read is not { Read: true, NotCertificate: false, PartOnly: false } || _courseId is not { } course
            || row.CourseId != course
            || row.UserId is not { } who || !People.Any(p => p.UserId == who) || _files.ContainsKey(who)
            || row.Finished is not { } on || on.Date > Today) return;
        // A person whose existing record the new date would not renew, as Holding reports, is left
        // for the staff to sort out.
        if (TrainingWords.Holding(Existing(who, course), true, false, true, Renews(who, course, on)).Item2) return;
        // The first certificate sets the date for the whole drop; one with another date is left to the staff.
        if (_dropDate is null) { _dropDate = on.Date; _finished = true; _date = on.Date; _dateRead = true; }
        else if (_dropDate != on.Date) return;
        _ticked.Add(who);
        _files[who] = row.File;
        _attach.Remove(row);
    }

    /// The dropped files as attach rows, shown at once and read three at a time; each row is
    /// completed from its read as it lands.
    private async Task ReadFilesAsync(Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs e,
        Action<AttachRow>? landed, TrainingDrawerMode? then = null)
    {
        _failure = null;
        // The people still owed a certificate, for placing a file by its name.
        var owed = Records.Where(r => r.Stage != TrainingStage.Certified && r.CertificateId is null)
            .Select(r => (r.UserId, r.PersonName)).Distinct().ToList();
        var added = new List<AttachRow>();
        // Up to 50 files are taken from one drop. A file over the size limit sets the failure line
        // and gets no row, while the others are still added.
        foreach (var file in e.GetMultipleFiles(50)) if (await ReadAsync(file) is { } read) added.Add(new AttachRow { File = read, Reading = true });
        // The rows are added and drawn before any read starts, so each file shows as "Reading…" at
        // once.
        _attach.AddRange(added);
        if (then is { } to) _mode = to;
        StateHasChanged();
        // At most three certificate reads are in flight at once; the rest wait here. The gate is
        // disposed only after Task.WhenAll, so every Release runs before disposal.
        using var gate = new SemaphoreSlim(ReadAtOnce);
        await Task.WhenAll(added.Select(async row =>
        {
            await gate.WaitAsync();
            try
            {
                row.Read = await ReadCertificateAsync(row.File);
                Apply(row, owed);
                row.Reading = false;
                // Reads finish off the render thread, so the landed callback and the redraw are
                // marshalled back through InvokeAsync. Tick mutates _ticked, _files and _attach
                // and must run there.
                await InvokeAsync(() =>
                {
                    landed?.Invoke(row);
                    StateHasChanged();
                });
            }
            finally { gate.Release(); }
        }));
    }

    /// What one certificate said, into its row: the person, the course and the date. A file that
    /// could not be read is placed by its file name against the people still owed a certificate.
    private void Apply(AttachRow row, List<(int, string)> owed)
    {
        if (row.Read is { Read: true } read)
        {
            if (read.NotCertificate) return;
            // A person or course id the server names but this drawer does not list is dropped to
            // null, so the row needs sorting out rather than pointing at an unknown id.
            row.UserId = read.UserId is { } id && People.Any(p => p.UserId == id) ? id : null;
            row.CourseId = read.CourseId is { } c && Courses.Any(x => x.Id == c) ? c : null;
            row.Finished = read.CompletedOn ?? read.IssuedOn;
            return;
        }
        // An unread file is matched by its name only against people still owed a certificate.
        var answer = TrainingWords.PersonFromFileName(row.File.Name, owed);
        var held = answer is null ? [] : Records.Where(r => r.UserId == answer && r.Stage != TrainingStage.Certified && r.CertificateId is null).ToList();
        row.UserId = answer; row.FromFileName = answer is not null;
        // A course and finished date are taken from the person's record only when exactly one such
        // record is open. Otherwise the course is left empty and the date falls back to today.
        row.CourseId = held.Count == 1 && held[0].CourseId is { } id2 ? id2 : null;
        row.Finished = held.Count == 1 && held[0].FinishedOn is { } d ? d : Today;
    }

    /// Stores a certificate among the person's documents.
    private async Task<Guid> UploadAsync(int userId, PendingFile file)
        => await Api.UploadDocumentAsync("User", userId.ToString(), "TrainingCertificate", file.Name, file.ContentType, file.Bytes);

    private static void Check(TrainingWriteResultDto result)
    {
        if (!result.Ok) throw new InvalidOperationException(result.Problem ?? "The server refused the change.");
    }

    private async Task SaveAsync()
    {
        // This guard stops a second Save while one is still running. _saving is cleared in
        // finally, even when saving throws.
        if (!CanSave || _saving) return;
        _saving = true;
        _failure = null;
        try
        {
            var words = _mode switch
            {
                TrainingDrawerMode.Record => await SaveRecordAsync(),
                TrainingDrawerMode.Attach => await SaveAttachAsync(),
                _ => await SaveBulkAsync(),
            };
            await DoneAsync(words);
        }
        catch (Exception ex)
        {
            // Server refusals raised by Check carry their own message. Other errors are turned
            // into a message for the user.
            _failure = ex is InvalidOperationException ? ex.Message : ex.ToUserMessage();
        }
        finally
        {
            _saving = false;
        }
    }

    /// Tells the page what was saved, then goes back to where the drawer was opened from or closes.
    private async Task DoneAsync(string words)
    {
        await OnSaved.InvokeAsync(words);
        // _saving is cleared before navigating, so the form opened next does not appear to be
        // still saving.
        _saving = false;
        if (_back is not null) Nav(TrainingDrawerMode.Bulk, null, null, null, true, null);
        else await OnClose.InvokeAsync();
    }

    /// The ticked people, then the attach rows that are ready; a failure in the second part is
    /// reported beside what the first part saved.
    private async Task<string> SaveBulkAsync()
    {
        // People are saved first. If that succeeded, a failure while attaching is caught and
        // reported after what was saved, instead of hiding it.
        string? words = Picked().Count > 0 ? await SavePeopleAsync() : null;
        if (One is null && ReadyRows().Count > 0)
        {
            string more;
            try
            {
                more = await SaveAttachAsync();
            }
            catch (PartlyAttachedException ex) when (words is not null)
            {
                more = ex.OtherMessage;
            }
            catch (Exception ex) when (words is not null)
            {
                more = "The other certificates were not all attached: "
                    + (ex is InvalidOperationException ? ex.Message : ex.ToClause())
                    + (ex is ConnectivityException { MayStillLand: true }
                        ? " One may still arrive, so look at the records in a few minutes before trying those again."
                        : " Try those again.");
            }
            words = words is null ? more : words + " " + more;
        }
        return words ?? "Nothing was recorded.";
    }
}
