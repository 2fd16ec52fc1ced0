using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Raldalio.Core;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// The words, and the decisions behind them, for changes kept on this computer that were refused
/// or have grown old — kept apart from the screen that shows them, so the wording is decided, and
/// proved, without drawing a row.
/// </summary>
public static class HeldWorkEndRules
{
    public const string NeedsYouTitle = "Needs you";

    /// <summary>
    /// What the people who must hear this are shown, once, rather than next to every row.
    /// </summary>
    public const string NeedsYouIntro = "Raldalio did not take these. They are not sent again by themselves.";

    /// <summary>
    /// Said for a change set aside after repeated attempts with no answer, or with a server fault:
    /// the first copy may have got through, so it should be checked before being sent again.
    /// </summary>
    public const string MayAlreadyBeSaved = "Raldalio may already have saved this. Check before you send it again.";

    public const string NoLongerReadable = "Deleted, or no longer readable to you";

    /// <summary>
    /// What is said when the server's own words say nothing. A blank is not a verdict.
    /// </summary>
    public const string NoWords = "Raldalio did not say why.";

    /// <summary>
    /// What the change was about, used in place of its recorded name when the recorded word is empty.
    /// </summary>
    public const string YouTyped = "What you typed";

    public const string TypedNotRead = "What you typed cannot be shown just now.";

    /// <summary>
    /// The row's button for throwing a change away from this computer.
    /// </summary>
    public const string Discard = "Discard";

    public const string DiscardAsk =
        "Discard this? What you typed will be gone from this computer and cannot be brought back.";

    public const string Cancel = "Cancel";

    /// <summary>
    /// The question asked when what was typed is still kept with its form, so discarding the change
    /// does not remove it from this computer.
    /// </summary>
    public const string DiscardAskKeptInForm =
        "Discard this? It will not be sent. What you typed is still kept with its form on this computer, " +
        "and stays in this list until you add it again or throw it away there.";

    /// <summary>
    /// Said when the change is already on its way and so cannot be thrown away.
    /// </summary>
    public const string BeingSent = "It is being sent, so it cannot be thrown away now.";

    public const string NotNow = "It could not be thrown away just now. Try again.";

    /// <summary>The line that shows the server's own reference for a change.</summary>
    public static string ReferenceLine(string reference) => "Reference " + reference;

    /// <param name="ended">Whether the change is past the point where it will be sent.</param>
    /// <param name="canSend">Whether this computer can send the change now.</param>
    /// <param name="discard">Whether throwing the change away is offered.</param>
    public static string OldLineFor(bool ended, bool canSend, bool discard) => ended
        ? (discard ? EndedLine : EndedLineKeepOnly)
        : (canSend
            ? (discard ? OldLine : OldLineKeepOnly)
            : (discard ? OldLineNoSend : OldLineNoSendKeepOnly));

    /// <summary>
    /// These 30-day and 90-day sentences must be chosen through OldLineFor, so that the words match
    /// the buttons actually shown.
    /// </summary>
    public const string OldLine = "Kept for more than 30 days. Send it now, keep it, or throw it away.";

    /// <summary>
    /// The same sentence when throwing it away is not offered. It does not offer a button that is
    /// not there.
    /// </summary>
    public const string OldLineKeepOnly = "Kept for more than 30 days. Send it now, or keep it.";

    public const string OldLineNoSend = "Kept for more than 30 days. Keep it, or throw it away.";

    public const string OldLineNoSendKeepOnly = "Kept for more than 30 days. It will be sent once this computer can send it.";

    public const string EndedLine = "Kept for more than 90 days, so it will not be sent. Keep it, or throw it away.";

    public const string EndedLineKeepOnly = "Kept for more than 90 days, so it will not be sent.";

    public const string SendNow = "Send now";

    public const string Keep = "Keep";

    public const string ThrowAway = "Throw away";

    /// <summary>
    /// This goes with ThrowAway on old rows, as DiscardAsk goes with Discard on needs-you rows.
    /// </summary>
    public const string ThrowAwayAsk =
        "Throw this away? What you typed will be gone from this computer and cannot be brought back.";

