/// <summary>
/// Immutable set of card geometry values: window size, the text-background panel, the QR block, the
/// title and description boxes, and their font sizes and line heights. The window code builds one
/// per layout orientation from fixed design numbers multiplied by a single screen scale, so every
/// value is in physical pixels. ApplyLayout divides each value by the DPI scale to get WPF units.
/// It also passes WindowWidth and WindowHeight to the native step that positions the window.
/// </summary>
public class CardLayout
{
    public CardLayout(
        double windowWidth,
        double windowHeight,
        double paddingX,
        double paddingY,
        double blackWidth,
        double contentHeight,
        double gapX,
        double qrWidth,
        double qrHeight,
        double qrLeft,
        double qrTop,
        double textLeft,
        double titleTop,
        double titleWidth,
        double titleHeight,
        double titleFontSize,
        double titleLineHeight,
        double descriptionTop,
        double descriptionWidth,
        double descriptionHeight,
        double descriptionFontSize,
        double descriptionLineHeight)
    {
        WindowWidth = windowWidth;
        WindowHeight = windowHeight;
        PaddingX = paddingX;
        PaddingY = paddingY;
        BlackWidth = blackWidth;
        ContentHeight = contentHeight;
        GapX = gapX;
        QrWidth = qrWidth;
        QrHeight = qrHeight;
        QrLeft = qrLeft;
        QrTop = qrTop;
        TextLeft = textLeft;
        TitleTop = titleTop;
        TitleWidth = titleWidth;
        TitleHeight = titleHeight;
        TitleFontSize = titleFontSize;
        TitleLineHeight = titleLineHeight;
        DescriptionTop = descriptionTop;
        DescriptionWidth = descriptionWidth;
        DescriptionHeight = descriptionHeight;
        DescriptionFontSize = descriptionFontSize;
        DescriptionLineHeight = descriptionLineHeight;
    }

    public double WindowWidth { get; }
    public double WindowHeight { get; }
    public double PaddingX { get; }
    public double PaddingY { get; }
    /// <summary>
    /// Width of the text-background panel (textBackground in the window), which is filled with the
    /// theme's panel brush; under the White theme that brush is white.
    /// </summary>
    public double BlackWidth { get; }
    /// <summary>
    /// Height of that same panel; PaddingX and PaddingY give its left and top when SetCanvasBounds
    /// places it.
    /// </summary>
    public double ContentHeight { get; }
    public double GapX { get; }
    public double QrWidth { get; }
    public double QrHeight { get; }
    public double QrLeft { get; }
    public double QrTop { get; }
    public double TextLeft { get; }
    public double TitleTop { get; }
    public double TitleWidth { get; }
    public double TitleHeight { get; }
    public double TitleFontSize { get; }
    public double TitleLineHeight { get; }
    public double DescriptionTop { get; }
    public double DescriptionWidth { get; }
    public double DescriptionHeight { get; }
    public double DescriptionFontSize { get; }
    public double DescriptionLineHeight { get; }
}
