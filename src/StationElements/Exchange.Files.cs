/*
 * Downloads device files after a poll cycle and turns register bits into signal states.
 * DownloadFiles picks the path by port type: WEB ports get the cloud journal through GetJournal,
 * and RTU/TCP ports get oscillograms through DownloadOscillograms. DownloadOscillograms reads the
 * count and then the list, and passes each oscillogram not yet saved to ReadOscFile, which opens
 * the file, reads it in blocks and closes it. The result is then written as COMTRADE .cfg/.dat
 * files. UpdateSignals keeps the alarm and warning collections in step with the device's register
 * bits.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using KIWIMonitor.Models;
using KIWIMonitor.Oscill;
using KIWIMonitor.StationElements;
using KIWIMonitor.Utility;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor
{
    /// <summary>
    /// Журналы устройств WEB и осциллограммы устройств RTU/TCP.
    /// </summary>
    public partial class Exchange
    {
        /// <summary>
        /// Длина блока чтения файла (функция 65).
        /// </summary>
        private const byte OscBlockLength = 64;

        /// <summary>
        /// После цикла опроса устройства: журналы (JournalsDownloading, WEB) и новые осциллограммы
        /// (OscDownloading, RTU/TCP) в Документы\KIWI-Monitor\Oscillograms\&lt;Hint&gt;\.
        /// </summary>
        public static void DownloadFiles(PortItem port, DeviceItem dev)
        {
            // Any exception except a thread abort is logged with the device hint and swallowed, so
            // it does not reach the caller.
            try
            {
                if (dev.JournalsDownloading && port.IsWEB)
                    GetJournal(dev);
                if (dev.OscDownloading && (port.IsRTU || port.IsTCP))
                    DownloadOscillograms(port, dev);
            }
            catch (Exception e) when (!(e is System.Threading.ThreadAbortException))
            {
                KIWIMonitor.Helpers.Utils.AddLogRecord("Загрузка файлов " + dev.Hint + ": " + e.Message);
            }
        }

        /// <summary>
        /// Sign.Value каждого сигнала устройства - его бит в regdatar; сработавшие аварийные
        /// (Ttype "Alarm") и предупредительные ("Warning") сигналы - в списках сигнализации,
        /// IsFlagAlarm/IsFlagWarning устройства - есть ли такие.
        /// </summary>
        public static void UpdateSignals(DeviceItem dev)
        {
            if (dev.SignList == null)
                return;
            bool alarm = false, warning = false;
            // Iterates over a copy of the list.
            foreach (Sign sign in dev.SignList.ToArray())
            {
                // An address outside regdatar counts as false. Example: Addr 3, Bit 5, regdatar[3]
                // = 0x0020 gives (0x20 >> 5) & 1 = 1, so true.
                bool value = sign.Addr >= 0 && sign.Addr < dev.regdatar.Length && ((dev.regdatar[sign.Addr] >> sign.Bit) & 1) == 1;
                ObservableCollection<Sign> list = null;
                // The flags gather every Alarm/Warning signal, whether or not it changed; other
                // Ttype values get no list.
                if (sign.Ttype == "Alarm") { alarm |= value; list = DevicesViewModel.AlarmSignalizationCollection; }
                if (sign.Ttype == "Warning") { warning |= value; list = DevicesViewModel.WarningSignalizationCollection; }
                // Only changes go on, so a sign already in a list is not added again.
                if (value == sign.Value)
                    continue;
                sign.Value = value;
                if (list == null)
                    continue;
                // The collections are changed synchronously on the UI dispatcher thread; value is
                // the captured local.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (!value)
                    {
                        list.Remove(sign);
                        return;
                    }
                    // The device fields and the time are stamped only when the signal rises.
                    sign.IdDev = dev.IdDev;
                    sign.DevType = dev.DeviceNameString;
                    sign.DevHint = dev.HintToView;
                    sign.DateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    list.Add(sign);
                }));
            }
            dev.IsFlagAlarm = alarm;
            dev.IsFlagWarning = warning;
        }

        /// <summary>
        /// Журнал устройства WEB (GET things/{ThingId}/journal) в dev.journals, его осциллограммы в
        /// dev.osclist; false, если облако не ответило.
        /// </summary>
        public static bool GetJournal(DeviceItem dev)
        {
            // The port is looked up again by PortId before each request.
            dev.portref = DevicesViewModel.GetPortItemByPortId(dev.PortId);
            string reply = SendRequestAgave(dev.portref, "GET", dev.portref.URL + "things/" + dev.ThingId + "/journal");
            // With no reply, journals and osclist keep their old values.
            if (reply == null)
                return false;
            // Один ответ несёт записи всех видов: ShowJournal и ParseOscs берут из osclist только
            // "oscillogram_file".
            dev.journals = JsonSerializer.Deserialize<ResponseJsonGetJournalResultMain>(reply);
            dev.osclist = dev.journals;
            MainWindow.ParseJournals(ref dev);
            MainWindow.ParseOscs(ref dev);
            return true;
        }

        /// <summary>
        /// Читает список осциллограмм устройства и каждую ещё не сохранённую записывает в COMTRADE.
        /// </summary>
        private static void DownloadOscillograms(PortItem port, DeviceItem dev)
        {
            byte[] countReply = modbusClient.GetOscCount(dev, port, (uint)dev.ModbusAddr);
            // Two bytes are needed for the big-endian count word, e.g. 0x00 0x05 gives 5.
            if (countReply == null || countReply.Length < 2)
                return;
            dev.OscCount = ModbusConverter.GetWord(countReply, 0);
            ObservableCollection<Osc> list = modbusClient.GetOscillsList(dev, port, (uint)dev.ModbusAddr, (ushort)dev.OscCount, 0);
            if (list == null)
                return;
            dev.Oscs = list;

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\KIWI-Monitor\Oscillograms\" + dev.Hint + @"\";
            // If the folder cannot be created, nothing is saved.
            if (!DirChecker.CheckDirPath(folder))
                return;
            foreach (Osc osc in list)
            {
                string cfg = folder + osc.NameOscForSave + ".cfg";
                // An existing .cfg marks the oscillogram as saved, so later cycles skip it.
                if (File.Exists(cfg))
                    continue;
                // The number is padded to four digits, e.g. oscNum 7 gives "Oscill/0007.osc".
                byte[] data = ReadOscFile(port, dev, "Oscill/" + osc.oscNum.ToString("0000") + ".osc");
                if (data == null)
                    continue;
                var oscill = new DeviceItem.IvaOscill();
                oscill.Parse(data);
                OscillogramToComtradeConverter.CreateComtradeFiles(oscill, cfg, folder + osc.NameOscForSave + ".dat");
                // Ends up as the last oscillogram converted, in list order.
                dev.LastOsc = osc;
            }
        }

        /// <summary>
        /// Открывает файл на устройстве, читает его блоками и закрывает; null, если чтение не удалось.
        /// </summary>
        private static byte[] ReadOscFile(PortItem port, DeviceItem dev, string path)
        {
            FileInfomations info = modbusClient.OpenFileOsc(dev, port, (ushort)dev.ModbusAddr, 0, path);
            if (info == null)
                return null;
            // The buffer is sized by the file size reported on open; a size of 0 returns an empty
            // array.
            byte[] data = new byte[info.sizeFile];
            int offset = 0;
            while (offset < data.Length)
            {
                // Each request asks for at most 64 bytes, e.g. a 150-byte file is read as 64, 64
                // and 22.
                byte[] block = modbusClient.GetBlockFile(dev, port, (uint)dev.ModbusAddr, info.id, offset, (byte)Math.Min(OscBlockLength, data.Length - offset));
                // A missing or empty block stops reading, and the short offset makes the result
                // null.
                if (block == null || block.Length == 0)
                    break;
                // The copy is capped to the space left, while offset grows by the whole block.
                Array.Copy(block, 0, data, offset, Math.Min(block.Length, data.Length - offset));
                offset += block.Length;
            }
            // The file is closed even after a partial read.
            modbusClient.CloseFile(dev, port, (ushort)dev.ModbusAddr, info.id);
            return offset >= data.Length ? data : null;
        }
    }
}
