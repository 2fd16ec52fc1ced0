using Raldalio.Application.DTOs.Property;
using Raldalio.Core.Property;

namespace Raldalio.Client.Property;

/// <summary>
/// How a piece of kit is being carried, and the handful of things the person looking at it
/// is likely to want to do about it. Worked out from the row the register already has, so
/// opening an item never makes a second trip for it.
/// </summary>
public static class PropertyItemWords
{
    /// <summary>
    /// The panel for this item’s current state: who holds it, how long it has been like that,
    /// and the one button this state points to.
    /// </summary>
    public static PropertyHold Hold(PropertyIndex index, PropertyItemRowDto it, bool canChange)
    {
        // An item with no start date is treated as starting today, so its date reads as today and
        // its span starts from nothing.
        var since = it.Since ?? index.Today;
        var at = index.OfficeName(it.OfficeId);

        // Any status not matched above, disposed or otherwise, falls to the last arm, which offers
        // no action.
        return it.Status switch
        {
            PropertyStatus.Issued => new PropertyHold(
                $"Held by {index.HeldBy(it)} since {PropertyRules.Stamp(since, "d MMMM yyyy")}",
                PropertyRules.Span(index.Today, since)
                    + (it.HolderUserId is null ? " · office only, answers to the office" : " · issued" + index.AtOffice(it.OfficeId, "at"))
                    + (index.Leaving(it) is { } leaves ? $" · leaving, {leaves.ToLowerInvariant()}" : ""),
                index.Leaving(it) is null ? "" : "warn",
                canChange ? "return" : null, "Return"),

            PropertyStatus.InStore => new PropertyHold(
                "In store" + index.AtOffice(it.OfficeId, "at"),
                $"Since {PropertyRules.Stamp(since, "d MMMM yyyy")} · {PropertyRules.Span(index.Today, since)}",
                "",
                canChange ? "issue" : null, "Issue"),

            // The 30 day mark is the point this document tells a manager where a machine has been for too long.
            PropertyStatus.Repairing => new PropertyHold(
                $"Repairing since {PropertyRules.Stamp(since, "d MMMM yyyy")}",
                $"{PropertyRules.Span(index.Today, since)}{(it.OfficeId is null ? "" : " · from " + at)}",
                -PropertyRules.DaysFrom(index.Today, since) > 30 ? "warn" : "",
                canChange ? "back" : null, "Back from repair"),

            PropertyStatus.Lost => new PropertyHold(
                "Lost" + (it.LostByUserId is { } by ? $" by {index.PersonName(by)}" : "") + $" on {PropertyRules.Stamp(since, "d MMMM yyyy")}",
                "Not written off" + (it.OfficeId is null ? "" : " · " + at),
                "",
                canChange ? "found" : null, "Found"),

            _ => new PropertyHold(
                $"Disposed {PropertyRules.Stamp(since, "d MMMM yyyy")}",
                "Kept for its history. Nobody can issue it.",
                "", null, null),
        };
    }

    /// <summary>
    /// The acts offered by the item’s own status, in the order somebody usually reaches for
    /// them. Empty for anyone who is only looking, so the panel never offers a door shut.
    /// </summary>
    public static IReadOnlyList<PropertyAct> Acts(PropertyItemRowDto it, PropertyViewerDto viewer)
    {
        // Viewers who cannot change anything always get the same empty array, whatever the status.
        if (!viewer.CanChange)
        {
            return Array.Empty<PropertyAct>();
        }

        var acts = new List<PropertyAct>();
        // Only the InStore and Issued statuses add acts here. Repairing and Lost can reach only
        // Dispose below.
        switch (it.Status)
        {
            case PropertyStatus.InStore:
                acts.Add(new("Send for repair", "repair"));
                acts.Add(new("Move to another office", "move"));
                break;
            case PropertyStatus.Issued:
                acts.Add(new("Move to another office", "move"));
                break;
        }

        // Disposing keeps a row for its history. It is only offered where the item is not at
        // somebody’s desk and the viewer may delete.
        if (viewer.CanDelete && it.Status is PropertyStatus.InStore or PropertyStatus.Repairing or PropertyStatus.Lost)
        {
            acts.Add(new("Dispose", "dispose"));
        }

        return acts;
    }

