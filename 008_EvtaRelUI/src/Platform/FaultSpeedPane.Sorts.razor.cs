/*
 * Holds the static, read-only values that the pane's grids and app filter share across every
 * instance. These are an app choice list, named sort descriptors built from a column name and a
 * flag, and per-row-type selectors that return one value of each row as an object.
 */
using Raldalio.Application.DTOs.Management;
using ValraNix.DocumentStorage;
using EvtaRel.UI.Admin;
using EvtaRel.UI.Components;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Platform;

public partial class FaultSpeedPane : ComponentBase, IDisposable
{
	/// <summary>
	/// Choices for the app filter; the first pairs a null key with the All label.
	/// </summary>
	private static readonly (string? Key, string Label)[] Apps =
	[
		(null, "All"),
		("desktop", "Desktop"),
		("phone", "Phone"),
	];

	/// <summary>
	/// Each GridSort pairs a column name with a flag; only place is built with false.
	/// </summary>
	private static readonly GridSort _byMedian = new("median", true);
	private static readonly Func<RequestSpeedRow, object> _requestKey = r => r.Route;
	private static readonly Func<SlowQueryRow, object> _queryKey = r => r.Shape;
	private static readonly Func<ScreenLoadRow, object> _loadKey = r => r.Screen;
	private static readonly Func<ScreenLagRow, object> _lagKey = r => r.Screen;
	private static readonly GridSort _byFrozen = new("frozen", true);
	private static readonly Func<EditorFlowRow, object> _flowKey = r => r.Flow;
	private static readonly Func<EditorFieldRow, object> _fieldKey = r => r.Key;
	private static readonly Func<FeedbackOpenRow, object> _feedbackKey = r => r.Screen;
	private static readonly GridSort _bySittings = new("sittings", true);
	private static readonly GridSort _byPlace = new("place", false);
	private static readonly GridSort _byOpened = new("opened", true);
	private static readonly GridSort _byP95 = new("p95", true);
	/// <summary>
	/// Joins screen and action with a bar so rows sharing a screen still differ, e.g. Home and Save
	/// give Home|Save.
	/// </summary>
	private static readonly Func<ActionSpeedRow, object> _actionKey = r => r.Screen + "|" + r.Action;
	private static readonly Func<ScreenStayRow, object> _screenKey = r => r.Screen;
}
