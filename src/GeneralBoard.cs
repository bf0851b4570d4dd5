/*
 * Runs one screen for the two-player board games, either against the server or offline.
 * InitServerCallback registers push handlers on NetworkService. StartGame, SyncGameState and
 * OnMatchStart fill RoomSetting and the two InGameUserMiniProfile seats through setupBoard, choose
 * the active IBoard, and then open readyToHandlePushEvent so move and engine pushes reach that
 * board. Turn order lives in nextPlayer, which FlipClock advances after each move while switching
 * clocks and the input lock. Offline, PlayOffline sets up a local game, ReportAI_Move and
 * ReportOfflineGameOver feed results back through deferred coroutines, and Hide or ResumeOffline
 * keep the board alive so the game can be resumed.
 */
using System;
using System.Collections;
using UnityEngine;
using Firebase.Messaging;
using System.Collections.Generic;

public class GeneralBoard : MonoBehaviour
{
		/// <summary>
		/// Reference board height. setBoardFlip divides the container size by this height and by
		/// one of the widths below to get a uniform scale. For example, a container 396 high and
		/// 710 wide gives min(396/792, 710/710) = min(0.5, 1.0) = 0.5.
		/// </summary>
		public const float DEFAULT_BOARD_HEIGHT = 792.0f;
		public const float DEFAULT_CC_BOARD_WIDTH = 710.0f;
		public const float DEFAULT_MC_BOARD_WIDTH = 710.0f;
		public const float DEFAULT_C_BOARD_WIDTH = 710.0f;
		/// <summary>
		/// Used for CaroBoard. Because it is wider, the same container gives CaroBoard a smaller or
		/// equal scale than the other boards.
		/// </summary>
		public const float DEFAULT_XO_BOARD_WIDTH = 740.0f;

		public UISprite GameIcon;
		public InGameUserMiniProfile Player1;
		public InGameUserMiniProfile Player2;
		public UIWidget BoardContainer;

		public GameObject InputMask;
		public InGameChatLb ChatTf;
		public PanelMatchConfig MatchConfigPanel;
		public SideMenu SideMenu;

		public CChessBoard CChessBoard;
		public ChessBoard ChessBoard;
		public MChessBoard MChessBoard;
		public CaroBoard CaroBoard;

		/// <summary>
		/// Board that currently receives moves, engine pushes, turn changes and the input lock.
		/// Null when no game is shown; OnDisable clears it unless an offline game is kept for
		/// resuming.
		/// </summary>
		private IBoard currentBoard;
		private GameId CurrentGameId;
		/// <summary>
		/// Null means no match is attached. WaitToQuit callers and failed syncs reset it, and most
		/// handlers skip their stat updates while it is null.
		/// </summary>
		public RoomSetting RoomSetting { get; private set; }
		/// <summary>
		/// Seating order built by setupBoard: after its swap, the local user, if seated, is in
		/// p1Username. Username1 and Username2 keep the server's order instead.
		/// </summary>
		private string p1Username;
		private string p2Username;
		/// <summary>
		/// Server order of the two players. getTotalTimeForPlayer and GetWinForPlayer look players
		/// up by these names, so they stay valid whatever seat a player is drawn in.
		/// </summary>
		public string Username1 { get; private set; }
		public string Username2 { get; private set; }
		/// <summary>
		/// Win counts kept as the strings the server sent. Game-over pushes refresh them before the
		/// result dialogs format them.
		/// </summary>
		public string Win1 { get; private set; }
		public string Win2 { get; private set; }
		/// <summary>
		/// Total-time values from the server, set in setupBoard and refreshed on each onPlayerMove
		/// push.
		/// </summary>
		public int TotalTime1 { get; private set; }
		public int TotalTime2 { get; private set; }
		/// <summary>
		/// setupBoard sets this true and clears it only when the local username matches one of the
		/// two players. A leave or stand-up by Player1 also sets it.
		/// </summary>
		public bool IsViewer { get; private set; }
		/// <summary>
		/// Profile whose turn comes after the one now moving. FlipClock hands the turn to it and
		/// then points it at the other profile.
		/// </summary>
		private InGameUserMiniProfile nextPlayer;
		/// <summary>
		/// Gate for engine pushes, moves and game-over dialogs. It is false while StartGame or
		/// TryReconnect rebuilds the board, and becomes true once the state is applied.
		/// </summary>
		private bool readyToHandlePushEvent;

		public bool offlineMode;
		[HideInInspector]
		public OfflineGameMode offlineGameMode { get; private set; }
		[HideInInspector]
		public OfflineDifficult offlineDifficult { get; private set; }
		[HideInInspector]
		public int offlinePlayer1Score = 0;
		[HideInInspector]
		public int offlinePlayer2Score = 0;
		/// <summary>
		/// Claims the local user has sent since the last move. ClaimWin, ClaimDraw and ClaimLose
		/// allow only one; OnMatchStart and FlipClock reset it.
		/// </summary>
		private int claimCount;
		/// <summary>
		/// Claims received from the opponent since the last move. With the check before the
		/// increment, three claims are shown and the fourth and later are refused automatically.
		/// </summary>
		private int gotClaimCount;
		/// <summary>
		/// Set by Hide in offline mode so that OnDisable keeps the boards; OfflineQuit and
		/// ResumeOffline clear it.
		/// </summary>
		private bool canResume = false;

		/// <summary>
		/// Brings back an offline game that Hide put away. Returns false when nothing was kept.
		/// Clearing canResume first means a later disable tears the boards down again.
		/// </summary>
		public bool ResumeOffline ()
		{
				if (canResume && currentBoard != null) {
						canResume = false;
						gameObject.SetActive (true);
						// currentBoard is typed as the IBoard interface, so it is cast to reach
						// its GameObject and reactivate it.
						var mono = currentBoard as MonoBehaviour;
						if (mono != null) {
								mono.gameObject.SetActive (true);
						}
						return true;
				}
				return false;
		}

		/// <summary>
		/// Does nothing unless offlineMode is set. Supports only the Chinese-chess, chess and caro
		/// boards; any other GameId is logged and hidden. It builds a local RoomSetting, starts the
		/// board with a null engine state, seats the players by mode and gives the first turn.
		/// </summary>
		public void PlayOffline (GameId gameId, OfflineGameMode gameMode, OfflineDifficult difficult = OfflineDifficult.Easy)
		{
				if (offlineMode) {
						Constants.BOT_MODE = false;
						gameObject.SetActive (true);

						// A new offline session starts the win tally from zero. ReMatch does not
						// touch it.
						offlinePlayer1Score = offlinePlayer2Score = 0;

						offlineGameMode = gameMode;
						offlineDifficult = difficult;
						IsViewer = false;
						if (gameId == GameId.CHINESE_CHESS) {
								RoomSetting = new RoomSetting (GameId.CHINESE_CHESS);
								CChessBoard.Show ();
								CChessBoard.SetUpOffline ();
								currentBoard = CChessBoard;
						} else if (gameId == GameId.CHESS) {
								RoomSetting = new RoomSetting (GameId.CHESS);
								ChessBoard.Show ();
								ChessBoard.SetUpOffline ();
								currentBoard = ChessBoard;
						} else if (gameId == GameId.CARO) {
								RoomSetting = new RoomSetting (GameId.CARO);
								CaroBoard.Show ();
								CaroBoard.SetUpOffline ();
								currentBoard = CaroBoard;
						} else {
								Logger.Log ("Comming soon: " + gameId.ToString ());
								Hide ();
								return;
						}
						GameIcon.spriteName = AvatarItem.GetSystemAvatar (gameId);
						// A null state is passed here, whereas online matches pass the server's
						// startState.
						currentBoard.OnMatchStart (null);

						// Only PlayerSecond sets flip. That makes the computer in Player2 move
						// first and turns the board around.
						bool flip = false;
						switch (gameMode) {
						case OfflineGameMode.P2P:
								Player1.Controllable = Player2.Controllable = true;
								Player1.SetOfflineProfilePlayerNumber (1);
								Player2.SetOfflineProfilePlayerNumber (2);
								break;
						case OfflineGameMode.PlayerFirst:
								Player1.Controllable = true;
								Player2.Controllable = false;

								Player1.SetOfflineProfilePlayerNumber (1);
								Player2.SetOfflineProfileComputer ();
								break;
						case OfflineGameMode.PlayerSecond:
								Player1.Controllable = true;
								Player2.Controllable = false;

								Player1.SetOfflineProfilePlayerNumber (1);
								Player2.SetOfflineProfileComputer ();
								flip = true;
								break;
						}
						// Offline clocks are set with -1 for both values. The same -1 total is
						// used again in FlipClock's offline branch.
						Player1.SetClock (-1, -1);
						Player2.SetClock (-1, -1);
						Player1.gameId = gameId;
						Player2.gameId = gameId;
						Player1.Status.HideAll ();
						Player2.Status.HideAll ();
						// Exactly one profile is first, so exactly one of the two branches below
						// runs.
						Player1.IsFirstPlayer = !flip;
						Player2.IsFirstPlayer = flip;

						if (Player1.IsFirstPlayer) {
								Player1.StartClock (-1, -1);
								Player1.ShowSideIcon (RoomSetting.GameId);

								// Input is locked whenever the first mover is not controllable. In
								// PlayerSecond the computer moves first, so the human cannot touch
								// the board until FlipClock hands over the turn.
								currentBoard.LockInput (!Player1.Controllable);
								// nextPlayer must point at the other seat before the turn starts,
								// because the first FlipClock call reads it to decide who moves
								// next.
								nextPlayer = Player2;
								currentBoard.OnPlayerTurn (Player1);
						} else if (Player2.IsFirstPlayer) {
								Player2.StartClock (-1, -1);
								Player2.ShowSideIcon (RoomSetting.GameId);

								currentBoard.LockInput (!Player2.Controllable);
								nextPlayer = Player1;
								currentBoard.OnPlayerTurn (Player2);
						}
						// Deferred through a coroutine because setBoardFlip waits two frames
						// before reading the container's size.
						Root.RootStartCoroutine (setBoardFlip (flip));
				}
		}

