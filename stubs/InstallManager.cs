// Replacement of the maker's IXVEVO.InstallManager library, which can't be had: a small working
// install manager driven by its settings file (InstallManager.xml beside the program), only the
// members that src/ calls. Plain stand-ins: the settings' UsbFolder for the USB bus (a file
// created there is a printer plugged in, a file deleted there one pulled out) and the settings'
// printers for the network (never sent any traffic).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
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
                IsFireWallEnabled = isFireWallEnabled;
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

        #region Prepare, install and uninstall

        private int m_prepareToInstallPercentComplete;
        private int m_installPercentComplete;
        private int m_uninstallPercentComplete;
        private long m_dataTransfered;

        public int PrepareToInstallPercentComplete { get { return m_prepareToInstallPercentComplete; } }
        public int InstallPercentComplete { get { return m_installPercentComplete; } }
        public int UninstallPercentComplete { get { return m_uninstallPercentComplete; } }
        public long DataTransfered { get { return Interlocked.Read(ref m_dataTransfered); } }

        /// <summary>
        /// Copies each selected feature's package file to the staging folder.
        /// </summary>
        public ReturnStatusType PrepareToInstall(bool runAsync)
        {
            return Run(runAsync, delegate
            {
                ReturnStatusType result = TransferFiles(StatusEventType.PrepareToInstallComplete,
                    ref m_prepareToInstallPercentComplete, null, m_stagingFolder);
                return Complete(PrepareToInstallComplete, StatusEventType.PrepareToInstallComplete, result);
            });
        }

        /// <summary>
        /// Copies the staged files of the selection into the install folder; a printer that isn't
        /// null gets its print path first.
        /// </summary>
        public ReturnStatusType Install(bool runAsync, Installer_NetworkPrinter printer)
        {
            return Run(runAsync, delegate
            {
                if (printer != null)
                {
                    BuildNetworkPrintPath(printer);
                }
                ReturnStatusType result = TransferFiles(StatusEventType.InstallComplete,
                    ref m_installPercentComplete, m_stagingFolder, m_installFolder);
                return Complete(InstallComplete, StatusEventType.InstallComplete, result);
            });
        }

        /// <summary>
        /// Deletes the files in the install folder.
        /// </summary>
        public ReturnStatusType Uninstall(bool runAsync)
        {
            return Run(runAsync, delegate
            {
                ReturnStatusType result = TransferFiles(StatusEventType.UninstallComplete,
                    ref m_uninstallPercentComplete, m_installFolder, null);
                return Complete(UninstallComplete, StatusEventType.UninstallComplete, result);
            });
        }

        private static ReturnStatusType Run(bool runAsync, Func<ReturnStatusType> operation)
        {
            if (!runAsync)
            {
                return operation();
            }
            ThreadPool.QueueUserWorkItem(delegate { operation(); });
            return ReturnStatusType.InProgress;
        }

        private ReturnStatusType Complete(EventHandler handler, StatusEventType eventType, ReturnStatusType result)
        {
            Raise(handler, new CompletionEventData(eventType, result));
            return result;
        }

        private void Raise(EventHandler handler, EventArgs eventData)
        {
            if (handler != null)
            {
                handler(this, eventData);
            }
        }

        /// <summary>
        /// Copies each selected feature's file from fromFolder (from the package when null) into
        /// toFolder, or deletes every file of fromFolder when toFolder is null. A StatusEvent
        /// follows each file. Overwriting or deleting installed files needs a reboot.
        /// </summary>
        private ReturnStatusType TransferFiles(StatusEventType eventType, ref int percentComplete,
            string fromFolder, string toFolder)
        {
            if (!IsInitialized)
            {
                return ReturnStatusType.NotInitialized;
            }
            List<CustomerVisibleFeature> selection = InstallFeaturesSelected;
            if (selection.Count == 0)
            {
                return ReturnStatusType.InvalidParameter;
            }

            Interlocked.Exchange(ref m_dataTransfered, 0);
            percentComplete = 0;
            try
            {
                Directory.CreateDirectory(toFolder ?? fromFolder);
                List<string> files = toFolder == null
                    ? Directory.GetFiles(fromFolder).ToList()
                    : selection.Select(feature => fromFolder == null
                        ? feature.File
                        : Path.Combine(fromFolder, Path.GetFileName(feature.File))).ToList();

                for (int i = 0; i < files.Count; i++)
                {
                    long bytes = new FileInfo(files[i]).Length;
                    if (toFolder == null)
                    {
                        File.Delete(files[i]);
                        IsRebootNeeded = true;
                    }
                    else
                    {
                        string target = Path.Combine(toFolder, Path.GetFileName(files[i]));
                        bool overwritesInstalledFile = toFolder == m_installFolder && File.Exists(target);
                        File.Copy(files[i], target, true);
                        if (overwritesInstalledFile)
                        {
                            IsRebootNeeded = true;
                        }
                    }

                    Interlocked.Add(ref m_dataTransfered, bytes);
                    percentComplete = (i + 1) * 100 / files.Count;
                    Raise(StatusEvent, new StatusEventData(eventType, Path.GetFileName(files[i])));
                }
            }
            catch (Exception exc) when (exc is IOException || exc is UnauthorizedAccessException)
            {
                return ReturnStatusType.FinishedWithError;
            }
            return ReturnStatusType.FinishedNoError;
        }

        #endregion

        #region Plug and Play

        private FileSystemWatcher m_usbWatcher;
        private volatile bool m_isPnPSuppressed;
        private int m_pnpPercentComplete;

        public int PnPPercentComplete { get { return m_pnpPercentComplete; } }

        /// <summary>
        /// Watches the USB folder, the stand-in for the USB bus: a new file is a printer plugged
        /// in, a deleted one a printer pulled out.
        /// </summary>
        public ReturnStatusType ListenForPnPEvents()
        {
            if (!IsInitialized)
            {
                return ReturnStatusType.NotInitialized;
            }
            lock (m_lock)
            {
                if (m_usbWatcher == null)
                {
                    Directory.CreateDirectory(m_usbFolder);
                    m_usbWatcher = new FileSystemWatcher(m_usbFolder);
                    m_usbWatcher.Created += OnUsbDeviceArrival;
                    m_usbWatcher.Deleted += OnUsbDeviceRemoval;
                }
                m_usbWatcher.EnableRaisingEvents = true;
            }
            return ReturnStatusType.FinishedNoError;
        }

        public ReturnStatusType StopListeningForPnPEvents()
        {
            if (!IsInitialized)
            {
                return ReturnStatusType.NotInitialized;
            }
            lock (m_lock)
            {
                if (m_usbWatcher != null)
                {
                    m_usbWatcher.EnableRaisingEvents = false;
                }
            }
            return ReturnStatusType.FinishedNoError;
        }

        public ReturnStatusType SuppressPnPEvents()
        {
            return SetPnPSuppressed(true);
        }

        public ReturnStatusType UnSuppressPnPEvents()
        {
            return SetPnPSuppressed(false);
        }

        private ReturnStatusType SetPnPSuppressed(bool suppressed)
        {
            if (!IsInitialized)
            {
                return ReturnStatusType.NotInitialized;
            }
            m_isPnPSuppressed = suppressed;
            return ReturnStatusType.FinishedNoError;
        }

        /// <summary>
        /// A printer plugged in gets the staged files of the selection installed, as Install does.
        /// </summary>
        private void OnUsbDeviceArrival(object sender, FileSystemEventArgs e)
        {
            if (m_isPnPSuppressed)
            {
                return;
            }
            Complete(PnPConnectStart, StatusEventType.PnPConnectStart, ReturnStatusType.InProgress);
            ReturnStatusType result = TransferFiles(StatusEventType.PnPConnectComplete,
                ref m_pnpPercentComplete, m_stagingFolder, m_installFolder);
            Complete(PnPConnectComplete, StatusEventType.PnPConnectComplete, result);
        }

        private void OnUsbDeviceRemoval(object sender, FileSystemEventArgs e)
        {
            Complete(PnPDisconnect, StatusEventType.PnPDisconnect, ReturnStatusType.FinishedNoError);
        }

        #endregion

        #region Network

        private List<Installer_NetworkPrinter> m_discoveredDevices = new List<Installer_NetworkPrinter>();
        private volatile bool m_isNetworkDeviceDiscoveryStopped;
        private volatile bool m_isNetworkDeviceDiscoveryDone;
        private int m_networkDeviceDiscoveryPercentComplete;

        public bool IsFireWallEnabled { get; private set; }
        public bool IsIPv4Available { get { return Socket.OSSupportsIPv4; } }
        public bool IsIPv6Available { get { return Socket.OSSupportsIPv6; } }
        public bool IsNetworkDeviceDiscoveryDone { get { return m_isNetworkDeviceDiscoveryDone; } }
        public int NetworkDeviceDiscoveryPercentComplete { get { return m_networkDeviceDiscoveryPercentComplete; } }
        public NetworkPrinterPort CurrentNetworkPrinterPort { get; private set; }

        /// <summary>
        /// Probes the settings file's printers, the stand-in network, one by one on a background
        /// thread; keeps those whose model holds searchString and, for a type other than All,
        /// whose field of that type is inputString.
        /// </summary>
        public ReturnStatusType StartNetworkDeviceDiscovery(string searchString, string inputString,
            DeviceDiscoveryType discoveryType)
        {
            if (!IsInitialized || (discoveryType != DeviceDiscoveryType.All && string.IsNullOrEmpty(inputString)))
            {
                return Complete(NetworkDeviceDiscoveryComplete, StatusEventType.NetworkDeviceDiscoveryComplete,
                    IsInitialized ? ReturnStatusType.InvalidParameter : ReturnStatusType.NotInitialized);
            }

            lock (m_lock)
            {
                m_discoveredDevices.Clear();
            }
            m_isNetworkDeviceDiscoveryStopped = false;
            m_isNetworkDeviceDiscoveryDone = false;
            m_networkDeviceDiscoveryPercentComplete = 0;
            List<Installer_NetworkPrinter> printers = m_printers;

            ThreadPool.QueueUserWorkItem(delegate
            {
                for (int i = 0; i < printers.Count && !m_isNetworkDeviceDiscoveryStopped; i++)
                {
                    Installer_NetworkPrinter printer = printers[i];
                    Thread.Sleep(200);
                    if ((string.IsNullOrEmpty(searchString) || printer.ModelName.Contains(searchString)) &&
                        (discoveryType == DeviceDiscoveryType.All ||
                         string.Equals(AddressOf(printer, discoveryType), inputString, StringComparison.OrdinalIgnoreCase)))
                    {
                        lock (m_lock)
                        {
                            m_discoveredDevices.Add(printer);
                        }
                    }
                    m_networkDeviceDiscoveryPercentComplete = (i + 1) * 100 / printers.Count;
                    Raise(StatusEvent, new StatusEventData(StatusEventType.NetworkDeviceDiscoveryComplete, printer.HostName));
                }
                m_isNetworkDeviceDiscoveryDone = true;
                Complete(NetworkDeviceDiscoveryComplete, StatusEventType.NetworkDeviceDiscoveryComplete,
                    ReturnStatusType.FinishedNoError);
            });
            return ReturnStatusType.InProgress;
        }

        private static string AddressOf(Installer_NetworkPrinter printer, DeviceDiscoveryType discoveryType)
        {
            switch (discoveryType)
            {
                case DeviceDiscoveryType.IPv4Address:
                    return printer.IPv4Address;
                case DeviceDiscoveryType.IPv6Address:
                    return printer.IPv6Address;
                case DeviceDiscoveryType.Hostname:
                    return printer.HostName;
                default:
                    return printer.HardwareAddress;
            }
        }

        /// <summary>
        /// Ends the discovery after the current probe; the printers found stay.
        /// </summary>
        public ReturnStatusType StopNetworkDeviceDiscovery()
        {
            if (!IsInitialized)
            {
                return ReturnStatusType.NotInitialized;
            }
            m_isNetworkDeviceDiscoveryStopped = true;
            return ReturnStatusType.FinishedNoError;
        }

        public List<Installer_NetworkPrinter> GetDiscoveredNetworkDevices()
        {
            lock (m_lock)
            {
                return new List<Installer_NetworkPrinter>(m_discoveredDevices);
            }
        }

        public ReturnStatusType BuildNetworkPrintPath(Installer_NetworkPrinter printer)
        {
            if (!IsInitialized)
            {
                return ReturnStatusType.NotInitialized;
            }
            if (printer == null)
            {
                return ReturnStatusType.InvalidParameter;
            }
            CurrentNetworkPrinterPort = new NetworkPrinterPort { PortName = "IP_" + printer.IPv4Address };
            return ReturnStatusType.FinishedNoError;
        }

        #endregion
    }
}
