/*
 * Positional record of an induction date, start time, end time and place id, each optional.
 */
using System;

namespace Raldalio.Application.DTOs.Forms
{
    public sealed record InductionRequest(
        DateTime? On,
        TimeSpan? From,
        TimeSpan? To,
        int? PlaceId);
}
