/*
 * Holds one monitoring project: a collection of device view models, each built from a "Schemes"
 * element, plus a DevicesViewModel with the device and port lists, and archive settings kept in
 * static members. ReadFromXElement applies the archive attributes, lets DevicesViewModel read its
 * lists, then rebuilds DeviceCollection under a fresh Id. SaveDevice goes the other way: it starts
 * from an in-memory tree or the target file, writes the archive attributes, rebuilds DeviceList
 * and PortList, and writes the given device's scheme before saving. The archive period is kept
 * both as day, hour, minute and second parts and as a total in seconds, and every part setter
 * recomputes the total. The static settings are shared by all instances, so loading any project
 * changes them process-wide.
 */
using KIWIMonitor.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.CompilerServices;
using KIWIMonitor;
using KIWIMonitor.StationElements;

using System.Collections.Generic;
using OxyPlot;

namespace KIWIMonitor.ViewModels
{
	internal sealed class ProjectViewModel: INotifyPropertyChanged
	{
		#region Constants
		/// <summary>
		/// Name of the root element that ToXElement creates.
		/// </summary>
		public const string ElementName = "Project";
		public const string DefaultFileName = "NewConfig";
		/// <summary>
		/// Static copy of the last name assigned through FileName, refreshed even when the name
		/// does not change.
		/// </summary>
		public static string FKFileName = "";
		public const string DefaultFileNameAutosave = "autosave.xml";

		public const string IdAttributeName = "Id";
		public const string CreationTimeAttributeName = "CreationTime";
		/// <summary>
		/// Archive period in seconds, kept equal to the parts below by each part setter and by
		/// ReadFromXElement.
		/// </summary>
		public static long archPeriodicTotalSS_Project = 0;
		private static long archPeriodicDD_Project = 0;
		private static long archPeriodicHH_Project = 0;
		private static long archPeriodicMM_Project = 0;
		private static long archPeriodicSS_Project = 0;

		public const string ArchPeriodicTotalSS_ProjectAttributeName = "ArchPeriodicTotalSS_Project";
		public const string ArchPeriodicDD_ProjectAttributeName = "ArchPeriodicDD_Project";
		public const string ArchPeriodicHH_ProjectAttributeName = "ArchPeriodicHH_Project";
		public const string ArchPeriodicMM_ProjectAttributeName = "ArchPeriodicMM_Project";
		public const string ArchPeriodicSS_ProjectAttributeName = "ArchPeriodicSS_Project";
		public static long lastArchStampKM = 0;
		public static long archPeriodicTotalSKM = 0;

