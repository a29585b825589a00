/*
 * Shows download progress, for example Load_Ba(8, 4) as "4 / 8", and reports a saved card through
 * MessageBox.
 */
using UnityEngine;
using UnityEngine.UI;

public class GiftCard : Singleton<GiftCard>
{
	[Header("다운로드 진행")]
	public Text		m_LoadText;

	public void Load_Ba(int in_iSize, int in_iStart)
	{
		m_LoadText.text = in_iStart + " / " + in_iSize;
	}

	public void SaveOk()
	{
		MessageBox.GetInst().Message("기프트 카드가 앨범에 저장되었습니다.");
	}
}
