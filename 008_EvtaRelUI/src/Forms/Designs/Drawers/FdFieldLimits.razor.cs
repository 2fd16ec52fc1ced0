/*
 * Renders the limits editor for one form field, picking a number, date or count layout from the
 * field's kind through FormFieldTraits, or rendering nothing when none applies. Every input writes
 * back through Set, which receives a FormLimits copy with one member changed and raises
 * FieldChanged with a copy of the field. Field is never mutated here, so the parent must store the
 * new field and pass it back in. The number and date layouts offer other fields of Body as
 * comparison targets, excluding this field and fields that are switched off.
 */
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>
/// Drawer: the limits saved onto the field — numbers, dates or counts, by the field's kind.
/// </summary>
public class FdFieldLimits : ComponentBase
{
	[Parameter, EditorRequired] public FormFieldDef Field { get; set; } = new();
	[Parameter, EditorRequired] public FormDefinitionBody Body { get; set; } = new();
	/// <summary>
	/// Receives a new field record on every edit; if the parent does not pass it back as Field, the
	/// next render still shows the old limits.
	/// </summary>
	[Parameter] public EventCallback<FormFieldDef> FieldChanged { get; set; }

	/// <summary>
	/// System fields get the longer text saying their limits can only be tightened; the same text
	/// is used in every layout through NoteLine.
	/// </summary>
	private string Note => Field.IsSystem
		? "System field: its limits can be tightened, not loosened. Shown under the field while it is filled in; an answer outside them cannot be submitted."
		: "Shown under the field while it is filled in. An answer outside it cannot be submitted.";

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// A missing Limits is read as an empty record so the with-expressions below always have
		// something to copy.
		var limits = Field.Limits ?? new FormLimits();
		var kind = Field.Kind;

