/*
 * Builds the profile editor's taxi forms: adding or editing a client's taxi account with its
 * voucher cards, confirming an account's archive, and adding or changing a taxi booking. It also
 * has helpers that keep a typed address among the client's places and post desktop notices for
 * bookings. Each builder fills the shared Items list with rows whose When predicates are checked
 * as the form is shown, sets the heading, and assigns _commit (for bookings also _refuse and
 * _addStatus) as closures over its fields, so later checks and saves read the values current at
 * that time. A builder returns false before adding any rows when taxis may not be changed, the
 * taxi data is not loaded, or the booking can no longer change. The booking save first keeps any
 * ticked places, then updates the booking, confirms a standing booking or creates a single one,
 * and raises a notice.
 */
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Client.Profile;
using Raldalio.Client.Import;
using Raldalio.Core.Time;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// Every menu's form, built fresh for one editor and wired to its own fields.
/// </summary>
public sealed partial class ProfileEditor
{
    // -----------------------------------------------------------------------
    // The forms
    // -----------------------------------------------------------------------

    /// <summary>
    /// The tick that adds a typed place to the client's places. Picking an
    /// address that matches a place already kept selects that place instead.
    /// </summary>
    private TaxiPlaceKeep TaxiKeepPlace(string first, SelectField picker, AddressField address, List<(string Name, TaxiPlaceDto Parts)> clientPlaces)
    {
        // The toggle starts off. The returned keep also carries Matched and Added, which the
        // booking form's visibility checks and its later save read.
        var keep = new TaxiPlaceKeep(new ToggleField(
            "Add it to " + first + "'s places", false,
            "So the next booking can pick it. Give it a name, such as the hospital."));
        // The handler already on the field is captured so the new one runs it first rather than
        // replacing it.
        var pickAddress = address.Resolved;
        address.Resolved = picked =>
        {
            pickAddress?.Invoke(picked);
            // When the picked street line matches a kept place, the picker switches to that place
            // and Matched is set, which hides the keep toggle. When it does not match, the method
            // returns early and any Matched value set earlier stays as it was.
            if (TaxiConfirmationRules.MatchPlace(picked.Line1, clientPlaces) is not { } name) return;
            keep.Matched = name;
            picker.Set(name);
        };
        return keep;
    }

    /// <summary>
    /// Adds the place to the client's places once and returns its option in
    /// <see cref="TaxiPlaceKeep.Added"/>, or says why it could not be added.
    /// Does not throw.
    /// </summary>
    private async Task<(string? label, string? refuse)> AddTaxiPlaceAsync(UserDetailDto user, TaxiPlaceKeep keep,
        TextField name, AddressField address, string what)
    {
        // Once Added is set the place is not created again. A save retried after a later step
        // fails therefore does not add the same place twice.
        if (keep.Added is { } done) return (done, null);
        var named = name.Blank;
        // A name that Blank gives as null refuses the add. The message names the kind of place
        // passed in as what, such as "pick-up".
        if (named == null) return (null, $"Give the {what} a name to add it to {TaxiFirst(user)}'s places.");
        try
        {
            // Region and district ids are found by exact name match in the loaded lists. A list
            // that is not loaded, or a name that matches nothing, sends a null id.
            await _apiClient.CreateMeetingPlaceAsync(user.Id, new MeetingPlaceRequest
            {
                AddressType = MeetingPlaceAddressType.Other,
                Name = named,
                AddressLine1 = address.Line1,
                Suburb = address.Suburb,
                City = address.City,
                PostCode = address.PostCode,
                RegionId = (_regions ?? new()).FirstOrDefault(r => r.Name == address.Region)?.Id,
                DistrictId = (_districts ?? new()).FirstOrDefault(d => d.Name == address.District)?.Id,
                Latitude = address.Latitude,
                Longitude = address.Longitude,
            });
        }
        catch (Exception ex)
        {
            // The exception becomes the refusal text instead of propagating. Added stays unset, so
            // the next save tries the add again.
            return (null, $"The {what} could not be added to {TaxiFirst(user)}'s places, so the booking was not recorded. {ex.ToUserMessage()}");
        }
        // Blank parts are left out of the label. For example, line "12 Main St", an empty suburb
        // and city "Hamilton" give "12 Main St, Hamilton", which PlaceOption pairs with the name.
        keep.Added = TaxiRules.PlaceOption(named, string.Join(", ", new[] { address.Line1, address.Suburb, address.City }.Where(s => !string.IsNullOrWhiteSpace(s))));
        return (keep.Added, null);
    }

    /// <summary>
    /// The booking form passes openOnly as true, so only the places ClientPlaces treats as open are
    /// offered there.
    /// </summary>
    private List<(string Name, TaxiPlaceDto Parts)> TaxiClientPlaces(bool openOnly)
        => TaxiRules.ClientPlaces(_places, openOnly);

    /// <summary>One read-only place, under its own heading.</summary>
    private void AddTaxiPlace(string heading, string line, TaxiPlaceDto? parts)
    {
        // With no structured parts, only the one-line address shows, as prose. With parts, the
        // Place row appears only for a non-empty name, and any missing street, suburb, city or
        // postcode reads "Not recorded".
        Items.Add(new GroupHead(heading));
        if (parts == null)
        {
            Items.Add(new FieldRow(new LockedField("Address", line) { Prose = true }, null));
            return;
        }
        if (parts.Name is { Length: > 0 })
            Items.Add(new FieldRow(new LockedField("Place", parts.Name), null));
        Items.Add(new FieldRow(new LockedField("Street", parts.Street ?? "Not recorded"),
            new LockedField("Suburb", parts.Suburb ?? "Not recorded")));
        Items.Add(new FieldRow(new LockedField("City", parts.City ?? "Not recorded"),
            new LockedField("Postcode", parts.Postcode ?? "Not recorded")));
    }

    /// <summary>
    /// For example, phone and email that Contact joins, account " A12 " and notes "Ring first" give
    /// contact · "Our account A12" · "Ring first". An empty contact is left out, and a blank
    /// account number reads "No account number of ours".
    /// </summary>
    private static string TaxiCompanySummary(string? phone, string? email, string accountNumber, string? bookingNotes)
    {
        var parts = new List<string>();
        var contact = TaxiRules.Contact(phone, email);
        if (contact is { Length: > 0 }) parts.Add(contact);
        parts.Add(string.IsNullOrWhiteSpace(accountNumber) ? "No account number of ours" : $"Our account {accountNumber.Trim()}");
        if (!string.IsNullOrWhiteSpace(bookingNotes)) parts.Add(bookingNotes.Trim());
        return string.Join(" · ", parts);
    }

    /// <summary>The fields for one voucher card on an account, loaded from it.</summary>
    private sealed record TaxiCardEntry(TextField Number, SelectField State, DateField Since);

    /// <summary>
    /// A null card makes an empty slot: no number, the label of the default state, and no date.
    /// </summary>
    private static TaxiCardEntry MakeTaxiCard(TaxiVoucherCardDto? card) => new(
        new TextField("Card number", card?.CardNumber, false),
        new SelectField("State", [.. TaxiRules.CardStates.Select(s => s.Label)], TaxiRules.CardStateLabel(card?.State ?? default), false),
        new DateField("Since", card?.StateDate, false, "When it was lost, cancelled or handed back."));

