using EvtaRel.UI.Profile.Assessment.Controls;
using Raldalio.Application.Plan;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Domain;
/// <summary>The record-open header. Sits at the top of each item's
/// record. It moves between the goals, support needs and risks of the
/// domain, steps to the previous or next item, goes back to the list,
/// and offers to start a new item in the same domain.</summary>
public partial class DomainRecordHead
{
	private bool _newOpen;
	/// <summary>
	/// Holds the key of the item whose title is expanded, not a flag, so the title shows collapsed
	/// again when this header is reused for another item.
	/// </summary>
	private string? _expandedKey;

	[Parameter, EditorRequired]
	public AssessmentSession Session { get; set; } = null!;

	/// <summary>The item this header belongs to, by its domain key.</summary>
	[Parameter, EditorRequired]
	public string ItemKey { get; set; } = string.Empty;

	[Parameter, EditorRequired]
	public string Title { get; set; } = string.Empty;

	/// <summary>Small lines shown under the name.</summary>
	[Parameter]
	public IReadOnlyList<string> Meta { get; set; } = [];

	[Parameter, EditorRequired]
	public string Badge { get; set; } = string.Empty;

	/// <summary>Shown beside the badge when set.</summary>
	[Parameter]
	public string? Doing { get; set; }

	/// <summary>Tone of the badge; left off when empty.</summary>
	[Parameter]
	public string? BadgeTone { get; set; }

	[Parameter]
	public RecordWhy.Line? Why { get; set; }

	[Parameter]
	public RenderFragment? Actions { get; set; }

	[Parameter]
	public RenderFragment? Warning { get; set; }

	[Parameter]
	public bool HasWarning { get; set; }

	#region Domain walk

	/// <summary>
	/// Falls back to 0 when the place has no domain set.
	/// </summary>
	private int DomainId => Session.Place.DomainId ?? 0;

	/// <summary>Back to the list, keeping the domain it was standing
	/// in.</summary>
	private void Back() => Session.GoTo(Session.Place with
	{
		Page = DomainPage.List,
		ItemKey = null,
		SubKey = null,
	});

	/// <summary>One side of the walk, labelled with the kind of the
	/// item it leads to and, for its title, the word and the item's
	/// name. Null where there is nothing that side.</summary>
	private AsmtStripSide? Walk(DomainWalk.Stop? stop, string word) =>
		stop is null ? null : new AsmtStripSide(
			DomainWalk.Word(stop.Kind),
			$"{word}: {DomainWalk.Word(stop.Kind)}, {stop.Name}",
			() => Session.GoTo(DomainWalk.Place(DomainId, stop)));

	/// <summary>Goes to the first item of a kind, or starts a new one
	/// when there is none and one may be added.</summary>
	private void GoType(IReadOnlyList<DomainWalk.Stop> stops, PlanHoldsRules.Kind kind)
	{
		// An existing item of the kind always wins over starting a new one; a new one is started
		// only when there is none.
		if (DomainWalk.FirstOf(stops, kind) is { } first)
		{
			Session.GoTo(DomainWalk.Place(DomainId, first));
			return;
		}
		// When there is none and none may be added, the click does nothing.
		if (DomainWalk.CanAdd(Session, kind))
			Session.GoToNew(() => DomainWalk.Add(Session, DomainId, kind));
	}

	private void New(PlanHoldsRules.Kind kind)
	{
		// The menu is closed before moving, so it is not left open on the new item.
		_newOpen = false;
		Session.GoToNew(() => DomainWalk.Add(Session, DomainId, kind));
	}

	private void NewKey(KeyboardEventArgs e)
	{
		// Only Escape closes the menu; every other key is left alone.
		if (e.Key == "Escape")
			_newOpen = false;
	}

	/// <summary>One side of the kind carousel. Disabled when the domain
	/// holds nothing of that kind; it still starts a new one where one
	/// may be added. Null where there is no side.</summary>
	private AsmtStripSide? TypeSide(IReadOnlyList<DomainWalk.Stop> stops, PlanHoldsRules.Kind? side)
	{
		if (side is not { } kind)
			return null;
		var singular = PlanHoldsRules.Singular(kind);
		var first = DomainWalk.FirstOf(stops, kind);
		// A new item is offered only when the domain has none of that kind.
		var canStart = first is null && DomainWalk.CanAdd(Session, kind);
		var hint = first is not null ? $"The first {singular}: {first.Name}"
			: canStart ? $"No {PlanHoldsRules.Plural(kind)} yet. Starts a new {singular}"
			: $"No {PlanHoldsRules.Plural(kind)} in this domain";
		// With no action the side cannot be used; it is still shown disabled when it would start a
		// new item.
		Action? go = first is not null || canStart ? () => GoType(stops, kind) : null;
		return new AsmtStripSide(DomainWalk.Word(kind), hint, go, first is null);
	}

	#endregion
}
