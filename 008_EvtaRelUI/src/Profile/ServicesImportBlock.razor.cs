/*
 * Lets a user pick a service authorisation file for one client and review the services read from
 * it before adding them. The markup is built by hand with a RenderTreeBuilder and driven by one
 * ServicesImportState, created once per component. The state's Current phase chooses between the
 * drop area and the parsed page, and its Changed event triggers each re-render. A picked file is
 * size-checked and buffered in memory, then handed to the context's ReturnFromFile callback or to
 * the state's ReadAsync. Edits on the page go to the state, and Add calls the state's AddAsync,
 * then the context's Reload when that succeeds.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Import;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Edit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Brings service authorisations in from the NASC's PDF or email, against this client's
/// service lines. Every service on the page is matched against the lines that already
/// exist, and nothing is written until the page is shown and someone presses Add.
/// </summary>
public class ServicesImportBlock : ComponentBase
{
	/// <summary>
	/// Used only to build the state in OnInitialized; the component never calls it directly.
	/// </summary>
	[Inject] private Raldalio.Client.Import.ServiceAuthorisationImporter Importer { get; set; } = default!;
	[Inject] private IRaldalioApiClient Api { get; set; } = default!;

	/// <summary>
	/// Passed to the state twice: to ReadAsync when a file is read, and to AddAsync when Add is
	/// pressed.
	/// </summary>
	[Parameter][EditorRequired] public int ClientId { get; set; }
	/// <summary>
	/// May be null; the read then names the client as "this client".
	/// </summary>
	[Parameter] public string? ClientName { get; set; }
	[Parameter] public string? ClientNhi { get; set; }
	/// <summary>
	/// Checked only in RenderDrop, together with the state's CanRead. Without both, the drop area
	/// shows just the lede, with no file input and no by-hand link.
	/// </summary>
	[Parameter] public bool CanEdit { get; set; }
	/// <summary>
	/// When true and the context supplies ReturnFromFile, a picked file goes to that callback and
	/// the state never reads it.
	/// </summary>
	[Parameter] public bool IsReturning { get; set; }

	/// <summary>
	/// Dereferenced with ! in AddLine, AddAsync and the returning branch of OnFilePicked, so it
	/// must be cascaded wherever those paths can run.
	/// </summary>
	[CascadingParameter] public ProfileContext? Ctx { get; set; }

	/// <summary>
	/// Assigned in OnInitialized, which runs before the first BuildRenderTree, so the render
	/// methods can rely on it.
	/// </summary>
	private ServicesImportState _state = default!;

	/// <summary>Far larger than any service authorisation; a larger file is refused here, and the
	/// refusal names the file and the largest that can be kept.</summary>
	private const long MaxFileBytes = 50L * 1024 * 1024;

	protected override void OnInitialized()
	{
		_state = new ServicesImportState(Api, Importer);
		// Changed can fire from async work outside the renderer's context, so the re-render is
		// marshalled through InvokeAsync.
		_state.Changed += () => InvokeAsync(StateHasChanged);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Each source position has a fixed sequence number, and a loop reuses the same numbers on
		// every pass. The renderer's diff matches frames by these numbers, so a new element needs
		// its own unused number.
		builder.OpenElement(0, "section");
		builder.AddAttribute(1, "class", "svi");
		builder.AddAttribute(2, "aria-label", "Service authorisation import");

		var phase = _state.Current;
		// Drop, Reading and Refused keep the drop area. Every other phase shows the parsed page,
		// including Adding, which is rendered as a disabled page.
		if (phase is ServicesImportState.Phase.Drop
			or ServicesImportState.Phase.Reading
			or ServicesImportState.Phase.Refused)
			RenderDrop(builder);
		else
			RenderPage(builder);

		builder.CloseElement();
	}

	private void RenderDrop(RenderTreeBuilder builder)
	{
		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "svi-drop");
		builder.AddMarkupContent(5, "<span class=\"svi-lede\"><span class=\"svi-h\">No service lines yet</span>\r\n                <span class=\"svi-p\">A service line is created by the first service authorisation that names its service, or by hand with one added later.</span></span>");

		// In the Refused phase the refusal bar and a fresh drop panel both appear, because the
		// drop panel is the else branch of the Reading check below.
		if (CanEdit && _state.CanRead)
		{
			if (_state.Current == ServicesImportState.Phase.Refused)
			{
				builder.OpenElement(6, "div");
				builder.AddAttribute(7, "class", "ibar svi-bar");
				builder.AddAttribute(8, "data-t", "bad");
				builder.AddAttribute(9, "role", "status");
				builder.AddAttribute(10, "aria-live", "polite");

				builder.OpenElement(11, "span");
				builder.AddAttribute(12, "class", "ibar-t");
				var refusedName = _state.FileName;
				// A refusal can arrive without a file name; the name span is then left out and
				// only the refusal text shows.
				if (!string.IsNullOrEmpty(refusedName))
				{
					builder.OpenElement(13, "span");
					builder.AddAttribute(14, "class", "ibar-n");
					builder.AddContent(15, refusedName);
					builder.CloseElement();
				}
				builder.OpenElement(16, "span");
				builder.AddAttribute(17, "class", "ibar-s");
				builder.AddContent(18, _state.Refusal);
				builder.CloseElement();
				builder.CloseElement();

				builder.AddMarkupContent(19, "\r\n                        ");
				builder.OpenElement(20, "button");
				builder.AddAttribute(21, "type", "button");
				builder.AddAttribute(22, "class", "ilink");
				// Clear puts the state back to Drop, so the user can pick another file.
				builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _state.Clear));
				builder.AddContent(24, "Start again");
				builder.CloseElement();
				builder.CloseElement();
			}

			if (_state.Current == ServicesImportState.Phase.Reading)
			{
				builder.OpenElement(25, "div");
				builder.AddAttribute(26, "class", "ibar svi-bar");
				builder.AddAttribute(27, "role", "status");
				builder.AddAttribute(28, "aria-live", "polite");
				builder.OpenElement(29, "span");
				builder.AddAttribute(30, "class", "ibar-t");
				builder.OpenElement(31, "span");
				builder.AddAttribute(32, "class", "ibar-n");
				builder.AddContent(33, _state.FileName);
				builder.CloseElement();
				builder.AddMarkupContent(34, "<span class=\"ibar-s\">Reading the file…</span>");
				builder.CloseElement();
				builder.CloseElement();
			}
			else
			{
				builder.OpenComponent<DsFileDrop>(35);
				builder.AddComponentParameter(36, "Class", "svi-panel");
				// The InputFile sits inside a label, so clicking "Choose a file" opens the
				// browser's file dialog.
				builder.AddAttribute(37, "ChildContent", (RenderFragment)(panel =>
				{
					panel.AddMarkupContent(38, "<span class=\"svi-panel-t\">Drop the NASC PDF or email here</span>\r\n                        ");
					panel.AddMarkupContent(39, "<span class=\"svi-panel-p\">Every service on it is matched to this record by its service code. Held already: the service authorisation is added to that line. Not held: the line is created with it. Covered already: left alone. Nothing is written until you press Add.</span>\r\n                        ");
					panel.OpenElement(40, "label");
					panel.AddAttribute(41, "class", "svi-choose");
					panel.AddContent(42, "Choose a file");
					panel.OpenComponent<InputFile>(43);
					panel.AddComponentParameter(44, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFilePicked));
					// The accept filter only narrows the browser's file dialog; OnFilePicked
					// itself checks only the size.
					panel.AddComponentParameter(45, "accept", ".pdf");
					panel.CloseComponent();
					panel.CloseElement();
				}));
				builder.CloseComponent();
			}

			builder.OpenElement(46, "span");
			builder.AddAttribute(47, "class", "svi-or");
			builder.AddContent(48, "or ");
			builder.OpenElement(49, "button");
			builder.AddAttribute(50, "type", "button");
			builder.AddAttribute(51, "class", "svi-link");
			// Shown in every drop phase, Refused included, as long as CanEdit and CanRead hold.
			builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddLine));
			builder.AddContent(53, "add a service line by hand");
			builder.CloseElement();
			builder.AddMarkupContent(54, " — it starts Awaiting service authorisation until the first one arrives");
			builder.CloseElement();
		}

		builder.CloseElement();
	}

	private void RenderPage(RenderTreeBuilder builder)
	{
		// While Add runs, the page stays rendered and every control on it is disabled, so nothing
		// can change under the request.
		var adding = _state.Current == ServicesImportState.Phase.Adding;

		builder.OpenElement(55, "div");
		builder.AddAttribute(56, "class", "svi-head");

		builder.OpenElement(57, "div");
		builder.AddAttribute(58, "class", "ibar svi-bar");
		// The header tone follows Failure alone: "good" while it is null, "warn" once an Add has
		// failed.
		builder.AddAttribute(59, "data-t", _state.Failure == null ? "good" : "warn");
		builder.AddAttribute(60, "role", "status");
		builder.AddAttribute(61, "aria-live", "polite");
		builder.OpenElement(62, "span");
		builder.AddAttribute(63, "class", "ibar-t");
		builder.OpenElement(64, "span");
		builder.AddAttribute(65, "class", "ibar-n");
		builder.AddContent(66, _state.FileName);
		builder.CloseElement();
		builder.AddMarkupContent(67, "\r\n                    ");
		builder.OpenElement(68, "span");
		builder.AddAttribute(69, "class", "ibar-s");
		builder.AddContent(70, _state.Summary);
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(71, "\r\n                ");
		builder.OpenElement(72, "button");
		builder.AddAttribute(73, "type", "button");
		builder.AddAttribute(74, "class", "ilink");
		builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _state.Clear));
		builder.AddAttribute(76, "disabled", adding);
		builder.AddContent(77, "Start again");
		builder.CloseElement();
		builder.CloseElement();

		var notInFile = _state.NotInFile;
		// Each note is rendered only when the state has non-empty text for it.
		if (!string.IsNullOrEmpty(notInFile))
		{
			builder.OpenElement(78, "span");
			builder.AddAttribute(79, "class", "svi-note");
			builder.AddContent(80, notInFile);
			builder.CloseElement();
		}
		var notBroughtIn = _state.NotBroughtIn;
		if (!string.IsNullOrEmpty(notBroughtIn))
		{
			builder.OpenElement(81, "span");
			builder.AddAttribute(82, "class", "svi-note");
			builder.AddContent(83, notBroughtIn);
			builder.CloseElement();
		}

		builder.OpenElement(84, "div");
		builder.AddAttribute(85, "class", "svi-page-facts");

		builder.OpenElement(86, "label");
		builder.AddAttribute(87, "class", "svi-field svi-nasc");
		builder.AddMarkupContent(88, "<span class=\"svi-lab\"><span>NASC</span><span class=\"svi-tag\" data-tone=\"muted\">Required — not on the page</span></span>\r\n                    ");
		builder.OpenElement(89, "select");
		// The select's value is the id as a string, or empty while no NASC is chosen, which
		// selects the placeholder option.
		builder.AddAttribute(90, "value", _state.NascId?.ToString() ?? "");
		// A non-numeric value reaches PickNasc as null, through ParseId.
		builder.AddAttribute(91, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _state.PickNasc(ParseId(e.Value))));
		builder.AddAttribute(92, "disabled", adding);
		builder.AddAttribute(93, "aria-label", "NASC that issued this service authorisation");
		// The placeholder is offered only while nothing is chosen, so once a NASC is picked the
		// list holds real NASCs only.
		if (_state.NascId is null)
		{
			builder.OpenElement(94, "option");
			builder.AddAttribute(95, "value");
			builder.AddMarkupContent(96, "Choose…");
			builder.CloseElement();
		}
		// Options and services are emitted without keys, so the diff matches them by order.
		foreach (NascOptionDto nasc in _state.Nascs)
		{
			builder.OpenElement(97, "option");
			builder.AddAttribute(98, "value", nasc.Id);
			builder.AddContent(99, nasc.Name);
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.CloseElement();

		builder.AddMarkupContent(100, "\r\n                ");
		builder.OpenElement(101, "label");
		builder.AddAttribute(102, "class", "svi-field svi-nasc");
		builder.OpenElement(103, "span");
		builder.AddAttribute(104, "class", "svi-lab");
		builder.AddMarkupContent(105, "<span>Referral date</span>");
		builder.OpenElement(106, "span");
		builder.AddAttribute(107, "class", "svi-tag");
		// ReferralBad switches the tag's tone and text together, so the tag explains why the date
		// is refused.
		builder.AddAttribute(108, "data-tone", _state.ReferralBad ? "bad" : "muted");
		builder.AddContent(109, _state.ReferralBad ? "Does not read as a date" : "Required — not on the page");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(110, "\r\n                    ");
		builder.OpenComponent<DsDateField<string>>(111);
		builder.AddComponentParameter(112, "Class", "svi-date");
		builder.AddComponentParameter(113, "Value", _state.ReferralText);
		// The raw text goes to SetReferral unparsed; a null value passes null.
		builder.AddComponentParameter(114, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _state.SetReferral(e.Value?.ToString())));
		builder.AddComponentParameter(115, "Disabled", adding);
		builder.AddComponentParameter(116, "aria-label", "Referral date for the new service lines");
		builder.CloseComponent();
		builder.CloseElement();

		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(117, "div");
		builder.AddAttribute(118, "class", "svi-services");
		foreach (PageService service in _state.Services)
			RenderService(builder, service, adding);
		builder.CloseElement();

		builder.OpenElement(187, "div");
		builder.AddAttribute(188, "class", "svi-foot");
		var failure = _state.Failure;
		if (!string.IsNullOrEmpty(failure))
		{
			builder.OpenElement(189, "p");
			builder.AddAttribute(190, "class", "dnote svi-fail");
			builder.AddAttribute(191, "data-tone", "warn");
			builder.AddAttribute(192, "role", "status");
			builder.AddAttribute(193, "aria-live", "polite");
			builder.AddContent(194, failure);
			builder.CloseElement();
		}
		builder.OpenElement(195, "div");
		builder.AddAttribute(196, "class", "svi-foot-row");
		builder.OpenElement(197, "button");
		builder.AddAttribute(198, "type", "button");
		builder.AddAttribute(199, "class", "svi-add");
		// Add needs both the state's CanAdd and a phase other than Adding; the label switches to
		// "Adding…" while a request runs.
		builder.AddAttribute(200, "disabled", !_state.CanAdd || adding);
		builder.AddAttribute(201, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAsync));
		builder.AddContent(202, adding ? "Adding…" : _state.AddLabel);
		builder.CloseElement();
		builder.AddMarkupContent(203, "\r\n                ");
		builder.OpenElement(204, "button");
		builder.AddAttribute(205, "type", "button");
		builder.AddAttribute(206, "class", "svi-cancel");
		builder.AddAttribute(207, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _state.Clear));
		builder.AddAttribute(208, "disabled", adding);
		builder.AddContent(209, "Cancel");
		builder.CloseElement();
		builder.AddMarkupContent(210, "\r\n                ");
		builder.OpenElement(211, "span");
		builder.AddAttribute(212, "class", "svi-note");
		// A blocker reason, when the state has one, replaces the ordinary foot note.
		builder.AddContent(213, _state.AddBlocker ?? _state.FootNote);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}

	private void RenderService(RenderTreeBuilder builder, PageService service, bool adding)
	{
		builder.OpenElement(119, "div");
		builder.AddAttribute(120, "class", "svi-svc");
		// The same Tone drives the card's data-outcome and the outcome word's data-tone, so the
		// two stay in step.
		builder.AddAttribute(121, "data-outcome", service.Tone);

		builder.OpenElement(122, "div");
		builder.AddAttribute(123, "class", "svi-svc-h");
		builder.OpenElement(124, "span");
		builder.AddAttribute(125, "class", "svi-n");
		builder.AddContent(126, service.Position);
		builder.CloseElement();
		builder.AddMarkupContent(127, "\r\n                        ");
		builder.OpenElement(128, "span");
		builder.AddAttribute(129, "class", "svi-name");
		builder.AddContent(130, service.Name);
		builder.AddContent(131, " ");
		builder.OpenElement(132, "span");
		builder.AddAttribute(133, "class", "svi-code");
		builder.AddMarkupContent(134, "· ");
		builder.AddContent(135, service.Code);
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(136, "\r\n                        ");
		builder.AddMarkupContent(137, "<span class=\"svi-from\">From the file</span>\r\n                        <span class=\"pgap\"></span>\r\n                        ");
		builder.OpenElement(138, "span");
		builder.AddAttribute(139, "class", "svi-outcome");
		builder.AddAttribute(140, "data-tone", service.Tone);
		builder.AddContent(141, service.OutcomeWord);
		builder.CloseElement();
		builder.CloseElement();

		builder.AddMarkupContent(142, "\r\n                    ");
		builder.OpenElement(143, "span");
		builder.AddAttribute(144, "class", "svi-svc-note");
		builder.AddContent(145, service.OutcomeNote);
		builder.CloseElement();
		builder.AddMarkupContent(146, "\r\n                    ");

		builder.OpenElement(147, "div");
		builder.AddAttribute(148, "class", "svi-grid");

		builder.OpenElement(149, "label");
		builder.AddAttribute(150, "class", "svi-field");
		builder.AddMarkupContent(151, "<span class=\"svi-lab\"><span>Service type</span></span>\r\n                            ");
		builder.OpenElement(152, "select");
		builder.AddAttribute(153, "value", service.ServiceTypeId?.ToString() ?? "");
		// A null attribute value leaves the attribute out, so data-bad appears only while no type
		// is chosen.
		builder.AddAttribute(154, "data-bad", service.ServiceTypeId is null ? "1" : null);
		builder.AddAttribute(155, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _state.PickType(service, ParseId(e.Value))));
		// The type can be changed only for outcomes outside these three, such as NewLine. Lines
		// that already exist, or services that are left out, keep the type they came with.
		var typeFixed = service.Outcome is PageServiceOutcome.AddsTo
			or PageServiceOutcome.AlreadyRecorded
			or PageServiceOutcome.LeftOut;
		builder.AddAttribute(156, "disabled", typeFixed || adding);
		builder.AddAttribute(157, "aria-label", "Service type for " + service.Name);
		if (service.ServiceTypeId is null)
		{
			builder.OpenElement(158, "option");
			// An attribute with no value renders as an empty value. Choosing this option therefore
			// passes an empty string, which ParseId turns into null.
			builder.AddAttribute(159, "value");
			builder.AddMarkupContent(160, "Choose…");
			builder.CloseElement();
		}
		foreach (ServiceTypeDto type in _state.Types)
		{
			builder.OpenElement(161, "option");
			builder.AddAttribute(162, "value", type.Id);
			builder.AddContent(163, ServicesImportState.TypeLabel(type));
			builder.CloseElement();
		}
		// Keeps the select able to show a held type missing from Types. For example, a held id of
		// 7 that is not in the list gets one extra option with value 7, labelled with
		// ServiceTypeName.
		if (service.ServiceTypeId is int held && _state.Types.All(t => t.Id != held))
		{
			builder.OpenElement(164, "option");
			builder.AddAttribute(165, "value", held);
			builder.AddContent(166, service.ServiceTypeName);
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.AddMarkupContent(167, "\r\n                            ");
		builder.OpenElement(168, "span");
		builder.AddAttribute(169, "class", "svi-tag");
		// Red while the type is missing, "file" when a new line takes its type from the file,
		// muted otherwise.
		builder.AddAttribute(170, "data-tone",
			service.ServiceTypeId is null ? "bad"
			: service.Outcome == PageServiceOutcome.NewLine ? "file"
			: "muted");
		builder.AddContent(171, service.TypeTag);
		builder.CloseElement();
		builder.CloseElement();

		// FieldsOf decides which read-only values each service shows, with a tag and tone for
		// each.
		foreach (ServicesImportState.PageField field in _state.FieldsOf(service))
		{
			builder.OpenElement(172, "span");
			builder.AddAttribute(173, "class", "svi-field");
			builder.OpenElement(174, "span");
			builder.AddAttribute(175, "class", "svi-lab");
			builder.OpenElement(176, "span");
			builder.AddContent(177, field.Label);
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(178, "\r\n                                ");
			builder.OpenElement(179, "span");
			builder.AddAttribute(180, "class", "svi-val");
			builder.AddContent(181, field.Value);
			builder.CloseElement();
			builder.AddMarkupContent(182, "\r\n                                ");
			builder.OpenElement(183, "span");
			builder.AddAttribute(184, "class", "svi-tag");
			builder.AddAttribute(185, "data-tone", field.TagTone);
			builder.AddContent(186, field.Tag);
			builder.CloseElement();
			builder.CloseElement();
		}

		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// "12" gives 12; null, "" and "abc" give null, which is how the placeholder options clear a
	/// choice.
	/// </summary>
	private static int? ParseId(object? value) => int.TryParse(value?.ToString(), out var id) ? id : null;

	private async Task OnFilePicked(InputFileChangeEventArgs e)
	{
		var file = e.File;
		// A change event can come without a file; there is then nothing to read.
		if (file is null) return;

		// MaxFileBytes is 50 × 1024 × 1024 = 52,428,800 bytes. A 60 MB file (62,914,560 bytes) is
		// refused here before any byte is read, and the state shows the refusal in the drop area.
		if (file.Size > MaxFileBytes)
		{
			_state.RefuseFile(file.Name,
				$"{file.Name} is {FilesField.Size(file.Size)}, and the largest file that can be kept is {FilesField.Size(MaxFileBytes)}. "
				+ "A service authorisation is a few pages — one this size is usually a scan of the whole file.");
			return;
		}

		// The whole file is held in memory, up to the 50 MB limit, and then copied once more into
		// an array by ToArray.
		using var buffer = new MemoryStream();

		// The limit must also be passed to OpenReadStream, because without it the stream applies
		// its own much smaller default and throws part-way through a larger file.
		await using (var stream = file.OpenReadStream(MaxFileBytes))
			await stream.CopyToAsync(buffer);

		// Ctx is touched only when IsReturning is true. A callback that is present then takes over
		// the file completely, and the state stays in its current phase.
		if (IsReturning && Ctx!.ReturnFromFile is { } returnFromFile)
		{
			await returnFromFile(file.Name, buffer.ToArray());
			return;
		}

		// Reading moves the state through Reading and then to the page or to Refused; each change
		// arrives through Changed.
		await _state.ReadAsync(ClientId, ClientNhi, ClientName ?? "this client", file.Name, buffer.ToArray());
	}

	/// <summary>
	/// Straight into the Add a service line form.
	/// </summary>
	private void AddLine() => Ctx!.Edit("addserviceline");

	private async Task AddAsync()
	{
		// A false result means the add did not go through; the page stays as it is, with the
		// state's Failure shown, and nothing is reloaded.
		if (!await _state.AddAsync(ClientId)) return;

		// Reload is optional; without it the component relies on the state's own phase after a
		// successful add.
		if (Ctx!.Reload is { } reload) await reload();
	}
}
