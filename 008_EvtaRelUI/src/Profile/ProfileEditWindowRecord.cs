using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The typed payload a <see cref="ProfileEditForm"/> window carries over the
/// wire — the <see cref="ProfileEditor"/> that decides what the form shows,
/// plus the pop's back target.
/// </summary>
public sealed record ProfileEditWindowRecord(
    /// <summary>
    /// The editor that decides what the form shows and does.
    /// </summary>
    ProfileEditor Editor,
    /// <summary>
    /// Where a pop returns — a <see cref="Panes.PaneType"/> name for a pane
    /// begun in a window, or a window <c>Kind</c> for a full-page window-only
    /// flow (which pops back to a fresh window-start form).
    /// </summary>
    string? PoppedFrom = null) : IRecordWindowSize
{
    /// <summary>
    /// Closed window kind carried in the wire envelope.
    /// </summary>
    public const string Kind = "profile-form";

    /// <summary>
    /// The size is fixed, so every profile edit window opens at 760 wide whichever editor it
    /// carries.
    /// </summary>
    public double Width => 760;

    /// <summary>
    /// The height is fixed too and does not vary with how many fields the editor shows.
    /// </summary>
    public double Height => 1080;

    /// <summary>The window title — the eyebrow turns it into a header path
    /// (<c>"Applicants · Add person"</c>), so it doubles as the form crumb.</summary>
    public static string TitleOf(ProfileEditor editor)
        => string.IsNullOrEmpty(editor.Eyebrow) || editor.Eyebrow == editor.Title
            ? editor.Title
            : $"{editor.Eyebrow} · {editor.Title}";
}
