/*
 * Shows the staff whose leave balances would change after a recalculation, and lets a permitted
 * user confirm and apply the selected corrections. On start it registers a refresh callback with
 * the cascaded freshness tracker, reads the user's permissions, and loads the list through the
 * kept loader, which passes the data to Took. Took stores the data, keeps only ticks whose keys
 * still exist, and looks up the open person again. Opening a row reads that person's live
 * balances. Ask stages rows for confirmation, and ApplyAsync sends their keys and then treats the
 * server's returned list like a fresh load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using Raldalio.Core.Payroll;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

public partial class PayrollLeaveRecalculated : ComponentBase, IDisposable
{
	[Inject] IRaldalioApiClient Api { get; set; } = default!;
	[Inject] IServiceProvider Provider { get; set; } = default!;
	/// <summary>
	/// Built on first use from the injected service provider and cached in _kept, so every load
	/// shares one instance.
	/// </summary>
	KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
	[Parameter] public EventCallback OnApplied { get; set; }
	[CascadingParameter] public FreshnessTracker? Freshness { get; set; }

	KeptLoad? _kept;
	FreshnessSource? _freshnessSource;
	LeaveRecalculatedDto? _data;
	string? _failure;
	/// <summary>
	/// _canApply stays false when the permission read throws, so apply is refused rather than
	/// assumed.
	/// </summary>
	bool _canApply, _busy;
	string? _done;

	// staff
	List<LeaveRecalcRowDto>? _asking;     // the rows awaiting confirmation
	LeaveRecalcStaffDto? _open;             // the person looked at

	/// <summary>
	/// Keys of ticked correction rows, compared ordinally; Took drops any key the latest data no
	/// longer contains.
	/// </summary>
	readonly HashSet<string> _ticked = new(StringComparer.Ordinal);
	/// <summary>
	/// Segment key passed to LeaveRecalcWords.Shows by Shown and Kinds; "all" is the starting
	/// segment.
	/// </summary>
	string _kind = "all";
	LeaveBalanceStaffDto? _person;
	string? _personFailure;
	/// <summary>
	/// Incremented on each successful person read.
	/// </summary>
	int _personRead;
	static readonly GridSort _initialSort = new("name", false);
	/// <summary>
	/// Starts non-null so the first render shows the loading message before LoadAsync runs.
	/// </summary>
	GridLoading? _loading = new("Recalculating every balance since the import", null);

	/// <summary>Read again whenever the last change made here is no longer the latest:
	/// someone else changed this person's balances or leave history while this page was
	/// open, and the recalculation below was built from the old history.</summary>
	protected override async Task OnInitializedAsync()
	{
		// Registered once; Dispose releases the registration.
		_freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
		// A failed permission read is swallowed so the list still loads.
		try
		{
			var me = await Api.GetCurrentUserPermissionsAsync();
			_canApply = me.IsAdministrator || me.HasPermission("PAYROLL_CHANGE_LEAVE_BALANCES");
		}
		catch { }
		await LoadAsync();
	}

	/// <summary>Read the list again on the server, and the person being looked at as
	/// well: a record marked since the history was read is no longer the one this page
	/// was built from, and a balance worked out from stale days is worse than none.</summary>
	async Task RefreshForPillAsync()
	{
		await LoadAsync();
		if (_open is not null)
			await ReadPersonAsync(_open.UserId);
		// InvokeAsync routes the re-render through the renderer, because the tracker may call this
		// from outside it.
		await InvokeAsync(StateHasChanged);
	}

	public void Dispose() => _freshnessSource?.Dispose();

	async Task LoadAsync()
	{
		_failure = null;
		// A previous load cleared the banner, so a refresh or retry puts it back.
		_loading ??= new GridLoading("Recalculating every balance since the import", null);
		try
		{
			// Took receives the loaded data; the last callback clears the banner and re-renders.
			await Kept.RunAsync("payroll.leave-recalculated",
				() => Api.GetLeaveRecalculatedAsync(), Took,
				() => { _loading = null; StateHasChanged(); });
		}
		catch (Exception ex)
		{
			// An ApiException's message is shown as-is; any other failure gets generic connection
			// text.
			_failure = ex is ApiException api ? api.Message : "The server did not answer. Check the connection and try again.";
		}
		finally { _loading = null; }
	}

	void Took(LeaveRecalculatedDto data)
	{
		_data = data;
		// A correction is only to be applied if it is still the difference it was read as.
		var keys = data.Rows.Select(r => r.Key).ToHashSet(StringComparer.Ordinal);
		// For example, ticked {A, B} with new rows {B, C} leaves {B}.
		_ticked.RemoveWhere(k => !keys.Contains(k));
		if (_open is not null)
			_open = data.Staff.FirstOrDefault(p => p.UserId == _open.UserId);
		_freshnessSource?.Loaded();
	}

	async Task OpenAsync(LeaveRecalcStaffDto row)
	{
		_open = row;
		_done = null;
		await ReadPersonAsync(row.UserId);
	}
	void Close() { _open = null; _person = null; _personFailure = null; }

	/// <summary>Read their balances exactly as the leave-balance page would. A quiet
	/// failure would read as "their balances have not moved"; saying so keeps that honest.</summary>
	async Task ReadPersonAsync(int userId)
	{
		_personFailure = null;
		try
		{
			var person = await Api.GetLeaveBalancesForAsync(userId);
			// If A's read is still in flight when B is opened, A's result is discarded here.
			if (_open?.UserId != userId) return;            // they were switched away
			_person = person;
			_personRead++;
		}
		catch (Exception ex)
		{
			// The same guard keeps one person's error off another person's panel.
			if (_open?.UserId == userId)
				_personFailure = ex is ApiException api ? api.Message : "The server did not answer. Check the connection and try again.";
		}
	}

	/// <summary>Every Ready correction, across everyone.</summary>
	List<LeaveRecalcRowDto> AllReady => _data?.Rows
		.Where(r => r.State == RecalcState.Ready).ToList() ?? new();

	void Tick(string key, bool on)
	{
		if (on) _ticked.Add(key); else _ticked.Remove(key);
	}

	// ---------------------------------------------------------------- apply

	void Ask(List<LeaveRecalcRowDto> rows) { _done = null; _asking = rows; }

	async Task ApplyAsync()
	{
		// Returns when nothing is staged; the confirmation is cleared before the await so it
		// cannot be confirmed twice.
		if (_asking is not { Count: > 0 } rows) return;
		_asking = null;
		_busy = true;
		try
		{
			var result = await Api.ApplyLeaveRecalculatedAsync(new LeaveRecalcApplyRequest
			{
				Keys = rows.Select(r => r.Key).ToList(),
			});
			// The server's list after applying replaces _data, which prunes ticks and refreshes
			// the open person as a reload would.
			Took(result.After);
			foreach (var r in rows) _ticked.Remove(r.Key);
			// For example, Applied 1 and Gone 2 reads "1 correction added to the leave history. 2
			// had changed since the list was read and were left out."
			_done = $"{result.Applied} {(result.Applied == 1 ? "correction" : "corrections")} added to the leave history."
				+ (result.Gone > 0 ? $" {result.Gone} had changed since the list was read and were left out." : "");
			if (result.Applied > 0)
			{
				// With nobody open, the cached person is dropped so it is read again next time.
				if (_open is not null) await ReadPersonAsync(_open.UserId); else _person = null;
				await OnApplied.InvokeAsync();
			}
		}
		catch (Exception ex)
		{
			// On failure the staged rows are already cleared, so the user must choose them again.
			_done = ex is ApiException api ? api.Message : "The server did not answer: nothing was applied. Try again.";
		}
		finally { _busy = false; }
	}

	// ---------------------------------------------------------------- rendering

	static IReadOnlyList<DsSegmentScope.Segment> Kinds(LeaveRecalculatedDto d)
		=> new[]
		{
			new DsSegmentScope.Segment("all", "Everyone with a change", d.Staff.Count),
			new DsSegmentScope.Segment("annual", "Annual leave", d.Staff.Count(p => LeaveRecalcWords.Shows("annual", p, d))),
			new DsSegmentScope.Segment("sick", "Sick leave", d.Staff.Count(p => LeaveRecalcWords.Shows("sick", p, d))),
			new DsSegmentScope.Segment("alternative", "Alternative leave", d.Staff.Count(p => LeaveRecalcWords.Shows("alternative", p, d))),
			new DsSegmentScope.Segment("decide", "To decide", d.Staff.Count(p => LeaveRecalcWords.Shows("decide", p, d))),
		};

	/// <summary>
	/// Recomputed on each access from _data and _kind, so switching segment needs no reload.
	/// </summary>
	List<LeaveRecalcStaffDto> Shown
		=> _data is null
			? new List<LeaveRecalcStaffDto>()
			: _data.Staff.Where(p => LeaveRecalcWords.Shows(_kind, p, _data)).ToList();

	LeaveRecalcBalanceDto? BalanceOf(LeaveRecalcStaffDto p, LeaveBalanceType t)
		=> p.Balances.FirstOrDefault(b => b.Type == t);

	List<LeaveRecalcRowDto> RowsOf(LeaveRecalcStaffDto p, LeaveBalanceType t)
		=> _data is null ? new List<LeaveRecalcRowDto>() : LeaveRecalcWords.RowsOf(_data, p.UserId, t);

	/// <summary>
	/// One column per leave type; value, subtitle and sort all use that person's balance of the
	/// type and the rows for it.
	/// </summary>
	GridColumn<LeaveRecalcStaffDto> Leave(LeaveBalanceType type, string key)
		=> new()
		{
			Key = key, Label = LeaveBalanceView.NameOf(type), Width = "170px", Align = "end", Mono = true,
			Noun = LeaveBalanceView.NameOf(type).ToLowerInvariant(),
			Value = p => LeaveRecalcWords.Cell(BalanceOf(p, type), RowsOf(p, type)),
			Sub = p => LeaveRecalcWords.Under(BalanceOf(p, type), RowsOf(p, type)),
			SortValue = p =>
			{
				var b = BalanceOf(p, type);
				// Sorts by corrected minus current; for example, Corrected 12 and Now 10 gives 2,
				// and a person with no balance of this type sorts as 0.
				return b is null ? 0 : LeaveRecalcWords.Corrected(b, RowsOf(p, type)) - b.Now;
			},
			SortLabels = ("most over first", "most short first"),
		};

	IReadOnlyList<GridColumn<LeaveRecalcStaffDto>>? _columns;

	/// <summary>
	/// Built once and cached, which is safe because every column lambda reads _data when it runs.
	/// </summary>
	IReadOnlyList<GridColumn<LeaveRecalcStaffDto>> Columns => _columns ??= new List<GridColumn<LeaveRecalcStaffDto>>
	{
		new() { Key = "name", FilterSection = "Who", Label = "Staff member", Width = "minmax(200px,1.2fr)", Noun = "staff member",
			Tone = "name", Value = p => p.Name,
			Sub = p => (p.EmploymentStartDate is { } d ? $"Started {LeaveBalanceWords.Day(d)}" : "No start date recorded")
				+ (p.IsSalary ? " · salaried" : "") },
		Leave(LeaveBalanceType.AL4W, "annual"),
		Leave(LeaveBalanceType.SICK, "sick"),
		Leave(LeaveBalanceType.ALTHOL, "alternative"),
		new() { Key = "why", Label = "Why", Width = "minmax(280px,1.8fr)", Noun = "reason",
			Value = p => _data is null ? "" : LeaveRecalcWords.Why(_data.Rows.Where(r => r.UserId == p.UserId)) },
	};

	Microsoft.AspNetCore.Components.RenderFragment? FailureContent
		=> _failure is null ? null : (RenderFragment)(builder =>
		{
			// The retry button calls LoadAsync, which clears _failure and reloads.
			builder.OpenComponent<DsStateInlineError>(0);
			builder.AddAttribute(1, "Title", "The recalculation did not load");
			builder.AddAttribute(2, "Message", _failure);
			builder.AddAttribute(3, "ChildContent", (RenderFragment)(retry =>
			{
				retry.OpenElement(0, "button");
				retry.AddAttribute(1, "class", "pctl");
				retry.AddAttribute(2, "type", "button");
				retry.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
				retry.AddContent(4, "Try again");
				retry.CloseElement();
			}));
			builder.CloseComponent();
		});
}
