using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Supervision;

/// <summary>
/// A supervision meeting - a common workspace where notes and actions are added.
///
/// <para>Each note is about one of three things - the supervision itself, one of the
/// person's clients, or another staff member.</para>
/// </summary>
public partial class SupervisionPage : ComponentBase, IDisposable
{
    private void OnTier(string? value)
    {
        // Anything that does not parse as a whole number, including an empty choice, clears the
        // tier.
        _tierChoice = int.TryParse(value, out var tier) ? tier : null;
        KeepDraft();
    }

    private static SupervisionAbout AboutKind(string about)
        => about == AboutTheSupervision        ? SupervisionAbout.General
         : ClientOf(about) is not null             ? SupervisionAbout.Client
         : SupervisionAbout.Staff;

    /// <summary>
    /// Who a note can be read by, on offer for what it is about.
    /// </summary>
    private static IReadOnlyList<(SupervisionReadBy By, string Label)> ComposerReadOptions(ApptSupervisionPageDto p, string about)
    {
        int? id = ClientOf(about);
        return SupervisionView.ReadOptions(AboutKind(about), p.Staff.First,
            id is int person ? SupervisionView.First(p.People.FirstOrDefault(r => r.Id == person)?.Name) : null);
    }

    /// <summary>
    /// What the note will be kept as - what someone picked, or else the default for the
    /// kind of note. A pick is held only while it is on offer.
    /// </summary>
    private SupervisionReadBy ReadByValue(ApptSupervisionPageDto p, string about)
        => _readByChoice is { } by && ComposerReadOptions(p, about).Any(o => o.By == by)
            ? by : SupervisionRules.DefaultReadBy(AboutKind(about));

    private void OnReadBy(string? value)
    {
        // A number that is not one of the reader levels clears the pick rather than keeping a
        // value the enum does not name. The default for the kind of note then applies.
        _readByChoice = int.TryParse(value, out var code) && Enum.IsDefined(typeof(SupervisionReadBy), (byte)code)
            ? (SupervisionReadBy)(byte)code : null;
        KeepDraft();
    }

    /// <summary>
    /// Where the note is kept - here for this supervision, or passed on.
    /// </summary>
    private void OnSaveTo(string? value)
    {
        // The choice comes back as text and is compared with the text form of true. Any other
        // value, including null, means the note is passed on.
        _supOnly = value == Str(true);
        KeepDraft();
    }

    /// <summary>
    /// What the note says. What it is about is worked out from it, until someone
    /// picks another.
    /// </summary>
    private void OnBody(string? text)
    {
        _body = text ?? "";
        // What the note is about is worked out only once, on the first text typed while nothing is
        // picked. After that, typing more never moves it.
        if (_page is { } p && _aboutChoice is null && _body.Length > 0)
            _aboutChoice = PickedAbout(p);
        // With nothing in it and nothing linked, what it is about is not decided.
        if (_body.Length == 0 && _quote is null)
            _aboutChoice = null;
        KeepDraft();
    }

    /// <summary>The note's title.</summary>
    private void OnTitle(string? text)
    {
        _title = text ?? "";
        KeepDraft();
    }

    /// <summary>
    /// What the note is about - the supervision, a client, or another staff member.
    /// Picking one with a different list of support levels discards the level already
    /// chosen, and picking a different kind discards the chosen reader level.
    /// </summary>
    private void OnAbout(string? value)
    {
        // The support-level list and the note's kind are taken before the pick changes, so the two
        // can be compared with the ones after it. A pick that leaves them the same keeps what was
        // chosen.
        var before = _page is { } a ? TypesFor(a, AboutValue(a)) : null;
        var queue = _page is { } e ? AboutKind(AboutValue(e)) : SupervisionAbout.Staff;
        _aboutChoice = string.IsNullOrEmpty(value) ? null : value;
        // The lists are compared by reference, so the level is kept only when both picks map to
        // the very same list instance. Two lists with equal contents but separate instances still
        // drop the level.
        if (_page is { } q && !ReferenceEquals(before, TypesFor(q, AboutValue(q))))
            _typeChoice = null;
        if (_page is { } f && AboutKind(AboutValue(f)) != queue)
            _readByChoice = null;
        KeepDraft();
    }

