/*
 * Drives a side drawer for joining roster shifts into a group, changing a group, or ungrouping
 * one. Each new Request reference resets the form in OnParametersSet: an existing group is read
 * from the request, and a new set is sorted by start time. A snapshot of the typed fields (Typing)
 * is kept in _openedAs, and the editor registry uses it to tell whether anything is unsaved.
 * SaveAsync and UngroupAsync send a single request and hand the answer to LandedAsync, which
 * closes on success or shows the problem and re-reads stale shifts. A serial number bumped per
 * request lets each awaited read or write drop its result once the dialog has moved on.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Drawer;

/// <summary>
/// Groups two or more shifts, changes a group, or takes it apart again. Each is a single request:
/// <see cref="ApptGroupCreateRequest"/>, <see cref="ApptGroupUpdateRequest"/> or
/// <see cref="ApptGroupUngroupRequest"/>. When it succeeds the dialog closes.
///
/// <para>The versions read are sent with the request, and the server checks them first. When the
/// server answers that they are stale, the shifts are read again.</para>
/// </summary>
public class GroupDialog : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Setting this to null hides the form. A different reference, even with equal contents, resets
    /// every field in OnParametersSet.
    /// </summary>
    [Parameter]
    public GroupSlide? Request { get; set; }

    /// <summary>
    /// Supplies the kind names for shift titles and the organisation's default travel settings
    /// shown as the first option of each list. It is read without a null check whenever Request is
    /// set, so it must be given then.
    /// </summary>
    [Parameter, EditorRequired]
    public ApptCentreDto? Centre { get; set; }

    /// <summary>
    /// Raised by the scrim, the close button, Escape, Cancel when not busy, and after a write the
    /// server accepts. The parent decides whether Request becomes null.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Raised after every write the server accepts, before OnClose. It is also raised when the
    /// write lands after the form has moved on to another request.
    /// </summary>
    [Parameter]
    public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Its Closed token, when there is one, is passed to the editor registry so the tracking ends
    /// with the window.
    /// </summary>
    [CascadingParameter]
    public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Gets a callback that re-reads the shifts while a request is open; the registration is
    /// dropped when Request becomes null.
    /// </summary>
    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    /// <summary>The group being changed, or <c>null</c> when these shifts are being joined into one.</summary>
    private ApptGroupDto? Existing =>
        Request != null ? _group : null;

    /// <summary>
    /// Whether these shifts can be grouped again each time they repeat. A group says so itself; a new
    /// set needs two or more shifts going ahead, each from a series of its own.
    /// </summary>
    private bool CanRepeat
    {
        get
        {
            // An existing group's own flag decides, whatever its members look like now.
            if (Existing is { } g)
            {
                return g.CanRepeat;
            }

            // Cancelled shifts are left out. With series 4, 4 and 7 there are 2 distinct values
            // for 3 shifts, so it is false. Two shifts with no series give one distinct null for 2
            // shifts, so that is false too.
            var members = Members.Where(m => !m.Cancelled).ToList();
            return members is { Count: >= 2 } && members.All(m => !m.Cancelled) &&
                members.Select(m => m.SeriesId).Distinct().Count() == members.Count;
        }
    }

    /// <summary>What turning this on or off will do to the other weeks, said beside the switch.</summary>
    private string RepeatHint
    {
        get
        {
            // The warning shows only while a group that repeats is open and its switch is now off;
            // any other state gets the general description.
            if (Existing is { Repeats: true } && !_repeats)
            {
                return "Turning it off takes apart the later groups that have not started. This one stays.";
            }

            return "Each week (each time the shifts repeat) they are grouped the same way, four weeks ahead. " +
                "Ungroup takes apart one week only.";
        }
    }

    /// <summary>
    /// An existing group's own flag is used. For a new set the gap is worked out from the start and
    /// end of the shifts going ahead, so a cancelled shift in the middle can still leave a gap.
    /// </summary>
    private bool Gap => Existing?.HasGap ??
        DrawerGroups.HasGap(Members.Where(m => !m.Cancelled).Select(m => (m.Start, m.End)));

    /// <summary>
    /// Switches between the new-set and change wording, and also names the tracked editor in
    /// OnInitialized.
    /// </summary>
    private string Eyebrow => Existing != null ? "Change the group" : "Group shifts";

    /// <summary>What the head names: the group, or else the worker of the first shift.</summary>
    private string Title => Existing is { } b ? DrawerGroups.Head(b) :
        Request?.Members.FirstOrDefault()?.WorkerName ?? "Group shifts";

    /// <summary>
    /// When closed, the aria label falls back to the plain wording because there is nothing to
    /// name.
    /// </summary>
    private string DialogName => Request != null ? $"{Eyebrow} · {Title}" : "Group shifts";

    /// <summary>
    /// Counts every member, cancelled ones included, and spans from the earliest start to the
    /// latest end. Shifts 09:00–11:00 and 13:00–15:00 on one day give 2 shifts, that day with the
    /// clock for 09:00, then that day with the clock for 15:00.
    /// </summary>
    private string Sub => Members.Count == 0 ? "" :
        $"{Members.Count} shifts · {Members.Min(m => m.Start).ToString("ddd d MMM", RosterView.En)} {SeriesRules.Clock(Members.Min(m => m.Start))} – " +
        $"{Members.Max(m => m.End).ToString("ddd d MMM", RosterView.En)} {SeriesRules.Clock(Members.Max(m => m.End))}";

    /// <summary>Whether something typed here has not been saved yet.</summary>
    private bool HoldsTyping => Request != null && !_busy && Typing() != _openedAs;

    /// <summary>What can be typed here. The members change only by reading them in again.</summary>
    private string Typing() =>
        $"{_kind}\u007c{_name.Trim()}\u007c{_oneCheckIn}\u007c{_splitTravel}\u007c{_repeats}\u007c{_cap}\u007c{_split}" +
        $"\u007c{_charge}\u007c{string.Join(',', _shares.OrderBy(s => s.Key, StringComparer.Ordinal).Select(s => $"{s.Key}={s.Value}"))}";

    /// <summary>
    /// The render tree is written by hand with fixed sequence numbers so the diff can match
    /// elements between renders. The wrapper and the aside are always emitted, and only data-open
    /// and inert change, so _panel stays a live element for the script handles set up on first
    /// render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dwrap");
        builder.AddAttribute(2, "data-open", Request == null ? "0" : "1");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "dscrim");
        // Clicking the dimmed backdrop closes exactly like the close button, with no busy check.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.CloseElement();
        builder.AddMarkupContent(6, " ");
        builder.OpenElement(7, "aside");
        builder.AddAttribute(8, "class", "drw agp-drw");
        builder.AddAttribute(9, "role", "dialog");
        builder.AddAttribute(10, "aria-modal", "true");
        builder.AddAttribute(11, "aria-label", DialogName);
        builder.AddAttribute(12, "tabindex", "-1");
        // While closed the panel is inert, so none of its controls can take focus or clicks.
        builder.AddAttribute(13, "inert", Request == null);
        // Only Escape does anything here, and only while a request is open; see KeyAsync.
        builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        // The captured panel is what gets focused, kept as the tab boundary and searched for
        // landing targets.
        builder.AddElementReferenceCapture(15, value => _panel = value);

        if (Request != null)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "dhead");
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "dhead-t");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "dhead-k");
            builder.AddContent(22, Eyebrow);
            builder.CloseElement();
            builder.AddMarkupContent(23, " ");
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "dhead-n");
            builder.AddContent(26, Title);
            builder.CloseElement();
            builder.AddMarkupContent(27, " ");
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "dhead-s");
            builder.AddContent(30, Sub);
            builder.CloseElement();
            builder.AddMarkupContent(31, " ");
            builder.OpenComponent<DsRecordId>(32);
            // Existing is null for a new set, so this label reads Joined shift and the Id is null
            // until a group exists.
            builder.AddComponentParameter(33, "Kind",
                Existing?.Kind == ApptGroupKind.TravelGroup ? "Travel group" : "Joined shift");
            builder.AddComponentParameter(34, "Id", (object?)Existing?.Id);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(35, " ");
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "type", "button");
            builder.AddAttribute(38, "class", "dhead-x");
            builder.AddAttribute(39, "aria-label", "Close");
            builder.AddAttribute(40, "title", "Close");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddMarkupContent(42, "✕");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(43, " ");

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "dbody agp");

            // The kind is chosen only for a new set; the update request carries no kind, so an
            // existing group keeps its own.
            if (Existing == null)
            {
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "dfield");
                builder.AddMarkupContent(48, "<span class=\"dlab\"><span id=\"agp-kind\">Kind</span></span> ");
                builder.OpenComponent<DsSegment>(49);
                builder.AddComponentParameter(50, "Fill", true);
                builder.AddComponentParameter(51, "Options", (IReadOnlyList<DsSegment.Option>)KindOptions);
                builder.AddComponentParameter(52, "Value", _kind.ToString());
                // The segment values are the enum member names from KindOptions, which is what
                // lets Enum.Parse map them back.
                builder.AddComponentParameter(53, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, v => KindPicked(Enum.Parse<ApptGroupKind>(v))));
                builder.AddComponentParameter(54, "LabelledBy", "agp-kind");
                builder.CloseComponent();
                builder.AddMarkupContent(55, " ");
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "dhint");
                // The hint follows the kind picked now, not the one suggested on open.
                builder.AddContent(58, _kind == ApptGroupKind.JoinedShift
                    ? "One after another with no gaps, one check-in and one check-out. Each shift keeps its own times, type and pay."
                    : "Gaps allowed. Each shift has its own check-in and check-out, and the travel is shared across the group.");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(59, "section");
            builder.AddAttribute(60, "class", "agp-sec");
            builder.AddAttribute(61, "aria-labelledby", "agp-members");
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "agp-sh");
            builder.AddMarkupContent(64, "<h3 class=\"agp-st\" id=\"agp-members\">Shifts</h3>");
            builder.OpenElement(65, "span");
            builder.AddAttribute(66, "class", "agp-k");
            // Shows the shifts going ahead out of all of them, e.g. 2 of 3 when one is cancelled.
            builder.AddContent(67, $"{Members.Count(m => !m.Cancelled)} of {Members.Count}");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(68, " ");
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "agp-gl");
            // Every member is listed, cancelled ones too, flagged with data-x so they can be
            // styled apart.
            foreach (var member in Members)
            {
                // The kind name is looked up in Centre by id and is null when the kind is not
                // there. The note may come back null, and then no note is drawn.
                var note = DrawerGroups.MemberNote(member.Title,
                    Centre.Kinds.FirstOrDefault(k => k.Id == member.KindId)?.Name, member.Cancelled);
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "agp-gr");
                builder.AddAttribute(73, "data-x", member.Cancelled ? "1" : "0");
                builder.OpenElement(74, "span");
                builder.AddAttribute(75, "class", "agp-gt");
                builder.AddContent(76, DrawerGroups.When(member.Start, member.End));
                builder.CloseElement();
                builder.AddMarkupContent(77, " ");
                builder.OpenElement(78, "span");
                builder.AddAttribute(79, "class", "agp-gn");
                builder.OpenElement(80, "b");
                builder.AddContent(81, member.Title);
                builder.CloseElement();
                if (note != null)
                {
                    builder.OpenElement(82, "span");
                    builder.AddAttribute(83, "class", "agp-k");
                    builder.AddContent(84, note);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(85, " ");

            builder.OpenElement(86, "label");
            builder.AddAttribute(87, "class", "dfield");
            builder.AddMarkupContent(88, "<span class=\"dlab\"><span>Name</span><span>Optional</span></span> ");
            builder.OpenElement(89, "input");
            // The browser caps the name at 100 characters; the value is trimmed on save and in
            // Typing.
            builder.AddAttribute(90, "maxlength", "100");
            builder.AddAttribute(91, "value", BindConverter.FormatValue(_name));
            // Bound on every keystroke rather than on change, so HoldsTyping sees a typed name at
            // once.
            builder.AddAttribute(92, "oninput", EventCallback.Factory.CreateBinder(this, value => _name = value, _name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(93, " ");
            builder.AddMarkupContent(94, "<span class=\"dhint\">Left empty, it is named from its place or first client.</span>");
            builder.CloseElement();
            builder.AddMarkupContent(95, " ");

            builder.OpenElement(96, "button");
            builder.AddAttribute(97, "type", "button");
            builder.AddAttribute(98, "class", "dtoggle");
            builder.AddAttribute(99, "role", "switch");
            builder.AddAttribute(100, "aria-checked", _oneCheckIn ? "true" : "false");
            // Disabled only while there is a gap and the switch is off. When it is on despite a
            // gap it stays clickable so it can be turned off, which ToggleCheckIn also enforces.
            builder.AddAttribute(101, "disabled", Gap && !_oneCheckIn);
            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCheckIn));
            builder.AddMarkupContent(103, "<b aria-hidden=\"true\">✓</b> ");
            builder.OpenElement(104, "span");
            builder.AddAttribute(105, "class", "dtoggle-say");
            builder.AddMarkupContent(106, "<span class=\"dtoggle-t\">One check-in and check-out</span> ");
            builder.OpenElement(107, "span");
            builder.AddAttribute(108, "class", "dtoggle-d");
            builder.AddContent(109, Gap ? "Off while there is a gap between the shifts." : "Once at the first start and once at the last end.");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Also shown while the switch is on, so a repeat already set can be turned off after
            // the set stops qualifying.
            if (CanRepeat || _repeats)
            {
                builder.OpenElement(110, "button");
                builder.AddAttribute(111, "type", "button");
                builder.AddAttribute(112, "class", "dtoggle");
                builder.AddAttribute(113, "role", "switch");
                builder.AddAttribute(114, "aria-checked", _repeats ? "true" : "false");
                builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleRepeat));
                builder.AddMarkupContent(116, "<b aria-hidden=\"true\">✓</b> ");
                builder.OpenElement(117, "span");
                builder.AddAttribute(118, "class", "dtoggle-say");
                builder.AddMarkupContent(119, "<span class=\"dtoggle-t\">Group them every time they repeat</span> ");
                builder.OpenElement(120, "span");
                builder.AddAttribute(121, "class", "dtoggle-d");
                builder.AddContent(122, RepeatHint);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(123, "button");
            builder.AddAttribute(124, "type", "button");
            builder.AddAttribute(125, "class", "dtoggle");
            builder.AddAttribute(126, "role", "switch");
            builder.AddAttribute(127, "aria-checked", _splitTravel ? "true" : "false");
            builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleTravel));
            builder.AddMarkupContent(129, "<b aria-hidden=\"true\">✓</b> ");
            builder.AddMarkupContent(130, "<span class=\"dtoggle-say\"><span class=\"dtoggle-t\">Split travel and km</span> " +
                "<span class=\"dtoggle-d\">The drive there and back and the legs between are shared across the group's clients.</span></span>");
            builder.CloseElement();

            // The travel settings are hidden while travel is not split, but their values are kept
            // and still sent on save. Only the shares are dropped then, by Shares.
            if (_splitTravel)
            {
                builder.AddMarkupContent(131, "<div class=\"dgroup\"><span>Travel</span><span>The organisation's settings unless the group has its own</span></div> ");

                builder.OpenElement(132, "label");
                builder.AddAttribute(133, "class", "dfield half");
                builder.AddMarkupContent(134, "<span class=\"dlab\"><span>Travel cap</span></span> ");
                builder.OpenElement(135, "select");
                // A null choice selects the first option, whose empty value stands for the
                // organisation's setting.
                builder.AddAttribute(136, "value", (int?)_cap);
                // Pick maps the empty first option, or anything that is not a defined member, to
                // null.
                builder.AddAttribute(137, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, e => _cap = Pick<GroupTravelCap>(e)));
                builder.OpenElement(138, "option");
                // Added with no value, so the option's value is empty and Pick turns it back into
                // null.
                builder.AddAttribute(139, "value");
                // The first option names what the organisation's current setting would give.
                builder.AddContent(140, DrawerGroups.Follows(DrawerGroups.CapOption(Centre.Settings.GroupTravelCap)));
                builder.CloseElement();
                foreach (var cap in Enum.GetValues<GroupTravelCap>())
                {
                    builder.OpenElement(141, "option");
                    // Options carry the enum's integer value, which Pick reads back as a byte.
                    builder.AddAttribute(142, "value", (int)cap);
                    builder.AddContent(143, DrawerGroups.CapOption(cap));
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(144, " ");

                builder.OpenElement(145, "label");
                builder.AddAttribute(146, "class", "dfield half");
                builder.AddMarkupContent(147, "<span class=\"dlab\"><span>How it splits</span></span> ");
                builder.OpenElement(148, "select");
                builder.AddAttribute(149, "value", (int?)_split);
                builder.AddAttribute(150, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, e => _split = Pick<GroupShareSplit>(e)));
                builder.OpenElement(151, "option");
                builder.AddAttribute(152, "value");
                builder.AddContent(153, DrawerGroups.Follows(DrawerGroups.SplitOption(Centre.Settings.GroupShareSplit)));
                builder.CloseElement();
                // The split options are built the same way as the cap options, from the enum's
                // integer values.
                foreach (var split in Enum.GetValues<GroupShareSplit>().Distinct())
                {
                    builder.OpenElement(154, "option");
                    builder.AddAttribute(155, "value", (int)split);
                    builder.AddContent(156, DrawerGroups.SplitOption(split));
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(157, " ");

                builder.OpenElement(158, "label");
                builder.AddAttribute(159, "class", "dfield");
                builder.AddMarkupContent(160, "<span class=\"dlab\"><span>Where a share is claimed</span></span> ");
                builder.OpenElement(161, "select");
                builder.AddAttribute(162, "value", (int?)_charge);
                builder.AddAttribute(163, "onchange",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, e => _charge = Pick<GroupShareCharge>(e)));
                builder.OpenElement(164, "option");
                builder.AddAttribute(165, "value");
                builder.AddContent(166, DrawerGroups.Follows(DrawerGroups.ChargeOption(Centre.Settings.GroupShareCharge)));
                builder.CloseElement();
                // The charge options follow the same pattern: integer values read back by Pick,
                // first option for the organisation's setting.
                foreach (var charge in Enum.GetValues<GroupShareCharge>())
                {
                    builder.OpenElement(167, "option");
                    builder.AddAttribute(168, "value", (int)charge);
                    builder.AddContent(169, DrawerGroups.ChargeOption(charge));
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();

                // Uses the group's own split when one is picked, otherwise the organisation's; the
                // share inputs appear only for Uneven.
                if ((_split ?? Centre.Settings.GroupShareSplit) == GroupShareSplit.Uneven)
                {
                    builder.AddMarkupContent(170, "<div class=\"dgroup\"><span>Shares</span><span>Minutes of the shared travel each shift carries</span></div>");
                    // One input per shift going ahead, keyed by the shift key in _shares.
                    foreach (var member in Members.Where(x => !x.Cancelled))
                    {
                        builder.OpenElement(171, "label");
                        builder.AddAttribute(172, "class", "dfield half");
                        builder.OpenElement(173, "span");
                        builder.AddAttribute(174, "class", "dlab");
                        builder.OpenElement(175, "span");
                        builder.AddContent(176, member.Title);
                        builder.CloseElement();
                        builder.OpenElement(177, "span");
                        builder.AddContent(178, SeriesRules.Span(member.Start, member.End));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(179, " ");
                        builder.OpenElement(180, "input");
                        builder.AddAttribute(181, "type", "number");
                        builder.AddAttribute(182, "min", "0");
                        builder.AddAttribute(183, "max", "1440");
                        builder.AddAttribute(184, "inputmode", "numeric");
                        // A shift with no typed share gets null, so its box shows empty.
                        builder.AddAttribute(185, "value", _shares.GetValueOrDefault(member.Key));
                        builder.AddAttribute(186, "onchange",
                            EventCallback.Factory.Create<ChangeEventArgs>(this, e => ShareTyped(member.Key, e)));
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.OpenElement(187, "p");
                    builder.AddAttribute(188, "class", "dhint");
                    builder.AddContent(189, "They add up to ");
                    // Empty entries count as zero: shares of 30, empty and 15 show 45.
                    builder.AddContent(190, _shares.Values.Sum(v => v.GetValueOrDefault()));
                    builder.AddContent(191, " min.");
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.AddMarkupContent(192, " ");

            builder.OpenElement(193, "div");
            builder.AddAttribute(194, "class", "dfoot");
            // Holds a server refusal, a failed read or an exception message; it is cleared when a
            // new request opens or a write starts.
            if (_problem is { } problem)
            {
                builder.OpenElement(195, "p");
                builder.AddAttribute(196, "class", "dnote");
                builder.AddAttribute(197, "data-tone", "bad");
                builder.AddAttribute(198, "role", "alert");
                builder.AddContent(199, problem);
                builder.CloseElement();
            }

            // Under two shifts going ahead the hint shows and the save button is disabled further
            // down.
            if (Members.Count(m => !m.Cancelled) < 2)
            {
                builder.AddMarkupContent(200, "<p class=\"dhint\">A group needs two or more shifts going ahead.</p>");
            }

            builder.OpenElement(201, "div");
            builder.AddAttribute(202, "class", "dfoot-row");
            builder.AddMarkupContent(203, "<span class=\"dstat\"></span> ");
            builder.OpenElement(204, "button");
            builder.AddAttribute(205, "type", "button");
            builder.AddAttribute(206, "class", "dcancel");
            // Marked aria-disabled rather than disabled while busy, so the button stays focusable;
            // CancelAsync itself ignores the click then.
            builder.AddAttribute(207, "aria-disabled", _busy ? "true" : null);
            builder.AddAttribute(208, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
            builder.AddContent(209, "Cancel");
            builder.CloseElement();
            // Ungroup is offered only for a group that already exists.
            if (Existing != null)
            {
                builder.OpenElement(210, "button");
                builder.AddAttribute(211, "type", "button");
                builder.AddAttribute(212, "class", "ddelete");
                builder.AddAttribute(213, "aria-disabled", _busy ? "true" : null);
                builder.AddAttribute(214, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UngroupAsync));
                builder.AddContent(215, "Ungroup");
                builder.CloseElement();
            }

            builder.OpenElement(216, "button");
            builder.AddAttribute(217, "type", "button");
            builder.AddAttribute(218, "class", "dsave");
            builder.AddAttribute(219, "data-key", "save");
            // Too few shifts disables saving outright. While busy the button only gets
            // aria-disabled, and SaveAsync returns at once.
            builder.AddAttribute(220, "disabled", Members.Count(m => !m.Cancelled) < 2);
            builder.AddAttribute(221, "aria-disabled", _busy ? "true" : null);
            builder.AddAttribute(222, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            // The label follows busy first, then whether a group exists.
            builder.AddContent(223, _busy ? "Saving…" : Existing == null ? "Group them" : "Save changes");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Registers a callback that names this editor while it holds unsaved typing and returns null
    /// otherwise. The registration is ended by the window's Closed token or in DisposeAsync.
    /// </summary>
    protected override void OnInitialized()
    {
        _tracked = Editors.Track(
            () => HoldsTyping ? (Existing == null ? "Group shifts" : "Change the group") : null,
            Lifetime?.Closed ?? default);
    }

    protected override void OnParametersSet()
    {
        // The parent re-renders with the same request many times; returning here keeps what has
        // been typed.
        if (ReferenceEquals(Request, _for))
        {
            return;
        }

        _for = Request;
        // Any read or write still running for the previous request sees a different serial and
        // drops its result.
        _serial++;
        _problem = null;
        // A save still running for the old request must not lock the new form; its finally block
        // leaves _busy alone once the serial has moved on.
        _busy = false;
        // The shift's own group when there is one.
        _group = Request?.Group;

        // Closing drops the freshness registration, so no re-read runs for a hidden form.
        if (Request == null)
        {
            _freshnessSource?.Dispose();
            _freshnessSource = null;
            return;
        }

        // Focus moves to the panel after the next render; see OnAfterRenderAsync.
        _focusPending = true;
        // Registered once per open span thanks to ??=. The callback runs the re-read on the
        // renderer's dispatcher through InvokeAsync and then re-renders.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await InvokeAsync(async () =>
            {
                await ReadMembersAsync();
                StateHasChanged();
            });
        });

        if (Request.Group is { } group)
        {
            // Group members get version 0 because an update sends only the group's version, never
            // the members'.
            Members = group.Members.Select(m => new Member(m.Key, 0, m.Start, m.End, m.KindId, m.Title, m.Cancelled)).ToList();
            _kind = group.Kind;
            // A name equal to the kind's own word shows as empty, which saves as null and leaves
            // the default naming.
            _name = group.Name == DrawerGroups.KindWord(group.Kind) ? "" : group.Name;
            (_oneCheckIn, _splitTravel, _repeats) = (group.OneCheckIn, group.SplitTravel, group.Repeats);
            (_cap, _split, _charge) = (group.OwnTravelCap, group.OwnShareSplit, group.OwnShareCharge);
            // Starts from the shares the group already holds for each of its shifts.
            _shares = group.Members.ToDictionary(m => m.Key, m => m.ShareMinutes);
        }
        else
        {
            // Put them in time order, and pick the kind their gaps suggest.
            Members = Request.Members.OrderBy(m => m.Start)
                .Select(m => new Member(m.Key, m.Version, m.Start, m.End, m.KindId,
                    DrawerGroups.Title(m, Centre.Kinds.FirstOrDefault(k => k.Id == m.KindId)?.Name),
                    DrawerShift.AllGone(m), m.SeriesId)).ToList();
            // Any gap suggests a travel group; back-to-back shifts suggest a joined shift.
            _kind = DrawerGroups.HasGap(Members.Select(m => (m.Start, m.End)))
                ? ApptGroupKind.TravelGroup : ApptGroupKind.JoinedShift;
            _name = "";
            (_oneCheckIn, _splitTravel) = DrawerGroups.Preset(_kind);
            // A new set never starts repeating; the user must turn it on.
            _repeats = false;
            (_cap, _split, _charge) = (null, null, null);
            // Every member starts with no share, so the boxes show empty.
            _shares = Members.ToDictionary(m => m.Key, _ => (int?)null);
        }

        // The baseline that HoldsTyping compares against: nothing typed yet.
        _openedAs = Typing();
    }

    /// <summary>
    /// Reads the shifts again. For a group, the group as one of its shifts now carries it; for a set
    /// not grouped yet, each shift as it now stands, kept in time order.
    /// </summary>
    private async Task ReadMembersAsync()
    {
        // With no open request or no members there is nothing to read.
        if (Request is not { } again || Members.Count == 0)
        {
            return;
        }

        // The group and serial are taken before any await, so the answers can be checked against
        // the form they were asked for.
        var opened = Existing;
        var serial = _serial;
        try
        {
            if (opened != null)
            {
                ApptGroupDto? read = null;
                var asClause = false;
                // The shifts are read one after another until one of them reports the same group
                // id; shifts after that one are not read.
                foreach (var member in Members)
                {
                    try
                    {
                        // A shift that is gone throws NotFound, which the inner catch swallows so
                        // the next shift is tried.
                        var detail = await Api.GetApptShiftAsync(member.Key);
                        // Set once any shift answers, so a missing group can be told apart from
                        // every shift being gone.
                        asClause = true;
                        if (detail.Group is { } g && g.Id == opened.Id)
                        {
                            read = g;
                            break;
                        }
                    }
                    catch (ApiException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        // One of them is gone, and every other shift of the group is still read.
                    }
                }

                // The form moved to another request during the reads; its state must not be
                // overwritten.
                if (_serial != serial)
                {
                    return;
                }

                // No shift reports the group any more. The message shows only when at least one
                // shift answered; if every shift was gone, nothing is reported.
                if (read == null)
                {
                    // The shifts, or the group among them, are no longer there.
                    if (asClause)
                    {
                        _problem = "That group has ended.";
                    }

                    return;
                }

                // Whether the user had typed anything, judged against the old baseline before the
                // fields change.
                var open = Typing() != _openedAs;
                // From here on Existing returns the group as read, so update and ungroup send its
                // newer version.
                _group = read;
                Members = read.Members.Select(m => new Member(m.Key, 0, m.Start, m.End, m.KindId, m.Title, m.Cancelled)).ToList();
                // A shift new to the group shows the share it already carries; shares typed here are
                // left as they are.
                foreach (var member in read.Members)
                {
                    // TryAdd adds a share only for a key that has none, so a share typed here is
                    // never replaced.
                    _shares.TryAdd(member.Key, member.ShareMinutes);
                }

                // With nothing typed, the baseline moves to the refreshed values so new shares are
                // not mistaken for typing.
                if (!open)
                {
                    _openedAs = Typing();
                }
            }
            else
            {
                // All shifts are read at once; any failure, NotFound included, reaches the outer
                // catch.
                var details = await Task.WhenAll(Members.Select(m => Api.GetApptShiftAsync(m.Key)));
                if (_serial != serial)
                {
                    return;
                }

                // Task.WhenAll keeps the input order, so Zip pairs each member with its own
                // answer. The refreshed version is what the create request sends, and the list is
                // then re-sorted by start.
                Members = Members.Zip(details, (m, d) => m with
                    {
                        Version = d.Card.Version,
                        Start = d.Card.Start,
                        End = d.Card.End,
                        KindId = d.Card.KindId,
                        Title = DrawerGroups.Title(d.Card, Centre.Kinds.FirstOrDefault(k => k.Id == d.Card.KindId)?.Name),
                        Cancelled = DrawerShift.AllGone(d.Card),
                        SeriesId = d.Card.SeriesId,
                    })
                    .OrderBy(m => m.Start)
                    .ToList();
            }

            // Tells the freshness tracker these shifts are now current.
            _freshnessSource?.Loaded();
        }
        catch (ApiException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // A missing shift is reported only when the form still shows the same request.
            if (_serial == serial)
            {
                _problem = "One of those shifts is no longer on the roster.";
            }
        }
        catch (Exception e)
        {
            if (_serial == serial)
            {
                // Any other failure is shown as the message ToUserMessage gives, again only for
                // the same request.
                _problem = e.ToUserMessage();
            }
        }
    }

    /// <summary>
    /// Sets the switches a kind starts with; one check-in stays off while the shifts have a gap.
    /// </summary>
    private void KindPicked(ApptGroupKind kind)
    {
        // The preset of the kind replaces both switches, discarding earlier clicks on them.
        _kind = kind;
        (_oneCheckIn, _splitTravel) = DrawerGroups.Preset(kind);
        if (Gap)
        {
            // One check-in cannot cover a gap, so the preset is overridden.
            _oneCheckIn = false;
        }
    }

    private void ToggleCheckIn()
    {
        // It can always be turned off, but turned on only when there is no gap.
        if (!Gap || _oneCheckIn)
        {
            _oneCheckIn = !_oneCheckIn;
        }
    }

    /// <summary>
    /// Hiding the travel section keeps the cap, split and charge choices; only the shares stop
    /// being sent.
    /// </summary>
    private void ToggleTravel() => _splitTravel = !_splitTravel;

    /// <summary>
    /// The switch is drawn only while CanRepeat holds or it is already on.
    /// </summary>
    private void ToggleRepeat() => _repeats = !_repeats;

    /// <summary>The group's own choice from a list, or <c>null</c> for the organisation's default.</summary>
    private static T? Pick<T>(ChangeEventArgs e) where T : struct, Enum =>
        byte.TryParse(e.Value?.ToString(), out var value) && Enum.IsDefined(typeof(T), value)
            ? (T)(object)value : null;

    /// <summary>
    /// A negative or non-numeric entry clears the share: "20" gives 20, "-5" and "abc" give null.
    /// The 1440 upper bound is only on the input.
    /// </summary>
    private void ShareTyped(string key, ChangeEventArgs e) =>
        _shares[key] = int.TryParse(e.Value?.ToString(), out var m) && m >= 0 ? m : null;

    /// <summary>The shares as the server takes them: only over <see cref="GroupShareSplit.Uneven"/>, and on each shift going ahead only while the trip is shared.</summary>
    private List<ApptGroupShareDto> Shares() =>
        (_split ?? Centre.Settings.GroupShareSplit) == GroupShareSplit.Uneven && _splitTravel
            ? Members.Where(m => !m.Cancelled).Select(m => new ApptGroupShareDto
                { Key = m.Key, Minutes = _shares.GetValueOrDefault(m.Key) ?? 0 }).ToList()
            : [];

    /// <summary>
    /// Builds an update for an existing group or a create for a new set, and stays busy until the
    /// answer is handled.
    /// </summary>
    private async Task SaveAsync()
    {
        // A second click while a request is running, or a click on a closed form, does nothing.
        if (Request == null || _busy)
        {
            return;
        }

        _busy = true;
        _problem = null;
        // Taken before the await so the answer can be checked against the form that sent it.
        var serial = _serial;

        try
        {
            // A blank name is sent as null, which leaves the default naming.
            var name = string.IsNullOrWhiteSpace(_name) ? null : _name.Trim();
            // The update carries the group id and version but neither kind nor members. The create
            // carries each member's key with the version it was read at, so a shift changed
            // elsewhere is refused.
            var result = Existing is { } group
                ? await Api.UpdateVisitGroupAsync(new()
                {
                    GroupId = group.Id,
                    Version = group.Version,
                    Name = name,
                    OneCheckIn = _oneCheckIn,
                    SplitTravel = _splitTravel,
                    TravelCap = _cap,
                    ShareSplit = _split,
                    ShareCharge = _charge,
                    Shares = Shares(),
                    Repeats = _repeats,
                })
                : await Api.CreateVisitGroupAsync(new()
                {
                    Kind = _kind,
                    Members = Members.Select(m => new ApptShiftRefDto { Key = m.Key, Version = m.Version }).ToList(),
                    Name = name,
                    OneCheckIn = _oneCheckIn,
                    SplitTravel = _splitTravel,
                    TravelCap = _cap,
                    ShareSplit = _split,
                    ShareCharge = _charge,
                    Shares = Shares(),
                    Repeats = _repeats ? true : null,
                });

            // The dialog moved to another request while this one was in flight.
            if (_serial != serial)
            {
                // The write still landed, so the roster is told; the form open now is left alone.
                if (result.Problem is null) await OnChanged.InvokeAsync();
                return;
            }

            // Handles a refusal or closes the dialog on success.
            await LandedAsync(result);
        }
        catch (Exception e)
        {
            // An exception is shown only when the form still belongs to this request.
            if (_serial == serial)
            {
                _problem = e.ToUserMessage();
            }
        }
        finally
        {
            // Runs on success, refusal and exception alike, but only for the same request.
            if (_serial == serial)
            {
                _busy = false;
                if (_problem != null)
                {
                    // With an error showing, keyboard focus is sent to a footer or header button
                    // after the next render.
                    LandOnFoot();
                }
            }
        }
    }

    /// <summary>
    /// Sends the group id with the version read; the server decides what follows from it.
    /// </summary>
    private async Task UngroupAsync()
    {
        // Ungrouping needs a group and no request already running.
        if (Existing is not { } group || _busy)
        {
            return;
        }

        _busy = true;
        _problem = null;
        // Same serial guard as SaveAsync, taken before the await.
        var serial = _serial;

        try
        {
            // The version sent is the one read last, so a group changed elsewhere is refused as
            // stale.
            var result = await Api.UngroupVisitsAsync(new() { GroupId = group.Id, Version = group.Version });
            // The form moved on; the roster is still told when the ungroup was accepted.
            if (_serial != serial)
            {
                if (result.Problem is null) await OnChanged.InvokeAsync();
                return;
            }

            // Success closes the dialog; a refusal stays shown.
            await LandedAsync(result);
        }
        catch (Exception e)
        {
            // An exception is shown only for the request that sent it.
            if (_serial == serial)
            {
                _problem = e.ToUserMessage();
            }
        }
        finally
        {
            // Clears busy and queues the focus landing only when the form still belongs to this
            // request.
            if (_serial == serial)
            {
                _busy = false;
                if (_problem != null)
                {
                    LandOnFoot();
                }
            }
        }
    }

    /// <summary>
    /// A result with a problem is a refusal. Its message stays on screen, and when
    /// DrawerGroups.IsStale judges it stale the shifts are re-read so the next try carries the new
    /// versions.
    /// </summary>
    private async Task LandedAsync(ApptGroupResultDto result)
    {
        if (result.Problem is { } problem)
        {
            _problem = problem;
            if (DrawerGroups.IsStale(problem))
            {
                // The re-read may replace the message with a newer problem, for example when the
                // group has ended.
                await ReadMembersAsync();
            }

            return;
        }

        // The baseline moves to what was saved, so the registry no longer reports unsaved typing
        // while the dialog closes.
        _openedAs = Typing();
        // The roster is told about the change before the dialog asks to close.
        await OnChanged.InvokeAsync();
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Sends no request; whether the dialog actually closes is up to the parent.
    /// </summary>
    private Task CloseAsync() => OnClose.InvokeAsync();

    /// <summary>Nothing sent: there is no half-made group to leave behind.</summary>
    private Task CancelAsync() => _busy ? Task.CompletedTask : CloseAsync();

    /// <summary>
    /// Created on first use with the JS runtime and given the footer and header buttons as targets.
    /// The landing itself runs in OnAfterRenderAsync when it reports Waiting.
    /// </summary>
    private void LandOnFoot() => (_landing ??= new(Js)).On(".dfoot .dsave", ".dfoot .ddelete", ".dfoot .dcancel", ".dhead-x");

    /// <summary>
    /// Escape is ignored while closed, since the panel is inert then.
    /// </summary>
    private Task KeyAsync(KeyboardEventArgs e) =>
        e.Key == "Escape" && Request != null ? CloseAsync() : Task.CompletedTask;

    /// <summary>
    /// On first render the drawer script is imported and two handles are made on the panel; later
    /// renders run any waiting focus landing and the pending focus.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                // The module path points at the static files of the EvtaRel.UI library.
                _js = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-drawer.js");
                _tabHold = await _js.InvokeAsync<IJSObjectReference>("holdTab", _panel);
                _radios = await _js.InvokeAsync<IJSObjectReference>("walkRadios", _panel);
            }

            if (_landing is { Waiting: true } landing)
            {
                // Runs the landing queued by LandOnFoot, now that the footer buttons have been
                // rendered.
                await landing.LandAsync(_panel);
            }

            if (_focusPending && Request != null)
            {
                // Cleared before the await so a render that happens during focusing does not focus
                // again.
                _focusPending = false;
                await _panel.FocusAsync(preventScroll: true);
            }
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
        catch (InvalidOperationException)
        {
        }
    }

    /// <summary>
    /// Releases the editor tracking and the freshness registration first, since these need no
    /// script.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _tracked?.Dispose();
        _freshnessSource?.Dispose();

        try
        {
            if (_tabHold != null)
            {
                // Each script handle is asked to undo its own setup before the reference is
                // released.
                await _tabHold.InvokeVoidAsync("dispose");
                await _tabHold.DisposeAsync();
            }

            if (_radios != null)
            {
                await _radios.InvokeVoidAsync("dispose");
                await _radios.DisposeAsync();
            }

            // The imported module is released after the handles made from it.
            if (_js != null) await _js.DisposeAsync();

            if (_landing != null)
            {
                // The landing owns script state of its own and is released last.
                await _landing.DisposeAsync();
            }
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
            // The circuit went first; nothing reaches its window any more.
        }
    }

    /// <summary>
    /// The values are the enum member names, parsed back with Enum.Parse when the segment changes.
    /// </summary>
    private static readonly DsSegment.Option[] KindOptions =
    [
        new("JoinedShift", "Joined shift", null, null, false),
        new("TravelGroup", "Travel group", null, null, false),
    ];

    /// <summary>
    /// Captured on each render, and used for focus, the tab boundary and the landing.
    /// </summary>
    private ElementReference _panel;
    private IJSObjectReference? _js;
    private IJSObjectReference? _tabHold, _radios;
    private KeyboardLanding? _landing;
    private IDisposable? _tracked;
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// The last request seen; only a different reference resets the form.
    /// </summary>
    private GroupSlide? _for;
    /// <summary>
    /// Bumped for each new request; every awaited step compares its copy with it before writing
    /// state.
    /// </summary>
    private int _serial;

    /// <summary>
    /// Kept in start order for a new set; for a group it is in the order the group lists them.
    /// </summary>
    private IReadOnlyList<Member> Members { get; set; } = [];

    /// <summary>
    /// Replaced on each successful re-read, so its version is the one that later writes send.
    /// </summary>
    private ApptGroupDto? _group;
    private ApptGroupKind _kind = ApptGroupKind.JoinedShift;
    private string _name = "";
    private bool _oneCheckIn, _splitTravel, _repeats, _busy, _focusPending;
    private GroupTravelCap? _cap;
    private GroupShareSplit? _split;
    private GroupShareCharge? _charge;
    /// <summary>
    /// Keyed by shift key. Null means no share typed; it is sent as 0 in Shares and shown as an
    /// empty box.
    /// </summary>
    private Dictionary<string, int?> _shares = [];
    /// <summary>
    /// When not null, shown as an alert above the footer buttons.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// The Typing snapshot taken on open, after a re-read with no typing, and after a successful
    /// write.
    /// </summary>
    private string _openedAs = "";

    /// <summary>
    /// Receives the tracking registration made in OnInitialized.
    /// </summary>
    [Inject] private EditorRegistry Editors { get; set; } = null!;

    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>
    /// Used for the shift reads and the group create, update and ungroup calls.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// One shift of the two or more being grouped. The version it was read at is what this dialog
    /// saves against, so a change made to it elsewhere is refused. The rest is what the dialog names
    /// it by, whether every day the shift stood on is gone, and the series it repeats in.
    /// </summary>
    private sealed record Member(string Key, int Version, DateTime Start, DateTime End, int KindId,
        string Title, bool Cancelled, int? SeriesId = null);
}
