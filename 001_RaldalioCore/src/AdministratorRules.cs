using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Core;

/// <summary>
/// Who may administer Raldalio, and that it cannot be taken from everyone.
/// <para>
/// An administrator can read and change every person in the organisation, which no
/// other permission does, so the organisation is never left without one.
/// </para>
/// </summary>
public static class AdministratorRules
{
    /// <summary>
    /// Shown when somebody who is not an administrator tries to change a position's tick.
    /// </summary>
    public const string OnlyAdministrators = "Only an administrator can change who administers Raldalio.";

    public const string LastOne = "This is the only position that administers Raldalio and somebody holds it. Tick another position first, so the organisation always has an administrator.";

    /// <summary>
    /// Returns whether a position administers, from its own tick, its rank and whether any position
    /// is ticked.
    /// </summary>
    public static bool PositionAdministers(bool ticked, int rank, bool anyTicked)
    {
        // Until somebody is deliberate about it, only the highest positions administer Raldalio.
        if (!anyTicked) return rank >= 10000;

        // Once any position is ticked, rank no longer counts: only ticked positions administer.
        return ticked;
    }

    /// <summary>Why a position's administrator tick cannot be changed, or null when it can.</summary>
    public static string? ChangeRefusal(bool changerIsAdministrator, bool ticking, bool heldByAnyone, int otherHeldTicked)
    {
        // Checked first, so a non-administrator gets this message whatever the other checks would
        // say.
        if (!changerIsAdministrator) return OnlyAdministrators;

        // A position nobody holds can still be unticked. Otherwise the last held position that
        // administers cannot be unticked until another held position is ticked instead.
        if (!ticking && heldByAnyone && otherHeldTicked == 0) return LastOne;

        return null;
    }

    /// <summary>
    /// Shown when the only working administrator would be unset.
    /// </summary>
    public const string LastPerson = "This is the organisation's only working administrator. Make somebody else an administrator first, so the organisation always has one.";
    public const string NotSenior = "Only a member of staff in a senior management position can be made an administrator.";
    public const string NotWorking = "This person has left or is inactive, so they cannot be made an administrator.";

    public const string OnlyAdministratorsPerson = "Only an administrator can make somebody an administrator, or stop them being one.";

    /// <summary>Whether a person administers Raldalio: once administrators are set on each
    /// person, whether they are listed; until then, whether their position administers.</summary>
    public static bool PersonAdministers(bool listed, bool byPerson, bool positionAdministers)
    {
        // Until administrators are set on each person, the list is ignored and the position
        // decides.
        if (!byPerson) return positionAdministers;

        return listed;
    }

    /// <summary>The message shown when somebody cannot be made an administrator, or can no
    /// longer be. Null where they can be.</summary>
    public static string? PersonChangeRefusal(bool changerIsAdministrator, bool turningOn, bool personWorking, int otherWorking, bool senior)
    {
        // Checked first, so a non-administrator is refused before anything about the person is
        // looked at.
        if (!changerIsAdministrator) return OnlyAdministratorsPerson;

        // Turning on a person who has left is refused before seniority is looked at, so they get
        // the more telling message.
        if (turningOn && !personWorking) return NotWorking;

        if (turningOn && !senior) return NotSenior;

        // Only turning off is guarded; turning off somebody not working leaves the count of
        // working administrators as it was.
        if (!turningOn && personWorking && otherWorking == 0) return LastPerson;

        return null;
    }

    /// <summary>Whether somebody may be given the administrator flag: a member of staff whose
    /// position is at management level or above.</summary>
    public static bool SeniorEnough(bool isStaff, int positionRank)
    {
        // Lower authority levels are more senior, so management and every level above it pass.
        return isStaff && AuthorityLevelExtensions.FromRank(positionRank) <= AuthorityLevel.Management;
    }

    /// <summary>Why somebody cannot leave: they are the only working administrator.
    /// Null where they may leave.</summary>
    public static string? LeavingRefusal(bool isAdministrator, int otherWorking)
    {
        // otherWorking counts working administrators besides this person; at zero their leaving
        // would leave none.
        return isAdministrator && otherWorking == 0 ? LeavingLast : null;
    }

    public const string LeavingLast = "This person is the organisation's only working administrator. Make somebody else an administrator first.";

    public const string OnPersonNow = "Administrator is now set on each person, on their profile, not on the position.";

    /// <summary>
    /// What should be said back before somebody is made an administrator. Somebody whose
    /// position is below the most senior is warned about too, since they will still see
    /// and change the records of the people above them.
    /// </summary>
    public static IReadOnlyList<string> Warnings(string name, string? position, int positionRank, int topRank)
    {
        // Always holds this warning; the position warning is only added for positions below the
        // top.
        var warnings = new List<string> { $"{name} will pass every permission, open and change every person's record, give any position and make other administrators. Nothing in Raldalio will be hidden from them." };

        // topRank is the highest rank in the organisation; a position with an equal rank is not
        // warned about.
        if (positionRank < topRank)
        {
            // The position name is put between commas only when known, giving "Ann's position,
            // Clerk, is not…" or "Ann's position is not…".
            warnings.Add($"{name}'s position{(position is null ? "" : ", " + position + ",")} is not one of the most senior in the organisation. They will still see and change everything, including the records of the people above them.");
        }

        return warnings;
    }
}
