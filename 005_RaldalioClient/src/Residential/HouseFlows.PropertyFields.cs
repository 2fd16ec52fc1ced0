/*
 * Builds the field lists for the forms that add or edit a house item, a maintenance task, a
 * utility and a trade. Each builder takes an optional existing record: when present, its values
 * fill the fields, and when null, defaults such as a category from DefaultOf are used. Some fields
 * depend on others through ShowWhen, which names another field's key and the value that reveals
 * them. TaskFields places the ContractorFields output in the middle of its list.
 */
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;

namespace Raldalio.Client.Residential;

public static partial class HouseFlows
{
    /// <summary>
    /// The stored location is matched case-insensitively against the house's room labels followed
    /// by the remaining house areas. A value that matches nothing is shown as SomewhereElse, with
    /// its raw text moved into the locationElse field.
    /// </summary>
    static List<HouseFlows.Field> ItemFields(IReadOnlyList<HouseChoiceDto> categories, HouseItemDto? i, string defaultCategory, HouseDto h)
    {
        // Blank labels are dropped. Distinct compares exactly, so two labels that differ only in
        // case both stay in the list.
        var rooms = h.Rooms.Select(r => r.Label).Where(l => !string.IsNullOrWhiteSpace(l)).Distinct()
            .OrderBy(l => l, System.StringComparer.CurrentCultureIgnoreCase).ToList();
        // Rooms come first, then any house area whose name is not already a room, ignoring case.
        // For example, rooms ["Kitchen"] and areas ["kitchen", "Garage"] give ["Kitchen",
        // "Garage"].
        var areas = rooms.Concat(HouseAreas.Where(a => !rooms.Contains(a, System.StringComparer.CurrentCultureIgnoreCase))).ToList();
        var was = i?.Location;
        // A null location gives "", which selects the "Not recorded" option. A match takes the
        // list's own spelling, so a stored "KITCHEN" selects "Kitchen".
        var location = was is null ? ""
            : areas.FirstOrDefault(r => string.Equals(r, was, System.StringComparison.CurrentCultureIgnoreCase)) ?? SomewhereElse;

        // The location choices always begin with the empty "Not recorded" option. The locationElse
        // field appears only while location equals SomewhereElse, and it is pre-filled only when
        // the stored value matched nothing.
        return new()
        {
            new("name", HouseFlows.Kind.Text, "Name", true, i?.Name, Watermark: "Lounge suite"),
            new("category", HouseFlows.Kind.Choice, "Category", true, i?.CategoryId.ToString(Inv) ?? DefaultOf(categories, defaultCategory ?? ""), Choices(categories), ShowWhenChoice: true),
            new("location", HouseFlows.Kind.Choice, "Where it is", false, location, new List<HouseFlows.Option> { new("", "Not recorded") }.Concat(
                areas.Select(r => new HouseFlows.Option(r, r))).ToArray(), ShowWhenChoice: true),
            new("locationElse", HouseFlows.Kind.Text, "Where else", false, location == SomewhereElse ? was : null, Watermark: "Storage unit, day programme", ShowWhen: ("location", SomewhereElse)),
            new("description", HouseFlows.Kind.Area, "Description", false, i?.Description),
        };
    }

    // The runner reads the MaintenanceFrequency name; most often first.
    static readonly IReadOnlyList<HouseFlows.Option> MaintenanceFrequencies =
        new[] { MaintenanceFrequency.Weekly, MaintenanceFrequency.Monthly, MaintenanceFrequency.Quarterly, MaintenanceFrequency.SixMonthly, MaintenanceFrequency.Annually, MaintenanceFrequency.OneOff }
        .Select(f => new HouseFlows.Option(f.ToString(), PropertyRules.FrequencyWord(f))).ToList();

    /// <summary>
    /// Field order is: the five task fields, then the contractor fields, then notes. "Last done"
    /// and "Actual cost" are added only when editing an existing task. A new task defaults to
    /// Monthly, a due date seven days after h.Today, and an empty estimate.
    /// </summary>
    static List<HouseFlows.Field> TaskFields(HousePropertyDto p, MaintenanceTaskDto? t, HouseDto h) => new List<HouseFlows.Field>
    {
        new("task", HouseFlows.Kind.Text, "Task", true, t?.TaskName, Watermark: "Clean the heat pump filters"),
        new("category", HouseFlows.Kind.Choice, "Category", true, t?.CategoryId.ToString(Inv) ?? DefaultOf(p.MaintenanceCategories, "General"), Choices(p.MaintenanceCategories), ShowWhenChoice: true),
        new("frequency", HouseFlows.Kind.Choice, "Frequency", true, (t?.Frequency ?? MaintenanceFrequency.Monthly).ToString(), MaintenanceFrequencies, ShowWhenChoice: true),
        new("due", HouseFlows.Kind.Date, "Next due", true, Iso(t?.NextDue ?? h.Today.AddDays(7)), ShowWhenChoice: true),
        new("estimate", HouseFlows.Kind.Money, "Estimated cost", false, t is null ? "" : Cost(t.EstimatedCost), Watermark: "Optional", ShowWhenChoice: true),
    }.Concat(ContractorFields(p, t?.Contractor, t?.ContractorPhone)).Concat(new[]
    {
        new HouseFlows.Field("notes", HouseFlows.Kind.Area, "Notes", false, t?.Notes),
    }).Concat(t is null ? Array.Empty<HouseFlows.Field>() : new[]
    {
        new HouseFlows.Field("last", HouseFlows.Kind.Date, "Last done", false, t.LastDone is { } last ? Iso(last) : null,
            Help: "Not in the future. Setting it records a completion by hand.", ShowWhenChoice: true),
        new HouseFlows.Field("actual", HouseFlows.Kind.Money, "Actual cost", false, Cost(t.LastCost), ShowWhenChoice: true),
    }).ToList();

