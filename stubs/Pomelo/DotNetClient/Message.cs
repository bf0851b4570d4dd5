// Stand-in for Pomelo's message layer: the body of a data package, shared by the client and the stand-in server.
using System;
using System.Text;
using SimpleJSON;

namespace Pomelo.DotNetClient
{
	public enum MessageType
	{
		REQUEST = 0,
		NOTIFY = 1,
		RESPONSE = 2,
		PUSH = 3
	}

	/// <summary>
	/// Encoded as: type (1 byte), request id (4 bytes, big-endian; 0 for notify and push), route length
	/// (2 bytes, big-endian; 0 for a response), route (UTF-8), then the JSON text (UTF-8).
	/// </summary>
	public class Message
	{
		public readonly MessageType type;
		public readonly uint id;
		public readonly string route;
		public readonly JSONNode data;

		public Message(MessageType type, uint id, string route, JSONNode data)
		{
			this.type = type;
			this.id = id;
			this.route = route ?? string.Empty;
			this.data = data;
		}

		public byte[] Encode()
		{
			byte[] routeBytes = Encoding.UTF8.GetBytes(route);
			byte[] json = Encoding.UTF8.GetBytes(data == null ? "{}" : data.ToString());
			byte[] buf = new byte[7 + routeBytes.Length + json.Length];
			buf[0] = (byte)type;
			buf[1] = (byte)(id >> 24);
			buf[2] = (byte)(id >> 16);
			buf[3] = (byte)(id >> 8);
			buf[4] = (byte)id;
			buf[5] = (byte)(routeBytes.Length >> 8);
			buf[6] = (byte)routeBytes.Length;
			Array.Copy(routeBytes, 0, buf, 7, routeBytes.Length);
			Array.Copy(json, 0, buf, 7 + routeBytes.Length, json.Length);
			return buf;
		}

		public static Message Decode(byte[] buf)
		{
			uint id = (uint)(buf[1] << 24 | buf[2] << 16 | buf[3] << 8 | buf[4]);
			int routeLength = buf[5] << 8 | buf[6];
			string route = Encoding.UTF8.GetString(buf, 7, routeLength);
			string json = Encoding.UTF8.GetString(buf, 7 + routeLength, buf.Length - 7 - routeLength);
			return new Message((MessageType)buf[0], id, route, JSON.Parse(json));
		}
	}
}
