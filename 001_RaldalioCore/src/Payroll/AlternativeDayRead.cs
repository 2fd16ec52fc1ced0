/*
 * Immutable pair of int-keyed lookups: earned-holiday lists and credited dates per key.
 */
using System;
using System.Collections.Generic;

namespace Raldalio.Core.Payroll;

public sealed record AlternativeDayRead(
    IReadOnlyDictionary<int, IReadOnlyList<EarnedHoliday>> Earned,
    IReadOnlyDictionary<int, IReadOnlySet<DateTime>> Credited);
