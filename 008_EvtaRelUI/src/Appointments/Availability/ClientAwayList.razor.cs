/*
 * Holds the parameters and derived values for a list of a client's weekly and away availability
 * entries, all read from the Availability and Centre parameters. It includes the centre-local
 * today, the entry count, whether a cancel-visits action applies, the series in the selected key,
 * and button wording that switches when changes must be asked for.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Raldalio.Application.DTOs.AppointmentCentre;
using M = Raldalio.Client.Appointments.AvailabilityWords;


namespace EvtaRel.UI.Appointments.Availability
{
    public partial class ClientAwayList : ComponentBase
    {
        [Parameter, EditorRequired] public ApptAvailabilityDto Availability { get; set; }
        [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; }
        [Parameter] public string? SelectKey { get; set; }
        [Parameter] public EventCallback<string> OnOpen { get; set; }
        [Parameter] public EventCallback<string> OnEdit { get; set; }
        [Parameter] public EventCallback<string> OnCancelVisits { get; set; }
        [Parameter] public EventCallback<string> OnRemove { get; set; }
        [Parameter] public EventCallback<int> OnStop { get; set; }

        [Parameter] public string? ProblemKey { get; set; }
        [Parameter] public string? Problem { get; set; }

        /// <summary>The busy row, and so the busy accessibility state, while an ask is waiting.</summary>
        [Parameter] public string? BusyKey { get; set; }


        /// <summary>The centre's own today.</summary>
        private DateTime Today => Centre.Now.Date;

        /// <summary>
        /// Weekly and away entries counted together, so two weekly and one away give 3.
        /// </summary>
        private int Count => Availability.Weekly.Count + Availability.Away.Count;

        /// <summary>
        /// True only when changes are allowed and at least one away entry has a block reason and a
        /// positive Cancellable count for its BookedInside value.
        /// </summary>
        private bool OffersCancel => Availability.CanChange
            && Availability.Away.Any(a => a.BlockReasonId.HasValue
                && M.Cancellable(a.BookedInside) > 0);

        private int? SelectedSeries => Raldalio.Client.Appointments.AvailabilityKeys.SeriesOf(SelectKey);

        /// <summary>
        /// A null value makes Blazor leave the attribute out entirely, so it is present only while
        /// busy.
        /// </summary>
        private static string? Off(bool busy) => busy ? "true" : null;

        /// <summary>
        /// The same button either way, only what it calls itself changing.
        /// </summary>
        private string Act(string what) => Availability.CanAsk ? what switch
        {
            "Edit" => "Ask to change",
            "Stop" => "Ask to stop",
            "Remove" => "Ask to remove",
            _ => what,
        } : what;
    }
}
