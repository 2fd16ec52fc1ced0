/*
 * One month's totals for an app screen: how many batches, feedback opens and sends were summed.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

public class FeedbackOpensMonthlyRow
{
    public DateTime Month { get; set; }

    public string App { get; set; } = "";

    public string Screen { get; set; } = "";

    public int Batches { get; set; }

    public int Opened { get; set; }

    public int Sent { get; set; }
}
