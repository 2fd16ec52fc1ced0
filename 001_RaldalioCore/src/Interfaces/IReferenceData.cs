namespace Raldalio.Core.Interfaces;

/// <summary>
/// The shape of a reference-data row: an int key and a display name. Shared by
/// the Telecommunications lists (RequestTypes, CallerDetails, PersonDetails) and
/// the Payroll ones (StaffCategories, UnitsOfMeasurement), which share the very
/// same framework page UI, so the framework can address any
/// of them through this one interface.
/// </summary>
public interface IReferenceData
{
    /// <summary>
    /// An int key plus a display name is the whole contract the shared framework page relies on.
    /// </summary>
    int Id { get; set; }
    string Name { get; set; }
}
