// The host's part, as a Unity scene would do it: builds the scene, starts the stand-in game server,
// calls Connect as the title screen would, runs the player loop, then prints the inspector.
// dotnet run --project example -- example/replies.txt [seconds]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ConstDefine;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Platform is set before BuildScene, because each AddComponent there runs the script's Awake at
/// once.
/// </summary>
public static class Example
{
	public static void Main(string[] args)
	{
		Application.platform = RuntimePlatform.Android;

		// The first argument names the replies file; leaving the using block closes the server's
		// socket and listener.
		using (GameServer server = new GameServer(File.ReadAllLines(args[0])))
		{
			// The server has already picked its free port, so the scene's URL can point at it.
			NetManager pNetManager = BuildScene(server.m_iPort);
			pNetManager.Connect();

			// The second argument is the run time in seconds, for example 30, read with the
			// current culture; without it the loop runs 10 seconds.
			PlayerLoop.Run(args.Length > 1 ? double.Parse(args[1]) : 10);

			Print(pNetManager);
			// Each GetInst gives the screen whose Awake ran last, which here is the one AddScreen
			// made.
			Print(ScensLoad.GetInst(), GameMain.GetInst(), MessageBox.GetInst(), LoginMain.GetInst(), GiftCard.GetInst(), DebugTest.GetInst(), CRawImage.GetInst());
		}
	}

	// 씬 : NetManager 와 화면들, 인스펙터 값
	public static NetManager BuildScene(int port)
	{
		// Awake runs inside AddComponent, before the values below are assigned; they are all set
		// by the time the player loop calls Start.
		NetManager pNetManager = new GameObject("NetManager").AddComponent<NetManager>();

		pNetManager.m_sPackageName		= "com.example.rankinggame";
		pNetManager.m_fBundleVersion	= 1.0f;
		pNetManager.m_iBundleVersionCode = 1;
		pNetManager.m_sServerUrl		= "ws://127.0.0.1:" + port;
		pNetManager.m_Ranking_Info1		= new RANKING_INFO[10];
		pNetManager.m_Ranking_Info2		= new RANKING_INFO[10];
		pNetManager.m_Notice			= new NOTICE_INFO[5];
		pNetManager.m_Present			= new NOTICE_INFO[5];
		pNetManager.m_Contact			= new NOTICE_INFO1[5];
		pNetManager.m_iTime				= new int[2];

		AddScreen<ScensLoad>();
		AddScreen<GameMain>();
		AddScreen<MessageBox>();
		AddScreen<LoginMain>();
		AddScreen<GiftCard>();
		AddScreen<DebugTest>();
		AddScreen<CRawImage>();

		return pNetManager;
	}

	/// <summary>
	/// Puts a new Text into every public field of type Text, as an inspector link would, so the
	/// screens can set .text on it.
	/// </summary>
	private static void AddScreen<T>() where T : MonoBehaviour, new()
	{
		T screen = new GameObject(typeof(T).Name).AddComponent<T>();
		foreach (FieldInfo field in typeof(T).GetFields().Where(field => field.FieldType == typeof(Text)))
		{
			field.SetValue(screen, new Text());
		}
	}

	// 인스펙터 : 배열은 하나씩, Num 이 -2 인 칸은 빼고
	private static void Print(params MonoBehaviour[] behaviours)
	{
		foreach (MonoBehaviour behaviour in behaviours)
		{
			// DeclaredOnly leaves out fields of base classes, such as MonoBehaviour's gameObject.
			foreach (FieldInfo field in behaviour.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				object value = field.GetValue(behaviour);
				string name = behaviour.GetType().Name + "." + field.Name;

				if (value is Text text)
				{
					Console.WriteLine(name + " = " + text.text);
				}
				else if (value is Array array && array.GetType().GetElementType().IsPrimitive)
				{
					Console.WriteLine(name + " = [" + string.Join(", ", array.Cast<object>()) + "]");
				}
				else if (value is Array entries)
				{
					for (int i = 0; i < entries.Length; i++)
					{
						object entry = entries.GetValue(i);
						// Struct rows print one per line as Name=value pairs, for example
						// "NetManager.m_Ranking_Info1[0] = Num=1 NickName=... Socre=5000"; rows
						// whose Num is -2 are skipped.
						if (!entry.GetType().GetField("Num").GetValue(entry).Equals(-2))
						{
							Console.WriteLine(name + "[" + i + "] = " + string.Join(" ", entry.GetType().GetFields().Select(member => member.Name + "=" + member.GetValue(entry))));
						}
					}
				}
				else
				{
					Console.WriteLine(name + " = " + value);
				}
			}
		}
	}
}
