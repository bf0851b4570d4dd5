/*
 * Drives the tournament panel. It fetches the tournament's game, prize, sign-up count and
 * remaining time, lists the top players, and lets the player buy a ticket, search for an opponent
 * and cancel that search, all from one button. The button's action depends on the shared flags
 * finding and hasTicket, which the network callbacks set. Two coroutines run on Root, so they keep
 * going while this object is inactive: one counts the remaining time down and refetches the data
 * every 30 seconds, the other counts the search time up until stopped. Hide stops both.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class PanelTournament : MonoBehaviour
{
    public UILabel RemainTimeLb;
    public UILabel GameNameLb;
    public UILabel PrizeLb;
    public UILabel SignUpLb;
    public UILabel JoinBuyLb;
    public UILabel FindCountLb;
    public LeaderboardItem[] TopPlayers;
    public UIButton JoinBuyBtn;

    /// <summary>
    /// Handles of coroutines started on Root; null means not running, which the start methods check
    /// so they never launch a second copy.
    /// </summary>
    private Coroutine remainTimeCount;
    private Coroutine findTimeCount;
    /// <summary>
    /// Remaining tournament time in ms. Each fetch sets it and the countdown coroutine decrements
    /// it, so a refetch corrects a countdown that is already running.
    /// </summary>
    private int remainTimeMs;
    /// <summary>
    /// Set from the server's in-tour check; selects between searching and buying a ticket.
    /// </summary>
    private bool hasTicket;
    /// <summary>
    /// True while an opponent search started here is in progress.
    /// </summary>
    private bool finding;
    private GameId TournamentGameId = GameId.NONE;

    public void Hide()
    {
        // While a search is running, Hide only cancels the search; the panel stays open and a
        // second Hide is needed to close it.
        if (finding)
        {
            JoinBuyCancel();
            return;
        }

        gameObject.SetActive(false);
        // These coroutines run on Root, so deactivating this object does not stop them.
        if (remainTimeCount != null)
        {
            Root.RootStopCoroutine(remainTimeCount);
            remainTimeCount = null;
        }
        if (findTimeCount != null)
        {
            Root.RootStopCoroutine(findTimeCount);
            findTimeCount = null;
        }
    }

    public void Show()
    {
        if (ServerConfig.CurrentConfig.HideTournament)
        {
            Toast.Instance.Show(Localization.Get("comming_soon"), 3);
            return;
        }

        // The join button stays hidden until the ticket check reports back and sets its label.
        FindCountLb.text = NumberUtil.FormatTimeMsToMinute(0);
        JoinBuyBtn.gameObject.SetActive(false);
        gameObject.SetActive(true);
        getTournament();
        checkPlayerTicketStatus(false);
    }

    public void ShowHelp()
    {
        DialogManager.Instance.Dialog1Btn.Show("help", Localization.Get("tournament_help"), "Ok", null);
    }

    public void OnJoinGame()
    {
        // Clears the search flag when a game starts while this panel is open, so a later Hide
        // closes the panel instead of cancelling a search.
        if (gameObject.activeSelf)
        {
            finding = false;
        }
    }

    /// <summary>
    /// The single button has three actions, chosen in this order: cancel a running search, start a
    /// search when a ticket is held, or buy a ticket.
    /// </summary>
    public void JoinBuyCancel()
    {
        if (finding)
        {
            PanelLoading.GetInstance().Show();
            NetworkService.GetInstance().CancelFindOpponent((err, code) =>
            {
                if (err)
                {
                    DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("tournament_cancel_find_error"), "Ok", null);
                }
                // The search state is reset even when the cancel request fails, after the error
                // dialog is shown.
                finding = false;
                JoinBuyLb.text = Localization.Get("tournament_join");
                if (findTimeCount != null)
                {
                    Root.RootStopCoroutine(findTimeCount);
                    findTimeCount = null;
                }
                PanelLoading.GetInstance().Hide();
            });
        }
        else if (hasTicket)
        {
            // A search needs a game id from getTournament that maps to a system room; otherwise
            // the no-tournament error is shown.
            if (TournamentGameId != GameId.NONE && Constants.GameIdToSystemRoom.ContainsKey(TournamentGameId))
            {
                PanelLoading.GetInstance().Show();
                NetworkService.GetInstance().FindOpponent(Constants.GameIdToSystemRoom[TournamentGameId], true, (err, code) =>
                {
                    if (err)
                    {
                        // Code 301 gets its own message; every other error shares a generic one.
                        if (code == 301)
                        {
                            DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("tournament_find_error_301"), "Ok", null);
                        }
                        else
                        {
                            DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("tournament_find_error"), "Ok", null);
                        }
                    }
                    else
                    {
                        finding = true;
                        JoinBuyLb.text = Localization.Get("tournament_cancel_join");
                        startFindCounting();
                    }
                    PanelLoading.GetInstance().Hide();
                });
            }
            else
            {
                DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("tournament_get_error_400"), "Ok", null);
            }
        }
        else
        {
            PanelLoading.GetInstance().Show();
            ProfileCaches.GetMyProfile(me =>
            {
                // Gold is checked locally against the ticket price before the player is asked to
                // confirm.
                if (me.Gold < ServerConfig.CurrentConfig.TournamentTicketPrice)
                {
                    PanelLoading.GetInstance().Hide();
                    DialogManager.Instance.Dialog1Btn.Show("error", string.Format(Localization.Get("tournament_not_enough_gold"), ServerConfig.CurrentConfig.TournamentTicketPrice), "Ok", null);
                }
                else
                {
                    PanelLoading.GetInstance().Hide();
                    DialogManager.Instance.Dialog2Btns.Show("information", string.Format(Localization.Get("tournament_buy_ticket_ask_data"), ServerConfig.CurrentConfig.TournamentTicketPrice), Localization.Get("yes"), Localization.Get("no"), () =>
                    {
                        PanelLoading.GetInstance().Show();
                        NetworkService.GetInstance().BuyTournamentTicket((err, code) =>
                        {
                            PanelLoading.GetInstance().Hide();
                            if (err)
                            {
                                DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("tournament_buy_error"), "Ok", null);
                            }
                            else
                            {
                                // After a purchase the info is refetched and the ticket check runs
                                // with joinIfHasTicket set, so a confirmed ticket starts the
                                // search at once through JoinBuyCancel.
                                getTournament();
                                checkPlayerTicketStatus(true);
                            }
                        });
                    }, null);
                }
            });
        }
    }

    private void checkPlayerTicketStatus(bool joinIfHasTicket)
    {
        PanelLoading.GetInstance().Show();
        NetworkService.GetInstance().IsPlayerInTour(null, inTour =>
        {
            PanelLoading.GetInstance().Hide();
            hasTicket = inTour;
            JoinBuyBtn.gameObject.SetActive(true);
            JoinBuyLb.text = Localization.Get(hasTicket ? "tournament_join" : "tournament_buy_ticket");
            // Re-enters JoinBuyCancel only when hasTicket is now true, so that call takes the
            // search branch, or the cancel branch if a search is already running.
            if (joinIfHasTicket && inTour)
            {
                JoinBuyCancel();
            }
        });
    }

    private void getTournament()
    {
        PanelLoading.GetInstance().Show();
        NetworkService.GetInstance().GetTournamentInfo((err, code, data) =>
        {
            if (err)
            {
                // Any fetch error shows a dialog whose Ok button closes the panel; code 400 has
                // its own text.
                if (code == 400)
                {
                    DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("tournament_get_error_400"), "Ok", () =>
                    {
                        Hide();
                    });
                }
                else
                {
                    DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("tournament_get_error"), "Ok", () =>
                    {
                        Hide();
                    });
                }
                PanelLoading.GetInstance().Hide();
                return;
            }
            // The game id is stored for later searches and used here for the game name and the
            // leaderboard.
            GameId gameId = TournamentGameId = (GameId)data["gameId"].AsInt;
            GameNameLb.text = Constants.GetGameIdString(gameId, null);
            PrizeLb.text = string.Format(Localization.Get("tournament_prize_data"), (string)data["jackpot"]);
            SignUpLb.text = string.Format(Localization.Get("tournament_num_players_data"), data["numberOfPlayers"].AsInt);
            remainTimeMs = data["remainTime"].AsInt;
            // startCounting does nothing if the countdown is already running; that coroutine picks
            // up the new remainTimeMs.
            startCounting();
            getTopPlayers(gameId);
            // A remaining time of zero or less shows the ended dialog, which closes the panel.
            if (remainTimeMs <= 0)
            {
                DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("tournament_ended"), "Ok", () =>
                {
                    Hide();
                });
            }
        });
    }

    private void getTopPlayers(GameId gameId)
    {
        PanelLoading.GetInstance().Show();
        NetworkService.GetInstance().GetLeaderboard(gameId, LeaderboardMode.TOURNAMENT, (err, code, data) =>
        {
            PanelLoading.GetInstance().Hide();
            // Every slot is hidden first, so an error or a shorter list leaves no old rows
            // showing.
            foreach (LeaderboardItem item in TopPlayers)
            {
                item.gameObject.SetActive(false);
            }
            if (err)
            {
                return;
            }
            // At most TopPlayers.Length entries are shown. A player whose profile is still missing
            // from the cache after the update leaves slot i hidden, so the rank i + 1 still
            // matches the list position.
            for (int i = 0, count = data.Count; i < count && i < TopPlayers.Length; i++)
            {
                ProfileCaches.UpdateUserProfile(data[i]);
                JSONClass item = data[i].AsObject;
                string username = (string)item["user"].AsObject["name"];
                string score = item["value"];
                bool online = item["isOnline"].AsInt != 0;
                BaasUserData baas = ProfileCaches.GetUserProfileSync(username);
                if (baas != null)
                {
                    LeaderboardItem top = TopPlayers[i];
                    top.gameObject.SetActive(true);
                    top.SetData(i + 1, gameId, baas.AvatarId, baas.Username, baas.Nickname, baas.Nationality, score, online);
                }
            }
        });
    }

    private void startCounting()
    {
        if (remainTimeCount == null)
        {
            remainTimeCount = Root.RootStartCoroutine(counting());
        }
    }

    private IEnumerator counting()
    {
        // Trace: with remainTimeMs 2500 the label shows 2500, then 1500, then 500, then "00:00"
        // once the value reaches -500, and the loop ends.
        RemainTimeLb.text = NumberUtil.FormatTimeMsToMinute(remainTimeMs);
        int count = 0;
        while (remainTimeMs > 0)
        {
            yield return new WaitForSeconds(1);
            remainTimeMs -= 1000;
            if (remainTimeMs > 0)
                RemainTimeLb.text = NumberUtil.FormatTimeMsToMinute(remainTimeMs);
            else
                RemainTimeLb.text = "00:00";
            count++;
            // Every 30 one-second ticks the tournament data is refetched.
            if (count >= 30)
            {
                getTournament();
                count = 0;
            }
        }
        yield return 0;
        // Clearing the handle lets a later fetch start a fresh countdown.
        remainTimeMs = 0;
        remainTimeCount = null;
    }

    private void startFindCounting()
    {
        if (findTimeCount == null)
        {
            findTimeCount = Root.RootStartCoroutine(findTimeCounting());
        }
    }

    private IEnumerator findTimeCounting()
    {
        int timeMs = 0;
        // Runs until a cancel or Hide stops it; the label starts at zero and grows by one second
        // per tick.
        while (true)
        {
            FindCountLb.text = NumberUtil.FormatTimeMsToMinute(timeMs);
            yield return new WaitForSeconds(1);
            timeMs += 1000;
        }
    }
}
