/*
 * Describes one popup entry as an open rectangle, a close rectangle and a mutable IsOpen flag. The
 * point-pair constructor turns corners into width and height: (680,700)-(850,765) gives a 170x65
 * rectangle.
 */
using System.Drawing;

public class ServiceWindowInfo
{
    public ServiceWindowInfo(Point openButtonLeftTop, Point openButtonRightBottom, Point closeButtonLeftTop, Point closeButtonRightBottom)
    {
        OpenButton = new Rectangle(openButtonLeftTop.X, openButtonLeftTop.Y, openButtonRightBottom.X - openButtonLeftTop.X, openButtonRightBottom.Y - openButtonLeftTop.Y);
        CloseButton = new Rectangle(closeButtonLeftTop.X, closeButtonLeftTop.Y, closeButtonRightBottom.X - closeButtonLeftTop.X, closeButtonRightBottom.Y - closeButtonLeftTop.Y);
    }

    public ServiceWindowInfo(Rectangle openButton, Rectangle closeButton)
    {
        OpenButton = openButton;
        CloseButton = closeButton;
    }

    public bool IsOpen { get; set; }
    public Rectangle OpenButton { get; set; }
    public Rectangle CloseButton { get; set; }
}
