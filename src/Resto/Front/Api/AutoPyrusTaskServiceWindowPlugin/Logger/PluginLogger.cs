using System;
using System.IO;

namespace Resto.Front.Api.AutoPyrusTaskServiceWindowPlugin.Logger
{
    /// <summary>
    /// Appends timestamped lines to a log file beside the plug-in's assembly. One lock serves every
    /// logger, so the mouse hook's thread and the dispatcher can write at the same time.
    /// </summary>
    public class PluginLogger
    {
        private static readonly object FileLock = new object();
        private static readonly string LogPath = Path.Combine(
            Path.GetDirectoryName(typeof(PluginLogger).Assembly.Location),
            "AutoPyrusTaskServiceWindowPlugin.log");

        private readonly string _name;

        public PluginLogger(string name)
        {
            _name = name;
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void Error(string message, Exception exception)
        {
            Write("ERROR", message + Environment.NewLine + exception);
        }

        private void Write(string level, string message)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_name}: {message}{Environment.NewLine}";
            lock (FileLock)
            {
                File.AppendAllText(LogPath, line);
            }
        }
    }
}
