/*
 * Wraps the platform library's coin and credit functions: credit counts and coin ratios, game-cost
 * checks and payment, free-play state, a display string, and a coin-in callback. InitDllFunc fills
 * the static delegate fields from the DllManager and DisposeDllFunc clears them. When a function
 * is missing, the counts return 0 and IsFreePlay returns false. IsZero, IsGameCostEnough and
 * PayGameCost return true instead, so without the library the game sees zero credit yet its cost
 * checks and payments report success. The bool a HookFunc callback returns decides whether the
 * library's own credit-adding step still runs.
 */
using System.Runtime.InteropServices;
using static ApmDll.Credit;

namespace ApmDll
{
    /// <summary>
    /// APMからのクレジット取得API.
    /// </summary>
    public class Credit
    {
        #region Enum Definitions

        /// <summary>
        /// クレジット変動時の効果音を定義した列挙体.
        /// </summary>
        public enum CreditSound
        {
            /// <summary>
            /// 効果音なし.
            /// </summary>
            None,

            /// <summary>
            /// コイン音.
            /// </summary>
            Coin,

            /// <summary>
            /// クレジット音.
            /// </summary>
            Credit,
        }

        #endregion // Enum Definitions

        #region Dll delegate

        /// <summary>
        /// クレジット増加用コールバック関数.
        /// </summary>
        /// <param name="sound"> クレジット加算時に発行される効果音.</param>
        /// <returns>trueで既存の加算処理の動作.falseで既存の加算処理停止.</returns>
        public delegate bool HookFunc(CreditSound sound);

        /// <summary>
        /// 加算可能なコイン枚数取得.
        /// </summary>
        private delegate uint Credit_getAddableCoin();

        /// <summary>
        /// 枚数値取得.
        /// </summary>
        private delegate uint Credit_getCoinMultipliers();

        /// <summary>
        /// 枚数値取得.
        /// </summary>
        private delegate uint Credit_getCoinToCredit();

        /// <summary>
        /// クレジット枚数取得.
        /// </summary>
        private delegate uint Credit_getCredit();

        /// <summary>
        /// 残数取得.
        /// </summary>
        private delegate uint Credit_getRemain();

        /// <summary>
        /// フリープレイ判定.
        /// </summary>
        private delegate bool Credit_isFreePlay();

        /// <summary>
        /// クレジット消費可能判定.
        /// </summary>
        private delegate bool Credit_isGameCostEnough(ulong count);

        /// <summary>
        /// クレジット0判定.
        /// </summary>
        private delegate bool Credit_isZero();

        /// <summary>
        /// クレジット消費処理.
        /// </summary>
        private delegate bool Credit_payGameCost(ulong count);

        /// <summary>
        /// コールバック関数の解除.
        /// </summary>
        private delegate void Credit_resetCoinInHook();

        /// <summary>
        /// コールバック関数の登録.
        /// </summary>
        private delegate void Credit_setCoinInHook(HookFunc hook);

        /// <summary>
        /// クレジットを文字列化.
        /// </summary>
        private delegate nint Credit_toString();

        #endregion

        #region Dll functions

        /// <summary>
        /// Credit_setCoinInHook.
        /// </summary>
        private static Credit_setCoinInHook _dll_func_SetCoinInHook = null;

        /// <summary>
        /// Credit_resetCoinInHook.
        /// </summary>
        private static Credit_resetCoinInHook _dll_func_ResetCoinInHook = null;

        /// <summary>
        /// Credit_isFreePlay.
        /// </summary>
        private static Credit_isFreePlay _dll_func_IsFreePlay = null;

        /// <summary>
        /// Credit_getCoinMultipliers.
        /// </summary>
        private static Credit_getCoinMultipliers _dll_func_GetCoinMultipliers = null;

        /// <summary>
        /// Credit_getCoinToCredit.
        /// </summary>
        private static Credit_getCoinToCredit _dll_func_GetCoinToCredit = null;

        /// <summary>
        /// Credit_getCredit.
        /// </summary>
        private static Credit_getCredit _dll_func_GetCredit = null;

        /// <summary>
        /// Credit_getRemain.
        /// </summary>
        private static Credit_getRemain _dll_func_GetRemain = null;

        /// <summary>
        /// Credit_isZero.
        /// </summary>
        private static Credit_isZero _dll_func_IsZero = null;

