namespace Raldalio.Core.Enums;

/// <summary>
/// Who a health-professional invoice is billed to. <see cref="NotRecorded"/> is the position
/// until the provider has said how the bill is split.
/// </summary>
public enum InvoiceAddressedTo
{
    /// <summary>
    /// NotRecorded is zero, so a new invoice starts with this value.
    /// </summary>
    NotRecorded = 0,
    Client = 1,
    Provider = 2,
    SomeoneElse = 3,
    NotSet = NotRecorded,
    Unknown = NotRecorded,
}
