using UnityEngine;

public class LoginMain : Singleton<LoginMain>
{
	// 로그인 저장 : 실패하면 NetManager 가 LoginType 을 0 으로 지운다
	public void LoginOk()
	{
		NetManager pNetManager = NetManager.GetInst();

		PlayerPrefs.SetInt("LoginType", pNetManager.m_iLoginType);

		pNetManager.m_szLoginId	= pNetManager.szId;
		pNetManager.m_iLogin	= 1;
	}
}
