// Stand-in for the ABaaSGs game server: a loopback answering the client's requests from a JSON file beside the program (the ABAASGS_STORE setting points it elsewhere).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

public static partial class ABaaSGs
{
	static class Server
	{
		/// <summary>A user's best entry in one ranking.</summary>
		class Record
		{
			public int ranking_id;
			public uint user_id;
			public string name;
			public uint score;
			public uint sub_score;
			public string optional_data;
			public int filter1;
			public int filter2;
			public int filter3;
			public string modified;
		}

		class Store
		{
			public List<ResponseUserAll_User> users = new List<ResponseUserAll_User>();
			public List<Record> records = new List<Record>();
			public string app_data;
		}

		static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { IncludeFields = true };

		static string FilePath => Environment.GetEnvironmentVariable("ABAASGS_STORE") ?? Path.Combine(AppContext.BaseDirectory, "abaasgs_store.json");

		/// <summary>Answers one request: HTTP 200 and code SUCCESS with the response JSON, 400 and INVALID_REQUEST for a request it cannot read, 500 when the store cannot be read or written.</summary>
		public static string Handle(string api, string json, out int http, out int code)
		{
			http = 200;
			code = (int)ABAASGS_SERVER_CODE.SUCCESS;
			string answer;
			try
			{
				answer = Answer(api, json);
			}
			catch (IOException)
			{
				http = 500;
				return "";
			}
			if (answer == null)
			{
				http = 400;
				code = (int)ABAASGS_SERVER_CODE.INVALID_REQUEST;
				return "";
			}
			return answer;
		}

		static T Read<T>(string json) where T : class
		{
			try { return JsonSerializer.Deserialize<T>(json, s_Json); }
			catch (JsonException) { return null; }
		}

		static string Write(object o) { return JsonSerializer.Serialize(o, o.GetType(), s_Json); }

