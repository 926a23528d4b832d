/*
 * Keeps program-wide lists in static properties: COM port names, configured ports, devices, signs,
 * facilities with their things, two event journals, and alarm and warning signal lists. The static
 * constructor fills the port names and creates the other lists empty, but not SignatureCollection.
 * Lookup helpers scan these lists in order and return the first match or a fallback.
 * GetFacilityItemByFacilityId also moves currFacility, which decides what ThingCollection returns.
 * An instance's ReadFromXElement creates the signature list and reloads ports and devices from an
 * XML model, replacing earlier contents, so the signature helpers need it to have run first.
 */
using KIWIMonitor.Models;
using KIWIMonitor.StationElements;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// Модель представления набора устройств.
    /// </summary>
    internal class DevicesViewModel : Notifier
    {
        /// <summary>
        /// Element names searched for in the XML model; PortsAttribute and GroupPortAttribute are
        /// both "Port".
        /// </summary>
        public const string PortsAttribute = "Port";
        public const string DevicesAttribute = "DeviceItem";
        public const string AgavaDevicesAttribute = "AgavaDeviceItem";
        //Группы
        public const string GroupPortAttribute = "Port";
        public const string GroupGroupAttribute = "Group";
        public const string GroupBaudRateAttribute = "BaudRate";
        public const string GroupCheckAttribute = "Check";
        public const string GroupStopBitsAttribute = "StopBits";
        //Устройства
        public const string DeviceIdDevAttribute = "IdDev";
        public const string DeviceDevTypeAttribute = "DevType";
        public const string DeviceSignatureAttribute = "Signature";
        public const string DevicePortIdAttribute = "PortId";
        public const string DeviceModbusAddrAttribute = "ModbusAddr";
        public const string DeviceHintAttribute = "Hint";

        public const int MaxLogicOutputCount = 64;

        /// <summary>
        /// Index into FacilityCollection of the current facility; it starts at 0 and changes only
        /// when GetFacilityItemByFacilityId finds a match.
        /// </summary>
        public static int currFacility { get; private set; } = 0;

        public static ObservableCollection<SignItem> SignCollection { get; private set; }
        public static ObservableCollection<DeviceItem> DevicesCollection { get; private set; }
        public static ObservableCollection<PortItem> PortsCollection { get; private set; }
        public static ObservableCollection<string> Ports { get; private set; }
        public static ObservableCollection<ResponseJsonResultItem> FacilityCollection { get; private set; }

        public static ObservableCollection<ResponseJsonEquipmentsResultItem> ThingCollection
        {
            get
            {
                // With no facilities the result is null. Otherwise the current facility's things
                // are returned, and indexing throws ArgumentOutOfRangeException if currFacility is
                // not below the count, e.g. currFacility 2 after the list shrinks to two items.
                if (FacilityCollection.Count > 0)
                    return FacilityCollection[currFacility].things;
                else
                    return null;
            }
            // The setter discards its value; the list is reached only through the facility that
            // owns it.
            set
            {

            }
        }

        //Журналы событий заводов
        private static ObservableCollection<ResponseJsonGetJournalResultItem> currentJournal1 = null;
        private static ObservableCollection<ResponseJsonGetJournalResultItem> currentJournal2 = null;
        public static ObservableCollection<ResponseJsonGetJournalResultItem> CurrentJournal1
        {
            get
            { return currentJournal1; }
            set
            {
                currentJournal1 = value;
            }
        }
        public static ObservableCollection<ResponseJsonGetJournalResultItem> CurrentJournal2
        {
            get
            { return currentJournal2; }
            set
            {
                currentJournal2 = value;
            }
        }

        public static DeviceItem SelectedJournalDev = null;
        public static int SelectedJournal1 = 0;
        public static int SelectedJournal2 = 1;

        public static bool IsJournal1 = true;
        public static bool IsJournal2 = true;

        //Сигнализация
        private static ObservableCollection<Sign> alarmSignalizationCollection;
        public static ObservableCollection<Sign> AlarmSignalizationCollection
        {
            get
            {
                return alarmSignalizationCollection;
            }
            set
            {
                alarmSignalizationCollection = value;
            }
        }
        public static ObservableCollection<Sign> WarningSignalizationCollection { get; private set; }

        public static event PropertyChangedEventHandler PropertyChangedStatic;

        /// <summary>
        /// Raises PropertyChangedStatic with a null sender, so a handler identifies the change only
        /// by the property name.
        /// </summary>
        protected static void OnPropertyChangedStatic(string propertyName)
        {
            if (PropertyChangedStatic != null)
            {
                PropertyChangedStatic(null, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static ObservableCollection<SignatureItem> SignatureCollection { get; private set; }
        /// <summary>
        /// The Default* properties have private setters that nothing in this class assigns, so each
        /// stays null and the lookups below return null on a miss.
        /// </summary>
        public static ResponseJsonResultItem DefaultFacility { get; private set; }
        public static ResponseJsonEquipmentsResultItem DefaultThing { get; private set; }
        public static PortItem DefaultPort { get; private set; }
        public static SignatureItem DefaultSignature { get; private set; }
        public static DeviceItem DefaultDevice { get; private set; }

        static DevicesViewModel()
        {
            // Ports
            Ports = new ObservableCollection<string>();
            // Builds the 256 names COM1 through COM256, running while i is not greater than 256;
            // invariant culture keeps the digits ASCII under any locale.
            for (int i = 1; false == (i > 256); i++)
                Ports.Add("COM" + i.ToString(CultureInfo.InvariantCulture));
            // PortsCollection
            PortsCollection = new ObservableCollection<PortItem>();
            // DevicesCollection
            DevicesCollection = new ObservableCollection<DeviceItem>();
            // SignCollection
            SignCollection = new ObservableCollection<SignItem>();
            // FacilityCollection
            FacilityCollection = new ObservableCollection<ResponseJsonResultItem>();
            // AlarmSignalizationCollection
            AlarmSignalizationCollection = new ObservableCollection<Sign>();
            // WarningSignalizationCollection
            WarningSignalizationCollection = new ObservableCollection<Sign>();
            // CurrentJournal
            CurrentJournal1 = new ObservableCollection<ResponseJsonGetJournalResultItem>();
            CurrentJournal2 = new ObservableCollection<ResponseJsonGetJournalResultItem>();
        }


        /// <summary>
        /// Получить устройство по идентификатору (если устройство не найдено, возвращает устройство по умолчанию).
        /// </summary>
        /// <param name="id"></param>
        public static DeviceItem GetDeviceItemByDevId(int id)
        {
            // On a miss the fallback is DefaultDevice; with duplicate IdDev values the first
            // device in collection order wins.
            DeviceItem item = DefaultDevice;
            foreach (var device in DevicesCollection)
            {
                if (device.IdDev == id)
                {
                    return device;
                }
            }
            return item;
        }
        /// <summary>
        /// Получить порт по идентификатору (если порт не найден, возвращает порт по умолчанию).
        /// </summary>
        /// <param name="id"></param>
        public static PortItem GetPortItemByPortId(int id)
        {
            PortItem item = DefaultPort;
            foreach (var port in PortsCollection)
            {
                // Matches on the port's Group value, so id is a group number; e.g. id 3 returns
                // the first PortItem whose Group is 3.
                if (port.Group == id)
                {
                    return port;
                }
            }
            return item;
        }
        //-------по ид завода-------
        public static ResponseJsonResultItem GetFacilityItemByFacilityId(string id)
        {
            var defFacility = DefaultFacility;
            // num tracks the position of fac so a match can be stored in currFacility; e.g.
            // facilities with ids "a", "b", "c" and id "c" set currFacility to 2. On a miss
            // currFacility is left unchanged.
            int num = 0;
            foreach (var fac in FacilityCollection)
            {
                if (fac.facility.id == id)
                {
                    currFacility = num;
                    return fac;
                }
                num++;
            }
            return defFacility;
        }

        //-------по ид установки-------
        public static ResponseJsonEquipmentsResultItem GetThingItemByThingId(string id)
        {
            var defThing = DefaultThing;

            // Only the things of the facility selected by currFacility are searched, so
            // GetFacilityItemByFacilityId must run first to search another facility; with no
            // facilities loaded the result is null.
            if (ThingCollection == null)
                return null;

            foreach (var thing in ThingCollection)
            {
                if (thing.id == id)
                {
                    return thing;
                }
            }
            return defThing;
        }
        /// <summary>
        /// Получить базу сигнатур по сигнатуре (если сигнатура не найдена, возвращает null).
        /// </summary>
        /// <param name="signature"></param>
        public static SignatureItem GetSignatureItemBySignature(string signature)
        {
            SignatureItem item = null;
            // Exact, case-sensitive match on the signature string; the first match wins.
            foreach (var sign in SignatureCollection)
            {
                if (sign.Signature == signature)
                {
                    return sign;
                }
            }
            return item;
        }

        /// <summary>
        /// Получить из XElement.
        /// </summary>
        /// <param name="xelement">Тег xml-модели.</param>
        public bool ReadFromXElement(XElement xelement)
        {
            // Signatures are rebuilt first, then ports, then devices, whose PortId setter looks up
            // their port. The method returns true whenever it returns, and failures surface only
            // as exceptions.
            CreateSignatureCollection();
            ReadAllPorts(xelement);
            ReadDevices(xelement);
            return true;
        }
        /// <summary>
        /// Заполнение коллекции устройств из данных из модели.
        /// </summary>
        /// <param name="xelement"></param>
        private void ReadDevices(XContainer xelement)
        {
            // Clearing first makes each call replace, not extend, the device list. Descendants
            // finds DeviceItem elements at any depth, in document order, and each is passed to a
            // new DeviceItem.
            DevicesCollection.Clear();
            IEnumerable<XElement> DeviceItemSource = xelement.Descendants(DevicesAttribute);
            foreach (XElement e in DeviceItemSource)
            {
                DeviceItem item = new DeviceItem(e);
                DevicesCollection.Add(item);
            }
        }
        /// <summary>
        /// Заполнение всех коллекций портов из данных из модели.
        /// </summary>
        /// <param name="xelement"></param>
        private void ReadAllPorts(XContainer xelement)
        {
            // The same replace-then-fill pattern, applied to every Port element at any depth.
            PortsCollection.Clear();
            IEnumerable<XElement> PortSource = xelement.Descendants(GroupPortAttribute);
            foreach (XElement e in PortSource)
            {
                PortItem item = new PortItem(e);
                PortsCollection.Add(item);
            }
        }
        /// <summary>
        /// Заполнение коллекций TCP/IP
        /// </summary>
        /// <param name="xelement"></param>
        private void ReadTCPIP(XContainer xelement)
        {
            // Repeats ReadAllPorts step for step: it also clears PortsCollection and reloads it
            // from every Port element.
            PortsCollection.Clear();
            IEnumerable<XElement> PortSource = xelement.Descendants(GroupPortAttribute);
            foreach (XElement e in PortSource)
            {
                PortItem item = new PortItem(e);
                PortsCollection.Add(item);
            }
        }
        /// <summary>
        /// Заполнить коллекцию сигнатур.
        /// </summary>
        private void CreateSignatureCollection()
        {
            // Each call assigns a new collection rather than clearing the old one, so a holder of
            // the previous reference keeps the old list. Entries are not sorted, and lookups
            // return the first entry whose signature or name matches.
            SignatureCollection = new ObservableCollection<SignatureItem>();

            // _ESIGNATURES
            SignatureCollection.Add(new SignatureItem("001.0.2", "Алтей-01"));
            SignatureCollection.Add(new SignatureItem("001.0.0", "Алтей-УЗТ"));
            SignatureCollection.Add(new SignatureItem("001.0.1", "Алтей-ОЗТ"));
            SignatureCollection.Add(new SignatureItem("001.0.8", "Алтей-БЗП"));
            SignatureCollection.Add(new SignatureItem("001.0.9", "Алтей-ПЛК"));

            SignatureCollection.Add(new SignatureItem("001.1.0", "БЗП-01"));
            SignatureCollection.Add(new SignatureItem("001.2.0", "БЗП-02"));
            SignatureCollection.Add(new SignatureItem("001.3.0", "БЗП-03"));

            SignatureCollection.Add(new SignatureItem("081.4.7", "Лютик"));

            SignatureCollection.Add(new SignatureItem("081.5.0", "LAUREL-12"));

            SignatureCollection.Add(new SignatureItem("081.6.0", "Ирис-Ми"));
            SignatureCollection.Add(new SignatureItem("081.6.1", "Ирис-О"));
            SignatureCollection.Add(new SignatureItem("081.6.2", "Ирис-120"));
            SignatureCollection.Add(new SignatureItem("081.6.6", "Ирис-DIN"));
            SignatureCollection.Add(new SignatureItem("081.6.3", "Мелисса"));
            SignatureCollection.Add(new SignatureItem("081.6.4", "Кактус"));
            SignatureCollection.Add(new SignatureItem("081.6.5", "Репей"));

            SignatureCollection.Add(new SignatureItem("091.4.0", "ЛАЙМ-Плюс"));

            SignatureCollection.Add(new SignatureItem("002.9.0", "КРУ-Мнемо-04"));
            SignatureCollection.Add(new SignatureItem("002.9.1", "Концентратор Modbus"));
            SignatureCollection.Add(new SignatureItem("002.9.2", "ЩУП"));
            SignatureCollection.Add(new SignatureItem("002.9.5", "ЭНКС-3м"));
            SignatureCollection.Add(new SignatureItem("002.9.6", "MODBUS-устройство"));

            SignatureCollection.Add(new SignatureItem("002.9.3", "Сириус-ЦС"));
            SignatureCollection.Add(new SignatureItem("002.9.4", "Сириус-ГС"));
            SignatureCollection.Add(new SignatureItem("002.9.7", "Сириус-3-ГС"));

            SignatureCollection.Add(new SignatureItem("002.9.8", "Sepam-20"));
            SignatureCollection.Add(new SignatureItem("002.9.9", "Sepam-40"));
            // _ESIGNATURES END
        }
        public string GetSignatureByName(string name)
        {
            // Exact, case-sensitive name match; a miss returns the placeholder "000.0.0" rather
            // than null.
            string defSignature = "000.0.0";
            foreach (var signature in SignatureCollection)
            {
                if (signature.Name == name)
                    return signature.Signature;
            }
            return defSignature;
        }
        public string GetNameBySignature(string signature)
        {
            // A miss returns the fixed text "Неизвестно" rather than null, unlike
            // GetSignatureItemBySignature.
            string defName = "Неизвестно";
            foreach (var sign in SignatureCollection)
            {
                if (sign.Signature == signature)
                    return sign.Name;
            }
            return defName;
        }



    }
}
