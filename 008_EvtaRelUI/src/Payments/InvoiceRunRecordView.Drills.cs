/*
 * Loads the claims or the shifts behind one invoice line for a drill-down view, and declares the
 * confirmation and view choices this component switches between. Each loader clears the previous
 * error, shows a loading indicator, fetches from the API and maps the result into rows. On failure
 * it stores a user-facing message instead, and it always clears the indicator afterwards.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaRel.UI.Payments;

public partial class InvoiceRunRecordView : ComponentBase, IDisposable
{
    private async Task LoadClaimsAsync(InvoiceLineRow row)
    {
        _error = null;
        _drillLoading = new GridLoading("Loading what is behind this line", null);
        // Re-render before the await so the loading indicator is visible while the request is
        // pending.
        StateHasChanged();
        try
        {
            var claims = await Api.GetInvoiceLineClaimsAsync(row.Id);
            _claims = claims.Select(c => new InvoiceClaimRow(c)).ToList();
            // Freshness is marked only after a successful load; a thrown call skips this line.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
        }
        finally
        {
            // Clearing in finally means a failed request cannot leave the indicator stuck on
            // screen.
            _drillLoading = null;
            StateHasChanged();
        }
    }

    private async Task LoadShiftsAsync(InvoiceLineRow row)
    {
        _error = null;
        _drillLoading = new GridLoading("Loading the shifts behind this line", null);
        StateHasChanged();
        try
        {
            var breakdown = await Api.GetInvoiceLineShiftsAsync(row.Id);
            // A null breakdown yields an empty shift list rather than null, so the shift grid
            // still has rows to bind to.
            _shifts = breakdown?.Shifts.Select(s => new InvoiceShiftRow(s)).ToList() ?? new List<InvoiceShiftRow>();
            _breakdown = breakdown == null ? null : new InvoiceLineBreakdown(breakdown);
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
        }
        finally
        {
            _drillLoading = null;
            StateHasChanged();
        }
    }

    private enum Confirm
    {
        /// <summary>
        /// As the first member, None is the enum's default value.
        /// </summary>
        None,
        Invoice,
        TopUp,
        CatchUp,
        Discard,
        Reinvoice,
        Dates,
        Amount,
        WriteOffBank
    }

    private enum View
    {
        Lines,
        LeftOut,
        // The run's claim lines, which the Lines tab shows: the view a run opens on.
        Claims = Lines
    }
}
