/*
 * Wraps the platform library's authentication and location queries behind static methods.
 * InitDllFunc fills twelve static delegate fields from the DllManager, and DisposeDllFunc sets
 * them all back to null. Between those two calls, each public getter invokes its delegate when it
 * is present and otherwise returns a fixed fallback value. String queries go in two steps: a
 * private helper returns the native pointer, or IntPtr.Zero when the delegate is absent, and the
 * public method passes that pointer to Apm3Util.GetIntptrString. The class keeps no state besides
 * the delegate fields, so calls made before InitDllFunc or after DisposeDllFunc reach only the
 * fallbacks.
 */
using System.Runtime.InteropServices;
using static ApmDll.Auth;

namespace ApmDll
{
    /// <summary>
    /// APMからAuthの呼び出しを行うクラス.
    /// </summary>
    public class Auth
    {
        #region Dll delegate

        /// <summary>
        /// AbaasGS.Server.Name取得.
        /// </summary>
        private delegate nint AllnetAuth_getAbaasGsServerName();

        /// <summary>
        /// AbaasLink.Server.Name取得.
        /// </summary>
        private delegate nint AllnetAuth_getAbaasLinkServerName();

        /// <summary>
        /// 国コード取得.
        /// </summary>
        private delegate nint AllnetAuth_getCountryCode();

        /// <summary>
        /// Location.Id取得.
        /// </summary>
        private delegate uint AllnetAuth_getLocationId();

        /// <summary>
        /// Location name取得.
        /// </summary>
        private delegate nint AllnetAuth_getLocationName();

        /// <summary>
        /// Location nickname取得.
        /// </summary>
        private delegate nint AllnetAuth_getLocationNickname(int partIndex);

        /// <summary>
        /// Nicknameの数取得.
        /// </summary>
        private delegate int AllnetAuth_getLocationNicknamePartCount();

        /// <summary>
        /// リージョンコード取得.
        /// </summary>
        private delegate int AllnetAuth_getRegionCode();

        /// <summary>
        /// リージョン名取得.
        /// </summary>
        private delegate nint AllnetAuth_getRegionName(int partIndex);

        /// <summary>
        /// Region nameの数取得.
        /// </summary>
        private delegate int AllnetAuth_getRegionNamePartCount();

        /// <summary>
        /// Mode判定.
        /// </summary>
        private delegate bool AllnetAuth_isDevelop();

        /// <summary>
        /// Auth状態確認.
        /// </summary>
        private delegate bool AllnetAuth_isGood();

        #endregion

        #region Dll functions

        /// <summary>
        /// AllnetAuth_getLocationNicknamePartCount.
        /// </summary>
        private static AllnetAuth_getLocationNicknamePartCount _dll_func_GetLocationNicknamePartCount = null;

        /// <summary>
        /// AllnetAuth_getRegionNamePartCount.
        /// </summary>
        private static AllnetAuth_getRegionNamePartCount _dll_func_GetRegionNamePartCount = null;

        /// <summary>
        /// AllnetAuth_isGood.
        /// </summary>
        private static AllnetAuth_isGood _dll_func_IsGood = null;

        /// <summary>
        /// AllnetAuth_isDevelop.
        /// </summary>
        private static AllnetAuth_isDevelop _dll_func_IsDevelop = null;

        /// <summary>
        /// AllnetAuth_getLocationId.
        /// </summary>
        private static AllnetAuth_getLocationId _dll_func_GetLocationId = null;

        /// <summary>
        /// AllnetAuth_getRegionCode.
        /// </summary>
        private static AllnetAuth_getRegionCode _dll_func_GetRegionCode = null;

        /// <summary>
        /// AllnetAuth_getAbaasGsServerName.
        /// </summary>
        private static AllnetAuth_getAbaasGsServerName _dll_func_AbaasGsServerName = null;

        /// <summary>
        /// AllnetAuth_getAbaasLinkServerName.
        /// </summary>
        private static AllnetAuth_getAbaasLinkServerName _dll_func_AbaasLinkServerName = null;

        /// <summary>
        /// AllnetAuth_getLocationName.
        /// </summary>
        private static AllnetAuth_getLocationName _dll_func_LocationName = null;

        /// <summary>
        /// AllnetAuth_getLocationNickname.
        /// </summary>
        private static AllnetAuth_getLocationNickname _dll_func_LocationNickname = null;

        /// <summary>
        /// AllnetAuth_getRegionName.
        /// </summary>
        private static AllnetAuth_getRegionName _dll_func_RegionName = null;

        /// <summary>
        /// AllnetAuth_getCountryCode.
        /// </summary>
        private static AllnetAuth_getCountryCode _dll_func_CountryCode = null;

        #endregion

        #region APM Functions

