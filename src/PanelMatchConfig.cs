/*
 * Fills a match-settings panel for two players: both nicknames are fetched in turn, and all labels
 * are written only inside the second callback, so nothing updates until both lookups return.
 */
using UnityEngine;

public class PanelMatchConfig : MonoBehaviour 
{
	public UILabel LbNickname;
	public UILabel LbGameName;
	public UILabel LbBet;
	public UILabel LbTimePerRound;
	public UILabel LbTotalTime;
	public UILabel LbWinRatio;

	public void Show()
	{
		gameObject.SetActive (true);
	}

	public void SetData (string username1, string username2, RoomSetting rs, string win1, string win2)
	{
		// The second nickname lookup starts only after the first returns; a missing nickname shows
		// as "...".
		NicknameUtil.GetNickname(username1,nn1=> 
			{
				NicknameUtil.GetNickname(username2,nn2=> 
					{	
						if(string.IsNullOrEmpty(nn1))
						{
							nn1 = "...";
						}
						if(string.IsNullOrEmpty(nn2))
						{
							nn2 = "...";
						}
						LbNickname.text = string.Format ("{0} vs {1}", nn1, nn2);
						LbBet.text = string.Format (Localization.Get ("bet_2_dots_data"), rs.Bet);
						// Round and total times arrive in milliseconds and are converted to
						// minutes by NumberUtil.
						LbTimePerRound.text = string.Format (Localization.Get ("time_per_round_2_dots_data"), NumberUtil.FormatTimeMsToMinute (rs.TimePerRound));
						LbTotalTime.text = string.Format (Localization.Get ("total_time_2_dots_data"), NumberUtil.FormatTimeMsToMinute (rs.TotalTime));
						LbWinRatio.text = string.Format (Localization.Get ("match_configuration_score"), win1, win2);
						// Tournament matches get a localized tournament word and a space before
						// the game name; other matches get no prefix.
						string prefix = string.IsNullOrEmpty (rs.TournamentId) ? "" : Localization.Get("tournament_half_lower")+ " ";
						LbGameName.text = prefix + Constants.GetGameIdString(rs.GameId,rs);
					});
			});
	}

	public void Hide()
	{
		gameObject.SetActive (false);
	}
}
