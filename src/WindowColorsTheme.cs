/// <summary>
/// Card colour scheme; unparsable settings fall back to Black.
/// </summary>
public enum WindowColorsTheme
{
    Black,
    White
}
