namespace Raldalio.Client.Words;

/// <summary>
/// The agency's own words, one at a time. Each is shown in the product, and
/// mostly the same word, all the way through.
///
/// A word lives in one place, and server, screens and exports all say it. What
/// you say is what you see.
/// </summary>
public static class Terms
{
    /// <summary>
    /// Time booked on the roster for a staff member.
    /// </summary>
    public static readonly Term Shift = new(
        Key: "shift",
        Preferred: "Shift",
        Because: "Time booked on the roster for a staff member: support "
            + "for a client, a supervision, leave or other work. Its "
            + "shift type decides whether it is paid, claimed and "
            + "checked in to.",
        Instead: "visit, appointment, booking",
        Avoid: new[] { "visits?", "appointments?" },
        Note: "Appointment is kept for a client's own appointment that "
            + "needs no staff member. A booking is a taxi or a pool car.");

    /// <summary>
    /// What kind of <see cref="Shift"/> it is.
    /// </summary>
    /// <remarks>
    /// Pay, claiming, check-in and mileage all read off it.
    /// </remarks>
    public static readonly Term ShiftType = new(
        Key: "shift-type",
        Preferred: "Shift type",
        Because: "What kind of shift it is, such as Support, Sleepover or "
            + "Supervision. The type decides pay, claiming, check-in and "
            + "mileage. An organisation names and colours its own types "
            + "in Reference.",
        Instead: "appointment type",
        Avoid: Array.Empty<string>());

    /// <summary>
    /// The times a shift is booked for, against the <see
    /// cref="Terms.Shift">shift</see> as it was worked.
    /// </summary>
    public static readonly Term Rostered = new(
        Key: "rostered",
        Preferred: "Rostered",
        Because: "The times a shift is booked for, before it is worked. When "
            + "the worked times differ, the shift is awaiting review.",
        Instead: "planned, as booked",
        Avoid: new[]
        {
            @"as booked",
            @"planned (?:times?|start|end)",
        });

    /// <summary>
    /// A shift nobody is on yet: its staff member came off it, or it was booked
    /// without one. A manager fills it, or offers it on Cover.
    /// </summary>
    /// <remarks>
    /// Owner, 27 Oct 2026: "no one knows what a seat is ... we should call it
    /// open shift".
    /// </remarks>
    public static readonly Term OpenShift = new(
        Key: "open-shift",
        Preferred: "Open shift",
        Because: "A shift nobody is on yet: its staff member came off it, or it "
            + "was booked without one. A manager fills it, or offers it on "
            + "Cover.",
        Instead: "open seat, seat",
        Avoid: new[] { "seats?" },
        Note: "Owner, 27 Oct 2026: \"no one knows what a seat is ... we should "
            + "call it open shift\".");

    /// <summary>
    /// Open shifts starting soon that a staff member may ask for on the phone.
    /// </summary>
    public static readonly Term AvailableShifts = new(
        Key: "available-shifts",
        Preferred: "Available shifts",
        Because: "Open shifts starting soon that staff can ask for on the "
            + "phone.",
        Instead: "coverage required",
        Avoid: new[] { "coverage required" });

    /// <summary>
    /// The staff member's tap on the phone as a shift starts, and Check out as
    /// it ends.
    /// </summary>
    public static readonly Term CheckIn = new(
        Key: "check-in",
        Preferred: "Check in",
        Because: "The staff member's tap on the phone as a shift starts, and "
            + "Check out as it ends. Whether a shift asks for them is set "
            + "on its shift type.",
        Instead: "Check In (title case)",
        Avoid: new[] { @"(?-i)Check (?:In|Out)" });

    /// <summary>
    /// A shift the staff member did not go to.
    /// </summary>
    public static readonly Term DidNotAttend = new(
        Key: "did-not-attend",
        Preferred: "Did not attend",
        Because: "The staff member did not go to the shift. It is not paid "
            + "and not claimed.",
        Instead: "not delivered, did not happen, not attended, no show",
        Avoid: new[]
        {
            @"not delivered",
            @"did not happen",
            @"not attended",
            @"no[- ]show",
        });

