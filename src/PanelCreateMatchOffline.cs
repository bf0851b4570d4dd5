/*
 * Sets up a local match: it first tries to resume a saved offline game, and shows the form only
 * when none resumes. It fills the difficulty and mode pickers with localized labels and enum data.
 * Sudoku hides the options for two-player games and opens the Sudoku board; other games start on
 * OfflineBoard.
 */
using System.Collections;
using UnityEngine;

public class PanelCreateMatchOffline : MonoBehaviour
{
	public UIPopupList GamesList;
	public UIPopupList DifficultList;
	public UIPopupList ModeList;
	public GeneralBoard OfflineBoard;
	public GameObject[] SinglePlayGames;

	private GameId gameId;

	public void Show()
	{
		// A resumed offline game replaces the form.
		if(OfflineBoard.ResumeOffline())
		{
			return;
		}
		gameObject.SetActive(true);
		GamesList.GetComponent<GamesPopUpList>().InitOfflineGame();
		GamesList.enabled = true;
		GamesList.value = Constants.GetGameIdString(GameId.CHESS);
		DifficultList.Clear();
		DifficultList.isLocalized = false;
		DifficultList.AddItem(Localization.Get("easy"), OfflineDifficult.Easy);
		DifficultList.AddItem(Localization.Get("medium"), OfflineDifficult.Medium);
		DifficultList.AddItem(Localization.Get("hard"), OfflineDifficult.Hard);
		DifficultList.value = Localization.Get("easy");
		ModeList.Clear();
		ModeList.isLocalized = false;
		// The "com_first" label carries PlayerSecond, meaning the computer moves first.
		ModeList.AddItem(Localization.Get("player_first"), OfflineGameMode.PlayerFirst);
		ModeList.AddItem(Localization.Get("com_first"), OfflineGameMode.PlayerSecond);
		ModeList.AddItem(Localization.Get("p2p"), OfflineGameMode.P2P);
		ModeList.value = Localization.Get("player_first");
		Root.RootStartCoroutine(postShow());
	}

	IEnumerator postShow()
	{
		yield return 0;
		OnGameChange();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void OnGameChange()
	{
		var gameId = (GameId) (GamesList.data ?? GameId.CARO);
		// Sudoku has no mode, so the options in SinglePlayGames are hidden.
		if(gameId == GameId.SUDOKU)
		{
			foreach(var t in SinglePlayGames)
			{
				t.SetActive(false);
			}
		}
		else
		{
			foreach(var t in SinglePlayGames)
			{
				t.SetActive(true);
			}
		}
	}

	public void CreateMatch()
	{
		// Missing picker data falls back to Caro, Easy and PlayerSecond.
		var gameId = (GameId) (GamesList.data ?? GameId.CARO);
		var difficult = (OfflineDifficult) (DifficultList.data ?? OfflineDifficult.Easy);
		var mode = (OfflineGameMode) (ModeList.data ?? OfflineGameMode.PlayerSecond);
		if(gameId == GameId.SUDOKU)
		{
			GroupController.GetInstance().SudokuBoard.Show(difficult);
		}
		else
		{
			OfflineBoard.PlayOffline(gameId, mode, difficult);
		}
		Hide();
	}

	public void HelpClick()
	{
		DialogManager.Instance.Dialog1Btn.Show("help", Localization.Get("help_create_match_offline"), "Ok", null);
	}
}
