/*
 * Shows the daily mission list with each mission's progress from the server and a countdown until
 * reset. Show builds the mission lookup once, hides missions whose configured default count is
 * zero or missing, then requests progress. The response feeds each MissionItem by index and starts
 * the countdown coroutine through Root. Hide stops that coroutine and, when the panel was visible,
 * asks the mini profile to recheck missions. Gold changes are reported in a dialog only while the
 * panel is visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DailyMissionPanel : MonoBehaviour
{
    public MissionItem[] Items;
    public UILabel RemainTimeLb;
    public UIGrid Grid;
    public UIScrollView ScrollView;
    public MissionItem PurchaseTask;
    public MissionItem AdsTask;
    /// <summary>
    /// Keyed by MissionId and filled once; a later item with the same id replaces the earlier one.
    /// </summary>
    private Dictionary<DailyMission, MissionItem> map;
    private Coroutine remainTimeCount;
    private int remainTimeMs;
    private SimpleJSON.JSONArray missions;

    private void Start() {
        ProfileCaches.OnGoldChange += OnPlayerGainMoney;
    }

    private void OnDestroy() {
        ProfileCaches.OnGoldChange -= OnPlayerGainMoney;
    }

    public void Hide() {
        if (gameObject.activeSelf) {
            GroupController.GetInstance().MiniProfile.RecheckDailyMission();
        }
        gameObject.SetActive(false);
        if (remainTimeCount != null) {
            Root.RootStopCoroutine(remainTimeCount);
            remainTimeCount = null;
        }
    }

    public void Show() {
        if (map == null) {
            map = new Dictionary<DailyMission, MissionItem>();
            foreach (var item in Items) {
                map[item.MissionId] = item;
            }
        }

        if (ServerConfig.CurrentConfig != null) {
            foreach (var m in Items) {
                // A mission missing from the config counts as 0 and is hidden; items are only ever
                // switched off here.
                int _count = ServerConfig.CurrentConfig.DefaultMissionCount.ContainsKey(m.MissionId)
                    ? ServerConfig.CurrentConfig.DefaultMissionCount[m.MissionId]
                    : 0;
                if (_count <= 0) {
                    m.gameObject.SetActive(false);
                }
            }
        }

        gameObject.SetActive(true);
        Grid.Reposition();
        ScrollView.ResetPosition();
        getDailyMission();
    }

    public void ShowHelp() {
        DialogManager.Instance.Dialog1Btn.Show("information", Localization.Get("daily_mission_help"), "Ok");
    }

    /// <summary>
    /// Example: a change from 500 to 800 reports a gain of 300 along with both totals.
    /// </summary>
    public void OnPlayerGainMoney(long oldMoney, long newMoney) {
        if (gameObject.activeSelf && oldMoney != newMoney) {
            DialogManager.Instance.Dialog1Btn.Show("information", string.Format(Localization.Get("gain_new_money_data"), (newMoney - oldMoney), oldMoney, newMoney));
        }
    }

    public void getDailyMission() {
        missions = null;
        PanelLoading.GetInstance().Show();

        NetworkService.GetInstance().GetDailyMission((err, code, data) => {
            PanelLoading.GetInstance().Hide();
            if (err) {
                DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("get_daily_mission_fail"), "OK", () => {
                    Hide();
                });
            } else {
                missions = data["missions"].AsArray;
                remainTimeMs = data["remainTime"].AsInt;
                startCounting();

                foreach (var m in Items) {
                    int _index = (int) m.MissionId;
                    // The MissionId value is used as an index into the missions array; an id
                    // outside it gets -1.
                    if (_index >= 0 && _index < missions.Count) {
                        m.SetData(missions[_index].AsInt);
                    } else {
                        m.SetData(-1);
                    }
                }

                Grid.Reposition();
                ScrollView.ResetPosition();
            }
        });
    }

    private void startCounting() {
        // Only one countdown runs at a time; a later response changes remainTimeMs, which the
        // running loop then reads.
        if (remainTimeCount == null) {
            remainTimeCount = Root.RootStartCoroutine(counting());
        }
    }

    /// <summary>
    /// Example: 2500 is shown, then 1500 and 500 on the next two seconds; on the third it drops to
    /// -500, the label shows "00:00" and the loop ends.
    /// </summary>
    private IEnumerator counting() {
        RemainTimeLb.text = NumberUtil.FormatTimeMsToMinute(remainTimeMs);
        while (remainTimeMs > 0) {
            yield return new WaitForSeconds(1);
            remainTimeMs -= 1000;
            if (remainTimeMs > 0) {
                RemainTimeLb.text = NumberUtil.FormatTimeMsToMinute(remainTimeMs);
            } else {
                RemainTimeLb.text = "00:00";
            }
        }

        yield return 0;
        remainTimeMs = 0;
        remainTimeCount = null;
    }

    public void ToShopProcedure() {
        Root.RootStartCoroutine(ToShop());
    }

    /// <summary>
    /// Hide switches this panel off midway, which would stop a coroutine run by the panel itself,
    /// so this one is started through Root.
    /// </summary>
    private IEnumerator ToShop() {
        PanelLoading.GetInstance().Show();
        yield return new WaitForSeconds(0.25f);
        Hide();
        yield return new WaitForSeconds(0.25f);
        PanelLoading.GetInstance().Hide();
        GroupController.GetInstance().Shop.Show();
    }
}
