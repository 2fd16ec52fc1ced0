using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Raldalio.Core.Enums;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Core.Offline.Copy;

/// <summary>
/// The error codes a copy service answers with. The strings are the wire values.
/// </summary>
public static class CopyCodes
{
    public const string Busy = "COPY_BUSY";
    public const string DeviceNotConfirmed = "DEVICE_NOT_CONFIRMED";
    public const string NotYourDevice = "NOT_YOUR_DEVICE";
    public const string DeviceNotActive = "DEVICE_NOT_ACTIVE";
    public const string CannotSignIn = "CANNOT_SIGN_IN";
    public const string NoKey = "NO_KEY";
    public const string ViewAs = "VIEW_AS";
    public const string Format = "COPY_FORMAT";
    public const string ReaderTooOld = "READER_TOO_OLD";
    public const string ResumeExpired = "RESUME_EXPIRED";
    public const string StalePinKey = "STALE_PIN_KEY";
    public const string NamingKeyMissing = "NAMING_KEY_MISSING";
    public const string ManifestMismatch = "MANIFEST_MISMATCH";

    /// <summary>Seconds in the wait a busy copy shows before trying again, given what it was sent.</summary>
    public const int BusyRetryMinSeconds = 30;
    /// <summary>
    /// A wait of 12.2 seconds rounds up to 13 and is raised to 30; 200 seconds is cut to 90.
    /// </summary>
    public const int BusyRetryMaxSeconds = 90;

    /// <summary>How long a busy copy's page waits before telling the reader to try again: what the copy sent, up to the one and a half minutes a copy waits between tries, never less than half a minute, and a minute and a half when it sent nothing.</summary>
    public static TimeSpan BusyWait(TimeSpan? retryAfter) => retryAfter is { } wait && wait > TimeSpan.Zero
        ? TimeSpan.FromSeconds(Math.Clamp(Math.Ceiling(wait.TotalSeconds), BusyRetryMinSeconds, BusyRetryMaxSeconds))
        : TimeSpan.FromSeconds(BusyRetryMaxSeconds);

    /// <summary>The HTTP status each code is sent with.</summary>
    public static IReadOnlyDictionary<string, int> Status { get; } =
        new Dictionary<string, int>(StringComparer.Ordinal)
        {
            [Busy] = 429,
            [DeviceNotConfirmed] = 403,
            [NotYourDevice] = 404,
            [DeviceNotActive] = 409,
            [CannotSignIn] = 403,
            [NoKey] = 403,
            [ViewAs] = 403,
            [Format] = 409,
            [ReaderTooOld] = 426,
            [ResumeExpired] = 409,
            [StalePinKey] = 409,
            [NamingKeyMissing] = 409,
            [ManifestMismatch] = 400,
        };
}

/// <summary>
/// The kinds a sealed copy file declares.
/// </summary>
public static class CopyKinds
{
    public const string Person = "copy.person";
    public const string Directory = "copy.directory";
    public const string Reference = "copy.reference";
    public const string Holder = "copy.holder";
    public const string Deadlines = "copy.deadlines";
    public const string Roster = "copy.roster";
    public const string Manifest = "copy.manifest";
    public const string Meta = "copy.meta";

    public const string Enrolment = "offline.enrolment";

    public const string Picks = "offline.picks";
    public const string Recent = "offline.recent";

    public const string Item = "item";
    public const string ItemsIndex = "item.index";
    public const string ItemSummary = "item.summary";

    /// <summary>
    /// The item kind is checked before joining, so "note-add" gives "item.typed.note-add" and a
    /// malformed kind throws instead of forming a file kind.
    /// </summary>
    public static string ItemTyped(string itemKind) => "item.typed." + HeldItemKinds.Checked(itemKind);
    public static string ItemContext(string itemKind) => "item.context." + HeldItemKinds.Checked(itemKind);

    /// <summary>Throws ArgumentException for a kind that names no page.</summary>
    public static string ForPage(string pageKind) => pageKind switch
    {
        CopyPageKinds.Person => Person,
        CopyPageKinds.Directory => Directory,
        CopyPageKinds.Reference => Reference,
        CopyPageKinds.Holder => Holder,
        CopyPageKinds.Deadlines => Deadlines,
        CopyPageKinds.Roster => Roster,
        _ => throw new ArgumentException("Not a page kind.", nameof(pageKind)),
    };
}

/// <summary>The page kinds a service's directory names.</summary>
public static class CopyPageKinds
{
    public const string Person = "person";
    public const string Directory = "directory";
    public const string Reference = "reference";
    public const string Holder = "holder";
    public const string Deadlines = "deadlines";
    public const string Roster = "roster";

