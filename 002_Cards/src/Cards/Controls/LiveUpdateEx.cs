/*
 * Wraps a native update client library through P/Invoke, using one registry key name and one owner
 * window handle for every call. The automatic path asks the library whether an update is needed,
 * then either downloads it or prompts the user to install a patch that is already present. When
 * the launcher starts, WM_CLOSE is posted to the owner window so the application closes and the
 * install can run. Native error codes are sorted by three helper methods, and only severe ones
 * reach the library's error dialog. Exceptions from native calls are mostly written to the console
 * and swallowed.
 */
using System;
using System.Runtime.InteropServices;

namespace Cards.Controls
{
    public class LiveUpdateEx
    {
        private const int ERROR_LU_REGKEY_UNKNOWN = -8;
        private const int ERROR_LU_DATA_PATH_NOT_FOUND = -11;
        private const int ERROR_LU_NOT_ADMIN = -31;
        private const int ERROR_LU_NOT_INSTALLED = -34;
        private const int LU_TASK_NOTHING = 0;
        private const int LU_TASK_GET_PATCH = 1;
        private const int LU_TASK_APPLY_PATCH = 2;

        private const int LU_USER_CONFIGURATION = 0x0;
        private const int LU_FORCE_WIZARD = 0x0002;
        private const int LU_FORCE_WIZARD_BEGIN = 0x0005;
        private const int LU_FORCE_SILENT = 0x0001;
        private const int LU_FORCE_SILENT_WITH_RAS = 0x0003;
        private const int LU_FORCE_FULL_SILENT = 0x0004;
        private const int WM_CLOSE = 0x0010;
        private const int ERROR_SUCCESS = 0;
        public const int LU_TYPE_OF_UPDATE_CODE = 0x0001;
        public const int LU_TYPE_OF_UPDATE_DATA = 0x0002;
        private const int IDOK = 1;

        private const int LU_MSG_NEW_PATCH_RECEIVED = 1;
        public const int MSG_LU_FULLSILENT_NO_INSTALL = 0;
        public const int MSG_LU_FULLSILENT_INSTALL = 1;
        /// <summary>
        /// These are registered once, when the type is initialized; the same string yields the same
        /// message id across the system, so a window procedure can compare incoming messages
        /// against these ids.
        /// </summary>
        public static uint wm_LiveUpdateInstall = RegisterWindowMessage("LiveUpdateInstallMessage");
        public static uint wm_LUFullSilentFinish = RegisterWindowMessage("LUFullSilentFinishMessage");

        /// <summary>
        /// Together with ERROR_LU_BASE, this bounds the update error range checked by
        /// IS_ERROR_LIVEUPDATE, which runs from -40 to -1 inclusive.
        /// </summary>
        private const int ERROR_LU_LAST = -40;
        private const int ERROR_LU_BASE = (-1);

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        public static extern bool PostMessage(IntPtr hwndOwner, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "DestroyWindow")]
        public static extern bool DestroyWindow(IntPtr hwndOwner);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern uint RegisterWindowMessage(string lpString);

