/*
 * Holds the form state for adding one item to a DSS sheet or editing one already there, and turns
 * it into a single API call on finish. The constructor arguments seed every field. An existing
 * item supplies its type, dates, wording and processed mark. A new item starts on today's date,
 * with a house picked only when exactly one is offered. Each setter stores its value and calls
 * Notify, and Problem, CanNext and IsDirty are worked out afresh from the current values on each
 * read. FinishAsync branches on whether an item existed: a new one is added for the area's region,
 * month and year, and an existing one has only its wording and processed mark sent.
 */
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Payments.Workflows;

/// <summary>
/// Adds an item to a DSS sheet, or edits the one on it.
///
/// An item already on the sheet may only have its wording changed and be marked as processed.
/// A person adding one may say which house it is about and which resident it concerns.
/// </summary>
public sealed class DssItemWorkflow(
    IRaldalioApiClient api,
    GenerateRegionalDssRequest area,
    DssCommentSheetItemDto? existing,
    IReadOnlyList<DssResidentDto> residents,
    IReadOnlyList<RegionalDssSiteSummaryDto> houses,
    bool readOnly,
    bool residentsFailed = false) : WfWorkflow
{
    public bool ReadOnly { get; } = readOnly;
    /// <summary>
    /// Decided once by the constructor's item, so a workflow never switches between adding and
    /// editing.
    /// </summary>
    public bool IsNew => existing == null;
    public DssCommentSheetItemDto? Existing => existing;
    public IReadOnlyList<DssResidentDto> Residents { get; } = residents;
    public IReadOnlyList<RegionalDssSiteSummaryDto> Houses { get; } = houses;
    public bool ResidentsFailed { get; } = residentsFailed;

    /// <summary>
    /// An existing item keeps its own type, but the update request does not carry it, so a change
    /// here only matters for a new item.
    /// </summary>
    public DssEventType EventType { get; private set; } = existing?.EventType ?? DssEventType.CommentSheetItem;
    public int? ClientId { get; private set; }
    /// <summary>
    /// With one house it is chosen for the user, for example houses[0].SiteId. With none or
    /// several, it stays null until a resident or house is picked, and Problem blocks finishing
    /// until then.
    /// </summary>
    public int? HouseId { get; private set; } = houses.Count == 1 ? houses[0].SiteId : null;
    public string StartDate { get; private set; } = TerminalInput.DateText(existing?.EventDate ?? DateTime.Today);
    public string EndDate { get; private set; } = TerminalInput.DateText(existing?.EndDate);
    public string Description { get; private set; } = existing?.Description ?? "";
    public bool Processed { get; private set; } = existing?.Processed ?? false;

    public void SetEventType(DssEventType v) { EventType = v; Notify(); }
    /// <summary>
    /// Picking a resident also moves the house to that resident's. Clearing the resident clears
    /// ClientId but leaves the house as it was.
    /// </summary>
    public void SetResident(DssResidentDto? r) { ClientId = r?.ClientId; if (r != null) HouseId = r.HouseId; Notify(); }
    public void SetHouse(int? v) { HouseId = v; Notify(); }
    public void SetStartDate(string v) { StartDate = v; Notify(); }
    public void SetEndDate(string v) { EndDate = v; Notify(); }
    public void SetDescription(string v) { Description = v; Notify(); }
    public void SetProcessed(bool v) { Processed = v; Notify(); }

    /// <summary>What is wrong with it, or null.</summary>
    public string? Problem
    {
        get
        {
            // For an existing item only the trimmed wording's length is checked, against 1000
            // characters, because the dates, house and resident are not sent on update.
            if (existing != null)
                return Description.Trim().Length > 1000 ? "The description is too long (1000 characters at most)." : null;

            if (HouseId == null) return "Choose the resident, or the house the item is about.";
            // The result is not tested, so start may come through as null when StartDate does not
            // parse, and it is handed to DssLeaveText.AddItemError as it is.
            TerminalInput.TryDate(StartDate, out DateTime? start);
            if (!TerminalInput.TryDate(EndDate, out DateTime? end)) return "Enter the end date, or leave it blank.";
            string error = DssLeaveText.AddItemError(Description, start, end);
            // AddItemError reports no problem with an empty string, which becomes null so that
            // CanNext can test for null.
            return error.Length == 0 ? null : error;
        }
    }

    public override string Eyebrow => "DSS sheets";
    public override string Title => ReadOnly ? "Sheet item" : IsNew ? "Add an item" : "Edit item";
    public override IReadOnlyList<string> StepNames => [Title];
    public override string FinishLabel => IsNew ? "Add item" : "Save changes";
    public override bool Wide => false;

    public override string Rule => ReadOnly
        ? "You can read this item but not change it."
        : IsNew
            ? "An item you add by hand stays on the sheet as you wrote it. The sheet follows the records, and leaves hand-added items alone."
            : "Only the wording and whether it is processed can change. Once you change the wording it is kept, and the sheet says if the records change after.";

    public override bool CanNext => !ReadOnly && Problem == null;
    /// <summary>
    /// An item on the sheet is dirty when its wording or processed mark moved; a new one once
    /// anything was typed or picked.
    /// </summary>
    public override bool IsDirty => !ReadOnly && (existing != null
        ? Description != (existing.Description ?? "") || Processed != existing.Processed
        : ClientId != null || Description.Length > 0 || EndDate.Length > 0);
    public override string DiscardLine => IsNew ? "This item has not been added." : "Your changes to this item have not been saved.";

    protected override async Task FinishAsync()
    {
        if (existing == null)
        {
            // The dates are parsed again from the text fields. HouseId!.Value rests on Problem
            // having returned null, which needs a house.
            TerminalInput.TryDate(StartDate, out DateTime? start);
            TerminalInput.TryDate(EndDate, out DateTime? end);

            var request = new AddAreaDssItemRequest
            {
                Region = area.Region,
                Month = area.Month,
                Year = area.Year,
                HouseId = HouseId!.Value,
                EventType = EventType,
                ClientId = ClientId,
                EventDate = start!.Value,
                EndDate = end,
                Description = Description.Trim(),
            };

            // A new item finishes with no id. When RunAsync returns false, Done is not called and
            // the workflow stays open.
            if (await RunAsync(() => api.AddAreaDssItemAsync(request))) Done(null);
        }
        else
        {
            // Only the trimmed wording and the processed mark go out; the type, dates, house and
            // resident of an existing item cannot change.
            var update = new UpdateDssCommentSheetItemRequest
            {
                Description = Description.Trim(),
                Processed = Processed,
            };

            if (await RunAsync(() => api.UpdateDssSheetItemAsync(existing.Id, update))) Done(existing.Id);
        }
    }
}
