namespace Raldalio.Core.Houses;

/// <summary>
/// What a row in the site residential history means. One enumeration, with the
/// kinds grouped by hundreds in line with the owner-changes log: 1-7 the house,
/// 8 and 9 a house joining or leaving this site, 10-13 rooms, 20-32 placements,
/// 40-44 absences, 60-66 staff, 80s site settings, 200s house notes.
/// </summary>
public enum ResidentialHistoryKind : short
{
    /// <summary>
    /// Declaration order does not follow value order: the utility kinds (440-442) sit numerically
    /// between DamageRepaired (439) and DamageDeleted (443). Sorting by value interleaves the
    /// sections, so pick a new number by checking every value in use.
    /// </summary>
    HouseCreated = 1,
    HouseDetailsChanged = 2,
    HouseAddressChanged = 3,
    TenancyChanged = 4,
    HouseClosed = 5,
    HouseReopened = 6,
    LayoutChanged = 7,
    // A house joining and a house leaving this site, so both directions are
    // recorded here whatever else happened (Parts 1A R1).
    HouseJoinedSite = 8,
    /// <summary>
    /// Value 28 is not assigned, and HoursSet takes 33, one past the 20-32 range the summary gives
    /// for placements.
    /// </summary>
    HouseLeftSite = 9,

    RoomAdded = 10,
    RoomChanged = 11,
    RoomDeleted = 12,
    RoomAvailabilityChanged = 13,

    ResidentPlaced = 20,
    ResidentMovedHouse = 21,
    ResidentExited = 22,
    PlacementCorrected = 23,
    RoomAssigned = 24,
    RoomUnassigned = 25,
    ChecklistItemDone = 26,
    ChecklistItemCleared = 27,
    PlacementRemoved = 29,
    PlacementReopened = 30,
    OwnStaffSet = 31,
    OwnStaffEnded = 32,
    /// <summary>
    /// 33 is the last placement kind. The absence kinds start at 40, so 34-39 stay free.
    /// </summary>
    HoursSet = 33,

    AbsenceRecorded = 40,
    AbsenceReturned = 41,
    AbsenceCorrected = 42,
    AbsenceDeleted = 43,
    // The absence ran past the placement's ending and was clipped to it.
    AbsenceClippedAtExit = 44,

    StaffAdded = 60,
    StaffEnded = 61,
    MembershipAligned = 62,
    /// <summary>
    /// 63 follows MembershipAligned directly. The staff kinds run 60-66 with no gaps.
    /// </summary>
    StintEndedAtTermination = 63,
    // A file was popped into place and marker begun, ended —
    // the provenance trail (which file it came from and when).
    MembershipApplied = 64,
    MembershipBlocked = 65,
    MarkerEnded = 66,

    /// <summary>
    /// The site-setting kinds use only 80-83 of the 80s. House notes then jump to 200.
    /// </summary>
    HouseSettingChanged = 80,
    SiteMinimumChanged = 81,
    SiteBudgetChanged = 82,
    SiteManagerChanged = 83,

    HouseNoteAdded = 200,
    HouseNoteChanged = 201,
    HouseNoteDeleted = 202,

    // Money: the per-placement money schedule.
    /// <summary>Money set up on a placement (a placement fund's policy started).</summary>
    FundSetUp = 300,
    /// <summary>The fortnight and print day changed.</summary>
    FundScheduleChanged = 301,
    /// <summary>A bulk top-up skipped one with a move in hand; the reason is in the reason.</summary>
    FundTopUpsSkipped = 302,
    /// <summary>Money turned off on a placement.</summary>
    FundTurnedOff = 303,
    /// <summary>The <i>written</i> bank reference changed — withdrawn, or the authority had lapsed.</summary>
    FundBankReferenceChanged = 304,
    /// <summary>
    /// Someone saw the reference written on the policy — only the reveal command,
    /// be it the giving screen or the policy screen.
    /// Its reason records <i>where</i> it
    /// showed; an opening of the form never writes this.
    /// </summary>
    FundBankReferenceRevealed = 305,
    /// <summary>An entry reversed, per budget, with the reason recorded.</summary>
    FundEntryReversed = 310,
    /// <summary>An entry corrected, per budget, with the reason recorded.</summary>
    FundEntryCorrected = 311,
    /// <summary>
    /// Money received through one of the others' Give screens — the
    /// stranded-money work.
    /// </summary>
    FundReceiptAddedToOthersEntry = 320,
    /// <summary>
    /// A placement's receipts were taken off its entry — re-given elsewhere.
    /// </summary>
    FundReceiptRemoved = 321,

