/*
 * Holds the alert catalogue as two fixed lists of AlertKind, one for to-do list rows and one for
 * notifications, and answers each question a settings form asks about them. CanGet reads a
 * position's client and contractor flags, keys, rank and administrator flag to decide whether it
 * can receive a kind at all, and Today narrows that to whether the kind starts on. Default turns
 * this into a starting cell, Cycle lists the cells a click moves through, and Offers checks a
 * posted cell against that cycle. A chosen route may differ from a kind's own: MayRoute limits
 * which routes are allowed, Normal moves a stored cell into the new route's cycle, and Reading
 * says how the to-do list then reads. Word, RouteWord and RouteLine give the text shown for cells
 * and routes.
 */
namespace Raldalio.Core;

/// <summary>Who gets which alert, as pure data: the kinds, the cell each starts on and the cycle each cell clicks
/// through, with no form or markup.</summary>
public static class AlertSwitches
{
    /// <summary>
    /// Section headings for the to-do kinds. Each kind carries one of these as its section, so
    /// kinds that share a constant share a heading word for word.
    /// </summary>
    private const string Plans = "Clients and plans";
    /// <summary>
    /// The heading over exits, agreements, the client's own agreement and invoice, service
    /// authorisations and payment information.
    /// </summary>
    private const string Funding = "Services and funding";
    /// <summary>
    /// The heading over probation and staff reviews, induction, supervision, availability, leave
    /// cover and offboarding.
    /// </summary>
    private const string Staff = "Staff";
    /// <summary>
    /// The heading over check in and out, missed check-ins, public holiday cover, shift feedback,
    /// residential pools, pharmacy requests and the reminder to approve shifts.
    /// </summary>
    private const string Visits = "Roster and shifts";
    /// <summary>
    /// The heading over forms, surveys, meeting kinds, replies, record access and returned
    /// journals.
    /// </summary>
    private const string Messages = "Forms and messages";
    /// <summary>
    /// The heading over missing records, credentials and new permissions, the last section of the
    /// to-do list.
    /// </summary>
    private const string Records = "Records and admin";
    /// <summary>
    /// The reach note for a kind that goes to the leader of the client's primary team. Several
    /// to-do kinds below write the same sentence out as a literal, with the same curly apostrophe.
    /// </summary>
    private const string LeaderOfClient = "The leader of the client’s primary team today.";
    /// <summary>
    /// The reach note for a kind that goes to the leader of the staff member's primary team. The
    /// reviewdue kind writes the same sentence out as a literal.
    /// </summary>
    private const string LeaderOfStaff = "The leader of the staff member’s primary team today.";

    // The reach note of a row whose people are the positions ticked.
    private const string TickedPositions = "Everyone in the positions ticked.";

    // The notification sections, kept once so the wording stays identical down each of them.
    private const string Teams = "About your teams";
    /// <summary>
    /// The section for alerts about the person's own forms, shifts, available shifts, feedback,
    /// visitors, pharmacy requests and messages. visitorArrived and visitorStillIn write the same
    /// heading as a literal, which reads the same.
    /// </summary>
    private const string Own = "About your own work";
    /// <summary>
    /// The section for client notifications. Every kind in it uses AlertReach.Clients, so CanGet
    /// holds for them only when the position is a client.
    /// </summary>
    private const string Support = "About your support (clients)";
    /// <summary>
    /// The reach note TeamKind puts on each team notification. coverAsked repeats it word for word
    /// as a literal, so a change here does not reach that row.
    /// </summary>
    private const string TeamLeaders = "Whoever leads the team, in any position.";
    /// <summary>
    /// Passed by TeamKind in the slot where other kinds name what a position needs, such as Record
    /// attendance or A staff position. coverAsked writes the same words as a literal.
    /// </summary>
    private const string LeadsATeam = "View teams";

    /// <summary>One "About your teams" row, reaching whoever leads the team.</summary>
    private static AlertKind TeamKind(string kind, string label, string what) =>
        new(AlertList.Notification, kind, Teams, label, what,
            TeamLeaders, LeadsATeam, AlertReach.Staff,
            [], [kind], false, true);

