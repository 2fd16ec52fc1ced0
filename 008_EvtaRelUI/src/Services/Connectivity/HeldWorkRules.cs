using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Raldalio.Core;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// The words, and the counts behind them, for work kept on this computer while Raldalio is not
/// answering: the connection line's band and the list of what waits to be sent.
/// </summary>
public static class HeldWorkRules
{
    /// <summary>How long the connection is out before the band says that work is being kept.</summary>
    public static readonly TimeSpan BandAfter = TimeSpan.FromMinutes(3);

    /// <summary>The first line of what was typed, trimmed; nothing when nothing was typed.</summary>
    public static string? FirstLine(string? text)
    {
        var first = text?.Split('\n', 2)[0].Trim();
        return string.IsNullOrEmpty(first) ? null : first;
    }

    /// <summary>When something was kept: "at 10:42am", "yesterday at 10:42am" or "on 3 Mar".</summary>
    public static string KeptAt(DateTime keptAtUtc, DateTime nowUtc)
    {
        var at = NzClock.ToNz(keptAtUtc);
        var today = NzClock.ToNz(nowUtc).Date;
        if (at.Date == today) return "at " + NzStamp.Clock(at);
        if (at.Date == today.AddDays(-1)) return "yesterday at " + NzStamp.Clock(at);
        return "on " + at.ToString("d MMM", NzCulture.Nz);
    }

    /// <summary>What kind of change a held item is, as a word: the item's own kind, capitalised.</summary>
    public static string KindWord(HeldItemView item)
    {
        var kind = string.IsNullOrWhiteSpace(item.Kind) ? item.Family : item.Kind;
        return string.IsNullOrWhiteSpace(kind) ? "Change" : char.ToUpperInvariant(kind[0]) + kind[1..];
    }

    /// <summary>
    /// What waits, and what of it sends itself: entries on the ledger that send themselves, and
    /// held items the sender can send by itself that no entry already stands for.
    /// </summary>
    public static (int Waiting, int Meant) SavingItself(IReadOnlyList<HeldWorkEntry> entries, IReadOnlyList<HeldItemView> items)
    {
        var onLedger = entries.Where(e => e.OutboxItem is not null).Select(e => e.OutboxItem!.Value).ToHashSet();
        var loose = items.Where(i => HeldItemStates.IsToSend(i.State) && !onLedger.Contains(i.ItemId)).ToList();
        var waiting = entries.Count(e => e.SendsItself) + loose.Count(i => HeldItemStates.CanSendItself(i.State));
        return (waiting, entries.Count + loose.Count);
    }

    /// <summary>How many kept changes send themselves when Raldalio answers.</summary>
    public static int SavingItselfCount(IReadOnlyList<HeldWorkEntry> entries, IReadOnlyList<HeldItemView> items)
        => SavingItself(entries, items).Waiting;

    /// <summary>The band shows once the connection has been out for <see cref="BandAfter"/> and something is kept.</summary>
    public static bool BandShows(ConnectionStatus status, DateTimeOffset since, DateTimeOffset now, int saving)
        => status == ConnectionStatus.NotConnected && saving > 0 && now - since >= BandAfter;

    /// <summary>The band's sentence.</summary>
    public static string BandSentence(int waiting, int meant)
    {
        var what = meant == 1 ? "1 change is" : $"{meant} changes are";
        return waiting >= meant
            ? $"{what} kept on this computer and sent when Raldalio answers."
            : $"{what} kept on this computer; {waiting} of them are sent when Raldalio answers.";
    }

    /// <summary>
    /// The list of what waits: each ledger entry, then each held item to send that no entry stands
    /// for, oldest first. Items thrown away are left out.
    /// </summary>
    public static IReadOnlyList<WaitingRow> Rows(IReadOnlyList<HeldWorkEntry> entries, IReadOnlyList<HeldItemView> items,
        DateTime nowUtc, IReadOnlyList<HeldItemLines> lines, IReadOnlyCollection<Guid> thrownAway)
    {
        var byItem = items.ToDictionary(i => i.ItemId);
        var rows = new List<WaitingRow>();
        foreach (var entry in entries)
        {
            if (entry.OutboxItem is { } id && thrownAway.Contains(id)) continue;
            var item = entry.OutboxItem is { } held ? byItem.GetValueOrDefault(held) : null;
            rows.Add(new WaitingRow(entry.Id, entry.KeptAtUtc,
                string.IsNullOrEmpty(entry.Whose) ? entry.What : $"{entry.What} · {entry.Whose}",
                "Kept " + KeptAt(entry.KeptAtUtc, nowUtc),
                entry.Detail ?? entry.FirstLine ?? string.Empty,
                entry.OutboxItem,
                Old: item is not null && HeldWorkEndRules.IsOld(item, nowUtc),
                Sending: entry.SendsItself,
                Ended: item is not null && HeldWorkEndRules.HasEnded(item, nowUtc),
                CanSend: item is not null && HeldWorkEndRules.CanStillSend(item, nowUtc)));
        }
        var onLedger = entries.Where(e => e.OutboxItem is not null).Select(e => e.OutboxItem!.Value).ToHashSet();
        var lineOf = lines.GroupBy(l => l.ItemId).ToDictionary(g => g.Key, g => g.First());
        foreach (var item in items.Where(i => HeldItemStates.IsToSend(i.State) && !onLedger.Contains(i.ItemId) && !thrownAway.Contains(i.ItemId)))
        {
            var line = lineOf.GetValueOrDefault(item.ItemId);
            var whose = line?.Whose is { Length: > 0 } named ? named : item.Summary;
            rows.Add(new WaitingRow($"item:{item.ItemId:N}", item.WrittenAtUtc,
                string.IsNullOrEmpty(whose) ? KindWord(item) : $"{KindWord(item)} · {whose}",
                "Kept " + KeptAt(item.WrittenAtUtc, nowUtc),
                line?.Detail ?? FirstLine(line?.FirstLine) ?? string.Empty,
                item.ItemId,
                Old: HeldWorkEndRules.IsOld(item, nowUtc),
                Sending: item.State == HeldItemState.WaitingForRaldalio,
                Ended: HeldWorkEndRules.HasEnded(item, nowUtc),
                CanSend: HeldWorkEndRules.CanStillSend(item, nowUtc)));
        }
        return [.. rows.OrderBy(r => r.KeptAtUtc).ThenBy(r => r.Key, StringComparer.Ordinal)];
    }
}
