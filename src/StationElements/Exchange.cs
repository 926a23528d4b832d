/*
 * Polls every device of a port in an endless background loop and turns each result into connection
 * state, diagram updates, signals and file downloads. StartThreadRead registers and starts the
 * thread. ThreadRead picks the devices whose PortId equals the port's Group, and for each one
 * reads either Modbus ranges through the shared static client or cloud registers over HTTP. A
 * device is marked without a link only after MaxTryCount failed cycles in a row. Every cloud call
 * goes through SendRequestAgave, which adds the port's session keys and turns any failure into
 * null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Windows;
using KIWIMonitor.Models;
using KIWIMonitor.StationElements;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor
{
    /// <summary>
    /// Опрос устройств порта в фоновом потоке (RTU и TCP через общий клиент Modbus, WEB через
    /// облако AGAVE) и запросы к облаку.
    /// </summary>
    public partial class Exchange
    {
        /// <summary>
        /// Общий клиент: Modbus пропускает через него весь обмен по очереди.
        /// </summary>
        public static ModbusClient.ModbusClient modbusClient = new ModbusClient.ModbusClient();
        public static ResponseJson_facilities resultFacilities;
        public static ResponseJson_equipments resultEquipments;

        /// <summary>
        /// Столько циклов опроса подряд без ответа, и устройство считается без связи.
        /// </summary>
        private const int MaxTryCount = 3;
        /// <summary>
        /// A single client is shared by all ports. When the 10-second timeout is hit,
        /// SendRequestAgave catches the exception and returns null.
        /// </summary>
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public Exchange(PortItem port, uint addrMb)
        {
        }

        /// <summary>
        /// Запускает поток опроса порта; StopMonitoring прерывает его (MainWindow.AddThread).
        /// </summary>
        public void StartThreadRead(PortItem port)
        {
            // A background thread does not keep the process alive after the window closes. It is
            // handed to the main window before it starts.
            Thread thread = new Thread(() => ThreadRead(port)) { IsBackground = true };
            ((MainWindow)Application.Current.MainWindow).AddThread(thread);
            thread.Start();
        }

        private static void ThreadRead(PortItem port)
        {
            while (true)
            {
                // A copy of the device collection is taken each cycle, so devices added or removed
                // elsewhere do not disturb the loop over this cycle.
                foreach (DeviceItem dev in DevicesViewModel.DevicesCollection.ToArray())
                {
                    // The device's PortId is matched against the port's Group number, not against
                    // the port name.
                    if (dev.PortId != port.Group) continue;
                    // The back reference to the port is set again on every cycle for each device.
                    dev.portref = port;
                    bool ok;
                    try
                    {
                        // A thrown exception counts as a failed read like a false result. The
                        // filter stops a thread abort from being logged and counted as a failure.
                        ok = port.IsWEB ? ReadWeb(port, dev) : ReadModbus(port, dev);
                    }
                    catch (Exception e) when (!(e is ThreadAbortException))
                    {
                        KIWIMonitor.Helpers.Utils.AddLogRecord("Опрос " + dev.Hint + ": " + e.Message);
                        ok = false;
                    }
                    // This second try is separate, so a failure in the diagram, signal or file
                    // steps is logged but does not change the connection count for this cycle. It
                    // does skip the steps that follow it for this device.
                    try
                    {
                        if (ok)
                        {
                            // One good read clears the failure count at once.
                            dev.TryCount = 0;
                            dev.Connected = true;
                            dev.DevStatus = "Подключено";
                        }
                        else if (++dev.TryCount >= MaxTryCount)
                        {
                            dev.Connected = false;
                            dev.DevStatus = "Нет связи";
                        }
                        // Схемы принадлежат окну: их список берётся в потоке окна.
                        foreach (DiagramViewModel diag in Application.Current.Dispatcher.Invoke(() => DeviceViewModel.PublicDiagramCollection.ToArray()))
                            if (diag != null) RefreshItemsData(diag, dev);
                        // Signals and file downloads run on every cycle, whether or not the read
                        // succeeded.
                        UpdateSignals(dev);
                        DownloadFiles(port, dev);
                    }
                    catch (Exception e) when (!(e is ThreadAbortException))
                    {
                        KIWIMonitor.Helpers.Utils.AddLogRecord("Опрос " + dev.Hint + ": " + e.Message);
                    }
                }
                // Port states are refreshed once per cycle, after every device of the port has
                // been handled.
                MainWindow.UpdateAllPortsState();
                // The pause is in milliseconds, and PortItem defaults ScanRate to 1000.
                Thread.Sleep(port.ScanRate);
            }
        }

        /// <summary>
        /// Читает диапазоны scanDiap в regdatar; false, если хоть один не прочитан.
        /// </summary>
        private static bool ReadModbus(PortItem port, DeviceItem dev)
        {
            // The range index is kept in a field of the device, not in a local variable, and runs
            // over scanDiap in order.
            for (dev.currDiapIndex = 0; dev.currDiapIndex < dev.scanDiap.Count; dev.currDiapIndex++)
            {
                ScanDiap diap = dev.scanDiap[dev.currDiapIndex];
                var fn = (Modbus.MB_Functions)diap.Func;
                byte[] res = port.IsTCP
                    ? modbusClient.SendRequestTCP(dev, port, (ushort)dev.ModbusAddr, fn, (ushort)diap.StartAddr, diap.Count)
                    : modbusClient.SendRequest(dev, port, (ushort)dev.ModbusAddr, fn, (ushort)diap.StartAddr, diap.Count);
                // The first range without an answer ends the read. The ranges before it have
                // already been written to regdatar, and the ones after it keep their old values.
                if (res == null) return false;
                // The answer is parsed according to the transport, and the receiver gets regdatar
                // by reference, so it may replace the array.
                if (port.IsTCP) MainWindow.ReceiveDataTCP(fn, (ushort)diap.StartAddr, res, ref dev.regdatar, diap.Count);
                else MainWindow.ReceiveDataRTU(fn, (ushort)diap.StartAddr, res, ref dev.regdatar, diap.Count);
            }
            return true;
        }

        /// <summary>
        /// Регистры устройства из облака: POST things/{ThingId}/registers.
        /// </summary>
        private static bool ReadWeb(PortItem port, DeviceItem dev)
        {
            // Each range becomes one request entry, with the start address as four upper-case hex
            // digits: 256 becomes "0100".
            var body = new RequestRegisters { registers = new ObservableCollection<RequestRegister>() };
            foreach (ScanDiap diap in dev.scanDiap.ToArray())
                body.registers.Add(new RequestRegister { start = diap.StartAddr.ToString("X4"), quantity = (short)diap.Count, functioncode = (short)diap.Func });
            string reply = SendRequestAgave(port, "POST", port.URL + "things/" + dev.ThingId + "/registers", JsonSerializer.Serialize(body));
            // The port's state reflects only whether the cloud answered at all, not whether the
            // device is online.
            port.OpenStateExchange = reply != null;
            port.PortConnectionStatus = reply != null ? "Соединено" : "Соединение разорвано";
            if (reply == null) return false;
            dev.resultRegisters = JsonSerializer.Deserialize<ResponseJson_getRegisters>(reply);
            MainWindow.ReceiveWebData(dev.resultRegisters, ref dev.regdatar);
            // A reply for an offline device still stores its registers, but the result counts as a
            // failed read.
            return dev.resultRegisters.result.shadow.online;
        }

        /// <summary>
        /// Вход в облако: POST auth/login; null, если вход отклонён или сервер не ответил.
        /// </summary>
        public static ResponseJson_authorizationPsw authorizationpsw(PortItem port, string url, AuthorizationPsw auth)
        {
            string reply = SendRequestAgave(port, "POST", url + "auth/login", JsonSerializer.Serialize(auth));
            if (reply == null) return null;
            var result = JsonSerializer.Deserialize<ResponseJson_authorizationPsw>(reply);
            // A reply without an accessKeyId is treated the same as no reply.
            return result?.result?.accessKeyId != null ? result : null;
        }

        /// <summary>
        /// Запрос к облаку с ключами сеанса порта; текст ответа или null при ошибке.
        /// </summary>
        public static string SendRequestAgave(PortItem port, string method, string url, string body = "", object extra = null)
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), url);
                // Before a successful login, the port has no keys and the request goes without
                // them.
                ResponseJsonUser keys = port.resultAuthorizationPsw?.result;
                if (keys != null)
                {
                    request.Headers.Add("X-Access-Key-Id", keys.accessKeyId);
                    request.Headers.Add("X-Secret-Access-Key", keys.secretAccessKey);
                }
                // Every method other than GET gets a JSON body, and a null body is sent as an
                // empty string.
                if (method != "GET") request.Content = new StringContent(body ?? "", Encoding.UTF8, "application/json");
                // Result blocks the polling thread until the reply arrives or the timeout is
                // reached. A non-success status returns null, the same as a failure.
                using (HttpResponseMessage response = http.SendAsync(request).Result)
                    return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().Result : null;
            }
            catch (Exception)
            {
                // Every exception, including a timeout, gives null, so callers cannot tell the
                // cause apart.
                return null;
            }
        }
    }
}