    /// <summary>
    /// The order here is not used by the signed texts; AccessText walks CopySections.Served
    /// instead.
    /// </summary>
    public static IReadOnlyList<string> All { get; } = [Person, Directory, Reference, Holder, Deadlines, Roster];

    /// <summary>The kinds that exist once, not once per person.</summary>
    public static IReadOnlyList<string> Singletons { get; } = [Directory, Reference, Holder, Deadlines, Roster];

    public static bool IsPageKind(string? kind) => kind is not null && All.Contains(kind, StringComparer.Ordinal);

    public static bool IsSingleton(string? kind) => kind is not null && Singletons.Contains(kind, StringComparer.Ordinal);
}

/// <summary>The two sync modes.</summary>
public static class CopySyncModes
{
    public const string Narrow = "narrow";
    public const string Full = "full";

    public static bool IsMode(string? mode) => mode is Narrow or Full;
}

/// <summary>The names a copy gives the kinds of person.</summary>
public static class CopyPersonKinds
{
    public const string Client = "client";
    public const string Business = "business";
    public const string Staff = "staff";

    /// <summary>The person kind for a user type, or null for any other type.</summary>
    public static string? For(UserType userType) => userType switch
    {
        UserType.ServiceClient => Client,
        UserType.Client => Business,
        UserType.Staff => Staff,
        _ => null,
    };
}

/// <summary>
/// Why a person is in the directory: 'led', 'picked', 'recent', 'rostered', or
/// 'covered:&lt;last-day&gt;' with the last day as yyyy-MM-dd.
/// </summary>
public static class CopyDirectoryWhy
{
    public const string Led = "led";
    public const string Picked = "picked";
    public const string Recent = "recent";
    public const string Rostered = "rostered";

    private const string CoveredPrefix = "covered:";

    /// <summary>
    /// The invariant culture keeps the Gregorian calendar and ASCII digits whatever the thread's
    /// culture is.
    /// </summary>
    public static string Covered(DateOnly lastDay) => CoveredPrefix + lastDay.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    public static bool IsWhy(string? why)
    {
        if (why is Led or Picked or Recent or Rostered) return true;
        return TryCovered(why, out _);
    }

    public static bool TryCovered(string? why, out DateOnly lastDay)
    {
        lastDay = default;
        return why is not null &&
               why.StartsWith(CoveredPrefix, StringComparison.Ordinal) &&
               DateOnly.TryParseExact(why[CoveredPrefix.Length..], "yyyy-MM-dd", CultureInfo.InvariantCulture,
                   DateTimeStyles.None, out lastDay);
    }
}

/// <summary>
/// What one held item is.
/// </summary>
public static class HeldItemKinds
{
    public const string NoteAdd = "note-add";
    public const string NotesFamily = "notes";
    public const string JournalAdd = "journal-add";
    public const string JournalsFamily = "journals";

    /// <summary>A valid item kind or throws: lowercase letters, digits and hyphens, starting with a letter, not ending in a hyphen, at most 32.</summary>
    public static string Checked(string itemKind)
    {
        // The length limit is 32 characters; "notes" passes, while "9x", "a-" and "Note" are
        // refused.
        if (!string.IsNullOrEmpty(itemKind) && itemKind.Length <= 32 && itemKind[0] is >= 'a' and <= 'z' &&
            itemKind[^1] != '-' && itemKind.All(c => c is (>= 'a' and <= 'z' or >= '0' and <= '9' or '-')))
            return itemKind;

        throw new ArgumentException(
            "An item kind is lower case letters, digits and hyphens, starting with a letter, at most 32.", nameof(itemKind));
    }
}

/// <summary>
/// One line of a copy's manifest: what a page file is, its name, and two hashes.
/// </summary>
public readonly record struct CopyManifestLine(
    string Kind,
    string Name,
    string ContentHash,
    string AccessHash);

/// <summary>
/// The copy protocol's signed texts and their hashes: the lower-case hex SHA-256 of each text's UTF-8.
/// </summary>
public static class CopyHashes
{
    /// <summary>A hash's length in lower-case hex characters.</summary>
    public const int Length = 64;

    /// <summary>
    /// The trailing number versions the text; if it changes, every stored hash stops matching.
    /// </summary>
    private const string AccessFirstLine = "Raldalio copy access 1";
    private const string ManifestFirstLine = "Raldalio copy manifest 1";

    /// <summary>The open-until time format: UTC, to the second.</summary>
    private const string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

    /// <summary>The line an access text ends with when the contact is withheld.</summary>
    public const string ContactWithheldLine = "contact withheld";

    /// <summary>
    /// Ends in LF, so a body can never run into the label; this prefix keeps a content hash apart
    /// from the hash of any access or manifest text.
    /// </summary>
    private static ReadOnlySpan<byte> ContentLabel => "Raldalio copy content 1\n"u8;

