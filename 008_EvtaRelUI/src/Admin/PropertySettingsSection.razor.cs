/*
 * Admin settings section whose handlers write every edit into the shared PropertySettingsDraft and
 * then raise OnChanged, leaving saving to the caller. The edits cover office flags, place removal,
 * the service rule, the warning kilometres and days, and repairer activity. Two inline add forms,
 * one for offices and one for repairers, hold their own typing state. Confirming a form hands that
 * state to the draft, which returns problem text or null, and only null closes the form. On
 * initialisation HoldsTyping is registered with the editor registry, so an open form with text in
 * it is reported until the window closes or the component is disposed.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Application.DTOs.Geocoding;
using Raldalio.Application.DTOs.Property;
using Raldalio.Client;
using Raldalio.Core.Property;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Settings for which meeting places are offices, when a vehicle service falls due (by days or
/// kilometres), and the repairers a service or repair can name.
///
/// No row saves itself: every change goes into the shared draft and is saved with the rest.
/// </summary>
public partial class PropertySettingsSection : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public PropertySettingsDraft Draft { get; set; } = null!;

    /// <summary>Raised after every change to the draft.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>The list length from which a search is offered.</summary>
    private const int SearchFrom = 12;
    /// <summary>
    /// Built once for the type from every VehicleServiceRule value: each option's value is the enum
    /// name and its label comes from VehicleServiceRules.RuleWord.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> RuleOptions = Enum.GetValues<VehicleServiceRule>().Select(r => new DsSegment.Option(r.ToString(), VehicleServiceRules.RuleWord(r))).ToList();

    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>The window's lifetime; tracking of unsaved typing ends when it closes.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    private System.IDisposable? _tracked;

    /// <summary>
    /// Without a cascaded lifetime this passes CancellationToken.None, which never cancels.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(HoldsTyping, Lifetime?.Closed ?? CancellationToken.None);

    /// <summary>
    /// _tracked is null if OnInitialized never ran, hence the null-conditional.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// The office being typed, or the repairer name, if any.
    /// </summary>
    private string? HoldsTyping()
    {
        // The office form counts only while open and while the name or address has non-whitespace
        // text; for example, a name of "  " and a null address fall through to the repairer check.
        if (_addingOffice && new[] { _office.Name, _officeAddress }.Any(v => !string.IsNullOrWhiteSpace(v)))
        {
            return "Property settings (new office)";
        }

        // Trim means a repairer name of spaces alone is not reported as typing.
        return _adding && _newName.Trim().Length > 0 ? "Property settings (new repairer)" : null;
    }

    private string _query = string.Empty;
    // the repairer add form
    private bool _adding;
    private string _newName = string.Empty;
    private string? _addProblem;
    private ElementReference _addInput;
    private bool _focusAdd;

    // the office add form
    private bool _addingOffice;
    private AddOfficeRequest _office = new();
    private string? _officeAddress;
    private string? _officeProblem;
    private ElementReference _officeInput;
    private bool _focusOffice;

    /// <summary>
    /// Sequence numbers are fixed constants, and the optional chip and caption keep their own
    /// numbers, so the render diff matches across renders whether or not they appear; the caption
    /// id is "stg-cap-" plus key.
    /// </summary>
    private static RenderFragment Name(string key, string name, string caption, string? change)
    {
        return builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "stg-nmw");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "stg-name");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "stg-nm");
            builder.AddContent(6, name);
            builder.CloseElement();
            if (change != null && change.Length > 0)
            {
                builder.OpenComponent<DsChip>(7);
                builder.AddComponentParameter(8, "Label", change);
                builder.AddComponentParameter(9, "Tone", "info");
                builder.CloseComponent();
            }
            builder.CloseElement();
            if (caption != null && caption.Length > 0)
            {
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "stg-cap");
                builder.AddAttribute(12, "id", "stg-cap-" + key);
                builder.AddContent(13, caption);
                builder.CloseElement();
            }
            builder.CloseElement();
        };
    }

    /// <summary>
    /// Unsaved wins over off-default: (true, any) gives "Unsaved", (false, true) gives "Changed
    /// from default", and (false, false) gives null, so Name draws no chip.
    /// </summary>
    private static string? Change(bool unsaved, bool offSeed) => !unsaved ? (offSeed ? "Changed from default" : null) : "Unsaved";
    private Task SetRule(VehicleServiceRule rule) { Draft.SetRule(rule); return OnChanged.InvokeAsync(); }
    /// <summary>
    /// Text that does not parse as an int leaves the draft unchanged, yet OnChanged is still
    /// raised.
    /// </summary>
    private Task PickKm(ChangeEventArgs e) { if (int.TryParse(e.Value?.ToString(), out var km)) Draft.SetWarnKm(km); return OnChanged.InvokeAsync(); }
    private Task PickDays(ChangeEventArgs e) { if (int.TryParse(e.Value?.ToString(), out var d)) Draft.SetWarnDays(d); return OnChanged.InvokeAsync(); }
    private Task SetOffice(PropertyPlaceDto place, bool on) { Draft.SetOffice(place, on); return OnChanged.InvokeAsync(); }
    private Task SetRemoved(PropertyPlaceDto place, bool removed) { Draft.SetRemoved(place, removed); return OnChanged.InvokeAsync(); }
    private Task RemoveNewOffice(AddOfficeRequest office) { Draft.RemoveNewOffice(office); return OnChanged.InvokeAsync(); }

    /// <summary>
    /// A fresh request is created on every start so a cancelled entry is not reused; _focusOffice
    /// asks OnAfterRenderAsync to focus the input.
    /// </summary>
    private void StartOffice() { _addingOffice = true; _office = new AddOfficeRequest(); _officeAddress = null; _officeProblem = null; _focusOffice = true; }
    /// <summary>
    /// Typed values stay in _office but stop counting as typing, because _addingOffice is now
    /// false.
    /// </summary>
    private void CancelOffice() { _addingOffice = false; _officeProblem = null; }

    private async Task ConfirmOffice()
    {
        // the typed address is stored on the place as well; without one the place has no address
        _office.AddressLine1 = _office.Suburb = _office.City = _office.PostCode = null;
        _office.Latitude = _office.Longitude = null;
        var typed = _officeAddress;
        if (!string.IsNullOrEmpty(typed))
        {
            AddressDetailsDto? hit = null;
            try
            {
                // The geocoder is asked for structured details of the typed text.
                hit = await Api.GeocodeDetailsAsync(typed);
            }
            catch (Exception)
            {
                // a lookup that fails takes the address as typed
            }

            _office.AddressLine1 = hit?.AddressLine1 ?? typed;
            _office.Suburb = hit?.Suburb;
            _office.City = hit?.City;
            _office.PostCode = hit?.PostCode;
            _office.Latitude = hit?.Latitude;
            _office.Longitude = hit?.Longitude;
        }

        // AddOffice returns problem text on rejection; the form then stays open, showing that
        // text.
        _officeProblem = Draft.AddOffice(_office);
        if (_officeProblem is null)
        {
            _addingOffice = false;
            await OnChanged.InvokeAsync();
        }
    }

    private async Task OnOfficeKey(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") await ConfirmOffice();
        else if (e.Key == "Escape") CancelOffice();
    }

    private Task SetActive(PropertyRepairerDto repairer, bool active) { Draft.SetActive(repairer, active); return OnChanged.InvokeAsync(); }
    private Task RemoveAdded(string name) { Draft.RemoveAdded(name); return OnChanged.InvokeAsync(); }

    private void StartAdd() { _adding = true; _newName = string.Empty; _addProblem = null; _focusAdd = true; }
    /// <summary>
    /// _newName is kept but no longer reported, since _adding is false.
    /// </summary>
    private void CancelAdd() => (_adding, _addProblem) = (false, null);

    private async Task ConfirmAdd()
    {
        // The draft validates the name; a problem keeps the form open and skips OnChanged.
        _addProblem = Draft.Add(_newName);
        if (_addProblem is not null) return;
        _adding = false;
        await OnChanged.InvokeAsync();
    }

    private async Task OnAddKey(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") await ConfirmAdd();
        else if (e.Key == "Escape") CancelAdd();
    }

    /// <summary>Pulls the focus onto whichever add form just opened, so Enter goes to it.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Each flag is cleared before awaiting so a later render does not refocus, and focus
        // failures are swallowed; if both forms asked in the same pass, the repairer input is
        // focused last.
        if (_focusOffice && _addingOffice) { _focusOffice = false; try { await _officeInput.FocusAsync(); } catch { } }
        if (!_focusAdd || !_adding) return;
        _focusAdd = false;
        try { await _addInput.FocusAsync(); } catch { }
    }
}
