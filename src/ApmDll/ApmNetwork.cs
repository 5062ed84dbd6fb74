/*
 * Wraps the platform library's network-address queries, giving the address either as a uint or as
 * a raw native pointer to a string. InitDllFunc and DisposeDllFunc set and clear the two delegate
 * fields. getAddressValue returns 0 and getAddressString returns IntPtr.Zero when their function
 * is missing.
 */
using static ApmDll.ApmNetwork;

namespace ApmDll
{
    /// <summary>
    /// ApmNetwork holds only static delegate fields and static wrappers, and follows the same order
    /// of init, use and dispose as the other ApmDll classes.
    /// </summary>
    public class ApmNetwork
    {
        #region Dll delegate

        /// <summary>
        /// IPアドレスを文字列として取得.
        /// </summary>
        private delegate nint NetworkProperty_getAddressString();

        /// <summary>
        /// IPアドレスを数値型として取得.
        /// </summary>
        private delegate uint NetworkProperty_getAddressValue();

        #endregion

        #region Dll functions

        /// <summary>
        /// NetworkProperty_getAddressValue.
        /// </summary>
        private static NetworkProperty_getAddressValue _dll_func_getAddressValue = null;

        /// <summary>
        /// NetworkProperty_getAddressString.
        /// </summary>
        private static NetworkProperty_getAddressString _dll_func_getAddressString = null;

        #endregion

        #region APM Functions

        /// <summary>
        ///  Interfaceの初期化 delegateを登録します.
        /// </summary>
        /// <param name="apm_dll_mgr">DLLの復帰値を管理するオブジェクト.</param>
        public static void InitDllFunc(DllManager apm_dll_mgr)
        {
            // Each field stays null when the manager does not supply that delegate type.
            _dll_func_getAddressValue = apm_dll_mgr.GetDelegate<NetworkProperty_getAddressValue>();
            _dll_func_getAddressString = apm_dll_mgr.GetDelegate<NetworkProperty_getAddressString>();
        }

        /// <summary>
        ///  Interfaceのdisposeを行います. 各 delegateにnullをセットすることで解放させます.
        /// </summary>
        public static void DisposeDllFunc()
        {
            // Once the fields are cleared, both getters return their fallback until InitDllFunc
            // runs again.
            _dll_func_getAddressValue = null;
            _dll_func_getAddressString = null;
        }

        /// <summary>
        ///  IPアドレスを数値型として取得
        /// </summary>
        public static uint getAddressValue()
        {
            // The null check decides between the native value and the fallback below.
            if (_dll_func_getAddressValue != null)
            {
                return _dll_func_getAddressValue();
            }
            // The fallback is 0.
            return 0;
        }

        /// <summary>
        ///  IPアドレスを文字列として取得
        /// </summary>
        public static nint getAddressString()
        {
            // Unlike the string getters in Auth, this returns the raw pointer; converting it to a
            // string is left to the caller.
            if (_dll_func_getAddressString != null)
            {
                return _dll_func_getAddressString();
            }
            // IntPtr.Zero signals a missing function, so a caller must check for it before reading
            // from the pointer.
            return System.IntPtr.Zero;
        }

        #endregion
    }
}
