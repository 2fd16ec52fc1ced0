/*
 * Builds this editor's forms for a service line's funding and for the meeting places on a person's
 * record. Each Build method returns false when its form cannot be offered. Otherwise it sets the
 * head, adds rows to Items, and stores in _commit an async step that checks the fields, calls the
 * API client, and returns null when done. The planned purchase commit and the funding commits,
 * apart from the delete confirmation, return a message when a check fails. All the funding commits
 * return a message when the call fails. The services-purchased, rates and administration
 * percentage forms read the funding that SetLineFunding cached per line, so that call must come
 * first. The place forms look places up in _places by the id's string form, and the place form
 * keeps its state in a MeetingPlaceForm that its layout and save share.
 */
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Client;
using Raldalio.Core.Entities.Tenant.Clients;
using Raldalio.Core.Funding;
using System.Linq;
using System.Text.Json;
using EvtaRel.UI.Profile;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    private bool BuildPlannedForm(int serviceLineId, PlannedPurchaseDto? record)
    {
        // A line id of zero means there is no line to attach the purchase to, so no form is
        // offered.
        if (serviceLineId == 0 || !CanChangePlannedPurchases)
        {
            return false;
        }

        // A null record means adding; otherwise the same form edits that record and saves it
        // through the update call.
        var isNew = record is null;
        MarkAdd(isNew);
        if (isNew)
        {
            SaveLabel = "Add this purchase";
        }

        SetHead(
            "Planned purchase",
            isNew
                ? "What the plan says this funding is for. Nothing comes off what is left to spend until a claim is made."
                : record.Name + " · " + record.CategoryDisplay,
            null);

        // The text field takes the existing name or null for a new purchase; `name.Blank` is read
        // at commit as null when nothing usable was entered.
        var name = new TextField("Purchase", record?.Name, true);
        var description = new AreaField("Description", record?.Description, required: false);

        // Alcohol and Drugs is not offered for a new choice. It is kept only where
        // the record already has it, so opening and saving does not quietly change it.
        var categories = record is not null && record.Category == PurchaseCategory.AlcoholAndDrugs
            ? PurchaseCategories.Append(PurchaseCategory.AlcoholAndDrugs).ToArray()
            : PurchaseCategories;
        // The options come from the same `categories` array that the commit indexes, so a selected
        // index maps straight back to its category, including an appended Alcohol and Drugs.
        var category = new SelectField(
            "Category",
            categories.Select(PurchaseText.Category).ToList(),
            record is null ? null : PurchaseText.Category(record.Category));
        // The amount is shown with two decimals, so 22 opens as "22.00" and round-trips through
        // TryDecimal unchanged.
        var amount = new TextField("Amount", record?.Amount.ToString("0.00"), true,
            hint: "Per the frequency beside it.");
        var frequency = new SelectField(
            "Frequency",
            PurchaseFrequencies.Select(PurchaseText.Frequency).ToList(),
            PurchaseText.Frequency(record?.Frequency ?? PurchaseFrequency.OneOff), false, null, null, true);
        // The state row is built for every record but only added for an existing one, so a new
        // purchase never shows it.
        var state = new SelectField("State", ["Active", "Stopped"],
            record?.IsActive == false ? "Stopped" : "Active",
            false, null, "Stopped keeps the record — the plan's history stands.", true);

        Items.Add(new FieldRow(name));
        Items.Add(new FieldRow(description));
        Items.Add(new FieldRow(category));
        Items.Add(new FieldRow(amount, frequency));
        if (!isNew)
        {
            Items.Add(new FieldRow(state));
        }

        if (record is { FromPlanReview: true })
        {
            Items.Add(new NoteLine(
                "This purchase came from a MyPlan review, which owns its life-domain tagging. Changing it here does not touch the plan."));
        }

        _commit = async () =>
        {
            if (name.Blank is null) return "Give the purchase a name.";
            if (category.SelectedIndex < 0) return "Pick a category.";

            // A value that does not parse or is below zero is refused; zero itself is accepted.
            if (!TryDecimal(amount.Value, out var per) || per < 0)
            {
                return "An amount reads like 22.00.";
            }

            var body = new SavePlannedPurchaseRequest
            {
                Name = name.Blank!,
                Description = description.Value,
                Category = categories[category.SelectedIndex],
                Amount = per,
                Frequency = PurchaseFrequencies[Math.Max(0, frequency.SelectedIndex)],
                // A new purchase is active by construction; the chip only matters
                // on a record that already exists.
                IsActive = isNew || state.Selected != "Stopped",
            };

            try
            {
                if (record is null)
                {
                    await _apiClient.CreatePlannedPurchaseAsync(serviceLineId, body);
                }
                else
                {
                    await _apiClient.UpdatePlannedPurchaseAsync(record.Id, body);
                }

                // Null is done here, exactly as every other editor reads it.
                return null;
            }
            catch (Exception exception)
            {
                // Any failure of the create or update call becomes a message from Said instead of
                // escaping the commit.
                return Said(exception);
            }
        };

        return true;
    }

    private bool BuildServicesPurchased(int serviceLineId)
    {
        // The cached funding must exist for this line, which only happens after SetLineFunding has
        // been called for it.
        if (!CanChangeServicesPurchased
            || !_lineFundings.TryGetValue(serviceLineId, out var funding)
            || !funding.PurchaseIsChoice)
        {
            // Only where the purchase is a choice is there anything to change.
            return false;
        }

        SetHead("Services purchased", LineName(funding),
            "Decides the agreement templates Generate offers and the support types an assessment can be started on.");

        // Only the ways of buying this line can be chosen, so the field cannot
        // offer something that is not on offer.
        var ways = ServicePurchaseRules.All.Where(p => funding.AllowedPurchases.HasFlag(p)).ToList();
        // Each chip's id is the flag's integer value, and a chip starts selected when the line
        // already buys that way.
        var chips = new ChipsField(
            "Services purchased",
            ways.Select(p => new ChipOption((int)p, ServicePurchaseRules.LabelOne(p),
                funding.PurchasedServices.HasFlag(p))),
            required: true);
        Items.Add(new FieldRow(chips));

        _commit = async () =>
        {
            // Selected ids are OR-ed back into one flag set; chips with ids 1 and 4, for example,
            // combine to 5. With nothing selected the result stays None.
            var set = chips.SelectedIds.Aggregate(ServicePurchase.None, (current, id) => current | (ServicePurchase)id);
            if (set == ServicePurchase.None)
            {
                return "Pick at least one service purchased.";
            }

            try
            {
                await _apiClient.SetServicesPurchasedAsync(serviceLineId, set);
                // Null is done here, as every other editor reads it; the page reloads.
                return null;
            }
            catch (Exception exception)
            {
                return Refused(exception);
            }
        };

        return true;
    }

    // Recorded as the funding is read, so a line already on screen opens
    // without a second call.
    public void SetLineFunding(ServiceLineFundingDto funding)
    {
        // A later call for the same line replaces the earlier funding, so the forms always build
        // from the most recent read.
        _lineFundings[funding.ServiceLineId] = funding;
    }

    private bool BuildRates(int serviceLineId)
    {
        if (!CanChangeRates || !_lineFundings.TryGetValue(serviceLineId, out var funding))
        {
            return false;
        }

        // A rate with no limit defined has no field.
        var configured = funding.Rates.Where(r => r.IsConfigured).ToList();
        // Rates are shown only when they are configured; when none are, the rates form is not
        // offered at all.
        if (configured.Count == 0)
        {
            return false;
        }

        // A rate without a limit says what is missing.
        var unset = funding.Rates.Where(r => !r.IsConfigured).Select(r => r.Label).ToList();
        // The head names one unset rate, or counts them when there are two or more; with none it
        // has no third line.
        var why = unset.Count switch
        {
            0 => null,
            1 => $"{unset[0]} has no limit set for {funding.ServiceTypeName}, so it cannot be entered here. An administrator sets the limits.",
            _ => $"{unset.Count} rates have no limit set for {funding.ServiceTypeName}, so they cannot be entered here. An administrator sets the limits.",
        };
        SetHead("Rates", LineName(funding), why);

        // Each rate knows its own limit type, so the field is a unit and a range
        // rather than a wording for every line. They are added two to a row.
        var fields = configured
            .Select(r =>
            {
                var kind = RateWords.Of(r.LimitType);

                // Each entry keeps its rate and wording beside its field, so the commit can check
                // and send the value against the right limit.
                return (r, kind, field: new TextField(
                    kind.Label,
                    RateWords.Typed(kind.Unit, r.Value),
                    true,
                    hint: RateWords.Between(kind, r.Floor, r.ReaderCeiling)));
            })
            .ToList();

        // Fields go two to a row and a lone last field gets its own row; five fields give rows
        // (0,1), (2,3) and (4).
        for (var row = 0; row < fields.Count; row += 2)
        {
            Items.Add(row + 1 < fields.Count
                ? new FieldRow(fields[row].field, fields[row + 1].field)
                : new FieldRow(fields[row].field));
        }

        // The setup fee run. Offered only while the line has a setup fee and
        // that fee is not in use.
        ToggleField? notDue = null;
        AreaField? notDueWhy = null;
        // The toggle needs a configured setup fee rate, and it is hidden while the fee is in use.
        if (configured.Any(r => r.LimitType == ServiceLimitType.SetupFee)
            && funding.SetupFeeState != SetupFeeState.InUse)
        {
            notDue = new ToggleField(
                "No setup fee due",
                funding.SetupFeeState == SetupFeeState.NotDue,
                "The setup fee run stops offering it. The fee stays on the card, so an agreement still prints it.");
            // The note opens with any reason already stored, and the text under it states the
            // 12-character minimum.
            notDueWhy = new AreaField(
                "Why no setup fee is due",
                funding.SetupFeeNotDueNote,
                "At least 12 characters",
                required: true);
            var notDueToggle = notDue;

            // Both rows are added only inside this branch, so notDue and notDueWhy stay null when
            // there is no setup fee to switch off.
            Items.Add(new FieldRow(notDue));

            // The reason shows only while the toggle is on.
            Items.Add(new FieldRow(notDueWhy) { When = () => notDueToggle.IsOn });
        }

        _commit = async () =>
        {
            var body = new SetRatesRequest();

            // The setup fee part of the request is filled only when the toggle was offered.
            if (notDue is not null && notDueWhy is not null)
            {
                var agreed = funding.SetupFeeState == SetupFeeState.NotDue;
                if (notDue.IsOn)
                {
                    // SetupFeeRules decides whether the note is acceptable; any problem it returns
                    // is shown and nothing is sent.
                    var refusal = SetupFeeRules.NoteProblem(notDueWhy.Value);
                    if (refusal is not null)
                    {
                        return refusal;
                    }

                    body.SetupFeeNotDue = true;
                    body.SetupFeeNotDueNote = notDueWhy.Value.Trim();
                }
                else if (agreed)
                {
                    // Turning the toggle off sends false only when the line was already marked not
                    // due. If it was never marked, neither setup fee property is set on the
                    // request.
                    body.SetupFeeNotDue = false;
                }
            }

            // Fields are checked in display order, and the first one that fails stops the commit
            // with its own message.
            foreach (var (rate, kind, field) in fields)
            {
                if (!TryRate(field.Value, out var value))
                {
                    // The example value follows the unit: money fields are shown with 38.5, and
                    // every other unit with 5.
                    return $"{kind.Label} reads like {RateWords.Typed(kind.Unit, kind.Unit == RateUnit.Money ? 38.5m : 5)}.";
                }

                // The range is offered in the hint and checked here too, so a
                // number is never sent that the server would refuse.
                if (!RateWords.Within(value, rate.Floor, rate.ReaderCeiling))
                {
                    return RateWords.OutOfLimit(kind, rate.Floor, rate.ReaderCeiling, funding.ServiceTypeName);
                }

                // Only values that passed both checks reach the request, so a refusal sends no
                // rates at all.
                body.Rates.Add(new RateValueRequest { LimitType = rate.LimitType, Value = value });
            }

            try
            {
                await _apiClient.SetServiceLineRatesAsync(serviceLineId, body);
                // Null is done here, as every other editor reads it; Close
                // reloads what the page was showing.
                return null;
            }
            catch (Exception exception)
            {
                return Refused(exception);
            }
        };

        return true;
    }

    private bool BuildAddAdminPercentage(int serviceLineId)
    {
        if (!CanChangeAdminPercentage || !_lineFundings.TryGetValue(serviceLineId, out var funding))
        {
            return false;
        }

        // With no limit set at all there is nothing to enter, and the head says so.
        var unbounded = funding.ReaderIsMoneyAuthority;
        // Two flags decide the form. When the reader is the money authority there is no range to
        // keep. When a limit is set, the floor and ceiling apply. When neither holds, the form
        // still opens but cannot save.
        var limited = funding.AdminPercentageLimitSet;

        var floor = funding.AdminPercentageFloor;
        var ceiling = funding.AdminPercentageCeiling;

        // The form is always an add. Existing percentages are removed through the delete form,
        // never edited.
        MarkAdd(true);
        SetHead(
            "Administration percentage",
            LineName(funding),
            !limited && !unbounded
                ? "No administration limit is set for " + funding.ServiceTypeName + ". An administrator sets it."
                : null);

        DateField start = new("Start date", null, true, "A Monday");

        // The range is named only where it binds the reader.
        TextField percentage = new("Percentage", null, true,
            hint: unbounded || !limited ? null : RateWords.Between(RateWords.Of(ServiceLimitType.AdminPercentage), floor, ceiling));

        Items.Add(new FieldRow(new LockedField("Service line", LineName(funding))));
        Items.Add(new FieldRow(start, percentage));

        _commit = async () =>
        {
            // With neither a limit nor money authority, saving is refused with the same words the
            // head shows.
            if (!limited && !unbounded)
            {
                return "No administration limit is set for " + funding.ServiceTypeName + ". An administrator sets it.";
            }

            // The date must both parse and be present, since an empty box can parse to no day.
            if (!start.TryParse(out var day) || day is null)
            {
                return "Enter the start date.";
            }

            if (day.Value.DayOfWeek != DayOfWeek.Monday)
            {
                return "The start date must be a Monday.";
            }

            // TryRate accepts "10", "10%" and "10.5"; a parsed value below zero is still refused.
            if (!TryRate(percentage.Value, out var value) || value < 0)
            {
                return "A percentage reads like 10.";
            }

            // A money authority skips the range check entirely, while anyone else must stay
            // between floor and ceiling.
            if (!unbounded && !RateWords.Within(value, floor, ceiling))
            {
                return RateWords.AdminPercentageRefusal(floor, ceiling, funding.ServiceTypeName);
            }

            try
            {
                await _apiClient.AddAdminPercentageAsync(serviceLineId,
                    new AddAdminPercentageRequest { Percentage = value, StartDate = day.Value });

                // Null is done here, as every other editor reads it; Close
                // reloads what the page was showing.
                return null;
            }
            catch (Exception exception)
            {
                return Refused(exception);
            }
        };

        return true;
    }

    private bool BuildDeleteAdminPercentage(int serviceLineId, int entryId)
    {
        // The pattern fails both when no entry has this id and when the entry is in use, so a
        // percentage already used by a claim never gets a delete form.
        if (!CanChangeAdminPercentage
            || !_lineFundings.TryGetValue(serviceLineId, out var funding)
            || funding.AdminPercentageHistory.FirstOrDefault(e => e.Id == entryId) is not { InUse: false } entry)
        {
            return false;
        }

        // Trailing zeros are dropped in invariant format, so 12.50 shows as "12.5%" and 10 shows
        // as "10%".
        var percentage = entry.Percentage.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "%";
        var from = Raldalio.Client.Funding.FundingText.Day(entry.StartDate);

        Confirm("Delete", "Delete this percentage", true);
        SetHead(percentage, "From " + from + " · no claim was calculated with it.",
            "Once a claim is calculated with it a percentage can no longer be deleted. Add a newer one instead.");
        Items.Add(new FieldRow(new LockedField("Percentage", percentage)));
        Items.Add(new FieldRow(new LockedField("From", from)));

        _commit = async () =>
        {
            try
            {
                await _apiClient.DeleteAdminPercentageAsync(serviceLineId, entryId);
                return null;
            }
            catch (Exception exception)
            {
                return Refused(exception);
            }
        };

        return true;
    }

    /// <summary>
    /// Every funding head and locked line label uses the service type's name.
    /// </summary>
    private static string LineName(ServiceLineFundingDto funding) =>
        funding.ServiceTypeName;

    // 15, 15.40, $15.40 and 15% all read as what is meant.
    private static bool TryRate(string? raw, out decimal value)
    {
        value = 0;
        // Dollar signs, percent signs and commas are stripped before parsing, so "$1,234.50"
        // becomes "1234.50" and parses as 1234.50.
        var text = (raw ?? "").Replace("$", "").Replace("%", "").Replace(",", "").Trim();
        // An empty or whitespace-only input is refused before parsing. NumberStyles.Number still
        // lets a sign through, so "-5" parses and the callers' own checks must refuse it.
        return text.Length > 0 && decimal.TryParse(text, System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.InvariantCulture, out value);
    }
