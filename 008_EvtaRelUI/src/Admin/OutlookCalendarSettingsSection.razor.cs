/*
 * Draws the Outlook calendar part of Settings as a hand-built render tree: a card head with an
 * explanation, three editable rows under Staff, To Outlook and From Outlook, and a read-only
 * Microsoft approval row. Each editable row drives its control from the draft's Now value. It
 * compares the drafted nullable value with Draft.Saved to set data-changed and to show an Unsaved
 * chip. A change from a control goes through SetAsync, which writes the draft and then raises
 * OnChanged so the page can save. Apart from the two static option lists, the component keeps no
 * state and reads everything from Draft on each render.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Raldalio.Core.Outlook;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using EvtaRel.UI.Components;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The answers of Settings, Outlook calendar. The page holds the draft and the save; this draws
/// it, every answer handed on the moment it changes.
/// </summary>
public class OutlookCalendarSettingsSection : ComponentBase
{
    /// <summary>
    /// Built once for the type from the draft's Details list. Each option's value is the detail
    /// cast to byte and written as a decimal string, and its label comes from
    /// OutlookCalendarRules.DetailWords. ValueChanged turns that string back with byte.Parse, so
    /// the option format and the parse must stay in step.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> DetailOptions =
        OutlookCalendarSettingsDraft.Details.Select(d => new DsSegment.Option(((byte)d).ToString(),
            OutlookCalendarRules.DetailWords(d))).ToList();


    /// <summary>
    /// Same scheme as DetailOptions for what others see: byte values as decimal strings, labels
    /// from OutlookCalendarRules.OthersWords, parsed back with byte.Parse in the From Outlook row.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> OthersOptions =
        OutlookCalendarSettingsDraft.Others.Select(o => new DsSegment.Option(((byte)o).ToString(),
            OutlookCalendarRules.OthersWords(o))).ToList();


    /// <summary>Carries the draft and what is saved, <see cref="OutlookCalendarSettingsDraft"/>.</summary>
    [Parameter, EditorRequired] public OutlookCalendarSettingsDraft Draft { get; set; } = default!;

    /// <summary>Raised after each answer changes, so the page can save it.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Reads EnabledNow, the same value the switch shows, so the caption always agrees with the
    /// control. The Yes text also appends Draft.LinkedWords.
    /// </summary>
    private string EnabledCaption => Draft.EnabledNow
        ? "Yes: Settings, Linked accounts offers Outlook calendar to staff with a roster. " + Draft.LinkedWords
        : "No: nobody can link one. Turning it off takes the Raldalio calendar out of everyone's Outlook.";

    /// <summary>
    /// Only zero gets the Busy-only text; every nonzero option shares the first caption.
    /// </summary>
    private string OthersCaption => Draft.OthersSeeNow != 0
        ? "Anyone else who can open a person's roster sees what the event says. One marked private in Outlook still reads Busy."
        : "Anyone else who can open a person's roster sees Busy and the time, nothing more.";

    /// <summary>
    /// Follows BookingWarnsNow, the value the warning switch is given, so switch and caption match.
    /// </summary>
    private string WarnCaption => Draft.BookingWarnsNow
        ? "Yes: booking someone over one of their Outlook events warns on their row. The shift still saves."
        : "No: New shift says nothing of Outlook events.";

    /// <summary>
    /// The sequence numbers are fixed literals because Blazor's diff matches frames by them. A new
    /// element needs a new, unused number in this run, not one computed at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsCardHead>(0);
        builder.AddComponentParameter(1, "Title", "Outlook calendars");
        builder.AddComponentParameter(2, "Class", "stg-sec-head");
        // About is passed as a RenderFragment, so this lambda runs only when DsCardHead renders
        // it. Its numbers 4 and 5 continue the outer numbering.
        builder.AddAttribute(3, "About", (RenderFragment)(about =>
        {
            about.OpenElement(4, "p");
            about.AddContent(5, "Staff link their Outlook calendar in Settings, Linked accounts. Their roster goes into a calendar of its own called Raldalio in their Outlook, and their own Outlook events show on their roster. Raldalio's server matches them every few minutes, also while the app is closed, once your organisation's Microsoft administrator has approved Raldalio.");
            about.CloseElement();
        }));
        builder.CloseComponent();

        // Staff
        builder.AddMarkupContent(6, "<div class=\"stg-g\">Staff</div>");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "stg-row");
        // Gives "1" when the draft holds a value different from the saved one, and otherwise "0"
        // (see Changed).
        builder.AddAttribute(9, "data-changed", Changed(Draft.Enabled, Draft.Saved.Enabled));
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "stg-nmw");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "stg-name");
        // This id is what the switch's LabelledBy points at, and stg-olk-on-cap is what
        // DescribedBy points at. Renaming either id means changing both sides.
        builder.AddMarkupContent(14, "<span class=\"stg-nm\" id=\"stg-olk-on\">Staff can link their Outlook calendar</span>");
        builder.AddContent(15, Unsaved(Draft.Enabled, Draft.Saved.Enabled));
        builder.CloseElement();
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "stg-cap");
        builder.AddAttribute(18, "id", "stg-olk-on-cap");
        builder.AddContent(19, EnabledCaption);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<DsSwitch>(20);
        builder.AddComponentParameter(21, "Class", "stg-ctl");
        // Takes the Now value rather than Draft.Enabled, because the drafted value may be null
        // when nothing has been answered yet.
        builder.AddComponentParameter(22, "On", Draft.EnabledNow);
        builder.AddComponentParameter(23, "OnChanged",
            EventCallback.Factory.Create<bool>(this, v => SetAsync(() => Draft.Enabled = v)));
        builder.AddComponentParameter(24, "OnLabel", "Yes");
        builder.AddComponentParameter(25, "OffLabel", "No");
        builder.AddComponentParameter(26, "LabelledBy", "stg-olk-on");
        builder.AddComponentParameter(27, "DescribedBy", "stg-olk-on-cap");
        builder.CloseComponent();
        builder.CloseElement();

        // To Outlook
        builder.AddMarkupContent(28, "<div class=\"stg-g\">To Outlook</div>");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "stg-row");
        builder.AddAttribute(31, "data-changed", Changed(Draft.ShiftDetail, Draft.Saved.ShiftDetail));
        builder.OpenElement(32, "span");
        builder.AddAttribute(33, "class", "stg-nmw");
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "stg-name");
        builder.AddMarkupContent(36, "<span class=\"stg-nm\" id=\"stg-olk-d\">What a shift says in Outlook</span>");
        builder.AddContent(37, Unsaved(Draft.ShiftDetail, Draft.Saved.ShiftDetail));
        builder.CloseElement();
        builder.OpenElement(38, "span");
        builder.AddAttribute(39, "class", "stg-cap");
        builder.AddAttribute(40, "id", "stg-olk-d-cap");
        builder.AddContent(41, "A shift then reads: ");
        // The example is supplied by the draft and placed between fixed words, so the caption
        // tracks the chosen detail level.
        builder.AddContent(42, Draft.Example);
        builder.AddContent(43, ". Never notes, routines, medication or anything about health.");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<DsSegment>(44);
        builder.AddComponentParameter(45, "Class", "stg-ctl");
        builder.AddComponentParameter(46, "Wrap", true);
        builder.AddComponentParameter(47, "Options", DetailOptions);
        // The segment selects the option whose value equals this string. That works only if
        // ShiftDetailNow formats like the byte strings in DetailOptions.
        builder.AddComponentParameter(48, "Value", Draft.ShiftDetailNow.ToString());
        builder.AddComponentParameter(49, "LabelledBy", "stg-olk-d");
        builder.AddComponentParameter(50, "DescribedBy", "stg-olk-d-cap");
        builder.AddComponentParameter(51, "ValueChanged",
            EventCallback.Factory.Create<string>(this, v => SetAsync(() => Draft.ShiftDetail = byte.Parse(v))));
        builder.CloseComponent();
        builder.CloseElement();

        // From Outlook
        builder.AddMarkupContent(52, "<div class=\"stg-g\">From Outlook</div>");
        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "stg-row");
        // Same changed/unsaved pattern as the Staff row, here for OthersSee against
        // Saved.OthersSee.
        builder.AddAttribute(55, "data-changed", Changed(Draft.OthersSee, Draft.Saved.OthersSee));
        builder.OpenElement(56, "span");
        builder.AddAttribute(57, "class", "stg-nmw");
        builder.OpenElement(58, "span");
        builder.AddAttribute(59, "class", "stg-name");
        builder.AddMarkupContent(60, "<span class=\"stg-nm\" id=\"stg-olk-o\">What others see of an Outlook event</span>");
        builder.AddContent(61, Unsaved(Draft.OthersSee, Draft.Saved.OthersSee));
        builder.CloseElement();
        builder.OpenElement(62, "span");
        builder.AddAttribute(63, "class", "stg-cap");
        builder.AddAttribute(64, "id", "stg-olk-o-cap");
        builder.AddContent(65, OthersCaption);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<DsSegment>(66);
        builder.AddComponentParameter(67, "Class", "stg-ctl");
        builder.AddComponentParameter(68, "Wrap", true);
        builder.AddComponentParameter(69, "Options", OthersOptions);
        builder.AddComponentParameter(70, "Value", Draft.OthersSeeNow.ToString());
        builder.AddComponentParameter(71, "LabelledBy", "stg-olk-o");
        builder.AddComponentParameter(72, "DescribedBy", "stg-olk-o-cap");
        builder.AddComponentParameter(73, "ValueChanged",
            EventCallback.Factory.Create<string>(this, v => SetAsync(() => Draft.OthersSee = byte.Parse(v))));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "stg-row");
        // This row sits under the From Outlook heading; no heading of its own is added.
        builder.AddAttribute(76, "data-changed", Changed(Draft.BookingWarns, Draft.Saved.BookingWarns));
        builder.OpenElement(77, "span");
        builder.AddAttribute(78, "class", "stg-nmw");
        builder.OpenElement(79, "span");
        builder.AddAttribute(80, "class", "stg-name");
        builder.AddMarkupContent(81, "<span class=\"stg-nm\" id=\"stg-olk-w\">Warn in New shift</span>");
        builder.AddContent(82, Unsaved(Draft.BookingWarns, Draft.Saved.BookingWarns));
        builder.CloseElement();
        builder.OpenElement(83, "span");
        builder.AddAttribute(84, "class", "stg-cap");
        builder.AddAttribute(85, "id", "stg-olk-w-cap");
        builder.AddContent(86, WarnCaption);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<DsSwitch>(87);
        builder.AddComponentParameter(88, "Class", "stg-ctl");
        builder.AddComponentParameter(89, "On", Draft.BookingWarnsNow);
        builder.AddComponentParameter(90, "OnChanged",
            EventCallback.Factory.Create<bool>(this, v => SetAsync(() => Draft.BookingWarns = v)));
        builder.AddComponentParameter(91, "OnLabel", "Yes");
        builder.AddComponentParameter(92, "OffLabel", "No");
        builder.AddComponentParameter(93, "LabelledBy", "stg-olk-w");
        builder.AddComponentParameter(94, "DescribedBy", "stg-olk-w-cap");
        builder.CloseComponent();
        builder.CloseElement();

        // Microsoft
        builder.AddMarkupContent(95, "<div class=\"stg-g\">Microsoft</div>");
        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", "stg-row");
        // The row is marked fixed and has no data-changed or Unsaved chip: nothing here is edited
        // or saved by this section.
        builder.AddAttribute(98, "data-fixed", "1");
        builder.OpenElement(99, "span");
        builder.AddAttribute(100, "class", "stg-nmw");
        builder.AddMarkupContent(101, "<span class=\"stg-name\"><span class=\"stg-nm\">Your Microsoft administrator's approval</span></span>");
        builder.OpenElement(102, "span");
        builder.AddAttribute(103, "class", "stg-cap");
        // role status lets assistive technology announce the approval text when it changes.
        builder.AddAttribute(104, "role", "status");
        builder.AddContent(105, Draft.Approval);
        builder.CloseElement();
        // Reads Saved, not the draft. The link is shown only while a saved ApproveLink exists and
        // ApprovedSeenAt is unset, so it disappears once approval has been seen.
        if (Draft.Saved.ApproveLink is { } link && !Draft.Saved.ApprovedSeenAt.HasValue)
        {
            builder.OpenElement(106, "span");
            builder.AddAttribute(107, "class", "stg-cap");
            builder.AddContent(108, "Send this link to whoever looks after your organisation's Microsoft 365. They sign in and approve Raldalio once: ");
            builder.OpenElement(109, "span");
            builder.AddAttribute(110, "class", "set-wrap");
            builder.AddContent(111, link);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A null draft counts as unchanged. For example, drafted null with saved true gives "0",
    /// drafted false with saved true gives "1", and drafted true with saved true gives "0".
    /// </summary>
    private static string Changed<T>(T? drafted, T saved) where T : struct
        => !drafted.HasValue || drafted.Value.Equals(saved) ? "0" : "1";

    // An answer differing from what is stored says Unsaved beside its name.
    private static RenderFragment? Unsaved<T>(T? drafted, T saved) where T : struct
        => !drafted.HasValue || drafted.Value.Equals(saved) ? null : chip =>
        {
            // This fragment numbers from 0 because it is a separate RenderFragment with its own
            // sequence. Returning null instead of a fragment makes AddContent render nothing, and
            // the trailing space keeps the chip off the name.
            chip.OpenComponent<DsChip>(0);
            chip.AddComponentParameter(1, "Label", "Unsaved");
            chip.AddComponentParameter(2, "Tone", "info");
            chip.CloseComponent();
            chip.AddContent(3, " ");
        };

    // Each answer is handed to the page the moment it changes.
    private Task SetAsync(System.Action set)
    {
        set();
        // The draft is written synchronously before OnChanged, so the page's handler already sees
        // the new value when it saves. The returned task lets the callback wait for the page
        // before re-rendering.
        return OnChanged.InvokeAsync();
    }
}