    /// <summary>
    /// Returns false when taxi accounts may not be changed or the taxi data is not loaded.
    /// Otherwise it lays out the account form and sets _commit, and adds _addStatus when adding or
    /// an archive ending when editing.
    /// </summary>
    private bool BuildTaxiAccount(UserDetailDto user, TaxiAccountDto? account)
    {
        if (!CanChangeTaxiAccounts || _taxis == null) return false;
        bool adding = account == null;
        var first = TaxiFirst(user);
        // Only companies that are not archived are offered. An edited account whose company is not
        // among them has its name put first, so its current pick still shows.
        var offered = _taxiCompanies.Where(c => !c.IsArchived).ToList();
        var names = offered.Select(c => c.Name).ToList();
        if (account != null && !names.Contains(account.CompanyName)) names.Insert(0, account.CompanyName);
        // SettingUp compares the pick with this exact text, so the two strings must stay the same.
        if (adding) names.Add("Set up a new company…");
        var company = new SelectField("Company", names, account?.CompanyName, true, null, adding ? "From People › Taxi companies, or set one up here." : "From People › Taxi companies.");
        // The gloss shows the picked company's contact, account and notes. It is null for the kept
        // name of a company that is not offered, and for the set-up option.
        var summary = new GlossField("From the company", company, c =>
        {
            var detail = offered.FirstOrDefault(o => o.Name == c);
            return detail == null ? null : TaxiCompanySummary(detail.Phone, detail.Email, detail.AccountNumber, detail.BookingNotes);
        }, "Follows what you pick above", "Changed in People › Taxi companies");
        var newName = new TextField("Company name");
        var newPhone = new TextField("Company phone");
        var newEmail = new TextField("Company email", null, false, null, "Optional", ReadsAsEmail);
        var newAccount = new TextField("Our account number", null, false, null, "The account the company charges us under. Every client on it shares it.");
        var reference = new TextField("Reference", account?.Reference, true, null, "What the company charges against for " + first + ", such as the cost centre.");
        // An existing budget shows with two decimals in the invariant culture, so 120.5 shows as
        // "120.50". The check shows ReadBudget's refusal through the error name.
        var budget = new TextField("Budget", account?.Budget?.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), false, null, "Optional. The amount agreed for taxis on this account.",
            text => TaxiRules.ReadBudget(text).error);
        var note = new AreaField("Notes", account?.Note, "Kept word for word: the van or the driver " + first + " needs, who to ring.") { Verbatim = true };
        // Counts the live accounts other than this one. The primary toggle is shown and sent only
        // when there is at least one.
        int others = _taxis.Accounts.Count(a => !a.IsArchived && a.Id != account?.Id);
        var primary = new ToggleField("Primary account", account?.IsPrimary ?? false, TaxiRules.PrimaryHint(first));
        var cards = account?.Cards.Select(MakeTaxiCard).ToList() ?? new();
        // The form always opens with at least one card slot, even for an account that has no
        // cards.
        if (cards.Count == 0) cards.Add(MakeTaxiCard(null));
        // RedrawCards clears Items before laying the form out, so it runs before anything else
        // adds rows.
        RedrawCards();
        if (adding)
        {
            MarkAdd(true);
            SetHead("Taxi account", "How taxis are charged for " + first + " with one company.", "A company set up here joins People › Taxi companies, for every client.");
            // While adding, a status appears when the typed new company name is already on file.
            // The save then uses that company and sends no new one.
            _addStatus = () => TypedCompanyIsKnown() ? "Starting from " + company.Text + " rather than the one you typed." : null;
        }
        else
        {
            // Editing means account is not null here. The archive ending's key carries the account
            // id.
            SetHead(account!.CompanyName, TaxiRules.AccountLabel(account), null);
            Ending("Archive", $"archivetaxiaccount:{account.Id}");
        }

        // The save returns null when it succeeds and a refusal message otherwise. Removed cards
        // are archived first, so a failure there stops the save before the account is written.
        _commit = async () =>
        {
            // Archive the cards the worker took out.
            if (account != null)
            {
                // Each card that was saved but whose number is no longer on the form is sent with
                // its state and date, under the account's company id when that company is offered,
                // or under the company name alone.
                var archive = RemovedTaxiCards(account).Select(c =>
                {
                    // Every archived card is sent with the account's own company id and name, or
                    // just the account's company name when that company is not offered.
                    var detail = offered.FirstOrDefault(o => o.Name == account.CompanyName);
                    return new TaxiVoucherCardRequest { CompanyId = detail?.Id, CompanyName = detail?.Name ?? account.CompanyName, CardNumber = c.CardNumber, State = TaxiRules.Card(c.State), StateDate = c.Since };
                }).ToList();
                // The cards call is made only when at least one card was taken out.
                if (archive.Count > 0)
                    try { await _apiClient.UpdateTaxiAccountCardsAsync(user.Id, account.Id, archive); }
                    catch (Exception ex) { return Refused(ex); }
            }
            // The request carries the account's whole card list, so a card taken out of the form is
            // not sent and leaves the account with the save.
            try
            {
                // Both the create and the update send a request built from the field values at the
                // moment of saving.
                if (adding) await _apiClient.CreateTaxiAccountAsync(user.Id, TaxiAccountRequest());
                else await _apiClient.UpdateTaxiAccountAsync(user.Id, account!.Id, TaxiAccountRequest());
            }
            catch (Exception ex) { return Refused(ex); }
            return null;
        };
        // The local functions below sit after the return. The closures assigned above call them
        // when they run.
        return true;

        // Only a new account can set up a company, and only while the set-up option is picked.
        bool SettingUp() => adding && company.Selected == "Set up a new company…";
        // A typed company that is already on file, found by its name.
        TaxiCompanyDto? TypedCompany() => SettingUp() && newName.Blank is { } typed
            ? offered.FirstOrDefault(o => string.Equals(o.Name.Trim(), typed, StringComparison.OrdinalIgnoreCase)) : null;
        // Feeds the status line shown while adding.
        bool TypedCompanyIsKnown() => TypedCompany() is not null;
        // The account's saved cards whose number no longer stands on the form.
        IEnumerable<(string CardNumber, TaxiVoucherCardState State, DateTime? Since)> RemovedTaxiCards(TaxiAccountDto saved) =>
            saved.Cards.Where(c => !cards.Any(k => string.Equals(k.Number.Blank, c.CardNumber.Trim(), StringComparison.Ordinal)))
                .Select(c => (c.CardNumber, c.State, c.StateDate));

