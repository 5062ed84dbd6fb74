/*
 * The online versus connection over NexPlugin's matchmaking session. OnCreate sets up the online
 * interface; Init starts matchmaking, UpdateSelf pumps the session and queues what the peer sent,
 * and NeedEndConnect ends it, after which IsEixt reports the session over. P2PData is the packet
 * both sides trade, packed into SendDataSize bytes. The module also keeps one online credit's
 * record: lives, the win streak and the matching time left, set up by InitWork and InitContinue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// A singleton component that holds at most one matchmaking session at a time. is_exit starts true,
/// so IsEixt reports the session over until RequestMatching opens one.
/// </summary>
public class OnlineVSModule : SingletonMonoBehaviour<OnlineVSModule>
{
	/// <summary> 盤面のセル数 </summary>
	public const int CELL_NUM = 14 * 7 * 2;
	/// <summary> 名前1つ分のバイト数 </summary>
	public const int NAME_SIZE = 32;
	/// <summary> 綿ブロックの色数 </summary>
	public const int COTTON_COLOR_NUM = 7;
	/// <summary> 送信データのバイト数 (数値 57 + 盤面 + 名前2つ + 連勝数 + 綿ブロック色) </summary>
	public const int SendDataSize = 57 + CELL_NUM + NAME_SIZE * 2 + 4 + COTTON_COLOR_NUM;

	/// <summary> クレジット毎のライフ </summary>
	public const int CAN_PLAY_COUNT_MAX = 3;
	/// <summary> クレジット毎のマッチング時間(秒) </summary>
	public const float MATCHING_TIME = 600f;
	/// <summary> 連勝数の表示上限、ここで終了扱い </summary>
	public const int CONSECUTIVE_WIN_MAX = 99;

	/// <summary>
	/// ToBytes packs the fields in declaration order and FromBytes reads them back in the same
	/// order. The 57 scalar bytes are 4+1+1+4+8+8+8+1+1+4+2, then the two 4-byte piece arrays, one
	/// flag byte and three shorts. After them come 196 cells, two 32-byte names, a 4-byte streak
	/// and 7 one-byte flags, 328 bytes in all. Adding or reordering a field means changing both
	/// methods and SendDataSize together.
	/// </summary>
	[Serializable]
	public class P2PData
	{
		public int data_kind;
		public byte need_state;
		public byte select_chara;
		public uint random_seed;
		public long time_count;
		public ulong frame_count;
		public ulong open_frame_count;
		public byte open_wall_state;
		public byte open_user_index;
		public int board_state;
		public ushort drop_turn_num;
		/// <summary>
		/// ToBytes writes exactly 4 bytes from each piece array, and FromBytes replaces each with a
		/// 4-byte array, so both arrays must keep at least 4 entries.
		/// </summary>
		public byte[] drop_pice = new byte[4];
		public byte[] next_drop_pice = new byte[4];
		public byte drop_spot_flag;
		public short drop_pice_x;
		public short drop_pice_y;
		public short drop_pice_rot;
		/// <summary>
		/// Must hold at least CELL_NUM (196) entries, since ToBytes writes exactly that many.
		/// </summary>
		public byte[] cell_state_color = new byte[CELL_NUM];
		public string player_name = "";
		public string location_name = "";
		public int consecutive_win;
		public bool[] cotton_arrival_color_flag = new bool[COTTON_COLOR_NUM];

		public void SetPlayerName(string name, string location)
		{
			// Null becomes empty so that WriteName can encode it; an empty name is sent as 32 zero
			// bytes and reads back as empty.
			player_name = name ?? "";
			location_name = location ?? "";
		}

		public string GetPlayerName()
		{
			return player_name;
		}

		public void SetConsecutiveWin(int win)
		{
			consecutive_win = win;
		}

		public int GEtConsecutiveWin()
		{
			return consecutive_win;
		}

		public void SetCottonArrivalColorFlag(GameDataXcelObj.BlockArrivalData data)
		{
			for (int i = 0; i < COTTON_COLOR_NUM; i++)
			{
				// Reads the first 7 entries of arrival_val_array; any nonzero value marks that
				// colour as arrived.
				cotton_arrival_color_flag[i] = data.arrival_val_array[i] != 0;
			}
		}

		public bool[] GetCottonArrivalColorFlag()
		{
			return cotton_arrival_color_flag;
		}

		public byte[] ToBytes()
		{
			var buf = new byte[SendDataSize];
			// The stream wraps buf, which is SendDataSize long, so the writes below must add up to
			// exactly that. BinaryWriter writes numbers little-endian and each bool as one byte.
			using (var w = new BinaryWriter(new MemoryStream(buf)))
			{
				w.Write(data_kind); w.Write(need_state); w.Write(select_chara); w.Write(random_seed);
				w.Write(time_count); w.Write(frame_count); w.Write(open_frame_count);
				w.Write(open_wall_state); w.Write(open_user_index); w.Write(board_state); w.Write(drop_turn_num);
				w.Write(drop_pice, 0, 4); w.Write(next_drop_pice, 0, 4); w.Write(drop_spot_flag);
				w.Write(drop_pice_x); w.Write(drop_pice_y); w.Write(drop_pice_rot);
				w.Write(cell_state_color, 0, CELL_NUM);
				WriteName(w, player_name); WriteName(w, location_name);
				w.Write(consecutive_win);
				foreach (bool flag in cotton_arrival_color_flag) w.Write(flag);
			}
			return buf;
		}

		public static P2PData FromBytes(byte[] buf)
		{
			var d = new P2PData();
			using (var r = new BinaryReader(new MemoryStream(buf)))
			{
				// Expects a buffer laid out by ToBytes; UpdateSelf only passes buffers of exactly
				// SendDataSize bytes.
				d.data_kind = r.ReadInt32(); d.need_state = r.ReadByte(); d.select_chara = r.ReadByte(); d.random_seed = r.ReadUInt32();
				d.time_count = r.ReadInt64(); d.frame_count = r.ReadUInt64(); d.open_frame_count = r.ReadUInt64();
				d.open_wall_state = r.ReadByte(); d.open_user_index = r.ReadByte(); d.board_state = r.ReadInt32(); d.drop_turn_num = r.ReadUInt16();
				d.drop_pice = r.ReadBytes(4); d.next_drop_pice = r.ReadBytes(4); d.drop_spot_flag = r.ReadByte();
				d.drop_pice_x = r.ReadInt16(); d.drop_pice_y = r.ReadInt16(); d.drop_pice_rot = r.ReadInt16();
				d.cell_state_color = r.ReadBytes(CELL_NUM);
				d.player_name = ReadName(r); d.location_name = ReadName(r);
				d.consecutive_win = r.ReadInt32();
				for (int i = 0; i < COTTON_COLOR_NUM; i++) d.cotton_arrival_color_flag[i] = r.ReadBoolean();
			}
			return d;
		}

		static void WriteName(BinaryWriter w, string name)
		{
			// Encodes the name as UTF-8 into a fixed 32-byte field: shorter names are padded with
			// zeros and longer ones are cut at 32 bytes. For example, a 5-byte name leaves 27 zero
			// bytes.
			byte[] b = Encoding.UTF8.GetBytes(name);
			var field = new byte[NAME_SIZE];
			Array.Copy(b, field, Math.Min(b.Length, NAME_SIZE));
			w.Write(field);
		}

		static string ReadName(BinaryReader r)
		{
			byte[] field = r.ReadBytes(NAME_SIZE);
			// The name ends at the first zero byte; a field with no zero byte is read as all 32
			// bytes.
			int len = Array.IndexOf(field, (byte)0);
			return Encoding.UTF8.GetString(field, 0, len < 0 ? NAME_SIZE : len);
		}
	}

	private OnlineVSPartsBase.eSetupState setup_state = OnlineVSPartsBase.eSetupState.None;
	private NexPlugin.MatchmakeSession session = null;
	private bool is_host = false;
	private bool is_exit = true;
	/// <summary>
	/// Packets queued by UpdateSelf, oldest first; RecvData takes them from the front.
	/// </summary>
	private readonly List<P2PData> recv_list = new List<P2PData>();
	/// <summary>
	/// The frame gap below which IsSync counts both sides as in step; RequestMatching sets it back
	/// to 2.
	/// </summary>
	private int sync_diff_frame = 2;
	/// <summary>
	/// Indexed by StageMgr.Side and filled by SetUserName.
	/// </summary>
	private string[] user_names = new string[(int)StageMgr.Side.Max] { "", "" };
	private int[] consecutive_wins = new int[(int)StageMgr.Side.Max];

	/// <summary> 今の連勝数 </summary>
	public int ConsecutiveWin { get; private set; }
	/// <summary> このクレジットでの最大連勝数 </summary>
	public int MaxConsecutiveWin { get; private set; }
	/// <summary> 残りライフ </summary>
	public int CanPlayCount { get; private set; } = CAN_PLAY_COUNT_MAX;
	/// <summary> マッチング残り時間(秒)、シーンが減らす </summary>
	public float MattchingRemainTime = MATCHING_TIME;

	protected override void OnCreate()
	{
		SetupInterface();
	}

	void OnDestroy()
	{
		session?.Close();
	}

	private void SetupInterface()
	{
		setup_state = OnlineVSPartsBase.eSetupState.Ready;
	}

	/// <summary> 接続初期化、マッチングを始める </summary>
	public void Init()
	{
		// SetupInterface runs only when the state is not Ready, and a fresh matching then starts
		// in every case.
		if (setup_state != OnlineVSPartsBase.eSetupState.Ready)
		{
			SetupInterface();
		}
		RequestMatching();
	}

	/// <summary> オンラインのクレジット開始 </summary>
	public void InitWork()
	{
		ConsecutiveWin = 0;
		MaxConsecutiveWin = 0;
		InitContinue();
	}

	/// <summary> コンティニュー時、ライフとマッチング時間を戻す </summary>
	public void InitContinue()
	{
		CanPlayCount = CAN_PLAY_COUNT_MAX;
		MattchingRemainTime = MATCHING_TIME;
	}

	public bool IsAvailable()
	{
		return setup_state == OnlineVSPartsBase.eSetupState.Ready;
	}

	public OnlineVSPartsBase.eSetupState GetInterfaceSetupState()
	{
		return setup_state;
	}

	public bool IsValid()
	{
		return setup_state == OnlineVSPartsBase.eSetupState.Ready;
	}

	public void RequestMatching()
	{
		// Any earlier session is closed and its queued packets are dropped, so packets from a
		// previous peer never reach RecvData.
		session?.Close();
		recv_list.Clear();
		sync_diff_frame = 2;
		session = new NexPlugin.MatchmakeSession();
		is_exit = false;
		Apm3Debug.AddLog("マッチング開始");
	}

	public void UpdateSelf()
	{
		if (session == null)
		{
			return;
		}
		session.Update();
		if (session.State == NexPlugin.MatchmakeSession.eState.Connected)
		{
			// is_host is read only while connected; otherwise it keeps its last value.
			is_host = session.IsHost;
		}
		byte[] buf;
		// Drains every packet that arrived since the last call and discards those whose length is
		// not SendDataSize.
		while ((buf = session.Receive()) != null)
		{
			if (buf.Length == SendDataSize)
			{
				recv_list.Add(P2PData.FromBytes(buf));
			}
		}
		// Packets received in this same call stay queued after the session closes. is_exit then
		// stays true until the next RequestMatching.
		if (session.State == NexPlugin.MatchmakeSession.eState.Closed)
		{
			session = null;
			is_exit = true;
			Apm3Debug.AddLog("接続終了");
		}
	}

	public bool IsMatching()
	{
		return session != null && session.State == NexPlugin.MatchmakeSession.eState.Searching;
	}

	public bool IsP2PConnect()
	{
		return session != null && session.State == NexPlugin.MatchmakeSession.eState.Connected;
	}

	public bool IsHost()
	{
		return is_host;
	}

	public bool IsEixt()
	{
		return is_exit;
	}

	/// <summary> 接続を終わらせる、終わると IsEixt が true </summary>
	public void NeedEndConnect()
	{
		// is_exit becomes true in the UpdateSelf call that sees the session in the Closed state.
		session?.Close();
	}

	public void SetSendData(P2PData data)
	{
		// With no session, nothing is sent.
		session?.Send(data.ToBytes());
	}

	/// <summary> 相手から届いた一番古いデータ、なければ null </summary>
	public P2PData RecvData(int index)
	{
		if (recv_list.Count == 0)
		{
			return null;
		}
		P2PData data = recv_list[0];
		// Removing the front entry means each packet is handed out once, in arrival order.
		recv_list.RemoveAt(0);
		return data;
	}

	/// <summary> フレーム差が同期フレーム差未満なら同期している </summary>
	public bool IsSync(P2PData my_data, P2PData recv_data)
	{
		if (my_data == null || recv_data == null)
		{
			return false;
		}
		// Frame counts are compared as signed values. With the default of 2, frames 100 and 101
		// are in sync (gap 1), but 100 and 102 are not (gap 2).
		return Math.Abs((long)my_data.frame_count - (long)recv_data.frame_count) < sync_diff_frame;
	}

	public void SetSyncDiffFrame(int diff_frame)
	{
		sync_diff_frame = diff_frame;
	}

	public int GetLatency()
	{
		// Returns 0 when there is no session.
		return session != null ? session.LatencyMs : 0;
	}

	public void SetUserName(StageMgr.Side side, string name, int consecutive_win)
	{
		user_names[(int)side] = name;
		consecutive_wins[(int)side] = consecutive_win;
	}

	public string[] GetUserName()
	{
		// Returns the array itself, so callers see later SetUserName changes.
		return user_names;
	}

	public int[] GetConcutiveWins()
	{
		return consecutive_wins;
	}

	/// <summary> 勝ち、連勝数が上限に届いたら true (負けと同じく終わる) </summary>
	public bool SetWin()
	{
		// A streak of 98 becomes 99 and the method returns true. MaxConsecutiveWin keeps the best
		// streak of the credit, since InitWork clears it and InitContinue does not.
		ConsecutiveWin++;
		MaxConsecutiveWin = Mathf.Max(MaxConsecutiveWin, ConsecutiveWin);
		return ConsecutiveWin >= CONSECUTIVE_WIN_MAX;
	}

	public void SetLose()
	{
		// A loss ends the streak and costs one life. Starting from CAN_PLAY_COUNT_MAX of 3, the
		// third loss leaves 0 and IsCanPlayBattle turns false.
		ConsecutiveWin = 0;
		CanPlayCount--;
	}

	public bool IsCanPlayBattle()
	{
		// Both a life and matching time must remain; either one reaching 0 makes this false until
		// InitContinue restores them.
		return CanPlayCount > 0 && MattchingRemainTime > 0;
	}
}