    // Assets: the placement assets that ride the split.
    /// <summary>An asset added to a placement (household furniture and electronics).</summary>
    AssetAdded = 400,
    /// <summary>An asset's details edited (no recurrence is set here, the editor declines one).</summary>
    AssetEdited = 401,
    /// <summary>An asset marked removed (the register's gone tick, with the reason written).</summary>
    AssetRemoved = 402,
    /// <summary>A loaned item marked returned.</summary>
    AssetReturned = 403,
    /// <summary>An asset event logged (found damaged, a test and check, a repair).</summary>
    AssetEventLogged = 404,
    /// <summary>An asset event deleted, for a duplicate — with the reason recorded.</summary>
    AssetEventDeleted = 405,

    // Belongings: loose, portable, owned.
    /// <summary>A belonging added to a placement (coats, bags, the client's own phone).</summary>
    BelongingAdded = 410,
    /// <summary>A belonging's name or a category decision edited.</summary>
    BelongingEdited = 411,
    /// <summary>A belonging removed — with the reason (the client left them behind).</summary>
    BelongingRemoved = 412,
    /// <summary>A belonging's location changed (with them to hospital, their bedroom).</summary>
    BelongingMoved = 413,
    /// <summary>A belonging recorded as lost (the event).</summary>
    BelongingEventLogged = 414,
    /// <summary>A belonging event deleted, for a duplicate.</summary>
    BelongingEventDeleted = 415,
    // A leave placement's belonging came back: distinct from
    // an edited belonging so the leave's audit attributes differently.
    BelongingReturned = 416,

    // Maintenance: what needs doing at a placement.
    /// <summary>A maintenance item added at a placement.</summary>
    MaintenanceAdded = 420,
    /// <summary>A maintenance item's details or category edited.</summary>
    MaintenanceEdited = 421,
    /// <summary>A maintenance item started (the half decided).</summary>
    MaintenanceStarted = 422,
    /// <summary>A maintenance item completed (what is now fixed, and the next one).</summary>
    MaintenanceCompleted = 423,
    /// <summary>A maintenance item cancelled (with the reason).</summary>
    MaintenanceCancelled = 424,
    /// <summary>A cancelled maintenance item reopened.</summary>
    MaintenanceReactivated = 425,
    /// <summary>An appointment booked for a maintenance item (the booking, through the board).</summary>
    MaintenanceBooked = 426,
    /// <summary>A booking cleared from a maintenance item (with the reason the calendar gave).</summary>
    MaintenanceBookingCleared = 427,
    /// <summary>A maintenance item deleted (a mistake, outright, with the scheduled date and booking kept).</summary>
    MaintenanceDeleted = 428,
    /// <summary>A past completion edited or detailed.</summary>
    CompletionCorrected = 429,
    /// <summary>A past completion deleted.</summary>
    CompletionDeleted = 430,
    /// <summary>An invoice or quote added to a completion.</summary>
    InvoiceAdded = 431,
    /// <summary>An invoice replaced (the old one keeps its trail).</summary>
    InvoiceReplaced = 432,
    /// <summary>An invoice removed from a completion, without the completion.</summary>
    InvoiceRemoved = 433,
    /// <summary>A manual last-done date recorded.</summary>
    LastDoneSetByHand = 434,

    // Damage: what the resident did to the place.
    // Recorded as the owner's, so the abuse and neglect
    // forms can gather from it later.
    /// <summary>Damage reported at a placement (the first record).</summary>
    DamageReported = 435,
    /// <summary>A damage record's details or category changed.</summary>
    DamageChanged = 436,
    /// <summary>An appointment booked for damage needing a repair (repair mode, or the booking path for conversion).</summary>
    DamageBooked = 437,
    /// <summary>A damage booking cleared, as the calendar pair was removed.</summary>
    DamageBookingCleared = 438,
    /// <summary>A damage repaired — it still counts toward the residence until someone confirms, or if nobody ever does.</summary>
    DamageRepaired = 439,
    /// <summary>A damage record deleted (a mistake, outright).</summary>
    DamageDeleted = 443,
    /// <summary>A picture attached to a damage record (a real document, watermarked).</summary>
    DamageDocumentAdded = 444,

