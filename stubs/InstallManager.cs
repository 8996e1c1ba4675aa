// Replacement of the maker's IXVEVO.InstallManager library, which can't be had: a small working
// install manager driven by its settings file (InstallManager.xml beside the program), only the
// members that src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallManager.CSI
{
    public class InstallManager : IInstallManager
    {
        #region Fields

        private readonly object m_lock = new object();
        private readonly string m_settingsFile;

        private string m_installFolder;
        private string m_stagingFolder;
        private string m_usbFolder;
        private bool m_isFireWallEnabled;
        private List<Installer_NetworkPrinter> m_printers = new List<Installer_NetworkPrinter>();
        private List<CustomerVisibleFeature> m_featuresSelected = new List<CustomerVisibleFeature>();

        #endregion

        public InstallManager(string settingsFile)
        {
            m_settingsFile = settingsFile;
            NavigationPages = new List<NavigationPageItem>();
            InstallFeaturesAvailable = new List<CustomerVisibleFeature>();
            ConnectionsSupported = new List<DeviceConnectionType>();
            SystemChecks = new List<SystemCheckClassificationType>
            {
                SystemCheckClassificationType.DiskSpace,
                SystemCheckClassificationType.WriteAccess
            };
        }

        public event EventHandler StatusEvent;
        public event EventHandler PrepareToInstallComplete;
        public event EventHandler InstallComplete;
        public event EventHandler UninstallComplete;
        public event EventHandler PnPConnectStart;
        public event EventHandler PnPConnectComplete;
        public event EventHandler PnPDisconnect;
        public event EventHandler NetworkDeviceDiscoveryComplete;

        public bool IsInitialized { get; private set; }
        public bool IsRebootNeeded { get; private set; }
        public bool IsReLaunch { get; private set; }
        public bool IsUninstall { get; private set; }
        public bool IsUpgrade { get; private set; }
        public ProductInfo ProductInfo { get; private set; }
        public List<NavigationPageItem> NavigationPages { get; private set; }
        public List<SystemCheckClassificationType> SystemChecks { get; private set; }
        public List<CustomerVisibleFeature> InstallFeaturesAvailable { get; private set; }
        public List<DeviceConnectionType> ConnectionsSupported { get; private set; }
        public DeviceConnectionType ConnectionSelection { get; set; }

        /// <summary>
        /// Stores a copy, since the caller goes on changing its own list.
        /// </summary>
        public List<CustomerVisibleFeature> InstallFeaturesSelected
        {
            get
            {
                lock (m_lock)
                {
                    return new List<CustomerVisibleFeature>(m_featuresSelected);
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_featuresSelected = new List<CustomerVisibleFeature>(value);
                }
            }
        }

        #region Initialize and system checks

        /// <summary>
        /// Reads the settings file; paths in it are relative to the file. A missing or unreadable
        /// file changes nothing.
        /// </summary>
        public ReturnStatusType Initialize()
        {
            try
            {
                XElement root = XElement.Load(m_settingsFile);
                string folder = Path.GetDirectoryName(Path.GetFullPath(m_settingsFile));
                string installFolder = Path.Combine(folder, (string)root.Attribute("InstallFolder"));
                string stagingFolder = Path.Combine(folder, (string)root.Attribute("StagingFolder"));
                string usbFolder = Path.Combine(folder, (string)root.Attribute("UsbFolder"));
                bool isFireWallEnabled = (bool)root.Attribute("FireWallEnabled");
                ProductInfo productInfo = new ProductInfo { Title = (string)root.Attribute("Title") };
                List<NavigationPageItem> pages = root.Elements("Page")
                    .Select(e => new NavigationPageItem { Name = e.Value }).ToList();
                List<DeviceConnectionType> connections = root.Elements("Connection")
                    .Select(e => (DeviceConnectionType)Enum.Parse(typeof(DeviceConnectionType), e.Value)).ToList();
                List<CustomerVisibleFeature> features = root.Elements("Feature")
                    .Select(e => new CustomerVisibleFeature
                    {
                        Name = (string)e.Attribute("Name"),
                        IsCritical = (bool)e.Attribute("Critical"),
                        File = Path.Combine(folder, (string)e.Attribute("File"))
                    }).ToList();
                List<Installer_NetworkPrinter> printers = root.Elements("Printer")
                    .Select(e => new Installer_NetworkPrinter
                    {
                        IPv4Address = (string)e.Attribute("IPv4Address"),
                        IPv6Address = (string)e.Attribute("IPv6Address"),
                        HostName = (string)e.Attribute("HostName"),
                        HardwareAddress = (string)e.Attribute("HardwareAddress"),
                        ModelName = (string)e.Attribute("ModelName")
                    }).ToList();
                string[] args = Environment.GetCommandLineArgs();

                m_installFolder = installFolder;
                m_stagingFolder = stagingFolder;
                m_usbFolder = usbFolder;
                m_isFireWallEnabled = isFireWallEnabled;
                m_printers = printers;
                ProductInfo = productInfo;
                NavigationPages = pages;
                ConnectionsSupported = connections;
                InstallFeaturesAvailable = features;
                IsUpgrade = Directory.Exists(installFolder) && Directory.GetFiles(installFolder).Length > 0;
                IsUninstall = args.Contains("/uninstall", StringComparer.OrdinalIgnoreCase);
                IsReLaunch = args.Contains("/relaunch", StringComparer.OrdinalIgnoreCase);
                IsInitialized = true;
                return ReturnStatusType.FinishedNoError;
            }
            catch (Exception)
            {
                return ReturnStatusType.FinishedWithError;
            }
        }

        /// <summary>
        /// DiskSpace: the install folder's drive has room for every feature file. WriteAccess: a
        /// file can be written and deleted in the install folder.
        /// </summary>
        public ReturnStatusType RunSystemChecks(bool stopOnFirstFailure)
        {
            if (!IsInitialized)
            {
                return ReturnStatusType.NotInitialized;
            }

            ReturnStatusType result = ReturnStatusType.FinishedNoError;
            foreach (SystemCheckClassificationType check in SystemChecks)
            {
                if (!RunSystemCheck(check))
                {
                    result = ReturnStatusType.FinishedWithError;
                    if (stopOnFirstFailure)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        private bool RunSystemCheck(SystemCheckClassificationType check)
        {
            try
            {
                Directory.CreateDirectory(m_installFolder);
                if (check == SystemCheckClassificationType.DiskSpace)
                {
                    long needed = InstallFeaturesAvailable.Sum(feature => new FileInfo(feature.File).Length);
                    return new DriveInfo(Path.GetPathRoot(m_installFolder)).AvailableFreeSpace >= needed;
                }

                string probe = Path.Combine(m_installFolder, Path.GetRandomFileName());
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        // Filled by the issues on installing, PnP and the network.
        public int PrepareToInstallPercentComplete { get { throw new NotImplementedException(); } }
        public int InstallPercentComplete { get { throw new NotImplementedException(); } }
        public int UninstallPercentComplete { get { throw new NotImplementedException(); } }
        public int PnPPercentComplete { get { throw new NotImplementedException(); } }
        public int NetworkDeviceDiscoveryPercentComplete { get { throw new NotImplementedException(); } }
        public long DataTransfered { get { throw new NotImplementedException(); } }
        public bool IsFireWallEnabled { get { throw new NotImplementedException(); } }
        public bool IsIPv4Available { get { throw new NotImplementedException(); } }
        public bool IsIPv6Available { get { throw new NotImplementedException(); } }
        public bool IsNetworkDeviceDiscoveryDone { get { throw new NotImplementedException(); } }
        public NetworkPrinterPort CurrentNetworkPrinterPort { get { throw new NotImplementedException(); } }
        public ReturnStatusType PrepareToInstall(bool runAsync) { throw new NotImplementedException(); }
        public ReturnStatusType Install(bool runAsync, Installer_NetworkPrinter printer) { throw new NotImplementedException(); }
        public ReturnStatusType Uninstall(bool runAsync) { throw new NotImplementedException(); }
        public ReturnStatusType ListenForPnPEvents() { throw new NotImplementedException(); }
        public ReturnStatusType StopListeningForPnPEvents() { throw new NotImplementedException(); }
        public ReturnStatusType SuppressPnPEvents() { throw new NotImplementedException(); }
        public ReturnStatusType UnSuppressPnPEvents() { throw new NotImplementedException(); }
        public ReturnStatusType StartNetworkDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType) { throw new NotImplementedException(); }
        public ReturnStatusType StopNetworkDeviceDiscovery() { throw new NotImplementedException(); }
        public List<Installer_NetworkPrinter> GetDiscoveredNetworkDevices() { throw new NotImplementedException(); }
        public ReturnStatusType BuildNetworkPrintPath(Installer_NetworkPrinter printer) { throw new NotImplementedException(); }
    }
}
