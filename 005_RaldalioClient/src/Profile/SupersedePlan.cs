using System.Text;
using Raldalio.Application.DTOs.Services;

namespace Raldalio.Client.Profile;

/// <summary>
/// A worked answer to editing one of this person's service authorisations at a
/// particular point in time. It does not touch anything yet: the client shows this
/// plan on screen, and the same value is then used to save it.
/// </summary>
/// <remarks>
/// The preview and the outcome must never disagree, so both the prompt
/// and the save are handed the same value.
/// </remarks>
public sealed record SupersedePlan
{
    /// <summary>The plan used when no change applies.</summary>
    public static readonly SupersedePlan NotApplicable = new(
        SupersedeKind.NotApplicable, null, Array.Empty<SupersedeEdit>(), CreatesNew: false, FollowOnFrom: null,
        AdminRule: null, Message: string.Empty);

    /// <summary>Creates a plan.</summary>
    /// <param name="Kind">The kind of change.</param>
    /// <param name="Current">The period in view.</param>
    /// <param name="Edits">
    /// Every period that is changed, each with its from-date, to-date and figure
    /// replaced by what the worker asked for.
    /// </param>
    /// <param name="CreatesNew">
    /// Whether a new authorisation is raised for the planned period.
    /// </param>
    /// <param name="FollowOnFrom">
    /// Where a new authorisation is raised, the first day it covers.
    /// </param>
    /// <param name="AdminRule">
    /// The origin rule that applies, named to the worker before applying.
    /// </param>
    /// <param name="Message">A plain-English reason: the prompt and the audit note.</param>
    public SupersedePlan(SupersedeKind Kind, ServiceDocumentListDto? Current,
        IReadOnlyList<SupersedeEdit> Edits, bool CreatesNew, DateTime? FollowOnFrom,
        string? AdminRule, string Message)
    {
        // Measure is not set here; it stays at the enum's default unless an object initialiser or
        // a with-expression sets it.
        this.Kind = Kind;
        this.Current = Current;
        this.Edits = Edits;
        this.CreatesNew = CreatesNew;
        this.FollowOnFrom = FollowOnFrom;
        this.AdminRule = AdminRule;
        this.Message = Message;
    }

    /// <summary>The kind of change.</summary>
    public SupersedeKind Kind { get; init; }

    /// <summary>The period in view — the one the worker has on screen, not necessarily the first one at the site.</summary>
    public ServiceDocumentListDto? Current { get; init; }

    /// <summary>Every period to be changed, each with its dates and figure replaced.</summary>
    public IReadOnlyList<SupersedeEdit> Edits { get; init; }

    /// <summary>Whether a new authorisation document is raised for the planned period.</summary>
    public bool CreatesNew { get; init; }

    /// <summary>Where a new authorisation starts, when one is raised.</summary>
    public DateTime? FollowOnFrom { get; init; }

    /// <summary>The origin rule that applies, named in the prompt before saving.</summary>
    public string? AdminRule { get; init; }

    /// <summary>The reason, as plain English.</summary>
    public string Message { get; init; }

    /// <summary>How this document's figure is stated in its contract.</summary>
    public SupersedeMeasure Measure { get; init; }

    /// <summary>
    /// The in-place edit whose original period has the greatest ID, or <c>null</c> when a
    /// new authorisation is raised.
    /// </summary>
    public SupersedeEdit? Primary
    {
        get
        {
            // A plan that raises a new authorisation has no primary edit, even when some edits are
            // marked in place.
            if (CreatesNew)
            {
                return null;
            }

            // Only in-place edits can be primary; periods changed in any other way are never
            // chosen here.
            List<SupersedeEdit> replaced = Edits.Where(e => e.InPlace).ToList();

            // The greatest original ID wins, so with in-place edits on IDs 12 and 40 the primary
            // is the one on 40. An empty list gives null.
            return replaced.OrderByDescending(e => e.Original.Id).FirstOrDefault();
        }
    }

    /// <summary>
    /// Measure is not deconstructed, so a plan rebuilt from these parts drops its measure back to
    /// the default.
    /// </summary>
    public void Deconstruct(out SupersedeKind Kind, out ServiceDocumentListDto? Current,
        out IReadOnlyList<SupersedeEdit> Edits, out bool CreatesNew, out DateTime? FollowOnFrom,
        out string? AdminRule, out string Message)
    {
        Kind = this.Kind;
        Current = this.Current;
        Edits = this.Edits;
        CreatesNew = this.CreatesNew;
        FollowOnFrom = this.FollowOnFrom;
        AdminRule = this.AdminRule;
        Message = this.Message;
    }

    /// <summary>
    /// This prints Measure and the computed Primary along with the constructor values. Edits prints
    /// as the list object, not as its items.
    /// </summary>
    private bool PrintMembers(StringBuilder builder) {
        builder.Append("Kind = ");
        builder.Append(this.Kind.ToString());
        builder.Append(", Current = ");
        builder.Append((Object?)this.Current);
        builder.Append(", Edits = ");
        builder.Append((Object?)this.Edits);
        builder.Append(", CreatesNew = ");
        builder.Append(this.CreatesNew.ToString());
        builder.Append(", FollowOnFrom = ");
        builder.Append(this.FollowOnFrom.ToString());
        builder.Append(", AdminRule = ");
        builder.Append((Object?)this.AdminRule);
        builder.Append(", Message = ");
        builder.Append((Object?)this.Message);
        builder.Append(", Measure = ");
        builder.Append(this.Measure.ToString());
        builder.Append(", Primary = ");
        // Reading Primary here sorts the edits again each time the plan is printed.
        builder.Append((Object?)this.Primary);
        return true;
    }
}
