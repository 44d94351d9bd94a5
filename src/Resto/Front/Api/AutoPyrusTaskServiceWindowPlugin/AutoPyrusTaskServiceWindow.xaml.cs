/*
 * Shows a small card with a QR code at the bottom-left of the screen, owned by the main window of
 * a host process found by name and kept from taking focus. Show and Hide share one piece of state:
 * the _showed flag, a mouse hook that watches clicks on the host window, and a state monitor that
 * waits for the host to leave the minimized state. A click inside a scaled open rectangle hides
 * the card until the matching close rectangle is clicked. On Loaded, the QR comes from QRService,
 * and the layout, colours, opacity and position come from settings, screen size and DPI.
 */
using QRCoder.Xaml;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows;
using Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin.Logger;
using System.Windows.Forms;
using Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin.Properties;

namespace Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin
{
    /// <summary>
    /// Interaction logic for AutoPyrusTaskServiceWindow.xaml
    /// </summary>
    public partial class AutoPyrusTaskServiceWindow : Window
    {
        private readonly PluginLogger _logger = new PluginLogger("AutoPyrusTaskServiceWindow");
        /// <summary>
        /// Hit rectangles in a 1024x768 base space, rescaled in place to the current working area
        /// on first load; every entry's IsOpen is cleared whenever the card is shown or hidden.
        /// </summary>
        private List<ServiceWindowInfo> popupWindows = new List<ServiceWindowInfo>
        {
            new ServiceWindowInfo(new System.Drawing.Point(680, 700), new System.Drawing.Point(850, 765), new System.Drawing.Point(435, 640), new System.Drawing.Point(615, 725)),
            new ServiceWindowInfo(new System.Drawing.Point(850, 700), new System.Drawing.Point(1024, 768), new System.Drawing.Point(0, 0), new System.Drawing.Point(0, 0)),
            new ServiceWindowInfo(new System.Drawing.Point(440, 35), new System.Drawing.Point(485, 85), new System.Drawing.Point(75, 550), new System.Drawing.Point(950, 620)),
            new ServiceWindowInfo(new System.Drawing.Point(740, 85), new System.Drawing.Point(955, 165), new System.Drawing.Point(600, 585), new System.Drawing.Point(760, 645)),
            new ServiceWindowInfo(new System.Drawing.Point(700, 540), new System.Drawing.Point(800, 620), new System.Drawing.Point(945, 35), new System.Drawing.Point(1024, 85)),
            new ServiceWindowInfo(new System.Drawing.Point(0, 0), new System.Drawing.Point(100, 20), new System.Drawing.Point(600, 500), new System.Drawing.Point(800, 600)),
            new ServiceWindowInfo(new System.Drawing.Point(900, 0), new System.Drawing.Point(1000, 20), new System.Drawing.Point(75, 550), new System.Drawing.Point(950, 620))
        };

        /// <summary>
        /// Found once in the constructor; when it is IntPtr.Zero, the owner link, mouse hook, click
        /// handling and state monitor are all skipped.
        /// </summary>
        private IntPtr iikoMainWindowPtr = IntPtr.Zero;

        /// <summary>
        /// Gets a QR graphic added on each QR build; all of them are disposed and the list emptied
        /// when the window closes.
        /// </summary>
        private List<IDisposable> disposables = new List<IDisposable>();

        /// <summary>
        /// True from a completed Show until the next Hide; volatile so that every thread reading
        /// it, the mouse-hook callback included, sees the latest write.
        /// </summary>
        private volatile bool _showed;

