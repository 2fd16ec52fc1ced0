using Raldalio.Application.DTOs.Users;

namespace Raldalio.Application.Interfaces
{
    /// <summary>
    /// User lifecycle management service interface.
    /// Handles deactivation, reactivation, termination, and employment management.
    /// </summary>
    public interface IUserLifecycleService
    {
        /// <summary>
        /// The lifecycle actions below take the user's int id. Terminating needs a reason, and
        /// undoing a termination is allowed only within the window set by
        /// TerminationUndoWindowHours.
        /// </summary>
        Task DeactivateUserAsync(int id);
        Task ReactivateUserAsync(int id);
        Task TerminateUserAsync(int id, string reason);

        /// <summary>
        /// Undo a termination within 24 hours — Employment back to IsActive=true, Entity
        /// va.IsDeleted=false (the Entity underlying an inactive staff member is EntityIsDeleted=true
        /// by default), TeamMembership IsDeleted=true → false, label back to IsActive=false (not
        /// terminated), audit StaffTerminated → TerminationUndone. Login access stays off — the
        /// separate Activate AccessToSystem step restores it. Outside the 24h window a rollback is
        /// blocked at the service layer. Widen the cutoff via st.Parameters 'TerminationUndoWindowHours'.
        /// The optional primaryTeamId backs declaring a primary team when the record on
        /// file had none — the same rule as reinstating access, so the access gate never names the very
        /// permission reinstating it needs.
        /// </summary>
        Task UndoTerminationAsync(int id, int? primaryTeamId = null);

        /// <summary>
        /// A termination can be requested ahead of its effective date and is only carried out once
        /// ConfirmTerminationAsync is called.
        /// </summary>
        Task RequestTerminationAsync(int id, DateTime effectiveDate, string reason);
        Task ConfirmTerminationAsync(int id);
        /// <summary>
        /// Withdrawing a requested termination needs both an enumerated reason and a free-text
        /// note.
        /// </summary>
        Task CancelTerminationAsync(int id, Raldalio.Core.Enums.TerminationWithdrawalReason reason, string note);

        /// <summary>
        /// Re-hires a person who has left, as a NEW employment. They owe every
        /// prior one, and which role, team, position and split they resume them in is recorded on the
        /// new employment, not taken as the new employment's own.
        ///
        /// Never reuses the record they left: their ServiceAgreement, TeamMembership and Rating rows
        /// stand as they were, and the re-hire's own get new ids.
        /// </summary>
        Task RehireAsync(int id, RehireRequest request);

        /// <summary>
        /// The client ends client service (general staff): StaffClients end=now, StaffClientRatings
        /// candidate→close, KindPatterns deleted, CaseLoads → Finished. Records stay — auditable
        /// after-the-fact reports use the end-stamped data.
        /// </summary>
        Task ExitClientServiceAsync(int id);
    }
}
