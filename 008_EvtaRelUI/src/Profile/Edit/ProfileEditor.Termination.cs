using System.Text.Json;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Profile;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Replay;
using Raldalio.Core.Time;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Offline;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>Read the facts a termination or rehire is confirmed against. Done once the named user is known.</summary>
    public async Task<string?> PrepareLifecycleAsync(UserDetailDto u)
    {
        try
        {
            // A null answer becomes empty facts, so the screens still build with "Not recorded"
            // lines.
            _lifecycle = await _apiClient.GetLifecycleFactsAsync(u.Id) ?? new LifecycleFactsDto();
            // Remembered so the builders can tell that these facts belong to this user.
            _lifecycleFor = u.Id;
        }
        catch (Exception ex)
        {
            // Cleared on failure, so the screens stay unbuilt rather than using facts from another
            // person.
            _lifecycle = null;
            return ex.ToUserMessage();
        }
        // A count of documents is shown on a rehire's confirmation. A failure here must never keep the screen
        // from showing, so it is the only read that is allowed to fail quietly.
        try
        {
            var docs = await _apiClient.GetDocumentsForEntityAsync("User", u.Id.ToString());
            _documentCount = docs.Count;
        }
        catch
        {
            // Null hides the documents line instead of showing a count of zero.
            _documentCount = null;
        }
        return null;
    }

    /// <summary>Why a Rehire cannot be confirmed yet, if it cannot — read from the same lists the rehire screen is
    /// built from. Null when it can be confirmed now.</summary>
    public string? RehireBlocker(UserDetailDto u) =>
        _teams is null
            ? "The team list could not be read, and a rehire puts them on a team. Try again in a moment."
            : _assignableRoles is null ? "The positions could not be read. Try again in a moment." : null;

    private bool BuildWithdraw(UserDetailDto u)
    {
        if (u.UserType != UserType.Staff || u.Status == UserStatus.SeparatedAdmin) return false;
        // The facts must have been read for this same user. Facts left over from another profile
        // would misstate the request.
        if (u.TerminationDate is not { } date || _lifecycle is not { } facts || _lifecycleFor != u.Id) return false;

        Eyebrow = "Termination";
        SaveLabel = "Withdraw the request";
        var name = u.PreferredName is { Length: > 0 } p ? p : u.FirstName;
        // The effective date from the lifecycle facts wins over the date on the record when it is
        // a real date.
        var effective = ProfileFormat.RealDate(facts.EffectiveDate) ?? date;
        SetHead(
            "Withdraw the request",
            RehireFacts.RequestedLine(facts),
            effective.Date >= NzClock.Today
                ? $"Sign-in ends the day after the effective date, so {name} can still sign in. "
                  + "Withdrawing clears both dates and the request."
                : $"{name}'s access ended when the effective date passed. Withdrawing clears both dates "
                  + "and the request, and gives their sign-in back.");

        Items.Add(new GroupHead("The request being withdrawn"));
        Items.Add(new FieldRow(new LockedField("Reason given", ReasonGiven(u, facts) ?? "None given") { Prose = true }));
        Items.Add(new FieldRow(
            new LockedField("Last working day", ProfileFormat.RealDate(facts.LastWorkingDay) is { } l ? Long(l) : "Not recorded"),
            new LockedField("Effective date", Long(effective))));

        Items.Add(new GroupHead("Why it is being withdrawn"));
        var reason = new SelectField(
            "Reason",
            TerminationWithdrawalReasons.All.Select(r => TerminationWithdrawalReasons.Label(r)).ToList(),
            null, false, "Required");
        var note = new AreaField("Note", null, "Kept exactly as written. Up to 500 characters.") { Verbatim = true };
        Items.Add(new FieldRow(reason));
        Items.Add(new FieldRow(note));

        // Refuse before anything is sent: a reason is always required.
        _refuse = () => reason.SelectedIndex >= 0 ? null : "Choose why the request is being withdrawn.";

        _commit = async () =>
        {
            // Checked again at commit, because the commit can run without the refusal check before
            // it.
            if (reason.SelectedIndex < 0) return "Choose why the request is being withdrawn.";
            try
            {
                await _apiClient.CancelTerminationAsync(u.Id, new CancelTerminationRequest
                {
                    Reason = TerminationWithdrawalReasons.All[reason.SelectedIndex],
                    Note = note.Value.Length == 0 ? null : note.Value,
                });
                return null;
            }
            catch (Exception ex) when (ex.IsRefusal()) { return Refused(ex); }
        };
        return true;
    }

    private bool BuildRehire(UserDetailDto u)
    {
        // Rehire applies only to staff who have been separated. Withdraw, by contrast, requires
        // that they are not.
        if (u.UserType != UserType.Staff || u.Status != UserStatus.SeparatedAdmin) return false;
        // Rehire needs the teams and positions. Without them RehireBlocker explains why the screen
        // is absent.
        if (_lifecycle is not { } facts || _lifecycleFor != u.Id || _teams is null || _assignableRoles is null) return false;
        // The termination date is preferred, and the time it was recorded is the fallback.
        if ((u.TerminationDate ?? u.TerminatedAt) is not { } ended) return false;

        Eyebrow = "Termination";
        SaveLabel = "Rehire";
        SetHead(
            $"Rehire {u.FullName}",
            $"Terminated {Long(ended)}. The engagement that ended stays on the record.",
            "An administrator restores their sign-in in the Admin centre; this does not.");

        Items.Add(new GroupHead("The engagement that ended"));
        Items.Add(new FieldRow(
            new LockedField("Ended", Long(ended)),
            new LockedField("Last working day", ProfileFormat.RealDate(facts.LastWorkingDay) is { } l ? Long(l) : "Not recorded")));
        Items.Add(new FieldRow(new LockedField("Reason given", ReasonGiven(u, facts) ?? "None given") { Prose = true }));
        Items.Add(new FieldRow(new LockedField("Confirmed by", RehireFacts.ConfirmedLine(facts))));

        Items.Add(new GroupHead("The new engagement"));
        var start = new DateField("Start date", null, true, $"After {ended.ToString("d MMM yyyy", NzCulture.Nz)}, when the last one ended.");
        var (employmentType, employmentTypeValues) = EnumSelect(
            "Employment type",
            u.StaffDetails?.EmploymentType, required: true,
            note: "Casual is a pay basis, set on Human resources.");
        // Broker-level positions are never offered on rehire. Sorting by rank gives the same order
        // as the index used at commit.
        var roles = _assignableRoles!.Where(r => r.AuthorityLevel != AuthorityLevel.Broker).OrderBy(r => r.Rank).ToList();
        var position = new SelectField(
            "Position", roles.Select(r => r.RoleName).ToList(),
            // The position they left is chosen when it is still on this list.
            roles.Any(r => r.RoleName == u.RoleName) ? u.RoleName : null,
            required: true);
        // The primary team they held before, else the primary team still on their record. A team that has since been
        // archived is named rather than dropped.
        var team = PrimaryTeamQuestion(
            u.PreviousPrimaryTeamId ?? u.Teams.FirstOrDefault(t => t.IsPrimaryTeam)?.TeamId,
            "Pick the team they return to. Nobody comes back without a team.",
            name => $"Their previous team, {name}, has been archived since, so pick the team they return to.",
            previousHint: "The team they held before.");
        Items.Add(new FieldRow(start));
        Items.Add(new FieldRow(employmentType));
        Items.Add(new FieldRow(position, team.Field));
        Items.Add(new FieldRow(new LockedField("Staff ID", u.StaffDetails?.EmployeeId is { Length: > 0 } id ? $"{id} — kept from the previous engagement" : "Not recorded")));

        Items.Add(new GroupHead("What comes back with them"));
        Items.Add(new FieldRow(new LockedField(
            "Credentials",
            RehireFacts.CredentialsLine(u.StaffDetails, CanSeeHumanResources, NzClock.Today))));
        if (_documentCount is { } count)
            Items.Add(new FieldRow(new LockedField("Documents", RehireFacts.DocumentsLine(count))));

        _commit = async () =>
        {
            if (!start.TryParse(out var parsed))
                return "The start date does not read as a date.";
            if (parsed is not { } date)
                return "Give the date the new engagement starts.";
            // An employment type that maps to no value counts as not picked.
            if (employmentType.SelectedIndex < 0 || employmentTypeValues[employmentType.SelectedIndex] is not { } et)
                return "Pick the employment type.";
            if (position.SelectedIndex < 0) return "Pick the position.";
            if (team.SelectedId is not { } teamId) return "Pick the team they return to.";
            // Compared by date only, so a start on the same day it ended is refused. For example,
            // an end on 3 Mar allows a start of 4 Mar at the earliest.
            if (date.Date <= ended.Date)
                return $"The new engagement has to start after the one that ended on {Long(ended)}.";
            try
            {
                await _apiClient.RehireAsync(u.Id, new RehireRequest
                {
                    StartDate = date,
                    EmploymentType = et,
                    PositionId = roles[position.SelectedIndex].Id,
                    PrimaryTeamId = teamId,
                });
                return null;
            }
            catch (Exception ex) when (ex.IsRefusal()) { return Refused(ex); }
        };
        return true;
    }

    /// <summary>The reason recorded on the termination request, else the one on the record, else that none was given —
    /// which is itself something to say before a decision is made on it.</summary>
    private static string? ReasonGiven(UserDetailDto u, LifecycleFactsDto facts)
    {
        var reason = facts.Reason ?? u.TerminationReason;
        // A blank or whitespace reason counts as none given.
        return string.IsNullOrWhiteSpace(reason) ? "None given" : reason;
    }

    /// <summary>Whether the view of a note that did not land may be edited, to reach the note that was sent already. A
    /// screen that keeps one note open may; anywhere else it must not.</summary>
    public bool EditNoteAfterResend { get; set; }

    /// <summary>Which location was open, for the key behind a held note. Its identity, never the name taken from it.</summary>
    public Func<Guid?>? Tenant { get; set; }

    /// <summary>Where a note that cannot be sent is kept. Absent when the connection failure is reported as it
    /// always has been.</summary>
    public IHeldNoteKeeper? HeldNotes { get; set; }

    /// <summary>What happened when the note was last kept after a failed send. Null until then, and cleared when a new
    /// note is opened or another send begins.</summary>
    public HoldResult? NoteHold { get; private set; }

    /// <summary>Passes the kept note's item on.</summary>
    private void OnNoteKept(Guid itemId) => KeptAsItem(itemId);

    public void SetNotes(PersonNotesDto notes) => _notes = notes;

    private PersonNoteDto? Note(int id) => _notes?.Notes.FirstOrDefault(n => n.Id == id);

    /// <summary>A note being added, or one already on the record. One screen: the words are the same, and what it is
    /// kept under, which category, and who may read it are the choices on both.</summary>
    private bool BuildNote(UserDetailDto user, string key)
    {
        if (_notes is not { } notes) return false;
        var adding = key == "new";
        PersonNoteDto? current = null;
        if (!adding)
        {
            // A key that is not a number, or names a note not on the list, builds no screen.
            if (!int.TryParse(key, out var noteId) || Note(noteId) is not { } found) return false;
            current = found;
        }
        else if (!notes.CanAdd)
        {
            return false;
        }

        // A note has words of its own length, and it reads beside the category and who may read it, which are short ones.
        IsWide = true;
        MarkAdd(adding);

        if (current is null)
        {
            // A new note gets a fresh key and clears every trace of an earlier send. Otherwise a
            // new note could be matched to an older one on the server.
            _noteKey = Guid.NewGuid().ToString();
            _noteSent = null;
            _noteMayHaveLanded = false;
            _noteLanded = null;
            _noteKeyUsed = false;
            NoteHold = null;
            // Only a new note parks and restores its sending state. Edits carry no key.
            _holdExtras = HoldNoteSending;
            _restoreExtras = RestoreNoteSending;
            SetHead("New note", null, null);
        }
        else
        {
            SetHead(current.Title, NoteByline(current), NoteEditRules.HeadLine(current));
        }

        var categories = NoteEditRules.Categories(notes, current);
        var category = new SelectField("Category", categories.Select(c => c.Item2).ToList(), current?.CategoryName, required: true);

        // The widest of the tiers this person is allowed, chosen by default.
        var tiers = NoteEditRules.Tiers(notes, current);
        SelectField? tier = null;
        // With a single tier there is nothing to choose. The request then names no tier, and the
        // server's default applies.
        if (tiers.Count > 1)
            tier = new SelectField(
                "Who can read this",
                tiers.Select(t => t.Item2).ToList(),
                current?.TierName ?? tiers[0].Item2,
                required: true);

        var title = new TextField("Title", current?.Title, required: true, note: adding ? "One line. What the note is about." : null);
        var body = new AreaField("Note", current?.Body, null, true) { Big = true };
        Items.Add(new FieldRow(title));
        Items.Add(new FieldRow(category));
        if (tier is not null) Items.Add(new FieldRow(tier));
        // Only one tier to offer: an existing note's view still says which it is.
        else if (_buildingNoteView && current is not null) Items.Add(new FieldRow(new LockedField("Who can read this", current.TierName)));
        Items.Add(new FieldRow(body));

        if (current is null)
            // What the note is listed as while it is kept: its kind, the category and who may read it, and its first line.
            _heldAs = () =>
            {
                // A lone tier is still named in the listing, though no field was shown for it.
                var chosenTier = tier is { SelectedIndex: >= 0 } chosen
                    ? tiers[chosen.SelectedIndex].Item2
                    : tiers.Count == 1 ? tiers[0].Item2 : null;
                return new HeldAs(
                    HeldWorkKind.Note,
                    "Note",
                    string.Join(" · ", new[] { category.Selected, chosenTier }.Where(s => !string.IsNullOrWhiteSpace(s))),
                    HeldWorkRules.FirstLine(title.Value) ?? HeldWorkRules.FirstLine(body.Value));
            };

        // Delete is offered only where the note's rules allow it, and never while adding.
        if (current is not null && NoteEditRules.Offers(current))
            Ending("Delete", $"deletenote:{current.Id}");

        _commit = async () =>
        {
            // The category is the only choice checked here. The title and body are left to the
            // server.
            if (category.SelectedIndex < 0) return "Pick a category.";
            var request = new SavePersonNoteRequest
            {
                Title = title.Blank ?? string.Empty,
                Body = body.Value,
                CategoryId = categories[category.SelectedIndex].Item1,
                NoteTierId = tier is { SelectedIndex: >= 0 } chosen ? tiers[chosen.SelectedIndex].Item1 : null,
                IdempotencyKey = current is null ? _noteKey : null,
            };
            try
            {
                if (current is null) return await AddNoteAsync(user, request);
                await _apiClient.UpdatePersonNoteAsync(user.Id, current.Id, request);
                return null;
            }
            catch (Exception ex) { return Said(ex); }
        };
        return true;
    }

    /// <summary>Adding a note. The key never changes, so the server recognises a resend, and what is sent again is the
    /// copy sent before, never the words now in the box. When the note that comes back differs from the words typed,
    /// it is edited to them only where the screen keeps the note open.</summary>
    private async Task<string?> AddNoteAsync(UserDetailDto user, SavePersonNoteRequest typed)
    {
        // Once the keyed note is known to have landed, further saves edit that note instead of
        // creating it again. They go without a key, because the edit is not a create that could be
        // repeated.
        if (_noteLanded is { } landed)
        {
            await _apiClient.UpdatePersonNoteAsync(user.Id, landed, Unkeyed(typed));
            return null;
        }
        // A resend always carries the copy first sent under this key, never the words now in the
        // box, so the server can match it to the first attempt. The first attempt is kept in
        // _noteSent until the outcome is settled.
        var send = _noteSent ?? typed;
        _noteSent = send;
        // Parked before the send, so that if the page is lost mid-request, the copy that may have
        // landed is what a reload resends.
        HoldDraft();
        // Whose the session is, read at the moment this request is about to go, for a note that has to be kept.
        var sentOn = HeldNoteSignInNow();
        // Cleared so that an earlier hold's message does not show beside this attempt's outcome.
        NoteHold = null;

        PersonNoteDto note;
        try { note = await _apiClient.CreatePersonNoteAsync(user.Id, send); }
        catch (Exception ex)
        {
            // A note kept for later may still have reached the server, so the copy and key stay
            // for a resend. A settled failure frees the key's copy so the next attempt sends the
            // words then typed. Any other failure is treated as possibly landed.
            if (await KeptAsHeldWorkAsync(user, send, ex, sentOn))
                _noteMayHaveLanded = true;
            else if (Settles(ex, _noteMayHaveLanded)) { _noteSent = null; _noteMayHaveLanded = false; }
            else _noteMayHaveLanded = true;
            // The held state is parked again after the flags change, so a reload resumes with the
            // same copy and key.
            HoldDraft();
            // The failure is rethrown so the commit reports it through Said. The state above is
            // already saved.
            throw;
        }
        _noteSent = null;
        _noteMayHaveLanded = false;

        // The key was already spent on an earlier note whose words differed. A later success under
        // it means the server matched a resend, so the result counts only if it holds the words
        // typed now.
        if (_noteKeyUsed)
        {
            // A later kept copy that the server treated as a resend comes back under the key that first time. It is
            // only that when its words are the same; otherwise they would be lost without a word.
            if (Holds(note, typed)) return null;
            HoldDraft();
            return "This note was already sent with different words, so it was not added again. Copy your words, "
                 + "then add them as a new note or as an edit of the note that was sent.";
        }
        // The copy sent matches what is in the box, so the note that came back is the one wanted.
        if (SameNote(send, typed)) return null;
        // The server returned the note first sent under this key. Only a screen that keeps the note open edits it to
        // the words now typed.
        if (EditNoteAfterResend && Holds(note, send))
        {
            // Recorded before the edit goes out. If the edit fails, the next save goes to the
            // update branch above and does not create a second note.
            _noteLanded = note.Id;
            HoldDraft();
            await _apiClient.UpdatePersonNoteAsync(user.Id, note.Id, Unkeyed(typed));
            return null;
        }
        // From here on, a success under this key means the server matched the first note, not that
        // the current words were added.
        _noteKeyUsed = true;
        HoldDraft();
        return "This note was already sent with different words, so it was not added again. Copy your words, "
             + "then add them as a new note or as an edit of the note that was sent.";
    }

    /// <summary>Keeps a note that could not be sent because the connection or the server failed, so nobody's words are
    /// lost. Kept with this note's own key and the session it was sent under. False where no keeper is on, nobody is
    /// signed in, the failure is of another kind, or the words could not be kept.</summary>
    private async Task<bool> KeptAsHeldWorkAsync(
        UserDetailDto user, SavePersonNoteRequest send, Exception failure, HeldNoteSignIn? sentOn)
    {
        // Only a connection or server failure is kept. A refusal is an answer, and keeping it
        // would resend something already turned down. Without a viewer or a session read at send
        // time there is nobody to keep it for.
        if (HeldNotes is not { IsOn: true } keeper
            || ViewerUserId is not { } viewer
            || sentOn is null
            || failure is not ConnectivityException { Kind: ConnectivityKind.Connection or ConnectivityKind.Server }) return false;

        var (category, tier) = NoteLabels(send);
        HoldResult result;
        try
        {
            result = await keeper.KeepAsync(new HeldNoteToKeep(
                viewer, user.Id, user.UserType, PersonName(user),
                category, tier, send, sentOn), CancellationToken.None);
        }
        catch (Exception)
        {
            // A keeper that throws is reported as not kept, so the caller falls back to the
            // ordinary failure handling.
            NoteHold = HoldResult.NotKept("It could not be sealed.");
            return false;
        }
        NoteHold = result;
        // Only a kept note with an item id is passed on. A kept result without one is still
        // reported as kept.
        if (result.Kept && result.ItemId is { } itemId) OnNoteKept(itemId);
        return result.Kept;
    }

    /// <summary>Who is signed in at the instant a send is about to go. Null where holding is off or the read fails.</summary>
    private HeldNoteSignIn? HeldNoteSignInNow()
    {
        // Any failure in reading the session gives null, which later stops the note from being
        // kept. It never stops the send.
        if (HeldNotes is not { IsOn: true } keeper) return null;
        try { return keeper.SignedInNow(); }
        catch (Exception) { return null; }
    }

    /// <summary>What the chosen category and tier are called, for the list of kept notes. With no tier chosen, the first
    /// of those that may be written.</summary>
    private (string? Category, string? Tier) NoteLabels(SavePersonNoteRequest send)
    {
        var category = _notes?.Categories.FirstOrDefault(c => c.Id == send.CategoryId)?.Name;
        var tiers = _notes?.WritableTiers;
        // With no tier named, the label is the first writable tier. A request is meant to default
        // to the widest, so this label assumes that the first listed tier is the widest.
        var tier = send.NoteTierId is { } id
            ? tiers?.FirstOrDefault(t => t.Id == id)?.Name
            : tiers?.FirstOrDefault()?.Name;
        return (category, tier);
    }

    /// <summary>What to call the person the note is about: the shown name, else the full name.</summary>
    private static string PersonName(UserDetailDto user) => user.ShownName() is { Length: > 0 } k ? k : user.FullName;

    /// <summary>Whether a failure no longer needs what was sent: either it definitely sent nothing, or it is a refusal
    /// that settles the attempt.</summary>
    private static bool Settles(Exception ex, bool earlierMayHaveLanded) =>
        earlierMayHaveLanded
            ? ex is ApiException { IsRefusal: true, ErrorCode: var code }
                && NoteAddCodes.AfterKeyLookup(code)
            : ex is ConnectivityException { NothingSent: true } || (ex.IsRefusal() && ex is not ApiException
                { ErrorCode: "BUSY_TRY_AGAIN" or "WAITING_FOR_RALDALIO" });

    /// <summary>Same note means the same Title (normalised), the same Body (normalised word-for-word) and the same
    /// category and tier choice.</summary>
    public static bool SameNote(SavePersonNoteRequest a, SavePersonNoteRequest b) =>
        NoteContent.Title(a.Title) == NoteContent.Title(b.Title)
        && NoteContent.Words(a.Body) == NoteContent.Words(b.Body)
        && a.CategoryId == b.CategoryId
        && a.NoteTierId == b.NoteTierId;

    /// <summary>Whether the note read back holds what was sent: the same title and words (normalised), the same category,
    /// and the tier that was named — or, where none was named, the widest.</summary>
    public static bool Holds(PersonNoteDto note, SavePersonNoteRequest request) =>
        NoteContent.Title(note.Title) == NoteContent.Title(request.Title)
        && NoteContent.Words(note.Body) == NoteContent.Words(request.Body)
        && note.CategoryId == request.CategoryId
        && (request.NoteTierId is { } tier ? note.TierId == tier : note.IsWidest);

    /// <summary>
    /// A copy without the idempotency key, for edits. The key belongs only to the create.
    /// </summary>
    private static SavePersonNoteRequest Unkeyed(SavePersonNoteRequest request) => new()
    {
        Title = request.Title, Body = request.Body, CategoryId = request.CategoryId, NoteTierId = request.NoteTierId,
    };

    /// <summary>Which location was open, and which person, for the key behind a held note. The location's identity,
    /// never its name.</summary>
    private string NoteFor() => $"{Tenant?.Invoke()?.ToString("N") ?? "-"}:{_user?.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)}";

    /// <summary>Parks the note's key, the copy being sent, the note it landed as, whether its key was used already, and
    /// whom it is for, with the dialog's held state.</summary>
    private void HoldNoteSending(Dictionary<string, string?> values)
    {
        // Each value is written only when set. A reload that finds no entry takes the field as
        // unset.
        if (_noteKey is not null) values[NoteKeyHeld] = _noteKey;
        if (_noteSent is not null)
            values[NoteSentHeld] = JsonSerializer.Serialize(_noteSent);
        if (_noteLanded is { } landed)
            values[NoteLandedHeld] = landed.ToString(System.Globalization.CultureInfo.InvariantCulture);
        if (_noteKeyUsed) values[NoteKeyUsedHeld] = "1";
        // Always written, so that held state restored under another location or person can be told
        // apart from this one.
        values[NoteForHeld] = NoteFor();
    }
}
