/*
 * Polls the platform on each FixedUpdateSelf call for authentication, card-database, game-server
 * and matchmaking health, folds the results into one eNetState, and shows the matching icon and
 * message. Init must run first so the start time and rectTransform are set. The same poll drives
 * the store-closing countdown text, and it restarts the matchmaking module when its setup failed.
 * SetStateIcon appends or strips a red e-money warning as the payment window opens or closes.
 * IsEnableAime and IsEnableOnlineVS answer from the flags and state left by the last poll, and
 * SetPos moves the group to a screen corner.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Custom;

/// <summary>
/// アプリのネットワーク状態を表示するUI
/// </summary>
public class Apm3AllDotNetUI : SingletonMonoBehaviour<Apm3AllDotNetUI>
{
	/// <summary>
	/// アプリ側全部のネットワークの状態
	/// </summary>
	public enum eNetState
	{
		None = 0,
		AllGood,
		AimeNG,
		MatchngNG,
		GsAndLinkNG,
		AllNG,
	}

	public eNetState AllDotnetState
	{
		get { return _now_net_state; }
	}

	[SerializeField]
	private UnityEngine.UI.Text	_alldotnet_mes_text;
	[SerializeField]
	private UnityEngine.UI.Text _aime_mes_text;

	[SerializeField]
	private UnityEngine.UI.Image	_alldotnet_icon_img;
	[SerializeField]
	private UnityEngine.UI.Image _aime_mes_bg_img;


	public bool	alime_alldotnet;
	public bool alive_aime = false;
	public bool alive_abaasgs = false;
	public bool alive_abaaslink = false;

    private DateTime _init_time;

	[SerializeField]
	private RectTransform	_alldotnet_icon_group;

	[SerializeField, Disable]
	private bool _check_force_green_time = true;
	private const float _force_green_time = 15.0f;

	private bool use_aime_or_abbas = true;


#region メッセージ

	/// <summary>
	/// Indexed by (int)eNetState, so the order must follow the enum; None and AllGood show no text,
	/// and AllNG repeats the GsAndLinkNG wording.
	/// </summary>
	private readonly string[] alldotnet_state_message = new[]
	{
		"",
		"",
		"ただいまAimeを使用したプレイができません。",
		"ただいま店内対戦のマッチングができません。",
		"ただいまAimeを使用したプレイ、および店内対戦のマッチングができません。",
		"ただいまAimeを使用したプレイ、および店内対戦のマッチングができません。",
	};

#endregion

	RectTransform rectTransform;

	public bool IsEnableAime()
	{
		// Needs authentication plus card-database and game-server health; the last two are only
		// refreshed while authentication is good, but a false alime_alldotnet already yields
		// false.
		if (alime_alldotnet && alive_aime && alive_abaasgs)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// クレ投のオンライン機能が利用できるか
	/// </summary>
	/// <returns></returns>
	public bool IsEnableOnlineVS()
	{
		// AllGood, AimeNG and None (the state before the first poll) all count as available.
		if (AllDotnetState == eNetState.GsAndLinkNG
			|| AllDotnetState == eNetState.MatchngNG
			|| AllDotnetState == eNetState.AllNG
			)
		{
			return false;
		}
		return true;
	}

	[SerializeField,Disable]
	private eNetState _now_net_state;

	/// <summary>
	/// Indexed by (int)eNetState like the message table, so it needs one sprite per enum value, six
	/// in all.
	/// </summary>
	[SerializeField]
	private Sprite[] net_state_icon;

	private void SetStateIcon(eNetState state)
	{
		// Sprite and text are only rewritten on a state change; the text stays hidden while the
		// 15-second start window is open.
		if (_now_net_state != state)
		{
			_alldotnet_icon_img.sprite	= net_state_icon[(int)state];
			_alldotnet_mes_text.text	= alldotnet_state_message[(int)state];
			is_add_emoney_worning = false;
			_alldotnet_mes_text.enabled = !_check_force_green_time;

			_now_net_state	= state;
		}

		// Compares the window's current open state with whether the warning is already in the
		// text, so it is added or removed once per transition.
		if (ApmDll.Emoney.IsOpenMainWindow() != is_add_emoney_worning)
		{
			if (ApmDll.Emoney.IsOpenMainWindow())
			{
				_alldotnet_mes_text.text += EmoneyOpenWorningMessage;
			}
			else
			{
				_alldotnet_mes_text.text = _alldotnet_mes_text.text.Replace(EmoneyOpenWorningMessage, "");
			}

			is_add_emoney_worning = ApmDll.Emoney.IsOpenMainWindow();
		}
	}


#region オーバーライド

	public void Init()
	{
		rectTransform = _alldotnet_icon_group;
		if (rectTransform == null)
			rectTransform = gameObject.AddComponent<RectTransform>();

		// Start of the 15-second window checked in FixedUpdateSelf.
		_init_time = System.DateTime.Now;
	}

	public void FixedUpdateSelf()
	{
		if (!use_aime_or_abbas)
		{
			return;
		}

		bool alive = ApmDll.Auth.IsGood();
		alime_alldotnet = alive;

		// The timer is checked on every poll, whatever the authentication state.
		if (_check_force_green_time)
		{
			//	初期化から指定時間が経てば、色明記メッセージを強制オンにしない
			if ((System.DateTime.Now - _init_time).TotalSeconds >= _force_green_time)
			{
				_check_force_green_time = false;

				_alldotnet_mes_text.enabled = true;
			}
		}

		if(alive)
		{
			bool aime_alive = ApmDll.Aime.IsDBAlive();
			bool aims_alive = true;
			bool match_alive = true;

			if ( SingletonMonoBehaviour<Apm3ABaaSGsModule>.IsValidInstance )
			{
				aims_alive = SingletonMonoBehaviour<Apm3ABaaSGsModule>.Instance.IaAliveServer();
			}

			if( SingletonMonoBehaviour<OnlineVSModule>.IsValidInstance )
			{
				match_alive = SingletonMonoBehaviour<OnlineVSModule>.Instance.IsAvailable();
				// An unavailable matchmaking module whose setup ended in Error is reinitialised on
				// this poll.
				if( !match_alive && SingletonMonoBehaviour<OnlineVSModule>.Instance.GetInterfaceSetupState() == OnlineVSPartsBase.eSetupState.Error )
				{
					SingletonMonoBehaviour<OnlineVSModule>.Instance.Init();
				}
			}

			alive_aime = aime_alive;
			alive_abaasgs = aims_alive;
			alive_abaaslink = match_alive;

			// Worked cases: card DB up, game server down, matchmaking up gives AimeNG; card DB up
			// with both others down gives GsAndLinkNG; card DB down gives AimeNG whatever the
			// others report.
			if (aims_alive && aime_alive && match_alive)
			{
				SetStateIcon(eNetState.AllGood);
			}
			else if( aime_alive &&  !aims_alive && match_alive )
			{
				SetStateIcon(eNetState.AimeNG);
			}
			else if( aime_alive && aims_alive && !match_alive )
			{
				SetStateIcon(eNetState.MatchngNG);
			}
			else if( aime_alive && !aims_alive && !match_alive )
			{
				SetStateIcon(eNetState.GsAndLinkNG);
			}
			else if( !aime_alive )
			{
				SetStateIcon(eNetState.AimeNG);
			}
			else
			{
				SetStateIcon(eNetState.AllNG);
			}
		}
		else
		{
			SetStateIcon(eNetState.AllNG);
		}

		// 閉店チェックは毎フレーム行います
		Apm3Const.eClosingState cs = SingletonMonoBehaviour<Apm3Module>.Instance.GetClosingState();
		// None and IGNORE leave the closing text untouched; any other state shows the countdown.
		switch(cs)
		{
		case Apm3Const.eClosingState.None:
		case Apm3Const.eClosingState.IGNORE:
			break;
		default:
			var cts	= SingletonMonoBehaviour<Apm3Module>.Instance.GetClosingTimeSpan();

			int nh = 0;		// 現在の小数点切り上げ
			// Rounds remaining time up to whole minutes: 61 s gives (61+59)/60 = 2, 60 s gives
			// 1.98, truncated to 1; zero or negative time stays 0.
			if( cts.TotalSeconds > 0 )
			{
				nh = (int)((cts.TotalSeconds+59)/60);
			}

			// closing_mis starts at 999999 so the first pass always writes text; afterwards the
			// text changes only when the minute count does, and 0 selects the closing-time
			// message.
			if (closing_mis != nh)
			{
				if( !_aime_mes_bg_img.enabled )
				_aime_mes_bg_img.enabled = true;
				closing_mis = nh;

				if(closing_mis > 0)
				{
					_aime_mes_text.text = string.Format("あと{0}分で閉店時間となります。 閉店時間以降は Aime のプレイデータは保存されない場合があります。", closing_mis);
				}else
				{
					_aime_mes_text.text = "閉店時間になりました。以降のAimeのプレイデータは保存されない場合があります。";

				}
			}
			break;
		}

	}
#endregion

	public enum ePos
	{
		LeftUp,
		RightUp,
		RightDown,
		LeftDown
	}


	public void SetPos(ePos pos)
	{
		// The enum's order is passed through as the corner index; rectTransform is null until Init
		// has run.
		rectTransform.anchoredPosition = Apm3Util.GetConerSafeZonePos((int)pos,true);
	
		Vector2	vec;
		// Left corners pin the text's anchor to the group's right edge at mid-height and right
		// corners to its left edge, so the message sits beside the icon.
		switch(pos)
		{
		case ePos.LeftUp:
			vec = new Vector2(1f,0.5f);
			_alldotnet_mes_text.rectTransform.anchorMax = vec;
			_alldotnet_mes_text.rectTransform.anchorMin = vec;
			_alldotnet_mes_text.alignment = TextAnchor.UpperLeft;
			break;
		case ePos.RightUp:
			vec = new Vector2(0f,0.5f);
			_alldotnet_mes_text.rectTransform.anchorMax = vec;
			_alldotnet_mes_text.rectTransform.anchorMin = vec;
			_alldotnet_mes_text.alignment = TextAnchor.UpperRight;
			break;
		case ePos.RightDown:
			vec = new Vector2(0f,0.5f);
			_alldotnet_mes_text.rectTransform.anchorMax = vec;
			_alldotnet_mes_text.rectTransform.anchorMin = vec;
			_alldotnet_mes_text.alignment = TextAnchor.LowerRight;
			break;
		case ePos.LeftDown:
			vec = new Vector2(1f,0.5f);
			_alldotnet_mes_text.rectTransform.anchorMax = vec;
			_alldotnet_mes_text.rectTransform.anchorMin = vec;
			_alldotnet_mes_text.alignment = TextAnchor.LowerLeft;
			break;
		}
		_alldotnet_mes_text.rectTransform.anchoredPosition = Vector2.zero;
	}

	private  int closing_mis = 999999;

	// ここにEmoney会計ウィンドウを表示した際に出す警告メッセージを追加します
	private const string EmoneyOpenWorningMessage = "<color=red>"+"電子マネー決済ウィンドウ表示時は、Aimeカードを利用できません。"+ "</color>";

	/// <summary>
	/// True while the e-money warning is appended to the message text.
	/// </summary>
	private bool is_add_emoney_worning = false;

}
