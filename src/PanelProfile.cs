/*
 * Profile screen used both for the logged-in user's own profile, which is editable, and for
 * viewing another player with follow or unfollow buttons. ShowPlayerProfile or Show sets the mode
 * and starts ReLoadProfile, whose cached lookup fills every field through setProfile and enables
 * or disables the inputs according to showMyProfile. Edits set hasChange through OnInfoChange,
 * OnChooseAvatar and OnChooseFlag; UpdateProfile sends the form, then clears the cache entry and
 * reloads. The PanelLoading overlay is shown around each server request.
 */
using UnityEngine;
using SimpleJSON;

public class PanelProfile : MonoBehaviour 
{
	public UILabel LbUsername;
	public UILabel LbGold;
	public UILabel LbScoreChess;
	public UILabel LbScoreChineseChess;
	public UILabel LbScoreMysteriousChess;
    public UILabel LbScoreCaro;
    public UILabel LbNationalityDescription;
	public UILabel LbLoginId;
	public UIInput TfNickname;
	public UIInput TfStatus;
	public UIInput TfEmail;
	public UIPopupList PlNationality;
	public UIPopupList PlLanguage;
	public UIPopupList PlGender;
	public UISprite Avatar;
	public UISprite Flag;
	public UIToggle MaleToggle;
	public UIToggle FemaleToggle;
	public UIToggle BlockChat;
	public BoxCollider MaleBox;
	public BoxCollider FemaleBox;
	public GameObject UpdateBtn;
	public GameObject FollowBtn;
	public GameObject UnFollowBtn;
	public PanelContactsList ContactList;

	public AvatarChoosePanel AvatarPanel;
	public FlagsChoosePanel FlagPanel;
    public UIScrollView ProfileScrollView;
    public GameObject ProfileGroup;
    public UILabel EmailLabel;
    public GameObject EmailSeperator;
    public UIGrid ControllableGrid;

    /// <summary>
    /// Username of the profile on screen; follow, unfollow, update and the avatar or flag choosers
    /// all act on it.
    /// </summary>
    private string currentUsername;
	/// <summary>
	/// Lowercase flag code, or "empty"; it is used as the sprite name and sent as the nationality
	/// on update.
	/// </summary>
	private string currentNationality = "empty";
	private int currentAvatarIndex;
	bool showMyProfile;
	/// <summary>
	/// Set by any edit and cleared when a profile loads, so UpdateProfile can skip an unchanged
	/// form.
	/// </summary>
	bool hasChange;

	public static PanelProfile Instance{ get; private set;}

	public void Init()
	{
		Instance = this;
		FlagPanel.Init ();
    }

	public void ShowPlayerProfile(string username)
	{
		if (string.IsNullOrEmpty (username))
			return;
		// The mode must be set before ReLoadProfile, because setProfile reads it to decide whether
		// the fields are editable.
		showMyProfile = false;
		gameObject.SetActive (true);
		ReLoadProfile (username);
        RefreshProfileScrollView();
		UpdateBtn.SetActive (false);
        UnFollowBtn.SetActive(false);
        FollowBtn.SetActive(false);
        TfEmail.gameObject.SetActive(false);
        EmailSeperator.SetActive(false);
        LbLoginId.gameObject.SetActive(false);
        EmailLabel.gameObject.SetActive(false);
        ControllableGrid.Reposition();
        // Follow controls appear only for other users; whether Follow or Unfollow shows depends on
        // the contacts list.
        if (!username.Equals (NetworkService.GetInstance ().Username)) 
		{
			if(ContactList.IsFriend(username))
			{
				UnFollowBtn.SetActive (true);
			}else
			{
				FollowBtn.SetActive (true);
			}
        }
    }

    public void Show()
    {
        // Without a logged-in username the panel does not open.
        if (string.IsNullOrEmpty(NetworkService.GetInstance().Username))
        {
            return;
        }

        showMyProfile = true;
        gameObject.SetActive(true);
        RefreshProfileScrollView();
        ReLoadProfile(NetworkService.GetInstance().Username);

        UpdateBtn.SetActive(true);
        FollowBtn.SetActive(false);
        UnFollowBtn.SetActive(false);
        TfEmail.gameObject.SetActive(true);
        EmailSeperator.SetActive(true);
        EmailLabel.gameObject.SetActive(true);
        LbLoginId.gameObject.SetActive(true);
        // An empty login id still shows the localized prefix, just with nothing after it.
        LbLoginId.text = Localization.Get("secret_id_2_dots") + (string.IsNullOrEmpty(Constants.LOGIN_ID) ? string.Empty : Constants.LOGIN_ID);
        ControllableGrid.Reposition();
    }

