/*
 * Wraps a WINBIO_IDENTITY record in a managed object that exposes its SID string, account name and
 * template GUID, together with the logon flag, finger position and unit id passed in. The
 * constructor copies the SID bytes out of unmanaged memory with PtrByteToByteArray and converts
 * them with the SecurityIdentifier helpers below. Those helpers are public and static, so other
 * code can also look up a SID or an account name in either direction.
 */
using System;
using System.Security.Principal;
using System.Runtime.InteropServices;
using WINBIO;

namespace PrebootManager
{
    public class Identity
    {
        private string _SID;
        private string _accountName;
        private string _templateGuid;
        private UInt32 _unitIdUsed;
        private FingerPos _enrollment;
        internal bool _logged;
        /// <summary>
        /// Assigned first, so it is kept even when a later step of the constructor fails.
        /// </summary>
        internal WINBIO_IDENTITY _identity;

        /// <summary>
        /// Any failure leaves the object half filled: when the SID has no account and Translate
        /// throws, only AccountName stays null. Callers must allow for null SID, AccountName and
        /// TemplateGUID. If the SID bytes cannot be copied, only _identity is set.
        /// </summary>
        unsafe internal
        Identity(
            WINBIO_IDENTITY identity,
            bool logged,
            FingerPos enrollment,
            UInt32 unitIdUsed
        )
        {
            try
            {
                _identity = identity;
                // AccountSid.Data points to Size bytes of binary SID. Marshal.Copy puts them into
                // a managed array, so parsing does not read the unmanaged memory.
                byte[] _id = PtrByteToByteArray(identity.AccountSid.Data, identity.AccountSid.Size);
                if (_id != null)
                {

                    _SID = GetSidString(_id);
                    _templateGuid = identity.TemplateGuid.ToString();
                    _logged = logged;
                    _enrollment = enrollment;
                    _unitIdUsed = unitIdUsed;
                    _accountName = GetAccountNameFromSid(_id);
                }
            }
            catch (Exception)
            {
            }
        }

        public UInt32 UnitIdUsed
        {
            get
            {
                return _unitIdUsed;
            }
        }

        public FingerPos FingerEnrollment
        {
            get
            {
                return _enrollment;
            }
        }

        public bool LoggedSuccess
        {
            get
            {
                return _logged;
            }
        }

        public string TemplateGUID
        {
            get
            {
                return _templateGuid;
            }
        }

        public string AccountName
        {
            get
            {
                return _accountName;
            }
        }

        public string SID
        {
            get
            {
                return _SID;
            }
        }

        public static Identity GetCurrentUserIdentity(string SID)
        {
            
            // Builds an identity for the given SID through UtilityWrapper, passing logged as
            // false, FINGER_UNKOWN as the finger and 1 as the unit id. It therefore carries no
            // logon result.
            return new Identity(UtilityWrapper.GetCurrentUserWinbioIdentity(SID), false, FingerPos.FINGER_UNKOWN, 1);
        }

        /// <summary>
        /// Allocates size bytes and copies that many from the pointer, returning null if either
        /// step throws. A size of 0 gives an empty array, which SecurityIdentifier rejects with an
        /// exception, so the constructor then keeps only _identity.
        /// </summary>
        public static unsafe Byte[] PtrByteToByteArray(Byte* data, UInt32 size)
        {
            try
            {
                Byte[] dataBytes = new Byte[size];

                Marshal.Copy(new IntPtr(data), dataBytes, 0, dataBytes.Length);
                return dataBytes;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetSidString(Byte[] data)
        {
            // Parses a binary SID that starts at offset 0 and returns its S-1-... string form.
            // Malformed bytes throw.
            SecurityIdentifier sid = new SecurityIdentifier(data, 0);
            return sid.Value;
        }

        public static string GetAccountNameFromSid(Byte[] data)
        {
            SecurityIdentifier sid = new SecurityIdentifier(data, 0);
            // Translate throws IdentityNotMappedException when no account maps to the SID. On
            // success the result is in DOMAIN\name form.
            return sid.Translate(typeof(NTAccount)).Value;
        }

        /// <summary>
        /// This is the inverse of GetAccountNameFromSid, and an unknown name throws in the same
        /// way.
        /// </summary>
        public static SecurityIdentifier GetSidFromAccountName(string AccountName)
        {
            NTAccount acnt = new NTAccount(AccountName);
            return (SecurityIdentifier)acnt.Translate(typeof(SecurityIdentifier));
        }
    }
}
