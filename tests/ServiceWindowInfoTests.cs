/*
 * Checks NativeMethods.Scale on ServiceWindowInfo rectangles with the ratios of a 1920x1040
 * working area.
 */
using System.Drawing;
using Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin;
using Xunit;

public class ServiceWindowInfoTests
{
    // The window scales its 1024x768 button rectangles to the screen's working area.
    private const double XRatio = 1920 / 1024.0;
    /// <summary>
    /// XRatio is exactly 1.875 and this one is about 1.3542.
    /// </summary>
    private const double YRatio = 1040 / 768.0;

    [Fact]
    public void ScaledOpenButton_ContainsClicksOnItOnly()
    {
        var info = new ServiceWindowInfo(new Point(680, 700), new Point(850, 765), new Point(435, 640), new Point(615, 725));
        Rectangle open = NativeMethods.Scale(info.OpenButton, XRatio, YRatio);

        // The expected rectangle is the first two corners scaled: 680 × 1.875 = 1275, 700 × 1.3542
        // ≈ 947.9 → 948, width 170 × 1.875 = 318.75 → 319, height 65 × 1.3542 ≈ 88.02 → 88; x =
        // 1270 lies left of 1275.
        Assert.Equal(new Rectangle(1275, 948, 319, 88), open);
        Assert.True(open.Contains(1280, 950));
        Assert.False(open.Contains(1270, 950));
    }

    [Fact]
    public void EqualCorners_ContainNothing()
    {
        var info = new ServiceWindowInfo(new Point(850, 700), new Point(1024, 768), new Point(0, 0), new Point(0, 0));

        Assert.False(NativeMethods.Scale(info.CloseButton, XRatio, YRatio).Contains(0, 0));
    }
}
