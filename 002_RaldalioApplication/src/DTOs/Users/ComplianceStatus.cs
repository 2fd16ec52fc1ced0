/*
 * Five compliance states, running from Valid at zero to NotSet at four.
 */
using Raldalio.Application.Interfaces;

namespace Raldalio.Application.DTOs.Users;

public enum ComplianceStatus
{
    Valid,
    ExpiringSoon,
    ExpiringUrgent,
    Expired,
    NotSet
}
