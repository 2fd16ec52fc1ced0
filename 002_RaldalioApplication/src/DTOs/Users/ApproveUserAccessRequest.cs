/*
 * Carries a list of field names, as strings, for an access-approval request.
 */
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Users;

public record ApproveUserAccessRequest(List<string> FieldsToApply);
