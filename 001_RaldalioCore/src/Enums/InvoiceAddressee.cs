namespace Raldalio.Core.Enums;

/// <summary>
/// Who an invoice is issued to.
/// </summary>
public enum InvoiceAddressee
{
    /// <summary>
    /// Client is zero, so an unset value is issued to the client.
    /// </summary>
    Client = 0,
    Provider = 1,
}
