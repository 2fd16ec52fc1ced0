// Client profile view models.

using System;
using Raldalio.Client.Modules;

namespace Raldalio.Client.Profile;

/// <summary>
/// One petal of the Bloom: its angle on the ring, the domain it belongs to,
/// whether it is drawn as a ghost, its path and target path, and where its
/// digit sits.
/// </summary>
public record BloomPetal(
    double Angle,
    string DomainKey,
    bool IsGhost,
    string Path,
    string TargetPath,
    double DigitX,
    double DigitY);

/// <summary>
/// One question the Bloom Voice surface asks: the field it fills and the
/// label shown for it.
/// </summary>
public record VoiceQuestion(VoiceField Field, string Label);

/// <summary>
/// One state a goal can be in: its label, its tone and the decision it
/// stands for.
/// </summary>
public record GoalState(string Label, string Tone, string Decision);

/// <summary>
/// How near the client's goal is: the fraction of the way there when known,
/// the words that say it, and whether a progress bar is shown.
/// </summary>
public record GoalProgress(double? Fraction, string Words, bool HasBar);

/// <summary>
/// Whether the caller may read a client review: with the view-all
/// permission (or as administrator), or, for the caller's own record, with
/// the view-own permission.
/// </summary>
public static class ClientReviewRules
{
    /// <summary>
    /// When modules is null, every module counts as enabled. The own-record branch passes false for
    /// administrator, so an administrator reaches a review only through the view-all check; being
    /// administrator never satisfies the view-own check alone. The own-record check runs only when
    /// view-all fails and isOwnRecord is true, so holds is not asked about CLIENT_REVIEWS_VIEW_OWN
    /// when view-all already grants access.
    /// </summary>
    public static bool Reads(
        bool isAdministrator, bool isOwnRecord, Func<string, bool> holds,
        Raldalio.Core.Modules.ModuleSet? modules = null)
        => ModuleSurfaces.May(
               isAdministrator, holds, modules ?? Raldalio.Core.Modules.ModuleSet.Everything,
               "CLIENT_REVIEWS_VIEW_ALL")
           || (isOwnRecord
               && ModuleSurfaces.May(false, holds, modules ?? Raldalio.Core.Modules.ModuleSet.Everything,
                   "CLIENT_REVIEWS_VIEW_OWN"));
}
