/*
 * Wraps the platform library's cabinet switch and gamepad functions. InputSwitch numbers the
 * switches passed to the per-switch queries: IsOn gives the held state, while IsFlipNow, IsOnNow
 * and IsOffNow report transitions. The gamepad structs mirror native layouts. InputGamepadInfo
 * carries vendor and product ids and a fixed-size name, and InputGamepadConfig bundles an
 * analog-stick flag, a threshold and an InputGamepadButtonAssign. InitDllFunc fills the delegate
 * fields only once, so a second initialisation takes effect only after DisposeDllFunc.
 */
using System.Runtime.InteropServices;
using static ApmDll.Input;

namespace ApmDll
{
    /// <summary>
    /// APMからの入力取得API.
    /// </summary>
    public partial class Input
    {
        #region Constant

        /// <summary>
        /// Gamepad info name memory size.
        /// </summary>
        private const int NameMemory = 520;
        
        /// <summary>
        /// Assign Push button.
        /// </summary>
        public const ushort ButtonAssignPush00 = 0x00;

        /// <summary>
        /// Assign Push button.
        /// </summary>
        public const ushort ButtonAssignPush01 = 0x10;

        /// <summary>
        /// Assign Push button.
        /// </summary>
        public const ushort ButtonAssignPush02 = 0x20;

        /// <summary>
        /// Assign Push button.
        /// </summary>
        public const ushort ButtonAssignPush03 = 0x40;

        /// <summary>
        /// Assign Push button.
        /// </summary>
        public const ushort ButtonAssignPush04 = 0x80;

        /// <summary>
        /// Assign Push button.
        /// </summary>
        public const ushort ButtonAssignPush05 = 0x100;

        /// <summary>
        /// Assign Push button.
        /// </summary>
        public const ushort ButtonAssignPush06 = 0x200;

        /// <summary>
        /// Assign Push button.
        /// </summary>
        public const ushort ButtonAssignPush07 = 0x400;

        /// <summary>
        /// Assign Push button.
        /// </summary>
        public const ushort ButtonAssignPush08 = 0x800;

        /// <summary>
        /// Assign Up.
        /// </summary>
        public const ushort ButtonAssignUp = 0x1;

        /// <summary>
        /// Assign Down.
        /// </summary>
        public const ushort ButtonAssignDown = 0x2;

        /// <summary>
        /// Assign Left.
        /// </summary>
        public const ushort ButtonAssignLeft = 0x4;

        /// <summary>
        /// Assign Right.
        /// </summary>
        public const ushort ButtonAssignRight = 0x8;

        #endregion

        #region Enum Definitions

        /// <summary>
        /// 入力スイッチの列挙定義.
        /// </summary>
        public enum InputSwitch
        {
            /// <summary>
            /// テスト.
            /// </summary>
            Test,

            /// <summary>
            /// サービス.
            /// </summary>
            Service,

            /// <summary>
            /// 上.
            /// </summary>
            Up,

            /// <summary>
            /// 下.
            /// </summary>
            Down,

            /// <summary>
            /// 左.
            /// </summary>
            Left,

            /// <summary>
            /// 右.
            /// </summary>
            Right,

            /// <summary>
            /// スタート.
            /// </summary>
            Start,

            /// <summary>
            /// プッシュ１.
            /// </summary>
            Push01,

            /// <summary>
            /// プッシュ２.
            /// </summary>
            Push02,

            /// <summary>
            /// プッシュ３.
            /// </summary>
            Push03,

            /// <summary>
            /// プッシュ４.
            /// </summary>
            Push04,

            /// <summary>
            /// プッシュ５.
            /// </summary>
            Push05,

            /// <summary>
            /// プッシュ６.
            /// </summary>
            Push06,

            /// <summary>
            /// プッシュ７.
            /// </summary>
            Push07,

            /// <summary>
            /// プッシュ８.
            /// </summary>
            Push08,

            /// <summary>
            /// HOMEボタン.
            /// </summary>
            Home,

            /// <summary>
            /// スイッチ数（この要素は最後に置いておいてください）.
            /// </summary>
            Count,
        }

        #endregion // Enum Definitions

        #region Dll structure