    /// Pick a trade the house knows, or type one. The company name is what
    /// is stored, so the pick only fills in what already exists.
    static List<HouseFlows.Field> ContractorFields(HousePropertyDto p, string? contractor, string? phone)
    {
        // Matching uses the exact, case-sensitive company name. The phone is compared only when
        // one was given, so a null phone matches the first trade with that company. A null
        // contractor matches only a trade whose Company is also null.
        var known = p.Trades.FirstOrDefault(t => t.Company == contractor && (phone is null || t.Phone == phone));
        // With no known trade, the choice is "" ("Type a contractor"), which reveals the name and
        // phone fields filled with the saved text. When a known trade is selected, those two
        // fields stay empty and hidden, so the pick supplies the contractor details.
        return new()
        {
            new("trade", HouseFlows.Kind.Choice, "Contractor", false, known?.Id.ToString(Inv) ?? "", new List<HouseFlows.Option> { new("", "Type a contractor") }.Concat(
                p.Trades.Select(t => new HouseFlows.Option(t.Id.ToString(Inv), t.Company + " · " + t.Type))).ToArray()),
            new("contractor", HouseFlows.Kind.Text, "Contractor name", false, known is null ? contractor : null, ShowWhen: ("trade", ""), ShowWhenChoice: true),
            new("phone", HouseFlows.Kind.Text, "Contractor phone", false, known is null ? phone : null, ShowWhen: ("trade", ""), ShowWhenChoice: true),
        };
    }

    /// The utility types come from the property, so a house with its own
    /// type keeps it. The payment method is required.
    static List<HouseFlows.Field> UtilityFields(HousePropertyDto p, HouseUtilityDto? u) => new()
    {
        new("utilType", HouseFlows.Kind.Choice, "Type", true, u?.TypeId.ToString(Inv) ?? DefaultOf(p.UtilityTypes, "Power"), Choices(p.UtilityTypes), ShowWhenChoice: true),
        new("provider", HouseFlows.Kind.Text, "Provider", true, u?.Provider, ShowWhenChoice: true),
        new("account", HouseFlows.Kind.Text, "Account number", false, u?.Account, ShowWhenChoice: true),
        new("utilPhone", HouseFlows.Kind.Text, "Phone", false, u?.Phone, ShowWhenChoice: true),
        new("method", HouseFlows.Kind.Pick, "Payment method", true, (u?.Method ?? UtilityPaymentMethod.Manual).ToString(), PaymentMethods, ShowWhenChoice: true),
        new("day", HouseFlows.Kind.Integer, "Payment day", false, u?.PaymentDay?.ToString(Inv), Help: "1 to 31", ShowWhenChoice: true),
        new("amount", HouseFlows.Kind.Money, "Amount", false, Cost(u?.Amount), Help: "$0.00 or more", ShowWhenChoice: true),
        new("utilNotes", HouseFlows.Kind.Area, "Notes", false, u?.Notes),
    };

    /// The trade type is picked from the types the property keeps.
    static List<HouseFlows.Field> TradeFields(HousePropertyDto p, HouseTradeDto? t) => new()
    {
        new("tradeType", HouseFlows.Kind.Choice, "Type", true, t?.TypeId.ToString(Inv) ?? DefaultOf(p.TradeTypes, "Plumber"), Choices(p.TradeTypes), ShowWhenChoice: true),
        new("company", HouseFlows.Kind.Text, "Company", true, t?.Company, ShowWhenChoice: true),
        new("contact", HouseFlows.Kind.Text, "Contact", false, t?.Contact, ShowWhenChoice: true),
        new("tradePhone", HouseFlows.Kind.Text, "Phone", false, t?.Phone, ShowWhenChoice: true),
        new("emergency", HouseFlows.Kind.Text, "Emergency phone", false, t?.EmergencyPhone, ShowWhenChoice: true),
        new("email", HouseFlows.Kind.Text, "Email", false, t?.Email, ShowWhenChoice: true),
        new("tradeNotes", HouseFlows.Kind.Area, "Notes", false, t?.Notes),
    };
}