    private async Task SaveNoteAsync()
    {
        // A save already in flight, or a body of only spaces, sends nothing, so a double click
        // cannot add the note twice.
        if (_page is not { } p || string.IsNullOrWhiteSpace(_body) || _busy) return;
        var about = AboutValue(p);
        var kept = KeptHere(about);

        var req = new ApptSupervisionNoteRequest
        {
            Key = p.Key,
            Title = string.IsNullOrWhiteSpace(_title) ? null : _title.Trim(),
            Body = _body.Trim(),
            SupervisionOnly = kept,
            // The level of support and the charting tier go only with a note that is
            // not kept here.
            NoteCategoryId = kept ? null : TypeValue(TypesFor(p, about)),
            NoteTierId = kept ? null : TierValue(p),
            ReadBy = ReadByValue(p, about),
        };
        if (about == AboutTheSupervision)
        {
            req.About = SupervisionAbout.General;
            req.AboutId = null;
        }
        else if (ClientOf(about) is { } person)
        {
            req.About = SupervisionAbout.Client;
            req.AboutId = person;
            // In a group supervision the staff member being supervised goes with a client note.
            // Outside a group it stays null.
            req.StaffId = p.Group ? p.Staff.Id : null;
        }
        else
        {
            req.About = SupervisionAbout.Staff;
            // A staff note about no other staff member is about the person in supervision.
            req.AboutId = OtherStaffOf(about) ?? p.Staff.Id;
            req.StaffId = p.Group ? req.AboutId : null;
        }

        // A record someone asked to have recorded rides along with the note.
        if (_quote is { } rec)
        {
            req.QuoteKind = rec.Kind;
            req.QuoteRef = rec.Ref;
            req.QuoteLabel = rec.Label;
            // A record goes onto an assessment only when the note is about a client, and onto a
            // review only when it is about staff. A goal or a competency goes only with the one
            // switched on.
            req.ToAssessment = rec.Assessment && req.About == SupervisionAbout.Client;
            req.GoalId = req.ToAssessment ? rec.GoalId : null;
            req.ToReview = rec.Review && req.About == SupervisionAbout.Staff;
            req.Competency = req.ToReview ? p.Competencies.FirstOrDefault() : null;
            // An action point carried by the record is kept with the note, for the
            // staff member, due two weeks after the supervision.
            if (rec.ActionWhat is { } asked && req.About == SupervisionAbout.Staff)
            {
                req.ActionWhat = asked;
                req.ActionBy = req.AboutId;
                // The due date is counted from the supervision's start, at midnight. A start of 3
                // March gives 17 March.
                req.ActionDue = p.Start.Date.AddDays(14);
            }
        }

        _busy = true;
        try
        {
            var r = await Api.AddSupervisionNoteAsync(req);
            Apply(r);
            // Everything picked is cleared, and the stored draft dropped, only when the server
            // reports no problem. On a problem the typed note stays, so it can be sent again.
            if (r.Problem is null)
            {
                _body = ""; _title = ""; _quote = null;
                _aboutChoice = null;
                _typeChoice = null; _tierChoice = null; _supOnly = false; _readByChoice = null;
                if (DraftScopeOf is { } scope) Drafts.Clear(scope);
                _openNote = r.NoteId;
            }
        }
        catch (Exception e) { _problem = e.Message; }
        finally { _busy = false; }
    }

