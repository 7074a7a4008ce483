using System;
using System.Runtime.InteropServices;

namespace WINBIO
{
    // Windows Biometric Framework types with the values of the Windows SDK (winbio_types.h), and
    // only the members this program names.

    public enum WINBIO_BIOMETRIC_TYPE : uint
    {
        WINBIO_TYPE_FINGERPRINT = 0x00000008
    }

    public enum WINBIO_POOL_TYPE : uint
    {
        WINBIO_POOL_SYSTEM = 1
    }

    public enum WINBIO_SESSION_FLAGS : uint
    {
        WINBIO_FLAG_DEFAULT = 0,
        WINBIO_FLAG_MAINTENANCE = 2
    }

    public enum WINBIO_COMPONENT : uint
    {
        WINBIO_COMPONENT_SENSOR = 1
    }

    public enum WINBIO_IDENTITY_TYPE : uint
    {
        WINBIO_ID_TYPE_WILDCARD = 1,
        WINBIO_ID_TYPE_SID = 3
    }

    public enum WINBIO_BIOMETRIC_SUBTYPE : byte
    {
        WINBIO_SUBTYPE_NO_INFORMATION = 0,
        WINBIO_ANSI_381_POS_RH_THUMB = 1,
        WINBIO_ANSI_381_POS_RH_INDEX_FINGER = 2,
        WINBIO_ANSI_381_POS_RH_MIDDLE_FINGER = 3,
        WINBIO_ANSI_381_POS_RH_RING_FINGER = 4,
        WINBIO_ANSI_381_POS_RH_LITTLE_FINGER = 5,
        WINBIO_ANSI_381_POS_LH_THUMB = 6,
        WINBIO_ANSI_381_POS_LH_INDEX_FINGER = 7,
        WINBIO_ANSI_381_POS_LH_MIDDLE_FINGER = 8,
        WINBIO_ANSI_381_POS_LH_RING_FINGER = 9,
        WINBIO_ANSI_381_POS_LH_LITTLE_FINGER = 10,
        WINBIO_FINGER_UNSPECIFIED_POS_01 = 0xF5,
        WINBIO_FINGER_UNSPECIFIED_POS_02 = 0xF6,
        WINBIO_FINGER_UNSPECIFIED_POS_03 = 0xF7,
        WINBIO_FINGER_UNSPECIFIED_POS_04 = 0xF8,
        WINBIO_FINGER_UNSPECIFIED_POS_05 = 0xF9,
        WINBIO_FINGER_UNSPECIFIED_POS_06 = 0xFA,
        WINBIO_FINGER_UNSPECIFIED_POS_07 = 0xFB,
        WINBIO_FINGER_UNSPECIFIED_POS_08 = 0xFC,
        WINBIO_FINGER_UNSPECIFIED_POS_09 = 0xFD,
        WINBIO_FINGER_UNSPECIFIED_POS_10 = 0xFE,
        WINBIO_SUBTYPE_ANY = 0xFF
    }

    // Used only as types: their values come from the biometric service.
    public enum WINBIO_BIOMETRIC_SENSOR_SUBTYPE : uint { }

    public enum WINBIO_CAPABILITIES : uint { }

    public enum WINBIO_CREDENTIAL_TYPE : uint { }

    public enum WINBIO_CREDENTIAL_FORMAT : uint { }

    public enum WINBIO_CREDENTIAL_STATE : uint { }

    /// <summary>
    /// A fixed buffer of 256 WCHARs, as the unit schema holds its strings inline.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WINBIO_STRING
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Value;
    }

    /// <summary>
    /// The SID member of the identity union: its length, then up to 68 bytes of SID.
    /// </summary>
    public unsafe struct WINBIO_ACCOUNT_SID
    {
        public uint Size;
        public fixed byte Data[68];
    }

    /// <summary>
    /// The native layout: Type, then at offset 4 the union of the wildcard, template GUID and
    /// account SID, 76 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct WINBIO_IDENTITY
    {
        [FieldOffset(0)]
        public WINBIO_IDENTITY_TYPE Type;
        [FieldOffset(4)]
        public uint Wildcard;
        [FieldOffset(4)]
        public Guid TemplateGuid;
        [FieldOffset(4)]
        public WINBIO_ACCOUNT_SID AccountSid;
    }

    /// <summary>
    /// The advapi32 SID calls that build a SID-type identity, and the kernel32 LocalFree that
    /// releases the SID that ConvertStringSidToSid allocates.
    /// </summary>
    public class NativeAPIs
    {
        [System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint = "ConvertStringSidToSidW", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        public static extern bool ConvertStringSidToSid(
            string StringSid,
            out IntPtr Sid);

        [System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint = "CopySid", SetLastError = true)]
        public static extern bool CopySid(
            uint DestinationSidLength,
            IntPtr DestinationSid,
            IntPtr SourceSid);

        [System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint = "GetLengthSid")]
        public static extern uint GetLengthSid(
            IntPtr Sid);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "LocalFree")]
        public static extern IntPtr LocalFree(
            IntPtr hMem);
    }
}