/// <summary>Whether the access codes on a meeting place can be changed here.</summary>
public bool CanChangeAccessCodes { get; set; }

private bool BuildPlaceArchive(UserDetailDto user, string key)
{
    // The key is compared with the id's string form, so a key that is not an id simply finds
    // nothing.
    var place = _places.FirstOrDefault(p => p.Id.ToString() == key);
    // Only places attached to a person can be archived from here.
    if (place is null || place.UserId is null)
    {
        return false;
    }

    // The postcode is appended with a space only when it is non-empty.
    var address = place.DisplayAddress + (place.PostCode is { Length: > 0 } postCode ? $" {postCode}" : "");
    // The preferred name is used when it has text; otherwise the first name is used.
    var person = user.PreferredName is { Length: > 0 } preferredName ? preferredName : user.FirstName;

    Confirm("Archive", "Archive this address", false);
    SetHead(
        place.DisplayTitle,
        $"{address} — on {person}'s record.",
        "Archiving keeps the address on every past shift and every roster it appears on. A deleted address would leave those pointing at nothing.");

    Items.Add(new FieldRow(new LockedField("Address", address)));
    Items.Add(new FieldRow(new LockedField("Type", place.AddressType.ToString())));
    Items.Add(new GroupHead("What changes"));
    // IsHome is tested before IsDefault, so a home address shows the home rule even when it is
    // also the primary place.
    Items.Add(new FieldRow(new LockedField("Primary place",
        place.IsHome
            ? "A home address is required. If this is the only one the archive is refused — add another home first."
            : place.IsDefault
                ? "The next address on the list becomes primary"
                : $"Unchanged — this is not {person}'s primary place")));
    Items.Add(new FieldRow(new LockedField("Past shifts and rosters", "Keep this address")));
    Items.Add(new FieldRow(new LockedField("This person's History", "Records the archive and the address")));

    // No exception is caught here, so a failed call leaves this commit by throwing rather than as
    // a returned message.
    _commit = async () =>
    {
        await _apiClient.DeleteMeetingPlaceAsync(place.Id);
        return null;
    };

    return true;
}

