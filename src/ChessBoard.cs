/*
 * Drives a Unity chessboard view around a ChessController engine. The engine calls back through
 * GUIInterface, and those callbacks queue coroutines in animQueue; Update starts them one at a
 * time, and each one clears currentAnim when it finishes so the next can run. Actions passed to
 * runOnUIThread go into a locked list that Update runs. A player's tap goes first to PieceClicked,
 * which shows the engine's legal targets, and then to PossibleMoveClicked, which plays the move in
 * the engine and sends its string through GeneralBoard. Show must run before the other members,
 * because it builds the piece and marker pools, the cell geometry and the engine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CuckooEngine;
using System;

public class ChessBoard : MonoBehaviour , GUIInterface,IBoard
{

    public const int NUMBER_OF_ROW = 8;
    public const int NUMBER_OF_COLUMN = 8;
    public const int NUMBER_OF_POINTS = 64;

    public GeneralBoard GeneralBoard;
    public DialogPromotePiece PromoteDialog;
    public UISprite Selected;
    public UISprite LastMove;
    public UISprite CurrentMove;
    public GameObject HelperUI;
    public GameObject ActivePieces;
    public GameObject PossibleMovesPrefab;
    public GameObject PiecePrefab;
    public Transform TopLeft;
    public Transform BottomRight;
    public UIGrid CapturedWhiteGrid;
    public UIGrid CapturedBlackGrid;

    /// <summary>
    /// Pool of 27 target markers that Show builds once and then reuses; a marker is free while its
    /// object is inactive.
    /// </summary>
    private ChessPossibleMove[] possibleMoves;
    /// <summary>
    /// Pool of 32 piece views that Show builds once. Inactive pieces are free, and captured pieces
    /// stay active under a captured grid.
    /// </summary>
    private ChessPiece[] pieces;

    /// <summary>
    /// Board geometry in local space, read from TopLeft and BottomRight in Show. Width and height
    /// keep the sign of BottomRight minus TopLeft, and the h-prefixed values are half a cell.
    /// </summary>
    private float x,y,width,height,cellWidth,cellHeight,hCellWidth,hCellHeight;

    /// <summary>
    /// Square of the piece whose targets are shown, or -1 when nothing is selected.
    /// </summary>
    private int selectedIndex = -1;

    private ChessController engine;
    /// <summary>
    /// PossibleMoveClicked reuses this object for each attempted move.
    /// </summary>
    private Move tempMove = new Move(0,0,0);
    /// <summary>
    /// First-in, first-out list of pending coroutines; Update starts the head only when currentAnim
    /// is null.
    /// </summary>
    private List<IEnumerator> animQueue = new List<IEnumerator>();
    /// <summary>
    /// Non-null while a queued coroutine runs, and taps are ignored meanwhile. Every queued
    /// coroutine must set it back to null at its end, or both the queue and input stall.
    /// </summary>
    private Coroutine currentAnim = null;

    /// <summary>
    /// Holds the last SetFlip value, so pieces taken from the pool or moved to a captured grid get
    /// the same counter-scale.
    /// </summary>
    private bool flip = false;
    /// <summary>
    /// Set by newGame so the next OnPlayerTurn can start a bot move for a controllable player; that
    /// call clears it.
    /// </summary>
    private bool justNewGame = false;
    /// <summary>
    /// Set after a local move is sent; IBoard.LockInput releases it.
    /// </summary>
    private bool lockInput = false;
    /// <summary>
    /// True from the moment a bot move is scheduled until onHintMove consumes the hint, which keeps
    /// a second bot move from being queued.
    /// </summary>
    private bool botMoving = false;

    /**
	 * Called from the engine thread.
	 */
    void GUIInterface.newGame(Position pos)
    {
        // Selection and markers are reset now, but the pieces are rebuilt only when AnimateStart
        // reaches the head of the queue.
        justNewGame = true;
        selectedIndex = -1;
        Selected.gameObject.SetActive(false);
        ClearAllPossibleMove();
        ClearLastMoveUI();
        animQueue.Add(AnimateStart(pos));
    }

    /**
	 * Called from the engine thread.
	 */
    void GUIInterface.setPosition(int moveNum, Move lastMove, string lastMoveStr, Position pos, bool undo)
    {
        selectedIndex = -1;
        Selected.gameObject.SetActive(false);

        // The check is reported before the move is animated, using the engine's side to move.
        if (engine.inCheck())
        {
            GeneralBoard.reportPlayerInCheck(engine.isWhiteMove());
        }

        // A null lastMove leaves nothing to animate, so the position is released at once.
        if (lastMove != null)
        {
            // Moves the piece and takes whatever stood on the target square. In castling the rook,
            // and in en passant the taken pawn, stand on neither square, so a RefreshBoard pass
            // follows for those moves.
            animQueue.Add(AnimatePiece(lastMove.fx, lastMove.fy, lastMove.tx, lastMove.ty, lastMove.promoteTo));

            //判断castling
            if (lastMoveStr.Contains("O") || lastMoveStr.Contains("0"))
            {
                // A move string containing O or 0 counts as castling. On the castling and capture
                // branches, RefreshBoard frees pos when it runs, so pos is freed exactly once on
                // every path.
                animQueue.Add(RefreshBoard(0.05f, pos, false));
            }
            else if (lastMoveStr.Contains("x"))
            {
                //判断en passant or capture
                animQueue.Add(RefreshBoard(0.05f, pos, true));
            }
            else
            {
                //其他合法的棋子移动
                pos.free();
            }
        }
        else
        {
            pos.free();
        }


    }

    void GUIInterface.setSelection(int sq)
    {

    }

    void GUIInterface.setStatusString(string str)
    {

    }

    void GUIInterface.setMoveListString(string str)
    {

    }

    void GUIInterface.setThinkingString(string str)
    {

    }

    bool GUIInterface.showThinking()
    {
        return false;
    }

    void GUIInterface.requestPromotePiece(bool white)
    {
		PromoteDialog.Show (white);
    }

    private object cbLock = new object();
    /// <summary>
    /// Any thread can add to this list under cbLock; Update empties it on the main thread.
    /// </summary>
    public List<Action> runnables = new List<Action>();
    void GUIInterface.runOnUIThread(Action runnable)
    {
        lock (cbLock) {
            runnables.Add (runnable);
        }
    }

    /**
	 * Called from the engine thread.
	 */
    void GUIInterface.reportInvalidMove(Move m)
    {
    }

    void GUIInterface.onHintMove(Move m, string moveStr)
    {
        // Only hints requested by botMove are used. The flag is cleared first so that each hint is
        // acted on only once.
        if (botMoving) {
            botMoving = false;
            if (GeneralBoard.offlineMode) {
                // In offline mode the move string goes to GeneralBoard and is not replayed here.
                GeneralBoard.ReportAI_Move (moveStr);
            } else {
                // In online mode the move is replayed as two taps, so it takes the same path as a
                // player's move.
                animQueue.Add (simulateBotMove (m, moveStr));
            }
        }
    }

    IEnumerator simulateBotMove(Move m,string moveStr){
        yield return new WaitForSeconds (1f);
        // currentAnim is cleared early because both click handlers ignore taps while it is set.
        // This also lets Update start the next queued coroutine during the waits.
        currentAnim = null;
        PieceClicked (m.@from);
        yield return new WaitForSeconds (1f);
        PossibleMoveClicked (m.to);
    }

    void IBoard.OnMatchStart(string state) {
        // Resets the engine to a two-player game before loading the state. A null or empty state
        // passes null, and a state the engine rejects is logged and forces a reload.
        engine.newGame (GameMode.P2P, 8, false);
        if (string.IsNullOrEmpty (state))
            engine.startGame (null);
        else {
            try {
                engine.startGame (state);
            } catch {
                Logger.Error ("Invalid state C: " + state);
                PanelLoading.GetInstance ().ForceReload ();
			}
        }
    }

    void IBoard.LockInput(bool _lock) {
		lockInput = _lock;
		GeneralBoard.InputMask.SetActive (_lock);
    }

    void IBoard.OnEnginePush(string data) {
        //do nothing
    }

    void IBoard.OnPlayerMove(string move) {
        // Applies a move pushed by the server. If the engine rejects it, the move is logged and
        // the panel reloads.
        if (engine.humanMove (move)) {
            // A bot move is scheduled only in bot mode, for a non-viewer, and when none is already
            // pending.
            if (Constants.BOT_MODE && !GeneralBoard.IsViewer && !botMoving) {
                botMoving = true;
                animQueue.Add (botMove ());
            }
            testGameOver ();
        } else {
            Logger.Error ("Server push invalid move C? " + move);
            PanelLoading.GetInstance ().ForceReload ();
        }
    }

    void IBoard.SetFlip(bool flip) {
        // The board is mirrored vertically through its own y scale. Each pooled piece and marker
        // gets the opposite y scale so its sprite stays upright, which needs the pools that Show
        // builds.
        Vector3 localScale = new Vector3 (1, flip ? -1 : 1, 1);
        Vector3 lScale = transform.localScale;
        lScale.y = (flip ? -1 : 1) * Mathf.Abs(lScale.y);
        transform.localScale = lScale;

        for (int i = 0, j = possibleMoves.Length; i < j; i++) {
            possibleMoves [i].transform.localScale = localScale;
        }

        for (int i = 0, j = pieces.Length; i < j; i++) {
            pieces [i].transform.localScale = localScale;
        }

        this.flip = flip;
    }

    void IBoard.OnPlayerTurn(InGameUserMiniProfile player) {
        // Because && binds tighter than ||, a bot move starts in two cases: for an uncontrollable
        // player in an offline game that is not P2P, or in bot mode for a controllable non-viewer
        // on the first turn after newGame.
        if (!player.Controllable && GeneralBoard.offlineMode && GeneralBoard.offlineGameMode != OfflineGameMode.P2P ||
            player.Controllable && Constants.BOT_MODE && !GeneralBoard.IsViewer && justNewGame) {
            botMoving = false;
            if (!botMoving) {
                botMoving = true;
                animQueue.Add (botMove ());
            }
        }
        justNewGame = false;
    }

    public void ReportPromotePiece(PromoteChoice choice) {
        // A non-null result means the engine finished the promotion move, which is then sent and
        // checked like any other move.
        if (engine.reportPromotePiece (choice) != null) {
            DoMove (engine.game.getLastMoveStr ());
            testGameOver ();
        }
    }

    IEnumerator AnimateStart(Position pos)
    {
        ClearLastMoveUI();
        ClearAllPossibleMove();
        clearAllPieces();

        // Each bare yield spreads the rebuild over separate frames.
        yield return 0;

        int[] board = pos.squares;

		// Starts as the full set of piece codes. Each code found on the board removes one entry,
		// so what remains is the material missing from this position.
		List<int> FullBoardPieces = ChessPiece.GetFullBoardPiece();
        yield return 0;

        //spawn all
        for (int i = 0,n = board.Length; i < n; i++)
        {
            if (board[i] != 0)
            {
                ChessPiece p = obtainPiece();
                p.SetPieceType(board[i]);
				FullBoardPieces.Remove (board [i]);

                // translate from i to random spot
                int randomPosIndex = UnityEngine.Random.Range(0,NUMBER_OF_POINTS);
                if(randomPosIndex == i){
					randomPosIndex = NUMBER_OF_POINTS - i-1;
                    if (randomPosIndex >= NUMBER_OF_POINTS)
                    {
                        randomPosIndex = 63;
                    }
                    else if (randomPosIndex < 0){
                        randomPosIndex = 0;
                    }
                }

                p.SetPositionIndex(GetPositionFromIndex(randomPosIndex), randomPosIndex);

                p.AnimatePiecePositionIndex(GetPositionFromIndex(i),i,true);
            }
        }
        yield return 0;

        yield return 0;
        //off board
        for (int i = 0,n = FullBoardPieces.Count; i < n; i++)
        {
            if (FullBoardPieces[i] != 0)
            {
                ChessPiece p = obtainPiece();
                if (p != null)
                {
                    p.SetPieceType(FullBoardPieces[i]);
                    capturePiece(p);
                }
            }
        }
        yield return 0;

        yield return 0;
        CapturedWhiteGrid.Reposition();
        CapturedBlackGrid.Reposition();

        // Waits for the slide-in to finish before releasing the queue and freeing the position.
        yield return new WaitForSeconds(0.6f);
        currentAnim = null;
        pos.free();
    }

    IEnumerator AnimatePiece(int fromX,int fromY ,int toX,int toY ,int promoteTo)
    {
        int fromIndex = GetIndex(fromX, fromY);
        int toIndex = GetIndex(toX, toY);

        ChessPiece fromP = null;
        ChessPiece toP = null;

        //find from piece 
        for (int i = 0,n = pieces.Length; i < n; i++)
        {
            ChessPiece p = pieces[i];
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
            // The piece is raised for the slide and lowered again once it lands.
            fromP.Float();
            fromP.AnimatePiecePositionIndex(GetPositionFromIndex(toIndex),toIndex);

            yield return new WaitForSeconds (0.25f);
            // The type changes only after the 0.25 s slide, so a promotion first shows the pawn
            // moving.
            if (promoteTo != 0)
            {
                fromP.SetPieceType(ChessPiece.FromEngineType(promoteTo));
            }
            fromP.UnFloat();

            SetLastMoveUI(fromX, fromY, toX, toY);

            // The taken piece is moved aside only after the mover arrives, and the grids are laid
            // out one frame later.
            if (toP != null)
            {
                capturePiece(toP);
                yield return 0;
                CapturedBlackGrid.Reposition();
                CapturedWhiteGrid.Reposition();
            }
        }

        // This also runs when no mover was found, so the queue never stalls here.
        currentAnim = null;
    }

    private void capturePiece(ChessPiece toP)
    {
        // Reparents a piece into its colour's captured grid. Callers call Reposition on the grids
        // afterwards to lay them out.
        Transform t = toP.transform;
        //移动到对应的挂载node下
        toP.CapturedDepth();
        t.parent = toP.IsWhitePiece() ? CapturedWhiteGrid.transform : CapturedBlackGrid.transform;
        // The flip counter-scale is applied again after the reparenting.
        Vector3 localScale = new Vector3(1, flip ? -1 : 1, 1);
        t.localScale = localScale;
        if (Constants.SOUND) {
            Sounds.Instance.Captured.Play ();
        }
    }

    //provide extra info (*en passant, O-O-O (castling)) for eat animation and stuff 
    private IEnumerator RefreshBoard(float delay,Position pos,bool capture)
    {
        // Runs after AnimatePiece, so the view already shows the mover on its target; the
        // remaining pieces are compared with the engine position.
        yield return new WaitForSeconds(delay);
        int[] board = pos.squares;

        //EN PASSANT & CAPTURE
        if (capture)
        {
            for (int i = 0,n = pieces.Length; i < n; i++)
            {
                //ignore death pieces and empty pieces
                if (pieces[i].gameObject.activeSelf && !pieces[i].Captured)
                {
                    // After a normal capture AnimatePiece has already removed the taken piece. The
                    // only view piece left on a square the engine shows as empty is therefore an
                    // en passant victim, and at most one is taken.
                    if (board[pieces[i].Index] == 0)
                    {
                        capturePiece(pieces[i]);
                        Logger.Log("En passant detected");

                        yield return 0;

                        CapturedBlackGrid.Reposition();
                        CapturedWhiteGrid.Reposition();
                        break;
                    }
                }
            }
        }
        //CASTLING
        else
        {
            ChessPiece rookPiece = null;
            for (int i = 0,n = pieces.Length; i < n; i++)
            {
                if (pieces[i].gameObject.activeSelf && !pieces[i].Captured && board[pieces[i].Index] == 0)
                {
                    rookPiece = pieces[i];
                    break;
                }
            }
            //rule:the first piece left on an emptied square is the rook. move it to the +3 or -2 index forcely
            if (rookPiece != null)
            {
                // A rook in column 0 moves 3 to the right and any other rook moves 2 to the left;
                // for example, index 56 becomes 59 and index 63 becomes 61. The rook snaps into
                // place without animation.
                int rx = GetIndexX(rookPiece.Index);

                if (rx == 0)
                {
                    int newIndex = rookPiece.Index + 3;
                    rookPiece.SetPositionIndex(GetPositionFromIndex(newIndex), newIndex);
                }
                else
                {
                    int newIndex = rookPiece.Index - 2;
                    rookPiece.SetPositionIndex(GetPositionFromIndex(newIndex), newIndex);
                }
            }
        }

        // Freeing pos here is why setPosition leaves it alone on the castling and capture
        // branches.
        currentAnim = null;
        pos.free();
    }

    public void Hide(){
        gameObject.SetActive (false);
    }

    public void Show(){
        // Stops any running coroutine and drops pending coroutines and actions, so nothing left
        // from an earlier session plays on the board.
        if (currentAnim != null) {
            Root.RootStopCoroutine (currentAnim);
        }
        currentAnim = null;
        runnables.Clear ();
        animQueue.Clear ();

        gameObject.SetActive (true);
        // The pools and the geometry are built only on the first Show.
        if (possibleMoves == null) {
            int num = 9 * 3;
            possibleMoves = new ChessPossibleMove[num];
            for (int i = 0; i < num; i++) {
                GameObject obj = NGUITools.AddChild (HelperUI, PossibleMovesPrefab);
                ChessPossibleMove p = obj.GetComponent<ChessPossibleMove> ();
                p.Board = this;
                obj.SetActive (false);
                possibleMoves [i] = p;
            }

            // Cell size is the corner span divided by 8 in each direction.
            Vector3 p1 = TopLeft.localPosition;
            x = p1.x;
            y = p1.y;

            width = BottomRight.localPosition.x - x;
            height = BottomRight.localPosition.y - y;

            cellWidth = width / NUMBER_OF_COLUMN;
            cellHeight = height / NUMBER_OF_ROW;

            hCellWidth = cellWidth / 2;
            hCellHeight = cellHeight / 2;

            // The two corner markers are hidden once their positions have been read.
            TopLeft.gameObject.SetActive (false);
            BottomRight.gameObject.SetActive (false);
        }

        if (pieces == null) {

            // 32 pieces, one for each piece in a full set.
            int num = NUMBER_OF_POINTS / 2;
            pieces = new ChessPiece[num];

            for (int i = 0; i < num; i++) {
                GameObject obj = NGUITools.AddChild (ActivePieces, PiecePrefab);
                ChessPiece p = obj.GetComponent<ChessPiece> ();
                obj.SetActive (false);
                p.Init (this);
                pieces [i] = p;
            }
        }

        // The engine is created once and kept across later Show calls, starting at difficulty 2.
        if (engine == null) {
            engine = new ChessController (this);
            engine.reportGameStatus = false;
            engine.newGame (GameMode.P2P, 8, false);
            engine.Difficulty = 2;
        }

        ClearLastMoveUI();
        ClearAllPossibleMove();
        clearAllPieces();
    }

    /// <summary>
    /// Returns the first inactive pooled piece, reset to unraised with the current flip scale, or
    /// null when all 32 are in use.
    /// </summary>
    private ChessPiece obtainPiece(){
        //obtain a available peice
        for (int i = 0,j = pieces.Length; i < j; i++) {
            if (!pieces [i].gameObject.activeSelf) {
                //ensure this is not used.
                ChessPiece p = pieces [i];
                p.gameObject.SetActive (true);
                p.UnFloat ();
                Vector3 localScale = new Vector3 (1, flip ? -1 : 1, 1);
                p.transform.localScale = localScale;
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Captured pieces move back under ActivePieces with unit scale before all 32 are deactivated,
    /// which frees every pooled piece again.
    /// </summary>
    private void clearAllPieces(){
        //back to pool
        Transform t = ActivePieces.transform;
        foreach (ChessPiece p in CapturedWhiteGrid.GetComponentsInChildren<ChessPiece>()) {
            Transform pT = p.transform;
            pT.parent = t;
            pT.localScale = Vector3.one;
        }

        foreach (ChessPiece p in CapturedBlackGrid.GetComponentsInChildren<ChessPiece>()) {
            Transform pT = p.transform;
            pT.parent = t;
            pT.localScale = Vector3.one;
        }

        for (int i = 0, j = pieces.Length; i < j; i++) {
            pieces[i].UnFloat ();
            pieces [i].gameObject.SetActive (false);
        }
    }

    /// <summary>
    /// Returns null when all 27 markers are in use.
    /// </summary>
    private ChessPossibleMove obtainPossibleMove(){
        for (int i = 0,j = possibleMoves.Length; i < j; i++) {
            if (!possibleMoves [i].gameObject.activeSelf) {
                ChessPossibleMove p = possibleMoves [i];
                p.gameObject.SetActive (true);
                return p;
            }
        }
        return null;
    }

    private void ClearAllPossibleMove(){
        for (int i = 0,j = possibleMoves.Length; i < j; i++) {
            possibleMoves [i].gameObject.SetActive (false);
        }
    }

    /// <summary>
    /// After a random 1–3 s pause, asks the engine for a hint. The bool result is stored in
    /// botMoving, which onHintMove checks.
    /// </summary>
    IEnumerator botMove(){
        yield return new WaitForSeconds (UnityEngine.Random.Range (1f,3f));
        botMoving = engine.requestHint ();
        currentAnim = null;
    }

    public void DoMove(string move){
        // Sends the move string through GeneralBoard.
        GeneralBoard.DoMove (move, (bool err,int code) => {
            // Errors are ignored when the board is inactive or the code is 405. Any other error
            // shows a dialog, plays the wrong-move sound and forces a reload.
            if (err && gameObject.activeInHierarchy && code!=405) {
                Logger.Error("Do move error C: " + code);
                DialogManager.Instance.Dialog1Btn.Show ("error", Localization.Get ("move_invalid"), "Ok", null);
                if (Constants.SOUND)
                    Sounds.Instance.Wrong.Play();
                PanelLoading.GetInstance ().ForceReload ();
            }
        });
    }

    private void SetLastMoveUI(int fx,int fy,int tx,int ty){
        LastMove.gameObject.SetActive (true);
        // Marks the origin and target squares of the move just animated.
        LastMove.transform.localPosition = GetPositionFromIndex(GetIndex(fx, fy));
        CurrentMove.gameObject.SetActive (true);
        CurrentMove.transform.localPosition = GetPositionFromIndex (GetIndex (tx, ty));
    }

    private void ClearLastMoveUI(){
        LastMove.gameObject.SetActive (false);
        CurrentMove.gameObject.SetActive (false);
    }

    private int lastMoveNumber = -1;

    public Vector3 GetPositionFromIndex(int index)
    {
        // Column is index % 8 and row is index / 8; row 0 lies beside BottomRight's y and column 0
        // beside TopLeft's x. With TopLeft (-200, 200) and BottomRight (200, -200), cells are 50
        // by -50, and index 10 gives x = -75, y = -125.
        float xx = (index % NUMBER_OF_COLUMN) * cellWidth + hCellWidth + x;
        float yy = y + height - (index / NUMBER_OF_ROW) * cellHeight - hCellHeight;
        return new Vector3(xx, yy, 0);
    }

    public int GetIndexFromPosition(ChessPiece p)
    {
        Vector3 pos = p.gameObject.transform.localPosition;
        // Inverse of GetPositionFromIndex; with the same corners, (-75, -125) gives column
        // floor(2.5) = 2, row floor(1.5) = 1 and index 10.
        int xx = Mathf.FloorToInt((pos.x - x) / cellWidth);
        // A column off the board has no index, rather than one in the row beside it.
        if (xx < 0 || xx >= NUMBER_OF_COLUMN)
            return -1;
        // A row off the board gives an index below 0 or at least 64, which IsOutSideBoard catches.
        int yy = Mathf.FloorToInt((y + height - pos.y) / cellHeight);
        return yy * NUMBER_OF_ROW + xx;
    }

    public int GetIndexX(int index)
    {
        // Column of an index; for example, 10 gives 2.
        return index % NUMBER_OF_ROW;
    }

    public int GetIndexY(int index)
    {
        // Row of an index; for example, 10 gives 1.
        return index / NUMBER_OF_COLUMN;
    }

    public int GetIndex(int indexX, int indexY)
    {
        return indexY * NUMBER_OF_ROW + indexX;
    }

    public bool IsOutSideBoard(ChessPiece p)
    {
        Vector3 pos = p.gameObject.transform.localPosition;
        int index = GetIndexFromPosition(p);
        if (index < 0 || index >= NUMBER_OF_POINTS)
        {
            return true;
        }

        return false;
    }

    public void PieceClicked(int index)
    {
        // Taps are ignored while a queued coroutine runs or input is locked.
        if (currentAnim != null || lockInput)
        {
            return;
        }
        // Tapping the square that is already selected leaves the markers as they are.
        if (selectedIndex != index)
        {
            selectedIndex = index;
            //calculate path

            //选中高光
            MoveList moves = engine.getPossibleMoves(index);

            ClearAllPossibleMove();
            Selected.gameObject.SetActive(false);
            if (moves != null && moves.size > 0)
            {
                Selected.gameObject.SetActive(true);
                Selected.transform.localPosition = GetPositionFromIndex(index);

                for (int i = 0,n = moves.size; i < n; i++)
                {
                    Move m = moves.m[i];
                    Vector3 pos = GetPositionFromIndex(m.to);
                    ChessPossibleMove p = obtainPossibleMove();
                    p.transform.localPosition = pos;
                    p.Index = m.to;
                }
            }
            // The list goes back to the engine with free once it has been read.
            if (moves != null)
                moves.free();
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
            // The promotion field is 0; a false result from the engine only logs and plays a
            // sound.
            tempMove.setMove(selectedIndex, index, 0, 0);
            if (engine.humanMove(tempMove) ){
                // Input stays locked until IBoard.LockInput releases it.
                lockInput = true;
                DoMove(engine.game.getLastMoveStr());
                testGameOver();
            }else {
                Logger.Error("Invalid move or promote move C? " + tempMove.toStringParams());
                if (Constants.SOUND)
                    Sounds.Instance.Wrong.Play();
            }

        }
        // Markers and selection are cleared whether or not the move was accepted.
        ClearAllPossibleMove();
        selectedIndex = -1;
    }

    // Update is called once per frame
    void Update()
    {
        // Only one queued coroutine runs at a time, and Root starts it rather than this component.
        if (animQueue.Count > 0 && currentAnim == null)
        {
            currentAnim = Root.RootStartCoroutine(animQueue[0]);
            animQueue.RemoveAt(0);
        }

        // Actions run while the lock is held. Because Count is read on every pass, an action added
        // on this thread during the loop also runs before the list is cleared.
        lock (cbLock)
        {
            for (int i = 0; i < runnables.Count; i++) {
                runnables[i]();
            }
            runnables.Clear();
        }
    }

    private void testGameOver() {
        // Only offline games are judged here.
        if (GeneralBoard.offlineMode) {
            GameState gameState = engine.game.getGameState ();
            if (gameState != GameState.ALIVE) {
                GameMode gameMode = engine.getGameMode ();
                // Mates and resignations report -1 or 1, and stalemates and draws report 0 with a
                // reason. The engine game is then ended.
                switch (gameState) {
                case GameState.WHITE_MATE:
                case GameState.RESIGN_BLACK:
                    if (gameMode == GameMode.EasyAI || gameMode == GameMode.ComOnly)
                        GeneralBoard.ReportOfflineGameOver (-1, GameOverReason.Normal);
                    else if (gameMode == GameMode.White )
                        GeneralBoard.ReportOfflineGameOver (-1, GameOverReason.Normal);
                    else if (gameMode == GameMode.Black )
                        GeneralBoard.ReportOfflineGameOver (-1, GameOverReason.Normal);
                    else
                        GeneralBoard.ReportOfflineGameOver (-1, GameOverReason.Unknown);
                    break;
                case GameState.BLACK_MATE:
                case GameState.RESIGN_WHITE:
                    if (gameMode == GameMode.EasyAI || gameMode == GameMode.ComOnly)
                        GeneralBoard.ReportOfflineGameOver (1, GameOverReason.Normal);
                    else if (gameMode == GameMode.White )
                        GeneralBoard.ReportOfflineGameOver (1, GameOverReason.Normal);
                    else if (gameMode == GameMode.Black)
                        GeneralBoard.ReportOfflineGameOver (1, GameOverReason.Normal);
                    else
                        GeneralBoard.ReportOfflineGameOver (1, GameOverReason.Unknown);
                    break;
                case GameState.BLACK_STALEMATE:
                    GeneralBoard.ReportOfflineGameOver (0, GameOverReason.Stalemate);
                    break;
                case GameState.WHITE_STALEMATE:
                    GeneralBoard.ReportOfflineGameOver (0, GameOverReason.Stalemate);
                    break;
                case GameState.DRAW_50:
                    GeneralBoard.ReportOfflineGameOver (0, GameOverReason.InDraw);
                    break;
                case GameState.DRAW_AGREE:
                    GeneralBoard.ReportOfflineGameOver (0, GameOverReason.InDraw);
                    break;
                case GameState.DRAW_NO_MATE:
                    GeneralBoard.ReportOfflineGameOver (0, GameOverReason.InDraw);
                    break;
                case GameState.DRAW_REP:
                    GeneralBoard.ReportOfflineGameOver (0, GameOverReason.ThreefoldRepetition);
                    break;
                }
                engine.endGame ();
            }
        }
    }

    public void SetUpOffline() {
        // Ends the current engine game and maps the offline difficulty to engine levels 0, 1 and
        // 3. Any other value keeps the current level, which Show sets to 2.
        if (GeneralBoard.offlineMode) {
            engine.endGame ();
            switch (GeneralBoard.offlineDifficult) {
            case OfflineDifficult.Easy:
                engine.Difficulty = 0;
                break;
            case OfflineDifficult.Medium:
                engine.Difficulty = 1;
                break;
            case OfflineDifficult.Hard:
                engine.Difficulty = 3;
                break;
            }
        }
    }
}
