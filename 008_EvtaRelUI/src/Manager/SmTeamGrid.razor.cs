/*
 * Renders one of two grids for a manager dashboard, either the staff rows or the client rows,
 * chosen by the _people field. That field is read from GridViewStates when the component
 * initializes and written back whenever the segment switch changes it. Columns are rebuilt on
 * every parameter set from the three permission flags, so the optional count columns appear only
 * when the matching flag is true. The switch is placed in the grid's Actions slot, and a row click
 * is forwarded to the OnStaff or OnClient callback.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using static EvtaRel.UI.Manager.SmDashboardWords;

namespace EvtaRel.UI.Manager;

// The staff or the clients in the teams a manager leads, with what was written
// in the past 7 days. A switch above the grid picks which of the two is shown
// and remembers it. A row click is handed to the page through OnStaff or OnClient.

public class SmTeamGrid : ComponentBase
{
	/// <summary>
	/// Shared view state; the chosen grid is read from it once in OnInitialized and written to it
	/// in Show, both under PeopleKey.
	/// </summary>
	[Inject] private GridViewStates Views { get; set; } = null!;

	// Each row list starts empty, so the grids never read a null row collection.
	[Parameter, EditorRequired] public IReadOnlyList<StaffGridRow> StaffRows { get; set; } = Array.Empty<StaffGridRow>();
	[Parameter, EditorRequired] public IReadOnlyList<ClientGridRow> ClientRows { get; set; } = Array.Empty<ClientGridRow>();

	/// <summary>
	/// These three flags decide which optional columns BuildColumns adds, so changing one takes
	/// effect on the next parameter set.
	/// </summary>
	[Parameter] public bool ReadsJournals { get; set; }
	[Parameter] public bool ReadsNotes { get; set; }
	[Parameter] public bool Reviews { get; set; }

	[Parameter] public EventCallback<StaffGridRow> OnStaff { get; set; }
	[Parameter] public EventCallback<ClientGridRow> OnClient { get; set; }

	/// <summary>
	/// Picked by Reviews, so the note describes the waiting column and the review-queue row action
	/// only when that column is built.
	/// </summary>
	private string StaffNote => Reviews
		? "The staff in the teams you lead. Journals and notes count what each person wrote in the past 7 days. Waiting on your review is their journal entries in your queue. A row opens your review queue showing only that person's entries."
		: "The staff in the teams you lead, and what each person wrote in the past 7 days. A row opens what they wrote in the caseload feed.";
	private string ClientNote => "The clients in the teams you lead. Journals and notes count what was written about each client in the past 7 days. A row opens the caseload feed about that client.";

	/// <summary>
	/// Holds either Staff or Clients, and stays Staff until OnInitialized replaces it with the
	/// stored choice.
	/// </summary>
	private string _people = Staff;
	private List<GridColumn<StaffGridRow>> _staffColumns = new List<GridColumn<StaffGridRow>>();
	private List<GridColumn<ClientGridRow>> _clientColumns = new List<GridColumn<ClientGridRow>>();
	/// <summary>
	/// Each initial sort names a column Key ("last" and "asm"). BuildColumns adds both of those
	/// columns whatever the flags are, so the initial sort column always exists.
	/// </summary>
	private static readonly GridSort _staffSort = new("last", true);
	private static readonly GridSort _clientSort = new("asm", false);
	private const string PeopleKey = "dashboard.sm.people";
	private const string Staff = "staff";
	private const string Clients = "clients";

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Only the exact Clients string selects the client grid. Any other value falls through to
		// the staff grid.
		if (_people == Clients)
		{
			builder.OpenComponent<DsDataGrid<ClientGridRow>>(0);
			// Each grid has its own StateKey, so the two grids keep separate grid state.
			builder.AddComponentParameter(1, "StateKey", "manager.sm.clients");
			builder.AddComponentParameter(2, "Columns", (IReadOnlyList<GridColumn<ClientGridRow>>)_clientColumns);
			builder.AddComponentParameter(3, "Rows", ClientRows);
			builder.AddComponentParameter(4, "Title", "Your clients");
			builder.AddComponentParameter(5, "Searchable", false);
			builder.AddComponentParameter(6, "InitialSort", _clientSort);
			// Rows are keyed by Id, which lets the grid track rows across renders instead of by
			// position.
			builder.AddComponentParameter(7, "RowKey", new Func<ClientGridRow, object>(r => r.Id));
			// Passing this as the receiver makes the component re-render after the parent's
			// OnClient handler completes.
			builder.AddComponentParameter(8, "OnRowClick",
				EventCallback.Factory.Create<ClientGridRow>(this, r => OnClient.InvokeAsync(r)));
			builder.AddComponentParameter(9, "Note", ClientNote);
			builder.AddComponentParameter(10, "TotalNote", Clients);
			builder.AddComponentParameter(11, "EmptyTitle", "No clients in your teams");
			builder.AddComponentParameter(12, "EmptyNote", "Clients join the caseload through the teams you lead.");
			// The switch fragment fills the grid's Actions slot, so the toggle is drawn inside
			// whichever grid is showing.
			builder.AddAttribute(13, "Actions", (RenderFragment)(actions => actions.AddContent(14, Switch)));
			builder.CloseComponent();
			// Returning here means exactly one grid is rendered per pass.
			return;
		}

		// The staff branch uses sequence numbers 15 to 29, separate from the client branch's 0 to
		// 14, so each source position keeps its own number for Blazor's diff.
		builder.OpenComponent<DsDataGrid<StaffGridRow>>(15);
		builder.AddComponentParameter(16, "StateKey", "manager.sm.staff");
		builder.AddComponentParameter(17, "Columns", (IReadOnlyList<GridColumn<StaffGridRow>>)_staffColumns);
		builder.AddComponentParameter(18, "Rows", StaffRows);
		builder.AddComponentParameter(19, "Title", "Your staff");
		builder.AddComponentParameter(20, "Searchable", false);
		builder.AddComponentParameter(21, "InitialSort", _staffSort);
		builder.AddComponentParameter(22, "RowKey", new Func<StaffGridRow, object>(r => r.Id));
		builder.AddComponentParameter(23, "OnRowClick",
			EventCallback.Factory.Create<StaffGridRow>(this, r => OnStaff.InvokeAsync(r)));
		builder.AddComponentParameter(24, "Note", StaffNote);
		builder.AddComponentParameter(25, "TotalNote", Staff);
		builder.AddComponentParameter(26, "EmptyTitle", "No staff in your teams");
		builder.AddComponentParameter(27, "EmptyNote", "Staff join the caseload through the teams you lead.");
		builder.AddAttribute(28, "Actions", (RenderFragment)(actions => actions.AddContent(29, Switch)));
		builder.CloseComponent();
	}

	protected override void OnInitialized()
	{
		// A stored value other than Clients, including none at all, opens the staff grid.
		_people = Views.Reading(PeopleKey) == Clients ? Clients : Staff;
	}

	protected override void OnParametersSet()
	{
		// The columns are rebuilt as fresh lists here rather than once, so a change to
		// ReadsJournals, ReadsNotes or Reviews reshapes the grids.
		BuildColumns();
	}

	private void Show(string people)
	{
		// The in-memory choice changes first, and then it is persisted for the next time the
		// component initializes.
		_people = people;
		Views.SetReading(PeopleKey, people);
	}

	private RenderFragment Switch => builder =>
	{
		builder.OpenComponent<DsSegment>(30);
		builder.AddComponentParameter(31, "Small", true);
		builder.AddComponentParameter(32, "Options", PeopleOptions);
		builder.AddComponentParameter(33, "Value", _people);
		// Created with this as the receiver, so selecting a segment re-renders this component and
		// the other grid appears.
		builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Show(v)));
		builder.AddComponentParameter(35, "AriaLabel", "People");
		builder.CloseComponent();
	};

	/// <summary>
	/// Rebuilt on each access from the current row lists. For example, 12 staff rows and 3 client
	/// rows label the options with 12 and 3.
	/// </summary>
	private IReadOnlyList<DsSegment.Option> PeopleOptions => new[]
	{
		new DsSegment.Option(Staff, "Staff", StaffRows.Count),
		new DsSegment.Option(Clients, "Clients", ClientRows.Count),
	};

	// A count of what someone wrote in the week, or a word where there is none.
	private static RenderFragment Count(int n) => n == 0
		? (RenderFragment)(builder =>
		{
			builder.OpenElement(36, "span");
			builder.AddAttribute(37, "class", "gm-none");
			builder.AddContent(38, "None");
			builder.CloseElement();
		})
		: builder =>
		{
			builder.OpenElement(39, "span");
			builder.AddAttribute(40, "class", "gm-num");
			builder.AddContent(41, n.ToString("N0"));
			builder.CloseElement();
		};

	/// <summary>
	/// Draws a two-line stack. The first line is the word, with the lowercased name of State in
	/// data-s so styles can key on it. The second line is Sub, drawn only when it is non-empty.
	/// </summary>
	private static RenderFragment Cell(GridCell c) => builder =>
	{
		builder.OpenElement(42, "span");
		builder.AddAttribute(43, "class", "gm-stack");
		builder.OpenElement(44, "span");
		builder.AddAttribute(45, "class", "sm-st");
		builder.AddAttribute(46, "data-s", c.State.ToString().ToLowerInvariant());
		builder.AddContent(47, c.Word);
		builder.CloseElement();
		if (!string.IsNullOrEmpty(c.Sub))
		{
			builder.OpenElement(48, "span");
			builder.AddAttribute(49, "class", "gm-stack-sub");
			builder.AddContent(50, c.Sub);
			builder.CloseElement();
		}
		builder.CloseElement();
	};

	private void BuildColumns()
	{
		// The order of the Add calls is the on-screen column order: name and team, then whichever
		// of journals, notes and waiting are allowed, then last wrote, then the record id.
		_staffColumns = new List<GridColumn<StaffGridRow>>
		{
			new()
			{
				Key = "name", Label = "Staff member", Width = "minmax(160px,1.4fr)",
				Value = r => r.Name, Sub = r => r.Position,
				FilterKind = GridFilterKind.Picker, Noun = "staff member",
			},
			new()
			{
				Key = "team", Label = "Team", Width = "minmax(96px,0.7fr)",
				Value = r => r.Team, FilterKind = GridFilterKind.List, Groupable = true,
				Noun = "team",
			},
		};

		if (ReadsJournals)
		{
			_staffColumns.Add(new GridColumn<StaffGridRow>
			{
				Key = "j7", Label = "Journals · 7 days", Width = "minmax(100px,0.7fr)",
				Align = "end", Groupable = false,
				Value = r => r.Journals.ToString(), SortValue = r => r.Journals,
				Noun = "journal count", SortLabels = ("fewest first", "most first"),
				Render = r => Count(r.Journals),
			});
		}
		if (ReadsNotes)
		{
			_staffColumns.Add(new GridColumn<StaffGridRow>
			{
				Key = "n7", Label = "Notes · 7 days", Width = "minmax(92px,0.7fr)",
				Align = "end", Groupable = false,
				Value = r => r.Notes.ToString(), SortValue = r => r.Notes,
				Noun = "note count", SortLabels = ("fewest first", "most first"),
				Render = r => Count(r.Notes),
			});
		}
		if (Reviews)
		{
			_staffColumns.Add(new GridColumn<StaffGridRow>
			{
				Key = "pending", Label = "Waiting on your review", Width = "minmax(140px,0.9fr)",
				Align = "end", Groupable = false,
				Value = r => r.Waiting.ToString(), SortValue = r => r.Waiting,
				Noun = "waiting count", SortLabels = ("fewest first", "most first"),
				Render = r => r.Waiting == 0
					? (RenderFragment)(builder =>
					{
						builder.OpenElement(51, "span");
						builder.AddAttribute(52, "class", "gm-none");
						builder.AddContent(53, "Nothing");
						builder.CloseElement();
					})
					: builder =>
					{
						builder.OpenElement(54, "span");
						builder.AddAttribute(55, "class", "gm-num");
						builder.AddContent(56, r.Waiting.ToString("N0"));
						builder.CloseElement();
					},
			});
		}
		_staffColumns.Add(new GridColumn<StaffGridRow>
		{
			Key = "last", Label = "Last wrote", Width = "minmax(150px,0.9fr)",
			Groupable = false,
			Value = r => r.LastWord, SortValue = r => r.DaysSince,
			Noun = "last written", SortLabels = ("most recent first", "longest ago first"),
			Render = r => builder =>
			{
				builder.OpenElement(57, "span");
				builder.AddAttribute(58, "class", "sm-st");
				// A quiet staff member is marked "soon" and anyone else "ok", which gives the cell
				// a different data-s state for styling.
				builder.AddAttribute(59, "data-s", r.Quiet ? "soon" : "ok");
				builder.AddContent(60, r.LastWord);
				builder.CloseElement();
			},
		});
		// The record id column is appended last, after all the other staff columns.
		_staffColumns.Add(GridColumn<StaffGridRow>.RecordId(r => r.Id));

		_clientColumns = new List<GridColumn<ClientGridRow>>
		{
			new()
			{
				Key = "name", Label = "Client", Width = "minmax(170px,1.2fr)",
				Value = r => r.Name, Sub = r => r.Sub,
				FilterKind = GridFilterKind.Picker, Noun = "client",
			},
			new()
			{
				Key = "team", Label = "Team", Width = "minmax(96px,0.7fr)",
				Value = r => r.Team, FilterKind = GridFilterKind.List, Groupable = true,
				Noun = "team",
			},
		};
		if (ReadsJournals)
		{
			_clientColumns.Add(new GridColumn<ClientGridRow>
			{
				Key = "jn", Label = "Journals · 7 days", Width = "minmax(124px,0.7fr)",
				Align = "end", Groupable = false,
				Value = r => r.Journals.ToString(), SortValue = r => r.Journals,
				Noun = "journal count", SortLabels = ("fewest first", "most first"),
				Render = r => Count(r.Journals),
			});
		}
		if (ReadsNotes)
		{
			_clientColumns.Add(new GridColumn<ClientGridRow>
			{
				Key = "nn", Label = "Notes · 7 days", Width = "minmax(112px,0.7fr)",
				Align = "end", Groupable = false,
				Value = r => r.Notes.ToString(), SortValue = r => r.Notes,
				Noun = "note count", SortLabels = ("fewest first", "most first"),
				Render = r => Count(r.Notes),
			});
		}
		_clientColumns.Add(new GridColumn<ClientGridRow>
		{
			Key = "asm", Label = "Assessment", Width = "minmax(170px,1fr)",
			Groupable = false,
			Value = r => r.Assessment.Word, SortValue = r => r.Assessment.Sort,
			Noun = "assessment", SortLabels = ("most overdue first", "done first"),
			Render = r => Cell(r.Assessment),
		});
		// As in the staff grid, the record id column closes the client column list.
		_clientColumns.Add(GridColumn<ClientGridRow>.RecordId(r => r.Id));
	}
}
