/*
 * Holds a receive buffer of 262,144 bytes, allocated separately for each instance.
 */
namespace Pomelo.DotNetClient
{
	internal class StateObject
	{
		public const int BufferSize = 256 * 1024;
		internal byte[] buffer = new byte[BufferSize];
	}
}
