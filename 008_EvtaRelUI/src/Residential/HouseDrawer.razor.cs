using System.Globalization;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client;
using Raldalio.Client.Residential;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static Raldalio.Client.Residential.HouseFlows;

namespace EvtaRel.UI.Residential;

/// <summary>
/// The one drawer the whole building's forms run through. It opens on a flow id or a record
/// kind and the house it was opened against, asks its own questions, picks from typed results
/// and refuses what a form refuses. A flow that points further pushes the next one onto a
/// stack, so Back returns exactly one step rather than dropping everything.
/// </summary>
public partial class HouseDrawer : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IFileOpener FileOpener { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    // Pushed flows, bottom first. Back from the second form returns to the first rather than
    // to a closed drawer.
    private readonly List<string> _stack = new();

    // The flow's own session, passed on every attempt. The first press starts it, so the
    // next press continues it, so a network that dies between the two cannot commit,
    // commit again.
    private HouseFlowKey _key = new();

    private Record? _record;
    private Spec? _spec;
    private string? _eyebrow;
    private string? _title;
    private FundReceiptDto? _receipt;
    private string? _openedAs;

    private readonly Dictionary<string, string?> _values = new();

    [Parameter] public string? Flow { get; set; }
    [Parameter] public string? RecordKind { get; set; }
    [Parameter, EditorRequired] public Ctx Ctx { get; set; } = null!;
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback<(string Done, int? Id)> OnDone { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public EventCallback OnRecordMayHaveLanded { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDrawer>(0);
        builder.AddComponentParameter(1, "Open", true);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddComponentParameter(3, "Kicker", _eyebrow);
        builder.AddComponentParameter(4, "Title", _title ?? string.Empty);
        builder.AddComponentParameter(5, "Class", "rs-dw");
        // The drawer's tracking name comes from the eyebrow and the house name, falling back to
        // "House" while nothing has been built yet.
        builder.AddComponentParameter(6, "TrackAs", EditorRegistry.Name(_eyebrow ?? "House", Ctx.House.Name));
        builder.AddComponentParameter(7, "ShowClose", _record is not null);
        builder.AddComponentParameter(8, "SaveLabel", _spec is { Blocked: false } ? _spec.Commit : null);
        // Save needs a built form with nothing required missing, and once the server has asked a
        // question it also needs a written reason before it can be pressed again.
        builder.AddComponentParameter(9, "CanSave",
            _spec is not null && !Missing(_spec) && (_ask is null || !string.IsNullOrWhiteSpace(_ackReason)));
        builder.AddComponentParameter(10, "Busy", _spec is not null && _busy);
        builder.AddComponentParameter(11, "BusyLabel", "Saving…");
        builder.AddComponentParameter(12, "Danger", _spec?.Danger ?? false);
        builder.AddComponentParameter(13, "Dirty", HoldsTyping);
        // Passed as a function as well as a value so the drawer can read the dirty state at the
        // moment of closing rather than as of the last render.
        builder.AddComponentParameter(14, "DirtyWhen", new Func<bool>(() => HoldsTyping));
        builder.AddComponentParameter(15, "OnSave", EventCallback.Factory.Create(this, CommitAsync));
        builder.AddAttribute(16, "HeadLead", new RenderFragment(RenderBackButton));
        builder.AddAttribute(26, "HeadExtra", new RenderFragment(RenderRecordId));
        builder.AddAttribute(30, "FootLeft", new RenderFragment(RenderMissingNote));
        builder.AddAttribute(34, "ChildContent", new RenderFragment(RenderBody));
        builder.CloseComponent();
    }

    private void RenderBackButton(RenderTreeBuilder builder)
    {
        if (_stack.Count <= 1) return;
        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "class", "dhead-x");
        builder.AddAttribute(19, "type", "button");
        builder.AddAttribute(20, "title", "Back");
        builder.AddAttribute(21, "aria-label", "Back");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
        builder.OpenComponent<DsStrokeIcon>(23);
        builder.AddComponentParameter(24, "Kind", "back");
        builder.AddComponentParameter(25, "Size", "14px");
        builder.CloseComponent();
        builder.CloseElement();
    }