    /// <summary>
    /// This is used when what was typed stays with its form, so throwing the change away leaves it
    /// in the list.
    /// </summary>
    public const string ThrowAwayAskKeptInForm =
        "Throw this away? It will not be sent. What you typed is still kept with its form on this computer, " +
        "and stays in this list until you add it again or throw it away there.";

    /// <summary>
    /// Changes set aside as not to be tried again. They are kept, not deleted.
    /// </summary>
    public const string SetAsideTitle = "Set aside";

    public const string SetAsideIntro =
        "These could not be opened on this computer, so they cannot be sent. They are kept, not deleted.";

    /// <summary>The kind column's own label, for these — and where the overdue notice names the same thing.</summary>
    public const string SetAsideKind = "Change";

    public const string NotNowLabel = "Not now";

    /// <summary>
    /// How many changes were set aside, for the waiting summary.
    /// </summary>
    public static string SetAsideLine(int setAside) => $"{setAside} set aside";

    /// <summary>
    /// When a change was set aside, said the same way as when a change was kept.
    /// </summary>
    public static string SetAsideWhen(DateTime setAsideAtUtc, DateTime nowUtc) =>
        $"Set aside {HeldWorkRules.KeptAt(setAsideAtUtc, nowUtc)}";

    /// <summary>
    /// The overdue notice's sentence. Where changes are more than 60 days old it says so, and, when
    /// the day they will be thrown away is known, names that day and, if sending is possible, asks
    /// for them to be sent. Otherwise it counts the changes that need attention, or says nothing.
    /// </summary>
    public static string? NoticeSentence(int due, DateTime? firstEraseUtc, bool erase, int needsYou, DateTime nowUtc, bool canSend = true)
    {
        // Overdue changes outrank the needs-you count. When both exist, only the overdue sentence
        // is shown.
        if (due > 0)
        {
            bool one = due == 1;
            string sentence = one ? "1 change kept on this computer is" : $"{due} changes kept on this computer are";

            // Without a known day on which they will be thrown away, no day is named.
            if (!(erase && firstEraseUtc is { } first))
            {
                // Both the erase flag and a known first day are needed to name a day. If either is
                // missing, no day is promised.
                return $"{sentence} more than 60 days old and {(one ? "has" : "have")} not been sent.";
            }

            var sentenceFull = $"{sentence} more than 60 days old. {(one ? "It" : "They")} will be thrown away {OnDay(first, nowUtc)}";

            // Sending is only asked for where it can still happen.
            return canSend ? sentenceFull + " unless you send " + (one ? "it" : "them") + "." : (sentenceFull + ".");
        }

        // A needs-you count of zero or less gives null, so the notice can be hidden rather than
        // shown empty.
        return needsYou > 0
            ? needsYou == 1
                ? "1 change kept on this computer needs you. Raldalio did not take it."
                : $"{needsYou} changes kept on this computer need you. Raldalio did not take them."
            : null;
    }

    /// <summary>
    /// The day something falls, in New Zealand time: "today" where that day has come, and a short
    /// date where it has not.
    /// </summary>
    public static string OnDay(DateTime endUtc, DateTime nowUtc)
    {
        // Both times are turned into New Zealand calendar days before being compared. For example,
        // 23:00 UTC on 1 March is already 2 March there.
        DateTime end = NzClock.ToNz(endUtc).Date, now = NzClock.ToNz(nowUtc).Date;
        // A day that has already passed also reads "today". The date is never shown in the past.
        return end <= now ? "today" : $"on {end.ToString("d MMM", NzCulture.Nz)}";
    }

    /// <summary>
    /// A set-aside change the server refused as forbidden or not found: the record it was made to
    /// is deleted, or no longer readable to the user.
    /// </summary>
    public static bool OnlyTyped(HeldItemView item) =>
        item.State == HeldItemState.SetAside && item.LastServerSaid?.Status is 403 or 404;

    /// <summary>
    /// A change set aside after at least three attempts that got no answer or a server fault. The
    /// first copy may already have been saved.
    /// </summary>
    public static bool ThirdFault(HeldItemView item) =>
        item.State == HeldItemState.SetAside && item.Attempts >= 3 &&
        item.LastServerSaid?.Status is null or >= 500;

