/*
 * Fills the popup list on the same object with game choices, each labeled by
 * Constants.GetGameIdString and carrying its GameId as data. Both methods clear the list first, so
 * calling either one again replaces the entries instead of appending to them.
 */
using Cup.Fenraro.Message.Protocol.Game;
using UnityEngine;

public class GamesPopUpList : MonoBehaviour
{
    public void Init() {
		UIPopupList popUpList = this.GetComponent<UIPopupList>();
		// Without a UIPopupList on this object, nothing happens.
		if(popUpList != null) {
			popUpList.Clear();
			// Localization is turned off so that the labels are shown exactly as returned.
			popUpList.isLocalized = false;
			popUpList.AddItem(Constants.GetGameIdString(GameId.CHESS), GameId.CHESS);
			popUpList.AddItem(Constants.GetGameIdString(GameId.CHINESE_CHESS), GameId.CHINESE_CHESS);
            popUpList.AddItem(Constants.GetGameIdString(GameId.MYSTERIOUS_CHESS), GameId.MYSTERIOUS_CHESS);
            popUpList.AddItem(Constants.GetGameIdString(GameId.CARO), GameId.CARO);
        }
    }

    /// <summary>
    /// The offline set replaces the mysterious chess entry with sudoku, while chess, Chinese chess
    /// and caro appear in both sets.
    /// </summary>
    public void InitOfflineGame() {
        UIPopupList popUpList = this.GetComponent<UIPopupList>();
        if(popUpList != null) {
            popUpList.Clear();
            popUpList.isLocalized = false;
            popUpList.AddItem(Constants.GetGameIdString(GameId.CHESS), GameId.CHESS);
            popUpList.AddItem(Constants.GetGameIdString(GameId.CHINESE_CHESS), GameId.CHINESE_CHESS);
            
            popUpList.AddItem(Constants.GetGameIdString(GameId.CARO), GameId.CARO);
            popUpList.AddItem(Constants.GetGameIdString(GameId.SUDOKU), GameId.SUDOKU);
        }
    }
}
