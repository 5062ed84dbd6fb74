/*
 * Wraps two platform-library calls concerning an e-money main window and its sound. EmoneySound
 * mirrors a native struct with a one-byte stop flag followed by a pointer to a null-terminated
 * UTF-16 file path, and HookFunc receives it by reference. InitDllFunc fills the two delegate
 * fields and DisposeDllFunc clears them.
 */
using System.Runtime.InteropServices;

namespace ApmDll
{
    /// <summary>
    /// Emoney system.
    /// </summary>
    public class Emoney
    {
        #region Dll struct

        /// <summary>
        /// Emoney sound data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct EmoneySound
        {
            /// <summary>
            /// ストップ識別. falseであるなら強制ストップ対象ではない.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public bool IsStopRequired;

            /// <summary>
            /// utf16, 終端コードはL"\0".
            /// </summary>
            public System.IntPtr FilePath;
        }

        #endregion

        #region Dll delegate

        /// <summary>
        /// Hook delegate.
        /// </summary>
        /// <param name="sound">音情報.</param>
        public delegate void HookFunc(ref EmoneySound sound);

        /// <summary>
        /// メインウインドウ表示確認.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Emoney_isOpenMainWindow();

        /// <summary>
        /// サウンド登録.
        /// </summary>
        private delegate void Emoney_setSoundHook(HookFunc hook);

        #endregion

        #region Dll function

        /// <summary>
        ///  Emoney_isOpenMainWindow.
        /// </summary>
        private static Emoney_isOpenMainWindow _dll_func_IsOpenMainWindow = null;

        /// <summary>
        ///  Emoney_setSoundHook.
        /// </summary>
        private static Emoney_setSoundHook _dll_func_SetSoundHook = null;

        /// <summary>
        ///  Registered hook, kept referenced while native code may call it.
        /// </summary>
        private static HookFunc _sound_hook = null;

        #endregion

        #region APM

        /// <summary>
        ///  delegateを登録します.
        /// </summary>
        /// <param name="apm_dll_mgr">DLL管理.</param>
        public static void InitDllFunc(DllManager apm_dll_mgr)
        {
            // Both fields stay null if the manager does not supply the matching delegate type.
            _dll_func_IsOpenMainWindow = apm_dll_mgr.GetDelegate<Emoney_isOpenMainWindow>();
            _dll_func_SetSoundHook = apm_dll_mgr.GetDelegate<Emoney_setSoundHook>();
        }

        /// <summary>
        ///  delegateを登録解除します.
        /// </summary>
        public static void DisposeDllFunc()
        {
            // After clearing, IsOpenMainWindow reports false until InitDllFunc runs again.
            _dll_func_IsOpenMainWindow = null;
            _dll_func_SetSoundHook = null;
        }

        /// <summary>
        ///  メインウインドウ表示確認.
        /// </summary>
        /// <returns>true. trueなら表示中.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsOpenMainWindow()
        {
            // False when the function is missing, so the window then counts as closed.
            return _dll_func_IsOpenMainWindow != null && _dll_func_IsOpenMainWindow();
        }

        /// <summary>
        ///  サウンドを登録します.
        /// </summary>
        /// <param name="hook">hook function.</param>
        public static void SetSoundHook(HookFunc hook)
        {
            // This is a no-op when the function was not found.
            if (_dll_func_SetSoundHook != null)
            {
                _sound_hook = hook;
                _dll_func_SetSoundHook(hook);
            }
        }

        #endregion
    }
}
