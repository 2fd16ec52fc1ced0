using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Client.Profile;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// Another copy of the taxi booking form: BuildTaxiBooking of ProfileEditor.17.cs is the one built. Its reading of the
/// company's confirmation and its standing-booking save are kept here whole until what they call is written.
/// </summary>
public sealed partial class ProfileEditor
{
    private bool BuildTaxiBooking(UserDetailDto user, TaxiBookingDto? booking)
    {
        if (!CanChangeTaxiBookings || _taxis == null) return false;
        DateTime today = NzClock.Now.Date;
        // A booking that its rules say can no longer be changed as of today gives no form.
        if (booking != null && !TaxiRules.IsChangeable(booking, today)) return false;
        var first = TaxiFirst(user);
        var accounts = _taxis.Accounts.ToList();
        var labels = accounts.Select(TaxiRules.AccountLabel).ToList();
        // The booking's account is found by company name and exact reference, a missing reference
        // counting as empty. When no current account matches, a label built from the booking's own
        // company and reference stands in.
        var bookedOn = booking == null ? null : accounts.FirstOrDefault(a => a.CompanyName == booking.CompanyName
            && string.Equals(a.Reference ?? "", booking.AccountReference ?? "", StringComparison.Ordinal))
            is { } matched ? TaxiRules.AccountLabel(matched) : TaxiRules.AccountLabel(booking.CompanyName, booking.AccountReference);
        // That label goes to the top of the list so an old booking still shows the account it was
        // made on.
        if (bookedOn != null && !labels.Contains(bookedOn)) labels.Insert(0, bookedOn);
        // With no accounts and no booking there is nothing to book on, so there is no form.
        if (labels.Count == 0) return false;

        var starting = TaxiRules.StartingAccount(accounts);
        string? starts = starting == null ? null : TaxiRules.AccountLabel(starting);
        // The start is the booking's own account, then the starting account the rules pick, then
        // the only label when there is just one; otherwise nothing is picked.
        var account = new SelectField("Taxi account", labels, (bookedOn ?? starts) ?? (labels.Count == 1 ? labels[0] : null));
        var date = new DateField("Date", booking?.PickupAt.Date ?? today, true, null);
        var time = new TextField("Pick-up time", booking == null ? null : TaxiRules.Time(booking.PickupAt), true, null, "Such as 9:15am", text => TaxiRules.ReadTime(text) == null ? "Type the time as 9:15am or 14:30." : null);
        var vehicle = new SelectField("Vehicle", [.. TaxiRules.Vehicles.Select(v => v.Label)], booking == null ? "Car" : booking.Vehicle is { } kind ? TaxiRules.VehicleLabel(kind) : null, false) { AsSegments = true };
        // The Total Mobility question is a tick: it notes whether the company
        // was told about the card.
        bool hasCard = _taxis.HasTotalMobilityCard;
        var totalMobility = new ToggleField("Taxi company told about the Total Mobility card",
            booking?.UsesTotalMobility ?? false,
            hasCard
                ? "Tick once you have told the company, so the card is used for this taxi."
                : "No card is recorded now.");
        var holidays = _taxis.PublicHolidays;
        var holidayDays = holidays.Select(h => h.Date.Date).ToHashSet();
        var onHolidays = new ToggleField("Book on public holidays", false, null);

        var clientPlaces = TaxiClientPlaces(true);
        var placeOptions = clientPlaces.Select(p => p.Name).ToList();
        var stored = booking?.PickupFrom;
        bool onList = stored != null && placeOptions.Contains(stored);
        var fromOptions = placeOptions.Append("Somewhere else").ToList();
        // A new booking starts at the first kept place, or at Somewhere else when the client keeps
        // none. A stored pick-up not on the list opens as Somewhere else with its own name and
        // address.
        var from = new SelectField("Pick up from", fromOptions, booking == null ? placeOptions.FirstOrDefault() ?? "Somewhere else" : onList ? stored! : "Somewhere else");
        var (fromName, fromAddress, fromParts) = TaxiPlaceFields("Pick-up", onList ? null : stored, onList ? null : booking?.PickupFromPlace);

        var storedTo = booking?.GoingTo;
        bool toListed = storedTo != null && placeOptions.Contains(storedTo);
        var to = new SelectField("Going to", fromOptions, toListed ? storedTo! : "Somewhere else");
        var (toName, toAddress, toParts) = TaxiPlaceFields("Destination", toListed ? null : storedTo, toListed ? null : booking?.GoingToPlace);
        // Both ends share one list of kept places, so an address typed at either end can match and
        // pick a kept place.
        var fromKeep = TaxiKeepPlace(first, from, fromAddress, clientPlaces);
        var toKeep = TaxiKeepPlace(first, to, toAddress, clientPlaces);

        var trip = new SelectField("Trip", [.. TaxiRules.Trips], booking?.IsReturn ?? false ? "Return trip" : "One way", false) { AsSegments = true };
        var returnPickup = new TextField("Return pick-up", booking?.ReturnPickup, false, null, "A time, or Ring when ready");
        var number = new TextField("Booking number", booking?.BookingNumber, false, null, "The number the company gave, if any.");
        var returnNumber = new TextField("Return booking number", booking?.ReturnBookingNumber, false, null, "The number for the taxi back, if the company gave a second one.");
        var note = new AreaField("For whoever is with " + first, booking?.Note, "Such as: Van. The driver rings when they arrive.", false, null);
        // A standing booking is several taxis: how often it comes, until when,
        // and which days. A one-day booking leaves this off.
        var repeat = new SelectField("Repeats", [.. TaxiRules.RepeatChoices.Select(c => c.Label)], TaxiRules.RepeatChoices[0].Label, false, null, "For a standing booking with the company. Each taxi is recorded as its own booking.");
        var days = new ChipsField("Days", TaxiRules.Week.Select(w => new ChipOption(w.ToString(), w.ToString())), false, "The days the taxi comes.");
        var until = new DateField("Until", today.AddMonths(3), true, "The last day it comes, up to a year after the first.");
        // Editing a booking that is one in a series asks whether the change is
        // for this taxi or for the ones that follow.
        int later = booking == null ? 0 : TaxiRules.Later(booking, _taxis.Bookings);
        // The series choice is shown only when later bookings follow this one.
        var which = new SelectField("Which bookings", ["This one", TaxiRules.AndLater(later)], "This one", false) { AsSegments = true };
        // Changing the repeat in place: move the last day to end it sooner, or
        // later to carry it on, and say how the company was told when it ends.
        var repeatEnd = new DateField("Repeat ends", booking?.Repeat?.LastDate, true, "The last day the taxi comes. Move it to end the repeat sooner or to carry it on.");
        var endTold = new SelectField("Cancelled with the company", [.. TaxiRules.Told.Select(t => t.Label)], null, true, null, "For the taxis after the new last day.");
        if (booking?.Repeat is { } current)
            Items.Add(new FieldRow(new LockedField("Repeats", TaxiRules.RepeatLine(current, today)), null));
        if (later > 0) Items.Add(new FieldRow(which, null));
        Items.Add(new FieldRow(account, null));
        Items.Add(new FieldRow(date, time));
        if (booking == null)
        {
            Items.Add(new FieldRow(repeat, null));
            // The days and last day matter only for a repeating booking; the repeat fields appear
            // only on a new booking.
            Items.Add(new FieldRow(days, null) { When = () => Repeating() });
            Items.Add(new FieldRow(until, null) { When = () => Repeating() });
            Items.Add(new LiveNote(() => RepeatNote() ?? "", RepeatNoteTone));
            _afterWire.Add(WireRepeatDays);
        }
        Items.Add(new LiveNote(() => ReturnTripNote() ?? "", () => "warn"));
        Items.Add(new FieldRow(onHolidays, null) { When = () => HolidaysInRange() });
        Items.Add(new LiveNote(() => HolidayNote() ?? "", () => HolidayNoteTone()));
        Items.Add(new LiveNote(() => BookingWarning() ?? "", () => "warn"));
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
        Items.Add(new FieldRow(fromKeep.Toggle, null) { When = () => OfferKeepFrom() });
        Items.Add(new FieldRow(to, null));
        Items.Add(new LiveNote(() => ToNote() ?? "", null));
        Items.Add(new FieldRow(toName, null) { When = () => ToElsewhere() });
        Items.Add(new FieldRow(toAddress, null) { When = () => ToElsewhere() });
        Items.Add(new FieldRow(toKeep.Toggle, null) { When = () => OfferKeepTo() });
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
        if (booking != null) AddTaxiBookingStamps(booking);
        SetTaxiClientLine(user);
        // The heading names the company of the account picked.
        HeadCompany = () => account.Text is { } shown && _taxis?.Accounts.FirstOrDefault(a => TaxiRules.AccountLabel(a) == shown) is { } chosen ? chosen.CompanyName : null;

        (string Name, byte[] Bytes)? confirmationFile = null;
        // The file's id comes back from the standing-booking call.
        Guid? confirmationFiled = null;
        if (booking == null)
        {
            MarkAdd(true);
            SetHead("Taxi booking", "Book with the company first, by phone or online. This keeps the booking where everyone supporting " + first + " can see it.", null);
            // Block the save until the confirmation is read.
            _addStatus = () =>
            {
                if (_prefill?.PendingFile != null)
                    return "Read the company's confirmation before saving, so it is not filed without the booking and the booking goes in without the file.";
                // An index past the saved accounts means the pick is a label with no saved account
                // behind it, such as an old booking's company.
                return account?.SelectedIndex is { } picked && picked >= accounts.Count
                    ? "That account is not saved yet. Go back to Taxi accounts and fill it in, so its own dates and days are checked."
                    : null;
            };
            // Drop the company's confirmation here and the dates, times, places
            // and account are read from it.
            var prefill = new PrefillBlock(true, "Drop the company's confirmation of a standing booking, the email printed to PDF. The days, dates, times, places and account fill in below, and the file is kept with the booking.",
                null, "Start from the company's confirmation")
            {
                OpenFile = () => _prefill?.OpenAsync() ?? Task.FromResult<string?>(null)
            };
            _prefill = prefill;
            // The confirmation block goes first, above every other field.
            Items.Insert(0, prefill);
            _taxiRead = async (name, bytes) =>
            {
                TaxiConfirmationReading reading;
                try { reading = await rnb.ReadTaxiConfirmationAsync(user.Id, name, bytes); }
                catch (Exception ex) { _prefill!.Notice = ex.ToUserMessage(); return; }

                // The file is held only once it has been read, so it is filed with the booking it
                // filled in.
                confirmationFile = (name, bytes);
                for (int i = 0; i < accounts.Count && i < labels.Count; i++)
                {
                    // The company name matches without regard to case; the reference must match
                    // exactly, and only when the reading has one.
                    if (!string.Equals(accounts[i].CompanyName, reading.CompanyName, StringComparison.OrdinalIgnoreCase)) continue;
                    if (!string.IsNullOrWhiteSpace(reading.AccountReference)
                        && !string.Equals(accounts[i].Reference ?? "", reading.AccountReference, StringComparison.Ordinal)) continue;
                    account.SelectedIndex = i;
                    break;
                }
                if (reading.PickupAt is { } pickup) { date.Value = pickup.Date; time.Text = TaxiRules.Time(pickup); }
                // Index 1 is the second trip choice; a one-way reading leaves the trip as it was.
                if (reading.IsReturn) trip.SelectedIndex = 1;
                if (reading.ReturnPickup is { } back) returnPickup.Text = back;
                // Anything but an accessible vehicle sets the first choice.
                vehicle.SelectedIndex = reading.Vehicle == TaxiVehicle.Accessible ? 1 : 0;
                totalMobility.IsOn = reading.UsesTotalMobility;

                if (TaxiConfirmationRules.MatchPlace(reading.PickupFrom, clientPlaces) is { } fromSaved) from.Set(fromSaved);
                if (TaxiConfirmationRules.MatchPlace(reading.GoingTo, clientPlaces) is { } toSaved) to.Set(toSaved);

                // A repeat the choices do not list gives -1 here.
                repeat.SelectedIndex = TaxiRules.RepeatChoices.ToList().FindIndex(c => c.Times == reading.Repeat);
                if (reading.LastPickupAt is { } last) until.Value = last.Date;
                for (int w = 0; w < days.Options.Count; w++)
                    days.Toggle(days.Options[w].Value, reading.Days.Contains(TaxiRules.Week[w]));

                number.Text = reading.BookingNumber ?? "";
                returnNumber.Text = reading.ReturnBookingNumber ?? "";
                note.Text = reading.Note ?? "";
            };
        }
        else
            SetHead(TaxiRules.Trip(booking), TaxiRules.Pickup(booking.PickupAt, today) + " · " + booking.CompanyName,
                "Changing it here does not change it with the company. Ring them as well.");

        _commit = async () =>
        {
            bool setUp = SetsUpTaxiBooking();
            if (booking != null)
                try { await rnb.UpdateTaxiBookingAsync(user.Id, booking.Id, TaxiBookingChange()); }
                catch (Exception ex) { return Refused(ex); }
            else if (setUp)
            {
                var request = TaxiBookingRequest(today);
                // A repeating request goes through the standing-booking call with the confirmation
                // file; a single taxi is created on its own.
                if (request.Repeat != null)
                {
                    var taxi = StandingTaxiAccount(account, user);
                    var confirmation = ConfirmationUpload(confirmationFile, user.Id);
                    TaxiBookingTrail? trail;
                    try { trail = await rnb.ConfirmStandingTaxisAsync(user.Id, taxi.Account, request, confirmation); }
                    catch (Exception ex) { return Refused(ex); }
                    confirmationFiled = trail?.ConfirmationDocumentId;
                    AddBookingAlert(BookingAlert(user.FirstName + "'s standing taxi booking", request, taxi.NeedsRecall, taxi.RecallNote, user.Id));
                }
                else
                {
                    TaxiBookingDto? created;
                    try { created = await rnb.CreateTaxiBookingAsync(user.Id, request); }
                    catch (Exception ex) { return Refused(ex); }
                    AddBookingAlert(BookingAlert(user.FirstName + "'s taxi booking", created));
                }
            }
            else if (await TaxiAccountSavedAsync(account, user) is { } taxiErr) return taxiErr;
            return null;
        };
        return true;
    }
}