    /// <summary>True for exactly 64 lower-case hex characters.</summary>
    public static bool IsHash(string? hash) => HexId.IsLowerHex(hash, 32);

    /// <summary>
    /// SHA-256 of the content label followed by the body's bytes, as lower-case hex.
    /// </summary>
    public static string Content(ReadOnlySpan<byte> bodyUtf8)
    {
        using var incremental = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        incremental.AppendData(ContentLabel);
        incremental.AppendData(bodyUtf8);
        return Convert.ToHexStringLower(incremental.GetHashAndReset());
    }

    /// <summary>
    /// The access text a copy signs: its first line, the person, each served section as copied (with
    /// its open-until time when it has one) or withheld, then the readable note and journal ids, sorted
    /// ascending, distinct and comma joined, and one further line when the contact is withheld.
    /// </summary>
    public static string AccessText(
        int personId,
        IEnumerable<CopySectionState> sections,
        IEnumerable<int> readableNoteIds,
        IEnumerable<int> readableJournalIds,
        bool contactWithheld = false)
    {
        if (personId <= 0) throw new ArgumentOutOfRangeException(nameof(personId), "A person's id is positive.");
        ArgumentNullException.ThrowIfNull(sections);
        ArgumentNullException.ThrowIfNull(readableNoteIds);
        ArgumentNullException.ThrowIfNull(readableJournalIds);

        // Sections are keyed only to check for unknown and duplicate names; the text follows the
        // Served order, not the order given.
        var states = new Dictionary<string, CopySectionState>(StringComparer.Ordinal);
        foreach (var state in sections)
        {
            ArgumentNullException.ThrowIfNull(state);
            if (!CopySections.IsServed(state.Section))
                throw new ArgumentException("A copy serves only " + string.Join(", ", CopySections.Served) + ".", nameof(sections));
            if (!states.TryAdd(state.Section, state))
                throw new ArgumentException("Each section is listed once.", nameof(sections));
        }

        var text = new StringBuilder(256);
        text.Append(AccessFirstLine).Append('\n');
        text.Append("person: ").Append(personId.ToString(CultureInfo.InvariantCulture)).Append('\n');
        foreach (var section in CopySections.Served)
        {
            text.Append(section).Append(' ');
            // A section that is left out is written as withheld, just like one whose state is not
            // copied.
            if (states.TryGetValue(section, out var state) && state.Copied)
            {
                text.Append("copied");
                // A copied section with no open-until time gets no suffix, so adding or removing a
                // time changes the hash.
                if (state.OpenUntilUtc is { } open) text.Append(" until ").Append(FormatTime(open));
            }
            else
            {
                text.Append("withheld");
            }
            text.Append('\n');
        }
        text.Append("notes: ").Append(Ids(readableNoteIds)).Append('\n');
        // No LF follows, so the text ends on the journals line unless the contact line is added;
        // with no ids this line reads "journals: ".
        text.Append("journals: ").Append(Ids(readableJournalIds));
        if (contactWithheld) text.Append('\n').Append(ContactWithheldLine);
        return text.ToString();
    }

    public static string Access(
        int personId,
        IEnumerable<CopySectionState> sections,
        IEnumerable<int> readableNoteIds,
        IEnumerable<int> readableJournalIds,
        bool contactWithheld = false)
        => Hash(AccessText(personId, sections, readableNoteIds, readableJournalIds, contactWithheld));

    /// <summary>
    /// What the directory, the reference lists, the deadlines and the roster sign: the first line, then
    /// the kind and its member ids, sorted ascending, distinct and comma joined. The holder's keys are
    /// signed by HolderAccessText.
    /// </summary>
    public static string SingletonAccessText(string kind, IEnumerable<int> memberIds)
    {
        // The holder is refused here because its members are string keys, not ints; the person
        // kind is refused too.
        var name = kind is CopyPageKinds.Directory or CopyPageKinds.Reference or CopyPageKinds.Deadlines or CopyPageKinds.Roster
            ? kind
            : throw new ArgumentException("A singleton's members are hashed for the directory, the reference lists, the deadlines and the phone's roster; the holder's keys are hashed by HolderAccessText.", nameof(kind));
        ArgumentNullException.ThrowIfNull(memberIds);
        // Member ids are not checked for sign; Ids keeps negative and zero values as given.
        return $"{AccessFirstLine}\n{name}: " + Ids(memberIds);
    }

    public static string SingletonAccess(string kind, IEnumerable<int> memberIds)
        => Hash(SingletonAccessText(kind, memberIds));

