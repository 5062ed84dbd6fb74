/*
 * Wraps the platform library's card reader: Start begins a read, IsBusy/HasResult/HasConfirm/
 * HasError report its progress, GetConfirm and AcceptConfirm/Cancel answer a database question,
 * GetAccessCode and GetAimeId give the card's access code and id, and the LED calls show the
 * outcome. Absent functions report no reader, no result and failure.
 */
using System.Runtime.InteropServices;

namespace ApmDll
{
    /// <summary>
    /// APMから注入するAIMEのクラス.
    /// </summary>
    public class Aime
    {
        /// <summary>
        /// Result of GetConfirm. None is also what the wrapper returns when no function is bound,
        /// so None alone cannot tell an absent function from no pending question.
        /// </summary>
        public enum AimeConfirm
        {
            None,
            FeliCaDB,
            AimeDB,
        }

        /// <summary>
        /// Result of GetErrorCategory. As with AimeConfirm, None comes back both from the library
        /// and when its function is absent.
        /// </summary>
        public enum AimeErrorCategory
        {
            None,
            Warning,
            Network,
            Fatal,
        }

        /// <summary>
        /// Sequential layout lets the marshaller copy the native record field by field into this
        /// struct when it is passed by ref to GetAccessCode.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct AccessCode
        {
            /// <summary>
            /// SizeConst fixes the marshalled array at exactly 10 bytes. The field stays null in a
            /// default struct until a native call fills it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public byte[] Values;

            /// <summary>
            /// The access code as its digits, two per byte.
            /// </summary>
            public string ValuesStr()
            {
                // A struct that was never filled has a null array, which gives an empty string
                // rather than an exception.
                if (Values == null) { return ""; }
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Each byte is written as two uppercase hex digits, so 0x12 gives 12 and 0x0A
                // gives 0A. A filled 10-byte array therefore yields 20 characters.
                foreach (byte b in Values) { sb.Append(b.ToString("X2")); }
                return sb.ToString();
            }
        }

        #region Dll delegate

        /// <summary>
        /// There is one delegate type per native function, and each type is the type argument
        /// InitDllFunc passes to GetDelegate. Calls go through the delegate as is, so each
        /// signature must match its native function.
        /// </summary>
        private delegate bool Aime_start();
        private delegate bool Aime_cancel();
        private delegate bool Aime_isBusy();
        private delegate bool Aime_isDBAlive();
        private delegate bool Aime_isReaderDetected();
        private delegate bool Aime_isMobile();
        private delegate bool Aime_hasResult();
        private delegate bool Aime_hasConfirm();
        private delegate bool Aime_hasError();
        private delegate AimeConfirm Aime_getConfirm();
        private delegate bool Aime_acceptConfirm();
        private delegate AimeErrorCategory Aime_getErrorCategory();
        /// <summary>
        /// The struct goes by ref so the native function can write its 10 bytes into the caller's
        /// variable.
        /// </summary>
        private delegate bool Aime_getAccessCode(ref AccessCode code);
        private delegate bool Aime_getAimeId(ref uint id);
        private delegate void Aime_setLedError();
        private delegate void Aime_setLedSuccess();

        #endregion

        #region Dll functions

        /// <summary>
        /// All sixteen fields start null and stay null until InitDllFunc runs. Each public wrapper
        /// tests its own field, so a call made before then returns the fallback instead of
        /// throwing.
        /// </summary>
        private static Aime_start _dll_func_Start = null;
        private static Aime_cancel _dll_func_Cancel = null;
        private static Aime_isBusy _dll_func_IsBusy = null;
        private static Aime_isDBAlive _dll_func_IsDBAlive = null;
        private static Aime_isReaderDetected _dll_func_IsReaderDetected = null;
        private static Aime_isMobile _dll_func_IsMobile = null;
        private static Aime_hasResult _dll_func_HasResult = null;
        private static Aime_hasConfirm _dll_func_HasConfirm = null;
        private static Aime_hasError _dll_func_HasError = null;
        private static Aime_getConfirm _dll_func_GetConfirm = null;
        private static Aime_acceptConfirm _dll_func_AcceptConfirm = null;
        private static Aime_getErrorCategory _dll_func_GetErrorCategory = null;
        private static Aime_getAccessCode _dll_func_GetAccessCode = null;
        private static Aime_getAimeId _dll_func_GetAimeId = null;
        private static Aime_setLedError _dll_func_SetLedError = null;
        private static Aime_setLedSuccess _dll_func_SetLedSuccess = null;

        #endregion

        #region APM Functions