	void onLanguageChange()
	{
		var value = PlLanguage.data;
		if (value != null) 
		{
			// The popup's data is an int that is cast to the Language enum, and its name becomes
			// the localization language; with no data it falls back to English and saves 0.
			Localization.language = ((Language)(int)value).ToString();
		} else 
		{
			Localization.language = Language.English.ToString();
		}
		PlayerPrefs.SetInt("PreferLang",value == null ? 0 : (int)value);
	}

	public void Hide()
	{
		gameObject.SetActive (false);
		// Subpanels are force-hidden too, so none stays open over the next screen.
		AvatarPanel.ForceHide ();
		FlagPanel.ForceHide ();
		GroupController.GetInstance ().PanelChat.EnableScrollView ();
	}

	public void FollowClick()
	{
		if(string.IsNullOrEmpty(currentUsername))
			return;
		PanelLoading.GetInstance ().Show ();
		NetworkService.GetInstance ().Follow (currentUsername, (err, code) => 
			{
				PanelLoading.GetInstance ().Hide ();
				if (!err) 
				{
					// After a successful follow or unfollow both buttons stay hidden until the
					// profile is shown again; on error only the overlay is closed.
					FollowBtn.SetActive (false);
					UnFollowBtn.SetActive (false);
					ContactList.ReloadContactsList ();
					DialogManager.Instance.Dialog1Btn.Show ("information", Localization.Get ("follow_successfully"), "Ok", null);
				}
			});
	}

	public void UnfollowClick()
	{
		if(string.IsNullOrEmpty(currentUsername))
			return;
		PanelLoading.GetInstance ().Show ();
		NetworkService.GetInstance ().Unfollow (currentUsername, (err, code) => 
			{
				PanelLoading.GetInstance ().Hide ();
				if (!err) 
				{
					FollowBtn.SetActive (false);
					UnFollowBtn.SetActive (false);
					ContactList.ReloadContactsList ();
					DialogManager.Instance.Dialog1Btn.Show ("information", Localization.Get ("unfollow_successfully"), "Ok", null);
				}
			});
	}

	public void ReLoadProfile(string username)
	{
		currentUsername = username;
		PanelLoading.GetInstance ().Show ();
		// A null result leaves the previous fields on screen; only the overlay is hidden.
		ProfileCaches.GetUserProfile (username,user=> 
			{
				PanelLoading.GetInstance ().Hide ();
				if (user != null) {
					setProfile (user);
				}
			},true);

	}

	private void SetProfile(string avatarId,string username,string nickname,
		string email,long gold,string nationality,Language language,Gender gender,
		string status,bool blockChat)
	{
		// An unparsable avatar id falls back to index 0, which is also what gets sent on a later
		// update.
		if (!int.TryParse(avatarId, out currentAvatarIndex)) 
		{
			currentAvatarIndex = 0;
		}
		Avatar.spriteName = AvatarItem.GetAvatarNameFromIndex (currentAvatarIndex);
		// A gender other than Male or Female leaves both toggles off.
		MaleToggle.value = gender == Gender.Male;
		FemaleToggle.value = gender == Gender.Female;
		BlockChat.value = blockChat;
		LbUsername.text = username;
		TfNickname.value = nickname;
		TfEmail.value = email;
		LbGold.text = gold+" Gold";
		currentNationality = string.IsNullOrEmpty (nationality) ? "empty" : nationality.ToLower ();
		Flag.spriteName = currentNationality;
		// The language popup is set to the localized name of the enum value.
		PlLanguage.value = Localization.Get (language.ToString ());
		PlGender.value = gender.ToString ();
		TfStatus.value = status;

		FlagItem item = FlagPanel.GetItem (currentNationality);
		LbNationalityDescription.text = item != null ? item.FlagDescription : Localization.Get ("no_info");
		// Reset after filling the fields, so the values just loaded do not count as edits.
		hasChange = false;
		// A user who blocks chat never shows the Follow button here.
		if (blockChat) 
		{
			FollowBtn.SetActive (false);
		}
	}

