/*
 * Wraps the platform library's operator settings: the matching group, the fixed-title and
 * advertise-sound switches and the closing times. Each getter fills its ref argument and returns
 * true, or returns false and leaves it alone when the function is absent.
 */
using System.Runtime.InteropServices;

namespace ApmDll
{
    /// <summary>
    /// APMから注入するシステム設定のクラス.
    /// </summary>
    public class ApmSystemSetting
    {
        /// <summary>
        /// No CharSet is given, so the default ANSI setting marshals Alphabet as one byte, and
        /// Number then starts at offset 4 after padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MatchingGroup
        {
            public char Alphabet;
            public uint Number;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ClosingTimes
        {
            /// <summary>
            /// Exactly seven 32-bit values are marshalled. The array is null until a native call
            /// fills it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public uint[] Times;
        }

        #region Dll delegate

        /// <summary>
        /// Each getter writes through its ref argument and reports success by its return. The bool
        /// parameters and returns carry no MarshalAs, so they use the default 4-byte Boolean
        /// marshalling.
        /// </summary>
        private delegate bool ApmSystemSetting_getMatchingGroup(ref MatchingGroup group);
        private delegate bool ApmSystemSetting_getFixedTitle(ref bool fixed_title);
        private delegate bool ApmSystemSetting_getAdvertizeSound(ref bool enable);
        private delegate bool ApmSystemSetting_getClosingTimes(ref ClosingTimes times);
        private delegate bool ApmSystemSetting_getTimeToClosingTime(ref uint seconds);

        #endregion

        #region Dll functions

        /// <summary>
        /// These stay null before InitDllFunc and after DisposeDllFunc, and each wrapper tests its
        /// field before calling.
        /// </summary>
        private static ApmSystemSetting_getMatchingGroup _dll_func_GetMatchingGroup = null;
        private static ApmSystemSetting_getFixedTitle _dll_func_GetFixedTitle = null;
        private static ApmSystemSetting_getAdvertizeSound _dll_func_GetAdvertizeSound = null;
        private static ApmSystemSetting_getClosingTimes _dll_func_GetClosingTimes = null;
        private static ApmSystemSetting_getTimeToClosingTime _dll_func_GetTimeToClosingTime = null;

        #endregion

        #region APM Functions

        /// <summary>
        /// Binds all five functions, and a later call replaces them.
        /// </summary>
        public static void InitDllFunc(DllManager apm_dll_mgr)
        {
            _dll_func_GetMatchingGroup = apm_dll_mgr.GetDelegate<ApmSystemSetting_getMatchingGroup>();
            _dll_func_GetFixedTitle = apm_dll_mgr.GetDelegate<ApmSystemSetting_getFixedTitle>();
            _dll_func_GetAdvertizeSound = apm_dll_mgr.GetDelegate<ApmSystemSetting_getAdvertizeSound>();
            _dll_func_GetClosingTimes = apm_dll_mgr.GetDelegate<ApmSystemSetting_getClosingTimes>();
            _dll_func_GetTimeToClosingTime = apm_dll_mgr.GetDelegate<ApmSystemSetting_getTimeToClosingTime>();
        }

        public static void DisposeDllFunc()
        {
            _dll_func_GetMatchingGroup = null;
            _dll_func_GetFixedTitle = null;
            _dll_func_GetAdvertizeSound = null;
            _dll_func_GetClosingTimes = null;
            _dll_func_GetTimeToClosingTime = null;
        }

        /// <summary>
        /// &amp;&amp; short-circuits, so an absent function is never called and group keeps its
        /// prior value. For example, a default group still holds Alphabet zero and Number 0 after a
        /// false return.
        /// </summary>
        public static bool GetMatchingGroup(ref MatchingGroup group)
        {
            return _dll_func_GetMatchingGroup != null && _dll_func_GetMatchingGroup(ref group);
        }

        public static bool GetFixedTitle(ref bool fixed_title)
        {
            return _dll_func_GetFixedTitle != null && _dll_func_GetFixedTitle(ref fixed_title);
        }

        public static bool GetAdvertizeSound(ref bool enable)
        {
            return _dll_func_GetAdvertizeSound != null && _dll_func_GetAdvertizeSound(ref enable);
        }

        /// <summary>
        /// On false, times.Times may still be null, so index into it only after a true result.
        /// </summary>
        public static bool GetClosingTimes(ref ClosingTimes times)
        {
            return _dll_func_GetClosingTimes != null && _dll_func_GetClosingTimes(ref times);
        }

        /// <summary>
        /// seconds keeps the caller's value when false is returned. A caller that starts from 0
        /// therefore cannot tell 0 seconds from no answer without checking the result.
        /// </summary>
        public static bool GetTimeToClosingTime(ref uint seconds)
        {
            return _dll_func_GetTimeToClosingTime != null && _dll_func_GetTimeToClosingTime(ref seconds);
        }

        #endregion
    }
}
