/*
 * Turns one house form, named by a flow string such as "house.edit" or "med.dose", into a single
 * call on the API client and hands back that call's result. RunAsync offers the flow to
 * PropertyAsync, MedsAsync, SitesAsync, SiteNotesAsync and ResidentTimesAsync in that order, and
 * the first that returns non-null wins; anything left goes to RunAsync's own switch, which refuses
 * what it does not recognise. SendAsync wraps RunAsync with a HouseFlowKey, so a repeated press
 * reuses the request key and the key object learns of a failure or a settled answer. Each helper
 * reads the form through the same small parsers: a blank field becomes null, numbers and dates use
 * the invariant culture, and dates must be yyyy-MM-dd. UploadAsync and UploadEachAsync send picked
 * files one per request and fold any that fail into the Note of the result that was already saved.
 */
using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Geocoding;
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Client.Residential;
using Raldalio.Core.Houses;
using Raldalio.Core.Medications;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Residential;

/// <summary>
/// Sends a house form to the service that answers it.
/// </summary>
public static class HouseFlowRunner
{
    /// <summary>
    /// Refusal text that ResidentTimesAsync returns when BlockOf cannot build a block because the
    /// date, the from time or the to time is missing or does not parse.
    /// </summary>
    private const string DayTimesWords = "Set the day, and the times from and to.";

    /// <summary>The form's field that says whether a note belongs to the house or to its site — <c>scope</c>.</summary>
    public const string SiteNoteScope = "scope";

    /// <summary>
    /// What the page says when something may already have been saved with what was first sent, before the
    /// clerk changed the form.
    /// </summary>
    public const string MayBeSavedWithFirstValues =
        "This may already have been saved with what was first sent, before your changes. " +
        "Look at what is saved before you record it again.";

    /// <summary>
    /// Used by every number and date parse here, so the device's culture never changes how a field
    /// reads: "1,250.75" is always 1250.75 and never one thousand and a fraction.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Sends one form with the request key the caller holds, so a second press of the same button sends the
    /// same key and finds what the first one saved rather than saving it twice.
    /// </summary>
    public static async Task<HouseWriteResultDto> SendAsync(
        IRaldalioApiClient api, string flow, HouseFlows.Ctx c, IReadOnlyDictionary<string, string> v,
        string? acknowledge,
        IReadOnlyDictionary<string, List<PickedFile>>? files,
        HouseFlowKey key)
    {
        // The key comes from the caller's HouseFlowKey for these exact values, before anything is
        // sent, and is passed down so RunAsync uses it instead of making a fresh Guid.
        var requestKey = key.For(v);
        HouseWriteResultDto result;
        try
        {
            // RunAsync only reports what the service said; a refusal comes back as a result, not
            // as an exception.
            result = await RunAsync(api, flow, c, v, acknowledge, files, requestKey);
        }
        catch (Exception ex)
        {
            // Any exception, whether from the network or a parser, is first reported to the key
            // and then rethrown with "throw;", so the caller still sees the original exception and
            // its stack.
            key.Failed(ex);
            throw;
        }
        // The key is settled only when the flow is listed in AsksAfterKeyLookup and the answer
        // carries an Ask; every other result leaves the key as it is.
        if (result.Ask is not null && AsksAfterKeyLookup.Contains(flow))
        {
            key.Settled();
        }
        // The result goes back unchanged; SendAsync never rewrites a result.
        return result;
    }

    /// <summary>
    /// True when the page should say that something <em>may already have been saved with what was first sent</em>.
    /// </summary>
    public static bool MayBeSavedWithOtherValues(string flow, HouseFlowKey key,
        IReadOnlyDictionary<string, string> values, HouseWriteResultDto result) =>
        result.Ok && KeyedFlows.Contains(flow) && key.MayHoldOtherValues(values);

