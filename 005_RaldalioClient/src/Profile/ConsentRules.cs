using System.Globalization;
using Raldalio.Application.DTOs.Consents;
using Raldalio.Core.Entities.Tenant.Consents;

namespace Raldalio.Client.Profile;

/// <summary>
/// What a client's consents card and the consent form say: the kinds in their order, which rows
/// each kind asks for, how a consent reads, and how it ends (a consent is withdrawn, a
/// restriction on who may be told is ended).
/// </summary>
public static class ConsentRules
{
    /// <summary>The kinds, in the order the card shows them.</summary>
    public static readonly IReadOnlyList<ConsentKind> Kinds = Enum.GetValues<ConsentKind>();

    /// <summary>The kinds a person records, in the picker's order: all but a required consent not yet
    /// accepted, which the card marks. The kinds keep their places, so an index into these is one into Kinds.</summary>
    public static readonly IReadOnlyList<ConsentKind> Recorded = [.. Kinds.Where(k => k != ConsentKind.MandatoryUnaccepted)];

    /// <summary>What photos and video may be used for, in the picker's order.</summary>
    public static readonly IReadOnlyList<ConsentMediaUse> MediaUses = Enum.GetValues<ConsentMediaUse>();

    public static string KindLabel(ConsentKind kind) => kind switch
    {
        ConsentKind.Self => "Their own consent",
        ConsentKind.ParentOrGuardian => "A parent or guardian",
        ConsentKind.AgencyRepresentative => "An agency representative",
        ConsentKind.MediaUse => "Photos and video",
        ConsentKind.Wish => "A wish",
        ConsentKind.MandatoryUnaccepted => "Required, not yet accepted",
        _ => "Not to be told",
    };

    /// <summary>What a kind means, under the locked kind of a consent already recorded.</summary>
    public static string? KindHint(ConsentKind kind, string first) => kind switch
    {
        ConsentKind.Self => $"{first} gave it.",
        ConsentKind.ParentOrGuardian => $"Given for {first} by a parent or guardian.",
        ConsentKind.AgencyRepresentative => $"Given for {first} by someone acting for an agency.",
        ConsentKind.MediaUse => $"Whether photos and video of {first} may be used.",
        ConsentKind.Wish => $"Something {first} wants known.",
        _ => $"Someone who must not be told about {first}.",
    };

    public static string MediaUseLabel(ConsentMediaUse use) =>
        use == ConsentMediaUse.Public ? "Inside and outside the organisation" : "Inside the organisation only";

    /// <summary>The kind a picked label names; their own consent when none is picked.</summary>
    public static ConsentKind KindOf(string? label) =>
        Kinds.FirstOrDefault(k => KindLabel(k) == label, ConsentKind.Self);

    /// <summary>The use a picked label names; null when none is picked (it is kept for photos
    /// and video alone).</summary>
    public static ConsentMediaUse? MediaUseOf(string? label) =>
        MediaUses.Where(u => MediaUseLabel(u) == label).Select(u => (ConsentMediaUse?)u).FirstOrDefault();

    /// <summary>Only a photos and video consent says what they may be used for.</summary>
    public static bool CanPublish(string? kindLabel) => kindLabel is not null && KindOf(kindLabel) == ConsentKind.MediaUse;

    /// <summary>The person or organisation is asked for where someone else gave it, and for whoever
    /// must not be told.</summary>
    public static bool HasGiverDetail(string? kindLabel) => kindLabel is not null
        && KindOf(kindLabel) is ConsentKind.ParentOrGuardian or ConsentKind.AgencyRepresentative or ConsentKind.Restriction;

    public static bool GivenRelevant(string? kindLabel) => kindLabel is not null;

    public static bool NoteRelevant(string? kindLabel) => kindLabel is not null;

    /// <summary>"Withdrawn 3 Mar 2026" (a restriction: "Ended"), or null while it stands.</summary>
    public static string? WithdrawnBadge(ClientConsentDto c) => c.WithdrawnOn is { } on
        ? $"{(c.Kind == ConsentKind.Restriction ? "Ended" : "Withdrawn")} {on.ToString("d MMM yyyy", CultureInfo.InvariantCulture)}"
        : null;

    /// <summary>The consent's heading: its kind (with the use, for photos and video) and who it names.</summary>
    public static string Title(ClientConsentDto c)
    {
        var what = c.Kind == ConsentKind.MediaUse && c.MediaUse is { } use ? $"{KindLabel(c.Kind)} · {MediaUseLabel(use)}" : KindLabel(c.Kind);
        var who = string.Join(", ", new[] { c.Name, c.Relationship, c.Organisation }.Where(s => !string.IsNullOrWhiteSpace(s)));
        return who.Length == 0 ? what : $"{what} · {who}";
    }

    /// <summary>When it was given, and by whom it was recorded.</summary>
    public static string Meta(ClientConsentDto c) =>
        $"Given {c.GivenOn.ToString("d MMM yyyy", CultureInfo.InvariantCulture)}"
        + (string.IsNullOrWhiteSpace(c.RecordedByName) ? "" : $" · recorded by {c.RecordedByName}");

    /// <summary>The ending offered while it stands.</summary>
    public static string EndWord(ConsentKind kind) => kind == ConsentKind.Restriction ? "End the restriction" : "Withdraw the consent";

    /// <summary>How many still stand: not withdrawn or ended.</summary>
    public static int Standing(IEnumerable<ClientConsentDto> consents) => consents.Count(c => c.WithdrawnOn is null);

    /// <summary>The consents of one kind, the latest given first.</summary>
    public static IReadOnlyList<ClientConsentDto> Of(IEnumerable<ClientConsentDto> consents, ConsentKind kind) =>
        [.. consents.Where(c => c.Kind == kind).OrderByDescending(c => c.GivenOn)];
}
