namespace EvtaRel.UI.Profile;

/// <summary>One item on a property card.</summary>
public sealed record PropertyCardRow(
    int ItemId,
    string Kind,
    string Ident,
    string Meta,
    string? Tag,
    string TagTone,
    bool CanReturn,
    bool CanOpen);

/// <summary>One booking against a vehicle.</summary>
public sealed record PropertyCardBooking(
    int Id,
    string Car,
    string When,
    string? Purpose,
    bool CanCancel);
