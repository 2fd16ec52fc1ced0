/*
 * Two single-step rate editors that run inside the shared WfWorkflow frame and are drawn by
 * RatesBody. Each copies its starting values into settable properties in the constructor and
 * reports IsDirty by comparing the current values with those originals. On finish, each sends one
 * save request through the API client inside RunAsync. If RunAsync reports failure the method
 * stops; otherwise a result whose Ok is true ends the workflow with Done and an id, and any other
 * result, including null, sets Failure and calls Notify.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Payments.Workflows;

/// <summary>Fund a place from a funder: a region and an identifier.</summary>
[WorkflowBody(typeof(RatesBody))]
public sealed class PlaceFundingWorkflow : WfWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly RatePlaceDto _place;
    private readonly RateFunderDto _funder;
    private readonly string _wasRegion;
    private readonly string _wasIdentifier;

    public PlaceFundingWorkflow(IRaldalioApiClient api, RatePlaceDto place, RateFunderDto funder, bool canRates, bool canIds)
    {
        _api = api;
        _place = place;
        _funder = funder;
        CanRates = canRates;
        CanIds = canIds;
        // Finds the place's existing link to this funder; with none, both region and identifier
        // start empty. The region id is held as invariant text, the same string form that
        // SetRegion receives; for example 7 becomes "7".
        var link = place.Funders.FirstOrDefault(f => f.FunderId == funder.Id);
        RegionId = _wasRegion = link?.FunderRegionId?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        Identifier = _wasIdentifier = link?.Identifier ?? "";
        Subtitle = funder.Name;
    }

    public override string Eyebrow => "Rates";
    public override string Title => _place.Name;
    public override IReadOnlyList<string> StepNames => ["The place"];
    public override string FinishLabel => "Save";
    public override bool Wide => false;
    public override string Rule => "The region prices service authorisations saved after the change; ones already saved keep their rate. With no region the place is priced at the funder's default region.";
    public override bool CanNext => IsDirty;
    /// <summary>
    /// The identifier is trimmed before it is compared with the original, so spaces added at either
    /// end do not count as a change. CanNext uses this check, so Save stays unavailable until
    /// something differs.
    /// </summary>
    public override bool IsDirty => RegionId != _wasRegion || Identifier.Trim() != _wasIdentifier;
    public override string DiscardLine => "Your changes will be lost.";

    /// <summary>What this user may do.</summary>
    public bool CanRates { get; }
    public bool CanIds { get; }
    /// <summary>
    /// Only the funder's active regions are offered, and a new list is built on each read.
    /// </summary>
    public IReadOnlyList<RateRegionDto> Regions => _funder.Regions.Where(r => r.IsActive).ToList();
    public string RegionId { get; private set; }
    public string Identifier { get; private set; }

    public void SetRegion(string v) { RegionId = v; Notify(); }
    public void SetIdentifier(string v) { Identifier = v; Notify(); }

    protected override async Task FinishAsync()
    {
        RateWriteResultDto? result = null;
        // An empty or non-numeric RegionId, or one not above zero, is sent as null, meaning the
        // place has no region. The identifier is sent untrimmed.
        if (!await RunAsync(async () => result = await _api.SavePlaceFundingAsync(_place.PlaceId, new SavePlaceFundingRequest
        {
            FunderId = _funder.Id,
            FunderRegionId = int.TryParse(RegionId, out var id) && id > 0 ? id : null,
            Identifier = Identifier,
        }))) return;

        // The comparison with true also covers a null result, which falls through to the failure
        // message.
        if (result?.Ok == true) Done(_place.PlaceId);
        else { Failure = result?.Problem ?? "The place was not saved."; Notify(); }
    }
}

/// <summary>Add a region to a funder, or change one. A region with services priced off it is made inactive, never deleted.</summary>
[WorkflowBody(typeof(RatesBody))]
public sealed class FunderRegionWorkflow : WfWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly RateFunderDto _funder;
    private readonly RateRegionDto? _region;

    public FunderRegionWorkflow(IRaldalioApiClient api, RateFunderDto funder, RateRegionDto? region)
    {
        _api = api;
        _funder = funder;
        _region = region;
        // With no region given, the fields start blank and not default but active, so an added
        // region begins in use.
        Name = region?.Name ?? "";
        Identifier = region?.Identifier ?? "";
        IsDefault = region?.IsDefault ?? false;
        IsActive = region?.IsActive ?? true;
        Subtitle = funder.Name;
    }

    public override string Eyebrow => "Rates";
    public override string Title => _region is null ? "Add a region" : _region.Name;
    public override IReadOnlyList<string> StepNames => ["The region"];
    public override string FinishLabel => _region is null ? "Add region" : "Save";
    public override bool Wide => false;
    public override string Rule => "The default region prices a place with no region of this funder. A region a place or rate names is set out of use, never deleted.";
    /// <summary>
    /// Next needs a non-blank name and at least one changed field; when adding a region, the empty
    /// starting name already blocks it.
    /// </summary>
    public override bool CanNext => Name.Trim().Length > 0 && IsDirty;
    /// <summary>
    /// Each field is compared untrimmed with the region's saved value, or with the add-mode
    /// starting values when there is no region.
    /// </summary>
    public override bool IsDirty => Name != (_region?.Name ?? "") || Identifier != (_region?.Identifier ?? "") || IsDefault != (_region?.IsDefault ?? false) || IsActive != (_region?.IsActive ?? true);
    public override string DiscardLine => "Your changes will be lost.";

    public string Name { get; private set; }
    public string Identifier { get; private set; }
    public bool IsDefault { get; private set; }
    public bool IsActive { get; private set; }

    public void SetName(string v) { Name = v; Notify(); }
    public void SetIdentifier(string v) { Identifier = v; Notify(); }
    public void ToggleDefault() { IsDefault = !IsDefault; Notify(); }
    public void ToggleActive() { IsActive = !IsActive; Notify(); }

    protected override async Task FinishAsync()
    {
        RateWriteResultDto? result = null;
        // A null region id asks for a new region; otherwise the existing region is updated with
        // all four fields.
        if (!await RunAsync(async () => result = await _api.SaveFunderRegionAsync(_region?.Id, new SaveFunderRegionRequest
        {
            FunderId = _funder.Id,
            Name = Name,
            Identifier = Identifier,
            IsDefault = IsDefault,
            IsActive = IsActive,
        }))) return;

        // The id comes from the result rather than from _region, so a newly added region finishes
        // with the id returned by the save.
        if (result?.Ok == true) Done(result.Id);
        else { Failure = result?.Problem ?? "The region was not saved."; Notify(); }
    }
}
