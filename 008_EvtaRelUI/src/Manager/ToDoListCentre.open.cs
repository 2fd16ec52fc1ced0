using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using EvtaRel.UI.Forms.Surveys;
using EvtaRel.UI.Appointments.Own;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Services;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Manager;

// Opening a row: an exit approval opens in the editor on this page, a survey through the survey
// invites, an own invoice in its panel, and anything else by its route, unless this host cannot
// open that route.
public partial class ToDoListCentre
{
    private async Task OpenAsync(ToDoListRow row)
    {
        _refusal = null;
        _notSaved = null;
        // Checked in order: an exit, a survey, an own invoice, a row this host cannot open, then
        // the route. A row that matches more than one takes the first.
        if (row is { ExitDocumentId: int document, ExitServiceLineId: int line })
        {
            await OpenExitAsync(row, document, line);
            return;
        }
        if (row.SurveySendId is int send)
        {
            await Surveys.OpenAsync(Api, send);
            return;
        }
        if (row.OwnInvoiceId is int invoice)
        {
            _ownInvoice = new OwnInvoiceSlide(invoice);
            return;
        }
        if (Elsewhere(row))
        {
            _refusal = HostPlaces.ElsewhereSaid(row.What);
            return;
        }
        // forceLoad is false, so this stays a client-side navigation within the app.
        Nav.NavigateTo(row.Route, forceLoad: false);
    }

    // A row this host cannot open: not a line, a survey or an exit, and a route the host does not open.
    private bool Elsewhere(ToDoListRow row) =>
        !ToDoListQueues.IsLine(row)
        && row is not { SurveySendId: not null }
        && row is not { ExitDocumentId: not null, ExitServiceLineId: not null }
        && !Places.Opens(row.Route);

    private async Task OpenExitAsync(ToDoListRow row, int document, int line)
    {
        try
        {
            // Awaited first, so the editor gets the real exit rights and not the defaults.
            await _permissionsRead;
            UserDetailDto? user = await Api.GetUserByIdAsync(row.ClientId);
            ServiceLineDetailDto? detail;
            try
            {
                detail = await Api.GetServiceLineByIdAsync(line);
            }
            catch (ApiException exception) when (exception.StatusCode == HttpStatusCode.Forbidden)
            {
                _refusal = "Your position does not include reading service lines, so this exit cannot open here. An administrator can add it to your position.";
                StateHasChanged();
                return;
            }
            if (user is null || detail is null)
            {
                RefuseExit();
                return;
            }
            // The exit's own line first, then the rest of the client's funding when it can be read.
            IReadOnlyList<ServiceLineListDto> lines = new[] { detail };
            // The full funding list is extra. If it cannot be read, the exit still opens with its
            // own line alone.
            try
            {
                List<ServiceLineListDto> funding =
                    await Api.GetServiceLinesForClientAsync(detail.ServiceClientId)
                    ?? new List<ServiceLineListDto>();
                // The exit's line comes first and is not repeated: its copy in the funding list is
                // left out by Id.
                lines = new[] { detail }.Concat(funding.Where(l => l.Id != detail.Id)).ToList();
            }
            catch
            {
                // Keep the exit's own line usable without the full list.
            }
            await _editor!.SetServiceContextAsync(detail.ServiceClientId, lines);
            _editor.SetServiceDocuments(detail.Id, detail.Documents, detail.Holds);
            _editor.CanApproveExits = _canApproveExits;
            _editor.IsAdministrator = _isAdmin;
            _editor.CanExitServices = _canExitServices;
            _editor.CanWithdrawExits = _canWithdrawExits;
            _editor.CanEditRecords = user.CanEdit;
            await _editor.LoadDepositForExitAsync(detail.ServiceClientId);
            // Open returning false means the document is no longer one this editor can show.
            if (!_editor.Open(user, $"view:authorisation:{document}")) RefuseExit();
        }
        catch (Exception exception)
        {
            _refusal = exception.ToUserMessage();
        }
        StateHasChanged();
    }

    private void RefuseExit()
    {
        // What was asked has changed underneath the list, so the answer is a reload.
        _refusal = "It may have been withdrawn or approved since the list was built. Reload the list to see where it stands.";
    }
}