        /// <summary>
        /// Binds every field from the given manager in one pass, and calling it again replaces all
        /// sixteen. A null handed back for one type disables only that one wrapper.
        /// </summary>
        public static void InitDllFunc(DllManager apm_dll_mgr)
        {
            _dll_func_Start = apm_dll_mgr.GetDelegate<Aime_start>();
            _dll_func_Cancel = apm_dll_mgr.GetDelegate<Aime_cancel>();
            _dll_func_IsBusy = apm_dll_mgr.GetDelegate<Aime_isBusy>();
            _dll_func_IsDBAlive = apm_dll_mgr.GetDelegate<Aime_isDBAlive>();
            _dll_func_IsReaderDetected = apm_dll_mgr.GetDelegate<Aime_isReaderDetected>();
            _dll_func_IsMobile = apm_dll_mgr.GetDelegate<Aime_isMobile>();
            _dll_func_HasResult = apm_dll_mgr.GetDelegate<Aime_hasResult>();
            _dll_func_HasConfirm = apm_dll_mgr.GetDelegate<Aime_hasConfirm>();
            _dll_func_HasError = apm_dll_mgr.GetDelegate<Aime_hasError>();
            _dll_func_GetConfirm = apm_dll_mgr.GetDelegate<Aime_getConfirm>();
            _dll_func_AcceptConfirm = apm_dll_mgr.GetDelegate<Aime_acceptConfirm>();
            _dll_func_GetErrorCategory = apm_dll_mgr.GetDelegate<Aime_getErrorCategory>();
            _dll_func_GetAccessCode = apm_dll_mgr.GetDelegate<Aime_getAccessCode>();
            _dll_func_GetAimeId = apm_dll_mgr.GetDelegate<Aime_getAimeId>();
            _dll_func_SetLedError = apm_dll_mgr.GetDelegate<Aime_setLedError>();
            _dll_func_SetLedSuccess = apm_dll_mgr.GetDelegate<Aime_setLedSuccess>();
        }

        /// <summary>
        /// Clears every binding, so all wrappers go back to their fallback results until
        /// InitDllFunc runs again.
        /// </summary>
        public static void DisposeDllFunc()
        {
            _dll_func_Start = null;
            _dll_func_Cancel = null;
            _dll_func_IsBusy = null;
            _dll_func_IsDBAlive = null;
            _dll_func_IsReaderDetected = null;
            _dll_func_IsMobile = null;
            _dll_func_HasResult = null;
            _dll_func_HasConfirm = null;
            _dll_func_HasError = null;
            _dll_func_GetConfirm = null;
            _dll_func_AcceptConfirm = null;
            _dll_func_GetErrorCategory = null;
            _dll_func_GetAccessCode = null;
            _dll_func_GetAimeId = null;
            _dll_func_SetLedError = null;
            _dll_func_SetLedSuccess = null;
        }

        /// <summary>
        /// The bool wrappers use &amp;&amp; so the native function is called only when bound. When
        /// it is absent the answer is false, so Start then reports that no read began.
        /// </summary>
        public static bool Start() { return _dll_func_Start != null && _dll_func_Start(); }

        public static bool Cancel() { return _dll_func_Cancel != null && _dll_func_Cancel(); }

        public static bool IsBusy() { return _dll_func_IsBusy != null && _dll_func_IsBusy(); }

        public static bool IsDBAlive() { return _dll_func_IsDBAlive != null && _dll_func_IsDBAlive(); }

        public static bool IsReaderDetected() { return _dll_func_IsReaderDetected != null && _dll_func_IsReaderDetected(); }

        public static bool IsMobile() { return _dll_func_IsMobile != null && _dll_func_IsMobile(); }

        public static bool HasResult() { return _dll_func_HasResult != null && _dll_func_HasResult(); }

        public static bool HasConfirm() { return _dll_func_HasConfirm != null && _dll_func_HasConfirm(); }

        public static bool HasError() { return _dll_func_HasError != null && _dll_func_HasError(); }

        public static AimeConfirm GetConfirm() { return _dll_func_GetConfirm != null ? _dll_func_GetConfirm() : AimeConfirm.None; }

        public static bool AcceptConfirm() { return _dll_func_AcceptConfirm != null && _dll_func_AcceptConfirm(); }

        public static AimeErrorCategory GetErrorCategory() { return _dll_func_GetErrorCategory != null ? _dll_func_GetErrorCategory() : AimeErrorCategory.None; }

        /// <summary>
        /// When unbound, this returns false and leaves code untouched, so Values may still be null.
        /// Check the result before using ValuesStr, which then gives an empty string.
        /// </summary>
        public static bool GetAccessCode(ref AccessCode code) { return _dll_func_GetAccessCode != null && _dll_func_GetAccessCode(ref code); }

        /// <summary>
        /// The same rule as GetAccessCode applies: on false, id keeps whatever the caller set, for
        /// example 0 if it started from 0.
        /// </summary>
        public static bool GetAimeId(ref uint id) { return _dll_func_GetAimeId != null && _dll_func_GetAimeId(ref id); }

        /// <summary>
        /// The LED calls return nothing, so an absent function is silent and the caller cannot tell
        /// whether the LED changed.
        /// </summary>
        public static void SetLedError() { if (_dll_func_SetLedError != null) { _dll_func_SetLedError(); } }

        public static void SetLedSuccess() { if (_dll_func_SetLedSuccess != null) { _dll_func_SetLedSuccess(); } }

        #endregion
    }
}
