/*
 * Checks that Manufacturers.Manufacturer reflects the Manufacturer value under the machine-wide
 * OEMInformation key and is null without it.
 */
using Microsoft.Win32;
using WPFOSD;
using Xunit;

namespace Tests
{
    public class ManufacturersTests
    {
        const string OEMInformation = @"Software\Microsoft\Windows\CurrentVersion\OEMInformation";

        [Fact]
        public void ManufacturerIsReadFromOEMInformation()
        {
            // Writing under HKEY_LOCAL_MACHINE needs administrator rights; false skips the error
            // when the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree(OEMInformation, false);
            Assert.Null(Manufacturers.Manufacturer);

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(OEMInformation))
            {
                key.SetValue("Manufacturer", "Contoso");
            }
            // The new value must appear, so the property is not fixed at its first read.
            Assert.Equal("Contoso", Manufacturers.Manufacturer);
        }
    }
}
