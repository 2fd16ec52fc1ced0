/*
 * Collects who a new staff member is, with their position, team, start day, an optional link
 * cutoff, induction details, optional employment terms and attached files, and builds an
 * InviteRequest from them. On open it loads roles, teams, induction offices and the employment
 * setup, each in its own try, so one failure blanks only its own section. Saving asks the server
 * for a preview with file contents stripped, then hands both the full request and that preview to
 * OnReview; nothing here sends the invitation. The render tree is built by hand, and each helper
 * takes a starting sequence number and uses a fixed run after it. An editor registration made in
 * OnInitialized lasts until Dispose.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// Invite a new staff member to fill in the employee pack themselves. Nothing is sent from
/// here: the server is asked what it would send, so that the reader sees the exact messages
/// before anything goes.
/// </summary>
public partial class NewStaffInviteDrawer : ComponentBase, IDisposable
{
    /// <summary>
    /// StopsAt uses this when a day is chosen without a time, so the link ends at 17:00 on that
    /// day.
    /// </summary>
    private static readonly TimeSpan DefaultStop = new(17, 0, 0);

    /// <summary>
    /// Raw text as typed, kept untrimmed; Ready, HoldsTyping and Request trim it each time they
    /// read it.
    /// </summary>
    private string _name = "";
    private string _mobile = "";
    private string _email = "";

    /// <summary>
    /// Induction offices for the place picker. It stays empty when the call fails or returns null,
    /// and an empty list also disables the picker. _officesFailure holds the reason that
    /// InductionNote shows.
    /// </summary>
    private System.Collections.Generic.List<InductionPlaceDto> _offices = new();
    private string? _officesFailure;
    /// <summary>
    /// _roles and _teams fill the two selects. When either load fails, _lookupFailure replaces both
    /// selects with one inline error.
    /// </summary>
    private List<RoleDto> _roles = new();
    private List<TeamListDto> _teams = new();
    private string? _lookupFailure;

    /// <summary>
    /// Sent as it stands in the request; the checkbox text says the record it makes is marked as a
    /// test user.
    /// </summary>
    private bool _test;
    /// <summary>
    /// Zero means nothing is chosen. It is the value of each select's Choose… option, and Ready
    /// needs both ids above zero.
    /// </summary>
    private int _roleId;
    private int _teamId;
    private DateTime? _starts;
    /// <summary>
    /// The four induction values are optional and independent of each other. Request sends an
    /// InductionRequest as soon as any one of them is set.
    /// </summary>
    private DateTime? _inductionOn;
    private TimeSpan? _inductionFrom;
    private TimeSpan? _inductionTo;
    private int? _inductionPlaceId;
    /// <summary>
    /// StopsAt joins these two. A time without a day blocks Ready.
    /// </summary>
    private DateTime? _stopsOn;
    private TimeSpan? _stopsAt;

    /// <summary>
    /// Stays null until GetEmploymentSetupAsync answers. While it is null, Terms draws nothing,
    /// apart from the reason when _setupFailure is set.
    /// </summary>
    private EmploymentSetupDto? _setup;
    private string? _setupFailure;
    /// <summary>
    /// Ticked by default only when the setup is Ready and the reader MayApprove. When false,
    /// Request sends no terms and the pay, hours, kind, reports-to, place and accept-by values are
    /// not sent.
    /// </summary>
    private bool _withDocs;
    private decimal? _pay;
    private decimal? _hours;
    private EmploymentKind? _kind;
    private string _reportsTo = "";
    private string _place = "";
    private DateTime? _acceptBy;
    /// <summary>
    /// Files read fully into memory, contents included. OnFilesPickedAsync adds to it only a whole
    /// batch at a time, and Remove takes entries out one by one.
    /// </summary>
    private readonly List<InviteAttachmentDto> _files = new();

    /// <summary>
    /// Shown in the drawer's Failure slot after ReviewAsync fails. _busy is passed as Busy while
    /// the preview is pending.
    /// </summary>
    private string? _failure;
    private bool _busy;
    /// <summary>
    /// Disables both the file drop and the picker while files are copied into memory, and swaps the
    /// hint text for Reading….
    /// </summary>
    private bool _reading;
    private string? _fileProblem;
    /// <summary>
    /// The registration returned by Editors.Track, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>The request and the server's preview of what it would send, for the page to show.</summary>
    [Parameter]
    public EventCallback<(InviteRequest Request, InvitePreviewDto Sent)> OnReview { get; set; }

    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Registers a callback that gives the drawer's title while HoldsTyping is true and null
    /// otherwise, so the answer is worked out each time the registry asks, not once here. The
    /// second argument is the window's Closed value, or its default when no WindowLifetime cascades
    /// in.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(() => HoldsTyping ? "Invite a new staff member" : null,
            Lifetime?.Closed ?? default);

    /// <summary>
    /// Releases the registration; the null check covers a disposal before OnInitialized ran.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>Who will receive it, and a way to complete the record.</summary>
    private bool Ready => _name.Trim().Length > 0
        && (_mobile.Trim().Length > 0 || _email.Trim().Length > 0)
        && _roleId > 0 && _teamId > 0 && _starts is not null
        // A time without a day names no final moment at all.
        && !(_stopsOn is null && _stopsAt is not null);

    /// <summary>Something typed or attached that closing the drawer would lose.</summary>
    private bool HoldsTyping => _name.Trim().Length > 0 || _mobile.Trim().Length > 0
        || _email.Trim().Length > 0 || _files.Count > 0;

    /// <summary>
    /// Runs the three lookups in turn, each in its own try, so a failing one sets only its own
    /// failure text and the others still load. Any exception counts: an ApiException supplies its
    /// own message, and anything else gets a fixed one.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            // Both requests start before either is awaited, so the two calls run side by side
            // rather than one after the other.
            var roles = Api.GetAssignableRolesAsync();
            var teams = Api.GetTeamsAsync();
            // The null-forgiving operator lets a null answer reach OrderBy, which throws, and that
            // lands in the catch with the fixed message. Roles are stored before teams are
            // awaited, so a failing teams call can leave _roles filled while _lookupFailure hides
            // both selects.
            _roles = (await roles)!.OrderBy(r => r.RoleName).ToList();
            _teams = (await teams)!.OrderBy(t => t.Name).ToList();
        }
        catch (Exception ex) { _lookupFailure = (ex as ApiException)?.Message ?? "The server did not answer."; }

        // A null answer becomes an empty list, which InductionNote reads as no offices set up.
        try { _offices = await Api.GetInductionPlacesAsync() ?? new(); }
        catch (Exception ex) { _officesFailure = (ex as ApiException)?.Message ?? "the server did not answer."; }

        // _withDocs is set here, so the terms box starts ticked exactly when the setup is Ready
        // and MayApprove. It starts unticked in every other case, including a failed load.
        try { _setup = await Api.GetEmploymentSetupAsync(); _withDocs = _setup is { Ready: true, MayApprove: true }; }
        catch (Exception ex) { _setupFailure = (ex as ApiException)?.Message ?? "the server did not answer."; }
    }

    /// <summary>
    /// Built afresh from the current fields on every read. ReviewAsync reads it once and uses that
    /// one object for both the preview and the page.
    /// </summary>
    private InviteRequest Request
    {
        get
        {
            // The name is trimmed but kept even when empty; Ready keeps an empty name from
            // reaching review.
            var name = _name.Trim();
            // Blank turns whitespace-only contact fields into null, so the server sees a missing
            // mobile or email rather than spaces.
            var mobile = Blank(_mobile);
            var email = Blank(_email);
            var role = _roleId;
            var team = _teamId;
            var starts = _starts;
            // No files is sent as null rather than an empty list. ToList copies the list, so later
            // picks or removals do not change a request already handed out.
            var files = _files.Count == 0 ? null : _files.ToList();
            // Terms go only while the box is ticked. Fields the setup does not ask for go with
            // whatever they hold, which is null unless set.
            var docs = _withDocs
                ? new EmploymentTermsRequest(_pay, _hours, _kind, Blank(_reportsTo), Blank(_place), _acceptBy)
                : null;
            var test = _test;
            /* The induction's own fields, sent whenever any one of them was filled in. */
            var induction = _inductionOn is null && _inductionFrom is null && _inductionTo is null && _inductionPlaceId is null
                ? null
                : new InductionRequest(_inductionOn, _inductionFrom, _inductionTo, _inductionPlaceId);
            // StopsAt is null when no day is chosen, and the link's life is then left to the
            // form's settings.
            return new InviteRequest(name, mobile, email, role, team, starts, files, docs, test,
                induction, StopsAt);
        }
    }

    /// <summary>The day and the time joined, with an untimed day taken to the default stop time.</summary>
    private DateTime? StopsAt
    {
        get
        {
            // No day means no cutoff, even if a time was typed; Ready blocks that case before any
            // request is made. For example, a day with 09:30 gives that day at 09:30, and the same
            // day with no time gives it at 17:00.
            if (_stopsOn is not { } day) return null;
            // Date drops any time the date picker carried, so only _stopsAt or DefaultStop sets
            // the hour.
            return day.Date + (_stopsAt ?? DefaultStop);
        }
    }

    /// <summary>What the link will say, in plain words, so that a day or a time cannot catch
    /// anybody out.</summary>
    private string StopsNote => StopsAt is { } at
        ? $"The link stops working at {FormSending.ClockWords(at.TimeOfDay)} on {FormSending.StartWords(at)}, for this invitation only."
        : _stopsAt is null
            ? "Optional. Left blank, the link works for as long as the form's settings say."
            : "Choose the day as well, or clear the time. Left blank, the link works for as long as the form's settings say.";

    /// <summary>The picker's help, saying why it may be empty.</summary>
    private string InductionNote => _officesFailure is not null
        ? "Optional. The offices did not load: " + _officesFailure
        : _offices.Count == 0
        ? "Optional. No offices are set up for the place: an administrator marks them under Admin › Settings › Property."
        : "Optional. An invitation email with {induction date}, {induction time} or {induction place} in it shows these. The place prints the office's address.";

    /// <summary>A time input's value, as hours and minutes.</summary>
    private static string Clock(TimeSpan? t) => t is { } x
        ? new DateTime(1, 1, 1).Add(x).ToString("HH:mm", CultureInfo.InvariantCulture) : "";

    /// <summary>
    /// Parses a time input's change value through TimeFieldText.TryParse. A cleared or unreadable
    /// field gives null, which clears the bound value.
    /// </summary>
    private static TimeSpan? Time(ChangeEventArgs e)
        => TimeFieldText.TryParse(e.Value?.ToString(), out var t) ? t : null;

    /// <summary>Asks the server to say what it will send, so that the reader signs once,
    /// looking at everything, and not once to prepare the documents and again to approve
    /// them. Nothing has been sent yet.</summary>
    private async Task ReviewAsync()
    {
        // Clears the last error before trying, so a retry that works leaves no old message behind.
        _busy = true; _failure = null;
        try
        {
            // Read once, so the preview and the request given to the page carry the same data.
            var request = Request;
            // The preview needs the files' names and sizes only; the page keeps the full
            // request, contents and all, for the sending.
            await OnReview.InvokeAsync((request, await Api.PreviewInviteAsync(request with { Attachments = request.Attachments?.Select(a => a with { Content = null! }).ToList() })));
        }
        catch (Exception ex)
        {
            // An ApiException's message is shown as the server gave it. Any other failure,
            // including one thrown by the OnReview handler, gets the fixed text.
            _failure = (ex as ApiException)?.Message ?? "The server did not answer. Nothing was sent.";
        }
        finally { _busy = false; }
    }

    /* ---- Attachments ------------------------------------------------------ */

    /// <summary>Takes files from the picker or a drop: it checks them against the limits
    /// first, then reads each one into memory, adding all of them or none.</summary>
    private async Task OnFilesPickedAsync(InputFileChangeEventArgs e)
    {
        // Clears the last file problem so that a new pick starts clean.
        _fileProblem = null;
        // Asks for at least as many files as were picked, and never fewer than six, so this call
        // does not refuse a large pick on its own; the check below judges the whole set.
        var picked = e.GetMultipleFiles(Math.Max(e.FileCount, 6));
        // The limits are the server's own, named before a byte is sent.
        string? problem = InviteAttachments.Problems(_files
            .Select(f => (f.FileName, f.Bytes))
            .Concat(picked.Select(p => (p.Name, p.Size)))
            .ToList())
            ?.FirstOrDefault();
        // The files already held and the new ones are checked together by name and size, so limits
        // on the whole set apply to the total and not to this pick alone. Only the first problem
        // is shown, and nothing is read when there is one.
        if (problem is not null) { _fileProblem = problem; return; }

        // Set before any reading, so the drop and the picker stay disabled until the finally
        // clears it.
        _reading = true;
        try
        {
            // Files are gathered here first and added only after every one has been read, so a
            // failure part-way through leaves _files unchanged.
            var read = new List<InviteAttachmentDto>();
            foreach (var picked1 in picked)
            {
                // Each file is copied whole into memory before its DTO is made. Bytes records the
                // length actually read, not the size the browser reported.
                using var buffer = new MemoryStream();
                // The stream refuses to read past the 10 MB limit.
                await using var source = picked1.OpenReadStream(10 * 1024 * 1024);
                // Going past the 10 MB cap given to OpenReadStream throws, and the catch below
                // turns that into the general message.
                await source.CopyToAsync(buffer);
                read.Add(new InviteAttachmentDto(picked1.Name, buffer.Length, buffer.ToArray()));
            }
            // A single AddRange keeps the batch all or nothing.
            _files.AddRange(read);
        }
        catch
        {
            // The message says what to do, because a reader whose file cannot be read has
            // no way of knowing which one, only that none of them were added.
            _fileProblem = "A file could not be read. Nothing was added. Try choosing it again.";
        }
        finally { _reading = false; }
    }

    /// <summary>
    /// Removes the first entry equal to this file and clears any file problem, since the set that
    /// problem described has changed.
    /// </summary>
    private void Remove(InviteAttachmentDto file) { _files.Remove(file); _fileProblem = null; }

    /// <summary>
    /// Null or whitespace-only text gives null, and anything else comes back trimmed; for example "
    /// Sam " gives "Sam".
    /// </summary>
    private static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /* ---- Layout ----------------------------------------------------------- */

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The whole drawer is one DsDrawer. Sequence numbers here and in every helper are fixed
        // for each source position, so the renderer can match elements between renders, and the
        // helpers own separate ranges that must not overlap.
        builder.OpenComponent<DsDrawer>(0);
        builder.AddComponentParameter(1, "Open", true);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.AddComponentParameter(3, "Kicker", "Payroll · new staff");
        builder.AddComponentParameter(4, "Title", "Invite a new staff member");
        builder.AddComponentParameter(5, "SaveLabel", "Review the messages");
        // Ready is worked out on every render, so the save button follows each keystroke in the
        // fields bound on oninput.
        builder.AddComponentParameter(6, "CanSave", Ready);
        builder.AddComponentParameter(7, "Busy", _busy);
        // Save runs ReviewAsync, which only asks for a preview.
        builder.AddComponentParameter(8, "OnSave", EventCallback.Factory.Create(this, new Func<Task>(ReviewAsync)));
        builder.AddComponentParameter(9, "Failure", _failure);
        // Body is cast to a RenderFragment, so Body draws the drawer's content each time the
        // drawer renders it.
        builder.AddComponentParameter(10, "Body", (RenderFragment)Body);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays the form out in order: test flag, name, contacts, position and team, start date, link
    /// cutoff, induction, terms and files. Sequence numbers jump ahead wherever a helper uses a run
    /// of them.
    /// </summary>
    private void Body(RenderTreeBuilder b)
    {
        b.OpenElement(11, "div");
        b.AddAttribute(12, "class", "ns-dbody");
        b.AddMarkupContent(13, "<p class=\"ns-lead\">They get a link to the payroll form, on their own phone. You see the exact messages before anything goes.</p>");

        b.OpenElement(14, "label");
        b.AddAttribute(15, "class", "fm-ack");
        b.OpenElement(16, "input");
        b.AddAttribute(17, "type", "checkbox");
        b.AddAttribute(18, "checked", _test);
        // A checkbox change carries a bool, so this is true only for a ticked box.
        b.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _test = e.Value is true));
        b.CloseElement();
        b.AddMarkupContent(21, "<span>This is a test. Send it to your own phone or email: the staff record it makes is marked as a test user, and it is never matched to anybody on file.</span>");
        b.CloseElement();

        b.OpenElement(23, "label");
        b.AddAttribute(24, "class", "ns-f");
        b.AddMarkupContent(25, "<span>Their name</span>");
        b.OpenElement(26, "input");
        b.AddAttribute(27, "class", "fm-in");
        b.AddAttribute(28, "maxlength", "120");
        b.AddAttribute(29, "placeholder", "As they would write it");
        // Name, mobile and email bind on oninput rather than onchange, so Ready and HoldsTyping
        // see each keystroke and the save button enables without leaving the field. BoundText uses
        // 30 and 31 here.
        BoundText(b, 30, _name, v => _name = v, "oninput");
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(33, "div");
        b.AddAttribute(34, "class", "ns-two");
        b.OpenElement(35, "label");
        b.AddAttribute(36, "class", "ns-f");
        b.AddMarkupContent(37, "<span>Mobile</span>");
        b.OpenElement(38, "input");
        b.AddAttribute(39, "class", "fm-in");
        b.AddAttribute(40, "inputmode", "tel");
        b.AddAttribute(41, "maxlength", "30");
        b.AddAttribute(42, "placeholder", "021 …");
        BoundText(b, 43, _mobile, v => _mobile = v, "oninput");
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(46, "label");
        b.AddAttribute(47, "class", "ns-f");
        b.AddMarkupContent(48, "<span>Personal email</span>");
        b.OpenElement(49, "input");
        b.AddAttribute(50, "class", "fm-in");
        b.AddAttribute(51, "inputmode", "email");
        b.AddAttribute(52, "maxlength", "254");
        b.AddAttribute(53, "placeholder", "name@example.com");
        BoundText(b, 54, _email, v => _email = v, "oninput");
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        // The help line describes the channel the server chooses; nothing in this code picks
        // between mobile and email.
        b.AddMarkupContent(57, "<span class=\"fm-k\">With both, the link goes by email. With only one, the link and the code both go that way.</span>");

        // Uses sequence numbers 58 to 89.
        PositionAndTeam(b);

        b.OpenElement(90, "label");
        b.AddAttribute(91, "class", "ns-f ns-half");
        b.AddMarkupContent(92, "<span>Start date</span>");
        // DateField takes four numbers from its start, here 93 to 96, which is why the next number
        // is 98.
        DateField(b, 93, _starts, v => _starts = v);
        b.CloseElement();
        b.AddMarkupContent(98, "<span class=\"fm-k\">Set by payroll, not by them. The staff record is made from their form with these.</span>");

        b.OpenElement(99, "div");
        b.AddAttribute(100, "class", "ns-two");
        b.OpenElement(101, "label");
        b.AddAttribute(102, "class", "ns-f");
        b.AddMarkupContent(103, "<span>Link stops working on</span>");
        DateField(b, 104, _stopsOn, v => _stopsOn = v);
        b.CloseElement();
        b.OpenElement(109, "label");
        b.AddAttribute(110, "class", "ns-f");
        b.AddMarkupContent(111, "<span>Link stops working at</span>");
        // TimeInput takes six numbers, here 112 to 117.
        TimeInput(b, 112, _stopsAt, v => _stopsAt = v);
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(119, "span");
        b.AddAttribute(120, "class", "fm-k");
        // StopsNote is worked out again on each render, so the text follows the chosen day and
        // time.
        b.AddContent(121, StopsNote);
        b.CloseElement();

        // Induction uses 123 to 172, and Terms uses 173 to 265.
        Induction(b);
        Terms(b);

        b.OpenComponent<DsFileDrop>(267);
        b.AddComponentParameter(268, "Class", "idrop");
        // Disabled while a batch is being read, so a second drop cannot start alongside the first.
        b.AddComponentParameter(269, "Enabled", !_reading);
        b.AddComponentParameter(270, "ChildContent", (RenderFragment)Files);
        b.CloseComponent();
        b.CloseElement();
    }

    private void PositionAndTeam(RenderTreeBuilder b)
    {
        // On a lookup failure one error replaces both selects and the method returns. Role and
        // team then stay at zero, so Ready stays false and the drawer cannot go to review.
        if (_lookupFailure is { } failure)
        {
            b.OpenComponent<DsStateInlineError>(58);
            b.AddComponentParameter(59, "Title", "Positions and teams did not load");
            b.AddComponentParameter(60, "Message", failure);
            b.CloseComponent();
            return;
        }

        b.OpenElement(61, "div");
        b.AddAttribute(62, "class", "ns-two");
        b.OpenElement(63, "label");
        b.AddAttribute(64, "class", "ns-f");
        b.AddMarkupContent(65, "<span>Position</span>");
        b.OpenElement(66, "select");
        b.AddAttribute(67, "class", "fm-in");
        // BindConverter formats the id, and CreateBinder parses the chosen option's value back to
        // an int. SetUpdatesAttributeName tells the renderer that this event updates the value
        // attribute.
        b.AddAttribute(68, "value", BindConverter.FormatValue(_roleId));
        b.AddAttribute(69, "onchange", EventCallback.Factory.CreateBinder(this, v => _roleId = v, _roleId));
        b.SetUpdatesAttributeName("value");
        // The Choose… option carries 0, the same value as an unset id.
        b.OpenElement(70, "option");
        b.AddAttribute(71, "value", "0");
        b.AddMarkupContent(72, "Choose…");
        b.CloseElement();
        // Every option reuses sequence numbers 73 to 75, as Blazor expects for content drawn in a
        // loop.
        foreach (var role in _roles)
        {
            b.OpenElement(73, "option");
            b.AddAttribute(74, "value", role.Id);
            b.AddContent(75, role.RoleName);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(77, "label");
        b.AddAttribute(78, "class", "ns-f");
        b.AddMarkupContent(79, "<span>Team</span>");
        b.OpenElement(80, "select");
        b.AddAttribute(81, "class", "fm-in");
        b.AddAttribute(82, "value", BindConverter.FormatValue(_teamId));
        b.AddAttribute(83, "onchange", EventCallback.Factory.CreateBinder(this, v => _teamId = v, _teamId));
        b.SetUpdatesAttributeName("value");
        b.OpenElement(84, "option");
        b.AddAttribute(85, "value", "0");
        b.AddMarkupContent(86, "Choose…");
        b.CloseElement();
        foreach (var team in _teams)
        {
            b.OpenElement(87, "option");
            b.AddAttribute(88, "value", team.Id);
            b.AddContent(89, team.Name);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Draws the induction date, place, start time and finish time, each optional, followed by
    /// InductionNote.
    /// </summary>
    private void Induction(RenderTreeBuilder b)
    {
        b.OpenElement(123, "div");
        b.AddAttribute(124, "class", "ns-two");
        b.OpenElement(125, "label");
        b.AddAttribute(126, "class", "ns-f");
        b.AddMarkupContent(127, "<span>Induction date</span>");
        DateField(b, 128, _inductionOn, v => _inductionOn = v);
        b.CloseElement();

        b.OpenElement(133, "label");
        b.AddAttribute(134, "class", "ns-f");
        b.AddMarkupContent(135, "<span>Induction place</span>");
        b.OpenElement(136, "select");
        b.AddAttribute(137, "class", "fm-in");
        b.AddAttribute(138, "value", _inductionPlaceId?.ToString() ?? "");
        // With no offices the picker is disabled and shows No offices; InductionNote says whether
        // they failed to load or none exist.
        b.AddAttribute(139, "disabled", _offices.Count == 0);
        // The first option has an empty value, which fails int.TryParse and clears the place back
        // to null.
        b.AddAttribute(140, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => _inductionPlaceId = int.TryParse(e.Value?.ToString(), out var id) ? id : null));
        b.OpenElement(141, "option");
        b.AddAttribute(142, "value");
        b.AddContent(143, _offices.Count == 0 ? "No offices" : "Choose…");
        b.CloseElement();
        foreach (var office in _offices)
        {
            b.OpenElement(144, "option");
            b.AddAttribute(145, "value", office.Id);
            // Each option shows the office's name and address, which matches InductionNote's
            // statement that the place prints the address.
            b.AddContent(146, $"{office.Name} · {office.Address}");
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(150, "label");
        b.AddAttribute(151, "class", "ns-f");
        b.AddMarkupContent(152, "<span>Induction starts</span>");
        TimeInput(b, 153, _inductionFrom, v => _inductionFrom = v);
        b.CloseElement();

        b.OpenElement(160, "label");
        b.AddAttribute(161, "class", "ns-f");
        b.AddMarkupContent(162, "<span>Induction finishes</span>");
        TimeInput(b, 163, _inductionTo, v => _inductionTo = v);
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(170, "span");
        b.AddAttribute(171, "class", "fm-k");
        b.AddContent(172, InductionNote);
        b.CloseElement();
    }

    /// <summary>The job offer and agreement, when the setup allows this reader to send them.</summary>
    private void Terms(RenderTreeBuilder b)
    {
        // Draws nothing while the setup has not arrived; only a failed load leaves a line saying
        // why.
        if (_setup is not { } setup)
        {
            if (_setupFailure is { } failure)
            {
                b.OpenElement(263, "span");
                b.AddAttribute(264, "class", "fm-k");
                b.AddContent(265, "The job offer and agreement did not load: " + failure);
                b.CloseElement();
            }
            return;
        }

        b.OpenElement(173, "label");
        b.AddAttribute(174, "class", "fm-ack");
        b.OpenElement(175, "input");
        b.AddAttribute(176, "type", "checkbox");
        b.AddAttribute(177, "checked", _withDocs);
        // The box can change only when the setup is Ready and the reader MayApprove, the same test
        // that OnInitializedAsync used to tick it. With either one missing it stays unticked, so
        // no terms are sent.
        b.AddAttribute(178, "disabled", !setup.Ready || !setup.MayApprove);
        b.AddAttribute(179, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _withDocs = e.Value is true));
        b.CloseElement();
        b.AddMarkupContent(181, "<span>Send the job offer and employment agreement to accept first</span>");
        b.CloseElement();

        // Only one kind of help shows: the setup's own Problem first, then the missing permission,
        // and the terms fields only when everything allows them and the box is ticked.
        if (!setup.Ready)
        {
            b.OpenElement(182, "span");
            b.AddAttribute(183, "class", "fm-k");
            b.AddContent(184, setup.Problem);
            b.CloseElement();
        }
        else if (!setup.MayApprove)
        {
            b.AddMarkupContent(185, "<span class=\"fm-k\">Sending them gives the employer's approval, so it needs Approve employment documents. Ask someone who holds it to send this invitation.</span>");
        }
        else if (_withDocs)
        {
            b.OpenElement(186, "span");
            b.AddAttribute(187, "class", "fm-k");
            b.AddContent(188, $"{setup.OfferTitle}, version {setup.OfferNumber} · {setup.AgreementTitle}, version {setup.AgreementNumber}. Their name, position, team and start date are filled from above.");
            b.CloseElement();

            b.OpenElement(197, "div");
            b.AddAttribute(198, "class", "ns-two");
            // Only the fields the setup Asks for get an input. AcceptBy is left out of the loop
            // because the Accept by date is always drawn after them.
            foreach (var field in setup.Asks.Where(a => a != EmploymentField.AcceptBy))
                TermField(b, field);
            b.OpenElement(252, "label");
            b.AddAttribute(253, "class", "ns-f");
            b.AddMarkupContent(254, "<span>Accept by</span>");
            DateField(b, 255, _acceptBy, v => _acceptBy = v);
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(260, "span");
            b.AddAttribute(261, "class", "fm-k");
            // The setup's approval line closes the section, under the terms fields.
            b.AddContent(262, setup.ApprovalLine);
            b.CloseElement();
        }
    }

    /// <summary>
    /// Draws one terms input with its own fixed range of sequence numbers; a field with no case
    /// draws nothing.
    /// </summary>
    private void TermField(RenderTreeBuilder b, EmploymentField field)
    {
        switch (field)
        {
            case EmploymentField.PayRate:
                b.OpenElement(199, "label");
                b.AddAttribute(200, "class", "ns-f");
                b.AddMarkupContent(201, "<span>Pay rate, $ an hour</span>");
                b.OpenElement(202, "input");
                b.AddAttribute(203, "class", "fm-in");
                b.AddAttribute(204, "type", "number");
                b.AddAttribute(205, "min", "0");
                b.AddAttribute(206, "step", "0.01");
                b.AddAttribute(207, "inputmode", "decimal");
                // Pay and hours are formatted and parsed with the invariant culture, to match the
                // number input's value, which uses a dot for decimals.
                b.AddAttribute(208, "value", BindConverter.FormatValue(_pay, CultureInfo.InvariantCulture));
                b.AddAttribute(209, "onchange", EventCallback.Factory.CreateBinder(this, v => _pay = v, _pay, CultureInfo.InvariantCulture));
                b.SetUpdatesAttributeName("value");
                b.CloseElement();
                b.CloseElement();
                break;
            case EmploymentField.HoursAWeek:
                b.OpenElement(210, "label");
                b.AddAttribute(211, "class", "ns-f");
                b.AddMarkupContent(212, "<span>Hours a week</span>");
                b.OpenElement(213, "input");
                b.AddAttribute(214, "class", "fm-in");
                b.AddAttribute(215, "type", "number");
                b.AddAttribute(216, "min", "0");
                // The min, max and step attributes guide the browser's control, and _hours keeps
                // whatever the binder parses from the field.
                b.AddAttribute(217, "max", "80");
                b.AddAttribute(218, "step", "0.5");
                b.AddAttribute(219, "inputmode", "decimal");
                b.AddAttribute(220, "value", BindConverter.FormatValue(_hours, CultureInfo.InvariantCulture));
                b.AddAttribute(221, "onchange", EventCallback.Factory.CreateBinder(this, v => _hours = v, _hours, CultureInfo.InvariantCulture));
                b.SetUpdatesAttributeName("value");
                b.CloseElement();
                b.CloseElement();
                break;
            case EmploymentField.Kind:
                b.OpenElement(222, "label");
                b.AddAttribute(223, "class", "ns-f");
                b.AddMarkupContent(224, "<span>Kind of employment</span>");
                b.OpenElement(225, "select");
                b.AddAttribute(226, "class", "fm-in");
                // The kind goes into the option value as its byte number, so a kind stored as 2
                // selects the option with value 2. An empty value clears the kind to null.
                b.AddAttribute(227, "value", _kind is { } kind ? ((byte)kind).ToString() : "");
                b.AddAttribute(228, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => _kind = int.TryParse(e.Value?.ToString(), out var n) ? (EmploymentKind)(byte)n : null));
                b.OpenElement(229, "option");
                b.AddAttribute(230, "value");
                b.AddMarkupContent(231, "Choose…");
                b.CloseElement();
                // Every EmploymentKind value is offered, with its wording from
                // EmploymentDocuments.KindWord.
                foreach (var each in Enum.GetValues<EmploymentKind>())
                {
                    b.OpenElement(232, "option");
                    b.AddAttribute(233, "value", (int)(byte)each);
                    b.AddContent(234, EmploymentDocuments.KindWord(each));
                    b.CloseElement();
                }
                b.CloseElement();
                b.CloseElement();
                break;
            case EmploymentField.ReportsTo:
                b.OpenElement(235, "label");
                b.AddAttribute(236, "class", "ns-f");
                b.AddMarkupContent(237, "<span>Reports to</span>");
                b.OpenElement(238, "input");
                b.AddAttribute(239, "class", "fm-in");
                b.AddAttribute(240, "maxlength", "120");
                b.AddAttribute(241, "placeholder", "Name and role");
                // Reports to and Place of work bind on onchange, so they update only when the
                // field loses focus; neither one affects Ready.
                BoundText(b, 242, _reportsTo, v => _reportsTo = v, "onchange");
                b.CloseElement();
                b.CloseElement();
                break;
            case EmploymentField.PlaceOfWork:
                b.OpenElement(244, "label");
                b.AddAttribute(245, "class", "ns-f");
                b.AddMarkupContent(246, "<span>Place of work</span>");
                b.OpenElement(247, "input");
                b.AddAttribute(248, "class", "fm-in");
                b.AddAttribute(249, "maxlength", "200");
                BoundText(b, 250, _place, v => _place = v, "onchange");
                b.CloseElement();
                b.CloseElement();
                break;
        }
    }

    /// <summary>
    /// Draws the drop area's contents: a heading and a hint that change with _withDocs, each file
    /// held so far with its own remove button, the picker, and any file problem.
    /// </summary>
    private void Files(RenderTreeBuilder b)
    {
        b.OpenElement(271, "span");
        b.AddAttribute(272, "class", "idrop-t");
        // With terms ticked, the offer and agreement come from the setup, so the heading asks only
        // for other files.
        b.AddContent(273, _withDocs ? "Other files to send with the email" : "Files to send with the email");
        b.CloseElement();
        b.OpenElement(275, "span");
        b.AddAttribute(276, "class", "idrop-p");
        b.AddContent(277, _withDocs
            ? "Anything else they need to read. The files go with the email, not the text, and are not kept in Raldalio."
            : "Drag the employment agreement and the job offer here. They go with the email, not the text, and are not kept in Raldalio.");
        b.CloseElement();

        if (_files.Count > 0)
        {
            b.OpenElement(278, "div");
            b.AddAttribute(279, "class", "dfiles");
            foreach (var file in _files)
            {
                b.OpenElement(280, "div");
                b.AddAttribute(281, "class", "dfile");
                b.OpenElement(282, "span");
                b.AddAttribute(283, "class", "dfile-t");
                b.OpenElement(284, "span");
                b.AddAttribute(285, "class", "dfile-n");
                b.AddAttribute(286, "title", file.FileName);
                b.AddContent(287, file.FileName);
                b.CloseElement();
                b.OpenElement(289, "span");
                b.AddAttribute(290, "class", "dfile-s");
                // The size shown is the number of bytes actually read.
                b.AddContent(291, CommsLetterRules.Size(file.Bytes));
                b.CloseElement();
                b.CloseElement();
                b.OpenElement(293, "button");
                b.AddAttribute(294, "type", "button");
                b.AddAttribute(295, "class", "ilink");
                b.AddAttribute(296, "aria-label", "Remove " + file.FileName);
                // Each button captures its own file, so clicking it removes that entry.
                b.AddAttribute(297, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Remove(file)));
                b.AddContent(298, "Remove");
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }

        b.OpenElement(299, "span");
        b.AddAttribute(300, "class", "idrop-a");
        b.OpenElement(301, "label");
        b.AddAttribute(302, "class", "ibtn");
        b.AddContent(303, "Choose files");
        b.OpenComponent<InputFile>(304);
        // Each change of the picker goes to OnFilesPickedAsync as a fresh batch.
        b.AddComponentParameter(305, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFilesPickedAsync));
        b.AddComponentParameter(306, "multiple", true);
        // The accept attribute only guides the browser's file dialog.
        b.AddComponentParameter(307, "accept", ".pdf,.doc,.docx,.jpg,.jpeg,.png");
        b.AddComponentParameter(308, "disabled", _reading);
        b.CloseComponent();
        b.CloseElement();
        b.OpenElement(310, "span");
        b.AddAttribute(311, "class", "idrop-h");
        b.AddContent(312, _reading ? "Reading…" : "PDF, Word or a picture, up to 5 files and 10 MB in all");
        b.CloseElement();
        b.CloseElement();

        if (_fileProblem is { } problem)
        {
            b.OpenElement(313, "div");
            b.AddAttribute(314, "class", "derr");
            // The alert role lets a screen reader announce the problem when it appears, and the
            // triangle is hidden from it.
            b.AddAttribute(315, "role", "alert");
            b.AddMarkupContent(316, "<span aria-hidden=\"true\">▲</span>");
            b.OpenElement(317, "span");
            b.AddContent(318, problem);
            b.CloseElement();
            b.CloseElement();
        }
    }

    /// <summary>A text input's value and the binder that writes it back on the given event.</summary>
    private void BoundText(RenderTreeBuilder b, int seq, string value, Action<string?> set, string on)
    {
        // Uses seq and seq + 1, so each call site must leave the next number free.
        b.AddAttribute(seq, "value", BindConverter.FormatValue(value));
        // The binder writes the parsed string back through set on the named event, oninput or
        // onchange.
        b.AddAttribute(seq + 1, on, EventCallback.Factory.CreateBinder(this, set, value));
        b.SetUpdatesAttributeName("value");
    }

    private void DateField(RenderTreeBuilder b, int seq, DateTime? value, Action<DateTime?> set)
    {
        // Takes seq to seq + 3, and the date component reports each change to set through
        // ValueChanged.
        b.OpenComponent<DsDateField<DateTime?>>(seq);
        b.AddComponentParameter(seq + 1, "Class", "fm-in fm-date");
        b.AddComponentParameter(seq + 2, "Value", value);
        b.AddComponentParameter(seq + 3, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, set));
        b.CloseComponent();
    }

    private void TimeInput(RenderTreeBuilder b, int seq, TimeSpan? value, Action<TimeSpan?> set)
    {
        b.OpenElement(seq, "input");
        b.AddAttribute(seq + 1, "class", "fm-in");
        b.AddAttribute(seq + 2, "type", "time");
        // A step of 300 seconds offers times in five-minute steps.
        b.AddAttribute(seq + 3, "step", "300");
        // Clock writes HH:mm with the invariant culture, so 9 hours 5 minutes shows as 09:05 and
        // null leaves the field empty.
        b.AddAttribute(seq + 4, "value", Clock(value));
        // Time parses the new value, so clearing the field sets the bound value to null.
        b.AddAttribute(seq + 5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => set(Time(e))));
        b.CloseElement();
    }
}
