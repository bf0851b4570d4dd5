/*
 * Draws a 19 by 19 five-in-a-row board over an AIWrapper engine that holds the game state. Moves
 * from the server or the offline host arrive in OnPlayerMove, are checked and applied to the
 * engine, then drawn by onUpdateBoard, which also reports wins and marks the winning line. Local
 * play takes two taps in ReportBoardClick: the second tap applies the move and sends it through
 * DoMove. Bot replies are coroutines queued in animQueue and started one at a time by Update, and
 * the search itself runs on a thread-pool thread. Show must run before the other calls, since it
 * builds the piece pool, the cell geometry and the engine.
 */
using EldaFen;
using Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class CaroBoard : MonoBehaviour, IBoard {
  public const int NUMBER_OF_ROW = 19;
  public const int NUMBER_OF_COLUMN = 19;
  /// <summary>
  /// Equals 19 * 19; GetIndex numbers the cells as y * 19 + x.
  /// </summary>
  public const int NUMBER_OF_POINTS = 361;

  public GeneralBoard GeneralBoard;
  public UISprite Selected;

  public UISprite LastMove;

  public GameObject HelperUI;
  public GameObject ActivePieces;
  public GameObject PiecePrefab;
  public Transform TopLeft;
  public Transform BottomRight;

  public CaroPiece PendingPiece;

  public GameObject[] WinMarks;

  public UIScrollView BoardScrollView;
  public UIScrollBar Horizontal;
  public UIScrollBar Vertical;

  /// <summary>
  /// Index of the cell tapped once and waiting for a confirming tap; -1 when there is none.
  /// </summary>
  private int selectedIndex = -1;

  private List<CaroPiece> pieces;

  /// <summary>
  /// Set in Show: x and y are the local position of the first cell's centre, and width and height
  /// the span between the first and last cell centres.
  /// </summary>
  private float x;
  private float y;
  private float width;
  private float height;
  private float cellWidth;
  private float cellHeight;

  /// <summary>
  /// Coroutines waiting for Update to start them; only one runs at a time, tracked in currentAnim.
  /// </summary>
  List<IEnumerator> animQueue = new List<IEnumerator>();

  private bool lockInput = false;

  private bool showTapHint = true;
  /// <summary>
  /// Set by onNewGame and onLoadBoard and cleared by the next OnPlayerTurn, so the bot can only
  /// open on the first turn after a fresh board.
  /// </summary>
  private bool justNewGame = false;

  private Coroutine currentAnim;

  private AIWrapper engine;

  void IBoard.OnMatchStart(string state) {
    // Room rules are copied into the game before init or setGameCode, so they apply to new and
    // loaded boards alike; a missing room setting turns both off.
    var game = engine.GetGame();
    var roomSetting = GeneralBoard.RoomSetting;
    game.caroNoBlock = roomSetting?.CaroNoBlock ?? false;
    game.caroStrict5 = roomSetting?.CaroStrict5 ?? false;

    // An empty state starts a new game; anything else is a saved game code to restore.
    if (String.IsNullOrEmpty(state)) {
      engine.init();
      onNewGame();
    } else {
      try {
        engine.setGameCode(state);
        onLoadBoard();
        var lastMove = engine.GetGame().lastMove();
        // A lastMove of -1, -1 means no move has been played yet.
        if (lastMove.x != -1 && lastMove.y != -1) {
          SetLastMoveUI(lastMove.x, lastMove.y);
        }
      } catch {
        Common.Logger.Error("Invalid state F: " + state);
        PanelLoading.GetInstance().ForceReload();
      }
    }
  }

  void IBoard.LockInput(bool _lock) {
    // The mask is hidden whatever the flag is; taps are blocked by ReportBoardClick checking
    // lockInput.
    GeneralBoard.InputMask.SetActive(false);
    this.lockInput = _lock;
  }

  void IBoard.OnEnginePush(string data) {

  }

  void IBoard.OnPlayerMove(string move) {

    // Moves come as "x y"; a missing or non-numeric token throws and is handled by the catch
    // below.
    var moves = move.Split(' ');


    try {
      int x = Int32.Parse(moves[0]);
      int y = Int32.Parse(moves[1]);

      // An illegal move means the client and server disagree, so the game is reloaded rather than
      // drawn.
      if (engine.IsValidMove(x, y)) {
        bool gameOver = engine.doMove(x, y);
        onUpdateBoard(x, y, gameOver);

        centerBoard(x, y);

        // botMoving keeps a second reply from being queued while one is still pending.
        if (Constants.BOT_MODE && !GeneralBoard.IsViewer) {
          if (!botMoving) {
            botMoving = true;
            animQueue.Add(botMove());
          }
        }
      } else {
        Common.Logger.Error("Caro fail to do move from server: " + move);
        PanelLoading.GetInstance().ForceReload();
      }

    } catch {
      Common.Logger.Error("Caro fail to parse move from server: " + move);
      PanelLoading.GetInstance().ForceReload();
    }
  }

  void IBoard.SetFlip(bool flip) {

  }

  void IBoard.OnPlayerTurn(InGameUserMiniProfile player) {
    // Queues a bot move on a computer opponent's turn in offline play, or, in bot mode, when the
    // local player has the first turn after a new or loaded board.
    if (!player.Controllable && GeneralBoard.offlineMode && GeneralBoard.offlineGameMode != OfflineGameMode.P2P ||
        player.Controllable && Constants.BOT_MODE && !GeneralBoard.IsViewer && justNewGame) {
      // The flag is cleared first, so a reply is queued here even if an earlier one left it set.
      botMoving = false;
      if (!botMoving) {
        botMoving = true;
        animQueue.Add(botMove());
      }

    }

    // After this, only a fresh board can trigger the opening bot move again.
    justNewGame = false;



  }
  private void onNewGame() {
    selectedIndex = -1;
    Selected.gameObject.SetActive(false);
    clearAllPieces();
    ClearLastMoveUI();
    justNewGame = true;
  }

  private void onUpdateBoard(int moveX, int moveY, bool gameOver) {
    // The piece is read back from the engine after doMove, so an empty cell draws nothing.
    var piece = engine.getPieceAt(moveX, moveY);
    ClearLastMoveUI();
    if (piece == OXPiece.X_Player) {
      var pointIndex = GetIndex(moveX, moveY);
      var p = obtainPiece();
      p.IsXPiece = true;
      p.SetPositionIndex(GetPositionFromIndex(pointIndex), pointIndex);
      SetLastMoveUI(moveX, moveY);
    } else if (piece == OXPiece.O_Player) {
      var pointIndex = GetIndex(moveX, moveY);
      var p = obtainPiece();
      p.IsXPiece = false;
      p.SetPositionIndex(GetPositionFromIndex(pointIndex), pointIndex);
      SetLastMoveUI(moveX, moveY);
    }

    // Five in a row through the played cell means the mover won: -1 is reported for X and 1 for O.
    // A game over without five in a row is reported as 0.
    if (gameOver) {
      if (engine.GetGame().is5inRow(moveX, moveY)) {
        var g = engine.GetGame();
        var win5 = g.GetWinPoints();
        var piece2 = g.cell(moveX, moveY);

        // The first two winning points give the line direction, e.g. (5,5) and (4,4) give dx 1 and
        // dy 1; the divisions below reduce any step to -1, 0 or 1.
        var dx = win5[0].x - win5[1].x;
        var dy = win5[0].y - win5[1].y;

        GeneralBoard.ReportOfflineGameOver((piece2 == OXPiece.X_Player) ? -1 : 1, GameOverReason.Normal);
        // Hides the last-move marker and any earlier win marks before the new ones are placed.
        ClearLastMoveUI();
        // highlight
        if (dx != 0)
          dx /= Mathf.Abs(dx);
        if (dy != 0)
          dy /= Mathf.Abs(dy);

        // The first walk starts at i = 0, so the played cell gets a mark; the second starts at 1
        // so that cell is not marked twice. Each walk stops at the first cell that does not hold
        // the winner's piece.
        int cursorMark = 0;
        for (int i = 0; i < NUMBER_OF_ROW; i++) {
          var x2 = moveX + i * dx;
          var y2 = moveY + i * dy;

          if (piece2 == g.cell(x2, y2)) {
            WinMarks[cursorMark].SetActive(true);
            WinMarks[cursorMark].transform.localPosition = GetPositionFromIndex(GetIndex(x2, y2));
          } else
            break;

          cursorMark += 1;
        }
        for (int i = 1; i < NUMBER_OF_ROW; i++) {
          var x2 = moveX - i * dx;
          var y2 = moveY - i * dy;

          if (piece2 == g.cell(x2, y2)) {
            WinMarks[cursorMark].SetActive(true);
            WinMarks[cursorMark].transform.localPosition = GetPositionFromIndex(GetIndex(x2, y2));
          } else
            break;
          cursorMark += 1;
        }
      } else {
        GeneralBoard.ReportOfflineGameOver(0, GameOverReason.Normal);
      }
    }
  }

  private void onLoadBoard() {

    clearAllPieces();
    ClearLastMoveUI();
    justNewGame = true;


    // The first array dimension is used as x and the second as y, matching GetIndex(i, j).
    var allCells = engine.GetGame().getCells();
    var width = allCells.GetLength(0);
    var height = allCells.GetLength(1);

    for (int i = 0; i < width; i++) {
      for (int j = 0; j < height; j++) {
        var cell = allCells[i, j];
        if (cell == OXPiece.X_Player) {
          var pointIndex = GetIndex(i, j);
          var p = obtainPiece();
          p.IsXPiece = true;
          p.SetPositionIndex(GetPositionFromIndex(pointIndex), pointIndex);
        } else if (cell == OXPiece.O_Player) {
          var pointIndex = GetIndex(i, j);
          var p = obtainPiece();
          p.IsXPiece = false;
          p.SetPositionIndex(GetPositionFromIndex(pointIndex), pointIndex);
        }
      }
    }

  }

  private void centerBoard(int x, int y) {
    Root.RootStartCoroutine(doCenter(x, y));
  }

  /// <summary>
  /// Moves both scroll bars toward the cell's share of the board in 20 equal steps, one per frame,
  /// then sets the exact values so rounding leaves no drift. The vertical value is inverted: for
  /// cell (9, 4), fx is 9 / 19 ≈ 0.47 and fy is 15 / 19 ≈ 0.79.
  /// </summary>
  IEnumerator doCenter(int x, int y) {
    // Waits one frame before reading the scroll bar values.
    yield return 0;
    var step = 20;

    var fx = x / (float)NUMBER_OF_ROW;
    var fy = (NUMBER_OF_ROW - y) / (float)NUMBER_OF_ROW;

    var diffX = (fx - Horizontal.value) / step;
    var diffY = (fy - Vertical.value) / step;

    for (int i = 0; i < step; i++) {
      Horizontal.value += diffX;
      Vertical.value += diffY;
      yield return 0;
    }

    Horizontal.value = fx;
    Vertical.value = fy;

  }


  public void Hide() {
    gameObject.SetActive(false);
  }

  public void Show() {
    // Any running or queued bot coroutine is dropped, so an old move cannot be played onto the new
    // board; the flag goes with it, so the next opponent move queues a bot reply again.
    if (currentAnim != null)
      Root.RootStopCoroutine(currentAnim);

    currentAnim = null;
    animQueue.Clear();
    botMoving = false;

    gameObject.SetActive(true);
    // The pool, the geometry and the engine are made only on the first Show; later calls reuse
    // them.
    if (pieces == null) {
      int poolSize = 32;
      pieces = new List<CaroPiece>(2 * poolSize);
      for (int i = 0; i < poolSize; i++) {
        var caroPieceObject = NGUITools.AddChild(ActivePieces, PiecePrefab);
        var caroPiece = caroPieceObject.GetComponent<CaroPiece>();

        caroPieceObject.SetActive(false);
        caroPiece.Init(this);
        pieces.Add(caroPiece);
      }

      var topleftPoint = TopLeft.localPosition;
      x = topleftPoint.x;
      y = topleftPoint.y;

      width = BottomRight.localPosition.x - x;
      height = BottomRight.localPosition.y - y;

      // Example: TopLeft x 0 and BottomRight x 380 give cellWidth 20; the half-cell shift makes x
      // 10 and width 360, so column 18 sits at 18 * 20 + 10 = 370.
      cellWidth = width / NUMBER_OF_ROW;
      cellHeight = height / NUMBER_OF_COLUMN;

      x += cellWidth / 2; y += cellHeight / 2;
      width -= cellWidth; height -= cellHeight;

      TopLeft.gameObject.SetActive(false);
      BottomRight.gameObject.SetActive(false);
    }

    if (engine == null) {
      engine = new AIWrapper(NUMBER_OF_ROW, NUMBER_OF_COLUMN);
    }

    ClearLastMoveUI();
    clearAllPieces();



    BoardScrollView.ResetPosition();

    // animation 
    transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
    // The board grows from half size to full size over one second.
    TweenScale.Begin(gameObject, 1, Vector3.one);
  }

  /// <summary>
  /// Reuses the first inactive pooled piece, or adds a new one when every pooled piece is in use;
  /// the pool never shrinks.
  /// </summary>
  private CaroPiece obtainPiece() {
    for (int i = 0; i < pieces.Count; i++) {
      if (pieces[i].gameObject.activeSelf == false) {
        var obj = pieces[i];
        obj.gameObject.SetActive(true);
        return obj;
      }
    }

    var caroPieceObject = NGUITools.AddChild(ActivePieces, PiecePrefab);
    var caroPiece = caroPieceObject.GetComponent<CaroPiece>();

    caroPieceObject.SetActive(true);
    caroPiece.Init(this);
    pieces.Add(caroPiece);

    return caroPiece;

  }

  /// <summary>
  /// Pieces are hidden, not destroyed, so obtainPiece can reuse them.
  /// </summary>
  private void clearAllPieces() {
    for (int i = 0; i < pieces.Count; i++) {
      pieces[i].gameObject.SetActive(false);
    }
  }

  bool botMoving = false;

  /// <summary>
  /// Volatile because the thread-pool work item writes these fields and the coroutine reads them.
  /// </summary>
  private volatile int[] aiMove;
  private volatile bool thinking;
  /// <summary>Counts bot moves, so a search that a new board outlived does not answer the next one.</summary>
  private volatile int botRun;

  IEnumerator botMove() {
    // The result, the wait flag and the run number are reset before the search starts.
    aiMove = null;
    thinking = true;
    int run = ++botRun;

    // Outside offline games against the computer, the defaults of depth 5 and limit 30 are used.
    int depth = 5;
    int timeLimit = 30;
    if (GeneralBoard.offlineMode && GeneralBoard.offlineGameMode != OfflineGameMode.P2P) {
      switch (GeneralBoard.offlineDifficult) {
        case OfflineDifficult.Easy:
          depth = 1;
          timeLimit = 10;
          break;
        case OfflineDifficult.Medium:
          depth = 3;
          timeLimit = 15;
          break;
        case OfflineDifficult.Hard:
          depth = 5;
          timeLimit = 30;
          break;
      }
    }
    yield return new WaitForSeconds(0.1f);
    // The search runs off the main thread; its result is dropped if botRun has moved on, so a
    // stale search cannot answer a later board.
    ThreadPool.QueueUserWorkItem(delegate (object o) {
      var found = engine.getBrainMove(depth, timeLimit);
      if (run != botRun) return;
      aiMove = found;
      thinking = false;
    });

    while (thinking) yield return 0;

    // This is the int overload, so it waits a whole 2 to 7 seconds.
    yield return new WaitForSeconds(UnityEngine.Random.Range(2, 8));
    var move = aiMove;
    if (move != null) {
      // Offline, the move goes to GeneralBoard. Online, it is played as two taps a second apart:
      // the first selects the cell and the second confirms it through ReportBoardClick.
      if (GeneralBoard.offlineMode) {
        GeneralBoard.ReportAI_Move($"{move[0]} {move[1]}");
      } else {
        var pos = GetPositionFromIndex(GetIndex(move[0], move[1]));
        yield return new WaitForSeconds(1);
        ReportBoardClick(pos);
        centerBoard(move[0], move[1]);
        yield return new WaitForSeconds(1);
        ReportBoardClick(pos);
      }
    }

    // Clearing currentAnim lets Update start the next queued coroutine.
    botMoving = false;
    currentAnim = null;

  }

  /// <summary>
  /// Sends the move to the server. On an error, unless the board is inactive or the code is 405,
  /// the player sees an invalid-move dialog and the game reloads.
  /// </summary>
  public void DoMove(string move) {
    GeneralBoard.DoMove(move, (err, code) => {
      if (err) {
        if (gameObject.activeInHierarchy && code != 405) {
          Common.Logger.Error("Do move error F: " + code);

          DialogManager.Instance.Dialog1Btn
            .Show("error", Localization.Get("move_invalid"), "Ok", null);

          if (Constants.SOUND) Sounds.Instance.Wrong.Play();
          PanelLoading.GetInstance().ForceReload();
        }
      }
    });
  }

  private void SetLastMoveUI(int x, int y) {
    LastMove.gameObject.SetActive(true);
    LastMove.transform.localPosition = GetPositionFromIndex(GetIndex(x, y));
  }

  /// <summary>
  /// Also drops any pending selection, the pending piece and the win marks, so a fresh move or
  /// board starts with none.
  /// </summary>
  private void ClearLastMoveUI() {
    LastMove.gameObject.SetActive(false);
    selectedIndex = -1;
    PendingPiece.gameObject.SetActive(false);

    for (int i = 0; i < WinMarks.Length; i++)
      WinMarks[i].SetActive(false);
  }

  /// <summary>
  /// Row 0 sits at y + height, and each later row steps by cellHeight toward y. Example: index 41
  /// gives column 41 % 19 = 3 and row 41 / 19 = 2.
  /// </summary>
  public Vector3 GetPositionFromIndex(int index) {
    var subX = index % NUMBER_OF_ROW;
    var subY = index / NUMBER_OF_ROW;

    var x = subX * cellWidth + this.x;
    var y = this.y + height - subY * cellHeight;

    return new Vector3(x, y, 0);
  }

  /// <summary>
  /// Adds half a cell before the int cast, so a point rounds to the nearest cell centre: with x 10
  /// and cellWidth 20, position.x 29 gives 29 / 20 → column 1, whose centre is at 30. The cast
  /// truncates toward zero, so points slightly before the first row or column still map to 0.
  /// </summary>
  public int GetIndexFromPosition(Vector3 position) {
    var lx = position.x - x + cellWidth / 2;
    var ly = y + height + cellHeight / 2 - position.y;

    int indexX = (int)(lx / cellWidth);
    int indexY = (int)(ly / cellHeight);

    return indexY * NUMBER_OF_ROW + indexX;
  }

  /// <summary>
  /// Same mapping as above, applied to the piece's local position.
  /// </summary>
  public int GetIndexFromPosition(CaroPiece p) {
    var position = p.gameObject.transform.localPosition;

    var lx = position.x - x + cellWidth / 2;
    var ly = y + height + cellHeight / 2 - position.y;

    int indexX = (int)(lx / cellWidth);
    int indexY = (int)(ly / cellHeight);

    return indexY * NUMBER_OF_ROW + indexX;
  }

  public int GetIndexX(int index) {
    return index % NUMBER_OF_ROW;
  }

  public int GetIndexY(int index) {
    return index / NUMBER_OF_ROW;
  }

  public int GetIndex(int indexX, int indexY) {
    return indexY * NUMBER_OF_ROW + indexX;
  }

  /// <summary>
  /// Uses FloorToInt rather than a cast, so positions before the first column or row give -1 and
  /// count as outside.
  /// </summary>
  public bool IsOutSideBoard(CaroPiece p) {
    var position = p.gameObject.transform.localPosition;

    var lx = position.x - x + cellWidth / 2;

    int indexX = Mathf.FloorToInt(lx / cellWidth);

    if (indexX < 0 || indexX >= NUMBER_OF_ROW) return true;

    var ly = y + height + cellHeight / 2 - position.y;

    int indexY = Mathf.FloorToInt(ly / cellHeight);

    if (indexY < 0 || indexY >= NUMBER_OF_COLUMN) return true;

    return false;
  }

  /// <summary>
  /// The first tap on a legal cell shows a half-transparent pending piece for the side to move; a
  /// second tap on the same cell plays it.
  /// </summary>
  public void ReportBoardClick(Vector3 position) {

    if (lockInput) return;

    var index = GetIndexFromPosition(position);

    var x = GetIndexX(index);
    var y = GetIndexY(index);

    if (engine.IsValidMove(x, y)) {
      if (selectedIndex == index) {
        // send 
        lockInput = true;

        var move = string.Format("{0} {1}", x, y);
        // The move is applied and drawn locally before it is sent.
        bool gameOver = engine.doMove(x, y);

        onUpdateBoard(x, y, gameOver);
        DoMove(move);

      } else {
        // update highlight

        var cell = engine.GetGame().player();

        selectedIndex = index;
        PendingPiece.gameObject.SetActive(true);
        PendingPiece.SetPositionIndex(GetPositionFromIndex(index), index);
        PendingPiece.IsXPiece = (cell == OXPiece.X_Player);
        PendingPiece.SetPending(true);

        // The hint is shown once per board instance.
        if (showTapHint) {
          showTapHint = false;
          Toast.Instance.Show(Localization.Get("tap_again_to_confirm_move"), 2f);
        }


      }

    } else {
      Common.Logger.Log("invalid click " + x + " " + y);
      if (Constants.SOUND) Sounds.Instance.Wrong.Play();
    }
  }

  /// <summary>
  /// Starts the next queued coroutine only when none is running; botMove clears currentAnim when it
  /// finishes.
  /// </summary>
  private void Update() {
    if (animQueue.Count > 0) {
      if (currentAnim == null) {
        currentAnim = Root.RootStartCoroutine(animQueue[0]);
        animQueue.RemoveAt(0);
      }
    }
  }

  public void SetUpOffline() {
    if (GeneralBoard.offlineMode) {

    }
  }
}
