using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>A priced run, head by head: the hours or kilometres of each, and what each comes to.</summary>
public readonly record struct SupportBreakdown(
    decimal DirectSupportHours, decimal DirectSupportCost,
    decimal CoordinationHours, decimal CoordinationCost,
    decimal SleepoverHours, decimal SleepoverCost,
    decimal PublicHolidayHours, decimal PublicHolidayCost,
    decimal MileageKm, decimal MileageCost,
    decimal ConsumablesCost, int Weeks);

/// <summary>The money for a run of a plan, with the heads it came in.</summary>
public readonly record struct SupportClaim(
    decimal Amount, string Workings, bool MileageWasCapped, SupportBreakdown Breakdown);

/// <summary>What a run is worked out to be worth, head by head, with the workings in words.</summary>
public static class SupportClaimCalculator
{
    /// <summary>The divisor applied to the sleepover rates to price an hour of sleepover.</summary>
    public const decimal SleepoverDivisor = 8m;

    /// <summary>Price the run, every head of it, or null when there is nothing to
    /// charge — no chargeable coordination time, no direct support and no sleepover.</summary>
    public static SupportClaim? Price(SupportWork work, SupportRates rates)
    {
        var (breakdown, mileageCapped) = Compute(work, rates);

        // Mileage, public holiday time and consumables alone do not make a claim. With none of
        // these three heads priced, the run is dropped even when those other heads have a cost.
        if (breakdown.CoordinationHours <= 0
            && breakdown.DirectSupportHours <= 0
            && breakdown.SleepoverHours <= 0)
            return null;

        // Worked out from the breakdown's own mileage, which is what was actually charged
        // — a cap is what says why.
        var whereTheMoneyIsFrom = DescribeParts(
            work with { MileageKm = breakdown.MileageKm },
            rates.IncludedCoordinationHours, mileageCapped, rates.Consumables > 0);

        // The total is rounded again here because it sums heads that were each rounded already.
        // Consumables were never rounded on their own.
        return new SupportClaim(Total(breakdown), whereTheMoneyIsFrom, mileageCapped, breakdown);
    }

    /// <summary>The sum of the priced heads, rounded to the cent.</summary>
    public static decimal Total(SupportBreakdown b) =>
        Math.Round(
            b.DirectSupportCost + b.CoordinationCost + b.SleepoverCost + b.PublicHolidayCost
                + b.MileageCost + b.ConsumablesCost,
            2, MidpointRounding.AwayFromZero);

    /// <summary>The worked amount, and nothing else.</summary>
    public static decimal Amount(SupportWork work, SupportRates rates) =>
        Total(Compute(work, rates).Breakdown);

    /// <summary>Every head of the price, with its hours or its kilometres.</summary>
    public static SupportBreakdown Breakdown(SupportWork work, SupportRates rates) =>
        Compute(work, rates).Breakdown;

    /// <summary>The price, and whether the kilometres were capped. <c>MaxMileage</c> is a
    /// weekly allowance, so the cap scales with the weeks claimed — five weeks of cap at
    /// 200 km is 1,000 km.</summary>
    private static (SupportBreakdown Breakdown, bool MileageCapped) Compute(SupportWork work, SupportRates rates)
    {
        // Review hours are billed as direct support.
        var direct = work.DirectHours + work.ReviewHours;

        // Coordination is an allowance per week, not a pool — hours up to it are the
        // funder's to pay, and only the surplus is billed.
        var coordination = ChargeableCoordination(work, rates.IncludedCoordinationHours);
        // A negative surplus means the allowance was not used up. It is floored here so it never
        // credits the claim, and the test in Price then treats it as nothing to charge.
        if (coordination < 0) coordination = 0m;

        var km = work.MileageKm;
        var cappedOut = false;
        // The cap is weekly, so it grows with the weeks claimed. With zero weeks the cap is 0 and
        // any kilometres are capped to nothing, unless MaxMileage is 0, which means no cap at all.
        var cap = rates.MaxMileage * work.Weeks;
        if (rates.MaxMileage != 0 && km > cap)
        {
            km = cap;
            cappedOut = true;
        }

        var breakdown = new SupportBreakdown(
            DirectSupportHours:   direct,
            DirectSupportCost:    Round(direct * rates.DirectSupport),
            CoordinationHours:    coordination,
            CoordinationCost:     Round(coordination * rates.Coordination),
            SleepoverHours:       work.SleepoverHours,
            SleepoverCost:        Round(work.SleepoverHours * (rates.Sleepover / SleepoverDivisor)),
            PublicHolidayHours:   work.PublicHolidayHours + work.PublicHolidaySleepoverHours,
            PublicHolidayCost:    Round(work.PublicHolidayHours * rates.PublicHoliday)
                               + Round(work.PublicHolidaySleepoverHours * (rates.PublicHolidaySleepover / SleepoverDivisor)),
            MileageKm:            km,
            MileageCost:          Round(km * rates.Mileage),
            ConsumablesCost:      rates.Consumables * work.Weeks,
            Weeks:                work.Weeks);

        return (breakdown, cappedOut);
    }

