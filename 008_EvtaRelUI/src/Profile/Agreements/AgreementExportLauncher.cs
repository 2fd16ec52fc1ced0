namespace EvtaRel.UI.Profile.Agreements;

/// <summary>The address of an agreement record's print view, shared so every opener lands on the same address and pops out the same way.</summary>
public static class AgreementExportLauncher
{
    /// <summary>The relative address of an agreement record.</summary>
    public static string Route(int clientId, int agreementId) =>
        $"/people/{clientId}/agreements/{agreementId}/export";

    /// <summary>Opens the record's print view — in its own window where the popout knows how, a navigation where it does not.</summary>
    public static void Open(EvtaRel.UI.Services.IRecordPopout popout, Microsoft.AspNetCore.Components.NavigationManager nav, int clientId, int agreementId, string clientName)
    {
        var route = Route(clientId, agreementId);
        // Where the popout cannot open its own window, the same route is opened by navigation in
        // the current window.
        if (popout.CanPopOut)
        {
            // The window title joins a fixed prefix with the person's name, for example "Service
            // agreement · Sam".
            popout.OpenPage(route, "Service agreement · " + clientName);
            return;
        }
        nav.NavigateTo(route);
    }
}
