/*
 * Drives one panel, either login or register as chosen by IsLoginPanel; each button either acts or
 * switches to the other panel through GroupController. Login and sign-up check the fields, call
 * NetworkService, and on success save the login type, username and returned loginId in
 * PlayerPrefs, fill shared state in initLoggedInData and show the main content. OnConnected
 * replays the saved loginId as a session key. Show sets a random arithmetic question that the
 * register form must answer.
 */
using System;
using SimpleJSON;
using UnityEngine;
using Random = UnityEngine.Random;

public class LoginRegisterGroup : MonoBehaviour
{
	public UIInput TfUsername;
	public UIInput TfPassword;
	public UIInput TfRePassword;
	public UIInput TfEmail;
	public UIInput TfReferer;
	public UIInput TfQuestionAnswer;
	public bool IsLoginPanel;
	public UILabel Status;
	public UILabel QuestionLb;

	/// <summary>
	/// Expected result of the question built in Show; doRegister compares the typed answer against
	/// it.
	/// </summary>
	private int questionAnswer;
	/// <summary>
	/// Referer username resolved before sign-up; it is kept until UpdateReferer replies, then reset
	/// to empty.
	/// </summary>
	private string refererUsername = string.Empty;

	public void OnLoginClick()
	{
		if (IsLoginPanel)
		{
			doLogin();
		}
		else
		{
			GroupController.GetInstance().ShowLogin();
		}
	}

	public void OnRegisterClick()
	{
		if (IsLoginPanel)
		{
			GroupController.GetInstance().ShowRegister();
		}
		else
		{
			var referer = TfReferer.value;
			if (string.IsNullOrEmpty(referer))
			{
				doRegister();
			}
			else
			{
				// The referer text is resolved to a username first. If none is found, registration
				// stops with an error dialog; otherwise doRegister runs with refererUsername set.
				PanelLoading.GetInstance().Show();
				NicknameUtil.GetUsername(referer, username =>
				{
					if (string.IsNullOrEmpty(username))
					{
						PanelLoading.GetInstance().Hide();
						DialogManager.Instance.Dialog1Btn.Show("Error",
							Localization.Get("update_referer_not_exist"), "Ok", null);
					}
					else
					{
						PanelLoading.GetInstance().Hide();
						refererUsername = username;
						doRegister();
					}
				});
			}
		}
	}

	public void OnConnected()
	{
		// Auto-login only runs when the stored login type, read with default 0, casts to
		// LoginType.Normal.
		var loginType = (LoginType) PlayerPrefs.GetInt("@lo_ty", 0);
		if (loginType == LoginType.Normal)
		{
			TfUsername.value = PlayerPrefs.GetString("@lo_id");
			doLogin(PlayerPrefs.GetString("@lo_pw"));
		}
	}

	/// <summary>
	/// Logs in with the typed password, or with the session key a login saved: the password itself
	/// is never stored.
	/// </summary>
	private void doLogin(string sessionKey = null)
	{
		var username = TfUsername.value.Trim();
		var password = sessionKey ?? TfPassword.value.Trim();
		if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
		{
			Status.text = Localization.Get("empty_username_password");
			return;
		}

		PanelLoading.GetInstance().Show();
		// Both calls share one signature, so a saved session key selects LogInBySessionId and a
		// typed password selects LogIn.
		System.Action<string, string, System.Action<bool, int, JSONNode>> logIn = NetworkService.GetInstance().LogIn;
		if (sessionKey != null) logIn = NetworkService.GetInstance().LogInBySessionId;
		logIn(username, password, (err, code, data) =>
		{
			PanelLoading.GetInstance().Hide();
			if (err)
			{
				// Error text uses a per-code key when it exists, e.g. code 3 looks up
				// login_error_3; otherwise it uses the generic login_error text formatted with the
				// code.
				var errKey = "login_error_" + code;
				if (Localization.Exists(errKey))
				{
					Status.text = Localization.Get(errKey);
				}
				else
				{
					Status.text = string.Format(Localization.Get("login_error"), code);
				}
			}
			else
			{
				PlayerPrefs.SetInt("@lo_ty", (int) LoginType.Normal);
				PlayerPrefs.SetString("@lo_id", username);
				PlayerPrefs.SetString("@lo_pw", data["loginId"]);
				PlayerPrefs.Save();

				initLoggedInData(data);
				GroupController.GetInstance().ShowMainContent();
				UpdateUserLanguage();
			}
		});
	}

	private void doRegister()
	{
		var username = TfUsername.value.Trim();
		var password = TfPassword.value.Trim();
		var re = TfRePassword.value.Trim();
		var email = TfEmail.value.Trim();
		if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(re))
		{
			Status.text = Localization.Get("empty_username_password");
			return;
		}

		if (!password.Equals(re))
		{
			Status.text = Localization.Get("password_and_again_not_match");
			return;
		}

