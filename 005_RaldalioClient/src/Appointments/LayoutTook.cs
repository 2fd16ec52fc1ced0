namespace Raldalio.Client.Appointments;

/// <summary>
/// A product an appointment impacts.
/// </summary>
/// <param name="Date">When the product was taken.</param>
/// <param name="Name">The product's name.</param>
public sealed record LayoutTook(DateTime Date, string Name);
