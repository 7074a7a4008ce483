/*
 * Wraps the Windows Biometric Framework for fingerprint sensors: it enumerates units, lists and
 * deletes enrollments for a SID, looks up local account SIDs, and reads or sets sensor PBA and SSO
 * flags through control-unit calls. NumberofSensors fills the shared static unit ids g_mUnitId and
 * g_rUnitId, and the enrollment, deletion and control methods address those ids. The control
 * methods run NumberofSensors themselves; ListEnrolledFingers, DeleteTemplate and EraseAll use
 * whatever id was last stored. Each operation opens its own system-pool session and closes it
 * before returning, and the control paths open in maintenance mode and lock the unit around
 * WinBioControlUnit. Results come back as raw HRESULTs, and one specific open or enumeration
 * failure code sets the shared gbiometrics_disabled flag.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using WINBIO;

namespace PrebootManager
{
    /// <summary>
    /// Static helpers only. All state lives in the static fields below, so every method reads and
    /// writes the same unit ids and flags.
    /// </summary>
    class UtilityWrapper
    {

        //PBA Registry
        public static bool gbiometrics_disabled = false;
        /// <summary>
        /// Written only through CommonData, by GetPBAState and SetPBAState, and only after a
        /// successful control call.
        /// </summary>
        public static bool isPbaSet;
        /// <summary>
        /// Written only by GetPBAStateRaptor, from the flag the sensor at g_rUnitId returns.
        /// </summary>
        public static bool isRaptPbaSet;
        /// <summary>
        /// Written through CommonData by GetSSOState and SetSSOState.
        /// </summary>
        public static bool isSsoSet;
        /// <summary>
        /// Set to true by NumberofSensors when enumeration reports more than one unit. This file
        /// does not set it back to false.
        /// </summary>
        public static bool isDualDevices;
		/// <summary>
		/// Device-type field of every control code built by BIO_CTL_CODE. It must stay declared
		/// above the code fields because static initializers run in textual order, and a code
		/// computed before this field is assigned would see 0 here.
		/// </summary>
		public static uint FILE_DEVICE_BIOMETRIC = 0x00000044;
        public static uint METHOD_BUFFERED = 0;
        public static uint FILE_ANY_ACCESS = 0;
        /// <summary>
        /// Used as the Wildcard value of the identity that EraseAll passes to WinBioDeleteTemplate.
        /// </summary>
        public static uint WINBIO_IDENTITY_WILDCARD = 0x25066282;
        private static uint ERROR_INSUFFICIENT_BUFFER = 0x0000007A;
        private static uint ERROR_FILE_NOT_FOUND = 0x00000002;

        /// <summary>
        /// Unit id of the sensor whose device instance id matches the fixed string tested in
        /// NumberofSensors. The Raptor PBA methods lock and control this unit. It keeps its
        /// previous value (initially 0) when enumeration fails or finds no matching unit.
        /// </summary>
        public static uint g_rUnitId;
        /// <summary>
        /// Unit id of every other enumerated sensor. With several non-matching units the one
        /// enumerated last wins. Enrollment listing, template deletion, EraseAll and CommonData all
        /// target it.
        /// </summary>
        public static uint g_mUnitId;

        //////////////touch/////////////
        public static uint SYNA_CONTROL_UNIT_SET_COMMON_DATA = BIO_CTL_CODE(2305);
        public static uint SYNA_CONTROL_UNIT_GET_COMMON_DATA = BIO_CTL_CODE(2306);

        public static uint IOCTL_GET_ENROLLED_FINGERS = BIO_CTL_CODE(2320);
        public static uint SYNA_CONTROL_UNIT_RESET_OWNERSHIP = BIO_CTL_CODE(2321); // Only for raptor, to reset ownership

        //PBA and SSO Winbio IOCTL
        public static uint VAL_ENABLE_DISABLE_PBA = BIO_CTL_CODE(2121);
        /// <summary>
        /// Sent by GetPBAStateRaptor. The sensor answers with a 4-byte flag, where 0 and 1 are the
        /// only values the code interprets.
        /// </summary>
        public static uint IOCTL_BIOMETRIC_VAL_GET_PBA_FLAG = BIO_CTL_CODE(2128);

        /// <summary>
        /// Base for the common-data property ids. It must stay above them for the same
        /// textual-order reason as FILE_DEVICE_BIOMETRIC.
        /// </summary>
        public static uint WBF_PROPERTY_ID_BASE = 0xFF;
        /// <summary>
        /// 0xFF + 2 = 0x101 (257). CommonData writes this id into the first four bytes of the send
        /// buffer.
        /// </summary>
        public static uint SYNA_COMMON_DATA_ID_PBA = WBF_PROPERTY_ID_BASE + 2;
        /// <summary>
        /// 0xFF + 1 = 0x100 (256), the SSO property id.
        /// </summary>
        public static uint SYNA_COMMON_DATA_ID_SSO = WBF_PROPERTY_ID_BASE + 1;
        /// <summary>
        /// Size of the state value in bytes. CommonData uses it both for the trailing state byte of
        /// a set request and for the one-byte receive buffer.
        /// </summary>
        public static uint SYNA_LED_PBA_COMMON_DATA_SIZE = 1;
        /// <summary>
        /// State byte values for the common-data properties. A value read back that is neither of
        /// these leaves the caller's flag unchanged.
        /// </summary>
        public static uint SYNA_COMMON_PROPERTY_STATE_OFF = 0;
        public static uint SYNA_COMMON_PROPERTY_STATE_ON = 1;

        /// <summary>
        /// Packs a control code: DeviceType from bit 16 up, Access at bits 14–15, Function at bits
        /// 2–13 and Method in the low two bits. Nothing is masked, so a Function above 0xFFF would
        /// spill into the access bits.
        /// </summary>
        public static uint CTL_CODE(
          uint DeviceType,
          uint Function,
          uint Method,
          uint Access
        )
        {
            return ((DeviceType << 16) | (Access << 14) | (Function << 2) | Method);
        }

        /// <summary>
        /// Fixes the device type, method and access so that only the function number varies between
        /// the sensor control codes.
        /// </summary>
        public static uint BIO_CTL_CODE(uint code)
        {
            return CTL_CODE(FILE_DEVICE_BIOMETRIC, code, METHOD_BUFFERED, FILE_ANY_ACCESS);
        }

        /// <summary>
        /// Builds a SID-typed WINBIO_IDENTITY from a string SID. The string is converted to a
        /// binary SID, copied into the identity's inline AccountSid buffer, and its length is
        /// recorded. If any step throws, a message box is shown and the identity is returned with
        /// only the fields set before the failure.
        /// </summary>
        public unsafe static WINBIO_IDENTITY GetCurrentUserWinbioIdentity(string SID)
        {
            WINBIO_IDENTITY Identity = new WINBIO_IDENTITY();

            try
            {
                IntPtr pSID;
                // On success pSID points to memory the system allocated, which must be released
                // with LocalFree once the copy is done.
                bool retVal = NativeAPIs.ConvertStringSidToSid(SID, out pSID);
                if (retVal == false)
                {
                    // Turns the last Win32 error into an exception so that conversion failure
                    // lands in the catch below, skipping the copy.
                    System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(System.Runtime.InteropServices.Marshal.GetHRForLastWin32Error());
                }
                NativeAPIs.CopySid(68, new IntPtr(Identity.AccountSid.Data), pSID);
                // The length is read before LocalFree, because pSID is no longer valid after it is
                // freed.
                Identity.AccountSid.Size = NativeAPIs.GetLengthSid(pSID);
                NativeAPIs.LocalFree(pSID);
                Identity.Type = WINBIO_IDENTITY_TYPE.WINBIO_ID_TYPE_SID;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return Identity;
        }

        /// <summary>
        /// Returns a fixed 10-slot array of finger positions enrolled on g_mUnitId for the given
        /// SID, and sets icnt to the subfactor count the framework reports. Slots past icnt keep
        /// the enum's default value. If the session cannot be opened or enumeration fails, the
        /// array stays all defaults and icnt keeps whatever the call left in it. Any exception is
        /// swallowed and the array is returned as filled so far.
        /// </summary>
        public static FingerPos[] ListEnrolledFingers(ref int icnt, string SID)
        {
            uint hr = 0;
            IntPtr pSession = IntPtr.Zero;
            IntPtr pSubfactors = IntPtr.Zero;
            FingerPos[] fingerpos = new FingerPos[10];

            // The identity is built before the session opens, and its _identity field is what gets
            // passed by reference to the enumeration call.
            Identity Identity = Identity.GetCurrentUserIdentity(SID);

            try
            {
                hr = WinBioAPIS.WinBioOpenSession(
                   WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FINGERPRINT, // Service provider
                    WINBIO_POOL_TYPE.WINBIO_POOL_SYSTEM,		  // System Pool
                   WINBIO_SESSION_FLAGS.WINBIO_FLAG_DEFAULT,	  // Synchronous
                    IntPtr.Zero,					  // Array of sensors
                    0,							      // Count of sensors
					IntPtr.Zero,								  // Database ID
                    ref pSession);					  // [out] Session handle
                // On an open failure nothing is enumerated, and the close below is skipped because
                // pSession is still zero.
                if (hr != 0)
                {
                    if (hr == 0x80098032)
                    {
                    }
                }
                else
                {
                    hr = WinBioAPIS.WinBioEnumEnrollments(
                    pSession,							      // Handle to open biometric session
                    g_mUnitId,									  // Biometric unit ID
                    ref Identity._identity,						  // Identity of template owner
                    ref pSubfactors,						  // Array of subfactors
                    ref icnt);									  // Number of subfactors in array


                    // Two HRESULTs are accepted here, but only a zero result with a non-null array
                    // and a positive count fills the slots. The other accepted code leaves the
                    // array empty.
                    if ((hr == 0x80098003) || (hr == 0))
                    {
                        if ((hr == 0) && (pSubfactors != IntPtr.Zero) && (icnt > 0))
                        {
                            for (int fingernum = 0; fingernum < icnt; fingernum++)
                            {
                                // Each subfactor is one byte, so entry n is read at pSubfactors +
                                // n. For example, fingernum 2 reads the third byte.
                                WINBIO_BIOMETRIC_SUBTYPE Subfactor = (WINBIO_BIOMETRIC_SUBTYPE)System.Runtime.InteropServices.Marshal.ReadByte(new IntPtr(pSubfactors.ToInt64() + (fingernum * System.Runtime.InteropServices.Marshal.SizeOf(typeof(Byte)))));

                                fingerpos[fingernum] = DetermineFingerposfromSubfactor(Subfactor);
                            }

                            // The subfactor array was allocated by the framework, so it is
                            // released with WinBioFree rather than a managed free, and only after
                            // every entry has been read.
                            WinBioAPIS.WinBioFree(pSubfactors);
                            pSubfactors = IntPtr.Zero;

                        }
                    }
                }

                // Runs after both the success and failure branches whenever a session was opened.
                // The close result only overwrites hr and does not change the returned array.
                if (pSession != IntPtr.Zero)
                {
                    hr = WinBioAPIS.WinBioCloseSession(pSession);
                    pSession = IntPtr.Zero;
                }
            }
            catch
            {
                
            }
            return fingerpos;
        }

        /// <summary>
        /// Lists the enrollments on g_mUnitId of every user profile on this machine: one entry per
        /// enrolled finger, with UserName holding the owner's SID string.
        /// </summary>
        public static List<EnrolledUsers> GetEnrolledUsers()
        {
            List<EnrolledUsers> users = new List<EnrolledUsers>();

            // The profile list is read through the 64-bit view, so a 32-bit process sees it too.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey profileList = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList"))
            {
                // Each subkey name under ProfileList is passed on as a SID string.
                foreach (string sid in profileList.GetSubKeyNames())
                {
                    int count = 0;
                    // The returned positions are discarded; only the count that icnt receives is
                    // used.
                    ListEnrolledFingers(ref count, sid);
                    for (int finger = 0; finger < count; finger++)
                    {
                        // One entry is added per enrolled finger, so a user with three fingers
                        // appears three times.
                        users.Add(new EnrolledUsers() { UserName = sid });
                    }
                }
            }
            return users;
        }

        /// <summary>
        /// Maps a caller's finger number to a WinBio subfactor. 1–5 run from the left little finger
        /// to the left thumb, and 6–10 from the right thumb to the right little finger. 255 selects
        /// any subfactor, 245 selects the first unspecified position, and every other number yields
        /// NO_INFORMATION. DeleteTemplate uses this mapping.
        /// </summary>
        public static WINBIO_BIOMETRIC_SUBTYPE DetermineSubfactor(int fingernum)
        {
            switch (fingernum)
            {
                case 1:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_LITTLE_FINGER;
                case 2:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_RING_FINGER;
                case 3:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_MIDDLE_FINGER;
                case 4:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_INDEX_FINGER;
                case 5:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_THUMB;
                case 6:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_THUMB;
                case 7:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_INDEX_FINGER;
                case 8:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_MIDDLE_FINGER;
                case 9:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_RING_FINGER;
                case 10:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_LITTLE_FINGER;
                case 255:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_SUBTYPE_ANY;
                case 245:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_FINGER_UNSPECIFIED_POS_01;
                default:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_SUBTYPE_NO_INFORMATION;
            }
        }

        /// <summary>
        /// Converts one of the ten ANSI finger positions into the matching FingerPos member. Every
        /// other subtype, including ANY and the unspecified positions, yields FINGER_UNKOWN. Every
        /// switch branch assigns rtnval, so the NO_FINGER starting value is never what is returned.
        /// </summary>
        public static FingerPos DetermineFingerposfromSubfactor(WINBIO_BIOMETRIC_SUBTYPE value)
        {
            FingerPos rtnval = FingerPos.NO_FINGER;

            switch (value)
            {
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_THUMB:
                    rtnval = FingerPos.RH_THUMB;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_INDEX_FINGER:
                    rtnval = FingerPos.RH_INDEX;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_MIDDLE_FINGER:
                    rtnval = FingerPos.RH_MIDDLE;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_RING_FINGER:
                    rtnval = FingerPos.RH_RING;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_LITTLE_FINGER:
                    rtnval = FingerPos.RH_LITTLE;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_THUMB:
                    rtnval = FingerPos.LH_THUMB;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_INDEX_FINGER:
                    rtnval = FingerPos.LH_INDEX;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_MIDDLE_FINGER:
                    rtnval = FingerPos.LH_MIDDLE;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_RING_FINGER:
                    rtnval = FingerPos.LH_RING;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_LITTLE_FINGER:
                    rtnval = FingerPos.LH_LITTLE;
                    break;
                default:
                    rtnval = FingerPos.FINGER_UNKOWN;
                    break;
            }
            return rtnval;
        }

        /// <summary>
        /// Enumerates fingerprint units, records their ids in g_rUnitId and g_mUnitId, sets
        /// isDualDevices when there is more than one, and returns the unit count. The control
        /// methods rely on it to refresh the unit ids before they lock a unit.
        /// </summary>
        public static int NumberofSensors()
        {
            IntPtr pUnitSchema = IntPtr.Zero;
            int Count = 0;
            uint hr = 0;
            gbiometrics_disabled = false;
            IntPtr temppUnitSchema = IntPtr.Zero;

            try
            {
                hr = WinBioAPIS.WinBioEnumBiometricUnits(
                  WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FINGERPRINT, // Biometric factor
                  ref pUnitSchema,						     // Array of unit schema
                  ref Count);							     // Count of unit schema in array

                // On a failed enumeration it returns the count as the call left it, without
                // touching the unit ids.
                if (hr != 0)
                {
                    if (hr == 0x80098032)
                    {
                        gbiometrics_disabled = true;
                    }
                    return Count;
                }

                if ((pUnitSchema != IntPtr.Zero) && (Count > 0))
                {
                    BioSensorInfo[] sensors = new BioSensorInfo[Count];

                    for (int i = 0; i < Count; i++)
                    {
                        // The schema array is walked with pointer arithmetic. The 32-bit branch
                        // uses ToInt32 so the address fits the native pointer size. Element i
                        // starts at base + i * SizeOf(WINBIO_UNIT_SCHEMA).
                        if (System.IntPtr.Size == 4)
                        {
                            temppUnitSchema = new IntPtr(pUnitSchema.ToInt32() + i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(WINBIO_UNIT_SCHEMA)));
                        }
                        else
                        {
                            temppUnitSchema = new IntPtr(pUnitSchema.ToInt64() + i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(WINBIO_UNIT_SCHEMA)));
                        }

                        // Copies the native record into a managed WINBIO_UNIT_SCHEMA. The
                        // assignment below then converts it to BioSensorInfo through the implicit
                        // operator.
                        WINBIO_UNIT_SCHEMA Sensor = (WINBIO_UNIT_SCHEMA)System.Runtime.InteropServices.Marshal.PtrToStructure(temppUnitSchema, typeof(WINBIO_UNIT_SCHEMA));


                        sensors[i] = Sensor;
                        // This check sits inside the loop, so with several units the flag is set
                        // and the message logged once per unit.
                        if (Count > 1)
                        {
                            PreBoootManager.OutputDebugString("Multiple sensors connected.");
                            UtilityWrapper.isDualDevices = true;
                        }
                        // The device instance id is split on backslashes, and its second segment
                        // is compared with a fixed string. An id with no backslash makes index 1
                        // throw; the catch below turns that into a message box, and the method
                        // returns Count.
                        if (sensors[i]._DeviceInstanceId.Split(new char[] { '\\' })[1] == "VID_138A&PID_0015")
                        {
                            g_rUnitId = sensors[i]._UnitId;
                        }
                        else
                        {
                            g_mUnitId = sensors[i]._UnitId;
                        }
                        PreBoootManager.OutputDebugString("devicePID: " + sensors[i]._DeviceInstanceId);
                    }

                    // Freed only after every element has been copied out, because the records are
                    // read directly from this framework-owned block.
                    WinBioAPIS.WinBioFree(pUnitSchema);
                    pUnitSchema = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, PreBoootManager.title);
            }
            return Count;
        }

        /// <summary>
        /// Deletes one finger's template for the given SID on g_mUnitId. It returns the delete
        /// HRESULT, or the open HRESULT if the session could not be opened, or 0 if an exception
        /// was thrown, so 0 alone does not prove a deletion happened.
        /// </summary>
        public static uint DeleteTemplate(int fingernum, string SID)
        {
            uint hr = 0;
            uint return_value = 0;
            IntPtr pSession = IntPtr.Zero;
            // Cleared first so that the flag reflects only this call's open result.
            gbiometrics_disabled = false;

            try
            {
                hr = WinBioAPIS.WinBioOpenSession(
                   WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FINGERPRINT, // Service provider
                    WINBIO_POOL_TYPE.WINBIO_POOL_SYSTEM,		  // System Pool
                   WINBIO_SESSION_FLAGS.WINBIO_FLAG_DEFAULT,	  // Synchronous
                    IntPtr.Zero,									  // Array of sensors
                    0,											  // Count of sensors
					IntPtr.Zero,                                  // Database ID
                    ref pSession);									  // [out] Session handle
                if (hr != 0)
                {
                    if (hr == 0x80098032)
                    {
                        gbiometrics_disabled = true;
                    }
                    return_value = hr;
                }
                else
                {
                    // The identity is built only after the session opens, so an open failure never
                    // touches the SID.
                    Identity Identity = Identity.GetCurrentUserIdentity(SID);

                    hr = WinBioAPIS.WinBioDeleteTemplate(
                        pSession,									// Handle to an open biometric session
                        g_mUnitId,									  // Biometric unit ID
                        ref Identity._identity,						  // Identity of template owner
                        DetermineSubfactor(fingernum));			      // Biometric subfactor

                    return_value = hr;
                }

                // The close result goes into hr only; return_value keeps the delete or open
                // HRESULT.
                if (pSession != IntPtr.Zero)
                {
                    hr = WinBioAPIS.WinBioCloseSession(pSession);
                    pSession = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("DeleteTemplate: " + ex.Message, PreBoootManager.title);
            }

            return return_value;
        }

        /// <summary>
        /// Maps a subfactor to a number. The right thumb through right little finger give 1–5, the
        /// left little finger through left thumb give 6–10, and the unspecified positions 01–10
        /// give 245–254. NO_INFORMATION and anything else give 0. This numbering is not the inverse
        /// of DetermineSubfactor: for example, DetermineSubfactor(1) is the left little finger, but
        /// this method returns 6 for that finger.
        /// </summary>
        public static int FingerposfromSubfactor(WINBIO_BIOMETRIC_SUBTYPE value)
        {
            int rtnval = 0;

            switch (value)
            {
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_SUBTYPE_NO_INFORMATION:
                    rtnval = 0;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_THUMB:
                    rtnval = 1;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_INDEX_FINGER:
                    rtnval = 2;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_MIDDLE_FINGER:
                    rtnval = 3;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_RING_FINGER:
                    rtnval = 4;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_LITTLE_FINGER:
                    rtnval = 5;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_THUMB:
                    rtnval = 10;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_INDEX_FINGER:
                    rtnval = 9;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_MIDDLE_FINGER:
                    rtnval = 8;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_RING_FINGER:
                    rtnval = 7;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_LITTLE_FINGER:
                    rtnval = 6;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_FINGER_UNSPECIFIED_POS_01:
                    rtnval = 245;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_FINGER_UNSPECIFIED_POS_02:
                    rtnval = 246;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_FINGER_UNSPECIFIED_POS_03:
                    rtnval = 247;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_FINGER_UNSPECIFIED_POS_04:
                    rtnval = 248;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_FINGER_UNSPECIFIED_POS_05:
                    rtnval = 249;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_FINGER_UNSPECIFIED_POS_06:
                    rtnval = 250;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_FINGER_UNSPECIFIED_POS_07:
                    rtnval = 251;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_FINGER_UNSPECIFIED_POS_08:
                    rtnval = 252;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_FINGER_UNSPECIFIED_POS_09:
                    rtnval = 253;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_FINGER_UNSPECIFIED_POS_10:
                    rtnval = 254;
                    break;
                default:
                    rtnval = 0;
                    break;
            }
            return rtnval;
        }

        /// <summary>
        /// Deletes every template on g_mUnitId by combining a wildcard identity with the "any"
        /// subfactor. Like DeleteTemplate, it returns the open HRESULT when the session fails to
        /// open.
        /// </summary>
        public static uint EraseAll()
        {
            uint hr = 0;
            uint return_val = 0;
            IntPtr pSession = IntPtr.Zero;
            // Cleared first so that the flag reflects only this call's open result.
            gbiometrics_disabled = false;

            try
            {
                hr = WinBioAPIS.WinBioOpenSession(
                   WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FINGERPRINT, // Service provider
                    WINBIO_POOL_TYPE.WINBIO_POOL_SYSTEM,		  // System Pool
                   WINBIO_SESSION_FLAGS.WINBIO_FLAG_DEFAULT,	  // Synchronous
                    IntPtr.Zero,									  // Array of sensors
                    0,											  // Count of sensors
					IntPtr.Zero,                                  // Database ID
                    ref pSession);									  // [out] Session handle
                if (hr != 0)
                {
                    if (hr == 0x80098032)
                    {
                        gbiometrics_disabled = true;
                    }
                    return_val = hr;
                }
                else
                {
                    // The identity here is a raw WINBIO_IDENTITY rather than one built from a SID,
                    // so no user's SID is involved.
                    WINBIO_IDENTITY Identity = new WINBIO_IDENTITY();

                    Identity.Type = WINBIO_IDENTITY_TYPE.WINBIO_ID_TYPE_WILDCARD;
                    Identity.Wildcard = WINBIO_IDENTITY_WILDCARD;
                    WINBIO_BIOMETRIC_SUBTYPE SubFactor = WINBIO_BIOMETRIC_SUBTYPE.WINBIO_SUBTYPE_ANY;

                    hr = WinBioAPIS.WinBioDeleteTemplate(
                        pSession,									// Handle to an open biometric session
                        g_mUnitId,									  // Biometric unit ID
                            ref Identity,						  // Identity of template owner
                        SubFactor);			      // Biometric subfactor
                    return_val = hr;
                }

                // As in DeleteTemplate, closing does not change return_val.
                if (pSession != IntPtr.Zero)
                {
                    hr = WinBioAPIS.WinBioCloseSession(pSession);
                    pSession = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, PreBoootManager.title);
            }

            return return_val;
        }

        /// <summary>
        /// Looks up a SID through the WMI class Win32_UserAccount, matching the account name and
        /// using the local machine name as the domain, so only accounts of this machine are
        /// matched. It returns an empty string when nothing matches, and the last result when
        /// several do.
        /// </summary>
        public static string GetSID(string username)
        {
            String StringSID = string.Empty;
            String domain = Environment.MachineName;

            ManagementObjectSearcher objSearcher =
                new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_UserAccount WHERE Name= '" + EscapeWqlString(username) + "' AND Domain='" + EscapeWqlString(domain) + "'"));

            ManagementObjectCollection objMgmntCollection =
                objSearcher.Get();

            // Each returned object is disposed as soon as its SID has been read. The collection
            // and searcher are disposed after the loop.
            foreach (ManagementObject obj in objMgmntCollection)
            {
                StringSID = obj["SID"].ToString();
                obj.Dispose();
            }
            objMgmntCollection.Dispose();
            objSearcher.Dispose();

            return StringSID;
        }

        /// <summary>
        /// Escapes a value for a single-quoted WQL literal. Backslashes are doubled first so that
        /// the backslash added before a quote is not doubled again. For example, O'Neil\x becomes
        /// O\'Neil\\x. A null value is returned unchanged, and C# concatenation then inserts it as
        /// an empty string, giving ''.
        /// </summary>
        private static string EscapeWqlString(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Writes a PBA state to the sensor at g_rUnitId. It opens a maintenance session, refreshes
        /// the unit ids, locks the unit, sends the 4-byte state with VAL_ENABLE_DISABLE_PBA, and
        /// then unlocks and closes. Because the unlock and close results overwrite hr, a failed
        /// control call shows up only as a debug string and message box, not in the return value.
        /// </summary>
        public static uint SetPBAStateRaptor(uint pbaState)
        {
            uint hr = 0;
            IntPtr pSession = IntPtr.Zero;
            int pcbBytes = 0;
            uint pOperationStatus = 0;

            hr = WinBioAPIS.WinBioOpenSession(
                    WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FINGERPRINT, // Service provider
                    WINBIO_POOL_TYPE.WINBIO_POOL_SYSTEM,		  // System Pool
                    WINBIO_SESSION_FLAGS.WINBIO_FLAG_MAINTENANCE,
                    IntPtr.Zero,
                    0,
                    IntPtr.Zero,
                    ref pSession); // give a valid session when open a session
            // On an open failure pSession stays zero, so the close below is skipped and the open
            // HRESULT is returned.
            if (hr != 0)
            {
                if (hr == 0x80098032)
                {
                    UtilityWrapper.gbiometrics_disabled = true;
                }
            }
            else
            {
                // Enumeration runs here, after the session is open, so g_rUnitId is current before
                // it is locked.
                UtilityWrapper.NumberofSensors();
                hr = WinBioAPIS.WinBioLockUnit(pSession, g_rUnitId);
                if (hr == 0)
                {
                    uint pPayloadRecv = 0;
                    unsafe
                    {
                        // pbaState and pPayloadRecv are locals on the stack, so their addresses
                        // can be taken without fixed. The pointers are valid only while this call
                        // runs.
                        uint* pPayloadSend = &pbaState;
                        uint* pPayloadRecvTemp = &pPayloadRecv;

                        hr = WinBioAPIS.WinBioControlUnit(
                            pSession,
                            g_rUnitId,
                            WINBIO_COMPONENT.WINBIO_COMPONENT_SENSOR,
                            UtilityWrapper.VAL_ENABLE_DISABLE_PBA,
                            (IntPtr)pPayloadSend,
                            Marshal.SizeOf<uint>(pbaState),
                            (IntPtr)(pPayloadRecvTemp),
                            Marshal.SizeOf<uint>(pPayloadRecv),
                            ref pcbBytes,
                            ref pOperationStatus);
                        if (hr != 0)
                        {
                            PreBoootManager.OutputDebugString("Failed to set PBA configuration, error: " + hr);
                            System.Windows.MessageBox.Show("Failed to set PBA configuration", PreBoootManager.title);
                        }
                        else
                        {
                            PreBoootManager.OutputDebugString("PBA configuration set successfully");
                        }
                    }

                    // Runs whether or not the control call succeeded, so the lock taken above is
                    // always released on this path.
                    hr = WinBioAPIS.WinBioUnlockUnit(pSession, g_rUnitId);

                }
                else
                {
                    PreBoootManager.OutputDebugString("Failed to acquire lock on raptor sensor");
                    // An enrollment in progress is returned directly after closing, so the caller
                    // sees that code instead of the close result. Any other lock failure falls
                    // through to the common close.
                    if (hr == PreBoootManager.WINBIO_E_ENROLLMENT_IN_PROGRESS)
                    {
                        WinBioAPIS.WinBioCloseSession(pSession);
                        pSession = IntPtr.Zero;
                        return hr;
                    }
                }
            }

            if (pSession != IntPtr.Zero)
            {
                hr = WinBioAPIS.WinBioCloseSession(pSession);
                pSession = IntPtr.Zero;
            }
            return hr;


        }

        /// <summary>
        /// Reads the PBA flag of the sensor at g_rUnitId into isRaptPbaSet, following the same
        /// session, lock and unlock order as SetPBAStateRaptor. Here the unit ids are refreshed
        /// before the session is opened. The return value is the last HRESULT seen, which is
        /// usually the close result.
        /// </summary>
        public unsafe static uint GetPBAStateRaptor()
        {

            uint hr = 0;
            IntPtr pSession = IntPtr.Zero;


            UtilityWrapper.NumberofSensors();

            hr = WinBioAPIS.WinBioOpenSession(
                WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FINGERPRINT, 
                WINBIO_POOL_TYPE.WINBIO_POOL_SYSTEM,		 
                WINBIO_SESSION_FLAGS.WINBIO_FLAG_MAINTENANCE,
                IntPtr.Zero,
                0,
                IntPtr.Zero,
                ref pSession); // give a valid session when open a session
            if (hr != 0)
            {
                if (hr == 0x80098032)
                {
                    UtilityWrapper.gbiometrics_disabled = true;
                }
            }
            else
            {
                PreBoootManager.OutputDebugString("GetPBAStateRaptor, unitId: " + g_rUnitId);

                hr = WinBioAPIS.WinBioLockUnit(pSession, g_rUnitId);
                PreBoootManager.OutputDebugString("Get PBA state Raptor winbiolock unit returns: " + hr);

                if (hr == 0)
                {
                    int pcbBytes = 0;
                    uint pOperationStatus = 0;
                    uint pPayloadRecv = 0;
                    // The send buffer is a single zero uint; only the receive buffer carries data
                    // back.
                    uint pPayloadSend = 0;

                    uint* pPayloadSendTemp = &pPayloadSend;
                    uint* pPayloadRecvTemp = &pPayloadRecv;
                    uint pFinalPayload = 0;

                    hr = WinBioAPIS.WinBioControlUnit(
                        pSession,
                        UtilityWrapper.g_rUnitId,
                        WINBIO_COMPONENT.WINBIO_COMPONENT_SENSOR,
                        UtilityWrapper.IOCTL_BIOMETRIC_VAL_GET_PBA_FLAG,
                        (IntPtr)pPayloadSendTemp,
                        Marshal.SizeOf<uint>(pPayloadSend),
                        (IntPtr)(pPayloadRecvTemp),
                        Marshal.SizeOf<uint>(pPayloadRecv),
                        ref pcbBytes,
                        ref pOperationStatus);
                    if (hr != 0)
                    {
                        PreBoootManager.OutputDebugString("Failed to get PBA State, error: " + hr);
                    }
                    else
                    {
                        PreBoootManager.OutputDebugString("Successfully get PBA state");
                    }

                    // The flag is read from the receive buffer. The read happens even when the
                    // control call failed, in which case the value is still the initial 0 and
                    // isRaptPbaSet is set to false.
                    pFinalPayload = *pPayloadRecvTemp;//the result should be in here                
                    PreBoootManager.OutputDebugString("Get pba state, commonData: " + pFinalPayload);
                    // Only 0 and 1 change isRaptPbaSet. Any other value is logged and leaves the
                    // flag as it was.
                    if (pFinalPayload == 0)
                    {
                        UtilityWrapper.isRaptPbaSet = false;
                        PreBoootManager.OutputDebugString("get pba state is disabled");
                    }
                    else if (pFinalPayload == 1)
                    {
                        UtilityWrapper.isRaptPbaSet = true;
                        PreBoootManager.OutputDebugString("get pba state is enabled");
                    }
                    else
                    {
                        PreBoootManager.OutputDebugString("Failed to get proper pba state");
                    }

                    // Unlocks after every control attempt, whatever its result, before the common
                    // close.
                    hr = WinBioAPIS.WinBioUnlockUnit(pSession, g_rUnitId);
                }
                else
                {
                    PreBoootManager.OutputDebugString("Failed to lock fingerprint sensor");
                    // Same early return as in SetPBAStateRaptor, so this code reaches the caller
                    // in place of the close result.
                    if (hr == PreBoootManager.WINBIO_E_ENROLLMENT_IN_PROGRESS)
                    {
                        WinBioAPIS.WinBioCloseSession(pSession);
                        pSession = IntPtr.Zero;
                        return hr;
                    }
                }
            }

            if (pSession != IntPtr.Zero)
            {
                hr = WinBioAPIS.WinBioCloseSession(pSession);
                pSession = IntPtr.Zero;
            }
            return hr;


        }

        /// <summary>
        /// Reads the PBA flag of the touch sensor at g_mUnitId into isPbaSet. It returns the last
        /// HRESULT seen.
        /// </summary>
        public static uint GetPBAState()
        {
            // Passing null selects the read path in CommonData.
            return CommonData(SYNA_COMMON_DATA_ID_PBA, null, ref isPbaSet);
        }

        /// <summary>
        /// Reads the SSO flag of the touch sensor at g_mUnitId into isSsoSet. It returns the last
        /// HRESULT seen.
        /// </summary>
        public static uint GetSSOState()
        {
            return CommonData(SYNA_COMMON_DATA_ID_SSO, null, ref isSsoSet);
        }

        /// <summary>
        /// Sets the SSO flag of the touch sensor at g_mUnitId to SYNA_COMMON_PROPERTY_STATE_ON or
        /// _OFF; isSsoSet records it when the sensor took it.
        /// </summary>
        public static uint SetSSOState(uint state)
        {
            return CommonData(SYNA_COMMON_DATA_ID_SSO, state, ref isSsoSet);
        }

        /// <summary>
        /// Sets the PBA flag of the touch sensor at g_mUnitId to SYNA_COMMON_PROPERTY_STATE_ON or
        /// _OFF; isPbaSet records it when the sensor took it.
        /// </summary>
        public static uint SetPBAState(uint pbaState)
        {
            // Example: SetPBAState(SYNA_COMMON_PROPERTY_STATE_ON) sends property 0x101 with state
            // byte 1, and isPbaSet becomes true once the control call returns 0.
            return CommonData(SYNA_COMMON_DATA_ID_PBA, pbaState, ref isPbaSet);
        }

        /// <summary>
        /// Reads (state null) or sets one common-data property of the touch sensor at g_mUnitId,
        /// in the same sequence as GetPBAStateRaptor. The send buffer holds the property id as a
        /// uint, followed by the state byte when setting; the receive buffer holds the state read.
        /// After a successful control call isSet records the state set, or the state read when it
        /// is ON or OFF. It returns the last HRESULT seen.
        /// </summary>
        private unsafe static uint CommonData(uint propertyId, uint? state, ref bool isSet)
        {
            uint hr = 0;
            IntPtr pSession = IntPtr.Zero;

            // Enumeration runs before the session opens so that g_mUnitId is current when it is
            // used for the lock.
            UtilityWrapper.NumberofSensors();

            hr = WinBioAPIS.WinBioOpenSession(
                WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FINGERPRINT,
                WINBIO_POOL_TYPE.WINBIO_POOL_SYSTEM,
                WINBIO_SESSION_FLAGS.WINBIO_FLAG_MAINTENANCE,
                IntPtr.Zero,
                0,
                IntPtr.Zero,
                ref pSession);
            // On an open failure nothing is locked, and the open HRESULT is returned because
            // pSession stays zero.
            if (hr != 0)
            {
                if (hr == 0x80098032)
                {
                    UtilityWrapper.gbiometrics_disabled = true;
                }
            }
            else
            {
                hr = WinBioAPIS.WinBioLockUnit(pSession, g_mUnitId);
                PreBoootManager.OutputDebugString("Common data " + propertyId + ", winbiolock unit returns: " + hr);

                if (hr == 0)
                {
                    int pcbBytes = 0;
                    uint pOperationStatus = 0;
                    // A read sends just the 4-byte id; a set sends 4 + 1 = 5 bytes.
                    byte[] payloadSend = new byte[state.HasValue ? sizeof(uint) + SYNA_LED_PBA_COMMON_DATA_SIZE : sizeof(uint)];
                    byte[] payloadRecv = new byte[SYNA_LED_PBA_COMMON_DATA_SIZE];

                    // BitConverter writes the id in the machine's byte order, so on little-endian
                    // Windows 0x101 becomes 01 01 00 00.
                    BitConverter.GetBytes(propertyId).CopyTo(payloadSend, 0);
                    if (state.HasValue)
                    {
                        // The cast keeps only the low byte, so a state of 256 would be sent as 0.
                        payloadSend[sizeof(uint)] = (byte)state.Value;
                    }

                    // Pinning keeps both arrays in place while the native call reads from and
                    // writes to them.
                    fixed (byte* pPayloadSend = payloadSend, pPayloadRecv = payloadRecv)
                    {
                        hr = WinBioAPIS.WinBioControlUnit(
                            pSession,
                            g_mUnitId,
                            WINBIO_COMPONENT.WINBIO_COMPONENT_SENSOR,
                            state.HasValue ? SYNA_CONTROL_UNIT_SET_COMMON_DATA : SYNA_CONTROL_UNIT_GET_COMMON_DATA,
                            (IntPtr)pPayloadSend,
                            payloadSend.Length,
                            (IntPtr)pPayloadRecv,
                            payloadRecv.Length,
                            ref pcbBytes,
                            ref pOperationStatus);
                    }
                    PreBoootManager.OutputDebugString("Common data " + propertyId + ", control unit returns: " + hr + ", state: " + (state.HasValue ? state.Value : payloadRecv[0]));

                    if (hr == 0)
                    {
                        if (state.HasValue)
                        {
                            // When setting, the flag becomes true only for the ON value. Any other
                            // state that the sensor accepts records false.
                            isSet = (state.Value == SYNA_COMMON_PROPERTY_STATE_ON);
                        }
                        else if (payloadRecv[0] == SYNA_COMMON_PROPERTY_STATE_ON)
                        {
                            isSet = true;
                        }
                        else if (payloadRecv[0] == SYNA_COMMON_PROPERTY_STATE_OFF)
                        {
                            isSet = false;
                        }
                    }

                    // The unlock result replaces the control result in hr, and the close below
                    // replaces it again.
                    hr = WinBioAPIS.WinBioUnlockUnit(pSession, g_mUnitId);
                }
                else
                {
                    PreBoootManager.OutputDebugString("Failed to lock fingerprint sensor");
                    // An enrollment in progress is returned directly after closing, as in the
                    // Raptor methods.
                    if (hr == PreBoootManager.WINBIO_E_ENROLLMENT_IN_PROGRESS)
                    {
                        WinBioAPIS.WinBioCloseSession(pSession);
                        pSession = IntPtr.Zero;
                        return hr;
                    }
                }
            }

            if (pSession != IntPtr.Zero)
            {
                hr = WinBioAPIS.WinBioCloseSession(pSession);
                pSession = IntPtr.Zero;
            }
            return hr;
        }

    }

    /// <summary>
    /// Managed mirror of the native unit record that NumberofSensors reads with PtrToStructure. Its
    /// fields use the struct's default sequential layout, so their order and types must match the
    /// native record for the offsets to line up.
    /// </summary>
    struct WINBIO_UNIT_SCHEMA
    {
        public uint UnitId;
        public WINBIO_POOL_TYPE PoolType;
        public WINBIO_BIOMETRIC_TYPE BiometricFactor;
        public WINBIO_BIOMETRIC_SENSOR_SUBTYPE SensorSubType;
        public WINBIO_CAPABILITIES Capabilities;
        public WINBIO_STRING DeviceInstanceId;
        public WINBIO_STRING Description;
        public WINBIO_STRING Manufacturer;
        public WINBIO_STRING Model;
        public WINBIO_STRING SerialNumber;
        public WINBIO_VERSION FirmwareVersion;

        /// <summary>
        /// Lets a schema be assigned straight to a BioSensorInfo. The string fields are copied
        /// through Value, and the firmware version becomes a "major.minor" string.
        /// </summary>
        public static implicit operator BioSensorInfo(WINBIO_UNIT_SCHEMA schema)
        {
            return new BioSensorInfo(){
            _Capabilities = schema.Capabilities,
            _Description = schema.Description.Value,
            _DeviceInstanceId = schema.DeviceInstanceId.Value,
            _FirmwareVersion = schema.FirmwareVersion.ToString(),
            _Manufacturer = schema.Manufacturer.Value,
            _Model = schema.Model.Value,
            _SerialNumber = schema.SerialNumber.Value,
            _UnitId = schema.UnitId,
            _PoolType = schema.PoolType,
            _SensorSubType = schema.SensorSubType
            };
        }
    }

    /// <summary>
    /// Version pair of the unit schema. For example, 3 and 12 format as "3.12".
    /// </summary>
    struct WINBIO_VERSION
    {
        public int MajorVersion;
        public int MinorVersion;

        public override string ToString()
        {
            return string.Format("{0}.{1}", MajorVersion, MinorVersion);
        }
    }

    /// <summary>
    /// P/Invoke declarations for Winbio.dll. Each function returns its HRESULT as a uint, where 0
    /// is success and the methods above test against this value.
    /// </summary>
    class WinBioAPIS
    {

        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioOpenSession", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioOpenSession(
        WINBIO_BIOMETRIC_TYPE Factor,
        WINBIO_POOL_TYPE PoolType,
        WINBIO_SESSION_FLAGS Flags,
        IntPtr UnitArray,
        Int32 UnitCount,
        IntPtr DatabaseId,
        ref IntPtr SessionHandle);

        public delegate void WINBIO_LOCATE_SENSOR_CALLBACK(IntPtr LocateCallbackContext, Int32 OperationStatus, UInt32 UnitId);

        //Only use this for enroll process
        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioLocateSensor", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioLocateSensor(
            IntPtr SessionHandle,
            ref UInt32 UnitId
            );

        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioWait", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioWait(
        IntPtr SessionHandle);


        /// <summary>
        /// Every session opened through WinBioOpenSession above is passed here before its method
        /// returns.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioCloseSession", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioCloseSession(
        IntPtr SessionHandle);


        /// <summary>
        /// The identity is passed by reference, so callers pass a field or local of WINBIO_IDENTITY
        /// rather than a copy.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioDeleteTemplate", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioDeleteTemplate(
            IntPtr SessionHandle,
            uint UnitId,
            ref WINBIO_IDENTITY Identity,
            WINBIO_BIOMETRIC_SUBTYPE SubFactor
            );

        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioRemoveAllCredentials", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioRemoveAllCredentials();

        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioSetCredential", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioSetCredential(
            WINBIO_CREDENTIAL_TYPE Type,
            string Credential,
            Int32 CredentialSize,
            WINBIO_CREDENTIAL_FORMAT Format);

        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioGetCredentialState", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioGetCredentialState(
        WINBIO_IDENTITY Identity,
        WINBIO_CREDENTIAL_TYPE Type,
        ref WINBIO_CREDENTIAL_STATE CredentialState);


        /// <summary>
        /// Releases memory the framework allocated for output arrays, such as the unit schemas and
        /// the enrollment subfactor list.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioFree", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioFree(
        IntPtr Address);

        /// <summary>
        /// On success SubFactorArray points to a framework-allocated byte array of SubFactorCount
        /// entries, which must be released with WinBioFree.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioEnumEnrollments", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioEnumEnrollments(
        IntPtr SessionHandle,
        UInt32 UnitId,
        ref WINBIO_IDENTITY Identity,
        ref IntPtr SubFactorArray,
        ref Int32 SubFactorCount);

        /// <summary>
        /// On success unitSchema points to a framework-allocated array of unitCount schema records.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioEnumBiometricUnits", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioEnumBiometricUnits(
        WINBIO_BIOMETRIC_TYPE Factor,
        ref IntPtr unitSchema,
        ref Int32 unitCount
        );

        /// <summary>
        /// Taken before every control call above and released with WinBioUnlockUnit on the same
        /// session and unit.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioLockUnit", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioLockUnit(
        IntPtr SessionHandle,
        uint UnitId);

        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioUnlockUnit", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioUnlockUnit(
        IntPtr SessionHandle,
        uint UnitId);

        /// <summary>
        /// ReceiveDataSize and OperationStatus are outputs. The callers above pass locals for them
        /// and check only the returned HRESULT.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioControlUnit", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioControlUnit(
            IntPtr SessionHandle,
            uint UnitId,
            WINBIO_COMPONENT Component,
            uint ControlCode,
            IntPtr SendBuffer,
            Int32 SendBufferSize,
            IntPtr ReceiveBuffer,
            Int32 ReceiveBufferSize,
            ref Int32 ReceiveDataSize,
            ref uint OperationStatus);

        /// <summary>
        /// Same parameter list as WinBioControlUnit.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioControlUnitPrivileged", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioControlUnitPrivileged(
            IntPtr SessionHandle,
            uint UnitId,
            WINBIO_COMPONENT Component,
            uint ControlCode,
            IntPtr SendBuffer,
            Int32 SendBufferSize,
            IntPtr ReceiveBuffer,
            Int32 ReceiveBufferSize,
            ref Int32 ReceiveDataSize,
            ref uint OperationStatus);

        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioCancel", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioCancel(
        IntPtr SessionHandle);

        [System.Runtime.InteropServices.DllImport("Winbio.dll", EntryPoint = "WinBioEnrollDiscard", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioEnrollDiscard(
        IntPtr SessionHandle);

    }
}
