/*
 * Switches to the MiniGameMain or MiniGameMain1 scene by name.
 */
using UnityEngine;

public class ScensLoad : Singleton<ScensLoad>
{
	public void MiniGameMain()
	{
		Application.LoadLevel("MiniGameMain");
	}

	public void MiniGameMain1()
	{
		Application.LoadLevel("MiniGameMain1");
	}
}
