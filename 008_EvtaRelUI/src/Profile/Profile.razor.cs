/*
 * Runs the actions of a person's profile page: it records where the user is, copies or launches
 * contact details, opens editor scopes for editing, adding, removing and lifecycle steps, and asks
 * before changing a primary entry. Most actions need `_model` to be loaded and hand a scope string
 * to `_editor`; when it refuses, the user sees a notice through `_action` or `Refuse`. Load
 * callbacks from the page's sections pass their data into `_editor` before trying any view named
 * in the address or any held draft, so those opens see the loaded data. Render counts go to
 * `_renderMeter`, and `Dispose` releases the timers and JS handles.
 */
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Profile.Agreements;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Training;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile;

public partial class UserProfile : ComponentBase, IDisposable
{
	/// <summary>
	/// Keeps one export per kind, tagged with the person `Id` current when `RememberExport` ran, so
	/// a new request of the same kind replaces the earlier one.
	/// </summary>
	private readonly Dictionary<RecordExportKind, (int Person, RecordExportRequest Request)> _exports = [];
	private string _refusalTitle = string.Empty;
	private string _primaryTitle = string.Empty;
	private string _primaryBody = string.Empty;
	private string _primaryLabel = string.Empty;

	private string _notesFeed = "notes";
	private readonly ProfileJournals.NewFromAddress _newFromAddress = new();
	private string _secondaryLabel = string.Empty;

	private static readonly TimeSpan HeldDraftWait = TimeSpan.FromSeconds(20);

	[Inject] private EvtaRel.UI.Services.OfflineSignIn.OfflineSignInFlow Offline { get; set; } = null!;
	[Inject] private EvtaRel.UI.Services.OneClient.OneClientState OneClient { get; set; } = null!;
	[Inject] private MyRecord Mine { get; set; } = null!;
	[Inject] private Raldalio.Client.Offline.Copy.IOfflineRecentOpens RecentOpens { get; set; } = null!;
	[Inject] private IConfiguration Config { get; set; } = null!;
	[Inject] private Raldalio.Client.ISessionStorage SignedIn { get; set; } = null!;
	[Inject] private ViewAsState ViewAs { get; set; } = null!;
	[Inject] private ToDoListCount ToDoListCount { get; set; } = null!;
	[Inject] private Services.Offline.IHeldNoteKeeper NoteKeeper { get; set; } = null!;
	[Inject] private IDraftStore Drafts { get; set; } = null!;
	[Inject] private IDocumentTextReader TextReader { get; set; } = null!;
	[Inject] private Raldalio.Client.Import.ServiceAuthorisationImporter Importer { get; set; } = null!;
	[Inject] private IJSRuntime Js { get; set; } = null!;
	[Inject] private IContactLauncher Contact { get; set; } = null!;
	[Inject] private IRecordPopout Popout { get; set; } = null!;
	[Inject] private IFileOpener FileOpener { get; set; } = null!;
	[Inject] private PageHistory Pages { get; set; } = null!;
	[Inject] private SessionTrail Trail { get; set; } = null!;
	[Inject] private NavigationManager Nav { get; set; } = null!;
	[Inject] private AuthFlow Auth { get; set; } = null!;
	[Inject] private IServiceProvider Provider { get; set; } = null!;
	[Inject] private IRaldalioApiClient Api { get; set; } = null!;
	/// <summary>
	/// The dashboard is the landing tab only on someone else's profile whose tabs include
	/// "dashboard". With no model the comparison is false, so it falls back to "information".
	/// </summary>
	private string Landing => !_own && _model?.Tabs.Any(t => t.Key == "dashboard") == true ? "dashboard" : "information";
	/// <summary>
	/// Falls back to the raw key when there is no model or no tab with that key.
	/// </summary>
	private string TabLabel(string key) => _model?.Tabs.FirstOrDefault(t => t.Key == key)?.Label ?? key;

