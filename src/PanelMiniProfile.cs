/*
 * Compact header showing the logged-in user's avatar, gold, flag, a daily-mission badge and an
 * online-count/ping label. It reloads the profile whenever enabled and follows
 * ProfileCaches.OnProfileChange for the current user only. StartLoadCCU runs a polling loop
 * through Root that requests the online count and times the round trip; StopLoadCCU ends it.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using UnityEngine.Analytics;

public class PanelMiniProfile : MonoBehaviour 
{
	public UILabel LbNickname;
	public UILabel LbGold;
	public UILabel LbNationality;
    public UILabel LbCCU;
	public UISprite Avatar;
	public UISprite Flag;
    public UISprite DailyMissionNotify;
   

    /// <summary>
    /// Handle to the polling coroutine started through Root; null when none is running.
    /// </summary>
    Coroutine reloadCCU;

	void Start()
	{
		ProfileCaches.OnProfileChange += onProfileChange;
	}

	public void Show()
	{
		gameObject.SetActive (true);
	}

	public void Hide()
	{
		gameObject.SetActive (false);
	}

    void onProfileChange(BaasUserData profile)
    {
        // Profile change events for other users are ignored.
        if(profile.Username.Equals(NetworkService.GetInstance().Username))
        {
            setProfile(profile);
        }
    }

	void OnEnable()
	{
		ReLoadProfile ();
	}

	void OnDestroy()
	{
		// The polling coroutine was started through Root rather than on this component, so it is
		// stopped explicitly here.
		ProfileCaches.OnProfileChange -= onProfileChange;
		StopLoadCCU();
	}

    public void StartLoadCCU()
    {
        // In release builds with the LimitFeature flag the label is hidden and no polling starts;
        // otherwise any running loop is stopped first so only one runs.
        if (!Logger.DEBUG && ServerConfig.CurrentConfig != null && ServerConfig.CurrentConfig.LimitFeature)
        {
            LbCCU.gameObject.SetActive(false);
        }
        else
        {
            LbCCU.gameObject.SetActive(true);
            StopLoadCCU();
            reloadCCU = Root.RootStartCoroutine(ReloadCCU());
        }
    }

    public void StopLoadCCU()
    {
        if (reloadCCU != null)
        {
            Root.RootStopCoroutine(reloadCCU);
            reloadCCU = null;
        }
    }
    IEnumerator ReloadCCU()
    {
        long time;
        while(true)
        {
            NetworkService ns = NetworkService.GetInstance();
            // Polls every 10 seconds while connected and logged in; otherwise it checks again on
            // the next frame.
            if (ns.IsConnected() && ns.IsLogin)
            {
                time = TimeUtil.GetTimeStamp();
                ns.GetCCU(ccu =>
                {
                    // Ping is the time between sending GetCCU and its reply, stored globally in
                    // Constants.NETWORK_SPEED_MS as well as shown.
                    Constants.NETWORK_SPEED_MS = TimeUtil.GetTimeStamp() - time;
                    LbCCU.text = string.Format("Online: {0}    Ping: {1} ms", ccu, Constants.NETWORK_SPEED_MS);
                });
                yield return new WaitForSeconds(10);
            }
            else
                yield return 0;
        }
    }


	public void ReLoadProfile()
	{
		ProfileCaches.GetMyProfile (user=> 
			{
				setProfile (user);
			});
	}

	public void SetProfile(string avatarId,string nickname,long gold,string nationality)
	{
        int index = 0;
        // TryParse leaves index at 0 when avatarId is not a number, so the first avatar is shown.
        int.TryParse(avatarId, out index);
        string spriteName = AvatarItem.GetAvatarNameFromIndex(index);
        Avatar.spriteName = spriteName;
        Avatar.GetComponent<UIButton>().normalSprite = spriteName;
		LbNickname.text = nickname;
		LbGold.text = gold+" Gold";
		// An empty nationality uses the "empty" flag sprite; otherwise the code is lowercased to
		// match sprite names.
		Flag.spriteName = string.IsNullOrEmpty (nationality) ? "empty" : nationality.ToLower ();
	}

	void setProfile(BaasUserData baasUser)
	{
		if (baasUser != null) 
		{
			// Missing fields get defaults: avatar "0", empty nickname and "us" for nationality, so
			// the flag here is never "empty".
			SetProfile (string.IsNullOrEmpty (baasUser.AvatarId) ? "0" : baasUser.AvatarId ,
				string.IsNullOrEmpty (baasUser.Nickname) ? string.Empty : baasUser.Nickname ,
				baasUser.Gold, 
				string.IsNullOrEmpty (baasUser.Nationality) ? "us" : baasUser.Nationality);
			// Any gender other than Male is reported to Analytics as Female.
			Analytics.SetUserGender(baasUser.Gender == Gender.Male ? UnityEngine.Analytics.Gender.Male : UnityEngine.Analytics.Gender.Female);
		}
	}

    public void RecheckDailyMission()
    {
        // The badge is hidden first and turned on again only if the reply has time remaining and
        // an unclaimed mission.
        DailyMissionNotify.gameObject.SetActive(false);
        NetworkService.GetInstance().GetDailyMission((err, code, data) => 
        {
            if(!err)
            {
                var missions = data["missions"].AsArray;
                int remainTime = data["remainTime"].AsInt;
                if (remainTime <= 0)
                {//mission expired
                    DailyMissionNotify.gameObject.SetActive(false);
                }
                else
                {
                    SetDailyMissionNotify(missions);
                }
            }
            else
                DailyMissionNotify.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Shows the badge on the first mission whose value is 0; it never hides it, so callers hide it
    /// first.
    /// </summary>
    public void SetDailyMissionNotify(JSONArray missions)
    {
        for (int i = 0, size = missions.Count; i < size; i++)
        {
            if(missions[i].AsInt == 0)
            {//has alert to receive item
                DailyMissionNotify.gameObject.SetActive(true);
                return;
            }
        }
    }

}
