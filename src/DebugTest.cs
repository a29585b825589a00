/*
 * Writes one given string into an on-screen Text field.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugTest : Singleton<DebugTest>
{
	[Header("디버그 출력")]
	public Text		m_DebugText;

	public void Text(string in_Text)
	{
		m_DebugText.text = in_Text;
	}
}
