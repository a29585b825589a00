// Stand-in for the Unity engine, not the engine: only the members the game's scripts call.
// The phone's screen, its settings and its Android classes are plain values that print what they are asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	public enum ScreenOrientation { Portrait }

	public enum RuntimePlatform { LinuxPlayer, Android }

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class Screen
	{
		public static ScreenOrientation orientation;
		public static int sleepTimeout;
		/// <summary>
		/// Fixed at 720 by 1280; Unity reports the device's real screen size.
		/// </summary>
		public static int width = 720;
		public static int height = 1280;
	}

	public static class Application
	{
		public static bool runInBackground;
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;

		public static void OpenURL(string url)
		{
			Console.WriteLine("Application.OpenURL " + url);
		}

		public static void LoadLevel(string name)
		{
			// Only prints; Unity would replace the loaded scene.
			Console.WriteLine("Application.LoadLevel " + name);
		}
	}

	// key=value 줄로 작업 폴더의 PlayerPrefs.txt 에 저장
	public static class PlayerPrefs
	{
		private const string FILE = "PlayerPrefs.txt";
		private static Dictionary<string, int> s_Prefs;

		private static Dictionary<string, int> Prefs()
		{
			if (s_Prefs == null)
			{
				s_Prefs = File.Exists(FILE) ? File.ReadAllLines(FILE).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1])) : new Dictionary<string, int>();
			}
			return s_Prefs;
		}

		public static int GetInt(string key)
		{
			Prefs().TryGetValue(key, out int value);
			return value;
		}

		public static void SetInt(string key, int value)
		{
			Prefs()[key] = value;
			// The file is rewritten on every SetInt; Unity writes PlayerPrefs to disk on Save or
			// on quit.
			File.WriteAllLines(FILE, s_Prefs.Select(pair => pair.Key + "=" + pair.Value));
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogException(Exception exception)
		{
			Console.WriteLine(exception);
		}
	}

	public struct Rect
	{
		public Rect(float x, float y, float width, float height)
		{
		}
	}

	public static class GUI
	{
		private static string s_Label = string.Empty;

		// 글이 바뀔 때만 출력
		public static void Label(Rect position, string text)
		{
			if (text != s_Label)
			{
				s_Label = text;
				Console.WriteLine("GUI.Label " + text);
			}
		}
	}

	public enum TextureFormat { RGB24 }

	// 그림은 바이트로만 들고 있는다 (렌더러 없음)
	public class Texture2D : Object
	{
		private byte[] m_Data = new byte[0];

		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
		}

		/// <summary>
		/// Keeps the bytes and reports success; Unity decodes PNG or JPG data and returns false
		/// when it cannot.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			m_Data = data;
			return true;
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public void Apply()
		{
		}

		public byte[] EncodeToPNG()
		{
			// Returns whatever LoadImage got rather than encoding any pixels.
			return m_Data;
		}
	}

	public class WaitForEndOfFrame
	{
	}

	// 안드로이드 클래스 : 이름만 들고, Call 은 출력
	public class AndroidJavaObject
	{
		private string m_sName;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_sName = args.Length == 0 ? className : className + "(" + string.Join(", ", args) + ")";
		}

		public T GetStatic<T>(string fieldName)
		{
			return (T) (object) new AndroidJavaObject(m_sName + "." + fieldName);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return (T) (object) new AndroidJavaObject(m_sName + "." + methodName, args);
		}

		public void Call(string methodName, params object[] args)
		{
			Console.WriteLine(new AndroidJavaObject(m_sName + "." + methodName, args));
		}

		public override string ToString()
		{
			return m_sName;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}

namespace UnityEngine.UI
{
	public class Text
	{
		public string text = string.Empty;
	}
}
