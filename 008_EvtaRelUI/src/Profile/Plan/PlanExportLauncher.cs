using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Plan;

/// <summary>
/// Printing an assessment, behind the assessment button.
/// </summary>
public static class PlanExportLauncher
{
    /// <summary>
    /// The assessment export route.
    /// </summary>
    public static string Route(int clientId, int assessmentId) =>
        $"/people/{clientId}/assessment/{assessmentId}/export";

    /// <summary>
    /// Opens the export of one assessment. It uses a separate window where one can open, and
    /// otherwise navigates there in place.
    /// </summary>
    public static void Open(
        IRecordPopout popout,
        NavigationManager nav,
        int clientId,
        int assessmentId,
        string clientName)
    {
        var route = Route(clientId, assessmentId);

        // Where it can, the export goes to its own window, and the person's
        // record stays where it is.
        if (popout.CanPopOut)
        {
            popout.OpenPage(route, "Assessment · " + clientName);
            return;
        }

        // Without pop-out support, the record page is left for the export.
        nav.NavigateTo(route);
    }
}
