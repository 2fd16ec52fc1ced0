namespace Raldalio.Core.Dashboards;

/// <summary>
/// Every shortcut a dashboard can offer, and which are offered to this person.
///
/// <para>A card on one of the organisation's tabs is named "tab:" and the tab's name.</para>
/// </summary>
public static class DashboardActions
{
    /// <summary>
    /// These ids are what saved dashboards store, so changing one drops it from every saved
    /// dashboard unless the rename lookup maps it.
    /// </summary>
    public const string NewShift = "new-shift";
    public const string AddPerson = "add-person";
    public const string ToDoList = "to-do-list";
    public const string Reminders = "reminders";
    public const string Forms = "forms";
    public const string Payments = "payments";
    public const string Roster = "roster";
    public const string AskAvailability = "ask-availability";
    public const string RecordTraining = "record-training";
    public const string NewForm = "new-form";
    public const string Report = "report";
    public const string NewReminder = "new-reminder";
    public const string SignIn = "sign-in";
    public const string SendSurvey = "send-survey";
    public const string NewBroadcast = "new-broadcast";
    public const string NewLetter = "new-letter";

    /// <summary>The start of a card's id that names one of the organisation's tabs.</summary>
    public const string TabPrefix = "tab:";

    /// <summary>The <c>do</c> values the routes carry, which the pages read to open a dialog.</summary>
    public const string DoNewShift = "new-shift";
    /// <summary>
    /// Each value matches the do= part of its shortcut's route; Starts only checks that some do= is
    /// there, not which one.
    /// </summary>
    public const string DoAddPerson = "add-person";
    public const string DoAskAvailability = "ask-availability";
    public const string DoRecordTraining = "record-training";
    public const string DoNewForm = "new-form";
    public const string DoReport = "report";
    public const string DoNewReminder = "new-reminder";
    public const string DoSignIn = "sign-in";
    public const string DoSendSurvey = "send-survey";
    public const string DoNewBroadcast = "new-broadcast";
    public const string DoNewLetter = "new-letter";

    /// <summary>The shortcut with this id, recognising a renamed one; null when nothing offers it.</summary>
    public static DashboardAction? Find(string? id) =>
        ToDoListRename.NewId(id) is { } keep
            ? All.FirstOrDefault(a => a.Id == keep)
            : null;

    /// <summary>The organisation's tab a card stands on, or null when it is not a tab.</summary>
    public static string? TabOf(string? id) =>
        id is not null && id.Length > TabPrefix.Length && id.StartsWith(TabPrefix, StringComparison.Ordinal)
            ? id[TabPrefix.Length..]
            : null;

    /// <summary>
    /// The id a saved card keeps, or null when it means nothing. A tab is kept when its
    /// name is short and made of lower-case letters, digits and dashes.
    /// </summary>
    public static string? Kept(string? id)
    {
        // A card is either a tab card or a shortcut, never both: anything with the tab prefix and
        // something after it is treated as a tab.
        var tab = TabOf(id);
        if (tab is null)
        {
            // Goes through Find, so a renamed id comes back as its new id and an unknown or null
            // one comes back null.
            return Find(id)?.Id;
        }

        // A kept tab name is 1 to 16 characters of a-z, 0-9 and '-', so "tab:house-2" is kept
        // while "tab:House" or "tab:" alone are not. The whole id, prefix included, is returned.
        return tab.Length <= 16 && tab.All(c => c is (>= 'a' and <= 'z') or (>= '0' and <= '9') or '-')
            ? id
            : null;
    }

    /// <summary>
    /// Keeps the order of All, so the dashboard shows shortcuts in the editor's order; an empty
    /// list when the viewer is allowed none.
    /// </summary>
    public static IReadOnlyList<DashboardAction> Offered(DashboardViewer viewer) =>
        All.Where(a => a.Allowed(viewer)).ToList();

    // The keys, any one of which offers the Forms shortcut.
    private static readonly string[] FormsKeys = ["FORMS_FILE", "FORMS_VIEW", "FORMS_HISTORY_VIEW", "FORMS_DESIGN", "FORMS_PUBLISH", "SURVEY_SEND", "FORMS_COMPLAINTS_SEND"];

    /// <summary>Every shortcut, in the order the editor lists them.</summary>
    public static IReadOnlyList<DashboardAction> All { get; } =
    [
        // People are added by someone who can, and booked by someone who leads and is allowed.
        new DashboardAction(NewShift, "New shift", "calendar", "/appointments?do=new-shift",
            v => v.Leads && v.Holds("APPOINTMENTS_ROSTER_CHANGE")),
        new DashboardAction(AskAvailability, "Request availability", "clock", "/appointments?do=ask-availability",
            v => v.Holds("APPOINTMENTS_AVAILABILITY_ASK") && !(v.Leads && v.Holds("APPOINTMENTS_ROSTER_CHANGE"))),
        new DashboardAction(AddPerson, "Add person", "plus", "/people?do=add-person",
            v => v.Holds("USERS_CREATE") || v.Holds("USERS_CREATE_CLIENT")),
        new DashboardAction(RecordTraining, "Record training", "cap", "/people?tab=training&do=record-training",
            v => v.Holds("USERS_VIEW_HR_INFO") && v.Holds("USERS_CHANGE_TRAINING")),

        new DashboardAction(NewForm, "New form", "form", "/forms?do=new-form",
            v => v.Holds("FORMS_FILE")),
        new DashboardAction(Report, "Report something that happened", "alert", "/forms?do=report",
            v => v.Holds("FORMS_FILE")),
        new DashboardAction(NewReminder, "New reminder", "alarm", "/reminders?do=new-reminder",
            _ => true),
        new DashboardAction(SignIn, "Sign someone in", "person", "/visitors?do=sign-in",
            v => v.Holds("VISITORS_MANAGE_LOG")),
        new DashboardAction(SendSurvey, "Send a survey", "survey", "/forms?tab=surveys&do=send-survey",
            v => v.Holds("SURVEY_SEND")),
        new DashboardAction(NewBroadcast, "New broadcast", "bell", "/comms?tab=broadcasts&do=new-broadcast",
            v => v.Holds("COMMS_BROADCAST_TEAMS") || v.Holds("COMMS_BROADCAST_EVERYONE")),
        new DashboardAction(NewLetter, "New letter", "email", "/comms?tab=letters&do=new-letter",
            v => v.Holds("COMMS_LETTERS_CHANGE")),
        new DashboardAction(ToDoList, "Open the To do list", "tray", "/to-do-list",
            v => v.Holds("TO_DO_LIST_VIEW")),
        new DashboardAction(Reminders, "Your reminders", "alarm", "/reminders",
            _ => true),
        new DashboardAction(Forms, "Forms", "form", "/forms",
            v => FormsKeys.Any(v.Holds)),
        new DashboardAction(Payments, "Payments", "send", "/payments",
            v => v.Holds("PAYMENTS_VIEW")),
        new DashboardAction(Roster, "Roster", "calendar", "/appointments",
            v => !v.Client && v.Holds("APPOINTMENTS_ROSTER_VIEW")),
    ];
}
