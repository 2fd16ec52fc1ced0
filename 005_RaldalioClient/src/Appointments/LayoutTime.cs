namespace Raldalio.Client.Appointments;

/// <summary>
/// One stretch of time the treatment takes.
/// </summary>
/// <param name="Start">When this stretch starts.</param>
/// <param name="End">When this stretch ends.</param>
public sealed record LayoutTime(DateTime Start, DateTime End);