    /// <summary>
    /// A shift cancelled inside the organisation's own notice period.
    /// </summary>
    public static readonly Term LateCancellation = new(
        Key: "late-cancellation",
        Preferred: "Late cancellation",
        Because: "A shift cancelled inside the notice the organisation sets. "
            + "It is paid and claimed as rostered. One cancelled with "
            + "notice is neither.",
        Instead: "short notice",
        Avoid: new[] { "short notice" });

    /// <summary>
    /// A worked <see cref="Terms.Shift">shift</see> waiting for a team leader
    /// to approve or change it.
    /// </summary>
    public static readonly Term AwaitingReview = new(
        Key: "awaiting-review",
        Preferred: "Awaiting review",
        Because: "A worked shift that differs from its rostered times, or "
            + "needs a decision, waiting for a team leader to approve "
            + "or change it.",
        Instead: "to review, to check, waiting for review, pending review",
        Avoid: new[]
        {
            @"waiting for review",
            @"pending review",
            @"(?-i)To (?:review|check)",
        });

    /// <summary>
    /// A worked shift that matched its rostered times closely enough, under the
    /// organisation's rule, to be approved without anyone looking at it.
    /// </summary>
    public static readonly Term ApprovedAutomatically = new(
        Key: "approved-automatically",
        Preferred: "Approved automatically",
        Because: "A worked shift that matched its rostered times closely "
            + "enough to be approved without a team leader.",
        Instead: "approved by rule, auto-approved",
        Avoid: new[]
        {
            @"approved by rule",
            @"approves itself",
            @"auto-?approved",
        });

    /// <summary>
    /// A change waiting a few minutes before it is sent, so it can be taken
    /// back.
    /// </summary>
    public static readonly Term Pending = new(
        Key: "pending",
        Preferred: "Pending",
        Because: "A change waiting five minutes before it is sent, so it "
            + "can be taken back. Nothing else is called pending.",
        Instead: null,
        Avoid: Array.Empty<string>());

    /// <summary>
    /// A person who works for an agency, under any role.
    /// </summary>
    public static readonly Term StaffMember = new(
        Key: "staff-member",
        Preferred: "Staff member",
        Because: "A person who works for the organisation. Where the role "
            + "is known, a screen names it instead: Support worker, "
            + "Team leader, Manager.",
        Instead: "worker, employee",
        Avoid: new[]
        {
            @"(?<!support )workers?",
            @"employees?",
        },
        Note: "Where roles are mixed, as on the People list, the word is "
            + "Staff member.");

    /// <summary>
    /// The staff member is paid for the shift in the pay run.
    /// </summary>
    public static readonly Term Paid = new(
        Key: "paid",
        Preferred: "Paid",
        Because: "The staff member is paid for the shift in the pay run. "
            + "Not paid means the shift earns no pay.",
        Instead: "payable, billable",
        Avoid: new[] { "payable" },
        Note: "Billable is retired: it was read both as paid and as claimed.");

    /// <summary>
    /// The fortnight staff are paid for.
    /// </summary>
    public static readonly Term PayPeriod = new(
        Key: "pay-period",
        Preferred: "Pay period",
        Because: "The fortnight staff are paid for.",
        Instead: "pay fortnight, pay week, pay cycle",
        Avoid: new[] { @"pay (?:fortnight|week|cycle)s?" });

    /// <summary>
    /// A <see cref="Terms.PayPeriod">pay period</see> payroll has started
    /// paying: its shifts can no longer be changed except through payroll.
    /// </summary>
    public static readonly Term PayPeriodClosed = new(
        Key: "pay-period-closed",
        Preferred: "Pay period closed",
        Because: "Payroll has started paying the period, so its shifts can "
            + "no longer be changed except through payroll.",
        Instead: "locked, pay started, behind the fence",
        Avoid: new[]
        {
            @"locked by payroll",
            @"pay started",
            @"behind the fence",
        });

    /// <summary>
    /// The code a shift's pay is coded under in the pay file.
    /// </summary>
    public static readonly Term PayCode = new(
        Key: "pay-code",
        Preferred: "Pay code",
        Because: "The code a shift's pay goes under in the pay file.",
        Instead: "payroll code",
        Avoid: new[] { @"payroll codes?" });

