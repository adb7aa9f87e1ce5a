/*
 * Switches the active Windows power plan among five plans imported from .eps files beside the
 * executable and three fixed plans, and remembers the plan the user had so it can be restored.
 * SetECOPowerScheme maps an enum member's name to a file and GUID. It then calls
 * ActiveECOPowerScheme for imported plans or ActiveWindowsDefaultPowerScheme for fixed ones, and
 * records GuidCurrentECOPowerScheme only when no exception escapes. ActiveECOPowerScheme reads the
 * active plan, copies it into GuidUserDefaultPowerscheme while bGetUserDefaultPowerSchemeFlag is
 * set, imports and activates the new plan, then deletes the imported plan it replaced. All state
 * is static and shared, and import, activate and delete calls are retried while they return
 * nonzero.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

namespace BRIMEVEL
{
    /// <summary>
    /// All members are static, so every caller shares one current plan, one captured default and
    /// one capture flag.
    /// </summary>
    public class CECO
    {
        // *** Define variable for current user default power scheme ***
        static public string LogFilePath = "";
        /// <summary>
        /// While false, WriteLogFile returns at once and LogFilePath is never read, so the path
        /// must be set before logging is turned on.
        /// </summary>
        static public bool bLogging = false;
        /// <summary>
        /// Last plan this class activated. The ECO cases compare against it to skip re-importing
        /// the plan already in use, while the three fixed plans are set again on every call.
        /// </summary>
        public static Guid GuidCurrentECOPowerScheme = new Guid();
        /// <summary>
        /// Plan to restore on ECO_DISABLE. It is filled by ActiveECOPowerScheme while the capture
        /// flag is set, and overwritten by every GetDefaultPowerScheme call.
        /// </summary>
        public static Guid GuidUserDefaultPowerscheme;
        //*** Define variable for set ECO default power scheme ***//
        public static Guid Guid_ECO_GAMMING = new Guid("{98B32AC9-6345-4AB9-A981-0F0E39C08578}");
        /// <summary>
        /// Together with Guid_ECO_GAMMING above, these four are the imported plans, and only these
        /// five GUIDs are ever deleted by ActiveECOPowerScheme.
        /// </summary>
        public static Guid GUID_ECO_MOVIE = new Guid("{0BC57CB5-5E55-4DF1-BA8D-20F90B9F213B}");
        public static Guid GUID_ECO_PRESENTATION = new Guid("{C3407F92-A518-430B-94BF-9874575E931E}");
        public static Guid GUID_ECO_OFFICE = new Guid("{DF8734A4-F9A5-49CF-A336-B8F6E6207807}");
        public static Guid GUID_ECO_TURBOBATTERY = new Guid("{DB5648DC-C820-4FD8-B413-2CCCD48C273F}");
        /// <summary>
        /// The three fixed plans are only activated, never imported from a file or deleted.
        /// </summary>
        public static Guid GUID_BALANCED = new Guid("{381B4222-F694-41F0-9685-FF5BB260DF2E}");
        public static Guid GUID_HIGH_PERFORMANCE = new Guid("{8C5E7FDA-E8BF-4A96-9A85-A6E23A8C635C}");
        public static Guid GUID_SAVING = new Guid("{A1841308-3541-4FAB-BC81-F71556F20B4A}");
        /// <summary>
        /// Plan that was active when ActiveECOPowerScheme last started; it is the candidate for
        /// deletion once the new plan is active.
        /// </summary>
        public static Guid GuidPreviousECOPowerScheme;
        /// <summary>
        /// True means the next ActiveECOPowerScheme call records the plan then active as the user
        /// default. The capture clears it, and ECO_DISABLE sets it again.
        /// </summary>
        public static bool bGetUserDefaultPowerSchemeFlag = true;
        //**************************//

        public enum EnumECOPS
        {
            /// <summary>
            /// SetECOPowerScheme switches on ToString(), so these member names must match its case
            /// labels exactly. The numeric values 0 to 8 are what GetDefaultPowerScheme returns,
            /// with 9 meaning no match.
            /// </summary>
            ECO_GAMMING = 0,
            ECO_MOVIE = 1,
            ECO_PRESENTATION = 2,
            ECO_OFFICE = 3,
            ECO_TURBOBATTERY = 4,
            /// <summary>
            /// Has no plan of its own and restores GuidUserDefaultPowerscheme instead.
            /// </summary>
            ECO_DISABLE = 5,
            BALANCED = 6,
            HIGH_PERFORMANCE = 7,
            SAVING = 8
        }
        // ******************* WinApi use for detect current Power Scheme ********************//
        [DllImport("powrprof.dll")]
        public static extern uint PowerGetActiveScheme(IntPtr UserRootPowerKey, ref IntPtr ActivePolicyGuid);
        [DllImport("powrprof.dll")]
        public static extern uint PowerImportPowerScheme(IntPtr RootPowerKey, [In][MarshalAs(UnmanagedType.LPWStr)] String ImportFileNamePath, ref IntPtr DestinationSchemeGuid);
        [DllImport("powrprof.dll")]
        public static extern uint PowerSetActiveScheme([In] IntPtr UserRootPowerKey, [In] ref Guid SchemeGuid);
        [DllImport("powrprof.dll")]
        public static extern uint PowerDeleteScheme(IntPtr RootPowerKey, [In]ref Guid SchemeGuid);
        // *******************************************************************//

        public static void SetECOPowerScheme(Enum ECOPS)
        {
            // Takes any Enum and branches on its member name, so a name with no case label only
            // writes the log header. Exceptions in the five ECO cases and ECO_DISABLE are
            // swallowed, leaving GuidCurrentECOPowerScheme unchanged. In the three fixed cases a
            // Win32Exception reaches the caller.
            string parentDir = "";
            string path = "";
            // Header only: marks the start of this selection in the log.
            WriteLogFile(true, false, "");
            //-- Get path = parent directory of BRIMEVEL.exe (a good way)
            parentDir = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath;
            // CodeBase is a file URI, so it goes through Uri.LocalPath before taking the
            // directory. For an executable in folder D the gaming file becomes
            // D\BRIMEVEL\Gaming.eps.
            parentDir = Path.GetDirectoryName(parentDir);
            //--
            //************ Call Different Functions According to Different ECOPS (Combo Box SelectedIndex Value) *************//
            switch (ECOPS.ToString())
            {
                // *** ECO Functions to select Source Path from Gaming Saver ***//
                case "ECO_GAMMING":
                    path = parentDir + @"\BRIMEVEL\Gaming.eps";
                    // Selecting the plan that is already current does nothing, so it is neither
                    // re-imported nor deleted and recreated.
                    if (GuidCurrentECOPowerScheme != Guid_ECO_GAMMING)
                    {
                        //-- Set Active Power Scheme
                        try
                        {
                            WriteLogFile(false, true, "Set Guid_ECO_GAMMING.");
                            ActiveECOPowerScheme(path, Guid_ECO_GAMMING);
                            WriteLogFile(false, true, "Set Guid_ECO_GAMMING success!!");
                            // Reached only if ActiveECOPowerScheme returned normally; after a
                            // throw the old value stays, so choosing the same plan again retries.
                            GuidCurrentECOPowerScheme = Guid_ECO_GAMMING;
                        }
                        catch { }
                    }
                    break;
                //*********************************************//

                // *** ECO Functions to select Source Path from Movie Saver***//
                case "ECO_MOVIE":
                    path = parentDir + @"\BRIMEVEL\Movie.eps";
                    // Same flow as the gaming case but with no success log line.
                    if (GuidCurrentECOPowerScheme != GUID_ECO_MOVIE)
                    {
                        //-- Set Active Power Scheme
                        try
                        {
                            WriteLogFile(false, true, "Set GUID_ECO_MOVIE.");
                            ActiveECOPowerScheme(path, GUID_ECO_MOVIE);
                            GuidCurrentECOPowerScheme = GUID_ECO_MOVIE;
                        }
                        catch { }
                    }
                    break;
                // **********************//

                // *** ECO Functions to select Source Path from Presentation Saver ***//
                case "ECO_PRESENTATION":
                    path = parentDir + @"\BRIMEVEL\Presentation.eps";
                    if (GuidCurrentECOPowerScheme != GUID_ECO_PRESENTATION)
                    {
                        //-- Set Active Power Scheme
                        try
                        {
                            WriteLogFile(false, true, "Set GUID_ECO_PRESENTATION.");
                            ActiveECOPowerScheme(path, GUID_ECO_PRESENTATION);
                            WriteLogFile(false, true, "Set GUID_ECO_PRESENTATION success!!");
                            GuidCurrentECOPowerScheme = GUID_ECO_PRESENTATION;
                        }
                        catch { }
                    }
                    break;
                // *************************//

                // *** ECO Functions to select Source Path from Office Saver ***//
                case "ECO_OFFICE":
                    path = parentDir + @"\BRIMEVEL\Office.eps";
                    if (GuidCurrentECOPowerScheme != GUID_ECO_OFFICE)
                    {
                        //-- Set Active Power Scheme
                        try
                        {
                            WriteLogFile(false, true, "Set GUID_ECO_OFFICE.");
                            ActiveECOPowerScheme(path, GUID_ECO_OFFICE);
                            WriteLogFile(false, true, "Set GUID_ECO_OFFICE success!!");
                            GuidCurrentECOPowerScheme = GUID_ECO_OFFICE;
                        }
                        catch { }
                    }
                    break;
                // *************************//

                // *** ECO Functions to select Source Path from Turbo Battery Saver ***//
                case "ECO_TURBOBATTERY":
                    path = parentDir + @"\BRIMEVEL\TurboBattery.eps";
                    if (GuidCurrentECOPowerScheme != GUID_ECO_TURBOBATTERY)
                    {
                        //-- Set Active Power Scheme
                        try
                        {
                            WriteLogFile(false, true, "Set GUID_ECO_TURBOBATTERY.");
                            ActiveECOPowerScheme(path, GUID_ECO_TURBOBATTERY);
                            WriteLogFile(false, true, "Set GUID_ECO_TURBOBATTERY success!!");
                            GuidCurrentECOPowerScheme = GUID_ECO_TURBOBATTERY;
                        }
                        catch { }
                    }
                    break;
                // *******************************//

                // ********* ECO Functions to Disable ECO Reset to Windows Default Power Scheme Mode *********//
                case "ECO_DISABLE":
                    // Compares against the captured default, so disabling while already on the
                    // default does nothing.
                    if (GuidCurrentECOPowerScheme != GuidUserDefaultPowerscheme)
                    {
                        //-- Set Active Power Scheme
                        try
                        {
                            // An empty path skips the import; the captured plan is only
                            // re-activated, and the previous ECO plan is deleted if it differs
                            // from the default.
                            ActiveECOPowerScheme("", GuidUserDefaultPowerscheme);
                            GuidCurrentECOPowerScheme = GuidUserDefaultPowerscheme;
                            // Re-arms the capture, so the next ECO activation records whatever
                            // plan is active at that moment as the new default.
                            bGetUserDefaultPowerSchemeFlag = true;
                        }
                        catch { }
                    }
                    break;
                // ******************************************************************************************//

                // ********* For Save Windows Default Power Scheme Mode *********//
                case "BALANCED":
                    //-- Set Active Power Scheme
                    WriteLogFile(false, true, "Set GUID_BALANCED.");
                    // No try block here, so a Win32Exception after all retries leaves
                    // GuidCurrentECOPowerScheme unchanged and propagates out of SetECOPowerScheme.
                    ActiveWindowsDefaultPowerScheme(GUID_BALANCED);
                    WriteLogFile(false, true, "Set GUID_BALANCED success!!");
                    GuidCurrentECOPowerScheme = GUID_BALANCED;
                    break;
                case "HIGH_PERFORMANCE":
                    //-- Set Active Power Scheme
                    WriteLogFile(false, true, "Set GUID_HIGH_PERFORMANCE.");
                    ActiveWindowsDefaultPowerScheme(GUID_HIGH_PERFORMANCE);
                    WriteLogFile(false, true, "Set GUID_HIGH_PERFORMANCE success!!");
                    GuidCurrentECOPowerScheme = GUID_HIGH_PERFORMANCE;
                    break;
                case "SAVING":
                    //-- Set Active Power Scheme
                    WriteLogFile(false, true, "Set GUID_SAVING.");
                    ActiveWindowsDefaultPowerScheme(GUID_SAVING);
                    WriteLogFile(false, true, "Set GUID_SAVING success!!");
                    GuidCurrentECOPowerScheme = GUID_SAVING;
                    break;
                //**************************************************************//
            }
        }

        // ********** A Procedure to Active ECO Power Scheme ***********//
        public static void ActiveECOPowerScheme(string strpath, Guid guidOfECO)
        {
            // The order is read active plan, capture default, import, activate, delete previous.
            // Reading first makes GuidPreviousECOPowerScheme the plan being replaced, and deleting
            // last removes a plan that is no longer active.
            IntPtr ppGuid = IntPtr.Zero;
            // Get current Power Scheme & store current Scheme
            // 探詢目前的 Power scheme 並存儲之
            uint ret_cg = PowerGetActiveScheme(IntPtr.Zero, ref (ppGuid));
            // If the read fails, GuidPreviousECOPowerScheme keeps the value from the earlier call
            // and that value drives the capture and delete steps.
            if (ret_cg == 0)
            {
                GuidPreviousECOPowerScheme = (Guid)Marshal.PtrToStructure(ppGuid, typeof(Guid));
                // The buffer PowerGetActiveScheme returned is released only after its GUID has
                // been copied out.
                Marshal.FreeHGlobal(ppGuid);
            }

            // Get user default Power Scheme & store user default Scheme
            // 探詢目前的 Power scheme 並存儲之
            if (bGetUserDefaultPowerSchemeFlag)
            {
                // On the first call the previous plan equals the default, so the delete test below
                // fails and the user's own plan survives.
                GuidUserDefaultPowerscheme = GuidPreviousECOPowerScheme;
                bGetUserDefaultPowerSchemeFlag = false;
            }

            //-- Import ECO Power Scheme & setting Active --//
            IntPtr SourceGuidptr;
            uint secoret;
            // ECO_DISABLE passes an empty path because the plan it restores already exists and
            // needs no import.
            if (strpath != "")
            {
                SourceGuidptr = Marshal.AllocHGlobal(Marshal.SizeOf(guidOfECO));
                // The unmanaged buffer is loaded with guidOfECO before the import, so the import
                // receives the target GUID instead of an empty pointer.
                Marshal.StructureToPtr(guidOfECO, SourceGuidptr, false);
                //******* Migrate Guid(Power Scheme) from ECO folder to User folder **********//
                WriteLogFile(false, true, "Import Power Scheme");
                secoret = PowerImportPowerScheme(IntPtr.Zero, strpath, ref (SourceGuidptr));
                if (secoret != 0)
                {
                    // The loop runs for li = 0 through 200, giving up to 201 retries and 202
                    // attempts in all, with no pause between them.
                    for (int li = 0; li <= 200; li++) //--Increase part of Waiting
                    {
                        secoret = PowerImportPowerScheme(IntPtr.Zero, strpath, ref (SourceGuidptr));
                        if (secoret == 0)
                            break;
                    }
                }
                // Freed after the loop whatever the import result, so the buffer is released on
                // success and failure alike.
                Marshal.FreeHGlobal(SourceGuidptr);
                WriteLogFile(false, true, "Import Power Scheme success!!");
            }
            //**** Setting PowerScheme active ***//
            WriteLogFile(false, true, "Set Power Scheme Active");
            // guidOfECO is a by-value parameter, so passing it by ref hands the native call this
            // method's local copy.
            uint ret = PowerSetActiveScheme(IntPtr.Zero, ref (guidOfECO));
            if (ret != 0)
            {
                // Same 201 retries as the import loop, after which the check below throws.
                for (int li = 0; li <= 200; li++) //--Increase part of Waiting
                {
                    ret = PowerSetActiveScheme(IntPtr.Zero, ref (guidOfECO));
                    if (ret == 0)
                        break;
                }
            }
            // Still failing after the retries: the exception keeps the caller from marking the plan
            // as current.
            if (ret != 0)
                throw new Win32Exception((int)ret);
            // Only reached after activation succeeded, so the delete below never runs while the
            // plan it removes is still active.
            WriteLogFile(false, true, "Set Power Scheme Active success!!");
            //******* Delete Previous used ECO PowerScheme ********//
            // The remembered user default is never deleted, so ECO_DISABLE can still restore it.
            if ((GuidPreviousECOPowerScheme != GuidUserDefaultPowerscheme) &&
                ((GuidPreviousECOPowerScheme == Guid_ECO_GAMMING) ||
                 (GuidPreviousECOPowerScheme == GUID_ECO_MOVIE) ||
                 (GuidPreviousECOPowerScheme == GUID_ECO_PRESENTATION) ||
                 (GuidPreviousECOPowerScheme == GUID_ECO_OFFICE) ||
                 (GuidPreviousECOPowerScheme == GUID_ECO_TURBOBATTERY)))
            {
                // Example: the default is Balanced and the user moves from Gaming to Office, so
                // the previous plan is Gaming, one of the five and not the default, and it is
                // deleted after Office becomes active.
                WriteLogFile(false, true, "Delete ECO Power Scheme");
                // GuidPreviousECOPowerScheme is a static field passed by ref, so the native call
                // sees the field itself.
                uint retdelete = PowerDeleteScheme(IntPtr.Zero, ref (GuidPreviousECOPowerScheme));
                if (retdelete != 0)
                {
                    for (int li = 0; li <= 200; li++) //--Increase part of Waiting
                    {
                        retdelete = PowerDeleteScheme(IntPtr.Zero, ref (GuidPreviousECOPowerScheme));
                        if (retdelete == 0)
                            break;
                    }
                }
                // Logged once the retry loop ends, whatever retdelete holds.
                WriteLogFile(false, true, "Delete ECO Power Scheme success!!");
            }
            //******************************//
        }
        // *********************************************//

        // ********** A Procedure to Active Windows Default Power Scheme ***********//
        public static void ActiveWindowsDefaultPowerScheme(Guid guidOfWindowsPS)
        {
            //**** Setting PowerScheme active ***//
            uint ret = PowerSetActiveScheme(IntPtr.Zero, ref (guidOfWindowsPS));
            // The loop condition holds the retry test: it stops on the first zero return or after
            // li reaches 200, for up to 202 attempts in all.
            for (int li = 0; ret != 0 && li <= 200; li++) //--Increase part of Waiting
            {
                ret = PowerSetActiveScheme(IntPtr.Zero, ref (guidOfWindowsPS));
            }
            // Throwing keeps SetECOPowerScheme from recording a fixed plan that never became
            // active.
            if (ret != 0)
                throw new Win32Exception((int)ret);
            //******************************//
        }
        // *********************************************//

        public static int GetDefaultPowerScheme()
        {
            // Reads the active plan into GuidUserDefaultPowerscheme and returns its EnumECOPS
            // index. The capture flag is left untouched, so a later ActiveECOPowerScheme may still
            // overwrite this value. If the read fails, the previously stored GUID is mapped
            // instead.
            IntPtr ppGuid = IntPtr.Zero;
            // Get current Power Scheme & store current Scheme
            uint ret_cg = PowerGetActiveScheme(IntPtr.Zero, ref (ppGuid));
            if (ret_cg == 0)
            {
                GuidUserDefaultPowerscheme= (Guid)Marshal.PtrToStructure(ppGuid, typeof(Guid));
                // The buffer from PowerGetActiveScheme is released once its GUID has been copied
                // into the static field.
                Marshal.FreeHGlobal(ppGuid);
            }

            // Checks the five imported plans and then the three fixed ones; any other GUID, such
            // as a plan created outside this class, falls through to 9.
            if (GuidUserDefaultPowerscheme == Guid_ECO_GAMMING)
            {
                WriteLogFile(false, true, "Get Default Power Scheme = ECO_GAMMING");
                return Convert.ToInt32(EnumECOPS.ECO_GAMMING);
            }
            else if (GuidUserDefaultPowerscheme == GUID_ECO_MOVIE)
            {
                WriteLogFile(false, true, "Get Default Power Scheme = GUID_ECO_MOVIE");
                return Convert.ToInt32(EnumECOPS.ECO_MOVIE);
            }
            else if (GuidUserDefaultPowerscheme == GUID_ECO_PRESENTATION)
            {
                WriteLogFile(false, true, "Get Default Power Scheme = GUID_ECO_PRESENTATION");
                return Convert.ToInt32(EnumECOPS.ECO_PRESENTATION);
            }
            else if (GuidUserDefaultPowerscheme == GUID_ECO_OFFICE)
            {
                WriteLogFile(false, true, "Get Default Power Scheme = GUID_ECO_OFFICE");
                return Convert.ToInt32(EnumECOPS.ECO_OFFICE);
            }
            else if (GuidUserDefaultPowerscheme == GUID_ECO_TURBOBATTERY)
            {
                WriteLogFile(false, true, "Get Default Power Scheme = GUID_ECO_TURBOBATTERY");
                return Convert.ToInt32(EnumECOPS.ECO_TURBOBATTERY);
            }
            else if (GuidUserDefaultPowerscheme == GUID_BALANCED)
            {
                WriteLogFile(false, true, "Get Default Power Scheme = GUID_BALANCED");
                return Convert.ToInt32(EnumECOPS.BALANCED);
            }
            else if (GuidUserDefaultPowerscheme == GUID_HIGH_PERFORMANCE)
            {
                WriteLogFile(false, true, "Get Default Power Scheme = GUID_HIGH_PERFORMANCE");
                return Convert.ToInt32(EnumECOPS.HIGH_PERFORMANCE);
            }
            else if (GuidUserDefaultPowerscheme == GUID_SAVING)
            {
                WriteLogFile(false, true, "Get Default Power Scheme = GUID_SAVING");
                return Convert.ToInt32(EnumECOPS.SAVING);
            }
            else
                return 9;
        }

        /// <summary>
        /// Opens and closes the file on every call, so each line is written as soon as it is
        /// logged. With both flags set, the header comes before the data line.
        /// </summary>
        static void WriteLogFile(bool bHeader,bool bData,string strStatus)
        {
            if (!bLogging)
                return;
            // File.AppendText creates the file if it does not exist and otherwise appends to the
            // end.
            using (StreamWriter sw = File.AppendText(LogFilePath))
            {
                // A header marks the start of each SetECOPowerScheme call, a data line one step of it.
                if (bHeader)
                    sw.WriteLine("******** " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " ********");
                if (bData)
                    sw.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + strStatus);
            }
        }
    }
}
