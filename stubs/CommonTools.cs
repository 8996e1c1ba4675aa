// Replacement of the maker's IXVEVO.CommonTools library, which can't be had: only the members
// that src/ calls.
using System;
using System.IO;

namespace IXVEVO.CommonTools.CSI
{
    public enum LogCat { UserInterface_Test_WPF }

    public enum LogVerb { Verbose }

    public enum ReturnStatusType { FinishedNoError, InProgress, NotInitialized, InvalidParameter, FinishedWithError }

    public enum DeviceConnectionType { USB, NWK }

    public enum DeviceDiscoveryType { All, IPv4Address, IPv6Address, Hostname, HardwareAddress }

    public interface ILogger
    {
        void LogVerbose(string message, LogCat category, LogVerb verbosity);
    }

    /// <summary>
    /// Appends one line a call to its log file; safe from several threads.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly object m_lock = new object();
        private readonly string m_logFile;

        public Logger(string logFile)
        {
            m_logFile = logFile;
        }

        public void LogVerbose(string message, LogCat category, LogVerb verbosity)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  " + category + "  " +
                verbosity + "  " + message + Environment.NewLine;
            lock (m_lock)
            {
                File.AppendAllText(m_logFile, line);
            }
        }
    }

    public class Installer_NetworkPrinter
    {
        public string IPv4Address { get; set; }
        public string IPv6Address { get; set; }
        public string HostName { get; set; }
        public string HardwareAddress { get; set; }
        public string ModelName { get; set; }
    }
}
