/*
 * Reads the computer manufacturer from the OEMInformation registry key under HKEY_LOCAL_MACHINE on
 * first access and caches it in a static field.
 */
using Microsoft.Win32; 
namespace WPFOSD
{ 
    // Class to get the computer manufacturer 
    public class Manufacturers
    {
        private static string _Manufacturer;
        public static string Manufacturer
        {
            get
            {
                // A missing key or value leaves the cache null, so each later read queries the
                // registry again.
                if (_Manufacturer == null)
                {
                    _Manufacturer = GetManufacturer(); 
                }
                return _Manufacturer; 
            } 
        } // Get the manufacturer from the local OEM information 
        private static string GetManufacturer()
        {
            string _Result = null;
            using (RegistryKey clsKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\OEMInformation"))
            {
                if (clsKey != null)
                {
                    // A missing value gives null, but a value that is not a string makes the cast
                    // throw.
                    _Result = (string)clsKey.GetValue("Manufacturer");
                    clsKey.Close();
                }
            }
            return _Result; 
        } 
    } 
}
