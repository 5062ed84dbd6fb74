// Stand-in for the NexPlugin online SDK's matchmaking and P2P session, which needs the online
// service: two programs on this machine that ask for a match find each other over UDP on the
// loopback, at the port set by NEXPLUGIN_PORT (47800 when unset). The first to ask holds that
// port and waits; the next one joins it. A program alone finds nobody.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace NexPlugin
{
	public class MatchmakeSession : IDisposable
	{
		public enum eState { Searching, Connected, Closed }

		const byte JOIN = 1, ACCEPT = 2, DATA = 3, PING = 4, PONG = 5, BYE = 6;
		const double JOIN_INTERVAL_SEC = 0.5, PING_INTERVAL_SEC = 1.0, TIMEOUT_SEC = 10.0;

		public static int Port
		{
			get { int port; return int.TryParse(Environment.GetEnvironmentVariable("NEXPLUGIN_PORT"), out port) ? port : 47800; }
		}

		readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		readonly IPEndPoint gathering = new IPEndPoint(IPAddress.Loopback, Port);
		readonly Queue<byte[]> received = new Queue<byte[]>();
		EndPoint peer;
		DateTime last_send, last_recv, last_ping;

		public eState State { get; private set; } = eState.Searching;
		public bool IsHost { get; private set; }
		public int LatencyMs { get; private set; }

		public MatchmakeSession()
		{
			try
			{
				socket.Bind(gathering);
				IsHost = true;
			}
			catch (SocketException)
			{
				socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			}
		}

		/// <summary>Sends the join requests and pings that are due and takes in what arrived.</summary>
		public void Update()
		{
			if (State == eState.Closed) return;
			DateTime now = DateTime.Now;
			if (State == eState.Searching && !IsHost && (now - last_send).TotalSeconds >= JOIN_INTERVAL_SEC)
				SendRaw(gathering, JOIN, new byte[0]);

			byte[] buf = new byte[65536];
			while (State != eState.Closed && socket.Available > 0)
			{
				EndPoint from = new IPEndPoint(IPAddress.Any, 0);
				int len;
				try { len = socket.ReceiveFrom(buf, ref from); }
				catch (SocketException) { continue; }
				if (len > 0) Handle(buf[0], buf.AsSpan(1, len - 1).ToArray(), from, now);
			}

			if (State == eState.Connected)
			{
				if ((now - last_ping).TotalSeconds >= PING_INTERVAL_SEC)
				{
					last_ping = now;
					SendRaw(peer, PING, BitConverter.GetBytes(now.Ticks));
				}
				if ((now - last_recv).TotalSeconds >= TIMEOUT_SEC) Close();
			}
		}

		void Handle(byte kind, byte[] body, EndPoint from, DateTime now)
		{
			if (State == eState.Searching)
			{
				if ((IsHost && kind == JOIN) || (!IsHost && kind == ACCEPT))
				{
					peer = from;
					if (IsHost) SendRaw(peer, ACCEPT, new byte[0]);
					State = eState.Connected;
					last_recv = now;
				}
				return;
			}
			// Another program looking for a match: this session is taken.
			if (!from.Equals(peer)) return;
			last_recv = now;
			switch (kind)
			{
				case JOIN: SendRaw(peer, ACCEPT, new byte[0]); break;
				case DATA: received.Enqueue(body); break;
				case PING: SendRaw(peer, PONG, body); break;
				case PONG: LatencyMs = (int)(now - new DateTime(BitConverter.ToInt64(body, 0))).TotalMilliseconds; break;
				case BYE: Close(); break;
			}
		}

		public void Send(byte[] data)
		{
			if (State == eState.Connected) SendRaw(peer, DATA, data);
		}

		/// <summary>The oldest data the peer sent that is not taken yet, or null.</summary>
		public byte[] Receive()
		{
			return received.Count > 0 ? received.Dequeue() : null;
		}

		public void Close()
		{
			if (State == eState.Closed) return;
			if (State == eState.Connected) SendRaw(peer, BYE, new byte[0]);
			State = eState.Closed;
			socket.Close();
		}

		public void Dispose()
		{
			Close();
		}

		void SendRaw(EndPoint to, byte kind, byte[] body)
		{
			byte[] packet = new byte[body.Length + 1];
			packet[0] = kind;
			body.CopyTo(packet, 1);
			try { socket.SendTo(packet, to); }
			catch (SocketException) { }
			last_send = DateTime.Now;
		}
	}
}
