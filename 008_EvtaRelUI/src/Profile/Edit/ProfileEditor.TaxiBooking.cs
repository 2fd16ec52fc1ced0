/*
 * Runs the taxi part of the profile editor. The save reads the form's fields in a fixed order,
 * stops at the first one that fails, and builds a single request that either adds a new booking or
 * changes the one being edited. A dropped confirmation PDF is parsed and its details are seeded
 * into the same fields, either at once or after the user confirms that the name on it is this
 * client. Its bytes stay on the form so the save can upload them first and link the new booking to
 * the stored document. Cancellation builds its own request and a sentence describing what it will
 * do. Every operation returns a message for the user, with null meaning it succeeded.
 */
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Import;
using Raldalio.Client.Profile;
using Raldalio.Core;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    private sealed partial class TaxiBookingForm
    {
        // BuildTaxiBooking's fields, and the rules over them that the save reads.
        public ProfileEditor argq;
        public UserDetailDto user;
        public TaxiBookingDto? booking;
        public DateTime today;
        public string first;
        public List<TaxiAccountDto> accounts;
        /// <summary>
        /// The account label stored on the booking being edited. The save compares the picked label
        /// with it, so the booking keeps its own account even when no listed account has that
        /// label.
        /// </summary>
        public string? bookedOn;
        public SelectField account;
        public DateField date;
        public TextField time;
        public bool hasCard;
        public ToggleField totalMobility;
        public ToggleField onHolidays;
        public List<(string Name, TaxiPlaceDto Parts)> clientPlaces;
        public SelectField from;
        public TextField fromName;
        public AddressField fromAddress;
        public Func<TaxiPlaceDto?> fromParts;
        public TaxiPlaceKeep fromKeep;
        public SelectField to;
        public TextField toName;
        public AddressField toAddress;
        public Func<TaxiPlaceDto?> toParts;
        public TaxiPlaceKeep toKeep;
        public SelectField trip;
        public TextField returnPickup;
        public TextField number;
        public TextField returnNumber;
        public AreaField note;
        public SelectField repeat;
        public ChipsField days;
        public DateField until;
        public DateField repeatEnd;
        public SelectField endTold;
        /// <summary>
        /// File name and bytes of the dropped confirmation, set by ConfirmationDrop before parsing.
        /// It is set even when parsing fails, so an unreadable file can still be opened and filed.
        /// </summary>
        public (string, byte[])? confirmationFile;
        /// <summary>
        /// Document id from a successful upload. A save that is retried after a later failure
        /// reuses it instead of uploading the same file again. Dropping a new file resets it to
        /// null.
        /// </summary>
        public Guid? confirmationFiled;
        /// <summary>
        /// The save calls these to decide which parts apply. argz and arha choose typed addresses
        /// over list picks, arhg adds a repeat, arhp sends AndLater, arhq allows editing the
        /// repeat's end, arhs asks whether the company was told, arhd marks a return, arhe the
        /// return number, and argw Total Mobility.
        /// </summary>
        public Func<bool> argz, arha, arhg, arhp, arhq, arhs, arhd, arhe, argw;
        public Func<TextField, AddressField, string?> rno;
        public Func<string?, TaxiPlaceDto?> argy;
        public Func<byte> arhi;
        public Func<int> arhf;
        public Func<IReadOnlySet<DateTime>?> argx;
        public Func<TaxiHolidayDto?> arhm;
        public Func<Func<bool>, AddressField, bool> arhb;
        public Func<TaxiVehicle?> argu;

        /// <summary>
        /// Opens the confirmation that was dropped on the form, from the bytes in hand rather than from a
        /// stored document.
        /// </summary>
        internal async Task<string?> OpenConfirmationAsync()
        {
            // With nothing dropped there is nothing to open, and null, the no-error value, comes
            // back.
            if (confirmationFile is not { } dropped)
                return null;

            var (fileName, bytes) = dropped;

            if (argq._fileOpener is null)
                return "Opening files is not available in this client.";

            try
            {
                // The bytes are opened straight from memory and always as a PDF, whatever the file
                // name says.
                await argq._fileOpener.OpenAsync(fileName, "application/pdf", bytes);
                return null;
            }
            catch (Exception e)
            {
                return $"{fileName} could not be opened. {e.ToUserMessage()}";
            }
        }

        /// <summary>Records the booking, or the change to it, once every part of the form reads.</summary>
        internal async Task<string?> SaveAsync()
        {
            var picked = account.Selected;
            // Accounts are found by display label, so if two accounts share a label the first one
            // in the list wins.
            var chosen = accounts.FirstOrDefault(a => TaxiRules.AccountLabel(a) == picked);

            // Example: an account that is no longer listed still shows as bookedOn. If the user
            // leaves it picked while editing, the booking's stored AccountId is used. On a new
            // booking this gives null and the save is refused.
            int? accountId = chosen is not null
                ? chosen.Id
                : booking is not null && picked == bookedOn ? (int?)booking.AccountId : null;

            if (accountId is null)
                return "Pick the taxi account for this booking.";

            // A date field that parses but is empty gives a null day, and that is refused the same
            // way as unreadable text.
            if (!date.TryParse(out var day) || day is null)
                return "Give the pick-up day.";

            // The parsed time is later added to the day's midnight to form PickupAt, for example
            // 14:30 on that day.
            if (TaxiRules.ReadTime(time.Value) is not { } at)
                return "Type the time as 9:15am or 14:30.";

            // Only text that was typed but never picked from the suggestions is refused here. A
            // blank address gets through and is caught when rno returns null.
            if (argz() && !string.IsNullOrWhiteSpace(fromAddress.Value) && !fromAddress.IsConfirmed)
                return "Pick the pick-up address from the list so it can be mapped.";

            if (arha() && !string.IsNullOrWhiteSpace(toAddress.Value) && !toAddress.IsConfirmed)
                return "Pick the destination address from the list so it can be mapped.";

            // Typed places are combined from name and address by rno. Otherwise the place is the
            // label picked from the list.
            var pickupFrom = argz() ? rno(fromName, fromAddress) : from.Selected;
            if (pickupFrom is null)
                return "Say where the taxi picks up from.";

            var goingTo = arha() ? rno(toName, toAddress) : to.Selected;
            if (goingTo is null)
                return "Say where the taxi is going.";

            TaxiRepeatRequest? repeatRequest = null;

            if (arhg())
            {
                // The repeat's refusal check gets the start day, this last day, the weekday value
                // from arhi, the week interval from arhf and the date set from argx.
                if (!until.TryParse(out var last))
                    return "The last day does not read as a date.";

                if (TaxiRepeatRules.Refusal(day.Value, last, arhi(), arhf(), argx()) is { } refusal)
                    return refusal;

                repeatRequest = new TaxiRepeatRequest {
                    WeekDays = arhi(),
                    EveryWeeks = arhf(),
                    Until = last,
                    OnPublicHolidays = onHolidays.IsOn,
                };
            }

            // Changes that apply to later bookings cannot move the date. Example: the booking is
            // on the 3rd and the field now says the 5th, so this is refused.
            if (arhp() && day.Value.Date != booking.PickupAt.Date)
                return "The later bookings take this change, but each stays on its own day. To move the day, change this booking alone, or cancel the later ones and add the repeat again.";

            var holiday = arhm();
            // A pick-up falling on the holiday that arhm returns is refused unless the holiday
            // toggle is on.
            if (holiday is not null && !onHolidays.IsOn)
                return TaxiRules.HolidayRefusal(holiday, today);

            DateTime? newLast = null;
            TaxiCancelledWithCompany? told = null;

            if (arhq())
            {
                if (!repeatEnd.TryParse(out var end) || end is null)
                    return "The repeat's last day does not read as a date.";

                // The end is sent only when it differs from the stored last date. Otherwise
                // newLast stays null and the repeat's end is left as it is.
                if (end.Value.Date != booking.Repeat.LastDate.Date)
                {
                    if (TaxiRepeatRules.EndRefusal(booking.PickupAt.Date, end.Value.Date) is { } endRefusal)
                        return endRefusal;

                    newLast = end.Value.Date;

                    if (arhs())
                    {
                        var toldLabel = endTold.Selected;
                        if (string.IsNullOrEmpty(toldLabel))
                            return "Say whether the company has been told about the taxis after the new last day.";

                        // The chosen label is mapped to its TaxiCancelledWithCompany value through
                        // the label and value pairs in TaxiRules.Told.
                        told = TaxiRules.Told.First(t => t.Item1 == toldLabel).Item2;
                    }
                }
            }

            // An unanswered question about the confirmation blocks the save. This is checked after
            // all field checks but before any side effects, so nothing is stored for a save that
            // cannot go ahead.
            if (argq._prefill is { AwaitingAnswer: true })
                return "Answer the question about the confirmation first, or discard it.";

            // Places marked to keep are stored on the client first, and the kept text replaces the
            // place sent with the booking. A refusal ends the save before the booking is sent, but
            // places already kept stay stored.
            if (fromKeep.Toggle.IsOn && arhb(argz, fromAddress))
            {
                var (kept, refused) = await argq.AddTaxiPlaceAsync(user, fromKeep, fromName, fromAddress, "pick-up");
                if (refused is not null)
                    return refused;

                pickupFrom = kept;
            }

            if (toKeep.Toggle.IsOn && arhb(arha, toAddress))
            {
                var (kept, refused) = await argq.AddTaxiPlaceAsync(user, toKeep, toName, toAddress, "destination");
                if (refused is not null)
                    return refused;

                goingTo = kept;
            }

            Guid? confirmationId = null;

            // Only a new booking whose prefill still holds a file gets the confirmation attached.
            // Edits never upload.
            if (booking is null && confirmationFile is { } file && argq._prefill is { HasFile: true })
            {
                try
                {
                    // The ??= operator means a second save after a later failure links the
                    // document already uploaded.
                    confirmationFiled ??= await argq._apiClient.UploadDocumentAsync(
                        "User", user.Id.ToString(), "TaxiConfirmation", file.Item1, "application/pdf", file.Item2);
                    confirmationId = confirmationFiled;
                }
                catch (Exception e)
                {
                    // A failed upload ends the save, so no booking exists without its
                    // confirmation.
                    return "The confirmation could not be filed, so the booking was not recorded. " + e.ToUserMessage();
                }
            }

            var request = new SaveTaxiBookingRequest {
                AccountId = accountId.Value,
                PickupAt = day.Value.Date.Add(at),
                ConfirmationDocumentId = confirmationId,
                PickupFrom = pickupFrom,
                GoingTo = goingTo,
                PickupFromPlace = argz() ? fromParts() : argy(from.Selected),
                GoingToPlace = arha() ? toParts() : argy(to.Selected),
                RepeatUntil = newLast,
                RepeatEndToldCompany = told,
                IsReturn = arhd(),
                ReturnPickup = arhd() ? returnPickup.Blank : null,
                Vehicle = argu(),
                UsesTotalMobility = argw() ? totalMobility.IsOn : null,
                BookingNumber = number.Blank,
                ReturnBookingNumber = arhe() ? returnNumber.Blank ?? string.Empty : null,
                Note = note.Blank,
                Repeat = repeatRequest,
                AndLater = arhp(),
            };

            try
            {
                // Whether a booking was loaded alone decides between adding and updating.
                if (booking is null)
                    await argq._apiClient.AddTaxiBookingAsync(user.Id, request);
                else
                    await argq._apiClient.UpdateTaxiBookingAsync(user.Id, booking.Id, request);

                return null;
            }
            catch (Exception e)
            {
                return argq.Refused(e);
            }
        }
    }

    /// <summary>Reads a dropped booking confirmation into the taxi form.</summary>
    private sealed class ConfirmationDrop
    {
        public PrefillBlock prefill;
        public TaxiBookingForm form;

        internal Task ReadAsync(string fileName, byte[] bytes)
        {
            // The file is stored and any earlier upload id is cleared before parsing, so the new
            // file is the one the save uploads.
            prefill.Begin(fileName);
            form.confirmationFile = (fileName, bytes);
            form.confirmationFiled = null;

            TaxiConfirmation? read = null;

            try
            {
                using var stream = new MemoryStream(bytes);
                // Any failure in reading or parsing leaves read null, so it takes the same route
                // as a file with no booking table.
                read = TaxiConfirmationParser.Parse(ServiceAuthorisationPdfReader.Read(stream));
            }
            catch
            {
                // A file that cannot be read is filled in by hand, as below.
            }

            if (read is null)
            {
                prefill.Refuse(fileName, "No booking table could be read from it, so the booking is filled in by hand. The file is still kept with the booking.", true);
                form.argq.Changed?.Invoke();
                return Task.CompletedTask;
            }

            // When the name on the file does not match the client, Apply is stored in _pendingRead
            // instead of run, and a question is shown. The save refuses until that question is
            // answered or discarded.
            if (!TaxiConfirmationRules.NamesClient(read.BookingName, form.user.FullName, form.user.PreferredName))
            {
                form.argq._pendingRead = new PendingRead(fileName, Apply);
                prefill.Ask(fileName, $"The confirmation is for {read.BookingName}, and this is {form.user.FullName}'s record. Is it the same person?");
                form.argq.Changed?.Invoke();
                return Task.CompletedTask;
            }

            Apply();
            return Task.CompletedTask;

            // Apply fills the form from read and collects notes in lines for anything it could not
            // settle. It ends by reporting the outcome and marking the editor as edited.
            void Apply()
            {
                var lines = new List<string>();

                var (matched, accountLine) = TaxiConfirmationRules.MatchAccount(read, form.accounts);

                if (matched is not null)
                    form.account.Set(TaxiRules.AccountLabel(matched));
                else if (accountLine is not null)
                    lines.Add(accountLine);

                // Dates are seeded as yyyy-MM-dd strings, the form the date fields then parse
                // back.
                var firstDay = TaxiConfirmationRules.FirstDay(read, form.today);
                Seed(form.date, firstDay.ToString("yyyy-MM-dd"));

                if (TaxiConfirmationRules.StartLine(read, firstDay, form.today) is { } startLine)
                    lines.Add(startLine);

                if (read.PickupTime is { } pickupTime)
                    Seed(form.time, TaxiRules.Time(firstDay.Add(pickupTime)));

                if (read.Days.Count > 0 || read.EndDate is not null)
                {
                    // Entry 1 of RepeatChoices is chosen when the file lists weekdays or an end
                    // date.
                    form.repeat.Set(TaxiRules.RepeatChoices[1].Item2);

                    // Example: a file with an end date but no weekdays and a first day on a
                    // Wednesday turns on only the Wednesday chip. Chip ids are compared with
                    // DayOfWeek numbers, where Sunday is 0.
                    foreach (ChipOption chip in form.days.Chips)
                        chip.IsOn = read.Days.Count == 0
                            ? chip.Id == (int)firstDay.DayOfWeek
                            : read.Days.Contains((DayOfWeek)chip.Id);

                    form.days.Touch();

                    if (read.EndDate is { } endDate)
                        Seed(form.until, endDate.ToString("yyyy-MM-dd"));
                }

                // A pick-up address that matches one of the client's places picks that place.
                // Otherwise the raw text goes into the typed address under "Somewhere else". With
                // no address, the field is left alone.
                var pickupPlace = TaxiConfirmationRules.MatchPlace(read.PickupAddress, form.clientPlaces);
                if (pickupPlace is not null)
                {
                    form.from.Set(pickupPlace);
                }
                else if (read.PickupAddress is { } pickupAddress)
                {
                    form.from.Set("Somewhere else");
                    form.fromAddress.SetText(pickupAddress);
                }

                var destinationPlace = TaxiConfirmationRules.MatchPlace(read.Destination, form.clientPlaces);
                if (destinationPlace is not null)
                {
                    form.to.Set(destinationPlace);
                }
                else if (read.Destination is { } destination)
                {
                    form.to.Set("Somewhere else");
                    form.toAddress.SetText(destination);
                }

                if (read.ReturnPickupTime is { } returnTime)
                {
                    form.trip.Set("Return trip");
                    Seed(form.returnPickup, TaxiRules.Time(firstDay.Add(returnTime)));
                }

                // A note read from the file is only put in when the note field is blank, so
                // nothing typed is overwritten.
                if (TaxiConfirmationRules.Note(read) is { } readNote && string.IsNullOrWhiteSpace(form.note.Value))
                    form.note.Set(readNote);

                if (TaxiConfirmationRules.TotalMobilityLine(read, form.hasCard, form.first) is { } mobilityLine)
                    lines.Add(mobilityLine);

                // The Total Mobility toggle is only ever switched on, and only for a client with a
                // card.
                if (read.MentionsTotalMobility && form.hasCard && !form.totalMobility.IsOn)
                    form.totalMobility.Toggle();

                if (TaxiConfirmationRules.PublicHolidaysLine(read) is { } holidaysLine)
                    lines.Add(holidaysLine);

                prefill.Complete(fileName, TaxiConfirmationRules.Outcome(read, matched is not null,
                    pickupPlace is not null, destinationPlace is not null, lines));
                form.argq.Edited();
            }
        }
    }

    /// <summary>Cancels a taxi booking, alone or with the later ones, whole or one half of a return trip.</summary>
    private sealed class TaxiCancellation
    {
        public TaxiBookingDto booking;
        /// <summary>
        /// The number of later bookings in the series that a cancellation may also take.
        /// </summary>
        public int later;
        public SelectField which;
        public bool halves;
        public SelectField whichTaxi;
        public SelectField why;
        public SelectField told;
        public ProfileEditor editor;

        internal string CompanyLine() => TaxiRules.CompanyLine(booking.CompanyName, booking.CompanyPhone);

        /// <summary>
        /// With no later bookings the choice in which is ignored, and only this booking is
        /// cancelled.
        /// </summary>
        internal bool AndLater() => later > 0 && which.Selected != "This one";

        /// <summary>
        /// Half trips are offered only when halves is set. Otherwise the whole booking is
        /// cancelled.
        /// </summary>
        internal TaxiTripPart? Part() => halves ? TaxiRules.PartFor(whichTaxi.Selected) : null;

        internal string Outcome()
        {
            if (Part() is not { } part)
            {
                if (!AndLater())
                    return "Moves to Cancelled, with your name and the reason";

                // Example: later = 3 reads "It and the 3 after it move to Cancelled…", while later
                // = 1 reads "the next one".
                return "It and the " + (later == 1 ? "next one" : $"{later} after it") + " move to Cancelled, with your name and the reason";
            }

            if (!AndLater())
                return TaxiRules.PartLabel(part) + " is cancelled, with your name and the reason. " +
                       TaxiRules.PartLabel(TaxiRules.OtherPart(part)) + " stays booked";

            return $"{TaxiRules.PartLabel(part)} is cancelled on it and on the return trips of the {(later == 1 ? "next one" : $"{later} after it")}, with your name and the reason. {TaxiRules.PartLabel(TaxiRules.OtherPart(part))} stays booked";
        }

        /// <summary>
        /// Both choices must be made before anything is sent. The request goes under the booking's
        /// own ClientId, and failures come back through Refused.
        /// </summary>
        internal async Task<string?> CancelAsync()
        {
            var reason = why.Selected;
            if (string.IsNullOrEmpty(reason))
                return "Say why the booking is cancelled.";

            var toldLabel = told.Selected;
            if (string.IsNullOrEmpty(toldLabel))
                return "Say whether the company has been told.";

            try
            {
                await editor._apiClient.CancelTaxiBookingAsync(booking.ClientId, booking.Id, new CancelTaxiBookingRequest {
                    Reason = reason,
                    CancelledWithCompany = TaxiRules.Told.First(t => t.Item1 == toldLabel).Item2,
                    AndLater = AndLater(),
                    Part = Part(),
                });

                return null;
            }
            catch (Exception e)
            {
                return editor.Refused(e);
            }
        }
    }

    private sealed partial class AlertForm
    {
        public SelectField kind;
        public AreaField headline;
        public DateField expires;
        public UserAlertDto current;
        public ServiceClientDetailsDto client;
        public TextField planLabel;
        public AreaField plan;
        public AreaField forStaff;
        public ProfileEditor editor;
        public UserDetailDto user;
    }
}
