/*
 * Shows one residential house: a head with back links, a house switcher and actions, a tab strip,
 * the open tab's body with its pane chips, a drawer for flows and records, and a short toast.
 * OnParametersSetAsync resets the per-house state when HouseId changes. It then calls LoadAsync,
 * which fetches the house, its briefing and medication board, and the open tab's data, and
 * ApplyLinkAsync, which turns the query string into a tab and pane. While Held is true only the
 * briefing reader shows, until the items are acknowledged and the house is opened. Tab and pane
 * changes go back into the address through Remember, and finished drawer flows trigger reloads
 * through DoneAsync.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Services;

using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Houses;
using Raldalio.Core.Medications;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Residential;

/// <summary>
/// The house file. The address carries the house's own id.
/// </summary>
[Route("/residential/{HouseId:int}")]
[Layout(typeof(AppLayout))]
public class HousePage : ComponentBase, IDisposable
{
	/// <summary>
	/// Route value. OnParametersSetAsync compares it with _loadedFor, and a different id clears
	/// every per-house field before loading again.
	/// </summary>
	[Parameter] public int HouseId { get; set; }

	/// <summary>The tab is in the address, kept up to date as it is opened: refresh, back, and a copied link all answer to the screen as it is.</summary>
	[SupplyParameterFromQuery(Name = "tab")] public string? TabQuery { get; set; }
	/// <summary>
	/// Pane named in the address. ApplyLinkAsync uses it only when the chosen tab offers that pane,
	/// and falls back to the tab's first pane otherwise.
	/// </summary>
	[SupplyParameterFromQuery(Name = "pane")] public string? PaneQuery { get; set; }
	[SupplyParameterFromQuery(Name = "in")] public string? InQuery { get; set; }

	/// <summary>
	/// Note id to open in the edit flow once notes load. It is honoured only for a changeable note
	/// that belongs to the house itself, and only once per id through _editApplied.
	/// </summary>
	[SupplyParameterFromQuery(Name = "edit")] public int? EditQuery { get; set; }
	/// <summary>
	/// Note id to open in the delete flow. It is checked only when EditQuery did not open a flow,
	/// and it shares _editApplied with it.
	/// </summary>
	[SupplyParameterFromQuery(Name = "delete")] public int? DeleteQuery { get; set; }

	[Inject] private IRaldalioApiClient Api { get; set; } = null!;
	[Inject] private AuthFlow Auth { get; set; } = null!;
	[Inject] private NavigationManager Nav { get; set; } = null!;
	/// <summary>
	/// Remember writes each tab and pane visit to this trail.
	/// </summary>
	[Inject] private SessionTrail Trail { get; set; } = null!;
	/// <summary>
	/// Handed to NavigationTracker.TabShown when the tab changes.
	/// </summary>
	[Inject] private IServiceProvider Provider { get; set; } = null!;
	/// <summary>
	/// When a tracker is cascaded, the page registers a reload callback with it once and reports
	/// each finished house fetch back to it.
	/// </summary>
	[CascadingParameter] public FreshnessTracker? Freshness { get; set; }

	/// <summary>
	/// Handle from the freshness registration. Its ??= assignment keeps the page to one
	/// registration, and Dispose releases it.
	/// </summary>
	private FreshnessSource? _freshnessSource;

	/// <summary>
	/// Null before the first load, after a failed first load, and when the house is not returned;
	/// _missing and _failure tell these cases apart.
	/// </summary>
	private HouseDto? _house;
	/// <summary>
	/// Rows for the switcher. The select and the "All sites" back button appear only when there is
	/// more than one row.
	/// </summary>
	private List<HouseRowDto> _houses = new();
	/// <summary>What the roster pane offers as buttons in the head. It resets with the tab.</summary>
	private HouseRosterPane.Acts _rosterActs = HouseRosterPane.Acts.None;
	/// <summary>
	/// Captured when the roster pane renders, so the head's roster buttons can call into it. It
	/// stays null until the roster tab has been shown.
	/// </summary>
	private HouseRosterPane? _rosterPane;
	/// <summary>
	/// True when the API returned no house for HouseId; the body then shows the "not one you can
	/// open" message.
	/// </summary>
	private bool _missing;
	/// <summary>
	/// Set only when a load throws while no house is held; the body shows it with a "Try again"
	/// button that reruns LoadAsync.
	/// </summary>
	private string? _failure;
	/// <summary>
	/// Status line for failures after the house has loaded and for acknowledge problems. Changing
	/// tab and opening the house clear it.
	/// </summary>
	private string? _action;
	private string? _toast;
	/// <summary>
	/// Default until ApplyLinkAsync picks a tab from the address.
	/// </summary>
	private string _tab = "overview";
	private string? _pane;
	/// <summary>
	/// Bumped on each house fetch and when a pane reports a reveal. It reaches the history tab as
	/// its Version parameter.
	/// </summary>
	private int _version;
	/// <summary>
	/// Null before loading and after a failed briefing fetch.
	/// </summary>
	private HouseBriefingDto? _briefing;
	/// <summary>
	/// Last answer the briefing gave to GateApplies. A failed fetch nulls _briefing but leaves this
	/// flag as it was.
	/// </summary>
	private bool _gateApplied;
	/// <summary>
	/// With a briefing in hand, its GateBlocks decides. Without one, the gate holds only if the
	/// last successful fetch said the gate applies. Example: GateApplies true, then a refresh
	/// fails, so _briefing is null and Gated stays true.
	/// </summary>
	private bool Gated => _briefing?.GateBlocks == true || (_briefing is null && _gateApplied);
	/// <summary>
	/// Also holds once the user has acknowledged an item here but not yet pressed open. The reader
	/// therefore stays up, with its all-read message, even after the gate lifts.
	/// </summary>
	private bool Held => Gated || (_readHere && !_opened);
	private bool _readHere;
	private bool _opened;

	/// <summary>
	/// Key of the drawer flow, such as "note.add". The setters clear _record when they set this,
	/// and the reverse, so the drawer shows one or the other.
	/// </summary>
	private string? _flow;
	/// <summary>
	/// Record shown in the read drawer, as a kind and an id; CtxFor resolves it against the loaded
	/// lists.
	/// </summary>
	private (string Kind, int Id)? _record;
	/// <summary>
	/// House id the current state was loaded for; null until the first parameter set.
	/// </summary>
	private int? _loadedFor;
	/// <summary>
	/// Signature "tab|pane|houseId" of the address last applied or written. ApplyLinkAsync skips
	/// its work when the address still matches it.
	/// </summary>
	private string? _linkApplied;
	private HouseNotesDto? _notes;
	private List<HouseIncidentDto>? _incidents;
	private HouseFundDto? _fund;
	private HousePropertyDto? _property;
	private HouseSafetyDto? _safety;
	/// <summary>
	/// Note the open note flow acts on; CtxFor looks it up among the house's own notes.
	/// </summary>
	private int? _flowNoteId;
	/// <summary>
	/// Last EditQuery or DeleteQuery id already opened, so a notes reload does not reopen the same
	/// flow.
	/// </summary>
	private int? _editApplied;
	/// <summary>
	/// Medication board; null when the viewer cannot see medications.
	/// </summary>
	private PlaceBoardDto? _board;
	/// <summary>
	/// Client, board line and round a medicine flow was opened at; CtxFor uses it only when no
	/// record is open.
	/// </summary>
	private (int Client, int Line, MedicationRound? Round)? _medLine;
	/// <summary>
	/// Timer of the toast on screen. A new toast cancels it, and so does Dispose.
	/// </summary>
	private CancellationTokenSource? _toastCts;

	/// <summary>
	/// Built by hand. Each sequence number is fixed to its spot in the source, so the diff can
	/// match frames; reusing a number inside a loop, as with 61 and 140, is the expected pattern.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "centre dhost rs");
		// The house head shows only once a house is loaded; before that, and when it is missing,
		// the generic Residential header at 228 stands in.
		if (_house is { } house)
		{
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "centre-head");
			// A house sharing its site goes back to that site. Otherwise a user with several
			// houses goes back to the house list. Example: SiteHouseCount 1 with three rows in
			// _houses gives "All sites".
			if (house.Site is { } onSite && house.SiteHouseCount > 1)
			{
				builder.OpenElement(4, "button");
				builder.AddAttribute(5, "type", "button");
				builder.AddAttribute(6, "class", "rs-ibtn");
				builder.AddAttribute(7, "title", "Back to " + onSite.Name);
				builder.AddAttribute(8, "aria-label", "Back to " + onSite.Name);
				builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Nav.NavigateTo(ResidentialCentre.SiteUrl(onSite.Id, true), forceLoad: false); }));
				builder.OpenComponent<DsStrokeIcon>(10);
				builder.AddComponentParameter(11, "Kind", "back");
				builder.AddComponentParameter(12, "Size", "14px");
				builder.CloseComponent();
				builder.CloseElement();
			}
			else if (_houses.Count > 1)
			{
				builder.OpenElement(13, "button");
				builder.AddAttribute(14, "type", "button");
				builder.AddAttribute(15, "class", "rs-ibtn");
				builder.AddAttribute(16, "title", "All sites");
				builder.AddAttribute(17, "aria-label", "All sites");
				builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Nav.NavigateTo("/residential?in=1", forceLoad: false); }));
				builder.OpenComponent<DsStrokeIcon>(19);
				builder.AddComponentParameter(20, "Kind", "back");
				builder.AddComponentParameter(21, "Size", "14px");
				builder.CloseComponent();
				builder.CloseElement();
			}
			builder.OpenElement(22, "span");
			builder.AddAttribute(23, "class", "rs-code");
			builder.AddAttribute(24, "aria-hidden", "true");
			// A house without a short code shows initials derived from its name.
			builder.AddContent(25, house.ShortCode ?? ResidentialCentreRules.Initials(house.Name));
			builder.CloseElement();
			builder.OpenElement(27, "span");
			builder.AddAttribute(28, "class", "centre-titles");
			builder.AddAttribute(29, "data-tour", "residential-house-head");
			builder.OpenElement(30, "span");
			builder.AddAttribute(31, "class", "centre-title-row");
			builder.OpenElement(32, "h1");
			builder.AddAttribute(33, "class", "centre-title");
			builder.AddContent(34, house.Name);
			builder.CloseElement();
			foreach (var badge in ResidentialCentreRules.HeaderBadges(house))
			{
				builder.OpenElement(35, "span");
				builder.AddAttribute(36, "class", "rs-bdg");
				builder.AddAttribute(37, "data-tone", badge.Tone);
				builder.AddMarkupContent(38, "<i></i>");
				builder.AddContent(39, badge.Word);
				builder.CloseElement();
			}
			if (house.Site is { } site)
			{
				builder.OpenComponent<DsButtonTextPrimary>(40);
				// A house alone on its site still links to the site page, with different wording.
				builder.AddComponentParameter(41, "Label", house.SiteHouseCount > 1 ? "On the site " + site.Name : "On a site of its own");
				builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create(this, () => { Nav.NavigateTo(ResidentialCentre.SiteUrl(site.Id, true), forceLoad: false); }));
				builder.CloseComponent();
			}
			builder.OpenComponent<DsRecordId>(43);
			builder.AddComponentParameter(44, "Kind", "House");
			builder.AddComponentParameter(45, "Id", (object)house.Id);
			builder.CloseComponent();
			builder.CloseElement();
			builder.OpenElement(47, "span");
			builder.AddAttribute(48, "class", "centre-meta");
			builder.AddContent(49, ResidentialCentreRules.HeaderMeta(house));
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(50, "<span class=\"centre-gap\"></span>");
			// While Held, the export menu, switcher and action buttons are left out, so nothing
			// can be started before the briefing is read.
			if (!Held)
			{
				builder.OpenElement(51, "span");
				builder.AddAttribute(52, "class", "centre-actions");
				builder.OpenComponent<DsExportMenu>(53);
				builder.CloseComponent();
				if (_houses.Count > 1)
				{
					builder.OpenElement(54, "label");
					builder.AddAttribute(55, "class", "rs-psel");
					builder.AddContent(56, "House");
					builder.OpenElement(57, "select");
					builder.AddAttribute(58, "aria-label", "House");
					// The select's value is the current house, so the picker opens on it;
					// PickHouse ignores choosing the same id again.
					builder.AddAttribute(59, "value", house.Id);
					builder.AddAttribute(60, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickHouse));
					foreach (var row in _houses)
					{
						builder.OpenElement(61, "option");
						builder.AddAttribute(62, "value", row.Id);
						builder.AddContent(63, (row.ShortCode is { } code ? code + " · " : "") + row.Name);
						builder.CloseElement();
					}
					builder.CloseElement();
					builder.CloseElement();
				}
				// Primary returns a label (Item1) and a flow key (Item2) for the tab and pane, or
				// null when there is no primary action.
				if (ResidentialCentreRules.Primary(house, _tab, _pane) is { } primary)
				{
					builder.OpenComponent<DsButtonPrimary>(64);
					builder.AddComponentParameter(65, "Size", "band");
					builder.AddComponentParameter(66, "Label", primary.Item1);
					builder.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create(this, () => { Open(primary.Item2); }));
					builder.CloseComponent();
				}
				// These buttons appear only after the roster pane has reported its acts through
				// OnActs. SetTab resets the acts to None.
				if (_tab == "roster")
				{
					if (_rosterActs.ResidentAppointment)
					{
						builder.OpenComponent<DsButtonControl>(68);
						builder.AddComponentParameter(69, "Label", "Resident appointment");
						builder.AddComponentParameter(70, "Size", "band");
						builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create(this, () => { _rosterPane?.NewResidentTime(); }));
						builder.CloseComponent();
					}
					if (_rosterActs.NewShift)
					{
						builder.OpenComponent<DsButtonPrimary>(72);
						builder.AddComponentParameter(73, "Size", "band");
						builder.AddComponentParameter(74, "Label", "New shift");
						builder.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create(this, () => { _rosterPane?.NewShift(); }));
						builder.CloseComponent();
					}
				}
				builder.CloseElement();
			}
			builder.CloseElement();
			// The tab strip is also hidden while Held.
			if (!Held)
			{
				builder.OpenElement(76, "div");
				builder.AddAttribute(77, "class", "centre-strip");
				builder.OpenComponent<DsTabBar>(78);
				builder.AddComponentParameter(79, "Label", house.Name + " tabs");
				// The board is passed so the tab list can reflect medication counts and warnings;
				// the other Tab fields are fixed here.
				builder.AddComponentParameter(80, "Tabs", ResidentialCentreRules.HouseTabs(house, _board)
					.Select(t => new DsTabBar.Tab(t.Key, t.Label, t.Count, t.Glyph, false, false, null, false, t.Warn))
					.ToList());
				builder.AddComponentParameter(81, "Value", _tab);
				builder.AddComponentParameter(82, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
				builder.AddComponentParameter(83, "Tour", "residential-house-tabs");
				builder.CloseComponent();
				builder.CloseElement();
			}
		}
		else
		{
			builder.OpenComponent<DsCentreHeader>(84);
			builder.AddComponentParameter(85, "Icon", "home");
			builder.AddComponentParameter(86, "Title", "Residential");
			builder.CloseComponent();
		}

		// The house name cascades under the name GridExportScope to the components in the body; it
		// is null until the house loads.
		builder.OpenComponent<CascadingValue<string>>(87);
		builder.AddComponentParameter(88, "Name", "GridExportScope");
		builder.AddComponentParameter(89, "Value", _house?.Name);
		builder.AddComponentParameter(90, "ChildContent", (RenderFragment)(body =>
		{
			body.OpenElement(91, "div");
			body.AddAttribute(92, "class", "centre-body");
			// Body states in order of precedence: missing, failed first load, loading, held by the
			// briefing, and finally the open house.
			if (_missing)
			{
				body.AddMarkupContent(93, "<div class=\"rs-none\" role=\"status\"><b>That house is not one you can open</b>\r\n                <span>It is not in your teams, or it has closed. <a href=\"/residential\">All houses</a></span></div>");
			}
			else if (_failure is { } failure)
			{
				body.OpenComponent<DsStateInlineError>(94);
				body.AddComponentParameter(95, "Title", "The house did not load");
				body.AddComponentParameter(96, "Message", failure);
				body.AddComponentParameter(97, "ChildContent", (RenderFragment)(retry =>
				{
					retry.OpenElement(98, "button");
					retry.AddAttribute(99, "class", "pctl");
					retry.AddAttribute(100, "type", "button");
					retry.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
					retry.AddContent(102, "Try again");
					retry.CloseElement();
				}));
				body.CloseComponent();
			}
			else if (_house is null)
			{
				body.OpenComponent<DsStateLoading>(103);
				body.AddComponentParameter(104, "Label", "Loading the house");
				body.CloseComponent();
			}
			else if (Held)
			{
				if (_action is { } action)
				{
					body.OpenElement(105, "div");
					body.AddAttribute(106, "class", "rs-action");
					body.AddAttribute(107, "role", "status");
					body.AddContent(108, action);
					body.CloseElement();
				}
				// Failed is true when the briefing fetch failed but the gate still holds from an
				// earlier answer, so the reader can offer a retry.
				body.OpenComponent<BriefingReader>(109);
				body.AddComponentParameter(110, "Held", true);
				body.AddComponentParameter(111, "Items", _briefing?.Items);
				body.AddComponentParameter(112, "Failed", _briefing is null);
				body.AddComponentParameter(113, "Title", "Read these before you open " + (_house.ShortCode ?? _house.Name));
				body.AddComponentParameter(114, "Sub", "Notes, hazards and incidents you have not read yet. The house opens once each one is acknowledged.");
				body.AddComponentParameter(115, "OpenLabel", "Open " + (_house.ShortCode ?? _house.Name));
				body.AddComponentParameter(116, "AllRead", "You have read everything waiting at " + _house.Name + ". Each one stays under Notes in the house.");
				// NotGivenNotes gets a one-element collection holding the board, which may be
				// null.
				body.AddComponentParameter(117, "Medicines", ResidentialCentreRules.NotGivenNotes([_board]));
				// Opening clears the read-here hold and reloads; acknowledging goes through
				// AcknowledgeHereAsync.
				body.AddComponentParameter(118, "OnOpen", EventCallback.Factory.Create(this, OpenHouseAsync));
				body.AddComponentParameter(119, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
				body.AddComponentParameter(120, "OnAcknowledge", EventCallback.Factory.Create<BriefingItemDto>(this, AcknowledgeHereAsync));
				body.CloseComponent();
			}
			else
			{
				// A closed house still renders every tab, under this banner.
				if (_house.Status == HouseStatus.Closed)
				{
					body.OpenElement(121, "div");
					body.AddAttribute(122, "class", "rs-hold");
					body.AddAttribute(123, "data-tone", "warn");
					body.AddContent(124, "This house is closed");
					body.AddContent(125, _house.CloseReason is { } reason ? ": " + reason : ".");
					body.AddContent(126, " It is read only.");
					body.CloseElement();
				}
				if (_action is { } action)
				{
					body.OpenElement(127, "div");
					body.AddAttribute(128, "class", "rs-action");
					body.AddAttribute(129, "role", "status");
					body.AddContent(130, action);
					body.CloseElement();
				}
				// The money tab puts the fund card above the pane chips as well as rendering its
				// pane below.
				if (_tab == "money")
				{
					body.OpenComponent<HouseFundCard>(131);
					body.AddComponentParameter(132, "House", _house);
					body.AddComponentParameter(133, "Fund", _fund);
					body.AddComponentParameter(134, "OnFlow", EventCallback.Factory.Create<string>(this, Open));
					// A reveal changes the Version the history tab receives.
					body.AddComponentParameter(135, "OnRevealed", EventCallback.Factory.Create(this, () => { _version++; }));
					body.CloseComponent();
				}
				// Read once per render; an empty list means the tab shows no chip bar.
				var cells = Cells;
				if (cells is { Count: > 0 })
				{
					body.OpenElement(136, "div");
					body.AddAttribute(137, "class", "rs-sbar");
					body.AddAttribute(138, "role", "tablist");
					body.AddAttribute(139, "aria-label", _tab + " panes");
					foreach (var cell in cells)
					{
						body.OpenElement(140, "button");
						body.AddAttribute(141, "type", "button");
						body.AddAttribute(142, "class", "rs-sc");
						body.AddAttribute(143, "role", "tab");
						body.AddAttribute(144, "aria-selected", cell.Pane == _pane ? "true" : "false");
						// A null attribute value is left out of the markup, so only the selected
						// chip carries data-on.
						body.AddAttribute(145, "data-on", cell.Pane == _pane ? "1" : null);
						// Each foreach pass has its own cell variable, so every chip's handler
						// keeps its own pane.
						body.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SetPane(cell.Pane); }));
						body.OpenElement(147, "b");
						body.AddContent(148, cell.Value);
						body.OpenElement(149, "i");
						body.AddContent(150, cell.Pane);
						body.CloseElement();
						body.CloseElement();
						body.OpenElement(151, "span");
						body.AddAttribute(152, "data-tone", cell.Tone);
						body.AddContent(153, cell.Fact);
						body.CloseElement();
						body.CloseElement();
					}
					body.CloseElement();
				}
				// A tab key that matches no case renders nothing below the chips.
				switch (_tab)
				{
					case "overview":
						body.OpenComponent<HouseOverview>(154);
						body.AddComponentParameter(155, "House", _house);
						body.AddComponentParameter(156, "Board", _board);
						body.AddComponentParameter(157, "OnGo", EventCallback.Factory.Create<(string, string?)>(this, Go));
						body.AddComponentParameter(158, "OnFlow", EventCallback.Factory.Create<string>(this, Open));
						body.AddComponentParameter(159, "OnOpen", EventCallback.Factory.Create<(string, int)>(this, OpenRecord));
						body.CloseComponent();
						break;
					case "residents":
						body.OpenComponent<HouseResidentsPane>(160);
						body.AddComponentParameter(161, "House", _house);
						body.AddComponentParameter(162, "Pane", _pane);
						body.AddComponentParameter(163, "OnOpen", EventCallback.Factory.Create<(string, int)>(this, OpenRecord));
						body.CloseComponent();
						break;
					case "notes":
						body.OpenComponent<HouseNotesPane>(164);
						body.AddComponentParameter(165, "House", _house);
						body.AddComponentParameter(166, "Pane", _pane);
						body.AddComponentParameter(167, "Notes", _notes);
						body.AddComponentParameter(168, "Incidents", _incidents);
						body.AddComponentParameter(169, "Briefing", _briefing);
						body.AddComponentParameter(170, "OnFlow", EventCallback.Factory.Create<(string, int?)>(this, OpenNoteFlow));
						body.CloseComponent();
						break;
					case "money":
						body.OpenComponent<HouseMoneyPane>(171);
						body.AddComponentParameter(172, "House", _house);
						body.AddComponentParameter(173, "Pane", _pane);
						body.AddComponentParameter(174, "Fund", _fund);
						body.AddComponentParameter(175, "OnOpen", EventCallback.Factory.Create<(string, int)>(this, OpenRecord));
						body.CloseComponent();
						break;
					case "meds":
						body.OpenComponent<HouseMedsPane>(176);
						body.AddComponentParameter(177, "House", _house);
						body.AddComponentParameter(178, "Board", _board);
						body.AddComponentParameter(179, "OnFlow", EventCallback.Factory.Create<(string, int, int, MedicationRound?)>(this, OpenMedFlow));
						// The meds pane's refresh reloads only the board, then renders.
						body.AddComponentParameter(180, "OnRefresh", EventCallback.Factory.Create(this, () => LoadThenRenderAsync(LoadBoardAsync)));
						body.CloseComponent();
						break;
					case "property":
						body.OpenComponent<HousePropertyPane>(181);
						body.AddComponentParameter(182, "House", _house);
						body.AddComponentParameter(183, "Pane", _pane);
						body.AddComponentParameter(184, "Property", _property);
						body.AddComponentParameter(185, "OnOpen", EventCallback.Factory.Create<(string, int)>(this, OpenRecord));
						body.CloseComponent();
						break;
					case "safety":
						body.OpenComponent<HouseSafetyPane>(186);
						body.AddComponentParameter(187, "House", _house);
						body.AddComponentParameter(188, "Pane", _pane);
						body.AddComponentParameter(189, "Safety", _safety);
						body.AddComponentParameter(190, "OnOpen", EventCallback.Factory.Create<(string, int)>(this, OpenRecord));
						body.AddComponentParameter(191, "OnFlow", EventCallback.Factory.Create<string>(this, Open));
						body.AddComponentParameter(192, "OnRevealed", EventCallback.Factory.Create(this, () => { _version++; }));
						body.CloseComponent();
						break;
					case "staff":
						body.OpenComponent<HouseStaffPane>(193);
						body.AddComponentParameter(194, "House", _house);
						body.AddComponentParameter(195, "OnOpen", EventCallback.Factory.Create<(string, int)>(this, OpenRecord));
						body.CloseComponent();
						break;
					case "history":
						body.OpenComponent<HouseHistoryPane>(196);
						// History receives ids and values rather than the house, plus _version.
						body.AddComponentParameter(197, "HouseId", _house.Id);
						body.AddComponentParameter(198, "Today", _house.Today);
						body.AddComponentParameter(199, "Version", _version);
						body.CloseComponent();
						break;
					case "roster":
						body.OpenComponent<HouseRosterPane>(200);
						body.AddComponentParameter(201, "House", _house);
						// An EventCallback created on this component re-renders the page after it
						// runs, so the head's roster buttons update as the pane reports its acts.
						body.AddComponentParameter(202, "OnActs", EventCallback.Factory.Create<HouseRosterPane.Acts>(this, acts => { _rosterActs = acts; }));
						// Keying on the house id makes moving to another house create a fresh
						// roster pane rather than reuse the old one.
						body.SetKey(_house.Id);
						body.AddComponentReferenceCapture(203, value => _rosterPane = (HouseRosterPane)value);
						body.CloseComponent();
						break;
				}
			}
			body.CloseElement();
		}));
		builder.CloseComponent();

		// The drawer opens for either a flow or a record, and only while a house is loaded.
		if (_house is { } drawer && (_flow is not null || _record is not null))
		{
			builder.OpenComponent<HouseDrawer>(204);
			builder.AddComponentParameter(205, "Flow", _flow);
			builder.AddComponentParameter(206, "RecordKind", _record?.Kind);
			builder.AddComponentParameter(207, "Ctx", CtxFor(drawer));
			builder.AddComponentParameter(208, "OnClose", EventCallback.Factory.Create(this, CloseDrawer));
			builder.AddComponentParameter(209, "OnDone", EventCallback.Factory.Create<(string, int?)>(this, DoneAsync));
			// A change inside the drawer reruns LoadAsync. Because a house is already loaded, a
			// failure lands in _action and does not replace the screen under the drawer.
			builder.AddComponentParameter(210, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
			builder.AddComponentParameter(211, "OnRecordMayHaveLanded", EventCallback.Factory.Create(this, RecordMayHaveLandedAsync));
			builder.CloseComponent();
		}
		// Shown until ToastAsync clears it or a newer toast replaces it.
		if (_toast is { } toast)
		{
			builder.OpenElement(212, "div");
			builder.AddAttribute(213, "class", "rs-toast");
			builder.AddAttribute(214, "role", "status");
			builder.AddAttribute(215, "aria-live", "polite");
			builder.AddMarkupContent(216, "<i></i>");
			builder.AddContent(217, toast);
			builder.CloseElement();
		}
		builder.CloseElement();
	}

	/// <summary>
	/// Sends the receipt and shows any problem it reports. It then sets _readHere, so the reader
	/// stays up, and reloads only the briefing rather than the whole house.
	/// </summary>
	private async Task AcknowledgeHereAsync(BriefingItemDto item)
	{
		var receipt = await Api.AcknowledgeBriefingItemAsync(HouseId, new BriefingReceiptRequest { Kind = item.Kind, ItemId = item.ItemId });
		if (receipt.Problem is { } problem) _action = problem;
		_readHere = true;
		await LoadBriefingAsync();
	}

	/// <summary>
	/// Setting _opened lifts the read-here hold. The full reload then fetches the tab data that
	/// LoadAsync skipped while Held.
	/// </summary>
	private async Task OpenHouseAsync()
	{
		_opened = true;
		_action = null;
		await LoadAsync();
	}

	/// <summary>The chip buttons the open tab offers.</summary>
	private IReadOnlyList<ResidentialCentreRules.PaneCell> Cells => _house is null ? Array.Empty<ResidentialCentreRules.PaneCell>() : _tab switch
	{
		"notes" => ResidentialCentreRules.NotesBar(_notes, _incidents, _briefing),
		"property" => ResidentialCentreRules.PropertyBar(_property),
		"safety" => ResidentialCentreRules.SafetyBar(_safety, _house),
		_ => ResidentialCentreRules.Bar(_house, _tab),
	};

	/// <summary>
	/// Cancelling the toast timer stops a pending ToastAsync from clearing the toast and rendering
	/// after disposal.
	/// </summary>
	public void Dispose()
	{
		_freshnessSource?.Dispose();
		_toastCts?.Cancel();
	}

	/// <summary>
	/// Runs on every parameter set, including query-only changes such as a new tab in the address;
	/// only a HouseId change reloads the house.
	/// </summary>
	protected override async Task OnParametersSetAsync()
	{
		// Without a signed-in account the page sends the user to the root and loads nothing.
		if (Auth.UserAccountId is null) { Nav.NavigateTo("/", forceLoad: false); return; }
		// Registered on the first call rather than from `OnInitialized`.
		_freshnessSource ??= Freshness?.Register(async () => { await LoadAsync(); await InvokeAsync(StateHasChanged); });
		// Example: the switcher moves from house 4 to house 7, _loadedFor 4 differs from 7, and
		// every per-house cache is dropped before loading.
		if (_loadedFor != HouseId)
		{
			_loadedFor = HouseId;
			// The gate state is reset too, so the new house's briefing decides afresh instead of
			// inheriting the old house's hold.
			_house = null; _briefing = null; _gateApplied = false; _readHere = false; _opened = false;
			_flow = null; _record = null;
			_notes = null; _incidents = null; _fund = null; _property = null; _safety = null;
			await LoadAsync();
			// Not awaited; LoadHousesAsync renders on its own when the list arrives.
			_ = LoadHousesAsync();
		}
		// Runs on every parameter set; the signature check inside decides whether anything
		// changes.
		await ApplyLinkAsync();
	}

	/// <summary>Opens the tab and pane the address names.</summary>
	/// <remarks>It runs again each time the parameters are set, because it compares the address with what it last opened rather than reading a flag that once said "done".</remarks>
	private async Task ApplyLinkAsync()
	{
		// Example: tab "notes", pane "Incidents", house 7 gives "notes|Incidents|7".
		var signature = $"{TabQuery}|{PaneQuery}|{HouseId}";
		// Nothing applies before the house loads; LoadAsync calls back in once it has.
		if (_house is not { } house || signature == _linkApplied) return;

		_linkApplied = signature;
		// PickTab makes the final choice, given the house and the raw tab value.
		_tab = ResidentialCentreRules.PickTab(house, TabQuery);
		var cells = ResidentialCentreRules.Panes(_tab, house);
		// Example: panes ["Open", "Closed"]. Pane "Closed" keeps "Closed", a missing pane is
		// compared as "" and lands on "Open", and a tab with no panes has a null pane.
		_pane = cells.Count == 0 ? null : cells.Contains(PaneQuery ?? "") ? PaneQuery : cells[0];
		// Tab data already cached is not fetched again here, unlike SetTab, which reloads money,
		// property and safety every time.
		if (_tab == "notes" && _notes is null) await LoadNotesAsync();
		if (_tab == "money" && _fund is null) await LoadFundAsync();
		if (_tab == "property" && _property is null) await LoadPropertyAsync();
		if (_tab == "safety" && _safety is null) await LoadSafetyAsync();
		// Writes the chosen tab and pane back, so an unknown or partial address becomes the full
		// one.
		Remember();
	}

	/// <summary>Puts the tab and pane in the address, and records the visit in the session trail.</summary>
	private void Remember()
	{
		// Does nothing while the house is missing or held, so the briefing screen never writes a
		// tab into the address or the trail.
		if (_house is not { } house || _missing || Held) return;

		// `forceLoad` is `false`: a tab inside the same house is the same screen put somewhere else, not a new page.
		var relative = ResidentialCentre.HouseUrl(house.Id, _tab, _pane, true);
		// Set before navigating, so the parameter set that this navigation causes finds a matching
		// signature and does not reapply.
		_linkApplied = $"{_tab}|{_pane}|{house.Id}";
		// The comparison avoids a redundant navigation. replace: true swaps the history entry, so
		// switching tabs does not pile up back-button steps.
		if ("/" + Nav.ToBaseRelativePath(Nav.Uri) != relative) Nav.NavigateTo(relative, forceLoad: false, replace: true);

		// The tab label for the trail, falling back to "Overview" when the key is not among the
		// tabs.
		var tabLabel = ResidentialCentreRules.HouseTabs(house, null).FirstOrDefault(t => t.Key == _tab)?.Label ?? "Overview";
		Trail.Record(new TrailEntry(
			"residential/house/" + house.Id,
			house.Name, TrailKind.Page, "Residential",
			_pane is { } pane ? $"{tabLabel} · {pane}" : tabLabel,
			null,
			DateTimeOffset.Now,
			relative));
	}

	/// <summary>
	/// The whole-house load. It fetches the house, then the briefing and board, then, unless Held,
	/// the open tab's data, and finally applies the address.
	/// </summary>
	private async Task LoadAsync()
	{
		// Cleared first, so a retry that succeeds removes the error state.
		_failure = null;
		try
		{
			// Nullable on the way back, and checked.
			var house = await Api.GetHouseAsync(HouseId);
			// A null house means missing, not failure; the body shows the not-openable message.
			_missing = house is null; _house = house;
			// Every house fetch counts as a new version for the history tab.
			_version++;
			_freshnessSource?.Loaded();
			if (house is not null)
			{
				// The briefing comes before the Held check because Held depends on it.
				await LoadBriefingAsync();
				await LoadBoardAsync();
				// Held stops here, before the tab data and this method's own ApplyLinkAsync.
				if (Held) return;
				if (_tab == "notes") await LoadNotesAsync();
				if (_tab == "money") await LoadFundAsync();
				if (_tab == "property") await LoadPropertyAsync();
				if (_tab == "safety") await LoadSafetyAsync();
			}
			// Also reached when the house is missing; ApplyLinkAsync then returns at once because
			// _house is null.
			await ApplyLinkAsync();
		}
		catch (Exception ex) when (_house is null) { _failure = ex.ToUserMessage(); } // the screen says why it is empty
		catch (Exception ex) { _action = ex.ToUserMessage(); }                        // a failed refresh must not unmount an open drawer
	}

	/// <summary>
	/// A failure nulls the briefing without touching _gateApplied, so Gated falls back to the
	/// previous answer and the reader shows its failed state.
	/// </summary>
	private async Task LoadBriefingAsync()
	{
		try
		{
			_briefing = await Api.GetHouseBriefingAsync(HouseId);
			_gateApplied = _briefing?.GateApplies == true;
		}
		catch (Exception) { _briefing = null; }
	}

	/// <summary>
	/// The tab loaders share one shape: a failure goes to _action and leaves the previous value in
	/// place.
	/// </summary>
	private async Task LoadFundAsync()
	{
		try { _fund = await Api.GetHouseFundAsync(HouseId); }
		catch (Exception ex) { _action = ex.ToUserMessage(); }
	}

	private async Task LoadPropertyAsync()
	{
		try { _property = await Api.GetHousePropertyAsync(HouseId); }
		catch (Exception ex) { _action = ex.ToUserMessage(); }
	}

	private async Task LoadSafetyAsync()
	{
		try { _safety = await Api.GetHouseSafetyAsync(HouseId); }
		catch (Exception ex) { _action = ex.ToUserMessage(); }
	}

	/// <summary>
	/// Both requests start before either is awaited, so notes and incidents are fetched together.
	/// </summary>
	private async Task LoadNotesAsync()
	{
		try
		{
			var notes = Api.GetHouseNotesAsync(HouseId);
			var incidents = Api.GetHouseIncidentsAsync(HouseId);

			_notes = await notes;
			_incidents = await incidents;

			// Only a note of the house's own (never a site's note) that the caller can change is opened.
			if (EditQuery is { } edit && _editApplied != edit
				&& _notes is not null && _notes.Notes.Any(n => n.Id == edit && !n.SiteId.HasValue && n.CanChange))
			{
				// Recorded before opening, so a later notes reload with the same EditQuery does
				// not open the flow again.
				_editApplied = edit;
				OpenNoteFlow(("note.edit", edit));
			}
			else if (DeleteQuery is { } delete && _editApplied != delete
				&& _notes is not null && _notes.Notes.Any(n => n.Id == delete && !n.SiteId.HasValue && n.CanChange))
			{
				// Delete uses the same guard and record as edit, so one id opens one flow at most.
				_editApplied = delete;
				OpenNoteFlow(("note.delete", delete));
			}
		}
		catch (Exception ex) { _action = ex.ToUserMessage(); }
	}

	/// <summary>Refreshes the read after a flow that could have written — the board, and the notes a drawer adds to it, may have changed.</summary>
	private async Task RecordMayHaveLandedAsync()
	{
		// After a write the board is always reloaded; notes are reloaded only for the add-note
		// flow.
		await LoadBoardAsync();
		if (_flow == "note.add") await LoadNotesAsync();
	}

	/// <summary>
	/// Board access needs Viewer.CanSeeMedications. Without it the board is cleared and no request
	/// is made, and the request that is made uses the house's PlaceId.
	/// </summary>
	private async Task LoadBoardAsync()
	{
		if (_house is not { Viewer.CanSeeMedications: true } house)
		{
			_board = null;
			return;
		}

		try { _board = await Api.GetPlaceBoardAsync(house.PlaceId, null); }
		catch (Exception ex) { _action = ex.ToUserMessage(); }
	}

	/// <summary>Runs a load then asks for a render.</summary>
	private async Task LoadThenRenderAsync(Func<Task> load)
	{
		await load();
		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// Clears any open record, so the drawer shows this flow for the given note.
	/// </summary>
	private void OpenNoteFlow((string Flow, int? NoteId) f)
	{
		_record = null; _flowNoteId = f.NoteId; _flow = f.Flow;
	}

	/// <summary>
	/// A failure leaves the list as it was; with one row or fewer the switcher just does not
	/// appear.
	/// </summary>
	private async Task LoadHousesAsync()
	{
		try { _houses = (await Api.GetHousesCentreAsync()).Houses; await InvokeAsync(StateHasChanged); } catch (Exception) { }
	}

	/// <summary>The switcher moves between houses, keeping the tab.</summary>
	private void PickHouse(ChangeEventArgs e)
	{
		if (!int.TryParse(e.Value?.ToString(), out var id) || id == HouseId) return;
		Nav.NavigateTo(ResidentialCentre.HouseUrl(id, _tab, null, true), forceLoad: false);
	}

	/// <summary>
	/// TabShown is called before _tab changes, so it receives both the old and the new key.
	/// </summary>
	private void SetTab(string key)
	{
		NavigationTracker.TabShown(Provider, $"/residential/{HouseId}", _tab, key);
		_tab = key;
		_rosterActs = HouseRosterPane.Acts.None;
		// Notes load only when not yet cached. Money, property, safety and meds are fetched again
		// on every visit to their tab.
		if (key == "notes" && _notes is null) _ = LoadNotesThenRenderAsync();
		if (key == "money") _ = LoadFundThenRenderAsync();
		if (key == "property") _ = LoadThenRenderAsync(LoadPropertyAsync);
		if (key == "safety") _ = LoadThenRenderAsync(LoadSafetyAsync);
		if (key == "meds") _ = LoadThenRenderAsync(LoadBoardAsync);
		// The pane lands on its first entry.
		var cells = ResidentialCentreRules.Panes(key, _house);
		_pane = cells.Count == 0 ? null : cells[0];
		_action = null;
		Remember(); // a tab is a place the manager has been, not a click
	}

	private async Task LoadNotesThenRenderAsync() { await LoadNotesAsync(); await InvokeAsync(StateHasChanged); }
	private async Task LoadFundThenRenderAsync() { await LoadFundAsync(); await InvokeAsync(StateHasChanged); }

	/// <summary>Which pane the book is open at. Choosing one reloads nothing.</summary>
	private void SetPane(string pane)
	{
		_pane = pane;
		Remember();
	}

	/// <summary>
	/// Used by the overview to jump to a tab and optionally a pane; each step records itself
	/// through Remember.
	/// </summary>
	private void Go((string Key, string? Pane) to)
	{
		SetTab(to.Key);
		if (to.Pane is { } pane) SetPane(pane);
	}

	/// <summary>
	/// A flow with no note or medicine context; clearing _medLine keeps CtxFor from treating it as
	/// a medicine flow.
	/// </summary>
	private void Open(string flow) { _record = null; _flowNoteId = null; _medLine = null; _flow = flow; }

	/// <summary>Opens a medicine's flow at the line and the round it was opened at.</summary>
	private void OpenMedFlow((string Flow, int Client, int Line, MedicationRound? Round) f)
	{
		// Sets the medicine context that CtxFor uses to find the board resident and line.
		_record = null; _flowNoteId = null; _medLine = (f.Client, f.Line, f.Round); _flow = f.Flow;
	}
	/// <summary>Opens a record's read drawer. A resident's drawer needs the property, so it is loaded here when the caller may see it.</summary>
	private void OpenRecord((string Kind, int Id) r)
	{
		// Clears any flow, so the drawer shows the record.
		_flow = null; _record = r;
		// The property loads only if the viewer may see it and it is not already cached; the
		// drawer renders again when it arrives.
		if (r.Kind == "resident" && (_house?.Viewer.CanSeeProperty ?? false) && _property is null) _ = LoadThenRenderAsync(LoadPropertyAsync);
	}
	/// <summary>
	/// Clears all drawer state, which removes the drawer on the next render.
	/// </summary>
	private void CloseDrawer() { _flow = null; _record = null; _medLine = null; }

	/// <summary>The flow's working set — the house and whichever owned row a write acts on.</summary>
	private HouseFlows.Ctx CtxFor(HouseDto h)
	{
		// A medicine flow without a record finds its resident by client id and its line by id on
		// the current board; either lookup may come back null.
		if (_record is null && _medLine is { } m)
		{
			var onBoard = _board?.Residents.FirstOrDefault(x => x.ClientId == m.Client);
			var boardLine = onBoard?.Lines.FirstOrDefault(x => x.Id == m.Line);
			return Make(h, board: _board, boardResident: onBoard, line: boardLine, round: m.Round);
		}

		// A flow without a record receives the house-level data. The note is looked up only among
		// the house's own notes, never a site's.
		if (_record is not { } r)
		{
			var flowNote = _flowNoteId is { } id ? _notes?.Notes.FirstOrDefault(n => n.Id == id && !n.SiteId.HasValue) : null;
			return Make(h, notes: _notes, note: flowNote, briefing: _briefing, fund: _fund, property: _property, safety: _safety);
		}

		// Each record kind picks its row out of the data already loaded. Example: ("asset", 12)
		// takes the asset with Id 12 from _property. A row absent from the list, or a list not
		// loaded yet, gives null, and an unknown kind gets the house alone.
		return r.Kind switch
		{
			"asset" => Make(h, property: _property, item: _property?.Assets.FirstOrDefault(x => x.Id == r.Id)),
			"belonging" => Make(h, property: _property, item: _property?.Belongings.FirstOrDefault(x => x.Id == r.Id), belonging: true),
			"task" => Make(h, property: _property, task: _property?.Tasks.FirstOrDefault(x => x.Id == r.Id)),
			"utility" => Make(h, property: _property, utility: _property?.Utilities.FirstOrDefault(x => x.Id == r.Id)),
			"trade" => Make(h, property: _property, trade: _property?.Trades.FirstOrDefault(x => x.Id == r.Id)),
			"damage" => Make(h, property: _property, damage: _property?.Damage.FirstOrDefault(x => x.Id == r.Id)),
			"hazard" => Make(h, safety: _safety, hazard: _safety?.Hazards.FirstOrDefault(x => x.Id == r.Id)),
			"plan" => Make(h, safety: _safety),
			"firelog" => Make(h, safety: _safety, fireLog: _safety?.FireLogs.FirstOrDefault(x => x.Id == r.Id)),
			"resident" => Make(h, resident: h.Residents.FirstOrDefault(x => x.PlacementId == r.Id), property: _property),
			"former" => Make(h, former: h.Former.FirstOrDefault(x => x.PlacementId == r.Id)),
			"room" => Make(h, room: h.Rooms.FirstOrDefault(x => x.Id == r.Id)),
			"absence" => Make(h, absence: h.Absences.FirstOrDefault(x => x.Id == r.Id)),
			"stint" => Make(h, stint: h.Staff.FirstOrDefault(x => x.Id == r.Id)),
			"entry" => Make(h, fund: _fund, entry: _fund?.Entries.FirstOrDefault(x => x.Id == r.Id)),
			_ => Make(h),
		};

		// Lets each branch name only the parts it supplies; the positions of Ctx that this page
		// never fills get null.
		static HouseFlows.Ctx Make(
			HouseDto house,
			ResidentRowDto? resident = null,
			FormerResidentDto? former = null,
			RoomRowDto? room = null,
			AbsenceRowDto? absence = null,
			StintRowDto? stint = null,
			HouseNotesDto? notes = null,
			HouseNoteDto? note = null,
			HouseBriefingDto? briefing = null,
			HouseFundDto? fund = null,
			FundEntryDto? entry = null,
			HousePropertyDto? property = null,
			HouseSafetyDto? safety = null,
			HouseItemDto? item = null,
			bool belonging = false,
			MaintenanceTaskDto? task = null,
			HouseUtilityDto? utility = null,
			HouseTradeDto? trade = null,
			HazardDto? hazard = null,
			FireLogDto? fireLog = null,
			DamageReportDto? damage = null,
			PlaceBoardDto? board = null,
			BoardResidentDto? boardResident = null,
			BoardLineDto? line = null,
			MedicationRound? round = null)
			=> new(house, resident, former, room, absence, stint, notes, note, briefing, fund, entry, null,
				property, safety, item, belonging, task, utility, trade, hazard, null, fireLog, damage,
				board, boardResident, line, round, null, null, null, null, null);
	}

	/// <summary>
	/// Runs when a drawer flow finishes. An incident report that created a form leaves for that
	/// form instead of reloading.
	/// </summary>
	private async Task DoneAsync((string Toast, int? CreatedForm) result)
	{
		if (_flow == "inc.report" && result.CreatedForm is { } formId)
		{
			CloseDrawer();
			Nav.NavigateTo($"/forms?form={formId}");
			return;
		}

		// Read before CloseDrawer clears _flow.
		var noteFlow = _flow is "note.add" or "note.edit" or "note.delete";
		CloseDrawer();
		// Reloads the whole house, since the flow may have changed anything on it.
		await LoadAsync();
		// A house no longer returned after the flow sends the user back to the house list.
		if (_missing) { Nav.NavigateTo("/residential?in=1"); return; }
		// Note flows also refresh the notes, and the money tab refreshes the fund; the houses list
		// is reloaded so the switcher reflects any change.
		if (noteFlow) await LoadNotesAsync();
		if (_tab == "money") await LoadFundAsync();
		await LoadHousesAsync();
		// The toast comes last, so it shows over the refreshed screen.
		await ToastAsync(result.Toast);
	}

	/// <summary>
	/// Cancelling the previous timer stops an older toast's delay from clearing this newer one.
	/// </summary>
	private async Task ToastAsync(string? words)
	{
		_toastCts?.Cancel();
		var cts = _toastCts = new CancellationTokenSource();
		_toast = words;
		// Shows the toast at once; the wait below then keeps it up for 3600 ms.
		StateHasChanged();
		try { await Task.Delay(3600, cts.Token); }
		catch (TaskCanceledException) { return; }
		// Reached only when this toast was not replaced or disposed during the wait.
		_toast = null;
		await InvokeAsync(StateHasChanged);
	}
}