	// Once there is a model, this profile is itself somewhere worth walking
	// back to.
	private void RecordTrail()
	{
		if (_model is null) return;
		// On the landing tab the route has no query. For example, `Id` 42 on tab "notes" gives
		// "/people/42?tab=notes", and on the landing tab it gives "/people/42". The trail and the
		// page history get the same route.
		var plain = _tab == Landing;
		Trail.Record(new(
			Key: $"person/{Id}",
			Name: _model.Band.DisplayName,
			Kind: TrailKind.Person,
			Centre: "People",
			Section: TabLabel(_tab),
			PersonType: _model.PersonType,
			At: DateTimeOffset.Now,
			Route: plain ? $"/people/{Id}" : $"/people/{Id}?tab={_tab}"));
		Pages.Here(plain ? $"/people/{Id}" : $"/people/{Id}?tab={_tab}", _model.Band.DisplayName);
	}

	private bool _loading = true;
	private string _tab = string.Empty;

	// Leaving this page should go somewhere sensible rather than strand the
	// user: the host gets the first say, and otherwise the page history.
	private void Back()
	{
		// A missing host counts as not handled, so `Pages.Back` with `BackFallback` runs.
		if (Host?.Back() == true) return;
		Pages.Back(BackFallback);
	}

	// Clipboard copy goes through the browser. A failure — and there is one over
	// plain HTTP on an address that is not localhost — becomes the notice rather
	// than a frame of JS exception text.
	private async Task CopyAsync(string value)
	{
		// Blank values are ignored without any notice.
		if (string.IsNullOrWhiteSpace(value)) return;
		var copied = await WriteClipboardAsync(value);
		_action = copied
			? $"Copied."
			: "The clipboard could not be written to.";
		StateHasChanged();
	}

	private Task CallAsync(string number) => ReachAsync(number, ring: true);
	private Task EmailAsync(string address) => ReachAsync(address, ring: false);

	private async Task ReachAsync(string value, bool ring)
	{
		if (string.IsNullOrWhiteSpace(value)) return;
		// The launcher reports through its bool result whether an app took the value. Only on
		// false does the clipboard fallback below run.
		if (await (ring ? Contact.CallAsync(value) : Contact.EmailAsync(value)))
		{
			// The launch worked, so the notice from an earlier copy stops
			// being true.
			_action = null;
			StateHasChanged();
			return;
		}

		var noun = ring ? "number" : "address";
		var app = ring ? "calling app" : "email app";
		// If the launch fails, the value is copied so the user can still use it, and the notice
		// says which of the two happened.
		var copied = await WriteClipboardAsync(value);
		_action = copied
			? $"No {app} on this computer. The {noun} was copied instead."
			: $"No {app} on this computer, and the {noun} could not be copied.";
		StateHasChanged();
	}

	// false where the clipboard is unavailable — over plain HTTP on a
	// non-localhost address there is no clipboard API at all.
	private async Task<bool> WriteClipboardAsync(string value)
	{
		try
		{
			// Any exception from the interop call is swallowed, and false is returned.
			await Js.InvokeVoidAsync("navigator.clipboard.writeText", value);
			return true;
		}
		catch
		{
			return false;
		}
	}

	private async Task OpenMapsAsync(string address)
	{
		if (string.IsNullOrWhiteSpace(address)) return;
		// The address is escaped as one query value, so spaces and commas cannot break the URL; "1
		// Main St" becomes "1%20Main%20St".
		var url = "https://www.google.com/maps/search/?api=1&query=" + Uri.EscapeDataString(address);
		await Js.InvokeVoidAsync("open", url, "_blank");
	}

	// A view asked for in the address opens once the line it belongs to has
	// loaded; a line named in the query has to be that line.
	private void OpenPendingView(int line)
	{
		// Payment views are left for `OpenPendingPaymentView`, which runs once payments have
		// loaded.
		if (_pendingView is not { } scope || _model is null || IsPaymentView(scope)) return;
		// When the query names another line, the view stays pending so a later line load can still
		// open it.
		if (LineQuery is { } wanted && wanted != line) return;
		// Cleared before opening, so a failed open is refused once and is not retried on each
		// later load.
		_pendingView = null;
		if (_editor.Open(_model.User, scope))
		{
			StateHasChanged();
			return;
		}
		Refuse("That record did not open", "It may have been withdrawn or approved since the list was built. Reload the list to see where it stands.");
	}

	/// <summary>
	/// Ordinal and case-sensitive: "view:payment:7" matches, "View:payment:7" does not.
	/// </summary>
	private static bool IsPaymentView(string scope) => scope.StartsWith("view:payment:", StringComparison.Ordinal);

