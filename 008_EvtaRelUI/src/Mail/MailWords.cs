/*
 * Holds the wording that the mail screens show or read aloud, as constants and as small functions
 * that build sentences from counts, names, times and transfer objects. None of it keeps state.
 * Each method reads only its arguments, these constants and shared limits from MailRules such as
 * the hold and the put-away span, so calls can come in any order. Times arrive in UTC, are moved
 * with NzClock.ToNz, and are then compared by calendar date with a caller's nowNz that must
 * already be on that same clock. The larger builders reuse Names, Named, Some, Start and Stamp, so
 * lists, cut-offs and stamps read the same in thread, send and pop-up views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Core;
using Raldalio.Core.Mail;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Mail;

public static class MailWords
{
    /// <summary>
    /// Centre is joined into button labels, pop-up sentences and the More lines, so a change of
    /// name reaches them all. Route is the base address that SendRoute extends.
    /// </summary>
    public const string Centre = "Skywire";
    public const string Route = "/mail";

    public const string New = "New thread";
    public const string SearchPlaceholder = "Search your threads: subject, person or words";
    public const string ListLabel = "Your threads";

    public const string NothingYet = "No threads yet";
    public const string RecordKind = "Thread";
    public const string ClosedWhileViewingAs = "Threads are not shown while you are viewing as someone else.";

    /// <summary>
    /// Shown under ClosedWhileViewingAs as its second line.
    /// </summary>
    public const string ClosedWhileViewingAsNote =
        "They are each person's own. Stop viewing as to read yours.";

    public const string WhoCanBeWrittenTo = "You can write to staff who have Skywire: the staff you can see, and everyone in your branch.";
    public const string NotSwitchedOn = "Skywire is not switched on for you.";
    public const string UnsentNew = "New thread";
    public const string UnsentReply = "A reply in Skywire";
    public const string UnsentAdd = "Adding people in Skywire";
    public const string UnsentToAll = "A message to several people in Skywire";
    public const string ViewAll = "All";
    public const string ViewUnread = "Unread";
    public const string ViewAsks = "Asks you for a reply";
    public const string ViewAsked = "You asked for a reply";
    public const string ViewAway = "Put away";
    public const string ViewsLabel = "Show";
    public const string NewestFirst = "newest activity first";
    public const string Earlier = "Earlier";
    public const string NothingYetNote = "Press New thread to start one. Each thread is about one subject.";
    public const string ChooseAThread = "Choose a thread to read it.";
    public const string ListLoading = "Loading your threads";
    public const string ListFailed = "Your threads did not load";
    public const string OnlyYou = "Only you";
    /// <summary>
    /// The trailing space is part of the value because RowLabel puts it directly before the subject
    /// with no separator of its own.
    /// </summary>
    public const string UnreadSpoken = "Unread. ";
    public const string ChipAsksYou = "Asks you for a reply";
    public const string ChipYouAsked = "You asked for a reply";
    public const string ChipPending = "Pending";
    public const string ChipNew = "New";
    public const string ChipAway = "Put away";
    public const string AddPeople = "Add people";
    public const string PutAway = "Put away";
    public const string BringBack = "Bring back";
    public const string Leave = "Leave this thread";
    public const string PutAwayTitle = "Take this thread out of your list until someone else writes on it";
    public const string BringBackTitle = "Put this thread back in your list";
    public const string Export = "Export";
    public const string ExportTitle = "Save this thread as a PDF: every message you can see on it, with who wrote it and when, and the names of its files";
    public const string Exporting = "Exporting";
    public const string ExportFailed = "The thread was not exported.";
    public const string OnThisThread = "On this thread";
    public const string You = "You";
    public const string ThreadLoading = "Opening the thread";
    public const string ThreadFailed = "The thread did not open";
    public const string ThreadGone = "This thread is not on your list any more.";
    public const string EndsLabel = "Go to the top or the bottom of this thread";
    public const string MessagesLabel = "Messages";
    public const string OpenThreadLabel = "The open thread";
    public const string AsksForReply = "Asks for a reply";
    public const string NotOpenedYet = "Not opened yet";
    public const string TakeBack = "Take it back";
    public const string SendNow = "Send now";
    public const string TakeBackFailed = "It was not taken back.";
    public const string SendNowFailed = "It was not sent.";
    public const string LeaveTitle = "Leave this thread?";
    public const string LeaveBody = "You will not be able to read it again unless someone on it adds you back. The others will see that you left.";
    public const string LeaveConfirm = "Leave";
    public const string LeaveCancel = "Stay";
    public const string LeaveFailed = "You are still on the thread.";
    /// <summary>
    /// Replaces the Countdown text once the seconds run out. CountdownDoneSaid is the spoken form
    /// of the same moment.
    /// </summary>
    public const string CountdownDone = "Sending…";
    public const string CountdownDoneSaid = "Sending it now.";
    /// <summary>
    /// These are caps on how many names or items are listed before the rest are summed up.
    /// OpenedShown drives OpenedFirst through Named. NamesShown caps AlsoReadBy and the
    /// still-to-reply list in SendStands.
    /// </summary>
    public const int HeadPeopleShown = 6;
    public const int OpenedShown = 3;
    public const int AskingOpen = 8;
    public const int NamesShown = 6;
    public const string ShowFewer = "Show fewer";
    public const string ShowFewerOnThread = "Show fewer of the people on this thread";
    public const string ShowFewerOpened = "Show fewer of the people who opened it";
    public const int HeadAsksShown = 2;
    public const int ReplyingShown = 3;
    /// <summary>
    /// StartLength is the default cut for Start and the length of the quote in ReplyingToLine.
    /// ReplyStartLength is the longer cut that ReplyStart uses.
    /// </summary>
    public const int StartLength = 60;
    public const string GoToIt = "Go to it";
    public const string Reply = "Reply";
    public const string StopAsking = "Stop asking";
    public const string StopAskingTitle = "Nobody is asked for a reply to it after this. Everyone on the thread sees that you stopped.";
    public const string StopFailed = "It did not stop. Try again.";
    public const string ReplyingLabel = "Messages asking you for a reply";
    public const string AskingLabel = "Who you are asking";
    public const string AskEveryone = "Everyone on this thread";
    public const string SendAsReply = "Send as your reply";
    public const string RepliesGoTo = "Replies go to";
    public const string RepliesEveryone = "Everyone on the thread";
    public const string RepliesEveryoneHint = "One thread. Everyone reads every reply.";
    public const string RepliesMeOnly = "Me only";
    public const string RepliesMeOnlyHint = "Each person gets their own thread with you. Nobody else reads their reply.";
    public const string SeenByLabel = "Also read by";
    public const string SeenByHint = "They are on every one of these threads and read every reply.";
    public const string SeenBySearch = "Search staff to read every reply";
    public const string AskEach = "Each person is asked on their own thread.";
    public const string OpenSendLabel = "The threads sent together";
    public const string SendLoading = "Opening the threads";
    public const string SendFailed = "The threads did not open";
    public const string SendRecordKind = "Send";
    public const string SendMessagesLabel = "What was sent, and one thread a person";
    public const string SendEndsLabel = "Go to the top or the bottom of these threads";
    public const string SendRowsTitle = "One thread a person";
    public const string Open = "Open";
    public const string MarkAllRead = "Mark all as read";
    public const string MarkAllReadTitle = "Marks every one of these threads as read. Each person is shown that you opened their message.";
    public const string MarkAllReadFailed = "They were not marked as read.";
    public const string PutSendAwayTitle = "Take these threads out of your list. They come back when someone else writes on one of them.";
    public const string BringSendBackTitle = "Put these threads back in your list";
    public const string StopAskingEveryone = "Stop asking everyone";
    public const string StopAskingEveryoneTitle = "Nobody is asked for a reply to what you wrote to all of them after this. The people on each thread see that you stopped.";
    public const string MayHaveSentToAll = "The answer did not come back, so it may have been sent. Look at the messages above before trying again.";
    public const int ReplyStartLength = 140;
    public const string AddLink = "Add a link";
    public const string AddLinkTitle = "Link a person, plan, form, policy or thread";
    public const string LinkPanelLine = "Everyone on the thread sees that a record is linked. Only those who can open it see what it is.";
    public const string RecentLabel = "Recently opened";
    public const string RecentEmpty = "People, plans, forms, policies and threads you open show here.";
    public const string RecentLoading = "Loading what you recently opened…";
    public const string RecentFailed = "What you recently opened did not load.";
    public const string Added = "Added";
    public const string RecordIdLabel = "Record ID";
    public const string RecordIdHint = "As it is copied, for example Form #812.";
    public const string AddRecord = "Add";
    public const string Done = "Done";
    public const string NotCopiedShape = "Write it as it is copied, for example Form #812.";
    public const string NotLinkable = "Only people, plans, forms, policies and threads can be linked.";
    public const string LinkNotAdded = "The link was not added.";
    public const string LinkAdded = "Link added.";
    public const string LinkRemoved = "Link removed.";
    public const string LinkChipsLabel = "Links in your message";
    public const string LinksLabel = "Links in this message";
    public const string OpensBeside = "Opens in its own window, beside this thread";
    public const string AttachFile = "Attach a file";
    public const string TakePhoto = "Take a photo";
    public const string PasteHint = "Paste a screenshot (Ctrl+V) to attach it.";
    public const string DropLine = "Drop to attach";
    public const string FilesToSend = "Files to send";
    public const string FileNotRead = "It could not be read.";
    public const string Lapsed = "Removed, as it was not sent within a day. Attach it again.";
    public const string SendOffWhileAttaching = "Send is off until the files are attached.";
    public const string OtherOnPhone = "This kind of file cannot be opened on a phone. A PDF can.";
    public const string RemoveWord = "Remove";
    public const string FileRemoved = "File removed.";
    public const string PictureWord = "Picture";
    public const string PdfWord = "PDF";
    public const string PreviousFile = "Previous file";
    public const string NextFile = "Next file";
    public const string SaveCopy = "Save a copy";
    public const string Saved = "Saved.";
    public const string ReadingFile = "Reading the file…";
    public const string FileDidNotOpen = "The file did not open";
    public const string FileNotShown = "This file could not be shown here. Save a copy to read it.";
    public const string FileNotShownHere = "Raldalio cannot show this kind of file. Save a copy to open it on your computer.";
    public const string PreviousPicture = "Previous picture";
    public const string NextPicture = "Next picture";
    public const string PreviousPage = "Previous page";
    public const string NextPage = "Next page";
    public const string ReadTheWords = "Read the words";
    public const string WordsFirstPages = "These are the words on its first 3 pages. The rest can be read on a computer.";
    public const string NoWordsFound = "Raldalio found no words in this PDF. It may be a scan or a photo, which a screen reader cannot read. It can be read on a computer.";
    public const string PdfNotOnPhone = "Raldalio cannot show this PDF on a phone. Open the thread on a computer to read it.";
    public const string NewFromHere = "New from here";
    public const string MarksTitle = "The marks on a thread";
    public const string MarksIntro = "A line runs down a thread through a circle with the initials of whoever wrote each message.";
    public const string Send = "Send";
    public const string SendTitle = "Send (Ctrl+Enter)";
    public const string Sending = "Sending…";
    public const string AskForReply = "Ask for a reply";
    public const string NotUrgent = "Not for anything urgent. Call your manager or the office.";
    public const string NotUrgentShort = "Not for anything urgent. Call instead.";
    public const string QuickLabel = "Quick replies";
    public const string NobodyToWriteTo = "Everyone else has left this thread. Add people to write on it.";
    public const string NotSent = "That was not sent.";
    public const string MayHaveSent = "The answer did not come back, so it may have been sent. Look at your threads before trying again.";
    public const string MayHaveSentReply = "The answer did not come back, so it may have been sent. Look at the thread before trying again.";
    public const string MayHaveAdded = "The answer did not come back, so they may have been added. Close this and look at the thread before trying again.";
    public const string Clear = "Clear";
    public const string Back = "Back to your threads";
    public const string TryAgain = "Try again";
    public const string ShowMore = "Show more";
    public const string StartTitle = "Start a thread";
    public const string ToLabel = "To";
    public const string ToPlaceholder = "Search people by name";
    public const string SubjectLabel = "Subject";
    public const string SubjectHint = "One subject a thread.";
    public const string MessageLabel = "Message";
    public const string Cancel = "Cancel";
    public const string SearchFailed = "The search did not finish.";
    public const string ReadingPeople = "Reading who you can write to…";
    public const string Close = "Close";
    public const string CloseTitle = "Close (Esc)";
    public const string KeptNote = "What you have written is kept until you sign out.";
    public const string AddSearch = "Search the staff you can write to";
    public const string AddListLabel = "People you can add";
    public const string Choose = "Choose";
    public const string Chosen = "Chosen";
    public const string AddFailed = "Nobody was added.";
    public const string NobodyToAdd = "Everyone you can write to is already on this thread.";
    public const string ClientMark = "Client";
    public const string ClientMarkTitle = "A client in a team you lead. They read everything on a thread with them.";
    public const string WhoCanBeWrittenToWithClients = "You can write to staff who have Skywire: the staff you can see, and everyone in your branch. You can also write to clients in the teams you lead who have it, unless your organisation keeps clients and staff apart.";
    public const string ClientWhoCanBeWrittenTo = "You can write to your manager, the leader of a team you are in, once they have Skywire, unless your organisation keeps clients and staff apart.";
    public const string Closed = "This thread is closed. Your organisation does not let clients and staff write to each other here. You can still read it.";
    public const string ClosedNoReply = "Nobody can write on this thread now.";
    public const string ClosedTitle = "This thread is closed, so nobody can be added";
    public const string OneClientAThread = "A thread can hold one client, so each person gets their own thread with you.";
    public const string ReadersOpenClients = "Only staff who can open the record of each client it goes to can read every reply.";
    public const string ClientLeaveBody = "You will not be able to read it again, and nobody can add you back. The others will see that you left.";
    public const string StartFromHere = "Start a thread from here";
    public const string StartKey = "Ctrl+Shift+M";
    public const string StartKeyLabel = "Start a thread without leaving the page";
    public const string OnPageLabel = "On this page";
    public const string TakenBackHere = "Taken back. It is here to change or send again.";
    public const string PopupOpen = "Open";
    public const string PopupDismiss = "Dismiss";
    /// <summary>
    /// This is the fallback passed to PopUpPlaces.Key and PopUpPlaces.Name when a stored place is
    /// missing or not recognised.
    /// </summary>
    public const string PopupPlaceDefault = "bottom-right";
    public const string PopupPlaceLabel = "A new message pops up at";
    public const string PopupPlaceNote = "The pop-up comes up over whatever page you are on, at the bottom right unless you choose somewhere else. While the reminders pop-up is up, the two sit together at its place, so neither covers the other. It says who wrote, never what they wrote, and it stays until you open or dismiss it. It moves as soon as you choose.";
    public const string ReplyFromHere = "Reply or start a thread from here";
    public const string ReplyKeyLabel = "Reply or start a thread without leaving the page";
    public const string GroupNotSent = "Not sent yet";
    public const string GroupAnswered = "Answered your ask";
    public const string GroupRecent = "Recent";
    public const string ChipDraft = "Draft";
    public const string SomethingNew = "Something new has arrived.";
    public const string ShowWhatIsNew = "Show what is new";
    public const string NothingYetHere = "When someone writes to you, you can reply here without leaving the page.";
    public const string NobodyWaiting = "Nobody is waiting on a reply from you.";
    public const string GroupPickText = "Add a group or team";
    public const string GroupPickTitle = "Add a group or team";
    public const string GroupPickSearch = "Find a group or team";
    public const string GroupsHeading = "Groups";
    public const string TeamsHeading = "Teams";
    public const string ReadingGroup = "Finding who is in it…";
    public const string GroupGone = "That group or team is not there any more.";
    public const string GroupFailed = "Who is in it could not be read. Try again, or choose people by name.";
    public const string MyGroupsHeading = "My groups";
    public const string SystemTeam = "System team";
    public const string LeaveOut = "Leave out";
    public const string PutBack = "Put back";
    public const string LeftOutMark = "left out";
    public const string GroupNameExample = "e.g. My house leaders";
    public const string SaveGroup = "Save";
    public const string OwnGroupNotSaved = "The group was not saved. Try again.";
    public const string OwnGroupNotRemoved = "The group was not removed. Try again.";
    public const string RemoveOwnGroupTitle = "Remove the group?";
    public const string RemoveOwnGroupConfirm = "Remove";
    public const string SuggestedFromYours = "Suggested from your plan";
    public const string SuggestedFromThePlan = "Suggested from the plan";
    public const string WhyTeamLeader = "team leader";
    public const string WhyAssessed = "did the latest assessment";
    public const string WhyAssessing = "is doing the latest assessment";
    public const string WhyJournalToday = "wrote a journal today";
    public const string WhyJournalYesterday = "wrote a journal yesterday";
    public const string WhyJournalThisWeek = "wrote a journal in the past week";
    public const string WhyJournalFourWeeks = "wrote a journal in the past four weeks";

    /// <summary>
    /// Returns null for zero or a negative count, so HeadLine can drop that half of its sentence
    /// entirely.
    /// </summary>
    public static string UnreadTitle(int unread) =>
        unread == 1 ? "1 with something new"
        : unread > 1 ? $"{unread} with something new"
        : null;

    /// <summary>
    /// The total adds the put-away threads to All. For example, 12 in All and 3 away gives "15
    /// threads". A null counts object yields null rather than a zero sentence.
    /// </summary>
    public static string Meta(MailCountsDto counts) =>
        counts == null ? null : Threads(counts.All + counts.Away);

    public static string Threads(int n) => n switch
    {
        0 => "No threads",
        1 => "1 thread",
        _ => $"{n} threads"
    };

    /// <summary>
    /// While searching, the count uses "found" wording. Without a search it falls back to Threads.
    /// For example, 0 gives "Nothing found" when searching and "No threads" otherwise.
    /// </summary>
    public static string Foot(int total, bool searching) =>
        searching ? total switch { 0 => "Nothing found", 1 => "1 thread found", _ => $"{total} threads found" }
        : Threads(total);

    /// <summary>
    /// Any non-blank search wins over the view, and the search is trimmed and quoted back. A view
    /// key not listed here, including the default list, gets the everything-put-away line.
    /// </summary>
    public static string Empty(string view, string search) =>
        !string.IsNullOrWhiteSpace(search) ? "Nothing matches “" + search.Trim() + "”." :
        view switch
        {
            "unread" => "Nothing unread.",
            "asks" => "Nobody is asking you for a reply.",
            "asked" => "You are not asking anyone for a reply.",
            "away" => "Nothing put away.",
            _ => "Nothing here. Everything is put away."
        };

    /// <summary>
    /// Up to three other people are named in full, and more collapse to a count. For example, five
    /// names give "A, B, C and 2 more". An empty list reads as OnlyYou.
    /// </summary>
    public static string Who(IReadOnlyList<string> others) => others.Count switch
    {
        0 => OnlyYou,
        <= 3 => string.Join(", ", others),
        _ => $"{string.Join(", ", others.Take(3))} and {others.Count - 3} more"
    };

    /// <summary>
    /// A non-empty AddedYouBy takes precedence over the last message. Otherwise a blank last line
    /// gives null, and a missing writer name is shown as You.
    /// </summary>
    public static string LastLine(MailThreadRowDto row) =>
        row.AddedYouBy is { Length: > 0 } by ? by + " added you to this thread." :
        string.IsNullOrWhiteSpace(row.LastLine) ? null : (row.LastLineBy ?? You) + ": " + row.LastLine;

    /// <summary>
    /// A row that belongs to a send shows how many separate copies went out instead of the people
    /// on this one thread.
    /// </summary>
    public static string RowWho(MailThreadRowDto row) =>
        row.Send is { } send ? EachOnTheirOwn(send.Copies) : Who(row.People);

    public static string UnreadCopies(int copies) => copies > 0 ? $"{copies} unread" : null;

    /// <summary>
    /// Builds the spoken label for a list row. For example, an unread ordinary row reads "Unread.
    /// Rota, with A and B, Yesterday", and a send row swaps "with" for "to" and gives a copy count.
    /// </summary>
    public static string RowLabel(MailThreadRowDto row, DateTime nowNz) =>
        $"{(row.Unread ? UnreadSpoken : "")}{row.Subject}, {(row.Send == null ? "with" : "to")} {RowWho(row)}, {When(row.Activity, nowNz)}";

    public static string When(DateTime utc, DateTime nowNz)
    {
        // Converted first so that the day comparison below uses local calendar dates, not UTC
        // dates.
        var nz = NzClock.ToNz(utc);
        // This counts calendar days, not elapsed hours. A message at 23:30 yesterday seen at 00:10
        // today gives 1.
        var days = (nowNz.Date - nz.Date).Days;
        // Zero or a negative gap, which includes a time later than now, shows only the clock. A
        // gap of 1 gives "Yesterday". Two to six days give the abbreviated day name. Anything
        // older gives the day and month, with the year added only when it differs from now's year.
        return days switch
        {
            <= 0 => NzStamp.Clock(nz),
            1 => "Yesterday",
            < 7 => nz.ToString("ddd", NzCulture.Nz),
            _ => nz.Year == nowNz.Year ? nz.ToString("d MMM", NzCulture.Nz) : nz.ToString("d MMM yyyy", NzCulture.Nz)
        };
    }

    public static string Stamp(DateTime utc, DateTime nowNz)
    {
        var nz = NzClock.ToNz(utc);
        // A stamp from today reads "Today", and the year is written only for other years. The
        // clock time is then appended in every case.
        var date = nz.Date == nowNz.Date ? "Today" : nz.Year == nowNz.Year
            ? nz.ToString("ddd d MMM", NzCulture.Nz) : nz.ToString("ddd d MMM yyyy", NzCulture.Nz);
        return date + ", " + NzStamp.Clock(nz);
    }

    public static string Day(DateTime utc, DateTime nowNz)
    {
        var nz = NzClock.ToNz(utc);
        // Returns lowercase "today" because AddMeans puts it after "since".
        return nz.Date == nowNz.Date ? "today"
            : nz.Year == nowNz.Year ? nz.ToString("ddd d MMM", NzCulture.Nz)
            : nz.ToString("ddd d MMM yyyy", NzCulture.Nz);
    }

    /// <summary>
    /// SpecifyKind only relabels the value as UTC without shifting it, so the trailing Z is true
    /// only if the caller passes UTC. The invariant culture keeps the digits and separators fixed
    /// for machine reading.
    /// </summary>
    public static string Machine(DateTime utc) =>
        DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The cast drops any part of a day. A PutAfter span of 13.5 days would read "13 days".
    /// </summary>
    public static string PutAwayAfterDays => $"{(int)MailRules.PutAwayAfter.TotalDays} days";
    public static string ChipIdle => "Nothing new for " + PutAwayAfterDays;
    public static string AwayIdleNote => "Put away after " + PutAwayAfterDays + " with nothing new. It comes back when someone writes on it.";
    public static string BringBackIdleTitle =>
        "Put this thread back in your list. It stays for " + PutAwayAfterDays + ", even with nothing new";

    // Says where the file went, when that is known.
    public static string Exported(string folder) =>
        string.IsNullOrWhiteSpace(folder) ? "Exported as a PDF."
        : "Exported as a PDF to " + folder + ".";

    /// <summary>
    /// The figure is written into the sentence as it stands. It matches the 1000 that RoomFor and
    /// RoomForEach subtract from.
    /// </summary>
    public static string FullTitle => $"This thread has {1000} people, which is the most a thread can have";

    // The hold, spoken and shown the same way everywhere it appears.
    public static string HoldSpan => SpanWords(MailRules.Hold);

    public static string SpanWords(TimeSpan span)
    {
        // Whole minutes are written as minutes only when the seconds part is zero. For example,
        // 2:00 gives "2 minutes", while 1:30 falls through to "90 seconds".
        if (span >= TimeSpan.FromMinutes(1) && span.Seconds == 0)
        {
            // The cast truncates, so a span of one minute and half a second still reads "1
            // minute".
            var minutes = (int)span.TotalMinutes;
            return minutes == 1 ? "1 minute" : $"{minutes} minutes";
        }
        // Rounded rather than truncated, so 29.6 seconds reads "30 seconds".
        var seconds = (int)Math.Round(span.TotalSeconds);
        return seconds == 1 ? "1 second" : $"{seconds} seconds";
    }

    public static string HoldHead => HoldSpan + " to take it back";

    public static string Countdown(int secondsLeft) => $"Sending in {secondsLeft} s";
    /// <summary>
    /// The spoken countdown goes through SpanWords, so 60 seconds reads "1 minute" and 45 reads "45
    /// seconds". The shown Countdown always uses the short "s" form.
    /// </summary>
    public static string CountdownSaid(int secondsLeft) =>
        "Not sent yet. It is sent in " + SpanWords(TimeSpan.FromSeconds(secondsLeft)) + ".";

    public static string Opened(IReadOnlyList<MailOpenDto> opens, DateTime nowNz)
    {
        // An empty list gives NotOpenedYet instead of an empty "Opened by".
        if (opens.Count == 0) return NotOpenedYet;
        var each = opens.Select(o => o.Name + " · " + Stamp(o.At, nowNz)).ToList();
        var said = "Opened by " + each[0];
        // Only the last name gets "and by". For example, three opens read "Opened by A · …, by B ·
        // …, and by C · …", and two read "Opened by A · …, and by B · …".
        for (var i = 1; i < each.Count; i++)
            said += (i == each.Count - 1 ? ", and by " : ", by ") + each[i];
        return said;
    }

    public static string AndMore(int more) => $"and {more} more";
    public static string AndMoreOnThread(int more) => AndMore(more) + " on this thread";
    public static string AndMoreOpened(int more) => AndMore(more) + " who opened it";

    /// <summary>
    /// Listing "and 1 more" would take as much room as the name itself, so one extra person is
    /// shown in full. With few = 3, a count of 4 names all four, while a count of 5 names 3 and
    /// leaves 2 for "and 2 more".
    /// </summary>
    public static int Named(int count, int few) => count > few + 1 ? few : count;

    public static string Some(IReadOnlyList<string> names, int few)
    {
        var named = Named(names.Count, few);
        // When everyone fits, Names gives "A, B and C". When not, the named ones are joined by
        // commas and followed by "and N more", with no "and" before the last name shown.
        return named == names.Count
            ? Names(names)
            : string.Join(", ", names.Take(named)) + " " + AndMore(names.Count - named);
    }

    // The first of the people who opened it, or null when all of them are shown.
    public static string OpenedFirst(IReadOnlyList<MailOpenDto> opens, DateTime nowNz)
    {
        // This uses the same threshold as Named, so it returns null exactly when Opened would list
        // everyone. Otherwise it gives the first OpenedShown entries for the collapsed view.
        var named = Named(opens.Count, OpenedShown);
        return named == opens.Count ? null
            : "Opened by " + string.Join(", by ", opens.Take(named).Select(o => o.Name + " · " + Stamp(o.At, nowNz)));
    }

    public static string Event(MailItemDto item, DateTime nowNz)
    {
        var at = Stamp(item.At, nowNz);
        // Any kind other than "left" is treated as an add. The checks run in order: the reader
        // being added comes before the reader adding someone else, so a self-add reads as "added
        // you".
        if (item.Kind == "left") return item.PersonIsYou ? $"You left · {at}."
            : $"{item.PersonName} left · {at}.";
        if (item is { PersonIsYou: true }) return $"{item.ByName} added you · {at}. You can read this thread from the start.";
        if (item.ByIsYou) return $"You added {item.PersonName} · {at}. {item.PersonFirstName} can read this thread from the start.";
        return $"{item.ByName} added {item.PersonName} · {at}.";
    }

    /// <summary>
    /// Only the last pair is joined by "and". For example, ["A","B","C"] gives "A, B and C", and an
    /// empty list gives an empty string rather than null.
    /// </summary>
    public static string Names(IReadOnlyList<string> names) => names.Count switch
    {
        0 => "",
        1 => names[0],
        _ => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1]
    };

    private static string People(bool you, IEnumerable<string> others)
    {
        // Blank names are dropped before joining, so a missing name never leaves a dangling comma.
        var names = others.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n).ToList();
        // A lowercase "you" goes first because the result sits mid-sentence, as in "Asks you and
        // B."
        if (you) names.Insert(0, "you");
        return Names(names);
    }

    /// <summary>
    /// The apostrophe is the typographic one, to match the curly quotes used elsewhere here.
    /// </summary>
    private static string MessageOf(string writer, DateTime utc, DateTime nowNz) =>
        writer + "’s message of " + Stamp(utc, nowNz);

    // Whose message this one was written as the reply to, carried or stated.
    public static string ReplyFor(MailItemDto item)
    {
        // A message that is a reply to no ask gets null, so no line is drawn under it.
        if (item.RepliesTo.Count == 0) return null;
        var lines = new List<string>(2);
        // Replies that were written as replies come first, and carried ones second, which yields
        // at most two sentences.
        foreach (var carried in new[] { false, true })
        {
            var na = item.RepliesTo.Where(r => r.Carried == carried).ToList();
            if (na.Count == 0) continue;
            // Distinct stops one asker with several asks from being named twice. The reader's own
            // asks collapse into the single "you".
            var who = People(na.Any(r => r.AskerIsYou), na.Where(r => !r.AskerIsYou).Select(r => r.AskerName).Distinct());
            // When every asker name is blank and none is the reader, the sentence becomes "The
            // reply that was asked for."
            if (who.Length == 0) who = "that was";
            lines.Add(carried ? "Taken as the reply " + who + " asked for." : "The reply " + who + " asked for.");
        }
        return string.Join(' ', lines);
    }

    public static string AsksWho(MailItemDto item)
    {
        // A missing Asked or an empty people list means the message asked nobody, so null is
        // returned.
        if (item.Asked is not { People: { Count: > 0 } } asked) return null;
        var who = People(asked.People.Any(p => p.IsYou), asked.People.Where(p => !p.IsYou).Select(p => p.Name));
        return item.IsYours ? "You asked " + who + "." : "Asks " + who + ".";
    }

    // What stands beside an ask: who replied, who is still to reply, who
    // left, and whether the asking stopped.
    public static IReadOnlyList<string> AskStands(MailItemDto item, DateTime nowNz)
    {
        // A pending message, meaning not yet sent, shows no status lines, nor does a message that
        // asked nobody.
        if (item.Pending || item.Asked is not { People: { Count: > 0 } } asked) return Array.Empty<string>();
        var said = new List<string>();
        // Ordering by Pending puts sent replies (false) ahead of the reader's unsent one (true).
        // Each group is then sorted by the time of the reply.
        foreach (var person in asked.People.Where(p => p.State == "replied")
            .OrderBy(p => p.Pending).ThenBy(p => p.At))
            said.Add(person.Pending ? "Your reply is not sent yet."
                : (person.IsYou ? You : person.Name) + " replied" + (person.At is { } at ? " · " + Stamp(at, nowNz) : "") + ".");
        var still = asked.People.Where(p => p.State == "asked").ToList();
        // The still-to-reply line is dropped once the asking has stopped or the asker has left,
        // because nobody is asked any more.
        if (still.Count > 0 && asked.StoppedAt == null && !asked.AskerLeft)
            said.Add("Still to reply: " +
                People(still.Any(p => p.IsYou), still.Where(p => !p.IsYou).Select(p => p.Name)) + ".");
        var left = asked.People.Where(p => p.State == "left").Select(p => p.Name).ToList();
        if (left.Count > 0) said.Add(Names(left) + " left without replying.");
        if (asked.StoppedAt is { } stopped)
            said.Add((asked.StoppedByYou ? You : asked.StoppedByName ?? item.SenderName)
                + " stopped asking · " + Stamp(stopped, nowNz) + ".");
        if (asked.AskerLeft)
            said.Add(item.SenderName + " left the thread, so it no longer asks for a reply.");
        return said;
    }

    public static string ReplyName(MailItemDto item, DateTime nowNz) =>
        "Reply to " + MessageOf(item.SenderName, item.At, nowNz);

    public static string StopAskingName(MailItemDto item, DateTime nowNz) =>
        "Stop asking for a reply to your message of " + Stamp(item.At, nowNz);

    /// <summary>
    /// This is the head line for one waiting ask. It is paired with GoToItName, which speaks the
    /// same ask as a link.
    /// </summary>
    public static string HeadAsk(MailAskWaitingDto ask, DateTime nowNz) =>
        ask.AskerName + " asks you for a reply · " + Stamp(ask.At, nowNz);

    public static string GoToItName(MailAskWaitingDto ask, DateTime nowNz) =>
        "Go to it: " + MessageOf(ask.AskerName, ask.At, nowNz);

    /// <summary>
    /// Zero or a negative count gives null, so no extra line appears.
    /// </summary>
    public static string HeadMore(int more) => more switch
    {
        > 1 => $"{more} more messages ask you for a reply.",
        1 => "1 more message asks you for a reply.",
        _ => null
    };

    // What a reply box is replying to: which ask, and when it was sent.
    public static string ReplyingTo(string askerName) => "Replying to " + askerName;

    /// <summary>
    /// The ask's message is quoted, flattened and cut at StartLength, after its stamp.
    /// </summary>
    public static string ReplyingToLine(MailAskWaitingDto ask, DateTime nowNz) =>
        Stamp(ask.At, nowNz) + " · “" + Start(ask.Start, StartLength) + "”";

    // The start of a message on one line, cut at a word.
    public static string Start(string text, int length = StartLength)
    {
        // Splitting on a null separator breaks on any whitespace, and dropping empty entries
        // collapses runs. So line breaks and double spaces become single spaces, and null text
        // becomes empty.
        var flat = string.Join(' ', (text ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        if (flat.Length <= length) return flat;
        // This searches backwards from the limit for a space. For example, with a limit of 10,
        // "alpha beta gamma" cuts at the space at index 10 and gives "alpha beta…".
        var cut = flat.LastIndexOf(' ', length);
        // When no space is found after the first character, the text is cut hard at the limit so
        // that a single long word still shortens.
        return flat[..(cut > 0 ? cut : length)] + "…";
    }

    /// <summary>
    /// Like HeadMore, but it points the reader to the Reply under each message. Zero or fewer gives
    /// null.
    /// </summary>
    public static string ReplyingMore(int more) => more switch
    {
        > 1 => $"{more} more messages ask you for a reply. Use Reply under each one.",
        1 => "1 more message asks you for a reply. Use Reply under it.",
        _ => null
    };

    public static string EachOnTheirOwn(int people) =>
        people == 1 ? "1 person, on their own" : $"{people} people, each on their own";

    /// <summary>
    /// With fewer than two people there is nothing to split, so the button just says Send.
    /// </summary>
    public static string SendToEach(int people) =>
        people < 2 ? "Send" : "Send to " + EachOnTheirOwn(people);

    public static string RoomForEach(int chosen)
    {
        // This is the room left under the 1000-person cap. For example, 998 chosen gives "room for
        // 2 more people", 1000 or more gives MailRules.SeparateTooMany, and four or more left
        // gives null.
        var left = 1000 - chosen;
        return left switch
        {
            <= 0 => MailRules.SeparateTooMany,
            1 => "There is room for 1 more person.",
            <= 3 => $"There is room for {left} more people.",
            _ => null
        };
    }

    /// <summary>
    /// Shown on a copy that someone else started, to make clear that replies stay on this one copy.
    /// </summary>
    public static string CopyForYou(MailThreadSendDto send) =>
        send.StarterName + " sent this to " + EachOnTheirOwn(send.Copies)
        + ". Only the people on this thread read what you write here.";

    /// <summary>
    /// Shown on one copy to say which of the send's threads it is and who the other person is.
    /// </summary>
    public static string CopyOfSend(MailThreadSendDto send) =>
        $"One of {send.Copies} threads sent together. This one is with {send.ForName}.";

    public static string OpenCopyName(string name) => "Open the thread with " + name;
    public static string AllCopies(int copies) => $"All {copies}";
    public static string AllCopiesName(int copies) => AllCopies(copies) + " threads sent together";

    public static string SentToEach(MailSendDto send, DateTime nowNz)
    {
        var copies = EachOnTheirOwn(send.Copies);
        // Takes the first message when there is one, and null when the send has none.
        var sectional = send.Messages is [var first, ..] ? first : null;
        // Until the first message is sent, no time is given.
        if (sectional is { Pending: true }) return "To " + copies + " · not sent yet";
        // The stamp comes from the first message, or from the send's CreatedAt when it has no
        // messages.
        var at = Stamp(sectional?.At ?? send.CreatedAt, nowNz);
        return send.StarterIsYou ? "Sent to " + copies + " · " + at
            : $"{send.StarterName} sent this to {copies} · {at}";
    }

    public static string AlsoReadBy(IReadOnlyList<MailPersonDto> seenBy)
    {
        // An empty reader list gives null, so the line is left out.
        if (seenBy.Count == 0) return null;
        var names = seenBy.Where(p => !p.IsYou).Select(p => p.Name).ToList();
        // The reader comes first as "you", then the others. Some then caps the names shown at
        // NamesShown.
        if (seenBy.Any(p => p.IsYou)) names.Insert(0, "you");
        return "Also read by " + Some(names, NamesShown);
    }

    public static string ToPeople(int copies) => $"to {copies} {(copies == 1 ? "person" : "people")}";

    /// <summary>
    /// Here Asked.People is a head count, not a list as in AsksWho. One person reads as "1 person",
    /// and more read as "each of the N people".
    /// </summary>
    public static string SendAsks(MailSendMessageDto message)
    {
        if (message.Asked is not { People: > 0 } asked) return null;
        var who = asked.People == 1 ? "1 person" : $"each of the {asked.People} people";
        return message.IsYours ? "You asked " + who + " for a reply." : "Asks " + who + " for a reply.";
    }

    public static IReadOnlyList<string> SendStands(MailSendMessageDto message)
    {
        // Like AskStands, this gives nothing for an unsent message or one that asked nobody. It
        // returns an empty collection, not null.
        if (message.Pending || message.Asked is not { People: > 0 } asked) return [];
        var said = new List<string>();
        // The verb agrees with the replied count, as in "1 of 4 has replied" or "2 of 4 have
        // replied".
        said.Add($"{asked.Replied} of {asked.People} {(asked.Replied == 1 ? "has" : "have")} replied.");
        if (asked.StillToReply.Count > 0) said.Add("Still to reply: " + Some(asked.StillToReply, NamesShown) + ".");
        if (asked.Stopped > 0) said.Add((message.IsYours ? You : message.SenderName) + " stopped asking the "
            + (asked.Stopped == 1 ? "1 person" : $"{asked.Stopped} people") + " who had not replied.");
        // Whoever is not replied, still asked or stopped is counted as having left. For example,
        // People 10, Replied 4, StillToReply 3 and Stopped 2 leaves 1.
        var left = asked.People - asked.Replied - asked.StillToReply.Count - asked.Stopped;
        if (left > 0) said.Add((left == 1 ? "1 person" : $"{left} people") + " left their thread without replying.");
        return said;
    }

    public static string SendRowState(MailSendRowDto row, DateTime nowNz)
    {
        // A row with a reply time but still marked to reply, or marked as unanswered, reads "Wrote
        // back". Only a reply that answered the ask reads "Replied". With no reply time it reads
        // "Not replied".
        var state = row.RepliedAt is { } at
            ? row.StillToReply ? "Wrote back · " + Stamp(at, nowNz) + " · still to reply"
                               : row.Unanswered ? "Wrote back · " + Stamp(at, nowNz) : "Replied · " + Stamp(at, nowNz)
            : "Not replied";
        // Leaving is appended to whichever of those states applies.
        return row.Left ? state + " · left their thread" : state;
    }

    /// <summary>
    /// A blank start gives null. Otherwise the start is quoted and cut at ReplyStartLength.
    /// </summary>
    public static string ReplyStart(string start) =>
        string.IsNullOrWhiteSpace(start) ? null : "“" + Start(start, ReplyStartLength) + "”";
    /// <summary>
    /// One person is singled out as the only one still on their thread, while more read as "all N".
    /// </summary>
    public static string WriteToAll(int people) =>
        people == 1 ? "Write to the 1 person still on their thread" : $"Write to all {people}";
    /// <summary>
    /// Until there are words to send, the button reads plain Send whatever the count is.
    /// </summary>
    public static string SendToAll(int people, bool hasWords) =>
        hasWords ? people == 1 ? "Send to 1 person" : $"Send to all {people}" : "Send";

    // Where a link's address goes, said beside it.
    public static string OpensInBrowser(string host) => "Opens " + host + " in your browser";
    // The same, as spoken: appended after the address it belongs to.
    public static string OpensInBrowserSpoken(string host) => ", opens " + host + " in your browser";
    /// <summary>
    /// The host is put in brackets beside the link text it explains.
    /// </summary>
    public static string GoesTo(string host) => "(goes to " + host + ")";

    /// <summary>
    /// The count of five is written into the text directly.
    /// </summary>
    public static string LinksFull => $"This message has {5} links, which is the most a message can have.";

    // What beside the Send button says why it is off.
    public static string SendHint(string refusal, bool linksFull, bool attaching = false) =>
        attaching ? SendOffWhileAttaching
        : refusal is null or "Write the message first." ? linksFull ? LinksFull : null
        : refusal;

    // The words shown for the kind of record a link is to.
    public static string LinkKind(string kind) => (kind ?? string.Empty).Trim().ToLowerInvariant() switch
    {
        "person" => "Person",
        "plan" => "Plan",
        "form" => "Form",
        "policy" => "Policy",
        "thread" => RecordKind,
        _ => "Record"
    };

    // The way a record is copied, for a record no one can be shown.
    public static string LinkId(string kind, string recordKey) =>
        LinkKind(kind) + " #" + (recordKey ?? string.Empty).Trim();

    /// <summary>
    /// The comma is included in the result, so LinkWhat can join the detail straight onto a title.
    /// A blank detail adds nothing.
    /// </summary>
    public static string LinkDetail(string detail) =>
        string.IsNullOrWhiteSpace(detail) ? string.Empty : ", " + detail.Trim();

    public static string LinkWhat(string title, string detail) => title + LinkDetail(detail);
    public static string LinkLine(string kind, string title, string detail) =>
        LinkKind(kind) + ": " + LinkWhat(title, detail);

    // A record that is not open to the reader.
    public static string ClosedLink(string kind, string recordKey) =>
        LinkId(kind, recordKey) + ", not open to you";

    public static string AddLinkTo(string kind, string title, string detail) =>
        "Add a link to " + LinkLine(kind, title, detail);

    /// <summary>
    /// A chip shows only the kind and the title and leaves out the detail that LinkLine adds.
    /// </summary>
    public static string LinkChip(string kind, string title) => LinkKind(kind) + ": " + title;

    public static string RemoveLink(string kind, string title) =>
        "Remove the link to " + LinkChip(kind, title);

    /// <summary>
    /// These take an id already formatted, such as one built by LinkId.
    /// </summary>
    public static string AlreadyLinked(string id) => id + " is already linked.";
    public static string ThisThread(string id) => id + " is the thread you are writing on, so it cannot be linked.";
    public static string NotOpenToYou(string id) => id + " is not open to you, so it cannot be linked.";

    // The title a linked record's window is given.
    public static string LinkWindow(string title, string detail) =>
        string.IsNullOrWhiteSpace(detail) ? title ?? "" : title + " · " + detail;

    /// <summary>
    /// This cap is also how much of a file name Refused compares against the start of a refusal.
    /// </summary>
    public const int PopupSubjectTake = 100;

    // The attachment limits, said where a file is chosen.
    public static string AttachHint =>
        $"Up to {5} files, {10} MB each. Programs and scripts cannot be sent.";
    /// <summary>
    /// The paste hint is added only for the computer form of the hint.
    /// </summary>
    public static string AttachHintPc => AttachHint + " Paste a screenshot (Ctrl+V) to attach it.";

    /// <summary>
    /// Used on its own and as the tail of Attached, so both read the size the same way.
    /// </summary>
    public static string SendsWith(string size) => size + " · sends with the message";

    public static string Attaching(string name) => "Attaching " + name + "…";
    public static string Attached(string name, string size) => name + ", " + SendsWith(size);
    public static string NotAttached(string name, string reason) => name + " was not attached. " + reason;

    // A refusal that already names its file is read as it stands, rather
    // than said twice.
    public static string Refused(string name, string reason)
    {
        // The name is trimmed and capped at PopupSubjectTake characters before comparing. A long
        // name then still matches a refusal that quotes only its start.
        var take = name.Trim();
        if (take.Length > PopupSubjectTake) take = take[..PopupSubjectTake].Trim();
        // The comparison is ordinal, so case must match. An empty name never counts as already
        // named, and gets the full "was not attached" sentence.
        return take.Length > 0 && reason.StartsWith(take, StringComparison.Ordinal) ? reason : NotAttached(name, reason);
    }

    // How many pictures, PDFs and other files a message has.
    public static string FilesLabel(int pictures, int pdfs, int others)
    {
        // Only the kinds present are listed. For example, 2 pictures and 1 PDF give "Files: 2
        // pictures and 1 PDF", and all zeros give "Files: " with nothing after.
        var parts = new List<string>(3);
        if (pictures > 0) parts.Add(pictures == 1 ? "1 picture" : $"{pictures} pictures");
        if (pdfs > 0) parts.Add(pdfs == 1 ? "1 PDF" : $"{pdfs} PDFs");
        if (others > 0) parts.Add(others == 1 ? "1 other file" : $"{others} other files");
        return "Files: " + Names(parts);
    }

    public static string OpenPicture(string name) => "Open picture " + name;
    public static string OpenPdf(string name, string size) => "Open PDF " + name + ", " + size;
    public static string OpenFile(string name, string size) => "Open " + name + ", " + size;

    public const string FileWord = "FILE";

    // A file's extension in capitals, or FILE where it has none that would
    // read as one.
    public static string FileMark(string name)
    {
        // A null name is treated as empty, so no dot is found.
        var at = (name ?? string.Empty).LastIndexOf('.');
        var kind = at < 0 ? string.Empty : name[(at + 1)..].Trim();
        // Extensions from 1 to 10 characters are upper-cased. For example, "report.pdf" gives
        // "PDF". A trailing dot or a longer tail, such as "notes." or "copy.backup-version", gives
        // FileWord.
        return kind.Length is > 0 and <= 10 ? kind.ToUpperInvariant() : FileWord;
    }

    /// <summary>
    /// The numbers are taken as given and shown one-based.
    /// </summary>
    public static string FileOf(int at, int of) => $"File {at} of {of}";
    public static string FileOfSpoken(int at, int of, string name) => FileOf(at, of) + ", " + name;
    public static string SavedTo(string folder) => "Saved to " + folder + ".";
    public static string NotSaved(string clause) => "The file was not saved: " + clause;

    // Which picture of how many, and which page of how many, are said where
    // several are shown one at a time.
    public static string PictureOf(int at, int of, string name) => $"Picture {at} of {of} · {name}";
    public static string PageOf(int at, int of) => $"Page {at} of {of}";
    /// <summary>
    /// Used as alternative text for one page of a shown PDF.
    /// </summary>
    public static string PageAlt(int at, int of, string name) => PageOf(at, of) + " of " + name;

    /// <summary>
    /// Takes a day that is already local, unlike Stamp, which converts from UTC itself.
    /// </summary>
    public static string DayHead(DateTime dayNz, DateTime nowNz) =>
        dayNz.Date == nowNz.Date ? "Today"
        : dayNz.Year == nowNz.Year ? dayNz.ToString("ddd d MMM", NzCulture.Nz)
        : dayNz.ToString("ddd d MMM yyyy", NzCulture.Nz);

    /// <summary>
    /// When a day starts and new messages start at the same point, one mark says both, as in "Today
    /// · new from here". A null day gives just NewFromHere.
    /// </summary>
    public static string LineMark(DateTime? dayNz, bool newFromHere, DateTime nowNz) =>
        dayNz is { } day
            ? DayHead(day, nowNz) + (newFromHere ? " · " + NewFromHere.ToLowerInvariant() : "")
            : NewFromHere;

    // Only the time of a message, for under a day's head.
    public static string Clock(DateTime utc) => NzStamp.Clock(NzClock.ToNz(utc));

    /// <summary>
    /// Reads the hold through HoldSpan so the note matches every other place the hold is stated.
    /// </summary>
    public static string HoldNote => "Sent in " + HoldSpan + ". Until then you can take it back.";

    // What a quick reply actually puts in the box: the phrase, ended.
    public static string QuickText(string quick) => quick + ".";

    // Who a message is going to, by first name.
    public static string To(IReadOnlyList<string> firstNames) => firstNames.Count switch
    {
        0 => "",
        1 => firstNames[0],
        2 => firstNames[0] + " and " + firstNames[1],
        3 => $"{firstNames[0]}, {firstNames[1]} and {firstNames[2]}",
        _ => $"{firstNames[0]}, {firstNames[1]} and {firstNames.Count - 2} others"
    };
    /// <summary>
    /// With nobody to send to, the plain Send word is used.
    /// </summary>
    public static string SendTo(IReadOnlyList<string> firstNames) =>
        firstNames.Count == 0 ? Send : "Send to " + To(firstNames);

    /// <summary>
    /// A reply to an ask takes precedence. Otherwise the names appear only once there are words to
    /// send.
    /// </summary>
    public static string SendLabel(IReadOnlyList<string> firstNames, bool hasWords, bool asReply) =>
        asReply ? SendAsReply : hasWords ? SendTo(firstNames) : Send;

    /// <summary>
    /// Gives null when no ask is being answered. Askers with several asks are named once, and the
    /// sentence then says who will actually receive it.
    /// </summary>
    public static string SendName(IReadOnlyList<MailAskWaitingDto> replyingTo, IReadOnlyList<string> firstNames) =>
        replyingTo.Count == 0 ? null
        : SendAsReply + " to " + Names(replyingTo.Select(a => a.AskerName).Distinct().ToList())
          + ". It goes to " + To(firstNames) + ".";
    /// <summary>
    /// ReplyLabel and ReplyPlaceholder both fall back to plain wording when there are no names.
    /// </summary>
    public static string ReplyLabel(IReadOnlyList<string> firstNames) =>
        firstNames.Count == 0 ? Reply : "Reply to " + To(firstNames);
    public static string ReplyPlaceholder(IReadOnlyList<string> firstNames) =>
        firstNames.Count == 0 ? "Write a reply" : "Write a reply to " + To(firstNames);

    public static string Room(string text)
    {
        // The count is taken after MailRules.CleanBody, so it measures what will be stored rather
        // than the raw box.
        var length = MailRules.CleanBody(text).Length;
        // Nothing is shown until 9500 characters. After that, for example 9876, it reads "9,876 of
        // 10,000", with invariant grouping so the comma does not change with locale.
        return length >= 9500
            ? string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{length:N0} of {10000:N0}")
            : null;
    }

    public static string Remove(string name) => "Remove " + name;
    /// <summary>
    /// The term is trimmed before it is quoted back.
    /// </summary>
    public static string NobodyMatches(string term) => "Nobody you can write to matches “" + term.Trim() + "”.";

    public static string RoomFor(int onThread, int chosen)
    {
        // Both the people already on the thread and those newly chosen count toward the 1000 cap.
        // For example, 995 on the thread and 2 chosen gives "room for 3 more people".
        var left = 1000 - onThread - chosen;
        return left switch
        {
            <= 0 => MailRules.TooManyPeople,
            1 => "There is room for 1 more person.",
            <= 3 => $"There is room for {left} more people.",
            _ => null
        };
    }

    /// <summary>
    /// Once chosen, the label tells the reader that pressing again takes the person off.
    /// </summary>
    public static string ChooseLabel(string name, bool chosen) =>
        chosen ? "Chosen: " + name + ". Press to take off" : "Choose " + name;

    /// <summary>
    /// One name is shown in full, and more collapse to a count.
    /// </summary>
    public static string AddButton(IReadOnlyList<string> names) => names.Count switch
    {
        0 => AddPeople,
        1 => "Add " + names[0],
        _ => $"Add {names.Count} people"
    };

    // What someone adding people to a thread is told before they confirm:
    // that they will read everything, how much of it there is, and that
    // everyone else can see it happened.
    public static IReadOnlyList<string> AddMeans(
        IReadOnlyList<string> firstNames, int sentMessages, int sentFiles, DateTime? firstSentAtUtc, DateTime nowNz)
    {
        // With nobody chosen there is nothing to explain, so an empty list is returned.
        if (firstNames.Count == 0) return Array.Empty<string>();
        var who = To(firstNames);
        // One person is named again in the third sentence, and several are called "them".
        var them = firstNames.Count == 1 ? firstNames[0] : "them";
        // The first sent time is turned into a day phrase. For example, today gives "since today".
        // With no first time, the phrase is dropped.
        var since = firstSentAtUtc is { } first ? " since " + Day(first, nowNz) : "";
        var files = sentFiles switch
        {
            0 => "",
            1 => " and 1 file",
            _ => $" and {sentFiles} files"
        };
        // Nothing sent yet gets its own sentence. Otherwise, for example, 3 messages and 1 file
        // from today read "That is 3 messages and 1 file since today."
        var what = sentMessages switch
        {
            0 => "Nothing on it has been sent yet.",
            1 => "That is 1 message" + files + since + ".",
            _ => $"That is {sentMessages} messages{files}{since}."
        };
        // The three sentences always come in the same order: who will read, how much there is, and
        // that the add is seen by everyone.
        return new[]
        {
            who + " will read everything on this thread.",
            what,
            $"Everyone on the thread will see that you added {them}, and when. To tell {them} only part of it, start a new thread with {them}."
        };
    }

    // What a person is, beside their name: their position, with Client
    // added for someone who is a client.
    public static string KindOf(string position, bool isClient)
    {
        // A blank position becomes null, so a staff member with no position gets null.
        var p = string.IsNullOrWhiteSpace(position) ? null : position.Trim();
        if (!isClient) return p;
        // A client whose position is blank, or is already "Client" in any case, is shown just as
        // ClientMark, so the word is never doubled.
        return p is not null && !p.Equals(ClientMark, StringComparison.OrdinalIgnoreCase) ? p + " · Client"
            : ClientMark;
    }

    // The same read aloud, with a comma in place of the dot.
    public static string KindSaid(string position, bool isClient) =>
        KindOf(position, isClient)?.Replace(" · ", ", ");

    public static string ClientReadsAll(string name) => name + " is a client, and reads everything on this thread.";
    public static string OnlyOpenersAdded(string name) => "Only staff who can open " + name + "'s record can be added.";

    public static string StartButtonLabel => MailWords.Centre + ", start a thread from here";

    // What the compose box says once a message is sent.
    public static string Started(bool each, bool sent) =>
        !each && !sent ? "Thread started. It is sent in " + HoldSpan + ". Until then you can take it back."
        : each && !sent ? "Threads started, one for each person. The message is sent in " + HoldSpan + ". Until then you can take it back."
        : !each ? "Thread started. Its message has been sent."
        : "Threads started, one for each person. The message has been sent.";

    public static string OpenInCentre => "Open it in " + MailWords.Centre;

    // The title a linked record is given where it opens. A plan shows its
    // kind in place of the detail.
    public static string LinkWindowOf(string kind, string title, string detail) =>
        (kind ?? string.Empty).Trim().ToLowerInvariant() == "plan" ? LinkWindow(title, LinkKind(kind))
        : LinkWindow(title, detail);

    // What the pop-up that tells a person a thread is waiting says.
    public static string PopupTitle(int threads) =>
        threads <= 1 ? "A new message in Skywire" : "New messages in Skywire";
    public static string PopupFoot(int threads) =>
        threads <= 1 ? "Dismiss puts this away. The message stays in Skywire."
                     : "Dismiss puts these away. The messages stay in Skywire.";
    /// <summary>
    /// The subject is trimmed before it is shown.
    /// </summary>
    public static string PopupSubject(string subject) => "Subject: " + subject.Trim();
    public static string PopupMore(int more) => $"And {more} more, in {MailWords.Centre}";

    // The spoken version of the pop-up, with the newest line and how many
    // more there are.
    public static string PopupSaid(int threads, string newestLine)
    {
        // Trailing full stops are stripped so the sentence can add its own ending without doubling
        // them.
        var line = newestLine.Trim().TrimEnd('.');
        var more = threads - 1;
        var andMore = more > 0 ? $", and {more} more" : "";
        // For example, 3 threads with the line "A wrote." give the plural title, then "A wrote,
        // and 2 more." A blank line gives just the title.
        return line.Length == 0 ? PopupTitle(threads) + "." : $"{PopupTitle(threads)}. {line}{andMore}.";
    }

    // The pop-up's place over a page, falling back to the default place.
    public static string PopupPlaceKey(string stored) => EvtaRel.UI.Components.PopUpPlaces.Key(stored, PopupPlaceDefault);
    public static string PopupPlaceName(string key) => EvtaRel.UI.Components.PopUpPlaces.Name(key, PopupPlaceDefault);
    /// <summary>
    /// Says that the chosen place applies now but was not stored, so it reverts at the next
    /// sign-in.
    /// </summary>
    public static string PopupPlaceNotSaved(string place) =>
        place + " is in use here, but could not be saved. It will be back to what it was when you next sign in.";

    public static string ReplyButtonLabel => MailWords.Centre + ", reply or start a thread from here";

    // How many threads ask for a reply and how many have something new.
    public static string HeadLine(int asks, int unread)
    {
        // Zero asks give null here, just as UnreadTitle gives null for zero unread, so each half
        // can drop out.
        var head = asks > 0 ? asks == 1 ? "1 thread asks you for a reply"
                            : $"{asks} threads ask you for a reply" : null;
        var unreadTitle = UnreadTitle(unread);
        // With neither half present it reads "Nothing new". With one, that half stands alone. With
        // both, they are joined by a middle dot, as in "2 threads ask you for a reply · 3 with
        // something new".
        return (head, unreadTitle) switch
        {
            (null, null) => "Nothing new",
            (var h, null) => h,
            (null, var u) => u,
            var (h, u) => h + " · " + u
        };
    }

    /// <summary>
    /// Zero or a negative count reads as nothing waiting.
    /// </summary>
    public static string WaitingLine(int waiting) => waiting switch
    {
        > 0 => waiting == 1 ? "1 thread waiting on you" : $"{waiting} threads waiting on you",
        _ => "Nothing waiting on you"
    };

    /// <summary>
    /// Exactly one takes the singular, and every other value takes the plural. MoreUnread splits
    /// the same way.
    /// </summary>
    public static string MoreAsks(int more) =>
        more == 1
        ? "1 more thread asks you for a reply. You can see it in " + MailWords.Centre + "."
        : $"{more} more threads ask you for a reply. You can see them all in {MailWords.Centre}.";

    public static string MoreUnread(int more) =>
        more == 1
        ? "1 more thread has something new. You can see it in " + MailWords.Centre + "."
        : $"{more} more threads have something new. You can see them all in {MailWords.Centre}.";

    // The address of the threads sent together.
    public static string SendRoute(int sendId) => MailWords.Route + "?send=" + sendId.ToString(System.Globalization.CultureInfo.InvariantCulture);

    public static string TeamUnder(string under) => "Under " + under;

    public static string PeopleCount(int people) => people == 1 ? "1 person" : $"{people} people";

    public static string GroupChip(string name, int people) => $"{name} · {people}";
    public static string GroupShowWho(string name, bool open) => open ? "Hide who is in " + name : "Show who is in " + name;
    public static string GroupWho(string name) => "Who is in " + name;

    public static string LeaveOutName(string name) => "Leave out " + name;
    public static string PutBackName(string name) => "Put " + name + " back";

    /// <summary>
    /// The people value is the count left after leaving some out. For example, 2 left out of 10
    /// reads "You left 2 out, so it goes to 8 of them". Zero gives null.
    /// </summary>
    public static string GroupLeftOut(int leftOut, int people) => leftOut switch
    {
        0 => null,
        1 => $"You left 1 out, so it goes to {people} of them.",
        _ => $"You left {leftOut} out, so it goes to {people} of them.",
    };

    public static string SaveAsGroup(int people) => $"Save these {people} as a group";
    public static string OwnGroupSaved(string name) => "Saved " + name + ". It is under My groups in Add a group or team, and only you see it.";
    public static string OwnGroupRemoved(string name) => "Removed " + name + " from My groups. The people it added are still in To.";
    public static string RemoveOwnGroup(string name) => "Remove " + name + " from My groups";

    /// <summary>
    /// This is the confirmation body. It states that removal touches only the saved group and not
    /// who is already in To.
    /// </summary>
    public static string RemoveOwnGroupBody(string name) =>
        name + " goes from My groups, here and in Communications. Nobody it named is told, and anyone already in To stays.";

    /// <summary>
    /// The threshold of 30 is written into the text directly.
    /// </summary>
    public static string RepliesBySizeHint =>
        $"Over {30} people, so replies come back to you only. Each person gets their own thread with you. Choose Everyone on the thread if they should all read each other's replies.";
    /// <summary>
    /// The first sentence is always present. The others are added only for non-zero counts. For
    /// example, 5 added, 1 already and 2 with no room give three sentences, with the last citing
    /// the 1000-person cap.
    /// </summary>
    public static string GroupAdded(string name, int added, int already, int leftOut, int noRoom)
    {
        string N(int n) => n == 1 ? "1 person" : $"{n} people";
        var said = new List<string>
        {
            added == 0 ? "Nobody was added from " + name + "." : $"Added {N(added)} from {name}."
        };
        if (already > 0) said.Add(N(already) + " " + (already == 1 ? "was" : "were") + " already in To.");
        if (leftOut > 0) said.Add(N(leftOut) + " you cannot write to " + (leftOut == 1 ? "was" : "were") + " left out.");
        if (noRoom > 0) said.Add($"{N(noRoom)} did not fit: a message goes to {1000} people at most.");
        return string.Join(" ", said);
    }

    // The heading above the people a plan suggests.
    public static string SuggestedFrom(string clientName, bool yours) => yours ? SuggestedFromYours
        : string.IsNullOrWhiteSpace(clientName) ? SuggestedFromThePlan : "Suggested from " + clientName.Trim() + "'s plan";

    // The reasons a person appears on a plan, said as words.
    public static string SuggestedWhy(MailPlanPersonDto person)
    {
        // Reasons are joined by commas, and only the first letter is capitalised. A person with no
        // reasons gives an empty string, not null.
        var why = string.Join(", ", Reasons(person));
        return why.Length == 0 ? why : char.ToUpperInvariant(why[0]) + why[1..];
    }

    /// <summary>
    /// The spoken choose label carries the reasons after the name. It falls back to the bare name
    /// when there are none.
    /// </summary>
    public static string ChooseSuggested(MailPlanPersonDto person, bool chosen) =>
        ChooseLabel(Reasons(person) is { Count: > 0 } why
            ? person.Person.Name + ", " + string.Join(", ", why) : person.Person.Name, chosen);

    /// <summary>
    /// The order is fixed: team leader, then assessment, then journal, so both the heading text and
    /// the spoken label list reasons the same way.
    /// </summary>
    private static List<string> Reasons(MailPlanPersonDto person)
    {
        var why = new List<string>();
        if (person.TeamLeader) why.Add(WhyTeamLeader);
        // An open assessment reads as in progress, and a closed one as done.
        if (person.Assessed) why.Add(person.AssessmentOpen ? WhyAssessing : WhyAssessed);
        // A zero or negative gap means today, 1 means yesterday, and under 7 means the past week.
        // Every other value reads as the past four weeks.
        if (person.JournalDaysAgo is { } days) why.Add(days switch
        {
            <= 0 => WhyJournalToday,
            1 => WhyJournalYesterday,
            < 7 => WhyJournalThisWeek,
            _ => WhyJournalFourWeeks
        });
        return why;
    }

    /// <summary>
    /// Built once when the class is first initialised, so the hold wording inside it reflects
    /// MailRules.Hold at that moment.
    /// </summary>
    public static readonly IReadOnlyList<(string Title, string Text)> About = new[]
    {
        ("One subject a thread", "Skywire is how staff write to each other about work. Each thread is about one subject."),
        ("Who reads it", "The people on the thread, and anyone added later, who reads it from the start."),
        ("Who you can write to", "The staff you can see, and everyone in your branch, where your organisation has set up branches. Senior managers above a branch are in it too."),
        ("To each person on their own", "A new thread to two or more people can go to each of them on their own: choose Me only under Replies go to. Each person gets their own thread with you. Their reply is read by you and by anyone you put under Also read by, and by nobody else it went to."),
        (MailWords.HoldHead, $"A message waits {MailWords.HoldSpan} before it is sent. In that time you can take it back or send it now. Taking it back takes back its links and files too. Once it is sent, it cannot be changed or deleted."),
        ("Links", "A web address that starts with http or https opens in your browser. Raldalio never opens the page itself, and where an address could pass for another, it shows the site it really goes to. A link to a person, plan, form, policy or thread shows what it is only to people who can open it."),
        ("Files", "Up to 5 on a message, 10 MB each. A picture has its location and camera details taken out. Any other file is sent as it is. Programs and scripts cannot be sent. A copy you save or print is outside Raldalio, and is yours to look after."),
        ("Asking for a reply", "Ask for a reply asks the people you choose, and only them. Each replies for themselves, with a message sent as their reply. Anyone added later is not asked."),
        ("What others see", "The sender sees when you open their message. Everyone on a thread sees who was asked for a reply and who has replied, and who added a person, and when."),
        ("A work record", "Write as if the person you are writing about will read it."),
        ("Not for anything urgent", "Call your manager or the office."),
    };

    // What the marks on the line that runs down a thread mean.
    public static readonly IReadOnlyList<(string Sign, string Name, string Text)> Marks = new[]
    {
        ("day", "A ring with a date", "A new day starts here. Each message under it shows only its time."),
        ("person", "A small circle on the line", "That person was added here, or left here. The words beside it say which."),
        ("tie", "A bracket joining two circles", "A message asked for a reply, and an arm joins it to each message sent as a reply to it. Where three brackets would cross, the newest is not drawn. The words under every reply say who asked for it."),
        ("open", "A short hook that stops", "A message asked for a reply and nobody has replied to it with a message yet. The words under it say who is still to reply."),
        ("new", "The line changes colour at a filled dot", "Everything below it is new to you since you last opened the thread."),
        ("pending", "A dotted line, ring and box", "Your own message is pending: written, but not sent yet. Until its time you can take it back or send it now.")
    };

    /// <summary>
    /// These phrases have no stop, and QuickText adds it when one is used.
    /// </summary>
    public static readonly IReadOnlyList<string> Quick = new[] { "Thanks, got it", "Will do", "I will call you" };

    // What a client is told about Skywire.
    public static readonly IReadOnlyList<(string Title, string Text)> ClientAbout = new[]
    {
        ("Your manager", "Skywire is how you write to your manager, the leader of a team you are in. Each thread is about one subject."),
        ("Who reads it", "Your manager, and any staff added to the thread, who read it from the start. You see who was added, and when."),
        (MailWords.HoldHead, $"A message waits {MailWords.HoldSpan} before it is sent. In that time you can take it back or send it now. Once it is sent, it cannot be changed or deleted."),
        ("Files", "Up to 5 on a message, 10 MB each. A picture has its location and camera details taken out. Programs and scripts cannot be sent."),
        ("Asking for a reply", "Ask for a reply asks the people you choose. The sender sees when you open their message."),
        ("Not for anything urgent", "Call your manager or the office.")
    };
}
