/// <summary>
/// Holds server host addresses, port and a host-list URL as mutable static fields.
/// </summary>
class HostInfo
{
	public static string HOST = "203.0.113.10";
    public static string HOST_V6 = "2001:db8::10";
	public static int PORT = 6010;
	public static string LIST_URL = "https://api.game-service.example/list-ip";
}