	private void OpenPendingPaymentView()
	{
		if (_pendingView is not { } scope || _model is null || !IsPaymentView(scope)) return;
		_pendingView = null;
		if (_editor.Open(_model.User, scope))
		{
			StateHasChanged();
			return;
		}
		Refuse("That record did not open", "It may have been resubmitted or archived since the list was built. Reload the list to see where it stands.");
	}

	private void CloseLastLine() => _lastLine = null;

	private async Task ExitServiceFromPromptAsync()
	{
		_lastLine = null;
		// The editor gets the service context only when services loaded without a failure.
		// Otherwise exitservice opens without it.
		if (_model?.Services is { LoadFailure: null } services)
			await _editor.SetServiceContextAsync(services.ClientId, services.Source);
		Edit("exitservice");
	}

	private void Edit(string scope)
	{
		// Any held draft is dropped before a direct edit, even when the model is missing.
		_heldDraft = null;
		if (_model is null) return;
		if (_editor.Open(_model.User, scope)) return;
		// Archive scopes get their own message. Other scopes use the editor's line, asked with
		// false here and with true in `Add`.
		Refuse("This did not open", scope.StartsWith("archive-", StringComparison.Ordinal)
			? "This record could not be opened. Reload the profile and try again."
			: _editor.NotOpenedLine(false));
	}

	private void EditFromDocument(string scope, CredentialDocumentRead read, IReadOnlyList<string> fileNames)
	{
		if (_model is null) return;
		if (_editor.OpenFromDocument(_model.User, scope, read, fileNames)) return;
		Refuse("This did not open", "The file is attached, but the form it was read for could not be opened.");
	}

	private void Add(string kind)
	{
		_heldDraft = null;
		if (_model is null) return;
		// Adds open the editor with "kind:new", e.g. "allergy:new".
		if (_editor.Open(_model.User, kind + ":new")) return;
		Refuse("This did not open", _editor.NotOpenedLine(true));
	}

	// Making something primary always asks first; the prompt names what stops
	// being primary.
	private void SetPrimary(object row)
	{
		if (_model is null) return;
		// A null title means the row type has no primary prompt.
		var (title, body) = PrimaryPrompt(row);
		if (title is null)
		{
			_action = "Changing this primary is not available yet.";
			StateHasChanged();
			return;
		}
		// The row waits here until `ConfirmPrimaryAsync` or `CancelPrimary` clears it.
		_primaryPending = row;
		_primaryTitle = title;
		_primaryBody = body;
		StateHasChanged();
	}

	private (string? Title, string Body) PrimaryPrompt(object row)
	{
		var user = _model!.User;
		switch (row)
		{
			// A disability with `Id` 0 falls through to the null title.
			case DisabilityRow disability when disability.Id != 0:
				return ("Make this the primary disability?", disability.Name + " becomes the primary disability, which is what the derived disability type follows. The current primary stops being primary.");
			// Reflected rows never qualify, and the value must match one of the user's emails
			// exactly.
			case ContactPointRow { IsReflected: false, IsEmail: true } email when user.Emails.Any(x => x.Email == email.Value):
			{
				var current = user.Emails.FirstOrDefault(x => x.IsPrimary)?.Email;
				// The "stops being primary" clause appears only when a different primary exists.
				// Making a@x primary while b@x is primary adds " b@x stops being primary."
				return ("Make this the primary email?", email.Value + " becomes the primary email address."
					+ (!string.IsNullOrEmpty(current) && current != email.Value ? " " + current + " stops being primary." : string.Empty));
			}
			case ContactPointRow { IsReflected: false, IsEmail: false } phone when user.PhoneNumbers.Any(x => x.Number == phone.Value):
			{
				var current = user.PhoneNumbers.FirstOrDefault(x => x.IsPrimary)?.Number;
				return ("Make this the primary phone?", phone.Value + " becomes the primary phone number."
					+ (!string.IsNullOrEmpty(current) && current != phone.Value ? " " + current + " stops being primary." : string.Empty));
			}
			case PlaceRow place when _model.Places.Any(x => x.Id == place.Id):
			{
				// The current default is found while excluding this place itself. It is named by
				// `Name`, while the new one is named by `Address`.
				var current = _model.Places.FirstOrDefault(x => x.IsDefault && x.Id != place.Id)?.Name;
				return ("Make this the primary address?", place.Address + " becomes the primary address."
					+ (!string.IsNullOrEmpty(current) ? " " + current + " stops being primary." : string.Empty));
			}
		}
		return (null, string.Empty);
	}

