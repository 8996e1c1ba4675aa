/*
 * Checks that DeviceData's text for a network printer lists the IPv4 address, host name and model
 * in fixed-width columns.
 */
using IXVEVO.CommonTools.CSI;
using UserInterface_Test_WPF;
using Xunit;

namespace selmeTec.Tests
{
    public class DeviceDataTests
    {
        [Fact]
        public void ToStringPadsTheAddressToAColumnBeforeHostAndModel()
        {
            DeviceData item = new DeviceData(new Installer_NetworkPrinter
            {
                IPv4Address = "192.0.2.10",
                HostName = "printer-office",
                ModelName = "Laser 100"
            });

            // The 10-character address gets 7 spaces to fill 17 columns, and the 14-character host
            // name gets 5 spaces to fill 19.
            Assert.Equal("192.0.2.10       printer-office     Laser 100", item.ToString());
        }
    }
}
