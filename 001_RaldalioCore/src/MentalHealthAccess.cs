namespace Raldalio.Core;

/// <summary>
/// Who may read or change a staff member's own mental-health record.
///
/// <para>
/// The record is the person's OWN, so a general authority is not an open door into it: it is read
/// by holders of the view key, and everyone else may read only their own.
/// </para>
///
/// <para>
/// Super admin is granted here rather than left to ride the name-matched keys. An installation
/// that normalises its grants ties those keys to its own feature sets, so a super admin with no
/// row of its own matches no name and the record would otherwise be out of reach entirely.
/// </para>
/// </summary>
public static class MentalHealthAccess
{
    /// <summary>
    /// Any holder of the view key reads every record, whatever their authority level. A null viewer
    /// id never equals a subject id, so an anonymous viewer can read only through the key or super
    /// admin.
    /// </summary>
    public static bool Reads(bool holdsViewKey, bool viewerIsSuperAdmin,
                             int? viewerUserId, int subjectUserId)
        => holdsViewKey || viewerIsSuperAdmin || viewerUserId == subjectUserId;

    /// <summary>Recording a check or a status change is the change key or super admin, on a
    /// record they may read.</summary>
    public static bool Changes(bool holdsChangeKey, bool holdsViewKey, bool viewerIsSuperAdmin,
                               int? viewerUserId, int subjectUserId)
        => (holdsChangeKey || viewerIsSuperAdmin)
           && Reads(holdsViewKey, viewerIsSuperAdmin, viewerUserId, subjectUserId);
}