    /// <summary>
    /// Leave a staff member can take now.
    /// </summary>
    public static readonly Term Entitled = new(
        Key: "entitled",
        Preferred: "Entitled",
        Because: "Leave the staff member can take now.",
        Instead: "earned",
        Avoid: new[] { "earned" });

    /// <summary>
    /// Leave building up that a staff member cannot take yet.
    /// </summary>
    public static readonly Term Accrued = new(
        Key: "accrued",
        Preferred: "Accrued",
        Because: "Leave building up that the staff member cannot take yet.",
        Instead: "accruing",
        Avoid: new[] { "accruing" });

    /// <summary>
    /// A holiday owed back for working a public holiday.
    /// </summary>
    public static readonly Term AlternativeLeave = new(
        Key: "alternative-leave",
        Preferred: "Alternative leave",
        Because: "A day off owed for working a public holiday. The pay "
            + "file calls it ALTHOL.",
        Instead: "alternative holiday",
        Avoid: new[] { "alternative holidays?" });

    /// <summary>
    /// A <see cref="Terms.Shift">shift</see> draws on the
    /// <see cref="Terms.Allocation">funding</see> of the person it is done
    /// for: its hours come off what is left to spend and go on the funder's
    /// claim.
    /// </summary>
    public static readonly Term Claimed = new(
        Key: "claimed",
        Preferred: "Claimed",
        Because: "The shift draws on the client's funding: its hours come "
            + "off what is left to spend and go on the funder's claim. "
            + "Not claimed means the client's funding is not touched.",
        Instead: "charged, billable",
        Avoid: new[] { "(?:not )?charged", "billable", "not billable" });

    /// <summary>
    /// A claim that has gone to the funder on one of the agency's own
    /// <see cref="Terms.Invoice">invoices</see>.
    /// </summary>
    public static readonly Term Invoiced = new(
        Key: "invoiced",
        Preferred: "Invoiced",
        Because: "Sent to the funder on one of our invoices.",
        Instead: "billed",
        Avoid: new[] { "billed" });

    /// <summary>
    /// The agency's own invoice to a funder.
    /// </summary>
    public static readonly Term Invoice = new(
        Key: "invoice",
        Preferred: "Invoice",
        Because: "Our invoice to a funder. The invoice a payee sends with a "
            + "claim is a payee invoice.",
        Instead: null,
        Avoid: Array.Empty<string>());

    /// <summary>
    /// The invoice a payee gives the agency with a claim.
    /// </summary>
    public static readonly Term PayeeInvoice = new(
        Key: "payee-invoice",
        Preferred: "Payee invoice",
        Because: "The invoice a payee sends with a claim.",
        Instead: "invoice",
        Avoid: Array.Empty<string>());

    /// <summary>
    /// The funder's document that authorises support for a client: its service
    /// lines, their amounts, and the dates of validity.
    /// </summary>
    public static readonly Term ServiceAuthorisation = new(
        Key: "service-authorisation",
        Preferred: "Service authorisation",
        Because: "The funder's document that authorises a client's support: "
            + "its service lines, amounts and dates.",
        Instead: "authorisation, service document, SA",
        Avoid: new[]
        {
            @"service documents?",
            @"(?-i)SAs?",
            @"(?<!service )authorisations?",
        });

    /// <summary>
    /// The amount a <see cref="Terms.ServiceAuthorisation">service
    /// authorisation</see> grants.
    /// </summary>
    public static readonly Term Allocation = new(
        Key: "allocation",
        Preferred: "Allocation",
        Because: "The amount a service authorisation grants.",
        Instead: "budget",
        Avoid: Array.Empty<string>());

    /// <summary>
    /// What remains of an <see cref="Terms.Allocation">allocation</see> after
    /// the claims already made against it.
    /// </summary>
    public static readonly Term LeftToSpend = new(
        Key: "left-to-spend",
        Preferred: "Left to spend",
        Because: "What remains of the allocation after the claims against "
            + "it.",
        Instead: "remaining, balance, pot",
        Avoid: new[] { "pots?", "budgets?" });