        /// <summary>
        /// Gamepad info.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct InputGamepadInfo
        {
            /// <summary>
            /// ベンダー
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            public ushort Vid;

            /// <summary>
            /// プロダクト
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            public ushort Pid;

            /// <summary>
            /// 名前
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            private GamepadName padName;

            /// <summary>
            /// Get Name string method.
            /// </summary>
            /// <returns>Name string.</returns>
            public string Name()
            {
                // Name converts the padName field into a string. It marshals the field into a
                // temporary unmanaged buffer and reads that buffer back as UTF-16.
                nint ptr = System.IntPtr.Zero;

                try
                {
                    // NameMemory is 520 bytes, which holds exactly the 260 UTF-16 characters read
                    // below at 2 bytes each. The buffer must be at least the marshalled size of
                    // padName, because StructureToPtr writes that many bytes.
                    ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(Input.NameMemory);
                    // fDeleteOld is false because the freshly allocated buffer holds no earlier
                    // structure whose contents would need releasing.
                    System.Runtime.InteropServices.Marshal.StructureToPtr(padName, ptr, false);
                    // Reads exactly 260 characters regardless of terminators, so any '\0'
                    // characters are still inside rslt at this point.
                    string rslt = System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr, 260);
                    // Cuts the string at the first null. A name "Pad" followed by zeros gives an
                    // rslt of length 260 with endIndex 3, and "Pad" is returned. A name filling
                    // all 260 characters has no null and is returned whole.
                    int endIndex = rslt.IndexOf('\0');
                    if (endIndex != -1)
                    {
                        return rslt.Substring(0, endIndex);
                    }
                    return rslt;
                }
                finally
                {
                    // If AllocHGlobal throws, ptr is never assigned and stays IntPtr.Zero. This
                    // check then skips the free.
                    if (ptr != System.IntPtr.Zero)
                    {
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
                    }
                }
            }
        };

        /// <summary>
        /// ゲームパッド割り当てデータ.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct InputGamepadButtonAssign
        {
            /// <summary>
            /// X button.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            public ushort X;

            /// <summary>
            /// Y button.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            public ushort Y;

            /// <summary>
            /// A button.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            public ushort A;

            /// <summary>
            /// B button.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            public ushort B;

            /// <summary>
            /// RB button.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            public ushort RB;

            /// <summary>
            /// RT button.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            public ushort RT;

            /// <summary>
            /// LB button.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            public ushort LB;

            /// <summary>
            /// LT button.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            public ushort LT;
        }

        /// <summary>
        /// ゲームパッド設定データ.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct InputGamepadConfig
        {
            /// <summary>
            /// Analog stick使用.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            [MarshalAs(UnmanagedType.U1)]
            public bool UsingAnalogStick;

            /// <summary>
            /// アナログスティック閾値.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            public byte AnalogThreshold;

            /// <summary>
            /// Button assign.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Fixed APM format.")]
            public InputGamepadButtonAssign ButtonAssign;
        }

        #endregion // Dll structure

        #region Dll delegate

        /// <summary>
        /// ゲームパッド情報取得.
        /// </summary>
        private delegate ref InputGamepadInfo Input_getGamepadInfo();

        /// <summary>
        /// スイッチがonに遷移したか.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Input_isFlipNow(InputSwitch sw);

        /// <summary>
        /// ゲームパッド接続状態取得.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Input_isGamepadDetect();

        /// <summary>
        /// スイッチを離した瞬間か.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Input_isOffNow(InputSwitch sw);

        /// <summary>
        /// スイッチの状態取得.
        /// </summary>
        private delegate bool Input_isOn(InputSwitch sw);

        /// <summary>
        /// スイッチを押した瞬間か.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Input_isOnNow(InputSwitch sw);

        /// <summary>
        /// 客切りが開いてるか.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Input_isOpenPewviewWindow();

        /// <summary>
        /// ゲームパッド設定変更.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate bool Input_setGamepadConfig(InputGamepadConfig config);

        #endregion // Dll delegate

        #region Dll functions

        /// <summary>
        /// Input_isOn.
        /// </summary>
        private static Input_isOn _dll_func_IsOn = null;

        /// <summary>
        /// Input_isFlipNow.
        /// </summary>
        private static Input_isFlipNow _dll_func_IsFlipNow = null;

        /// <summary>
        /// Input_isOnNow.
        /// </summary>
        private static Input_isOnNow _dll_func_IsOnNow = null;

        /// <summary>
        /// Input_isOffNow.
        /// </summary>
        private static Input_isOffNow _dll_func_IsOffNow = null;

        /// <summary>
        /// Input_isGamepadDetect.
        /// </summary>
        private static Input_isGamepadDetect _dll_func_IsGamepadDetect = null;

        /// <summary>
        /// Input_getGamepadInfo.
        /// </summary>
        private static Input_getGamepadInfo _dll_func_GetGamepadInfo = null;

        /// <summary>
        /// Input_setGamepadConfig.
        /// </summary>
        private static Input_setGamepadConfig _dll_func_SetGamepadConfig = null;

        /// <summary>
        /// Input_isOpenPewviewWindow.
        /// </summary>
        private static Input_isOpenPewviewWindow _dll_func_IsOpenPewviewWindow = null;

        #endregion // Dll functions

        #region APM Functions

