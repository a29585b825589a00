// Stand-in for the Unity engine, not the engine: GameObject, MonoBehaviour and the host's player loop.
// Unity's messages (Awake, Start, Update, OnGUI, OnDestroy) and the InvokeRepeating timers are called by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
	}

	public class GameObject : Object
	{
		internal List<MonoBehaviour> m_Components = new List<MonoBehaviour>();

		/// <summary>
		/// The name is dropped here; Unity keeps it as the object's name.
		/// </summary>
		public GameObject(string name)
		{
		}

		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			T component = new T();
			component.gameObject = this;
			m_Components.Add(component);
			MonoBehaviour.s_Behaviours.Add(component);
			component.SendMessage("Awake");
			return component;
		}
	}

	public class MonoBehaviour : Object
	{
		private class Invocation
		{
			public string	m_sMethod;
			public double	m_dNext;
			public float	m_fRate;
		}

		internal static List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static double s_dTime = 0;

		public GameObject gameObject;

		private bool m_bStarted;
		internal bool m_bDestroyed;
		private List<Invocation> m_Invocations = new List<Invocation>();

		/// <summary>
		/// A missing method returns null silently here; Unity's SendMessage logs an error by
		/// default when nothing receives it.
		/// </summary>
		internal object SendMessage(string methodName)
		{
			MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return method == null ? null : method.Invoke(this, null);
		}

		/// <summary>
		/// Empty here; Unity keeps the target alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		/// <summary>
		/// OnDestroy runs at once here; Unity delays destruction until the end of the current
		/// frame.
		/// </summary>
		public static void Destroy(Object target)
		{
			if (target is GameObject gameObject)
			{
				gameObject.m_Components.ForEach(Destroy);
			}
			else if (target is MonoBehaviour behaviour && !behaviour.m_bDestroyed)
			{
				behaviour.m_bDestroyed = true;
				behaviour.SendMessage("OnDestroy");
			}
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			m_Invocations.Add(new Invocation { m_sMethod = methodName, m_dNext = s_dTime + time, m_fRate = repeatRate });
		}

		public void CancelInvoke(string methodName)
		{
			m_Invocations.RemoveAll(invocation => invocation.m_sMethod == methodName);
		}

		// 코루틴은 끝까지 바로 돌린다
		public void StartCoroutine(string methodName)
		{
			IEnumerator routine = (IEnumerator) SendMessage(methodName);
			while (routine.MoveNext())
			{
			}
		}

		internal void StartOnce()
		{
			if (!m_bStarted)
			{
				m_bStarted = true;
				SendMessage("Start");
			}
		}

		internal void InvokeDue()
		{
			foreach (Invocation invocation in m_Invocations.ToArray())
			{
				if (invocation.m_dNext <= s_dTime)
				{
					invocation.m_dNext += invocation.m_fRate;
					SendMessage(invocation.m_sMethod);
				}
			}
		}
	}

	// 호스트의 플레이어 루프 : 초당 약 60 프레임, 시간은 루프가 도는 동안만 흐른다
	public static class PlayerLoop
	{
		public static void Run(double seconds, Func<bool> until = null)
		{
			Stopwatch clock = Stopwatch.StartNew();
			double last = 0;

			while (clock.Elapsed.TotalSeconds < seconds && (until == null || !until()))
			{
				MonoBehaviour.s_dTime += clock.Elapsed.TotalSeconds - last;
				last = clock.Elapsed.TotalSeconds;

				Each(behaviour => behaviour.StartOnce());
				Each(behaviour => behaviour.SendMessage("Update"));
				Each(behaviour => behaviour.InvokeDue());
				Each(behaviour => behaviour.SendMessage("OnGUI"));

				Thread.Sleep(16);
			}
		}

		private static void Each(Action<MonoBehaviour> step)
		{
			foreach (MonoBehaviour behaviour in MonoBehaviour.s_Behaviours.ToArray())
			{
				if (behaviour.m_bDestroyed)
				{
					continue;
				}

				try
				{
					step(behaviour);
				}
				catch (TargetInvocationException exception)
				{
					Debug.LogException(exception.InnerException);
				}
			}
		}
	}
}
