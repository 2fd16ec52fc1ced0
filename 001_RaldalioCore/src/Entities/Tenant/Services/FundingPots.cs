using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Core.Entities.Tenant.Services;

/// <summary>
/// A derived view of one service document's funding pots - not held per line,
/// worked out from the documents and their claims on demand.
/// </summary>
public readonly record struct FundingPots
{
	public decimal AnnualAllocation { get; init; }

	public decimal AdminPercentage { get; init; }

	public decimal AdminSetAside { get; init; }

	public decimal Spendable { get; init; }

	public decimal SupportSpent { get; init; }

	public decimal AdminSpent { get; init; }

	public decimal SupportMoved { get; init; }

	public decimal AdminMoved { get; init; }

	public decimal SupportCarriedOn { get; init; }

	/// <summary>
	/// The part of the carried-on support that falls below zero.
	/// </summary>
	public decimal SupportCarriedOnBelowZero => AdjustmentRules.CarriedOnBelowZero(SupportLeft, SupportCarriedOn);

	/// <summary>
	/// Support left: what is spendable, plus what was moved in, less what was spent.
	/// </summary>
	public decimal SupportLeft => Spendable + SupportMoved - SupportSpent;

	/// <summary>
	/// Admin left works like support left: set-aside plus moved in, less spent. It goes negative
	/// when overspent.
	/// </summary>
	public decimal AdminLeft => AdminSetAside + AdminMoved - AdminSpent;

	/// <summary>
	/// Whether either pot is overspent by more than <see cref="OverspendTolerance"/>.
	/// </summary>
	public bool IsOverspent => SupportLeft + SupportCarriedOnBelowZero < -OverspendTolerance || AdminLeft < -OverspendTolerance;

	/// <summary>
	/// How far a pot may go below zero before it counts as overspent.
	/// </summary>
	public const decimal OverspendTolerance = 1;

	/// <summary>
	/// The moved amounts default to all zero, so a document with no recorded moves can omit them.
	/// </summary>
	public static FundingPots? For(
		ServiceDocument document,
		ServiceLineFunding? funding,
		FundingMoved moved = default)
	{
		// Only funding-administration documents with a positive allocation have pots; anything
		// else, including a null document, gives null rather than empty pots.
		if (document == null
				|| document.DocumentType != ServiceDocumentType.ServiceAuthorization
				|| document.AnnualAllocation <= 0)
		{
			return null;
		}

		var allocation = (decimal)document.AnnualAllocation;
		// The admin percentage is the one in force on the document's effective date, so a rate
		// change later in the year does not alter this document's set-aside.
		var adminPercentage = AdminPercentageAt(funding, EffectiveDateOf(document));
		// Rounded to cents, midpoint away from zero. Example: allocation 12,345.67 at 7.5% gives
		// 925.92525, which is set aside as 925.93.
		var adminSetAside = decimal.Round(
			allocation * adminPercentage / 100m,
			2,
			MidpointRounding.AwayFromZero);

		var support = 0m;
		var admin = 0m;
		// Claims that do not draw down funding are skipped entirely; the rest go to the admin pot
		// when flagged as an administration fee, otherwise to support.
		foreach (var claim in document.Claims)
		{
			if (!claim.DrawsDownFunding)
				continue;
			if (claim.AdministrationFee)
				admin += claim.BudgetAmount;
			else
				support += claim.BudgetAmount;
		}

		// Spendable is the allocation less the set-aside, so the two pots always add back to the
		// allocation. Moved spending joins support spent before rounding.
		return new FundingPots
		{
			AnnualAllocation = allocation,
			AdminPercentage = adminPercentage,
			AdminSetAside = adminSetAside,
			Spendable = allocation - adminSetAside,
			SupportSpent = decimal.Round(support + moved.Spent, 2, MidpointRounding.AwayFromZero),
			AdminSpent = decimal.Round(admin, 2, MidpointRounding.AwayFromZero),
			SupportMoved = moved.Support,
			AdminMoved = moved.Administration,
			SupportCarriedOn = moved.CarriedOn,
		};
	}

	/// <summary>
	/// The administration percentage in effect on the given date, or zero.
	/// </summary>
	public static decimal AdminPercentageAt(ServiceLineFunding? funding, DateTime onDate)
		=> funding?.EffectiveAdminPercentage(onDate) ?? 0;

	/// <summary>
	/// An effective date left at DateTime.MinValue counts as unset, and the start date is used
	/// instead.
	/// </summary>
	public static DateTime EffectiveDateOf(ServiceDocument document) =>
		document.EffectiveDate > DateTime.MinValue ? document.EffectiveDate : document.StartDate;
}
