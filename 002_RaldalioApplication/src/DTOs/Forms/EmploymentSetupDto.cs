/*
 * Immutable record of setup state: a ready flag and problem text, offer and agreement titles with
 * optional numbers, fields to ask, and approval details.
 */
using System.Collections.Generic;
using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms
{
    public sealed record EmploymentSetupDto
    {
        public bool Ready { get; init; }
        public string Problem { get; init; }

        public string OfferTitle { get; init; }
        public int? OfferNumber { get; init; }
        public string AgreementTitle { get; init; }
        public int? AgreementNumber { get; init; }

        /// <summary>
        /// Only this list defaults to a non-null value; the strings stay null unless set.
        /// </summary>
        public List<EmploymentField> Asks { get; init; } = new();

        public bool MayApprove { get; init; }
        public string ApprovalLine { get; init; }
    }
}
