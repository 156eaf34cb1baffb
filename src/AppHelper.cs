using System;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace SulsimConverterGUI
{
    internal static class AppHelper
    {
        #region Interop for process user name
        /// <summary>
        /// Access right for OpenProcessToken that allows reading token information such as the
        /// owning user.
        /// </summary>
        public const Int32 TOKEN_QUERY = 0x0008;
        private const Int32 MAX_PATH = 260;
        /// <summary>
        /// Win32 error code that the first GetTokenInformation call reports when given a
        /// zero-length buffer; it signals that dwLength now holds the byte count needed.
        /// </summary>
        private const Int32 ERROR_INSUFFICIENT_BUFFER = 0x7A;

        [StructLayout(LayoutKind.Sequential)]
        public struct SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public Int32 Attributes;
        }

        /// <summary>
        /// Members start at 1 and count up so each value matches the Win32 token information class
        /// numbering; the casts to Int32 pass these numbers straight to GetTokenInformation.
        /// </summary>
        enum TOKEN_INFO
        {
            TokenUser = 1,
            TokenGroups,
            TokenPrivileges,
            TokenOwner,
            TokenPrimaryGroup,
            TokenDefaultDacl,
            TokenSource,
            TokenType,
            TokenImpersonationLevel,
            TokenStatistics,
            TokenRestrictedSids,
            TokenSessionId
        };

        enum SID_NAME_USE
        {
            SIDType_User = 1,
            SIDType_Group,
            SIDType_Domain,
            SIDType_Alias,
            SIDType_WellKnownGroup,
            SIDType_DeletedAccount,
            SIDType_Invalid,
            SIDType_Unknown,
            SIDType_Computer,
            SIDType_Label
        };

        /// <summary>
        /// Layout of the buffer that GetTokenInformation fills for TokenUser;
        /// Marshal.PtrToStructure reads its SID_AND_ATTRIBUTES, whose Sid points into that same
        /// unmanaged buffer.
        /// </summary>
        struct TOKEN_USER
        {
            public SID_AND_ATTRIBUTES User;
        }

        [DllImport("advapi32", SetLastError = true)]
        private static extern Boolean OpenProcessToken(IntPtr processHandle, Int32 desiredAccess, ref IntPtr tokenHandle);

        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Boolean GetTokenInformation(IntPtr hToken, Int32 tokenInfoClass, IntPtr tokenInformation, UInt32 tokenInfoLength, ref UInt32 reqLength);

        [DllImport("kernel32", SetLastError = true)]
        private static extern Boolean CloseHandle(IntPtr handle);

        [DllImport("advapi32", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean LookupAccountSid(string systemName, IntPtr pSid, StringBuilder account, ref UInt32 countOfName, StringBuilder domainName, ref UInt32 countOfDomainName, ref Int32 peUse);
        #endregion

        /// <summary>
        /// Checks if the HYSYS process is exists.
        /// </summary>
        public static bool IsHYSYSProcessExist()
        {
            String currentWindowsIdentity = WindowsIdentity.GetCurrent().Name;

            var processes = Process.GetProcessesByName("AspenHysys");

            int countOfCurrentUserProcess = 0;

            EventWaitHandle startEvent;

            if (processes != null && processes.Length > 0)
            {
                foreach (var process in processes)
                {
                    String processUserName;

                    // The bool result is not checked: when the lookup fails, processUserName stays
                    // null, and a null name never equals the identity name, so that process is not
                    // counted.
                    AppHelper.GetProcessUserName(process, out processUserName);

                    if (String.Equals(currentWindowsIdentity, processUserName))
                    {
                        countOfCurrentUserProcess++;
                    }
                }
            }

            // Only whether the named event exists matters here; any handle obtained is closed at
            // once.
            bool hasTurboProcess = EventWaitHandle.TryOpenExisting("Aspen HYSYS V12TurboStartEvent", out startEvent);
            if (startEvent != null)
            {
                startEvent.Close();
            }

            // When the event exists, one matching process is tolerated. For example, two matches
            // with the event gives 2 > 1, which is true; one match with the event gives 1 > 1,
            // which is false; one match without the event gives 1 > 0, which is true.
            if (countOfCurrentUserProcess > (hasTurboProcess ? 1 : 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the name of the user who start the process.
        /// </summary>
        public static bool GetProcessUserName(Process process, out String processUserName)
        {
            IntPtr tokenHandle = IntPtr.Zero;

            processUserName = null;

            try
            {
                // Reading process.Handle throws if the process cannot be opened by the caller; the
                // catch block then logs the error and returns false.
                if (!OpenProcessToken(process.Handle, TOKEN_QUERY, ref tokenHandle))
                {
                    CommonHelper.DataLogger.WriteContentToLogFile(
                        String.Format("OpenProcessToken failed: {0}", Marshal.GetLastWin32Error()));

                    return false;
                }

                UInt32 dwLength = 0;

                // Sizing call: with a null buffer and zero length it is expected to fail and set
                // dwLength to the required byte count.
                GetTokenInformation(tokenHandle, (Int32)TOKEN_INFO.TokenUser, IntPtr.Zero, 0, ref dwLength);

                if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
                {
                    IntPtr tokenInformation = Marshal.AllocHGlobal((Int32)dwLength);

                    if (tokenInformation != IntPtr.Zero)
                    {
                        if (GetTokenInformation(tokenHandle, (Int32)TOKEN_INFO.TokenUser, tokenInformation, dwLength, ref dwLength))
                        {
                            TOKEN_USER tokenUser = (TOKEN_USER)Marshal.PtrToStructure(tokenInformation, typeof(TOKEN_USER));

                            // Both buffers start at MAX_PATH characters, and their counts are
                            // passed by ref; if either name is longer, LookupAccountSid fails and
                            // processUserName stays null.
                            StringBuilder name = new StringBuilder(MAX_PATH);
                            StringBuilder domain = new StringBuilder(MAX_PATH);
                            UInt32 cchName = MAX_PATH;
                            UInt32 cchDomain = MAX_PATH;
                            // peUse receives the SID type from LookupAccountSid; the starting
                            // value is only an initializer.
                            Int32 peUse = (Int32)SID_NAME_USE.SIDType_User;

                            // A null system name makes the SID lookup run on the local computer.
                            if (LookupAccountSid(null, tokenUser.User.Sid, name, ref cchName, domain, ref cchDomain, ref peUse))
                            {
                                processUserName = String.Format("{0}\\{1}", domain, name);
                            }
                        }
                    }

                    // The buffer is freed only after LookupAccountSid is done, since
                    // tokenUser.User.Sid points into it.
                    Marshal.FreeHGlobal(tokenInformation);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                CommonHelper.DataLogger.WriteContentToLogFile(String.Format("GetProcessUserName failed, Message {0}, \r\nStack trace {1}", e.Message, e.StackTrace));
                return false;
            }
            finally
            {
                // The finally block closes the token handle on every exit, including the early
                // false return and the exception path.
                if (tokenHandle != IntPtr.Zero)
                    CloseHandle(tokenHandle);
            }
        }
    }
}
