/*
 * Row structs for NetManager's ranking, notice, present and inquiry arrays; Example prints them
 * field by field, and a Num of -2 marks an empty row.
 */
namespace ConstDefine
{
	[System.Serializable]
	public struct RANKING_INFO
	{
		public int		Num;
		public string	NickName;
		public ulong	Socre;
	}

	// 공지 사항, 선물함
	[System.Serializable]
	public struct NOTICE_INFO
	{
		public int		Num;
		public string	Title;
		public string	Time;
		public string	Help;
		public int		idx;
		public byte		bType;
		public byte		bTypeCount;
	}

	// 문의 하기
	[System.Serializable]
	public struct NOTICE_INFO1
	{
		public int		Num;
		public string	Title;
		public string	Time;
		public string	Help;
		public string	RetHelp;
	}
}
