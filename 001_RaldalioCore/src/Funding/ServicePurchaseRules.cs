using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

// The ways a service can be purchased. Each service type states which of those purchases it
// offers, and each enrolment records which of them was actually used, because one can be bought
// several ways.
//
// A purchase and the funding model behind it used to be the same enum. They are now recorded
// separately, and everything in this file rests on holding the two apart.
public static class ServicePurchaseRules
{
    // Bulk funding covers everything that is not paid per hour.
    public const ServicePurchase BulkPurchases = ServicePurchase.DirectFundHolding
        | ServicePurchase.FacilitatedBuying
        | ServicePurchase.FlexibleSupport;

    // The bits the legacy enum shares with this one, so every piece of code that mapped a value
    // across can say so in one place.
    private const ServicePurchase LegacyBits = ServicePurchase.DirectFundHolding
        | ServicePurchase.DirectSupport
        | ServicePurchase.FacilitatedBuying;

    // The funding model a recorded set of purchases implies, or null where nothing is recorded.
    public static FundingModel? ModelOf(ServicePurchase purchases) =>
        purchases == ServicePurchase.None ? null :
        purchases.HasFlag(ServicePurchase.DirectSupport) ? FundingModel.Hours : FundingModel.Bulk;

    // The ways a service type can be purchased, in the order they are shown wherever there is a
    // choice between them. The enum order is not this order.
    public static readonly IReadOnlyList<ServicePurchase> All =
    [
        ServicePurchase.FlexibleSupport,
        ServicePurchase.DirectFundHolding,
        ServicePurchase.FacilitatedBuying,
        ServicePurchase.DirectSupport
    ];

    // What a service type offers before anything has been recorded for it.
    public static ServicePurchase DefaultsFor(ServiceCategory category) => category switch
    {
        ServiceCategory.Residential => ServicePurchase.FlexibleSupport,
        ServiceCategory.SIL => ServicePurchase.DirectSupport,
        ServiceCategory.SILSetup => ServicePurchase.DirectSupport,
        ServiceCategory.RPS => ServicePurchase.DirectSupport,
        // A singly bulk service has no single purchase to take; an administrator picks it once.
        _ => BulkPurchases
    };

    // Whether there is anything to choose between for this service type.
    //
    // A service type offering a single purchase has one possible recording, so giving it a control
    // would be an invitation to record the wrong thing.
    public static bool IsChoice(ServicePurchase allowed) => CountOf(allowed) > 1;

    // The purchases an enrolment counts as.
    //
    // Where there is nothing to choose between, the allowed value is recorded whatever was stated.
    // Otherwise what was stated counts, limited to what the service type offers.
    public static ServicePurchase Effective(
        ServicePurchase allowed,
        ServicePurchase stored) =>
        !IsChoice(allowed) ? allowed : stored & allowed;

    // Direct support is counted in hours, so it cannot share a service type with a bulk purchase.
    // This catches the combination for anything that writes the value directly.
    public static string? ValidateAllowed(ServicePurchase allowed)
    {
        // An empty set is refused before the mixing check, because None would otherwise pass as
        // having no direct support.
        if (allowed == ServicePurchase.None) return "A service type must offer at least one service purchased.";
        // This passes DirectSupport on its own, or any mix of the three bulk purchases without it.
        return allowed.HasFlag(ServicePurchase.DirectSupport)
               && (allowed & (ServicePurchase.DirectFundHolding
                              | ServicePurchase.FacilitatedBuying
                              | ServicePurchase.FlexibleSupport)) != 0
            ? "Direct support is counted in hours and cannot be offered alongside a bulk-funded purchase."
            : null;
    }

    // Whether a recording fits a service, for an enrolment or an edit of one.
    //
    // A single-purchase service must be recorded as that purchase and nothing else. A choice service
    // accepts any subset of what it offers. Recording none at all is accepted either way.
    public static string? ValidateForLine(ServicePurchase allowed, ServicePurchase requested)
    {
        // Bits requested but not offered are named back to the caller. For example, allowed
        // DirectSupport with requested DirectSupport | FlexibleSupport leaves FlexibleSupport
        // outside, so the message reads "Flexible support is not available".
        var outside = requested & ~allowed;
        if (outside != ServicePurchase.None)
            return $"{Label(outside)} is not available on this service type.";

        // Reached only when every requested bit is offered. A single-purchase type then passes
        // None or exactly its own value. A choice type passes any subset, None included.
        return !IsChoice(allowed) && requested != ServicePurchase.None && requested != allowed
            ? $"This service type is always {Label(allowed)}."
            : null;
    }

    // Every row that stored a legacy value can be read through this until it is moved across, so
    // the old field and the new one are only ever one enum apart.
    public static BulkFundingType ToLegacy(ServicePurchase purchases) =>
        (BulkFundingType)((int)purchases & (int)LegacyBits);

    /// <summary>
    /// Only the shared bits survive the cast in either direction, and the cast relies on their
    /// numeric values matching in both enums. FlexibleSupport has no legacy bit, so ToLegacy drops
    /// it and FromLegacy never produces it.
    /// </summary>
    public static ServicePurchase FromLegacy(BulkFundingType legacy) =>
        (ServicePurchase)((int)legacy & (int)LegacyBits);

    // What a row should be read as, given what it says and what it used to say. A row that records
    // nothing is read through its legacy value. This is a reading, not a write.
    public static ServicePurchase Recorded(ServicePurchase stored, BulkFundingType legacy) =>
        stored != ServicePurchase.None ? stored : FromLegacy(legacy);

    // Names each purchase a set has, and says so where it has none.
    public static string Label(ServicePurchase purchases)
    {
        // None returns early here, so it never reaches the flag checks, where HasFlag(None) would
        // be true.
        if (purchases == ServicePurchase.None) return "Not recorded";
        // The capacity of four matches the four named purchases.
        var named = new List<string>(4);
        if (purchases.HasFlag(ServicePurchase.FlexibleSupport)) named.Add("Flexible support");
        if (purchases.HasFlag(ServicePurchase.DirectFundHolding)) named.Add("Direct fund holding");
        if (purchases.HasFlag(ServicePurchase.FacilitatedBuying)) named.Add("Facilitated buying");
        if (purchases.HasFlag(ServicePurchase.DirectSupport)) named.Add("Direct support");
        // A value with only bits outside the four named purchases names nothing, so it reads as
        // not recorded rather than as an empty string.
        return named.Count == 0 ? "Not recorded" : string.Join(", ", named);
    }

    // One purchase, by itself.
    public static string LabelOne(ServicePurchase purchase) => purchase switch
    {
        ServicePurchase.FlexibleSupport => "Flexible support",
        ServicePurchase.DirectFundHolding => "Direct fund holding",
        ServicePurchase.FacilitatedBuying => "Facilitated buying",
        ServicePurchase.DirectSupport => "Direct support",
        _ => "Not recorded"
    };

    // The funding model a recording implies, as the reports say it.
    public static string Label(FundingModel? model) => model switch
    {
        FundingModel.Bulk => "Bulk funding",
        FundingModel.Hours => "Hours",
        _ => "Not recorded"
    };

    /// <summary>
    /// This counts set bits, so BulkPurchases counts 3 and is a choice, while DirectSupport counts
    /// 1 and is not.
    /// </summary>
    private static int CountOf(ServicePurchase purchases) =>
        System.Numerics.BitOperations.PopCount((uint)purchases);
}