		// The first two branches return after closing their outer div, so a kind matching several
		// traits gets only the first matching layout.
		if (FormFieldTraits.NumberLimits(kind))
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "fd-f");
			builder.AddMarkupContent(2, "<span class=\"fd-fl\">Limits</span>\r\n        ");

			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "fd-two");
			// Box uses nine sequence numbers from its base, 10 through 18 here, which is why the
			// bases step by ten and the select starts at 40.
			Box(builder, 10, "Lowest", "decimal", "No limit", Num(limits.Min), e => Set(limits with { Min = Dec(e) }));
			builder.AddMarkupContent(5, "\r\n            ");
			Box(builder, 20, "Highest", "decimal", "No limit", Num(limits.Max), e => Set(limits with { Max = Dec(e) }));
			builder.CloseElement();

			builder.AddMarkupContent(6, "\r\n        ");
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "fd-two");
			Box(builder, 30, "In steps of", "decimal", "Any", Num(limits.Step), e => Set(limits with { Step = Dec(e) }));
			builder.AddMarkupContent(9, "\r\n            ");

			builder.OpenElement(40, "label");
			builder.AddAttribute(41, "class", "fd-f");
			builder.AddMarkupContent(42, "<span class=\"fd-fh\">No more than</span>\r\n                ");
			builder.OpenElement(43, "select");
			builder.AddAttribute(44, "class", "fd-in");
			// The first option has an empty value, which Str turns into null, removing the
			// comparison.
			builder.AddAttribute(45, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(limits with { NotMore = Str(e) })));
			builder.OpenElement(46, "option");
			builder.AddAttribute(47, "value");
			builder.AddAttribute(48, "selected", limits.NotMore == null ? "selected" : null);
			builder.AddContent(49, "Nothing else");
			builder.CloseElement();
			// An option is marked selected only when its key equals the saved NotMore, so a saved
			// key no longer offered leaves none of these selected.
			foreach (var (key, label) in NotMoreOptions())
			{
				builder.OpenElement(50, "option");
				builder.AddAttribute(51, "value", key);
				builder.AddAttribute(52, "selected", key == limits.NotMore ? "selected" : null);
				builder.AddContent(53, label);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			NoteLine(builder, 55);
			builder.CloseElement();
			return;
		}

		if (FormFieldTraits.DateLimits(kind))
		{
			builder.OpenElement(60, "div");
			builder.AddAttribute(61, "class", "fd-f");
			builder.AddMarkupContent(62, "<span class=\"fd-fl\">Limits</span>\r\n        ");

			builder.OpenElement(63, "div");
			builder.AddAttribute(64, "class", "fd-two");
			DateBox(builder, 70, "Earliest", "before", limits.Earliest, v => Set(limits with { Earliest = v }));
			builder.AddMarkupContent(65, "\r\n            ");
			DateBox(builder, 80, "Latest", "after", limits.Latest, v => Set(limits with { Latest = v }));
			builder.CloseElement();

			NoteLine(builder, 90);
			builder.CloseElement();
			return;
		}

		if (FormFieldTraits.CountLimits(kind))
		{
			builder.OpenElement(100, "div");
			builder.AddAttribute(101, "class", "fd-f");
			builder.OpenElement(102, "span");
			builder.AddAttribute(103, "class", "fd-fl");
			// The heading text comes from CountHead for this kind instead of the fixed Limits
			// label.
			builder.AddContent(104, FormFieldTraits.CountHead(kind));
			builder.CloseElement();
			builder.AddMarkupContent(105, "\r\n        ");

			builder.OpenElement(106, "div");
			builder.AddAttribute(107, "class", "fd-two");
			// Counts are passed as int? directly instead of being formatted through Num.
			Box(builder, 110, "At least", "numeric", "None", limits.Fewest, e => Set(limits with { Fewest = Int(e) }));
			builder.AddMarkupContent(108, "\r\n            ");
			Box(builder, 120, "At most", "numeric", "No limit", limits.Most, e => Set(limits with { Most = Int(e) }));
			builder.CloseElement();

			NoteLine(builder, 130);
			builder.CloseElement();
		}
	}

	/// <summary>A labelled text box whose change is handed to <paramref name="changed"/>.</summary>
	private void Box(RenderTreeBuilder builder, int seq, string label, string mode, string placeholder,
		object? value, Func<ChangeEventArgs, Task> changed)
	{
		builder.OpenElement(seq, "label");
		builder.AddAttribute(seq + 1, "class", "fd-f");
		builder.AddMarkupContent(seq + 2, "<span class=\"fd-fh\">" + label + "</span>");
		builder.OpenElement(seq + 3, "input");
		builder.AddAttribute(seq + 4, "class", "fd-in");
		builder.AddAttribute(seq + 5, "inputmode", mode);
		builder.AddAttribute(seq + 6, "placeholder", placeholder);
		builder.AddAttribute(seq + 7, "value", value);
		builder.AddAttribute(seq + 8, "onchange", EventCallback.Factory.Create(this, changed));
		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>One date bound, fixed or against another date of the form.</summary>
	private void DateBox(RenderTreeBuilder builder, int seq, string label, string direction,
		string? value, Func<string, Task> changed)
	{
		// The list of other dates is rebuilt on every render, so fields added or switched off
		// elsewhere show up at once.
		builder.OpenComponent<FdDateLimit>(seq);
		builder.AddComponentParameter(seq + 1, "Label", label);
		builder.AddComponentParameter(seq + 2, "Direction", direction);
		builder.AddComponentParameter(seq + 3, "Value", value);
		builder.AddComponentParameter(seq + 4, "Dates", OtherDates());
		builder.AddComponentParameter(seq + 5, "ValueChanged", EventCallback.Factory.Create(this, changed));
		builder.CloseComponent();
	}

	private void NoteLine(RenderTreeBuilder builder, int seq)
	{
		// Placed after the two-column row and before the caller closes the outer div, so the note
		// sits under the inputs.
		builder.AddMarkupContent(seq, "\r\n        ");
		builder.OpenElement(seq + 1, "span");
		builder.AddAttribute(seq + 2, "class", "fd-fh");
		builder.AddContent(seq + 3, Note);
		builder.CloseElement();
	}

	/// <summary>The finished limits — null when there is nothing left to save.</summary>
	private Task Set(FormLimits? l)
	{
		// A record with every member null counts as none, so clearing the only set bound saves
		// Limits as null rather than an empty record.
		var none = l is null || l.Min is null && l.Max is null && l.Step is null
			&& l.NotMore is null && l.Earliest is null && l.Latest is null
			&& l.Fewest is null && l.Most is null;
		return FieldChanged.InvokeAsync(Field with { Limits = none ? null : l });
	}

	/// <summary>
	/// A missing bound shows as an empty box so the placeholder appears.
	/// </summary>
	private static string Num(decimal? d) =>
		d is { } v ? FormDesignWords.Number(v) : "";

	/// <summary>
	/// An empty or missing value reads as null, meaning no comparison.
	/// </summary>
	private static string? Str(ChangeEventArgs e) =>
		e.Value?.ToString() is { Length: > 0 } s ? s : null;

	/// <summary>A number, or blank for none — never an error.</summary>
	private static decimal? Dec(ChangeEventArgs e) =>
		decimal.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Number,
			System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : null;

	/// <summary>
	/// Parsed with the current culture; negatives and non-numbers give null, so "-3" clears the
	/// count instead of saving it.
	/// </summary>
	private static int? Int(ChangeEventArgs e) =>
		int.TryParse(e.Value?.ToString(), out var v) && v >= 0 ? v : null;

	/// <summary>What the limits may stand against — every number the drafter's own form holds.</summary>
	private IEnumerable<(string Key, string Label)> NotMoreOptions()
	{
		// This field and switched-off fields are skipped so a limit never points at itself or at a
		// hidden field.
		foreach (var f in Body.AllFields().Where(f => f.Key != Field.Key && !f.Off))
		{
			if (f.Kind is FormFieldKind.Integer or FormFieldKind.Decimal)
				yield return (f.Key, FormDesignWords.RowLabel(f));
			// Each numeric column of a row field is offered as its total, e.g. field "items" with
			// column "qty" gives the key "rows-total:items.qty".
			if (f.Kind is FormFieldKind.Rows)
				foreach (var c in f.Sub.Where(c => c.Kind is FormFieldKind.Integer or FormFieldKind.Decimal))
					yield return ("rows-total:" + f.Key + "." + c.Key, FormDesignWords.RowLabel(f) + " total (" + c.Label + ")");
		}
	}

	/// <summary>What the limits may stand against — every date the drafter's own form holds.</summary>
	private IReadOnlyList<(string Key, string Label)> OtherDates() =>
		Body.AllFields()
			.Where(f => f.Key != Field.Key && !f.Off && f.Kind is FormFieldKind.Date or FormFieldKind.Time)
			.Select(f => (f.Key, FormDesignWords.RowLabel(f))).ToList();
}