    /// <summary>
    /// Flows whose answer may come back as a question (an Ask) after the service has looked up the
    /// request key; SendAsync settles the key for these. Matching is ordinal, so a flow name must
    /// match in case as well.
    /// </summary>
    public static readonly System.Collections.Generic.IReadOnlySet<string> AsksAfterKeyLookup =
        new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal)
        { "med.dose" };

    /// <summary>
    /// The flows that send the request key to the service, so a retry finds what the first send saved.
    /// </summary>
    public static readonly System.Collections.Generic.IReadOnlySet<string> KeyedFlows =
        new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal)
        { "note.add", "site.note.add", "med.dose", "med.check", "med.supply" };

    /// <summary>
    /// Works without a HouseFlowKey, so it can be called directly; with a null key each call makes
    /// its own Guid, and a retry through this path alone carries a different key.
    /// </summary>
    public static async Task<HouseWriteResultDto> RunAsync(
        IRaldalioApiClient api, string flow, HouseFlows.Ctx c, IReadOnlyDictionary<string, string> v,
        string? acknowledge,
        IReadOnlyDictionary<string, List<PickedFile>>? files = null,
        string? key = null)
    {
        // Missing, null or whitespace-only fields all read as null; anything else is trimmed, so "
        // 12 " reads as "12". Every other parser goes through this one, so a blank field gives
        // null rather than a parse failure.
        string? S(string name) =>
            v.TryGetValue(name, out var text) && !string.IsNullOrWhiteSpace(text) ? text.Trim() : null;
        // "12" gives 12, and " -3" gives -3 once trimmed; "12.5" or "abc" give null rather than
        // throwing.
        int? I(string name) => int.TryParse(S(name), NumberStyles.Integer, Inv, out var n) ? n : null;
        // NumberStyles.Number allows a sign, thousands separators and a decimal point, so
        // "-1,250.75" gives -1250.75; a currency symbol makes the parse fail and gives null.
        decimal? D(string name) => decimal.TryParse(S(name), NumberStyles.Number, Inv, out var n) ? n : null;
        // Only the exact yyyy-MM-dd shape is accepted; a value in another order or with a time
        // part gives null.
        DateTime? Dt(string name) =>
            DateTime.TryParseExact(S(name), "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d) ? d : null;
        // The time text is read by TimeFieldText.TryParse; when it does not accept the text, the
        // field counts as not given.
        TimeSpan? Tm(string name) => TimeFieldText.TryParse(S(name), out var t) ? t : null;
        // Builds the reason body shared by closes, removals and deletes; a blank reason is sent as
        // null.
        HouseReasonRequest Reason() => new() { Reason = S("reason") };

        // The flow counts as acknowledged whenever an acknowledge text was passed at all, even an
        // empty one; null means no one acknowledged.
        var human = acknowledge is not null;
        // One Guid for the whole send, so a second press of Save carries the same key as the first.
        var requestKey = key ?? Guid.NewGuid().ToString();

        // Each helper returns null when the flow is not one of its own or its context is missing,
        // so the order below decides which helper gets first say; a flow none of them takes falls
        // into the switch.
        var answer = await PropertyAsync(api, flow, c, v, files);
        if (answer is not null) return answer;

        answer = await MedsAsync(api, flow, c, v, acknowledge, requestKey);
        if (answer is not null) return answer;

        answer = await SitesAsync(api, flow, c, v);
        if (answer is not null) return answer;

        answer = await SiteNotesAsync(api, flow, c, v, requestKey);
        if (answer is not null) return answer;

        answer = await ResidentTimesAsync(api, flow, c, v);
        if (answer is not null) return answer;

        // Cases that need a selected resident, room, absence, stint, note, entry or receipt break
        // when it is absent, which leads to the refusal at the end instead of a call.
        switch (flow)
        {
            // A new house built from the form, with no site; SitesAsync handles the forms that
            // place a new house on a site.
            case "house.create":
                return await api.CreateHouseAsync(await NewHouseRequestAsync(api, v, null));

            // ModifiedAt is the loaded house's own stamp, sent back with the save. Any status
            // other than exactly "Inactive", blank included, is sent as Active, and an unknown
            // certification is sent as NotCertified.
            case "house.edit":
                return await api.SaveHouseAsync(c.House.Id, new SaveHouseRequest
                {
                    Name = S("name"), ShortCode = S("code"),
                    Capacity = I("capacity"), TotalRooms = I("rooms"), ClientRooms = I("clientRooms"),
                    Phone = S("phone"), Notes = S("notes"),
                    Status = S("status") == "Inactive" ? HouseStatus.Inactive : HouseStatus.Active,
                    Certification = S("cert") switch {
                        "Certified" => HouseCertificationStatus.Certified,
                        "Provisional" => HouseCertificationStatus.Provisional,
                        _ => HouseCertificationStatus.NotCertified },
                    CertificationExpiry = Dt("certExpiry"),
                    ModifiedAt = c.House.ModifiedAt
                });

            // AddressAsync gives null for a blank address box, and an empty HouseAddressDto is
            // then sent in its place; unchanged text that already has coordinates keeps them.
            case "house.address":
                return await api.SaveHouseAddressAsync(c.House.Id,
                    await AddressAsync(api, v, c.House.Address) ?? new HouseAddressDto());

            // The payment day is clamped to 0..255 before the byte cast, so "300" is sent as 255
            // and "-3" as 0. InAdvance is true only for "1", and a frequency or method that is not
            // an enum name goes as null.
            case "house.tenancy":
                return await api.SaveHouseTenancyAsync(c.House.Id, new SaveTenancyRequest
                {
                    ModifiedAt = c.House.ModifiedAt,
                    Tenancy = new HouseTenancyDto
                    {
                        Landlord = S("landlord"), Reference = S("reference"),
                        Rent = D("rent"), Bond = D("bond"),
                        PaymentDay = I("day") is { } day ? (byte)Math.Clamp(day, 0, 255) : null,
                        FirstPayment = Dt("first"), InAdvance = S("advance") == "1",
                        Frequency = Enum.TryParse<RentFrequency>(S("frequency"), out var f) ? f : null,
                        Method = Enum.TryParse<RentPaymentMethod>(S("method"), out var pm) ? pm : null,
                        ManagerName = S("pm"), ManagerPhone = S("pmPhone"), ManagerEmail = S("pmEmail")
                    }
                });

            // Closing and reopening both send only the trimmed reason.
            case "house.close":
                return await api.CloseHouseAsync(c.House.Id, Reason());
            case "house.reopen":
                return await api.ReopenHouseAsync(c.House.Id, Reason());

            // A blank team field sends the house's current TeamId, so the call does not clear the
            // team.
            case "house.team":
                return await api.SetHouseTeamAsync(c.House.Id, new SetHouseTeamRequest
                {
                    TeamId = I("team") ?? c.House.TeamId
                });

            // Takes no form values; only the house id is sent.
            case "house.teamKeep":
                return await api.BringHouseTeamUpToDateAsync(c.House.Id);

            // A blank client field sends 0 as the client id. The acknowledgement flag and its
            // reason come from the acknowledge argument.
            case "res.place":
                return await api.PlaceResidentAsync(c.House.Id, new PlaceResidentRequest
                {
                    ClientId = I("client").GetValueOrDefault(), EntryDate = Dt("entry"),
                    RoomId = I("room"), Notes = S("notes"),
                    Acknowledged = human, AcknowledgeReason = acknowledge
                });

            // Needs a current resident. Planned absences are cancelled unless the field is exactly
            // "Keep them", so a blank field cancels them.
            case "res.move":
                if (c.Resident is null) break;
                return await api.MoveResidentAsync(c.House.Id, c.Resident.PlacementId, new MoveResidentRequest
                {
                    ToHouseId = I("to"), MoveDate = Dt("date"),
                    NewPrimaryTeamId = I("team"),
                    CancelPlannedAbsences = S("absences") != "Keep them",
                    Acknowledged = human, AcknowledgeReason = acknowledge
                });

            // "Now" takes the house's Today and ignores the date field; any other choice reads the
            // date field.
            case "res.exit":
                if (c.Resident is null) break;
                return await api.ExitResidentAsync(c.House.Id, c.Resident.PlacementId, new ExitResidentRequest
                {
                    ExitDate = S("when") == "Now" ? c.House.Today : Dt("date"),
                    EndReasonId = I("reason"), Note = S("note"),
                    NewPrimaryTeamId = I("team"),
                    CancelPlannedAbsences = S("absences") != "Keep them"
                });

            // Assigns the selected resident's client to the picked room; a blank room field sends
            // room 0.
            case "res.room":
                if (c.Resident is null) break;
                return await api.AssignHouseRoomAsync(c.House.Id, I("room").GetValueOrDefault(), new AssignRoomRequest
                {
                    ClientId = c.Resident.ClientId
                });

            // Needs both a resident and a room they hold; a resident with no room leads to the
            // refusal. An unreadable "leave" choice leaves the room Vacant.
            case "res.unassign":
                if (c.Resident is null) break;
                if (c.Resident.RoomId is not { } roomId) break;
                return await api.UnassignHouseRoomAsync(c.House.Id, roomId, new UnassignRoomRequest
                {
                    Availability = Enum.TryParse<RoomAvailability>(S("leave"), out var av)
                        ? av : RoomAvailability.Vacant
                });

            // A current resident is checked first, then a former one. ClearPlannedExit is true
            // only when the stay had a planned exit and the form's exit is now blank; for example,
            // a stay with an exit and an emptied exit field clears it.
            case "res.correct":
                if (c.Resident is not null)
                    return await api.CorrectStayAsync(c.House.Id, c.Resident.PlacementId, new CorrectStayRequest
                    {
                        EntryDate = Dt("entry"), ExitDate = Dt("exit"),
                        ClearPlannedExit = c.Resident.ExitDate is not null && Dt("exit") is null,
                        Reason = S("reason")
                    });
                // A former stay is corrected with its dates and reason only; it never asks to
                // clear a planned exit.
                if (c.Former is not null)
                    return await api.CorrectStayAsync(c.House.Id, c.Former.PlacementId, new CorrectStayRequest
                    {
                        EntryDate = Dt("entry"), ExitDate = Dt("exit"),
                        Reason = S("reason")
                    });
                // Neither a current nor a former stay was selected, so the refusal follows.
                break;

            // Clears the planned exit without sending any dates.
            case "res.clearExit":
                if (c.Resident is null) break;
                return await api.CorrectStayAsync(c.House.Id, c.Resident.PlacementId,
                    new CorrectStayRequest { ClearPlannedExit = true, Reason = S("reason") });

            // Reopens a former stay using that stay's placement id.
            case "res.reopen":
                if (c.Former is null) break;
                return await api.CorrectStayAsync(c.House.Id, c.Former.PlacementId,
                    new CorrectStayRequest { Reopen = true, Reason = S("reason") });

            // Removes the current resident's stay along with a reason.
            case "res.remove":
                if (c.Resident is null) break;
                return await api.RemoveStayAsync(c.House.Id, c.Resident.PlacementId, Reason());

            // A new room with no readable state is added as Vacant, unlike an edit.
            case "room.add":
                return await api.AddHouseRoomAsync(c.House.Id, new SaveRoomRequest
                {
                    Label = S("label"), Availability = Enum.TryParse<RoomAvailability>(S("state"), out var az)
                        ? az : RoomAvailability.Vacant,
                    Notes = S("notes"), AccessibilityNotes = S("access")
                });

            // On an edit, an unreadable state is sent as null rather than Vacant.
            case "room.edit":
                if (c.Room is null) break;
                return await api.SaveHouseRoomAsync(c.House.Id, c.Room.Id, new SaveRoomRequest
                {
                    Label = S("label"),
                    Availability = Enum.TryParse<RoomAvailability>(S("state"), out var ar) ? ar : null,
                    Notes = S("notes"), AccessibilityNotes = S("access")
                });

            // Deletes the selected room along with a reason.
            case "room.delete":
                if (c.Room is null) break;
                return await api.DeleteHouseRoomAsync(c.House.Id, c.Room.Id, Reason());

            // The resident is found among the house's residents by the placement id in "who"; when
            // nothing matches, a refusal comes back and no call is made.
            case "room.assign":
                if (c.Room is null) break;
                // The dialog offered residents by name; the wire takes the client, so the pick and the room
                // are sent together rather than remembering which one was chosen.
                if (c.House.Residents.FirstOrDefault(r => r.PlacementId == I("who")) is not { } resident)
                    return HouseWriteResultDto.Refused("Choose the resident.");
                return await api.AssignHouseRoomAsync(c.House.Id, c.Room.Id,
                    new AssignRoomRequest { ClientId = resident.ClientId });

            // A blank client field sends 0. The start and return times are optional and are sent
            // as null when they do not parse.
            case "abs.record":
                return await api.RecordAbsenceAsync(c.House.Id, new SaveAbsenceRequest
                {
                    ClientId = I("client").GetValueOrDefault(), ReasonId = I("reason"),
                    StartDate = Dt("from"), StartTime = Tm("fromTime"),
                    ReturnDate = Dt("back"), ReturnTime = Tm("backTime"),
                    Notes = S("notes")
                });

            // Marks the selected absence as ended, using the return date and time from the form.
            case "abs.returned":
                if (c.Absence is null) break;
                return await api.MarkAbsenceReturnedAsync(c.House.Id, c.Absence.Id, new AbsenceReturnedRequest
                {
                    ReturnDate = Dt("back"), ReturnTime = Tm("backTime")
                });

            // The client always comes from the absence being corrected, never from the form, so a
            // correction cannot move the absence to another resident.
            case "abs.correct":
                if (c.Absence is null) break;
                return await api.CorrectAbsenceAsync(c.House.Id, c.Absence.Id, new SaveAbsenceRequest
                {
                    ClientId = c.Absence.ClientId, ReasonId = I("reason"),
                    StartDate = Dt("from"), StartTime = Tm("fromTime"),
                    ReturnDate = Dt("back"), ReturnTime = Tm("backTime"),
                    Notes = S("notes")
                });

            // Deletes the selected absence along with a reason.
            case "abs.delete":
                if (c.Absence is null) break;
                return await api.DeleteAbsenceAsync(c.House.Id, c.Absence.Id, Reason());

            // A blank user field sends 0 as the user id.
            case "staff.add":
                return await api.AddHouseStaffAsync(c.House.Id, new AddStaffRequest
                {
                    UserId = I("user").GetValueOrDefault(), StartDate = Dt("start")
                });

            // "Now" takes the house's Today as the end date. A replacement team is sent only when
            // one was picked.
            case "staff.end":
                if (c.Stint is null) break;
                return await api.EndHouseStaffAsync(c.House.Id, c.Stint.Id, new EndStaffRequest
                {
                    EndDate = S("when") == "Now" ? c.House.Today : Dt("end"),
                    ReplacementTeamId = I("team")
                });

            case "note.add":
                // Two valid targets: the house, or the site it belongs to. A house with no site cannot be
                // written at a site it is not part of.
                if (S(SiteNoteScope) == "site" && c.House.Site is { } noteSite)
                    return await api.AddSiteNoteAsync(noteSite.Id, new SaveHouseNoteRequest
                    {
                        CategoryId = I("category"), Title = S("title"),
                        Body = v.GetValueOrDefault("body"),
                        TierId = I("tier"),
                        IdempotencyKey = requestKey
                    });
                // The body is read raw, so it is not trimmed. "also" is a comma list of house ids
                // with empty entries dropped, so "3,,7" gives [3, 7] and a blank field gives an
                // empty list; the site branch above sends no extra houses.
                return await api.AddHouseNoteAsync(c.House.Id, new SaveHouseNoteRequest
                {
                    CategoryId = I("category"), Title = S("title"),
                    Body = v.GetValueOrDefault("body"),
                    TierId = I("tier"),
                    // A second press carries the same key, so a retry finds the note the first one saved
                    // instead of a copy of it.
                    IdempotencyKey = requestKey,
                    AlsoHouseIds = (S("also") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => int.Parse(x, Inv)).ToList()
                });

            // A blank tier keeps the note's current tier.
            case "note.edit":
                if (c.Note is null) break;
                return await api.SaveHouseNoteAsync(c.House.Id, c.Note.Id, new SaveHouseNoteRequest
                {
                    CategoryId = I("category"), Title = S("title"),
                    Body = v.GetValueOrDefault("body"),
                    TierId = I("tier") ?? c.Note.TierId
                });

            // Deletes the selected house note; no reason is sent.
            case "note.delete":
                if (c.Note is null) break;
                return await api.DeleteHouseNoteAsync(c.House.Id, c.Note.Id);

            // The organisation's settings are used unless the choice is exactly "This house". The
            // four counts go as null when blank.
            case "brief.lookback":
                return await api.SaveBriefingLookbackAsync(c.House.Id, new BriefingLookbackRequest
                {
                    UseOrganisation = S("org") != "This house",
                    HouseNotes = I("houseNotes"), ResidentNotes = I("residentNotes"),
                    Hazards = I("hazards"), Incidents = I("incidents"),
                    Reason = S("reason")
                });

            // The expense is saved first, because its receipts need the new entry's id.
            case "fund.spend":
                {
                    var added = await api.AddHouseFundEntryAsync(c.House.Id, new FundEntryRequest
                    {
                        Type = HouseFundEntryType.Expense,
                        Date = Dt("date"), Description = S("what"), Amount = D("amount"),
                        StaffUserId = I("staff")
                    });
                    // A refusal, or a success with no id, comes back as it is and no files are
                    // sent.
                    if (!added.Ok || added.Id is not { } id) return added;
                    // With an id, the receipts are sent against the new entry. Any that fail turn
                    // into a Note on the saved result, so the entry still counts as saved.
                    return await UploadAsync(api, c.House.Id, id, files?.GetValueOrDefault("files"), added, "Spending saved");
                }

            // An adjustment reads the "signed" amount and a deposit reads "amount"; both take
            // their description from the reason field.
            case "fund.in":
                {
                    var adjustment = S("type") == "Adjustment";
                    return await api.AddHouseFundEntryAsync(c.House.Id, new FundEntryRequest
                    {
                        Type = adjustment ? HouseFundEntryType.Adjustment : HouseFundEntryType.Deposit,
                        Date = Dt("date"), Description = S("reason"),
                        Amount = adjustment ? D("signed") : D("amount")
                    });
                }

            // Corrects the selected entry. The correction reason goes along with the new values.
            case "fund.correct":
                if (c.Entry is null) break;
                return await api.CorrectHouseFundEntryAsync(c.House.Id, c.Entry.Id,
                    new FundCorrectRequest
                    {
                        Date = Dt("date"), Description = S("what"), Amount = D("amount"),
                        Reason = S("reason"), StaffUserId = I("staff")
                    });

            // Reverses the selected entry along with a reason.
            case "fund.reverse":
                if (c.Entry is null) break;
                return await api.ReverseHouseFundEntryAsync(c.House.Id, c.Entry.Id, Reason());

            // Receipts for an existing entry are sent with alone set, so the first file's refusal
            // or exception comes back as the answer; on success the answer is Done with the
            // entry's id.
            case "fund.receipt":
                if (c.Entry is null) break;
                return await UploadAsync(api, c.House.Id, c.Entry.Id, files?.GetValueOrDefault("files"),
                    HouseWriteResultDto.Done(c.Entry.Id), "Receipt added", alone: true);

            // Removes the selected receipt along with a reason.
            case "fund.receiptRemove":
                if (c.Receipt is null) break;
                return await api.RemoveHouseFundReceiptAsync(c.House.Id, c.Receipt.Id, Reason());

            // The fund is on only when "on" is "1". BasedOnModifiedAt is null when no fund was
            // loaded, and otherwise the loaded fund's stamp.
            case "fund.setup":
                return await api.SetUpHouseFundAsync(c.House.Id, new FundSetupRequest
                {
                    On = S("on") == "1", Name = S("name"), BankReference = S("reference"),
                    Amount = D("amount"),
                    Frequency = Enum.TryParse<HouseFundFrequency>(S("freq"), out var fr) ? fr : null,
                    NextTopUp = Dt("next"),
                    BasedOnModifiedAt = c.Fund?.ModifiedAt
                });

            // The new form's record id becomes the result's id. Without one, the service's message
            // is passed on, or a fixed message when it has none.
            case "inc.report":
                // The report is started as an incident form for the chosen resident.
                var report = await api.StartFormAsync(
                    new StartFormRequest("incident", I("client"), null, null, false, null));
                return report.Ok && report.NewRecordId is { } reportId
                    ? HouseWriteResultDto.Done(reportId)
                    : HouseWriteResultDto.Refused(report.Message ?? "The report was not started.");
        }
        // Reached by an unknown flow and by every case above that broke for missing context.
        return HouseWriteResultDto.Refused("That act is not available here.");
    }

    /// <summary>
    /// Sends each picked file in its own request, as the document service expects — the file travels inside
    /// the request, so it cannot be batched. A run of refusals would otherwise hide behind one despite the
    /// plural promise on the button, and a transport fault meant the entry was saved without its documents,
    /// so the dialog closed as though they had gone with it.
    /// <para>
    /// <paramref name="alone"/> is for dropping a single file on a section of the screen, where a mismatched
    /// type can only ever be the one thing that was picked: the first file is sent on its own, so a refusal
    /// there comes back as the answer rather than being folded into the notice for the save.
    /// </para>
    /// </summary>
    private static async Task<HouseWriteResultDto> UploadAsync(
        IRaldalioApiClient api, int houseId, int entryId,
        List<PickedFile>? picked, HouseWriteResultDto saved, string done, bool alone = false)
    {
        // One "name: reason" line for each file that did not go, joined later into the Note.
        var failed = new List<string>();
        // Counts the files that went through; with alone set, only a failure before the first
        // success is handed back directly.
        var sent = 0;
        // Set when any failure was a connection given up with the outcome unknown, which turns
        // "was not added" into "may not have been added".
        var unsure = false;
        // Set when any failure may still land, which adds the advice to wait a few minutes.
        var later = false;
        // A null list sends nothing and returns the saved result unchanged.
        foreach (var file in picked ?? [])
        {
            HouseWriteResultDto one;
            try
            {
                // Every file goes in its own request, in the order picked, against the same entry.
                one = await api.AddHouseFundReceiptAsync(houseId, entryId, file.Name, file.Type, file.Bytes);
            }
            catch (Exception ex) when (!alone || sent > 0)
            {
                // Should this one still have landed after the connection was given up on, the next save asks
                // again about something already there, and asking is what turns a doubt into two receipts.
                failed.Add(file.Name + ": " + UploadFailure(ex));
                unsure |= ex is ConnectivityException { Kind: ConnectivityKind.UncertainOutcome };
                later |= ex is ConnectivityException { MayStillLand: true };
                continue;
            }
            // A refusal from the service is not an exception. With alone set and nothing sent yet,
            // it comes straight back as the answer; otherwise it is listed and the loop moves on.
            if (one.Problem is { } refused)
            {
                if (alone && sent == 0) return one;
                failed.Add(file.Name + ": " + refused);
                continue;
            }
            // Only a file with no exception and no Problem counts as sent.
            sent++;
        }

        // When nothing failed, the saved result comes back as it is, with no note.
        if (failed.Count == 0) return saved;
        // The note is written onto the saved result itself. Two definite refusals give, for
        // example, "Receipt added, but 2 receipts were not added (a.pdf: ...; b.jpg: ...). Add it
        // from the entry."
        saved.Note = done + ", but " + (failed.Count == 1 ? "a receipt " : failed.Count + " receipts ")
            + NotAdded(failed.Count, unsure) + " (" + string.Join("; ", failed) + "). "
            + (!unsure ? "Add it from the entry."
                : later ? "Look at the entry in a few minutes before adding it again."
                : "Look at the entry before adding it again.");
        // Still a success: the entry is saved even when some receipts are not.
        return saved;
    }

    /// <summary>
    /// How a file that failed is said to have ended — "was not added" where the refusal was definite,
    /// "may not have been added" where the connection was given up on with the save on the line.
    /// </summary>
    internal static string NotAdded(int count, bool unsure) =>
        (count == 1, unsure) switch
        {
            (true, false) => "was not added",
            (true, true) => "may not have been added",
            (false, true) => "may not have been added",
            (false, false) => "were not added"
        };

    /// <summary>
    /// A ConnectivityException speaks through its own Clause; any other exception goes through
    /// ToUserMessage.
    /// </summary>
    internal static string UploadFailure(Exception ex) =>
        ex is ConnectivityException cx ? cx.Clause : ex.ToUserMessage();

    /// <summary>Calls on a medication line of the board. Null when the flow is not one: it belongs to the
    /// ordinary writing.</summary>
    private static async Task<HouseWriteResultDto?> MedsAsync(
        IRaldalioApiClient api, string flow, HouseFlows.Ctx c, IReadOnlyDictionary<string, string> v,
        string? acknowledge, string requestKey)
    {
        // The same blank-to-null parsers as RunAsync, repeated locally so this helper reads the
        // form the same way.
        string? S(string name) =>
            v.TryGetValue(name, out var text) && !string.IsNullOrWhiteSpace(text) ? text.Trim() : null;
        int? I(string name) => int.TryParse(S(name), NumberStyles.Integer, Inv, out var n) ? n : null;
        DateTime? Dt(string name) =>
            DateTime.TryParseExact(S(name), "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d) ? d : null;
        TimeSpan? Tm(string name) => TimeFieldText.TryParse(S(name), out var t) ? t : null;
        // "rights" is a comma list of the checks ticked, so "patient,dose" makes Right("dose")
        // true and Right("route") false; matching is exact and case-sensitive.
        bool Right(string option) =>
            (S("rights") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Contains(option);

        // Medication flows need the board, a resident on it and a line; without all three this
        // returns null and RunAsync tries the next helper.
        if (c?.Board is not { } day || c.MedResident is not { } mr || c.MedLine is not { } ml) return null;
        switch (flow)
        {
            // A line counts as scheduled when it is not PRN and at least one slot is in one of
            // these statuses; a non-PRN line whose slots are all in other statuses is recorded
            // without a round.
            case "med.dose":
                var scheduled = !ml.IsPrn && ml.Slots.Any(s => s.Effective is
                    DoseStatus.Due or DoseStatus.Late or DoseStatus.Taken or DoseStatus.Missed
                    or DoseStatus.Locked or DoseStatus.DoubleDose or DoseStatus.Overdue);
                // The given time is added to the board day's date and converted by NzClock.ToUtc;
                // a blank or unreadable time sends GivenAt as null. An unreadable status goes as
                // null.
                return await api.RecordMedicationDoseAsync(mr.ClientId, ml.Id,
                    new RecordDoseRequest
                    {
                        Status = Enum.TryParse<DoseStatus>(S("status"), out var recordedStatus)
                            ? recordedStatus
                            : null,
                        GivenAt = Tm("time") is { } given
                            ? NzClock.ToUtc(day.Day.Date + given)
                            : null,
                        // A scheduled dose carries the round and the day; a PRN record carries neither.
                        Round = scheduled ? c.MedRound : null,
                        RoundOn = scheduled ? day.Day : null,
                        // What was checked against the label is read from the one "rights" field.
                        RightPatient = Right("patient"), RightMedication = Right("medication"),
                        RightDose = Right("dose"), RightRoute = Right("route"), RightTime = Right("time"),
                        PrnIndication = S("why"), Notes = v.GetValueOrDefault("notes"),
                        AllergyOverrideReason = acknowledge,
                        // A second press carries the same key, so a retry finds the dose the first one
                        // recorded instead of recording it twice.
                        ClientRequestId = requestKey
                    });
            // The line counts as compared only when "compared" is "1". The request key lets a
            // repeated check be recognised.
            case "med.check":
                return await api.CheckMedicationLineAsync(mr.ClientId, ml.Id,
                    new CheckLineRequest { Compared = S("compared") == "1", ClientRequestId = requestKey });
            // Received and remaining counts go as null when blank; the same request key marks a
            // repeated send.
            case "med.supply":
                return await api.RecordMedicationSupplyAsync(mr.ClientId, ml.Id,
                    new RecordSupplyRequest
                    {
                        ReceivedOn = Dt("received"),
                        Covers = Enum.TryParse<SupplyPeriod>(S("covers"), out var period) ? period : null,
                        Received = I("count"),
                        // What was left before the new supply arrived.
                        RemainingBefore = I("left"),
                        ClientRequestId = requestKey
                    });
        }
        // Not a medication flow, so RunAsync goes on to the other helpers.
        return null;
    }

    /// <summary>
    /// Everything about the building itself: its assets and belongings, maintenance tasks, utilities and
    /// trades, hazards, fire plan and logs, layout, damage and codes. Null where the flow is not one.
    /// </summary>
    private static async Task<HouseWriteResultDto?> PropertyAsync(
        IRaldalioApiClient api, string flow, HouseFlows.Ctx c, IReadOnlyDictionary<string, string> v,
        IReadOnlyDictionary<string, List<PickedFile>>? files)
    {
        // Every property call is made against this house's id.
        var h = c.House;

        string? S(string name) =>
            v.TryGetValue(name, out var text) && !string.IsNullOrWhiteSpace(text) ? text.Trim() : null;
        int? I(string name) => int.TryParse(S(name), NumberStyles.Integer, Inv, out var n) ? n : null;
        decimal? D(string name) => decimal.TryParse(S(name), NumberStyles.Number, Inv, out var n) ? n : null;
        DateTime? Dt(string name) =>
            DateTime.TryParseExact(S(name), "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d) ? d : null;
        TimeSpan? Tm(string name) => TimeFieldText.TryParse(S(name), out var t) ? t : null;
        HouseReasonRequest Reason() => new() { Reason = S("reason") };
        // With no files picked, an empty list is used, so UploadEachAsync sees zero files instead
        // of null.
        List<PickedFile> Files() => files?.GetValueOrDefault("files") ?? new List<PickedFile>();

        // A trade picked from the house's list, or the name and phone typed in.
        (string? Name, string? Phone) Contractor()
        {
            // A trade id that matches a trade in the house's property list supplies that trade's
            // company and phone; an unmatched id, or no property data, falls back to the typed
            // fields.
            if (I("trade") is { } tradeId
                && c.Property?.Trades.FirstOrDefault(t => t.Id == tradeId) is { } trade)
                return (trade.Company, trade.Phone);
            return (S("contractor"), S("phone"));
        }

        // "Somewhere else" takes the free-text location; any other choice is sent as it stands.
        string? Location() => S("location") == "Somewhere else" ? S("locationElse") : S("location");

        // Used for both assets and belongings, so the two forms share field names.
        SaveHouseItemRequest SaveItem() => new()
        {
            Name = S("name"), CategoryId = I("category"), Description = v.GetValueOrDefault("description"),
            Location = Location(), Value = D("value")
        };

        // A type passed in wins; otherwise the form's type is parsed, and an unreadable one goes
        // as null.
        ItemEventRequest ItemEvent(AssetEventType? type = null) => new()
        {
            Type = type ?? (Enum.TryParse<AssetEventType>(S("type"), out var parsed) ? (AssetEventType?)parsed : null),
            Date = Dt("date"), Description = v.GetValueOrDefault("description"), Cost = D("cost")
        };

        // was is null on add and the loaded task on edit, so only an edit carries a ModifiedAt
        // stamp back; the extra houses come from HouseFlows.AlsoHouses.
        SaveMaintenanceTaskRequest SaveMaintenanceTask(MaintenanceTaskDto? was)
        {
            var (contractor, contractorPhone) = Contractor();
            return new SaveMaintenanceTaskRequest
            {
                TaskName = S("task"), CategoryId = I("category"),
                Frequency = Enum.TryParse<MaintenanceFrequency>(S("frequency"), out var frequency) ? frequency : null,
                NextDue = Dt("due"), EstimatedCost = D("estimate"),
                Contractor = contractor, ContractorPhone = contractorPhone,
                Notes = v.GetValueOrDefault("notes"), LastDone = Dt("last"), ActualCost = D("actual"),
                ModifiedAt = was?.ModifiedAt,
                AlsoHouseIds = HouseFlows.AlsoHouses(h, v)
            };
        }

        // Used both to complete a task and to correct a recorded completion, so both forms read
        // the same fields.
        CompleteTaskRequest CompleteTask()
        {
            var (contractor, contractorPhone) = Contractor();
            return new CompleteTaskRequest
            {
                CompletedOn = Dt("done"), Cost = D("cost"),
                Contractor = contractor, ContractorPhone = contractorPhone,
                Note = v.GetValueOrDefault("note")
            };
        }

        // The account is read directly rather than through S: a field that is present but blank is
        // sent as an empty string, and only a missing field is sent as null.
        SaveUtilityRequest SaveUtility() => new()
        {
            TypeId = I("utilType"), Provider = S("provider"),
            Account = v.TryGetValue("account", out var account) ? (account ?? "").Trim() : null,
            Phone = S("utilPhone"),
            Method = Enum.TryParse<UtilityPaymentMethod>(S("method"), out var method) ? method : null,
            PaymentDay = I("day"), Amount = D("amount"), Notes = v.GetValueOrDefault("utilNotes")
        };

        // Extra house ids come from the comma-separated "also" field; an edit empties that list
        // after this builds it.
        SaveTradeRequest SaveTrade() => new()
        {
            TypeId = I("tradeType"), Company = S("company"), Contact = S("contact"),
            Phone = S("tradePhone"), EmergencyPhone = S("emergency"), Email = S("email"),
            Notes = v.GetValueOrDefault("tradeNotes"),
            AlsoHouseIds = (S("also") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => int.Parse(x, Inv)).ToList()
        };

        // On edit, a blank identified date, likelihood, consequence or review date keeps the
        // hazard's current value. The likelihood and consequence numbers are cast through byte to
        // RiskLevel.
        SaveHazardRequest SaveHazard(HazardDto? was)
        {
            // The responsible person is either a numeric user id or "other" with a typed name; a
            // blank field leaves both null.
            var person = S("person");
            return new SaveHazardRequest
            {
                DateIdentified = Dt("identified") ?? was?.DateIdentified,
                Area = S("area"), Hazard = v.GetValueOrDefault("hazard"),
                WhoMayBeHarmed = S("who"), PossibleHarm = S("harm"),
                Likelihood = I("likelihood") is { } l ? (RiskLevel)(byte)l : was?.Likelihood,
                Consequence = I("consequence") is { } cq ? (RiskLevel)(byte)cq : was?.Consequence,
                Controls = v.GetValueOrDefault("controls"), FurtherAction = v.GetValueOrDefault("further"),
                PersonResponsibleUserId = person is not null && person != "other"
                    && int.TryParse(person, NumberStyles.Integer, Inv, out var userId) ? userId : null,
                PersonResponsibleName = person == "other" ? S("personName") : null,
                Target = Dt("target"),
                NextReview = Dt("next") ?? was?.NextReview,
                ModifiedAt = was?.ModifiedAt,
                AlsoHouseIds = HouseFlows.AlsoHouses(h, v)
            };
        }

        // The tradesperson is read only when editing an existing report; a new report is sent with
        // neither name nor phone.
        SaveDamageReportRequest SaveDamage(DamageReportDto? was)
        {
            (string? tradeName, string? tradePhone) = was is not null ? Contractor() : (null, null);
            return new SaveDamageReportRequest
            {
                ReportedOn = Dt("reported"), Description = v.GetValueOrDefault("description"),
                Location = Location(),
                Severity = Enum.TryParse<DamageSeverity>(S("severity"), out var severity) ? severity : null,
                Notes = v.GetValueOrDefault("notes"),
                Status = Enum.TryParse<DamageStatus>(S("status"), out var status) ? status : null,
                AssessmentNotes = v.GetValueOrDefault("assessment"),
                TradespersonName = tradeName, TradespersonPhone = tradePhone,
                QuoteAmount = D("quote"), QuoteOn = Dt("quoteOn"), ApprovedOn = Dt("approvedOn"),
                RepairOn = Dt("repairOn"), RepairCost = D("cost"),
                RepairNotes = v.GetValueOrDefault("repairNotes"), PaidOn = Dt("paidOn"),
                InsuranceClaimNumber = S("claim"), InsuranceClaimOn = Dt("claimOn"),
                InsurancePaid = D("insurancePaid"), InsurancePaidOn = Dt("insurancePaidOn"),
                ModifiedAt = was?.ModifiedAt
            };
        }

        // The kind chooses the fields: drills take "drillBy" and other kinds "insBy", and alarm
        // tests take "alarmAction" while others take "insAction".
        SaveFireLogRequest SaveFireLog(FireLogKind? kind, FireLogDto? was) => new()
        {
            Kind = kind, OccurredOn = Dt("date"), OccurredAt = Tm("time"),
            ConductedBy = kind == FireLogKind.Drill ? S("drillBy") : S("insBy"),
            Result = Enum.TryParse<FireInspectionResult>(S("result"), out var result) ? result : null,
            ItemsChecked = v.GetValueOrDefault("checked"), IssuesFound = v.GetValueOrDefault("issues"),
            NextDueOn = Dt("next"),
            ParticipantCount = I("people"), EvacuationMinutes = I("minutes"),
            Observations = v.GetValueOrDefault("observations"),
            Reason = v.GetValueOrDefault("reason"), Outcome = v.GetValueOrDefault("outcome"),
            ActionRequired = kind == FireLogKind.AlarmTest
                ? v.GetValueOrDefault("alarmAction") : v.GetValueOrDefault("insAction"),
            ModifiedAt = was?.ModifiedAt,
            AlsoHouseIds = HouseFlows.AlsoHouses(h, v)
        };

        // Cases break when their selected item is missing, so the null at the end sends the flow
        // on to the other helpers and, in the end, to RunAsync's refusal.
        switch (flow)
        {
            case "asset.add":
                return await api.AddHouseAssetAsync(h.Id, SaveItem());
            case "asset.edit":
                if (c.Item is not null) return await api.SaveHouseAssetAsync(h.Id, c.Item.Id, SaveItem());
                break;
            case "asset.remove":
                if (c.Item is not null) return await api.RemoveHouseAssetAsync(h.Id, c.Item.Id, Reason());
                break;
            // Only a new belonging takes its owner from the form; belonging edits do not send an
            // owner.
            case "bel.add":
                var belonging = SaveItem();
                belonging.ClientId = I("owner");
                return await api.AddHouseBelongingAsync(h.Id, belonging);
            case "bel.edit":
                if (c.Item is not null) return await api.SaveHouseBelongingAsync(h.Id, c.Item.Id, SaveItem());
                break;
            case "bel.remove":
                if (c.Item is not null) return await api.RemoveHouseBelongingAsync(h.Id, c.Item.Id, Reason());
                break;
            // c.Belonging decides whether the event goes to the belonging or to the asset with the
            // same item id.
            case "item.event":
                if (c.Item is not null)
                    return c.Belonging
                        ? await api.AddHouseBelongingEventAsync(h.Id, c.Item.Id, ItemEvent())
                        : await api.AddHouseAssetEventAsync(h.Id, c.Item.Id, ItemEvent());
                break;
            // A restore is an ordinary event whose type is forced to Restored, whatever the form's
            // type field says.
            case "item.restore":
                if (c.Item is not null)
                    return c.Belonging
                        ? await api.AddHouseBelongingEventAsync(h.Id, c.Item.Id,
                            ItemEvent(AssetEventType.Restored))
                        : await api.AddHouseAssetEventAsync(h.Id, c.Item.Id,
                            ItemEvent(AssetEventType.Restored));
                break;
            // The event to delete is passed in SubId; without it nothing is sent.
            case "item.eventDelete":
                if (c.Item is not null && c.SubId is { } eventId)
                    return c.Belonging
                        ? await api.DeleteHouseBelongingEventAsync(h.Id, c.Item.Id, eventId, Reason())
                        : await api.DeleteHouseAssetEventAsync(h.Id, c.Item.Id, eventId, Reason());
                break;
            case "task.add":
                return await api.AddHouseTaskAsync(h.Id, SaveMaintenanceTask(null));
            case "task.edit":
                if (c.Task is not null) return await api.SaveHouseTaskAsync(h.Id, c.Task.Id, SaveMaintenanceTask(c.Task));
                break;
            case "task.start":
                if (c.Task is not null) return await api.StartHouseTaskAsync(h.Id, c.Task.Id);
                break;
            case "task.complete":
                if (c.Task is not null) return await api.CompleteHouseTaskAsync(h.Id, c.Task.Id, CompleteTask());
                break;
            // "clear" set to "1" sends only Clear; any other value books the day and times.
            case "task.book":
                if (c.Task is not null)
                    return await api.BookHouseTaskAsync(h.Id, c.Task.Id, S("clear") == "1"
                        ? new BookTaskRequest { Clear = true }
                        : new BookTaskRequest
                        {
                            Date = Dt("day"), Start = Tm("start"), End = Tm("end")
                        });
                break;
            case "task.cancel":
                if (c.Task is not null) return await api.CancelHouseTaskAsync(h.Id, c.Task.Id, Reason());
                break;
            case "task.reactivate":
                if (c.Task is not null) return await api.ReactivateHouseTaskAsync(h.Id, c.Task.Id,
                    new ReactivateTaskRequest { NextDue = Dt("due") });
                break;
            case "task.delete":
                if (c.Task is not null) return await api.DeleteHouseTaskAsync(h.Id, c.Task.Id, Reason());
                break;
            // SubId holds the completion being corrected; the form's fields are read as for a new
            // completion.
            case "task.completionEdit":
                if (c.Task is not null && c.SubId is { } recordedId)
                    return await api.CorrectHouseCompletionAsync(h.Id, c.Task.Id, recordedId, CompleteTask());
                break;
            case "task.completionDelete":
                if (c.Task is not null && c.SubId is { } droppedId)
                    return await api.DeleteHouseCompletionAsync(h.Id, c.Task.Id, droppedId, Reason());
                break;
            case "task.invoice":
                // Each file is its own request - the file travels inside the request.
                if (c.Task is { } task && c.SubId is { } completion)
                    return await UploadEachAsync(Files(),
                        f => api.AddHouseInvoiceAsync(h.Id, task.Id, completion, f.Name, f.Type, f.Bytes),
                        HouseWriteResultDto.Done(completion), "Invoice uploaded", alone: true);
                break;
            case "task.invoiceRemove":
                if (c.Task is not null && c.SubId is { } invoiceId)
                    return await api.RemoveHouseInvoiceAsync(h.Id, c.Task.Id, invoiceId, Reason());
                break;
            // "Utility" adds a utility; any other kind, blank included, adds a trade.
            case "ut.add":
                return S("kind") == "Utility"
                    ? await api.AddHouseUtilityAsync(h.Id, SaveUtility())
                    : await api.AddHouseTradeAsync(h.Id, SaveTrade());
            case "util.edit":
                if (c.Utility is not null) return await api.SaveHouseUtilityAsync(h.Id, c.Utility.Id, SaveUtility());
                break;
            case "util.delete":
                if (c.Utility is not null) return await api.DeleteHouseUtilityAsync(h.Id, c.Utility.Id, Reason());
                break;
            // An edit sends an empty extra-house list, so changes to a trade are not copied to
            // other houses.
            case "trade.edit":
                if (c.Trade is not null)
                {
                    var trade = SaveTrade();
                    trade.AlsoHouseIds = new List<int>();
                    return await api.SaveHouseTradeAsync(h.Id, c.Trade.Id, trade);
                }
                break;
            case "trade.delete":
                if (c.Trade is not null) return await api.DeleteHouseTradeAsync(h.Id, c.Trade.Id, Reason());
                break;
            case "haz.raise":
                {
                    // The photos go with the hazard once it is saved.
                    var raised = await api.RaiseHouseHazardAsync(h.Id, SaveHazard(null));
                    // Photos are sent only after the hazard is saved with an id; failed photos
                    // become a Note on the raised result, while a refusal of the hazard itself
                    // comes back unchanged.
                    if (raised.Ok && raised.Id is { } hazardId)
                        return await UploadEachAsync(Files(),
                            f => api.AddHouseHazardPhotoAsync(h.Id, hazardId, f.Name, f.Type, f.Bytes),
                            raised, "Hazard raised");
                    return raised;
                }
            case "haz.edit":
                if (c.Hazard is not null) return await api.SaveHouseHazardAsync(h.Id, c.Hazard.Id, SaveHazard(c.Hazard));
                break;
            // Unlike an edit, a review sends null for a blank likelihood or consequence instead of
            // keeping the current values.
            case "haz.review":
                if (c.Hazard is not null) return await api.ReviewHouseHazardAsync(h.Id, c.Hazard.Id,
                    new ReviewHazardRequest
                    {
                        ReviewedOn = Dt("reviewed"), NextReview = Dt("next"),
                        Likelihood = I("likelihood") is { } l ? (RiskLevel)(byte)l : null,
                        Consequence = I("consequence") is { } cq ? (RiskLevel)(byte)cq : null,
                        Controls = v.GetValueOrDefault("controls"), Note = v.GetValueOrDefault("note")
                    });
                break;
            case "haz.photo":
                if (c.Hazard is { } photoHazard)
                    return await UploadEachAsync(Files(),
                        f => api.AddHouseHazardPhotoAsync(h.Id, photoHazard.Id, f.Name, f.Type, f.Bytes),
                        HouseWriteResultDto.Done(photoHazard.Id), "Photos added", alone: true);
                break;
            case "haz.photoDelete":
                if (c.Hazard is not null && c.SubId is { } photoId)
                    return await api.DeleteHouseHazardPhotoAsync(h.Id, c.Hazard.Id, photoId, Reason());
                break;
            case "haz.close":
                if (c.Hazard is not null) return await api.CloseHouseHazardAsync(h.Id, c.Hazard.Id,
                    new CloseHazardRequest { ActionTaken = v.GetValueOrDefault("action") });
                break;
            case "haz.reopen":
                if (c.Hazard is not null) return await api.ReopenHouseHazardAsync(h.Id, c.Hazard.Id, Reason());
                break;
            case "haz.delete":
                if (c.Hazard is not null) return await api.DeleteHouseHazardAsync(h.Id, c.Hazard.Id, Reason());
                break;
            case "fire.plan":
                return await api.SaveHousePlanAsync(h.Id, new SaveEvacuationPlanRequest
                {
                    AssemblyPoint = S("assembly"), PrimaryExit = S("primary"),
                    SecondaryExit = S("secondary"), Details = v.GetValueOrDefault("details")
                });
            // "A staff member" sends the reviewer's user id and no name; any other choice sends
            // the typed name and no id.
            case "fire.review":
                return await api.ReviewHousePlanAsync(h.Id, new ReviewPlanRequest
                {
                    ReviewedOn = Dt("reviewed"), NextReviewDue = Dt("next"), Note = v.GetValueOrDefault("note"),
                    ReviewerUserId = S("by") == "A staff member" ? I("reviewer") : null,
                    ReviewerName = S("by") == "A staff member" ? null : S("name")
                });
            // Only the first picked file is sent. With alone set, an empty pick is refused with
            // "Choose a file."
            case "fire.doc":
                return await UploadEachAsync(Files().Take(1).ToList(),
                    f => api.AddHousePlanDocumentAsync(h.Id, f.Name, f.Type, f.Bytes),
                    HouseWriteResultDto.Done(h.Id), "Document uploaded", alone: true);
            case "fire.docRemove":
                return await api.RemoveHousePlanDocumentAsync(h.Id, Reason());
            // A house keeps a single layout, so only the first picked file is sent.
            case "layout.upload":
                return await UploadEachAsync(Files().Take(1).ToList(),
                    f => api.AddHouseLayoutAsync(h.Id, f.Name, f.Type, f.Bytes),
                    HouseWriteResultDto.Done(h.Id), "Layout uploaded", alone: true);
            case "layout.remove":
                return await api.RemoveHouseLayoutAsync(h.Id, Reason());

            case "damage.add":
                return await api.ReportHouseDamageAsync(h.Id, SaveDamage(null));
            case "damage.edit":
                if (c.Damage is not null) return await api.SaveHouseDamageAsync(h.Id, c.Damage.Id, SaveDamage(c.Damage));
                break;
            // The tradesperson comes from the picked trade or from the typed name and phone.
            case "damage.book":
                if (c.Damage is not null)
                {
                    var booked = Contractor();
                    return await api.BookHouseDamageAsync(h.Id, c.Damage.Id, new BookDamageRequest
                    {
                        Date = Dt("date"), Start = Tm("start"), End = Tm("end"),
                        TradespersonName = booked.Name, TradespersonPhone = booked.Phone
                    });
                }
                break;
            // Sends only Clear, with no date or times.
            case "damage.bookClear":
                if (c.Damage is not null)
                    return await api.BookHouseDamageAsync(h.Id, c.Damage.Id, new BookDamageRequest { Clear = true });
                break;
            // Records the repair date, cost, payment date and notes for the selected report.
            case "damage.repair":
                if (c.Damage is not null) return await api.RepairHouseDamageAsync(h.Id, c.Damage.Id,
                    new RepairDamageRequest
                    {
                        RepairOn = Dt("repairOn"), RepairCost = D("cost"), PaidOn = Dt("paidOn"),
                        RepairNotes = v.GetValueOrDefault("repairNotes")
                    });
                break;
            // Each document is its own request; the answer on success is Done with the report's
            // id.
            case "damage.doc":
                if (c.Damage is { } damageReport)
                    return await UploadEachAsync(Files(),
                        f => api.AddHouseDamageDocumentAsync(h.Id, damageReport.Id, f.Name, f.Type, f.Bytes),
                        HouseWriteResultDto.Done(damageReport.Id), "Documents added", alone: true);
                break;
            case "damage.delete":
                if (c.Damage is not null) return await api.DeleteHouseDamageAsync(h.Id, c.Damage.Id, Reason());
                break;

            // An unreadable kind is sent as null, and SaveFireLog then picks the inspection field
            // names.
            case "firelog.add":
                {
                    FireLogKind? addKind = Enum.TryParse<FireLogKind>(S("kind"), out var parsedKind) ? parsedKind : null;
                    return await api.AddHouseFireLogAsync(h.Id, SaveFireLog(addKind, null));
                }
            // An edit keeps the log's stored kind, so the same fields are read as when it was
            // added.
            case "firelog.edit":
                if (c.FireLog is not null) return await api.SaveHouseFireLogAsync(h.Id, c.FireLog.Id, SaveFireLog(c.FireLog.Kind, c.FireLog));
                break;
            case "firelog.delete":
                if (c.FireLog is not null) return await api.DeleteHouseFireLogAsync(h.Id, c.FireLog.Id, Reason());
                break;

            // "clear" lists the codes to remove. Each field named "code:<name>" with a non-blank
            // value sets that name, so "code:gate" is stored under "gate"; the value is not
            // trimmed.
            case "codes.change":
                var codes = new SaveCodesRequest { Clear = (S("clear") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList() };
                foreach (var (field, val) in v)
                    if (field.StartsWith("code:", StringComparison.Ordinal) && !string.IsNullOrWhiteSpace(val))
                        codes.Values[field.Substring(5)] = val;
                return await api.SaveHouseCodesAsync(h.Id, codes);
        }
        // Not a property flow; RunAsync moves on.
        return null;
    }

    /// <summary>
    /// Sends each picked file in its own request, as the service expects: the file travels inside the request, so
    /// it cannot be batched. A run of refusals would otherwise hide behind one despite the plural promise on the
    /// button, and a fault meant the entry was saved without its documents, so the page closed as though they had
    /// gone with it. <paramref name="alone"/> is for dropping one file: the first is sent by itself, so a refusal
    /// comes back as the answer rather than folded into the notice for the save.
    /// </summary>
    private static async Task<HouseWriteResultDto> UploadEachAsync(
        List<PickedFile> picked, Func<PickedFile, Task<HouseWriteResultDto>> send,
        HouseWriteResultDto saved, string done, bool alone = false)
    {
        // With alone set, an empty pick is refused before anything is sent; without it, an empty
        // pick returns the saved result as it is.
        if (alone && picked.Count == 0) return HouseWriteResultDto.Refused("Choose a file.");
        var failed = new List<string>();
        var sent = 0;
        var unsure = false;
        var later = false;
        // One request per file through the caller's send delegate, so the same loop serves
        // invoices, photos, plan documents, layouts and damage documents.
        foreach (var file in picked)
        {
            HouseWriteResultDto one;
            // With alone set and nothing sent yet, the filter lets an exception escape to the
            // caller instead of becoming a note.
            try { one = await send(file); }
            catch (Exception ex) when (!alone || sent > 0)
            {
                // Should this one still have landed after the connection was given up on, the next save asks
                // again about something already there, and asking is what turns a doubt into two copies.
                failed.Add(file.Name + ": " + UploadFailure(ex));
                unsure |= ex is ConnectivityException { Kind: ConnectivityKind.UncertainOutcome };
                later |= ex is ConnectivityException { MayStillLand: true };
                continue;
            }
            if (one.Problem is { } refused)
            {
                // The first file's refusal under alone becomes the whole answer; later refusals
                // are listed.
                if (alone && sent == 0) return one;
                failed.Add(file.Name + ": " + refused);
                continue;
            }
            sent++;
        }

        // Nothing failed, so no note is added.
        if (failed.Count == 0) return saved;
        // Two definite failures give, for example, "Photos added, but 2 files were not added
        // (a.jpg: ...; b.jpg: ...)." with no advice; advice is added only when an outcome is
        // uncertain.
        saved.Note = done + ", but " + (failed.Count == 1 ? "a file " : failed.Count + " files ")
            + NotAdded(failed.Count, unsure) + " (" + string.Join("; ", failed) + ")."
            + (!unsure ? string.Empty
                : later ? " Look in a few minutes before adding it again." : " Look before adding it again.");
        return saved;
    }

    /// <summary>
    /// A resident's times away from the house: adding, changing and removing one. Null where the flow is not one
    /// of them.
    /// </summary>
    private static async Task<HouseWriteResultDto?> ResidentTimesAsync(
        IRaldalioApiClient api, string flow, HouseFlows.Ctx c, IReadOnlyDictionary<string, string> v)
    {
        // The same field parsers as RunAsync, repeated for this helper.
        string? S(string name) =>
            v.TryGetValue(name, out var text) && !string.IsNullOrWhiteSpace(text) ? text.Trim() : null;
        int? I(string name) => int.TryParse(S(name), NumberStyles.Integer, Inv, out var n) ? n : null;
        DateTime? Dt(string name) =>
            DateTime.TryParseExact(S(name), "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d) ? d : null;
        TimeSpan? Tm(string name) => TimeFieldText.TryParse(S(name), out var t) ? t : null;

        // All three of date, from and to must parse, or there is no block. Start and end are the
        // date plus each time, so a date with "09:30" and "17:00" spans 09:30 to 17:00 that day;
        // the order of the two is not checked here.
        ApptDayBlockRequest? BlockOf(string? key, int clientId)
        {
            if (Dt("date") is not { } day || Tm("from") is not { } fromParts
                || Tm("to") is not { } toParts) return null;
            // The "why" choice is split by HouseFlows.WhatFor into the reason id and the shift
            // type id.
            var (what, shiftTypeId) = HouseFlows.WhatFor(S("why"));
            return new ApptDayBlockRequest
            {
                Key = key, PersonId = clientId, ReasonId = what,
                ClientShiftTypeId = shiftTypeId,
                Start = day.Date + fromParts, End = day.Date + toParts, Note = S("note")
            };
        }

        // A block result with a Problem becomes a refusal; otherwise the write is done, with no
        // id.
        static HouseWriteResultDto Result(ApptBlockResultDto r) => r.Problem is { } p
            ? HouseWriteResultDto.Refused(p) : HouseWriteResultDto.Done(null);

        switch (flow)
        {
            // A null key asks for a new block. A blank client field sends 0.
            case "resident.time.add":
                if (BlockOf(null, I("client").GetValueOrDefault()) is not { } add)
                    return HouseWriteResultDto.Refused(DayTimesWords);
                return Result(await api.SaveDayBlockAsync(add));

            // An edit keeps the block's key and client and replaces its day, times, reason and
            // note.
            case "resident.time.edit":
                if (c.ResidentTime is not { } holder)
                    break;
                if (BlockOf(holder.Key, holder.ClientId) is not { } edit)
                    return HouseWriteResultDto.Refused(DayTimesWords);
                return Result(await api.SaveDayBlockAsync(edit));

            // Removal needs only the block's key.
            case "resident.time.remove":
                if (c.ResidentTime is not { } clearee)
                    break;
                return Result(await api.RemoveBlockAsync(AvailabilityRequests.Remove(clearee.Key)));
        }
        return null;
    }

    /// <summary>
    /// Site notes need a site in context; without one this returns null, and a site flow then ends
    /// as RunAsync's refusal.
    /// </summary>
    private static async Task<HouseWriteResultDto?> SiteNotesAsync(
        IRaldalioApiClient api, string flow, HouseFlows.Ctx c, IReadOnlyDictionary<string, string> v, string requestKey)
    {
        // The same field parsers as RunAsync.
        string? S(string name) =>
            v.TryGetValue(name, out var text) && !string.IsNullOrWhiteSpace(text) ? text.Trim() : null;
        int? I(string name) => int.TryParse(S(name), NumberStyles.Integer, Inv, out var n) ? n : null;

        if (c.Site is not { } site) return null;
        switch (flow)
        {
            // Carries the request key like house notes do, so a retry can find the note already
            // saved.
            case "site.note.add":
                return await api.AddSiteNoteAsync(site.Id, new SaveHouseNoteRequest
                {
                    CategoryId = I("category"), Title = S("title"),
                    Body = v.GetValueOrDefault("body"), TierId = I("tier"),
                    IdempotencyKey = requestKey
                });
            case "site.note.edit":
                if (c.Note is not { } sn) break;
                return await api.SaveSiteNoteAsync(site.Id, sn.Id, new SaveHouseNoteRequest
                {
                    // With no tier chosen the note keeps the one it has.
                    CategoryId = I("category"), Title = S("title"),
                    Body = v.GetValueOrDefault("body"), TierId = I("tier") ?? sn.TierId
                });
            // Deletes the selected site note; no reason is sent.
            case "site.note.delete":
                if (c.Note is not { } sn2) break;
                return await api.DeleteSiteNoteAsync(site.Id, sn2.Id);
        }
        return null;
    }

    /// <summary>Site management: creating and editing a site, adding a house to it or moving one off it, and the
    /// site's and a resident's own staffing.</summary>
    private static async Task<HouseWriteResultDto?> SitesAsync(
        IRaldalioApiClient api, string flow, HouseFlows.Ctx c, IReadOnlyDictionary<string, string> v)
    {
        // The same field parsers as RunAsync.
        string? S(string name) =>
            v.TryGetValue(name, out var text) && !string.IsNullOrWhiteSpace(text) ? text.Trim() : null;
        int? I(string name) => int.TryParse(S(name), NumberStyles.Integer, Inv, out var n) ? n : null;

        // "new" picked, or, where the form has no such choice, a form that asks for a new house's leader.
        bool StartsNew(string name)
        {
            // A blank choice counts as new only when the form's spec, from HouseFlows.For, has a
            // "leader" field; a filled choice counts only when it is exactly "new".
            if (S(name) is not { } picked)
                return HouseFlows.For(flow, c) is { } spec && spec.Fields.Any(f => f.Key == "leader");
            return picked == "new";
        }

        switch (flow)
        {
            case "site.create":
                // A site that starts with a new house is that house, on a site of its own.
                if (StartsNew("start"))
                {
                    // The note is set only when the house was created, so a refusal keeps the
                    // service's own message.
                    var created = await api.CreateHouseAsync(await NewHouseRequestAsync(api, v, null));
                    if (created.Ok) created.Note = "House added, on a site of its own";
                    return created;
                }
                // An existing-site form sends the listed houses as a comma list of ids, with
                // blanks dropped; the address is geocoded fresh since there is no earlier one.
                return await api.CreateHouseSiteAsync(new SaveSiteRequest
                {
                    Name = S("name"), ShortCode = S("code"), Notes = S("notes"),
                    Address = await AddressAsync(api, v, null),
                    HouseIds = (S("houses") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => int.Parse(x, Inv)).ToList()
                });

            // Passing the site's stored address lets unchanged text keep its coordinates, and the
            // site's ModifiedAt goes back with the save.
            case "site.edit":
                if (c.Site is not { } site) break;
                return await api.SaveHouseSiteAsync(site.Id, new SaveSiteRequest
                {
                    Name = S("name"), ShortCode = S("code"), Notes = S("notes"),
                    Address = await AddressAsync(api, v, site.Address),
                    ModifiedAt = site.ModifiedAt
                });

            // Either a new house is created directly on this site, or an existing house id is
            // added; a blank house field sends 0.
            case "site.addHouse":
                if (c.Site is not { } intoSite) break;
                if (StartsNew("how"))
                    return await api.CreateHouseAsync(await NewHouseRequestAsync(api, v, intoSite.Id));
                return await api.AddHouseToSiteAsync(intoSite.Id, new SiteHouseRequest
                {
                    HouseId = I("house").GetValueOrDefault()
                });

            // "own" on a site removes the house from it; otherwise "to" must be a site id to move
            // the house to. "own" with no site in context parses as no id and breaks.
            case "site.moveHouse":
                if (c.Site is { } offSite && S("to") == "own")
                    return await api.RemoveHouseFromSiteAsync(offSite.Id, I("house").GetValueOrDefault());
                if (I("to") is not { } toSite) break;
                return await api.AddHouseToSiteAsync(toSite, new SiteHouseRequest
                {
                    HouseId = I("house").GetValueOrDefault()
                });

            // The staffing request is built from the form by HouseFlows.SiteStaffingRequest.
            case "site.staffing":
                if (c.Site is not { } staffed) break;
                return await api.SetSiteStaffingAsync(staffed.Id,
                    HouseFlows.SiteStaffingRequest(v));

            // Sets the current resident's own staffing; the request comes from
            // HouseFlows.OwnStaffRequest.
            case "res.ownStaff":
                if (c.Resident is not { } separate) break;
                return await api.SetOwnStaffAsync(c.House.Id, separate.ClientId,
                    HouseFlows.OwnStaffRequest(v));
        }
        return null;
    }

    /// <summary>A new house, from the form's fields, on the given site or on none.</summary>
    private static async Task<SaveHouseRequest> NewHouseRequestAsync(
        IRaldalioApiClient api, IReadOnlyDictionary<string, string> v, int? siteId)
    {
        // The same field parsers as RunAsync, used to build the new house.
        string? S(string name) =>
            v.TryGetValue(name, out var text) && !string.IsNullOrWhiteSpace(text) ? text.Trim() : null;
        int? I(string name) => int.TryParse(S(name), NumberStyles.Integer, Inv, out var n) ? n : null;

        // The leader comes from the form, and the site from the caller: null for a house on its
        // own, or the site it is being added to.
        return new SaveHouseRequest
        {
            Name = S("name"), ShortCode = S("code"),
            Capacity = I("capacity"), TotalRooms = I("rooms"), ClientRooms = I("clientRooms"),
            Phone = S("phone"), LeaderId = I("leader"),
            Address = await AddressAsync(api, v, null),
            SiteId = siteId
        };
    }

    /// <summary>
    /// The one address every house write is built with, so a sentence typed into the address box is geocoded
    /// the same way whichever page carries it.
    /// <para>
    /// An unchanged sentence keeps the coordinates it already has, so a save does not send a house away to be
    /// found again. A sentence the search could not place is kept as text alone.
    /// </para>
    /// </summary>
    private static async Task<HouseAddressDto?> AddressAsync(
        IRaldalioApiClient api, IReadOnlyDictionary<string, string> v, HouseAddressDto? was)
    {
        // Read raw and trimmed here instead of through S; the next check treats blank the same
        // way.
        var text = v.GetValueOrDefault("address")?.Trim();
        // No address text means no address at all, rather than an empty one.
        if (string.IsNullOrEmpty(text)) return null;

        // When the text matches the stored address's words and that address is already on the map,
        // the stored address comes back unchanged with no lookup.
        if (was is not null && HouseFlows.OnTheMap(was) && HouseFlows.AddressWords(was) == text) return was;

        AddressDetailsDto? found = null;
        // Any lookup exception is dropped and treated as not found, so the text still saves.
        try { found = await api.GeocodeDetailsAsync(text); } catch { /* offline - the text alone is still an address */ }
        // A result with no usable coordinates keeps only the typed text, in Line1.
        if (found is null || !AttendanceWindows.HasFix(found.Latitude, found.Longitude))
            return new HouseAddressDto { Line1 = text };

        // The geocoder's first line is used when it has one, and the typed text otherwise; the
        // suburb, city, post code and coordinates come from the lookup.
        return new HouseAddressDto
        {
            Line1 = found.AddressLine1 ?? text, Suburb = found.Suburb, City = found.City,
            PostCode = found.PostCode, Latitude = found.Latitude, Longitude = found.Longitude
        };
    }

    /// <summary>A file picked on the page, with its name, content type and contents.</summary>
    public sealed record PickedFile(string Name, string Type, byte[] Bytes);
}
