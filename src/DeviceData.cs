/*
 * Wraps a network printer record and renders it as one text line.
 */
using IXVEVO.CommonTools.CSI;

namespace UserInterface_Test_WPF
{
	public class DeviceData
	{
		#region Fields

		Installer_NetworkPrinter m_device;

		#endregion

		public DeviceData( Installer_NetworkPrinter device )
		{
			m_device = device;
		}

		public override string ToString()
		{
			return m_device.IPv4Address.PadRight(15) + "  " + 
				m_device.HostName + "     " + m_device.ModelName;
		}

		public Installer_NetworkPrinter device
		{
			get
			{
				return m_device;
			}
		}
	}
}