    /// <summary>
    /// Change a saved note, on a request built from the note as it stands.
    /// </summary>
    private Task ChangeNoteAsync(ApptSupervisionNoteDto n, Action<ApptSupervisionNoteRequest> change)
    {
        if (_page is not { } p) return Task.CompletedTask;
        var req = SupervisionView.RequestOf(p.Key, n);
        change(req);
        // A note not about the supervision itself, and not kept here, carries a
        // charting tier.
        if (req.About != SupervisionAbout.General && req.SupervisionOnly != true)
            req.NoteTierId ??= p.Tiers.FirstOrDefault()?.Id;
        return WriteAsync(() => Api.UpdateSupervisionNoteAsync(n.Id, req));
    }

    /// <summary>
    /// Write a note's words up again. Only the words and the title change; the
    /// rest of the note is kept.
    /// </summary>
    private async Task SaveWordsAsync(ApptSupervisionNoteDto n)
    {
        if (string.IsNullOrWhiteSpace(_words)) return;
        var words = _words.Trim();
        var title = string.IsNullOrWhiteSpace(_wordsTitle) ? null : _wordsTitle.Trim();
        await ChangeNoteAsync(n, r => { r.Body = words; r.Title = title; });
        // Edit mode closes only when the write left no problem, so failed words stay on screen.
        if (_problem is null) _wordsNote = null;
    }

    private Task DeleteNoteAsync(ApptSupervisionNoteDto n)
        => _page is not { } p ? Task.CompletedTask
            : WriteAsync(() => Api.DeleteSupervisionNoteAsync(n.Id, p.Key));

    /// <summary>Open an action point on a note - who carries it, and by when - or take it off again.</summary>
    private Task ToggleAction(ApptSupervisionNoteDto n, bool on)
    {
        if (on)
        {
            _actionDraft = n.Id;
            _actionBy = n.ActionBy ?? _page?.Staff.Id;
            _actionDue = n.ActionDue ?? _page?.Start.Date.AddDays(14);
            _actionWhat = n.ActionWhat;
            return Task.CompletedTask;
        }
        _actionDraft = null; _actionWhat = null;
        // Closing the editor only writes when the saved note has an action point. A draft that was
        // never saved is just dropped.
        return n.ActionWhat is { } had
            ? ChangeNoteAsync(n, r => { r.ActionWhat = null; r.ActionBy = null; r.ActionDue = null; })
            : Task.CompletedTask;
    }

    /// <summary>Who an action point is for, or when it falls due - kept as it stands.</summary>
    private Task ActionPartAsync(ApptSupervisionNoteDto n, int? by = null, DateTime? due = null)
    {
        // A change on a note other than the one being drafted starts that note's own draft.
        if (_actionDraft != n.Id) (_actionDraft, _actionWhat, _actionBy, _actionDue) = (n.Id, null, null, null);
        if (by is not null) _actionBy = by;
        if (due is not null) _actionDue = due;
        // A change of person or date is held locally until there are words for the action point.
        // Only then is it saved.
        return string.IsNullOrWhiteSpace(_actionWhat ?? n.ActionWhat) ? Task.CompletedTask : SaveActionAsync(n);
    }

    /// <summary>Put one of the journals behind the next note - about that client, and onto its goal.</summary>
    private void NoteThisJournal(ApptSupervisionJournalDto j)
        => Link(new Quote($"{j.Date.ToString("d MMM", RosterView.En)} journal · {j.Head}", "journal", j.Id.ToString(),
            "c" + j.ClientId, true, j.GoalId, false, null));

    /// <summary>Put one of the person's goals behind the next note.</summary>
    private void NoteThisGoal(ApptSupervisionGoalDto g)
        => Link(new Quote($"Goal · {g.Goal}", "goal", g.Id.ToString(), "c" + g.ClientId,
            true, g.Id, false, null));

    /// <summary>Put a shift behind the next note, about the client named on it.</summary>
    private void NoteThisVisit(ApptSupervisionVisitDto v)
        => Link(new Quote($"Shift · {SupervisionView.Day(v.Start)} · {SupervisionView.First(v.ClientName)}", "visit", v.Key,
            "c" + v.ClientId, false, null, false, null));

