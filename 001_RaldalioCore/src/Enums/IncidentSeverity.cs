/*
 * Four incident severities ranked one to four, from Low to Critical.
 */
namespace Raldalio.Core.Enums;

public enum IncidentSeverity
{
    Low = 1,
    Moderate = 2,
    High = 3,
    Critical = 4
}
