namespace Raldalio.Client.Import;

/// <summary>The agency invoice layout values its users name.</summary>
public enum AgencyInvoiceLayout
{
    None,
    Worksheet,
    Nothing,
    AttendanceTruth,
    CodedAttendanceTruth,
}