        /// <summary>
        /// Guards the one-time in-place scaling of the popup rectangles; a second pass would
        /// multiply values that are already scaled.
        /// </summary>
        private bool popupWindowsScaled;
        private bool waitIikoWindowMaximized;
        /// <summary>
        /// Base space of the popup hit rectangles, compared with the screen working area.
        /// </summary>
        private const int BASE_WINDOW_WIDTH = 1024;
        private const int BASE_WINDOW_HEIGHT = 768;
        /// <summary>
        /// Design size of the card numbers, compared with full screen bounds in GetLayoutScale.
        /// </summary>
        private const int LAYOUT_BASE_WIDTH = 1280;
        private const int LAYOUT_BASE_HEIGHT = 720;
        /// <summary>
        /// Keys looked up in Settings.Default; a key that is not defined, cannot be read or cannot
        /// be parsed falls back to the default given at the call site.
        /// </summary>
        private const string WINDOW_COLORS_THEME_SETTING = "window_colors_theme";
        private const string WINDOW_LAYOUT_ORIENTATION_SETTING = "window_layout_orientation";
        private const string WINDOW_MARGIN_LEFT_SETTING = "window_margin_left_px";
        private const string WINDOW_MARGIN_BOTTOM_SETTING = "window_margin_bottom_px";
        private const string WINDOW_SCALE_MULTIPLIER_SETTING = "window_scale_multiplier";
        private const string WINDOW_OPACITY_PERCENT_SETTING = "window_opacity_percent";
        /// <summary>
        /// SetWindowPos flags: keep the current z-order, so the IntPtr.Zero insert-after handle is
        /// ignored, and do not activate the window.
        /// </summary>
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOACTIVATE = 0x0010;
        private WindowStateMonitor windowStateMonitor;
        private MouseHook mouseHook;

        /// <summary>
        /// Setting true starts or restarts polling of the host window state, and false stops it;
        /// assigning the current value does nothing, so repeated requests do not restart the
        /// monitor.
        /// </summary>
        public bool WaitIikoWindowMaximized
        {
            get => waitIikoWindowMaximized;
            set
            {
                if (value == waitIikoWindowMaximized)
                    return;

                waitIikoWindowMaximized = value;
                if (value)
                {
                    RestartStateMonitor();
                }
                else
                {
                    StopStateMonitor();
                }
            }
        }

        /// <summary>
        /// Show treats only Minimized as a reason to wait, so a null state lets the card show.
        /// </summary>
        public WindowState? IikoMainWindowState => NativeMethods.GetWindowState(iikoMainWindowPtr);

        private readonly QRService _qrService;

        /// <summary>
        /// The window flags are set and the owner link is made before the first Show, so the card
        /// is owned by the host window from the start; an owned window stays above its owner in
        /// z-order and is hidden while the owner is minimized.
        /// </summary>
        public AutoPyrusTaskServiceWindow(QRService qrService)
        {
            _qrService = qrService;
            this.InitializeComponent();
            this.Loaded += CardWindow_Loaded;
            Closed += CardWindow_Closed;
            this.LostFocus += (sender, args) => { _logger.Info($"LostFocus: {IsFocused}"); };
            this.GotFocus += (sender, args) => { _logger.Info($"GotFocus: {IsFocused}"); };
            // find handle to iiko window
            iikoMainWindowPtr = FindIikoMainWindow();
            // set flags
            ShowActivated = false;
            ShowInTaskbar = false;
            Topmost = false;
            this.Focusable = false;
            this.IsEnabled = false; // deliberately made disabled to avoid focus and to allow clicks
            // attach to iiko window
            AttachWindowToOwner(iikoMainWindowPtr);
        }

        /// <summary>
        /// Creates the hook once for the host handle and reuses it on later calls, then subscribes
        /// the click handler and starts it; nothing happens when no host window was found.
        /// </summary>
        private void StartMouseHook(IntPtr iikoMainWindowPtr)
        {
            if (iikoMainWindowPtr == IntPtr.Zero)
                return;

            if (mouseHook == null)
                mouseHook = new MouseHook(iikoMainWindowPtr);
            mouseHook.OnTargetWindowClick += MouseHook_OnTargetWindowClick;
            mouseHook.Start();
        }

        /// <summary>
        /// Unsubscribes and stops the hook but keeps the object, so StartMouseHook can start it
        /// again.
        /// </summary>
        private void StopMouseHook()
        {
            if (mouseHook != null)
            {
                mouseHook.OnTargetWindowClick -= MouseHook_OnTargetWindowClick;
                mouseHook.Stop();
            }
        }

