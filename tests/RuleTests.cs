/*
 * Drives the bar and chart scripts directly on one static Scene shared by both tests, rendering a
 * frame before each read. The bar's window and the chart's points keep what earlier calls added.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

// The rules under the live EMG view, on the host's own scene.
public class RuleTests
{
    private static readonly Scene _scene = new Scene();

    [Fact]
    public void BarShowsTheRmsOverItsWindow()
    {
        EmgBarController bar = _scene.Bars[0];

        bar.AddValue(1f);
        Assert.Equal(0f, FirstBarTop());
        for (int i = 0; i < 3; i++) bar.AddValue(0.5f);
        Assert.Equal(-50f, FirstBarTop());
        for (int i = 0; i < bar.rmsWindowSize - 3; i++) bar.AddValue(0.5f);
        Assert.Equal(-100f, FirstBarTop());
    }

    [Fact]
    public void ChartKeepsTheLastMaxValuesPoints()
    {
        EmgChartController chart = _scene.Charts[0];
        LineRenderer line = chart.gameObject.GetComponent<LineRenderer>();

        // maxValues + 1 values go in, so the first (0) falls out and the chart starts at 1/200.
        for (int i = 0; i <= chart.maxValues; i++) chart.AddValue(i / 200f);
        _scene.Frame(0.016f);

        Assert.Equal(chart.maxValues, line.positionCount);
        // Points keep y = value*100-50 and step 4 along x: 1/200 sits at (-200, -49.5) and 100/200
        // at (196, 0).
        Assert.Equal(1 / 200f * 100 - 50, line.GetPosition(0).y, 3);
        Assert.Equal(-200f, line.GetPosition(0).x, 3);
        Assert.Equal(100 / 200f * 100 - 50, line.GetPosition(99).y, 3);
        Assert.Equal(196f, line.GetPosition(99).x, 3);
    }

    private static float FirstBarTop()
    {
        // A frame renders the bar before the Screen entry is read; the first space-separated
        // number is channel 0's bar top.
        _scene.Frame(0.016f);
        return float.Parse(_scene.Screen["Bars"]().Split(' ')[0], CultureInfo.InvariantCulture);
    }
}
