/// <summary>
/// Card arrangement; unparsable settings fall back to Horizontal.
/// </summary>
public enum WindowLayoutOrientation
{
    Horizontal,
    Vertical
}
