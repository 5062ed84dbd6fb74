/*
 * Wraps the platform library's main-loop and shutdown calls. Execute forwards to the native
 * main-loop function, IsExitNeeded reports whether the process should end, and ExitGame asks the
 * library to end the game with a test-mode flag. InitDllFunc and DisposeDllFunc set and clear the
 * three delegate fields.
 */
using System.Runtime.InteropServices;
using static ApmDll.Core;

namespace ApmDll
{
    /// <summary>
    /// APMから注入するフレームワークコアのクラス.
    /// </summary>
    public class Core
    {
        #region Dll delegate

        /// <summary>
        /// メインループ実行.
        /// </summary>
        private delegate void Core_execute();

        /// <summary>
        /// ゲーム終了.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Core_exitGame([MarshalAs(UnmanagedType.U1)] bool bTest);

        /// <summary>
        /// プロセス終了確認.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Core_isExitNeeded();

        #endregion

        #region Dll functions

        /// <summary>
        /// Core_execute.
        /// </summary>
        private static Core_execute _dll_func_Execute = null;

        /// <summary>
        /// Core_isExitNeeded.
        /// </summary>
        private static Core_isExitNeeded _dll_func_IsExitNeeded = null;

        /// <summary>
        /// Core_exitGame.
        /// </summary>
        private static Core_exitGame _dll_func_ExitGame = null;

        #endregion

        #region APM Functions

        /// <summary>
        ///  Interfaceの初期化 delegateを登録します.
        /// </summary>
        /// <param name="apm_dll_mgr">DLLの復帰値を管理するオブジェクト.</param>
        public static void InitDllFunc(DllManager apm_dll_mgr)
        {
            // Each field stays null when the manager does not supply that function type.
            _dll_func_Execute = apm_dll_mgr.GetDelegate<Core_execute>();
            _dll_func_IsExitNeeded = apm_dll_mgr.GetDelegate<Core_isExitNeeded>();
            _dll_func_ExitGame = apm_dll_mgr.GetDelegate<Core_exitGame>();
        }

        /// <summary>
        ///  Interfaceのdisposeを行います. 各 delegateにnullをセットすることで解放させます.
        /// </summary>
        public static void DisposeDllFunc()
        {
            // Once the fields are cleared, Execute does nothing, IsExitNeeded returns false and
            // ExitGame returns true.
            _dll_func_Execute = null;
            _dll_func_IsExitNeeded = null;
            _dll_func_ExitGame = null;
        }

        /// <summary>
        ///  DLLのメインループを実行します.
        /// </summary>
        public static void Execute()
        {
            // Without the function, Execute does nothing at all. A loop that calls it each frame
            // then gets no native work done.
            if (_dll_func_Execute != null)
            {
                _dll_func_Execute();
            }
        }

        /// <summary>
        ///  プロセス終了確認.
        /// </summary>
        /// <return>終了する場合はtrue.</return>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsExitNeeded()
        {
            // The fallback is false, so a loop that waits on this check never ends because of it
            // while the function is missing.
            return _dll_func_IsExitNeeded != null && _dll_func_IsExitNeeded();
        }

        /// <summary>
        ///  ゲームを終了します.
        /// </summary>
        /// <param name="bTest">テストモードかどうか.</param>
        /// <returns>終了処理を受け付けた場合true.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool ExitGame([MarshalAs(UnmanagedType.U1)] bool bTest)
        {
            // Unlike the other boolean wrappers here, a missing function yields true, so the exit
            // request is reported as accepted. bTest is forwarded as given.
            return _dll_func_ExitGame == null || _dll_func_ExitGame(bTest);
        }

        #endregion
    }
}
