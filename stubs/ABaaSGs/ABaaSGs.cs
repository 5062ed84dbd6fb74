// Stand-in for the ABaaSGs game-server client library: requests are queued by request id and answered on gsUpdate by a loopback server on this machine (see ABaaSGsServer.cs); without a title server address nothing is sent.
using System;
using System.Collections.Generic;
using System.Text;

public static partial class ABaaSGs
{
	/// <summary>Library call results; STATUS_OK and STATUS_SUCCESS are the same value.</summary>
	public enum LIBAPI_STATUS
	{
		STATUS_OK = 0,
		STATUS_SUCCESS = 0,
		STATUS_BUSY = 1,
		STATUS_ERR_PARAMETER = -1,
		STATUS_ERR_NOT_CONFIGURED = -2,
		STATUS_ERR_COMMUNICATION = -3,
		STATUS_ERR_NO_REQUEST = -4,
		STATUS_ERR_CANCELED = -5,
	}

	/// <summary>The library's success code under its other name.</summary>
	public static class ABAASGS_LIB_CODE
	{
		public const LIBAPI_STATUS SUCCESS = LIBAPI_STATUS.STATUS_SUCCESS;
	}

	/// <summary>Status codes the server puts beside the HTTP status.</summary>
	public enum ABAASGS_SERVER_CODE
	{
		SUCCESS = 0,
		INVALID_REQUEST = 1,
		USERID_NOT_UNIQUE = 2,
	}

	/// <summary>The same server codes, as the game logs them.</summary>
	public enum eABaaSGsState
	{
		SUCCESS = ABAASGS_SERVER_CODE.SUCCESS,
		INVALID_REQUEST = ABAASGS_SERVER_CODE.INVALID_REQUEST,
		USERID_NOT_UNIQUE = ABAASGS_SERVER_CODE.USERID_NOT_UNIQUE,
	}

	[Serializable]
	public struct ABAASGS_SERVER_STATUS
	{
		public int httpStatus;
		public int abaasGsStatus;
	}

	/// <summary>One request as the game tracks it.</summary>
	[Serializable]
	public class ABAASGS_STATUS
	{
		public byte request_id;
		public ABAASGS_SERVER_STATUS serverStatus;
		public LIBAPI_STATUS libStatus;
		public bool is_complete;
		public Action<ABAASGS_STATUS, string> result_callback;
		public string api_name;

		public ABAASGS_STATUS() { }
		public ABAASGS_STATUS(byte request_id, Action<ABAASGS_STATUS, string> result_callback, string api_name)
		{
			this.request_id = request_id;
			this.result_callback = result_callback;
			this.api_name = api_name;
		}
	}

	public struct CLIENT_CONFIG
	{
		public string keychipId;
		public ushort locationId;
	}

	public struct TITLESERVER_CONFIG
	{
		public string strGameId;
		public string strServerURI;
		public int majorVersion;
		public int minorVersion;
		public byte[] titleKey;
	}

	public struct CONNECTION_CONFIG
	{
		public int connectionTimeoutSec;
		public int bandLimitted;
		public string strDefaultUserAgent;
		public bool bCompress;
		public bool bEncrypt;
	}

	public delegate void AbaasGsDebugOutputFuncDelegate(string msg);

	class Request
	{
		public byte id;
		public string api;
		public string json;
		public bool done;
		public LIBAPI_STATUS lib;
		public ABAASGS_SERVER_STATUS server;
		public string response = "";
	}

	static int s_DebugLevel;
	static CLIENT_CONFIG? s_Client;
	static TITLESERVER_CONFIG? s_TitleServer;
	static readonly List<Request> s_Requests = new List<Request>();
	static readonly Dictionary<byte, string> s_Received = new Dictionary<byte, string>();

	public static LIBAPI_STATUS gsSetDebugLevel(int level)
	{
		s_DebugLevel = level;
		return LIBAPI_STATUS.STATUS_OK;
	}

	public static LIBAPI_STATUS setClientConfig(CLIENT_CONFIG config)
	{
		if (string.IsNullOrEmpty(config.keychipId)) return LIBAPI_STATUS.STATUS_ERR_PARAMETER;
		s_Client = config;
		return LIBAPI_STATUS.STATUS_OK;
	}

	/// <summary>An empty server address (an unauthenticated cabinet) is refused and leaves the library unconfigured.</summary>
	public static LIBAPI_STATUS setTitleServerConfig(TITLESERVER_CONFIG config)
	{
		if (string.IsNullOrEmpty(config.strServerURI) || string.IsNullOrEmpty(config.strGameId))
		{
			s_TitleServer = null;
			return LIBAPI_STATUS.STATUS_ERR_PARAMETER;
		}
		s_TitleServer = config;
		return LIBAPI_STATUS.STATUS_OK;
	}

