/*
 * Renders the offboarding settings block: a card heading, a claims-window row with a status chip,
 * and a segment picker built from the saved list of allowed month counts. Choosing a segment
 * parses its string value back to a number, writes it into the shared draft, then raises OnChanged
 * so the parent can react. Draft must be set before the first render.
 */
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Admin;

public class OffboardingSettingsSection : ComponentBase
{
	/// <summary>
	/// Read on every render; its MonthsChanged, Months and Saved values decide the row's flag, chip
	/// and selected segment.
	/// </summary>
	[Parameter, EditorRequired] public OffboardingSettingsDraft Draft { get; set; } = null!;
	[Parameter] public EventCallback OnChanged { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<DsCardHead>(0);
		builder.AddComponentParameter(1, "Title", "Offboarding");
		builder.AddComponentParameter(2, "Class", "stg-sec-head");
		builder.AddComponentParameter(3, "About", (RenderFragment)(about =>
			about.AddMarkupContent(4, "<p>How long after their last day a leaver stays with the team they were last in, so late claims and expenses can still come in. Offboarding finishes by itself once every check is done and this window has closed.</p>")));
		builder.CloseComponent();
		builder.AddMarkupContent(5, "\r\n\r\n");
		builder.AddMarkupContent(6, "<div class=\"stg-g\">Claims window</div>\r\n");

		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "stg-row");
		// The flag is "1" while the draft holds a month choice that is not yet saved.
		builder.AddAttribute(9, "data-changed", Draft.MonthsChanged ? "1" : "0");

		builder.OpenElement(10, "span");
		builder.AddAttribute(11, "class", "stg-nmw");
		builder.OpenElement(12, "span");
		builder.AddAttribute(13, "class", "stg-name");
		builder.AddMarkupContent(14, "<span class=\"stg-nm\">Claims window</span>");
		// The chip reads "Unsaved" when MonthsChanged is set; otherwise it reads "Changed from
		// default" if Months differs from the seed, so Months 6 with seed 3 and no pending edit
		// shows "Changed from default".
		if (Draft.MonthsChanged || Draft.Months != Draft.Saved.SeedClaimsWindowMonths)
		{
			builder.OpenComponent<DsChip>(15);
			builder.AddComponentParameter(16, "Label", Draft.MonthsChanged ? "Unsaved" : "Changed from default");
			builder.AddComponentParameter(17, "Tone", "info");
			builder.CloseComponent();
		}
		builder.CloseElement();
		builder.AddMarkupContent(18, "\r\n        ");
		builder.AddMarkupContent(19, "<span class=\"stg-cap\" id=\"stg-cap-obwin\">For staff and clients alike. A change applies to everyone still offboarding, from their own last day.</span>");
		builder.CloseElement();
		builder.AddMarkupContent(20, "\r\n    ");

		// Each option's value is the month count's ToString, so the Value passed below uses the
		// same form to match a segment.
		var options = Draft.Saved.AllClaimsWindowMonths
			.Select(m => new DsSegment.Option(m.ToString(), OffboardingSettingsDraft.Words(m), null, null, false))
			.ToList();

		builder.OpenComponent<DsSegment>(21);
		builder.AddComponentParameter(22, "Class", "stg-ctl");
		builder.AddComponentParameter(23, "Options", (IReadOnlyList<DsSegment.Option>)options);
		builder.AddComponentParameter(24, "Value", Draft.Months.ToString());
		// int.Parse turns the option's string value back into the month count.
		builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Pick(int.Parse(v))));
		builder.AddComponentParameter(26, "AriaLabel", "Claims window after the last day");
		builder.AddComponentParameter(27, "DescribedBy", "stg-cap-obwin");
		builder.CloseComponent();
		builder.CloseElement();
	}

	/// <summary>
	/// SetMonths runs before OnChanged is awaited, so the parent sees the updated draft when it
	/// handles the callback.
	/// </summary>
	async Task Pick(int months)
	{
		Draft.SetMonths(months);
		await OnChanged.InvokeAsync();
	}
}
