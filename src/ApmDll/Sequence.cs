/*
 * Wraps the platform library's play sequence: BeginPlay, ContinuePlay and EndPlay report a play's
 * start, continue and end with the accounting records, GetBookkeeping points at the play counts
 * and ClearBackup clears them. Without a function the calls return false or a zero pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace ApmDll
{
    /// <summary>
    /// APMから注入するプレイシーケンスのクラス.
    /// </summary>
    public class Sequence
    {
        /// <summary>
        /// Filled by the native play calls through their ref err argument. The wrappers never set
        /// it themselves, so an absent function leaves the caller's value as it was.
        /// </summary>
        public enum SequencePlayErrorId
        {
            None,
            NotEnoughCredit,
            AlreadyPlaying,
            NotPlaying,
        }

        /// <summary>
        /// Passed by value. U1 makes the bool a single byte, so the record is a 4-byte code and a
        /// 1-byte flag, padded to 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SequenceAccountingBegin
        {
            public uint AccountingBeginKindCode;
            [MarshalAs(UnmanagedType.U1)] public bool AccountingBeginValid;
        }

        /// <summary>
        /// Follows the same rule as the begin record: two 4-byte fields, then a 1-byte flag, padded
        /// to 12 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SequenceAccountingEnd
        {
            public uint AccountingEndKindCode;
            public uint AccountingEndItemCount;
            [MarshalAs(UnmanagedType.U1)] public bool AccountingEndValid;
        }

        /// <summary>
        /// One 32-bit count in sequential layout, 4 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SequenceBookkeeping
        {
            public uint NumberOfGames;
        }

        #region Dll delegate

        /// <summary>
        /// cost and aime_id go by value; only err is written back to the caller.
        /// </summary>
        private delegate bool Sequence_beginPlay(SequenceAccountingBegin accounting, uint aime_id, ref SequencePlayErrorId err, uint cost);
        private delegate bool Sequence_continuePlay(SequenceAccountingBegin begin, SequenceAccountingEnd end, ref SequencePlayErrorId err, uint cost);
        private delegate bool Sequence_endPlay(SequenceAccountingEnd accounting, ref SequencePlayErrorId err);
        private delegate IntPtr Sequence_getBookkeeping();
        private delegate bool Sequence_clearBackup();

        #endregion

        #region Dll functions

        /// <summary>
        /// Null until InitDllFunc binds them and again after DisposeDllFunc, and each wrapper
        /// checks its own field first.
        /// </summary>
        private static Sequence_beginPlay _dll_func_BeginPlay = null;
        private static Sequence_continuePlay _dll_func_ContinuePlay = null;
        private static Sequence_endPlay _dll_func_EndPlay = null;
        private static Sequence_getBookkeeping _dll_func_GetBookkeeping = null;
        private static Sequence_clearBackup _dll_func_ClearBackup = null;

        #endregion

        #region APM Functions

        public static void InitDllFunc(DllManager apm_dll_mgr)
        {
            _dll_func_BeginPlay = apm_dll_mgr.GetDelegate<Sequence_beginPlay>();
            _dll_func_ContinuePlay = apm_dll_mgr.GetDelegate<Sequence_continuePlay>();
            _dll_func_EndPlay = apm_dll_mgr.GetDelegate<Sequence_endPlay>();
            _dll_func_GetBookkeeping = apm_dll_mgr.GetDelegate<Sequence_getBookkeeping>();
            _dll_func_ClearBackup = apm_dll_mgr.GetDelegate<Sequence_clearBackup>();
        }

        public static void DisposeDllFunc()
        {
            _dll_func_BeginPlay = null;
            _dll_func_ContinuePlay = null;
            _dll_func_EndPlay = null;
            _dll_func_GetBookkeeping = null;
            _dll_func_ClearBackup = null;
        }

        /// <summary>
        /// Returns false with err unchanged when unbound. For example, err starting at None with no
        /// function gives false and err still None, so err alone does not explain a false result.
        /// </summary>
        public static bool BeginPlay(SequenceAccountingBegin accounting, uint aime_id, ref SequencePlayErrorId err, uint cost)
        {
            return _dll_func_BeginPlay != null && _dll_func_BeginPlay(accounting, aime_id, ref err, cost);
        }

        /// <summary>
        /// Both records are copied by value into the call, so nothing the native side changes in
        /// them comes back.
        /// </summary>
        public static bool ContinuePlay(SequenceAccountingBegin begin, SequenceAccountingEnd end, ref SequencePlayErrorId err, uint cost)
        {
            return _dll_func_ContinuePlay != null && _dll_func_ContinuePlay(begin, end, ref err, cost);
        }

        public static bool EndPlay(SequenceAccountingEnd accounting, ref SequencePlayErrorId err)
        {
            return _dll_func_EndPlay != null && _dll_func_EndPlay(accounting, ref err);
        }

        /// <summary>
        /// Returns IntPtr.Zero when unbound, so test for it before reading a SequenceBookkeeping
        /// from the pointer.
        /// </summary>
        public static IntPtr GetBookkeeping()
        {
            return _dll_func_GetBookkeeping != null ? _dll_func_GetBookkeeping() : IntPtr.Zero;
        }

        /// <summary>
        /// False both when the library reports failure and when no function is bound.
        /// </summary>
        public static bool ClearBackup()
        {
            return _dll_func_ClearBackup != null && _dll_func_ClearBackup();
        }

        #endregion
    }
}