    public static string Says(HeldItemView item)
    {
        // Forbidden or not found is checked first. So a set-aside change with status 403 after
        // three attempts still reads as no longer readable, never as maybe already saved.
        if (OnlyTyped(item))
        {
            return NoLongerReadable;
        }

        // This only applies when the last status was missing or 500 and above. A 4xx refusal after
        // many attempts falls through to the server's own words.
        if (ThirdFault(item))
        {
            return MayAlreadyBeSaved;
        }

        string said = item.LastServerSaid?.Message;
        // A blank or whitespace message counts as saying nothing. The trim stops stray spaces from
        // the server showing in the row.
        return string.IsNullOrWhiteSpace(said) ? NoWords : said.Trim();
    }

    /// <summary>
    /// The boundary counts as old. At exactly OldAtUtc the change is already old.
    /// </summary>
    public static bool IsOld(HeldItemView item, DateTime nowUtc) => nowUtc >= item.OldAtUtc;

    /// <summary>
    /// The boundary counts as ended. At exactly EndsAtUtc the send button is no longer offered.
    /// </summary>
    public static bool HasEnded(HeldItemView item, DateTime nowUtc) => nowUtc >= item.EndsAtUtc;

    /// <summary>
    /// The send button is shown only where the change can send itself and has not yet ended.
    /// </summary>
    public static bool CanStillSend(HeldItemView item, DateTime nowUtc) =>
        HeldItemStates.CanSendItself(item.State) && !HasEnded(item, nowUtc);

    /// <summary>
    /// The set-aside rows that need a pair of eyes, oldest first, then by key.
    /// </summary>
    /// <param name="lines">
    /// Optional — where none are passed the rows carry no copy to show.
    /// </param>
    public static IReadOnlyList<NeedsYouRow> NeedsYouRows(
        IEnumerable<HeldItemView> items,
        DateTime nowUtc,
        IEnumerable<HeldItemLines> lines = null)
    {
        // Missing lines are treated as no lines.
        var byItem = new Dictionary<Guid, HeldItemLines>();
        foreach (var line in lines ?? [])
        {
            // TryAdd keeps the first lines given for an item. A later duplicate for the same item
            // is ignored rather than throwing.
            byItem.TryAdd(line.ItemId, line);
        }

        var rows = new List<NeedsYouRow>();
        // Only set-aside changes appear here. Old or waiting changes are left to the overdue
        // lines.
        foreach (var item in items.Where(i => i.State == HeldItemState.SetAside))
        {
            byItem.TryGetValue(item.ItemId, out HeldItemLines line);
            // This is worked out once and used three times. It blanks the name, it withholds the
            // reference, and it is passed to the row.
            bool typedOnly = OnlyTyped(item);
            // A change refused as forbidden or not found shows no name of whose it was. Otherwise
            // the lines' own name is used first, and the item's summary is the fallback.
            string whose = typedOnly ? null : line?.Whose ?? item.Summary;
            string kind = HeldWorkRules.KindWord(item);
            rows.Add(new NeedsYouRow(
                $"needs:{item.ItemId:N}",
                item.ItemId,
                item.WrittenAtUtc,
                whose is { Length: > 0 } ? $"{kind} · {whose}" : kind,
                "Kept " + HeldWorkRules.KeptAt(item.WrittenAtUtc, nowUtc),
                Says(item),
                // The server's own reference for the change, when what it said carried one.
                typedOnly || string.IsNullOrWhiteSpace(item.LastServerSaid?.Reference)
                    ? null
                    : item.LastServerSaid.Reference.Trim(),
                HeldWorkRules.FirstLine(line?.FirstLine),
                typedOnly));
        }

        // Sorting by key after the kept time makes the order fixed when two changes were kept at
        // the same moment. Ordinal comparison keeps that order the same whatever the culture.
        return [.. rows.OrderBy(r => r.KeptAtUtc).ThenBy(r => r.Key, StringComparer.Ordinal)];
    }
}