    /// <summary>Every kind in one list.</summary>
    public static IReadOnlyList<AlertKind> Of(AlertList list) =>
        list == AlertList.ToDoList ? ToDoList : Notifications;

    /// <summary>The kind behind a key, or null when it is not in the list.</summary>
    public static AlertKind? Find(AlertList list, string key) =>
        Of(list).FirstOrDefault(k => string.Equals(k.Key, key, StringComparison.Ordinal));

    /// <summary>The alert kind behind a to-do list row, or null when no kind lists that row.</summary>
    public static AlertKind? ForToDoListRow(string rowKind) =>
        ByRowKind.GetValueOrDefault(rowKind);

    /// <summary>Whether a position can get this alert at all, however it is switched.</summary>
    public static bool CanGet(AlertKind kind, AlertPosition p) => kind.Reach switch
    {
        AlertReach.Keys => kind.Keys.All(p.Holds),
        AlertReach.AnyKey => kind.Keys.Any(p.Holds),
        AlertReach.Staff => !p.IsClient && !p.IsContractor,
        AlertReach.StaffAndContractors => !p.IsClient,
        AlertReach.Clients => p.IsClient,
        AlertReach.ExitApprovers => ManagerRules.ApprovesExits(false, p.Administrator, p.Rank, p.Holds("SERVICES_EXIT")),
        AlertReach.Reviewers => ManagerRules.IsGeneralManager(false, p.Rank) || kind.Keys.Any(p.Holds),
        AlertReach.Administrators => p.Administrator,
        _ => true,
    };

    /// <summary>Whether the alert starts on for this position: every position that can get it, bar those the kind
    /// leaves out.</summary>
    public static bool Today(AlertKind kind, AlertPosition p) => CanGet(kind, p) && kind.TodayExcept switch
    {
        AlertTodayExcept.Administrators => !p.Administrator,
        AlertTodayExcept.ExitApprovers => !ManagerRules.ApprovesExits(false, p.Administrator, p.Rank, p.Holds("SERVICES_EXIT")),
        _ => true,
    };

    /// <summary>The cell an alert starts on before anyone changes it: off where the position does not get it,
    /// otherwise by the route, with leaders for a team kind.</summary>
    public static AlertCell Default(AlertKind kind, AlertPosition p) =>
        Default(kind, kind.Route, Today(kind, p));

    /// <summary>
    /// Works out the starting cell when the route in force need not be the kind's own. If the alert
    /// is not on today, the cell is Off whatever the route. Otherwise the kind's own route decides
    /// whether ticked positions start on. For exit, whose own route is Positions, a chosen Both
    /// starts On. For reviewdue, whose own route is Leader, a chosen Positions starts Off and a
    /// chosen Both starts Leaders. A Fixed route, or any route not named, starts Leaders for a team
    /// kind and On for the rest.
    /// </summary>
    public static AlertCell Default(AlertKind kind, AlertRoute route, bool today)
    {
        // This check comes first, so a position the kind cannot get, or one Today leaves out,
        // stays Off even under a route that would otherwise start on Leaders. An example is an
        // administrator for the exit kind.
        if (!today) return AlertCell.Off;
        // This uses the kind's own route, not the one passed in. A kind moved onto Positions or
        // Both from another route therefore does not start On, while a kind built for Positions
        // keeps On under either.
        var byPosition = kind.Route == AlertRoute.Positions;
        // Leader always starts on Leaders. Positions gives On or Off by the flag above, and Both
        // gives On or Leaders. The last branch covers Fixed, where a team kind starts on Leaders,
        // as in its cycle of Leaders, WholeTeam and Off, and any other kind starts On.
        return route switch
        {
            AlertRoute.Leader => AlertCell.Leaders,
            AlertRoute.Positions => byPosition ? AlertCell.On : AlertCell.Off,
            AlertRoute.Both => byPosition ? AlertCell.On : AlertCell.Leaders,
            _ => kind.Team ? AlertCell.Leaders : AlertCell.On,
        };
    }

    /// <summary>The cells a kind's cell clicks through in order, the off cell last. Only a team kind offers its
    /// whole team.</summary>
    public static IReadOnlyList<AlertCell> Cycle(AlertKind kind) => Cycle(kind, kind.Route);