    private static decimal Round(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    /// <summary>The run priced, in words — <i>12 hrs direct · 4 hrs coordination above the
    /// 2 hrs included · 2 sleepovers at the rate ÷ 8 · 180 km mileage, capped</i> — so a lead
    /// can say where the money comes from. Coordination is worked against the weeks claimed,
    /// because the allowance is weekly.</summary>
    public static string DescribeParts(SupportWork work, decimal includedCoordinationHours,
        bool mileageCapped, bool consumablesCharged)
    {
        var parts = new List<string>();

        var direct = work.DirectHours + work.ReviewHours;
        if (direct > 0) parts.Add(
            Hours(direct) + " direct"
            + (work.ReviewHours > 0 ? " (incl. " + Hours(work.ReviewHours) + " SLF review)" : string.Empty));

        // Both figures are scaled by the weeks claimed. Three weeks at 2 hrs a week includes 6
        // hrs, so 10 coordination hours leave 4 chargeable.
        var included = includedCoordinationHours * work.Weeks;
        var chargeable = ChargeableCoordination(work, includedCoordinationHours);
        if (chargeable > 0) parts.Add(Hours(chargeable) + " coordination above the " + Hours(included) + " included");

        // This mirrors SleepoverDivisor in its wording. If that constant changes, the text here
        // must change with it.
        if (work.SleepoverHours > 0) parts.Add(Nights(work.SleepoverHours, "sleepover") + " at the rate ÷ 8");
        if (work.PublicHolidayHours > 0) parts.Add(Hours(work.PublicHolidayHours) + " public holiday at its own rate");
        if (work.PublicHolidaySleepoverHours > 0)
            parts.Add(Nights(work.PublicHolidaySleepoverHours, "public holiday sleepover") + " at the rate ÷ 8");

        // Price passes in the kilometres after the cap, so the wording shows what was charged. For
        // example, 250 km over a 200 km cap reads "200 km mileage, capped".
        if (work.MileageKm > 0) parts.Add(Number(work.MileageKm) + " km mileage" + (mileageCapped ? ", capped" : ""));

        // Consumables are described only for positive weeks, matching the cost, which is zero for
        // zero weeks.
        if (consumablesCharged && work.Weeks > 0) parts.Add("consumables " + Count(work.Weeks, "wk"));

        return string.Join(" · ", parts);
    }

    /// <summary>Coordination against the weeks claimed. The remainder is what the claim
    /// bills — negative when the customer is under its included hours.</summary>
    private static decimal ChargeableCoordination(SupportWork work, decimal includedPerWeek) =>
        work.CoordinationHours - includedPerWeek * work.Weeks;

    /// <summary>True when the run has any coordination hours.</summary>
    public static bool AppointmentsStillNeedMarking(SupportWork work) =>
        work.CoordinationHours > 0;

    /// <summary>Administration as a percentage of what was claimed in a period, rounded to
    /// the cent. Null when the percentage is not positive or the amount comes to less than
    /// a dollar.</summary>
    public static SupportClaim? PriceAdministration(decimal claimedInPeriod, decimal percentage, int weeks)
    {
        if (percentage <= 0) return null;

        // The fee is rounded to the cent before it is tested against the one-dollar floor. 2% of
        // $49.99 is $0.9998, which rounds to $1.00 and is kept.
        var amount = Math.Round(claimedInPeriod * percentage / 100m, 2, MidpointRounding.AwayFromZero);
        if (amount < 1m) return null;

        // An administration claim has no heads, so its breakdown is all zeros, with zero weeks.
        return new SupportClaim(amount,
            DescribeAdministration(percentage, claimedInPeriod, weeks),
            false, default);
    }

    /// <summary>Where the administration fee comes from, the way
    /// <see cref="DescribeParts"/> does for coordination time.</summary>
    public static string DescribeAdministration(decimal percentage, decimal claimedInPeriod, int weeks)
    {
        // Weeks of zero or fewer are worded as a one-off charge, not as a span of weeks.
        var span = weeks == 1 ? "1 week" : weeks > 0 ? weeks + " weeks" : "one-off";

        return Number(percentage) + "% of " + Money(claimedInPeriod) + " claimed, " + span;
    }

    /// <summary>What was claimed behind an administration amount, or zero when the
    /// percentage is not positive.</summary>
    public static decimal ClaimedBehind(decimal amount, decimal percentage) =>
        percentage <= 0 ? 0 : Math.Round(amount * 100m / percentage, 2, MidpointRounding.AwayFromZero);

    private static string Hours(decimal h) => Number(h) + " hrs";
    /// <summary>
    /// Appends "s" unless the count is exactly 1, so zero reads as plural: 0 wks.
    /// </summary>
    private static string Count(int n, string noun) => n + " " + noun + (n == 1 ? string.Empty : "s");

    /// <summary>Hours of sleepover as whole nights of eight hours, or as hours when they
    /// do not make whole nights.</summary>
    private static string Nights(decimal hours, string noun)
    {
        var nights = hours / SleepoverDivisor;
        // Only a whole number of eight-hour nights is shown as nights; 12 hours is 1.5 nights and
        // reads as "12 hrs sleepover" instead.
        return nights == Math.Truncate(nights) ? Count((int)nights, noun) : Number(hours) + " hrs " + noun;
    }

    private static string Number(decimal value)
    {
        var r = Math.Round(value, 2, MidpointRounding.AwayFromZero);
        // Rounds to the cent before testing for a whole number, so 3.999 shows as "4", not "4.0".
        // Invariant culture keeps the decimal point a dot whatever the machine's locale.
        return r == Math.Truncate(r) ? ((long)r).ToString(System.Globalization.CultureInfo.InvariantCulture) : r.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>An amount as money, to the cent — the wording a lead sees.</summary>
    private static string Money(decimal value) =>
        "$" + value.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
}
