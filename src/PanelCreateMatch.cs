/*
 * Drives the form for creating an online match in a chat group: the game picker, the sliders for
 * bet and times, per-game rule toggles, and a creation request sent over NetworkService. Show sets
 * the target group and game, then a coroutine resets the controls a frame later. CreateMatch reads
 * the player's gold from ProfileCaches, derives the bet from the slider, and creates the room. For
 * group names without a space, a successful creation saves the settings, so TryResumeCreatedMatch
 * can create the same match again.
 */
using System.Collections;
using UnityEngine;

public class PanelCreateMatch : MonoBehaviour
{
	public UIPopupList GamesList;
	public UISlider BetSlider;
	public UISlider TimeSlider;
	public UISlider TotalTimeSlider;
	public UIInput MessageInput;
	public UIToggle MoveFirstCb;
	public UIToggle NoBlockCb;
	public UIToggle Extact5Cb;
	public UIToggle HidePieceCb;
    public UILabel StatusLb;
	public UILabel BetLb;
	public UILabel TimeLb;
	public UILabel TotalTimeLb;
	public UIGrid Grid;
	public UIScrollView ScrollView;
	public GameObject[] CaroSpecifics;
	public GameObject[] MChessSpecifics;

	private int timePerRound;
	private int totalTime;
	private string groupName;
	private GameId gameId;
	/// <summary>
	/// Replaced by the server's minimum bet each time Show runs.
	/// </summary>
	private long MIN_BET = 10;
	public bool joinGameByCreated;
	public bool hasLastCreatedMatch;
	private string _groupName;
	private GameId _gameId;
	private long _bet;
	private long _timePerRound;
	private long _totalTime;
	private bool _moveFirst;
	private bool _caroStrict5;
	private bool _caroNoBlock;
	private bool _hidePiece;

	public void Show(string groupName, GameId gameId)
	{
		this.groupName = groupName;
		this.gameId = gameId;
		StatusLb.text = string.Empty;
		gameObject.SetActive(true);
		GamesList.GetComponent<GamesPopUpList>().Init();
		// Only chess leaves the game picker open; any other game locks the picker to that game.
		if(gameId == GameId.CHESS)
		{
			GamesList.enabled = true;
			GamesList.value = Constants.GetGameIdString(GameId.CHESS);
		}
		else
		{
			GamesList.enabled = false;
		    GamesList.value = Constants.GetGameIdString(gameId);
		}
		MIN_BET = ServerConfig.CurrentConfig.MinBet;
		Root.RootStartCoroutine(postShow());
	}

	/// <summary>
	/// Waits a frame after activation before setting defaults and laying out, and waits three more
	/// frames before resetting the scroll position.
	/// </summary>
	IEnumerator postShow()
	{
		yield return 0;
		TimeSlider.value = 0.2f;
		TotalTimeSlider.value = 0.2f;
		BetSlider.value = 0.2f;
		MoveFirstCb.value = true;
		OnGameChange();
		yield return 0;
		yield return 0;
		yield return 0;
		ScrollView.ResetPosition();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
		// Gives scrolling back to the chat panel.
		GroupController.GetInstance().PanelChat.EnableScrollView();
	}