    // A record on screen shows which record it is, by its kind and its own id.
    private void RenderRecordId(RenderTreeBuilder builder)
    {
        if (_record is null) return;
        // Only the top of the stack decides the id shown; a stack entry is "record:" plus a kind,
        // so the kind starts after the seventh character, and anything shorter shows nothing.
        var last = _stack.LastOrDefault();
        (string Kind, int? Id) shown = (last is { Length: > 7 } ? last[7..] : "") switch
        {
            "resident" => ("Resident stay", Ctx.Resident?.PlacementId),
            "former" => ("Resident stay", Ctx.Former?.PlacementId),
            "room" => ("Room", Ctx.Room?.Id),
            "absence" => ("Resident absence", Ctx.Absence?.Id),
            "stint" => ("Staff stint", Ctx.Stint?.Id),
            "entry" => ("Money entry", Ctx.Entry?.Id),
            "asset" or "belonging" => ("Property item", Ctx.Item?.Id),
            "task" => ("Maintenance task", Ctx.Task?.Id),
            "utility" => ("Utility", Ctx.Utility?.Id),
            "trade" => ("Trade", Ctx.Trade?.Id),
            "damage" => ("Damage report", Ctx.Damage?.Id),
            "hazard" => ("Hazard", Ctx.Hazard?.Id),
            "firelog" => ("Fire safety event", Ctx.FireLog?.Id),
            _ => ("", null)
        };
        builder.OpenComponent<DsRecordId>(27);
        builder.AddComponentParameter(28, "Kind", shown.Kind);
        builder.AddComponentParameter(29, "Id", shown.Id);
        builder.CloseComponent();
    }

    private void RenderMissingNote(RenderTreeBuilder builder)
    {
        if (_spec is not { Blocked: false } spec || !Missing(spec)) return;
        builder.OpenElement(31, "span");
        builder.AddAttribute(32, "class", "rs-k rs-foot-note");
        builder.AddContent(33,
            Shown(spec).Any(f => f.AllRequired && (f.Options ?? Array.Empty<Option>()).Any(o => !Checked(f, o.Value)))
                ? "Tick all five rights to save."
                : "Fill in everything marked Required.");
        builder.CloseElement();
    }

    private bool HoldsTyping =>
        _spec is not null && _openedAs is not null && Typing() != _openedAs;

    private string Typing() =>
        FormFingerprint.Of(new
        {
            Values = _values.Where(v => !string.IsNullOrEmpty(v.Value)).OrderBy(v => v.Key, StringComparer.Ordinal)
                .Select(v => v.Key + "=" + v.Value).ToList(),
            Files = _files.Where(f => f.Value.Count > 0).OrderBy(f => f.Key, StringComparer.Ordinal)
                .Select(f => f.Key + "=" + string.Join("|", f.Value.Select(x => x.Name))).ToList(),
            Ack = _ackReason ?? ""
        });

    // What the flow reads: the page's own context, plus the receipt and the line it was
    // opened about.
    private Ctx Cx => _receipt is null ? Ctx with { SubId = _subId } : Ctx with { Receipt = _receipt, SubId = _subId };

    private string? _problem, _ask, _ackReason;
    private bool _busy;

    protected override void OnParametersSet()
    {
        // Opening onto something else starts over. Opening onto the same thing keeps what
        // the person is working on and rebuilds it against the new context.
        var opened = Flow + "|" + RecordKind;
        // The key joins Flow and RecordKind with a bar, so a change to either one resets the
        // stack, while a re-render with the same pair only rebuilds.
        if (opened != _openedWith)
        {
            _openedWith = opened;
            _stack.Clear();
            _receipt = null;
            _subId = null;
            // With no flow id the bottom of the stack is the record view, named "record:" plus the
            // kind.
            _stack.Add(Flow ?? "record:" + RecordKind);
            Enter();
        }
        else
        {
            Build();
        }
    }

    private string? _openedWith;

    // The move-in checklist may be ticked only by a viewer who can change residents, for a
    // resident they can manage.
    private bool CanTick => Ctx.House.Viewer.CanChangeResidents && Ctx.Resident?.Manageable == true;

    private void Push(string flow)
    {
        _stack.Add(flow);
        Enter();
    }

    private void Back()
    {
        _receipt = null;
        _subId = null;
        // The bottom entry is never removed, so Back on the first form re-enters it rather than
        // leaving an empty stack.
        if (_stack.Count > 1) _stack.RemoveAt(_stack.Count - 1);
        // Re-entering clears everything typed on the form being left, and the one returned to
        // starts fresh from its own defaults.
        Enter();
    }