        // The form laid out again: the company and what it says (a new company's own fields while one
        // is set up), the account's reference, budget and notes, the primary switch beside other
        // accounts, and a head and fields for each card, with a remove on each and an add at the end.
        void RedrawCards()
        {
            // Each add or remove of a card rebuilds every row from scratch, and then calls
            // WireFields again so the new rows are wired.
            Items.Clear();
            Items.Add(new FieldRow(company, null));
            // When predicates are checked at display time, so picking the set-up option swaps the
            // gloss for the new company's fields without a redraw.
            Items.Add(new FieldRow(summary, null) { When = () => !SettingUp() });
            Items.Add(new FieldRow(newName, newPhone) { When = SettingUp });
            Items.Add(new FieldRow(newEmail, newAccount) { When = SettingUp });
            Items.Add(new FieldRow(reference, budget));
            Items.Add(new FieldRow(note, null));
            if (others > 0) Items.Add(new FieldRow(primary, null));
            for (var i = 0; i < cards.Count; i++)
            {
                // The remove closure captures the entry, not its index. With three cards, removing
                // Card 1 removes that entry, and the redraw numbers the other two as Card 1 and
                // Card 2.
                var card = cards[i];
                Items.Add(new GroupHead($"Card {i + 1}", () => { cards.Remove(card); RedrawCards(); Edited(); }));
                Items.Add(new FieldRow(card.Number, null));
                Items.Add(new FieldRow(card.State, card.Since));
            }
            // The label reads "Add a card" once every card has been removed.
            Items.Add(new AddButton(cards.Count == 0 ? "Add a card" : "Add another card", () => { cards.Add(MakeTaxiCard(null)); RedrawCards(); Edited(); }));
            WireFields();
        }

