/*
 * Wraps the platform library's system information: game id, game version and application root
 * (as pointers to native data), key chip and board ids, and whether this is a development
 * cabinet. Absent functions give a zero pointer, an empty id or false.
 */
using System;
using System.Runtime.InteropServices;

namespace ApmDll
{
    /// <summary>
    /// APMから注入するシステム情報のクラス.
    /// </summary>
    public class ApmSystem
    {
        /// <summary>
        /// Two 32-bit unsigned fields in sequential layout, 8 bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GameVersion
        {
            public uint major;
            public uint minor;
        }

        #region Dll delegate

        /// <summary>
        /// The first five return raw pointers to native memory. Only the two ids are turned into
        /// managed strings below; the other pointers are handed back as they are.
        /// </summary>
        private delegate IntPtr ApmSystem_getGameId();
        private delegate IntPtr ApmSystem_getGameVersion();
        private delegate IntPtr ApmSystem_getAppRootPath();
        private delegate IntPtr ApmSystem_getKeychipId();
        private delegate IntPtr ApmSystem_getBoardId();
        private delegate bool ApmSystem_isDevelop();

        #endregion

        #region Dll functions

        /// <summary>
        /// Null until InitDllFunc binds them, and each wrapper checks its own field first.
        /// </summary>
        private static ApmSystem_getGameId _dll_func_GetGameId = null;
        private static ApmSystem_getGameVersion _dll_func_GetGameVersion = null;
        private static ApmSystem_getAppRootPath _dll_func_GetAppRootPath = null;
        private static ApmSystem_getKeychipId _dll_func_GetKeychipId = null;
        private static ApmSystem_getBoardId _dll_func_GetBoardId = null;
        private static ApmSystem_isDevelop _dll_func_IsDevelop = null;

        #endregion

        #region APM Functions

        /// <summary>
        /// Binds all six functions from the manager. Until it runs, every getter gives its
        /// fallback.
        /// </summary>
        public static void InitDllFunc(DllManager apm_dll_mgr)
        {
            _dll_func_GetGameId = apm_dll_mgr.GetDelegate<ApmSystem_getGameId>();
            _dll_func_GetGameVersion = apm_dll_mgr.GetDelegate<ApmSystem_getGameVersion>();
            _dll_func_GetAppRootPath = apm_dll_mgr.GetDelegate<ApmSystem_getAppRootPath>();
            _dll_func_GetKeychipId = apm_dll_mgr.GetDelegate<ApmSystem_getKeychipId>();
            _dll_func_GetBoardId = apm_dll_mgr.GetDelegate<ApmSystem_getBoardId>();
            _dll_func_IsDevelop = apm_dll_mgr.GetDelegate<ApmSystem_isDevelop>();
        }

        /// <summary>
        /// A zero pointer means the function is absent, so test for IntPtr.Zero before reading
        /// through the result.
        /// </summary>
        public static IntPtr GetGameId()
        {
            return _dll_func_GetGameId != null ? _dll_func_GetGameId() : IntPtr.Zero;
        }

        public static IntPtr GetGameVersion()
        {
            return _dll_func_GetGameVersion != null ? _dll_func_GetGameVersion() : IntPtr.Zero;
        }

        public static IntPtr GetAppRootPath()
        {
            return _dll_func_GetAppRootPath != null ? _dll_func_GetAppRootPath() : IntPtr.Zero;
        }

        /// <summary>
        /// ?? binds tighter than ?:, so a bound function that returns a zero pointer also ends as
        /// an empty string, because Marshal.PtrToStringAnsi gives null for it. Otherwise the text
        /// is read up to its first zero byte.
        /// </summary>
        public static string GetKychipID()
        {
            return _dll_func_GetKeychipId != null ? Marshal.PtrToStringAnsi(_dll_func_GetKeychipId()) ?? "" : "";
        }

        public static string GetBoardID()
        {
            return _dll_func_GetBoardId != null ? Marshal.PtrToStringAnsi(_dll_func_GetBoardId()) ?? "" : "";
        }

        /// <summary>
        /// False both when the cabinet reports no development mode and when the function is absent.
        /// </summary>
        public static bool IsDevelop()
        {
            return _dll_func_IsDevelop != null && _dll_func_IsDevelop();
        }

        #endregion
    }
}
