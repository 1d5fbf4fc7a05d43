using System;
using System.Runtime.InteropServices;
using System.Security;

namespace BradaNex
{
    /// <summary>
    /// A file passes only when WinVerifyTrust returns zero for the generic verify action, with no
    /// UI and no revocation checks. Any nonzero result, error codes included, fails IsValid.
    /// </summary>
    public class WinVerifyTrustScreener : IFileScreener
    {
        public const string WinVerifyTrustScreenerName = "WinVerifyTrust";
        const Int32 WINTRUST_VERIFIED = 0;

        /// <summary>
        /// Field order and types must match the native structures. cbStruct carries the marshalled
        /// size, which the API checks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_FILE_INFO
        {
            public Int32 cbStruct;
            public IntPtr pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public Int32 cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public Int32 dwUIChoice;
            public Int32 fdwRevocationChecks;
            public Int32 dwUnionChoice;
            public IntPtr pFile;
            public Int32 dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public Int32 dwProvFlags;
            public Int32 dwUIContext;
        }

        [DllImport("wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern int WinVerifyTrust(IntPtr hWnd, ref Guid pgActionID, ref WINTRUST_DATA pWinTrustData);

        static Guid ACTION_GENERIC_VERIFY_V2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

        #region IFileScreener Members

        public string ScreeningName
        {
            get 
            {
                return WinVerifyTrustScreenerName;
            }
        }

        public bool IsValid(string fileName)
        {
            return WINTRUST_VERIFIED == Check(fileName);
        }

        #endregion

        private static Int32 Check(string fileName)
        {
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO();
            fileInfo.hFile = IntPtr.Zero;
            fileInfo.pgKnownSubject = IntPtr.Zero;
            // This is an unmanaged UTF-16 copy of the path, freed after the call.
            fileInfo.pcwszFilePath = Marshal.StringToHGlobalUni(fileName);
            fileInfo.cbStruct = Marshal.SizeOf(fileInfo);

            WINTRUST_DATA data = new WINTRUST_DATA();
            data.pPolicyCallbackData = IntPtr.Zero;
            data.pSIPClientData = IntPtr.Zero;
            // dwUIChoice member: set to WTD_UI_NONE to make sure WinVerifyTrust does not display any UI, because we are calling it in-process.
            data.dwUIChoice = 2; // WTD_UI_NONE
            // fdwRevocationChecks member: revocation checking is off.
            data.fdwRevocationChecks = 0; // WTD_REVOKE_NONE
            // dwUnionChoice member: we are saying which of the dwUnionChoice data members we are using. In this case, the pFile data type.
            data.dwUnionChoice = 1; // WTD_CHOICE_FILE
            // pFile needs an unmanaged pointer, so the file info is copied into native memory. It
            // must stay allocated until WinVerifyTrust returns.
            IntPtr fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(fileInfo));
            Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
            // We want to verify the trust of the file. This action is V2.
            data.pFile = fileInfoPtr;
            // dwStateAction stays zero, so no state handle is kept that would need closing
            // afterwards.
            data.cbStruct = Marshal.SizeOf(data);


            // The window handle is null, and with WTD_UI_NONE no dialog appears.
            Int32 result = WinVerifyTrust(IntPtr.Zero,
                    ref ACTION_GENERIC_VERIFY_V2, ref data); // WINTRUST_ACTION_GENERIC_VERIFY_V2

            Marshal.FreeHGlobal(fileInfoPtr);
            Marshal.FreeHGlobal(fileInfo.pcwszFilePath);

            return result;
        }
    }
}
