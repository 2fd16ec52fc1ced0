namespace Raldalio.Core.Entities.Tenant.Property;

// User-configurable property types — tenancies are seeded with defaults; users add and remove.
public class PropertyType
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public bool IsActive { get; set; } = true;

    // Seed-only stable key; null for user-added types.
    public string? ReadyKey { get; set; }

    /// <summary>
    /// Optional label for the identifier, such as what to call a vehicle's registration.
    /// </summary>
    public string? IdentLabel { get; set; }

    /// <summary>
    /// Display order within the list of types. Not enforced to be unique.
    /// </summary>
    public int SortOrder { get; set; }

    // Legacy type id used by the seed back-fill. Null for user-added types.
    public int? LegacyEnumValue { get; set; }
}

// Dynamic fields per property type — definitions shared by the type's items.
public class PropertyTypeField
{
    public int Id { get; set; }
    /// <summary>
    /// Points at PropertyType.Id. Each field belongs to exactly one type.
    /// </summary>
    public int TypeId { get; set; }

    // StateFieldType.
    public int FieldType { get; set; }
    public string Name { get; set; } = "";
    public bool IsRequired { get; set; }
    public int SortOrder { get; set; }

    // Trackable fields: when checked done at an event, the stamped date
    // becomes the item's StatusSince. WarnDays makes the field drive the
    // due colour when it isn't done.
    public bool IsTrackable { get; set; }
    /// <summary>
    /// Null means the field never drives the due colour, even when it is trackable.
    /// </summary>
    public int? WarnDays { get; set; }

    // A retired field stops shaping new events, but its stored values survive.
    public bool IsRetired { get; set; }
}

// An asset, vehicle or room.
public class PropertyItem
{
    public int Id { get; set; }
    /// <summary>
    /// The item's type, which decides which PropertyTypeField definitions apply to it.
    /// </summary>
    public int TypeId { get; set; }

    // Display identifier (vehicle registration etc.).
    public string? Identifier { get; set; }

    public LegacyPropertyStatus Status { get; set; }

    // Owner of the item. Null = registered to the organisation.
    public int? OwnerId { get; set; }

    // Link to a matching item record tracked elsewhere.
    public int? LinkedItemId { get; set; }
    public DateTime CreatedAt { get; set; }

    // Pre-migration primary key, so cutover scripting can map old ids.
    public int? LegacyId { get; set; }

    /// <summary>
    /// Null for items created after migration.
    /// </summary>
    public int? LegacyType { get; set; }

    public int? SiteId { get; set; }
    /// <summary>
    /// An item may have both a site and an office, either, or neither.
    /// </summary>
    public int? OfficeId { get; set; }

    // The item's own status clock. Null = unknown for legacy rows.
    public DateTime? StatusSince { get; set; }

    // Pool flag: whether the item is shared or individually assigned.
    public bool? IsPool { get; set; }

    // Who flagged the item as lost.
    public int? LostById { get; set; }

    /// <summary>
    /// True while the office physically holds the item, apart from any assignment.
    /// </summary>
    public bool HeldByOffice { get; set; }

    // One-shot flag: when the item is next sent out, a duplicate stays behind.
    public bool KeepDuplicate { get; set; }

    // ---- Vehicle odometer ---------------------------------------------------
    public int? OdometerKm { get; set; }

    /// <summary>
    /// Records when and by whom OdometerKm was read. These are null when no reading exists.
    /// </summary>
    public DateTime? OdometerAt { get; set; }
    public int? OdometerById { get; set; }

    // ---- Vehicle service schedule -------------------------------------------
    // 0 NA, 1 Fixed, 2 Rolling — null = never set, falls back to
    // PropertySettings.ServiceRule. Null ServiceEvery* = off.
    public byte? ServiceRule { get; set; }

    public int? ServiceEveryKm { get; set; }
    /// <summary>
    /// Either interval can be set on its own. With both null, service tracking is off for the item.
    /// </summary>
    public int? ServiceEveryMonths { get; set; }

    // Odometer reading at the last service. Null = unknown.
    public int? LastServiceKm { get; set; }

    /// <summary>
    /// Together with LastServiceKm, this is the baseline that the service intervals count from.
    /// </summary>
    public DateTime? LastServiceAt { get; set; }
}

// A typed field value held for an item.
public class PropertyItemFieldValue
{
    /// <summary>
    /// Null Value means no value was captured for the field.
    /// </summary>
    public int Id { get; set; }
    public int ItemId { get; set; }
    public int TypeFieldId { get; set; }

