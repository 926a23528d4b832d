/*
 * Starts and stops device monitoring for the main window, and turns a device's journal and
 * oscillogram items into display text. StartMonitoring reads currdata.PortsIsOpened to choose
 * between RunMonitoring and StopMonitoring. RunMonitoring first logs in through each WEB port,
 * then reconfigures and connects each RTU, TCP and WEB port in turn, and finally sets
 * PortsIsOpened to true. StopMonitoring closes serial ports and TCP clients, marks every device
 * disconnected, aborts the threads held in threads and sets the flag back to false. ParseJournals
 * and ParseOscs walk items already loaded on a device and fill each item's res_message,
 * res_timestamp and res_timestamp_long, choosing the decoding and the time scaling by
 * DeviceNameString. PrepareLongArrFromHex and StringToByteArray are the hex helpers those parsers
 * use for message payloads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using KIWIMonitor.ViewModels;
using KIWIMonitor.StationElements;
using System.Runtime;
using System.IO.Ports;
using System.Windows.Controls;
using KIWIMonitor.Models;
using System.IO;
using KIWIMonitor.Helpers;
using System.Windows.Media.Animation;
using System.Text.Json;
using KIWIMonitor.Utility;
using MySql.Data.MySqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Net.NetworkInformation;
using System.Threading;
using System.Net.Sockets;
using System.Windows.Markup;

namespace KIWIMonitor
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Shuts monitoring down in a fixed order: close port connections, mark ports and devices
        /// disconnected, refresh port state, clear the flag, then abort and drop the threads. The
        /// method contains no await, so despite the async modifier it runs to completion on the
        /// caller's thread before returning.
        /// </summary>
        public async void StopMonitoring()
        {
            // The window is fetched through Application.Current and is used only for
            // AllDevicesState. The rest of the method works on this instance's fields.
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.currdata.AllDevicesState = 0;
            foreach (PortItem port in DevicesViewModel.PortsCollection)
            {
                // Protocol decides how each port is released. For RTU, Close is called only while
                // the SerialPort reports IsOpen.
                if (port.Protocol == "RTU")
                {
                    if (port.serialport.IsOpen) port.serialport.Close();
                    port.OpenState = false;
                    port.OpenStateExchange = false;
                }
                else
                if (port.Protocol == "TCP")
                {
                    // client is checked for null before Connected is read, because it can be null.
                    // Close is called only while it is still connected.
                    if (port.client != null) if (port.client.Connected) port.client.Close();
                    port.OpenState = false;
                    port.OpenStateExchange = false;
                }
                else
                {
                    // Any other protocol, such as WEB, has no socket to close here. Instead,
                    // devices whose PortId equals this port's Group are marked disconnected.
                    port.OpenState = false;
                    port.OpenStateExchange = false;
                    List<DeviceItem> devPerPort = new List<DeviceItem>();
                    foreach (DeviceItem dev in DevicesViewModel.DevicesCollection)
                    {
                        if (dev.PortId == port.Group)
                        {
                            dev.Connected = false;
                            dev.DevStatus = "Отключено";
                        }
                    };
                }
            };
            // Every device is then marked disconnected regardless of protocol. This covers the RTU
            // and TCP devices that the loop above leaves untouched.
            foreach (DeviceItem dev in DevicesViewModel.DevicesCollection)
            {
                dev.Connected = false;
                dev.DevStatus = "Отключено";
            };
            // This is called only after OpenState has been cleared on every port in the loop
            // above.
            UpdateAllPortsState();
            // PortsIsOpened is the flag StartMonitoring reads to pick its path. RunMonitoring sets
            // it back to true at its end.
            currdata.PortsIsOpened = false;
            // The toolbar tooltip is switched to the start-monitoring text to match the stopped
            // state.
            applicationToolbar.MonitoringButton.ToolTip = "Запустить мониторинг";
            // Each thread is aborted in turn. An exception from Abort, which newer .NET runtimes
            // throw because they do not support it, is caught and ignored so the remaining threads
            // are still processed.
            foreach (var th in threads)
            {
                try
                {
                    th.Abort();
                }
                catch (Exception e) 
                {
                }
            };
            // Clearing the list means a later stop will not try to abort the same threads again.
            threads.Clear();
            // A thread aborted in the middle of a request never frees the shared client's line, so
            // TU commands and port tests get a new client.
            Exchange.modbusClient = new ModbusClient.ModbusClient();
        }

        /// <summary>
        /// Starts monitoring in two passes: it awaits LogIn for every WEB port, then configures and
        /// connects each port by protocol, refreshes the signal list and sets PortsIsOpened.
        /// Because the method is async void, StartMonitoring regains control at the first await and
        /// cannot catch an exception thrown here.
        /// </summary>
        public async void RunMonitoring()
        {
            KIWIMonitor.Helpers.Utils.AddLogRecord("Старт мониторинга 1");
            bool AgaveConnection = false;
            PortItem port1 = null;
            if (DevicesViewModel.PortsCollection.Count > 0)
            {
                foreach (var item in DevicesViewModel.PortsCollection)
                    if (item.Protocol == "WEB")
                    {
                        AgaveConnection = true;
                        port1 = item;
                        // WEB ports are logged in one after another, each LogIn awaited before the
                        // next. With several WEB ports, port1 ends up holding the last one.
                        await LogIn(port1, false);
                    };
            };
            if (AgaveConnection)
            {
            };
            KIWIMonitor.Helpers.Utils.AddLogRecord("Техническая пауза 500 мс");
            // Thread.Sleep blocks whichever thread runs this part of the method for 500 ms. When
            // started from the UI, and with continuations returning to the UI context, that is the
            // UI thread.
            System.Threading.Thread.Sleep(500);
            KIWIMonitor.Helpers.Utils.AddLogRecord("Перебор портов начат");
            // Ports are handled one at a time in collection order, and a slow connect call delays
            // every port after it.
            foreach (PortItem port in DevicesViewModel.PortsCollection)
            {
                if (port.Protocol == "RTU")
                {
                    KIWIMonitor.Helpers.Utils.AddLogRecord("RTU порт " + (port.Port) + " метка 1");
                    // The port is closed before reconfiguring because SerialPort refuses a
                    // PortName change while open.
                    if (port.serialport.IsOpen) port.serialport.Close();
                    KIWIMonitor.Helpers.Utils.AddLogRecord("RTU порт " + (port.Port) + " метка 2");
                    // Name and baud rate are copied from the PortItem on every start, so edited
                    // settings take effect on the next run.
                    port.serialport.PortName = port.Port;
                    port.serialport.BaudRate = port.BaudRate;
                    // Check selects the parity: 0 gives None, 1 gives Even and 2 gives Odd. Any
                    // other value keeps the parity left from the previous run.
                    if (port.Check == 1) port.serialport.Parity = Parity.Even;
                    if (port.Check == 0) port.serialport.Parity = Parity.None;
                    if (port.Check == 2) port.serialport.Parity = Parity.Odd;
                    // StopBits maps 1 and 2 to the matching enum, and 0 to one stop bit, as the port
                    // refuses StopBits.None. Any other value leaves the previous setting.
                    if (port.StopBits == 1) port.serialport.StopBits = StopBits.One;
                    if (port.StopBits == 0) port.serialport.StopBits = StopBits.One;
                    if (port.StopBits == 2) port.serialport.StopBits = StopBits.Two;
                    KIWIMonitor.Helpers.Utils.AddLogRecord("RTU порт " + (port.serialport.PortName) + " метка 3");
                    // ComPortHelper.open is used as a probe. On failure the port stays marked
                    // closed and no connection is attempted. On success the port is closed again
                    // and ConnectSerialWithParams is called to connect it.
                    if (!ComPortHelper.open(port.serialport.PortName, port.serialport, port.serialport.BaudRate))
                    {
                        KIWIMonitor.Helpers.Utils.AddLogRecord("RTU порт " + (port.serialport.PortName) + " метка 4_1");
                        port.OpenState = false;
                        port.OpenStateExchange = false;
                        byte[] dataToCom = new byte[] { };
                        byte[] dataFromCom = null;
                        string mesTo = "";
                        string mesFrom = "";
                        addrData = 256;
                        string portname = port.serialport.PortName;

                        ushort[] RegDatar = new ushort[65535];
                        dataFromCom = null;
                    }
                    else
                    {
                        KIWIMonitor.Helpers.Utils.AddLogRecord("RTU порт " + (port.serialport.PortName) + " метка 4_2");
                        ComPortHelper.close(port.serialport);
                        port.OpenState = false;
                        port.OpenStateExchange = false;
                        KIWIMonitor.Helpers.Utils.AddLogRecord("RTU порт " + (port.serialport.PortName) + " метка 4_3");
                        ConnectSerialWithParams(port, 1u);
                    }
                    KIWIMonitor.Helpers.Utils.AddLogRecord("RTU порт " + (port.serialport.PortName) + " метка 5");
                    KIWIMonitor.Helpers.Utils.AddLogRecord("RTU порт " + (port.serialport.PortName) + " обработан");
                };
                // This is a separate if rather than an else-if. Each port has exactly one Protocol
                // value, so at most one branch runs per port.
                if (port.Protocol == "TCP")
                {
                    port.OpenState = false;
                    port.OpenStateExchange = false;
                    byte[] dataToCom = new byte[] { };
                    addrData = 256;
                    ushort[] RegDatar = new ushort[65535];

                    // A TCP port is not probed first. It is marked closed and ConnectTCPWithParams
                    // is left to connect it.
                    ConnectTCPWithParams(port, 1u);
                    KIWIMonitor.Helpers.Utils.AddLogRecord("TCP порт " + (port.Port) + " обработан");
                }
                if (port.Protocol == "WEB")
                {
                    ushort[] RegDatar = new ushort[65535];
                    // By this point the LogIn for this WEB port has already been awaited in the
                    // first pass.
                    ConnectWebWithParams(port, 1u);
                    KIWIMonitor.Helpers.Utils.AddLogRecord("WEB порт " + (port.URL) + " обработан");
                }
            }

            // This runs once, after every port has been handled.
            updateSignList();
            // The flag is set to true whatever the per-port outcome. Per-port results are kept in
            // each port's OpenState.
            currdata.PortsIsOpened = true;
            applicationToolbar.MonitoringButton.ToolTip = "Остановить мониторинг";
            KIWIMonitor.Helpers.Utils.AddLogRecord("Конец обработки запуска мониторинга");
        }

        /// <summary>
        /// Chooses the path from currdata.PortsIsOpened on the main window: when the flag is false
        /// StopMonitoring runs, and when it is true RunMonitoring runs. Neither call is awaited, so
        /// this returns once StopMonitoring finishes, or once RunMonitoring reaches its first await
        /// or ends.
        /// </summary>
        public async void StartMonitoring()
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            if (!mainWindow.currdata.PortsIsOpened)
            {
                KIWIMonitor.Helpers.Utils.AddLogRecord("Команда остановки мониторинга");
                StopMonitoring();

            }
            else
            {
                RunMonitoring();

            }
        }

        /// <summary>
        /// Splits the string into 8-character chunks and parses each one as hex into an int. An empty
        /// string gives null, not an empty array.
        /// </summary>
        public static int[] PrepareLongArrFromHex(string str)
        {
            // A null string throws here, because Equals is called on it. Only the empty string
            // takes the null branch.
            if (!str.Equals(""))
            {
                int cstr = str.Length;
                // Characters beyond the last whole group of 8 are dropped. For example, a
                // 20-character string yields 2 values taken from its first 16 characters.
                int[] retArr = new int[cstr / 8];

                for (int i = 0; i < retArr.Length * 8; i++)
                {
                    // The loop visits every character index but acts only at multiples of 8, so
                    // each working pass reads one 8-character group at position i / 8.
                    if (i % 8 == 0)
                    {
                        int pos = i / 8;
                        string sval = str.Substring(pos * 8, 8);
                        int dvall = 0;
                        // HexNumber parsing reads each group as a 32-bit two's-complement value:
                        // "0000001A" gives 26 and "FFFFFFFF" gives -1. A group containing a
                        // non-hex character fails to parse and leaves 0 in that slot.
                        Int32.TryParse(sval, System.Globalization.NumberStyles.HexNumber, null, out dvall);
                        retArr[pos] = dvall;
                    }
                }
                return retArr;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Converts hex text to bytes two characters at a time, so "4142" gives 0x41 then 0x42. An
        /// odd trailing character is ignored, a non-hex pair throws FormatException from
        /// Convert.ToByte, and a null string throws at hex.Length.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            int NumberChars = hex.Length / 2;
            byte[] bytes = new byte[NumberChars];
            using (var sr = new StringReader(hex))
            {
                // The two Read calls are evaluated left to right, so the first character of each
                // pair becomes the high nibble. The NumberChars bound stops Read before it reaches
                // the end of the text.
                for (int i = 0; i < NumberChars; i++)
                    bytes[i] =
                      Convert.ToByte(new string(new char[2] { (char)sr.Read(), (char)sr.Read() }), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Fills the display fields of every item in dev.journals.result.items, choosing the
        /// decoding first by item type and then by DeviceNameString. Items of other types, or on
        /// devices with no matching case, keep their previous res_message and timestamps. dev is
        /// passed by ref but never reassigned; the items are changed in place.
        /// </summary>
        public static void ParseJournals(ref DeviceItem dev)
        {
            foreach (ResponseJsonGetJournalResultItem i in dev.journals.result.items)
            {
                string type = i.type;

                switch (type)
                {
                    case "message_log":
                        {
                            i.IsOsc = false;
                            int eventcode = i.data.event_code;
                            int code = i.data.event_info;
                            // The numeric timestamp is rounded to a whole long first. Each device
                            // case then passes it to ModbusConverter with its own scaling.
                            var ts = (long)Math.Round((decimal)i.data.timestamp);
                            string messagestr = "";
                            // Time scaling differs by device: the БЗП cases multiply by 1000
                            // before FromUnixTime, LAUREL-12 divides by 1000, ЛАЙМ-Плюс and the
                            // Алтей cases pass the value unchanged, and Лютик splits it into
                            // seconds plus a millisecond suffix.
                            switch (dev.DeviceNameString)
                            {
                                case "БЗП-01":
                                    {
                                        // event_code indexes the message table directly. A code
                                        // outside the table throws and ends the loop for all
                                        // remaining items.
                                        messagestr = KIWIMonitor.StationElements.DeviceItem.ArrayLogMessage01[eventcode];
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)(i.res_timestamp_long * 1000))
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        i.res_message = messagestr;
                                        break;
                                    }
                                case "БЗП-02":
                                    {
                                        // БЗП-02 and БЗП-03 share the ArrayLogMessage02_03 table
                                        // and the same time scaling.
                                        messagestr = KIWIMonitor.StationElements.DeviceItem.ArrayLogMessage02_03[eventcode];
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)(i.res_timestamp_long * 1000))
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        i.res_message = messagestr;
                                        break;
                                    }
                                case "БЗП-03":
                                    {
                                        messagestr = KIWIMonitor.StationElements.DeviceItem.ArrayLogMessage02_03[eventcode];
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)(i.res_timestamp_long * 1000))
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        i.res_message = messagestr;
                                        break;
                                    }
                                case "Лютик":
                                    {
                                        // MsgData is decoded as hex into 32-bit words before the
                                        // description lookup. An empty MsgData yields null, and
                                        // that null is what the description function receives.
                                        i.data.MsgDataLongArr = MainWindow
                                                                  .PrepareLongArrFromHex(
                                                                     i.data.MsgData);
                                        messagestr = getMessageDescriptionLutic(i.data.MsgID, i.data.MsgDataLongArr);
                                        i.res_timestamp_long = ts;
                                        // Лютик timestamps are split in two. Dividing by 1 000 000
                                        // gives whole seconds, to which timeoffset is added; (ts /
                                        // 1000) % 1000 gives the milliseconds. For ts = 5 250 000
                                        // and timeoffset 0 this is second 5 with ".250". The
                                        // offset shifts only the seconds part.
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTimeSec(
                                                                (ulong)(i.res_timestamp_long / 1000000) + (ulong)i.data.timeoffset)
                                                            .ToString("yyyy-MM-dd HH:mm:ss") + "." + (((ulong)(i.res_timestamp_long / 1000) % 1000).ToString("D3"));
                                        i.res_message = messagestr;
                                        break;
                                    }
                                case "LAUREL-12":
                                    {
                                        i.data.MsgDataLongArr = MainWindow
                                                                  .PrepareLongArrFromHex(
                                                                     i.data.MsgData);
                                        // LAUREL-12 uses the same hex word decoding as Лютик but
                                        // its own description function, and it divides the
                                        // timestamp by 1000.
                                        messagestr = getMessageDescriptionLAUREL(i.data.MsgID, i.data.MsgDataLongArr);
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)i.res_timestamp_long / 1000)
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        i.res_message = messagestr;
                                        break;
                                    }
                                case "ЛАЙМ-Плюс":
                                    {
                                        // Text is read as hex and the resulting bytes are decoded
                                        // as UTF-8 to form the message. No table lookup is
                                        // involved.
                                        byte[] data = StringToByteArray(i.data.Text);
                                        string str = System.Text.Encoding.UTF8.GetString(data);
                                        i.res_message = str;
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime((ulong)i.res_timestamp_long)
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        break;
                                    }
                                // The four Алтей names listed here share the ЛАЙМ-Плюс decoding.
                                // Any name not listed in this switch reaches default, and its
                                // message items keep their previous fields.
                                case "Алтей-УЗТ":
                                case "Алтей-ОЗТ":
                                case "Алтей-БЗП":
                                case "Алтей-ПЛК":
                                    {
                                        byte[] data = MainWindow.StringToByteArray(i.data.Text);
                                        string str = System.Text.Encoding.UTF8.GetString(data);
                                        i.res_message = str;
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime((ulong)i.res_timestamp_long)
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        break;
                                    }
                                default:
                                    {
                                        break;
                                    }
                            }
                            break;
                        }
                    // Event items build res_message by concatenating GetEventByCode results for
                    // one or more data fields. The third argument gives each field's position, and
                    // the text follows the order of the calls.
                    case "event_log":
                        {
                            i.IsOsc = false;
                            string eventstr = "";
                            long ts = 0;
                            switch (dev.DeviceNameString)
                            {
                                case "БЗП-01":
                                    {
                                        // The six status registers are passed in order, with
                                        // positions 0 to 5.
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_0,
                                                       0);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_1,
                                                       1);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_2,
                                                       2);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_3,
                                                       3);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_4,
                                                       4);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_5,
                                                       5);
                                        ts = (long)Math.Round((decimal)i.data.timestamp);
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)(i.res_timestamp_long * 1000))
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        i.res_message = eventstr;
                                        break;
                                    }
                                case "БЗП-02":
                                    {
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_0,
                                                       0);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_1,
                                                       1);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_2,
                                                       2);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_3,
                                                       3);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_4,
                                                       4);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_5,
                                                       5);
                                        ts = (long)Math.Round((decimal)i.data.timestamp);
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)(i.res_timestamp_long * 1000))
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        i.res_message = eventstr;
                                        break;
                                    }
                                case "БЗП-03":
                                    {
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_0,
                                                       0);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_1,
                                                       1);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_2,
                                                       2);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_3,
                                                       3);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_4,
                                                       4);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.status_register_5,
                                                       5);
                                        ts = (long)Math.Round((decimal)i.data.timestamp);
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)(i.res_timestamp_long * 1000))
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        i.res_message = eventstr;
                                        break;
                                    }
                                case "Алтей-01":
                                case "Алтей-УЗТ":
                                case "Алтей-ОЗТ":
                                case "Алтей-БЗП":
                                case "Алтей-ПЛК":
                                    {
                                        // The Алтей devices pass a single events field at position
                                        // 0 and give the rounded timestamp to FromUnixTime
                                        // unscaled.
                                        ts = (long)Math.Round((decimal)i.data.timestamp);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.events,
                                                       0);
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime((ulong)i.res_timestamp_long)
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        i.res_message = eventstr;
                                        break;
                                    }
                                case "ЛАЙМ-Плюс":
                                    {
                                        // ЛАЙМ-Плюс uses EmergencySignals as its only field, at
                                        // position 0, with an unscaled timestamp.
                                        eventstr += GetEventByCode(dev, i.data.EmergencySignals, 0);
                                        ts = (long)Math.Round((decimal)i.data.timestamp);
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime((ulong)i.res_timestamp_long)
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        i.res_message = eventstr;
                                        break;
                                    }
                                case "LAUREL-12":
                                    {
                                        eventstr += GetEventByCode(dev, i.data.events, 0);
                                        ts = (long)Math.Round((decimal)i.data.timestamp);
                                        i.res_timestamp_long = ts;
                                        // LAUREL-12 divides by 1000 here, the same as in its
                                        // message_log case.
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime((ulong)i.res_timestamp_long / 1000)
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        i.res_message = eventstr;
                                        break;
                                    }
                                case "Лютик":
                                    {
                                        eventstr += GetEventByCode(dev, i.data.events, 0);
                                        ts = (long)Math.Round((decimal)i.data.timestamp);
                                        i.res_timestamp_long = ts;
                                        // This uses the same seconds-plus-offset and millisecond
                                        // split as the Лютик message_log case.
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTimeSec(
                                                                (ulong)(i.res_timestamp_long / 1000000) + (ulong)i.data.timeoffset)
                                                            .ToString("yyyy-MM-dd HH:mm:ss") + "." + (((ulong)(i.res_timestamp_long / 1000) % 1000).ToString("D3"));
                                        i.res_message = eventstr;
                                        break;
                                    }
                                case "Мелисса":
                                case "Ирис-О":
                                case "Ирис-120":
                                case "Ирис-DIN":
                                case "Ирис-Ми":
                                    {
                                        // These devices report four fields at positions 0 to 3:
                                        // Parameters, PreventiveSignals, EmergencySignals and
                                        // FaultSignals. Their timestamp is multiplied by 1000, as
                                        // in the БЗП cases.
                                        eventstr += GetEventByCode(dev, i.data.Parameters, 0);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.PreventiveSignals,
                                                       1);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.EmergencySignals,
                                                       2);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.FaultSignals,
                                                       3);
                                        ts = (long)Math.Round((decimal)i.data.timestamp);
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)(i.res_timestamp_long * 1000))
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        i.res_message = eventstr;
                                        break;
                                    }
                                case "Кактус":
                                    {
                                        // Кактус repeats the Мелисса and Ирис handling field for
                                        // field, including the time scaling.
                                        eventstr += GetEventByCode(dev, i.data.Parameters, 0);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.PreventiveSignals,
                                                       1);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.EmergencySignals,
                                                       2);
                                        eventstr += GetEventByCode(dev,
                                                       i.data.FaultSignals,
                                                       3);
                                        ts = (long)Math.Round((decimal)i.data.timestamp);
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)(i.res_timestamp_long * 1000))
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        i.res_message = eventstr;
                                        break;
                                    }
                                // Device names that are not listed leave the event item's display
                                // fields unchanged.
                                default:
                                    {
                                        break;
                                    }
                            }
                            break;
                        }
                    // Item types other than message_log and event_log are skipped without changes.
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Turns every oscillogram_file item in dev.osclist.result.items into a list entry. It
        /// flags the item as an oscillogram, links it back to dev, shifts its time by a register
        /// value, and builds both a display time and a generated .cff name from the shifted time.
        /// Items of other types are skipped.
        /// </summary>
        public static void ParseOscs(ref DeviceItem dev)
        {
            foreach (ResponseJsonGetJournalResultItem i in dev.osclist.result.items)
            {
                string type = i.type;
                switch (type)
                {
                    case "oscillogram_file":
                        {
                            i.IsOsc = true;
                            // devref stores the owning device on the item, so later code that
                            // receives only the item can still reach the device.
                            i.devref = dev;
                            // On these items timestamp is a string. long.Parse throws on an empty
                            // or non-numeric value, which ends the loop for all remaining items.
                            long ts = long.Parse(i.timestamp);
                            string messagestr = "";
                            switch (dev.DeviceNameString)
                            {
                                case "LAUREL-12":
                                    {
                                        i.res_message = i.filename;
                                        i.res_timestamp_long = ts;
                                        // The shift adds regdatar[272] times 60 000 to ts, so a
                                        // register value of 180 adds 10 800 000. Every device
                                        // case, default included, applies the same shift.
                                        i.res_timestamp_long = ts + dev.regdatar[272] * 1000 * 60;
                                        // res_message, first set to filename, is replaced by a
                                        // yyyyMMdd_HHmmss name with a .cff extension built from
                                        // the shifted time. This keeps the name and the displayed
                                        // time in step.
                                        i.res_message =
                                            ModbusConverter
                                                .FromUnixTime((ulong)i.res_timestamp_long / 1000)
                                                .ToString("yyyyMMdd_HHmmss") + ".cff";
                                        // For LAUREL-12 both the name and the displayed time divide
                                        // the value by 1000.
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)i.res_timestamp_long / 1000)
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        break;
                                    }
                                case "ЛАЙМ-Плюс":
                                    {
                                        i.res_message = i.filename;
                                        i.res_timestamp_long = ts;
                                        // ЛАЙМ-Плюс passes the shifted value to FromUnixTime
                                        // without the division by 1000 used for LAUREL-12.
                                        i.res_timestamp_long = ts + dev.regdatar[272] * 1000 * 60;
                                        i.res_message =
                                            ModbusConverter
                                                .FromUnixTime((ulong)i.res_timestamp_long)
                                                .ToString("yyyyMMdd_HHmmss") + ".cff";
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)i.res_timestamp_long)
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        break;
                                    }
                                case "Алтей-01":
                                case "Алтей-УЗТ":
                                case "Алтей-ОЗТ":
                                case "Алтей-БЗП":
                                case "Алтей-ПЛК":
                                    {
                                        i.res_message = i.filename;
                                        // The Алтей cases assign the shifted value directly, which
                                        // gives the same result as the two-step assignment in the
                                        // other cases.
                                        i.res_timestamp_long = ts + dev.regdatar[272] * 1000 * 60;
                                        i.res_message =
                                            ModbusConverter
                                                .FromUnixTime((ulong)i.res_timestamp_long)
                                                .ToString("yyyyMMdd_HHmmss") + ".cff";
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)i.res_timestamp_long)
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        break;
                                    }
                                case "Мелисса":
                                case "Ирис-О":
                                case "Ирис-120":
                                case "Ирис-DIN":
                                case "Ирис-Ми":
                                    {
                                        // The Мелисса and Ирис cases never copy filename, so
                                        // res_message comes only from the generated name.
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp_long = ts + dev.regdatar[272] * 1000 * 60;
                                        i.res_message =
                                            ModbusConverter
                                                .FromUnixTime((ulong)i.res_timestamp_long)
                                                .ToString("yyyyMMdd_HHmmss") + ".cff";
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)i.res_timestamp_long)
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        break;
                                    }
                                default:
                                    {
                                        // Unlisted devices are handled exactly like ЛАЙМ-Плюс,
                                        // with no scaling of the shifted value.
                                        i.res_message = i.filename;
                                        i.res_timestamp_long = ts;
                                        i.res_timestamp_long = ts + dev.regdatar[272] * 1000 * 60;
                                        i.res_message =
                                            ModbusConverter
                                                .FromUnixTime((ulong)i.res_timestamp_long)
                                                .ToString("yyyyMMdd_HHmmss") + ".cff";
                                        i.res_timestamp = ModbusConverter
                                                            .FromUnixTime(
                                                                (ulong)i.res_timestamp_long)
                                                            .ToString("yyyy-MM-dd HH:mm:ss");
                                        break;
                                    }
                            }
                            break;
                        }
                    // Items that are not oscillogram_file keep their IsOsc and devref values
                    // unchanged.
                    default:
                        {
                            break;
                        }
                }
            }
        }




    }
}
