namespace Raldalio.Core.Meetings;

/// <summary>A place worth trying: what the screen is called, and the whole of what to do
/// there, so the tile says all of it and the host never has to.</summary>
public sealed record MeetingTryScreen(string Key, string Label, string Hint);

/// <summary>The places a meeting offers the participants to try, in the order to try them.</summary>
public static class MeetingTryScreens
{
    /// <summary>All of the places, in the order a walkthrough visits them.</summary>
    public static readonly IReadOnlyList<MeetingTryScreen> All =
    [
        new("add-journal", "Add a journal entry", "On Home, tap + Add Journal, pick a client and the goal the entry is about, then choose the type."),
        new("writing-guide", "The writing guide", "Read Journal or note, the four types and the examples."),
        new("notes",         "Notes you have written", "Open one of your notes and see how it reads."),
        new("fortnight",     "Your fortnight",   "Find today and open a shift."),
        new("shift",         "Today's shift",    "Look at the shift screen: the client, the time, Check in."),
        new("help",          "Help",             "Find the guide for a screen you use, and try Ask Raldalio."),
        new("feedback",      "Send feedback",    "Send one idea or one thing that is wrong."),
    ];

    /// <summary>Finds the place worth trying by its <see cref="MeetingTryScreen.Key"/>; null if there is no such one.</summary>
    public static MeetingTryScreen? Find(string? key) =>
        string.IsNullOrWhiteSpace(key) ? null
        : All.FirstOrDefault(t => string.Equals(t.Key, key.Trim(), StringComparison.OrdinalIgnoreCase));
}
