/*
 * Reports the OEM manufacturer, turns on CECO logging to a file relative to the working directory,
 * and prints the default power scheme before and after applying each argument.
 */
using System;
using System.IO;
using WPFOSD;
using BRIMEVEL;

namespace Example
{
    // Prints the computer's manufacturer, then switches the power plans named as arguments
    class Program
    {
        static void Main(string[] args)
        {
            // A missing manufacturer is null, which concatenates as an empty string.
            Console.WriteLine("Manufacturer: " + Manufacturers.Manufacturer);
            CECO.LogFilePath = "BRIMEVEL.log";
            CECO.bLogging = true;
            Console.WriteLine("Logging to " + Path.GetFullPath(CECO.LogFilePath));
            Console.WriteLine("Default power scheme: " + CECO.GetDefaultPowerScheme());
            foreach (string name in args)
            {
                // Enum.Parse is case-sensitive here; an unknown name throws and stops the loop,
                // leaving earlier switches applied.
                CECO.SetECOPowerScheme((CECO.EnumECOPS)Enum.Parse(typeof(CECO.EnumECOPS), name));
                Console.WriteLine(name + ": " + CECO.GuidCurrentECOPowerScheme);
            }
            Console.WriteLine("Default power scheme: " + CECO.GetDefaultPowerScheme());
        }
    }
}