	private void CancelPrimary()
	{
		_primaryPending = null;
		StateHasChanged();
	}

	private async Task ConfirmPrimaryAsync()
	{
		var row = _primaryPending;
		// Cleared before the await, so a second confirm during the save finds nothing and does
		// nothing.
		_primaryPending = null;
		if (row is not null) await SetPrimaryAsync(row);
	}

	private void Remove(object row)
	{
		// Only rows with a positive `Id` map to a removal scope. A `HealthEntryRow` with `Id` 5 on
		// the Mental card gives "remove-mental:5", and any other card gives "remove-condition:5".
		var scope = row switch
		{
			DisabilityRow { Id: > 0 } disability => $"remove-disability:{disability.Id}",
			HealthEntryRow { Id: > 0 } entry => $"remove-{(entry.Card == HealthEntryCard.Mental ? "mental" : "condition")}:{entry.Id}",
			AllergyRow { Id: > 0 } allergy => $"remove-allergy:{allergy.Id}",
			_ => null,
		};
		// An unmapped row, a missing model and an editor refusal all end in the same notice.
		if (scope is null || _model is null || !_editor.Open(_model.User, scope))
		{
			_action = "This entry could not be opened for removal. Reload the profile and try again.";
			StateHasChanged();
		}
	}

	private async Task Lifecycle()
	{
		if (_model is null) return;
		var band = _model.Band;
		// Termination and exit-of-service go straight to the editor, without loading reference
		// lists or running the checks below.
		if (band.LifecycleScope is "termination" or "exitservice")
		{
			Edit(band.LifecycleScope);
			return;
		}
		// Reference lists are loaded before preparing, with the flag passed as the negation of
		// `OneClient.IsOn`.
		await _editor.EnsureReferenceListsAsync(!OneClient.IsOn);
		// The trailing ellipsis is trimmed for use as the refusal title; "Rehire…" becomes
		// "Rehire".
		var label = band.LifecycleActionLabel.TrimEnd('…');
		// A blocker from preparation stops the flow before the rehire-specific check is run.
		var blocker = await _editor.PrepareLifecycleAsync(_model.User);
		if (blocker is not null)
		{
			Refuse(label, blocker);
			return;
		}
		if (band.LifecycleScope == "rehire" && _editor.RehireBlocker(_model.User) is { } rehire)
		{
			Refuse("Rehire", rehire);
			return;
		}
		Edit(band.LifecycleScope);
	}

	public void Dispose()
	{
		_freshnessSource?.Dispose();
		_basisClock?.Dispose();
		if (_focusWatch is { } watch)
		{
			// `Dispose` cannot await, so the JS-side dispose is started and the reference is
			// disposed in a continuation that runs whether or not that call faulted.
			watch.InvokeVoidAsync("dispose").AsTask()
				.ContinueWith(_ => watch.DisposeAsync(), TaskScheduler.Default);
		}
		_focusRef?.Dispose();
	}

	public override Task SetParametersAsync(ParameterView parameters)
	{
		// Parameter sets and render checks are both counted as asks, and `OnAfterRender` counts
		// the draws. Since `ShouldRender` always returns true, every check leads to a render.
		_renderMeter.Asked();
		return base.SetParametersAsync(parameters);
	}

	protected override bool ShouldRender()
	{
		_renderMeter.Asked();
		return true;
	}

	protected override void OnAfterRender(bool firstRender) => _renderMeter.Drawn(RenderedPart.UserProfile);

	/// <summary>
	/// The detail goes to the editor first, so the pending view and the held draft open against
	/// this line's documents and holds.
	/// </summary>
	private void OnServiceLineDetailLoaded(int line, Raldalio.Application.DTOs.Services.ServiceLineDetailDto detail) { _editor.SetServiceDocuments(line, detail.Documents, detail.Holds); OpenPendingView(line); OpenHeldDraft(); }