    /// <summary>One of the staff member's records, carried onto this supervision.</summary>
    private void NoteThisRecord(ApptSupervisionPageDto p, ApptSupervisionStaffRecordDto x)
        => Link(new Quote($"Record · {x.Name} · {x.State}", "record", x.Key, "staff",
            false, null,
            x.Key == "review",
            // A police check or first aid refresher that warns comes with an action point.
            x.Key == "police" && x.Tone == "warn" ? "Renew the police check"
                : x.Key == "firstaid" && x.Tone == "warn" ? "Book the first aid refresher" : null));

    /// <summary>
    /// Put a record behind the note next saved - switches what the note is about to match,
    /// and drops a level of support picked from a different list.
    /// </summary>
    private void Link(Quote q)
    {
        _quote = q;
        // With no page loaded, the support level cannot be compared, so it is left as it stands.
        if (_page is not { } a) { _aboutChoice = q.About; KeepDraft(); return; }
        // The support-level comparison must run before the pick moves, because AboutValue reads
        // the current pick.
        if (!ReferenceEquals(TypesFor(a, AboutValue(a)), TypesFor(a, q.About))) _typeChoice = null;
        _aboutChoice = q.About;
        KeepDraft();
    }

    /// <summary>The person currently picked.</summary>
    private ApptSupervisionRowDto? Picked(ApptSupervisionPageDto p)
        => p.People.FirstOrDefault(r => r.Id == _sel);

    /// <summary>Share which person is open, so the others read along - only from a manager, while the supervision is live.</summary>
    private async Task ShareFocusAsync()
    {
        // A negative selection means nothing is shared.
        if (_page is not { IsManager: true } p || !SupervisionRules.Live(p.Stage) || _sel < 0) return;
        var staff = StaffOf(p);
        var key = $"{p.Key}|{staff}|{_sel}";
        // The same person, staff member and supervision are not sent twice. The key is cleared on
        // failure so that the next pick tries again.
        if (key == _focusShared) return;
        _focusShared = key;
        try { await Api.SetSupervisionFocusAsync(new() { Key = p.Key, Person = _sel, Staff = staff }); }
        catch (Exception) { _focusShared = null; }    // best effort - reading along is not available
    }

    /// <summary>Pick one of the people, and share that pick.</summary>
    private async Task Pick(int id)
    {
        _sel = id; _why = null; _jform = null; _openRecord = null;
        await ShareFocusAsync();
        // The staff record is only for the staff member; anyone else opens on the journals.
        if (_kind is not null)
        {
            // The staff record list is kept only for the staff member's own id. Picking anyone
            // else moves the open list to the journals.
            if (_page is { } p && _kind == "record" && id != p.Staff.Id) _kind = "journals";
            await LoadRecordsAsync();
        }
    }

    private List<(string Users, bool Fold, List<ApptSupervisionRowDto> People)> Groups(ApptSupervisionPageDto p)
    {
        var q = _find.Trim();
        var g = new List<(string, bool, List<ApptSupervisionRowDto>)>();
        var recent = p.People.Where(r => r.Recent && (q.Length == 0 || Claim.Has(r.Id) || r.Name.Contains(q, StringComparison.CurrentCultureIgnoreCase))).ToList();
        var more = p.People.Where(r => !r.Recent && (q.Length == 0 || Claim.Has(r.Id) || r.Name.Contains(q, StringComparison.CurrentCultureIgnoreCase))).ToList();
        // With no search, the staff member comes first.
        if (q.Length == 0)
        {
            var doing = p.People.FirstOrDefault(r => r.IsStaff);
            // A search hides the separate staff-member group, so the staff member shows only where
            // the name matches.
            if (doing is not null) g.Add(("The staff member", false, [doing]));
        }
        // The recent group folds only while a search is typed. The older group is always folded.
        if (recent.Count > 0) g.Add(("Worked with in the last 2 weeks", q.Length > 0, recent));
        if (more.Count > 0) g.Add(("Not in the last 2 weeks", true, more));
        return g;
    }

