/*
 * Shows the chat header, either a player's avatar, nickname, gold and flag, or a system room's
 * avatar and game name. It listens to ProfileCaches.OnProfileChange from Start until OnDestroy and
 * redraws only for the user set by ReLoadProfile. Disabling the panel or switching to a system
 * room clears that user, so later profile changes are ignored.
 */
using UnityEngine;
using System;

public class PanelChatProfile : MonoBehaviour {
	public GameObject PlayerProfileGroup;
	public GameObject SystemProfileGroup;
	public UILabel LbNickname;
	public UILabel LbGold;
	public UILabel LbNationality;
	public UILabel LbRoomName;
	public UISprite Avatar;
	public UISprite Flag;

	private string currentUsername;
	public bool IsSystemRoom = false;

	// Use this for initialization
	void Start () {
		ProfileCaches.OnProfileChange += onProfileChange;
	}
	
	void OnDestroy() {
		ProfileCaches.OnProfileChange -= onProfileChange;
	}

	/// <summary>
	/// Redraws only for the user last set by ReLoadProfile. After OnDisable or SetSystemProfile,
	/// currentUsername is empty, so a change for a named user does not match.
	/// </summary>
	void onProfileChange(BaasUserData profile) {
		if (profile.Username.Equals (currentUsername)) {
			setProfile(profile);
		}
	}

	void OnEnable () {
	}

	void OnDisable () {
		currentUsername = String.Empty;
	}

	public void ReLoadProfile(string username) {
		currentUsername = username;
		ProfileCaches.GetUserProfile (username, (user) => {
			if(user != null) {
				setProfile(user);
			}
		}, true);
	}

	public void SetProfile (string avatarId, string nickname, long gold, string nationality)
	{
		int i = 0;

		// An avatar id that does not parse leaves i at 0, so index 0 is used.
		Int32.TryParse(avatarId, out i);
			
		Avatar.spriteName = AvatarItem.GetAvatarNameFromIndex(i);

		PlayerProfileGroup.SetActive (true);
		SystemProfileGroup.SetActive (false);

		LbNickname.text = nickname;
		LbGold.text = gold + " Gold";
		// A missing nationality uses the sprite named "empty". Otherwise the lower-cased code is
		// used as the sprite name.
		Flag.spriteName = String.IsNullOrEmpty(nationality)?"empty":nationality.ToLower ();
		
		IsSystemRoom = false;
	}

	private void setProfile(BaasUserData baasUser) {
		SetProfile (baasUser.AvatarId, baasUser.Nickname, baasUser.Gold, 
		            baasUser.Nationality);
	}

	public void SetSystemProfile(GameId gameId) {
		Avatar.spriteName = AvatarItem.GetSystemAvatar(gameId);
		
		string gameDisplayName = Constants.GetGameIdString (gameId, null);

		PlayerProfileGroup.SetActive (false);
		SystemProfileGroup.SetActive (true);
		LbRoomName.text = gameDisplayName;
		
		IsSystemRoom = true;
		currentUsername = String.Empty;
	}
}
