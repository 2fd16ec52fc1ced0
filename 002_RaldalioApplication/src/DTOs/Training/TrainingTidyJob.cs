/*
 * Training tidy jobs, where Review is set to 4, one past Qualifications at 3.
 */
using System.Text.Json;

namespace Raldalio.Application.DTOs.Training;

public enum TrainingTidyJob
{
    Names,
    Duplicates,
    Unnamed,
    Qualifications,
    ProviderConsolidation = Names,
    NoCourse = Unnamed,
    Review = 4,
}
