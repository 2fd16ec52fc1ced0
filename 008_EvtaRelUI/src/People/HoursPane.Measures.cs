/*
 * Per-row tests and amounts over client hour lines and staff hour rows. The bool measures pick
 * which rows a tile counts, and the double measures give the hours it adds up. Short, under and
 * over hours all come from DifferenceHours clamped at zero, and a null difference counts as 0.
 */
using System;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace EvtaRel.UI.People
{
    public partial class HoursPane
    {
        // ── Row measures the totals tiles count and sum ───────────────────────

        private static double CancelledHours(ApptPeopleHoursLineDto r) => r.CancelledHours;
        private static double NotClaimedHours(ApptPeopleHoursLineDto r) => r.CancelledNotChargedHours;
        private static bool IsShort(ApptPeopleHoursLineDto r) => r.Status is ClientHoursStatus.Short or ClientHoursStatus.WellShort;
        /// <summary>
        /// A negative difference is the shortfall: −2.5 gives 2.5 hours, while +1.0 or null gives
        /// 0.
        /// </summary>
        private static double ShortHours(ApptPeopleHoursLineDto r) => Math.Max(0, -(r.DifferenceHours ?? 0));
        private static bool HasNoMatch(ApptPeopleHoursLineDto r) => r.Matches.Count == 0;

        private static bool DidNotAttend(ApptPeopleHoursStaffDto r) => r.NotAttendedHours > 0;
        private static double NotPaidHours(ApptPeopleHoursStaffDto r) => r.NotAttendedHours;
        // Sick hours are null when the worker's pay details are not shown.
        private static bool HasPayDetails(ApptPeopleHoursStaffDto r) => r.SickHours is not null;
        /// <summary>
        /// Comparing a null SickHours with 0 gives false, so a row without pay details is never
        /// counted as off sick.
        /// </summary>
        private static bool IsOffSick(ApptPeopleHoursStaffDto r) => r.SickHours > 0;
        private static double SickHours(ApptPeopleHoursStaffDto r) => r.SickHours ?? 0;
        private static bool IsUnder(ApptPeopleHoursStaffDto r) => r.Status is StaffHoursStatus.Under or StaffHoursStatus.UnderRosteredBoth;
        private static double UnderHours(ApptPeopleHoursStaffDto r) => Math.Max(0, -(r.DifferenceHours ?? 0));
        private static bool IsOver(ApptPeopleHoursStaffDto r) => r.Status == StaffHoursStatus.Over;
        /// <summary>
        /// Only a positive difference counts: +1.5 gives 1.5, while −2 or null gives 0.
        /// </summary>
        private static double OverHours(ApptPeopleHoursStaffDto r) => Math.Max(0, r.DifferenceHours ?? 0);
    }
}