        /// <summary>
        /// With the hide_by_any_press setting on, any click while the card is shown hides it fully.
        /// Otherwise the popup entries act as a small state machine. While no popup is open, a
        /// click in an open rectangle marks that popup open and hides only the base window, leaving
        /// _showed and the hook running. While a popup is open, a click in its close rectangle
        /// marks it closed and shows the window again.
        /// </summary>
        private void MouseHook_OnTargetWindowClick(POINT obj)
        {
            if (iikoMainWindowPtr == IntPtr.Zero)
                return;

            if (Settings.Default.hide_by_any_press && _showed)
            {
                // Dispatcher.Invoke runs the window call on the window's own thread, whichever
                // thread raised the click.
                Dispatcher.Invoke(() => { Hide(); });
                return;
            }

            // если в данный момент не наблюдается открытых окон
            if (!popupWindows.Any(w => w.IsOpen))
            {
                // то ищем вдруг нажали на кнопку открытия одного из окон
                foreach (var window in popupWindows)
                {
                    // Rectangle.Contains includes the left and top edges and excludes the right
                    // and bottom ones; for example, the first entry, before scaling, spans x 680
                    // to 849 and y 700 to 764.
                    if (window.OpenButton.Contains(obj.X, obj.Y))
                    {
                        window.IsOpen = true;
                        Dispatcher.Invoke(() => { BaseHide(); });
                        return;
                    }
                }
            }
            // если какое либо из окон начало быть открыто
            foreach (var window in popupWindows)
            {
                if (window.IsOpen)
                {
                    // и нажали на кнопку закрытия того же самого окна
                    if (window.CloseButton.Contains(obj.X, obj.Y))
                    {
                        window.IsOpen = false;
                        Dispatcher.Invoke(() => { BaseShow(); });
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Releases what the window set up: QR graphics, the wait flag, popup states, its own
        /// Loaded and Closed handlers, the state monitor and the mouse hook. Setting
        /// WaitIikoWindowMaximized to false stops the monitor before it is unsubscribed and
        /// disposed.
        /// </summary>
        private void CardWindow_Closed(object sender, EventArgs e)
        {
            if (disposables.Count > 0)
            {
                foreach (var d in disposables)
                {
                    d?.Dispose();
                }
            }
            disposables.Clear();
            WaitIikoWindowMaximized = false;
            foreach (var window in popupWindows)
            {
                window.IsOpen = false;
            }
            Loaded -= CardWindow_Loaded;
            Closed -= CardWindow_Closed;
            if (windowStateMonitor != null)
            {
                windowStateMonitor.WindowStateChanged -= IikoWindowStateMonitor_WindowStateChanged;
                windowStateMonitor.Dispose();
                windowStateMonitor = null;
            }
            StopMouseHook();
        }

        /// <summary>
        /// Picks the screen under the window's top-left corner, builds the QR, then sizes and
        /// positions the card. Any exception is logged and the window is hidden with BaseHide,
        /// which leaves _showed and the mouse hook as they were.
        /// </summary>
        private void CardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var currentScreen = Screen.FromPoint(new System.Drawing.Point((int)Left, (int)Top));
            if (currentScreen == null)
            {
                _logger.Error("Current screen is null");
                return;
            }
            _logger.Info($"CurrentScreen.Bounds.Width={currentScreen.Bounds.Width}, CurrentScreen.Bounds.Height={currentScreen.Bounds.Height}");
            try
            {
                // Data
                GenerateQr(currentScreen);
                // Layout
                ScaleElementsAndPosition(currentScreen);
            }
            catch (Exception ex)
            {
                _logger.Error("Could not configure service window for current monitor", ex);
                BaseHide();
            }
        }

        private void GenerateQr(Screen currentScreen)
        {
            GenerateQrFromService();
        }

        /// <summary>
        /// The window's HWND exists only from this point on, so the NativeMethods.IgnoreMouseEvents
        /// message hook is added here rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var hwndSource = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            hwndSource.AddHook(NativeMethods.IgnoreMouseEvents);
        }

        /// <summary>
        /// Makes the host window the Win32 owner of this window through WindowInteropHelper; a
        /// failure is logged and the card stays unowned.
        /// </summary>
        private void AttachWindowToOwner(IntPtr iikoMainWindow)
        {
            if (iikoMainWindow == IntPtr.Zero)
                return;
            try
            {
                System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
                helper.Owner = iikoMainWindow;
            }
            catch (Exception ex)
            {
                _logger.Error("Could not attach window iiko Main Window", ex);
            }
        }

        /// <summary>
        /// Takes the first process with that name; MainWindowHandle is IntPtr.Zero when that
        /// process has no main window.
        /// </summary>
        private IntPtr FindIikoMainWindow()
        {
            var processes = System.Diagnostics.Process.GetProcessesByName("iikoFront.Net");
            if (processes == null || processes.Length == 0)
            {
                return IntPtr.Zero;
            }
            return processes[0].MainWindowHandle;
        }

        /// <summary>
        /// Hides the base Show so that every showing goes through this state logic. When the host
        /// is minimized, it only arms the state monitor and returns, and the monitor calls Show
        /// again once the host is Normal or Maximized. Otherwise it resets the popups, cancels the
        /// wait, starts the hook, shows the window and sets _showed last.
        /// </summary>
        public new void Show()
        {
            // если уже показываемся то ничего не делаем
            if (_showed == true)
                return;
            var state = IikoMainWindowState;
            if (state == WindowState.Minimized)
            {
                WaitIikoWindowMaximized = true;
                return;
            }
            foreach (var window in popupWindows)
            {
                window.IsOpen = false;
            }
            WaitIikoWindowMaximized = false;
            StartMouseHook(iikoMainWindowPtr);
            BaseShow();
            _showed = true;
        }

        /// <summary>
        /// Shows the window without touching _showed or popup states, and sets the same
        /// no-activation, no-taskbar, non-topmost and disabled flags as the constructor after each
        /// showing.
        /// </summary>
        private void BaseShow()
        {
            base.Show();
            // set flags
            ShowActivated = false;
            ShowInTaskbar = false;
            Topmost = false;
            this.Focusable = false;
            this.IsEnabled = false; // deliberately made disabled to avoid focus and to allow clicks
        }

        /// <summary>
        /// Reverse of Show: it cancels any wait, resets the popups, stops the hook and hides the
        /// window; a second call does nothing because _showed is already false.
        /// </summary>
        public new void Hide()
        {
            // если уже спрятались то ничего не делаем
            if (_showed == false)
                return;
            WaitIikoWindowMaximized = false;
            foreach (var window in popupWindows)
            {
                window.IsOpen = false;
            }
            StopMouseHook();
            BaseHide();
            _showed = false;
        }

        /// <summary>
        /// Hides the window without changing _showed, the hook or the popup states.
        /// </summary>
        private void BaseHide()
        {
            base.Hide();
        }

        /// <summary>
        /// Stops any running monitor, then creates one for the host handle only if none exists.
        /// CompareExchange lets only the call that stored the new instance subscribe, so the
        /// handler is attached once. The same instance is run again on later restarts until Closed
        /// disposes it.
        /// </summary>
        private void RestartStateMonitor()
        {
            StopStateMonitor();
            if (iikoMainWindowPtr == IntPtr.Zero)
                return;

            if (windowStateMonitor == null && System.Threading.Interlocked.CompareExchange(ref windowStateMonitor,
                new WindowStateMonitor(iikoMainWindowPtr, 100), null) == null)
            {
                windowStateMonitor.WindowStateChanged += IikoWindowStateMonitor_WindowStateChanged;
            }
            windowStateMonitor.Run();
        }

        private void StopStateMonitor()
        {
            windowStateMonitor?.Stop();
        }

        /// <summary>
        /// The wait flag is checked before dispatching, and Show clears it and stops the monitor,
        /// so later events are dropped; a repeated queued call returns early through _showed.
        /// </summary>
        private void IikoWindowStateMonitor_WindowStateChanged(IntPtr window, WindowState? newState)
        {
            if (!WaitIikoWindowMaximized) return;
            Dispatcher.Invoke(() => {
                if (newState.HasValue)
                {
                    switch (newState.Value)
                    {
                        // WindowState.Minimized is ignored: the wait goes on until the window is restored
                        case WindowState.Normal:
                        case WindowState.Maximized:
                            Show();
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// A null QR from the service is logged and leaves any earlier image in place.
        /// </summary>
        private void GenerateQrFromService()
        {
            _logger.Info("Generate QR from service");
            string content = _qrService.GetQR();
            if (content == null)
            {
                _logger.Error("Current QR is null");
                return;
            }
            GenerateQrWithContent(content);
        }

        /// <summary>
        /// Encodes the text at error-correction level H, the highest QR level, which recovers
        /// roughly 30% of damaged codewords. It draws the code as a vector DrawingImage at 20 units
        /// per module, with #202020 modules on white and no quiet zone. The shown size comes from
        /// qrImage.Width and Height set in ApplyLayout. The XamlQRCode is kept in disposables so it
        /// is disposed when the window closes.
        /// </summary>
        private void GenerateQrWithContent(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                _logger.Error("QR content is null or empty");
                return;
            }
            QRCoder.QRCodeGenerator generator = new QRCoder.QRCodeGenerator();
            QRCoder.QRCodeData qrCodeData = generator.CreateQrCode(content, QRCoder.QRCodeGenerator.ECCLevel.H);
            QRCoder.Xaml.XamlQRCode xamlQRCode = new QRCoder.Xaml.XamlQRCode(qrCodeData);
            var drawingImage = xamlQRCode.GetGraphic(20, "#202020",  System.Windows.Media.Colors.White.ToString(), false);
            disposables.Add(xamlQRCode);
            qrImage.Source = drawingImage;
        }

        /// <summary>
        /// Rescales the popup rectangles from the 1024x768 base to the working area, which excludes
        /// the taskbar, then lays out the card. Example: a 1920x1040 working area gives xRatio
        /// 1.875 and yRatio about 1.354. Because of the flag, only the first load's screen sets
        /// these ratios.
        /// </summary>
        private void ScaleElementsAndPosition(Screen currentScreen)
        {
            if (popupWindowsScaled == false)
            {

                double xRatio = currentScreen.WorkingArea.Width * 1.0d / BASE_WINDOW_WIDTH;
                double yRatio = currentScreen.WorkingArea.Height * 1.0d / BASE_WINDOW_HEIGHT;
                foreach(var window in popupWindows)
                {
                    window.CloseButton = NativeMethods.Scale(window.CloseButton, xRatio, yRatio);
                    window.OpenButton = NativeMethods.Scale(window.OpenButton, xRatio, yRatio);
                }
                popupWindowsScaled = true;
            }

            ApplyCardLayout(currentScreen);
        }

        /// <summary>
        /// Reads all display settings, then applies colours, description text and opacity before
        /// the size-dependent layout; the scale multiplier defaults to 1.0 and is clamped to
        /// 0.1..10.
        /// </summary>
        private void ApplyCardLayout(Screen currentScreen)
        {
            WindowLayoutOrientation layoutOrientation = GetWindowLayoutOrientation();
            WindowColorsTheme colorsTheme = GetWindowColorsTheme();
            double scaleMultiplier = GetDoubleSetting(WINDOW_SCALE_MULTIPLIER_SETTING, 1.0, 0.1, 10.0);
            // The setting gives opacity: a value of 30 gives card.Opacity 0.3.
            // Values are limited to 0..100, and the default 100 makes the card fully opaque.
            int windowOpacity = GetIntSetting(WINDOW_OPACITY_PERCENT_SETTING, 100, 0, 100);
            double dpiScale = GetMonitorDpiScale();

            ApplyColors(colorsTheme);
            ApplyDescriptionText(layoutOrientation);
            card.Opacity = windowOpacity / 100.0;
            // Only Vertical selects the vertical layout; any other parsed value, including a
            // numeric string outside the enum, gets the horizontal one.
            if (layoutOrientation == WindowLayoutOrientation.Vertical)
                ApplyVerticalLayout(currentScreen, dpiScale, scaleMultiplier);
            else
                ApplyHorizontalLayout(currentScreen, dpiScale, scaleMultiplier);

            _logger.Info(
                $"Card layout applied: screen={currentScreen.Bounds.Width}x{currentScreen.Bounds.Height}; " +
                $"layoutOrientation={layoutOrientation}; colorsTheme={colorsTheme}; " +
                $"scaleMultiplier={scaleMultiplier:F2}; opacity={windowOpacity}%; dpiScale={dpiScale:F2}");
        }

        private void ApplyHorizontalLayout(Screen currentScreen, double dpiScale, double userScale)
        {
            CardLayout cardLayout = CreateHorizontalLayoutCardLayout(currentScreen, userScale);
            ApplyLayout(currentScreen, dpiScale, cardLayout);
        }

        private void ApplyVerticalLayout(Screen currentScreen, double dpiScale, double userScale)
        {
            CardLayout cardLayout = CreateVerticalLayoutCardLayout(currentScreen, userScale);
            ApplyLayout(currentScreen, dpiScale, cardLayout);
        }

        /// <summary>
        /// Layout numbers are physical pixels. Every WPF size, canvas position and font size is
        /// divided by the DPI scale to get device-independent units, while the final window
        /// rectangle is set in physical pixels through SetWindowPos. Example: WindowWidth 751.5 at
        /// 144 DPI (scale 1.5) becomes a Width of 501 units. The window, card and canvas share one
        /// size.
        /// </summary>
        private void ApplyLayout(Screen currentScreen, double dpiScale, CardLayout layout)
        {
            Width = ToDip(layout.WindowWidth, dpiScale);
            Height = ToDip(layout.WindowHeight, dpiScale);
            card.Width = ToDip(layout.WindowWidth, dpiScale);
            card.Height = ToDip(layout.WindowHeight, dpiScale);
            cardCanvas.Width = ToDip(layout.WindowWidth, dpiScale);
            cardCanvas.Height = ToDip(layout.WindowHeight, dpiScale);

            SetCanvasBounds(textBackground, layout.PaddingX, layout.PaddingY, layout.BlackWidth, layout.ContentHeight, dpiScale);

            SetCanvasBounds(title, layout.TextLeft, layout.TitleTop, layout.TitleWidth, layout.TitleHeight, dpiScale);
            title.FontSize = ToDip(layout.TitleFontSize, dpiScale);
            title.LineHeight = ToDip(layout.TitleLineHeight, dpiScale);

            SetCanvasBounds(description, layout.TextLeft, layout.DescriptionTop, layout.DescriptionWidth, layout.DescriptionHeight, dpiScale);
            description.FontSize = ToDip(layout.DescriptionFontSize, dpiScale);
            description.LineHeight = ToDip(layout.DescriptionLineHeight, dpiScale);
            // The description's line breaks come only from the explicit newlines set in
            // ApplyDescriptionText.
            description.TextWrapping = TextWrapping.NoWrap;

            SetCanvasBounds(qrBorder, layout.QrLeft, layout.QrTop, layout.QrWidth, layout.QrHeight, dpiScale);
            qrImage.Width = ToDip(layout.QrWidth, dpiScale);
            qrImage.Height = ToDip(layout.QrHeight, dpiScale);

            PositionWindowInPhysicalPixels(currentScreen, layout.WindowWidth, layout.WindowHeight);
        }

        /// <summary>
        /// White theme: a white text panel, dark text (each RGB channel 0x20) and a separate accent
        /// brush for titleIiko. Any other theme: that dark colour as the panel, white text, and
        /// titleIiko in the same white. The QR border is white in both.
        /// </summary>
        private void ApplyColors(WindowColorsTheme colorsTheme)
        {
            var textColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x20, 0x20, 0x20));
            bool useWhiteText = colorsTheme == WindowColorsTheme.White;
            System.Windows.Media.Brush textBackgroundColor = colorsTheme == WindowColorsTheme.White ? System.Windows.Media.Brushes.White : textColor;
            System.Windows.Media.Brush mainTextColor = useWhiteText ? textColor : System.Windows.Media.Brushes.White;
            var titleSecondWordColor = useWhiteText
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xFF, 0x33, 0x34))
                : mainTextColor;

            card.Background = System.Windows.Media.Brushes.White; // produces transparency
            textBackground.Background = textBackgroundColor;
            title.Foreground = mainTextColor;
            titleIiko.Foreground = titleSecondWordColor;
            description.Foreground = mainTextColor;
            qrBorder.Background = System.Windows.Media.Brushes.White;
        }

        private void ApplyDescriptionText(WindowLayoutOrientation layoutOrientation)
        {
            // The two texts differ only in where the line breaks fall: three lines for the
            // vertical card and two for the horizontal one.
            description.Text = layoutOrientation == WindowLayoutOrientation.Vertical
                ? "Установите приложение\nи общайтесь со специалистами\nчерез онлайн-чат"
                : "Установите приложение и общайтесь\nсо специалистами через онлайн-чат";
        }

        /// <summary>
        /// Case-insensitive parse, so "vertical" is accepted; a missing key or unparsable text
        /// gives Horizontal. The theme reader below works the same way, with Black as its fallback.
        /// </summary>
        private static WindowLayoutOrientation GetWindowLayoutOrientation()
        {
            string value = GetStringSetting(WINDOW_LAYOUT_ORIENTATION_SETTING, WindowLayoutOrientation.Horizontal.ToString());
            return Enum.TryParse(value, true, out WindowLayoutOrientation layoutOrientation)
                ? layoutOrientation
                : WindowLayoutOrientation.Horizontal;
        }

        private static WindowColorsTheme GetWindowColorsTheme()
        {
            string value = GetStringSetting(WINDOW_COLORS_THEME_SETTING, WindowColorsTheme.Black.ToString());
            return Enum.TryParse(value, true, out WindowColorsTheme colorsTheme)
                ? colorsTheme
                : WindowColorsTheme.Black;
        }

        /// <summary>
        /// Parses with the invariant culture and clamps the result into minValue..maxValue; a
        /// missing key or text that is not a plain integer returns defaultValue unclamped. Example:
        /// "-5" gives minValue, while "6.5" gives the default.
        /// </summary>
        private static int GetIntSetting(string name, int defaultValue, int minValue, int maxValue)
        {
            object value = GetSettingValue(name);
            if (value == null || !int.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int result))
                return defaultValue;

            return Math.Max(minValue, Math.Min(maxValue, result));
        }

        /// <summary>
        /// NumberStyles.Float with the invariant culture accepts "1.5" or "2e-1" but not "1,5",
        /// which falls back to the default.
        /// </summary>
        private static double GetDoubleSetting(string name, double defaultValue, double minValue, double maxValue)
        {
            object value = GetSettingValue(name);
            if (value == null || !double.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double result))
                return defaultValue;

            return Math.Max(minValue, Math.Min(maxValue, result));
        }