    /// <summary>The cycle for a given route.</summary>
    public static IReadOnlyList<AlertCell> Cycle(AlertKind kind, AlertRoute route) => route switch
    {
        AlertRoute.Leader => [AlertCell.Leaders, AlertCell.Off],
        AlertRoute.Both => [AlertCell.Leaders, AlertCell.On, AlertCell.Off],
        _ when !kind.Team => [AlertCell.On, AlertCell.Off],
        _ => [AlertCell.Leaders, AlertCell.WholeTeam, AlertCell.Off],
    };

    /// <summary>Whether a cell can be given for an alert: only those in the kind's cycle, and never for a locked
    /// kind, so a posted cell is validated against this before it is kept.</summary>
    public static bool Offers(AlertKind kind, AlertCell value) => Offers(kind, kind.Route, value);

    /// <summary>
    /// A locked kind accepts no cell at all, even one in its cycle, so a posted value can never
    /// change rows such as form, survey or induction. For an unlocked kind the test is membership
    /// in Cycle for the given route. For example, WholeTeam is refused under Both, whose cycle is
    /// Leaders, On and Off, and On is refused under Leader, whose cycle is Leaders and Off.
    /// </summary>
    public static bool Offers(AlertKind kind, AlertRoute route, AlertCell value) =>
        !kind.Locked && Cycle(kind, route).Contains(value);

    /// <summary>Whether a kind may be given a route: its own, or any route but fixed when its own is not fixed.</summary>
    public static bool MayRoute(AlertKind kind, AlertRoute route) =>
        route == kind.Route || kind.Route != AlertRoute.Fixed && route != AlertRoute.Fixed;

    /// <summary>The cell brought into the cycle of the given route.</summary>
    public static AlertCell Normal(AlertRoute route, AlertCell cell) => route switch
    {
        AlertRoute.Leader when cell == AlertCell.On => AlertCell.Leaders,
        AlertRoute.Positions when cell == AlertCell.Leaders => AlertCell.Off,
        _ => cell,
    };

    /// <summary>How a to-do list reads for a route and cell: nothing when the cell is off, as leader where the route
    /// goes to the leader, and otherwise for everyone.</summary>
    public static ToDoListReading Reading(AlertRoute route, AlertCell cell) => cell switch
    {
        AlertCell.Off => ToDoListReading.None,
        _ when route == AlertRoute.Leader => ToDoListReading.AsLeader,
        AlertCell.Leaders when route == AlertRoute.Both => ToDoListReading.AsLeader,
        _ => ToDoListReading.Everyone,
    };

    /// <summary>The plain word for a route.</summary>
    public static string RouteWord(AlertRoute route) => route switch
    {
        AlertRoute.Leader => "Their leader",
        AlertRoute.Positions => "Ticked positions",
        AlertRoute.Both => "Their leader and ticked positions",
        _ => "Fixed",
    };

    /// <summary>The same route, in a sentence.</summary>
    public static string RouteLine(AlertRoute route) => route switch
    {
        AlertRoute.Leader => "One person: the leader of their primary team, and nobody higher. No leader on that team, the leader of the team above. The leader on leave, whoever covers, or with no cover the leader above.",
        AlertRoute.Positions => "Everyone in the positions ticked below, whichever team the person is in.",
        AlertRoute.Both => "Their leader, and everyone in the positions ticked below as well.",
        _ => "This one is fixed, because the work is theirs by name.",
    };

    /// <summary>Whether a cell means the alert is on rather than off.</summary>
    public static bool Gets(AlertCell value) => value != AlertCell.Off;

    /// <summary>The word a cell shows. Leaders reads 'As leader' on a to-do list row, and a cell that is on reads
    /// 'Always' for a locked kind.</summary>
    public static string Word(AlertKind kind, AlertCell value) => value switch
    {
        AlertCell.Off => "Off",
        AlertCell.Leaders => kind.List == AlertList.ToDoList ? "As leader" : "Leaders",
        AlertCell.WholeTeam => "Whole team",
        _ => kind.Locked ? "Always" : (kind.List == AlertList.ToDoList ? "Gets it" : "On"),
    };

