using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Client.Export;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.People;

/// <summary>
/// Two views of one period. <c>By line</c> is one line of service; <c>By staff</c> is everyone's hours on it.
/// </summary>
public partial class HoursPane
{
    /// <summary>The sheet for what is shown. Null while there is nothing to put in it.</summary>
    public RecordExportRequest BuildSheet()
    {
        var r = _read;
        // There is no sheet while nothing has been read, while a load is running, or after a load
        // has failed. In those cases the grid may not match the figures.
        if (r == null || _loading != null || _loadFailure != null) return null;

        // The sheet is built from the grid on screen, so it follows that grid's columns. A grid
        // that does not exist yet gives null, and then there is no sheet.
        var csv = _staff ? _staffGrid?.BuildExport(ShownList, null) : _lineGrid?.BuildExport(ShownList, null);
        if (csv == null) return null;

        var summary = _staff ? PeopleHoursWords.Staff(_staffRows) : PeopleHoursWords.Lines(_lineRows);
        // The quick filter's word goes on the sheet only when its key is one of the bands for the
        // current view. Any other key leaves it null.
        var quick   = (_staff ? StaffBands : LineBands).FirstOrDefault(b => b.Key == _quick)?.Word;

        return HoursExportSheet.Build(csv, summary, PeopleHoursWords.Over(r, _staff, Today), quick, _staff);
    }

    /// <summary>Which list the sheet goes over. <see cref="HoursExportSheet.ListName"/> is where it is decided.</summary>
    public string ShownList => HoursExportSheet.ListName(_staff);

    /// <summary>
    /// Chip tones are mapped onto the dot and meter tones. Any tone not listed, null included,
    /// falls to muted.
    /// </summary>
    static string Tone(string chipTone) => chipTone switch
    {
        "ok"    => "good",
        "error" => "bad",
        "warn"  => "warn",
        _       => "muted",
    };