		static Store Load()
		{
			if (!File.Exists(FilePath)) return new Store();
			try { return JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), s_Json) ?? new Store(); }
			catch (JsonException e) { throw new IOException("ABaaSGs store unreadable: " + FilePath, e); }
		}

		static void Save(Store store) { File.WriteAllText(FilePath, Write(store)); }

		static string Answer(string api, string json)
		{
			switch (api)
			{
				case "checkServer":
					return "{}";
				case "keepPlay":
					return Read<SendKeepPlayAll>(json)?.user == null ? null : "{}";
				case "downloadUserData":
				{
					var req = Read<SendDownloadUserData>(json);
					if (req?.user == null || !ValidId(req.user.user_id)) return null;
					var store = Load();
					var user = FindOrAdd(store, req.user.user_id);
					Save(store);
					return UserAnswer(store, user, (req.user.rankings ?? new SendDownloadUserData_User_Ranking[0]).Select(r => r.ranking_id));
				}
				case "uploadUserData":
				{
					var req = Read<SendUploadUserData>(json);
					if (req?.user == null || !ValidId(req.user.user_id)) return null;
					var store = Load();
					var user = FindOrAdd(store, req.user.user_id);
					if (req.user.name != null) user.name = req.user.name;
					if (req.user.savedata != null) user.savedata = req.user.savedata;
					var rankings = req.rankings ?? new SendUploadUserData_Ranking[0];
					foreach (var r in rankings) Enter(store, user, r);
					Save(store);
					return UserAnswer(store, user, rankings.Select(r => r.ranking_id));
				}
				case "downloadRankingData":
				case "downloadRankingArchive":
				{
					// The loopback keeps one ranking period, so the archive is the current ranking.
					var req = Read<SendRankingAll>(json);
					if (req?.rankings == null) return null;
					var store = Load();
					return Write(new ResponceRankingAll { rankings = req.rankings.Select(q => new ResponceRankingAll_Ranking { records = Records(store, q) }).ToArray() });
				}
				case "convertId":
				{
					var req = Read<SendConvertIDAll>(json);
					if (string.IsNullOrEmpty(req?.code)) return null;
					return Write(new ResponceConvertIDAll { user_id = DeriveId(req.code) });
				}
				case "createAccessCode":
				{
					var digits = new StringBuilder();
					for (int i = 0; i < 20; i++) digits.Append(Random.Shared.Next(10));
					return "{\"access_code\":\"" + digits + "\"}";
				}
				case "uploadAppData":
				{
					if (Read<System.Text.Json.Nodes.JsonNode>(json) == null) return null;
					var store = Load();
					store.app_data = json;
					Save(store);
					return "{}";
				}
				case "downloadAppData":
					return Load().app_data ?? "{}";
			}
			return null;
		}

		static bool ValidId(uint id) { return id != 0 && id != uint.MaxValue; }

		static ResponseUserAll_User FindOrAdd(Store store, uint id)
		{
			var user = store.users.Find(u => u.user_id == id);
			if (user == null)
			{
				user = new ResponseUserAll_User { user_id = id, name = "" };
				store.users.Add(user);
			}
			return user;
		}

		/// <summary>Best first: higher score, then higher sub score, then the earlier entry.</summary>
		static List<Record> Ranked(Store store, int ranking_id)
		{
			return store.records.Where(r => r.ranking_id == ranking_id)
				.OrderByDescending(r => r.score).ThenByDescending(r => r.sub_score).ThenBy(r => r.modified, StringComparer.Ordinal).ToList();
		}

		/// <summary>Keeps the user's entry in that ranking, replaced only by a better one.</summary>
		static void Enter(Store store, ResponseUserAll_User user, SendUploadUserData_Ranking r)
		{
			var old = store.records.Find(e => e.ranking_id == r.ranking_id && e.user_id == user.user_id);
			if (old != null)
			{
				if (r.score < old.score || (r.score == old.score && r.sub_score <= old.sub_score)) { old.name = user.name; return; }
				store.records.Remove(old);
			}
			store.records.Add(new Record
			{
				ranking_id = r.ranking_id, user_id = user.user_id, name = user.name, score = r.score, sub_score = r.sub_score,
				optional_data = r.optional_data, filter1 = r.filter1, filter2 = r.filter2, filter3 = r.filter3,
				modified = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
			});
		}

		static string UserAnswer(Store store, ResponseUserAll_User user, IEnumerable<int> ranking_ids)
		{
			var ranks = ranking_ids.Select(id =>
			{
				var list = Ranked(store, id);
				int i = list.FindIndex(e => e.user_id == user.user_id);
				return new ResponseUserAll_User_Ranking { rank = (uint)(i + 1), total = (uint)list.Count, score = i < 0 ? 0 : list[i].score, modified = i < 0 ? null : list[i].modified };
			}).ToArray();
			return Write(new ResponseUserAll { user = new ResponseUserAll_User { user_id = user.user_id, name = user.name, savedata = user.savedata, rankings = ranks } });
		}

		/// <summary>Up to count records (all when count is 0), filters of 0 matching everything; null when there are none.</summary>
		static ResponceRankingAll_Ranking_Record[] Records(Store store, SendRankingAll_Ranking q)
		{
			var list = Ranked(store, q.ranking_id).Where(e =>
				(q.filter1 == 0 || e.filter1 == q.filter1) && (q.filter2 == 0 || e.filter2 == q.filter2) && (q.filter3 == 0 || e.filter3 == q.filter3)
				&& (q.user_filter == null || q.user_filter.Length == 0 || q.user_filter.Contains(e.user_id)));
			if (q.count > 0) list = list.Take(q.count);
			var records = list.Select(e => new ResponceRankingAll_Ranking_Record { name = e.name, optional_data = e.optional_data }).ToArray();
			return records.Length == 0 ? null : records;
		}

		/// <summary>A stable id from the code (FNV-1a), never 0 or uint.MaxValue.</summary>
		static uint DeriveId(string code)
		{
			uint h = 2166136261;
			foreach (byte b in Encoding.UTF8.GetBytes(code)) { h ^= b; h *= 16777619; }
			return ValidId(h) ? h : 1;
		}
	}
}