		/// <summary>
		/// Unity calls this when the board is deactivated. Boards are hidden and currentBoard is
		/// dropped, except when an offline game was put away by Hide (canResume set), so
		/// ResumeOffline can show it again.
		/// </summary>
		void OnDisable ()
		{
				if (!offlineMode || !canResume) {
						CChessBoard.Hide ();
						ChessBoard.Hide ();
						MChessBoard.Hide ();
						CaroBoard.Hide ();
						currentBoard = null;
				}
				DialogManager.Instance.RematchBtn.SetActive (false);
		}

		/// <summary>
		/// Registers one handler per server push name on ns. Does nothing in offline mode. Handlers
		/// match pushed usernames against the two seats, and several of them consult
		/// readyToHandlePushEvent before touching the board.
		/// </summary>
		public void InitServerCallback (NetworkService ns)
		{
				if (offlineMode) {
						return;
				}
				// A player's ready signal lights that seat's ready state; names that fit neither
				// seat are logged.
				ns.SetPushHandler ("onPlayerReady", delegate(SimpleJSON.JSONNode data) {
						var username = (string)data ["username"];
						if (!string.IsNullOrEmpty (username)) {
								if (username.Equals (Player1.Username)) {
										Player1.OnPlayerReady ();
								} else if (username.Equals (Player2.Username)) {
										Player2.OnPlayerReady ();
								} else {
										Logger.Error ("Unknown readyer " + username);
								}
								if (Constants.SOUND) {
										Sounds.Instance.Move.Play ();
								}
						}
				});

				ns.SetPushHandler ("onMatchStart", delegate(SimpleJSON.JSONNode data) {
						OnMatchStart (data);
						if (Constants.SOUND) {
								Sounds.Instance.Win.Play ();
						}
				});

				// Own moves echo back from the server. They are applied only by viewers, or when
				// the push comes from the other player.
				ns.SetPushHandler ("onEnginePush", delegate(SimpleJSON.JSONNode data) {
						if (readyToHandlePushEvent && currentBoard != null) {
								if (IsViewer || !ns.Username.Equals ((string)data ["username"])) {
										currentBoard.OnEnginePush ((string)data ["data"]);
								}
						}
				});

				// result -1 means the first player won and 0 means a draw; any other value means
				// the second player won. For example, result 1 records LOSE for firstPlayer and
				// WIN for secondPlayer.
				ns.SetPushHandler ("onGameOver", delegate(SimpleJSON.JSONNode data) {
						Player1.StopClock ();
						Player2.StopClock ();
						// Stats and scores are updated only while a room is attached. The dialog
						// coroutine runs only after the board state has been synced.
						if (RoomSetting != null) {
								Win1 = (string)data ["win1"];
								Win2 = (string)data ["win2"];
								MatchConfigPanel.SetData (Username1, Username2, RoomSetting, Win1, Win2);

								var firstPlayer = (string)data ["firstPlayer"];
								var secondPlayer = (string)data ["secondPlayer"];
								var _result = data ["result"].AsInt;

								ProfileCaches.UpdateGameStat (firstPlayer, RoomSetting.GameId,
										(_result == -1 ? GameResult.WIN :
												(_result == 0 ? GameResult.DRAW : GameResult.LOSE)
								));
								ProfileCaches.UpdateGameStat (secondPlayer, RoomSetting.GameId,
										(_result == -1 ? GameResult.LOSE :
												(_result == 0 ? GameResult.DRAW : GameResult.WIN)
								));

								Player1.UpdateScore ();
								Player2.UpdateScore ();
						}
						if (readyToHandlePushEvent) {
								Root.RootStartCoroutine (processGameOver (data));
						}
				});

				// The claimant's result follows the claim: CLAIM_WIN gives the claimant WIN and
				// the competitor LOSE, CLAIM_DRAW gives both DRAW, and any other claim gives the
				// claimant LOSE and the competitor WIN.
				ns.SetPushHandler ("onGameOverByClaim", delegate(SimpleJSON.JSONNode data) {
						Player1.StopClock ();
						Player2.StopClock ();
						if (RoomSetting != null) {
								Win1 = (string)data ["win1"];
								Win2 = (string)data ["win2"];
								MatchConfigPanel.SetData (Username1, Username2, RoomSetting, Win1, Win2);
								var username = (string)data ["username"];
								// The other of the two server-order names. When Username1 is null
								// or differs from the claimant, this falls back to Username1.
								var competitor = (Username1 != null && Username1.Equals (username) ? Username2 : Username1);

								Claim claim = (Claim)data ["claim"].AsInt;
								ProfileCaches.UpdateGameStat (username, RoomSetting.GameId,
										(claim == Claim.CLAIM_WIN ? GameResult.WIN :
												(claim == Claim.CLAIM_DRAW ? GameResult.DRAW : GameResult.LOSE)
								));
								ProfileCaches.UpdateGameStat (competitor, RoomSetting.GameId,
										(claim == Claim.CLAIM_WIN ? GameResult.LOSE :
												(claim == Claim.CLAIM_DRAW ? GameResult.DRAW : GameResult.WIN)
								));

								Player1.UpdateScore ();
								Player2.UpdateScore ();
						}
						if (readyToHandlePushEvent) {
								Root.RootStartCoroutine (processGameOverByClaim (data));
						}
				});
				// The pushed username is the player whose time ran out. That player gets LOSE and
				// the other gets WIN, and the matching seat's round clock is zeroed. Any name
				// other than Player1's zeroes Player2.
				ns.SetPushHandler ("onMatchTimeOut", delegate(SimpleJSON.JSONNode data) {
						Player1.StopClock ();
						Player2.StopClock ();
						if (RoomSetting != null) {
								Win1 = (string)data ["win1"];
								Win2 = (string)data ["win2"];
								MatchConfigPanel.SetData (Username1, Username2, RoomSetting, Win1, Win2);
								var username = (string)data ["username"];
								var competitor = (Username1 != null && Username1.Equals (username) ? Username2 : Username1);

								ProfileCaches.UpdateGameStat (username, RoomSetting.GameId, GameResult.LOSE);
								ProfileCaches.UpdateGameStat (competitor, RoomSetting.GameId, GameResult.WIN);
								if (Player1.Username != null && Player1.Username.Equals (username)) {
										Player1.RoundToZero ();
								} else {
										Player2.RoundToZero ();
								}

								Player1.UpdateScore ();
								Player2.UpdateScore ();

								// Viewers and the surviving player hear the win sound; the
								// timed-out local player hears the lose sound.
								if (IsViewer || !NetworkService.GetInstance ().Username.Equals (username)) {
										if (Constants.SOUND) {
												Sounds.Instance.Win.Play ();
										}
								} else if (Constants.SOUND) {
										Sounds.Instance.Lose.Play ();
								}
						}

						// Only seated players get the game-over dialog; viewers see the clocks
						// stop and nothing more.
						if (readyToHandlePushEvent && !IsViewer) {
								var username = (string)data ["username"];

								var go = GroupController.GetInstance ().GameDialogManager.GameOver;
								go.OfflineMode = offlineMode;
								go.Show ();
								NicknameUtil.GetNickname (username, delegate(string nn) {
										go.SetData (Localization.Get ("game_over"), string.Format (Localization.Get ("out_of_time"), nn));
								});
								GroupController.GetInstance ().PanelChat.Hide ();
						}
				});
				// gold and bet are parsed with long.Parse, which throws if either field is missing
				// or not numeric.
				ns.SetPushHandler ("onMatchTerminate", delegate(SimpleJSON.JSONNode data) {
						if (Constants.SOUND) {
								Sounds.Instance.Wrong.Play ();
						}
						var username = (string)data ["username"];
						var gold = long.Parse ((string)data ["gold"]);
						var bet = long.Parse ((string)data ["bet"]);
						NicknameUtil.GetNickname (username, delegate(string nn) {
								DialogManager.Instance.Dialog1Btn.Show (
										"information",
										String.Format (Localization.Get ("on_match_terminate_data"), nn, gold, bet),
										"Ok", null);
						});
				});

				ns.SetPushHandler ("onPlayerDisconnectFromMatch", delegate(SimpleJSON.JSONNode data) {
						var username = (string)data ["username"];
						if (!string.IsNullOrEmpty (username)) {
								if (username.Equals (Player1.Username)) {
										Player1.OnPlayerDisconnected ();
								} else if (username.Equals (Player2.Username)) {
										Player2.OnPlayerDisconnected ();
								} else {
										Logger.Error ("Unknown disconnected quiter " + username);
								}
						}
				});

				// After setupBoard the local seated user is in Player1, so Player1 leaving turns
				// this client into a viewer. It also hides the rematch button.
				ns.SetPushHandler ("onPlayerLeaveMatch", delegate(SimpleJSON.JSONNode data) {
						var username = (string)data ["username"];
						if (!string.IsNullOrEmpty (username)) {
								if (username.Equals (Player1.Username)) {
										IsViewer = true;
										Player1.OnPlayerStandUp ();
								} else if (username.Equals (Player2.Username)) {
										Player2.OnPlayerStandUp ();
								} else {
										Logger.Error ("Unknown quiter " + username);
								}
								DialogManager.Instance.RematchBtn.SetActive (false);
								if (Constants.SOUND) {
										Sounds.Instance.Wrong.Play ();
								}
						}
				});

				// Both total times are refreshed from every move push. The board applies the move
				// only for viewers or moves by others. FlipClock(mover) then always passes the
				// turn to the seat that did not move.
				ns.SetPushHandler ("onPlayerMove", delegate(SimpleJSON.JSONNode data) {
						if (readyToHandlePushEvent && currentBoard != null) {
								var mover = (string)data ["username"];
								TotalTime1 = data ["totalTime1"].AsInt;
								TotalTime2 = data ["totalTime2"].AsInt;
								if (IsViewer || !ns.Username.Equals (mover)) {
										currentBoard.OnPlayerMove ((string)data ["command"]);
										if (Constants.SOUND) {
												Sounds.Instance.Move.Play ();
										}
								}
								FlipClock (mover);
						}
				});

				ns.SetPushHandler ("onPlayerReMatch", delegate(SimpleJSON.JSONNode data) {
						var username = (string)data ["username"];
						if (!string.IsNullOrEmpty (username)) {
								if (username.Equals (Player1.Username)) {
										Player1.OnPlayerReady ();
								} else if (username.Equals (Player2.Username)) {
										Player2.OnPlayerReady ();
								} else {
										Logger.Error ("Unknown readyer in rematch " + username);
								}
						}
				});
				// A sit-down changes who occupies the seats, so the room setting is rebuilt and
				// the full match state is fetched again through refreshMatchState.
				ns.SetPushHandler ("onPlayerSitDown", delegate(SimpleJSON.JSONNode data) {
						var username = (string)data ["username"];
						RoomSetting = new RoomSetting(data ["roomSetting"].AsObject);
						refreshMatchState ();
						if (Constants.SOUND) {
								Sounds.Instance.Captured.Play ();
						}
				});

				ns.SetPushHandler ("onPlayerStandUp", delegate(SimpleJSON.JSONNode data) {
						var username = (string)data ["username"];
						if (username.Equals (Player1.Username)) {
								Player1.OnPlayerStandUp ();
								IsViewer = true;
						} else if (username.Equals (Player2.Username)) {
								Player2.OnPlayerStandUp ();
						} else {
								Logger.Warn ("Unknown player quit: " + username);
						}
						DialogManager.Instance.RematchBtn.SetActive (false);
						if (Constants.SOUND) {
								Sounds.Instance.Wrong.Play ();
						}
				});
				// Ignored for viewers, for the local user's own claims and for CLAIM_NONE. Refused
				// automatically after three shown claims, or when the player whose clock is
				// running is time-critical. Otherwise the user is asked and can accept or refuse.
				ns.SetPushHandler ("onPlayerClaim", delegate(SimpleJSON.JSONNode data) {
						if (IsViewer) {
								return;
						}
						var username = (string)data ["username"];
						if (!string.IsNullOrEmpty (username)) {
								var claim = (Claim)data ["claim"].AsInt;
								if (NetworkService.GetInstance ().Username.Equals (username) || claim == Claim.CLAIM_NONE) {
										return;
								}
								if (gotClaimCount > 2) {
										NetworkService.GetInstance ().RefuseClaim ();
										return;
								}
								gotClaimCount++;
								// nextPlayer == Player1 means Player2 is on the move, so Player2's
								// clock is the one that is checked.
								if (nextPlayer == Player1) {
										if (Player2.IsTimeCritical) {
												NetworkService.GetInstance ().RefuseClaim ();
												return;
										}
								} else {
										if (Player1.IsTimeCritical) {
												NetworkService.GetInstance ().RefuseClaim ();
												return;
										}
								}
								NicknameUtil.GetNickname (username, delegate(string nn) {
										var message = String.Format (Localization.Get ("claim_request"), nn, Constants.GetClaimString (claim));

										DialogManager.Instance.Dialog2Btns.
										Show ("claim", message, "OK", Localization.Get ("no"),
												delegate {
														// Accepting answers with the mirrored claim: the
														// opponent's WIN is answered with LOSE, DRAW with
														// DRAW, and LOSE with WIN.
														switch (claim) {
														case Claim.CLAIM_WIN:
																NetworkService.GetInstance ().DoClaim (Claim.CLAIM_LOSE);
																break;
														case Claim.CLAIM_DRAW:
																NetworkService.GetInstance ().DoClaim (Claim.CLAIM_DRAW);
																break;
														case Claim.CLAIM_LOSE:
																NetworkService.GetInstance ().DoClaim (Claim.CLAIM_WIN);
																break;
														}
												},
												delegate {
														NetworkService.GetInstance ().RefuseClaim ();
												});
								});
						}
				});

				ns.SetPushHandler ("onRefuseClaim", delegate(SimpleJSON.JSONNode data) {
						if (IsViewer) {
								return;
						}
						var username = (string)data ["username"];
						NicknameUtil.GetNickname (username, delegate(string nn) {
								if (!string.IsNullOrEmpty (nn)) {
										DialogManager.Instance.Dialog1Btn.Show ("refuse",
												String.Format (Localization.Get ("refuse_message"), nn),
                        "Ok", null);
								}
						});
				});
		}