        /// <summary>
        ///  Interfaceの初期化 delegateを登録します.
        /// </summary>
        /// <param name="apm_dll_mgr">DLLの復帰値を管理するオブジェクト.</param>
        public static void InitDllFunc(DllManager apm_dll_mgr)
        {
            // The guard looks at a single field. Once _dll_func_IsOn is set, later calls return
            // without re-reading any delegate, even from a different manager. If the IsOn lookup
            // itself yields null, the next call tries every lookup again.
            if (_dll_func_IsOn != null)
            {
                return;
            }

            // Lookups go by delegate type; a function the manager lacks leaves its field null.
            _dll_func_IsOn = apm_dll_mgr.GetDelegate<Input_isOn>();
            _dll_func_IsFlipNow = apm_dll_mgr.GetDelegate<Input_isFlipNow>();
            _dll_func_IsOnNow = apm_dll_mgr.GetDelegate<Input_isOnNow>();
            _dll_func_IsOffNow = apm_dll_mgr.GetDelegate<Input_isOffNow>();
            _dll_func_IsGamepadDetect = apm_dll_mgr.GetDelegate<Input_isGamepadDetect>();
            _dll_func_GetGamepadInfo = apm_dll_mgr.GetDelegate<Input_getGamepadInfo>();
            _dll_func_SetGamepadConfig = apm_dll_mgr.GetDelegate<Input_setGamepadConfig>();
            _dll_func_IsOpenPewviewWindow = apm_dll_mgr.GetDelegate<Input_isOpenPewviewWindow>();
        }

        /// <summary>
        ///  Interfaceのdisposeを行います. 各 delegateにnullをセットすることで解放させます.
        /// </summary>
        public static void DisposeDllFunc()
        {
            // Clearing _dll_func_IsOn also reopens the guard in InitDllFunc.
            _dll_func_IsOn = null;
            _dll_func_IsFlipNow = null;
            _dll_func_IsOnNow = null;
            _dll_func_IsOffNow = null;
            _dll_func_IsGamepadDetect = null;
            _dll_func_GetGamepadInfo = null;
            _dll_func_SetGamepadConfig = null;
            _dll_func_IsOpenPewviewWindow = null;
        }

        /// <summary>
        ///  指定したスイッチの状態を取得します.
        /// </summary>
        /// <param name="sw">入力スイッチ.</param>
        public static bool IsOn(InputSwitch sw)
        {
            // False when the function is missing, so every switch then reads as released.
            return _dll_func_IsOn != null && _dll_func_IsOn(sw);
        }

        /// <summary>
        ///  指定したスイッチがonに遷移した瞬間にtrueが返ってきます.
        /// </summary>
        /// <param name="sw">入力スイッチ.</param>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsFlipNow(InputSwitch sw)
        {
            // The wrapper only forwards sw; any comparison between frames happens in the library.
            return _dll_func_IsFlipNow != null && _dll_func_IsFlipNow(sw);
        }

        /// <summary>
        ///  指定したスイッチが1フレームでOUTON（押した瞬間）になった場合にtrueが返ってきます.
        /// </summary>
        /// <param name="sw">入力スイッチ.</param>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsOnNow(InputSwitch sw)
        {
            // sw is passed as its enum value: Start as 6, Push01 as 7, and Home as 15. Count (16)
            // is the number of switches, not a switch itself.
            return _dll_func_IsOnNow != null && _dll_func_IsOnNow(sw);
        }

        /// <summary>
        ///  指定したスイッチが1フレームでOUTOFF（離した瞬間）になった場合にtrueが返ってきます.
        /// </summary>
        /// <param name="sw">入力スイッチ.</param>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsOffNow(InputSwitch sw)
        {
            // This is the off-edge counterpart of IsOnNow, with the same false fallback.
            return _dll_func_IsOffNow != null && _dll_func_IsOffNow(sw);
        }

        /// <summary>
        ///  ゲームパッド接続状態を取得します.
        /// </summary>
        /// <returns>ゲームパッド接続していればtrue.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsGamepadDetect()
        {
            // False when the function is missing, so a gamepad then counts as not connected.
            return _dll_func_IsGamepadDetect != null && _dll_func_IsGamepadDetect();
        }

        /// <summary>
        ///  ゲームパッド情報を取得します.
        /// </summary>
        /// <returns>ゲームパッド情報.</returns>
        public static ref InputGamepadInfo GetGamepadInfo()
        {
            // Calls the delegate directly without a null check, so it requires InitDllFunc to have
            // supplied the function.
            return ref _dll_func_GetGamepadInfo();
        }

        /// <summary>
        ///  ゲームパッド設定を変更します.
        /// </summary>
        /// <param name="config">設定内容.</param>
        /// <returns>設定変更成功時true.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SetGamepadConfig(InputGamepadConfig config)
        {
            // config, including its nested ButtonAssign, is passed by value. The delegate is
            // called without a null check, so InitDllFunc must have found the function first.
            return _dll_func_SetGamepadConfig(config);
        }

        /// <summary>
        /// 客切りが開いてるか.
        /// </summary>
        /// <returns>開いていたか.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsOpenPewviewWindow()
        {
            // Calls the delegate directly, so InitDllFunc must have supplied this function before
            // any call.
            return _dll_func_IsOpenPewviewWindow();
        }
        
        #endregion // APM Functions
    }
}
