/*
 * Renders the "Who" block of a supervision booking from a hand-built render tree. It shows one
 * group of rows for the staff being supervised and one for the supervisors, and each row is an
 * index into Booking.Staff. A row shows either the chosen person's card or a pick button, and the
 * single row held in _open also shows a search list of candidates. Edits go through
 * DrawerSupervision on the shared Booking object, and most are followed by OnChanged so the parent
 * can re-check and re-render. Focus is carried across renders in fields that OnAfterRenderAsync
 * applies through a lazily imported JavaScript module, which also drives keyboard walking of the
 * open list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Drawer;

public class BookSupervisionWho : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Index into Booking.Staff of the row whose search list is showing, or null when no list is
    /// open. It is shifted down by one whenever a row before it is dropped.
    /// </summary>
    private int? _open;
    /// <summary>
    /// Row whose data-seat-toggle button should get focus after the next render. It is cleared when
    /// that row has been dropped, so focus is not sent to a row that moved.
    /// </summary>
    private int? _focusBack;
    /// <summary>
    /// "s" or "v": the side whose add button should get focus after the next render, set when
    /// Escape drops an empty row.
    /// </summary>
    private string? _focusAdd;
    /// <summary>
    /// The _open value the current list walker was built for, so OnAfterRenderAsync only rebuilds
    /// the walker when a different row opens or the list closes.
    /// </summary>
    private int? _walkFor;
    private ElementReference _root;
    private ElementReference _listRef;
    /// <summary>
    /// The imported script module, loaded on the first render and kept until disposal.
    /// </summary>
    private IJSObjectReference? _js;
    /// <summary>
    /// Script-side keyboard walker for the open list's options. It must be released before a new
    /// one is made or the component goes away.
    /// </summary>
    private IJSObjectReference? _walk;
    /// <summary>
    /// Search text of the open list. Only one list is open at a time, so the text is shared and
    /// reset whenever a row opens or closes.
    /// </summary>
    private string _query = "";

    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>
    /// Rows are indexes into Booking.Staff. The handlers below change it in place through
    /// DrawerSupervision and then raise OnChanged.
    /// </summary>
    [Parameter, EditorRequired] public ApptBookRequest Booking { get; set; } = default!;
    [Parameter] public ApptBookChoicesDto? Choices { get; set; }
    [Parameter] public ApptBookCheckDto? Check { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public bool IsNew { get; set; }
    /// <summary>
    /// Raised when another booking kind is picked; the flag is true when that kind is Group.
    /// </summary>
    [Parameter] public EventCallback<bool> OnLeave { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The id "abk-who" on the heading below names this section for assistive tech, and _root
        // bounds the focus lookups done after render.
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "abk-cd");
        builder.AddAttribute(2, "data-tour", "roster-book-supervision");
        builder.AddAttribute(3, "aria-labelledby", "abk-who");
        builder.AddElementReferenceCapture(4, value => _root = value);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "abk-cdh");
        builder.AddMarkupContent(7, "<h3 class=\"abk-cdt\" id=\"abk-who\">Who</h3>");
        // The tag is shown only when Tag returns a value, so a block with no relevant checks and
        // nothing needed has no tag.
        if (Tag is { } tag)
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "abk-tag");
            builder.AddAttribute(10, "data-t", tag.Tone);
            builder.AddContent(11, tag.Text);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n    ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "abk-cdb");
        // The kind selector is offered only while the booking is new, preselected on Supervision.
        if (IsNew)
        {
            builder.OpenComponent<BookKindSeg>(15);
            builder.AddComponentParameter(16, "Value", BookKindSeg.Mode.Supervision);
            builder.AddComponentParameter(17, "OffersSupervision", true);
            builder.AddComponentParameter(18, "OnPick", EventCallback.Factory.Create<BookKindSeg.Mode>(this, ModeAsync));
            builder.CloseComponent();
        }

        // Staff side first, then supervisors. Both calls reuse the same sequence numbers, which is
        // allowed for repeated regions in a loop.
        foreach (var staffSide in new[] { true, false })
        {
            RenderSide(builder, staffSide);
        }

        builder.OpenElement(162, "span");
        builder.AddAttribute(163, "class", "abk-k");
        builder.AddContent(164, "No client now. When the supervision is finished, its time is claimed against the clients you talked about.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>One side of the block: the staff being supervised, or the supervisors.</summary>
    private void RenderSide(RenderTreeBuilder builder, bool staffSide)
    {
        // Rows are Booking.Staff indexes belonging to this side. "several" switches the wording
        // and the remove buttons; with three supervisors the label reads "Supervisors · 3".
        var rows = DrawerSupervision.Rows(Booking, staffSide);
        var several = rows.Count > 1;
        var label = several
            ? (staffSide ? "Staff" : "Supervisors") + " · " + rows.Count
            : staffSide ? "Staff member" : "Supervisor";
        // Distinct ids for the two sides keep each group's aria-labelledby pointing at its own
        // label.
        var labelId = "abk-sup-" + (staffSide ? "s" : "v");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "abk-fr");
        builder.AddAttribute(21, "role", "group");
        builder.AddAttribute(22, "aria-labelledby", labelId);
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "abk-k");
        builder.AddAttribute(25, "id", labelId);
        builder.AddContent(26, label);
        builder.CloseElement();
        builder.AddMarkupContent(27, "\n                ");

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "abk-wcs");
        foreach (var row in rows)
        {
            var workerId = Booking.Staff[row].WorkerId;
            // Only supervisor rows can be the lead. The "lead supervisor" wording is used only
            // when the booking is a group one.
            var lead = !staffSide && DrawerSupervision.LeadRow(Booking) == row;
            var role = staffSide ? "staff member" : lead && Group ? "lead supervisor" : "supervisor";

            if (workerId is int personId)
            {
                RenderPicked(builder, row, personId, staffSide, lead, several, role);
            }
            else
            {
                RenderEmpty(builder, row, staffSide, several);
            }

            // The open row's list is emitted straight after that row, so it appears under the row
            // it belongs to.
            if (_open == row)
            {
                RenderList(builder, row, workerId, staffSide, role);
            }
        }

        builder.OpenElement(153, "button");
        builder.AddAttribute(154, "type", "button");
        builder.AddAttribute(155, "class", "abk-add");
        // OnAfterRenderAsync looks up this data-sup-add value to send focus here after Escape
        // drops an empty row.
        builder.AddAttribute(156, "data-sup-add", staffSide ? "s" : "v");
        builder.AddAttribute(157, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NewRowAsync(staffSide)));
        builder.AddContent(158, staffSide ? "+ Add a staff member" : "+ Add a supervisor");
        builder.CloseElement();

        // The hint appears only on the supervisor side, when DrawerSupervision.In(Booking, 1) is
        // not null. With a group booking and more than one supervisor it explains the lead's role;
        // otherwise it says why the list is filtered.
        if (!staffSide && DrawerSupervision.In(Booking, 1) != null)
        {
            builder.OpenElement(159, "span");
            builder.AddAttribute(160, "class", "abk-k");
            builder.AddContent(161, Group && several
                ? "The lead starts it, keeps it going and finishes it. The others join, write notes and can take the lead."
                : "Only people who can run supervisions are offered.");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>A row with someone on it.</summary>
    private void RenderPicked(RenderTreeBuilder builder, int row, int personId, bool staffSide, bool lead, bool several, string role)
    {
        // Name, position and hours come from the check result and the choices list, either of
        // which may still be null. The name falls back from choice to check to "Someone".
        var check = Check?.Workers.FirstOrDefault(w => w.WorkerId == personId);
        var choice = Choices?.Staff.FirstOrDefault(s => s.Id == personId);
        var name = choice?.Name ?? check?.Name ?? "Someone";
        var chips = DrawerChecks.Chips(Check, personId);
        // The next-line note is fetched only for staff rows of a group booking.
        var next = Group && staffSide ? DrawerSupervision.NextLine(Check, personId) : null;

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "abk-wc");
        builder.AddAttribute(32, "data-k", "s");
        builder.AddAttribute(33, "data-staff-row", row);
        // With no check result for this person, the card tone is worked out as if the level were
        // Ok.
        builder.AddAttribute(34, "data-t", DrawerChecks.CardTone(check?.Level ?? ApptCheckLevel.Ok, false));

        builder.OpenElement(35, "span");
        builder.AddAttribute(36, "class", "abk-av");
        builder.AddAttribute(37, "aria-hidden", "true");
        builder.AddContent(38, DrawerSearch.Initials(name));
        builder.CloseElement();
        builder.AddMarkupContent(39, "\n                                ");

        builder.OpenElement(40, "span");
        builder.AddAttribute(41, "class", "abk-wcn");
        builder.OpenElement(42, "b");
        builder.AddContent(43, name);
        builder.AddContent(44, choice?.IsMe == true ? " (you)" : "");
        builder.CloseElement();
        builder.AddMarkupContent(45, "\n                                    ");
        builder.OpenElement(46, "span");
        builder.AddAttribute(47, "class", "abk-k");
        // Position words from the choices take priority; the check's position is used only when
        // they give null.
        builder.AddContent(48, DrawerSupervision.PositionWords(choice, row, Booking, Choices?.Staff ?? []) ?? check?.Position);
        builder.CloseElement();
        if (next is { } line)
        {
            builder.OpenElement(49, "span");
            builder.AddAttribute(50, "class", "abk-k abk-sup-next");
            builder.AddAttribute(51, "data-t", line.Item2);
            builder.AddContent(52, line.Item1);
            builder.CloseElement();
        }
        // The chip strip is rendered only when there is a "Leads" chip or at least one check chip,
        // so no empty container is left behind.
        if (chips.Count > 0 || lead && Group)
        {
            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "class", "abk-sgc");
            if (lead && Group)
            {
                builder.OpenElement(55, "span");
                builder.AddAttribute(56, "class", "abk-cp");
                builder.AddAttribute(57, "data-t", "y");
                builder.AddContent(58, "Leads");
                builder.CloseElement();
            }
            foreach (var (text, tone) in chips)
            {
                builder.OpenElement(59, "span");
                builder.AddAttribute(60, "class", "abk-cp");
                builder.AddAttribute(61, "data-t", tone);
                builder.AddContent(62, text);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(63, "\n                                ");

        builder.OpenElement(64, "span");
        builder.AddAttribute(65, "class", "abk-wch");
        var hours = check?.Hours;
        if (!string.IsNullOrEmpty(hours))
        {
            // Hours are flagged as over only when a target exists and week hours exceed it by more
            // than 0.001, which absorbs floating rounding. A target of 37.5 with 37.5 hours is not
            // over; 38 is.
            var over = check!.TargetHours is double target && check.WeekHours > target + 0.001;
            builder.OpenElement(66, "span");
            builder.AddAttribute(67, "class", "abk-wchv");
            builder.AddAttribute(68, "data-over", over ? "1" : "0");
            builder.AddContent(69, hours);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(70, "\n                                ");

        builder.OpenElement(71, "span");
        builder.AddAttribute(72, "class", "abk-sup-acts");
        // "Make lead" is offered only on supervisor rows that are not already the lead.
        if (!staffSide && !lead)
        {
            builder.OpenElement(73, "button");
            builder.AddAttribute(74, "type", "button");
            builder.AddAttribute(75, "class", "abk-btn");
            builder.AddAttribute(76, "aria-label", "Make " + name + " the lead supervisor");
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MakeLeadAsync(row)));
            builder.AddContent(78, "Make lead");
            builder.CloseElement();
        }
        builder.OpenElement(79, "button");
        builder.AddAttribute(80, "type", "button");
        builder.AddAttribute(81, "class", "abk-btn");
        // The data-seat-toggle value is what OnAfterRenderAsync uses to return focus to this row's
        // Change button.
        builder.AddAttribute(82, "data-seat-toggle", row);
        builder.AddAttribute(83, "aria-expanded", _open == row ? "true" : "false");
        builder.AddAttribute(84, "aria-label", "Change the " + role + ", " + name);
        builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(row)));
        // Typing a letter on the button opens the list with that letter as the search.
        builder.AddAttribute(86, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => TypeToOpen(row, e)));
        builder.AddContent(87, "Change");
        builder.CloseElement();
        // The remove button is shown only when the side has more than one row, so a side's only
        // row cannot be removed here.
        if (several)
        {
            builder.OpenElement(88, "button");
            builder.AddAttribute(89, "type", "button");
            builder.AddAttribute(90, "class", "abk-ib");
            builder.AddAttribute(91, "aria-label", "Remove " + name);
            builder.AddAttribute(92, "title", "Remove " + name);
            builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(row)));
            builder.AddMarkupContent(94, "✕");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>A row waiting for someone to be picked.</summary>
    private void RenderEmpty(RenderTreeBuilder builder, int row, bool staffSide, bool several)
    {
        var open = _open == row ? "true" : "false";
        builder.OpenElement(95, "button");
        builder.AddAttribute(96, "type", "button");
        builder.AddAttribute(97, "class", "abk-pkc");
        // The empty row carries the same data-seat-toggle marker as a picked row's Change button,
        // so focus can return to either kind.
        builder.AddAttribute(98, "data-seat-toggle", row);
        builder.AddAttribute(99, "data-on", open);
        builder.AddAttribute(100, "data-t", "need");
        builder.AddAttribute(101, "aria-expanded", open);
        builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(row)));
        builder.AddAttribute(103, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => TypeToOpen(row, e)));
        builder.AddMarkupContent(104, "<span class=\"abk-pki\" aria-hidden=\"true\">+</span>\n                                ");
        builder.OpenElement(105, "span");
        builder.AddAttribute(106, "class", "abk-pkt");
        builder.OpenElement(107, "b");
        builder.AddContent(108, staffSide
            ? several ? "Pick a staff member" : "Pick the staff member"
            : several ? "Pick a supervisor" : "Pick the supervisor");
        builder.CloseElement();
        builder.AddMarkupContent(109, "\n                                    ");
        builder.OpenElement(110, "span");
        builder.AddAttribute(111, "class", "abk-k");
        builder.AddContent(112, staffSide
            ? several ? "Who else it is for" : "Whose supervision it is"
            : "Only people who can run supervisions");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(113, "\n                                ");
        builder.AddMarkupContent(114, "<span class=\"abk-sgbc\" aria-hidden=\"true\">▾</span>");
        builder.CloseElement();
    }

    /// <summary>The open row's search and the people it offers.</summary>
    private void RenderList(RenderTreeBuilder builder, int row, int? workerId, bool staffSide, string role)
    {
        // Options are computed once per render and used for both the buttons and the no-results
        // message.
        var options = Options(row);
        builder.OpenElement(115, "div");
        builder.AddAttribute(116, "class", "abk-pkl");
        builder.AddAttribute(117, "data-field", staffSide ? "Staff member" : "Supervisor");
        // Keydown handled on the list covers the search input too, because the input's keydown
        // bubbles up to this div; propagation stops here so the event does not reach the list's
        // ancestors.
        builder.AddAttribute(118, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ListKey));
        builder.AddEventStopPropagationAttribute(119, "onkeydown", true);
        // The captured list element is what the script walker and the focus call act on.
        builder.AddElementReferenceCapture(120, value => _listRef = value);

        builder.OpenElement(121, "input");
        builder.AddAttribute(122, "class", "abk-in");
        builder.AddAttribute(123, "type", "search");
        builder.AddAttribute(124, "data-walk-lead");
        builder.AddAttribute(125, "placeholder", "Search by name or role");
        builder.AddAttribute(126, "aria-label", "Search for the " + role);
        builder.AddAttribute(127, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => SearchKeyAsync(row, e)));
        builder.AddAttribute(128, "value", BindConverter.FormatValue(_query));
        // The oninput binder writes every keystroke into _query, and SetUpdatesAttributeName tells
        // the renderer that "value" is changed by this event when it diffs.
        builder.AddAttribute(129, "oninput", EventCallback.Factory.CreateBinder(this, value => _query = value!, _query));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        foreach (var option in options)
        {
            builder.OpenElement(130, "button");
            builder.AddAttribute(131, "type", "button");
            builder.AddAttribute(132, "class", "abk-pko");
            // The person already on the row is marked, so reopening a filled row shows who is
            // chosen.
            builder.AddAttribute(133, "data-on", option.Id == workerId ? "1" : "0");
            builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TakeAsync(row, option.Id)));
            builder.OpenElement(135, "span");
            builder.AddAttribute(136, "class", "abk-av");
            builder.AddAttribute(137, "aria-hidden", "true");
            builder.AddContent(138, DrawerSearch.Initials(option.Name));
            builder.CloseElement();
            builder.AddMarkupContent(139, "\n                                        ");
            builder.OpenElement(140, "span");
            builder.AddAttribute(141, "class", "abk-pkt");
            builder.OpenElement(142, "b");
            builder.AddContent(143, option.Name + (option.IsMe ? " (you)" : ""));
            builder.CloseElement();
            builder.AddMarkupContent(144, "\n                                            ");
            builder.OpenElement(145, "span");
            builder.AddAttribute(146, "class", "abk-k");
            builder.AddContent(147, DrawerSupervision.PositionWords(option, row, Booking, Choices?.Staff ?? []));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // A null Choices means the staff have not loaded yet. This takes precedence over the
        // no-results message, because options are empty in that state too.
        if (Choices == null)
        {
            builder.AddMarkupContent(148, "<span class=\"abk-k abk-none\" role=\"status\">Loading the staff</span>");
        }
        else if (options.Count == 0)
        {
            builder.OpenElement(149, "span");
            builder.AddAttribute(150, "class", "abk-k abk-none");
            builder.AddAttribute(151, "role", "status");
            // On the supervisor side with a blank search, an empty list means no one at all
            // qualifies rather than no match.
            builder.AddContent(152, !staffSide && string.IsNullOrWhiteSpace(_query)
                ? "Nobody you roster can run supervisions"
                : "Nobody matches");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Picking Supervision again does nothing; any other kind hands control to the parent with
    /// whether Group was chosen.
    /// </summary>
    private Task ModeAsync(BookKindSeg.Mode mode) =>
        mode == BookKindSeg.Mode.Supervision ? Task.CompletedTask : OnLeave.InvokeAsync(mode == BookKindSeg.Mode.Group);

    /// <summary>
    /// The tag beside the title: what the checks say about the people in
    /// this block, or "Needed" while a supervision still needs its people.
    /// </summary>
    private (string Text, string Tone)? Tag
    {
        get
        {
            // Worker ids already seated in this block; checks about anyone else are ignored.
            var seats = Booking.Staff.Where(s => s.WorkerId != null)
                .Select(s => s.WorkerId!.Value).ToHashSet();
            // Checks are kept when they concern a seated person and are not the "not assigned"
            // code, or when they are the "not chosen" code with no person. If DrawerChecks.Tag
            // gives nothing, "Needed" is shown only while DrawerSupervision.Needed holds.
            return DrawerChecks.Tag((Check?.Checks ?? []).Where(c =>
                (c.PersonId != null && seats.Contains(c.PersonId.Value)
                    && c.Code != ApptCheckCode.SupervisionNotAssigned)
                || (c.Code == ApptCheckCode.SupervisionNotChosen && c.PersonId == null)))
                ?? (DrawerSupervision.Needed(Booking) ? ("Needed", "err") : null);
        }
    }

    private bool Group => DrawerSupervision.Group(Booking);

    /// <summary>
    /// The people that match one row’s search, by name, by role, or as
    /// “you” - at most sixty of them.
    /// </summary>
    private IReadOnlyList<ApptStaffChoiceDto> Options(int row) =>
        DrawerSupervision.Options(Choices?.Staff ?? [], Booking, row)
            .Where(s => DrawerSearch.Matches(_query, [s.Name, s.Position, s.IsMe ? "you me" : null])).Take(60).ToList();

    private void Toggle(int row)
    {
        var was = _open;
        // Clicking the open row's own button closes it and clears the search. That path skips the
        // drop below, so the row stays even if it is empty.
        _open = _open == row ? null : row;
        _query = "";
        if (was is int w && w != row)
        {
            // Closing one to open another is not an exit, so a row that
            // walked away needs its slot taken back too.
            var count = Booking.Staff.Count;
            LeaveEmpty(w);
            // Dropping row w shifts every later row down one. If row 1 was open and empty and row
            // 3 is clicked, row 1 is dropped and the new open index becomes 2.
            if (Booking.Staff.Count != count && _open is int at && at > w) _open = at - 1;
        }
    }

    private Task NewRowAsync(bool staff)
    {
        // An empty row that was open is dropped before the new one opens.
        if (_open is int open) LeaveEmpty(open);
        _open = DrawerSupervision.Add(Booking, staff);
        _query = "";
        return OnChanged.InvokeAsync();
    }

    private Task RemoveAsync(int row)
    {
        // _open is adjusted before the remove so it keeps pointing at the same row. With row 4
        // open, removing row 2 leaves _open at 3.
        if (_open == row) _open = null;
        else if (_open is int at && at > row) _open = at - 1;
        DrawerSupervision.Remove(Booking, row);
        // Focus is not sent back to a row index that no longer means the same person.
        _focusBack = null;
        return OnChanged.InvokeAsync();
    }

    private Task MakeLeadAsync(int row)
    {
        _open = null;
        DrawerSupervision.MakeLead(Booking, row);
        // Lead is read again after the change, so focus lands on the Change button of whichever
        // row holds the lead now.
        _focusBack = DrawerSupervision.LeadRow(Booking);
        return OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Walking away from a row with no one on it drops the row; focus is
    /// then not sent back to it.
    /// </summary>
    private void LeaveEmpty(int row)
    {
        var was = Booking.Staff.Count;
        DrawerSupervision.DropEmpty(Booking, row);
        // Only a real drop cancels the pending focus; an occupied row is left as it is.
        if (Booking.Staff.Count != was) _focusBack = null;
    }

    /// <summary>
    /// Type a letter on a row's button and its search opens with that
    /// letter in it.
    /// </summary>
    private void TypeToOpen(int seat, KeyboardEventArgs e)
    {
        // When OpensWith gives null the key is ignored, leaving normal button keys to work.
        var letter = DrawerSearch.OpensWith(e.Key, e.CtrlKey, e.AltKey, e.MetaKey);
        if (letter == null) return;
        // A second letter on an already open row is appended, so typing "jo" searches "jo". On a
        // closed row, or a different one, the search starts fresh.
        _query = _open == seat ? _query + letter : letter;
        _open = seat;
    }

    private async Task TakeAsync(int row, int workerId)
    {
        DrawerSupervision.Pick(Booking, row, workerId, Choices?.Staff ?? []);
        // CloseList queues focus back to this row's button, then the parent is told about the
        // pick.
        CloseList();
        await OnChanged.InvokeAsync();
    }

    /// <summary>Enter takes the first person the search matches.</summary>
    private Task SearchKeyAsync(int row, KeyboardEventArgs e)
    {
        // Enter with no matches does nothing; otherwise it takes the first option in the same
        // order the list shows.
        if (e.Key == "Enter" && Options(row).FirstOrDefault() is { } first)
        {
            return TakeAsync(row, first.Id);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Escape closes the list; a row left with no one on it is dropped and
    /// focus goes to that side's add button.
    /// </summary>
    private async Task ListKey(KeyboardEventArgs e)
    {
        // Only Escape with a list open is handled; other keys fall through to the input and
        // options.
        if (e.Key != "Escape" || _open is not int seat) return;
        var was = Booking.Staff.Count;
        // The side is read before the drop, because the row may be gone afterwards. The bounds
        // test guards an _open index that is past the end of Booking.Staff.
        var staff = seat < was && DrawerSupervision.IsStaff(Booking.Staff[seat]);
        CloseList();
        DrawerSupervision.DropEmpty(Booking, seat);
        // If the row was occupied nothing is dropped: focus goes back to its button, and no change
        // is reported.
        if (Booking.Staff.Count != was)
        {
            _focusBack = null;
            _focusAdd = staff ? "s" : "v";
            await OnChanged.InvokeAsync();
        }
    }

    private void CloseList()
    {
        // The row being closed becomes the focus target, so the next render returns focus to its
        // button.
        _focusBack = _open;
        _open = null;
        _query = "";
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            // The module is imported once and cached; later renders reuse it.
            var js = _js ??= await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/roster-drawer.js");

            // Each pending focus request is cleared before the call, so a later render does not
            // repeat it.
            if (_focusBack is int seat)
            {
                _focusBack = null;
                await js.InvokeVoidAsync("focusFirst", _root,
                    $"[data-seat-toggle=\"{seat}\"]");
            }

            // After a row is dropped, focus goes to the add button of its side.
            if (_focusAdd is string side)
            {
                _focusAdd = null;
                await js.InvokeVoidAsync("focusFirst", _root,
                    "[data-sup-add=\"" + side + "\"]");
            }

            // Focus and walker work happen only when the open row changed since the last build;
            // otherwise the current walker stays in place.
            if (_open == _walkFor) return;
            _walkFor = _open;

            // The list walker is rebuilt for whichever row is open now.
            await ReleaseWalkAsync();
            if (_open != null)
            {
                _walk = await js.InvokeAsync<IJSObjectReference>("walkList", _listRef, ".abk-pko");
                // Focus moves into the search input of the newly opened list.
                await js.InvokeVoidAsync("focusFirst", _listRef, "input");
            }
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }

    private async Task ReleaseWalkAsync()
    {
        // The field is cleared before any await, so a second call cannot dispose the same walker
        // twice.
        var walk = _walk;
        _walk = null;
        if (walk == null) return;
        try
        {
            // The walker's own dispose is called first, then the .NET reference to it is released.
            await walk.InvokeVoidAsync("dispose");
            await walk.DisposeAsync();
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The walker is released before the module it came from; either may fail quietly if the
        // circuit is already gone.
        await ReleaseWalkAsync();
        try
        {
            if (_js != null) await _js.DisposeAsync();
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }
}