		/// <summary>
		/// Locks input and builds the message from the claimant's nickname and the Win1 and Win2
		/// already updated by the push handler. It waits at least one second and until the nickname
		/// callback has set done. Viewers then get a plain dialog, and players get the GameOver
		/// dialog from GameDialogManager.
		/// </summary>
		private IEnumerator processGameOverByClaim (SimpleJSON.JSONNode data)
		{
				if (currentBoard != null) {
						currentBoard.LockInput (true);
				}
				var _username = (string)data ["username"];
				var claim = (Claim)data ["claim"].AsInt;
				var message = string.Empty;
				var done = false;
				NicknameUtil.GetNickname (_username, delegate(string nn) {
						message = String.Format (Localization.Get ("game_over_claim_message"),
								nn, Constants.GetClaimString (claim), Win1, Win2);
						done = true;
				});

				// The one-second pause comes first, then the loop yields each frame until the
				// asynchronous nickname lookup has filled message.
				yield return new WaitForSeconds (1.0f);
				while (!done) {
						yield return 0;
				}
				if (IsViewer) {
						DialogManager.Instance.Dialog1Btn.Show ("game_over", message, "Ok", null);
						GroupController.GetInstance ().PanelChat.Hide ();
				} else {
						var go = GroupController.GetInstance ().GameDialogManager.GameOver;
						go.OfflineMode = offlineMode;
						go.Show ();
						go.SetData ("game_over", message);
						GroupController.GetInstance ().PanelChat.Hide ();
				}
				if (Constants.SOUND) {
						Sounds.Instance.Draw.Play ();
				}
		}