        /// <summary>
        /// Credit_getAddableCoin.
        /// </summary>
        private static Credit_getAddableCoin _dll_func_GetAddableCoin = null;

        /// <summary>
        /// Credit_isGameCostEnough.
        /// </summary>
        private static Credit_isGameCostEnough _dll_func_IsGameCostEnough = null;

        /// <summary>
        /// Credit_payGameCost.
        /// </summary>
        private static Credit_payGameCost _dll_func_PayGameCost = null;

        /// <summary>
        /// Credit_toString.
        /// </summary>
        private static Credit_toString _dll_func_CreditToString = null;

        #endregion

        #region APM Functions

        /// <summary>
        ///  Interfaceの初期化 delegateを登録します.
        /// </summary>
        /// <param name="apm_dll_mgr">DLLの復帰値を管理するオブジェクト.</param>
        public static void InitDllFunc(DllManager apm_dll_mgr)
        {
            // Lookups go by delegate type; any function the manager lacks leaves its field null.
            _dll_func_SetCoinInHook = apm_dll_mgr.GetDelegate<Credit_setCoinInHook>();
            _dll_func_ResetCoinInHook = apm_dll_mgr.GetDelegate<Credit_resetCoinInHook>();
            _dll_func_IsFreePlay = apm_dll_mgr.GetDelegate<Credit_isFreePlay>();
            _dll_func_GetCoinMultipliers = apm_dll_mgr.GetDelegate<Credit_getCoinMultipliers>();
            _dll_func_GetCoinToCredit = apm_dll_mgr.GetDelegate<Credit_getCoinToCredit>();
            _dll_func_GetCredit = apm_dll_mgr.GetDelegate<Credit_getCredit>();
            _dll_func_GetRemain = apm_dll_mgr.GetDelegate<Credit_getRemain>();
            _dll_func_IsZero = apm_dll_mgr.GetDelegate<Credit_isZero>();
            _dll_func_GetAddableCoin = apm_dll_mgr.GetDelegate<Credit_getAddableCoin>();
            _dll_func_IsGameCostEnough = apm_dll_mgr.GetDelegate<Credit_isGameCostEnough>();
            _dll_func_PayGameCost = apm_dll_mgr.GetDelegate<Credit_payGameCost>();
            _dll_func_CreditToString = apm_dll_mgr.GetDelegate<Credit_toString>();
            _dll_func_IsGameCostEnough = apm_dll_mgr.GetDelegate<Credit_isGameCostEnough>();
        }

        /// <summary>
        ///  Interfaceのdisposeを行います. 各 delegateにnullをセットすることで解放させます
        /// </summary>
        public static void DisposeDllFunc()
        {
            // After clearing, the wrappers fall back as described for missing functions, until
            // InitDllFunc runs again.
            _dll_func_SetCoinInHook = null;
            _dll_func_ResetCoinInHook = null;
            _dll_func_IsFreePlay = null;
            _dll_func_GetCoinMultipliers = null;
            _dll_func_GetCoinToCredit = null;
            _dll_func_GetCredit = null;
            _dll_func_GetRemain = null;
            _dll_func_IsZero = null;
            _dll_func_GetAddableCoin = null;
            _dll_func_IsGameCostEnough = null;
            _dll_func_PayGameCost = null;
            _dll_func_CreditToString = null;
            _dll_func_IsGameCostEnough = null;
        }

        /// <summary>
        ///  クレジット加算用のコールバック関数を登録します.
        /// </summary>
        /// <param name="hook"> コールバック関数.</param>
        public static void SetCoinInHook(HookFunc hook)
        {
            // The hook delegate is handed to native code, but this class keeps no reference to it.
            // The caller must hold its own reference for as long as the hook is registered, or the
            // garbage collector may reclaim it.
            if (_dll_func_SetCoinInHook != null)
            {
                _dll_func_SetCoinInHook(hook);
            }
        }

        /// <summary>
        ///  クレジット加算用のコールバック関数を解除します.
        /// </summary>
        public static void ResetCoinInHook()
        {
            // This does nothing when the function is missing, so in that case it does not clear a
            // hook registered earlier.
            if (_dll_func_ResetCoinInHook != null)
            {
                _dll_func_ResetCoinInHook();
            }
        }

        /// <summary>
        ///  現在のクレジットがフリープレイ状態を判定する関数.
        /// </summary>
        /// <returns>フリープレイならtrueを返す.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsFreePlay()
        {
            // The && short-circuits, so free play reads as off whenever the function is missing.
            return _dll_func_IsFreePlay != null && _dll_func_IsFreePlay();
        }

