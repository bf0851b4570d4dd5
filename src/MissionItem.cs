/*
 * Displays one daily mission row. SetData takes the remaining count, colours the progress text,
 * labels and enables the claim button, and sets prize and title from ServerConfig.CurrentConfig. A
 * click claims the reward when the count is 0. Otherwise ad and gold missions go to the shop
 * through the parent panel, while visit missions open their target and have the parent reload
 * missions five seconds later.
 */
using System.Collections;
using UnityEngine;

public class MissionItem : MonoBehaviour
{
	public DailyMissionPanel Parent;
	public DailyMission MissionId;
	public UILabel TitleLb;
	public UILabel ProgressLb;
	public UILabel PrizeLb;
	public UIButton ClaimBtn;

	private UILabel buttonLb;

	/// <summary>
	/// Remaining count from SetData. It stays -1 until SetData runs, which makes a click do nothing
	/// for missions other than the ad, gold and visit ones.
	/// </summary>
	private int progressCountDown = -1;
	/// <summary>
	/// Text colours: dark grey while in progress, green once done.
	/// </summary>
	private static Color progress = new Color(0.192156863f, 0.192156863f, 0.192156863f);
	private static Color done = new Color(0f, 0.529411765f, 0f);
	
	void Start()
	{
		// The label is looked up here and in SetData, since SetData may run before Start.
		if (buttonLb == null)
		{
			buttonLb = ClaimBtn.GetComponentInChildren<UILabel>();
		}
		
		// Registers the claim handler on the button's click list each time Start runs.
		EventDelegate.Add(ClaimBtn.onClick, ClaimRewardClick);
	}

	private void resetTitle()
	{
		// 99 is shown when there is no config or no count for this mission.
		var requestNumber = 99;
		if (ServerConfig.CurrentConfig != null && ServerConfig.CurrentConfig.DefaultMissionCount.ContainsKey(MissionId))
		{
			requestNumber = ServerConfig.CurrentConfig.DefaultMissionCount[MissionId];
		}

		switch (MissionId)
		{
			case DailyMission.ViewAds:
				TitleLb.text = string.Format(Localization.Get("daily_mission_view_ads"), requestNumber);
				break;
			case DailyMission.PurchaseGold:
				TitleLb.text = string.Format(Localization.Get("daily_mission_purchase_gold"), requestNumber);
				break;
			case DailyMission.PlayChess:
				TitleLb.text = string.Format(Localization.Get("daily_mission_play_chess"), requestNumber);
				break;
			case DailyMission.PlayChineseChess:
				TitleLb.text = string.Format(Localization.Get("daily_mission_play_chinese_chess"), requestNumber);
				break;
			case DailyMission.PlayMysteriousChess:
				TitleLb.text = string.Format(Localization.Get("daily_mission_play_mysterious_chess"), requestNumber);
				break;
			case DailyMission.PlayCaro:
				TitleLb.text = string.Format(Localization.Get("daily_mission_play_caro"), requestNumber);
				break;
			case DailyMission.WinChess:
				TitleLb.text = string.Format(Localization.Get("daily_mission_win_chess"), requestNumber);
				break;
			case DailyMission.WinChineseChess:
				TitleLb.text = string.Format(Localization.Get("daily_mission_win_chinese_chess"), requestNumber);
				break;
			case DailyMission.WinMysteriousChess:
				TitleLb.text = string.Format(Localization.Get("daily_mission_win_mysterious_chess"), requestNumber);
				break;
			case DailyMission.WinCaro:
				TitleLb.text = string.Format(Localization.Get("daily_mission_win_caro"), requestNumber);
				break;
			case DailyMission.VisitFanpage:
				TitleLb.text = string.Format(Localization.Get("daily_mission_visit_fanpage"), requestNumber);
				break;
			case DailyMission.VisitHomePage:
				TitleLb.text = string.Format(Localization.Get("daily_mission_visit_home_page"), requestNumber);
				break;
			case DailyMission.VisitStore:
				TitleLb.text = string.Format(Localization.Get("daily_mission_visit_store"), requestNumber);
				break;
		}
	}

	public void SetData(int progressCountDown)
	{
		if (buttonLb == null)
		{
			buttonLb = ClaimBtn.GetComponentInChildren<UILabel>();
		}
			
		this.progressCountDown = progressCountDown;
		// Enabled only at 0 here. The ad, gold and visit missions re-enable it below while still
		// in progress, so the player can go and do them.
		ClaimBtn.isEnabled = progressCountDown == 0;

		// A negative count falls into the done branch with the button left disabled.
		if (progressCountDown > 0)
		{
			ProgressLb.color = progress;
			ProgressLb.text = string.Format(Localization.Get("daily_mission_progress_data"), progressCountDown);
			if (MissionId == DailyMission.ViewAds || MissionId == DailyMission.PurchaseGold || MissionId == DailyMission.VisitStore || MissionId == DailyMission.VisitFanpage || MissionId == DailyMission.VisitHomePage)
			{
				ClaimBtn.isEnabled = true;
				if (buttonLb != null)
				{
					buttonLb.text = Localization.Get("go_to_shop_daily_mission");
				}
			}
		}
		else
		{
			ProgressLb.color = done;
			ProgressLb.text = Localization.Get("daily_mission_done");
			if (buttonLb != null)
			{
				buttonLb.text = Localization.Get("claim_reward");
			}
		}
		
		if (ServerConfig.CurrentConfig != null && ServerConfig.CurrentConfig.MissionReward.ContainsKey(MissionId))
		{
			PrizeLb.text = string.Format(Localization.Get("daily_mission_value_data"), ServerConfig.CurrentConfig.MissionReward[MissionId]);
		}
		else
		{
			PrizeLb.text = Localization.Get("no_info");
		}
		
		resetTitle();
	}

	public void ClaimRewardClick()
	{
		if (progressCountDown == 0)
		{
			PanelLoading.GetInstance().Show();

			// The button is disabled right after the request is sent, before the reply arrives; on
			// failure the dialog's OK closes the parent panel.
			NetworkService.GetInstance().ClaimDailyMission(MissionId, (err, code) =>
			{
				PanelLoading.GetInstance().Hide();
				if (err)
				{
					DialogManager.Instance.Dialog1Btn.Show("error",
						Localization.Get("claim_daily_mission_fail"), "OK",
						() => { Parent.Hide(); });
				}
			});

			ClaimBtn.isEnabled = false;
		}
		else if (MissionId == DailyMission.ViewAds || MissionId == DailyMission.PurchaseGold)
		{
			Parent.ToShopProcedure();
		}
		else if (MissionId == DailyMission.VisitStore || MissionId == DailyMission.VisitFanpage || MissionId == DailyMission.VisitHomePage)
		{
			// Started through Root.RootStartCoroutine; 5 seconds later refreshMissionCount asks
			// the parent to reload missions.
			Root.RootStartCoroutine(refreshMissionCount());
			if (MissionId == DailyMission.VisitFanpage)
			{
				GroupController.GetInstance().OpenFanPageMission();
			}
			else if (MissionId == DailyMission.VisitHomePage)
			{
				GroupController.GetInstance().OpenHomePageMission();
			}
			else if (MissionId == DailyMission.VisitStore)
			{
				GroupController.GetInstance().OpenStoreMission();
			}
		}
	}

	private IEnumerator refreshMissionCount()
	{
		yield return new WaitForSeconds(5f);
		Parent.getDailyMission();
	}
}