		/// <summary>
		/// A draw message is built at once. For a win, the winner's nickname is fetched
		/// asynchronously, and a ByQuitGame reason uses the text without scores. After at least one
		/// second and the lookup, the dialog is shown only if the board is still active. In
		/// BOT_MODE a toast is shown and a rematch starts after three more seconds.
		/// </summary>
		private IEnumerator processGameOver (SimpleJSON.JSONNode data)
		{
				if (currentBoard != null) {
						currentBoard.LockInput (true);
				}
				var _result = data ["result"].AsInt;
				var _reason = (GameOverReason)data ["reason"].AsInt;
				var firstPlayer = (string)data ["firstPlayer"];
				var secondPlayer = (string)data ["secondPlayer"];

				var message = string.Empty;
				var done = false;
				if (_result == 0) {
						message = String.Format (Localization.Get ("game_over_message_draw"),
								Constants.GetGameOverReasonText (_reason), Win1, Win2);
						done = true;
						if (Constants.SOUND) {
								Sounds.Instance.Draw.Play ();
						}
				} else {
						// Uses the same result encoding as the push handler: -1 selects
						// firstPlayer, anything else except 0 selects secondPlayer.
						var winner = (_result == -1 ? firstPlayer : secondPlayer);
						NicknameUtil.GetNickname (winner, delegate(string nn) {
								if (_reason == GameOverReason.ByQuitGame) {
										// do not show score
										message = String.Format (Localization.Get ("game_over_message_hide_score"),
												nn, Constants.GetGameOverReasonText (_reason));
								} else {
										message = String.Format (Localization.Get ("game_over_message"),
												nn, Constants.GetGameOverReasonText (_reason), Win1, Win2);
								}
								done = true;
						});

						// The win sound plays for viewers and for the local winner; the lose sound
						// plays for the local loser.
						if (IsViewer || NetworkService.GetInstance ().Username.Equals (winner)) {
								if (Constants.SOUND) {
										Sounds.Instance.Win.Play ();
								}
						} else if (Constants.SOUND) {
								Sounds.Instance.Lose.Play ();
						}
				}
				yield return new WaitForSeconds (1.0f);
				while (!done) {
						yield return 0;
				}
				// The board may have been closed during the waits above, for example by Hide; in
				// that case no dialog is shown.
				if (gameObject.activeInHierarchy) {
						if (IsViewer) {
								DialogManager.Instance.Dialog1Btn.Show ("game_over", message, "Ok", null);
								GroupController.GetInstance ().PanelChat.Hide ();
						} else {
								if (Constants.BOT_MODE) {
										yield return new WaitForSeconds (3.0f);
										ReMatch ();
										Toast.Instance.Show (message, 2.0f);
								} else {
										var go = DialogManager.Instance.GameOver;
										go.OfflineMode = offlineMode;
										go.Show ();
										go.SetData ("game_over", message);
								}
								GroupController.GetInstance ().PanelChat.Hide ();
						}
				}
		}

		/// <summary>
		/// Shows chat pushes only online, while the board is active and a room is attached, and
		/// only for messages tagged with this room's ChatGroup. Names longer than 15 characters are
		/// cut, so a 20-character name shows its first 15 characters followed by "...". Messages
		/// whose nickname comes back empty are dropped.
		/// </summary>
		public void OnMessage (SimpleJSON.JSONNode message)
		{
				if (offlineMode || !gameObject.activeSelf || RoomSetting == null) {
						return;
				}

				if (message.HasKey ("groupName") && ((string)message ["groupName"]).Equals (RoomSetting.ChatGroup)) {
						var sender = (string)message ["sender"];
						var msg = (string)message ["message"];
						NicknameUtil.GetNickname (sender, delegate(string nickname) {
								if (!string.IsNullOrEmpty (nickname)) {
										if (nickname.Length > 15) {
												nickname = nickname.Substring (0, 15) + "...";
										}
										var newMsg = string.Format ("{0}: {1}", nickname, msg);
										ChatTf.ChatLb.text = newMsg;
										Toast.Instance.Show (newMsg, 1.0f);
								}
						});
				}
		}

		/// <summary>
		/// Closes the push gate before rejoining. On failure it quits through WaitToQuit. On
		/// success it rebuilds RoomSetting and fetches the state; SyncGameState reopens the gate
		/// once the board matches the server.
		/// </summary>
		public void TryReconnect ()
		{
				readyToHandlePushEvent = false;
				PanelLoading.GetInstance ().Show ();
				GroupController.GetInstance ().PanelChat.Hide ();
				NetworkService.GetInstance ().ReJoin (delegate(bool err, int code, SimpleJSON.JSONNode data) {
						if (err) {
								Root.RootStartCoroutine (WaitToQuit ());
								RoomSetting = null;
								PanelLoading.GetInstance ().Hide ();
						} else {
								RoomSetting = new RoomSetting(data["roomSetting"]);
								refreshMatchState ();
						}
				});
		}

		/// <summary>
		/// Needs a non-null RoomSetting, because the request is keyed by its RoomId. On error it
		/// leaves the board just as a failed rejoin does.
		/// </summary>
		private void refreshMatchState ()
		{
				NetworkService.GetInstance ().GetMatchState (RoomSetting.RoomId,
						delegate(bool err2, int code2, SimpleJSON.JSONNode data2) {
								if (err2) {
										Root.RootStartCoroutine (WaitToQuit ());
										RoomSetting = null;
										PanelLoading.GetInstance ().Hide ();
								} else {
										SyncGameState (data2);
										PanelLoading.GetInstance ().Hide ();
								}
						});
		}

		/// <summary>
		/// Clears canResume before deactivating, so OnDisable hides the boards and a later
		/// ResumeOffline returns false.
		/// </summary>
		public void OfflineQuit ()
		{
				if (offlineMode) {
						canResume = false;
						gameObject.SetActive (false);
						DialogManager.Instance.RematchBtn.SetActive (false);
						DialogManager.Instance.GameOver.Hide ();
				}
		}

		/// <summary>
		/// Offline, it only puts the game away for ResumeOffline. Online, it shows the loading
		/// panel, closes the side panels and leaves the match. Whether LeaveMatch fails or not,
		/// WaitToQuit runs and RoomSetting is cleared.
		/// </summary>
		public void Hide ()
		{
				if (offlineMode) {
						canResume = true;
						gameObject.SetActive (false);
						DialogManager.Instance.RematchBtn.SetActive (false);
						DialogManager.Instance.GameOver.Hide ();
				} else {
						PanelLoading.GetInstance ().Show ();
						GroupController.GetInstance ().Tournament.Hide ();
						GroupController.GetInstance ().PanelChat.Hide ();
						GroupController.GetInstance ().Shop.Hide ();
						GroupController.GetInstance ().MissionPanel.Hide ();
						GroupController.GetInstance ().Leaderboard.Hide ();
						NetworkService.GetInstance ().LeaveMatch (delegate(bool err, int code) {
								if (err) {
										Logger.Error ("LeaveMatch fail: " + code);
								}
								Root.RootStartCoroutine (WaitToQuit ());
								RoomSetting = null;
						});
				}
		}

