/*
 * Models one monitored device in the station tree. It records how the device is reached (a serial
 * or TCP port through PortId, or a facility and thing through FacilityId and ThingId), which scan
 * ranges and manual commands it has, and the alarm, warning and connection state the UI shows.
 * Assigning Signature sets most of this up: the code is mapped to a device name, and the scan
 * ranges, command list and SignList are replaced with defaults for that name. PortStatus and
 * ObjectStatus store nothing; each read scans DevicesViewModel.DevicesCollection for devices on
 * the same port or diagram. XML persistence uses ToXElement, FromXElement and a constructor that
 * reads ScanDiap, SignItem and TUCommand children, and a nested class turns an oscillogram byte
 * buffer into header fields and record slices.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows;
using KIWIMonitor.ModbusClient;
using System.Windows.Input;
using KIWIMonitor.ViewModels;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.IO;
using KIWIMonitor.Models;
using System.Printing;
using OxyPlot;

namespace KIWIMonitor.StationElements
{
    /// <summary>
    /// The class is sealed, so the ToXElement and FromXElement overrides below are the last step of
    /// serialization for a device. The status getters treat every entry of
    /// DevicesViewModel.DevicesCollection as a DeviceItem and combine the states of related devices
    /// from it.
    /// </summary>
    public sealed class DeviceItem : StationElement
    {
        public const string ItemName = "DeviceItem";
        /// <summary>
        /// ToXElement and FromXElement both use these attribute-name constants. Renaming one
        /// changes the saved XML format, and files written under the old name stop loading that
        /// value.
        /// </summary>
        public const string IdDevAttributeName = "IdDev";
        public const string DevTypeAttributeName = "DevType";
        public const string OscDownloadingAttributeName = "OscDownloading";
        public const string AlarmSignalizationAddrAttributeName = "AlarmSignalizationAddr";
        public const string AlarmSignalizationBitAttributeName = "AlarmSignalizationBit";
        public const string WarningSignalizationAddrAttributeName = "WarningSignalizationAddr";
        public const string WarningSignalizationBitAttributeName = "WarningSignalizationBit";
        /// <summary>
        /// The attribute is named Guid, not Id. FromXElement reads the Id property from this
        /// attribute name.
        /// </summary>
        public const string IdAttributeName = "Guid";
        public const string JournalsDownloadingAttributeName = "JournalsDownloading";
        public const string DiagIdAttributeName = "DiagId";
        public const string SignatureAttributeName = "Signature";
        public const string PortIdAttributeName = "PortId";
        public const string ModbusAddrAttributeName = "ModbusAddr";
        public const string HintAttributeName = "Hint";
        public const string FacilityIdAttributeName = "FacilityId";
        public const string ThingIdAttributeName = "ThingId";

        /// <summary>
        /// Holds per-device signal definitions read from SignItem children by the XML constructor.
        /// It is separate from SignList, which the Signature setter rebuilds from the global
        /// DevicesViewModel.SignCollection.
        /// </summary>
        public ObservableCollection<SignItem> privSignList
        {
            get; set;
        }

        /// <summary>
        /// Holds the scan ranges for this device. In most cases the Signature setter clears and
        /// refills this list. Ranges loaded from XML or edited by the user survive a Signature
        /// change only in the case that adds one range to an empty list and never clears it.
        /// </summary>
        public ObservableCollection<ScanDiap> scanDiap
        {
            get; set;
        }

        /// <summary>
        /// Holds the manual commands offered for this device. They come from the Signature setter
        /// defaults or from TUCommand children, and DeleteItemCommand removes entries.
        /// </summary>
        public ObservableCollection<Command> manualTU
        {
            get; set;
        }

        /// <summary>
        /// This flag feeds ObjectStatus for every device that shares this DiagId. On a real change
        /// the setter notifies IsFlagAlarm, ObjectStatus and PortStatus for this instance only. It
        /// then refreshes the diagram found by DiagId, so other devices in the group recompute
        /// their ObjectStatus only when it is read again.
        /// </summary>
        public bool IsFlagAlarm
        {
            get
            {
                return isFlagAlarm;
            }
            set
            {

                // Writing the value already held returns at once, so repeated writes of the same
                // flag cause no UI work and no diagram refresh.
                if (isFlagAlarm != value)
                {
                    isFlagAlarm = value;
                    NotifyPropertyChanged("IsFlagAlarm");
                    NotifyPropertyChanged("ObjectStatus");
                    NotifyPropertyChanged("PortStatus");
                    // Dispatcher.Invoke runs the diagram lookup and UpdateDiag on the UI thread
                    // and blocks the caller until they finish, so this setter can be used from a
                    // non-UI thread. The lookup runs twice: once to test for null, once to call
                    // UpdateDiag.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (MainWindow.GetDiagByDiagId(DiagId) != null)
                            MainWindow.GetDiagByDiagId(DiagId).UpdateDiag();
                    }));
                }
            }
        }
        
        /// <summary>
        /// Lets outside code force a PortStatus refresh. PortStatus depends on portref.OpenState
        /// and on the Connected state of other devices, and neither raises a notification on this
        /// instance by itself.
        /// </summary>
        public void UpdatePort()
        {
            NotifyPropertyChanged("PortStatus");
        }

        /// <summary>
        /// Works the same way as IsFlagAlarm. A warning appears in ObjectStatus as 3 only when no
        /// device in the group is alarmed or disconnected, so it has the lowest precedence of the
        /// three flags.
        /// </summary>
        public bool IsFlagWarning
        {
            get
            {
                return isFlagWarning;
            }
            set
            {
                if (isFlagWarning != value)
                {
                    isFlagWarning = value;
                    NotifyPropertyChanged("IsFlagWarning");
                    NotifyPropertyChanged("ObjectStatus");
                    NotifyPropertyChanged("PortStatus");
                    // The diagram refresh is marshalled to the UI thread and awaited, as in
                    // IsFlagAlarm.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (MainWindow.GetDiagByDiagId(DiagId) != null)
                            MainWindow.GetDiagByDiagId(DiagId).UpdateDiag();
                    }));
                }
            }
        }

        private bool isExpanded;

        /// <summary>
        /// Holds the expansion state for the tree view. It raises a notification only when the
        /// value actually changes.
        /// </summary>
        public bool IsExpandedItem
        {
            get
            {
                return isExpanded;
            }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    NotifyPropertyChanged("IsExpandedItem");
                }
            }
        }

        /// <summary>
        /// Scans DevicesViewModel.PortsCollection for the first port whose Group equals PortId and
        /// returns that port's IsWEB flag. Later ports with the same Group are never checked, and
        /// no match gives false. The value is recomputed on every read; the PortId setter notifies
        /// this name so bindings fetch it again.
        /// </summary>
        public bool IsWEB
        {
            get
            {
                foreach (PortItem l in DevicesViewModel.PortsCollection)
                    if (l.Group == PortId)
                    {
                        if (l.IsWEB)
                            return true;
                        else
                            return false;
                    }
                return false;
            }
        }
        /// <summary>
        /// Uses the same first-match lookup as IsWEB and returns the matched port's IsTCP flag. It
        /// returns false when no port's Group equals PortId.
        /// </summary>
        public bool IsTCP
        {
            get
            {
                foreach (PortItem l in DevicesViewModel.PortsCollection)
                    if (l.Group == PortId)
                    {
                        if (l.IsTCP)
                            return true;
                        else
                            return false;
                    }
                return false;
            }
        }

        /// <summary>
        /// Uses the same lookup again for IsRTU. Together with IsTCP it decides
        /// OscDownloadingVisible in the PortId setter and in the four Signature-setter cases that
        /// can show the oscillogram option. Each call rescans PortsCollection.
        /// </summary>
        public bool IsRTU
        {
            get
            {
                foreach (PortItem l in DevicesViewModel.PortsCollection)
                    if (l.Group == PortId)
                    {
                        if (l.IsRTU)
                            return true;
                        else
                            return false;
                    }
                return false;
            }
        }

        /// <summary>
        /// A read-only pass-through to the project setting; reading it on any device gives the same
        /// ProjectViewModel value.
        /// </summary>
        public bool IsArch
        {
            get
            {
                return ProjectViewModel.ArchEnabled_Project;
            }
        }

        public bool IsArchPeriodic
        {
            get
            {
                return ProjectViewModel.ArchPeriodicEnabled_Project;
            }
        }



        /// <summary>
        /// A read-only pass-through to ProjectViewModel.ArchPeriodicTotalSKM. No setter here
        /// changes it.
        /// </summary>
        public long ArchPeriodicTotalS
        {
            get
            {
                return ProjectViewModel.ArchPeriodicTotalSKM;
            }
        }

        public long archPeriodicTotalS = 0;

        public long lastArchStamp = 0;


        /// <summary>
        /// Backed by the public field lastArchStamp. Writing that field directly skips the change
        /// notification, so code that needs the UI to update must go through this property.
        /// </summary>
        public long LastArchStamp
        {
            get
            {
                return lastArchStamp;
            }
            set
            {
                if (lastArchStamp != value)
                {
                    lastArchStamp = value;
                    NotifyPropertyChanged("LastArchStamp");
                }
            }
        }

        /// <summary>
        /// The ArchPeriodic properties from here on read and write values kept in ProjectViewModel,
        /// not in this device. ToXElement does not write them.
        /// </summary>
        public long ArchPeriodicTotalSS
        {
            get
            {
                return ProjectViewModel.ArchPeriodicTotalSS_Project;
            }
            set
            {
                ProjectViewModel.ArchPeriodicTotalSS_Project = value;
            }
        }

        public long archPeriodicTotalSS = 0;

        /// <summary>
        /// A pass-through setter with no notification of its own. Bindings see the new value only
        /// after some other notification for this name, or for a name that depends on it.
        /// </summary>
        public long ArchPeriodicSS
        {
            get
            {
                return ProjectViewModel.ArchPeriodicSS_Project;
            }
            set
            {
                ProjectViewModel.ArchPeriodicSS_Project = value;
            }
        }

        public long archPeriodicSS = 0;



        /// <summary>
        /// A pass-through for the minutes value; like the seconds setter, it raises no
        /// notification.
        /// </summary>
        public long ArchPeriodicMM
        {
            get
            {
                return ProjectViewModel.ArchPeriodicMM_Project;
            }
            set
            {
                ProjectViewModel.ArchPeriodicMM_Project = value;
            }
        }

        public long archPeriodicMM = 0;

        /// <summary>
        /// This is the only pass-through setter here that raises a notification, and it uses the
        /// name ArchPeriodicTotalSS rather than its own. Bindings to the total therefore refresh
        /// after an hours change, but not after a change to seconds, minutes or days.
        /// </summary>
        public long ArchPeriodicHH
        {
            get
            {
                return ProjectViewModel.ArchPeriodicHH_Project;
            }
            set
            {
                ProjectViewModel.ArchPeriodicHH_Project = value;
                NotifyPropertyChanged("ArchPeriodicTotalSS");
            }
        }
        public long archPeriodicHH = 0;

        /// <summary>
        /// A pass-through for the days value, without notification.
        /// </summary>
        public long ArchPeriodicDD
        {
            get
            {
                return ProjectViewModel.ArchPeriodicDD_Project;
            }
            set
            {
                ProjectViewModel.ArchPeriodicDD_Project = value;
            }
        }

        public long archPeriodicDD = 0;

        private ObservableCollection<Sign> signList;

        /// <summary>
        /// True for exactly five signature codes. It switches on the signature field, not on
        /// DeviceNameString. Three of the codes (001.9.5, 002.9.5 and 002.9.6) reach the
        /// Signature-setter case that keeps existing scan ranges. 091.4.0 maps to a name whose case
        /// replaces them, and 001.9.6 has no name, so it falls into the default branch, which
        /// clears them.
        /// </summary>
        public bool IsCustomModbus
        {
            get
            {
                switch (signature)
                {
                    case "001.9.5":
                    case "002.9.5":
                    case "001.9.6":
                    case "002.9.6":
                    case "091.4.0":
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Reads the flag from the application's main window on every access.
        /// Application.Current.MainWindow must be a MainWindow instance or the cast throws
        /// InvalidCastException.
        /// </summary>
        public bool IsSuperMode
        {
            get
            {
                return ((MainWindow)Application.Current.MainWindow).currdata.IsSuperMode;
            }
        }

        /// <summary>
        /// A count that tolerates a null list: it returns 0 when scanDiap is null. The Signature
        /// setter tests it right after clearing, so in those cases the defaults are always added.
        /// </summary>
        public int scadDiapCount
        {
            get
            {
                if (scanDiap != null)
                    return scanDiap.Count;
                else
                    return 0;
            }
        }

        /// <summary>
        /// The same null-tolerant count for manualTU. The Signature setter uses it the same way.
        /// </summary>
        public int manualTUCount
        {
            get
            {
                if (manualTU != null)
                    return manualTU.Count;
                else
                    return 0;
            }
        }

        /// <summary>
        /// The UI binds this command to remove a list entry. Only the parameterless constructor
        /// assigns it.
        /// </summary>
        public ICommand DeleteItemCommand
        {
            get; set;
        }

        /// <summary>
        /// The as-cast turns any argument that is not a ScanDiap into null. Removing null finds no
        /// match, so such a call changes nothing.
        /// </summary>
        void DeleteItem(object item)
        {
            scanDiap.Remove(item as ScanDiap);
        }

        /// <summary>
        /// The setter notifies on every assignment, even when it receives the same instance. The
        /// Signature setter clears the old collection in place before assigning a new one, so any
        /// other holder of the old instance sees it empty.
        /// </summary>
        public ObservableCollection<Sign> SignList
        {
            get
            {
                return signList;
            }
            set
            {
                signList = value;
                NotifyPropertyChanged("SignList");
            }
        }
        /// <summary>
        /// RegDataR wraps this array with no notification and no copy. It is separate from the
        /// preallocated regdatar array further down.
        /// </summary>
        private ushort[] regDataR_;

        public ushort[] RegDataR
        {
            get
            {
                return regDataR_;
            }
            set
            {
                regDataR_ = value;
            }
        }

        /// <summary>
        /// PortStatus reads OpenState from this port object. While it is null, PortStatus reports 0
        /// whatever the devices' states are.
        /// </summary>
        public PortItem portref = null;

        public ObservableCollection<ResponseJsonGetJournalResultItem> MessageLog = null;
        public ObservableCollection<ResponseJsonGetJournalResultItem> EventLog = null;
        public ObservableCollection<ResponseJsonGetJournalResultItem> OscLog = null;
        public ResponseJsonGetJournalResultMain journals = null;
        public ResponseJsonGetJournalResultMain osclist = null;
        public ResponseJson_getRegisters resultRegisters = null;
		public int OscCount = -1;
        public Osc LastOsc;
        public ObservableCollection<Osc> Oscs;

        /// <summary>
        /// These are the backing fields of IsFlagAlarm and IsFlagWarning. Writing them directly
        /// skips the notifications and the diagram refresh that the properties perform.
        /// </summary>
        bool isFlagAlarm = false;
        bool isFlagWarning = false;
        
        public bool isArch = false;
        public bool isArchPeriodic = false;

        /// <summary>
        /// Assignment order matters here. Signature starts as null, so assigning it runs the
        /// setter: it creates empty lists, hides the oscillogram option, finds no device name and
        /// clears scanDiap. The lists are then replaced just below. PortId = -1 differs from the
        /// default 0, so its setter runs a port lookup. TypeConnection is assigned after PortId, so
        /// serial overrides anything the PortId setter picked.
        /// </summary>
        public DeviceItem()
		{
            IdDev = 0;
			DevType = 0;
			Signature = "";
            PortId = -1;
            ModbusAddr = 1;
            FacilityId = "";
            ThingId = "";
            TypeConnection = dRTUConnection;
			Hint = "";
            scanDiap = new ObservableCollection<ScanDiap>();
            manualTU = new ObservableCollection<Command>();
            privSignList = new ObservableCollection<SignItem>();
            // The lambda checks for Command first and removes that from manualTU. Any other
            // argument goes to DeleteItem, which removes only ScanDiap items.
            DeleteItemCommand = new SimpleCommand(x => { if (x is Command) manualTU.Remove((Command)x); else DeleteItem(x); });
            Oscs = new ObservableCollection<Osc>();
            OscDownloading = false;
            JournalsDownloading = false;
            // Each new instance gets a fresh Guid. FromXElement overwrites it when the saved
            // element carries a Guid attribute.
            Id = System.Guid.NewGuid();
        }
		/// <summary>
		/// PortId = 0 equals the field default, so unlike the parameterless constructor the PortId
		/// setter does not run and no port lookup happens. TypeConnection keeps its initial value
		/// 0, the serial type, and Id stays empty until FromXElement fills it.
		/// </summary>
		public DeviceItem(StationElement parent) : base(parent)
		{
			IdDev = 0;
			DevType = 0;
			Signature = "";
			PortId = 0;
			ModbusAddr = 1;
            FacilityId = "";
            ThingId = "";
            Hint = "";
            scanDiap = new ObservableCollection<ScanDiap>();
            manualTU = new ObservableCollection<Command>();
            privSignList = new ObservableCollection<SignItem>();
            Oscs = new ObservableCollection<Osc>();
        }

        /// <summary>
        /// Reads three kinds of child elements after base(attr) has run. Each kind is first
        /// gathered into a temporary list. The list replaces the member collection only when at
        /// least one child was found, so an element without such children leaves that member as it
        /// was when this body started. A malformed or oversized number throws FormatException or
        /// OverflowException from Convert and aborts construction.
        /// </summary>
        public DeviceItem(XElement attr)
            : base(attr)
        {

            IEnumerable<XElement> scanDiaps = attr.Elements("ScanDiap");
            ObservableCollection<ScanDiap> scld = new ObservableCollection<ScanDiap>();
            Oscs = new ObservableCollection<Osc>();

            int c = 0;
            foreach (XElement xel in scanDiaps)
            {
                ScanDiap scd = new ScanDiap();
                XAttribute xa;
                // StartAddr is always parsed as hexadecimal, with or without a 0x prefix. "100"
                // and "0x100" both give 256.
                xa = xel.Attribute("StartAddr");
                if (xa != null)
                {
                    int nValue = 0;
                    nValue = Convert.ToInt32(xa.Value, 16);
                    scd.StartAddr = nValue;
                }
                // Count is parsed as decimal. "96" gives 96, while "0x60" throws FormatException.
                xa = xel.Attribute("Count");
                if (xa != null)
                {
                    int nValue = 0;
                    nValue = Convert.ToInt32(xa.Value);
                    scd.Count = nValue;
                }
                // Func accepts three spellings. "$10" is rewritten to "0x10", which parses as hex
                // to 16, and "0x10" also parses as hex to 16. Plain "16" is read as decimal and
                // also gives 16, while "A" without a prefix throws FormatException.
                xa = xel.Attribute("Func");
                if (xa != null)
                {
                    int nValue = 3;
                    if (xa.Value.IndexOf("$") >= 0)
                    {
                        string hex = xa.Value.Replace("$", "0x");
                        nValue = Convert.ToInt32(hex, 16);
                    }
                    else if (xa.Value.IndexOf("0x") >= 0)
                    {
                        string hex = xa.Value;
                        nValue = Convert.ToInt32(hex, 16);
                    }
                    else
                        nValue = Convert.ToInt32(xa.Value);
                    scd.Func = nValue;
                    scd.Func = nValue;
                }
                c++;
                scld.Add(scd);
            }

            // The gathered ranges go into a fresh collection, so scanDiap becomes a new instance.
            // The auto-property raises no notification for this replacement.
            if (scld.Count() > 0)
            {
                scanDiap = new ObservableCollection<ScanDiap>();
                foreach (ScanDiap x in scld)
                    scanDiap.Add(x);
            }

            IEnumerable<XElement> sItems = attr.Elements("SignItem");
            ObservableCollection<SignItem> sild = new ObservableCollection<SignItem>();


            c = 0;
            foreach (XElement xel in sItems)
            {
                SignItem sig = new SignItem();
                XAttribute xa;
                // Addr and Bit are both hexadecimal: Bit "F" gives 15. The ushort cast keeps only
                // the low 16 bits in the default unchecked context.
                xa = xel.Attribute("Addr");
                if (xa != null)
                {
                    int nValue = 0;
                    nValue = Convert.ToInt32(xa.Value, 16);
                    sig.Addr = nValue;
                }
                xa = xel.Attribute("Bit");
                if (xa != null)
                {
                    int nValue = 0;
                    nValue = Convert.ToInt32(xa.Value, 16);
                    sig.Bit = (ushort)nValue;
                }
                // Ttype and Caption are copied as raw text. A missing attribute leaves the
                // SignItem's own default in place.
                xa = xel.Attribute("Ttype");
                if (xa != null)
                {
                    sig.Ttype = xa.Value.ToString();
                }
                xa = xel.Attribute("Caption");
                if (xa != null)
                {
                    sig.Caption = xa.Value.ToString();
                }
                c++;
                sild.Add(sig);
            }
            // As with the ranges, privSignList is replaced only when at least one SignItem child
            // exists.
            if (sild.Count() > 0)
            {
                privSignList = new ObservableCollection<SignItem>();
                foreach (SignItem x in sild)
                    privSignList.Add(x);
            }

            IEnumerable<XElement> sTUs = attr.Elements("TUCommand");
            ObservableCollection<Command> stud = new ObservableCollection<Command>();


            c = 0;
            foreach (XElement xel in sTUs)
            {
                Command command = new Command();
                XAttribute xa;
                // FuncCommand is hexadecimal and cast to byte, so "1FF" (511) becomes 255 in the
                // default unchecked context. DataCommand, AddrCommand and AddrPassw below are
                // hexadecimal values cast to ushort the same way.
                xa = xel.Attribute("FuncCommand");
                if (xa != null)
                {
                    int nValue = 0;
                    nValue = Convert.ToInt32(xa.Value, 16);
                    command.funcCommand = (byte)nValue;
                }
                xa = xel.Attribute("DataCommand");
                if (xa != null)
                {
                    int nValue = 0;
                    nValue = Convert.ToInt32(xa.Value, 16);
                    command.dataCommand = (ushort)nValue;
                }
                xa = xel.Attribute("AddrCommand");
                if (xa != null)
                {
                    int nValue = 0;
                    nValue = Convert.ToInt32(xa.Value, 16);
                    command.addrCommand = (ushort)nValue;
                }
                xa = xel.Attribute("AddrPassw");
                if (xa != null)
                {
                    int nValue = 0;
                    nValue = Convert.ToInt32(xa.Value, 16);
                    command.addrPassw = (ushort)nValue;
                }
                // Boolean attributes use bool.TryParse, which accepts "true" and "false" in any
                // letter case. Any other text is ignored and leaves the Command default instead of
                // throwing.
                xa = xel.Attribute("HasPassw");
                if (xa != null)
                {
                    bool bValue = false;
                    if (bool.TryParse(xa.Value, out bValue))
                        command.HasPassw = bValue;
                }
                // The unsuffixed names HasManualRequest and ManualRequest fill the same members as
                // the names ending in 0. When both forms are present, the suffixed attribute is
                // read second and wins.
                xa = xel.Attribute("HasManualRequest");
                if (xa != null)
                {
                    bool bValue = false;
                    if (bool.TryParse(xa.Value, out bValue))
                        command.HasManualRequest0 = bValue;
                }
                xa = xel.Attribute("HasManualRequest0");
                if (xa != null)
                {
                    bool bValue = false;
                    if (bool.TryParse(xa.Value, out bValue))
                        command.HasManualRequest0 = bValue;
                }
                xa = xel.Attribute("HasManualRequest1");
                if (xa != null)
                {
                    bool bValue = false;
                    if (bool.TryParse(xa.Value, out bValue))
                        command.HasManualRequest1 = bValue;
                }

                // RequestName and the manual request texts are copied verbatim.
                xa = xel.Attribute("RequestName");
                if (xa != null)
                {
                    command.RequestName = xa.Value.ToString();
                }

                xa = xel.Attribute("ManualRequest");
                if (xa != null)
                {
                    command.ManualRequest0 = xa.Value.ToString();
                }
                xa = xel.Attribute("ManualRequest0");
                if (xa != null)
                {
                    command.ManualRequest0 = xa.Value.ToString();
                }
                xa = xel.Attribute("ManualRequest1");
                if (xa != null)
                {
                    command.ManualRequest1 = xa.Value.ToString();
                }
                c++;
                stud.Add(command);
            }
            // manualTU is replaced only when at least one TUCommand child was found, as with the
            // other two lists.
            if (stud.Count() > 0)
            {
                manualTU = new ObservableCollection<Command>();
                foreach (Command x in stud)
                    manualTU.Add(x);
            }
        }

		/// <summary>
		/// In this constructor the lists are created only by the Signature setter, which runs only
		/// when signature is not null. For a known device name that setter also fills scanDiap,
		/// manualTU and SignList with defaults. PortId runs its setter, with a port lookup, only
		/// when portid is not 0.
		/// </summary>
		public DeviceItem(StationElement parent, int iddev, string devtype, string signature, int portid, int modbusaddr, string hint)
			: base(parent)
		{
			IdDev = iddev;
			DevType = 0;
			Signature = signature;
			PortId = portid;
			ModbusAddr = modbusaddr;
			Hint = hint;
		}
        /// <summary>
        /// Setting FacilityId and then ThingId to non-empty values runs the thing lookup in the
        /// ThingId setter, which can replace Signature and build a Hint. Hint is assigned last, so
        /// the caller's text overrides the built one. ModbusAddr = 1 differs from the default 0 and
        /// runs its setter, while PortId = 0 does not.
        /// </summary>
        public DeviceItem(StationElement parent, int iddev, string devtype, string signature, string facilityId, string thingId, string hint)
            : base(parent)
        {
            IdDev = iddev;
            DevType = 0;
            Signature = signature;
            PortId = 0;
            ModbusAddr = 1;
            FacilityId = facilityId;
            ThingId = thingId;
            Hint = hint;
        }

        int tryCount;

        /// <summary>
        /// Попытки соединения в текущую сессию опроса
        /// </summary>
		public int TryCount
		{
			get
			{
				return tryCount;
			}
			// The setter only stores the value and raises no notification, so bindings to TryCount
			// do not update on their own.
			set
			{
				if (tryCount != value)
					tryCount = value;
			}
		}

		/// <summary>
		/// Статус порта, к которому подключено устройство.
		/// </summary>
		public int PortStatus
		{
			// Recomputed on every read. It returns 0 when portref is null or closed. It returns 2
			// when the port is open and every device in DevicesCollection with this PortId is
			// connected, this device included, and 1 otherwise. Example: an open port with three
			// devices, one disconnected, gives 1; the same devices on a closed port give 0.
			get
			{
                bool opened = false;
                if (portref != null)
                    opened = portref.OpenState;
                else
                    opened = false;
                bool anyDisconnected = false;
                // The scan is linear in the number of devices, runs on every read, and does not
                // stop at the first disconnected device.
                foreach (DeviceItem dev in DevicesViewModel.DevicesCollection)
                    if (dev.PortId == portId)
                        if (!dev.Connected)
                            anyDisconnected = true;
				if (!opened)
					return 0x00;
				else
					if (opened & !anyDisconnected)
					return 0x02;
				else
					return 0x01;
			}
		}



		/// <summary>
		/// Статус устройства: имеет ли соединение с портом и есть ли в нем сигнализация
		/// </summary>
		public int ObjectStatus
		{
			// Combines every device whose DiagId equals this one, this device included. Precedence
			// is: 0 when none is connected, then 2 for any alarm, 1 for any disconnected, 3 for
			// any warning, else 4. Example: two devices, one connected with a warning and one
			// disconnected, give 1 and the warning is hidden. Add an alarm on the disconnected one
			// and the result is 2, because alarms count even on disconnected devices.
			get
			{
				bool anyDisconnected = false;
                // noneConnected starts true, so a group whose members are all disconnected, or a
                // device missing from DevicesCollection, returns 0.
                bool noneConnected = true;

                foreach (DeviceItem dev in DevicesViewModel.DevicesCollection)
                    if (dev.DiagId == DiagId)
                        if (!dev.Connected)
                            anyDisconnected = true;
                        else
                            noneConnected = false;

                bool anyAlarm = false;
                foreach (DeviceItem dev in DevicesViewModel.DevicesCollection)
                    if (dev.DiagId == DiagId)
                        if (dev.IsFlagAlarm)
                            anyAlarm = true;

                bool anyWarning = false;
                foreach (DeviceItem dev in DevicesViewModel.DevicesCollection)
                    if (dev.DiagId == DiagId)
                        if (dev.IsFlagWarning)
                            anyWarning = true;

 
                if (noneConnected)
                    return 0x00;
                else
                    if (anyAlarm)
                        return 0x02;
                    else
                        if (anyDisconnected)
                            return 0x01;
                        else
                            if (anyWarning)
                                return 0x03;
                            else
                            return 0x04;
			}
		}

		bool connected;
		/// <summary>
		/// Observe the status of the Devise
		/// </summary>
		public bool Connected
		{
			get
			{
				return connected;
			}
			// On a change the setter notifies Connected, PortStatus and ObjectStatus for this
			// instance, then refreshes the diagram on the UI thread, waiting until that finishes.
			set
			{
				if (connected != value)
				{
					connected = value;
					NotifyPropertyChanged("Connected");
                    
                    NotifyPropertyChanged("PortStatus");
                    NotifyPropertyChanged("ObjectStatus");
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (MainWindow.GetDiagByDiagId(DiagId) != null)
                            MainWindow.GetDiagByDiagId(DiagId).UpdateDiag();
                    }));
                    // UpdateAllDevsState runs after Invoke has returned, on whichever thread set
                    // Connected, not on the UI thread.
                    MainWindow.UpdateAllDevsState();
                }
			}
		}

		int idDev;

		public int IdDev
		{
			get
			{
				return idDev;
			}
			// On a change the setter notifies under the IdDev attribute name and then calls
			// Refresh on MainWindow._view when that view exists.
			set
			{
				if (idDev != value)
				{
					idDev = value;
					NotifyPropertyChanged(IdDevAttributeName);
                    if (MainWindow._view != null)
                    MainWindow._view.Refresh();
                }
			}
		}


		int devType;

		public int DevType
		{
			get
			{
				return devType;
			}
			// A plain change-notifying setter. FromXElement assigns it only for values written
			// with '$'.
			set
			{
				if (devType != value)
				{
					devType = value;
					NotifyPropertyChanged(DevTypeAttributeName);
				}
			}
		}


        bool oscDownloading;

        /// <summary>
        /// Notifies on every assignment, even an unchanged one. Setting OscDownloadingVisible to
        /// false forces this to false, and both the Signature and PortId setters can do that. That
        /// is why FromXElement reads this attribute after Signature and PortId.
        /// </summary>
        public bool OscDownloading
        {
            get
            {
                
                return oscDownloading;
            }
            set
            {
                oscDownloading = value;
                NotifyPropertyChanged(OscDownloadingAttributeName);
            }
        }

        bool journalsDownloading;

        /// <summary>
        /// Stored as given and saved by ToXElement. Nothing in this class resets it, unlike
        /// OscDownloading.
        /// </summary>
        public bool JournalsDownloading
        {
            get
            {
                return journalsDownloading;
            }
            set
            {
                journalsDownloading = value;
                NotifyPropertyChanged(JournalsDownloadingAttributeName);
            }
        }

        bool oscDownloadingVisible;

        /// <summary>
        /// Hiding the option also switches OscDownloading off, so a hidden option is never left on.
        /// The extra notification after that assignment repeats the one OscDownloading's setter
        /// already raised.
        /// </summary>
        public bool OscDownloadingVisible
        {
            get
            {
                return oscDownloadingVisible;
            }
            set
            {
                oscDownloadingVisible = value;
                NotifyPropertyChanged("OscDownloadingVisible");
                if (value == false)
                {
                    OscDownloading = false;
                    NotifyPropertyChanged(OscDownloadingAttributeName);
                }
            }
        }

        string signature;

		public string Signature
		{
			// Every read, including the many inside this class, also raises a notification for
			// IsCustomModbus, so bindings to that flag refresh whenever Signature is read.
			get
			{
                NotifyPropertyChanged("IsCustomModbus");
                return signature;
			}
			// On a change the setter notifies Signature and DeviceNameString, hides the
			// oscillogram option and makes sure the three lists exist. It then picks defaults by
			// DeviceNameString, which already reflects the new code. Most cases clear and refill
			// scanDiap and manualTU, so earlier ranges and commands are lost. Assigning the same
			// code again does nothing.
			set
			{
				if (signature != value)
				{
					signature = value;
					NotifyPropertyChanged(SignatureAttributeName);
					NotifyPropertyChanged("DeviceNameString");
                    // The option is reset before the switch so it stays visible only in the cases
                    // that turn it back on. This also clears OscDownloading.
                    OscDownloadingVisible = false;
                    if (scanDiap == null)
                        scanDiap = new ObservableCollection<ScanDiap>();
                    if (manualTU == null)
                        manualTU = new ObservableCollection<Command>();
                    if (privSignList == null)
                        privSignList = new ObservableCollection<SignItem>();
                    // The switch uses the name, not the code, so every code that DeviceNameString
                    // maps to a name shares that name's case. The null checks in each case cannot
                    // fail, because the lists were created just above.
                    switch (DeviceNameString)
                    {
                        // These two names share one case. The same five ranges and three commands
                        // are repeated word for word in the next case, so a change meant for both
                        // has to be copied.
                        case "Геум-И":
                        case "Геум-К":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x160, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1c0, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x220, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x280, 0x60, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Включить", 1, 0xA003, DeviceNameString));
                                    manualTU.Add(new Command("Отключить", 1, 0xA00C, DeviceNameString));
                                    manualTU.Add(new Command("Квитировать", 1, 0xA080, DeviceNameString));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // This case is identical to the one above, with its own list of three
                        // names.
                        case "БЗП-01":
                        case "БЗП-02":
                        case "БЗП-03":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x160, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1c0, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x220, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x280, 0x60, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Включить", 1, 0xA003, DeviceNameString));
                                    manualTU.Add(new Command("Отключить", 1, 0xA00C, DeviceNameString));
                                    manualTU.Add(new Command("Квитировать", 1, 0xA080, DeviceNameString));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Like the cases above but with a sixth range and a different command set.
                        // The same six-range list is used again by the next three cases.
                        case "Лютик":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x160, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1c0, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x220, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x280, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x390, 0x02, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Оперативное включение из АСУ", 2, 0xA003, DeviceNameString));
                                    manualTU.Add(new Command("Оперативное отключение из АСУ", 2, 0xA00C, DeviceNameString));
                                    manualTU.Add(new Command("Съем сигнализации из АСУ", 2, 0xA081, DeviceNameString));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Adds the same six ranges and eleven commands. All commands use 2 as
                        // their second argument except the last, which uses 0x2E4.
                        case "LAUREL-12":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x160, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1c0, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x220, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x280, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x390, 0x02, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Пуск осциллографа АСУ", 2, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Съем сигнализации из АСУ", 2, 0xA081, DeviceNameString));
                                    manualTU.Add(new Command("Сигнал пуска режима, выравнивающего заряд из АСУ", 2, 0xA0D0, DeviceNameString));
                                    manualTU.Add(new Command("Сигнал ручного останова режима выравнивающего заряда из АСУ", 2, 0xA0D1, DeviceNameString));
                                    manualTU.Add(new Command("Сигнал ручного пуска режима контрольного разряда АБ из АСУ", 2, 0xA0D2, DeviceNameString));
                                    manualTU.Add(new Command("Сигнал ручного останова режима контрольного разряда АБ из АСУ", 2, 0xA0D3, DeviceNameString));
                                    manualTU.Add(new Command("Сигнал ручного пуска режима контроля целостности цепи АБ из АСУ", 2, 0xA0D4, DeviceNameString));
                                    manualTU.Add(new Command("Параллельный режим АСУ", 2, 0xA0D7, DeviceNameString));
                                    manualTU.Add(new Command("Параллельный режим стоп АСУ", 2, 0xA0D8, DeviceNameString));
                                    manualTU.Add(new Command("Bluetooth АСУ", 2, 0xA0D9, DeviceNameString));
                                    manualTU.Add(new Command("Сброс максиметров", 0x2E4, 0xAA08, DeviceNameString));
                                }

                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Adds the six shared ranges and eight commands, two of which carry the
                        // same values as commands in the cases above.
                        case "Алтей-УЗТ":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x160, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1c0, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x220, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x280, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x390, 0x02, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Оперативное отключение из АСУ", 2, 0xA00C, DeviceNameString));
                                    manualTU.Add(new Command("Оперативное включение из АСУ", 2, 0xA003, DeviceNameString));
                                    manualTU.Add(new Command("Сигнал установки программы 1 из АСУ", 2, 0xA010, DeviceNameString));
                                    manualTU.Add(new Command("Сигнал установки программы 2 из АСУ", 2, 0xA011, DeviceNameString));
                                    manualTU.Add(new Command("Команда убавить из АСУ", 2, 0xA020, DeviceNameString));
                                    manualTU.Add(new Command("Команда прибавить из АСУ", 2, 0xA021, DeviceNameString));
                                    manualTU.Add(new Command("Съем сигнализации из АСУ", 2, 0xA081, DeviceNameString));
                                    manualTU.Add(new Command("Сигнал пуска осциллографа из АСУ", 2, 0x1, DeviceNameString));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Adds the six shared ranges and a four-command subset of the list in the
                        // previous case.
                        case "Алтей-ОЗТ":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x160, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1c0, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x220, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x280, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x390, 0x02, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Сигнал установки программы 1 из АСУ", 2, 0xA010, DeviceNameString));
                                    manualTU.Add(new Command("Сигнал установки программы 2 из АСУ", 2, 0xA011, DeviceNameString));
                                    manualTU.Add(new Command("Съем сигнализации из АСУ", 2, 0xA081, DeviceNameString));
                                    manualTU.Add(new Command("Сигнал пуска осциллографа из АСУ", 2, 0x1, DeviceNameString));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Adds eleven ranges and 25 commands. Here the oscillogram option is reset
                        // between building the ranges and the commands rather than at the end; the
                        // two steps do not depend on each other.
                        case "Алтей-01":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x160, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1c0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x390, 0x02, 3));
                                    scanDiap.Add(new ScanDiap(0xc80, 0x53, 3));
                                    scanDiap.Add(new ScanDiap(0xd00, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xd60, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xdc0, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xe20, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xf00, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xf60, 0x60, 3));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Пуск осциллографа", 2, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Оперативное включение", 2, 0xA003, DeviceNameString));
                                    manualTU.Add(new Command("Оперативное отключение", 2, 0xA00C, DeviceNameString));
                                    manualTU.Add(new Command("Переход на 1–ю программу уставок", 2, 0xA010, DeviceNameString));
                                    manualTU.Add(new Command("Переход на 2–ю программу уставок", 2, 0xA011, DeviceNameString));
                                    manualTU.Add(new Command("Переход на 3–ю программу уставок", 2, 0xA012, DeviceNameString));
                                    manualTU.Add(new Command("Переход на 4–ю программу уставок", 2, 0xA013, DeviceNameString));
                                    manualTU.Add(new Command("Квитирование (съём сигнализации)", 2, 0xA081, DeviceNameString));
                                    manualTU.Add(new Command("Сброс счетчиков технического учета электроэнергии ", 2, 0xA091, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №1", 2, 0xB001, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №2", 2, 0xB002, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №3", 2, 0xB003, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №4", 2, 0xB004, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №5", 2, 0xB005, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №6", 2, 0xB006, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №7", 2, 0xB007, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №8", 2, 0xB008, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №9", 2, 0xB009, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №10", 2, 0xB00A, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №11", 2, 0xB00B, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №12", 2, 0xB00C, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №13", 2, 0xB00D, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №14", 2, 0xB00E, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №15", 2, 0xB00F, DeviceNameString));
                                    manualTU.Add(new Command("Команда из АСУ №16", 2, 0xB010, DeviceNameString));
                                }
                            break;
                        // Adds ten ranges and 39 commands. The last range listed has a lower first
                        // value than the ones before it, so the list is not sorted.
                        case "Алтей-БЗП":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x160, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1c0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x800, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x860, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x8c0, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x920, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x980, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x9e0, 0x20, 3));
                                    scanDiap.Add(new ScanDiap(0x390, 0x02, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Оперативное отключение из АСУ", 2, 0xA00C, DeviceNameString));
                                    manualTU.Add(new Command("Оперативное включение из АСУ", 2, 0xA003, DeviceNameString));
                                    manualTU.Add(new Command("Сигнал установки программы 1 из АСУ", 2, 0xA010, DeviceNameString));
                                    manualTU.Add(new Command("Сигнал установки программы 2 из АСУ", 2, 0xA011, DeviceNameString));
                                    manualTU.Add(new Command("Съем сигнализации из АСУ", 2, 0xA081, DeviceNameString));
                                    manualTU.Add(new Command("Сигнал пуска осциллографа из АСУ", 2, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Сброс значения относительного перегрева", 2, 0xA0C0, DeviceNameString));
                                    manualTU.Add(new Command("Сброс счётчиков количества пусков", 2, 0xA0C1, DeviceNameString));
                                    manualTU.Add(new Command("Сброс разрешения работы АЧР", 2, 0xA0C2, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 1", 2, 0x1000, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 2", 2, 0x1001, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 3", 2, 0x1002, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 4", 2, 0x1003, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 5", 2, 0x1004, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 6", 2, 0x1005, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 7", 2, 0x1006, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 8", 2, 0x1007, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 9", 2, 0x1008, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 10", 2, 0x1009, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 11", 2, 0x100A, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 12", 2, 0x100B, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 13", 2, 0x100C, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 14", 2, 0x100D, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 15", 2, 0x100E, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 16", 2, 0x100F, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 17", 2, 0x1010, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 18", 2, 0x1011, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 19", 2, 0x1012, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 20", 2, 0x1013, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 21", 2, 0x1014, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 22", 2, 0x1015, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 23", 2, 0x1016, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 24", 2, 0x1017, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 25", 2, 0x1018, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 26", 2, 0x1019, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 27", 2, 0x101A, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 28", 2, 0x101B, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 29", 2, 0x101C, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 30", 2, 0x101D, DeviceNameString));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Adds three ranges and 32 commands. The 30 commands with values 0x1000 to
                        // 0x101D match the block in the previous case and sit between one command
                        // before and one after.
                        case "Алтей-ПЛК":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x160, 0x10, 3));
                                    scanDiap.Add(new ScanDiap(0x390, 0x02, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Пуск осциллографа", 2, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 1", 2, 0x1000, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 2", 2, 0x1001, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 3", 2, 0x1002, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 4", 2, 0x1003, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 5", 2, 0x1004, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 6", 2, 0x1005, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 7", 2, 0x1006, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 8", 2, 0x1007, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 9", 2, 0x1008, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 10", 2, 0x1009, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 11", 2, 0x100A, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 12", 2, 0x100B, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 13", 2, 0x100C, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 14", 2, 0x100D, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 15", 2, 0x100E, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 16", 2, 0x100F, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 17", 2, 0x1010, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 18", 2, 0x1011, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 19", 2, 0x1012, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 20", 2, 0x1013, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 21", 2, 0x1014, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 22", 2, 0x1015, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 23", 2, 0x1016, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 24", 2, 0x1017, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 25", 2, 0x1018, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 26", 2, 0x1019, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 27", 2, 0x101A, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 28", 2, 0x101B, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 29", 2, 0x101C, DeviceNameString));
                                    manualTU.Add(new Command("Передача в гибкую логику команды АСУ 30", 2, 0x101D, DeviceNameString));
                                    manualTU.Add(new Command("Сброс выходных реле, работающих в блинкерном режиме", 2, 0xA081, DeviceNameString));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // This case sets ranges only. manualTU is not cleared, so commands left
                        // from the previous device name or loaded from XML remain. The same holds
                        // for the six cases that follow.
                        case "КРУ-Мнемо-04":

                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x80, 0x05, 3));
                                    scanDiap.Add(new ScanDiap(0x10, 0x04, 3));
                                }

                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");

                            break;
                        // Two names share this case. It adds the same five ranges as the first
                        // cases, and leaves the commands alone.
                        case "Концентратор Modbus":
                        case "ЩУП":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x160, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1c0, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x220, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x280, 0x60, 3));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Adds six short ranges, not in ascending order, and leaves the commands
                        // untouched.
                        case "Сириус-ЦС":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0xbf00, 0x02, 3));
                                    scanDiap.Add(new ScanDiap(0xbef4, 0x03, 3));
                                    scanDiap.Add(new ScanDiap(0xc30d, 0x03, 3));
                                    scanDiap.Add(new ScanDiap(0xc301, 0x03, 3));
                                    scanDiap.Add(new ScanDiap(0xbf0b, 0x02, 3));
                                    scanDiap.Add(new ScanDiap(0xc318, 0x02, 3));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Adds two ranges, keeps the commands.
                        case "Sepam-20":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x06, 3));
                                    scanDiap.Add(new ScanDiap(0x106, 0x2C, 3));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Adds five ranges, keeps the commands. Only this case wraps the range
                        // block in an extra pair of braces; it behaves like the others.
                        case "Sepam-40":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                            {
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x13, 3));
                                    scanDiap.Add(new ScanDiap(0x113, 0x23, 3));
                                    scanDiap.Add(new ScanDiap(0x136, 0x23, 3));
                                    scanDiap.Add(new ScanDiap(0x159, 0x2D, 3));
                                    scanDiap.Add(new ScanDiap(0x1A0, 0x0A, 3));
                                }
                            }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Adds four ranges, keeps the commands.
                        case "Сириус-ГС":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x4544, 0x3b, 3));
                                    scanDiap.Add(new ScanDiap(0x457f, 0x3b, 3));
                                    scanDiap.Add(new ScanDiap(0x45ba, 0x3c, 3));
                                    scanDiap.Add(new ScanDiap(0x45f6, 0x29, 3));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Adds seven ranges, keeps the commands.
                        case "Сириус-3-ГС":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x540f, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x544f, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x54d9, 0x0f, 3));
                                    scanDiap.Add(new ScanDiap(0x5504, 0x3f, 3));
                                    scanDiap.Add(new ScanDiap(0x5543, 0x06, 3));
                                    scanDiap.Add(new ScanDiap(0x554b, 0x17, 3));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // From here the cases again clear and rebuild manualTU. This one adds five
                        // ranges and a single command.
                        case "Кактус":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x140, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x390, 0x04, 3));
                                    scanDiap.Add(new ScanDiap(0x800, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x840, 0x40, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Съем сигнализации из АСУ", 1, 0x000D, DeviceNameString));
                                }
                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // This is the longest range list, with 34 entries. After the first four,
                        // the entries repeat a 0x60, 0x60, 0x40 pattern in blocks whose first
                        // values step by 0x100.
                        case "Репей":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x160, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1c0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x700, 0x41, 3));
                                    scanDiap.Add(new ScanDiap(0x900, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x960, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x9c0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0xa00, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xa60, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xac0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0xb00, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xb60, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xbc0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0xc00, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xc60, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xcc0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0xd00, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xd60, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xdc0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0xe00, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xe60, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xec0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0xf00, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xf60, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0xfc0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x1000, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1060, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x10c0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x1c00, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1c60, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1cc0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x1d00, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1d60, 0x60, 3));
                                    scanDiap.Add(new ScanDiap(0x1dc0, 0x40, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("запуск проверки светодиодов базовой станцией", 1, 0xa0a2, DeviceNameString));
                                    manualTU.Add(new Command("пуск осциллографа", 2, 1, DeviceNameString));
                                    manualTU.Add(new Command("Запуск функции балансировки", 2, 0x2200, DeviceNameString));
                                    manualTU.Add(new Command("Сброс суточного счетчика циклов балансировки", 2, 0x2201, DeviceNameString));
                                    manualTU.Add(new Command("Съем сигнализации", 2, 0xa081, DeviceNameString));
                                }

                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Adds the same five ranges as the case two above, with two commands.
                        case "ЛАЙМ-Плюс":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x140, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x390, 0x04, 3));
                                    scanDiap.Add(new ScanDiap(0x800, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x840, 0x40, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Пуск осциллографа", 2, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Квитировать(съём сигнализации)", 2, 0xA081, DeviceNameString));
                                }

                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // This case and the next three can show the oscillogram option, but only
                        // when the port found through PortId is serial or TCP, as judged when
                        // Signature is set. A later PortId change re-decides visibility by port
                        // type alone.
                        case "Ирис-О":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x140, 0x20, 3));
                                    scanDiap.Add(new ScanDiap(0x680, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x6c0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x700, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x740, 0x40, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Пуск осциллографа", 1, 1, DeviceNameString));
                                    manualTU.Add(new Command("Включение Bluetooth", 1, 2, DeviceNameString));
                                    manualTU.Add(new Command("Отключение Bluetooth", 1, 3, DeviceNameString));
                                    manualTU.Add(new Command("Сброс максиметров", 1, 4, DeviceNameString));
                                    manualTU.Add(new Command("Перезагрузка устройства", 1, 5, DeviceNameString));
                                }
                            // IsRTU and IsTCP each rescan PortsCollection, so this check costs two
                            // scans.
                            if (IsRTU || IsTCP)
                                OscDownloadingVisible = true;
                            else
                                OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Twelve commands. After the first four, they come in pairs with 0 and 1
                        // as their third argument for each of four second-argument values.
                        case "Ирис-120":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x140, 0x20, 3));
                                    scanDiap.Add(new ScanDiap(0x410e, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x420e, 0x40, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Пуск осциллографа", 1, 1, DeviceNameString));
                                    manualTU.Add(new Command("Включение Bluetooth", 1, 2, DeviceNameString));
                                    manualTU.Add(new Command("Отключение Bluetooth", 1, 3, DeviceNameString));
                                    manualTU.Add(new Command("Сброс максиметров", 1, 4, DeviceNameString));
                                    manualTU.Add(new Command("Отключение(сброс триггера) собственного дискретного выхода", 0x260, 0, DeviceNameString));
                                    manualTU.Add(new Command("Включение дискретного выхода", 0x260, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Отключение(сброс триггера) дискретного выхода рюкзака 1(при наличии)", 0x261, 0, DeviceNameString));
                                    manualTU.Add(new Command("Включение дискретного выхода", 0x261, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Отключение(сброс триггера) дискретного выхода рюкзака 2(при наличии)", 0x262, 0, DeviceNameString));
                                    manualTU.Add(new Command("Включение дискретного выхода", 0x262, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Отключение(сброс триггера) дискретного выхода рюкзака 3(при наличии)", 0x263, 0, DeviceNameString));
                                    manualTU.Add(new Command("Включение дискретного выхода", 0x263, 0x1, DeviceNameString));
                                }
                            if (IsRTU || IsTCP)
                                OscDownloadingVisible = true;
                            else
                                OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // The same scheme as the previous case, extended to eight second-argument
                        // values from 0x260 to 0x267.
                        case "Ирис-DIN":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x140, 0x20, 3));
                                    scanDiap.Add(new ScanDiap(0x410e, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x420e, 0x40, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Пуск осциллографа", 1, 1, DeviceNameString));
                                    manualTU.Add(new Command("Включение Bluetooth", 1, 2, DeviceNameString));
                                    manualTU.Add(new Command("Отключение Bluetooth", 1, 3, DeviceNameString));
                                    manualTU.Add(new Command("Сброс максиметров", 1, 4, DeviceNameString));
                                    manualTU.Add(new Command("Отключение(сброс триггера) 1-го дискретного выхода рюкзака (при наличии)", 0x260, 0, DeviceNameString));
                                    manualTU.Add(new Command("Включение 1-го дискретного выхода рюкзака (при наличии)", 0x260, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Отключение(сброс триггера) 2-го дискретного выхода рюкзака (при наличии)", 0x261, 0, DeviceNameString));
                                    manualTU.Add(new Command("Включение 2-го дискретного выхода рюкзака (при наличии)", 0x261, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Отключение(сброс триггера) 3-го дискретного выхода рюкзака (при наличии)", 0x262, 0, DeviceNameString));
                                    manualTU.Add(new Command("Включение 3-го дискретного выхода рюкзака (при наличии)", 0x262, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Отключение(сброс триггера) 4-го дискретного выхода рюкзака (при наличии)", 0x263, 0, DeviceNameString));
                                    manualTU.Add(new Command("Включение 4-го дискретного выхода рюкзака (при наличии)", 0x263, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Отключение(сброс триггера) 5-го дискретного выхода рюкзака (при наличии)", 0x264, 0, DeviceNameString));
                                    manualTU.Add(new Command("Включение 5-го дискретного выхода рюкзака (при наличии)", 0x264, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Отключение(сброс триггера) 6-го дискретного выхода рюкзака (при наличии)", 0x265, 0, DeviceNameString));
                                    manualTU.Add(new Command("Включение 6-го дискретного выхода рюкзака (при наличии)", 0x265, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Отключение(сброс триггера) 7-го дискретного выхода рюкзака (при наличии)", 0x266, 0, DeviceNameString));
                                    manualTU.Add(new Command("Включение 7-го дискретного выхода рюкзака (при наличии)", 0x266, 0x1, DeviceNameString));
                                    manualTU.Add(new Command("Отключение(сброс триггера) 8-го дискретного выхода рюкзака (при наличии)", 0x267, 0, DeviceNameString));
                                    manualTU.Add(new Command("Включение 8-го дискретного выхода рюкзака (при наличии)", 0x267, 0x1, DeviceNameString));
                                }
                            if (IsRTU || IsTCP)
                                OscDownloadingVisible = true;
                            else
                                OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // The six ranges match an earlier case. The commands end with one 0 and 1
                        // pair for a single second-argument value.
                        case "Ирис-Ми":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x140, 0x20, 3));
                                    scanDiap.Add(new ScanDiap(0x680, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x6c0, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x700, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x740, 0x40, 3));
                                }
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Пуск осциллографа", 1, 1, DeviceNameString));
                                    manualTU.Add(new Command("Включение Bluetooth", 1, 2, DeviceNameString));
                                    manualTU.Add(new Command("Отключение Bluetooth", 1, 3, DeviceNameString));
                                    manualTU.Add(new Command("Сброс максиметров", 1, 4, DeviceNameString));
                                    manualTU.Add(new Command("Отключение дискретного выхода", 0x132, 0, DeviceNameString));
                                    manualTU.Add(new Command("Включение дискретного выхода", 0x132, 1, DeviceNameString));

                                }
                            if (IsRTU || IsTCP)
                                OscDownloadingVisible = true;
                            else
                                OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Adds three ranges and two commands. The option is hidden before the
                        // commands are rebuilt.
                        case "Мелисса":
                            if (scanDiap != null)
                                scanDiap.Clear();
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                {
                                    scanDiap.Add(new ScanDiap(0x100, 0x40, 3));
                                    scanDiap.Add(new ScanDiap(0x140, 0x20, 3));
                                    scanDiap.Add(new ScanDiap(0x200, 0x40, 3));
                                }

                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            if (manualTU != null)
                                manualTU.Clear();
                            if (manualTUCount == 0)
                                if (manualTU != null)
                                {
                                    manualTU.Add(new Command("Перезагрузка устройства АСУ", 2, 5, DeviceNameString));
                                    manualTU.Add(new Command("Съем сигнализации из АСУ", 2, 10, DeviceNameString));
                                }
                            break;
                        // This is the only case that neither clears scanDiap nor touches manualTU.
                        // It adds one default range only to an empty list, so user-defined ranges,
                        // including those read from ScanDiap elements, survive a Signature change
                        // for these names.
                        case "ЭНКС-3м":
                        case "MODBUS-устройство":
                            if (scadDiapCount == 0)
                                if (scanDiap != null)
                                    scanDiap.Add(new ScanDiap(0x100, 0x01, 3));

                            OscDownloadingVisible = false;
                            NotifyPropertyChanged("OscDownloadingVisible");
                            break;
                        // Codes without a name, including the fallback name from DeviceNameString,
                        // clear scanDiap and return. manualTU and SignList keep what they held,
                        // and the option stays hidden after the reset above.
                        default:
                            if (scanDiap != null)
                                scanDiap.Clear();
                            return;
                    }
                    // SignList is rebuilt only after a matched case. The old collection is emptied
                    // in place before a new one is assigned.
                    if (SignList != null)
                        SignList.Clear();
                    SignList = new ObservableCollection<Sign>();
                    // A global SignItem applies when the signature code ends with its Source.
                    // Source "081.6.1" matches the code "081.6.1", and so does Source "6.1". Each
                    // match is copied into a new Sign whose Value starts false.
                    foreach (SignItem si in DevicesViewModel.SignCollection)
                    {
                        if (Signature.EndsWith(si.Source))
                        {
                            Sign s = new Sign();

                            s.Caption = si.Caption;
                            s.Addr = si.Addr;
                            s.Value = false;
                            s.Bit = si.Bit;
                            s.Ttype = si.Ttype;

                            SignList.Add(s);
                        }
                    }
                }
			}
		}

		string devStatus;

        /// <summary>
        /// Holds one of the three connection constants declared near the end of the class. It
        /// starts at 0, the serial value.
        /// </summary>
        int typeConnection = 0;

        public int TypeConnection
        {
            get
            {
                return typeConnection;
            }
            // On a change the setter raises three notifications, under AgaveConnection and
            // TCPConnection as well as TypeConnection, so bindings to any of those names refresh.
            set
            {
                if (typeConnection != value)
                {
                    typeConnection = value;
                    NotifyPropertyChanged("AgaveConnection");
                    NotifyPropertyChanged("TypeConnection");
                    NotifyPropertyChanged("TCPConnection");
                }
            }
        }
        public bool flagCommunicationFault = false;
        /// <summary>
        /// Preallocated for every device: 0x1ffff is 131071 ushort entries, about 256 KiB per
        /// DeviceItem.
        /// </summary>
        public ushort[] regdatar = new ushort[0x1ffff];

        /// <summary>
        /// A stable identity saved under the Guid attribute. FromXElement assigns a new one when
        /// none was loaded.
        /// </summary>
        public System.Guid Id
        {
            get; set;
        }

        string diagId = "";
        public string DiagId
        {
            get
            {
                return diagId;
            }
            // The old value is kept so both diagrams are refreshed: the one the device leaves and
            // the one it joins. MainWindow._viewDiag is refreshed afterwards. Unlike the flag
            // setters, this does not go through the Dispatcher and runs on the calling thread.
            set
            {
                if (diagId != value)
                {
                    string olddiag = diagId;
                    diagId = value;
                    NotifyPropertyChanged(DiagIdAttributeName);
                    NotifyPropertyChanged("ObjectStatus");
                    NotifyPropertyChanged("PortStatus");
                    if (MainWindow.GetDiagByDiagId(DiagId) != null)
                        MainWindow.GetDiagByDiagId(DiagId).UpdateDiag();
                    if (MainWindow.GetDiagByDiagId(olddiag) != null)
                        MainWindow.GetDiagByDiagId(olddiag).UpdateDiag();
                    if (MainWindow._viewDiag != null)
                        MainWindow._viewDiag.Refresh();
                }
            }
        }

        private int portId;

        /// <summary>
        /// The setter picks the port whose Group equals the id, as IsWEB, IsTCP and IsRTU do. An id
        /// that matches no port skips the port-type detection.
        /// </summary>
        public int PortId
        {
            get
            {
                return portId;
            }
            // Port-type detection runs only while DevicesViewModel.FacilityCollection is empty;
            // once facilities are loaded, changing PortId leaves TypeConnection as it was. When
            // detection runs, each matching type sets IsUpdating to true, and a web port also
            // calls MainWindow.TestWebPort with this device. The checks run in web, serial, TCP
            // order, so the last type a port reports decides TypeConnection.
            set
            {
                if (portId != value)
                {
                    portId = value;
                    NotifyPropertyChanged(PortIdAttributeName);
                    NotifyPropertyChanged("IsRTU");
                    NotifyPropertyChanged("IsWEB");
                    NotifyPropertyChanged("IsTCP");
                    PortItem port = DevicesViewModel.GetPortItemByPortId(portId);
                            if (port != null)
                            {
                                if (port.IsWEB)
                                    if (DevicesViewModel.FacilityCollection.Count == 0)
                                    {
                                        IsUpdating = true;
                                        TypeConnection = dAgaveConnection;
                                        MainWindow.TestWebPort(port, this, true);
                                    }

                                if (port.IsRTU)
                                    if (DevicesViewModel.FacilityCollection.Count == 0)
                                    {
                                        IsUpdating = true;
                                        TypeConnection = dRTUConnection;
                                    }
                                if (port.IsTCP)
                                    if (DevicesViewModel.FacilityCollection.Count == 0)
                                    {
                                        IsUpdating = true;
                                        TypeConnection = dTCPConnection;
                                    }


                            }
                    // This step runs even when no port matched; IsRTU and IsTCP are then false and
                    // the option is hidden. For a serial or TCP port the option is shown whatever
                    // the device type, overriding what the Signature setter decided, and hiding it
                    // also clears OscDownloading.
                    if (IsRTU || IsTCP)
                        OscDownloadingVisible = true;
                    else
                        OscDownloadingVisible = false;
                    NotifyPropertyChanged("OscDownloadingVisible");
                    if (MainWindow._view != null)
                        MainWindow._view.Refresh();
                }
            }
        }

        private int modbusAddr;

        public int ModbusAddr
        {
            get
            {
                return modbusAddr;
            }
            set
            {
                if (modbusAddr != value)
                {
                    modbusAddr = value;
                    NotifyPropertyChanged(ModbusAddrAttributeName);
                }
            }
        }

        private string hint;

        public string Hint
        {
            get
            {
                return hint;
            }
            // On a change the setter notifies both Hint and HintToView, so the displayed text
            // follows the stored value.
            set
            {
                if (hint != value)
                {
                    hint = value;
                    NotifyPropertyChanged(HintAttributeName);
                    NotifyPropertyChanged("HintToView");
                }
            }
        }



        public string HintToView
        {
            get
            {
                // The comparison is with "" only, so a null hint skips the placeholder and is
                // returned as null.
                if (hint == "")
                    return "(имя не задано)";
                else
                    return hint;
            }
        }

        public string DevStatus
        {
            get
            {
                return devStatus;
            }
            set
            {
                if (devStatus != value)
                {
                    devStatus = value;
                    NotifyPropertyChanged("DevStatus");
                }
            }
        }

        bool isUpdating;

        /// <summary>
        /// Notifies on every assignment. Inside this class only the PortId setter's port detection
        /// sets it, always to true.
        /// </summary>
        public bool IsUpdating
        {
            get
            {
                return isUpdating;
            }
            set
            {
                isUpdating = value;
                NotifyPropertyChanged("IsUpdating");
            }
        }

        string facilityId;

        public string FacilityId
        {
            get
            {
                return facilityId;
            }
            // The setter picks dAgaveConnection only when both FacilityId and ThingId are
            // non-empty and non-null, and serial otherwise. The non-short-circuit & evaluates
            // every test; this cannot throw, because comparing a string with null or "" is defined
            // for null strings. FromXElement sets FacilityId before ThingId, so the ThingId setter
            // and the final check in FromXElement decide the stored type.
            set
            {
                if (facilityId != value)
                {
                    facilityId = value;
                    NotifyPropertyChanged(FacilityIdAttributeName);
                    NotifyPropertyChanged("_ThingCollection");
                    if ((FacilityId != "") & (ThingId != "") & ((FacilityId != null) & (ThingId != null)))
                        TypeConnection = dAgaveConnection;
                    else
                        TypeConnection = dRTUConnection;
                }
            }
        }


        /// <summary>
        /// Returns the things of the first facility whose facility.id equals FacilityId, or null
        /// when none matches. The FacilityId setter notifies this name so bindings fetch it again.
        /// </summary>
        public ObservableCollection<ResponseJsonEquipmentsResultItem> _ThingCollection
        {
            get
            {
                foreach (ResponseJsonResultItem rjri in DevicesViewModel.FacilityCollection)
                    if (rjri.facility.id == FacilityId)
                    {
                        return rjri.things;
                    }
                return null;
            }
        }

        string thingId;

        public string ThingId
        {
            get
            {
                return thingId;
            }
            // With both ids set, Hint first falls back to Name. The thing's position in
            // ThingCollection and the facility's position in FacilityCollection are then found.
            // When both exist, Hint becomes "RuName №number (facility name - equipment name)", for
            // example "X №3 (F - E)"; the number and equipment parts are left out when null.
            // Signature is then set from the matching SignatureItem, which runs all of the
            // Signature setter's defaults.
            set
            {
                if (thingId != value)
                {
                    thingId = value;
                    NotifyPropertyChanged(ThingIdAttributeName);
                    if ((FacilityId != "") & (ThingId != "") & ((FacilityId != null) & (ThingId != null)))
                    {
                        Hint = Name;
                        // -1 means not found. Both search loops below stop at their first match.
                        int thingnum = -1;
                        int facilitynum = -1;
                        int num = -1;
                        // ThingCollection holds the things of the facility looked up last; this
                        // points it at the device's own facility.
                        DevicesViewModel.GetFacilityItemByFacilityId(FacilityId);
                        if (DevicesViewModel.ThingCollection != null)
                        {
                            foreach (ResponseJsonEquipmentsResultItem rjsonequipres in DevicesViewModel.ThingCollection)
                            {
                                num++;
                                if (rjsonequipres.id == ThingId)
                                {
                                    thingnum = num;
                                    break;
                                }
                            }
                        }
                        num = -1;
                        if (DevicesViewModel.FacilityCollection != null)
                        {
                            foreach (ResponseJsonResultItem rjri in DevicesViewModel.FacilityCollection)
                            {
                                num++;
                                // Facilities are matched here on ID, while _ThingCollection
                                // matches on facility.id.
                                if (rjri.ID == FacilityId)
                                {
                                    facilitynum = num;
                                    break;
                                }
                            }
                        }
                        // Each change to Hint raises its notifications, so bindings see the
                        // intermediate texts while the string is being built.
                        if ((facilitynum >= 0) & (thingnum >= 0))
                        {
                            Hint = DevicesViewModel.ThingCollection[thingnum].RuName;
                            if (DevicesViewModel.ThingCollection[thingnum] != null)
                                if (DevicesViewModel.ThingCollection[thingnum].number != null)
                                    Hint = Hint + " №" + DevicesViewModel.ThingCollection[thingnum].number.ToString();
                            if (DevicesViewModel.FacilityCollection[facilitynum] != null)
                            {
                                Hint = Hint + " (" + DevicesViewModel.FacilityCollection[facilitynum].Name;
                                if (DevicesViewModel.ThingCollection[thingnum].equipment != null)
                                    Hint = Hint + " - " + DevicesViewModel.ThingCollection[thingnum].equipment.name;

                                Hint = Hint + ")";
                            }
                        }
                        int indexof = -1;
                        int s = 0;
                        if ((facilitynum >= 0) & (thingnum >= 0))
                        {
                            // This loop has no break, so when several SignatureItems share the
                            // thing's RuName, the last one wins. s counts the position of every
                            // item.
                            foreach (SignatureItem x in DevicesViewModel.SignatureCollection)
                            {
                                if (x.Name == DevicesViewModel.ThingCollection[thingnum].RuName)
                                    indexof = s;
                                s++;
                            }
                            // Without a name match, Signature takes the last item named
                            // MODBUS-устройство. If there is no such item either, Signature keeps
                            // its previous value.
                            if (indexof >= 0)
                                Signature = DevicesViewModel.SignatureCollection[indexof].Signature;
                            else
                            {
                                foreach (SignatureItem x in DevicesViewModel.SignatureCollection)
                                    if (x.Name == "MODBUS-устройство")
                                        Signature = x.Signature;
                            }
                        }
                        // Set whenever both ids are non-empty, whether or not the lookups above
                        // found anything.
                        TypeConnection = dAgaveConnection;
                    } else
                        TypeConnection = dRTUConnection;
                }
            }
        }

        /// <summary>
        /// Maps a signature code to the name the Signature setter switches on. Several codes share
        /// a name; the first three groups cover four codes each, and one name is returned from two
        /// separate groups. Unlisted codes return the fallback name, which no setter case matches,
        /// so they reach the default branch. Renaming a name here without changing the matching
        /// case label sends that device to the default branch.
        /// </summary>
        public string DeviceNameString
        {
            get
            {
                switch (Signature)
                {
                    case "001.0.2":
                    case "010.0.2":
                    case "035.0.2":
                    case "110.0.2":
                        return "Алтей-01";
                    case "001.0.0":
                    case "010.0.0":
                    case "035.0.0":
                    case "110.0.0":
                        return "Алтей-УЗТ";
                    case "001.0.1":
                    case "010.0.1":
                    case "035.0.1":
                    case "110.0.1":
                        return "Алтей-ОЗТ";
                    case "001.0.7":
                    case "001.0.8":
                    case "010.0.7":
                    case "035.0.7":
                    case "110.0.7":
                    case "010.0.8":
                    case "035.0.8":
                        return "Алтей-БЗП";
                    case "001.0.9":
                    case "010.0.9":
                    case "035.0.9":
                    case "110.0.9":
                        return "Алтей-ПЛК";
                    case "081.4.7":
                        return "Лютик";
                    case "081.5.0":
                        return "LAUREL-12";
                    case "081.6.0":
                        return "Ирис-Ми";
                    case "081.6.1":
                        return "Ирис-О";
                    case "081.6.2":
                        return "Ирис-120";
                    case "081.6.3":
                        return "Мелисса";
                    case "081.6.4":
                        return "Кактус";
                    case "081.6.5":
                        return "Репей";
                    case "081.6.6":
                        return "Ирис-DIN";
                    case "001.1.0":
                    case "001.1.1":
                    case "001.1.2":
                    case "001.1.3":
                    case "035.1.0":
                    case "035.1.1":
                    case "035.1.2":
                    case "035.1.3":
                    case "010.1.0":
                    case "010.1.1":
                    case "010.1.2":
                    case "010.1.3":
                        return "БЗП-01";
                    case "001.2.0":
                    case "001.2.1":
                    case "001.2.2":
                    case "010.2.0":
                    case "010.2.1":
                    case "010.2.2":
                    case "035.2.0":
                    case "035.2.1":
                    case "035.2.2":
                        return "БЗП-02";
                    case "001.3.0":
                    case "001.3.1":
                    case "001.3.2":
                    case "010.3.0":
                    case "010.3.1":
                    case "010.3.2":
                    case "035.3.0":
                    case "035.3.1":
                    case "035.3.2":
                        return "БЗП-03";
                    case "000.9.0":
                    case "002.9.0":
                    case "110.9.0":
                    case "001.9.0":
                        return "КРУ-Мнемо-04";
                    case "000.9.1":
                    case "002.9.1":
                    case "001.9.1":
                        return "Концентратор Modbus";
                    case "000.9.2":
                    case "001.9.2":
                        return "ЩУП";
                    case "000.9.3":
                    case "001.9.3":
                    case "002.9.3":
                        return "Сириус-ЦС";
                    case "002.9.2":
                        return "ЩУП";
                    case "000.9.5":
                    case "001.9.5":
                    case "002.9.5":
                        return "ЭНКС-3м";
                    case "002.9.6":
                        return "MODBUS-устройство";
                    case "002.9.4":
                        return "Сириус-ГС";
                    case "002.9.7":
                        return "Сириус-3-ГС";
                    case "002.9.8":
                        return "Sepam-20";
                    case "002.9.9":
                        return "Sepam-40";
                    case "091.4.0":
                        return "ЛАЙМ-Плюс";
                    default:
                        return "Неизвестно";

                }
            }
        }


        /// <summary>
        /// A static caption table. Index 0 and the "-" entries are placeholders that keep later
        /// captions at fixed positions. The trailing markers give the index of the entry on their
        /// line: 8 marks index 8 and 0x10 marks index 16.
        /// </summary>
        public static readonly string[] cStatus_Captions01 = new string[]
        {
            "-",//0x0000
            "Вход триггера «Неиспр1»",
            "Вход триггера «Неиспр2»",
            "-",
            "-",
            "-",
            "-",
            "-",
            "Готов АВР",//8
            "Пуск АВР",
            "ВКЛ по АВР",
            "ОТКЛ по АВР",
            "Неусп АВР",
            "ВКЛ  СВ по АВР",
            "ОТКЛ СВ по АВР",
            "ОТКЛ ВВ по АВР",
            "ОТКЛ от защит",//0x10
            "ОТКЛ от защит 1",
            "ОТКЛ от защит 2",
            "ЗМН-1",
            "ЗМН-2",
            "ЗМН-3",
            "-",
            "-",
            "-",
            "Переход на «Уставки 2»",
            "-",
            "-",
            "ВКЛ  ТУ",
            "ОТКЛ  ТУ",
            "СБРОС  ТУ",
            "СБРОС  ПУ",
            "ВКЛ по АПВ",
            "Неусп АПВ",
            "УРОВ",
            "Пуск УРОВ",
            "Пуск по I",
            "Неиспр ШП",
            "Несоотв цепей упр",
            "Отказ ВВ",
            "Защита ЭМ",
            "Самопр ОТКЛ",
            "Блок. от защит",
            "ОТКЛ СШ от УРОВ",
            "-",
            "-",
            "Неиспр 3",
            "ЛЗШ",
            "ВКЛЮЧЕНО",
            "ОТКЛЮЧЕНО",
            "-",
            "-",
            "РВ",
            "РО",
            "Неисправность БЗП",
            "-",
            "Блокировка",
            "Квитирование",
            "Неиспр",
            "Авария",
            "Готовность",
            "Вызов",
            "РПВ",
            "РПО",
            "ЗМЧ",
            "ЗМН",
            "ЗПН",
            "ЗПН сигн",
            "ЗПН блок",
            "Uсш",
            "ВМБ",
            "1 сигн",
            "2 сигн",
            "3 сигн",
            "4 сигн",
            "1 откл",
            "2 откл",
            "3 откл",
            "4 откл",
            "Нагрузка",//0x50
            "МТЗ-1",
            "МТЗ-2",
            "МТЗ-3",
            "УМТЗ",
            "МТЗ-3 сигн",
            "Тяжелый пуск",
            "Запрет пуска",
            "Пуск МТЗ",
            "ЗМТ",
            "ЗМТ cигнал",
            "ЗНФ",
            "ЗНФ cигнал",
            "ЗПТ",
            "ЗПТ cигнал",
            "ЗЗ",
            "ЗЗ cигнал",//0x60
        };
        /// <summary>
        /// Uses the same layout and the same index markers as the previous table, but captions
        /// differ at individual indices, so the two tables are not interchangeable.
        /// </summary>
        public static readonly string[] cStatus_Captions02 = new string[]
     {
        "-",//0x0000
        "Вх.триг.«Неиспр 1»",
        "Вх.триг.«Неиспр 2»",
        "-",
        "-",
        "-",
        "-",
        "Напряжение секции",
        "Неусп АВР",
        "Пуск АВР",
        "Пуск возврата",
        "Сброс возврата",
        "ВКЛ  ВВ по АВР",
        "ОТКЛ ВВ по АВР",
        "ВКЛ  СВ по АВР",
        "ОТКЛ СВ по АВР",
        "ОТКЛ от защит",
        "ОТКЛ от защит 1",
        "ОТКЛ от защит 2",
        "Сработал датчик ДЗ1",
        "Сработал датчик ДЗ2",
        "АЧР1",
        "АЧР2",
        "АЧР",
        "Направление U/I",
        "Переход на «Уставки 2»",
        "-",
        "-",
        "ВКЛ  ТУ",
        "ОТКЛ  ТУ",
        "СБРОС  ТУ",
        "СБРОС  ПУ",
        "ВКЛ по АПВ",
        "Неусп АПВ",
        "УРОВ",
        "Пуск УРОВ",
        "Пуск по I",
        "Неиспр ШП",
        "Несоотв цепей упр",
        "Отказ ВВ",
        "Защита ЭМ",
        "Самопр ОТКЛ",
        "Блок. от защит",
        "Блокировка АПВ",
        "ОТКЛ от УРОВ",
        "Отсут.напр.при МТЗ",
        "Неиспр 3",
        "ЛЗШ",
        "ВКЛЮЧЕНО",
        "ОТКЛЮЧЕНО",
        "ОТКЛ СШ от ЗДЗ",
        "ОТКЛ от ЗДЗ",
        "РВ",
        "РО",
        "Неисправность БЗП",
        "-",
        "Блокировка",
        "Квитирование",
        "Неиспр",
        "Авария",
        "Готовность",
        "Вызов",
        "РПВ",
        "РПО",
        "АЧР",
        "ЗМН",
        "ЗПН",
        "ЗПН сигн",
        "ЗПН блок",
        "Uсш",
        "ВМБ",
        "1 сигн",
        "2 сигн",
        "3 сигн",
        "4 сигн",
        "1 откл",
        "2 откл",
        "3 откл",
        "4 откл",
        "Нагрузка",//0x50
        "МТЗ-1",
        "МТЗ-2",
        "МТЗ-3",
        "УМТЗ",
        "МТЗ-3 сигн",
        "Тяжелый пуск",
        "Запрет пуска",
        "Пуск МТЗ",
        "ЗМТ",
        "ЗМТ cигнал",
        "ЗНФ",
        "ЗНФ cигнал",
        "ЗПТ",
        "ЗПТ cигнал",
        "ЗЗ",
        "ЗЗ cигнал",//0x60
     };
        /// <summary>
        /// Follows the same layout up to the 0x60 marker and then continues with further entries,
        /// so it is longer than the two tables above.
        /// </summary>
        public static readonly string[] cStatus_Captions03 = new string[]
   {
        "-",//0x0000
        "Вх.триг.«Неиспр 1»",
        "Вх.триг.«Неиспр 2»",
        "-",
        "-",
        "Невкл СВ",
        "Неоткл СВ",
        "Напряжение секции",
        "Неуспешное АВР",
        "Пуск АВР",
        "Пуск возврата",
        "Сброс возврата",
        "ВКЛ  ВВ по АВР",
        "ОТКЛ ВВ по АВР",
        "ВКЛ  СВ по АВР",
        "ОТКЛ СВ по АВР",
        "ОТКЛ от защит",
        "ОТКЛ от защит 1",
        "ОТКЛ от защит 2",
        "Сработал датчик ДЗ1",
        "Сработал датчик ДЗ2",
        "АЧР1",
        "АЧР2",
        "АЧР",
        "Направление U/I",
        "Перех. на «Уставки 2»",
        "Сработал датчик ДЗ3",
        "АЧР3",
        "ВКЛ  ТУ",
        "ОТКЛ  ТУ",
        "СБРОС  ТУ",
        "СБРОС  ПУ",
        "ВКЛ по АПВ",
        "Неусп АПВ",
        "УРОВ",
        "Пуск УРОВ",
        "Пуск по I",
        "Неиспр ШП",
        "Несоотв цепей упр",
        "Отказ ВВ",
        "Защита ЭМ",
        "Самопр ОТКЛ",
        "Блок. от защит",
        "Блокировка АПВ",
        "ОТКЛ от УРОВ",
        "Отсут.напр.при МТЗ",
        "Неиспр 3",
        "ЛЗШ",
        "ВКЛЮЧЕНО",
        "ОТКЛЮЧЕНО",
        "ОТКЛ СШ от ЗДЗ",
        "ОТКЛ от ЗДЗ",
        "РВ",
        "РО",
        "Неисправность БЗП",
        "ОТКЛ СШ от УРОВ",
        "Блокировка",
        "Квитирование",
        "Неиспр",
        "Авария",
        "Готовность",
        "Вызов",
        "РПВ",
        "РПО",
        "Обрыв фазы",
        "ЗМН",
        "ЗПН",
        "ЗПН сигн",
        "ЗПН блок",
        "Uсш",
        "Uсш.вв",
        "1 сигн",
        "2 сигн",
        "3 сигн",
        "4 сигн",
        "1 откл",
        "2 откл",
        "3 откл",
        "4 откл",
        "Нагрузка",//0x50
        "МТЗ-1",
        "МТЗ-2",
        "МТЗ-3",
        "УМТЗ",
        "МТЗ-3 сигн",
        "Тяжелый пуск",
        "Запрет пуска",
        "Пуск МТЗ",
        "ЗМТ",
        "ЗМТ cигнал",
        "ЗНФ",
        "ЗНФ cигнал",
        "ЗПТ",
        "ЗПТ cигнал",
        "ЗЗ",
        "ЗЗ cигнал",//0x60
        "ОТКЛ 1СШ от ДЗ",
        "ОТКЛ 2СШ от ДЗ",
        "-",
        "-",
        "-",
        "ВМБ",
        "Блок АЧР",
        "-",
        "-",
        "-",
        "-",
        "-",
        "-",
        "-",
        "-",
        "-"
      };
                /// <summary>
                /// The explicit length 19 must equal the number of initializers or compilation
                /// fails, so adding a caption means changing the size too. Index 0 holds a real
                /// caption here, unlike the first three tables.
                /// </summary>
                public static readonly string[] cStatus_CaptionsLimePlus = new string[19]
                {
                    "Срабатывание датчика №1",
                    "Длительная засветка датчика №1",
                    "Обрыв датчика №1",
                    "Датчик №1 не откалиброван",
                    "Срабатывание датчика №2",
                    "Длительная засветка датчика №2",
                    "Обрыв датчика №2",
                    "Датчик №2 не откалиброван",
                    "Срабатывание датчика №3",
                    "Длительная засветка датчика №3",
                    "Обрыв датчика №3",
                    "Датчик №3 не откалиброван",
                    "Дуговое замыкание в зоне 1",
                    "Дуговое замыкание в зоне 2",
                    "Срабатывание УРОВ по сигналу от датчика №1",
                    "Срабатывание УРОВ  по сигналу от датчика №3",
                    "Превышено число пусков по производной",
                    "Сигнал отключения на реле",
                    "Превышение допустимого времени пуска токовых защит"
                    };
        /// <summary>
        /// Captions start at index 0 with no placeholder entry; the length comes from the
        /// initializer.
        /// </summary>
        public static readonly string[] cStatus_CaptionsLaurel = new string[]
   {
        "Повышенное напряжение АБ",
        "АБ разряжена",
        "Замерзание АБ",
        "Перегрев АБ",
        "Старт вентиляции шкафа",
        "Старт обогрева шкафа",
        "Повышенное напряжение питания",
        "Пониженное напряжение питания",
        "Низкое напряжение в цепи инвертора",
        "Высокое напряжение на выходе ЗПУ",
        "ЗПУ готов к работе",
        "Выдача мощности заблокирована",
        "ЗПУ выдача мощности",
        "Смена группы ЗПУ",
        "Параллельный режим по внешнему сигналу",
        "Недостаточная мощность питающей сети",
        "Перегрузка",
        "Блокирование ЗПУ по мощности",
        "Неисправность канала напряжения",
        "Неисправность канала тока",
        "Профилактический пуск вентилятора",
        "Включен режим выравнивающего заряда",
        "Включен режим контрольного разряда",
        "Включен режим контроля целостности цепи АБ",
        "Нарушение целостности цепи АБ",
        "Замедленное вращение вентилятора",
        "Силовой пуск",
        "Силовой пуск неуспешен",
        "ЗПУ блокирован по перегреву",
        "Срабатывание сигнализации",
        "Съем сигнализации",
        "Bluetooth включен",
        "Автоматический пуск теста цепи АБ",
        "Режим работы ЗПУ по группам",
        "Режим параллельной аварийной работы ЗПУ",
        "Резерв готов",
        "ЗПУ выдача мощности в параллельном режиме",
        "Группа готова",
        "Резерв в работе",
        "Смена группы",
        "Смена группы при неисправности шины НЕРВ в другой группе",
        "Выдача приостановлена",
        "Приостановка выдачи мощности по внешнему сигналу",
        "Останов заряда АБ",
        "Смена группы при неисправности шины НЕРВ",
        "Работа по ДВ",
        "Низкое напряжение на выходе ЗПУ",
        "КЗ в СОПТ",
        "Цепь АБ исправна"
   };


        /// <summary>
        /// Also starts with a real caption at index 0, and its length comes from the initializer.
        /// </summary>
        public static readonly string[] cStatus_CaptionsOZT = new string[]
   {
        "Срабатывание ДТО",
        "Пуск ДЗТ",
        "Срабатывание ДЗТ",
        "Небаланс фаза А",
        "Небаланс фаза В",
        "Небаланс фаза С",
        "Пуск ТО ВН",
        "Срабатывание ТО ВН",
        "Пуск МТЗ ВН",
        "Срабатывание МТЗ ВН на НН",
        "Срабатывание МТЗ ВН на СН",
        "Срабатывание МТЗ ВН на Т",
        "Срабатывание УМТЗ ВН на Т",
        "Пуск МТЗ СН",
        "Срабатывание МТЗ СН на СН",
        "Срабатывание УМТЗ СН на СН",
        "Срабатывание МТЗ СН на Т",
        "Пуск МТЗ НН",
        "Срабатывание МТЗ НН на НН",
        "Срабатывание УМТЗ НН на НН",
        "Срабатывание МТЗ НН на Т",
        "Перегрузка ВН сигнал",
        "Перегрузка ВН отключение",
        "Срабатывание разгрузки ВН 1 очереди",
        "Срабатывание разгрузки ВН 2 очереди",
        "Перегрузка СН сигнал",
        "Перегрузка СН отключение",
        "Срабатывание разгрузки СН 1 очереди",
        "Срабатывание разгрузки СН 2 очереди",
        "Перегрузка НН сигнал",
        "Перегрузка НН отключение",
        "Срабатывание разгрузки НН 1 очереди",
        "Срабатывание разгрузки НН 2 очереди",
        "Перегрузка ОО сигнал",
        "Перегрузка ОО отключение",
        "Срабатывание разгрузки ОО 1 очереди",
        "Срабатывание разгрузки ОО 2 очереди",
        "Срабатывание ГЗ Т1",
        "Неисправность ГЗ Т1",
        "Срабатывание ГЗ Т2",
        "Неисправность ГЗ Т2",
        "Срабатывание ГЗ РПН",
        "Неисправность ГЗ РПН",
        "Неисправность питания ГЗ",
        "Пуск охлаждения 1",
        "Пуск охлаждения 2",
        "Пуск охлаждения 3",
        "Пуск ЗПО",
        "Срабатывание ЗПО 1",
        "Срабатывание ЗПО 2",
        "Срабатывание ЗПО 3",
        "Срабатывание ЗПО 4",
        "Сигнализация Т масла",
        "Т масла отключение",
        "Сигнализация Т обмотки",
        "Т обмотки отключение",
        "Сигнализация уровня масла",
        "Внешнее отключение",
        "Внешнее отключение с АВР",
        "Сигнализация предохранительного клапана",
        "Отключение от предохранительного клапана",
        "Сигнализация отсечного клапана",
        "Срабатывание УРОВ ВН",
        "Срабатывание УРОВ СН",
        "Отключение выключателя ВН",
        "Отключение выключателя СН",
        "Отключение выключателя НН",
        "Закрытие отсечного клапана",
        "Аварийная сигнализация",
        "Предупредительная сигнализация"
   };


        /// <summary>
        /// Has zero entries, so indexing it at any position throws IndexOutOfRangeException; a
        /// caller must check Length first.
        /// </summary>
        public static readonly string[] cStatus_CaptionsPLK = new string[0];


        /// <summary>
        /// Indices 0 and 1 hold empty strings, as do three later entries, so each later caption
        /// sits at a fixed position.
        /// </summary>
        public static readonly string[] cStatus_CaptionsUZT = new string[]
   {
        "",
        "",
        "Срабатывание ДТО",
        "Пуск ДЗТ",
        "Срабатывание ДЗТ",
        "Небаланс фаза А",
        "Небаланс фаза В",
        "Небаланс фаза С",
        "Срабатывание КЦТ фаза А",
        "Срабатывание КЦТ фаза В",
        "Срабатывание КЦТ фаза С",
        "Пуск ТО ВН",
        "Срабатывание ТО ВН",
        "Срабатывание МТЗ ВН",
        "Пуск МТЗ ВН",
        "Неисправность цепей напряжения",
        "Срабатывание МТЗ НН на СВ НН",
        "Срабатывание МТЗ НН на Т",
        "Срабатывание МТЗ НН",
        "Пуск МТЗ НН",
        "Перегрузка",
        "Срабатывание разгрузки 1 очереди",
        "Срабатывание разгрузки 2 очереди",
        "Срабатывание ЛЗШ",
        "Неисправность ЛЗШ",
        "Срабатывание ЛЗТ", 
        "Срабатывание ЗДЗ",
        "Неисправность ЗДЗ",
        "Срабатывание ТЗОП ВН", 
        "Пуск ТЗОП ВН",
        "Срабатывание ТЗОП НН на Т",
        "Срабатывание ТЗОП НН", 
        "Пуск ТЗОП НН",
        "Срабатывание ТЗНП на Т2", 
        "Срабатывание ТЗНП на СВ", 
        "Срабатывание ТЗНП на ВН", 
        "Срабатывание ТЗНП на Т", 
        "Пуск ТЗНП", 
        "Срабатывание ГЗ Т1", 
        "Срабатывание ГЗ Т2",
        "Неисправность ГЗ Т2", 
        "Срабатывание ГЗ РПН",
        "Неисправность ГЗ РПН",
        "Неисправность питания ГЗ",
        "Пуск охлаждения 1", 
        "Неисправность ГЗ Т1",
        "Пуск охлаждения 2",
        "Пуск охлаждения 3",
        "Пуск ЗПО", 
        "Срабатывание ЗПО 1", 
        "Срабатывание ЗПО 2",
        "Срабатывание ЗПО 3",
        "Срабатывание ЗПО 4",
        "Отключение при потере SF Q",
        "Потеря SF Q", 
        "Потеря SF ТТ",
        "Отключение при потере SF TT",
        "УРОВ на себя", 
        "Срабатывание УРОВ",
        "Команда оперативного включения",
        "Команда оперативного отключения",
        "Включение выключателя",
        "Срабатывание защиты ЭВ, ЭО 1",
        "Срабатывание защиты ЭО 2",
        "Отключение Т2",
        "Отключение СВ ВН",
        "Отключение СВ НН",
        "Отключение ВВ НН",
        "Отключение выключателя",
        "Срабатывание УРОК",
        "Отключение отделителя",
        "Аварийное отключение",
        "Срабатывание АПВ",
        "Пуск АПВ",
        "АПВ неуспешное",
        "АПВ успешное",
        "Неисправность выключателя",
        "",
        "",
        "",
        "Неисправность ЦУ",
        "Неуспешное включение",
        "Неуспешное отключение",
        "РПН блокирован",
        "Оперативная команда Прибавить",
        "Оперативная команда Убавить",
        "Автоматическая команда Прибавить",
        "Автоматическая команда Убавить",
        "РПН прибавить",
        "РПН убавить",
        "Положение РПН определено некорректно",
        "Снижение ресурса РПН",
        "РПН не пошел",
        "РПН побежал",
        "РПН застрял",
        "Неисправность РПН",
        "Аварийная сигнализация",
        "Предупредительная сигнализация",
        "Предупредительная сигнализация РПН",
        "Пуск ОЗЗ",
        "Срабатывание ОЗЗ"
   };


        /// <summary>
        /// The longest table. Some captions appear at more than one index, so searching by text
        /// finds only the first position.
        /// </summary>
        public static readonly string[] cStatus_CaptionsBZP = new string[]
    {
       "Пуск ДЗ первой ступени",
       "Пуск ДЗ второй ступени",
       "Пуск ДЗ третьей ступени",
        "Пуск ДЗ четвертой ступени",
        "Срабатывание ДЗ первой ступени",
        "Срабатывание ДЗ второй ступени",
        "Срабатывание ДЗ третьей ступени",
        "Срабатывание ДЗ четвертой ступени",
        "Срабатывание ускоренной ДЗ",
        "Пуск ДЗДВ первой ступени",
        "Пуск ДЗДВ второй ступени",
        "Пуск ДЗДВ третьей ступени",
        "Пуск ДЗДВ четвертой ступени",
        "Срабатывание ДЗДВ первой ступени",
        "Срабатывание ДЗДВ второй ступени",
        "Срабатывание ДЗДВ третьей ступени",
        "Срабатывание ДЗДВ четвертой ступени",
        "Срабатывание ускоренной ДЗДВ",
        "Пуск ТО 1",
        "Срабатывание ТО 1",
        "Пуск ТО 2",
        "Срабатывание ТО 2",
        "Пуск МТЗ 1",
        "Срабатывание МТЗ 1",
        "Срабатываие ускоренной МТЗ 1",
        "Пуск МТЗ 2",
        "Срабатывание МТЗ 2",
        "Срабатывание ускоренной МТЗ 2",
        "Пуск защиты от перегрузки",
        "Перегрузка сигнал",
        "Перегрузка отключение",
        "Срабатывание разгрузки 1 очереди",
        "Срабатывание разгрузки 2 очереди",
        "Пуск ЛЗШ",
        "Срабатывание ЛЗШ",
        "ЛЗШ 1 неисправность",
        "ЛЗШ 2 неисправность",
        "Срабатывание ЗДЗ",
        "Неисправность ЗДЗ",
        "Пуск ЗОФ",
        "Сигнализация ЗОФ",
        "Отключение ЗОФ",
        "Пуск ОЗЗ 1",
        "Сигнализация ОЗЗ 1",
        "Отключение ОЗЗ 1",
        "Пуск ОЗЗ 2",
        "Срабатывание ОЗЗ 2",
        "Пуск ЗМН 1",
        "Срабатывание ЗМН 1",
        "Пуск ЗМН 2",
        "Срабатывание ЗМН 2",
        "ЗМН отключение",
        "Пуск ЗПП",
        "Срабатывание ЗПП",
        "Срабатывание ЗПП на отключение",
        "Пуск ЗПН 1",
        "Срабатывание ЗПН 1",
        "Пуск ЗПН 2",
        "Срабатывание ЗПН 2",
        "ЗПН отключение",
        "Срабатывание ДТО",
        "Пуск ДЗТ",
        "Срабатывание ДЗТ",
        "Пуск ЗПП",
        "Сигнализация ЗПП",
        "Отключение ЗПП",
        "Пуск ЗБР",
        "Сигнализация ЗБР",
        "Отключение ЗБР",
        "Тяжелый пуск",
        "Сигнализация перегрева 1",
        "Сигнализация перегрева 2",
        "Отключение по перегреву",
        "Пуск Мин ТЗ",
        "Сигнализация Мин ТЗ",
        "Отключение Мин ТЗ",
        "Пуск ЗАР",
        "Сигнализация ЗАР",
        "Отключение ЗАР",
        "Останов смазки подшипников",
        "Останов воздушного охлаждения",
        "Останов водяного охлаждения",
        "Снижения потока охлаждающей воды",
        "Вода в корпусе двигателя",
        "Запрет последующих пусков",
        "Отключение при потере SF Q",
        "Потеря SF Q",
        "Потеря SF ТТ",
        "Отключение при потере SF ТТ",
        "Срабатывание УРОВ",
        "Пуск АЧР 1",
        "Срабатывание АЧР 1",
        "Пуск АЧР 2",
        "Срабатывание АЧР 2",
        "Пуск ДАР",
        "Срабатывание ДАР",
        "Пуск АЧР внешний",
        "Срабатывание АЧР внешнее",
        "Пуск ЧАПВ",
        "Срабатывание ЧАПВ",
        "Пуск ЧАПВ внешний",
        "Срабатывание ЧАПВ внешнее",
        "Пуск АЧР 1 первой очереди",
        "Срабатывание АЧР 1 первой очереди",
        "Пуск АЧР 2 первой очереди",
        "Срабатывание АЧР 2 первой очереди",
        "Пуск ДАР первой очереди",
        "Срабатывание ДАР первой очереди",
        "Пуск АЧР 1 второй очереди",
        "Срабатывание АЧР 1 второй очереди",
        "Пуск АЧР 2 второй очереди",
        "Срабатывание АЧР 2 второй очереди",
        "Пуск ДАР второй очереди",
        "Срабатывание ДАР второй очереди",
        "Пуск АЧР 1 третьей очереди",
        "Срабатывание АЧР 1 третьей очереди",
        "Пуск АЧР 2 третьей очереди",
        "Срабатывание АЧР 2 третьей очереди",
        "Пуск ДАР третьей очереди",
        "Срабатывание ДАР третьей очереди",
        "Пуск АЧР 1 четвертой очереди",
        "Срабатывание АЧР 1 четвертой очереди",
        "Пуск АЧР 2 четвертой очереди",
        "Срабатывание АЧР 2 четвертой очереди",
        "Пуск ДАР четвертой очереди",
        "Срабатывание ДАР четвертой очереди",
        "Пуск АЧР 1 пятой очереди",
        "Срабатывание АЧР 1 пятой очереди",
        "Пуск АЧР 2 пятой очереди",
        "Срабатывание АЧР 2 пятой очереди",
        "Пуск ДАР пятой очереди",
        "Срабатывание ДАР пятой очереди",
        "Пуск АЧР 1 шестой очереди",
        "Срабатывание АЧР 1 шестой очереди",
        "Пуск АЧР 2 шестой очереди",
        "Срабатывание АЧР 2 шестой очереди",
        "Пуск ДАР шестой очереди",
        "Срабатывание ДАР шестой очереди",
        "Пуск АЧР 1 седьмой очереди",
        "Срабатывание АЧР 1 седьмой очереди",
        "Пуск АЧР 2 седьмой очереди",
        "Срабатывание АЧР 2 седьмой очереди",
        "Пуск ДАР седьмой очереди",
        "Срабатывание ДАР седьмой очереди",
        "Пуск АЧР 1 восьмой очереди",
        "Срабатывание АЧР 1 восьмой очереди",
        "Пуск АЧР 2 восьмой очереди",
        "Срабатывание АЧР 2 восьмой очереди",
        "Пуск ДАР восьмой очереди",
        "Срабатывание ДАР восьмой очереди",
        "Пуск АЧР 1 девятой очереди",
        "Срабатывание АЧР 1 девятой очереди",
        "Пуск АЧР 2 девятой очереди",
        "Срабатывание АЧР 2 девятой очереди",
        "Пуск ДАР девятой очереди",
        "Срабатывание ДАР девятой очереди",
        "Срабатывание ЧАПВ первой очереди",
        "Пуск ЧАПВ первой очереди",
        "Срабатывание ЧАПВ второй очереди",
        "Пуск ЧАПВ второй очереди",
        "Срабатывание ЧАПВ третьей очереди",
        "Пуск ЧАПВ третьей очереди",
        "Срабатывание ЧАПВ четвертой очереди",
        "Пуск ЧАПВ четвертой очереди",
        "Срабатывание ЧАПВ пятой очереди",
        "Пуск ЧАПВ пятой очереди",
        "Срабатывание ЧАПВ шестой очереди",
        "Пуск ЧАПВ шестой очереди",
        "Срабатывание ЧАПВ седьмой очереди",
        "Пуск ЧАПВ седьмой очереди",
        "Срабатывание ЧАПВ восьмой очереди",
        "Пуск ЧАПВ восьмой очереди",
        "Срабатывание ЧАПВ девятой очереди",
        "Пуск ЧАПВ девятой очереди",
        "Пуск АВР",
        "Срабатывание АВР на отключение ВВ",
        "Срабатывание АВР на включение СВ",
        "Пуск ВНР",
        "Срабатывание ВНР на включение ВВ",
        "Срабатывание ВНР на отключение СВ",
        "ВНР неуспешное",
        "ВНР успешное",
        "Команда оперативного включения",
        "Команда оперативного отключения",
        "Включение выключателя",
        "Неуспешная попытка включения",
        "Включение выключателя с КС",
        "Неуспешная попытка включения с КС",
        "Отключение выключателя",
        "Срабатывание защиты ЭВ, ЭО 1",
        "Срабатывание защиты ЭО 2",
        "Аварийное отключение",
        "Пуск АПВ шин",
        "Пуск АПВ 1",
        "Пуск АПВ 2",
        "Срабатывание АПВ",
        "АПВ 1 неуспешное",
        "АПВ 1 успешное",
        "АПВ 2 неуспешное",
        "АПВ 2 успешное",
        "Неисправность выключателя",
        "Авария шинки питания",
        "Пружина не заведена",
        "Низкая Т полюсов",
        "Неисправность цепей управления",
        "Неуспешное включение",
        "Неуспешное отключение",
        "Неисправность цепей напряжения",
        "Небаланс фаза А",
        "Небаланс фаза В",
        "Небаланс фаза С",
        "Неисправность цепей тока фазы А",
        "Неисправность цепей тока фазы В",
        "Неисправность цепей тока фазы С",
        "Аварийная сигнализация",
        "Предупредительная сигнализация",
        "Прекращение смазки подшипников",
        "Прекращение воздушного охлаждения",
        "Прекращение водяного охлаждения",
        "Срабатывание 2 ступени снижения элегаза Q",
        "Срабатывание 1 ступени снижения элегаза Q",
        "Срабатывание 2 ступени снижения элегаза ТТ",
        "Срабатывание 1 ступени снижения элегаза ТТ",
        "Внешний пуск УРОВ",
        "Отключение по частоте от внешнего устройства",
        "Включение по частоте от внешнего устройства",
        "Внешний пуск АВР",
        "Включение от внешнего устройства",
        "Отключение от внешнего устройства ДЗШ",
        "Отключение при срабатывании УРОВ нижестоящего выключателя",
        "Внешнее отключение СВ в цикле ВНР",
        "Внешнее отключение",
        "Отключение от иных внешних защит",
        "Внешний пуск АПВ шин",
        "Внешний пуск АПВ",
        "Пуск АОПЧ 1 по f",
        "Срабатывание АОПЧ 1 по f",
        "Пуск АОПЧ 2 по f",
        "Срабатывание АОПЧ 2 по f",
        "Срабатывание АОПЧ 2 по f",
        "Срабатывание АОПЧ 3 по f",
        "Пуск АОПЧ 1 по df",
        "Срабатывание АОПЧ 1 по df",
        "Пуск АОПЧ 2 по df",
        "Срабатывание АОПЧ 2 по df",
        "Пуск ЧДА 1 по f",
        "Срабатывание ЧДА 1 по f",
        "Пуск ЧДА 2 по f",
        "Срабатывание ЧДА 2 по f",
        "Пуск ЧДА 1 по df",
        "Срабатывание ЧДА 1 по df",
        "Пуск ЧДА 2 по df",
        "Срабатывание ЧДА 2 по df"
    };


        /// <summary>
        /// Index 0 is an empty string. The size comes from the initializer, so appending an entry
        /// extends the table.
        /// </summary>
        public static readonly string[] ArrayLogMessage01 = new string[]
   {
            "",//0x00
            "Питание снято с блока БЗП",
            "Питание подано на блок БЗП",
            "Часы откорректированы",
            "Скорр-ны часы, после сбоя",
            "Изменение даты и времени",
            "Переход в режим ТЕСТА",
            "Возврат из режима ТЕСТА",
            "Резерв 0x07",
            "Очистка счетчиков моточасов блока БЗП",
            "Очистка счетчиков моточасов двигателя",
            "Очистка счетчиков Энергии",
            "Очистка NAND Flash",
            "ВКЛ   ВВ местное",
            "ОТКЛ  ВВ местное",
            "ВКЛ   ВВ через ТУ",
            "ОТКЛ  ВВ через ТУ",
            "Квитирование через ПУ",
            "Квитирование через ТУ",
            "Очистка счетчиков ВВ",
            "Очистка счетчиков срабатывания защит",
            "ВКЛ по АПВ",
            "Инициализация настроек",
            "Квитирование местное",
            "Программирование уставок для режима теста",
            "Программирование заводских Кпр",
            "Восстановление заводских Кпр",
            "Автоматический переход на зимнее время",
            "Автоматический переход на летнее время",
            "ОТКЛ ВВ по АВР",
            "ВКЛ ВВ по АВР",
            "ОТКЛ CВ по АВР",
            "ВКЛ CВ по АВР ",
            "Заводская конфигурация входов/выходов ОТ",
            "Заводская конфигурация входов/выходов ВВ",
            "Заводская конфигурация входов/выходов СВ",
            "Заводская конфигурация входов/выходов ТН",
            "Программир-ние заводских уставок ОТ",
            "Программир-ние заводских уставок ВВ",
            "Программир-ние заводских уставок СВ",
            "Программир-ние заводских уставок ТН",
            "Автосброс ошибки CRC5 при старте",
            "Сброс ошибки CRC5 по команде",
            "Останов часов RTC",
            "Запуск часов RTC",
            "Резерв 0x2D",
            "Резерв 0x2E",
            "Резерв 0x2F",
            "Рестарт по питанию",
            "Рестарт по внешнему сигналу",
            "Рестарт по аппаратному WD",
            "Рестарт по программному WD",
            "Рестарт по требованию микропрограммы",
            "Останов поврежденной микропрограммы",
            "Автоотключение режима калибровки часов",
            "Блочная запись настроек",
            "Резерв 0x38",
            "Резерв 0x39"
   };



        /// <summary>
        /// The size is fixed at 0x3a (58) entries, and the compiler requires exactly that many
        /// initializers; adding an entry means raising the declared size as well.
        /// </summary>
        public static readonly string[] ArrayLogMessage02_03 = new string[0x3a]
     {
            "",//0x00
            "Питание снято с блока БЗП",
            "Питание подано на блок БЗП",
            "Часы откорректированы",
            "Скорр-ны часы, после сбоя",
            "Изменение даты и времени",
            "Переход в режим ТЕСТА",
            "Возврат из режима ТЕСТА",
            "Резерв",
            "Очистка счетчиков моточасов блока БЗП",
            "Очистка счетчиков моточасов двигателя",
            "Очистка счетчиков Энергии",
            "Очистка NAND Flash",
            "ВКЛ   ВВ местное",
            "ОТКЛ  ВВ местное",
            "ВКЛ   ВВ через ТУ",
            "ОТКЛ  ВВ через ТУ",
            "Квитирование через ПУ",
            "Квитирование через ТУ",
            "Очистка счетчиков ВВ",
            "Очистка счетчиков срабатывания защит",
            "ВКЛ по АПВ",
            "Инициализация настроек",
            "Квитирование местное",
            "Программирование уставок для режима теста",
            "Программир-ние заводских настроек",
            "Восстановление заводских настроек",
            "Автоматический переход на зимнее время",
            "Автоматический переход на летнее время",
            "ОТКЛ ВВ по АВР",
            "ВКЛ ВВ по АВР",
            "ОТКЛ CВ по АВР",
            "ВКЛ CВ по АВР ",
            "Заводская конфигурация входов/выходов ОТ",
            "Заводская конфигурация входов/выходов ВВ",
            "Заводская конфигурация входов/выходов СВ",
            "Программир-ние заводских уставок ОТ",
            "Программир-ние заводских уставок ВВ",
            "Программир-ние заводских уставок СВ",
            "Резерв 0x27",
            "Резерв 0x28",
            "Резерв 0x29",
            "Резерв 0x2A",
            "Резерв 0x2B",
            "Резерв 0x2C",
            "Резерв 0x2D",
            "Резерв 0x2E",
            "Резерв 0x2F",
            "Резерв 0x30",
            "Резерв 0x31",
            "Резерв 0x32",
            "Резерв 0x33",
            "Резерв 0x34",
            "Резерв 0x35",
            "Резерв 0x36",
            "Блочная запись настроек",
            "Резерв 0x38",
            "Резерв 0x39"
     };


        #region PropertyChanged

        /// <summary>
        /// This class declares its own PropertyChanged event. OnPropertyChanged raises it, while
        /// the setters above call NotifyPropertyChanged, which is a different method.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With CallerMemberName, a call without an argument from inside a property uses that
        /// property's name. The null check skips raising when nobody is subscribed.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #endregion

        #region XML

        /// <summary>
        /// Writes the base attributes first, then this device's. The connection attributes depend
        /// on TypeConnection: serial and TCP write ModbusAddr and PortId, while dAgaveConnection
        /// writes FacilityId and ThingId, so the other pair is not saved. This method does not
        /// write scanDiap, manualTU or privSignList.
        /// </summary>
        public override XElement ToXElement(XElement xelement)
        {
            xelement = base.ToXElement(xelement);

            xelement.SetAttributeValue(DevTypeAttributeName, DevType);
            xelement.SetAttributeValue("Notes", Notes);
            xelement.SetAttributeValue(SignatureAttributeName, Signature);
            xelement.SetAttributeValue(DevTypeAttributeName, DevType);
            xelement.SetAttributeValue(HintAttributeName, Hint);
            // LINQ to XML writes the booleans as lowercase "true" or "false", which bool.TryParse
            // in FromXElement reads back.
            xelement.SetAttributeValue(OscDownloadingAttributeName, OscDownloading);
            xelement.SetAttributeValue(JournalsDownloadingAttributeName, JournalsDownloading);
            if (TypeConnection == dRTUConnection)
            {
                xelement.SetAttributeValue(ModbusAddrAttributeName, ModbusAddr);
                xelement.SetAttributeValue(PortIdAttributeName, PortId);
            }
            if (TypeConnection == dTCPConnection)
            {
                xelement.SetAttributeValue(ModbusAddrAttributeName, ModbusAddr);
                xelement.SetAttributeValue(PortIdAttributeName, PortId);
            }
            if (TypeConnection == dAgaveConnection)
            {
               xelement.SetAttributeValue(FacilityIdAttributeName, FacilityId);
                xelement.SetAttributeValue(ThingIdAttributeName, ThingId);
            }

            return xelement;
        }

        /// <summary>
        /// Attribute order matters. Signature is applied before PortId, and OscDownloading after
        /// both, because both setters can force OscDownloading to false. FacilityId and ThingId
        /// come last because the ThingId setter can overwrite the Hint and Signature read earlier.
        /// Every attribute is optional, and a number or boolean that does not parse leaves its
        /// property unchanged.
        /// </summary>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            XAttribute attr;

            // IdDev is decimal. Int32.TryParse rejects anything else without throwing.
            attr = xelement.Attribute(IdDevAttributeName);
            if (attr != null)
            {
                int ival;
                if (Int32.TryParse(attr.Value, out ival))
                {
                    IdDev = ival;
                }
            }

            // Only values containing '$' are applied: "$1A" becomes "0x1A" and parses as 26. A
            // value without '$' leaves DevType unchanged, and invalid hex after the '$' throws
            // FormatException.
            attr = xelement.Attribute(DevTypeAttributeName);
            if (attr != null)
            {
                if (attr.Value.IndexOf("$") >= 0)
                {
                    string hex = attr.Value.Replace("$", "0x");
                    if (hex.IndexOf("0x") >= 0)
                    {
                        DevType = Convert.ToInt32(hex, 16);
                    }
                    else
                    {
                        int ival;
                        if (Int32.TryParse(attr.Value, out ival))
                        {
                            DevType = ival;
                        }
                    }
                }
            }

            attr = xelement.Attribute(SignatureAttributeName);
            if (attr != null)
            {
                // This runs the full Signature setter, which replaces the scan ranges, commands
                // and SignList with the defaults for the device name.
                Signature = attr.Value;
            }

            attr = xelement.Attribute(PortIdAttributeName);
            if (attr != null)
            {
                int ival;
                if (Int32.TryParse(attr.Value, out ival))
                {
                    // This runs the PortId setter, which may change TypeConnection, call
                    // TestWebPort, and show or hide the oscillogram option.
                    PortId = ival;
                }
            }

            // The bare block after this line only groups the null check; no condition controls it.
            attr = xelement.Attribute(OscDownloadingAttributeName);
            {
                if (attr != null)
                {
                    bool downloading;
                    if (bool.TryParse(attr.Value, out downloading))
                        OscDownloading = downloading;
                }
            }

            // An unparsable Guid leaves Id as it is; the check at the end still replaces an empty
            // one.
            attr = xelement.Attribute(IdAttributeName);
            {
                if (attr != null)
                {
                    System.Guid guid;
                    if (Guid.TryParse(attr.Value, out guid))
                        Id = guid;
                }
            }
            attr = xelement.Attribute(JournalsDownloadingAttributeName);
            {
                if (attr != null)
                {
                    bool downloading;
                    if (bool.TryParse(attr.Value, out downloading))
                        JournalsDownloading = downloading;
                }
            }
            attr = xelement.Attribute(DiagIdAttributeName);
            {
                if (attr != null)
                {
                    // The DiagId setter refreshes both the old and the new diagram.
                    DiagId = attr.Value;
                }
            }
            // The address is decimal and stored through the change-notifying setter.
            attr = xelement.Attribute(ModbusAddrAttributeName);
            if (attr != null)
            {
                int val;
                if (Int32.TryParse(attr.Value, out val))
                {
                    ModbusAddr = val;
                }
            }

            attr = xelement.Attribute(HintAttributeName);
            {
                if (attr != null)
                {
                    // The ThingId setter below can overwrite this when FacilityId and ThingId are
                    // both set.
                    Hint = attr.Value;
                }
            }


            attr = xelement.Attribute(FacilityIdAttributeName);
            {
                if (attr != null)
                {
                    // At this point ThingId may still hold its earlier value, so the connection
                    // type the FacilityId setter picks here is provisional.
                    FacilityId = attr.Value;
                }
            }
            attr = xelement.Attribute(ThingIdAttributeName);
            {
                if (attr != null)
                {
                    // With both ids set, this runs the lookup that rebuilds Hint and may replace
                    // Signature with its defaults.
                    ThingId = attr.Value;
                }
            }
            // Settles the connection type after all setters have run: with both ids present it is
            // dAgaveConnection, otherwise the value the setters left stays.
            if ((FacilityId != "") & (ThingId != "") & ((FacilityId != null) & (ThingId != null)))
                TypeConnection = dAgaveConnection;
            // An element saved without a usable Guid gets a fresh one, so after this call Id is
            // never empty.
            if (Id == System.Guid.Empty)
                Id = System.Guid.NewGuid();
	}

		#endregion

        public int currDiapIndex = 0;
        public int currDiapSubIndex = 0;
        public int Protocol = 0;
        /// <summary>
        /// These match the TypeConnection values: 0 is serial, 1 is the cloud service addressed by
        /// FacilityId and ThingId, and 2 is TCP.
        /// </summary>
        public const int dRTUConnection = 0;
        public const int dAgaveConnection = 1;
        public const int dTCPConnection = 2;

        /// <summary>
        /// A public field with an initial value; nothing in this class reads or changes it
        /// afterwards.
        /// </summary>
        public MB_Request Request = MB_Request.dReadTypeBlock;

        /// <summary>
        /// Parses one oscillogram buffer: a header area of 512 bytes followed by fixed-length
        /// records, each ending in a 16-bit marker. All fields are public and filled by Parse.
        /// Until Parse runs, the counts are zero, the two signal tables hold 32 zero entries and
        /// slices is null.
        /// </summary>
        public class IvaOscill
        {
            /// <summary>
            /// Sets the length of the signal id and coefficient tables read from the header: always
            /// 32 entries, whatever AnalogCount says.
            /// </summary>
            const int MAX_SIGNALS = 32;

            /// <summary>
            /// Records start at this byte offset. Only the first 220 bytes of the area before it
            /// are read.
            /// </summary>
            public const int OscillogramDataOffset = 512;

            public uint Signature;

            public DateTime StartTime;
            public UInt32 Version;
            public int AnalogCount;
            public int DigitalCount;
            public int PredRecordCount;
            public int startSignalId;
            public int OscNum;
            public int RecordsCount;
            public int Frequency;  // herz 

            public int[] signalIdList = new int[MAX_SIGNALS];
            public float[] signalK = new float[MAX_SIGNALS];

            public byte[] slices = null;

            public IvaOscill()
            {

            }




            /// <summary>
            /// Reads multi-byte values through BitConverter in the machine's byte order. The checks
            /// run only after every header field has been read, so on a failed check the fields
            /// already hold the rejected values. Every failure is thrown as a plain Exception
            /// carrying a message.
            /// </summary>
            public void Parse(byte[] data)
            {
                // At least 512 bytes keeps every header read below in range; the last one ends at
                // byte 220.
                if (data.Length < OscillogramDataOffset)
                    throw new Exception("Too little number of bytes.");

                int offs = 0;

                Signature = BitConverter.ToUInt32(data, offs);
                offs = offs + 4;

                // Byte 4 is the version, 5 the analog count and 6 the digital count. Byte 7 is
                // skipped.
                Version = data[offs++];
                AnalogCount = data[offs++];
                DigitalCount = data[offs++];
                offs++;

                DateTime start = new DateTime(1970, 1, 1);
                // Bytes 8 to 15 count microseconds since the Unix epoch. One tick is 100 ns, so
                // multiplying by 10 gives ticks; 1,000,000 becomes one second after the epoch. The
                // resulting DateTime has Kind Unspecified.
                StartTime = new DateTime(start.Ticks + BitConverter.ToInt64(data, offs) * 10);
                offs += 8;

                // Bytes 16 and 17 hold the sample frequency, 18 and 19 the pre-record count, 20
                // and 21 are skipped, 22 and 23 hold the start signal id and 24 to 27 the
                // oscillogram number.
                Frequency = BitConverter.ToUInt16(data, offs);
                offs += 2;

                PredRecordCount = BitConverter.ToUInt16(data, offs);
                offs += 2;

                offs += 2;

                startSignalId = BitConverter.ToUInt16(data, offs);
                offs += 2;

                OscNum = BitConverter.ToInt32(data, offs);
                offs += 4;
                // offs is not advanced after OscNum. The 32 two-byte ids occupy bytes 28 to 91,
                // and the 32 floats at offs + 64 occupy bytes 92 to 219.
                for (int i = 0; i < MAX_SIGNALS; i++)
                    signalIdList[i] = BitConverter.ToUInt16(data, offs + i * 2);

                for (int i = 0; i < MAX_SIGNALS; i++)
                    signalK[i] = BitConverter.ToSingle(data, offs + 64 + i * 4);

                // check
                if (Signature != 0x05C17700)
                    throw new Exception("Incorrect signature.");

                if (Version != 2)
                    throw new Exception("File version not supported.");

                // At most 16 channels of each kind are allowed, so a record is at most (1 + 16 +
                // 1) * 2 = 36 bytes.
                if (DigitalCount > 16 || AnalogCount > 16)
                    throw new Exception("Too many channels count.");

                // Only eight sample rates pass: 250, 300, 500, 600, 1000, 1200, 2000 and 2400.
                if (Frequency != 1000 && Frequency != 1200 && Frequency != 2000 && Frequency != 2400 && Frequency != 250 && Frequency != 300 && Frequency != 500 && Frequency != 600)
                    throw new Exception("Incorrect frequency.");

                int startrecordnum = OscillogramDataOffset;
                // Record length in bytes: digital channels packed 16 per word and rounded up, one
                // word per analog channel, plus one trailer word. Example: 10 digital and 8 analog
                // give ((10 + 15) / 16 + 8 + 1) * 2 = (1 + 8 + 1) * 2 = 20 bytes.
                int recordLen = ((DigitalCount + 15) / 16 + AnalogCount + 1) * 2;

                RecordsCount = 0;
                // Counts whole records from offset 512 while each one's last word is 0xABCD. The
                // first record with a different trailer, or an incomplete record at the end, ends
                // the count, and anything after it is ignored.
                while (startrecordnum + recordLen <= data.Length)
                {
                    if (BitConverter.ToUInt16(data, startrecordnum + recordLen - 2) != 0xABCD)
                    {
                        break;
                    }
                    RecordsCount++;
                    startrecordnum += recordLen;
                }

                // slices holds the counted records back to back with their trailer words removed:
                // 100 records of 20 bytes become 100 * 18 = 1800 bytes. With no records, or with
                // no channels (recordLen 2), slices is an empty array.
                slices = new byte[RecordsCount * (recordLen - 2)];

                int recOffset = OscillogramDataOffset;
                for (int i = 0; i < RecordsCount; i++)
                {
                    // Each copy takes recordLen - 2 bytes from the record's start, dropping the
                    // trailer, and places it at the next free slot in slices.
                    Array.Copy(data, recOffset, slices, (recordLen - 2) * i, recordLen - 2);
                    recOffset += recordLen;
                }
            }
        }
    };
}