        private static string GetStringSetting(string name, string defaultValue)
        {
            object value = GetSettingValue(name);
            return value == null
                ? defaultValue
                : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns null when the key is not defined in Settings.Default.Properties or when reading
        /// it throws, so callers use their defaults instead of failing.
        /// </summary>
        private static object GetSettingValue(string name)
        {
            try
            {
                return Settings.Default.Properties[name] == null ? null : Settings.Default[name];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Design numbers for a 501x141 card at 1280x720, with the text panel on the left and the
        /// QR block on the right. Example: 1920x1080 bounds and multiplier 1 give scale 1.5 and a
        /// 751.5x211.5 pixel card.
        /// </summary>
        private static CardLayout CreateHorizontalLayoutCardLayout(Screen currentScreen, double userScale)
        {
            double scale = GetLayoutScale(currentScreen, userScale);

            return new CardLayout(
                windowWidth: 501.0 * scale,
                windowHeight: 141.0 * scale,
                paddingX: 10.0 * scale,
                paddingY: 10.0 * scale,
                blackWidth: 349.0 * scale,
                contentHeight: 121.0 * scale,
                gapX: 10.0 * scale,
                qrWidth: 122.0 * scale,
                qrHeight: 120.0 * scale,
                qrLeft: 369.0 * scale,
                qrTop: 10.5 * scale,
                textLeft: 28.0 * scale,
                titleTop: 20.0 * scale,
                titleWidth: 313.0 * scale,
                titleHeight: 45.0 * scale,
                titleFontSize: 34.0 * scale,
                titleLineHeight: 45.0 * scale,
                descriptionTop: 71.0 * scale,
                descriptionWidth: 313.0 * scale,
                descriptionHeight: 42.0 * scale,
                descriptionFontSize: 18.0 * scale,
                descriptionLineHeight: 21.0 * scale
            );
        }

        /// <summary>
        /// Same scheme for a 226x332 card, with the text panel on top and the QR block below it.
        /// </summary>
        private static CardLayout CreateVerticalLayoutCardLayout(Screen currentScreen, double userScale)
        {
            double scale = GetLayoutScale(currentScreen, userScale);

            return new CardLayout(
                windowWidth: 226.0 * scale,
                windowHeight: 332.0 * scale,
                paddingX: 11.97 * scale,
                paddingY: 11.97 * scale,
                blackWidth: 202.00 * scale,
                contentHeight: 96.82 * scale,
                gapX: 11.97 * scale,
                qrWidth: 202.00 * scale,
                qrHeight: 201.00 * scale,
                qrLeft: 11.97 * scale,
                qrTop: 120.76 * scale,
                textLeft: 19.97 * scale,
                titleTop: 19.97 * scale,
                titleWidth: 186.00 * scale,
                titleHeight: 31.82 * scale,
                titleFontSize: 24.0391 * scale,
                titleLineHeight: 32.00 * scale,
                descriptionTop: 55.79 * scale,
                descriptionWidth: 186.00 * scale,
                descriptionHeight: 45.0 * scale,
                descriptionFontSize: 12.0 * scale,
                descriptionLineHeight: 15.0 * scale
            );
        }

        /// <summary>
        /// Uses full screen bounds and the smaller ratio, so the card keeps its proportions on any
        /// aspect ratio. Example: 2560x1080 gives min(2.0, 1.5) = 1.5, which is then multiplied by
        /// the user multiplier.
        /// </summary>
        private static double GetLayoutScale(Screen currentScreen, double userScale)
        {
            double xRatio = currentScreen.Bounds.Width * 1.0d / LAYOUT_BASE_WIDTH;
            double yRatio = currentScreen.Bounds.Height * 1.0d / LAYOUT_BASE_HEIGHT;
            return Math.Min(xRatio, yRatio) * userScale;
        }

        /// <summary>
        /// Anchors the card to the screen's bottom-left corner in physical pixels, with margins
        /// from settings (default 6, clamped to the screen size). Example: bounds 0,0,1920,1080 and
        /// height 211.5 give left 6 and top 1080 - 212 - 6 = 862. Math.Round rounds halves to even,
        /// so 211.5 becomes 212 and 751.5 becomes 752.
        /// </summary>
        private void PositionWindowInPhysicalPixels(Screen currentScreen, double windowWidth, double windowHeight)
        {
            int marginLeftPx = GetIntSetting(WINDOW_MARGIN_LEFT_SETTING, 6, 0, currentScreen.Bounds.Width);
            int marginBottomPx = GetIntSetting(WINDOW_MARGIN_BOTTOM_SETTING, 6, 0, currentScreen.Bounds.Height);
            int left = currentScreen.Bounds.Left + marginLeftPx;
            int top = currentScreen.Bounds.Bottom - (int)Math.Round(windowHeight) - marginBottomPx;
            int width = (int)Math.Round(windowWidth);
            int height = (int)Math.Round(windowHeight);

            bool repositioned = NativeMethods.SetWindowPos(
                new System.Windows.Interop.WindowInteropHelper(this).Handle,
                IntPtr.Zero,
                left,
                top,
                width,
                height,
                SWP_NOZORDER | SWP_NOACTIVATE);

            if (!repositioned)
            {
                int error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                _logger.Error($"SetWindowPos failed. Win32Error={error}");
            }
        }

        private double GetMonitorDpiScale()
        {
            try
            {
                // The host window's handle is asked first, and this window's own handle is used
                // only when there is no host; a result of 0 counts as no answer. Example: 144 DPI
                // gives 1.5.
                uint dpiX = NativeMethods.GetDpiForWindow(iikoMainWindowPtr != IntPtr.Zero
                    ? iikoMainWindowPtr
                    : new System.Windows.Interop.WindowInteropHelper(this).Handle);
                if (dpiX > 0)
                    return dpiX / 96.0;
            }
            catch (EntryPointNotFoundException)
            {
                // Older Windows versions do not expose GetDpiForWindow.
            }
            catch (Exception ex)
            {
                _logger.Error("Could not determine monitor DPI", ex);
            }

            // WPF's own DPI scale for this window.
            return System.Windows.Media.VisualTreeHelper.GetDpi(this).DpiScaleX;
        }

        /// <summary>
        /// Example: 30 physical pixels at scale 1.25 give 24 units.
        /// </summary>
        private static double ToDip(double physicalPixels, double dpiScale)
        {
            return physicalPixels / dpiScale;
        }

        /// <summary>
        /// Places an element on its Canvas and sizes it, converting all four pixel values with
        /// ToDip.
        /// </summary>
        private static void SetCanvasBounds(FrameworkElement element, double left, double top, double width, double height, double dpiScale)
        {
            System.Windows.Controls.Canvas.SetLeft(element, ToDip(left, dpiScale));
            System.Windows.Controls.Canvas.SetTop(element, ToDip(top, dpiScale));
            element.Width = ToDip(width, dpiScale);
            element.Height = ToDip(height, dpiScale);
        }
    }
}
