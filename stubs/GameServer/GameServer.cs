// Stand-in for the game server, not the real one: on 127.0.0.1, one client at a time, it answers
// each request with the next unused line of its id in a replies file (see README) and prints what it gets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public class GameServer : IDisposable
{
	public readonly int		m_iPort;

	private HttpListener	m_Listener = new HttpListener();
	private WebSocket		m_Socket;
	private Dictionary<string, Queue<string>> m_Replies = new Dictionary<string, Queue<string>>();

	public GameServer(IEnumerable<string> replies)
	{
		foreach (string line in replies.Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith("#")))
		{
			string id = line.Substring(0, line.IndexOf(':')).Trim();
			if (!m_Replies.ContainsKey(id))
			{
				m_Replies[id] = new Queue<string>();
			}
			m_Replies[id].Enqueue(line.Substring(line.IndexOf(':') + 1));
		}

		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		m_iPort = ((IPEndPoint) probe.LocalEndpoint).Port;
		probe.Stop();

		m_Listener.Prefixes.Add("http://127.0.0.1:" + m_iPort + "/");
		m_Listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	private void Serve()
	{
		try
		{
			while (true)
			{
				m_Socket = m_Listener.GetContext().AcceptWebSocketAsync(null).Result.WebSocket;
				try
				{
					while (Answer())
					{
					}
				}
				catch (Exception)
				{
				}
			}
		}
		catch (Exception)
		{
		}
	}

	// 요청 하나를 받아 답한다 : 연결이 끝나면 false
	private bool Answer()
	{
		byte[] buffer = new byte[65536];
		int size = 0;
		WebSocketReceiveResult result;
		do
		{
			result = m_Socket.ReceiveAsync(new ArraySegment<byte>(buffer, size, buffer.Length - size), CancellationToken.None).Result;
			size += result.Count;
		} while (!result.EndOfMessage);

		if (result.MessageType == WebSocketMessageType.Close)
		{
			return false;
		}

		string id = BitConverter.ToUInt16(buffer, 2).ToString();
		Console.WriteLine("server got " + id + " " + Convert.ToHexString(buffer, 4, size - 4));

		if (!m_Replies.TryGetValue(id, out Queue<string> lines) || lines.Count == 0)
		{
			return true;
		}

		List<string> packet = new List<string>();
		foreach (Match token in Regex.Matches(lines.Dequeue() + ";", "s\"[^\"]*\"|;|[^\\s;]+"))
		{
			if (token.Value != ";")
			{
				packet.Add(token.Value);
			}
			else if (packet.Count > 0 && packet[0] == "close")
			{
				m_Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "close", CancellationToken.None).Wait();
				return false;
			}
			else if (packet.Count > 0)
			{
				m_Socket.SendAsync(Encode(packet), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
				packet.Clear();
			}
		}
		return true;
	}

	// <id> <값>... : b BYTE, w WORD, i int, q int64, f float, s"글", x16진수
	private static byte[] Encode(List<string> packet)
	{
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);

		writer.Write((ushort) 0);
		writer.Write(ushort.Parse(packet[0]));
		foreach (string token in packet.Skip(1))
		{
			string value = token.Substring(1);
			switch (token[0])
			{
				case 'b': writer.Write(byte.Parse(value)); break;
				case 'w': writer.Write(ushort.Parse(value)); break;
				case 'i': writer.Write(int.Parse(value)); break;
				case 'q': writer.Write(ulong.Parse(value)); break;
				case 'f': writer.Write(float.Parse(value, CultureInfo.InvariantCulture)); break;
				case 's': byte[] text = Encoding.UTF8.GetBytes(value.Trim('"')); writer.Write((ushort) text.Length); writer.Write(text); break;
				case 'x': writer.Write(Convert.FromHexString(value)); break;
			}
		}

		byte[] data = stream.ToArray();
		BitConverter.TryWriteBytes(data.AsSpan(0, 2), (ushort) data.Length);
		return data;
	}

	public void Dispose()
	{
		try
		{
			m_Socket?.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "server stopped", CancellationToken.None).Wait();
		}
		catch (Exception)
		{
		}
		m_Listener.Close();
	}
}
