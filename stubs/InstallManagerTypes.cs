// Replacement of the maker's IXVEVO.InstallManager library, which can't be had: the interface and
// the types it uses, only the members that src/ calls.
using System;
using System.Collections.Generic;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallManager.CSI
{
    public enum SystemCheckClassificationType { DiskSpace, WriteAccess }

    public enum StatusEventType
    {
        PrepareToInstallComplete,
        InstallComplete,
        UninstallComplete,
        PnPConnectStart,
        PnPConnectComplete,
        PnPDisconnect,
        NetworkDeviceDiscoveryComplete
    }

    public class CustomerVisibleFeature
    {
        public string Name { get; set; }
        public bool IsCritical { get; set; }

        /// <summary>
        /// The feature's package file, as a full path.
        /// </summary>
        internal string File { get; set; }
    }

    public class NavigationPageItem
    {
        public string Name { get; set; }
    }

    public class ProductInfo
    {
        public string Title { get; set; }
    }

    public class NetworkPrinterPort
    {
        public string PortName { get; set; }
    }

    /// <summary>
    /// Raised after each step of an operation.
    /// </summary>
    public class StatusEventData : EventArgs
    {
        public StatusEventData(StatusEventType eventType, string message)
        {
            EventType = eventType;
            Message = message;
        }

        public StatusEventType EventType { get; private set; }
        public string Message { get; private set; }

        public string ToString(bool newLine)
        {
            return EventType + ": " + Message + (newLine ? Environment.NewLine : "");
        }
    }

    /// <summary>
    /// Raised once when an operation starts or ends; its text is always one whole line.
    /// </summary>
    public class CompletionEventData : EventArgs
    {
        public CompletionEventData(StatusEventType eventType, ReturnStatusType result)
        {
            EventType = eventType;
            Result = result;
        }

        public StatusEventType EventType { get; private set; }
        public ReturnStatusType Result { get; private set; }

        public override string ToString()
        {
            return EventType + ": " + Result + Environment.NewLine;
        }
    }

    public interface IInstallManager
    {
        event EventHandler StatusEvent;
        event EventHandler PrepareToInstallComplete;
        event EventHandler InstallComplete;
        event EventHandler UninstallComplete;
        event EventHandler PnPConnectStart;
        event EventHandler PnPConnectComplete;
        event EventHandler PnPDisconnect;
        event EventHandler NetworkDeviceDiscoveryComplete;

        bool IsInitialized { get; }
        bool IsRebootNeeded { get; }
        bool IsReLaunch { get; }
        bool IsUninstall { get; }
        bool IsUpgrade { get; }
        ProductInfo ProductInfo { get; }
        List<NavigationPageItem> NavigationPages { get; }
        List<SystemCheckClassificationType> SystemChecks { get; }
        List<CustomerVisibleFeature> InstallFeaturesAvailable { get; }
        List<CustomerVisibleFeature> InstallFeaturesSelected { get; set; }
        List<DeviceConnectionType> ConnectionsSupported { get; }
        DeviceConnectionType ConnectionSelection { get; set; }

        int PrepareToInstallPercentComplete { get; }
        int InstallPercentComplete { get; }
        int UninstallPercentComplete { get; }
        int PnPPercentComplete { get; }
        int NetworkDeviceDiscoveryPercentComplete { get; }
        long DataTransfered { get; }

        bool IsFireWallEnabled { get; }
        bool IsIPv4Available { get; }
        bool IsIPv6Available { get; }
        bool IsNetworkDeviceDiscoveryDone { get; }
        NetworkPrinterPort CurrentNetworkPrinterPort { get; }

        ReturnStatusType Initialize();
        ReturnStatusType RunSystemChecks(bool stopOnFirstFailure);
        ReturnStatusType PrepareToInstall(bool runAsync);
        ReturnStatusType Install(bool runAsync, Installer_NetworkPrinter printer);
        ReturnStatusType Uninstall(bool runAsync);

        ReturnStatusType ListenForPnPEvents();
        ReturnStatusType StopListeningForPnPEvents();
        ReturnStatusType SuppressPnPEvents();
        ReturnStatusType UnSuppressPnPEvents();

        ReturnStatusType StartNetworkDeviceDiscovery(string searchString, string inputString, DeviceDiscoveryType discoveryType);
        ReturnStatusType StopNetworkDeviceDiscovery();
        List<Installer_NetworkPrinter> GetDiscoveredNetworkDevices();
        ReturnStatusType BuildNetworkPrintPath(Installer_NetworkPrinter printer);
    }
}