    private void Enter()
    {
        // A new key for every entered form, so a retry can only ever continue the session of the
        // form it was started on.
        _key = new();
        // A different flow is a different record. Nothing typed for the last one answers for
        // this one — not in the page, and not when Save reads it.
        _values.Clear();
        _picked.Clear();
        _queries.Clear();
        _results.Clear();
        _searched.Clear();
        _problem = _ask = _ackReason = null;
        _files.Clear();
        // Build must run before the loops below, which read the fields of the spec it produces.
        Build();

        // Fields the flow fills in itself start filled.
        if (_spec is not null)
            foreach (var f in _spec.Fields.Where(f => f.Value is not null)) _values[f.Key] = f.Value!;

        // A pick that opens already answered carries it as "<id>|<name>", so the picker shows
        // the name as well as holding the id.
        if (_spec is not null)
            foreach (var f in _spec.Fields.Where(f => f.Kind == Kind.Picked && f.Value?.Contains('|') == true))
            {
                var bar = f.Value!.IndexOf('|');
                // A value whose part before the bar is not an invariant integer is left as the
                // plain value set above, with nothing picked.
                if (int.TryParse(f.Value[..bar], CultureInfo.InvariantCulture, out var id))
                {
                    _picked[f.Key] = new HouseCandidateDto { Id = id, Name = f.Value[(bar + 1)..] };
                    _values[f.Key] = id.ToString(CultureInfo.InvariantCulture);
                }
            }

        // Every picker in the flow loads its candidate list the moment the drawer opens.
        if (_spec is not null)
            foreach (var f in _spec.Fields.Where(f => f.Kind == Kind.Picked))
                _ = SearchAsync(f, null);
        // Taken last, after defaults and prefilled picks are in, so what the flow fills in itself
        // never counts as typing.
        _openedAs = Typing();
    }

    private void Build()
    {
        var rk = _stack.LastOrDefault() ?? "";
        // Cleared first so a kind whose context is missing shows "Not found" rather than the
        // record from before.
        _record = null;
        _spec = null;
        if (rk.StartsWith("record:", StringComparison.Ordinal))
        {
            _record = rk[7..] switch
            {
                "resident" => Ctx.Resident is { } p ? HouseFlows.ResidentRecord(Ctx.House, p, Ctx.Property) : null,
                "former" => Ctx.Former is { } f ? HouseFlows.FormerRecord(Ctx.House, f) : null,
                "room" => Ctx.Room is { } r ? HouseFlows.RoomRecord(Ctx.House, r) : null,
                "absence" => Ctx.Absence is { } a ? HouseFlows.AbsenceRecordView(Ctx.House, a) : null,
                "stint" => Ctx.Stint is { } s ? HouseFlows.StintRecord(Ctx.House, s) : null,
                "entry" => Ctx.Entry is { } e ? HouseFlows.EntryRecord(Ctx.House, e) : null,
                "asset" when Ctx is { Property: { } pr, Item: { } it } => HouseFlows.ItemRecord(Ctx.House, pr, it, false),
                "belonging" when Ctx is { Property: { } pr, Item: { } it } => HouseFlows.ItemRecord(Ctx.House, pr, it, true),
                "task" when Ctx is { Property: { } pr, Task: { } tk } => HouseFlows.TaskRecord(Ctx.House, pr, tk),
                "utility" when Ctx is { Property: { } pr, Utility: { } u } => HouseFlows.UtilityRecord(Ctx.House, pr, u),
                "trade" when Ctx is { Property: { } pr, Trade: { } t } => HouseFlows.TradeRecord(Ctx.House, pr, t),
                "damage" when Ctx is { Property: { } pr, Damage: { } d } => HouseFlows.DamageRecord(Ctx.House, pr, d),
                "layout" => HouseFlows.LayoutRecord(Ctx.House),
                "hazard" when Ctx is { Safety: { } s, Hazard: { } z } => HouseFlows.HazardRecord(Ctx.House, s, z),
                "plan" when Ctx.Safety is { } s => HouseFlows.PlanRecord(Ctx.House, s),
                "firelog" when Ctx.FireLog is { } f => HouseFlows.FireLogRecord(Ctx.House, f),
                _ => null
            };
            _eyebrow = _record?.Eyebrow;
            _title = _record?.Title ?? "Not found";
        }
        else
        {
            // Flows read Cx, not Ctx, so a receipt or line chosen in this drawer reaches the flow
            // being built.
            _spec = WithSiteChoice(HouseFlows.For(rk, Cx), rk, Cx.House);
            _eyebrow = _spec?.Eyebrow;
            _title = _spec?.Title ?? "Not available";
        }
    }