    /// <summary>
    /// The to-do kinds. A kind's key can differ from its row kinds: service-authorisation lists the
    /// row kind authorisation, and payment lists three, so ForToDoListRow maps paymentreturned back
    /// to payment. Row kinds must not repeat anywhere in this list. ByRowKind is built from it with
    /// ToDictionary, which throws on a repeated key while the class initialises. The list is
    /// declared above ByRowKind so its initialiser runs first and the dictionary sees it filled.
    /// Kinds with Route Fixed fall to the last branch of Default and of Cycle, and a Locked kind
    /// shows Always through Word and is refused every cell by Offers.
    /// </summary>
    public static IReadOnlyList<AlertKind> ToDoList { get; } =
    [
        new(AlertList.ToDoList, "assessment", Plans, "Plan assessment", "One row for each MyPlan assessment, from due to finalised.", "The leader of the client’s primary team today, and the author of the assessment.", "Create client reviews", AlertReach.Keys,
            ["CLIENT_REVIEWS_CREATE"], ["assessment", "assessmentdue"], Route: AlertRoute.Leader),
        new(AlertList.ToDoList, "review", Plans, "MyPlan to review", "Approve or return a MyPlan assessment sent for review.", "The leader of the author, for the positions the MyPlan review setting says are reviewed. A plan written at the highest rank goes to the others at that rank.", "Review plan assessments", AlertReach.Reviewers,
            ["PLAN_ASSESSMENTS_REVIEW"], ["review"], Route: AlertRoute.Leader),
        new(AlertList.ToDoList, "planalert", Plans, "Plan alert", "Open a checkpoint for a goal alert, or dismiss it.", "The leader of the client’s primary team today.", "Create client reviews", AlertReach.Keys,
            ["CLIENT_REVIEWS_CREATE"], ["planalert"], Route: AlertRoute.Leader),

        new(AlertList.ToDoList, "routinemissed", Plans, "Must do routine missed", "Follow up a Must do routine that was not done.", "The leader of the client’s primary team today.", "A staff position", AlertReach.Staff,
            [], ["routinemissed"], Route: AlertRoute.Leader),
        new(AlertList.ToDoList, "routinenoshift", Plans, "Must do routine with no shift", "Roster a shift for a Must do routine, or change the routine.", "The leader of the client’s primary team today.", "A staff position", AlertReach.Staff,
            [], ["routinenoshift"], Route: AlertRoute.Leader),
        new(AlertList.ToDoList, "routinetarget", Plans, "Routine below target", "Follow up a routine done less often than its target.", "The leader of the client’s primary team today.", "A staff position", AlertReach.Staff,
            [], ["routinetarget"], Route: AlertRoute.Leader),

        new(AlertList.ToDoList, "exit", Funding, "Service exit to approve", "Approve or decline a service exit.", TickedPositions, "Exit services, in the General Manager band", AlertReach.ExitApprovers,
            ["SERVICES_EXIT"], ["exit"], TodayExcept: AlertTodayExcept.Administrators, Route: AlertRoute.Positions),
        new(AlertList.ToDoList, "exitnotice", Funding, "Ready for exit", "Complete the NASC cancellation for an exit that was approved.", "The leader of the client’s primary team today.", "Exit services", AlertReach.Keys,
            ["SERVICES_EXIT"], ["exitnotice"], TodayExcept: AlertTodayExcept.ExitApprovers, Route: AlertRoute.Leader),
        new(AlertList.ToDoList, "exitdeclined", Funding, "Exit declined", "Correct or withdraw an exit you asked for that was declined.", "The person who asked for the exit.", "Exit services", AlertReach.Keys,
            ["SERVICES_EXIT"], ["exitdeclined"], Route: AlertRoute.Fixed),

        new(AlertList.ToDoList, "agreement", Funding, "Agreement to submit", "Send a signed agreement to the NASC.", TickedPositions, "Send agreements", AlertReach.Keys,
            ["AGREEMENTS_SEND"], ["agreement"], Route: AlertRoute.Positions),
        new(AlertList.ToDoList, "agreementtosign", Funding, "Your agreement to sign", "A published agreement of your own, waiting for your signature.", "The client the agreement is for.", "Nothing: it is your agreement", AlertReach.Clients,
            [], ["agreementtosign"], Locked: true, Route: AlertRoute.Fixed),
        new(AlertList.ToDoList, "owninvoice", Funding, "Your contractor's invoice", "An invoice for hours on your own roster, to approve, and then to claim.", "The direct fund holding client the invoice is for.", "Nothing: it is your roster", AlertReach.Clients,
            [], ["owninvoice"], Locked: true, Route: AlertRoute.Fixed),

        new(AlertList.ToDoList, "service-authorisation", Funding, "Service authorisation", "Load the next service authorisation before the current one ends.", TickedPositions, "Add service authorisations", AlertReach.Keys,
            ["SERVICES_AUTHORISATIONS_ADD"], ["authorisation"], Route: AlertRoute.Positions),
        new(AlertList.ToDoList, "payment", Funding, "Payment information", "Payment information you sent: awaiting review, returned to fix, or approved until you press Clear.", "The person who sent it, staff or client.", "Add or change payment information", AlertReach.AnyKey,
            ["SERVICES_PAYMENT_INFORMATION_ADD", "SERVICES_PAYMENT_INFORMATION_CHANGE", "SERVICES_FUNDING_MANAGE"], ["paymentwaiting", "paymentreturned", "paymentapproved"], Route: AlertRoute.Fixed),

        new(AlertList.ToDoList, "staffreview", Staff, "Final probation review", "A probation within 7 days of its end, or past it, with no decision.", "The staff member’s manager, and the general manager.", "View all staff reviews, and Decide probation", AlertReach.Keys,
            ["STAFF_REVIEWS_VIEW_ALL", "STAFF_REVIEWS_DECIDE_PROBATION"], ["staffreview"], Locked: true, Route: AlertRoute.Fixed),
        new(AlertList.ToDoList, "reviewdue", Staff, "Staff review due", "A staff review of someone you lead, due within 30 days or overdue.", "The leader of the staff member’s primary team today.", "View all staff reviews", AlertReach.Keys,
            ["STAFF_REVIEWS_VIEW_ALL"], ["reviewdue"], Route: AlertRoute.Leader),
        new(AlertList.ToDoList, "reviewpath", Staff, "Staff review to approve", "A review waiting on you as the senior reviewer, returned to you to fix, or approved for you to meet and sign.", "The reviewer and the senior reviewer named on the review.", "Nothing: you were named", AlertReach.Staff,
            [], ["reviewapprove", "reviewreturned", "reviewmeet"], Locked: true, Route: AlertRoute.Fixed),

        new(AlertList.ToDoList, "induction", Staff, "Induction", "An induction week to answer, check or review.", "The new starter, their manager and their named buddy.", "Nothing: you were named", AlertReach.StaffAndContractors,
            [], ["induction"], Locked: true, Route: AlertRoute.Fixed),
        new(AlertList.ToDoList, "supervision", Staff, "Supervision steps", "The live steps of a supervision: I am here, waiting to start, on, to finish, and time not claimed as the clients had no hours left.", "The staff member and their supervisor, for their own supervision; the supervisor's leader for time not claimed.", "Nothing: it is your own supervision", AlertReach.StaffAndContractors,
            [], ["supervisionhere", "supervisionstarting", "supervisionon", "supervisionwaiting", "supervisionarrived", "supervisiontofinish", "supervisionnottapped", "supervisionnotstarted", "supervisionnoroom"], Locked: true, Route: AlertRoute.Fixed),
        new(AlertList.ToDoList, "supervisionaction", Staff, "Supervision action", "An action agreed at a supervision, once it is due.", "Whoever the action is for.", "Nothing: it is your own action", AlertReach.StaffAndContractors,
            [], ["supervisionaction"], Route: AlertRoute.Fixed),

        new(AlertList.ToDoList, "availability", Staff, "Availability request", "Approve or decline a change to someone’s availability.", "The leader of the person asking, today.", "Change the roster", AlertReach.Keys,
            ["APPOINTMENTS_ROSTER_CHANGE"], ["availability"], Route: AlertRoute.Leader),
        new(AlertList.ToDoList, "coverask", Staff, "Leave cover ask", "Accept or decline covering a team while its manager is on leave.", "The person asked to cover.", "Nothing: you were asked", AlertReach.Staff,
            [], ["coverask"], Locked: true, Route: AlertRoute.Fixed),
        new(AlertList.ToDoList, "offboarding", Staff, "Offboarding", "Someone who has left your team still holds property, or still has shifts or bookings on the roster.", "The leader of the team they were last in, today.", "A staff position", AlertReach.Staff,
            [], ["offboarding"], Route: AlertRoute.Leader),

        new(AlertList.ToDoList, "attendance", Visits, "Check in and check out", "Your own shift: check in, check out, a missed check-in or a missing check-out.", "The staff member on the shift.", "Record attendance", AlertReach.Keys,
            ["APPOINTMENTS_ATTENDANCE_RECORD"], ["checkin", "checkout", "missedcheckin", "nocheckout"], Route: AlertRoute.Fixed),
        new(AlertList.ToDoList, "staffnocheckin", Visits, "Not checked in", "Someone you lead has not checked in after the missed time.", "The leader of the staff member or the client on the shift, today.", "A staff position", AlertReach.Staff,
            [], ["staffnocheckin"], Route: AlertRoute.Leader),
        new(AlertList.ToDoList, "holidayshort", Visits, "Public holiday cover", "A client who must be covered is short of staff on a public holiday, from 6 weeks out.", "The leader of the client’s primary team today.", "Change the roster", AlertReach.Keys,
            ["APPOINTMENTS_ROSTER_CHANGE"], ["holidayshort"], Route: AlertRoute.Leader),
        new(AlertList.ToDoList, "visitfeedback", Visits, "Bad shift feedback", "A client says a shift went badly, or that nobody came.", "The leader of the client’s primary team today.", "View client feedback", AlertReach.Keys,
            ["APPOINTMENTS_FEEDBACK_VIEW"], ["visitfeedback", "visitnoshow"], Route: AlertRoute.Leader),
        new(AlertList.ToDoList, "residentialpool", Visits, "Residential pool over its hours", "A residential pool is rostered over its hours, this week or the next three.", "The site’s residential manager, or its house leaders with none picked.", "A staff position", AlertReach.Staff,
            [], ["residentialpool"]),
        new(AlertList.ToDoList, "pharmacyrequest", Visits, "Pharmacy account request", "Approve or decline a pharmacy person’s request for a Pharmacy app account.", "Everyone who approves pharmacy accounts.", "View pharmacies, and Approve pharmacy accounts", AlertReach.Keys,
            ["RESIDENTIAL_PHARMACIES_VIEW", "RESIDENTIAL_PHARMACIES_DECIDE"], ["pharmacyrequest"]),
        new(AlertList.ToDoList, "approvalsreminder", Visits, "Reminder to approve shifts", "Payroll reminded you to approve the shifts left in the pay being run.", "The team leader payroll reminded.", "A staff position", AlertReach.Staff,
            [], ["approvals"], Route: AlertRoute.Fixed),

        new(AlertList.ToDoList, "form", Messages, "Form", "A form at your step: asked, sent back, decided, to acknowledge or to act on.", "Whoever the form’s workflow sends it to at each step.", "Nothing: the form sent it to you", AlertReach.Everyone,
            [], ["form"], Locked: true, Route: AlertRoute.Fixed),
        new(AlertList.ToDoList, "survey", Messages, "Survey", "A survey sent to you to answer.", "The people the survey was sent to.", "Nothing: it was sent to you", AlertReach.Everyone,
            [], ["survey"], Locked: true, Route: AlertRoute.Fixed),
        new(AlertList.ToDoList, "meetingaction", Messages, "Meeting action", "An action given to you in a meeting, once its minutes are sent.", "Whoever the action is for.", "Nothing: it is your own action", AlertReach.Everyone,
            [], ["meetingaction"], Locked: true, Route: AlertRoute.Fixed),
        new(AlertList.ToDoList, "meetingminutes", Messages, "Meeting minutes", "The minutes of a meeting you were invited to, until you open them.", "Everyone the meeting was for.", "Nothing: they were sent to you", AlertReach.Everyone,
            [], ["meetingminutes"], Locked: true, Route: AlertRoute.Fixed),
        new(AlertList.ToDoList, "meetingproposal", Messages, "Item proposed for a meeting", "Someone proposed an item for the agenda of a meeting you run.", "The meeting's host, and anyone the host named to run it.", "Nothing: it is your meeting", AlertReach.Everyone,
            [], ["meetingproposal"], Locked: true, Route: AlertRoute.Fixed),
        new(AlertList.ToDoList, "replies", Messages, "Replies", "Replies to a letter you sent.", "The person who sent the letter.", "A staff position", AlertReach.Staff,
            [], ["replies"], Route: AlertRoute.Fixed),

        new(AlertList.ToDoList, "access", Messages, "Access request", "Decide a request to open part of a record.", "The approver the person chose, or every approver, as Settings › Record access says.", "Decide record access", AlertReach.Keys,
            ["RECORD_ACCESS_DECIDE"], ["access"]),
        new(AlertList.ToDoList, "journalreturned", Messages, "Journal returned", "A journal entry of yours returned for you to rewrite.", "The person who wrote the entry.", "Nothing: it is your entry", AlertReach.StaffAndContractors,
            [], ["journalreturned"], Route: AlertRoute.Fixed),

        new(AlertList.ToDoList, "missing", Records, "Missing records", "A person whose required records were never filled in.", TickedPositions, "View missing records", AlertReach.Keys,
            ["PEOPLE_VIEW_MISSING"], ["missing"], Route: AlertRoute.Positions),
        new(AlertList.ToDoList, "credential", Records, "Credential", "A required credential that has expired, failed or is about to expire.", "Everyone in the positions ticked. Your own credentials always reach you.", "Edit staff and Edit HR records", AlertReach.Keys,
            ["USERS_EDIT", "USERS_EDIT_HR_INFO"], ["credential"], Route: AlertRoute.Positions),
        new(AlertList.ToDoList, "permission", Records, "New permission", "A new permission in Raldalio, to decide which positions hold it.", "Administrators.", "Administrator", AlertReach.Administrators,
            [], ["permission"], Route: AlertRoute.Fixed),
    ];

