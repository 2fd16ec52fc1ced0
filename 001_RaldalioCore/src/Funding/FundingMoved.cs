namespace Raldalio.Core.Funding;

using Raldalio.Core.Enums;

/// <summary>
/// What the Funding tab adds up on a row's two detail lines.
/// </summary>
public readonly record struct FundingMoved(decimal Support, decimal Administration, decimal Spent = 0m, decimal CarriedOn = 0m)
{
    /// <summary>
    /// Over one date range: adjustments that change what the service authorisation holds. None of
    /// them counts as undone.
    /// </summary>
    public static FundingMoved From(IEnumerable<(decimal Amount, AdjustmentMovement Movement)> legs) =>
        From(legs.Select(l => (l.Amount, l.Movement, Removed: false)));

    /// <summary>
    /// The period's legs, each flagged when it has been undone. An undone leg comes off Spent; a
    /// negative return to Administration is counted in its own pile; everything else is Support,
    /// and a carry-on also comes off CarriedOn.
    /// </summary>
    public static FundingMoved From(IEnumerable<(decimal Amount, AdjustmentMovement Movement, bool Removed)> legs)
    {
        var support = 0m;
        var administration = 0m;
        var spent = 0m;
        var carriedOn = 0m;
        foreach (var (amount, movement, removed) in legs)
        {
            // An undone leg is not there any more, whatever it once did.
            if (removed)
            {
                // Subtracting the amount reverses the leg's sign, so an undone leg of 100 shows as
                // −100 on Spent and adds nothing to Support or Administration.
                spent -= amount;
                continue;
            }
            // Its own pile for as long as the amendment stands.
            if (movement == AdjustmentMovement.ReturnAdministration && amount < 0)
            {
                // Only a negative return to Administration lands here; a zero or positive one
                // falls through and is counted as Support.
                administration += amount;
                continue;
            }
            // Every leg that is neither undone nor a negative administration return counts as
            // Support, carry-ons included.
            support += amount;
            if (movement == AdjustmentMovement.CarryOn)
            {
                // What was carried over stops being unspent where it was written.
                carriedOn -= amount;
            }
        }

        // With no legs at all every pile is zero.
        return new FundingMoved(support, administration, spent, carriedOn);
    }
}
