/*
 * Three routine draft modes, where Single and Plan share the values of Adjust and Several.
 */
namespace Raldalio.Application.DTOs.Plan;

public enum PlanRoutineDraftMode
{
    Suggest,
    Adjust,
    Several,
    Single = Adjust,
    Plan = Several
}
