using System.Globalization;
using System.Text.Json;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using EvtaRel.UI.Services.Drafts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    public DraftRestore RestoredDraft { get; private set; }

    public DraftKeeping Keeping { get; private set; }

    /// <summary>
    /// Hands the section's in-progress form to <paramref name="drafts"/>, so leaving the page
    /// without saving loses nothing. <paramref name="tenantId"/> is the tenant this session carries.
    /// </summary>
    public void UseDrafts(IDraftStore drafts, Guid? tenantId = null)
    {
        _drafts = drafts;
        _draftTenant = tenantId;
        // Drafts left by earlier builds that held a bank account, or nothing but never-kept fields, are cleared.
        try
        {
            // A failure while clearing is swallowed, so the store is still taken on.
            drafts.ClearWhere(scope => ProfileSectionDraft.HeldABankAccount(scope) || ProfileSectionDraft.HeldOnlyNeverList(scope));
        }
        catch { }
    }

    // Whether this section keeps drafts at all: none where it holds an address or a bank account.
    private bool SectionIsDrafted
    {
        get
        {
            if (_holdsBankAccount) return false;
            return !AllFields().Any(f => f is AddressField or BankAccountField);
        }
    }

    private static bool Holdable(EditField field)
        => field is TextField or AreaField or DateField or SelectField or ChipsField or ToggleField;

    // Every field on the page once - AllFields() can report the same field more than once.
    private List<EditField> DraftFields()
    {
        var seen = new HashSet<EditField>(ReferenceEqualityComparer.Instance);
        // HashSet.Add is false on a repeat, so only the first report of each field is kept, in its
        // first order.
        return AllFields().Where(seen.Add).ToList();
    }

    private string DraftSummary(Raldalio.Application.DTOs.Users.UserDetailDto user)
    {
        var name = user.ShownName();
        // For example "Sam Lee" and "Contact" give "Sam Lee — contact". With no shown name, the
        // title alone is used.
        return string.IsNullOrEmpty(name) ? Title : name + " — " + Title.ToLowerInvariant();
    }

    // Lays back what this browser holds for the person and section, once their details are in.
    private void RestoreDraft(Raldalio.Application.DTOs.Users.UserDetailDto user)
    {
        _draftScope = null;
        _opened = null;
        _openedShape = string.Empty;
        _notRestored = new List<HeldField>();
        RestoredDraft = null;
        if (_drafts == null) return;
        var own = DraftScope.ForProfileEdit(_draftTenant, user.Id, _scope);
        if (!SectionIsDrafted)
        {
            ClearHeld(own);
            // The tenantless row for this person and section goes too, so an undrafted section
            // leaves nothing behind.
            if (_draftTenant is not null) ClearHeld(DraftScope.ForProfileEdit(user.Id, _scope));
            return;
        }
        _draftScope = own;

        var fields = DraftFields();
        var places = ProfileSectionDraft.Places(fields.Select(f => f.Label));
        _opened = new Dictionary<EditField, OpenedField>(ReferenceEqualityComparer.Instance);
        // Places yields one entry per label in the same order, so index i pairs each field with
        // its own place. Repeated labels are told apart by their place.
        for (var i = 0; i < fields.Count; i++) _opened[fields[i]] = new OpenedField(places[i], fields[i].Raw);
        _openedShape = ProfileSectionDraft.ShapeOf(fields.Select(f => (f.Label, f.Entry)));

        // The tenant's own row first. Where there is none, one kept without the tenant.
        var source = own;
        var stored = Stored(own);
        if (stored is null && _draftTenant is not null)
        {
            var before = Stored(DraftScope.ForProfileEdit(user.Id, _scope));
            // source remembers where the row came from, so that row can be cleared once it has
            // moved.
            if (before is not null) { stored = before.Value; source = DraftScope.ForProfileEdit(user.Id, _scope); }
        }
        if (stored is not { } element) return;
        var held = ProfileSectionDraft.Read(element);
        // A row that cannot be read as a draft is cleared, so it is not tried again on the next
        // visit.
        if (held is null) { _drafts.Clear(source); return; }
        // A row with a Format above 2 is left in storage as it is, not cleared. Only a row that
        // cannot be read at all is dropped above.
        if (held.Format > 2) return;

        // Extras first, so a picker that is drawn around them already carries what was typed.
        _restoreExtras?.Invoke(held.Extras);
        int written;
        try { written = LayBack(held, fields); }
        catch (Exception)
        {
            // The held entries could not be laid back. Say so - and show what is held rather
            // than a form that quietly reads as empty.
            _draftScope = null; _notRestored = new List<HeldField>();
            IsDirty = false; RefreshStatus();
            // Every held entry, laid back or not, is reported as not restored, with the failure
            // flag set.
            RestoredDraft = new DraftRestore(held.HeldAtUtc, 0, Array.Empty<DraftMove>(), held.Fields.Concat(held.NotRestored).ToArray(), true);
            WithoutNeverList(held, fields, source, user);
            return;
        }
        // Kept under the tenant's own row - a row from the older place moves into it.
        if (written > 0) { IsDirty = true; RefreshStatus(); }
        // Re-saves under this session's row with the held time, not now, so a moved row keeps its
        // age.
        Hold(held.HeldAtUtc);
        // The older tenantless row is cleared only after the save above, so the work is never held
        // in neither place.
        if (source != own) ClearHeld(source);
    }

    // Each held entry, to the field with its label and place.
    private int LayBack(ProfileSectionDraft held, IReadOnlyList<EditField> fields)
    {
        var opened = _opened;
        var plan = held.Plan(fields.Select(f => (opened[f].Place, f.Raw)).ToList(), _openedShape);
        var matched = fields.ToDictionary(f => opened[f].Place);

        var failed = new List<HeldField>();
        var written = new List<(EditField Field, string Value, string Base)>();
        _restoring = true;
        try
        {
            foreach (var entry in plan.Apply)
            {
                var field = matched[new FieldAt(entry.Label, entry.At)];
                written.Add((field, field.Raw, entry.Base));
                // A field that cannot take the held text is listed as not restored.
                if (!TrySet(field, entry.Current)) { written.RemoveAt(written.Count - 1); failed.Add(entry); }
            }
        }
        catch
        {
            // On a throw, fields already set are put back to their earlier raw text in reverse
            // order, so the form reads as it did before LayBack. The exception is then rethrown.
            foreach (var (field, raw, _) in Enumerable.Reverse(written)) { try { TrySet(field, raw); } catch { } }
            throw;
        }
        finally { _restoring = false; }

        // Bases move to the held originals only after every entry is set. Changes then compares
        // against what the person first opened, not against the laid-back text.
        foreach (var (opened_, _, @base) in written) opened[opened_].Base = @base;

        // A move whose field could not be set is not reported as moved.
        var movedHeld = plan.Moved.Where(m => !failed.Any(f => f.Label == m.Label && f.At == m.At)).ToList();
        var notHeld = held.NotRestored.Concat(plan.NotRestored).Concat(failed).ToList();
        // Fields never kept offline are not carried on in what is held.
        var never = NeverLabels(fields);
        _notRestored = notHeld.Where(f => !never.Contains(f.Label)).ToList();
        // RestoredDraft reports every entry not laid back, never-kept ones included. _notRestored
        // leaves those out, so they are not written to this browser again.
        RestoredDraft = new DraftRestore(held.HeldAtUtc, written.Count, movedHeld, notHeld, false);
        return written.Count;
    }

    private static HashSet<string> NeverLabels(IEnumerable<EditField> fields)
        => fields.Where(static f => f.NeverOffline).Select(static f => f.Label).ToHashSet(StringComparer.Ordinal);

    // Drops never-kept fields from a held copy that could not be laid back. If nothing else is
    // there, the held copy goes too.
    private void WithoutNeverList(ProfileSectionDraft held, IReadOnlyList<EditField> fields, DraftScope scope, Raldalio.Application.DTOs.Users.UserDetailDto user)
    {
        if (_drafts is null) return;
        var never = NeverLabels(fields);
        if (!held.Fields.Concat(held.NotRestored).Any(f => never.Contains(f.Label))) return;
        // The copy keeps Extras, Shape and time, and drops only the never-kept entries.
        var kept = held with { Fields = held.Fields.Where(f => !never.Contains(f.Label)).ToList(), NotRestored = held.NotRestored.Where(f => !never.Contains(f.Label)).ToList() };
        // With no fields, no not-restored entries and no extras left, the row is cleared rather
        // than saved empty.
        if (kept.Fields.Count == 0 && kept.NotRestored.Count == 0 && kept.Extras.Count == 0)
        {
            _drafts.Clear(scope);
            return;
        }
        _drafts.Save(scope, kept, DraftSummary(user));
    }

    // A kept row of drafted text. null where this browser holds none for the person and form.
    private JsonElement? Stored(DraftScope scope)
    {
        if (_drafts == null || !_drafts.Has(scope)) return null;
        var element = _drafts.Load<JsonElement>(scope);
        return element.ValueKind == JsonValueKind.Undefined ? null : element;
    }

    // Clears a held row, where there is one.
    private void ClearHeld(DraftScope scope)
    {
        if (_drafts is not null && _drafts.Has(scope)) _drafts.Clear(scope);
    }

    private static bool TrySet(EditField field, string value)
    {
        switch (field)
        {
            case TextField t: t.Set(value); return true;
            case AreaField a: a.Set(value); return true;
            case DateField d: d.Set(value); return true;
            case SelectField s: s.Set(value); return true;
            case ChipsField c: c.Set(value); return true;
            case ToggleField dr: dr.Set(value); return true;
            default: return false;
        }
    }

    // What has been typed since the form opened: the work to hold (label, place, original,
    // present state) and two kinds of changes it can not put back on a later visit -
    // NotHeld for a field that cannot be held, NeverKept for one the person can change
    // but that must not be written to this browser.
    private (List<HeldField> Fields, bool NotHeld, List<string> NeverKept) Changes()
    {
        var fields = new List<HeldField>();
        var notHeld = false;
        var neverKept = new List<string>();
        if (_opened is null) return (fields, notHeld, neverKept);

        var present = new HashSet<EditField>(ReferenceEqualityComparer.Instance);
        foreach (var field in DraftFields())
        {
            present.Add(field);
            // Holdable or not, a field never kept offline is not written to this browser, so
            // what matters is whether anything was actually entered.
            if (field.NeverOffline)
            {
                // A field with no opened entry counts as changed as soon as anything is typed in
                // it.
                var changed = _opened.TryGetValue(field, out var opened) ? field.Raw != opened.Base : field.Raw.Length > 0;
                if (changed && !neverKept.Contains(field.Label)) neverKept.Add(field.Label);
                // Typed into a field that appeared after the form opened.
                if (changed && opened is null) notHeld = true;
                continue;
            }
            // A field that appeared after opening has no place to be held under. Any text typed in
            // it cannot come back.
            if (!_opened.TryGetValue(field, out var o)) { if (field.Raw.Length > 0) notHeld = true; continue; }
            if (field.Raw == o.Base) continue;
            if (Holdable(field)) fields.Add(new HeldField(o.Place.Label, o.Place.At, o.Base, field.Raw));
            else notHeld = true; // typed into a field that cannot be held
        }
        // A field that has gone since the form opened.
        if (_opened.Keys.Any(f => !present.Contains(f))) notHeld = true;
        // Files picked or removed cannot be held.
        if (_fileGroups.Any(g => g.Pending.Count > 0 || g.Removed.Count > 0)) notHeld = true;

        return (fields, notHeld, neverKept);
    }

    // Puts the form's work in progress in the browser's storage, stamped now.
    private void HoldDraft()
    {
        // Nothing is held while held text is being laid back, or with nothing typed.
        if (_restoring || !IsDirty) return;
        Hold(DateTime.UtcNow);
    }

    // The shared part of HoldDraft and RestoreDraft.
    private void Hold(DateTime? heldAtUtc)
    {
        if (_drafts is null || _draftScope is null || _user is null) return;
        var (fields, notHeld, _) = Changes();
        // With nothing changed and nothing left over from a restore, the row is cleared rather
        // than saved empty.
        if (fields.Count == 0 && _notRestored.Count == 0) { ClearHeld(_draftScope); return; }
        var extras = new Dictionary<string, string>();
        _holdExtras?.Invoke(extras);
        _drafts.Save(_draftScope, new ProfileSectionDraft { Shape = _openedShape, HeldAtUtc = heldAtUtc, Fields = fields, NotRestored = _notRestored, Extras = extras }, DraftSummary(_user));
    }

    // What the page itself holds, however settled the store is.
    private DraftKeeping KeepingOnceWritten()
    {
        if (!IsDirty) return DraftKeeping.Nothing;
        if (_drafts is null || _draftScope is null || _opened is null) return DraftKeeping.OnlyWhileOpen;
        var (fields, notHeld, neverKept) = Changes();
        // Work that cannot be typed back is the single fact that decides what the person is told.
        if (notHeld) return DraftKeeping.OnlyWhileOpen;
        if (neverKept.Count > 0)
            return fields.Count != 0 ? DraftKeeping.PartlyKept : DraftKeeping.OnlyWhileOpen;
        return fields.Count != 0 ? DraftKeeping.Kept : DraftKeeping.Nothing;
    }

    // What the form actually has on this computer, once every save to the store has settled.
    private async Task<DraftKeeping> KeepingAsync()
    {
        var keeping = KeepingOnceWritten();
        // Only a result that claims the work is on this computer needs checking against the store.
        if (keeping is not (DraftKeeping.Kept or DraftKeeping.PartlyKept)) return keeping;
        try
        {
            // Any failure here, in the flush or in the check after it, reads as NotKept, so the
            // person is never told work is kept when that is unknown.
            await ((IDraftInventory)_drafts).FlushAsync();
            // Kept holds only if the row is really present after the flush and the store still
            // keeps work.
            return _drafts.Has(_draftScope) && _drafts.KeepsWork() ? keeping : DraftKeeping.NotKept;
        }
        catch { return DraftKeeping.NotKept; }
    }

    // Adds to the failure message what is kept of the typing.
    private async Task SayWhatIsKeptAsync()
    {
        Keeping = await KeepingAsync();
        if (SayHeld()) return;
        var line = KeepingLine(Keeping, KeptOnlyWhileOpen);
        if (line is not null) Failure = Failure + " " + line;
    }

    /// <summary>
    /// The labels of changed fields kept only while the form stays open. Empty unless the typing
    /// is partly kept.
    /// </summary>
    public IReadOnlyList<string> KeptOnlyWhileOpen =>
        Keeping == DraftKeeping.PartlyKept ? Changes().NeverKept : Array.Empty<string>();

    public static string PartlyKeptLine(IReadOnlyList<string> onlyWhileOpen) =>
        (onlyWhileOpen.Count switch
        {
            0 => "Some of your changes are",
            1 => onlyWhileOpen[0] + " is",
            _ => string.Join(", ", onlyWhileOpen.Take(onlyWhileOpen.Count - 1)) + " and " + onlyWhileOpen[^1] + " are",
        }) + " kept only while this form stays open. Your other changes are kept on this computer.";

    // The single sentence on what is kept of the typing; null where there is nothing to say.
    public static string KeepingLine(DraftKeeping keeping, IReadOnlyList<string> onlyWhileOpen = null) => keeping switch
    {
        DraftKeeping.Kept => "Your changes are kept on this computer.",
        DraftKeeping.PartlyKept => PartlyKeptLine(onlyWhileOpen ?? Array.Empty<string>()),
        DraftKeeping.NotKept => "Your changes could not be kept on this computer. Copy your text before you close this form.",
        DraftKeeping.OnlyWhileOpen => "Your changes are kept only while this form stays open.",
        _ => null,
    };

    // Drops the held copy once the work has left this form.
    private void ReleaseDraft()
    {
        _notRestored = new List<HeldField>();
        UnlistHeld();
        if (_drafts is null || _draftScope is null) return;
        _drafts.Clear(_draftScope);
    }

    /// <summary>
    /// Whether the typing here is kept on this computer, wholly or in part, once written.
    /// </summary>
    public bool KeepsTypingOnComputer =>
        _drafts is not null &&
        _draftScope is not null &&
        _opened is not null &&
        SectionIsDrafted &&
        KeepingOnceWritten() is DraftKeeping.Kept or DraftKeeping.PartlyKept;

    /// <summary>
    /// Whether the typing in the open form would be lost with it: there are changes, and they are
    /// not kept on this computer.
    /// </summary>
    public bool HoldsTypingOnlyWhileOpen => IsOpen && IsDirty && !KeepsTypingOnComputer;

    // The two exception-rate fields: the daily rate, and why the NASC approved it.
    private static ExceptionRateFields NewExceptionRateFields(Raldalio.Application.DTOs.Services.ServiceDocumentListDto document) => new(
        new TextField("Exception rate",
            document?.ExceptionRateReason == null ? null : document.DailyRate.ToString("0.00", CultureInfo.InvariantCulture),
            false, null, "Only where the NASC approved a daily rate other than the band's. A day, in dollars.", null),
        new AreaField("Why the exception", document?.ExceptionRateReason, "Required with an exception rate: what the NASC approved, and from when.", true, null));

    // Each field on its own row; the reason shows only once a rate is typed.
    private void AddExceptionRateRows(ExceptionRateFields fields, Func<bool> shown)
    {
        Items.Add(new FieldRow(fields.Rate) { When = shown });
        // The reason row needs both the outer condition and a typed rate.
        Items.Add(new FieldRow(fields.Reason) { When = () => shown() && fields.HasRate });
    }

    // null once the exception rate reads, with a rate of 0 where none is typed. Otherwise the sentence the person is shown.
    private static string ReadExceptionRate(ExceptionRateFields fields, bool shown, out decimal? rate, out string reason)
    {
        rate = null;
        reason = null;
        if (!shown) return null;
        // No rate typed is a valid answer, read as 0 with no reason.
        if (!fields.HasRate) { rate = 0; return null; }
        // A leading "$" and commas are dropped and the invariant culture is used. "$1,680.50"
        // reads as 1680.50. Zero, negative or unreadable input gives the sentence below.
        if (!decimal.TryParse(fields.Rate.Value.Trim().TrimStart('$').Replace(",", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) || amount <= 0)
            return "The exception rate reads like 680 or 680.50, a day.";
        if (string.IsNullOrWhiteSpace(fields.Reason.Value)) return "Say why the NASC approved the exception rate.";
        var note = fields.Reason.Value.Trim();
        // The 500-character limit is counted after trimming.
        if (note.Length > 500) return "The reason for the exception rate is at most 500 characters.";
        rate = amount;
        reason = note;
        return null;
    }

    // The service type that replaces the line's own, where the line is live and the successor is not switched off.
    private ServiceTypeDto SuccessorTypeFor(ServiceLineListDto line)
    {
        int successorId;
        // A switched-off line, a type not in the list, or a type with no successor gives null. So
        // does a successor that is itself switched off.
        if (!line.SwitchedOff && _serviceTypes.FirstOrDefault(t => t.Id == line.ServiceTypeId)?.SuccessorServiceTypeId is { } r)
        {
            successorId = r;
            var type = _serviceTypes.FirstOrDefault(t => t.Id == successorId);
            if (type is { SwitchedOff: false }) return type;
        }
        return null;
    }

    // Builds the form to add, complete or resubmit a line's exit; false where there is none to offer.
    private bool BuildAddExit(int lineId)
    {
        var line = ServiceLine(lineId);
        if (line is null) return false;

        // Only a role that may exit services is offered the move.
        if (!CanExitServices) return false;

        // A completed line, or one whose exit must wait, has no exit to add.
        if (line.Status == ServiceLineStatus.Completed || line.IsExitPending) return false;

        var current = NoticeOn(line);
        // A notice already on the line is completed, not added again.
        if (current is not null) return BuildCompleteExit(line, current);

        // An exit that has been noted may not be withdrawn or succeeded.
        if (line.ExitNoticeId is not null) return false;

        var declined = DeclinedOn(line);
        if (declined is not null)
        {
            // A declined notice is offered again to a role that cannot approve exits, or to whoever submitted it.
            return (!CanApproveExits || SubmittedIt(declined)) && BuildExitForm(line, declined);
        }

        // A declined exit that is not shown here is not offered again.
        if (line.DeclinedExitId is not null) return false;

        return BuildExitForm(line, null);
    }
}
