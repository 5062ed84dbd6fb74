/*
 * Wraps the platform library's save-data backup calls. The game describes its backup areas as an
 * array of BackupRecord values, each a native address followed by a byte size, and hands them over
 * with SetupRecords. It can then check IsSetupSucceeded, read each record's BackupRecordStatus,
 * and request a save either by record index or by address. InitDllFunc fills delegate fields from
 * the DllManager and DisposeDllFunc clears them. With a delegate missing, the boolean calls return
 * false and GetRecordStatus returns InvalidCall.
 */
using System.Runtime.InteropServices;
using static ApmDll.Backup;

namespace ApmDll
{
    /// <summary>
    /// APMから注入するバックアップのクラス.
    /// </summary>
    public class Backup
    {
        #region Dll delegate

        /// <summary>
        /// バックアップデータの状態取得.
        /// </summary>
        private delegate BackupRecordStatus Backup_getRecordStatus(ulong recordIndex);

        /// <summary>
        /// セットアップ成功確認.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Backup_isSetupSucceeded();

        /// <summary>
        /// インデックス指定のバックアップ.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Backup_saveRecord(ulong recordIndex);

        /// <summary>
        /// アドレス指定のバックアップ.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Backup_saveRecordByAddress(nint recordAddress);

        /// <summary>
        /// バックアップ情報のセットアップ.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Backup_setupRecords(BackupRecord[] records, uint recordCount);

        #endregion

        #region Dll functions

        /// <summary>
        /// Backup_setupRecords.
        /// </summary>
        private static Backup_setupRecords _dll_func_SetupRecords = null;

        /// <summary>
        /// Backup_saveRecord.
        /// </summary>
        private static Backup_saveRecord _dll_func_SaveRecord = null;

        /// <summary>
        /// Backup_saveRecordByAddress.
        /// </summary>
        private static Backup_saveRecordByAddress _dll_func_SaveRecordByAddress = null;

        /// <summary>
        /// Backup_isSetupSucceeded.
        /// </summary>
        private static Backup_isSetupSucceeded _dll_func_IsSetupSucceeded = null;

        /// <summary>
        /// Backup_getRecordStatus.
        /// </summary>
        private static Backup_getRecordStatus _dll_func_GetRecordStatus = null;

        #endregion

        #region Backup record

        /// <summary>
        /// バックアップオブジェクト.
        /// 必ず先頭にアドレス、次にサイズの順に並べること
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BackupRecord
        {
            /// <summary>
            /// バックアップするデータがあるアドレスを指し示すポインタ.
            /// </summary>
            public nint Address;

            /// <summary>
            /// Addressから始まる、バックアップするサイズ.
            /// </summary>
            public ulong Size;
        };

        /// <summary>
        /// バックアップレコードからデータを復元する際の結果を示す列挙.
        /// </summary>
        public enum BackupRecordStatus
        {
            /// <summary>
            /// バックアップデータが有効.
            /// </summary>
            Valid = 0,

            /// <summary>
            /// アプリケーション固有のIDが一致しないため、バックアップデータが無効.
            /// </summary>
            DiffApp = 1,

            /// <summary>
            /// バックアップデータが破損しているため、無効.
            /// </summary>
            BrokenData = 2,

            /// <summary>
            /// 不正な操作を行った.
            /// </summary>
            InvalidCall = -1,
        }

        #endregion

        #region APM Functions

        /// <summary>
        ///  Interfaceの初期化 delegateを登録します.
        /// </summary>
        /// <param name="apm_dll_mgr">DLLの復帰値を管理するオブジェクト.</param>
        public static void InitDllFunc(DllManager apm_dll_mgr)
        {
            // Lookups go by delegate type. A field stays null for any function the manager does
            // not supply, and the wrappers below test for that before calling.
            _dll_func_SetupRecords = apm_dll_mgr.GetDelegate<Backup_setupRecords>();
            _dll_func_SaveRecord = apm_dll_mgr.GetDelegate<Backup_saveRecord>();
            _dll_func_SaveRecordByAddress = apm_dll_mgr.GetDelegate<Backup_saveRecordByAddress>();
            _dll_func_IsSetupSucceeded = apm_dll_mgr.GetDelegate<Backup_isSetupSucceeded>();
            _dll_func_GetRecordStatus = apm_dll_mgr.GetDelegate<Backup_getRecordStatus>();
        }

        /// <summary>
        ///  Interfaceのdisposeを行います. 各 delegateにnullをセットすることで解放させます.
        /// </summary>
        public static void DisposeDllFunc()
        {
            // After this, every wrapper in the class returns false, or InvalidCall, until
            // InitDllFunc runs again.
            _dll_func_SetupRecords = null;
            _dll_func_SaveRecord = null;
            _dll_func_SaveRecordByAddress = null;
            _dll_func_IsSetupSucceeded = null;
            _dll_func_GetRecordStatus = null;
        }

        /// <summary>
        ///  アプリ側でのバックアップ情報をセットアップします.
        /// </summary>
        /// <param name="records">バックアップレコードの配列.</param>
        /// <param name="recordCount">バックアップレコードの要素数.</param>
        /// <return>成功した場合true.</return>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SetupRecords(BackupRecord[] records, uint recordCount)
        {
            // records is marshalled as sequential Address/Size pairs, so the struct's field order
            // must match the native layout. recordCount is passed separately and is not taken from
            // records.Length. The result is false when the delegate is null.
            return _dll_func_SetupRecords != null && _dll_func_SetupRecords(records, recordCount);
        }

        /// <summary>
        ///  インデックスの指定でデータをバックアップします.
        /// </summary>
        /// <param name="recordIndex">セットアップしたレコードのインデックス指定.</param>
        /// <return>成功した場合true.</return>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SaveRecord(ulong recordIndex)
        {
            // recordIndex is a position in the array given to SetupRecords. With records {A, B}
            // set up, SaveRecord(1) targets B.
            return _dll_func_SaveRecord != null && _dll_func_SaveRecord(recordIndex);
        }

        /// <summary>
        ///  アドレスの指定でデータをバックアップします.
        /// </summary>
        /// <param name="recordAddress">セットアップしたレコードのアドレス.</param>
        /// <return>成功した場合true.</return>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SaveRecordByAddress(nint recordAddress)
        {
            // The address is passed as a raw nint with no lookup on the managed side. The result
            // is false when the function is absent.
            return _dll_func_SaveRecordByAddress != null && _dll_func_SaveRecordByAddress(recordAddress);
        }

        /// <summary>
        ///  フレームワークに正しくバックアップデータが登録されたかを確認します.
        /// </summary>
        /// <return>正しく登録されていた場合はtrue.</return>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsSetupSucceeded()
        {
            // Returns false both when the function is missing and when the library reports a
            // failed setup.
            return _dll_func_IsSetupSucceeded != null && _dll_func_IsSetupSucceeded();
        }

        /// <summary>
        ///  バックアップデータの状態のインデックスを指定して状態を取得します.
        /// </summary>
        /// <param name="recordIndex">バックアップレコードにアクセスするインデックス.</param>
        /// <return>バックアップデータの状態.</return>
        public static BackupRecordStatus GetRecordStatus(ulong recordIndex)
        {
            // The null check decides between the native status and the fallback below.
            if (_dll_func_GetRecordStatus != null)
            {
                return _dll_func_GetRecordStatus(recordIndex);
            }
            // InvalidCall (-1) also serves as the missing-function result, so a caller cannot tell
            // from the status alone whether the function was absent or the call was rejected.
            return BackupRecordStatus.InvalidCall;
        }

        #endregion
    }
}