		// Properties, so that the archive panel of the main window binds to them; each change is
		// announced through StaticPropertyChanged, also when a project file sets them.
		private static string archHost_Project = "192.168.1.1";
		private static int archPort_Project = 3306;
		private static string archDataBaseName_Project = "DB";
		private static string archLogin_Project = "Login";
		public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
		public static string ArchHost_Project { get => archHost_Project; set { archHost_Project = value; StaticChanged(nameof(ArchHost_Project)); } }
		public static int ArchPort_Project { get => archPort_Project; set { archPort_Project = value; StaticChanged(nameof(ArchPort_Project)); } }
		public static string ArchDataBaseName_Project { get => archDataBaseName_Project; set { archDataBaseName_Project = value; StaticChanged(nameof(ArchDataBaseName_Project)); } }
		public static string ArchLogin_Project { get => archLogin_Project; set { archLogin_Project = value; StaticChanged(nameof(ArchLogin_Project)); } }
		private static void StaticChanged(string propName) => StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propName));
		/// <summary>
		/// Plain static field, so unlike the four properties above a change here raises no
		/// StaticPropertyChanged.
		/// </summary>
		public static string ArchPass_Project = "Password";

		public const string ArchHost_ProjectAttributeName = "ArchHost_Project";
		public const string ArchPort_ProjectAttributeName = "ArchPort_Project";
		public const string ArchDataBaseName_ProjectAttributeName = "ArchDataBaseName_Project";
		public const string ArchLogin_ProjectAttributeName = "ArchLogin_Project";
		public const string ArchPass_ProjectAttributeName = "ArchPass_Project";
		/// <summary>
		/// Backing store of ArchEnabled_Project.
		/// </summary>
		public static bool isArch= false;
		public static bool ArchPeriodicEnabled_Project = false;

		public const string ArchEnabled_ProjectAttributeName = "ArchEnabled_Project";
		public const string ArchPeriodicEnabled_ProjectAttributeName = "ArchPeriodicEnabled_Project";
		public const string ModificationTimeAttributeName = "ModificationTime";

		public const string TimeFormatString = "u";		// universal sortable date/time pattern (System.Globalization.DateTimeFormatInfo)
				#endregion

		#region Properties
		public Guid Id
		{
			get;
			private set;
		}
		public static long LastArchStampKM
		{
			get
			{
				return lastArchStampKM;
			}
			set
			{
				if (lastArchStampKM != value)
				{
					lastArchStampKM = value;
				}
			}
		}
		public static long ArchPeriodicTotalSKM
		{
			set
			{
				if (archPeriodicTotalSKM != value)
				{
					archPeriodicTotalSKM = value;
				}
			}

			get
			{
				// Computed from the four parts on each read, for example 0 d 0 h 10 min 0 s gives
				// 600; the value stored by the setter is not read here.
				return ArchPeriodicDD_Project * 24 * 60 * 60 + ArchPeriodicHH_Project * 60 * 60 + ArchPeriodicMM_Project * 60 + ArchPeriodicSS_Project;
			}
		}


		public static long ArchPeriodicTotalSS_Project
		{
			set
			{
				archPeriodicTotalSS_Project = value;
			}
			get
			{
				return archPeriodicTotalSS_Project;
			}
		}
		public static long ArchPeriodicDD_Project
		{
			set
			{
				archPeriodicDD_Project = value;
				// Each part setter rebuilds the total from all four parts, so the total tracks the
				// parts whichever one changes last.
				ArchPeriodicTotalSS_Project = ArchPeriodicDD_Project * 24 * 60 * 60 + ArchPeriodicHH_Project * 60 * 60 + ArchPeriodicMM_Project * 60 + ArchPeriodicSS_Project;

			}
			get
			{
				return archPeriodicDD_Project;
			}
		}
		public static long ArchPeriodicHH_Project
		{
			set
			{
				archPeriodicHH_Project = value;
				ArchPeriodicTotalSS_Project = ArchPeriodicDD_Project * 24 * 60 * 60 + ArchPeriodicHH_Project * 60 * 60 + ArchPeriodicMM_Project * 60 + ArchPeriodicSS_Project;
			}
			get
			{
				return archPeriodicHH_Project;
			}
		}

		public static long ArchPeriodicMM_Project
		{
			set
			{
				archPeriodicMM_Project = value;
				ArchPeriodicTotalSS_Project = ArchPeriodicDD_Project * 24 * 60 * 60 + ArchPeriodicHH_Project * 60 * 60 + ArchPeriodicMM_Project * 60 + ArchPeriodicSS_Project;
			}
			get
			{
				return archPeriodicMM_Project;
			}
		}
		public static long ArchPeriodicSS_Project
		{
			set
			{
				archPeriodicSS_Project = value;
				ArchPeriodicTotalSS_Project = ArchPeriodicDD_Project * 24 * 60 * 60 + ArchPeriodicHH_Project * 60 * 60 + ArchPeriodicMM_Project * 60 + ArchPeriodicSS_Project;
			}
			get
			{
				return archPeriodicSS_Project;
			}
		}
		public static bool ArchEnabled_Project
		{
			set
			{
				// Only wraps the static isArch field.
				ProjectViewModel.isArch = value;
			}
			get
			{
				return ProjectViewModel.isArch;
			}
		}
		public DateTime CreationTime
		{
			get;
			private set;
		}
		public DateTime ModificationTime
		{
			get;
			private set;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propName)
        {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        #region FileName

        private string _fileName;
		#endregion

		#region SelectedDevices
		private DeviceViewModel _selectedDevice;
		#endregion

		#region FilesCollection
		private DevicesViewModel _devicesViewModel;

        #endregion

        #endregion

        #region Methods
        #region Constructor
        /// <summary>
        /// A new project has a default name, a fresh Id, both times set to now, one empty device
        /// tied to that Id and an empty device/port list model.
        /// </summary>
        public ProjectViewModel()
		{
			// Goes through the setter, so FKFileName is set as well.
			FileName = DefaultFileName;

			Id = Guid.NewGuid();
			CreationTime = DateTime.Now;
			ModificationTime = DateTime.Now;

			DeviceCollection = new ObservableCollection<DeviceViewModel>();
			DeviceViewModel device = new DeviceViewModel(Id);
			DeviceCollection.Add(device);

			// Assigned to the field, so no PropertyChanged is raised during construction.
			_devicesViewModel = new DevicesViewModel();

		}
		#endregion
		#region Core

		#region File operations
		/// <summary>
		/// Loads the device/port lists and the schemes like ReadFromXElement but leaves the archive
		/// settings and SelectedDevice as they are; the Id is set with new Guid() instead of
		/// Guid.NewGuid(), and each device is built with that Id. Errors are shown in a message box
		/// and yield false.
		/// </summary>
		public bool ReadFromXElementEmpty(XElement project)
        {
			bool result = false;
			try
			{
				// List_device
				DevicesViewModel.ReadFromXElement(project);

				// Schemes
				DeviceCollection.Clear();
				this.Id = new Guid();
				this.CreationTime = DateTime.Now;
				this.ModificationTime = DateTime.Now;
				// read from file
				IEnumerable<XElement> deviceElementCollection = project.Elements("Schemes");
				foreach (XElement deviceElement in deviceElementCollection)
				{
					DeviceViewModel newDevice = new DeviceViewModel(Id, deviceElement);
					DeviceCollection.Add(newDevice);
				}

				result = true;
			}
			catch (Exception ex)
			{
				// The stack trace is the message text and the exception message is the caption;
				// the method then returns false.
				MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			return result;

		}
		/// <summary>
		/// Returns true only when every step succeeds. Attributes are applied in order, so an
		/// exception partway leaves the settings read before it in place while the device
		/// collection keeps its old contents.
		/// </summary>
		public bool ReadFromXElement(XElement project)
		{
			bool result = false;
			try
			{
				XAttribute apdTSSAttribute = project.Attribute(ArchPeriodicTotalSS_ProjectAttributeName);
				if (apdTSSAttribute != null)
				{
					// int.Parse limits the stored total to the Int32 range; a larger or
					// non-numeric value throws and ends the load with false.
					long archPeriodicTotalSS_ProjectVal = int.Parse(apdTSSAttribute.Value);
					ArchPeriodicTotalSS_Project = int.Parse(apdTSSAttribute.Value);
					// Splits the stored total back into parts, for example 90125 gives 1 d, 1 h,
					// 2 min, 5 s. Each part setter recomputes the total from all four parts.
					ArchPeriodicDD_Project = archPeriodicTotalSS_ProjectVal / 60 / 60 / 24;
					// While the parts are set one by one the total briefly mixes new and old
					// parts; after the last part it equals the stored value again.
					ArchPeriodicHH_Project = archPeriodicTotalSS_ProjectVal / 60 / 60 % 24;
					ArchPeriodicMM_Project = archPeriodicTotalSS_ProjectVal / 60 % 60;
					ArchPeriodicSS_Project = archPeriodicTotalSS_ProjectVal % 60;


				}
				XAttribute arhHAttribute = project.Attribute(ArchHost_ProjectAttributeName);
				if (arhHAttribute != null)
				{
					ArchHost_Project = arhHAttribute.Value;


				}
				XAttribute arhPAttribute = project.Attribute(ArchPort_ProjectAttributeName);
				if (arhPAttribute != null)
				{
					// A non-numeric port throws and ends the load with false.
					ArchPort_Project = int.Parse(arhPAttribute.Value);


				}
				XAttribute arhDBNAttribute = project.Attribute(ArchDataBaseName_ProjectAttributeName);
				if (arhDBNAttribute != null)
				{
					ArchDataBaseName_Project = arhDBNAttribute.Value;


				}
				XAttribute arhLAttribute = project.Attribute(ArchLogin_ProjectAttributeName);
				if (arhLAttribute != null)
				{
					ArchLogin_Project = arhLAttribute.Value;

					
				}
				XAttribute arhPassAttribute = project.Attribute(ArchPass_ProjectAttributeName);
				if (arhPassAttribute != null)
				{
					ArchPass_Project = arhPassAttribute.Value;

					
				}
				XAttribute archPEAttribute = project.Attribute(ArchPeriodicEnabled_ProjectAttributeName);
				if (archPEAttribute != null)
				{
					// bool.Parse accepts "true"/"false" in any case, as SetAttributeValue writes
					// them; other text throws.
					ArchPeriodicEnabled_Project = bool.Parse(archPEAttribute.Value) ;


				}
				XAttribute archEAttribute = project.Attribute(ArchEnabled_ProjectAttributeName);
				if (archEAttribute != null)
				{
					ArchEnabled_Project = bool.Parse(archEAttribute.Value);


				}
				// List_device
				DevicesViewModel.ReadFromXElement(project);

				// Schemes
				SelectedDevice = null;
				DeviceCollection.Clear();
				// A new Id on each load: the Id attribute written by ToXElement is not read back,
				// and every device loaded below is tied to this new Id.
				this.Id = Guid.NewGuid();
				this.CreationTime = DateTime.Now;
				this.ModificationTime = DateTime.Now;
				// read from file
				IEnumerable<XElement> deviceElementCollection = project.Elements("Schemes");
				foreach (XElement deviceElement in deviceElementCollection)
				{
					DeviceViewModel newDevice = new DeviceViewModel(Id, deviceElement);
					DeviceCollection.Add(newDevice);
				}

				result = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			return result;
		}
		public XElement ToXElement()
		{
			// Writes only the Id, the two times and one element per device; the archive
			// attributes, DeviceList and PortList are added by SaveDevice.
			XElement project = new XElement(ElementName);

			project.SetAttributeValue(IdAttributeName, Id.ToString());
			// Converted to UTC and formatted with "u", so the text ends in "Z" and sorts by time.
			project.SetAttributeValue(CreationTimeAttributeName, CreationTime.ToUniversalTime().ToString(TimeFormatString));
			project.SetAttributeValue(ModificationTimeAttributeName, ModificationTime.ToUniversalTime().ToString(TimeFormatString));
			project.Add(DeviceCollection.Select(device => device.ToXElement()));
			return project;
		}
		/// <summary>
		/// Saves the project to fileName and returns true, or returns false without writing when
		/// the starting tree has no Schemes element. Exceptions from loading or saving the file are
		/// not caught here and reach the caller.
		/// </summary>
		public bool SaveDevice(string oldfile,string fileName, DeviceViewModel device, bool autoSave = false)
		{
			
			XElement project;
			// A project still under the default name or the autosave name is built from memory;
			// otherwise the existing file at fileName is loaded and updated, unless this is an
			// autosave, which always builds from memory.
			if (oldfile == ProjectViewModel.DefaultFileName || oldfile.Contains(ProjectViewModel.DefaultFileNameAutosave))
				project = ToXElement();
			else
				project = autoSave ? ToXElement() : XElement.Load(fileName);
			// Total seconds from the day, hour, minute and second parts, for example 1 d 1 h 2 min
			// 5 s gives 90125.
			long ArchPeriodicSSTotal = ProjectViewModel.ArchPeriodicDD_Project * 86400 + ProjectViewModel.ArchPeriodicHH_Project * 3600 + ProjectViewModel.ArchPeriodicMM_Project * 60 + ProjectViewModel.ArchPeriodicSS_Project;
			// The total is recomputed from the parts here rather than taken from
			// ArchPeriodicTotalSS_Project.
			project.SetAttributeValue(ArchPeriodicTotalSS_ProjectAttributeName, ArchPeriodicSSTotal);
			project.SetAttributeValue(ArchHost_ProjectAttributeName, ArchHost_Project);
			project.SetAttributeValue(ArchPort_ProjectAttributeName, ArchPort_Project);
			project.SetAttributeValue(ArchDataBaseName_ProjectAttributeName, ArchDataBaseName_Project);
			project.SetAttributeValue(ArchLogin_ProjectAttributeName, ArchLogin_Project);
			project.SetAttributeValue(ArchPass_ProjectAttributeName, ArchPass_Project);
			project.SetAttributeValue(ArchEnabled_ProjectAttributeName, ArchEnabled_Project);
			project.SetAttributeValue(ArchPeriodicEnabled_ProjectAttributeName, ArchPeriodicEnabled_Project);

			// Checked on the starting tree, whether it came from ToXElement or from the file.
			XElement deviceList = project?.Descendants("Schemes").FirstOrDefault();
			if (deviceList == null)
				return false;

			XElement listDevice = project?.Descendants("DeviceList").FirstOrDefault();
			if (listDevice == null)
				listDevice = new XElement("DeviceList");

			// The list is emptied and refilled from DevicesCollection; an item whose
			// TypeConnection is not 0, 1 or 2 is not written.
			listDevice.RemoveNodes();

			foreach (DeviceItem item in DevicesViewModel.DevicesCollection)
			{
				// Type 1 adds FacilityId, ThingId and JournalsDownloading, writes SignItem before
				// ScanDiap, and its TUCommand elements carry no FuncCommand.
				if (item.TypeConnection == 1)
				{
					XElement deviceItem = new XElement("DeviceItem",
						new XAttribute("IdDev", item.IdDev),
						new XAttribute("FacilityId", item.FacilityId),
						new XAttribute("ThingId", item.ThingId),
						new XAttribute("DevType", item.DevType),
						new XAttribute("Signature", item.Signature),
						new XAttribute("PortId", item.PortId),
						new XAttribute("ModbusAddr", item.ModbusAddr),
						new XAttribute("OscDownloading", item.OscDownloading),
						new XAttribute("JournalsDownloading", item.JournalsDownloading),
						new XAttribute("DiagId", item.DiagId),
						new XAttribute("Guid", item.Id),
						new XAttribute("IsArch", item.IsArch),
						new XAttribute("IsArchPeriodic", item.IsArchPeriodic),
						new XAttribute("Hint", item.Hint));

					if (item.privSignList.Count > 0)
					{
						foreach (var obj in item.privSignList)
						{
							XElement signElemItem = new XElement("SignItem",
								new XAttribute("Caption", obj.Caption),
								new XAttribute("Addr", "0x" + obj.Addr.ToString("X4")), 
								new XAttribute("Bit", "0x" + obj.Bit.ToString("X4")),
								new XAttribute("Ttype", obj.Ttype));
							deviceItem.Add(signElemItem);
						}
					}
					if (item.scanDiap.Count > 0)
					{
						foreach (var obj in item.scanDiap)
						{
							XElement scanDiapElemItem = new XElement("ScanDiap",
								new XAttribute("Func", "0x" + obj.Func.ToString("X4")),
								new XAttribute("StartAddr", "0x" + obj.StartAddr.ToString("X4")),
								new XAttribute("Count",  obj.Count.ToString()));
							deviceItem.Add(scanDiapElemItem);
						}
					}
					if (item.manualTU.Count > 0)
					{
						foreach (var obj in item.manualTU)
						{
							XElement tuElemItem = new XElement("TUCommand",
								new XAttribute("DataCommand", obj.DataCommand.ToString()),
								new XAttribute("AddrCommand", obj.AddrCommand.ToString()),
								new XAttribute("AddrPassw", obj.AddrPassw.ToString()),
								new XAttribute("HasPassw", obj.HasPassw.ToString()),
								new XAttribute("RequestName", obj.RequestName),
								new XAttribute("HasManualRequest0", obj.HasManualRequest0.ToString()),
								new XAttribute("ManualRequest0", obj.ManualRequest0),
								new XAttribute("HasManualRequest1", obj.HasManualRequest1.ToString()),
								new XAttribute("ManualRequest1", obj.ManualRequest1));
							deviceItem.Add(tuElemItem);
						}
					}
					listDevice.Add(deviceItem);
				}
				// Types 0 and 2 write the same attributes and children: ScanDiap, then SignItem,
				// then TUCommand including FuncCommand.
				if (item.TypeConnection == 0)
				{
					XElement deviceItem = new XElement("DeviceItem",
						new XAttribute("IdDev", item.IdDev),
						new XAttribute("DevType", item.DevType),
						new XAttribute("Signature", item.Signature),
						new XAttribute("PortId", item.PortId),
						new XAttribute("ModbusAddr", item.ModbusAddr),
						new XAttribute("OscDownloading", item.OscDownloading),
						new XAttribute("DiagId", item.DiagId),
						new XAttribute("Guid", item.Id),
						new XAttribute("IsArch", item.IsArch),
						new XAttribute("IsArchPeriodic", item.IsArchPeriodic),
						new XAttribute("Hint", item.Hint));
					if (item.scanDiap.Count > 0)
					{
						foreach (var obj in item.scanDiap)
						{
							XElement scanDiapElemItem = new XElement("ScanDiap",
								new XAttribute("Func", "0x" + obj.Func.ToString("X4")),
								new XAttribute("StartAddr", "0x" + obj.StartAddr.ToString("X4")),
								new XAttribute("Count", obj.Count.ToString()));
							deviceItem.Add(scanDiapElemItem);
						}
					}

					if (item.privSignList.Count > 0)
					{
						foreach (var obj in item.privSignList)
						{
							XElement signElemItem = new XElement("SignItem",
								new XAttribute("Caption", obj.Caption),
								new XAttribute("Addr", "0x" + obj.Addr.ToString("X4")), 
								new XAttribute("Bit", "0x" + obj.Bit.ToString("X4")),
								new XAttribute("Ttype", obj.Ttype));
							deviceItem.Add(signElemItem);
						}
					}

					if (item.manualTU.Count > 0)
					{
						foreach (var obj in item.manualTU)
						{
							XElement tuElemItem = new XElement("TUCommand",
								new XAttribute("FuncCommand", obj.FuncCommand.ToString()),
								new XAttribute("DataCommand", obj.DataCommand.ToString()),
								new XAttribute("AddrCommand", obj.AddrCommand.ToString()),
								new XAttribute("AddrPassw", obj.AddrPassw.ToString()),
								new XAttribute("HasPassw", obj.HasPassw.ToString()),
								new XAttribute("RequestName", obj.RequestName),
								new XAttribute("HasManualRequest0", obj.HasManualRequest0.ToString()),
								new XAttribute("ManualRequest0", obj.ManualRequest0),
								new XAttribute("HasManualRequest1", obj.HasManualRequest1.ToString()),
								new XAttribute("ManualRequest1", obj.ManualRequest1));
							deviceItem.Add(tuElemItem);
						}
					}
					listDevice.Add(deviceItem);
				}
				if (item.TypeConnection == 2)
				{
					XElement deviceItem = new XElement("DeviceItem",
						new XAttribute("IdDev", item.IdDev),
						new XAttribute("DevType", item.DevType),
						new XAttribute("Signature", item.Signature),
						new XAttribute("PortId", item.PortId),
						new XAttribute("ModbusAddr", item.ModbusAddr),
						new XAttribute("OscDownloading", item.OscDownloading),
						new XAttribute("DiagId", item.DiagId),
						new XAttribute("Guid", item.Id),
						new XAttribute("IsArch", item.IsArch),
						new XAttribute("IsArchPeriodic", item.IsArchPeriodic),
						new XAttribute("Hint", item.Hint));
					if (item.scanDiap.Count > 0)
					{
						foreach (var obj in item.scanDiap)
						{
							XElement scanDiapElemItem = new XElement("ScanDiap",
								new XAttribute("Func", "0x" + obj.Func.ToString("X4")),
								new XAttribute("StartAddr", "0x" + obj.StartAddr.ToString("X4")),
								new XAttribute("Count",obj.Count.ToString()));
							deviceItem.Add(scanDiapElemItem);
						}
					}

					if (item.privSignList.Count > 0)
					{
						foreach (var obj in item.privSignList)
						{
							XElement signElemItem = new XElement("SignItem",
								new XAttribute("Caption", obj.Caption),
								new XAttribute("Addr", "0x" + obj.Addr.ToString("X4")),
								new XAttribute("Bit", "0x" + obj.Bit.ToString("X4")),
								new XAttribute("Ttype", obj.Ttype));
							deviceItem.Add(signElemItem);
						}
					}

					if (item.manualTU.Count > 0)
					{
						foreach (var obj in item.manualTU)
						{
							XElement tuElemItem = new XElement("TUCommand",
								new XAttribute("FuncCommand", obj.FuncCommand.ToString()),
								new XAttribute("DataCommand", obj.DataCommand.ToString()),
								new XAttribute("AddrCommand", obj.AddrCommand.ToString()),
								new XAttribute("AddrPassw", obj.AddrPassw.ToString()),
								new XAttribute("HasPassw", obj.HasPassw.ToString()),
								new XAttribute("RequestName", obj.RequestName),
								new XAttribute("HasManualRequest0", obj.HasManualRequest0.ToString()),
								new XAttribute("ManualRequest0", obj.ManualRequest0),
								new XAttribute("HasManualRequest1", obj.HasManualRequest1.ToString()),
								new XAttribute("ManualRequest1", obj.ManualRequest1));
							deviceItem.Add(tuElemItem);
						}
					}
					listDevice.Add(deviceItem);
				}
			}

			XElement portElem = project?.Descendants("PortList").FirstOrDefault();
			if (portElem == null)
				portElem = new XElement("PortList");

			// The port list is also rebuilt from scratch; a protocol other than exactly "RTU",
			// "WEB" or "TCP" is skipped.
			portElem.RemoveNodes();
			foreach (PortItem portItem in DevicesViewModel.PortsCollection)
			{
				// RTU ports carry serial settings, WEB ports URL and credentials, TCP ports
				// address and port.
				if (portItem.Protocol == "RTU")
				{
					XElement portElemItem = new XElement("Port"
						, new XAttribute("Protocol", portItem.Protocol)
						, new XAttribute("Group", portItem.Group)
						, new XAttribute("Port", portItem.Port)
						, new XAttribute("BaudRate", portItem.BaudRate)
						, new XAttribute("Check", portItem.Check)
						, new XAttribute("StopBits", portItem.StopBits)
						, new XAttribute("ScanRate", portItem.ScanRate)
						);

					portElem.Add(portElemItem);
				}
				if (portItem.Protocol == "WEB")
				{
					XElement portElemItem = new XElement("Port"
						, new XAttribute("Protocol", portItem.Protocol)
						, new XAttribute("Group", portItem.Group)
						, new XAttribute("URL", portItem.URL)
						, new XAttribute("Login", portItem.Login)
						, new XAttribute("Password", portItem.Password)
						);

					portElem.Add(portElemItem);
				}
				if (portItem.Protocol == "TCP")
				{
					// The extra TCP address and port are written only when IsTCPExt is true.
					if (portItem.IsTCPExt == true)
					{
						var portElemItem = new XElement("Port"
							, new XAttribute("Protocol", portItem.Protocol)
							, new XAttribute("Group", portItem.Group)
							, new XAttribute("TCPPort", portItem.TCPPort)
							, new XAttribute("URL", portItem.URL)
							, new XAttribute("IsTCPExt", portItem.IsTCPExt)
							, new XAttribute("TCPPortExt", portItem.TCPPortExt)
							, new XAttribute("URLExt", portItem.URLExt)
							);

						portElem.Add(portElemItem);
					}
					else
					{
						XElement portElemItem = new XElement("Port"
							, new XAttribute("Protocol", portItem.Protocol)
							, new XAttribute("Group", portItem.Group)
							, new XAttribute("TCPPort", portItem.TCPPort)
							, new XAttribute("URL", portItem.URL)
							);

						portElem.Add(portElemItem);
					}
				}
			}

			// Removes every child node, including all Schemes elements, but keeps the attributes
			// set above; the file then holds only the two lists and the given device's scheme.
			project?.RemoveNodes();
			project.Add(listDevice);
			project.Add(portElem);
			project.Add(device.ToXElement());

			project.Save(fileName);
			// An autosave leaves the device marked as changed, so a later regular save still has
			// something to store.
			if (autoSave == false)
				device.ResetHasUnsavedChanges();
			return true;
		}
		/// <summary>
		/// Finds the Schemes element whose Id text equals the device Id in the default Guid format
		/// and lets the device read it; when none matches the device is left unchanged. Each
		/// Schemes element must carry an Id attribute, as First throws otherwise.
		/// </summary>
		public void LoadDeviceFromXElement(XElement projectRoot, DeviceViewModel device)
		{
			XElement deviceElement = projectRoot.Elements("Schemes").Select(
				xelement => new 
				{ 
					xelement, 
					guid = xelement.Attributes(IdAttributeName).First().Value 
				}).Where(c => c.guid == device.Id.ToString()).Select(c=>c.xelement).FirstOrDefault();
			if(deviceElement != null)
			{
				device.ReadFromXElement(deviceElement);
			}
		}
        /// <summary>
        /// Returns null when no device has the given Id.
        /// </summary>
        public DeviceViewModel GetDevice(Guid deviceId)
        {
            return DeviceCollection.FirstOrDefault(d => d.Id == deviceId);
        }
        #endregion
		/// <summary>
		/// On the first start the user is asked to accept the licence terms; the acceptance is kept
		/// under HKCU\Software\MT\KIWIMonitor (value EULA). Declining ends the program.
		/// </summary>
		public void CheckEULAState()
		{
			using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\MT\KIWIMonitor"))
			{
				// Any stored EULA value counts as accepted, not only 1.
				if (key.GetValue("EULA") != null)
					return;
				// Environment.Exit ends the process at once when the user declines.
				if (MessageBox.Show("Для работы с KIWI-Monitor необходимо принять условия лицензионного соглашения.\nВы принимаете условия лицензионного соглашения?",
					"Лицензионное соглашение", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					key.SetValue("EULA", 1, Microsoft.Win32.RegistryValueKind.DWord);
				else
					Environment.Exit(0);
			}
		}
        #region UnsavedChanges
        /// <summary>
        /// Project-level flag, separate from the per-device flags read by HasUnsavedChanges.
        /// </summary>
        private bool hasUnsavedChange = false;
		public bool isLoading = false;

		public bool HasUnsavedChanges
		{
			// True when any device is dirty or the project flag is set. Setting false (after a
			// load or a save) also clears the devices' and their schemes' flags.
			get { return DeviceCollection.Count(device => device.HasUnsavedChanges) != 0 || this.hasUnsavedChange; }
			set
			{
				this.hasUnsavedChange = value;
				if (!value) foreach (DeviceViewModel device in DeviceCollection) device.ResetHasUnsavedChanges();
				// The state is also pushed to the main window's currdata when it exists; setting
				// true marks no device.
				if(((MainWindow)Application.Current.MainWindow).currdata != null)
					((MainWindow)Application.Current.MainWindow).currdata.HasUnsavedData = value;
			}
		}
		#endregion
		#endregion
		#region Collection
		// Device
		public ObservableCollection<DeviceViewModel> DeviceCollection { get; }
		/// <summary>
		/// Notifies only on a real change, so repeated assignment of the same device raises
		/// nothing.
		/// </summary>
		public DeviceViewModel SelectedDevice
		{
			get { return _selectedDevice; }
			set
			{
				if (_selectedDevice != value)
				{
					_selectedDevice = value;
					NotifyPropertyChanged("SelectedDevice");
				}
			}
		}
		public string FileName
		{
			get { return _fileName; }
			set
            {
				// Set before the equality check, so FKFileName follows every assignment.
				FKFileName = value;
				if (_fileName == value)
					return;
				_fileName = value;
				NotifyPropertyChanged("FileName");
			}
		}
		/// <summary>
		/// Replacing the model notifies bindings; the lists it holds are what SaveDevice writes.
		/// </summary>
		public DevicesViewModel DevicesViewModel
		{
			get { return _devicesViewModel; }
			set
			{
				if (_devicesViewModel != value)
				{
					_devicesViewModel = value;
					NotifyPropertyChanged("DevicesViewModel");
				}
			}
		}
        #endregion
        #endregion
    }
}