    /// <summary>
    /// What the holder signs: the first line, then its keys, printable ASCII with no comma or space,
    /// distinct, sorted ordinal and comma joined.
    /// </summary>
    public static string HolderAccessText(IEnumerable<string> keys)
    {
        ArgumentNullException.ThrowIfNull(keys);
        // A SortedSet drops duplicates and sorts in ordinal order, so "B" comes before "a" and key
        // order does not change the hash.
        var sorted = new SortedSet<string>(StringComparer.Ordinal);
        foreach (var key in keys)
        {
            // Keys must not contain a comma or space, so the comma join cannot be split two ways.
            if (string.IsNullOrEmpty(key) || !key.All(c => c is > ' ' and < (char)127 && c != ','))
                throw new ArgumentException("A key is printable ASCII with no comma or space.", nameof(keys));
            sorted.Add(key);
        }
        return $"{AccessFirstLine}\n{CopyPageKinds.Holder}: " + string.Join(',', sorted);
    }

    public static string HolderAccess(IEnumerable<string> keys) => Hash(HolderAccessText(keys));

    /// <summary>
    /// The manifest's text: its first line, the generation line, then one line per page sorted by kind
    /// then name, joined by LF with none trailing.
    /// </summary>
    /// <remarks>The given collection is never reordered.</remarks>
    public static string ManifestText(int generation, IEnumerable<CopyManifestLine> entries)
    {
        if (generation < 0) throw new ArgumentOutOfRangeException(nameof(generation), "A generation is 0 or more.");
        ArgumentNullException.ThrowIfNull(entries);

        // The lines are copied into a new list so the sort never reorders the caller's collection.
        var lines = new List<CopyManifestLine>();
        var kept = new HashSet<(string Kind, string Name)>();
        foreach (var line in entries)
        {
            if (!IsManifestLine(line))
                throw new ArgumentException("A manifest line is a page kind, its name (32 hex for a person, the kind for a singleton) and two 64-hex hashes.", nameof(entries));
            // The pair is kind and name, so one name can appear under two kinds.
            if (!kept.Add((line.Kind, line.Name)))
                throw new ArgumentException("Each page is listed once.", nameof(entries));
            lines.Add(line);
        }
        lines.Sort(static (a, b) =>
        {
            // Ordinal ordering does not depend on culture, so every reader rebuilds the same
            // bytes.
            var byKind = string.CompareOrdinal(a.Kind, b.Kind);
            return byKind != 0 ? byKind : string.CompareOrdinal(a.Name, b.Name);
        });

        // The capacity is only a size hint; it has no effect on the text.
        var text = new StringBuilder(Length + lines.Count * 200);
        text.Append(ManifestFirstLine).Append('\n');
        text.Append("generation: ").Append(generation.ToString(CultureInfo.InvariantCulture)).Append('\n');
        for (var index = 0; index < lines.Count; index++)
        {
            // LF goes between lines, never after the last; with no entries the text ends in the
            // generation line's LF.
            if (index > 0) text.Append('\n');
            var entry = lines[index];
            text.Append(entry.Kind).Append(' ').Append(entry.Name)
                .Append(' ').Append(entry.ContentHash).Append(' ').Append(entry.AccessHash);
        }
        return text.ToString();
    }

    public static string Manifest(int generation, IEnumerable<CopyManifestLine> entries)
        => Hash(ManifestText(generation, entries));

    /// <summary>
    /// Whether a line's kind is a page kind and its name and hashes the right shape: a person's name
    /// is checked by CopyPaths, a singleton's is the kind itself.
    /// </summary>
    public static bool IsManifestLine(CopyManifestLine line)
        => CopyPageKinds.IsPageKind(line.Kind)
           && (line.Kind == CopyPageKinds.Person ? CopyPaths.IsName(line.Name) : line.Name == line.Kind)
           && IsHash(line.ContentHash)
           && IsHash(line.AccessHash);

    /// <summary>A time as the access text writes it: UTC, to the second.</summary>
    public static string FormatTime(DateTime utc)
    {
        // Local and unspecified times are refused rather than converted, so a time is never
        // written with a wrong offset.
        if (utc.Kind != DateTimeKind.Utc) throw new ArgumentException("An open-until time is UTC.", nameof(utc));
        // The format drops fractions of a second, so two times in the same second give the same
        // text.
        return utc.ToString(TimeFormat, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Strict encoding throws on a lone surrogate instead of hashing a replacement character.
    /// </summary>
    private static string Hash(string text) => Convert.ToHexStringLower(SHA256.HashData(SealText.StrictUtf8.GetBytes(text)));

    /// <summary>
    /// Distinct then ascending, so [5,3,5] gives "3,5"; an empty list gives an empty string.
    /// </summary>
    private static string Ids(IEnumerable<int> ids) =>
        string.Join(',', ids.Distinct().Order().Select(id => id.ToString(CultureInfo.InvariantCulture)));
}
