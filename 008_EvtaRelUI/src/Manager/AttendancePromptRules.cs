namespace EvtaRel.UI.Manager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// What a staff member is asked about on the screen they are on, in the words the asking
    /// uses, and when
    /// </summary>
    public static class AttendancePromptRules
    {
        /// <summary>
        /// The one way out of a prompt that asks something. A staff member is at work or they are
        /// not; there is nothing for them to dismiss, only something they have not acted on.
        /// </summary>
        public const string NotNow = "Not now";

        public const string SignOutTitle = "You are still checked in";

        /// <summary>The way to the work left unfinished, and the way to ignore it</summary>
        public const string SignOutStay = "Stay signed in";

        public const string SignOutAnyway = "Sign out without checking out";

        /// <summary>
        /// Whether a row should be put on a screen now: a live visit still to check in to, or
        /// one to check out of once its end has passed
        /// </summary>
        public static bool PopsUp(ToDoListRow row, DateTime nowNz)
        {
            // A check-out prompts only once the visit's end has passed. A check-out row with no
            // end time never pops up. The other three kinds prompt as soon as the visit is live.
            return ToDoListRows.IsVisit(row) && ToDoListRows.Live(row, nowNz) && row.What switch
            {
                "Check in" or "Missed check-in" or "Check-out missing" => true,
                "Check out" => row.VisitEnd is { } end && nowNz >= end,
                _ => false,
            };
        }

        /// <summary>The heading a person is asked under, in the words the system asks in</summary>
        public static string Title(ToDoListRow row) => row.What switch
        {
            "Check in" => "Time to check in",
            "Missed check-in" => "You have not checked in",
            "Check-out missing" => "You have not checked out",
            _ => "Time to check out",
        };

        /// <summary>
        /// A full stop is added after Why, so Why is expected to come without one.
        /// </summary>
        public static string Body(ToDoListRow row) => $"{row.Client}, {row.Record}. {row.Why}.";
        /// <summary>
        /// Anything that is neither a check-in nor a missed check-in, including a missing
        /// check-out, gets the check-out button.
        /// </summary>
        public static string Go(ToDoListRow row) => row.What switch
        {
            "Check in" => "Check in",
            "Missed check-in" => "Open my shift",
            _ => "Check out",
        };

        /// <summary>
        /// Whether the sign-out should be stopped: the first live visit still to be checked out
        /// of. The row is returned so what is said can name the person it is about.
        /// </summary>
        public static ToDoListRow? StillCheckedIn(IEnumerable<ToDoListRow> visits, DateTime nowNz)
        {
            // Only the first match in the order given is returned, so the caller's ordering
            // decides which person the sign-out names. An empty list never stops a sign-out.
            return visits.FirstOrDefault(r =>
                ToDoListRows.IsVisit(r) && ToDoListRows.Live(r, nowNz) &&
                r.What is "Check out" or "Check-out missing");
        }

        public static string SignOutBody(ToDoListRow row) =>
            row.Client + ", " + row.Record + ". Check out before you sign out.";

        /// <summary>
        /// Whether the screen being asked about is the visit's own — which the things said there
        /// already cover, and which would otherwise be asking twice what is on it
        /// </summary>
        public static bool OnItsForm(ToDoListRow row, string uri)
        {
            var form = row.VisitKey;
            // A row with no visit key never matches. Both route forms are tried and case is
            // ignored, so either URL for the visit's form counts as being on it.
            return form is { Length: > 0 } &&
                   (uri.EndsWith(ToDoListRows.VisitRoute(form, true), StringComparison.OrdinalIgnoreCase) ||
                    uri.EndsWith(ToDoListRows.VisitRoute(form), StringComparison.OrdinalIgnoreCase));
        }
    }
}