	void setProfile(BaasUserData baasUser)
	{
		SetProfile (baasUser.AvatarId,
			baasUser.Username,
			baasUser.Nickname,
			baasUser.Email,
			baasUser.Gold,
			baasUser.Nationality,
			baasUser.Language,
			baasUser.Gender,
			baasUser.Status,
			baasUser.BlockChat);

        // Each score label reads as score, then win/draw/lose counts, then win percentage.
        LbScoreCaro.text = string.Format("{0} {1}/{2}/{3} {4}%", baasUser.ScoreCaro, baasUser.CaroWin, baasUser.CaroDraw, baasUser.CaroLose, baasUser.CaroWinRatio);
        LbScoreChess.text = string.Format("{0} {1}/{2}/{3} {4}%",baasUser.ScoreChess, baasUser.ChessWin, baasUser.ChessDraw, baasUser.ChessLose, baasUser.ChessWinRatio);
		LbScoreChineseChess.text = string.Format("{0} {1}/{2}/{3} {4}%",baasUser.ScoreChineseChess, baasUser.ChineseChessWin, baasUser.ChineseChessDraw, baasUser.ChineseChessLose, baasUser.ChineseChessWinRatio);
		LbScoreMysteriousChess.text = string.Format("{0} {1}/{2}/{3} {4}%",baasUser.ScoreMysteryChess, baasUser.MysteryChessWin, baasUser.MysteryChessDraw, baasUser.MysteryChessLose, baasUser.MysteryChessWinRatio);

		bool enable;
		// Inputs, popups, gender colliders and the block-chat toggle are editable only on one's
		// own profile.
		if (showMyProfile) 
		{
			TfNickname.enabled = TfEmail.enabled = TfStatus.enabled = enable =  true;
			PlNationality.enabled = PlGender.enabled = PlLanguage.enabled = enable = true;
			MaleBox.enabled = FemaleBox.enabled = enable = true;
			BlockChat.enabled = true;
		} else 
		{
			TfNickname.enabled = TfEmail.enabled = TfStatus.enabled = enable = false;
			PlNationality.enabled = PlGender.enabled = PlLanguage.enabled = enable = false;
			MaleBox.enabled = FemaleBox.enabled = enable =  false;
			BlockChat.enabled = false;
		}
	}

	public void OnInfoChange()
	{
		hasChange = true;
	}

	public void UpdateProfile()
	{
		// An unchanged form reports success without contacting the server.
		if (!hasChange) 
		{
			DialogManager.Instance.Dialog1Btn.Show ("information", Localization.Get ("update_profile_success"), "Ok", null);
			return;
		}
		string nickname = TfNickname.value.Trim ();
		// The length is checked after trimming. Example: "abc " becomes "abc", length 3, and is
		// rejected.
		if (nickname.Length < 4) 
		{
			DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("nickname_short_error"), "Ok", null);
			return;
		}
		// Cleared before the request and set again if it fails, so Update sends it again.
		hasChange = false;
		var value = PlLanguage.data;
		PanelLoading.GetInstance ().Show ();
        NetworkService.GetInstance().UpdateProfile(nickname, TfEmail.value.Trim(), currentAvatarIndex.ToString(),
			currentNationality,
			(Gender)(FemaleToggle.value ? 1 : 0),
			(Language)(value != null ? (int)value : 0), 
			TfStatus.value.Trim(),
			BlockChat.value,
			(err,code)=> 
			{
				PanelLoading.GetInstance ().Hide ();
				if (err) 
				{
					hasChange = true;
					// Code 402 gets its own message; any other error shows the generic one with
					// the code filled in.
					if (code == 402) 
					{
						DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("update_profile_error_402"), "Ok", null);
					}else 
					{
						DialogManager.Instance.Dialog1Btn.Show ("error", string.Format(Localization.Get ("update_profile_error"),code), "Ok", null);
					}
				} else 
				{
					// The cache entry is dropped so the reload fetches the saved profile from the
					// server, and the new language is applied only after success.
					ProfileCaches.RemoveEntry (currentUsername);
					ReLoadProfile (currentUsername);
					DialogManager.Instance.Dialog1Btn.Show ("information", Localization.Get ("update_profile_success"), "Ok", null);
					onLanguageChange ();
				}
			});
	}

	public void OnChooseAvatar(string spriteName, int index)
	{
		Avatar.spriteName = spriteName;
		// Only local state changes here; the server sees the new avatar on the next UpdateProfile.
		currentAvatarIndex = index;
		hasChange = true;
	}

	public void OnChooseFlag(string flagCode, string flagDes)
	{
		Flag.spriteName = flagCode;
		currentNationality = flagCode;
		LbNationalityDescription.text = flagDes;
		hasChange = true;
	}

    public void RefreshProfileScrollView()
    {
        // Shows the profile group again, which the avatar and flag choosers hide, and scrolls back
        // to the top.
        ProfileGroup.SetActive(true);
        ProfileScrollView.ResetPosition();
    }

    public void ShowAvatarPanel()
    {
        // The chooser opens only on one's own profile and is preselected with the current value.
        if (!string.IsNullOrEmpty(currentUsername) &&
            currentUsername.Equals(NetworkService.GetInstance().Username))
        {
            ProfileGroup.SetActive(false);
            AvatarPanel.Show();
            AvatarPanel.SetSelected(currentAvatarIndex);
        }
    }

    public void ShowFlagPanel()
    {
        if (!string.IsNullOrEmpty(currentUsername) && 
            currentUsername.Equals(NetworkService.GetInstance().Username))
        {
            ProfileGroup.SetActive(false);
            FlagPanel.Show();
            FlagPanel.SetSelected(currentNationality);
        }
    }

    public void HelpClick()
    {
        DialogManager.Instance.Dialog1Btn.Show("help", Localization.Get("help_profile"), "Ok", null);
    }
}
