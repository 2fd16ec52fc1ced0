namespace Raldalio.Application.Interfaces;

/// <summary>
/// The things the service-reports, incident-reports and complaints-reports registers show. Kept separate from <see
/// cref="IFormSendingService"/> because these are the things the person being registered has phoned or emailed in,
/// written on the form themselves — not something the company sent, so they belong wherever a manager reads people.
///
/// This reads what was already written, in full. The discipline of auditing every masked read with a
/// reason applies to the things the starter's own forms hold about a *worker's personal* details, not to this.
/// </summary>
public interface IFormRegisterReads
{
    /// <summary>
    /// Full, unmasked rows of what people themselves reported. The cancellation token lets a long
    /// register read stop early.
    /// </summary>
    Task<IReadOnlyList<Core.Forms.IncidentRegisterRow>> IncidentsAsync(CancellationToken ct);

    /// <summary>
    /// Reads complaints the same way as IncidentsAsync. Both are kept apart from the sending
    /// service because nothing here was sent by the company.
    /// </summary>
    Task<IReadOnlyList<Core.Forms.ComplaintRegisterRow>> ComplaintsAsync(CancellationToken ct);
}
