using Raldalio.Core.Offline;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Text.Json;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// Reads the two capability names the hub added for Copy. An answer the hub
/// did not give and an answer it gave that means off must never look the same.
/// </summary>
public static class CopyCapabilitiesReading
{
    public const string PicksMember = "copyPicks";
    public const string RecentMember = "copyRecent";

    /// <summary>
    /// Never throws. An answer that is not a recognisable holder, or a member
    /// that is neither on nor off, is NotKnown.
    /// </summary>
    public static CopyListsHonoured Read(JsonElement data) =>
        data.ValueKind != JsonValueKind.Object
            ? CopyListsHonoured.NotKnown
            : new CopyListsHonoured(StateOf(Member(data, PicksMember)), StateOf(Member(data, RecentMember)));

    /// <summary>Never throws.</summary>
    public static CopyListState StateOf(JsonElement? value)
    {
        // No member at all stays NotKnown, apart from an explicit false or "off", so a hub that
        // never sent the name is never read as a switch-off.
        if (value is not { } present)
        {
            return CopyListState.NotKnown;
        }
        switch (present.ValueKind)
        {
            case JsonValueKind.String:
                {
                    return Word(present.GetString());
                }
            case JsonValueKind.True:
                {
                    return CopyListState.On;
                }
            case JsonValueKind.False:
                {
                    return CopyListState.Off;
                }
            // An object form is read only through its "state" member; any other shape is NotKnown.
            case JsonValueKind.Object:
                {
                    if (Member(present, "state") is { } worded && worded.ValueKind == JsonValueKind.String)
                    {
                        return Word(worded.GetString());
                    }
                    return CopyListState.NotKnown;
                }
            default:
                {
                    return CopyListState.NotKnown;
                }
        }
    }

    /// <summary>
    /// Only "on" and "off", in any case, count; null, empty or any other word is NotKnown.
    /// </summary>
    private static CopyListState Word(string? word)
    {
        return string.Equals(word, "on", StringComparison.OrdinalIgnoreCase)
            ? CopyListState.On
            : string.Equals(word, "off", StringComparison.OrdinalIgnoreCase) ? CopyListState.Off : CopyListState.NotKnown;
    }

    /// <summary>
    /// Names match ignoring case, and the first match wins when a name appears twice.
    /// </summary>
    private static JsonElement? Member(JsonElement holder, string name)
    {
        foreach (JsonProperty member in holder.EnumerateObject())
        {
            if (string.Equals(member.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                return member.Value;
            }
        }
        return null;
    }
}

/// <summary>
/// What the hub honours for Copy. An answer is held per account and is never
/// read across accounts; a change of session forgets every answer. If the hub
/// stops honouring a list the list on this computer is deleted at once.
/// </summary>
public sealed class CopyCapabilities : ICopyCapabilities, IDisposable
{
    /// <summary>
    /// How long an answer stays fresh.
    /// </summary>
    public static readonly TimeSpan FreshFor = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Keyed per account so one account's answer is never served to another.
    /// </summary>
    private readonly ConcurrentDictionary<OfflineAccount, (DateTimeOffset At, CopyListsHonoured Answer)> _answers = new();
    private readonly ISessionStorage _session;
    private readonly TimeProvider _clock;
    private readonly ILogger<CopyCapabilities>? _logger;
    private readonly IOfflineFiles _files;
    private readonly ICopySyncClient _client;

    public CopyCapabilities(
        ICopySyncClient client,
        IOfflineFiles files,
        ISessionStorage session,
        TimeProvider? clock = null,
        ILogger<CopyCapabilities>? logger = null)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
        // Every answer is dropped when the session changes, so a new session always asks the hub
        // afresh.
        _session.SessionChanged += Forget;
    }

    /// <summary>
    /// Never reports an error. A failed read leaves what is on disk exactly
    /// where it is.
    /// </summary>
    public async Task<CopyListsHonoured> ReadAsync(OfflineAccount account, TimeSpan maxAge, CancellationToken cancellationToken = default)
    {
        // An incomplete account, or one that is not the current session's, gets NotKnown and
        // nothing on disk is touched.
        if (!account.IsComplete || OfflineAccount.Of(_session) != account)
        {
            return CopyListsHonoured.NotKnown;
        }
        DateTimeOffset now = _clock.GetUtcNow();
        // A zero or negative maxAge always goes to the hub. With FreshFor, an answer held four
        // minutes is reused and one held five is not.
        if (maxAge > TimeSpan.Zero && _answers.TryGetValue(account, out (DateTimeOffset At, CopyListsHonoured Answer) held) && now - held.At < maxAge)
        {
            return held.Answer;
        }
        CopyCall<JsonElement> call = await _client.CapabilitiesAsync(cancellationToken).ConfigureAwait(false);
        // A call that got no answer becomes NotKnown, which deletes nothing below.
        CopyListsHonoured answer = call.Answered ? CopyCapabilitiesReading.Read(call.Value) : CopyListsHonoured.NotKnown;
        // The session may have changed while the call was out; the answer is then neither kept nor
        // acted on.
        if (OfflineAccount.Of(_session) != account)
        {
            return CopyListsHonoured.NotKnown;
        }
        // The time kept is from before the call, so freshness counts from when the question was
        // asked.
        _answers[account] = (now, answer);
        // Only an explicit Off deletes; NotKnown leaves the file in place.
        if (answer.Picks == CopyListState.Off)
        {
            await DeleteAsync(account, "offline/picks.bin", cancellationToken).ConfigureAwait(false);
        }
        if (answer.Recent == CopyListState.Off)
        {
            await DeleteAsync(account, "offline/recent.bin", cancellationToken).ConfigureAwait(false);
        }
        return answer;
    }

    public void Dispose()
    {
        _session.SessionChanged -= Forget;
    }

    private void Forget()
    {
        _answers.Clear();
    }

    /// <summary>
    /// The delete runs under the records lock so it cannot interleave with a list write. Failing to
    /// get the lock or to delete is only logged, and the next Off answer tries again.
    /// </summary>
    private async Task DeleteAsync(OfflineAccount account, string path, CancellationToken cancellationToken)
    {
        using IDisposable? held = await _files.TryLockAsync(account, OfflineLock.Records, OfflineLocks.RecordsWait, cancellationToken).ConfigureAwait(false);
        if (held is null || !await _files.DeleteAsync(account, path, cancellationToken).ConfigureAwait(false))
        {
            _logger?.LogWarning("A list the organisation switched off could not be deleted from this computer yet");
        }
    }
}
