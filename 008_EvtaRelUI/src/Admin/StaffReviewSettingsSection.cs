/*
 * Renders the Staff reviews settings sheet by building the Blazor render tree by hand from a
 * StaffReviewSettingsDraft parameter. The draft holds the values being edited, and its Saved DTO
 * holds the positions, sets, reviewer positions and choice lists. Each segmented control passes
 * its string value to a Pick method, which parses it, applies it through one of the draft's
 * setters and then raises OnChanged. The row flags and chips come from comparing the draft with
 * its saved or seed values. The senior review rows are read-only and come straight from the saved
 * DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Core.StaffReviews;
using Raldalio.Application.DTOs.StaffReviews;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Admin;

/// <summary>
/// <p>The Staff reviews settings sheet: what the first months are called, how long the
/// probation is, how early its final-period review must be in, and which competencies each
/// position's review is built from.</p>
/// </summary>
public class StaffReviewSettingsSection : ComponentBase
{
    /// <summary>
    /// <p>Sentinel for the "Manager's choice" segment when no single set is chosen for the
    /// position. Not a real set key, and never persisted - the picker maps it back to
    /// <see cref="StaffReviewSettingsDraft.SetSet"/>(null).</p>
    /// </summary>
    private const string ManagersChoice = "__managers-choice";

    /// <summary>
    /// Sequence numbers are constants tied to each call site, so Blazor's diff can pair frames
    /// between renders. The position loop reuses the same numbers for every row.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<DsCardHead>(0);
        __builder.AddComponentParameter(1, "Title", "Staff reviews");
        __builder.AddComponentParameter(2, "Class", "stg-sec-head");
        __builder.AddAttribute(3, "About", (RenderFragment)(about =>
        {
            about.OpenElement(4, "p");
            about.AddContent(5, Draft.W("What the first months are called, how long the probation lasts, when the final probation review is due, and which competencies each position is reviewed against."));
            about.CloseElement();
        }));
        __builder.CloseComponent();

        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "stg-g");
        __builder.AddContent(9, Draft.W("Probation"));
        __builder.CloseElement();

        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "class", "stg-row");
        // The data-changed attribute follows Draft.TermChanged, so "1" marks the row and "0"
        // leaves it plain.
        __builder.AddAttribute(13, "data-changed", Draft.TermChanged ? "1" : "0");
        // The term's chip counts as off-default when the draft term differs from
        // StaffPeriodWords.Seed. The other rows compare against values on Draft.Saved instead.
        __builder.AddContent(14, Name("srterm", "Trial or probation",
            "The word the profile, the reviews and the review forms use. Filed reviews keep their answers; only the words change.",
            Change(Draft.TermChanged, Draft.Term != StaffPeriodWords.Seed)));
        __builder.OpenComponent<DsSegment>(16);
        __builder.AddComponentParameter(17, "Class", "stg-ctl");
        __builder.AddComponentParameter(18, "Options", TermOptions);
        __builder.AddComponentParameter(19, "Value", Draft.Term.ToString());
        // Option values are the enum names produced by c.ToString() in TermOptions, so Enum.Parse
        // turns the picked value back into the same StaffPeriodTerm.
        __builder.AddComponentParameter(20, "ValueChanged",
            EventCallback.Factory.Create<string>(this, v => PickTerm(Enum.Parse<StaffPeriodTerm>(v))));
        __builder.AddComponentParameter(21, "AriaLabel", "Trial period or probation period");
        __builder.AddComponentParameter(22, "DescribedBy", "stg-cap-srterm");
        __builder.CloseComponent();
        __builder.CloseElement();

        __builder.OpenElement(24, "div");
        __builder.AddAttribute(25, "class", "stg-row");
        __builder.AddAttribute(26, "data-changed", Draft.ProbationChanged ? "1" : "0");
        __builder.AddContent(27, Name("srprob", Draft.W("Probation length"),
            "For people who start after you save. A review already scheduled keeps its date.",
            Change(Draft.ProbationChanged, Draft.ProbationDays != Draft.Saved.SeedProbationDays)));
        __builder.OpenComponent<DsSegment>(29);
        __builder.AddComponentParameter(30, "Class", "stg-ctl");
        // Each day count in ProbationDayChoices becomes one option, for example 90 gives value
        // "90" and label "90 days". The list is rebuilt on every render.
        __builder.AddComponentParameter(31, "Options",
            (IReadOnlyList<DsSegment.Option>)Draft.ProbationDayChoices.Select(d => new DsSegment.Option(d.ToString(), $"{d} days")).ToList());
        __builder.AddComponentParameter(32, "Value", Draft.ProbationDays.ToString());
        __builder.AddComponentParameter(33, "ValueChanged",
            EventCallback.Factory.Create<string>(this, v => PickProbation(int.Parse(v))));
        __builder.AddComponentParameter(34, "AriaLabel", Draft.W("Probation length"));
        __builder.AddComponentParameter(35, "DescribedBy", "stg-cap-srprob");
        __builder.CloseComponent();
        __builder.CloseElement();

        __builder.OpenElement(37, "div");
        __builder.AddAttribute(38, "class", "stg-row");
        __builder.AddAttribute(39, "data-changed", Draft.LeadChanged ? "1" : "0");
        // The caption's arithmetic runs before the string reaches Draft.W. With ProbationDays 90
        // and FinalLeadDays 14, it reads "day 76".
        __builder.AddContent(40, Name("srlead", Draft.W("Final probation review due"),
            Draft.W($"Before the probation ends. On {Draft.ProbationDays} days that is day {Draft.ProbationDays - Draft.FinalLeadDays}."),
            Change(Draft.LeadChanged, Draft.FinalLeadDays != Draft.Saved.SeedFinalLeadDays)));
        __builder.OpenComponent<DsSegment>(42);
        __builder.AddComponentParameter(43, "Class", "stg-ctl");
        // Lead options come from Saved.AllFinalLeadDays and are labelled by Weeks, so 14 shows as
        // "2 weeks". PickLead parses the value back with int.Parse.
        __builder.AddComponentParameter(44, "Options",
            (IReadOnlyList<DsSegment.Option>)Draft.Saved.AllFinalLeadDays.Select(d => new DsSegment.Option(d.ToString(), Weeks(d))).ToList());
        __builder.AddComponentParameter(45, "Value", Draft.FinalLeadDays.ToString());
        __builder.AddComponentParameter(46, "ValueChanged",
            EventCallback.Factory.Create<string>(this, v => PickLead(int.Parse(v))));
        __builder.AddComponentParameter(47, "AriaLabel", Draft.W("Final probation review due, before the probation ends"));
        __builder.AddComponentParameter(48, "DescribedBy", "stg-cap-srlead");
        __builder.CloseComponent();
        __builder.CloseElement();

        __builder.OpenElement(50, "div");
        __builder.AddAttribute(51, "class", "stg-g");
        __builder.AddContent(52, "Competency set by position");
        __builder.OpenElement(53, "span");
        __builder.AddAttribute(54, "class", "stg-gn");
        // The group header shows a counter such as "3 of 5 set": Draft.PositionsSet against the
        // number of saved positions.
        __builder.AddContent(55, Draft.PositionsSet);
        __builder.AddContent(56, " of ");
        __builder.AddContent(57, Draft.Saved.Positions.Count);
        __builder.AddContent(58, " set");
        __builder.CloseElement();
        __builder.CloseElement();
        // With no positions, this message is the only content of the group, because the loop below
        // renders nothing.
        if (Draft.Saved.Positions.Count == 0)
        {
            __builder.AddMarkupContent(59, "<div class=\"stg-row\" data-fixed=\"1\"><span class=\"stg-fixed\">No current staff hold a position yet.</span></div>");
        }
        foreach (var p in Draft.Saved.Positions)
        {
            // A null set means no single set is chosen for the position, and the control shows it
            // as the ManagersChoice sentinel. The key includes RoleId, so each row's caption id
            // and DescribedBy match.
            var current = Draft.SetOf(p);
            var changed = Draft.SetChanged(p);
            var key = "srset" + p.RoleId;
            __builder.OpenElement(60, "div");
            __builder.AddAttribute(61, "class", "stg-row");
            __builder.AddAttribute(62, "data-changed", changed ? "1" : "0");
            // Position rows get only the "Unsaved" chip, never "Changed from default". The staff
            // count is formatted with N0, for example 1234 as "1,234" in an English culture.
            __builder.AddContent(63, Name(key, p.Name, $"{p.Staff:N0} staff", changed ? "Unsaved" : null));
            __builder.OpenComponent<DsSegment>(65);
            __builder.AddComponentParameter(66, "Class", "stg-ctl");
            __builder.AddComponentParameter(67, "Options", SetOptions);
            __builder.AddComponentParameter(68, "Value", current ?? ManagersChoice);
            // Each foreach iteration has its own p, so every callback edits its own position. The
            // sentinel is turned back into null before it reaches the draft.
            __builder.AddComponentParameter(69, "ValueChanged",
                EventCallback.Factory.Create<string>(this, v => Pick(p, v == ManagersChoice ? null : v)));
            __builder.AddComponentParameter(70, "AriaLabel", p.Name + " is reviewed as");
            __builder.AddComponentParameter(71, "DescribedBy", "stg-cap-" + key);
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        __builder.AddMarkupContent(72, "<div class=\"stg-g\">Senior review</div>");
        // One warning row appears per entry in Saved.GapPositions, and none when the list is
        // empty.
        foreach (var gap in Draft.Saved.GapPositions)
        {
            __builder.OpenElement(73, "div");
            __builder.AddAttribute(74, "class", "stg-row");
            __builder.AddAttribute(75, "data-fixed", "1");
            __builder.AddAttribute(76, "data-tone", "warn");
            __builder.OpenElement(77, "span");
            __builder.AddAttribute(78, "class", "stg-fixed");
            __builder.AddContent(79, "No senior reviewer above ");
            __builder.AddContent(80, gap);
            __builder.AddContent(81, ": its reviews go to the writer's own manager, or an administrator.");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.OpenElement(82, "div");
        __builder.AddAttribute(83, "class", "stg-row");
        __builder.AddAttribute(84, "data-fixed", "1");
        __builder.OpenElement(85, "span");
        __builder.AddAttribute(86, "class", "stg-fixed");
        __builder.AddContent(87, ReviewersLine(Draft.Saved));
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Built once per type from StaffPeriodWords.Choices. Each option's value is the enum name and
    /// its label is StaffPeriodWords.Name.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> TermOptions =
        StaffPeriodWords.Choices
            .Select(c => new DsSegment.Option(c.ToString(), StaffPeriodWords.Name(c)))
            .ToList();

    /// <summary>The draft this section reads and, through its methods, edits.</summary>
    [Parameter, EditorRequired]
    public StaffReviewSettingsDraft Draft { get; set; } = default!;

    /// <summary>Fires whenever the draft changes.</summary>
    [Parameter]
    public EventCallback OnChanged { get; set; }

    /// <summary>
    /// This is evaluated on every access, so each render builds a fresh list. The sets keep their
    /// Saved order, and the collection initializer appends "Manager's choice" last.
    /// </summary>
    private IReadOnlyList<DsSegment.Option> SetOptions =>
        new List<DsSegment.Option>(Draft.Saved.Sets.Select(
                s => new DsSegment.Option(s.Key, Short(s.Name))))
            { new DsSegment.Option(ManagersChoice, "Manager's choice") };

    /// <summary>
    /// <p>Who may file a senior review. Nothing is configured: it is which positions hold the
    /// <c>Staff review sign-off</c> bundle, so this says exactly that and offers Positions as
    /// the fix, because a bundle granted there is what gives the line its names.</p>
    /// </summary>
    private static string ReviewersLine(StaffReviewSettingsDto s) =>
        s.ReviewerPositions.Count == 0
            ? "No position holds the Staff review sign-off bundle yet, so every review goes to the writer's own manager, or an administrator. Give the bundle to a position on Positions to add senior reviewers."
            : "Reviews go to a position that holds the Staff review sign-off bundle and outranks the manager who wrote it: " +
              string.Join(", ", s.ReviewerPositions) +
              ". A writer nobody outranks sends theirs to their own manager, or an administrator. Set on Positions.";

    /// <summary>
    /// <p>A setting's two lines: its name with an optional change chip, then its caption.</p>
    /// </summary>
    private static RenderFragment Name(string key, string name, string? caption, string? change) => __builder2 =>
    {
        // The outer span wraps a name line and an optional caption. The caption's id "stg-cap-" +
        // key is the target of the control's DescribedBy.
        __builder2.OpenElement(88, "span");
        __builder2.AddAttribute(89, "class", "stg-nmw");
        __builder2.OpenElement(90, "span");
        __builder2.AddAttribute(91, "class", "stg-name");
        __builder2.OpenElement(92, "span");
        __builder2.AddAttribute(93, "class", "stg-nm");
        __builder2.AddContent(94, name);
        __builder2.CloseElement();
        // A null or empty change string renders no chip, so Change returning null hides it.
        if (change is { Length: > 0 })
        {
            __builder2.OpenComponent<DsChip>(95);
            __builder2.AddComponentParameter(96, "Label", change);
            __builder2.AddComponentParameter(97, "Tone", "info");
            __builder2.CloseComponent();
        }
        __builder2.CloseElement();
        // The caption span, and with it the id, is rendered only for a non-empty caption.
        if (caption is { Length: > 0 })
        {
            __builder2.OpenElement(98, "span");
            __builder2.AddAttribute(99, "class", "stg-cap");
            __builder2.AddAttribute(100, "id", "stg-cap-" + key);
            __builder2.AddContent(101, caption);
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
    };

    /// <summary>
    /// "Unsaved" wins over "Changed from default". An unsaved edit shows "Unsaved" even when it
    /// matches the default, a saved non-default value shows "Changed from default", and anything
    /// else gives null, so no chip appears.
    /// </summary>
    private static string? Change(bool unsaved, bool offSeed) => unsaved ? "Unsaved" : offSeed ? "Changed from default" : null;

    /// <summary>
    /// Whole weeks are named in weeks, other counts in days. 7 gives "1 week", 21 gives "3 weeks"
    /// and 10 gives "10 days".
    /// </summary>
    private static string Weeks(int days) => days % 7 == 0 ? days == 7 ? "1 week" : $"{days / 7} weeks" : $"{days} days";

    /// <summary>
    /// An exact, case-sensitive " Support Worker" suffix is cut off to keep the segment labels
    /// short, so "Senior Support Worker" becomes "Senior". Any other name passes through unchanged.
    /// </summary>
    private static string Short(string name) => name.EndsWith(" Support Worker", StringComparison.Ordinal)
        ? name[..^" Support Worker".Length]
        : name;

    /// <summary>
    /// The draft is updated before OnChanged is awaited, so the handler already sees the new value.
    /// The same order holds in every Pick method.
    /// </summary>
    private async Task PickProbation(int days)
    {
        Draft.SetProbation(days);
        await OnChanged.InvokeAsync();
    }

    private async Task PickTerm(StaffPeriodTerm term)
    {
        Draft.SetTerm(term);
        await OnChanged.InvokeAsync();
    }

    private async Task PickLead(int days)
    {
        Draft.SetLead(days);
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// A null key stands for Manager's choice, mapped from the sentinel in the ValueChanged
    /// callback.
    /// </summary>
    private async Task Pick(StaffReviewPositionDto p, string? key)
    {
        Draft.SetSet(p, key);
        await OnChanged.InvokeAsync();
    }
}
