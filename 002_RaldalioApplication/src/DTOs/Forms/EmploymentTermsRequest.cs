/*
 * Positional record of employment terms; every member is nullable, so any term may be absent.
 */
using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms
{
    public sealed record EmploymentTermsRequest(
        decimal? PayRate,
        decimal? HoursAWeek,
        EmploymentKind? Kind,
        string ReportsTo,
        string PlaceOfWork,
        System.DateTime? AcceptBy);
}
