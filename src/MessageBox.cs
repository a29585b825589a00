/*
 * Shows one message; each call replaces the text before it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageBox : Singleton<MessageBox>
{
	[Header("메시지")]
	public Text		m_MessageText;

	public void Message(string in_Message)
	{
		m_MessageText.text = in_Message;
	}
}
