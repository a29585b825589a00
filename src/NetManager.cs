/*
 * Keeps one persistent Unity object that owns the game's WebSocket link, builds outgoing packets
 * through Netdll.pNet and applies each incoming packet to public fields that other screens read.
 * Socket callbacks push raw frames into a locked queue, and Update drains that queue on the main
 * thread, priming pNet with GetInit and passing each frame to RecvInfo, which switches on the
 * packet's first word. Every send follows the same order: PutInit, the Put calls for the fields,
 * then Send. Two repeating timers run alongside: Thread_Tcp_Tick sends keep-alives and periodic
 * refreshes, and Thread_Tick counts down the heart refill clock. A lost connection becomes a
 * locally queued packet 4, so NetError runs on the same path as server data.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ConstDefine;

using Netdll;

[System.Serializable]
public class NetManager : UserInfo, WebSocketUnityDelegate
{
	/// <summary>
	/// Text drawn by OnGUI; RecvInfo and Save_PNG append error text to it and nothing here clears
	/// it.
	/// </summary>
	private string log = string.Empty;
	/// <summary>
	/// Set only by the first instance's Awake and returned by GetInst.
	/// </summary>
	private static NetManager inst = null;

	private ScensLoad		pScensLoad;
	/// <summary>
	/// Static guard: 0 until the first instance registers, then 1 for the rest of the process, so
	/// every later copy destroys itself.
	/// </summary>
	private static int 		COUNT = 0;
	private	string			sLanguages;

	protected string		deviceID = string.Empty;
	[Header("어플 이름")]
	public	string			m_sPackageName = string.Empty;
	[Header("광고 URL 주소")]
	public string	configFileUrl = string.Empty;

	[Header("버젼 출력")]
	public float	m_fBundleVersion = 0f;
	public int		m_iBundleVersionCode = 0;

	[Header("서버 주소")]
	public string	m_sServerUrl = "ws://game-server.example:7000";

    // WebSocket , 소켓 //////////////////////////////////////////////////////////////////////////////
   
    private Queue<byte[]> m_receives = new Queue<byte[]>();

    bool                receivedMessage;

    /// <summary>
    /// Set by Send and cleared when binary data arrives; OnWebSocketUnityReceiveMessage acts only
    /// while it is set.
    /// </summary>
    bool                sendingMessage;

    /// <summary>
    /// Created by WebSocketConnect; Send writes to it directly, so Connect must have run before any
    /// send.
    /// </summary>
    private WebSocketUnity webSocket;

    // WebSocket , 소켓 //////////////////////////////////////////////////////////////////////////////

    public int		iConnect;
	public int		m_iError = 0;

	/// <summary>
	/// Filled by packet 19; GetKey turns it into text that makes the PlayerPrefs keys per user.
	/// </summary>
	private ulong	m_User_key;
	public	int		m_iHeart;
	public	int		m_iCoin;
	public	int		m_iMoney;
	public ulong	m_iTHighScore;
	public ulong	m_HScore;
	public ulong	m_Score;
	public int		m_iRanking;

	[Header("초기화 작업  true : 0 으로 초기화 / false : 저장 내용을 로드")]
	public bool		bSetup;

	[Header("0메인1하트충전2코인충전3코인충전4코인충전5코인충전6RANKING7GAME OVER")]
	public int		m_StargeNumber;

	public int		m_iSound;

	/// <summary>
	/// Rank fields start at -2, meaning nothing received yet; packet 24 uses -1 when the player has
	/// no score.
	/// </summary>
	[Header("1차 랭킹")]
	public int		m_iRankingNum1 = -2;
	public int		m_iRankingNum1Count = 0;
	public ulong	m_iScore1 = 0;
	/// <summary>
	/// Start and NetError walk both ranking arrays using this array's length, so m_Ranking_Info2
	/// must be at least as long.
	/// </summary>
	public RANKING_INFO[]	m_Ranking_Info1;

	[Header("2차 랭킹")]
	public int		m_iRankingNum2 = -2;
	public int		m_iRankingNum2Count = 0;
	public ulong	m_iScore2 = 0;
	public RANKING_INFO[]	m_Ranking_Info2;

	[Header("공지 사항")]
	public int				m_NoticeCount = 0;
	public NOTICE_INFO[]	m_Notice;

	[Header("선물함")]
	public int				m_PresentCount = 0;
	public NOTICE_INFO[]	m_Present;

	[Header("문의 하기")]
	public int				m_ContactCount = 0;
	public NOTICE_INFO1[]	m_Contact;

	public string	m_TimeText = string.Empty;
	/// <summary>
	/// Heart refill countdown, [0] minutes and [1] seconds; Start writes both elements, so the
	/// array must hold at least two before Start runs.
	/// </summary>
	public int[]	m_iTime;
	public int[]	m_iGameTime = new int[2];

	public int m_iPlayGamesPlatform = 0;

	//프로세스 오류 처리 반드시 초기화
	[Header("로그인 아이디")]
	public string	m_szLoginId = string.Empty;

	public string	szId = string.Empty;
	public string	szPassword = string.Empty;

	/// <summary>
	/// Buffer sized by packet 33 from the announced file size and filled chunk by chunk by packet
	/// 34.
	/// </summary>
	[Header("png 메모리 할당")]
	public byte[]	m_Bytes_PNG;
	public string	m_PNG_Filename;
	public int		m_iLoadFilesSize;

	[Header("선물함 갯수")]
	public int		m_Present_Count = 0;

	/// <summary>
	/// Set by packet 39 and lowered by one each second in Thread_Tick while positive; -1 is never
	/// changed.
	/// </summary>
	[Header("보상 지급 날짜 구하기")]
	public int		m_iRewardTime = -1;

	[Header("0 이면 로그인 저장 내용 없음 1 이면 저장됨")]
	public int		m_iLogin = 0;

	public int		m_iiType_UIScene = 0;
	public int		m_iRankingCount = -1;
	/// <summary>
	/// Update drains the receive queue only while this is nonzero.
	/// </summary>
	public int		iRecvStart = 1;

	/// <summary>
	/// 0 freezes the heart countdown; packet 19 sets it to 1 and NetError sets it back to 0.
	/// </summary>
	int		m_iThread_Tick = 0;

	[Header("이어하기 1 번만 하기")]
	public int		m_iGameOverCount = 0;
	/// <summary>
	/// With 0, a lost connection is handled at once; otherwise RecvInfo only raises
	/// m_iGameStartError and Update waits.
	/// </summary>
	public int		m_iGameStart = 0;
	public int		m_iGameStartError = 0;

	public int		m_iCompensation = 0;

	public int		m_iNonIncentiveAd = 0;

	private MessageBox pMessageBox;
	private LoginMain  pLoginMain;
	private GiftCard   pGiftCard;
	private DebugTest  pDebugTest;

	private  int		m_Ranking1_Index;
	private  int		m_Ranking2_Index;

	/// <summary>
	/// Counts the steps of the chain that follows login: packet 19 sets it to 1 and each list's end
	/// marker raises it, and only the value 2 in packet 23 triggers the next request.
	/// </summary>
	private	 int		m_iD_USER_INFO;
	public int		m_iLoginType;

	/// <summary>
	/// 1 after the socket opens, 0 after a close or error; this makes each connection queue at most
	/// one packet 4.
	/// </summary>
	public int		iConnectInfo = 0;
	/// <summary>
	/// Set by UrlError; after that, version replies are read but ignored.
	/// </summary>
	private int		iQUIT;
	private int		m_iTcp_Tick = 0;

	/*****************************************************************************************/
	void Awake()
	{
		// The first instance becomes the singleton and survives scene loads; any later instance is
		// destroyed at once.
		if(COUNT == 0)
		{
			inst = this;
			m_iPlayGamesPlatform = 0;

			DontDestroyOnLoad(gameObject);

			COUNT = 1;

	        szId = string.Empty;
	        szPassword = string.Empty;

	        Screen.orientation = ScreenOrientation.Portrait;

	   		// PlayerPrefs.GetInt returns 0 when the key has never been saved.
	   		m_iSound = PlayerPrefs.GetInt("SOUND_INFO");
	   		Application.runInBackground = true;

	   		Screen.sleepTimeout = SleepTimeout.NeverSleep;

			Netdll.pNet.Init();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Returns null until the first Awake has run.
	/// </summary>
	public static NetManager GetInst()
	{
		return inst;
	}

	public string Copy(string in_Name, string in_Type)
	{
		// Joins the UTF-8 bytes of both strings in a 200-byte scratch array and decodes only the
		// filled part; for "ab" and "cd", 2 bytes go at offset 0 and 2 at offset 2, giving "abcd".
		// If the two encodings together pass 200 bytes, BlockCopy throws ArgumentException.
		int iname = 0;

		byte[] tempname;
		byte[] tempcontent = new byte[200];

		//Copy the source to the target array
        tempname = System.Text.Encoding.UTF8.GetBytes(in_Name);
        System.Buffer.BlockCopy(tempname, 0, tempcontent, 0, tempname.Length);

        iname = tempname.Length;

        tempname = System.Text.Encoding.UTF8.GetBytes(in_Type);
        System.Buffer.BlockCopy(tempname, 0, tempcontent, iname, tempname.Length);

		return System.Text.Encoding.UTF8.GetString(tempcontent, 0, iname + tempname.Length);
	}

	public int GetDays()
	{
		// Whole days from a fixed start date to the local time now; TimeSpan.Days truncates, so 36
		// hours counts as 1.
		string keep="2015-12-01";

		System.DateTime firstDate = System.DateTime.Parse(keep);
		System.DateTime now       = System.DateTime.Now;

		System.TimeSpan idiff = now-firstDate;

		return idiff.Days;
	}

	/*****************************************************************************************/
	void Start()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		Netdll.pNet.Init();

		// Keep-alive every 10 seconds after a 2-second delay; it does nothing until Connect sets
		// iConnect.
		InvokeRepeating("Thread_Tcp_Tick", 2.0f, 10f);

		int i;

		// One loop resets both ranking arrays by index, which relies on the length rule noted at
		// m_Ranking_Info1.
		for (i=0; i < m_Ranking_Info1.Length; i++)
		{
			m_Ranking_Info1[i].Num = -2;
			m_Ranking_Info1[i].NickName = string.Empty;
			m_Ranking_Info1[i].Socre = 0;

			m_Ranking_Info2[i].Num = -2;
			m_Ranking_Info2[i].NickName = string.Empty;
			m_Ranking_Info2[i].Socre = 0;
		}

		for(i=0;i<m_Notice.Length;i++)
			m_Notice[i].Num = -2;

		for(i=0;i<m_Present.Length;i++)
			m_Present[i].Num = -2;

		for(i=0;i<m_Contact.Length;i++)
			m_Contact[i].Num = -2;

		m_iRankingNum1	= -2;
		m_iRankingNum2	= -2;

		m_iThread_Tick	= 0;
		// The refill clock starts at 20:00.
		m_iTime[0]		= 20;
		m_iTime[1]		= 0;

		// Drives Thread_Tick once a second for the object's lifetime.
		InvokeRepeating("Thread_Tick", 1.0f, 1f);
	}

	/*****************************************************************************************/
	void OnDestroy()
	{
		// Only the keep-alive timer is cancelled by name here.
		if (webSocket != null)
		{
			webSocket.Close();
		}
		CancelInvoke("Thread_Tcp_Tick");
	}

	public int Connect()
	{
		// Each call clears a deferred start error, so Send and Update stop being blocked by an
		// earlier failure.
		m_iGameStartError = 0;

		// Repeat calls while a connection is active create no second socket and only report the
		// current iConnectInfo, which is 1 only after OnWebSocketUnityOpen has run.
		if (iConnect != 0)
		{
			return iConnectInfo;
		}

		m_iError	= 0;
		// Set before the socket opens so that overlapping calls return early; only NetError clears
		// it.
		iConnect	= 1;

		WebSocketConnect();
		
		return iConnectInfo;
	}

	public string GetKey()
	{
		return m_User_key.ToString();
	}

	public void WebSocketConnect()
	{
		// An open socket is reused; a closed or missing one is replaced with a new one on
		// m_sServerUrl.
		if ((webSocket != null) && (webSocket.IsOpened()))
		{
			return;
		}

		webSocket = new WebSocketUnity(m_sServerUrl, this);

		webSocket.Open();
	}

	// WebSocket , 소켓 시작 //////////////////////////////////////////////////////////////////////////////

	public void OnWebSocketUnityOpen(string sender)
	{
		Debug.Log("WebSocket connected, " + sender);

		sendingMessage = false;
		receivedMessage = false;

		// Marking the link live arms the close and error handlers to queue a single disconnect
		// packet.
		iConnectInfo = 1;
		// The first packet after opening is word 8 written twice; the reply is handled by case 8
		// in RecvInfo.
		Netdll.pNet.PutInit();
		Netdll.pNet.PutWORD(8);
		Netdll.pNet.PutWORD(8);
		Send();
	}

	public void OnWebSocketUnityClose(string reason)
	{
		Debug.Log("WebSocket Close : " + reason);

		sendingMessage = false;
		receivedMessage = false;

		// If the link is already marked down, nothing is queued, so a close after an error does
		// not trigger a second reset.
		if (iConnectInfo == 0)
			return;
		

		// Builds a packet whose first word is 4 and queues it like server data, so the reset runs
		// on the main thread through Update, RecvInfo and NetError. It reuses pNet's shared put
		// buffer, so it must not come between another sender's PutInit and Send.
		iConnectInfo = 0;
		Netdll.pNet.PutInit();
		Netdll.pNet.PutWORD(4);
		byte[] buffers = Netdll.pNet.PutSize();

		lock (m_receives)
		{
			m_receives.Enqueue(buffers);
		}
	}

	public void OnWebSocketUnityReceiveMessage(string message)
	{
		Debug.Log("Received from server : " + message);

		// Text frames are only logged; they clear the pending-send flag only if a send was
		// waiting.
		if (!sendingMessage)
			return;

		sendingMessage = false;
		receivedMessage = true;
	}

	public void OnWebSocketUnityReceiveDataOnMobile(string base64EncodedData)
	{
		// Mobile builds deliver binary frames as base64; once decoded, they take the same queue
		// path as other platforms.
		byte[] decodedData = webSocket.decodeBase64String(base64EncodedData);

		OnWebSocketUnityReceiveData(decodedData);
	}

	public void OnWebSocketUnityReceiveData(byte[] data)
	{
		// The lock pairs with the one in Receive so that enqueue and dequeue never overlap.
		lock (m_receives)
		{
			m_receives.Enqueue(data);
		}

		sendingMessage = false;
		receivedMessage = true;
	}

	public byte[] Receive()
	{
		// Returns the oldest queued frame, or null when the queue is empty, which ends Update's
		// drain loop.
		lock (m_receives)
		{
			if (m_receives.Count > 0)
			{
				return m_receives.Dequeue();
			}
		}

		return null;
	}

	public void OnWebSocketUnityError(string error)
	{
		Debug.LogError("WebSocket Error : " + error);

		sendingMessage = false;
		receivedMessage = false;

		// Same rule as the close handler: only the first failure on a live link queues packet 4.
		if (iConnectInfo == 0)
			return;


		iConnectInfo = 0;
		Netdll.pNet.PutInit();
		Netdll.pNet.PutWORD(4);
		byte[] buffers = Netdll.pNet.PutSize();

		lock (m_receives)
		{
			m_receives.Enqueue(buffers);
		}
	}

	// WebSocket , 소켓 끝 //////////////////////////////////////////////////////////////////////////////

	void OnGUI()
	{
		// Shows the accumulated error text on screen.
		GUI.Label(new Rect(200,200,1000,700), log);
	}

	void Update()
	{
		// Outside a game, a deferred disconnect runs NetError on the next frame. During a game, a
		// pending error freezes all packet handling. Example: with m_iGameStart at 1, case 4 sets
		// m_iGameStartError to 1 and Update returns early until m_iGameStart goes back to 0, when
		// NetError runs.
		if (m_iGameStart == 0)
		{
			if (m_iGameStartError == 1)
			{
				m_iGameStartError = 0;
				NetError();
				return;
			}
		}
		else if (m_iGameStartError == 1)
		{
			return;
		}

		// Every queued frame is handled in the same frame; the loop ends when Receive returns null
		// or iRecvStart is 0.
		while (iRecvStart != 0)
		{
			var immessage = Receive();
			if (immessage  == null)
			{
				return;
			}
			Netdll.pNet.GetInit(immessage, 2);

			RecvInfo();
		}
	}

	public void Send()
	{
		// While a start error is pending, outgoing packets are dropped without notice.
		if (m_iGameStartError == 1)
		{
			return;
		}

		// PutSize finishes whatever PutInit and the Put calls built, and the socket sends that
		// buffer.
		byte[] buffers = Netdll.pNet.PutSize();
		webSocket.Send(buffers);

		sendingMessage = true;
	}

	public void Ranking2Run()
	{
		int i;

		// A rank of 0 or below means there is no own entry to place; only the counter moves.
		if (m_iRankingNum2 <= 0)
		{
			m_iRankingNum2Count++;
			return;
		}

		// Writes the player's high score at their rank, then bubbles it upward while the entry
		// above scores lower. Example: rank 3, scores [900,500,400], m_HScore 700: slot 2 becomes
		// 700, swaps with 500 and takes rank 2, then stops below 900. Nicknames and scores swap
		// but Num stays with the slot.
		if(m_iRankingNum2 <= 100 && m_iRankingNum2 <= m_Ranking_Info2.Length)
		{
			m_Ranking2_Index = m_iRankingNum2 - 1;
			
			m_Ranking_Info2[m_Ranking2_Index].Socre = m_HScore;
			
			m_iScore2 = m_HScore;
			
			if ((m_HScore != 0) && (m_Ranking2_Index > 0))
			{
				for (i = (m_Ranking2_Index - 1); i >= 0; --i)
				{
					if (m_Ranking_Info2[i].Socre >= m_iScore2)
					{
						break;
					}
					
					string str_temp = m_Ranking_Info2[i].NickName;
					ulong   i_temp = m_Ranking_Info2[i].Socre;
					
					m_Ranking_Info2[i].NickName = m_Ranking_Info2[i+1].NickName;
					m_Ranking_Info2[i].Socre = m_Ranking_Info2[i + 1].Socre;
					
					m_Ranking_Info2[i + 1].NickName = str_temp;
					m_Ranking_Info2[i+ 1].Socre = i_temp;
					
					m_iRankingNum2 = m_Ranking_Info2[i].Num;
				}
			}
			
			// The main screen, if present, is redrawn to show the new rank.
			GameMain pGameMain = GameMain.GetInst();
			
			if (pGameMain != null)				
			{
				pGameMain.Display();
			}
		}

		m_iRankingNum2Count++;
	}

	private IEnumerator GameEnd_QUIT ()
	{
		// Runs as a coroutine from UrlError to open the stored link.
		Application.OpenURL(link);
		yield return null;
	}

	string link = string.Empty;
	private void UrlError(string id)
	{
		// Blocks further version checks, builds the store page link from the package id, opens it
		// and loads the "Quit" scene.
		iQUIT = 1;
		link  = "market://details?id="+id;
		StartCoroutine("GameEnd_QUIT");
		Application.LoadLevel("Quit");
	}

	void RecvInfo()
	{
		int i;
		// The first word picks the handler, and each handler must read fields in the exact order
		// the server writes them. Any exception is caught below, logged and appended to log, and
		// the rest of that packet is skipped.
		ushort packetID = Netdll.pNet.GetWORD();

		try
		{
			switch (packetID)
			{
				case 8:
					//Ver
					float fBundleVersion		= Netdll.pNet.GetFloat();
					int	  iBundleVersionCode	= Netdll.pNet.GetWORD();

					if (iQUIT == 1)
						break;

					// A server version or version code above the local one sends the user to the
					// store and quits. Example: local 1.2 against server 1.3 quits; equal or older
					// server values pass.
					if (m_fBundleVersion < fBundleVersion)
					{
						UrlError(m_sPackageName);
						break;
					}

					if (m_iBundleVersionCode < iBundleVersionCode)
					{
						UrlError(m_sPackageName);
						break;
					}					
					break;
				// Packet 9, the same ID the keep-alive sends, needs no action.
				case 9:
					break;
				case 4:
					// A disconnect resets state at once outside a game, or is deferred for Update
					// to handle.
					if (m_iGameStart == 0)
					{
						NetError();
					}
					else
					{
						m_iGameStartError = 1;
					}
					break;
				case 11:
					{
						byte bStatus;

						bStatus = Netdll.pNet.GetBYTE();
						bStatus += 20;
					}
					break;
				case 12:
					{
						byte bStatus = 0;

						bStatus = Netdll.pNet.GetBYTE();
						bStatus += 30;
					}
					break;
				case 16:
					{
				        byte bRet = 0;

				        bRet = Netdll.pNet.GetBYTE();

						Debug.Log("Ret ::"+bRet);

				        // 1 is success and shows nothing. Any other value clears the saved login
				        // type; 0, 2, 3 and 4 each show their own message, and other codes show
				        // none.
				        if (bRet != 1)
				        {
							PlayerPrefs.SetInt("LoginType", 0);

							pMessageBox = MessageBox.GetInst();

							if (bRet == 0)
				        	{
				        		pMessageBox.Message("가입 실패습니다");
				        	}
				        	else if (bRet == 2)
				        	{
				        		pMessageBox.Message("이미 사용중인 닉네임 입니다");
				        	}
				            else if (bRet == 3)
				            {
				                pMessageBox.Message("더 이상 아이디를 만들 수 없습니다.");
				            }
				            else if (bRet == 4)
				            {
				                pMessageBox.Message("이미 사용중인 아이디입니다.");
				            }
                        }
					}
					break;
				case 13:
					{
						pMessageBox = MessageBox.GetInst();
						pLoginMain  = LoginMain.GetInst();

						byte bRet = Netdll.pNet.GetBYTE();
						// 1 hands control to LoginMain; any other value clears the saved login
						// type and shows a login failure message.
						if (bRet == 1)
						{
							pLoginMain.LoginOk();
						}
						else
						{
							PlayerPrefs.SetInt("LoginType", 0);
							
							//로그인에 실패하였습니다
							pMessageBox.Message("아이디 또는 비밀번호가\n 일치하지 않습니다.");
						}
					}
					break;
				case 19:
					{
						// Fields are read in this fixed order: key, hearts, money, total high
						// score, high score, rank, coins, two clock bytes and a ranking number.
						int   iRanking;

						m_User_key		= Netdll.pNet.Getint64();
						m_iHeart		= Netdll.pNet.Getint();
						m_iMoney		= Netdll.pNet.Getint();
						m_iTHighScore	= Netdll.pNet.Getint64();
						m_HScore		= Netdll.pNet.Getint64();
						m_iRanking		= Netdll.pNet.Getint();
						m_iCoin			= Netdll.pNet.Getint();
						m_iTime[0]		= Netdll.pNet.GetBYTE();
						m_iTime[1]		= Netdll.pNet.GetBYTE();
						iRanking		= Netdll.pNet.Getint();

						// Starts the heart countdown and the step counter for the chain that
						// follows login.
						m_iThread_Tick	= 1;

						pScensLoad = ScensLoad.GetInst();
						pScensLoad.MiniGameMain1();

						// 유저 정보가 나옴
						m_iD_USER_INFO = 1;

						Netdll.pNet.PutInit();
						Netdll.pNet.PutWORD(23);
						// Requesting 23 starts the chain: the end of each list asks for the next,
						// 23 then 24, 25, 26 and 27.
						Send();

						Netdll.pNet.PutInit();
						Netdll.pNet.PutWORD(24);
						Netdll.pNet.PutInit();
						Netdll.pNet.PutWORD(25);
						Netdll.pNet.PutInit();
						Netdll.pNet.PutWORD(26);
						Netdll.pNet.PutInit();
						Netdll.pNet.PutWORD(27);

						Netdll.pNet.PutInit();
						Netdll.pNet.PutWORD(39);
						Send();

						// High scores are saved per user. If the stored ranking number differs
						// from the server's, the saved score is reset to 0 first.
						string szKBN = "RankingNumber" + GetKey();

						int iRanking1 = PlayerPrefs.GetInt(szKBN);

						if (iRanking1 != iRanking)
						{
							PlayerPrefs.SetInt(szKBN, iRanking);

							szKBN = "HighScore" + GetKey();

							PlayerPrefs.SetInt(szKBN, 0);
						}
						
						szKBN = "HighScore" + GetKey();

						int H_Score = PlayerPrefs.GetInt(szKBN);

						// A saved score above the server's wins and is reported with packet 20.
						// Example: server 500, saved 800 gives m_HScore 800 and sends 800.
						if ((int) m_HScore < H_Score)
						{
							m_HScore = (ulong) H_Score;

							Netdll.pNet.PutInit();
							Netdll.pNet.PutWORD(20);
							Netdll.pNet.Putint64(m_HScore);
							Send();
						}
					}
					break;
				case 40:
					{
						m_iTHighScore = Netdll.pNet.Getint64();

						GameMain pGameMain = GameMain.GetInst();
						if (pGameMain != null)
						{
							pGameMain.Display();
						}
					}
					break;
				case 21:
					m_iHeart = Netdll.pNet.Getint();

					GameMain pGameMain1 = GameMain.GetInst();
					if (pGameMain1 != null)
					{
						pGameMain1.Display();
					}
					break;
				case 22:
					m_iCoin = Netdll.pNet.Getint();

					GameMain pGameMain2 = GameMain.GetInst();
					if (pGameMain2 != null)
					{
						pGameMain2.Display();
					}
					break;
				case 23:
					{
						byte bType = Netdll.pNet.GetBYTE();

						// 255 means no list: the handler moves straight on to request 24. A 0
						// marks the first page, so scores are cleared and filling restarts at
						// index 0; other values add to the index left by the previous page.
						if (bType == 255)
						{
							Netdll.pNet.PutInit();
							Netdll.pNet.PutWORD(24);
							Send();
							break;
						}
						if (bType == 0)
						{
							for (i = 0; i < m_Ranking_Info1.Length; ++i)
							{
								m_Ranking_Info1[i].Socre = 0;
							}
						}

						m_iRankingNum1		= Netdll.pNet.Getint();
						m_iScore1			= Netdll.pNet.Getint64();
						if (bType == 0)
						{
							m_Ranking1_Index	= 0;
						}

						// Each entry is a score and then a nickname. MaxValue-1 ends this page and
						// MaxValue ends the list. The list's end requests 24 only when the step
						// counter reaches 2, so the periodic 23 refresh later does not restart the
						// chain.
						for (i = 0; i < m_Ranking_Info1.Length; ++i)
						{
							ulong score = Netdll.pNet.Getint64(); 

							if (score == ulong.MaxValue - 1)
							{
							    break;
							}

							if (score == ulong.MaxValue)
							{
								m_iD_USER_INFO++;

								if (m_iD_USER_INFO == 2)
								{
									Netdll.pNet.PutInit();
									Netdll.pNet.PutWORD(24);
									Send();
								}
								break;
							}
							// Stops filling once the index runs past the array, whatever the
							// server sends.
							if (m_Ranking1_Index < 0 || m_Ranking1_Index >= m_Ranking_Info1.Length)
							{
								break;
							}
							m_Ranking_Info1[m_Ranking1_Index].Num		= m_Ranking1_Index + 1;
							m_Ranking_Info1[m_Ranking1_Index].NickName	= Netdll.pNet.GetString();
							m_Ranking_Info1[m_Ranking1_Index].Socre		= score;

							m_Ranking1_Index++;
						}

						m_iRankingNum1Count++;
					}
					break;
				case 24:
					{
						int iLoop = 0;
						byte bType = 0;
						ulong score = 0;

						bType = Netdll.pNet.GetBYTE();
						// Unlike 23, the total count is read before the type check, so it is
						// stored even when 255 skips ahead to 25.
						m_iRankingCount = Netdll.pNet.Getint();

						if (bType == 255)
						{
							Netdll.pNet.PutInit();
							Netdll.pNet.PutWORD(25);
							Send();
							break;
						}

						m_iRankingNum2 = Netdll.pNet.Getint();
						score = Netdll.pNet.Getint64();

						if (bType == 0)
						{
							for (i = 0; i < m_Ranking_Info2.Length; ++i)
							{
								m_Ranking_Info2[i].Socre = 0;
							}
						}

						// A zero score means the player has no rank, so -1 is stored and the own
						// score overwrites m_HScore.
						if (score == 0)
						{
							m_iRankingNum2 = -1;
						}

						m_iScore2 = score;
						m_HScore  = score;
						if (bType == 0)
						{
							m_Ranking2_Index = 0;
						}

						for (i = 0; i < m_Ranking_Info2.Length; ++i)
						{
							score = Netdll.pNet.Getint64();

							if (score == ulong.MaxValue - 1)
							{
							    break;
							}

							if (score == ulong.MaxValue)
							{
								// An end marker as the first entry read in this packet means an
								// empty list: the own score and rank are cleared, 0 is reported
								// with packet 20 and 0 is saved locally.
								if (i == 0)
								{
									m_HScore  = m_iScore2 = 0;
									m_iRankingNum2 = -1;

									Netdll.pNet.PutInit();
									Netdll.pNet.PutWORD(20);
									Netdll.pNet.Putint64(m_HScore);
									Send();

									string szKBN = "HighScore" + GetKey();
									PlayerPrefs.SetInt(szKBN, (int) m_HScore);
								}

								iLoop = 1;
								break;
							}

							if (m_Ranking2_Index < 0 || m_Ranking2_Index >= m_Ranking_Info2.Length)
							{
								break;
							}

							m_Ranking_Info2[m_Ranking2_Index].Num		= m_Ranking2_Index + 1;
							m_Ranking_Info2[m_Ranking2_Index].NickName	= Netdll.pNet.GetString();
							m_Ranking_Info2[m_Ranking2_Index].Socre		= score;

							m_Ranking2_Index++;
						}

						// Once the list ends, the next request (25) goes out and Ranking2Run
						// places the player's own score in the list.
						if (iLoop == 1)
						{
							m_iD_USER_INFO++;

							Netdll.pNet.PutInit();
							Netdll.pNet.PutWORD(25);
							Send();

							Ranking2Run();
						}
					}
					break;
				case 25:
					// Each byte is a slot index and also a control code: 0 clears every slot
					// before slot 0 is filled, 254 ends the packet, and 255 ends the list and
					// requests 26. Out-of-range indices stop the read, and the loop never runs
					// more times than there are slots.
					for ( i = 0; i < m_Notice.Length; ++i)
					{
						byte bType	= Netdll.pNet.GetBYTE();
						
						if (bType == 0)
						{
							for(int j = 0; j < m_Notice.Length; ++j)
							{
								m_Notice[j].Num = -2;
							}
						}
						if (bType == 254)
						{
						    break;
						}
						if (bType == 255)
						{
							m_iD_USER_INFO++;
							Netdll.pNet.PutInit();
							Netdll.pNet.PutWORD(26);
							Send();

							m_NoticeCount++;
						    break;
						}

						if (bType >= m_Notice.Length)
						{
							break;
						}

						m_Notice[bType].Num	= 1;
						m_Notice[bType].Title = Netdll.pNet.GetString();
						m_Notice[bType].Time  = Netdll.pNet.GetString();
						m_Notice[bType].Help  = Netdll.pNet.GetString();
					}
					break;
				case 26:
					{
						// m_Present_Count counts only the entries in this packet; m_PresentCount
						// counts completed lists.
						m_Present_Count = 0;
						for ( i = 0; i < m_Present.Length; ++i)
						{
							byte bType = Netdll.pNet.GetBYTE();

							if (bType == 0)
							{
								for (int j = 0; j < m_Present.Length; ++j)
								{
									m_Present[j].Num = -2;
								}
							}
							// 253 means an empty gift list: every slot is cleared and the chain
							// moves on to 27.
							if (bType == 253)
							{
								for (int j = 0; j < m_Present.Length; ++j)
								{
									m_Present[j].Num = -2;
								}

								Netdll.pNet.PutInit();
								Netdll.pNet.PutWORD(27);
								Send();
								break;
							}
							if (bType == 254)
							{
								break;
							}
							if (bType == 255)
							{
								m_iD_USER_INFO++;
								Netdll.pNet.PutInit();
								Netdll.pNet.PutWORD(27);
								Send();
								m_PresentCount++;
							    break;
							}

							if (bType >= m_Present.Length)
							{
								break;
							}

							m_Present[bType].Num = 1;
							m_Present[bType].idx = Netdll.pNet.Getint();
							m_Present[bType].bType = Netdll.pNet.GetBYTE();
							m_Present[bType].bTypeCount = Netdll.pNet.GetBYTE();
							m_Present[bType].Help = Netdll.pNet.GetString();
							m_Present[bType].Time = Netdll.pNet.GetString();
							m_Present_Count++;
						}
					}
					break;
				case 27:
					for ( i = 0; i < m_Contact.Length; ++i)
					{
						byte bType = Netdll.pNet.GetBYTE();

						if (bType == 0)
						{
							for(int j = 0; j < m_Contact.Length; ++j)
							{
								m_Contact[j].Num = -2;
							}
						}

						if (bType == 254)
						{
						    break;
						}
						// The contact list is the last step of the chain, so its end marker sends
						// no further request.
						if (bType == 255)
						{
							m_ContactCount++;
						    break;
						}

						if (bType >= m_Contact.Length)
						{
							break;
						}

						m_Contact[bType].Num		= 1;
						m_Contact[bType].Title	= Netdll.pNet.GetString();
						m_Contact[bType].Time		= Netdll.pNet.GetString();
						m_Contact[bType].Help		= Netdll.pNet.GetString();
						m_Contact[bType].RetHelp	= Netdll.pNet.GetString();
					}
					break;
				case 33:
					// Allocates the download buffer at the announced size and asks for the first
					// chunk. A negative size makes the allocation throw, and the outer catch
					// handles it.
					pGiftCard = GiftCard.GetInst();
					m_PNG_Filename     = Netdll.pNet.GetString();
					m_iLoadFilesSize   = Netdll.pNet.Getint();

					m_Bytes_PNG = new byte[m_iLoadFilesSize];

					Netdll.pNet.PutInit();
					Netdll.pNet.PutWORD(34);
					Send();

					if (pGiftCard != null)
					{
						pGiftCard.Load_Ba(m_iLoadFilesSize,0);
					}
					break;
				case 34:
					{
						byte Complete = 0;
						int istart = 0;
						int addsize = 0;

						Complete  = Netdll.pNet.GetBYTE();
						istart    = Netdll.pNet.Getint();
						addsize   = Netdll.pNet.Getint();

						// Rejects any chunk that does not fit the buffer; comparing against Length
						// minus addsize avoids overflow from adding the two. Example: a 1000-byte
						// buffer with offset 900 and size 200 fails, because 900 is above 800.
						if (m_Bytes_PNG == null || istart < 0 || addsize < 0 || istart > m_Bytes_PNG.Length - addsize)
						{
							break;
						}

						Netdll.pNet.Getmemcpy(m_Bytes_PNG, istart, addsize);

						if (pGiftCard != null)
						{
							pGiftCard.Load_Ba(m_iLoadFilesSize, istart);
						}

						// 1 asks for another chunk; any other value treats the download as
						// complete and saves it.
						if (Complete == 1)
						{
							Netdll.pNet.PutInit();
							Netdll.pNet.PutWORD(34);
							Send();
						}
						else
						{
							// On Android the file is written under a time-stamped name in a fixed
							// gallery folder, then a media scan broadcast lets the gallery list
							// it. SaveOk is called on every platform.
							string date = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");

							string myFilename             = date + ".png";
							string myFolderLocation       = "/storage/emulated/0/DCIM/RankingGame/";
							string myScreenshotLocation   = myFolderLocation + myFilename;

							if (Application.platform == RuntimePlatform.Android)
							{
								if (!Directory.Exists(myFolderLocation))
								{
									Directory.CreateDirectory(myFolderLocation);
								}
						
								try
								{
									CRawImage.GetInst();

									File.WriteAllBytes(myScreenshotLocation, m_Bytes_PNG);
								}
								catch (System.Exception)
								{
									throw;
								}

								AndroidJavaClass classPlayer	= new AndroidJavaClass("com.unity3d.player.UnityPlayer");
								AndroidJavaObject objActivity	= classPlayer.GetStatic<AndroidJavaObject>("currentActivity");
								AndroidJavaClass classUri		= new AndroidJavaClass("android.net.Uri");

								AndroidJavaObject objIntent = new AndroidJavaObject("android.content.Intent",new object[2]
							            {
								            "android.intent.action.MEDIA_SCANNER_SCAN_FILE",classUri.CallStatic<AndroidJavaObject>("parse", "file://" + myScreenshotLocation)
							            });

								objActivity.Call("sendBroadcast", objIntent);
							}
							pGiftCard = GiftCard.GetInst();
							if (pGiftCard != null)
							{
								pGiftCard.SaveOk();
							}
						}
					}
					break;
				case 35:
					break;
				case 39:
					// Reward countdown in seconds for Thread_Tick, plus a compensation value.
					m_iRewardTime	 = Netdll.pNet.Getint();
					m_iCompensation = Netdll.pNet.Getint();
					break;
	           default:
		           // IDs not listed here are logged and their contents skipped.
		           Debug.Log("default RecvInfo "+packetID);
		           break;
			}
		}
		catch (System.Exception)
		{
			Debug.Log("Error :: "+packetID);
			log += "Error " + packetID;
		}
	}

	void Thread_Tcp_Tick()
	{
		// Does nothing until Connect has set iConnect.
		if (iConnect == 0)
		{
			return;
		}

		Netdll.pNet.PutInit();
		Netdll.pNet.PutWORD(9);
		Netdll.pNet.PutWORD(9);

		Send();

		m_iTcp_Tick++;

		// The counter passes 6 on every seventh call, about every 70 seconds; those calls also
		// refresh the reward info (39) and the first ranking (23).
		if (m_iTcp_Tick > 6)
		{
			m_iTcp_Tick = 0;

			Netdll.pNet.PutInit();
			Netdll.pNet.PutWORD(39);

			Send();

			Netdll.pNet.PutInit();
			Netdll.pNet.PutWORD(23);

			Send();
		}
	}

	void NetError()
	{
		// Runs once per connection: clearing iConnect makes later calls return early until Connect
		// runs again.
		if (iConnect == 0)
		{
			return;
		}

		Debug.Log ("Connect Error");

		iConnect = 0;
		m_iNonIncentiveAd = 0;

		int i;
		// Lists go back to the -2 sentinel so screens treat them as empty.
		for(i=0;i<m_Ranking_Info1.Length;i++)
		{
			m_Ranking_Info1[i].Num			= -2;
			m_Ranking_Info1[i].NickName		= string.Empty;
			m_Ranking_Info1[i].Socre		= 0;

			m_Ranking_Info2[i].Num			= -2;
			m_Ranking_Info2[i].NickName		= string.Empty;
			m_Ranking_Info2[i].Socre		= 0;
		}

		for(i=0;i<m_Notice.Length;i++)
			m_Notice[i].Num = -2;

		for(i=0;i<m_Present.Length;i++)
			m_Present[i].Num = -2;

		for(i=0;i<m_Contact.Length;i++)
			m_Contact[i].Num = -2;

		//프로세스 오류 처리 반드시 초기화
		m_szLoginId = string.Empty;

		m_iRankingNum1	= -2;
		m_iRankingNum2	= -2;
		m_iTime[0]		= 20;
		m_iTime[1]		= 0;
		// Stops the heart countdown until the next login packet.
		m_iThread_Tick	= 0;


		pScensLoad = ScensLoad.GetInst();
		// Returns the player to the main scene.
		pScensLoad.MiniGameMain();
	}


	/*****************************************************************************************/
	void Thread_Tick()
	{
		// The reward countdown runs every second, even before login.
		if (m_iRewardTime > 0)
		{
			m_iRewardTime--;
		}

		// At 5 or more hearts, the clock stays at 20:00 and no text is shown.
		if (m_iHeart >= 5)
		{
			m_iTime[0]  = 20;
			m_iTime[1]  = 0;
			m_TimeText  = string.Empty;
			return;
		}

		if (m_iThread_Tick == 0)
		{
			return;
		}

		// Counts from 20:00 down to 00:00; the next tick wraps the seconds to 59 and the minutes
		// below zero. That adds a heart, reports it with packet 29 and resets to 20:00, so each
		// refill takes 1201 ticks.
		m_iTime[1]--;

		if (m_iTime[1] < 0)
		{
			m_iTime[1] = 59;
			m_iTime[0]--;

			if (m_iTime[0] < 0)
			{
				m_iHeart++;

				Netdll.pNet.PutInit();
				Netdll.pNet.PutWORD(29);
				Send();

				m_iTime[0] = 20;
				m_iTime[1] = 0;
			}
		}

		string strL = m_iTime[1].ToString("00");

		strL = strL.Replace(".", ":");

		// The custom format "00:" pads the minutes and adds a literal colon; 7 minutes and 5
		// seconds gives "07:05".
		string strT = m_iTime[0].ToString("00:");
		strT = strT.Replace(".", ":");

		m_TimeText = strT + strL;
	}

	/*****************************************************************************************/
	private IEnumerator __UploadPNG()
	{
		// Waits for the end of the frame, loads the downloaded bytes into a texture, encodes them
		// as PNG again and saves them to the gallery folder with a media scan broadcast.
		yield return new WaitForEndOfFrame();

		string date = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");

		string myFilename				= date + ".png";
		int width						= Screen.width;
		int height						= Screen.height;
		Texture2D tex					= new Texture2D(width, height, TextureFormat.RGB24, false);

		tex.LoadImage(m_Bytes_PNG);
        tex.Apply();

		byte[] bytes = tex.EncodeToPNG();
		Destroy(tex);

		string myFolderLocation = "/storage/emulated/0/DCIM/RankingGame/";
		string myScreenshotLocation = myFolderLocation + myFilename;

		if (!Directory.Exists(myFolderLocation))
		{
			Directory.CreateDirectory(myFolderLocation);
		}
						
		File.WriteAllBytes(myScreenshotLocation, bytes);

		AndroidJavaClass classPlayer	= new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject objActivity	= classPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass classUri		= new AndroidJavaClass("android.net.Uri");

		AndroidJavaObject objIntent = new AndroidJavaObject("android.content.Intent",new object[2]
		{
			"android.intent.action.MEDIA_SCANNER_SCAN_FILE",classUri.CallStatic<AndroidJavaObject>("parse", "file://" + myScreenshotLocation)
		});

		objActivity.Call("sendBroadcast", objIntent);
    }

	private IEnumerator TakeScreenshot(string screen_path)
	{
		// ReadPixels needs the frame fully rendered, so capture waits for the end of the frame
		// before copying the whole screen.
		yield return new WaitForEndOfFrame();

		int width = Screen.width;
		int height = Screen.height;
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		tex.Apply();

		byte[] bytes = tex.EncodeToPNG();
		Destroy(tex);

		File.WriteAllBytes(screen_path, bytes);
		Debug.Log("Screenshot (" + screen_path + ") saved!");
	}


	private IEnumerator Save_PNG()
	{
		// Writes the raw download under the server's file name. A failure is logged and shown
		// through DebugTest; either way, the buffer is released and SaveOk is called.
		yield return new WaitForEndOfFrame();

		string myFolderLocation = "/storage/emulated/0/DCIM/RankingGame/";
		string myScreenshotLocation = myFolderLocation + m_PNG_Filename;

		if (!Directory.Exists(myFolderLocation))
		{
			Directory.CreateDirectory(myFolderLocation);
		}
						
		try
		{
			File.WriteAllBytes(myScreenshotLocation, m_Bytes_PNG);
		}
		catch (System.Exception ex)
		{
			pDebugTest = DebugTest.GetInst();

			Debug.LogException(ex);
			log += ex;

			pDebugTest.Text(myScreenshotLocation+m_Bytes_PNG.Length);
		}

		m_Bytes_PNG = null;
		pGiftCard = GiftCard.GetInst();
		if (pGiftCard != null)
		{
			pGiftCard.SaveOk();
		}
	}
	/*****************************************************************************************/
}