        /// <summary>
        ///  各枚数値を取得する関数.
        /// </summary>
        /// <returns>枚数.</returns>
        public static uint GetCoinMultipliers()
        {
            // The null check decides between the native value and the fallback below.
            if (_dll_func_GetCoinMultipliers != null)
            {
                return _dll_func_GetCoinMultipliers();
            }
            // The fallback is 0. A caller that divides by this value, or by GetCoinToCredit, must
            // handle zero.
            return 0;
        }

        /// <summary>
        ///  各枚数値を取得する関数.
        /// </summary>
        /// <returns>枚数.</returns>
        public static uint GetCoinToCredit()
        {
            // The null check decides between the native value and the fallback below.
            if (_dll_func_GetCoinToCredit != null)
            {
                return _dll_func_GetCoinToCredit();
            }
            // The fallback is 0, the same as GetCoinMultipliers.
            return 0;
        }

        /// <summary>
        ///  クレジット枚数を取得する関数.
        /// </summary>
        /// <returns>
        /// クレジット枚数を返します.
        /// </returns>
        public static uint GetCredit()
        {
            // The null check decides between the native credit count and the fallback below.
            if (_dll_func_GetCredit != null)
            {
                return _dll_func_GetCredit();
            }
            // Zero credits without the function, which matches IsZero returning true in the same
            // case.
            return 0;
        }

        /// <summary>
        ///  残数取得.
        /// </summary>
        /// <returns>
        /// 残数を返します.
        /// </returns>
        public static uint GetRemain()
        {
            // The null check decides between the native remaining count and the fallback below.
            if (_dll_func_GetRemain != null)
            {
                return _dll_func_GetRemain();
            }
            // The fallback is 0.
            return 0;
        }

        /// <summary>
        ///  クレジット0判定.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsZero()
        {
            // Uses || so that a missing function yields true, consistent with GetCredit returning
            // 0.
            return _dll_func_IsZero == null || _dll_func_IsZero();
        }

        /// <summary>
        ///  加算可能なコイン枚数取得.
        /// </summary>
        /// <returns>
        /// 加算可能なコイン枚数を返します.
        /// </returns>
        public static uint GetAddableCoin()
        {
            // The null check decides between the native count and the fallback below.
            if (_dll_func_GetAddableCoin != null)
            {
                return _dll_func_GetAddableCoin();
            }
            // The fallback is 0, meaning no coins can be added.
            return 0;
        }

        /// <summary>
        ///  クレジット消費可能判定.
        /// </summary>
        /// <param name="count">消費判定を行うクレジットの数値.</param>
        /// <returns>クレジット消費できる場合はtrue.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsGameCostEnough(ulong count)
        {
            // A missing function returns true, so the cost check passes even though GetCredit
            // reports 0. For example, IsGameCostEnough(1) is true with no library present.
            return _dll_func_IsGameCostEnough == null || _dll_func_IsGameCostEnough(count);
        }

        /// <summary>
        ///  クレジット消費処理.
        /// </summary>
        /// <param name="count">消費するクレジットの数値.</param>
        /// <returns>正しく処理を呼び出せた場合はtrue.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool PayGameCost(ulong count)
        {
            // Returns true without the function, and no credit is deducted because no native call
            // is made. count is forwarded unchanged.
            return _dll_func_PayGameCost == null || _dll_func_PayGameCost(count);
        }

        /// <summary>
        ///  現在の表示クレジット、1クレジットの枚数を表す文字列を取得します.
        /// </summary>
        /// <returns>数値を整形した文字列.</returns>
        public static string GetCreditToString()
        {
            // Reads the pointer as a null-terminated UTF-16 string. Marshal.PtrToStringUni returns
            // null for IntPtr.Zero, so this returns null when the function is missing, and it does
            // not go through Apm3Util like the Auth getters.
            return Marshal.PtrToStringUni(CreditToString());
        }

        /// <summary>
        ///  クレジットを文字列化.
        /// </summary>
        private static System.IntPtr CreditToString()
        {
            // Returns IntPtr.Zero when the function is absent, which GetCreditToString turns into
            // null.
            if (_dll_func_CreditToString != null)
            {
                return _dll_func_CreditToString();
            }
            return System.IntPtr.Zero;
        }

        #endregion
    }
}