    // Raw value, parsed per the field's StateFieldType on capture.
    public string? Value { get; set; }
}

// One row per person a piece of equipment is (or was) out to.
public class PropertyAssignment
{
    /// <summary>
    /// A current assignment has ReturnedAt null. A returned one keeps its row as history.
    /// </summary>
    public int Id { get; set; }
    public int ItemId { get; set; }
    public int UserId { get; set; }
    public int? AssignedById { get; set; }
    public DateTime AssignedAt { get; set; }

    // Set when the item was handed back.
    public DateTime? ReturnedAt { get; set; }
    /// <summary>
    /// Null while the item is still out.
    /// </summary>
    public LegacyReturnStatus? ReturnStatus { get; set; }

    // Pre-migration primary key, so cutover scripting can map old ids.
    public int? LegacyId { get; set; }

    /// <summary>
    /// The office the assignment was made through. It may differ from the item's own OfficeId.
    /// </summary>
    public int? OfficeId { get; set; }
}

// Append-only item history.
public class PropertyNote
{
    /// <summary>
    /// Category 0 is a plain note. Values from 1 to 3 are not defined in this class.
    /// </summary>
    public const int NoteCategory = 0;

    // Event kinds live on this category.
    public const int EventCategory = 4;

    public int Id { get; set; }
    public int ItemId { get; set; }
    /// <summary>
    /// Expected to hold NoteCategory or EventCategory. Other values are not rejected.
    /// </summary>
    public int Category { get; set; }

    // What the event means. Null on plain notes; set on EventCategory rows.
    public PropertyEventKind? EventKind { get; set; }

    public int? OfficeId { get; set; }
    public string? Content { get; set; }

    /// <summary>
    /// Null means no cost was recorded, which is not the same as a zero cost.
    /// </summary>
    public decimal? Cost { get; set; }

    // The service provider a maintenance order goes to.
    public int? ServiceProviderId { get; set; }

    // When the event actually happened (a back-entered past event carries its real time).
    public DateTime OccurredAt { get; set; }
    public int CreatedById { get; set; }
    /// <summary>
    /// Differs from OccurredAt when an event is entered after it happened.
    /// </summary>
    public DateTime CreatedAt { get; set; }
}

// Maintenance service providers.
public class PropertyServiceProvider
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Inactive providers are kept, not deleted, so old notes that point to them still resolve.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public string? Address { get; set; }

    public string? PhoneNumber { get; set; }

    // Provider id from the legacy import — lets repeated imports match by id
    // first; null for UI-created rows.
    public int? LegacyId { get; set; }
}

// A booking of a bookable item.
public class PropertyBooking
{
    public int Id { get; set; }
    public int ItemId { get; set; }

    public string Purpose { get; set; } = "";

    public int BookedById { get; set; }

    // Null falls back to the caller's active office.
    public int? OfficeId { get; set; }
    /// <summary>
    /// Not checked against StartsAt here. A booking that overlaps another is not blocked at this
    /// level.
    /// </summary>
    public DateTime StartsAt { get; set; }
    public DateTime EndsAt { get; set; }

    /// <summary>
    /// Kept alongside the picked-up, returned and cancelled timestamps. This class does not keep
    /// the two in agreement.
    /// </summary>
    public PropertyBookingStateCode State { get; set; }

    // Check-out/in sign-offs.
    public DateTime? PickedUpAt { get; set; }

    /// <summary>
    /// Odometer readings at pickup and return. Their difference is the distance driven, e.g. 52,300
    /// − 52,180 = 120 km.
    /// </summary>
    public int? PickupOdometer { get; set; }
    public string? PickupNote { get; set; }
    public DateTime? ReturnedAt { get; set; }
    public int? ReturnOdometer { get; set; }
    public string? ReturnNote { get; set; }

    // Cancellation keeps the row and its history.
    public DateTime? CancelledAt { get; set; }

    public int? CancelledById { get; set; }
    public DateTime CreatedAt { get; set; }

    // A repeating booking's instances share one id.
    public int? RepeatId { get; set; }
}

// Tenant equipment settings. Singleton, updated in place.
public class PropertySettings
{
    public int Id { get; set; }

    // Default vehicle service rule: 0 NA · 1 Fixed · 2 Rolling.
    public byte ServiceRule { get; set; } = 2;

    /// <summary>
    /// A service shows as nearly due within 1000 km or 30 days of its due point, e.g. due at 60,000
    /// km warns from 59,000.
    /// </summary>
    public int ServiceWarnKm { get; set; } = 1000;
    public int ServiceWarnDays { get; set; } = 30;

    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
