using System;
using System.Threading;
using System.Windows.Threading;
using Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin.Logger;
using Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin.Properties;

namespace Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin
{
    /// <summary>
    /// The class the host creates: shows the card on its own STA thread and closes it when the host
    /// disposes the plug-in.
    /// </summary>
    public sealed class ServiceWindowPlugin : IFrontPlugin
    {
        private readonly PluginLogger _logger = new PluginLogger("ServiceWindowPlugin");
        private volatile AutoPyrusTaskServiceWindow _window;

        public ServiceWindowPlugin()
        {
            var thread = new Thread(RunWindow) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void RunWindow()
        {
            try
            {
                var qrService = new QRService(
                    Consts.Settings.PyrusAuthUrl,
                    Settings.Default.pyrus_login,
                    Settings.Default.pyrus_security_key,
                    Settings.Default.account_id,
                    Settings.Default.account_name);
                _window = new AutoPyrusTaskServiceWindow(qrService);
                _window.Show();
                Dispatcher.Run();
            }
            catch (Exception ex)
            {
                _logger.Error("Could not run the service window", ex);
            }
        }

        public void Dispose()
        {
            var window = _window;
            if (window == null)
                return;
            // Closed releases the hook, the state monitor and the QR generator.
            window.Dispatcher.Invoke(window.Close);
            window.Dispatcher.InvokeShutdown();
        }
    }
}