    /// <summary>Every sign that turns up in the lists, once each - to say what it means.</summary>
    private List<(string Icon, string Tone)> SymbolKey(ApptSupervisionPageDto p)
    {
        var seen = new List<(string Icon, string Tone)>();
        foreach (var (_, _, people) in Groups(p))
            foreach (var f in people.SelectMany(r => r.Flags))
                if (seen.All(s => s.Icon != f.Icon)) seen.Add((f.Icon, f.Tone));
        return seen;
    }

    /// <summary>The words on the control that opens each list.</summary>
    private static string ShowWords(string view, ApptSupervisionPageDto p) => view switch
    {
        "journals" => "Show the journals",
        "notes" => "Show the notes",
        "goals" => "Show the goals",
        "visits" => "Show the shifts",
        "record" => $"Show {p.Staff.First}'s record",
        _ => "Show the records",
    };

    /// <summary>
    /// Open one of the lists below the note desk, or close it again.
    /// </summary>
    private async Task ToggleKindAsync(string kind)
    {
        if (_kind == kind) { CloseRecords(); return; }
        _kind = kind; _openRecord = null; _jform = null;
        await LoadRecordsAsync();
    }

    /// <summary>Open a list with one of its records expanded.</summary>
    private async Task OpenKindAsync(string view, string openKey)
    {
        _kind = view; _jform = null;
        await LoadRecordsAsync();
        // The expanded record is set only after the load, so the list it belongs to is already
        // showing.
        _openRecord = openKey;
    }

    private void CloseRecords() { _kind = null; _records = null; _openRecord = null; _jform = null; }

    /// <summary>Look at every client, with nobody picked.</summary>
    private async Task AllClientsAsync()
    {
        // Zero means everyone, which is distinct from the negative value that stops sharing.
        _sel = 0; _why = null;
        await ShareFocusAsync();
        // The staff record belongs to one person; with everyone in view the journals open instead.
        if (_kind == "record") _kind = "journals";
        await LoadRecordsAsync();
    }

    /// <summary>
    /// Fetch what the open list shows - for the person picked, or for everyone.
    /// </summary>
    private async Task LoadRecordsAsync()
    {
        if (_page is not { } p || _kind is not { } view) return;
        // The old list is cleared first, so records from the previous person never show while the
        // new ones load.
        _records = null;
        // A negative selection is sent as zero, everyone.
        try { _records = await Api.GetSupervisionRecordsAsync(p.Key, Math.Max(0, _sel), view, StaffOf(p)); }
        catch (Exception e) { _problem = e.Message; }
    }

    /// <summary>
    /// Open the journals with one of them expanded.
    /// </summary>
    private async Task ShowJournalAsync(int journalId)
    {
        _kind = "journals";
        await LoadRecordsAsync();
        _openRecord = "j" + journalId;
    }

    private Task JournalAsync(int journalId, JournalAct act)
    {
        if (_page is not { } p) return Task.CompletedTask;
        // Text being edited is sent only when the open form is for this journal. Otherwise null is
        // sent.
        var text = _jform is { } f && f.Id == journalId ? f.Text : null;
        var req = new ApptSupervisionJournalRequest { Key = p.Key, Text = text, Approve = act == JournalAct.SaveApprove };
        Func<Task<ApptSupervisionResultDto>> write = act switch
        {
            JournalAct.Approve => () => Api.ApproveSupervisionJournalAsync(journalId, req),
            JournalAct.Return => () => Api.ReturnSupervisionJournalAsync(journalId, req),
            _ => () => Api.EditSupervisionJournalAsync(journalId, req),
        };
        return DoJournalAsync(write);
    }

    private async Task DoJournalAsync(Func<Task<ApptSupervisionResultDto>> write)
    {
        await WriteAsync(write, reloadRecords: true);
        // The journal form stays open after a failed write, so the edit is not lost.
        if (_problem is null) _jform = null;
    }
}