        /// <summary>
        ///  Interfaceの初期化 delegateを登録します.
        /// </summary>
        /// <param name="apm_dll_mgr">DLLの復帰値を管理するオブジェクト.</param>
        public static void InitDllFunc(DllManager apm_dll_mgr)
        {
            // The manager receives nothing but the delegate type, so renaming a private delegate
            // or changing its signature changes what is requested. Any field left null here makes
            // its wrapper use the fallback instead of the native call.
            _dll_func_GetLocationNicknamePartCount = apm_dll_mgr.GetDelegate<AllnetAuth_getLocationNicknamePartCount>();
            _dll_func_GetRegionNamePartCount = apm_dll_mgr.GetDelegate<AllnetAuth_getRegionNamePartCount>();
            _dll_func_IsGood = apm_dll_mgr.GetDelegate<AllnetAuth_isGood>();
            _dll_func_IsDevelop = apm_dll_mgr.GetDelegate<AllnetAuth_isDevelop>();
            _dll_func_GetLocationId = apm_dll_mgr.GetDelegate<AllnetAuth_getLocationId>();
            _dll_func_GetRegionCode = apm_dll_mgr.GetDelegate<AllnetAuth_getRegionCode>();
            _dll_func_AbaasGsServerName = apm_dll_mgr.GetDelegate<AllnetAuth_getAbaasGsServerName>();
            _dll_func_AbaasLinkServerName = apm_dll_mgr.GetDelegate<AllnetAuth_getAbaasLinkServerName>();
            _dll_func_LocationName = apm_dll_mgr.GetDelegate<AllnetAuth_getLocationName>();
            _dll_func_LocationNickname = apm_dll_mgr.GetDelegate<AllnetAuth_getLocationNickname>();
            _dll_func_RegionName = apm_dll_mgr.GetDelegate<AllnetAuth_getRegionName>();
            _dll_func_CountryCode = apm_dll_mgr.GetDelegate<AllnetAuth_getCountryCode>();
        }

        /// <summary>
        ///  Interfaceのdisposeを行います. 各 delegateにnullをセットすることで解放させます
        /// </summary>
        public static void DisposeDllFunc()
        {
            // Setting the fields to null drops the references to the delegates. Afterwards every
            // getter in this class takes its fallback branch until InitDllFunc runs again.
            _dll_func_GetLocationNicknamePartCount = null;
            _dll_func_GetRegionNamePartCount = null;
            _dll_func_IsGood = null;
            _dll_func_IsDevelop = null;
            _dll_func_GetLocationId = null;
            _dll_func_GetRegionCode = null;
            _dll_func_AbaasGsServerName = null;
            _dll_func_AbaasLinkServerName = null;
            _dll_func_LocationName = null;
            _dll_func_LocationNickname = null;
            _dll_func_RegionName = null;
            _dll_func_CountryCode = null;
        }

        /// <summary>
        ///  LocationNicknamePartCount getter.
        /// </summary>
        /// <returns>>Nicknameの数.</returns>
        public static int GetLocationNicknamePartCount()
        {
            // The null check decides between the native count and the fixed default below.
            if (_dll_func_GetLocationNicknamePartCount != null)
            {
                return _dll_func_GetLocationNicknamePartCount();
            }
            // Without the native function the count is 2, so a caller looping over nickname parts
            // uses indices 0 and 1. Each of those then goes through GetLocationNickname and its
            // own fallback.
            return 2;
        }

        /// <summary>
        ///  RegionNamePartCount getter.
        /// </summary>
        /// <returns>>Region nameの数.</returns>
        public static int GetRegionNamePartCount()
        {
            // The null check decides between the native count and the fixed default below.
            if (_dll_func_GetRegionNamePartCount != null)
            {
                return _dll_func_GetRegionNamePartCount();
            }
            // Without the native function the count is 4, so a caller iterating indices 0 to 3
            // requests four parts from GetRegionName.
            return 4;
        }

        /// <summary>
        ///  Auth状態確認.
        /// </summary>
        /// <returns>Node取得状態.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsGood()
        {
            // The && short-circuits: when the delegate is missing, the native call is skipped and
            // the result is false.
            return _dll_func_IsGood != null && _dll_func_IsGood();
        }

        /// <summary>
        ///  Mode判定.
        /// </summary>
        /// <returns><c>true</c>, AbaasCore.Develop, <c>false</c> otherwise.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsDevelop()
        {
            // The && short-circuits, so this reports false (not develop mode) whenever the
            // function is missing.
            return _dll_func_IsDevelop != null && _dll_func_IsDevelop();
        }

        /// <summary>
        ///  Node情報取得.
        /// </summary>
        /// <returns>AbaasGS.Server.Name.</returns>
        public static string GetAbaasGsServerName()
        {
            // Combines the private pointer helper with Apm3Util.GetIntptrString. The pointer is
            // IntPtr.Zero when the function is absent, and the resulting string then depends
            // entirely on GetIntptrString.
            return Apm3Util.GetIntptrString(AbaasGsServerName());
        }

        /// <summary>
        ///  Node情報取得.
        /// </summary>
        /// <returns>AbaasLink.Server.Name.</returns>
        public static string GetAbaasLinkServerName()
        {
            // Same two-step path as GetAbaasGsServerName, through the AbaasLinkServerName helper.
            return Apm3Util.GetIntptrString(AbaasLinkServerName());
        }

