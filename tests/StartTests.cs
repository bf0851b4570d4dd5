using Xunit;

/// <summary>
/// The start, through the scene the host builds: the buttons' public methods, frames in real time.
/// </summary>
public class StartTests
{
    [Fact]
    public void DeviceLoginWithFirstNicknameReachesMainScreen()
    {
        using (var world = new World())
        {
            world.LogIn("alice");
            world.Until(() => world.Game.MiniProfile.LbNickname.text == "alice");
            Assert.Equal("1000 Gold", world.Game.MiniProfile.LbGold.text);
            world.Until(() => world.Game.MiniProfile.LbCCU.text.StartsWith("Online: 1"));
        }
    }
}
