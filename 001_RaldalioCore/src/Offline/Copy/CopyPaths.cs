using System.Globalization;
using System.Security.Cryptography;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Core.Offline.Copy;

/// <summary>
/// Every path inside the copy, once.
/// </summary>
/// <remarks>
/// Person files are named by the keyed hash of the person id (<see cref="PersonName"/>), never the id itself.
/// </remarks>
public static class CopyPaths
{
    public const string KeyRing = "offline/keyring.bin";
    public const string Meta = "offline/meta.bin";
    public const string Enrolment = "offline/enrolment.bin";
    public const string Picks = "offline/picks.bin";
    public const string Recent = "offline/recent.bin";
    public const string ItemsIndex = "items/index.bin";
    public const string ItemsFolder = "items/";

    // The ceiling of an item file's eight-digit sequence.
    public const long MaxItemSequence = 99999999L;

    /// <summary>
    /// Generation 3 gives "offline/copy/g3/", and every page path of that generation builds on this
    /// prefix.
    /// </summary>
    public static string Generation(int generation) =>
        string.Create(CultureInfo.InvariantCulture, $"offline/copy/g{CheckedGeneration(generation)}/");

    public static string Person(int generation, string name) =>
        string.Create(CultureInfo.InvariantCulture, $"{Generation(generation)}p/{CheckedName(name)}.bin");

    /// <summary>
    /// Only four kinds may be singleton pages, so an unchecked kind can never become a file name.
    /// </summary>
    public static string Singleton(int generation, string kind)
    {
        if (!CopyPageKinds.IsSingleton(kind))
        {
            throw new ArgumentException("Only directory, reference, holder and deadlines are singleton pages.", nameof(kind));
        }
        return string.Create(CultureInfo.InvariantCulture, $"{Generation(generation)}{kind}.bin");
    }

    public static string Manifest(int generation) =>
        string.Create(CultureInfo.InvariantCulture, $"{Generation(generation)}manifest.bin");

    /// <summary>
    /// The single page path for a manifest entry's (kind, name). Null when the pair is not a path
    /// (an unknown kind, or a malformed name).
    /// </summary>
    public static string? PagePath(int generation, string kind, string name)
    {
        // Returns null for bad input, not a throw, so callers can test pairs that came from an
        // untrusted manifest.
        if (generation < 1 || kind is null || name is null)
        {
            return null;
        }
        if (kind == "person")
        {
            return IsName(name) ? Person(generation, name) : null;
        }
        // A singleton entry's name must equal its kind, so for example ("holder", "holder") maps
        // to ".../holder.bin".
        return CopyPageKinds.IsSingleton(kind) && name == kind
            ? Singleton(generation, kind)
            : null;
    }

    /// <summary>
    /// True only when <paramref name="path"/> is exactly the path the pair above names in that
    /// generation. Every unproven pair is false.
    /// </summary>
    public static bool IsServerPagePath(string path, int generation, string kind, string name)
    {
        // Ordinal comparison, so a path that differs only in case is not the same page.
        if (path is not null && PagePath(generation, kind, name) is { } expected)
        {
            return string.Equals(path, expected, StringComparison.Ordinal);
        }
        return false;
    }

    /// <summary>
    /// One item file, named by its eight-digit sequence and a keyed name.
    /// </summary>
    public static string Item(long sequence, string name)
    {
        // The range follows from the eight-digit D8 width: sequence 42 gives
        // "items/00000042-<name>.bin".
        if (sequence < 1 || sequence > MaxItemSequence)
        {
            throw new ArgumentOutOfRangeException(nameof(sequence), $"An item's sequence is 1 to {MaxItemSequence}.");
        }
        return string.Create(CultureInfo.InvariantCulture, $"{ItemsFolder}{sequence:D8}-{CheckedName(name)}.bin");
    }

    /// <summary>
    /// One part of an item (typed, context or summary), in a folder named by the item's id.
    /// </summary>
    public static string ItemPart(Guid itemId, string part)
    {
        if (itemId == Guid.Empty)
        {
            throw new ArgumentException("An item has an id.", nameof(itemId));
        }
        if (part != "typed" && part != "context" && part != "summary")
        {
            throw new ArgumentException("A part is typed, context or summary.", nameof(part));
        }
        // The D format gives a dashed, lower-case id, so each item has exactly one folder
        // spelling.
        return string.Create(CultureInfo.InvariantCulture, $"{ItemsFolder}{itemId:D}/{part}");
    }