    /// <summary>
    /// The percentage of what was planned that was rostered, with the chip beside it and a meter of worked and
    /// rostered hours against what was planned.
    /// </summary>
    static RenderFragment Against(PanelChip chip, double worked, double rostered, double? planned, bool staff = false, string tail = null) => b =>
    {
        var pct = PeopleHoursWords.Percent(rostered, planned);

        // The percentage leads; after it the tail, or the chip's word on its own where it has no tone, or a
        // dot in the chip's tone.
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "hrl-ag");
        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "hrl-ag-top");
        b.OpenElement(10, "span");
        b.AddAttribute(11, "class", "hrl-pctc");
        b.AddContent(12, pct);
        b.CloseElement();
        // A tail takes the place of the chip altogether. A chip with no tone shows its word as
        // plain text, and only a toned chip gets a dot.
        if (tail != null)
        {
            b.OpenElement(13, "span");
            b.AddAttribute(14, "class", "hrl-tail");
            b.AddContent(15, tail);
            b.CloseElement();
        }
        else if (chip.Tone == null)
        {
            b.OpenElement(16, "span");
            b.AddAttribute(17, "class", "tr-cell-w");
            b.AddContent(18, chip.Word);
            b.CloseElement();
        }
        else
        {
            b.OpenComponent<DsStatusDot>(19);
            b.AddComponentParameter(20, "Tone", Tone(chip.Tone));
            b.AddComponentParameter(21, "Label", chip.Word);
            b.CloseComponent();
        }
        b.CloseElement(); // .hrl-ag-top

        // The meter needs a planned figure above zero to divide by. With none, or with no
        // percentage, only the top line is drawn.
        if (planned is > 0 && pct != null)
        {
            // Against what was planned: what was worked leads and what was rostered past it follows, each
            // capped at the whole bar.
            var span   = 1.0;
            // Worked 30 against 40 planned gives 75; worked 50 against 40 is capped at 100. Worked
            // 30 and rostered 36 against 40 give 75 and 15, so the two segments sit end to end in
            // 90% of the bar.
            var worked_w   = Math.Min(worked / planned.Value   / span,   1) * 100;
            // Rostered is capped at the whole bar and then has the worked part taken off, so it
            // draws only the rostered hours past what was worked. Rostered at or under worked
            // gives zero, and that segment is left out.
            var rostered_w = Math.Max(Math.Min(rostered / planned.Value / span, 1) * 100 - worked_w, 0);

            b.OpenElement(40, "span");
            b.AddAttribute(41, "class", "hrl-meter");
            b.AddAttribute(42, "data-tone", Tone(chip.Tone));
            b.AddAttribute(43, "title", PeopleHoursWords.BarTip(worked, rostered, planned.Value, staff));

            if (worked_w > 0)
            {
                b.OpenElement(50, "i");
                b.AddAttribute(51, "data-k", "w");
                b.AddAttribute(52, "style", "width:" + Pct(worked_w));
                b.CloseElement();
            }

            if (rostered_w > 0)
            {
                b.OpenElement(60, "i");
                b.AddAttribute(61, "data-k", "u");
                // The rostered segment starts where the worked one ends, so the left offset is the
                // worked width.
                b.AddAttribute(62, "style", "left:" + Pct(worked_w) + ";width:" + Pct(rostered_w));
                // The attribute is only set when a worked segment sits before this one. A null
                // value leaves the attribute off the element.
                b.AddAttribute(63, "data-after", worked_w > 0 ? "1" : null);
                b.CloseElement();
            }

            b.CloseElement();
        }

        b.CloseElement(); // .hrl-ag
    };

    /// <summary>
    /// Invariant culture keeps the decimal point a dot whatever the user's culture, so the style
    /// stays valid CSS. For example, 62.5 becomes "62.5%" and 100 becomes "100%".
    /// </summary>
    static string Pct(double value) =>
        value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// Who, with the kind as the avatar's title and an optional second line.
    /// </summary>
    static RenderFragment Person(string name, string sub, string kind) => b =>
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "people-name");

        b.OpenComponent<DsAvatar>(10);
        b.AddComponentParameter(11, "Name", name);
        b.AddComponentParameter(12, "Size", 28);
        b.AddComponentParameter(13, "Muted", true);
        b.AddComponentParameter(14, "Square", true);
        b.AddComponentParameter(15, "Title", kind);
        b.CloseComponent();

        b.AddMarkupContent(16, "\r\n            ");
        b.OpenElement(17, "span");
        b.AddAttribute(18, "class", "people-name-text");
        b.OpenElement(20, "span");
        b.AddAttribute(21, "class", "dsg-v");
        b.AddContent(22, name);
        b.CloseElement();

        // The second line is left out when there is no sub text, so the name stands alone.
        if (!string.IsNullOrEmpty(sub))
        {
            b.OpenElement(23, "span");
            b.AddAttribute(24, "class", "people-line2");
            b.OpenElement(25, "span");
            b.AddAttribute(26, "class", "dsg-k");
            b.AddContent(27, sub);
            b.CloseElement();
            b.CloseElement();
        }

        b.CloseElement(); // .people-name-text
        b.CloseElement(); // .people-name
    };

    static RenderFragment Hours(double hours, bool strong = false) => b =>
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "hrl-h");
        // Zero hours are marked, so the styling can set them apart from real figures.
        b.AddAttribute(2, "data-zero", hours == 0 ? "1" : null);
        b.AddAttribute(3, "data-strong", strong ? "1" : null);
        b.AddContent(4, PanelHours.H(hours));
        b.CloseElement();
    };

    /// <summary>Words set the way hours are.</summary>
    static RenderFragment Text(string words) => b =>
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "hrl-h");
        b.AddContent(2, words);
        b.CloseElement();
    };

    /// <summary>
    /// A member of staff's worked and rostered hours against what is expected of them, flagged where a week
    /// went over the most allowed.
    /// </summary>
    RenderFragment StaffAgainst(ApptPeopleHoursStaffDto r) => b =>
    {
        b.AddContent(0, Against(PeopleHoursWords.StaffStatus(r), r.WorkedHours, r.RosteredHours, r.ExpectedHours, true));

        // The flag is shown only when this row has hours over the most and the period sets a
        // weekly most above zero. A most of zero or less shows no flag.
        if (r.OverMostHours is { } over && _read is { MostWeeklyHours: > 0 } read)
        {
            b.OpenElement(1, "span");
            b.AddAttribute(2, "class", "hrl-flag");
            b.AddContent(3, $"{PanelHours.H(over)} in a week, over the most ({read.MostWeeklyHours})");
            b.CloseElement();
        }
    };

    /// <summary>Words in the bad tone.</summary>
    static RenderFragment Flag(string words) => b =>
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "hrl-h");
        b.AddAttribute(2, "data-tone", "bad");
        b.AddContent(3, words);
        b.CloseElement();
    };

    static RenderFragment Muted(string words, string title = null) => b =>
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "hrl-none");
        b.AddAttribute(2, "title", title);
        b.AddContent(3, words);
        b.CloseElement();
    };

    /// <summary>
    /// What is expected of the person and the leave off it, or the target where there is no expected figure.
    /// </summary>
    static RenderFragment Expected(ApptPeopleHoursStaffDto r) => b =>
    {
        // Expected comes before target. Leave is shown under expected only, and only when it is
        // above zero.
        if (r.ExpectedHours is { } expected)
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "hrl-two");
            b.AddAttribute(2, "title", PeopleHoursWords.ExpectedTip(r));
            b.AddContent(3, Hours(expected, true));
            if (r.LeaveHours is > 0)
            {
                b.OpenElement(5, "span");
                b.AddAttribute(6, "class", "hrl-sub");
                b.AddContent(7, PanelHours.H(r.LeaveHours.Value));
                b.AddContent(8, " leave");
                b.CloseElement();
            }
            b.CloseElement();
        }
        else if (r.TargetHours is { } target)
        {
            b.OpenElement(20, "span");
            b.AddAttribute(21, "class", "hrl-two");
            b.AddAttribute(22, "title", "Expected comes from pay details you cannot see: this is Target, before any leave");
            b.AddContent(23, Hours(target));
            b.AddMarkupContent(24, "\r\n                ");
            b.AddMarkupContent(25, "<span class=\"hrl-sub\">Target</span>");
            b.CloseElement();
        }
        else
        {
            b.AddMarkupContent(26, "<span class=\"hrl-none\">None</span>");
        }
    };

    /// <summary>
    /// What is guaranteed to the person a week. A guarantee of nothing reads None; one nobody wrote down reads
    /// Not recorded, with the house beside it where there is one.
    /// </summary>
    static RenderFragment Guaranteed(ApptPeopleHoursStaffDto r) => b =>
    {
        // Positive, zero and null are three different states. A positive figure shows the hours,
        // zero reads None, and null reads Not recorded. A negative figure also falls to Not
        // recorded.
        if (r.GuaranteedWeeklyHours is { } weekly && weekly > 0)
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "hrl-two");
            b.AddContent(2, Hours(weekly, true));
            b.AddMarkupContent(3, "\r\n                ");
            b.AddMarkupContent(4, "<span class=\"hrl-sub\">a week</span>");
            b.CloseElement();
        }
        else if (r.GuaranteedWeeklyHours == 0)
        {
            b.AddMarkupContent(5, "<span class=\"hrl-none\">None</span>");
        }
        else
        {
            b.OpenElement(20, "span");
            b.AddAttribute(21, "class", "hrl-two");
            b.AddMarkupContent(22, "<span class=\"hrl-none\">Not recorded</span>");
            // The house name is shown only when it is non-empty.
            if (r.HouseName is { Length: > 0 } house)
            {
                b.OpenElement(26, "span");
                b.AddAttribute(27, "class", "hrl-sub");
                b.AddContent(28, house);
                b.CloseElement();
            }
            b.CloseElement();
        }
    };

    /// <summary>
    /// The total the column is added up to, in the same words as the rows.
    /// </summary>
    static string SumWords(decimal hours) => PanelHours.H((double)hours);
}
