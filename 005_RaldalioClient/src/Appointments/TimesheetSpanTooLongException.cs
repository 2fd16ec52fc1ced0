/*
 * Carries the refusal text from the span rules, thrown by TimesheetRead.Chunks before any chunk is
 * requested.
 */
namespace Raldalio.Client.Appointments;

public sealed class TimesheetSpanTooLongException(string message) : Exception(message);
