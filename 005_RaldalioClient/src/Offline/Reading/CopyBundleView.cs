using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Core;
using Raldalio.Core.Offline.Copy;

namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// Whether one person's body in the local copy is readable right now. A section
/// must be served, held by the caller (a matching key, or full access), actually
/// in the copy, and not ended. Mental is read through Health.
/// </summary>
public sealed class CopyBundleView
{
    /// <summary>
    /// Keys compare ordinally, so a key differing only in case does not grant a section.
    /// </summary>
    private readonly IReadOnlySet<string> _keys;

    public CopyBundleView(CopyPerson person, CopyHolder? holder, DateTime trustedNowUtc)
    {
        Person = person ?? throw new ArgumentNullException(nameof(person));
        Holder = holder;
        // No holder gives an empty set, but HolderHolds still refuses before reading it.
        _keys = holder == null
            ? new HashSet<string>()
            : holder.Keys.ToHashSet(StringComparer.Ordinal);
        TrustedNowUtc = trustedNowUtc;
    }

    public CopyPerson Person { get; }

    public CopyHolder? Holder { get; }

    public DateTime TrustedNowUtc { get; }

    public bool IsReadableKind => Person.Kind is "client" or "business";

    public bool HolderHolds(RecordSection section)
    {
        ArgumentNullException.ThrowIfNull(section);
        // Full access passes even when no key matches.
        return Holder != null && Raldalio.Core.RecordSections.Holds(section, _keys, Holder.FullAccess);
    }

    public bool Readable(string section)
    {
        if (!CopySections.IsServed(section)) return false;
        if (!HolderHolds(CopySections.Gate(section))) return false;

        // Only the first state row for a section counts; a later duplicate is ignored.
        var state = Person.Sections.FirstOrDefault(s => string.Equals(s.Section, section, StringComparison.Ordinal));
        // A section marked copied but with no body on the bundle is not readable.
        if (state is not { Copied: true } || !Body(section)) return false;
        // A section with no end date never ends by time.
        if (state.OpenUntilUtc is { } end && CopyCovers.HasPassed(end, TrustedNowUtc)) return false;

        // A mental body is read through its person's Health.
        return section != "mental" || Readable("health");
    }

    // The body for a section sits on its own part of the bundle.
    private bool Body(string section) => section switch
    {
        "information" => Person.Information != null,
        "health" => Person.Health != null,
        "mental" => Person.Mental != null,
        "plans" => Person.Plan != null,
        "notes" => Person.Notes != null,
        "journals" => Person.Journals != null,
        _ => false,
    };
}
