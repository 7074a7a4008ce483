/*
 * xUnit tests for UtilityWrapper's finger-number mappings, its device control codes, and the
 * marshaling of native biometric structures into the program's own types. The marshaling tests
 * build native memory by hand with AllocHGlobal, lay out the fields at the offsets the Windows
 * structures use, read them back with PtrToStructure and free the block in a finally. The tests
 * share no state.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using PrebootManager;
using WINBIO;
using Xunit;

namespace DallaTro.Tests
{
    public class UtilityWrapperTests
    {
        [Fact]
        public void DetermineSubfactor_MapsTheUiFingerNumbers()
        {
            // The delete button passes 0xFF to delete every finger of the user.
            Assert.Equal(WINBIO_BIOMETRIC_SUBTYPE.WINBIO_SUBTYPE_ANY, UtilityWrapper.DetermineSubfactor(0xFF));
            // The UI numbers fingers 1 to 10 from the left little finger to the right little
            // finger, so UI 6 gives ANSI position 1 and UI 1 gives ANSI position 10.
            Assert.Equal(WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_LITTLE_FINGER, UtilityWrapper.DetermineSubfactor(1));
            Assert.Equal(WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_THUMB, UtilityWrapper.DetermineSubfactor(5));
            Assert.Equal(WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_THUMB, UtilityWrapper.DetermineSubfactor(6));
            Assert.Equal(WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_LITTLE_FINGER, UtilityWrapper.DetermineSubfactor(10));
            // 245 is 0xF5, which comes back as the first unspecified position.
            Assert.Equal(WINBIO_BIOMETRIC_SUBTYPE.WINBIO_FINGER_UNSPECIFIED_POS_01, UtilityWrapper.DetermineSubfactor(245));
            // Numbers outside the mapped ranges, such as 0 and 11, give no-information.
            Assert.Equal(WINBIO_BIOMETRIC_SUBTYPE.WINBIO_SUBTYPE_NO_INFORMATION, UtilityWrapper.DetermineSubfactor(0));
            Assert.Equal(WINBIO_BIOMETRIC_SUBTYPE.WINBIO_SUBTYPE_NO_INFORMATION, UtilityWrapper.DetermineSubfactor(11));
        }

        [Fact]
        public void DetermineFingerposfromSubfactor_MapsTheTenPositionsAndNothingElse()
        {
            // Listed in ANSI order, so expected[position - 1] is the finger for subtype value
            // position.
            FingerPos[] expected = {
                FingerPos.RH_THUMB, FingerPos.RH_INDEX, FingerPos.RH_MIDDLE, FingerPos.RH_RING, FingerPos.RH_LITTLE,
                FingerPos.LH_THUMB, FingerPos.LH_INDEX, FingerPos.LH_MIDDLE, FingerPos.LH_RING, FingerPos.LH_LITTLE };
            for (int position = 1; position <= 10; position++)
            {
                Assert.Equal(expected[position - 1], UtilityWrapper.DetermineFingerposfromSubfactor((WINBIO_BIOMETRIC_SUBTYPE)position));
            }
            // An unspecified position maps to FINGER_UNKOWN, not to NO_FINGER.
            Assert.Equal(FingerPos.FINGER_UNKOWN, UtilityWrapper.DetermineFingerposfromSubfactor(WINBIO_BIOMETRIC_SUBTYPE.WINBIO_FINGER_UNSPECIFIED_POS_01));
        }

        [Fact]
        public void ControlCodes_PackTheBiometricDeviceTypeAndFunction()
        {
            // Each code has device type 0x44 in bits 16 and up, the function in bits 2 to 13, and
            // zero method and access bits; 0x00442124 carries function 0x849.
            Assert.Equal(0x00442124u, UtilityWrapper.VAL_ENABLE_DISABLE_PBA);
            Assert.Equal(0x00442140u, UtilityWrapper.IOCTL_BIOMETRIC_VAL_GET_PBA_FLAG);
            Assert.Equal(0x00442404u, UtilityWrapper.SYNA_CONTROL_UNIT_SET_COMMON_DATA);
            Assert.Equal(0x00442408u, UtilityWrapper.SYNA_CONTROL_UNIT_GET_COMMON_DATA);
        }

        [Fact]
        public void UnitSchema_ReadFromNativeMemory_ConvertsToBioSensorInfo()
        {
            // Five ULONGs, five WCHAR[256] strings and two version numbers, back to back.
            const int stringBytes = 256 * 2;
            // 20 + 2560 + 8 = 2588 bytes.
            IntPtr native = Marshal.AllocHGlobal(5 * 4 + 5 * stringBytes + 2 * 4);
            try
            {
                // AllocHGlobal leaves memory uninitialized, and the strings are copied without
                // terminators, so zeroing supplies their ends and the unset fields.
                byte[] zero = new byte[5 * 4 + 5 * stringBytes + 2 * 4];
                Marshal.Copy(zero, 0, native, zero.Length);
                Marshal.WriteInt32(native, 0, 7);
                // Offset 8 is the third ULONG.
                Marshal.WriteInt32(native, 8, (int)WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FINGERPRINT);
                string[] strings = { @"USB\VID_06CB&PID_00BD\0123", "Touch sensor", "Maker", "Model", "42" };
                for (int i = 0; i < strings.Length; i++)
                {
                    char[] chars = strings[i].ToCharArray();
                    // Strings start at offset 20, after the five ULONGs, each in its own 512-byte
                    // slot.
                    Marshal.Copy(chars, 0, native + 20 + i * stringBytes, chars.Length);
                }
                // The two version numbers follow the strings at offsets 2580 and 2584; major 1 and
                // minor 5 must read back as "1.5".
                Marshal.WriteInt32(native, 20 + 5 * stringBytes, 1);
                Marshal.WriteInt32(native, 24 + 5 * stringBytes, 5);

                WINBIO_UNIT_SCHEMA schema = (WINBIO_UNIT_SCHEMA)Marshal.PtrToStructure(native, typeof(WINBIO_UNIT_SCHEMA));
                // The assignment compiles only through an implicit conversion from the schema
                // type.
                BioSensorInfo sensor = schema;

                Assert.Equal(7u, sensor.UnitId);
                Assert.Equal(strings[0], sensor.DeviceInstanceId);
                Assert.Equal(strings[1], sensor.Description);
                Assert.Equal("1.5", sensor.FirmwareVersion);
            }
            finally
            {
                // Runs even when an assertion throws, so the block is always released.
                Marshal.FreeHGlobal(native);
            }
        }

        [Fact]
        public void Identity_FromNativeAccountSid_GivesTheSidString()
        {
            // This SID has five sub-authorities, so its binary form is 28 bytes, within the
            // 68-byte Data field.
            SecurityIdentifier sid = new SecurityIdentifier("S-1-5-21-1004336348-1177238915-682003330-1001");
            byte[] bytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bytes, 0);

            // Windows lays the identity out as Type, then the SID's size and bytes at offset 4.
            IntPtr native = Marshal.AllocHGlobal(76);
            try
            {
                Marshal.WriteInt32(native, 0, (int)WINBIO_IDENTITY_TYPE.WINBIO_ID_TYPE_SID);
                Marshal.WriteInt32(native, 4, bytes.Length);
                // The bytes start at offset 8, right after the size, where WINBIO_ACCOUNT_SID
                // places Data.
                Marshal.Copy(bytes, 0, native + 8, bytes.Length);
                WINBIO_IDENTITY identity = (WINBIO_IDENTITY)Marshal.PtrToStructure(native, typeof(WINBIO_IDENTITY));

                // Only the SID conversion is checked; the other arguments are arbitrary.
                Identity result = new Identity(identity, false, FingerPos.FINGER_UNKOWN, 1);

                // The identity must give back the S-1-... string form of the same SID.
                Assert.Equal(sid.Value, result.SID);
            }
            finally
            {
                Marshal.FreeHGlobal(native);
            }
        }
    }
}
