/*
 * Turns funding DTOs into display rows for payment grids. DirectCreditClaimRow copies its text
 * from a DirectCreditClaimDto once, in its constructor, while GstReportRow formats its
 * GstReport.Line on each property read. Each formatted column has a raw Sort value beside it, so
 * grids sort by number or date rather than by text.
 */
using System.Linq;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Payments
{
    /// <summary>One claim under <em>Direct credit</em>: its invoice, its bank row and its route.</summary>
    public sealed class DirectCreditClaimRow
    {
        public DirectCreditClaimRow(DirectCreditClaimDto source)
        {
            Source = source;
            BankRow = source.BankRowLabel;
            RouteWord = source.RouteWord;
            Client = source.ClientName;
            ClientSub = source.ServiceCode + " · " + source.Purpose;
            Invoice = ClaimRules.Name(source.InvoiceNumber, source.ClaimId);
            Period = FundingText.Range(source.ServiceStart, source.ServiceEnd);
            // A claim with a null BankAccount shows "No bank row" instead of an empty cell.
            Account = source.BankAccount ?? "No bank row";
            // Blank parts are left out, so particulars "Rent", a blank code and reference "R12"
            // give "Rent · R12". If all three are blank the result is an empty string.
            AccountSub = string.Join(" · ",
                new[] { source.Particulars, source.Code, source.Reference }.Where(s => !string.IsNullOrWhiteSpace(s)));
            Amount = FundingText.Cents(source.Invoiced);
            // The DirectToIrd route takes precedence, so its subtitle never shows GST. Otherwise
            // the GST amount appears only for GST-registered payees.
            AmountSub = source.Route == DirectCreditRoute.DirectToIrd
                ? "to IRD, on the contractor's behalf"
                : source.PayeeGstRegistered ? "GST " + FundingText.Cents(source.Gst) : "no GST";
        }

        /// <summary>The DTO behind this row.</summary>
        public DirectCreditClaimDto Source { get; }

        public int Id => Source.ClaimId;

        public string BankRow { get; }

        public string RouteWord { get; }

        public string Client { get; }

        public string ClientSub { get; }

        public string Invoice { get; }

        public string Period { get; }

        /// <summary>Key for sorting the period — the ordinal of its start date.</summary>
        public int PeriodSort => FundingText.Ordinal(Source.ServiceStart);

        public string Account { get; }

        public string AccountSub { get; }

        public string Amount { get; }

        public string AmountSub { get; }

        /// <summary>The Invoiced amount, for a decimal sort.</summary>
        public decimal AmountSort => Source.Invoiced;
    }

    /// <summary>One GST report row: its category, its claims, its amounts and its GST.</summary>
    public sealed class GstReportRow
    {
        private readonly GstReport.Line _line;

        public GstReportRow(GstReport.Line line)
        {
            _line = line;
        }

        /// <summary>
        /// The row is keyed by its category name, so two lines with the same category would get the
        /// same Id.
        /// </summary>
        public string Id => _line.Category;

        public string Category => _line.Category;

        /// <summary>
        /// N0 groups thousands and shows no decimals.
        /// </summary>
        public string Claims => _line.Claims.ToString("N0");

        public decimal ClaimsSort => _line.Claims;

        public string Amount => FundingText.Cents(_line.Amount);

        public decimal AmountSort => _line.Amount;

        public string ExcludingGst => FundingText.Cents(_line.ExcludingGst);

        public decimal ExcludingGstSort => _line.ExcludingGst;

        public string Gst => FundingText.Cents(_line.Gst);

        public decimal GstSort => _line.Gst;
    }
}