        /// <summary>
        ///  Node情報取得.
        /// </summary>
        /// <returns>Location.Id.</returns>
        public static uint GetLocationId()
        {
            // The null check decides between the native id and the fixed default below.
            if (_dll_func_GetLocationId != null)
            {
                return _dll_func_GetLocationId();
            }
            // The fallback id is 1, not 0, so a caller cannot use 0 to detect that the function is
            // missing.
            return 1;
        }

        /// <summary>
        ///  Node情報取得.
        /// </summary>
        /// <returns>Location name.</returns>
        public static string GetLocationName()
        {
            // Reads the name through the LocationName helper; IntPtr.Zero is passed on when the
            // function is absent.
            return Apm3Util.GetIntptrString(LocationName());
        }

        /// <summary>
        ///  Location名取得.
        /// </summary>
        /// <param name="partIndex">Nicknameのインデックス.</param>
        /// <returns>Location.path.Nicknameローカライズ文字列.</returns>
        public static string GetLocationNickname(int partIndex)
        {
            // partIndex is forwarded unchanged and is not checked against
            // GetLocationNicknamePartCount here. Keeping it in range is the caller's job.
            return Apm3Util.GetIntptrString(LocationNickname(partIndex));
        }

        /// <summary>
        ///  リージョンコード取得します.
        /// </summary>
        /// <returns>リージョン情報コード.</returns>
        public static int GetRegionCode()
        {
            // The null check decides between the native region code and the fixed default below.
            if (_dll_func_GetRegionCode != null)
            {
                return _dll_func_GetRegionCode();
            }
            // The fallback region code is 1, the same value GetLocationId uses for its fallback.
            return 1;
        }

        /// <summary>
        ///  リージョン名を取得します.
        /// </summary>
        /// <param name="partIndex">部位のインデックス.</param>
        /// <returns>リージョンローカライズ文字列または空文字列orエラー時null.</returns>
        public static string GetRegionName(int partIndex)
        {
            // partIndex is not range-checked here. For the fallback count of 4, valid parts are 0
            // through 3.
            return Apm3Util.GetIntptrString(RegionName(partIndex));
        }

        /// <summary>
        ///  国コード取得.
        /// </summary>
        /// <returns>国コード.</returns>
        public static string GetCountryCode()
        {
            // The country code goes through the same pointer-to-string path as the other text
            // getters.
            return Apm3Util.GetIntptrString(CountryCode());
        }

        /// <summary>
        ///  AbaasGsServerName.
        /// </summary>
        private static nint AbaasGsServerName()
        {
            // Returns only the raw native pointer; it is turned into a string only in the public
            // GetAbaasGsServerName.
            if (_dll_func_AbaasGsServerName != null)
            {
                return _dll_func_AbaasGsServerName();
            }
            return System.IntPtr.Zero;
        }

        /// <summary>
        ///  AbaasLinkServerName.
        /// </summary>
        private static nint AbaasLinkServerName()
        {
            // Raw-pointer helper behind GetAbaasLinkServerName, with IntPtr.Zero when the function
            // is missing.
            if (_dll_func_AbaasLinkServerName != null)
            {
                return _dll_func_AbaasLinkServerName();
            }
            return System.IntPtr.Zero;
        }

        /// <summary>
        ///  LocationName.
        /// </summary>
        private static nint LocationName()
        {
            // Raw-pointer helper behind GetLocationName, with IntPtr.Zero when the function is
            // missing.
            if (_dll_func_LocationName != null)
            {
                return _dll_func_LocationName();
            }
            return System.IntPtr.Zero;
        }

        /// <summary>
        ///  LocationNickname.
        /// </summary>
        /// <param name="partIndex">部位のインデックス.</param>
        private static nint LocationNickname(int partIndex)
        {
            // Forwards partIndex as given; IntPtr.Zero is returned when the function is missing.
            if (_dll_func_LocationNickname != null)
            {
                return _dll_func_LocationNickname(partIndex);
            }
            return System.IntPtr.Zero;
        }

        /// <summary>
        ///  RegionName.
        /// </summary>
        /// <param name="partIndex">部位のインデックス.</param>
        private static nint RegionName(int partIndex)
        {
            // Forwards partIndex as given; IntPtr.Zero is returned when the function is missing.
            if (_dll_func_RegionName != null)
            {
                return _dll_func_RegionName(partIndex);
            }
            return System.IntPtr.Zero;
        }

        /// <summary>
        ///  CountryCode.
        /// </summary>
        private static nint CountryCode()
        {
            // Raw-pointer helper behind GetCountryCode, with IntPtr.Zero when the function is
            // missing.
            if (_dll_func_CountryCode != null)
            {
                return _dll_func_CountryCode();
            }
            return System.IntPtr.Zero;
        }

        #endregion
    }
}
