/*
 * Builds outgoing packets and reads incoming ones. A sender calls PutInit, then the Put methods
 * beginning with the id, then PutSize, which writes the total length into the first word and
 * returns a copy of the bytes used. A reader calls GetInit with the received array and a start
 * offset, then the Get methods in the packet's field order. The read buffer and cursor are shared
 * statics, so only one packet is read at a time.
 */
using System;
using System.Buffers.Binary;
using System.Text;

namespace Netdll
{
	// 패킷 : WORD 전체 길이, WORD 패킷 아이디, 값들 (little-endian)
	public class pNet
	{
		// 쓰기 버퍼는 스레드마다 따로 (소켓 콜백이 다른 스레드에서 패킷을 만든다)
		[ThreadStatic] private static byte[]	m_PutBuffer;
		[ThreadStatic] private static int		m_iPut;

		private static byte[]	m_GetBuffer;
		private static int		m_iGet;

		public static void Init()
		{
			m_GetBuffer = null;
			m_iGet = 0;
			PutInit();
		}

		public static void PutInit()
		{
			if (m_PutBuffer == null)
			{
				m_PutBuffer = new byte[8192];
			}
			// Writing starts past the length word, which PutSize fills in last.
			m_iPut = 2;
		}

		private static Span<byte> Put(int size)
		{
			m_iPut += size;
			return m_PutBuffer.AsSpan(m_iPut - size, size);
		}

		public static void PutWORD(ushort value)
		{
			BinaryPrimitives.WriteUInt16LittleEndian(Put(2), value);
		}

		public static void Putint64(ulong value)
		{
			BinaryPrimitives.WriteUInt64LittleEndian(Put(8), value);
		}

		public static byte[] PutSize()
		{
			// For example, PutInit followed by PutWORD(23) leaves m_iPut at 4, so the packet is 04
			// 00 17 00.
			BinaryPrimitives.WriteUInt16LittleEndian(m_PutBuffer, (ushort) m_iPut);
			return m_PutBuffer[..m_iPut];
		}

		public static void GetInit(byte[] data, int start)
		{
			m_GetBuffer = data;
			m_iGet = start;
		}

		// 패킷 끝을 넘어 읽으면 예외
		private static ReadOnlySpan<byte> Get(int size)
		{
			ReadOnlySpan<byte> value = new ReadOnlySpan<byte>(m_GetBuffer, m_iGet, size);
			m_iGet += size;
			return value;
		}

		public static byte GetBYTE()
		{
			return Get(1)[0];
		}

		public static ushort GetWORD()
		{
			return BinaryPrimitives.ReadUInt16LittleEndian(Get(2));
		}

		public static int Getint()
		{
			return BinaryPrimitives.ReadInt32LittleEndian(Get(4));
		}

		public static ulong Getint64()
		{
			return BinaryPrimitives.ReadUInt64LittleEndian(Get(8));
		}

		public static float GetFloat()
		{
			return BinaryPrimitives.ReadSingleLittleEndian(Get(4));
		}

		public static string GetString()
		{
			return Encoding.UTF8.GetString(Get(GetWORD()));
		}

		public static void Getmemcpy(byte[] dest, int offset, int size)
		{
			Get(size).CopyTo(dest.AsSpan(offset));
		}
	}
}
