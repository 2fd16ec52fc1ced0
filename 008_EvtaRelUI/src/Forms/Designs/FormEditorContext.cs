using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;

namespace EvtaRel.UI.Forms.Designs;

/// <summary>
/// Shared surface handed to each panel. Owns nothing — the shell owns the
/// draft. <see cref="Changed"/> re-renders after in-place edits; <see cref="Open"/>
/// swaps the inserter context; <see cref="GoTab"/> switches tab.
/// <see cref="Write"/> routes structural changes through a verified write —
/// the returned Func yields true once the write verified.
/// </summary>
public sealed class FeContext
{
    /// <summary>
    /// Editor holding the shell's draft; panels edit it in place and then call Changed.
    /// </summary>
    public required FormDraftEditor Ed { get; init; }
    public required IReadOnlyList<FormTypeSummaryDto> Types { get; init; }
    public required Action Changed { get; init; }
    public required Action<FeOpen> Open { get; init; }
    public required Action<string> GoTab { get; init; }
    /// <summary>
    /// Null when no verified write is wired; callers must check it before routing a structural
    /// change.
    /// </summary>
    public Func<Func<Task<FormSaveResultDto>>, Task<bool>>? Write { get; init; }

    /// <summary>Shortcuts into the editor's design.</summary>
    public IReadOnlyList<FormPositionDto> Positions => Ed.Design.Positions;
    /// <summary>
    /// Read through Ed on every access, so they follow the editor's current design.
    /// </summary>
    public IReadOnlyList<FormTierDto> Tiers => Ed.Design.Tiers;
    public IReadOnlyList<FormPropertyKindDto> PropertyKinds => Ed.Design.PropertyKinds;
    public IReadOnlyList<FormPropertyKindDto> NoteCategories => Ed.Design.NoteCategories;

    /// <summary>Verification problems to mark in the panels; set by the shell.</summary>
    public IReadOnlyList<FormProblem> Marked { get; set; } = [];

    /// <summary>The element id of a field row.</summary>
    public static string RowId(string fieldKey) => "fd-f-" + fieldKey;

    /// <summary>Navigates to the place a problem's locus names.</summary>
    public System.Func<string, Task>? GoTo { get; init; }
}

/// <summary>
/// Inserter / editor contexts the panels can open.
/// </summary>
public abstract record FeOpen;

/// <summary>
/// Section is required; a null Index leaves the insert position open, and After optionally names a
/// neighbouring field key.
/// </summary>
public sealed record FeOpenField(int Section, int? Index, string? After = null) : FeOpen;
public sealed record FeOpenSection(int? Index) : FeOpen;
public sealed record FeOpenStep(int? Index) : FeOpen;
public sealed record FeOpenOutcome(int? Index) : FeOpen;
public sealed record FeOpenSuggestion(int? Index) : FeOpen;
public sealed record FeOpenLink(int? Index) : FeOpen;
/// <summary>
/// Unlike the other openers, a template always needs an index.
/// </summary>
public sealed record FeOpenTemplate(int Index) : FeOpen;
public sealed record FeOpenPublish : FeOpen;

/// <summary>A field row's place within a section.</summary>
public sealed record FeRowAt(int Section, int Index, int Count);
