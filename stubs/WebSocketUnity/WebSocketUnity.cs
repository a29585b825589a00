// Replacement of the WebSocketUnity plug-in, written from NetManager's calls, over .NET's ClientWebSocket.
// Open connects before it returns; the messages then come from a background thread.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

public interface WebSocketUnityDelegate
{
	void OnWebSocketUnityOpen(string sender);
	void OnWebSocketUnityClose(string reason);
	void OnWebSocketUnityReceiveMessage(string message);
	void OnWebSocketUnityReceiveDataOnMobile(string base64EncodedData);
	void OnWebSocketUnityReceiveData(byte[] data);
	void OnWebSocketUnityError(string error);
}

public class WebSocketUnity
{
	private string					m_sUrl;
	private WebSocketUnityDelegate	m_Delegate;
	private ClientWebSocket			m_Socket = new ClientWebSocket();

	public WebSocketUnity(string url, WebSocketUnityDelegate callback)
	{
		m_sUrl		= url;
		m_Delegate	= callback;
	}

	public void Open()
	{
		try
		{
			m_Socket.ConnectAsync(new Uri(m_sUrl), CancellationToken.None).Wait();
		}
		catch (Exception exception)
		{
			m_Delegate.OnWebSocketUnityError(exception.Message);
			return;
		}

		m_Delegate.OnWebSocketUnityOpen(m_sUrl);
		new Thread(Receive) { IsBackground = true }.Start();
	}

	private void Receive()
	{
		byte[] buffer = new byte[65536];
		MemoryStream message = new MemoryStream();

		try
		{
			while (true)
			{
				WebSocketReceiveResult result = m_Socket.ReceiveAsync(buffer, CancellationToken.None).Result;

				if (result.MessageType == WebSocketMessageType.Close)
				{
					m_Delegate.OnWebSocketUnityClose(result.CloseStatusDescription);
					m_Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
					return;
				}

				message.Write(buffer, 0, result.Count);
				if (!result.EndOfMessage)
				{
					continue;
				}

				byte[] data = message.ToArray();
				message.SetLength(0);

				if (result.MessageType == WebSocketMessageType.Binary)
				{
					m_Delegate.OnWebSocketUnityReceiveData(data);
				}
				else
				{
					m_Delegate.OnWebSocketUnityReceiveMessage(Encoding.UTF8.GetString(data));
				}
			}
		}
		catch (Exception exception)
		{
			m_Delegate.OnWebSocketUnityError(exception.Message);
		}
	}

	public void Send(byte[] data)
	{
		try
		{
			m_Socket.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
		}
		catch (Exception exception)
		{
			m_Delegate.OnWebSocketUnityError(exception.Message);
		}
	}

	public void Close()
	{
		if (IsOpened())
		{
			m_Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
		}
	}

	public bool IsOpened()
	{
		return m_Socket.State == WebSocketState.Open;
	}

	public byte[] decodeBase64String(string base64EncodedData)
	{
		return Convert.FromBase64String(base64EncodedData);
	}
}