	public void OnBetChange()
	{
		ProfileCaches.GetMyProfile(me =>
		{
			if(me != null)
			{
				if(me.Gold >= MIN_BET)
				{
					// Maps the slider linearly from MIN_BET to the player's gold, e.g. MIN_BET 10,
					// gold 1010, slider 0.2 gives 210.
					var bet = (long) (MIN_BET + BetSlider.value * (me.Gold - MIN_BET));
					BetLb.text = string.Format(Localization.Get("bet_2_dots_data"), bet);
				}
				else
				{
					DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("create_game_error_not_enough_money"), "Ok", () =>
					    {
						    Hide();
					    });
				}
			}
		});
	}

	public void OnTimeChange()
	{
		// 10 to 300 seconds, e.g. slider 0.2 gives 68.
		timePerRound = Mathf.RoundToInt(10 + TimeSlider.value * (300 - 10));
		TimeLb.text = string.Format(Localization.Get("time_per_round_2_dots_data"), NumberUtil.FormatTimeMsToMinute(timePerRound * 1000));
		// The total time depends on the per-round time, so it is recomputed too.
		OnTotalTimeChange();
	}

	public void OnTotalTimeChange()
	{
		// Ten rounds plus up to an hour, e.g. 68 s per round and slider 0.2 give 680 + 720 = 1400
		// seconds.
		totalTime = Mathf.RoundToInt(10 * timePerRound + TotalTimeSlider.value * (3600));
		TotalTimeLb.text = string.Format(Localization.Get("total_time_2_dots_data"), NumberUtil.FormatTimeMsToMinute(totalTime * 1000));
	}

	public void OnGameChange()
	{
		// With no game data on the picker, Caro is assumed.
		var gameId = (GameId) (GamesList.data ?? GameId.CARO);
		foreach(var t in CaroSpecifics)
		{
			t.SetActive(false);
		}
		foreach(var t in MChessSpecifics)
		{
			t.SetActive(false);
		}
		if(gameId == GameId.CARO)
		{
			foreach(var t in CaroSpecifics)
		    {
			    t.SetActive(true);
		    }
		}
		else if(gameId == GameId.MYSTERIOUS_CHESS)
		{
			foreach(var t in MChessSpecifics)
		    {
			    t.SetActive(true);
		    }
		}
		// Lays out the grid a frame later, after the toggled rows take effect.
		Root.RootStartCoroutine(postGameChange());
	}

	IEnumerator postGameChange()
	{
		yield return 0;
		Grid.Reposition();
	}

	public void CreateMatch()
	{
		PanelLoading.GetInstance().Show();
		ProfileCaches.GetMyProfile(me =>
		{
			// Gold is checked again here, as it may have changed since the slider was set.
			if(me != null && me.Gold >= MIN_BET)
			{
				var gameId = (GameId) (GamesList.data ?? GameId.CARO);
				var bet = (long) (MIN_BET + BetSlider.value * (me.Gold - MIN_BET));
		        var moveFirst = MoveFirstCb.value;
		        var caroStrict5 = Extact5Cb.value;
				var caroNoBlock = NoBlockCb.value;
				var hidePiece = HidePieceCb.value;
				NetworkService.GetInstance().CreateRoom(groupName, gameId, bet, timePerRound, totalTime,
					moveFirst, caroStrict5, caroNoBlock, hidePiece, (err, code, roomId) =>
				{
					PanelLoading.GetInstance().Hide();
					if(err)
					{
						// Error code 301 gets its own message; every other error code gets a
						// generic one.
						if(code == 301)
						{
							DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("create_game_error_301"), "Ok", null);
						}
						else
						{
							DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("create_game_error"), "Ok", null);
						}
						return;
					}
					// Settings are saved only for group names without a space; a name with a space
					// is the two-user room name built by PanelContactsList.
					if(!groupName.Contains(" "))
					{
						hasLastCreatedMatch = true;
						_groupName = groupName;
						_gameId = gameId;
						_bet = bet;
						_timePerRound = timePerRound;
						_totalTime = totalTime;
						_moveFirst = moveFirst;
						_caroStrict5 = caroStrict5;
						_caroNoBlock = caroNoBlock;
						_hidePiece = hidePiece;
					}
					if(!string.IsNullOrEmpty(MessageInput.value))
					{
						// The optional message goes to the chat only after the room exists.
						GroupController.GetInstance().PanelChat.SendText(MessageInput.value);
					}
					MessageInput.value = string.Empty;
					Hide();
				});
				return;
			}
			PanelLoading.GetInstance().Hide();
			// With too little gold, offers to open the shop; either answer closes the form.
			DialogManager.Instance.Dialog2Btns.Show("information", Localization.Get("create_game_error_not_enough_money"), Localization.Get("yes"), Localization.Get("no"), () =>
			{
				GroupController.GetInstance().OpenShopOrMission();
				GroupController.GetInstance().PanelChat.Hide();
				Hide();
			},
			() =>
			{
				Hide();
			});
		});
	}

	public void HelpClick()
	{
		DialogManager.Instance.Dialog1Btn.Show("help", Localization.Get("help_create_match"), "Ok", null);
	}

	/// <summary>
	/// Sends a new creation request with the saved game, bet, rule flags and group. Failure, or
	/// gold below the saved bet, clears the saved state.
	/// </summary>
	public void TryResumeCreatedMatch()
	{
		if(hasLastCreatedMatch)
		{
			PanelLoading.GetInstance().Show();
			ProfileCaches.GetMyProfile(me =>
			{
				if(me != null && me.Gold >= this._bet)
				{
					var gameId = this._gameId;
					var bet = this._bet;
					var moveFirst = this._moveFirst;
					var caroStrict5 = this._caroStrict5;
					var caroNoBlock = this._caroNoBlock;
					var hidePiece = _hidePiece;
					NetworkService.GetInstance().CreateRoom(_groupName, gameId, bet, timePerRound, totalTime,
						moveFirst, caroStrict5, caroNoBlock, hidePiece, (err, code, roomId) =>
					{
						PanelLoading.GetInstance().Hide();
						if(err)
						{
							hasLastCreatedMatch = false;
						}
					});
					return;
				}
				PanelLoading.GetInstance().Hide();
				hasLastCreatedMatch = false;
			});
		}
	}
}
