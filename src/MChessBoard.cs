/*
 * Shows a ten-row, nine-column board game on an NGUI widget tree and keeps it in step with an
 * EngineCoUp instance that holds the rules and the position. Show builds the pooled pieces, move
 * markers, board geometry and engine once. After that, IBoard calls from the match (start, server
 * pushes, player moves, flip, input lock) update the engine and queue visual coroutines. Update
 * runs those coroutines one at a time from animQueue, and each queued coroutine ends by clearing
 * currentAnim so the next one can start. Local clicks go through PieceClicked and then
 * PossibleMoveClicked, which checks the move with the engine before sending it through
 * GeneralBoard.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MCommon;
using SimpleJSON;

public class MChessBoard : MonoBehaviour, IBoard {
	public const int NUMBER_OF_ROW = 10;
	public const int NUMBER_OF_COLUMN = 9;
	/// <summary>
	/// Squares are numbered row by row as index = row * 9 + column, giving 0..89; for example
	/// column 3, row 2 is index 21.
	/// </summary>
	public const int NUMBER_OF_POINTS = NUMBER_OF_ROW * NUMBER_OF_COLUMN;

	public GeneralBoard GeneralBoard;
	public UISprite Selected;
	public UISprite LastMove, CurrentMove;
	public GameObject HelperUI;
	public GameObject ActivePieces;
	public GameObject PossibleMovesPrefab;
	public GameObject PiecePrefab;
	public Transform TopLeft;
	public Transform BottomRight;
	public UIGrid CapturedRedGrid;
	public UIGrid CapturedBlackGrid;

	/// <summary>
	/// Pools created once in Show: 17 move markers and 32 pieces, where an inactive GameObject
	/// marks a free slot.
	/// </summary>
	private MChessPossibleMove[] possibleMoves;
	private MChessPiece[] pieces;
	/// <summary>
	/// Board index of the clicked piece, or -1 when nothing is selected.
	/// </summary>
	private int selectedIndex = -1;

	/// <summary>
	/// Board geometry in local space, read from TopLeft and BottomRight in Show: x, y is the
	/// top-left corner, and width, height are the signed spans to the bottom-right corner.
	/// </summary>
	private float x, y;
	private float width, height;
	private float cellWidth, cellHeight;

	private bool flip = false;
	/// <summary>
	/// Coroutine now running from animQueue; while it is non-null, Update starts nothing new and
	/// both click handlers ignore input.
	/// </summary>
	private Coroutine currentAnim;
	private List<IEnumerator> animQueue = new List<IEnumerator>();

	private EngineCoUp engine;

	/// <summary>
	/// Set by AnimatePiece when a move takes a piece; read and cleared by animCapturedTurnPiece,
	/// which runs later in the same queue.
	/// </summary>
	private MChessPiece justCapturedPiece = null;
	/// <summary>
	/// Set by IBoard.LockInput and by PossibleMoveClicked after a move is sent; only
	/// IBoard.LockInput clears it.
	/// </summary>
	private bool lockInput = false;

	/// <summary>
	/// An empty state starts a fresh game in the engine. Otherwise the saved state is loaded, and
	/// postLoadState later asks the server for the captured pieces and the last move. Any exception
	/// from LoadState or newGame logs the state and forces a full reload.
	/// </summary>
	void IBoard.OnMatchStart(string state) {
		if (string.IsNullOrEmpty(state)) {
			engine.DoCommand("start");
			newGame();
		} else {
			try {
				engine.LoadState(state);
				newGame();
				Root.RootStartCoroutine(postLoadState());
			} catch {
				Logger.Error("Invalid state MC: " + state);
				PanelLoading.GetInstance().ForceReload();
			}
		}
	}

	void IBoard.LockInput(bool _lock) {
		lockInput = _lock;
		GeneralBoard.InputMask.SetActive(_lock);
	}

	/// <summary>
	/// Applies a server push that changes piece identities. The data is three characters (new id, x
	/// digit, y digit) or four (a captured id first, then the same three), with "-" meaning none.
	/// The engine board is updated at once, while the sprite changes are queued so they run after
	/// any pending move animation.
	/// </summary>
	void IBoard.OnEnginePush(string data) {
		char[] arr = data.ToCharArray();
		string pCaptured = "-";
		string pNew = "-";
		int x = 0;
		int y = 0;
		// No captured piece
		if (arr.Length == 3) {
			pNew = arr[0].ToString();
			x = int.Parse(arr[1].ToString());
			y = int.Parse(arr[2].ToString());
		} else {
			pCaptured = arr[0].ToString();
			pNew = arr[1].ToString();
			x = int.Parse(arr[2].ToString());
			y = int.Parse(arr[3].ToString());
		}

		// Remove captured piece
		if (!pCaptured.Equals("-")) {
			// Remove piece at captured position
			engine.GetBoard().RemovePieceAtXY(x, y);
			// Captured captured piece
			capturedTurnPiece(pCaptured);
		}

		// Change turn piece
		if (!pNew.Equals("-")) {
			// Change piece at position
			engine.GetBoard().UpdatePieceById(pNew, x, y);
			// Turn animation + Change selected sprite
			turnPiece(x, y, pNew);
		}

		// Turn Check info
		checkInCheck();
	}

	/// <summary>
	/// Applies a move pushed by the server to the local engine. If the engine rejects it, the state
	/// is logged and the panel reloads. The catch still logs the move and reloads if reading the
	/// state throws.
	/// </summary>
	void IBoard.OnPlayerMove(string move) {
		if (engine.DoCommand(move).Equals(CommandMessage.ERROR)) {
			try {
				string state = engine.GetState();
				Logger.Error("Server push invalid move MC? " + move + " state " + state);
				PanelLoading.GetInstance().ForceReload();
			} catch (System.Exception e) {
				Logger.Error("Server push invalid move MC? " + move);
				Logger.LogException(e);
				PanelLoading.GetInstance().ForceReload();
			}
		}
	}

	/// <summary>
	/// Mirrors the board vertically by negating its Y scale, then gives each marker and piece a Y
	/// scale of -1 so its sprite is turned back upright inside the mirrored parent. obtainPiece and
	/// capturePiece apply the same scale to pieces placed later.
	/// </summary>
	void IBoard.SetFlip(bool flip) {
		Vector3 scale = new Vector3(1f, flip ? -1 : 1, 1f);
		var scaleBoard = transform.localScale;
		scaleBoard.y = (flip ? -1 : 1) * Mathf.Abs(scaleBoard.y);
		transform.localScale = scaleBoard;

		for (int i = 0, cnt = possibleMoves.Length; i < cnt; i++) {
			possibleMoves[i].transform.localScale = scale;
		}
		for (int i = 0, cnt = pieces.Length; i < cnt; i++) {
			pieces[i].transform.localScale = scale;
		}

		this.flip = flip;
	}

	void IBoard.OnPlayerTurn(InGameUserMiniProfile player) {
	}

	/// <summary>
	/// Resets the selection and highlights, then queues AnimateStart, which lays out pieces from
	/// the engine board when its turn in the queue comes.
	/// </summary>
	private void newGame() {
		selectedIndex = -1;
		Selected.gameObject.SetActive(false);
		ClearAllPossibleMove();
		ClearLastMoveUI();

		animQueue.Add(AnimateStart(engine.GetBoard()));
	}

	/// <summary>
	/// Registered in Show as the engine's move callback. Coordinates become indices now, but the
	/// animation is queued; the check status is updated straight away from the engine.
	/// </summary>
	private void moveCallback(int fx, int fy, int tx, int ty) {
		selectedIndex = -1;
		Selected.gameObject.SetActive(false);

		int fromIndex = GetIndex(fx, fy);
		int toIndex = GetIndex(tx, ty);
		animQueue.Add(AnimatePiece(fx, fy, tx, ty, fromIndex, toIndex));
		checkInCheck();
	}

	/// <summary>
	/// Looks at the side to move: if it is in check the board reports it, otherwise that side's
	/// status is reset to thinking.
	/// </summary>
	private void checkInCheck() {
		bool isRed = this.engine.GetController().GetTurn() == PieceColor.RED;
		if (this.engine.GetController().InCheck()) {
			this.GeneralBoard.reportPlayerInCheck(isRed);
		} else {
			this.GeneralBoard.ClearPlayerStatus(isRed);
			this.GeneralBoard.ShowPlayerStatusThinking(isRed);
		}
	}

	private void turnPiece(int x, int y, string pId) {
		animQueue.Add(animTurnPiece(x, y, pId));
	}

	private void capturedTurnPiece(string pId) {
		animQueue.Add(animCapturedTurnPiece(pId));
	}

	/// <summary>
	/// Clears the board and waits two frames. It then takes a pooled piece for every occupied
	/// square and tweens it in from a random square.
	/// </summary>
	IEnumerator AnimateStart(Board board) {
		ClearLastMoveUI();
		ClearAllPossibleMove();
		clearAllPieces();

		yield return 0;
		yield return 0;
		
		for (int i = 0; i < NUMBER_OF_POINTS; i++) {
			int x = GetIndexX(i);
			int y = GetIndexY(i);
			Piece piece = board.GetPiece(x, y);

			if (piece != null) {
				MChessPiece p = obtainPiece();
				p.SetPieceType(piece.GetPieceId());
				int randomPosIndex = Random.Range(0, NUMBER_OF_POINTS);
				// A random start equal to the target would give no motion, so the mirrored index
				// is used instead. For i = 0 this is 89, and because 90 is even it never equals i.
				if (randomPosIndex == i) {
					randomPosIndex = NUMBER_OF_POINTS - i - 1;
					if (randomPosIndex >= NUMBER_OF_POINTS) {
						randomPosIndex = NUMBER_OF_POINTS - 1;
					} else if (randomPosIndex < 0) {
						randomPosIndex = 0;
					}
				}
				p.SetPositionIndex(GetPositionFromIndex(randomPosIndex), randomPosIndex);
				p.AnimatePiecePositionIndex(GetPositionFromIndex(i), i, true);
			}
		}

		yield return 0;
		// 0.6 s is longer than START_ANIM_DURATION (0.5 s), so all entry tweens end before the
		// queue moves on.
		yield return new WaitForSeconds(0.6f);
		currentAnim = null;
	}

	/// <summary>
	/// Finds the moving piece at fromIndex and any piece at toIndex among active, uncaptured
	/// pieces. It raises the mover above the others, tweens it, and after ANIM_DURATION drops it
	/// back and marks the last move. A piece found at the target is captured, the grids are laid
	/// out one frame later, and that piece is kept in justCapturedPiece for a following
	/// animCapturedTurnPiece.
	/// </summary>
	IEnumerator AnimatePiece(int fx, int fy, int tx, int ty, int fromIndex, int toIndex) {
		MChessPiece fromP = null;
		MChessPiece toP = null;

		for (int i = 0, n = pieces.Length; i < n; i++) {
			MChessPiece p = pieces[i];
			if (p.gameObject.activeSelf && !p.Captured) {
				if (p.Index == fromIndex) {
					fromP = p;
				} else if (p.Index == toIndex) {
					toP = p;
				}
			}
			if (fromP != null && toP != null) {
				break;
			}
		}
		yield return 0;
		if (fromP != null) {
			fromP.Float();
			fromP.AnimatePiecePositionIndex(GetPositionFromIndex(toIndex), toIndex);
			yield return new WaitForSeconds(MChessPiece.ANIM_DURATION);
			fromP.UnFloat();
			SetLastMoveUI(fx, fy, tx, ty);

			if (toP != null) {
				capturePiece(toP);
				yield return 0;
				CapturedBlackGrid.Reposition();
				CapturedRedGrid.Reposition();
				justCapturedPiece = toP;
			}

		} else {
			Logger.Log("Piece is null " + fromIndex);
		}
		currentAnim = null;
	}

	/// <summary>
	/// Moves a piece into the captured grid of its own colour. It gets the captured depth and the
	/// Captured flag, so OnClick ignores it, and its Y scale is reset for the current flip.
	/// </summary>
	private void capturePiece(MChessPiece toP) {
		Transform piece = toP.transform;
		toP.CapturedDepth();
		piece.parent = toP.IsRedPiece() ? this.CapturedRedGrid.transform : this.CapturedBlackGrid.transform;
		Vector3 scale = new Vector3(1f, flip ? -1 : 1, 1f);
		piece.localScale = scale;
		if (Constants.SOUND) {
			Sounds.Instance.Captured.Play();
		}
	}

	/// <summary>
	/// One frame later, changes the sprite of the active, uncaptured piece at (x, y) to the new id;
	/// if no piece is there, it only logs.
	/// </summary>
	IEnumerator animTurnPiece(int x, int y, string pId) {
		yield return 0;
		MChessPiece P = null;
		int index = GetIndex(x, y);
		for (int i = 0, n = pieces.Length; i < n; i++) {
			MChessPiece p = pieces[i];
			if (p.gameObject.activeSelf && !p.Captured && p.Index == index) {
				P = p;
				break;
			}
		}
		if (P != null) {
			P.SetPieceType(pId);
		} else {
			Logger.Log("Piece not found");
		}
		currentAnim = null;
	}

	/// <summary>
	/// Reveals the id of the piece taken by the preceding AnimatePiece, but only while that piece
	/// still has an empty type. When the room hides captured pieces and debug logging is off, a
	/// viewer gets no change. A player only gets it if the piece is red on a flipped board or black
	/// on an unflipped one.
	/// </summary>
	private IEnumerator animCapturedTurnPiece(string pId) {
		yield return 0;
		MChessPiece P = justCapturedPiece;
		if (!Logger.DEBUG && this.GeneralBoard.RoomSetting != null && this.GeneralBoard.RoomSetting.HideCapturedPiece) {
			if (!this.GeneralBoard.IsViewer && P != null && P.IsEmptyPiece()) {
				if ((flip && P.IsRedPiece()) || (!flip && P.IsBlackPiece())) {
					P.SetPieceType(pId);
				}
			}
		} else {
			if (P != null && P.IsEmptyPiece()) {
				P.SetPieceType(pId);
			} else {
				Logger.Log("Piece captured not found");
			}
		}
		// Cleared on every path so a later capture push cannot reuse a stale piece.
		justCapturedPiece = null;
		currentAnim = null;
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Stops and drops any pending animation. On the first call it builds the marker pool, board
	/// geometry, piece pool and engine; every call ends with an empty board.
	/// </summary>
	public void Show() {
		if (currentAnim != null) {
			Root.RootStopCoroutine(currentAnim);
		}
		currentAnim = null;
		animQueue.Clear();
		gameObject.SetActive(true);
		if (possibleMoves == null) {
			// At most 17 move targets can be shown at once.
			int cnt = 17;
			possibleMoves = new MChessPossibleMove[cnt];
			for (int i = 0; i < cnt; i++) {
				GameObject p = NGUITools.AddChild(HelperUI, PossibleMovesPrefab);
				MChessPossibleMove pm = p.GetComponent<MChessPossibleMove>();
				pm.Board = this;
				p.SetActive(false);
				possibleMoves[i] = pm;
			}
			Vector3 topLeft = TopLeft.localPosition;
			x = topLeft.x;
			y = topLeft.y;
			width = BottomRight.localPosition.x - x;
			height = BottomRight.localPosition.y - y;
			// Nine columns have eight gaps and ten rows have nine, so the spans are divided by 8
			// and 9.
			cellWidth = width / 8;
			cellHeight = height / 9;

			TopLeft.gameObject.SetActive(false);
			BottomRight.gameObject.SetActive(false);
		}


		if (pieces == null) {
			int cnt = 32;
			pieces = new MChessPiece[cnt];
			for (int i = 0; i < cnt; i++) {
				GameObject go = NGUITools.AddChild(ActivePieces, PiecePrefab);
				MChessPiece p = go.GetComponent<MChessPiece>();
				go.SetActive(false);
				p.Init(this);
				pieces[i] = p;
			}
		}

		if (engine == null) {
			engine = new EngineCoUp();
			engine.SetCallbackMove(moveCallback);
		}

		ClearLastMoveUI();
		ClearAllPossibleMove();
		clearAllPieces();
	}

	/// <summary>
	/// Returns the first inactive pooled piece, activated at normal depth with the current flip
	/// scale, or null when all 32 are in use.
	/// </summary>
	private MChessPiece obtainPiece() {
		for (int i = 0, n = pieces.Length; i < n; i++) {
			if (!pieces[i].gameObject.activeSelf) {
				MChessPiece P = pieces[i];
				P.gameObject.SetActive(true);
				P.UnFloat();

				Vector3 scale = new Vector3(1f, flip ? -1 : 1, 1f);
				P.transform.localScale = scale;

				return P;
			}
		}
		return null;
	}

	/// <summary>
	/// Moves pieces out of the captured grids back under ActivePieces with unit scale, then
	/// deactivates every pooled piece so all are free again.
	/// </summary>
	private void clearAllPieces() {
		Transform mask = this.ActivePieces.transform;
		foreach (MChessPiece p in this.CapturedRedGrid.GetComponentsInChildren<MChessPiece>()) {
			Transform piece = p.transform;
			piece.parent = mask;
			piece.localScale = Vector3.one;
		}
		foreach (MChessPiece p in this.CapturedBlackGrid.GetComponentsInChildren<MChessPiece>()) {
			Transform piece = p.transform;
			piece.parent = mask;
			piece.localScale = Vector3.one;
		}
		for (int i = 0, n = pieces.Length; i < n; i++) {
			pieces[i].UnFloat();
			pieces[i].gameObject.SetActive(false);
		}
	}

	private MChessPossibleMove obtainPossibleMove() {
		for (int i = 0, n = possibleMoves.Length; i < n; i++) {
			if (!possibleMoves[i].gameObject.activeSelf) {
				MChessPossibleMove P = possibleMoves[i];
				P.gameObject.SetActive(true);
				return P;
			}
		}
		return null;
	}

	private void ClearAllPossibleMove() {
		for (int i = 0, n = possibleMoves.Length; i < n; i++) {
			possibleMoves[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Two frames pass before the requests are sent. The replies arrive later in the callbacks,
	/// which add captured pieces and the last-move marks to the board that newGame queued.
	/// </summary>
	private IEnumerator postLoadState() {
		yield return 0;
		yield return 0;
		// No eaten
		string option = "0";
		// Add eaten piece after spawn pieces
		if (!Logger.DEBUG && this.GeneralBoard.RoomSetting != null && this.GeneralBoard.RoomSetting.HideCapturedPiece) {
			// When captured pieces are hidden, the option tells the server who is asking: -1 for a
			// viewer, 1 for a flipped board, 2 otherwise. 0 is sent when nothing is hidden.
			if (this.GeneralBoard.IsViewer) {
				option = "-1";
			} else if (flip) {
				option = "1";
			} else {
				option = "2";
			}
		}
		NetworkService.GetInstance().SendCommand(
			"eaten " + option, (err, code, data) => {
				if (!err) {
					string eaten = (string)data ["data"];
					if (!string.IsNullOrEmpty(eaten)) {
						// Each character of the reply is one captured piece code, placed straight
						// into its colour's grid; it is skipped if the pool is exhausted.
						for (int i = 0, n = eaten.Length; i < n; i++) {
							string p = eaten.Substring(i, 1);
							MChessPiece P = obtainPiece();
							if (P != null) {
								P.SetPieceType(p);
								capturePiece(P);
							}
						}
						CapturedBlackGrid.Reposition();
						CapturedRedGrid.Reposition();
					}
				}
			}
		);
		NetworkService.GetInstance().SendCommand(
			"lmove", (err, code, data) => {
				if (!err) {
					string lmove = (string)data ["data"];
					int fx, fy, tx, ty;
					// The reply must be exactly four digits fx, fy, tx, ty; for example "1112"
					// marks (1,1) to (1,2).
					if (!string.IsNullOrEmpty(lmove) && lmove.Length == 4 &&
					    int.TryParse(lmove.Substring(0, 1), out fx) &&
					    int.TryParse(lmove.Substring(1, 1), out fy) &&
					    int.TryParse(lmove.Substring(2, 1), out tx) &&
					    int.TryParse(lmove.Substring(3, 1), out ty)
					) {
						SetLastMoveUI(fx, fy, tx, ty);
					}
				}
			}
		);
	}

	/// <summary>
	/// Sends the move through GeneralBoard. On an error other than code 405, and only while this
	/// board is active, it logs the engine state, shows an invalid-move dialog, plays a sound and
	/// forces a reload.
	/// </summary>
	public void DoMove(string move) {
		GeneralBoard.DoMove(move, (err, code) => {
			if (err && gameObject.activeInHierarchy && code != 405) {
				try {
					string state = engine.GetState();
					Logger.Error("Do move error MC: " + code + " state " + state);
				} catch (System.Exception e) {
					Logger.Error("Do move error MC: " + code);
					Logger.LogException(e);
				}
				DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("move_invalid"), "Ok", null);
				if (Constants.SOUND) {
					Sounds.Instance.Wrong.Play();
				}
				PanelLoading.GetInstance().ForceReload();
			}
		});
	}

	private void SetLastMoveUI(int fx, int fy, int tx, int ty) {
		LastMove.gameObject.SetActive(true);
		LastMove.transform.localPosition = GetPositionFromIndex(GetIndex(fx, fy));
		CurrentMove.gameObject.SetActive(true);
		CurrentMove.transform.localPosition = GetPositionFromIndex(GetIndex(tx, ty));
	}

	private void ClearLastMoveUI() {
		LastMove.gameObject.SetActive(false);
		CurrentMove.gameObject.SetActive(false);
	}

	/// <summary>
	/// Column times cellWidth is measured from x, and rows are counted from y + height. With
	/// TopLeft at (0, 0) and BottomRight at (400, -450), cells are 50 by -50. Index 10 (column 1,
	/// row 1) then gives (50, -450 + 50) = (50, -400), and row 0 lies on the BottomRight line.
	/// </summary>
	public Vector3 GetPositionFromIndex(int index) {
		float posX = (index % NUMBER_OF_COLUMN) * cellWidth + x;
		float posY = y + height - (index / NUMBER_OF_COLUMN) * cellHeight;
		return new Vector3(posX, posY);
	}

	/// <summary>
	/// Adds half a cell before truncating so a position snaps to the nearest point; (50, -400) in
	/// the example above maps back to index 10. The int cast rounds toward zero, unlike the
	/// FloorToInt in IsOutSideBoard.
	/// </summary>
	public int GetIndexFromPosition(MChessPiece p) {
		Vector3 pos = p.gameObject.transform.localPosition;
		int posX = (int)((pos.x - x + cellWidth / 2) / cellWidth);
		int posY = (int)((y + height + cellHeight / 2 - pos.y) / cellHeight);
		return posY * NUMBER_OF_COLUMN + posX;
	}

	public int GetIndexX(int index) {
		return index % NUMBER_OF_COLUMN;
	}

	public int GetIndexY(int index) {
		return index / NUMBER_OF_COLUMN;
	}

	public int GetIndex(int indexX, int indexY) {
		return indexY * NUMBER_OF_COLUMN + indexX;
	}

	/// <summary>
	/// FloorToInt keeps slightly negative results negative, so a piece more than half a cell past
	/// any edge is reported outside.
	/// </summary>
	public bool IsOutSideBoard(MChessPiece p) {
		Vector3 pos = p.gameObject.transform.localPosition;
		int posX = Mathf.FloorToInt((pos.x - x + cellWidth / 2) / cellWidth);
		if (posX < 0 || posX >= NUMBER_OF_COLUMN) {
			return true;
		}
		int posY = Mathf.FloorToInt((y + height + cellHeight / 2 - pos.y) / cellHeight);
		if (posY < 0 || posY >= NUMBER_OF_ROW) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Ignored while an animation runs, while input is locked, and when the same piece is clicked
	/// again. Otherwise the engine's moves for that square fill the marker pool, and the selection
	/// sprite appears only if there is at least one. selectedIndex is kept even when there are
	/// none.
	/// </summary>
	public void PieceClicked(int index) {
		if (currentAnim != null || lockInput) {
			return;
		}
		if (selectedIndex != index) {
			selectedIndex = index;
			List<int[]> points = engine.GetPossibleMoves(GetIndexX(index), GetIndexY(index));
			ClearAllPossibleMove();
			Selected.gameObject.SetActive(false);
			if (points != null && points.Count > 0) {
				Selected.gameObject.SetActive(true);
				Selected.transform.localPosition = GetPositionFromIndex(index);
				for (int i = 0, cnt = points.Count; i < cnt; i++) {
					int itmIndex = GetIndex(points[i][0], points[i][1]);
					Vector3 pos = GetPositionFromIndex(itmIndex);
					MChessPossibleMove move = obtainPossibleMove();
					move.transform.localPosition = pos;
					move.Index = itmIndex;
				}
			}
		}
	}

	/// <summary>
	/// Builds a command such as "move 11 12" (index 10 to 19) and checks it with the engine first.
	/// If the engine accepts it, input is locked and the move goes to the server; otherwise a sound
	/// plays. The selection and markers are cleared whenever the click is not ignored.
	/// </summary>
	public void PossibleMoveClicked(int index) {
		if (currentAnim != null || lockInput) {
			return;
		}
		if (selectedIndex != -1) {
			int fx = GetIndexX(selectedIndex);
			int fy = GetIndexY(selectedIndex);
			int tx = GetIndexX(index);
			int ty = GetIndexY(index);

			string move = string.Format("move {0}{1} {2}{3}", fx, fy, tx, ty);
			if (!engine.DoCommand(move).Equals(CommandMessage.ERROR)) {
				lockInput = true;
				DoMove(move);
			} else {
				try {
					string state = engine.GetState();
					Logger.Error("Invalid move MC? " + selectedIndex + " " + index + " state " + state);
				} catch (System.Exception e) {
					Logger.Error("Invalid move MC? " + selectedIndex + " " + index);
					Logger.LogException(e);
				}
				if (Constants.SOUND) {
					Sounds.Instance.Wrong.Play();
				}
			}
		}

		ClearAllPossibleMove();
		selectedIndex = -1;
	}

	/// <summary>
	/// Starts at most one queued coroutine per frame, and only after the running one has cleared
	/// currentAnim, so animations play strictly in queue order.
	/// </summary>
	void Update() {
		if (animQueue.Count > 0 && currentAnim == null) {
			currentAnim = Root.RootStartCoroutine(animQueue[0]);
			animQueue.RemoveAt(0);
		}
	}
}