    // House utilities: the bills a house itself carries — electricity,
    // gas, water, internet.
    /// <summary>A utility (electricity, gas, water, internet) added to a house.</summary>
    UtilityAdded = 440,
    /// <summary>A utility edited — its provider, account or contact details.</summary>
    UtilityEdited = 441,
    /// <summary>A utility deleted from a house.</summary>
    UtilityDeleted = 442,

    // House staff work types: the local list of jobs a house's own staff do, so
    // each person gets the teams for the work they actually do.
    /// <summary>A staff work type added to a house's own list.</summary>
    TradeAdded = 445,
    /// <summary>A staff work type renamed on a house's list.</summary>
    TradeEdited = 446,
    /// <summary>A staff work type deleted from a house's list.</summary>
    TradeDeleted = 447,

    // Hazards: what could happen to a person or the house.
    // Recorded as the
    // owner's, so the abuse and neglect form can gather from it later;
    // for the same reason the hazard photos kinds
    // below stand apart from the damage photos kinds, whose sum is checked where
    // those are refused at the removed placement.
    /// <summary>A hazard identified at a placement (raised).</summary>
    HazardRaised = 450,
    /// <summary>A hazard record's identification, control or place edited (no photo, no review).</summary>
    HazardEdited = 451,
    /// <summary>A hazard reviewed for still being there (a review is a review, whether anything changed).</summary>
    HazardReviewed = 452,
    /// <summary>A hazard closed — with the reason written (still visible afterwards, and still counting toward a residence's record).</summary>
    HazardClosed = 453,
    /// <summary>A closed hazard reopened.</summary>
    HazardReopened = 454,
    /// <summary>A hazard record deleted (a mistake, outright).</summary>
    HazardDeleted = 455,
    /// <summary>A picture attached to a hazard record (a real document, watermarked).</summary>
    HazardPhotoAdded = 456,
    /// <summary>A hazard's picture removed (outright, with this line).</summary>
    HazardPhotoDeleted = 457,

    // Emergency: a place's emergency packet — its evacuation
    // plan, the documents that are the plan, the fire inspections, drills and
    // alarms, and the codes/instructions card. Recorded as
    // the owner's (ResidencySiteChange), so an abuse form can gather from them
    // later; for the same reason the kinds
    // below stand apart from the damage photos kinds, whose sum is checked where
    // those are refused at the removed placement.
    /// <summary>An evacuation plan recorded at a placement (the first).</summary>
    EvacuationPlanChanged = 460,
    /// <summary>A placement's evacuation plan reviewed.</summary>
    EvacuationPlanReviewed = 461,
    /// <summary>A document attached to a placement's evacuation plan (the plan's existing document frame).</summary>
    PlanDocumentAdded = 462,
    /// <summary>A placement plan's document replaced (the old file's name on the line).</summary>
    PlanDocumentReplaced = 463,
    /// <summary>A placement plan's document removed (the file too, with its name on the line).</summary>
    PlanDocumentRemoved = 464,
    /// <summary>A fire inspection recorded at a placement (day and who had it done).</summary>
    FireInspectionRecorded = 465,
    /// <summary>A fire inspection changed.</summary>
    FireInspectionChanged = 466,
    /// <summary>A fire inspection record deleted (a mistake, outright).</summary>
    FireInspectionDeleted = 467,
    /// <summary>A fire drill recorded at a placement.</summary>
    FireDrillRecorded = 468,
    /// <summary>A fire drill changed.</summary>
    FireDrillChanged = 469,
    /// <summary>A fire drill record deleted.</summary>
    FireDrillDeleted = 473,
    /// <summary>A fire alarm recorded at a placement.</summary>
    FireAlarmRecorded = 474,
    /// <summary>A fire alarm record changed.</summary>
    FireAlarmChanged = 475,
    /// <summary>A fire alarm record deleted.</summary>
    FireAlarmDeleted = 476,
    /// <summary>The codes/instructions card changed (its form storm).</summary>
    CodesChanged = 480,
    /// <summary>The security notes changed (kept apart from the codes, and gathered into the form later).</summary>
    SecurityNotesChanged = 481,
    /// <summary>The whole codes card revealed, in one line naming the sections shown (written even when nothing was filled there yet).</summary>
    CodeRevealed = 482,
}
