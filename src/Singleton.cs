using UnityEngine;

// 화면 스크립트 : 마지막으로 깨어난 것이 인스턴스 (GetInst)
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
	private static T inst = null;

	protected void Awake()
	{
		inst = (T) this;
	}

	public static T GetInst()
	{
		return inst;
	}
}