private bool BuildPlace(UserDetailDto user, string key)
{
    // The form needs the region and district lists already loaded, so it is not offered before
    // they arrive.
    if (_regions is null || _districts is null)
    {
        return false;
    }

    // The literal key "new" opens an empty form; any other key must match an existing place.
    var isNew = key == "new";
    var place = isNew ? null : _places.FirstOrDefault(p => p.Id.ToString() == key);
    if (!isNew && place is null)
    {
        return false;
    }

    // A place found by key that has no person on it is not editable here.
    if (place is { UserId: null })
    {
        // A place that is not on a person's record.
        return false;
    }

    IsWide = true;
    MarkAdd(isNew);
    SetHead(
        isNew ? "Add a meeting place" : place!.DisplayTitle,
        isNew ? "An address this person is met at." : "The address and how it is labelled.",
        "The primary place is the address the profile and the map action use.");
    if (!isNew)
    {
        // Only an existing place gets the Archive ending, and it carries the place's id in its
        // key.
        Ending("Archive", $"archive-place:{place!.Id}");
    }

    TextField name = new("Place name", place?.Name);
    var (type, typeValues) = EnumSelect<MeetingPlaceAddressType>("Type", place?.AddressType ?? MeetingPlaceAddressType.Resident, true);
    // The form's state, which the layout, the address reading and the save read again.
    var form = new MeetingPlaceForm { key = key, editor = this, user = user, place = place, isNew = isNew, name = name, type = type, typeValues = typeValues };

    AddressField address = new("Address", form.SuggestAsync, form.DetailsAsync, true,
        hint: "Start typing and pick the match.");
    if (place is not null)
    {
        // An existing place seeds the address field with its stored parts and coordinates, so it
        // opens already resolved.
        address.Seed(place.AddressLine1, place.Suburb, place.City, place.PostCode, place.Latitude, place.Longitude);
    }
    TextField line2 = new("Address line 2", place?.AddressLine2);

    // Not a box to fill in — read off the address.
    form.region = new("Region", place?.RegionName is { Length: > 0 } regionName ? regionName : "From the address",
        "Read from the address, and used to route work.");
    form.district = new("District", place?.DistrictName is { Length: > 0 } districtName ? districtName : "From the address");

    // When a pick in the address field resolves, the form's FillFromAddress runs on the result.
    address.Resolved = form.FillFromAddress;

    AreaField notes = new("Notes", place?.Notes,
        "Access instructions, parking, who to ask for.", required: false);
    // The `??` binds before the conditional, so a new place or a non-primary one opens on
    // PrimaryNo.
    SelectField isDefault = new("Primary place", YesNo, place?.IsDefault ?? false ? "Yes" : PrimaryNo, false);

    (form.address, form.line2, form.notes, form.isDefault) = (address, line2, notes, isDefault);
    form.changesCodes = CanChangeAccessCodes;
    // Code entries are built only when access codes may be changed; otherwise the list stays
    // empty.
    form.codes = form.changesCodes
        ? (place?.AccessCodes ?? [])
            .Select(c => MakeCodeEntry(c.Id, c.Kind, c.WhereItIs))
            .ToList()
        : [];

    form.Layout();
    // The snapshot is taken after every field has been assigned and laid out, so it records the
    // request as the place opened. A new place has no snapshot.
    form.opened = isNew ? null : JsonSerializer.Serialize(form.Request());
    _commit = form.SaveAsync;

    return true;
}

private static CodeEntry MakeCodeEntry(int? id, AccessCodeKind kind, string where)
{
    // The kind list follows AccessCodeWords.Order, and the entry opens on the label of its current
    // kind.
    SelectField forField = new("Code for",
        Raldalio.Core.Entities.Tenant.Clients.AccessCodeWords.Order.Select(Raldalio.Core.Entities.Tenant.Clients.AccessCodeWords.KindLabel).ToList(),
        Raldalio.Core.Entities.Tenant.Clients.AccessCodeWords.KindLabel(kind), false);

    // The box starts empty and says a code is already stored, rather than
    // showing it.
    SecretField code = new("Code", id is null, id is null ? null : "Leave blank to keep the current code");

    // The kind and location fields are wrapped with the DTO type and the AccessCodes name; the
    // secret code field is not wrapped.
    return new CodeEntry(
        id,
        NeverOfflineField.From(forField, typeof(MeetingPlaceDto), "AccessCodes"),
        code,
        NeverOfflineField.From(new TextField("Where it is", where, false,
            hint: "Short: left of the garage door, behind the meter box."), typeof(MeetingPlaceDto), "AccessCodes"));
}
}
