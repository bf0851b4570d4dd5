/*
 * Checks text helpers without a scene: game names carrying Caro room rules in two languages, a
 * text for each game-over reason, the nickname cache after a rename, and time formatting.
 */
using System;
using SimpleJSON;
using Xunit;

/// <summary>
/// The localized texts the game builds, and the nickname cache.
/// </summary>
public class TextTests
{
    [Fact]
    public void GameNamesCarryTheRoomRulesInTheChosenLanguage()
    {
        var json = new JSONClass();
        json.Add("gameId", (int)GameId.CARO);
        json.Add("caroStrict5", 1);
        json.Add("caroNoBlock", 1);
        var room = new RoomSetting(json);
        try
        {
            // Each enabled rule adds its own bracketed suffix after the game name.
            Assert.Equal("Caro (strict 5) (no block)", Constants.GetGameIdString(GameId.CARO, room));
            Localization.language = Language.Vietnamese.ToString();
            Assert.Equal("Cờ caro (đúng 5) (không chặn)", Constants.GetGameIdString(GameId.CARO, room));
            Assert.Equal("Cờ úp", Constants.GetGameIdString(GameId.MYSTERIOUS_CHESS, room));
        }
        finally
        {
            // English is restored even when an assertion fails, because Localization.language is
            // static.
            Localization.language = Language.English.ToString();
        }
    }

    [Fact]
    public void EveryGameOverReasonAndClaimHasAText()
    {
        foreach (GameOverReason reason in Enum.GetValues(typeof(GameOverReason)))
            Assert.True(Localization.Exists("game_over_" + reason), reason.ToString());
        Assert.Equal("a draw", Constants.GetClaimString(Claim.CLAIM_DRAW));
    }

    [Fact]
    public void RenamedNicknameNoLongerResolves()
    {
        NicknameUtil.ClearCache();
        NicknameUtil.UpdateNickname("u1", "Old");
        NicknameUtil.UpdateNickname("u1", "New");
        Assert.Equal("", NicknameUtil.GetUsername("Old"));
        Assert.Equal("u1", NicknameUtil.GetUsername("New"));
        Assert.Equal("New", NicknameUtil.GetNickname("u1"));
    }

    [Fact]
    public void TimesFormatByMinutesHoursAndDays()
    {
        // 65000 ms is 1 min 5 s. 3725000 ms is 1 h 2 min 5 s, which adds an hour field. 86405000
        // ms is 24 h plus 5 s, shown as 1 day.
        Assert.Equal("01:05", NumberUtil.FormatTimeMsToMinute(65000));
        Assert.Equal("01:02:05", NumberUtil.FormatTimeMsToMinute(3725000));
        Assert.Equal("1 day(s) 00:00:05", NumberUtil.FormatTimeMsToMinute(86405000));
    }
}
