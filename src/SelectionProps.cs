/*
 * Handles the device list's context menu. The two click handlers act on
 * currdata.currdevforcontextmenu, which must be set before the click. ShowJournal fetches the
 * device's journal and opens it, and GoToKiwi makes its port current and connects it.
 * GenerateTUPopUp adds one item per TU command, and each item's click checks the TU licence and
 * calls SendTU. SendTU picks the cloud or the Modbus path by port type and reports the result in a
 * message box.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using KIWIMonitor.Models;
using KIWIMonitor.StationElements;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor
{
    /// <summary>
    /// Пункты контекстного меню устройства (список устройств): журнал, подключение, команды ТУ.
    /// Устройство меню - currdata.currdevforcontextmenu.
    /// </summary>
    public static class SelectionProps
    {
        /// <summary>
        /// "Показать журнал (Agave)": журнал устройства из облака на вкладке журналов.
        /// </summary>
        public static void ShowJournal_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            DeviceItem dev = mainWindow.currdata.currdevforcontextmenu;
            // On failure only the message is shown; the journal tab is not opened.
            if (!Exchange.GetJournal(dev))
            {
                MessageBox.Show("Не удалось получить журнал устройства \"" + dev.HintToView + "\"", "KIWI-Monitor");
                return;
            }
            mainWindow.ShowJournal(dev);
        }

        /// <summary>
        /// "Подключиться к устройству (только RTU и TCP)": открывает порт устройства и запускает
        /// его опрос, если порт ещё не открыт.
        /// </summary>
        public static void GoToKiwi_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            DeviceItem dev = mainWindow.currdata.currdevforcontextmenu;
            PortItem port = DevicesViewModel.GetPortItemByPortId(dev.PortId);
            // The port becomes current before the open check, so it is selected even when already
            // open. A WEB port is selected but not connected.
            mainWindow.currdata.currentport = port;
            if (port.OpenState) return;
            if (port.IsRTU) mainWindow.ConnectSerialWithParams(port, 1u);
            if (port.IsTCP) mainWindow.ConnectTCPWithParams(port, 1u);
        }

        /// <summary>
        /// Добавляет в меню по пункту на каждую команду ТУ устройства.
        /// </summary>
        public static void GenerateTUPopUp(DeviceItem device, ContextMenu menu)
        {
            foreach (Command command in device.manualTU)
            {
                MenuItem item = new MenuItem();
                item.Header = command.RequestName;
                // Each iteration has its own command variable, so every item sends its own
                // command. The licence is checked at each click, not when the menu is built.
                item.Click += (s, e) =>
                {
                    if (MainWindow.CheckTULicense())
                        SendTU(device, command);
                };
                menu.Items.Add(item);
            }
        }

        /// <summary>
        /// Отправляет команду ТУ: RTU/TCP через общий клиент Modbus, WEB через облако.
        /// </summary>
        public static void SendTU(DeviceItem dev, Command command)
        {
            // dev.portref is overwritten with the lookup result, even when that is null.
            PortItem port = dev.portref = DevicesViewModel.GetPortItemByPortId(dev.PortId);
            if (port == null) return;
            bool done;
            if (port.IsWEB)
            {
                var body = new RequestCommand
                {
                    command = command.HasManualRequest0 ? command.ManualRequest0 : command.funcCommand.ToString("X2") + command.addrCommand.ToString("X4") + command.dataCommand.ToString("X4"),
                    password_command = command.HasPassw ? command.addrPassw.ToString("X4") : ""
                };
                // port.URL is joined directly with "things/", so it must end with a slash. Any
                // non-null reply counts as sent.
                done = Exchange.SendRequestAgave(port, "POST", port.URL + "things/" + dev.ThingId + "/commands", JsonSerializer.Serialize(body)) != null;
            }
            else
            {
                ushort addr = (ushort)dev.ModbusAddr;
                // Сначала регистр пароля (доступ к управлению).
                if (command.HasPassw && !Exchange.modbusClient.TrySetAccessToReg(dev, command.addrPassw))
                {
                    MessageBox.Show("Устройство не дало доступ к управлению", "KIWI-Monitor");
                    return;
                }
                done = true;
                if (command.HasManualRequest0)
                    done = SendManual(dev, port, addr, command.ManualRequest0);
                // The && stops the second request after a failed first one. With only
                // ManualRequest1 set, done starts true, so it is sent.
                if (command.HasManualRequest1)
                    done = done && SendManual(dev, port, addr, command.ManualRequest1);
                if (!command.HasManualRequest0 && !command.HasManualRequest1)
                {
                    var fn = (Modbus.MB_Functions)command.funcCommand;
                    ushort[] value = new ushort[] { command.dataCommand };
                    done = (port.IsTCP
                        ? Exchange.modbusClient.SendRequestTCP(dev, port, addr, fn, command.addrCommand, 1, value)
                        : Exchange.modbusClient.SendRequest(dev, port, addr, fn, command.addrCommand, 1, value)) != null;
                }
            }
            MessageBox.Show("Команда \"" + command.RequestName + "\" " + (done ? "отправлена" : "не выполнена: нет ответа"), "KIWI-Monitor");
        }

        private static bool SendManual(DeviceItem dev, PortItem port, ushort addr, string request)
        {
            // TCP sends the raw text through SendRequestTCP with no function, address, count or
            // data, and RTU uses SendRequestManual; either way a non-null reply means success.
            if (port.IsTCP)
                return Exchange.modbusClient.SendRequestTCP(dev, port, addr, Modbus.MB_Functions.MB_NOT_A_FUNCTION, 0, 0, null, true, request) != null;
            return Exchange.modbusClient.SendRequestManual(dev, port, addr, request) != null;
        }
    }
}
