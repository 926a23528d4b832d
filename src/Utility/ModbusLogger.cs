/*
 * Keeps a shared log of device exchange in the user's documents folder. One lock serialises
 * writers from all polling threads. StartNewDebug truncates the file, and WriteLine appends one
 * line tagged with the port's protocol and group.
 */
using System;
using System.IO;
using KIWIMonitor.StationElements;

namespace KIWIMonitor.Utility
{
    /// <summary>
    /// Журнал обмена с устройствами: Мои документы\KIWI-Monitor\Modbus.log.
    /// </summary>
    public static class ModbusLogger
    {
        /// <summary>
        /// All writes share one lock, so lines from different polling threads never interleave in
        /// the file.
        /// </summary>
        private static readonly object logLock = new object();

        private static string LogPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "KIWI-Monitor", "Modbus.log"); }
        }

        /// <summary>Начинает журнал заново.</summary>
        public static void StartNewDebug()
        {
            lock (logLock)
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                // WriteAllText replaces the whole file with a single timestamp header.
                File.WriteAllText(LogPath, "---- " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ----" + Environment.NewLine);
            }
        }

        /// <summary>Добавляет строку обмена; сбой записи журнала не мешает обмену.</summary>
        public static void WriteLine(PortItem port, string line)
        {
            lock (logLock)
            {
                // Only IOException is swallowed, so other failures, such as denied access, still
                // reach the caller.
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                    // Example line: "[TCP 2] " followed by the text, for a TCP port in group 2.
                    File.AppendAllText(LogPath, "[" + port.Protocol + " " + port.Group + "] " + line + Environment.NewLine);
                }
                catch (IOException) { }
            }
        }
    }
}