		/// <summary>
		/// Does nothing while the board is inactive. Offline, it restarts the board with the same
		/// first player, and with Random.Range(0, 1f) &lt; 0.33 shows a video ad about one time in
		/// three. Online, it asks the server for a rematch and then sends ClientReady.
		/// </summary>
		public void ReMatch ()
		{
				if (!gameObject.activeInHierarchy) {
						return;
				}
				if (offlineMode) {
						if (currentBoard != null) {
								currentBoard.OnMatchStart (null);
								if (Player1.IsFirstPlayer) {
										Player1.StartClock (-1, -1);
										Player1.ShowSideIcon (RoomSetting.GameId);

										nextPlayer = Player2;
										currentBoard.LockInput (!Player1.Controllable);
										currentBoard.OnPlayerTurn (Player1);
								} else if (Player2.IsFirstPlayer) {
										Player2.StartClock (-1, -1);
										Player2.ShowSideIcon (RoomSetting.GameId);

										nextPlayer = Player1;
										currentBoard.LockInput (!Player2.Controllable);
										currentBoard.OnPlayerTurn (Player2);
								}
						}
						if (UnityEngine.Random.Range (0, 1f) < 0.33f)
								GroupController.GetInstance ().Shop.ShowVideoAds ();
				} else {
						NetworkService.GetInstance ().ReMatch (delegate(bool err, int code) {
								if (err) {
										var message = string.Empty;
										var closePopup = false;
										// Codes 400, 402 and 410 to 413 only show a message. Codes
										// 406 and 407, and any code not listed, also close the
										// board through Hide.
										if (code == 400) {
												message = Localization.Get ("rematch_error_400");
										} else if (code == 402) {
												message = Localization.Get ("rematch_error_402");
										} else if (code == 406) {
												message = Localization.Get ("rematch_error_406");
												closePopup = true;
										} else if (code == 407) {
												message = Localization.Get ("rematch_error_407");
												closePopup = true;
										} else if (code >= 410 && code <= 413) {
												message = Localization.Get ("rematch_error_not_enough_money");
										} else {
												message = string.Format (Localization.Get ("rematch_error"), code);
												closePopup = true;
										}

										DialogManager.Instance.Dialog1Btn.Show ("error", message, "Ok", null);
										if (closePopup) {
												Hide ();
										}
								} else {
										NetworkService.GetInstance ().ClientReady (delegate(bool err2, int code2) {
												if (err2) {
														if (code2 == 402 || code2 == 403 || code2 == 404) {
																DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("ready_error_402"), "Ok", null);
														} else {
																DialogManager.Instance.Dialog1Btn.Show ("error", string.Format (Localization.Get ("ready_error"), code2), "Ok", null);
														}
												}
												PanelLoading.GetInstance ().Hide ();
										});
								}
						});
				}
		}

		/// <summary>
		/// The daily-mission recheck runs only if the board is still active when the coroutine
		/// starts. After 0.1 seconds the board is deactivated and the dialogs and loading panel are
		/// hidden. Online, unless this match was the one the user created, it tries to resume the
		/// user's created match, and then shows the mini profile.
		/// </summary>
		private IEnumerator WaitToQuit ()
		{
				if (gameObject.activeSelf)
						GroupController.GetInstance ().MiniProfile.RecheckDailyMission ();
				yield return new WaitForSeconds (0.1f);
				gameObject.SetActive (false);
				DialogManager.Instance.RematchBtn.SetActive (false);
				DialogManager.Instance.GameOver.Hide ();
				PanelLoading.GetInstance ().Hide ();
				if (!offlineMode && !GroupController.GetInstance ().PanelCreatMatch.joinGameByCreated) {
						GroupController.GetInstance ().PanelCreatMatch.TryResumeCreatedMatch ();
				}
				GroupController.GetInstance ().MiniProfile.Show ();
		}

		/// <summary>
		/// On failure it closes the board, reloads the match list and shows an error. On success
		/// SyncGameState builds the board from the returned state.
		/// </summary>
		public void JoinToView (string matchId)
		{
				PanelLoading.GetInstance ().Show ();
				NetworkService.GetInstance ().JoinToView (matchId, delegate(bool err, int code, SimpleJSON.JSONNode data) {
						if (err) {
								Hide ();
								PanelLoading.GetInstance ().Hide ();
								GroupController.GetInstance ().PanelChat.LoadListOfMatches ();
								DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("join_to_view_error"), "Ok", null);
						} else {
								SyncGameState (data);
								PanelLoading.GetInstance ().Hide ();
						}
				});
		}

		/// <summary>
		/// Joins as a viewer first, then tries to take a free seat once the state is synced.
		/// </summary>
		public void JoinToSit (string matchId)
		{
				PanelLoading.GetInstance ().Show ();
				NetworkService.GetInstance ().JoinToView (matchId, delegate(bool err, int code, SimpleJSON.JSONNode data) {
						if (err) {
								Hide ();
								PanelLoading.GetInstance ().Hide ();
								DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("join_to_view_error"), "Ok", null);
						} else {
								SyncGameState (data);
								PanelLoading.GetInstance ().Hide ();
								Root.RootStartCoroutine (joiningToSit ());
						}
				});
		}

		/// <summary>
		/// Waits two frames so the synced profiles are in place, then sits in Player2 if it is
		/// empty, otherwise in Player1. If both seats are taken, nothing happens.
		/// </summary>
		private IEnumerator joiningToSit ()
		{
				yield return 0;
				yield return 0;
				if (!Player2.HasPlayer) {
						Player2.SitDown ();
				} else if (!Player1.HasPlayer) {
						Player1.SitDown ();
				}
		}

		/// <summary>
		/// Rebuilds the whole board from a server snapshot: room, game board and seats through
		/// setupBoard, then the phase named by state. NOT_READY sends ClientReady for a seated
		/// user, PLAYING restores the engine state and clocks, GAME_OVER offers a rematch, and
		/// TERMINATED shows a quit dialog. Input stays locked unless a turn is handed out.
		/// </summary>
		private void SyncGameState (SimpleJSON.JSONNode data)
		{
				// Enum.Parse throws if the state string names no MatchState member.
				var state = (MatchState)Enum.Parse (typeof(MatchState), (string)data ["state"]);
				RoomSetting = new RoomSetting (data ["roomSetting"].AsObject);
				gameObject.SetActive (true);
				GroupController.GetInstance ().Tournament.Hide ();
				GroupController.GetInstance ().PanelChat.Hide ();
				GroupController.GetInstance ().MiniProfile.Hide ();
				GroupController.GetInstance ().Shop.Hide ();
				GroupController.GetInstance ().MissionPanel.Hide ();
				GroupController.GetInstance ().Leaderboard.Hide ();
				GroupController.GetInstance ().OfflineBoard.Hide ();
				GroupController.GetInstance ().SudokuBoard.Hide ();
				ChatTf.ChatLb.text = string.Empty;
				ChatTf.SetChatGroup (RoomSetting.ChatGroup);

				var newGameId = RoomSetting.GameId;
				Player1.gameId = newGameId;
				Player2.gameId = newGameId;
				Player1.Status.HideAll ();
				Player2.Status.HideAll ();

				CurrentGameId = newGameId;
				GameIcon.spriteName = AvatarItem.GetSystemAvatar (newGameId);
				if (newGameId == GameId.CHINESE_CHESS) {
						CChessBoard.Show ();
						currentBoard = CChessBoard;
				} else if (newGameId == GameId.MYSTERIOUS_CHESS) {
						MChessBoard.Show ();
						currentBoard = MChessBoard;
				} else if (newGameId == GameId.CHESS) {
						ChessBoard.Show ();
						currentBoard = ChessBoard;
				} else if (newGameId == GameId.CARO) {
						CaroBoard.Show ();
						currentBoard = CaroBoard;
				} else {
						Logger.Log ("Comming soon: " + newGameId.ToString ());
						Hide ();
						return;
				}

				setupBoard (data);
				if (currentBoard != null) {
						currentBoard.LockInput (true);
				}
				DialogManager.Instance.RematchBtn.SetActive (false);

				// active game-over
				switch (state) {
				case MatchState.NOT_READY:
						// chua san sang: check user hien tai 
						var ns = NetworkService.GetInstance ();
						// p1Username and p2Username were just filled by setupBoard, so ClientReady
						// is sent only when both seats are taken and the local user holds one of
						// them.
						if (!string.IsNullOrEmpty (p1Username) && !string.IsNullOrEmpty (p2Username)) {
								if (ns.Username.Equals (p1Username) || ns.Username.Equals (p2Username)) {
										PanelLoading.GetInstance ().Show ();
										NetworkService.GetInstance ().ClientReady (delegate(bool err, int code) {
												if (err) {
														if (code == 402 || code == 403 || code == 404) {
																DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("ready_error_402"), "Ok", null);
														} else {
																DialogManager.Instance.Dialog1Btn.Show ("error", string.Format (Localization.Get ("ready_error"), code), "Ok", null);
														}
												}
												PanelLoading.GetInstance ().Hide ();
										});
								}
						}
						break;
				case MatchState.PLAYING:
						Player1.InCheck (false);
						Player2.InCheck (false);
						// dang choi: thi` nguoi dang click move
						if (currentBoard != null) {
								var engineState = (string)data ["engineState"];
								currentBoard.OnMatchStart (engineState);
						}
						var activePlayer = (string)data ["activePlayer"];
						// Remaining time sent by the server minus the time elapsed since the
						// server stamped it. For example, remainTime 30000, serverTime 1000 and a
						// local stamp of 4000 give 30000 - 3000 = 27000, in whatever unit the
						// server and TimeUtil share. It relies on local and server clocks
						// agreeing.
						var remainTime = long.Parse ((string)data ["remainTime"]) - (TimeUtil.GetTimeStamp () - long.Parse ((string)data ["serverTime"]));

						Player1.SetClock (RoomSetting.TimePerRound, getTotalTimeForPlayer (Player1.Username));
						Player2.SetClock (RoomSetting.TimePerRound, getTotalTimeForPlayer (Player2.Username));
						// Any activePlayer that is not Player1's name gives the turn to Player2.
						if (activePlayer.Equals (Player1.Username)) {
								Player1.StartClock ((int)remainTime, getTotalTimeForPlayer (Player1.Username));
								Player1.ShowSideIcon (newGameId);
								Player2.StopClock ();
								nextPlayer = Player2;
								if (currentBoard != null) {
										currentBoard.LockInput (!Player1.Controllable);
										currentBoard.OnPlayerTurn (Player1);
								}
						} else {
								Player2.StartClock ((int)remainTime, getTotalTimeForPlayer (Player2.Username));
								Player2.ShowSideIcon (newGameId);
								Player1.StopClock ();
								nextPlayer = Player1;
								if (currentBoard != null) {
										currentBoard.LockInput (!Player2.Controllable);
										currentBoard.OnPlayerTurn (Player2);
								}
						}
						break;
				case MatchState.GAME_OVER:
						// The rematch button appears only for a seated user when both seats are
						// filled.
						if (!IsViewer && !string.IsNullOrEmpty (Player1.Username) && !string.IsNullOrEmpty (Player2.Username)) {
								// co 1 ban tham gia.. (ban xem chi dang nhap vao ay, room xep` nghi.. thi` ko co choi player
								DialogManager.Instance.RematchBtn.SetActive (true);
						}
						break;
				case MatchState.TERMINATED:
						DialogManager.Instance.Dialog1Btn.Show (
								"information",
								Localization.Get ("match_terminated"),
								Localization.Get ("quit"),
								delegate {
										Hide ();
								});
						break;
				}
				// Reached in every state except the unsupported-game return, so pushes flow again
				// even after a TERMINATED snapshot.
				readyToHandlePushEvent = true;
		}

		/// <summary>
		/// Entry point for a freshly matched game: the same board setup as SyncGameState, followed
		/// by ClientReady. If readiness fails, the board is hidden. The gate reopens right after
		/// the request is sent, not when it is answered.
		/// </summary>
		public void StartGame (SimpleJSON.JSONNode data)
		{
				DialogManager.Instance.RematchBtn.SetActive (false);
				SideMenu.Hide ();
				readyToHandlePushEvent = false;
				RoomSetting = new RoomSetting (data ["roomSetting"].AsObject);
				gameObject.SetActive (true);
				GroupController.GetInstance ().Tournament.Hide ();
				GroupController.GetInstance ().PanelChat.Hide ();
				GroupController.GetInstance ().MiniProfile.Hide ();
				GroupController.GetInstance ().Shop.Hide ();
				GroupController.GetInstance ().MissionPanel.Hide ();
				GroupController.GetInstance ().Leaderboard.Hide ();
				GroupController.GetInstance ().OfflineBoard.Hide ();
				GroupController.GetInstance ().SudokuBoard.Hide ();

				ChatTf.ChatLb.text = string.Empty;
				ChatTf.SetChatGroup (RoomSetting.ChatGroup);

				var newGameId = RoomSetting.GameId;
				Player1.gameId = newGameId;
				Player2.gameId = newGameId;
				Player1.Status.HideAll ();
				Player2.Status.HideAll ();

				CurrentGameId = newGameId;
				GameIcon.spriteName = AvatarItem.GetSystemAvatar (newGameId);
				if (newGameId == GameId.CHINESE_CHESS) {
						CChessBoard.Show ();
						currentBoard = CChessBoard;
				} else if (newGameId == GameId.MYSTERIOUS_CHESS) {
						MChessBoard.Show ();
						currentBoard = MChessBoard;
				} else if (newGameId == GameId.CHESS) {
					ChessBoard.Show ();
					currentBoard = ChessBoard;
				} else if (newGameId == GameId.CARO) {
					CaroBoard.Show ();
					currentBoard = CaroBoard;
				} else {
						Logger.Log ("Comming soon: " + newGameId.ToString ());
						Hide ();
						return;
				}

				setupBoard (data);
				if (currentBoard != null) {
						currentBoard.LockInput (true);
				}
				PanelLoading.GetInstance ().Show ();
				NetworkService.GetInstance ().ClientReady (delegate(bool err, int code) {
						if (err) {
								if (code == 402 || code == 403 || code == 404) {
										DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("ready_error_402"), "Ok", null);
								} else {
										DialogManager.Instance.Dialog1Btn.Show ("error", string.Format (Localization.Get ("ready_error"), code), "Ok", null);
								}
								Hide ();
						}
						PanelLoading.GetInstance ().Hide ();
				});
				readyToHandlePushEvent = true;
		}

		/// <summary>
		/// Offline, it reports success with code 200 at once and passes the turn locally. Online,
		/// it sends the move only while connected; otherwise cb is not called. The move sound plays
		/// in every case.
		/// </summary>
		public void DoMove (string command, Action<bool, int> cb)
		{
				if (offlineMode) {
						cb.Invoke (false, 200);
						FlipClock (null);
				} else {
						var ns = NetworkService.GetInstance ();
						if (ns.IsConnected ()) {
								ns.DoMove (command, cb);
						}
				}
				if (Constants.SOUND) {
						Sounds.Instance.Move.Play ();
				}
		}

		/// <summary>
		/// Does nothing without a RoomSetting. It starts with the user as a viewer, stores
		/// server-order names, wins and times, and puts the local player in the first seat. It then
		/// works out whether the second seat moves first and sets each seat's controllability and
		/// clocks. Only Player1 can ever be controllable here.
		/// </summary>
		private void setupBoard (SimpleJSON.JSONNode data)
		{
				if (RoomSetting == null) {
						return;
				}
				IsViewer = true;

				Username2 = p2Username = (string)data ["username2"];
				Username1 = p1Username = (string)data ["username1"];
				Win1 = (string)data ["win1"];
				Win2 = (string)data ["win2"];
				TotalTime1 = data ["totalTime1"].AsInt;
				TotalTime2 = data ["totalTime2"].AsInt;
				MatchConfigPanel.SetData (Username1, Username2, RoomSetting, Win1, Win2);

				var username = NetworkService.GetInstance ().Username;
				// xac dinh neu username chinh` ta la username2 -> đảo nghịch 2 player
				if (username.Equals (p2Username)) {
						var tmp = p1Username;
						p1Username = username;
						p2Username = tmp;
						IsViewer = false;
				} else if (username.Equals (p1Username)) {
						IsViewer = false;
				}
				if (!string.IsNullOrEmpty (RoomSetting.Owner)) {
						GroupController.GetInstance ().PanelCreatMatch.joinGameByCreated = RoomSetting.Owner.Equals (username);
				}
				// True when Player2 should move first: the owner sits in the second seat and moves
				// first, or the owner sits in the first seat and does not move first.
				var ownerFirst = !string.IsNullOrEmpty (RoomSetting.Owner) && 
				                 ((RoomSetting.Owner.Equals (p2Username) && RoomSetting.OwnerMoveFirst)
				                 || (RoomSetting.Owner.Equals (p1Username) && !RoomSetting.OwnerMoveFirst));

				// Viewers have no seat of their own to keep in Player1, so the seats are swapped
				// instead, which puts the first mover in Player1 and leaves the board unflipped.
				if (IsViewer && ownerFirst) {
						ownerFirst = false;
						var tmp = p1Username;
						p1Username = p2Username;
						p2Username = tmp;
				}

				Player1.SetBet (RoomSetting.Bet);
				Player1.SetProfile (p1Username);
				Player2.SetProfile (p2Username);

				Player1.IsFirstPlayer = !ownerFirst;
				Player2.IsFirstPlayer = ownerFirst;

				Player1.Controllable = !IsViewer;
				Player2.Controllable = false;
				Player1.SetClock (RoomSetting.TimePerRound, getTotalTimeForPlayer (Player1.Username));
				Player2.SetClock (RoomSetting.TimePerRound, getTotalTimeForPlayer (Player2.Username));
				// A board is flipped when the seat shown as Player2 moves first.
				Root.RootStartCoroutine (setBoardFlip (ownerFirst));
		}

		/// <summary>
		/// Waits two frames so the UI container has its final size. It then scales all four boards
		/// to fit it and flips the current one. With a 600×600 container, for example, the caro
		/// scale is min(600/792, 600/740) ≈ 0.758, while the other boards use min(0.758, 600/710) ≈
		/// 0.758 as well.
		/// </summary>
		private IEnumerator setBoardFlip (bool _flip)
		{
				yield return 0;
				yield return 0;

				var ratio = Mathf.Min (BoardContainer.height / DEFAULT_BOARD_HEIGHT, 
												BoardContainer.width / DEFAULT_CC_BOARD_WIDTH);
				CChessBoard.transform.localScale = new Vector3 (ratio, ratio, ratio);

				ratio = Mathf.Min (BoardContainer.height / DEFAULT_BOARD_HEIGHT, 
												BoardContainer.width / DEFAULT_C_BOARD_WIDTH);
				ChessBoard.transform.localScale = new Vector3 (ratio, ratio, ratio);

				ratio = Mathf.Min (BoardContainer.height / DEFAULT_BOARD_HEIGHT, 
												BoardContainer.width / DEFAULT_XO_BOARD_WIDTH);
				CaroBoard.transform.localScale = new Vector3 (ratio, ratio, ratio);

				ratio = Mathf.Min (BoardContainer.height / DEFAULT_BOARD_HEIGHT, 
												BoardContainer.width / DEFAULT_MC_BOARD_WIDTH);
				MChessBoard.transform.localScale = new Vector3 (ratio, ratio, ratio);

				if (currentBoard != null) {
						currentBoard.SetFlip (_flip);
				}
		}

		/// <summary>
		/// Resets both claim counters and rebuilds the room and seats from the push. It starts the
		/// board from startState, gives both clocks the full round and total time from RoomSetting,
		/// and starts the first mover's clock.
		/// </summary>
		public void OnMatchStart (SimpleJSON.JSONNode data)
		{
				claimCount = 0;
				gotClaimCount = 0;
				DialogManager.Instance.RematchBtn.SetActive (false);
				RoomSetting = new RoomSetting (data ["roomSetting"].AsObject);
				setupBoard (data);
				if (RoomSetting == null) {
						return;
				}
				if (currentBoard != null) {
						var engineState = (string)data ["startState"];
						currentBoard.OnMatchStart (engineState);
				}

				Player1.gameId = RoomSetting.GameId;
				Player2.gameId = RoomSetting.GameId;
				Player1.SetClock (RoomSetting.TimePerRound, RoomSetting.TotalTime);
				Player2.SetClock (RoomSetting.TimePerRound, RoomSetting.TotalTime);

				if (Player1.IsFirstPlayer) {
						Player1.StartClock (RoomSetting.TimePerRound, RoomSetting.TotalTime);
						Player1.ShowSideIcon (RoomSetting.GameId);
						Player2.StopClock ();
						nextPlayer = Player2;
						if (currentBoard != null) {
								currentBoard.LockInput (!Player1.Controllable);
								currentBoard.OnPlayerTurn (Player1);
						}
				} else {
						Player2.StartClock (RoomSetting.TimePerRound, RoomSetting.TotalTime);
						Player2.ShowSideIcon (RoomSetting.GameId);
						Player1.StopClock ();
						nextPlayer = Player1;
						if (currentBoard != null) {
								currentBoard.LockInput (!Player2.Controllable);
								currentBoard.OnPlayerTurn (Player2);
						}
				}
		}

		/// <summary>
		/// Every move resets both claim counters. Offline, and online when mover is empty, the turn
		/// goes to nextPlayer. Online with a mover, the turn goes to the seat that did not move,
		/// whatever nextPlayer held. In either case nextPlayer then points at the seat that did not
		/// receive the turn.
		/// </summary>
		public void FlipClock (string mover)
		{
				claimCount = 0;
				gotClaimCount = 0;
				if (offlineMode) {
						if (nextPlayer == null) {
								return;
						}
						if (currentBoard != null) {
								// nextPlayer has not been advanced yet here, so this locks input
								// according to the seat that is about to move.
								currentBoard.LockInput (!nextPlayer.Controllable);
						}
						if (nextPlayer == Player1) {
								Player1.Status.HideAll ();
								Player2.Status.HideAll ();
								Player1.StartClock (RoomSetting.TimePerRound, -1);
								Player1.ShowSideIcon (RoomSetting.GameId);
								Player2.StopClock ();
								nextPlayer = Player2;
								if (currentBoard != null) {
										currentBoard.OnPlayerTurn (Player1);
								}
						} else {
								Player1.Status.HideAll ();
								Player2.Status.HideAll ();
								Player2.StartClock (RoomSetting.TimePerRound, -1);
								Player2.ShowSideIcon (RoomSetting.GameId);
								Player1.StopClock ();
								nextPlayer = Player1;
								if (currentBoard != null) {
										currentBoard.OnPlayerTurn (Player2);
								}
						}
				} else {
						if (RoomSetting == null) {
								return;
						}
						if (string.IsNullOrEmpty (mover)) {
								if (nextPlayer == null) {
										return;
								}
								if (currentBoard != null) {
										currentBoard.LockInput (!nextPlayer.Controllable);
								}
								if (nextPlayer == Player1) {
										Player1.StartClock (RoomSetting.TimePerRound, getTotalTimeForPlayer (Player1.Username));
										Player1.ShowSideIcon (RoomSetting.GameId);
										Player2.StopClock ();
										nextPlayer = Player2;
										if (currentBoard != null) {
												currentBoard.OnPlayerTurn (Player1);
										}
								} else {
										Player2.StartClock (RoomSetting.TimePerRound, getTotalTimeForPlayer (Player2.Username));
										Player2.ShowSideIcon (RoomSetting.GameId);
										Player1.StopClock ();
										nextPlayer = Player1;
										if (currentBoard != null) {
												currentBoard.OnPlayerTurn (Player2);
										}
								}
						} else if (Player2.Username.Equals (mover)) {
								Player1.StartClock (RoomSetting.TimePerRound, getTotalTimeForPlayer (Player1.Username));
								Player1.ShowSideIcon (RoomSetting.GameId);
								Player2.StopClock ();
								nextPlayer = Player2;
								if (currentBoard != null) {
										currentBoard.LockInput (!Player1.Controllable);
										currentBoard.OnPlayerTurn (Player1);
								}
						} else if (Player1.Username.Equals (mover)) {
								Player2.StartClock (RoomSetting.TimePerRound, getTotalTimeForPlayer (Player2.Username));
								Player2.ShowSideIcon (RoomSetting.GameId);
								Player1.StopClock ();
								nextPlayer = Player1;
								if (currentBoard != null) {
										currentBoard.LockInput (!Player2.Controllable);
										currentBoard.OnPlayerTurn (Player2);
								}
						} else {
								Logger.Log ("Unknown mover " + mover);
						}
						// Online moves clear both check markers. A check caused by this move is
						// set afterwards through reportPlayerInCheck.
						Player1.InCheck (false);
						Player2.InCheck (false);
				}
		}

		/// <summary>
		/// Looks players up by server-order name, so it works for either drawn seat. Returns 0 for
		/// a null or unknown name.
		/// </summary>
		private int getTotalTimeForPlayer (string username)
		{
				if (username != null) {
						if (username.Equals (Username1)) {
								return TotalTime1;
						}
						if (username.Equals (Username2)) {
								return TotalTime2;
						}
				}
				return 0;
		}

		/// <summary>
		/// Returns "0" for a null or unknown name, matching the string form of Win1 and Win2.
		/// </summary>
		public string GetWinForPlayer (string username)
		{
				if (username != null) {
						if (username.Equals (Username1)) {
								return Win1;
						}
						if (username.Equals (Username2)) {
								return Win2;
						}
				}
				return "0";
		}

		/// <summary>
		/// firstPlayer picks a side by move order, not by seat, and is matched against each
		/// profile's IsFirstPlayer.
		/// </summary>
		public void ClearPlayerStatus (bool firstPlayer)
		{
				if (Player1.IsFirstPlayer == firstPlayer) {
						Player1.Status.HideAll ();
				} else if (Player2.IsFirstPlayer == firstPlayer) {
						Player2.Status.HideAll ();
				} else {
						Logger.Error ("Cannot find player in ClearPlayerStatus " + firstPlayer);
				}
		}

		public void ShowPlayerStatusThinking (bool firstPlayer)
		{
				if (Player1.IsFirstPlayer == firstPlayer) {
						Player1.Status.ShowThinking ();
				} else if (Player2.IsFirstPlayer == firstPlayer) {
						Player2.Status.ShowThinking ();
				} else {
						Logger.Error ("Cannot find player in ClearPlayerStatus " + firstPlayer);
				}

		}

		/// <summary>
		/// Deferred one frame. A check reported while a move is being applied therefore lands after
		/// FlipClock's InCheck(false) reset instead of being cleared by it.
		/// </summary>
		public void reportPlayerInCheck (bool firstPlayer)
		{
				Root.RootStartCoroutine (postInCheck (firstPlayer));
		}

		private IEnumerator postInCheck (bool firstPlayer)
		{
				yield return 0;
				if (Player1.IsFirstPlayer == firstPlayer) {
						Player1.InCheck (true);
				} else if (Player2.IsFirstPlayer == firstPlayer) {
						Player2.InCheck (true);
				} else {
						Logger.Error ("Cannot find player in check " + firstPlayer);
				}
				if (Constants.SOUND) {
						Sounds.Instance.Check.Play ();
				}
		}

		/// <summary>
		/// Viewers cannot claim. Only one claim is allowed per move, and the count is raised before
		/// the server answers, so a failed request still blocks another claim until the next move.
		/// </summary>
		public void ClaimWin ()
		{
				if (IsViewer) {
						DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("viewer_claim_fail"), "Ok", null);
						return;
				}
				if (claimCount > 0) {
						Toast.Instance.Show (Localization.Get ("already_claim"), 2.0f);
				} else {
						claimCount++;
						NetworkService.GetInstance ().DoClaim (Claim.CLAIM_WIN, delegate(bool err, int code) {
								if (err) {
										if (code == 404) {
												DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("claim_error_404"), "Ok", null);
										} else if (code == 402) {
												DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("claim_error_402"), "Ok", null);
										} else {
												DialogManager.Instance.Dialog1Btn.Show ("error", string.Format (Localization.Get ("claim_error"), code), "Ok", null);
										}
								} else {
										DialogManager.Instance.Dialog1Btn.Show ("information", Localization.Get ("claim_sent"), "Ok", null);
								}
						});
				}
		}

		public void ClaimDraw ()
		{
				if (IsViewer) {
						DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("viewer_claim_fail"), "Ok", null);
						return;
				}
				if (claimCount > 0) {
						Toast.Instance.Show (Localization.Get ("already_claim"), 2.0f);
				} else {
						claimCount++;
						NetworkService.GetInstance ().DoClaim (Claim.CLAIM_DRAW, delegate(bool err, int code) {
								if (err) {
										if (code == 404) {
												DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("claim_error_404"), "Ok", null);
										} else if (code == 402) {
												DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("claim_error_402"), "Ok", null);
										} else {
												DialogManager.Instance.Dialog1Btn.Show ("error", string.Format (Localization.Get ("claim_error"), code), "Ok", null);
										}
								} else {
										DialogManager.Instance.Dialog1Btn.Show ("information", Localization.Get ("claim_sent"), "Ok", null);
								}
						});
				}
		}

		/// <summary>
		/// Same rules as ClaimWin and ClaimDraw, but nothing is shown when the request succeeds.
		/// </summary>
		public void ClaimLose ()
		{
				if (IsViewer) {
						DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("viewer_claim_fail"), "Ok", null);
						return;
				}
				if (claimCount > 0) {
						Toast.Instance.Show (Localization.Get ("already_claim"), 2.0f);
				} else {
						claimCount++;
						NetworkService.GetInstance ().DoClaim (Claim.CLAIM_LOSE, delegate(bool err, int code) {
								if (err) {
										if (code == 404) {
												DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("claim_error_404"), "Ok", null);
										} else if (code == 402) {
												DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("claim_error_402"), "Ok", null);
										} else {
												DialogManager.Instance.Dialog1Btn.Show ("error", string.Format (Localization.Get ("claim_error"), code), "Ok", null);
										}
								}
						});	
				}
		}

		/// <summary>
		/// Viewers get an error. Otherwise the refusal is sent and its result is ignored.
		/// </summary>
		public void RefuseClaim ()
		{
				if (IsViewer) {
						DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("viewer_refuse_claim_fail"), "Ok", null);
						return;
				}
				NetworkService.GetInstance ().RefuseClaim (delegate(bool err, int code) {
				});
		}

		public void HelpClick ()
		{
				DialogManager.Instance.Dialog1Btn.Show ("help", Localization.Get (offlineMode ? "help_game_offline" : "help_game"), "Ok", null);
		}

		// When run in offline mode, the AI (bot logic) will report its move by calling this method
		public void ReportAI_Move (string move)
		{
				// Ignored online. The move is applied one frame later through postAiMove.
				if (offlineMode) {
						Root.RootStartCoroutine (postAiMove (move));
				}
		}

		/// <summary>
		/// Applies the move to the board, plays the sound and passes the turn as if a player had
		/// moved. Skipped if the board was torn down during the wait.
		/// </summary>
		private IEnumerator postAiMove (string move)
		{
				yield return 0;
				if (currentBoard != null) {
						currentBoard.OnPlayerMove (move);
						if (Constants.SOUND) {
								Sounds.Instance.Move.Play ();
						}
						FlipClock (null);
				}
		}

		/// <summary>
		/// result -1 means the side that moved first won, 0 means a draw, and any other value means
		/// the second mover won.
		/// </summary>
		public void ReportOfflineGameOver (int result, GameOverReason reason = GameOverReason.ByCheckMate)
		{
				if (offlineMode) {
						Root.RootStartCoroutine (postOfflineGameOver (result, reason));
				}
		}

		/// <summary>
		/// Waits one frame, then locks input, credits the winner's seat and shows the GameOver
		/// dialog with the updated tally. In PlayerSecond mode, for example, Player2 moves first,
		/// so result -1 credits Player2 and raises offlinePlayer2Score. A draw leaves both scores
		/// unchanged.
		/// </summary>
		private IEnumerator postOfflineGameOver (int result, GameOverReason reason = GameOverReason.ByCheckMate)
		{
				yield return 0;
				if (currentBoard != null) {
						currentBoard.LockInput (true);
				}
				var message = string.Empty;
				if (result == 0) {
						message = String.Format (Localization.Get ("game_over_message_draw"),
								Constants.GetGameOverReasonText (reason), offlinePlayer1Score, offlinePlayer2Score);
						if (Constants.SOUND) {
								Sounds.Instance.Draw.Play ();
						}
				} else {
						var winner = string.Empty;
						if (result == -1) {
								if (Player1.IsFirstPlayer) {
										winner = Player1.Username;
										offlinePlayer1Score++;
								} else {
										winner = Player2.Username;
										offlinePlayer2Score++;
								}
						} else {
								if (Player1.IsFirstPlayer) {
										winner = Player2.Username;
										offlinePlayer2Score++;
								} else {
										winner = Player1.Username;
										offlinePlayer1Score++;
								}
						}
						message = String.Format (Localization.Get ("game_over_message"),
								winner, Constants.GetGameOverReasonText (reason), offlinePlayer1Score, offlinePlayer2Score);
						if (Constants.SOUND) {
								Sounds.Instance.Win.Play ();
						}
				}
				var go = DialogManager.Instance.GameOver;
				go.OfflineMode = offlineMode;
				go.Show ();
				go.SetData ("game_over", message);
		}
}
