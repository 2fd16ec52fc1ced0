using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>One kind of rate on a service type, and what it is called.</summary>
public sealed record RateKind(ServiceLimitType Type, string Label, RateUnit Unit, string Per, bool OnCard);

/// <summary>The one writing of each rate kind's name and unit.</summary>
public static class RateWords
{
    /// <summary>
    /// Each kind appears once; Of returns the first entry for a type. OnCard is false for the last
    /// four.
    /// </summary>
    public static readonly IReadOnlyList<RateKind> All =
    [
        new(ServiceLimitType.DirectSupport,      "Direct support",          RateUnit.Money, "an hour", true),
        new(ServiceLimitType.Coordination,       "Coordination",            RateUnit.Money, "an hour", true),
        new(ServiceLimitType.CoordinationIncluded, "Coordination included", RateUnit.Hours, "a week", true),
        new(ServiceLimitType.Sleepover,          "Sleepover",               RateUnit.Money, "a night", true),
        new(ServiceLimitType.PublicHolidays,     "Public holiday",          RateUnit.Money, "an hour", true),
        new(ServiceLimitType.Mileage,            "Mileage",                 RateUnit.Money, "a km", true),
        new(ServiceLimitType.MaxMileage,         "Maximum mileage",         RateUnit.Kilometres, "a week", true),
        new(ServiceLimitType.Consumables,        "Consumables",             RateUnit.Money, "a week", true),
        new(ServiceLimitType.Setup,              "Setup fee",               RateUnit.Money, "once", true),
        new(ServiceLimitType.Accrual,            "Accrual",                 RateUnit.Percent, "of the allocation", true),
        new(ServiceLimitType.Administration,     "Administration percentage", RateUnit.Percent, "of the allocation", false),
        new(ServiceLimitType.WeeklyHours,        "Weekly hours",            RateUnit.Hours, "a week", false),
        new(ServiceLimitType.CoordinationHours,  "Coordination hours",      RateUnit.Hours, "a week", false),
        new(ServiceLimitType.AnnualAllocation,   "Annual allocation",       RateUnit.Money, "a year", false),
    ];

    /// <summary>
    /// First throws when a type has no entry in All, so every rate kind that is used needs a row
    /// here.
    /// </summary>
    public static RateKind Of(ServiceLimitType type) => All.First(k => k.Type == type);

    /// <summary>A bare number, in the kind's own unit — "$274.30", "18%", "0.8 hours", "120 km".</summary>
    public static string Format(RateUnit unit, decimal value) => unit switch
    {
        RateUnit.Money      => value.ToString("$#,##0.00", System.Globalization.CultureInfo.InvariantCulture),
        RateUnit.Percent    => value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "%",
        RateUnit.Hours      => value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + (value == 1m ? " hour" : " hours"),
        _                   => value.ToString("#,##0.##", System.Globalization.CultureInfo.InvariantCulture) + " km",
    };

    /// <summary>
    /// Uses the kind's unit, so a Mileage rate of 0.95 gives "$0.95", while MaxMileage 1200 gives
    /// "1,200 km".
    /// </summary>
    public static string Format(ServiceLimitType type, decimal value) => Format(Of(type).Unit, value);

    /// <summary>The bare number, in the rate kind's own unit, as it goes into a rate field.</summary>
    public static string Typed(RateUnit unit, decimal value) => unit == RateUnit.Money
        ? value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
        : value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>What a card says about how often a rate applies — the rate's <c>per</c>, in plain words.</summary>
    public static string CardNote(RateKind kind) => kind.Unit switch
    {
        RateUnit.Hours      => "included each week",
        RateUnit.Kilometres => "the most claimed in a week",
        RateUnit.Percent    => "of the annual allocation",
        _ => kind.Per switch    // "an hour" → "per hour", "once" → "once, at the start of the line"
        {
            "once" => "once, at the start of the line",
            ""     => "",
            var p  => "per " + p.Split(' ').Last(),
        },
    };

    /// <summary>The range a rate may take, in the kind's own unit, or empty when there is no limit.</summary>
    public static string Between(RateKind kind, decimal? min, decimal? max)
    {
        // Percent kinds get no per-phrase, because the percent sign already carries the meaning.
        // Other kinds do, for example "Up to $60.00 an hour".
        var unit = kind.Unit == RateUnit.Percent || kind.Per.Length == 0 ? "" : " " + kind.Per;
        return (min, max) switch
        {
            ({ } floor, { } top) => $"Between {Format(kind.Unit, floor)} and {Format(kind.Unit, top)}{unit}",
            (_, { } top)   => $"Up to {Format(kind.Unit, top)}{unit}",
            ({ } floor, _) => $"At least {Format(kind.Unit, floor)}{unit}",
            _              => "",
        };
    }

    /// <summary>The sentence for a rate that breaks its limit on a service type.</summary>
    public static string OutOfLimit(RateKind kind, decimal? min, decimal? max, string serviceType) =>
        $"{kind.Label} must be {(min, max) switch
        {
            ({ } floor, { } top) => $"between {Format(kind.Unit, floor)} and {Format(kind.Unit, top)}",
            (_, { } top)         => $"no more than {Format(kind.Unit, top)}",
            ({ } floor, _)       => $"at least {Format(kind.Unit, floor)}",
            _                    => "within its limit",
        }} for {serviceType}.";

    /// <summary>The sentence for an administration percentage outside its limit.</summary>
    public static string AdminPercentageRefusal(decimal? min, decimal? max, string serviceType) => (min, max) switch
    {
        ({ } floor, { } top) => $"Must be between {Format(RateUnit.Percent, floor)} and {Format(RateUnit.Percent, top)} for {serviceType}.",
        (_, { } top)         => $"Must be no more than {Format(RateUnit.Percent, top)} for {serviceType}.",
        ({ } floor, _)       => $"Must be at least {Format(RateUnit.Percent, floor)} for {serviceType}.",
        _                    => $"Must be within the limit for {serviceType}.",
    };

    /// <summary>
    /// A missing bound counts as no limit, and both bounds are inclusive. With min 10 and max 20,
    /// both 10 and 20 pass; with neither bound, every value passes.
    /// </summary>
    public static bool Within(decimal value, decimal? min, decimal? max) =>
        (min is not { } floor || value >= floor) && (max is not { } top || value <= top);
}
