/*
 * Fills one leaderboard row through SetData (avatar, flag, value label, rank and online state).
 * When the row is clicked, it opens the stored player's profile and plays a button sound.
 */
using UnityEngine;

public class LeaderboardItem : MonoBehaviour
{
	public UILabel LbNickname;
	public UILabel LbOnline;
	public UILabel LbValue;
	public UILabel LbStt;
	public UISprite Avatar;
	public UISprite OnlineStatus;
	public UISprite Flag;
	public UISprite SttSprite;
	
	private string avatarId;
	private string username = string.Empty;


	public void SetData(int stt, GameId leaderboardType, string avatarId, string username, string nickname,
		string nationality, string value, bool isOnline)
	{
		this.avatarId = avatarId;

		var inAvatarId = 0;
		// A non-numeric avatarId leaves inAvatarId at 0, so the avatar for index 0 is shown.
		int.TryParse(avatarId, out inAvatarId);
		Avatar.spriteName = AvatarItem.GetAvatarNameFromIndex(inAvatarId);
		this.username = username;
		
		Flag.spriteName = string.IsNullOrEmpty(nationality) ? "empty" : nationality.ToLower();
		// Leaderboard types not listed here leave LbValue's text as it was.
		switch (leaderboardType)
		{
			case GameId.NONE:
			case GameId.ALL:
				LbValue.text = "Gold: " + value;
				break;
			case GameId.CHESS:
			case GameId.CHINESE_CHESS:
			case GameId.MYSTERIOUS_CHESS:
			case GameId.CARO:
				LbValue.text = "Score: " + value;
				break;
		}

		// Ranks 1 to 3 show the sprites rank1 to rank3. Any other rank, e.g. 7, hides the sprite
		// and shows the label "7." instead.
		if (stt >= 1 && stt <= 3)
		{
			SttSprite.gameObject.SetActive(true);
			SttSprite.spriteName = "rank" + stt;
			LbStt.gameObject.SetActive(false);
		}
		else
		{
			SttSprite.gameObject.SetActive(false);
			LbStt.text = stt + ".";
			LbStt.gameObject.SetActive(true);
		}
		LbNickname.text = nickname;	
		OnlineStatus.spriteName = isOnline ? "online2" : "offline";
	}

	private void OnClick()
	{
		if (!string.IsNullOrEmpty(username))
		{
			GroupController.GetInstance().MainProfile.ShowPlayerProfile(username);	
		}
		
		if (Constants.SOUND)
		{
			Sounds.Instance.Button.Play();
		}
	}
}
