// Stand-in for the QRCoder.Xaml package, which NuGet here does not serve: QRCoder 1.4.1 ships the
// same renderer as QRCoder.XamlQRCode, so this class only gives it the namespace the window uses.
namespace QRCoder.Xaml
{
    public class XamlQRCode : QRCoder.XamlQRCode
    {
        public XamlQRCode(QRCodeData data) : base(data)
        {
        }
    }
}