        [DllImport("LiveUpdateClientToolsu.dll", EntryPoint = "?IsLiveUpdateNeeded@@YGIPB_WPAKPAUHWND__@@I@Z", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern int IsLiveUpdateNeeded([MarshalAs(UnmanagedType.LPWStr)] string szRegKey, ref int lpdwExtendedError, IntPtr hwndOwner, int uiTypeOfUpdate);

        [DllImport("LiveUpdateClientToolsu.dll", EntryPoint = "?LiveUpdateErrorMessage@@YGXPAUHWND__@@K@Z", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern void LiveUpdateErrorMessage(IntPtr hwndOwner, int dwExtendedError);

        [DllImport("LiveUpdateClientToolsu.dll", EntryPoint = "?LiveUpdate@@YGHPB_WPAUHWND__@@PAKKI@Z", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern bool LiveUpdate([MarshalAs(UnmanagedType.LPWStr)] string szRegKey, IntPtr hwndOwner, ref int lpdwExtendedError, int dwMode, int uiTypeOfUpdate);

        [DllImport("LiveUpdateClientToolsu.dll", EntryPoint = "?LiveUpdateLauncher@@YGHPB_W@Z", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern bool LiveUpdateLauncher([MarshalAs(UnmanagedType.LPWStr)] string szRegKey);

        [DllImport("LiveUpdateClientToolsu.dll", EntryPoint = "?LiveUpdateMessage@@YGIPB_WPAUHWND__@@II@Z", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern int LiveUpdateMessage([MarshalAs(UnmanagedType.LPWStr)] string szRegKey, IntPtr hwndOwner, uint uiTypeMsg, uint uiTypeOfUpdate);

        [DllImport("LiveUpdateClientToolsu.dll", EntryPoint = "?IsLiveUpdateInProgress@@YGHPAUHWND__@@@Z", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern bool IsLiveUpdateInProgress(IntPtr hwndOwner);

        [DllImport("LiveUpdateClientToolsu.dll", EntryPoint = "?LiveUpdateConfiguration@@YGHPB_WPAUHWND__@@PAK@Z", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern bool LiveUpdateConfiguration([MarshalAs(UnmanagedType.LPWStr)] string szRegKey, IntPtr hwndOwner, ref int lpdwExtendError);

        /// <summary>
        /// These fields are static, so each constructor or property setter overwrites the key and
        /// handle that every other instance uses too.
        /// </summary>
        private static string _szKeyName;
        private static IntPtr _hWnd;

        public IntPtr hWnd
        {
            get { return _hWnd; }
            set { _hWnd = value; }
        }

        public string szKeyProd
        {
            get { return _szKeyName; }
            set { _szKeyName = value; }
        }

        /// <summary>
        /// The owner handle stays IntPtr.Zero until it is assigned through the hWnd property.
        /// </summary>
        public LiveUpdateEx(string KeyName)
        {
            _szKeyName = KeyName;
            _hWnd = IntPtr.Zero;
        }

        public LiveUpdateEx(string KeyName, IntPtr hWnd)
        {
            _szKeyName = KeyName;
            _hWnd = hWnd;
        }

        public void OnLiveUpdateAuto()
        {
            try
            {
                int dwError = 0;
                // The check is made for code updates only; the return code selects the task, and
                // any value other than 0, 1 or 2 matches no case and does nothing.
                var iReturnCode = IsLiveUpdateNeeded(_szKeyName, ref dwError, _hWnd, LU_TYPE_OF_UPDATE_CODE);
                switch (iReturnCode)
                {
                    case LU_TASK_NOTHING:
                        // Even with nothing to do, dwError may carry an error code; the dialog
                        // appears only if it counts as severe.
                        if (IS_SEVERE_ERROR_LIVEUPDATE(dwError))
                        {
                            LiveUpdateErrorMessage(_hWnd, dwError);
                        }
                        break;

                    case LU_TASK_GET_PATCH:
                        // On success the launcher is started, and the close request is queued for
                        // the owner window only if the launcher reports success.
                        if (LiveUpdate(_szKeyName, _hWnd, ref dwError, LU_USER_CONFIGURATION, LU_TYPE_OF_UPDATE_CODE))
                        {
                            if (LiveUpdateLauncher(_szKeyName))
                            {
                                PostMessage(_hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                            }
                        }
                        else if ((dwError != 0) && IS_SEVERE_ERROR_LIVEUPDATE(dwError))
                        {
                            LiveUpdateErrorMessage(_hWnd, dwError);
                        }
                        break;

                    case LU_TASK_APPLY_PATCH:
                        // A patch is already present, so the user is asked first; the installer is
                        // launched only when the prompt returns IDOK (1).
                        if ((LiveUpdateMessage(_szKeyName, _hWnd, LU_MSG_NEW_PATCH_RECEIVED, LU_TYPE_OF_UPDATE_CODE) == IDOK))
                        {
                            if (LiveUpdateLauncher(_szKeyName))
                            {
                                PostMessage(_hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Follows the same path as the automatic download case, but the caller picks the update
        /// type, for example LU_TYPE_OF_UPDATE_DATA instead of code.
        /// </summary>
        public void OnLiveUpdateManual(int uiTypeofUpdate)
        {
            try
            {
                int dwError = 0;
                if (LiveUpdate(_szKeyName, _hWnd, ref dwError, LU_USER_CONFIGURATION, uiTypeofUpdate))
                {
                    if (LiveUpdateLauncher(_szKeyName))
                    {
                        PostMessage(_hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    }
                }
                else if ((dwError != 0) && IS_SEVERE_ERROR_LIVEUPDATE(dwError))
                {
                    LiveUpdateErrorMessage(_hWnd, dwError);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Returns false without destroying the window while an update is running, so the caller
        /// can keep it open; otherwise it returns the DestroyWindow result.
        /// </summary>
        public bool OnClose()
        {
            try
            {
                if (IsLiveUpdateInProgress(_hWnd))
                {
                    return false;
                }
                return DestroyWindow(_hWnd);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // If the in-progress check itself throws, the window is destroyed anyway.
                return DestroyWindow(_hWnd);
            }
        }

        /// <summary>
        /// Starts the installer in response to the install message; the method returns false on
        /// every path, so the only visible outcome is the posted WM_CLOSE.
        /// </summary>
        public bool OnLiveUpdateInstall()
        {
            try
            {
                if (LiveUpdateLauncher(_szKeyName))
                {
                    PostMessage(_hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return false;
        }

        /// <summary>
        /// wParam carries the full-silent result: only MSG_LU_FULLSILENT_INSTALL (1) launches the
        /// installer, while 0 and any other value do nothing. Native exceptions are not caught
        /// here.
        /// </summary>
        public bool OnLUFullSilentFinish(IntPtr wParam, IntPtr lParam)
        {
            int errorCode = (int)wParam;
            if (errorCode != 0)
            {
                if (errorCode == MSG_LU_FULLSILENT_INSTALL)
                {
                    if (LiveUpdateLauncher(_szKeyName))
                    {
                        PostMessage(_hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    }
                }
            }
            return false;
        }

        public void OnLiveUpdateConfiguration()
        {
            try
            {
                int dwError = 0;
                LiveUpdateConfiguration(_szKeyName, _hWnd, ref dwError);
            }
            catch (Exception ex)

            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Severe means fatal, or exactly ERROR_LU_NOT_INSTALLED. For example, -34 is severe, -20
        /// is in range but neither fatal nor -34 so it is not severe, and 5 falls outside the range
        /// and gives false.
        /// </summary>
        private Boolean IS_SEVERE_ERROR_LIVEUPDATE(int nError)
        {
            bool isSevereError = IS_FATAL_ERROR_LIVEUPDATE(nError);
            if ((!isSevereError) && (IS_ERROR_LIVEUPDATE(nError)))
            {
                if (nError == ERROR_LU_NOT_INSTALLED)
                {
                    isSevereError = true;
                }
            }
            return isSevereError;
        }

        /// <summary>
        /// Fatal codes are -31, -11 and -8; each of them must also pass the range check.
        /// </summary>
        private Boolean IS_FATAL_ERROR_LIVEUPDATE(int nError)
        {
            bool isFatalError = false;
            if (IS_ERROR_LIVEUPDATE(nError))
            {
                if ((nError == ERROR_LU_NOT_ADMIN) ||
                   (nError == ERROR_LU_DATA_PATH_NOT_FOUND) ||
                   (nError == ERROR_LU_REGKEY_UNKNOWN))
                {
                    isFatalError = true;
                }
            }
            return isFatalError;
        }

        /// <summary>
        /// For example, -40 and -1 pass, while -41 and 0 fail.
        /// </summary>
        private Boolean IS_ERROR_LIVEUPDATE(int dwError)
        {
            return (dwError >= ERROR_LU_LAST) && (dwError <= ERROR_LU_BASE);
        }
    }
}
