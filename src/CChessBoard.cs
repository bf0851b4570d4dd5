/*
 * Renders a 9-by-10 xiangqi board driven by a chess engine, and turns clicks into moves. Engine
 * callbacks (updateBoard, reportHintMove) and bot requests do not touch the view directly. Instead
 * they append coroutines to animQueue, and Update starts them one at a time; each coroutine clears
 * currentAnim when done so the next one can begin. A local move runs through PieceClicked, which
 * asks the engine for targets and shows pooled markers, then PossibleMoveClicked, which applies
 * the move to the engine and sends it through GeneralBoard. Server moves enter through
 * OnPlayerMove, and AI moves are requested with engine.requestHint and answered in reportHintMove.
 * Show has to run first, because it builds the piece and marker pools, measures the grid and
 * creates the engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CSharpCChessEngine;
using UnityEngine;

public class CChessBoard : MonoBehaviour, IEngineCallBack, IBoard
{
    public const int NUMBER_OF_ROW = 10;
    public const int NUMBER_OF_COLUMN = 9;
    /// <summary>
    /// 90 board points, indexed as row * 9 + column; GetIndex, GetIndexX and GetIndexY all use this
    /// layout.
    /// </summary>
    public const int NUMBER_OF_POINTS = NUMBER_OF_ROW * NUMBER_OF_COLUMN;
    public GeneralBoard GeneralBoard;
    public UISprite Selected;
    public UISprite LastMove;
    public UISprite CurrentMove;
    public GameObject HelperUI;
    public GameObject ActivePieces;
    public GameObject PossibleMovesPrefab;
    public GameObject PiecePrefab;
    public Transform TopLeft;
    public Transform BottomRight;
    public UIGrid CapturedRedGrid;
    public UIGrid CapturedBlackGrid;
    /// <summary>
    /// Pool of 17 target markers, created once in Show and handed out by obtainPossibleMove.
    /// </summary>
    private CChessPossibleMove[] possibleMoves;
    /// <summary>
    /// Pool of 32 piece views, created once in Show and reused by obtainPiece.
    /// </summary>
    private CChessPiece[] pieces;
    /// <summary>
    /// -1 means no piece is selected; PieceClicked sets it, while PossibleMoveClicked and
    /// updateBoard reset it.
    /// </summary>
    private int selectedIndex = -1;
    /// <summary>
    /// Grid geometry in board-local units, measured once in Show from the TopLeft and BottomRight
    /// markers.
    /// </summary>
    private float x, y, width, height, cellWidth, cellHeight;
    /// <summary>
    /// Scratch Move used to encode coordinates into the int move form and to decode it back; it
    /// holds no state between calls.
    /// </summary>
    private Move tempMove = new Move();
    private bool redMove;
    private bool flip = false;
    /// <summary>
    /// Set by updateBoard when a new game is laid out; OnPlayerTurn reads it once and then clears
    /// it.
    /// </summary>
    private bool justNewGame;
    /// <summary>
    /// FIFO of pending coroutines; Update starts the head only while currentAnim is null.
    /// </summary>
    private List<IEnumerator> animQueue = new List<IEnumerator>();
    private bool lockInput;
    private IEngineApi engine;
    /// <summary>
    /// The queued coroutine that is running, or null when idle; each queued coroutine clears it
    /// itself, and clicks are refused while it is set.
    /// </summary>
    private Coroutine currentAnim;

    /// <summary>
    /// True while a hint request is outstanding; reportHintMove ignores hints that arrive while it
    /// is false.
    /// </summary>
    private bool botMoving;
    
    void IEngineCallBack.reportGameOver(int gameState)
    {
        GeneralBoard.ReportOfflineGameOver(gameState, GameOverReason.Normal);
    }

    void IEngineCallBack.reportHintMove(int fx, int fy, int tx, int ty)
    {
        if (botMoving)
        {
            // Cleared before handling, so a repeated report for the same request is dropped.
            botMoving = false;
            // Offline, the hint is passed on as the AI's move in its int encoding as text;
            // otherwise it is replayed as two clicks, so it follows the same path as a player's
            // move.
            if (GeneralBoard.offlineMode)
            {
                this.tempMove.set(fx, fy, tx, ty);
                int move = this.tempMove.getMove();
                GeneralBoard.ReportAI_Move(move.ToString());
            }
            else
            {
                animQueue.Add(simulateBotMove(fx, fy, tx, ty));
            }
        }
    }

    void IEngineCallBack.reportResponse(int resp)
    {
        // there is not much game logic that use this....
    }


    void IEngineCallBack.updateBoard(int moveNum, bool redMove, int[] board,
                Move lastMove, Move redoMove, Move undoMove)
    {
        if (engine.inCheck())
        {
            GeneralBoard.reportPlayerInCheck(redMove);
        }
        this.selectedIndex = -1;
        Selected.gameObject.SetActive(false);
        this.redMove = redMove;
        // A null lastMove is taken as a fresh game, so the whole board is laid out; otherwise only
        // the last move is animated. Both are queued behind any animation already playing.
        if (lastMove == null)
        {
            justNewGame = true;

            animQueue.Add(AnimateStart(board));
        }
        else
        {
            int fromIndex = GetIndex(lastMove.fx, lastMove.fy);
            int toIndex = GetIndex(lastMove.tx, lastMove.ty);
            
            animQueue.Add(AnimatePiece(lastMove.getMove(), fromIndex, toIndex));
        }
    }

    void IBoard.OnMatchStart(string state)
    {
        engine.setGameMode(EngineConstant.GAME_MODE_2P);
        // new match
        if (string.IsNullOrEmpty(state))
        {
            engine.newGame();
        }
        else
        {
            try
            {
                engine.loadGame(state);
            }
            catch
            {
                Logger.Error("Invalid state CC: " + state);
                PanelLoading.GetInstance().ForceReload();
            }
        }
    }

    void IBoard.LockInput(bool _lock)
    {
        // The flag blocks PieceClicked and PossibleMoveClicked, while the mask blocks the rest of
        // the UI.
        lockInput = _lock;
        GeneralBoard.InputMask.SetActive(_lock);
    }

    void IBoard.OnEnginePush(string data)
    {
    }

    void IBoard.OnPlayerMove(string move)
    {
        int imove = -1;
        // Server moves arrive as the int move encoding in text; an unparsable or illegal move
        // makes the client reload to resync.
        if (int.TryParse(move, out imove))
        {
            if (engine.isValidMove(imove))
            {
                engine.makeMove(imove);
                // In bot mode the opponent's move is answered by queuing a bot reply, unless this
                // client is a viewer or a reply is already pending.
                if (Constants.BOT_MODE && !GeneralBoard.IsViewer && !botMoving)
                {
                    botMoving = true;
                    animQueue.Add(botMove());
                }
            }
            else
            {
                tempMove.set(imove);
                Logger.Error("Server push invalid move CC? " + tempMove.toString());
                PanelLoading.GetInstance().ForceReload();
            }
        }
        else
        {
            Logger.Error("Cannot parse server move CC " + move);
            PanelLoading.GetInstance().ForceReload();
        }
    }

    void IBoard.SetFlip(bool flip)
    {
        // Negates the board's Y scale and gives each child the inverse, so sprites stay upright.
        // Example: board scale y 2 becomes -2 and each piece gets -1, so pieces end up at +2 in
        // the world.
        Vector3 scaleChildInverseParent = new Vector3(1, flip ? -1 : 1, 1);
        Vector3 lt = this.transform.localScale;
        lt.y = (flip ? -1 : 1) * Mathf.Abs(lt.y);
        this.transform.localScale = lt;

        for (int i = 0, imax = possibleMoves.Length; i < imax; i++)
        {
            possibleMoves[i].transform.localScale = scaleChildInverseParent;
        }
        for (int i = 0, imax = pieces.Length; i < imax; i++)
        {
            pieces[i].transform.localScale = scaleChildInverseParent;
        }
        this.flip = flip;
    }

    void IBoard.OnPlayerTurn(InGameUserMiniProfile player)
    {
        // Two cases start a bot turn: offline play against the computer when the turn belongs to a
        // non-controllable player, or bot mode when this player's turn comes right after a new
        // game.
        if ((!player.Controllable && GeneralBoard.offlineMode && GeneralBoard.offlineGameMode != OfflineGameMode.P2P)
            || (player.Controllable && Constants.BOT_MODE && !GeneralBoard.IsViewer && justNewGame))
        {
            botMoving = false;
            if (!botMoving)
            {
                botMoving = true;
                animQueue.Add(botMove());
            }
        }
        justNewGame = false;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        // Stops the running animation and drops the queued ones, so stale steps do not play on the
        // reshown board.
        if (currentAnim != null)
        {
            Root.RootStopCoroutine(currentAnim);
        }
        currentAnim = null;
        animQueue.Clear();
        gameObject.SetActive(true);
        // Pools and geometry are built only on the first Show.
        if (possibleMoves == null)
        {
            int numberOfPossibleMoves = 17;
            possibleMoves = new CChessPossibleMove[numberOfPossibleMoves];
            for (int i = 0; i < numberOfPossibleMoves; ++i)
            {
                GameObject go = NGUITools.AddChild(HelperUI, PossibleMovesPrefab);
                CChessPossibleMove pm = go.GetComponent<CChessPossibleMove>();
                pm.Board = this;
                go.SetActive(false);
                possibleMoves[i] = pm;
                // Pool it!
            }

            Vector3 pos = TopLeft.localPosition;
            x = pos.x;
            y = pos.y;
            width = BottomRight.localPosition.x - x;
            height = BottomRight.localPosition.y - y;

            // Nine columns have eight gaps between them. Example: width 800 gives cellWidth 100.
            cellWidth = width / (NUMBER_OF_COLUMN - 1);
            cellHeight = height / (NUMBER_OF_ROW - 1);
            // The corner markers only supply measurements, so they are hidden afterwards.
            TopLeft.gameObject.SetActive(false);
            BottomRight.gameObject.SetActive(false);
        }
        if (pieces == null)
        {
            int numberOfPieces = 32;
            pieces = new CChessPiece[numberOfPieces];
            for (int i = 0; i < numberOfPieces; ++i)
            {
                GameObject go = NGUITools.AddChild(ActivePieces, PiecePrefab);
                CChessPiece p = go.GetComponent<CChessPiece>();
                go.SetActive(false);
                p.Init(this);
                pieces[i] = p;
                // Pool it!
            }
        }
        if (engine == null)
        {
            engine = new EngineApi();
            // If init fails, Show logs and returns before the view is cleared.
            if (!engine.init())
            {
                Logger.Error("Engine init fail CC");
                return;
            }
            engine.setGameMode(EngineConstant.GAME_MODE_2P);
            engine.setCallBack(this);
        }
        // The view is emptied here; the pieces appear once the engine reports the board through
        // updateBoard.
        ClearLastMoveUI();
        ClearAllPossibleMove();
        clearAllPieces();
    }

    /// <summary>
    /// Returns the first inactive pooled piece, activated at normal depth with a scale matching the
    /// flip, or null when all 32 are active.
    /// </summary>
    private CChessPiece obtainPiece()
    {
        for (int i = 0, imax = pieces.Length; i < imax; i++)
        {
            if (!pieces[i].gameObject.activeSelf)
            {
                CChessPiece p = pieces[i];
                p.gameObject.SetActive(true);
                p.UnFloat();
                Vector3 lt = new Vector3(1, flip ? -1 : 1, 1);
                p.transform.localScale = lt;

                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Replays an engine hint as a piece click and then a target click, one second apart.
    /// </summary>
    private IEnumerator simulateBotMove(int fx, int fy, int tx, int ty)
    {
        yield return new WaitForSeconds(1);
        // PieceClicked and PossibleMoveClicked refuse input while currentAnim is set, so it is
        // cleared first; this also lets Update start the next queued coroutine.
        currentAnim = null;
        PieceClicked(GetIndex(fx, fy));
        yield return new WaitForSeconds(1);
        PossibleMoveClicked(GetIndex(tx, ty));
    }

    /// <summary>
    /// Clears the view, then gives each occupied engine square a pooled piece that starts on a
    /// random point and tweens to its square at the slow speed.
    /// </summary>
    private IEnumerator AnimateStart(int[] board)
    {
        selectedIndex = -1;
        Selected.gameObject.SetActive(false);
        ClearLastMoveUI();
        ClearAllPossibleMove();
        clearAllPieces();
        yield return 0;

        // A fresh full set of codes; removing each code found on the board leaves exactly the
        // pieces that are captured.
        List<int> FullBoardPieces = CChessPiece.GetFullBoardPiece();
        yield return 0;
        
        for (int i = 0, imax = board.Length; i < imax; i++)
        {
            int type = board[i];
            if (type != 0)
            {
                CChessPiece p = obtainPiece();
                p.SetPieceType(type);                
                FullBoardPieces.Remove(type);
                
                // The upper bound is exclusive, so the result is 0..89. If it lands on the piece's
                // own square, the mirrored index 89 - i is used so the piece still travels; for
                // example i = 0 gives 89.
                int randomPosIndex = UnityEngine.Random.Range(0, NUMBER_OF_POINTS);
                if (randomPosIndex == i)
                {
                    randomPosIndex = NUMBER_OF_POINTS - i - 1;
                    if(randomPosIndex >= NUMBER_OF_POINTS)
                    {
                        randomPosIndex = 89;
                    }
                    else if (randomPosIndex < 0)
                    {
                        randomPosIndex = 0;
                    }
                }
                p.SetPositionIndex(GetPositionFromIndex(randomPosIndex), randomPosIndex);                
                p.AnimatePiecePositionIndex(GetPositionFromIndex(i), i, true);
            }
        }
        yield return 0;

        yield return 0;
        // The leftover codes become pieces placed straight into the captured grids.
        for (int i = 0, imax = FullBoardPieces.Count; i < imax; i++)
        {
            int type = FullBoardPieces[i];
            if (type != 0)
            {
                CChessPiece p = obtainPiece();
                if (p != null)
                {
                    p.SetPieceType(type);
                    capturePiece(p);
                }
            }
        }
        yield return 0;

        yield return 0;
        // Grids are repositioned after every reparent so the captured pieces get laid out.
        CapturedRedGrid.Reposition();
        CapturedBlackGrid.Reposition();
        // The one-second wait outlasts the 0.5 s start tweens before the queue is released.
        yield return new WaitForSeconds(1f);
        currentAnim = null;
    }

    private IEnumerator AnimatePiece(int lastMove, int fromIndex, int toIndex)
    {
        CChessPiece fromP = null, toP = null;
        int i = 0;
        // Finds the moving piece and any piece already on the target among active, uncaptured
        // pieces, and stops once both are found.
        for (int imax = pieces.Length; i < imax; i++)
        {
            CChessPiece p = pieces[i];
            if (p.gameObject.activeSelf && !p.Captured)
            {
                if (p.Index == fromIndex)
                {
                    fromP = p;
                }
                else if (p.Index == toIndex)
                {
                    toP = p;
                }
            }
            if (fromP != null && toP != null)
            {
                break;
            }
        }

        yield return 0;

        if (fromP != null)
        {
            // Float raises the piece above the others while it moves.
            fromP.Float();
            fromP.AnimatePiecePositionIndex(GetPositionFromIndex(toIndex), toIndex);
            // Matches ANIM_DURATION, so the piece is unfloated after its tween ends.
            yield return new WaitForSeconds(0.25f);
            fromP.UnFloat();
            SetLastMoveUI(lastMove);
            // A piece found on the target square is captured.
            if (toP != null)
            {
                capturePiece(toP);
                yield return 0;
                CapturedBlackGrid.Reposition();
                CapturedRedGrid.Reposition();
            }
        }
        else
        {
            // If no piece stands on the source square, only a log is written, and the queue is
            // still released below.
            Logger.Log("Piece is null " + fromIndex);
        }
        currentAnim = null;
    }

    private void capturePiece(CChessPiece toP)
    {
        // CapturedDepth sets Captured, so the piece ignores clicks and AnimatePiece skips it. The
        // piece is then reparented to the grid for its colour, and its scale is set again for the
        // flip.
        Transform t = toP.transform;
        toP.CapturedDepth();
        t.parent = toP.IsRedPiece() ? CapturedRedGrid.transform : CapturedBlackGrid.transform;
        Vector3 lt = new Vector3(1, flip ? -1 : 1, 1);
        t.localScale = lt;
        if (Constants.SOUND)
        {
            Sounds.Instance.Captured.Play();
        }
    }

    private void clearAllPieces()
    {
        // Captured pieces are returned under ActivePieces before every pooled piece is
        // deactivated, so the next layout has all 32 free.
        Transform trans = ActivePieces.transform;
        // Clear all currently displaying pieces
        foreach (CChessPiece piece in CapturedRedGrid.GetComponentsInChildren<CChessPiece>())
        {
            Transform t = piece.transform;
            t.parent = trans;
            t.localScale = Vector3.one;
        }
        foreach (CChessPiece piece in CapturedBlackGrid.GetComponentsInChildren<CChessPiece>())
        {
            Transform t = piece.transform;
            t.parent = trans;
            t.localScale = Vector3.one;
        }
        for (int i = 0, imax = pieces.Length; i < imax; i++)
        {
            pieces[i].UnFloat();
            pieces[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the first inactive marker, or null when all 17 are in use.
    /// </summary>
    private CChessPossibleMove obtainPossibleMove()
    {
        for (int i = 0, imax = possibleMoves.Length; i < imax; i++)
        {
            if (!possibleMoves[i].gameObject.activeSelf)
            {
                CChessPossibleMove possibleMove = possibleMoves[i];
                possibleMove.gameObject.SetActive(true);

                return possibleMove;
            }
        }
        return null;
    }

    private void ClearAllPossibleMove()
    {
        for (int i = 0, imax = possibleMoves.Length; i < imax; i++)
        {
            possibleMoves[i].gameObject.SetActive(false);
        }
    }

    private IEnumerator botMove()
    {
        // Waits 1 to 3 seconds at random, then requests a hint with a time budget chosen by
        // difficulty; 1000 covers online bot mode. Storing requestHint's result in botMoving means
        // a refused request does not leave the board waiting.
        yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
        int time = 1000;
        if (GeneralBoard.offlineMode && GeneralBoard.offlineGameMode != OfflineGameMode.P2P)
        {
            switch (GeneralBoard.offlineDifficult)
            {
                case OfflineDifficult.Easy:
                    time = 1000;
                    break;
                case OfflineDifficult.Medium:
                    time = 3000;
                    break;
                case OfflineDifficult.Hard:
                    time = 10000;
                    break;
            }
        }
        botMoving = engine.requestHint(time);
        currentAnim = null;
    }

    public void DoMove(int move)
    {
        GeneralBoard.DoMove(move.ToString(), (err, code) =>
        {
            // Errors with code 405, or errors arriving after the board is hidden, are ignored; any
            // other error shows a dialog and forces a reload.
            if (err && gameObject.activeInHierarchy && code != 405)
            {
                Logger.Error("Do move error CC: " + code);
                DialogManager.Instance.Dialog1Btn.Show("error", Localization.Get("move_invalid"), "Ok");
                if (Constants.SOUND)
                {
                    Sounds.Instance.Wrong.Play();
                }
                PanelLoading.GetInstance().ForceReload();
            }
        });
    }

    private void SetLastMoveUI(int move)
    {
        // Decodes the move, then puts LastMove on its source square and CurrentMove on its
        // destination.
        tempMove.set(move);
        LastMove.gameObject.SetActive(true);
        LastMove.transform.localPosition = GetPositionFromIndex(GetIndex(tempMove.fx, tempMove.fy));
        CurrentMove.gameObject.SetActive(true);
        CurrentMove.transform.localPosition = GetPositionFromIndex(GetIndex(tempMove.tx, tempMove.ty));
    }

    private void ClearLastMoveUI()
    {
        LastMove.gameObject.SetActive(false);
        CurrentMove.gameObject.SetActive(false);
    }

    public Vector3 GetPositionFromIndex(int index)
    {
        // Row 0 sits at y + height and each row steps back by cellHeight. Example: index 10 gives
        // column 1 and row 1, which is x + cellWidth and y + height - cellHeight.
        float tx = ((index % NUMBER_OF_COLUMN) * cellWidth) + x;
        float ty = y + height - ((index / NUMBER_OF_COLUMN) * cellHeight);
        return new Vector3(tx, ty, 0);
    }

    public int GetIndexFromPosition(CChessPiece p)
    {
        Vector3 pos = p.gameObject.transform.localPosition;
        // The inverse of GetPositionFromIndex; adding half a cell rounds to the nearest point.
        // Example: an offset of 1.6 cells becomes 2.1, which gives column 2.
        int indexX = (int)((pos.x - x + (cellWidth / 2.0f)) / cellWidth);
        int indexY = (int)((y + height + (cellHeight / 2.0f) - pos.y) / cellHeight);
        return indexY * NUMBER_OF_COLUMN + indexX;
    }

    public int GetIndexX(int index)
    {
        return index % NUMBER_OF_COLUMN;
    }

    public int GetIndexY(int index)
    {
        return index / NUMBER_OF_COLUMN;
    }

    public int GetIndex(int indexX, int indexY)
    {
        return indexY * NUMBER_OF_COLUMN + indexX;
    }

    public bool IsOutSideBoard(CChessPiece p)
    {
        Vector3 pos = p.gameObject.transform.localPosition;
        // Uses the same rounding, but FloorToInt makes small negative offsets count as outside.
        // Example: -0.6 cells gives -0.1, which floors to -1, while an int cast would give 0.
        int indexX = Mathf.FloorToInt((pos.x - x + (cellWidth / 2.0f)) / cellWidth);
        if (indexX < 0 || indexX >= NUMBER_OF_COLUMN) return true;
        int indexY = Mathf.FloorToInt((y + height + (cellHeight / 2.0f) - pos.y) / cellHeight);
        return indexY < 0 || indexY >= NUMBER_OF_ROW;
    }

    public void PieceClicked(int index)
    {
        if (currentAnim != null || lockInput)
        {
            return;
        }
        // Clicking the square that is already selected does nothing.
        if (selectedIndex != index)
        {
            selectedIndex = index;
            List<int> possiblemove = engine.getPossibleMoves(index);
            ClearAllPossibleMove();
            Selected.gameObject.SetActive(false);
            // Selection and markers are shown only when the engine returns at least one target.
            if (possiblemove != null && possiblemove.Count > 0)
            {
                Selected.gameObject.SetActive(true);
                Selected.transform.localPosition = GetPositionFromIndex(index);
                for (int i = 0, imax = possiblemove.Count; i < imax; i++)
                {
                    Vector3 pos = GetPositionFromIndex(possiblemove[i]);
                    CChessPossibleMove ps = obtainPossibleMove();
                    ps.transform.localPosition = pos;
                    // The marker keeps its target index so that its click reports it back to
                    // PossibleMoveClicked.
                    ps.Index = possiblemove[i];
                }
            }
        }
    }

    public void PossibleMoveClicked(int index)
    {
        if (currentAnim != null || lockInput)
        {
            return;
        }
        if (selectedIndex != -1)
        {
            // Builds the move from the selected square to the clicked target.
            this.tempMove.set(GetIndexX(selectedIndex), GetIndexY(selectedIndex), GetIndexX(index), GetIndexY(index));
            int move = this.tempMove.getMove();
            if (engine.isValidMove(move))
            {
                // Input is locked and the move is applied to the engine before the server answers;
                // DoMove's error path reloads the client if the server rejects it.
                lockInput = true;
                engine.makeMove(move);
                DoMove(move);
            }
            else
            {
                Logger.Error("Invalid move CC? " + this.tempMove.toString());
                if (Constants.SOUND)
                {
                    Sounds.Instance.Wrong.Play();
                }
            }
        }
        // Markers and selection are cleared whether or not the move was valid.
        ClearAllPossibleMove();
        selectedIndex = -1;
    }

    private void Update()
    {
        if (animQueue.Count > 0 && currentAnim == null)
        {
            // Starts one coroutine at a time and removes it from the queue once it has started.
            currentAnim = Root.RootStartCoroutine(animQueue[0]);
            animQueue.RemoveAt(0);
        }

        if (engine != null)
        {
            engine.update();
        }
    }

    /// <summary>
    /// Maps the offline difficulty to engine levels 0, 1 and 3; does nothing online. It needs the
    /// engine that Show creates.
    /// </summary>
    public void SetUpOffline()
    {
        if (GeneralBoard.offlineMode)
        {
            switch (GeneralBoard.offlineDifficult)
            {
                case OfflineDifficult.Easy:
                    engine.setLv(0);
                    break;
                case OfflineDifficult.Medium:
                    engine.setLv(1);
                    break;
                case OfflineDifficult.Hard:
                    engine.setLv(3);
                    break;
            }
        }
    }
}