	private void OnClaimsLoaded(int document, Raldalio.Application.DTOs.Services.ServiceDocumentClaimsDto claims) { _editor.SetClaims(document, claims); OpenHeldDraft(); }

	/// <summary>
	/// The payment view is tried only here, after payments are in the editor.
	/// </summary>
	private void OnPaymentsLoaded(System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.Services.PaymentArrangementDto> payments) { _editor.SetPayments(payments); OpenPendingPaymentView(); OpenHeldDraft(); }

	private void OnDepositLoaded(Raldalio.Application.DTOs.Funding.ClientDepositDto deposit, Raldalio.Core.Funding.DepositFigures figures) { _editor.DepositLoaded(deposit, figures); OpenHeldDraft(); }

	private void OnPlannedPurchasesLoaded(System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.Services.PlannedPurchaseDto> planned) { _editor.SetPlannedPurchases(planned); OpenHeldDraft(); }

	private void OnLineFundingLoaded(Raldalio.Application.DTOs.Services.ServiceLineFundingDto funding) { _editor.SetLineFunding(funding); OpenHeldDraft(); }

	private void OnPersonDocumentsLoaded(System.Collections.Generic.IReadOnlyList<Raldalio.Client.Profile.PersonDocumentRow> rows) { _editor.SetPersonDocuments(rows); OpenHeldDraft(); }

	/// <summary>
	/// The taxis read is kept on the page as well as handed to the editor.
	/// </summary>
	private void OnTaxisLoaded(Raldalio.Application.DTOs.Taxis.ClientTaxisDto taxis, System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.Taxis.TaxiCompanyDto> companies) { _editor.SetTaxis(taxis, companies); _taxisRead = taxis; OpenHeldDraft(); }

	private void OnConsentsLoaded(Raldalio.Application.DTOs.Consents.ClientConsentsDto consents) { _editor.SetConsents(consents); OpenHeldDraft(); }

	private void OnNotToBeSentLoaded(Raldalio.Application.DTOs.AppointmentCentre.NotToBeSentListDto list) { _editor.SetNotToBeSent(list); OpenHeldDraft(); }

	private void OnFunderBillingLoaded(Raldalio.Application.DTOs.Funding.FunderBillingDto billing) { _editor.SetFunderBilling(billing); OpenHeldDraft(); }

	/// <summary>
	/// Records which person the notes belong to and whether adding is allowed, then refreshes the
	/// primary registration. A note scope waiting for the notes opens once and is then cleared.
	/// </summary>
	private void OnNotesLoaded(Raldalio.Application.DTOs.Notes.PersonNotesDto notes) { _editor.SetNotes(notes); OpenHeldDraft(); _notesLoadedFor = Id; _notesCanAdd = notes.CanAdd; RegisterPrimary(); if (_pendingNoteScope is { } scope) { _pendingNoteScope = null; Edit(scope); } StateHasChanged(); }

	private void OnFundingSelected(FundingSelectionInfo selection) { _fundingSelection = selection; RegisterPrimary(); StateHasChanged(); }

	private async Task ReloadAsync() { await LoadAsync(); StateHasChanged(); }

	/// <summary>
	/// Both drawers may be absent, in which case nothing happens. The drawer's open task is not
	/// awaited.
	/// </summary>
	private void OpenHazard(HazardOpen open) { _hazardDrawer?.OpenAsync(open); }

	private void OpenTraining(TrainingOpen open) { _trainingDrawer?.Open(open); }

	private bool IsNotesSection(Raldalio.Application.DTOs.Roles.ProfileSectionAccessDto x) => x.Key == NotesSectionKey;

	/// <summary>
	/// Overwrites any earlier request of the same kind, even one made for another person.
	/// </summary>
	private void RememberExport(RecordExportRequest request) => _exports[request.Kind] = (Id, request);

	private void OpenExport(RecordExportRequest request) => _recordExport?.OpenAsync(request);

	private SectionRequests CurrentLockRequests() => LockRequests;

	private string CurrentPersonFirst() => PersonFirst;

	private string CurrentViewingAs() => ViewingAs;

	/// <summary>
	/// True for every tab except the current one.
	/// </summary>
	private bool IsOtherTab(ProfileTab t) => t.Key != _tab;
}