	static LIBAPI_STATUS Start(byte id, string api, string json)
	{
		if (s_Client == null || s_TitleServer == null) return LIBAPI_STATUS.STATUS_ERR_NOT_CONFIGURED;
		if (json == null) return LIBAPI_STATUS.STATUS_ERR_PARAMETER;
		s_Requests.Add(new Request { id = id, api = api, json = json });
		Log(1, "ABaaSGs request " + id + " " + api + " " + json);
		return LIBAPI_STATUS.STATUS_OK;
	}

	public static LIBAPI_STATUS checkServer(byte requestNo) { return Start(requestNo, "checkServer", ""); }
	public static LIBAPI_STATUS downloadUserData(byte requestNo, bool start, string json) { return Start(requestNo, "downloadUserData", json); }
	public static LIBAPI_STATUS uploadUserData(byte requestNo, bool endplay, string json) { return Start(requestNo, "uploadUserData", json); }
	public static LIBAPI_STATUS keepPlay(byte requestNo, string json) { return Start(requestNo, "keepPlay", json); }
	public static LIBAPI_STATUS downloadRankingData(byte requestNo, string json) { return Start(requestNo, "downloadRankingData", json); }
	public static LIBAPI_STATUS downloadRankingArchive(byte requestNo, string json) { return Start(requestNo, "downloadRankingArchive", json); }
	public static LIBAPI_STATUS downloadAppData(byte requestNo, string json) { return Start(requestNo, "downloadAppData", json); }
	public static LIBAPI_STATUS uploadAppData(byte requestNo, string json) { return Start(requestNo, "uploadAppData", json); }
	public static LIBAPI_STATUS convertId(byte requestNo, string json) { return Start(requestNo, "convertId", json); }
	public static LIBAPI_STATUS createAccessCode(byte requestNo) { return Start(requestNo, "createAccessCode", ""); }

	/// <summary>Sends every waiting request to the loopback server and keeps its answer.</summary>
	public static LIBAPI_STATUS gsUpdate()
	{
		foreach (var r in s_Requests)
		{
			if (r.done) continue;
			r.done = true;
			r.lib = LIBAPI_STATUS.STATUS_OK;
			r.response = Server.Handle(r.api, r.json, out r.server.httpStatus, out r.server.abaasGsStatus);
			Log(1, "ABaaSGs answer " + r.id + " " + r.api + " HTTP " + r.server.httpStatus + " GS " + r.server.abaasGsStatus + " " + r.response);
		}
		return LIBAPI_STATUS.STATUS_OK;
	}

	/// <summary>The oldest request under requestNo: busy until gsUpdate answers it, then its result (and its JSON for gsGetRecvJson).</summary>
	public static LIBAPI_STATUS gsGetResult(byte requestNo, ref ABAASGS_SERVER_STATUS serverStatus)
	{
		var r = s_Requests.Find(q => q.id == requestNo);
		if (r == null) return LIBAPI_STATUS.STATUS_ERR_NO_REQUEST;
		if (!r.done) return LIBAPI_STATUS.STATUS_BUSY;
		s_Requests.Remove(r);
		serverStatus = r.server;
		s_Received[requestNo] = r.response;
		return r.lib;
	}

	/// <summary>Length of the last received JSON for requestNo, without the terminating null.</summary>
	public static int gsGetRecvJsonSize(byte requestNo)
	{
		return s_Received.TryGetValue(requestNo, out var json) ? json.Length : 0;
	}

	public static LIBAPI_STATUS gsGetRecvJson(int requestNo, StringBuilder buffer, int size)
	{
		if (buffer == null || requestNo < 0 || requestNo > byte.MaxValue || !s_Received.TryGetValue((byte)requestNo, out var json)) return LIBAPI_STATUS.STATUS_ERR_NO_REQUEST;
		buffer.Clear();
		if (json.Length + 1 > size) return LIBAPI_STATUS.STATUS_ERR_PARAMETER;
		buffer.Append(json);
		return LIBAPI_STATUS.STATUS_OK;
	}

	/// <summary>Cancels the oldest request under requestNo; its result then reads as canceled.</summary>
	public static LIBAPI_STATUS gsCancel(byte requestNo)
	{
		var r = s_Requests.Find(q => q.id == requestNo && !q.done);
		if (r == null) return LIBAPI_STATUS.STATUS_ERR_NO_REQUEST;
		r.done = true;
		r.lib = LIBAPI_STATUS.STATUS_ERR_CANCELED;
		return LIBAPI_STATUS.STATUS_OK;
	}

	static void Log(int level, string msg)
	{
		if (s_DebugLevel >= level) Console.WriteLine(msg);
	}
}
