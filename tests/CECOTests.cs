/*
 * xUnit tests that drive CECO's static power-scheme switching and check the current GUID, the
 * captured user default, activation results and log output.
 */
using System;
using System.IO;
using BRIMEVEL;
using Xunit;

namespace Tests
{
    // CECO's state is static and the powrprof stand-in's lasts for the process, so each test
    // starts from Balanced with the capture of the user default armed.
    public class CECOTests
    {
        public CECOTests()
        {
            // Logging goes off first so the reset below writes nothing to a log path left by an
            // earlier test.
            CECO.bLogging = false;
            CECO.SetECOPowerScheme(CECO.EnumECOPS.BALANCED);
            CECO.bGetUserDefaultPowerSchemeFlag = true;
        }

        [Fact]
        public void VendorPlanReplacesThePreviousVendorPlan()
        {
            CECO.SetECOPowerScheme(CECO.EnumECOPS.ECO_MOVIE);
            CECO.SetECOPowerScheme(CECO.EnumECOPS.ECO_OFFICE);

            Assert.Equal(CECO.GUID_ECO_OFFICE, CECO.GuidCurrentECOPowerScheme);
            // The default captured before the first vendor switch stays Balanced rather than
            // becoming Movie.
            Assert.Equal(CECO.GUID_BALANCED, CECO.GuidUserDefaultPowerscheme);
            Guid movie = CECO.GUID_ECO_MOVIE;
            // A nonzero Win32 result means Movie can no longer be activated once Office replaced
            // it.
            Assert.NotEqual(0u, CECO.PowerSetActiveScheme(IntPtr.Zero, ref movie));
            Assert.Equal((int)CECO.EnumECOPS.ECO_OFFICE, CECO.GetDefaultPowerScheme());
        }

        [Fact]
        public void VendorPlanThatFailsToActivateIsNotMarkedCurrent()
        {
            // Renaming the Movie plan file next to the CECO assembly makes the first switch fail.
            string plan = Path.Combine(Path.GetDirectoryName(typeof(CECO).Assembly.Location), "BRIMEVEL", "Movie.eps");
            File.Move(plan, plan + ".missing");
            try
            {
                CECO.SetECOPowerScheme(CECO.EnumECOPS.ECO_MOVIE);
            }
            finally
            {
                // The file is restored even if the switch throws, so later tests still find it.
                File.Move(plan + ".missing", plan);
            }
            Assert.Equal(CECO.GUID_BALANCED, CECO.GuidCurrentECOPowerScheme);

            // With the file back, the same request succeeds, so the failed attempt did not block a
            // retry.
            CECO.SetECOPowerScheme(CECO.EnumECOPS.ECO_MOVIE);
            Assert.Equal((int)CECO.EnumECOPS.ECO_MOVIE, CECO.GetDefaultPowerScheme());
        }

        [Fact]
        public void DisableRestoresTheUserDefault()
        {
            CECO.SetECOPowerScheme(CECO.EnumECOPS.ECO_GAMMING);
            CECO.SetECOPowerScheme(CECO.EnumECOPS.ECO_DISABLE);

            // Disabling returns to Balanced, the default captured when the gaming plan was set,
            // and rearms the capture.
            Assert.Equal((int)CECO.EnumECOPS.BALANCED, CECO.GetDefaultPowerScheme());
            Assert.True(CECO.bGetUserDefaultPowerSchemeFlag);
        }

        [Fact]
        public void StandardPlanIsMadeActive()
        {
            CECO.SetECOPowerScheme(CECO.EnumECOPS.HIGH_PERFORMANCE);

            Assert.Equal((int)CECO.EnumECOPS.HIGH_PERFORMANCE, CECO.GetDefaultPowerScheme());
        }

        [Fact]
        public void StepsAreLoggedOnlyWhenLoggingIsOn()
        {
            // GetTempFileName creates an empty file, so every line read back comes from this call.
            CECO.LogFilePath = Path.GetTempFileName();
            CECO.bLogging = true;
            CECO.SetECOPowerScheme(CECO.EnumECOPS.SAVING);
            string[] lines = File.ReadAllLines(CECO.LogFilePath);

            Assert.Equal(3, lines.Length);
            // The first entry carries a yyyy/MM/dd HH:mm:ss timestamp.
            Assert.Matches(@"\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}", lines[0]);
            Assert.EndsWith(" Set GUID_SAVING.", lines[1]);
            Assert.EndsWith(" Set GUID_SAVING success!!", lines[2]);

            CECO.bLogging = false;
            CECO.SetECOPowerScheme(CECO.EnumECOPS.SAVING);
            // With logging off, the file is unchanged.
            Assert.Equal(lines, File.ReadAllLines(CECO.LogFilePath));
            File.Delete(CECO.LogFilePath);
        }
    }
}
