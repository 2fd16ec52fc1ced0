/*
 * Pins the band arithmetic behind the screen-load, sitting-hours and memory readings: which band a
 * value lands in, which band a percentile reaches, and how a band reads as a label.
 */
using Raldalio.Application.DTOs.Management;

namespace Raldalio.Tests.Application;

public class SpeedBandsTests
{
    /// <summary>
    /// 250 ms is the first edge, so 249 stays in band 0 and 250 opens band 1. Anything from 15000
    /// up, including int.MaxValue, stays in the last band, 7.
    /// </summary>
    [Theory]
    [InlineData(249, 0)]
    [InlineData(250, 1)]
    [InlineData(15000, 7)]
    [InlineData(int.MaxValue, 7)]
    public void A_screen_load_falls_in_the_band_above_each_exclusive_edge(int ms, int band)
        => Assert.Equal(band, ScreenLoadBands.Of(ms));

    /// <summary>
    /// Counts are per band, and an all-zero histogram gives -1. A fraction of 0 still picks the
    /// first band holding any count, here band 1.
    /// </summary>
    [Theory]
    [InlineData(new[] { 0, 0, 0 }, 0.95, -1)]
    [InlineData(new[] { 5, 5, 0 }, 0.5, 0)]
    [InlineData(new[] { 5, 4, 1 }, 0.95, 2)]
    [InlineData(new[] { 0, 3, 0 }, 0.0, 1)]
    public void The_percentile_is_the_first_band_that_reaches_the_fraction(int[] counts, double fraction, int band)
        => Assert.Equal(band, ScreenLoadBands.Percentile(counts, fraction));

    [Theory]
    [InlineData(59, 0)]
    [InlineData(120, 2)]
    [InlineData(480, 4)]
    public void A_sitting_falls_in_its_hours_band(int minutes, int band)
        => Assert.Equal(band, SittingHours.Of(TimeSpan.FromMinutes(minutes)));

    [Theory]
    [InlineData(9, "1024–1.5 GB")]
    [InlineData(11, "2 GB or more")]
    [InlineData(-1, "—")]
    public void Memory_bands_read_in_megabytes_then_gigabytes(int band, string label)
        => Assert.Equal(label, MemoryBands.Label(band));
}