		// The arithmetic check applies only when a question answer field is assigned; a
		// non-numeric answer and a different number both give wrong_answer.
		var answer = -1;
		if (TfQuestionAnswer != null)
		{
			if (int.TryParse(TfQuestionAnswer.value, out answer))
			{
				if (answer != questionAnswer)
				{
					Status.text = Localization.Get("wrong_answer");
					return;
				}
			}
			else
			{
				Status.text = Localization.Get("wrong_answer");
				return;
			}
		}

		PanelLoading.GetInstance().Show();
		NetworkService.GetInstance().SignUp(username, password, email, (err, code, data) =>
		{
			PanelLoading.GetInstance().Hide();
			if (err)
			{
				var errKey = "login_error_" + code;
				if (Localization.Exists(errKey))
				{
					Status.text = Localization.Get(errKey);
				}
				else
				{
					Status.text = string.Format(Localization.Get("login_error"), code);
				}
			}
			else
			{
				Constants.IsFirstLogin = true;
				
				PlayerPrefs.SetInt("@lo_ty", (int) LoginType.Normal);
				PlayerPrefs.SetString("@lo_id", username);
				PlayerPrefs.SetString("@lo_pw", data["loginId"]);
				PlayerPrefs.Save();

				initLoggedInData(data);

				// Without a referer the main content opens at once; with one it opens after
				// UpdateReferer replies, even when that call failed.
				if (string.IsNullOrEmpty(refererUsername))
				{
					GroupController.GetInstance().ShowMainContent();
				}
				else
				{
					NetworkService.GetInstance().UpdateReferer(refererUsername, (err2, code2) =>
					{
						if (err2)
						{
							DialogManager.Instance.Dialog1Btn.Show("error",
								string.Format(Localization.Get("update_referer_error"), code2), "Ok", null);
						}

						GroupController.GetInstance().ShowMainContent();
						refererUsername = string.Empty;
					});
				}
				
				UpdateUserLanguage();
			}
		});
	}

	public static void UpdateUserLanguage()
	{
		// Compares the language picked on the login selector (0 when its data is null) with the
		// profile's language. Only when they differ does it send a profile update that repeats
		// every other field unchanged; a null profile just hides the loading panel.
		ProfileCaches.GetMyProfile(myProfile =>
		{
			if (myProfile == null)
			{
				PanelLoading.GetInstance().Hide();
				return;
			}

			var cacheLanguage = GroupController.GetInstance().LanguageLoginSelector.data;
			var l = (Language) (cacheLanguage != null ? (int) cacheLanguage : 0);
			if (l != myProfile.Language)
			{
				NetworkService.GetInstance().UpdateProfile(myProfile.Nickname, myProfile.Email, myProfile.AvatarId,
					myProfile.Nationality, myProfile.Gender, l, myProfile.Status,
					myProfile.BlockChat, null);
			}
		});
	}

	private void initLoggedInData(JSONNode data)
	{
		JSONClass userProfile = data["profile"].AsObject;
		var inGameBonus = long.Parse((string) data["bonusGold"]);
		JSONClass configJson = data["config"].AsObject;
		
		Constants.LOGIN_ID = data.HasKey("loginId") ? (string) data["loginId"] : null;
		ProfileCaches.AddEntry(new BaasUserData(userProfile));
		// Only a positive bonus is added, and it accumulates onto any reward GroupController
		// already holds.
		if (inGameBonus > 0)
		{
			GroupController.GetInstance().PendingGoldBonusReward += inGameBonus;
		}
		
		// The current server config is replaced only when the response carries one.
		if (configJson != null)
		{
			ServerConfig.CurrentConfig = new ServerConfig(configJson);
		}

		// Runs after the profile cache and server config are set, so login handlers can read them.
		GroupController.GetInstance().OnPlayerLogin();

		if (TfPassword != null)
		{
			TfPassword.value = string.Empty;
		}

		if (TfRePassword != null)
		{
			TfRePassword.value = string.Empty;
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
		Status.text = string.Empty;

		if (QuestionLb != null)
		{
			// Random.Range with ints excludes the upper bound, so operands are 1 to 99 and each
			// sign is + or -. Example: 40 - 25 + 7 gives questionAnswer 22; results range from
			// -197 to 297.
			var v1 = Random.Range(1, 100);
			var v2 = Random.Range(1, 100);
			var v3 = Random.Range(1, 100);
			var o1 = Random.Range(0, 2);
			var o2 = Random.Range(0, 2);
			questionAnswer = v1 + (o1 == 0 ? 1 : -1) * v2 + (o2 == 0 ? 1 : -1) * v3;
			QuestionLb.text = string.Format(Localization.Get("question_data"), v1, o1 == 0 ? '+' : '-', v2,
				o2 == 0 ? '+' : '-', v3);
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
