/*
 * Holds fixed values shared across the shell: environment-variable and library path names,
 * sound-effect keys, timing and credit constants, the guest ID, closing states and system
 * messages. It also defines AimeResult, which carries a card read result, checks it is complete
 * and turns its ID strings into a number.
 */
using System;

using UnityEngine;

/// <summary>
/// アーケード上で必要な固定値
/// 本来はここでアーケードの一般的な固定値ではなく、API に問い合わせて取得したいが
/// まだ提供不可な状態なのでモジュール内でハードコーディングしてます。
/// </summary>
public class Apm3Const
{
	/// <summary>
	/// DLLの置かれているパス
	/// </summary>
	public const string SYS_ENV_APMv3_SDK_DIR = "APMv3_SDK_DIR";

	/// <summary>
	/// DLLのビルド時刻
	/// </summary>
	public const string SYS_ENV_APMv3_LIBDATE = "APMv3_LIBDATE";

	/// <summary>
	/// DLL群のパス(追加場所の実験)
	/// </summary>
	public const string DLL_PATH = "apm/lib";

	/// <summary>
	/// Aime 読み取り成功した際の SE
	/// </summary>
	public const string AIME_SE_READ			= "aime_access_code";
	public const string AIME_SE_READ_OK			= "aime_success";
	public const string AIME_SE_READ_NG			= "aime_error";

	/// <summary>
	/// 決済発生のタイミングで見る電子マネーの設定単位
	/// 触ると APM 側で克服が必要です
	/// </summary>
	public const int ACCOUNTING_PAYMENT_KIND_CODE = 121;

	/// <summary>
	/// コンティニューできる時間
	/// </summary>
	public const float CONTINUE_WAIT_TIME = 3.0f;

	/// <summary>
	/// ゲストユーザIDをアーケードに通知する場合の値
	/// 変える場合は APM3 管理者と協議お願いします。
	/// </summary>
	public const uint GUSET_Aime_ID = uint.MaxValue;	// 4294967295

	public const bool	USE_AIME_CARD = true;
	public const bool	USE_ABAASGS = true;

	/// <summary>
	/// １ゲームプレイに必要なクレジット数
	/// </summary>
	public const uint PLAY_NEED_CREDIT = 1;

	/// <summary>
	/// ２ゲームプレイに必要なクレジット数
	/// </summary>
	public const uint TWO_PLAY_NEED_CREDT = 2;

	/// <summary>
	/// ゲームをプレイしていない時に、宣伝画面へ移行するまでの時間
	/// </summary>
	public const float GO_ADVERTISE_TIME = 120.0f;

	/// <summary>
	/// Continue countdown start; Apm3Continue floors it for display and caps it at 10, so the shown
	/// count reads 10 for the first half second.
	/// </summary>
	public const float CONTINUE_COUNT_DOWN_TIME = 10.5f;
	public const float AIME_LOAD_LIMIT_TIME = 99.0f;

	/// <summary>
	/// AimのタイムアウトURL提示時間
	/// </summary>
	public const float AIME_MOBILE_PHONE_LIMIT_TIME = 99;


	/// <summary>
	/// Aime 読み取り OK 結果
	/// </summary>
	[Serializable]
	public class AimeResult
	{
		/// <summary>
		/// リーダーに挿した際、アプリケーションへ値を送る時の値
		/// 30文字以内
		/// </summary>
		public string access_code;

		/// <summary>
		/// ゲームサーバーに一意のユーザーを紐づける値
		/// 10桁以下の数字
		/// </summary>
		public string aimeID;

		/// <summary>
		/// モバイルフォン経由で読んで LTS から帰ってきたかどうか
		/// </summary>
		public bool is_mobile;

		/// <summary>
		/// access_code から ID に変換した値(CISの値)
		/// 32bit UINT で収まる10桁文字列
		///
		/// 値が入っていない場合 ::is_mobile
		/// </summary>
		public string convert_aimeID;

		/// <summary>
		/// Aimeリーダー接続フラグ
		/// </summary>
		public bool reader_connected; 

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AimeResult()
		{
			this.access_code	= "";
			this.aimeID		= "";
			this.is_mobile = false;
			// null here makes UserIDNum fall back to aimeID until SetConvertAimeID is called;
			// reader_connected keeps its default false.
			this.convert_aimeID = null;
		}


		/// <summary>
		/// 結果が正常かどうかを返します
		/// </summary>
		/// <returns></returns>
		public bool IsValid()
		{
			// Only access_code and aimeID are checked; is_mobile and convert_aimeID play no part.
			return !string.IsNullOrEmpty(access_code) && !string.IsNullOrEmpty(aimeID);
		}

		/// <summary>
		/// Empty or null input returns GUSET_Aime_ID; otherwise uint.TryParse sets the value to 0
		/// on failure, so "12345" gives 12345 while "abc" or "4294967296" gives 0.
		/// </summary>
		private uint getID(string str_id)
		{
			uint dmy = GUSET_Aime_ID;

			if(string.IsNullOrEmpty(str_id))
			{
				return dmy;
			}

			uint.TryParse(str_id,out dmy);

			return dmy;
		}

		/// <summary>
		/// ユーザーアイディーを返す
		/// </summary>
		/// <returns></returns>
		public uint UserIDNum()
		{
			// A converted ID, when set, takes precedence over aimeID.
			if( !string.IsNullOrEmpty(convert_aimeID) )
			{
				return getID(convert_aimeID);
			}
			return getID(aimeID);
		}

		public void SetConvertAimeID(uint cid)
		{
			convert_aimeID = cid.ToString();
		}

		public override string ToString()
		{
			var ret = "";
			ret += string.Format("ID:{0} ACODE:{1} MBL:{2} CID:{3}",aimeID,access_code,is_mobile,convert_aimeID);

			return ret;
		}

	}

	/// <summary>
	/// None and IGNORE make the status display skip its closing countdown; Alert and Limit both
	/// show it.
	/// </summary>
	public enum eClosingState
	{
		/// <summary>
		/// ゲームセンター閉店時間
		/// </summary>
		None,
		Alert,
		Limit,
		IGNORE,
	}

	public const int	CLOSING_TIME_MINUTES		= 30;

	public class Apm3SystemMessage
	{
		public const string COMMON_NETWORK_ERROR = "通信エラーが発生しました。";

		public const string BATTLE_DISCONNECT = "通信エラーが発生しました。";

		public const string BATTELE_CONNECTING= "相手と接続中です。";

		public const string BATTELE_CONNECTING_ERROR = "相手との接続に失敗しました。";

		public const string AIME_DUPRICATE_LOGIN_ERROR = "プレイデータが使用できません。\nこのAimeは前回のプレイが正常に終了されていない可能性があります。15分程度時間をおいてから使用してください。";

		public const string AIME_UPLOAD_DATA_MISS = "プレイヤーデータを保存できませんでした。";

		public const string MATCHING_EXIT_HOLDE_NETWORK_EXIT = "マッチングを終了中です。";

		public const string AIME_CORDE_CONFIRM = "ボタン２を押すとアクセスコード確認できます";
        public const string USER_CREDIT_TITLE_CONFIRM = "ボタン１で遊ぶゲームモードを決定するとクレジットを消費します";
    }


	public const string	NONAME_PLYER_NAME = "John Doe";
}