    /// <summary>
    /// A claim the reviewer refused. It is not paid.
    /// </summary>
    public static readonly Term Denied = new(
        Key: "denied",
        Preferred: "Denied",
        Because: "A claim the reviewer refused. It is not paid.",
        Instead: "declined, refused",
        Avoid: Array.Empty<string>(),
        Note: "Declined and refused also mean a staff member turning down an "
            + "offer and a client refusing support, so they are aligned by "
            + "hand.");

    /// <summary>
    /// Paying payees by bank.
    /// </summary>
    public static readonly Term DirectCredit = new(
        Key: "direct-credit",
        Preferred: "Direct credit",
        Because: "Paying payees by bank. Claims confirmed for payment go into "
            + "the next direct credit.",
        Instead: "bank payment, payment run",
        Avoid: new[] { "bank payments?", "payment runs?" });

    /// <summary>
    /// Money a client is owed, kept apart from
    /// <see cref="Terms.DirectCredit"/>, which is a bank payment to a payee.
    /// </summary>
    public static readonly Term Credit = new(
        Key: "credit",
        Preferred: "Credit",
        Because: "Money the client is owed. Direct credit is a bank payment "
            + "to a payee.",
        Instead: null,
        Avoid: Array.Empty<string>());

    /// <summary>
    /// Clearing a debt the client will not pay.
    /// </summary>
    public static readonly Term WriteOff = new(
        Key: "write-off",
        Preferred: "Write-off",
        Because: "Clearing a debt the client will not pay.",
        Instead: "written off, write off",
        Avoid: Array.Empty<string>());

    /// <summary>
    /// A fee a funder pays once when a client's
    /// <see cref="Terms.ServiceAuthorisation">support</see> is set up.
    /// </summary>
    public static readonly Term SetupFee = new(
        Key: "setup-fee",
        Preferred: "Setup fee",
        Because: "The fee a funder pays once when a client's support is "
            + "set up.",
        Instead: "set-up fee",
        Avoid: new[] { "set-up fees?" });

    /// <summary>
    /// Money a <see cref="Terms.StaffMember">staff member</see> spent for work
    /// and is paid back, distinct from the client
    /// <see cref="Terms.Refund">refund</see>.
    /// </summary>
    public static readonly Term ExpenseClaim = new(
        Key: "expense-claim",
        Preferred: "Expense claim",
        Because: "Money a staff member spent for work and is paid back.",
        Instead: "reimbursement",
        Avoid: Array.Empty<string>());

    /// <summary>
    /// Money paid back to a client, distinct from the staff
    /// <see cref="Terms.ExpenseClaim">expense claim</see> and the funding
    /// <see cref="Terms.Reimbursement">reimbursement</see>.
    /// </summary>
    public static readonly Term Refund = new(
        Key: "refund",
        Preferred: "Refund",
        Because: "Money paid back to a client.",
        Instead: "reimbursement",
        Avoid: Array.Empty<string>());

    /// <summary>
    /// The funding purpose that pays back what a client spent, distinct from
    /// the staff <see cref="Terms.ExpenseClaim">expense claim</see>.
    /// </summary>
    public static readonly Term Reimbursement = new(
        Key: "reimbursement",
        Preferred: "Reimbursement",
        Because: "A funding purpose: funding that pays back what a client "
            + "spent.",
        Instead: null,
        Avoid: Array.Empty<string>());

    /// <summary>
    /// Every term, in order.
    /// </summary>
    public static IReadOnlyList<Term> All { get; } = new[]
    {
        Shift,
        ShiftType,
        Rostered,
        OpenShift,
        AvailableShifts,
        CheckIn,
        DidNotAttend,
        LateCancellation,
        AwaitingReview,
        ApprovedAutomatically,
        Pending,
        StaffMember,
        Paid,
        PayPeriod,
        PayPeriodClosed,
        PayCode,
        Entitled,
        Accrued,
        AlternativeLeave,
        Claimed,
        Invoiced,
        Invoice,
        PayeeInvoice,
        ServiceAuthorisation,
        Allocation,
        LeftToSpend,
        Denied,
        DirectCredit,
        Credit,
        WriteOff,
        SetupFee,
        ExpenseClaim,
        Refund,
        Reimbursement,
    };

    /// <summary>
    /// The term named by <paramref name="key"/>, or null.
    /// </summary>
    public static Term? Find(string key)
        => All.FirstOrDefault(t => t.Key == key);
}