    /// <summary>
    /// The label and value pairs for the card. What is due is said as a warning where it is
    /// due. The long identifier is only for this card, because the register carries the short one.
    /// </summary>
    public static IReadOnlyList<PropertyField> Fields(PropertyIndex index, PropertyItemRowDto it)
    {
        var kind = index.Kind(it.KindId);
        var fields = new List<PropertyField>();

        // The long identifier is skipped when it is empty or the same as the short one, so the
        // card never repeats what the register already shows.
        if (it.IdentLong is { Length: > 0 } && it.IdentLong != it.Ident)
        {
            // A phone always shows "IMEI", even if its kind has a label of its own. A missing kind
            // falls back to "Identifier".
            fields.Add(new(kind?.IsPhone == true ? "IMEI" : kind?.IdentLabel ?? "Identifier", it.IdentLong, true));
        }

        // Vehicles return early with their fixed fields, so a vehicle kind's detail definitions
        // are never listed.
        if (kind?.IsVehicle == true)
        {
            fields.Add(Value("Make or model", it.Model));
            fields.Add(new("Pool or assigned", it.IsPool == true ? "Pool, booked by the hour" : it.IsPool is false ? "Assigned to one person" : "Not recorded", false, "", it.IsPool is null));
            fields.Add(DateField("WoF expiry", it.WofDue, index.Today));
            fields.Add(DateField("Registration due", it.RegoDue, index.Today));
            return fields;
        }

        // A retired detail still appears on items that carry a value for it, so old data stays
        // visible. A missing kind lists no details.
        foreach (var d in (kind?.Details ?? [])
            .Where(d => !d.IsRetired || it.Details.ContainsKey(d.Name))
            .OrderBy(d => d.SortOrder))
        {
            var value = d.IsModel ? it.Model : it.Details.GetValueOrDefault(d.Name);
            // The date warning needs three things: the value parses, the detail has warn days, and
            // the date is no more than that many days away. If any of these fails, the field shows
            // as a plain value.
            if (d.Type == PropertyDetailType.Date && DateTime.TryParse(value, out var dt) && d.WarnDays is { } warn && PropertyRules.DaysFrom(index.Today, dt) <= warn)
            {
                var (word, tone) = PropertyRules.Due(index.Today, dt);
                fields.Add(new(d.Name, tone.Length > 0 ? $"{word} · {PropertyRules.Day(dt)}" : word, false, tone));
            }
            else
            {
                // Values are set in monospace only when the field's name contains "Serial" or
                // "IMEI" and a value exists. The check is case-sensitive.
                fields.Add(Value(d.Name, value, value is not null && (d.Name.Contains("Serial") || d.Name.Contains("IMEI"))));
            }
        }
        return fields;
    }

    /// <summary>
    /// The vehicle’s service fields, due as a warning where the job is overdue. Empty for anything
    /// but a vehicle that has been given a service record.
    /// </summary>
    public static IReadOnlyList<PropertyField> Service(PropertyIndex index, PropertyItemRowDto it, PropertyItemDetailDto? detail)
    {
        // A vehicle with no service record gets no service section at all, rather than a set of
        // "Not recorded" rows.
        if (!index.IsVehicle(it) || it.ServiceRecord() is not { } record)
        {
            return Array.Empty<PropertyField>();
        }

        var due = VehicleServiceRules.Next(record, index.Centre.Service.Warn, index.Today);

        return
        [
            due is null
                ? new("Next service", "Not recorded", false, "", true, "Record a service to start counting")
                : new("Next service", due.Word, false, due.Tone, false, due.DueLine),

            it.OdometerKm is { } km
                ? new("Odometer", $"{VehicleServiceRules.Km(km)}{(it.OdometerAt is { } at ? $" · {PropertyRules.Stamp(at, "d MMM yyyy")}" : "")}",
                    false, "", false, detail?.OdometerBy is { Length: > 0 } by ? $"Read by {by}" : null)
                : new("Odometer", "Not recorded", false, "", true),

            it.LastServiceAt is { } done
                ? new("Last service", $"{PropertyRules.Stamp(done, "d MMM yyyy")}{(it.LastServiceKm is { } kmAt ? $" at {VehicleServiceRules.Km(kmAt)}" : "")}",
                    false, "", false, detail?.LastServiceBy)
                : new("Last service", "Not recorded", false, "", true),

            VehicleServiceRules.EveryLine(record.Rule, record.EveryKm, record.EveryMonths) is { } every
                ? new("Service every", every)
                : new("Service every", "Not recorded", false, "", true),
        ];
    }

    private static PropertyField Value(string label, string? v, bool mono = false)
        => string.IsNullOrWhiteSpace(v)
            ? new(label, "Not recorded", false, "", true)
            : new(label, v, mono);

    private static PropertyField DateField(string label, DateTime? d, DateTime today)
    {
        if (d is null)
        {
            return new(label, "Not recorded", false, "", true);
        }

        var (word, tone) = PropertyRules.Due(today, d.Value);
        return new(label, tone.Length > 0 ? $"{word} · {PropertyRules.Day(d.Value)}" : word, false, tone);
    }

    /// <summary>The eyebrow names the kind of thing it is above its own name, and for a vehicle whether it is a pool car or an assigned one.</summary>
    public static string Eyebrow(PropertyIndex index, PropertyItemRowDto it)
    {
        var where = index.KindName(it);
        // When a vehicle's pool flag is unknown, no suffix is added.
        var agreement = index.IsVehicle(it) && it.IsPool is { } pool ? pool ? " · Pool" : " · Assigned" : "";
        return where + agreement;
    }

    /// <summary>The line under the name: the model, or for a transport card what it is.</summary>
    public static string Sub(PropertyIndex index, PropertyItemRowDto it)
        => it.Model ?? (index.Kind(it.KindId)?.ReadyKey == "hop" ? "Transport card" : "");
}
