/*
 * Wraps the platform library's error-state calls. IsOccurred reports whether a fatal error is
 * active, and SetDeviceLost moves the library into its draw-device-lost state. InitDllFunc and
 * DisposeDllFunc set and clear the two delegate fields, and both wrappers return false when their
 * function is missing.
 */
using System.Runtime.InteropServices;
using static ApmDll.Error;

namespace ApmDll
{
    /// <summary>
    /// APMから注入する例外処理に関するクラス.
    /// </summary>
    public class Error
    {
        #region Dll delegate

        /// <summary>
        /// 致命的な例外の発生確認.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Error_isOccurred();

        /// <summary>
        /// DrawDeviceLost状態への移行.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Error_setDeviceLost();

        #endregion

        #region Dll functions

        /// <summary>
        /// Error_isOccurred.
        /// </summary>
        private static Error_isOccurred _dll_func_IsOccurred = null;

        /// <summary>
        /// Error_setDeviceLost.
        /// </summary>
        private static Error_setDeviceLost _dll_func_SetDeviceLost = null;

        #endregion

        #region APM Functions

        /// <summary>
        ///  Interfaceの初期化 delegateを登録します.
        /// </summary>
        /// <param name="apm_dll_mgr">DLLの復帰値を管理するオブジェクト.</param>
        public static void InitDllFunc(DllManager apm_dll_mgr)
        {
            // Each field stays null when the manager does not supply that delegate type.
            _dll_func_IsOccurred = apm_dll_mgr.GetDelegate<Error_isOccurred>();
            _dll_func_SetDeviceLost = apm_dll_mgr.GetDelegate<Error_setDeviceLost>();
        }

        /// <summary>
        ///  Interfaceのdisposeを行います. 各 delegateにnullをセットすることで解放させます.
        /// </summary>
        public static void DisposeDllFunc()
        {
            // Once the fields are cleared, both wrappers return false until InitDllFunc runs
            // again.
            _dll_func_IsOccurred = null;
            _dll_func_SetDeviceLost = null;
        }

        /// <summary>
        ///  致命的な例外が発生しているかどうかのメソッド.
        /// </summary>
        /// <returns>致命的な例外が発生している場合はtrue.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsOccurred()
        {
            // False when the function is missing, so the game carries on as if no fatal error had
            // occurred.
            return _dll_func_IsOccurred != null && _dll_func_IsOccurred();
        }

        /// <summary>
        ///  DrawDeviceLost状態にするメソッド.
        /// </summary>
        /// <returns>正常に例外状態に移行できた場合はtrue.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SetDeviceLost()
        {
            // False also covers the missing-function case, so a false result does not tell whether
            // the library refused the change or was absent.
            return _dll_func_SetDeviceLost != null && _dll_func_SetDeviceLost();
        }

        #endregion
    }
}