        // The company is the offered one with the picked name, then one on file matching the typed
        // name, then the account's own CompanyId. NewCompany is sent only when none of these is
        // found and a company is being set up. Cards with a blank number are dropped, and a state
        // with no pick (index -1) is raised to the first state by Math.Max.
        SaveTaxiAccountRequest TaxiAccountRequest()
        {
            var known = offered.FirstOrDefault(o => o.Name == company.Selected) ?? TypedCompany();
            return new SaveTaxiAccountRequest
            {
                CompanyId = known?.Id ?? account?.CompanyId,
                NewCompany = known is null && SettingUp()
                    ? new SaveTaxiCompanyRequest { Name = newName.Value.Trim(), Phone = newPhone.Blank, Email = newEmail.Blank, AccountNumber = newAccount.Blank }
                    : null,
                Reference = reference.Blank,
                Cards = cards.Where(c => c.Number.Blank is not null).Select(c => new TaxiVoucherCardDto
                {
                    CardNumber = c.Number.Blank!,
                    State = TaxiRules.CardStates[Math.Max(0, c.State.SelectedIndex)].State,
                    StateDate = c.Since.Parsed,
                }).ToList(),
                Budget = TaxiRules.ReadBudget(budget.Value).Amount,
                Note = note.Blank,
                // Asked only beside another account; otherwise left for the service to settle.
                IsPrimary = others > 0 ? primary.IsOn : null,
            };
        }
    }

    private bool BuildArchiveTaxiAccount(string key)
    {
        // Gives null, and builds nothing, when accounts may not be changed or the key finds no
        // account.
        TaxiAccountDto? account = CanChangeTaxiAccounts ? TaxiAccount(key) : null;
        if (account == null) return false;
        // Sets the confirming action, labelled "Archive", for the form's button.
        Confirm("Archive", "Archive this account", false);
        SetHead(account.CompanyName, TaxiRules.AccountLabel(account), "It leaves the tab and the booking form. Nothing is deleted.");
        Items.Add(new FieldRow(new LockedField("Account", TaxiRules.AccountLabel(account)), null));
        // Shows the card CardInUse gives, or "None" when it gives none.
        Items.Add(new FieldRow(new LockedField("Voucher card", TaxiRules.CardInUse(account)?.CardNumber ?? "None"), null));
        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("Bookings made on it", "Stay as they were, naming this company"), null));
        Items.Add(new FieldRow(new LockedField("The company", "Stays in People › Taxi companies for other clients"), null));
        _commit = async () =>
        {
            // Archives under the account's own ClientId. Success returns null, and a failure
            // returns the refusal text.
            try { await _apiClient.ArchiveTaxiAccountAsync(account.ClientId, account.Id); return null; }
            catch (Exception ex) { return Refused(ex); }
        };
        return true;
    }

    /// <summary>
    /// Returns false when bookings may not be changed, the taxi data is not loaded, the booking is
    /// no longer changeable today, or there is no account label to offer. Otherwise it builds the
    /// whole booking form and its checks and save.
    /// </summary>
    private bool BuildTaxiBooking(UserDetailDto user, TaxiBookingDto? booking)
    {
        if (!CanChangeTaxiBookings || _taxis == null) return false;
        // Today's date from NzClock is the one reference day for changeability, defaults,
        // previews, clashes and holiday messages.
        DateTime today = NzClock.Now.Date;
        if (booking != null && !TaxiRules.IsChangeable(booking, today)) return false;
        var first = TaxiFirst(user);
        // All the client's accounts are listed, and labels is built from them index for index.
        var accounts = _taxis.Accounts.ToList();
        var labels = accounts.Select(TaxiRules.AccountLabel).ToList();
        // A booking's account is found by company name and an exact reference, with null read as
        // empty. So a booking with no reference matches an account whose reference is null or "".
        // With no match, a label is built from the booking's own company and reference.
        var bookedOn = booking == null ? null : accounts.FirstOrDefault(a => a.CompanyName == booking.CompanyName
            && string.Equals(a.Reference ?? "", booking.AccountReference ?? "", StringComparison.Ordinal))
            is { } matched ? TaxiRules.AccountLabel(matched) : TaxiRules.AccountLabel(booking.CompanyName, booking.AccountReference);
        // Only an edited booking can add a label here. For a new booking, labels stay
        // index-aligned with accounts, which the add status and the confirmation reading rely on.
        if (bookedOn != null && !labels.Contains(bookedOn)) labels.Insert(0, bookedOn);
        // No account and no booked-on label means there is nothing to book against.
        if (labels.Count == 0) return false;

        var starting = TaxiRules.StartingAccount(accounts);
        string? starts = starting == null ? null : TaxiRules.AccountLabel(starting);
        // The first pick is the booked-on label, then StartingAccount's label, then the only label
        // when there is exactly one. Otherwise nothing is picked.
        var account = new SelectField("Taxi account", labels, (bookedOn ?? starts) ?? (labels.Count == 1 ? labels[0] : null));
        var date = new DateField("Date", booking?.PickupAt.Date ?? today, true, null);
        // The check refuses any time ReadTime cannot read. The same rule refuses the save.
        var time = new TextField("Pick-up time", booking == null ? null : TaxiRules.Time(booking.PickupAt), true, null, "Such as 9:15am", text => TaxiRules.ReadTime(text) == null ? "Type the time as 9:15am or 14:30." : null);
        // A new booking starts on "Car". An existing booking with no vehicle starts with nothing
        // picked.
        var vehicle = new SelectField("Vehicle", [.. TaxiRules.Vehicles.Select(v => v.Label)], booking == null ? "Car" : booking.Vehicle is { } kind ? TaxiRules.VehicleLabel(kind) : null, false) { AsSegments = true };
        // The Total Mobility question is a tick: it notes whether the company
        // was told about the card.
        bool hasCard = _taxis.HasTotalMobilityCard;
        // The hint depends on whether a Total Mobility card is on record now.
        var totalMobility = new ToggleField("Taxi company told about the Total Mobility card",
            booking?.UsesTotalMobility ?? false,
            hasCard
                ? "Tick once you have told the company, so the card is used for this taxi."
                : "No card is recorded now.");
        var holidays = _taxis.PublicHolidays;
        // Holidays are reduced to date-only values. SkippedDays passes this set to the repeat
        // check while holidays are off.
        var holidayDays = holidays.Select(h => h.Date.Date).ToHashSet();
        // Booking on holidays always starts off, even when an existing booking is edited.
        var onHolidays = new ToggleField("Book on public holidays", false, null);

        // Only open places are offered, and a kept place is matched by its name.
        var clientPlaces = TaxiClientPlaces(true);
        var placeOptions = clientPlaces.Select(p => p.Name).ToList();
        var stored = booking?.PickupFrom;
        // A stored pick-up that names a kept place selects it. Any other stored text goes into the
        // typed place fields, with "Somewhere else" picked.
        bool onList = stored != null && placeOptions.Contains(stored);
        var fromOptions = placeOptions.Append("Somewhere else").ToList();
        // A new booking starts at the first kept place, or at "Somewhere else" when the client has
        // none.
        var from = new SelectField("Pick up from", fromOptions, booking == null ? placeOptions.FirstOrDefault() ?? "Somewhere else" : onList ? stored! : "Somewhere else");
        // fromParts is a function. The save calls it to read the typed place's parts at that
        // moment.
        var (fromName, fromAddress, fromParts) = TaxiPlaceFields("Pick-up", onList ? null : stored, onList ? null : booking?.PickupFromPlace);

        var storedTo = booking?.GoingTo;
        bool toListed = storedTo != null && placeOptions.Contains(storedTo);
        // Both ends share one option list. A new booking starts "Going to" at "Somewhere else",
        // because storedTo is null.
        var to = new SelectField("Going to", fromOptions, toListed ? storedTo! : "Somewhere else");
        var (toName, toAddress, toParts) = TaxiPlaceFields("Destination", toListed ? null : storedTo, toListed ? null : booking?.GoingToPlace);
        // Each keep chains its own handler onto the address field's Resolved, so picking a known
        // address selects the kept place.
        var fromKeep = TaxiKeepPlace(first, from, fromAddress, clientPlaces);
        var toKeep = TaxiKeepPlace(first, to, toAddress, clientPlaces);

        // Index 1 is the return trip. IsReturnTrip and the confirmation reading both depend on
        // that position.
        var trip = new SelectField("Trip", [.. TaxiRules.Trips], booking?.IsReturn ?? false ? "Return trip" : "One way", false) { AsSegments = true };
        var returnPickup = new TextField("Return pick-up", booking?.ReturnPickup, false, null, "A time, or Ring when ready");
        var number = new TextField("Booking number", booking?.BookingNumber, false, null, "The number the company gave, if any.");
        var returnNumber = new TextField("Return booking number", booking?.ReturnBookingNumber, false, null, "The number for the taxi back, if the company gave a second one.");
        var note = new AreaField("For whoever is with " + first, booking?.Note, "Such as: Van. The driver rings when they arrive.", false, null);
        // A standing booking is several taxis: how often it comes, until when,
        // and which days. A one-day booking leaves this off.
        var repeat = new SelectField("Repeats", [.. TaxiRules.RepeatChoices.Select(c => c.Label)], TaxiRules.RepeatChoices[0].Label, false, null, "For a standing booking with the company. Each taxi is recorded as its own booking.");
        var days = new ChipsField("Days", TaxiRules.Week.Select(w => new ChipOption(w.ToString(), w.ToString())), false, "The days the taxi comes.");
        // The last repeat day starts three months after today.
        var until = new DateField("Until", today.AddMonths(3), true, "The last day it comes, up to a year after the first.");
        // Editing a booking that is one in a series asks whether the change is
        // for this taxi or for the ones that follow.
        int later = booking == null ? 0 : TaxiRules.Later(booking, _taxis.Bookings);
        // Index 1 applies the change to this booking and the later ones. ChangingLater reads that
        // index.
        var which = new SelectField("Which bookings", ["This one", TaxiRules.AndLater(later)], "This one", false) { AsSegments = true };
        // Changing the repeat in place: move the last day to end it sooner, or
        // later to carry it on, and say how the company was told when it ends.
        var repeatEnd = new DateField("Repeat ends", booking?.Repeat?.LastDate, true, "The last day the taxi comes. Move it to end the repeat sooner or to carry it on.");
        // Starts with nothing picked. A save that ends a repeat sooner is refused until a choice
        // is made.
        var endTold = new SelectField("Cancelled with the company", [.. TaxiRules.Told.Select(t => t.Label)], null, true, null, "For the taxis after the new last day.");
        if (booking?.Repeat is { } current)
            Items.Add(new FieldRow(new LockedField("Repeats", TaxiRules.RepeatLine(current, today)), null));
        // The choice of which bookings to change appears only when later bookings follow this one.
        if (later > 0) Items.Add(new FieldRow(which, null));
        Items.Add(new FieldRow(account, null));
        Items.Add(new FieldRow(date, time));
        // Repeat fields appear only for a new booking. Repeating also requires the booking to be
        // null, so an edit never sends a new repeat.
        if (booking == null)
        {
            Items.Add(new FieldRow(repeat, null));
            Items.Add(new FieldRow(days, null) { When = () => Repeating() });
            Items.Add(new FieldRow(until, null) { When = () => Repeating() });
            Items.Add(new LiveNote(() => RepeatNote() ?? "", RepeatNoteTone));
            // Queued to run after the fields are wired, so its chained Edited handler wraps the
            // one in place at that point.
            _afterWire.Add(WireRepeatDays);
        }
        // A LiveNote whose function returns null shows as empty text.
        Items.Add(new LiveNote(() => ReturnTripNote() ?? "", () => "warn"));
        // The holiday toggle appears only while the single day, or any day of the repeat, falls on
        // a public holiday.
        Items.Add(new FieldRow(onHolidays, null) { When = () => HolidaysInRange() });
        Items.Add(new LiveNote(() => HolidayNote() ?? "", () => HolidayNoteTone()));
        Items.Add(new LiveNote(() => BookingWarning() ?? "", () => "warn"));
        // Moving a repeat's end is offered only for an existing repeat, and only while the change
        // applies to later bookings.
        if (booking?.Repeat != null)
        {
            Items.Add(new FieldRow(repeatEnd, null) { When = () => ChangingLater() });
            Items.Add(new LiveNote(() => RepeatEndNote(), () => RepeatEndTone()));
            Items.Add(new FieldRow(endTold, null) { When = () => RepeatEndsSooner() });
        }
        Items.Add(new FieldRow(from, null));
        Items.Add(new LiveNote(() => FromNote() ?? "", null));
        Items.Add(new FieldRow(fromName, null) { When = () => FromElsewhere() });
        Items.Add(new FieldRow(fromAddress, null) { When = () => FromElsewhere() });
        // Keeping is offered only for a typed address that was picked from the list and does not
        // match a kept place.
        Items.Add(new FieldRow(fromKeep.Toggle, null) { When = () => OfferKeepFrom() });
        Items.Add(new FieldRow(to, null));
        Items.Add(new LiveNote(() => ToNote() ?? "", null));
        Items.Add(new FieldRow(toName, null) { When = () => ToElsewhere() });
        Items.Add(new FieldRow(toAddress, null) { When = () => ToElsewhere() });
        Items.Add(new FieldRow(toKeep.Toggle, null) { When = () => OfferKeepTo() });
        // A booking with a cancelled part shows the trip locked as a return trip. IsReturnTrip
        // counts it as a return.
        if (booking?.CancelledPart is { } cancelled)
            Items.Add(new FieldRow(new LockedField("Trip", "Return trip",
                $"{TaxiRules.PartLabel(cancelled)} is cancelled."),
                new LockedField("Return pick-up", string.IsNullOrWhiteSpace(booking.ReturnPickup) ? "None" : booking.ReturnPickup!)));
        else
            Items.Add(new FieldRow(trip, returnPickup));
        Items.Add(new FieldRow(vehicle, null));
        Items.Add(new FieldRow(totalMobility, null) { When = () => ShowTotalMobility() });
        Items.Add(new FieldRow(number, null));
        Items.Add(new FieldRow(returnNumber, null) { When = () => IsReturnTrip() });
        Items.Add(new FieldRow(note, null));
        // An existing booking also shows its stamps, and every booking shows the client line.
        if (booking != null) AddTaxiBookingStamps(booking);
        SetTaxiClientLine(user);
        // The heading names the company of the account picked.
        HeadCompany = () => account.Text is { } shown && _taxis?.Accounts.FirstOrDefault(a => TaxiRules.AccountLabel(a) == shown) is { } chosen ? chosen.CompanyName : null;

        (string Name, byte[] Bytes)? confirmationFile = null;
        // Holds the document id from a successful standing confirm. ConfirmationUpload copies it
        // into Filed when it makes a new upload.
        Guid? confirmationFiled = null;
        // Cached, so a retried save sends the same upload object while the bytes are the same.
        TaxiConfirmationUpload? upload = null;
        // The built copy of the save (ProfileEditor.TaxiBooking.cs), over the fields above: it opens the dropped
        // confirmation, and its reading and checks are joined into the reading and save below.
        var form = new TaxiBookingForm
        {
            argq = this, user = user, booking = booking, today = today, first = first,
            accounts = accounts, bookedOn = bookedOn, account = account, date = date, time = time,
            hasCard = hasCard, totalMobility = totalMobility, onHolidays = onHolidays, clientPlaces = clientPlaces,
            from = from, fromName = fromName, fromAddress = fromAddress, fromParts = fromParts, fromKeep = fromKeep,
            to = to, toName = toName, toAddress = toAddress, toParts = toParts, toKeep = toKeep,
            trip = trip, returnPickup = returnPickup, number = number, returnNumber = returnNumber, note = note,
            repeat = repeat, days = days, until = until, repeatEnd = repeatEnd, endTold = endTold,
            argz = FromElsewhere, arha = ToElsewhere, rno = TypedPlace, argy = KeptPlace,
            arhg = Repeating, arhi = WeekDays, arhf = EveryWeeks, argx = SkippedDays,
            arhp = ChangingLater, arhm = HolidayOn, arhq = MovesRepeatEnd, arhs = RepeatEndsSooner,
            arhb = (elsewhere, address) => elsewhere() && address.IsConfirmed,
            arhd = IsReturnTrip, arhe = IsReturnTrip, argu = Vehicle, argw = ShowTotalMobility,
        };
        // Only a new booking gets the add status, the confirmation drop and the reading that fills
        // the fields.
        if (booking == null)
        {
            MarkAdd(true);
            SetHead("Taxi booking", "Book with the company first, by phone or online. This keeps the booking where everyone supporting " + first + " can see it.", null);
            // Block the save until the confirmation is read.
            _addStatus = () =>
            {
                // The save is blocked while a dropped file is still unread.
                if (_prefill?.PendingFile != null)
                    return "Read the company's confirmation before saving, so it is not filed without the booking and the booking goes in without the file.";
                // An index at or past accounts.Count points at a label with no saved account
                // behind it.
                return account?.SelectedIndex is { } picked && picked >= accounts.Count
                    ? "That account is not saved yet. Go back to Taxi accounts and fill it in, so its own dates and days are checked."
                    : null;
            };
            // Drop the company's confirmation here and the dates, times, places
            // and account are read from it.
            var prefill = new PrefillBlock(true, "Drop the company's confirmation of a standing booking, the email printed to PDF. The days, dates, times, places and account fill in below, and the file is kept with the booking.",
                null, "Start from the company's confirmation")
            {
                Opener = form.OpenConfirmationAsync,
                OpenFile = () => _prefill?.OpenAsync() ?? Task.FromResult<string?>(null)
            };
            // Kept on the editor, because the status, the refusal and ConfirmationUpload all read
            // it. Inserted at index 0, it sits above every other row.
            _prefill = prefill;
            Items.Insert(0, prefill);
            _taxiRead = async (name, bytes) =>
            {
                // A failed read puts the message on the block and returns without changing any
                // field or keeping the file.
                TaxiConfirmationReading reading;
                try { reading = await _apiClient.ReadTaxiConfirmationAsync(user.Id, name, bytes); }
                catch (Exception ex) { _prefill!.Notice = ex.ToUserMessage(); return; }

                // The file is kept only after a successful read. It is the first one
                // ConfirmationUpload tries.
                confirmationFile = (name, bytes);
                // Picks the first account whose company matches, ignoring case. When the reading
                // gives a reference, that reference must also match exactly. With no match, the
                // current pick stays.
                for (int i = 0; i < accounts.Count && i < labels.Count; i++)
                {
                    if (!string.Equals(accounts[i].CompanyName, reading.CompanyName, StringComparison.OrdinalIgnoreCase)) continue;
                    if (!string.IsNullOrWhiteSpace(reading.AccountReference)
                        && !string.Equals(accounts[i].Reference ?? "", reading.AccountReference, StringComparison.Ordinal)) continue;
                    account.SelectedIndex = i;
                    break;
                }
                // Only values the reading gives are written. For example, a one-way reading leaves
                // the trip as it is.
                if (reading.PickupAt is { } pickup) { date.Value = pickup.Date; time.Text = TaxiRules.Time(pickup); }
                if (reading.IsReturn) trip.SelectedIndex = 1;
                if (reading.ReturnPickup is { } back) returnPickup.Text = back;
                // Accessible reads as index 1 and anything else as index 0, so this relies on
                // Vehicles listing the accessible vehicle second.
                vehicle.SelectedIndex = reading.Vehicle == TaxiVehicle.Accessible ? 1 : 0;
                totalMobility.IsOn = reading.UsesTotalMobility;

                // A place that matches no kept place leaves its picker unchanged.
                if (TaxiConfirmationRules.MatchPlace(reading.PickupFrom, clientPlaces) is { } fromSaved) from.Set(fromSaved);
                if (TaxiConfirmationRules.MatchPlace(reading.GoingTo, clientPlaces) is { } toSaved) to.Set(toSaved);

                // FindIndex gives -1 when no choice has the read count. That leaves Repeats with
                // no pick, and Repeating then reads false.
                repeat.SelectedIndex = TaxiRules.RepeatChoices.ToList().FindIndex(c => c.Times == reading.Repeat);
                if (reading.LastPickupAt is { } last) until.Value = last.Date;
                // Chips are toggled by position, so the chip options and TaxiRules.Week must share
                // one order.
                for (int w = 0; w < days.Options.Count; w++)
                    days.Toggle(days.Options[w].Value, reading.Days.Contains(TaxiRules.Week[w]));

                // Fields the reading does not give are cleared, not kept.
                number.Text = reading.BookingNumber ?? "";
                returnNumber.Text = reading.ReturnBookingNumber ?? "";
                note.Text = reading.Note ?? "";
            };
            // The built reading goes first: it asks when the confirmation names someone else, says
            // what it could not fill, and keeps the file to open. The reading above then runs on a
            // file it read for this client.
            var readConfirmation = _taxiRead;
            // The drop shares the prefill block and the form, so its reading and the field-filling
            // reading below work on the same block.
            var drop = new ConfirmationDrop { prefill = prefill, form = form };
            // The drop's reading always runs first. The field-filling reading runs only when the
            // block is not awaiting an answer and holds no refusal.
            _taxiRead = async (name, bytes) =>
            {
                await drop.ReadAsync(name, bytes);
                if (prefill is { AwaitingAnswer: false, Refusal: null }) await readConfirmation(name, bytes);
            };
        }
        else
            SetHead(TaxiRules.Trip(booking), TaxiRules.Pickup(booking.PickupAt, today) + " · " + booking.CompanyName,
                "Changing it here does not change it with the company. Ring them as well.");

        // Returns null on success, otherwise the refusal text. It runs only after _refuse passes
        // and the kept places are added.
        _commit = async () =>
        {
            // True only for a new booking whose label has a saved account behind it.
            bool setUp = SetsUpTaxiBooking();
            if (booking != null)
                try { await _apiClient.UpdateTaxiBookingAsync(user.Id, booking.Id, TaxiBookingChange()); }
                catch (Exception ex) { return Refused(ex); }
            else if (setUp)
            {
                // Today is only the fallback date. The refusal has already required a readable
                // day.
                var request = TaxiBookingRequest(today);
                if (request.Repeat != null)
                {
                    // First cannot miss here, because SetsUpTaxiBooking found the account by the
                    // same label.
                    var taxi = StandingTaxiAccount(account, user);
                    var confirmation = ConfirmationUpload(confirmationFile, user.Id);
                    TaxiBookingTrail? trail;
                    try { trail = await _apiClient.ConfirmStandingTaxisAsync(user.Id, taxi.Account, request, confirmation); }
                    catch (Exception ex) { return Refused(ex); }
                    // The id is remembered, so a later upload object carries it as already filed.
                    confirmationFiled = trail?.ConfirmationDocumentId;
                    // The notice is silent unless the company has to be rung back about how the
                    // taxis are charged.
                    AddBookingAlert(BookingAlert(user.FirstName + "'s standing taxi booking", request, taxi.NeedsRecall, taxi.RecallNote, user.Id));
                }
                else
                {
                    TaxiBookingDto? created;
                    try { created = await _apiClient.CreateTaxiBookingAsync(user.Id, request); }
                    catch (Exception ex) { return Refused(ex); }
                    // When the create returns nothing, BookingAlert gives null and no notice is
                    // shown.
                    AddBookingAlert(BookingAlert(user.FirstName + "'s taxi booking", created));
                }
            }
            else if (await TaxiAccountSavedAsync(account, user) is { } taxiErr) return taxiErr;
            return null;
        };
        // The save above runs once the form passes the checks the built save (TaxiBookingForm) makes, in its
        // order, as the refusal before any save begins, and the places ticked to keep are among the client's places.
        _refuse = TaxiBookingRefusal;
        var book = _commit;
        // Kept places are added first, and a refusal there stops the booking. For example, a
        // ticked pick-up place with no name returns its message, and the booking is never sent.
        _commit = async () => await KeptTaxiPlacesAsync() ?? await book();
        return true;

        // Index 0 of RepeatChoices is the one-day choice, so any later index means a repeat.
        bool Repeating() => booking == null && repeat.SelectedIndex > 0;
        // For example, a choice whose Count is 2 gives a repeat every second week. Zero means no
        // repeat.
        int EveryWeeks() => repeat.SelectedIndex > 0 ? TaxiRules.RepeatChoices[repeat.SelectedIndex].Count : 0;
        byte WeekDays() => TaxiRules.WeekDays(days.SelectedIds.Select(d => (DayOfWeek)d));
        // With public holidays turned on, none is left out of the dates.
        IReadOnlySet<DateTime>? SkippedDays() => onHolidays.IsOn ? null : holidayDays;
        (string Message, bool Refusal) Preview() => TaxiRules.RepeatPreview(date.Parsed, TaxiRules.ReadTime(time.Value),
            until.Parsed, WeekDays(), EveryWeeks(), today, holidays, onHolidays.IsOn);
        // The note and its warning tone both come from the same RepeatPreview.
        string? RepeatNote() => Repeating() ? Preview().Message : null;
        string? RepeatNoteTone() => Repeating() && Preview().Refusal ? "warn" : null;
        // The day chips redraw the form's notes as they are picked.
        void WireRepeatDays()
        {
            // Chains onto the Edited handler already on the chips, then raises Changed so the live
            // notes recompute.
            var wired = days.Edited;
            days.Edited = () => { wired?.Invoke(); Changed?.Invoke(); };
        }
        // A booking with a cancelled part counts as a return trip whatever the trip field says.
        bool IsReturnTrip() => booking?.CancelledPart is not null || trip.SelectedIndex == 1;
        string? ReturnTripNote() => IsReturnTrip() && returnPickup.Blank is null
            ? "No return pick-up given. Say a time, or Ring when ready." : null;
        // The pick-up days the form lays out: the repeat's, or the one day.
        IReadOnlyList<DateTime> PickupDays() =>
            date.Parsed is not { } day ? []
            : Repeating() && until.Parsed is { } last && TaxiRepeatRules.Refusal(day, last, WeekDays(), EveryWeeks(), null) is null
                ? TaxiRepeatRules.Dates(day, last, WeekDays(), EveryWeeks(), null)
                : [day.Date];
        // A one-day booking on a public holiday; a repeat names its holidays in its own note.
        TaxiHolidayDto? HolidayOn() => Repeating() || date.Parsed is not { } day ? null : TaxiRules.HolidayOn(day, holidays);
        // True when the single day is a holiday, or when any date of a valid repeat falls on one.
        bool HolidaysInRange() => HolidayOn() is not null
            || (Repeating() && date.Parsed is { } day && until.Parsed is { } last
                && TaxiRules.RepeatHolidays(day, last, WeekDays(), EveryWeeks(), holidays).Count > 0);
        string? HolidayNote() => HolidayOn() is { } holiday ? TaxiRules.HolidayAsk(holiday, today, onHolidays.IsOn) : null;
        // The holiday note warns only while booking on holidays is off.
        string? HolidayNoteTone() => onHolidays.IsOn ? null : "warn";
        // A clash is looked for only once the time reads. The booking's own id is passed with the
        // bookings, so an edit is not checked against itself.
        string? BookingWarning() => TaxiRules.ReadTime(time.Value) is { } at
            ? TaxiRules.ClashLine(TaxiRules.Clashes(PickupDays(), at, _taxis.Bookings, booking?.Id), first, today) : null;
        // Only a booking with later bookings, and with "this and later" picked, changes the later
        // ones.
        bool ChangingLater() => later > 0 && which.SelectedIndex == 1;
        bool MovesRepeatEnd() => booking?.Repeat is not null && ChangingLater();
        (string Message, bool Refusal, int Cancelled)? EndPreview() =>
            MovesRepeatEnd() ? TaxiRules.RepeatEndPreview(booking!, _taxis.Bookings, repeatEnd.Parsed, today, holidays) : null;
        string RepeatEndNote() => EndPreview()?.Message ?? string.Empty;
        string? RepeatEndTone() => EndPreview() is { Refusal: true } ? "warn" : null;
        // A moved end that cancels one or more taxis asks how the company was told.
        bool RepeatEndsSooner() => EndPreview() is { Cancelled: > 0 };
        // Compared with the option's exact text.
        bool FromElsewhere() => from.Selected == "Somewhere else";
        bool ToElsewhere() => to.Selected == "Somewhere else";
        // A kept place shows the address it stands for.
        string? PlaceNote(SelectField picker) => clientPlaces.FirstOrDefault(p => p.Name == picker.Selected).Parts is { } parts
            ? string.Join(", ", new[] { parts.Street, parts.Suburb, parts.City }.Where(x => !string.IsNullOrWhiteSpace(x))) : null;
        // Shows the kept place's non-blank street, suburb and city.
        string? FromNote() => FromElsewhere() ? null : PlaceNote(from);
        string? ToNote() => ToElsewhere() ? null : PlaceNote(to);
        // Keeping is offered for a typed address that is picked and is not already one of the client's places.
        bool OfferKeepFrom() => FromElsewhere() && fromAddress.IsConfirmed && fromKeep.Matched is null;
        // Also hidden once the picked address has matched a kept place.
        bool OfferKeepTo() => ToElsewhere() && toAddress.IsConfirmed && toKeep.Matched is null;
        // Shown while a card is on record, or when this booking already used one.
        bool ShowTotalMobility() => hasCard || booking?.UsesTotalMobility == true;
        string? TypedPlace(TextField name, AddressField address) =>
            string.IsNullOrWhiteSpace(address.Value) ? null : TaxiRules.TypedPlace(name.Blank, address.Value);
        // With no match, the default tuple gives null parts.
        TaxiPlaceDto? KeptPlace(string? option) => clientPlaces.FirstOrDefault(p => p.Name == option).Parts;
        // No vehicle pick sends null.
        TaxiVehicle? Vehicle() => vehicle.SelectedIndex < 0 ? null : TaxiRules.Vehicles[vehicle.SelectedIndex].Vehicle;
        // Matched by label, so the booked-on label of an account not listed finds nothing here.
        TaxiAccountDto? PickedAccount() => accounts.FirstOrDefault(a => TaxiRules.AccountLabel(a) == account.Selected);
        // An account no longer offered keeps the booking on its own account while its label is still picked.
        int? PickedAccountId() => PickedAccount()?.Id ?? (booking is not null && account.Selected == bookedOn ? booking.AccountId : null);
        // A booking is set up only when it is new and its label has a saved account.
        bool SetsUpTaxiBooking() => booking == null && PickedAccount() is not null;
        // Why no booking is set up: no account is picked, or the pick has no saved account behind it.
        Task<string?> TaxiAccountSavedAsync(SelectField picked, UserDetailDto client) => Task.FromResult<string?>(picked.Selected is null
            ? "Pick the taxi account for this booking."
            : $"That account is not saved yet. Go back to {TaxiFirst(client)}'s taxi accounts and fill it in, so its own dates and days are checked.");
        // A place ticked to keep names the booking's end once it is kept.
        bool Keeps(TaxiPlaceKeep keep, Func<bool> elsewhere, AddressField address) => keep.Toggle.IsOn && elsewhere() && address.IsConfirmed;
        // After a keep succeeds, the booking names the kept place's option. Otherwise it names the
        // typed place or the picked kept place.
        string? PickupFrom() => Keeps(fromKeep, FromElsewhere, fromAddress) && fromKeep.Added is { } kept ? kept
            : FromElsewhere() ? TypedPlace(fromName, fromAddress) : from.Selected;
        string? GoingTo() => Keeps(toKeep, ToElsewhere, toAddress) && toKeep.Added is { } kept ? kept
            : ToElsewhere() ? TypedPlace(toName, toAddress) : to.Selected;
        // The new last day of a repeat changed in place; null while it stays where it was.
        DateTime? MovedRepeatEnd() => MovesRepeatEnd() && repeatEnd.Parsed is { } end && end.Date != booking!.Repeat!.LastDate.Date ? end.Date : null;

        // The checks the built save makes before anything is written, in its order.
        string? TaxiBookingRefusal()
        {
            // The checks run in this order and the first failure is returned. The account and day
            // come first, because later checks need the day.
            if (PickedAccountId() is null) return "Pick the taxi account for this booking.";
            if (date.Parsed is not { } day) return "Give the pick-up day.";
            if (TaxiRules.ReadTime(time.Value) is null) return "Type the time as 9:15am or 14:30.";
            // A typed address that was not picked from the list is refused. An empty typed address
            // falls through to the place checks below.
            if (FromElsewhere() && !string.IsNullOrWhiteSpace(fromAddress.Value) && !fromAddress.IsConfirmed)
                return "Pick the pick-up address from the list so it can be mapped.";
            if (ToElsewhere() && !string.IsNullOrWhiteSpace(toAddress.Value) && !toAddress.IsConfirmed)
                return "Pick the destination address from the list so it can be mapped.";
            // Null here means neither a typed place nor a kept place is given.
            if (PickupFrom() is null) return "Say where the taxi picks up from.";
            if (GoingTo() is null) return "Say where the taxi is going.";
            // A last day that does not parse is refused before the repeat rules see it.
            if (Repeating() && !until.TryParse(out _)) return "The last day does not read as a date.";
            if (Repeating() && TaxiRepeatRules.Refusal(day, until.Parsed, WeekDays(), EveryWeeks(), SkippedDays()) is { } refusal) return refusal;
            // A change carried to later bookings may not move the day, because each later booking
            // keeps its own day.
            if (ChangingLater() && day.Date != booking!.PickupAt.Date)
                return "The later bookings take this change, but each stays on its own day. To move the day, change this booking alone, or cancel the later ones and add the repeat again.";
            // A one-day booking on a holiday needs the holiday toggle on.
            if (HolidayOn() is { } holiday && !onHolidays.IsOn) return TaxiRules.HolidayRefusal(holiday, today);
            if (MovesRepeatEnd() && repeatEnd.Parsed is null) return "The repeat's last day does not read as a date.";
            // The moved end is checked against the booking's own pick-up day.
            if (MovedRepeatEnd() is { } newLast && TaxiRepeatRules.EndRefusal(booking!.PickupAt.Date, newLast) is { } endRefusal) return endRefusal;
            // Needed only when the move ends the repeat sooner and cancels taxis.
            if (MovedRepeatEnd() is not null && RepeatEndsSooner() && string.IsNullOrEmpty(endTold.Selected))
                return "Say whether the company has been told about the taxis after the new last day.";
            // Asked after the fields, but before any place is kept or file filed.
            return _prefill is { AwaitingAnswer: true } ? "Answer the question about the confirmation first, or discard it." : null;
        }

        // The pick-up place is kept before the destination, and a pick-up refusal stops before the
        // destination is tried. Added keeps a retry from adding a place twice.
        async Task<string?> KeptTaxiPlacesAsync()
        {
            if (Keeps(fromKeep, FromElsewhere, fromAddress)
                && (await AddTaxiPlaceAsync(user, fromKeep, fromName, fromAddress, "pick-up")).refuse is { } fromRefused) return fromRefused;
            if (Keeps(toKeep, ToElsewhere, toAddress)
                && (await AddTaxiPlaceAsync(user, toKeep, toName, toAddress, "destination")).refuse is { } toRefused) return toRefused;
            return null;
        }

        // The booking as the form says it; a change carries the later bookings and a moved repeat end.
        SaveTaxiBookingRequest TaxiBookingRequest(DateTime on)
        {
            // Null unless the repeat's end was moved to a different day.
            var newLast = MovedRepeatEnd();
            // AccountId falls back to 0, and the places to empty strings. The refusal has already
            // required them. The pick-up joins the parsed day with the read time, so a day and
            // "9:15am" give that day at 09:15. A return trip with no number sends an empty string,
            // and a one-way trip sends null.
            return new SaveTaxiBookingRequest
            {
                AccountId = PickedAccountId() ?? 0,
                PickupAt = (date.Parsed ?? on).Date.Add(TaxiRules.ReadTime(time.Value) ?? TimeSpan.Zero),
                PickupFrom = PickupFrom() ?? string.Empty,
                GoingTo = GoingTo() ?? string.Empty,
                PickupFromPlace = FromElsewhere() ? fromParts() : KeptPlace(from.Selected),
                GoingToPlace = ToElsewhere() ? toParts() : KeptPlace(to.Selected),
                RepeatUntil = newLast,
                RepeatEndToldCompany = newLast is not null && RepeatEndsSooner() ? TaxiRules.Told.First(t => t.Label == endTold.Selected).State : null,
                IsReturn = IsReturnTrip(),
                ReturnPickup = IsReturnTrip() ? returnPickup.Blank : null,
                Vehicle = Vehicle(),
                UsesTotalMobility = ShowTotalMobility() ? totalMobility.IsOn : null,
                BookingNumber = number.Blank,
                ReturnBookingNumber = IsReturnTrip() ? returnNumber.Blank ?? string.Empty : null,
                Note = note.Blank,
                Repeat = Repeating()
                    ? new TaxiRepeatRequest { WeekDays = WeekDays(), EveryWeeks = EveryWeeks(), Until = until.Parsed, OnPublicHolidays = onHolidays.IsOn }
                    : null,
                AndLater = ChangingLater(),
            };
        }
        // A change is built with today as its fallback date, like a new booking.
        SaveTaxiBookingRequest TaxiBookingChange() => TaxiBookingRequest(today);

        // The picked account a standing booking goes on. With no voucher card in use on it, the
        // company is rung back about how the taxis are charged.
        StandingTaxi StandingTaxiAccount(SelectField picked, UserDetailDto client)
        {
            // First assumes the label names a listed account. The save calls this only after
            // SetsUpTaxiBooking has found one.
            var on = accounts.First(a => TaxiRules.AccountLabel(a) == picked.Selected);
            // A card in use needs no call back. Without one, the note names any older cards
            // OldCards gives and asks for a call to the company.
            if (TaxiRules.CardInUse(on) is not null) return new(on, false, null);
            return new(on, true, $"No voucher card on {TaxiRules.AccountLabel(on)} is in use"
                + (TaxiRules.OldCards(on) is { } old ? $" ({old})" : string.Empty)
                + $". Ring {on.CompanyName} about how {TaxiFirst(client)}'s taxis are charged.");
        }

        // The confirmation read, or the one the built reading keeps when it could not read it, while
        // the block still holds a file: filed once however often the save is tried.
        TaxiConfirmationUpload? ConfirmationUpload((string Name, byte[] Bytes)? file, int clientId)
        {
            // Sends nothing unless a file is held (the one read here, or the one the form kept)
            // and the block still has a file.
            if ((file ?? form.confirmationFile) is not { } held || _prefill is not { HasFile: true }) return null;
            // Arrays are compared by reference. The same bytes reuse the cached upload and keep
            // its Filed id. New bytes make a new upload, carrying the id last returned.
            if (upload?.Bytes != held.Item2) upload = new TaxiConfirmationUpload(clientId, held.Item1, held.Item2) { Filed = confirmationFiled };
            return upload;
        }
    }

    /// <summary>A standing booking's account, and what the company is rung back about.</summary>
    private sealed record StandingTaxi(TaxiAccountDto Account, bool NeedsRecall, string? RecallNote);

    /// <summary>Where the editor posts the notices of the taxis it books; none while the host gives none.</summary>
    public IDesktopAlerts? DesktopAlerts { get; set; }

    /// <summary>
    /// A null notice, or no alerts host, shows nothing.
    /// </summary>
    private void AddBookingAlert(DesktopAlert? alert)
    {
        if (alert is not null) DesktopAlerts?.Show(alert);
    }

    /// <summary>The notice of a standing booking: its days, and what to ring the company about when it needs a call.</summary>
    private static DesktopAlert BookingAlert(string title, SaveTaxiBookingRequest request, bool needsRecall, string? recallNote, int clientId) =>
        new($"standingtaxi:{clientId}:{request.PickupAt:yyyyMMddHHmm}", title,
            string.Join(" ", new[]
            {
                TaxiRepeatRules.Describe(request.Repeat!.WeekDays, request.Repeat.EveryWeeks, request.PickupAt) + ", from "
                    + TaxiRules.Pickup(request.PickupAt, NzClock.Now.Date) + ". " + request.PickupFrom + " to " + request.GoingTo + ".",
                recallNote,
            }.Where(s => s is not null)),
            $"/people/{clientId}?tab=taxis") { Silent = !needsRecall };

    /// <summary>The notice of one taxi booked; none when the booking did not come back.</summary>
    private static DesktopAlert? BookingAlert(string title, TaxiBookingDto? created) => created is null ? null
        : new($"taxibooking:{created.Id}", title,
            TaxiRules.Pickup(created.PickupAt, NzClock.Now.Date) + " · " + created.CompanyName + ". " + created.PickupFrom + " to " + created.GoingTo + ".",
            $"/people/{created.ClientId}?tab=taxis") { Silent = true };
}

/// <summary>The names the taxi forms read a budget's refusal, a repeat choice's weeks and the accessible vehicle by.</summary>
internal static class TaxiFormNames
{
    /// <summary>
    /// Lets the budget check read a refusal as error.
    /// </summary>
    extension((decimal? Amount, string? Refusal) budget)
    {
        public string? error => budget.Refusal;
    }

    /// <summary>
    /// Lets a repeat choice's Count be read as Times when matching a reading's repeat.
    /// </summary>
    extension((int Count, string Label) choice)
    {
        public int Times => choice.Count;
    }

    /// <summary>
    /// A static extension name on the enum type itself, used as TaxiVehicle.Accessible.
    /// </summary>
    extension(TaxiVehicle)
    {
        // The accessible vehicle is the mobility van.
        public static TaxiVehicle Accessible => TaxiVehicle.MobilityVan;
    }
}
