using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client.Governance;
using Raldalio.Core.Governance;
using static Raldalio.Client.Governance.GovernanceCentreRules;

namespace EvtaRel.UI.Governance;

/// <summary>
/// The Board's one editing surface: the governance dialog as a drawer over the
/// working surface. It shows one record at a time - a risk, a plan row, a
/// requirement, a document, a Board action, an interest, a written resolution
/// or a financial resilience setting - with its details, links and history,
/// and edits it, adds it, or records an update on it.
/// </summary>
public partial class GovDrawer : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public GovIndex Index { get; set; } = null!;

    /// <summary>the record shown and how; null shows nothing</summary>
    [Parameter] public GovFrame? Frame { get; set; }
    [Parameter] public EventCallback<GovFrame?> FrameChanged { get; set; }

    /// <summary>fired after a save, so the page reloads the Board's record</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>a linked row's Go, so the page opens that record</summary>
    [Parameter] public EventCallback<GovTarget> OnTarget { get; set; }

    /// <summary>the window that may be closed</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    [Inject] EditorRegistry Editors { get; set; } = null!;
    [Inject] IFileOpener Files { get; set; } = null!;
    [Inject] IRaldalioApiClient Api { get; set; } = null!;

    GovFrame? _shown;
    IDisposable? _tracked;

    protected override void OnInitialized()
    {
        // The registry asks this lambda when it needs to know whether closing would lose typing;
        // it returns null when nothing is held, and a new record is named by its kind alone
        // because it has no title yet.
        _tracked = Editors.Track(
            () => HoldsTyping ? EditorRegistry.Name(KindWord, Frame?.Mode == "new" ? null : _read.Title) : null,
            Lifetime?.Closed ?? default);
    }

    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// whether letting this drawer disappear would lose typing: a form of it any
    /// Mode but Read is in; a note being composed; the new date of an update
    /// still being corrected. Unchanged since opening is the one false case,
    /// which is why asking on every open never nags.
    /// </summary>
    bool HoldsTyping => Frame is { } f
        && (f.Mode != "read" && FormFingerprint.Of(_d) != _openedAs
            || _composing && FormFingerprint.Of(_c) != _composeOpenedAs
            || _redating is not null && (_redateTo != _redateFrom));

    // the dialog's word for the kind, so the name and the titlebar agree
    string KindWord => Frame?.Kind switch
    {
        "risk" => "Risk", "plan" => "Annual action", "compliance" => "Requirement",
        "document" => "Document", "action" => "Board action", "interest" => "Interest",
        "resolution" => "Written resolution", "finance" => "Financial resilience setting", _ => "Governance record",
    };

    /// <summary>read the record from the Board each time a frame is shown</summary>
    protected override void OnParametersSet()
    {
        if (Frame is null) { _shown = null; return; }

        // a changed frame begins cold - except the same record coming back from
        // its own save, where the note is left to say 'Saved.'
        if (Frame != _shown)
        {
            var newVersion = _shown is not null && _shown.Kind == Frame.Kind && _shown.Id == Frame.Id;
            _shown = Frame;
            _problem = null;
            if (!newVersion) _saved = null;
            _composing = false;
            // a change of date belonged to the record on screen, and stops on opening another
            _redating = null;

            if (Frame.Mode != "read")
            {
                _d = Draft.For(Index, Frame);
                // the typed-now baseline HoldsTyping judges against, so a drawer opened
                // and closed untouched gives up no typing and lets the window close
                _openedAs = FormFingerprint.Of(_d);
            }
        }

        // Read Mode content is rebuilt on every parameter set, not just on a changed frame, so a
        // reload after OnChanged shows the saved values while the frame stays the same.
        _read = Frame.Mode == "new" ? new GovDrawerRead() : GovDrawerRead.For(Index, Frame);
    }

    Task Close() => FrameChanged.InvokeAsync(null);

    Task Go(GovTarget t) => OnTarget.InvokeAsync(t);

    // ---- Read Mode ----

    GovDrawerRead _read = new();
    GovDrawer.Compose _c = new();
    GovDrawer.Draft _d = new();
    bool _busy;
    bool _composing;
    bool _uploading;
    string? _problem, _saved;

    /// <summary>
    /// the fingerprints of the form and of the update note as they were opened,
    /// so a drawer closed untouched gives up no typing.
    /// </summary>
    string _openedAs = "", _composeOpenedAs = "";

    /// <summary>the band's one action: open its file, or start an update</summary>
    async Task RunHold(GovDrawerRead.Hold band)
    {
        if (band.Act == GovDrawerRead.HoldAct.OpenFile && band.FileId is { } id)
            await OpenFileAsync(id);
        if (band.Act == GovDrawerRead.HoldAct.Compose)
        {
            StartCompose();
            // a Board action's update is offered as its completion
            if (Frame?.Kind == "action") _c.Pick = "Complete";
            // StartCompose already took a fingerprint, but setting Pick to Complete changes the
            // note, so the baseline is taken again; otherwise the offered completion would count
            // as typing and warn on close.
            _composeOpenedAs = FormFingerprint.Of(_c);
        }
    }

    void StartCompose()
    {
        // Without a frame there is no record to compose against, so the note stays closed.
        if (Frame is not { } f) return;
        _c = Compose.For(Index, f);
        _composeOpenedAs = FormFingerprint.Of(_c);
        // Composing an update and correcting a date never run together; starting one ends the
        // other.
        _composing = true; _redating = null; _problem = null; _saved = null;
    }

    void CancelCompose() { _composing = false; _problem = null; }

    async Task OpenFileAsync(int id)
    {
        try
        {
            var f = await Api.GetGovernanceFileAsync(id);
            // The file comes back as base64 text and is decoded before it is handed to the opener.
            if (f is not null) await Files.OpenAsync(f.FileName, f.ContentType, Convert.FromBase64String(f.Base64));
            else _saved = "That file could not be read.";
        }
        catch (Exception e) { _saved = "That file could not be opened: " + e.ToUserMessage(); }
    }

    // The date of a recorded update, corrected where it was recorded.
    // _redateFrom keeps the date as opened, so an unchanged date is no typing.
    Nullable<int> _redating;
    Nullable<DateTime> _redateTo, _redateFrom;

    void StartRedate(GovDrawerRead.Entry e)
    {
        _redating = e.EntryId;
        // Both dates start equal, so HoldsTyping sees no typing until the date is actually
        // changed.
        _redateTo = _redateFrom = e.OnDate;
        _problem = null; _saved = null;
    }

    void CancelRedate() { _redating = null; _problem = null; }

    async Task RedateAsync(int entryId)
    {
        // A second click while a write is in flight is ignored, so one correction is sent only
        // once.
        if (_busy) return;
        _busy = true; _problem = null;
        try
        {
            var r = await Api.SetGovUpdateDateAsync(new GovEntryDateRequest
            { EntryId = entryId, OnDate = _redateTo.GetValueOrDefault() });
            // On a refusal the date editor stays open with the typed date, so it can be corrected
            // and saved again.
            if (!r.Ok) { _problem = r.Problem; return; }
            _redating = null; _saved = "Date changed.";
            await OnChanged.InvokeAsync();
        }
        catch (Exception e) { _problem = e.ToUserMessage(); }
        finally { _busy = false; }
    }

    // ---- Edit Mode ----

    async Task UploadAsync(InputFileChangeEventArgs e, Action<GovFileDto> done, bool board = false)
    {
        _uploading = true; _problem = null;
        try
        {
            var file = e.File;
            // Files over 20 MB (20 × 1024 × 1024 = 20,971,520 bytes) are turned away before
            // reading; the same limit is passed to OpenReadStream, which would otherwise stop at
            // its own smaller default.
            if (file.Size > 20L * 1024 * 1024)
            { _problem = file.Name + " is larger than 20 MB."; return; }

            // The whole file is buffered in memory because the upload call takes a byte array.
            using var buffer = new MemoryStream();
            await using (var stream = file.OpenReadStream(20L * 1024 * 1024))
                await stream.CopyToAsync(buffer);

            var up = await Api.UploadGovernanceFileAsync(board, file.Name, file.ContentType, buffer.ToArray());
            if (up.File is { } f) done(f);
            else _problem = up.Problem ?? file.Name + " was not added.";
        }
        // an unanswered request may still have added the file, so it says
        // "may have", not "was not"
        catch (Exception ex) { _problem = ex.MayHaveLanded() ? $"The file may have been added: {ex.ToClause()} Look at the files{ex.LookWhen()} before adding it again." : "The file was not added: " + ex.ToUserMessage(); }
        finally { _uploading = false; }
    }

    /// <summary>the update being composed on a record in Read Mode</summary>
    sealed class Compose
    {
        public int L;
        public int C;
        public DateTime? Date;
        public GovFileDto? File;
        public string Text = "";
        public string Pick = "";
        public string ApprovedBy = "";

        public static Compose For(GovIndex g, GovFrame f)
        {
            // Every update starts dated today; a risk review below replaces it with the next
            // review date.
            var c = new Compose { Date = g.Today };
            switch (f.Kind)
            {
                case "risk":
                    // An Id that no longer matches a record leaves the defaults, so the note still
                    // opens.
                    if (g.Risk(f.Id) is { } risk)
                    {
                        c.L = risk.Likelihood;
                        c.C = risk.Consequence;
                        // A risk's review note proposes its next review three months from today.
                        c.Date = g.Today.AddMonths(3);
                    }
                    break;
                case "plan":
                    if (g.PlanAction(f.Id) is { } plan)
                        c.Pick = GovernanceRules.Word(plan.Item2.Progress);
                    break;
                case "action":
                    if (g.Action(f.Id) is { } action)
                        c.Pick = action.Status.ToString();
                    break;
                case "document":
                    if (g.Document(f.Id) is { } document)
                        c.ApprovedBy = document.ApprovedBy;
                    break;
            }
            return c;
        }
    }

    /// <summary>the record being edited or added, one field per control</summary>
    sealed class Draft
    {
        /// <summary>
        /// Null here means a new priority is typed rather than picked.
        /// </summary>
        public Nullable<int> PriorityId;
        public Nullable<int> PersonId;
        public Nullable<int> DecisionItemId;
        public DateTime? Date;
        public DateTime? ApprovedOn;
        public DateTime? ClosedOn;
        public bool BoardOnly;
        public PolicyReaders Readers;
        public GovFileDto? File;
        public string Text = "";
        public string Category = "";
        public string Controls = "";
        public string Treatment = "";
        public string Evidence = "";
        public string Area = "";
        public string ApprovedBy = "";
        public string Frequency = "";
        public string Impact = "";
        public string Managed = "";
        public string PreparedBy = "";
        public string Setting = "";
        public string Monitor = "";
        public string NewPriority = "";
        public string Cadence = "";
        public string OwnerBody = "";
        /// <summary>
        /// Likelihood and consequence start at index 2 of their option lists.
        /// </summary>
        public int L = 2;
        public int C = 2;
        public List<int> OwnerIds = new();
        public List<int> AuthorIds = new();
        public GovDocumentKind Kind = GovDocumentKind.Policy;
        public string WrittenBy = "";
        /// <summary>
        /// A person is in this map exactly when their box is ticked.
        /// </summary>
        public Dictionary<int, DateTime?> Signed = new();

        public static Draft For(GovIndex g, GovFrame f)
        {
            // Each kind sets its defaults first and then overwrites them from the record, so New
            // and an Id with no match get the same form.
            var d = new Draft { Date = g.Today };
            switch (f.Kind)
            {
                case "risk":
                    // A new risk takes the first category, so the select's shown value and the
                    // draft agree.
                    d.Category = GovernanceRules.RiskCategories[0];
                    d.Date = g.Today.AddMonths(3);
                    if (g.Risk(f.Id) is { } risk)
                    {
                        d.Text = risk.Title;
                        d.Category = risk.Category;
                        d.L = risk.Likelihood;
                        d.C = risk.Consequence;
                        d.Impact = risk.PotentialImpact ?? "";
                        d.Controls = risk.Controls ?? "";
                        d.Treatment = risk.Treatment ?? "";
                        // Owner lists are copied, so picks made in the form do not change the
                        // index's records until a save.
                        d.OwnerIds = risk.OwnerIds.ToList();
                        d.Date = risk.NextReview;
                    }
                    break;
                case "plan":
                    // A plan row may recur instead of falling due, so it starts with no date.
                    d.Date = null;
                    // A new plan row goes under the first priority; with none, PriorityId stays
                    // null and the form asks for a new one.
                    d.PriorityId = g.Centre.Plan.Priorities.FirstOrDefault()?.Id;
                    if (g.PlanAction(f.Id) is { } plan)
                    {
                        d.Text = plan.Item2.What;
                        d.PriorityId = plan.Item1.Id;
                        d.OwnerIds = plan.Item2.OwnerIds.ToList();
                        d.Date = plan.Item2.Due;
                        d.Cadence = plan.Item2.Cadence ?? "";
                        d.Evidence = plan.Item2.Evidence ?? "";
                    }
                    break;
                case "compliance":
                    d.Frequency = "Annual";
                    if (g.Compliance(f.Id) is { } compliance)
                    {
                        d.Text = compliance.Requirement;
                        d.Frequency = compliance.Frequency;
                        d.OwnerIds = compliance.OwnerIds.ToList();
                        d.Date = compliance.NextDue;
                        d.Evidence = compliance.Evidence ?? "";
                    }
                    break;
                case "document":
                    d.Area = GovernanceRules.DocumentAreas[0];
                    d.ApprovedBy = "Management";
                    // A document's next review may be blank, so it starts without one; ApprovedOn
                    // defaults to today for a first file.
                    d.Date = null;
                    d.ApprovedOn = g.Today;
                    if (g.Document(f.Id) is { } document)
                    {
                        d.Text = document.Title;
                        d.Kind = document.Kind;
                        d.Area = document.Area;
                        d.OwnerIds = document.OwnerIds.ToList();
                        d.OwnerBody = document.OwnerBody ?? "";
                        d.AuthorIds = document.AuthorIds.ToList();
                        d.ApprovedBy = document.ApprovedBy;
                        d.BoardOnly = document.BoardOnly;
                        d.Readers = document.Readers;
                        d.Date = document.NextReview;
                        d.WrittenBy = document.WrittenBy ?? "";
                    }
                    break;
                case "action":
                    d.Date = null;
                    if (g.Action(f.Id) is { } action)
                    {
                        d.Text = action.What;
                        d.OwnerIds = action.OwnerIds.ToList();
                        d.Date = action.Due;
                        d.ClosedOn = action.ClosedOn;
                    }
                    break;
                case "interest":
                    if (g.Interest(f.Id) is { } interest)
                    {
                        d.PersonId = interest.PersonId;
                        d.Text = interest.What;
                        d.Date = interest.Declared;
                        d.Managed = interest.Managed ?? "";
                    }
                    break;
                case "resolution":
                    if (g.Resolution(f.Id) is { } resolution)
                    {
                        d.Text = resolution.Subject;
                        d.Date = resolution.Date;
                        d.PreparedBy = resolution.PreparedBy;
                        d.File = resolution.File;
                        // Signatures become a map from person to date so the form can tick and
                        // untick each director; every date is kept nullable because a ticked box
                        // may have its date cleared.
                        d.Signed = resolution.Signed.ToDictionary(s => s.PersonId, s => (DateTime?)s.SignedOn);
                    }
                    break;
                case "finance":
                    if (g.Finance(f.Id) is { } finance)
                    {
                        d.Text = finance.Measure;
                        d.Setting = finance.Setting;
                        d.Monitor = finance.Monitor ?? "";
                    }
                    break;
            }
            return d;
        }
    }
}
