namespace EvtaRel.UI.Components;

/// <summary>
/// One measurement of the grid's title bar, reported by the browser.
/// </summary>
public sealed record GridBarReading(
    double Bar,
    double Need,
    bool TwoLines,
    double Strip,
    double[] Tabs,
    double Gap,
    double More,
    double Tools,
    double Between);
