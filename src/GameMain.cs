/*
 * Copies NetManager's heart, coin, score and rank values into on-screen texts; the texts change
 * only when Display runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameMain : Singleton<GameMain>
{
	[Header("하트 / 코인 / 최고 점수 / 전체 최고 점수 / 순위")]
	public Text		m_HeartText;
	public Text		m_CoinText;
	public Text		m_HScoreText;
	public Text		m_THighScoreText;
	public Text		m_RankingText;

	public void Display()
	{
		NetManager pNetManager = NetManager.GetInst();

		m_HeartText.text		= pNetManager.m_iHeart.ToString();
		m_CoinText.text			= pNetManager.m_iCoin.ToString();
		m_HScoreText.text		= pNetManager.m_HScore.ToString();
		m_THighScoreText.text	= pNetManager.m_iTHighScore.ToString();
		// The rank shown is m_iRankingNum2, not m_iRanking.
		m_RankingText.text		= pNetManager.m_iRankingNum2.ToString();
	}
}
