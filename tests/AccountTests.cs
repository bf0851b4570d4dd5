using System;
using System.Diagnostics;
using System.Threading;
using SimpleJSON;
using Xunit;

/// <summary>
/// NetworkService against the stand-in server started in-process on free ports. Callbacks arrive
/// through Update(), so each call pumps it until its callback has run.
/// </summary>
[Collection("network")]
public class AccountTests : IDisposable
{
	private readonly GameServer.Server server = GameServer.Server.Start(0, 0);
	private readonly NetworkService ns;

	public AccountTests()
	{
		HostInfo.HOST = "127.0.0.1";
		HostInfo.HOST_V6 = "::1";
		HostInfo.PORT = server.Port;
		Constants.CURRENT_IP = null;
		ns = NetworkService.GetInstance();
		bool? err = null;
		ns.ConnectToConnector((e, code) => err = e);
		Pump(() => err != null);
		Assert.False(err.Value);
	}

	public void Dispose()
	{
		ns.Disconnect();
		server.Dispose();
	}

	private void Pump(Func<bool> done)
	{
		var watch = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(watch.ElapsedMilliseconds < 5000, "no callback within 5 s");
			ns.Update();
			Thread.Sleep(2);
		}
	}

	private (bool err, int code, JSONNode data) Call(Action<Action<bool, int, JSONNode>> call)
	{
		(bool, int, JSONNode)? result = null;
		call((e, c, d) => result = (e, c, d));
		Pump(() => result != null);
		return result.Value;
	}

	private (bool err, int code) Call(Action<Action<bool, int>> call)
	{
		(bool, int)? result = null;
		call((e, c) => result = (e, c));
		Pump(() => result != null);
		return result.Value;
	}

	[Fact]
	public void SignUpThenLogInGivesOwnProfileAndConfig()
	{
		var signup = Call(cb => ns.SignUp("Alice", "pw", "a@example.com", cb));
		Assert.False(signup.err);
		Call(cb => ns.Logout(cb));

		var login = Call(cb => ns.LogIn("ALICE", "pw", cb));

		Assert.False(login.err);
		Assert.True(ns.IsLogin);
		var me = new BaasUserData(login.data["profile"]);
		Assert.Equal("alice", me.Username);
		Assert.Equal("a@example.com", me.Email);
		Assert.Equal(13, new ServerConfig(login.data["config"]).DefaultMissionCount.Count);
	}

	[Fact]
	public void WrongPasswordGives302AndUnknownUser404()
	{
		Assert.Equal(404, Call(cb => ns.LogIn("bob", "pw", cb)).code);
		Call(cb => ns.SignUp("bob", "pw", "", cb));

		var login = Call(cb => ns.LogIn("bob", "wrong", cb));

		Assert.True(login.err);
		Assert.Equal(302, login.code);
		Assert.False(ns.IsLogin);
	}

	[Fact]
	public void DeviceLoginSignsUpOnFirstUseOnly()
	{
		(bool err, int code, bool first)? result = null;
		ns.LogInByDeviceId("ms_Device-1", (e, c, first, d) => result = (e, c, first));
		Pump(() => result != null);
		Assert.Equal((false, 200, true), result.Value);

		result = null;
		ns.LogInByDeviceId("ms_Device-1", (e, c, first, d) => result = (e, c, first));
		Pump(() => result != null);
		Assert.Equal((false, 200, false), result.Value);
	}

	[Fact]
	public void UpdateProfileIsReadBackByGetProfile()
	{
		Call(cb => ns.SignUp("carol", "pw", "c@example.com", cb));

		var update = Call(cb => ns.UpdateProfile("Caro Queen", "new@example.com", "7", "vn", Gender.Female, Language.Vietnamese, "hi", true, cb));
		var get = Call(cb => ns.GetProfile("Carol", cb));

		Assert.False(update.err);
		var profile = new BaasUserData(get.data);
		Assert.Equal("Caro Queen", profile.Nickname);
		Assert.Equal("new@example.com", profile.Email);
		Assert.Equal("7", profile.AvatarId);
		Assert.Equal("vn", profile.Nationality);
		Assert.Equal(Gender.Female, profile.Gender);
		Assert.Equal(Language.Vietnamese, profile.Language);
		Assert.True(profile.BlockChat);
	}

	[Fact]
	public void NicknameOfAnotherUserGives402()
	{
		Call(cb => ns.SignUp("dave", "pw", "", cb));
		Call(cb => ns.UpdateProfile("Davy", "", "0", "us", Gender.Male, Language.English, "", cb));
		Call(cb => ns.SignUp("erin", "pw", "", cb));

		var update = Call(cb => ns.UpdateProfile("DAVY", "", "0", "us", Gender.Male, Language.English, "", cb));

		Assert.Equal((true, 402), update);
	}

	[Fact]
	public void ServerGoingAwayDisconnectsTheService()
	{
		bool disconnected = false;
		ns.OnDisconnected = () => disconnected = true;

		server.Dispose();

		Pump(() => disconnected);
		Assert.False(ns.IsConnected());
	}
}
