// Stand-in for the ABaaSGs game-server client library: the JSON request and response classes the game fills and reads (public fields).
using System;

public static partial class ABaaSGs
{
	[Serializable]
	public class SendUploadUserData
	{
		public SendUploadUserData_User user = new SendUploadUserData_User();
		public SendUploadUserData_Ranking[] rankings;
	}

	[Serializable]
	public class SendUploadUserData_User
	{
		public uint user_id;
		public string name;
		public SendUploadUserData_SaveData savedata;
		public SendUploadUserData_User_PlayLog[] playlogs;
	}

	[Serializable]
	public class SendUploadUserData_SaveData
	{
		public int high_score;
		public double paly_time;
		public int use_chara;
		public int max_combo;
		public uint total_vs;
		public uint total_win;
	}

	[Serializable]
	public class SendUploadUserData_Ranking
	{
		public int ranking_id;
		public uint score;
		public uint sub_score;
		public string optional_data;
		public int filter1;
		public int filter2;
		public int filter3;
	}

	[Serializable]
	public class SendUploadUserData_User_PlayLog
	{
		public string start_time;
		public string end_time;
		public uint use_credit;
		public string option_data;

		public SendUploadUserData_User_PlayLog() { }
		public SendUploadUserData_User_PlayLog(DateTime start, DateTime end, uint credit, string option_json)
		{
			start_time = start.ToString("yyyy-MM-dd HH:mm:ss");
			end_time = end.ToString("yyyy-MM-dd HH:mm:ss");
			use_credit = credit;
			option_data = option_json;
		}
	}

	[Serializable]
	public class SendUploadUserData_User_PlayLog_OptionData
	{
		public int use_chara;

		public SendUploadUserData_User_PlayLog_OptionData(int use_chara) { this.use_chara = use_chara; }
	}

	[Serializable]
	public class SendDownloadUserData
	{
		public SendDownloadUserData_User user = new SendDownloadUserData_User();
	}

	[Serializable]
	public class SendDownloadUserData_User
	{
		public uint user_id;
		public SendDownloadUserData_User_Ranking[] rankings;
	}

	[Serializable]
	public class SendDownloadUserData_User_Ranking
	{
		public int ranking_id;
		public int type;
		public int teid;
	}

	[Serializable]
	public class ResponseUserAll
	{
		public ResponseUserAll_User user = new ResponseUserAll_User();
	}

	[Serializable]
	public class ResponseUserAll_User
	{
		public uint user_id;
		public string name;
		public SendUploadUserData_SaveData savedata = new SendUploadUserData_SaveData();
		public ResponseUserAll_User_Ranking[] rankings;
	}

	/// <summary>The user's place in one ranking: rank 0 when not ranked, total entries, best score, when it was set.</summary>
	[Serializable]
	public class ResponseUserAll_User_Ranking
	{
		public uint rank;
		public uint total;
		public uint score;
		public string modified;
	}

	[Serializable]
	public class SendRankingAll
	{
		public SendRankingAll_Ranking[] rankings;
	}

	[Serializable]
	public class SendRankingAll_Ranking
	{
		public int ranking_id;
		public int type;
		public int filter1;
		public int filter2;
		public int filter3;
		public int count;
		public uint[] user_filter;
	}

	[Serializable]
	public class ResponceRankingAll
	{
		public ResponceRankingAll_Ranking[] rankings;
	}

	[Serializable]
	public class ResponceRankingAll_Ranking
	{
		public ResponceRankingAll_Ranking_Record[] records;
	}

	[Serializable]
	public class ResponceRankingAll_Ranking_Record
	{
		public string name;
		public string optional_data;
	}

	[Serializable]
	public class SendKeepPlayAll
	{
		public SendKeepPlayAll_User user;
	}

	[Serializable]
	public class SendKeepPlayAll_User
	{
		public uint user_id;
	}

	[Serializable]
	public class SendConvertIDAll
	{
		public string code;
	}

	[Serializable]
	public class ResponceConvertIDAll
	{
		public uint user_id;
	}
}