    // A note can belong to the site as well as the house. The choice is offered only on a
    // house that has a site, and the "also" field applies only to a house note.
    private static Spec? WithSiteChoice(Spec? spec, string flow, HouseDto house)
    {
        if (spec is null || flow != "note.add" || house.Site is null) return spec;

        var fields = new List<Field>();
        foreach (var f in spec.Fields)
        {
            if (f.Key == "tier")
                fields.Add(new("scope", Kind.Choice, "Note for", false, "house",
                    new Option[] { new("house", "This house"), new("site", "This site") }));
            // The "also" field stays shown only while the scope is "house".
            fields.Add(f.Key == "also" ? f with { When = ("scope", "house") } : f);
        }
        // A note flow without a tier field still gets the choice, near the top.
        if (fields.All(f => f.Key != "scope"))
            fields.Insert(Math.Min(3, fields.Count), new Field("scope", Kind.Choice, "Note for", false, "house",
                new Option[] { new("house", "This house"), new("site", "This site") }));

        return spec with { Fields = fields };
    }

    // ── the fields ───────────────────────────────────────────────────────────────────────────

    private string? Val(Field f) => _values.GetValueOrDefault(f.Key);
    private static IReadOnlyList<DsSegment.Option> SegOptions(Field f) =>
        (f.Options ?? Array.Empty<Option>()).Select(o => new DsSegment.Option(o.Value, o.Label)).ToList();
    private void Set(Field f, string? v) { _values[f.Key] = v; _problem = null; }
    private bool Checked(Field f, string value) =>
        (Val(f) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Contains(value);

    private void Toggle(Field f, string value, bool on)
    {
        // Removing the value first keeps each value in the list at most once, whether it is being
        // turned on or off.
        var all = (Val(f) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Where(x => x != value).ToList();
        if (on) all.Add(value);
        Set(f, string.Join(",", all));
    }

    private void SetAckReason(ChangeEventArgs e) => _ackReason = e.Value?.ToString();

    // A question only asked of one setting appears only when it is the setting being recorded.
    private IEnumerable<Field> Shown(Spec s) =>
        s.Fields.Where(f => f.When is not { } w || _values.GetValueOrDefault(w.Item1) == w.Item2);

    // Save stays off while anything shown and required is unanswered; ticks marked
    // all-required need every one.
    private bool Missing(Spec s) => Shown(s).Any(f => f.Required && f.Kind switch
    {
        Kind.Picked => !_picked.ContainsKey(f.Key),
        Kind.Choice or Kind.Info => false,
        Kind.Tick when f.Options is not { Count: > 0 } => _values.GetValueOrDefault(f.Key) != "1",
        Kind.Checks when f.AllRequired => (f.Options ?? Array.Empty<Option>()).Any(o => !Checked(f, o.Value)),
        _ => string.IsNullOrWhiteSpace(_values.GetValueOrDefault(f.Key))
    });

    private static string InputType(Kind k) => k switch { Kind.Date => "date", Kind.Time => "time", Kind.Number or Kind.Money => "number", _ => "text" };

    private readonly Dictionary<string, string?> _queries = new();
    private readonly Dictionary<string, List<HouseCandidateDto>> _results = new();
    private readonly HashSet<string> _searched = new();
    private readonly Dictionary<string, CancellationTokenSource> _searchCts = new();
    private string? _searchProblem;

    private async Task SearchAsync(Field f, string? q)
    {
        _queries[f.Key] = q;
        // Cancelling the previous search for the same field keeps a slow earlier answer from
        // overwriting a newer one; the check after the await catches a search that had already
        // passed its delay.
        if (_searchCts.TryGetValue(f.Key, out var previous)) previous.Cancel();
        var cts = _searchCts[f.Key] = new CancellationTokenSource();
        try
        {
            // Only when the person is typing. Asking about every keystroke keeps asking
            // about answers that have been overtaken.
            if (!string.IsNullOrWhiteSpace(q)) await Task.Delay(220, cts.Token);
            var house = Ctx.House;
            var searched = f.Source switch
            {
                "residents" => await Api.GetHouseResidentCandidatesAsync(house.Id, q),
                "staff" => await Api.GetHouseStaffCandidatesAsync(house.Id, q),
                "leaders" => (await Api.GetHouseLeaderCandidatesAsync(q))
                    .Select(p => new HouseCandidateDto { Id = p.Id, Name = p.Name, Line = p.Position }).ToList(),
                "managers" when Ctx.Site is { } site =>
                    (await Api.GetSiteManagerCandidatesAsync(site.Id, q))
                        .Select(p => new HouseCandidateDto { Id = p.Id, Name = p.Name, Line = p.Position }).ToList(),
                _ => new List<HouseCandidateDto>()
            };
            if (cts.IsCancellationRequested) return;
            _results[f.Key] = searched;
            _searched.Add(f.Key);
            // A search that failed the last time and succeeds now takes its refusal back; any
            // other problem stays.
            if (_searchProblem is not null && _problem == _searchProblem) _problem = null;
            _searchProblem = null;
            await InvokeAsync(StateHasChanged);
        }
        catch (TaskCanceledException) { /* a newer keystroke */ }
        catch (Exception e)
        {
            if (cts.IsCancellationRequested) return;
            // An empty picker looks exactly like nobody matches. A search that did not run is
            // not one that matched nobody, so it says so.
            _searchProblem = _problem = "The search did not finish: " + e.ToClause();
            await InvokeAsync(StateHasChanged);
        }
    }

    private readonly Dictionary<string, HouseCandidateDto?> _picked = new();

    private void Pick(Field f, HouseCandidateDto c)
    {
        _picked[f.Key] = c;
        _values[f.Key] = c.Id.ToString(CultureInfo.InvariantCulture);
        _problem = null;
    }

    private void Unpick(Field f)
    {
        _picked.Remove(f.Key);
        // The value goes with the pick, so Missing and the sent form agree that nothing is chosen.
        _values.Remove(f.Key);
    }

    // ── commit ───────────────────────────────────────────────────────────────────────────────

    private async Task CommitAsync()
    {
        // The busy flag also stops a second press while the first is still on the wire, which
        // would send the same key twice.
        if (_spec is not { } s || _busy) return;
        _busy = true;
        _problem = null;
        try
        {
            // The reason is sent only once the server has asked; a reason typed before that is not
            // sent.
            var r = await HouseFlowRunner.SendAsync(Api, s.Id, Cx, _values, _ask is not null ? _ackReason : null, _files, _key);
            // A question from the server keeps the drawer open and the same key, so answering it
            // continues the same attempt.
            if (r.Ask is not null) { _ask = r.Ask; return; }
            // A refused save keeps the drawer open with what was typed.
            if (r.Problem is { } problem) { _problem = problem; return; }
            // A retry under the same key may have been saved with what was first sent rather
            // than with what is on screen now.
            if (HouseFlowRunner.MayBeSavedWithOtherValues(s.Id, _key, _values, r))
            {
                _problem = "This may already have been saved with what was first sent, before your changes. Look at what is saved before you record it again.";
                // The page is told so it can reload and show whatever did land.
                await OnRecordMayHaveLanded.InvokeAsync();
                return;
            }
            // The page now holds what was sent — the next look is no longer a different form.
            _openedAs = Typing();
            await OnDone.InvokeAsync((r.Note ?? s.Done, r.Id));
        }
        catch (Exception e) { _problem = e.ToUserMessage(); }
        finally { _busy = false; }
    }

    private async Task TickAsync(ChecklistTickDto item, bool done)
    {
        // The same busy flag as Save, so a tick and a save never run at the same time.
        if (Ctx.Resident is not { } rider || _busy) return;
        _busy = true;
        try
        {
            var r = await Api.TickMoveInChecklistAsync(Ctx.House.Id, rider.PlacementId, item.ItemId, new() { Done = done });
            _problem = r.Problem;
            await OnChanged.InvokeAsync();
        }
        catch (Exception e) { _problem = e.ToUserMessage(); }
        finally { _busy = false; }
    }

    // ── evidence ─────────────────────────────────────────────────────────────────────────────

    // Files picked per field, up to ten of at most 10 MB each, held as bytes until the flow
    // is sent.
    private readonly Dictionary<string, List<HouseFlowRunner.PickedFile>> _files = new();

    private async Task AddFilesAsync(Field f, InputFileChangeEventArgs e)
    {
        _problem = null;
        // The list is stored before anything is read, so files read before a failure are kept and
        // counted.
        if (!_files.TryGetValue(f.Key, out var list)) _files[f.Key] = list = new();
        try
        {
            // Only the first ten files of a selection are taken; GetMultipleFiles throws past that
            // count, which the catch below turns into a message.
            foreach (var file in e.GetMultipleFiles(10))
            {
                // An oversized file is skipped with a message and the rest are still read; only
                // the last such name is shown.
                if (file.Size > 10 * 1024 * 1024)
                {
                    _problem = file.Name + " is over 10 MB.";
                    continue;
                }
                using var buffer = new MemoryStream();
                // The same 10 MB limit is given to the stream, which would otherwise stop at its
                // smaller default.
                await using var stream = file.OpenReadStream(10 * 1024 * 1024);
                await stream.CopyToAsync(buffer);
                list.Add(new HouseFlowRunner.PickedFile(file.Name,
                    string.IsNullOrWhiteSpace(file.ContentType) ? "application/octet-stream" : file.ContentType,
                    buffer.ToArray()));
            }
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        // The count stands among the values so the form sees that something is attached;
        // the bytes themselves live beside it.
        _values[f.Key] = list.Count > 0 ? list.Count.ToString(CultureInfo.InvariantCulture) : null;
    }

    private void DropFile(Field f, HouseFlowRunner.PickedFile file)
    {
        if (!_files.TryGetValue(f.Key, out var list)) return;
        list.Remove(file);
        _values[f.Key] = list.Count > 0 ? list.Count.ToString(CultureInfo.InvariantCulture) : null;
    }

    private static string Size(long bytes) => bytes < 1024 * 1024
        ? Math.Max(1, bytes / 1024) + " KB"
        : (bytes / (1024.0 * 1024.0)).ToString("0.0", CultureInfo.InvariantCulture) + " MB";

    private string ReceiptLine(FundReceiptDto r) => r.Removed
        ? "Removed" + (r.RemovedBy is not null ? " by " + r.RemovedBy : "") + (r.RemovedReason is not null ? ": " + r.RemovedReason : "")
        : Size(r.Size) + " · " + (r.UploadedBy ?? (r.EntryId == Ctx.Entry?.Id ? "Added" : "From the entry it corrects"))
          + ", " + Raldalio.Client.Residential.ResidentialCentreRules.Day(r.UploadedAt.ToLocalTime());

    private async Task OpenReceiptAsync(FundReceiptDto r)
    {
        _busy = true;
        _problem = null;
        try
        {
            var file = await Api.DownloadHouseFundReceiptAsync(Ctx.House.Id, r.Id);
            await FileOpener.OpenAsync(file.FileName, file.ContentType, file.Bytes);
        }
        catch (Exception e) { _problem = "The receipt did not open: " + e.ToUserMessage(); }
        finally { _busy = false; }
    }

    private void RemoveReceipt(FundReceiptDto r)
    {
        // Set before Push so the removal flow built by Enter reads this receipt; Back clears it
        // again.
        _receipt = r;
        Push("fund.receiptRemove");
    }

    // The line's own id, when a flow was opened about one line rather than the record as
    // a whole.
    private int? _subId;

    private void PushAbout(LineAct act)
    {
        // Set before entering so the flow is built with the line's id; Enter does not clear it,
        // Back does.
        _subId = act.Id;
        _stack.Add(act.Flow);
        Enter();
    }

    // A stored document the flow shows back opens by its own id.
    private async Task OpenFileAsync(int fileId)
    {
        _busy = true;
        _problem = null;
        try
        {
            var file = await Api.DownloadHouseFileAsync(Ctx.House.Id, fileId);
            await FileOpener.OpenAsync(file.FileName, file.ContentType, file.Bytes);
        }
        catch (Exception e) { _problem = "The file did not open: " + e.ToUserMessage(); }
        finally { _busy = false; }
    }

    private Task Close() => OnClose.InvokeAsync();
}
