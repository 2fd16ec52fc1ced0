using System.Collections.Generic;
using Raldalio.Application.DTOs.Mail;

namespace EvtaRel.UI.Mail;

/// <summary>
/// What the writing drawer can do, apart from the text and files themselves.
/// </summary>
public static class MailWriting
{
    /// <summary>The label of the ribbon group that opens the styling bar, also over SMS.</summary>
    public const string FormatLabel = "Formatting";

    /// <summary>Names the group: formatting is on the body, and an SMS ignores it.</summary>
    public const string FormatTitle = "Formatting: bold, italic, a heading and lists";

    /// <summary>What expands the small SMS box into the full writing area.</summary>
    public const string WriteOutLabel = "Write it out";

    /// <summary>The title of the button named by <see cref="WriteOutLabel"/>.</summary>
    public const string WriteOutTitle = "Write it out: a large box with every tool";

    /// <summary>The label of the Raldalio button.</summary>
    public const string RaldalioLabel = "Raldalio";

    /// <summary>Drafts the message, or adjusts the one being written.</summary>
    public const string RaldalioTitle = "Raldalio drafts the message, or adjusts the one you have written";

    /// <summary>The line drawn over a reply to a message sent on Skywire.</summary>
    public const string ReplyKicker = "Skywire · Reply";

    /// <summary>Goes back to the small writing box from the full-width one.</summary>
    public const string BackToSmall = "Back to the small box";

    /// <summary>Nobody has ticked a recipient: the message goes to the whole thread.</summary>
    public const string EveryoneOnThread = "Everyone on the thread";

    /// <summary>Each ticked person gets their own thread.</summary>
    public const string EachOnTheirOwn = "Each person, on their own thread,";

    /// <summary>What Raldalio is asked to write, over email.</summary>
    public const string AssistDraftAsk = "What is the message for?";

    /// <summary>What Raldalio is asked to do to the one already in the box.</summary>
    public const string AssistAdjustAsk = "What should change?";

    /// <summary>The <c>Draft</c> panel's hint, for a message nobody has started.</summary>
    public const string AssistDraftHint = "A few words will do: what it is about, the dates, times and names, and what the reader should do.";

    /// <summary>The <c>Adjust</c> panel's hint, for one that already says something.</summary>
    public const string AssistAdjustHint = "For example: shorter, warmer, more formal, as a list, add that the office is closed on the 25th.";

    /// <summary>Drawn over an Adjust ask with nothing in the box: there is nothing to adjust.</summary>
    public const string AssistNoMessage = "There is no message to adjust yet. Draft it, or write it first.";

    /// <summary>Under a draft Raldalio has written: nothing has been sent yet.</summary>
    public const string AssistUseLine = "Use it puts this in the box, to change as you like before you send.";

    /// <summary>Says what is sent to Raldalio, and that the thread is not.</summary>
    public const string AssistWhatIsSent = "Only what is in the box and what you ask here are sent to Raldalio, never the thread.";

    /// <summary>Shown while the version Raldalio wrote is being changed.</summary>
    public const string AssistChangingVersion = "Changing the version Raldalio wrote.";

    /// <summary>The busy line, named for a first draft or for a rewrite.</summary>
    public static string AssistBusy(MailAssistMode mode) =>
        mode == MailAssistMode.Draft ? "Raldalio is writing the message…" : "Raldalio is rewriting the message…";

    /// <summary>The button that fetches a version, named for the step: a first draft is one
    /// button, and so is a rewrite of what is already there.</summary>
    public static string AssistAskButton(MailAssistMode mode, bool busy) =>
        busy ? "Writing…" : (mode == MailAssistMode.Draft ? "Draft it" : "Suggest a version");

    /// <summary>The common asks, one tap apart.</summary>
    public static readonly IReadOnlyList<string> AdjustShortcuts = new[]
        { "Shorter", "Warmer", "More formal", "As a list", "Clearer" };

    /// <summary>Whether the formatting tools are open, carried from message to message.</summary>
    public static bool ToolsOpen { get; set; }

    /// <summary>The line under the box: who the reply runs to, and that a file or a picture
    /// handed to it travels as well.</summary>
    public static string WriterLine(string who) =>
        who + " reads it just as it looks here. A file or picture dropped or pasted here goes with it, as in the small box.";
}
