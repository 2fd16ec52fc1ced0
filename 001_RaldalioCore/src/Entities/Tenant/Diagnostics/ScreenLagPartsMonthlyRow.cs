/*
 * One month's render counts for a component on an app screen, with its slow renders and its
 * slowest time in milliseconds.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

public class ScreenLagPartsMonthlyRow
{
    public DateTime Month { get; set; }

    public string App { get; set; } = "";

    public string Screen { get; set; } = "";

    public string Component { get; set; } = "";

    public int Renders { get; set; }

    public int SlowRenders { get; set; }

    public int SlowestMs { get; set; }
}
