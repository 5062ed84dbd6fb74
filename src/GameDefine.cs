/*
 * Game-wide constants: canvas sizes, scene and sound bank names, and the string keys for music,
 * jingles and sound effects. eScene and eBank line up entry by entry with SceneNameTbl and
 * BankNameTbl, so an enum value cast to int gives the index of its name, and each enum must keep
 * the order and length of its table. Only GetSoundBankVoiceChara builds a name at run time.
 */
using UnityEngine;

/* ゲーム全体で使用する定数など
 */
public class GameDefine
{
	// 基準となるキャンバスサイズ
	public const float CANVAS_BASE_SIZE_X	= 1920;
	public const float CANVAS_BASE_SIZE_Y	= 1080;

	// 切り替えを行うスイッチ端末のモバイルシステム向けのCanvasの大きさ
	public const float SWITCH_MOBILE_SIZE_X = 1280;
	public const float SWITCH_MOBILE_SIZE_Y = 720;

	/// <summary>
	/// Pads the id to at least two digits: 3 gives chara_voice_03, and 123 stays chara_voice_123.
	/// </summary>
	public static string GetSoundBankVoiceChara(int chara_id)
	{
		return string.Format("chara_voice_{0:00}", chara_id);
	}

	// シーン
	public static string[] SceneNameTbl = {
		"Title", "Puzzle", "ControllerSetting", "Logo", "Drama", "CharaSelect", "CharaSelectVS", "EyeCatch", "Option", "TokotonPuzzle", "CharaSelectTokoton", "Credit", "Howto", "Ranking", "OnlinePuzzleVS"
			, "Advertise", "GameTest", "Maching", "OnlineCharaSelect", "OnlineMatchingTokoton"
	};

	/// <summary>
	/// Values 0 to 19 match SceneNameTbl by position, and Max is 20, the table length. None is -1,
	/// which is not a valid index, so check for it before looking up a name.
	/// </summary>
	public enum eScene
	{
		Title,
		Puzzle,
		ControllerSetting,
		Logo,
		Drama,
		CharaSelect,
		CharaSelectVS,
		EyeCatch,
		Option,
		TokotonPuzzle,
		CharaSelectTokoton,
		Credit,
		Howto,
		Ranking,
		OnlinePuzzleVS,
		Advertise,
		GameTest,
		Maching,
		OnlineCharaSelect,
		OnlineMatchingTokoton,
		Max,

		None = -1,
	}

	public enum eBank {
		Language,
		Str_CH,
		Str_EN,
		Str_TW,
		Str_JP,

		Start,
		/// <summary>
		/// Title reuses Start's value 5, so Menu continues at 6 and BankNameTbl has 17 entries for
		/// indexes 0 to 16; a member added between them would shift every later index against the
		/// table.
		/// </summary>
		Title = Start,

		Menu ,
		Common,

		Game,
		Drama,
		CharaSelect,

		GameAndDorama,

		GameUI,

		Option,
		Howto,

		Ranking,


		ApmGame,

	}

	// サウンド系
	public static string[] BankNameTbl = {
		"language",
		"str_ch",
		"str_en",
		"str_tw",
		"str_jp",

		"title",
		"menu",
		"common",
		"game",
		"drama",

		"chara_select",

		"gameanddorama",

		"gameui",

		"option",

		"howto",

		"ranking",

		"apm_game",
	};
	/// <summary>
	/// These banks are named directly and are not reached through eBank and BankNameTbl.
	/// </summary>
	public const string SOUND_BANK_SE			= "se_all";
	public const string SOUND_BANK_JINGLE		= "jingle_all";

	public const string BGM_TITLE				= "B_Title";
	/// <summary>
	/// Options uses the same track key as the title, and SE_CHARA_SELECT below shares the decide
	/// key.
	/// </summary>
	public const string BGM_OPTION				= "B_Title";
	public const string BGM_CHARASELECT			= "B_Charaselect";
	public const string BGM_GAMEMAIN			= "B_Battle_Normal";
	public const string BGM_HURRY				= "B_Battle_Pinch";
	public const string BGM_ADV_SCHOOL			= "B_Story_School";
	public const string BGM_ADV_BATTLE			= "B_Story_Battle";
	public const string BGM_ADV_EVERYDAY		= "B_Story_Town";
	public const string BGM_ADV_AMUSEMENT_PARK	= "B_Story_Park";
	public const string BGM_ADV_SEA				= "B_Story_Sea";

	public const string JINGLE_GAMESTART	= "J_GameStart";
	public const string JINGLE_WIN			= "J_Win";
	public const string JINGLE_LOSE			= "J_Lose";
	public const string JINGLE_DRAW			= "J_Draw";
	public const string JINGLE_ALLCLEAR		= "J_AllClear";

	public const string SE_CURSOR_SELECT	= "Ui_Move";
	public const string SE_CURSOR_DECIDE	= "Ui_Ok";
	public const string SE_CURSOR_CANCEL	= "Ui_Cancel";
	public const string SE_SCREEN_CNANGE	= "Ui_Switchin";
	public const string SE_CHARA_SELECT	= "Ui_Ok";

	public const string SE_DRAMA_CURSOR	= "Ui_Story_Serif";
	/// <summary>
	/// These drama keys are Japanese strings and must match the sound names exactly.
	/// </summary>
	public const string SE_DRAMA_JOY		= "よろこび";
	public const string SE_DRAMA_RAPTURE	= "おおよろこび";
	public const string SE_DRAMA_DEPRESSED= "おちこむ";
	public const string SE_DRAMA_SURPRISE	= "おどろき";
	public const string SE_DRAMA_ANGRY = "いかり";

	public const string SE_GAME_BLOCK_OUT		= "Ui_Block_Set";
	public const string SE_GAME_BLOCK_ROT		= "Ui_Block_Roll";
	public const string SE_GAME_BLOCK_LANDING	= "Ui_Block_Put";
	public const string SE_GAME_BLOCK_BREAK		= "Ui_Block_Break";
	public const string SE_GAME_BLOCK_VANISH	= "Ui_Block_Delete1";
	public const string SE_GAME_BLOCK_VANISH_2	= "Ui_Block_Delete2";
	/// <summary>
	/// Eight combo effects, indexes 0 to 7; readonly fixes the array reference, but its elements
	/// can still be overwritten.
	/// </summary>
	public static readonly string[] SE_GAME_BLOCK_RENSA = {
		"Ui_Block_Combo1", "Ui_Block_Combo2",
		"Ui_Block_Combo3", "Ui_Block_Combo4",
		"Ui_Block_Combo5", "Ui_Block_Combo6",
		"Ui_Block_Combo7", "Ui_Block_Combo8"};

	public const string SE_GAME_BLOCK_ATTACK		= "Ui_Attack";
	public const string SE_GAME_DISTUBE_LANDING_1	= "Ui_Cat1";
	public const string SE_GAME_DISTUBE_LANDING_2	= "Ui_Cat2";
	public const string SE_GAME_WALL_OPEN			= "Ui_Wall_Off";
	public const string SE_GAME_WALL_CLOSE			= "Ui_Wall_On";

	
	public const string SOUND_BANK_DRAMA		= "drama_se";
	public const string SOUND_BANK_VOICE_COMMON	= "chara_voice_common";

    public const string SE_APM3_CREDIT      = "apm_credit_1";
    public const string SE_APM3_COIN		= "apm_credit_2";
}