    /// <summary>
    /// The keyed name of a person's page file: the person id hashed under the person-file purpose,
    /// never the id itself. Deterministic per (key, person): the name is a pseudonym, not a salt.
    /// </summary>
    public static string PersonName(NamingHasher naming, int personId)
    {
        ArgumentNullException.ThrowIfNull(naming);
        // Zero and negative ids are refused, so no pseudonym is ever made for a value that is not
        // a person id.
        if (personId <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(personId), "A person's id is positive.");
        }
        // The id is formatted with the invariant culture, so the same person hashes to the same
        // name on every machine.
        return naming.FileName(HashPurpose.PersonFile, personId.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// True for a keyed name's shape: exactly 32 lower-case hex, the width <see cref="NamingHasher.FileName"/>
    /// yields. Upper case is refused, not folded: a second spelling of one name would deal the copy two
    /// files for one person.
    /// </summary>
    public static bool IsName(string? name)
    {
        if (name is null || name.Length != 32)
        {
            return false;
        }
        foreach (var c in name)
        {
            // Upper-case A to F fail this test on purpose, as the summary above explains.
            if (c is not (>= '0' and <= '9' or >= 'a' and <= 'f'))
            {
                return false;
            }
        }
        return true;
    }

    private static int CheckedGeneration(int generation)
    {
        if (generation < 1)
        {
            // Zero is kept for an empty copy, so it is never used as a folder.
            throw new ArgumentOutOfRangeException(nameof(generation), "Pages lie in generation 1 and above; 0 means the copy is empty.");
        }
        return generation;
    }

    private static string CheckedName(string name)
    {
        if (!IsName(name))
        {
            throw new ArgumentException("A name is 32 lower-case hex characters (NamingHasher.FileName).", nameof(name));
        }
        return name;
    }
}

/// <summary>
/// The named scopes held items are keyed by: "note-add:&lt;tenant&gt;:&lt;subject&gt;:&lt;key&gt;".
/// </summary>
public static class HeldItemScopes
{
    /// <summary>
    /// A note's submission's scope, by tenant, subject and the server's idempotency key.
    /// </summary>
    public static string NoteAdd(Guid tenantId, int subjectId, string idempotencyKey)
    {
        if (tenantId == Guid.Empty)
        {
            throw new ArgumentException("A scope names its tenant.", nameof(tenantId));
        }
        if (subjectId <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(subjectId), "A note is about a person.");
        }
        // Length and charset are limited so the key cannot add a colon-free surprise or make the
        // scope unbounded; colons are allowed, so the key is always the last field.
        if (string.IsNullOrEmpty(idempotencyKey) || idempotencyKey.Length > 36
            || !idempotencyKey.All(static c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or ':' or '_'))
        {
            throw new ArgumentException("An idempotency key is up to 36 letters, digits, dashes, dots, colons or underscores.", nameof(idempotencyKey));
        }
        // The N format gives 32 hex digits with no dashes, so the tenant field holds no separator.
        return string.Create(CultureInfo.InvariantCulture, $"note-add:{tenantId:N}:{subjectId}:{idempotencyKey}");
    }

    /// <summary>A journal entry's submission's scope, by tenant and the server's request key.</summary>
    public static string JournalAdd(Guid tenantId, int clientId, string requestKey)
    {
        if (tenantId == Guid.Empty)
        {
            throw new ArgumentException("A scope names its tenant.", nameof(tenantId));
        }
        if (clientId <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(clientId), "A journal entry is on a client's goal.");
        }
        // Same limits as NoteAdd's key.
        if (string.IsNullOrEmpty(requestKey) || requestKey.Length > 36
            || !requestKey.All(static c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or ':' or '_'))
        {
            throw new ArgumentException("A request key is up to 36 letters, digits, dashes, dots, colons or underscores.", nameof(requestKey));
        }
        return string.Create(CultureInfo.InvariantCulture, $"journal-add:{tenantId:N}:{clientId}:{requestKey}");
    }
}

/// <summary>
/// The copy's sections and the three states a section may be in for a subject: copied, withheld, or
/// not in the copy at all.
/// </summary>
public static class CopySections
{
    public const string Information = "information";
    public const string Health = "health";
    public const string Mental = "mental";
    public const string Plans = "plans";
    public const string Notes = "notes";
    public const string Journals = "journals";
    public const string Assessments = "assessments";
    public const string CopiedState = "copied";
    public const string WithheldState = "withheld";
    public const string NotInCopyState = "notincopy";

    /// <summary>The sections a copy serves.</summary>
    public static IReadOnlyList<string> Served { get; } =
    [
        Information, Health, Mental, Plans, Notes, Journals,
    ];

    /// <summary>True when the section is one the copy serves.</summary>
    public static bool IsServed(string? section) => section is not null && Served.Contains(section, StringComparer.Ordinal);

    /// <summary>
    /// The record section for a served section: RecordSections.Find's answer, or a throw when
    /// <see cref="IsServed"/> is false.
    /// </summary>
    public static RecordSection Gate(string section)
    {
        if (!IsServed(section))
        {
            throw new ArgumentException("Not a section the copy serves.", nameof(section));
        }
        // A served section that RecordSections lacks is a broken invariant, so this throws rather
        // than returning null.
        return RecordSections.Find(section) ?? throw new InvalidOperationException("The record section " + section + " is missing.");
    }
}
