/*
 * Runs one shared scene against a new server for each test and checks what NetManager sends and
 * stores. Each test presets fields or PlayerPrefs and calls Play with the server's replies. The
 * player loop then runs until a condition holds, and the test asserts on fields, screen texts,
 * PlayerPrefs and console output. Requests reads back what the server printed as it received
 * requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ConstDefine;
using UnityEngine;
using Xunit;

// 기능마다 테스트 : 씬은 하나 (NetManager 는 프로세스에 하나), 테스트는 차례로 돌고 연결을 끊고 끝난다
public class NetManagerTests : IDisposable
{
	/// <summary>
	/// A packet 19 whose values the UserInfo test reads back: q77 is the key, i3 the hearts, i100
	/// the money, q5000 the total high score, q400 a high score, i9 the ranking, i250 the coins,
	/// b12 b34 the heart clock's minutes and seconds, and i2 the ranking number; other tests change
	/// single tokens with Replace.
	/// </summary>
	private const string USER_INFO = "19 q77 i3 i100 q5000 q400 i9 i250 b12 b34 i2";
	/// <summary>
	/// Ranking rows end in one of these values: END, the ulong maximum, closes the list, and PAGE,
	/// one less, ends a page that another packet continues.
	/// </summary>
	private const string END = "q18446744073709551615";
	private const string PAGE = "q18446744073709551614";

	private static readonly NetManager s_Net;
	private readonly StringWriter m_Output = new StringWriter();
	private GameServer m_Server;

	static NetManagerTests()
	{
		// Clears prefs left by an earlier run; the SOUND_INFO value set next is the m_iSound that
		// the first test expects.
		File.Delete("PlayerPrefs.txt");
		PlayerPrefs.SetInt("SOUND_INFO", 1);
		Application.platform = RuntimePlatform.Android;
		s_Net = Example.BuildScene(0);
		PlayerLoop.Run(0.1);
	}

	public NetManagerTests()
	{
		// xUnit makes a new instance for each test, so Output holds only what was printed after
		// that test began.
		Console.SetOut(m_Output);
	}

	private string Output => m_Output.ToString();

	private static FieldInfo Private(string name)
	{
		return typeof(NetManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
	}

	// 이 답들을 가진 서버에 연결하고 until 까지 루프 (킵얼라이브의 일곱 번째 39, 23 이 끼지 않게 카운터는 0 에서)
	private void Play(string replies, Func<bool> until, double seconds = 5)
	{
		Private("m_iTcp_Tick").SetValue(s_Net, 0);
		m_Server = new GameServer(replies.Split('\n'));
		// Each server listens on a new port, so the URL must be updated before Connect.
		s_Net.m_sServerUrl = "ws://127.0.0.1:" + m_Server.m_iPort;
		s_Net.Connect();
		PlayerLoop.Run(seconds, until);
		PlayerLoop.Run(0.1);
	}

	// 서버가 받은 요청들이 이것이 될 때까지
	private void Play(string replies, string requests)
	{
		Play(replies, () => Asked() == requests);
		Assert.Equal(requests, Asked());
	}

	// 킵얼라이브 9 는 빼고
	private string Asked()
	{
		return string.Join("|", Requests().Where(request => request != "9 0900"));
	}

	private string[] Requests()
	{
		// Each match is the id followed by the payload in hex, for example "23 " for a request
		// with no payload.
		return Regex.Matches(Output, "server got (.*)\n").Select(match => match.Groups[1].Value).ToArray();
	}

	// 표시 패킷 99 까지 읽었다
	private bool Answered()
	{
		// The tests end their replies with a bare packet 99, so this line shows that the packets
		// before it were read.
		return Output.Contains("default RecvInfo 99");
	}

	public void Dispose()
	{
		// Resets the flags that the ConnectionLoss and CallsForOtherScripts tests change, then
		// waits for iConnect 0 so that the next test connects from scratch.
		s_Net.m_iGameStart = 0;
		s_Net.iRecvStart = 1;
		m_Server?.Dispose();
		PlayerLoop.Run(5, () => s_Net.iConnect == 0);
	}

	[Fact]
	public void StartUp_FirstNetManagerIsTheInstance_SecondIsDestroyed()
	{
		new GameObject("NetManager").AddComponent<NetManager>();
		PlayerLoop.Run(0.1);

		Assert.Same(s_Net, NetManager.GetInst());
		Assert.Equal(1, s_Net.m_iSound);
		Assert.DoesNotContain("Exception", Output);
		Assert.Equal(new[] { 20, 0 }, s_Net.m_iTime);
		Assert.All(s_Net.m_Ranking_Info2, info => Assert.Equal(-2, info.Num));
	}

	[Theory]
	[InlineData("f1.5 w1", true)]
	[InlineData("f1.0 w2", true)]
	[InlineData("f1.0 w1", false)]
	public void Connect_SendsItsVersion_ANewerOneOpensTheMarketAndQuits(string version, bool quit)
	{
		Private("iQUIT").SetValue(s_Net, 0);
		// Packet 8 carries a float version and a WORD code, compared with BuildScene's 1.0f and 1:
		// f1.5 w1 and f1.0 w2 are newer and quit, while f1.0 w1 does not.
		Play("8: 8 " + version + "; 99", Answered);

		Assert.Equal("8 0800", Requests()[0]);
		Assert.Equal(quit, Output.Contains("OpenURL market://details?id=com.example.rankinggame\n"));
		Assert.Equal(quit, Output.Contains("LoadLevel Quit\n"));
	}

	[Fact]
	public void KeepAlive_PingsEveryTenSeconds_EverySeventhAlsoAsksRewardTimeAndRanking1()
	{
		Play("", () => false, 72);

		// Takes the id of each request after the first and merges every "9 39 23" run into "7th";
		// 72 seconds should give 7 or 8 pings, with the seventh at index 6.
		string[] pings = string.Join(" ", Requests().Skip(1).Select(request => request.Split(' ')[0])).Replace("9 39 23", "7th").Split(' ');
		Assert.InRange(pings.Length, 7, 8);
		Assert.All(pings, ping => Assert.Contains(ping, new[] { "9", "7th" }));
		Assert.Equal(6, Array.IndexOf(pings, "7th"));
	}

	[Theory]
	[InlineData(0, "가입 실패습니다")]
	[InlineData(2, "이미 사용중인 닉네임 입니다")]
	[InlineData(3, "더 이상 아이디를 만들 수 없습니다.")]
	[InlineData(4, "이미 사용중인 아이디입니다.")]
	[InlineData(1, "")]
	public void SignUpAnswer_ShowsItsMessage_AndClearsLoginType(int code, string message)
	{
		PlayerPrefs.SetInt("LoginType", 2);
		MessageBox.GetInst().m_MessageText.text = string.Empty;
		// Packet 16 with code 1 keeps LoginType at 2 and shows no message; codes 0, 2, 3 and 4
		// show their message and set LoginType to 0.
		Play("8: 16 b" + code + "; 99", Answered);

		Assert.Equal(message, MessageBox.GetInst().m_MessageText.text);
		Assert.Equal(code == 1 ? 2 : 0, PlayerPrefs.GetInt("LoginType"));
	}

	[Theory]
	[InlineData(1, 3, "tester", "")]
	[InlineData(0, 0, "", "아이디 또는 비밀번호가\n 일치하지 않습니다.")]
	public void LoginAnswer_RecordsTheLogin_OrShowsTheFailure(int code, int loginType, string loginId, string message)
	{
		PlayerPrefs.SetInt("LoginType", 2);
		MessageBox.GetInst().m_MessageText.text = string.Empty;
		s_Net.m_iLoginType = 3;
		s_Net.szId = "tester";
		s_Net.m_iLogin = 0;
		// Code 1 goes through LoginMain.LoginOk, which stores LoginType 3 and copies szId into
		// m_szLoginId; code 0 sets LoginType to 0 and shows the failure.
		Play("8: 13 b" + code + "; 99", Answered);

		Assert.Equal(loginType, PlayerPrefs.GetInt("LoginType"));
		Assert.Equal(loginId, s_Net.m_szLoginId);
		Assert.Equal(code, s_Net.m_iLogin);
		Assert.Equal(message, MessageBox.GetInst().m_MessageText.text);
	}

	[Theory]
	[InlineData(5, 400, "")]
	[InlineData(2, 900, "|20 8403000000000000")]
	public void UserInfo_SetsThePlayer_LoadsTheMain_AsksRanking1AndRewardTime(int storedRank, int highScore, string upload)
	{
		PlayerPrefs.SetInt("RankingNumber78", storedRank);
		PlayerPrefs.SetInt("HighScore78", 900);
		// When the stored rank equals the packet's i2, the stored 900 is kept and sent as request
		// 20, 84 03 in little-endian; with a stored rank of 5 the packet's 400 is taken and the
		// stored high score becomes 0.
		Play("8: " + USER_INFO.Replace("q77", "q78"), "8 0800|23 |39 " + upload);

		Assert.Equal("78", s_Net.GetKey());
		Assert.Equal((3, 100, 5000UL, 9, 250), (s_Net.m_iHeart, s_Net.m_iMoney, s_Net.m_iTHighScore, s_Net.m_iRanking, s_Net.m_iCoin));
		Assert.Equal(12, s_Net.m_iTime[0]);
		Assert.InRange(s_Net.m_iTime[1], 33, 34);
		Assert.Contains("LoadLevel MiniGameMain1\n", Output);
		Assert.Equal((ulong) highScore, s_Net.m_HScore);
		Assert.Equal(2, PlayerPrefs.GetInt("RankingNumber78"));
		Assert.Equal(highScore == 900 ? 900 : 0, PlayerPrefs.GetInt("HighScore78"));
	}

	[Fact]
	public void Updates_TotalHighScoreHeartsAndCoins_ShownByGameMain()
	{
		Play("8: 40 q777; 21 i4; 22 i55; 99", Answered);

		GameMain pGameMain = GameMain.GetInst();
		Assert.Equal(("777", "4", "55"), (pGameMain.m_THighScoreText.text, pGameMain.m_HeartText.text, pGameMain.m_CoinText.text));
	}

	[Fact]
	public void Ranking1_FillsByPages_ItsEndAfterTheUserInfoOrType255AsksRanking2()
	{
		// Row 5 must be cleared by the new list, and ranking 2's row 0 must stay untouched.
		s_Net.m_Ranking_Info1[5].Socre = 9;
		s_Net.m_Ranking_Info2[0].Socre = 123;
		// The two replies for 23 answer the automatic request and the one sent below; the 24
		// request gets a packet 23 of type 255, which asks for ranking 2 once more.
		Play("8: " + USER_INFO + "\n23: 23 b0 i4 q5000 q5000 s\"Alice\" " + PAGE + "\n23: 23 b1 i4 q5000 q3000 s\"Bob\" " + END + "\n24: 23 b255", "8 0800|23 |39 ");
		Netdll.pNet.PutInit();
		Netdll.pNet.PutWORD(23);
		s_Net.Send();
		PlayerLoop.Run(5, () => Asked() == "8 0800|23 |39 |23 |24 |24 ");
		PlayerLoop.Run(0.1);

		Assert.Equal("8 0800|23 |39 |23 |24 |24 ", Asked());
		Assert.Equal((4, 5000UL), (s_Net.m_iRankingNum1, s_Net.m_iScore1));
		Assert.Equal(new[] { "1 Alice 5000", "2 Bob 3000" }, s_Net.m_Ranking_Info1.Take(2).Select(info => info.Num + " " + info.NickName + " " + info.Socre));
		Assert.Equal(0UL, s_Net.m_Ranking_Info1[5].Socre);
		Assert.Equal(123UL, s_Net.m_Ranking_Info2[0].Socre);
	}

	[Fact]
	public void Ranking2_FillsByPages_PlacesThePlayerAndMovesHimUp_ThenAsksTheNotices()
	{
		// The second page lists the player at 3000, yet the expected table has him at 4000,
		// between 5000 and 3500, which gives place 2 of 3.
		Play("8: 24 b0 i3 i3 q4000 q5000 s\"Carol\" q3500 s\"Dave\" " + PAGE + "; 24 b1 i3 i3 q4000 q3000 s\"Me\" " + END, "8 0800|25 ");

		Assert.Equal(new[] { "Carol 5000", "Me 4000", "Dave 3500" }, s_Net.m_Ranking_Info2.Take(3).Select(info => info.NickName + " " + info.Socre));
		Assert.Equal((2, 3), (s_Net.m_iRankingNum2, s_Net.m_iRankingCount));
		Assert.Equal("2", GameMain.GetInst().m_RankingText.text);
	}

	[Fact]
	public void Ranking2_EmptySendsHighScoreZero_Type255AsksTheNotices()
	{
		// An empty list sends request 20 with a zero high score, and the packet 24 of type 255
		// asks for the notices a second time.
		Play("8: 24 b0 i0 i0 q0 " + END + "\n25: 24 b255 i0", "8 0800|20 0000000000000000|25 |25 ");

		Assert.Equal((-1, 0UL), (s_Net.m_iRankingNum2, s_Net.m_HScore));
		Assert.Equal(0, PlayerPrefs.GetInt("HighScore" + s_Net.GetKey()));
	}

	[Fact]
	public void Notices_FillByIndex_TheEndAsksThePresents()
	{
		int count = s_Net.m_NoticeCount;
		// Indexes b0 and b2 fill slots 0 and 2; slot 1 keeps Num -2 and empty strings, so it
		// prints as "-2   ".
		Play("8: 25 b0 s\"T0\" s\"D0\" s\"H0\" b2 s\"T2\" s\"D2\" s\"H2\" b255", "8 0800|26 ");

		Assert.Equal(new[] { "1 T0 D0 H0", "-2   ", "1 T2 D2 H2" }, s_Net.m_Notice.Take(3).Select(notice => notice.Num + " " + notice.Title + " " + notice.Time + " " + notice.Help));
		Assert.Equal(count + 1, s_Net.m_NoticeCount);
	}

	[Fact]
	public void Presents_FillByIndexAndAreCounted_253ClearsThem_BothAskTheInquiries()
	{
		// Slot 3 is filled and then cleared back to -2 by b253; the second reply fills slot 1,
		// reading Help before Time, and each end of list asks for 27.
		Play("8: 26 b3 i9 b1 b1 s\"X\" s\"X\" b253\n27: 26 b1 i12 b2 b100 s\"H1\" s\"D1\" b255", "8 0800|27 |27 ");

		Assert.Equal(-2, s_Net.m_Present[3].Num);
		NOTICE_INFO present = s_Net.m_Present[1];
		Assert.Equal((1, 12, 2, 100, "H1", "D1"), (present.Num, present.idx, (int) present.bType, (int) present.bTypeCount, present.Help, present.Time));
		Assert.Equal(1, s_Net.m_Present_Count);
	}

	[Fact]
	public void Inquiries_FillWithTheAnswer()
	{
		int count = s_Net.m_ContactCount;
		Play("8: 27 b0 s\"T\" s\"D\" s\"Q\" s\"A\" b255; 99", Answered);

		NOTICE_INFO1 contact = s_Net.m_Contact[0];
		Assert.Equal((1, "T", "D", "Q", "A"), (contact.Num, contact.Title, contact.Time, contact.Help, contact.RetHelp));
		Assert.Equal(count + 1, s_Net.m_ContactCount);
	}

	[Fact]
	public void GiftCard_ChunksFillThePicture_OneOutsideIsSkipped_TheLastIsSavedToTheAlbum()
	{
		// Packet 33 gives the file name and the size 8; each 34 chunk has a flag (0 on the last),
		// an offset, a length and the bytes, and the chunk at offset 6 with length 4 would end at
		// 10, past 8, so it is skipped.
		Play("8: 33 s\"g.png\" i8\n34: 34 b1 i6 i4 x00000000; 34 b1 i0 i4 x89504E47\n34: 34 b0 i4 i4 x0D0A1A0A", "8 0800|34 |34 ");

		byte[] png = Convert.FromHexString("89504E470D0A1A0A");
		Assert.Equal(png, s_Net.m_Bytes_PNG);
		Assert.DoesNotContain("Error :: 34", Output);
		Assert.Equal("4 / 8", GiftCard.GetInst().m_LoadText.text);
		Assert.Equal("기프트 카드가 앨범에 저장되었습니다.", MessageBox.GetInst().m_MessageText.text);
		// The saved file's path is taken from the sendBroadcast call that the Android class
		// printed.
		string path = Regex.Match(Output, "sendBroadcast\\(android.content.Intent\\(android.intent.action.MEDIA_SCANNER_SCAN_FILE, android.net.Uri.parse\\(file://(/storage/emulated/0/DCIM/RankingGame/[^)]+.png)").Groups[1].Value;
		Assert.Equal(png, File.ReadAllBytes(path));
		File.Delete(path);
	}

	[Fact]
	public void RewardTime_IsSet_AndCountsDownEachSecond()
	{
		s_Net.m_iCompensation = 0;
		// Packet 39 sets a reward time of 5 and a compensation of 2; after about 2.2 more seconds
		// of countdown, 2 to 4 should be left.
		Play("8: 39 i5 i2", () => s_Net.m_iCompensation == 2);
		PlayerLoop.Run(2.2);

		Assert.InRange(s_Net.m_iRewardTime, 2, 4);
	}

	[Fact]
	public void HeartClock_CountsDown_AtZeroAddsAHeartAndSends29()
	{
		List<string> shown = new List<string>();
		// The clock starts at 0 minutes 2 seconds; when it reaches 00:00, hearts go from 3 to 4,
		// request 29 is sent and the clock shows 20:00 again.
		Play("8: " + USER_INFO.Replace("b12 b34", "b0 b2"), () => { shown.Add(s_Net.m_TimeText); return Output.Contains("server got 29 "); });

		Assert.Contains("00:01", shown);
		Assert.Contains("00:00", shown);
		Assert.Equal((4, "20:00"), (s_Net.m_iHeart, s_Net.m_TimeText));
	}

	[Theory]
	[InlineData("i5", "b0 b2", "")]
	[InlineData("i3", "b1 b1", "00:59")]
	public void HeartClock_HoldsWithFiveHearts_AndCountsThroughTheLastMinute(string hearts, string time, string shown)
	{
		s_Net.m_TimeText = "-";
		// With five hearts the clock text stays empty; with three hearts at 1:01 it counts down to
		// 00:59; neither case sends 29.
		Play("8: " + USER_INFO.Replace("i3", hearts).Replace("b12 b34", time), () => Output.Contains("server got 39 ") && s_Net.m_TimeText == shown);

		Assert.Equal(shown, s_Net.m_TimeText);
		Assert.Equal(int.Parse(hearts.Substring(1)), s_Net.m_iHeart);
		Assert.DoesNotContain("server got 29 ", Output);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	public void ConnectionLoss_BecomesNetError_DuringAGameOnlyAfterItsEnd(int gameStart)
	{
		s_Net.szId = "tester";
		// Logs in and gets a ranking page, then the server is stopped; iConnect keeps the value of
		// m_iGameStart until the game ends, then login, rankings and clock are reset and
		// MiniGameMain loads.
		Play("8: 13 b1; 23 b0 i1 q5 q5 s\"A\" " + PAGE + "; 99", Answered);
		s_Net.m_iGameStart = gameStart;
		m_Server.Dispose();
		PlayerLoop.Run(1, () => s_Net.iConnect == 0);

		Assert.Equal(gameStart, s_Net.iConnect);
		s_Net.m_iGameStart = 0;
		PlayerLoop.Run(1, () => s_Net.iConnect == 0);
		Assert.Equal(("", -2), (s_Net.m_szLoginId, s_Net.m_Ranking_Info1[0].Num));
		Assert.Equal(new[] { 20, 0 }, s_Net.m_iTime);
		Assert.Contains("LoadLevel MiniGameMain\n", Output);
	}

	[Fact]
	public void PacketTooShort_LogsErrorWithItsId()
	{
		// A packet 21 without its int is too short, and the error label names its id.
		Play("8: 21; 99", Answered);

		Assert.Matches("GUI.Label .*Error 21", Output);
	}

	[Fact]
	public void CallsForOtherScripts_SendReceiveGetDaysCopy()
	{
		s_Net.iRecvStart = 0;
		Play("50: 21 i9", () => true);
		Netdll.pNet.PutInit();
		Netdll.pNet.PutWORD(50);
		s_Net.Send();
		byte[] answer = null;
		PlayerLoop.Run(2, () => (answer = s_Net.Receive()) != null);

		// The reply "21 i9" to the packet 50 request comes back whole: length 8, id 21 and int 9,
		// all little-endian.
		Assert.Equal(new byte[] { 8, 0, 21, 0, 9, 0, 0, 0 }, answer);
		Assert.Equal((DateTime.Now - new DateTime(2015, 12, 1)).Days, s_Net.GetDays());
		Assert.Equal("HeartType", s_Net.Copy("Heart", "Type"));
	}
}
