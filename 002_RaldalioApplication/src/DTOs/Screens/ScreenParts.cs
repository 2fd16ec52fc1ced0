namespace Raldalio.Application.DTOs.Screens;

/// <summary>
/// The opening screen's cards, and the part names a profile is made of.
/// Named once so every side that reads or writes them agrees.
/// </summary>
public static class ScreenParts
{
    /// <summary>
    /// The card names travel as plain strings, so renaming one value here orphans whatever was
    /// saved under the old name.
    /// </summary>
    public static class Opening
    {
        /// <summary>
        /// Also the prefix that Mine builds on, so a change here moves every per-part card too.
        /// </summary>
        public const string MyRecord = "my-record";
        public const string ToDoList = "to-do-list";
        public const string FormsOwed = "forms-owed";
        public const string Pins = "pins";
        public const string FeedbackNew = "feedback-new";

        // A part of the person's own record: my-record.{profilePart}
        public static string Mine(string profilePart) => MyRecord + "." + profilePart;

        /// <summary>
        /// Any new card also has to be added to All below, or anything that walks the card list
        /// will not see it.
        /// </summary>
        public const string RosterCentre = "roster-centre";

        public const string FormsViewer = "forms-viewer";
        public const string FormsList = "forms-list";

        public const string HousesCentre = "houses-centre";

        /// <summary>
        /// Mail Merge.
        /// </summary>
        public const string CommsCentre = "comms-centre";

        /// <summary>
        /// The Board's workspace — Reporting.
        /// </summary>
        public const string Governance = "governance";

        /// <summary>
        /// Every card on the opening screen.
        /// </summary>
        public static readonly IReadOnlyList<string> All =
        [
            MyRecord,
            ToDoList,
            FormsOwed,
            Pins,
            FeedbackNew,
            RosterCentre,
            FormsViewer,
            FormsList,
            HousesCentre,
            CommsCentre,
            Governance,
        ];
    }

    /// <summary>
    /// Part names for the people listing, kept apart from the opening cards.
    /// </summary>
    public static class People
    {
        public const string List = "list";
        public const string Facets = "facets";
    }

    /// <summary>
    /// These strings are what Mine appends after "my-record.", so "places" becomes
    /// "my-record.places".
    /// </summary>
    public static class Profile
    {
        // The five segments of a person's profile card
        public const string User = "user";
        /// <summary>
        /// The same word as the opening card's record-access part; keep both spellings in step.
        /// </summary>
        public const string RecordAccess = "record-access";
        public const string Places = "places";
        public const string StaffReviews = "staff-reviews";
        public const string ClientReviews = "client-reviews";

        // What a client is engaged with
        public const string ServiceLines = "service-lines";

        /// <summary>
        /// Not one of the five segments counted above.
        /// </summary>
        public const string Dashboard = "dashboard";

        // A client's plans
        public const string Plan = "plan";
    }
}
