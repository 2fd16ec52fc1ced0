namespace Raldalio.Client.Appointments;

/// <summary>
/// Pixel arithmetic for one card size.
///
/// The metric line is the content box. A card's height is the sum of its metric lines.
/// The expressions mirror CSS multiplication, so the rem factor stays explicit.
/// </summary>
public sealed record CardMetrics(double LinePx, double PadPx)
{
    /// <summary>
    /// Matches the default caption size of 14 px: ceiling of 14 * 1.25 is 17.5 rounded to 18, but
    /// this fixed value uses 14, so it differs from ForCaption(14).
    /// </summary>
    public static readonly CardMetrics Mock = new(LinePx: 14, PadPx: 8);

    /// <param name="captionPx">
    /// The caption font size in pixels. <c>line-height:1.25rem</c> → <c>captionPx * 1.25</c>.
    /// </param>
    public static CardMetrics ForCaption(double captionPx) => new(
        LinePx: Math.Ceiling(captionPx * 1.25),
        PadPx: 8);

    /// <param name="scale">
    /// The region's zoom class suffix, e.g. <c>"090"</c>, <c>"115"</c> or <c>"130"</c>.
    /// Anything else uses the default caption size.
    /// </param>
    public static CardMetrics ForScale(string scale) => ForCaption(scale switch
    {
        "090" => 13,
        "115" => 15,
        "130" => 17,
        _ => 14,
    });
}
