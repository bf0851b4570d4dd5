/*
 * Frames messages with a four-byte header: a type byte followed by the body length in three
 * big-endian bytes. decode reverses this by reading the type and copying everything after the
 * header.
 */
using System;

namespace Pomelo.DotNetClient
{
	public struct Package
	{
		public	PackageType type;
		public	int length;
		public 	byte[] body;

		public Package(PackageType type, byte[] body)
		{
			this.type = type;
			this.length = body.Length;
			this.body = body;
		}
	}

	public class PackageProtocol
	{
		public const int HEADER_LENGTH = 4;

		public PackageProtocol()
		{}
			
		public static byte[] encode(PackageType type)
		{
			return new byte[]{Convert.ToByte(type),0, 0, 0};
		}
			
		public static byte[] encode(PackageType type, byte[] body)
		{
			int length = HEADER_LENGTH;

			if (body != null)
			{
				length += body.Length;
			}                                                      

			byte[] buf = new byte[length];
			int index = 0;
			int bodyLength = length - HEADER_LENGTH;

			buf[index++] = Convert.ToByte(type);
			// For example, a 300-byte body (0x12C) gives the length bytes 0x00, 0x01 and 0x2C.
			buf[index++] = Convert.ToByte(bodyLength >> 16 & 0xFF);
			buf[index++] = Convert.ToByte(bodyLength >> 8 & 0xFF);
			buf[index++] = Convert.ToByte(bodyLength & 0xFF);

			if (body != null)
			{
				// The source offset works out to 0 and the count to body.Length, so the whole body
				// follows the header.
				Array.Copy(body, index - HEADER_LENGTH, buf, index, length - index);
			}

			return buf;
		}

		public static Package decode(byte[] buf)
		{
			PackageType t = (PackageType)buf [0];
			// The length bytes are not read; the body is every byte after the header.
			byte[] b = new byte[buf.Length - HEADER_LENGTH];
			Array.Copy (buf, HEADER_LENGTH, b, 0, b.Length);

			return new Package (t, b);
		}
	}
}