    /// <summary>
    /// The notification kinds. None of them goes into ByRowKind, so ForToDoListRow never returns
    /// one, and they are reached by key through Of or Find with AlertList.Notification. Each kind
    /// lists its own key as its only row kind. The rows built with TeamKind reach any staff
    /// position through AlertReach.Staff. Word shows their Leaders cell as Leaders, not As leader,
    /// because their list is Notification.
    /// </summary>
    public static IReadOnlyList<AlertKind> Notifications { get; } =
    [
        TeamKind("staffAdded", "Someone joined your team", "A person joins a team you lead."),
        TeamKind("formFiled", "Form filed", "A form is filed about someone in a team you lead and needs nothing from you."),
        TeamKind("birthday", "Birthday", "A client or staff member in a team you lead has a birthday, once, on the day."),
        TeamKind("detailsChanged", "Details changed", "Someone in a team you lead has their details changed by somebody else."),
        TeamKind("serviceChanged", "Service changed", "A service line, service authorisation, hold, planned purchase or exit changes for a client in your teams."),
        TeamKind("exitCompleted", "Exit completed", "The last step of a client’s exit is done."),
        TeamKind("planSentToNasc", "Plan sent to the NASC", "A client’s signed agreement is sent to the NASC."),

        TeamKind("journalStraightOn", "Journal entry approved on sending", "Someone who reviews journals writes an entry about a client in a team you lead. It is approved on sending, without review."),
        TeamKind("earlyFinish", "Early finish", "A staff member in a team you lead checks out of a shift early."),
        TeamKind("missedCheckIn", "Missed check-in", "A staff member in a team you lead has not checked in to a shift that has started."),
        TeamKind("cannotCome", "Cannot come", "A staff member in a team you lead says they cannot come to a shift."),
        TeamKind("runningLate", "Running late", "A staff member in a team you lead says they are running late, and when they expect to arrive."),
        TeamKind("medicineNotGiven", "Medicine not given", "At a house whose team you lead, a critical medicine is refused, withheld or not available, or a medicine is refused at two rounds in a row."),

        new(AlertList.Notification, "coverAsked", "About your teams", "Available shift asked for", "A staff member asks for an available shift on a client in a team you lead.", "Whoever leads the team, in any position.", "View teams", AlertReach.Staff,
            [], ["coverAsked"]),

        new(AlertList.Notification, "formDecided", Own, "Your form decided", "A form you sent is approved or declined by somebody else.", "The person who sent the form.", "Nothing", AlertReach.StaffAndContractors,
            [], ["formDecided"]),
        new(AlertList.Notification, "formWaiting", Own, "A form waiting on you", "A form with more than one step reaches you to act on, or a step tells you it is done.", "The person the form now waits on, and the people a step tells.", "Nothing", AlertReach.StaffAndContractors,
            [], ["formWaiting"]),

        new(AlertList.Notification, "shiftChanged", Own, "Your shift changed", "A shift is given to you, moves, changes place, is cancelled or removed, or is taken off you.", "The staff member on the shift.", "Record attendance", AlertReach.Keys,
            ["APPOINTMENTS_ATTENDANCE_RECORD"], ["shiftChanged"]),
        new(AlertList.Notification, "coverOffered", Own, "Available shift offered to you", "A leader offers you an available shift.", "The staff member offered it.", "Record attendance", AlertReach.Keys,
            ["APPOINTMENTS_ATTENDANCE_RECORD"], ["coverOffered"]),
        new(AlertList.Notification, "coverDecided", Own, "Available shift decided", "An available shift you asked for or were offered is given to you, given to someone else, cleared or declined.", "The staff member who asked or was offered it.", "Record attendance", AlertReach.Keys,
            ["APPOINTMENTS_ATTENDANCE_RECORD"], ["coverDecided"]),

        new(AlertList.Notification, "feedbackAnswered", Own, "Your feedback answered", "A bug or idea you sent with Send feedback is answered.", "The person who sent it, staff or client.", "Nothing", AlertReach.Everyone,
            [], ["feedbackAnswered"]),

        new(AlertList.Notification, "visitorArrived", "About your own work", "A visitor is here for you", "A visitor signs in at reception and asks for you to be told they are here.", "The person the visitor came to see.", "A staff position", AlertReach.Staff,
            [], ["visitorArrived"]),
        new(AlertList.Notification, "visitorStillIn", "About your own work", "A visitor is still signed in", "At the office’s end-of-day time, a visitor of yours, or for reception anyone, has not signed out.", "The person the visitor came to see, and the office’s reception.", "A staff position", AlertReach.Staff,
            [], ["visitorStillIn"]),

        new(AlertList.Notification, "pharmacyRequest", Own, "A pharmacy account is waiting", "A person at a pharmacy asks for a Pharmacy app account, once they have proved their mobile.", "Everyone who approves pharmacy accounts.", "View pharmacies, and Approve pharmacy accounts", AlertReach.Keys,
            ["RESIDENTIAL_PHARMACIES_VIEW", "RESIDENTIAL_PHARMACIES_DECIDE"], ["pharmacyRequest"]),

        new(AlertList.Notification, "mailMessage", Own, "A new message in Skywire", "Someone writes on a thread you are on, once the message is sent, or adds you to a thread.", "The other people on the thread, and anyone added to one.", "Use Skywire, or Use Skywire with their manager", AlertReach.AnyKey,
            ["MAIL_USE", "MAIL_CLIENT_USE"], ["mailMessage"]),

        new(AlertList.Notification, "appointmentChanged", Support, "Shift changed", "A shift for you is booked, changed or cancelled.", "The client.", "A client position", AlertReach.Clients,
            [], ["appointmentChanged"]),
        new(AlertList.Notification, "claimReviewed", Support, "Claim reviewed", "A claim you entered is checked, returned or declined.", "The client who entered it.", "A client position", AlertReach.Clients,
            [], ["claimReviewed"]),

        new(AlertList.Notification, "planChanged", Support, "Plan changed", "Your plan is changed by somebody else.", "The client.", "A client position", AlertReach.Clients,
            [], ["planChanged"]),
    ];

    // The to-do kinds keyed by each of their row kinds.
    private static readonly Dictionary<string, AlertKind> ByRowKind = ToDoList.SelectMany(k => k.RowKinds.Select(r => (r, k)))
        .ToDictionary(x => x.r, x => x.k, StringComparer.Ordinal);
}
