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
    // The absence ran past the placement's ending and was clipped to it
    // (part-2B.4 S2.14).
    AbsenceClippedAtExit = 44,

    StaffAdded = 60,
    StaffEnded = 61,
    MembershipAligned = 62,
    /// <summary>
    /// 63 follows MembershipAligned directly. The staff kinds run 60-66 with no gaps.
    /// </summary>
    StintEndedAtTermination = 63,
    // A file was popped into place (part-2B.3 S3.4) and marker begun, ended —
    // the provenance trail (which file it came from and when) (5 Diag-2B.3-1).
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

    // Money, Part 2C (stage 1): the per-placement money schedule.
    /// <summary>Money set up on a placement (a placement fund's policy started).</summary>
    FundSetUp = 300,
    /// <summary>The fortnight and print day changed (cost ticket 31, point 9).</summary>
    FundScheduleChanged = 301,
    /// <summary>A bulk top-up skipped one with a move in hand; the reason is in the reason.</summary>
    FundTopUpsSkipped = 302,
    /// <summary>Money turned off on a placement.</summary>
    FundTurnedOff = 303,
    /// <summary>The <i>written</i> bank reference changed — withdrawn, or the authority had lapsed.</summary>
    FundBankReferenceChanged = 304,
    /// <summary>
    /// Someone saw the reference written on the policy — only the reveal command,
    /// be it the giving screen or the policy screen (cost ticket 31, Q7/Q23;
    /// Diag-2C-S1-4). Its reason records <i>where</i> it
    /// showed; an opening of the form never writes this.
    /// </summary>
    FundBankReferenceRevealed = 305,
    /// <summary>An entry reversed, per budget, with the reason recorded (stage 3).</summary>
    FundEntryReversed = 310,
    /// <summary>An entry corrected, per budget, with the reason recorded (stage 3).</summary>
    FundEntryCorrected = 311,
    /// <summary>
    /// Money received through one of the others' Give screens — the cost ticket
    /// 31 point 13 stranded-money work.
    /// </summary>
    FundReceiptAddedToOthersEntry = 320,
    /// <summary>
    /// A placement's receipts were taken off its entry — re-given elsewhere
    /// (ticket 33 B.2).
    /// </summary>
    FundReceiptRemoved = 321,

    // Assets, Part 1C (stage 3a): the placement assets that ride the split (D87.4).
    /// <summary>An asset added to a placement (D87.4 — household furniture and electronics).</summary>
    AssetAdded = 400,
    /// <summary>An asset's details edited (D87.4 — no recurrence is set here, the editor declines one).</summary>
    AssetEdited = 401,
    /// <summary>An asset marked removed (D87.4 — the register's gone tick, with the reason written).</summary>
    AssetRemoved = 402,
    /// <summary>A loaned item marked returned.</summary>
    AssetReturned = 403,
    /// <summary>An asset event logged (D87.4 — found damaged, a test and check, a repair; ticket 34, cost ticket 31 note 20).</summary>
    AssetEventLogged = 404,
    /// <summary>An asset event deleted, for a duplicate — with the reason recorded (D87.4 — ticket 34, cost ticket 31 note 20).</summary>
    AssetEventDeleted = 405,

    // Belongings, Part 1C (stage 3b): loose, portable, owned (D87.4).
    /// <summary>A belonging added to a placement (D87.4 — coats, bags, the client's own phone).</summary>
    BelongingAdded = 410,
    /// <summary>A belonging's name or a category decision edited (D87.4).</summary>
    BelongingEdited = 411,
    /// <summary>A belonging removed — with the reason (D87.4 — the client left them behind).</summary>
    BelongingRemoved = 412,
    /// <summary>A belonging's location changed (D87.4 — with them to hospital, their bedroom).</summary>
    BelongingMoved = 413,
    /// <summary>A belonging recorded as lost (D87.4 — the event).</summary>
    BelongingEventLogged = 414,
    /// <summary>A belonging event deleted, for a duplicate (D87.4 — ticket 34, cost ticket 31 note 20).</summary>
    BelongingEventDeleted = 415,
    // A leave placement's belonging came back (part-1C Diag-1C-6.5): distinct from
    // an edited belonging so the leave's audit attributes differently.
    BelongingReturned = 416,

    // Maintenance, Part 1C (stage 4): what needs doing at a placement (D87.7).
    /// <summary>A maintenance item added at a placement (D87.7).</summary>
    MaintenanceAdded = 420,
    /// <summary>A maintenance item's details or category edited (D87.7).</summary>
    MaintenanceEdited = 421,
    /// <summary>A maintenance item started (D87.7 — ticket 33, B.3, the half decided).</summary>
    MaintenanceStarted = 422,
    /// <summary>A maintenance item completed (D87.7 — what is now fixed, and the next one).</summary>
    MaintenanceCompleted = 423,
    /// <summary>A maintenance item cancelled (D87.7 — with the reason).</summary>
    MaintenanceCancelled = 424,
    /// <summary>A cancelled maintenance item reopened (D87.7).</summary>
    MaintenanceReactivated = 425,
    /// <summary>An appointment booked for a maintenance item (D87.7 — the booking, through the board).</summary>
    MaintenanceBooked = 426,
    /// <summary>A booking cleared from a maintenance item (D87.7 — with the reason the calendar gave).</summary>
    MaintenanceBookingCleared = 427,
    /// <summary>A maintenance item deleted (D87.7 — a mistake, outright, with the scheduled date and booking kept).</summary>
    MaintenanceDeleted = 428,
    /// <summary>A past completion edited or detailed (D87.7 — ticket 34, piece 5; cost ticket 31 note 19).</summary>
    CompletionCorrected = 429,
    /// <summary>A past completion deleted (D87.7 — ticket 34).</summary>
    CompletionDeleted = 430,
    /// <summary>An invoice or quote added to a completion (D87.7 — ticket 34).</summary>
    InvoiceAdded = 431,
    /// <summary>An invoice replaced (the old one keeps its trail) (D87.7 — ticket 34).</summary>
    InvoiceReplaced = 432,
    /// <summary>An invoice removed from a completion, without the completion (D87.7 — ticket 34).</summary>
    InvoiceRemoved = 433,
    /// <summary>A manual last-done date recorded (D87.7 — ticket 34, piece 6; cost ticket 31 note 21).</summary>
    LastDoneSetByHand = 434,

    // Damage, Part 1C (stage 5): what the resident did to the place (D87.6 — cost
    // ticket 31 notes 10 to 12). Recorded as the owner's, so the abuse and neglect
    // forms can gather from it later (D87.6.7 — ticket 28, which is meant).
    /// <summary>Damage reported at a placement (D87.6 — the first record).</summary>
    DamageReported = 435,
    /// <summary>A damage record's details or category changed (D87.6).</summary>
    DamageChanged = 436,
    /// <summary>An appointment booked for damage needing a repair (repair mode, or the booking path for conversion).</summary>
    DamageBooked = 437,
    /// <summary>A damage booking cleared, as the calendar pair was removed.</summary>
    DamageBookingCleared = 438,
    /// <summary>A damage repaired — it still counts toward the residence until someone confirms, or if nobody ever does.</summary>
    DamageRepaired = 439,
    /// <summary>A damage record deleted (D87.6 — a mistake, outright).</summary>
    DamageDeleted = 443,
    /// <summary>A picture attached to a damage record (D87.6 — a real document, watermarked).</summary>
    DamageDocumentAdded = 444,

    // House utilities: the bills a house itself carries (RStage 2) — electricity,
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

    // Hazards, Part 1C (stage 6): what could happen to a person or the house
    // (D87.8 — cost ticket 31 16; Hazard Log Diag-1C-8.7(1)). Recorded as the
    // owner's, so the abuse and neglect form can gather from it later (D87.6.7 —
    // ticket 28, which it names); for the same reason the hazard photos kinds
    // below stand apart from the damage photos kinds, whose sum is checked where
    // those are refused at the removed placement.
    /// <summary>A hazard identified at a placement (D87.8 — raised).</summary>
    HazardRaised = 450,
    /// <summary>A hazard record's identification, control or place edited (D87.8 — no photo, no review).</summary>
    HazardEdited = 451,
    /// <summary>A hazard reviewed for still being there (D87.8 — a review is a review, whether anything changed).</summary>
    HazardReviewed = 452,
    /// <summary>A hazard closed — with the reason written (D87.8 — still visible afterwards, and still counting toward a residence's record).</summary>
    HazardClosed = 453,
    /// <summary>A closed hazard reopened (D87.8).</summary>
    HazardReopened = 454,
    /// <summary>A hazard record deleted (D87.8 — a mistake, outright).</summary>
    HazardDeleted = 455,
    /// <summary>A picture attached to a hazard record (D87.6 — a real document, watermarked).</summary>
    HazardPhotoAdded = 456,
    /// <summary>A hazard's picture removed (D87.6 — outright, with this line).</summary>
    HazardPhotoDeleted = 457,

    // Emergency, Part 1C (stage 7): a place's emergency packet — its evacuation
    // plan, the documents that are the plan, the fire inspections, drills and
    // alarms (still D87.8), and the codes/instructions card (D87.6). Recorded as
    // the owner's (ResidencySiteChange), so an abuse form can gather from them
    // later (D87.6.7 — ticket 28, which it names); for the same reason the kinds
    // below stand apart from the damage photos kinds, whose sum is checked where
    // those are refused at the removed placement (S1.15 C5 not revisited at 1C.7).
    /// <summary>An evacuation plan recorded at a placement (D87.8.11 — the first).</summary>
    EvacuationPlanChanged = 460,
    /// <summary>A placement's evacuation plan reviewed (D87.8.11).</summary>
    EvacuationPlanReviewed = 461,
    /// <summary>A document attached to a placement's evacuation plan (D87.8.11 — the plan's existing document frame).</summary>
    PlanDocumentAdded = 462,
    /// <summary>A placement plan's document replaced (D87.8.11 — the old file's name on the line).</summary>
    PlanDocumentReplaced = 463,
    /// <summary>A placement plan's document removed (D87.8.11 — the file too, with its name on the line).</summary>
    PlanDocumentRemoved = 464,
    /// <summary>A fire inspection recorded at a placement (D87.8.11 — day and who had it done).</summary>
    FireInspectionRecorded = 465,
    /// <summary>A fire inspection changed (D87.8.11).</summary>
    FireInspectionChanged = 466,
    /// <summary>A fire inspection record deleted (D87.8.11 — a mistake, outright).</summary>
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
    /// <summary>The codes/instructions card changed (D87.6 — its form storm).</summary>
    CodesChanged = 480,
    /// <summary>The security notes changed (D87.6 — kept apart from the codes, and gathered into the form later, D87.6.7).</summary>
    SecurityNotesChanged = 481,
    /// <summary>The whole codes card revealed, in one line naming the sections shown (D83.8.2 — written even when nothing was filled there yet, as Q16 pins).</summary>
    CodeRevealed = 482,
}
